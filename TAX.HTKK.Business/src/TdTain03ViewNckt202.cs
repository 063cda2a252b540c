/*
 * Drives a two-sheet declaration form built on FarPoint Spread: it fills a name and a rate from a
 * period-specific catalogue file, keeps formulas and running totals in step as cells are edited,
 * validates both sheets and colours their tabs, and adjusts XML during import and export. Each
 * catalogue lookup turns PeriodInfo into a period date and picks a file name through
 * GeneralFunctions.GetCatalogueFileName. isGetDmMoi then chooses between a deserialized new-format
 * catalogue and an older XML file of "###"-joined Cell values. Sheet positions come either from
 * ArrayCellId pairs, used as zero-based [column, row], or from one-based template RowIndex,
 * ColIndex and column-letter values that are reduced by one before indexing. Every method but
 * isGetDmMoi logs errors through HTKKFile.Log; some then rethrow, while the lookups return an
 * empty string or null instead.
 */
using System;
using FarPoint.Win;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using HTKKSerializer;
using HTKKDanhmuc;
using System.Collections.Generic;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Text.RegularExpressions;
using System.Xml;
using System.Reflection;
using System.Drawing;
using System.IO;
using System.Data;
using DataTable = System.Data.DataTable;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Keeps no state beyond the constant cell id below; each public method receives the spread,
    /// the declaration model and the period it works on as arguments.
    /// </summary>
    public class TdTain03ViewNckt202
    {
        /// <summary>
        /// Cell id of the main sheet's total cell; checkTKChinh clears its validation mark when the
        /// detail sheet is hidden.
        /// </summary>
        private string cellId_Tong = "V_46";

        /// <summary>
        /// Parses cellId_Tong again on every access; index 0 is used as the column and index 1 as
        /// the row, as in Cells[id[1], id[0]].
        /// </summary>
        private int[] CellId_Tong
        {
            get { return GeneralFunctions.ArrayCellId(cellId_Tong); }
        }

        /// <summary>
        /// Auto bind data
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            // Fills H_24, Z_24 and F_25 on the main sheet. Any failure is logged and swallowed,
            // including a period type other than M, Q or Y, where month 0 makes the DateTime
            // constructor throw.
            try
            {
                int[] CellIndex_E_25 = GeneralFunctions.ArrayCellId("F_25");
                int[] CellIndex_H_24 = GeneralFunctions.ArrayCellId("H_24");
                int[] CellIndex_Z_24 = GeneralFunctions.ArrayCellId("Z_24");//ma tai nguyen
                // Z_24 decides the branch below: an empty code triggers the default fill,
                // otherwise only the name in H_24 is refreshed from the code.
                string maTainguyen = ConvertHelpers.ConvertToString(sView.Cells[CellIndex_Z_24[1], CellIndex_Z_24[0]].Value);
                string tenTainguyen = ConvertHelpers.ConvertToString(sView.Cells[CellIndex_H_24[1], CellIndex_H_24[0]].Value);

                if (string.IsNullOrEmpty(maTainguyen))
                {
                    //tu dong hien thi ten tai nguyen, ma tai nguyen, thue suat
                    string tenTN = "";
                    int intThang = 0;
                    // Period month is the month itself for M, the first month of the quarter for Q
                    // (Quy 3 gives 3*3-2 = 7), and 12 for Y. The same mapping is repeated in
                    // GetThueSuatByLoaiTN and GetDMTaiNguyen, so all three must change together.
                    if (PeriodInfo.KieuKy == "M")
                    {
                        intThang = int.Parse(PeriodInfo.Thang);
                    }
                    else if (PeriodInfo.KieuKy == "Q")
                    {
                        intThang = int.Parse(PeriodInfo.Quy) * 3 - 2;
                    }
                    else if (PeriodInfo.KieuKy == "Y")//trường hợp quyết toán năm 2008
                    {
                        intThang = 12;
                    }
                    int intNam = int.Parse(PeriodInfo.Nam);
                    DateTime dtPerioad = new DateTime(intNam, intThang, 1);
                    // With the new catalogue the default code is V5, otherwise 0702; the name is
                    // the same literal in both branches, and the rate is looked up by that name,
                    // which in the new-catalogue case yields the V5 rate.
                    if (isGetDmMoi(dtPerioad, PeriodInfo))
                    {
                        //tai nguyen khac
                        sView.Cells[CellIndex_H_24[1], CellIndex_H_24[0]].Value = "Nước thiên nhiên dùng cho sản xuất thủy điện";
                        sView.Cells[CellIndex_Z_24[1], CellIndex_Z_24[0]].Value = "V5";
                        sView.Cells[CellIndex_E_25[1], CellIndex_E_25[0]].Value = GetThueSuatByLoaiTN(PeriodInfo, "Nước thiên nhiên dùng cho sản xuất thủy điện");
                    }
                    else
                    {
                        //ma nghề khác
                        sView.Cells[CellIndex_H_24[1], CellIndex_H_24[0]].Value = "Nước thiên nhiên dùng cho sản xuất thủy điện";
                        sView.Cells[CellIndex_Z_24[1], CellIndex_Z_24[0]].Value = "0702";
                        sView.Cells[CellIndex_E_25[1], CellIndex_E_25[0]].Value = GetThueSuatByLoaiTN(PeriodInfo, "Nước thiên nhiên dùng cho sản xuất thủy điện");
                    }
                }
                else
                {
                    // A code is present, so only the name is refreshed from the entries kept by
                    // GetDMTaiNguyen; an unknown code writes an empty string over H_24, and F_25
                    // is left as it is.
                    sView.Cells[CellIndex_H_24[1], CellIndex_H_24[0]].Value = GetTenTaiNguyenByMaLoaiTN(PeriodInfo, maTainguyen);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// event change value cell H_24
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Recomputes the rate in F_25 only when the active cell is H_24. The position comes
            // from the active sheet's active cell rather than from iRow and iCol, while the value
            // is read and written on Sheets[0], so the main sheet must be the active one.
            try
            {

                int[] thueSuat_Pos = GeneralFunctions.ArrayCellId("F_25");
                int[] MaNganhNghe_Pos = GeneralFunctions.ArrayCellId("H_24");

                int curCel = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int curRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                // The non-short-circuit & evaluates both comparisons; the result is the same as
                // with &&.
                if ((curCel == MaNganhNghe_Pos[0]) & (curRow == MaNganhNghe_Pos[1]))
                {
                    // An empty H_24 is read as an empty string. The catch logs any error and
                    // rethrows it.
                    string maNN = ConvertHelpers.ConvertToString(winFpSpread.Sheets[0].Cells[MaNganhNghe_Pos[1], MaNganhNghe_Pos[0]].Value);
                    // H_24 holds the name, which the old catalogue compares with its name field; a
                    // name with no match sets F_25 to an empty string.
                    winFpSpread.Sheets[0].Cells[thueSuat_Pos[1], thueSuat_Pos[0]].Value = GetThueSuatByLoaiTN(PeriodInfo, maNN);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// event change value cell H_24, I, K
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                string formula = string.Format("ROUND(I{0}*K{0}*$E$25/100,0)", iRow);

                int[] cellChangeID = new int[2] { (int)iCol - 1, (int)iRow - 1 };
                List<int[]> lstCell = new List<int[]>()
                {
                    GeneralFunctions.ArrayCellId("H_24"),
                    GeneralFunctions.ArrayCellId("I_" + iRow),
                    GeneralFunctions.ArrayCellId("K_" + iRow)
                };

                XuLyCellChange(winFpSpread.Sheets[0], cellChangeID, lstCell[0], lstCell[1], lstCell[2]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Keeps derived columns on the active detail sheet in step: an edit in column U on a
        /// table's header row refreshes the grand total and that table's U column, and an edit in
        /// column R refreshes that row's U value and the table's R total. Errors are logged and not
        /// rethrown.
        /// </summary>
        public void CellChange_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            //sheet pl03-1
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[winFpSpread.ActiveSheetIndex];

                // chỉnh sửa dữ liệu trên báo cáo tổng hợp
                if (iCol == HTKKFile.ColumnLettersToIndex("U"))
                {
                    //update tổng số trên tờ khai chính
                    double tongKhauTru = 0;
                    bool isTongRow = false;
                    int iTable = -1;
                    // Sums header cell 5 of every table, not only the edited one, so the grand
                    // total covers all tables; if several header rows matched iRow, iTable would
                    // end on the last of them.
                    for (int i = 0; i < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; i++)
                    {
                        HTKKCMCTableInfo oTable = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i];
                        if (iRow == oTable.Header.StaticCells[5].CellTemplate.RowIndex)
                        {
                            iTable = i;
                            isTongRow = true;
                        }
                        // The value comes from the ToKhaiInfo model, not from the sheet, with dots
                        // removed as group separators: "1.250.000" becomes 1250000.
                        tongKhauTru += ConvertHelpers.ConvertToDouble(oTable.Header.StaticCells[5].Value.Replace(".", ""));
                    }
                    if (isTongRow)
                    {
                        // If no static cell has this path, Find returns null, the next line
                        // throws, and the error is only logged.
                        HTKKCMCCellInfo cellInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(cell => cell.Path.Equals("PL_03_1_TD_TAIN/tongCong"));
                        winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1].Value = tongKhauTru;

                        //cập nhật cột ước tính sản lượng để tính số thuế được khấu trừ
                        HTKKCMCTableInfo tbl = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iTable];
                        // A table's rows end where the next table starts. The last table instead
                        // ends at its start plus its row count. The column-R branch below uses the
                        // same bound, one row before the next table's start.
                        int rowStart = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1 > iTable ? ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iTable + 1].Location.DataLocationTemplateRowStart - 1 : ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iTable].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iTable].RowsValues.Count;
                        // For each data row, U = header rate * R / 100: a header value "5.000" and
                        // an R of 20 give 5000 * 0.2 = 1000. Commas in R are turned into dots
                        // before conversion.
                        for (int rIndex = tbl.Location.DataLocationTemplateRowStart; rIndex < rowStart; rIndex++)
                        {
                            double sanLuong = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[rIndex - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            double thueXuatTN = ConvertHelpers.ConvertToDouble(tbl.Header.StaticCells[5].Value.Replace(".", ""));
                            double soThueduocTru = thueXuatTN * (sanLuong / 100);
                            winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[rIndex - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = soThueduocTru;
                        }
                    }
                }
                else if (iCol == HTKKFile.ColumnLettersToIndex("R"))
                {
                    //cập nhật ước tính sản lượng trên tờ nhánh
                    for (int table = 0; table < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; table++)
                    {
                        double total = 0;
                        int iTable = -1;
                        HTKKCMCTableInfo tbl = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[table];
                        int rowStart = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1 > table ? ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[table + 1].Location.DataLocationTemplateRowStart - 1 : ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[table].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[table].RowsValues.Count;
                        for (int rIndex = tbl.Location.DataLocationTemplateRowStart; rIndex < rowStart; rIndex++)
                        {

                            double sanLuong = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[rIndex - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            double thueXuatTN = ConvertHelpers.ConvertToDouble(tbl.Header.StaticCells[5].Value.Replace(".", ""));
                            // Every row's R value is added whether or not it is the edited row, so
                            // rows holding 10, 20 and 30 give a total of 60.
                            total += sanLuong;
                            // Only the edited row's U cell is rewritten here; other rows keep
                            // their U values.
                            if (iRow == rIndex)
                            {
                                iTable = table;
                                //cập nhật số thuế được khấu trừ
                                double soThueduocTru = thueXuatTN * (sanLuong / 100);
                                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = soThueduocTru;
                            }

                        }
                        // The table total goes into column R on the row of header cell 4; tables
                        // that do not contain the edited row are left untouched.
                        if (iTable > -1)
                            winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[iTable].Header.StaticCells[4].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Value = total;

                    }

                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        //Tính số thuế được khấu trừ cho khu vực tổng hợp của PL03_1_TD_TAIN khi mở lại TK
        public void UpdateFormula_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                //update tổng số trên tờ khai chính
                double tongKhauTru = 0;
                // This reruns the main-sheet total from the column-U branch of
                // CellChange_1 when a saved return is opened. It uses the same
                // dot-stripped header values and the same "tongCong" path.
                for (int i = 0; i < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; i++)
                {
                    HTKKCMCTableInfo oTable = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i];
                    tongKhauTru += ConvertHelpers.ConvertToDouble(oTable.Header.StaticCells[5].Value.Replace(".", ""));
                }
                // A null result from Find makes the next line throw; the error is logged and the
                // total is not written.
                HTKKCMCCellInfo cellInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(cell => cell.Path.Equals("PL_03_1_TD_TAIN/tongCong"));
                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1].Value = tongKhauTru;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///  xử lý sự kiện cell change
        /// </summary>
        /// <param name="sView">Sheet view</param>
        private void XuLyCellChange(SheetView sView, int[] cellChangeID, int[] ct22, int[] ct25, int[] ct26)
        {
            try
            {
                // cellChangeID[1] is zero-based, so one is added for the A1-style formula: row
                // index 29 yields "ROUND(I30*K30*$F$25/100,0)" in O30. When H_24 is the changed
                // cell, the formula lands in row 24.
                string formula = string.Format("ROUND(I{0}*K{0}*$F$25/100,0)", (cellChangeID[1] + 1).ToString());
                int cellIndex = HTKKFile.ColumnLettersToIndex("O") - 1;
                // The three branches make the same write; they differ only in which id matched.
                if (ct22[0] == cellChangeID[0] && ct22[1] == cellChangeID[1])
                {
                    sView.Cells[cellChangeID[1], cellIndex].Formula = formula;
                }
                else if (ct25[0] == cellChangeID[0] && ct25[1] == cellChangeID[1])
                {
                    sView.Cells[cellChangeID[1], cellIndex].Formula = formula;
                }
                else if (ct26[0] == cellChangeID[0] && ct26[1] == cellChangeID[1])
                {
                    sView.Cells[cellChangeID[1], cellIndex].Formula = formula;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Lấy thuế suất theo mã loại tài nguyên
        /// </summary>
        /// <param name="loaiTN"></param>
        /// <returns></returns>
        public string GetThueSuatByLoaiTN(HTKKPeriodInfo PeriodInfo, string loaiTN)
        {
            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();

                //lay catalogue nam
                DateTime dtPerioad;
                string fileCatalogues = "";
                int intThang = 0;
                if (PeriodInfo.KieuKy == "M")
                {
                    intThang = int.Parse(PeriodInfo.Thang);
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    intThang = int.Parse(PeriodInfo.Quy) * 3 - 2;
                }
                else if (PeriodInfo.KieuKy == "Y")//trường hợp quyết toán năm 2008
                {
                    intThang = 12;
                }
                int intNam = int.Parse(PeriodInfo.Nam);
                dtPerioad = new DateTime(intNam, intThang, 1);
                // For yearly periods in the four years listed below, a fixed fragment of the
                // catalogue path is replaced with another file name; if the fragment is absent,
                // Replace leaves the path unchanged. Other years and period types use the first
                // name returned.
                if (PeriodInfo.KieuKy == "Y")
                {
                    string nam = PeriodInfo.Nam;
                    switch (nam)
                    {
                        case "2008":
                            fileCatalogues = GeneralFunctions.GetCatalogueFileName(dtPerioad)[0].Replace("Catalogue_052008_01", "CatalogueQTTN_2008_01");
                            break;
                        case "2010":
                            fileCatalogues = GeneralFunctions.GetCatalogueFileName(dtPerioad)[0].Replace("Catalogue_072010_01", "CatalogueQTTN_2010_01");
                            break;
                        case "2014":
                            fileCatalogues = GeneralFunctions.GetCatalogueFileName(dtPerioad)[0].Replace("Catalogue_022014_01", "CatalogueQTTN_2014_01");
                            break;
                        case "2016":
                            fileCatalogues = GeneralFunctions.GetCatalogueFileName(dtPerioad)[0].Replace("Catalogue_072016_01", "CatalogueQTTN_2016_01");
                            break;
                        default:
                            fileCatalogues = GeneralFunctions.GetCatalogueFileName(dtPerioad)[0];
                            break;
                    }
                }
                else
                {
                    fileCatalogues = GeneralFunctions.GetCatalogueFileName(dtPerioad)[0];
                }
                // New-format catalogue: items are deserialized with Serializer and the first item
                // whose ma is V5 supplies the rate; loaiTN is not consulted in this branch.
                if (isGetDmMoi(dtPerioad, PeriodInfo))
                {
                    Serializer ser = new Serializer();
                    string xmlString = System.IO.File.ReadAllText(fileCatalogues);
                    danhmuc model = ser.Deserialize<danhmuc>(xmlString);
                    // A null model or an empty item list falls through to the empty-string return.
                    if (model != null && model.items.Count > 0)
                    {
                        List<CatalogItem> items = model.items;
                        for (int i = 0; i < items.Count; i++)
                        {
                            CatalogItem it = items[i];
                            // Mirrors the field order of the old "###" format, so index 1 is ma
                            // and index 4 is thuesuat in both branches.
                            var arrGiaTri = new[] { it.id, it.ma, it.ten, it.dvt, it.thuesuat, "0", "1" };
                            string id = arrGiaTri[0];
                            string ma = arrGiaTri[1];
                            string thueXuat = arrGiaTri[4];
                            if (ma.Equals("V5"))
                            {
                                return thueXuat;
                            }
                        }
                    }
                }
                else
                {
                    // Old-format catalogue: each Cell element's Value attribute is split on "###",
                    // field 2 is compared with loaiTN and field 4 returned, first match wins. The
                    // comparison is exact and case-sensitive.
                    XmlDocument doc = new XmlDocument();
                    doc.Load(fileCatalogues);
                    XmlNodeList nodeList = doc.GetElementsByTagName("Cell");

                    foreach (XmlNode node in nodeList)
                    {
                        // A Cell without a Value attribute makes this line throw, which ends the
                        // whole lookup with an empty string.
                        string value = node.Attributes["Value"].Value;
                        var arrGiaTri = System.Text.RegularExpressions.Regex.Split(value, "###");

                        string thueXuat = arrGiaTri[4];
                        string ten = arrGiaTri[2];

                        if (ten.Equals(loaiTN))
                            return thueXuat;
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Lấy tên tài nguyên theo mã loại tài nguyên
        /// </summary>
        /// <param name="maLoaiTN"></param>
        /// <returns></returns>
        public string GetTenTaiNguyenByMaLoaiTN(HTKKPeriodInfo PeriodInfo, string maLoaiTN)
        {
            try
            {
                Dictionary<string, string> dic = GetDMTaiNguyen(PeriodInfo);
                // A linear scan with Equals; it gives the same exact, case-sensitive answer as a
                // key lookup.
                foreach (string key in dic.Keys)
                {
                    if (key.Equals(maLoaiTN))
                    {
                        return dic[key];
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Validate
        /// </summary>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                //kiem tra to khai chinh
                checkTKChinh(winFpSpread.Sheets[0], winFpSpread.Sheets[1], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);

                if (winFpSpread.Sheets[1] != null && winFpSpread.Sheets[1].Visible) // PL03_1_TD_TAIN - thông tin chi tiết tài nguyên
                    checkPL3_1(winFpSpread.Sheets[1], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// check tờ khai chinh
        /// </summary>
        private void checkTKChinh(SheetView sView, SheetView sViewPL, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                #region thong so co ban
                int lv = 0;
                levelWarning.TryGetValue(0, out lv);

                HTKKCMCSheetInfo oSheet = ToKhaiInfo.SheetInfos[0];//sheet 0: tờ khai chính
                HTKKCMCTableInfo oTable = oSheet.Tables[0];

                // DataLocationTemplateRowStart is one-based; start is the zero-based sheet row of
                // the first data row, so data row i sits at start + i.
                int start = oTable.Location.DataLocationTemplateRowStart - 1;
                HTKKCMCRowInfo rInfo = oTable.RowsInfo;
                // Columns C, F, I, K and V feed HaveToValidateRow in this order; only C and F are
                // checked below, the other three only help decide whether the row has input.
                int MST_top_50_tn_2 = HTKKFormater.GetColunmIndexByColumName("C");//MST_top_50_tn_2
                int MST_hach_toan_phu_thu = HTKKFormater.GetColunmIndexByColumName("F");//MST_hach_toan_phu_thu
                int ma_loai_tai_nguyen = HTKKFormater.GetColunmIndexByColumName("I");//ma_loai_tai_nguyen
                int sl_tai_nguyen = HTKKFormater.GetColunmIndexByColumName("K");//sl_tai_nguyen
                int phu_thu = HTKKFormater.GetColunmIndexByColumName("V");//phu_thu
                string[] arrHeaderVal = new string[5];
                List<string> arrThuThu = new List<string>();
                List<string> arrThue523 = new List<string>();
                #endregion

                #region check dong
                for (int i = 0; i < oTable.RowsValues.Count; i++)
                {
                    arrHeaderVal[0] = ConvertHelpers.ConvertToString(sView.Cells[start + i, MST_top_50_tn_2].Value);
                    arrHeaderVal[1] = ConvertHelpers.ConvertToString(sView.Cells[start + i, MST_hach_toan_phu_thu].Value);
                    arrHeaderVal[2] = ConvertHelpers.ConvertToString(sView.Cells[start + i, ma_loai_tai_nguyen].Value);
                    arrHeaderVal[3] = ConvertHelpers.ConvertToString(sView.Cells[start + i, sl_tai_nguyen].Value);
                    arrHeaderVal[4] = ConvertHelpers.ConvertToString(sView.Cells[start + i, phu_thu].Value);

                    // A row without input has its marks cleared on all five columns and is
                    // skipped, so empty rows raise no errors.
                    bool isRow = GeneralFunctions.HaveToValidateRow(rInfo, arrHeaderVal);
                    if (!isRow)
                    {
                        //xoa warning se khong nhap;
                        HTKKFile.RemoveValidate(sView, start + i, MST_top_50_tn_2, false);
                        HTKKFile.RemoveValidate(sView, start + i, MST_hach_toan_phu_thu, false);
                        HTKKFile.RemoveValidate(sView, start + i, ma_loai_tai_nguyen, false);
                        HTKKFile.RemoveValidate(sView, start + i, sl_tai_nguyen, false);
                        HTKKFile.RemoveValidate(sView, start + i, phu_thu, false);
                        continue;
                    }
                    // Column C is required; a blank cell is marked pink with the message taken
                    // from cell E_15 and the level becomes 2.
                    if (string.IsNullOrEmpty(arrHeaderVal[0]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, start + i, MST_top_50_tn_2, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")));
                        lv = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, start + i, MST_top_50_tn_2, false);


                    // Column F is optional; only a non-empty value failing CheckMaSoThue is
                    // marked, with the E_13 message.
                    if (!ValidateBase.CheckMaSoThue(arrHeaderVal[1]) && !string.IsNullOrEmpty(arrHeaderVal[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, start + i, MST_hach_toan_phu_thu, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        lv = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, start + i, MST_hach_toan_phu_thu, false);
                }
                // With the detail sheet hidden, the mark on total cell V_46 is cleared and a level
                // of 1 carried in from levelWarning drops to 0; a level of 2 stays.
                if (!sViewPL.Visible)
                {
                    HTKKFile.RemoveValidate(sView, CellId_Tong[1], CellId_Tong[0], false);
                    if (lv == 1)
                        lv = 0;
                }
                #endregion

                #region Tab Warning
                if (lv == 2)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (lv == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// check tờ khai phụ lục 03-1/TD-TAIN
        /// </summary>
        private void checkPL3_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                #region thong so co ban
                int lv = 0;
                levelWarning.TryGetValue(1, out lv);
                HTKKCMCSheetInfo oSheet = ToKhaiInfo.SheetInfos[1];//sheet 1: pl03-1-td-tain
                List<HTKKCMCTableInfo> lstTable = oSheet.Tables;
                if (lstTable.Count > 0)
                {
                    // Header slots 0, 3, 6 and 7 and row slots 0 and 7 are filled with table 0's
                    // template defaults and stay fixed for all tables; the remaining slots are
                    // read from the sheet per table or per row.
                    var headerOfTableTemplate = lstTable[0].Header;
                    string[] arrStaticHeaderVal = new string[8];
                    string maDaiLy = lstTable[0].Header.StaticCells[0].DefaultValue;
                    string tenDaiLy = lstTable[0].Header.StaticCells[3].DefaultValue;
                    string slccb = lstTable[0].Header.StaticCells[6].DefaultValue;
                    string slccn = lstTable[0].Header.StaticCells[7].DefaultValue;
                    arrStaticHeaderVal[0] = maDaiLy;
                    arrStaticHeaderVal[3] = tenDaiLy;
                    arrStaticHeaderVal[6] = slccb;
                    arrStaticHeaderVal[7] = slccn;

                    string[] arrDynHeaderVal = new string[8];
                    string MaDonViSXRaSP = lstTable[0].RowsInfo.Cells[0].DefaultValue;
                    string SLccb = lstTable[0].RowsInfo.Cells[6].DefaultValue;
                    string SLccn = lstTable[0].RowsInfo.Cells[7].DefaultValue;
                    arrDynHeaderVal[0] = MaDonViSXRaSP;
                    arrDynHeaderVal[6] = SLccb;
                    arrDynHeaderVal[7] = SLccn;

                    HTKKCMCStaticOfTable Header = new HTKKCMCStaticOfTable();
                    HTKKCMCRowInfo Rows = new HTKKCMCRowInfo();
                    int startDynRow = 0;
                    for (int t = 0; t < lstTable.Count; t++)
                    {
                        Header = lstTable[t].Header;
                        Rows = lstTable[t].RowsInfo;

                        // Zero-based sheet row of the table's first data row; header cells use
                        // their own template RowIndex and ColIndex minus one.
                        startDynRow = lstTable[t].Location.DataLocationTemplateRowStart - 1;
                        arrStaticHeaderVal[1] = ConvertHelpers.ConvertToString(sView.Cells[Header.StaticCells[1].CellTemplate.RowIndex - 1, Header.StaticCells[1].CellTemplate.ColIndex - 1].Value);
                        arrStaticHeaderVal[2] = ConvertHelpers.ConvertToString(sView.Cells[Header.StaticCells[2].CellTemplate.RowIndex - 1, Header.StaticCells[2].CellTemplate.ColIndex - 1].Value);
                        arrStaticHeaderVal[4] = ConvertHelpers.ConvertToString(sView.Cells[Header.StaticCells[4].CellTemplate.RowIndex - 1, Header.StaticCells[4].CellTemplate.ColIndex - 1].Value);
                        arrStaticHeaderVal[5] = ConvertHelpers.ConvertToString(sView.Cells[Header.StaticCells[5].CellTemplate.RowIndex - 1, Header.StaticCells[5].CellTemplate.ColIndex - 1].Value);

                        // Every table's header is tested against table 0's header template.
                        bool isValidHeader = GeneralFunctions.HaveToValidateHeaderRow(headerOfTableTemplate, arrStaticHeaderVal);
                        bool haveInputDynRows = false;
                        decimal ti_le_phan_bo = 0;
                        for (int r = 0; r < lstTable[t].RowsValues.Count; r++)
                        {
                            arrDynHeaderVal[1] = ConvertHelpers.ConvertToString(sView.Cells[startDynRow + r, Rows.Cells[1].CellTemplate.ColIndex - 1].Value);
                            arrDynHeaderVal[2] = ConvertHelpers.ConvertToString(sView.Cells[startDynRow + r, Rows.Cells[2].CellTemplate.ColIndex - 1].Value);
                            arrDynHeaderVal[3] = ConvertHelpers.ConvertToString(sView.Cells[startDynRow + r, Rows.Cells[3].CellTemplate.ColIndex - 1].Value);
                            arrDynHeaderVal[4] = ConvertHelpers.ConvertToString(sView.Cells[startDynRow + r, Rows.Cells[4].CellTemplate.ColIndex - 1].Value);
                            arrDynHeaderVal[5] = ConvertHelpers.ConvertToString(sView.Cells[startDynRow + r, Rows.Cells[5].CellTemplate.ColIndex - 1].Value);
                            arrDynHeaderVal[6] = ConvertHelpers.ConvertToString(sView.Cells[startDynRow + r, Rows.Cells[6].CellTemplate.ColIndex - 1].Value);
                            // A data row counts as input only if it is visible and
                            // HaveToValidateRow accepts it.
                            bool isVisibleRow = sView.Cells[startDynRow + r, Rows.Cells[1].CellTemplate.ColIndex - 1].Row.Visible;
                            bool isRow = GeneralFunctions.HaveToValidateRow(Rows, arrDynHeaderVal);
                            if (isRow && isVisibleRow)
                            {
                                haveInputDynRows = true;
                            }
                            else if (isValidHeader)
                            {
                                HTKKFile.RemoveValidate(sView, startDynRow + r, Rows.Cells[1].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, startDynRow + r, Rows.Cells[2].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, startDynRow + r, Rows.Cells[3].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, startDynRow + r, Rows.Cells[4].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidateBackGround(sView, startDynRow + r, Rows.Cells[5].CellTemplate.ColIndex - 1);
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, startDynRow + r, Rows.Cells[1].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, startDynRow + r, Rows.Cells[2].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, startDynRow + r, Rows.Cells[3].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, startDynRow + r, Rows.Cells[4].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidateBackGround(sView, startDynRow + r, Rows.Cells[5].CellTemplate.ColIndex - 1);
                                continue;
                            }

                            // Row cell 2 is optional; a non-empty value must pass CheckMaSoThue,
                            // else it is marked with the E_13 message.
                            if (!string.IsNullOrEmpty(arrDynHeaderVal[2]))
                            {
                                if (!ValidateBase.CheckMaSoThue(arrDynHeaderVal[2]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startDynRow + r, Rows.Cells[2].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                                    lv = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, startDynRow + r, Rows.Cells[2].CellTemplate.ColIndex - 1, false);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, startDynRow + r, Rows.Cells[2].CellTemplate.ColIndex - 1, false);
                            }

                            // Row cell 3 is required and a blank value is marked with the E_15
                            // message.
                            if (string.IsNullOrEmpty(arrDynHeaderVal[3]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startDynRow + r, Rows.Cells[3].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")));
                                lv = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, startDynRow + r, Rows.Cells[3].CellTemplate.ColIndex - 1, false);
                            }
                            // Row cell 4 adds to the table's allocation total; cell 5 must convert
                            // to a non-zero number, else it is marked with the E_15 message.
                            ti_le_phan_bo += (decimal)ConvertHelpers.ConvertToDouble(arrDynHeaderVal[4]);
                            if (ConvertHelpers.ConvertToDouble(arrDynHeaderVal[5]) == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startDynRow + r, Rows.Cells[5].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")));
                                lv = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidateBackGround(sView, startDynRow + r, Rows.Cells[5].CellTemplate.ColIndex - 1);
                            }

                        }

                        // A table with neither header nor row input has its header marks cleared
                        // and is not checked further.
                        if (!haveInputDynRows && !isValidHeader)
                        {
                            HTKKFile.RemoveValidate(sView, Header.StaticCells[1].CellTemplate.RowIndex - 1, Header.StaticCells[1].CellTemplate.ColIndex - 1, false);
                            HTKKFile.RemoveValidate(sView, Header.StaticCells[2].CellTemplate.RowIndex - 1, Header.StaticCells[2].CellTemplate.ColIndex - 1, false);
                            HTKKFile.RemoveValidate(sView, Header.StaticCells[5].CellTemplate.RowIndex - 1, Header.StaticCells[5].CellTemplate.ColIndex - 1, false);
                        }
                        else
                        {
                            //kiem tra ti le phan bo
                            if (ti_le_phan_bo != 100)
                            {
                                for (int j = 0; j < lstTable[t].RowsValues.Count; j++)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startDynRow + j, Rows.Cells[4].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));
                                    lv = 2;
                                }
                            }
                            else
                            {
                                for (int j = 0; j < lstTable[t].RowsValues.Count; j++)
                                    HTKKFile.RemoveValidate(sView, startDynRow + j, Rows.Cells[4].CellTemplate.ColIndex - 1, false);
                            }
                            //kiem tra Ma dai ly nop thue
                            if (string.IsNullOrEmpty(arrStaticHeaderVal[1]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, Header.StaticCells[1].CellTemplate.RowIndex - 1, Header.StaticCells[1].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")));
                                lv = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sView, Header.StaticCells[1].CellTemplate.RowIndex - 1, Header.StaticCells[1].CellTemplate.ColIndex - 1, false);
                            //kiem tra MST dai ly
                            if (!string.IsNullOrEmpty(arrStaticHeaderVal[2]))
                            {
                                if (!ValidateBase.CheckMaSoThue(arrStaticHeaderVal[2]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, Header.StaticCells[2].CellTemplate.RowIndex - 1, Header.StaticCells[2].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                                    lv = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, Header.StaticCells[2].CellTemplate.RowIndex - 1, Header.StaticCells[2].CellTemplate.ColIndex - 1, false);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, Header.StaticCells[2].CellTemplate.RowIndex - 1, Header.StaticCells[2].CellTemplate.ColIndex - 1, false);
                            }
                            if (ConvertHelpers.ConvertToDouble(arrStaticHeaderVal[5]) == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, Header.StaticCells[5].CellTemplate.RowIndex - 1, Header.StaticCells[5].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                                lv = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sView, Header.StaticCells[5].CellTemplate.RowIndex - 1, Header.StaticCells[5].CellTemplate.ColIndex - 1, false);
                        }

                    }

                }
                #endregion

                #region Tab Warning
                if (lv == 2)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (lv == 1)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// hàm hỗ trợ import XML
        /// </summary>
        /// <param name="ToKhaiInfo"></param>
        public void ResetSheetTableDefaults(HTKKCMCToKhaiInfo ToKhaiInfo, XmlNode xmlSheet)
        {
            try
            {
                HTKKCMCSheetInfo oSheet = ToKhaiInfo.SheetInfos[1];//sheet 1: pl03-1-td-tain
                if (oSheet == null) return;

                HTKKCMCTableInfo oTable = oSheet.Tables[4];
                if (oTable == null) return;

                //set mac dinh cho ngang
                oTable.RowsInfo.RowDefaultDisplay = "0";
                // Only the first row value is hidden; further rows keep their RowDisplay.
                oTable.RowsValues[0].RowDisplay = "0";

                // TablePath loses everything up to and including its first '/', making it relative
                // to xmlSheet: "A/B/C" becomes "B/C". A path with no '/' is kept whole, since
                // IndexOf gives -1 and Remove(0, 0) changes nothing.
                XmlNodeList nodesSheet = xmlSheet.SelectNodes(oTable.TablePath.Remove(0, oTable.TablePath.IndexOf('/') + 1));
                for (int i = 0; i < nodesSheet.Count; i++)
                {
                    for (int j = 0; j < oTable.RowsInfo.Cells.Count; j++)
                    {
                        // Cell paths are resolved under each matched node; cells with no node are
                        // skipped, so no new elements are added.
                        XmlNode node = nodesSheet[i].SelectSingleNode(oTable.RowsInfo.Cells[j].Path);
                        if (node != null)
                            node.InnerText = oTable.RowsInfo.Cells[j].DefaultValue;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// hàm hỗ trợ import XML
        /// </summary>
        /// <param name="ToKhaiInfo"></param>
        public void ResetTwoTableDefaults(HTKKCMCToKhaiInfo ToKhaiInfo, XmlNode xmlSheet)
        {
            try
            {
                HTKKCMCSheetInfo oSheet = ToKhaiInfo.SheetInfos[2];//sheet 2
                if (oSheet == null) return;

                HTKKCMCTableInfo oTable = oSheet.Tables[1];
                if (oTable != null)
                {
                    //set mac dinh cho ngang
                    oTable.RowsInfo.RowDefaultDisplay = "0";
                    oTable.RowsValues[0].RowDisplay = "0";

                    XmlNodeList nodesSheet = xmlSheet.SelectNodes(oTable.TablePath.Remove(0, oTable.TablePath.IndexOf('/') + 1));
                    for (int i = 0; i < nodesSheet.Count; i++)
                    {
                        for (int j = 0; j < oTable.RowsInfo.Cells.Count; j++)
                        {
                            XmlNode node = nodesSheet[i].SelectSingleNode(oTable.RowsInfo.Cells[j].Path);
                            if (node != null)
                                node.InnerText = oTable.RowsInfo.Cells[j].DefaultValue;
                        }
                    }
                }

                HTKKCMCTableInfo oTable1 = oSheet.Tables[4];
                if (oTable1 != null)
                {
                    //set mac dinh cho ngang
                    oTable1.RowsInfo.RowDefaultDisplay = "0";
                    oTable1.RowsValues[0].RowDisplay = "0";

                    XmlNodeList nodesSheet1 = xmlSheet.SelectNodes(oTable1.TablePath.Remove(0, oTable1.TablePath.IndexOf('/') + 1));
                    for (int i = 0; i < nodesSheet1.Count; i++)
                    {
                        for (int j = 0; j < oTable1.RowsInfo.Cells.Count; j++)
                        {
                            XmlNode node = nodesSheet1[i].SelectSingleNode(oTable1.RowsInfo.Cells[j].Path);
                            if (node != null)
                                node.InnerText = oTable1.RowsInfo.Cells[j].DefaultValue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Builds the code-to-name dictionary for the period, using the same period date, file
        /// choice and catalogue format test as GetThueSuatByLoaiTN. On any error, including a
        /// duplicate code reaching Dictionary.Add, it logs and returns null rather than an empty
        /// dictionary.
        /// </summary>
        private Dictionary<string, string> GetDMTaiNguyen(HTKKPeriodInfo PeriodInfo)
        {

            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();

                //lay catalogue nam
                DateTime dtPerioad;
                string fileCatalogues = "";
                int intThang = 0;
                if (PeriodInfo.KieuKy == "M")
                {
                    intThang = int.Parse(PeriodInfo.Thang);
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    intThang = int.Parse(PeriodInfo.Quy) * 3 - 2;
                }
                else if (PeriodInfo.KieuKy == "Y")//trường hợp quyết toán năm 2008
                {
                    intThang = 12;
                }
                int intNam = int.Parse(PeriodInfo.Nam);
                dtPerioad = new DateTime(intNam, intThang, 1);
                if (PeriodInfo.KieuKy == "Y")
                {
                    string nam = PeriodInfo.Nam;
                    switch (nam)
                    {
                        case "2008":
                            fileCatalogues = GeneralFunctions.GetCatalogueFileName(dtPerioad)[0].Replace("Catalogue_052008_01", "CatalogueQTTN_2008_01");
                            break;
                        case "2010":
                            fileCatalogues = GeneralFunctions.GetCatalogueFileName(dtPerioad)[0].Replace("Catalogue_072010_01", "CatalogueQTTN_2010_01");
                            break;
                        case "2014":
                            fileCatalogues = GeneralFunctions.GetCatalogueFileName(dtPerioad)[0].Replace("Catalogue_022014_01", "CatalogueQTTN_2014_01");
                            break;
                        case "2016":
                            fileCatalogues = GeneralFunctions.GetCatalogueFileName(dtPerioad)[0].Replace("Catalogue_072016_01", "CatalogueQTTN_2016_01");
                            break;
                        default:
                            fileCatalogues = GeneralFunctions.GetCatalogueFileName(dtPerioad)[0];
                            break;
                    }
                }
                else
                {
                    fileCatalogues = GeneralFunctions.GetCatalogueFileName(dtPerioad)[0];
                }
                if (isGetDmMoi(dtPerioad, PeriodInfo))
                {
                    Serializer ser = new Serializer();
                    string xmlString = System.IO.File.ReadAllText(fileCatalogues);
                    danhmuc model = ser.Deserialize<danhmuc>(xmlString);
                    if (model != null && model.items.Count > 0)
                    {
                        List<CatalogItem> items = model.items;
                        for (int i = 0; i < items.Count; i++)
                        {
                            CatalogItem it = items[i];
                            var arrGiaTri = new[] { it.id, it.ma, it.ten, it.dvt, it.thuesuat, "0", "1" };
                            string id = arrGiaTri[0];
                            string ma = arrGiaTri[1];
                            string ten = arrGiaTri[2];
                            // In the new format only code V5 is kept; a second V5 item would make
                            // Add throw and the method return null.
                            if (ma.Equals("V5"))
                            {
                                dic.Add(ma, ten);
                            }

                        }
                    }
                }
                else
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(fileCatalogues);
                    XmlNodeList nodeList = doc.GetElementsByTagName("Cell");

                    foreach (XmlNode node in nodeList)
                    {
                        string value = node.Attributes["Value"].Value;
                        var arrGiaTri = System.Text.RegularExpressions.Regex.Split(value, "###");

                        string id = arrGiaTri[0];
                        string ma = arrGiaTri[1];
                        string ten = arrGiaTri[2];

                        // Old format: only entries whose last field is "1" are considered.
                        if (arrGiaTri[arrGiaTri.Length - 1].Equals("1"))
                        {
                            // Entries kept: id at least 404 with a code starting "07", id exactly
                            // 469, or id below 404 with a code starting "09". For example id 410
                            // with code "0702" is kept, id 300 with "0702" is not. A code shorter
                            // than two characters makes Substring throw, so the method returns
                            // null.
                            if ((ConvertHelpers.ConvertToInt(id) >= 404 && ma.Substring(0, 2).Equals("07")) || (ConvertHelpers.ConvertToInt(id) == 469) ||
                                (ConvertHelpers.ConvertToInt(id) < 404 && ma.Substring(0, 2).Equals("09")))
                            {
                                dic.Add(ma, ten);
                            }
                        }
                    }
                }
                return dic;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        //xuất ra xml
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                XmlNode nodeTieuMuc = xmlNode.SelectSingleNode("//tieuMucHachToan");
                if (nodeTieuMuc != null && !string.IsNullOrEmpty(PeriodInfo.TieuMucHachToanVal))
                {
                    nodeTieuMuc.InnerText = PeriodInfo.TieuMucHachToanVal;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        /// <summary>
        /// Decides whether the period uses the new-format catalogue by comparing the period date
        /// and its end date with the fixed cutoff parsed below. It returns true only from the
        /// branches below; every other path ends at false. It has no catch, so parse errors reach
        /// the caller's handler.
        /// </summary>
        private bool isGetDmMoi(DateTime dtPeriod, HTKKPeriodInfo PeriodInfo)
        {
            bool isDmMoi = false;
            DateTime dtThuchien = DateTime.ParseExact("01/10/2019", "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
            // The end date comes from DenThang as "MM/yyyy" with "01/" prefixed, else from DenNgay
            // as "dd/MM/yyyy", else from the first day of the year Nam; a value not in that format
            // makes ParseExact throw.
            string endPeriod = PeriodInfo.DenThang;
            if (HTKKFormater.isNullString(endPeriod))
            {
                endPeriod = PeriodInfo.DenNgay;
            }
            else
            {
                endPeriod = "01/" + endPeriod;
            }
            if (HTKKFormater.isNullString(endPeriod))
            {
                endPeriod = "01/01/" + PeriodInfo.Nam;
            }
            DateTime dtEndPeriod = DateTime.ParseExact(endPeriod, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
            // Yearly: the end date moves to the last day of its month (end month 2 gives the first
            // of March minus one day), and the period is new when its year is not before the
            // cutoff year and that end date is on or after the cutoff.
            if (PeriodInfo.KieuKy == "Y")//quyết toán năm là catalogue năm cho toàn năm
            {
                DateTime dtTmp = new DateTime(dtEndPeriod.Year, dtEndPeriod.Month, 1);
                dtTmp = dtTmp.AddMonths(1);
                dtEndPeriod = dtTmp.AddDays(-1);
                if (dtPeriod.Year >= dtThuchien.Year && dtEndPeriod >= dtThuchien)
                    return true;
            }
            else if (PeriodInfo.KieuKy == "M")
            {
                // Monthly: any later year qualifies; within the cutoff year the period's month
                // must be at least the cutoff month and the end date on or after the cutoff. A
                // period in an earlier year never qualifies.
                if (dtPeriod.Year > dtThuchien.Year || (dtPeriod.Year >= dtThuchien.Year && dtPeriod.Month >= dtThuchien.Month && dtEndPeriod >= dtThuchien))
                    return true;
            }
            else if (PeriodInfo.KieuKy == "Q")// là quý
            {
                // Quarterly: TuNgay must be a "dd/MM/yyyy" date; the quarter is new when it spans
                // the cutoff or starts after it, and old when it ends before the cutoff.
                DateTime dtStartPeriodCurrent = DateTime.ParseExact(PeriodInfo.TuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                if (dtStartPeriodCurrent <= dtThuchien && dtEndPeriod >= dtThuchien)
                    return true;
                else if (dtStartPeriodCurrent > dtThuchien)
                {
                    return true;
                }
            }
            else // đến vô hạn
            {
                // Other period types compare the period date itself with the same cutoff, parsed
                // again here.
                if (dtPeriod >= DateTime.ParseExact("01/10/2019", "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture))
                    return true;
            }
            return isDmMoi;
        }
    }
}
