/*
 * Fills the sheets of a refund request spreadsheet with values taken from the period, header and
 * declaration data. AutoBindData_N works on Sheets[N]. Every one of these methods has the same
 * parameter list, and each logs any exception under its own name and then rethrows it.
 * AutoBindData_0 does the most work. It writes the from/to period cells and their month or quarter
 * bounds, and unlocks the cells for how and where the money is received. It also fills the reason
 * combo box, the location and tax-office cells, and the date masks of the 01_DNHT_II table.
 * Finally it sets which project rows are visible and writes the investment project details.
 * AutoBindData_1 and AutoBindData_2 number the rows of their sheet's first table. Those two and
 * the remaining methods also stamp today's date into one cell through setDateCell.
 */
using System;
using System.Reflection;
using FarPoint.Win.Spread;
using System.Collections.Generic;
using System.Windows.Forms;
using FarPoint.Win.Spread.CellType;
using System.Drawing;
using System.IO;
using TAX.HTKK.Utilities.Core;
using System.Linq;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities;
using Newtonsoft.Json;

namespace TAX.HTKK.Business
{
    partial class DirectRefundForm
    {
        #region "bindata01"
        /// <summary>
        /// Binds sheet 0. The outer try logs and rethrows. The inner try covers the period cells
        /// and the receiving-method cells. A failure there is only logged, so the rest of the
        /// method still runs. Such a failure could be a bad month string or a path lookup that
        /// finds nothing.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                SheetView sheet01 = winFpSpread.Sheets[0];
                // The code in KieuKyHoanThue picks month ("M") or quarter ("Q") for each end of
                // the period. "1" makes both ends months and "2" makes both quarters. "3" gives a
                // month start and a quarter end, and "4" gives a quarter start and a month end.
                // Any other value writes nothing to row 84, columns 50–59.
                string typeDeclare = PeriodInfo.KieuKyHoanThue;
                try
                {
                    // The helper's column index is reduced by one to get the zero-based column the
                    // Spread cells use. The rows are zero-based too, so 18 and 20 are sheet rows
                    // 19 and 21. TuThang and DenThang are expected as MM/yyyy text.
                    sheet01.Cells[18, HTKKFile.ColumnLettersToIndex("G") - 1].Text = PeriodInfo.TuThang;
                    sheet01.Cells[20, HTKKFile.ColumnLettersToIndex("G") - 1].Text = PeriodInfo.DenThang;
                    if (typeDeclare == "1" || typeDeclare == "3")
                    {
                        //for tu thang
                        sheet01.Cells[84, 50].Text = "M";
                        // Columns 50–54 describe the start of the period: the type letter, first
                        // day, last day, first month and last month.
                        sheet01.Cells[84, 51].Text = "01/" + PeriodInfo.TuThang;
                        // The last day of the month is found by going to the first of the next
                        // month and stepping back one day. For example, "01/02" of a non-leap year
                        // plus one month is 01/03, and minus one day gives 28/02.
                        DateTime first = ConvertHelpers.ConvertToDateTime("01/" + PeriodInfo.TuThang, "dd/MM/yyyy");
                        first = first.AddMonths(1).AddDays(-1);
                        sheet01.Cells[84, 52].Text = ConvertHelpers.ConvertDateTimeToStr(first, "dd/MM/yyyy");
                        // A single month is both the first and the last month of this span, so
                        // columns 53 and 54 get the same text.
                        sheet01.Cells[84, 53].Text = PeriodInfo.TuThang;
                        sheet01.Cells[84, 54].Text = PeriodInfo.TuThang;
                    }

                    if (typeDeclare == "4" || typeDeclare == "1")
                    {
                        //for den thang
                        sheet01.Cells[84, 55].Text = "M";
                        // Columns 55–59 describe the end of the period in the same layout as
                        // 50–54, this time from DenThang.
                        sheet01.Cells[84, 56].Text = "01/" + PeriodInfo.DenThang;
                        DateTime first = ConvertHelpers.ConvertToDateTime("01/" + PeriodInfo.DenThang, "dd/MM/yyyy");
                        first = first.AddMonths(1).AddDays(-1);
                        sheet01.Cells[84, 57].Text = ConvertHelpers.ConvertDateTimeToStr(first, "dd/MM/yyyy");
                        sheet01.Cells[84, 58].Text = PeriodInfo.DenThang;
                        sheet01.Cells[84, 59].Text = PeriodInfo.DenThang;
                    }

                    if (typeDeclare == "4" || typeDeclare == "2")
                    {
                        //for tu thang
                        sheet01.Cells[84, 50].Text = "Q";
                        // The month and year parts of TuThang are split on '/' and passed to the
                        // quarter helpers. Column 51 gets the first date the helpers return and
                        // column 52 gets the last. Text with no '/' makes Split(...)[1] throw, and
                        // the inner catch handles it.
                        DateTime first = GeneralFunctions.GetNgayDauQuy(ConvertHelpers.ConvertToInt(PeriodInfo.TuThang.Split('/')[0], 0), ConvertHelpers.ConvertToInt(PeriodInfo.TuThang.Split('/')[1], 0), 1, 1);
                        sheet01.Cells[84, 51].Text = ConvertHelpers.ConvertDateTimeToStr(first, "dd/MM/yyyy");
                        DateTime second = GeneralFunctions.GetNgayCuoiQuy(ConvertHelpers.ConvertToInt(PeriodInfo.TuThang.Split('/')[0], 0), ConvertHelpers.ConvertToInt(PeriodInfo.TuThang.Split('/')[1], 0), 1, 1);
                        sheet01.Cells[84, 52].Text = ConvertHelpers.ConvertDateTimeToStr(second, "dd/MM/yyyy");
                        // Months and years are zero-padded into MM/yyyy form, so month 4 becomes
                        // "04".
                        sheet01.Cells[84, 53].Text = first.Month.ToString().PadLeft(2, '0') + '/' + first.Year.ToString().PadLeft(4, '0');
                        sheet01.Cells[84, 54].Text = second.Month.ToString().PadLeft(2, '0') + '/' + second.Year.ToString().PadLeft(4, '0');
                    }
                    if (typeDeclare == "3" || typeDeclare == "2")
                    {
                        //for den thang
                        sheet01.Cells[84, 55].Text = "Q";
                        // Same quarter handling as for the start of the period, but it reads
                        // DenThang and writes columns 56–59.
                        DateTime first = GeneralFunctions.GetNgayDauQuy(ConvertHelpers.ConvertToInt(PeriodInfo.DenThang.Split('/')[0], 0), ConvertHelpers.ConvertToInt(PeriodInfo.DenThang.Split('/')[1], 0), 1, 1);
                        sheet01.Cells[84, 56].Text = ConvertHelpers.ConvertDateTimeToStr(first, "dd/MM/yyyy");
                        DateTime second = GeneralFunctions.GetNgayCuoiQuy(ConvertHelpers.ConvertToInt(PeriodInfo.DenThang.Split('/')[0], 0), ConvertHelpers.ConvertToInt(PeriodInfo.DenThang.Split('/')[1], 0), 1, 1);
                        sheet01.Cells[84, 57].Text = ConvertHelpers.ConvertDateTimeToStr(second, "dd/MM/yyyy");
                        sheet01.Cells[84, 58].Text = first.Month.ToString().PadLeft(2, '0') + '/' + first.Year.ToString().PadLeft(4, '0');
                        sheet01.Cells[84, 59].Text = second.Month.ToString().PadLeft(2, '0') + '/' + second.Year.ToString().PadLeft(4, '0');
                    }

                    ///// 6.2 phan Nơi nhận tiền
                    HTKKCMCCellInfo cell16 = ToKhaiInfo.SheetInfos[0].StaticCells
                                   .Find(delegate (HTKKCMCCellInfo cell)
                                   {
                                       // Each receiving-method cell is found by its XML path among
                                       // the static cells of sheet 0. The template row and column
                                       // of the match are then used to address the cell in the
                                       // sheet.
                                       return cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/chuyenKhoan");
                                   });
                    HTKKCMCCellInfo cell17 = ToKhaiInfo.SheetInfos[0].StaticCells
                             .Find(delegate (HTKKCMCCellInfo cell)
                             {
                                 return cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/tienMat");
                             });
                    HTKKCMCCellInfo cell18 = ToKhaiInfo.SheetInfos[0].StaticCells
                      .Find(delegate (HTKKCMCCellInfo cell)
                      {
                          return cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/nguoiNhanTien");
                      });
                    HTKKCMCCellInfo cell19 = ToKhaiInfo.SheetInfos[0].StaticCells
                                       .Find(delegate (HTKKCMCCellInfo cell)
                                       {
                                           return cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/cmt-HoChieu");
                                       });
                    HTKKCMCCellInfo cell20 = ToKhaiInfo.SheetInfos[0].StaticCells
                                       .Find(delegate (HTKKCMCCellInfo cell)
                                       {
                                           return cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/ngayCap");
                                       });
                    HTKKCMCCellInfo cell21 = ToKhaiInfo.SheetInfos[0].StaticCells
                                      .Find(delegate (HTKKCMCCellInfo cell)
                                      {
                                          return cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/tinh-ThanhPho_ten");
                                      });
                    HTKKCMCCellInfo cell22 = ToKhaiInfo.SheetInfos[0].StaticCells
                                        .Find(delegate (HTKKCMCCellInfo cell)
                                        {
                                            return cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/tinh-ThanhPho_ma");
                                        });
                    HTKKCMCCellInfo cell23 = ToKhaiInfo.SheetInfos[0].StaticCells
                                        .Find(delegate (HTKKCMCCellInfo cell)
                                        {
                                            return cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/noiNhanTien");
                                        });
                    // When the accounting sub-item equals maHoanXuatKhau or maHoanDuAnDT, the
                    // receiving-method cells keep their template lock and color. For every other
                    // value, they are unlocked and painted white so the user can fill them in.
                    if (PeriodInfo.TieuMucHachToanVal.Equals(maHoanXuatKhau) ||
                        PeriodInfo.TieuMucHachToanVal.Equals(maHoanDuAnDT))
                    {

                    }
                    else
                    {
                        // The template indexes are one-based, hence the minus one. If any lookup
                        // came back empty, the access here throws. The inner catch logs it, and
                        // any cells not yet reached stay locked.
                        sheet01.Cells[cell17.CellTemplate.RowIndex - 1, cell17.CellTemplate.ColIndex - 1].Locked = false;
                        sheet01.Cells[cell16.CellTemplate.RowIndex - 1, cell16.CellTemplate.ColIndex - 1].Locked = false;
                        sheet01.Cells[cell17.CellTemplate.RowIndex - 1, cell17.CellTemplate.ColIndex - 1].BackColor = Color.White;
                        sheet01.Cells[cell16.CellTemplate.RowIndex - 1, cell16.CellTemplate.ColIndex - 1].BackColor = Color.White;
                        sheet01.Cells[cell18.CellTemplate.RowIndex - 1, cell18.CellTemplate.ColIndex - 1].Locked = false;
                        sheet01.Cells[cell18.CellTemplate.RowIndex - 1, cell18.CellTemplate.ColIndex - 1].BackColor = Color.White;


                        sheet01.Cells[cell19.CellTemplate.RowIndex - 1, cell19.CellTemplate.ColIndex - 1].Locked = false;
                        sheet01.Cells[cell19.CellTemplate.RowIndex - 1, cell19.CellTemplate.ColIndex - 1].BackColor = Color.White;

                        sheet01.Cells[cell20.CellTemplate.RowIndex - 1, cell20.CellTemplate.ColIndex - 1].Locked = false;
                        sheet01.Cells[cell20.CellTemplate.RowIndex - 1, cell20.CellTemplate.ColIndex - 1].BackColor = Color.White;

                        sheet01.Cells[cell21.CellTemplate.RowIndex - 1, cell21.CellTemplate.ColIndex - 1].Locked = false;
                        sheet01.Cells[cell21.CellTemplate.RowIndex - 1, cell21.CellTemplate.ColIndex - 1].BackColor = Color.White;

                        sheet01.Cells[cell23.CellTemplate.RowIndex - 1, cell23.CellTemplate.ColIndex - 1].Locked = false;
                        sheet01.Cells[cell23.CellTemplate.RowIndex - 1, cell23.CellTemplate.ColIndex - 1].BackColor = Color.White;
                    }
                }
                catch (Exception ex)
                {
                    // Logged and swallowed, so the rest of sheet 0 is still bound.
                    HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                }

