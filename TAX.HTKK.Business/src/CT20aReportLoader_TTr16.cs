/*
 * Builds the dictionary of indicator [20a] values from the invoice tables on the second sheet of a
 * FarPoint spread, and declares the lookup dictionaries and flags this class keeps between calls.
 * GetDicCT20a reads each table twice. The first pass takes a reference pair of dates from rows
 * whose column AA is empty and whose column G reads as false. The second pass takes each row whose
 * column AA is filled and computes a value with getValueCot20a against that date pair. It stores
 * the result in dicTongCT20a under a key built from column E and the row's two dates. dicTongCT20a
 * and dicTongCT20 are recreated at the first table, so after one call they hold only what that
 * call built.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread;
using System.Windows.Forms;

namespace TAX.HTKK.Business
{
    public partial class CT20aReportLoader
    {
        #region Định nghĩa
        //Dictionary chứa thông tin của Hợp đồng
        private Dictionary<string, string[]> dicDMHopDong = new Dictionary<string, string[]> ();
        //Dictionary chứa thông tin của đơn vị
        private Dictionary<string, string> unitCatalog = new Dictionary<string, string>();
        private Dictionary<string, string> dicDMHopDongTmp = new Dictionary<string, string>();
        //Dictionary chứa thông tin mục đích
        private Dictionary<string, string[]> dicDMMucDich = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMMucDichTmp = new Dictionary<string, string>();
        //Dictionary chứa thông tin thanh toán hợp đồng
        private Dictionary<string, string[]> dicDMTTHopDong = new Dictionary<string, string[]>();
        //Dictionary khóa của thanh toán hợp đồng
        private Dictionary<string, string> dicDMTTHopDongTmp = new Dictionary<string, string>();
        // Dictionary chứa công thức của tờ khai
        private Dictionary<string, string> dicFormulaTK = new Dictionary<string, string>();
        //Dictionary chứa giá trị cột 20
        private Dictionary<string, double[]> dicTongCT20a = new Dictionary<string, double[]>();
        //Dictionary chứa tổng theo cột 20
        private Dictionary<string, double[]> dicTongCT20 = new Dictionary<string, double[]>();
        //Dictionary chứa thông tin hợp đồng để xóa dữ liệu
        private Dictionary<string, string> deletedContracts = new Dictionary<string, string>();
        private bool isFirtLoad = true;
        /// <summary>
        /// Xác định xem mức tính chỉ tiêu.0: chưa xác định;1: đáp ứng điều kiện;2: không đáp ứng điều kiện
        /// </summary>
        private int levelCall = 0;
        private bool isLienTiep = false;
        //Kiểm tra dữ liệu của VB6
        private bool isDataVB6 = false;
        #endregion

        #region Chỉ tiêu hóa đơn phát hành
        /// <summary>
        /// Hàm lấy giá trị chỉ tiêu [20a] và tạo ra dictionary dicTongCT20a để lấy giá trị chỉ tiêu [20]
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void GetDicCT20a(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                
              
                // The spread sheet at index 1 and the sheet description at index 1 of
                // ToKhaiInfo.SheetInfos are read together: the description supplies table
                // positions and row counts, the spread supplies the cell text.
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[1];

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];

                List<int> dsInvalid = new List<int>();

                Dictionary<string, string> dicKhoaHoaDon = new Dictionary<string, string>();
                DateTime KyTuThang;
                KyTuThang = new DateTime(1990, 10, 10);
                // Tìm vị trí cột
                int StrIndexcolSoHieuMauHD = HTKKFile.ColumnLettersToIndex("E");
                int StrIndexcolKyHieuHD = HTKKFile.ColumnLettersToIndex("F");
                int StrIndexcolSoHoaDon = HTKKFile.ColumnLettersToIndex("G");
                int StrIndexcolBangKe = HTKKFile.ColumnLettersToIndex("H");
                int StrIndexcolTuThangBK = HTKKFile.ColumnLettersToIndex("I");
                int StrIndexcolDenThangBK = HTKKFile.ColumnLettersToIndex("J");
                int StrIndexcolBoHoaDon = HTKKFile.ColumnLettersToIndex("K");


                int StrIndexcolTenToChuc = HTKKFile.ColumnLettersToIndex("N");
                int StrIndexcolKHSuDung = HTKKFile.ColumnLettersToIndex("P");
                int StrIndexcolMaNhaCungCap = HTKKFile.ColumnLettersToIndex("S");
                int StrIndexcolTenNhaCungCap = HTKKFile.ColumnLettersToIndex("T");
                int StrIndexcolNgayLapHoaDon = HTKKFile.ColumnLettersToIndex("U");
                int StrIndexcolTuNgayBK = HTKKFile.ColumnLettersToIndex("V");
                int StrIndexcolDenNgayBK = HTKKFile.ColumnLettersToIndex("W");
                int StrIndexcolTrangThaiSuDung = HTKKFile.ColumnLettersToIndex("X");
                int StrIndexcolTGianPhatHanh = HTKKFile.ColumnLettersToIndex("Y");
                int StrIndexcolTGianDaXoaBo = HTKKFile.ColumnLettersToIndex("Z");
                int StrIndexcolTGianDaMat = HTKKFile.ColumnLettersToIndex("AA");

                int StrIndexcolSLTonDauKy = HTKKFile.ColumnLettersToIndex("AB");
                int StrIndexcolSLDaXem = HTKKFile.ColumnLettersToIndex("AC");
                int StrIndexcolSLPhatHanh = HTKKFile.ColumnLettersToIndex("AD");
                int StrIndexcolSLXoaBo = HTKKFile.ColumnLettersToIndex("AE");
                int StrIndexcolSLSuDung = HTKKFile.ColumnLettersToIndex("AF");
                int StrIndexcolSLMat = HTKKFile.ColumnLettersToIndex("AG");

                int StrIndexcolSLTonCuoiKy = HTKKFile.ColumnLettersToIndex("AI");
                int StrIndexcolTyLe = HTKKFile.ColumnLettersToIndex("AJ");
                int StrIndexcolGiaTri = HTKKFile.ColumnLettersToIndex("AL");

                // One pass of this loop handles one table of the sheet, and each table is read in
                // two row passes. The date pair and the key variable are declared inside the loop,
                // so nothing from one table carries into the next.
                for (int j = 0; j < sheetInfo.Tables.Count; j++)
                {
                    HTKKCMCTableInfo dthTk = sheetInfo.Tables[j];
                    HTKKCMCDataLocation hSCB = dthTk.Location;
                    // Row i of the table (counting from 0) is read at position
                    // DataLocationTemplateRowStart + i. The row count comes from RowsValues, not
                    // from the spread, so a table with no row values skips both passes and leaves
                    // its reference dates unset.
                    int DataLocationTemplateRowStart = hSCB.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> ListValueRow = dthTk.RowsValues;
                    Dictionary<string, string> dicKHHDInTK = new Dictionary<string, string>();
                    int RowTableStart = 0;
                    RowTableStart = DataLocationTemplateRowStart;
                    // These two dates start at the current time and only change in the first pass
                    // when a row qualifies. If no row qualifies, getValueCot20a receives
                    // DateTime.Now for both reference dates of this table.
                    DateTime ngayApDung = DateTime.Now;
                    DateTime ngayHetHan = DateTime.Now;
                    string cotKhoa=""; 
                    // Receives the out value of each getValueCot20a call; it is overwritten on
                    // every call and is not put into the stored array.
                    double TyLeSuDung=0;
                    for (int i = 0; i < ListValueRow.Count; i++)
                    {
                        // The cell in column E is read straight from the Cells indexer with one
                        // taken off both the row and the column position, while every other value
                        // goes through GeneralFunctions.GetValueCustom with the unadjusted
                        // position and a type tag ("0", "2", "14" or "NumberCellType").
                        string SoHieuHD = sheet.Cells[DataLocationTemplateRowStart + i - 1, StrIndexcolSoHieuMauHD - 1].Text.Trim();
                        string KyHieuHD = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolKyHieuHD, "0");
                        string NgayLapHoaDon = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolBangKe, "0");


                        string IsDataBK = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolSoHoaDon, "2");

                        string NumberBangKe = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolBoHoaDon, "0"); ;
                        string TenToChuc = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolTuThangBK, "2");
                        string KHSuDung = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolDenThangBK, "2");
                        string TenDonVi = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolTenToChuc, "14");
                        string KyHieuSD = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolKHSuDung, "0");
                        string MaNhaCungCap = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolMaNhaCungCap, "2");
                        string TenNhaCungCap = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolTenNhaCungCap, "0");
                        string NgayHD = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolNgayLapHoaDon, "NumberCellType");
                        string NgayBatDauPatHanhBK = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolTGianPhatHanh, "14");
                        string NgayKetThuc = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolTGianDaXoaBo, "14");
                        string TrangThaiSuDung = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolTrangThaiSuDung, "2");
                        string GiaTri = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolTuNgayBK, "NumberCellType");
                        string SLTonDauKy = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolDenNgayBK, "NumberCellType");
                        string SLDaXem = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolSLTonCuoiKy, "0");
                        string SLPhatHanh = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolSLPhatHanh, "NumberCellType");
                        string SLXoaBo = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolSLDaXem, "NumberCellType");
                        string SLSuDung = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolSLTonDauKy, "NumberCellType");
                        string SLMat = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolSLXoaBo, "NumberCellType");
                        string SLTonCuoiKy = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolSLSuDung, "NumberCellType");
                        string TyLe = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolGiaTri, "0");
                        string TyLeSD = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolTyLe, "0");
                        string PhuongPhap = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolTGianDaMat, "NumberCellType");
                        string GiaTriHopDong = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolSLMat, "NumberCellType");
                      
                        // A row sets the reference dates only when column AA is empty and column G
                        // converts to false. When several rows qualify, each overwrites the pair,
                        // so the last one in the table wins. Rows with column AA filled are left
                        // for the second pass.
                        if (HTKKFormater.isNullString(PhuongPhap))
                        {

                            if (!ConvertHelpers.ConvertToBool(IsDataBK))
                            {// Trường hợp hóa đơn bổ sung dữ liệu
                                // Both dates are parsed with the fixed pattern dd/MM/yyyy, the
                                // same pattern the second pass uses for each row's own dates.
                                ngayApDung = ConvertHelpers.ConvertToDateTime(NgayBatDauPatHanhBK, "dd/MM/yyyy");
                                ngayHetHan = ConvertHelpers.ConvertToDateTime(NgayKetThuc, "dd/MM/yyyy");

                            }
                        }
                        // Tạo khóa (Ngày áp dụng + ngày hết hạn)
                        cotKhoa = NgayBatDauPatHanhBK.Replace("/", "") + NgayKetThuc.Replace("/", "");
                        DateTime ngayApDungKHHD = ConvertHelpers.ConvertToDateTime(NgayBatDauPatHanhBK, "dd/MM/yyyy");
                        DateTime ngayHetHanKHHD = ConvertHelpers.ConvertToDateTime(NgayKetThuc, "dd/MM/yyyy");
                    }
                    // Both dictionaries are recreated once, before the first table. When the method
                    // returns, they hold the entries built from every table.
                    if (j == 0)
                    {
                        dicTongCT20a = new Dictionary<string, double[]>();
                        dicTongCT20 = new Dictionary<string, double[]>();
                    }
                    // Tìm kiếm hóa đơn <khóa,(số được sử dụng,tỷ lệ)>
                    for (int i = 0; i < ListValueRow.Count; i++)
                    {
                        // The second pass reads the same cells as the first, so it sees the
                        // reference date pair only after the whole table has been scanned once.
                        // This lets a qualifying row below a priced row still supply that row's
                        // reference dates.
                        string SoHieuHD = sheet.Cells[DataLocationTemplateRowStart + i - 1, StrIndexcolSoHieuMauHD - 1].Text.Trim();
                        string KyHieuHD = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolKyHieuHD, "0");
                        string NgayLapHoaDon = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolBangKe, "0");

                        string IsDataBK = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolSoHoaDon, "2");

                        string NumberBangKe = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolBoHoaDon, "0"); ;
                        string TenToChuc = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolTuThangBK, "2");
                        string KHSuDung = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolDenThangBK, "2");
                        string TenDonVi = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolTenToChuc, "14");
                        string KyHieuSD = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolKHSuDung, "0");
                        string MaNhaCungCap = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolMaNhaCungCap, "2");
                        string TenNhaCungCap = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolTenNhaCungCap, "0");
                        string NgayHD = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolNgayLapHoaDon, "NumberCellType");
                        string NgayBatDauPatHanhBK = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolTGianPhatHanh, "14");
                        string NgayKetThuc = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolTGianDaXoaBo, "14");
                        string TrangThaiSuDung = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolTrangThaiSuDung, "2");
                        string GiaTri = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolTuNgayBK, "NumberCellType");
                        string SLTonDauKy = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolDenNgayBK, "NumberCellType");
                        string SLDaXem = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolSLTonCuoiKy, "0");
                        string SLPhatHanh = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolSLPhatHanh, "NumberCellType");
                        string SLXoaBo = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolSLDaXem, "NumberCellType");
                        string SLSuDung = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolSLTonDauKy, "NumberCellType");
                        string SLMat = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolSLXoaBo, "NumberCellType");
                        string SLTonCuoiKy = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolSLSuDung, "NumberCellType");
                        string TyLe = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolGiaTri, "0");
                        string TyLeSD = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolTyLe, "0");
                        string PhuongPhap = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolTGianDaMat, "NumberCellType");
                        string GiaTriHopDong = GeneralFunctions.GetValueCustom(sheet, DataLocationTemplateRowStart + i, StrIndexcolSLMat, "NumberCellType");
                        // The key is the column E text followed by the column Y date and then the
                        // column Z date, each with its slashes removed. Dates in dd/MM/yyyy form
                        // therefore add two eight-digit blocks, ddMMyyyy then ddMMyyyy, after the
                        // column E text. Rows with the same column E text and the same two dates
                        // share one key.
                        cotKhoa = SoHieuHD + NgayBatDauPatHanhBK.Replace("/", "") + NgayKetThuc.Replace("/", "");
                        // Only rows with a value in column AA are stored. The rows that supplied
                        // the reference dates in the first pass have column AA empty, so they are
                        // never stored themselves.
                        if (!HTKKFormater.isNullString(PhuongPhap))
                        {
                            // Giá trị của cột [20] để so sánh với tổng cột [20a]
                            double RetCT20 = getValueCot20a( ConvertHelpers.ConvertToDateTime( NgayBatDauPatHanhBK, "dd/MM/yyyy"),
                                              ConvertHelpers.ConvertToDateTime( NgayKetThuc, "dd/MM/yyyy"), ngayApDung, ngayHetHan,
                                              ConvertHelpers.ConvertToDouble(SLSuDung), TyLe, out TyLeSuDung);
                            // Tạo Dictionary lưu thông tin
                            double[] arrValueCT20a = new double[] { ConvertHelpers.ConvertToDouble(SoHieuHD), ConvertHelpers.ConvertToDouble(PhuongPhap), RetCT20, 0 };
                            // Every qualifying row of every table is passed to AddOrUpdateDicArr
                            // with its key. That helper decides what happens when two rows produce
                            // the same key.
                            AddOrUpdateDicArr(dicTongCT20a, cotKhoa, arrValueCT20a);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged under this method's name and then thrown again, so the
                // caller still sees it. Entries already added to dicTongCT20a before the failure
                // stay in place.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

    }
}
