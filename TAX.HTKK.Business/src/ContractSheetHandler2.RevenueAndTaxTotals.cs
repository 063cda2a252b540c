/*
 * Works out per-contract revenue figures on an appendix sheet of a FarPoint spreadsheet and rolls
 * them up into totals on the declaration sheet. The figures are yearly sums, monthly averages,
 * tax-liability flags, taxable revenue and first-filing contract codes. Row and column arguments
 * are 1-based and are lowered by one for each cell access. Each contract group is a list whose
 * element 0 is the header row and whose later elements are child rows. Rows marked "1" in the
 * colTemVatNam column form a run beneath the first unmarked row above them. The methods exchange
 * results only through sheet cells, so a method reads values that earlier methods must already
 * have written: CaNhanPhaiNopThue skips rows whose average or yearly total is still zero, and
 * DoanhThuTinhTheTrongKy reads the flags it sets.
 */
using System;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using System.Windows.Forms;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using System.Globalization;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win;
using System.Xml.XPath;
using System.Drawing.Drawing2D;
using System.Reflection;

namespace TAX.HTKK.Business
{
    public partial class ContractSheetHandler2
    {
        #region[Function Business]
        //[Sum]Lấy tổng giá trị các hợp đồng cùng trong năm lần đầu và lần sau
        public void SumTinhTongGiaTriHD(SheetView sView, List<int> hopDong, int colTongGiaTriHD, int colTuNgay, int colDenNgay, int colTemVatNam)
        {
            // Adds up colTongGiaTriHD for the child rows whose two dates share a year and writes
            // the sum into the header row. Any exception is logged and swallowed, and because the
            // header write comes last, a failure leaves the old header value in place.
            try
            {
                double sum = 0;
                // Index 0 is the header row, so only child rows are summed.
                for (int y = 1; y < hopDong.Count; y++)
                {
                    int rowInsert = hopDong[y];
                    string tuNgay = sView.Cells[rowInsert - 1, colTuNgay - 1].Text.Trim();
                    string denNgay = sView.Cells[rowInsert - 1, colDenNgay - 1].Text.Trim();
                    if (string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay))
                        continue;

                    // Rows whose dates fall in different years do not count toward the header sum.
                    // For example, children of 5,000,000 and 3,000,000 with same-year dates and a
                    // third child whose dates span two years give a header value of 8,000,000.
                    if (!string.IsNullOrEmpty(tuNgay) && !string.IsNullOrEmpty(denNgay) && splitDay(tuNgay)[2] == splitDay(denNgay)[2])
                    {
                        sum = sum + Convert.ToDouble(sView.Cells[rowInsert - 1, colTongGiaTriHD - 1].Value);

                        int rowParent = 0;
                        if (sView.Cells[rowInsert - 1, colTemVatNam - 1].Text.Trim() == "1")
                        {
                            int icount = rowInsert;
                            double sumVN = 0;
                            while (sView.Cells[icount - 1, colTemVatNam - 1].Text.Trim() == "1")
                            {
                                icount--;
                            }
                            rowParent = icount;
                            icount++;

                            while (sView.Cells[icount - 1, colTemVatNam - 1].Text.Trim() == "1")
                            {
                                sumVN = sumVN + Convert.ToDouble(sView.Cells[icount - 1, colTongGiaTriHD - 1].Value);
                                icount++;
                            }

                            // The run total is recomputed once for each marked row of the run that
                            // qualifies, and each pass writes the same value into the head row.
                            if (rowParent > 0)
                            {
                                sView.Cells[rowParent - 1, colTongGiaTriHD - 1].Value = sumVN;
                            }
                        }
                    }
                }

                // This write overwrites whatever the header held, including a value of 0 when no
                // child row qualified.
                sView.Cells[hopDong[0] - 1, colTongGiaTriHD - 1].Value = sum;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        //[Tính] Tính Doanh thu bình quân tháng của hợp đồng
        public void DoanhThuBinhQuanThangCuaHD(SheetView sView, int colTongGiaTriHD, int colDoanhThuBinhQuanThang, int colMaHD, int colSoThangChoThueCuaHD, List<int> hopDong)
        {
            // Gives every qualifying child and the header the same monthly average, taken from the
            // header's own total and month count rather than from the child's figures.
            try
            {
                int row = hopDong[0];
                for (int i = 1; i < hopDong.Count; i++)
                {
                    var index = hopDong[i];
                    string maHD = sView.Cells[index - 1, colMaHD - 1].Text.Trim();
                    // Rows with no contract code, or with the MA_HOP_DONG code, keep their
                    // existing average.
                    if (string.IsNullOrEmpty(maHD) || maHD == MA_HOP_DONG)
                        continue;

                    double value1 = Convert.ToDouble(sView.Cells[row - 1, colTongGiaTriHD - 1].Value);
                    double value2 = Convert.ToDouble(sView.Cells[row - 1, colSoThangChoThueCuaHD - 1].Value);
                    // A zero total or zero month count sets both cells to 0 instead of dividing.
                    if (value1 == 0 || value2 == 0)
                    {
                        sView.Cells[index - 1, colDoanhThuBinhQuanThang - 1].Value = 0;
                        sView.Cells[row - 1, colDoanhThuBinhQuanThang - 1].Value = 0;
                        continue;
                    }
                    // Math.Round with no mode rounds halves to even. For example, 100,000,000 / 7
                    // = 14,285,714.28 becomes 14,285,714, and 120,000,000 / 12 gives 10,000,000.
                    double tmpVal = Math.Round(value1 / value2, 0);
                    sView.Cells[index - 1, colDoanhThuBinhQuanThang - 1].Value = tmpVal;
                    sView.Cells[row - 1, colDoanhThuBinhQuanThang - 1].Value = tmpVal;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        //Tính Tổng doanh thu phát sinh trong năm từng cá nhân trên phần lần đầu và bổ sung
        public void TongDoanhThuPhatSinhTrongNam(SheetView sView, Dictionary<string, List<int>> cacHopDong, int colNamTinhThue,int colTongGiaTriHD, int colTongDoanhThuPhatSinhTrongNam, int colSTT, int colMST)
        {
            // Runs two passes. The first sums child revenue per key, and the second writes each
            // key's sum back as text into every child row with that key, so all rows of the same
            // person and year show the same yearly total.
            try
            {
                // Maps each key to the summed colTongGiaTriHD of the children that share that
                // person and tax year.
                Dictionary<string, double> dictTongDoanhThuChuaTichHD = new Dictionary<string, double>();
                // Lay tong doanh thu chua tich hop dong
                foreach (KeyValuePair<string, List<int>> row in cacHopDong)
                {
                    int rowIndex = row.Value[0];

                    // With no tax-code column (colMST <= 0) the key falls back to the year alone.
                    // An empty code keys on the contract group, so people without a code are not
                    // summed together.
                    string maMT = colMST > 0 ? sView.Cells[rowIndex - 1, colMST - 1].Text.Trim() : "";
                    for (int i = 1; i < row.Value.Count; i++)
                    {
                        int rowChildIndex = row.Value[i];
                        string namTinhThue = sView.Cells[rowChildIndex - 1, colNamTinhThue - 1].Text.Trim();
                        
                        // Không có năm tính thuế thì bỏ qua không cộng vào
                        if(string.IsNullOrEmpty(namTinhThue))
                            continue;

                        // Lấy doanh thu của từng hợp đồng
                        var doanhThu = Convert.ToDouble(sView.Cells[rowChildIndex - 1, colTongGiaTriHD - 1].Value);
                        
                        // Zero-revenue rows add nothing, so a key whose rows are all zero never
                        // enters the dictionary and reads back as "0" in the second pass.
                        if (doanhThu == 0)
                            continue;

                        // Two groups whose headers hold the same tax code share a key. For
                        // example, children of 60,000,000 and 50,000,000 in the same year each end
                        // up showing 110,000,000.
                        string maHDTimKiem = !string.IsNullOrEmpty(maMT) ? GeneralFunctions.FormatKey(maMT, namTinhThue) : colMST > 0 ? GeneralFunctions.FormatKey(row.Key, namTinhThue) : namTinhThue;
                        if (dictTongDoanhThuChuaTichHD.ContainsKey(maHDTimKiem))
                            dictTongDoanhThuChuaTichHD[maHDTimKiem] += doanhThu;
                        else
                            dictTongDoanhThuChuaTichHD.Add(maHDTimKiem, doanhThu);
                    }                    
                }

                // The second pass also runs when nothing was accumulated, so old totals are reset.
                if (cacHopDong.Count > 0)
                {
                    foreach (KeyValuePair<string, List<int>> row in cacHopDong)
                    {
                        int rowIndex = row.Value[0];
                        string maMT = colMST > 0 ? sView.Cells[rowIndex - 1, colMST - 1].Text.Trim() : "";
                        for (int i = 1; i < row.Value.Count; i++)
                        {
                            int rowChildIndex = row.Value[i];
                            string namTinhThue = sView.Cells[rowChildIndex - 1, colNamTinhThue - 1].Text.Trim();

                            // Không có năm tính thuế thì gán tổng doanh thu phát sinh trong năm = 0
                            if (string.IsNullOrEmpty(namTinhThue))
                            {
                                sView.Cells[rowChildIndex - 1, colTongDoanhThuPhatSinhTrongNam - 1].Text = "0";
                                continue;
                            }
                            
                            // Nếu năm tìm thấy
                            string maHDTimKiem = !string.IsNullOrEmpty(maMT) ? GeneralFunctions.FormatKey(maMT, namTinhThue) : colMST > 0 ? GeneralFunctions.FormatKey(row.Key, namTinhThue) : namTinhThue;
                            if (dictTongDoanhThuChuaTichHD.ContainsKey(maHDTimKiem))
                                sView.Cells[rowChildIndex - 1, colTongDoanhThuPhatSinhTrongNam - 1].Text = dictTongDoanhThuChuaTichHD[maHDTimKiem].ToString();
                            else
                                sView.Cells[rowChildIndex - 1, colTongDoanhThuPhatSinhTrongNam - 1].Text = "0";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        //[Tính] Cá nhân thuộc diện phải nộp thuế
        public void CaNhanPhaiNopThue(SheetView sView, Dictionary<string, List<int>> cacHopDong,HTKKPeriodInfo PeriodInfo, int colMaHD, int colDoanhThuBinhQuanThang, int colTongDoanhThuPhatSinhTrongNam, int colSTT, int colCaNhanThuocDienPhaiNopThue, int colTuNgay, int colDenNgay, int colTemVatNam)
        {
            // Sets each main contract row's liability flag from its yearly total and then marks a
            // run's head row when all of its marked rows are flagged. A second loop afterwards
            // passes every child row to Neu1Trong2DongVatNamTichThiDongTrenAnTheo.
            try
            {
                // Kiểm tra cá nhân có thuộc diện phải nộp thuế không
                foreach (KeyValuePair<string, List<int>> row in cacHopDong)
                {
                    int rowIndex = row.Value[0];
                    for (int i = 1; i < row.Value.Count; i++)
                    {
                        int rowChildIndex = row.Value[i];
                        string maHD = sView.Cells[rowChildIndex - 1, colMaHD - 1].Text.Trim();
                        if (string.IsNullOrEmpty(maHD))
                            continue;

                        string temVatnam = sView.Cells[rowChildIndex - 1, colTemVatNam - 1].Text.Trim();
                        // Nếu là hợp đồng chính
                        if (maHD != MA_HOP_DONG)
                        {
                            // Main rows whose monthly average or yearly total is still zero are
                            // left untouched, so both columns must be filled before this method
                            // runs.
                            var doanhThuBinhQuan = Convert.ToDouble(sView.Cells[rowChildIndex - 1, colDoanhThuBinhQuanThang - 1].Value);
                            var doanhThuTongPhatSinhTrongNam = Convert.ToDouble(sView.Cells[rowChildIndex - 1, colTongDoanhThuPhatSinhTrongNam - 1].Value);
                            if (doanhThuBinhQuan == 0 || doanhThuTongPhatSinhTrongNam == 0)
                                continue;
                            
                            string tuNgay = sView.Cells[rowChildIndex - 1, colTuNgay - 1].Text.Trim();
                            string denNgay = sView.Cells[rowChildIndex - 1, colDenNgay - 1].Text.Trim();
                            // ParseExact throws on any text that is not in dd/MM/yyyy form. The
                            // catch below then ends the whole method, so the remaining rows and
                            // the second loop are not processed.
                            DateTime TuNgay = DateTime.ParseExact(tuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                            DateTime DenNgay = DateTime.ParseExact(denNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                            DateTime giaTriSoSanh = (new DateTime(DenNgay.Year, 1, 1)).AddDays(-1);
                            // Tổng doanh thu trong năm > 100.000.000 thì cá nhân thuộc diện phải nộp thuế
                            if (doanhThuTongPhatSinhTrongNam > 100000000)
                            {   
                                sView.Cells[rowChildIndex - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = true;
                            }
                            else
                            {
                                // When the sheet was filled from Excel, the child copies the
                                // header's flag; otherwise the flag is cleared to false.
                                sView.Cells[rowChildIndex - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = _nhapTuExcel ? Convert.ToBoolean(sView.Cells[rowIndex - 1, colCaNhanThuocDienPhaiNopThue - 1].Value) : false;
                            }
                        }

                        // Kiểm tra nếu các dòng vắt năm đều được tích thì tích dòng trên
                        if (temVatnam == "1")
                        {
                            // Walks up to the run's head row, then down through the marked rows,
                            // and clears isCheck if any of them is unflagged. The head row is only
                            // ever set to true here and is never cleared.
                            int countItem = rowChildIndex;
                            int rowHeader = 0;
                            bool isCheck = true;

                            while (sView.Cells[countItem - 1, colTemVatNam - 1].Text == "1")
                            {
                                countItem--;
                            }

                            rowHeader = countItem;
                            countItem++;

                            while (sView.Cells[countItem - 1, colTemVatNam - 1].Text == "1")
                            {
                                if (Convert.ToBoolean(sView.Cells[countItem - 1, colCaNhanThuocDienPhaiNopThue - 1].Value) == false)
                                    isCheck = false;

                                countItem++;
                            }

                            // Because this check repeats for each marked row, the head row
                            // reflects the flags as they stand when the last marked main row is
                            // processed.
                            if (maHD != MA_HOP_DONG && isCheck == true)
                            {
                                sView.Cells[rowHeader - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = true;
                            }
                        }
                    }
                }

                // This loop runs only after the first loop has finished, so the called method sees
                // the final flags of every row.
                foreach (KeyValuePair<string, List<int>> row in cacHopDong)
                {
                    int rowIndex = row.Value[0];
                    for(int i = 1; i < row.Value.Count; i++)
                    {
                        int rowChildIndex = row.Value[i];
                        Neu1Trong2DongVatNamTichThiDongTrenAnTheo(sView, colSTT, colTemVatNam, rowChildIndex, colCaNhanThuocDienPhaiNopThue, colTuNgay, colDenNgay);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        //Gán điều kiện nộp thuế cho các hợp đồng con theo doanh thu hoặc theo dòng chính
        public void CaNhanPhaiNopThueNeuTichHD(SheetView sView, List<int> hopDong, int colMaHD, int colSTT, int colCaNhanThuocDienPhaiNopThue, int colTongDoanhThuPhatSinhTrongNamTungCN, int colTemVatNam, int colTuNgay, int colDenNgay)
        {
            try
            {
                // The header's flag is read once before the loop and is the fallback for every
                // child whose own total is not over the threshold.
                int rowIndex = hopDong[0];
                bool isCheck = Convert.ToBoolean(sView.Cells[rowIndex - 1, colCaNhanThuocDienPhaiNopThue - 1].Value);

                int childCount = 0;
                for (int i = 1; i < hopDong.Count; i++)
                {
                    int rowChildIndex = hopDong[i];
                    string maHD = sView.Cells[rowChildIndex - 1, colMaHD - 1].Text.Trim();
                    if (string.IsNullOrEmpty(maHD))
                        continue;

                    string[] stt = sView.Cells[rowChildIndex - 1, colSTT - 1].Text.Trim().Split('.');

                    // For example, a child with a total of 90,000,000 takes true if the header is
                    // flagged and false otherwise, while a child with 150,000,000 is always set to
                    // true. Rows with the MA_HOP_DONG code keep their flag.
                    if (maHD != MA_HOP_DONG)
                    {
                        // This check uses >, like the other liability checks.
                        if (Convert.ToDouble(sView.Cells[rowChildIndex - 1, colTongDoanhThuPhatSinhTrongNamTungCN - 1].Value) > 100000000)
                            sView.Cells[rowChildIndex - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = true;
                        else
                            sView.Cells[rowChildIndex - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = isCheck;
                    }

                    childCount++;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        //Tính Doanh thu tính thuế trong kỳ
        public void DoanhThuTinhTheTrongKy(SheetView sView, Dictionary<string, List<int>> cacHopDong, int colMaHD, int colSTT, int colCaNhanThuocDienPhaiNopThue, int colDoanhThuTinhThueTrongKy,int colTongGiaTriHopDong, int colTuNgay, int colDenNgay)
        {
            // For each group, copies the contract total of each flagged main child into its
            // taxable-revenue cell, zeroes the other children, and writes the same-year sum into
            // the header.
            try
            {
                foreach (KeyValuePair<string, List<int>> row in cacHopDong)
                {
                    int rowIndex = row.Value[0];
                    // Gán = 0 để sum
                    sView.Cells[rowIndex - 1, colDoanhThuTinhThueTrongKy - 1].Value = 0;

                    // For example, two flagged main children of 120,000,000 with same-year dates
                    // and 80,000,000 spanning two years both get their values, but the header gets
                    // only 120,000,000.
                    double sumDoanhThuTinhThueTrongKy = 0;
                    for (int i = 1; i < row.Value.Count; i++)
                    {
                        int rowChildIndex = row.Value[i];
                        string maHD = sView.Cells[rowChildIndex - 1, colMaHD - 1].Text.Trim();
                        if (string.IsNullOrEmpty(maHD))
                            continue;

                        // Gán điều kiện nộp thuế cho từng hợp đồng con
                        bool isCheck = Convert.ToBoolean(sView.Cells[rowChildIndex - 1, colCaNhanThuocDienPhaiNopThue - 1].Value);
                        double tongGiaTriHopDongVatNam = Convert.ToDouble(sView.Cells[rowChildIndex - 1, colTongGiaTriHopDong - 1].Value);
                        string tuNgay = sView.Cells[rowChildIndex - 1, colTuNgay - 1].Text.Trim();
                        string denNgay = sView.Cells[rowChildIndex - 1, colDenNgay - 1].Text.Trim();
                        // Children with a missing date keep whatever taxable revenue they already
                        // held and are not added to the sum.
                        if (string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay))
                            continue;

                        // Nếu là hợp đồng chính
                        if (maHD != MA_HOP_DONG && isCheck)
                        {   
                            // HD chính thì gán
                            sView.Cells[rowChildIndex - 1, colDoanhThuTinhThueTrongKy - 1].Value = tongGiaTriHopDongVatNam;

                            // Chỉ cộng khi từ ngày và đến ngày cùng năm
                            if (!string.IsNullOrEmpty(tuNgay) && !string.IsNullOrEmpty(denNgay) && splitDay(tuNgay)[2] == splitDay(denNgay)[2])
                                sumDoanhThuTinhThueTrongKy += tongGiaTriHopDongVatNam;
                        }
                        else
                        {   // HD con thì ko gán (gán =0)
                            // Unflagged rows and rows with the MA_HOP_DONG code are forced to 0,
                            // so they drop out of the declaration totals that skip zero values.
                            sView.Cells[rowChildIndex - 1, colDoanhThuTinhThueTrongKy - 1].Value = 0;
                        }
                    }
                    // Sum cộng dồn HD con
                    sView.Cells[rowIndex - 1, colDoanhThuTinhThueTrongKy - 1].Value = sumDoanhThuTinhThueTrongKy;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void SumDoanhThuTinhTheTrongKy(SheetView sView, List<int> hopDong, int colDoanhThuTinhThueTrongKy, int colTuNgay, int colDenNgay)
        {
            // Like SumTinhTongGiaTriHD but for taxable revenue and with no handling of marked
            // runs: it sums the same-year children into the header, which is overwritten even when
            // the sum is 0.
            try
            {
                double sum = 0;
                for (int y = 1; y < hopDong.Count; y++)
                {
                    int rowInsert = hopDong[y];
                    string tuNgay = sView.Cells[rowInsert - 1, colTuNgay - 1].Text.Trim();
                    string denNgay = sView.Cells[rowInsert - 1, colDenNgay - 1].Text.Trim();
                    if (string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay))
                        continue;

                    if (!string.IsNullOrEmpty(tuNgay) && !string.IsNullOrEmpty(denNgay) && splitDay(tuNgay)[2] == splitDay(denNgay)[2])
                        sum = sum + Convert.ToDouble(sView.Cells[rowInsert - 1, colDoanhThuTinhThueTrongKy - 1].Value);
                }
                // Gán tổng giá trị phát sinh cho HD chính
                sView.Cells[hopDong[0] - 1, colDoanhThuTinhThueTrongKy - 1].Value = sum;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        //[Tính] Mã hợp đồng
        public void TinhMaHopDong(SheetView sView, HTKKCMCTTinChungInfo TTinChung, int colTuNgay, int colMaHD1, int colSTT, int colMaTrangThaiHD, int colMaHopDong2, int row, HTKKCMCTableInfo table)
        {
            try
            {
                // Only the part of STT before the first dot is used for the code's sequence
                // number.
                string[] STT = sView.Cells[row - 1, colSTT - 1].Text.Split('.');
                string maTrangThaiHD = sView.Cells[row - 1, colMaTrangThaiHD - 1].Text.Trim();
                if (string.IsNullOrEmpty(maTrangThaiHD))
                    return;

                string tuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Replace("/", "");
                if (string.IsNullOrEmpty(tuNgay))
                    return;
                //Chỉ tính cho hợp đồng khai lần đầu
                if (maTrangThaiHD != MA_HOP_DONG_KHAI_LAN_DAU)
                    return;

                // The code is built from the tax office code, the tax code (a 10-character tax
                // code gets "000" appended), the from-date with its slashes removed, and the STT
                // prefix padded to two digits, all joined by underscores. For example, STT "3.1"
                // contributes "03", and "12.2" contributes "12".
                string maHopDong2 = TTinChung.maCQTNoiNop + "_" + (TTinChung.mst.Length == 10 ? TTinChung.mst + "000_" : TTinChung.mst + "_") + tuNgay + "_" + (STT[0].Length == 1 ? "0" + STT[0] : STT[0]);

                sView.Cells[row - 1, colMaHopDong2 - 1].Text = maHopDong2;

                // The row height is refreshed after the code text is written into the row.
                GeneralFunctions.SetRowHeight(sView, row);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        //Tính Tổng doanh thu phát sinh trong kỳ của toàn bộ tờ khai (phụ lục + tờ khai chính)
        public void TongDoanhThuPhatSinhTrongKyCuaToKhai(SheetView sViewToKhai, SheetView sViewPL, HTKKPeriodInfo PeriodInfo, HTKKCMCCellInfo rowCellCt23ToKhai, Dictionary<string, List<int>> cacHopDong, int colTemVatNam, int colTongGiaTriHopDong, int colTuNgay, int colDenNgay, int colMaHD)
        {
            // Sums colTongGiaTriHopDong over qualifying appendix rows that fall in the declared
            // period and writes the sum into the declaration cell described by rowCellCt23ToKhai.
            // Both blocks read the same sViewPL and cacHopDong. Yearly and date-range periods are
            // counted in the first block when SheetInfos[1] exists and in the second block only
            // when it does not, so no row is added twice.
            try
            {
                double sum = 0;
                if (_ToKhaiInfo.SheetInfos[1] != null)
                {
                    // Tổng DTPS = Tổng DTPS của sheet 1 + Tổng DTPS của sheet 2
                    // Tính DTPS tổng sheet 1
                    if (PeriodInfo.KieuKy == "Y" || PeriodInfo.KieuKy == "D_D")
                    {
                        foreach (KeyValuePair<string, List<int>> row in cacHopDong)
                        {
                            // Unlike the per-group methods, this loop also visits element 0, so a
                            // header row is counted when it passes the same filters as a child.
                            foreach (int rowChildIndex in row.Value)
                            {
                                string temVatNam = sViewPL.Cells[rowChildIndex - 1, colTemVatNam - 1].Text.Trim();
                                if (temVatNam == "1") // Bỏ qua dòng vắt năm
                                    continue;

                                string tuNgay = sViewPL.Cells[rowChildIndex - 1, colTuNgay - 1].Text.Trim();
                                string denNgay = sViewPL.Cells[rowChildIndex - 1, colDenNgay - 1].Text.Trim();
                                string maHD = sViewPL.Cells[rowChildIndex - 1, colMaHD - 1].Text.Trim();
                                double tongGiaTriHopDong = Convert.ToDouble(sViewPL.Cells[rowChildIndex - 1, colTongGiaTriHopDong - 1].Value);
                                // Marked rows, rows with no code or dates, rows with the
                                // MA_HOP_DONG code and zero values are all skipped.
                                if (string.IsNullOrEmpty(maHD) || string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay) || maHD == MA_HOP_DONG || tongGiaTriHopDong == 0)
                                    continue;

                                if (!string.IsNullOrEmpty(tuNgay) && PeriodInfo.KieuKy == "Y" && PeriodInfo.Nam == splitDay(tuNgay)[2])
                                {
                                    sum = sum + tongGiaTriHopDong;
                                }
                                else if (PeriodInfo.KieuKy == "D_D" && PeriodInfo.TuNgay == tuNgay && PeriodInfo.DenNgay == denNgay)
                                {
                                    sum = sum + tongGiaTriHopDong;
                                }
                            }

                        }
                    }
                }

                if (_ToKhaiInfo.SheetInfos[2] != null)
                {
                    // Tính DTPS tổng sheet 2
                    foreach (KeyValuePair<string, List<int>> row in cacHopDong)
                    {
                        foreach (int rowChildIndex in row.Value)
                        {
                            string temVatNam = sViewPL.Cells[rowChildIndex - 1, colTemVatNam - 1].Text.Trim();
                            if (temVatNam == "1") // Bỏ qua dòng vắt năm
                                continue;

                            string tuNgay = sViewPL.Cells[rowChildIndex - 1, colTuNgay - 1].Text.Trim();
                            string denNgay = sViewPL.Cells[rowChildIndex - 1, colDenNgay - 1].Text.Trim();
                            string maHD = sViewPL.Cells[rowChildIndex - 1, colMaHD - 1].Text.Trim();
                            double tongGiaTriHopDong = Convert.ToDouble(sViewPL.Cells[rowChildIndex - 1, colTongGiaTriHopDong - 1].Value);
                            if (string.IsNullOrEmpty(maHD) ||string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay) || maHD == MA_HOP_DONG ||tongGiaTriHopDong == 0)
                                continue;

                            // The quarter is worked out for every row before the period type is
                            // checked. A month or year part that int.Parse cannot read throws, the
                            // error is logged, and the declaration cell is not written.
                            List<string> quy = GeneralFunctions.GetQuyByNamTC(int.Parse(splitDay(tuNgay)[1]), int.Parse(splitDay(tuNgay)[2]),"01/01");
                            if (PeriodInfo.KieuKy == "Y" && _ToKhaiInfo.SheetInfos[1] == null && PeriodInfo.Nam == splitDay(tuNgay)[2])
                            {
                                sum = sum + tongGiaTriHopDong;
                            }
                            else if (PeriodInfo.KieuKy == "M" && PeriodInfo.Thang == splitDay(tuNgay)[1] && PeriodInfo.Nam == splitDay(tuNgay)[2])
                            {
                                sum = sum + tongGiaTriHopDong;
                            }
                            else if (PeriodInfo.KieuKy == "Q" && PeriodInfo.Nam == splitDay(tuNgay)[2] && int.Parse(PeriodInfo.Quy) == int.Parse(quy[0]))
                            {
                                sum = sum + tongGiaTriHopDong;
                            }
                            else if (PeriodInfo.KieuKy == "D_D" && _ToKhaiInfo.SheetInfos[1] == null && PeriodInfo.TuNgay == tuNgay && PeriodInfo.DenNgay == denNgay)
                            {
                                sum = sum + tongGiaTriHopDong;
                            }
                        }
                    }
                }
                // The total replaces the cell value even when it is 0. RowIndex and ColIndex are
                // 1-based, like the other indexes here.
                sViewToKhai.Cells[rowCellCt23ToKhai.CellTemplate.RowIndex - 1, rowCellCt23ToKhai.CellTemplate.ColIndex - 1].Value = sum;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        //Which any or some left chidren are checked, the parent has been auto-check on
        public void CheckDongConCaNhanPhaiNopThue(SheetView sView, int colSTT, int row, int colCaNhanThuocDienPhaiNopThue, int colVatNam, int colTuNgay, int colDenNgay, int colTongDoanhThuPhatSinhTrongNamTungCaNhan)
        {
            // Works on one row and handles two cases. A head row with a cross-year date range
            // pushes flags down to its marked rows; any other row pulls its run's combined flag up
            // to the head row.
            try
            {
                string tuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                string denNgay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                if (string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay))
                    return;

                int parentIndex = 0;
                int childIndex = 0; ;

                // Nếu là dòng chính của hợp đồng vắt năm
                string vatNam = sView.Cells[row - 1, colVatNam - 1].Text.Trim();
                // Head-row case: each following marked row becomes true when its own total is over
                // 100,000,000 or the head row is flagged. For example, with the head flagged,
                // children of 50,000,000 and 150,000,000 both become true.
                if (vatNam == "0" && splitDay(tuNgay)[2] != splitDay(denNgay)[2])
                {
                    // Gán vị trí dòng cha
                    parentIndex = row;
                    childIndex = parentIndex + 1;
                    vatNam = sView.Cells[childIndex - 1, colVatNam - 1].Text.Trim();

                    while (vatNam == "1")
                    {
                        sView.Cells[childIndex - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = (Convert.ToDouble(sView.Cells[childIndex - 1, colTongDoanhThuPhatSinhTrongNamTungCaNhan - 1].Value) > 100000000) || (Convert.ToBoolean(sView.Cells[parentIndex - 1, colCaNhanThuocDienPhaiNopThue - 1].Value) == true);

                        childIndex++;
                        vatNam = sView.Cells[childIndex - 1, colVatNam - 1].Text.Trim();
                    }
                }
                else
                {
                    // When the row itself is not marked, the upward walk does not move and the row
                    // is treated as the head of the run below it.
                    childIndex = row;
                    bool isCheck = true;
                    int rowCountChild = 0;
                    while (vatNam == "1")
                    {
                        childIndex--;
                        vatNam = sView.Cells[childIndex - 1, colVatNam - 1].Text.Trim();
                    }
                    parentIndex = childIndex;
                    childIndex = parentIndex + 1;

                    vatNam = sView.Cells[childIndex - 1, colVatNam - 1].Text.Trim();
                    while (vatNam == "1")
                    {
                        if (Convert.ToBoolean(sView.Cells[childIndex - 1, colCaNhanThuocDienPhaiNopThue - 1].Value) == false)
                        {
                            isCheck = false;
                        }
                        rowCountChild++;
                        childIndex++;
                        vatNam = sView.Cells[childIndex - 1, colVatNam - 1].Text.Trim();
                    }
                    // Unlike CaNhanPhaiNopThue, this branch can also clear the head flag. For
                    // example, children flagged true and false set the head to false, while a head
                    // with no marked rows below it is left alone.
                    if (rowCountChild > 0)
                    {
                        sView.Cells[parentIndex - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = isCheck;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        //Tính Tổng Doanh thu tính thuế của toàn bộ tờ khai (phụ lục + tờ khai chính)
        public void TongDoanhThuTinhThueCuaToKhai(SheetView sViewToKhai, SheetView sViewPL, HTKKPeriodInfo PeriodInfo, HTKKCMCCellInfo rowCellCt24ToKhai, Dictionary<string, List<int>> cacHopDong, int colTemVatNam, int colDoanhThuTinhTheTrongKy, int colTuNgay, int colDenNgay, int colMaHD)
        {
            // Mirrors TongDoanhThuPhatSinhTrongKyCuaToKhai but sums taxable revenue and writes the
            // result through rowCellCt24ToKhai, with the same rule for avoiding double counting
            // between the two blocks.
            try
            {
                double sum = 0;
                if (_ToKhaiInfo.SheetInfos[1] != null)
                {
                    // Tính tổng DTTT trong kỳ của tổng sheet 1
                    if (PeriodInfo.KieuKy == "Y" || PeriodInfo.KieuKy == "D_D")
                    {
                        foreach (KeyValuePair<string, List<int>> row in cacHopDong)
                        {
                            foreach (int rowChildIndex in row.Value)
                            {
                                string temVatNam = sViewPL.Cells[rowChildIndex - 1, colTemVatNam - 1].Text.Trim();
                                if (temVatNam == "1") // Bỏ qua dòng vắt năm
                                    continue;

                                string tuNgay = sViewPL.Cells[rowChildIndex - 1, colTuNgay - 1].Text.Trim();
                                string denNgay = sViewPL.Cells[rowChildIndex - 1, colDenNgay - 1].Text.Trim();
                                string maHD = sViewPL.Cells[rowChildIndex - 1, colMaHD - 1].Text.Trim();
                                double doanhThuTinhTheKy = Convert.ToDouble(sViewPL.Cells[rowChildIndex - 1, colDoanhThuTinhTheTrongKy - 1].Value);
                                if (string.IsNullOrEmpty(maHD) ||string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay) || maHD == MA_HOP_DONG || doanhThuTinhTheKy == 0)
                                    continue;

                                // Yearly periods match on the from-date's year, and date-range
                                // periods need both dates to equal the declared ones exactly, as
                                // text.
                                if (PeriodInfo.KieuKy == "Y" && PeriodInfo.Nam == splitDay(tuNgay)[2])
                                {
                                    sum = sum + doanhThuTinhTheKy;
                                }
                                else if (PeriodInfo.KieuKy == "D_D" && PeriodInfo.TuNgay == tuNgay && PeriodInfo.DenNgay == denNgay)
                                {
                                    sum = sum + doanhThuTinhTheKy;
                                }
                            }
                        }
                    }
                }

                if (_ToKhaiInfo.SheetInfos[2] != null)
                {
                    // Tính tổng DTTT trong kỳ của tổng sheet 2
                    foreach (KeyValuePair<string, List<int>> row in cacHopDong)
                    {
                        foreach (int rowChildIndex in row.Value)
                        {
                            string temVatNam = sViewPL.Cells[rowChildIndex - 1, colTemVatNam - 1].Text.Trim();
                            if (temVatNam == "1") // Bỏ qua dòng vắt năm
                                continue;

                            string tuNgay = sViewPL.Cells[rowChildIndex - 1, colTuNgay - 1].Text.Trim();
                            string denNgay = sViewPL.Cells[rowChildIndex - 1, colDenNgay - 1].Text.Trim();
                            string maHD = sViewPL.Cells[rowChildIndex - 1, colMaHD - 1].Text.Trim();
                            double doanhThuTinhTheKy = Convert.ToDouble(sViewPL.Cells[rowChildIndex - 1, colDoanhThuTinhTheTrongKy - 1].Value);
                            if (string.IsNullOrEmpty(maHD) || string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay) || maHD == MA_HOP_DONG || doanhThuTinhTheKy == 0)
                                continue;

                            // As in the revenue total, a from-date whose parts int.Parse cannot
                            // read ends the method before the cell is written.
                            List<string> quy = GeneralFunctions.GetQuyByNamTC(int.Parse(splitDay(tuNgay)[1]), int.Parse(splitDay(tuNgay)[2]), "01/01");
                            if (PeriodInfo.KieuKy == "Y" && _ToKhaiInfo.SheetInfos[1] == null && PeriodInfo.Nam == splitDay(tuNgay)[2])
                            {
                                sum = sum + doanhThuTinhTheKy;
                            }
                            else if (PeriodInfo.KieuKy == "D_D" && _ToKhaiInfo.SheetInfos[1] == null && PeriodInfo.TuNgay == tuNgay && PeriodInfo.DenNgay == denNgay)
                            {
                                sum = sum + doanhThuTinhTheKy;
                            }
                            else if (PeriodInfo.KieuKy == "M" && PeriodInfo.Thang == splitDay(tuNgay)[1] && PeriodInfo.Nam == splitDay(tuNgay)[2])
                            {
                                sum = sum + doanhThuTinhTheKy;
                            }
                            else if (PeriodInfo.KieuKy == "Q" && PeriodInfo.Nam == splitDay(tuNgay)[2] && int.Parse(PeriodInfo.Quy) == int.Parse(quy[0]))
                            {
                                sum = sum + doanhThuTinhTheKy;
                            }
                        }
                    }
                }
                // The sum is written before the two follow-up calculations, so they run after this
                // cell holds the new total.
                sViewToKhai.Cells[rowCellCt24ToKhai.CellTemplate.RowIndex - 1, rowCellCt24ToKhai.CellTemplate.ColIndex - 1].Value = sum;

                //Tinh chi tieu 25, 26 cua to khai
                TinhChiTieu25_TK(sViewToKhai.FpSpread, _ToKhaiInfo);
                // Both calls sit inside the try block, so an earlier exception skips them as well.
                TinhChiTieu26_TK(sViewToKhai.FpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        //Xử lý phím F6 trên phụ lục
        public void KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e, Keys keyData)
        {
            // Any key other than F6 is ignored. This method has no catch, so exceptions from the
            // F6 handlers reach the caller.
            if (keyData == Keys.F6)
            {
                // The row index is lowered by one before it reaches the sheet handlers.
                idxRow = idxRow - 1;
                // The column index passed on is whatever ColumnLettersToIndex returns for column
                // "F".
                int colYear = HTKKFile.ColumnLettersToIndex("F");
                // Only sheets 1 and 2 have an F6 handler; other sheet indexes do nothing.
                if (idxSheet == 1)
                    KeyPressF6_Pl01_1(winFpSpread, ToKhaiInfo, idxSheet, idxRow, colYear, e, keyData);
                if (idxSheet == 2)
                    KeyPressF6_Pl01_2(winFpSpread, ToKhaiInfo, idxSheet, idxRow, colYear, e, keyData);
            }
        }
        #endregion
    }
}
