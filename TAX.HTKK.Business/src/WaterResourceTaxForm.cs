/*
 * Drives a spreadsheet tax form: it fills in default values and a rate on the main sheet, keeps
 * row formulas and table totals current as cells change, highlights invalid cells and colours
 * sheet tabs during validation, and adjusts XML on import and export. The rate shown in cell E25
 * comes from GetThueSuatByLoaiTN. That method turns the period into a first-of-month date and
 * picks a catalogue file for that date. It then reads either a serialized item list or a
 * Cell-based XML layout, and isGetDmMoi or the year 2019 decides which. Cell ids such as "H_24"
 * become zero-based {column, row} pairs, while the change handlers receive one-based row and
 * column numbers, so lookups subtract one. Validation runs the main-sheet check before the
 * appendix check, and each sets only its own tab colour.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using FarPoint.Win.Spread;
using HTKKDanhmuc;
using HTKKSerializer;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Declares no fields. Each method works only on the sheets, period data and form metadata
    /// passed to it, so an instance carries nothing from one call to the next.
    /// </summary>
    public class WaterResourceTaxForm
    {
        /// <summary>
        /// Fills the resource name, code and rate cells only while the resource cell H24 is still
        /// empty, so a value already typed or loaded is never overwritten. The code written depends
        /// on which catalogue applies: "V5" when isGetDmMoi is true or the year is 2019, otherwise
        /// "0702". The rate comes from GetThueSuatByLoaiTN for the same name. ToKhaiInfo,
        /// TTinChung, HeaderInfo and DicSheet are not read.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // Each ArrayCellId pair is used as [0] column and [1] row when passed to
                // Cells[row, column], here and in every other method.
                int[] ct_M_loai_thue_x_thue_suat = GeneralFunctions.ArrayCellId("E_25");
                int[] ct_D_loai_tai_nguyen_thu_hoi = GeneralFunctions.ArrayCellId("H_24");
                int[] ct_X_maTN = GeneralFunctions.ArrayCellId("AA_24");

                string ch_so_thue = ConvertHelpers.ConvertToString(sView.Cells[ct_D_loai_tai_nguyen_thu_hoi[1], ct_D_loai_tai_nguyen_thu_hoi[0]].Value);
                if (string.IsNullOrEmpty(ch_so_thue))
                {
                    DateTime dtKyKeKhai = new DateTime();
                    // Builds the first day of the period's starting month. A quarter maps to its
                    // first month, e.g. Quy "3" gives 3*3-2 = 7, and a year maps to December. Any
                    // other KieuKy leaves the month at 0, so the DateTime constructor below
                    // throws, the catch only logs, and the three cells stay blank.
                    int ThangKeKhai = 0;
                    if (PeriodInfo.KieuKy == "M")
                    {
                        ThangKeKhai = int.Parse(PeriodInfo.Thang);
                    }
                    else if (PeriodInfo.KieuKy == "Q")
                    {
                        ThangKeKhai = (int.Parse(PeriodInfo.Quy) * 3) - 2;
                    }
                    else if (PeriodInfo.KieuKy == "Y")
                    {
                        ThangKeKhai = 12;
                    }

                    int NamKeKhai = int.Parse(PeriodInfo.Nam);
                    dtKyKeKhai = new DateTime(NamKeKhai, ThangKeKhai, 1);

                    // The year 2019 takes the new-catalogue branch even when isGetDmMoi is false.
                    // GetThueSuatByLoaiTN applies the same test, so the code written here and the
                    // rate looked up there come from the same kind of catalogue.
                    if (isGetDmMoi(dtKyKeKhai, PeriodInfo) || NamKeKhai == 2019)
                    {
                        sView.Cells[ct_D_loai_tai_nguyen_thu_hoi[1], ct_D_loai_tai_nguyen_thu_hoi[0]].Value = "Nước thiên nhiên dùng cho sản xuất thủy điện";
                        sView.Cells[ct_X_maTN[1], ct_X_maTN[0]].Value = "V5";
                        sView.Cells[ct_M_loai_thue_x_thue_suat[1], ct_M_loai_thue_x_thue_suat[0]].Value = GetThueSuatByLoaiTN(PeriodInfo, "Nước thiên nhiên dùng cho sản xuất thủy điện");
                    }
                    else
                    {
                        sView.Cells[ct_D_loai_tai_nguyen_thu_hoi[1], ct_D_loai_tai_nguyen_thu_hoi[0]].Value = "Nước thiên nhiên dùng cho sản xuất thủy điện";
                        sView.Cells[ct_X_maTN[1], ct_X_maTN[0]].Value = "0702";
                        sView.Cells[ct_M_loai_thue_x_thue_suat[1], ct_M_loai_thue_x_thue_suat[0]].Value = GetThueSuatByLoaiTN(PeriodInfo, "Nước thiên nhiên dùng cho sản xuất thủy điện");
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so loading the form goes on with whatever
                // cells were already written.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Refreshes the rate in E25 when the active cell is the resource cell H24, using the name
        /// now in that cell for the lookup. It relies on the sheet's active cell rather than iRow
        /// and iCol, and it always reads and writes the first sheet, whichever sheet is active.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int[] ct_M_loai_thue_x_thue_suat = GeneralFunctions.ArrayCellId("E_25");
                int[] ct_D_loai_tai_nguyen_thu_hoi = GeneralFunctions.ArrayCellId("H_24");

                int colIndex = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int rowIndex = winFpSpread.ActiveSheet.ActiveRowIndex;

                // ArrayCellId pairs are zero-based, so they are compared directly with the active
                // indexes here. CellChange_0, which gets one-based iRow and iCol, must subtract
                // one first.
                if (colIndex == ct_D_loai_tai_nguyen_thu_hoi[0] & rowIndex == ct_D_loai_tai_nguyen_thu_hoi[1])
                {
                    // If the cell holds no value, ToString fails, the catch logs it, and E25 keeps
                    // its previous rate.
                    string loai_tn = winFpSpread.Sheets[0].Cells[ct_D_loai_tai_nguyen_thu_hoi[1], ct_D_loai_tai_nguyen_thu_hoi[0]].Value.ToString();
                    winFpSpread.Sheets[0].Cells[ct_M_loai_thue_x_thue_suat[1], ct_M_loai_thue_x_thue_suat[0]].Value = GetThueSuatByLoaiTN(PeriodInfo, loai_tn);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int[] cellChangeID = new int[2] { (int)iCol - 1, (int)iRow - 1 };//cell thay doi >> can thay doi gia tri tuong ung
                List<int[]> lstID = new List<int[]>() { GeneralFunctions.ArrayCellId("H_24"),
                    GeneralFunctions.ArrayCellId("I_" + iRow),
                    GeneralFunctions.ArrayCellId("K_" + iRow)
                };

                XuLyCellChange(winFpSpread.Sheets[0], cellChangeID, lstID[0], lstID[1], lstID[2]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
            
        }
        /// <summary>
        /// Keeps the appendix tables on the active sheet consistent. An edit in column U on a
        /// table's header amount row (header static cell 5) recomputes the grand total of all
        /// header amounts and every data row's U value in that table. An edit in column R
        /// recomputes the U value of the edited row and the table's R sum. ColumnLettersToIndex and
        /// the template row numbers are one-based, hence the -1 on each Cells access.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                if (iCol == HTKKFile.ColumnLettersToIndex("U"))
                {
                    double total = 0;
                    bool isExceed = false;
                    int rowTemp = -1;
                    // Adds up the header amount of every table, not only the edited one, while
                    // finding which table's header row was edited. Dots are stripped first, so
                    // "1.500.000" counts as 1500000.
                    for (int i = 0; i < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; i++)
                    {
                        HTKKCMCTableInfo item = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i];
                        if (iRow == item.Header.StaticCells[5].CellTemplate.RowIndex)
                        {
                            rowTemp = i;
                            isExceed = true;
                        }
                        total += ConvertHelpers.ConvertToDouble((item.Header.StaticCells[5].Value.Replace(".", "")));
                    }
                    // Nothing is written unless the edited row is one of the header amount rows,
                    // so edits elsewhere in column U are left alone.
                    if (isExceed)
                    {
                        // The total cell is found by its path. If no static cell has that path,
                        // the access below fails and the catch logs it, leaving the sheet
                        // unchanged from this point.
                        HTKKCMCCellInfo cellTotal = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(cell => cell.Path.Equals("PL_03_1_TD_TAIN/tongCong"));
                        winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[cellTotal.CellTemplate.RowIndex - 1, cellTotal.CellTemplate.ColIndex - 1].Value = total;
                        HTKKCMCTableInfo item = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[rowTemp];
                        // For every table but the last, data rows run from its start up to, but
                        // not including, the row before the next table's start, so starts 10 and
                        // 16 give rows 10 to 14. The last table instead ends at its start plus its
                        // stored row count, so a start of 20 with 3 rows covers rows 20 to 22.
                        int to = (ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1) > rowTemp ? ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[rowTemp + 1].Location.DataLocationTemplateRowStart - 1 : ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[rowTemp].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[rowTemp].RowsValues.Count;

                        for (int row = item.Location.DataLocationTemplateRowStart; row < to; row++)
                        {
                            // Commas in R's display text become dots before parsing. Each U is the
                            // header amount times R read as a percentage: a header of "2.000.000"
                            // and an R of 25 give 2000000 * 0.25 = 500000.
                            double rateValue = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[row - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            double thuesuat = ConvertHelpers.ConvertToDouble(item.Header.StaticCells[5].Value.Replace(".", ""));
                            winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[row - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = thuesuat * (rateValue / 100);
                        }
                    }
                }
                else if (iCol == HTKKFile.ColumnLettersToIndex("R"))
                {
                    for (int i = 0; i < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; i++)
                    {
                        // rateAmt and rowTemp are reset for each table, so only the table holding
                        // the edited row gets its R sum written, and every other table is left
                        // untouched.
                        double rateAmt = 0;
                        int rowTemp = -1;
                        HTKKCMCTableInfo item = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i];

                        // As in the U branch above, the end bound is the row before the next
                        // table's start.
                        int to = (ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1) > i ? ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i + 1].Location.DataLocationTemplateRowStart - 1 : ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i].RowsValues.Count;
                        for (int row = item.Location.DataLocationTemplateRowStart; row < to; row++)
                        {
                            double rateValue = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[row - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            double thuesuat = ConvertHelpers.ConvertToDouble(item.Header.StaticCells[5].Value.Replace(".", ""));
                            rateAmt += rateValue;
                            // Only the edited row's U value is rewritten. The other rows of the
                            // table are read only to add their R values to the sum.
                            if (iRow == row)
                            {
                                rowTemp = i;
                                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = thuesuat * (rateValue / 100);
                            }
                        }

                        // The R sum goes into column R on the row of header static cell 4. For
                        // example, rows with 60 and 40 write 100 there, which checkPL3_1 later
                        // requires to be exactly 100.
                        if (rowTemp > -1)
                        winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[rowTemp].Header.StaticCells[4].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Value = rateAmt;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recomputes the grand total of the header amounts (static cell 5, dots stripped) over
        /// every table on the active sheet. It writes the total to the cell with path
        /// PL_03_1_TD_TAIN/tongCong, the same value CellChange_1 writes after a U edit, without
        /// touching any data row.
        /// </summary>
        public void UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                double total = 0;
                for (int i = 0; i < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; i++)
                {
                    HTKKCMCTableInfo item = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i];
                    total += ConvertHelpers.ConvertToDouble(item.Header.StaticCells[5].Value.Replace(".", ""));

                }
                HTKKCMCCellInfo cellTotal = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(cell => cell.Path.Equals("PL_03_1_TD_TAIN/tongCong"));
                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[cellTotal.CellTemplate.RowIndex - 1, cellTotal.CellTemplate.ColIndex - 1].Value = total;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// xuli cell thay doi
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="cellChangeID"></param>
        /// <param name="ct22"></param>
        /// <param name="ct25"></param>
        /// <param name="ct26"></param>
        private void XuLyCellChange(SheetView sView, int[] cellChangeID, int[] ct22, int[] ct25, int[] ct26)
        {
            try
            {
                // Tinh ra tong phai nop theo tung ky short.
                string cot_Q_phai_nop = string.Format("ROUND(I{0}*K{0}*$E$25/100,0)", (cellChangeID[1] + 1).ToString());
                int Columns_O = HTKKFile.ColumnLettersToIndex("O") - 1;

                // An edit to H24 itself rewrites only row 24's formula, because the formula always
                // goes on the changed cell's row.
                if (ct22[0] == cellChangeID[0] && ct22[1] == cellChangeID[1])
                {
                    sView.Cells[cellChangeID[1], Columns_O].Formula = cot_Q_phai_nop;
                }
                else if (ct25[0] == cellChangeID[0] && ct25[1] == cellChangeID[1])
                {
                    sView.Cells[cellChangeID[1], Columns_O].Formula = cot_Q_phai_nop;
                }
                else if (ct26[0] == cellChangeID[0] && ct26[1] == cellChangeID[1])
                {
                    sView.Cells[cellChangeID[1], Columns_O].Formula = cot_Q_phai_nop;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Finds the rate for a resource in the catalogue file that applies to the period and
        /// returns it as text. It returns an empty string when nothing matches, and the catch below
        /// returns the same on any failure.
        /// </summary>
        public string GetThueSuatByLoaiTN(HTKKPeriodInfo PeriodInfo, string loaiTN)
        {
            try
            {
                //Lay ra catalogue
                DateTime dtKyKeKhai = new DateTime();
                string strCatalogue = "";
                int ThangKeKhai = 0;
                // The month is worked out the same way as in AutoBindData_0; any other period
                // type makes the DateTime call below throw, and the catch returns an empty string.
                if (PeriodInfo.KieuKy == "M")
                {
                    ThangKeKhai = int.Parse(PeriodInfo.Thang);
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    ThangKeKhai = (int.Parse(PeriodInfo.Quy) * 3) - 2;
                }
                else if (PeriodInfo.KieuKy == "Y")
                {
                    ThangKeKhai = 12;
                }

                int NamKeKhai = int.Parse(PeriodInfo.Nam);
                dtKyKeKhai = new DateTime(NamKeKhai, ThangKeKhai, 1);

                //Neu la toi khai nam
                if (PeriodInfo.KieuKy == "Y")
                {
                    // For yearly returns of 2008, 2010, 2014 and 2016, the default file name is
                    // switched to a separate annual catalogue by replacing a fixed part of the
                    // name. If the default name lacks that part, Replace leaves it unchanged.
                    // Every other year keeps the default name.
                    switch (PeriodInfo.Nam)
                    {
                        case "2008":
                            {
                                strCatalogue = GeneralFunctions.GetCatalogueFileName(dtKyKeKhai)[0].Replace("Catalogue_052008_01", "CatalogueQTTN_2008_01");
                                break;
                            }
                        case "2010":
                            {
                                strCatalogue = GeneralFunctions.GetCatalogueFileName(dtKyKeKhai)[0].Replace("Catalogue_072010_01", "CatalogueQTTN_2010_01");
                                break;
                            }
                        case "2014":
                            {
                                strCatalogue = GeneralFunctions.GetCatalogueFileName(dtKyKeKhai)[0].Replace("Catalogue_022014_01", "CatalogueQTTN_2014_01");
                                break;
                            }
                        case "2016":
                            {
                                strCatalogue = GeneralFunctions.GetCatalogueFileName(dtKyKeKhai)[0].Replace("Catalogue_072016_01", "CatalogueQTTN_2016_01");
                                break;
                            }
                        default:
                            {
                                strCatalogue = GeneralFunctions.GetCatalogueFileName(dtKyKeKhai)[0]; //Lay CATALOGUE dung mac dinh
                                break;
                            }
                    }
                }
                else
                {
                    strCatalogue = GeneralFunctions.GetCatalogueFileName(dtKyKeKhai)[0]; //Lay CATALOGUE dung mac dinh. 
                }

                //Neu ky KK >= 10/2019 lay danh muc moi
                if (isGetDmMoi(dtKyKeKhai, PeriodInfo) || NamKeKhai == 2019)
                {
                    // New catalogue: the file text is deserialized into an item list, and the rate
                    // of the first item whose ma is "V5" is returned, whatever loaiTN holds. The
                    // trailing "0" and "1" entries in the array are never read.
                    Serializer ser = new Serializer();
                    var fileData = File.ReadAllText(strCatalogue);
                    danhmuc dmuc = ser.Deserialize<danhmuc>(fileData);

                    // A null or empty item list skips the search and ends at the empty-string
                    // return.
                    if (dmuc != null && dmuc.items.Count > 0)
                    {
                        List<CatalogItem> lst = dmuc.items;

                        for (int i = 0; i < lst.Count; i++)
                        {
                            CatalogItem item = lst[i];

                            string[] s = new string[] {
                                item.id,
                                item.ma,
                                item.ten,
                                item.dvt,
                                item.thuesuat,"0","1"
                            };

                            string ma = s[1];
                            string thuesuat = s[4];

                            if (ma.Equals("V5"))
                            {
                                return thuesuat;
                            }
                        }
                    }
                }
                else
                {
                    // Old catalogue: an XML file whose Cell elements carry a Value attribute with
                    // fields separated by "###". Field 2 is compared exactly with loaiTN, and
                    // field 4 of the first match is returned. With XmlResolver set to null, Load
                    // does not fetch external references named in the file.
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(strCatalogue);

                    XmlNodeList oNodeList = xmlDoc.GetElementsByTagName("Cell");
                    foreach (XmlNode oNode in oNodeList)
                    {
                        // A Cell without a Value attribute, or with fewer than five fields, throws
                        // here, which ends the search and returns an empty string through the
                        // catch.
                        var val = oNode.Attributes["Value"].Value;
                        string[] s = System.Text.RegularExpressions.Regex.Split(val, "###");
                        string thuesuat = s[4];
                        string Ten = s[2];
                        if (Ten.Equals(loaiTN))
                            return thuesuat;
                    }
                }

                // Reached when no item matches, including when the new catalogue has no "V5"
                // entry.
                return string.Empty;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return string.Empty;
            }
        }


        #region Kiem tra du lieu
        /// <summary>
        /// Runs the main-sheet check and then the appendix check, each recolouring its own tab. The
        /// result is always true, so callers learn about problems only from pink cells and tab
        /// colours.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            this.checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            this.checkPL3_1(winFpSpread.Sheets[1], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            return true;
        }
        /**
         * Kiem tra tren to khai chinh
         */
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // The level starts from levelWarning key 0 and is only ever raised to 2 in this
                // method, so a stored 1 can only survive to turn the tab yellow. The dictionary
                // itself is not written back.
                int value_level_PL01 = 0;
                levelWarning.TryGetValue(0, out value_level_PL01);

                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo Table01 = sInfo.Tables[0];
                // Template rows are one-based, so subtracting one gives the sheet index of the
                // first data row, and row i of RowsValues sits i rows below it.
                int startRowIndex01 = Table01.Location.DataLocationTemplateRowStart - 1;

                HTKKCMCRowInfo rInfo = Table01.RowsInfo;
                // The nine columns are read in this order for every row, so rowValues[1] is column
                // F, rowValues[4] is column O and rowValues[5] is column R.
                int[] listColumIndex = new int[] {
                HTKKFormater.GetColunmIndexByColumName("C"),
                HTKKFormater.GetColunmIndexByColumName("F"),
                HTKKFormater.GetColunmIndexByColumName("I"),
                HTKKFormater.GetColunmIndexByColumName("K"),
                HTKKFormater.GetColunmIndexByColumName("O"),
                HTKKFormater.GetColunmIndexByColumName("R"),
                HTKKFormater.GetColunmIndexByColumName("V"),
                HTKKFormater.GetColunmIndexByColumName("W"),
                HTKKFormater.GetColunmIndexByColumName("X")
            };

                string[] rowValues = new string[9];
                for (int i = 0; i < Table01.RowsValues.Count; i++)
                {
                    rowValues[0] = ConvertHelpers.ConvertToString(sView.Cells[startRowIndex01 + i, listColumIndex[0]].Value);
                    rowValues[1] = ConvertHelpers.ConvertToString(sView.Cells[startRowIndex01 + i, listColumIndex[1]].Value);
                    rowValues[2] = ConvertHelpers.ConvertToString(sView.Cells[startRowIndex01 + i, listColumIndex[2]].Value);
                    rowValues[3] = ConvertHelpers.ConvertToString(sView.Cells[startRowIndex01 + i, listColumIndex[3]].Value);
                    rowValues[4] = ConvertHelpers.ConvertToString(sView.Cells[startRowIndex01 + i, listColumIndex[4]].Value);
                    rowValues[5] = ConvertHelpers.ConvertToString(sView.Cells[startRowIndex01 + i, listColumIndex[5]].Value);
                    rowValues[6] = ConvertHelpers.ConvertToString(sView.Cells[startRowIndex01 + i, listColumIndex[6]].Value);
                    rowValues[7] = ConvertHelpers.ConvertToString(sView.Cells[startRowIndex01 + i, listColumIndex[7]].Value);
                    rowValues[8] = ConvertHelpers.ConvertToString(sView.Cells[startRowIndex01 + i, listColumIndex[8]].Value);

                    //kiem tra xem co bat check hay khong
                    bool check = GeneralFunctions.HaveToValidateRow(rInfo, rowValues);

                    // Rows the helper says need no check have all nine cells cleared, so
                    // highlights from an earlier run disappear once a row is emptied.
                    if (!check)
                    {
                        HTKKFile.RemoveValidate(sView, startRowIndex01 + i, listColumIndex[0], false);
                        HTKKFile.RemoveValidate(sView, startRowIndex01 + i, listColumIndex[1], false);
                        HTKKFile.RemoveValidate(sView, startRowIndex01 + i, listColumIndex[2], false);
                        HTKKFile.RemoveValidate(sView, startRowIndex01 + i, listColumIndex[3], false);
                        HTKKFile.RemoveValidate(sView, startRowIndex01 + i, listColumIndex[4], false);
                        HTKKFile.RemoveValidate(sView, startRowIndex01 + i, listColumIndex[5], false);
                        HTKKFile.RemoveValidate(sView, startRowIndex01 + i, listColumIndex[6], false);
                        HTKKFile.RemoveValidate(sView, startRowIndex01 + i, listColumIndex[7], false);
                        HTKKFile.RemoveValidate(sView, startRowIndex01 + i, listColumIndex[8], false);
                    }
                    else
                    {
                        // Column C is required, and a blank value is flagged with the E_15
                        // message.
                        if (string.IsNullOrEmpty(rowValues[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRowIndex01 + i, listColumIndex[0], HTKKFile.GetMessage( sView,GeneralFunctions.ArrayCellId("E_15")), 0);
                            value_level_PL01 = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, startRowIndex01 + i, listColumIndex[0], false);

                        // Column R may not exceed column O, the rounded amount formula
                        // XuLyCellChange writes. For example, R of 120 against O of 100 is flagged
                        // with E_17, while equal values pass.
                        if(ConvertHelpers.ConvertToDouble(rowValues[5]) > ConvertHelpers.ConvertToDouble(rowValues[4]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRowIndex01 + i, listColumIndex[5], HTKKFile.GetMessage( sView,GeneralFunctions.ArrayCellId("E_17")), 0);
                            value_level_PL01 = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, startRowIndex01 + i, listColumIndex[5], false);

                        // Column F may stay blank. Only a non-blank value that fails CheckMaSoThue
                        // is flagged, with E_16.
                        if (!ValidateBase.CheckMaSoThue(rowValues[1]) && !string.IsNullOrEmpty(rowValues[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRowIndex01 + i, listColumIndex[1], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16")), 0);
                            value_level_PL01 = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, startRowIndex01 + i, listColumIndex[1], false);
                    }
                }

                // Colours the first tab pink for level 2, yellow for 1, and white otherwise.
                if (value_level_PL01 == 2)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (value_level_PL01 == 1)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /**
         * Kiem tra tren phu luc toi khai
         */
        private void checkPL3_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Starts from levelWarning key 1. When the second sheet is hidden, the method
                // returns before any tab colour is set, so the tab keeps whatever colour it had.
                int value_level_PL01 = 0;
                levelWarning.TryGetValue(1, out value_level_PL01);
                if (!sView.FpSpread.Sheets[1].Visible)
                    return;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                List<HTKKCMCTableInfo> tables = sInfo.Tables;
                if (tables.Count > 0)
                {
                    HTKKCMCStaticOfTable header = tables[0].Header;
                    // Header positions 0, 3, 6 and 7 keep the first table's defaults, while
                    // positions 1, 2, 4 and 5 are read from the sheet for each table in turn. The
                    // helper compares these against the first table's header to decide whether the
                    // header needs checking.
                    string[] headerValuesDefault = new string[] {
                    tables[0].Header.StaticCells[0].DefaultValue,
                    "",
                    "",
                    tables[0].Header.StaticCells[3].DefaultValue,
                    "",
                    "",
                    tables[0].Header.StaticCells[6].DefaultValue,
                    tables[0].Header.StaticCells[7].DefaultValue
                };

                    // Row values work the same way: positions 0 and 7 keep their defaults and 1 to
                    // 6 are read for every row. The default placed at position 6 is therefore
                    // replaced on the first row.
                    string[] rowValue = new string[] {
                    tables[0].RowsInfo.Cells[0].DefaultValue,
                    "",
                    "",
                    "",
                    "",
                    "",
                    tables[0].RowsInfo.Cells[6].DefaultValue,
                    tables[0].RowsInfo.Cells[7].DefaultValue
                };
                    HTKKCMCStaticOfTable header2 = new HTKKCMCStaticOfTable();
                    HTKKCMCRowInfo rInfo = new HTKKCMCRowInfo();
                    int startRowIndex = 0;
                    for (int k = 0; k < tables.Count; k++)
                    {
                        header2 = tables[k].Header;
                        rInfo = tables[k].RowsInfo;

                        startRowIndex = tables[k].Location.DataLocationTemplateRowStart - 1;
                        headerValuesDefault[1] = ConvertHelpers.ConvertToString(sView.Cells[header2.StaticCells[1].CellTemplate.RowIndex - 1, header2.StaticCells[1].CellTemplate.ColIndex - 1].Value);
                        headerValuesDefault[2] = ConvertHelpers.ConvertToString(sView.Cells[header2.StaticCells[2].CellTemplate.RowIndex - 1, header2.StaticCells[2].CellTemplate.ColIndex - 1].Value);
                        headerValuesDefault[4] = ConvertHelpers.ConvertToString(sView.Cells[header2.StaticCells[4].CellTemplate.RowIndex - 1, header2.StaticCells[4].CellTemplate.ColIndex - 1].Value);
                        headerValuesDefault[5] = ConvertHelpers.ConvertToString(sView.Cells[header2.StaticCells[5].CellTemplate.RowIndex - 1, header2.StaticCells[5].CellTemplate.ColIndex - 1].Value);

                        // True when the entered header values call for validation. Together with
                        // the per-row test, it decides whether the table's rows and header are
                        // checked at all.
                        bool checkHeaderRow = GeneralFunctions.HaveToValidateHeaderRow(header, headerValuesDefault);
                        bool countError = false;
                        double maxPercent = 0;
                        for (int i = 0; i < tables[k].RowsValues.Count; i++)
                        {
                            rowValue[1] = ConvertHelpers.ConvertToString(sView.Cells[startRowIndex + i, rInfo.Cells[1].CellTemplate.ColIndex - 1].Value);
                            rowValue[2] = ConvertHelpers.ConvertToString(sView.Cells[startRowIndex + i, rInfo.Cells[2].CellTemplate.ColIndex - 1].Value);
                            rowValue[3] = ConvertHelpers.ConvertToString(sView.Cells[startRowIndex + i, rInfo.Cells[3].CellTemplate.ColIndex - 1].Value);
                            rowValue[4] = ConvertHelpers.ConvertToString(sView.Cells[startRowIndex + i, rInfo.Cells[4].CellTemplate.ColIndex - 1].Value);
                            rowValue[5] = ConvertHelpers.ConvertToString(sView.Cells[startRowIndex + i, rInfo.Cells[5].CellTemplate.ColIndex - 1].Value);
                            rowValue[6] = ConvertHelpers.ConvertToString(sView.Cells[startRowIndex + i, rInfo.Cells[6].CellTemplate.ColIndex - 1].Value);

                            // Hidden rows never count as filled, so they are checked only when the
                            // header itself needs checking.
                            bool isVisible = sView.Cells[startRowIndex + i, rInfo.Cells[1].CellTemplate.ColIndex - 1].Row.Visible;

                            // A row is checked if it is filled and visible, or if the header needs
                            // checking. In the second case its old highlights are cleared first
                            // and the checks below still run. A row meeting neither condition is
                            // cleared and skipped by the continue.
                            if (GeneralFunctions.HaveToValidateRow(rInfo, rowValue) && isVisible)
                            {
                                countError = true;
                            }
                            else
                            {
                                if (checkHeaderRow)
                                {
                                    HTKKFile.RemoveValidate(sView, startRowIndex + i, rInfo.Cells[1].CellTemplate.ColIndex - 1, false);
                                    HTKKFile.RemoveValidate(sView, startRowIndex + i, rInfo.Cells[2].CellTemplate.ColIndex - 1, false);
                                    HTKKFile.RemoveValidate(sView, startRowIndex + i, rInfo.Cells[3].CellTemplate.ColIndex - 1, false);
                                    HTKKFile.RemoveValidate(sView, startRowIndex + i, rInfo.Cells[4].CellTemplate.ColIndex - 1, false);
                                    HTKKFile.RemoveValidateBackGround(sView, startRowIndex + i, rInfo.Cells[5].CellTemplate.ColIndex - 1);
                                    HTKKFile.RemoveValidate(sView, startRowIndex + i, rInfo.Cells[6].CellTemplate.ColIndex - 1, false);
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, startRowIndex + i, rInfo.Cells[1].CellTemplate.ColIndex - 1, false);
                                    HTKKFile.RemoveValidate(sView, startRowIndex + i, rInfo.Cells[2].CellTemplate.ColIndex - 1, false);
                                    HTKKFile.RemoveValidate(sView, startRowIndex + i, rInfo.Cells[3].CellTemplate.ColIndex - 1, false);
                                    HTKKFile.RemoveValidate(sView, startRowIndex + i, rInfo.Cells[4].CellTemplate.ColIndex - 1, false);
                                    HTKKFile.RemoveValidateBackGround(sView, startRowIndex + i, rInfo.Cells[5].CellTemplate.ColIndex - 1);
                                    HTKKFile.RemoveValidate(sView, startRowIndex + i, rInfo.Cells[6].CellTemplate.ColIndex - 1, false);
                                    continue;
                                }
                            }
                            // Row cell 2 may be blank. A non-blank value must pass CheckMaSoThue,
                            // or it is flagged with E_13.
                            if (!string.IsNullOrEmpty(rowValue[2]))
                            {
                                if (!ValidateBase.CheckMaSoThue(rowValue[2]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRowIndex + i, rInfo.Cells[2].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), 0);
                                    value_level_PL01 = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, startRowIndex + i, rInfo.Cells[2].CellTemplate.ColIndex - 1, false);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, startRowIndex + i, rInfo.Cells[2].CellTemplate.ColIndex - 1, false);
                            }
                            // Row cell 3 is required, and a blank value is flagged with E_15.
                            if(string.IsNullOrEmpty(rowValue[3]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRowIndex + i, rInfo.Cells[3].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")), 0);
                                value_level_PL01 = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, startRowIndex + i, rInfo.Cells[3].CellTemplate.ColIndex - 1, false);
                            }
                            // Row cell 4 of every checked row goes into the table's percentage
                            // sum, which is tested after the loop.
                            maxPercent += ConvertHelpers.ConvertToDouble(rowValue[4]);
                            // Row cell 5 must convert to a non-zero number, or it is flagged with
                            // E_15. When it passes, only its background is reset, unlike the other
                            // cells.
                            if(ConvertHelpers.ConvertToDouble(rowValue[5])==0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRowIndex + i, rInfo.Cells[5].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")), 0);
                                value_level_PL01 = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidateBackGround(sView, startRowIndex + i, rInfo.Cells[5].CellTemplate.ColIndex - 1);
                            }

                        }
                        //end for duyet row
                        if (!checkHeaderRow && !countError)
                        {
                            // Reached only when neither the header nor any visible filled row
                            // needs checking, and then only header cells 1, 2 and 5 are cleared.
                            HTKKFile.RemoveValidate(sView, header2.StaticCells[1].CellTemplate.RowIndex - 1, header2.StaticCells[1].CellTemplate.ColIndex - 1, false);
                            HTKKFile.RemoveValidate(sView, header2.StaticCells[2].CellTemplate.RowIndex - 1, header2.StaticCells[2].CellTemplate.ColIndex - 1, false);
                            HTKKFile.RemoveValidate(sView, header2.StaticCells[5].CellTemplate.RowIndex - 1, header2.StaticCells[5].CellTemplate.ColIndex - 1, false);
                        }
                        else
                        {
                            // The row percentages must add up to exactly 100. Rows of 60 and 40
                            // pass, while 60 and 30 (a sum of 90) flag cell 4 of every row in the
                            // table with E_19, not just one row.
                            if (maxPercent != 100)
                            {
                                for (int i = 0; i < tables[k].RowsValues.Count; i++)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRowIndex + i, rInfo.Cells[4].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19")), 0);
                                    value_level_PL01 = 2;
                                }
                            }
                            else
                            {
                                for (int i = 0; i < tables[k].RowsValues.Count; i++)
                                {
                                    HTKKFile.RemoveValidate(sView, startRowIndex + i, rInfo.Cells[4].CellTemplate.ColIndex - 1, false);
                                }
                            }

                            //tinh toán check các < ô />
                            if (string.IsNullOrEmpty(headerValuesDefault[1]))
                            {
                                // Header cell 1 is required (E_15). Header cell 2 then follows the
                                // same blank-or-valid tax code rule as row cell 2.
                                HTKKFile.SetNodeBackGroundPink(sView, header2.StaticCells[1].CellTemplate.RowIndex - 1, header2.StaticCells[1].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")), 0);
                                value_level_PL01 = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sView, header2.StaticCells[1].CellTemplate.RowIndex - 1, header2.StaticCells[1].CellTemplate.ColIndex - 1, false);

                            if (!string.IsNullOrEmpty(headerValuesDefault[2]))
                            {
                                if (!ValidateBase.CheckMaSoThue(headerValuesDefault[2]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, header2.StaticCells[2].CellTemplate.RowIndex - 1, header2.StaticCells[2].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), 0);
                                    value_level_PL01 = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, header2.StaticCells[2].CellTemplate.RowIndex - 1, header2.StaticCells[2].CellTemplate.ColIndex - 1, false);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, header2.StaticCells[2].CellTemplate.RowIndex - 1, header2.StaticCells[2].CellTemplate.ColIndex - 1, false);
                            }
                            // Header cell 5, the amount CellChange_1 multiplies by each row's
                            // percentage, must be non-zero, or it is flagged with E_13.
                            if (ConvertHelpers.ConvertToDouble(headerValuesDefault[5]) == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, header2.StaticCells[5].CellTemplate.RowIndex - 1, header2.StaticCells[5].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), 0);
                                value_level_PL01 = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sView, header2.StaticCells[5].CellTemplate.RowIndex - 1, header2.StaticCells[5].CellTemplate.ColIndex - 1, false);
                        }
                    }
                    //end for duyet bang
                }
                // Colours the second tab from the level gathered across all tables of the
                // appendix.
                if (value_level_PL01 == 2)
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (value_level_PL01 == 1)
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }

            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// CTU_TK_TD_Tài nguyên
        /// </summary>
        /// <param name="PeriodInfo"></param>
        /// <returns></returns>
        public string[] GetBudgetAllocationNotes(HTKKPeriodInfo PeriodInfo)
        {
            //Hỗ trợ hạch toán MLNN
            return new string[] { 
                "Hỗ trợ hạch toán MLNSNN:",
                "Hạch toán tổng cột [31] vào mục 1550, tiểu mục 1552"
            };
        }

        /// <summary>
        /// Returns an empty string for every input, and neither argument is read.
        /// </summary>
        public string CheckPeriod(HTKKPeriodInfo PeriodInfo, XmlNode TTinChungNode)
        {
            string str = string.Empty;
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return string.Empty;
            }
            return str;
        }

        /// <summary>
        /// Resets table 4 of the second sheet for an imported XML sheet. Its default row and first
        /// row are given display "0", and every imported row of that table has each template cell
        /// set back to its default text. The sheet and table indexes are fixed, and errors are
        /// logged and rethrown.
        /// </summary>
        public void ImportXmlTableDefaults(HTKKCMCToKhaiInfo ToKhaiInfo, XmlNode xmlSheet)
        {
            try
            {
                //Xoa row import
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                if (sInfo == null)
                    return;
                HTKKCMCTableInfo table = sInfo.Tables[4];
                if (table == null)
                    return;
                table.RowsInfo.RowDefaultDisplay = "0";
                table.RowsValues[0].RowDisplay = "0";
                // The table path is made relative to xmlSheet by dropping its first segment, so
                // "S/T/Row" becomes "T/Row". A path with no '/' stays whole, because IndexOf
                // returns -1 and Remove(0, 0) removes nothing.
                XmlNodeList xnl = xmlSheet.SelectNodes(table.TablePath.Remove(0, table.TablePath.IndexOf('/') + 1));                
                for (int i = 0; i < xnl.Count; i++)
                {
                    for (int j = 0; j < table.RowsInfo.Cells.Count; j++)
                    {
                        // Cells whose path is missing in an imported row are skipped, and no nodes
                        // are created.
                        XmlNode xNode = xnl[i].SelectSingleNode(table.RowsInfo.Cells[j].Path);
                        if (xNode != null)
                            xNode.InnerText = table.RowsInfo.Cells[j].DefaultValue;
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
        /// Applies the same reset to tables 1 and 4 of the third sheet. A null table is skipped on
        /// its own, but a null sheet ends the method before either table is touched.
        /// </summary>
        public void ImportXmlTableDefaultsForSheet2(HTKKCMCToKhaiInfo ToKhaiInfo, XmlNode xmlSheet)
        {
            try
            {
                //Xoa row import
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[2];
                if (sInfo == null)
                    return;
                    HTKKCMCTableInfo table = sInfo.Tables[1];
                    if (table != null)
                    {
                        table.RowsInfo.RowDefaultDisplay = "0";
                        table.RowsValues[0].RowDisplay = "0";
                        XmlNodeList xnl = xmlSheet.SelectNodes(table.TablePath.Remove(0, table.TablePath.IndexOf('/') + 1));
                        for (int i = 0; i < xnl.Count; i++)
                        {
                            for (int j = 0; j < table.RowsInfo.Cells.Count; j++)
                            {
                                XmlNode xNode = xnl[i].SelectSingleNode(table.RowsInfo.Cells[j].Path);
                                if (xNode != null)
                                    xNode.InnerText = table.RowsInfo.Cells[j].DefaultValue;
                            }
                        }
                    }
                    HTKKCMCTableInfo table1 = sInfo.Tables[4];
                    if (table1 != null)
                    {
                        table1.RowsInfo.RowDefaultDisplay = "0";
                        table1.RowsValues[0].RowDisplay = "0";
                        XmlNodeList xnl = xmlSheet.SelectNodes(table1.TablePath.Remove(0, table1.TablePath.IndexOf('/') + 1));
                        for (int i = 0; i < xnl.Count; i++)
                        {
                            for (int j = 0; j < table1.RowsInfo.Cells.Count; j++)
                            {
                                XmlNode xNode = xnl[i].SelectSingleNode(table1.RowsInfo.Cells[j].Path);
                                if (xNode != null)
                                    xNode.InnerText = table1.RowsInfo.Cells[j].DefaultValue;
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
        /// Copies PeriodInfo.TieuMucHachToanVal into the first tieuMucHachToan element of the
        /// document that holds xmlNode, because the // path searches from the document root.
        /// Nothing changes when the element is missing or the value is empty, and errors are only
        /// logged.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                XmlNode xnode = xmlNode.SelectSingleNode("//tieuMucHachToan");
                if (xnode != null & !string.IsNullOrEmpty(PeriodInfo.TieuMucHachToanVal))
                {
                    xnode.InnerText = PeriodInfo.TieuMucHachToanVal;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Kiểm tra kỳ KK có   >= Ngày 01/10/2019
        /// </summary>
        /// <param name="dtPeriod"></param>
        /// <param name="PeriodInfo"></param>
        /// <returns></returns>
        private bool isGetDmMoi(DateTime dtPeriod, HTKKPeriodInfo PeriodInfo)
        {
            // Decides whether the period reaches 1 October 2019, the date from which the new
            // catalogue is used. It returns false whenever no branch below returns true.
            bool isGetDmMoi = false;

            //Ngay lay danh muc moi.
            DateTime dtDanhMucMoi = DateTime.ParseExact("01/10/2019", "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);

            //Ngay ket thuc cua ky KK
            string DenNgay = PeriodInfo.DenThang;
            // The end date comes from DenThang with "01/" put in front, so "12/2019" becomes
            // "01/12/2019". Failing that, DenNgay is used as given, and failing both, 1 January of
            // Nam. ParseExact throws if the result is not in dd/MM/yyyy form.
            if (HTKKFormater.isNullString(DenNgay))
            {
                DenNgay = PeriodInfo.DenNgay;
            }
            else
            {
                DenNgay = "01/" + DenNgay;
            }
            //Neu tiep tuc NULL
            if (HTKKFormater.isNullString(DenNgay))
            {
                DenNgay = "01/01/" + PeriodInfo.Nam;
            }
            DateTime dateToCheck = DateTime.ParseExact(DenNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);

            //Check tờ khai
            if (PeriodInfo.KieuKy == "Y") //Tờ khai năm
            {
                // For a yearly return, the end month is widened to its last day, so an end of
                // "12/2019" gives 31/12/2019 and qualifies, while an end in September 2019 does
                // not. The period year must also be at least 2019.
                DateTime firstOfMonth = new DateTime(dateToCheck.Year, dateToCheck.Month, 1);
                DateTime lastDayOfMonth = firstOfMonth.AddMonths(1).AddDays(-1);

                if ((dtPeriod.Year >= dtDanhMucMoi.Year) && (lastDayOfMonth >= dtDanhMucMoi))
                    return true;
            }
            else if (PeriodInfo.KieuKy == "M") //Tờ khai tháng
            {
                // Month returns need the period's first day on or after the cutover, and the end
                // date at or after it.
                if (dtPeriod >= dtDanhMucMoi
                    && (dateToCheck >= dtDanhMucMoi))
                    return true;
            }
            else if (PeriodInfo.KieuKy == "Q") //Tờ khai quý
            {
                // TuNgay must parse as dd/MM/yyyy for quarterly returns, although the other period
                // types never read it.
                DateTime tuNgay = DateTime.ParseExact(PeriodInfo.TuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);

                // A quarter qualifies when it starts or ends on or after the cutover, so the
                // quarter containing it and every later quarter qualify.
                if (tuNgay >= dtDanhMucMoi || (dateToCheck >= dtDanhMucMoi))
                    return true;
            }
            else //Lan phat sinh
            {
                // Any other KieuKy compares only the period's first day with the 1 October 2019
                // date.
                if (dtPeriod >= DateTime.ParseExact("01/10/2019", "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture))
                    return true;
            }

            return isGetDmMoi;
        }
        #endregion
    }
}