                // The industry and the accounting sub-item are written to L12 and BD12 only when
                // an industry value is present. A null NganhNgheKinhDoanh throws here and goes to
                // the outer catch.
                if (!PeriodInfo.NganhNgheKinhDoanh.Equals(""))
                {
                    sheet01.Cells[11, HTKKFile.ColumnLettersToIndex("L") - 1].Text = PeriodInfo.NganhNgheKinhDoanh;
                    sheet01.Cells[11, HTKKFile.ColumnLettersToIndex("BD") - 1].Text = PeriodInfo.TieuMucHachToanVal;
                }

                //set Ly Do Hoan
                string liDo = sheet01.Cells[11, HTKKFile.ColumnLettersToIndex("BD") - 1].Text;
                if (!string.IsNullOrEmpty(liDo))
                {
                    // The reason list comes from a catalogue file, filtered by the BD12 value. A
                    // null result becomes an empty combo instead of failing.
                    string[] arrLiDo = (this.GetDM(@"..\InterfaceIni\Catalogue_Ly_Do_Hoan_Thue.xml", liDo) ?? new List<string>()).ToArray();
                    FarPoint.Win.Spread.CellType.ComboBoxCellType cb = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
                    cb.Items = arrLiDo;
                    // ArrayCellId gives a pair whose index 1 is used as the row and index 0 as the
                    // column. The same convention holds for every cell id below.
                    sheet01.Cells[GeneralFunctions.ArrayCellId("J_23")[1], GeneralFunctions.ArrayCellId("J_23")[0]].CellType = cb;
                    // The combo's text is taken from the eighth static cell of sheet 0, chosen by
                    // position and not by path.
                    sheet01.Cells[GeneralFunctions.ArrayCellId("J_23")[1], GeneralFunctions.ArrayCellId("J_23")[0]].Text = ToKhaiInfo.SheetInfos[0].StaticCells[7].Value;
                }

