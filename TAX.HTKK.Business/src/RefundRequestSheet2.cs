/*
 * Drives one worksheet of a refund request form in a FarPoint Spread control. AutoBindData_0 fills
 * and formats the sheet from period, header and declaration data. CellChange_0, CellEditchange_0
 * and ButtonClick_0 react to edits and checkbox clicks. Validate_0 marks failing cells pink and
 * colours the sheet tab, and ExportXML_0 writes the managing tax office into outgoing XML. The
 * sheet methods all work on Sheets[0] and on ToKhaiInfo.SheetInfos[0], whose static cells and
 * tables carry 1-based row and column indices, so nearly every cell access subtracts 1. Two XML
 * files on disk feed the sheet: a refund-reason catalogue read by GetDM and a per-taxpayer project
 * list read by getTTDuAnDT.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Globalization;
using System.Text.RegularExpressions;
using System.IO;

using FarPoint.Win;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Keeps no form data of its own beyond the cell-address fields and two combo box cell types.
    /// Every public method receives the spread control and the declaration objects as arguments.
    /// </summary>
    public class RefundRequestSheet2
    {
        #region Khai báo biến
        /// <summary>
        /// Cell addresses in the form column letters, underscore, 1-based row.
        /// GeneralFunctions.ArrayCellId turns each one into an int array whose element 0 the code
        /// uses as the column and element 1 as the row.
        /// </summary>
        string cellId_SoDeNghiHoan = "H_6";
        string cellId_HTTruocKTSau = "S_8";
        string cellId_KTTruocHTSau = "S_10";
        string cellId_LoaiHT = "L_12";
        string cellId_CQTCuc = "L_14";
        /// <summary>
        /// Same address as cellId_CQTCuc, so CellId_CQTCuc and CellId_CQTChiCuc return the same
        /// cell. Validate_0 checks it through CellId_CQTChiCuc.
        /// </summary>
        string cellId_CQTChiCuc = "L_14";
        string cellId_LyDoHT = "J_23";
        /// <summary>
        /// BD12 holds the code of the refund type chosen in L12. CellChange_0 and CellEditchange_0
        /// write it, AutoBindData_0 reads it to load the reason combo, and Validate_0 compares it
        /// with 0002 and 0039.
        /// </summary>
        string cellId_MaLoaiHT = "BD_12";

        string cellId_KeKhai_Thang = "E_17";
        string cellId_KeKhai_Quy = "K_17";
        /// <summary>
        /// G_19 and G_21 are the cells that AutoBindData_0 fills as row indexes 18 and 20 in column
        /// G. This shows that ArrayCellId yields 0-based indices from the 1-based row in the
        /// address.
        /// </summary>
        string cellId_KeKhai_Tu = "G_19";
        string cellId_KeKhai_Tu_Nam = "J_19";
        string cellId_KeKhai_Den = "G_21";
        string cellId_KeKhai_Den_Nam = "J_21";
        //
        string cellId_SoTienDeNghiHoan = "AA_70";

        string cellId_TongTienNSNN_BangChu = "L_84";
        string cellId_TongTienHoanTra_BangChu = "Z_86";

        string cellId_TenChuDADT = "J_61";
        string cellId_MSTDADT = "J_63";
        string cellId_TenDADT = "J_57";
        string cellId_DiaChiDADT = "J_59";
        string cellId_SoDADT = "J_67";
        string cellId_NgayDADT = "J_69";
        string cellId_CoQuanBHDADT = "J_71";

        int idxRowNgayKy = 73;

        /// <summary>
        /// These are resolved once, when the object is built, unlike the CellId_ properties, which
        /// re-parse their address on every read. AutoBindData_0 gives J53 and AA53 a wrapping text
        /// type and fills all four cells from the project record.
        /// </summary>
        int[] cellCQTCapCuc = GeneralFunctions.ArrayCellId("J_53");
        int[] cellCQTMaCapCuc = GeneralFunctions.ArrayCellId("AX_53");
        int[] cellCQTChiCuc = GeneralFunctions.ArrayCellId("AA_53");
        int[] cellCQTMaChiCuc = GeneralFunctions.ArrayCellId("AY_53");

        /// <summary>
        /// Refund-type codes compared with PeriodInfo.TieuMucHachToanVal in AutoBindData_0. When it
        /// equals either one, the payment-method cells keep the lock and colour the template gave
        /// them. Validate_0 tests the same two values as literals.
        /// </summary>
        string maHoanXuatKhau = "0002";
        string maHoanDuAnDT = "0039";

        /// <summary>
        /// initComboboxQuy and initComboboxThang replace these with new instances and fill their
        /// item lists.
        /// </summary>
        ComboBoxCellType comboQuy = new ComboBoxCellType();
        ComboBoxCellType comboThang = new ComboBoxCellType();
        #endregion

        #region Các hàm tiện ích
        /// <summary>
        /// Each property parses its address again on every read and returns a new array. Callers
        /// index [1] for the row and [0] for the column.
        /// </summary>
        private int[] CellId_SoDeNghiHoan
        {
            get { return GeneralFunctions.ArrayCellId(cellId_SoDeNghiHoan); }
        }
        private int[] CellId_HTTruocKTSau
        {
            get { return GeneralFunctions.ArrayCellId(cellId_HTTruocKTSau); }
        }
        private int[] CellId_KTTruocHTSau
        {
            get { return GeneralFunctions.ArrayCellId(cellId_KTTruocHTSau); }
        }
        private int[] CellId_LoaiHT
        {
            get { return GeneralFunctions.ArrayCellId(cellId_LoaiHT); }
        }
        private int[] CellId_CQTCuc
        {
            get { return GeneralFunctions.ArrayCellId(cellId_CQTCuc); }
        }
        private int[] CellId_CQTChiCuc
        {
            get { return GeneralFunctions.ArrayCellId(cellId_CQTChiCuc); }
        }
        private int[] CellId_LyDoHT
        {
            get { return GeneralFunctions.ArrayCellId(cellId_LyDoHT); }
        }
        private int[] CellId_MaLoaiHT
        {
            get { return GeneralFunctions.ArrayCellId(cellId_MaLoaiHT); }
        }
        private int[] CellId_KeKhai_Thang
        {
            get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Thang); }
        }
        private int[] CellId_KeKhai_Quy
        {
            get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Quy); }
        }
        private int[] CellId_KeKhai_Tu
        {
            get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Tu); }
        }
        private int[] CellId_KeKhai_Tu_Nam
        {
            get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Tu_Nam); }
        }
        private int[] CellId_KeKhai_Den
        {
            get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Den); }
        }
        private int[] CellId_KeKhai_Den_Nam
        {
            get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Den_Nam); }
        }
        private int[] CellId_SoTienDeNghiHoan
        {
            get { return GeneralFunctions.ArrayCellId(cellId_SoTienDeNghiHoan); }
        }
        private int[] CellId_TongTienNSNN_BangChu
        {
            get { return GeneralFunctions.ArrayCellId(cellId_TongTienNSNN_BangChu); }
        }
        private int[] CellId_TongTienHoanTra_BangChu
        {
            get { return GeneralFunctions.ArrayCellId(cellId_TongTienHoanTra_BangChu); }
        }
        private int[] CellId_TenChuDADT
        {
            get { return GeneralFunctions.ArrayCellId(cellId_TenChuDADT); }
        }
        private int[] CellId_MSTDADT
        {
            get { return GeneralFunctions.ArrayCellId(cellId_MSTDADT); }
        }
        private int[] CellId_TenDADT
        {
            get { return GeneralFunctions.ArrayCellId(cellId_TenDADT); }
        }
        private int[] CellId_DiaChiDADT
        {
            get { return GeneralFunctions.ArrayCellId(cellId_DiaChiDADT); }
        }
        private int[] CellId_SoDADT
        {
            get { return GeneralFunctions.ArrayCellId(cellId_SoDADT); }
        }
        private int[] CellId_NgayDADT
        {
            get { return GeneralFunctions.ArrayCellId(cellId_NgayDADT); }
        }
        private int[] CellId_CoQuanBHDADT
        {
            get { return GeneralFunctions.ArrayCellId(cellId_CoQuanBHDADT); }
        }
        #endregion

        #region AutoBind
        /// <summary>
        /// Prepares the sheet after loading, in two guarded stages. The first stage writes the
        /// period bounds and the hidden period helper cells and may unlock the payment-method
        /// cells. Any failure there is only logged, so the second stage still runs. The second
        /// stage binds the refund type and reason, the locality, the tax office, the 01_DNHT_II
        /// date masks and the investment-project block. A failure there is logged and rethrown.
        /// TTinChung supplies the department-level office name.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread,
                                   HTKKCMCToKhaiInfo ToKhaiInfo,
                                   HTKKCMCTTinChungInfo TTinChung,
                                   HTKKPeriodInfo PeriodInfo,
                                   HTKKHeaderInfo HeaderInfo,
                                   Dictionary<string, int> DicSheet)
        {
            // Only the first sheet is written, whichever sheet is active.
            SheetView sheet = winFpSpread.Sheets[0];
            // KieuKyHoanThue picks how the two ends of the period are stored in row index 84. A
            // value of 1 gives month and month, 2 gives quarter and quarter, 3 gives a month start
            // and a quarter end, and 4 gives a quarter start and a month end. Any other value
            // writes nothing to that row.
            string period = PeriodInfo.KieuKyHoanThue;
            try
            {
                // Row indexes 18 and 20 in column G are the G_19 and G_21 cells named by
                // cellId_KeKhai_Tu and cellId_KeKhai_Den.
                sheet.Cells[18, HTKKFile.ColumnLettersToIndex("G") - 1].Text = PeriodInfo.TuThang;
                sheet.Cells[20, HTKKFile.ColumnLettersToIndex("G") - 1].Text = PeriodInfo.DenThang;
                if (period == "1" || period == "3")
                {
                    // AY to BC describe the start of the period: the kind letter, the first day,
                    // the last day, and the MM/yyyy text twice. For a TuThang of 04/yyyy, AZ gets
                    // 01/04/yyyy and BA gets 30/04/yyyy.
                    sheet.Cells[84, HTKKFile.ColumnLettersToIndex("AY") - 1].Text = "M";
                    sheet.Cells[84, HTKKFile.ColumnLettersToIndex("AZ") - 1].Text = "01/" + PeriodInfo.TuThang;
                    DateTime tuThang = ConvertHelpers.ConvertToDateTime("01/" + PeriodInfo.TuThang, "dd/MM/yyyy");
                    // Adding one month to the first day and stepping back one day gives the
                    // month's last day, whether the month has 28, 29, 30 or 31 days.
                    tuThang = tuThang.AddMonths(1);
                    tuThang = tuThang.AddDays(-1);
                    sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BA") - 1].Text = ConvertHelpers.ConvertDateTimeToStr(tuThang, "dd/MM/yyyy");
                    sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BB") - 1].Text = PeriodInfo.TuThang;
                    sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BC") - 1].Text = PeriodInfo.TuThang;
                }
                if (period == "4" || period == "1")
                {
                    // BD to BH mirror AY to BC for the end of the period, using DenThang.
                    sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BD") - 1].Text = "M";
                    sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BE") - 1].Text = "01/" + PeriodInfo.DenThang;
                    DateTime denThang = ConvertHelpers.ConvertToDateTime("01/" + PeriodInfo.DenThang, "dd/MM/yyyy");
                    denThang = denThang.AddMonths(1);
                    denThang = denThang.AddDays(-1);
                    sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BF") - 1].Text = ConvertHelpers.ConvertDateTimeToStr(denThang, "dd/MM/yyyy");
                    sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BG") - 1].Text = PeriodInfo.DenThang;
                    sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BH") - 1].Text = PeriodInfo.DenThang;
                }
                // The quarterly branches never overwrite what a monthly branch wrote, because each
                // of the values 1 to 4 sends each end of the period to exactly one kind.
                if (period == "4" || period == "2")
                {
                    sheet.Cells[84, HTKKFile.ColumnLettersToIndex("AY") - 1].Text = "Q";
                    // TuThang is split on '/', and both parts are converted to int with a fallback
                    // of 0. They are passed, together with the constants 1 and 1, to GetNgayDauQuy
                    // and GetNgayCuoiQuy. A TuThang without a '/' makes Split return one part, so
                    // index 1 throws and the first stage ends in its catch.
                    DateTime tuNgay = GeneralFunctions.GetNgayDauQuy(ConvertHelpers.ConvertToInt(PeriodInfo.TuThang.Split('/')[0], 0), ConvertHelpers.ConvertToInt(PeriodInfo.TuThang.Split('/')[1], 0), 1, 1);
                    sheet.Cells[84, HTKKFile.ColumnLettersToIndex("AZ") - 1].Text = ConvertHelpers.ConvertDateTimeToStr(tuNgay, "dd/MM/yyyy");
                    DateTime tuDenNgay = GeneralFunctions.GetNgayCuoiQuy(ConvertHelpers.ConvertToInt(PeriodInfo.TuThang.Split('/')[0], 0), ConvertHelpers.ConvertToInt(PeriodInfo.TuThang.Split('/')[1], 0), 1, 1);
                    sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BA") - 1].Text = ConvertHelpers.ConvertDateTimeToStr(tuDenNgay, "dd/MM/yyyy");
                    // BB and BC take the month and year of the two computed dates, padded to two
                    // and four digits.
                    sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BB") - 1].Text = tuNgay.Month.ToString().PadLeft(2, '0') + "/" + tuNgay.Year.ToString().PadLeft(4, '0');
                    sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BC") - 1].Text = tuDenNgay.Month.ToString().PadLeft(2, '0') + "/" + tuDenNgay.Year.ToString().PadLeft(4, '0');
                }
                if (period == "3" || period == "2")
                {
                    sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BD") - 1].Text = "Q";
                    DateTime denNgay = GeneralFunctions.GetNgayDauQuy(ConvertHelpers.ConvertToInt(PeriodInfo.DenThang.Split('/')[0], 0), ConvertHelpers.ConvertToInt(PeriodInfo.DenThang.Split('/')[1], 0), 1, 1);
                    sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BE") - 1].Text = ConvertHelpers.ConvertDateTimeToStr(denNgay, "dd/MM/yyyy");
                    DateTime denDenNgay = GeneralFunctions.GetNgayCuoiQuy(ConvertHelpers.ConvertToInt(PeriodInfo.DenThang.Split('/')[0], 0), ConvertHelpers.ConvertToInt(PeriodInfo.DenThang.Split('/')[1], 0), 1, 1);
                    sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BF") - 1].Text = ConvertHelpers.ConvertDateTimeToStr(denDenNgay, "dd/MM/yyyy");
                    sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BG") - 1].Text = denNgay.Month.ToString().PadLeft(2, '0') + "/" + denNgay.Year.ToString().PadLeft(4, '0');
                    sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BH") - 1].Text = denDenNgay.Month.ToString().PadLeft(2, '0') + "/" + denDenNgay.Year.ToString().PadLeft(4, '0');
                }

                // The payment-method cells are found by their XML path among the sheet's static
                // cells. List.Find returns null when a path is absent, and the dereference inside
                // the if below then throws into the catch.
                HTKKCMCCellInfo staticHinhThuc_ChuyenKhoan = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/chuyenKhoan"));
                HTKKCMCCellInfo staticHinhThuc_TienMat = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/tienMat"));
                HTKKCMCCellInfo staticNguoiNhanTien = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/nguoiNhanTien"));
                HTKKCMCCellInfo staticCmtHoChieu = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/cmt-HoChieu"));
                HTKKCMCCellInfo staticNgayCap = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/ngayCap"));
                HTKKCMCCellInfo staticTinhTP_Ten = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/tinh-ThanhPho_ten"));
                HTKKCMCCellInfo staticTinhTP_Ma = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/tinh-ThanhPho_ma"));
                HTKKCMCCellInfo staticNguoiTiep = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/noiNhanTien"));

                // For refund types other than the codes in maHoanXuatKhau and maHoanDuAnDT, the
                // two method checkboxes and the cash-payment fields are unlocked and painted white
                // so the user can fill them. ButtonClick_0 later switches locks between the cash
                // and bank groups.
                if (!PeriodInfo.TieuMucHachToanVal.Equals((maHoanXuatKhau)) && !PeriodInfo.TieuMucHachToanVal.Equals((maHoanDuAnDT)))
                {
                    sheet.Cells[staticHinhThuc_TienMat.CellTemplate.RowIndex - 1, staticHinhThuc_TienMat.CellTemplate.ColIndex - 1].Locked = false;
                    sheet.Cells[staticHinhThuc_ChuyenKhoan.CellTemplate.RowIndex - 1, staticHinhThuc_ChuyenKhoan.CellTemplate.ColIndex - 1].Locked = false;
                    sheet.Cells[staticHinhThuc_TienMat.CellTemplate.RowIndex - 1, staticHinhThuc_TienMat.CellTemplate.ColIndex - 1].BackColor = Color.White;
                    sheet.Cells[staticHinhThuc_ChuyenKhoan.CellTemplate.RowIndex - 1, staticHinhThuc_ChuyenKhoan.CellTemplate.ColIndex - 1].BackColor = Color.White;
                    sheet.Cells[staticNguoiNhanTien.CellTemplate.RowIndex - 1, staticNguoiNhanTien.CellTemplate.ColIndex - 1].Locked = false;
                    sheet.Cells[staticNguoiNhanTien.CellTemplate.RowIndex - 1, staticNguoiNhanTien.CellTemplate.ColIndex - 1].BackColor = Color.White;
                    sheet.Cells[staticCmtHoChieu.CellTemplate.RowIndex - 1, staticCmtHoChieu.CellTemplate.ColIndex - 1].Locked = false;
                    sheet.Cells[staticCmtHoChieu.CellTemplate.RowIndex - 1, staticCmtHoChieu.CellTemplate.ColIndex - 1].BackColor = Color.White;
                    sheet.Cells[staticNgayCap.CellTemplate.RowIndex - 1, staticNgayCap.CellTemplate.ColIndex - 1].Locked = false;
                    sheet.Cells[staticNgayCap.CellTemplate.RowIndex - 1, staticNgayCap.CellTemplate.ColIndex - 1].BackColor = Color.White;
                    sheet.Cells[staticTinhTP_Ten.CellTemplate.RowIndex - 1, staticTinhTP_Ten.CellTemplate.ColIndex - 1].Locked = false;
                    sheet.Cells[staticTinhTP_Ten.CellTemplate.RowIndex - 1, staticTinhTP_Ten.CellTemplate.ColIndex - 1].BackColor = Color.White;
                    sheet.Cells[staticNguoiTiep.CellTemplate.RowIndex - 1, staticNguoiTiep.CellTemplate.ColIndex - 1].Locked = false;
                    sheet.Cells[staticNguoiTiep.CellTemplate.RowIndex - 1, staticNguoiTiep.CellTemplate.ColIndex - 1].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                // Only logged here, so the method continues with the second stage.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            try
            {
                // Equals throws on a null NganhNgheKinhDoanh. An empty string skips the write and
                // leaves whatever L12 and BD12 already hold.
                if (!PeriodInfo.NganhNgheKinhDoanh.Equals(""))
                {
                    sheet.Cells[11, HTKKFile.ColumnLettersToIndex("L") - 1].Text = PeriodInfo.NganhNgheKinhDoanh;
                    sheet.Cells[11, HTKKFile.ColumnLettersToIndex("BD") - 1].Text = PeriodInfo.TieuMucHachToanVal;
                }
                // BD12 is read back from the sheet rather than from PeriodInfo, so a code loaded
                // with the form is used even when the branch above did not run.
                string loaiHoanThue = sheet.Cells[11, HTKKFile.ColumnLettersToIndex("BD") - 1].Text;
                if (!string.IsNullOrEmpty(loaiHoanThue))
                {
                    // GetDM returns null when the catalogue is missing or cannot be read. The ??
                    // substitutes an empty list, so the combo then has no items. The relative path
                    // is resolved against the process's current directory.
                    string[] comboDatasource = (GetDM(@"..\InterfaceIni\Catalogue_Ly_Do_Hoan_Thue.xml", loaiHoanThue) ?? new List<string>()).ToArray();
                    ComboBoxCellType comboLyDoHt = new ComboBoxCellType();
                    comboLyDoHt.Items = comboDatasource;
                    sheet.Cells[GeneralFunctions.ArrayCellId("J_23")[1], GeneralFunctions.ArrayCellId("J_23")[0]].CellType = comboLyDoHt;

                    // StaticCells[8] is taken by position, so this is the saved reason only while
                    // the static cell list keeps that order. Text is set after CellType, so the
                    // new combo shows the stored value.
                    sheet.Cells[GeneralFunctions.ArrayCellId("J_23")[1], GeneralFunctions.ArrayCellId("J_23")[0]].Text = ToKhaiInfo.SheetInfos[0].StaticCells[8].Value;
                }

                string maCoQuanThue = sheet.Cells[11, HTKKFile.ColumnLettersToIndex("L") - 1].Text;
                int firstCol = HTKKFile.ColumnLettersToIndex("J");
                int secondCol = HTKKFile.ColumnLettersToIndex("R");
                int colRowIndex = HTKKFile.ColumnLettersToIndex("AX");
                int colRowIndexLetter = HTKKFile.ColumnLettersToIndex("AY");
                int cloRow = HTKKFile.ColumnLettersToIndex("AZ");
                // Row index 51 is sheet row 52. J52 receives the province name, AX52 its code,
                // AZ52 the commune name and AY52 the commune code.
                Cell firstCell = sheet.Cells[51, firstCol - 1];
                Cell colRowIndexCell = sheet.Cells[51, colRowIndex - 1];
                Cell rCellVal = sheet.Cells[51, cloRow - 1];
                Cell colRowIndexLetterCell = sheet.Cells[51, colRowIndexLetter - 1];
                Cell rowLetterCell = sheet.Cells[52, cloRow - 1];

                firstCell.Text = PeriodInfo.TenTinh;
                colRowIndexCell.Text = PeriodInfo.MaTinh;
                rCellVal.Value = PeriodInfo.TenXa;
                colRowIndexLetterCell.Value = PeriodInfo.MaXa;


                #region SHEET 01_DNHT_II
                // Find returns null if no table has this name. Reading Location then throws into
                // the catch, which rethrows.
                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[0].Tables.Find(tbl => { return tbl.TableName == "01_DNHT_II"; });
                // The template start row is 1-based, so the loop addresses row - 1. A table with N
                // rows covers rows start through start + N - 1.
                int start_Table = table.Location.DataLocationTemplateRowStart;
                int end_Table = start_Table + table.RowsValues.Count - 1;

                int col_Date = HTKKFile.ColumnLettersToIndex("AM");

                for (int row = start_Table; row <= end_Table; row++)
                {
                    int col_TkDncNo = HTKKFile.ColumnLettersToIndex("AH");
                    int col_LoaiThoiGian = HTKKFile.ColumnLettersToIndex("BA");
                    string valLoaiThoiGian = sheet.Cells[row - 1, col_LoaiThoiGian - 1].Text;

                    // AM holds the period the row refers to. The Q and the slashes are dropped
                    // before the mask is applied, and the mask supplies the separators again. A
                    // stored Q3/yyyy becomes 3yyyy and is shown as 3/yyyy under the 0/0000 mask.
                    string value = sheet.Cells[row - 1, col_Date - 1].Text;
                    if (!String.IsNullOrEmpty(value))
                    {
                        sheet.Cells[row - 1, col_Date - 1].Text = value.Replace("Q", "").Replace("/", "");
                    }

                    MaskCellType maskThangNam = new MaskCellType();
                    maskThangNam.MaskChar = '.';
                    // BA holds the period kind of the row. Y, Q, M and D map to masks of 4, 6, 7
                    // and 10 characters. Any other value leaves the mask unset. CellChange_0
                    // repeats the same mapping when AH changes.
                    switch (valLoaiThoiGian)
                    {
                        case "Y":
                            maskThangNam.Mask = "0000";
                            break;
                        case "Q":
                            maskThangNam.Mask = "0/0000";
                            break;
                        case "M":
                            maskThangNam.Mask = "00/0000";
                            break;
                        case "D":
                            maskThangNam.Mask = "00/00/0000";
                            break;

                    }
                    // ResetCellType clears the previous type before the new mask is assigned. Each
                    // row gets its own MaskCellType instance.
                    sheet.Cells[row - 1, col_Date - 1].ResetCellType();
                    sheet.Cells[row - 1, col_Date - 1].CellType = maskThangNam;
                }
                #endregion

                #region Bind dữ liệu cơ quan thuế

                int[] arrCell_CqtCap = GeneralFunctions.ArrayCellId("L_14");
                int[] arrCell_CqtMaCap = GeneralFunctions.ArrayCellId("AG_14");
                int[] arrCell_CqtMaCqt = GeneralFunctions.ArrayCellId("BD_14");
                int[] arrCell_CqtMa = GeneralFunctions.ArrayCellId("BD_12");
                sheet.Cells[arrCell_CqtCap[1], arrCell_CqtCap[0]].Locked = true;

                string maCQT = sheet.Cells[arrCell_CqtMa[1], arrCell_CqtMa[0]].Text.Trim();
                // L14 is locked above and filled from PeriodInfo, with the code going to BD14.
                // ExportXML_0 writes the same two PeriodInfo values into the XML.
                sheet.Cells[arrCell_CqtCap[1], arrCell_CqtCap[0]].Text = PeriodInfo.tenCQTQuanLy;
                sheet.Cells[arrCell_CqtMaCqt[1], arrCell_CqtMaCqt[0]].Text = PeriodInfo.maCQTQuanLy;

                string cqtCapCuc = TTinChung.tenCQTCapCuc;
                string cqtChiCuc = PeriodInfo.tenCQTQuanLy;
                // A name with a hyphen at index 4 loses its prefix. For xxxx- name the hyphen sits
                // at index 4, and Substring(6) followed by Trim leaves name. Names of any other
                // shape are used as they are. A null tenCQTCapCuc throws here.
                if (cqtCapCuc.IndexOf("-") == 4)
                {
                    cqtCapCuc = cqtCapCuc.Substring(6).Trim();
                }

                Row rowView = sheet.Rows[arrCell_CqtCap[1]];
                float heightBase = rowView.GetPreferredHeight();
                string lengthName = cqtCapCuc;
                if (cqtCapCuc.Length < cqtChiCuc.Length)
                {
                    lengthName = cqtChiCuc;
                }

                // The longer of the two office names decides the height of row 14. Above 30
                // characters, the ratio of the preferred height to the current height, times 5, is
                // added to the preferred height. A preferred 40 against a current 20 adds 10,
                // giving 50. With shorter names the row height stays unchanged.
                if (lengthName.Length > 30)
                {
                    //Kich thuoc lon hon 1 dong.
                    float tmpVal = (heightBase / rowView.Height);
                    heightBase += tmpVal * 5;
                    rowView.Height = heightBase;
                }


                #endregion

                #region Bind dữ liệu dự án đầu tư

                // Without a project code, row indexes 49 to 70 are hidden. With a code, they are
                // shown except row index 52, which keeps its template visibility; that row holds
                // the J_53, AA_53, AX_53 and AY_53 cells. Equals throws on a null MaHSDuAnDT.
                if (PeriodInfo.MaHSDuAnDT.Equals(""))
                {
                    for (int i = 49; i < 71; i++)
                        sheet.SetRowVisible(i, false);
                }
                else
                {
                    int[] arrCellMaDuAnDT = GeneralFunctions.ArrayCellId("J_51");
                    sheet.Cells[arrCellMaDuAnDT[1], arrCellMaDuAnDT[0]].Text = PeriodInfo.MaHSDuAnDT;

                    //visible dong 49 - 70 tru dong 52
                    for (int i = 49; i < 71; i++)
                        if (i != 52)
                        {
                            sheet.SetRowVisible(i, true);
                        }
                }

                // One wrapping, multi-line text type is shared by J53 and AA53, so long office
                // names wrap inside their cells.
                var type = new TextCellType();
                type.WordWrap = true;
                type.Multiline = true;

                sheet.Cells[cellCQTCapCuc[1], cellCQTCapCuc[0]].CellType = type;
                sheet.Cells[cellCQTChiCuc[1], cellCQTChiCuc[0]].CellType = type;



                // getTTDuAnDT is called even when MaHSDuAnDT is empty, and it then returns the
                // first record whose second field is empty, or null. Fields are picked by position
                // from the ###-separated record. A record with 21 or fewer fields makes index 21
                // throw here, and the catch rethrows.
                string[] infos = getTTDuAnDT(PeriodInfo.MaHSDuAnDT, HeaderInfo);
                if (infos != null && infos.Length > 0)
                {
                    sheet.Cells[CellId_TenDADT[1], CellId_TenDADT[0]].Text = infos[3];
                    sheet.Cells[cellCQTCapCuc[1], cellCQTCapCuc[0]].Text = infos[15];
                    sheet.Cells[cellCQTMaCapCuc[1], cellCQTMaCapCuc[0]].Text = infos[16];
                    sheet.Cells[cellCQTChiCuc[1], cellCQTChiCuc[0]].Text = infos[17];
                    sheet.Cells[cellCQTMaChiCuc[1], cellCQTMaChiCuc[0]].Text = infos[18];
                    // The address joins fields 4, 9 and 5, in that order, with a comma and a
                    // space.
                    sheet.Cells[CellId_DiaChiDADT[1], CellId_DiaChiDADT[0]].Text = infos[4] + ", " + infos[9] + ", " + infos[5];
                    sheet.Cells[CellId_TenChuDADT[1], CellId_TenChuDADT[0]].Text = infos[11];
                    sheet.Cells[CellId_MSTDADT[1], CellId_MSTDADT[0]].Text = infos[12];
                    sheet.Cells[CellId_SoDADT[1], CellId_SoDADT[0]].Text = infos[19];
                    // Field 20 goes through HTKKFormater.FormatStringToDate before display.
                    // Validate_0 later requires this cell to parse as dd/MM/yyyy.
                    sheet.Cells[CellId_NgayDADT[1], CellId_NgayDADT[0]].Text = HTKKFormater.FormatStringToDate(infos[20]);
                    sheet.Cells[CellId_CoQuanBHDADT[1], CellId_CoQuanBHDADT[0]].Text = infos[21];
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Unlike the first stage, errors here reach the caller after logging.
                throw ex;
            }
        }
        #endregion

        #region CellChange
        /// <summary>
        /// Reacts to a committed cell change. Unlike ButtonClick_0, iRow and iCol here are
        /// 1-based, hence every "- 1". Exceptions are logged and swallowed, so an invalid edit
        /// never leaves this handler with an exception.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // iRow and iCol are compared with 1-based values, so row 12 and column L mean cell
                // L12.
                int rowIndex = (int)iRow;
                int loaiHTCellIndex = HTKKFile.ColumnLettersToIndex("L");
                int ltQCellIndex = HTKKFile.ColumnLettersToIndex("J");
                int lteCellIndex = HTKKFile.ColumnLettersToIndex("R");
                int maltC8ncCellIndex = HTKKFile.ColumnLettersToIndex("BD");
                int maltNCCellIndex = HTKKFile.ColumnLettersToIndex("BH");
                int Col_TkDncNo = HTKKFile.ColumnLettersToIndex("AH");
                int Col_NgayCapTDNSNN = HTKKFile.ColumnLettersToIndex("AM");
                int Col_NgayHetThoiHan = HTKKFile.ColumnLettersToIndex("AA");
                int Col_CheckLyDop = HTKKFile.ColumnLettersToIndex("AX");
                int Col_LoaiThoiGian = HTKKFile.ColumnLettersToIndex("BA");
                int index = winFpSpread.ActiveSheetIndex;
                SheetView sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[0];
                int col_MaCQT = HTKKFile.ColumnLettersToIndex("Q");
                int col_CheckLyDop = HTKKFile.ColumnLettersToIndex("AX");
                int tableIndex = GeneralFunctions.DetectIndexOfTable(info, (int)iRow);
                string valTestCheck = sheetView.Cells[(int)iRow - 1, col_CheckLyDop - 1].Text.Trim();

                #region Ap dung doi voi to khai 271
                // Only the first matching branch of this if-else chain runs. Choosing a refund
                // type in L12 stores into BD12 the key of the dictionary entry whose value equals
                // the shown text. Text that is not found leaves BD12 as it was.
                if (iCol == loaiHTCellIndex && iRow == 12)
                {
                    foreach (KeyValuePair<string, string> item in HTKKWinDictionaryDiaDanh.LoaiHoanThue)
                    {
                        if (sheetView.Cells[rowIndex - 1, loaiHTCellIndex - 1].Text == item.Value)
                        {
                            sheetView.Cells[rowIndex - 1, maltC8ncCellIndex - 1].Text = item.Key;
                            break;
                        }
                    }
                }
                else if (iCol == ltQCellIndex && iRow == 23)
                {
                    // A reason chosen in J23 is mapped the same way through LyDoHoanThue, and its
                    // key goes to BH23.
                    foreach (KeyValuePair<string, string> item in HTKKWinDictionaryDiaDanh.LyDoHoanThue)
                    {
                        if (sheetView.Cells[rowIndex - 1, ltQCellIndex - 1].Text == item.Value)
                        {
                            sheetView.Cells[rowIndex - 1, maltNCCellIndex - 1].Text = item.Key;
                            break;
                        }
                    }
                    // Runs after every J23 change, whether or not a key was found.
                    GeneralFunctions.SetRowHeight(sheetView, 87);
                }
                else if (iCol == Col_TkDncNo)
                {
                    // A change in column AH, in any row, clears AM and gives it a new mask built
                    // from the row's BA kind, using the mapping from AutoBindData_0. Text typed
                    // under the old mask does not survive under the new one.
                    string valLoaiThoiGian = sheetView.Cells[rowIndex - 1, Col_LoaiThoiGian - 1].Text;
                    MaskCellType maskThangNam = new MaskCellType();
                    maskThangNam.MaskChar = '.';
                    switch (valLoaiThoiGian)
                    {
                        case "Y":
                            maskThangNam.Mask = "0000";
                            break;
                        case "Q":
                            maskThangNam.Mask = "0/0000";
                            break;
                        case "M":
                            maskThangNam.Mask = "00/0000";
                            break;
                        case "D":
                            maskThangNam.Mask = "00/00/0000";
                            break;

                    }
                    sheetView.Cells[(int)iRow - 1, Col_NgayCapTDNSNN - 1].Text = "";
                    sheetView.Cells[(int)iRow - 1, Col_NgayCapTDNSNN - 1].ResetCellType();
                    sheetView.Cells[(int)iRow - 1, Col_NgayCapTDNSNN - 1].CellType = maskThangNam;
                }
                else if (iCol == Col_NgayCapTDNSNN)
                {
                    // Column AM is checked by the row's period kind. The text is completed to a
                    // full dd/MM/yyyy date, and ConvertToDateTime signals failure with
                    // DateTime.MinValue. On failure the handler returns without writing BC to BF.
                    // An unknown kind clears AM and shows message 0456 instead.
                    string valLoaiThoiGian = sheetView.Cells[rowIndex - 1, Col_LoaiThoiGian - 1].Text;
                    string valTuThang = sheetView.Cells[(int)iRow - 1, Col_NgayCapTDNSNN - 1].Text;
                    // The message dialog is built on every AM change but shown only for an unknown
                    // kind.
                    frmMessage frm = new frmMessage("0456", "3", "", "Thông báo");
                    switch (valLoaiThoiGian)
                    {
                        case "M": //MonthFormat
                            if (ConvertHelpers.ConvertToDateTime("01/" + valTuThang, "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                return;
                            }
                            break;
                        case "D": //DateTimeFromat
                            if (ConvertHelpers.ConvertToDateTime(valTuThang, "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                return;
                            }
                            break;
                        case "Y": //YearFromat
                            if (ConvertHelpers.ConvertToDateTime("01/01/" + valTuThang, "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                return;
                            }
                            break;
                        case "Q": //QuarterFormat
                            // For quarter q, the first month is q * 3 - 2, padded to two digits.
                            // So 3/yyyy or Q3/yyyy gives 07 and the tested date 01/07/yyyy. Text
                            // without a '/' makes index 1 throw, and the catch logs it.
                            if (ConvertHelpers.ConvertToDateTime("01/" + (ConvertHelpers.ConvertToInt(valTuThang.Split('/')[0].Replace("Q", ""), 0) * 3 - 2).ToString().PadLeft(2, '0') + "/" + valTuThang.Split('/')[1], "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                return;
                            }
                            break;
                        default:
                            sheetView.Cells[(int)iRow - 1, Col_NgayCapTDNSNN - 1].Text = "";
                            frm.ShowDialog();
                            return;
                    }

                    // Once the text is known to parse, BC and BD receive the first and last day of
                    // the period, and BE and BF its first and last month.
                    switch (valLoaiThoiGian)
                    {
                        case "M": //MonthFormat
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BC") - 1].Text = DateTime.ParseExact("01/" + valTuThang, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).ToString("dd/MM/yyyy");
                            // Month M: BD steps to the next month and back one day, so 04/yyyy
                            // gives 01/04/yyyy and 30/04/yyyy. BE and BF both repeat the typed
                            // month.
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BD") - 1].Text = DateTime.ParseExact("01/" + valTuThang, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy");
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BE") - 1].Text = valTuThang;
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BF") - 1].Text = valTuThang;
                            break;
                        case "D": //DateTimeFromat
                            // Day D: both ends are the typed date, and BE and BF hold its month as
                            // MM/yyyy.
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BC") - 1].Text = valTuThang;
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BD") - 1].Text = valTuThang;
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BE") - 1].Text = ConvertHelpers.ConvertToDateTime(valTuThang, "dd/MM/yyyy").ToString("MM/yyyy");
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BF") - 1].Text = ConvertHelpers.ConvertToDateTime(valTuThang, "dd/MM/yyyy").ToString("MM/yyyy");
                            break;
                        case "Y": //YearFromat
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BC") - 1].Text = DateTime.ParseExact("01/01/" + valTuThang, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).ToString("dd/MM/yyyy");
                            // Year Y: the period runs from 01/01 to 01/12 plus one month minus one
                            // day, which is 31/12. BE and BF get 01/yyyy and 12/yyyy.
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BD") - 1].Text = DateTime.ParseExact("01/12/" + valTuThang, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy");
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BE") - 1].Text = "01/" + valTuThang;
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BF") - 1].Text = "12/" + valTuThang;
                            break;
                        case "Q": //QuarterFormat
                            // Quarter Q: BC comes from GetNgayDauQuy with the quarter number and
                            // the year, and BD adds three months less one day to that same date.
                            // BE and BF keep the typed text. int.Parse throws on non-numeric
                            // parts, and the catch logs it.
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BC") - 1].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(valTuThang.Split('/')[0].Replace("Q", "")), int.Parse(valTuThang.Split('/')[1]), 1, 1).ToString("dd/MM/yyyy");
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BD") - 1].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(valTuThang.Split('/')[0].Replace("Q", "")), int.Parse(valTuThang.Split('/')[1]), 1, 1).AddMonths(3).AddDays(-1).ToString("dd/MM/yyyy");
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BE") - 1].Text = valTuThang;
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BF") - 1].Text = valTuThang;
                            break;
                    }
                }
                #endregion
                // These checks run after the chain above, whichever branch matched, unless the AM
                // branch returned early.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // Tables[1] is taken by position in the table list. The range test accepts iRow
                // from DataLocationTemplateRowStart - 1 up to that value plus RowsValues.Count.
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[1];
                int rowBeginTable = tableInfo.Location.DataLocationTemplateRowStart - 1;
                if (iRow >= rowBeginTable && iRow <= (tableInfo.RowsValues.Count + rowBeginTable) && iCol == HTKKFile.ColumnLettersToIndex("AU"))
                {
                    string cellVal = sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BB") - 1].Text;
                    // Within that range, a change in AU unlocks AW only when BB holds 5. Any other
                    // BB value locks AW again.
                    if (cellVal == "5")
                    {
                        sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AW") - 1].Locked = false;
                    }
                    else
                    {
                        sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AW") - 1].Locked = true;
                    }
                }
                if (iRow >= rowBeginTable && iRow <= (tableInfo.RowsValues.Count + rowBeginTable) && iCol == HTKKFile.ColumnLettersToIndex("D"))
                {
                    // A change in D fills an empty Q with the department-level office name and AX
                    // with its code, both from PeriodInfo. A Q the user already filled is left
                    // alone.
                    string valCheck = sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Text;
                    if (string.IsNullOrEmpty(valCheck))
                    {
                        sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Text = PeriodInfo.tenCQTCapCuc;
                        sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AX") - 1].Text = PeriodInfo.maCQTCapCuc;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return;
            }
        }
        #endregion

        #region CellEditchange
        /// <summary>
        /// Handles only cell L12 and ignores other cells. Errors are logged and rethrown, unlike in
        /// CellChange_0, which swallows them.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int rowIndex = (int)iRow;
                int Col_TkDncNo = HTKKFile.ColumnLettersToIndex("AH");
                int Col_NgayCapTDNSNN = HTKKFile.ColumnLettersToIndex("AM");
                int Col_NgayHetThoiHan = HTKKFile.ColumnLettersToIndex("AA");
                int Col_CheckLyDop = HTKKFile.ColumnLettersToIndex("AX");
                int index = winFpSpread.ActiveSheetIndex;
                SheetView sheetView = winFpSpread.Sheets[0];

                #region Ap dung doi voi to khai 271
                // Same value-to-key lookup as in CellChange_0. Text that is not in
                // LoaiHoanThue leaves BD12 untouched.
                if (iCol == HTKKFile.ColumnLettersToIndex("L") && ((iRow - 1) == 11))
                {
                    Dictionary<string, string> colDic = HTKKWinDictionaryDiaDanh.LoaiHoanThue;
                    string maThueNoiDung = sheetView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                    foreach (KeyValuePair<string, string> kvp in colDic)
                    {
                        if (kvp.Value == maThueNoiDung)
                        {
                            sheetView.Cells[GeneralFunctions.ArrayCellId("BD_12")[1], GeneralFunctions.ArrayCellId("BD_12")[0]].Text = kvp.Key;
                            break;
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region ButtonClick
        /// <param name="idxRow">0-based</param>
        /// <param name="idxCol">0-based</param>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Keeps the transfer checkbox (chuyenKhoan) and the cash checkbox (tienMat)
                // opposite: clicking one sets the other to the reverse of its new value. Whichever
                // box ends up ticked decides which fields are unlocked. Cash unlocks
                // nguoiNhanTien, cmt-HoChieu, ngayCap, tinh-ThanhPho_ten and noiNhanTien. Transfer
                // unlocks tenChuTaiKhoan, taiKhoanSo and taiNganHang_ten. The other group is
                // locked.
                SheetView sheet = winFpSpread.Sheets[0];
                HTKKCMCCellInfo hinhThuc_ChuyenKhoan = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/chuyenKhoan"));
                HTKKCMCCellInfo hinhThuc_TienMat = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/tienMat"));
                HTKKCMCCellInfo nguoiNhanTien = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/nguoiNhanTien"));
                HTKKCMCCellInfo cmtHoChieu = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/cmt-HoChieu"));
                HTKKCMCCellInfo ngayCap = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/ngayCap"));
                HTKKCMCCellInfo tinhTpTen = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/tinh-ThanhPho_ten"));
                HTKKCMCCellInfo tinhTpMa = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/tinh-ThanhPho_ma"));
                HTKKCMCCellInfo nguoiTiep = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/noiNhanTien"));
                HTKKCMCCellInfo tenTaiKhoan = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/tenChuTaiKhoan"));
                HTKKCMCCellInfo tkSo = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/taiKhoanSo"));
                HTKKCMCCellInfo nganHang = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/taiNganHang_ten"));

                // idxRow and idxCol are 0-based, while the template indices are 1-based, hence the
                // - 1 on the template side. Ticking transfer here produces the same cell state as
                // unticking cash in the block below.
                if (idxRow == hinhThuc_ChuyenKhoan.CellTemplate.RowIndex - 1 && idxCol == hinhThuc_ChuyenKhoan.CellTemplate.ColIndex - 1)
                {
                    // The branch is chosen by the checkbox's own value as converted by
                    // ConvertToBool.
                    bool value = ConvertHelpers.ConvertToBool(sheet.Cells[hinhThuc_ChuyenKhoan.CellTemplate.RowIndex - 1, hinhThuc_ChuyenKhoan.CellTemplate.ColIndex - 1].Value);
                    if (value == true)
                    {
                        sheet.Cells[hinhThuc_TienMat.CellTemplate.RowIndex - 1, hinhThuc_TienMat.CellTemplate.ColIndex - 1].Value = false;
                        sheet.Cells[nguoiNhanTien.CellTemplate.RowIndex - 1, nguoiNhanTien.CellTemplate.ColIndex - 1].Locked = true;
                        // All eight detail fields are emptied in every branch, so switching
                        // methods never carries old entries into the newly unlocked fields.
                        sheet.Cells[nguoiNhanTien.CellTemplate.RowIndex - 1, nguoiNhanTien.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[cmtHoChieu.CellTemplate.RowIndex - 1, cmtHoChieu.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[cmtHoChieu.CellTemplate.RowIndex - 1, cmtHoChieu.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[ngayCap.CellTemplate.RowIndex - 1, ngayCap.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[ngayCap.CellTemplate.RowIndex - 1, ngayCap.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[tinhTpTen.CellTemplate.RowIndex - 1, tinhTpTen.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[tinhTpTen.CellTemplate.RowIndex - 1, tinhTpTen.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[nguoiTiep.CellTemplate.RowIndex - 1, nguoiTiep.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[nguoiTiep.CellTemplate.RowIndex - 1, nguoiTiep.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[tenTaiKhoan.CellTemplate.RowIndex - 1, tenTaiKhoan.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[tenTaiKhoan.CellTemplate.RowIndex - 1, tenTaiKhoan.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[tkSo.CellTemplate.RowIndex - 1, tkSo.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[tkSo.CellTemplate.RowIndex - 1, tkSo.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[nganHang.CellTemplate.RowIndex - 1, nganHang.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[nganHang.CellTemplate.RowIndex - 1, nganHang.CellTemplate.ColIndex - 1].Text = "";
                    }
                    else
                    {
                        sheet.Cells[hinhThuc_TienMat.CellTemplate.RowIndex - 1, hinhThuc_TienMat.CellTemplate.ColIndex - 1].Value = true;
                        sheet.Cells[nguoiNhanTien.CellTemplate.RowIndex - 1, nguoiNhanTien.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[nguoiNhanTien.CellTemplate.RowIndex - 1, nguoiNhanTien.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[cmtHoChieu.CellTemplate.RowIndex - 1, cmtHoChieu.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[cmtHoChieu.CellTemplate.RowIndex - 1, cmtHoChieu.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[ngayCap.CellTemplate.RowIndex - 1, ngayCap.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[ngayCap.CellTemplate.RowIndex - 1, ngayCap.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[tinhTpTen.CellTemplate.RowIndex - 1, tinhTpTen.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[tinhTpTen.CellTemplate.RowIndex - 1, tinhTpTen.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[nguoiTiep.CellTemplate.RowIndex - 1, nguoiTiep.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[nguoiTiep.CellTemplate.RowIndex - 1, nguoiTiep.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[tenTaiKhoan.CellTemplate.RowIndex - 1, tenTaiKhoan.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[tenTaiKhoan.CellTemplate.RowIndex - 1, tenTaiKhoan.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[tkSo.CellTemplate.RowIndex - 1, tkSo.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[tkSo.CellTemplate.RowIndex - 1, tkSo.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[nganHang.CellTemplate.RowIndex - 1, nganHang.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[nganHang.CellTemplate.RowIndex - 1, nganHang.CellTemplate.ColIndex - 1].Text = "";
                    }
                }
                // Mirror of the block above, seen from the cash checkbox.
                if (idxRow == hinhThuc_TienMat.CellTemplate.RowIndex - 1 && idxCol == hinhThuc_TienMat.CellTemplate.ColIndex - 1)
                {
                    bool value = ConvertHelpers.ConvertToBool(sheet.Cells[hinhThuc_TienMat.CellTemplate.RowIndex - 1, hinhThuc_TienMat.CellTemplate.ColIndex - 1].Value);
                    if (value == true)
                    {
                        sheet.Cells[hinhThuc_ChuyenKhoan.CellTemplate.RowIndex - 1, hinhThuc_ChuyenKhoan.CellTemplate.ColIndex - 1].Value = false;
                        sheet.Cells[nguoiNhanTien.CellTemplate.RowIndex - 1, nguoiNhanTien.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[nguoiNhanTien.CellTemplate.RowIndex - 1, nguoiNhanTien.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[cmtHoChieu.CellTemplate.RowIndex - 1, cmtHoChieu.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[cmtHoChieu.CellTemplate.RowIndex - 1, cmtHoChieu.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[ngayCap.CellTemplate.RowIndex - 1, ngayCap.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[ngayCap.CellTemplate.RowIndex - 1, ngayCap.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[tinhTpTen.CellTemplate.RowIndex - 1, tinhTpTen.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[tinhTpTen.CellTemplate.RowIndex - 1, tinhTpTen.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[nguoiTiep.CellTemplate.RowIndex - 1, nguoiTiep.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[nguoiTiep.CellTemplate.RowIndex - 1, nguoiTiep.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[tenTaiKhoan.CellTemplate.RowIndex - 1, tenTaiKhoan.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[tenTaiKhoan.CellTemplate.RowIndex - 1, tenTaiKhoan.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[tkSo.CellTemplate.RowIndex - 1, tkSo.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[tkSo.CellTemplate.RowIndex - 1, tkSo.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[nganHang.CellTemplate.RowIndex - 1, nganHang.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[nganHang.CellTemplate.RowIndex - 1, nganHang.CellTemplate.ColIndex - 1].Text = "";
                    }
                    else
                    {
                        sheet.Cells[hinhThuc_ChuyenKhoan.CellTemplate.RowIndex - 1, hinhThuc_ChuyenKhoan.CellTemplate.ColIndex - 1].Value = true;
                        sheet.Cells[nguoiNhanTien.CellTemplate.RowIndex - 1, nguoiNhanTien.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[nguoiNhanTien.CellTemplate.RowIndex - 1, nguoiNhanTien.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[cmtHoChieu.CellTemplate.RowIndex - 1, cmtHoChieu.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[cmtHoChieu.CellTemplate.RowIndex - 1, cmtHoChieu.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[ngayCap.CellTemplate.RowIndex - 1, ngayCap.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[ngayCap.CellTemplate.RowIndex - 1, ngayCap.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[tinhTpTen.CellTemplate.RowIndex - 1, tinhTpTen.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[tinhTpTen.CellTemplate.RowIndex - 1, tinhTpTen.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[nguoiTiep.CellTemplate.RowIndex - 1, nguoiTiep.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[nguoiTiep.CellTemplate.RowIndex - 1, nguoiTiep.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[tenTaiKhoan.CellTemplate.RowIndex - 1, tenTaiKhoan.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[tenTaiKhoan.CellTemplate.RowIndex - 1, tenTaiKhoan.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[tkSo.CellTemplate.RowIndex - 1, tkSo.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[tkSo.CellTemplate.RowIndex - 1, tkSo.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[nganHang.CellTemplate.RowIndex - 1, nganHang.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[nganHang.CellTemplate.RowIndex - 1, nganHang.CellTemplate.ColIndex - 1].Text = "";
                    }
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Errors are logged and rethrown to the caller.
                throw ex;
            }
        }
        #endregion

        #region Hàm thiết lập Quý - Tháng
        /// <summary>
        /// Builds a fresh combo type holding Q1 to Q4. ItemData equals Items, so the stored data is
        /// the displayed text.
        /// </summary>
        private void initComboboxQuy()
        {
            comboQuy = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
            string[] sourceArr = new string[4];

            for (int i = 1; i <= 4; i++)
            {
                sourceArr[i - 1] = "Q" + i;
            }
            comboQuy.ItemData = sourceArr;
            comboQuy.Items = sourceArr;
        }

        /// <summary>
        /// Same as initComboboxQuy, but for months: the items are 1 to 12, without leading zeros.
        /// </summary>
        private void initComboboxThang()
        {
            comboThang = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
            string[] sourceArr = new string[12];

            for (int i = 1; i <= 12; i++)
            {
                sourceArr[i - 1] = "" + i;
            }
            comboThang.ItemData = sourceArr;
            comboThang.Items = sourceArr;
        }
        #endregion

        #region ExportXML
        /// <summary>
        /// Writes the managing office code and name from PeriodInfo into maCQTNoiNop and
        /// tenCQTNoiNop. The paths are relative to xmlNode. A node that is absent is skipped, and
        /// errors are only logged, so the export continues.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, System.Xml.XmlNode xmlNode, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                XmlNode node_maCQT = xmlNode.SelectSingleNode("HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/maCQTNoiNop");
                XmlNode node_tenCQT = xmlNode.SelectSingleNode("HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/tenCQTNoiNop");

                if (node_maCQT != null)
                {
                    node_maCQT.InnerText = PeriodInfo.maCQTQuanLy;
                }
                if (node_tenCQT != null)
                {
                    node_tenCQT.InnerText = PeriodInfo.tenCQTQuanLy;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region FinishImportXML
        /// <summary>
        /// The body is empty, so the sheet keeps what the import wrote.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {

        }
        #endregion

        #region Validate

        /// <summary>
        /// Returns true whenever Validate_0 completes, whatever it marked. The outcome of the
        /// checks shows only as pink cells and the tab colour. Errors are logged and rethrown, so
        /// false is never returned.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks the sheet in a fixed order: the investment-project fields, four required header
        /// cells, the amount column of Tables[0], then the rows of Tables[1]. Each check first
        /// removes the old mark, then paints a failing cell pink with a message looked up by a cell
        /// id such as E_18. Any failure raises globalInfo to 2, and globalInfo decides the tab
        /// colour at the end.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                // 0 nếu dữ liệu hợp lệ, đổi màu tab sheet
                // 1 nếu có điều kiện, xuất hiện đúng một lần
                // 2 nếu lỗi trên bảng, tuyệt đối phải sửa
                int globalInfo = 0;
                // TryGetValue leaves 0 when the key is missing. The dictionary is read here but
                // not written.
                levelWarning.TryGetValue(0, out globalInfo);

                // The project fields are required only when a project code exists. Otherwise the
                // else branch clears all seven marks.
                if (!PeriodInfo.MaHSDuAnDT.Equals(""))
                {
                    string maSoThue = sheet.Cells[CellId_MSTDADT[1], CellId_MSTDADT[0]].Text;
                    string tenChuDuAn = sheet.Cells[CellId_TenChuDADT[1], CellId_TenChuDADT[0]].Text;
                    string tenDoanhNghiep = sheet.Cells[CellId_TenDADT[1], CellId_TenDADT[0]].Text;
                    string diaChi = sheet.Cells[CellId_DiaChiDADT[1], CellId_DiaChiDADT[0]].Text;
                    string soDa = sheet.Cells[CellId_SoDADT[1], CellId_SoDADT[0]].Text;
                    string ngayDk = sheet.Cells[CellId_NgayDADT[1], CellId_NgayDADT[0]].Text;
                    string coQuanHQ = sheet.Cells[CellId_CoQuanBHDADT[1], CellId_CoQuanBHDADT[0]].Text;
                    string mstChuDuAn = TTinChung.mst;
                    // Each field that is blank after trimming gets message E_37. A filled field
                    // loses its mark through RemoveValidateBackGround1.
                    if (tenDoanhNghiep.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_TenDADT[1], CellId_TenDADT[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_37")), 0);
                        globalInfo = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround1(sheet, CellId_TenDADT[1], CellId_TenDADT[0]);
                    }
                    if (diaChi.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_DiaChiDADT[1], CellId_DiaChiDADT[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_37")), 0);
                        globalInfo = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround1(sheet, CellId_DiaChiDADT[1], CellId_DiaChiDADT[0]);
                    }
                    if (soDa.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_SoDADT[1], CellId_SoDADT[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_37")), 0);
                        globalInfo = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround1(sheet, CellId_SoDADT[1], CellId_SoDADT[0]);
                    }
                    if (ngayDk.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_NgayDADT[1], CellId_NgayDADT[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_37")), 0);
                        globalInfo = 2;
                    }
                    else
                    {
                        // A non-empty date that does not parse as dd/MM/yyyy is marked. Only a
                        // valid date clears the mark.
                        string dateFormat = "dd/MM/yyyy";
                        if (ConvertHelpers.ConvertToDateTime(ngayDk, dateFormat) == DateTime.MinValue)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, CellId_NgayDADT[1], CellId_NgayDADT[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_52")), 0);
                            globalInfo = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidateBackGround1(sheet, CellId_NgayDADT[1], CellId_NgayDADT[0]);
                        }

                    }
                    if (coQuanHQ.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_CoQuanBHDADT[1], CellId_CoQuanBHDADT[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_37")), 0);
                        globalInfo = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround1(sheet, CellId_CoQuanBHDADT[1], CellId_CoQuanBHDADT[0]);
                    }
                    // The project MST is checked in three steps. A blank value gets E_37, and a
                    // value failing ValidateBase.CheckMaSoThue gets E_49. When the declarant's MST
                    // is 13 or 14 characters long, its first 10 characters must equal those of the
                    // project MST, or the cell gets E_50. A declarant MST of any other length
                    // skips that comparison.
                    if (maSoThue.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_MSTDADT[1], CellId_MSTDADT[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_37")), 0);
                        globalInfo = 2;
                    }
                    else if (!ValidateBase.CheckMaSoThue(maSoThue.Trim()))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_MSTDADT[1], CellId_MSTDADT[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_49")), 0);
                        globalInfo = 2;
                    }
                    else
                    {
                        if (mstChuDuAn.Length == 13 || mstChuDuAn.Length == 14)
                        {
                            if (!mstChuDuAn.Substring(0, 10).Equals(maSoThue.Substring(0, 10)))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, CellId_MSTDADT[1], CellId_MSTDADT[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_50")), 0);
                                globalInfo = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidateBackGround1(sheet, CellId_MSTDADT[1], CellId_MSTDADT[0]);
                            }
                        }
                        else
                        {
                            HTKKFile.RemoveValidateBackGround1(sheet, CellId_MSTDADT[1], CellId_MSTDADT[0]);
                        }

                    }
                    // The owner name is required only when the project MST differs from the
                    // declarant's, compared both as typed and with hyphens removed. A project MST
                    // typed with a hyphen still counts as the declarant's own when the declarant's
                    // stored MST has none.
                    if (mstChuDuAn.Trim().Equals(maSoThue.Trim()) || mstChuDuAn.Trim().Equals(maSoThue.Trim().Replace(@"-", "")))
                    {
                    }
                    else
                    {
                        if (tenChuDuAn.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, CellId_TenChuDADT[1], CellId_TenChuDADT[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_51")), 0);
                            globalInfo = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidateBackGround1(sheet, CellId_TenChuDADT[1], CellId_TenChuDADT[0]);
                        }
                    }

                }
                else
                {
                    HTKKFile.RemoveValidateBackGround1(sheet, CellId_MSTDADT[1], CellId_MSTDADT[0]);
                    HTKKFile.RemoveValidateBackGround1(sheet, CellId_TenChuDADT[1], CellId_TenChuDADT[0]);
                    HTKKFile.RemoveValidateBackGround1(sheet, CellId_TenDADT[1], CellId_TenDADT[0]);
                    HTKKFile.RemoveValidateBackGround1(sheet, CellId_DiaChiDADT[1], CellId_DiaChiDADT[0]);
                    HTKKFile.RemoveValidateBackGround1(sheet, CellId_SoDADT[1], CellId_SoDADT[0]);
                    HTKKFile.RemoveValidateBackGround1(sheet, CellId_NgayDADT[1], CellId_NgayDADT[0]);
                    HTKKFile.RemoveValidateBackGround1(sheet, CellId_CoQuanBHDADT[1], CellId_CoQuanBHDADT[0]);
                }

                #region rangeValidate
                // H6, L12, L14 and J23 must be non-empty, and each blank one gets message E_18.
                // The mark is removed first, so a cell filled since the last run is cleared.
                string dncVal = sheet.Cells[CellId_SoDeNghiHoan[1], CellId_SoDeNghiHoan[0]].Text;
                HTKKFile.RemoveValidate(sheet, CellId_SoDeNghiHoan[1], CellId_SoDeNghiHoan[0], false);
                if (String.IsNullOrEmpty(dncVal)) //Số đề nghị hoàn trả
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, CellId_SoDeNghiHoan[1], CellId_SoDeNghiHoan[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_18")), 0);
                    globalInfo = 2;
                }

                string loaiHTVal = sheet.Cells[CellId_LoaiHT[1], CellId_LoaiHT[0]].Text;
                HTKKFile.RemoveValidate(sheet, CellId_LoaiHT[1], CellId_LoaiHT[0], false);
                if (String.IsNullOrEmpty(loaiHTVal))
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, CellId_LoaiHT[1], CellId_LoaiHT[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_18")), 0);
                    globalInfo = 2;
                }
                string cqtChiCucVal = sheet.Cells[CellId_CQTChiCuc[1], CellId_CQTChiCuc[0]].Text;
                HTKKFile.RemoveValidate(sheet, CellId_CQTChiCuc[1], CellId_CQTChiCuc[0], false);
                if (String.IsNullOrEmpty(cqtChiCucVal))
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, CellId_CQTChiCuc[1], CellId_CQTChiCuc[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_18")), 0);
                    globalInfo = 2;
                }
                string lydoHTVal = sheet.Cells[CellId_LyDoHT[1], CellId_LyDoHT[0]].Text;
                HTKKFile.RemoveValidate(sheet, CellId_LyDoHT[1], CellId_LyDoHT[0], false);
                if (String.IsNullOrEmpty(lydoHTVal))
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, CellId_LyDoHT[1], CellId_LyDoHT[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_18")), 0);
                    globalInfo = 2;
                }
                #endregion

                #region Bảng 1.2 1.6
                // Rows of Tables[0] start at the 1-based template row, hence the - 1. When BD12
                // holds 0002 or 0039, column V must reach 300000000; for other refund types V is
                // not checked. A V of 299999999 under 0002 gets E_17.
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                int rowBeginTable = tableInfo.Location.DataLocationTemplateRowStart - 1;
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    double maltC8ncVal = ConvertHelpers.ConvertToDouble(sheet.Cells[rowBeginTable + i, HTKKFile.ColumnLettersToIndex("V") - 1].Value);
                    string maLoaiHTCellVal = sheet.Cells[CellId_MaLoaiHT[1], CellId_MaLoaiHT[0]].Text;
                    HTKKFile.RemoveValidate(sheet, rowBeginTable + i, HTKKFile.ColumnLettersToIndex("V") - 1, false);
                    if ((maltC8ncVal < 300000000) && (maLoaiHTCellVal.Equals("0002") || maLoaiHTCellVal.Equals("0039")))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, rowBeginTable + i, HTKKFile.ColumnLettersToIndex("V") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_17")), 0);
                        globalInfo = 2;
                    }
                }
                #endregion

                #region Bảng 2.1: Chi tiết tờ khai hải quan đề nghị hoàn thuế, chi tiết hóa đơn GTGT đề nghị hoàn thuế, chi tiết hóa đơn, chứng từ thanh toán

                tableInfo = sheetInfo.Tables[1];
                rowBeginTable = tableInfo.Location.DataLocationTemplateRowStart - 1;
                // Rows of Tables[1] are validated one by one, again from the 1-based template row
                // minus 1.
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    string maST = sheet.Cells[rowBeginTable + i, HTKKFile.ColumnLettersToIndex("D") - 1].Text;
                    string mST = sheet.Cells[rowBeginTable + i, HTKKFile.ColumnLettersToIndex("J") - 1].Text;
                    string coqt = sheet.Cells[rowBeginTable + i, HTKKFile.ColumnLettersToIndex("Q") - 1].Text;
                    string ngayThangNamVal = sheet.Cells[rowBeginTable + i, HTKKFile.ColumnLettersToIndex("W") - 1].Text;
                    string ngayThangNam1Val = sheet.Cells[rowBeginTable + i, HTKKFile.ColumnLettersToIndex("AC") - 1].Text;
                    string Col_TkDncNo = sheet.Cells[rowBeginTable + i, HTKKFile.ColumnLettersToIndex("AH") - 1].Text;
                    string Col_NgayCapTDNSNN = sheet.Cells[rowBeginTable + i, HTKKFile.ColumnLettersToIndex("AM") - 1].Text;
                    double soTien = ConvertHelpers.ConvertToDouble(sheet.Cells[rowBeginTable + i, HTKKFile.ColumnLettersToIndex("AP") - 1].Value);
                    string kbnn = sheet.Cells[rowBeginTable + i, HTKKFile.ColumnLettersToIndex("AU") - 1].Text;

                    // All nine marks in the row are cleared first, so a row emptied since the last
                    // run ends up unmarked.
                    HTKKFile.RemoveValidate(sheet, rowBeginTable + i, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                    HTKKFile.RemoveValidate(sheet, rowBeginTable + i, HTKKFile.ColumnLettersToIndex("J") - 1, false);
                    HTKKFile.RemoveValidate(sheet, rowBeginTable + i, HTKKFile.ColumnLettersToIndex("Q") - 1, false);
                    HTKKFile.RemoveValidate(sheet, rowBeginTable + i, HTKKFile.ColumnLettersToIndex("W") - 1, false);
                    HTKKFile.RemoveValidate(sheet, rowBeginTable + i, HTKKFile.ColumnLettersToIndex("AC") - 1, false);
                    HTKKFile.RemoveValidate(sheet, rowBeginTable + i, HTKKFile.ColumnLettersToIndex("AH") - 1, false);
                    HTKKFile.RemoveValidate(sheet, rowBeginTable + i, HTKKFile.ColumnLettersToIndex("AM") - 1, false);
                    HTKKFile.RemoveValidate(sheet, rowBeginTable + i, HTKKFile.ColumnLettersToIndex("AP") - 1, false);
                    HTKKFile.RemoveValidate(sheet, rowBeginTable + i, HTKKFile.ColumnLettersToIndex("AU") - 1, false);

                    // A row counts as used when any of its nine watched cells has text or AP is
                    // non-zero. In a used row D, Q, W, AC, AH and AM are required, and D must also
                    // pass CheckMaSoThue. J, AP and AU only make a row count as used and are never
                    // required themselves.
                    if (!String.IsNullOrEmpty(maST) || !String.IsNullOrEmpty(mST) || !String.IsNullOrEmpty(coqt) || !String.IsNullOrEmpty(ngayThangNamVal) || !String.IsNullOrEmpty(ngayThangNam1Val) || !String.IsNullOrEmpty(Col_TkDncNo) || !String.IsNullOrEmpty(Col_NgayCapTDNSNN) || soTien != 0 || !String.IsNullOrEmpty(kbnn))
                    {
                        if (String.IsNullOrEmpty(maST))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, rowBeginTable + i, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_18")), 0);
                            globalInfo = 2;
                        }
                        else if (!ValidateBase.CheckMaSoThue(maST.Trim()))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, rowBeginTable + i, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_49")), 0);
                            globalInfo = 2;
                        }
                        if (String.IsNullOrEmpty(coqt))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, rowBeginTable + i, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_18")), 0);
                            globalInfo = 2;
                        }
                        if (String.IsNullOrEmpty(ngayThangNamVal))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, rowBeginTable + i, HTKKFile.ColumnLettersToIndex("W") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_18")), 0);
                            globalInfo = 2;
                        }
                        if (String.IsNullOrEmpty(ngayThangNam1Val))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, rowBeginTable + i, HTKKFile.ColumnLettersToIndex("AC") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_18")), 0);
                            globalInfo = 2;
                        }
                        if (String.IsNullOrEmpty(Col_TkDncNo))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, rowBeginTable + i, HTKKFile.ColumnLettersToIndex("AH") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_18")), 0);
                            globalInfo = 2;
                        }
                        if (String.IsNullOrEmpty(Col_NgayCapTDNSNN))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, rowBeginTable + i, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_18")), 0);
                            globalInfo = 2;
                        }

                    }

                    // This comparison sits inside the row loop, so it runs once per row and not at
                    // all when Tables[1] has no rows. valCol6 holds the tongCot7 value and valCol7
                    // the tongCot6 value. When the tongCot7 total is the larger, its cell gets
                    // E_54.
                    HTKKCMCCellInfo info_TongCot7 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/BuTruChoKhoanPNop/tongCot7"));
                    HTKKCMCCellInfo info_TongCot6 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/TTinDNHT/tongCot6"));
                    double valCol6 = ConvertHelpers.ConvertToDouble(info_TongCot7.Value);
                    double valCol7 = ConvertHelpers.ConvertToDouble(info_TongCot6.Value);
                    HTKKFile.RemoveValidateBackGround(sheet, info_TongCot7.CellTemplate.RowIndex - 1, info_TongCot7.CellTemplate.ColIndex - 1);
                    if (valCol6 > valCol7)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, info_TongCot7.CellTemplate.RowIndex - 1, info_TongCot7.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_54")), 0);
                        globalInfo = 2;
                    }

                    // The AM period text is re-parsed by kind, the same way as in
                    // CellChange_0. A value that does not fit its kind gets message E_52. The
                    // Y kind has no case here, so year values are not checked.
                    string cellVal = sheet.Cells[rowBeginTable + i, HTKKFile.ColumnLettersToIndex("AM") - 1].Text;
                    if (!string.IsNullOrEmpty(cellVal))
                    {
                        string valLoaiThoiGian = sheet.Cells[rowBeginTable + i, HTKKFile.ColumnLettersToIndex("BA") - 1].Text;
                        HTKKCMCCellInfo info_NgayKy = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayKy"));
                        // An empty AM skips this block and keeps the E_18 mark set above.
                        HTKKFile.RemoveValidate(sheet, rowBeginTable + i, HTKKFile.ColumnLettersToIndex("AM") - 1, false);
                        switch (valLoaiThoiGian)
                        {
                            case "M": //MonthFormat
                                if (ConvertHelpers.ConvertToDateTime("01/" + cellVal, "dd/MM/yyyy") == DateTime.MinValue)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, rowBeginTable + i, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_52")), 0);
                                    globalInfo = 2;
                                }
                                break;
                            case "D": //DateTimeFromat
                                if (ConvertHelpers.ConvertToDateTime(cellVal, "dd/MM/yyyy") == DateTime.MinValue)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, rowBeginTable + i, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_52")), 0);
                                    globalInfo = 2;
                                }
                                break;
                            case "Q": //QuarterFormat
                                if (ConvertHelpers.ConvertToDateTime("01/" + (ConvertHelpers.ConvertToInt(cellVal.Split('/')[0].Replace("Q", ""), 0) * 3 - 2).ToString().PadLeft(2, '0') + "/" + cellVal.Split('/')[1], "dd/MM/yyyy") == DateTime.MinValue)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, rowBeginTable + i, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_52")), 0);
                                    globalInfo = 2;
                                }
                                break;
                        }
                    }
                }
                #endregion


                // This method only ever raises globalInfo to 2. Yellow therefore appears only when
                // levelWarning[0] already held 1 and no check failed.
                if (globalInfo == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (globalInfo == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Functions
        /// <summary>
        /// Lấy dữ liệu để bind combo lý do hoàn thuế
        /// </summary>
        /// <param name="fileDmThue"></param>
        /// <param name="loaiHT"></param>
        /// <returns></returns>
        public List<string> GetDM(string fileDmThue, string loaiHT)
        {
            try
            {
                // The Value attribute of each Item element is split on ###. Field 0 is compared
                // with loaiHT, and on a match field 2 is added to the result in file order,
                // duplicates included.
                List<string> result = new List<string>();
                XmlDocument xDoc = new XmlDocument();
                // With XmlResolver set to null, the loader does not fetch external resources
                // referenced by the file.
                xDoc.XmlResolver = null;
                // A missing file gives null rather than an empty list. AutoBindData_0 replaces the
                // null with an empty list.
                if (!File.Exists(fileDmThue)) return null;
                xDoc.Load(fileDmThue);
                XmlNodeList rows = xDoc.GetElementsByTagName("Item");
                foreach (XmlNode xn in rows)
                {
                    // An Item without a Value attribute, or a matching Item with fewer than three
                    // fields, throws. The catch then returns null, dropping the items already
                    // collected.
                    var value = xn.Attributes["Value"].Value;
                    var arrValue = Regex.Split(value, "###");
                    var ma = arrValue[0];
                    var text = "";
                    if (ma == loaiHT)
                    {
                        text = arrValue[2];
                        result.Add(text);
                    }

                }
                return result;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Looks up one project record in DK_Ma_du_an_DT_100.xml, inside the folder named by
        /// headerInfo.mst under HTKKConfig.DATAFILES. The inner text of each RowData element is
        /// split on ###, field 1 is compared with maDADT, and the first match is returned whole. A
        /// missing file or no match gives null. Errors are logged and rethrown.
        /// </summary>
        private string[] getTTDuAnDT(string maDADT, HTKKHeaderInfo headerInfo)
        {
            try
            {
                string folder = HTKKConfig.DATAFILES + "\\" + headerInfo.mst;
                string path = folder + "\\DK_Ma_du_an_DT_100.xml";
                if (File.Exists(path))
                {
                    XmlDataDocument xmlDataDoc = new XmlDataDocument();
                    xmlDataDoc.XmlResolver = null;
                    // The using block closes the file as soon as it has loaded, before the rows
                    // are scanned.
                    using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                    {
                        xmlDataDoc.Load(fileStream);
                    }

                    XmlNodeList rows = xmlDataDoc.GetElementsByTagName("RowData");
                    foreach (XmlNode xn in rows)
                    {
                        var value = xn.InnerText;
                        var arrValue = Regex.Split(value, "###");
                        // RowData text without a ### separator yields one field, so index 1 throws
                        // and the error reaches the caller.
                        var ma = arrValue[1];
                        if (ma == maDADT)
                        {
                            return arrValue;
                        }

                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
    }
}
