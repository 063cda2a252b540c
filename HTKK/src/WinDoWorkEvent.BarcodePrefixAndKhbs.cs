using System;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace HTKK
{
    public partial class WinDoWorkEvent
    {
        /// <summary>
        /// The period part of an export file name, before its "/" are removed: "03/2024" for a
        /// month, "01/2024" for a quarter or a tax period, "2024" for a year, "15/06/2024" for a
        /// day and "01/02/2024_28/02/2024" for a date range. The caller puts KieuKy in front, so a
        /// quarter gives "Q012024".
        /// </summary>
        public static string GetKyKeKhai(HTKKPeriodInfo PeriodInfo)
        {
            string strKyKeKhai = "";
            try
            {
                switch (PeriodInfo.KieuKy)
                {
                    case "M":
                        strKyKeKhai = PeriodInfo.Thang.PadLeft(2, '0') + "/" + PeriodInfo.Nam;
                        break;
                    case "Q":
                    case "K":
                        strKyKeKhai = PeriodInfo.Quy.PadLeft(2, '0') + "/" + PeriodInfo.Nam;
                        break;
                    case "D":
                        strKyKeKhai = PeriodInfo.Ngay.PadLeft(2, '0') + "/" + PeriodInfo.Thang.PadLeft(2, '0') + "/" + PeriodInfo.Nam;
                        break;
                    case "D_D":
                        strKyKeKhai = PeriodInfo.TuNgay + "_" + PeriodInfo.DenNgay;
                        break;
                    default:
                        strKyKeKhai = PeriodInfo.Nam;
                        break;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return strKyKeKhai;
        }

        /// <summary>
        /// Lay ten file Excel de xuat ra: the same name as the XML export, the dialog adds the
        /// extension.
        /// </summary>
        public static string GetFileNameExcel(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            return getFileName(ToKhaiInfo, PeriodInfo, HeaderInfo);
        }

        /// <summary>
        /// The header shared by every barcode of one printing, laid out as in
        /// WinFnProcess.GetHeaderStringBarcode: "aa" for a first filing or "bs" for a
        /// supplementary one, the form version, the form code, the tax code on 13 characters, the
        /// period on 6 and the session code of this run. The print form adds the barcode number
        /// and count to it.
        /// </summary>
        public static string GetPrefix(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            string strResult = string.Empty;
            try
            {
                //loại tờ khai
                if (PeriodInfo.LoaiToKhai.Equals("C")) strResult += "aa";
                else strResult += "bs";
                //phiên bản chứng từ
                strResult += ToKhaiInfo.Version;
                //mã tờ khai
                strResult += ToKhaiInfo.MaToKhai;
                //mã số thuế
                strResult += HeaderInfo.mst.PadRight(13, ' ');
                //kỳ tính thuế
                strResult += PeriodInfo.kyKKhai.PadRight(6, '0');
                //phiên in
                strResult += strSession;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                strResult = string.Empty;
            }
            return strResult;
        }

        /// <summary>
        /// What the first barcode carries before the first sheet: the start of the financial year
        /// and the start date of the form, the two trailing fields of the barcode header.
        /// </summary>
        public static string GetPrefixFirstBarcode(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            string strResult = string.Empty;
            try
            {
                //từ tháng
                strResult += HeaderInfo.NgayBatDauNamTaiChinh;
                //đến tháng
                strResult += ToKhaiInfo.StartDate;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                strResult = string.Empty;
            }
            return strResult;
        }

        /// <summary>
        /// Sets up the explanation sheet of a supplementary declaration that was not read from a
        /// file: the indicator codes of the form (MapMCT.xml) go into WinSettings.KHBS and, when
        /// tinhNopCham is set, the days of late filing go into the sheet, at BD5 of the
        /// second-to-last sheet, or at AA_36 of the KHBS sheet for the nested layout (KieuKHBS
        /// "3").
        /// </summary>
        public static void SetUpDataKhbs(FpSpread winFpSpread, HTKKPeriodInfo periodInfo, bool tinhNopCham, HTKKHeaderInfo headerInfo)
        {
            try
            {
                WinFnProcess.GetMCT("MapMCT.xml", WinSettings.ToKhaiInfo.MenuID);
                if (!tinhNopCham) return;

                var soNgayNopCham = GeneralFunctions.SoNgayNopCham(periodInfo, headerInfo);
                if (WinSettings.ToKhaiInfo.KieuKHBS == "3")
                {
                    int indexSheet = WinSettings.ToKhaiInfo.SheetInfos.Count - 2;
                    int[] cellNopCham = GeneralFunctions.ArrayCellId("AA_36");
                    winFpSpread.Sheets[indexSheet].Cells[cellNopCham[1], cellNopCham[0]].Value = soNgayNopCham;
                }
                else
                {
                    winFpSpread.Sheets[winFpSpread.Sheets.Count - 2].Cells[4, HTKKFile.ColumnLettersToIndex("BD") - 1].Value = soNgayNopCham.ToString();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Before a cell of a supplementary sheet (01-KHBS, 01-1/KHBS, or the listed menus) goes
        /// to the report, a generic number type "16" is replaced by the type the entry sheet
        /// really gives that cell, with its default value, as the XML export does through
        /// GetControlTypeFromSView_01_1_KHBS. iRow and iCol are the 1-based report position; the
        /// entry position comes from the cell whose report position it is.
        /// </summary>
        public static void FormatReport_01_1_KHBS(SheetView sview, int iRow, int iCol, ref string cellType, ref string value, ref string defaultValue, int sheetIndex, HTKKCMCTableInfo tableSInfo)
        {
            try
            {
                if (cellType != "16" || WinSettings.myWinToKhai == null) return;
                HTKKCMCSheetInfo sInfo = WinSettings.ToKhaiInfo.SheetInfos[sheetIndex];
                if (sInfo == null) return;
                if (!("I7,I4,C7,I8,C8,S1,S5,S6,S9,W3".Contains(WinSettings.MenuID) || sInfo.SheetName == "01-KHBS" || sInfo.SheetName == "01-1/KHBS"))
                    return;

                int row = -1, col = -1;
                if (tableSInfo == null)
                {
                    HTKKCMCCellInfo cell = sInfo.StaticCells.Find(c => c.CellReport != null && c.CellReport.RowIndex == iRow && c.CellReport.ColIndex == iCol);
                    if (cell != null) { row = cell.CellTemplate.RowIndex; col = cell.CellTemplate.ColIndex; }
                }
                else
                {
                    HTKKCMCCellInfo footerCell = tableSInfo.Footer.StaticCells.Find(c => c.CellReport != null && c.CellReport.RowIndex == iRow && c.CellReport.ColIndex == iCol);
                    if (footerCell != null) { row = footerCell.CellTemplate.RowIndex; col = footerCell.CellTemplate.ColIndex; }
                    else
                    {
                        // Data rows follow each other from the table's first report row and from
                        // its first entry row alike.
                        HTKKCMCTableCellInfo rowCell = tableSInfo.RowsInfo.Cells.Find(c => c.CellReport != null && c.CellReport.ColIndex == iCol);
                        if (rowCell != null)
                        {
                            row = tableSInfo.Location.DataLocationTemplateRowStart + iRow - tableSInfo.Location.DataLocationReportRowStart;
                            col = rowCell.CellTemplate.ColIndex;
                        }
                    }
                }
                if (row < 1 || col < 1) return;

                string defaultValueCuThe = defaultValue;
                string strControlTypeCuThe = GetControlTypeFromSView_01_1_KHBS(WinSettings.myWinToKhai.winFpSpread.Sheets[sheetIndex], row, col, ref defaultValueCuThe);
                if (!string.IsNullOrEmpty(strControlTypeCuThe))
                {
                    cellType = strControlTypeCuThe;
                    defaultValue = defaultValueCuThe;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// After an imported value is written to a cell of the entry sheet, the row grows to show
        /// a long text whole. iRow and iCol are 1-based.
        /// </summary>
        public static void CellFormatImport(FpSpread winFpSpread, int sheetIndex, int iRow, int iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[sheetIndex];
                string s = sView.Cells[iRow - 1, iCol - 1].Text;
                Row rowSpread = sView.Rows[iRow - 1];
                float h = rowSpread.GetPreferredHeight();
                if (s.Length > 30 && rowSpread.Height < h)
                    rowSpread.Height = h;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