                var maXa = sheet01.Cells[11, HTKKFile.ColumnLettersToIndex("L") - 1].Text;
                var colXa = HTKKFile.ColumnLettersToIndex("J");
                var colMa = HTKKFile.ColumnLettersToIndex("R");
                var colXaCode = HTKKFile.ColumnLettersToIndex("AX");
                var colMaCode = HTKKFile.ColumnLettersToIndex("AY");
                var colNgayCap = HTKKFile.ColumnLettersToIndex("AZ");
                var cellMa = sheet01.Cells[51, colXa - 1];
                var cellMaCode = sheet01.Cells[51, colXaCode - 1];
                var cellNgayCap = sheet01.Cells[51, colNgayCap - 1];
                var maCode = sheet01.Cells[51, colMaCode - 1];
                var code = sheet01.Cells[52, colNgayCap - 1];

                // Row 52 of the sheet receives the province name in J, the province code in AX,
                // the ward name in AZ and the ward code in AY.
                cellMa.Text = PeriodInfo.TenTinh;
                cellMaCode.Text = PeriodInfo.MaTinh;
                cellNgayCap.Value = PeriodInfo.TenXa;
                maCode.Value = PeriodInfo.MaXa;

                //Check dinh dang ngay cap
                var nameTable = "01_DNHT_II";
                // The 01_DNHT_II table on sheet 0 must exist. If it does not, the table is null,
                // the next line throws, and the method rethrows.
                var sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo table = sheetInfo.Tables.Find(delegate (HTKKCMCTableInfo tbl)
                {
                    return tbl.TableName.Equals(nameTable);
                });
                int rowStart = table.Location.DataLocationTemplateRowStart;
                // Table rows run one-based from the template start for as many rows as there are
                // values. For example, a start of 40 with 3 rows covers 40–42, which are sheet
                // rows 39–41.
                int rowEnd = rowStart + table.RowsValues.Count - 1;
                int colNgayCapRow = HTKKFile.ColumnLettersToIndex("AM");
                for (int j = rowStart; j <= rowEnd; j++)
                {
                    int colLoai = HTKKFile.ColumnLettersToIndex("AH");
                    int colTraCuu = HTKKFile.ColumnLettersToIndex("BA");

                    // Column BA holds the type letter for the row, and column AM holds the date
                    // text that gets the matching input mask.
                    var loai = sheet01.Cells[j - 1, colTraCuu - 1].Text;
                    var date = sheet01.Cells[j - 1, colNgayCapRow - 1].Text;
                    if (!string.IsNullOrEmpty(date))
                    {
                        // "Q" and "/" are removed so only digits remain for the mask to lay out.
                        // For example, "Q2/2022" becomes "22022".
                        sheet01.Cells[j - 1, colNgayCapRow - 1].Text = date.Replace("Q", "").Replace("/", "");
                    }
                    MaskCellType maskCellType = new FarPoint.Win.Spread.CellType.MaskCellType();
                    maskCellType.MaskChar = '.';
                    // Each letter maps to a mask: Y is a year, Q is quarter/year, M is month/year
                    // and D is a full date. For any other letter, a mask cell type is still
                    // applied but no pattern is set. Unfilled positions show '.'.
                    switch (loai)
                    {
                        case "Y":
                            maskCellType.Mask = "0000";
                            break;
                        case "Q":
                            maskCellType.Mask = "0/0000";
                            break;
                        case "M":
                            maskCellType.Mask = "00/0000";
                            break;
                        case "D":
                            maskCellType.Mask = "00/00/0000";
                            break;
                    }
                    // The old cell type is cleared before the mask is set, so nothing from the
                    // template's type carries over.
                    sheet01.Cells[j - 1, colNgayCapRow - 1].ResetCellType();
                    sheet01.Cells[j - 1, colNgayCapRow - 1].CellType = maskCellType;
                }

