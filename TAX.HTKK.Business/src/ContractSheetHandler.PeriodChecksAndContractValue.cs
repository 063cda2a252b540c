/*
 * Works on contract period rows in a FarPoint sheet. Rows of one contract share the STT part
 * before the first dot, the header row carries code MA_HOP_DONG, and TemVatNam and TemDongTuSinh
 * flags of 1 mark generated rows. TuDongTachNeuVatNam first clears generated rows through
 * XoaHangVatNamNeuTuSinh and then inserts sub-period rows beneath the source row, while the two
 * Check methods validate period dates and mark failing cells pink. TinhTongGiaTriHD values one row
 * into its own cells and into the header's running totals. LayCacHangCungHopDong builds row groups
 * that SumTinhTongGiaTriHD and DoanhThuBinhQuanThangCuaHD use to rebuild the header total and its
 * monthly average. Dates are dd/MM/yyyy text parsed exactly, and every method logs and swallows
 * its exceptions.
 */
using FarPoint.Win.Spread;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class ContractSheetHandler
    {
        /// <summary>
        /// Takes a 1-based period row and, when its dates pass the checks below, clears the
        /// generated rows under it, asks TachKyNhoHonNeuVatNam for sub-periods and inserts one new
        /// row per sub-period directly beneath it, each with the same monthly price. Returns the
        /// number of rows inserted: 0 on any early exit, and the count reached so far if an
        /// exception is caught after some inserts.
        /// </summary>
        public int TuDongTachNeuVatNam(SheetView sView, HTKKCMCSheetInfo sheet, int row, int colMaHopDongKy, int colTenHopDongKy, int colTuNgay, int colDenNgay, int colGiaChoThue1Thang, int colSTT, int colTemVatNam, List<int> colAnKyXoaData, List<int> colAnKyKhongXoa, int colTemDongTuSinh, int colKyThanhToanOnDinh, int rowHD)
        {
            // Sub-periods to insert, keyed by start date, so two sub-periods can never share a
            // start date.
            Dictionary<DateTime, DateTime> dicNewKyAdded = new Dictionary<DateTime, DateTime>();
            int addRows = 0;

            try
            {
                #region xoa
                // Header rows (code MA_HOP_DONG) and rows with no code are never split.
                string tmpMaHD = sView.Cells[row - 1, colMaHopDongKy - 1].Text.Trim();
                if (string.IsNullOrEmpty(tmpMaHD) || tmpMaHD == MA_HOP_DONG) return addRows;

                // A missing start or end date leaves the row unsplit.
                string tuNgayKyThanhToan = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                if (string.IsNullOrEmpty(tuNgayKyThanhToan)) return addRows;

                string denNgayKyThanhToan = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                if (string.IsNullOrEmpty(denNgayKyThanhToan)) return addRows;

                // Dots are stripped before conversion, so 1.500.000 becomes 1500000. Text that is
                // still not an integer throws, and the catch returns 0 rows added.
                int giaChoThueCuaKy = Convert.ToInt32(sView.Cells[row - 1, colGiaChoThue1Thang - 1].Text.Trim().Replace(".", ""));
                // A zero or negative price also leaves the row unsplit.
                if (giaChoThueCuaKy <= 0) return addRows;

                // When splitDay gives the same third element for both dates, the period needs no
                // split and nothing changes.
                if (!string.IsNullOrEmpty(tuNgayKyThanhToan) && !string.IsNullOrEmpty(denNgayKyThanhToan) && splitDay(tuNgayKyThanhToan)[2] == splitDay(denNgayKyThanhToan)[2])
                {
                    return addRows;
                }
                // A date that does not match dd/MM/yyyy exactly throws and is logged before any
                // row is touched.
                DateTime tuNgayKy = DateTime.ParseExact(tuNgayKyThanhToan, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                DateTime denNgayKy = DateTime.ParseExact(denNgayKyThanhToan, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);

                // A reversed period is not split.
                if (DateTime.Compare(tuNgayKy, denNgayKy) > 0)
                {
                    return addRows;
                }

                // xóa hàng tự sinh trước
                XoaHangVatNamNeuTuSinh(sView, sheet, colMaHopDongKy, colTemVatNam, rowHD, row, colSTT);

                // xóa hàng tự tạo liên quan đến ngày tháng
                List<int> colToAddRedValidate = new List<int>();
                // Generated rows from an earlier call have just been removed, so the new rows
                // start right under the source row.
                Dictionary<DateTime, DateTime> tmpDic = TachKyNhoHonNeuVatNam(tuNgayKy, denNgayKy);
                if (tmpDic.Count > 0)
                {
                    int tmpcount = 0;
                    foreach (KeyValuePair<DateTime, DateTime> item in tmpDic)
                    {
                        dicNewKyAdded.Add(item.Key, item.Value);
                        // row + tmpcount + 1 is the 1-based row the tmpcount-th new row will
                        // occupy; for example, source row 10 with two sub-periods gives 11 and 12.
                        colToAddRedValidate.Add(row + tmpcount + 1);
                        tmpcount++;
                    }
                }
                #endregion
                #region add
                foreach (KeyValuePair<DateTime, DateTime> item in dicNewKyAdded)
                {
                    // row + addRows is a zero-based index, so the first insert lands just below
                    // the source row and each later insert goes under the previous one.
                    GeneralFunctions.InsertTableRow(sView, row + addRows, -1, row + addRows, -1, -1, sheet, 0);
                    // copy hang can tach
                    sView.Cells[row + addRows, colTuNgay - 1].Text = item.Key.ToString("dd/MM/yyyy");
                    sView.Cells[row + addRows, colDenNgay - 1].Text = item.Value.ToString("dd/MM/yyyy");
                    // The source row's monthly price is copied unchanged to every sub-period row.
                    sView.Cells[row + addRows, colGiaChoThue1Thang - 1].Value = giaChoThueCuaKy;

                    if (addRows < dicNewKyAdded.Count)
                    {
                        // Each new row is labelled with MA_KY_THANH_TOAN and its name from
                        // dicDMHopDongTmp, whatever code the source row had.
                        sView.Cells[row + addRows, colTenHopDongKy - 1].Text = dicDMHopDongTmp[MA_KY_THANH_TOAN];
                        sView.Cells[row + addRows, colMaHopDongKy - 1].Text = MA_KY_THANH_TOAN;
                    }
                    // This TemDongTuSinh marker sets the row apart from rows the user typed.
                    sView.Cells[row + addRows, colTemDongTuSinh - 1].Text = "1";
                    addRows++;
                }
                #endregion

                int count2 = 0;
                foreach (int item in colToAddRedValidate)
                {
                    // item is 1-based, hence item - 1. This TemVatNam flag is what
                    // XoaHangVatNamNeuTuSinh checks when clearing these rows on a later call.
                    sView.Cells[item - 1, colTemVatNam - 1].Text = "1";
                    count2++;
                    // Only the last inserted row is passed to ResetDongThanhToanCuoiCung.
                    if (count2 >= colToAddRedValidate.Count)
                    {
                        this.ResetDongThanhToanCuoiCung(sView, item, colTenHopDongKy, colMaHopDongKy, colTemVatNam, colTemDongTuSinh, colDenNgay, rowHD);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged only; the caller still receives addRows.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return addRows;
        }


        /// <summary>
        /// Counts the unbroken run of rows directly below the 1-based startRow that have a
        /// non-header code, a TemVatNam value of 1 and an STT prefix equal to the header row's STT,
        /// then removes that run in one RemoveDataRows call. For example, with header STT 3, rows
        /// 3.1 and 3.2 flagged 1 followed by 3.3 flagged 0 give rows = 2.
        /// </summary>
        public void XoaHangVatNamNeuTuSinh(SheetView sView, HTKKCMCSheetInfo sheet, int colMaHD, int colTemVatNam, int rowHD, int startRow, int colSTT)
        {
            try
            {
                // rowHD is 1-based; its STT is the group key the removed rows must share.
                string maHDNew = sView.Cells[rowHD - 1, colSTT - 1].Text.Trim();
                int rows = 0;
                // xoa nhung ky tu sinh boi vat nam bat dau tu vi tri ma can tach
                for (int i = 1; i < 100; ++i)
                {
                    // startRow + i - 1 is zero-based, so this reads the row i places below
                    // startRow; at most 99 rows are scanned.
                    string tmp = sView.Cells[startRow + i - 1, colSTT - 1].Text.Trim();
                    string tmpMaHd = sView.Cells[startRow + i - 1, colMaHD - 1].Text.Trim();
                    // A cell with no value converts to 0 and ends the run. Non-numeric text
                    // throws, and then nothing is removed.
                    int tmpIsVatNamAuto = Convert.ToInt32(sView.Cells[startRow + i - 1, colTemVatNam - 1].Value);
                    if (string.IsNullOrEmpty(tmpMaHd) || tmpMaHd == MA_HOP_DONG)
                    {
                        break;
                    }
                    else
                    if (tmpIsVatNamAuto != 1)
                    {
                        break;
                    }
                    // Only the part before the first dot is compared, so 3.2 matches header 3.
                    if (tmp.IndexOf(".") >= 0) tmp = tmp.Substring(0, tmp.IndexOf("."));
                    if (string.IsNullOrEmpty(tmp) || tmp != maHDNew)
                    {
                        break;
                    }

                    // Any failed check exits the loop, so rows is the length of the run.
                    rows = i;
                }
                // Nothing is removed when the first row below already fails a check.
                if (rows > 0) GeneralFunctions.RemoveDataRows(sView, 0, startRow, rows, sheet);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks one period row against the next row of the same contract; here row is used
        /// directly as a zero-based sheet index. On the first failure it marks cells pink with the
        /// given message and returns false. It returns true when the pair is out of scope (header
        /// row, different contract, empty dates) or when parsing throws.
        /// </summary>
        public bool CheckCungHDCacKyPhaiLienTiep(SheetView sView, HTKKCMCSheetInfo sheet, int row, int colMaHD, int colSTT, int colTuNgay, int colDenNgay, int colTemVatNam, int colNamTinhThue, string errorKyKeTiepLonHonKyBatDau, string errorKyThanhToanPhaiLienTiepNhau)
        {
            try
            {
                string maHD = sView.Cells[row, colMaHD - 1].Text.Trim();
                // Header rows are not checked.
                if (maHD == MA_HOP_DONG) return true;
                string stt = sView.Cells[row, colSTT - 1].Text;
                if (stt.IndexOf(".") >= 0) stt = stt.Substring(0, stt.IndexOf("."));
                string sttNext = sView.Cells[row + 1, colSTT - 1].Text;
                if (sttNext.IndexOf(".") >= 0) sttNext = sttNext.Substring(0, sttNext.IndexOf("."));
                // A non-empty next STT with a different prefix means the next row belongs to
                // another contract. An empty next STT does not end the check.
                if (!string.IsNullOrEmpty(sView.Cells[row + 1, colSTT - 1].Text) && stt != sttNext)
                {
                    return true;
                }

                string tuNgay = sView.Cells[row, colTuNgay - 1].Text.Trim();
                string denNgay = sView.Cells[row, colDenNgay - 1].Text.Trim();

                string tuNgayNext = sView.Cells[row + 1, colTuNgay - 1].Text.Trim();
                string denNgayNext = sView.Cells[row + 1, colDenNgay - 1].Text.Trim();
                string temVatNam = sView.Cells[row + 1, colTemVatNam - 1].Text.Trim();
                string namTinhThue = sView.Cells[row + 1, colNamTinhThue - 1].Text.Trim();

                // Missing dates on either row skip the check rather than fail it.
                if (string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay) || string.IsNullOrEmpty(tuNgayNext) || string.IsNullOrEmpty(denNgayNext))
                    return true;

                DateTime tuNgayKy = DateTime.ParseExact(tuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                DateTime denNgayKy = DateTime.ParseExact(denNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);

                DateTime tuNgayKyNext = DateTime.ParseExact(tuNgayNext, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                DateTime denNgayKyNext = DateTime.ParseExact(denNgayNext, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);

                // The current period must not start after it ends.
                if (DateTime.Compare(tuNgayKy, denNgayKy) > 0)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, row, colTuNgay - 1, errorKyKeTiepLonHonKyBatDau, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, row, colDenNgay - 1, errorKyKeTiepLonHonKyBatDau, 0);
                    return false;
                }

                // ky lien truoc khong phai la ky vat nam
                if (temVatNam != "1")
                {
                    // Unless the next row is flagged as generated, it must start exactly one day
                    // after this one ends. An end of 31/03/2024 needs a next start of 01/04/2024;
                    // anything else marks both boundary cells.
                    if (DateTime.Compare(denNgayKy.AddDays(1), tuNgayKyNext) != 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, row, colDenNgay - 1, errorKyThanhToanPhaiLienTiepNhau, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, row + 1, colTuNgay - 1, errorKyThanhToanPhaiLienTiepNhau, 0);
                        return false;
                    }
                }

                // A reversed next period is reported on the current row's date cells.
                if (DateTime.Compare(tuNgayKyNext, denNgayKyNext) > 0)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, row, colTuNgay - 1, errorKyKeTiepLonHonKyBatDau, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, row, colDenNgay - 1, errorKyKeTiepLonHonKyBatDau, 0);
                    return false;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return true;
        }


        /// <summary>
        /// Validates the 1-based period row rowKy against its contract header row rowHD. The period
        /// must start no earlier than the contract, end no later than it, and start no later than
        /// it ends. Checks run in that order, and only the first failure is marked and returned as
        /// false; empty dates or a parse error return true.
        /// </summary>
        public bool CheckDenNgayNhoHonTuNgay(SheetView sView, int rowHD, int rowKy, int colTuNgay, int colDenNgay,string errorDenNgayPhaiLonHonTuNgay, string errorTuNgayKyLonHonTuNgayHD, string errorDenNgayKyNhoHonDenNgayHD, bool tuDongXoaThongBao, int colTemVatNam)
        {
            try
            {
                string tuNgayHD = sView.Cells[rowHD - 1, colTuNgay - 1].Text.Trim();
                string denNgayHD = sView.Cells[rowHD - 1, colDenNgay - 1].Text.Trim();

                string tuNgayKyThanhToan = sView.Cells[rowKy - 1, colTuNgay - 1].Text.Trim();
                string denNgayKyThanhToan = sView.Cells[rowKy - 1, colDenNgay - 1].Text.Trim();

                // An empty date on either row passes.
                if (string.IsNullOrEmpty(tuNgayKyThanhToan) || string.IsNullOrEmpty(denNgayKyThanhToan) || string.IsNullOrEmpty(tuNgayHD) || string.IsNullOrEmpty(denNgayHD))
                    return true;

                string temVatNamTmp = sView.Cells[rowKy - 1, colTemVatNam - 1].Text.Trim();

                // Old marks are cleared before checking, so a row corrected since the last pass
                // loses its mark. Generated rows (TemVatNam 1) are cleared with
                // RemoveValidateBackGround, other rows with RemoveValidate.
                if (tuDongXoaThongBao)
                {
                    if (temVatNamTmp != "1")
                    {
                        HTKKFile.RemoveValidate(sView, rowKy - 1, colTuNgay - 1, false);
                        HTKKFile.RemoveValidate(sView, rowKy - 1, colDenNgay - 1, false);
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround(sView, rowKy - 1, colTuNgay - 1);
                        HTKKFile.RemoveValidateBackGround(sView, rowKy - 1, colDenNgay - 1);
                    }
                }

                DateTime tuNgayRaw = DateTime.ParseExact(tuNgayHD, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                DateTime denNgayRaw = DateTime.ParseExact(denNgayHD, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);

                DateTime tuNgayKyapply = DateTime.ParseExact(tuNgayKyThanhToan, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                DateTime denNgayKyApply = DateTime.ParseExact(denNgayKyThanhToan, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);

                // For example, a contract from 01/01/2024 with a period from 15/12/2023 fails
                // here, and the period's start cell is marked.
                if (DateTime.Compare(tuNgayRaw, tuNgayKyapply) > 0)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, rowKy - 1, colTuNgay - 1, errorTuNgayKyLonHonTuNgayHD, 0);
                    return false;
                }

                // The period must end on or before the contract's end date.
                if (DateTime.Compare(denNgayKyApply, denNgayRaw) > 0)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, rowKy - 1, colDenNgay - 1, errorDenNgayKyNhoHonDenNgayHD, 0);
                    return false;
                }

                if (DateTime.Compare(tuNgayKyapply, denNgayKyApply) > 0)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, rowKy - 1, colTuNgay - 1, errorDenNgayPhaiLonHonTuNgay, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, rowKy - 1, colDenNgay - 1, errorDenNgayPhaiLonHonTuNgay, 0);
                    return false;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return true;
        }

        /// <summary>
        /// Groups every data row of every table by the STT text before its first dot, mapping that
        /// prefix to the 1-based row numbers in scan order. For example, STT 2, 2.1 and 2.2 in rows
        /// 8 to 10 give key 2 with [8, 9, 10]; the summing methods treat the first entry as the
        /// contract header. Rows with empty STT are skipped, null input gives an empty result, and
        /// an exception returns the groups built so far.
        /// </summary>
        public Dictionary<string, List<int>> LayCacHangCungHopDong(SheetView sView, HTKKCMCSheetInfo sheet, int colSTT)
        {
            Dictionary<string, List<int>> dicTongHopHang = new Dictionary<string, List<int>>();
            if (sheet == null || sView == null) return dicTongHopHang;

            try
            {
                for (int tableIndex = 0; tableIndex < sheet.Tables.Count; tableIndex++)
                {
                    HTKKCMCTableInfo table = sheet.Tables[tableIndex];
                    HTKKCMCDataLocation dataLocation = table.Location;
                    int templateRowStart = dataLocation.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rowValues = table.RowsValues;
                    for (int loop = 0; loop < rowValues.Count; loop++)
                    {
                        // The template row start is used as 1-based, hence startRow - 1 for the
                        // cell; one sheet row is read per entry in RowsValues.
                        int startRow = templateRowStart + loop;
                        string stt = sView.Cells[startRow - 1, colSTT - 1].Text.Trim();
                        if (string.IsNullOrEmpty(stt)) continue;
                        string[] tmp = stt.Split('.');
                        // Rows from different tables with the same prefix end up in one list.
                        if (dicTongHopHang.ContainsKey(tmp[0]))
                        {
                            dicTongHopHang[tmp[0]].Add(startRow);
                        }
                        else
                        {
                            List<int> colIDs = new List<int>();
                            colIDs.Add(startRow);
                            dicTongHopHang.Add(tmp[0], colIDs);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return dicTongHopHang;
        }

        /// <summary>
        /// Computes the month count and value of one 1-based period row, writes them to its
        /// TemTronThang, TemSoThang and TongGiaTriHD cells, and adds them to the running totals
        /// read from header row rowHD at entry. Because the header total is read and then
        /// increased, calling this twice for one row counts that row twice. Returns the new header
        /// total, or the total as read when the row is skipped.
        /// </summary>
        public double TinhTongGiaTriHD(SheetView sView, int rowHD, int row, int colMaHD, int colTuNgay, int colDenNgay, int colGiaChoThue1Thang, int colTemVatNam, int colTongGiaTriHD, int colTemSoThang, int colTemTronThang, int colSoThang, bool tuDongSoThang)
        {
            double tongGiaTriDV = 0;
            double soThang = 0;
            try
            {
                // The header's total and month count serve as accumulators across all rows of the
                // contract.
                tongGiaTriDV = Convert.ToDouble(sView.Cells[rowHD - 1, colTongGiaTriHD - 1].Value);
                soThang = Convert.ToDouble(sView.Cells[rowHD - 1, colTemSoThang - 1].Value);
                double tmpGiaTriKy = 0;
                string tmpMaHD = sView.Cells[row - 1, colMaHD - 1].Text.Trim();
                if (string.IsNullOrEmpty(tmpMaHD)) return tongGiaTriDV;

                double giaTriChoThue1Thang = Convert.ToDouble(sView.Cells[row - 1, colGiaChoThue1Thang - 1].Value);
                string tmpVatNam = sView.Cells[row - 1, colTemVatNam - 1].Text.Trim();
                // A non-numeric flag throws, and the header total read so far is returned.
                int temIsVatNamTmp = !string.IsNullOrEmpty(tmpVatNam) ? Convert.ToInt32(tmpVatNam) : 0;

                string tungNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                string denNgay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                if (string.IsNullOrEmpty(tungNgay) || string.IsNullOrEmpty(denNgay) || giaTriChoThue1Thang <= 0 || string.IsNullOrEmpty(tmpMaHD)) return tongGiaTriDV;

                if (tmpMaHD != MA_HOP_DONG)
                {
                    #region tinh vat nam gan nhat
                    DateTime tungNgayHD = DateTime.ParseExact(tungNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    DateTime denngayHd = DateTime.ParseExact(denNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    string tungNamTinhThue = tungNgayHD.ToString("yyyy");
                    string denNamTinhThue = denngayHd.ToString("yyyy");
                    #endregion
                    #region tinh so thang
                    double tmpSoThang = 0;
                    string tronThang = "0";
                    int rowVatNamApply = 0;
                    int countRowBack = 0;
                    string tuNgayVatNamTmp = "";
                    string denNgayVatNamTmp = "";
                    // Finds the reference period: the nearer of the two rows above that is not
                    // flagged 1. row - 2 is the zero-based index of the row directly above.
                    // Because generated rows sit directly under their source row, this reaches the
                    // source row for the first or second generated row.
                    if (sView.Cells[row - 2, colTemVatNam - 1].Text.Trim() != "1")
                    {
                        tuNgayVatNamTmp = sView.Cells[row - 2, colTuNgay - 1].Text.Trim();
                        denNgayVatNamTmp = sView.Cells[row - 2, colDenNgay - 1].Text.Trim();
                        rowVatNamApply = row - 1;
                        countRowBack++;
                    }
                    else if (sView.Cells[row - 3, colTemVatNam - 1].Text.Trim() != "1")
                    {
                        tuNgayVatNamTmp = sView.Cells[row - 3, colTuNgay - 1].Text.Trim();
                        denNgayVatNamTmp = sView.Cells[row - 3, colDenNgay - 1].Text.Trim();
                        rowVatNamApply = row - 2;
                        countRowBack++;
                    }
                    // These stay at MinValue when neither row above qualifies or its dates are
                    // empty; the generated-row branch then does not apply.
                    DateTime tuNgayApply = DateTime.MinValue;
                    DateTime denNgayApply = DateTime.MinValue;
                    if (!string.IsNullOrEmpty(denNgayVatNamTmp) && !string.IsNullOrEmpty(tuNgayVatNamTmp))
                    {
                        tuNgayApply = DateTime.ParseExact(tuNgayVatNamTmp, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                        denNgayApply = DateTime.ParseExact(denNgayVatNamTmp, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    }
                    #endregion
                    #region denngay = 31, tungay =  ngay bat dau thang, thi cach tinh phai phu thuoc vao vat nam phai la con so lien tiep
                    // For a generated row, the reference period decides the formula. It applies
                    // when that period runs whole months (starts on day 1 and ends on a month end)
                    // or ends the day before its start day, as 15/11/2023 to 14/02/2024 does.
                    if (temIsVatNamTmp == 1 && !string.IsNullOrEmpty(denNgayVatNamTmp) && !string.IsNullOrEmpty(tuNgayVatNamTmp)
                        && ((tuNgayApply.Day == 1 && denNgayApply.Day == DateTime.DaysInMonth(denNgayApply.Year, denNgayApply.Month))
                        || (denNgayApply.Day != DateTime.DaysInMonth(denNgayApply.Year, denNgayApply.Month) && (tuNgayApply.Day - denNgayApply.Day == 1))))
                    {
                        // Whole months, tag 1. For example, 01/01/2024 to 31/03/2024 gives (0 *
                        // 12) + 2 + 1 = 3 months, valued at 3 times the monthly price.
                        if (tungNgayHD.Day == 1 && denngayHd.Day == DateTime.DaysInMonth(denngayHd.Year, denngayHd.Month))
                        {
                            tmpSoThang = tmpGiaTriKy = (((denngayHd.Year - tungNgayHD.Year) * 12) + (denngayHd.Month - tungNgayHD.Month)) + 1;
                            tmpGiaTriKy = tmpGiaTriKy * giaTriChoThue1Thang;
                            tronThang = "1";
                        }
                        else
                        if (tungNgayHD.Day != 1 && (denngayHd.Day == DateTime.DaysInMonth(denngayHd.Year, denngayHd.Month)))
                        {
                            tmpSoThang = tmpGiaTriKy = ((denngayHd.Year - tungNgayHD.Year) * 12) + (denngayHd.Month - tungNgayHD.Month);
                            // The part month up to the first month end is divided by the length of
                            // one reference cycle. With reference 15/11/2023 to 14/02/2024 and row
                            // 15/11/2023 to 31/12/2023, this gives 1 + (30 - 15 + 1) / (30 - 15 +
                            // 14 + 1) = 1 + 16/30, about 1.5333.
                            tmpSoThang = tmpGiaTriKy = tmpGiaTriKy + ((DateTime.DaysInMonth(tuNgayApply.Year, tuNgayApply.Month) - tungNgayHD.Day + 1) / (double)(DateTime.DaysInMonth(tuNgayApply.Year, tuNgayApply.Month) - tuNgayApply.Day + denNgayApply.Day + 1));
                            tmpGiaTriKy = tmpGiaTriKy * giaTriChoThue1Thang;
                            tronThang = "3.1";
                        }
                        else
                        if (tungNgayHD.Day == 1 && (denngayHd.Day != DateTime.DaysInMonth(denngayHd.Year, denngayHd.Month)))
                        {
                            // ky thanh toan van ok
                            tmpSoThang = tmpGiaTriKy = ((denngayHd.Year - tungNgayHD.Year) * 12) + (denngayHd.Month - tungNgayHD.Month);
                            // Same cycle length as the denominator, with the end day as the
                            // numerator. With the same reference, row 01/01/2024 to 14/02/2024
                            // gives 1 + 14 / ((30 - 15 + 1) + 14) = 1 + 14/30, about 1.4667.
                            tmpSoThang = tmpGiaTriKy = tmpGiaTriKy + (denngayHd.Day / ((double)(DateTime.DaysInMonth(tuNgayApply.Year, tuNgayApply.Month) - tuNgayApply.Day + 1) + denNgayApply.Day));
                            tmpGiaTriKy = tmpGiaTriKy * giaTriChoThue1Thang;
                            tronThang = "3.2";
                        }
                        // If none of the three cases matched, count and value stay 0 and tag 0 is
                        // written.
                        sView.Cells[row - 1, colTemTronThang - 1].Text = tronThang.ToString();
                        sView.Cells[row - 1, colTemSoThang - 1].Text = tmpSoThang.ToString();
                        // The row shows a rounded value, while the unrounded value goes into the
                        // header total below.
                        sView.Cells[row - 1, colTongGiaTriHD - 1].Text = Math.Round(tmpGiaTriKy, 0).ToString();


                        // tinh tong cho hd vat nam
                        if (sView.Cells[row - 1, colTemVatNam - 1].Text.Trim() == "1" &&
                        sView.Cells[row - 2, colTemVatNam - 1].Text.Trim() == "1" && sView.Cells[row - 3, colTemVatNam - 1].Text.Trim() != "1")
                        {
                            // When this row and the one above are generated and the row two above
                            // is not, this is the second of two generated rows. Their counts and
                            // values are summed into the source row at zero-based index row - 3.
                            sView.Cells[row - 3, colTemSoThang - 1].Text = Convert.ToString(Convert.ToDouble(sView.Cells[row - 1, colTemSoThang - 1].Value) +
                                Convert.ToDouble(sView.Cells[row - 2, colTemSoThang - 1].Value));
                            sView.Cells[row - 3, colTongGiaTriHD - 1].Text = Convert.ToString(Convert.ToDouble(sView.Cells[row - 1, colTongGiaTriHD - 1].Value) +
                                Convert.ToDouble(sView.Cells[row - 2, colTongGiaTriHD - 1].Value));
                        }
                        // The total accumulates unrounded values; only the written header text is
                        // rounded.
                        tongGiaTriDV += tmpGiaTriKy;
                        soThang += tmpSoThang;
                        sView.Cells[rowHD - 1, colTongGiaTriHD - 1].Text = Math.Round(tongGiaTriDV, 0).ToString();

                        #region tinh tong thang
                        if (tuDongSoThang)
                        {
                            // TemSoThang keeps the exact count, while SoThang shows it rounded to
                            // whole months.
                            sView.Cells[rowHD - 1, colTemSoThang - 1].Value = soThang;
                            sView.Cells[rowHD - 1, colSoThang - 1].Text = Math.Round(soThang, 0).ToString();
                        }
                        #endregion
                    }
                    #endregion
                    #region khong cung nam
                    else
                    {
                        // Outside the generated-row case, a period whose splitDay parts differ is
                        // not valued here, and the header total is returned unchanged.
                        if (!string.IsNullOrEmpty(tungNgay) && !string.IsNullOrEmpty(denNgay) && splitDay(tungNgay)[2] != splitDay(denNgay)[2])
                        {
                            return tongGiaTriDV;
                        }
                        if (tungNgayHD.Day == 1 && denngayHd.Day == DateTime.DaysInMonth(denngayHd.Year, denngayHd.Month))
                        {
                            // Whole months, tag 1. For example, 01/01/2024 to 31/12/2024 gives 11
                            // + 1 = 12.
                            tmpSoThang = tmpGiaTriKy = ((denngayHd.Year - tungNgayHD.Year) * 12) + (denngayHd.Month - tungNgayHD.Month) + 1;
                            tmpGiaTriKy = tmpGiaTriKy * giaTriChoThue1Thang;
                            tronThang = "1";
                        }
                        else
                        if (tungNgayHD.Day != 1 &&
                            denngayHd.Day != DateTime.DaysInMonth(denngayHd.Year, denngayHd.Month) && tungNgayHD.Day - denngayHd.Day == 1)
                        {
                            // ky thanh toan van ok
                            tmpSoThang = tmpGiaTriKy = ((denngayHd.Year - tungNgayHD.Year) * 12) + (denngayHd.Month - tungNgayHD.Month);
                            // An end day one before the start day counts the month difference
                            // alone, tag 2. For example, 15/01/2024 to 14/04/2024 gives 3.
                            tmpGiaTriKy = tmpGiaTriKy * giaTriChoThue1Thang;
                            tronThang = "2";
                        }
                        else
                        if (tungNgayHD.Day != 1 &&
                            denngayHd.Day != DateTime.DaysInMonth(denngayHd.Year, denngayHd.Month) && tungNgayHD.Day - denngayHd.Day > 1)
                        {
                            tmpSoThang = ((denngayHd.Year - tungNgayHD.Year) * 12) + (denngayHd.Month - tungNgayHD.Month);
                            // A start day more than one past the end day subtracts the missing
                            // days over the end month's length, tag 4. For example, 20/01/2024 to
                            // 10/04/2024 gives 3 - 9/30 = 2.7.
                            tmpSoThang = tmpGiaTriKy = tmpSoThang - ((double)(tungNgayHD.Day - denngayHd.Day - 1) / DateTime.DaysInMonth(denngayHd.Year, denngayHd.Month));
                            tmpGiaTriKy = tmpGiaTriKy * giaTriChoThue1Thang;
                            tronThang = "4";
                        }
                        else
                        if (tungNgayHD.Day != 1 &&
                            denngayHd.Day != DateTime.DaysInMonth(denngayHd.Year, denngayHd.Month) && tungNgayHD.Day - denngayHd.Day < 1)
                        {
                            // ky thanh toan van ok
                            tmpSoThang = ((denngayHd.Year - tungNgayHD.Year) * 12) + (denngayHd.Month - tungNgayHD.Month);
                            // An end day on or after the start day adds the covered days over the
                            // end month's length, tag 5. For example, 10/01/2024 to 20/03/2024
                            // gives 2 + 11/31, about 2.3548.
                            tmpSoThang = tmpGiaTriKy = tmpSoThang + ((double)(denngayHd.Day - tungNgayHD.Day + 1) / DateTime.DaysInMonth(denngayHd.Year, denngayHd.Month));
                            tmpGiaTriKy = tmpGiaTriKy * giaTriChoThue1Thang;
                            tronThang = "5";
                        }
                        else
                        if (tungNgayHD.Day != 1 &&
                           denngayHd.Day == DateTime.DaysInMonth(denngayHd.Year, denngayHd.Month) && tungNgayHD.Day - denngayHd.Day < 1)
                        {
                            // ky thanh toan van ok
                            tmpSoThang = ((denngayHd.Year - tungNgayHD.Year) * 12) + (denngayHd.Month - tungNgayHD.Month);
                            // The same formula applies when the end falls on a month end, tag 6.1.
                            // For example, 10/01/2024 to 31/03/2024 gives 2 + 22/31, about 2.7097.
                            tmpSoThang = tmpGiaTriKy = tmpSoThang + ((double)(denngayHd.Day - tungNgayHD.Day + 1) / DateTime.DaysInMonth(denngayHd.Year, denngayHd.Month));
                            tmpGiaTriKy = tmpGiaTriKy * giaTriChoThue1Thang;
                            tronThang = "6.1";
                        }
                        else
                        if (tungNgayHD.Day == 1 &&
                            (denngayHd.Day != DateTime.DaysInMonth(denngayHd.Year, denngayHd.Month)) && tungNgayHD.Day - denngayHd.Day < 1)
                        {
                            // ky thanh toan van ok
                            tmpSoThang = tmpGiaTriKy = (((denngayHd.Year - tungNgayHD.Year) * 12) + (denngayHd.Month - tungNgayHD.Month)) +
                                ((ConvertHelpers.ConvertToDouble1(denngayHd.Day) / ConvertHelpers.ConvertToDouble1(DateTime.DaysInMonth(denngayHd.Year, denngayHd.Month))));
                            // Tag 6.2: a start on day 1 with a mid-month end adds the end day
                            // divided by the end month's length, each value passed through
                            // ConvertHelpers.ConvertToDouble1.
                            tmpGiaTriKy = tmpGiaTriKy * giaTriChoThue1Thang;
                            tronThang = "6.2";
                        }
                        else
                        {
                            // Remaining combinations count the month difference plus one, tag 7.
                            // For example, 30/01/2024 to 29/02/2024, where the end is a month end
                            // and the start day is later, gives 2.
                            tmpSoThang = tmpGiaTriKy = (((denngayHd.Year - tungNgayHD.Year) * 12) + (denngayHd.Month - tungNgayHD.Month)) + 1;
                            tmpGiaTriKy = tmpGiaTriKy * giaTriChoThue1Thang;
                            tronThang = "7";
                        }
                        tongGiaTriDV += tmpGiaTriKy;
                        soThang += tmpSoThang;
                        sView.Cells[row - 1, colTemTronThang - 1].Text = tronThang.ToString();
                        sView.Cells[row - 1, colTemSoThang - 1].Text = tmpSoThang.ToString();
                        sView.Cells[row - 1, colTongGiaTriHD - 1].Text = Math.Round(tmpGiaTriKy, 0).ToString();

                        // The header total is rewritten on every call with the running sum.
                        sView.Cells[rowHD - 1, colTongGiaTriHD - 1].Text = Math.Round(tongGiaTriDV, 0).ToString();
                        // tinh tong cho hd vat nam
                        if (sView.Cells[row - 1, colTemVatNam - 1].Text.Trim() == "1" &&
                        sView.Cells[row - 2, colTemVatNam - 1].Text.Trim() == "1" && sView.Cells[row - 3, colTemVatNam - 1].Text.Trim() != "1")
                        {
                            sView.Cells[row - 3, colTemSoThang - 1].Text = Convert.ToString(Convert.ToDouble(sView.Cells[row - 1, colTemSoThang - 1].Value) +
                                Convert.ToDouble(sView.Cells[row - 2, colTemSoThang - 1].Value));
                            sView.Cells[row - 3, colTongGiaTriHD - 1].Text = Convert.ToString(Convert.ToDouble(sView.Cells[row - 1, colTongGiaTriHD - 1].Value) +
                                Convert.ToDouble(sView.Cells[row - 2, colTongGiaTriHD - 1].Value));
                        }

                        #region tinh tong thang
                        if (tuDongSoThang)
                        {
                            sView.Cells[rowHD - 1, colTemSoThang - 1].Value = soThang;
                            sView.Cells[rowHD - 1, colSoThang - 1].Text = Math.Round(soThang, 0).ToString();
                        }
                        #endregion
                    }
                    #endregion

                    #region lock/unlock header
                    if (tmpMaHD != MA_HOP_DONG)
                    {
                        // After each valuation, the period row's total column is passed to
                        // LockUnLockCol with both flags false.
                        GeneralFunctions.LockUnLockCol(sView, row, colTongGiaTriHD, false, false);
                    }
                    else
                    {
                        GeneralFunctions.LockUnLockCol(sView, rowHD, colTongGiaTriHD, true, false);
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // On an exception, the return value is whatever total had been reached.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return tongGiaTriDV;
        }

        /// <summary>
        /// Recomputes a contract's header total from a group built by LayCacHangCungHopDong, whose
        /// first entry is the 1-based header row and the rest its period rows. Only rows whose
        /// dates give equal splitDay parts are summed, so a source row spanning two parts is left
        /// out while its generated rows count. The header cell is overwritten, not added to, and an
        /// empty list throws on hopDong[0] and is only logged.
        /// </summary>
        public void SumTinhTongGiaTriHD(SheetView sView, List<int> hopDong, int colTongGiaTriHD, int colTuNgay, int colDenNgay, int colTemVatNam)
        {
            try
            {
                double tongGiaTriHD = 0;
                for (int i = 1; i < hopDong.Count; ++i)
                {
                    int row = hopDong[i];
                    string tuNgayKyThanhToan = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                    string denNgayKyThanhToan = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                    // Rows with missing dates add nothing.
                    if (string.IsNullOrEmpty(tuNgayKyThanhToan) || string.IsNullOrEmpty(denNgayKyThanhToan))
                    {
                        continue;
                    }
                    if (!string.IsNullOrEmpty(tuNgayKyThanhToan) && !string.IsNullOrEmpty(denNgayKyThanhToan) && splitDay(tuNgayKyThanhToan)[2] == splitDay(denNgayKyThanhToan)[2])
                    {
                        tongGiaTriHD += Convert.ToDouble(sView.Cells[row - 1, colTongGiaTriHD - 1].Value);
                        int rowVatNam = 0;
                        // For a generated row, this locates its source row: the row above if
                        // flagged 0, otherwise the row two above if flagged 0. An empty flag does
                        // not qualify here.
                        if (sView.Cells[row - 1, colTemVatNam - 1].Text.Trim() == "1")
                        {
                            if (sView.Cells[row - 2, colTemVatNam - 1].Text.Trim() == "0")
                                rowVatNam = row - 1;
                            if (rowVatNam == 0 && sView.Cells[row - 3, colTemVatNam - 1].Text.Trim() == "0")
                                rowVatNam = row - 2;
                            if (rowVatNam > 0)
                            {
                                // rowVatNam is 1-based, so rowVatNam - 1 is the source cell, and
                                // rowVatNam and rowVatNam + 1 are the zero-based indexes of the
                                // two rows beneath it. Their totals, for example 16000000 and
                                // 14000000, are summed into the source as 30000000.
                                sView.Cells[rowVatNam - 1, colTongGiaTriHD - 1].Value = Convert.ToDouble(sView.Cells[rowVatNam, colTongGiaTriHD - 1].Value)
                                + Convert.ToDouble(sView.Cells[rowVatNam + 1, colTongGiaTriHD - 1].Value);
                            }
                        }
                    }
                }
                // Written once after the loop, so the header holds only the sum of qualifying
                // rows; a list with just the header writes 0.
                sView.Cells[hopDong[0] - 1, colTongGiaTriHD - 1].Value = tongGiaTriHD;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        // tong doanh thu / so thang
        public void DoanhThuBinhQuanThangCuaHD(SheetView sView, int colTongGiaTriHD, int colDoanhThuBinhQuanThang, int colMaHD, int colSoThangChoThueCuaHD, List<int> hopDong)
        {
            try
            {
                // hopDong[0] is the header row. The average is the header's total divided by its
                // month count, rounded to a whole number; for example, 36000000 over 12 gives
                // 3000000.
                int rowHD = hopDong[0];
                for (int i = 1; i < hopDong.Count; ++i)
                {
                    int row = hopDong[i];
                    string maHD = sView.Cells[row - 1, colMaHD - 1].Text.Trim();
                    // Header-coded and codeless rows are skipped; if no row remains, the header
                    // cell is not touched.
                    if (string.IsNullOrEmpty(maHD) || maHD == MA_HOP_DONG) continue;

                    double tongGiaDNTM = Convert.ToDouble(sView.Cells[rowHD - 1, colTongGiaTriHD - 1].Value);
                    double tongSoThangHD = Convert.ToDouble(sView.Cells[rowHD - 1, colSoThangChoThueCuaHD - 1].Value);
                    // A zero total or zero month count writes 0 to both cells instead of dividing.
                    if (tongGiaDNTM == 0 || tongSoThangHD == 0)
                    {
                        sView.Cells[row - 1, colDoanhThuBinhQuanThang - 1].Value = 0;
                        sView.Cells[rowHD - 1, colDoanhThuBinhQuanThang - 1].Value = 0;
                        continue;
                    }
                    double doanhThuBQ = Math.Round((tongGiaDNTM / tongSoThangHD), 0);
                    sView.Cells[row - 1, colDoanhThuBinhQuanThang - 1].Value = doanhThuBQ;
                    // Every period row and the header receive the same value; the header cell is
                    // rewritten once per row.
                    sView.Cells[rowHD - 1, colDoanhThuBinhQuanThang - 1].Value = doanhThuBQ;
                }
            }
            catch (Exception ex)
            {
                // Errors such as an empty list are logged only.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

    }
}
