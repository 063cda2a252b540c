/*
 * Drives one invoice-list sheet in a FarPoint Spread grid. It stamps a default date and time,
 * reformats cells as they are edited, filters keys in the number columns, validates every data row
 * and header cell with pink or yellow marks, loads an invoice-type catalogue from XML and rebuilds
 * type codes after an XML import. GetDMHoaDon fills the shared dicDMHoaDon and listHD, and
 * CellChange_0, CellEditchange_0, checkTKChinh and FinishImportXML look codes up in them, so the
 * catalogue must be loaded on the same instance before those run. Positions come from column
 * letters turned into zero-based indexes, from letter_row ids read through
 * GeneralFunctions.ArrayCellId, and from the first table of the first sheet in the declaration
 * info. Each public method logs any exception under its own name, and all of them except
 * GetDMHoaDon rethrow it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.IO;
using System.Drawing;
using TAX.HTKK.Utilities;
using System.Globalization;
using System.Xml;
using System.Reflection;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Its only instance state is the catalogue cache, so a newly created instance starts with
    /// empty dictionaries until GetDMHoaDon runs on it.
    /// </summary>
    public class InvoiceSheetHandler3
    {
        #region Private Properties

        /// <summary>
        /// Maps each catalogue key (field 1 of an Item) to all of its ###-separated fields; field 0
        /// is read as a type flag and field 2 as the type name. It stays empty until GetDMHoaDon
        /// succeeds, and indexing it with a key it lacks throws.
        /// </summary>
        private Dictionary<string, string[]> dicDMHoaDon = new Dictionary<string, string[]>();
        /// <summary>
        /// Maps each key to itself and doubles as the cache flag: GetDMHoaDon returns it unchanged
        /// whenever it holds any entry.
        /// </summary>
        private Dictionary<string, string> dicDMHoaDonTmp = new Dictionary<string, string>();

        /// <summary>
        /// Raw Value strings of the catalogue Items in file order; FinishImportXML scans them in
        /// this order and takes the first prefix match.
        /// </summary>
        private List<string> listHD = new List<string>();
        /// <summary>
        /// Ids of the date, hour and minute cells in the letter_row form that ArrayCellId reads;
        /// the code uses element 1 of the result as the row and element 0 as the column.
        /// </summary>
        private string cellId_NgayMat = "O_8";
        private string cellId_GioMat = "L_8";
        private string cellId_PhutMat = "N_8";

        /// <summary>
        /// Paths matched exactly against StaticCells in checkTKChinh; a template lacking any of
        /// them makes Find return null, and the check then throws.
        /// </summary>
        String pathPhuongPhapHuy = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/phuongPhapHuy";
        String pathNguoiLapBieu = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/nguoiLapBieu";
        String pathNgayThongBao = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ngayBCao";
        String pathNguoiDaiDien = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/nguoiDaiDien";

        #endregion

        #region Private Method
        /// <summary>
        /// Each call parses the id again, so these properties cache nothing.
        /// </summary>
        private int[] CellId_NgayMat
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_NgayMat); }
        }

        private int[] CellId_GioMat
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_GioMat); }
        }

        private int[] CellId_PhutMat
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_PhutMat); }
        }




        /// <summary>
        /// The code subtracts 1 from ColumnLettersToIndex to get the zero-based column that
        /// Cells[row, col] expects; every column property below follows the same rule.
        /// </summary>
        private int idxCol_MaLoaiHD
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("C") - 1;
            }
        }

        private int idxCol_TenLoaiHD
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("E") - 1;
            }
        }
        private int idxCol_MauSoHD
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("O") - 1;
            }
        }

        private int idxCol_KyHieuHD
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("S") - 1;
            }
        }

        private int idxCol_SoLuong
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AA") - 1;
            }
        }

        private int idxCol_TuSo
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("V") - 1;
            }
        }

        private int idxCol_DenSo
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("Y") - 1;
            }
        }
        #endregion
        #region Public

        /// <summary>
        /// Master method : Auto Binding data and formula
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // These column numbers are 1-based and are reduced by 1 at each use, just as row 8
                // is used as index 7.
                int idCol_data_GioMat = HTKKFile.ColumnLettersToIndex("L");
                int idCol_data_PhutMat = HTKKFile.ColumnLettersToIndex("N");
                int idCol_data_NgayMat = HTKKFile.ColumnLettersToIndex("O");
                int idCol_NgayLap = HTKKFile.ColumnLettersToIndex("J");
                // The tax office name is written only for a new form, not for one read from a data
                // file; it goes into column J of the second row.
                if (!ToKhaiInfo.SheetInfos[0].IsReadDataFile)
                {
                    sView.Cells[1, idCol_NgayLap - 1].Text = TTinChung.tenCQTNoiNop;
                }
                int dataRowIdx_GioMat = 8;

                // Defaults are applied only when hour, minute and date are all empty, so values
                // that were loaded or typed earlier are kept.
                if (HTKKFormater.isNullString(sView.Cells[dataRowIdx_GioMat - 1, idCol_data_GioMat - 1].Text) && HTKKFormater.isNullString(sView.Cells[dataRowIdx_GioMat - 1, idCol_data_PhutMat - 1].Text) && HTKKFormater.isNullString(sView.Cells[dataRowIdx_GioMat - 1, idCol_data_NgayMat - 1].Text))
                {
                    // Hour and minute are written unpadded here; they are read back below and
                    // passed through GetStrByLengh with length 2 before they enter the timestamp.
                    sView.Cells[dataRowIdx_GioMat - 1, idCol_data_GioMat - 1].Text = DateTime.Now.Hour.ToString();
                    sView.Cells[dataRowIdx_GioMat - 1, idCol_data_PhutMat - 1].Text = DateTime.Now.Minute.ToString();
                    sView.Cells[dataRowIdx_GioMat - 1, idCol_data_NgayMat - 1].Text = DateTime.Now.Date.ToString("dd/MM/yyyy");
                    // c, d and e repeat the L, N and O columns computed above.
                    int c = HTKKFile.ColumnLettersToIndex("L");
                    int d = HTKKFile.ColumnLettersToIndex("N");
                    int e = HTKKFile.ColumnLettersToIndex("O");
                    string ngayLap = sView.Cells[dataRowIdx_GioMat - 1, e - 1].Text;
                    string gioLap = sView.Cells[dataRowIdx_GioMat - 1, c - 1].Text;
                    string phutLap = sView.Cells[dataRowIdx_GioMat - 1, d - 1].Text;
                    string sConstant = "00";
                    // The timestamp is built only when the date has a slash after its first
                    // character and both hour and minute are present; otherwise O9 is blanked.
                    if (ngayLap.IndexOf("/") > 0 && !HTKKFormater.isNullString(gioLap) && !HTKKFormater.isNullString(phutLap))
                    {
                        // A dd/MM/yyyy date splits into [dd, MM, yyyy], and the parts are rejoined
                        // in reverse as yyyy-MM-dd, followed by T, the hour, the minute, the fixed
                        // seconds 00 and Z.
                        String[] gioTinhThue = ngayLap.Split(new char[] { '/' });
                        // O9 is the row directly below the date cell; FinishImportXML writes the
                        // imported timestamp into that same row.
                        sView.Cells[GeneralFunctions.ArrayCellId("O_9")[1], GeneralFunctions.ArrayCellId("O_9")[0]].Text = (gioTinhThue[2] + "-" + gioTinhThue[1] + "-" + gioTinhThue[0] + "T" + GeneralFunctions.GetStrByLengh(gioLap, 2) + ":" + GeneralFunctions.GetStrByLengh(phutLap, 2) + ":" + GeneralFunctions.GetStrByLengh(sConstant, 2) + "Z");
                    }
                    else sView.Cells[GeneralFunctions.ArrayCellId("O_9")[1], GeneralFunctions.ArrayCellId("O_9")[0]].Text = "";

                }
            }
            catch (Exception ex)
            {
                // Write log file
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);

                // Throw ex
                throw ex;
            }
        }

        /// <summary>
        /// Master method : Formula for changing value of a cell
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // iRow and iCol arrive 1-based, so every cell access and range test below
                // subtracts 1.
                SheetView sView = winFpSpread.Sheets[0];

                // Information
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = SheetInfo.Tables[0];
                // These are the zero-based first and last data rows, one per entry in RowsValues;
                // for example, a template start of 12 with 5 values gives indexes 11 to 15.
                int dataRowIdx_DataStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                int dataRowIdx_DataEnd = dataRowIdx_DataStart + tableInfo.RowsValues.Count - 1;

                int idxCol_data_GioMat = HTKKFile.ColumnLettersToIndex("L");
                int idxCol_data_PhutMat = HTKKFile.ColumnLettersToIndex("N");
                int idxCol_data_NgayMat = HTKKFile.ColumnLettersToIndex("O");
                int dataRowIdx_GioMat = 8;

                // Fill data in row
                if (iRow == 8 && (iCol == idxCol_data_GioMat || iCol == idxCol_data_PhutMat))
                {
                    // An edited hour or minute is rewritten through GetStrByLengh with length 2
                    // before the timestamp block below reads it back.
                    sView.Cells[(int)iRow - 1, (int)iCol - 1].Text = GeneralFunctions.GetStrByLengh(sView.Cells[(int)iRow - 1, (int)iCol - 1].Text, 2);
                }
                // Any edit to hour, minute or date rebuilds O9 the same way AutoBindData_0
                // does; the two blocks must stay in step.
                if (iRow == 8 && (iCol == idxCol_data_GioMat || iCol == idxCol_data_PhutMat || iCol == idxCol_data_NgayMat))
                {
                    // The three cells are read fresh, so the value just reformatted above is the
                    // one used.
                    string ngayLap = sView.Cells[dataRowIdx_GioMat - 1, idxCol_data_NgayMat - 1].Text;
                    string gioLap = sView.Cells[dataRowIdx_GioMat - 1, idxCol_data_GioMat - 1].Text;
                    string phutLap = sView.Cells[dataRowIdx_GioMat - 1, idxCol_data_PhutMat - 1].Text;
                    string sConstant = "00";
                    if (ngayLap.IndexOf("/") > 0 && !HTKKFormater.isNullString(gioLap) && !HTKKFormater.isNullString(phutLap))
                    {
                        String[] gioTinhThue = ngayLap.Split(new char[] { '/' });
                        sView.Cells[GeneralFunctions.ArrayCellId("O_9")[1], GeneralFunctions.ArrayCellId("O_9")[0]].Text = (gioTinhThue[2] + "-" + gioTinhThue[1] + "-" + gioTinhThue[0] + "T" + GeneralFunctions.GetStrByLengh(gioLap, 2) + ":" + GeneralFunctions.GetStrByLengh(phutLap, 2) + ":" + GeneralFunctions.GetStrByLengh(sConstant, 2) + "Z");
                    }
                    else sView.Cells[GeneralFunctions.ArrayCellId("O_9")[1], GeneralFunctions.ArrayCellId("O_9")[0]].Text = "";

                }
                // The formatting and quantity rules apply only inside the table's data rows.
                if (((iRow - 1) >= dataRowIdx_DataStart) && ((iRow - 1) <= dataRowIdx_DataEnd))
                {
                    if (iCol - 1 == idxCol_MauSoHD || iCol - 1 == idxCol_KyHieuHD || iCol - 1 == idxCol_TuSo || iCol - 1 == idxCol_DenSo)
                    {
                        if (iCol - 1 == idxCol_MauSoHD)
                        {
                            // The type code in column C selects the catalogue entry. It must be a
                            // key loaded by GetDMHoaDon; otherwise the lookup throws, and the
                            // catch logs and rethrows.
                            string maLoaiHoaDon = sView.Cells[(int)iRow - 1, idxCol_MaLoaiHD].Text;
                            string is01GTKT = "";
                            if (!String.IsNullOrEmpty(maLoaiHoaDon))
                                is01GTKT = dicDMHoaDon[maLoaiHoaDon][0];
                            // The form number is upper-cased unless the entry's flag (field 0) is
                            // 3. An empty type code leaves the flag empty, so that text is
                            // upper-cased too.
                            if (!is01GTKT.Equals("3"))
                            {
                                string so = sView.Cells[(int)iRow - 1, idxCol_MauSoHD].Text;
                                sView.Cells[(int)iRow - 1, idxCol_MauSoHD].Text = so.ToUpper();
                            }
                        }
                        else if (iCol - 1 == idxCol_KyHieuHD)
                        {
                            string ky_hieu_hoa_don = sView.Cells[(int)iRow - 1, idxCol_KyHieuHD].Text;
                            // The result of FormatKyHieu replaces the typed symbol.
                            sView.Cells[(int)iRow - 1, idxCol_KyHieuHD].Text = GeneralFunctions.FormatKyHieu(ky_hieu_hoa_don);
                        }
                        else if (iCol - 1 == idxCol_TuSo)
                        {
                            string tuSo = sView.Cells[(int)iRow - 1, idxCol_TuSo].Text;
                            // A blank from-number is left as it is; any other value is replaced by
                            // the result of FormatSoHD.
                            if (!HTKKFormater.isNullString(tuSo))
                            {
                                sView.Cells[(int)iRow - 1, idxCol_TuSo].Text = GeneralFunctions.FormatSoHD(tuSo);
                            }
                        }
                        else if (iCol - 1 == idxCol_DenSo)
                        {
                            string denSo = sView.Cells[(int)iRow - 1, idxCol_DenSo].Text;
                            if (!HTKKFormater.isNullString(denSo))
                            {
                                sView.Cells[(int)iRow - 1, idxCol_DenSo].Text = GeneralFunctions.FormatSoHD(denSo);
                            }
                        }
                    }
                    // Quantity in column AA is recomputed whenever either number changes, but only
                    // when both cells hold text.
                    if (iCol - 1 == idxCol_TuSo || iCol - 1 == idxCol_DenSo)
                    {
                        string tuSo = sView.Cells[(int)iRow - 1, idxCol_TuSo].Text;
                        string denSo = sView.Cells[(int)iRow - 1, idxCol_DenSo].Text;
                        if (!String.IsNullOrEmpty(tuSo) && !String.IsNullOrEmpty(denSo))
                        {
                            // ConvertToInt is given 0 as its fallback, and 0 is also the value the
                            // branches below test for.
                            int tusos = ConvertHelpers.ConvertToInt(tuSo, 0);
                            int densos = ConvertHelpers.ConvertToInt(denSo, 0);

                            // If both numbers are 0, the quantity is 0. If only from is 0, it is
                            // to minus from, i.e. to itself. Otherwise it is the inclusive count
                            // to - from + 1; for example, 101 to 150 gives 50, and a to of 0 gives
                            // 1 - from.
                            if (tusos == 0 && densos == 0)
                            {
                                sView.Cells[(int)iRow - 1, idxCol_SoLuong].Value = "0";
                            }
                            else if (tusos == 0 && densos != 0)
                            {
                                sView.Cells[(int)iRow - 1, idxCol_SoLuong].Value = (densos - tusos).ToString();
                            }
                            else if (tusos != 0 && densos == 0)
                            {
                                sView.Cells[(int)iRow - 1, idxCol_SoLuong].Value = (densos - tusos + 1).ToString();
                            }
                            else
                            {
                                sView.Cells[(int)iRow - 1, idxCol_SoLuong].Value = (densos - tusos + 1).ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Write log file
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);

                // Throw ex
                throw ex;
            }
        }

        /// <summary>
        /// Master method : Enter change
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];

                // Information
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sInfo.Tables[0];

                // Unlike CellChange_0, the range here stays 1-based and is compared with iRow
                // directly; it selects the same rows.
                int dataRowIdx_DataStart = tableInfo.Location.DataLocationTemplateRowStart;
                int dataRowIdx_DataEnd = dataRowIdx_DataStart + tableInfo.RowsValues.Count - 1;
                // Changing value
                if (((iRow) >= dataRowIdx_DataStart) && ((iRow) <= dataRowIdx_DataEnd))
                {
                    // This runs when the type code in column C is edited; the name and form number
                    // are derived from it.
                    if (iCol - 1 == idxCol_MaLoaiHD)
                    {
                        string maLoaiHD = sView.Cells[(int)iRow - 1, idxCol_MaLoaiHD].Text;
                        // Clearing the code also clears the name and the form number.
                        if (HTKKFormater.isNullString(maLoaiHD))
                        {
                            sView.Cells[(int)iRow - 1, idxCol_MauSoHD].ResetValue();
                            sView.Cells[(int)iRow - 1, idxCol_TenLoaiHD].ResetValue();
                        }
                        else
                        {
                            // Field 2 of the catalogue entry is the name, so the entry must exist
                            // and have at least three fields.
                            sView.Cells[(int)iRow - 1, idxCol_TenLoaiHD].Text = dicDMHoaDon[maLoaiHD][2];
                            // The TT120 code leaves the form number empty; any other code is
                            // copied into the form number cell as its starting text.
                            if(maLoaiHD.Equals("TT120")) 
                                sView.Cells[(int)iRow - 1, idxCol_MauSoHD].ResetValue();
                            else
                                sView.Cells[(int)iRow - 1, idxCol_MauSoHD].Text = maLoaiHD;
                            string is01GTKT = "";
                            if (!String.IsNullOrEmpty(maLoaiHD))
                                is01GTKT = dicDMHoaDon[maLoaiHD][0];
                            // Flag 0 or 4 limits form number input to 13 characters, and every
                            // other flag to 20. A new word-wrapping text cell type replaces
                            // whatever type the cell had.
                            if (is01GTKT.Equals("0") || is01GTKT.Equals("4"))//tem hoac ve
                            {
                                TextCellType textCellType = new TextCellType() { WordWrap = true };
                                textCellType.MaxLength = 13;
                                sView.Cells[(int)iRow - 1, idxCol_MauSoHD].CellType = textCellType;
                            }
                            else
                            {
                                TextCellType textCellType = new TextCellType() { WordWrap = true };
                                textCellType.MaxLength = 20;
                                sView.Cells[(int)iRow - 1, idxCol_MauSoHD].CellType = textCellType;
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Write log file
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);

                // Throw ex
                throw ex;
            }
        }

        /// <summary>
        /// Master method : Leave cell
        /// </summary>
        public void LeaveCell_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, long iRow, long iCol, long iNewRow, long iNewCol)
        {
            try
            {

            }
            catch (Exception ex)
            {
                // Write log file
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);

                // Throw ex
                throw ex;
            }
        }

        /// <summary>
        /// Master method : Check data KeyPress event
        /// </summary>
        public void KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
        {
            try
            {
                // Only the first sheet is handled. idxRow and idxCol are zero-based here, which
                // matches the -1 adjusted data range and the column properties.
                if (idxSheet == 0)
                {
                    SheetView sView = winFpSpread.Sheets[0];

                    // Information
                    HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo tableInfo = SheetInfo.Tables[0];
                    int dataRowIdx_DataStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    int dataRowIdx_DataEnd = dataRowIdx_DataStart + tableInfo.RowsValues.Count - 1;

                    if (idxRow >= dataRowIdx_DataStart && idxRow <= dataRowIdx_DataEnd)
                    {
                        // Only the from-number and to-number cells of data rows have their
                        // keystrokes passed to CompareKeycode, with mode 1.
                        if (idxCol == idxCol_TuSo || idxCol == idxCol_DenSo)
                        {
                            GeneralFunctions.CompareKeycode(e, 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Write log file
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);

                // Throw ex
                throw ex;
            }
        }

        /// <summary>
        /// Master method : Check data Button7_Click event
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {

            try
            {
                // The starting level is the value stored under key 0, or 0 when the dictionary is
                // empty; a non-empty dictionary without key 0 throws.
                int iwarningColor = (levelWarning.Count > 0) ? levelWarning[0] : 0;

                // checkTKChinh receives the level by value, so the caller sees its outcome only in
                // cell marks and the tab colour. This method returns true whenever nothing throws.
                checkTKChinh(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iwarningColor);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        /// <summary>
        /// Kiểm tra tờ khai chính
        /// </summary>
        public void checkTKChinh(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int iwarningColor)
        {
            try
            {
                // The warning level is 2 after any pink error and 1 after a yellow warning. An
                // error never drops back, a warning raises only 0 to 1, and the final level
                // chooses the tab colour.
                SheetView sView = winFpSpread.Sheets[0];

                // Information
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = SheetInfo.Tables[0];
                // This is the zero-based first data row; loop pass c checks row start + c.
                int dataRowIdx_DataStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                HTKKCMCRowInfo rowsInfoKT = tableInfo.RowsInfo;

                // Holds the row being checked, in column order C, E, O, S, V, Y, AA, as
                // HaveToValidateRow receives it.
                string[] strRow = new string[7];
                // Kiểm tra ngày thông báo
                HTKKCMCCellInfo cellThongBao = SheetInfo.StaticCells.Find(cell => cell.Path.Equals(pathNgayThongBao));
                // Find returns null when no static cell has this exact path, so these four reads
                // require the template to define all four paths.
                string ngayThongBao = sView.Cells[cellThongBao.CellTemplate.RowIndex - 1, cellThongBao.CellTemplate.ColIndex - 1].Text.Trim();
                // Kiểm tra phuong pháp hủy
                HTKKCMCCellInfo cellPPH = SheetInfo.StaticCells.Find(cell => cell.Path.Equals(pathPhuongPhapHuy));
                string phuongPhapHuy = sView.Cells[cellPPH.CellTemplate.RowIndex - 1, cellPPH.CellTemplate.ColIndex - 1].Text.Trim();
                // Kiểm tra người lập biểu
                HTKKCMCCellInfo cellNLB = SheetInfo.StaticCells.Find(cell => cell.Path.Equals(pathNguoiLapBieu));
                string nguoiLapBieu = sView.Cells[cellNLB.CellTemplate.RowIndex - 1, cellNLB.CellTemplate.ColIndex - 1].Text.Trim();
                // Kiểm tra người đại diện
                HTKKCMCCellInfo cellNDD = SheetInfo.StaticCells.Find(cell => cell.Path.Equals(pathNguoiDaiDien));
                string nguoiDaiDien = sView.Cells[cellNDD.CellTemplate.RowIndex - 1, cellNDD.CellTemplate.ColIndex - 1].Text.Trim();



                // There is one pass per expected table row, and every cell is read as text through
                // ConvertCellValueToText.
                for (int c = 0; c < tableInfo.RowsValues.Count; c++)
                {
                    strRow[0] = ConvertHelpers.ConvertCellValueToText(sView, dataRowIdx_DataStart + c, idxCol_MaLoaiHD);
                    strRow[1] = ConvertHelpers.ConvertCellValueToText(sView, dataRowIdx_DataStart + c, idxCol_TenLoaiHD);
                    strRow[2] = ConvertHelpers.ConvertCellValueToText(sView, dataRowIdx_DataStart + c, idxCol_MauSoHD);
                    strRow[3] = ConvertHelpers.ConvertCellValueToText(sView, dataRowIdx_DataStart + c, idxCol_KyHieuHD);
                    strRow[4] = ConvertHelpers.ConvertCellValueToText(sView, dataRowIdx_DataStart + c, idxCol_TuSo);
                    strRow[5] = ConvertHelpers.ConvertCellValueToText(sView, dataRowIdx_DataStart + c, idxCol_DenSo);
                    strRow[6] = ConvertHelpers.ConvertCellValueToText(sView, dataRowIdx_DataStart + c, idxCol_SoLuong);
                    // The duplicate scan takes only the start row and fixed column letters, not c,
                    // so every pass receives the same list of row indexes.
                    string[] rowCheckTrung = GeneralFunctions.checkTrung(winFpSpread, dataRowIdx_DataStart, "V", "Y", "B", "E", "O", "S", "", false, 1);
                    string is01GTKT = "";
                    // Field 0 of the catalogue entry is the flag passed to the form-number and
                    // symbol checks; a blank code leaves it empty.
                    if (!String.IsNullOrEmpty(strRow[0]))
                        is01GTKT = dicDMHoaDon[strRow[0]][0];
                    // Rows that HaveToValidateRow rejects lose the marks on their six input cells
                    // and skip every other check.
                    bool checkValidate = GeneralFunctions.HaveToValidateRow(rowsInfoKT, strRow);
                    if (!checkValidate)//Rỗng hoặc trùng
                    {
                        HTKKFile.RemoveValidate(sView, dataRowIdx_DataStart + c, idxCol_MaLoaiHD);
                        HTKKFile.RemoveValidate(sView, dataRowIdx_DataStart + c, idxCol_TenLoaiHD);
                        HTKKFile.RemoveValidate(sView, dataRowIdx_DataStart + c, idxCol_MaLoaiHD);
                        HTKKFile.RemoveValidate(sView, dataRowIdx_DataStart + c, idxCol_MauSoHD);
                        HTKKFile.RemoveValidate(sView, dataRowIdx_DataStart + c, idxCol_KyHieuHD);
                        HTKKFile.RemoveValidate(sView, dataRowIdx_DataStart + c, idxCol_TuSo);
                        HTKKFile.RemoveValidate(sView, dataRowIdx_DataStart + c, idxCol_DenSo);
                    }
                    else
                    {
                        // Stores the row's type code in a static GeneralFunctions field before the
                        // checks below are called for this row.
                        GeneralFunctions.strMauSoHD_01GTKT = strRow[0];
                        // Each required cell that is blank is marked pink with the message held in
                        // sheet cell E20, which raises the level to 2; a filled cell has its mark
                        // removed.
                        if (HTKKFormater.isNullString(strRow[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataRowIdx_DataStart + c, idxCol_MaLoaiHD, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")), 0);
                            iwarningColor = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, dataRowIdx_DataStart + c, idxCol_MaLoaiHD);

                        if (HTKKFormater.isNullString(strRow[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataRowIdx_DataStart + c, idxCol_TenLoaiHD, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")), 0);
                            iwarningColor = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, dataRowIdx_DataStart + c, idxCol_TenLoaiHD);
                        // The form-number mark is cleared first, so a cell that passes every check
                        // below ends up unmarked.
                        HTKKFile.RemoveValidate(sView, dataRowIdx_DataStart + c, idxCol_MauSoHD);
                        if (HTKKFormater.isNullString(strRow[2]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataRowIdx_DataStart + c, idxCol_MauSoHD, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")), 0);
                            iwarningColor = 2;
                        }
                        else
                        {
                            // A CheckMauSoHD result of 1 marks E14 pink. Result 2 requires a
                            // symbol ending in E, which then goes through CheckSoLienHDDT; any
                            // other ending marks E16 pink. Any other result runs the same E check
                            // but has no pink case.
                            string isexitCheckMauSoHD = GeneralFunctions.CheckMauSoHD(strRow[2], is01GTKT, strRow[0]);
                            if (isexitCheckMauSoHD.Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, dataRowIdx_DataStart + c, idxCol_MauSoHD, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_14")), 0);
                                iwarningColor = 2;
                            }
                            else if (isexitCheckMauSoHD.Equals("2"))
                            {
                                // A non-empty symbol is needed; an empty one skips these checks
                                // and is reported by the symbol check further down.
                                if (strRow[3].Length > 0 && !strRow[3].Equals(null) && strRow[3] != null)
                                {
                                    if (strRow[3].Substring(strRow[3].Length - 1).Equals("E"))
                                    {
                                        string isCheckSoLienTrongMau = GeneralFunctions.CheckSoLienHDDT(strRow[2], is01GTKT, strRow[0], strRow[3]);
                                        // A CheckSoLienHDDT result of 3 is only a yellow warning
                                        // with E29; it raises the level to 1 unless the level is
                                        // already 2.
                                        if (isCheckSoLienTrongMau.Equals("3"))
                                        {
                                            HTKKFile.SetNodeBackGroundYellow(sView, dataRowIdx_DataStart + c, idxCol_MauSoHD, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29")));
                                            if (iwarningColor != 2)
                                                iwarningColor = 1;
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, dataRowIdx_DataStart + c, idxCol_MauSoHD, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16")), 0);
                                        iwarningColor = 2;
                                    }
                                }
                            }
                            else
                            {
                                if (strRow[3].Length > 0 && !strRow[3].Equals(null) && strRow[3] != null)
                                {
                                    if (strRow[3].Substring(strRow[3].Length - 1).Equals("E"))
                                    {
                                        string isCheckSoLienTrongMau = GeneralFunctions.CheckSoLienHDDT(strRow[2], is01GTKT, strRow[0], strRow[3]);
                                        if (isCheckSoLienTrongMau.Equals("3"))
                                        {
                                            HTKKFile.SetNodeBackGroundYellow(sView, dataRowIdx_DataStart + c, idxCol_MauSoHD, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29")));
                                            if (iwarningColor != 2)
                                                iwarningColor = 1;
                                        }
                                    }
                                }
                            }

                        }

                        if (HTKKFormater.isNullString(strRow[3]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataRowIdx_DataStart + c, idxCol_KyHieuHD, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")), 0);
                            iwarningColor = 2;
                        }
                        else
                        {
                            // A CheckSoHD result of 1 marks E15 and 2 marks E18; anything else
                            // clears the symbol cell.
                            string checkKyHieu = GeneralFunctions.CheckSoHD(strRow[3], is01GTKT);
                            if (checkKyHieu.Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, dataRowIdx_DataStart + c, idxCol_KyHieuHD, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")), 0);
                                iwarningColor = 2;
                            }
                            else if (checkKyHieu.Equals("2"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, dataRowIdx_DataStart + c, idxCol_KyHieuHD, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18")), 0);
                                iwarningColor = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, dataRowIdx_DataStart + c, idxCol_KyHieuHD);
                            }
                        }

                        // Both number marks are cleared first, so each outcome below starts from
                        // an unmarked state.
                        HTKKFile.RemoveValidate(sView, dataRowIdx_DataStart + c, idxCol_TuSo);
                        HTKKFile.RemoveValidate(sView, dataRowIdx_DataStart + c, idxCol_DenSo);
                        // If both numbers are blank, both cells are marked. If only one is blank,
                        // only that cell is marked and the other is cleared.
                        if (HTKKFormater.isNullString(strRow[4]) && HTKKFormater.isNullString(strRow[5]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataRowIdx_DataStart + c, idxCol_TuSo, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")), 0);
                            HTKKFile.SetNodeBackGroundPink(sView, dataRowIdx_DataStart + c, idxCol_DenSo, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")), 0);
                            iwarningColor = 2;
                        }
                        else
                        {
                            if (HTKKFormater.isNullString(strRow[4]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, dataRowIdx_DataStart + c, idxCol_TuSo, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")), 0);
                                HTKKFile.RemoveValidate(sView, dataRowIdx_DataStart + c, idxCol_DenSo);
                                iwarningColor = 2;
                            }
                            else if (HTKKFormater.isNullString(strRow[5]))
                            {
                                HTKKFile.RemoveValidate(sView, dataRowIdx_DataStart + c, idxCol_TuSo);
                                HTKKFile.SetNodeBackGroundPink(sView, dataRowIdx_DataStart + c, idxCol_DenSo, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")), 0);
                                iwarningColor = 2;
                            }
                            else
                            {
                                // Both numbers are read as doubles. E19 is set when from exceeds a
                                // positive to, or when both are 0; for example, 50 to 10 is
                                // marked, while 50 to 0 passes because to is not positive and the
                                // pair is not both 0.
                                double tuSo = ConvertHelpers.ConvertToDouble(strRow[4]);
                                double denSo = ConvertHelpers.ConvertToDouble(strRow[5]);
                                if (tuSo > denSo && denSo > 0 || (tuSo == 0 && denSo == 0))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, dataRowIdx_DataStart + c, idxCol_TuSo, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19")), 0);
                                    HTKKFile.SetNodeBackGroundPink(sView, dataRowIdx_DataStart + c, idxCol_DenSo, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19")), 0);
                                    iwarningColor = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, dataRowIdx_DataStart + c, idxCol_TuSo);
                                    HTKKFile.RemoveValidate(sView, dataRowIdx_DataStart + c, idxCol_DenSo);
                                }

                            }
                        }
                        // A duplicate list with at most one entry is ignored. Otherwise each
                        // entry, read as a zero-based row index, is compared with this row, and a
                        // match marks both number cells with E23, replacing the range result
                        // above.
                        if (rowCheckTrung != null && rowCheckTrung.Length > 1)
                        {
                            for (int f = 0; f < rowCheckTrung.Length; f++)
                            {
                                if (dataRowIdx_DataStart + c == ConvertHelpers.ConvertToInt(rowCheckTrung[f], 0))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, dataRowIdx_DataStart + c, idxCol_TuSo, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                                    HTKKFile.SetNodeBackGroundPink(sView, dataRowIdx_DataStart + c, idxCol_DenSo, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                                    iwarningColor = 2;
                                    break;
                                }
                            }
                        }
                    }
                }
                // The representative, destruction method and preparer header cells must be
                // non-empty after trimming.
                if (String.IsNullOrEmpty(nguoiDaiDien))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellNDD.CellTemplate.RowIndex - 1, cellNDD.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")), 0);
                    iwarningColor = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, cellNDD.CellTemplate.RowIndex - 1, cellNDD.CellTemplate.ColIndex - 1);
                }

                if (String.IsNullOrEmpty(phuongPhapHuy))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellPPH.CellTemplate.RowIndex - 1, cellPPH.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")), 0);
                    iwarningColor = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, cellPPH.CellTemplate.RowIndex - 1, cellPPH.CellTemplate.ColIndex - 1);
                }

                if (String.IsNullOrEmpty(nguoiLapBieu))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellNLB.CellTemplate.RowIndex - 1, cellNLB.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")), 0);
                    iwarningColor = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, cellNLB.CellTemplate.RowIndex - 1, cellNLB.CellTemplate.ColIndex - 1);
                }

                // An empty report date is an error, and a date after now gets E22. The code treats
                // a parsed value of MinValue as unparseable; such a value has no mark set or
                // removed, so any earlier mark stays.
                if (String.IsNullOrEmpty(ngayThongBao))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellThongBao.CellTemplate.RowIndex - 1, cellThongBao.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")), 0);
                    iwarningColor = 2;
                }
                else
                {
                    // Kiểm tra phải là ngày tháng hợp lệ
                    DateTime datalapbaocao;
                    HTKKFormater.IsDateTime(ngayThongBao, "dd/MM/yyyy", out datalapbaocao);
                    if (datalapbaocao != DateTime.MinValue)
                    {
                        if (DateTime.Compare(datalapbaocao, DateTime.Now) > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cellThongBao.CellTemplate.RowIndex - 1, cellThongBao.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22")), 0);
                            iwarningColor = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, cellThongBao.CellTemplate.RowIndex - 1, cellThongBao.CellTemplate.ColIndex - 1);
                        }



                    }
                }


                #region Kiểm tra ngày lập tờ khai

                // Kiểm tra ngày tính thuế
                string ngayLapTK = GeneralFunctions.GetValueCustom(sView, GeneralFunctions.ArrayCellId("O_8")[1] + 1, GeneralFunctions.ArrayCellId("O_8")[0] + 1, "14");
                // The date is read from O8, with its row and column turned back into 1-based
                // numbers for GetValueCustom and format code 14.
                if (String.IsNullOrEmpty(ngayLapTK))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, GeneralFunctions.ArrayCellId("O_8")[1], GeneralFunctions.ArrayCellId("O_8")[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")), 0);
                    iwarningColor = 2;
                }
                else
                {
                    DateTime dataLapToKhai;
                    HTKKFormater.IsDateTime(ngayLapTK, "dd/MM/yyyy", out dataLapToKhai);
                    DateTime datalapbaocao;
                    HTKKFormater.IsDateTime(ngayThongBao, "dd/MM/yyyy", out datalapbaocao);
                    // The checks run in order: a date after now gives E22, one before the fixed
                    // earliest date gives E27, and one after a parseable report date gives E28.
                    // Only a date that passes all three is cleared, and an unparseable date is
                    // left unchanged.
                    if (dataLapToKhai != DateTime.MinValue)
                    {
                        if (DateTime.Compare(dataLapToKhai, DateTime.Now) > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, GeneralFunctions.ArrayCellId("O_8")[1], GeneralFunctions.ArrayCellId("O_8")[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22")), 0);
                            iwarningColor = 2;
                        }
                        else if (DateTime.Compare(dataLapToKhai, DateTime.ParseExact("01/01/2011", "dd/MM/yyyy", CultureInfo.CurrentCulture)) < 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, GeneralFunctions.ArrayCellId("O_8")[1], GeneralFunctions.ArrayCellId("O_8")[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_27")), 0);
                            iwarningColor = 2;
                        }
                        else
                        {
                            if (DateTime.Compare(dataLapToKhai, datalapbaocao) > 0 && datalapbaocao != DateTime.MinValue)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, GeneralFunctions.ArrayCellId("O_8")[1], GeneralFunctions.ArrayCellId("O_8")[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28")), 0);
                                iwarningColor = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, GeneralFunctions.ArrayCellId("O_8")[1], GeneralFunctions.ArrayCellId("O_8")[0]);
                            }
                        }
                    }
                }

                #endregion

                // Tab 0 turns pink for level 2, yellow for level 1 and white for level 0.
                if (iwarningColor == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (iwarningColor == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                // Write log file
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);

                // Throw ex
                throw ex;
            }

        }

        public Dictionary<string, string> GetDMHoaDon(string pathFile)
        {
            try
            {
                // Once any entry is cached, the file is not read again, even when a different
                // pathFile is passed.
                if (dicDMHoaDonTmp.Count > 0)
                    return dicDMHoaDonTmp;
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> combo = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                // A null resolver stops XmlDocument from fetching external DTDs or entities while
                // it loads.
                doc.XmlResolver = null;
                doc.Load(pathFile);
                XmlNodeList nodes = doc.GetElementsByTagName("Item");

                // listHD is reset before parsing, but both dictionaries are replaced only after
                // every Item has parsed, so a failure midway leaves the old dictionaries alongside
                // a new, partial listHD.
                listHD = new List<string>();

                foreach (XmlNode node in nodes)
                {
                    // Each Item needs a Value attribute with at least two ###-separated fields,
                    // and field 1 is the key. A duplicate key makes Dictionary.Add throw; any
                    // failure is logged and the method returns null instead of rethrowing.
                    string varInfo = node.Attributes["Value"].Value;
                    string[] ww = System.Text.RegularExpressions.Regex.Split(varInfo, "###");
                    string key = ww[1];
                    string val = ww[1];
                    combo.Add(key, val);
                    dic.Add(key, ww);
                    listHD.Add(varInfo);
                }
                dicDMHoaDon = dic;
                dicDMHoaDonTmp = combo;
                return combo;
            }
            catch (Exception ex)
            {
                // Write log file
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        public void CellFormatImport(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int sheetIndex, long iRow, long iCol)
        {
            try
            {
                // Import reuses the interactive CellChange_0 rules for the first sheet only; other
                // sheets get no formatting here.
                if (sheetIndex == 0)
                {
                    CellChange_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow, iCol);
                }
            }
            catch (Exception ex)
            {
                // Write log file
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);

                // Throw ex
                throw ex;
            }
        }

        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];

                // Information
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sInfo.Tables[0];
                int dataRowIdx_DataStart = tableInfo.Location.DataLocationTemplateRowStart - 1;

                List<HTKKCMCCellInfo> listCell = sInfo.StaticCells;
                string ngayMat = string.Empty;
                string gioMat = string.Empty;
                string phutMat = string.Empty;
                string chuoiNgay = string.Empty;
                // Takes the first static cell whose path contains thoiGian. Its value must hold
                // yyyy-MM-dd in characters 0-9, the hour in 11-12 and the minute in 14-15, as in a
                // yyyy-MM-ddTHH:mm timestamp; a shorter value throws.
                foreach (HTKKCMCCellInfo item in listCell)
                {
                    if (item.Path.Contains("thoiGian"))
                    {
                        ngayMat = item.Value.Substring(0, 10);
                        gioMat = item.Value.Substring(11, 2);
                        phutMat = item.Value.Substring(14, 2);
                        chuoiNgay = item.Value;
                        break;
                    }
                }

                // If no such cell exists, ngayMat stays empty and ParseExact throws
                // FormatException, which is logged and rethrown.
                DateTime dataLapToKhai = DateTime.ParseExact(ngayMat, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                // The date goes back into O8 as dd/MM/yyyy and the unchanged timestamp into the
                // row below, followed by the hour and minute, which is the reverse of what
                // AutoBindData_0 and CellChange_0 build.
                winFpSpread.Sheets[0].Cells[CellId_NgayMat[1], CellId_NgayMat[0]].Value = dataLapToKhai.ToString("dd/MM/yyyy");
                winFpSpread.Sheets[0].Cells[CellId_NgayMat[1] + 1, CellId_NgayMat[0]].Value = chuoiNgay;
                winFpSpread.Sheets[0].Cells[CellId_GioMat[1], CellId_GioMat[0]].Value = gioMat;
                winFpSpread.Sheets[0].Cells[CellId_PhutMat[1], CellId_PhutMat[0]].Value = phutMat;
                string loaicuaHD = "";
                int idCol_MaLoaiHD = HTKKFile.ColumnLettersToIndex("C");
                int idCol_MauSoHDon = HTKKFile.ColumnLettersToIndex("O");
                // Sets each row's type code in column C from the form number in column O.
                for (int c = 0; c < tableInfo.RowsValues.Count; c++)
                {
                    loaicuaHD = sView.Cells[dataRowIdx_DataStart + c, idCol_MauSoHDon - 1].Text;
                    bool khonghieuloai = true;
                    for (int d = 0; d < listHD.Count; d++)
                    {
                        string stringHD = listHD[d];
                        String[] HD_Arr = System.Text.RegularExpressions.Regex.Split(stringHD, "###");
                        // A catalogue key matches when the form number starts with it. The first
                        // match in listHD order wins, so if one key is a prefix of another, the
                        // earlier entry is chosen.
                        if (loaicuaHD.IndexOf(HD_Arr[1], 0) == 0)
                        {
                            sView.Cells[dataRowIdx_DataStart + c, idCol_MaLoaiHD - 1].Text = HD_Arr[1];
                            khonghieuloai = false;
                            break;
                        }
                    }
                    // A non-empty form number that matches no key gets TT120; an empty one leaves
                    // column C as it is.
                    if (khonghieuloai && !String.IsNullOrEmpty(loaicuaHD))
                    {
                        sView.Cells[dataRowIdx_DataStart + c, idCol_MaLoaiHD - 1].Text = "TT120";
                    }
                }
            }
            catch (Exception ex)
            {
                // Write log file
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);

                // Throw ex
                throw ex;
            }
        }



        #endregion
    }
}
