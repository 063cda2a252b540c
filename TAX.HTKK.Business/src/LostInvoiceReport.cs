/*
 * Backs a one-sheet invoice-loss report on a FarPoint grid. It fills and keeps a loss hour, minute
 * and date on row 8, plus a combined year-month-day 'T' hour:minute:second 'Z' string at row index
 * 9, column K. For each invoice row it completes the type name and template from an XML catalogue
 * and derives the invoice count from the from and to numbers. It checks rows and header fields by
 * colouring cells pink (error) or yellow (warning), using messages read from column E of the last
 * sheet. GetDMHoaDon and GetDMGhiChu must run first, because the edit, change, validate and import
 * handlers all read the dictionaries they fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Business;
using System.Globalization;
using System.Xml;
using System.Text.RegularExpressions;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds per-instance catalogue caches, so each form instance should keep one object for the
    /// loaders and the event handlers. Grid handlers get 1-based row and column numbers from iRow
    /// and iCol, except KeyPress, which compares zero-based idxRow and idxCol.
    /// </summary>
    public class LostInvoiceReport
    {
        /// <summary>
        /// Invoice-type catalogue keyed by the code (field 1 of each '###'-split item), with the
        /// whole split entry as value. Field 0 is the type class read by the format checks, and
        /// field 2 is the display name.
        /// </summary>
        private Dictionary<string, string[]> dicDMHoaDon = new Dictionary<string, string[]>();
        /// <summary>
        /// Code-to-code map returned to callers; a non-zero count also marks the invoice catalogue
        /// as already loaded.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> dicDMHoaDonTmp = new Dictionary<string, string>();

        /// <summary>
        /// Note catalogue keyed by field 1 of each entry; CellEditchange_0 uses it to turn the
        /// column AC text into the column AL text (field 0).
        /// </summary>
        private Dictionary<string, string[]> dicDMGhiChu = new Dictionary<string, string[]>();
        /// <summary>
        /// Reverse note map, field 0 to field 1, which FinishImportXML uses to rebuild column AC
        /// from an imported column AL value.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> dicDMGhiChuTmp = new Dictionary<string, string>();

        /// <summary>
        /// Raw catalogue item strings in file order; FinishImportXML scans them in this order, so
        /// the first code that prefixes a template wins.
        /// </summary>
        private List<string> listHD = new List<string>();

        /// <summary>
        /// XPath-like paths matched exactly against StaticCells.Path in Validate_0 to find the
        /// signer, report date and loss reason cells.
        /// </summary>
        private string pathNguoiKy = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/nguoiDaiDien";
        private string pathNgayLap = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ngayLapBCao";
        private string pathLyDoMat = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/lyDo";

        /// <summary>
        /// Cell ids for the loss date, hour and minute, turned into index pairs by ArrayCellId;
        /// only FinishImportXML uses them, reading element 1 as the row and element 0 as the
        /// column.
        /// </summary>
        private string cellId_NgayMat = "O_8";
        private string cellId_GioMat = "K_8";
        private string cellId_PhutMat = "M_8";

        /// <summary>
        /// Each access parses the id again, so the pair is never cached.
        /// </summary>
        private int[] CellId_NgayMat { get { return GeneralFunctions.ArrayCellId(cellId_NgayMat); } }
        private int[] CellId_GioMat { get { return GeneralFunctions.ArrayCellId(cellId_GioMat); } }
        private int[] CellId_PhutMat { get { return GeneralFunctions.ArrayCellId(cellId_PhutMat); } }

        #region Cac cot Nhom A
        /// <summary>
        /// Zero-based grid column indices: the letter helper's result minus one, which is the same
        /// cell as the local 'ICOL_x - 1' forms used in the handlers.
        /// </summary>
        private int iCol_MaLoaiHD { get { return HTKKFile.ColumnLettersToIndex("C") - 1; } }
        private int iCol_TenLoaiHD { get { return HTKKFile.ColumnLettersToIndex("E") - 1; } }
        private int iCol_MauSoHD { get { return HTKKFile.ColumnLettersToIndex("O") - 1; } }
        private int iCol_KyHieuHD { get { return HTKKFile.ColumnLettersToIndex("S") - 1; } }
        private int iCol_SoLuong { get { return HTKKFile.ColumnLettersToIndex("AA") - 1; } }
        private int iCol_TuSo { get { return HTKKFile.ColumnLettersToIndex("V") - 1; } }
        private int iCol_DenSo { get { return HTKKFile.ColumnLettersToIndex("Y") - 1; } }
        private int iCol_LienHoaDon { get { return HTKKFile.ColumnLettersToIndex("AB") - 1; } }
        #endregion



        /// <summary>
        /// Prefills the loss time only when the hour (K), minute (M) and date (O) cells on sheet
        /// row 8 are all empty, so a form that already holds data keeps it. The combined string is
        /// then rebuilt from the same cells. Any exception is logged and swallowed, so loading
        /// continues.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                int ICOL_GIO = HTKKFile.ColumnLettersToIndex("K");
                int ICOL_PHUT = HTKKFile.ColumnLettersToIndex("M");
                int ICOL_NGAY = HTKKFile.ColumnLettersToIndex("O");

                // One-based sheet row; the grid indexer uses IROW_BEGIN - 1, which is index 7.
                int IROW_BEGIN = 8;

                if (HTKKFormater.isNullString(sView.Cells[IROW_BEGIN - 1, ICOL_GIO - 1].Text) &&
                    HTKKFormater.isNullString(sView.Cells[IROW_BEGIN - 1, ICOL_PHUT - 1].Text) &&
                    HTKKFormater.isNullString(sView.Cells[IROW_BEGIN - 1, ICOL_NGAY - 1].Text))
                {
                    // The current second is kept at row index 9, column S. It has no visible
                    // counterpart on row 8 and feeds only the seconds part of the combined string.
                    sView.Cells[9, HTKKFile.ColumnLettersToIndex("S") - 1].Text = DateTime.Now.Second.ToString();
                    // Hour and minute are written with plain ToString, so single-digit values have
                    // no leading zero at this point; GetStrByLengh is applied only when the
                    // combined string is built.
                    sView.Cells[IROW_BEGIN - 1, ICOL_GIO - 1].Text = DateTime.Now.Hour.ToString();
                    sView.Cells[IROW_BEGIN - 1, ICOL_PHUT - 1].Text = DateTime.Now.Minute.ToString();
                    sView.Cells[IROW_BEGIN - 1, ICOL_NGAY - 1].Text = DateTime.Now.Date.ToString("dd/MM/yyyy");

                    int ICOL_GIO_THEMOI = HTKKFile.ColumnLettersToIndex("K");
                    int ICOL_PHUT_THEMOI = HTKKFile.ColumnLettersToIndex("M");
                    int ICOL_NGAY_THEMOI = HTKKFile.ColumnLettersToIndex("O");
                    int ICOL_GIAY_THEMOI = HTKKFile.ColumnLettersToIndex("S");

                    string strNgayThemoi = sView.Cells[IROW_BEGIN - 1, ICOL_NGAY_THEMOI - 1].Text;
                    string strGioThemoi = sView.Cells[IROW_BEGIN - 1, ICOL_GIO_THEMOI - 1].Text;
                    string strPhutThemoi = sView.Cells[IROW_BEGIN - 1, ICOL_PHUT_THEMOI - 1].Text;
                    string strGiayThemoi = sView.Cells[9, ICOL_GIAY_THEMOI - 1].Text;

                    // A combined value is built only when the date text has a '/' after its first
                    // character and hour and minute are non-empty; otherwise the combined cell is
                    // cleared.
                    if (strNgayThemoi.IndexOf("/") > 0 &&
                        !HTKKFormater.isNullString(strGioThemoi) &&
                        !HTKKFormater.isNullString(strPhutThemoi))
                    {
                        // The date text is dd/MM/yyyy, so parts 2, 1 and 0 give year, month and
                        // day in that order.
                        string[] arrLy = strNgayThemoi.Split('/');
                        sView.Cells[9, ICOL_GIO_THEMOI - 1].Text = arrLy[2] + "-" + arrLy[1] + "-" + arrLy[0] + "T"
                            + GeneralFunctions.GetStrByLengh(strGioThemoi, 2) + ":" + GeneralFunctions.GetStrByLengh(strPhutThemoi, 2)
                            + ":" + GeneralFunctions.GetStrByLengh(strGiayThemoi, 2) + "Z";
                    }
                    else
                        sView.Cells[9, ICOL_GIO_THEMOI - 1].Text = "";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs while a cell is being edited. Column C fills the type name and template number and
        /// sets the template's length limit. Column AC fills column AL from the note catalogue.
        /// Errors are logged and rethrown to the grid caller.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];

                int ICOL_MA_LOAI_HD = HTKKFile.ColumnLettersToIndex("C");
                int ICOL_TEN_LOAI_HD = HTKKFile.ColumnLettersToIndex("E");
                int ICOL_MAU_SO_HD = HTKKFile.ColumnLettersToIndex("O");
                int ICOL_CHI_TIET = HTKKFile.ColumnLettersToIndex("AC");
                int ICOL_GHI_CHU = HTKKFile.ColumnLettersToIndex("AL");
                if (iCol == ICOL_MA_LOAI_HD)
                {
                    // Same cell as the lookup below, but read without Trim, so text with spaces
                    // can still count as non-empty here.
                    string strMaLoaiHD = sheetView.Cells[(int)iRow - 1, iCol_MaLoaiHD].Text;
                    // When the cell holds a code not in the catalogue, including an empty cell,
                    // the row details are left as they are.
                    string[] lstIndex;
                    if (dicDMHoaDon.TryGetValue(sheetView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out lstIndex))
                    {
                        // Only reached when the text counts as empty under isNullString while its
                        // trimmed form is a catalogue key. Then both the template (entry field 1)
                        // and the name (field 2) come from the catalogue.
                        if (HTKKFormater.isNullString(strMaLoaiHD))
                        {
                            sheetView.Cells[(int)iRow - 1, ICOL_MAU_SO_HD - 1].Text = lstIndex[1];
                            sheetView.Cells[(int)iRow - 1, ICOL_TEN_LOAI_HD - 1].Text = lstIndex[2];
                        }
                        else
                        {
                            sheetView.Cells[(int)iRow - 1, ICOL_TEN_LOAI_HD - 1].Text = lstIndex[2];
                            // The "TT120" code leaves the template cell empty for the user to
                            // fill; every other code is copied into the template cell as its
                            // starting text.
                            if (strMaLoaiHD.Equals("TT120"))
                            {
                                sheetView.Cells[(int)iRow - 1, iCol_MauSoHD].ResetValue();
                            }
                            else
                            {
                                sheetView.Cells[(int)iRow - 1, iCol_MauSoHD].Text = strMaLoaiHD;
                            }

                            string strType = "";
                            
                            if (!string.IsNullOrEmpty(strMaLoaiHD))
                                strType = dicDMHoaDon[strMaLoaiHD][0];

                            // Type classes "0" and "4" limit the template text to 13 characters,
                            // and all other classes allow 20. The new text cell type replaces any
                            // earlier one on that cell.
                            if (strType.Equals("0") || strType.Equals("4"))
                            {
                                TextCellType txtCT = new TextCellType() { WordWrap = true, MaxLength = 13 };
                                sheetView.Cells[(int)iRow - 1, iCol_MauSoHD].CellType = txtCT;
                            }
                            else
                            {
                                TextCellType txtCT = new TextCellType() { WordWrap = true, MaxLength = 20 };
                                sheetView.Cells[(int)iRow - 1, iCol_MauSoHD].CellType = txtCT;
                            }
                        }
                    }
                }
                // An unknown or empty note text falls back to two empty fields, which clears
                // column AL rather than leaving the old value there.
                if (iCol == ICOL_CHI_TIET)
                {
                    string[] lstCODE;
                    if (!dicDMGhiChu.TryGetValue(sheetView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out lstCODE))
                        lstCODE = new string[] { "", "" };
                    if (lstCODE.Length >= 2)
                    {
                        sheetView.Cells[(int)iRow - 1, ICOL_GHI_CHU - 1].Text = lstCODE[0];
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        public void LeaveCell_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            long iRow, long iCol, long iNewRow, long iNewCol)
        {
            try
            { }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Filters typed keys only on sheet 0 and only inside the data table rows. Columns V and Y
        /// (from and to numbers) use CompareKeycode mode 1, and column AB uses mode 2; any other
        /// cell gets no key filtering.
        /// </summary>
        public void KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
        {
            try
            {
                if (idxSheet == 0)
                {
                    SheetView sheetView = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];

                    // The template's start row is 1-based, so subtracting one gives the zero-based
                    // first data row. With rows starting at 10 and 5 rows of values, rows 9
                    // through 13 are filtered.
                    int ROW_BEGIN = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    int ROW_FINISH = ROW_BEGIN + tableInfo.RowsValues.Count - 1;

                    if (idxRow >= ROW_BEGIN && idxRow <= ROW_FINISH)
                    {
                        if (idxCol == iCol_TuSo || idxCol == iCol_DenSo)
                        {
                            GeneralFunctions.CompareKeycode(e, 1);
                        }

                        if (idxCol == iCol_LienHoaDon)
                        {
                            GeneralFunctions.CompareKeycode(e, 2);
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
        /// Runs after a cell's value changes, and through CellFormatImport after import. It
        /// normalises time parts, rebuilds the combined loss string, and recomputes the invoice
        /// count. It also uppercases the template number and reformats the symbol. Errors are
        /// logged and rethrown.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];

                // Zero-based range of the data rows; iRow is 1-based, which is why the check
                // further down compares iRow - 1.
                int ROW_BEGIN = tableInfo.Location.DataLocationTemplateRowStart - 1;
                int ROW_FINISH = ROW_BEGIN + tableInfo.RowsValues.Count - 1;

                string text = "";

                int ICOL_MA_LOAI_HD = HTKKFile.ColumnLettersToIndex("C");
                int ICOL_TEN_LOAI_HD = HTKKFile.ColumnLettersToIndex("E");
                int ICOL_MAU_SO_HD = HTKKFile.ColumnLettersToIndex("O");
                int ICOL_KY_HIEU_HD = HTKKFile.ColumnLettersToIndex("S");
                int ICOL_TU_SO = HTKKFile.ColumnLettersToIndex("V");
                int ICOL_DEN_SO = HTKKFile.ColumnLettersToIndex("Y");
                int ICOL_SO_LUONG = HTKKFile.ColumnLettersToIndex("AA");
                int ICOL_LIEN_HOA_DON = HTKKFile.ColumnLettersToIndex("AB");
                int ICOL_CHI_TIET = HTKKFile.ColumnLettersToIndex("AC");

                string strTuSo = sheetView.Cells[(int)iRow, ICOL_TU_SO - 1].Text;
                string strDenSo = sheetView.Cells[(int)iRow, ICOL_DEN_SO - 1].Text;

                int ICol_Gio = HTKKFile.ColumnLettersToIndex("K");
                int ICol_Phut = HTKKFile.ColumnLettersToIndex("M");
                int ICol_Ngay = HTKKFile.ColumnLettersToIndex("O");
                int ICol_Giay = HTKKFile.ColumnLettersToIndex("S");
                int ROW_DAU = 8;
                // This branch tests iRow + 1 against row 8 but then rewrites the cell at row iRow
                // - 1, passing its text through GetStrByLengh with length 2.
                if (iRow + 1 == ROW_DAU && (iCol == ICol_Gio || iCol == ICol_Phut))
                {
                    //Gio, Phut
                    sheetView.Cells[(int)iRow - 1, (int)iCol - 1].Text =
                        GeneralFunctions.GetStrByLengh(sheetView.Cells[(int)iRow - 1, (int)iCol - 1].Text, 2);
                }

                // Rebuilds the hidden combined loss timestamp whenever hour, minute or date on row
                // 8 changes, with the same format and empty-value rule as AutoBindData_0.
                if (iRow == ROW_DAU && (iCol == ICol_Gio || iCol == ICol_Phut || iCol == ICol_Ngay))
                {
                    // Date, hour and minute are read from row index 7 and seconds from row index 9
                    // column S, matching where AutoBindData_0 stored them.
                    string strNgayThemoi = sheetView.Cells[ROW_DAU - 1, ICol_Ngay - 1].Text;
                    string strGioThemoi = sheetView.Cells[ROW_DAU - 1, ICol_Gio - 1].Text;
                    string strPhutThemoi = sheetView.Cells[ROW_DAU - 1, ICol_Phut - 1].Text;
                    string strGiayThemoi = sheetView.Cells[9, ICol_Giay - 1].Text;
                    if (strNgayThemoi.IndexOf("/") > 0 &&
                        !HTKKFormater.isNullString(strGioThemoi) &&
                        !HTKKFormater.isNullString(strPhutThemoi))
                    {
                        string[] arrLy = strNgayThemoi.Split('/');
                        string strCot = strGioThemoi;
                        sheetView.Cells[9, ICol_Gio - 1].Text = arrLy[2] + "-" + arrLy[1] + "-" + arrLy[0] + "T"
                            + GeneralFunctions.GetStrByLengh(strGioThemoi, 2) + ":" + GeneralFunctions.GetStrByLengh(strPhutThemoi, 2)
                            + ":" + GeneralFunctions.GetStrByLengh(strGiayThemoi, 2) + "Z";
                    }
                    else
                        sheetView.Cells[9, ICol_Gio - 1].Text = "";
                }

                // Everything below applies only to edits inside the data table; the header rows
                // above were handled by the two branches before.
                if (iRow - 1 >= ROW_BEGIN && iRow - 1 <= ROW_FINISH)
                {
                    //Cot 6 - 7 - Tu so - den so - auto tinh toan So luong HD su dung
                    if (iCol - 1 == iCol_TuSo || iCol - 1 == iCol_DenSo)
                    {
                        // The edited from or to number is first reformatted by FormatSoHD, and
                        // then both cells are read back. The count is therefore computed from the
                        // formatted values.
                        text = sheetView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        sheetView.Cells[(int)iRow - 1, (int)iCol - 1].Text = GeneralFunctions.FormatSoHD(text);
                        string strTuSoNew = sheetView.Cells[(int)iRow - 1, iCol_TuSo].Text;
                        string strDenSoNew = sheetView.Cells[(int)iRow - 1, iCol_DenSo].Text;
                        // The count is recomputed only when both numbers are present, so clearing
                        // one of them leaves the previous count in column AA.
                        if (!string.IsNullOrEmpty(strTuSoNew) && !string.IsNullOrEmpty(strDenSoNew))
                        {
                            int t = ConvertHelpers.ConvertToInt(strTuSoNew, 0);
                            int d = ConvertHelpers.ConvertToInt(strDenSoNew, 0);
                            // Text that is not a number converts to 0. Both zero gives 0. A from
                            // value of 0 gives to minus from, so 0 to 5 gives 5. Otherwise the
                            // range is inclusive, so 11 to 20 gives 10.
                            if (t == 0 && d == 0)
                            {
                                sheetView.Cells[(int)iRow - 1, iCol_SoLuong].Value = "0";
                            }
                            else if (t == 0 && d != 0)
                            {
                                sheetView.Cells[(int)iRow - 1, iCol_SoLuong].Value = (d - t).ToString();
                            }
                            else
                            {
                                sheetView.Cells[(int)iRow - 1, iCol_SoLuong].Value = (d - t + 1).ToString();
                            }
                        }
                    }

                    if (iCol - 1 == iCol_MauSoHD)
                    {
                        // The type class comes from the catalogue entry for the row's code in
                        // column C; an empty code leaves the class empty, and the text is
                        // uppercased.
                        string strType = sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Text;
                        string strTypeInHDDT = "";
                        if (!string.IsNullOrEmpty(strType))
                            strTypeInHDDT = dicDMHoaDon[strType][0];

                        // Templates of type class "3" keep the case the user typed; all other
                        // classes are uppercased.
                        if (!strTypeInHDDT.Equals("3"))
                        {
                            string strMauSoHD = sheetView.Cells[(int)iRow - 1, iCol_MauSoHD].Text;
                            sheetView.Cells[(int)iRow - 1, iCol_MauSoHD].Text = strMauSoHD.ToUpper();
                        }
                    }

                    if (iCol - 1 == iCol_KyHieuHD)
                    {
                        // The symbol text in column S is replaced by
                        // GeneralFunctions.FormatKyHieu's result each time it changes.
                        string strDanhSachKHHD = sheetView.Cells[(int)iRow - 1, iCol_KyHieuHD].Text;
                        sheetView.Cells[(int)iRow - 1, iCol_KyHieuHD].Text = GeneralFunctions.FormatKyHieu(strDanhSachKHHD);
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
        /// Returns true whenever Validate_0 finishes without throwing. Problems are reported only
        /// through cell colours and the sheet tab colour, never through the return value.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Checks every data row and the header fields on sheet 0. Old marks are cleared before
        /// each check, so cells that pass lose their colour. Errors add 1 to lstRowInvalidate and
        /// warnings add 0, and only errors raise the tab state to 2.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int valid = 0;
                // The starting tab state comes from levelWarning key 0, or 0 when that key is
                // absent; this method can only raise it to 2.
                levelWarning.TryGetValue(0, out valid);

                // Message texts are read from column E of the last sheet at fixed zero-based rows
                // 13 to 28. Changing that sheet's layout changes which text each check shows.
                string strKhoangThoiGian = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[13, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string srtMauSoHoaDon01 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[15, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strPhaiLaChuoiLaMa = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[14, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                string strMaNgay = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strTuSoNhoHonDenSohd = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[18, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCanTruong456 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[19, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCanTruong890 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strChiTiet = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[16, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                string strHopLe = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[22, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strNgayHopLe = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strNgayNhoHonHieuLuc = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[24, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                string strNgayKhongPhaiTuonglai = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                string strLienHoaDonClass = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[28, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                SheetView sView = winFpSpread.Sheets[0];

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                HTKKCMCDataLocation dataLocation = tableInfo.Location;
                // Left 1-based here, so every row access below uses ROW_BEGIN + i - 1.
                int ROW_BEGIN = dataLocation.DataLocationTemplateRowStart;
                List<HTKKCMCRowValue> rowsValues = tableInfo.RowsValues;
                List<int> lstRowInvalidate = new List<int>();
                string[] arrRowsValues = new string[9];
                HTKKCMCRowInfo rowsInfo = tableInfo.RowsInfo;
                // GeneralFunctions.checkTrung returns zero-based row numbers as strings; the
                // duplicate check further down marks a row only when its index appears in this
                // result and the result has more than one entry.
                string[] arrTrung = GeneralFunctions.checkTrung(winFpSpread, ROW_BEGIN - 1, "V", "Y", "B", "E", "O", "S", "", false, 1);
                // rowsValues supplies only the row count; the cell values themselves are read from
                // the grid.
                for (int i = 0; i < rowsValues.Count; i++)
                {
                    int ICOL_MA_LOAI_HD = HTKKFile.ColumnLettersToIndex("C");
                    int ICOL_TEN_LOAI_HD = HTKKFile.ColumnLettersToIndex("E");
                    int ICOL_MAU_SO_HD = HTKKFile.ColumnLettersToIndex("O");
                    int ICOL_KY_HIEU_HD = HTKKFile.ColumnLettersToIndex("S");
                    int ICOL_TU_SO = HTKKFile.ColumnLettersToIndex("V");
                    int ICOL_DEN_SO = HTKKFile.ColumnLettersToIndex("Y");
                    int ICOL_SO_LUONG = HTKKFile.ColumnLettersToIndex("AA");
                    int ICOL_LIEN_HOA_DON = HTKKFile.ColumnLettersToIndex("AB");
                    int ICOL_CHI_TIET = HTKKFile.ColumnLettersToIndex("AC");


                    //So lieu cac o
                    arrRowsValues[0] = ConvertHelpers.ConvertToString(sView.Cells[ROW_BEGIN + i - 1, ICOL_MA_LOAI_HD - 1].Value);
                    arrRowsValues[1] = ConvertHelpers.ConvertToString(sView.Cells[ROW_BEGIN + i - 1, ICOL_TEN_LOAI_HD - 1].Value);
                    arrRowsValues[2] = ConvertHelpers.ConvertToString(sView.Cells[ROW_BEGIN + i - 1, ICOL_MAU_SO_HD - 1].Value);
                    arrRowsValues[3] = ConvertHelpers.ConvertToString(sView.Cells[ROW_BEGIN + i - 1, ICOL_KY_HIEU_HD - 1].Value);
                    arrRowsValues[4] = ConvertHelpers.ConvertToString(sView.Cells[ROW_BEGIN + i - 1, ICOL_TU_SO - 1].Value);
                    arrRowsValues[5] = ConvertHelpers.ConvertToString(sView.Cells[ROW_BEGIN + i - 1, ICOL_DEN_SO - 1].Value);
                    arrRowsValues[6] = ConvertHelpers.ConvertToString(sView.Cells[ROW_BEGIN + i - 1, ICOL_SO_LUONG - 1].Value);
                    arrRowsValues[7] = ConvertHelpers.ConvertToString(sView.Cells[ROW_BEGIN + i - 1, ICOL_LIEN_HOA_DON - 1].Value);
                    arrRowsValues[8] = ConvertHelpers.ConvertToString(sView.Cells[ROW_BEGIN + i - 1, ICOL_CHI_TIET - 1].Value);

                    //Kiem tra dinh dang
                    string strLoaiHoaDonInHDDT = "";

                    // Rows that HaveToValidateRow rejects are not checked; instead all nine column
                    // marks are cleared so no old error stays on them.
                    bool isValidBlank = GeneralFunctions.HaveToValidateRow(rowsInfo, arrRowsValues);
                    if (!isValidBlank)
                    {
                        HTKKFile.RemoveValidate(sView, ROW_BEGIN + i - 1, ICOL_MA_LOAI_HD - 1);
                        HTKKFile.RemoveValidate(sView, ROW_BEGIN + i - 1, ICOL_TEN_LOAI_HD - 1);
                        HTKKFile.RemoveValidate(sView, ROW_BEGIN + i - 1, ICOL_MAU_SO_HD - 1);
                        HTKKFile.RemoveValidate(sView, ROW_BEGIN + i - 1, ICOL_KY_HIEU_HD - 1);

                        HTKKFile.RemoveValidate(sView, ROW_BEGIN + i - 1, ICOL_TU_SO - 1);
                        HTKKFile.RemoveValidate(sView, ROW_BEGIN + i - 1, ICOL_DEN_SO - 1);
                        HTKKFile.RemoveValidate(sView, ROW_BEGIN + i - 1, ICOL_SO_LUONG - 1);
                        HTKKFile.RemoveValidate(sView, ROW_BEGIN + i - 1, ICOL_LIEN_HOA_DON - 1);
                        HTKKFile.RemoveValidate(sView, ROW_BEGIN + i - 1, ICOL_CHI_TIET - 1);
                        continue;
                    }


                    // The count column AA is not cleared here, and nothing in this method marks
                    // it.
                    HTKKFile.RemoveValidate(sView, ROW_BEGIN + i - 1, ICOL_MA_LOAI_HD - 1);
                    HTKKFile.RemoveValidate(sView, ROW_BEGIN + i - 1, ICOL_TEN_LOAI_HD - 1);
                    HTKKFile.RemoveValidate(sView, ROW_BEGIN + i - 1, ICOL_MAU_SO_HD - 1);
                    HTKKFile.RemoveValidate(sView, ROW_BEGIN + i - 1, ICOL_KY_HIEU_HD - 1);

                    HTKKFile.RemoveValidate(sView, ROW_BEGIN + i - 1, ICOL_TU_SO - 1);
                    HTKKFile.RemoveValidate(sView, ROW_BEGIN + i - 1, ICOL_DEN_SO - 1);
                    HTKKFile.RemoveValidate(sView, ROW_BEGIN + i - 1, ICOL_LIEN_HOA_DON - 1);
                    HTKKFile.RemoveValidate(sView, ROW_BEGIN + i - 1, ICOL_CHI_TIET - 1);

                    string strMaSoHD = ""; //Kiem tra Ma so HDSD - chuan hoa theo 0 [2 so cuoi nguyen khoi], 1 coi gia han, 2 het han
                    // A code missing from the invoice catalogue throws KeyNotFoundException here,
                    // which is logged and rethrown. The code is also stored in the static
                    // GeneralFunctions.strMauSoHD_01GTKT, shared with later checks.
                    if (!HTKKFormater.isNullString(arrRowsValues[0]))
                    {
                        strLoaiHoaDonInHDDT = dicDMHoaDon[arrRowsValues[0]][0];
                        GeneralFunctions.strMauSoHD_01GTKT = arrRowsValues[0];
                    }
                    int intYearTK = 0;
                    // For type class "0", the one character right after the code in the template
                    // is read as a number. For example, code "AB" with template "AB3/001" gives 3,
                    // and a non-digit gives 0.
                    if (arrRowsValues[2].Length > arrRowsValues[0].Length + 1 && strLoaiHoaDonInHDDT.Equals("0"))
                    {
                        intYearTK = ConvertHelpers.ConvertToInt(arrRowsValues[2].Substring(arrRowsValues[0].Length, 1), 0);
                    }

                    #region //Kiem tra Lien hoa don duoi dang 2;3;4;5;6;7;8 hoac 2; 4; 6
                    if (!string.IsNullOrEmpty(arrRowsValues[7]))
                    {
                        string[] arrLHD = arrRowsValues[7].Split(';');
                        if (arrLHD != null)
                        {
                            for (int j = 0; j < arrLHD.Length; j++)
                            {
                                // Each ';'-separated copy number must be non-empty and from 0 to
                                // 9. "2;3" passes, while "2;;3" or a trailing ';' fails with
                                // message 0387.
                                if (arrLHD[j].Equals("") || (ConvertHelpers.ConvertToInt(arrLHD[j], 0) > 9) || ConvertHelpers.ConvertToInt(arrLHD[j], 0) < 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, ROW_BEGIN + i - 1, ICOL_LIEN_HOA_DON - 1, HTKKFile.GetMessage("0387"));
                                    lstRowInvalidate.Add(1);
                                }
                                else
                                {
                                    // For type class "0", a copy number above the digit taken from
                                    // the template is also an error. With digit 3, "2;4" flags the
                                    // cell.
                                    if (ConvertHelpers.ConvertToInt(arrLHD[j], 0) > intYearTK && strLoaiHoaDonInHDDT.Equals("0"))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, ROW_BEGIN + i - 1, ICOL_LIEN_HOA_DON - 1, strLienHoaDonClass);
                                        lstRowInvalidate.Add(1);
                                    }
                                }
                            }
                        }
                    }
                    #endregion


                    // Code, name, template and symbol use the column E row-19 message when empty;
                    // the note column AC uses the row-23 message.
                    if (string.IsNullOrEmpty(arrRowsValues[0])) //Ma loai hoa don
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ROW_BEGIN + i - 1, ICOL_MA_LOAI_HD - 1, strCanTruong456);
                        lstRowInvalidate.Add(1);
                    }
                    if (string.IsNullOrEmpty(arrRowsValues[8])) //Ghi chu
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ROW_BEGIN + i - 1, ICOL_CHI_TIET - 1, strCanTruong890);
                        lstRowInvalidate.Add(1);
                    }
                    if (string.IsNullOrEmpty(arrRowsValues[1])) //Ten loai hoa don
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ROW_BEGIN + i - 1, ICOL_TEN_LOAI_HD - 1, strCanTruong456);
                        lstRowInvalidate.Add(1);
                    }
                    if (string.IsNullOrEmpty(arrRowsValues[2])) //Mau so hoa don
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ROW_BEGIN + i - 1, ICOL_MAU_SO_HD - 1, strCanTruong456);
                        lstRowInvalidate.Add(1);
                    }
                    else
                    {
                        // CheckMauSoHD result "1" is an error. Result "2" adds a symbol check, and
                        // any other result is treated as passing the template format.
                        strMaSoHD = GeneralFunctions.CheckMauSoHD(arrRowsValues[2], strLoaiHoaDonInHDDT, arrRowsValues[0]);
                        if (strMaSoHD.Equals("1"))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, ROW_BEGIN + i - 1, ICOL_MAU_SO_HD - 1, strKhoangThoiGian);
                            lstRowInvalidate.Add(1);
                        }
                        else if (strMaSoHD.Equals("2"))
                        {
                            // For result "2", a symbol ending in "E" gets only the yellow warning
                            // (when CheckSoLienHDDT returns "3"). A symbol ending in anything else
                            // is an error shown with the row-15 message.
                            if (arrRowsValues[3].Length > 0)
                            {
                                if (arrRowsValues[3].Substring(arrRowsValues[3].Length - 1).Equals("E"))
                                {
                                    if (GeneralFunctions.CheckSoLienHDDT(arrRowsValues[2], strLoaiHoaDonInHDDT, arrRowsValues[0], arrRowsValues[3]).Equals("3"))
                                    {
                                        HTKKFile.SetNodeBackGroundYellow(sView, ROW_BEGIN + i - 1, ICOL_MAU_SO_HD - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_27")));
                                        lstRowInvalidate.Add(0);
                                    }
                                }
                                else
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, ROW_BEGIN + i - 1, ICOL_MAU_SO_HD - 1, srtMauSoHoaDon01);
                                    lstRowInvalidate.Add(1);
                                }
                            }
                        }
                        else
                        {
                            // Same "E"-symbol warning as above, but symbols not ending in "E" are
                            // accepted here.
                            if (arrRowsValues[3].Length > 0)
                            {
                                if (arrRowsValues[3].Substring(arrRowsValues[3].Length - 1).Equals("E"))
                                {
                                    if (GeneralFunctions.CheckSoLienHDDT(arrRowsValues[2], strLoaiHoaDonInHDDT, arrRowsValues[0], arrRowsValues[3]).Equals("3"))
                                    {
                                        HTKKFile.SetNodeBackGroundYellow(sView, ROW_BEGIN + i - 1, ICOL_MAU_SO_HD - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_27")));
                                        lstRowInvalidate.Add(0);
                                    }
                                }
                            }
                        }
                    }
                    if (string.IsNullOrEmpty(arrRowsValues[3])) //Ky hieu hoa don
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ROW_BEGIN + i - 1, ICOL_KY_HIEU_HD - 1, strCanTruong456);
                        lstRowInvalidate.Add(1);
                    }
                    else
                    {
                        //Kiem tra so ky tu 1 ky hieu
                        strMaSoHD = GeneralFunctions.CheckSoHD(arrRowsValues[3], strLoaiHoaDonInHDDT);
                        // CheckSoHD result "1" shows the row-14 message and "2" shows the row-17
                        // message; any other result leaves the symbol cell unmarked.
                        if (strMaSoHD.Equals("1"))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, ROW_BEGIN + i - 1, ICOL_KY_HIEU_HD - 1, strPhaiLaChuoiLaMa);
                            lstRowInvalidate.Add(1);
                        }
                        else if (strMaSoHD.Equals("2"))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, ROW_BEGIN + i - 1, ICOL_KY_HIEU_HD - 1, strMaNgay);
                            lstRowInvalidate.Add(1);
                        }
                    }
                    if (HTKKFormater.isNullString(arrRowsValues[4])) //Tu so -> Xuat Dinh dang
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ROW_BEGIN + i - 1, ICOL_TU_SO - 1, strCanTruong456);
                        lstRowInvalidate.Add(1);
                    }
                    if (HTKKFormater.isNullString(arrRowsValues[5])) //Den so -> Xuat Dinh dang
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ROW_BEGIN + i - 1, ICOL_DEN_SO - 1, strCanTruong456);
                        lstRowInvalidate.Add(1);
                    }

                    // The order check runs only when the to number is positive. For example, 20 to
                    // 11 marks both cells, while 5 to 0 is not flagged here.
                    if (!HTKKFormater.isNullString(arrRowsValues[4]) && !HTKKFormater.isNullString(arrRowsValues[5]))
                    {
                        if (ConvertHelpers.ConvertToInt(arrRowsValues[5], 0) > 0 && ConvertHelpers.ConvertToInt(arrRowsValues[4], 0) > ConvertHelpers.ConvertToInt(arrRowsValues[5], 0))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, ROW_BEGIN + i - 1, ICOL_TU_SO - 1, strTuSoNhoHonDenSohd);
                            HTKKFile.SetNodeBackGroundPink(sView, ROW_BEGIN + i - 1, ICOL_DEN_SO - 1, strTuSoNhoHonDenSohd);
                            lstRowInvalidate.Add(1);
                        }
                        else
                        {
                            // The duplicate check runs only when the from and to numbers are in
                            // order; both number cells get the row-16 message.
                            if (arrTrung != null && arrTrung.Length > 1)
                            {
                                 for (int ix = 0; ix < arrTrung.Length; ix++)
                                    {
                                        if (ROW_BEGIN + i - 1 == ConvertHelpers.ConvertToInt(arrTrung[ix], 0))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, ROW_BEGIN + i - 1, ICOL_TU_SO - 1, strChiTiet);
                                            HTKKFile.SetNodeBackGroundPink(sView, ROW_BEGIN + i - 1, ICOL_DEN_SO - 1, strChiTiet);
                                            lstRowInvalidate.Add(1);
                                            break;
                                        }
                                    }
                                
                            }
                        }
                    }
                }

                #region Thong tin chung - Validate

                bool bChecked = false;
                bool bCheckedDate = false;
                // The loss date at row index 7, column O, is parsed with a success flag. The
                // effective date at row index 11, column V, is parsed with the fixed dd/MM/yyyy
                // format.
                DateTime ngaythongbao = HTKKFormater.ConvertToDateTime(sView.Cells[7, HTKKFile.ColumnLettersToIndex("O") - 1].Text, out bChecked);
                DateTime ngayHieuLuc = ConvertHelpers.ConvertToDateTime(sView.Cells[11, HTKKFile.ColumnLettersToIndex("V") - 1].Text, "dd/MM/yyyy");
                // The formula of the last sheet's cell C22 is passed through GetCellValild and
                // split on '#'. Part 1 is a 1-based row and part 2 is a column letter, and they
                // name the cell that receives the report-date range errors.
                string maso = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21, HTKKFile.ColumnLettersToIndex("C") - 1].Formula;
                string[] vitri = GeneralFunctions.GetCellValild(maso).Split('#');

                string todate = sView.Cells[7, HTKKFile.ColumnLettersToIndex("O") - 1].Text;

                    var cells = sheetInfo.StaticCells;
                    // Located by exact path match in StaticCells; the template's row and column
                    // indices are 1-based.
                    var cell = cells.Find(c => c.Path.Equals(pathNgayLap));
                    string ngaylap = sView.Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Text.Trim();
                    DateTime dt = HTKKFormater.ConvertToDateTime(ngaylap, out bCheckedDate);

                    // Empty and unparseable report dates mark the report date cell itself. The
                    // range errors and their clearing apply to the cell named by the formula
                    // above.
                    if (string.IsNullOrEmpty(ngaylap))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1, strCanTruong456);
                        valid = 2;
                    }
                    else
                    {
                        if (!bCheckedDate)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1, HTKKFile.GetMessage("0071"));
                            valid = 2;
                        }
                        else
                        {
                            // The report date may not be earlier than the effective date (row-25
                            // message) nor later than today (row-21 message).
                            if ((dt - ngayHieuLuc).TotalDays < 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, ConvertHelpers.ConvertToInt(vitri[1], 0) - 1, HTKKFile.ColumnLettersToIndex(vitri[2]) - 1, strNgayHopLe);
                                valid = 2;
                            }
                            else
                            {
                                if ((dt - DateTime.Now.Date).TotalDays > 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, ConvertHelpers.ConvertToInt(vitri[1], 0) - 1, HTKKFile.ColumnLettersToIndex(vitri[2]) - 1, strNgayKhongPhaiTuonglai);
                                    valid = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, ConvertHelpers.ConvertToInt(vitri[1], 0) - 1, HTKKFile.ColumnLettersToIndex(vitri[2]) - 1);
                                }
                            }
                        }
                    }

                    // The loss date is required and must parse (message 0071).
                    if (string.IsNullOrEmpty(todate))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, 7, HTKKFile.ColumnLettersToIndex("O") - 1, strCanTruong456);
                        valid = 2;
                    }
                    else
                    {
                        if (!bChecked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, 7, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage("0071"));
                            valid = 2;
                        }
                        else
                        {
                            // A loss date after the report date is an error, checked only when the
                            // report date parsed. Otherwise a loss date before the effective date
                            // is an error.
                            if ((ngaythongbao - dt).TotalDays > 0 && bCheckedDate)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, 7, HTKKFile.ColumnLettersToIndex("O") - 1, strHopLe);
                                valid = 2;
                            }
                            else if ((ngaythongbao - ngayHieuLuc).TotalDays < 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, 7, HTKKFile.ColumnLettersToIndex("O") - 1, strNgayNhoHonHieuLuc);
                                valid = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, 7, HTKKFile.ColumnLettersToIndex("O") - 1);
                            }
                        }
                    }

                    // The loss reason and the signer are both required and share the message from
                    // the E_20 cell; a filled value clears its mark.
                    var other = sheetInfo.StaticCells;
                    var lido = other.Find(c => c.Path.Equals(pathLyDoMat));
                    string strLydo = sView.Cells[lido.CellTemplate.RowIndex - 1, lido.CellTemplate.ColIndex - 1].Text.Trim();
                    if (string.IsNullOrEmpty(strLydo))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, lido.CellTemplate.RowIndex - 1, lido.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));
                        valid = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, lido.CellTemplate.RowIndex - 1, lido.CellTemplate.ColIndex - 1);
                    }



                    //Kiem tra phan nguoi ky
                    var cellNK = sheetInfo.StaticCells;
                    var nguoiKy = cellNK.Find(c => c.Path.Equals(pathNguoiKy));
                    string strNguoiKy = sView.Cells[nguoiKy.CellTemplate.RowIndex - 1, nguoiKy.CellTemplate.ColIndex - 1].Text.Trim();
                    if (string.IsNullOrEmpty(strNguoiKy))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, nguoiKy.CellTemplate.RowIndex - 1, nguoiKy.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));
                        valid = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, nguoiKy.CellTemplate.RowIndex - 1, nguoiKy.CellTemplate.ColIndex - 1);
                    }


                #endregion


                #region Set hien thi Tab
                // A single error entry is enough to set state 2; warning entries (0) leave the
                // state as it was.
                for (int j = 0; j < lstRowInvalidate.Count; j++)
                    if (lstRowInvalidate[j] == 1)
                    {
                        valid = 2;
                        break;
                    }
                // The tab colour is the only overall result of validation that callers can see.
                GeneralFunctions.SetTabStripColor(sView, 0, valid);

                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Loads the invoice-type catalogue from the given XML file once per instance. Each Item's
        /// Value attribute is split on "###" and keyed by field 1. Any failure, including a
        /// duplicate code, a missing attribute or fewer than two fields, is logged and returns
        /// null.
        /// </summary>
        public Dictionary<string, string> GetDMHoaDon(string pathFile)
        {
            try
            {
                // After one successful load, later calls return the cached map even if pathFile
                // differs.
                if (dicDMHoaDonTmp.Count > 0) return dicDMHoaDonTmp;
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                XmlDocument xmlDocument = new XmlDocument();
                // A null XmlResolver stops the loader from fetching external DTDs or entities
                // referenced by the file.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(pathFile);

                XmlNodeList plNodeList = xmlDocument.GetElementsByTagName("Item");

                // listHD is reset before parsing, so a load that fails halfway leaves it partly
                // filled while the two dictionaries keep their old contents.
                listHD = new List<string>();
                //For each node 
                foreach (XmlNode plNode in plNodeList)
                {
                    string items = plNode.Attributes["Value"].Value;
                    string[] arr = Regex.Split(items, "###");

                    string key = arr[1];
                    string cmp = arr[1];
                    dicTmp.Add(key, cmp);
                    dic.Add(key, arr);

                    listHD.Add(items);

                }
                // The dictionaries are swapped in only after every item parsed, so the cache is
                // never half built.
                dicDMHoaDon = dic;
                dicDMHoaDonTmp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Loads the note catalogue from Catalogue_ghi_chu.xml in the given folder, once per
        /// instance. It builds the field 0 to field 1 map it returns and the field 1 to full entry
        /// map used by CellEditchange_0. Failures are logged and give null.
        /// </summary>
        public Dictionary<string, string> GetDMGhiChu(string pathFile)
        {
            try
            {

                if (dicDMGhiChuTmp.Count > 0) return dicDMGhiChuTmp;
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();

                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                // pathFile is a folder here, unlike GetDMHoaDon, which takes the full file path.
                pathFile += "\\Catalogue_ghi_chu.xml";
                xmlDocument.Load(pathFile);

                XmlNodeList plNodeList = xmlDocument.GetElementsByTagName("Item");
                //For each node 
                foreach (XmlNode plNode in plNodeList)
                {
                    string items = plNode.Attributes["Value"].Value;
                    string[] arr = Regex.Split(items, "###");

                    string key = arr[0];
                    string cmp = arr[1];
                    dicTmp.Add(key, cmp);
                    // Keyed by field 1 while the returned map is keyed by field 0. A repeat in
                    // either field makes Add throw and the whole load return null.
                    dic.Add(cmp, arr);
                }
                dicDMGhiChu = dic;
                dicDMGhiChuTmp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Applies the sheet-0 change rules to one imported cell, so imported values get the same
        /// formatting and derived count as typed ones. Cells on other sheets are not processed.
        /// </summary>
        public void CellFormatImport(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int sheetIndex, long iRow, long iCol)
        {
            try
            {
                if (sheetIndex == 0)
                {
                    CellChange_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow, iCol);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        /// <summary>
        /// Removes the DLyThue element from under TTinTKhaiThue in the exported header. If that
        /// element is missing, the ParentNode access throws, and the exception is only logged, so
        /// the export continues.
        /// </summary>
        public void ExportHeaderXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                XmlNode nodeThongTinTK = xmlNode.SelectSingleNode("HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue").ParentNode;
                XmlNode nodeRemover = nodeThongTinTK.SelectSingleNode("DLyThue");
                if (nodeRemover != null)
                    nodeThongTinTK.RemoveChild(nodeRemover);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Completes an XML import on sheet 0. It splits the imported loss timestamp back into the
        /// date, hour and minute cells. For each row it infers the type code in column C from the
        /// template number and rebuilds column AC from column AL. It needs both catalogue loaders
        /// to have run, and errors are logged and rethrown.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                // Zero-based first data row, so rows are addressed as ROW_BEGIN + i without any
                // further offset.
                int ROW_BEGIN = tableInfo.Location.DataLocationTemplateRowStart - 1;

                ///Chuyen doi ngay thanh dinh dang dd/mm/yyyy
                var cells = sheetInfo.StaticCells;
                string strNgayMax = string.Empty;
                string strGioMax = string.Empty;
                string strPhutMax = string.Empty;
                string strGiayMax = string.Empty;
                foreach (var cell in cells)
                {
                    // Only the first static cell whose path contains this name is used. Its value
                    // must be at least yyyy-MM-ddTHH:mm long, or Substring throws.
                    if (cell.Path.Contains("ngayMatChayHongHD"))
                    {
                        strNgayMax = cell.Value.Substring(0, 10);
                        strGioMax = cell.Value.Substring(11, 2);
                        strPhutMax = cell.Value.Substring(14, 2);
                        strGiayMax = cell.Value; 
                        break;
                    }
                }

                // If no matching cell was found, the date text stays empty and ParseExact throws,
                // so the import reports failure.
                DateTime dtImport = DateTime.ParseExact(strNgayMax, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                winFpSpread.Sheets[0].Cells[CellId_NgayMat[1], CellId_NgayMat[0]].Value = dtImport.ToString("dd/MM/yyyy");
                winFpSpread.Sheets[0].Cells[CellId_GioMat[1], CellId_GioMat[0]].Value = strGioMax;
                // The full imported value, not only its seconds, goes two rows below the hour
                // cell.
                winFpSpread.Sheets[0].Cells[CellId_GioMat[1] + 2, CellId_GioMat[0]].Value = strGiayMax;
                winFpSpread.Sheets[0].Cells[CellId_PhutMat[1], CellId_PhutMat[0]].Value = strPhutMax;

                string strKyHieuHoaDon = "";
                string strGhiChu = string.Empty;
                int ICol_MaLoaiHD = HTKKFile.ColumnLettersToIndex("C");
                int ICol_MauSoHoaDon = HTKKFile.ColumnLettersToIndex("O");
                int ICol_GhiChu = HTKKFile.ColumnLettersToIndex("AC");
                int ICol_InKem = HTKKFile.ColumnLettersToIndex("AL");
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    strKyHieuHoaDon = winFpSpread.Sheets[0].Cells[ROW_BEGIN + i, ICol_MauSoHoaDon - 1].Text;
                    // Column C is cleared first so that rows whose template is empty end with no
                    // code.
                    winFpSpread.Sheets[0].Cells[ROW_BEGIN + i, ICol_MaLoaiHD - 1].ResetText();

                    bool bImportDefaut = true;
                    for (int j = 0; j < listHD.Count; j++)
                    {
                        string items = listHD[j];
                        string[] arr = Regex.Split(items, "###");

                        // The first catalogue code, in file order, that is a prefix of the
                        // template wins. For example, with code "AB" listed first, template
                        // "AB1/001" gives "AB".
                        if (strKyHieuHoaDon.IndexOf(arr[1], 0) == 0)
                        {
                            winFpSpread.Sheets[0].Cells[ROW_BEGIN + i, ICol_MaLoaiHD - 1].Text = arr[1];
                            bImportDefaut = false;
                            break;
                        }
                    }
                    // A non-empty template that matches no catalogue code is given "TT120", the
                    // code CellEditchange_0 treats as having no preset template.
                    if (bImportDefaut && !string.IsNullOrEmpty(strKyHieuHoaDon))
                    {
                        winFpSpread.Sheets[0].Cells[ROW_BEGIN + i, ICol_MaLoaiHD - 1].Text = "TT120";
                    }

                    // This reverses the AC-to-AL lookup done in CellEditchange_0; an AL value that
                    // is not in the note catalogue leaves AC unchanged.
                    strGhiChu = winFpSpread.Sheets[0].Cells[ROW_BEGIN + i, ICol_InKem - 1].Text;
                    if (!string.IsNullOrEmpty(strGhiChu) && dicDMGhiChuTmp.ContainsKey(strGhiChu))
                    {
                        winFpSpread.Sheets[0].Cells[ROW_BEGIN + i, ICol_GhiChu - 1].Text = dicDMGhiChuTmp[strGhiChu];
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }



    }
}
