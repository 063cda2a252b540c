/*
 * Runs three sheets of a FarPoint Spread form. It sets cell locks and checkbox defaults when data
 * is bound, reacts to checkbox clicks and cell edits, and validates the sheets when a check is
 * requested. Each sheet has a checkbox that pulls figures from the prior year's XML data file:
 * getPathDataFileOld builds that file's path, and getSoKyTruoc copies its values into reference
 * columns and, on a click, also into the editable columns. checkSoNamTruoc compares the editable
 * columns with those references and marks cells that differ in yellow. Validate_N and
 * isValidDuLieuTK fold each sheet's result into its tab colour: white for clean, yellow for a
 * warning, pink for an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Entity;


namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no instance fields. Each call works on the FpSpread and info objects passed in, and
    /// the only shared members are the static formula templates and column indexes below.
    /// </summary>
    public class BctcHtxB01Tt24Nckt235
    {
        /// <summary>
        /// Template for column V on sheet 2, where {0} is the 1-based row number. The cell shows
        /// J+P-S-M when that is positive, else 0. For J=100, P=50, S=30 and M=40 it gives 80.
        /// </summary>
        private static string formulaCol5 = "IF(J{0}+P{0}-S{0}-M{0}>0,J{0}+P{0}-S{0}-M{0},0)";
        /// <summary>
        /// Mirror of formulaCol5 for column Y: it shows M+S-P-J when positive, so at most one of V
        /// and Y is non-zero. With M raised to 200 in the example above, V becomes 0 and Y becomes
        /// 80.
        /// </summary>
        private static string formulaCol6 = "IF(M{0}+S{0}-P{0}-J{0}>0,M{0}+S{0}-P{0}-J{0},0)";

        /// <summary>
        /// Zero-based column indexes, recomputed on each read. ColumnLettersToIndex yields a
        /// 1-based number, the same number that the rest of this class subtracts one from before
        /// indexing Cells. CellChange_2 compares these with iCol - 1.
        /// </summary>
        private static int idxCol_J { get { return HTKKFile.ColumnLettersToIndex("J") - 1; } }
        private static int idxCol_M { get { return HTKKFile.ColumnLettersToIndex("M") - 1; } }
        private static int idxCol_P { get { return HTKKFile.ColumnLettersToIndex("P") - 1; } }
        private static int idxCol_S { get { return HTKKFile.ColumnLettersToIndex("S") - 1; } }
        private static int idxCol_V { get { return HTKKFile.ColumnLettersToIndex("V") - 1; } }
        private static int idxCol_Y { get { return HTKKFile.ColumnLettersToIndex("Y") - 1; } }

        /// <summary>
        /// AHTKHAI
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                #region sheet angiay
                SheetView sheet = winFpSpread.Sheets[0];
                // ArrayCellId returns a cell as {column, row} in 0-based form, as the Cells[id[1],
                // id[0]] uses below show, and GetValueCustom is given both plus one. The text it
                // returns goes to Convert.ToBoolean, which throws on anything but true or false;
                // the catch then logs and rethrows.
                int[] iTieuMucApDung = GeneralFunctions.ArrayCellId("D_20");
                string isCheck = GeneralFunctions.GetValueCustom(sheet, iTieuMucApDung[1] + 1, iTieuMucApDung[0] + 1, "2");
                // Row index 19 is sheet row 20, the same R20 that Validate_0 requires when D20 is
                // ticked. R20 stays editable only while the D_20 box is ticked.
                sheet.Cells[19, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = !Convert.ToBoolean(isCheck);
                // Unticks the D_28 select-all box on every bind, so it agrees with the P column
                // locks set next, which all start locked.
                winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("D_28")[1], GeneralFunctions.ArrayCellId("D_28")[0]].Value = false;
                // Zero-based rows 47 to 73 are sheet rows 48 to 74. ButtonClick_0 unlocks them
                // again, except row 57, when D_28 is ticked.
                for (int row = 47; row <= 73; row++)
                {
                    sheet.Cells[row, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = true;
                }
                #endregion
                int[] iLayDLKyTruoc = GeneralFunctions.ArrayCellId("D_22");
                string isCheck2 = GeneralFunctions.GetValueCustom(sheet, iLayDLKyTruoc[1] + 1, iLayDLKyTruoc[0] + 1, "2");
                // With D_22 ticked, prior-year data is reloaded with isReadDataFile true. Only the
                // reference column AC is refreshed, and amounts already held in W stay as they
                // are.
                if (Convert.ToBoolean(isCheck2))
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, true, true, true);
                }
            }
            catch (Exception ex)
            {
                // Logs under this method's name and rethrows, so the caller also sees the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        /// <summary>
        /// AKQKDoanhThu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                #region sheet angiay
                SheetView sheet = winFpSpread.Sheets[1];
                winFpSpread.Sheets[1].Cells[GeneralFunctions.ArrayCellId("D_15")[1], GeneralFunctions.ArrayCellId("D_15")[0]].Value = false;
                for (int row = 24; row <= 39; row++)
                {
                    sheet.Cells[row, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = true;
                }
                #endregion
                int[] iLayDLKyTruoc = GeneralFunctions.ArrayCellId("D_13");
                string isCheck2 = GeneralFunctions.GetValueCustom(sheet, iLayDLKyTruoc[1] + 1, iLayDLKyTruoc[0] + 1, "2");
                // D_13 is sheet 1's prior-year checkbox. With it ticked and isReadDataFile true,
                // only column M receives the prior-year J values, and column K is left alone.
                if (Convert.ToBoolean(isCheck2))
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, true, true, true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        /// <summary>
        /// BKQKHDDT
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                #region sheet angiay
                // Sheet 2 has no locks to set on bind. Only its D_37 checkbox decides whether the
                // AD and AE reference columns are refilled from the prior-year file.
                SheetView sheet = winFpSpread.Sheets[2];
                int[] iTieuMucApDung = GeneralFunctions.ArrayCellId("D_37");
                string isCheck = GeneralFunctions.GetValueCustom(sheet, iTieuMucApDung[1] + 1, iTieuMucApDung[0] + 1, "2");
                if (Convert.ToBoolean(isCheck))
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, true, true, true);
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        /// <summary>
        /// Nhập âm thành dương
        /// </summary>
        /// <param name="ctNhapAm"></param>
        /// <param name="winFpSpread"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public static void NhapAmDuong(string ctNhapAm, FpSpread winFpSpread, long iRow, long iCol)
        {
            // Builds a cell name such as "R_55" from the 1-based column and row, then looks it up
            // in ctNhapAm as a whole key, so "R_5" does not match "R_55".
            string ct = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow.ToString();
            // Only a positive number is negated: entering 100 in R55 turns it into -100, while 0
            // and negative amounts are left as they are. Running it again on the same cell changes
            // nothing, since -100 is no longer above zero.
            if (Regex.IsMatch(ctNhapAm, "(?<![A-Za-z0-9_])" + Regex.Escape(ct) + "(?![A-Za-z0-9_])") && ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
            {
                winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * (-1);
            }
        }


        /// <summary>
        /// CellChange sheet AHTKHAI (0)
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Keys are separated by ';' and matched whole by NhapAmDuong, so only R55 and W55 are
            // forced negative. The index test is needed because NhapAmDuong reads and writes
            // ActiveSheet, and without it sheet 0's list would apply to edits on any sheet.
            string ctNhapAm = "R_55;W_55";
            if (winFpSpread.ActiveSheetIndex == 0) NhapAmDuong(ctNhapAm, winFpSpread, iRow, iCol);
        }


        /// <summary>
        /// CellChange sheet AKQKDoanhThu (1)
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public static void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
        }


        /// <summary>
        /// CellChange sheet BKQKHDDT (2)
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public static void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // E1_1F 53 62 79 86 87 88 89 90 91 103
            try
            {
                // Works on Sheets[2] directly and does not check which sheet is active.
                SheetView sheet = winFpSpread.Sheets[2];
                // Rows are 1-based and wrapped in '~' so that IndexOf matches whole numbers only.
                // For example, row 8 is not found inside ~89~.
                string noChanges = "~53~62~79~86~87~88~89~90~91~103~";
                if (noChanges.IndexOf("~" + iRow.ToString() + "~") >= 0)
                {
                    // iCol is 1-based, hence the -1 before comparing it with the 0-based idxCol_
                    // properties. Only an edit to J, M, P or S on a listed row rewrites the
                    // formulas.
                    if (iCol - 1 == idxCol_J || iCol - 1== idxCol_M || iCol - 1 == idxCol_P || iCol - 1 == idxCol_S)
                    {
                        // The formulas are written on the edited row itself; for row 53, V gets
                        // IF(J53+P53-S53-M53>0,...,0) and Y gets the mirror. An error is logged
                        // and not rethrown, so a cell edit never fails because of this handler.
                        sheet.Cells[(int)iRow - 1, idxCol_V].Formula = string.Format(formulaCol5, iRow.ToString());
                        sheet.Cells[(int)iRow - 1, idxCol_Y].Formula = string.Format(formulaCol6, iRow.ToString());
                    }
                }
            }
            catch(Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Valid dữ liệu tờ khai khi kích nút "Kiểm tra"
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="levelWarning"></param>
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Trang A giấy
                if (ToKhaiInfo.SheetInfos[0] != null) Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                // Các trang khác
                if (ToKhaiInfo.SheetInfos[1] != null) Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                // A sheet whose SheetInfos entry is null is not validated, and it keeps its
                // current tab colour unless levelWarning names it.
                if (ToKhaiInfo.SheetInfos[2] != null) Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);

                int tabIdx, warningLevel;
                // levelWarning maps a tab index to level 0, 1 or 2 and is applied after the
                // per-sheet checks, under the same rules. A level of 0 resets the tab to white
                // even when Validate_N had coloured it.
                foreach (KeyValuePair<int, int> tabState in levelWarning)
                {
                    tabIdx = tabState.Key;
                    warningLevel = tabState.Value;
                    // nếu trạng thái xuất hiện lỗi thì thôi qua tab khác check lỗi
                    if (warningLevel == 2 && winFpSpread.TabStrip[tabIdx].BackColor == Color.Pink)
                        continue;
                    // nếu trạng thái đã có warning thì thôi hì hì
                    if (warningLevel == 1 && winFpSpread.TabStrip[tabIdx].BackColor == Color.Yellow)
                        continue;
                    // Level 2 turns the tab pink. Level 1 turns only a white tab yellow, so a
                    // warning never hides a pink error. Any other level changes nothing.
                    if (warningLevel == 2 && winFpSpread.TabStrip[tabIdx].BackColor != Color.Pink)
                        winFpSpread.TabStrip[tabIdx].BackColor = Color.Pink;
                    else if (warningLevel == 1 && winFpSpread.TabStrip[tabIdx].BackColor == Color.White)
                    {
                        winFpSpread.TabStrip[tabIdx].BackColor = Color.Yellow;
                    }
                    else if (warningLevel == 0) winFpSpread.TabStrip[tabIdx].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Valid trang 0
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // iTrang is both the sheet index and the tab index. level collects 0 (clean), 1
                // (warning) or 2 (error) for that tab.
                int iTrang = 0;
                int level = 0;
                SheetView sheet1 = winFpSpread.Sheets[0];
                #region Lỗi 1 - sheet angiay
                // Row 20 is 1-based here. The cells used are D20 (the checkbox) and R20, the same
                // R20 that AutoBindData_0 and ButtonClick_0 lock and unlock.
                int iRow1 = 20;
                // iCol le column R
                int iCol = HTKKFile.ColumnLettersToIndex("R");
                int iCol1 = HTKKFile.ColumnLettersToIndex("D");
                // để ý lỗi 1
                if (ConvertHelpers.ConvertToBool(sheet1.Cells[iRow1 - 1, iCol1 - 1].Value))
                {
                    // Only emptiness is tested: any text in R20 clears the error, and an unticked
                    // D20 clears it too.
                    if (string.IsNullOrEmpty(sheet1.Cells[iRow1 - 1, iCol - 1].Text))
                    {
                        // "19_2" loi kiem tra E_17 vi sau khi chuyen sang la E_17 
                        // sẽ set background as error
                        HTKKFile.SetNodeBackGroundPink(sheet1, iRow1 -1, iCol - 1, HTKKFile.GetMessage(sheet1, GeneralFunctions.ArrayCellId("E_17")));
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet1, iRow1 - 1, iCol - 1);
                    }
                }
                else
                {
                    // Xóa giá trị error đi
                    HTKKFile.RemoveValidate(sheet1, iRow1 - 1, iCol - 1);
                }
                #endregion
                #region Lỗi 2 - sheet angiay

                // D_22 is the same prior-year checkbox that AutoBindData_0 and ButtonClick_0 read
                // before loading data.
                int[] iLayDLKyTruoc = GeneralFunctions.ArrayCellId("D_22");
                string isCheck2 = GeneralFunctions.GetValueCustom(sheet1, iLayDLKyTruoc[1] + 1, iLayDLKyTruoc[0] + 1, "2");
                // The prior-year comparison runs even when D_22 is unticked. With isCheck false it
                // only clears earlier warnings. A warning it coloured on the tab is kept below.
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, iTrang, Convert.ToBoolean(isCheck2));
                if (level == 0 && winFpSpread.TabStrip[iTrang].BackColor == Color.Yellow) level = 1;
                #endregion
                // nếu trạng thái xuất hiện lỗi thì thôi qua tab khác check lỗi
                if (level == 2 && winFpSpread.TabStrip[iTrang].BackColor == Color.Pink)
                    return;
                // nếu trạng thái đã có warning thì thôi hì hì
                if (level == 1 && winFpSpread.TabStrip[iTrang].BackColor == Color.Yellow)
                    return;
                // Colour rules shared by every validator. Level 2 makes the tab pink, and level 1
                // turns only a white tab yellow, so a pink tab stays pink. Level 0 resets the tab
                // to white. For example, a missing R20 with no prior-year difference gives level 2
                // and a pink tab.
                if (level == 2 && winFpSpread.TabStrip[iTrang].BackColor != Color.Pink)
                    winFpSpread.TabStrip[iTrang].BackColor = Color.Pink;
                else if (level == 1 && winFpSpread.TabStrip[iTrang].BackColor == Color.White) winFpSpread.TabStrip[iTrang].BackColor = Color.Yellow;
                else if (level == 0) winFpSpread.TabStrip[iTrang].BackColor = Color.White;
                // hết lỗi 1, 2 sheet angiay
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        /// <summary>
        /// Valid trang 1 AKQKDoanhThu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int iTrang = 1;
                int level = 0;
                SheetView sheet1 = winFpSpread.Sheets[1];
                // D_13 is sheet 1's prior-year checkbox, also read by AutoBindData_1 and
                // ButtonClick_1.
                int[] iLayDLKyTruoc = GeneralFunctions.ArrayCellId("D_13");
                string isCheck2 = GeneralFunctions.GetValueCustom(sheet1, iLayDLKyTruoc[1] + 1, iLayDLKyTruoc[0] + 1, "2");
                // level takes the warning that checkSoNamTruoc has already coloured on the tab,
                // so the colour code below keeps it.
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, iTrang, Convert.ToBoolean(isCheck2));
                if (winFpSpread.TabStrip[iTrang].BackColor == Color.Yellow) level = 1;
                // nếu trạng thái xuất hiện lỗi thì thôi qua tab khác check lỗi
                if (level == 2 && winFpSpread.TabStrip[iTrang].BackColor == Color.Pink)
                    return;
                // nếu trạng thái đã có warning thì thôi hì hì
                if (level == 1 && winFpSpread.TabStrip[iTrang].BackColor == Color.Yellow)
                    return;
                // Sheet 1 has no error check of its own, so level here is 0 or 1. With a yellow
                // tab the method has already returned; otherwise the tab is set white.
                if (level == 2 && winFpSpread.TabStrip[iTrang].BackColor != Color.Pink)
                    winFpSpread.TabStrip[iTrang].BackColor = Color.Pink;
                else if (level == 1 && winFpSpread.TabStrip[iTrang].BackColor == Color.White) winFpSpread.TabStrip[iTrang].BackColor = Color.Yellow;
                else if (level == 0) winFpSpread.TabStrip[iTrang].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        /// <summary>
        /// Valid trang 2 BKQKHDDT
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int iTrang = 2;
                int level = 0;
                SheetView sheet1 = winFpSpread.Sheets[2];
                // D_37 is sheet 2's prior-year checkbox, also read by AutoBindData_2 and
                // ButtonClick_2.
                int[] iLayDLKyTruoc = GeneralFunctions.ArrayCellId("D_37");
                string isCheck2 = GeneralFunctions.GetValueCustom(sheet1, iLayDLKyTruoc[1] + 1, iLayDLKyTruoc[0] + 1, "2");
                // On this sheet checkSoNamTruoc compares J with AD and M with AE, and it may
                // already have coloured the tab. Reading that colour back on the next line keeps
                // the warning.
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, iTrang, Convert.ToBoolean(isCheck2));
                if (winFpSpread.TabStrip[iTrang].BackColor == Color.Yellow) level = 1;
                // nếu trạng thái xuất hiện lỗi thì thôi qua tab khác check lỗi
                if (level == 2 && winFpSpread.TabStrip[iTrang].BackColor == Color.Pink)
                    return;
                // nếu trạng thái đã có warning thì thôi hì hì
                if (level == 1 && winFpSpread.TabStrip[iTrang].BackColor == Color.Yellow)
                    return;
                // As on sheet 1, level never reaches 2 here, so the tab either keeps the yellow
                // set by the comparison or is reset to white.
                if (level == 2 && winFpSpread.TabStrip[iTrang].BackColor != Color.Pink)
                    winFpSpread.TabStrip[iTrang].BackColor = Color.Pink;
                else if (level == 1 && winFpSpread.TabStrip[iTrang].BackColor == Color.White) winFpSpread.TabStrip[iTrang].BackColor = Color.Yellow;
                else if (level == 0) winFpSpread.TabStrip[iTrang].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        /// <summary>
        /// Receives the clicked cell's 0-based row and column. Each block reacts only when that
        /// cell is one of the checkboxes D_20, D_22 or D_28, and it reads the box's current value.
        /// </summary>
        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            #region click trang A giấy
            // Cập nhật trạng thái bị khóa trên sheet COVER
            SheetView sheet1 = winFpSpread.Sheets[0];
            int[] iTieuMucApDung = GeneralFunctions.ArrayCellId("D_20");
            string isCheck = GeneralFunctions.GetValueCustom(sheet1, iTieuMucApDung[1] + 1, iTieuMucApDung[0] + 1, "2");

            // When D_20 is unticked, R20 is locked and both R20 and AC20 are emptied, so no amount
            // remains in a field the user can no longer edit.
            if (idxCol == iTieuMucApDung[0] && idxRow == iTieuMucApDung[1])
            {
                sheet1.Cells[19, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = !Convert.ToBoolean(isCheck);
                if (!Convert.ToBoolean(isCheck))
                    sheet1.Cells[19, HTKKFile.ColumnLettersToIndex("R") - 1].Text = "";
                if (!Convert.ToBoolean(isCheck))
                    sheet1.Cells[19, HTKKFile.ColumnLettersToIndex("AC") - 1].Text = "";
            }
            int[] iLayDLKyTruoc = GeneralFunctions.ArrayCellId("D_22");
            string isCheck2 = GeneralFunctions.GetValueCustom(sheet1, iLayDLKyTruoc[1] + 1, iLayDLKyTruoc[0] + 1, "2");
            if (idxCol == iLayDLKyTruoc[0] && idxRow == iLayDLKyTruoc[1])
            {
                // Passing isReadDataFile false makes getSoKyTruoc also write the editable column
                // W. Ticking copies the prior-year R values into both W and AC; unticking, or a
                // missing file, sets W to 0.
                getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, false, Convert.ToBoolean(isCheck2), true);
            }
            int[] checkAllSelect = GeneralFunctions.ArrayCellId("D_28");
            string isCheckSelectAll = GeneralFunctions.GetValueCustom(sheet1, checkAllSelect[1] + 1, checkAllSelect[0] + 1, "2");
            if (idxCol == checkAllSelect[0] && idxRow == checkAllSelect[1])
            {
                for (int row = 47; row <= 73; row++)
                {
                    var listState = new List<int> { 57 };
                    // Row 57 (0-based 56) is skipped, so it keeps the lock AutoBindData_0 gave it,
                    // while the other P cells follow the D_28 box.
                    if (listState.Contains(row + 1)) continue;
                    else
                        sheet1.Cells[row, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(isCheckSelectAll);

                }
            }
            #endregion
        }


        public void ButtonClick_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            #region click trang AKQKDoanhThu
            SheetView sheet = winFpSpread.Sheets[1];
            int[] iLayDLKyTruoc = GeneralFunctions.ArrayCellId("D_13");
            string isCheck2 = GeneralFunctions.GetValueCustom(sheet, iLayDLKyTruoc[1] + 1, iLayDLKyTruoc[0] + 1, "2");
            if (idxCol == iLayDLKyTruoc[0] && idxRow == iLayDLKyTruoc[1])
            {
                // With isReadDataFile false, a tick copies the prior-year J values into both K and
                // M, and an untick or a missing file sets K to 0.
                getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, false, Convert.ToBoolean(isCheck2), true);
            }
            int[] checkAllSelect = GeneralFunctions.ArrayCellId("D_15");
            string isCheckSelectAll = GeneralFunctions.GetValueCustom(sheet, checkAllSelect[1] + 1, checkAllSelect[0] + 1, "2");
            if (idxCol == checkAllSelect[0] && idxRow == checkAllSelect[1])
            {
                for (int row = 24; row <= 39; row++)
                {
                    sheet.Cells[row, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = !Convert.ToBoolean(isCheckSelectAll);
                }
            }
            #endregion
        }


        public void ButtonClick_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            #region trang BKQKHDDT
            SheetView sheet = winFpSpread.Sheets[2];
            int[] iLayDLKyTruoc = GeneralFunctions.ArrayCellId("D_37");
            string isCheck2 = GeneralFunctions.GetValueCustom(sheet, iLayDLKyTruoc[1] + 1, iLayDLKyTruoc[0] + 1, "2");
            if (idxCol == iLayDLKyTruoc[0] && idxRow == iLayDLKyTruoc[1])
            {
                // A tick fills J and AD from the prior-year V column, and M and AE from the
                // prior-year Y column. An untick or a missing file sets only J and M to 0.
                getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, false, Convert.ToBoolean(isCheck2), true);
            }
            #endregion
        }


        /// <summary>
        /// Hàm tái cấu trúc Khi kích vào checkbox lấy dữ liệu kỳ trước
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="sheetIndex"></param>
        /// <param name="isReadDataFile"></param>
        /// <param name="isCheckLayDl"></param>
        /// <param name="callIsCheck"></param>
        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isReadDataFile, bool isCheckLayDl, bool callIsCheck)
        {
            try
            {
                List<string> lsPathDataFile = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                // Only the first path is used. If getPathDataFileOld failed and returned an empty
                // list, this index throws and the catch below logs it.
                var pathDataFileOld = lsPathDataFile[0];
                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                // These column numbers are 1-based, as returned by ColumnLettersToIndex, and every
                // Cells access subtracts one. Sheets 0 and 1 use one source column and two
                // targets; sheet 2 uses two sources with two targets each.
                int idxCol_NamTruoc = 0, idxCol_Nam = 0, idxCol_Nam2 = 0;
                int idxCol_NamTruoc1 = 0, idxCol_Nam1 = 0;
                int idxCol_NamTruoc2 = 0, idxCol_Nam3 = 0, idxCol_NamTruoc3 = 0, idxCol_NamTruoc4 = 0;
                if (sheetIndex == 0)
                {
                    idxCol_NamTruoc = HTKKFile.ColumnLettersToIndex("R");
                    idxCol_Nam = HTKKFile.ColumnLettersToIndex("W");
                    idxCol_Nam2 = HTKKFile.ColumnLettersToIndex("AC");
                }
                else if (sheetIndex == 1)
                {
                    idxCol_NamTruoc = HTKKFile.ColumnLettersToIndex("J");
                    idxCol_Nam = HTKKFile.ColumnLettersToIndex("K");
                    idxCol_Nam2 = HTKKFile.ColumnLettersToIndex("M");
                }
                else
                {
                    // Any sheetIndex other than 0 and 1 takes this sheet 2 layout.
                    idxCol_NamTruoc1 = HTKKFile.ColumnLettersToIndex("J");
                    idxCol_Nam1 = HTKKFile.ColumnLettersToIndex("M");
                    idxCol_NamTruoc2 = HTKKFile.ColumnLettersToIndex("V");
                    idxCol_Nam3 = HTKKFile.ColumnLettersToIndex("Y");
                    idxCol_NamTruoc3 = HTKKFile.ColumnLettersToIndex("AD");
                    idxCol_NamTruoc4 = HTKKFile.ColumnLettersToIndex("AE");
                }
                // A missing file is handled like an unticked box and falls through to the else
                // branch.
                if (File.Exists(pathDataFileOld) && isCheckLayDl)
                {
                    HTKKCMCSheetInfo sheetOld = new HTKKCMCSheetInfo();
                    // The prior-year file is parsed into a fresh HTKKCMCSheetInfo. Its StaticCells
                    // carry the 1-based RowIndex and ColIndex of their templates.
                    sheetOld.GetDetailSheetInfo(pathDataFileOld);
                    if (sheetIndex == 2)
                    {
                        // Index 0 of StaticCells is skipped in this loop and in every later one.
                        for (int i = 1; i < sheetOld.StaticCells.Count; i++)
                        {
                            // Old column Y values go to AE, the reference that checkSoNamTruoc
                            // compares M against, and into M itself only when isReadDataFile is
                            // false.
                            if (sheetOld.StaticCells[i].CellTemplate.ColIndex == idxCol_Nam3)
                            {
                                sheet.Cells[sheetOld.StaticCells[i].CellTemplate.RowIndex - 1, idxCol_NamTruoc4 - 1].Value =
                                    ConvertHelpers.ConvertToDouble(sheetOld.StaticCells[i].Value);
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[sheetOld.StaticCells[i].CellTemplate.RowIndex - 1, idxCol_Nam1 - 1].Value =
                                   ConvertHelpers.ConvertToDouble(sheetOld.StaticCells[i].Value);
                                }
                            }
                            // Likewise, old column V values go to AD, and to J when isReadDataFile
                            // is false. The old cell's row is reused as it is, so a value from old
                            // row 53 lands on row 53.
                            if (sheetOld.StaticCells[i].CellTemplate.ColIndex == idxCol_NamTruoc2)
                            {
                                sheet.Cells[sheetOld.StaticCells[i].CellTemplate.RowIndex - 1, idxCol_NamTruoc3 - 1].Value =
                                    ConvertHelpers.ConvertToDouble(sheetOld.StaticCells[i].Value);
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[sheetOld.StaticCells[i].CellTemplate.RowIndex - 1, idxCol_NamTruoc1 - 1].Value =
                                   ConvertHelpers.ConvertToDouble(sheetOld.StaticCells[i].Value);
                                }
                            }
                        }
                    }
                    else
                    {
                        for (int i = 1; i < sheetOld.StaticCells.Count; i++)
                        {
                            // For sheets 0 and 1, the old source column (R or J) feeds the
                            // reference column (AC or M) and, on a click, the editable column (W
                            // or K).
                            if (sheetOld.StaticCells[i].CellTemplate.ColIndex == idxCol_NamTruoc)
                            {
                                sheet.Cells[sheetOld.StaticCells[i].CellTemplate.RowIndex - 1, idxCol_Nam2 - 1].Value =
                                    ConvertHelpers.ConvertToDouble(sheetOld.StaticCells[i].Value);
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[sheetOld.StaticCells[i].CellTemplate.RowIndex - 1, idxCol_Nam - 1].Value =
                                   ConvertHelpers.ConvertToDouble(sheetOld.StaticCells[i].Value);
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (sheetIndex == 2)
                    {
                        // Without prior-year data, the current sheet's own StaticCells supply the
                        // rows. Only the editable columns are zeroed, and only when isReadDataFile
                        // is false, so reference columns keep any earlier values and a bind
                        // changes nothing here.
                        for (int i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
                        {
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == idxCol_Nam3)
                            {
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, idxCol_Nam1 - 1].Value = 0;
                                }
                            }
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == idxCol_NamTruoc2)
                            {
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, idxCol_NamTruoc1 - 1].Value = 0;
                                }
                            }
                        }
                    }
                    else
                    {
                        for (int i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
                        {
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == idxCol_NamTruoc)
                            {
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, idxCol_Nam - 1].Value = 0;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception es)
            {
                // Failures are logged and swallowed, so a bad prior-year file leaves the sheet as
                // far as it got filled.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, es);
            }
        }

        /// <summary>
        /// Lấy đường dẫn file dữ liệu của năm trước
        /// </summary>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="sheetIndex"></param>
        /// <returns></returns>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            // Returns a list holding one path, or an empty list if building the path threw.
            List<string> lsPathDataFile = new List<string>();
            try
            {
                // Base path: DATAFILES, then the taxpayer's mst folder, then this sheet's DataFile
                // name.
                string pathDataFileOld = HTKKConfig.DATAFILES + @"\" + TTinChung.mst + @"\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                string tuNgayOld = "", denNgayOld = "";

                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    // Unless both period dates are set, the base path is returned with no year or
                    // date suffix.
                    lsPathDataFile.Add(pathDataFileOld);
                    return lsPathDataFile;
                }
                // Each date is split on '/' and its parts joined, with the last part reduced by
                // one: 01/01/2024 gives 01012023 and 31/12/2024 gives 31122023. A date with fewer
                // than three parts throws, and the list comes back empty.
                tuNgayOld = PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0) - 1).ToString();
                denNgayOld = PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2], 0) - 1).ToString();

                // With Nam 2024 and VersionXML 2.0.1, the name ends in
                // _2023_01012023_31122023_201.xml. File.Exists in the callers therefore finds only
                // a file named for the previous year's period and the same version, once dots and
                // underscores are removed.
                pathDataFileOld = pathDataFileOld + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_" + tuNgayOld
                   + "_" + denNgayOld + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";

                lsPathDataFile.Add(pathDataFileOld);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return lsPathDataFile;
        }


        /// <summary>
        /// Function check giá trị từng ô so với năm trước (0)
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="sheetIndex"></param>
        /// <param name="isCheck"></param>
        private void checkSoNamTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isCheck)
        {
            try
            {
                // level is only ever 0 or 1 in this method; nothing here sets 2.
                int level = 0;
                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                List<string> lsPathDataFile = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                int idxCol_NamTruoc = 0, idxCol_Nam = 0, idxCol_Nam2 = 0;
                int idxCol_NamTruoc1 = 0, idxCol_Nam1 = 0;
                int idxCol_NamTruoc2 = 0, idxCol_Nam3 = 0, idxCol_NamTruoc3 = 0, idxCol_NamTruoc4 = 0;
                string textWarning = "";
                if (sheetIndex == 0)
                {
                    idxCol_NamTruoc = HTKKFile.ColumnLettersToIndex("R");
                    idxCol_Nam = HTKKFile.ColumnLettersToIndex("W");
                    idxCol_Nam2 = HTKKFile.ColumnLettersToIndex("AC");
                    // The warning text is read from column E of the last sheet, at 0-based row 70,
                    // 71 or 72 for sheets 0, 1 and 2. Any other sheetIndex leaves the text empty
                    // and every column number at 0.
                    textWarning = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[70, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                }
                else if (sheetIndex == 2)
                {
                    idxCol_NamTruoc1 = HTKKFile.ColumnLettersToIndex("J");
                    idxCol_Nam1 = HTKKFile.ColumnLettersToIndex("M");
                    idxCol_NamTruoc2 = HTKKFile.ColumnLettersToIndex("V");
                    idxCol_Nam3 = HTKKFile.ColumnLettersToIndex("Y");
                    idxCol_NamTruoc3 = HTKKFile.ColumnLettersToIndex("AD");
                    idxCol_NamTruoc4 = HTKKFile.ColumnLettersToIndex("AE");
                    textWarning = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[72, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                }
                else if (sheetIndex == 1)
                {
                    idxCol_NamTruoc = HTKKFile.ColumnLettersToIndex("J");
                    idxCol_Nam = HTKKFile.ColumnLettersToIndex("K");
                    idxCol_Nam2 = HTKKFile.ColumnLettersToIndex("M");
                    textWarning = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[71, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                }
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                // Rows come from the current form's StaticCells. Only cells whose template column
                // is an editable target, and that are not locked, are compared.
                for (int i = 1; i < sheetInfo.StaticCells.Count; i++)
                {
                    // The file test repeats for every cell. Without the prior-year file, no cell
                    // is marked or cleared, level stays 0, and the tab is set white below.
                    if (File.Exists(lsPathDataFile[0]))
                    {
                        if (sheetIndex == 2)
                        {
                            if (sheetInfo.StaticCells[i].CellTemplate.ColIndex == idxCol_NamTruoc1 && !sheet.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, idxCol_NamTruoc1 - 1].Locked)
                            {
                                // value1 is read through GetValueCustom with 1-based row and
                                // column, and value2 straight from the AD reference cell. Both go
                                // through ConvertToDouble, so 1000 and 1000.0 compare equal.
                                string value1 = GeneralFunctions.GetValueCustom(sheet, sheetInfo.StaticCells[i].CellTemplate.RowIndex, idxCol_NamTruoc1, "NumberCellType");
                                var value2 = sheet.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, idxCol_NamTruoc3 - 1].Value;
                                // A difference raises a warning only while isCheck is true.
                                // Otherwise, or when the values are equal, any earlier mark on the
                                // cell is removed. A cell that is already pink keeps its error and
                                // does not raise level.
                                if (ConvertHelpers.ConvertToDouble(value1) != ConvertHelpers.ConvertToDouble(value2) && isCheck)
                                {
                                    if (sheet.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, idxCol_NamTruoc1 - 1].BackColor != Color.Pink)
                                    {
                                        level = 1;
                                        HTKKFile.SetNodeBackGroundYellow(sheet, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, idxCol_NamTruoc1 - 1, textWarning);
                                    }
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheet, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, idxCol_NamTruoc1 - 1);
                                }
                            }
                            // Same comparison for column M against the AE reference.
                            if (sheetInfo.StaticCells[i].CellTemplate.ColIndex == idxCol_Nam1 && !sheet.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, idxCol_Nam1 - 1].Locked)
                            {
                                string value1 = GeneralFunctions.GetValueCustom(sheet, sheetInfo.StaticCells[i].CellTemplate.RowIndex, idxCol_Nam1, "NumberCellType");
                                var value2 = sheet.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, idxCol_NamTruoc4 - 1].Value;
                                if (ConvertHelpers.ConvertToDouble(value1) != ConvertHelpers.ConvertToDouble(value2) && isCheck)
                                {
                                    if (sheet.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, idxCol_Nam1 - 1].BackColor != Color.Pink)
                                    {
                                        level = 1;
                                        HTKKFile.SetNodeBackGroundYellow(sheet, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, idxCol_Nam1 - 1, textWarning);
                                    }
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheet, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, idxCol_Nam1 - 1);
                                }
                            }
                        }
                        else
                        {
                            // Sheets 0 and 1 compare the editable column (W or K) with its
                            // reference (AC or M). For example, W = 500 against AC = 450 with
                            // isCheck true marks W yellow and sets level to 1.
                            if (sheetInfo.StaticCells[i].CellTemplate.ColIndex == idxCol_Nam && !sheet.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, idxCol_Nam - 1].Locked)
                            {
                                string value1 = GeneralFunctions.GetValueCustom(sheet, sheetInfo.StaticCells[i].CellTemplate.RowIndex, idxCol_Nam, "NumberCellType");
                                var value2 = sheet.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, idxCol_Nam2 - 1].Value;
                                if (ConvertHelpers.ConvertToDouble(value1) != ConvertHelpers.ConvertToDouble(value2) && isCheck)
                                {
                                    if (sheet.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, idxCol_Nam - 1].BackColor != Color.Pink)
                                    {
                                        level = 1;
                                        HTKKFile.SetNodeBackGroundYellow(sheet, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, idxCol_Nam - 1, textWarning);
                                    }
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheet, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, idxCol_Nam - 1);
                                }
                            }
                        }
                    }
                }
                // nếu trạng thái xuất hiện lỗi thì thôi qua tab khác check lỗi
                if (level == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink)
                    return;
                // nếu trạng thái đã có warning thì thôi hì hì
                if (level == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow)
                    return;
                // Same tab colouring as in Validate_N. Level 0 resets even a pink tab to white,
                // which is why Validate_0 colours its R20 error only after this call returns.
                if (level == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (level == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White) winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else if (level == 0) winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
            }
            catch (Exception es)
            {
                // Logged and swallowed, so the tab keeps whatever colour it had before the
                // failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, es);
            }
        }
    }
}
