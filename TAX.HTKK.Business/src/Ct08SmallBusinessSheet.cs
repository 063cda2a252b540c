/*
 * Runs one worksheet of a tax form shown in a FarPoint Spread grid. When the sheet is bound it
 * sets cell locks and first-or-replacement marks, it reacts to checkbox clicks, cell edits and key
 * presses, and it checks the entered data before the form is accepted. The handlers work on the
 * first sheet and read the same HTKKCMCToKhaiInfo model, whose tables and static cells map
 * template positions to grid rows. Template positions are one-based and grid indexes are
 * zero-based, so most lookups subtract 1. Rows removed from a table go through RemoveDataRows,
 * which moves later model positions up so the model and the grid stay aligned. Validate_0 marks
 * cells pink or yellow and colours the sheet's tab, and isValidDuLieuTK turns that tab colour into
 * a pass or fail result.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;
using System.Globalization;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Every handler reads table and static-cell positions from the model passed in on each call,
    /// not from fields, so positions stay current after rows are removed by an earlier call.
    /// </summary>
    public class Ct08SmallBusinessSheet
    {
        bool iflag = new bool();
        public bool IFlag()
        {
            return iflag;
        }

        #region "CellId"
        /// <summary>
        /// Letter-number cell IDs, column letters then row number. G_2 takes the first-filing mark,
        /// K_2 takes the replacement mark, and T_2 holds the replacement count that CellChange_0
        /// normalises and Validate_0 requires on "T" filings.
        /// </summary>
        private string cellId_ctLanDau = "G_2";
        private string cellId_ctThayThe = "K_2";
        private string cellId_ctLanThayThe = "T_2";

        /// <summary>
        /// The four checkboxes of item 7 in column D. Their Value is cast to bool wherever it is
        /// read, so each of these cells must hold a bool. Validate_0 needs at least one of them
        /// ticked, and 7d alone decides whether the detail table (Tables[0]) can be edited.
        /// </summary>
        private string cellId_ct7a = "D_47";
        private string cellId_ct7b = "D_49";
        private string cellId_ct7c = "D_51";
        private string cellId_ct7d = "D_53";

        /// <summary>
        /// StaticCells entries are looked up by these exact Path strings. ct_a is the
        /// small-enterprise checkbox and ct_b the micro-enterprise checkbox, both tied to a table
        /// of their own. CT_II/ct_1 is the anchor whose template row gives the offset for the
        /// checkbox list checked in Validate_0.
        /// </summary>
        private string pathCtDoanhNghiepNho = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CT08/CT_I/ct_a";
        private string pathCtDoanhSieuNghiepNho = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CT08/CT_I/ct_b";
        private string pathCTII_a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CT08/CT_II/ct_1";
        #endregion

        #region "lĩnh vực"
        /// <summary>
        /// Field codes compared with the text of column AP in the enterprise tables. A row whose AP
        /// equals maLinhVuNN or maLinhVuCN gets the lower limits in Validate_0, and any other AP
        /// text, empty included, gets the higher ones.
        /// </summary>
        private string maLinhVuNN = "II.1";
        private string maLinhVuCN = "I.a1";
        private string maLinhVuTM = "I.a2";
        #endregion
        /// <summary>
        /// Each read parses the ID string again through GeneralFunctions.ArrayCellId, so the result
        /// always matches the current field value. The arrays are used directly as zero-based grid
        /// indexes with sView.Cells.
        /// </summary>
        private int[] CellId_ctLanDau
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ctLanDau); }
        }

        private int[] CellId_ctThayThe
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ctThayThe); }
        }

        private int[] CellId_ctLanThayThe
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ctLanThayThe); }
        }

        private int[] CellId_ct7a
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct7a); }
        }

        private int[] CellId_ct7b
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct7b); }
        }

        private int[] CellId_ct7c
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct7c); }
        }

        private int[] CellId_ct7d
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct7d); }
        }

        #region " Cot dong "

        /// <summary>
        /// ColumnLettersToIndex is treated as one-based, and the -1 gives the zero-based column
        /// that sView.Cells takes. CellChange_0 works with one-based indexes and so compares
        /// against idxCol_X + 1, while ButtonClick_0 and KeyPress compare against idxCol_X itself.
        /// </summary>
        private int idxCol_C
        {
            get { return HTKKFile.ColumnLettersToIndex("C") - 1; }
        }

        private int idxCol_D
        {
            get { return HTKKFile.ColumnLettersToIndex("D") - 1; }
        }

        private int idxCol_G
        {
            get { return HTKKFile.ColumnLettersToIndex("G") - 1; }
        }

        private int idxCol_L
        {
            get { return HTKKFile.ColumnLettersToIndex("L") - 1; }
        }

        private int idxCol_P
        {
            get { return HTKKFile.ColumnLettersToIndex("P") - 1; }
        }

        private int idxCol_W
        {
            get { return HTKKFile.ColumnLettersToIndex("W") - 1; }
        }

        private int idxCol_AE
        {
            get { return HTKKFile.ColumnLettersToIndex("AE") - 1; }
        }

        private int idxCol_AL
        {
            get { return HTKKFile.ColumnLettersToIndex("AL") - 1; }
        }

        private int idxCol_AN
        {
            get { return HTKKFile.ColumnLettersToIndex("AN") - 1; }
        }

        private int idxCol_AO
        {
            get { return HTKKFile.ColumnLettersToIndex("AO") - 1; }
        }

        private int idxCol_AP
        {
            get { return HTKKFile.ColumnLettersToIndex("AP") - 1; }
        }

        private int idxCol_AQ
        {
            get { return HTKKFile.ColumnLettersToIndex("AQ") - 1; }
        }

        private int idxCol_AR
        {
            get { return HTKKFile.ColumnLettersToIndex("AR") - 1; }
        }

        private int idxCol_N
        {
            get { return HTKKFile.ColumnLettersToIndex("N") - 1; }
        }

        private int idxCol_T
        {
            get { return HTKKFile.ColumnLettersToIndex("T") - 1; }
        }

        private int idxCol_AS
        {
            get { return HTKKFile.ColumnLettersToIndex("AS") - 1; }
        }

        private int idxCol_AH
        {
            get { return HTKKFile.ColumnLettersToIndex("AH") - 1; }
        }

        private int idxCol_AT
        {
            get { return HTKKFile.ColumnLettersToIndex("AT") - 1; }
        }

        #endregion

        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets marks and locks on the sheet view passed in, from its current checkbox values.
        /// Apart from G_2 and K_2 it writes no cell values. It works in three steps: filing type,
        /// then the detail table under 7d, then each enterprise table under its own checkbox. An
        /// exception in any step is logged and the steps after it are skipped, so the sheet keeps
        /// whatever locks were already set.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // The model of the first sheet. Its Tables list gives each table's template start
                // row and row count, and StaticCells gives the template positions of single cells
                // such as the enterprise checkboxes.
                var sInfo = ToKhaiInfo.SheetInfos[0];
                // Loai "C" is treated as a first filing: G_2 is marked and the replacement-count
                // cell is locked. Any other value marks K_2 and unlocks that cell.
                if (PeriodInfo.LoaiToKhai.Equals("C"))
                {
                    sView.Cells[CellId_ctLanDau[1], CellId_ctLanDau[0]].Text = "X";
                    sView.Cells[CellId_ctThayThe[1], CellId_ctThayThe[0]].Text = "";
                    sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Locked = true;
                }
                else
                {
                    sView.Cells[CellId_ctLanDau[1], CellId_ctLanDau[0]].Text = "";
                    sView.Cells[CellId_ctThayThe[1], CellId_ctThayThe[0]].Text = "X";
                    sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Locked = false;
                }

                #region bang chi tieu ctu
                // The detail table can only be edited when box 7d is ticked. The cast assumes the
                // checkbox Value is never null.
                bool isEdit = (bool)sView.Cells[CellId_ct7d[1], CellId_ct7d[0]].Value;
                // Tables[0] is the detail table gated by 7d. Its rows are the ones ButtonClick_0
                // trims back to one when 7d is unticked.
                var sTable = sInfo.Tables[0];
                // DataLocationTemplateRowStart is 1-based. The -1 turns it into the 0-based row
                // index that sView.Cells expects. The same conversion is used everywhere in this
                // class.
                int rowStart = sTable.Location.DataLocationTemplateRowStart - 1;
                // The loop runs over the model's row count, which must match the grid rows the
                // table covers. The handlers keep the two in step by removing a RowsValues entry
                // together with each grid row. For example, a template start of 56 with 3 rows
                // gives rowStart 55 and locks grid rows 55, 56 and 57.
                for (int i = 0; i < sTable.RowsValues.Count; i++)
                {
                    // Columns W and AP to AT are not in this list, so their lock state is whatever
                    // the template gives them.
                    sView.Cells[rowStart + i, idxCol_D].Locked = !isEdit;
                    sView.Cells[rowStart + i, idxCol_G].Locked = !isEdit;
                    sView.Cells[rowStart + i, idxCol_L].Locked = !isEdit;
                    sView.Cells[rowStart + i, idxCol_P].Locked = !isEdit;
                    sView.Cells[rowStart + i, idxCol_AE].Locked = !isEdit;
                    sView.Cells[rowStart + i, idxCol_AL].Locked = !isEdit;
                    sView.Cells[rowStart + i, idxCol_AN].Locked = !isEdit;
                    sView.Cells[rowStart + i, idxCol_AO].Locked = !isEdit;

                    // Column AT holds the locality code. The nested block below overrides the
                    // general lock set above, so L and P end up with the locks the code calls for
                    // rather than the ones from isEdit.
                    var maNganhNghe = sView.Cells[rowStart + i, idxCol_AT].Text;
                    // L and P are unlocked before the code check, so a code shorter than 5
                    // characters leaves both editable even when box 7d is not ticked.
                    sView.Cells[rowStart + i, idxCol_L].Locked = false;
                    sView.Cells[rowStart + i, idxCol_P].Locked = false;
                    // If characters 3 and 4 of the code are "00", only the province (L) is locked.
                    // Otherwise the district (P) is locked as well. Both values come from the code
                    // in CellChange_0.
                    if (maNganhNghe.Length >= 5)
                    {
                        // Worked example: with AT = "10100", characters 3 and 4 are "00", so only
                        // L is locked. With AT = "10105" they are "05", so both L and P are
                        // locked, matching the province-only and district lookups in CellChange_0.
                        if (maNganhNghe.Substring(3, 2).Equals("00"))
                        {
                            sView.Cells[rowStart + i, idxCol_L].Locked = true;
                        }
                        else
                        {
                            sView.Cells[rowStart + i, idxCol_L].Locked = true;
                            sView.Cells[rowStart + i, idxCol_P].Locked = true;
                        }
                    }

                }
                #endregion

                #region "bind CTieu II"
                // Find returns null when a path is missing from StaticCells, and the lines after
                // it would then throw into the catch. Both checkbox cells must exist in the sheet
                // template.
                var cell_doanhNghiepNho = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhNghiepNho);
                // The small and micro checkboxes are found by path, because their grid rows move
                // when rows are removed from tables above them.
                var cell_doanhSieuNghiepNho = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhSieuNghiepNho);
                // Template indexes are one-based, so -1 gives the grid cell. The Value cast needs
                // a bool in the checkbox. A null there throws, the catch logs it, and the table
                // locks below are not applied.
                bool doanhNghiepNho = (bool)sView.Cells[cell_doanhNghiepNho.CellTemplate.RowIndex - 1,
                    cell_doanhNghiepNho.CellTemplate.ColIndex - 1].Value;
                bool doanhSieuNghiepNho = (bool)sView.Cells[cell_doanhSieuNghiepNho.CellTemplate.RowIndex - 1,
                    cell_doanhSieuNghiepNho.CellTemplate.ColIndex - 1].Value;

                // CTu va CSlieu
                var table = sInfo.Tables[1];
                // rowStart is reused for the enterprise tables, each read again from its own
                // Location, because earlier removals may have moved them.
                rowStart = table.Location.DataLocationTemplateRowStart - 1;
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    // The small-enterprise table (Tables[1]) can only be edited while its checkbox
                    // is ticked.
                    sView.Cells[rowStart + i, idxCol_C].Locked = !doanhNghiepNho;
                    sView.Cells[rowStart + i, idxCol_N].Locked = !doanhNghiepNho;
                    sView.Cells[rowStart + i, idxCol_T].Locked = !doanhNghiepNho;
                    sView.Cells[rowStart + i, idxCol_AH].Locked = !doanhNghiepNho;
                }

                // Tables[2] is the micro-enterprise table. It uses the same four columns C, N, T
                // and AH as Tables[1].
                table = sInfo.Tables[2];
                rowStart = table.Location.DataLocationTemplateRowStart - 1;
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    // The micro-enterprise table (Tables[2]) is tied to the micro checkbox in the
                    // same way.
                    sView.Cells[rowStart + i, idxCol_C].Locked = !doanhSieuNghiepNho;
                    sView.Cells[rowStart + i, idxCol_N].Locked = !doanhSieuNghiepNho;
                    sView.Cells[rowStart + i, idxCol_T].Locked = !doanhSieuNghiepNho;
                    sView.Cells[rowStart + i, idxCol_AH].Locked = !doanhSieuNghiepNho;
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Handles a click on a checkbox cell of the first sheet, with idxRow and idxCol as
        /// zero-based grid indexes. There are three independent position checks: box 7d, the
        /// small-enterprise checkbox and the micro-enterprise checkbox. For the matching box, an
        /// unticked state trims its table to one cleared row, and the table's locks are then set
        /// from the box. Each handler reads the checkbox Value as the grid holds it when the
        /// handler runs.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Only sheet 0 is handled. Every other sheet is ignored.
                if (winFpSpread.ActiveSheetIndex != 0) return;
                var sInfo = ToKhaiInfo.SheetInfos[0];
                var sView = winFpSpread.Sheets[0];
                // This is read before the click position is checked, so every click on this sheet
                // needs 7d to hold a bool. A null value ends the handler in the catch, even for a
                // click elsewhere.
                bool isEdit = (bool)sView.Cells[CellId_ct7d[1], CellId_ct7d[0]].Value;

                #region bang chi tieu ctu
                // The click indexes are 0-based here, while CellChange_0 compares 1-based
                // indexes. The cell ID arrays hold column first [0] and then row [1].
                if (idxRow == CellId_ct7d[1] && idxCol == CellId_ct7d[0])
                {
                    // sTable is the same object as sInfo.Tables[0], so the lock loop below sees
                    // the row count that is left after the removals.
                    var sTable = sInfo.Tables[0];
                    int rowStart = sTable.Location.DataLocationTemplateRowStart - 1;
                    // rowCount is taken before the loop because each pass shrinks RowsValues.
                    // Worked example with 4 rows: rowCount is 4, so passes i = 1, 2 and 3 remove
                    // three rows and leave 1. Testing RowsValues.Count instead would stop after
                    // two passes (4 to 3 to 2) and leave 2 rows.
                    int rowCount = sTable.RowsValues.Count;
                    // When 7d is unticked, the table shrinks back to one empty row, so no old data
                    // is left behind in locked cells.
                    if (!isEdit)
                    {
                        // Row 0 is always kept and emptied below, never removed. Each pass removes
                        // whatever row is now at index 1, both from the data list and from the
                        // sheet, so the two stay the same length. RemoveDataRows shifts the later
                        // tables and static cells up by one row each time.
                        for (int i = 1; i < rowCount; i++)
                        {
                            // The index is always 1, because earlier removals move the next row
                            // down into that slot. Using i here would skip rows and run past the
                            // end of the list.
                            sInfo.Tables[0].RowsValues.RemoveAt(1);
                            // frRow is rowStart + 1, the table's second grid row, which holds
                            // whatever row has just moved up. Tables[0] itself keeps its start,
                            // because its one-based start (rowStart + 1) is not greater than frRow
                            // + 1 (rowStart + 2).
                            RemoveDataRows(sView, rowStart + 1, 1, sInfo);
                        }
                        // The kept row is cleared in every detail column, including W and AP to
                        // AT, which the lock loop below leaves alone. Clearing AT also drops the
                        // code that AutoBindData_0 and CellChange_0 read to lock L and P.
                        sView.Cells[rowStart, idxCol_D].Text = "";
                        sView.Cells[rowStart, idxCol_G].Text = "";
                        sView.Cells[rowStart, idxCol_L].Value = "";
                        sView.Cells[rowStart, idxCol_P].Value = "";
                        sView.Cells[rowStart, idxCol_W].Value = "";
                        sView.Cells[rowStart, idxCol_AE].Value = "";
                        sView.Cells[rowStart, idxCol_AL].Value = "";
                        sView.Cells[rowStart, idxCol_AN].Value = "";
                        sView.Cells[rowStart, idxCol_AO].Value = "";
                        sView.Cells[rowStart, idxCol_AP].Value = "";
                        sView.Cells[rowStart, idxCol_AQ].Value = "";
                        sView.Cells[rowStart, idxCol_AR].Value = "";
                        sView.Cells[rowStart, idxCol_AS].Value = "";
                        sView.Cells[rowStart, idxCol_AT].Value = "";

                    }
                    // After an untick this runs over one row. After a tick it unlocks every
                    // existing row, and none of them are removed.
                    for (int i = 0; i < sTable.RowsValues.Count; i++)
                    {
                        sView.Cells[rowStart + i, idxCol_D].Locked = !isEdit;
                        sView.Cells[rowStart + i, idxCol_G].Locked = !isEdit;
                        sView.Cells[rowStart + i, idxCol_L].Locked = !isEdit;
                        sView.Cells[rowStart + i, idxCol_P].Locked = !isEdit;
                        sView.Cells[rowStart + i, idxCol_AE].Locked = !isEdit;
                        sView.Cells[rowStart + i, idxCol_AL].Locked = !isEdit;
                        sView.Cells[rowStart + i, idxCol_AN].Locked = !isEdit;
                        sView.Cells[rowStart + i, idxCol_AO].Locked = !isEdit;
                    }
                }
                #endregion

                #region bind data CTieu II
                // These lookups and casts run for every click on the sheet, so both enterprise
                // checkboxes must exist and hold a bool even when the click was on 7d.
                var cell_doanhNghiepNho = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhNghiepNho);
                var cell_doanhSieuNghiepNho = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhSieuNghiepNho);
                bool doanhNghiepNho = (bool)winFpSpread.Sheets[0].Cells[cell_doanhNghiepNho.CellTemplate.RowIndex - 1,
                    cell_doanhNghiepNho.CellTemplate.ColIndex - 1].Value;
                bool doanhSieuNghiepNho = (bool)winFpSpread.Sheets[0].Cells[cell_doanhSieuNghiepNho.CellTemplate.RowIndex - 1,
                    cell_doanhSieuNghiepNho.CellTemplate.ColIndex - 1].Value;

                // The click indexes are zero-based, so they are compared with the one-based
                // template position minus 1.
                if (idxRow == cell_doanhNghiepNho.CellTemplate.RowIndex - 1 &&
                    idxCol == cell_doanhNghiepNho.CellTemplate.ColIndex - 1)
                {
                    // The two enterprise checkboxes exclude each other. Ticking one clears the
                    // other. Its table is then cleared on the CellChange that follows.
                    if (doanhNghiepNho)
                    {
                        // Setting the other box to false changes only its value. Its table keeps
                        // its rows and locks until a later handler runs for it.
                        winFpSpread.Sheets[0].Cells[cell_doanhSieuNghiepNho.CellTemplate.RowIndex - 1,
                            cell_doanhSieuNghiepNho.CellTemplate.ColIndex - 1].Value = false;
                    }

                    // Table positions are read after any removal made in the 7d block above, so a
                    // shift from that block is already reflected.
                    var table = sInfo.Tables[1];
                    int rowStart = table.Location.DataLocationTemplateRowStart - 1;
                    int rowCount = table.RowsValues.Count;
                    if (!doanhNghiepNho)
                    {
                        for (int i = 1; i < rowCount; i++)
                        {
                            sInfo.Tables[1].RowsValues.RemoveAt(1);
                            RemoveDataRows(sView, rowStart + 1, 1, sInfo);
                        }
                        sView.Cells[rowStart, idxCol_C].Text = "";
                        sView.Cells[rowStart, idxCol_N].Value = "0";
                        sView.Cells[rowStart, idxCol_T].Value = "0";
                        sView.Cells[rowStart, idxCol_AH].Value = "0";
                        sView.Cells[rowStart, idxCol_AP].Value = "";
                    }
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        sView.Cells[rowStart + i, idxCol_C].Locked = !doanhNghiepNho;
                        sView.Cells[rowStart + i, idxCol_N].Locked = !doanhNghiepNho;
                        sView.Cells[rowStart + i, idxCol_T].Locked = !doanhNghiepNho;
                        sView.Cells[rowStart + i, idxCol_AH].Locked = !doanhNghiepNho;
                    }
                }

                // The micro checkbox is handled the same way against Tables[2]. Its row positions
                // come from the model after any change made to Tables[1] above.
                if (idxRow == cell_doanhSieuNghiepNho.CellTemplate.RowIndex - 1 &&
                    idxCol == cell_doanhSieuNghiepNho.CellTemplate.ColIndex - 1)
                {
                    if (doanhSieuNghiepNho)
                    {
                        winFpSpread.Sheets[0].Cells[cell_doanhNghiepNho.CellTemplate.RowIndex - 1,
                            cell_doanhNghiepNho.CellTemplate.ColIndex - 1].Value = false;
                    }

                    // If the small-enterprise block above removed rows, Tables[2] has already been
                    // shifted up by RemoveDataRows, so this start row is current.
                    var table = sInfo.Tables[2];
                    int rowStart = table.Location.DataLocationTemplateRowStart - 1;
                    int rowCount = table.RowsValues.Count;
                    if (!doanhSieuNghiepNho)
                    {
                        for (int i = 1; i < rowCount; i++)
                        {
                            sInfo.Tables[2].RowsValues.RemoveAt(1);
                            RemoveDataRows(sView, rowStart + 1, 1, sInfo);
                        }
                        sView.Cells[rowStart, idxCol_C].Text = "";
                        sView.Cells[rowStart, idxCol_N].Value = "0";
                        sView.Cells[rowStart, idxCol_T].Value = "0";
                        sView.Cells[rowStart, idxCol_AH].Value = "0";
                        sView.Cells[rowStart, idxCol_AP].Value = "";
                    }
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        sView.Cells[rowStart + i, idxCol_C].Locked = !doanhSieuNghiepNho;
                        sView.Cells[rowStart + i, idxCol_N].Locked = !doanhSieuNghiepNho;
                        sView.Cells[rowStart + i, idxCol_T].Locked = !doanhSieuNghiepNho;
                        sView.Cells[rowStart + i, idxCol_AH].Locked = !doanhSieuNghiepNho;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Reacts to a finished cell edit on the first sheet, with iRow and iCol as one-based
        /// positions. Each block checks the position on its own. The checkbox block re-syncs both
        /// enterprise tables, the detail-table block reacts to edits in D, G, L and AL, and the
        /// last block normalises the replacement count. Any exception is logged and the edit is
        /// left half applied.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
         HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex != 0) return;
                var sInfo = ToKhaiInfo.SheetInfos[0];
                var sView = winFpSpread.Sheets[0];

                var cell_doanhNghiepNho = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhNghiepNho);
                var cell_doanhSieuNghiepNho = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhSieuNghiepNho);
                bool doanhNghiepNho = (bool)winFpSpread.Sheets[0].Cells[cell_doanhNghiepNho.CellTemplate.RowIndex - 1,
                    cell_doanhNghiepNho.CellTemplate.ColIndex - 1].Value;
                bool doanhSieuNghiepNho = (bool)winFpSpread.Sheets[0].Cells[cell_doanhSieuNghiepNho.CellTemplate.RowIndex - 1,
                    cell_doanhSieuNghiepNho.CellTemplate.ColIndex - 1].Value;

                // In this handler iRow and iCol are 1-based, so they are compared with the
                // template indexes directly and not with the -1 versions. Both tables are
                // re-synced when either checkbox changes, since ticking one clears the other in
                // code.
                if (iRow == cell_doanhNghiepNho.CellTemplate.RowIndex && iCol == cell_doanhNghiepNho.CellTemplate.ColIndex
                    || (iRow == cell_doanhSieuNghiepNho.CellTemplate.RowIndex && iCol == cell_doanhSieuNghiepNho.CellTemplate.ColIndex))
                {
                    // Both tables go through the same steps whatever box changed. A table whose
                    // box is ticked keeps all its rows and only has its locks refreshed, and one
                    // whose box is unticked is cut to a single row reset to "0" and empty text.
                    var table = sInfo.Tables[1];
                    int rowStart = table.Location.DataLocationTemplateRowStart - 1;
                    int rowCount = table.RowsValues.Count;
                    if (!doanhNghiepNho)
                    {
                        for (int i = 1; i < rowCount; i++)
                        {
                            sInfo.Tables[1].RowsValues.RemoveAt(1);
                            RemoveDataRows(sView, rowStart + 1, 1, sInfo);
                        }
                        sView.Cells[rowStart, idxCol_C].Text = "";
                        sView.Cells[rowStart, idxCol_N].Value = "0";
                        sView.Cells[rowStart, idxCol_T].Value = "0";
                        sView.Cells[rowStart, idxCol_AH].Value = "0";
                        sView.Cells[rowStart, idxCol_AP].Value = "";
                    }
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        sView.Cells[rowStart + i, idxCol_C].Locked = !doanhNghiepNho;
                        sView.Cells[rowStart + i, idxCol_N].Locked = !doanhNghiepNho;
                        sView.Cells[rowStart + i, idxCol_T].Locked = !doanhNghiepNho;
                        sView.Cells[rowStart + i, idxCol_AH].Locked = !doanhNghiepNho;
                    }
                    // Tables[2]'s position is read after any removal from Tables[1] just above,
                    // since RemoveDataRows has already moved it up.
                    table = sInfo.Tables[2];
                    rowStart = table.Location.DataLocationTemplateRowStart - 1;
                    rowCount = table.RowsValues.Count;
                    if (!doanhSieuNghiepNho)
                    {
                        for (int i = 1; i < rowCount; i++)
                        {
                            sInfo.Tables[2].RowsValues.RemoveAt(1);
                            RemoveDataRows(sView, rowStart + 1, 1, sInfo);
                        }
                        sView.Cells[rowStart, idxCol_C].Text = "";
                        sView.Cells[rowStart, idxCol_N].Value = "0";
                        sView.Cells[rowStart, idxCol_T].Value = "0";
                        sView.Cells[rowStart, idxCol_AH].Value = "0";
                        sView.Cells[rowStart, idxCol_AP].Value = "";
                    }
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        sView.Cells[rowStart + i, idxCol_C].Locked = !doanhSieuNghiepNho;
                        sView.Cells[rowStart + i, idxCol_N].Locked = !doanhSieuNghiepNho;
                        sView.Cells[rowStart + i, idxCol_T].Locked = !doanhSieuNghiepNho;
                        sView.Cells[rowStart + i, idxCol_AH].Locked = !doanhSieuNghiepNho;
                    }
                }

                // The range is rebuilt from the model on every edit, so it follows rows removed by
                // the handlers.
                var table1 = sInfo.Tables[0];
                var rowStart1 = table1.Location.DataLocationTemplateRowStart - 1;
                // rowEnd1 has no -1, so it takes in the row just past the table in 1-based terms.
                // KeyPress uses 0-based indexes and subtracts 1 to stay inside the table.
                var rowEnd1 = table1.Location.DataLocationTemplateRowStart - 1 + table1.RowsValues.Count;

                if (iRow >= rowStart1 && iRow <= rowEnd1)
                {
                    // The one-based iCol is compared with the zero-based column plus 1, and
                    // (int)iRow - 1 turns the one-based row back into a grid index.
                    if (iCol == idxCol_D + 1)
                    {
                        // Changing column D makes the stored province and district (L, AP, P and
                        // AQ) out of date, so they are cleared.
                        sView.Cells[(int)iRow - 1, idxCol_L].Text = "";
                        sView.Cells[(int)iRow - 1, idxCol_AP].Text = "";
                        sView.Cells[(int)iRow - 1, idxCol_P].Text = "";
                        sView.Cells[(int)iRow - 1, idxCol_AQ].Text = "";
                    }
                    // An edit in G triggers the lookup, but the code comes from column AT of the
                    // same row, so AT must already hold the code when G changes.
                    if (iCol == idxCol_G + 1)
                    {
                        var maNganhNghe = sView.Cells[(int)iRow - 1, idxCol_AT].Text;
                        string tinh = "";
                        string quanHuyen = "";

                        // Before a new code is applied, L and P are unlocked and emptied. A code
                        // that matches nothing then leaves both free to edit.
                        sView.Cells[(int)iRow - 1, idxCol_L].Locked = false;
                        sView.Cells[(int)iRow - 1, idxCol_P].Locked = false;
                        sView.Cells[(int)iRow - 1, idxCol_L].Text = "";
                        sView.Cells[(int)iRow - 1, idxCol_AP].Text = "";
                        sView.Cells[(int)iRow - 1, idxCol_P].Text = "";
                        sView.Cells[(int)iRow - 1, idxCol_AQ].Text = "";
                        // A code shorter than 5 characters skips both lookups. L and P then stay
                        // empty and unlocked, which Validate_0 reports as missing when 7d is
                        // ticked.
                        if (maNganhNghe.Length >= 5)
                        {
                            if (maNganhNghe.Substring(3, 2).Equals("00"))
                            {
                                // The first three characters of the code are the province key. The
                                // reverse search matches a dictionary value and puts its key (the
                                // display text) in L and the code in AP.
                                tinh = maNganhNghe.Substring(0, 3);
                                // The first entry whose value matches wins. With no match, L and
                                // AP stay empty and L stays unlocked. Worked example: AT = "10100"
                                // gives tinh "101", and an entry whose value is "101" puts its key
                                // in L and "101" in AP.
                                foreach (KeyValuePair<string, string> entry in HTKKWinDictionaryDiaDanh.dicTinhTP)
                                {
                                    if (entry.Value.Equals(tinh))
                                    {
                                        sView.Cells[(int)iRow - 1, idxCol_L].Text = entry.Key;
                                        sView.Cells[(int)iRow - 1, idxCol_L].Locked = true;
                                        sView.Cells[(int)iRow - 1, idxCol_AP].Text = entry.Value;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // Worked example: AT = "10105" gives tinh "101" for the province
                                // search and the whole "10105" as the district key.
                                tinh = maNganhNghe.Substring(0, 3);
                                // The whole code is used as the district key. Its combo list is
                                // filled from the province's districts. The indexer throws if tinh
                                // is not a key, which leaves this edit half applied.
                                quanHuyen = maNganhNghe;
                                foreach (KeyValuePair<string, string> entry in HTKKWinDictionaryDiaDanh.dicTinhTP)
                                {
                                    if (entry.Value.Equals(tinh))
                                    {
                                        sView.Cells[(int)iRow - 1, idxCol_L].Text = entry.Key;
                                        sView.Cells[(int)iRow - 1, idxCol_L].Locked = true;
                                        sView.Cells[(int)iRow - 1, idxCol_AP].Text = entry.Value;
                                        break;
                                    }
                                }
                                // A new combo cell type replaces P's type on each such edit, and
                                // its items come from the province's district list. If the
                                // district search below finds nothing, P keeps this list, stays
                                // unlocked and stays empty.
                                var cbCell = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
                                cbCell.Items = HTKKWinDictionaryDiaDanh.dicQuanHuyenByTinhTP[tinh];
                                sView.Cells[(int)iRow - 1, idxCol_P].CellType = cbCell;
                                // P is emptied after the type change so no earlier text is shown
                                // against the new list.
                                sView.Cells[(int)iRow - 1, idxCol_P].Text = "";

                                foreach (KeyValuePair<string, string> entry in HTKKWinDictionaryDiaDanh.dicQuanHuyen)
                                {
                                    // dicQuanHuyen is searched by key, the reverse of the province
                                    // search. The matching value goes to P and the key, which is
                                    // the full code, goes to AQ.
                                    if (entry.Key.Equals(quanHuyen))
                                    {
                                        sView.Cells[(int)iRow - 1, idxCol_P].Text = entry.Value;
                                        sView.Cells[(int)iRow - 1, idxCol_P].Locked = true;
                                        sView.Cells[(int)iRow - 1, idxCol_AQ].Text = entry.Key;
                                        break;
                                    }
                                }
                            }
                        }

                    }
                    // AP is left as it is here. Only the district pair P and AQ is cleared.
                    if (iCol == idxCol_L + 1)
                    {
                        // Changing the province makes the chosen district invalid.
                        sView.Cells[(int)iRow - 1, idxCol_P].Text = "";
                        sView.Cells[(int)iRow - 1, idxCol_AQ].Text = "";
                    }

                    // Only AL in the detail table is checked on edit. The same IsNumber test is
                    // repeated in Validate_0, which also rejects zero.
                    if (iCol == idxCol_AL + 1)
                    {
                        var soLaoDongBQ = sView.Cells[(int)iRow - 1, idxCol_AL].Text;
                        // Column AL only accepts numbers. Anything else is cleared at once, and
                        // validation then reports it as missing.
                        if (!HTKKFormater.IsNumber(soLaoDongBQ))
                        {
                            sView.Cells[(int)iRow - 1, idxCol_AL].Text = "";
                        }
                    }


                }

                // CellId_ctLanThayThe holds zero-based indexes, so 1 is added to compare with the
                // one-based edit position.
                if (iRow == (CellId_ctLanThayThe[1] + 1) && iCol == (CellId_ctLanThayThe[0] + 1))
                {
                    if (PeriodInfo.LoaiToKhai.Equals("T"))
                    {
                        // Worked example: "007" converts to 7 and is written back as "7". "0" or
                        // "abc" becomes empty, which Validate_0 then marks as missing on "T"
                        // filings.
                        var txt = sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Text;
                        // The replacement count is normalised through int. Zero or text that
                        // cannot be parsed becomes empty, and anything else is written back in
                        // plain int form.
                        if (txt.ConvertToInt( 0) == 0)
                        {
                            sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Text = "";
                        }
                        else
                        {
                            sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Text = (txt.ConvertToInt(0)).ConvertToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Runs sheet 0's own checks, then colours the other tabs from levelWarning: 2 gives pink
        /// and 1 gives yellow only on a white tab. Only sheet 0's pink colour makes the method
        /// return false.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
           HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo,
           Dictionary<int, int> levelWarning)
        {
            //0-khac null,1-canh bao,2.Bat buoc nhap
            bool isSucceed = true;
            // Validate_0 must run first, because the result is read from the tab colour it leaves
            // behind.
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
            // The colour is read before the levelWarning loop below. An entry for key 0 can
            // therefore change tab 0's colour but not the returned result.
            if (winFpSpread.TabStrip[0].BackColor == Color.Pink)
                isSucceed = false;

            //danh dau cac sheet co van de
            foreach (KeyValuePair<int, int> entry in levelWarning)
            {
                // Each key is used as a tab index in TabStrip, and each value is a warning level
                // for that tab.
                int key = entry.Key;
                // Worked cases: level 2 on a yellow tab turns it pink, level 1 on a pink or yellow
                // tab leaves it alone, and any level other than 1 or 2 resets the tab to white
                // even if it was pink.
                int value = entry.Value;
                // Pink is never downgraded within a pass. A tab already coloured keeps its colour
                // for levels 1 and 2.
                if (value == 2 && winFpSpread.TabStrip[key].BackColor != Color.Pink)
                    winFpSpread.TabStrip[key].BackColor = Color.Pink;
                else if (value == 1 && winFpSpread.TabStrip[key].BackColor == Color.White)
                    winFpSpread.TabStrip[key].BackColor = Color.Yellow;
                else if (value != 1 && value != 2)
                    winFpSpread.TabStrip[key].BackColor = Color.White;
            }
            return isSucceed;
        }
        /// <summary>
        /// Checks the first sheet's data in fixed sections: filing type, item 7 with the detail
        /// table, the enterprise tables, and the checkbox list. Every checked cell has its old mark
        /// removed before being marked again, so a fixed cell loses its colour. No section stops at
        /// the first error, so every faulty cell is marked in one pass. The tab colour is set once
        /// at the end from isFileLoi.
        /// </summary>
        private void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
         HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                var sView = winFpSpread.Sheets[0];
                var sInfo = ToKhaiInfo.SheetInfos[0];
                // The level stays at 0 or 2 here, because this method never sets 1. The yellow
                // marks on 7a and 7b do not change the tab colour.
                int isFileLoi = 0;

                #region Thong tin chung
                // The message texts are read from cells E_15 to E_34 of the sheet through
                // HTKKFile.GetMessage, and each check passes one of them with its mark. These are
                // read before any check, so a failure here skips every check and turns the tab
                // pink.
                string Str_E_15 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15"));
                string Str_E_16 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16"));
                string Str_E_17 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17"));
                string Str_E_18 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18"));
                string Str_E_19 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19"));
                string Str_E_20 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20"));
                string Str_E_21 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21"));
                string Str_E_22 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22"));
                string Str_E_23 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string Str_E_24 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24"));
                string Str_E_25 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25"));
                string Str_E_26 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26"));
                string Str_E_27 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_27"));
                string Str_E_28 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28"));
                string Str_E_34 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34"));
                string Str_E_29 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29"));
                string Str_E_30 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30"));
                string Str_E_31 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_31"));
                string Str_E_32 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32"));
                string Str_E_33 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_33"));

                // Only "T" filings must give a replacement count. On other filings the cell's
                // marks are left as they are.
                if (PeriodInfo.LoaiToKhai.Equals("T"))
                {
                    var lanThayThe = sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Text;
                    // Old marks are removed before the empty check. A count filled in since the
                    // last run therefore loses its pink, and an empty one gets it again.
                    HTKKFile.RemoveValidate(sView, CellId_ctLanThayThe[1], CellId_ctLanThayThe[0], false);
                    if (lanThayThe.Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ctLanThayThe[1],
                               CellId_ctLanThayThe[0], Str_E_29, 0);
                        isFileLoi = 2;
                    }
                }
                #endregion

                #region Chi tieu b
                // Each checkbox Value is cast to bool. A null throws, the catch turns the tab
                // pink, and the sections below are skipped.
                bool tieuchu_a = (bool)sView.Cells[CellId_ct7a[1], CellId_ct7a[0]].Value;
                bool tieuchu_b = (bool)sView.Cells[CellId_ct7b[1], CellId_ct7b[0]].Value;
                bool tieuchu_c = (bool)sView.Cells[CellId_ct7c[1], CellId_ct7c[0]].Value;
                bool tieuchu_d = (bool)sView.Cells[CellId_ct7d[1], CellId_ct7d[0]].Value;

                HTKKFile.RemoveValidate(sView, CellId_ct7a[1], CellId_ct7a[0], false);
                HTKKFile.RemoveValidate(sView, CellId_ct7b[1], CellId_ct7b[0], false);
                HTKKFile.RemoveValidate(sView, CellId_ct7c[1], CellId_ct7c[0], false);
                HTKKFile.RemoveValidate(sView, CellId_ct7d[1], CellId_ct7d[0], false);
                if (tieuchu_a || tieuchu_b || tieuchu_c || tieuchu_d)
                {
                    // This is true when exactly one of 7a and 7b is ticked. That only earns a
                    // warning, not an error.
                    if ((!tieuchu_a || !tieuchu_b) && (tieuchu_a || tieuchu_b))
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView, CellId_ct7a[1],
                                CellId_ct7a[0], Str_E_17);
                        HTKKFile.SetNodeBackGroundYellow(sView, CellId_ct7b[1],
                                CellId_ct7b[0], Str_E_17);
                    }
                }
                else
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct7a[1],
                            CellId_ct7a[0], Str_E_15, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct7b[1],
                            CellId_ct7b[0], Str_E_15, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct7c[1],
                            CellId_ct7c[0], Str_E_15, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct7d[1],
                        CellId_ct7d[0], Str_E_15, 0);
                    isFileLoi = 2;
                }
                // When 7d is ticked every detail row is checked, and each of its eight editable
                // columns must hold text.
                if (tieuchu_d)
                {
                    //Chi tieu I bang CTu
                    var table = sInfo.Tables[0];
                    var rowStart = table.Location.DataLocationTemplateRowStart - 1;
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        // Despite its name, iRow holds the text of column D in the current row,
                        // not a row index.
                        var iRow = sView.Cells[rowStart + i, idxCol_D].Text;
                        var idxZone = sView.Cells[rowStart + i, idxCol_G].Text;
                        var diaChi = sView.Cells[rowStart + i, idxCol_L].Text;
                        var diaChi2 = sView.Cells[rowStart + i, idxCol_P].Text;
                        var nghe = sView.Cells[rowStart + i, idxCol_AE].Text;
                        var soLaoDongBQ = sView.Cells[rowStart + i, idxCol_AL].Text;
                        var soLaoDongTGDBQ = sView.Cells[rowStart + i, idxCol_AN].Text;
                        var soLaoDongTGDBQ2 = sView.Cells[rowStart + i, idxCol_AO].Text;

                        HTKKFile.RemoveValidate(sView, rowStart + i, idxCol_D, false);
                        HTKKFile.RemoveValidate(sView, rowStart + i, idxCol_G, false);
                        HTKKFile.RemoveValidate(sView, rowStart + i, idxCol_L, false);
                        HTKKFile.RemoveValidate(sView, rowStart + i, idxCol_P, false);
                        HTKKFile.RemoveValidate(sView, rowStart + i, idxCol_AE, false);
                        HTKKFile.RemoveValidate(sView, rowStart + i, idxCol_AL, false);
                        HTKKFile.RemoveValidate(sView, rowStart + i, idxCol_AN, false);
                        HTKKFile.RemoveValidate(sView, rowStart + i, idxCol_AO, false);

                        #region
                        if (iRow.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, idxCol_D,
                                   Str_E_29, 0);
                            isFileLoi = 2;
                        }
                        if (idxZone.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, idxCol_G,
                                    Str_E_29, 0);
                            isFileLoi = 2;
                        }
                        if (diaChi.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, idxCol_L,
                                    Str_E_29, 0);
                            isFileLoi = 2;
                        }
                        if (diaChi2.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, idxCol_P,
                                    Str_E_29, 0);
                            isFileLoi = 2;
                        }
                        if (nghe.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, idxCol_AE,
                                    Str_E_29, 0);
                            isFileLoi = 2;
                        }
                        // AL gets the most specific message. Empty gives E_29, not a number gives
                        // E_30, and a number equal to zero gives E_31. For example "0" passes
                        // IsNumber and then fails the zero test.
                        if (soLaoDongBQ.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, idxCol_AL,
                                    Str_E_29, 0);
                            isFileLoi = 2;
                        }
                        else
                        {
                            if (!HTKKFormater.IsNumber(soLaoDongBQ))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, idxCol_AL,
                                         Str_E_30, 0);
                                isFileLoi = 2;
                            }
                            else if (soLaoDongBQ.ConvertToDouble() == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, idxCol_AL,
                                         Str_E_31, 0);
                                isFileLoi = 2;
                            }
                        }
                        if (soLaoDongTGDBQ.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, idxCol_AN,
                                    Str_E_29, 0);
                            isFileLoi = 2;
                        }

                        // AN and AO are both required, but only AO is checked as a date.
                        if (soLaoDongTGDBQ2.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, idxCol_AO,
                                    Str_E_29, 0);
                            isFileLoi = 2;
                        }
                        else
                        {
                            // A date counts only in dd/MM/yyyy form, on or after 1900-01-01, and
                            // no later than today. Comparing against today's date with no time
                            // part lets today itself pass.
                            if (HTKKFormater.IsDateTime(soLaoDongTGDBQ2, "dd/MM/yyyy", out DateTime dtDate) 
                                && dtDate >= DateTime.ParseExact("01/01/1900", "dd/MM/yyyy", CultureInfo.InvariantCulture))
                            {
                                DateTime dtDate2 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                                if (dtDate > dtDate2)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, idxCol_AO,
                                        Str_E_33, 0);
                                    isFileLoi = 2;
                                }
                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, idxCol_AO,
                                   Str_E_32, 0);
                                isFileLoi = 2;
                            }
                        }
                        #endregion
                    }
                }
                else
                {
                    // Rows after the first need no clearing here, since ButtonClick_0 has cut the
                    // table to one row when 7d was unticked.
                    var table = sInfo.Tables[0];
                    var rowStart = table.Location.DataLocationTemplateRowStart - 1;
                    // With 7d unticked the table has been cut back to one row, so only the first
                    // row's marks are cleared.
                    HTKKFile.RemoveValidate(sView, rowStart, idxCol_D, false);
                    HTKKFile.RemoveValidate(sView, rowStart, idxCol_G, false);
                    HTKKFile.RemoveValidate(sView, rowStart, idxCol_L, false);
                    HTKKFile.RemoveValidate(sView, rowStart, idxCol_P, false);
                    HTKKFile.RemoveValidate(sView, rowStart, idxCol_AE, false);
                    HTKKFile.RemoveValidate(sView, rowStart, idxCol_AL, false);
                    HTKKFile.RemoveValidate(sView, rowStart, idxCol_AN, false);
                    HTKKFile.RemoveValidate(sView, rowStart, idxCol_AO, false);
                }
                #endregion

                #region Chi tieu II
                // The enterprise checkboxes are looked up again, because rows removed by the
                // handlers may have moved them since the template was laid out.
                var cell_doanhNghiepNho = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhNghiepNho);
                var cell_doanhSieuNghiepNho = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhSieuNghiepNho);
                bool doanhNghiepNho = (bool)sView.Cells[cell_doanhNghiepNho.CellTemplate.RowIndex - 1,
                    cell_doanhNghiepNho.CellTemplate.ColIndex - 1].Value;
                bool doanhSieuNghiepNho = (bool)sView.Cells[cell_doanhSieuNghiepNho.CellTemplate.RowIndex - 1,
                    cell_doanhSieuNghiepNho.CellTemplate.ColIndex - 1].Value;

                // Marks on both enterprise checkboxes are cleared here, before the both-ticked
                // check and before the checkbox-list section, which can mark them again.
                HTKKFile.RemoveValidate(sView, cell_doanhNghiepNho.CellTemplate.RowIndex - 1,
                    cell_doanhNghiepNho.CellTemplate.ColIndex - 1, false);
                HTKKFile.RemoveValidate(sView, cell_doanhSieuNghiepNho.CellTemplate.RowIndex - 1,
                    cell_doanhSieuNghiepNho.CellTemplate.ColIndex - 1, false);

                if (doanhNghiepNho && doanhSieuNghiepNho)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cell_doanhNghiepNho.CellTemplate.RowIndex - 1,
                        cell_doanhNghiepNho.CellTemplate.ColIndex - 1, Str_E_16, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, cell_doanhSieuNghiepNho.CellTemplate.RowIndex - 1,
                        cell_doanhSieuNghiepNho.CellTemplate.ColIndex - 1, Str_E_16, 0);
                    isFileLoi = 2;
                }

                // Tables[1] onward are checked by TableName. A table with any other name is left
                // as it is.
                for (int i = 1; i < sInfo.Tables.Count; i++)
                {
                    // Each table's start row comes from its own Location, so tables moved up by
                    // removed rows are read at their current grid rows.
                    var table = sInfo.Tables[i];
                    var rowStart = table.Location.DataLocationTemplateRowStart - 1;
                    for (int j = 0; j < table.RowsValues.Count; j++)
                    {
                        var iRow = sView.Cells[rowStart + j, idxCol_C].Text;
                        var maNghe = sView.Cells[rowStart + j, idxCol_AP].Text;
                        // A null Value converts to 0. A value that is not numeric throws, ends
                        // validation in the catch and turns the tab pink, which is why the
                        // handlers reset these cells to "0".
                        double nguon_tro_gia = Convert.ToDouble(sView.Cells[rowStart + j, idxCol_N].Value);
                        double co_dinh_tu_50tr = Convert.ToDouble(sView.Cells[rowStart + j, idxCol_T].Value);
                        double theo_thoi_vu_le_hoi = Convert.ToDouble(sView.Cells[rowStart + j, idxCol_AH].Value);
                        // isOk becomes true if either the T value or the AH value is within its
                        // limit. Only when both are over are the offending cells marked.
                        bool isOk = false;
                        HTKKFile.RemoveValidate(sView, rowStart + j, idxCol_C, false);
                        HTKKFile.RemoveValidate(sView, rowStart + j, idxCol_N, false);
                        HTKKFile.RemoveValidate(sView, rowStart + j, idxCol_T, false);
                        HTKKFile.RemoveValidate(sView, rowStart + j, idxCol_AH, false);
                        #region Doanh nghiep nho
                        // The required-field checks run only while the small-enterprise box is
                        // ticked, but the limit checks below run on every row of this table. A row
                        // reset by the handlers, with N, T and AH at 0, passes all the limits.
                        if (table.TableName.Equals("Doanh_nghiep_nho"))
                        {
                            if (doanhNghiepNho)
                            {
                                if (iRow.Equals(""))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, idxCol_C,
                                           Str_E_29, 0);
                                    isFileLoi = 2;
                                }
                                // A zero in N or AH is treated as empty. T has no required-value
                                // check, only the limit below.
                                if (nguon_tro_gia == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, idxCol_N,
                                                Str_E_29, 0);
                                    isFileLoi = 2;
                                }
                                if (theo_thoi_vu_le_hoi == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, idxCol_AH,
                                                Str_E_29, 0);
                                    isFileLoi = 2;
                                }
                            }
                            // The limits depend on the field code in AP. II.1 and I.a1 get the
                            // lower caps. For example, T = 60e9 with AH = 25e9 marks both, while T
                            // = 60e9 with AH = 10e9 passes.
                            if (maNghe.Equals(maLinhVuNN) || maNghe.Equals(maLinhVuCN))
                            {
                                // N is capped at 100 for codes II.1 and I.a1, and at 50 for any
                                // other code. For example N = 75 passes under II.1 but is marked
                                // with E_19 under any other code.
                                if (nguon_tro_gia > 100)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, idxCol_N,
                                                Str_E_18, 0);
                                    isFileLoi = 2;
                                }
                                if (co_dinh_tu_50tr <= 50000000000)
                                {
                                    isOk = true;
                                }
                                if (theo_thoi_vu_le_hoi <= 20000000000)
                                {
                                    isOk = true;
                                }
                                if (!isOk)
                                {
                                    if (co_dinh_tu_50tr > 50000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, idxCol_T,
                                                Str_E_20, 0);
                                        isFileLoi = 2;
                                    }
                                    if (theo_thoi_vu_le_hoi > 20000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, idxCol_AH,
                                                Str_E_22, 0);
                                        isFileLoi = 2;
                                    }
                                }
                            }
                            else
                            {
                                // The higher caps for other codes are T up to 100e9 or AH up to
                                // 50e9. For example T = 120e9 with AH = 40e9 passes, while T =
                                // 120e9 with AH = 60e9 marks T with E_21 and AH with E_23.
                                if (nguon_tro_gia > 50)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, idxCol_N,
                                                Str_E_19, 0);
                                    isFileLoi = 2;
                                }
                                if (co_dinh_tu_50tr <= 100000000000)
                                {
                                    isOk = true;
                                }
                                if (theo_thoi_vu_le_hoi <= 50000000000)
                                {
                                    isOk = true;
                                }
                                if (!isOk)
                                {
                                    if (co_dinh_tu_50tr > 100000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, idxCol_T,
                                                Str_E_21, 0);
                                        isFileLoi = 2;
                                    }
                                    if (theo_thoi_vu_le_hoi > 50000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, idxCol_AH,
                                                Str_E_23, 0);
                                        isFileLoi = 2;
                                    }
                                }
                            }
                        }
                        #endregion

                        #region Doanh nghiep sieu nho
                        else if (table.TableName.Equals("Doanh_nghiep_sieu_nho"))
                        {
                            // The micro table gets the same required-field checks as the small
                            // table, tied to the micro checkbox instead.
                            if (doanhSieuNghiepNho)
                            {
                                if (iRow.Equals(""))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, idxCol_C,
                                        Str_E_29, 0);
                                    isFileLoi = 2;
                                }
                                if (nguon_tro_gia == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, idxCol_N,
                                                Str_E_29, 0);
                                    isFileLoi = 2;
                                }
                                if (theo_thoi_vu_le_hoi == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, idxCol_AH,
                                        Str_E_29, 0);
                                    isFileLoi = 2;
                                }
                            }
                            // The cap of 10 on N applies to every micro row, whether or not its
                            // checkbox is ticked.
                            if (nguon_tro_gia > 10)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, idxCol_N,
                                            Str_E_24, 0);
                                isFileLoi = 2;
                            }
                            // The micro limits are T up to 3e9 or AH up to 3e9 for II.1 and I.a1,
                            // and T up to 10e9 or AH up to 3e9 otherwise. For example T = 5e9 with
                            // AH = 4e9 marks T with E_25 and AH with E_27 under II.1, but passes
                            // under any other code because T is within 10e9.
                            if (maNghe.Equals(maLinhVuNN) || maNghe.Equals(maLinhVuCN))
                            {
                                if (co_dinh_tu_50tr <= 3000000000)
                                {
                                    isOk = true;
                                }
                                if (theo_thoi_vu_le_hoi <= 3000000000)
                                {
                                    isOk = true;
                                }
                                if (!isOk)
                                {
                                    if (co_dinh_tu_50tr > 3000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, idxCol_T,
                                                Str_E_25, 0);
                                        isFileLoi = 2;
                                    }
                                    if (theo_thoi_vu_le_hoi > 3000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, idxCol_AH,
                                                Str_E_27, 0);
                                        isFileLoi = 2;
                                    }
                                }
                            }
                            else
                            {
                                if (co_dinh_tu_50tr <= 10000000000)
                                {
                                    isOk = true;
                                }
                                if (theo_thoi_vu_le_hoi <= 3000000000)
                                {
                                    isOk = true;
                                }
                                if (!isOk)
                                {
                                    if (co_dinh_tu_50tr > 10000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, idxCol_T,
                                                Str_E_26, 0);
                                        isFileLoi = 2;
                                    }
                                    if (theo_thoi_vu_le_hoi > 3000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, idxCol_AH,
                                                Str_E_27, 0);
                                        isFileLoi = 2;
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                }
                #endregion

                #region Chi tieu I.a.3
                // This section treats the checkbox list and the two enterprise boxes as a choice
                // between them. Exactly one side must be chosen, and either both or neither gives
                // an error.
                bool tieuChu3a = false;
                bool tieuChu3b = false;

                if (doanhNghiepNho || doanhSieuNghiepNho)
                {
                    tieuChu3b = true;
                }

                // The anchor is found by path, and the Find result is used without a check. If the
                // anchor is missing, the next line throws and the catch turns the tab pink.
                var cell_CII_a = sInfo.StaticCells.Find(cell => cell.Path == pathCTII_a);

                // The checkbox rows are listed in the string below as template rows counting from
                // 82, so this offset moves them by however far the anchor cell has shifted after
                // rows were added or removed above it. For example, if the anchor's template row
                // is 85, the offset is 3 and the listed row 82 is read at zero-based row 84 (82 -
                // 1 + 3).
                var beginCol = cell_CII_a.CellTemplate.RowIndex - 82;
                // These are the template rows of the checkboxes in column D, from 82 to 168 in
                // steps of 2. Each one is read as a bool, so every listed row must hold a checkbox
                // whose Value is never null, or the cast throws and the catch turns the whole tab
                // pink.
                string tchudauiNho = "82~84~86~88~90~92~94~96~98~100~102~104~106~108~110~112~114~116~118~120~122~124~126~128~130~132~134~136~138~140~142~144~146~148~150~152~154~156~158~160~162~164~166~168";
                // The split gives 44 row numbers, from 82 to 168 in steps of 2. Each one is turned
                // into an int with ConvertToInt(0) and then into a grid row by adding beginCol and
                // subtracting 1.
                var allTC_DauNho = tchudauiNho.Split('~');
                for (int i = 0; i < allTC_DauNho.Length; i++)
                {
                    // The loop stops at the first ticked box, since one ticked box is enough to
                    // set tieuChu3a.
                    var tieuchudauinho = (bool)sView.Cells[allTC_DauNho[i].ConvertToInt( 0) - 1 + beginCol, idxCol_D].Value;
                    if (tieuchudauinho)
                    {
                        tieuChu3a = true;
                        break;
                    }
                }
                // Ticking a box in the list and also choosing small or micro enterprise is an
                // error. Every list checkbox and both enterprise checkboxes are marked with E_34.
                if (tieuChu3a && tieuChu3b)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cell_doanhNghiepNho.CellTemplate.RowIndex - 1,
                        cell_doanhNghiepNho.CellTemplate.ColIndex - 1, Str_E_34, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, cell_doanhSieuNghiepNho.CellTemplate.RowIndex - 1,
                        cell_doanhSieuNghiepNho.CellTemplate.ColIndex - 1, Str_E_34, 0);

                    for (int i = 0; i < allTC_DauNho.Length; i++)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, allTC_DauNho[i].ConvertToInt( 0) - 1 + beginCol, idxCol_D,
                                Str_E_34, 0);
                    }
                    isFileLoi = 2;
                }
                else if (tieuChu3a || tieuChu3b)
                {
                    for (int i = 0; i < allTC_DauNho.Length; i++)
                    {
                        // Only the list rows have their marks removed here. In the other two
                        // branches they are marked pink again without a prior removal.
                        HTKKFile.RemoveValidate(sView, allTC_DauNho[i].ConvertToInt( 0) - 1 + beginCol, idxCol_D, false);
                    }
                }
                else
                {
                    // With no box ticked on either side, every list row and both enterprise boxes
                    // get E_28.
                    HTKKFile.SetNodeBackGroundPink(sView, cell_doanhNghiepNho.CellTemplate.RowIndex - 1,
                        cell_doanhNghiepNho.CellTemplate.ColIndex - 1, Str_E_28, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, cell_doanhSieuNghiepNho.CellTemplate.RowIndex - 1,
                        cell_doanhSieuNghiepNho.CellTemplate.ColIndex - 1, Str_E_28, 0);

                    for (int i = 0; i < allTC_DauNho.Length; i++)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, allTC_DauNho[i].ConvertToInt( 0) - 1 + beginCol, idxCol_D,
                                Str_E_28, 0);
                    }
                    isFileLoi = 2;
                }
                #endregion

                // If nothing is wrong the tab is reset to white, which also clears a pink left
                // from an earlier run.
                if (isFileLoi == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (isFileLoi == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                // Any exception forces the pink colour, so isValidDuLieuTK reports failure.
                winFpSpread.TabStrip[0].BackColor = Color.Pink;
            }
        }

        /// <summary>
        /// Remove DataRows
        /// </summary>
        public static void RemoveDataRows(SheetView sView, int frRow, int rowCount, HTKKCMCSheetInfo sInfo)
        {
            // Removes grid rows and moves the model's positions to match, but leaves RowsValues
            // alone. Each caller removes the matching data row itself before calling. Any
            // exception is caught here and neither logged nor passed on.
            try
            {
                // A count of zero or less does nothing, so the grid and model are left unchanged.
                if (rowCount > 0)
                {
                    sView.Rows.Remove(frRow, rowCount);
                    foreach (var table in sInfo.Tables)
                    {
                        // Tables are compared with frRow + 1 because DataLocationTemplateRowStart
                        // is 1-based. Only tables that start below the removed rows move up.
                        if (table.Location.DataLocationTemplateRowStart > frRow + 1)
                        {
                            // Worked example: frRow 60 and rowCount 1 remove grid row 60. A table
                            // whose one-based start is 70 moves to 69, while one starting at 61,
                            // the removed row's own one-based number, stays.
                            table.Increment(rowCount * -1);
                        }
                    }
                    // frRow is passed as the zero-based removal point, and the shift for the
                    // static cells is left to IncrementStaticCell.
                    sInfo.IncrementStaticCell(frRow, rowCount * -1);
                }
            }
            catch (Exception)
            {
            }
        }


        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Filters keystrokes on the first sheet, with idxRow and idxCol as zero-based grid
        /// indexes, so columns are compared with idxCol_AL itself. Unlike the other handlers, it
        /// logs any exception and then throws it again to the caller.
        /// </summary>
        public void KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
           int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
        {
            try
            {
                if (idxSheet == 0)
                {
                    var sView = winFpSpread.Sheets[0];
                    var sInfo = ToKhaiInfo.SheetInfos[0];

                    var table1 = sInfo.Tables[0];
                    var rowStart1 = table1.Location.DataLocationTemplateRowStart - 1;
                    // This is the last row of the detail table, 0-based. Only the AL cells inside
                    // it, and the replacement-count cell, are limited to numeric keys.
                    var rowEnd1 = table1.Location.DataLocationTemplateRowStart - 1 + table1.RowsValues.Count - 1;

                    // Worked example: a template start of 56 with 3 rows gives rowStart1 55 and
                    // rowEnd1 57, which are exactly the table's three grid rows.
                    if (idxRow >= rowStart1 && idxRow <= rowEnd1)
                    {
                        if (idxCol == idxCol_AL)
                        {
                            GeneralFunctions.CompareKeycode(e, 1);
                        }
                    }
                    // The replacement-count cell is compared with zero-based indexes here, while
                    // CellChange_0 adds 1 for its one-based positions.
                    if (idxRow == CellId_ctLanThayThe[1] && idxCol == CellId_ctLanThayThe[0])
                    {
                        GeneralFunctions.CompareKeycode(e, 1);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
