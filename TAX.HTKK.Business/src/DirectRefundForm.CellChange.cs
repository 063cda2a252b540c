/*
 * Reacts to cell edits on the first sheet of a refund form built on a FarPoint spreadsheet,
 * keeping hidden code and date columns in step with what the user types or picks. CellChange_0
 * turns the text chosen in fixed cells into codes from lookup dictionaries. It also sets the input
 * mask of column AM from the period type held in column BA, then checks what is typed there and
 * expands it into start and end dates and month texts in columns BC to BF. For rows of the form's
 * second table, it locks or unlocks column AW and fills default tax office fields from the period
 * info. CellEditchange_0 repeats the row-12 lookup while the cell is still being edited.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;

namespace TAX.HTKK.Business
{
    public partial class DirectRefundForm
    {
        #region Sự kiện cell change
        /// <summary>
        /// Sự kiện thay đổi nội dung cell
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // The code subtracts 1 from iRow and from each ColumnLettersToIndex result before
            // indexing Cells, so both are handled as one-based numbers.
            try
            {

                int iActRow = Convert.ToInt32(iRow);

                int iColLoaiHoanThue = HTKKFile.ColumnLettersToIndex("L");
                int iColLyDoHoanThue = HTKKFile.ColumnLettersToIndex("J");
                int iColLoaiHoanThueToNguyen = HTKKFile.ColumnLettersToIndex("R");
                int iColLyDoHoanThueDanhSo = HTKKFile.ColumnLettersToIndex("BD");
                int iColLyDoHoanThueDatoNguyenhuu = HTKKFile.ColumnLettersToIndex("BH");
                int iColKySuDung = HTKKFile.ColumnLettersToIndex("AH");
                int iColNgayThang = HTKKFile.ColumnLettersToIndex("AM");
                int iColMaCQTVangLai = HTKKFile.ColumnLettersToIndex("AA");
                int iColMaCQT = HTKKFile.ColumnLettersToIndex("AX");
                int iColKySoSanh = HTKKFile.ColumnLettersToIndex("BA");
                int sheetIndexCur = winFpSpread.ActiveSheetIndex;
                // Every read and write below goes to Sheets[0] and SheetInfos[0], whichever sheet
                // is active.
                FarPoint.Win.Spread.SheetView spSheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                int iColSoDienThoai = HTKKFile.ColumnLettersToIndex("Q");
                int colMaCoQuanThuVangLai = HTKKFile.ColumnLettersToIndex("AX");

                int tableIndex = GeneralFunctions.DetectIndexOfTable(sheetInfo, (int)iRow);

                // Lấy mã cơ quan thu
                string strMaCoQuanThu = spSheet.Cells[(int)iRow - 1, colMaCoQuanThuVangLai - 1].Text.Trim();

                // Matches the text shown in L12 against the values of LoaiHoanThue and writes the
                // first matching key into BD12. If no value matches, BD12 keeps whatever it held
                // before.
                if (iCol == iColLoaiHoanThue && iRow == 12)
                {
                    foreach (KeyValuePair<string, string> item in HTKKWinDictionaryDiaDanh.LoaiHoanThue)
                    {
                        if (spSheet.Cells[iActRow - 1, iColLoaiHoanThue - 1].Text == item.Value)
                        {
                            spSheet.Cells[iActRow - 1, iColLyDoHoanThueDanhSo - 1].Text = item.Key;
                            break;
                        }
                    }
                }

                else if (iCol == iColLyDoHoanThue && iRow == 23)
                {
                    // Same lookup for the reason cell J23, using LyDoHoanThue, with the matching
                    // key written into column BH of that row.
                    foreach (KeyValuePair<string, string> item in HTKKWinDictionaryDiaDanh.LyDoHoanThue)
                    {
                        if (spSheet.Cells[iActRow - 1, iColLyDoHoanThue - 1].Text == item.Value)
                        {
                            spSheet.Cells[iActRow - 1, iColLyDoHoanThueDatoNguyenhuu - 1].Text = item.Key;
                            break;
                        }
                    }
                    GeneralFunctions.SetRowHeight(spSheet, 87);
                }

                else if (iCol == iColKySuDung)
                {

                    // Column BA holds the period type (Y, Q, M or D), and it decides the mask for
                    // AM. For example, with M the mask is 00/0000, so the user types a value like
                    // 05/2023. For any other text, Mask is never assigned and the new MaskCellType
                    // keeps its default.
                    string strKySoSanh = spSheet.Cells[iActRow - 1, iColKySoSanh - 1].Text;
                    FarPoint.Win.Spread.CellType.MaskCellType myMask = new FarPoint.Win.Spread.CellType.MaskCellType();
                    myMask.MaskChar = '.';

                    switch (strKySoSanh)
                    {
                        case "Y":
                            myMask.Mask = "0000";
                            break;

                        case "Q":
                            myMask.Mask = "0/0000";
                            break;

                        case "M":
                            myMask.Mask = "00/0000";
                            break;

                        case "D":
                            myMask.Mask = "00/00/0000";
                            break;
                    }

                    // The old AM text is cleared before the cell type is swapped, so a value typed
                    // under the previous period type does not stay under the new mask.
                    spSheet.Cells[(int)iRow - 1, iColNgayThang - 1].Text = "";
                    spSheet.Cells[(int)iRow - 1, iColNgayThang - 1].ResetCellType();
                    spSheet.Cells[(int)iRow - 1, iColNgayThang - 1].CellType = myMask;
                }
                else if (iCol == iColNgayThang)
                {
                    // Each case builds a full dd/MM/yyyy string and treats a DateTime.MinValue
                    // result from ConvertToDateTime as invalid input. On an invalid date the
                    // method returns at once, which also skips the table checks further down.
                    string strKySoSanh = spSheet.Cells[iActRow - 1, iColKySoSanh - 1].Text;
                    string soNgayThang = spSheet.Cells[(int)iRow - 1, iColNgayThang - 1].Text;

                    // The message is built on every path but is only shown in the default case.
                    frmMessage Msg = new frmMessage("0456", "3", "", "Thông báo");

                    switch (strKySoSanh)
                    {
                        case "M":
                            if (ConvertHelpers.ConvertToDateTime("01/" + soNgayThang, "dd/MM/yyyy") == DateTime.MinValue)
                            { return; }
                            break;

                        case "D":
                            if (ConvertHelpers.ConvertToDateTime(soNgayThang, "dd/MM/yyyy") == DateTime.MinValue)
                            { return; }
                            break;

                        case "Y":
                            if (ConvertHelpers.ConvertToDateTime("01/01/" + soNgayThang, "dd/MM/yyyy") == DateTime.MinValue)
                            { return; }
                            break;

                        case "Q":
                            // A quarter value such as Q2/2023 loses its Q and becomes 2. The first
                            // month of that quarter is 2*3-2 = 4, padded to 04, which gives the
                            // string 01/04/2023 to validate.
                            if (ConvertHelpers.ConvertToDateTime("01/" + (ConvertHelpers.ConvertToInt(soNgayThang.Split('/')[0].Replace("Q", ""), 0) * 3 - 2).ToString().PadLeft(2, '0') + "/" + soNgayThang.Split('/')[1], "dd/MM/yyyy") == DateTime.MinValue)
                            { return; }
                            break;

                        // An unknown period type clears AM and shows message 0456. The second
                        // switch has no default, so nothing is written to BC to BF in that case.
                        default:
                            spSheet.Cells[(int)iRow - 1, iColNgayThang - 1].Text = "";
                            Msg.ShowDialog();
                            break;
                    }

                    switch (strKySoSanh)
                    {
                        case "M":
                            // For month input 05/2023, BC gets 01/05/2023. BD adds one month and
                            // takes away one day, giving 31/05/2023. BE and BF both get 05/2023.
                            spSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BC") - 1].Text = DateTime.ParseExact("01/" + soNgayThang, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None).ToString("dd/MM/yyyy");
                            spSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BD") - 1].Text = DateTime.ParseExact("01/" + soNgayThang, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy");
                            spSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BE") - 1].Text = soNgayThang;
                            spSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BF") - 1].Text = soNgayThang;
                            break;

                        case "D":
                            // For day input 15/03/2023, BC and BD both get the date itself, and BE
                            // and BF get 03/2023.
                            spSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BC") - 1].Text = soNgayThang;
                            spSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BD") - 1].Text = soNgayThang;
                            spSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BE") - 1].Text = ConvertHelpers.ConvertToDateTime(soNgayThang, "dd/MM/yyyy").ToString("MM/yyyy");
                            spSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BF") - 1].Text = ConvertHelpers.ConvertToDateTime(soNgayThang, "dd/MM/yyyy").ToString("MM/yyyy");
                            break;

                        case "Y":
                            // For year input 2023, BC gets 01/01/2023. BD starts from 01/12/2023
                            // and becomes 31/12/2023 after one month is added and one day taken
                            // away. BE gets 01/2023 and BF gets 12/2023.
                            spSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BC") - 1].Text = DateTime.ParseExact("01/01/" + soNgayThang, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None).ToString("dd/MM/yyyy");
                            spSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BD") - 1].Text = DateTime.ParseExact("01/12/" + soNgayThang, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy");
                            spSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BE") - 1].Text = "01/" + soNgayThang;
                            spSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BF") - 1].Text = "12/" + soNgayThang;
                            break;

                        case "Q":
                            // The quarter number and year are taken from text like Q2/2023. BD is
                            // the GetNgayDauQuy result plus three months minus one day. BE and BF
                            // keep the typed text as it is.
                            spSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BC") - 1].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(soNgayThang.Split('/')[0].Replace("Q", "")), int.Parse(soNgayThang.Split('/')[1]), 1, 1).ToString("dd/MM/yyyy");
                            spSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BD") - 1].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(soNgayThang.Split('/')[0].Replace("Q", "")), int.Parse(soNgayThang.Split('/')[1]), 1, 1).AddMonths(3).AddDays(-1).ToString("dd/MM/yyyy");
                            spSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BE") - 1].Text = soNgayThang;
                            spSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BF") - 1].Text = soNgayThang;
                            break;
                    }
                }

                // lấy sheetinfor
                sheetInfo = ToKhaiInfo.SheetInfos[0];

                // Tables[1] is the second table of the sheet. The row range check below is
                // inclusive at both ends. For example, with DataLocationTemplateRowStart 30 and 5
                // rows in RowsValues, rowStartDL is 29 and rows 29 to 34 pass the check.
                HTKKCMCTableInfo tableDL = sheetInfo.Tables[1];
                int rowStartDL = tableDL.Location.DataLocationTemplateRowStart - 1;

                if (iRow >= rowStartDL && iRow <= (tableDL.RowsValues.Count + rowStartDL))
                {
                    // After column AU changes, the code reads BB of the same row. AW is made
                    // editable only when BB is exactly "5", and in every other case it is locked.
                    if ((int)iCol == HTKKFile.ColumnLettersToIndex("AU"))
                    {

                        string strGiaTriCellCurrent = spSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BB") - 1].Text;

                        if (strGiaTriCellCurrent == "5")
                        {

                            spSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AW") - 1].Locked = false;
                        }
                        else
                        {

                            spSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AW") - 1].Locked = true;

                        }
                    }

                }
                // là cell thuộc bảng thì gán lại tên và mã cơ quan thuế cấp cục
                if (iRow >= rowStartDL && iRow <= (tableDL.RowsValues.Count + rowStartDL))
                {
                    if ((int)iCol == HTKKFile.ColumnLettersToIndex("D"))
                    {

                        string strGiaTriCellCurrent = spSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Text;


                        // Column Q is filled only while it is empty, so a name already in the row
                        // is not overwritten. Column AX gets the matching code at the same time,
                        // so the two values stay paired.
                        if (string.IsNullOrEmpty(strGiaTriCellCurrent))
                        {

                            spSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Text = PeriodInfo.tenCQTCapCuc;
                            spSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AX") - 1].Text = PeriodInfo.maCQTCapCuc;

                        }

                    }
                }

            }
            catch (System.Exception ex)
            {
                // Exceptions are logged and not rethrown, so a failure leaves any cells written
                // before it as they are and the spreadsheet event goes on.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        public void HandleCellChangeAlternate(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Sự kiện cell edit change
        /// <summary>
        /// While the user is still editing L12, this looks up the typed text among the LoaiHoanThue
        /// values and writes the matching key into BD12, as CellChange_0 does when the change is
        /// committed. Unlike that handler, it logs an exception and then rethrows it to the caller.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int iActRow = Convert.ToInt32(iRow);

                int iColKySuDung = HTKKFile.ColumnLettersToIndex("AH");
                int iColNgayThang = HTKKFile.ColumnLettersToIndex("AM");
                // Here iColKySoSanh points to AA, not BA as in CellChange_0.
                int iColKySoSanh = HTKKFile.ColumnLettersToIndex("AA");
                int iColMaCQT = HTKKFile.ColumnLettersToIndex("AX");
                int sheetIndexCur = winFpSpread.ActiveSheetIndex;
                FarPoint.Win.Spread.SheetView spSheet = winFpSpread.Sheets[0];
                // This is row 12 written in zero-based form, the same cell that CellChange_0
                // handles for column L.
                if (Convert.ToInt32(iCol) == HTKKFile.ColumnLettersToIndex("L") && Convert.ToInt32(iRow) - 1 == 11)
                {
                    Dictionary<string, string> dict = HTKKWinDictionaryDiaDanh.LoaiHoanThue;

                    string nameValTarget = spSheet.Cells[(int)iRow - 1, (int)(iCol) - 1].Text;

                    foreach (var item in dict)
                    {
                        if (item.Value == nameValTarget)
                        {
                            // Element 1 of the ArrayCellId result is used as the row index and
                            // element 0 as the column index. The indexes are used as they are,
                            // with no minus 1.
                            spSheet.Cells[GeneralFunctions.ArrayCellId("BD_12")[1], GeneralFunctions.ArrayCellId("BD_12")[0]].Text = item.Key;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // After logging, the exception is thrown again, so the code that raised the edit
                // event receives it.
                throw ex;
            }
        }

        #endregion
    }
}
