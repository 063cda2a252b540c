/*
 * Drives a two-sheet tax declaration form built on a FarPoint spreadsheet: sheet 0 is the
 * declaration and sheet 1 an appendix table. AutoBindData_0 fills the declaration when it loads.
 * ButtonClick_0 keeps the paired tick boxes consistent and locks or unlocks the date cell as they
 * change. isValidDuLieuTK runs Validate_0 and Validate_1, which mark bad cells pink and set their
 * own sheet's tab colour, and then reads those tab colours as the result. The validators must
 * therefore run before the tab check. All cell positions come from fixed address strings, which
 * are converted by GeneralFunctions.ArrayCellId each time they are read.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Every field holds a fixed address, so the only per-call state lives in the spreadsheet and
    /// the info objects passed in.
    /// </summary>
    public class DeclarationSheetManager
    {
        #region [cellId]
            //ToKhaiBoSung1
            private string cellId_O30 = "O_30";
            /// <summary>
            /// Throughout the class, element 0 of a converted address is used as the column and
            /// element 1 as the row, as in sheet.Cells[CellId_O30[1], CellId_O30[0]].
            /// </summary>
            private int[] CellId_O30 { get { return GeneralFunctions.ArrayCellId(cellId_O30); } }
            private string cellId_P30 = "P_30";
            /// <summary>
            /// Ticked by AutoBindData_0 when TieuMucHachToanVal is "3". The value "2" goes to Q_30
            /// instead.
            /// </summary>
            private int[] CellId_P30 { get { return GeneralFunctions.ArrayCellId(cellId_P30); } }
            private string cellId_Q30 = "Q_30";
            private int[] CellId_Q30 { get { return GeneralFunctions.ArrayCellId(cellId_Q30); } }
            private string cellId_AF23 = "AF_23";
            /// <summary>
            /// Receives PeriodInfo.LanXuatBan as text on every load.
            /// </summary>
            private int[] CellId_AF23 { get { return GeneralFunctions.ArrayCellId(cellId_AF23); } }

            //Cell Tờ khai
            private string cellId_ct08 = "Y_28";
            /// <summary>
            /// ct08 and ct09 form a pair. ButtonClick_0 sets each to the opposite of the other, and
            /// Validate_0 requires at least one of them to be ticked.
            /// </summary>
            private int[] CellId_ct08 { get { return GeneralFunctions.ArrayCellId(cellId_ct08); } }
            private string cellId_ct09 = "AS_28";
            /// <summary>
            /// While ct09 is ticked, ct10 is editable and must hold a valid date, and ct38 must be
            /// non-zero.
            /// </summary>
            private int[] CellId_ct09 { get { return GeneralFunctions.ArrayCellId(cellId_ct09); } }

            /// <summary>
            /// ct20 is a second pair of boxes. They are checked only when TTinChung.mstDLyThue is
            /// present, and then exactly one of them must be ticked.
            /// </summary>
            private string cellId_ct20_donvi = "S_49";
            private int[] CellId_ct20_donvi { get { return GeneralFunctions.ArrayCellId(cellId_ct20_donvi); } }
            private string cellId_ct20_daily = "AC_49";
            private int[] CellId_ct20_daily { get { return GeneralFunctions.ArrayCellId(cellId_ct20_daily); } }

            private string cellId_ct10 = "AM_29";
            /// <summary>
            /// Holds a date typed as dd/MM/yyyy. It is editable only while ct09 is ticked.
            /// </summary>
            private int[] CellId_ct10 { get { return GeneralFunctions.ArrayCellId(cellId_ct10); } }

            private string cellId_ct38 = "AV_64";
            private int[] CellId_ct38 { get { return GeneralFunctions.ArrayCellId(cellId_ct38); } }
            //Phu luc 1
            private string cellId_PL1_ct9 = "K_19";
            private int[] CellId_PL1_ct9 { get { return GeneralFunctions.ArrayCellId(cellId_PL1_ct9); } }

            //index column Phụ lục 1
            private int idxPL1_ColD { get { return HTKKFile.ColumnLettersToIndex("D") - 1; } }
            /// <summary>
            /// Columns of the appendix table on sheet 1. Each letter index is lowered by one before
            /// it is used as a column in sheet.Cells. Validate_1 reads D, L, U and AL into its row
            /// array.
            /// </summary>
            private int idxPL1_ColL { get { return HTKKFile.ColumnLettersToIndex("L") - 1; } }
            private int idxPL1_ColU { get { return HTKKFile.ColumnLettersToIndex("U") - 1; } }
            private int idxPL1_ColAB { get { return HTKKFile.ColumnLettersToIndex("AB") - 1; } }
            private int idxPL1_ColAL { get { return HTKKFile.ColumnLettersToIndex("AL") - 1; } }

            //CellId Valiate
            private string cellId_E13 = "E_13";
            /// <summary>
            /// The E-column cells hold message texts, read with HTKKFile.GetMessage. E13 is for a
            /// bad tax code and E19 for a missing value. E25 is for both ct20 boxes ticked, E28 and
            /// E29 for the ratio and total cells, and E31 for a future date.
            /// </summary>
            private int[] CellId_E13 { get { return GeneralFunctions.ArrayCellId(cellId_E13); } }
            private string cellId_E19 = "E_19";
            private int[] CellId_E19 { get { return GeneralFunctions.ArrayCellId(cellId_E19); } }
            private string cellId_E25 = "E_25";
            private int[] CellId_E25 { get { return GeneralFunctions.ArrayCellId(cellId_E25); } }
            private string cellId_E28 = "E_28";
            private int[] CellId_E28 { get { return GeneralFunctions.ArrayCellId(cellId_E28); } }
            private string cellId_E29 = "E_29";
            private int[] CellId_E29 { get { return GeneralFunctions.ArrayCellId(cellId_E29); } }
            private string cellId_E31 = "E_31";
            private int[] CellId_E31 { get { return GeneralFunctions.ArrayCellId(cellId_E31); } }
        #endregion

        #region "[Ham Load data va tinh toan tu dong trong HTKK]"

        /// <summary>
        /// Sets up sheet 0 after the form loads. It writes the period values, then unlocks ct10
        /// only if ct09 is already ticked, then applies the ct20 default. This follows the same
        /// lock rule that ButtonClick_0 applies on clicks.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[0];

                sheet.Cells[CellId_AF23[1], CellId_AF23[0]].Text = PeriodInfo.LanXuatBan;

                // Only "1", "2" or "3" ticks a box. Any other value leaves O_30, P_30 and Q_30 as
                // they are and does not clear them.
                if (PeriodInfo.TieuMucHachToanVal != null)
                {
                    switch (PeriodInfo.TieuMucHachToanVal)
                    {
                        case "1": sheet.Cells[CellId_O30[1], CellId_O30[0]].Text = "1"; break;
                        case "2": sheet.Cells[CellId_Q30[1], CellId_Q30[0]].Text = "1"; break;
                        case "3": sheet.Cells[CellId_P30[1], CellId_P30[0]].Text = "1"; break;
                    }
                }

                // Convert.ToBoolean turns an empty (null) cell into false, so an untouched ct09
                // locks ct10.
                bool daTongHop = Convert.ToBoolean(sheet.Cells[CellId_ct09[1], CellId_ct09[0]].Value);
                if (daTongHop)
                {
                    sheet.Cells[CellId_ct10[1], CellId_ct10[0]].ResetFormula();
                    sheet.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = false;
                }
                else
                    sheet.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = true;

                // With no agent tax code, both ct20 boxes are cleared, so neither
                // can stay ticked.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(sheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sheet, CellId_ct20_daily[1], CellId_ct20_daily[0], true, "", false);
                }
                else
                {
                    // A sheet filled from a saved data file keeps its stored ct20 choice. Only a
                    // fresh form defaults to the agent box.
                    if (!shInfo.IsReadDataFile) sheet.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = true;
                }
            }
            catch (Exception ex)
            {
                // Every public method here logs the failure under its own method name and then
                // rethrows, so callers still see the exception.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region "CellChange Chạy khi Tờ Khai thay đổi giá trị trên Cell"
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int actSheet = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[0];
                if (actSheet == 0)
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region "[Xử lý sự kiện click các phím chức năng]"
        /// <summary>
        /// Runs when a cell on sheet 0 is clicked, with the clicked row and column. Clicking ct08
        /// or ct09 sets the other box to the opposite state and relocks ct10 to match. Clicking
        /// either ct20 box clears the other one only when the clicked box reads ticked.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                int activeSheet = winFpSpread.ActiveSheetIndex;
                if (activeSheet == 0)
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    // Both boxes are read before any branch writes, so each branch tests the state
                    // as it stood on entry.
                    bool checkTT = Convert.ToBoolean(sheet.Cells[CellId_ct08[1], CellId_ct08[0]].Value);
                    bool checkTH = Convert.ToBoolean(sheet.Cells[CellId_ct09[1], CellId_ct09[0]].Value);

                    // ct08 reads false: ct09 is ticked and ct10 unlocked. ct08 reads true: ct09 is
                    // cleared, and ct10 is locked and emptied so no stale date stays behind a
                    // locked cell.
                    if (idxRow == CellId_ct08[1] && idxCol == CellId_ct08[0])
                    {
                        if (!checkTT)
                        {
                            sheet.Cells[CellId_ct09[1], CellId_ct09[0]].Value = true;
                            sheet.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = false;
                        }
                        else
                        {
                            sheet.Cells[CellId_ct09[1], CellId_ct09[0]].Value = false;
                            sheet.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = true;
                            sheet.Cells[CellId_ct10[1], CellId_ct10[0]].Value = "";
                        }
                    }
                    else if (idxRow == CellId_ct09[1] && idxCol == CellId_ct09[0])
                    {
                        // ct09 reads false: ct08 is ticked and ct10 locked. ct09 reads true: ct08
                        // is cleared and ct10 unlocked. This keeps ct10 editable exactly when ct09
                        // ends up ticked.
                        if (!checkTH)
                        {
                            sheet.Cells[CellId_ct08[1], CellId_ct08[0]].Value = true;
                            sheet.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = true;
                        }
                        else
                        {
                            sheet.Cells[CellId_ct08[1], CellId_ct08[0]].Value = false;
                            sheet.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = false;
                        }
                    }
                    // Unticking a ct20 box changes nothing else, so both boxes can end up clear.
                    // Validate_0 then flags that case when an agent tax code exists.
                    if (idxRow == CellId_ct20_daily[1] && idxCol == CellId_ct20_daily[0])
                    {
                        bool khaithaythe = Convert.ToBoolean(sheet.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);
                        if (khaithaythe)
                            sheet.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value = false;
                        return;
                    }
                    else if (idxRow == CellId_ct20_donvi[1] && idxCol == CellId_ct20_donvi[0])
                    {
                        bool khaithaythe = Convert.ToBoolean(sheet.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                        if (khaithaythe)
                            sheet.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = false;
                        return;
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

        #region "[Kiểm tra điều kiện trước khi in tờ khai]"
        /// <summary>
        /// Hàm kiểm tra điều kiện trước khi in tờ khai
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,  HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Each sheet is validated only if its SheetInfos entry is non-null. The validators
                // return nothing, so their verdict reaches this method only through the tab
                // colours they set.
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[0];
                if (shInfo != null)
                    Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                shInfo = ToKhaiInfo.SheetInfos[1];
                if (shInfo != null)
                    Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                // A pink tab from either validator fails the check at once, and levelWarning is
                // then not applied at all.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink
                   || winFpSpread.TabStrip[1].BackColor == Color.Pink)
                    return false;

                // Each key is a tab index and each value a warning level. Example: with {1: 1} and
                // tab 1 white, tab 1 turns yellow. With {0: 2}, tab 0 turns pink, yet the method
                // still returns true, because the pink check above has already passed.
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    int sheetIdex = item.Key;
                    int levelDK = item.Value;
                    // Level 2 forces pink. Level 1 raises a white tab to yellow but leaves any
                    // other colour alone. Any other level resets the tab to white.
                    if (levelDK == 2 && winFpSpread.TabStrip[sheetIdex].BackColor != Color.Pink)
                        winFpSpread.TabStrip[sheetIdex].BackColor = Color.Pink;
                    else if (levelDK == 1 && winFpSpread.TabStrip[sheetIdex].BackColor == Color.White)
                        winFpSpread.TabStrip[sheetIdex].BackColor = Color.Yellow;
                    else if (levelDK != 1 && levelDK != 2)
                        winFpSpread.TabStrip[sheetIdex].BackColor = Color.White;
                }

                // True means neither validator turned a tab pink. Tabs may still be yellow or pink
                // from levelWarning.
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Hàm validate sheet Tờ Khai
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Checks the declaration sheet. Each check either marks its cells pink with a
                // message or removes earlier marks, so running it again clears errors the user has
                // fixed. The worst finding then sets tab 0's colour.
                SheetView sheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[0];
                // This local named Color hides the System.Drawing.Color type inside the method.
                // That is why the tab colours at the end are written with the full namespace. Only
                // the value 2 is ever assigned here.
                int Color = 0;

                string ErrorRequired = HTKKFile.GetMessage(sheet, CellId_E19);
                string ErrorReqNumb = HTKKFile.GetMessage(sheet, CellId_E25);
                string ErrorDateTime = HTKKFile.GetMessage(sheet, CellId_E31);

                bool ctt = Convert.ToBoolean(sheet.Cells[CellId_ct08[1], CellId_ct08[0]].Value);
                bool cth = Convert.ToBoolean(sheet.Cells[CellId_ct09[1], CellId_ct09[0]].Value);
                bool dvtt = Convert.ToBoolean(sheet.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                bool daily = Convert.ToBoolean(sheet.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);

                // Neither box ticked is an error on both cells. Both ticked is not flagged here.
                if (!ctt && !cth)
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct08[1], CellId_ct08[0], ErrorRequired);
                    HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct09[1], CellId_ct09[0], ErrorRequired);
                    Color = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sheet, CellId_ct08[1], CellId_ct08[0]);
                    HTKKFile.RemoveValidate(sheet, CellId_ct09[1], CellId_ct09[0]);
                }

                // The literal "../../...." counts as empty. Otherwise the text must parse as
                // dd/MM/yyyy and must not be later than today. For example, today's date passes
                // and tomorrow's gets the E31 message.
                if (cth)
                {
                    string d_ctu = sheet.Cells[CellId_ct10[1], CellId_ct10[0]].Text;
                    if (string.IsNullOrEmpty(d_ctu) || d_ctu.Equals("../../...."))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct10[1], CellId_ct10[0], ErrorRequired);
                        Color = 2;
                    }
                    else
                    {
                        DateTime ngayNopToKhai;
                        if (!HTKKFormater.IsDateTime(d_ctu, "dd/MM/yyyy", out ngayNopToKhai))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct10[1], CellId_ct10[0], HTKKFile.GetMessage("0071"));
                            Color = 2;
                        }
                        else if (ngayNopToKhai.CompareTo(DateTime.Today) > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct10[1], CellId_ct10[0], ErrorDateTime);
                            Color = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sheet, CellId_ct10[1], CellId_ct10[0]);
                    }

                    // With ct09 ticked, ct38 must be non-zero. An empty cell converts to 0 and is
                    // therefore flagged as required.
                    double ct38 = Convert.ToDouble(sheet.Cells[CellId_ct38[1], CellId_ct38[0]].Value);
                    if (ct38 == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct38[1], CellId_ct38[0], ErrorRequired);
                        Color = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheet, CellId_ct38[1], CellId_ct38[0]);
                }
                else
                {
                    // With ct09 unticked, marks left on ct10 and ct38 by an earlier run are
                    // removed.
                    HTKKFile.RemoveValidate(sheet, CellId_ct10[1], CellId_ct10[0]);
                    HTKKFile.RemoveValidate(sheet, CellId_ct38[1], CellId_ct38[0]);
                }

                // With an agent tax code, exactly one ct20 box must be ticked. Both ticked gets
                // the E25 message and neither ticked gets the required message. Without an agent
                // code, both marks are cleared.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (dvtt && daily)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct20_daily[1], CellId_ct20_daily[0], ErrorReqNumb);
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0], ErrorReqNumb);
                        Color = 2;
                    }
                    else if (!dvtt && !daily)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct20_daily[1], CellId_ct20_daily[0], ErrorRequired);
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0], ErrorRequired);
                        Color = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet, CellId_ct20_daily[1], CellId_ct20_daily[0]);
                        HTKKFile.RemoveValidate(sheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0]);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sheet, CellId_ct20_daily[1], CellId_ct20_daily[0]);
                    HTKKFile.RemoveValidate(sheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0]);
                }

                // Maps the worst finding to tab 0: 2 gives pink, 1 gives yellow, and anything else
                // gives white.
                if (Color == 2) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (Color == 1) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks the appendix table on sheet 1 row by row, then checks the ratio cell against 100
        /// if any row needs checking. Like Validate_0, it marks or clears each cell on every run
        /// and colours tab 1 at the end.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[1];
                int Color = 0;

                string ErrorRequired = HTKKFile.GetMessage(sheet, CellId_E19);
                string ErrorTaxCode = HTKKFile.GetMessage(sheet, CellId_E13);

                // The template start row is lowered by one before use as a sheet row. The same
                // shift is applied to the template row and column of cellCT33 and cellCT34 below.
                HTKKCMCTableInfo table = shInfo.Tables[0];
                int startRowIdxInTable = table.Location.DataLocationTemplateRowStart - 1;
                // One slot per column in the table's row info. Each row refills slots 0, 1, 2 and
                // 4 before HaveToValidateRow decides whether that row needs checking.
                string[] strArrayRow = new string[table.RowsInfo.Cells.Count];
                bool hasRowInDyna = false;
                // Both static cells are located by Path. cellCT33 holds the value compared with
                // 100 after the loop, and cellCT34 is marked alongside it.
                HTKKCMCCellInfo cellCT34 = shInfo.StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path == "PLuc_01_DK/tongCong"; });
                HTKKCMCCellInfo cellCT33 = shInfo.StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path == "PathU29"; });
                // Row i of the table data sits at startRowIdxInTable + i on the sheet.
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    strArrayRow[0] = sheet.Cells[startRowIdxInTable + i, idxPL1_ColD].Text;
                    strArrayRow[1] = sheet.Cells[startRowIdxInTable + i, idxPL1_ColL].Text;
                    strArrayRow[2] = sheet.Cells[startRowIdxInTable + i, idxPL1_ColU].Text;
                    strArrayRow[4] = sheet.Cells[startRowIdxInTable + i, idxPL1_ColAL].Text;
                    // A single row needing validation is enough to turn on the ratio check after
                    // the loop.
                    bool hasToValidate = GeneralFunctions.HaveToValidateRow(table.RowsInfo, strArrayRow);
                    if (hasToValidate) hasRowInDyna = true;
                    // Rows that need no validation have any earlier marks on columns D and L
                    // removed.
                    if (!hasToValidate)
                    {
                        HTKKFile.RemoveValidate(sheet, startRowIdxInTable + i, idxPL1_ColD);
                        HTKKFile.RemoveValidate(sheet, startRowIdxInTable + i, idxPL1_ColL);
                        continue;
                    }

                    // When both the tax code and the name are empty, the marks on this row and on
                    // the total cell are cleared. The loop then moves on to the next row.
                    if (string.IsNullOrEmpty(strArrayRow[0]) && string.IsNullOrEmpty(strArrayRow[1]))
                    {
                        HTKKFile.RemoveValidate(sheet, startRowIdxInTable + i, idxPL1_ColD);
                        HTKKFile.RemoveValidate(sheet, startRowIdxInTable + i, idxPL1_ColL);
                        HTKKFile.RemoveValidateBackGround(sheet, cellCT33.CellTemplate.RowIndex - 1, cellCT33.CellTemplate.ColIndex - 1);
                        continue;
                    }
                    // The tax code is required, and a non-blank code must also pass
                    // ValidateBase.CheckMaSoThue. Otherwise it gets the E13 message.
                    if (string.IsNullOrEmpty(strArrayRow[0]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, startRowIdxInTable + i, idxPL1_ColD, ErrorRequired);
                        Color = 2;

                    }
                    else if (!ValidateBase.CheckMaSoThue(strArrayRow[0]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, startRowIdxInTable + i, idxPL1_ColD, ErrorTaxCode);
                        Color = 2;
                    }
                    else HTKKFile.RemoveValidate(sheet, startRowIdxInTable + i, idxPL1_ColD);
                    if (string.IsNullOrEmpty(strArrayRow[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, startRowIdxInTable + i, idxPL1_ColL, ErrorRequired);
                        Color = 2;
                    }
                    else HTKKFile.RemoveValidate(sheet, startRowIdxInTable + i, idxPL1_ColL);

                }

                // The value must be exactly 100 when any row needed validation. For example, 99.5
                // with one filled row marks both cellCT33 and cellCT34 pink. With no such rows,
                // both marks are cleared whatever the value.
                double ratio = Convert.ToDouble(sheet.Cells[cellCT33.CellTemplate.RowIndex - 1, cellCT33.CellTemplate.ColIndex - 1].Value);
                if (ratio != 100 && hasRowInDyna)
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, cellCT33.CellTemplate.RowIndex - 1, cellCT33.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheet, CellId_E28));
                    HTKKFile.SetNodeBackGroundPink(sheet, cellCT34.CellTemplate.RowIndex - 1, cellCT34.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheet, CellId_E29));
                    Color = 2;
                }
                else
                {
                    HTKKFile.RemoveValidateBackGround(sheet, cellCT33.CellTemplate.RowIndex - 1, cellCT33.CellTemplate.ColIndex - 1);
                    HTKKFile.RemoveValidateBackGround(sheet, cellCT34.CellTemplate.RowIndex - 1, cellCT34.CellTemplate.ColIndex - 1);
                }

                // Maps the worst finding to tab 1, the same way Validate_0 does for tab 0.
                if (Color == 2) winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (Color == 1) winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
    }
}
