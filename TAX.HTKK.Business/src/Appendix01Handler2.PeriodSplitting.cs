/*
 * Splits payment-period rows of a FarPoint sheet into smaller child periods, validates period
 * dates against each other and against a contract row (rowHD), and computes month counts, period
 * values, contract totals and a monthly average. Rows that share the part of colSTT before the
 * first '.' belong to one contract. Generated child rows carry "1" in colTemVatNam and sit
 * directly below the row they were split from, so several methods walk up or down that flag column
 * to find the parent row and to sum its children. Row and column arguments are 1-based and
 * converted with "- 1", except the row in CheckCungHDCacKyPhaiLienTiep, which is used as a 0-based
 * index. Every method catches exceptions, logs them with HTKKFile.Log and falls through to its
 * final return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Globalization;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities;

namespace TAX.HTKK.Business
{
  public partial class Appendix01Handler2
    {
        /// <summary>
        /// Returns how many child rows were inserted below the 1-based row. It returns 0 when the
        /// row is a MA_HOP_DONG row, has no code, has an empty date or a price of 0 or less, has
        /// equal third parts from splitDay for both dates, or has a start date after its end date.
        /// If an exception occurs part-way, the count reached so far is returned.
        /// </summary>
        public int TuDongTachNeuVatNam(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sheet,
                                       int row, int colMaHopDongKy, int colTenHopDongKy, int colTuNgay, int colDenNgay,
                                       int colGiaChoThue1Thang, int colSTT, int colTemVatNam,
                                       List<int> colAnKyXoaData, List<int> colAnKyKhongXoa,
                                       int colTemDongTuSinh, int colKyThanhToanOnDinh, int rowHD)
        {
            // Holds a copy of the start/end pairs from TachKyNhoHonNeuVatNam; each start date
            // becomes one inserted row.
            Dictionary<DateTime, DateTime> dicTmp = new Dictionary<DateTime, DateTime>();
            // Counts the inserted rows and also gives each row's offset below the source row.
            int rowNumnerAdded = 0;
            try
            {

                // The 1-based row becomes a 0-based cell index through "row - 1".
                string maHD = sView.Cells[row - 1, colMaHopDongKy - 1].Text.Trim();
                if (string.IsNullOrEmpty(maHD) || maHD == MA_HOP_DONG)
                {
                    return rowNumnerAdded;
                }

                string strTuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                if (string.IsNullOrEmpty(strTuNgay))
                {
                    return 0;
                }

                string strDenNgay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                if (string.IsNullOrEmpty(strDenNgay))
                {
                    return 0;
                }

                // Dots are removed before parsing, so "1.500.000" becomes 1500000. An empty cell
                // gives "", which Convert.ToInt32 rejects with an exception; the exception is
                // logged and 0 is returned.
                int giaCT1Thang = Convert.ToInt32(sView.Cells[row - 1, colGiaChoThue1Thang - 1].Text.Trim().Replace(".",
                                                                                                                    ""));
                if (giaCT1Thang <= 0)
                {
                    return 0;
                }

                // When both dates give the same third part from splitDay, the period needs no
                // splitting and nothing is changed.
                if (!string.IsNullOrEmpty(strTuNgay) && !string.IsNullOrEmpty(strDenNgay) &&
                    splitDay(strTuNgay)[2] == splitDay(strDenNgay)[2])
                {

                    return 0;
                }

                DateTime dtTuNgay = DateTime.ParseExact(strTuNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime dtDenNgay = DateTime.ParseExact(strDenNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                // ParseExact needs the exact "dd/MM/yyyy" form; any other text throws, and the
                // exception is logged and ends the method.
                if (DateTime.Compare(dtTuNgay, dtDenNgay) > 0)
                {
                    return 0;
                }

                // Child rows left from an earlier split are removed first, so a repeated call does
                // not stack a second set of children below the row.
                XoaHangVatNamNeuTuSinh(sView, sheet, colMaHopDongKy, colTemVatNam, rowHD, row, colSTT);
                List<int> lstRowIndex = new List<int>();
                // Only the Count and the key/value pairs of this result are used; the dates are
                // copied into dicTmp in the order they are enumerated.
                var tmp = TachKyNhoHonNeuVatNam(dtTuNgay, dtDenNgay);


                // lstRowIndex records the 1-based positions row+1, row+2, … at which the new rows
                // will appear, one for each pair.
                if (tmp.Count > 0)
                {
                    int index = 0;
                    foreach (var keyDateTime in tmp)
                    {
                        dicTmp.Add(keyDateTime.Key, keyDateTime.Value);
                        lstRowIndex.Add(row + index + 1);
                        index++;
                    }
                }
                // Each new row is inserted just below the previous one. The cell index row +
                // rowNumnerAdded is 0-based, so it points at the 1-based row row + rowNumnerAdded
                // + 1, the same position recorded in lstRowIndex.
                foreach (var keyDataTime in dicTmp)
                {

                    GeneralFunctions.InsertTableRow(sView, row + rowNumnerAdded, -1, row + rowNumnerAdded, -1, -1, sheet,
                                                    0);
                    sView.Cells[row + rowNumnerAdded, colTuNgay - 1].Text = keyDataTime.Key.ToString("dd/MM/yyyy");
                    sView.Cells[row + rowNumnerAdded, colDenNgay - 1].Text = keyDataTime.Value.ToString("dd/MM/yyyy");
                    // Every child row gets the full monthly price of the source row; month counts
                    // and values are worked out later per row.
                    sView.Cells[row + rowNumnerAdded, colGiaChoThue1Thang - 1].Value = giaCT1Thang;
                    // Inside this loop rowNumnerAdded runs from 0 to Count-1, so every inserted
                    // row gets the MA_KY_THANH_TOAN code and its name from dicDMHopDongTmp.
                    if (rowNumnerAdded < dicTmp.Count)
                    {
                        sView.Cells[row + rowNumnerAdded, colTenHopDongKy - 1].Text = dicDMHopDongTmp[MA_KY_THANH_TOAN];
                        sView.Cells[row + rowNumnerAdded, colMaHopDongKy - 1].Text = MA_KY_THANH_TOAN;
                    }
                    // colTemDongTuSinh is set to "1" on every inserted row, alongside the
                    // colTemVatNam flag set in the next loop.
                    sView.Cells[row + rowNumnerAdded, colTemDongTuSinh - 1].Text = "1";
                    rowNumnerAdded++;

                }
                int index2 = 0;

                // The colTemVatNam flag is what XoaHangVatNamNeuTuSinh, TinhTongGiaTriHD and
                // SumTinhTongGiaTriHD later follow to find these children and their parent.
                foreach (int rowIndex in lstRowIndex)
                {
                    sView.Cells[rowIndex - 1, colTemVatNam - 1].Text = "1";
                    index2++;
                    // ResetDongThanhToanCuoiCung is called once, for the last recorded row only,
                    // and gets that row's 1-based index.
                    if (index2 >= lstRowIndex.Count)
                        ResetDongThanhToanCuoiCung(sView, rowIndex, colTenHopDongKy, colMaHopDongKy,
                                                   colTemVatNam, colTemDongTuSinh,
                                                   colDenNgay, rowHD);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

            return rowNumnerAdded;
        }

        //Neu la dong tu sinh (VAT Nam), dong duoc tao tiep theo hoac ko phai vat nam thi cac dong tu sinh ken sau dong dang xet, Xoa cac dong tu sinh
        public void XoaHangVatNamNeuTuSinh(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sheet, int colMaHD,
                                           int colTemVatNam,
                                           int rowHD, int startRow, int colSTT)
        {
            // Removes the block of child rows directly below startRow that belong to the same
            // colSTT group as rowHD.
            try
            {
                // The rowHD colSTT text is compared as it stands, while each child's text is cut
                // at its first '.'. For example, rowHD "3" matches children "3.1" and "3.2".
                string stt = sView.Cells[rowHD - 1, colSTT - 1].Text.Trim();
                //Truong hop dong ke tiep la vat nam, xoa cac dong vat nam sau do
                int j = 0;
                // At most 99 rows below startRow are examined. The 0-based index startRow + i - 1
                // is the 1-based row startRow + i.
                for (int i = 1; i < 100; i++)
                {
                    string sttChild = sView.Cells[startRow + i - 1, colSTT - 1].Text.Trim();
                    string maHD = sView.Cells[startRow + i - 1, colMaHD - 1].Text.Trim();
                    // Convert.ToInt32 of a null cell value gives 0, so an unflagged or empty cell
                    // ends the scan.
                    int temVatNam = Convert.ToInt32(sView.Cells[startRow + i - 1, colTemVatNam - 1].Value);
                    if (string.IsNullOrEmpty(maHD) || maHD == MA_HOP_DONG)
                    {
                        break;
                    }
                    if (temVatNam != 1)
                    {
                        break;
                    }

                    // Only the part before the first '.' is compared. For example, "3.2" becomes
                    // "3".
                    if (sttChild.IndexOf(".") >= 0) sttChild = sttChild.Substring(0, sttChild.IndexOf("."));
                    if (string.IsNullOrEmpty(sttChild) || sttChild != stt)
                    {
                        break;
                    }
                    //Cac dong con duoc xet la vat nam thi xoa
                    j = i;
                }

                // j is the number of consecutive matching rows. For example, children "3.1" and
                // "3.2" followed by "4" give j = 2, and the two rows after startRow are removed.
                if (j > 0) GeneralFunctions.RemoveDataRows(sView, 0, startRow, j, sheet);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        //Cac dong lien quan den cung 1 HD, phai co ky nho va tiep nhau
        public bool CheckCungHDCacKyPhaiLienTiep(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sheet, int row,
                                                 int colMaHD, int colSTT, int colTuNgay, int colDenNgay,
                                                 int colTemVatNam, int colNamTinhThue,
                                                 string errorKyKeTiepLonHonKyBatDau,
                                                 string errorKyThanhToanPhaiLienTiepNhau)
        {
            // Compares row (0-based here) with row + 1 and marks cells pink when dates break the
            // rules. It returns false only when a rule fails; a MA_HOP_DONG row, a different group
            // below, empty dates or a parse error all return true.
            try
            {
                // Unlike the other methods, row is used directly as a 0-based index, and row + 1
                // is the next sheet row.
                string maHD = sView.Cells[row, colMaHD - 1].Text.Trim();
                if (maHD == MA_HOP_DONG) return true;
                string stt = sView.Cells[row, colSTT - 1].Text;
                if (stt.IndexOf(".") >= 0) stt = stt.Substring(0, stt.IndexOf("."));
                // When the next row's colSTT is empty it is still checked, but a non-empty colSTT
                // with a different prefix means a different contract, so nothing is checked.
                string sttKeTiep = sView.Cells[row + 1, colSTT - 1].Text;
                if (sttKeTiep.IndexOf(".") >= 0) sttKeTiep = sttKeTiep.Substring(0, sttKeTiep.IndexOf("."));
                //Cac dong lien quan den cung 1 HD (ma co stt giong nhau)
                if (!string.IsNullOrEmpty(sView.Cells[row + 1, colSTT - 1].Text) && stt != sttKeTiep)
                {
                    return true;
                }

                string tuNgayHD1 = sView.Cells[row, colTuNgay - 1].Text.Trim();
                string denNgayHD1 = sView.Cells[row, colDenNgay - 1].Text.Trim();
                string tuNgayHD2 = sView.Cells[row + 1, colTuNgay - 1].Text.Trim();
                string denNgayHD2 = sView.Cells[row + 1, colDenNgay - 1].Text.Trim();
                string temVatNam = sView.Cells[row + 1, colTemVatNam - 1].Text.Trim();
                string namTinhThueHD2 = sView.Cells[row + 1, colNamTinhThue - 1].Text.Trim();
                if (string.IsNullOrEmpty(tuNgayHD1) || string.IsNullOrEmpty(denNgayHD1) ||
                    string.IsNullOrEmpty(tuNgayHD2) || string.IsNullOrEmpty(denNgayHD2))
                {
                    return true;
                }

                // A malformed date throws here; the exception is logged and true is returned.
                DateTime dtTuNgay1 = DateTime.ParseExact(tuNgayHD1, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime dtDenNgay1 = DateTime.ParseExact(denNgayHD1, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime dtTuNgay2 = DateTime.ParseExact(tuNgayHD2, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime dtDenNgay2 = DateTime.ParseExact(denNgayHD2, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                //Cung 1 Hd (maHD giong nhau), ngaythanhtoanHDBatDau > ngayThanhToanHDKetThuc
                if (DateTime.Compare(dtTuNgay1, dtDenNgay1) > 0)
                {
                    // A period whose start is after its own end is reported on both of its date
                    // cells.
                    HTKKFile.SetNodeBackGroundPink(sView, row, colTuNgay - 1, errorKyKeTiepLonHonKyBatDau);
                    HTKKFile.SetNodeBackGroundPink(sView, row, colDenNgay - 1, errorKyKeTiepLonHonKyBatDau);
                    return false;
                }
                //Truong hop phai tiep nhau: khong phai la vat nam (temVatNam khong = "1") va khong lien tiep nhau                    
                if (temVatNam != "1")
                {
                    {
                        // Unless the next row has the colTemVatNam flag, it must start exactly one
                        // day after this row ends. For example, an end of 31/03/2023 requires the
                        // next start to be 01/04/2023; otherwise both adjoining cells are marked.
                        if (DateTime.Compare(dtDenNgay1.AddDays(1), dtTuNgay2) != 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, row, colDenNgay - 1, errorKyThanhToanPhaiLienTiepNhau);
                            HTKKFile.SetNodeBackGroundPink(sView, row + 1, colTuNgay - 1,
                                                           errorKyThanhToanPhaiLienTiepNhau);
                            return false;
                        }
                    }
                }

                //Chu ky thanh toan HD 2 >= chu ky Thanh toan HD 1
                if (DateTime.Compare(dtTuNgay2, dtDenNgay2) > 0)
                {
                    // When the next row's own start is after its end, the error is placed on this
                    // row's date cells.
                    HTKKFile.SetNodeBackGroundPink(sView, row, colTuNgay - 1, errorKyKeTiepLonHonKyBatDau);
                    HTKKFile.SetNodeBackGroundPink(sView, row, colDenNgay - 1, errorKyKeTiepLonHonKyBatDau);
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
        /// Check from ngay (MA_HD==00) <= den ngay (MA_HD==00) , tu ngay cua ky >= tu ngay cua HD00, den ngay cua ky <= den ngay cua HD00
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="rowHD"></param>
        /// <param name="rowKy"></param>
        /// <param name="colTuNgay"></param>
        /// <param name="colDenNgay"></param>
        /// <param name="errorDenNgayPhaiLonHonTuNgay"></param>
        /// <param name="errorTuNgayKyLonHonTuNgayHD"></param>
        /// <param name="errorDenNgayKyNhoHonDenNgayHD"></param>
        ///  <param name="tuDongXoaThongBao"> 1: Xoa cac luu y cua Tu Ngay Den Ngay , ket noi voi Check30</param>
        /// <param name="colTemVatNam"> Dung xoa luu y uu tien hon luu y ket noi voi Check30</param>
        /// <returns></returns>
        public bool CheckDenNgayNhoHonTuNgay(FarPoint.Win.Spread.SheetView sView, int rowHD, int rowKy,
                                             int colTuNgay, int colDenNgay,
                                             string errorDenNgayPhaiLonHonTuNgay, string errorTuNgayKyLonHonTuNgayHD,
                                             string errorDenNgayKyNhoHonDenNgayHD, bool tuDongXoaThongBao, int colTemVatNam)
        {
            // Checks one period row (rowKy) against the rowHD dates. Only the first failing rule
            // is marked and makes the method return false; empty dates or a parse error return
            // true.
            try
            {
                string tuNgayHD = sView.Cells[rowHD - 1, colTuNgay - 1].Text.Trim();
                string denNgayHD = sView.Cells[rowHD - 1, colDenNgay - 1].Text.Trim();
                string tuNgayKy = sView.Cells[rowKy - 1, colTuNgay - 1].Text.Trim();
                string denNgayKy = sView.Cells[rowKy - 1, colDenNgay - 1].Text.Trim();
                // With any of the four dates empty, nothing is checked and old notices are not
                // cleared.
                if (string.IsNullOrEmpty(tuNgayKy) || string.IsNullOrEmpty(denNgayKy) ||
                    string.IsNullOrEmpty(tuNgayHD) || string.IsNullOrEmpty(denNgayHD))
                {
                    return true;
                }

                string temVatNam = sView.Cells[rowKy - 1, colTemVatNam - 1].Text.Trim();
                // When tuDongXoaThongBao is true, notices on the period row's date cells are
                // cleared before the checks. Flagged rows lose only the background colour, and
                // other rows get RemoveValidate with false.
                if (tuDongXoaThongBao == true)
                {
                    if (temVatNam != "1")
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
                // All four dates must match "dd/MM/yyyy" exactly; otherwise the exception is
                // logged and true is returned.
                DateTime dtTuNgayHD = DateTime.ParseExact(tuNgayHD, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime dtDenNgayHD = DateTime.ParseExact(denNgayHD, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime dtTuNgayKy = DateTime.ParseExact(tuNgayKy, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime dtDenNgayKy = DateTime.ParseExact(denNgayKy, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                //TuNgay cua ky >= tuNgay cua HD00
                if (DateTime.Compare(dtTuNgayHD, dtTuNgayKy) > 0)
                {
                    // Example: with rowHD dates 01/01/2023–31/12/2024, a period start of
                    // 15/12/2022 fails here.
                    HTKKFile.SetNodeBackGroundPink(sView, rowKy - 1, colTuNgay - 1, errorTuNgayKyLonHonTuNgayHD);

                    return false;

                }

                //Neu denNgay cua ky < denNgay cua HD00
                if (DateTime.Compare(dtDenNgayKy, dtDenNgayHD) > 0)
                {
                    // Example: with the same rowHD, a period ending 15/01/2025 goes past
                    // 31/12/2024 and fails here.
                    HTKKFile.SetNodeBackGroundPink(sView, rowKy - 1, colDenNgay - 1, errorDenNgayKyNhoHonDenNgayHD);
                    return false;
                }

                //Neu tu ngay >den ngay thi sai
                if (DateTime.Compare(dtTuNgayKy, dtDenNgayKy) > 0)
                {
                    // This is checked last, so a period that also falls outside the rowHD range is
                    // reported only for that range error.
                    HTKKFile.SetNodeBackGroundPink(sView, rowKy - 1, colTuNgay - 1, errorDenNgayPhaiLonHonTuNgay);
                    HTKKFile.SetNodeBackGroundPink(sView, rowKy - 1, colDenNgay - 1, errorDenNgayPhaiLonHonTuNgay);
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
        /// tra ve Dictionary <sTT,List<RowIndex>
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="sheet"></param>
        /// <param name="colSTT"></param>
        /// <returns></returns>
        public Dictionary<string, List<int>> LayCacHangCungHopDong(FarPoint.Win.Spread.SheetView sView,
                                                                   HTKKCMCSheetInfo sheet, int colSTT)
        {
            //Dictionary <stt,so luong row>
            Dictionary<string, List<int>> dic = new Dictionary<string, List<int>>();
            // Without a sheet or view, an empty dictionary is returned.
            if (sheet == null || sView == null) return dic;
            try
            {

                // Rows of all tables go into one dictionary, so equal colSTT prefixes in different
                // tables are merged into one list.
                for (int i = 0; i < sheet.Tables.Count; i++)
                {
                    HTKKCMCTableInfo table = sheet.Tables[i];
                    HTKKCMCDataLocation location = table.Location;
                    // Each table's rows are read from DataLocationTemplateRowStart onward, one
                    // sheet row per entry in RowsValues; the stored row numbers are 1-based.
                    int rowStart = location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> lstRows = table.RowsValues;
                    for (int j = 0; j < lstRows.Count; j++)
                    {
                        int row = rowStart + j;
                        string stt = sView.Cells[row - 1, colSTT - 1].Text.Trim();
                        // Rows with an empty colSTT belong to no group and are skipped.
                        if (string.IsNullOrEmpty(stt))
                        {
                            continue;
                        }

                        // Only the text before the first '.' is the key. For example, "3", "3.1"
                        // and "3.2" on rows 10–12 give "3" → [10, 11, 12]. Rows keep scan order,
                        // and SumTinhTongGiaTriHD and DoanhThuBinhQuanThangCuaHD treat the first
                        // element of such a list as rowHD.
                        string[] tmp = stt.Split('.');
                        if (dic.ContainsKey(tmp[0]))
                        {
                            dic[tmp[0]].Add(row);
                        }
                        else
                        {
                            List<int> lst = new List<int>();
                            lst.Add(row);
                            dic.Add(tmp[0], lst);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

            return dic;
        }

        /// <summary>
        /// tuy lua chon ky thanh toan. Neu nhu ky thanh toan==30 < 31 ngay thi == 1 thang. So thang trong 1 hd ==sum (so thang cac ky thanh toan) 
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="rowHD"></param>
        /// <param name="row"></param>
        /// <param name="colMaHD"></param>
        /// <param name="colTuNgay"></param>
        /// <param name="colDenNgay"></param>
        /// <param name="colGiaChoThue1Thang"></param>
        /// <param name="colTemVatNam"></param>
        /// <param name="colTongGiaTriHD"></param>
        /// <param name="colTemSoThang"></param>
        /// <param name="colTemTronThang"></param>
        /// <param name="colSoThang"></param>
        /// <param name="tuDongSoThang"></param>
        /// <returns></returns>
        public double TinhTongGiaTriHD(FarPoint.Win.Spread.SheetView sView, int rowHD, int row, int colMaHD, int colTuNgay,
                               int colDenNgay, int colGiaChoThue1Thang, int colTemVatNam, int colTongGiaTriHD,
                               int colTemSoThang, int colTemTronThang, int colSoThang, bool tuDongSoThang)
        {
            // The running contract total and month count start from what the rowHD cells already
            // hold, and this row's share is added to them. Processing the same row twice therefore
            // adds it twice.
            double tongGiaTriHD = 0;
            double soThangCuaHD = 0;
            try
            {
                // A null cell value converts to 0.
                tongGiaTriHD = Convert.ToDouble(sView.Cells[rowHD - 1, colTongGiaTriHD - 1].Value);
                soThangCuaHD = Convert.ToDouble(sView.Cells[rowHD - 1, colTemSoThang - 1].Value);
                double giaTriTungKy = 0;
                string maHD = sView.Cells[row - 1, colMaHD - 1].Text.Trim();
                // A row without a code leaves everything as it is and returns the current rowHD
                // total.
                if (string.IsNullOrEmpty(maHD)) return tongGiaTriHD;
                double giaTri1Thang = Convert.ToDouble(sView.Cells[row - 1, colGiaChoThue1Thang - 1].Value);
                string strTemVatNam = sView.Cells[row - 1, colTemVatNam - 1].Text.Trim();
                // An empty flag counts as 0; non-numeric text throws, and the exception is logged.
                int temVatNam = !string.IsNullOrEmpty(strTemVatNam) ? Convert.ToInt32(strTemVatNam) : 0;
                string strTuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                string strDenNgay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                // Rows with a missing date or a price of 0 or less add nothing.
                if (string.IsNullOrEmpty(strTuNgay) || string.IsNullOrEmpty(strDenNgay) || giaTri1Thang <= 0 ||
                    string.IsNullOrEmpty(maHD)) return tongGiaTriHD;

                // MA_HOP_DONG rows skip all of the work below and just return the current rowHD
                // total.
                if (maHD != MA_HOP_DONG)
                {
                    DateTime dtTuNgay = DateTime.ParseExact(strTuNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    DateTime dtDenNgay = DateTime.ParseExact(strDenNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    string namTuNgay = dtTuNgay.ToString("yyyy");
                    string namDenNgay = dtDenNgay.ToString("yyyy");
                    double tmpSoThang = 0;
                    string temTronThang = "0";
                    int startDate = 0;
                    int endDate = 0;

                    string strTuNgayTmp = "";
                    string strDenNgayTmp = "";

                    int rowIndex = row;


                    // For a flagged child row, the method walks up past every flagged row to the
                    // first unflagged one, the row it was split from, and reads that row's dates
                    // for the fraction formulas below. For an unflagged row, startDate stays 0 and
                    // those dates stay empty.
                    if (strTemVatNam == "1")
                    {
                        while (strTemVatNam == "1")
                        {
                            rowIndex--;
                            strTemVatNam = sView.Cells[rowIndex - 1, colTemVatNam - 1].Text.Trim();
                            endDate++;
                        }

                        //lay lai ti dong bat dau
                        startDate = rowIndex;
                        if (startDate > 0)
                        {
                            strTuNgayTmp = sView.Cells[startDate - 1, colTuNgay - 1].Text.Trim();
                            strDenNgayTmp = sView.Cells[startDate - 1, colDenNgay - 1].Text.Trim();
                        }
                        // The flag is read again because the walk above overwrote strTemVatNam
                        // with the parent's value.
                        strTemVatNam = sView.Cells[row - 1, colTemVatNam - 1].Text.Trim();
                        temVatNam = !string.IsNullOrEmpty(strTemVatNam) ? Convert.ToInt32(strTemVatNam) : 0;
                    }





                    DateTime dt1 = DateTime.MinValue;
                    DateTime dt2 = DateTime.MinValue;
                    if (!string.IsNullOrEmpty(strDenNgayTmp) && !string.IsNullOrEmpty(strTuNgayTmp))
                    {
                        dt1 = DateTime.ParseExact(strTuNgayTmp, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                        dt2 = DateTime.ParseExact(strDenNgayTmp, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    }

                    // The rules for child rows apply only when the parent period is whole calendar
                    // months (starts on day 1 and ends on a month end), or runs from one day of
                    // the month to the day before. An example of the second kind is
                    // 15/03/2023–14/03/2025, where 15 − 14 = 1.
                    if (temVatNam == 1 &&
                        !string.IsNullOrEmpty(strDenNgayTmp) && !string.IsNullOrEmpty(strTuNgayTmp) && ((dt1.Day == 1 && dt2.Day == DateTime.DaysInMonth(dt2.Year, dt2.Month)) || (dt2.Day != DateTime.DaysInMonth(dt2.Year, dt2.Month) && dt1.Day - dt2.Day == 1)))
                    {

                        // Case "1": day 1 to a month end counts whole months inclusive. For
                        // example, 01/01/2024–31/12/2024 gives 0*12 + (12 − 1 + 1) = 12 months,
                        // and the value is 12 × the monthly price.
                        if (dtTuNgay.Day == 1 && dtDenNgay.Day == DateTime.DaysInMonth(dtDenNgay.Year, dtDenNgay.Month))
                        {
                            tmpSoThang = giaTriTungKy = (dtDenNgay.Year - dtTuNgay.Year) * 12 +
                                                        (dtDenNgay.Month - dtTuNgay.Month + 1);
                            giaTriTungKy = giaTriTungKy * giaTri1Thang;
                            temTronThang = "1";
                        }
                        else if (dtTuNgay.Day != 1 && dtDenNgay.Day == DateTime.DaysInMonth(dtDenNgay.Year, dtDenNgay.Month))
                        {
                            // Case "3.1", which starts mid-month and ends on a month end: whole
                            // months between, plus the days left in the start month over the
                            // parent's month length, (days in parent start month − parent start
                            // day + parent end day + 1).
                            giaTriTungKy = (dtDenNgay.Year - dtTuNgay.Year) * 12 +
                                                        (dtDenNgay.Month - dtTuNgay.Month);
                            // Example: parent 15/03/2023–14/03/2025 and child
                            // 15/03/2023–31/12/2023 give 9 + (31 − 15 + 1)/(31 − 15 + 14 + 1) = 9
                            // + 17/31 ≈ 9.548 months.
                            tmpSoThang = giaTriTungKy = giaTriTungKy + (DateTime.DaysInMonth(dt1.Year,dt1.Month) - dtTuNgay.Day + 1) / (Convert.ToDouble(DateTime.DaysInMonth(dt1.Year,dt1.Month)) - dt1.Day + dt2.Day + 1);
                            giaTriTungKy = giaTriTungKy * giaTri1Thang;
                            temTronThang = "3.1";
                        }
                        else if (dtTuNgay.Day == 1 && dtDenNgay.Day !=
                                 DateTime.DaysInMonth(dtDenNgay.Year, dtDenNgay.Month))
                        {
                            // Case "3.2", which starts on day 1 and ends mid-month: whole months
                            // between, plus the end day over the same parent month length.
                            giaTriTungKy = (dtDenNgay.Year - dtTuNgay.Year) * 12 +
                                                        (dtDenNgay.Month - dtTuNgay.Month);
                            // Example: child 01/01/2025–14/03/2025 of that parent gives 2 + 14/31
                            // ≈ 2.452 months. A child that starts and ends mid-month matches none
                            // of these cases and gets 0 months, 0 value and "0".
                            tmpSoThang = giaTriTungKy = giaTriTungKy + (dtDenNgay.Day / (Convert.ToDouble(DateTime.DaysInMonth(dt1.Year, dt1.Month)) - dt1.Day + 1 + Convert.ToDouble(dt2.Day)));
                            giaTriTungKy = giaTriTungKy * giaTri1Thang;
                            temTronThang = "3.2";
                        }
                        // The row stores its case code, its unrounded month count and its value
                        // rounded to whole units.
                        sView.Cells[row - 1, colTemTronThang - 1].Text = temTronThang.ToString();
                        sView.Cells[row - 1, colTemSoThang - 1].Text = tmpSoThang.ToString();
                        sView.Cells[row - 1, colTongGiaTriHD - 1].Text = Math.Round(giaTriTungKy, 0).ToString();
                        // The parent's month count and value are reset to the sums over the
                        // consecutive flagged rows below it. Those values are read from the cells,
                        // so the value of this row is the one just written.
                        rowIndex = startDate + 1;
                        double sumGiaTriTungKy = 0;
                        double sumSoThang = 0;
                        while (sView.Cells[rowIndex - 1, colTemVatNam - 1].Text.Trim() == "1")
                        {
                            sumGiaTriTungKy += Convert.ToDouble(sView.Cells[rowIndex - 1, colTongGiaTriHD - 1].Value);
                            sumSoThang += Convert.ToDouble(sView.Cells[rowIndex - 1, colTemSoThang - 1].Value);
                            rowIndex++;
                        }
                        if (startDate >0)
                        {
                            sView.Cells[startDate - 1, colTemSoThang - 1].Text = Convert.ToString(sumSoThang);
                            sView.Cells[startDate - 1, colTongGiaTriHD - 1].Text = Convert.ToString(sumGiaTriTungKy);
                        }
                        // The rowHD total is written rounded, while the unrounded total is what
                        // gets returned.
                        tongGiaTriHD += giaTriTungKy;
                        soThangCuaHD += tmpSoThang;
                        sView.Cells[rowHD - 1, colTongGiaTriHD - 1].Text = Math.Round(tongGiaTriHD, 0).ToString();
                        // When tuDongSoThang is true, the rowHD gets the unrounded month count in
                        // colTemSoThang and the rounded count in colSoThang.
                        if (tuDongSoThang == true)
                        {
                            sView.Cells[rowHD - 1, colTemSoThang - 1].Value = soThangCuaHD;
                            sView.Cells[rowHD - 1, colSoThang - 1].Text = Math.Round(soThangCuaHD, 0).ToString();
                        }

                    }
                    else
                    {
                        //case 2: Cac dong tu sinh ket noi va sinh ra dong thanh toan gan nhau, nen ko lam tron thang
                        if (!string.IsNullOrEmpty(strTuNgay) &&
                            !string.IsNullOrEmpty(strDenNgay) &&
                            splitDay(strTuNgay)[2] != splitDay(strDenNgay)[2])
                        {

                            // A row whose two dates give different third parts from splitDay adds
                            // nothing; its split children are counted instead.
                            return tongGiaTriHD;
                        }

                        // Case "1" again: whole months inclusive. For example,
                        // 01/01/2024–31/03/2024 gives 3 months.
                        if (dtTuNgay.Day == 1 &&
                            dtDenNgay.Day ==
                            DateTime.DaysInMonth(dtDenNgay.Year, dtDenNgay.Month)) //Tu ngay = d1m1y1, den ngay = month
                        {
                            tmpSoThang = giaTriTungKy = (dtDenNgay.Year - dtTuNgay.Year) * 12 +
                                                        (dtDenNgay.Month - dtTuNgay.Month + 1);
                            giaTriTungKy = giaTriTungKy * giaTri1Thang;
                            temTronThang = "1";
                        }
                        else if (dtTuNgay.Day != 1 &&
                                 dtDenNgay.Day !=
                                 DateTime.DaysInMonth(dtDenNgay.Year, dtDenNgay.Month) &&
                                 dtTuNgay.Day - dtDenNgay.Day == 1) // tuNgay -1==denNgay
                        {
                            // Case "2": a start one day after the end day counts whole months. For
                            // example, 15/01/2024–14/04/2024 gives 4 − 1 = 3 months.
                            tmpSoThang = giaTriTungKy = (dtDenNgay.Year - dtTuNgay.Year) * 12 +
                                                        (dtDenNgay.Month - dtTuNgay.Month);
                            giaTriTungKy = giaTriTungKy * giaTri1Thang;
                            temTronThang = "2";
                        }
                        else if (dtTuNgay.Day != 1 &&
                                 dtDenNgay.Day !=
                                 DateTime.DaysInMonth(dtDenNgay.Year, dtDenNgay.Month) &&
                                 dtTuNgay.Day - dtDenNgay.Day > 1) // tuNgay -den>1
                        {
                            giaTriTungKy = (dtDenNgay.Year - dtTuNgay.Year) * 12 +
                                                        (dtDenNgay.Month - dtTuNgay.Month);
                            // Case "4": the start day is more than one past the end day, so the
                            // shortfall is taken off in days of the end month. For example,
                            // 20/01/2024–10/04/2024 gives 3 − (20 − 10 − 1)/30 = 2.7 months.
                            tmpSoThang = giaTriTungKy = giaTriTungKy - (dtTuNgay.Day - dtDenNgay.Day - 1) /
                               Convert.ToDouble(DateTime.DaysInMonth(dtDenNgay.Year, dtDenNgay.Month));
                            giaTriTungKy = giaTriTungKy * giaTri1Thang;
                            temTronThang = "4";
                        }
                        else if (dtTuNgay.Day != 1 &&
                                 dtDenNgay.Day !=
                                 DateTime.DaysInMonth(dtDenNgay.Year, dtDenNgay.Month) &&
                                 dtTuNgay.Day - dtDenNgay.Day < 1) // tuNgay-den<1
                        {
                            giaTriTungKy = (dtDenNgay.Year - dtTuNgay.Year) * 12 +
                                                        (dtDenNgay.Month - dtTuNgay.Month);
                            // Case "5": both days are mid-month and the start day is no later than
                            // the end day. For example, 10/01/2024–20/03/2024 gives 2 + (20 − 10 +
                            // 1)/31 ≈ 2.355 months.
                            tmpSoThang = giaTriTungKy = giaTriTungKy + (dtDenNgay.Day - dtTuNgay.Day + 1) /
                               Convert.ToDouble(DateTime.DaysInMonth(dtDenNgay.Year, dtDenNgay.Month));
                            giaTriTungKy = giaTriTungKy * giaTri1Thang;
                            temTronThang = "5";
                        }
                        else if (dtTuNgay.Day != 1 &&
                                 dtDenNgay.Day ==
                                 DateTime.DaysInMonth(dtDenNgay.Year, dtDenNgay.Month) &&
                                 dtTuNgay.Day - dtDenNgay.Day < 1) // tuNgay ==1 -den==30
                        {
                            giaTriTungKy = (dtDenNgay.Year - dtTuNgay.Year) * 12 +
                                                        (dtDenNgay.Month - dtTuNgay.Month);
                            // Case "6.1": starts mid-month, ends on a month end, and the start day
                            // is no later than the end day. For example, 10/01/2024–31/03/2024
                            // gives 2 + 22/31 ≈ 2.710 months.
                            tmpSoThang = giaTriTungKy = giaTriTungKy + (dtDenNgay.Day - dtTuNgay.Day + 1) /
                               Convert.ToDouble(DateTime.DaysInMonth(dtDenNgay.Year, dtDenNgay.Month));
                            giaTriTungKy = giaTriTungKy * giaTri1Thang;
                            temTronThang = "6.1";
                        }
                        else if (dtTuNgay.Day == 1 &&
                                 dtDenNgay.Day !=
                                 DateTime.DaysInMonth(dtDenNgay.Year, dtDenNgay.Month) &&
                                 dtTuNgay.Day - dtDenNgay.Day < 1) // tuNgay ==1 -den==30
                        {
                            // Case "6.2": starts on day 1 and ends mid-month. For example,
                            // 01/01/2024–15/03/2024 gives 2 + 15/31 ≈ 2.484 months.
                            tmpSoThang = giaTriTungKy =
                                           (dtDenNgay.Year - dtTuNgay.Year) * 12 +
                                           (dtDenNgay.Month - dtTuNgay.Month + 1 - 1) +
                                           (Convert.ToDouble(dtDenNgay.Day) /
                                            Convert.ToDouble(DateTime.DaysInMonth(dtDenNgay.Year, dtDenNgay.Month)));
                            giaTriTungKy = giaTriTungKy * giaTri1Thang;
                            temTronThang = "6.2";
                        }
                        else
                        {
                            // Case "7" is reached only when the start is mid-month, the end is a
                            // month end, and the start day is later than the end day. For example,
                            // 31/01/2024–29/02/2024 counts 2 whole months inclusive.
                            tmpSoThang = giaTriTungKy = (dtDenNgay.Year - dtTuNgay.Year) * 12 +
                                                        (dtDenNgay.Month - dtTuNgay.Month + 1);
                            giaTriTungKy = giaTriTungKy * giaTri1Thang;
                            temTronThang = "7";
                        }
                        tongGiaTriHD += giaTriTungKy;
                        soThangCuaHD += tmpSoThang;
                        sView.Cells[row - 1, colTemTronThang - 1].Text = temTronThang.ToString();
                        sView.Cells[row - 1, colTemSoThang - 1].Text = tmpSoThang.ToString();
                        sView.Cells[row - 1, colTongGiaTriHD - 1].Text = Math.Round(giaTriTungKy, 0).ToString();
                        sView.Cells[rowHD - 1, colTongGiaTriHD - 1].Text = Math.Round(tongGiaTriHD, 0).ToString();

                        // The parent row is rewritten only when a parent was found (startDate >
                        // 0), which happens only for a flagged row.
                        rowIndex = startDate + 1;
                        double sumGiaTriTungKyTMP = 0;
                        double sumSoThangTMP = 0;
                        while (sView.Cells[rowIndex - 1, colTemVatNam - 1].Text.Trim() == "1")
                        {
                            sumGiaTriTungKyTMP += Convert.ToDouble(sView.Cells[rowIndex - 1, colTongGiaTriHD - 1].Value);
                            sumSoThangTMP += Convert.ToDouble(sView.Cells[rowIndex - 1, colTemSoThang - 1].Value);
                            rowIndex++;
                        }
                        if (startDate > 0)
                        {
                            sView.Cells[startDate - 1, colTemSoThang - 1].Text = Convert.ToString(sumSoThangTMP);
                            sView.Cells[startDate - 1, colTongGiaTriHD - 1].Text = Convert.ToString(sumGiaTriTungKyTMP);
                        }



						if (tuDongSoThang == true)
                        {
                            sView.Cells[rowHD - 1, colTemSoThang - 1].Value = soThangCuaHD;
                            sView.Cells[rowHD - 1, colSoThang - 1].Text = Math.Round(soThangCuaHD, 0).ToString();
                        }
                    }


                    //Nếu đang xét đến dòng VAT NAM, thì lấy tổng giá trị và số tháng của các dòng cha
                    if (sView.Cells[row - 1, colTemVatNam - 1].Text.Trim() == "1")
                    {
                        // Whichever branch ran, a flagged row makes its parent's month count and
                        // value equal to the sum over all consecutive flagged children below the
                        // parent.
                        rowIndex = row;
                        strTemVatNam = sView.Cells[rowIndex - 1, colTemVatNam - 1].Text.Trim();
                        double giaTriHdCha = 0;
                        double soThangHDCha = 0;
                        while (strTemVatNam == "1")
                        {
                            rowIndex--;
                            strTemVatNam = sView.Cells[rowIndex - 1, colTemVatNam - 1].Text.Trim();
                        }
                        int rowCon = rowIndex + 1;
                        while (sView.Cells[rowCon - 1, colTemVatNam - 1].Text.Trim() == "1")
                        {
                            giaTriHdCha += Convert.ToDouble(sView.Cells[rowCon - 1, colTongGiaTriHD - 1].Value);
                            soThangHDCha += Convert.ToDouble(sView.Cells[rowCon - 1, colTemSoThang - 1].Value);
                            rowCon++;
                        }

                        sView.Cells[rowIndex - 1, colTemSoThang - 1].Text = Convert.ToString(soThangHDCha);
                        sView.Cells[rowIndex - 1, colTongGiaTriHD - 1].Text = Convert.ToString(giaTriHdCha);
                    }


                    // The row's colTongGiaTriHD is passed to LockUnLockCol with false, false.
                    if (maHD != MA_HOP_DONG)
                    {
                        GeneralFunctions.LockUnLockCol(sView, row, colTongGiaTriHD, false, false);
                    }
                    else
                    {
                        GeneralFunctions.LockUnLockCol(sView, rowHD, colTongGiaTriHD, true, false);
                    }


                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

            // The return value is the unrounded rowHD total, including this row's share when one
            // was added.
            return tongGiaTriHD;
        }



        /// <summary>
        /// Recomputes the contract total in hopDong[0] from the period rows in the rest of the
        /// list. A row is summed only when both of its dates are set and have the same third part
        /// from splitDay, so a row that was split is left out and its flagged children are counted.
        /// An empty list throws on hopDong[0], and the exception is logged.
        /// </summary>
        public void SumTinhTongGiaTriHD(FarPoint.Win.Spread.SheetView sView, List<int> hopDong, int colTongGiaTriHD,
                                        int colTuNgay, int colDenNgay, int colTemVatNam)
        {
            try
            {
                // The total starts at 0, so the rowHD cell is overwritten, not added to.
                double tongGiaTriHD = 0;
                for (int i = 1; i < hopDong.Count; i++)
                {
                    int row = hopDong[i];
                    string strTuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                    string strDenNgay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                    if (string.IsNullOrEmpty(strTuNgay) || string.IsNullOrEmpty(strDenNgay))
                    {
                        continue;
                    }

                    // Example: a parent 15/03/2023–14/03/2025 is skipped, while its three children
                    // are each added.
                    if (!string.IsNullOrEmpty(strTuNgay) &&
                        !string.IsNullOrEmpty(strDenNgay) &&
                        splitDay(strTuNgay)[2] != splitDay(strDenNgay)[2]) continue;
                    tongGiaTriHD += Convert.ToDouble(sView.Cells[row - 1, colTongGiaTriHD - 1].Value);

                    int rowVatNam = 0;
                    // For each flagged child, the parent's value is refreshed as the sum of the
                    // consecutive flagged rows directly below it.
                    if (sView.Cells[row - 1, colTemVatNam - 1].Text.Trim() == "1")
                    {
                        int rowIndex = row;
                        double tmpTongGiaTriHD = 0;
                        while (sView.Cells[rowIndex - 1, colTemVatNam - 1].Text.Trim() == "1")
                        {
                            rowIndex--;
                        }

                        rowVatNam = rowIndex;
                        rowIndex++;
                        while (sView.Cells[rowIndex - 1, colTemVatNam - 1].Text.Trim() == "1")
                        {
                            tmpTongGiaTriHD +=
                                Convert.ToDouble(sView.Cells[rowIndex - 1, colTongGiaTriHD - 1].Value);
                            rowIndex++;
                        }
                        if (rowVatNam > 0)
                        {
                            sView.Cells[rowVatNam - 1, colTongGiaTriHD - 1].Value = tmpTongGiaTriHD;
                        }
                    }

                }
                // The rowHD cell receives the unrounded sum as a numeric Value.
                sView.Cells[hopDong[0] - 1, colTongGiaTriHD - 1].Value = tongGiaTriHD;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Writes the contract's monthly average, the rowHD total divided by its
        /// colSoThangChoThueCuaHD month count, to the rowHD and to every period row that has a
        /// code. If the list has only the rowHD, nothing is written.
        /// </summary>
        public void DoanhThuBinhQuanThangCuaHD(FarPoint.Win.Spread.SheetView sView,
                                               int colTongGiaTriHD, int colDoanhThuBinhQuanThang,
                                               int colMaHD, int colSoThangChoThueCuaHD,
                                               List<int> hopDong)
        {
            try
            {
                int rowHD = hopDong[0];
                for (int i = 1; i < hopDong.Count; i++)
                {
                    int row = hopDong[i];
                    string maHD = sView.Cells[row - 1, colMaHD - 1].Text.Trim();
                    // MA_HOP_DONG rows and rows without a code are skipped.
                    if (string.IsNullOrEmpty(maHD) || maHD == MA_HOP_DONG)
                    {
                        continue;
                    }

                    // Both figures come from the rowHD, so every period row gets the same
                    // contract-level average.
                    double tongGiaTriHD = Convert.ToDouble(sView.Cells[rowHD - 1, colTongGiaTriHD - 1].Value);
                    double soThangCuaHD = Convert.ToDouble(sView.Cells[rowHD - 1, colSoThangChoThueCuaHD - 1].Value);
                    // A zero total or a zero month count writes 0 instead of dividing.
                    if (tongGiaTriHD == 0 || soThangCuaHD == 0)
                    {
                        sView.Cells[row - 1, colDoanhThuBinhQuanThang - 1].Value = 0;
                        sView.Cells[rowHD - 1, colDoanhThuBinhQuanThang - 1].Value = 0;
                        continue;
                    }
                    // Math.Round with no mode rounds halves to the even number. For example,
                    // 30000000 / 12 gives 2500000.
                    double doanhThuBinhQuanThang =
                        Math.Round(tongGiaTriHD / soThangCuaHD);
                    sView.Cells[row - 1, colDoanhThuBinhQuanThang - 1].Value = doanhThuBinhQuanThang;
                    sView.Cells[rowHD - 1, colDoanhThuBinhQuanThang - 1].Value = doanhThuBinhQuanThang;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
