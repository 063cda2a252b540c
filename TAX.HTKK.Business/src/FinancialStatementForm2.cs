/*
 * Per-sheet event handlers for a three-sheet FarPoint form. AutoBindData_n clears checkbox cells
 * on load, and ButtonClick_n responds to those checkboxes by locking or unlocking input ranges or
 * by loading figures from a prior-year XML data file. CellChange_n negates positive entries in
 * listed cells of the first sheet and rewrites the AF/AK formulas on listed rows of the third
 * sheet. isValidDuLieuTK runs Validate_n, which runs checkSoNamTruoc and then applies its own
 * checks. The prior-year path built by getPathDataFileOld feeds getSoKyTruoc, which copies values
 * into reference and input columns, and checkSoNamTruoc, which marks input cells yellow when they
 * differ from those reference columns. Tab colour is shared state: each step in the chain can
 * recolour a tab, so the last call wins.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// The handlers keep nothing between calls; every decision is read back from the spreadsheet,
    /// so the checkbox cells are the state shared between load, click and validation.
    /// </summary>
    public  class FinancialStatementForm2
    {
        private HTKKCMCToKhaiInfo tKhaiInfoOld = new HTKKCMCToKhaiInfo();
        /// <summary>
        /// CellChange_2 fills {0} with the one-based row number. The cell shows P+X-AB-T when that
        /// is positive, otherwise 0. On row 50 with P=100, X=20, AB=30 and T=50 it shows 40.
        /// </summary>
        private static string formulaCol5 = "IF(P{0}+X{0}-AB{0}-T{0}>0,P{0}+X{0}-AB{0}-T{0},0)";
        /// <summary>
        /// Sign-flipped twin of formulaCol5, so at most one of the pair is non-zero. The same row
        /// gives T+AB-X-P = -40, which is clamped to 0.
        /// </summary>
        private static string formulaCol6 = "IF(T{0}+AB{0}-X{0}-P{0}>0,T{0}+AB{0}-X{0}-P{0},0)";
        /// <summary>
        /// Elsewhere in this class, one is subtracted from ColumnLettersToIndex before indexing
        /// Cells. These properties hold that zero-based form and are recomputed on every access.
        /// The same holds for the properties below.
        /// </summary>
        static int idxCol_P
        {
            get { return HTKKFile.ColumnLettersToIndex("P") - 1; }
        }
        static int idxCol_T
        {
            get { return HTKKFile.ColumnLettersToIndex("T") - 1; }
        }
        static int idxCol_X
        {
            get { return HTKKFile.ColumnLettersToIndex("X") - 1; }
        }
        static int idxCol_AB
        {
            get { return HTKKFile.ColumnLettersToIndex("AB") - 1; }
        }
        static int idxCol_AF
        {
            get { return HTKKFile.ColumnLettersToIndex("AF") - 1; }
        }
        static int idxCol_AK
        {
            get { return HTKKFile.ColumnLettersToIndex("AK") - 1; }
        }
        /// <summary>
        /// Hàm dùng để autobind dữ liệu trên sheet01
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

                //Tham chiếu sheet
                SheetView fpSheetView01 = winFpSpread.Sheets[0];
                //readonly td D_12  
                int[] cellReadOnly = GeneralFunctions.ArrayCellId("D_12");
                // ArrayCellId returns the column in element 0 and the row in element 1, both
                // zero-based. GetValueCustom is called with one-based row and column, hence the +1
                // on each.
                string vLockCheckDongY = GeneralFunctions.GetValueCustom(fpSheetView01, cellReadOnly[1] + 1, cellReadOnly[0] + 1, "2");
                // R12 (zero-based row 11) is editable only while D_12 is ticked. Convert.ToBoolean
                // on a string gives false for null, accepts only true/false text, and throws on
                // anything else, which the catch then logs and rethrows.
                fpSheetView01.Cells[ 11 , HTKKFile.ColumnLettersToIndex("R") - 1].Locked = !Convert.ToBoolean(vLockCheckDongY);

                // D_20 is cleared on every load. The column P locks that ButtonClick_0
                // sets from this box are not reapplied here.
                winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("D_20")[1], GeneralFunctions.ArrayCellId("D_20")[0]].Value = false;

            }
            catch (Exception ex)
            {
                // Logged under the method's own name, then rethrown so the caller still sees the
                // failure; the other handlers with a rethrow follow the same pattern.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Hàm dùng để autobind dữ liệu trên sheet02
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
                winFpSpread.Sheets[1].Cells[GeneralFunctions.ArrayCellId("D_12")[1], GeneralFunctions.ArrayCellId("D_12")[0]].Value = false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Auto bind sheet 03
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
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Hàm bắt sự kiện xữ lý theo nghiệp vụ của từng mẫu tờ khai trên sheet 01
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView fpSheetView01 = winFpSpread.Sheets[0];

                //readonly td D_14
                int[] cellReadOnly = GeneralFunctions.ArrayCellId("D_14");
                int[] idCellBoQua = GeneralFunctions.ArrayCellId("D_20");
                int[] cellIdckDongY = GeneralFunctions.ArrayCellId("D_12");

                // idxRow and idxCol are zero-based, so they are compared directly with the
                // ArrayCellId pairs. All three box states are read from the sheet when the click
                // is handled.
                string vLockCheckDongY = GeneralFunctions.GetValueCustom(fpSheetView01, cellIdckDongY[1] + 1, cellIdckDongY[0] + 1, "2");

                // D_12 click: ticking unlocks R12. Unticking locks it and also empties its text,
                // so a value typed while it was open does not stay behind in a locked cell.
                if (idxCol == cellIdckDongY[0] && idxRow == cellIdckDongY[1])
                {
                    fpSheetView01.Cells[11, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = !Convert.ToBoolean(vLockCheckDongY);
                    if (!Convert.ToBoolean(vLockCheckDongY))
                        fpSheetView01.Cells[11, HTKKFile.ColumnLettersToIndex("R") - 1].Text = "";
                }

                string vChecklayDLieuKyTruoc = GeneralFunctions.GetValueCustom(fpSheetView01, cellReadOnly[1] + 1, cellReadOnly[0] + 1, "2");

                string valueCheckBoQua = GeneralFunctions.GetValueCustom(fpSheetView01, idCellBoQua[1] + 1, idCellBoQua[0] + 1, "2");



                // D_20 click: column P on zero-based rows 39 to 111 is unlocked when the box is
                // ticked and locked when it is not. Row 79 is skipped and keeps its own lock
                // state. No values are cleared.
                if (idxCol == idCellBoQua[0] && idxRow == idCellBoQua[1])
                {

                    for (int i = 39; i < 112; i++)
                    {
                        if (i == 79)
                            continue;
                        else fpSheetView01.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(valueCheckBoQua);
                    }


                }

                // D_14 click with isReadDataFile false: a tick copies the prior-year file's R
                // values into AC and W. No tick, or no file, zeroes W on every template row that
                // has an R cell.
                if (idxCol == cellReadOnly[0] && idxRow == cellReadOnly[1])
                {

                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, false, Convert.ToBoolean(vChecklayDLieuKyTruoc), true);



                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Hàm bắt sự kiện xữ lý theo nghiệp vụ của từng mẫu tờ khai trên sheet 02
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView fpSheetView02 = winFpSpread.Sheets[1];
                //td Khoản này
                int[] cellReadOnly = GeneralFunctions.ArrayCellId("D_10");
                int[] cellBoQua = GeneralFunctions.ArrayCellId("D_12");
                string vChecklayDLieuKyTruoc = GeneralFunctions.GetValueCustom(fpSheetView02, cellReadOnly[1] + 1, cellReadOnly[0] + 1, "2");
                string valueBoQua = GeneralFunctions.GetValueCustom(fpSheetView02, cellBoQua[1] + 1, cellBoQua[0] + 1, "2");




                //td Bỏ qua
                if (idxCol == cellBoQua[0] && idxRow == cellBoQua[1])
                {

                    for (int i = 21; i < 40; i++)
                    {
                        fpSheetView02.Cells[i, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = !Convert.ToBoolean(valueBoQua);
                    }


                }
                // A ticked D_10 fills both M and K from the file's J column. Unticked zeroes K for
                // each template row that has a J cell.
                if (idxCol == cellReadOnly[0] && idxRow == cellReadOnly[1])
                {

                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, false, Convert.ToBoolean(vChecklayDLieuKyTruoc), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Hàm bắt sự kiện xữ lý theo nghiệp vụ của từng mẫu tờ khai trên sheet 03
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                // Sheet 2 has a single checkbox, C_34, which loads the previous year's figures.
                // Validate_2 reads the same cell.
                SheetView fpSheetView03 = winFpSpread.Sheets[2];
                int[] cellReadOnly = GeneralFunctions.ArrayCellId("C_34");
                string vChecklayDLieuKyTruoc = GeneralFunctions.GetValueCustom(fpSheetView03, cellReadOnly[1] + 1, cellReadOnly[0] + 1, "2");
                // A tick copies the file's AK values into AT and T, and its AF values into AS and
                // P. No tick, or no file, zeroes T and P on the matching template rows and leaves
                // AS and AT untouched.
                if (idxCol == cellReadOnly[0] && idxRow == cellReadOnly[1])
                {

                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, false, Convert.ToBoolean(vChecklayDLieuKyTruoc), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Hàm bắt sự kiện thay đổi giá trị trên từng sheet 01
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Each id is column letters, an underscore and the one-based row. The trailing
                // semicolons, plus the one prepended at lookup, force a whole-token match, so R_4
                // would not match R_44.
                string listCellQuanTrong = "R_44;W_44;R_51;W_51;R_55;W_55;R_65;W_65;R_69;W_69;R_72;W_72;R_76;W_76;R_107;W_107;";
                // iRow and iCol refer to the active sheet, so only edits on the first sheet are
                // handled.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    string vBuildCellId = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow;
                    // A positive entry in a listed cell is negated: typing 500 in R_44 leaves
                    // -500. Zero and negative values, and every unlisted cell, are left as
                    // entered.
                    if ((";" + listCellQuanTrong).IndexOf(";" + vBuildCellId + ";") >= 0 && ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
                    {
                        winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * -1;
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
        /// Hàm bắt sự kiện thay đổi giá trị trên từng sheet02
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public static void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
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
        /// <summary>
        /// Hàm bắt sự kiện thay đổi giá trị trên từng sheet03
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public static void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        { /* XỬ LÝ THEO NGHIỆP VỤ CỤ THỂ CỦA TỪNG MẪU BIỂU BÁO CÁO */
            try
            {

                SheetView fpSheetView3 = winFpSpread.Sheets[2];

                // Row numbers are one-based and wrapped in tildes so only whole numbers match: row
                // 50 finds ~50~, while row 5 finds no ~5~.
                var arrCellReconized = "~50~63~64~65~98~106~107~108~109~110~111~112~113~115~116~117~118~124~125~126~127~128~129~130~131~158~159~";
                if (arrCellReconized.IndexOf("~" + iRow + "~") >= 0)
                {
                    // iCol is one-based, and subtracting one puts it on the zero-based scale of
                    // the idxCol properties. An edit in P, T, X or AB on a listed row rewrites
                    // both result formulas.
                    if (iCol - 1 == idxCol_P || iCol - 1 == idxCol_T || iCol - 1 == idxCol_X || iCol - 1 == idxCol_AB)
                    {
                        // For row 50 this puts IF(P50+X50-AB50-T50>0,...) into AF50 and its mirror
                        // into AK50. The formulas are set again on every such edit, replacing
                        // whatever AF or AK held.
                        fpSheetView3.Cells[(int)iRow - 1, idxCol_AF].Formula = string.Format(formulaCol5, iRow);
                        fpSheetView3.Cells[(int)iRow - 1, idxCol_AK].Formula = string.Format(formulaCol6, iRow);
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, this catch logs without rethrowing, so a failure here
                // does not reach the caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Hàm dùng để kiếm tra dữ liệu của tờ khai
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
                // Each Validate runs only when its SheetInfos entry exists, and each one may
                // recolour its own tab before levelWarning is applied.
                if (ToKhaiInfo.SheetInfos[0] != null) Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[1] != null) Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[2] != null) Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                // levelWarning maps a tab index to a caller-supplied status and is applied after
                // the Validate calls, so it has the last word. Status 2 makes the tab pink. Status
                // 1 turns it yellow only when it is currently white, so a pink tab stays pink.
                // Status 0 forces white even over pink or yellow. Any other value changes nothing.
                foreach (var item in levelWarning)
                {
                    int tabIndex = item.Key;
                    int statusCode = item.Value;
                    // These two early skips only save work: for these cases the branches below
                    // would leave the colour unchanged anyway.
                    if (statusCode == 2 && winFpSpread.TabStrip[tabIndex].BackColor == Color.Pink)
                        continue;
                    if (statusCode == 1 && winFpSpread.TabStrip[tabIndex].BackColor == Color.Yellow)
                        continue;

                    if (statusCode == 2 && winFpSpread.TabStrip[tabIndex].BackColor != Color.Pink)
                        winFpSpread.TabStrip[tabIndex].BackColor = Color.Pink;
                    else if (statusCode == 1 && winFpSpread.TabStrip[tabIndex].BackColor == Color.White)
                    {
                        winFpSpread.TabStrip[tabIndex].BackColor = Color.Yellow;
                    }

                    else if (statusCode == 0)
                    {
                        winFpSpread.TabStrip[tabIndex].BackColor = Color.White;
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
        /// Hàm dùng để chứa câu lệnh kiểm tra xữ lý theo nghiệp vụ từng mẫu tờ khai của sheet01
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
                // Each Validate method repeats the tab-colour rules from isValidDuLieuTK. Only
                // Validate_0 can set status 2.
                int tabIndex = 0, vStatusCellCode = 0;

                SheetView fpSheetView01 = winFpSpread.Sheets[0];

                int[] cellIdckKyTruoc = GeneralFunctions.ArrayCellId("D_14");
                // The D_14 tick decides whether checkSoNamTruoc marks differences or only clears
                // marks it finds.
                string checkSoKyTruoc = GeneralFunctions.GetValueCustom(fpSheetView01, cellIdckKyTruoc[1] + 1, cellIdckKyTruoc[0] + 1, "2");
                // The previous-year comparison runs before this sheet's own checks. The tab colour
                // it sets can then be raised to pink by the result below.
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, Convert.ToBoolean(checkSoKyTruoc));




                // Row 12 with columns R and D, all one-based. D12 holds the tick that also
                // controls R12's lock in AutoBindData_0 and ButtonClick_0.
                int iRow = 12, iCol = HTKKFile.ColumnLettersToIndex("R"), idxColNganSach = HTKKFile.ColumnLettersToIndex("D");

                // When D12 is ticked, an empty R12 is marked pink with the message held in cell
                // E_108, and the status becomes 2. A filled R12, or an unticked D12, has its mark
                // removed.
                if (ConvertHelpers.ConvertToBool(fpSheetView01.Cells[iRow - 1, idxColNganSach - 1].Value))
                {
                    if (string.IsNullOrEmpty(fpSheetView01.Cells[iRow - 1, iCol - 1].Text))
                    {
                        HTKKFile.SetNodeBackGroundPink(fpSheetView01, iRow - 1, iCol - 1, HTKKFile.GetMessage(fpSheetView01, GeneralFunctions.ArrayCellId("E_108")), 0);
                        vStatusCellCode = 2;
                    }
                    else HTKKFile.RemoveValidate(fpSheetView01, iRow - 1, iCol - 1, false);
                }
                else
                {
                    HTKKFile.RemoveValidate(fpSheetView01, iRow - 1, iCol - 1, false);
                }

                // With status 0, a yellow tab left by checkSoNamTruoc stays yellow. Any other
                // colour, including pink from an earlier run, goes back to white.
                if (vStatusCellCode == 2 && winFpSpread.TabStrip[tabIndex].BackColor == Color.Pink)
                    return;
                if (vStatusCellCode == 1 && winFpSpread.TabStrip[tabIndex].BackColor == Color.Yellow)
                    return;

                if (vStatusCellCode == 2 && winFpSpread.TabStrip[tabIndex].BackColor != Color.Pink)
                    winFpSpread.TabStrip[tabIndex].BackColor = Color.Pink;
                else if (vStatusCellCode == 1 && winFpSpread.TabStrip[tabIndex].BackColor == Color.White)
                    winFpSpread.TabStrip[tabIndex].BackColor = Color.Yellow;
                else if (vStatusCellCode == 0 && winFpSpread.TabStrip[tabIndex].BackColor != Color.Yellow)
                    winFpSpread.TabStrip[tabIndex].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
        /// <summary>
        /// Hàm dùng để chứa câu lệnh kiểm tra xữ lý theo nghiệp vụ từng mẫu tờ khai của sheet02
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
                // vStatusCellCode is never changed here, so this block resets tab 1 to white
                // after checkSoNamTruoc, unless that check has just set it yellow.
                int vStatusCellCode = 0;
                int idxTab02 = 1;
                SheetView fpSheetView02 = winFpSpread.Sheets[1];

                int[] cellIdckKyTruoc = GeneralFunctions.ArrayCellId("D_10");
                // D_10 is the same cell ButtonClick_1 watches for the prior-year load. Here it
                // supplies isCheck for the comparison of K against M.
                string checkSoKyTruoc = GeneralFunctions.GetValueCustom(fpSheetView02, cellIdckKyTruoc[1] + 1, cellIdckKyTruoc[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, Convert.ToBoolean(checkSoKyTruoc));


                if (vStatusCellCode == 2 && winFpSpread.TabStrip[idxTab02].BackColor == Color.Pink)
                    return;
                if (vStatusCellCode == 1 && winFpSpread.TabStrip[idxTab02].BackColor == Color.Yellow)
                    return;
                if (vStatusCellCode == 2 && winFpSpread.TabStrip[idxTab02].BackColor != Color.Pink)
                    winFpSpread.TabStrip[idxTab02].BackColor = Color.Pink;
                else if (vStatusCellCode == 1 && winFpSpread.TabStrip[idxTab02].BackColor == Color.White)
                    winFpSpread.TabStrip[idxTab02].BackColor = Color.Yellow;
                else if (vStatusCellCode == 0 && winFpSpread.TabStrip[idxTab02].BackColor != Color.Yellow)
                    winFpSpread.TabStrip[idxTab02].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Hàm dùng để chứa câu lệnh kiểm tra xữ lý theo nghiệp vụ từng mẫu tờ khai của sheet03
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
                // As on sheet 1, the status stays 0, so tab 2 ends up white unless yellow.
                int vStatusCellCode = 0;
                int idxTab03 = 2;
                SheetView fpSheetView03 = winFpSpread.Sheets[2];

                int[] cellIdckKyTruoc = GeneralFunctions.ArrayCellId("C_34");
                // C_34 supplies isCheck for the comparisons of T against AT and P against AS.
                string checkSoKyTruoc = GeneralFunctions.GetValueCustom(fpSheetView03, cellIdckKyTruoc[1] + 1, cellIdckKyTruoc[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, Convert.ToBoolean(checkSoKyTruoc));


                if (vStatusCellCode == 2 && winFpSpread.TabStrip[idxTab03].BackColor == Color.Pink)
                    return;
                if (vStatusCellCode == 1 && winFpSpread.TabStrip[idxTab03].BackColor == Color.Yellow)
                    return;
                if (vStatusCellCode == 2 && winFpSpread.TabStrip[idxTab03].BackColor != Color.Pink)
                    winFpSpread.TabStrip[idxTab03].BackColor = Color.Pink;
                else if (vStatusCellCode == 1 && winFpSpread.TabStrip[idxTab03].BackColor == Color.White)
                    winFpSpread.TabStrip[idxTab03].BackColor = Color.Yellow;
                else if (vStatusCellCode == 0 && winFpSpread.TabStrip[idxTab03].BackColor != Color.Yellow)
                    winFpSpread.TabStrip[idxTab03].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Hàm dùng để tam lấy dữ liệu từ kỳ trước lên.
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="sheetIndex"></param>
        /// <param name="isReadDataFile"></param>
        /// <param name="isCheckLayDl"></param>
        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isReadDataFile, bool isCheckLayDl, bool callIsCheck)
        {
            try
            {
                // Only the first path is used. If building the path threw, getPathDataFileOld
                // returns an empty list; indexing it then throws, and the catch below logs that.
                List<string> pathfile = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                string pathPeriodOld = pathfile[0];
                SheetView fpSheetView = winFpSpread.Sheets[sheetIndex];
                // The col*Sheet1 set serves both sheet 0 (R, W, AC) and sheet 1 (J, K, M). The
                // col*Sheet3 set is filled only for sheet index 2. Columns not set for the current
                // sheet stay 0.
                int col1Sheet1 = 0, col2Sheet1 = 0, col3Sheet1 = 0;
                int col1Sheet3 = 0, col2Sheet3 = 0, col3Sheet3 = 0, col4Sheet3 = 0, col5Sheet3 = 0, col6Sheet3 = 0;
                if (sheetIndex == 0)
                {
                    col1Sheet1 = HTKKFile.ColumnLettersToIndex("R");
                    col2Sheet1 = HTKKFile.ColumnLettersToIndex("W");
                    col3Sheet1 = HTKKFile.ColumnLettersToIndex("AC");
                }
                else if (sheetIndex == 1)
                {
                    col1Sheet1 = HTKKFile.ColumnLettersToIndex("J");
                    col2Sheet1 = HTKKFile.ColumnLettersToIndex("K");
                    col3Sheet1 = HTKKFile.ColumnLettersToIndex("M");
                }
                else
                {
                    col1Sheet3 = HTKKFile.ColumnLettersToIndex("P");
                    col2Sheet3 = HTKKFile.ColumnLettersToIndex("T");
                    col3Sheet3 = HTKKFile.ColumnLettersToIndex("AF");
                    col4Sheet3 = HTKKFile.ColumnLettersToIndex("AK");
                    col5Sheet3 = HTKKFile.ColumnLettersToIndex("AS");
                    col6Sheet3 = HTKKFile.ColumnLettersToIndex("AT");
                }

                // Copying needs both conditions. An unticked box takes the else branch even when
                // the file exists, so unticking zeroes the input columns instead of keeping the
                // copied figures.
                if (File.Exists(pathPeriodOld) && isCheckLayDl)
                {
                    #region File Xml cách kỳ có tồn tại
                    HTKKCMCSheetInfo tKhaiSheet = new HTKKCMCSheetInfo();
                    // StaticCells is filled from the prior-year XML, so the copy loop below walks
                    // the file's cells and not the current template's.
                    tKhaiSheet.GetDetailSheetInfo(pathPeriodOld);
                    if (sheetIndex == 2)
                    {
                        // Index 0 is skipped, as in every StaticCells loop in this class. Each
                        // value stays on its own row: AK feeds AT and, unless isReadDataFile, also
                        // T; AF feeds AS and P.
                        for (int i = 1; i < tKhaiSheet.StaticCells.Count; i++)
                        {
                            if (tKhaiSheet.StaticCells[i].CellTemplate.ColIndex == col4Sheet3)
                            {
                                fpSheetView.Cells[tKhaiSheet.StaticCells[i].CellTemplate.RowIndex - 1, col6Sheet3 - 1].Value = ConvertHelpers.ConvertToDouble(tKhaiSheet.StaticCells[i].Value);
                                if (!isReadDataFile)
                                {
                                    fpSheetView.Cells[tKhaiSheet.StaticCells[i].CellTemplate.RowIndex - 1, col2Sheet3 - 1].Value = ConvertHelpers.ConvertToDouble(tKhaiSheet.StaticCells[i].Value);
                                }
                            }
                            if (tKhaiSheet.StaticCells[i].CellTemplate.ColIndex == col3Sheet3)
                            {
                                fpSheetView.Cells[tKhaiSheet.StaticCells[i].CellTemplate.RowIndex - 1, col5Sheet3 - 1].Value = ConvertHelpers.ConvertToDouble(tKhaiSheet.StaticCells[i].Value);
                                if (!isReadDataFile)
                                {
                                    fpSheetView.Cells[tKhaiSheet.StaticCells[i].CellTemplate.RowIndex - 1, col1Sheet3 - 1].Value = ConvertHelpers.ConvertToDouble(tKhaiSheet.StaticCells[i].Value);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Sheets 0 and 1: the file's R (or J) value goes into AC (or M) and,
                        // unless isReadDataFile, also into W (or K).
                        for (int i = 1; i < tKhaiSheet.StaticCells.Count; i++)
                        {
                            if (tKhaiSheet.StaticCells[i].CellTemplate.ColIndex == col1Sheet1)
                            {
                                fpSheetView.Cells[tKhaiSheet.StaticCells[i].CellTemplate.RowIndex - 1, col3Sheet1 - 1].Value = ConvertHelpers.ConvertToDouble(tKhaiSheet.StaticCells[i].Value);
                                if (!isReadDataFile)
                                {
                                    fpSheetView.Cells[tKhaiSheet.StaticCells[i].CellTemplate.RowIndex - 1, col2Sheet1 - 1].Value = ConvertHelpers.ConvertToDouble(tKhaiSheet.StaticCells[i].Value);
                                }
                            }
                        }
                    }

                    #endregion

                }
                else
                {
                    #region File Xml cách kỳ không tồn tại
                    // Without a copy, only the input columns are zeroed, and only when
                    // isReadDataFile is false. The reference columns AC, M, AS and AT keep their
                    // last values. Rows are chosen from the current template's cells in the same
                    // source columns.
                    if (sheetIndex == 2)
                    {
                        for (int i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
                        {
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == col4Sheet3)

                            {
                                if (!isReadDataFile)
                                {
                                    fpSheetView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, col2Sheet3 - 1].Value = 0;
                                }
                            }
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == col3Sheet3)
                            {
                                if (!isReadDataFile)
                                {
                                    fpSheetView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, col1Sheet3 - 1].Value = 0;
                                }
                            }
                        }
                    }
                    else
                    {
                        for (int i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
                        {
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == col1Sheet1)
                            {
                                if (!isReadDataFile)
                                {
                                    fpSheetView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, col2Sheet1 - 1].Value = 0;
                                }
                            }
                        }
                    }

                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so they do not reach the ButtonClick handler
                // that called this.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Hàm tạo đường dẫn đến tờ khai kỳ trước
        /// </summary>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="sheetIndex"></param>
        /// <returns></returns>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            // Returns a one-element list on success and an empty list if anything inside the try
            // throws.
            List<string> pathFile = new List<string>();
            try
            {
                string strDataFile = "";

                //Tao pathCurrentPeriod




                strDataFile = HTKKConfig.DATAFILES + @"\" + TTinChung.mst + @"\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;



                string startDate = "";
                string endDate = "";



                // If either period bound is missing, the folder path plus the DataFile name is
                // returned with no year, dates or .xml suffix.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    pathFile.Add(strDataFile);

                }
                else
                {
                    // The first two slash-separated parts are kept as text and the third is parsed
                    // and reduced by one. An unparsable third part converts to 0, giving -1. Fewer
                    // than three parts throws inside the try and leaves the list empty.
                    startDate = PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + ((ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0))-1).ToString();
                    endDate = PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + ((ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2], 0)) - 1).ToString();

                    // Final shape: base_Y_start_end_version.xml. Y is Nam minus one, so a Nam of
                    // 10 gives 9. The version is VersionXML with its dots and underscores removed.
                    strDataFile = strDataFile + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0)-1).ToString() + "_" + startDate + "_" + endDate + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                    pathFile.Add(strDataFile);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return pathFile;
        }
        /// <summary>
        /// Hàm thực hiện kiểm tra số năm trước.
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
                // Only 0 or 1 is ever assigned to the status here, so this method never turns a
                // tab pink; that is left to Validate_0.
                int vStatusCellCode = 0;

                SheetView fpSheetView = winFpSpread.Sheets[sheetIndex];
                List<string> pathPatternFile = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);

                int col1Sheet1 = 0, col2Sheet1 = 0, col3Sheet1 = 0;
                int col1Sheet3 = 0, col2Sheet3 = 0, col3Sheet3 = 0, col4Sheet3 = 0, col5Sheet3 = 0, col6Sheet3 = 0;
                string messageWarning = "";
                if (sheetIndex == 0)
                {
                    col1Sheet1 = HTKKFile.ColumnLettersToIndex("R");
                    col2Sheet1 = HTKKFile.ColumnLettersToIndex("W");
                    col3Sheet1 = HTKKFile.ColumnLettersToIndex("AC");
                    // The warning text comes from column E of the last sheet: zero-based row 101
                    // for sheet 0, 102 for sheet 1 and 103 for sheet index 2.
                    messageWarning = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[101, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                }
                else if (sheetIndex == 1)
                {
                    col1Sheet1 = HTKKFile.ColumnLettersToIndex("J");
                    col2Sheet1 = HTKKFile.ColumnLettersToIndex("K");
                    col3Sheet1 = HTKKFile.ColumnLettersToIndex("M");
                    messageWarning = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[102, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                }
                else
                {
                    col1Sheet3 = HTKKFile.ColumnLettersToIndex("P");
                    col2Sheet3 = HTKKFile.ColumnLettersToIndex("T");
                    col3Sheet3 = HTKKFile.ColumnLettersToIndex("AF");
                    col4Sheet3 = HTKKFile.ColumnLettersToIndex("AK");
                    col5Sheet3 = HTKKFile.ColumnLettersToIndex("AS");
                    col6Sheet3 = HTKKFile.ColumnLettersToIndex("AT");

                    messageWarning = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[103, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                }
                // The rows checked come from the current template's static cells, starting at
                // index 1.
                HTKKCMCSheetInfo tKhaiSheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                for (int i = 1; i < tKhaiSheetInfo.StaticCells.Count; i++)
                {
                    // The file test is repeated for each cell. If the prior-year file is absent,
                    // nothing is compared, the status stays 0 and the tab is reset to white below.
                    if (File.Exists(pathPatternFile[0]))
                    {
                        #region Tồn tại file xml kỳ trước.

                        if (sheetIndex == 2)
                        {
                            // Locked T cells are skipped entirely and keep any mark they already
                            // carry.
                            if (tKhaiSheetInfo.StaticCells[i].CellTemplate.ColIndex == col2Sheet3 && !fpSheetView.Cells[tKhaiSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col2Sheet3 - 1].Locked)
                            {
                                string vCurent_col2Sheet3 = GeneralFunctions.GetValueCustom(fpSheetView, tKhaiSheetInfo.StaticCells[i].CellTemplate.RowIndex, col2Sheet3, "NumberCellType");
                                object vOld_col6Sheet3 = fpSheetView.Cells[tKhaiSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col6Sheet3 - 1].Value;
                                // A mismatch warns only when isCheck is set. If isCheck is unset
                                // or the values match, the mark on T is removed, which is how
                                // unticking clears earlier yellow marks. Example: T=120 against
                                // AT=100 with the box ticked turns T yellow.
                                if (ConvertHelpers.ConvertToDouble(vCurent_col2Sheet3) != ConvertHelpers.ConvertToDouble(vOld_col6Sheet3) && isCheck)
                                {
                                    // A cell already pink from another check keeps its pink and
                                    // its message, and does not raise the status.
                                    if (fpSheetView.Cells[tKhaiSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col2Sheet3 - 1].BackColor != Color.Pink)
                                    {
                                        vStatusCellCode = 1;
                                        HTKKFile.SetNodeBackGroundYellow(fpSheetView, tKhaiSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col2Sheet3 - 1, messageWarning);
                                    }
                                }
                                else HTKKFile.RemoveValidate(fpSheetView, tKhaiSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col2Sheet3 - 1, false);
                            }
                            // P is checked against AS under the same rules: unlocked cells only, a
                            // warning only when isCheck is set, and pink cells left alone.
                            if (tKhaiSheetInfo.StaticCells[i].CellTemplate.ColIndex == col1Sheet3 && !fpSheetView.Cells[tKhaiSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col1Sheet3 - 1].Locked)
                            {
                                string vCurent_col1Sheet3 = GeneralFunctions.GetValueCustom(fpSheetView, tKhaiSheetInfo.StaticCells[i].CellTemplate.RowIndex, col1Sheet3, "NumberCellType");
                                object vOld_col5Sheet3 = fpSheetView.Cells[tKhaiSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col5Sheet3 - 1].Value;
                                if (ConvertHelpers.ConvertToDouble(vCurent_col1Sheet3) != ConvertHelpers.ConvertToDouble(vOld_col5Sheet3) && isCheck)
                                {
                                    if (fpSheetView.Cells[tKhaiSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col1Sheet3 - 1].BackColor != Color.Pink)
                                    {
                                        vStatusCellCode = 1;
                                        HTKKFile.SetNodeBackGroundYellow(fpSheetView, tKhaiSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col1Sheet3 - 1, messageWarning);
                                    }
                                }
                                else HTKKFile.RemoveValidate(fpSheetView, tKhaiSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col1Sheet3 - 1, false);
                            }
                        }
                        else
                        {
                            // Sheets 0 and 1 compare W against AC, or K against M, in the same
                            // way.
                            if (tKhaiSheetInfo.StaticCells[i].CellTemplate.ColIndex == col2Sheet1 && !fpSheetView.Cells[tKhaiSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col2Sheet1 - 1].Locked)
                            {
                                string vCurent_col2Sheet1 = GeneralFunctions.GetValueCustom(fpSheetView, tKhaiSheetInfo.StaticCells[i].CellTemplate.RowIndex, col2Sheet1, "NumberCellType");
                                object vOld_col3Sheet1 = fpSheetView.Cells[tKhaiSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col3Sheet1 - 1].Value;
                                if (ConvertHelpers.ConvertToDouble(vCurent_col2Sheet1) != ConvertHelpers.ConvertToDouble(vOld_col3Sheet1) && isCheck)
                                {
                                    if (fpSheetView.Cells[tKhaiSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col2Sheet1 - 1].BackColor != Color.Pink)
                                    {
                                        vStatusCellCode = 1;
                                        HTKKFile.SetNodeBackGroundYellow(fpSheetView, tKhaiSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col2Sheet1 - 1, messageWarning);
                                    }
                                }
                                else HTKKFile.RemoveValidate(fpSheetView, tKhaiSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col2Sheet1 - 1, false);
                            }
                        }
                        #endregion Tồn tại file XML kỳ trước
                    }
                }
                // Status 1 yellows the tab only when it is white, so a pink tab stays pink. Status
                // 0 sets white unconditionally, clearing a yellow tab left by an earlier run.
                if (vStatusCellCode == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink)
                    return;
                if (vStatusCellCode == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow)
                    return;
                if (vStatusCellCode == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (vStatusCellCode == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else if (vStatusCellCode == 0)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                // Logged and swallowed, so the calling Validate method still goes on to apply its
                // own tab rule.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
