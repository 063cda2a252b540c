/*
 * Validates the rows of the sheet at index 2 and loads lookup catalogues. Validate_2 first clears
 * old marks on the rows of the sheet's first table. It then groups rows by column B through
 * LayCacHangCungHopDong and checks each row's cells against rules that depend mostly on column E
 * and on the tick boxes in columns P and Q. It finishes with cross-row checks over the whole
 * sheet. Every failing cell is coloured pink with a text taken from the workbook's last sheet, and
 * the sheet's tab is coloured by the worst level found. The three GetDM methods each read an XML
 * file of "###"-separated items into two dictionaries and cache them in fields, and
 * GetPhuongXaTheoCQT filters a shared ward dictionary by the period's managing-office code.
 */
using System;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using System.Text.RegularExpressions;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
namespace TAX.HTKK.Business
{
    public partial class ContractCatalog
    {
        #region VALIDATE 1
        /// <summary>
        /// Kiem tra du lieu sheet hop dong
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning"></param>
        public void Validate_2(FpSpread winFpSpread, Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, Utilities.Entity.HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // sta starts at the level stored under key 0, or 0 if the key is absent. This method
            // only ever raises it to 2 and never writes it back into levelWarning, so the tab
            // colour at the end is its only effect.
            int sta = 0;
            levelWarning.TryGetValue(0, out sta);
            // Sheet index 2 and SheetInfos[2] must describe the same sheet. A null sheet info
            // returns here before any old marks are cleared, so earlier pink cells stay as they
            // were.
            SheetView sheetData = winFpSpread.Sheets[2];
            HTKKCMCSheetInfo SheetInfos = ToKhaiInfo.SheetInfos[2];
            if (SheetInfos == null) return;
            // Every index from ColumnLettersToIndex is reduced by one before it is used with
            // Cells, so the code treats these values as one-based column numbers.
            int _idxColTinChatLangGieng = HTKKFile.ColumnLettersToIndex("D");
            int _idxColMaHD = HTKKFile.ColumnLettersToIndex("B");
            int _idxColHangCuaKy = HTKKFile.ColumnLettersToIndex("E");
            int _idxColTenHD = HTKKFile.ColumnLettersToIndex("F");
            int _idxColSoHD = HTKKFile.ColumnLettersToIndex("G");

            int _idxColNgayKyHDKH = HTKKFile.ColumnLettersToIndex("J");
            int _idxColNgayMuaBan = HTKKFile.ColumnLettersToIndex("L");

            int _idxColNgayKyHD = HTKKFile.ColumnLettersToIndex("O");
            int _idxColMuaBan = HTKKFile.ColumnLettersToIndex("P");
            int _idxColTenCongTy = HTKKFile.ColumnLettersToIndex("Q");
            int _idxColMauSo01a = HTKKFile.ColumnLettersToIndex("R");
            int _idxColMaSoThue = HTKKFile.ColumnLettersToIndex("S");
            int _idxColTuNgayKH = HTKKFile.ColumnLettersToIndex("U");
            int _idxColLoaiTienGui = HTKKFile.ColumnLettersToIndex("T");
            int _idxColDenNgayKH = HTKKFile.ColumnLettersToIndex("V");
            int _idxColSoTaiKhoan = HTKKFile.ColumnLettersToIndex("W");
            int _idxColDVTienTe = HTKKFile.ColumnLettersToIndex("Y");
            int _idxColMaTienTe = HTKKFile.ColumnLettersToIndex("X");
            int _idxColTyGia = HTKKFile.ColumnLettersToIndex("Z");

            int _idxColSoDuTrongKy = HTKKFile.ColumnLettersToIndex("AA");
            int _idxColKyHan = HTKKFile.ColumnLettersToIndex("AB");
            int _idxColNgayNop = HTKKFile.ColumnLettersToIndex("AC");
            int _idxCotPhuongXa = HTKKFile.ColumnLettersToIndex("AD");
            int _idxColSoNo = HTKKFile.ColumnLettersToIndex("AE");
            int _idxColLaiSuatHang = HTKKFile.ColumnLettersToIndex("AL");

            int _idxColThongTinKhac = HTKKFile.ColumnLettersToIndex("AM");
            int _idxColMaNH = HTKKFile.ColumnLettersToIndex("AN");
            int _idxColTenNganHang = HTKKFile.ColumnLettersToIndex("AO");
            int _idxColTenNH = HTKKFile.ColumnLettersToIndex("AP");

            int _idxColNgayHoanThanh = HTKKFile.ColumnLettersToIndex("AQ");
            int _idxColTrangThaiHopDong = HTKKFile.ColumnLettersToIndex("AR");
            int _idxColMaSoVungKTKT = HTKKFile.ColumnLettersToIndex("AS");
            int _idxColMaSoQHNSach = HTKKFile.ColumnLettersToIndex("AU");
            int _idxColQHeNgansach = HTKKFile.ColumnLettersToIndex("AT");
            int _idxCotkyHieuHD = HTKKFile.ColumnLettersToIndex("AV");
            int _idxStatus = HTKKFile.ColumnLettersToIndex("AI");
            int _idxColMaSoThueKH = HTKKFile.ColumnLettersToIndex("AK");
            int _idxColNam = HTKKFile.ColumnLettersToIndex("AJ");
            string loi0067 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";

            try
            {
                // These texts come from fixed zero-based rows of column E on the last sheet. They
                // become the message attached to each pink cell, so that sheet must stay last and
                // keep its row layout.
                string loi0058 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string loi0059 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string loi0060 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[38, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string loi0061 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[39, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string loi0062 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string loi0063 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string loi0064 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[41, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string loi0065 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[42, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string loi0066 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[43, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string loi0068 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[44, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string loi0069 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[19, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string loi0070 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string loi0071 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string loi0072 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[45, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string loi0073 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[50, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string loi0074 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[22, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string loi0075 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string loi0076 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string loi0077 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[52, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string loi0078 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[53, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                // Only the first table is checked. startRow is one-based, which is why every Cells
                // access below subtracts one from the row.
                HTKKCMCTableInfo table = SheetInfos.Tables[0];
                int startRow = table.Location.DataLocationTemplateRowStart;
                //lay danh sach cac hang theo tung hop dong
                Dictionary<string, List<int>> DSHDSachHang = LayCacHangCungHopDong(sheetData, SheetInfos, _idxColMaHD);

                // Earlier marks are removed before any check runs, so a cell fixed since the last
                // run loses its pink. Locked cells only lose their background, while editable
                // cells go through RemoveValidate with false.
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    foreach (HTKKCMCTableCellInfo cell in table.RowsInfo.Cells)
                    {
                        if (sheetData.Cells[startRow + i - 1, cell.CellTemplate.ColIndex - 1].Locked)
                            HTKKFile.RemoveValidateBackGround(sheetData, (startRow + i) - 1, cell.CellTemplate.ColIndex - 1);
                        else
                            HTKKFile.RemoveValidate(sheetData, (startRow + i) - 1, cell.CellTemplate.ColIndex - 1, false);
                    }
                }
                #region KIEM TRA DU LIJEU NHAP
                //** Kiem tra co chon Chon hop dong chua
                foreach (var item in DSHDSachHang)
                {
                    // For period kind "D_D" only one group is allowed. With three groups, the
                    // first row of each of the three gets loi0075 on column F. The same mark is
                    // set again after each group's row checks below.
                    KeyValuePair<string, List<int>> hopdongchecked = item;
                    int HopDong_RowIndex = hopdongchecked.Value[0];
                    if (PeriodInfo.KieuKy == "D_D" && DSHDSachHang.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetData, HopDong_RowIndex - 1, _idxColTenHD - 1, loi0075, 0);
                        sta = 2;
                    }
                }

                //** Kiem tra bat buoc nhap
                string TTCA_Ten = sheetData.Cells[startRow - 1, _idxColTenHD - 1].Text.Trim();
                // The first data row must have column F filled whatever its status. The per-row
                // check further down skips rows whose column AI reads "1".
                if (string.IsNullOrEmpty(TTCA_Ten))
                {
                    HTKKFile.SetNodeBackGroundPink(sheetData, (startRow - 1), (_idxColTenHD - 1), loi0058, 0);
                    sta = 2;
                }

                //** Kiem tra tung dong, bat dau tu Hop Dong, Tab1
                foreach (var item in DSHDSachHang)
                {
                    KeyValuePair<string, List<int>> hopdongchecked = item;
                    // HopDong_RowIndex is the group's first sheet row. The date check and the
                    // "D_D" mark both use it as the reference row.
                    int HopDong_RowIndex = hopdongchecked.Value[0];
                    foreach (var rowIx in hopdongchecked.Value)
                    {
                        //luu y rowIx la vi tri trong sheet,= cellRangers tra ve trong LayCacHangCungHopDong
                        string _status = sheetData.Cells[rowIx - 1, _idxStatus - 1].Text.Trim();
                        // Most checks below apply only when column E equals MA_HOP_DONG. The
                        // checks on columns AB, AC, W, Y and AE apply to other rows as well.
                        string _classified = sheetData.Cells[rowIx - 1, _idxColHangCuaKy - 1].Text.Trim();

                        string _tenHD = sheetData.Cells[rowIx - 1, _idxColTenHD - 1].Text.Trim();
                        if (_status != "1" && string.IsNullOrEmpty(_tenHD))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetData, (rowIx - 1), (_idxColTenHD - 1), loi0058, 0);
                            sta = 2;
                        }

                        string _soHD = sheetData.Cells[rowIx - 1, _idxColSoHD - 1].Text.Trim();
                        // Column G is required on MA_HOP_DONG rows and is reported with loi0066.
                        if (_classified == MA_HOP_DONG && string.IsNullOrEmpty(_soHD))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetData, (rowIx - 1), (_idxColSoHD - 1), loi0066, 0);
                            sta = 2;
                        }

                        string _ngayKyHDKH = sheetData.Cells[rowIx - 1, _idxColNgayKyHDKH - 1].Text.Trim();
                        // Column J gets a presence test through HTKKFormater.isNullString. Only
                        // when that test passes is the value checked with
                        // ValidateBase.CheckMaSoThue and reported with loi0063.
                        if (_classified == MA_HOP_DONG && HTKKFormater.isNullString(_ngayKyHDKH))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetData, (rowIx - 1), (_idxColNgayKyHDKH - 1), loi0058, 0);
                            sta = 2;
                        }
                        else if (_classified == MA_HOP_DONG && !string.IsNullOrEmpty(_ngayKyHDKH) && !ValidateBase.CheckMaSoThue(_ngayKyHDKH))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetData, (rowIx - 1), (_idxColNgayKyHDKH - 1), loi0063, 0);
                            sta = 2;
                        }

                        string _ngayMuaBan = sheetData.Cells[rowIx - 1, _idxColNgayMuaBan - 1].Text.Trim();
                        // Column L is required on MA_HOP_DONG rows and is reported with loi0066.
                        if (_classified == MA_HOP_DONG && string.IsNullOrEmpty(_ngayMuaBan))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetData, (rowIx - 1), (_idxColNgayMuaBan - 1), loi0066, 0);
                            sta = 2;
                        }
                        string _ngayKyHD = sheetData.Cells[rowIx - 1, _idxColNgayKyHD - 1].Text.Trim();
                        // Column O may stay empty. If it is filled on an MA_HOP_DONG row, it must
                        // pass ValidateBase.CheckMaSoThue.
                        if (_classified == MA_HOP_DONG && !string.IsNullOrEmpty(_ngayKyHD) && !ValidateBase.CheckMaSoThue(_ngayKyHD))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetData, (rowIx - 1), (_idxColNgayKyHD - 1), loi0063, 0);
                            sta = 2;
                        }
                        // Convert.ToBoolean turns a null cell value into false, so an untouched
                        // box counts as unticked. A value that cannot be converted throws, and the
                        // catch at the end then skips the tab colouring.
                        Boolean _Dieu_Chinh_Tu_Ky_Truoc = Convert.ToBoolean(sheetData.Cells[rowIx - 1, _idxColMuaBan - 1].Value);
                        Boolean _Dieu_Kinh_Den_Ky_Tiep_Theo = Convert.ToBoolean(sheetData.Cells[rowIx - 1, _idxColTenCongTy - 1].Value);
                        // MA_HOP_DONG rows need exactly one of P and Q ticked. Neither ticked
                        // marks both cells with loi0068, and both ticked marks both with loi0071.
                        if (_classified == MA_HOP_DONG && _Dieu_Chinh_Tu_Ky_Truoc == false && _Dieu_Kinh_Den_Ky_Tiep_Theo == false)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetData, (rowIx - 1), (_idxColMuaBan - 1), loi0068, 0);
                            HTKKFile.SetNodeBackGroundPink(sheetData, (rowIx - 1), (_idxColTenCongTy - 1), loi0068, 0);
                            sta = 2;
                        }
                        else if (_classified == MA_HOP_DONG && _Dieu_Chinh_Tu_Ky_Truoc != false && _Dieu_Kinh_Den_Ky_Tiep_Theo == true)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetData, (rowIx - 1), (_idxColMuaBan - 1), loi0071, 0);
                            HTKKFile.SetNodeBackGroundPink(sheetData, (rowIx - 1), (_idxColTenCongTy - 1), loi0071, 0);
                            sta = 2;
                        }
                        string _mauSo01a = sheetData.Cells[rowIx - 1, _idxColMauSo01a - 1].Text.Trim();
                        if (_classified == MA_HOP_DONG && string.IsNullOrEmpty(_mauSo01a))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetData, (rowIx - 1), (_idxColMauSo01a - 1), loi0058, 0);
                            sta = 2;
                        }
                        string _maSoThue = sheetData.Cells[rowIx - 1, _idxColMaSoThue - 1].Text.Trim();
                        if (_classified == MA_HOP_DONG && string.IsNullOrEmpty(_maSoThue))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetData, (rowIx - 1), (_idxColMaSoThue - 1), loi0066, 0);
                            sta = 2;
                        }
                        string _tuNgayKH = sheetData.Cells[rowIx - 1, _idxColTuNgayKH - 1].Text.Trim();
                        // When P is ticked on an MA_HOP_DONG row, column U becomes required and is
                        // reported with loi0065.
                        if (_classified == MA_HOP_DONG && _Dieu_Chinh_Tu_Ky_Truoc != false && string.IsNullOrEmpty(_tuNgayKH))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetData, (rowIx - 1), (_idxColTuNgayKH - 1), loi0065, 0);
                            sta = 2;
                        }
                        string _soTaiKhoan = sheetData.Cells[rowIx - 1, _idxColSoTaiKhoan - 1].Text.Trim();
                        // Columns W and Y are required whenever P is ticked, whatever column E
                        // holds, and both are reported with loi0064.
                        if (_Dieu_Chinh_Tu_Ky_Truoc && string.IsNullOrEmpty(_soTaiKhoan))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetData, (rowIx - 1), (_idxColSoTaiKhoan - 1), loi0064, 0);
                            sta = 2;
                        }
                        string _dvTienTe = sheetData.Cells[rowIx - 1, _idxColDVTienTe - 1].Text.Trim();
                        if (_Dieu_Chinh_Tu_Ky_Truoc && string.IsNullOrEmpty(_dvTienTe))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetData, (rowIx - 1), (_idxColDVTienTe - 1), loi0064, 0);
                            sta = 2;
                        }
                        Double _quantity = Convert.ToDouble(sheetData.Cells[rowIx - 1, _idxColTyGia - 1].Value);
                        if (_classified == MA_HOP_DONG && _Dieu_Chinh_Tu_Ky_Truoc != false && _quantity == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetData, (rowIx - 1), (_idxColTyGia - 1), loi0065, 0);
                            sta = 2;
                        }
                        // Column AA is read as an integer and is only used in the column AE check
                        // below. A blank cell gives 0, so AE is then not required on MA_HOP_DONG
                        // rows.
                        int _recurringFeeTime = Convert.ToInt32(sheetData.Cells[rowIx - 1, _idxColSoDuTrongKy - 1].Value);

                        string _kyHan = sheetData.Cells[rowIx - 1, _idxColKyHan - 1].Text.Trim();
                        // Columns AB and AC are required on every row, with no status or column E
                        // condition.
                        if (string.IsNullOrEmpty(_kyHan))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetData, (rowIx - 1), (_idxColKyHan - 1), loi0058, 0);
                            sta = 2;
                        }
                        string _ngayNop = sheetData.Cells[rowIx - 1, _idxColNgayNop - 1].Text.Trim();
                        if (string.IsNullOrEmpty(_ngayNop))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetData, (rowIx - 1), (_idxColNgayNop - 1), loi0058, 0);
                            sta = 2;
                        }
                        // This compares the AB and AC values of this row with those of the group's
                        // first row, using three message texts. The helper marks cells itself, and
                        // only its false result is used here.
                        if (!CheckDenNgayNhoHonTuNgay(sheetData, HopDong_RowIndex, rowIx, _idxColKyHan, _idxColNgayNop, loi0076, loi0077, loi0078, false, _idxStatus)) sta = 2;
                        // This checks that rows of the same group follow each other without gaps,
                        // using columns E, B, AB, AC, AI and AD. Cells are marked inside the
                        // helper with loi0070 or loi0069.
                        bool ItemCheck = CheckCungHDCacKyPhaiLienTiep(sheetData, SheetInfos, rowIx, _idxColHangCuaKy, _idxColMaHD, _idxColKyHan, _idxColNgayNop, _idxStatus, _idxCotPhuongXa, loi0070, loi0069);
                        if (!ItemCheck) sta = 2;
                        Double _originalSalesAmnt = Convert.ToDouble(sheetData.Cells[rowIx - 1, _idxColSoNo - 1].Value);
                        // Example: an MA_HOP_DONG row with AA = 3 and a blank AE gets loi0073. Any
                        // other row with AE equal to 0 gets loi0072, whatever AA holds.
                        if (_classified == MA_HOP_DONG && _recurringFeeTime > 0 && _originalSalesAmnt == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetData, (rowIx - 1), (_idxColSoNo - 1), loi0073, 0);
                            sta = 2;
                        }
                        else if (_classified != MA_HOP_DONG && _originalSalesAmnt == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetData, (rowIx - 1), (_idxColSoNo - 1), loi0072, 0);
                            sta = 2;
                        }
                        string _maSoQHNSach = sheetData.Cells[rowIx - 1, _idxColMaSoQHNSach - 1].Text.Trim();
                        // Column AU is required on MA_HOP_DONG rows.
                        if (_classified == MA_HOP_DONG && string.IsNullOrEmpty(_maSoQHNSach))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetData, (rowIx - 1), (_idxColMaSoQHNSach - 1), loi0058, 0);
                            sta = 2;
                        }
                        string _qheNganSach = sheetData.Cells[rowIx - 1, _idxColQHeNgansach - 1].Text.Trim();
                        string _agentname = sheetData.Cells[rowIx - 1, _idxCotkyHieuHD - 1].Text.Trim();
                        // Column AV is required on MA_HOP_DONG rows. When it is filled,
                        // CheckSaiCauTrungMaHD also checks it against TTinChung and may mark the
                        // cell itself.
                        if (_classified == MA_HOP_DONG && string.IsNullOrEmpty(_agentname))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetData, (rowIx - 1), (_idxCotkyHieuHD - 1), loi0058, 0);
                            sta = 2;
                        }
                        if (_classified == MA_HOP_DONG && !string.IsNullOrEmpty(_agentname))
                        {
                            if (!CheckSaiCauTrungMaHD(sheetData, TTinChung, _idxCotkyHieuHD, rowIx)) sta = 2;
                        }
                    }
                    //End duyet moi nhom hopdong
                    if (PeriodInfo.KieuKy == "D_D" && DSHDSachHang.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetData, HopDong_RowIndex - 1, _idxColTenHD - 1, loi0075, 0);
                        sta = 2;
                    }
                }//end foreach Chon HopDong
                //end duyet tung nhom HD

                //** Validate tong hop theo moi 2 dong
                if (!CheckChonHopDongTrungKy(sheetData, SheetInfos, _idxColMaHD, _idxColHangCuaKy, _idxColTenHD, loi0061, false))
                {
                    sta = 2;
                }
                if (!CheckChonHopDongDauTien(sheetData, SheetInfos, _idxColMaHD, _idxColHangCuaKy, _idxColTenHD, loi0062, false))
                {
                    sta = 2;
                }

                // The text at row 51 is read only here, because Check2HopDongKhongDuocLienTiep is
                // its only user.
                string loi0079 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                if (!Check2HopDongKhongDuocLienTiep(sheetData, SheetInfos, _idxColMaHD, _idxColHangCuaKy, _idxColTenHD, loi0079, false)) sta = 2;

                #endregion
                //Tinh trang backgroundcolor
                if (sta == 2) sheetData.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Pink;
                else if (sta == 1) sheetData.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Yellow;
                else
                {
                    sheetData.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.White;
                }
            }
            catch (Exception ex)
            {
                // Any exception ends validation here. Cells marked so far keep their colours, and
                // the tab colour is left unchanged.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Doc danh muc muc dich
        /// </summary>
        /// <param name="pathFile">Duong dan luu danh muc</param>
        /// <returns>Danh muc</returns>
        public Dictionary<string, string> GetDMMucDich(string pathFile)
        {
            try
            {
                // A non-empty cache is returned as is. An empty cache, for example after a missing
                // file or a file with no Item elements, makes every call read the file again.
                if (dicDMMucDichTmp.Count > 0) return dicDMMucDichTmp;
                string stpathFile = $@"{pathFile}\Catalogue_DM_Muc_dich_SD.xml";
                Dictionary<string, string[]> dicMasterMucDichNhomTmp = new Dictionary<string, string[]>();
                Dictionary<string, string> dicMasterMucDich = new Dictionary<string, string>();

                XmlDocument doc = new XmlDocument();
                // With no resolver, no external DTDs or entities are fetched while the document
                // loads.
                doc.XmlResolver = null;
                // A missing file returns null and leaves both cache fields untouched.
                if (!File.Exists(stpathFile)) return null;
                doc.Load(stpathFile);
                XmlNodeList xnlMasterMucDich = doc.GetElementsByTagName("Item");

                foreach (XmlNode xndMasterMucDich in xnlMasterMucDich)
                {
                    string stMasterMucDich = xndMasterMucDich.Attributes["Value"].Value;
                    // Example: the Value "01###Name" splits into ["01", "Name"]. "01" maps to
                    // "Name" in the returned dictionary, and "Name" maps to the whole array in the
                    // grouped one.
                    string[] tempMasterRow = Regex.Split(stMasterMucDich, "###");
                    // No length check is made here. A Value without "###" yields one element,
                    // reading index 1 throws, and the catch returns null.
                    string sttempMasterRow_0 = tempMasterRow[0];
                    string sttempMasterRow_1 = tempMasterRow[1];
                    // Add throws on a repeated code, and the next line throws on a repeated name.
                    // Either one ends the load in the catch with null.
                    dicMasterMucDich.Add(sttempMasterRow_0, sttempMasterRow_1);
                    dicMasterMucDichNhomTmp.Add(tempMasterRow[1], tempMasterRow);
                }
                // Both fields are assigned only after every item has been read, so a failed load
                // never leaves a partial cache.
                dicDMMucDich = dicMasterMucDichNhomTmp;
                dicDMMucDichTmp = dicMasterMucDich;
                return dicMasterMucDich;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Doc danh muc trang thai hop dong
        /// </summary>
        /// <param name="pathFile">Duong dan luu danh muc</param>
        /// <returns>Danh muc</returns>
        public Dictionary<string, string> GetDMTrangThai(string pathFile)
        {
            try
            {
                // The path is built before the cache check here, unlike GetDMMucDich, which does
                // not change the result.
                string stpathFile = $@"{pathFile}\Catalogue_DM_trang_thai_HD.xml";
                if (dicDMTTHopDongTmp.Count > 0) return dicDMTTHopDongTmp;
                Dictionary<string, string[]> dicMasterMucDichNhomTmp = new Dictionary<string, string[]>();
                Dictionary<string, string> dicMasterMucDich = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                if (!File.Exists(stpathFile)) return null;
                doc.Load(stpathFile);
                XmlNodeList xnlMasterMucDich = doc.GetElementsByTagName("Item");
                foreach (XmlNode xndMasterMucDich in xnlMasterMucDich)
                {
                    string stMasterMucDich = xndMasterMucDich.Attributes["Value"].Value;
                    string[] tempMasterRow = Regex.Split(stMasterMucDich, "###");
                    // Items with fewer than two parts are skipped instead of failing the load.
                    // Parts after the second are kept only in the grouped dictionary's array.
                    if (tempMasterRow.Length > 1)
                    {
                        string sttempMasterRow_0 = tempMasterRow[0];
                        string sttempMasterRow_1 = tempMasterRow[1];
                        dicMasterMucDich.Add(sttempMasterRow_0, sttempMasterRow_1);
                        dicMasterMucDichNhomTmp.Add(tempMasterRow[1], tempMasterRow);
                    }
                }
                // The grouped dictionary keyed by name goes to dicDMTTHopDong, and the
                // code-to-name dictionary is cached in dicDMTTHopDongTmp.
                dicDMTTHopDong = dicMasterMucDichNhomTmp;
                dicDMTTHopDongTmp = dicMasterMucDich;
                return dicMasterMucDich;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Doc danh muc hop dong
        /// </summary>
        /// <param name="pathFile">Duong dan luu danh muc</param>
        /// <returns>Danh muc</returns>
        public Dictionary<string, string> GetDMHopDong1(string pathFile)
        {
            try
            {
                // This follows the same steps as GetDMTrangThai, but reads
                // Catalogue_HopDongVaKy.xml and uses the dicDMHopDong fields.
                string stpathFile = $@"{pathFile}\Catalogue_HopDongVaKy.xml";
                if (dicDMHopDongTmp.Count > 0) return dicDMHopDongTmp;
                Dictionary<string, string[]> dicMasterMucDichNhomTmp = new Dictionary<string, string[]>();
                Dictionary<string, string> dicMasterMucDich = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                if (!File.Exists(stpathFile)) return null;
                doc.Load(stpathFile);
                XmlNodeList xnlMasterMucDich = doc.GetElementsByTagName("Item");
                foreach (XmlNode xndMasterMucDich in xnlMasterMucDich)
                {
                    string stMasterMucDich = xndMasterMucDich.Attributes["Value"].Value;
                    string[] tempMasterRow = Regex.Split(stMasterMucDich, "###");
                    // Items without "###" are skipped, while a repeated code or name still throws
                    // in Add and makes the method return null.
                    if (tempMasterRow.Length > 1)
                    {
                        string sttempMasterRow_0 = tempMasterRow[0];
                        string sttempMasterRow_1 = tempMasterRow[1];
                        dicMasterMucDich.Add(sttempMasterRow_0, sttempMasterRow_1);
                        dicMasterMucDichNhomTmp.Add(tempMasterRow[1], tempMasterRow);
                    }
                }
                // The cache fields are written only after the loop has finished, so later calls
                // return these dictionaries without reading the file.
                dicDMHopDong = dicMasterMucDichNhomTmp;
                dicDMHopDongTmp = dicMasterMucDich;
                return dicMasterMucDich;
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
                // This keeps every ward whose key starts with the five characters of
                // _PeriodInfo.maCQTQuanLy, so "ABCDE01" matches "ABCDE". There is no cache check,
                // so every call rebuilds the field. A key shorter than five characters throws
                // inside ToDictionary before the assignment, so the field keeps its old value and
                // the catch returns null.
                this.dicDMPhuongXaTheoCQTTmp = HTKKWinDictionaryDiaDanh.dicPhuongXa.Where(x => (x.Key.Substring(0, 5) == _PeriodInfo.maCQTQuanLy)).ToDictionary(p => p.Key, p => p.Value);
                Dictionary<string, string[]> dicPhuongXaNhomTmp = new Dictionary<string, string[]>();
                foreach (var itemMasterPhuongXa in dicDMPhuongXaTheoCQTTmp)
                {
                    // This grouping by name is built but never stored or returned. A repeated
                    // name keeps the last ward.
                    string[] tempRow = new string[2];
                    tempRow[0] = itemMasterPhuongXa.Key;
                    tempRow[1] = itemMasterPhuongXa.Value;
                    dicPhuongXaNhomTmp[itemMasterPhuongXa.Value] = tempRow;
                }
                // The caller gets the same dictionary object that is stored in the field, so any
                // change made through the result also changes the field.
                return dicDMPhuongXaTheoCQTTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        public void ButtonClick_0(FpSpread winFpSpread, Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, Utilities.Entity.HTKKPeriodInfo PeriodInfo, long idxRow, long idxCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ButtonClick_1(FpSpread winFpSpread, Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, Utilities.Entity.HTKKPeriodInfo PeriodInfo, long idxRow, long idxCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
