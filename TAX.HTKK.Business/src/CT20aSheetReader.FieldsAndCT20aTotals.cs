/*
 * Builds per-key totals from the table rows of the spread's second sheet, using the second entry
 * of ToKhaiInfo.SheetInfos to know where each table starts and how many rows it has. Each table is
 * read in two passes over the same rows. The first pass picks reference entry and exit dates from
 * rows whose column AA cell is empty. The second pass takes every row whose AA cell has a value,
 * computes a figure with getValueCot20a from the row's own dates and the reference dates, and adds
 * an entry to the dicTongCT20a field under a key built from column E and both dates.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CT20aSheetReader
    {
        private Dictionary<string, string[]> dicDMHopDong = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();
        private Dictionary<string, string> dicDMHopDongTmp = new Dictionary<string, string>();

        private Dictionary<string, string[]> dicDMMucDich = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMMucDichTmp = new Dictionary<string, string>();
        
        
        private Dictionary<string, string[]> dicDMTTHopDong = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMTTHopDongTmp = new Dictionary<string, string>();

        private Dictionary<string, string> dicFormulaTK = new Dictionary<string, string>();

        /// <summary>
        /// Filled by GetDicCT20a. Each key is the trimmed column E text followed by the column Y
        /// and Z texts with their slashes removed. Each value holds four numbers: column E as a
        /// double, column AA as a double, the getValueCot20a result, and zero.
        /// </summary>
        private Dictionary<string, double[]> dicTongCT20a = new Dictionary<string, double[]>();
        /// <summary>
        /// GetDicCT20a recreates this map together with dicTongCT20a but adds nothing to it.
        /// </summary>
        private Dictionary<string, double[]> dicTongCT20 = new Dictionary<string, double[]>();

        private Dictionary<string, string> deletedInvoiceKeys = new Dictionary<string, string>();

        private bool isFirtLoad = true;

        private int levelCall = 0;

        private bool isLienTiep = false;
        private bool isDataVB6 = false;
        /// <summary>
        /// The spread must have at least two sheets and ToKhaiInfo.SheetInfos at least two entries,
        /// or the indexing below throws and ends up in the catch block. TTinChung and PeriodInfo
        /// are not read in this body.
        /// </summary>
        public void GetDicCT20a(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Both use index 1, so the spread sheet and the sheet info must describe the same
                // sheet. The row counts come from the sheet info, while the values are read from
                // the spread.
                SheetView sheet = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo detailSheet = ToKhaiInfo.SheetInfos[1];

                // These indexes go unchanged to GetValueCustom. Only the direct Cells read for
                // column E subtracts one from them. Column Y is the entry date and column X is its
                // check column, which is the reverse of the letter order used by the other pairs.
                int colNoTKKhauTru = HTKKFile.ColumnLettersToIndex("E");
                int colCheckKhauTru = HTKKFile.ColumnLettersToIndex("F");
                int colNgayMuaHDXuat = HTKKFile.ColumnLettersToIndex("G");
                int colCheckNgayMuaHDXuat = HTKKFile.ColumnLettersToIndex("H");

                int colNgayBan = HTKKFile.ColumnLettersToIndex("I");
                int colCheckNgayBan = HTKKFile.ColumnLettersToIndex("J");

                int colSoTKhaiPNK = HTKKFile.ColumnLettersToIndex("K");
                int colSoDong = HTKKFile.ColumnLettersToIndex("N");
                int colCheckSoDong = HTKKFile.ColumnLettersToIndex("P");

                int colGiaTriBan = HTKKFile.ColumnLettersToIndex("S");
                int colCheckGiaTriban = HTKKFile.ColumnLettersToIndex("T");
                int colGiaTriBanHopLe = HTKKFile.ColumnLettersToIndex("U");
                int colCheckGiaTriBanHopLe = HTKKFile.ColumnLettersToIndex("V");
                int colGiaTriGTDT = HTKKFile.ColumnLettersToIndex("W");

                int colNgayNhap = HTKKFile.ColumnLettersToIndex("Y");
                int colCheckNgayNhap = HTKKFile.ColumnLettersToIndex("X");
                int colNgayXuat = HTKKFile.ColumnLettersToIndex("Z");
                int colCheckNgayXuat = HTKKFile.ColumnLettersToIndex("AA");
                int colSoNgayLuuKho = HTKKFile.ColumnLettersToIndex("AB");
                int colGiaTriVon = HTKKFile.ColumnLettersToIndex("AC");
                int colGiaTriLaiLo = HTKKFile.ColumnLettersToIndex("AD");
                int colGiaTriGToPheDuyet = HTKKFile.ColumnLettersToIndex("AE");
                int colGiaTriKBiet = HTKKFile.ColumnLettersToIndex("AF");
                int colGiaTriCTHHMM = HTKKFile.ColumnLettersToIndex("AG");

                int colCheckMM = HTKKFile.ColumnLettersToIndex("AI");
                int colCheckHD = HTKKFile.ColumnLettersToIndex("AJ");

                int colMaKH = HTKKFile.ColumnLettersToIndex("AL");

                for (int j = 0; j < detailSheet.Tables.Count; j++)
                {
                    var t = detailSheet.Tables[j];

                    HTKKCMCDataLocation detailDataLocation = t.Location;
                    // Row i of the table sits at sheet row rowStart + i in the numbering that
                    // GetValueCustom takes.
                    int rowStart = detailDataLocation.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> table = t.RowsValues;

                    // These are reset for each table. If no row in the table qualifies in the
                    // first pass, they keep the current time, and that time is what getValueCot20a
                    // receives as the reference dates.
                    DateTime NgayNhap = DateTime.Now;
                    DateTime NgayXuat = DateTime.Now;

                    for (int i = 0; i < table.Count; i++)
                    {
                        // The Cells indexer is zero-based, so one is taken off both the row and
                        // the column position here. The other reads pass rowStart + i and the
                        // column index straight to GetValueCustom.
                        string KeHoachTKhai = sheet.Cells[rowStart + i - 1, colNoTKKhauTru - 1].Text.Trim();
                        // The last argument differs from column to column and is handed to
                        // GetValueCustom as it is. What it selects is decided inside that helper.
                        string CheckKyKKHT = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colCheckKhauTru, "0");

                        string NgayMuaHoaDon = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colNgayMuaHDXuat, "2");
                        string CheckNMHDX = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colCheckNgayMuaHDXuat, "0");

                        string NgayBan = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colNgayBan, "2");
                        string CheckNgayBan = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colCheckNgayBan, "2");

                        string SoTKhaiPNK = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colSoTKhaiPNK, "0");
                        string SoDong = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colSoDong, "14");
                        string CheckSoDong = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colCheckSoDong, "0");

                        string GiaTriBan = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colGiaTriBan, "2");
                        string CheckGiaTriban = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colCheckGiaTriban, "0");
                        string GiaTriBanHopLe = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colGiaTriBanHopLe, "NumberCellType");
                        string CheckGiaTriBanHopLe = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colCheckGiaTriBanHopLe, "NumberCellType");
                        string GiaTriQuaThucTeNhap = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colGiaTriGTDT, "NumberCellType");

                        string NgayNhap_ = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colNgayNhap, "14");
                        string CheckNgayNhap = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colCheckNgayNhap, "2");
                        string NgayXuat_ = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colNgayXuat, "14");
                        string CheckNgayXuat = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colCheckNgayXuat, "NumberCellType");
                        string SoNgayLuuKho = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colSoNgayLuuKho, "NumberCellType");
                        string GiaTriVon = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colGiaTriVon, "NumberCellType");
                        string GiaTriLaiLo = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colGiaTriLaiLo, "NumberCellType");
                        string GiaTriGToPheDuyet = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colGiaTriGToPheDuyet, "NumberCellType");
                        string GiaTriKBiet = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colGiaTriKBiet, "NumberCellType");
                        string GiaTriCTHHMM = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colGiaTriCTHHMM, "NumberCellType");

                        string CheckMM = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colCheckMM, "0");
                        string CheckHD = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colCheckHD, "0");

                        string MaKH = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colMaKH, "0");
                        // A row qualifies only when its AA cell is empty and its G cell does not
                        // convert to true. Each qualifying row overwrites both dates, so the last
                        // such row in the table sets the reference pair.
                        if (HTKKFormater.isNullString(CheckNgayXuat))
                        {
                            if (!ConvertHelpers.ConvertToBool(NgayMuaHoaDon))
                            {
                                // Both texts are parsed with the fixed day/month/year pattern, the
                                // same one the second pass uses.
                                NgayNhap = ConvertHelpers.ConvertToDateTime(NgayNhap_, "dd/MM/yyyy");
                                NgayXuat = ConvertHelpers.ConvertToDateTime(NgayXuat_, "dd/MM/yyyy");
                            }
                        }
                    }
                    // Both maps are recreated once, before the first table. After the loop they
                    // hold the totals of every table.
                    if (j == 0)
                    {
                        dicTongCT20a = new Dictionary<string, double[]>();
                        dicTongCT20 = new Dictionary<string, double[]>();
                    }
                    // The first loop's row values are local to that loop, so every cell is read
                    // again here. The key and the computation below depend only on this second
                    // read, while the reference dates come from the first pass.
                    for (int i = 0; i < table.Count; i++)
                    {
                        string KeHoachTKhai = sheet.Cells[rowStart + i - 1, colNoTKKhauTru - 1].Text.Trim();
                        string CheckKyKKHT = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colCheckKhauTru, "0");

                        string NgayMuaHoaDon = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colNgayMuaHDXuat, "2");
                        string CheckNMHDX = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colCheckNgayMuaHDXuat, "0");

                        string NgayBan = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colNgayBan, "2");
                        string CheckNgayBan = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colCheckNgayBan, "2");

                        string SoTKhaiPNK = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colSoTKhaiPNK, "0");
                        string SoDong = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colSoDong, "14");
                        string CheckSoDong = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colCheckSoDong, "0");

                        string GiaTriBan = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colGiaTriBan, "2");
                        string CheckGiaTriban = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colCheckGiaTriban, "0");
                        string GiaTriBanHopLe = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colGiaTriBanHopLe, "NumberCellType");
                        string CheckGiaTriBanHopLe = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colCheckGiaTriBanHopLe, "NumberCellType");
                        string GiaTriQuaThucTeNhap = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colGiaTriGTDT, "NumberCellType");

                        string NgayNhap_ = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colNgayNhap, "14");
                        string CheckNgayNhap = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colCheckNgayNhap, "2");
                        string NgayXuat_ = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colNgayXuat, "14");
                        string CheckNgayXuat = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colCheckNgayXuat, "NumberCellType");
                        string SoNgayLuuKho = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colSoNgayLuuKho, "NumberCellType");
                        string GiaTriVon = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colGiaTriVon, "NumberCellType");
                        string GiaTriLaiLo = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colGiaTriLaiLo, "NumberCellType");
                        string GiaTriGToPheDuyet = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colGiaTriGToPheDuyet, "NumberCellType");
                        string GiaTriKBiet = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colGiaTriKBiet, "NumberCellType");
                        string GiaTriCTHHMM = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colGiaTriCTHHMM, "NumberCellType");

                        string CheckMM = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colCheckMM, "0");
                        string CheckHD = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colCheckHD, "0");

                        string MaKH = GeneralFunctions.GetValueCustom(sheet, rowStart + i, colMaKH, "0");

                        // The raw texts are joined, not the parsed dates. For example, column E
                        // "3" and two day/month/year dates become "3" followed by two eight-digit
                        // runs, a 17-character key. Rows with the same E text and the same two
                        // date texts share one key, even if they are in different tables.
                        string key = KeHoachTKhai + NgayNhap_.Replace("/", "") + NgayXuat_.Replace("/", "");
                        // This is the complement of the first pass's condition on AA. Rows with an
                        // empty AA cell never add to the totals, whatever their other columns
                        // hold.
                        if (!HTKKFormater.isNullString(CheckNgayXuat))
                        {
                            // The row's own entry and exit dates and its column AB count are
                            // passed together with the table's reference dates. The
                            // giaTriLoiMucDich output is received but not stored in the entry.
                            var re = getValueCot20a(ConvertHelpers.ConvertToDateTime(NgayNhap_, "dd/MM/yyyy"), ConvertHelpers.ConvertToDateTime(NgayXuat_, "dd/MM/yyyy"), NgayNhap, NgayXuat, ConvertHelpers.ConvertToDouble(SoNgayLuuKho), MaKH, out double giaTriLoiMucDich);
                            // Column E text is converted to a number here, even though its raw
                            // text is also part of the key.
                            var item = new double[] { ConvertHelpers.ConvertToDouble(KeHoachTKhai), ConvertHelpers.ConvertToDouble(CheckNgayXuat), re, 0 };
                            // How a repeated key is merged with the existing array is decided by
                            // AddOrUpdateDicArr.
                            AddOrUpdateDicArr(dicTongCT20a, key, item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged under this method's name and rethrown, so the caller still
                // sees the failure. Entries already added to dicTongCT20a stay in it.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
