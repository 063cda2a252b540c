/*
 * After an XML import, FinishImportXML writes the tax department code and name onto the first
 * sheet. It then makes two passes over each table of the second sheet. The first pass groups each
 * row that has a value in column AA under the closest earlier row that has AA empty and G
 * unticked. It writes group codes such as "1.2" for the parent and "1_1" for a child into column
 * AL, and puts a computed amount and month count into AS and AK. The second pass sums each
 * parent's child amounts from AE back into the parent row and fills the dicTongCT20a field;
 * getValueCot20a supplies the fractional month arithmetic for both passes. ExportXML_0 adjusts the
 * period node before export, and GetRowDelete reads the AL codes to record unmatched groups in
 * deletedContracts.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread.CellType;
using System.Security;

namespace TAX.HTKK.Business
{
    public partial class CT20aReportLoader
    {
        #region "FinishImportXML"
        /// <summary>
        /// Xử lý hậu import xml lên tờ khai
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // The spread's sheet index 1 and SheetInfos[1] describe the same second sheet;
                // despite its name, sheet0 refers to that second sheet, not to sheet 0.
                SheetView sheet0 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sh00 = ToKhaiInfo.SheetInfos[1];
                List<int> lstRowRemove = new List<int>();
                Dictionary<string, String> dicTemp = new Dictionary<string, string>();
                DateTime ngayKhoiTao = new DateTime(1990, 10, 10);

                // The tax office code is found among the first sheet's static cells by its XML
                // path. When that cell is absent or empty, the whole department block is skipped.
                HTKKCMCCellInfo staticCodeSheet1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CQTGhiThongTin/maCQTQLyKThu"));

                if (staticCodeSheet1 != null && !HTKKFormater.isNullString(staticCodeSheet1.Value))
                {
                    string maCQT = staticCodeSheet1.Value;
                    //lấy mã cục
                    string macucthue = "";
                    string tencucthue = "";
                    // The department code is the office code's first three characters followed by
                    // "00", so "10101" gives "10100". A code shorter than three characters makes
                    // Substring throw, which the outer catch logs and rethrows.
                    macucthue = maCQT.Substring(0, 3) + "00";
                    // The name comes from the first entry whose value equals the department code
                    // and whose key has no " - " separator. If nothing matches, the name stays
                    // empty and that empty text is still written.
                    foreach (KeyValuePair<string, string> item in HTKKWinDictionaryDiaDanh.CoQuanThueCapCuc)
                    {
                        if (item.Value == macucthue && item.Key.IndexOf(" - ") == -1)
                        {
                            tencucthue = item.Key;
                            break;
                        }
                    }

                    #region Lấy thông tin Cục thuế (Code, Name)
                    // Both target cells are found by path among the first sheet's static cells and
                    // must exist, because their templates are dereferenced below.
                    HTKKCMCCellInfo maCucThue = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("null_3"));
                    HTKKCMCCellInfo tenCucThue = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("null_2"));

                    // CellTemplate positions are 1-based, hence the -1 for the 0-based Cells
                    // indexer.
                    winFpSpread.Sheets[0].Cells[maCucThue.CellTemplate.RowIndex - 1, maCucThue.CellTemplate.ColIndex - 1].Text = macucthue;
                    winFpSpread.Sheets[0].Cells[tenCucThue.CellTemplate.RowIndex - 1, tenCucThue.CellTemplate.ColIndex - 1].Text = tencucthue;
                    #endregion
                }

                #region Xử lý data cột AL trên sheet 2
                // These column numbers are treated as 1-based. Every direct Cells access subtracts
                // 1, while GetValueCustom receives them unadjusted together with the 1-based row
                // StartRow + i.
                int col1 = HTKKFile.ColumnLettersToIndex("E");
                int col2 = HTKKFile.ColumnLettersToIndex("F");
                int col3 = HTKKFile.ColumnLettersToIndex("G");
                int col4 = HTKKFile.ColumnLettersToIndex("H");
                int col5 = HTKKFile.ColumnLettersToIndex("I");
                int col6 = HTKKFile.ColumnLettersToIndex("J");
                int col7 = HTKKFile.ColumnLettersToIndex("K");
                int col8 = HTKKFile.ColumnLettersToIndex("N");
                int col9 = HTKKFile.ColumnLettersToIndex("P");
                int col10 = HTKKFile.ColumnLettersToIndex("S");
                int col11 = HTKKFile.ColumnLettersToIndex("T");
                int col12 = HTKKFile.ColumnLettersToIndex("U");
                int col13 = HTKKFile.ColumnLettersToIndex("V");
                int col14 = HTKKFile.ColumnLettersToIndex("W");
                int col15 = HTKKFile.ColumnLettersToIndex("X");
                int col16 = HTKKFile.ColumnLettersToIndex("Y");
                int col17 = HTKKFile.ColumnLettersToIndex("Z");
                int col18 = HTKKFile.ColumnLettersToIndex("AA");
                int col19 = HTKKFile.ColumnLettersToIndex("AB");
                int col20 = HTKKFile.ColumnLettersToIndex("AC");
                int col21 = HTKKFile.ColumnLettersToIndex("AD");
                int col22 = HTKKFile.ColumnLettersToIndex("AE");
                int col23 = HTKKFile.ColumnLettersToIndex("AF");
                int col24 = HTKKFile.ColumnLettersToIndex("AG");
                int col25 = HTKKFile.ColumnLettersToIndex("AI");
                int col26 = HTKKFile.ColumnLettersToIndex("AJ");
                int col27 = HTKKFile.ColumnLettersToIndex("AL");
                // Each table is processed on its own: group counters and parent dates start afresh
                // for every table.
                for (int k = 0; k < sh00.Tables.Count; k++)
                {
                    HTKKCMCTableInfo tb = sh00.Tables[k];
                    HTKKCMCDataLocation lc = tb.Location;
                    // StartRow is the 1-based sheet row of the table's first data row, so data row
                    // i sits at 0-based row StartRow + i - 1.
                    int StartRow = lc.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> lstRowValue = tb.RowsValues;
                    Dictionary<string, String> dicColA = new Dictionary<string, string>();
                    // temp counts parent rows and is the group number, temp1 counts children of
                    // the current parent, and tempI holds the current parent's 1-based row.
                    int temp = 0;
                    int temp1 = 0;
                    int tempI = 0;
                    tempI = StartRow;

                    //DateTime
                    DateTime dateMCol11 = DateTime.Now;
                    DateTime dateMCol12 = DateTime.Now;
                    double val = 0;

                    // Each row is read in full, but this pass uses only columns G, Y, Z, AA, AB
                    // and AL (and AE when isDataVB6 is set).
                    for (int i = 0; i < lstRowValue.Count; i++)
                    {
                        string valMaKB = sheet0.Cells[StartRow + i - 1, col1 - 1].Text.Trim();
                        string valChkCucThueQL = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col2, "0");
                        string valChkHDMua = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col3, "2");
                        string valTiLe = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col4, "0");
                        string valMaQuocGia = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col5, "2");
                        string valSoHopDong = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col6, "2");
                        string valLoaiNgoaiTe = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col7, "0");
                        string valNgayHieuLucHDong = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col8, "14");
                        string valTiGiaTH = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col9, "0");
                        string valDoanhThuTheoHD = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col10, "2");
                        string valNgayKyHD = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col11, "0");
                        string valHinhThucTT = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col12, "NumberCellType");
                        string valKyThanhToan = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col13, "NumberCellType");
                        string valThongBaoPhatSinh = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col14, "NumberCellType");
                        string valSoThang = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col15, "2");
                        string valNgayBatDauThue = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col16, "14");
                        string valNgayKetThucThue = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col17, "14");
                        string valGiaTriPhatSinh = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col18, "NumberCellType");
                        string valGiaTriCot19 = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col19, "NumberCellType");
                        string valSoPhaiPhanBo = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col20, "NumberCellType");
                        string valGiaiTrinh = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col21, "NumberCellType");
                        string valGiaTriCot20 = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col22, "NumberCellType");
                        string valNgayNopHoSo = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col23, "NumberCellType");
                        string valTinhVaoChiPhi = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col24, "NumberCellType");
                        string valKeyNgayPs = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col25, "0");
                        string valKetNgayHH = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col26, "0");
                        string valMaDongXacDinh = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col27, "0");

                        #region "Xử lý điều kiện tính giá trị cột 20 sheet 2"

                        if (HTKKFormater.isNullString(valGiaTriPhatSinh) == true)
                        {
                            // A row with AA empty and G not converting to true opens a new group.
                            // A row with AA empty and G true is neither parent nor child and
                            // leaves the current group as it was.
                            if (ConvertHelpers.ConvertToBool(valChkHDMua) == false)
                            {
                                tempI = StartRow + i;
                                temp++;
                                temp1 = 0;
                                dateMCol11 = ConvertHelpers.ConvertToDateTime(valNgayBatDauThue, "dd/MM/yyyy");
                                dateMCol12 = ConvertHelpers.ConvertToDateTime(valNgayKetThucThue, "dd/MM/yyyy");
                            }
                        }
                        else
                        {
                            // A row with AA filled joins the current group only if its range lies
                            // inside the parent's: its start is not before the parent start and
                            // its end is not after the parent end.
                            if ((DateTime.Compare(ConvertHelpers.ConvertToDateTime(valNgayBatDauThue, "dd/MM/yyyy"), dateMCol11) >= 0) && (DateTime.Compare(ConvertHelpers.ConvertToDateTime(valNgayKetThucThue, "dd/MM/yyyy"), dateMCol12) <= 0))
                            {
                                // tempI < StartRow + i requires the parent to lie above this row.
                                // Example: with the first parent on the first data row, its first
                                // child gets "1_1" and the parent "1.1"; a second child gets "1_2"
                                // and the parent is rewritten to "1.2", so the parent ends up
                                // holding its child count.
                                if (i > 0 && tempI >= StartRow && tempI < (StartRow + i))
                                {
                                    temp1++;
                                    sheet0.Cells[StartRow + i - 1, col27 - 1].Text = temp.ToString() + "_" + temp1.ToString();
                                    sheet0.Cells[tempI - 1, col27 - 1].Text = temp.ToString() + "." + temp1.ToString();
                                }
                            }
                        }
                        #endregion

                        //Tạm thời tính cột giá trị 20a
                        string colA = valNgayBatDauThue.Replace("/", "") + valNgayKetThucThue.Replace("/", "");
                        DateTime temp0 = ConvertHelpers.ConvertToDateTime(valNgayBatDauThue, "dd/MM/yyyy");
                        DateTime temp2 = ConvertHelpers.ConvertToDateTime(valNgayKetThucThue, "dd/MM/yyyy");
                        // isDataVB6 is a field set outside this method. When it is true, AS just
                        // copies AE and AK is left as it was.
                        if (!isDataVB6)
                        {
                            // AS receives the rate from AB times the month count, and AK receives
                            // the month count itself through val. AL is read at this moment: for a
                            // child it holds the code just written, while for a parent it still
                            // holds whatever it had before its children are reached.
                            sheet0.Cells[StartRow + i - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = getValueCot20a(temp0, temp2, dateMCol11, dateMCol12, ConvertHelpers.ConvertToDouble(valGiaTriCot19), sheet0.Cells[StartRow + i - 1, col27 - 1].Text, out val);
                            sheet0.Cells[StartRow + i - 1, HTKKFile.ColumnLettersToIndex("AK") - 1].Value = val;
                        }
                        else
                        {
                            sheet0.Cells[StartRow + i - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = sheet0.Cells[StartRow + i - 1, col22 - 1].Value;
                        }
                    }

                    // Both totals dictionaries are fields recreated for each table, so after the
                    // outer loop they hold only the last table's data.
                    dicTongCT20a = new Dictionary<string, double[]>();
                    dicTongCT20 = new Dictionary<string, double[]>();
                    // The parent dates restart from the current time because the second pass
                    // tracks parents again on its own.
                    dateMCol11 = DateTime.Now;
                    dateMCol12 = DateTime.Now;
                    for (int i = 0; i < lstRowValue.Count; i++)
                    {
                        string valMaKB = sheet0.Cells[StartRow + i - 1, col1 - 1].Text.Trim();
                        string valChkCucThueQL = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col2, "0");
                        string valChkHDMua = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col3, "2");
                        string valTiLe = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col4, "0");
                        string valMaQuocGia = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col5, "2");
                        string valSoHopDong = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col6, "2");
                        string valLoaiNgoaiTe = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col7, "0");
                        string valNgayHieuLucHDong = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col8, "14");
                        string valTiGiaTH = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col9, "0");
                        string valDoanhThuTheoHD = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col10, "2");
                        string valNgayKyHD = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col11, "0");
                        string valHinhThucTT = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col12, "NumberCellType");
                        string valKyThanhToan = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col13, "NumberCellType");
                        string valThongBaoPhatSinh = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col14, "NumberCellType");
                        string valSoThang = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col15, "2");
                        string valNgayBatDauThue = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col16, "14");
                        string valNgayKetThucThue = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col17, "14");
                        string valGiaTriPhatSinh = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col18, "NumberCellType");
                        string valGiaTriCot19 = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col19, "NumberCellType");
                        string valSoPhaiPhanBo = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col20, "NumberCellType");
                        string valGiaiTrinh = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col21, "NumberCellType");
                        string valGiaTriCot20 = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col22, "NumberCellType");
                        string valNgayNopHoSo = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col23, "NumberCellType");
                        string valTinhVaoChiPhi = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col24, "NumberCellType");
                        string valKeyNgayPs = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col25, "0");
                        string valKetNgayHH = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col26, "0");
                        string valMaDongXacDinh = GeneralFunctions.GetValueCustom(sheet0, StartRow + i, col27, "0");

                        #region "Xử lý trùng HĐ phát sinh thêm mới"
                        // Only a parent code such as "1.2" has a "." after its first character;
                        // such a row gets its AE total rebuilt from its children.
                        if (!HTKKFormater.isNullString(valMaDongXacDinh) && valMaDongXacDinh.IndexOf(".") > 0)
                        {
                            // The formula is cleared first so that AE holds the plain value
                            // written below instead of recomputing over it.
                            sheet0.Cells[StartRow + i - 1, col22 - 1].Formula = "";
                            string[] strMaDongXacDinh = valMaDongXacDinh.Split('.');

                            // The part after the "." is the child count. If it cannot be parsed it
                            // becomes 0, and the parent's AE and AS end up 0.
                            int dongCuoi = ConvertHelpers.ConvertToInt(strMaDongXacDinh[1], 0);

                            #region "Lấy vùng dữ liệu cột 20 sheet 1"
                            HTKKCMCSheetInfo sh01 = ToKhaiInfo.SheetInfos[1];
                            HTKKCMCTableInfo tb1 = sh01.Tables[0];
                            HTKKCMCDataLocation tt1 = tb1.Location;
                            int sSheet1 = tt1.DataLocationTemplateRowStart;
                            #endregion

                            sheet0.Cells[StartRow + i - 1, col22 - 1].Value = 0;
                            double tempSum2 = 0;
                            // The children are taken to be the dongCuoi rows directly below the
                            // parent, and z counts back from the last of them. Example: AE values
                            // 100.4 and 200.3 give 300.7, written as 301 to both AS and AE; the AS
                            // value set inside the loop is overwritten after it.
                            for (int z = dongCuoi; z > 0; z--)
                            {
                                tempSum2 = tempSum2 + ConvertHelpers.ConvertToDouble(sheet0.Cells[StartRow + i + z - 1, col22 - 1].Value);
                                sheet0.Cells[StartRow + i - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = sheet0.Cells[StartRow + i - 1, col22 - 1].Value;

                            }
                            sheet0.Cells[StartRow + i - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = Math.Round(tempSum2, 0);
                            sheet0.Cells[StartRow + i - 1, col22 - 1].Value = Math.Round(tempSum2, 0);
                        }

                        // The totals key is E followed by both dates with slashes removed: E "5"
                        // with 01/01/2023 to 31/12/2023 gives "50101202331122023". Rows sharing a
                        // key overwrite one another.
                        string colA = valMaKB + valNgayBatDauThue.Replace("/", "") + valNgayKetThucThue.Replace("/", "");
                        if (!HTKKFormater.isNullString(valGiaTriPhatSinh))
                        {
                            // The amount is recomputed against this pass's parent dates. The
                            // stored array holds E as a number, AA as a number, the amount, and a
                            // fixed 0.
                            double s0 = getValueCot20a(ConvertHelpers.ConvertToDateTime(valNgayBatDauThue, "dd/MM/yyyy"), ConvertHelpers.ConvertToDateTime(valNgayKetThucThue, "dd/MM/yyyy"), dateMCol11, dateMCol12, ConvertHelpers.ConvertToDouble(valGiaTriCot19), valMaDongXacDinh, out val);

                            double[] arrVal = new double[4] { ConvertHelpers.ConvertToDouble(valMaKB), ConvertHelpers.ConvertToDouble(valGiaTriPhatSinh), s0, 0 };
                            AddOrUpdateDicArr(dicTongCT20a, colA, arrVal);
                        }
                        else if (ConvertHelpers.ConvertToBool(valChkHDMua) == false)
                        {
                            // A parent's dates are taken only after its own row has been handled,
                            // so they apply to the rows that follow it.
                            dateMCol11 = ConvertHelpers.ConvertToDateTime(valNgayBatDauThue, "dd/MM/yyyy");
                            dateMCol12 = ConvertHelpers.ConvertToDateTime(valNgayKetThucThue, "dd/MM/yyyy");
                        }
                        #endregion
                    }
                    // ButtonClick_1 runs once per table and receives the table's 0-based start row
                    // and the 0-based index of column G.
                    ButtonClick_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, StartRow - 1, col3 - 1);
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Any failure is logged under this method's name and rethrown to the caller.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Lấy giá trị Cột 20a (PNTT01-1/NCKT-283)
        /// </summary>
        /// <param name="dateCol17">Ngày bắt đầu thuê</param>
        /// <param name="dateCol18">Ngày kết thúc thuê</param>
        /// <param name="dateNamDau">Ngày bắt đầu của dòng gốc</param>
        /// <param name="dateNamCuoi">Ngày kết thúc của dòng gốc</param>
        /// <param name="valueCot19">Giá trị nhân với số tháng</param>
        /// <param name="valueDongTuSinh">Mã dòng xác định</param>
        /// <param name="soThang">Số tháng tính được</param>
        public static double getValueCot20a(DateTime dateCol17, DateTime dateCol18, DateTime dateNamDau, DateTime dateNamCuoi, double valueCot19, string valueDongTuSinh, out double soThang)//cot20a
        {
            // The result is the month count times valueCot19, and soThang returns the month count.
            // The first condition below that holds, checked in order, decides which formula is
            // used.
            double cot20a = 0;
            soThang = 0;
            try
            {
                String cot17Year = dateCol17.ToString("yyyy");
                String cot18Year = dateCol18.ToString("yyyy");
                //Từ ngày 1 đến ngày cuối tháng
                if (dateCol17.Day == 1 && dateCol18.Day == DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month))
                {
                    // Whole calendar months with both ends counted: 01/01/2023 to 31/03/2023 gives
                    // 0*12 + 3 - 1 + 1 = 3.
                    soThang = cot20a = (dateCol18.Year - dateCol17.Year) * 12 + dateCol18.Month - dateCol17.Month + 1;
                    cot20a = cot20a * valueCot19;
                }
                //Từ ngày bất kỳ không phải ngày 1 đến ngày liền trước của tháng sau
                else if (dateCol17.Day != 1 && dateCol18.Day != DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month) && (dateCol17.Day - dateCol18.Day == 1))
                {
                    // A range ending the day before the start day in a later month counts whole
                    // months only: 15/01/2023 to 14/04/2023 gives 3.
                    soThang = cot20a = (dateCol18.Year - dateCol17.Year) * 12 + dateCol18.Month - dateCol17.Month;
                    cot20a = cot20a * valueCot19;
                }
                //Trường hợp bắt đầu sinh trong năm hiện tại 
                else if (ConvertHelpers.ConvertToInt(cot18Year, 0) - ConvertHelpers.ConvertToInt(cot17Year, 0) == 0
                    && ConvertHelpers.ConvertToInt(dateNamDau.Day, 0) - ConvertHelpers.ConvertToInt(dateNamCuoi.Day, 0) > 0
                    && (!HTKKFormater.isNullString(valueDongTuSinh)))
                {
                    //Từ ngày bất kỳ đến ngày cuối tháng
                    if (dateCol17.Day != 1 && dateCol18.Day == DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month))
                    {
                        // This block is reached only when both dates share a year, the parent's
                        // start day is greater than its end day, and an AL code is given. The
                        // denominator is the parent's length in days over its two partial months.
                        // With parent 15/01/2023 to 14/04/2023 it is (31 - 15) + 14 + 1 = 31, so a
                        // row from 20/02/2023 to 31/03/2023 counts 1 + 12/31, about 1.39.
                        cot20a = (dateCol18.Year - dateCol17.Year) * 12 + dateCol18.Month - dateCol17.Month;
                        soThang = cot20a = cot20a + (double)((dateCol18.Day - dateCol17.Day) + 1) / ((DateTime.DaysInMonth(dateNamDau.Year, dateNamDau.Month) - dateNamDau.Day) + dateNamCuoi.Day + 1);
                        cot20a = cot20a * valueCot19;
                    }
                    //Từ ngày 1 đến ngày bất kỳ
                    else if (dateCol17.Day == 1 && dateCol18.Day != DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month))
                    {
                        // This uses the same denominator and counts days 1 through the end day.
                        // With the parent above, 01/02/2023 to 15/03/2023 gives 1 + 15/(17 + 14) =
                        // 1 + 15/31.
                        cot20a = (dateCol18.Year - dateCol17.Year) * 12 + dateCol18.Month - dateCol17.Month;
                        soThang = cot20a = cot20a + ((double)dateCol18.Day / ((DateTime.DaysInMonth(dateNamDau.Year, dateNamDau.Month) - dateNamDau.Day + 1) + dateNamCuoi.Day));
                        cot20a = cot20a * valueCot19;
                    }
                    //Phải phần bổ khác có dấu "."
                    else if (valueDongTuSinh.IndexOf(".") > -1)
                    {
                        // Only a parent row (code with ".") counts both end months in full. A
                        // child row ("_") that matches none of the inner cases is counted as in
                        // the mid-month cases below.
                        soThang = cot20a = (dateCol18.Year - dateCol17.Year) * 12 + (dateCol18.Month - dateCol17.Month) + 1;
                        cot20a = cot20a * valueCot19;
                    }
                    else if ((dateCol17.Day - dateCol18.Day) > 1)
                    {
                        // When the end day is more than one day before the start day, the result
                        // is the whole-month gap minus the missing days, taken as a share of the
                        // end month.
                        cot20a = (dateCol18.Year - dateCol17.Year) * 12 + dateCol18.Month - dateCol17.Month;
                        soThang = cot20a = cot20a - (((double)(dateCol17.Day - dateCol18.Day) - 1) / DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month));
                        cot20a = cot20a * valueCot19;
                    }
                    else
                    {
                        // Otherwise the days from start to end, inclusive, are added as a share of
                        // the end month's length.
                        cot20a = (dateCol18.Year - dateCol17.Year) * 12 + dateCol18.Month - dateCol17.Month;
                        soThang = cot20a = cot20a + (((double)dateCol18.Day - dateCol17.Day) + 1) / DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month);
                        cot20a = cot20a * valueCot19;
                    }
                }
                //Từ ngày bất kỳ không phải ngày 1 đến ngày nhỏ hơn ở tháng sau
                else if (dateCol17.Day != 1 && dateCol18.Day != DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month) && (dateCol17.Day - dateCol18.Day) > 1)
                {
                    // 20/01/2023 to 10/03/2023 gives 2 - (20 - 10 - 1)/31 = 2 - 9/31, about 1.71.
                    cot20a = (dateCol18.Year - dateCol17.Year) * 12 + dateCol18.Month - dateCol17.Month;
                    soThang = cot20a = cot20a - (((double)(dateCol17.Day - dateCol18.Day) - 1) / DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month));
                    cot20a = cot20a * valueCot19;
                }
                //Ngày kết thúc không nhỏ hơn ngày bắt đầu
                else if (dateCol17.Day != 1 && dateCol18.Day != DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month) && (dateCol17.Day - dateCol18.Day) < 1)
                {
                    // When the end day is on or after the start day: 10/01/2023 to 20/01/2023
                    // gives 0 + 11/31.
                    cot20a = (dateCol18.Year - dateCol17.Year) * 12 + dateCol18.Month - dateCol17.Month;
                    soThang = cot20a = cot20a + (((double)dateCol18.Day - dateCol17.Day) + 1) / DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month);
                    cot20a = cot20a * valueCot19;
                }
                //Từ ngày bất kỳ đến ngày cuối tháng
                else if (dateCol17.Day != 1 && dateCol18.Day == DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month) && (dateCol17.Day - dateCol18.Day) < 1)
                {
                    // 10/01/2023 to 31/03/2023 gives 2 + (31 - 10 + 1)/31 = 2 + 22/31.
                    cot20a = (dateCol18.Year - dateCol17.Year) * 12 + dateCol18.Month - dateCol17.Month;
                    soThang = cot20a = cot20a + ((double)(dateCol18.Day - dateCol17.Day) + 1) / DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month);
                    cot20a = cot20a * valueCot19;
                }
                //Từ ngày 1 đến ngày bất kỳ
                else if (dateCol17.Day == 1 && dateCol18.Day != DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month) && (dateCol17.Day - dateCol18.Day) < 1)
                {
                    // Both day values are converted to double so that the share is fractional:
                    // 01/01/2023 to 15/02/2023 gives 1 + 15/28.
                    soThang = cot20a = (dateCol18.Year - dateCol17.Year) * 12 + dateCol18.Month - dateCol17.Month + (ConvertHelpers.ConvertToDouble1(dateCol18.Day) / ConvertHelpers.ConvertToDouble1(DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month)));
                    cot20a = cot20a * valueCot19;
                }
                //Trường hợp còn lại
                else
                {
                    // After the branches above, only a start that is not the 1st, ending on a
                    // month's last day whose number is below the start day, gets here. For
                    // example, 31/01/2023 to 30/04/2023 counts 4 whole months.
                    soThang = cot20a = (dateCol18.Year - dateCol17.Year) * 12 + dateCol18.Month - dateCol17.Month + 1;
                    cot20a = cot20a * valueCot19;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the caller gets whatever amount and month
                // count were reached, 0 if none.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return cot20a;
        }
        #endregion

        #region "ExportXML"
        /// <summary>
        /// Bổ sung các thông tin vào node xml trước khi export
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode, HTKKHeaderInfo header)
        {
            try
            {

                // The period node is adjusted for every period kind except "Y"; FillDataMstCu runs
                // in either case.
                if (!PeriodInfo.KieuKy.Equals("Y"))
                {
                    string tuNgay = PeriodInfo.TuNgay;
                    // TuNgay is split as day/month/year. Without a "/" after its first character,
                    // the period node keeps its existing text.
                    if (!HTKKFormater.isNullString(tuNgay) && tuNgay.IndexOf("/") > 0)
                    {
                        string[] arrTuNgay = tuNgay.Split('/');//0 ngay 1 thang 2 nam
                        string ngayKyVB6 = "01/01";
                        // The month and year from TuNgay are passed to GetQuyByNamTC with "01/01"
                        // as the year start. The period text becomes its first two entries joined
                        // by "/", and a null list leaves the node unchanged.
                        List<string> lstNgayBatDau = GeneralFunctions.GetQuyByNamTC(ConvertHelpers.ConvertToInt(arrTuNgay[1], 0), ConvertHelpers.ConvertToInt(arrTuNgay[2], 0), ngayKyVB6);
                        if (lstNgayBatDau != null)
                        {
                            // SecurityElement.Escape replaces XML special characters. The node
                            // path must exist: SelectSingleNode returns null otherwise, and the
                            // assignment throws into the catch below.
                            xmlNode.SelectSingleNode("HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kyKKhai").InnerText = SecurityElement.Escape((lstNgayBatDau[0] + "/" + lstNgayBatDau[1]));
                        }
                    }
                }

                GeneralFunctions.FillDataMstCu(xmlNode);
            }
            catch (Exception ex)
            {
                // Failures are logged and rethrown to the caller.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region "UltilsNCKT283"
        /// <summary>
        /// Hàm thêm vào dic mảng double
        /// </summary>
        public static void AddOrUpdateDicArr(Dictionary<string, Double[]> dic, String key, Double[] newValue)
        {
            // Last write wins: an existing key has its array replaced, not merged. The array
            // itself is stored, so later changes to it by the caller show through the dictionary.
            try
            {
                Double[] oldValue;
                if (dic.TryGetValue(key, out oldValue))
                {
                    dic[key] = newValue;
                }
                else
                {
                    dic.Add(key, newValue);
                }
            }
            catch (Exception ex)
            {
                // Failures, such as a null dictionary or key, are only logged, and the call
                // returns normally.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Thêm vào từ điển của string, double
        /// </summary>
        public static void AddOrUpdateDicStrDouble(Dictionary<string, double> dic, string key, double newValue)
        {
            // This applies the same insert-or-replace rule to single values: an existing value is
            // overwritten, not added to.
            try
            {
                double oldValue;
                if (dic.TryGetValue(key, out oldValue))
                {
                    dic[key] = newValue;
                }
                else
                {
                    dic.Add(key, newValue);
                }
            }
            catch (Exception ex)
            {
                // As above, failures are only logged and do not reach the caller.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Lấy danh sách hợp đồng mà dòng trên sheet B01-2 có C = 1 nhưng dòng sheet B01_1 thì không có -> loại bỏ
        /// </summary>
        public void GetRowDelete(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // It reads the AL group codes that FinishImportXML writes and only adds entries to the
            // deletedContracts field, so codes recorded by earlier calls stay there.
            try
            {
                int col26 = HTKKFile.ColumnLettersToIndex("AL");
                SheetView sheet0 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sh01 = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tb1 = sh01.Tables[0];
                HTKKCMCDataLocation tt1 = tb1.Location;
                // The first table of the second sheet is checked; row i of it sits at 0-based
                // sheet row eSheet1 + i - 1.
                int eSheet1 = tt1.DataLocationTemplateRowStart;

                for (int i = 0; i < tb1.RowsValues.Count; i++)
                {
                    string check = sheet0.Cells[eSheet1 + i - 1, col26 - 1].Text;

                    // Rows with an empty AL belong to no group and are skipped.
                    if (HTKKFormater.isNullString(check))
                    {
                        continue;
                    }

                    // For a parent "n.c", the children counted are the rows below with text
                    // starting with "n_". Counting stops at the first empty AL cell. If the count
                    // differs from c, the parent is marked for deletion.
                    if (check.IndexOf(".") > -1)
                    {
                        bool flag = false;
                        // Example: for "2.3", check1 is 3, so exactly three rows below must hold
                        // codes starting with "2_" before the first empty AL.
                        int check1 = ConvertHelpers.ConvertToInt(check.Split('.')[1], 0);
                        int check2 = 0;

                        for (int j = i + 1; j < tb1.RowsValues.Count; j++)
                        {
                            string str = sheet0.Cells[eSheet1 + j - 1, col26 - 1].Text;

                            if (HTKKFormater.isNullString(str))
                            {
                                break;
                            }

                            // The group number is matched together with the "_" separator, so
                            // parent "1" does not match child codes of groups 10 to 19.
                            if (str.StartsWith(check.Split('.')[0] + "_"))
                                check2++;
                        }

                        // On a mismatch the parent code is recorded with the value "1" through
                        // HTKKFile.AddOrUpdateDicStr.
                        if (check1 != check2)
                            HTKKFile.AddOrUpdateDicStr(deletedContracts, check, "1");
                    }
                    else if (check.IndexOf("_") > -1)
                    {
                        bool flag = false;

                        // A child scans every earlier row, skipping empty ones, for text that
                        // starts with its group number. The prefix is matched without a separator,
                        // so any earlier code beginning with those digits counts, including a
                        // sibling such as "1_1" for "1_2".
                        for (int j = 0; j < i; j++)
                        {
                            string str = sheet0.Cells[eSheet1 + j - 1, col26 - 1].Text;

                            if (HTKKFormater.isNullString(str))
                            {
                                continue;
                            }

                            if (str.StartsWith(check.Split('_')[0]))
                            {
                                flag = true;
                                break;
                            }
                        }

                        // A child with no such earlier row is recorded under its own code.
                        if (!flag)
                            HTKKFile.AddOrUpdateDicStr(deletedContracts, check, "1");

                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and rethrown to the caller.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
    }
}