                int[] cellQuanLy = GeneralFunctions.ArrayCellId("L_14");
                int[] cellCapCuc = GeneralFunctions.ArrayCellId("AG_14");
                int[] ngayTraCuu01427 = GeneralFunctions.ArrayCellId("BD_14");
                int[] ngayTraCuu01426 = GeneralFunctions.ArrayCellId("BD_12");

                // L14 shows the managing tax office's name and is locked, so the user cannot edit
                // it. BD14 receives that office's code.
                sheet01.Cells[cellQuanLy[1], cellQuanLy[0]].Locked = true;
                string ngayTk = sheet01.Cells[ngayTraCuu01426[1], ngayTraCuu01426[0]].Text.Trim();

                string tenCQTCapCuc = TTinChung.tenCQTCapCuc;
                string tenCQTQuanLy = PeriodInfo.tenCQTQuanLy;
                // When the name has a hyphen at index 4, the text before the name is cut off. For
                // example, "1234- Name" has its hyphen at index 4, so Substring(6) leaves "Name".
                if (tenCQTCapCuc.IndexOf("-") == 4)
                {
                    tenCQTCapCuc = tenCQTCapCuc.Substring(6).Trim();
                }
                sheet01.Cells[cellQuanLy[1], cellQuanLy[0]].Text = PeriodInfo.tenCQTQuanLy;
                sheet01.Cells[ngayTraCuu01427[1], ngayTraCuu01427[0]].Text = PeriodInfo.maCQTQuanLy;

