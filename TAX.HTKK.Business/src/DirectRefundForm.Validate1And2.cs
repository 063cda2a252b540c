/*
 * Checks the data rows of spreadsheet tabs 1 and 2 against fixed column rules, marks each failing
 * cell pink with a message and a 1-based row number, and colours the tab to match the worst
 * result. Each method first clears earlier marks on its row cells, then skips rows that
 * GeneralFunctions.HaveToValidateRow says need no check, then applies its rules. The level starts
 * from the value stored in levelWarning for that tab, and any failed rule raises it to 2.
 * Validate_1 also compares a total on tab 1 with a total on tab 0. Any exception is logged and
 * rethrown to the caller.
 */
using System;
using FarPoint.Win.Spread;
using System.Reflection;
using System.Linq;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.IO;
using System.Collections.Generic;

namespace TAX.HTKK.Business
{
    partial class DirectRefundForm
    {
        /// <summary>
        /// Validates the table on tab 1. Rows with an empty column Y get a short set of checks, and
        /// rows with a value there get the full set. It then compares the tab's total with the
        /// matching total on tab 0 and sets the tab colour from the highest level reached.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Sheet and sheet-info index 1 are the same tab; when its info is null the method
                // returns before any cell or the tab colour is touched.
                SheetView sheet = winFpSpread.Sheets[1];
                SheetView sheet0 = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                if (sheetInfo == null) return;
                int maxLevel = 0; 
                // TryGetValue writes 0 when key 1 is missing, so the tab turns white unless a rule
                // fails here or a level was stored earlier.
                levelWarning.TryGetValue(1, out maxLevel);
                // ArrayCellId returns a pair used as [column, row], so index 1 is passed as the
                // row and index 0 as the column.
                int[] CellId_NgayBDon = GeneralFunctions.ArrayCellId("BA_13");
                int[] CellId_NgayKTDon = GeneralFunctions.ArrayCellId("BB_13");
                string sNgayBD = sheet.Cells[CellId_NgayBDon[1], CellId_NgayBDon[0]].Text;
                string sNgayKT = sheet.Cells[CellId_NgayKTDon[1], CellId_NgayKTDon[0]].Text;
                // ParseExact throws on an empty or differently formatted cell, so these two cells
                // must hold valid dd/MM/yyyy text or the whole validation ends in the catch block.
                DateTime dNgayBD = DateTime.ParseExact(sNgayBD, "dd/MM/yyyy", null);
                DateTime dNgayKT = DateTime.ParseExact(sNgayKT, "dd/MM/yyyy", null);

                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                // The template row start is converted to a zero-based sheet row; table row i sits
                // on sheet row startRow + i.
                int startRow = tableInfo.Location.DataLocationTemplateRowStart - 1;
                 
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    // Text columns are read through ToStringOrDefault with "" as the fallback, so
                    // an empty cell becomes "". Column P is read as displayed Text because it is
                    // later parsed as a date.
                    string sMasoThue = ConvertHelpers.ToStringOrDefault(sheet.Cells[startRow + i, HTKKFile.ColumnLettersToIndex("Y") - 1].Value,"");
                    string sTenKT = ConvertHelpers.ToStringOrDefault(sheet.Cells[startRow + i, HTKKFile.ColumnLettersToIndex("G") - 1].Value, "");
                    string sThongTinBoSung = ConvertHelpers.ToStringOrDefault(sheet.Cells[startRow + i, HTKKFile.ColumnLettersToIndex("J") - 1].Value, "");
                    string sSoCMND = ConvertHelpers.ToStringOrDefault(sheet.Cells[startRow + i, HTKKFile.ColumnLettersToIndex("M") - 1].Value, "");
                    string sNgaycap = sheet.Cells[startRow + i, HTKKFile.ColumnLettersToIndex("P") - 1].Text;
                    string sNoicap = ConvertHelpers.ToStringOrDefault(sheet.Cells[startRow + i, HTKKFile.ColumnLettersToIndex("V") - 1].Value, "");
                    string sSogiaytonghop = ConvertHelpers.ToStringOrDefault(sheet.Cells[startRow + i, HTKKFile.ColumnLettersToIndex("AE") - 1].Value, "");
                    string sNoicapsolieu = ConvertHelpers.ToStringOrDefault(sheet.Cells[startRow + i, HTKKFile.ColumnLettersToIndex("AB") - 1].Value, "");
                    double nSotiengiaodich = Convert.ToDouble(sheet.Cells[startRow + i, HTKKFile.ColumnLettersToIndex("AH") - 1].Value);
                    long nSodu = Convert.ToInt64(sheet.Cells[startRow + i, HTKKFile.ColumnLettersToIndex("AK") - 1].Value);
                    long nphailop = Convert.ToInt64(sheet.Cells[startRow + i, HTKKFile.ColumnLettersToIndex("AN") - 1].Value);
                    string sLydo = ConvertHelpers.ToStringOrDefault(sheet.Cells[startRow + i, HTKKFile.ColumnLettersToIndex("AQ") - 1].Value,"" );
                    long nSogiamtrung = Convert.ToInt64(sheet.Cells[startRow + i, HTKKFile.ColumnLettersToIndex("AT") - 1].Value);
                    string maLoaiHT = sheet.Cells[CellId_MaLoaiHT[1], CellId_MaLoaiHT[0]].Text;
                    // Marks on every checked column are cleared before the skip test, so a row
                    // that no longer needs checking loses its old pink cells instead of keeping
                    // them.
                    HTKKFile.RemoveValidate(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("G") - 1), false);
                    HTKKFile.RemoveValidate(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("J") - 1), false);
                    HTKKFile.RemoveValidate(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("M") - 1), false);
                    HTKKFile.RemoveValidate(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("P") - 1), false);
                    HTKKFile.RemoveValidate(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("V") - 1), false);
                    HTKKFile.RemoveValidate(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("Y") - 1), false);
                    HTKKFile.RemoveValidate(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("AB") - 1), false);
                    HTKKFile.RemoveValidate(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("AE") - 1), false);
                    HTKKFile.RemoveValidate(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("AH") - 1), false);
                    HTKKFile.RemoveValidate(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("AK") - 1), false);
                    HTKKFile.RemoveValidate(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("AN") - 1), false);
                    HTKKFile.RemoveValidate(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("AT") - 1), false);
                    HTKKFile.RemoveValidate(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("AQ") - 1), false);
                    // Only rows that pass this test reach the rules below; the others keep their
                    // cleared cells.
                    bool needValidateRow = GeneralFunctions.HaveToValidateRow(tableInfo.RowsInfo, tableInfo.RowsValues[i].RowValue.ToArray());
                    if (!needValidateRow) continue;

                    // Without a value in column Y, only G, M, P and the AT rule are checked, and
                    // columns J, V, AB, AE, AH, AK, AN and AQ may stay empty.
                    if (ConvertHelpers.IsNulOrEmpty(sMasoThue))
                    {
                        if (ConvertHelpers.IsNulOrEmpty(sTenKT))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("G") - 1), HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_60")), i + 1);
                            maxLevel = 2;
                        }
                        if (ConvertHelpers.IsNulOrEmpty(sSoCMND))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("M") - 1), HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_62")), i + 1);
                            maxLevel = 2;
                        }
                        if (ConvertHelpers.IsNulOrEmpty(sNgaycap))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("P") - 1), HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_63")), i + 1);
                            maxLevel = 2;
                        }
                        else
                        {
                            // An unparsable date and a future date both mark column P, with
                            // messages E_63 and E_73. The parsed date is midnight, so today's date
                            // is not later than DateTime.Now and passes.
                            DateTime dtoday = DateTime.Now;
                            DateTime dNgaycap;
                            // With a null provider, the '/' in the pattern matches the current
                            // culture's date separator.
                            if (!DateTime.TryParseExact(sNgaycap, "dd/MM/yyyy", null, System.Globalization.DateTimeStyles.None, out dNgaycap))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("P") - 1), HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_63")), i + 1);
                                maxLevel = 2;
                            }
                            else if (dNgaycap > dtoday)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("P") - 1), HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_73")), i + 1);
                                maxLevel = 2;
                            }
                        }
                        // A zero AT is accepted only when AQ holds exactly the literal "Khác". An
                        // empty AQ here becomes "" and is not equal to it, so the zero is flagged.
                        if (nSogiamtrung == 0 && sLydo != "Khác")
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("AT") - 1), HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_15")), i + 1);
                            maxLevel = 2;
                        }

                    }
                    else
                    {
                        // With a value in column Y, the value must pass ValidateBase.CheckMaSoThue
                        // and every other column gets its own rule.
                        if (!ValidateBase.CheckMaSoThue(sMasoThue))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("Y") - 1), HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_44")), i + 1);
                            maxLevel = 2;
                        }
                        if (ConvertHelpers.IsNulOrEmpty(sTenKT))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("G") - 1), HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_60")), i + 1);
                            maxLevel = 2;
                        }
                        if (ConvertHelpers.IsNulOrEmpty(sThongTinBoSung))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("J") - 1), HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_61")), i + 1);
                            maxLevel = 2;
                        }
                        if (ConvertHelpers.IsNulOrEmpty(sSoCMND))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("M") - 1), HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_62")), i + 1);
                            maxLevel = 2;
                        }
                        if (ConvertHelpers.IsNulOrEmpty(sNgaycap))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("P") - 1), HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_63")), i + 1);
                            maxLevel = 2;
                        }
                        else
                        {
                            DateTime dtoday = DateTime.Now;
                            DateTime dNgaycap;
                            if (!DateTime.TryParseExact(sNgaycap, "dd/MM/yyyy", null, System.Globalization.DateTimeStyles.None, out dNgaycap))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("P") - 1), HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_63")), i + 1);
                                maxLevel = 2;
                            }
                            else if (dNgaycap > dtoday)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("P") - 1), HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_73")), i + 1);
                                maxLevel = 2;
                            }
                        }
                        if (ConvertHelpers.IsNulOrEmpty(sNoicap))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("V") - 1), HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_64")), i + 1);
                            maxLevel = 2;
                        }
                        else
                        {
                            // A filled column V is also rejected when HasInvalidXmlChars finds
                            // characters; this message comes from code "0661" rather than from a
                            // sheet cell.
                            if (GeneralFunctions.HasInvalidXmlChars(sNoicap))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("V") - 1), HTKKFile.GetMessage("0661"), i + 1);
                                maxLevel = 2;
                            }
                        }
                        if (ConvertHelpers.IsNulOrEmpty(sNoicapsolieu))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("AB") - 1), HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_66")), i + 1);
                            maxLevel = 2;
                        }
                        else
                        {
                            // Column AB follows the same empty-then-characters rule as column V.
                            if (GeneralFunctions.HasInvalidXmlChars(sNoicapsolieu))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("AB") - 1), HTKKFile.GetMessage("0661"), i + 1);
                                maxLevel = 2;
                            }
                        }
                        if (ConvertHelpers.IsNulOrEmpty(sSogiaytonghop))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("AE") - 1), HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_67")), i + 1);
                            maxLevel = 2;
                        }
                        // AH, AK and AN must each be non-zero. A blank cell counts as 0 here, as
                        // does a negative value turned to zero by nothing, so only exact zero
                        // fails.
                        if (nSotiengiaodich == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("AH") - 1), HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_15")), i + 1);
                            maxLevel = 2;
                        }
                        if (nSodu == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("AK") - 1), HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_15")), i + 1);
                            maxLevel = 2;
                        }
                        if (nphailop == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("AN") - 1), HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_15")), i + 1);
                            maxLevel = 2;
                        }
                        if (ConvertHelpers.IsNulOrEmpty(sLydo))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("AQ") - 1), HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_71")), i + 1);
                            maxLevel = 2;
                        }
                        // AT may not exceed AN once it is positive; for example, AT 500 with AN
                        // 300 is flagged with E_85, while AT 300 with AN 500 passes.
                        if (nSogiamtrung > 0 && nSogiamtrung > nphailop)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("AT") - 1), HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_85")), i + 1);
                            maxLevel = 2;
                        }
                        // This AT rule repeats the short branch's rule. When AT is 0 and AQ is
                        // empty, both this cell and AQ are marked.
                        if (nSogiamtrung == 0 && sLydo != "Khác")
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("AT") - 1), HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_15")), i + 1);
                            maxLevel = 2;
                        }
                        // AN is flagged with E_91 when it is positive but below AK while AH is at
                        // least 1. For example, AN 100, AK 200 and AH 50 is flagged. A zero AN is
                        // already caught above, so it does not reach this rule.
                        if (nphailop > 0 && nphailop < nSodu && nSotiengiaodich >= 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("AN") - 1), HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_91")), i + 1);
                            maxLevel = 2;
                        }
                    }

                }
                // Both static cells are found by exact path. If either path is absent, Find
                // returns null and reading Value throws, which ends the method in the catch block.
                HTKKCMCCellInfo tongcot6cottong = ToKhaiInfo.SheetInfos[1].StaticCells.Find((cell) => { return cell.Path.Equals("PLuc_01_1_HT/tongCong"); });
                HTKKCMCCellInfo tongcot6 = ToKhaiInfo.SheetInfos[0].StaticCells.Find((cell) => { return cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/TTinDNHT/tongCot6"); });
                double dEx = ConvertHelpers.ConvertToDouble(tongcot6cottong.Value);
                double dInEx = ConvertHelpers.ConvertToDouble(tongcot6.Value);

                // The total cell's background is cleared every time, so a total that now passes
                // loses an older mark.
                HTKKFile.RemoveValidateBackGround(sheet, tongcot6cottong.CellTemplate.RowIndex - 1, tongcot6cottong.CellTemplate.ColIndex - 1);
                // For example, a tab 1 total of 900 against a tab 0 total of 1000 is marked with
                // E_86. Equal or larger totals pass. The row number passed is 0 because this cell
                // is not a table row.
                if (dEx < dInEx)
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, tongcot6cottong.CellTemplate.RowIndex - 1, tongcot6cottong.CellTemplate.ColIndex -1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_86")), 0);
                    maxLevel = 2;
                }
                // Level 2 gives pink, level 1 gives yellow and anything else gives white. Code
                // here only ever sets 2, so yellow comes only from a level stored in levelWarning.
                if (maxLevel == 2)
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (maxLevel == 1)
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name and then passed on, so the
                // caller sees the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Validates the table on tab 2 the same way: for each row that needs checking it tests the
        /// date in column V, the AE text and the AN amount. It then colours tab 2 from the highest
        /// level reached.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                if (sheetInfo == null) return;
                int maxLevel = 0;
                // The starting level comes from key 2, with 0 when the key is missing.
                levelWarning.TryGetValue(2, out maxLevel);
                int[] CellId_NgayBDon = GeneralFunctions.ArrayCellId("BA_13");
                int[] CellId_NgayKTDon = GeneralFunctions.ArrayCellId("BB_13");
                // The two period dates are read from cells on tab 2 itself. A missing or badly
                // formatted date throws before any row is checked.
                string sNgayBD = sheet.Cells[CellId_NgayBDon[1], CellId_NgayBDon[0]].Text;
                string sNgayKT = sheet.Cells[CellId_NgayKTDon[1], CellId_NgayKTDon[0]].Text;
                // The lower bound moves back one calendar month, so a start on the 15th accepts
                // dates from the 15th of the previous month. AddMonths clamps the day, so a start
                // on the 31st becomes the last day of a shorter previous month.
                DateTime dNgayBD = DateTime.ParseExact(sNgayBD, "dd/MM/yyyy", null).AddMonths(-1);
                DateTime dNgayKT = DateTime.ParseExact(sNgayKT, "dd/MM/yyyy", null);

                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                int startRow = tableInfo.Location.DataLocationTemplateRowStart - 1;

                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    // Column V is read as displayed Text for date parsing, and AE is read as Text,
                    // so an empty cell gives an empty string.
                    string sNgayGD = sheet.Cells[startRow + i, HTKKFile.ColumnLettersToIndex("V") - 1].Text;
                    double nSotiengiaodich = Convert.ToDouble(sheet.Cells[startRow + i, HTKKFile.ColumnLettersToIndex("AH") - 1].Value);
                    // A blank AN becomes 0 through Convert.ToInt64 and is flagged below; a
                    // non-numeric value throws.
                    long nSogiamtrung = Convert.ToInt64(sheet.Cells[startRow + i, HTKKFile.ColumnLettersToIndex("AN") - 1].Value);
                    string sLydo = sheet.Cells[startRow + i, HTKKFile.ColumnLettersToIndex("AE") - 1].Text;
                    string maLoaiHT = sheet.Cells[CellId_MaLoaiHT[1], CellId_MaLoaiHT[0]].Text; 
                    // Marks on V, AH, AN and AE are cleared before the skip test, so skipped rows
                    // end up unmarked.
                    HTKKFile.RemoveValidate(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("V") - 1), false);
                    HTKKFile.RemoveValidate(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("AH") - 1), false);
                    HTKKFile.RemoveValidate(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("AN") - 1), false);
                    HTKKFile.RemoveValidate(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("AE") - 1), false);
                    bool needValidateRow = GeneralFunctions.HaveToValidateRow(tableInfo.RowsInfo, tableInfo.RowsValues[i].RowValue.ToArray());
                    if (!needValidateRow) continue;

                    // An empty date in column V is allowed and raises no message; only a filled
                    // date is checked.
                    if (!ConvertHelpers.IsNulOrEmpty(sNgayGD))
                    {
                        DateTime dtoday = DateTime.Now;
                        DateTime dNgayGD;
                        // An unparsable date and a date outside the range both get E_76. Both
                        // bounds are inclusive, so a date equal to the moved start or to the end
                        // passes.
                        if (!DateTime.TryParseExact(sNgayGD, "dd/MM/yyyy", null, System.Globalization.DateTimeStyles.None, out dNgayGD))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("V") - 1), HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_76")), i + 1);
                            maxLevel = 2;
                        }
                        else if (dNgayGD > dNgayKT || dNgayGD < dNgayBD)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("V") - 1), HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_76")), i + 1);
                            maxLevel = 2;
                        }
                    }
                    // AE must not be empty, or it is marked with E_70.
                    if (ConvertHelpers.IsNulOrEmpty(sLydo))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("AE") - 1), HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_70")), i + 1);
                        maxLevel = 2;
                    }
                    // AN must be non-zero, with no exception for any reason value, unlike the AT
                    // rule on tab 1.
                    if (nSogiamtrung == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, startRow + i, (HTKKFile.ColumnLettersToIndex("AN") - 1), HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_15")), i + 1);
                        maxLevel = 2;
                    }

                }
                // Colours tab 2 the same way tab 1 is coloured, from the final level.
                if (maxLevel == 2)
                    winFpSpread.TabStrip[2].BackColor = System.Drawing.Color.Pink;
                else if(maxLevel == 1)
                    winFpSpread.TabStrip[2].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[2].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name and rethrown to the caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
