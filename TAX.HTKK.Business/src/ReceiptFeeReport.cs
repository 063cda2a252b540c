/*
 * Drives a spreadsheet form that lists receipts by code, symbol and number range. It reacts to
 * cell edits, key presses and one button, pre-fills rows from the previous period's saved XML,
 * validates the sheet, and adjusts the exported XML. The edit handlers work on sheet 0 by fixed
 * column indexes. CellChange_0 derives each row's used range and closing-stock range from its
 * opening, purchased, used and removed figures, and FinishImportExcel replays it over every row.
 * GetDMBienLaiPhi must succeed before CellEditchange_0 or checkTKChinh look up a code, because
 * both index the catalogue it stores in dicBLP. checkTKChinh marks faulty cells pink and colours
 * the sheet tab, and ExportXML_0 adds xsi:nil to empty range elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarPoint.Win.Spread;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;
using System.IO;
using System.Xml;
using System.Globalization;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Its only state is the two catalogue dictionaries and the last prior-period rows. Every
    /// public method receives the spreadsheet and form metadata as arguments and works on the first
    /// sheet and its first table, so one instance can be reused across calls as long as the
    /// catalogue stays valid.
    /// </summary>
    public class ReceiptFeeReport
    {
        #region Khai báo biến

        /// <summary>
        /// Receipt catalogue keyed by receipt code, with the code also stored as the value.
        /// GetDMBienLaiPhi fills and returns it. While it holds any entry, later calls return it at
        /// once without reading a file, so the catalogue is loaded at most once per instance.
        /// </summary>
        Dictionary<string, string> dicBLPTmp = new Dictionary<string, string>();
        /// <summary>
        /// Same catalogue keyed by receipt code, but each value is the whole '###'-split Value
        /// attribute of an Item. CellEditchange_0 shows element 2 as the receipt name, and
        /// checkTKChinh passes element 0 to CheckMauSoBLP. It stays empty until GetDMBienLaiPhi
        /// succeeds, and indexing it with a code it lacks throws KeyNotFoundException.
        /// </summary>
        Dictionary<string, string[]> dicBLP = new Dictionary<string, string[]>();

        /// <summary>
        /// These paths identify the representative, report-date and preparer cells. checkTKChinh
        /// finds each one by comparing these strings with the Path of every entry in
        /// sheetInfo.StaticCells, so they must match the form definition character for character.
        /// </summary>
        private string pathCellNguoiDaiDien = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/nguoiDaiDien";
        private string pathCellNgayBaoCao = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ngayBCao";
        private string pathCellNguoiLapBieu = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/nguoiLapBieu";

        /// <summary>
        /// Prior-period rows loaded by LayGiaTriTonKyTruoc, one dictionary per receipt row keyed by
        /// XML cell path name. It is replaced on each load and stays null when no earlier data file
        /// exists.
        /// </summary>
        List<Dictionary<string, string>> rowValues;
        //--------------------------------------------------------------//

        //Khai báo chỉ số cell
        private int[] CellId_NgayLapBC { get { return GeneralFunctions.ArrayCellId("N_32"); } }

        //Khai báo chỉ số cột
        private int idxCol_SoTT { get { return HTKKFile.ColumnLettersToIndex("B") - 1; } }
        /// <summary>
        /// ColumnLettersToIndex counts from 1, so every column property subtracts 1 to get the
        /// zero-based index that SheetView.Cells expects. The change handlers compare these values
        /// with iCol - 1, and KeyPress compares them with idxCol directly, so all of them must stay
        /// zero-based.
        /// </summary>
        private int idxCol_MaBienLai { get { return HTKKFile.ColumnLettersToIndex("C") - 1; } } // idx = 2
        /// <summary>
        /// Hidden copy of the receipt code. CellEditchange_0 keeps it in step with the visible
        /// code cell.
        /// </summary>
        private int idxCol_MaBienLai_hide { get { return HTKKFile.ColumnLettersToIndex("AA") - 1; } }
        /// <summary>
        /// Name and template-symbol cells are filled automatically by CellEditchange_0 from the
        /// catalogue when a code is typed. They are still checked for blanks in checkTKChinh
        /// because the user can clear them afterwards.
        /// </summary>
        private int idxCol_TenBienLai { get { return HTKKFile.ColumnLettersToIndex("D") - 1; } } // idx = 3
        private int idxCol_KyHieuMau { get { return HTKKFile.ColumnLettersToIndex("E") - 1; } } // idx = 4    
        private int idxCol_KyHieuBL { get { return HTKKFile.ColumnLettersToIndex("F") - 1; } }  // idx = 5
        /// <summary>
        /// Column G holds the total stock available for the period. CellChange_0 writes the third
        /// element of getTusoDenso's result here, and every closing-stock calculation and every
        /// upper-limit check in checkTKChinh compares against it.
        /// </summary>
        private int idxCol_soTonMuaTrKy_tongSo { get { return HTKKFile.ColumnLettersToIndex("G") - 1; } } // idx = 6
        /// <summary>
        /// H..I and J..K are the two ranges a period's receipts can come from: the opening stock
        /// and the receipts bought during the period. CellChange_0 normalises these four cells with
        /// FormatSoHD, and KeyPress filters typing in them with mode 1.
        /// </summary>
        private int idxCol_soTonDauKy_tuSo { get { return HTKKFile.ColumnLettersToIndex("H") - 1; } } // idx = 7
        private int idxCol_soTonDauKy_denSo { get { return HTKKFile.ColumnLettersToIndex("I") - 1; } } // idx = 8
        private int idxCol_muaTrongKy_tuSo { get { return HTKKFile.ColumnLettersToIndex("J") - 1; } } // idx = 9
        private int idxCol_muaTrongKy_denSo { get { return HTKKFile.ColumnLettersToIndex("K") - 1; } } // idx = 10
        /// <summary>
        /// L..M is the used range. CellChange_0 fills it only when something was used or removed,
        /// starting from getTusoDenso's first element and ending at start + N - 1.
        /// </summary>
        private int idxCol_tongSoSuDung_tuSo { get { return HTKKFile.ColumnLettersToIndex("L") - 1; } } // idx = 11
        private int idxCol_tongSoSuDung_denSo { get { return HTKKFile.ColumnLettersToIndex("M") - 1; } } // idx = 12
        /// <summary>
        /// Column N is only ever read in this class, never written. It is used as the count of
        /// receipts in the used range, both to compute M and to decide how much stock is left in
        /// the closing range.
        /// </summary>
        private int idxCol_tongSoSuDung_cong { get { return HTKKFile.ColumnLettersToIndex("N") - 1; } } // idx = 13
        /// <summary>
        /// Column O has no property here, so the used count sits at P, index 15. It counts receipts
        /// used, is added to the removal counts in every "anything used?" test, and must not exceed
        /// G.
        /// </summary>
        private int idxCol_soDaSDung { get { return HTKKFile.ColumnLettersToIndex("P") - 1; } } // idx = 15
        /// <summary>
        /// Each removal kind has a pair of columns: a count (Q, S, U) and, next to it, the list of
        /// numbers (R, T, V). CellChange_0 derives each count from its list with GetSoLuongHD, and
        /// checkTKChinh checks each list against the used range and against G.
        /// </summary>
        private int idxCol_xoaBo_soLuong { get { return HTKKFile.ColumnLettersToIndex("Q") - 1; } } // idx = 16
        private int idxCol_xoaBo_so { get { return HTKKFile.ColumnLettersToIndex("R") - 1; } } // idx = 17
        private int idxCol_mat_soLuong { get { return HTKKFile.ColumnLettersToIndex("S") - 1; } } // idx = 18
        private int idxCol_mat_so { get { return HTKKFile.ColumnLettersToIndex("T") - 1; } } // idx = 19
        private int idxCol_huy_soLuong { get { return HTKKFile.ColumnLettersToIndex("U") - 1; } } // idx = 20
        private int idxCol_huy_so { get { return HTKKFile.ColumnLettersToIndex("V") - 1; } } // idx = 21
        /// <summary>
        /// Closing-stock range and count. CellChange_0 computes them for the current period, and
        /// LayGiaTriTonKyTruoc seeds them, together with the opening range, from the previous
        /// period's closing values.
        /// </summary>
        private int idxCol_tonCuoiKy_tuSo { get { return HTKKFile.ColumnLettersToIndex("X") - 1; } } // idx = 23
        private int idxCol_tonCuoiKy_denSo { get { return HTKKFile.ColumnLettersToIndex("Y") - 1; } } // idx = 24
        private int idxCol_tonCuoiKy_soLuong { get { return HTKKFile.ColumnLettersToIndex("Z") - 1; } } // idx = 25
        #endregion

        #region Hàm cho tờ khai

        #region Phương thức thực hiện khi người dùng nhập liệu vào cell
        /// <summary>
        /// Phương thức thực hiện khi người dùng nhập liệu vào cell
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Handles an edit to the receipt-code cell. It copies the code into the hidden AA
            // column and fills the name and template symbol from the catalogue, or clears all
            // three when the code is blanked. iRow and iCol arrive 1-based, hence the - 1 on every
            // cell access and column comparison.
            try
            {
                // Only the first sheet and the first table of the first sheet info are handled.
                // Other sheets of the form are never touched by this handler.
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];

                // DataLocationTemplateRowStart is compared here with the 1-based iRow without
                // adjustment. With a start of 10 and 3 entries in RowsValues, only rows 10 to 12
                // are handled, and edits elsewhere on the sheet are ignored.
                int idxRowStart = tableInfo.Location.DataLocationTemplateRowStart;
                int idxRowEnd = idxRowStart + tableInfo.RowsValues.Count - 1;
                if (iRow >= idxRowStart && iRow <= idxRowEnd)
                {
                    // Only the code column C triggers the lookup. Edits to any other column in a
                    // data row fall through with no change.
                    if ((iCol - 1) == idxCol_MaBienLai)
                    {
                        // Text, not Value, is read, so the comparison and the dictionary key use
                        // exactly what the cell displays.
                        string test = sView.Cells[(int)iRow - 1, idxCol_MaBienLai].Text;
                        // A blank code resets the hidden copy, the name and the template symbol
                        // together, so no name from the previous code is left behind.
                        if (HTKKFormater.isNullString(test))
                        {
                            sView.Cells[(int)iRow - 1, idxCol_MaBienLai_hide].ResetValue();
                            sView.Cells[(int)iRow - 1, idxCol_TenBienLai].ResetValue();
                            sView.Cells[(int)iRow - 1, idxCol_KyHieuMau].ResetValue();
                        }
                        else
                        {
                            // The hidden copy is written before the catalogue lookup, so it
                            // already holds the new code even if the lookup on the next line
                            // throws.
                            sView.Cells[(int)iRow - 1, idxCol_MaBienLai_hide].Text = test;
                            // Element 2 of the catalogue entry becomes the displayed name. A code
                            // typed that is not a key of dicBLP throws here, and the catch logs
                            // and rethrows it.
                            sView.Cells[(int)iRow - 1, idxCol_TenBienLai].Text = this.dicBLP[test][2];
                            // The template-symbol cell is seeded with the receipt code itself. It
                            // is upper-cased later in CellChange_0 if the user edits it.
                            sView.Cells[(int)iRow - 1, idxCol_KyHieuMau].Text = test;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged under the current method's name and then rethrown, so the
                // caller still sees the failure. The other handlers that rethrow follow the same
                // pattern.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Phương thức thực hiện khi người dùng rời khỏi cell
        /// <summary>
        /// Phương thức thực hiện khi người dùng rời khỏi cell
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        /// <param name="iNewRow"></param>
        /// <param name="iNewCol"></param>
        public void LeaveCell_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, long iRow, long iCol, long iNewRow, long iNewCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Phương thức thực hiện khi người dùng nhấn button trên cell
        /// <summary>
        /// Phương thức thực hiện khi người dùng nhấn button trên cell
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // Opens a fixed Excel workbook when the button cell is clicked. Clicks on any other
            // cell do nothing.
            try
            {
                // The button is recognised only by these fixed coordinates, compared exactly as
                // the host passes them in, with no offset applied.
                if (idxRow == 4 && idxCol == 1)
                {
                    ShowBangKe("Bao_Cao_BC26_AC_BLP.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        private void ShowBangKe(string sFileName)
        {
            // Copies the named workbook from the excel folder under INTERFACE_TEMPLATES into the
            // user's temp folder and opens the copy with the shell's default program. The file
            // under the templates folder is never opened directly.
            try
            {
                // Path.GetTempPath returns a path that ends with a directory separator, so plain
                // concatenation yields a valid file path.
                string newPath = Path.GetTempPath() + sFileName;
                // The third argument true lets the copy overwrite one left by an earlier click, so
                // the button can be pressed more than once.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName, newPath, true);
                Process.Start(newPath);
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, a failure here is not rethrown. It is logged and
                // shown to the user as message code 0433 in a modal dialog, and the form carries
                // on.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                frmMessage frms = new frmMessage("0433", "3", "", "Thông báo"); frms.ShowDialog();
            }
        }
        #endregion

        #region Phương thức thực hiện khi người dùng thay đổi giá trị ở cell
        /// <summary>
        /// Phương thức thực hiện khi người dùng thay đổi giá trị ở cell
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Recomputes the derived columns of one row after an edit. It normalises what was
            // typed, rebuilds the used range L..M from the opening and purchased ranges, fills the
            // removal counts, and works out the closing range X..Y and count Z. For the same
            // edited column several blocks below can run one after another, each rereading cells
            // the previous one wrote, so their order matters.
            try
            {
                // As in CellEditchange_0, only sheet 0 and the first table of the first sheet info
                // are considered.
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                // Unlike CellEditchange_0, this method shifts the row start to 0-based, so the
                // range test below is written as iRow - 1.
                int idxRowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                // RowsValues.Count is the number of data rows. With a zero-based start of 9 and 4
                // rows, idxRowEnd is 12, and the test below accepts iRow from 10 to 13.
                int idxRowEnd = idxRowStart + tableInfo.RowsValues.Count - 1;
                // cot starts as a one-element array whose only entry is null. It is filled by
                // getTusoDenso in the first block, which runs for every column that the later
                // cot[0] tests are reached for, so those tests always see a filled array.
                string[] cot = new string[1];
                string mauBlc = "";
                string to = "0";
                string ton = "";
                // to, ton and mauBlc hold cell texts shared across blocks, and so..so8 are integer
                // scratch values whose meaning changes from block to block. Read each block's own
                // assignments before relying on any of them.
                int so = 0, so1 = 0, so2 = 0, so3 = 0, so4 = 0, so5 = 0, so6 = 0, so7 = 0, so8 = 0;
                if (iRow - 1 >= idxRowStart && iRow - 1 <= idxRowEnd)
                {
                    // The receipt symbol typed in F is replaced by its FormatKyHieuBLP form, so
                    // the stored symbol is always the formatted one that checkTKChinh later
                    // validates.
                    if ((iCol - 1) == idxCol_KyHieuBL)
                    {
                        string kyHieu = sView.Cells[(int)iRow - 1, idxCol_KyHieuBL].Text;
                        sView.Cells[(int)iRow - 1, idxCol_KyHieuBL].Text = GeneralFunctions.FormatKyHieuBLP(kyHieu);
                    }

                    //Tự phát sinh lại đến số cho các cột từ cột đến, đã dùng, hỏng ,xóa, mất,hủy, tồn
                    if ((iCol - 1) == idxCol_tongSoSuDung_tuSo
                        || (iCol - 1) == idxCol_tongSoSuDung_denSo
                        || (iCol - 1) == idxCol_soTonDauKy_tuSo
                        || (iCol - 1) == idxCol_soTonDauKy_denSo
                        || (iCol - 1) == idxCol_muaTrongKy_tuSo
                        || (iCol - 1) == idxCol_muaTrongKy_denSo
                        || (iCol - 1) == idxCol_soDaSDung
                        || (iCol - 1) == idxCol_xoaBo_so
                        || (iCol - 1) == idxCol_mat_so
                        || (iCol - 1) == idxCol_huy_so)
                    {
                        // Only the four range-boundary cells H, I, J and K are normalised with
                        // FormatSoHD, and only the one just edited. The used range and removal
                        // lists are not reformatted here.
                        if ((iCol - 1) == idxCol_soTonDauKy_tuSo
                            || (iCol - 1) == idxCol_soTonDauKy_denSo
                            || (iCol - 1) == idxCol_muaTrongKy_tuSo
                            || (iCol - 1) == idxCol_muaTrongKy_denSo)
                        {
                            // Reformatting writes back into the edited cell, so the values read a
                            // few lines below already see the normalised boundary.
                            string hd = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                            sView.Cells[(int)iRow - 1, (int)iCol - 1].Text = GeneralFunctions.FormatSoHD(hd);
                        }
                        // The first block runs for any range boundary, used-range or
                        // removal-numbers column. It reads the used count P and the removal counts
                        // Q, S and U, then the opening and purchased boundaries as they stand
                        // after formatting.
                        string soHDXoa = ConvertHelpers.ConvertCellValueToText(sView, (int)iRow - 1, idxCol_soDaSDung);
                        string soLuongXoa = ConvertHelpers.ConvertCellValueToText(sView, (int)iRow - 1, idxCol_xoaBo_soLuong);
                        string soLuongMat = ConvertHelpers.ConvertCellValueToText(sView, (int)iRow - 1, idxCol_mat_soLuong);
                        string soLuongHuy = ConvertHelpers.ConvertCellValueToText(sView, (int)iRow - 1, idxCol_huy_soLuong);
                        string mauS = sView.Cells[(int)iRow - 1, idxCol_soTonDauKy_tuSo].Text;
                        string mauSo = sView.Cells[(int)iRow - 1, idxCol_soTonDauKy_denSo].Text;
                        string muaS = sView.Cells[(int)iRow - 1, idxCol_muaTrongKy_tuSo].Text;
                        string muaSo = sView.Cells[(int)iRow - 1, idxCol_muaTrongKy_denSo].Text;
                        // getTusoDenso combines the opening range H..I and the purchased range
                        // J..K. Below, element 0 becomes the used-from number and element 2 the
                        // stock total written to G. A first element of "-1" writes nothing.
                        cot = GeneralFunctions.getTusoDenso(mauS, mauSo, muaS, muaSo);
                        // mauBlc is column N, the used-range count, read as the sheet currently
                        // shows it.
                        mauBlc = ConvertHelpers.ConvertCellValueToText(sView, (int)iRow - 1, idxCol_tongSoSuDung_cong);
                        

                        // On the "-1" result none of L, M or G is written, so they keep whatever
                        // they held before this edit.
                        if (cot[0].Equals("-1"))
                        {

                        }
                        else
                        {
                            // Here so is the used count P, so5 the cancelled count U, so1 the
                            // deleted count Q and so2 the lost count S. With default 0 a blank
                            // cell counts as 0, so the sum is zero only when nothing was used or
                            // removed.
                            so = ConvertHelpers.ConvertToInt(soHDXoa, 0);
                            so5 = ConvertHelpers.ConvertToInt(soLuongHuy, 0);
                            so1 = ConvertHelpers.ConvertToInt(soLuongXoa, 0);
                            so2 = ConvertHelpers.ConvertToInt(soLuongMat, 0);
                            // The used range is filled only when at least one receipt was used or
                            // removed. Otherwise L is blanked, while M is left as it was.
                            if (so5 + so2 + so1+so>0)
                            {
                                sView.Cells[(int)iRow - 1, idxCol_tongSoSuDung_tuSo].Text = GeneralFunctions.FormatSoHD(cot[0]);
                                // Used-to = start + count - 1. For example, cot[0] = 101 and N =
                                // 20 give so6 = 101 + 20 - 1 = 120, and M shows 120 in FormatSoHD
                                // form.
                                so6 = ConvertHelpers.ConvertToInt(cot[0], 0) + ConvertHelpers.ConvertToInt(mauBlc, 0) - 1;
                                to = so6.ToString();
                                sView.Cells[(int)iRow - 1, idxCol_tongSoSuDung_denSo].Text = GeneralFunctions.FormatSoHD(to);
                            }
                            else
                            {
                                sView.Cells[(int)iRow - 1, idxCol_tongSoSuDung_tuSo].Text = "";
                            }
                            // G receives cot[2] as returned, without FormatSoHD, whenever the
                            // result is not the sentinel, whether or not anything was used.
                            sView.Cells[(int)iRow - 1, idxCol_soTonMuaTrKy_tongSo].Text = cot[2];
                        }

                        // The second half of the block works out closing stock from the values now
                        // on the sheet. so4 is the stock G and so3 the used-range count N.
                        to = sView.Cells[(int)iRow - 1, idxCol_tongSoSuDung_denSo].Text;
                        mauBlc = ConvertHelpers.ConvertCellValueToText(sView, (int)iRow - 1, idxCol_tongSoSuDung_cong);
                        ton = ConvertHelpers.ConvertCellValueToText(sView, (int)iRow - 1, idxCol_soTonMuaTrKy_tongSo);
                        so4 = ConvertHelpers.ConvertToInt(ton, 0);
                        so3 = ConvertHelpers.ConvertToInt(mauBlc, 0);
                        // Stock fully consumed: when G equals N and something was used or removed,
                        // the closing range is blanked and Z shows 0, since so7 = so4 - so3 = 0.
                        if (so4 == so3 && so5 + so2 + so1 + so > 0)
                        {
                            so7 = so4 - so3;
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_tuSo].Text = "";
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_denSo].Text = "";
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_soLuong].Text = so7.ToString();
                        }
                        else if (so4 > so3 && so5 + so2 + so1 + so > 0)
                        {
                            // Stock left over: the closing range starts right after the used
                            // range. For example, G = 50, N = 20 and so6 = 120 give so7 = 30, X =
                            // 121, Y = 150 and Z = 30. If getTusoDenso returned the sentinel, so6
                            // is still 0, so the range starts at 1.
                            so7 = so4 - so3;
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_tuSo].Text = GeneralFunctions.FormatSoHD((so6 + 1).ToString());
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_denSo].Text = GeneralFunctions.FormatSoHD((so6 + so7).ToString());
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_soLuong].Text = so7.ToString();
                        }
                        else if (so4 > so3 && so5 + so2 + so1 + so > 0 && string.IsNullOrEmpty(mauS) && string.IsNullOrEmpty(mauSo))
                        {
                            so7 = so4;
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_tuSo].Text = GeneralFunctions.FormatSoHD(muaS);
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_denSo].Text = GeneralFunctions.FormatSoHD(muaSo);
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_soLuong].Text = so7.ToString();
                        }
                        else if (so4 > so3 && so5 + so2 + so1 + so == 0 && string.IsNullOrEmpty(muaS)&& string.IsNullOrEmpty(muaSo))
                        {
                            // Nothing used or removed and no purchase this period: the whole
                            // opening range H..I is carried forward as closing stock with count G.
                            so7 = so4;
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_tuSo].Text = GeneralFunctions.FormatSoHD(mauS);
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_denSo].Text = GeneralFunctions.FormatSoHD(mauSo);
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_soLuong].Text = so7.ToString();
                        }
                        else
                        {
                            // Every other combination goes here, for example nothing used while a
                            // purchase range exists, or G below N with something used. The
                            // purchased range J..K is copied into X..Y with count G, and the
                            // fourth block may still blank it.
                            so7 = so4;
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_tuSo].Text = GeneralFunctions.FormatSoHD(muaS);
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_denSo].Text = GeneralFunctions.FormatSoHD(muaSo);
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_soLuong].Text = so7.ToString();
                        }
                    }
                    // The second block handles the three removal-numbers columns and the used
                    // count. It turns the edited numbers list into a count, then recomputes the
                    // used range and the leftover closing stock from the refreshed counts.
                    if ((iCol - 1) == idxCol_xoaBo_so || (iCol - 1) == idxCol_mat_so || (iCol - 1) == idxCol_huy_so || (iCol - 1) == idxCol_soDaSDung)
                    {
                        string hd = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        string sl = "0";
                        // GetSoLuongHD converts a numbers list into the count of receipts it
                        // covers, returned as text and written as is.
                        sl = GeneralFunctions.GetSoLuongHD(hd);
                        // Each numbers column has its own count column: R feeds Q, T feeds S and V
                        // feeds U. An edit to P matches none of the three.
                        if ((iCol - 1) == idxCol_xoaBo_so)
                        {
                            sView.Cells[(int)iRow - 1, idxCol_xoaBo_soLuong].Text = sl;
                        }
                        if ((iCol - 1) == idxCol_mat_so)
                        {
                            sView.Cells[(int)iRow - 1, idxCol_mat_soLuong].Text = sl;
                        }
                        if ((iCol - 1) == idxCol_huy_so)
                        {
                            sView.Cells[(int)iRow - 1, idxCol_huy_soLuong].Text = sl;
                        }

                        // The four counts are reread after the write above, so the count just
                        // computed takes part in the sum.
                        string soHDXoa = ConvertHelpers.ConvertCellValueToText(sView, (int)iRow - 1, idxCol_soDaSDung);
                        string soLuongXoa = ConvertHelpers.ConvertCellValueToText(sView, (int)iRow - 1, idxCol_xoaBo_soLuong);
                        string soLuongMat = ConvertHelpers.ConvertCellValueToText(sView, (int)iRow - 1, idxCol_mat_soLuong);
                        string soLuongHuy = ConvertHelpers.ConvertCellValueToText(sView, (int)iRow - 1, idxCol_huy_soLuong);
                        so = ConvertHelpers.ConvertToInt(soHDXoa, 0);
                        so1 = ConvertHelpers.ConvertToInt(soLuongXoa, 0);
                        so2 = ConvertHelpers.ConvertToInt(soLuongMat, 0);
                        so5 = ConvertHelpers.ConvertToInt(soLuongHuy, 0);
                        if (so5 + so2 + so1 + so > 0)
                        {
                            // L is set from cot[0] unless it is the sentinel. Either way so6 is
                            // then computed from whatever L now shows, so an unchanged L still
                            // yields M = L + N - 1.
                            if (!cot[0].Equals("-1"))
                            {
                                sView.Cells[(int)iRow - 1, idxCol_tongSoSuDung_tuSo].Text = GeneralFunctions.FormatSoHD(cot[0]);
                            }
                            string mauS = sView.Cells[(int)iRow - 1, idxCol_tongSoSuDung_tuSo].Text;
                            mauBlc = ConvertHelpers.ConvertCellValueToText(sView, (int)iRow - 1, idxCol_tongSoSuDung_cong);
                            // Example: L shows 101 and N is 20, so so6 = 120 and M becomes 120
                            // after FormatSoHD.
                            so6 = ConvertHelpers.ConvertToInt(mauS, 0) + ConvertHelpers.ConvertToInt(mauBlc, 0) - 1;
                            to = so6.ToString();
                            sView.Cells[(int)iRow - 1, idxCol_tongSoSuDung_denSo].Text = GeneralFunctions.FormatSoHD(to);
                        }
                        else
                        {
                            // With nothing used or removed, both ends of the used range are
                            // cleared.
                            sView.Cells[(int)iRow - 1, idxCol_tongSoSuDung_denSo].Text = "";
                            sView.Cells[(int)iRow - 1, idxCol_tongSoSuDung_tuSo].Text = "";
                        }
                        // G and N are reread because the first block may have just rewritten G.
                        ton = ConvertHelpers.ConvertCellValueToText(sView, (int)iRow - 1, idxCol_soTonMuaTrKy_tongSo);
                        mauBlc = ConvertHelpers.ConvertCellValueToText(sView, (int)iRow - 1, idxCol_tongSoSuDung_cong);
                        so4 = ConvertHelpers.ConvertToInt(ton, 0);
                        so3 = ConvertHelpers.ConvertToInt(mauBlc, 0);
                        // Only the leftover case is recomputed here. When G equals N or is below
                        // it, the closing cells keep the first block's values until the fourth
                        // block runs.
                        if (so4 > so3 && so5 + so2 + so1 + so > 0)
                        {
                            so7 = so4 - so3;
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_tuSo].Text = GeneralFunctions.FormatSoHD((so6 + 1).ToString());
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_denSo].Text = GeneralFunctions.FormatSoHD((so6 + so7).ToString());
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_soLuong].Text = so7.ToString();
                        }
                    }
                    // The third block runs for the used count P only. It recomputes M from L and N
                    // once more and repeats the leftover closing-stock case, using the removal
                    // sums and so4 left by the second block, which always ran for this column.
                    if ((iCol - 1) == idxCol_soDaSDung)
                    {
                        string mauS = ConvertHelpers.ConvertCellValueToText(sView, (int)iRow - 1, idxCol_tongSoSuDung_tuSo);
                        mauBlc = ConvertHelpers.ConvertCellValueToText(sView, (int)iRow - 1, idxCol_tongSoSuDung_cong);
                        ton = ConvertHelpers.ConvertCellValueToText(sView, (int)iRow - 1, idxCol_soTonMuaTrKy_tongSo);
                        so8 = ConvertHelpers.ConvertToInt(mauS, 0);
                        so3 = ConvertHelpers.ConvertToInt(mauBlc, 0);
                        // Example: L = 101 and N = 20 give so6 = 120. With G = 50, the code
                        // further down sets the closing range to 121..150 and Z to 30.
                        so6 = so8 + so3 - 1;
                        to = so6.ToString();
                        // M is written only when something was used or removed; otherwise both L
                        // and M are cleared, matching the second block.
                        if (so5 + so2 + so1 + so > 0)
                        {
                            sView.Cells[(int)iRow - 1, idxCol_tongSoSuDung_denSo].Text = GeneralFunctions.FormatSoHD(to);
                            // The sentinel test leaves L alone when getTusoDenso found no start,
                            // so a start typed by hand survives.
                            if (!cot[0].Equals("-1"))
                            {
                                sView.Cells[(int)iRow - 1, idxCol_tongSoSuDung_tuSo].Text = GeneralFunctions.FormatSoHD(cot[0]);
                            }
                        }
                        else
                        {
                            sView.Cells[(int)iRow - 1, idxCol_tongSoSuDung_denSo].Text = "";
                            sView.Cells[(int)iRow - 1, idxCol_tongSoSuDung_tuSo].Text = "";
                        }
                        if (so4 > so3 && so5 + so2 + so1 + so > 0)
                        {
                            so7 = so4 - so3;
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_tuSo].Text = GeneralFunctions.FormatSoHD((so6 + 1).ToString());
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_denSo].Text = GeneralFunctions.FormatSoHD((so6 + so7).ToString());
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_soLuong].Text = so7.ToString();
                        }
                    }

                    // The fourth block runs for every range or removal-numbers column except L and
                    // M. In three cases it forces the closing stock to empty with count 0,
                    // overriding what earlier blocks wrote.
                    if ((iCol - 1) == idxCol_soTonDauKy_tuSo
                    || (iCol - 1) == idxCol_soTonDauKy_denSo
                    || (iCol - 1) == idxCol_muaTrongKy_tuSo
                    || (iCol - 1) == idxCol_muaTrongKy_denSo
                    || (iCol - 1) == idxCol_soDaSDung
                    || (iCol - 1) == idxCol_xoaBo_so
                    || (iCol - 1) == idxCol_mat_so
                    || (iCol - 1) == idxCol_huy_so)
                    {
                        ton = ConvertHelpers.ConvertCellValueToText(sView, (int)iRow - 1, idxCol_soTonMuaTrKy_tongSo);
                        mauBlc = ConvertHelpers.ConvertCellValueToText(sView, (int)iRow - 1, idxCol_tongSoSuDung_cong);
                        string soHDXoa = ConvertHelpers.ConvertCellValueToText(sView, (int)iRow - 1, idxCol_soDaSDung);
                        string soLuongXoa = ConvertHelpers.ConvertCellValueToText(sView, (int)iRow - 1, idxCol_xoaBo_soLuong);
                        string soLuongMat = ConvertHelpers.ConvertCellValueToText(sView, (int)iRow - 1, idxCol_mat_soLuong);
                        string soLuongHuy = ConvertHelpers.ConvertCellValueToText(sView, (int)iRow - 1, idxCol_huy_soLuong);
                        // Variables are reassigned here: so4 = G, so = N, so1 = used count P, so5
                        // = cancelled U, so2 = lost S, so6 = deleted Q.
                        so4 = ConvertHelpers.ConvertToInt(ton, 0);
                        so = ConvertHelpers.ConvertToInt(mauBlc, 0);
                        so1 = ConvertHelpers.ConvertToInt(soHDXoa, 0);
                        so5 = ConvertHelpers.ConvertToInt(soLuongHuy, 0);
                        so2 = ConvertHelpers.ConvertToInt(soLuongMat, 0);
                        so6 = ConvertHelpers.ConvertToInt(soLuongXoa, 0);
                        // Everything zero or blank: with no stock and no use, Z shows 0 and the
                        // range is empty.
                        if (so4 + so + so1 + so6 + so5 + so2 == 0)
                        {
                            so = 0;
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_tuSo].Text = "";
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_denSo].Text = "";
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_soLuong].Text = so.ToString();
                        }
                        else if (so4 == so && so1 + so6 + so5 + so2 > 0)
                        {
                            so = 0;
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_tuSo].Text = "";
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_denSo].Text = "";
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_soLuong].Text = so.ToString();
                        }
                        else if (so4 < so)
                        {
                            so = 0;
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_tuSo].Text = "";
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_denSo].Text = "";
                            sView.Cells[(int)iRow - 1, idxCol_tonCuoiKy_soLuong].Text = so.ToString();
                        }
                    }

                    // Template-symbol edits are stored upper-case, so a symbol typed in lower case
                    // is saved and validated in its upper-case form.
                    if ((iCol - 1) == idxCol_KyHieuMau)
                    {
                        string mau = sView.Cells[(int)iRow - 1, idxCol_KyHieuMau].Text;
                        sView.Cells[(int)iRow - 1, idxCol_KyHieuMau].Text = mau.ToUpper();
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Phương thức load dữ liệu khi import dữ liệu từ excel
        /// <summary>
        /// Phương thức load dữ liệu khi import dữ liệu từ excel
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // After an Excel import, CellChange_0 is replayed once per data row, so the derived
            // used and closing columns are recomputed from the imported figures.
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];

                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    // The row is passed 1-based, matching CellChange_0's iRow - 1 convention. The
                    // column argument goes through the same iCol - 1 shift and lands on one of the
                    // purchased-range columns, which is what triggers the recalculation blocks.
                    CellChange_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo,
                        tableInfo.Location.DataLocationTemplateRowStart + i,
                        idxCol_muaTrongKy_denSo);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, not rethrown. A failure part-way therefore leaves
                // earlier rows recalculated and later rows as imported.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region Phương thức thực hiện load dữ liệu tờ khai
        /// <summary>
        /// Phương thức thực hiện load dữ liệu tờ khai
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // On a new form (IsReadDataFile false) it writes today's date into the report-date
            // cell and carries the prior period's closing stock into new rows. A form read from a
            // data file is left as loaded.
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                // CellId_NgayLapBC holds the column first and the row second, hence the [1], [0]
                // order. The date is written as dd/MM/yyyy, the same pattern checkTKChinh uses
                // when it parses the report date.
                if(!sInfo.IsReadDataFile)
                    sView.Cells[CellId_NgayLapBC[1], CellId_NgayLapBC[0]].Text = DateTime.Now.ToString("dd/MM/yyyy");                
                HTKKCMCTableInfo tInfo = sInfo.Tables[0];
                if (!sInfo.IsReadDataFile)
                {
                    LayGiaTriTonKyTruoc(sView, PeriodInfo, HeaderInfo, ToKhaiInfo);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the form still opens, only without the
                // carried-forward rows.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region Phương thức thực hiện lấy dữ liệu tồn,sinh thêm dòng....
        /// <summary>
        /// Phương thức thực hiện  lấy dữ liệu tồn,sinh thêm dòng....
        /// </summary>
        /// <param name="sViewTK"></param>
        /// <param name="periodInfo"></param>
        /// <param name="tokhaiInfo"></param>
        private void LayGiaTriTonKyTruoc(SheetView sViewTK, HTKKPeriodInfo periodInfo, HTKKHeaderInfo headerInfo, HTKKCMCToKhaiInfo tokhaiInfo)
        {
            // Carries the previous period's closing stock into this form. It finds the earlier
            // data file for the taxpayer, reads the receipt rows that still had a closing range,
            // inserts that many rows below the first data row, and fills them in.
            try
            {
                string nameFile = GeneralFunctions.GetPreperiodFileName_Quy(periodInfo, tokhaiInfo);
                //Neu truong hop khai lan dau khong can lay bien phi
                if (string.IsNullOrEmpty(nameFile)) return;

                // Data files live in one folder per taxpayer code (headerInfo.mst) under
                // DATAFILES. If the folder does not exist, GetFiles throws, and the exception is
                // logged and rethrown.
                string DataFilesDir = HTKKConfig.DATAFILES + @"\" + headerInfo.mst;
                DirectoryInfo dir = new DirectoryInfo(DataFilesDir);
                bool exits = false;
                FileInfo[] fileInfoArr = dir.GetFiles();
                if (fileInfoArr.Length > 0)
                {
                    foreach (FileInfo fileInfo in fileInfoArr)
                    {
                        // Any file whose name merely contains nameFile counts as present, but the
                        // read below opens exactly nameFile + ".xml". A file that only partly
                        // matches therefore leads to a failed load and an empty result.
                        if (fileInfo.Name.Contains(nameFile))
                        {
                            exits = true;
                            break;
                        }
                    }
                }
                // With no matching file, the sheet and table model are left unchanged.
                if (!exits) return;


                HTKKCMCSheetInfo sInfo = tokhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tInfo = sInfo.Tables[0];

                #region Doc du lieu file xml
                List<string> lstCellsPath;
                // Only these seven cell paths are requested. GetRowDataValueInXml finds each one's
                // position in the saved rows, and the dictionaries it returns are keyed by these
                // names.
                lstCellsPath = new List<string>()
                {
                    "maBienLai", "kyHieuMauBienLai", "tenBienLai", "kyHieuBienLai",
                    "tonCuoiKy_tuSo", "tonCuoiKy_denSo", "tonCuoiKy_soLuong"
                };
                // A file that cannot be loaded or parsed comes back as an empty list. No rows are
                // then added, but the first data row still gets sequence number 1 from the last
                // line of this method.
                rowValues = this.GetRowDataValueInXml(DataFilesDir + "\\" + nameFile + ".xml", tInfo, lstCellsPath);
                #endregion
                #region Them du lieu tu file xml vao spread
                int rowSub = tInfo.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < rowValues.Count; i++)
                {
                    // Each pass inserts one row at rowSub, directly below the first data row at
                    // rowSub - 1, and calls addNewDefaultRow so the table model's row list grows
                    // along with the sheet.
                    sViewTK.Rows.Add(rowSub, 1);
                    // -1 for the start column and the column count means whole rows. false copies
                    // formatting as well as data, so each inserted row looks like the row above
                    // it.
                    sViewTK.CopyRange(rowSub - 1, -1, rowSub, -1, 1, -1, false);
                    tInfo.addNewDefaultRow(i + 1);
                }
                // IncrementStaticCell receives the insertion row and the number of rows added, so
                // it can account for the rows that now sit above later static cells.
                sInfo.IncrementStaticCell(rowSub, rowValues.Count);
                // Filling starts at the first data row itself. With 3 prior rows and a zero-based
                // start of 9, rows 9, 10 and 11 get the data, and row 12, the last inserted copy,
                // stays empty with sequence number 4.
                int idxRowStart = rowSub - 1;
                for (int i = 0; i < rowValues.Count; i++)
                {
                    // Sequence numbers are rewritten from 1, so any number the copied row carried
                    // is replaced.
                    sViewTK.Cells[idxRowStart + i, idxCol_SoTT].Text = (i + 1).ToString();
                    sViewTK.Cells[idxRowStart + i, idxCol_MaBienLai].Text = rowValues[i]["maBienLai"];
                    sViewTK.Cells[idxRowStart + i, idxCol_KyHieuMau].Text = rowValues[i]["kyHieuMauBienLai"];
                    sViewTK.Cells[idxRowStart + i, idxCol_TenBienLai].Text = rowValues[i]["tenBienLai"];
                    sViewTK.Cells[idxRowStart + i, idxCol_KyHieuBL].Text = rowValues[i]["kyHieuBienLai"];

                    // The prior closing range becomes this period's opening range in H and I. It
                    // is also copied into the closing columns X and Y, so a row with no activity
                    // already shows its stock carried forward.
                    sViewTK.Cells[idxRowStart + i, idxCol_soTonDauKy_tuSo].Text = rowValues[i]["tonCuoiKy_tuSo"];
                    sViewTK.Cells[idxRowStart + i, idxCol_soTonDauKy_denSo].Text = rowValues[i]["tonCuoiKy_denSo"];
                    // Counts are parsed with ToNumber using '.' as the separator and stored as a
                    // numeric Value rather than Text, both in G and in Z.
                    sViewTK.Cells[idxRowStart + i, idxCol_soTonMuaTrKy_tongSo].Value = ConvertHelpers.ToNumber(rowValues[i]["tonCuoiKy_soLuong"], ".");
                    sViewTK.Cells[idxRowStart + i, idxCol_tonCuoiKy_tuSo].Text = rowValues[i]["tonCuoiKy_tuSo"];
                    sViewTK.Cells[idxRowStart + i, idxCol_tonCuoiKy_denSo].Text = rowValues[i]["tonCuoiKy_denSo"];
                    sViewTK.Cells[idxRowStart + i, idxCol_tonCuoiKy_soLuong].Value = ConvertHelpers.ToNumber(rowValues[i]["tonCuoiKy_soLuong"], ".");

                    Row sRow = sViewTK.Rows[idxRowStart + i];
                    float fHeight = sRow.GetPreferredHeight();
                    // Row height is reset to the preferred height only when it differs by more
                    // than 5 units, so rows with wrapped names become readable without every row
                    // being resized.
                    if (sRow.Height < (fHeight - 5) || sRow.Height > (fHeight + 5)) sRow.Height = fHeight;
                }
                sViewTK.Cells[idxRowStart + rowValues.Count, idxCol_SoTT].Text = (rowValues.Count + 1).ToString();
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Phương thức thực hiện Lấy du lieu file xml tồn kỳ trước
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="tableInfo"></param>
        /// <param name="lstCellPath"></param>
        /// <returns></returns>
        private List<Dictionary<string, string>> GetRowDataValueInXml(string filename, HTKKCMCTableInfo tableInfo, List<string> lstCellPath)
        {
            // Reads a saved form file. The Section whose TableName matches the table holds
            // RowInfo/Cell elements naming each column's Path, and RowData elements whose inner
            // XML is the row's values joined by '###'. It returns one dictionary per kept row,
            // keyed by requested path.
            List<Dictionary<string, string>> rowValues = new List<Dictionary<string, string>>();
            try
            {
                #region Get table pdf in xml file
                XmlDocument doc = new XmlDocument();
                // XmlResolver is cleared, so loading the file does not fetch any external DTD or
                // entity.
                doc.XmlResolver = null;
                doc.Load(filename);
                // The table name is inserted into the XPath unchanged. When no Section matches,
                // xmlTable is null and the SelectNodes call below throws, which the catch turns
                // into an empty result.
                XmlNode xmlTable = doc.SelectSingleNode("Sections/Section[@TableName='" + tableInfo.TableName + "']");
                #endregion
                #region Kiem tra co ton tai cel ky thuat
                XmlNodeList cellInfoNodes = xmlTable.SelectNodes("RowInfo/Cell");
                Dictionary<int, string> dicIdxCell = new Dictionary<int, string>();
                // A Cell's position among RowInfo/Cell is the position of its value in each split
                // RowData. For example, if maBienLai is the second Cell, dicIdxCell[1] is
                // "maBienLai" and arrRowData[1] holds its value.
                for (int idx = 0; idx < cellInfoNodes.Count; idx++)
                {
                    string cellPath = cellInfoNodes[idx].Attributes["Path"].Value;
                    if (lstCellPath.Contains(cellPath))
                    {
                        dicIdxCell.Add(idx, cellPath);
                    }
                    // Every path seen is removed from lstCellPath, the caller's own list. A
                    // duplicate path later in RowInfo is therefore ignored, and the loop stops as
                    // soon as all requested paths are matched.
                    lstCellPath.Remove(cellPath);
                    if (lstCellPath.Count == 0) { break; }
                }

                // If none of the requested paths exists, no RowData is read and an empty list is
                // returned.
                if (dicIdxCell.Count == 0) return rowValues;
                #endregion

                #region doc table pdf gan vào collection
                XmlNodeList rowDataNodes = xmlTable.SelectNodes("RowData");
                for (int i = 0; i < rowDataNodes.Count; i++)
                {
                    Dictionary<string, string> dicRowData = new Dictionary<string, string>();
                    string strIdxSplit = "###";
                    // Splitting with StringSplitOptions.None keeps empty values in their place.
                    // Dropping them would shift every later value onto the wrong column.
                    string[] arrRowData = ConvertHelpers.ConvertToString(rowDataNodes[i].InnerXml).Split(new[] { strIdxSplit }, StringSplitOptions.None);
                    for (int j = 0; j < arrRowData.Length; j++)
                    {
                        // Positions beyond the split length are simply absent from the row
                        // dictionary. If either closing-range path is absent, the test that
                        // follows throws, and the catch returns the rows gathered so far.
                        if (dicIdxCell.ContainsKey(j)) dicRowData.Add(dicIdxCell[j], arrRowData[j]);
                    }
                    //neu khong ton tai tonCuoiKy_tuSo và tonCuoiKy_denSo -> ky này không muạ -> ko hiện
                    if (!dicRowData["tonCuoiKy_tuSo"].Equals("") && !dicRowData["tonCuoiKy_denSo"].Equals("")) rowValues.Add(dicRowData);
                }
                #endregion
                return rowValues;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // On any failure the rows collected up to that point are returned, never null, so
                // callers can always iterate the result.
                return rowValues;
            }
        }

        #endregion
        #region Phương thức kiểm tra dữ liệu cho key press
        /// <summary>
        /// Phương thức kiểm tra dữ liệu cho key press
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="idxSheet"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        /// <param name="e"></param>
        public void KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
        {
            // Filters keystrokes in data rows through CompareKeycode: mode 1 for the opening and
            // purchased boundaries, mode 0 for the deleted, lost and cancelled number lists. Other
            // sheets, rows and columns are not filtered.
            try
            {
                if (idxSheet == 0)
                {
                    SheetView sView = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];

                    // Here idxRow and idxCol are already zero-based, so the row start is shifted
                    // by one and the column indexes are compared directly, without the - 1 used by
                    // the change handlers.
                    int idxRowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    int idxRowEnd = idxRowStart + tableInfo.RowsValues.Count - 1;
                    if (idxRow >= idxRowStart && idxRow <= idxRowEnd)
                    {
                        if (idxCol == this.idxCol_soTonDauKy_tuSo
                                || idxCol == this.idxCol_soTonDauKy_denSo)
                        {
                            GeneralFunctions.CompareKeycode(e, 1);
                        }
                        if (idxCol == this.idxCol_muaTrongKy_tuSo
                             || idxCol == this.idxCol_muaTrongKy_denSo)
                        {
                            GeneralFunctions.CompareKeycode(e, 1);
                        }

                        if (idxCol == this.idxCol_huy_so
                             || idxCol == this.idxCol_mat_so
                            || idxCol == this.idxCol_xoaBo_so)
                        {
                            GeneralFunctions.CompareKeycode(e, 0);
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
        #endregion
        #endregion

        #region Hàm cho ngoài tờ khai
        #region Phương thức thực hiện kiểm tra dữ liệu
        /// <summary>
        /// Phương thức thực hiện kiểm tra dữ liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="levelWarning"></param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Runs the main-sheet check and returns true whenever it completes. Problems are
            // reported only through pink cells and the tab colour set by checkTKChinh, and any
            // exception is logged and rethrown.
            try
            {
                #region Kiem tra tất cả dữ liệu
                checkTKChinh(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                #endregion
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        #region Phương thức kiểm tra dữ liệu tờ khai chính
        /// <summary>
        /// Phương thức kiểm tra dữ liệu tờ khai chính
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning"></param>
        public void checkTKChinh(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Validates every data row and three static cells of sheet 0. For each row it first
            // clears old marks; then, if HaveToValidateRow says the row needs checking, it marks
            // offending cells pink with a message taken from the sheet and raises level to 2. At
            // the end the tab colour reflects level.
            try
            {
                int level = 0;
                // level starts from the caller's entry for sheet 0, or 0 if there is none. It is a
                // local copy, raised to 2 by any error found, and it only drives the tab colour;
                // levelWarning itself is not updated.
                levelWarning.TryGetValue(0, out level);
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                // Rows are addressed zero-based from here on, so idxRowStart + i is the sheet row
                // of data row i.
                int idxRowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                HTKKCMCRowInfo rowInfo = tableInfo.RowsInfo;

                // Message texts are read from fixed cells of the sheet itself through ArrayCellId
                // codes, so editing those template cells changes the wording users see without
                // touching this code.
                string msg = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));// "Bạn phải khai thông tin";
                string messMauS = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16"));
                string messTrung = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_14"));
                string messSoTon = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21"));
                string messSoTon1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22"));
                string messSoTon2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string messSoXoa = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26"));
                string messSoMat = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_27"));
                string messSoHuy = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28"));
                string messSoDaDung = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25"));
                bool isHL = false;
                bool checkempty = false;
                bool checkempty1 = false;
                bool checkempty2 = false;
                double check12 = 0;
                //lưu số tồn đầu trùng
                string[] listTrungDau = GeneralFunctions.checkTrung(winFpSpread, idxRowStart, "H", "I", "B", "D", "E", "F","", false, 1);
                //lưu số mua
                string[] listTrungMua = GeneralFunctions.checkTrung(winFpSpread, idxRowStart, "J", "K", "B", "D", "E", "F","", false, 1);
                //lưu số tồn
                string[] listTrungTon = GeneralFunctions.checkTrung(winFpSpread, idxRowStart, "X", "Y", "B", "D", "E", "F", "", false, 1);

                // Row values fill fixed slots: 0-3 code, name, template symbol, receipt symbol; 4
                // stock G; 5-8 opening and purchased boundaries; 9-11 used range and its count; 12
                // used count; 13-18 removal count and numbers pairs; 19-21 closing range and
                // count; 22-24 stay blank. HaveToValidateRow receives the array in this order, and
                // the array is reused for every row.
                string[] rowValues = new string[25];
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    rowValues[0] = ConvertHelpers.ConvertCellValueToText(sView, idxRowStart + i, idxCol_MaBienLai);
                    rowValues[1] = ConvertHelpers.ConvertCellValueToText(sView, idxRowStart + i, idxCol_TenBienLai);
                    rowValues[2] = ConvertHelpers.ConvertCellValueToText(sView, idxRowStart + i, idxCol_KyHieuMau);
                    rowValues[3] = ConvertHelpers.ConvertCellValueToText(sView, idxRowStart + i, idxCol_KyHieuBL);

                    rowValues[4] = ConvertHelpers.ConvertCellValueToText(sView, idxRowStart + i, idxCol_soTonMuaTrKy_tongSo);

                    rowValues[5] = ConvertHelpers.ConvertCellValueToText(sView, idxRowStart + i, idxCol_soTonDauKy_tuSo);
                    rowValues[6] = ConvertHelpers.ConvertCellValueToText(sView, idxRowStart + i, idxCol_soTonDauKy_denSo);
                    rowValues[7] = ConvertHelpers.ConvertCellValueToText(sView, idxRowStart + i, idxCol_muaTrongKy_tuSo);
                    rowValues[8] = ConvertHelpers.ConvertCellValueToText(sView, idxRowStart + i, idxCol_muaTrongKy_denSo);

                    rowValues[9] = ConvertHelpers.ConvertCellValueToText(sView, idxRowStart + i, idxCol_tongSoSuDung_tuSo);
                    rowValues[10] = ConvertHelpers.ConvertCellValueToText(sView, idxRowStart + i, idxCol_tongSoSuDung_denSo);
                    rowValues[11] = ConvertHelpers.ConvertCellValueToText(sView, idxRowStart + i, idxCol_tongSoSuDung_cong);

                    rowValues[12] = ConvertHelpers.ConvertCellValueToText(sView, idxRowStart + i, idxCol_soDaSDung);

                    rowValues[13] = ConvertHelpers.ConvertCellValueToText(sView, idxRowStart + i, idxCol_xoaBo_soLuong);
                    rowValues[14] = ConvertHelpers.ConvertCellValueToText(sView, idxRowStart + i, idxCol_xoaBo_so);

                    rowValues[15] = ConvertHelpers.ConvertCellValueToText(sView, idxRowStart + i, idxCol_mat_soLuong);
                    rowValues[16] = ConvertHelpers.ConvertCellValueToText(sView, idxRowStart + i, idxCol_mat_so);

                    rowValues[17] = ConvertHelpers.ConvertCellValueToText(sView, idxRowStart + i, idxCol_huy_soLuong);
                    rowValues[18] = ConvertHelpers.ConvertCellValueToText(sView, idxRowStart + i, idxCol_huy_so);

                    rowValues[19] = ConvertHelpers.ConvertCellValueToText(sView, idxRowStart + i, idxCol_tonCuoiKy_tuSo);
                    rowValues[20] = ConvertHelpers.ConvertCellValueToText(sView, idxRowStart + i, idxCol_tonCuoiKy_denSo);
                    rowValues[21] = ConvertHelpers.ConvertCellValueToText(sView, idxRowStart + i, idxCol_tonCuoiKy_soLuong);
                    rowValues[22] = "";
                    rowValues[23] = "";
                    rowValues[24] = "";
                    // When check is false, only the marks are removed, so a row that needs no
                    // checking never keeps a pink cell from an earlier run.
                    bool check = GeneralFunctions.HaveToValidateRow(rowInfo, rowValues);

                    //Không cần kiem tra dòng
                    if (!check)
                    {
                        #region no validate row
                        HTKKFile.RemoveValidate(sView, idxRowStart + i, idxCol_MaBienLai, false);
                        HTKKFile.RemoveValidate(sView, idxRowStart + i, idxCol_TenBienLai, false);
                        HTKKFile.RemoveValidate(sView, idxRowStart + i, idxCol_KyHieuMau, false);
                        HTKKFile.RemoveValidate(sView, idxRowStart + i, idxCol_KyHieuBL, false);

                        HTKKFile.RemoveValidate(sView, idxRowStart + i, idxCol_soTonDauKy_tuSo, false);
                        HTKKFile.RemoveValidate(sView, idxRowStart + i, idxCol_soTonDauKy_denSo, false);
                        HTKKFile.RemoveValidate(sView, idxRowStart + i, idxCol_muaTrongKy_tuSo, false);
                        HTKKFile.RemoveValidate(sView, idxRowStart + i, idxCol_muaTrongKy_denSo, false);

                        HTKKFile.RemoveValidate(sView, idxRowStart + i, idxCol_soDaSDung, false);
                        HTKKFile.RemoveValidate(sView, idxRowStart + i, idxCol_mat_so, false);
                        HTKKFile.RemoveValidate(sView, idxRowStart + i, idxCol_xoaBo_so, false);
                        HTKKFile.RemoveValidate(sView, idxRowStart + i, idxCol_huy_so, false);
                        #endregion
                    }
                    else
                    {
                        #region validate row
                        // Rows that are checked also start clean, so each run reports only the
                        // problems present now.
                        HTKKFile.RemoveValidate(sView, idxRowStart + i, idxCol_MaBienLai,false);
                        HTKKFile.RemoveValidate(sView, idxRowStart + i, idxCol_TenBienLai,false);
                        HTKKFile.RemoveValidate(sView, idxRowStart + i, idxCol_KyHieuMau,false);
                        HTKKFile.RemoveValidate(sView, idxRowStart + i, idxCol_KyHieuBL,false);

                        HTKKFile.RemoveValidate(sView, idxRowStart + i, idxCol_soTonDauKy_tuSo,false);
                        HTKKFile.RemoveValidate(sView, idxRowStart + i, idxCol_soTonDauKy_denSo,false);
                        HTKKFile.RemoveValidate(sView, idxRowStart + i, idxCol_muaTrongKy_tuSo,false);
                        HTKKFile.RemoveValidate(sView, idxRowStart + i, idxCol_muaTrongKy_denSo,false);

                        HTKKFile.RemoveValidate(sView, idxRowStart + i, idxCol_soDaSDung,false);
                        HTKKFile.RemoveValidate(sView, idxRowStart + i, idxCol_mat_so,false);
                        HTKKFile.RemoveValidate(sView, idxRowStart + i, idxCol_xoaBo_so,false);
                        HTKKFile.RemoveValidate(sView, idxRowStart + i, idxCol_huy_so,false);

                        //to mau va den tru xoa mat huy luon phải bằng so lần phat hành
                        Color cl = sView.Cells[idxRowStart + i, idxCol_tonCuoiKy_soLuong].BackColor;
                        // The closing-range cells take the background of the closing-count cell
                        // and lose any note. RemoveValidate is not called for them, so this is how
                        // their old marks are cleared.
                        sView.Cells[idxRowStart + i, idxCol_tonCuoiKy_tuSo].BackColor = cl;
                        sView.Cells[idxRowStart + i, idxCol_tonCuoiKy_tuSo].Note = "";
                        sView.Cells[idxRowStart + i, idxCol_tonCuoiKy_denSo].BackColor = cl;
                        sView.Cells[idxRowStart + i, idxCol_tonCuoiKy_denSo].Note = "";

                        #region Kiem tra cac cot du lieu co rong khong?
                        //Kiểm tra dòng có rỗng hay không
                        if (HTKKFormater.isNullString(rowValues[0]))
                        {
                            // Each blank identity field gets the generic E_13 message. Later
                            // checks on the same row still run, so one row can collect several
                            // marks.
                            HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_MaBienLai,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                            level = 2;
                        }
                        if (HTKKFormater.isNullString(rowValues[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_TenBienLai,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                            level = 2;
                        }

                        if (HTKKFormater.isNullString(rowValues[2]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_KyHieuMau,
                           HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                            level = 2;
                        }
                        else
                        {
                            // Element 0 of the catalogue entry for the code goes to CheckMauSoBLP
                            // together with the template symbol and the code. A code that is not
                            // in dicBLP, including a blank one, throws here; the exception is
                            // logged and rethrown, ending the whole check.
                            string isHD = this.dicBLP[rowValues[0]][0];
                            string result = GeneralFunctions.CheckMauSoBLP(rowValues[2], isHD,rowValues[0]);
                            // Result "1" marks the template symbol with E_17. Results "2" and any
                            // other value lead to the receipt-symbol tests below.
                            if (result.Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_KyHieuMau,
                               HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")));
                                level = 2;
                            }
                            else if (result.Equals("2"))
                            {
                                // For result "2", the receipt symbol must end in 'E'. If it does,
                                // CheckSoLienBLPDT returning "3" marks E_53; if it does not, E_18
                                // is shown. An empty receipt symbol skips both and is caught by
                                // the blank check further down.
                                if (rowValues[3].Length > 0)
                                {
                                    if (rowValues[3].Substring(rowValues[3].Length - 1).Equals("E"))
                                    {
                                        if (GeneralFunctions.CheckSoLienBLPDT(rowValues[2], rowValues[0], rowValues[3]).Equals("3"))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_KyHieuMau,
                                            HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_53")));
                                            level = 2;
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_KyHieuMau,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18")));
                                        level = 2;
                                    }
                                }
                            }
                            else
                            {
                                // For any other result only the 'E'-ending test applies, so a
                                // symbol that does not end in 'E' passes here.
                                if (rowValues[3].Length > 0)
                                {
                                    if (rowValues[3].Substring(rowValues[3].Length - 1).Equals("E"))
                                    {
                                        if (GeneralFunctions.CheckSoLienBLPDT(rowValues[2],rowValues[0],rowValues[3]).Equals("3"))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_KyHieuMau,
                                            HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_53")));
                                            level = 2;
                                        }
                                    }
                                }
                            }
                        }

                        if (HTKKFormater.isNullString(rowValues[3]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_KyHieuBL,
                               HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                            level = 2;
                        }
                        else
                        {
                            // CheckSoBLP gets a flag that is true when the period end date, parsed
                            // exactly as dd/MM/yyyy, falls on or after the fixed cutoff written in
                            // this line. A DenNgay in any other format throws ParseExact's
                            // FormatException.
                            string result = GeneralFunctions.CheckSoBLP(rowValues[3], rowValues[0],DateTime.ParseExact(PeriodInfo.DenNgay, "dd/MM/yyyy", CultureInfo.InvariantCulture)>= new DateTime(2017,1,1));
                            if (result.Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_KyHieuBL,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")));
                                level = 2;
                            }
                            else if(result.Equals("2"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_KyHieuBL,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));
                                level = 2;
                            }
                        }
                        string[] arrKq = new string[4];
                        // checkSoTonSoPH inspects the opening range (slots 5 and 6) and the
                        // purchased range (7 and 8). Element 0 decides which status is read: "1"
                        // the opening status in element 1, "2" the purchased status in element 2,
                        // "3" both plus element 3. In a status, "1" marks the from cell, "2" the
                        // to cell, "3" both, and "4" leads to the removal-list checks.
                        arrKq = GeneralFunctions.checkSoTonSoPH(rowValues[5], rowValues[6], rowValues[7], rowValues[8]);
                        if (arrKq[0].Equals("1"))
                        {
                            if (arrKq[1].Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_soTonDauKy_tuSo,
                                msg);
                                level = 2;
                            }
                            else if (arrKq[1].Equals("2"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_soTonDauKy_denSo,
                                msg);
                                level = 2;
                            }
                            else if (arrKq[1].Equals("3"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_soTonDauKy_tuSo,
                                messMauS);
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_soTonDauKy_denSo,
                                messMauS);
                                level = 2;
                            }
                            else if (arrKq[1].Equals("4"))//chú ý
                            {
                                //tồn đầu _ kiểm tra dòng đã hủy bỏ xóa mất có không
                                isHL = GeneralFunctions.isDuLieuHL(rowValues[14]);
                                // The same pattern repeats for each removal list R, T and V. A
                                // non-empty list that isDuLieuHL rejects gets messSoTon2. An
                                // accepted list is checked with checkHDXoa against the used range
                                // L..M, only when both ends are filled, and "-1" gets messSoTon1.
                                if (!HTKKFormater.isNullString(rowValues[14]))
                                {
                                    if (isHL)
                                    {
                                        //kiểm tra số có trong hd gốc không
                                        if (!HTKKFormater.isNullString(rowValues[9]) && !HTKKFormater.isNullString(rowValues[10]))
                                        {
                                            string kq = GeneralFunctions.checkHDXoa(rowValues[9], rowValues[10], rowValues[14]);
                                            if (kq.Equals("-1"))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_xoaBo_so,
                                                    messSoTon1);
                                                level = 2;
                                                // The flag set here stops the overlap check further
                                                // down, so a list already reported as lying outside
                                                // the used range is not reported again as
                                                // overlapping.
                                                checkempty1 = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_xoaBo_so,
                                                messSoTon2);
                                        level = 2;
                                    }
                                }
                                isHL = GeneralFunctions.isDuLieuHL(rowValues[16]);
                                if (!HTKKFormater.isNullString(rowValues[16]))
                                {
                                    if (isHL)
                                    {
                                        if (!HTKKFormater.isNullString(rowValues[9]) && !HTKKFormater.isNullString(rowValues[10]))
                                        {
                                            string kq = GeneralFunctions.checkHDXoa(rowValues[9], rowValues[10], rowValues[16]);
                                            if (kq.Equals("-1"))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_mat_so,
                                                    messSoTon1);
                                                level = 2;
                                                checkempty = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_mat_so,
                                                messSoTon2);
                                        level = 2;
                                    }
                                }
                                isHL = GeneralFunctions.isDuLieuHL(rowValues[18]);
                                if (!HTKKFormater.isNullString(rowValues[18]))
                                {
                                    if (isHL)
                                    {
                                        if (!HTKKFormater.isNullString(rowValues[9]) && !HTKKFormater.isNullString(rowValues[10]))
                                        {
                                            string kq = GeneralFunctions.checkHDXoa(rowValues[9], rowValues[10], rowValues[18]);
                                            if (kq.Equals("-1"))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_huy_so,
                                                    messSoTon1);
                                                level = 2;
                                                checkempty2 = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_huy_so,
                                               messSoTon2);
                                        level = 2;
                                    }
                                }
                                // The overlap check runs only when at least one removal list is
                                // filled and none of the three flags is set.
                                if ((!HTKKFormater.isNullString(rowValues[14]) || !HTKKFormater.isNullString(rowValues[16]) || !HTKKFormater.isNullString(rowValues[18])) && !checkempty && !checkempty1 && !checkempty2)
                                {
                                    // checkTrungXoa compares the deleted, lost and cancelled
                                    // lists. "1" marks R and T, "2" marks R and V, "3" marks V and
                                    // T, and "4" marks all three.
                                    string kq = GeneralFunctions.checkTrungXoa(rowValues[14], rowValues[16], rowValues[18]);
                                    if (kq.Equals("1"))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_xoaBo_so,
                                                messSoTon1);
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_mat_so,
                                                messSoTon1);
                                        level = 2;
                                    }
                                    else if (kq.Equals("2"))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_xoaBo_so,
                                            messSoTon1);
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_huy_so,
                                                messSoTon1);
                                        level = 2;
                                    }
                                    else if (kq.Equals("3"))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_huy_so,
                                                messSoTon1);
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_mat_so,
                                                messSoTon1);
                                        level = 2;
                                    }
                                    else if (kq.Equals("4"))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_xoaBo_so,
                                                messSoTon1);
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_mat_so,
                                                messSoTon1);
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_huy_so,
                                                messSoTon1);
                                        level = 2;
                                    }
                                }
                            }
                        }
                        else if (arrKq[0].Equals("2"))
                        {
                            // The purchased-only branch mirrors the opening-only branch above,
                            // reading the purchased status in element 2 instead of element 1.
                            if (arrKq[2].Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_muaTrongKy_tuSo,
                                msg);
                                level = 2;
                            }
                            else if (arrKq[2].Equals("2"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_muaTrongKy_denSo,
                                msg);
                                level = 2;
                            }
                            else if (arrKq[2].Equals("3"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_muaTrongKy_tuSo,
                                messMauS);
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_muaTrongKy_denSo,
                                messMauS);
                                level = 2;
                            }
                            else if (arrKq[2].Equals("4"))//chú ý
                            {
                                //tồn đầu _ kiểm tra dòng đã hủy bỏ xóa mất có không
                                isHL = GeneralFunctions.isDuLieuHL(rowValues[14]);
                                // Same removal-list checks as the opening-only branch, but every
                                // failure here sets the single checkempty flag.
                                if (!HTKKFormater.isNullString(rowValues[14]))
                                {
                                    if (isHL)
                                    {
                                        if (!HTKKFormater.isNullString(rowValues[9]) && !HTKKFormater.isNullString(rowValues[10]))
                                        {
                                            //kiểm tra số có trong hd gốc không
                                            string kq = GeneralFunctions.checkHDXoa(rowValues[9], rowValues[10], rowValues[14]);
                                            if (kq.Equals("-1"))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_xoaBo_so,
                                                    messSoTon1);
                                                level = 2;
                                                checkempty = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_xoaBo_so,
                                                messSoTon2);
                                        level = 2;
                                    }
                                }
                                isHL = GeneralFunctions.isDuLieuHL(rowValues[16]);
                                if (!HTKKFormater.isNullString(rowValues[16]))
                                {
                                    if (isHL)
                                    {
                                        if (!HTKKFormater.isNullString(rowValues[9]) && !HTKKFormater.isNullString(rowValues[10]))
                                        {
                                            string kq = GeneralFunctions.checkHDXoa(rowValues[9], rowValues[10], rowValues[16]);
                                            if (kq.Equals("-1"))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_mat_so,
                                                    messSoTon1);
                                                level = 2;
                                                checkempty = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_mat_so,
                                                messSoTon2);
                                        level = 2;
                                    }
                                }
                                isHL = GeneralFunctions.isDuLieuHL(rowValues[18]);
                                if (!HTKKFormater.isNullString(rowValues[18]))
                                {
                                    if (isHL)
                                    {
                                        if (!HTKKFormater.isNullString(rowValues[9]) && !HTKKFormater.isNullString(rowValues[10]))
                                        {
                                            string kq = GeneralFunctions.checkHDXoa(rowValues[9], rowValues[10], rowValues[18]);
                                            if (kq.Equals("-1"))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_huy_so,
                                                    messSoTon1);
                                                level = 2;
                                                checkempty = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_huy_so,
                                               messSoTon2);
                                        level = 2;
                                    }
                                }
                                if ((!HTKKFormater.isNullString(rowValues[14]) || !HTKKFormater.isNullString(rowValues[16]) || !HTKKFormater.isNullString(rowValues[18])) && !checkempty && !checkempty1 && !checkempty2)
                                {
                                    string kq = GeneralFunctions.checkTrungXoa(rowValues[14], rowValues[16], rowValues[18]);
                                    if (kq.Equals("1"))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_xoaBo_so,
                                                messSoTon1);
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_mat_so,
                                                messSoTon1);
                                        level = 2;
                                    }
                                    else if (kq.Equals("2"))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_xoaBo_so,
                                            messSoTon1);
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_huy_so,
                                                messSoTon1);
                                        level = 2;
                                    }
                                    else if (kq.Equals("3"))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_huy_so,
                                                messSoTon1);
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_mat_so,
                                                messSoTon1);
                                        level = 2;
                                    }
                                    else if (kq.Equals("4"))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_xoaBo_so,
                                                messSoTon1);
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_mat_so,
                                                messSoTon1);
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_huy_so,
                                                messSoTon1);
                                        level = 2;
                                    }
                                }
                            }
                        }
                        else if (arrKq[0].Equals("3"))
                        {
                            // When both ranges are reported, the opening and purchased statuses
                            // are checked independently. Under status "3" the purchased pair is
                            // marked with msg rather than messMauS.
                            if (arrKq[1].Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_soTonDauKy_tuSo,
                                msg);
                                level = 2;
                            }
                            else if (arrKq[1].Equals("2"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_soTonDauKy_denSo,
                                msg);
                                level = 2;
                            }
                            else if (arrKq[1].Equals("3"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_soTonDauKy_tuSo,
                                messMauS);
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_soTonDauKy_denSo,
                                messMauS);
                                level = 2;
                            }

                            if (arrKq[2].Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_muaTrongKy_tuSo,
                                msg);
                                level = 2;
                            }
                            else if (arrKq[2].Equals("2"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_muaTrongKy_denSo,
                                msg);
                                level = 2;
                            }
                            else if (arrKq[2].Equals("3"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_muaTrongKy_tuSo,
                                msg);
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_muaTrongKy_denSo,
                                msg);
                                level = 2;
                            }
                            if (arrKq[3].Equals("1"))
                            {
                                if(!rowValues[6].Equals("0000000"))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_soTonDauKy_denSo,
                                    messSoTon);
                                    HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_muaTrongKy_tuSo,
                                    messSoTon);
                                    level = 2;
                                }
                                
                            }
                            // Here the removal-list checks run only when both statuses are "4",
                            // not when just one of them is.
                            if (arrKq[1].Equals("4") && arrKq[2].Equals("4"))
                            {
                                //tồn đầu _ kiểm tra dòng đã hủy bỏ xóa mất có không
                                isHL = GeneralFunctions.isDuLieuHL(rowValues[14]);
                                if (!HTKKFormater.isNullString(rowValues[14]))
                                {
                                    if (isHL)
                                    {
                                        if (!HTKKFormater.isNullString(rowValues[9]) && !HTKKFormater.isNullString(rowValues[10]))
                                        {
                                            string kq = GeneralFunctions.checkHDXoa(rowValues[9], rowValues[10], rowValues[14]);
                                            if (kq.Equals("-1"))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_xoaBo_so,
                                                    messSoTon1);
                                                level = 2;
                                                checkempty = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_xoaBo_so,
                                                messSoTon2);
                                        level = 2;
                                    }
                                }
                                isHL = GeneralFunctions.isDuLieuHL(rowValues[16]);
                                if (!HTKKFormater.isNullString(rowValues[16]))
                                {
                                    if (isHL)
                                    {
                                        if (!HTKKFormater.isNullString(rowValues[9]) && !HTKKFormater.isNullString(rowValues[10]))
                                        {
                                            string kq = GeneralFunctions.checkHDXoa(rowValues[9], rowValues[10], rowValues[16]);
                                            if (kq.Equals("-1"))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_mat_so,
                                                    messSoTon1);
                                                level = 2;
                                                checkempty = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_mat_so,
                                                messSoTon2);
                                        level = 2;
                                    }
                                }
                                isHL = GeneralFunctions.isDuLieuHL(rowValues[18]);
                                if (!HTKKFormater.isNullString(rowValues[18]))
                                {
                                    if (isHL)
                                    {
                                        if (!HTKKFormater.isNullString(rowValues[9]) && !HTKKFormater.isNullString(rowValues[10]))
                                        {
                                            string kq = GeneralFunctions.checkHDXoa(rowValues[9], rowValues[10], rowValues[18]);
                                            if (kq.Equals("-1"))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_huy_so,
                                                    messSoTon1);
                                                level = 2;
                                                checkempty = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_huy_so,
                                               messSoTon2);
                                        level = 2;
                                    }
                                }
                                if ((!HTKKFormater.isNullString(rowValues[14]) || !HTKKFormater.isNullString(rowValues[16]) || !HTKKFormater.isNullString(rowValues[18])) && !checkempty && !checkempty1 && !checkempty2)
                                {
                                    string kq = GeneralFunctions.checkTrungXoa(rowValues[14], rowValues[16], rowValues[18]);
                                    if (kq.Equals("1"))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_xoaBo_so,
                                                messSoTon1);
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_mat_so,
                                                messSoTon1);
                                        level = 2;
                                    }
                                    else if (kq.Equals("2"))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_xoaBo_so,
                                            messSoTon1);
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_huy_so,
                                                messSoTon1);
                                        level = 2;
                                    }
                                    else if (kq.Equals("3"))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_huy_so,
                                                messSoTon1);
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_mat_so,
                                                messSoTon1);
                                        level = 2;
                                    }
                                    else if (kq.Equals("4"))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_xoaBo_so,
                                                messSoTon1);
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_mat_so,
                                                messSoTon1);
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_huy_so,
                                                messSoTon1);
                                        level = 2;
                                    }
                                }
                            }
                        }

                        //so da sd phải nhỏ hơn so ton.
                        double dTon = ConvertHelpers.ConvertToDouble(rowValues[4]);
                        // The used count in P may not exceed the stock in G; both are compared as
                        // doubles. For example, G = 50 and P = 60 marks P with E_24.
                        if (ConvertHelpers.ConvertToDouble(rowValues[12]) > dTon)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_soDaSDung,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")));
                            level = 2;
                        }

                        //so xóa bỏ/hủy/mất phải nhỏ hơn bằng so  tồn
                        if (!HTKKFormater.isNullString(rowValues[14]))
                        {
                            // Each non-empty removal list is turned into a count with GetSoLuongHD
                            // and compared with G. A list covering 60 numbers against a stock of
                            // 50 gets its own message: messSoXoa, messSoMat or messSoHuy.
                            check12 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetSoLuongHD(rowValues[14]));
                            if (check12 > dTon)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_xoaBo_so, messSoXoa);
                                level = 2;
                            }
                        }
                        if (!HTKKFormater.isNullString(rowValues[16]))
                        {
                            check12 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetSoLuongHD(rowValues[16]));
                            if (check12 > dTon)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_mat_so, messSoMat);
                                level = 2;
                            }
                        }
                        if (!HTKKFormater.isNullString(rowValues[18]))
                        {
                            check12 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetSoLuongHD(rowValues[18]));
                            if (check12 > dTon)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_huy_so, messSoHuy);
                                level = 2;
                            }
                        }

                        //so huy xoa mất phai be hon so tong bien lai
                        if (ConvertHelpers.ConvertToDouble(rowValues[11]) > dTon)
                        {
                            // When the used-range count N (slot 11) exceeds G, each filled one of
                            // P, R, T and V is marked with messSoDaDung. The row counts as an
                            // error even if all four are empty.
                            if (!HTKKFormater.isNullString(rowValues[12]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_soDaSDung, messSoDaDung);
                            }
                            if (!HTKKFormater.isNullString(rowValues[14]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_xoaBo_so, messSoDaDung);
                            }
                            if (!HTKKFormater.isNullString(rowValues[16]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_mat_so, messSoDaDung);
                            }
                            if (!HTKKFormater.isNullString(rowValues[18]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_huy_so, messSoDaDung);
                            }
                            level = 2;
                        }

                        #endregion
                        #region Kiem tra co bi trung k?
                        #region ton_dau
                        // A duplicate is reported only when both ends of the range are filled, so
                        // a half-entered range is never marked as repeated.
                        if (!HTKKFormater.isNullString(rowValues[5]) && !HTKKFormater.isNullString(rowValues[6]))
                        {
                            // checkTrung ran once before the loop over column pairs H/I, J/K and
                            // X/Y, with B, D, E and F passed as further columns. Its result holds
                            // row indexes that are compared with this row's zero-based index, and
                            // a result with one element or fewer is treated as no duplicates.
                            if (listTrungDau.Length > 1)
                            {
                                for (int k = 0; k < listTrungDau.Length; k++)
                                {
                                    if ((idxRowStart + i) == System.Convert.ToInt32(listTrungDau[k]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_soTonDauKy_tuSo,
                                        messTrung);
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_soTonDauKy_denSo,
                                        messTrung);
                                        level = 2;
                                        break;
                                    }
                                }
                            }
                        }
                        #endregion
                        #region mua_tk
                        if (!HTKKFormater.isNullString(rowValues[7]) && !HTKKFormater.isNullString(rowValues[8]))
                        {
                            if (listTrungMua.Length > 1)
                            {
                                for (int k = 0; k < listTrungMua.Length; k++)
                                {
                                    if ((idxRowStart + i) == System.Convert.ToInt32(listTrungMua[k]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_muaTrongKy_tuSo,
                                        messTrung);
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_muaTrongKy_denSo,
                                        messTrung);
                                        level = 2;
                                        break;
                                    }
                                }
                            }
                        }
                        #endregion
                        #region ton_cuoi
                        if (!HTKKFormater.isNullString(rowValues[19]) && !HTKKFormater.isNullString(rowValues[20]))
                        {
                            if (listTrungTon.Length > 1)
                            {
                                for (int k = 0; k < listTrungTon.Length; k++)
                                {
                                    if ((idxRowStart + i) == System.Convert.ToInt32(listTrungTon[k]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_tonCuoiKy_tuSo,
                                        messTrung);
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, idxCol_tonCuoiKy_denSo,
                                        messTrung);
                                        level = 2;
                                        break;
                                    }
                                }
                            }
                        }
                        #endregion
                        #endregion
                        #region Kiem tra su lieu nhap co bang khong
                        // ToIntOrDefault is given -1 as the fallback, so only a boundary that
                        // converts to exactly 0 is flagged with E_54.
                        if (ConvertHelpers.ToIntOrDefault(rowValues[5], -1) == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, this.idxCol_soTonDauKy_tuSo,
                                        HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_54")));
                            level = 2;
                        }
                        if (ConvertHelpers.ToIntOrDefault(rowValues[6], -1) == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, this.idxCol_soTonDauKy_denSo,
                                        HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_54")));
                            level = 2;
                        }
                        if (ConvertHelpers.ToIntOrDefault(rowValues[7], -1) == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, this.idxCol_muaTrongKy_tuSo,
                                        HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_54")));
                            level = 2;
                        }
                        if (ConvertHelpers.ToIntOrDefault(rowValues[8], -1) == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxRowStart + i, this.idxCol_muaTrongKy_denSo,
                                        HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_54")));
                            level = 2;
                        }
                        #endregion
                        #endregion
                    }
                }
                #region Kiem tra co bi rỗng khong

                List<HTKKCMCCellInfo> caiNay = sheetInfo.StaticCells;
                // The report-date cell is looked up by path among the static cells. CellTemplate
                // indexes are 1-based, hence the - 1 on both.
                HTKKCMCCellInfo cell = caiNay.Find(info => info.Path.Equals(pathCellNgayBaoCao));
                string sCellVal = sView.Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Text.Trim();
                if (String.IsNullOrEmpty(sCellVal))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1
                           , HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                    level = 2;
                }
                else
                {
                    DateTime val;
                    // The date is parsed as dd/MM/yyyy. A date after the current moment gets E_19,
                    // and one before the period start TuNgay gets E_29. Only a date inside that
                    // window has its mark cleared.
                    HTKKFormater.IsDateTime(sCellVal, "dd/MM/yyyy", out val);
                    if (DateTime.Compare(val, DateTime.Now) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1
                           , HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19")));
                        level = 2;
                    }
                    else if (DateTime.Compare(val, DateTime.ParseExact(PeriodInfo.TuNgay, "dd/MM/yyyy",
                        CultureInfo.CurrentCulture)) < 0)
                    {

                        HTKKFile.SetNodeBackGroundPink(sView, cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1
                           , HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29")));
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1, false);
                    }
                }

                List<HTKKCMCCellInfo> caiNay1 = sheetInfo.StaticCells;
                HTKKCMCCellInfo cell1 = caiNay1.Find(info => info.Path.Equals(pathCellNguoiDaiDien));
                // The representative and preparer cells are checked only when the form defines
                // them. A blank one is marked E_13, and a filled one is cleared.
                if (cell1 != null)
                {
                    string sCellVal1 = sView.Cells[cell1.CellTemplate.RowIndex - 1, cell1.CellTemplate.ColIndex - 1].Text.Trim();
                    if (HTKKFormater.isNullString(sCellVal1))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cell1.CellTemplate.RowIndex - 1, cell1.CellTemplate.ColIndex - 1
                               , HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        level = 2;
                    }
                    else HTKKFile.RemoveValidate(sView, cell1.CellTemplate.RowIndex - 1, cell1.CellTemplate.ColIndex - 1, false);
                }

                List<HTKKCMCCellInfo> caiNay2 = sheetInfo.StaticCells;
                HTKKCMCCellInfo cell2 = caiNay2.Find(info => info.Path.Equals(pathCellNguoiLapBieu));
                if (cell2 != null)
                {
                    string sCellVal2 = sView.Cells[cell2.CellTemplate.RowIndex - 1, cell2.CellTemplate.ColIndex - 1].Text.Trim();
                    if (HTKKFormater.isNullString(sCellVal2))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cell2.CellTemplate.RowIndex - 1, cell2.CellTemplate.ColIndex - 1
                               , HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        level = 2;
                    }
                    else HTKKFile.RemoveValidate(sView, cell2.CellTemplate.RowIndex - 1, cell2.CellTemplate.ColIndex - 1, false);
                }
                #endregion

                // level is never set to 1 in this method, so the yellow tab appears only when the
                // caller passed 1 in levelWarning and no error was found.
                if (level == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        #region Phương thức lấy danh mục Biên Lai Phi
        /// <summary>
        /// Phương thức lấy danh mục Biên Lai Phi
        /// </summary>
        /// <param name="pathFile"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDMBienLaiPhi(string pathFile, HTKKPeriodInfo PeriodInfo)
        {
            // Loads the receipt catalogue from an XML file of Item elements. Each Item's Value
            // attribute holds fields separated by '###', and field 1 is the receipt code that keys
            // both dictionaries.
            try
            {
                // The cached dictionary is returned whenever it has entries, whatever pathFile is,
                // so no second file is ever read by the same instance.
                if (dicBLPTmp.Count > 0)
                {
                    return this.dicBLPTmp;
                }

                Dictionary<string, string[]> dicResult = new Dictionary<string, string[]>();
                Dictionary<string, string> dicResult1 = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(pathFile);
                XmlNodeList xnList = doc.GetElementsByTagName("Item");
                foreach (XmlNode node in xnList)
                {
                    string s1 = node.Attributes["Value"].Value;
                    // Regex.Split with "###" splits on the literal separator, since the pattern
                    // has no regex metacharacters. An Item with fewer than two fields throws at
                    // n1[1], and the whole load then returns null.
                    string[] n1 = System.Text.RegularExpressions.Regex.Split(s1, "###");
                    string key = n1[1];
                    string value = n1[1];
                    // Duplicate codes keep the first Item's fields; later Items with the same code
                    // are skipped in both dictionaries.
                    if (!dicResult1.ContainsKey(key)) dicResult1.Add(key, value);
                    if (!dicResult.ContainsKey(key)) dicResult.Add(key, n1);
                }
                // The instance fields are replaced only after the whole file has been read, so a
                // failure part-way leaves the earlier catalogue in place.
                this.dicBLP = dicResult;
                this.dicBLPTmp = dicResult1;
                return dicResult1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // On failure null is returned and the cache stays empty, so the next call tries to
                // read the file again.
                return null;
            }
        }
        #endregion
        #region Phương thức thực hiện xử lý xml khi xuất file
        /// <summary>
        /// Phương thức thực hiện xử lý xml khi xuất file
        /// </summary>
        /// <param name="PeriodInfo"></param>
        /// <param name="xmlNode"></param>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            // Before export, every empty range element under CTietBKeBienLai (opening, purchased
            // and used from/to) is given xsi:nil="true". This is the XML Schema instance way of
            // marking an element as having no value instead of an empty string.
            try
            {
                // A single attribute node in the XML Schema instance namespace is created once and
                // passed to SetNamedItem for every matching empty element in the six loops below.
                XmlNode xmlSpecialAttr = xmlNode.OwnerDocument.CreateNode(XmlNodeType.Attribute, "xsi:nil", "http://www.w3.org/2001/XMLSchema-instance");
                xmlSpecialAttr.Value = "true";
                // An XPath that starts with '//' searches the whole owner document, not just the
                // subtree under xmlNode.
                XmlNodeList xmlNodeList = xmlNode.SelectNodes("//CTietBKeBienLai/soTonDauKy_tuSo");
                foreach (Object o in xmlNodeList)
                {
                    XmlNode xn = (XmlNode)o;
                    // Only elements whose text is empty by isNullString get the attribute;
                    // elements holding a number are left as they are.
                    if (xn != null && HTKKFormater.isNullString(xn.InnerText))
                    {
                        xn.Attributes.SetNamedItem(xmlSpecialAttr);
                    }
                }
                xmlNodeList = xmlNode.SelectNodes("//CTietBKeBienLai/soTonDauKy_denSo");
                foreach (Object o in xmlNodeList)
                {
                    XmlNode xn = (XmlNode)o;
                    if (xn != null && HTKKFormater.isNullString(xn.InnerText))
                    {
                        xn.Attributes.SetNamedItem(xmlSpecialAttr);
                    }
                }
                xmlNodeList = xmlNode.SelectNodes("//CTietBKeBienLai/muaTrongKy_tuSo");
                foreach (Object o in xmlNodeList)
                {
                    XmlNode xn = (XmlNode)o;
                    if (xn != null && HTKKFormater.isNullString(xn.InnerText))
                    {
                        xn.Attributes.SetNamedItem(xmlSpecialAttr);
                    }
                }
                xmlNodeList = xmlNode.SelectNodes("//CTietBKeBienLai/muaTrongKy_denSo");
                foreach (Object o in xmlNodeList)
                {
                    XmlNode xn = (XmlNode)o;
                    if (xn != null && HTKKFormater.isNullString(xn.InnerText))
                    {
                        xn.Attributes.SetNamedItem(xmlSpecialAttr);
                    }
                }
                xmlNodeList = xmlNode.SelectNodes("//CTietBKeBienLai/tongSoSuDung_tuSo");
                foreach (Object o in xmlNodeList)
                {
                    XmlNode xn = (XmlNode)o;
                    if (xn != null && HTKKFormater.isNullString(xn.InnerText))
                    {
                        xn.Attributes.SetNamedItem(xmlSpecialAttr);
                    }
                }
                xmlNodeList = xmlNode.SelectNodes("//CTietBKeBienLai/tongSoSuDung_denSo");
                foreach (Object o in xmlNodeList)
                {
                    XmlNode xn = (XmlNode)o;
                    if (xn != null && HTKKFormater.isNullString(xn.InnerText))
                    {
                        xn.Attributes.SetNamedItem(xmlSpecialAttr);
                    }
                }
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        #endregion
    }
}
