/*
 * Runs a one-sheet FarPoint spreadsheet form. AutoBindData_0 fills and unlocks cells from the
 * period, header and TTinChung data when the form opens, and CellChange_0, CellEditchange_0 and
 * ButtonClick_0 react to later edits and clicks. isValidDuLieuTK runs Validate_0, which marks
 * failing cells pink and colours the sheet tab. Every method works on Sheets[0] and finds cells in
 * one of two ways: by fixed addresses such as "BD_12" turned into index pairs by
 * GeneralFunctions.ArrayCellId, or by the template positions of HTKKCMCCellInfo entries looked up
 * by XML path. The methods share state only through the sheet. AutoBindData_0 writes cells such as
 * BD12 and the AM date masks, which CellChange_0 and Validate_0 later read or reset. GetDM and
 * getTTDuAnDT split "###"-separated XML records to feed the J23 drop-down and the rows 50 to 71
 * section.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Control;
using System.Reflection;
using TAX.HTKK.Utilities.Entity;
using System.Globalization;
using System.Drawing;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Each public method receives the FpSpread and the form objects from its caller and reads and
    /// writes Sheets[0] directly. The fields below hold cell addresses, two refund type codes and
    /// combo box cell types.
    /// </summary>
    public class RefundRequestSheet
    {
        #region Variables

        /// <summary>
        /// Addresses are written as column letters, an underscore and a row number, as in "H_6".
        /// Validate_0 treats H6, L12, L14, T14 and J23 as required cells and reads BD12 for the
        /// type code it compares.
        /// </summary>
        private string cellId_SoDeNghiHoan = "H_6";
        private string cellId_HTTruocKTSau = "S_8";
        private string cellId_KTTruocHTSau = "S_10";
        private string cellId_LoaiHT = "L_12";
        private string cellId_CQTCuc = "L_14";
        private string cellId_CQTChiCuc = "T_14";
        private string cellId_LyDoHT = "J_23";
        private string cellId_MaLoaiHT = "BD_12";
        private string cellId_KeKhai_Thang = "E_17";
        private string cellId_KeKhai_Quy = "K_17";
        private string cellId_KeKhai_Tu = "G_19";
        private string cellId_KeKhai_Tu_Nam = "J_19";
        private string cellId_KeKhai_Den = "G_21";
        private string cellId_KeKhai_Den_Nam = "J_21";
        private string cellId_SoTienDeNghiHoan = "AA_70";

        private string cellId_TongTienNSNN_BangChu = "L_84";
        private string cellId_TongTienHoanTra_BangChu = "Z_86";

        /// <summary>
        /// These seven addresses are the cells of the rows 50 to 71 section. AutoBindData_0 fills
        /// them from the getTTDuAnDT record, and Validate_0 checks them only while
        /// PeriodInfo.MaHSDuAnDT is set.
        /// </summary>
        private string cellId_TenChuDADT = "J_61";
        private string cellId_MSTDADT = "J_63";
        private string cellId_TenDADT = "J_57";
        private string cellId_DiaChiDADT = "J_59";
        private string cellId_SoDADT = "J_67";
        private string cellId_NgayDADT = "J_69";
        private string cellId_CoQuanBHDADT = "J_71";

        /// <summary>
        /// Each property converts its address again on every read. The code always indexes the
        /// result with [1] as the row and [0] as the column and uses both directly as sheet
        /// indexes.
        /// </summary>
        private int[] CellId_SoDeNghiHoan { get { return GeneralFunctions.ArrayCellId(cellId_SoDeNghiHoan); } }
        private int[] CellId_HTTruocKTSau { get { return GeneralFunctions.ArrayCellId(cellId_HTTruocKTSau); } }
        private int[] CellId_KTTruocHTSau { get { return GeneralFunctions.ArrayCellId(cellId_KTTruocHTSau); } }
        private int[] CellId_LoaiHT { get { return GeneralFunctions.ArrayCellId(cellId_LoaiHT); } }
        private int[] CellId_CQTCuc { get { return GeneralFunctions.ArrayCellId(cellId_CQTCuc); } }
        private int[] CellId_CQTChiCuc { get { return GeneralFunctions.ArrayCellId(cellId_CQTChiCuc); } }
        private int[] CellId_LyDoHT { get { return GeneralFunctions.ArrayCellId(cellId_LyDoHT); } }
        private int[] CellId_MaLoaiHT { get { return GeneralFunctions.ArrayCellId(cellId_MaLoaiHT); } }
        private int[] CellId_KeKhai_Thang { get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Thang); } }
        private int[] CellId_KeKhai_Quy { get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Quy); } }
        private int[] CellId_KeKhai_Tu { get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Tu); } }
        private int[] CellId_KeKhai_Tu_Nam { get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Tu_Nam); } }
        private int[] CellId_KeKhai_Den { get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Den); } }
        private int[] CellId_KeKhai_Den_Nam { get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Den_Nam); } }
        private int[] CellId_SoTienDeNghiHoan { get { return GeneralFunctions.ArrayCellId(cellId_SoTienDeNghiHoan); } }

        private int[] CellId_TongTienNSNN_BangChu { get { return GeneralFunctions.ArrayCellId(cellId_TongTienNSNN_BangChu); } }
        private int[] CellId_TongTienHoanTra_BangChu { get { return GeneralFunctions.ArrayCellId(cellId_TongTienHoanTra_BangChu); } }

        private int[] CellId_TenChuDADT { get { return GeneralFunctions.ArrayCellId(cellId_TenChuDADT); } }
        private int[] CellId_MSTDADT { get { return GeneralFunctions.ArrayCellId(cellId_MSTDADT); } }
        private int[] CellId_TenDADT { get { return GeneralFunctions.ArrayCellId(cellId_TenDADT); } }
        private int[] CellId_DiaChiDADT { get { return GeneralFunctions.ArrayCellId(cellId_DiaChiDADT); } }
        private int[] CellId_SoDADT { get { return GeneralFunctions.ArrayCellId(cellId_SoDADT); } }
        private int[] CellId_NgayDADT { get { return GeneralFunctions.ArrayCellId(cellId_NgayDADT); } }
        private int[] CellId_CoQuanBHDADT { get { return GeneralFunctions.ArrayCellId(cellId_CoQuanBHDADT); } }

        private int idxRowNgayKy = 73;
        /// <summary>
        /// Unlike the properties above, these four addresses are converted once, when the instance
        /// is built. AutoBindData_0 makes J53 and AA53 wrapping multi-line text cells and fills all
        /// four cells from fields 15 to 18 of the getTTDuAnDT record.
        /// </summary>
        private int[] cellCQTCapCuc = GeneralFunctions.ArrayCellId("J_53");
        private int[] cellCQTMaCapCuc = GeneralFunctions.ArrayCellId("AX_53");
        private int[] cellCQTChiCuc = GeneralFunctions.ArrayCellId("AA_53");
        private int[] cellCQTMaChiCuc = GeneralFunctions.ArrayCellId("AY_53");

        /// <summary>
        /// Refund type codes for which the cash and transfer cells stay as the template left them.
        /// Validate_0 compares the same two codes as literals, so change both places together.
        /// </summary>
        private string maHoanXuatKhau = "0002"; // xuất khẩu
        private string maHoanDuAnDT = "0039"; // dự án đầu tư

        private ComboBoxCellType comboQuy = new ComboBoxCellType();
        private ComboBoxCellType comboThang = new ComboBoxCellType();

        #endregion

        #region AutoBindData
        /// <summary>
        /// Fills the sheet in fixed sections: the period cells in rows 19, 21 and 85, the
        /// payment-method cells, the BD12 code and J23 drop-down, the AM masks of table
        /// "01_DNHT_II", the L14/T14/BD14 office cells and their row height, and the rows 50 to 71
        /// section. The period and payment steps sit in an inner try block. A failure there is
        /// logged, the rest of that block is skipped, and the later sections still run. A failure
        /// anywhere else is logged and rethrown.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // Sheet indexes are zero-based while ColumnLettersToIndex is used as one-based, as
                // the minus one on every use shows.
                SheetView sheet = winFpSpread.Sheets[0];
                // KieuKyHoanThue picks which blocks fill the two groups of row 85: AY to BC from
                // TuThang, and BD to BH from DenThang. Traced case by case, "1" fills both groups
                // as months and "2" fills both as quarters. "3" puts a month in AY..BC and a
                // quarter in BD..BH, and "4" puts a quarter in AY..BC and a month in BD..BH. Any
                // other value leaves both groups as they were.
                string kieuKyHoanThue = PeriodInfo.KieuKyHoanThue;
                try
                {
                    // Row index 18 with column G minus one is cell G19, the address in
                    // cellId_KeKhai_Tu. Index 20 is G21, the address in cellId_KeKhai_Den. Both
                    // receive the period texts unchanged.
                    sheet.Cells[18, HTKKFile.ColumnLettersToIndex("G") - 1].Text = PeriodInfo.TuThang;//Từ tháng đầu quý
                    sheet.Cells[20, HTKKFile.ColumnLettersToIndex("G") - 1].Text = PeriodInfo.DenThang;//Đến tháng cuối quý
                    if (kieuKyHoanThue == "1" || kieuKyHoanThue == "3")//Tháng
                    {
                        //phan Q.T.C.T kế khai 
                        sheet.Cells[84, HTKKFile.ColumnLettersToIndex("AY") - 1].Text = "M";
                        // Row index 84 is sheet row 85. TuThang is parsed as "MM/yyyy" once "01/"
                        // is put in front, so AZ holds the first day. BA holds that day plus one
                        // month minus one day. For TuThang "04/YYYY" the cells read AY "M", AZ
                        // "01/04/YYYY", BA "30/04/YYYY", and BB and BC "04/YYYY".
                        sheet.Cells[84, HTKKFile.ColumnLettersToIndex("AZ") - 1].Text = "01/" + PeriodInfo.TuThang;
                        DateTime end = ConvertHelpers.ConvertToDateTime("01/" + PeriodInfo.TuThang, "dd/MM/yyyy");
                        // Adding a month and then subtracting a day covers every month length, so
                        // February of a leap year ends on the 29th.
                        end = end.AddMonths(1).AddDays(-1);
                        sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BA") - 1].Text = ConvertHelpers.ConvertDateTimeToStr(end, "dd/MM/yyyy");
                        sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BB") - 1].Text = PeriodInfo.TuThang;//Từ tháng
                        sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BC") - 1].Text = PeriodInfo.TuThang;
                    }
                    if (kieuKyHoanThue == "4" || kieuKyHoanThue == "1")//Tháng
                    {
                        //phan Q.T.C.T Kiem toan
                        sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BD") - 1].Text = "M";
                        // This is the same month computation as the block above, applied to
                        // DenThang and written to the second group, BD to BH.
                        sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BE") - 1].Text = "01/" + PeriodInfo.DenThang;
                        DateTime end = ConvertHelpers.ConvertToDateTime("01/" + PeriodInfo.DenThang, "dd/MM/yyyy");
                        end = end.AddMonths(1).AddDays(-1);
                        sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BF") - 1].Text = ConvertHelpers.ConvertDateTimeToStr(end, "dd/MM/yyyy");
                        sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BG") - 1].Text = PeriodInfo.DenThang;//Đến tháng
                        sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BH") - 1].Text = PeriodInfo.DenThang;
                    }
                    if (kieuKyHoanThue == "4" || kieuKyHoanThue == "2")//Quy
                    {
                        //phan Q.T.C.T kế khai
                        sheet.Cells[84, HTKKFile.ColumnLettersToIndex("AY") - 1].Text = "Q";
                        // TuThang is split at '/' and both parts go to GetNgayDauQuy and
                        // GetNgayCuoiQuy, with 1, 1 as the last two arguments. A TuThang without
                        // '/' makes Split(...)[1] throw, and the inner catch logs it. BB and BC
                        // show the month and year of the returned dates as "MM/yyyy", padded to
                        // two and four digits.
                        DateTime begin = GeneralFunctions.GetNgayDauQuy(ConvertHelpers.ConvertToInt(PeriodInfo.TuThang.Split('/')[0], 0), ConvertHelpers.ConvertToInt(PeriodInfo.TuThang.Split('/')[1], 0), 1, 1);
                        sheet.Cells[84, HTKKFile.ColumnLettersToIndex("AZ") - 1].Text = ConvertHelpers.ConvertDateTimeToStr(begin, "dd/MM/yyyy");
                        DateTime end = GeneralFunctions.GetNgayCuoiQuy(ConvertHelpers.ConvertToInt(PeriodInfo.TuThang.Split('/')[0], 0), ConvertHelpers.ConvertToInt(PeriodInfo.TuThang.Split('/')[1], 0), 1, 1);
                        sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BA") - 1].Text =ConvertHelpers.ConvertDateTimeToStr( end,"dd/MM/yyyy");
                        sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BB") - 1].Text = begin.Month.ToString().PadLeft(2, '0') + "/" + begin.Year.ToString().PadLeft(4, '0');
                        sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BC") - 1].Text = end.Month.ToString().PadLeft(2, '0') + "/" + end.Year.ToString().PadLeft(4, '0');
                    }
                    if (kieuKyHoanThue == "3" || kieuKyHoanThue == "2")//Quy
                    {
                        //phan Q.T.C.T Kiem toan
                        sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BD") - 1].Text = "Q";
                        // This is the quarter computation above, applied to DenThang for the BD to
                        // BH group.
                        DateTime begin = GeneralFunctions.GetNgayDauQuy(ConvertHelpers.ConvertToInt(PeriodInfo.DenThang.Split('/')[0], 0), ConvertHelpers.ConvertToInt(PeriodInfo.DenThang.Split('/')[1], 0), 1, 1);
                        sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BE") - 1].Text = ConvertHelpers.ConvertDateTimeToStr(begin, "dd/MM/yyyy");
                        DateTime end = GeneralFunctions.GetNgayCuoiQuy(ConvertHelpers.ConvertToInt(PeriodInfo.DenThang.Split('/')[0], 0), ConvertHelpers.ConvertToInt(PeriodInfo.DenThang.Split('/')[1], 0), 1, 1);
                        sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BF") - 1].Text =ConvertHelpers.ConvertDateTimeToStr( end,"dd/MM/yyyy");
                        sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BG") - 1].Text = begin.Month.ToString().PadLeft(2, '0') + "/" + begin.Year.ToString().PadLeft(4, '0');
                        sheet.Cells[84, HTKKFile.ColumnLettersToIndex("BH") - 1].Text = end.Month.ToString().PadLeft(2, '0') + "/" + end.Year.ToString().PadLeft(4, '0');
                    }
                    #region [ Tiền mặt - chuyển khoản ]

                    // Find returns null when no static cell has the given path. These results are
                    // dereferenced only in the else branch below. A missing path there throws, the
                    // inner catch logs it, and the cells after that point stay as the template set
                    // them.
                    HTKKCMCCellInfo ck = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/chuyenKhoan"));
                    HTKKCMCCellInfo tm = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/tienMat"));
                    HTKKCMCCellInfo nguoiNhanTien = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/nguoiNhanTien"));
                    HTKKCMCCellInfo cmt = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/cmt-HoChieu"));
                    HTKKCMCCellInfo cap = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/ngayCap"));
                    HTKKCMCCellInfo tinTP = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/tinh-ThanhPho_ten"));
                    HTKKCMCCellInfo maTinTP = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/tinh-ThanhPho_ma"));
                    HTKKCMCCellInfo noiNhanTien = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/noiNhanTien"));

                    // For the two codes in maHoanXuatKhau and maHoanDuAnDT nothing is changed
                    // here. Any other code unlocks both payment choice cells and the five cash
                    // recipient fields, and paints them white.
                    if (PeriodInfo.TieuMucHachToanVal.Equals(maHoanXuatKhau) || PeriodInfo.TieuMucHachToanVal.Equals(maHoanDuAnDT))
                    {
                    }
                    else
                    {
                        // Template row and column indexes are one-based, hence the minus one.
                        // ButtonClick_0 compares its zero-based arguments against the same
                        // minus-one values.
                        sheet.Cells[ck.CellTemplate.RowIndex - 1, ck.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[tm.CellTemplate.RowIndex - 1, tm.CellTemplate.ColIndex - 1].Locked = false;

                        sheet.Cells[ck.CellTemplate.RowIndex - 1, ck.CellTemplate.ColIndex - 1].BackColor = Color.White;
                        sheet.Cells[tm.CellTemplate.RowIndex - 1, tm.CellTemplate.ColIndex - 1].BackColor = Color.White;

                        // Only the cash recipient fields are opened here. The bank fields keep
                        // their template state until ButtonClick_0 toggles them.
                        sheet.Cells[nguoiNhanTien.CellTemplate.RowIndex - 1, nguoiNhanTien.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[nguoiNhanTien.CellTemplate.RowIndex - 1, nguoiNhanTien.CellTemplate.ColIndex - 1].BackColor = Color.White;
                        sheet.Cells[cmt.CellTemplate.RowIndex - 1, cmt.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[cmt.CellTemplate.RowIndex - 1, cmt.CellTemplate.ColIndex - 1].BackColor = Color.White;
                        sheet.Cells[cap.CellTemplate.RowIndex - 1, cap.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[cap.CellTemplate.RowIndex - 1, cap.CellTemplate.ColIndex - 1].BackColor = Color.White;
                        sheet.Cells[tinTP.CellTemplate.RowIndex - 1, tinTP.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[tinTP.CellTemplate.RowIndex - 1, tinTP.CellTemplate.ColIndex - 1].BackColor = Color.White;
                        sheet.Cells[noiNhanTien.CellTemplate.RowIndex - 1, noiNhanTien.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[noiNhanTien.CellTemplate.RowIndex - 1, noiNhanTien.CellTemplate.ColIndex - 1].BackColor = Color.White;
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                }

                #region [ Nganh kinh doanh - bind] 
                // A non-empty NganhNgheKinhDoanh overwrites both the L12 text and its BD12 code.
                // An empty one keeps whatever the template or a loaded file already holds there.
                if (!PeriodInfo.NganhNgheKinhDoanh.Equals(""))
                {
                    sheet.Cells[11, HTKKFile.ColumnLettersToIndex("L") - 1].Text = PeriodInfo.NganhNgheKinhDoanh;//Ngành nghề KD
                    sheet.Cells[11, HTKKFile.ColumnLettersToIndex("BD") - 1].Text = PeriodInfo.TieuMucHachToanVal;
                }
                // BD12 is read back from the sheet rather than from PeriodInfo, so the drop-down
                // is also built when the code came from the sheet itself. No list is built when
                // BD12 is empty.
                string ly_do = sheet.Cells[11, HTKKFile.ColumnLettersToIndex("BD") - 1].Text;
                if (!string.IsNullOrEmpty(ly_do))
                {
                    // GetDM returns null when the catalogue file is missing or cannot be read, and
                    // the fallback turns that into an empty drop-down. The relative path is
                    // resolved against the process's current directory.
                    string[] myOptions = (GetDM("..\\InterfaceIni\\Catalogue_Ly_Do_Hoan_Thue.xml", ly_do) ?? new List<string>()).ToArray();

                    // A new combo type is made on each call, so a second bind replaces the item
                    // list rather than adding to it.
                    ComboBoxCellType cbLyDo = new ComboBoxCellType();
                    cbLyDo.Items = myOptions;
                    sheet.Cells[GeneralFunctions.ArrayCellId("J_23")[1], GeneralFunctions.ArrayCellId("J_23")[0]].CellType = cbLyDo;
                    // The J23 text comes from StaticCells[8] by position. If the template reorders
                    // its static cells, another value lands here.
                    sheet.Cells[GeneralFunctions.ArrayCellId("J_23")[1], GeneralFunctions.ArrayCellId("J_23")[0]].Text = ToKhaiInfo.SheetInfos[0].StaticCells[8].Value;
                }
                #endregion

                #region [ Ke khai bo sung hoa don ] 
                // The table is found by name. If no table has this name, Find returns null and the
                // next line throws into the outer catch.
                string tableName = "01_DNHT_II";
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables.Find(table => table.TableName == tableName);
                int rowIndexStart_Ben = tableInfo.Location.DataLocationTemplateRowStart;
                // This is the last template row of the table. With a start of 40 and three rows,
                // the loop visits one-based rows 40, 41 and 42 and reads each through idxRow - 1.
                int rowIndexStart_Chiphu = rowIndexStart_Ben + tableInfo.RowsValues.Count - 1;
                int colIndexStart_NgayLap = HTKKFile.ColumnLettersToIndex("AM");
                for (int idxRow = rowIndexStart_Ben; idxRow <= rowIndexStart_Chiphu; idxRow++)
                {
                    int idxCol_ThangQuyHoaDon = HTKKFile.ColumnLettersToIndex("AH");
                    int idxCol_Hidden_Order = HTKKFile.ColumnLettersToIndex("BA");
                    // BA holds the row's period flag. The switch below knows Y, Q, M and D, and
                    // any other value leaves the mask pattern unset. CellChange_0 reads the same
                    // flag when AM is edited.
                    string Hidden_Order = sheet.Cells[idxRow - 1, idxCol_Hidden_Order - 1].Text;
                    string TextInput = sheet.Cells[idxRow - 1, colIndexStart_NgayLap - 1].Text;
                    if (!string.IsNullOrEmpty(TextInput))
                    {
                        // Stored values such as "Q2/YYYY" or "04/YYYY" are stripped of 'Q' and '/'
                        // to "2YYYY" or "04YYYY". These are the bare digits that masks "0/0000"
                        // and "00/0000" expect, since the '/' is part of the mask.
                        sheet.Cells[idxRow - 1, colIndexStart_NgayLap - 1].Text = TextInput.Replace("Q", "").Replace("/", "");
                    }
                    MaskCellType mask = new MaskCellType();
                    mask.MaskChar = '.';
                    switch (Hidden_Order)
                    {
                        case "Y": mask.Mask = "0000"; break;
                        case "Q": mask.Mask = "0/0000"; break;
                        case "M": mask.Mask = "00/0000"; break;
                        case "D": mask.Mask = "00/00/0000"; break;
                    }
                    // The cell type is reset before the mask is assigned. CellChange_0 uses the
                    // same reset-then-assign order when AH changes.
                    sheet.Cells[idxRow - 1, colIndexStart_NgayLap - 1].ResetCellType();
                    sheet.Cells[idxRow - 1, colIndexStart_NgayLap - 1].CellType = mask;
                }
                #endregion

                #region [ Ke khai tu ky den ky - bind] 
                // L14 and T14 are locked so the office names written below cannot be typed over.
                // BD14 receives the matching office code, and BD12 decides which source is used.
                int[] CellId_IsLocked_Thang = GeneralFunctions.ArrayCellId("L_14");
                int[] CellId_IsLocked_Quy = GeneralFunctions.ArrayCellId("T_14");
                int[] CellId_IsLocked_GiaTri = GeneralFunctions.ArrayCellId("AG_14");
                int[] CellId_IsLocked_GiaTri_Audit = GeneralFunctions.ArrayCellId("BD_14");
                int[] CellId_IsLocked_GiaTri_Audit_Key = GeneralFunctions.ArrayCellId("BD_12");


                sheet.Cells[CellId_IsLocked_Thang[1], CellId_IsLocked_Thang[0]].Locked = true;
                sheet.Cells[CellId_IsLocked_Quy[1], CellId_IsLocked_Quy[0]].Locked = true;

                //doi noi nhan tien -> quan ly
                string maKhoanNoite = sheet.Cells[CellId_IsLocked_GiaTri_Audit_Key[1], CellId_IsLocked_GiaTri_Audit_Key[0]].Text.Trim();
                string tenCQTCC = TTinChung.tenCQTCapCuc;
                string tenCQTNNT = TTinChung.tenCQTNoiNop;
                // When the hyphen sits at index 4, the first six characters are dropped and the
                // rest is trimmed, so "abcd- Xyz" becomes "Xyz". A name without a hyphen at that
                // position is used whole.
                if (tenCQTCC.IndexOf("-") == 4)
                {
                    tenCQTCC = tenCQTCC.Substring(6).Trim();
                }
                // BD12 code "0009" takes the office names from PeriodInfo and the code from
                // TTinChung.maCQTQuanLy. Any other code uses the TTinChung names and maCQTNoiNop.
                // In the "0009" case L14 shows the part after the first " - " of
                // PeriodInfo.tenCQTCapCuc, or the whole text when it has no such separator.
                if (maKhoanNoite == "0009")
                {
                    List<string> myListTenCQTCC = GeneralFunctions.SplitString(PeriodInfo.tenCQTCapCuc, " - ");
                    tenCQTCC = myListTenCQTCC.Count > 1 ? myListTenCQTCC[1] : myListTenCQTCC[0];
                    sheet.Cells[CellId_IsLocked_Thang[1], CellId_IsLocked_Thang[0]].Text = tenCQTCC;
                    sheet.Cells[CellId_IsLocked_Quy[1], CellId_IsLocked_Quy[0]].Text = PeriodInfo.tenCQTQuanLy;
                    tenCQTNNT = PeriodInfo.tenCQTQuanLy;
                    sheet.Cells[CellId_IsLocked_GiaTri_Audit[1], CellId_IsLocked_GiaTri_Audit[0]].Text = TTinChung.maCQTQuanLy;
                }
                else
                {
                    sheet.Cells[CellId_IsLocked_Thang[1], CellId_IsLocked_Thang[0]].Text = tenCQTCC;
                    sheet.Cells[CellId_IsLocked_Quy[1], CellId_IsLocked_Quy[0]].Text = TTinChung.tenCQTNoiNop;
                    sheet.Cells[CellId_IsLocked_GiaTri_Audit[1], CellId_IsLocked_GiaTri_Audit[0]].Text = TTinChung.maCQTNoiNop;
                }

                ////////// de fix bug tu C193 sang A49 ben CQT khong hien thi ten CQT (su dung chung 1 file addin) 
                Row myRow = sheet.Rows[CellId_IsLocked_Thang[1]];
                // The L14/T14 row grows only when the longer of the two displayed names exceeds 30
                // characters. The added height is five times the ratio of preferred to current
                // height. For example, preferred 20 and current 16 give 20 + 1.25 × 5 = 26.25.
                float currentHeight = myRow.GetPreferredHeight();
                string tmpCQT = tenCQTCC;
                // In both branches above, tenCQTNNT ends up equal to the T14 text and tenCQTCC to
                // the L14 text, so the comparison is between the two names actually shown.
                if (tenCQTCC.Length < tenCQTNNT.Length)
                {
                    tmpCQT = tenCQTNNT;
                }

                if (tmpCQT.Length > 30)
                {
                    float ratioRow = currentHeight / myRow.Height;
                    currentHeight = currentHeight + ratioRow * 5;
                    myRow.Height = currentHeight;
                }
                #endregion

                #region Neu la TH ho tro DTDP
                // Zero-based rows 49 to 70 are sheet rows 50 to 71, which hold J51 and the J53 to
                // J71 cells filled below. They are hidden when MaHSDuAnDT is empty. Otherwise they
                // are shown and J51 gets the code. Validate_0 checks these cells under the same
                // condition.
                if (PeriodInfo.MaHSDuAnDT.Equals(""))
                {
                    for (int i = 49; i < 71; i++)
                    {
                        sheet.SetRowVisible(i, false);
                    }
                }
                else
                {
                    int[] cellCQTH = GeneralFunctions.ArrayCellId("J_51");
                    sheet.Cells[cellCQTH[1], cellCQTH[0]].Text = PeriodInfo.MaHSDuAnDT;

                    for (int i = 49; i < 71; i++)
                    {
                        sheet.SetRowVisible(i, true);
                    }
                }
                #endregion

                #region luu tru ma dadt khi view/edit from sent
                // One TextCellType instance is shared by J53 and AA53, so both cells wrap long
                // texts the same way.
                TextCellType ct = new TextCellType { WordWrap = true, Multiline = true };
                sheet.Cells[cellCQTCapCuc[1], cellCQTCapCuc[0]].CellType = ct;
                sheet.Cells[cellCQTChiCuc[1], cellCQTChiCuc[0]].CellType = ct;

                // getTTDuAnDT also runs with an empty code. It returns null when the file is
                // absent or no record matches, and the cells then keep their text. With an empty
                // code, a record whose second field is empty would match. A matching record must
                // have at least 22 fields because index 21 is read, and a shorter one throws into
                // the outer catch.
                string[] ttdadt = getTTDuAnDT(PeriodInfo.MaHSDuAnDT, HeaderInfo);
                if (ttdadt != null && ttdadt.Length > 0)
                {
                    sheet.Cells[CellId_TenDADT[1], CellId_TenDADT[0]].Text = ttdadt[3];
                    sheet.Cells[cellCQTCapCuc[1], cellCQTCapCuc[0]].Text = ttdadt[15];
                    sheet.Cells[cellCQTMaCapCuc[1], cellCQTMaCapCuc[0]].Text = ttdadt[16];
                    sheet.Cells[cellCQTChiCuc[1], cellCQTChiCuc[0]].Text = ttdadt[17];
                    sheet.Cells[cellCQTMaChiCuc[1], cellCQTMaChiCuc[0]].Text = ttdadt[18];
                    // The address joins record fields 4, 9, 7 and 5, in that order, with ", ". An
                    // empty field still leaves its comma.
                    sheet.Cells[CellId_DiaChiDADT[1], CellId_DiaChiDADT[0]].Text = ttdadt[4] + ", " + ttdadt[9] + ", " + ttdadt[7] + ", " + ttdadt[5];

                    sheet.Cells[CellId_TenChuDADT[1], CellId_TenChuDADT[0]].Text = ttdadt[11];
                    sheet.Cells[CellId_MSTDADT[1], CellId_MSTDADT[0]].Text = ttdadt[12];
                    sheet.Cells[CellId_SoDADT[1], CellId_SoDADT[0]].Text = ttdadt[19];
                    // Validate_0 later requires this cell to parse as dd/MM/yyyy, so the
                    // reformatted record date must come out in that form to pass.
                    sheet.Cells[CellId_NgayDADT[1], CellId_NgayDADT[0]].Text = HTKKFormater.FormatStringToDate(ttdadt[20]);
                    sheet.Cells[CellId_CoQuanBHDADT[1], CellId_CoQuanBHDADT[0]].Text = ttdadt[21];
                }

                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region CellChange
        /// <summary>
        /// Runs after an edit is committed. iRow and iCol are one-based, as the tests against row
        /// 12 and ColumnLettersToIndex show. It keeps code cells in step with selected texts,
        /// resets or interprets the AM period cell, and locks or unlocks AW in table 1 rows. Errors
        /// are logged but not rethrown, so a failure part-way leaves the sheet partly updated and
        /// the caller is not told.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int rIdx = (int)iRow;
                int KeKhai_Bo_SungCot6 = HTKKFile.ColumnLettersToIndex("L");
                int KeKhai_KeKhai_Bo_SungCot2 = HTKKFile.ColumnLettersToIndex("J");
                int KeKhai_LoaiHoanThue = HTKKFile.ColumnLettersToIndex("BD");
                int KeKhai_MaLoaiHoanThue = HTKKFile.ColumnLettersToIndex("BH");
                int idxCol_ThangQuyHoaDon = HTKKFile.ColumnLettersToIndex("AH");
                int colIndexStart_NgayLap = HTKKFile.ColumnLettersToIndex("AM");
                int idxCol_TableKeKhai05 = HTKKFile.ColumnLettersToIndex("AA");
                int idxCol_TableKeKhai05Loai = HTKKFile.ColumnLettersToIndex("AX");
                int idxCol_Hidden_Order = HTKKFile.ColumnLettersToIndex("BA");

                int sheetIndex = winFpSpread.ActiveSheetIndex;
                SheetView sheet = winFpSpread.Sheets[0];

                // Row 12, column L is the L12 text. The first LoaiHoanThue entry whose value
                // equals that text has its key written to BD12. With no match, BD12 keeps its old
                // code.
                if (iCol == KeKhai_Bo_SungCot6 && iRow == 12)
                {
                    foreach (KeyValuePair<string, string> item in HTKKWinDictionaryDiaDanh.LoaiHoanThue)
                    {
                        if (sheet.Cells[rIdx - 1, KeKhai_Bo_SungCot6 - 1].Text == item.Value)
                        {
                            sheet.Cells[rIdx - 1, KeKhai_LoaiHoanThue - 1].Text = item.Key;
                            break;
                        }
                    }
                }
                else if (iCol == KeKhai_KeKhai_Bo_SungCot2 && iRow == 23)
                {
                    // Row 23, column J is the J23 drop-down built by AutoBindData_0. Its code goes
                    // to BH23 through the same first-match lookup on LyDoHoanThue, and row 87 is
                    // then resized through SetRowHeight.
                    foreach (KeyValuePair<string, string> item in HTKKWinDictionaryDiaDanh.LyDoHoanThue)
                    {
                        if (sheet.Cells[rIdx - 1, KeKhai_KeKhai_Bo_SungCot2 - 1].Text == item.Value)
                        {
                            sheet.Cells[rIdx - 1, KeKhai_MaLoaiHoanThue - 1].Text = item.Key;
                            break;
                        }
                    }
                    GeneralFunctions.SetRowHeight(sheet, 87);
                }
                else
                {
                    #region [ ChangeFormatDate ] 
                    // A change in AH empties the AM cell of that row and gives it the mask for the
                    // row's BA flag. Any earlier AM value is lost, not reformatted.
                    if (iCol == idxCol_ThangQuyHoaDon)
                    {
                        #region [ Khoi tao bien va Reset format ] 
                        string Hidden_Order = sheet.Cells[rIdx - 1, idxCol_Hidden_Order - 1].Text; //Cờ kiem soat
                        MaskCellType mask = new MaskCellType();
                        mask.MaskChar = '.';
                        switch (Hidden_Order)
                        {
                            case "Y": mask.Mask = "0000"; break;
                            case "Q": mask.Mask = "0/0000"; break;
                            case "M": mask.Mask = "00/0000"; break;
                            case "D": mask.Mask = "00/00/0000"; break;
                        }
                        sheet.Cells[(int)iRow - 1, colIndexStart_NgayLap - 1].Text = "";
                        sheet.Cells[(int)iRow - 1, colIndexStart_NgayLap - 1].ResetCellType();
                        sheet.Cells[(int)iRow - 1, colIndexStart_NgayLap - 1].CellType = mask;
                        #endregion
                    }
                    else if (iCol == colIndexStart_NgayLap)
                    {
                        #region [ Khoi tao bien] 
                        // The message form is built for every AM edit but shown only in the
                        // default branch, when BA is none of M, D, Y or Q.
                        string Hidden_Order = sheet.Cells[rIdx - 1, idxCol_Hidden_Order - 1].Text;
                        string Input_NgayLap = sheet.Cells[(int)iRow - 1, colIndexStart_NgayLap - 1].Text.ToString();
                        var v = new TAX.HTKK.Utilities.Control.frmMessage("0456", "3", "", "Thông báo");
                        #endregion

                        #region [ Xu ly nhan Enter, ReFormat va Set TNgay DNgay ] 
                        // Each case first checks that the typed value parses, with
                        // DateTime.MinValue treated as failure. On failure it returns at once,
                        // leaving BC to BF untouched. A valid value fills BC and BD with the first
                        // and last day of the period in dd/MM/yyyy, and fills BE and BF from the
                        // typed text.
                        switch (Hidden_Order)
                        {
                            case "M":
                                #region [ MonthBounds ] 
                                // For "04/YYYY" the cells become BC "01/04/YYYY", BD "30/04/YYYY",
                                // and BE and BF "04/YYYY".
                                if (ConvertHelpers.ConvertToDateTime("01/" + Input_NgayLap, "dd/MM/yyyy") == DateTime.MinValue)
                                {
                                    return;
                                }
                                #endregion
                                {
                                    //ChangeFormat
                                    sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BC") - 1].Text = DateTime.ParseExact("01/" + Input_NgayLap, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).ToString("dd/MM/yyyy");
                                    sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BD") - 1].Text = DateTime.ParseExact("01/" + Input_NgayLap, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy");
                                    sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BE") - 1].Text = Input_NgayLap;//Từ ngày
                                    sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BF") - 1].Text = Input_NgayLap;//Đến ngày
                                }
                                break;
                            case "D":
                                #region [ MonthBounds ] 
                                // A D value must parse as a full dd/MM/yyyy date. BC and BD both
                                // get it unchanged, and BE and BF get its month and year, so
                                // "15/04/YYYY" gives "04/YYYY".
                                if (ConvertHelpers.ConvertToDateTime(Input_NgayLap, "dd/MM/yyyy") == DateTime.MinValue)
                                {
                                    return;
                                }
                                #endregion
                                {
                                    //ChangeFormat
                                    sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BC") - 1].Text = Input_NgayLap;
                                    sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BD") - 1].Text = Input_NgayLap;
                                    sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BE") - 1].Text = ConvertHelpers.ConvertToDateTime(Input_NgayLap, "dd/MM/yyyy").ToString("MM/yyyy");
                                    sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BF") - 1].Text = ConvertHelpers.ConvertToDateTime(Input_NgayLap, "dd/MM/yyyy").ToString("MM/yyyy");
                                }
                                break;
                            case "Y":
                                #region [ MonthBounds ] 
                                // A Y value is a bare year. BC is 1 January, and BD is 1 December
                                // plus one month minus one day, which is 31 December. BE and BF
                                // get "01/" and "12/" in front of the year.
                                if (ConvertHelpers.ConvertToDateTime("01/01/" + Input_NgayLap, "dd/MM/yyyy") == DateTime.MinValue)
                                {
                                    return;
                                }
                                #endregion
                                {
                                    //ChangeFormat
                                    sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BC") - 1].Text = DateTime.ParseExact("01/01/" + Input_NgayLap, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).ToString("dd/MM/yyyy");
                                    sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BD") - 1].Text = DateTime.ParseExact("01/12/" + Input_NgayLap, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy");
                                    sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BE") - 1].Text = "01/" + Input_NgayLap;//Từ ngày
                                    sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BF") - 1].Text = "12/" + Input_NgayLap;//Đến ngày
                                }
                                break;
                            case "Q":
                                #region [ MonthBounds ] 
                                // The quarter number, with any 'Q' removed, becomes its first
                                // month as q × 3 − 2, padded to two digits, so "Q3/YYYY" is
                                // checked as "01/07/YYYY". A value without '/' makes Split(...)[1]
                                // throw, and the method's catch logs it.
                                if (ConvertHelpers.ConvertToDateTime("01/" + (ConvertHelpers.ConvertToInt(Input_NgayLap.Split('/')[0].Replace("Q", ""), 0) * 3 - 2).ToString().PadLeft(2, '0') + "/" + Input_NgayLap.Split('/')[1], "dd/MM/yyyy") == DateTime.MinValue)
                                {
                                    return;
                                }
                                #endregion
                                {
                                    //ChangeFormat
                                    sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BC") - 1].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(Input_NgayLap.Split('/')[0].Replace("Q", "")), int.Parse(Input_NgayLap.Split('/')[1]), 1, 1).ToString("dd/MM/yyyy");
                                    // BD is BC plus three months minus one day, the end of the
                                    // three-month span that starts at the GetNgayDauQuy date. BE
                                    // and BF keep the typed text as it is, 'Q' included.
                                    sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BD") - 1].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(Input_NgayLap.Split('/')[0].Replace("Q", "")), int.Parse(Input_NgayLap.Split('/')[1]), 1, 1).AddMonths(3).AddDays(-1).ToString("dd/MM/yyyy");
                                    sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BE") - 1].Text = Input_NgayLap;//Từ ngày
                                    sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BF") - 1].Text = Input_NgayLap;//Đến ngày
                                }
                                break;
                            // Any other BA flag, including an empty one, clears AM and shows the
                            // message form built above.
                            default:
                                {
                                    sheet.Cells[(int)iRow - 1, colIndexStart_NgayLap - 1].Text = "";
                                    v.ShowDialog();
                                }
                                break;
                        }
                        #endregion
                    }
                    #endregion
                }

                // Table 1 is taken by position here, while AutoBindData_0 finds its table by name. A
                // row counts as inside the table from one row before the template start up to the
                // row count after it.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[1];
                int rowIndexStart_Ben = tableInfo.Location.DataLocationTemplateRowStart - 1;
                // Only an edit in column AU of such a row matters here. BB code "5" unlocks the AW
                // cell of that row, and any other code locks it again.
                if (iRow >= rowIndexStart_Ben && iRow <= tableInfo.RowsValues.Count + rowIndexStart_Ben && iCol == HTKKFile.ColumnLettersToIndex("AU"))
                {
                    string code = sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BB") - 1].Text;
                    if (code == "5")
                    {
                        sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AW") - 1].Locked = false;
                    }
                    else
                    {
                        sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AW") - 1].Locked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region CellEditchange
        /// <summary>
        /// Runs while a cell is being edited. It keeps the BD12 type code in step with the L12 type
        /// text, the same way CellChange_0 does on commit.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                #region [ Khai bao bien ] 
                int rIdx = (int)iRow;
                int idxCol_ThangQuyHoaDon = HTKKFile.ColumnLettersToIndex("AH");
                int colIndexStart_NgayLap = HTKKFile.ColumnLettersToIndex("AM");
                int idxCol_TableKeKhai05 = HTKKFile.ColumnLettersToIndex("AA");
                int idxCol_TableKeKhai05Loai = HTKKFile.ColumnLettersToIndex("AX");

                int sheetIndex = winFpSpread.ActiveSheetIndex;
                SheetView sheet = winFpSpread.Sheets[0];
                #endregion

                #region [ Loai hoan thue ] 
                // Row index 11 is row 12 of the sheet. A value not found in LoaiHoanThue leaves
                // BD12 unchanged, and the first matching entry wins if two share a value.
                if (iCol == HTKKFile.ColumnLettersToIndex("L") && iRow - 1 == 11)
                {
                    Dictionary<string, string> from = HTKKWinDictionaryDiaDanh.LoaiHoanThue;
                    string v = sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                    foreach (KeyValuePair<string, string> item in from)
                    {
                        if (item.Value == v)
                        {
                            sheet.Cells[GeneralFunctions.ArrayCellId("BD_12")[1], GeneralFunctions.ArrayCellId("BD_12")[0]].Text = item.Key;
                            //ma loai hoan de xac dinh dieu kien: ma nganh nghe, dieu kien phat hanh hoa don,... 3.7 danh sach hoa don dieu chinh ko ke khai, 5.3.4: danh sach hoa don dieu chinh
                            break;
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Button Event add bang phu luc
        /// <summary>
        /// Handles clicks on the transfer (chuyenKhoan) and cash (tienMat) cells, which the code
        /// keeps as opposites. When one is set the other is cleared, and when one is cleared the
        /// other is set. The chosen side's fields are unlocked and the other side's are locked.
        /// Every toggle empties the text of all eight fields on both sides, so switching back does
        /// not bring typed values back.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                HTKKCMCCellInfo ck = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/chuyenKhoan"));
                HTKKCMCCellInfo tm = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/tienMat"));
                HTKKCMCCellInfo nguoiNhanTien = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/nguoiNhanTien"));
                HTKKCMCCellInfo cmt = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/cmt-HoChieu"));
                HTKKCMCCellInfo cap = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/ngayCap"));
                HTKKCMCCellInfo tinTP = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/tinh-ThanhPho_ten"));
                HTKKCMCCellInfo maTinTP = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/tinh-ThanhPho_ma"));
                HTKKCMCCellInfo noiNhanTien = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/noiNhanTien"));
                HTKKCMCCellInfo tenChuTK = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/tenChuTaiKhoan"));
                HTKKCMCCellInfo taiKhoanSo = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/taiKhoanSo"));
                HTKKCMCCellInfo taiNh = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/taiNganHang_ten"));

                bool isChecked;
                // idxRow and idxCol are zero-based here, unlike CellChange_0, so they are compared
                // with the template indexes minus one.
                if (idxRow == ck.CellTemplate.RowIndex - 1 && idxCol == ck.CellTemplate.ColIndex - 1)
                {
                    // Transfer set: cash is cleared, the five cash recipient fields are locked,
                    // and the tenChuTaiKhoan, taiKhoanSo and taiNganHang_ten fields are unlocked.
                    isChecked = ConvertHelpers.ConvertToBool(sheet.Cells[ck.CellTemplate.RowIndex - 1, ck.CellTemplate.ColIndex - 1].Value);
                    if (isChecked)
                    {
                        sheet.Cells[tm.CellTemplate.RowIndex - 1, tm.CellTemplate.ColIndex - 1].Value = false;

                        // Only Locked and Text change here. Background colours stay as
                        // AutoBindData_0 or the template left them.
                        sheet.Cells[nguoiNhanTien.CellTemplate.RowIndex - 1, nguoiNhanTien.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[nguoiNhanTien.CellTemplate.RowIndex - 1, nguoiNhanTien.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[cmt.CellTemplate.RowIndex - 1, cmt.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[cmt.CellTemplate.RowIndex - 1, cmt.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[cap.CellTemplate.RowIndex - 1, cap.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[cap.CellTemplate.RowIndex - 1, cap.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[tinTP.CellTemplate.RowIndex - 1, tinTP.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[tinTP.CellTemplate.RowIndex - 1, tinTP.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[noiNhanTien.CellTemplate.RowIndex - 1, noiNhanTien.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[noiNhanTien.CellTemplate.RowIndex - 1, noiNhanTien.CellTemplate.ColIndex - 1].Text = "";

                        sheet.Cells[tenChuTK.CellTemplate.RowIndex - 1, tenChuTK.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[tenChuTK.CellTemplate.RowIndex - 1, tenChuTK.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[taiKhoanSo.CellTemplate.RowIndex - 1, taiKhoanSo.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[taiKhoanSo.CellTemplate.RowIndex - 1, taiKhoanSo.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[taiNh.CellTemplate.RowIndex - 1, taiNh.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[taiNh.CellTemplate.RowIndex - 1, taiNh.CellTemplate.ColIndex - 1].Text = "";
                    }
                    else
                    {
                        // Transfer cleared: cash is set in its place and the locks are reversed,
                        // which opens the five recipient fields and closes the three bank fields.
                        sheet.Cells[tm.CellTemplate.RowIndex - 1, tm.CellTemplate.ColIndex - 1].Value = true;

                        sheet.Cells[nguoiNhanTien.CellTemplate.RowIndex - 1, nguoiNhanTien.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[nguoiNhanTien.CellTemplate.RowIndex - 1, nguoiNhanTien.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[cmt.CellTemplate.RowIndex - 1, cmt.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[cmt.CellTemplate.RowIndex - 1, cmt.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[cap.CellTemplate.RowIndex - 1, cap.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[cap.CellTemplate.RowIndex - 1, cap.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[tinTP.CellTemplate.RowIndex - 1, tinTP.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[tinTP.CellTemplate.RowIndex - 1, tinTP.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[noiNhanTien.CellTemplate.RowIndex - 1, noiNhanTien.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[noiNhanTien.CellTemplate.RowIndex - 1, noiNhanTien.CellTemplate.ColIndex - 1].Text = "";

                        sheet.Cells[tenChuTK.CellTemplate.RowIndex - 1, tenChuTK.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[tenChuTK.CellTemplate.RowIndex - 1, tenChuTK.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[taiKhoanSo.CellTemplate.RowIndex - 1, taiKhoanSo.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[taiKhoanSo.CellTemplate.RowIndex - 1, taiKhoanSo.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[taiNh.CellTemplate.RowIndex - 1, taiNh.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[taiNh.CellTemplate.RowIndex - 1, taiNh.CellTemplate.ColIndex - 1].Text = "";
                    }
                }
                // The cash cell mirrors the transfer cell. Cash set clears transfer and opens the
                // recipient fields. Cash cleared sets transfer and opens the bank fields instead.
                if (idxRow == tm.CellTemplate.RowIndex - 1 && idxCol == tm.CellTemplate.ColIndex - 1)
                {
                    isChecked = ConvertHelpers.ConvertToBool(sheet.Cells[tm.CellTemplate.RowIndex - 1, tm.CellTemplate.ColIndex - 1].Value);
                    if (isChecked)
                    {
                        sheet.Cells[ck.CellTemplate.RowIndex - 1, ck.CellTemplate.ColIndex - 1].Value = false;
                        sheet.Cells[nguoiNhanTien.CellTemplate.RowIndex - 1, nguoiNhanTien.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[nguoiNhanTien.CellTemplate.RowIndex - 1, nguoiNhanTien.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[cmt.CellTemplate.RowIndex - 1, cmt.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[cmt.CellTemplate.RowIndex - 1, cmt.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[cap.CellTemplate.RowIndex - 1, cap.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[cap.CellTemplate.RowIndex - 1, cap.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[tinTP.CellTemplate.RowIndex - 1, tinTP.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[tinTP.CellTemplate.RowIndex - 1, tinTP.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[noiNhanTien.CellTemplate.RowIndex - 1, noiNhanTien.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[noiNhanTien.CellTemplate.RowIndex - 1, noiNhanTien.CellTemplate.ColIndex - 1].Text = "";

                        sheet.Cells[tenChuTK.CellTemplate.RowIndex - 1, tenChuTK.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[tenChuTK.CellTemplate.RowIndex - 1, tenChuTK.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[taiKhoanSo.CellTemplate.RowIndex - 1, taiKhoanSo.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[taiKhoanSo.CellTemplate.RowIndex - 1, taiKhoanSo.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[taiNh.CellTemplate.RowIndex - 1, taiNh.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[taiNh.CellTemplate.RowIndex - 1, taiNh.CellTemplate.ColIndex - 1].Text = "";
                    }
                    else
                    {
                        sheet.Cells[ck.CellTemplate.RowIndex - 1, ck.CellTemplate.ColIndex - 1].Value = true;
                        sheet.Cells[nguoiNhanTien.CellTemplate.RowIndex - 1, nguoiNhanTien.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[nguoiNhanTien.CellTemplate.RowIndex - 1, nguoiNhanTien.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[cmt.CellTemplate.RowIndex - 1, cmt.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[cmt.CellTemplate.RowIndex - 1, cmt.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[cap.CellTemplate.RowIndex - 1, cap.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[cap.CellTemplate.RowIndex - 1, cap.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[tinTP.CellTemplate.RowIndex - 1, tinTP.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[tinTP.CellTemplate.RowIndex - 1, tinTP.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[noiNhanTien.CellTemplate.RowIndex - 1, noiNhanTien.CellTemplate.ColIndex - 1].Locked = true;
                        sheet.Cells[noiNhanTien.CellTemplate.RowIndex - 1, noiNhanTien.CellTemplate.ColIndex - 1].Text = "";

                        sheet.Cells[tenChuTK.CellTemplate.RowIndex - 1, tenChuTK.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[tenChuTK.CellTemplate.RowIndex - 1, tenChuTK.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[taiKhoanSo.CellTemplate.RowIndex - 1, taiKhoanSo.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[taiKhoanSo.CellTemplate.RowIndex - 1, taiKhoanSo.CellTemplate.ColIndex - 1].Text = "";
                        sheet.Cells[taiNh.CellTemplate.RowIndex - 1, taiNh.CellTemplate.ColIndex - 1].Locked = false;
                        sheet.Cells[taiNh.CellTemplate.RowIndex - 1, taiNh.CellTemplate.ColIndex - 1].Text = "";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion       

        #region QuanLy   
        private void initComboboxQuy()
        {
            comboQuy = new ComboBoxCellType();
            string[] myItemsQuyCombobox = new string[4];
            for (int i = 1; i <= 4; i++)
            {
                myItemsQuyCombobox[i - 1] = "Q" + i;
            }
            comboQuy.ItemData = myItemsQuyCombobox;
            comboQuy.Items = myItemsQuyCombobox;
        }

        private void initComboboxThang()
        {
            comboThang = new ComboBoxCellType();
            string[] myItemsQuyCombobox = new string[12];
            for (int i = 1; i <= 12; i++)
            {
                myItemsQuyCombobox[i - 1] = (i).ToString();
            }
            comboThang.ItemData = myItemsQuyCombobox;
            comboThang.Items = myItemsQuyCombobox;
        }
        #endregion

        #region ExportXML
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode, HTKKCMCToKhaiInfo ToKhaiInfo)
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

        #region FinishImportXML        
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
        }
        #endregion 

        #region Ki tan
        /// <summary>
        /// Runs Validate_0 and returns true whenever it finishes. The outcome of the checks shows
        /// only through cell colours and the tab colour, and exceptions are rethrown.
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
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks required cells and a few formats. Each failing cell is coloured pink with the
        /// message HTKKFile.GetMessage returns for a cell address such as E_18 or E_37, and earlier
        /// marks are cleared on cells that now pass. maxLevelValidate starts from levelWarning[0],
        /// or 0 when that key is missing, and every failure raises it to 2. The final value sets
        /// the first tab's colour: 2 is pink, 1 is yellow, and anything else is white.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                int maxLevelValidate = 0;
                // Nothing in this method sets level 1. A yellow tab therefore comes only from a
                // levelWarning[0] of 1 when no failure is found here.
                levelWarning.TryGetValue(0, out maxLevelValidate);
                // The seven cells of the rows 50 to 71 section are checked only when MaHSDuAnDT is
                // set, the same condition under which AutoBindData_0 shows those rows. Otherwise
                // their marks are cleared.
                if (!PeriodInfo.MaHSDuAnDT.Equals(""))
                {
                    string mstcuachudaiduoctuvan = sheetView.Cells[CellId_MSTDADT[1], CellId_MSTDADT[0]].Text;
                    string tenctctduoctuvan = sheetView.Cells[CellId_TenChuDADT[1], CellId_TenChuDADT[0]].Text;
                    string tenctduoctuvan = sheetView.Cells[CellId_TenDADT[1], CellId_TenDADT[0]].Text;
                    string diachictuvan = sheetView.Cells[CellId_DiaChiDADT[1], CellId_DiaChiDADT[0]].Text;
                    string sodentuvan = sheetView.Cells[CellId_SoDADT[1], CellId_SoDADT[0]].Text;
                    string ngaydentuvan = sheetView.Cells[CellId_NgayDADT[1], CellId_NgayDADT[0]].Text;
                    string ctcthubaotuvan = sheetView.Cells[CellId_CoQuanBHDADT[1], CellId_CoQuanBHDADT[0]].Text;
                    string mst = TTinChung.mst;
                    // Texts are trimmed before comparison, so whitespace-only values fail as
                    // empty. In this section the mark is cleared in the else branch rather than
                    // before the test.
                    if (tenctduoctuvan.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_TenDADT[1], CellId_TenDADT[0], HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_37")));
                        maxLevelValidate = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround1(sheetView, CellId_TenDADT[1], CellId_TenDADT[0]);
                    }
                    if (diachictuvan.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_DiaChiDADT[1], CellId_DiaChiDADT[0], HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_37")));
                        maxLevelValidate = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround1(sheetView, CellId_DiaChiDADT[1], CellId_DiaChiDADT[0]);
                    }
                    if (sodentuvan.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_SoDADT[1], CellId_SoDADT[0], HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_37")));
                        maxLevelValidate = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround1(sheetView, CellId_SoDADT[1], CellId_SoDADT[0]);
                    }
                    if (ngaydentuvan.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_NgayDADT[1], CellId_NgayDADT[0], HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_37")));
                        maxLevelValidate = 2;
                    }
                    else
                    {
                        // A non-empty J69 must parse as dd/MM/yyyy. A failing date gets the E_52
                        // message, not the E_37 message used for empty cells.
                        if (ConvertHelpers.ConvertToDateTime(ngaydentuvan, "dd/MM/yyyy") != DateTime.MinValue)
                        {
                            HTKKFile.RemoveValidateBackGround1(sheetView, CellId_NgayDADT[1], CellId_NgayDADT[0]);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, CellId_NgayDADT[1], CellId_NgayDADT[0], HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_52")));
                            maxLevelValidate = 2;
                        }
                    }
                    if (ctcthubaotuvan.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_CoQuanBHDADT[1], CellId_CoQuanBHDADT[0], HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_37")));
                        maxLevelValidate = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround1(sheetView, CellId_CoQuanBHDADT[1], CellId_CoQuanBHDADT[0]);
                    }

                    // The J63 cell goes through three tests in order: not empty (E_37),
                    // ValidateBase.CheckMaSoThue (E_49), and first-ten-character equality with
                    // TTinChung.mst (E_50). The third test runs only when TTinChung.mst is 13 or
                    // 14 characters long, so a 10-character one skips it.
                    if (mstcuachudaiduoctuvan.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_MSTDADT[1], CellId_MSTDADT[0], HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_37")));
                        maxLevelValidate = 2;
                    }
                    else
                    {
                        if (!ValidateBase.CheckMaSoThue(mstcuachudaiduoctuvan.Trim()))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, CellId_MSTDADT[1], CellId_MSTDADT[0], HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_49")));
                            maxLevelValidate = 2;
                        }
                        else
                        {
                            if (mst.Length == 13 || mst.Length == 14)
                            {
                                if (!mst.Substring(0, 10).Equals(mstcuachudaiduoctuvan.Substring(0, 10)))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, CellId_MSTDADT[1], CellId_MSTDADT[0], HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_50")));
                                    maxLevelValidate = 2;
                                }
                                else
                                HTKKFile.RemoveValidateBackGround1(sheetView, CellId_MSTDADT[1], CellId_MSTDADT[0]);
                            }
                            else
                            HTKKFile.RemoveValidateBackGround1(sheetView, CellId_MSTDADT[1], CellId_MSTDADT[0]);
                        }
                    }

                    // When TTinChung.mst equals the J63 text, as typed or with its hyphens
                    // removed, J61 may stay empty. Otherwise an empty J61 is marked with E_51.
                    if (mst.Trim().Equals(mstcuachudaiduoctuvan.Trim()) || mst.Trim().Equals(mstcuachudaiduoctuvan.Trim().Replace("-", "")))
                    {

                    }
                    else
                    {
                        if (tenctctduoctuvan.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, CellId_TenChuDADT[1], CellId_TenChuDADT[0], HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_51")));
                            maxLevelValidate = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidateBackGround1(sheetView, CellId_TenChuDADT[1], CellId_TenChuDADT[0]);
                        }
                    }
                }
                else
                {
                    // With no code the section is hidden, so any pink left on its cells from an
                    // earlier run is removed.
                    HTKKFile.RemoveValidateBackGround1(sheetView, CellId_MSTDADT[1], CellId_MSTDADT[0]);
                    HTKKFile.RemoveValidateBackGround1(sheetView, CellId_TenChuDADT[1], CellId_TenChuDADT[0]);
                    HTKKFile.RemoveValidateBackGround1(sheetView, CellId_TenDADT[1], CellId_TenDADT[0]);
                    HTKKFile.RemoveValidateBackGround1(sheetView, CellId_DiaChiDADT[1], CellId_DiaChiDADT[0]);
                    HTKKFile.RemoveValidateBackGround1(sheetView, CellId_SoDADT[1], CellId_SoDADT[0]);
                    HTKKFile.RemoveValidateBackGround1(sheetView, CellId_NgayDADT[1], CellId_NgayDADT[0]);
                    HTKKFile.RemoveValidateBackGround1(sheetView, CellId_CoQuanBHDADT[1], CellId_CoQuanBHDADT[0]);
                }

                string cell_SoDeNghiHoan = sheetView.Cells[CellId_SoDeNghiHoan[1], CellId_SoDeNghiHoan[0]].Text;
                // RemoveValidate runs before the test, so a cell filled since the last run loses
                // its mark and a still-empty one is marked again. L12, L14, T14 and J23 below
                // follow the same pattern with the E_18 message.
                HTKKFile.RemoveValidate(sheetView, CellId_SoDeNghiHoan[1], CellId_SoDeNghiHoan[0]);
                if (string.IsNullOrEmpty(cell_SoDeNghiHoan))
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, CellId_SoDeNghiHoan[1], CellId_SoDeNghiHoan[0], HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_18")));
                    maxLevelValidate = 2;
                }

                string cell_LoaiHT = sheetView.Cells[CellId_LoaiHT[1], CellId_LoaiHT[0]].Text;
                HTKKFile.RemoveValidate(sheetView, CellId_LoaiHT[1], CellId_LoaiHT[0]);
                if (string.IsNullOrEmpty(cell_LoaiHT))
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, CellId_LoaiHT[1], CellId_LoaiHT[0], HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_18")));
                    maxLevelValidate = 2;
                }

                string cell_CQTCuc = sheetView.Cells[CellId_CQTCuc[1], CellId_CQTCuc[0]].Text;
                string cell_CQTChiCuc = sheetView.Cells[CellId_CQTChiCuc[1], CellId_CQTChiCuc[0]].Text;
                HTKKFile.RemoveValidate(sheetView, CellId_CQTCuc[1], CellId_CQTCuc[0]);
                HTKKFile.RemoveValidate(sheetView, CellId_CQTChiCuc[1], CellId_CQTChiCuc[0]);
                if (string.IsNullOrEmpty(cell_CQTCuc))
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, CellId_CQTCuc[1], CellId_CQTCuc[0], HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_18")));
                    maxLevelValidate = 2;
                }
                if (string.IsNullOrEmpty(cell_CQTChiCuc))
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, CellId_CQTChiCuc[1], CellId_CQTChiCuc[0], HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_18")));
                    maxLevelValidate = 2;
                }

                string cell_LyDoHT = sheetView.Cells[CellId_LyDoHT[1], CellId_LyDoHT[0]].Text;
                HTKKFile.RemoveValidate(sheetView, CellId_LyDoHT[1], CellId_LyDoHT[0]);
                if (string.IsNullOrEmpty(cell_LyDoHT))
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, CellId_LyDoHT[1], CellId_LyDoHT[0], HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_18")));
                    maxLevelValidate = 2;
                }

                // Tables[0] is taken by position. A row whose column V amount is below 300000000
                // is marked with E_17 only when BD12 holds "0002" or "0039", the values in
                // maHoanXuatKhau and maHoanDuAnDT. For example, 250000000 is marked under "0002"
                // and accepted under any other code.
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                int rowIndexStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                for (int idxRow = 0; idxRow < tableInfo.RowsValues.Count; idxRow++)
                {
                    double tiennop = ConvertHelpers.ConvertToDouble(sheetView.Cells[rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("V") - 1].Value);
                    string maLoai = sheetView.Cells[CellId_MaLoaiHT[1], CellId_MaLoaiHT[0]].Text;
                    HTKKFile.RemoveValidate(sheetView, rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("V") - 1);
                    if (tiennop < 300000000 && (maLoai.Equals("0002") || maLoai.Equals("0039")))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("V") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_17")));
                        maxLevelValidate = 2;
                    }
                }
                // Table 1 rows are checked one by one. Every checked cell's mark is cleared first,
                // so a row emptied since the last run loses all its marks.
                HTKKCMCTableInfo tableInfoValidate = sheetInfo.Tables[1];
                rowIndexStart = tableInfoValidate.Location.DataLocationTemplateRowStart - 1;
                for (int idxRow = 0; idxRow < tableInfoValidate.RowsValues.Count; idxRow++)
                {
                    string cell_SoHoaDon = sheetView.Cells[rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("D") - 1].Text;
                    string cell_NgayLap = sheetView.Cells[rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("J") - 1].Text;
                    string cell_TenSanPham = sheetView.Cells[rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("Q") - 1].Text;
                    string cell_SoLuong = sheetView.Cells[rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("W") - 1].Text;
                    string cell_DonVi = sheetView.Cells[rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("AC") - 1].Text;
                    string cell_Loai = sheetView.Cells[rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("AH") - 1].Text;
                    string cell_TenNguoiMua = sheetView.Cells[rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("AM") - 1].Text;
                    double cell_TienHoaHong = ConvertHelpers.ConvertToDouble(sheetView.Cells[rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("AP") - 1].Value);
                    string cell_TenNgoaiTe = sheetView.Cells[rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("AU") - 1].Text;
                    HTKKFile.RemoveValidate(sheetView, rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("D") - 1);
                    HTKKFile.RemoveValidate(sheetView, rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("J") - 1);
                    HTKKFile.RemoveValidate(sheetView, rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("Q") - 1);
                    HTKKFile.RemoveValidate(sheetView, rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("W") - 1);
                    HTKKFile.RemoveValidate(sheetView, rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("AC") - 1);
                    HTKKFile.RemoveValidate(sheetView, rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("AH") - 1);
                    HTKKFile.RemoveValidate(sheetView, rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("AM") - 1);
                    HTKKFile.RemoveValidate(sheetView, rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("AP") - 1);
                    HTKKFile.RemoveValidate(sheetView, rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("AU") - 1);
                    // A row counts as blank, and is skipped, only when D, J, Q, W, AC, AH, AM and
                    // AU are all empty and AP converts to 0.
                    if (string.IsNullOrEmpty(cell_SoHoaDon) && string.IsNullOrEmpty(cell_NgayLap) && string.IsNullOrEmpty(cell_TenSanPham) && string.IsNullOrEmpty(cell_SoLuong) && string.IsNullOrEmpty(cell_DonVi) && string.IsNullOrEmpty(cell_Loai) && string.IsNullOrEmpty(cell_TenNguoiMua) && cell_TienHoaHong == 0 && string.IsNullOrEmpty(cell_TenNgoaiTe))
                    {
                        //Bỏ qua TH bỏ trống
                    }
                    else
                    {
                        // A row with any content must have D, Q, W, AC, AH and AM filled, while J,
                        // AP and AU count only toward the blank test. D is also passed through
                        // ValidateBase.CheckMaSoThue, with E_49 on failure.
                        if (string.IsNullOrEmpty(cell_SoHoaDon))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_18")));
                            maxLevelValidate = 2;
                        }
                        else
                        {
                            if (!ValidateBase.CheckMaSoThue(cell_SoHoaDon.Trim()))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_49")));
                                maxLevelValidate = 2;
                            }
                        }
                        if (string.IsNullOrEmpty(cell_TenSanPham))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_18")));
                            maxLevelValidate = 2;
                        }
                        if (string.IsNullOrEmpty(cell_SoLuong))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("W") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_18")));
                            maxLevelValidate = 2;
                        }
                        if (string.IsNullOrEmpty(cell_DonVi))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("AC") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_18")));
                            maxLevelValidate = 2;
                        }
                        if (string.IsNullOrEmpty(cell_Loai))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("AH") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_18")));
                            maxLevelValidate = 2;
                        }
                        if (string.IsNullOrEmpty(cell_TenNguoiMua))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_18")));
                            maxLevelValidate = 2;
                        }
                    }

                    // The tongCot7 and tongCot6 static cells are compared inside the row loop. The
                    // check repeats once per table 1 row and does not run when that table has no
                    // rows. A tongCot7 greater than tongCot6 is marked with E_54 after
                    // RemoveValidateBackGround clears the old mark. A path that no static cell has
                    // makes Find return null, and the next access throws.
                    HTKKCMCCellInfo tongCot7_1_1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/BuTruChoKhoanPNop/tongCot7"));
                    HTKKCMCCellInfo tongCot6_1_2 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/TTinDNHT/tongCot6"));

                    double tGTGT = ConvertHelpers.ConvertToDouble(tongCot7_1_1.Value);
                    double tEdocs = ConvertHelpers.ConvertToDouble(tongCot6_1_2.Value);

                    HTKKFile.RemoveValidateBackGround(sheetView, tongCot7_1_1.CellTemplate.RowIndex - 1, tongCot7_1_1.CellTemplate.ColIndex - 1);
                    if (tGTGT > tEdocs)
                    {                        
                        HTKKFile.SetNodeBackGroundPink(sheetView, tongCot7_1_1.CellTemplate.RowIndex - 1, tongCot7_1_1.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_54")));
                        maxLevelValidate = 2;
                    }

                    #region kiem tra ngay
                    // AM is read again as the row's period text, and BA picks its format. M must
                    // form a date once "01/" is put in front, D must be a full date, and Y or any
                    // other flag is not checked.
                    string tenNgayThanhTien = sheetView.Cells[rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("AM") - 1].Text;
                    if (!string.IsNullOrEmpty(tenNgayThanhTien))
                    {
                        string cell_NgayThanhTien = sheetView.Cells[rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("BA") - 1].Text;
                        HTKKCMCCellInfo SYNEVELNgayLenBang = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayKy"));

                        // This clear cannot undo the empty-AM mark set above, because the block
                        // runs only when AM has text.
                        HTKKFile.RemoveValidate(sheetView, rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("AM") - 1);
                        if (cell_NgayThanhTien == "M")
                        {
                            if (ConvertHelpers.ConvertToDateTime("01/" + tenNgayThanhTien, "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_52")));
                                maxLevelValidate = 2;
                            }
                        }
                        else if (cell_NgayThanhTien == "D")
                        {
                            if (ConvertHelpers.ConvertToDateTime(tenNgayThanhTien, "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_52")));
                                maxLevelValidate = 2;
                            }
                        }
                        else if (cell_NgayThanhTien == "Q")
                        {
                            // The quarter is checked through its first month, which is quarter
                            // times three minus two, the same as in CellChange_0.
                            if (ConvertHelpers.ConvertToDateTime("01/" + (ConvertHelpers.ConvertToInt(tenNgayThanhTien.Split('/')[0].Replace("Q", ""), 0) * 3 - 2).ToString().PadLeft(2, '0') + "/" + tenNgayThanhTien.Split('/')[1], "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, rowIndexStart + idxRow, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_52")));
                                maxLevelValidate = 2;
                            }
                        }
                    }
                    #endregion
                }
                // TabStrip[0] is the tab of Sheets[0], the only sheet this class reads.
                if (maxLevelValidate == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (maxLevelValidate == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region read catelogue from xml file
        /// <summary>
        /// Hàm lấy danh mục lý do hoàn thuế
        /// </summary>
        public List<string> GetDM(string fileDmThue, string loaiHT)
        {
            try
            {
                // Returns null, not an empty list, when the file is missing or any step throws. An
                // existing file with no matching items gives an empty list.
                List<string> listLyDoHoanThue = new List<string>();
                System.Xml.XmlDocument docNuoc = new System.Xml.XmlDocument();
                // With XmlResolver set to null, the load does not resolve external DTDs or
                // entities.
                docNuoc.XmlResolver = null;
                if (!File.Exists(fileDmThue))
                    return null;

                docNuoc.Load(fileDmThue);
                XmlNodeList nLyDoHoanThue = docNuoc.GetElementsByTagName("Item");
                foreach (XmlNode Node in nLyDoHoanThue)
                {
                    // Each Item's Value attribute is split on "###". When the first part equals
                    // loaiHT, the third part is collected, so "X###Y###Z" with loaiHT "X" adds
                    // "Z". An Item without a Value attribute, or a matching one with fewer than
                    // three parts, throws, and the whole call returns null.
                    string value_ = Node.Attributes["Value"].Value;
                    string[] temp = Regex.Split(value_, "###");
                    string code_ = temp[0];
                    string name_ = "";

                    if (code_ == loaiHT)
                    {
                        name_ = temp[2];
                        listLyDoHoanThue.Add(name_);
                    }
                }
                return listLyDoHoanThue;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Looks up one record of DK_Ma_du_an_DT_100.xml in the folder named by headerInfo.mst
        /// under HTKKConfig.DATAFILES. It returns the split fields of the first RowData whose
        /// second "###" field equals maDADT. It returns null when the file is absent or nothing
        /// matches, and errors are logged and rethrown to AutoBindData_0.
        /// </summary>
        private string[] getTTDuAnDT(string maDADT, HTKKHeaderInfo headerInfo)
        {
            try
            {
                string owner = HTKKConfig.DATAFILES + "\\" + headerInfo.mst;
                string path = owner + "\\DK_Ma_du_an_DT_100.xml";
                if (System.IO.File.Exists(path))
                {
                    System.Xml.XmlDataDocument docdmuser = new System.Xml.XmlDataDocument();
                    docdmuser.XmlResolver = null;
                    // The stream is opened read-only, and the using block closes it as soon as the
                    // document is loaded.
                    using (System.IO.FileStream fsuser = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        docdmuser.Load(fsuser);
                    }

                    System.Xml.XmlNodeList n1 = docdmuser.GetElementsByTagName("RowData");
                    foreach (System.Xml.XmlNode nod1 in n1)
                    {
                        string value_1 = nod1.InnerText;
                        // "###" has no regular-expression meaning, so Regex.Split cuts exactly at
                        // each triple hash. A record with fewer than two fields makes tempuser[1]
                        // throw.
                        string[] tempuser = System.Text.RegularExpressions.Regex.Split(value_1, "###");
                        if (tempuser[1] == maDADT)
                        {
                            return tempuser;
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