                //expand row
                Row r01 = sheet01.Rows[cellQuanLy[1]];
                // If the longer of the two office names is over 30 characters, the row grows by
                // five times the ratio of preferred height to current height. For example, a
                // preferred height of 40 and a height of 20 give a ratio of 2, so the new height
                // is 50.
                float preferredHeight = r01.GetPreferredHeight();
                string cqtName = tenCQTCapCuc;
                if (tenCQTCapCuc.Length < tenCQTQuanLy.Length)
                {
                    cqtName = tenCQTQuanLy;
                }
                if (cqtName.Length > 30)
                {
                    var ratio = preferredHeight / r01.Height;
                    preferredHeight += ratio * 5;
                    r01.Height = preferredHeight;
                }

                //xu ly chen Ma HS va Ho so du an DT
                // Hide excute for row 49 - 72 if MaHSDuAnDT no exist
                if (PeriodInfo.MaHSDuAnDT.Equals(""))
                {
                    for (int i = 49; i < 73; i++)
                    {
                        // hide excute
                        sheet01.SetRowVisible(i, false);
                    }
                }
                else
                {
                    // Nếu MaHSDuAnDT tồn tại
                    int[] cellHSDAPT = GeneralFunctions.ArrayCellId("J_51");
                    sheet01.Cells[cellHSDAPT[1], cellHSDAPT[0]].Text = PeriodInfo.MaHSDuAnDT;
                    for (int i = 49; i < 73; i++)
                    {
                        if (i == 52)
                        {

                        }
                        else
                            sheet01.SetRowVisible(i, true);
                    }
                }

