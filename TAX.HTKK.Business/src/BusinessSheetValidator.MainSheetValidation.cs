/*
 * Validates the main declaration sheet (sheet 0) of a tax form shown in a FarPoint spreadsheet,
 * marking failing cells pink with a message and clearing marks on cells that pass. It first scans
 * the sheet's static cells by XML-style path, checking the adjustment period against the declared
 * range and collecting the numbers and cell locations needed for the cross-checks that follow. It
 * then checks every row of the third table against a catalog held in `_dmKSData`, and finally
 * checks column C of every table for leading dashes. Message texts come from fixed cells on the
 * last sheet and from `HTKKFile.GetMessage`. The resulting severity colours the first tab.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;


using System.Globalization;
using TAX.HTKK.Utilities;

namespace TAX.HTKK.Business
{
    public partial class BusinessSheetValidator
    {
        /// <summary>
        /// Expects at least two sheets in `winFpSpread` and at least three tables on
        /// `ToKhaiInfo.SheetInfos[0]`. Any exception, such as a bad index or a cell location left
        /// null because its path was not found, is caught and logged at the end. The tab colour is
        /// then left unchanged.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, System.Collections.Generic.Dictionary<int, int> levelWarning)
        {
            int level = 0;
            // `TryGetValue` leaves `level` at 0 when key 0 is absent. After this, the method only
            // ever raises `level` to 2; it never lowers it.
            levelWarning.TryGetValue(0, out level);
            try
            {
                SheetView sheetview = winFpSpread.Sheets[0];
                SheetView sheetview_PLBT = winFpSpread.Sheets[1];
                double ctVal1 = 0;
                double ctVal2 = 0;
                double ctVal3 = 0;
                double ctVal4 = 0;
                double ctVal5 = 0;
                double ctVal6 = 0;
                double ctVal7 = 0;
                double ctVal8 = 0;
                // The message texts are read from fixed zero-based rows of column E on the last
                // sheet. `ColumnLettersToIndex` returns a one-based column, so one is subtracted
                // before indexing `Cells`.
                string strMessage = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[22, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strValue1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[14, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strValue2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strKhaiThemConLai = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strThongBaoTai = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[16, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strThongBaoDai = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // This message is shown by the leading-dash check near the end of the method.
                string strMessageColRowIndKhongDuocAm = HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_51"));

                // lưu lại  vị trí ô kiểm tra
                Cell cellLoc_TNTTDN = null;
                Cell cellLoc_VNDuocMienGiamThueTNDN = null;
                Cell cellLoc_ThueTNDNPhatSinhTrongNam = null;
                Cell cellLoc_TongSo = null;



                // Each static cell is tested against every path below in one pass. A value set by
                // more than one path keeps whichever match comes last in the list.
                System.Collections.Generic.List<HTKKCMCCellInfo> staticCells = ToKhaiInfo.SheetInfos[0].StaticCells;

                for (int i = 0; i < staticCells.Count; i++)
                {
                    if (staticCells[i].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/kyDieuChinh")
                    {
                       
                        // trường kỳ tính thuế : 
                        string strKyDieuChinh = sheetview.Cells[staticCells[i].CellTemplate.RowIndex-1, staticCells[i].CellTemplate.ColIndex-1].Text;
                        DateTime lastdayOfMonth = new DateTime();

                        if (!string.IsNullOrEmpty(strKyDieuChinh))
                        {
                            
                            // The period text is expected as MM/yyyy and is turned into the first
                            // day of that month. For example, "03/2019" becomes 1 March 2019.
                            DateTime.TryParseExact("01/" + strKyDieuChinh, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None, out lastdayOfMonth);
                            // If parsing fails, `TryParseExact` leaves `DateTime.MinValue`, so the
                            // period check is skipped and any earlier mark on the cell stays as it
                            // was.
                            if (lastdayOfMonth > DateTime.MinValue)
                            {
                                // The period is flagged if it falls before the first day of
                                // `TuThang`, after the first day of `DenThang`, or after the
                                // current time. With `TuThang` "01/2019" and `DenThang` "12/2019",
                                // the period "12/2019" passes, because 1 Dec 2019 is not later
                                // than 1 Dec 2019.
                                if (lastdayOfMonth < DateTime.ParseExact(PeriodInfo.TuThang,"MM/yyyy",CultureInfo.CurrentCulture) || lastdayOfMonth > DateTime.ParseExact(PeriodInfo.DenThang,"MM/yyyy",CultureInfo.CurrentCulture) || lastdayOfMonth > DateTime.Now)
                                {
                                    // báo lỗi
                                    HTKKFile.SetNodeBackGroundPink(sheetview, staticCells[i].CellTemplate.RowIndex - 1, staticCells[i].CellTemplate.ColIndex - 1, strMessage, 0);
                                    level = 2;
                                }
                                else
                                {
                                    // Xóa lỗi
                                    HTKKFile.RemoveValidate(sheetview, staticCells[i].CellTemplate.RowIndex - 1, staticCells[i].CellTemplate.ColIndex - 1);
                                }
                            }
                        }
                    }
                    if (staticCells[i].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct34")
                    {
                        // `GetValueCustom` is given the template's one-based coordinates directly,
                        // while `Cells` access subtracts one.
                        ctVal3 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheetview, staticCells[i].CellTemplate.RowIndex, staticCells[i].CellTemplate.ColIndex, "NumberCellType"));
                    }
                    if (staticCells[i].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/ThueGTGTPhatSinh/ct34")
                    {
                        ctVal1 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheetview, staticCells[i].CellTemplate.RowIndex, staticCells[i].CellTemplate.ColIndex, "NumberCellType"));
                        // The second value comes from column AB on the same row, and later must
                        // equal the rounded first value.
                        ctVal2 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheetview, staticCells[i].CellTemplate.RowIndex, HTKKFile.ColumnLettersToIndex("AB"), "NumberCellType"));
                        cellLoc_TNTTDN = sheetview.Cells[staticCells[i].CellTemplate.RowIndex - 1, staticCells[i].CellTemplate.ColIndex - 1];
                        HTKKFile.RemoveValidateBackGround(sheetview, staticCells[i].CellTemplate.RowIndex - 1, staticCells[i].CellTemplate.ColIndex - 1);
                    }
                    if (staticCells[i].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/ThueGTGTPhatSinh/ct34")
                    {
                        ctVal5 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheetview, staticCells[i].CellTemplate.RowIndex, staticCells[i].CellTemplate.ColIndex, "NumberCellType"));
                        cellLoc_ThueTNDNPhatSinhTrongNam = sheetview.Cells[staticCells[i].CellTemplate.RowIndex - 1, staticCells[i].CellTemplate.ColIndex - 1];
                        HTKKFile.RemoveValidate(sheetview, staticCells[i].CellTemplate.RowIndex - 1, staticCells[i].CellTemplate.ColIndex - 1);
                    }
                    if (staticCells[i].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/XDinhNVuThue/ct35")
                    {
                        // This value is compared below against `ctVal3` (the turnover ct34 value),
                        // and its cell is where the resulting mark is shown.
                        ctVal5 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheetview, staticCells[i].CellTemplate.RowIndex, staticCells[i].CellTemplate.ColIndex, "NumberCellType"));
                        cellLoc_ThueTNDNPhatSinhTrongNam = sheetview.Cells[staticCells[i].CellTemplate.RowIndex - 1, staticCells[i].CellTemplate.ColIndex - 1];
                        HTKKFile.RemoveValidate(sheetview, staticCells[i].CellTemplate.RowIndex - 1, staticCells[i].CellTemplate.ColIndex - 1);
                    } 
                    if (staticCells[i].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/XDinhNVuThue/ct36")
                    {
                        ctVal6 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheetview, staticCells[i].CellTemplate.RowIndex, staticCells[i].CellTemplate.ColIndex, "NumberCellType"));
                        // The column AB value on this row must match `ctVal6` exactly, with no
                        // rounding, when sheet 1 is visible.
                        ctVal7 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheetview, staticCells[i].CellTemplate.RowIndex, HTKKFile.ColumnLettersToIndex("AB"), "NumberCellType"));
                        cellLoc_VNDuocMienGiamThueTNDN = sheetview.Cells[staticCells[i].CellTemplate.RowIndex - 1, staticCells[i].CellTemplate.ColIndex - 1];
                        HTKKFile.RemoveValidateBackGround(sheetview, staticCells[i].CellTemplate.RowIndex - 1, staticCells[i].CellTemplate.ColIndex - 1);
                    }
                    if (staticCells[i].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/XDinhNVuThue/ct37")
                    {
                        ctVal4 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheetview, staticCells[i].CellTemplate.RowIndex, staticCells[i].CellTemplate.ColIndex, "NumberCellType"));
                        // The column AB value on this row must match `ctVal4` exactly when sheet 1
                        // is visible.
                        ctVal8 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheetview, staticCells[i].CellTemplate.RowIndex, HTKKFile.ColumnLettersToIndex("AB"), "NumberCellType"));
                        cellLoc_TongSo = sheetview.Cells[staticCells[i].CellTemplate.RowIndex - 1, staticCells[i].CellTemplate.ColIndex - 1];
                        HTKKFile.RemoveValidateBackGround(sheetview, staticCells[i].CellTemplate.RowIndex - 1, staticCells[i].CellTemplate.ColIndex - 1);
                    }
                }

                // ct35 <= ct34
                if (ctVal5 > ctVal3)
                {
                    // When ct35 exceeds ct34, the cell gets the `strValue2` message and the
                    // period-based check in the else branch is skipped.
                    HTKKFile.SetNodeBackGroundPink(sheetview, cellLoc_ThueTNDNPhatSinhTrongNam.Row.Index, cellLoc_ThueTNDNPhatSinhTrongNam.Column.Index, strValue2, 0);
                    level = 2;
                }
                else
                {
                    // `aaa` is the year, `bbb` the month, `ccc` the quarter and `ddd` the period
                    // kind. Numeric parts are converted with 0 as the fallback.
                    string aaa = PeriodInfo.Nam;
                    string bbb = PeriodInfo.Thang;
                    string ccc = PeriodInfo.Quy;
                    string ddd = PeriodInfo.KieuKy;

                    // A zero or negative ct35 clears the mark. A positive one is flagged or
                    // cleared depending on the period kind; for any kind other than Y, Q, M or D,
                    // the cell keeps the clearing done in the scan loop.
                    if (ctVal5 > 0)
                    {
                        if (ddd.Equals("Y"))
                        {// Năm
                            // For yearly returns, any year after 2018 is flagged; 2018 and earlier
                            // are cleared.
                            if (ConvertHelpers.ConvertToInt(aaa, 0) > 2018)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetview, cellLoc_ThueTNDNPhatSinhTrongNam.Row.Index, cellLoc_ThueTNDNPhatSinhTrongNam.Column.Index, strKhaiThemConLai, 0);
                                level = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sheetview, cellLoc_ThueTNDNPhatSinhTrongNam.Row.Index, cellLoc_ThueTNDNPhatSinhTrongNam.Column.Index);
                        }
                        else if (ddd.Equals("Q"))
                        {
                            // For quarterly returns, the flag starts at quarter 4 of 2018. For
                            // example, 2018 Q3 is cleared and 2018 Q4 is flagged.
                            if (ConvertHelpers.ConvertToInt(aaa, 0) > 2018 || (ConvertHelpers.ConvertToInt(aaa, 0) == 2018 && ConvertHelpers.ConvertToInt(ccc, 0) == 4))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetview, cellLoc_ThueTNDNPhatSinhTrongNam.Row.Index, cellLoc_ThueTNDNPhatSinhTrongNam.Column.Index, strKhaiThemConLai, 0);
                                level = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sheetview, cellLoc_ThueTNDNPhatSinhTrongNam.Row.Index, cellLoc_ThueTNDNPhatSinhTrongNam.Column.Index);
                        }
                        else if (ddd.Equals("M") || ddd.Equals("D"))
                        {
                            // For monthly or daily returns, the flag starts at August 2018. For
                            // example, 07/2018 is cleared and 08/2018 is flagged.
                            if (ConvertHelpers.ConvertToInt(aaa, 0) > 2018 || (ConvertHelpers.ConvertToInt(aaa, 0) == 2018 && ConvertHelpers.ConvertToInt(bbb, 0) >= 8))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetview, cellLoc_ThueTNDNPhatSinhTrongNam.Row.Index, cellLoc_ThueTNDNPhatSinhTrongNam.Column.Index, strKhaiThemConLai, 0);
                                level = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sheetview, cellLoc_ThueTNDNPhatSinhTrongNam.Row.Index, cellLoc_ThueTNDNPhatSinhTrongNam.Column.Index);
                        }
                    }
                    else
                        HTKKFile.RemoveValidate(sheetview, cellLoc_ThueTNDNPhatSinhTrongNam.Row.Index, cellLoc_ThueTNDNPhatSinhTrongNam.Column.Index);
                }
                // This mark is cleared before the comparison, so a value that now matches loses
                // its old mark.
                HTKKFile.RemoveValidateBackGround(sheetview, cellLoc_TNTTDN.Row.Index, cellLoc_TNTTDN.Column.Index);
                // `Math.Round` uses banker's rounding by default. If `ctVal2` is 1000.4 it rounds
                // to 1000, and 2.5 rounds to 2. A mismatch is flagged only when `SheetInfos[2]` is
                // null.
                if (ctVal1 != Math.Round(ctVal2, 0) && sheetview_PLBT.Visible)
                {
                    if (ToKhaiInfo.SheetInfos[2] != null)
                    {
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetview, cellLoc_TNTTDN.Row.Index, cellLoc_TNTTDN.Column.Index, strValue1, 0);
                        level = 2;
                    }
                }
                // This is an exact floating-point comparison. The check applies only while sheet 1
                // is visible; otherwise the mark is cleared.
                if (ctVal6 != ctVal7 && sheetview_PLBT.Visible)
                {
                    HTKKFile.SetNodeBackGroundPink(sheetview, cellLoc_VNDuocMienGiamThueTNDN.Row.Index, cellLoc_VNDuocMienGiamThueTNDN.Column.Index, strThongBaoTai, 0);
                    level = 2;
                }
                else
                {
                    HTKKFile.RemoveValidateBackGround(sheetview, cellLoc_VNDuocMienGiamThueTNDN.Row.Index, cellLoc_VNDuocMienGiamThueTNDN.Column.Index);
                }
                HTKKFile.RemoveValidateBackGround(sheetview, cellLoc_TongSo.Row.Index, cellLoc_TongSo.Column.Index);
                // Mismatches are flagged only when sheet 1 is visible and `SheetInfos[2]` is null.
                if (ctVal4 != ctVal8 && sheetview_PLBT.Visible)
                {
                    if (ToKhaiInfo.SheetInfos[2] != null)
                    {
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetview, cellLoc_TongSo.Row.Index, cellLoc_TongSo.Column.Index, strThongBaoDai, 0);
                        level = 2;
                    }
                }

                // The row checks below cover only the third table of sheet 0. Its data rows start
                // at the template's one-based start row.
                HTKKCMCTableInfo ToKhais = ToKhaiInfo.SheetInfos[0].Tables[2];
                // lấy tọa độ dòng bắt đầu
                int startRowIndex = ConvertHelpers.ConvertToInt(ToKhais.Location.DataLocationTemplateRowStart, 0);
                int colIdxMa = HTKKFile.ColumnLettersToIndex("Q");
                for (int o = 0; o < ToKhais.RowsValues.Count; o += 1)
                {
                    // Column AB holds the catalog code as text, and column Q holds the price as a
                    // number. Reads use one-based rows, while marks subtract one.
                    string valColMa = GeneralFunctions.GetValueCustom(sheetview, startRowIndex + o, HTKKFile.ColumnLettersToIndex("AB"), "TextCellType");

                    string valOfCol_Ma = GeneralFunctions.GetValueCustom(sheetview, startRowIndex + o, colIdxMa, "NumberCellType");

                    // The column C and column Q marks are cleared on each row before that row is
                    // rechecked, so fixed rows lose stale errors.
                    HTKKFile.RemoveValidate(sheetview, startRowIndex + o - 1, HTKKFile.ColumnLettersToIndex("C") - 1);
                    // kiểm tra tên hàng hóa dịch vụ phải có trong danh mục và thuế xuất phải khác 0 
                    if (!HTKKFormater.isNullString(valColMa) && this._dmKSData != null && this._dmKSData.Count > 0)
                    {
                        // `Find` returns the first catalog item whose code equals the trimmed
                        // text, compared case-sensitively. If nothing matches, the row is not
                        // flagged here.
                        HTKKDanhmuc.CatalogItem itemMa = _dmKSData.Find(f => f.ma.Equals(valColMa.ToString().Trim()));
                        if (itemMa != null && (HTKKFormater.isNullString(itemMa.thuesuat) || ConvertHelpers.ConvertToInt(itemMa.thuesuat, 0) == 0))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetview, startRowIndex + o - 1, HTKKFile.ColumnLettersToIndex("C") - 1, HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_36")), 0);
                            level = 2;
                        }
                    }

                    // Kiểm tra đơn giá so với giá tính thuế của cơ quan thuế 
                    HTKKFile.RemoveValidate(sheetview, startRowIndex + o - 1, HTKKFile.ColumnLettersToIndex("Q") - 1);
                    // The price check runs only when the row has a code, the catalog is loaded,
                    // and the column Q price is not zero.
                    if (!HTKKFormater.isNullString(valColMa) && this._dmKSData != null && this._dmKSData.Count > 0 && ConvertHelpers.ToNumber(valOfCol_Ma, ".") != 0)
                    {
                        bool flag = true;
                        HTKKDanhmuc.CatalogItem itemMa = _dmKSData.Find(f => f.ma.Equals(valColMa.ToString().Trim()));
                        if (itemMa != null)
                        {
                            //  giá tính thuế của cơ quan thuế 
                            if (ConvertHelpers.ToNumber(itemMa.cqtgia, ".") > 0)
                            {
                                flag = false;
                                if (ConvertHelpers.ToNumber(valOfCol_Ma, ".") < ConvertHelpers.ToNumber(itemMa.cqtgia, "."))
                                {
                                    // Hiện thể lỗi ô Ma
                                    HTKKFile.SetNodeBackGroundPink(sheetview, startRowIndex + o - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_35")), 0);
                                    level = 2;
                                }
                            }

                            // kiểm tra với giá tối thiểu
                            if (flag)
                            {
                                // Reached only when `cqtgia` is zero or less. With `giatoithieu`
                                // 800 and a price of 600, column Q gets the E_34 message.
                                if (ConvertHelpers.ToNumber(valOfCol_Ma, ".") < ConvertHelpers.ToNumber(itemMa.giatoithieu, "."))
                                {
                                    // Hiện thể lỗi ô Ma
                                    HTKKFile.SetNodeBackGroundPink(sheetview, startRowIndex + o - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_34")), 0);
                                    level = 2;
                                }
                            }
                        }
                    }
                }

                // kiểm tra về kí tự đặc biệt -------
                int colIdxC = HTKKFile.ColumnLettersToIndex("C");
                // Every table on sheet 0 is scanned. Any trimmed column C text beginning with
                // three dashes is marked, with no earlier clearing in this loop.
                foreach (HTKKCMCTableInfo table in ToKhaiInfo.SheetInfos[0].Tables)
                {
                    int rowStart = table.Location.DataLocationTemplateRowStart;
                    for (int j = 0; j < table.RowsValues.Count; j++)
                    {
                        string cellText = sheetview.Cells[rowStart + j - 1, colIdxC - 1].Text.Trim();
                        if (cellText.StartsWith("-----") || cellText.StartsWith("---"))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetview, rowStart + j - 1, colIdxC - 1, strMessageColRowIndKhongDuocAm, 0);
                            level = 2;
                        }
                    }
                }

                // The first tab turns pink for errors and yellow when level 1 came in through
                // `levelWarning`. Otherwise it is white.
                if (level == 2)
                    sheetview.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    sheetview.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else sheetview.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                // Only the method name and the exception are logged. Marks placed before the
                // failure stay, and the tab colour is not updated.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

    }
}
