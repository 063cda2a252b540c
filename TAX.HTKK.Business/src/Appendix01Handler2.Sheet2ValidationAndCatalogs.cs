/*
 * Validates the contract detail grid on sheet index 2 of the declaration spreadsheet, loads lookup
 * catalogs from XML files, and handles clicks on sheets 0 and 1. Validate_2 first clears old marks
 * and then groups the data rows by contract. It marks each failing cell pink with a message text
 * read from column E of the last sheet, then colors the sheet tab by the worst level found. Each
 * catalog loader fills two fields: a code-to-name map that doubles as its cache, and a
 * name-to-parts map. The click handlers recompute dependent cells only when the clicked row or
 * column matches the fixed positions they watch.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Xml;
using System.Reflection;
using System.Xml.XPath;

namespace TAX.HTKK.Business
{
    public partial class Appendix01Handler2
    {
        #region validate

        /// <summary>
        /// Runs every check on the contract grid and sets the tab color of sheet index 2. The tab
        /// turns pink if any check failed, yellow if the level read from levelWarning is 1 and
        /// nothing failed, and white otherwise. Failures are reported only by pinking cells with a
        /// message, not by a return value or an exception.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int vWarning = 0;
            // TryGetValue sets vWarning to 0 when key 0 is absent, so a missing entry means
            // starting with no warning.
            levelWarning.TryGetValue(0, out vWarning);
            SheetView wSheetActive = winFpSpread.Sheets[2];
            HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
            // Without layout data for this sheet there is nothing to check, and the tab color is
            // left as it was.
            if (sheetInfo == null)
                return;
            // These column numbers are treated as one-based: every cell access below subtracts 1
            // from them.
            int tenHDONGLoaiCG = HTKKFile.ColumnLettersToIndex("B");
            int nguyenTe = HTKKFile.ColumnLettersToIndex("E");
            int giaTriHopDongNT = HTKKFile.ColumnLettersToIndex("F");
            int tyGiaQUYDOI = HTKKFile.ColumnLettersToIndex("G");
            int SHHDDT = HTKKFile.ColumnLettersToIndex("J");
            int so_ngay_thue = HTKKFile.ColumnLettersToIndex("L");
            int TuNgay_ThoiHanThue = HTKKFile.ColumnLettersToIndex("O");
            int DenNgay_ThoiHanThue = HTKKFile.ColumnLettersToIndex("P");
            int GiaHanQuaHan = HTKKFile.ColumnLettersToIndex("Q");
            int ChamThucHien = HTKKFile.ColumnLettersToIndex("R");
            int NgayThucThXong = HTKKFile.ColumnLettersToIndex("S");
            int KhongThucTh = HTKKFile.ColumnLettersToIndex("U");
            int canCu = HTKKFile.ColumnLettersToIndex("W");
            int soNgayBiHuyHD = HTKKFile.ColumnLettersToIndex("Y");
            int soToiThieu = HTKKFile.ColumnLettersToIndex("Z");
            int ttToiThieu = HTKKFile.ColumnLettersToIndex("AA");
            int tuNgay = HTKKFile.ColumnLettersToIndex("AB");
            int denNgay = HTKKFile.ColumnLettersToIndex("AC");
            int doanhThu = HTKKFile.ColumnLettersToIndex("AD");
            int tinhThue = HTKKFile.ColumnLettersToIndex("AE");
            int stt = HTKKFile.ColumnLettersToIndex("AU");
            int soBienBanThuongLuongHD = HTKKFile.ColumnLettersToIndex("AV");
            int tenLoaiBienBan = HTKKFile.ColumnLettersToIndex("AI");
            try
            {
                // Message texts come from column E of the last sheet at fixed zero-based rows. The
                // number in each thongbao name is not its row, so the row in Cells[...] is what
                // picks the text. Moving rows on that sheet changes which warning every check
                // shows.
                string thongbao1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string thongbao8 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[39, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string thongbao9 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string thongbao10 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string thongbao11 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[41, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string thongbao12 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[42, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string thongbao13 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[43, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string thongbao14 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[44, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string thongbao15 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[19, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string thongbao20 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string thongbao23 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string thongbao26 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[45, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string thongbao35 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[50, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string thongbao32 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string thongbao34 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string thongbao37 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[52, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string thongbao38 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[53, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                // Only the first table of the sheet is checked. DataLocationTemplateRowStart is
                // used as a one-based row, so dataRowStart - 1 is the cell index of the first data
                // row.
                HTKKCMCTableInfo tableDetailInfo = sheetInfo.Tables[0];
                int dataRowStart = tableDetailInfo.Location.DataLocationTemplateRowStart;

                // Groups the data rows by the contract in column B. Each value is a list of
                // one-based row numbers, and its first element is taken below as the group's first
                // row (hangBatDau).
                Dictionary<string, List<int>> lstCurRowIndex = LayCacHangCungHopDong(wSheetActive, sheetInfo, tenHDONGLoaiCG);

                // Clears earlier marks on every template cell of every data row before any check
                // runs, so a cell corrected since the last run loses its pink mark. Locked cells
                // only lose the background, while unlocked ones go through RemoveValidate.
                for (int i = 0; i < tableDetailInfo.RowsValues.Count; i++)
                {
                    foreach (HTKKCMCTableCellInfo cellInfo in tableDetailInfo.RowsInfo.Cells)
                    {
                        if (wSheetActive.Cells[dataRowStart + i - 1, cellInfo.CellTemplate.ColIndex - 1].Locked)
                            HTKKFile.RemoveValidateBackGround(wSheetActive, dataRowStart + i - 1, cellInfo.CellTemplate.ColIndex - 1);
                        else
                            HTKKFile.RemoveValidate(wSheetActive, dataRowStart + i - 1, cellInfo.CellTemplate.ColIndex - 1, false);
                    }
                }
                //kiểm tra trùng hợp đồng trên cùng 1 hàng
                foreach (var keyValue in lstCurRowIndex)
                {
                    int hangBatDau = keyValue.Value[0];

                    // In a "D_D" period more than one contract group is not accepted. When there
                    // are several groups, column F of each group's first row gets thongbao32. For
                    // example, with groups starting at rows 10 and 14, both F10 and F14 are
                    // marked.
                    if (PeriodInfo.KieuKy == "D_D" && lstCurRowIndex.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(wSheetActive, hangBatDau - 1, giaTriHopDongNT - 1, thongbao32, 0);
                        vWarning = 2;
                    }
                }

                // Column F of the first data row must have text even before the per-row checks, so
                // a sheet left empty is caught here.
                string tinhTP = wSheetActive.Cells[dataRowStart - 1, giaTriHopDongNT - 1].Text.Trim();
                if (string.IsNullOrEmpty(tinhTP))
                {
                    HTKKFile.SetNodeBackGroundPink(wSheetActive, dataRowStart - 1, giaTriHopDongNT - 1, thongbao1, 0);
                    vWarning = 2;
                }


                foreach (var keyValue in lstCurRowIndex)
                {
                    int hangBatDau = keyValue.Value[0];

                    // Most checks below apply only when column E holds MA_HOP_DONG. The AB/AC
                    // checks, the W and Y checks, the non-zero AE check for other codes and the
                    // helper comparisons also run on rows with any other code.
                    foreach (int curRow in keyValue.Value)
                    {
                        string hopdongsua = wSheetActive.Cells[curRow - 1, tenLoaiBienBan - 1].Text.Trim();
                        string ma = wSheetActive.Cells[curRow - 1, nguyenTe - 1].Text.Trim();
                        string tinhTP13 = wSheetActive.Cells[curRow - 1,
                            giaTriHopDongNT - 1].Text.Trim();

                        // A "1" in column AI exempts the row from needing column F. Any other
                        // value, including empty, makes column F required.
                        if (hopdongsua != "1" && string.IsNullOrEmpty(tinhTP13))
                        {
                            HTKKFile.SetNodeBackGroundPink(wSheetActive, curRow - 1,
                                giaTriHopDongNT - 1, thongbao1, 0);
                            vWarning = 2;
                        }

                        // Rows of the MA_HOP_DONG type need a value in column G.
                        string qd = wSheetActive.Cells[curRow - 1, tyGiaQUYDOI - 1].Text.Trim();
                        if (ma == MA_HOP_DONG && string.IsNullOrEmpty(qd))
                        {
                            HTKKFile.SetNodeBackGroundPink(wSheetActive, curRow - 1,
                                tyGiaQUYDOI - 1, thongbao13, 0);
                            vWarning = 2;
                        }

                        //kiểm tra bắt buộc mã số thuế
                        string ct8 = wSheetActive.Cells[curRow - 1, SHHDDT - 1].Text.Trim();
                        // isNullString decides the empty case for column J. Only a non-empty value
                        // goes on to the tax-ID or citizen-ID format check, which reports the
                        // different message thongbao10.
                        if (ma == MA_HOP_DONG && TAX.HTKK.Utilities.Core.HTKKFormater.isNullString(ct8))
                        {
                            HTKKFile.SetNodeBackGroundPink(wSheetActive, curRow - 1,
                               SHHDDT - 1, thongbao1, 0);
                            vWarning = 2;
                        }
                        else if (ma == MA_HOP_DONG && !(string.IsNullOrEmpty(ct8)))
                        {
                            if (!ValidateBase.CheckMaSoThueCCCD(ct8))
                            {
                                HTKKFile.SetNodeBackGroundPink(wSheetActive,
                                    curRow - 1, SHHDDT - 1, thongbao10, 0);
                                vWarning = 2;
                            }
                        }

                        string ct11 = wSheetActive.Cells[curRow - 1, so_ngay_thue - 1].Text.Trim();
                        if (ma == MA_HOP_DONG && string.IsNullOrEmpty(ct11))
                        {
                            HTKKFile.SetNodeBackGroundPink(wSheetActive, curRow - 1,
                                so_ngay_thue - 1, thongbao13, 0);
                            vWarning = 2;
                        }
                        // Column O is optional, but when it is filled on a MA_HOP_DONG row it must
                        // pass the same ID format check as column J.
                        string ct12 = wSheetActive.Cells[curRow - 1, TuNgay_ThoiHanThue - 1].Text.Trim();
                        if (ma == MA_HOP_DONG && !(string.IsNullOrEmpty(ct12)))
                        {
                            if (!ValidateBase.CheckMaSoThueCCCD(ct12))
                            {
                                HTKKFile.SetNodeBackGroundPink(wSheetActive,
                                    curRow - 1, TuNgay_ThoiHanThue - 1, thongbao10, 0);
                                vWarning = 2;
                            }
                        }
                        // Columns P and Q are read as checkboxes, and Convert.ToBoolean gives
                        // false for a null value, so an untouched cell counts as unchecked. On a
                        // MA_HOP_DONG row exactly one of them must be checked. Neither checked
                        // puts thongbao14 on both cells, and both checked puts thongbao23 on both.
                        bool a = Convert.ToBoolean(wSheetActive.Cells[curRow - 1, DenNgay_ThoiHanThue - 1].Value);
                        bool a1 = Convert.ToBoolean(wSheetActive.Cells[curRow - 1, GiaHanQuaHan - 1].Value);
                        if (ma == MA_HOP_DONG && !(a) && !(a1))
                        {
                            HTKKFile.SetNodeBackGroundPink(wSheetActive, curRow - 1, DenNgay_ThoiHanThue - 1, thongbao14, 0);
                            HTKKFile.SetNodeBackGroundPink(wSheetActive, curRow - 1, GiaHanQuaHan - 1, thongbao14, 0);
                            vWarning = 2;
                        }
                        else if (ma == MA_HOP_DONG && (a) && a1)
                        {
                            HTKKFile.SetNodeBackGroundPink(wSheetActive, curRow - 1, DenNgay_ThoiHanThue - 1, thongbao23, 0);
                            HTKKFile.SetNodeBackGroundPink(wSheetActive, curRow - 1, GiaHanQuaHan - 1, thongbao23, 0);
                            vWarning = 2;
                        }

                        string a2 = wSheetActive.Cells[curRow - 1, ChamThucHien - 1].Text.Trim();
                        if (ma == MA_HOP_DONG && string.IsNullOrEmpty(a2))
                        {

                            HTKKFile.SetNodeBackGroundPink(wSheetActive, curRow - 1, ChamThucHien - 1, thongbao1, 0);
                            vWarning = 2;
                        }

                        string a3 = wSheetActive.Cells[curRow - 1, NgayThucThXong - 1].Text.Trim();
                        if (ma == MA_HOP_DONG && string.IsNullOrEmpty(a3))
                        {

                            HTKKFile.SetNodeBackGroundPink(wSheetActive, curRow - 1, NgayThucThXong - 1, thongbao13, 0);
                            vWarning = 2;
                        }
                        // Column U is required only when P is checked on a MA_HOP_DONG row.
                        string a4 = wSheetActive.Cells[curRow - 1, KhongThucTh - 1].Text.Trim();
                        if (ma == MA_HOP_DONG && a && string.IsNullOrEmpty(a4))
                        {
                            HTKKFile.SetNodeBackGroundPink(wSheetActive, curRow - 1, KhongThucTh - 1, thongbao12, 0);
                            vWarning = 2;
                        }
                        string a5 = wSheetActive.Cells[curRow - 1, canCu - 1].Text.Trim();
                        // Columns W and Y are required whenever P is checked, whatever column E
                        // holds.
                        if (a && string.IsNullOrEmpty(a5))
                        {
                            HTKKFile.SetNodeBackGroundPink(wSheetActive, curRow - 1, canCu - 1, thongbao11, 0);
                            vWarning = 2;
                        }
                        string a7 = wSheetActive.Cells[curRow - 1, soNgayBiHuyHD - 1].Text.Trim();
                        if (a && string.IsNullOrEmpty(a7))
                        {
                            HTKKFile.SetNodeBackGroundPink(wSheetActive, curRow - 1, soNgayBiHuyHD - 1, thongbao11, 0);
                            vWarning = 2;
                        }

                        double b1 = Convert.ToDouble(wSheetActive.Cells[curRow - 1, soToiThieu - 1].Value);
                        if (ma == MA_HOP_DONG && a && b1 == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(wSheetActive, curRow - 1, soToiThieu - 1, thongbao12, 0);
                            vWarning = 2;
                        }

                        // Column AA is used only by the column AE check further down. A null value
                        // reads as 0, which lets a MA_HOP_DONG row skip that check.
                        int _SO_LOAI_DIEU_CHINH_HD = Convert.ToInt32(wSheetActive.Cells[curRow - 1, ttToiThieu - 1].Value);

                        string _CAN_CU = wSheetActive.Cells[curRow - 1, tuNgay - 1].Text.Trim();
                        // Columns AB and AC must be filled on every row, whatever its code.
                        if (string.IsNullOrEmpty(_CAN_CU))
                        {
                            HTKKFile.SetNodeBackGroundPink(wSheetActive, curRow - 1, tuNgay - 1, thongbao1, 0);
                            vWarning = 2;
                        }

                        string _GHI_CHU = wSheetActive.Cells[curRow - 1, denNgay - 1].Text.Trim();
                        if (string.IsNullOrEmpty(_GHI_CHU))
                        {
                            HTKKFile.SetNodeBackGroundPink(wSheetActive, curRow - 1, denNgay - 1, thongbao1, 0);
                            vWarning = 2;
                        }

                        // A false result from either helper only raises the level here. The helper
                        // does the cell marking itself, using the message texts passed in.
                        if (!CheckDenNgayNhoHonTuNgay(wSheetActive, hangBatDau, curRow, tuNgay, denNgay, thongbao34, thongbao37, thongbao38, false, tenLoaiBienBan))
                            vWarning = 2;

                        bool cot7 = CheckCungHDCacKyPhaiLienTiep(wSheetActive, sheetInfo, curRow,
                            nguyenTe, tenHDONGLoaiCG, tuNgay,
                            denNgay, tenLoaiBienBan, doanhThu, thongbao20, thongbao15);

                        if (!cot7)
                            vWarning = 2;

                        // Column AE must be non-zero on MA_HOP_DONG rows whose column AA is above
                        // 0, which gives thongbao35, and on every row with another code, which
                        // gives thongbao26. For example, AA = 2 with AE empty on a MA_HOP_DONG row
                        // gives thongbao35. With AA at 0 or below, a MA_HOP_DONG row is not
                        // checked at all.
                        double a6 = Convert.ToDouble(wSheetActive.Cells[curRow - 1, tinhThue - 1].Value);
                        if (ma == MA_HOP_DONG && _SO_LOAI_DIEU_CHINH_HD > 0 && a6 == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(wSheetActive, curRow - 1, tinhThue - 1, thongbao35, 0);
                            vWarning = 2;
                        }
                        else if (ma != MA_HOP_DONG && a6 == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(wSheetActive, curRow - 1, tinhThue - 1, thongbao26, 0);
                            vWarning = 2;
                        }

                        // Columns AU and AV are required on MA_HOP_DONG rows.
                        string mua1 = wSheetActive.Cells[curRow - 1, stt - 1].Text.Trim();
                        if (ma == MA_HOP_DONG && string.IsNullOrEmpty(mua1))
                        {
                            HTKKFile.SetNodeBackGroundPink(wSheetActive, curRow - 1, stt - 1, thongbao1, 0);
                            vWarning = 2;
                        }

                        string mua = wSheetActive.Cells[curRow - 1, soBienBanThuongLuongHD - 1].Text.Trim();
                        if (ma == MA_HOP_DONG && string.IsNullOrEmpty(mua))
                        {
                            HTKKFile.SetNodeBackGroundPink(wSheetActive, curRow - 1, soBienBanThuongLuongHD - 1, thongbao1, 0);
                            vWarning = 2;
                        }
                        // Only a filled AV value is passed to CheckSaiCauTrungMaHD, together with
                        // the shared declaration info in TTinChung.
                        if (ma == MA_HOP_DONG && !string.IsNullOrEmpty(mua))
                        {
                            if (!CheckSaiCauTrungMaHD(wSheetActive, TTinChung, soBienBanThuongLuongHD, curRow))
                                vWarning = 2;
                        }
                    }


                    //kiểm tra trùng hợp đồng trên cùng 1 hàng
                    if (PeriodInfo.KieuKy == "D_D" && lstCurRowIndex.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(wSheetActive, hangBatDau - 1, giaTriHopDongNT - 1, thongbao32, 0);
                        vWarning = 2;
                    }
                }

                //kiem tra chon hop Dong trung ky
                if (!CheckChonHopDongTrungKy(wSheetActive, sheetInfo, tenHDONGLoaiCG, nguyenTe,
                        nguyenTe + 1, thongbao8, false))
                {
                    vWarning = 2;
                }

                if (!CheckChonHopDongDauTien(wSheetActive, sheetInfo, tenHDONGLoaiCG,
                        nguyenTe, nguyenTe + 1, thongbao9, false))
                {
                    vWarning = 2;
                }

                // thongbao40 is read here from zero-based row 51 of the message sheet, apart from
                // the other texts.
                string thongbao40 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                if (!Check2HopDongKhongDuocLienTiep(wSheetActive, sheetInfo, tenHDONGLoaiCG, nguyenTe,
                        nguyenTe + 1, thongbao40, false))
                    vWarning = 2;

                // Level 2 comes only from a failed check in this method, while level 1 can only
                // come from the starting value taken from levelWarning.
                if (vWarning == 2)
                {
                    wSheetActive.FpSpread.TabStrip[2].BackColor = Color.Pink;
                }
                else if (vWarning == 1)
                {
                    wSheetActive.FpSpread.TabStrip[2].BackColor = Color.Yellow;
                }
                else
                {
                    wSheetActive.FpSpread.TabStrip[2].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed. The tab color then stays as it was, and
                // cells marked before the failure keep their marks.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Về danh mục

        /// <summary>
        /// Loads the usage-purpose catalog from Catalogue_DM_Muc_dich_SD.xml under pathFile. Each
        /// Item's Value attribute is split on "###", so "A###B###C" maps "A" to "B" in the returned
        /// dictionary and "B" to the whole array in dicDMMucDich. It returns null if the file is
        /// missing or any step throws.
        /// </summary>
        public Dictionary<string, string> GetDMMucDich(string pathFile)
        {
            try
            {
                // Acts as a cache: once dicDMMucDichTmp has entries the file is not read again,
                // even if pathFile differs.
                if (dicDMMucDichTmp.Count > 0)
                    return dicDMMucDichTmp;

                string xmlPath = pathFile + "\\Catalogue_DM_Muc_dich_SD.xml"; ;
                Dictionary<string, string[]> dicItems = new Dictionary<string, string[]>();
                Dictionary<string, string> dicItem = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                // A null XmlResolver stops XmlDocument from fetching external DTDs or entities
                // while loading.
                doc.XmlResolver = null;
                if (!File.Exists(xmlPath))
                    return null;
                doc.Load(xmlPath);
                XmlNodeList xnl = doc.GetElementsByTagName("Item");
                // Here no part count is checked, so a Value without "###" makes dm[1] throw. A
                // repeated code or name makes Add throw too. In both cases the catch returns null
                // and neither field is assigned, so the next call reads the file again.
                foreach (XmlNode xn in xnl)
                {
                    string value = xn.Attributes["Value"].Value;
                    string[] dm = Regex.Split(value, "###");
                    string ma = dm[0];
                    string ten = dm[1];
                    dicItem.Add(ma, ten);
                    dicItems.Add(dm[1], dm);
                }
                // Both fields are set only after every item has been added, so a failed load never
                // leaves a half-filled cache.
                dicDMMucDich = dicItems;
                dicDMMucDichTmp = dicItem;
                return dicItem;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Loads the contract status catalog the same way into dicDMTTHopDong and
        /// dicDMTTHopDongTmp, returning the cached map once it has entries.
        /// </summary>
        public Dictionary<string, string> GetDMTrangThai(string pathFile)
        {
            try
            {
                string xmlPath = pathFile + "\\Catalogue_DM_trang_thai_HD.xml";
                if (dicDMTTHopDongTmp.Count > 0)
                    return dicDMTTHopDongTmp;

                Dictionary<string, string[]> dicItems = new Dictionary<string, string[]>();
                Dictionary<string, string> dicItem = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                if (!File.Exists(xmlPath))
                    return null;
                doc.Load(xmlPath);
                XmlNodeList xnl = doc.GetElementsByTagName("Item");
                foreach (XmlNode xn in xnl)
                {
                    string value = xn.Attributes["Value"].Value;
                    string[] dm = Regex.Split(value, "###");
                    // An Item without a "###" separator is skipped rather than failing the load. A
                    // repeated code or name still throws, and the call then returns null.
                    if (dm.Length > 1)
                    {
                        string ma = dm[0];
                        string ten = dm[1];
                        dicItem.Add(ma, ten);
                        dicItems.Add(dm[1], dm);
                    }
                }
                dicDMTTHopDong = dicItems;
                dicDMTTHopDongTmp = dicItem;
                return dicItem;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Loads Catalogue_HopDongVaKy.xml the same way into dicDMHopDong and dicDMHopDongTmp,
        /// skipping Items without a "###" separator.
        /// </summary>
        public Dictionary<string, string> GetDMHopDong1(string pathFile)
        {

            try
            {
                string xmlPath = pathFile + "\\Catalogue_HopDongVaKy.xml";
                if (dicDMHopDongTmp.Count > 0)
                    return dicDMHopDongTmp;

                Dictionary<string, string[]> dicItems = new Dictionary<string, string[]>();
                Dictionary<string, string> dicItem = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                if (!File.Exists(xmlPath))
                    return null;
                doc.Load(xmlPath);
                XmlNodeList xnl = doc.GetElementsByTagName("Item");
                foreach (XmlNode xn in xnl)
                {
                    string value = xn.Attributes["Value"].Value;
                    string[] dm = Regex.Split(value, "###");
                    if (dm.Length > 1)
                    {
                        string ma = dm[0];
                        string ten = dm[1];
                        dicItem.Add(ma, ten);
                        dicItems.Add(dm[1], dm);
                    }
                }
                dicDMHopDong = dicItems;
                dicDMHopDongTmp = dicItem;
                return dicItem;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }

        }

        public Dictionary<string, string> GetPhuongXaTheoCQT(string pathFile)
        {
            try
            {
                // Rebuilds the ward list on every call from the managing tax office code in
                // _PeriodInfo and overwrites dicDMPhuongXaTheoCQTTmp. There is no cache check, so
                // a changed office code takes effect on the next call.
                dicDMPhuongXaTheoCQTTmp = HTKKWinDictionaryDiaDanh.GetDictDiaBanXaByMaCQT(_PeriodInfo.maCQTQuanLy, HTKKWinDictionaryDiaDanh._diaBanXa, HTKKWinDictionaryDiaDanh._cqtDiaBan);
                return dicDMPhuongXaTheoCQTTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }

        }

        #endregion Về danh mục

        #region button

        /// <summary>
        /// Handles a click on sheet 0 and keeps the two filing-basis checkboxes mutually exclusive.
        /// Each khaiTheoPLuat array holds a position as [column, row] in zero-based cell indices,
        /// and clicks on any other row are ignored.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, long idxRow, long idxCol)
        {
            try
            {
                if (idxRow != this.khaiTheoPLuatDanSu[1] && idxRow != this.khaiTheoPLuatDanThue[1])
                    return;
                SheetView wSheetActive = winFpSpread.Sheets[0];
                bool khaiTheoPLuatDanSu = Convert.ToBoolean(wSheetActive.Cells[this.khaiTheoPLuatDanSu[1], this.khaiTheoPLuatDanSu[0]].Value);
                bool khaiTheoPLuatDanThue = Convert.ToBoolean(wSheetActive.Cells[this.khaiTheoPLuatDanThue[1], this.khaiTheoPLuatDanThue[0]].Value);
                // The box just checked wins: checking DanSu clears DanThue, and checking DanThue
                // clears DanSu. Unchecking a box leaves the other one as it is. The local flags
                // are updated as well, so the values below match the grid.
                if (idxRow == this.khaiTheoPLuatDanSu[1] && khaiTheoPLuatDanSu)
                {
                    wSheetActive.Cells[this.khaiTheoPLuatDanThue[1], this.khaiTheoPLuatDanThue[0]].Value = false;
                    khaiTheoPLuatDanThue = false;
                }
                if (idxRow == this.khaiTheoPLuatDanThue[1] && khaiTheoPLuatDanThue)
                {
                    wSheetActive.Cells[this.khaiTheoPLuatDanSu[1], this.khaiTheoPLuatDanSu[0]].Value = false;
                    khaiTheoPLuatDanSu = false;
                }
                // LockUnlockTheoLoaiNopThue gets true in either branch. CheckChonLoaiNopThue then
                // checks the choice, and its result changes nothing further in this method.
                if (khaiTheoPLuatDanSu)
                    LockUnlockTheoLoaiNopThue(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, true);
                else
                    LockUnlockTheoLoaiNopThue(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, true);
                if (!CheckChonLoaiNopThue(winFpSpread, ToKhaiInfo, PeriodInfo))
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles a click on the detail grid of sheet 1. idxRow and idxCol are zero-based while
        /// the column numbers here are one-based, which is why the comparisons add 1. Apart from
        /// the row height, the recalculations run only when the clicked column is AM.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView wSheetActive = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo formInputInfo = ToKhaiInfo.SheetInfos[1];
                int maColIndex = HTKKFile.ColumnLettersToIndex("E");
                int tenHDONGLoaiCG = HTKKFile.ColumnLettersToIndex("B");
                int tuNgay = HTKKFile.ColumnLettersToIndex("AB");
                int denNgay = HTKKFile.ColumnLettersToIndex("AC");
                int thoiDiemPS = HTKKFile.ColumnLettersToIndex("AJ");
                int cotLoaiBieuMau = HTKKFile.ColumnLettersToIndex("AL");
                int nguoiMuaBan = HTKKFile.ColumnLettersToIndex("AM");
                int tyGiaQUYDOI = HTKKFile.ColumnLettersToIndex("AQ");
                int phuongXaMaDT = HTKKFile.ColumnLettersToIndex("AF");
                // Finds the sheet 0 static cell bound to the ct24 path. List.Find returns null
                // when no cell matches, and that value is passed on to
                // TongDoanhThuTinhThueCuaToKhai.
                Ct24CellLocator ct24Locator = new Ct24CellLocator();
                ct24Locator.pathCt24ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct24";
                HTKKCMCCellInfo ctApdung = ToKhaiInfo.SheetInfos[0].StaticCells.Find(ct24Locator.MatchesCt24Path);
                // The contract key is the text of column B before its first '.', so "3.Some
                // contract" gives "3", and text without a dot is used whole. A key that is not
                // among the grouped contracts ends the handler with nothing changed.
                string available = wSheetActive.Cells[(int)idxRow, tenHDONGLoaiCG - 1].Text.Trim();
                string[] parts = available.Split(new char[] { '.' });
                string neuTichHD = parts[0];
                Dictionary<string, List<int>> lstCurRowIndex = LayCacHangCungHopDong(wSheetActive, formInputInfo,
                            tenHDONGLoaiCG);
                if (!lstCurRowIndex.ContainsKey(neuTichHD))
                    return;
                var hangBatDau = lstCurRowIndex[neuTichHD][0];
                // hangBatDau is one-based, so it equals idxRow + 1 only when the click is on the
                // group's first row. The group-wide CaNhanPhaiNopThueNeuTichHD update runs only
                // for a click on that row in column AM.
                if (hangBatDau == idxRow + 1 && idxCol + 1 == nguoiMuaBan)
                    CaNhanPhaiNopThueNeuTichHD(wSheetActive, lstCurRowIndex[neuTichHD],
                         maColIndex, tenHDONGLoaiCG, nguoiMuaBan, cotLoaiBieuMau,
                         phuongXaMaDT, tuNgay, denNgay);
                // A click in AM on any row rechecks that row, passed as a one-based row number.
                if (idxCol + 1 == nguoiMuaBan)
                    CheckDongConCaNhanPhaiNopThue(wSheetActive, tenHDONGLoaiCG, (int)idxRow + 1, nguoiMuaBan,
                        phuongXaMaDT, tuNgay, denNgay, cotLoaiBieuMau);
                // Count is always above 0 at this point, since the key check above passed.
                // Per-period revenue is recomputed first and the sheet 0 total after it, both in
                // the same click.
                if (lstCurRowIndex.Count > 0 && idxCol + 1 == nguoiMuaBan)
                    DoanhThuTinhTheTrongKy(wSheetActive, lstCurRowIndex, maColIndex,
                        tenHDONGLoaiCG, nguoiMuaBan, tyGiaQUYDOI, thoiDiemPS,
                        tuNgay, denNgay);
                if (lstCurRowIndex.Count > 0 && idxCol + 1 == nguoiMuaBan)
                    TongDoanhThuTinhThueCuaToKhai(winFpSpread.Sheets[0], wSheetActive, PeriodInfo, ctApdung,
                        lstCurRowIndex, phuongXaMaDT, tyGiaQUYDOI,
                        tuNgay, denNgay, maColIndex);
                // Adjusts the height of the clicked row, passed as a one-based row number.
                GeneralFunctions.SetRowHeight(wSheetActive, (int)idxRow + 1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        /// <summary>
        /// Holds the path for the predicate given to List.Find. MatchesCt24Path uses string ==,
        /// which is an ordinal, case-sensitive comparison, so the path must match exactly.
        /// </summary>
        private sealed class Ct24CellLocator
        {
            public string pathCt24ToKhai;

            public bool MatchesCt24Path(HTKKCMCCellInfo x)
            {
                return x.Path == pathCt24ToKhai;
            }
        }
    }
}
