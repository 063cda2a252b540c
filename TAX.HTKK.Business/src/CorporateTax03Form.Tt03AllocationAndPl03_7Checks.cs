/*
 * Validates several sheets of a corporate income tax declaration shown in a FarPoint spreadsheet,
 * marking problem cells and colouring each checked sheet's tab. The checks pick a fixed sheet
 * index and start from the warning level already stored for it in the levelWarning dictionary.
 * They do nothing when that sheet is hidden. Values come either from the declaration model's table
 * rows in ToKhaiInfo or straight from the grid cells. A cell's old mark is cleared before it is
 * re-tested. Errors turn it pink and set the level to 2, a mismatch turns it yellow and raises it
 * to 1, and the final level picks the tab colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities;
using FarPoint.Win.Spread;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Class chứa các hàm, thuộc tính liên quan tới nghiệp vụ Thuế thu nhập doanh nghiệp - Phu luc 03/2-KCN-GTĐT, NCKT- TT 262
    /// Tiền xử lý dữ liệu, kiểm tra dữ liệu
    /// </summary>
    public partial class CorporateTax03Form
    {
        #region Cac ham check bang phan bo thue TNDN   hàm  kiểm tra riêng
        /// <summary>
        /// Kiểm tra Bảng phân bổ thuế TNDN (Sheet25)
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning"></param>
        private void checkPLTT03(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Any exception in the checks is only logged under this method's name. Marks already
            // set stay on the sheet, and the tab colouring at the end is skipped.
            try
            {
                // The same index selects both the grid sheet and the ToKhaiInfo.SheetInfos entry
                // used below, so the two must describe the same sheet.
                int sheet = 25;

                //Muc do canh bao cao nhat cua sheet
                int warningLevel = 0;
                // TryGetValue leaves warningLevel at 0 when the sheet has no entry. A level
                // already stored, such as 2, carries through to the tab colour even if every check
                // below passes. The dictionary is only read here and is not updated.
                levelWarning.TryGetValue(sheet, out warningLevel);


                SheetView sheetView = winFpSpread.Sheets[sheet];

                int sheetToKhai = 1;
                // Sheet 1 supplies the three amounts that the allocated tax total is compared
                // against at the end.
                SheetView sheetView07261 = winFpSpread.Sheets[sheetToKhai];

                // When the allocation sheet is hidden, nothing is checked or recoloured.
                if (sheetView.Visible)
                {
                    #region Thong tin chung
                    // Each column index is the helper's result minus one, used directly as a Cells
                    // column index. Column D serves both the date field at row 20 and the unit
                    // code column of the table.
                    int I_91 = HTKKFile.ColumnLettersToIndex("G") - 1;
                    int NgayCapCavhungChiChi = HTKKFile.ColumnLettersToIndex("D") - 1;
                    int SoCavhungChiChi = HTKKFile.ColumnLettersToIndex("F") - 1;
                    int ColMaDVPThue = HTKKFile.ColumnLettersToIndex("D") - 1;
                    int K43 = HTKKFile.ColumnLettersToIndex("K") - 1;

                    // The header fields sit at fixed zero-based rows 18 and 20 of the grid, so
                    // moving them in the template means changing these numbers too.
                    string valI_91 = sheetView.Cells[18, I_91].Text;
                    string valNgayCapCavhungChiChi = sheetView.Cells[20, NgayCapCavhungChiChi].Text;
                    string valSoCavhungChiChi = sheetView.Cells[20, SoCavhungChiChi].Text;
                    string valMaDVPThue = "";

                    double tongSoThuePhanBo = 0;

                    // Old marks on the three header cells are cleared first, so a value corrected
                    // since the last check no longer shows pink. The tests below only add marks.
                    HTKKFile.RemoveValidate(sheetView, 18, I_91, false);
                    HTKKFile.RemoveValidate(sheetView, 20, NgayCapCavhungChiChi, false);
                    HTKKFile.RemoveValidate(sheetView, 20, SoCavhungChiChi, false);

                    // Whitespace-only text counts as empty here and in the other header tests.
                    // Each failure below is an error that sets level 2 outright.
                    if (valI_91.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, 18, I_91, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_140")), 0);
                        warningLevel = 2;
                    }

                    if (valNgayCapCavhungChiChi.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, 20, NgayCapCavhungChiChi, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_141")), 0);
                        warningLevel = 2;
                    }
                    else
                    {
                        bool isValiddate = false;
                        // ConvertToDateTime reports through isValiddate whether the text parsed.
                        // Only a parsed date goes on to the future-date test; an unparsable one
                        // gets message E_145.
                        DateTime ngayChungTu = HTKKFormater.ConvertToDateTime(valNgayCapCavhungChiChi, out isValiddate);

                        if (!isValiddate)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, 20, NgayCapCavhungChiChi, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_145")), 0);
                            warningLevel = 2;
                        }
                        else
                        {
                            // Today is rebuilt from year, month and day, so the comparison ignores
                            // the time of day. A date equal to today passes, and tomorrow's date
                            // is flagged with E_146.
                            DateTime ngayCurrent = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                            if (ngayChungTu > ngayCurrent)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, 20, NgayCapCavhungChiChi, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_146")), 0);
                                warningLevel = 2;
                            }
                        }
                    }

                    if (valSoCavhungChiChi.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, 20, SoCavhungChiChi, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_142")), 0);
                        warningLevel = 2;
                    }
                    #endregion

                    #region Bang phân bổ thuế TNDN phải nộp của hoạt động sản xuất
                    // The allocation rows come from the declaration model (table 0 of this sheet),
                    // not from the grid. Model row i maps to grid row startRow + i, where startRow
                    // is the template start row minus one.
                    TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sheetInfo25 = ToKhaiInfo.SheetInfos[sheet];
                    TAX.HTKK.Utilities.Entity.HTKKCMCTableInfo tableInfo10 = sheetInfo25.Tables[0];
                    TAX.HTKK.Utilities.Entity.HTKKCMCDataLocation dataLocation = tableInfo10.Location;
                    int startRow = dataLocation.DataLocationTemplateRowStart - 1;
                    List<HTKKCMCRowValue> lstRowValues = tableInfo10.RowsValues;

                    for (int i = 0; i < lstRowValues.Count; i++)
                    {
                        string[] RowArrayData = lstRowValues[i].RowValue.ToArray();

                        // Each row's column D mark is cleared whatever the row holds. It is then
                        // re-added only for a blank code.
                        HTKKFile.RemoveValidate(sheetView, startRow + i, ColMaDVPThue, false);

                        // Element 0 of the row values is the unit code shown in column D. A blank
                        // or whitespace-only code flags that row with E_143 and sets level 2.
                        valMaDVPThue = RowArrayData[0];
                        if (valMaDVPThue.Trim().Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, ColMaDVPThue, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_143")), 0);
                            warningLevel = 2;
                        }
                    }
                    #endregion

                    #region Bang tong so thue
                    // The total row moves down with the table. With 3 allocation rows it is 40:
                    // the address string reads "K_40", while the zero-based Cells row cleared and
                    // marked below is 39.
                    int rowTongSoThue = 37 + lstRowValues.Count;

                    // The cross-check runs only when sheet 1 is visible. Otherwise the old mark on
                    // the total cell is left as it was.
                    if (sheetView07261.Visible)
                    {
                        HTKKFile.RemoveValidate(sheetView, rowTongSoThue - 1, K43, false);

                        // The three sheet-1 amounts must add up to the allocated total. For
                        // example, 100 + 50 + 25 requires column K of the total row to hold 175.
                        double soThueE23 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView07261, "E_23"));
                        double soThueE30 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView07261, "E_30"));
                        double soThueE38 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView07261, "E_38"));
                        tongSoThuePhanBo = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetView, "K_" + rowTongSoThue));

                        // The comparison is exact equality on doubles, so any difference at all
                        // between the sum and the total triggers the yellow mark.
                        if (!(soThueE23 + soThueE30 + soThueE38 == tongSoThuePhanBo))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sheetView, rowTongSoThue - 1, K43, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_144")));
                            // A mismatch is only a warning. It raises the level to 1 but never
                            // lowers a 2 set by an error above or carried in from the dictionary.
                            if (warningLevel != 2)
                                warningLevel = 1;
                        }
                    }
                    #endregion

                    // Level 2 wins over 1, and any other value, including 0, leaves the tab white.
                    if (warningLevel == 2)
                        winFpSpread.TabStrip[sheet].BackColor = System.Drawing.Color.Pink;
                    else if (warningLevel == 1)
                        winFpSpread.TabStrip[sheet].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[sheet].BackColor = System.Drawing.Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void checkPL3_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
        }

        /// <summary>
        /// Kiểm tra phụ lục (Sheet15)
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning"></param>
        private void checkPL3_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // As in the other checks, an exception is only logged. The tab colour is then left
            // unchanged.
            try
            {
                int sheet = 15;

                //Muc do canh bao cao nhat cua sheet
                int warningLevel = 0;
                // Nothing in this method raises the level, so the tab colour depends only on the
                // value stored for sheet 15.
                levelWarning.TryGetValue(sheet, out warningLevel);

                SheetView sheetView = winFpSpread.Sheets[sheet];

                if (sheetView.Visible)
                {
                    // Rows come from the model's first table. Row i maps to grid row startRow + i,
                    // with startRow being the template start row minus one.
                    TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sheetInfo0 = ToKhaiInfo.SheetInfos[sheet];
                    TAX.HTKK.Utilities.Entity.HTKKCMCTableInfo tableInfo0 = sheetInfo0.Tables[0];
                    int startRow = tableInfo0.Location.DataLocationTemplateRowStart - 1;
                    TAX.HTKK.Utilities.Entity.HTKKCMCRowInfo rowInfo = tableInfo0.RowsInfo;

                    for (int i = 0; i < tableInfo0.RowsValues.Count; i++)
                    {
                        string[] RowArrayData = tableInfo0.RowsValues[i].RowValue.ToArray();

                        // HaveToValidateRow decides from the table's row info and the row's values
                        // whether the row needs checking. For rows it rejects, any old mark on
                        // column T is cleared. Rows it accepts are left untouched here.
                        bool isValidate = TAX.HTKK.Business.GeneralFunctions.HaveToValidateRow(rowInfo, RowArrayData);

                        if (!isValidate)
                        {

                            //Tỷ lệ DN thụ hưởng (%)
                            HTKKFile.RemoveValidate(sheetView, startRow + i, HTKKFile.ColumnLettersToIndex("T") - 1, false);

                        }
                    }

                    // The level only selects the tab colour: 2 gives pink, 1 gives yellow,
                    // anything else gives white.
                    if (warningLevel == 2)
                        winFpSpread.TabStrip[sheet].BackColor = System.Drawing.Color.Pink;
                    else if (warningLevel == 1)
                        winFpSpread.TabStrip[sheet].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[sheet].BackColor = System.Drawing.Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Kiểm tra phụ lục (Sheet12)
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning"></param>
        private void checkPL3_7(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // An exception is logged under this method's name. Marks set before it stay, and the
            // tab is not recoloured.
            try
            {
                int sheet = 12;

                //Muc do canh bao cao nhat cua sheet
                int warningLevel = 0;
                // The stored level for sheet 12, or 0 if none, is the starting point that the
                // checks below can raise to 2.
                levelWarning.TryGetValue(sheet, out warningLevel);

                SheetView sheetView = winFpSpread.Sheets[sheet];

                if (sheetView.Visible)
                {
                    // The model's table 0 gives the row count and start row, but the values tested
                    // are read back from the grid cells.
                    TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheet];
                    TAX.HTKK.Utilities.Entity.HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                    int startRow = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    TAX.HTKK.Utilities.Entity.HTKKCMCRowInfo rowInfo = tableInfo.RowsInfo;

                    // These indices come from GetColunmIndexByColumName, while the row 45 checks
                    // further down use ColumnLettersToIndex minus one. Both feed the same Cells
                    // grid.
                    int colName = HTKKFormater.GetColunmIndexByColumName("D");
                    int colReceiver = HTKKFormater.GetColunmIndexByColumName("I");
                    int colTotal = HTKKFormater.GetColunmIndexByColumName("O");
                    // Columns U through AG are thirteen consecutive columns that end up in array
                    // slots 3 to 15.
                    int colProvin41 = HTKKFormater.GetColunmIndexByColumName("U");
                    int colDistrict41 = HTKKFormater.GetColunmIndexByColumName("V");
                    int colLetter41 = HTKKFormater.GetColunmIndexByColumName("W");
                    int colProvin42 = HTKKFormater.GetColunmIndexByColumName("X");
                    int colDistrict42 = HTKKFormater.GetColunmIndexByColumName("Y");
                    int colLetter42 = HTKKFormater.GetColunmIndexByColumName("Z");
                    int colProvin43 = HTKKFormater.GetColunmIndexByColumName("AA");
                    int colDistrict43 = HTKKFormater.GetColunmIndexByColumName("AB");
                    int colLetter43 = HTKKFormater.GetColunmIndexByColumName("AC");
                    int colProvin44 = HTKKFormater.GetColunmIndexByColumName("AD");
                    int colDistrict44 = HTKKFormater.GetColunmIndexByColumName("AE");
                    int colLetter44 = HTKKFormater.GetColunmIndexByColumName("AF");
                    int colProvin45 = HTKKFormater.GetColunmIndexByColumName("AG");

                    // One array is reused for every row. All sixteen slots are overwritten at the
                    // top of each pass, so no value carries over from the previous row.
                    string[] RowArrayData = new string[16];

                    bool isValidate;

                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        RowArrayData[0] = ConvertHelpers.ConvertCellValueToText(sheetView, startRow + i, colName);
                        RowArrayData[1] = ConvertHelpers.ConvertCellValueToText(sheetView, startRow + i, colReceiver);
                        RowArrayData[2] = ConvertHelpers.ConvertCellValueToText(sheetView, startRow + i, colTotal);
                        RowArrayData[3] = ConvertHelpers.ConvertCellValueToText(sheetView, startRow + i, colProvin41);
                        RowArrayData[4] = ConvertHelpers.ConvertCellValueToText(sheetView, startRow + i, colDistrict41);
                        RowArrayData[5] = ConvertHelpers.ConvertCellValueToText(sheetView, startRow + i, colLetter41);
                        RowArrayData[6] = ConvertHelpers.ConvertCellValueToText(sheetView, startRow + i, colProvin42);
                        RowArrayData[7] = ConvertHelpers.ConvertCellValueToText(sheetView, startRow + i, colDistrict42);
                        RowArrayData[8] = ConvertHelpers.ConvertCellValueToText(sheetView, startRow + i, colLetter42);
                        RowArrayData[9] = ConvertHelpers.ConvertCellValueToText(sheetView, startRow + i, colProvin43);
                        RowArrayData[10] = ConvertHelpers.ConvertCellValueToText(sheetView, startRow + i, colDistrict43);
                        RowArrayData[11] = ConvertHelpers.ConvertCellValueToText(sheetView, startRow + i, colLetter43);
                        RowArrayData[12] = ConvertHelpers.ConvertCellValueToText(sheetView, startRow + i, colProvin44);
                        RowArrayData[13] = ConvertHelpers.ConvertCellValueToText(sheetView, startRow + i, colDistrict44);
                        RowArrayData[14] = ConvertHelpers.ConvertCellValueToText(sheetView, startRow + i, colLetter44);
                        RowArrayData[15] = ConvertHelpers.ConvertCellValueToText(sheetView, startRow + i, colProvin45);

                        // Rows that HaveToValidateRow rejects have their marks cleared on column O
                        // and on all thirteen U to AG columns. No error is raised for them.
                        isValidate = TAX.HTKK.Business.GeneralFunctions.HaveToValidateRow(rowInfo, RowArrayData);

                        if (!isValidate)
                        {
                            //Tổng số thuế TNDN phải nộp
                            HTKKFile.RemoveValidate(sheetView, startRow + i, colTotal, false);

                            HTKKFile.RemoveValidate(sheetView, startRow + i, colProvin41, false);
                            HTKKFile.RemoveValidate(sheetView, startRow + i, colDistrict41, false);
                            HTKKFile.RemoveValidate(sheetView, startRow + i, colLetter41, false);
                            HTKKFile.RemoveValidate(sheetView, startRow + i, colProvin42, false);
                            HTKKFile.RemoveValidate(sheetView, startRow + i, colDistrict42, false);
                            HTKKFile.RemoveValidate(sheetView, startRow + i, colLetter42, false);
                            HTKKFile.RemoveValidate(sheetView, startRow + i, colProvin43, false);
                            HTKKFile.RemoveValidate(sheetView, startRow + i, colDistrict43, false);
                            HTKKFile.RemoveValidate(sheetView, startRow + i, colLetter43, false);
                            HTKKFile.RemoveValidate(sheetView, startRow + i, colProvin44, false);
                            HTKKFile.RemoveValidate(sheetView, startRow + i, colDistrict44, false);
                            HTKKFile.RemoveValidate(sheetView, startRow + i, colLetter44, false);
                            HTKKFile.RemoveValidate(sheetView, startRow + i, colProvin45, false);
                        }
                        else
                        {
                            bool have = false;

                            for (int j = 3; j < RowArrayData.Length; j++)
                            {
                                if (RowArrayData[j].Equals("True"))
                                    have = true;
                            }

                            // With none of the thirteen set, all thirteen turn pink with the same
                            // E_38 message and the level becomes 2. With any one set, all thirteen
                            // are cleared together.
                            if (!have)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, colProvin41, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, colDistrict41, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, colLetter41, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, colProvin42, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, colDistrict42, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, colLetter42, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, colProvin43, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, colDistrict43, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, colLetter43, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, colProvin44, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, colDistrict44, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, colLetter44, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, colProvin45, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")), 0);

                                warningLevel = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheetView, startRow + i, colProvin41, false);
                                HTKKFile.RemoveValidate(sheetView, startRow + i, colDistrict41, false);
                                HTKKFile.RemoveValidate(sheetView, startRow + i, colLetter41, false);
                                HTKKFile.RemoveValidate(sheetView, startRow + i, colProvin42, false);
                                HTKKFile.RemoveValidate(sheetView, startRow + i, colDistrict42, false);
                                HTKKFile.RemoveValidate(sheetView, startRow + i, colLetter42, false);
                                HTKKFile.RemoveValidate(sheetView, startRow + i, colProvin43, false);
                                HTKKFile.RemoveValidate(sheetView, startRow + i, colDistrict43, false);
                                HTKKFile.RemoveValidate(sheetView, startRow + i, colLetter43, false);
                                HTKKFile.RemoveValidate(sheetView, startRow + i, colProvin44, false);
                                HTKKFile.RemoveValidate(sheetView, startRow + i, colDistrict44, false);
                                HTKKFile.RemoveValidate(sheetView, startRow + i, colLetter44, false);
                                HTKKFile.RemoveValidate(sheetView, startRow + i, colProvin45, false);
                            }
                        }
                    }
                    #region Tong so thue TNDN phai nop
                    // Row 45 is a fixed zero-based grid row. Its M and Y values must not be
                    // negative: -1 turns the cell pink, while 0 or more clears its mark.
                    double numRow45M = ConvertHelpers.ConvertToDouble(sheetView.Cells[45, HTKKFile.ColumnLettersToIndex("M") - 1].Value);
                    double numRow45Y = ConvertHelpers.ConvertToDouble(sheetView.Cells[45, HTKKFile.ColumnLettersToIndex("Y") - 1].Value);

                    if (numRow45M < 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, 45, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_56")), 0);
                        warningLevel = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetView, 45, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                    }

                    if (numRow45Y < 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, 45, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_70")), 0);
                        warningLevel = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetView, 45, HTKKFile.ColumnLettersToIndex("Y") - 1, false);
                    }

                    // Tables from index 1 onward are scanned row by row for negative values in
                    // column M, with message E_56. Table 0 is skipped here. Each table's rows
                    // start at its own template start row minus one.
                    for (int l = 1; l < ToKhaiInfo.SheetInfos[sheet].Tables.Count; l++)
                    {
                        int prmStartRow = ToKhaiInfo.SheetInfos[sheet].Tables[l].Location.DataLocationTemplateRowStart - 1;
                        int countRow = ToKhaiInfo.SheetInfos[sheet].Tables[l].RowsValues.Count;

                        for (int j = 0; j < countRow; j++)
                        {
                            double num = ConvertHelpers.ConvertToDouble(sheetView.Cells[j + prmStartRow, HTKKFile.ColumnLettersToIndex("M") - 1].Value);

                            if (num < 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, j + prmStartRow, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_56")), 0);
                                warningLevel = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheetView, j + prmStartRow, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                            }
                        }
                    }

                    // A second pass over the same tables applies the same non-negative rule to
                    // column Y, using message E_70.
                    for (int l = 1; l < ToKhaiInfo.SheetInfos[sheet].Tables.Count; l++)
                    {
                        int prmStartRow = ToKhaiInfo.SheetInfos[sheet].Tables[l].Location.DataLocationTemplateRowStart - 1;
                        int countRow = ToKhaiInfo.SheetInfos[sheet].Tables[l].RowsValues.Count;

                        for (int j = 0; j < countRow; j++)
                        {
                            double num = ConvertHelpers.ConvertToDouble(sheetView.Cells[j + prmStartRow, HTKKFile.ColumnLettersToIndex("Y") - 1].Value);

                            if (num < 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, j + prmStartRow, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_70")), 0);
                                warningLevel = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheetView, j + prmStartRow, HTKKFile.ColumnLettersToIndex("Y") - 1, false);
                            }
                        }
                    }
                    #endregion

                    // The tab turns pink for level 2, yellow for 1 and white otherwise. Nothing in
                    // this method sets 1, so yellow can only come from the stored level.
                    if (warningLevel == 2)
                        winFpSpread.TabStrip[sheet].BackColor = System.Drawing.Color.Pink;
                    else if (warningLevel == 1)
                        winFpSpread.TabStrip[sheet].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[sheet].BackColor = System.Drawing.Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion
    }
}
