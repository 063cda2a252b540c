/*
 * Validates a corporate tax declaration held in a FarPoint spread. The validation marks cells pink
 * for errors and yellow for warnings through HTKKFile, and removes marks that no longer apply.
 * checkTKChinh checks the main sheet (index 0), checkPL3_1A checks sheet 1, and checkPL3_1B and
 * checkPL3_1C handle sheets 2 and 3. Each check starts from the level stored in levelWarning under
 * its sheet index, raises a local copy to 1 or 2, and then paints its tab pink, yellow or white.
 * ClearData_1, _2 and _3 each write the same cross-sheet sum formula into main-sheet cell O31,
 * which checkTKChinh and checkPL3_1C read. Every method logs and swallows exceptions, so a failure
 * skips its remaining checks and its tab coloring.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CorporateTax03Form
    {
        /// <summary>
        /// Runs the main-sheet checks in a fixed order: supplement-presence checks (type "C" only),
        /// then value checks on column O, then lock and date checks on the contract block, and
        /// finally the tab color. Each check either marks its cell or calls RemoveValidate on it.
        /// Re-running after an edit therefore clears marks the user has fixed.
        /// </summary>
        private void checkTKChinh(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0; // 0 chua kiem tra, 1 vang, 2 do
                // TryGetValue leaves level at 0 when key 0 is absent. The level is only kept in
                // this local variable, and it decides nothing but the tab color at the end.
                levelWarning.TryGetValue(0, out level);

                SheetView sheet = winFpSpread.Sheets[0];

                frmMessage frm;

                // Only declarations of type "C" get the supplement-presence checks. Everything
                // from O_50 onward runs for every type.
                if (PeriodInfo.LoaiToKhai == "C")
                {
                    // The cast assumes the checkbox cell holds a bool. A null or other value
                    // throws, and the catch then skips every later check and the tab coloring.
                    if ((bool)sheet.Cells[9, 3].Value)
                    {
                        // A ticked box at row 9, column 3 requires SheetInfos[13]. If it is
                        // missing, the cell gets a pink mark, level becomes 2 and modal message
                        // 0337 blocks until closed.
                        if (ToKhaiInfo.SheetInfos[13] == null)
                        {
                            frm = new frmMessage("0337", "3", "", "Thông báo");
                            HTKKFile.SetNodeBackGroundPink(sheet, 9, 3, HTKKFile.GetMessage("0337"), 0);
                            level = 2;
                            frm.ShowDialog();
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheet, 9, 3, false);
                        }
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet, 9, 3, false);
                    }
                    if ((bool)sheet.Cells[11, 3].Value)// Kiem tra chi tiêu có tích hoăc không
                    {
                        // The required supplement depends on the year. Before 2017 it is
                        // SheetInfos[12], for 2017 and 2018 it is SheetInfos[16], after 2019 it is
                        // SheetInfos[20], and in 2019 either 16 or 20 suffices. For example, Nam
                        // "2018" fails the first test, passes the second and needs SheetInfos[16].
                        if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) < 2017) // Kiem tra trong th?i h?n áp d?ng c?a chi tiêu
                        {
                            if (ToKhaiInfo.SheetInfos[12] == null) // Kiem tra phu luc tuong ung co hay khong
                            {
                                frm = new frmMessage("0338", "3", "", "Thông báo");
                                HTKKFile.SetNodeBackGroundPink(sheet, 11, 3, HTKKFile.GetMessage("0338"), 0);
                                level = 2;
                                frm.ShowDialog();
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet, 11, 3, false);
                            }

                        }
                        else if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) < 2019 && ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) >= 2017)
                        {
                            if (ToKhaiInfo.SheetInfos[16] == null) // Kiem tra phu luc tuong ung co hay khong
                            {
                                frm = new frmMessage("0508", "3", "", "Thông báo");
                                HTKKFile.SetNodeBackGroundPink(sheet, 11, 3, HTKKFile.GetMessage("0508"), 0);
                                level = 2;
                                frm.ShowDialog();
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet, 11, 3, false);
                            }
                        }
                        else if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) > 2019)
                        {
                            if (ToKhaiInfo.SheetInfos[20] == null) // Kiem tra phu luc tuong ung co hay khong
                            {
                                frm = new frmMessage("0509", "3", "", "Thông báo");
                                HTKKFile.SetNodeBackGroundPink(sheet, 11, 3, HTKKFile.GetMessage("0509"), 0);
                                level = 2;
                                frm.ShowDialog();
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet, 11, 3, false);
                            }
                        }
                        else if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) == 2019)
                        {
                            // For 2019 the error fires only when both SheetInfos[20] and
                            // SheetInfos[16] are null. Having either one clears the mark.
                            if (ToKhaiInfo.SheetInfos[20] == null && ToKhaiInfo.SheetInfos[16] == null) // Kiem tra phu luc tuong ung co hay khong
                            {
                                frm = new frmMessage("0526", "3", "", "Thông báo");
                                HTKKFile.SetNodeBackGroundPink(sheet, 11, 3, HTKKFile.GetMessage("0526"), 0);
                                level = 2;
                                frm.ShowDialog();
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet, 11, 3, false);
                            }
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheet, 11, 3, false);
                        }
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet, 11, 3, false);
                    }

                    // ColumnLettersToIndex is used with -1 throughout to get the zero-based column
                    // index that Cells expects. This cell holds the formula set by
                    // ClearData_1.
                    double giaTriCK107TN01SauDieuChinh = ConvertHelpers.ConvertToDouble(sheet.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Value);
                    // A zero total means no supplement amount is declared, so no supplement is
                    // required and the mark is removed.
                    if ((giaTriCK107TN01SauDieuChinh != 0))
                    {
                        // The mark is cleared before re-checking. This way the case with exactly
                        // one supplement present ends with a clean cell, because the branches
                        // below only add marks.
                        HTKKFile.RemoveValidate(sheet, 30, HTKKFile.ColumnLettersToIndex("O") - 1, false);
                        if (ToKhaiInfo.SheetInfos[1] == null && ToKhaiInfo.SheetInfos[2] == null && ToKhaiInfo.SheetInfos[3] == null) // Kiem tra phu luc tuong ung co hay khong
                        {
                            frm = new frmMessage("0347", "3", "", "Thông báo");
                            HTKKFile.SetNodeBackGroundPink(sheet, 30, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage("0347"), 0);
                            level = 2;
                            frm.ShowDialog();
                        }
                        else
                        {
                            // Counts how many of sheets 1 to 3 are present. For example,
                            // SheetInfos[1] and SheetInfos[3] set gives 2, which triggers the
                            // yellow warning 0511. One present gives 1 and no warning.
                            int t1_10_dung_thoihan_cq = 0;
                            if (ToKhaiInfo.SheetInfos[1] != null)
                                t1_10_dung_thoihan_cq++;
                            if (ToKhaiInfo.SheetInfos[2] != null)
                                t1_10_dung_thoihan_cq++;
                            if (ToKhaiInfo.SheetInfos[3] != null)
                                t1_10_dung_thoihan_cq++;

                            if (t1_10_dung_thoihan_cq > 1)
                            {
                                frm = new frmMessage("0511", "3", "", "Thông báo");
                                HTKKFile.SetNodeBackGroundYellow(sheet, 30, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage("0511"));
                                // A warning raises the level to 1 only if nothing was found yet,
                                // so it never lowers an earlier error level of 2.
                                if (level == 0)
                                    level = 1;
                                frm.ShowDialog();
                            }
                        }

                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet, 30, HTKKFile.ColumnLettersToIndex("O") - 1, false);
                    }
                }

                double giaTriCK050 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "O_50"));
                double giaTriCK051 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "O_51"));
                double giaTriCK052 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "O_52"));
                double giaTSign04 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "O_48"));
                double giaTSign06 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "O_49"));

                // The O_51 and O_52 checks apply only when O_50 exceeds O_48 minus O_49 and that
                // difference is zero or negative. For example, O_48 = 100, O_49 = 150 and O_50 = 0
                // gives 0 > -50 with -50 <= 0, so positive values in O_51 or O_52 are errors.
                if ((giaTriCK050 > (giaTSign04 - giaTSign06)) && ((giaTSign04 - giaTSign06) <= 0))
                {

                    if (giaTriCK051 > 0)
                    {
                        // Row 50, column 14 is the zero-based position of O51, the cell whose
                        // value was tested. Row 51 below is O52.
                        HTKKFile.SetNodeBackGroundPink(sheet, 50, 14, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_120")), 0);
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet, 50, 14, false);
                    }
                    if (giaTriCK052 > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, 51, 14, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_121")), 0);
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet, 51, 14, false);
                    }
                }
                else
                {
                    // When the condition does not hold, both cells are cleared, whatever they
                    // contain.
                    HTKKFile.RemoveValidate(sheet, 50, 14, false);
                    HTKKFile.RemoveValidate(sheet, 51, 14, false);
                }

                double giaTSign53 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "O_53"));
                double giaTriCK054;

                if (giaTSign53 > 0)
                {
                    giaTriCK054 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "O_54"));
                    // Flags O_54 above ten percent of O_53, compared by multiplying both sides to
                    // avoid division. For example, O_53 = 1000 and O_54 = 150 gives 15000 > 10000,
                    // an error, while O_54 = 100 gives 10000, which passes.
                    if ((100 * giaTriCK054) > (giaTSign53 * 10))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, 53, 14, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_37")), 0);
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet, 53, 14, false);
                    }
                }
                else
                {
                    // When O_53 is zero or negative, O_54 is not read and any mark on row 53 is
                    // removed.
                    HTKKFile.RemoveValidate(sheet, 53, 14, false);
                }
                double giaTriCK059 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "O_59"));
                int[] viTriO59 = GeneralFunctions.ArrayCellId("O_59");
                // O_59 must lie in the inclusive range 0 to 100. Exactly 0 and exactly 100 pass,
                // and -1 or 100.5 are errors. ArrayCellId returns column first and row second,
                // hence the [1], [0] order below.
                if (giaTriCK059 < 0 || giaTriCK059 > 100)
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, viTriO59[1], viTriO59[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_49")), 0);
                    level = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sheet, viTriO59[1], viTriO59[0], false);
                }
                double giaTSign61 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "O_62"));
                double giaTSign62 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "O_63"));
                double giaTSign63 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "O_64"));
                // O_62 must be at least O_63 plus O_64. For example, 500 against 300 + 250 = 550
                // is an error, and the mark goes on row 61 (zero-based O62).
                if (giaTSign61 < (giaTSign62 + giaTSign63))
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, 61, 14, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_51")), 0);
                    level = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sheet, 61, 14, false);
                }

                int m82 = 82;
                int colIndexF = HTKKFile.ColumnLettersToIndex("F") - 1;
                int colIndexI = HTKKFile.ColumnLettersToIndex("I") - 1;
                bool hopDongF82 = false;
                // hopDongF82 stays false unless the F82 cell is found. The cast below still throws
                // if that cell's value is not a bool.
                if (sheet.Cells[m82, colIndexF] != null)
                {
                    hopDongF82 = (bool)sheet.Cells[m82, colIndexF].Value;
                }
                int[] m82_list = new int[]{84, 86, 88, 90};
                for (int i = 0; i < m82_list.Length; i++)
                {
                    // The four column-I cells on rows 84, 86, 88 and 90 are editable only while
                    // F82 is ticked. Unticking it locks them again but leaves their values in
                    // place.
                    sheet.Cells[m82_list[i], colIndexI].Locked = !hopDongF82;
                    // Row 90 is only locked or unlocked and never checked for content.
                    if (m82_list[i] != 90)
                    {
                        // With F82 ticked, a cell counts as missing when its text is empty, or
                        // when it is a number cell whose value is 0. Unticked, every such cell is
                        // cleared.
                        if ((string.IsNullOrEmpty(ConvertHelpers.ConvertToString(sheet.Cells[m82_list[i], colIndexI].Value))
                             || (sheet.Cells[m82_list[i], colIndexI].CellType.ToString() == "NumberCellType" && ConvertHelpers.ConvertToDouble(sheet.Cells[m82_list[i], colIndexI].Value) == 0
                            )) && hopDongF82)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, m82_list[i], colIndexI, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_29")), 0);
                            level = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheet, m82_list[i], colIndexI, false);
                        }
                    }
                }
                //Kiem tra ngay hop dong
                int[] I87 = GeneralFunctions.ArrayCellId("I_87");
                // Text is the displayed text of the cell, so the date is parsed from what the user
                // sees rather than from the stored Value.
                string i87Val = sheet.Cells[I87[1], I87[0]].Text;
                bool i87TrungLap = false;
                if (!string.IsNullOrEmpty(i87Val))
                {
                    // The out flag reports whether the text converted to a date. The branches
                    // below depend on it, not on the returned value.
                    DateTime ngayHopDongF = HTKKFormater.ConvertToDateTime(i87Val, out i87TrungLap);
                    DateTime ngayHanNopTK = GeneralFunctions.GetHanNopToKhai(PeriodInfo, null);
                    // The first else belongs to the inner if. A parsed contract date on or before
                    // the filing deadline from GetHanNopToKhai gets yellow warning E_52. A later
                    // date clears the mark.
                    if (i87TrungLap)
                        if (DateTime.Compare(ngayHopDongF, ngayHanNopTK) <= 0)
                        {
                            HTKKFile.SetNodeBackGroundYellow(sheet, I87[1], I87[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_52")));
                            if(level == 0)
                                level = 1;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheet, I87[1], I87[0], false);
                        }
                    else if (!i87TrungLap)
                    {
                        // When the text does not convert, the cell gets message 0403 and the level
                        // is forced to 2. An empty cell skips all of this and keeps any existing
                        // mark.
                        HTKKFile.SetNodeBackGroundYellow(sheet, I87[1], I87[0], HTKKFile.GetMessage("0403"));
                        level = 2;
                    }
                }
                //Kiem tra ngay tra tien
                int[] N95 = GeneralFunctions.ArrayCellId("N_95");
                string n95Val = sheet.Cells[N95[1], N95[0]].Text;
                // These defaults are only placeholders. The comparisons below run only when both
                // out flags are true, so neither default is ever compared.
                DateTime ngayTra = DateTime.MinValue;
                bool n95CoGiaTri = false;
                bool j95CoGiaTri = false;
                if (!string.IsNullOrEmpty(n95Val))
                {
                    ngayTra = HTKKFormater.ConvertToDateTime(n95Val, out n95CoGiaTri);
                }
                int[] J95 = GeneralFunctions.ArrayCellId("J_95");
                string j95Val = sheet.Cells[J95[1], J95[0]].Text;
                DateTime j95NgayCap = new DateTime(1900, 1, 1);
                if (!string.IsNullOrEmpty(j95Val))
                {
                    j95NgayCap = HTKKFormater.ConvertToDateTime(j95Val, out j95CoGiaTri);
                }
                // The comparisons run only when both J95 and N95 hold convertible dates. Otherwise
                // the N95 marks stay as they were.
                if (j95CoGiaTri && n95CoGiaTri)
                {
                    // An issue date in J95 later than the payment date in N95 is an error. For
                    // example, J95 on the 10th and N95 on the 5th of the same month gets the pink
                    // mark E_92.
                    if (DateTime.Compare(j95NgayCap, ngayTra) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, N95[1], N95[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_92")), 0);
                        level = 2;
                    }
                    else
                    {
                        // The payment date is also compared with the date string that getDenNgayNC
                        // builds from the financial-year start in HeaderInfo and from Nam.
                        string ngayDauNamNC = getDenNgayNC(HeaderInfo.NgayBatDauNamTaiChinh, ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0));
                        bool ngayDauNamNCCG = false;
                        DateTime ngayDauNamNCDT = HTKKFormater.ConvertToDateTime(ngayDauNamNC, out ngayDauNamNCCG);
                        // If that string does not convert, N95 keeps whatever mark it had.
                        if (ngayDauNamNCCG)
                        {
                            // A payment date strictly after that date gets yellow warning E_91.
                            // The same day or earlier clears the mark.
                            if (DateTime.Compare(ngayDauNamNCDT, ngayTra) < 0)
                            {
                                HTKKFile.SetNodeBackGroundYellow(sheet, N95[1], N95[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_91")));
                                if (level == 0)
                                    level = 1;
                            }
                            else
                                HTKKFile.RemoveValidate(sheet, N95[1], N95[0], false);
                        }
                    }
                }
                // The final level maps 2 to pink, 1 to yellow and anything else to white on the
                // first tab.
                if (level == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #region ApplyOTotalFormula
        /// <summary>
        /// Writes into main-sheet cell O31 a formula adding E41 of sheet 1, E38 of sheet 2 and E50
        /// of sheet 3. checkTKChinh reads this total to decide which supplements are required.
        /// Sheets 1 to 3 must exist, otherwise the indexer throws and only a log entry results.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {

                // Each sheet name is wrapped in single quotes so that names with spaces still
                // parse. For example, names A, B and C give 'A'!E41+'B'!E38+'C'!E50.
                winFpSpread.Sheets[0].Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                    "'" + winFpSpread.Sheets[1].SheetName + "'!E41" +
                    "+'" + winFpSpread.Sheets[2].SheetName + "'!E38" + "+'" +
                    winFpSpread.Sheets[3].SheetName + "'!E50";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets the same formula text on the same cell as ClearData_1.
        /// </summary>
        public void ClearData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                    "'" + winFpSpread.Sheets[1].SheetName + "'!E41" +
                    "+'" + winFpSpread.Sheets[2].SheetName + "'!E38" + "+'" +
                    winFpSpread.Sheets[3].SheetName + "'!E50";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets the same formula text on the same cell as ClearData_1.
        /// </summary>
        public void ClearData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                    "'" + winFpSpread.Sheets[1].SheetName + "'!E41" +
                    "+'" + winFpSpread.Sheets[2].SheetName + "'!E38" + "+'" +
                    winFpSpread.Sheets[3].SheetName + "'!E50";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        //Hàm kiểm tra phụ lục 3-1A
        private void checkPL3_1A(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0; // 0 chua kiem tra, 1 vang, 2 do
                // Key 1 holds the level for sheet 1. A missing key starts the check at 0.
                levelWarning.TryGetValue(1, out level);

                SheetView sheet = winFpSpread.Sheets[1];
                double total_ValueE24 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "E_24"));
                double submitValue_E23 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "E_23"));
                int[] e24 = GeneralFunctions.ArrayCellId("E_24");
                // E_24 must not exceed E_23. A larger value marks E24 pink with message E_12 and
                // sets level 2.
                if (total_ValueE24 > submitValue_E23)
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, e24[1], e24[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_12")), 0);
                    level = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sheet, e24[1], e24[0], false);
                }

                double total_ValueE36 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "E_36"));
                double submitValue_E35 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "E_35"));
                // E_36 above E_35 is only a warning. The yellow mark goes on row 35, column 4, the
                // zero-based position of E36.
                if (total_ValueE36 > submitValue_E35)
                {
                    HTKKFile.SetNodeBackGroundYellow(sheet, 35, 4, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_13")));
                    // The warning never lowers an error level already reached by the E_24 check.
                    if (level == 0)
                        level = 1;
                }
                else
                {
                    HTKKFile.RemoveValidate(sheet, 35, 4, false);
                }
                // The result colors tab 1 only. Cells on other sheets are untouched.
                if (level == 2)
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        //Hàm kiểm tra phụ lục 3-1B
        private void checkPL3_1B(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0; // 0 chua kiem tra, 1 vang, 2 do
                // Key 2 holds the level for sheet 2. The method runs no cell checks and only
                // reflects that stored level.
                levelWarning.TryGetValue(2, out level);

                SheetView sheet = winFpSpread.Sheets[2];
                // A hidden sheet keeps its current tab color.
                if (sheet.Visible)
                {
                    if (level == 2)
                        winFpSpread.TabStrip[2].BackColor = System.Drawing.Color.Pink;
                    else if (level == 1)
                        winFpSpread.TabStrip[2].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[2].BackColor = System.Drawing.Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        //Hàm kiểm tra phụ lục 3-1C
        private void checkPL3_1C(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0; // 0 chua kiem tra, 1 vang, 2 do
                levelWarning.TryGetValue(3, out level);

                SheetView sheet = winFpSpread.Sheets[3];
                // The E_50 comparison and the tab coloring happen only while sheet 3 is visible.
                if (sheet.Visible)
                {
                    double giaTriE50 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheet, "E_50"));
                    // O_31 on the main sheet is the cell holding ClearData_1's formula, of which
                    // sheet 3's E50 is one term. Once recalculated, the two are equal when the
                    // sheet 1 and sheet 2 terms add to zero.
                    double giaTriTK_O31 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_31"));
                    int[] viTriE50 = GeneralFunctions.ArrayCellId("E_50");
                    // Equality only removes the mark on E50. A mismatch leaves any existing mark
                    // as it is.
                    if (giaTriE50 == giaTriTK_O31)
                    {
                        HTKKFile.RemoveValidate(sheet, viTriE50[1], viTriE50[0], false);
                    }
                    // The tab color comes from the stored level under key 3, since this method
                    // never raises it.
                    if (level == 2)
                        winFpSpread.TabStrip[3].BackColor = System.Drawing.Color.Pink;
                    else if (level == 1)
                        winFpSpread.TabStrip[3].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[3].BackColor = System.Drawing.Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