                // One wrapping, multiline text type is shared by both tax-office cells, so long
                // names wrap inside the row that was just enlarged.
                TextCellType t01 = new TextCellType();
                t01.WordWrap = true;
                t01.Multiline = true;
                sheet01.Cells[cellCQTCapCuc[1], cellCQTCapCuc[0]].CellType = t01;
                sheet01.Cells[cellCQTChiCuc[1], cellCQTChiCuc[0]].CellType = t01;

                //get DU AN DAU TU THEO MA
                var ddThongTin = getTTDuAnDT(PeriodInfo.MaHSDuAnDT, HeaderInfo);
                if (ddThongTin != null && ddThongTin.Length > 0)
                {
                    sheet01.Cells[CellId_TenDADT[1], CellId_TenDADT[0]].Text = ddThongTin[3];

                    sheet01.Cells[cellCQTCapCuc[1], cellCQTCapCuc[0]].Text =
                        ddThongTin[15];
                    sheet01.Cells[cellCQTMaCapCuc[1], cellCQTMaCapCuc[0]].Text =
                        ddThongTin[16];

                    sheet01.Cells[CellId_DiaChiDADT[1], CellId_DiaChiDADT[0]].Text = ddThongTin[4] + ", " +
                                ddThongTin[7] + ", " +
                                ddThongTin[5];

                    sheet01.Cells[CellId_TenChuDADT[1], CellId_TenChuDADT[0]].Text = ddThongTin[9];
                    sheet01.Cells[CellId_MSTDADT[1], CellId_MSTDADT[0]].Text = ddThongTin[10];
                    sheet01.Cells[CellId_SoDADT[1], CellId_SoDADT[0]].Text =
                        ddThongTin[19];
                    sheet01.Cells[CellId_NgayDADT[1], CellId_NgayDADT[0]].Text =
                                        HTKKFormater.FormatStringToDate(ddThongTin[20]);
                    sheet01.Cells[CellId_CoQuanBHDADT[1], CellId_CoQuanBHDADT[0]].Text =
                                        ddThongTin[21];
                    sheet01.Cells[CellId_NgayHoanThanhDADT[1], CellId_NgayHoanThanhDADT[0]].Text =
                                        HTKKFormater.FormatStringToDate(ddThongTin[22]);
                }

            }
            catch (Exception ex)
            {
                // Logged under the method name, then passed on to the caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region "bindata02"
        /// <summary>
        /// Binds sheet 1. It writes today's date to AH10 and numbers the rows of the sheet's first
        /// table in column D, starting from 1. Automatic calculation is switched off while the
        /// numbers are written and switched back on afterward.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                SheetView sheet02 = winFpSpread.Sheets[1];
                setDateCell(sheet02.Cells[9, HTKKFile.ColumnLettersToIndex("AH") - 1], DateTime.Today);

                #region "danh STT bang dong"
                winFpSpread.Sheets[1].AutoCalculation = false;
                int sheet02_index = 1;
                HTKKCMCSheetInfo sheetInfo2 = ToKhaiInfo.SheetInfos[sheet02_index];
                HTKKCMCTableInfo table2 = sheetInfo2.Tables[0];
                int rowStart2 = table2.Location.DataLocationTemplateRowStart;
                int colStart2 = HTKKFile.ColumnLettersToIndex("D") - 1;
                int rowIndex2 = rowStart2 - 1;

                // get Style STT
                StyleInfo s2 = new StyleInfo();
                // The style of the first data cell in column D is captured once and copied to
                // every numbered cell. This keeps the formatting the same on rows added beyond the
                // template. For example, a start of 15 with 3 rows writes "1", "2" and "3" into
                // zero-based rows 14, 15 and 16.
                sheet02.GetStyleInfo(rowStart2 - 1, colStart2, s2);

                // Get Dang du lieu
                for (int i = 0; i < table2.RowsValues.Count; i++)
                {
                    Cell c = sheet02.Cells[rowIndex2 + i, colStart2];
                    c.Text = (i + 1).ToString();
                    sheet02.SetStyleInfo(rowIndex2 + i, colStart2, s2);
                }

                winFpSpread.Sheets[1].AutoCalculation = true;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region "bindata03(neu co)"
        /// <summary>
        /// Binds sheet 2 in the same way as sheet 1: today's date goes to AN10, and the table rows
        /// are numbered in column D with the first cell's style.
        /// </summary>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                SheetView sheet03 = winFpSpread.Sheets[2];
                setDateCell(sheet03.Cells[9, HTKKFile.ColumnLettersToIndex("AN") - 1], DateTime.Today);

                #region "danh STT bang dong"
                winFpSpread.Sheets[2].AutoCalculation = false;
                int sheet03_index = 2;
                HTKKCMCSheetInfo sheetInfo3 = ToKhaiInfo.SheetInfos[sheet03_index];
                HTKKCMCTableInfo table3 = sheetInfo3.Tables[0];
                int rowStart3 = table3.Location.DataLocationTemplateRowStart;
                int colStart3 = HTKKFile.ColumnLettersToIndex("D") - 1;
                int rowIndex3 = rowStart3 - 1;

                // get Style STT
                StyleInfo s3 = new StyleInfo();
                sheet03.GetStyleInfo(rowStart3 - 1, colStart3, s3);

                // Get Dang du lieu
                for (int i = 0; i < table3.RowsValues.Count; i++)
                {
                    Cell c = sheet03.Cells[rowIndex3 + i, colStart3];
                    c.Text = (i + 1).ToString();
                    sheet03.SetStyleInfo(rowIndex3 + i, colStart3, s3);
                }
                winFpSpread.Sheets[2].AutoCalculation = true;

                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region "bindata04(neu co)"
        /// <summary>
        /// Binds sheet 3 by writing today's date to AA10.
        /// </summary>
        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                SheetView sheet04 = winFpSpread.Sheets[3];
                setDateCell(sheet04.Cells[9, HTKKFile.ColumnLettersToIndex("AA") - 1], DateTime.Today);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region "bindata05(neu co)"
        /// <summary>
        /// Binds sheet 4 by writing today's date to AB14. It is the only one of these sheets whose
        /// date is on zero-based row 13 instead of 9.
        /// </summary>
        public void AutoBindData_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                SheetView sheet05 = winFpSpread.Sheets[4];
                setDateCell(sheet05.Cells[13, HTKKFile.ColumnLettersToIndex("AB") - 1], DateTime.Today);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region "bindata06(neu co)"
        /// <summary>
        /// Binds sheet 5 by writing today's date to AH10.
        /// </summary>
        public void AutoBindData_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                SheetView sheet06 = winFpSpread.Sheets[5];
                setDateCell(sheet06.Cells[9, HTKKFile.ColumnLettersToIndex("AH") - 1], DateTime.Today);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region "common funcs"
        /// <summary>
        /// Stores the date as day/month/year text, not as a DateTime value. In a .NET custom
        /// format, "/" is replaced by the current culture's date separator.
        /// </summary>
        void setDateCell(Cell cell, DateTime date)
        {
            cell.Value = date.ToString("dd/MM/yyyy");
        }
        #endregion
    }
}
