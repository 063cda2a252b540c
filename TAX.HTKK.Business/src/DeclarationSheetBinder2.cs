/*
 * Keeps sheet 0 of a tax declaration in a FarPoint Spread in step with the form's checkboxes and
 * codes, covering cell locks, linked values and validation marks. AutoBindData_0 sets the
 * first-time or replacement mark and the lock state of three tables after load. ButtonClick_0,
 * CellChange_0 and KeyPress react to later edits. isValidDuLieuTK runs Validate_0, which marks
 * cells pink or yellow and colours tab 0. Every method reads the live sheet cells together with
 * ToKhaiInfo.SheetInfos[0], whose Tables[0], [1] and [2] (t7a, t7c and t7d in the code) give each
 * table's start row and row list. When a table shrinks, RemoveDataRows deletes sheet rows and
 * shifts the recorded start rows of the tables and static cells below, so positions read
 * afterwards follow the new layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Keeps no form data between calls: every handler takes the spread and the declaration
    /// metadata as arguments and works on them directly.
    /// </summary>
    public class DeclarationSheetBinder2
    {
        bool iflag = false;
        public bool IFlag()
        {
            return iflag;
        }

        /// <summary>
        /// Cell ids are column letters, an underscore and a row number.
        /// GeneralFunctions.ArrayCellId turns each into an array whose [0] is used as the column
        /// and [1] as the row, and these go straight to sView.Cells as zero-based indexes.
        /// AutoBindData_0 writes "X" into exactly one of these two cells.
        /// </summary>
        static string cellId_ctLanDau = "G_2";
        static string cellId_ctThayThe = "K_2";

        // Cell
        static string cellId_ctLanThayThe = "T_2";

        // Path
        string pathCtDoanhNghiepNho = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CT08/CT_I/ct_a";
        /// <summary>
        /// The paths select static cells from sInfo.StaticCells. The two ct_a/ct_b cells hold
        /// booleans (checkboxes), and AutoBindData_0, ButtonClick_0, CellChange_0 and
        /// Validate_0 each cast them with (bool). A cell with no value makes that cast throw, and
        /// the method's catch handles it.
        /// </summary>
        string pathCtDoanhSieuNghiepNho = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CT08/CT_I/ct_b";
        /// <summary>
        /// Locates the static cell that Validate_0 uses as an anchor for the revenue summary rows.
        /// The anchor's current row index, not a fixed number, decides where those rows are read.
        /// </summary>
        string pathCTII_a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CT08/CT_II/ct_1";

        /// <summary>
        /// Validate_0 compares these with the column AP text of each row in tables 1 and 2. Text
        /// equal to maLinhVuNN or maLinhVuCN selects one set of limits, and any other text, empty
        /// included, selects the other.
        /// </summary>
        string maLinhVuNN = "II.1";
        string maLinhVuCN = "I.a1";
        string maLinhVuTM = "I.a2";

        #region Cell ID
        /// <summary>
        /// The four checkboxes Validate_0 checks: at least one must be ticked, and 7a and 7b must
        /// agree. 7d decides whether table 0 is editable and validated, and ButtonClick_0 trims
        /// table 0 when 7d is clicked.
        /// </summary>
        static string cellId_ct7a = "D_47";
        static string cellId_ct7b = "D_49";
        static string cellId_ct7c = "D_51";
        static string cellId_ct7d = "D_53";

        /// <summary>
        /// Each access re-parses the cell id and returns a new array, so callers may index it
        /// freely without caching it.
        /// </summary>
        private static int[] CellId_ctLanDau
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ctLanDau); }
        }
        private static int[] CellId_ctThayThe
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ctThayThe); }
        }
        private static int[] CellId_ctLanThayThe
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ctLanThayThe); }
        }

        /// <summary>
        /// Same pattern as above for the four checkboxes. No caller writes to these arrays.
        /// </summary>
        private static int[] CellId_ct7a
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct7a); }
        }
        private static int[] CellId_ct7b
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct7b); }
        }
        private static int[] CellId_ct7c
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct7c); }
        }
        private static int[] CellId_ct7d
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct7d); }
        }

        /// <summary>
        /// ColumnLettersToIndex counts from one, and the "- 1" turns the result into a zero-based
        /// Spread column. CellChange_0 receives one-based positions, so it compares against
        /// idxCol_X + 1 instead.
        /// </summary>
        int idxCol_C
        {
            get { return HTKKFile.ColumnLettersToIndex("C") - 1; }
        }

        int idxCol_D
        {
            get { return HTKKFile.ColumnLettersToIndex("D") - 1; }
        }

        int idxCol_G
        {
            get { return HTKKFile.ColumnLettersToIndex("G") - 1; }
        }

        int idxCol_L
        {
            get { return HTKKFile.ColumnLettersToIndex("L") - 1; }
        }

        int idxCol_P
        {
            get { return HTKKFile.ColumnLettersToIndex("P") - 1; }
        }
        int idxCol_W
        {
            get { return HTKKFile.ColumnLettersToIndex("W") - 1; }
        }

        int idxCol_AE
        {
            get { return HTKKFile.ColumnLettersToIndex("AE") - 1; }
        }

        int idxCol_AL
        {
            get { return HTKKFile.ColumnLettersToIndex("AL") - 1; }
        }

        int idxCol_AN
        {
            get { return HTKKFile.ColumnLettersToIndex("AN") - 1; }
        }

        int idxCol_AO
        {
            get { return HTKKFile.ColumnLettersToIndex("AO") - 1; }
        }

        int idxCol_AP
        {
            get { return HTKKFile.ColumnLettersToIndex("AP") - 1; }
        }

        int idxCol_AQ
        {
            get { return HTKKFile.ColumnLettersToIndex("AQ") - 1; }
        }

        int idxCol_AR
        {
            get { return HTKKFile.ColumnLettersToIndex("AR") - 1; }
        }

        int idxCol_N
        {
            get { return HTKKFile.ColumnLettersToIndex("N") - 1; }
        }

        int idxCol_T
        {
            get { return HTKKFile.ColumnLettersToIndex("T") - 1; }
        }


        int idxCol_AS
        {
            get { return HTKKFile.ColumnLettersToIndex("AS") - 1; }
        }

        int idxCol_AH
        {
            get { return HTKKFile.ColumnLettersToIndex("AH") - 1; }
        }

        int idxCol_AT
        {
            get { return HTKKFile.ColumnLettersToIndex("AT") - 1; }
        }

        int idxCol_AI
        {
            get { return HTKKFile.ColumnLettersToIndex("AI") - 1; }
        }
        int idxCol_AK
        {
            get { return HTKKFile.ColumnLettersToIndex("AK") - 1; }
        }
        #endregion        

        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {

            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Runs after data is loaded into the sheet view. The steps run in order inside one try
        /// block, so an exception at any step, such as unboxing an empty checkbox cell, leaves
        /// every later step undone and is only logged. For example, an empty 7d cell leaves tables
        /// 1 and 2 with whatever lock state they had before.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Metadata for sheet 0. Tables must hold at least three entries for the indexing
                // below.
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                // Fill Loai ToKhai
                if (PeriodInfo.LoaiToKhai.Equals("C"))
                {
                    // LoaiToKhai "C" marks the first-time cell, clears the replacement mark and
                    // locks the replacement count. A null LoaiToKhai throws at the Equals call,
                    // before anything is written.
                    sView.Cells[CellId_ctLanDau[1], CellId_ctLanDau[0]].Text = "X";
                    sView.Cells[CellId_ctThayThe[1], CellId_ctThayThe[0]].Text = "";
                    sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Locked = true;

                }
                else
                {
                    // Any value other than "C", including the "T" that CellChange_0 and Validate_0
                    // test for, takes this branch and opens the replacement count for input.
                    sView.Cells[CellId_ctLanDau[1], CellId_ctLanDau[0]].Text = "";
                    sView.Cells[CellId_ctThayThe[1], CellId_ctThayThe[0]].Text = "X";
                    sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Locked = false;
                }

                // Unboxing requires the 7d cell to hold a bool; any other content throws and ends
                // the method through the catch.
                bool a7d = (bool)sView.Cells[CellId_ct7d[1], CellId_ct7d[0]].Value;
                HTKKCMCTableInfo t7a = sInfo.Tables[0];
                // The -1 turns the stored start row into a zero-based sheet row, as elsewhere in
                // this class. The table then spans RowsValues.Count rows from there.
                int t7aIdx = t7a.Location.DataLocationTemplateRowStart - 1;

                for (int i = 0; i < t7a.RowsValues.Count; i++)
                {
                    // With 7d unticked the table's input columns are locked, and with it ticked
                    // they are open.
                    sView.Cells[t7aIdx + i, idxCol_D].Locked = !a7d;
                    sView.Cells[t7aIdx + i, idxCol_G].Locked = !a7d;
                    sView.Cells[t7aIdx + i, idxCol_L].Locked = !a7d;
                    sView.Cells[t7aIdx + i, idxCol_P].Locked = !a7d;
                    sView.Cells[t7aIdx + i, idxCol_AE].Locked = !a7d;
                    sView.Cells[t7aIdx + i, idxCol_AL].Locked = !a7d;
                    sView.Cells[t7aIdx + i, idxCol_AI].Locked = !a7d;
                    sView.Cells[t7aIdx + i, idxCol_AK].Locked = !a7d;
                    sView.Cells[t7aIdx + i, idxCol_AN].Locked = !a7d;
                    sView.Cells[t7aIdx + i, idxCol_AO].Locked = !a7d;

                    // AT holds the area code that CellChange_0 also reads when column G changes.
                    // Here it decides the final lock state of L and P.
                    string ActivityCode = sView.Cells[t7aIdx + i, idxCol_AT].Text;

                    // These two lines replace the 7d lock just set on L and P, so from here L and
                    // P depend only on the AT code. For example, with 7d unticked and AT holding
                    // three characters, L and P end up open while the other columns stay locked.
                    sView.Cells[t7aIdx + i, idxCol_L].Locked = false;
                    sView.Cells[t7aIdx + i, idxCol_P].Locked = false;

                    // A code shorter than five characters leaves both columns open.
                    if (ActivityCode.Length >= 5)
                    {
                        // The characters at positions 3 and 4 decide the case. "ABC00" gives "00"
                        // and locks only L, while "ABC12" locks both L and P. This matches the
                        // fills CellChange_0 makes for a province code and a district code.
                        string CityCode = ActivityCode.Substring(3, 2);
                        if (CityCode.Equals("00"))
                        {
                            sView.Cells[t7aIdx + i, idxCol_L].Locked = true;
                        }
                        else
                        {
                            // Neu la Quan/Huyen
                            sView.Cells[t7aIdx + i, idxCol_L].Locked = true;
                            sView.Cells[t7aIdx + i, idxCol_P].Locked = true;

                        }
                    }
                }

                // Find returns the first static cell whose Path equals the constant. If none
                // matches, the CellTemplate access below throws and the rest of the method is
                // skipped.
                HTKKCMCCellInfo ctDoanhNghiepNho = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhNghiepNho);
                HTKKCMCCellInfo ctDoanhSieuNghiepNho = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhSieuNghiepNho);

                // CellTemplate row and column indexes are one-based, so each is reduced by one to
                // address the Spread cell.
                bool ctDns = (bool)sView.Cells[ctDoanhNghiepNho.CellTemplate.RowIndex - 1,
                                               ctDoanhNghiepNho.CellTemplate.ColIndex - 1].Value;
                bool ctDsns = (bool)sView.Cells[ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1,
                                                ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1].Value;

                // Table 1 follows ctDns and table 2 follows ctDsns. Each row's C, N, T and AH are
                // locked while its checkbox is unticked and open while it is ticked.
                HTKKCMCTableInfo t7c = sInfo.Tables[1];
                int t7cIdx = t7c.Location.DataLocationTemplateRowStart - 1;

                for (int i = 0; i < t7c.RowsValues.Count; i++)
                {
                    // The cells are only locked here, not cleared; clearing happens when the
                    // checkbox is clicked or changed.
                    sView.Cells[t7cIdx + i, idxCol_C].Locked = !ctDns;
                    sView.Cells[t7cIdx + i, idxCol_N].Locked = !ctDns;
                    sView.Cells[t7cIdx + i, idxCol_T].Locked = !ctDns;
                    sView.Cells[t7cIdx + i, idxCol_AH].Locked = !ctDns;
                }

                HTKKCMCTableInfo t7d = sInfo.Tables[2];
                int t7dIdx = t7d.Location.DataLocationTemplateRowStart - 1;

                for (int i = 0; i < t7d.RowsValues.Count; i++)
                {
                    sView.Cells[t7dIdx + i, idxCol_C].Locked = !ctDsns;
                    sView.Cells[t7dIdx + i, idxCol_N].Locked = !ctDsns;
                    sView.Cells[t7dIdx + i, idxCol_T].Locked = !ctDsns;
                    sView.Cells[t7dIdx + i, idxCol_AH].Locked = !ctDsns;
                }

            }
            catch (Exception exception)
            {
                // Logged under the method's own name; the caller gets no return value or
                // exception.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Handles clicks on the checkbox cells. idxRow and idxCol are zero-based here, unlike
        /// CellChange_0. Only sheet 0 is handled.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Clicks on any other sheet are ignored.
                if (winFpSpread.ActiveSheetIndex != 0) return;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                // The sheet is taken by index 0 from the spread, the same sheet whose metadata is
                // sInfo.
                SheetView sView = winFpSpread.Sheets[0];
                // This is read before the branch and on every click, so a 7d cell without a bool
                // aborts the handler even for clicks on other cells.
                bool a7d = (bool)sView.Cells[CellId_ct7d[1], CellId_ct7d[0]].Value;
                // Only a click on the 7d cell reshapes table 0.
                if (idxRow == CellId_ct7d[1] && idxCol == CellId_ct7d[0])
                {
                    HTKKCMCTableInfo t7a = sInfo.Tables[0];
                    int t7aIdx = t7a.Location.DataLocationTemplateRowStart - 1;

                    // Count is taken before the loop because RemoveAt shrinks this same list on
                    // each pass.
                    int rowCount = t7a.RowsValues.Count;
                    if (!a7d)
                    {
                        // Removes rowCount - 1 rows, always at model index 1 and sheet row t7aIdx
                        // + 1, because each removal moves the next row up into that slot. With
                        // four rows the loop runs three times and leaves only the first row.
                        // RemoveDataRows also moves the start rows of later tables and static
                        // cells up by one each time.
                        for (int i = 1; i < rowCount; i++)
                        {
                            // The model row is removed before the sheet row. RemoveDataRows only
                            // shifts positions and leaves RowsValues alone.
                            sInfo.Tables[0].RowsValues.RemoveAt(1);
                            DeclarationSheetBinder2.RemoveDataRows(sView, t7aIdx + 1, 1, sInfo);
                        }

                        // Remove Value of Table (7a)
                        sView.Cells[t7aIdx, idxCol_D].Text = "";
                        // The kept first row is emptied rather than deleted, so the table still
                        // has one row to show. D and G are cleared through Text and the other
                        // columns through Value.
                        sView.Cells[t7aIdx, idxCol_G].Text = "";
                        sView.Cells[t7aIdx, idxCol_L].Value = "";
                        sView.Cells[t7aIdx, idxCol_P].Value = "";
                        sView.Cells[t7aIdx, idxCol_W].Value = "";
                        sView.Cells[t7aIdx, idxCol_AE].Value = "";
                        sView.Cells[t7aIdx, idxCol_AL].Value = "";
                        sView.Cells[t7aIdx, idxCol_AN].Value = "";
                        sView.Cells[t7aIdx, idxCol_AO].Value = "";
                        sView.Cells[t7aIdx, idxCol_AP].Value = "";
                        sView.Cells[t7aIdx, idxCol_AQ].Value = "";
                        sView.Cells[t7aIdx, idxCol_AR].Value = "";

                        sView.Cells[t7aIdx, idxCol_AS].Value = "";
                        sView.Cells[t7aIdx, idxCol_AT].Value = "";

                        sView.Cells[t7aIdx, idxCol_AI].Value = "";
                        sView.Cells[t7aIdx, idxCol_AK].Value = "";
                    }

                    // t7a is the same object as sInfo.Tables[0], so after the removals Count is 1
                    // and only the remaining row is locked. With 7d ticked, every existing row is
                    // opened.
                    for (int i = 0; i < t7a.RowsValues.Count; i++)
                    {
                        sView.Cells[t7aIdx + i, idxCol_D].Locked = !a7d;
                        sView.Cells[t7aIdx + i, idxCol_G].Locked = !a7d;
                        sView.Cells[t7aIdx + i, idxCol_L].Locked = !a7d;
                        sView.Cells[t7aIdx + i, idxCol_P].Locked = !a7d;
                        sView.Cells[t7aIdx + i, idxCol_AE].Locked = !a7d;
                        sView.Cells[t7aIdx + i, idxCol_AL].Locked = !a7d;
                        sView.Cells[t7aIdx + i, idxCol_AN].Locked = !a7d;
                        sView.Cells[t7aIdx + i, idxCol_AO].Locked = !a7d;
                        sView.Cells[t7aIdx + i, idxCol_AI].Locked = !a7d;
                        sView.Cells[t7aIdx + i, idxCol_AK].Locked = !a7d;
                    }

                }

                // These are looked up after any removal above, so the static cells are read from
                // sInfo as RemoveDataRows left it.
                HTKKCMCCellInfo ctDoanhNghiepNho = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhNghiepNho);
                HTKKCMCCellInfo ctDoanhSieuNghiepNho = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhSieuNghiepNho);

                bool ctDns = (bool)winFpSpread.Sheets[0].Cells[ctDoanhNghiepNho.CellTemplate.RowIndex - 1,
                                                               ctDoanhNghiepNho.CellTemplate.ColIndex - 1].Value;
                bool ctDsns = (bool)winFpSpread.Sheets[0].Cells[ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1,
                                                                ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1].Value;

                // idxRow and idxCol are zero-based, so they match the one-based CellTemplate
                // indexes minus one.
                if (idxRow == ctDoanhNghiepNho.CellTemplate.RowIndex - 1 && idxCol == ctDoanhNghiepNho.CellTemplate.ColIndex - 1)
                {
                    // Ticking ctDns unticks the ctDsns checkbox in the sheet. Only that value
                    // changes: table 2 is not trimmed or relocked by this click, and ctDsns still
                    // holds the value read before the change.
                    if (ctDns)
                    {
                        winFpSpread.Sheets[0].Cells[ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1].Value = false;
                    }

                    HTKKCMCTableInfo t7c = sInfo.Tables[1];
                    // The start row is read after any table 0 removals in this same call, so it
                    // reflects the shifted layout.
                    int t7cIdx = t7c.Location.DataLocationTemplateRowStart - 1;
                    int rowCount = t7c.RowsValues.Count;

                    if (!ctDns)
                    {
                        for (int i = 1; i < rowCount; i++)
                        {
                            // Same trimming as for table 0: model index 1 and the sheet row just
                            // below the first data row, rowCount - 1 times.
                            sInfo.Tables[1].RowsValues.RemoveAt(1);
                            DeclarationSheetBinder2.RemoveDataRows(sView, t7cIdx + 1, 1, sInfo);
                        }

                        // Remove Value of Table (7c)
                        sView.Cells[t7cIdx, idxCol_C].Text = "";
                        sView.Cells[t7cIdx, idxCol_N].Value = "0";
                        sView.Cells[t7cIdx, idxCol_T].Value = "0";
                        sView.Cells[t7cIdx, idxCol_AH].Value = "0";
                        sView.Cells[t7cIdx, idxCol_AP].Value = "";
                    }

                    // After the removals Count is 1 when ctDns is unticked, so only the remaining
                    // row is locked.
                    for (int i = 0; i < t7c.RowsValues.Count; i++)
                    {
                        sView.Cells[t7cIdx + i, idxCol_C].Locked = !ctDns;
                        sView.Cells[t7cIdx + i, idxCol_N].Locked = !ctDns;
                        sView.Cells[t7cIdx + i, idxCol_T].Locked = !ctDns;
                        sView.Cells[t7cIdx + i, idxCol_AH].Locked = !ctDns;
                    }

                }

                // Mirrors the block above for ctDsns and table 2. Ticking ctDsns unticks ctDns,
                // and table 1 is left as it is.
                if (idxRow == ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1 && idxCol == ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1)
                {
                    if (ctDsns)
                    {
                        winFpSpread.Sheets[0].Cells[ctDoanhNghiepNho.CellTemplate.RowIndex - 1, ctDoanhNghiepNho.CellTemplate.ColIndex - 1].Value = false;
                    }

                    // When table 1 was trimmed earlier in the call, this start row has already
                    // been moved up by RemoveDataRows.
                    HTKKCMCTableInfo t7d = sInfo.Tables[2];
                    int t7dIdx = t7d.Location.DataLocationTemplateRowStart - 1;
                    int rowCount = t7d.RowsValues.Count;

                    if (!ctDsns)
                    {
                        for (int i = 1; i < rowCount; i++)
                        {
                            sInfo.Tables[2].RowsValues.RemoveAt(1);
                            DeclarationSheetBinder2.RemoveDataRows(sView, t7dIdx + 1, 1, sInfo);
                        }

                        // Remove Value of Table (7d)
                        sView.Cells[t7dIdx, idxCol_C].Text = "";
                        sView.Cells[t7dIdx, idxCol_N].Value = "0";
                        sView.Cells[t7dIdx, idxCol_T].Value = "0";
                        sView.Cells[t7dIdx, idxCol_AH].Value = "0";
                        sView.Cells[t7dIdx, idxCol_AP].Value = "";
                    }

                    for (int i = 0; i < t7d.RowsValues.Count; i++)
                    {
                        sView.Cells[t7dIdx + i, idxCol_C].Locked = !ctDsns;
                        sView.Cells[t7dIdx + i, idxCol_N].Locked = !ctDsns;
                        sView.Cells[t7dIdx + i, idxCol_T].Locked = !ctDsns;
                        sView.Cells[t7dIdx + i, idxCol_AH].Locked = !ctDsns;
                    }

                }
            }
            catch (Exception ex)
            {
                // Logged only; any removals already made stay in place.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// iRow and iCol arrive one-based. That is why they are compared with CellTemplate indexes
        /// as stored and with idxCol_X + 1 and CellId + 1, and why each sheet access subtracts one.
        /// A change to either checkbox reapplies the state of both tables, so whichever checkbox is
        /// unticked has its table cut to one row, cleared and locked.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Changes on other sheets are ignored.
                if (winFpSpread.ActiveSheetIndex != 0) return;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sView = winFpSpread.Sheets[0];

                HTKKCMCCellInfo ctDoanhNghiepNho = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhNghiepNho);
                HTKKCMCCellInfo ctDoanhSieuNghiepNho = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhSieuNghiepNho);

                // If either checkbox cell lacks a bool, this cast throws and nothing below runs,
                // including the column handling for table 0 and the replacement count.
                bool ctDns = (bool)winFpSpread.Sheets[0].Cells[ctDoanhNghiepNho.CellTemplate.RowIndex - 1,
                                                               ctDoanhNghiepNho.CellTemplate.ColIndex - 1].Value;
                bool ctDsns = (bool)winFpSpread.Sheets[0].Cells[ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1,
                                                                ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1].Value;

                // A change to either checkbox handles both tables in one pass.
                if ((iRow == ctDoanhNghiepNho.CellTemplate.RowIndex && iCol == ctDoanhNghiepNho.CellTemplate.ColIndex)
                    || (iRow == ctDoanhSieuNghiepNho.CellTemplate.RowIndex && iCol == ctDoanhSieuNghiepNho.CellTemplate.ColIndex))
                {

                    HTKKCMCTableInfo t7c = sInfo.Tables[1];
                    int t7cIdx = t7c.Location.DataLocationTemplateRowStart - 1;
                    // Taken before the removals. The loop trims the table to its first row, as in
                    // ButtonClick_0.
                    int rowCount = t7c.RowsValues.Count;

                    if (!ctDns)
                    {
                        for (int i = 1; i < rowCount; i++)
                        {
                            sInfo.Tables[1].RowsValues.RemoveAt(1);
                            DeclarationSheetBinder2.RemoveDataRows(sView, t7cIdx + 1, 1, sInfo);
                        }

                        // Remove Value of Table (7c)
                        sView.Cells[t7cIdx, idxCol_C].Text = "";
                        sView.Cells[t7cIdx, idxCol_N].Value = "0";
                        sView.Cells[t7cIdx, idxCol_T].Value = "0";
                        sView.Cells[t7cIdx, idxCol_AH].Value = "0";
                        sView.Cells[t7cIdx, idxCol_AP].Value = "";
                    }

                    // Uses the list's current Count, which is 1 after trimming.
                    for (int i = 0; i < t7c.RowsValues.Count; i++)
                    {
                        sView.Cells[t7cIdx + i, idxCol_C].Locked = !ctDns;
                        sView.Cells[t7cIdx + i, idxCol_N].Locked = !ctDns;
                        sView.Cells[t7cIdx + i, idxCol_T].Locked = !ctDns;
                        sView.Cells[t7cIdx + i, idxCol_AH].Locked = !ctDns;
                    }

                    HTKKCMCTableInfo t7d = sInfo.Tables[2];
                    // Read after table 1's removals, which have already moved table 2's start row
                    // up through RemoveDataRows.
                    int t7dIdx = t7d.Location.DataLocationTemplateRowStart - 1;
                    // rowCount is reused for table 2 and taken before its own removals.
                    rowCount = t7d.RowsValues.Count;

                    if (!ctDsns)
                    {
                        for (int i = 1; i < rowCount; i++)
                        {
                            sInfo.Tables[2].RowsValues.RemoveAt(1);
                            DeclarationSheetBinder2.RemoveDataRows(sView, t7dIdx + 1, 1, sInfo);
                        }

                        // Remove Value of Table (7d)
                        sView.Cells[t7dIdx, idxCol_C].Text = "";
                        sView.Cells[t7dIdx, idxCol_N].Value = "0";
                        sView.Cells[t7dIdx, idxCol_T].Value = "0";
                        sView.Cells[t7dIdx, idxCol_AH].Value = "0";
                        sView.Cells[t7dIdx, idxCol_AP].Value = "";
                    }

                    // Locks or opens table 2's rows to match ctDsns, whatever happened to table 1.
                    for (int i = 0; i < t7d.RowsValues.Count; i++)
                    {
                        sView.Cells[t7dIdx + i, idxCol_C].Locked = !ctDsns;
                        sView.Cells[t7dIdx + i, idxCol_N].Locked = !ctDsns;
                        sView.Cells[t7dIdx + i, idxCol_T].Locked = !ctDsns;
                        sView.Cells[t7dIdx + i, idxCol_AH].Locked = !ctDsns;
                    }

                }

                // 7A
                HTKKCMCTableInfo t7a = sInfo.Tables[0];
                // Both bounds start from the zero-based first data row and are compared with the
                // one-based iRow. With a stored start of 60 and two rows, t7aRowIdx is 59 and
                // t7aRowIdxEnd is 61, so iRow 59 to 61 pass. iRow - 1 below gives the zero-based
                // sheet row.
                int t7aRowIdx = t7a.Location.DataLocationTemplateRowStart - 1;
                int t7aRowIdxEnd = t7a.Location.DataLocationTemplateRowStart - 1 + t7a.RowsValues.Count;

                if (iRow >= t7aRowIdx && iRow <= t7aRowIdxEnd)
                {

                    #region Cot D thay doi => Xoa Tinh/TP va Quan/Huyen
                    // Changing D clears the province and district text in L and P and their codes
                    // in AP and AQ, since those were derived for the old value.
                    if (iCol == idxCol_D + 1)
                    {
                        sView.Cells[(int)iRow - 1, idxCol_L].Text = "";
                        sView.Cells[(int)iRow - 1, idxCol_AP].Text = "";
                        sView.Cells[(int)iRow - 1, idxCol_P].Text = "";
                        sView.Cells[(int)iRow - 1, idxCol_AQ].Text = "";
                        
                        
                    }
                    #endregion

                    #region Cot G thay doi => Dien Tinh/TP va Quan/Huyen theo ma dia ban
                    // A change in G fills L, P, AP and AQ from the code held in AT on the same
                    // row.
                    if (iCol == idxCol_G + 1)
                    {
                        // AT is read as it stands when G changes. The lookups below use only this
                        // code, not G's text.
                        string ActivityCode = sView.Cells[(int)iRow - 1, idxCol_AT].Text;
                        string CityCode = "";
                        string DistrictCode = "";

                        // L and P are unlocked and cleared first, so when the code finds no match
                        // they stay empty and editable instead of keeping earlier values.
                        sView.Cells[(int)iRow - 1, idxCol_L].Locked = false;
                        sView.Cells[(int)iRow - 1, idxCol_P].Locked = false;

                        sView.Cells[(int)iRow - 1, idxCol_L].Text = "";
                        sView.Cells[(int)iRow - 1, idxCol_AP].Text = "";
                        sView.Cells[(int)iRow - 1, idxCol_P].Text = "";
                        sView.Cells[(int)iRow - 1, idxCol_AQ].Text = "";
                        

                        // A code shorter than five characters skips every lookup.
                        if (ActivityCode.Length >= 5)
                        {
                            // Characters 3 and 4 choose between the province case ("00") and the
                            // district case (anything else), as in AutoBindData_0.
                            CityCode = ActivityCode.Substring(3, 2);
                            if (CityCode.Equals("00"))
                            {
                                // Province case: the first three characters are matched against
                                // dicTinhTP values. The first match puts its key in L as display
                                // text and its value in AP, and locks L. With no match, L stays
                                // empty and open.
                                CityCode = ActivityCode.Substring(0, 3);
                                foreach (var pair in HTKKWinDictionaryDiaDanh.dicTinhTP)
                                {
                                    if (pair.Value.Equals(CityCode))
                                    {
                                        sView.Cells[(int)iRow - 1, idxCol_L].Text = pair.Key;
                                        sView.Cells[(int)iRow - 1, idxCol_L].Locked = true;
                                        sView.Cells[(int)iRow - 1, idxCol_AP].Text = pair.Value;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // Neu la Quan/Huyen
                                CityCode = ActivityCode.Substring(0, 3);
                                // District case: the whole code is the district key, and its first
                                // three characters again select the province for L and AP.
                                string DistCode = ActivityCode;
                                foreach (var pair in HTKKWinDictionaryDiaDanh.dicTinhTP)
                                {
                                    if (pair.Value.Equals(CityCode))
                                    {
                                        sView.Cells[(int)iRow - 1, idxCol_L].Text = pair.Key;
                                        sView.Cells[(int)iRow - 1, idxCol_L].Locked = true;
                                        sView.Cells[(int)iRow - 1, idxCol_AP].Text = pair.Value;
                                        break;
                                    }
                                }

                                var dicQuanHuyenByTinhTP = HTKKWinDictionaryDiaDanh.dicQuanHuyenByTinhTP;
                                ComboBoxCellType comQuanHuyen = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
                                // P becomes a combo box listing the entries stored for this
                                // province code, which replaces its earlier cell type.
                                comQuanHuyen.Items = HTKKWinDictionaryDiaDanh.dicQuanHuyenByTinhTP[CityCode];
                                sView.Cells[(int)iRow - 1, idxCol_P].CellType = comQuanHuyen;

                                // Cleared after the cell type is set, so no earlier text carries
                                // over into the new combo box.
                                sView.Cells[(int)iRow - 1, idxCol_P].Text = "";

                                // Unlike dicTinhTP, dicQuanHuyen is searched by key: the key goes
                                // to AQ and the value to P, which is then locked. With no match, P
                                // keeps the combo box, empty and open.
                                foreach (var pair in HTKKWinDictionaryDiaDanh.dicQuanHuyen)
                                {
                                    if (pair.Key.Equals(DistCode))
                                    {
                                        sView.Cells[(int)iRow - 1, idxCol_P].Text = pair.Value;
                                        sView.Cells[(int)iRow - 1, idxCol_P].Locked = true;
                                        sView.Cells[(int)iRow - 1, idxCol_AQ].Text = pair.Key;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    #endregion  

                    #region Tinh/TP thay doi => Xoa Quan/Huyen
                    // Changing L makes the district no longer fit, so P and its code in AQ are
                    // cleared.
                    if (iCol == idxCol_L + 1)
                    {
                        sView.Cells[(int)iRow - 1, idxCol_P].Text = "";
                        sView.Cells[(int)iRow - 1, idxCol_AQ].Text = "";
                        
                    }
                    #endregion      

                    #region Chan nhap chu cai vao "Ma Nganh nghe san xuat kinh doanh chinh nam tham chieu"
                    // Chan nhap chu cai vao "Ma Nganh nghe san xuat kinh doanh chinh nam tham chieu"
                    if (iCol == idxCol_AL + 1)
                    {
                        // Any text that HTKKFormater.IsNumber rejects is erased entirely, not
                        // trimmed down to its digits.
                        string input_AL = sView.Cells[(int)iRow - 1, idxCol_AL].Text;
                        if (!HTKKFormater.IsNumber(input_AL))
                        {
                            sView.Cells[(int)iRow - 1, idxCol_AL].Text = "";
                        }
                    }
                    #endregion 
                }

                #region Lan thay the bang 0 => Xoa gia tri Lan thay the
                // The CellId arrays are zero-based, so one is added to match iRow and iCol.
                if (iRow == CellId_ctLanThayThe[1] + 1 && iCol == CellId_ctLanThayThe[0] + 1)
                {
                    if (PeriodInfo.LoaiToKhai.Equals("T"))
                    {
                        string input_ctLanThayThe = sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Text;
                        // A value that converts to zero is erased, which leaves the empty cell
                        // that Validate_0 marks as required. Any other value is written back as
                        // the text of the converted integer.
                        if (input_ctLanThayThe.ConvertToInt(0) == 0)
                        {
                            sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Text = "";
                        }
                        else
                        {
                            sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Text = input_ctLanThayThe.ConvertToInt(0).ConvertToString();
                        }
                    }
                }
                #endregion


            }
            catch (Exception exception)
            {
                // Logged only; changes already made to the row stay.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Returns false when Validate_0 leaves tab 0 pink; yellow warnings alone still return
        /// true.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            bool flag = true;

            // Validate_0 reports only through the colour of tab 0, so it must run before the check
            // below.
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

            // Read right after Validate_0, before the loop below can recolour tab 0.
            if (winFpSpread.TabStrip[0].BackColor == Color.Pink) flag = false;

            foreach (KeyValuePair<int, int> kv in levelWarning)
            {
                int idx = kv.Key;
                int lvWarn = kv.Value;
                // levelWarning maps a tab index to a level: 2 makes the tab pink, and 1 turns a
                // white tab yellow. A tab already pink or yellow keeps its colour; any other level
                // resets the tab to white. Tab 0's colour was set just above, and this
                // loop can still change it after flag was taken.
                if (lvWarn == 2 && winFpSpread.TabStrip[idx].BackColor != Color.Pink) winFpSpread.TabStrip[idx].BackColor = Color.Pink;
                else if (lvWarn == 1 && winFpSpread.TabStrip[idx].BackColor == Color.White) winFpSpread.TabStrip[idx].BackColor = Color.Yellow;
                else if (lvWarn != 1 && lvWarn != 2) winFpSpread.TabStrip[idx].BackColor = Color.White;
            }

            // Reflects tab 0's error state only; levels given for other tabs do not affect it.
            return flag;
        }

        /// <summary>
        /// Validates sheet 0 and sets tab 0's colour. flag is 2 for errors (pink) and 1 for
        /// warnings (yellow). A warning never lowers flag once an error has set it to 2.
        /// </summary>
        private void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Sheet 0 only; tab 0's colour is the method's only output.
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                int flag = 0;

                // Message texts are read from sheet cells in column E, rows 15 to 35, through
                // HTKKFile.GetMessage, so the sheet itself supplies what each mark shows. Some
                // variables named path hold message text too.
                string pathWarningRequire_doanh_nghiep_nho = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15"));
                string msgWarningRequire_doanh_nghiep_nho = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16"));

                string pathWarningRequire_tieu_chi1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17"));
                string msgWarningRequire_tieu_chi1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18"));

                string msgWarningRequire_tieu_chi3_cb_dong_1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19"));
                string msgWarningRequire_tieu_chi3_cb_dong_2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20"));
                string msgWarningRequire_tieu_chi3_cb_dong_3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21"));
                string msgWarningRequire_tieu_chi3_cb_dong_4 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22"));

                string msgWarningRequire_tieu_chi3_cb_dong_5 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string msgWarningRequire_tieu_chi3_cb_dong_6 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24"));
                string msgWarningRequire_tieu_chi3_cb_dong_7 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25"));
                string msgWarningRequire_tieu_chi3_cb_dong_8 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26"));

                string msgWarningRequire_tieu_chi3_cn_dong_1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_27"));
                string msgWarningRequire_tieu_chi3_cn_dong_2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28"));
                string msgWarningRequire_doanh_thu = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34"));

                string msgWarningRequired = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29"));
                string msgWarningRequire_chi_tieu30 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30"));
                string msgWarningRequire_chi_tieu31 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_31"));
                string msgWarningRequire_chi_tieu41 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32"));
                string msgWarningRequire_chi_tieu45 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_33"));
                string msgWarningRequire_chi_tieu47 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35"));

                #region Validate Lan thay the
                // The count is required only for a replacement declaration.
                if (PeriodInfo.LoaiToKhai.Equals("T"))
                {
                    string lanThayThe = sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Text;
                    // Remove Validate
                    sView.RemoveValidate(CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]);

                    // An empty count is an error. CellChange_0 empties a count that converts to
                    // zero, so zero ends up here too.
                    if (lanThayThe.Equals(""))
                    {
                        sView.SetNodeBackGroundPink(CellId_ctLanThayThe[1], CellId_ctLanThayThe[0], msgWarningRequired);
                        flag = 2;
                    }
                }
                #endregion

                // Unboxing needs all four checkboxes to hold bools; otherwise the catch below
                // paints tab 0 pink.
                bool a7a = (bool)sView.Cells[CellId_ct7a[1], CellId_ct7a[0]].Value;
                bool a7b = (bool)sView.Cells[CellId_ct7b[1], CellId_ct7b[0]].Value;
                bool a7c = (bool)sView.Cells[CellId_ct7c[1], CellId_ct7c[0]].Value;
                bool a7d = (bool)sView.Cells[CellId_ct7d[1], CellId_ct7d[0]].Value;

                // Old marks are removed first, so a corrected cell loses its colour on this run.
                sView.RemoveValidate(CellId_ct7a[1], CellId_ct7a[0]);
                sView.RemoveValidate(CellId_ct7b[1], CellId_ct7b[0]);
                sView.RemoveValidate(CellId_ct7c[1], CellId_ct7c[0]);
                sView.RemoveValidate(CellId_ct7d[1], CellId_ct7d[0]);

                if (a7a || a7b || a7c || a7d)
                {
                    // 7a and 7b must be both ticked or both unticked. With 7a ticked and 7b not,
                    // both turn yellow, but flag is not raised, so this on its own leaves tab 0
                    // white.
                    if ((a7a && a7b) || (!a7a && !a7b))
                    {
                    }
                    else
                    {
                        sView.SetNodeBackGroundYellow(CellId_ct7a[1], CellId_ct7a[0], pathWarningRequire_tieu_chi1);
                        sView.SetNodeBackGroundYellow(CellId_ct7b[1], CellId_ct7b[0], pathWarningRequire_tieu_chi1);
                    }
                }
                else
                {
                    // No checkbox ticked at all is an error on all four.
                    sView.SetNodeBackGroundPink(CellId_ct7a[1], CellId_ct7a[0], pathWarningRequire_doanh_nghiep_nho);
                    sView.SetNodeBackGroundPink(CellId_ct7b[1], CellId_ct7b[0], pathWarningRequire_doanh_nghiep_nho);
                    sView.SetNodeBackGroundPink(CellId_ct7c[1], CellId_ct7c[0], pathWarningRequire_doanh_nghiep_nho);
                    sView.SetNodeBackGroundPink(CellId_ct7d[1], CellId_ct7d[0], pathWarningRequire_doanh_nghiep_nho);
                    flag = 2;
                }

                // Table 0 is checked row by row only while 7d is ticked.
                if (a7d)
                {
                    HTKKCMCTableInfo t7a = sInfo.Tables[0];
                    int t7aIdx = t7a.Location.DataLocationTemplateRowStart - 1;
                    for (int i = 0; i < t7a.RowsValues.Count; i++)
                    {
                        // All texts are read before any mark is cleared or set on the row.
                        string txt7a_cn_D = sView.Cells[t7aIdx + i, idxCol_D].Text;
                        string txt7a_cn_G = sView.Cells[t7aIdx + i, idxCol_G].Text;
                        string txt7a_cn_L = sView.Cells[t7aIdx + i, idxCol_L].Text;
                        string txt7a_cn_P = sView.Cells[t7aIdx + i, idxCol_P].Text;
                        string txt7a_cn_AE = sView.Cells[t7aIdx + i, idxCol_AE].Text;
                        string txt7a_cn_AL = sView.Cells[t7aIdx + i, idxCol_AL].Text;
                        string txt7a_cn_AN = sView.Cells[t7aIdx + i, idxCol_AN].Text;
                        string txt7a_cn_AO = sView.Cells[t7aIdx + i, idxCol_AO].Text;
                        string txt7a_cn_AI = sView.Cells[t7aIdx + i, idxCol_AI].Text;
                        string txt7a_cn_AK = sView.Cells[t7aIdx + i, idxCol_AK].Text;

                        // Each checked column's old mark is cleared before its rule runs.
                        sView.RemoveValidate(t7aIdx + i, idxCol_D);
                        sView.RemoveValidate(t7aIdx + i, idxCol_G);
                        sView.RemoveValidate(t7aIdx + i, idxCol_L);
                        sView.RemoveValidate(t7aIdx + i, idxCol_P);
                        sView.RemoveValidate(t7aIdx + i, idxCol_AE);
                        sView.RemoveValidate(t7aIdx + i, idxCol_AL);
                        sView.RemoveValidate(t7aIdx + i, idxCol_AN);
                        sView.RemoveValidate(t7aIdx + i, idxCol_AO);
                        sView.RemoveValidate(t7aIdx + i, idxCol_AI);
                        sView.RemoveValidate(t7aIdx + i, idxCol_AK);

                        // Empty D, G, L, P, AE, AL, AN and AO are errors, each marked on its own
                        // cell.
                        if (txt7a_cn_D.Equals(""))
                        {
                            sView.SetNodeBackGroundPink(t7aIdx + i, idxCol_D, msgWarningRequired);
                            flag = 2;
                        }
                        if (txt7a_cn_G.Equals(""))
                        {
                            sView.SetNodeBackGroundPink(t7aIdx + i, idxCol_G, msgWarningRequired);
                            flag = 2;
                        }
                        if (txt7a_cn_L.Equals(""))
                        {
                            sView.SetNodeBackGroundPink(t7aIdx + i, idxCol_L, msgWarningRequired);
                            flag = 2;
                        }
                        if (txt7a_cn_P.Equals(""))
                        {
                            sView.SetNodeBackGroundPink(t7aIdx + i, idxCol_P, msgWarningRequired);
                            flag = 2;
                        }
                        if (txt7a_cn_AE.Equals(""))
                        {
                            sView.SetNodeBackGroundPink(t7aIdx + i, idxCol_AE, msgWarningRequired);
                            flag = 2;
                        }
                        if (txt7a_cn_AL.Equals(""))
                        {
                            sView.SetNodeBackGroundPink(t7aIdx + i, idxCol_AL, msgWarningRequired);
                            flag = 2;
                        }
                        else
                        {
                            // AL must be numeric and nonzero. "12a" fails the first test, and "0"
                            // passes it but fails the second, with a different message.
                            if (!HTKKFormater.IsNumber(txt7a_cn_AL))
                            {
                                sView.SetNodeBackGroundPink(t7aIdx + i, idxCol_AL, msgWarningRequire_chi_tieu30);
                                flag = 2;
                            }
                            else if (txt7a_cn_AL.ConvertToDouble() == 0)
                            {
                                sView.SetNodeBackGroundPink(t7aIdx + i, idxCol_AL, msgWarningRequire_chi_tieu31);
                                flag = 2;
                            }
                        }
                        if (txt7a_cn_AN.Equals(""))
                        {
                            sView.SetNodeBackGroundPink(t7aIdx + i, idxCol_AN, msgWarningRequired);
                            flag = 2;
                        }
                        // Empty AI and AK give yellow warnings that raise flag to 1 but never
                        // lower an error already recorded.
                        if (txt7a_cn_AI.Equals(""))
                        {
                            sView.SetNodeBackGroundYellow(t7aIdx + i, idxCol_AI, msgWarningRequire_chi_tieu47);
                            if (flag < 2) flag = 1;
                        }
                        if (txt7a_cn_AK.Equals(""))
                        {
                            sView.SetNodeBackGroundYellow(t7aIdx + i, idxCol_AK, msgWarningRequire_chi_tieu47);
                            if (flag < 2) flag = 1;
                        }
                        if (txt7a_cn_AO.Equals(""))
                        {
                            sView.SetNodeBackGroundPink(t7aIdx + i, idxCol_AO, msgWarningRequired);
                            flag = 2;
                        }
                        else
                        {
                            DateTime dDate;
                            // The date must parse as dd/MM/yyyy, fall no earlier than 01/01/1900
                            // and no later than today. "31/12/1899" parses but is too early, so it
                            // gets the chi_tieu41 message like unparsable text; a date after today
                            // gets chi_tieu45.
                            if (HTKKFormater.IsDateTime(txt7a_cn_AO, "dd/MM/yyyy", out dDate)
                                && dDate >= DateTime.ParseExact("01/01/1900", "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture))
                            {
                                // f is today's date at midnight. A date parsed from dd/MM/yyyy has
                                // no time part, so today itself passes.
                                var f = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                                if (dDate > f)
                                {
                                    sView.SetNodeBackGroundPink(t7aIdx + i, idxCol_AO, msgWarningRequire_chi_tieu45);
                                    flag = 2;
                                }
                            }
                            else
                            {
                                sView.SetNodeBackGroundPink(t7aIdx + i, idxCol_AO, msgWarningRequire_chi_tieu41);
                                flag = 2;
                            }
                        }

                    }
                }
                else
                {
                    // With 7d unticked, only the first data row's marks are cleared: the one row
                    // ButtonClick_0 keeps when 7d is unticked.
                    HTKKCMCTableInfo t7a = sInfo.Tables[0];
                    int t7aIdx = t7a.Location.DataLocationTemplateRowStart - 1;

                    sView.RemoveValidate(t7aIdx, idxCol_D);
                    sView.RemoveValidate(t7aIdx, idxCol_G);
                    sView.RemoveValidate(t7aIdx, idxCol_L);
                    sView.RemoveValidate(t7aIdx, idxCol_P);
                    sView.RemoveValidate(t7aIdx, idxCol_AE);
                    sView.RemoveValidate(t7aIdx, idxCol_AL);
                    sView.RemoveValidate(t7aIdx, idxCol_AN);
                    sView.RemoveValidate(t7aIdx, idxCol_AO);
                    sView.RemoveValidate(t7aIdx, idxCol_AI);
                    sView.RemoveValidate(t7aIdx, idxCol_AK);
                }

                #region Doanh nghiep nho va sieu nho

                // Looked up again here because earlier removals may have moved these cells.
                HTKKCMCCellInfo ctDoanhNghiepNho = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhNghiepNho);
                HTKKCMCCellInfo ctDoanhSieuNghiepNho = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhSieuNghiepNho);

                bool ctDns = (bool)winFpSpread.Sheets[0].Cells[ctDoanhNghiepNho.CellTemplate.RowIndex - 1,
                                                               ctDoanhNghiepNho.CellTemplate.ColIndex - 1].Value;
                bool ctDsns = (bool)winFpSpread.Sheets[0].Cells[ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1,
                                                                ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1].Value;

                // Marks on both checkboxes are cleared here; the revenue check further down may
                // set them again.
                sView.RemoveValidate(ctDoanhNghiepNho.CellTemplate.RowIndex - 1, ctDoanhNghiepNho.CellTemplate.ColIndex - 1);
                sView.RemoveValidate(ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1);

                // Ticking both is an error on both cells.
                if (ctDns && ctDsns)
                {
                    sView.SetNodeBackGroundPink(ctDoanhNghiepNho.CellTemplate.RowIndex - 1, ctDoanhNghiepNho.CellTemplate.ColIndex - 1, msgWarningRequire_doanh_nghiep_nho);
                    sView.SetNodeBackGroundPink(ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1, msgWarningRequire_doanh_nghiep_nho);
                    flag = 2;
                }

                // The loop starts at 1, skipping table 0. Each later table is handled by its
                // TableName, and a table with any other name only has its marks cleared.
                for (int i = 1; i < sInfo.Tables.Count; i++)
                {
                    HTKKCMCTableInfo tInfo = sInfo.Tables[i];
                    int tIdx = tInfo.Location.DataLocationTemplateRowStart - 1;

                    for (int j = 0; j < tInfo.RowsValues.Count; j++)
                    {
                        string txt_C = sView.Cells[tIdx + j, idxCol_C].Text;
                        string txt_AP = sView.Cells[tIdx + j, idxCol_AP].Text;
                        double txt_N = Convert.ToDouble(sView.Cells[tIdx + j, idxCol_N].Value);
                        double txt_T = Convert.ToDouble(sView.Cells[tIdx + j, idxCol_T].Value);
                        double txt_AH = Convert.ToDouble(sView.Cells[tIdx + j, idxCol_AH].Value);
                        // Set when either T or AH is within its limit, and it suppresses both the
                        // T and the AH errors. They are raised only when both exceed their limits.
                        bool isStopReturnMessage = false;

                        sView.RemoveValidate(tIdx + j, idxCol_C);
                        sView.RemoveValidate(tIdx + j, idxCol_N);
                        sView.RemoveValidate(tIdx + j, idxCol_T);
                        sView.RemoveValidate(tIdx + j, idxCol_AH);

                        if (tInfo.TableName.Equals("Doanh_nghiep_nho"))
                        {
                            // Required checks run only while the matching checkbox is ticked; the
                            // limits below apply in either state.
                            if (ctDns)
                            {
                                if (txt_C.Equals(""))
                                {
                                    sView.SetNodeBackGroundPink(tIdx + j, idxCol_C, msgWarningRequired);
                                    flag = 2;
                                }
                                if (txt_N == 0)
                                {
                                    sView.SetNodeBackGroundPink(tIdx + j, idxCol_N, msgWarningRequired);
                                    flag = 2;
                                }
                                if (txt_AH == 0)
                                {
                                    sView.SetNodeBackGroundPink(tIdx + j, idxCol_AH, msgWarningRequired);
                                    flag = 2;
                                }
                            }

                            // Limits for NN or CN: N above 100 is an error, and T and AH are
                            // flagged together only when T exceeds 50,000,000,000 and AH exceeds
                            // 20,000,000,000.
                            if (txt_AP.Equals(maLinhVuNN) || txt_AP.Equals(maLinhVuCN))
                            {
                                if (txt_N > 100)
                                {
                                    sView.SetNodeBackGroundPink(tIdx + j, idxCol_N, msgWarningRequire_tieu_chi1);
                                    flag = 2;
                                }

                                // Example: T of 60,000,000,000 with AH of 25,000,000,000 marks
                                // both cells pink. The same T with AH of 10,000,000,000 sets
                                // isStopReturnMessage, and neither cell is marked.
                                if (txt_T <= 50000000000)
                                {
                                    isStopReturnMessage = true;
                                }
                                if (txt_AH <= 20000000000)
                                {
                                    isStopReturnMessage = true;
                                }

                                if (!isStopReturnMessage)
                                {
                                    if (txt_T > 50000000000)
                                    {
                                        sView.SetNodeBackGroundPink(tIdx + j, idxCol_T, msgWarningRequire_tieu_chi3_cb_dong_2);
                                        flag = 2;
                                    }
                                    if (txt_AH > 20000000000)
                                    {
                                        sView.SetNodeBackGroundPink(tIdx + j, idxCol_AH, msgWarningRequire_tieu_chi3_cb_dong_4);
                                        flag = 2;
                                    }
                                }

                            }
                            else
                            {
                                // Other AP text: N above 50 is an error, and T above
                                // 100,000,000,000 together with AH above 50,000,000,000 marks
                                // both.
                                if (txt_N > 50)
                                {
                                    sView.SetNodeBackGroundPink(tIdx + j, idxCol_N, msgWarningRequire_tieu_chi3_cb_dong_1);
                                    flag = 2;
                                }
                                if (txt_T <= 100000000000)
                                {
                                    isStopReturnMessage = true;
                                }
                                if (txt_AH <= 50000000000)
                                {
                                    isStopReturnMessage = true;
                                }

                                if (!isStopReturnMessage)
                                {
                                    if (txt_T > 100000000000)
                                    {
                                        sView.SetNodeBackGroundPink(tIdx + j, idxCol_T, msgWarningRequire_tieu_chi3_cb_dong_3);
                                        flag = 2;
                                    }
                                    if (txt_AH > 50000000000)
                                    {
                                        sView.SetNodeBackGroundPink(tIdx + j, idxCol_AH, msgWarningRequire_tieu_chi3_cb_dong_5);
                                        flag = 2;
                                    }
                                }
                            }
                        }
                        else if (tInfo.TableName.Equals("Doanh_nghiep_sieu_nho"))
                        {
                            // Same required checks as for table 1, here governed by ctDsns.
                            if (ctDsns)
                            {
                                if (txt_C.Equals(""))
                                {
                                    sView.SetNodeBackGroundPink(tIdx + j, idxCol_C, msgWarningRequired);
                                    flag = 2;
                                }
                                if (txt_N == 0)
                                {
                                    sView.SetNodeBackGroundPink(tIdx + j, idxCol_N, msgWarningRequired);
                                    flag = 2;
                                }
                                if (txt_AH == 0)
                                {
                                    sView.SetNodeBackGroundPink(tIdx + j, idxCol_AH, msgWarningRequired);
                                    flag = 2;
                                }
                            }

                            // The limit of 10 on N applies to every row of this table, whatever AP
                            // holds.
                            if (txt_N > 10)
                            {
                                sView.SetNodeBackGroundPink(tIdx + j, idxCol_N, msgWarningRequire_tieu_chi3_cb_dong_6);
                                flag = 2;
                            }



                            // With AP equal to NN or CN, both T and AH must exceed 3,000,000,000
                            // before either is marked.
                            if (txt_AP.Equals(maLinhVuNN) || txt_AP.Equals(maLinhVuCN))
                            {
                                if (txt_T <= 3000000000)
                                {
                                    isStopReturnMessage = true;
                                }
                                if (txt_AH <= 3000000000)
                                {
                                    isStopReturnMessage = true;
                                }

                                if (!isStopReturnMessage)
                                {
                                    if (txt_T > 3000000000)
                                    {
                                        sView.SetNodeBackGroundPink(tIdx + j, idxCol_T, msgWarningRequire_tieu_chi3_cb_dong_7);
                                        flag = 2;
                                    }
                                    if (txt_AH > 3000000000)
                                    {
                                        sView.SetNodeBackGroundPink(tIdx + j, idxCol_AH, msgWarningRequire_tieu_chi3_cn_dong_1);
                                        flag = 2;
                                    }
                                }
                            }
                            else
                            {
                                // Otherwise T must exceed 10,000,000,000 and AH must exceed
                                // 3,000,000,000, both at once. AH carries the same message in both
                                // branches.
                                if (txt_T <= 10000000000)
                                {
                                    isStopReturnMessage = true;
                                }
                                if (txt_AH <= 3000000000)
                                {
                                    isStopReturnMessage = true;
                                }

                                if (!isStopReturnMessage)
                                {
                                    if (txt_T > 10000000000)
                                    {
                                        sView.SetNodeBackGroundPink(tIdx + j, idxCol_T, msgWarningRequire_tieu_chi3_cb_dong_8);
                                        flag = 2;
                                    }

                                    if (txt_AH > 3000000000)
                                    {
                                        sView.SetNodeBackGroundPink(tIdx + j, idxCol_AH, msgWarningRequire_tieu_chi3_cn_dong_1);
                                        flag = 2;
                                    }
                                }

                            }

                        }
                    }
                }

                // The revenue check combines two facts: whether any summary row's D cell holds
                // true, and whether either checkbox is ticked.
                bool isError_TotalDoanhThu = false;
                bool flag_DoanhThu = false;
                if (ctDns || ctDsns)
                {
                    flag_DoanhThu = true;
                }
                // If no static cell has this path, the next line throws and validation ends
                // through the catch.
                HTKKCMCCellInfo ctDTDN = sInfo.StaticCells.Find(cell => cell.Path == pathCTII_a);
                // Offset of the anchor from template row 82. While CellTemplate.RowIndex is still
                // 82 the offset is 0, and the listed row "82" maps to zero-based row 81. If rows
                // above were removed and RowIndex became 79, the offset is -3 and "82" maps to row
                // 78.
                int idxRow_CTII_a = ctDTDN.CellTemplate.RowIndex - 82;
                // One-based template rows of the summary cells, all read in column D and shifted
                // by the offset above.
                string txtRangeRowSummarys = "82~84~86~88~90~92~94~96~98~100~102~104~106~108~110~112~114~116~118~120~122~124~126~128~130~132~134~136~140~142~144~146~148~150~152~154~156~158~160~162~164~166~168";
                string[] txtRangeRowSummary = txtRangeRowSummarys.Split('~');
                for (int j = 0; j < txtRangeRowSummary.Length; j++)
                {
                    // The D cell is unboxed as bool, and the first true ends the search. A cell
                    // without a bool throws and ends validation through the catch.
                    bool txtIsLocked = (bool)sView.Cells[txtRangeRowSummary[j].ConvertToInt(0) - 1 + idxRow_CTII_a, idxCol_D].Value;
                    if (txtIsLocked)
                    {
                        isError_TotalDoanhThu = true;
                        break;
                    }
                }

                // Both facts true: an error on both checkboxes and on every summary D cell, with
                // the doanh_thu message.
                if (isError_TotalDoanhThu && flag_DoanhThu)
                {
                    sView.SetNodeBackGroundPink(ctDoanhNghiepNho.CellTemplate.RowIndex - 1, ctDoanhNghiepNho.CellTemplate.ColIndex - 1, msgWarningRequire_doanh_thu);
                    sView.SetNodeBackGroundPink(ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1, msgWarningRequire_doanh_thu);

                    for (int j = 0; j < txtRangeRowSummary.Length; j++)
                    {
                        sView.SetNodeBackGroundPink(txtRangeRowSummary[j].ConvertToInt(0) - 1 + idxRow_CTII_a, idxCol_D, msgWarningRequire_doanh_thu);
                    }
                    flag = 2;

                }
                else if (isError_TotalDoanhThu || flag_DoanhThu)
                {
                    // Exactly one fact true: only the summary D cells' marks are cleared. The
                    // checkbox marks were already cleared earlier and stay clear unless an earlier
                    // rule set them.
                    for (int j = 0; j < txtRangeRowSummary.Length; j++)
                    {
                        sView.RemoveValidate(txtRangeRowSummary[j].ConvertToInt(0) - 1 + idxRow_CTII_a, idxCol_D);
                    }
                }
                else
                {
                    // Both facts false: an error on both checkboxes and on every summary D cell,
                    // with a different message.
                    sView.SetNodeBackGroundPink(ctDoanhNghiepNho.CellTemplate.RowIndex - 1, ctDoanhNghiepNho.CellTemplate.ColIndex - 1, msgWarningRequire_tieu_chi3_cn_dong_2);
                    sView.SetNodeBackGroundPink(ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1, msgWarningRequire_tieu_chi3_cn_dong_2);

                    for (int j = 0; j < txtRangeRowSummary.Length; j++)
                    {
                        sView.SetNodeBackGroundPink(txtRangeRowSummary[j].ConvertToInt(0) - 1 + idxRow_CTII_a, idxCol_D, msgWarningRequire_tieu_chi3_cn_dong_2);
                    }
                    flag = 2;
                }


                #endregion


                // Tab 0's colour follows the highest severity reached, and isValidDuLieuTK reads
                // it back.
                if (flag == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (flag == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                // Any exception counts as an error, so isValidDuLieuTK returns false.
                winFpSpread.TabStrip[0].BackColor = Color.Pink;
            }
        }

        #region Remove Row
        /// <summary>
        /// Removes rowCount sheet rows starting at zero-based frRow and shifts the recorded
        /// positions that lie below them. It does not touch any table's RowsValues, so callers
        /// remove the model row themselves before calling it.
        /// </summary>
        public static void RemoveDataRows(SheetView sView, int frRow, int rowCount, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                // A count of zero or less changes nothing.
                if (rowCount <= 0) return;
                sView.Rows.Remove(frRow, rowCount);
                // Giam dong cua table phia sau
                foreach (HTKKCMCTableInfo tbInfo in sInfo.Tables)
                {
                    // DataLocationTemplateRowStart is one-based, so frRow + 1 is the first removed
                    // row in that numbering, and only tables starting strictly below it move. With
                    // frRow 60, a table starting at 70 moves to 69 for one removed row, while the
                    // table being trimmed, starting at 60, stays put.
                    if (tbInfo.Location.DataLocationTemplateRowStart > frRow + 1)
                    {
                        // Shifts the table up by the number of removed rows.
                        tbInfo.Increment(rowCount * (-1));
                    }
                }
                // Giam dong cua chi tieu phia sau
                sInfo.IncrementStaticCell(frRow, rowCount * (-1));
            }
            catch (Exception)
            {

            }
        }
        #endregion
        public void FinishImportXML(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                throw exception;
            }
        }

        /// <summary>
        /// idxSheet, idxRow and idxCol are zero-based here. For column AL of table 0 and for the
        /// replacement count cell, the key event goes to GeneralFunctions.CompareKeycode with 1.
        /// Exceptions are logged and then thrown again to the caller.
        /// </summary>
        public void KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
        {
            try
            {
                if (idxSheet == 0)
                {
                    SheetView sView = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo t7a = sInfo.Tables[0];
                    int t7aIdx = t7a.Location.DataLocationTemplateRowStart - 1;
                    // Last data row, inclusive: a stored start of 60 with three rows gives
                    // zero-based rows 59 to 61.
                    int t7aIdxLast = t7aIdx + t7a.RowsValues.Count - 1;
                    if (idxRow >= t7aIdx && idxRow <= t7aIdxLast)
                    {
                        #region Chi tieu 47: A7A - Ma nganh nghe san xuat kinh doanh chinh nam tham chieu
                        // Zero-based, so idxCol_AL is compared without the + 1 that CellChange_0
                        // uses.
                        if (idxCol == idxCol_AL)
                        {
                            GeneralFunctions.CompareKeycode(e, 1);
                        }
                        #endregion
                    }
                    // The CellId array is zero-based, matching idxRow and idxCol directly.
                    if (idxRow == CellId_ctLanThayThe[1] && idxCol == CellId_ctLanThayThe[0])
                    {
                        GeneralFunctions.CompareKeycode(e, 1);
                    }

                }


            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                throw exception;
            }
        }

    }
}
