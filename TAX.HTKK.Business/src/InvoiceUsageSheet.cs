using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// The only instance state is the catalogue loaded by GetDMHoaDon, so cell events must reach
    /// the same instance that loaded it.
    /// </summary>
    public class InvoiceUsageSheet
    {
        /// <summary>
        /// Catalogue key (field 1 of an item's Value) to all of that item's "###"-separated fields.
        /// Field 0 is a category that sets J's length limit and whether J is uppercased, field 1 is
        /// written to J and field 2 to I.
        /// </summary>
        private Dictionary<string, string[]> dicDMHoaDon = new Dictionary<string, string[]>();
        /// <summary>
        /// Key to code, where both come from field 1, so every key equals its value; GetDMHoaDon
        /// treats a non-empty map as already loaded.
        /// </summary>
        private Dictionary<string, string> dicDMHoaDonTmp = new Dictionary<string, string>();
        /// <summary>
        /// Raw Value strings of the loaded items in XML order; FinishImportXML splits them again
        /// and stops at the first whose code is a prefix of column J.
        /// </summary>
        private List<string> listHD = new List<string>();

        /// <summary>
        /// Path of the report-date static cell; AutoBindData_0 and Validate_0 find the cell by
        /// comparing against this exact string.
        /// </summary>
        private string pathNgayThongBao = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ngayLapBCao";
        /// <summary>
        /// Path of the signer static cell, which Validate_0 requires to be non-empty.
        /// </summary>
        private string pathNguoiKy = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/nguoiDaiDien";

        private int idxCol_MaLoaiHD { get { return HTKKFile.ColumnLettersToIndex("H") - 1; } }
        private int idxCol_TenLoaiHD { get { return HTKKFile.ColumnLettersToIndex("I") - 1; } }
        private int idxCol_MauSoHD { get { return HTKKFile.ColumnLettersToIndex("J") - 1; } }
        private int idxCol_KyHieuHD { get { return HTKKFile.ColumnLettersToIndex("K") - 1; } }
        private int idxCol_SoLuong { get { return HTKKFile.ColumnLettersToIndex("Q") - 1; } }
        private int idxCol_TuSo { get { return HTKKFile.ColumnLettersToIndex("L") - 1; } }
        private int idxCol_DenSo { get { return HTKKFile.ColumnLettersToIndex("M") - 1; } }

        /// <summary>
        /// Puts today's date as dd/MM/yyyy in the report-date cell. Any formula on that cell is
        /// removed first, so it holds the plain text. Exceptions are logged and not rethrown.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Find returns null when no static cell has this path; the dereference below then
                // throws and the catch only logs it.
                HTKKCMCCellInfo cell = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo item) {
                    return item.Path.Equals(pathNgayThongBao);
                });

                // Sheets filled from a data file keep the date they were loaded with.
                if (!ToKhaiInfo.SheetInfos[0].IsReadDataFile)
                {
                    sView.Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].ResetFormula();
                    sView.Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Text = DateTime.Now.ToString("dd/MM/yyyy");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];

                // One-based column numbers, compared directly with iCol and reduced by 1 when
                // indexing Cells.
                int colILoaiHD = HTKKFile.ColumnLettersToIndex("H");
                int colILoaiHDView = HTKKFile.ColumnLettersToIndex("I");
                int colIMauSoHD = HTKKFile.ColumnLettersToIndex("J");

                if (iCol == colILoaiHD)
                {
                    string strMaLoaiHD = sView.Cells[(int)iRow - 1, idxCol_MaLoaiHD].Text;
                    // Same cell as strMaLoaiHD, but trimmed. The key lookup uses the trimmed text,
                    // while the checks below use the raw text. A code not in the catalogue,
                    // including an empty cell, leaves the row as it is.
                    string[] arrLoaiHD;
                    if (!dicDMHoaDon.TryGetValue(sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out arrLoaiHD))
                        return;

                    if (HTKKFormater.isNullString(strMaLoaiHD))
                    {
                        sView.Cells[(int)iRow - 1, colIMauSoHD - 1].Text = arrLoaiHD[1];
                        sView.Cells[(int)iRow - 1, colILoaiHDView - 1].Text = arrLoaiHD[2];
                    }
                    else
                    {
                        sView.Cells[(int)iRow - 1, colILoaiHDView - 1].Text = arrLoaiHD[2];
                        // TT120 clears J instead of copying itself there. This matches
                        // FinishImportXML, which turns a non-empty J that has no known code as its
                        // prefix back into TT120.
                        if (strMaLoaiHD.Equals("TT120"))
                            sView.Cells[(int)iRow - 1, idxCol_MauSoHD].ResetValue();
                        else
                            sView.Cells[(int)iRow - 1, idxCol_MauSoHD].Text = strMaLoaiHD;

                        // The category is looked up with the untrimmed text. A code typed with
                        // surrounding spaces therefore passes the trimmed TryGetValue above but
                        // raises KeyNotFoundException here, which the catch logs and rethrows.
                        string strloaicot0 = "";
                        if (!string.IsNullOrEmpty(strMaLoaiHD))
                            strloaicot0 = dicDMHoaDon[strMaLoaiHD][0];
                        // A new TextCellType is built on each call, so J's previous cell type and
                        // limit are replaced, not merged.
                        if (strloaicot0.Equals("0") || strloaicot0.Equals("4"))
                        {
                            TextCellType TxtType = new TextCellType();
                            TxtType.WordWrap = true;
                            TxtType.MaxLength = 13;
                            sView.Cells[(int)iRow - 1, idxCol_MauSoHD].CellType = TxtType;
                        }
                        else
                        {
                            TextCellType TxtType = new TextCellType();
                            TxtType.WordWrap = true;
                            TxtType.MaxLength = 20;
                            sView.Cells[(int)iRow - 1, idxCol_MauSoHD].CellType = TxtType;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs and rethrows to the caller, whereas CellChange_0 only logs.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same rules as CellEditchange_0, applied when focus leaves column H, so a value placed
        /// without typing still fills its dependent cells. Keep both methods in step.
        /// </summary>
        public void LeaveCell_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, long iRow, long iCol, long iNewRow, long iNewCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];

                int colILoaiHD = HTKKFile.ColumnLettersToIndex("H");
                int colILoaiHDView = HTKKFile.ColumnLettersToIndex("I");
                int colIMauSoHD = HTKKFile.ColumnLettersToIndex("J");
                if (iCol == colILoaiHD)
                {
                    string strMaLoaiHD = sView.Cells[(int)iRow - 1, idxCol_MaLoaiHD].Text;
                    string[] arrLoaiHD;
                    // Same trimmed lookup as CellEditchange_0: leaving an H cell with an empty or
                    // unknown code does nothing.
                    if (!dicDMHoaDon.TryGetValue(sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out arrLoaiHD))
                        return;

                    if (HTKKFormater.isNullString(strMaLoaiHD))
                    {
                        sView.Cells[(int)iRow - 1, colIMauSoHD - 1].Text = arrLoaiHD[1];
                        sView.Cells[(int)iRow - 1, colILoaiHDView - 1].Text = arrLoaiHD[2];
                    }
                    else
                    {
                        // When CellEditchange_0 has already handled this edit, these lines write
                        // the same values again.
                        sView.Cells[(int)iRow - 1, colILoaiHDView - 1].Text = arrLoaiHD[2];
                        if (strMaLoaiHD.Equals("TT120"))
                            sView.Cells[(int)iRow - 1, idxCol_MauSoHD].ResetValue();
                        else
                            sView.Cells[(int)iRow - 1, idxCol_MauSoHD].Text = strMaLoaiHD;

                        string strloaicot0 = "";
                        if (!string.IsNullOrEmpty(strMaLoaiHD))
                            strloaicot0 = dicDMHoaDon[strMaLoaiHD][0];
                        if (strloaicot0.Equals("0") || strloaicot0.Equals("4"))
                        {
                            TextCellType TxtType = new TextCellType();
                            TxtType.WordWrap = true;
                            TxtType.MaxLength = 13;
                            sView.Cells[(int)iRow - 1, idxCol_MauSoHD].CellType = TxtType;
                        }
                        else
                        {
                            TextCellType TxtType = new TextCellType();
                            TxtType.WordWrap = true;
                            TxtType.MaxLength = 20;
                            sView.Cells[(int)iRow - 1, idxCol_MauSoHD].CellType = TxtType;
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
        /// On sheet 0, key presses in the start and end number columns (L, M) of the table's data
        /// rows go to GeneralFunctions.CompareKeycode with argument 1. Other cells and sheets are
        /// left alone. Row and column arrive zero-based here, unlike in CellChange_0.
        /// </summary>
        public void KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
        {
            try
            {
                if (idxSheet == 0)
                {
                    FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                    int dRowIndex = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    // Example: a template start row of 10 with 5 row values covers zero-based rows
                    // 9 to 13. With no row values the range is empty and no key is handled.
                    int dRowIndexMax = dRowIndex + tableInfo.RowsValues.Count - 1;

                    if (idxRow >= dRowIndex && idxRow <= dRowIndexMax)
                    {
                        if (idxCol == idxCol_TuSo || idxCol == idxCol_DenSo)
                        {
                            GeneralFunctions.CompareKeycode(e, 1);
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
        /// Normalises the edited cell of a data row on sheet 0. L or M goes through FormatSoHD and
        /// then Q is recomputed, J is uppercased unless the H code's category is "3", and K goes
        /// through FormatKyHieu. Exceptions are logged and not rethrown. This includes the
        /// KeyNotFoundException raised for an H code absent from the catalogue.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                int dRowIndex = tableInfo.Location.DataLocationTemplateRowStart - 1;
                int dRowIndexMax = dRowIndex + tableInfo.RowsValues.Count - 1;
                string cText = "";

                // iRow and iCol are one-based, so the range test and every column test subtract 1.
                if (iRow - 1 >= dRowIndex && iRow - 1 <= dRowIndexMax)
                {
                    if (iCol - 1 == idxCol_TuSo || iCol - 1 == idxCol_DenSo)
                    {
                        cText = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        sView.Cells[(int)iRow - 1, (int)iCol - 1].Text = GeneralFunctions.FormatSoHD(cText);
                        string tuSo = sView.Cells[(int)iRow - 1, idxCol_TuSo].Text;
                        string denSo = sView.Cells[(int)iRow - 1, idxCol_DenSo].Text;
                        // Q is recomputed only once both L and M have text; clearing either one
                        // leaves the old count in Q.
                        if (!string.IsNullOrEmpty(tuSo) && !string.IsNullOrEmpty(denSo))
                        {
                            // ConvertToInt is given 0 as its fallback, so text it cannot read
                            // counts as 0 in the cases below.
                            int tu = ConvertHelpers.ConvertToInt(tuSo, 0);
                            int den = ConvertHelpers.ConvertToInt(denSo, 0);
                            // The count is inclusive: 0000001 to 0000050 gives 50 - 1 + 1 = 50. A
                            // start of 0 uses den - tu instead, so 0 to 50 also gives 50, and both
                            // zero give 0. A start above the end gives a zero or negative count,
                            // for example 10 to 5 gives -4. Validate_0 marks that pair as a range
                            // error because the end is positive.
                            if (tu == 0 && den == 0)
                            {
                                sView.Cells[(int)iRow - 1, idxCol_SoLuong].Value = "0";
                            }
                            else if (tu == 0 && den != 0)
                            {
                                sView.Cells[(int)iRow - 1, idxCol_SoLuong].Value = (den - tu).ToString();
                            }
                            else
                            {
                                sView.Cells[(int)iRow - 1, idxCol_SoLuong].Value = (den - tu + 1).ToString();
                            }
                        }
                    }
                    // An empty H gives category "", so J is uppercased.
                    if (iCol - 1 == idxCol_MauSoHD)
                    {
                        string lhd = sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("H") - 1].Text;
                        string kol0 = "";
                        if (!string.IsNullOrEmpty(lhd))
                            kol0 = dicDMHoaDon[lhd][0];
                        if (!kol0.Equals("3"))
                        {
                            string mali = sView.Cells[(int)iRow - 1, idxCol_MauSoHD].Text;
                            sView.Cells[(int)iRow - 1, idxCol_MauSoHD].Text = mali.ToUpper();
                        }
                    }
                    if (iCol - 1 == idxCol_KyHieuHD)
                    {
                        string kyhieu = sView.Cells[(int)iRow - 1, idxCol_KyHieuHD].Text;
                        sView.Cells[(int)iRow - 1, idxCol_KyHieuHD].Text = GeneralFunctions.FormatKyHieu(kyhieu);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only logged, so the cell keeps whatever text it had when the exception happened.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Always returns true. Problems are reported only through cell colours, messages and the
        /// tab colour that Validate_0 sets.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Validate_0 logs and rethrows its exceptions, so a failure passes through here as an
            // exception, not as false.
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            return true;
        }

        /// <summary>
        /// Re-checks every data row of sheet 0 plus the report-date and signer cells. Each problem
        /// marks the cell pink with a message (level 1, an error) or yellow (level 0, a warning),
        /// and the method then colours the first tab. The starting level comes from
        /// levelWarning[0], or 0 if absent, is only ever raised to 2, and is not written back. The
        /// tab is pink for 2, yellow for 1 and white otherwise. Yellow cells alone therefore never
        /// turn the tab yellow; only an incoming level of 1 with no errors does.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            int maxLevel = 0;
            try
            {
                levelWarning.TryGetValue(0, out maxLevel);
                // Message texts used by the checks are read from column E of the last sheet at
                // fixed zero-based rows between 11 and 22.
                string kytt = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[16, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string kybosung = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string lanphatsinh = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string dmTEXT = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[14, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string dmNgayPhatSinh = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[22, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string dmTaxCodeWrong = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[15, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string dmMANDHD = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[12, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string dm29 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[18, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string dmTaxCodeWrongDVBH = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[11, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];

                HTKKCMCDataLocation dataLocation = tableInfo.Location;

                // dRowIndex is one-based here (no - 1 as in the other handlers), so each row below
                // is read at dRowIndex + i - 1.
                int dRowIndex = dataLocation.DataLocationTemplateRowStart;
                List<HTKKCMCRowValue> dRowTables = tableInfo.RowsValues;

                // check holds one row's twelve cells: 0 H, 1 C, 2 D, 3 E, 4 F, 5 G (its displayed
                // Text), 6 I, 7 J, 8 K, 9 L, 10 M, 11 Q. levelError collects 1 for each error and
                // 0 for each warning.
                string[] check = new string[12];
                List<int> levelError = new List<int>();
                HTKKCMCRowInfo rowInfos = tableInfo.RowsInfo;
                // Computed once for the whole table from columns L, M, B, I, J, K and C. Its
                // entries are compared as zero-based row indexes, and a listed row gets the E_14
                // message on L and M. The array is consulted only when it has more than one entry.
                string[] isCheckTrung = GeneralFunctions.checkTrung(winFpSpread, dRowIndex - 1, "L", "M", "B", "I", "J", "K", "C", true, 1);
                for (int i = 0; i < dRowTables.Count; i++)
                {
                    // In this method I, J and K are read through colIndex_MauSoHD,
                    // colIndex_KyHieuHD and colIndex_SoHD, one column left of the idxCol_ fields
                    // with the same names. check[6] to check[8], and the cells marked for them,
                    // follow these letters.
                    int colIndex_LHD = HTKKFile.ColumnLettersToIndex("H");
                    int colIndex_ChieuBieuTuMSDVBH = HTKKFile.ColumnLettersToIndex("C");
                    int colIndex_MSTDVBH = HTKKFile.ColumnLettersToIndex("D");
                    int colIndex_TenDVBH = HTKKFile.ColumnLettersToIndex("E");
                    int colIndex_NgayPS = HTKKFile.ColumnLettersToIndex("F");
                    int colIndex_SoHDTrung = HTKKFile.ColumnLettersToIndex("G");
                    int colIndex_MauSoHD = HTKKFile.ColumnLettersToIndex("I");
                    int colIndex_KyHieuHD = HTKKFile.ColumnLettersToIndex("J");
                    int colIndex_SoHD = HTKKFile.ColumnLettersToIndex("K");
                    int colIndex_TuSo = HTKKFile.ColumnLettersToIndex("L");
                    int colIndex_DenSo = HTKKFile.ColumnLettersToIndex("M");
                    int colIndex_SoLuong = HTKKFile.ColumnLettersToIndex("Q");

                    check[0] = ConvertHelpers.ConvertToString(sView.Cells[dRowIndex + i - 1, colIndex_LHD - 1].Value);
                    check[1] = ConvertHelpers.ConvertToString(sView.Cells[dRowIndex + i - 1, colIndex_ChieuBieuTuMSDVBH - 1].Value);
                    check[2] = ConvertHelpers.ConvertToString(sView.Cells[dRowIndex + i - 1, colIndex_MSTDVBH - 1].Value);
                    check[3] = ConvertHelpers.ConvertToString(sView.Cells[dRowIndex + i - 1, colIndex_TenDVBH - 1].Value);
                    check[4] = ConvertHelpers.ConvertToString(sView.Cells[dRowIndex + i - 1, colIndex_NgayPS - 1].Value);
                    check[5] = ConvertHelpers.ConvertToString(sView.Cells[dRowIndex + i - 1, colIndex_SoHDTrung - 1].Text);
                    check[6] = ConvertHelpers.ConvertToString(sView.Cells[dRowIndex + i - 1, colIndex_MauSoHD - 1].Value);
                    check[7] = ConvertHelpers.ConvertToString(sView.Cells[dRowIndex + i - 1, colIndex_KyHieuHD - 1].Value);
                    check[8] = ConvertHelpers.ConvertToString(sView.Cells[dRowIndex + i - 1, colIndex_SoHD - 1].Value);
                    check[9] = ConvertHelpers.ConvertToString(sView.Cells[dRowIndex + i - 1, colIndex_TuSo - 1].Value);
                    check[10] = ConvertHelpers.ConvertToString(sView.Cells[dRowIndex + i - 1, colIndex_DenSo - 1].Value);
                    check[11] = ConvertHelpers.ConvertToString(sView.Cells[dRowIndex + i - 1, colIndex_SoLuong - 1].Value);

                    string LHD = "";
                    string srtMauSoHD = "";
                    bool isCheck = false;

                    // A non-empty H code absent from dicDMHoaDon raises KeyNotFoundException here,
                    // which ends the whole validation through the catch.
                    if (!string.IsNullOrEmpty(check[0]))
                        LHD = dicDMHoaDon[check[0]][0];

                    // A row that HaveToValidateRow rejects, judged from the row info and the
                    // twelve values, has every mark cleared, Q included, and gets no further
                    // checks.
                    bool checkRowDefaultAndInfo = GeneralFunctions.HaveToValidateRow(rowInfos, check);
                    if (!checkRowDefaultAndInfo)
                    {
                        HTKKFile.RemoveValidate(sView, dRowIndex + i - 1, colIndex_LHD - 1);
                        HTKKFile.RemoveValidate(sView, dRowIndex + i - 1, colIndex_ChieuBieuTuMSDVBH - 1);
                        HTKKFile.RemoveValidate(sView, dRowIndex + i - 1, colIndex_MSTDVBH - 1);
                        HTKKFile.RemoveValidate(sView, dRowIndex + i - 1, colIndex_TenDVBH - 1);
                        HTKKFile.RemoveValidate(sView, dRowIndex + i - 1, colIndex_NgayPS - 1);
                        HTKKFile.RemoveValidate(sView, dRowIndex + i - 1, colIndex_SoHDTrung - 1);
                        HTKKFile.RemoveValidate(sView, dRowIndex + i - 1, colIndex_MauSoHD - 1);
                        HTKKFile.RemoveValidate(sView, dRowIndex + i - 1, colIndex_KyHieuHD - 1);
                        HTKKFile.RemoveValidate(sView, dRowIndex + i - 1, colIndex_SoHD - 1);
                        HTKKFile.RemoveValidate(sView, dRowIndex + i - 1, colIndex_TuSo - 1);
                        HTKKFile.RemoveValidate(sView, dRowIndex + i - 1, colIndex_DenSo - 1);
                        HTKKFile.RemoveValidate(sView, dRowIndex + i - 1, colIndex_SoLuong - 1);
                    }
                    else
                    {
                        // The old marks are removed before new ones are set. Q is not
                        // cleared in this branch, so any existing mark on it stays until this
                        // branch sets a new one.
                        HTKKFile.RemoveValidate(sView, dRowIndex + i - 1, colIndex_LHD - 1);
                        HTKKFile.RemoveValidate(sView, dRowIndex + i - 1, colIndex_ChieuBieuTuMSDVBH - 1);
                        HTKKFile.RemoveValidate(sView, dRowIndex + i - 1, colIndex_MSTDVBH - 1);
                        HTKKFile.RemoveValidate(sView, dRowIndex + i - 1, colIndex_TenDVBH - 1);
                        HTKKFile.RemoveValidate(sView, dRowIndex + i - 1, colIndex_NgayPS - 1);
                        HTKKFile.RemoveValidate(sView, dRowIndex + i - 1, colIndex_SoHDTrung - 1);
                        HTKKFile.RemoveValidate(sView, dRowIndex + i - 1, colIndex_MauSoHD - 1);
                        HTKKFile.RemoveValidate(sView, dRowIndex + i - 1, colIndex_KyHieuHD - 1);
                        HTKKFile.RemoveValidate(sView, dRowIndex + i - 1, colIndex_SoHD - 1);
                        HTKKFile.RemoveValidate(sView, dRowIndex + i - 1, colIndex_TuSo - 1);
                        HTKKFile.RemoveValidate(sView, dRowIndex + i - 1, colIndex_DenSo - 1);

                        // isCheck holds when any of H, I, J, K, L or M has a value, and only then
                        // are those six cells required. F, G and C are required on every row that
                        // passes HaveToValidateRow, even when isCheck is false.
                        if (!HTKKFormater.isNullString(check[0]) || !HTKKFormater.isNullString(check[6]) || !HTKKFormater.isNullString(check[7]) || !HTKKFormater.isNullString(check[8]) || !HTKKFormater.isNullString(check[9]) || !HTKKFormater.isNullString(check[10]))
                        {
                            isCheck = true;
                        }

                        // Static field of GeneralFunctions, set to this row's H code before the
                        // row's checks run; after the loop it holds the last data row's code.
                        GeneralFunctions.strMauSoHD_01GTKT = check[0];
                        if (HTKKFormater.isNullString(check[0]))
                        {
                            if (isCheck)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, dRowIndex + i - 1, colIndex_LHD - 1, dmMANDHD);
                                levelError.Add(1);
                            }
                        }
                        if (HTKKFormater.isNullString(check[6]))
                        {
                            if (isCheck)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, dRowIndex + i - 1, colIndex_MauSoHD - 1, dmMANDHD);
                                levelError.Add(1);
                            }
                        }

                        if (HTKKFormater.isNullString(check[9]) && isCheck)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dRowIndex + i - 1, colIndex_TuSo - 1, dmMANDHD, 0);
                            levelError.Add(1);
                        }
                        if (HTKKFormater.isNullString(check[10]) && isCheck)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dRowIndex + i - 1, colIndex_DenSo - 1, dmMANDHD, 0);
                            levelError.Add(1);
                        }
                        // When both numbers are present, the start may not exceed a positive end.
                        // Example: L 100 with M 50 marks both pink with dmTaxCodeWrong. L 100 with
                        // M 0 skips the range error because the end is not positive, and the zero
                        // test below marks M. A row that passes goes on to the isCheckTrung
                        // lookup.
                        if (!HTKKFormater.isNullString(check[9]) && !HTKKFormater.isNullString(check[10]))
                        {
                            if (ConvertHelpers.ConvertToInt(check[10], 0) > 0 && ConvertHelpers.ConvertToInt(check[9], 0) > ConvertHelpers.ConvertToInt(check[10], 0))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, dRowIndex + i - 1, colIndex_TuSo - 1, dmTaxCodeWrong, 0);
                                HTKKFile.SetNodeBackGroundPink(sView, dRowIndex + i - 1, colIndex_DenSo - 1, dmTaxCodeWrong, 0);
                                levelError.Add(1);
                            }
                            else
                            {
                                if (isCheckTrung != null && isCheckTrung.Length > 1)
                                {
                                    // Stops at the first match, so a row listed more than once is
                                    // marked once.
                                    for (int j = 0; j < isCheckTrung.Length; j++)
                                    {
                                        if (dRowIndex + i - 1 == ConvertHelpers.ConvertToInt(isCheckTrung[j], 0))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, dRowIndex + i - 1, colIndex_TuSo - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_14")), 0);
                                            HTKKFile.SetNodeBackGroundPink(sView, dRowIndex + i - 1, colIndex_DenSo - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_14")), 0);
                                            levelError.Add(1);
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // A start or end that reads as exactly 0 gets E_24 and sets maxLevel to 2
                        // directly rather than through levelError. Text that ToIntOrDefault cannot
                        // read gives -1 and passes this test.
                        if (ConvertHelpers.ToIntOrDefault(check[9], -1) == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dRowIndex + i - 1, idxCol_TuSo, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")), 0);
                            maxLevel = 2;
                        }
                        if (ConvertHelpers.ToIntOrDefault(check[10], -1) == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dRowIndex + i - 1, idxCol_DenSo, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")), 0);
                            maxLevel = 2;
                        }
                        //Kiem tra va canh bao:
                        if (HTKKFormater.isNullString(check[4]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dRowIndex + i - 1, colIndex_NgayPS - 1, dmMANDHD, 0);
                            levelError.Add(1);
                        }
                        // G is compared by its displayed text, parsed as dd/MM/yyyy, against the
                        // period bounds TuNgay and DenNgay, with both ends included. A date
                        // outside them is a yellow level-0 warning, and a value equal to
                        // DateTime.MinValue is let through.
                        if (HTKKFormater.isNullString(check[5]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dRowIndex + i - 1, colIndex_SoHDTrung - 1, dmMANDHD, 0);
                            levelError.Add(1);
                        }
                        else
                        {
                            DateTime date = ConvertHelpers.ConvertToDateTime(check[5], "dd/MM/yyyy");
                            DateTime tuNgay = ConvertHelpers.ConvertToDateTime(PeriodInfo.TuNgay, "dd/MM/yyyy");
                            DateTime denNgay = ConvertHelpers.ConvertToDateTime(PeriodInfo.DenNgay, "dd/MM/yyyy");
                            if ((date <= denNgay && date >= tuNgay) || date == DateTime.MinValue)
                            {
                                //OK
                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundYellow(sView, dRowIndex + i - 1, colIndex_SoHDTrung - 1, dm29);
                                levelError.Add(0);
                            }
                        }

                        // C is required on every validated row and must pass CheckMaSoThue; an
                        // empty C and a rejected C carry different messages.
                        if (HTKKFormater.isNullString(check[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dRowIndex + i - 1, colIndex_ChieuBieuTuMSDVBH - 1, dmMANDHD, 0);
                            levelError.Add(1);
                        }
                        else
                        {
                            if (!ValidateBase.CheckMaSoThue(check[1]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, dRowIndex + i - 1, colIndex_ChieuBieuTuMSDVBH - 1, dmTaxCodeWrongDVBH, 0);
                                levelError.Add(1);
                            }
                        }

                        if (HTKKFormater.isNullString(check[7]))
                        {
                            if (isCheck)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, dRowIndex + i - 1, colIndex_KyHieuHD - 1, dmMANDHD, 0);
                                levelError.Add(1);
                            }
                        }
                        else
                        {
                            // CheckMauSoHD's result, from J, the H category and the H code, picks
                            // the rule. "1" marks J pink with kytt. "2" requires a non-empty K to
                            // end in "E" and marks J pink with kybosung otherwise. For "2" and for
                            // any result other than "1", a K ending in "E" is passed to
                            // CheckSoLienHDDT, and "3" from it is a yellow warning on J. An empty
                            // K skips all of these.
                            srtMauSoHD = GeneralFunctions.CheckMauSoHD(check[7], LHD, check[0]);
                            if (srtMauSoHD.Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, dRowIndex + i - 1, colIndex_KyHieuHD - 1, kytt, 0);
                                levelError.Add(1);
                            }
                            else if (srtMauSoHD.Equals("2"))
                            {
                                if (check[8].Length > 0)
                                {
                                    if (check[8].Substring(check[8].Length - 1).Equals("E"))
                                    {
                                        if (GeneralFunctions.CheckSoLienHDDT(check[7], LHD, check[0], check[8]).Equals("3"))
                                        {
                                            HTKKFile.SetNodeBackGroundYellow(sView, dRowIndex + i - 1, colIndex_KyHieuHD - 1, lanphatsinh);
                                            levelError.Add(0);
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, dRowIndex + i - 1, colIndex_KyHieuHD - 1, kybosung, 0);
                                        levelError.Add(1);
                                    }
                                }
                            }
                            else
                            {
                                if (check[8].Length > 0)
                                {
                                    if (check[8].Substring(check[8].Length - 1).Equals("E"))
                                    {
                                        if (GeneralFunctions.CheckSoLienHDDT(check[7], LHD, check[0], check[8]).Equals("3"))
                                        {
                                            HTKKFile.SetNodeBackGroundYellow(sView, dRowIndex + i - 1, colIndex_KyHieuHD - 1, lanphatsinh);
                                            levelError.Add(0);
                                        }
                                    }
                                }

                            }
                        }

                        if (HTKKFormater.isNullString(check[8]))
                        {
                            if (isCheck)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, dRowIndex + i - 1, colIndex_SoHD - 1, dmMANDHD, 0);
                                levelError.Add(1);
                            }
                        }
                        else
                        {
                            // CheckSoHD's result for K with the H category: "1" gives dmTEXT and
                            // "2" gives dmNgayPhatSinh, both pink on K; any other result leaves K
                            // unmarked.
                            srtMauSoHD = GeneralFunctions.CheckSoHD(check[8], LHD);
                            if (srtMauSoHD.Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, dRowIndex + i - 1, colIndex_SoHD - 1, dmTEXT, 0);
                                levelError.Add(1);
                            }
                            else if (srtMauSoHD.Equals("2"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, dRowIndex + i - 1, colIndex_SoHD - 1, dmNgayPhatSinh, 0);
                                levelError.Add(1);
                            }
                        }
                    }
                }

                // Same lookup as in AutoBindData_0; a null result ends the method in the catch
                // before the tab is coloured.
                HTKKCMCCellInfo cell = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo item) {
                    return item.Path.Equals(pathNgayThongBao);
                });
                string ngayThongBao = sView.Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Text.Trim();
                if (ngayThongBao != "")
                {
                    // Slashes are removed and the rest must match ddMMyyyy exactly, so day and
                    // month need two digits each. Any other form throws FormatException, which is
                    // logged and rethrown, and the tab colour is then not updated.
                    DateTime ngayThongBaoDate = DateTime.ParseExact(ngayThongBao.Replace("/", ""), "ddMMyyyy", CultureInfo.CurrentCulture);

                    // The parsed date is at midnight, so today's date is never later than
                    // DateTime.Now and passes. Only a future day gets E_20, and a day before the
                    // period start gets E_21.
                    if (ngayThongBaoDate > DateTime.Now)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")), 0);
                        levelError.Add(1);
                    }
                    else if (ngayThongBaoDate < DateTime.ParseExact(PeriodInfo.TuNgay.Replace("/", ""), "ddMMyyyy", CultureInfo.CurrentCulture))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21")), 0);
                        levelError.Add(1);
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1);
                    }
                }
                else
                {
                    // An empty report date is an error with the E_13 message.
                    HTKKFile.SetNodeBackGroundPink(sView, cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), 0);
                    levelError.Add(1);
                }
                HTKKCMCCellInfo cellku = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate (HTKKCMCCellInfo item) {
                    return item.Path.Equals(pathNguoiKy);
                });
                // The signer cell must not be empty after trimming and takes the same E_13 message
                // as the report date.
                string nguoiDaiDien = sView.Cells[cellku.CellTemplate.RowIndex - 1, cellku.CellTemplate.ColIndex - 1].Text.Trim();
                if (string.IsNullOrEmpty(nguoiDaiDien))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellku.CellTemplate.RowIndex - 1, cellku.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), 0);
                    levelError.Add(1);
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, cellku.CellTemplate.RowIndex - 1, cellku.CellTemplate.ColIndex - 1);
                }

                // Any level-1 entry raises maxLevel to 2; level-0 warnings never change it.
                for (int i = 0; i < levelError.Count; i++)
                    if (levelError[i] == 1)
                    {
                        maxLevel = 2;
                        break;
                    }

                if (maxLevel == 2)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (maxLevel == 1)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Logs and rethrows, so marks already set stay on the sheet but the tab keeps its
                // previous colour.
                throw ex;
            }
        }

        /// <summary>
        /// Loads the invoice-type catalogue from the XML at pathFile. Each Item element's Value
        /// attribute is split on "###" and field 1 becomes the key. Returns key to code, where both
        /// strings are equal, and fills dicDMHoaDon and listHD as side effects. Once a non-empty
        /// map is cached, later calls return it at once, whatever file or period they pass.
        /// </summary>
        public Dictionary<string, string> GetDMHoaDon(string pathFile, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // An empty catalogue is not cached, so the file is read again on the next call.
                if (dicDMHoaDonTmp.Count > 0)
                    return dicDMHoaDonTmp;

                Dictionary<string, string[]> diccc = new Dictionary<string, string[]>();
                Dictionary<string, string> dic = new Dictionary<string, string>();

                XmlDocument doc = new XmlDocument();
                doc.Load(pathFile);

                XmlNodeList items = doc.GetElementsByTagName("Item");
                // Replaced before the loop, so a load that fails partway leaves listHD holding
                // only the items read before the failure.
                listHD = new List<string>();
                foreach (XmlNode item in items)
                {
                    // An Item without a Value attribute, a Value with no "###", or a repeated key
                    // at dic.Add throws. The catch then logs and returns null.
                    string value = item.Attributes["Value"].Value;
                    string[] arrValues = Regex.Split(value, "###");
                    string key = arrValues[1];
                    string code = arrValues[1];
                    // Keys containing 06HDXK are dropped for quarterly periods (KieuKy "Q") when
                    // the year is above 2014, or when it is 2014 and Quy is "3". Example: Quy "4"
                    // of 2014 keeps the key, since neither part holds.
                    if ((key.IndexOf("06HDXK") > -1) && ((ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) > 2014) || (PeriodInfo.Quy == "3" && ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) == 2014)) && PeriodInfo.KieuKy == "Q"
                        )
                    {
                        continue;
                    }
                    dic.Add(key, code);
                    diccc.Add(key, arrValues);
                    listHD.Add(value);
                }
                // Assigned only after every item is read, so a failed load leaves both previous
                // maps in place.
                dicDMHoaDon = diccc;
                dicDMHoaDonTmp = dic;
                return dic;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Reruns the CellChange_0 normalisation on imported cells of sheet 0 only.
        /// </summary>
        public void CellFormatImport(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int sheetIndex, long iRow, long iCol)
        {
            try
            {
                if (sheetIndex == 0)
                {
                    // CellChange_0 catches and logs its own exceptions, so an import continues
                    // past a cell it cannot reformat.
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
        /// Only the button at idxRow 4 and idxCol 1, as passed in, opens the Bangke_01BCAC.xls
        /// template; other clicks do nothing.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == (4) && idxCol == (1))
                {
                    ShowBangKe("Bangke_01BCAC.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Copies the named template from the excel folder under HTKKConfig.INTERFACE_TEMPLATES
        /// into the temp folder, overwriting an earlier copy, and opens the copy with
        /// Process.Start, so the template itself is not opened. A failed copy or start is logged
        /// and reported with message 0433 instead of being rethrown. This happens, for example,
        /// when the earlier copy is still open in another program.
        /// </summary>
        private void ShowBangKe(String sFileName)
        {
            try
            {
                // GetTempPath returns a path ending in a directory separator, so plain
                // concatenation forms the file path.
                string sPathDestTemp = System.IO.Path.GetTempPath() + sFileName;
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, sPathDestTemp, true);
                Process.Start(sPathDestTemp);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                frmMessage frmThongBao = new frmMessage("0433", "3", "", "Thông báo");
                frmThongBao.ShowDialog();
            }
        }
        

        /// <summary>
        /// After an XML import, rebuilds column H of each data row from column J and clears start
        /// and end pairs that export filled with zeros. The first listHD entry, in catalogue order,
        /// whose code is a prefix of J wins. Example: with codes AB then ABC, J "ABC1" gets AB. A
        /// non-empty J with no such prefix gets TT120, and an empty J leaves H unchanged. If
        /// GetDMHoaDon has not run, listHD is empty and every non-empty J becomes TT120.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                int dRowIndex = tableInfo.Location.DataLocationTemplateRowStart - 1;
                string checkxml = "";

                int colILoaiHD = HTKKFile.ColumnLettersToIndex("H");
                int colIMauSoHD = HTKKFile.ColumnLettersToIndex("J");
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    checkxml = sView.Cells[dRowIndex + i, colIMauSoHD - 1].Text;
                    bool isNotFound = true;
                    for (int j = 0; j < listHD.Count; j++)
                    {
                        string strHDList = listHD[j];
                        string[] arrLoaiHD = Regex.Split(strHDList, "###");
                        if (checkxml.IndexOf(arrLoaiHD[1], 0) == 0)
                        {
                            sView.Cells[dRowIndex + i, colILoaiHD - 1].Text = arrLoaiHD[1];
                            isNotFound = false;
                            break;
                        }
                    }
                    if (isNotFound && (!string.IsNullOrEmpty(checkxml)))
                    {
                        sView.Cells[dRowIndex + i, colILoaiHD - 1].Text = "TT120";
                    }
                    string TuSo = sView.Cells[dRowIndex + i, idxCol_TuSo].Text;
                    string DenSo = sView.Cells[dRowIndex + i, idxCol_DenSo].Text;
                    // Only a pair where both numbers are exactly 0000000 is cleared, which undoes
                    // setValueTuSoDenSo; a single zero-filled number on its own is kept.
                    if (TuSo.Equals("0000000") && DenSo.Equals("0000000"))
                    {
                        sView.Cells[dRowIndex + i, idxCol_TuSo].Text = "";
                        sView.Cells[dRowIndex + i, idxCol_DenSo].Text = "";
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
        /// Fills empty start and end numbers of every invoice detail node with 0000000 before the
        /// XML is written, and FinishImportXML clears such pairs on the way back in. The paths are
        /// relative to xmlNode.
        /// </summary>
        public void ExportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                setValueTuSoDenSo(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/HoaDon/ChiTietHoaDon/tuSo");
                setValueTuSoDenSo(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/HoaDon/ChiTietHoaDon/denSo");
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Nodes whose text is empty or only whitespace get 0000000, and all other nodes are left
        /// unchanged. A path that matches nothing leaves the XML as it was.
        /// </summary>
        public void setValueTuSoDenSo(XmlNode xmlNode, string path)
        {
            try
            {
                XmlNodeList tuSos = null;
                tuSos = xmlNode.SelectNodes(path);
                if (tuSos != null && tuSos.Count > 0)
                {
                    foreach (XmlNode tuSo in tuSos)
                    {
                        if (tuSo.InnerText.Trim().Equals(""))
                        {
                            tuSo.InnerText = "0000000";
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
    }
}
