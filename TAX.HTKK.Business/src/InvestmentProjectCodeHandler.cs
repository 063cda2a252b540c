/*
 * Checks and fills the rows of a declaration grid on the first sheet of an FpSpread. Each data row
 * has a checkbox in column G, and it decides whether the combo lists in columns R and S are built
 * from the commune code in AE or in AA. AutoBindData_0 marks each row in AC against codes read
 * from saved XML files, turns cell E19 into a select button, and fills the lists; CellChange_0 and
 * ButtonClick_0 clear and refill them when G, K, P or R change. isValidDuLieuTK marks bad cells
 * pink with messages read from the last sheet, unchecks column E on rows that carry a pink cell,
 * and colours the first tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread.CellType;
using System.Drawing;
using System.Xml;
using System.IO;

namespace TAX.HTKK.Business
{
    public class InvestmentProjectCodeHandler
    {
        /// <summary>
        /// These are used as 1-based column numbers, because every cell access subtracts 1.
        /// isValidDuLieuTK reads the same columns under local names: G, K, P, R, W, X and Z there
        /// are the columns held here.
        /// </summary>
        private int colDuAnCungTinh = HTKKFile.ColumnLettersToIndex("G");
        private int colTinh1 = HTKKFile.ColumnLettersToIndex("K");
        private int colMaTinh1 = HTKKFile.ColumnLettersToIndex("W");
        private int colMaXa1 = HTKKFile.ColumnLettersToIndex("AA");
        private int colTinh2 = HTKKFile.ColumnLettersToIndex("P");
        private int colMaTinh2 = HTKKFile.ColumnLettersToIndex("Z");
        private int colMaXa2 = HTKKFile.ColumnLettersToIndex("AE");
        private int colCQT_Cuc = HTKKFile.ColumnLettersToIndex("R");
        private int colCQT_ChiCuc = HTKKFile.ColumnLettersToIndex("S");
        private int colCQT_CucMa = HTKKFile.ColumnLettersToIndex("X");

        /// <summary>
        /// Kiểm tra tính hợp lệ dữ liệu tờ khai
        /// </summary>
        public void isValidDuLieuTK(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int iLevelWarning = 0;
                // TryGetValue leaves iLevelWarning at 0 when key 0 is missing. The checks below
                // only ever raise it to 2, so level 1 can only arrive through this entry. The
                // result is never written back into the dictionary.
                levelWarning.TryGetValue(0, out iLevelWarning);
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tbl = sheetInfo.Tables[0];
                // All message texts are read from fixed 0-based rows of column E on the last
                // sheet. Row 41 is for a non-numeric code, 14 for a duplicate code, 15 for a
                // future date, and 34, 36 and 37 are for the later checks.
                string jobObjectCode = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[41, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string message1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[14, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string message2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[15, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string message3 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[34, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string message4 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[35, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string message5 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[36, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string message6 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string message7 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[38, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                HTKKCMCDataLocation loc = tbl.Location;
                // The start row is 1-based, so data row i sits at 0-based sheet row iRowStart + i
                // - 1. For example, start 20 and i 0 give sheet row 19.
                int iRowStart = loc.DataLocationTemplateRowStart;
                List<HTKKCMCRowValue> rowValues = tbl.RowsValues;

                int cotMaHoSo = HTKKFile.ColumnLettersToIndex("F");
                int cotMaTinhBenhVien = HTKKFile.ColumnLettersToIndex("U");
                int cotMaTinhBenhVienSua = HTKKFile.ColumnLettersToIndex("AD");
                int cotChonSua = HTKKFile.ColumnLettersToIndex("G");
                int cotLoaiHoSo = HTKKFile.ColumnLettersToIndex("K");
                int cotMaTinhBenhVienBenhVienTrongFile = HTKKFile.ColumnLettersToIndex("W");
                int cotMaVungMien = HTKKFile.ColumnLettersToIndex("P");
                int cotVungMienBenhVienTrongFile = HTKKFile.ColumnLettersToIndex("Z");
                int cotMaVungMienBenhVien = HTKKFile.ColumnLettersToIndex("O");
                int cotVungMien = HTKKFile.ColumnLettersToIndex("R");
                int cotMaXaBenhVien = HTKKFile.ColumnLettersToIndex("X");
                int cotChon = HTKKFile.ColumnLettersToIndex("E");
                int i;
                for (i = 0; i < rowValues.Count; i++)
                {
                    // Column E loses its old validation mark before the checks run, so a mark
                    // there only reflects this pass.
                    HTKKFile.RemoveValidate(sView, iRowStart + i - 1, cotChon - 1, false);
                    string ngay = sView.Cells[iRowStart + i - 1, cotMaTinhBenhVien - 1].Text.Trim();
                    if (!String.IsNullOrEmpty(ngay))
                    {
                        // Text that does not match dd/MM/yyyy makes ParseExact throw. The outer
                        // catch then logs it and ends the whole pass: later rows go unchecked and
                        // the tab colour stays as it was. Today's date parses to midnight, which
                        // is not later than Now, so only a later day is flagged.
                        DateTime date = DateTime.ParseExact(ngay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                        if (DateTime.Compare(date, DateTime.Now) > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i - 1, cotMaTinhBenhVien - 1, message2, 0);
                            iLevelWarning = 2;
                        }
                    }
                    string maHoSo = sView.Cells[iRowStart + i - 1, cotMaHoSo - 1].Text.Trim();
                    if (!String.IsNullOrEmpty(maHoSo))
                    {
                        bool checkNumber = GeneralFunctions.IsNumeric(maHoSo);
                        if (!checkNumber)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i - 1, cotMaHoSo - 1, jobObjectCode, 0);
                            iLevelWarning = 2;
                        }
                        // The duplicate lookup runs even when the numeric check failed. A row
                        // flagged here is flagged when more than one row index is returned for the
                        // same code.
                        List<int> rows = GeneralFunctions.GetRowIndexInSViewByCompare(sView, tbl, cotMaHoSo, maHoSo);
                        if (rows.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i - 1, cotMaHoSo - 1, message1, 0);
                            iLevelWarning = 2;
                        }
                    }

                    // When G is checked, the row is checked by comparing W with Z. Otherwise the
                    // code in X is checked against W.
                    bool chonSua = ConvertHelpers.ConvertToBool(sView.Cells[iRowStart + i - 1, cotChonSua - 1].Value);
                    if (chonSua)
                    {
                        string tinhfile = sView.Cells[iRowStart + i - 1, cotMaVungMienBenhVien - 1].Text.Trim();
                        string tinhhethong = sView.Cells[iRowStart + i - 1, cotMaTinhBenhVienBenhVienTrongFile - 1].Text;
                        string tinhbenhvien = sView.Cells[iRowStart + i - 1, cotVungMienBenhVienTrongFile - 1].Text;
                        // The two texts are not trimmed, so any difference in spaces or case
                        // counts as a mismatch. Both K and P are marked for it.
                        if (!tinhhethong.Equals(tinhbenhvien))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i - 1, cotLoaiHoSo - 1, message3, 0);
                            HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i - 1, cotMaVungMien - 1, message3, 0);
                            iLevelWarning = 2;
                        }
                        string mavungmien = sView.Cells[iRowStart + i - 1, cotMaXaBenhVien - 1].Text;
                    }
                    else
                    {
                        string tinhbenhvien = sView.Cells[iRowStart + i - 1, cotMaXaBenhVien - 1].Text;
                        // Only the first three characters are mapped. Codes shorter than five
                        // characters get an empty result and fail the test below through the
                        // length test.
                        string ubnnd = tinhbenhvien.Length >= 5 ? GeneralFunctions.GetMaTinhMoiByMaTinhCu(tinhbenhvien.Substring(0, 3)) : string.Empty;
                        string tinhbenhvientrongfile = sView.Cells[iRowStart + i - 1, cotMaTinhBenhVienBenhVienTrongFile - 1].Text;
                        // The values 82500 and 82700 are exempt. Any other X value needs at least
                        // five characters, its mapped first three must equal W, and its characters
                        // 4 and 5 must be "00". For example, "10105" fails on "05" even when the
                        // mapping matches.
                        if (!tinhbenhvien.Equals("82500") && !tinhbenhvien.Equals("82700") && (tinhbenhvien.Length < 5 || !ubnnd.Equals(tinhbenhvientrongfile) || !tinhbenhvien.Substring(3, 2).Equals("00")))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i - 1, cotVungMien - 1, message5, 0);
                            iLevelWarning = 2;
                        }
                    }
                    
                   
                    //Check error
                    bool error = CheckRowError(sView, tbl.RowsInfo, iRowStart + i);
                    // CheckRowError runs after this row's checks, so the pink marks set just above
                    // count. Any other pink cell in the row's template columns counts as well.
                    if (error)
                    {
                        // A row with any error is unselected, so a row can only stay selected
                        // after a clean pass.
                        sView.Cells[iRowStart + i - 1, cotChon - 1].Value = false;
                        HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i - 1, cotChon - 1, message6, 0);
                        iLevelWarning = 2;
                    }
                }


                // Only the first tab is coloured: pink for level 2, yellow for 1, white otherwise.
                if (iLevelWarning == 2)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (iLevelWarning == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }


        /// <summary>
        /// No key is handled; the empty body means key presses pass through unchanged.
        /// </summary>
        public void KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
        {
            try
            {
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }


        public void ButtonClick_0(FpSpread winFpSpread,
           HTKKCMCToKhaiInfo ToKhaiInfo,
           HTKKCMCTTinChungInfo TTinChung,
           HTKKPeriodInfo PeriodInfo,
           int idxRow, int idxCol)
        {
            int cotChon = HTKKFile.ColumnLettersToIndex("E");
            SheetView sView = winFpSpread.Sheets[0];
            HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

            // idxRow and idxCol are 0-based here. Row 18 in column E holds the select button that
            // AutoBindData_0 installs.
            if (idxRow == 18 && idxCol == (cotChon - 1))
            {
                // ShowDialog blocks until the form closes, so the options read next are the ones
                // the user chose.
                frmThongTinIn frm = new frmThongTinIn();

                frm.ShowDialog();

                int action = frm.GetOptions();
                string start = frm.GetStart();
                string end = frm.GetEnd();



                // Recalculation and layout stay off while whole columns are rewritten, and are
                // restored after the loop.
                winFpSpread.SuspendLayout();
                sView.AutoCalculation = false;
                // Every table of the sheet is handled. Each one writes into column E starting at
                // its own first row.
                for (int j = 0; j < sheetInfo.Tables.Count; j++)
                {
                    HTKKCMCTableInfo tbl = sheetInfo.Tables[j];
                    HTKKCMCDataLocation loc = tbl.Location;

                    int rowStart = loc.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rowValues = tbl.RowsValues;

                    // Only actions 1, 2 and 3 change anything. Any other value returned by
                    // GetOptions leaves column E as it was.
                    if (action == 1)
                    {
                        // Chon tat ca
                        object[,] value = new object[rowValues.Count, 1];
                        for (int i = 0; i < rowValues.Count; i++)
                        {
                            value[i, 0] = true;
                        }
                        // SetArray writes an n-by-1 block from the table's first 0-based row,
                        // setting all n checkboxes in one call.
                        sView.SetArray(rowStart - 1, cotChon - 1, value);
                    }
                    else if (action == 2)
                    {
                        // Bo chon
                        object[,] value = new object[rowValues.Count, 1];
                        for (int i = 0; i < rowValues.Count; i++)
                        {
                            value[i, 0] = false;
                        }
                        sView.SetArray(rowStart - 1, cotChon - 1, value);
                    }
                    else if (action == 3)
                    {
                        // Unparseable text becomes 0. With 10 rows, start "3" and end "20", iStart
                        // stays 3 and iEnd is cut to 10, so rows 3 to 10 are checked. An empty end
                        // gives 0, so no row is checked.
                        int iStart = ConvertHelpers.ConvertToInt(start, 0);
                        int iEnd = ConvertHelpers.ConvertToInt(end, 0);

                        if (iStart < 1) iStart = 1;
                        if (ConvertHelpers.ConvertToInt(iEnd, 0) > rowValues.Count) iEnd = rowValues.Count;

                        object[,] value = new object[rowValues.Count, 1];
                        for (int i = 0; i < rowValues.Count; i++)
                        {
                            if (i >= iStart - 1 && i <= iEnd - 1)
                                value[i, 0] = true;
                            else
                                value[i, 0] = false;
                        }
                        sView.SetArray(rowStart - 1, cotChon - 1, value);
                    }
                }
                sView.AutoCalculation = true;
                winFpSpread.ResumeLayout(true);
            }
            // A click on a G checkbox empties both lists before rebuilding them. This stops stale
            // choices from the other commune column from remaining.
            if (idxCol + 1 == colDuAnCungTinh)
            { 
                GeneralFunctions.InsertCombobox(sView, idxRow + 1, colCQT_Cuc, new Dictionary<string, string>(), true);
                GeneralFunctions.InsertCombobox(sView, idxRow + 1, colCQT_ChiCuc, new Dictionary<string, string>(), true);
                loadDanhMucTheoDuAnCungTinh(sView, idxRow+1);
            }
            
        }

        /// <summary>
        /// Nothing is prepared before binding.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo)
        {

        }

        public void AutoBindData_0(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo)
        {
            // AC is filled first, before the button and the lists are set up.
            setMaDADTXoa(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
            SheetView sView = winFpSpread.Sheets[0];
            ButtonCellType button = new ButtonCellType();
            button = new ButtonCellType();
            button.TwoState = false;
            // The button keeps the cell's existing text as its caption.
            button.Text = sView.Cells[18, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            // The relative path depends on the working directory. Image.FromFile throws when the
            // file is absent, and with no catch here the lists below are then not loaded.
            button.Picture = Image.FromFile(@"..\Pictures\Check.bmp");
            button.ButtonColor = Color.FromArgb(240, 240, 240);
            sView.Cells[18, HTKKFile.ColumnLettersToIndex("E") - 1].CellType = button;
            HTKKCMCTableInfo tbl = ToKhaiInfo.SheetInfos[0].Tables[0];
            int iRowStart = tbl.Location.DataLocationTemplateRowStart;
            // Each data row gets its lists built from its own G, AA, AE and X values.
            for (int i = 0; i < tbl.RowsValues.Count; i++)
            {
                loadDanhMucTheoDuAnCungTinh(sView, iRowStart + i);
            }
        }

        public void CellChange_0(FpSpread winFpSpread,
             HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tbl = sheetInfo.Tables[0];
                // start and end are 0-based sheet rows, while iRow is 1-based. With a start row of
                // 20 and 5 rows, iRow 20 to 24 is inside the table.
                int start = tbl.Location.DataLocationTemplateRowStart - 1;
                int end = start + tbl.RowsValues.Count - 1;
                int cotMaHoSo = HTKKFile.ColumnLettersToIndex("F");
                if (iRow - 1 >= start && iRow - 1 <= end)
                {
                    if (iCol == cotMaHoSo)
                    {
                        string value = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        setMaDADTXoa(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                    }
                }
                // G is read for any edited row, even one outside the table. Convert.ToBoolean
                // gives false for a null value; for text that is not a boolean it throws, and the
                // catch below logs that.
                bool duannguon = Convert.ToBoolean(sView.Cells[(int)iRow - 1, colDuAnCungTinh - 1].Value);
                // P only matters when G is checked, and K only when it is not. This matches the
                // commune column that loadDanhMucTheoDuAnCungTinh picks.
                if (iCol == colTinh2 && duannguon)
                {
                    GeneralFunctions.InsertCombobox(sView, (int)iRow, colCQT_Cuc, new Dictionary<string, string>(), true);
                    GeneralFunctions.InsertCombobox(sView, (int)iRow, colCQT_ChiCuc, new Dictionary<string, string>(), true);                    
                }
                if (iCol == colTinh1 && !duannguon)
                {
                    GeneralFunctions.InsertCombobox(sView, (int)iRow, colCQT_Cuc, new Dictionary<string, string>(), true);
                    GeneralFunctions.InsertCombobox(sView, (int)iRow, colCQT_ChiCuc, new Dictionary<string, string>(), true);
                }
                // K through R inclusive covers K, P and R, so the reload runs after the clears
                // above and rebuilds the lists from the new values.
                if (iCol>= colTinh1 && iCol <= colCQT_Cuc)
                    loadDanhMucTheoDuAnCungTinh(winFpSpread.Sheets[0], (int)iRow);
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Edits in progress are not handled.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Nothing runs after an Excel import.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo)
        {

        }

        private void setMaDADTXoa(FpSpread winFpSpread,
           HTKKCMCToKhaiInfo ToKhaiInfo,
           HTKKCMCTTinChungInfo TTinChung,
           HTKKPeriodInfo PeriodInfo)
        {  
            try
            {
                int colMaHSKhaiDuAn = HTKKFile.ColumnLettersToIndex("AC");
                string maHoSo = "";
                string danhSach = string.Empty;

                // The folder is named by the taxpayer code under DATAFILES. If it is missing,
                // GetFiles throws and the catch logs it before AC is touched.
                DirectoryInfo directoryXml = new DirectoryInfo(HTKKConfig.DATAFILES + @"\" + TTinChung.mst);
                // Two file name patterns are searched, split on "~".
                string mToKhai = "02_GTGT~01_DNHT";
                foreach (string m in mToKhai.Split('~'))
                {
                    FileInfo[] files = directoryXml.GetFiles("*" + m + "*.xml");
                    foreach (FileInfo fileInfo in files)
                    {
                        XmlDocument doc = new XmlDocument();
                        // With no resolver, XmlDocument does not fetch external resources while
                        // loading.
                        doc.XmlResolver = null;
                        doc.Load(fileInfo.FullName);
                        // Only the first matching cell of each file is used. Its Value is appended
                        // with a leading "~".
                        XmlNodeList nodes = doc.SelectNodes("/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/maHoSoKhaiDuAnDauTu']");
                        if (nodes.Count > 0)
                            maHoSo = maHoSo + "~" + nodes[0].Attributes["Value"].Value;
                    }
                }

                // Tinh theo mã hồ sơ khai dự án
                string[] arMaHoSoKhaiDuAn = maHoSo.Split('~');

                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tbl = sheetInfo.Tables[0];
                HTKKCMCDataLocation loc = tbl.Location;
                int iRowStart = loc.DataLocationTemplateRowStart - 1;
                List<HTKKCMCRowValue> rowValues = tbl.RowsValues;

                // maHoSo starts empty and each code adds "~code", so the split always yields a
                // leading empty entry. The length test therefore always passes, and a row whose
                // second value is empty matches that entry.
                if (arMaHoSoKhaiDuAn.Length>0)
                {
                    for (int i = 0; i < rowValues.Count; i++)
                    {
                        bool daxoa = false;
                        string[] ds = rowValues[i].RowValue.ToArray();
                        foreach (string maHoSoKhaiDuAn in arMaHoSoKhaiDuAn)
                        {
                            // Only the row's second stored value is compared. A row with fewer
                            // than two values throws, and the catch logs it.
                            if (ds[1].Equals(maHoSoKhaiDuAn))
                            {
                                daxoa = true;
                                break;
                            }   
                        }
                        if (daxoa)
                        {
                            // AC gets "0" when the row's value was found in a saved file, and "1"
                            // otherwise.
                            sView.Cells[iRowStart + i, colMaHSKhaiDuAn - 1].Text = "0";
                        }
                        else
                        {
                            sView.Cells[iRowStart + i, colMaHSKhaiDuAn - 1].Text = "1";
                        }
                    }
                }
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// iRow is 1-based. A cell counts as an error only when its back colour equals Color.Pink
        /// exactly, and the scan stops at the first one found.
        /// </summary>
        public bool CheckRowError(SheetView sView, HTKKCMCRowInfo rowInfo, int iRow)
        {
            bool error = false;
            foreach (HTKKCMCTableCellInfo info in rowInfo.Cells)
            {
                if (sView.Cells[iRow - 1, info.CellTemplate.ColIndex - 1].BackColor == Color.Pink)
                {
                    error = true;
                    break;
                }
            }
            return error;
        }

        /// <summary>
        /// iRow is 1-based. G picks the commune code: AE when checked, AA when not. R is filled
        /// from that commune, and S is filled from the commune plus the code in X.
        /// </summary>
        public void loadDanhMucTheoDuAnCungTinh(SheetView sView, int iRow)
        {
            bool duannguon = Convert.ToBoolean(sView.Cells[iRow - 1, colDuAnCungTinh - 1].Value);
            string tinh1 = sView.Cells[iRow - 1, colMaTinh1 - 1].Text;
            string xa1 = sView.Cells[iRow - 1, colMaXa1 - 1].Text;
            string tinh2 = sView.Cells[iRow - 1, colMaTinh2 - 1].Text;
            string xa2 = sView.Cells[iRow - 1, colMaXa2 - 1].Text;
            string cqt_cucma = sView.Cells[iRow - 1, colCQT_CucMa - 1].Text;
            if (duannguon)
            {
                if (!String.IsNullOrEmpty(xa2))
                {
                    Dictionary<string, string> loadCqtCapCucTheoDiaBanXa = GeneralFunctions.loadCqtCapCucTheoDiaBanXa(xa2);
                    // The two codes exempted from the X check in isValidDuLieuTK are removed here
                    // from the R list. Remove does nothing when a key is absent.
                    loadCqtCapCucTheoDiaBanXa.Remove("82500");
                    loadCqtCapCucTheoDiaBanXa.Remove("82700");
                    GeneralFunctions.InsertCombobox(sView, iRow, colCQT_Cuc, loadCqtCapCucTheoDiaBanXa, false);
                    // S is only refilled when X holds a code. With X empty, the S list is left as
                    // it was.
                    if (!String.IsNullOrEmpty(cqt_cucma))
                    {
                        Dictionary<string, string> loadCqtCapChiCucTheoDiaBanXa = GeneralFunctions.loadCqtCapChiCucTheoDiaBanXa(cqt_cucma, xa2);
                        GeneralFunctions.InsertCombobox(sView, iRow, colCQT_ChiCuc, loadCqtCapChiCucTheoDiaBanXa, false);
                    }
                }
                else
                    GeneralFunctions.InsertCombobox(sView, iRow, colCQT_Cuc, new Dictionary<string, string>(), false);
            }
            else
            {
                // The unchecked case mirrors the branch above but uses AA. An empty AA gives an
                // empty R list and leaves S untouched.
                if (!String.IsNullOrEmpty(xa1))
                {
                    Dictionary<string, string> loadCqtCapCucTheoDiaBanXa = GeneralFunctions.loadCqtCapCucTheoDiaBanXa(xa1);
                    loadCqtCapCucTheoDiaBanXa.Remove("82500");
                    loadCqtCapCucTheoDiaBanXa.Remove("82700");
                    GeneralFunctions.InsertCombobox(sView, iRow, colCQT_Cuc, loadCqtCapCucTheoDiaBanXa, false);
                    if (!String.IsNullOrEmpty(cqt_cucma))
                    {
                        Dictionary<string, string> loadCqtCapChiCucTheoDiaBanXa = GeneralFunctions.loadCqtCapChiCucTheoDiaBanXa(cqt_cucma, xa1);
                        GeneralFunctions.InsertCombobox(sView, iRow, colCQT_ChiCuc, loadCqtCapChiCucTheoDiaBanXa, false);
                    }
                }
                else
                    GeneralFunctions.InsertCombobox(sView, iRow, colCQT_Cuc, new Dictionary<string, string>(), false);

            }
        }

    }
}
