/*
 * Validates the data rows on the first sheet of a FarPoint spread and manages the two option check
 * boxes at G8 and P8, which decide which row columns are in use. isValidDuLieuTK clears the marks
 * on each row, marks failing cells pink with a message, and colours the first tab from the highest
 * level found. ButtonClick_0 keeps G8 and P8 opposite to each other and locks or unlocks G35, T35
 * and row column D to match. A click on one fixed cell opens a copy of a template workbook. Both
 * handlers use the same layout: row data in ToKhaiInfo.SheetInfos[0].Tables[0] maps to sheet rows
 * starting at DataLocationTemplateRowStart.
 */
namespace TAX.HTKK.Business
{
    using FarPoint.Win.Spread;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using TAX.HTKK.Utilities.Control;
    using TAX.HTKK.Utilities.Core;
    using TAX.HTKK.Utilities.Entity;

    /// <summary>
    /// Holds the cell ids for one form, plus the handlers the host calls for validation, button
    /// clicks and pre-binding; the ids are set only in their initializers, so the class keeps no
    /// other state.
    /// </summary>
    public class Tncn05DkThDralavoNckt230
    {
        /// <summary>
        /// Cell ids in letter_number form. The properties below parse them into int arrays that the
        /// code indexes as Cells[id[1], id[0]], so [1] is the row and [0] is the column.
        /// </summary>
        private string CellID_G8 = "G_8";
        private string CellID_P8 = "P_8";
        private string CellID_G35 = "G_35";
        private string CellID_T35 = "T_35";
        private string CellID_G10 = "G_10";
        private string CellID_G12 = "G_12";
        /// <summary>
        /// Parses CellID_G8 again on every read because nothing is cached, so each use in
        /// ButtonClick_0 calls ArrayCellId anew.
        /// </summary>
        private int[] CellId_G8
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.CellID_G8);
            }
        }

        private int[] CellId_P8
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.CellID_P8);
            }
        }

        private int[] CellId_G35
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.CellID_G35);
            }
        }

        private int[] CellId_T35
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.CellID_T35);
            }
        }

        private int[] CellId_G10
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.CellID_G10);
            }
        }

        private int[] CellId_G12
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.CellID_G12);
            }
        }

        /// <summary>
        /// Checks each data row against the rules for the current G8 state and marks failures on
        /// the sheet. Its only output is the cell marks and the tab colour: nothing is returned and
        /// levelWarning is not written back.
        /// </summary>
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // TryGetValue leaves warningLevel at 0 when key 0 is missing, so the starting
                // level is the caller's entry for key 0 if there is one. The checks below only
                // ever raise it to 2 and never lower it.
                int warningLevel = 0;
                levelWarning.TryGetValue(0, out warningLevel);
                SheetView view = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[0];
                int[] numArray = GeneralFunctions.ArrayCellId("G_8");
                int[] numArray2 = GeneralFunctions.ArrayCellId("P_8");
                int[] numArray3 = GeneralFunctions.ArrayCellId("G_35");
                int[] numArray4 = GeneralFunctions.ArrayCellId("U_35");
                // ToBoolOrDefault with false means an empty or unconvertible G8 cell counts as
                // unchecked, which selects the C/T branch below.
                bool g8Checked = ConvertHelpers.ToBoolOrDefault(view.Cells[GeneralFunctions.ArrayCellId("G_8")[1], GeneralFunctions.ArrayCellId("G_8")[0]].Value, false);
                string mstNguoiNopThue = TTinChung.mst;
                HTKKCMCTableInfo info2 = info.Tables[0];
                HTKKCMCDataLocation location = info2.Location;
                // DataLocationTemplateRowStart is used as one-based, so subtracting one gives the
                // zero-based sheet row of the first data row; entry i of RowsValues sits at
                // startRow + i.
                int startRow = location.DataLocationTemplateRowStart - 1;
                List<HTKKCMCRowValue> rowsValues = info2.RowsValues;
                for (int i = 0; i < rowsValues.Count; i++)
                {
                    // In the checks below, rowValue positions map to sheet columns as 0→C, 1→D,
                    // 2→G, 4→K, 6→M, 9→Q, 10→T, 11→U, 12→V, 21→AF, 22→AG, 24→AI, 26→AK, 28→AM.
                    string[] rowValue = rowsValues[i].RowValue.ToArray();
                    // Clears earlier marks on every column this method can mark, plus X, Z, AB and
                    // AD. A cell corrected since the last run therefore loses its pink mark even
                    // when the branch taken below does not check it. Subtracting one from
                    // ColumnLettersToIndex gives the zero-based column.
                    HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("C") - 1, false);
                    HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                    HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("G") - 1, false);
                    HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("Q") - 1, false);
                    HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("K") - 1, false);
                    HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                    HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("T") - 1, false);
                    HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("U") - 1, false);
                    HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("V") - 1, false);
                    HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("X") - 1, false);
                    HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("Z") - 1, false);
                    HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                    HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("AD") - 1, false);
                    HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("AF") - 1, false);
                    HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("AG") - 1, false);
                    HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("AI") - 1, false);
                    HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("AK") - 1, false);
                    HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("AM") - 1, false);
                    string str4, str5;
                    // With G8 unchecked, only T and C are checked; D and the other row columns
                    // keep the cleared state set by the loop above.
                    if (!g8Checked)
                    {
                        str4 = rowValue[9];
                        str5 = rowValue[10];
                        // An empty T is accepted in this branch. A value is rejected only when Q
                        // holds "01" and T is not exactly 12 characters long: Q "01" with an
                        // 11-character T is marked, while Q "02" passes at any length.
                        if (!string.IsNullOrEmpty(str5))
                        {
                            if ((str4 == "01") && (str5.Length != 12))
                            {
                                HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("T") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_20")), 0);
                                warningLevel = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("T") - 1, false);
                            }
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("T") - 1, false);
                        }
                        // C is checked in a fixed order and only the first failing rule marks it:
                        // empty (E_15), rejected by ValidateBase.CheckMaSoThue (E_16), equal to
                        // TTinChung.mst (E_17), repeated in another row (E_18).
                        string mst = rowValue[0];
                        if (string.IsNullOrEmpty(mst))
                        {
                            HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("C") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_15")), 0);
                            warningLevel = 2;
                        }
                        else if (!ValidateBase.CheckMaSoThue(mst))
                        {
                            HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("C") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_16")), 0);
                            warningLevel = 2;
                        }
                        else
                        {
                            // The count includes the current row, so any value above 1 means a
                            // repeat. If the first and third rows hold the same value, each counts
                            // 2 and both are marked, while a row with a unique value counts 1.
                            int mstCount = rowsValues.Count(p => p.RowValue[0].Equals(mst));
                            if (mst.Equals(TTinChung.mst))
                            {
                                HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("C") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_17")), 0);
                                warningLevel = 2;
                            }
                            else if (mstCount > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("C") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_18")), 0);
                                warningLevel = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("C") - 1, false);
                            }
                        }
                    }
                    // With G8 checked, C is not validated and these required-field checks apply
                    // instead; every required cell left empty gets the E_15 message.
                    if (g8Checked)
                    {
                        string str8 = rowValue[1];
                        if (string.IsNullOrEmpty(str8))
                        {
                            HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_15")), 0);
                            warningLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                        }
                        string str10 = rowValue[2];
                        // The value is parsed before the empty check. A ConvertToDateTime result
                        // of DateTime.MinValue is treated as unreadable in dd/MM/yyyy form (E_20),
                        // a date later than DateTime.Now gets E_19, and any other date clears the
                        // mark.
                        DateTime time1 = ConvertHelpers.ConvertToDateTime(str10, "dd/MM/yyyy");
                        if (string.IsNullOrEmpty(str10))
                        {
                            HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("G") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_15")), 0);
                            warningLevel = 2;
                        }
                        else if (time1 == DateTime.MinValue)
                        {
                            HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("G") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_20")), 0);
                            warningLevel = 2;
                        }
                        else if (time1 > DateTime.Now)
                        {
                            HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("G") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_19")), 0);
                            warningLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("G") - 1, false);
                        }
                        string str14 = rowValue[4];
                        if (string.IsNullOrEmpty(str14))
                        {
                            HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("K") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_15")), 0);
                            warningLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("K") - 1, false);
                        }
                        string str17 = rowValue[6];
                        if (string.IsNullOrEmpty(str17))
                        {
                            HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_15")), 0);
                            warningLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                        }
                        // Q is required in this branch, and T only has to be non-empty; its length
                        // is not tied to Q here as it is in the other branch.
                        str4 = rowValue[9];
                        if (string.IsNullOrEmpty(str4))
                        {
                            HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_15")), 0);
                            warningLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("Q") - 1, false);
                        }
                        str5 = rowValue[10];
                        if (!string.IsNullOrEmpty(str5))
                        {
                            HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("T") - 1, false);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("T") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_15")), 0);
                            warningLevel = 2;
                        }
                        string str19 = rowValue[11];
                        // Uses the same three-step date check as column G, but a date later than
                        // now gets the E_22 message instead of E_19.
                        DateTime time2 = ConvertHelpers.ConvertToDateTime(str19, "dd/MM/yyyy");
                        if (string.IsNullOrEmpty(str19))
                        {
                            HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_15")), 0);
                            warningLevel = 2;
                        }
                        else if (time2 == DateTime.MinValue)
                        {
                            HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_20")), 0);
                            warningLevel = 2;
                        }
                        else if (time2 > DateTime.Now)
                        {
                            HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_22")), 0);
                            warningLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("U") - 1, false);
                        }
                        string str22 = rowValue[12];
                        if (string.IsNullOrEmpty(str22))
                        {
                            HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("V") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_15")), 0);
                            warningLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("V") - 1, false);
                        }
                        string str26 = rowValue[13];
                        string str27 = rowValue[15];
                        string str28 = rowValue[0x11];
                        string str29 = rowValue[0x13];
                        string str30 = rowValue[0x15];
                        // Index 21 (0x15) is column AF. The required checks that follow use
                        // indexes 22, 24, 26 and 28 for AG, AI, AK and AM.
                        if (string.IsNullOrEmpty(str30))
                        {
                            HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("AF") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_15")), 0);
                            warningLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("AF") - 1, false);
                        }
                        string str31 = rowValue[0x16];
                        string str32 = rowValue[0x18];
                        string str33 = rowValue[0x1a];
                        string str34 = rowValue[0x1c];
                        if (string.IsNullOrEmpty(str31))
                        {
                            HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("AG") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_15")), 0);
                            warningLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("AG") - 1, false);
                        }
                        if (string.IsNullOrEmpty(str32))
                        {
                            HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("AI") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_15")), 0);
                            warningLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("AI") - 1, false);
                        }
                        if (string.IsNullOrEmpty(str33))
                        {
                            HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("AK") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_15")), 0);
                            warningLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("AK") - 1, false);
                        }
                        if (string.IsNullOrEmpty(str34))
                        {
                            HTKKFile.SetNodeBackGroundPink(view, startRow + i, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_15")), 0);
                            warningLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(view, startRow + i, HTKKFile.ColumnLettersToIndex("AM") - 1, false);
                        }
                    }
                }
                // Pink means level 2 and white means level 0. Yellow (level 1) can only come from
                // the caller's starting level, since the checks above set only 2.
                if (warningLevel == 2)
                {
                    view.FpSpread.TabStrip[0].BackColor = Color.Pink;
                }
                else if (warningLevel == 1)
                {
                    view.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                }
                else
                {
                    view.FpSpread.TabStrip[0].BackColor = Color.White;
                }
            }
            catch (Exception exception)
            {
                // Any exception, for example a row with fewer than 29 values making a rowValue
                // index throw, is logged and swallowed. Marks already set stay on the sheet and
                // the tab colour is not updated.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Handles a button-cell click on sheet 0 at (idxRow, idxCol). A click on G8 or P8 sets the
        /// other box to the opposite of the clicked box's value, and G8's resulting state decides
        /// whether column D or the G35/T35 cells are editable.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView view = winFpSpread.Sheets[0];
                    // Unlike the validation method, Convert.ToBoolean has no default. A null value
                    // reads as false, but a string other than True/False throws, which reaches the
                    // catch and is rethrown.
                    bool g8Checked = Convert.ToBoolean(view.Cells[this.CellId_G8[1], this.CellId_G8[0]].Value);
                    bool p8Checked = Convert.ToBoolean(view.Cells[this.CellId_P8[1], this.CellId_P8[0]].Value);
                    bool eitherChecked = g8Checked || p8Checked;
                    if ((idxRow == this.CellId_G8[1]) && (idxCol == this.CellId_G8[0]))
                    {
                        // When G8 reads false, P8 becomes true, G35 and T35 are unlocked, and
                        // column D is emptied and locked; when G8 reads true, the reverse happens.
                        // D is emptied in every case so a value typed under the previous option
                        // does not remain.
                        if (!g8Checked)
                        {
                            view.Cells[this.CellId_P8[1], this.CellId_P8[0]].Value = true;
                            view.Cells[this.CellId_G35[1], this.CellId_G35[0]].Locked = false;
                            view.Cells[this.CellId_T35[1], this.CellId_T35[0]].Locked = false;
                            // i runs over the one-based rows DataLocationTemplateRowStart to start
                            // + RowsValues.Count − 1, hence i − 1 as the sheet row. For example,
                            // start 12 with 3 rows touches sheet rows 11, 12 and 13.
                            for (int i = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart; i < (ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count); i++)
                            {
                                view.Cells[i - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Text = "";
                                view.Cells[i - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                            }
                        }
                        else
                        {
                            view.Cells[this.CellId_P8[1], this.CellId_P8[0]].Value = false;
                            view.Cells[this.CellId_G35[1], this.CellId_G35[0]].Locked = true;
                            view.Cells[this.CellId_T35[1], this.CellId_T35[0]].Locked = true;
                            for (int i = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart; i < (ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count); i++)
                            {
                                view.Cells[i - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Text = "";
                                view.Cells[i - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            }
                        }
                    }
                    else if ((idxRow == this.CellId_P8[1]) && (idxCol == this.CellId_P8[0]))
                    {
                        // Mirrors the G8 case from P8's side: P8 reading false sets G8 true, locks
                        // G35/T35 and unlocks D, so the layout always matches the validation
                        // branch that G8 selects.
                        if (!p8Checked)
                        {
                            view.Cells[this.CellId_G8[1], this.CellId_G8[0]].Value = true;
                            view.Cells[this.CellId_G35[1], this.CellId_G35[0]].Locked = true;
                            view.Cells[this.CellId_T35[1], this.CellId_T35[0]].Locked = true;
                            for (int i = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart; i < (ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count); i++)
                            {
                                view.Cells[i - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Text = "";
                                view.Cells[i - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            }
                        }
                        else
                        {
                            view.Cells[this.CellId_G8[1], this.CellId_G8[0]].Value = false;
                            view.Cells[this.CellId_G35[1], this.CellId_G35[0]].Locked = false;
                            view.Cells[this.CellId_T35[1], this.CellId_T35[0]].Locked = false;
                            for (int i = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart; i < (ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count); i++)
                            {
                                view.Cells[i - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Text = "";
                                view.Cells[i - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                            }
                        }
                    }
                    // Runs after the toggle handling and separately from it: a click on the cell
                    // at row 3, column 2 opens the template workbook.
                    if (idxRow == 3 && idxCol == 2)
                    {
                        ShowBangKe("Bang_Ke_05DK_TH.xls");
                    }
                }
            }
            catch (Exception exception)
            {
                // Logs the exception and then rethrows it, so, unlike in the validation method, a
                // failure here reaches the caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                throw exception;
            }
        }

        /// <summary>
        /// Opens a copy of a template from the excel folder under HTKKConfig.INTERFACE_TEMPLATES
        /// rather than the template itself, so edits made in the opened file leave the template
        /// unchanged.
        /// </summary>
        void ShowBangKe(string sFileName)
        {
            try
            {
                // Path.GetTempPath returns a path ending in a separator, so plain concatenation
                // gives a full file path.
                string Strtemp = Path.GetTempPath() + sFileName;
                // Overwrite set to true lets the button be clicked again while an earlier copy
                // exists. If that copy is still open in another program, the copy fails and
                // control passes to the catch.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, Strtemp, true);
                // Process.Start on a file path opens it with the program the system associates
                // with its extension.
                Process.Start(Strtemp);
            }
            catch (Exception exception)
            {
                // Failures such as a missing template or no associated program are logged and
                // shown through frmMessage with code "0433". They are not rethrown, so
                // ButtonClick_0 carries on normally.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                frmMessage _frmMessage = new frmMessage("0433", "3", "", "Thông báo");
                _frmMessage.ShowDialog();
            }
        }
        /// <summary>
        /// The body is empty, so the host can call this before binding and nothing on the spread or
        /// the info objects changes.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
        }
    }
}
