/*
 * Binds, formats and validates the first sheet of a FarPoint spread that holds three tables.
 * Tables[0] is the detail table; Tables[1] receives per-currency totals copied from it; Tables[2]
 * is shown and checked only for periods overlapping a fixed date range. The public methods work as
 * event handlers. PreBindData formats from the model's stored values, AutoBindData_0 fills header
 * cells and hides rows, CellChange_0 reacts to edits, Validate_0 colours errors, and
 * FinishImportXML reformats. Most of them end in CapNhatLaiCellType, which picks each number
 * cell's format from the row's currency code and saves the cell types. Every method except
 * isValidDuLieuTK logs exceptions and swallows them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using System.Windows.Forms;
using System.Drawing;

using FarPoint.Win.Spread;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no data state apart from fixed column indices, so one instance can serve repeated
    /// calls for the same sheet layout. Every method reads table positions and row counts from
    /// ToKhaiInfo.SheetInfos[0] at the time of the call.
    /// </summary>
    public class ForeignCurrencyTableBinder
    {
        /// <summary>
        /// Column indices come from HTKKFile.ColumnLettersToIndex. The code subtracts one before
        /// indexing sView.Cells but passes them unchanged to InsertNumberCell, so they are used as
        /// one-based. col2_Tb1 and colTien_Tb2 name the same column (C).
        /// </summary>
        int col2_Tb1 = HTKKFile.ColumnLettersToIndex("C");
        int col3_Tb1 = HTKKFile.ColumnLettersToIndex("J");

        int col4_Tb1 = HTKKFile.ColumnLettersToIndex("L");
        int col5_Tb1 = HTKKFile.ColumnLettersToIndex("M");
        int col6_Tb1 = HTKKFile.ColumnLettersToIndex("P");
        int col7_Tb1 = HTKKFile.ColumnLettersToIndex("S");
        int col8_Tb1 = HTKKFile.ColumnLettersToIndex("V");
        int col9_Tb1 = HTKKFile.ColumnLettersToIndex("AB");
        /// <summary>
        /// Column AH holds the row's currency code, and CapNhatLaiCellType reads it to choose the
        /// number format. Validate_0 uses it as the second half of the currency-pair key, and
        /// colMaTien_Tb2 points at the same column.
        /// </summary>
        int col3Ma_Tb1 = HTKKFile.ColumnLettersToIndex("AH");

        /// <summary>
        /// Source column for CellChange_0, which copies its value into column S (col7_Tb1) when L
        /// or M is edited on a row above Tables[2].
        /// </summary>
        int col7Formula_Tb1 = HTKKFile.ColumnLettersToIndex("AE");

        int colMaTien_Tb2 = HTKKFile.ColumnLettersToIndex("AH");
        int colTien_Tb2 = HTKKFile.ColumnLettersToIndex("C");

        int colMaTm_Tb1 = HTKKFile.ColumnLettersToIndex("I");

        /// <summary>
        /// Passed as the last argument of InsertNumberCell whenever the row's currency code is
        /// neither empty nor "VND". Those two cases get "0" instead.
        /// </summary>
        string DEFAULT_LOAI_TIEN_KHAC = "0,00";

        /// <summary>
        /// Hàm binding data lên từ tờ khai lên trên cell
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // Any exception is logged and swallowed, so a failure part way leaves the remaining
            // rows unformatted.
            try
            {
                var firstSheet = winFpSpread.Sheets[0];
                // Values here come from the model's RowsValues and not from the sheet, unlike
                // CapNhatLaiCellType, which reads the cells the user has typed into.
                var Tb2 = ToKhaiInfo.SheetInfos[0].Tables[0];

                // Passed unchanged as the row to InsertNumberCell together with one-based column
                // indices. CapNhatLaiCellType subtracts one from the same row when it reads
                // sView.Cells.
                int StartRow = Tb2.Location.DataLocationTemplateRowStart;

                // Table chi tiet
                for (int i = 0; i < Tb2.RowsValues.Count; i++)
                {
                    // RowValue positions 4, 6, 7, 8 and 9 map to sheet columns L, P, S, V and AB
                    // in that order. Position 11 is the currency code that picks the format.
                    var col4 = Tb2.RowsValues[i].RowValue[4];
                    var col6 = Tb2.RowsValues[i].RowValue[6];
                    var col7 = Tb2.RowsValues[i].RowValue[7];
                    var col8 = Tb2.RowsValues[i].RowValue[8];
                    var col9 = Tb2.RowsValues[i].RowValue[9];
                    var col11Ma = Tb2.RowsValues[i].RowValue[11];

                    HTKKCMCValidate validate_col4 = Tb2.RowsInfo.Cells[4].Validate;
                    HTKKCMCValidate validate_col6 = Tb2.RowsInfo.Cells[6].Validate;
                    HTKKCMCValidate validate_col7 = Tb2.RowsInfo.Cells[7].Validate;
                    HTKKCMCValidate validate_col8 = Tb2.RowsInfo.Cells[8].Validate;
                    HTKKCMCValidate validate_col9 = Tb2.RowsInfo.Cells[9].Validate;

                    // The same currency test is repeated for each of the five cells. A row with
                    // code "USD" gets DEFAULT_LOAI_TIEN_KHAC in all five, while a row with "" or
                    // "VND" gets "0".
                    GeneralFunctions.InsertNumberCell(firstSheet, StartRow + i, col4_Tb1, col4, validate_col4, (col11Ma == "" || col11Ma == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(firstSheet, StartRow + i, col6_Tb1, col6, validate_col6, (col11Ma == "" || col11Ma == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(firstSheet, StartRow + i, col7_Tb1, col7, validate_col7, (col11Ma == "" || col11Ma == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(firstSheet, StartRow + i, col8_Tb1, col8, validate_col8, (col11Ma == "" || col11Ma == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(firstSheet, StartRow + i, col9_Tb1, col9, validate_col9, (col11Ma == "" || col11Ma == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                }

                // Bảng kê loại tiền khác
                var tb3 = ToKhaiInfo.SheetInfos[0].Tables[1];
                int StartRowtb3 = tb3.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < tb3.RowsValues.Count; i++)
                {
                    // In Tables[1] the amount sits at RowValue[2] and the code at RowValue[3], and
                    // only column AB is formatted.
                    var col9 = tb3.RowsValues[i].RowValue[2];
                    var col11Ma = tb3.RowsValues[i].RowValue[3];

                    HTKKCMCValidate validate_col9 = tb3.RowsInfo.Cells[2].Validate;
                    GeneralFunctions.InsertNumberCell(firstSheet, StartRowtb3 + i, col9_Tb1, col9, validate_col9, (col11Ma == "" || col11Ma == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                }
                // Bảng thanh toán bằng hiện vật
                var tb4 = ToKhaiInfo.SheetInfos[0].Tables[2];
                int StartRowtb4 = tb4.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < tb4.RowsValues.Count; i++)
                {
                    // Tables[2] formats only column L, taking the amount from RowValue[4] and the
                    // currency from RowValue[11], the same positions Tables[0] uses.
                    var col4 = tb4.RowsValues[i].RowValue[4];
                    var col11Ma = tb4.RowsValues[i].RowValue[11];
                    HTKKCMCValidate validate_col4 = tb4.RowsInfo.Cells[4].Validate;
                    GeneralFunctions.InsertNumberCell(firstSheet, StartRowtb4 + i, col4_Tb1, col4, validate_col4, (col11Ma == "" || col11Ma == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        /// <summary>
        /// Hàm sẽ thực hiện khi chuyển sang kỳ kế toán khác
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                _ToKhaiInfo = ToKhaiInfo;
                // Reformats cells from the sheet's current values before the header cells are
                // written, so the new period starts with formats that match each row's currency.
                CapNhatLaiCellType(sView, ToKhaiInfo);

                // ArrayCellId returns the column at [0] and the row at [1], which is why the Cells
                // indexer takes [1] first. The same order holds in every use below.
                int[] cellIdQuyetToan = GeneralFunctions.ArrayCellId("D_36");
                int[] cellIdMaQuyetToan = GeneralFunctions.ArrayCellId("E_36");
                // When MaQuyetToan is empty, D36 and E36 keep whatever they already hold.
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    sView.Cells[cellIdQuyetToan[1], cellIdQuyetToan[0]].Text = PeriodInfo.TenQuyetToan;
                    sView.Cells[cellIdMaQuyetToan[1], cellIdMaQuyetToan[0]].Text = PeriodInfo.MaQuyetToan;
                }

                //Xử lý ngày bắt đầu kế hoạch tài chính
                int[] cellIdNgayNamTaiChinhTu = GeneralFunctions.ArrayCellId("AG_8");
                int[] cellIdNgayNamTaiChinhDen = GeneralFunctions.ArrayCellId("AH_8");
                if (!string.IsNullOrEmpty(HeaderInfo.NgayBatDauNamTaiChinh))
                {
                    // Only the start date is taken from the header. The end date written to AH8 is
                    // derived from it by GetNgayTaiChinhDen.
                    sView.Cells[cellIdNgayNamTaiChinhTu[1], cellIdNgayNamTaiChinhTu[0]].Text = HeaderInfo.NgayBatDauNamTaiChinh;
                    sView.Cells[cellIdNgayNamTaiChinhDen[1], cellIdNgayNamTaiChinhDen[0]].Text = GeneralFunctions.GetNgayTaiChinhDen(HeaderInfo.NgayBatDauNamTaiChinh);
                }

                int Nam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                // Both period bounds are parsed as dd/MM/yyyy. The overlap test below compares
                // them directly with the fixed range limits.
                DateTime tuNgay = ConvertHelpers.ConvertToDateTime(PeriodInfo.TuNgay, "dd/MM/yyyy");
                DateTime denNgay = ConvertHelpers.ConvertToDateTime(PeriodInfo.DenNgay, "dd/MM/yyyy");
                DateTime tuNgay_273 = ConvertHelpers.ConvertToDateTime("01/12/2023", "dd/MM/yyyy");
                DateTime denNgay_273 = ConvertHelpers.ConvertToDateTime("31/12/2026", "dd/MM/yyyy");

                // Rows are hidden only when the period [tuNgay, denNgay] does not overlap
                // 01/12/2023–31/12/2026. For example, 01/01/2023–31/12/2023 overlaps through
                // denNgay and keeps the rows shown, while 01/01/2022–31/12/2022 hides them. The
                // same test in Validate_0 decides whether that table is checked at all, so
                // the two must stay in step.
                if (!((tuNgay >= tuNgay_273 && tuNgay <= denNgay_273)
                || (denNgay >= tuNgay_273 && denNgay <= denNgay_273)
                || (tuNgay < tuNgay_273 && denNgay > denNgay_273)))
                {
                    // The row-hiding below works on Tables[2], the same table Validate_0 skips
                    // outside the range, and not on Tables[1].
                    var Tb3 = ToKhaiInfo.SheetInfos[0].Tables[2];
                    int StartRow = Tb3.Location.DataLocationTemplateRowStart;

                    // StartRow is one-based, so StartRow - 1 is the zero-based index of the first
                    // data row. StartRow - 3 is therefore the row two above it. With StartRow =
                    // 40, that means row 37 and data rows 39 onward.
                    sView.Rows[StartRow - 3].Visible = false;

                    for (int i = 0; i < Tb3.RowsValues.Count; i++)
                    {
                        // One row is hidden per Tables[2] row. Rows are only hidden here, and
                        // nothing in this method shows them again if a later period overlaps the
                        // range.
                        sView.Rows[StartRow + i - 1].Visible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm này giúp RESET lại (NHẢY SỐ TỰ ĐỘNG HOẶC XÓA CỘT, CHỌN MẶC ĐỊNH,...)
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // While F5 was the last key, edits trigger none of the recalculation, reformatting
                // or reindexing below.
                if (GeneralFunctions.KEY_PRESS == Keys.F5)
                    return;

                var sheet = ToKhaiInfo.SheetInfos[0];

                var Tb1 = ToKhaiInfo.SheetInfos[0].Tables[0];
                int StartRow = Tb1.Location.DataLocationTemplateRowStart;
                SheetView sView = winFpSpread.Sheets[0];
                // iCol is compared with the one-based column indices, and iRow is converted with -
                // 1 before use, so both arrive one-based.
                if (iCol == col4_Tb1 || iCol == col5_Tb1)
                {
                    var TbKhac = ToKhaiInfo.SheetInfos[0].Tables[2];
                    int StartRow_TbKhac = TbKhac.Location.DataLocationTemplateRowStart;
                    // Rows at or below the start of Tables[2] are excluded, so edits in that table
                    // never copy AE into S.
                    if (iRow < StartRow_TbKhac)
                    {
                        // Copies the computed value in column AE into column S as a plain value,
                        // so S holds a snapshot that only changes when L or M is edited again.
                        winFpSpread.Sheets[0].Cells[(int)iRow - 1, col7_Tb1 - 1].Value = winFpSpread.Sheets[0].Cells[(int)iRow - 1, col7Formula_Tb1 - 1].Value;
                    }
                }

                // Totals are rebuilt only for edits inside Tables[0]. The upper bound includes
                // StartRow + Count, so an edit on the row just after the last data row also
                // triggers it.
                if (iRow >= StartRow && iRow <= StartRow + Tb1.RowsValues.Count)
                {
                    // Writes the per-currency totals into Tables[1] before CapNhatLaiCellType
                    // runs, so the cell types are applied after the totals are written.
                    TongTheoLoaiTien(winFpSpread, ToKhaiInfo);
                }

                CapNhatLaiCellType(winFpSpread.Sheets[0], ToKhaiInfo);

                // Reindexing and saving the cell types come last so they act on the sheet after
                // the values, totals and formats have all been updated.
                GeneralFunctions.fpSpReindexingTableTemplate(sView, sheet.Tables[0]);

                GeneralFunctions.SaveAllCellTypeOfSheet(sView, ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm kiểm tra dữ liệu trước khi kê khai
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Returns true whenever Validate_0 returns. Errors are shown as cell
                // colours and the tab colour, not through the result.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Rethrows to the caller after logging, unlike every other method here, which only
                // logs.
                throw ex;
            }
        }

        /// <summary>
        /// Hiển thị lỗi lên table
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Starts from any warning level the caller stored under key 0 (TryGetValue leaves
                // 0 when the key is absent). Every error found sets it to 2, and levelWarning
                // itself is never written back.
                int blnWarning = 0;
                levelWarning.TryGetValue(0, out blnWarning);

                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo table = sheet.Tables[0];
                // One is subtracted here, so StartRow + iRow indexes sView.Cells directly and only
                // the columns still need - 1.
                int StartRow = table.Location.DataLocationTemplateRowStart - 1;

                #region Tờ khai QT
                int[] arrCellId229 = GeneralFunctions.ArrayCellId("E_22");
                // Error messages are read from cells E22 and E24–E28 of the sheet, so changing the
                // text of those cells changes what is shown next to each error.
                string message229 = HTKKFile.GetMessage(sView, arrCellId229);

                string message_A = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24"));
                string message_A_1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25"));
                string message_A1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26"));
                string message_A_1_1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_27"));
                string message_A1_1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28"));

                List<string> listTotalKey = new List<string>();
                List<string> listCurrency = new List<string>();
                List<string> listCurrency_Currency = new List<string>();

                // Each row stores [code from column I, code from column AH, raw amount text from
                // column L], so the pair totals below can be summed once the loop ends.
                string[,] tongthutien = new string[table.RowsValues.Count, 3];

                for (int iRow = 0; iRow < table.RowsValues.Count; iRow++)
                {
                    // Clears earlier marks on columns C, J and M before the checks, so a cell the
                    // user has corrected loses its pink background on the next validation.
                    HTKKFile.RemoveValidate(sView, StartRow + iRow, col2_Tb1 - 1, false);
                    HTKKFile.RemoveValidate(sView, StartRow + iRow, col3_Tb1 - 1, false);
                    HTKKFile.RemoveValidate(sView, StartRow + iRow, col5_Tb1 - 1, false);

                    var coldue = sView.Cells[StartRow + iRow, col2_Tb1 - 1].Text;
                    var colMst = sView.Cells[StartRow + iRow, col3_Tb1 - 1].Text;
                    var colFee = sView.Cells[StartRow + iRow, col5_Tb1 - 1].Text;
                    var colMaTien = sView.Cells[StartRow + iRow, col3Ma_Tb1 - 1].Text;
                    var number = ConvertHelpers.ConvertToString(sView.Cells[StartRow + iRow, col4_Tb1 - 1].Value);
                    var maTienTm = sView.Cells[StartRow + iRow, colMaTm_Tb1 - 1].Text;

                    var keyCurr_currCurr = maTienTm + "~" + colMaTien;

                    // trùng mã đơn vị phát hành vé
                    var key = coldue + colMst + colFee;
                    if (!listTotalKey.Contains(key))
                        listTotalKey.Add(key);
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, StartRow + iRow, col2_Tb1 - 1, message_A, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, StartRow + iRow, col3_Tb1 - 1, message_A, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, StartRow + iRow, col5_Tb1 - 1, message_A, 0);
                        blnWarning = 2;
                    }
                    // kiểm tra mã đơn vị phát hành vé rỗng
                    if (string.IsNullOrEmpty(coldue))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, StartRow + iRow, col2_Tb1 - 1, message229, 0);
                        blnWarning = 2;
                    }
                    // kiểm tra MST
                    if (string.IsNullOrEmpty(colMst))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, StartRow + iRow, col3_Tb1 - 1, message229, 0);
                        blnWarning = 2;
                    }
                    // A tax code in J requires a currency code in AH. This check adds a second
                    // mark on J, separate from the empty-J check above.
                    if (!string.IsNullOrEmpty(colMst) && string.IsNullOrEmpty(colMaTien))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, StartRow + iRow, col3_Tb1 - 1, message_A_1, 0);
                        blnWarning = 2;
                    }
                    if (!listCurrency.Contains(maTienTm))
                        listCurrency.Add(maTienTm);
                    if (!listCurrency_Currency.Contains(keyCurr_currCurr))
                        listCurrency_Currency.Add(keyCurr_currCurr);

                    tongthutien[iRow, 0] = maTienTm;
                    tongthutien[iRow, 1] = colMaTien;
                    tongthutien[iRow, 2] = number;
                }

                /// START BTC 273
                int Nam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                DateTime tuNgay = ConvertHelpers.ConvertToDateTime(PeriodInfo.TuNgay, "dd/MM/yyyy");
                DateTime denNgay = ConvertHelpers.ConvertToDateTime(PeriodInfo.DenNgay, "dd/MM/yyyy");
                DateTime tuNgay_273 = ConvertHelpers.ConvertToDateTime("01/12/2023", "dd/MM/yyyy");
                DateTime denNgay_273 = ConvertHelpers.ConvertToDateTime("31/12/2026", "dd/MM/yyyy");

                // The per-currency totals and the checks on Tables[2] run only when the period
                // overlaps 01/12/2023–31/12/2026, the same range used in AutoBindData_0.
                // Outside it, Tables[2] is never validated.
                if ((tuNgay >= tuNgay_273 && tuNgay <= denNgay_273)
                || (denNgay >= tuNgay_273 && denNgay <= denNgay_273)
                || (tuNgay < tuNgay_273 && denNgay > denNgay_273))
                {
                    Dictionary<string, double> dicCurrency = new Dictionary<string, double>();
                    // Sums column L for each distinct "I~AH" pair. Rows (USD~X, 100), (USD~X, 50)
                    // and (EUR~Y, 20) give USD~X = 150 and EUR~Y = 20. A pair that does not split
                    // into exactly two parts, because a code contains '~', keeps a total of 0.
                    for (int iRow = 0; iRow < listCurrency_Currency.Count; iRow++)
                    {
                        var splitArr = listCurrency_Currency[iRow].Split('~');
                        var valueCurrency = 0.0;
                        if (splitArr != null && splitArr.Length == 2)
                        {
                            for (int i = 0; i < tongthutien.GetLength(0); i++)
                            {
                                if (splitArr[0] == tongthutien[i, 0]
                                    && splitArr[1] == tongthutien[i, 1])
                                {
                                    // ConvertToDouble is applied to the stored text, so the
                                    // conversion happens only here and not inside the row loop.
                                    valueCurrency += ConvertHelpers.ConvertToDouble(tongthutien[i, 2]);
                                }
                            }
                        }
                        // Add is safe from duplicate keys because listCurrency_Currency was filled
                        // only with values not already present.
                        dicCurrency.Add(listCurrency_Currency[iRow], valueCurrency);
                    }

                    //BẢNG KÊ VÉ CÅ CÂN ĐỐI THANH TOÁN
                    var table275_1 = sheet.Tables[2];
                    int StartRow275_1 = table275_1.Location.DataLocationTemplateRowStart - 1;

                    List<string> listKeyTb2 = new List<string>();
                    for (int iRow = 0; iRow < table275_1.RowsValues.Count; iRow++)
                    {
                        // Clears marks on C, J and L of Tables[2], the same columns the checks
                        // below may colour.
                        HTKKFile.RemoveValidate(sView, StartRow275_1 + iRow, col2_Tb1 - 1, false);
                        HTKKFile.RemoveValidate(sView, StartRow275_1 + iRow, col3_Tb1 - 1, false);
                        HTKKFile.RemoveValidate(sView, StartRow275_1 + iRow, col4_Tb1 - 1, false);

                        var coldue = sView.Cells[StartRow275_1 + iRow, col2_Tb1 - 1].Text;
                        var colMst = sView.Cells[StartRow275_1 + iRow, col3_Tb1 - 1].Text;
                        var colMaTien = sView.Cells[StartRow275_1 + iRow, col3Ma_Tb1 - 1].Text;
                        var maTienTm = sView.Cells[StartRow275_1 + iRow, colMaTm_Tb1 - 1].Text;
                        var tienAmount = ConvertHelpers.ConvertToDouble(sView.Cells[StartRow275_1 + iRow, col4_Tb1 - 1].Value);
                        // trùng mã đơn vị phát hành vé
                        var key = coldue + colMst;
                        // Tables[2] treats C+J as the duplicate key, without the M column used for
                        // Tables[0].
                        if (!listKeyTb2.Contains(key))
                            listKeyTb2.Add(key);
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, StartRow275_1 + iRow, col2_Tb1 - 1, message_A1, 0);
                            HTKKFile.SetNodeBackGroundPink(sView, StartRow275_1 + iRow, col3_Tb1 - 1, message_A1, 0);
                            blnWarning = 2;
                        }
                        // kiểm tra mã đơn vị phát hành vé rỗng
                        if (!string.IsNullOrEmpty(coldue) && string.IsNullOrEmpty(colMst))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, StartRow275_1 + iRow, col3_Tb1 - 1, message229, 0);
                            blnWarning = 2;
                        }
                        // kiểm tra MST
                        if (string.IsNullOrEmpty(coldue) && !string.IsNullOrEmpty(colMst))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, StartRow275_1 + iRow, col2_Tb1 - 1, message229, 0);
                            blnWarning = 2;
                        }

                        //CheckCurrencyCode
                        if (!string.IsNullOrEmpty(maTienTm))
                        {
                            if (!listCurrency.Contains(maTienTm))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, StartRow275_1 + iRow, col2_Tb1 - 1, message_A_1_1, 0);
                                blnWarning = 2;
                            }

                            var msg = maTienTm + "~" + colMaTien;
                            // If the pair exists, the Tables[2] amount may not exceed the
                            // Tables[0] total. With USD~X totalling 150, an amount of 160 is
                            // marked and 150 is not. If the pair is absent from Tables[0], the
                            // amount cell is marked whatever its value.
                            if (dicCurrency.ContainsKey(msg))
                            {
                                var msgVal = dicCurrency[msg];
                                if (tienAmount > msgVal)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, StartRow275_1 + iRow, col4_Tb1 - 1, message_A1_1, 0);
                                    blnWarning = 2;
                                }
                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, StartRow275_1 + iRow, col4_Tb1 - 1, message_A1_1, 0);
                                blnWarning = 2;
                            }
                        }
                    }
                }
                /// END BTC 273

                if (blnWarning == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (blnWarning == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm update công thức trên lưới
        /// </summary>
        public bool UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Totals are recalculated here only when the last key was F6. The method returns true
            // in every case.
            if (GeneralFunctions.KEY_PRESS == Keys.F6)
            {
                TongTheoLoaiTien(winFpSpread, ToKhaiInfo);
            }
            return true;
        }

        /// <summary>
        /// Xoa trang
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void ClearData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Resfresh
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="actionType"></param>
        public void Refresh_0(FpSpread winFpSpread, int actionType)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm này thực hiện sau khi import từ XML lên cell
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Reformats from the imported cell values, so number formats follow each row's
            // currency code after an import.
            CapNhatLaiCellType(winFpSpread.Sheets[0], ToKhaiInfo);
        }

        /// <summary>
        /// Rebuilds Tables[1] from Tables[0] by calling CopyPaseTableToTable on the same SheetView
        /// as source and target, since both tables sit on the first sheet.
        /// </summary>
        public void TongTheoLoaiTien(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[0];
                SheetView sView = winFpSpread.Sheets[0];

                // key: cột cần lấy giá trị tổng
                // value: cột binding vào bảng kê
                Dictionary<int, int> validTables = new Dictionary<int, int>();
                // Only column AB is carried over, into the same column of Tables[1]. Adding
                // another pair here would copy a further column.
                validTables.Add(col9_Tb1, col9_Tb1); // Cột "Thu tiền"

                // Column AH is passed as the code column for both tables, and J and C as the other
                // source and target columns.
                GeneralFunctions.CopyPaseTableToTable(sheet.Tables[0], sheet.Tables[1], sView, sView, validTables, 
                                                        col3Ma_Tb1, colMaTien_Tb2, col3_Tb1, colTien_Tb2, "", sheet, -1, "", true);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Cập nhật lại cell type
        /// </summary>
        public void CapNhatLaiCellType(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Called from AutoBindData_0, CellChange_0 and FinishImportXML. An exception part way
            // leaves later tables unformatted and skips SaveAllCellTypeOfSheet.
            try
            {
                var Tb2 = ToKhaiInfo.SheetInfos[0].Tables[0];
                int StartRow = Tb2.Location.DataLocationTemplateRowStart;
                // Table chi tiet
                for (int i = 0; i < Tb2.RowsValues.Count; i++)
                {
                    // Reads the sheet at StartRow + i - 1 and column - 1, but passes the one-based
                    // StartRow + i and column to InsertNumberCell, the same as PreBindData.
                    var col4 = ConvertHelpers.ConvertToString(sView.Cells[StartRow + i - 1, col4_Tb1 - 1].Value);
                    var col6 = ConvertHelpers.ConvertToString(sView.Cells[StartRow + i - 1, col6_Tb1 - 1].Value);
                    var col7 = ConvertHelpers.ConvertToString(sView.Cells[StartRow + i - 1, col7_Tb1 - 1].Value);
                    var col8 = ConvertHelpers.ConvertToString(sView.Cells[StartRow + i - 1, col8_Tb1 - 1].Value);
                    var col9 = ConvertHelpers.ConvertToString(sView.Cells[StartRow + i - 1, col9_Tb1 - 1].Value);
                    // An empty AH cell becomes "" after ConvertToString and is formatted like
                    // "VND".
                    var col7Ma = ConvertHelpers.ConvertToString(sView.Cells[StartRow + i - 1, col3Ma_Tb1 - 1].Value);

                    HTKKCMCValidate validate_col4 = Tb2.RowsInfo.Cells[4].Validate;
                    HTKKCMCValidate validate_col6 = Tb2.RowsInfo.Cells[6].Validate;
                    HTKKCMCValidate validate_col7 = Tb2.RowsInfo.Cells[7].Validate;
                    HTKKCMCValidate validate_col8 = Tb2.RowsInfo.Cells[8].Validate;
                    HTKKCMCValidate validate_col9 = Tb2.RowsInfo.Cells[9].Validate;

                    GeneralFunctions.InsertNumberCell(sView, StartRow + i, col4_Tb1, col4, validate_col4, (col7Ma == "" || col7Ma == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(sView, StartRow + i, col6_Tb1, col6, validate_col6, (col7Ma == "" || col7Ma == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(sView, StartRow + i, col7_Tb1, col7, validate_col7, (col7Ma == "" || col7Ma == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(sView, StartRow + i, col8_Tb1, col8, validate_col8, (col7Ma == "" || col7Ma == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(sView, StartRow + i, col9_Tb1, col9, validate_col9, (col7Ma == "" || col7Ma == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                }

                // Bảng kê loại tiền khác
                var tb3 = ToKhaiInfo.SheetInfos[0].Tables[1];
                int StartRowtb3 = tb3.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < tb3.RowsValues.Count; i++)
                {
                    var col9 = ConvertHelpers.ConvertToString(sView.Cells[StartRowtb3 + i - 1, col9_Tb1 - 1].Value);
                    var col7 = sView.Cells[StartRowtb3 + i - 1, col3Ma_Tb1 - 1].Value;
                    // Tables[1] rows whose AH value is null are skipped entirely. The code is
                    // trimmed, so " VND " counts as VND.
                    if (col7 != null)
                    {
                        HTKKCMCValidate validate_col9 = tb3.RowsInfo.Cells[2].Validate;
                        GeneralFunctions.InsertNumberCell(sView, StartRowtb3 + i, col9_Tb1, col9, validate_col9, (col7.ToString().Trim() == "" || col7.ToString().Trim() == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    }
                }
                // Bảng thanh toán bằng hiện vật
                var tb4 = ToKhaiInfo.SheetInfos[0].Tables[2];
                int StartRowtb4 = tb4.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < tb4.RowsValues.Count; i++)
                {
                    var col4 = ConvertHelpers.ConvertToString(sView.Cells[StartRowtb4 + i - 1, col4_Tb1 - 1].Value);
                    var col7Ma = ConvertHelpers.ConvertToString(sView.Cells[StartRowtb4 + i - 1, col3Ma_Tb1 - 1].Value);
                    // The validation for column L in Tables[2] is taken from cell 4 of Tables[0]'s
                    // row definition.
                    var col4Validate = Tb2.RowsInfo.Cells[4].Validate;
                    GeneralFunctions.InsertNumberCell(sView, StartRowtb4 + i, col4_Tb1, col4, col4Validate, (col7Ma == "" || col7Ma == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                }

                // Saves the cell types of sheet 0 after all three tables are reformatted, so the
                // new formats are stored along with the sheet.
                GeneralFunctions.SaveAllCellTypeOfSheet(sView, ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
