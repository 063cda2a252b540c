/*
 * Drives sheet 0 of a spreadsheet-based declaration form. It sets which input cells are locked,
 * clears and fills dependent cells as the user edits, filters keystrokes, and marks invalid cells
 * before the form is accepted. AutoBindData_0 sets the starting lock state. ButtonClick_0 and
 * CellChange_0 react to checkbox clicks and edits by collapsing tables to one row, resetting
 * values and relocking. isValidDuLieuTK runs Validate_0 and then merges per-sheet warning levels
 * into tab colours. All handlers share the table and static-cell positions held in
 * HTKKCMCSheetInfo, which RemoveDataRows shifts whenever sheet rows are deleted; template
 * positions are 1-based and are reduced by one before indexing the sheet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Drawing;
using System.Reflection;
using System.Globalization;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Every method looks up table start rows and static-cell positions from the ToKhaiInfo it is
    /// given, on each call. A shift made by RemoveDataRows during one handler is therefore seen by
    /// the next handler, and nothing position-related is cached in fields.
    /// </summary>
    public class SmallBusinessSheetBinder
    {
        /// <summary>
        /// Matched exactly against HTKKCMCCellInfo.Path in StaticCells to find the two CT_I
        /// checkbox cells. Their position comes from CellTemplate rather than a fixed id, so it
        /// follows rows removed above them. If no static cell matches, Find returns null and the
        /// next dereference throws, which each handler catches and logs.
        /// </summary>
        private string pathCtDoanhNghiepNho = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CT08/CT_I/ct_a";
        private string pathCtDoanhSieuNghiepNho = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CT08/CT_I/ct_b";
        /// <summary>
        /// Used only in Validate_0 as an anchor: the distance between this cell's current row and
        /// row 82 shifts the fixed list of CT_II row numbers checked there.
        /// </summary>
        private string pathCTII_a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CT08/CT_II/ct_1";
        /// <summary>
        /// Compared with the text in column AP of tables 1 and 2. A row whose AP equals either of
        /// these two codes is checked against the first set of limits in Validate_0; any other AP
        /// text takes the second set.
        /// </summary>
        private string maLinhVuNN = "II.1";
        private string maLinhVuCN = "I.a1";
        private string maLinhVuTM = "I.a2";

        /// <summary>
        /// The id strings are split by GeneralFunctions.ArrayCellId. Everywhere below, the result
        /// is indexed with [1] as the row and [0] as the column and passed straight to Cells, so
        /// the parts are used as 0-based sheet indexes.
        /// </summary>
        private static string cellId_ctLanDau = "G_2";
        private static string cellId_ctThayThe = "K_2";
        private static string cellId_ctLanThayThe = "T_2";
        /// <summary>
        /// Checkbox cells for options 7a to 7d. Their Value is cast to bool wherever it is read, so
        /// a cell holding null or a non-boolean makes the cast throw and the calling handler ends
        /// in its catch block.
        /// </summary>
        private static string cellId_ct7a = "D_47";
        private static string cellId_ct7b = "D_49";
        private static string cellId_ct7c = "D_51";
        private static string cellId_ct7d = "D_53";

        private bool iflag = false;
        public bool IFlag()
        {
            return this.iflag;
        }

        /// <summary>
        /// Recomputed on each access by parsing the id string again; no result is cached.
        /// </summary>
        private static int[] CellId_ctLanDau
        {
            get { return GeneralFunctions.ArrayCellId(SmallBusinessSheetBinder.cellId_ctLanDau); }
        }

        private static int[] CellId_ctThayThe
        {
            get { return GeneralFunctions.ArrayCellId(SmallBusinessSheetBinder.cellId_ctThayThe); }
        }

        private static int[] CellId_ctLanThayThe
        {
            get { return GeneralFunctions.ArrayCellId(SmallBusinessSheetBinder.cellId_ctLanThayThe); }
        }

        private static int[] CellId_ct7a
        {
            get { return GeneralFunctions.ArrayCellId(SmallBusinessSheetBinder.cellId_ct7a); }
        }

        private static int[] CellId_ct7b
        {
            get { return GeneralFunctions.ArrayCellId(SmallBusinessSheetBinder.cellId_ct7b); }
        }

        private static int[] CellId_ct7c
        {
            get { return GeneralFunctions.ArrayCellId(SmallBusinessSheetBinder.cellId_ct7c); }
        }

        private static int[] CellId_ct7d
        {
            get { return GeneralFunctions.ArrayCellId(SmallBusinessSheetBinder.cellId_ct7d); }
        }

        /// <summary>
        /// Column letters are turned into the 0-based column indexes used with Cells by subtracting
        /// one from ColumnLettersToIndex. CellChange_0 adds the one back because its iCol is
        /// compared in 1-based form.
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

        #region PreBindData

        public void PreBindData(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets the initial lock state of sheet 0 from the current cell values in three steps: the
        /// declaration-type marks, table 0 gated by 7d, and tables 1 and 2 gated by the two CT_I
        /// checkboxes. No data is cleared here; only the X marks and Locked flags change.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                HTKKCMCSheetInfo sInfo01 = ToKhaiInfo.SheetInfos[0];
                // LoaiToKhai "C" puts the X in G_2 and locks the replacement count T_2. Any other
                // value moves the X to K_2 and unlocks T_2 so a count can be typed.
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

                // Read from the sheet rather than from the model, so the lock state follows
                // whatever the checkbox shows when binding runs.
                bool ctieu7d = (bool)sView.Cells[CellId_ct7d[1], CellId_ct7d[0]].Value;

                // Table 0
                HTKKCMCTableInfo tb0 = sInfo01 .Tables[0];
                // DataLocationTemplateRowStart is 1-based. Subtracting one gives the sheet row of
                // the table's first data row, so row i of RowsValues is sheet row frRow0 + i.
                int frRow0 = tb0.Location.DataLocationTemplateRowStart - 1 ;
                for (int row = 0; row < tb0.RowsValues.Count; row++)
                {
                    // With 7d unticked, every input column of each table 0 row is locked; with it
                    // ticked, they are all opened.
                    sView.Cells[frRow0 + row, idxCol_D].Locked = !ctieu7d;
                    sView.Cells[frRow0 + row, idxCol_G].Locked = !ctieu7d;
                    sView.Cells[frRow0 + row, idxCol_L].Locked = !ctieu7d;
                    sView.Cells[frRow0 + row, idxCol_P].Locked = !ctieu7d;
                    sView.Cells[frRow0 + row, idxCol_AE].Locked = !ctieu7d;
                    sView.Cells[frRow0 + row, idxCol_AL].Locked = !ctieu7d;
                    sView.Cells[frRow0 + row, idxCol_AN].Locked = !ctieu7d;
                    sView.Cells[frRow0 + row, idxCol_AO].Locked = !ctieu7d;

                    // Column AT holds a code whose first five characters decide how L and P are
                    // filled. CellChange_0 reads the same cell when G changes.
                    string maNganh = sView.Cells[frRow0 + row, idxCol_AT].Text;

                    // L and P are reopened here regardless of 7d, so their final lock depends only
                    // on the AT code. A code shorter than five characters leaves both open, even
                    // on a row locked just above.
                    sView.Cells[frRow0 + row, idxCol_L].Locked = false;
                    sView.Cells[frRow0 + row, idxCol_P].Locked = false;

                    if (maNganh.Length >= 5)
                    {
                        // The characters at positions 3 and 4 select the case. For an AT of
                        // "12300" the suffix is "00", so only L is locked, which matches
                        // CellChange_0 filling only L. For "12345" both L and P are locked,
                        // because CellChange_0 fills both from its lookups.
                        if (maNganh.Substring(3, 2).Equals("00"))
                        {
                            sView.Cells[frRow0 + row, idxCol_L].Locked = true;
                        }
                        else
                        {
                            sView.Cells[frRow0 + row, idxCol_L].Locked = true;
                            sView.Cells[frRow0 + row, idxCol_P].Locked = true;
                        }
                    }
                }

                // CT_I

                HTKKCMCCellInfo ctNghiepNho = sInfo01.StaticCells.Find(cell => cell.Path == pathCtDoanhNghiepNho);
                // Both CT_I checkbox cells are found by path each time, so their positions reflect
                // any rows already removed above them.
                HTKKCMCCellInfo ctSieuNghiepNho = sInfo01.StaticCells.Find(cell => cell.Path == pathCtDoanhSieuNghiepNho);

                // CellTemplate indexes are 1-based, hence the minus one on both the row and the
                // column.
                bool ctcoDNN = (bool)sView.Cells[ctNghiepNho.CellTemplate.RowIndex - 1, ctNghiepNho.CellTemplate.ColIndex - 1].Value;
                bool ctcoDSN = (bool)sView.Cells[ctSieuNghiepNho.CellTemplate.RowIndex - 1, ctSieuNghiepNho.CellTemplate.ColIndex - 1].Value;


                // Table 1
                HTKKCMCTableInfo tb1 = sInfo01.Tables[1];
                // Table 1 is gated by ct_a and table 2 by ct_b. The same four columns, C, N, T and
                // AH, are locked when the matching checkbox is unticked.
                int frRow1 = tb1.Location.DataLocationTemplateRowStart - 1;
                for (int row = 0; row < tb1.RowsValues.Count; row++)
                {
                    sView.Cells[frRow1 + row, idxCol_C].Locked = !ctcoDNN;
                    sView.Cells[frRow1 + row, idxCol_N].Locked = !ctcoDNN;
                    sView.Cells[frRow1 + row, idxCol_T].Locked = !ctcoDNN;
                    sView.Cells[frRow1 + row, idxCol_AH].Locked = !ctcoDNN;

                }

                // Table 2
                HTKKCMCTableInfo tb2 = sInfo01.Tables[2];
                int frRow2 = tb2.Location.DataLocationTemplateRowStart - 1;
                for (int row = 0; row < tb2.RowsValues.Count; row++)
                {
                    sView.Cells[frRow2 + row, idxCol_C].Locked = !ctcoDSN;
                    sView.Cells[frRow2 + row, idxCol_N].Locked = !ctcoDSN;
                    sView.Cells[frRow2 + row, idxCol_T].Locked = !ctcoDSN;
                    sView.Cells[frRow2 + row, idxCol_AH].Locked = !ctcoDSN;
                }


            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Button clicks use 0-based row and column indexes, while CellChange_0 compares
        /// against 1-based ones. Unticking 7d or a CT_I option collapses its table to one cleared
        /// row before relocking.
        /// </summary>
        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Only clicks on sheet 0 are handled; clicks on other sheets return at once.
                if (winFpSpread.ActiveSheetIndex != 0) return;
                HTKKCMCSheetInfo sInfo01 = ToKhaiInfo.SheetInfos[0];
                SheetView sView01 = winFpSpread.Sheets[0];

                // The 7d value is read before the handler checks which cell was clicked. A
                // non-boolean Value there therefore aborts the whole handler, including the CT_I
                // branches below, for a click on any cell.
                bool ctieu7d = (bool)sView01.Cells[CellId_ct7d[1], CellId_ct7d[0]].Value;
                // idxRow and idxCol are compared directly with the 0-based id, so this branch runs
                // only for a click on the 7d cell itself.
                if (idxRow == CellId_ct7d[1] && idxCol == CellId_ct7d[0])
                {
                    // Table 0
                    HTKKCMCTableInfo tb0 = sInfo01.Tables[0];
                    int frRow0 = tb0.Location.DataLocationTemplateRowStart - 1;
                    int rowCount0 = tb0.RowsValues.Count;
                    if (!ctieu7d)
                    {
                        // Removes the tail rows one at a time. On every pass, index 1 of
                        // RowsValues and sheet row frRow0 + 1 are deleted, so the next row moves
                        // up into that slot. With three rows the loop runs for i = 1 and 2 and
                        // leaves only row 0. The model row goes first, and RemoveDataRows then
                        // moves tables and static cells that start below.
                        for (int i = 1; i < rowCount0; i++)
                        {
                            sInfo01.Tables[0].RowsValues.RemoveAt(1);
                            RemoveDataRows(sView01, frRow0 + 1, 1, sInfo01);
                        }
                       
                        // Row 0 is kept and emptied instead of removed, so the table always keeps
                        // one row. D and G are cleared through Text and the rest through Value,
                        // including the AP to AT columns that CellChange_0 fills.
                        sView01.Cells[frRow0, idxCol_D].Text = "";
                        sView01.Cells[frRow0, idxCol_G].Text = "";
                        sView01.Cells[frRow0, idxCol_L].Value = "";
                        sView01.Cells[frRow0, idxCol_P].Value = "";
                        sView01.Cells[frRow0, idxCol_W].Value = "";
                        sView01.Cells[frRow0, idxCol_AE].Value = "";
                        sView01.Cells[frRow0, idxCol_AL].Value = "";
                        sView01.Cells[frRow0, idxCol_AN].Value = "";
                        sView01.Cells[frRow0, idxCol_AO].Value = "";
                        sView01.Cells[frRow0, idxCol_AP].Value = "";
                        sView01.Cells[frRow0, idxCol_AQ].Value = "";
                        sView01.Cells[frRow0, idxCol_AR].Value = "";
                        sView01.Cells[frRow0, idxCol_AS].Value = "";
                        sView01.Cells[frRow0, idxCol_AT].Value = "";

                    }

                    // Runs after any collapse, so it covers only the rows still present. When 7d
                    // is ticked no rows are removed, and every existing row is unlocked.
                    for (int row = 0; row < tb0.RowsValues.Count; row++)
                    {
                        sView01.Cells[frRow0 + row, idxCol_D].Locked = !ctieu7d;
                        sView01.Cells[frRow0 + row, idxCol_G].Locked = !ctieu7d;
                        sView01.Cells[frRow0 + row, idxCol_L].Locked = !ctieu7d;
                        sView01.Cells[frRow0 + row, idxCol_P].Locked = !ctieu7d;
                        sView01.Cells[frRow0 + row, idxCol_AE].Locked = !ctieu7d;
                        sView01.Cells[frRow0 + row, idxCol_AL].Locked = !ctieu7d;
                        sView01.Cells[frRow0 + row, idxCol_AN].Locked = !ctieu7d;
                        sView01.Cells[frRow0 + row, idxCol_AO].Locked = !ctieu7d;
                     }
                }

                // CT_I

                HTKKCMCCellInfo ctNghiepNho = sInfo01.StaticCells.Find(cell => cell.Path == pathCtDoanhNghiepNho);
                HTKKCMCCellInfo ctSieuNghiepNho = sInfo01.StaticCells.Find(cell => cell.Path == pathCtDoanhSieuNghiepNho);

                bool ctcoDNN = (bool)winFpSpread.Sheets[0].Cells[ctNghiepNho.CellTemplate.RowIndex - 1, ctNghiepNho.CellTemplate.ColIndex - 1].Value;
                bool ctcoDSN = (bool)winFpSpread.Sheets[0].Cells[ctSieuNghiepNho.CellTemplate.RowIndex - 1, ctSieuNghiepNho.CellTemplate.ColIndex - 1].Value;

                // Only a click on ct_a itself enters this branch. The template indexes are reduced
                // by one so they can be compared with the 0-based click position.
                if (idxRow == ctNghiepNho.CellTemplate.RowIndex - 1 && idxCol == ctNghiepNho.CellTemplate.ColIndex - 1)
                {
                    // Ticking ct_a clears ct_b, so at most one of the two stays ticked after this
                    // click.
                    if (ctcoDNN)
                    {
                        winFpSpread.Sheets[0].Cells[ctSieuNghiepNho.CellTemplate.RowIndex - 1, ctSieuNghiepNho.CellTemplate.ColIndex - 1].Value = false;
                    }

                    // Table 1
                    HTKKCMCTableInfo tb1 = sInfo01.Tables[1];
                    int frRow1 = tb1.Location.DataLocationTemplateRowStart - 1;
                    int rowCount1 = tb1.RowsValues.Count;
                    if (!ctcoDNN)
                    {
                        for (int i = 1; i < rowCount1; i++)
                        {
                            sInfo01.Tables[1].RowsValues.RemoveAt(1);
                            RemoveDataRows(sView01, frRow1 + 1, 1, sInfo01);
                        }
                       
                        sView01.Cells[frRow1, idxCol_C].Text = "";
                        sView01.Cells[frRow1, idxCol_N].Value = "0";
                        sView01.Cells[frRow1, idxCol_T].Value = "0";
                        sView01.Cells[frRow1, idxCol_AH].Value = "0";
                        sView01.Cells[frRow1, idxCol_AP].Value = "";
                    }

                    // Only table 1 is relocked in this branch. CellChange_0 collapses and relocks
                    // both tables whenever it is told that either checkbox cell changed.
                    for (int row = 0; row < tb1.RowsValues.Count; row++)
                    {
                        sView01.Cells[frRow1 + row, idxCol_C].Locked = !ctcoDNN;
                        sView01.Cells[frRow1 + row, idxCol_N].Locked = !ctcoDNN;
                        sView01.Cells[frRow1 + row, idxCol_T].Locked = !ctcoDNN;
                        sView01.Cells[frRow1 + row, idxCol_AH].Locked = !ctcoDNN;
                   }
                }

                // Mirrors the ct_a branch for ct_b and table 2: ticking ct_b clears ct_a, and
                // unticking ct_b collapses table 2 to one reset row.
                if (idxRow == ctSieuNghiepNho.CellTemplate.RowIndex - 1 && idxCol == ctSieuNghiepNho.CellTemplate.ColIndex - 1)
                {
                    if (ctcoDSN)
                    {
                        winFpSpread.Sheets[0].Cells[ctNghiepNho.CellTemplate.RowIndex - 1, ctNghiepNho.CellTemplate.ColIndex - 1].Value = false;
                    }

                    // Table 2
                    HTKKCMCTableInfo tb2 = sInfo01.Tables[2];
                    int frRow2 = tb2.Location.DataLocationTemplateRowStart - 1;
                    int rowCount2 = tb2.RowsValues.Count;
                    if (!ctcoDSN)
                    {
                        for (int i = 1; i < rowCount2; i++)
                        {
                            sInfo01.Tables[2].RowsValues.RemoveAt(1);
                            RemoveDataRows(sView01, frRow2 + 1, 1, sInfo01);
                        }
                        
                        sView01.Cells[frRow2, idxCol_C].Text = "";
                        sView01.Cells[frRow2, idxCol_N].Value = "0";
                        sView01.Cells[frRow2, idxCol_T].Value = "0";
                        sView01.Cells[frRow2, idxCol_AH].Value = "0";
                        sView01.Cells[frRow2, idxCol_AP].Value = "";
                    }

                    for (int row = 0; row < tb2.RowsValues.Count; row++)
                    {
                        sView01.Cells[frRow2 + row, idxCol_C].Locked = !ctcoDSN;
                        sView01.Cells[frRow2 + row, idxCol_N].Locked = !ctcoDSN;
                        sView01.Cells[frRow2 + row, idxCol_T].Locked = !ctcoDSN;
                        sView01.Cells[frRow2 + row, idxCol_AH].Locked = !ctcoDSN;
                    }
                }
               

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region CellChange

        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // iRow and iCol are 1-based here. Static cells are compared with RowIndex and
                // ColIndex unchanged, and sheet cells are addressed with iRow - 1.
                if (winFpSpread.ActiveSheetIndex != 0) return;
                HTKKCMCSheetInfo sInfo01 = ToKhaiInfo.SheetInfos[0];
                SheetView sView01 = winFpSpread.Sheets[0];
                // CT_I
                HTKKCMCCellInfo ctNghiepNho = sInfo01.StaticCells.Find(cell => cell.Path == pathCtDoanhNghiepNho);
                HTKKCMCCellInfo ctSieuNghiepNho = sInfo01.StaticCells.Find(cell => cell.Path == pathCtDoanhSieuNghiepNho);

                // Both checkboxes are read before any position test, so a non-boolean value in
                // either one aborts every branch of this handler, including the table 0 and T_2
                // handling below.
                bool ctcoDNN = (bool)winFpSpread.Sheets[0].Cells[ctNghiepNho.CellTemplate.RowIndex - 1, ctNghiepNho.CellTemplate.ColIndex - 1].Value;
                bool ctcoDSN = (bool)winFpSpread.Sheets[0].Cells[ctSieuNghiepNho.CellTemplate.RowIndex - 1, ctSieuNghiepNho.CellTemplate.ColIndex - 1].Value;

                // A change to either CT_I checkbox re-evaluates both tables 1 and 2. Whichever box
                // is unticked has its table collapsed, and each row of each table is relocked to
                // match its own checkbox.
                if (iRow == ctNghiepNho.CellTemplate.RowIndex && iCol == ctNghiepNho.CellTemplate.ColIndex ||
                    iRow == ctSieuNghiepNho.CellTemplate.RowIndex && iCol == ctSieuNghiepNho.CellTemplate.ColIndex)
                {
                    // Table 1
                    HTKKCMCTableInfo tb1 = sInfo01.Tables[1];
                    int frRow1 = tb1.Location.DataLocationTemplateRowStart - 1;
                    int rowCount1 = tb1.RowsValues.Count;
                    // Table 1 is collapsed before table 2 is looked at. When table 2 starts below
                    // table 1, RemoveDataRows moves its start as table 1's rows go, and tb2 is
                    // fetched afterwards so frRow2 uses the moved start.
                    if (!ctcoDNN)
                    {
                        for (int i = 1; i < rowCount1; i++)
                        {
                            sInfo01.Tables[1].RowsValues.RemoveAt(1);
                            RemoveDataRows(sView01, frRow1 + 1, 1, sInfo01);
                        }
                       
                        sView01.Cells[frRow1, idxCol_C].Text = "";
                        sView01.Cells[frRow1, idxCol_N].Value = "0";
                        sView01.Cells[frRow1, idxCol_T].Value = "0";
                        sView01.Cells[frRow1, idxCol_AH].Value = "0";
                        sView01.Cells[frRow1, idxCol_AP].Value = "";
                    }

                    for (int row = 0; row < tb1.RowsValues.Count; row++)
                    {
                        sView01.Cells[frRow1 + row, idxCol_C].Locked = !ctcoDNN;
                        sView01.Cells[frRow1 + row, idxCol_N].Locked = !ctcoDNN;
                        sView01.Cells[frRow1 + row, idxCol_T].Locked = !ctcoDNN;
                        sView01.Cells[frRow1 + row, idxCol_AH].Locked = !ctcoDNN;
                    }

                    // Table 2
                    HTKKCMCTableInfo tb2 = sInfo01.Tables[2];
                    int frRow2 = tb2.Location.DataLocationTemplateRowStart - 1;
                    int rowCount2 = tb2.RowsValues.Count;
                    if (!ctcoDSN)
                    {
                        for (int i = 1; i < rowCount2; i++)
                        {
                            sInfo01.Tables[2].RowsValues.RemoveAt(1);
                            RemoveDataRows(sView01, frRow2 + 1, 1, sInfo01);
                        }
                       
                        sView01.Cells[frRow2, idxCol_C].Text = "";
                        sView01.Cells[frRow2, idxCol_N].Value = "0";
                        sView01.Cells[frRow2, idxCol_T].Value = "0";
                        sView01.Cells[frRow2, idxCol_AH].Value = "0";
                        sView01.Cells[frRow2, idxCol_AP].Value = "";
                    }
                    
                    for (int row = 0; row < tb2.RowsValues.Count; row++)
                    {
                        sView01.Cells[frRow2 + row, idxCol_C].Locked = !ctcoDSN;
                        sView01.Cells[frRow2 + row, idxCol_N].Locked = !ctcoDSN;
                        sView01.Cells[frRow2 + row, idxCol_T].Locked = !ctcoDSN;
                        sView01.Cells[frRow2 + row, idxCol_AH].Locked = !ctcoDSN;
                    }
                }


                // Table 0
                HTKKCMCTableInfo tb0 = sInfo01.Tables[0];
                int frRow0 = tb0.Location.DataLocationTemplateRowStart - 1;
                // toRow0 is the table's start minus one plus its row count, which, for a 1-based
                // iRow, is the table's last data row.
                int toRow0 = tb0.Location.DataLocationTemplateRowStart - 1 + tb0.RowsValues.Count;

                if (iRow >= frRow0 && iRow <= toRow0)
                {
                    // A new D value invalidates both location columns, so L and P and their code
                    // columns AP and AQ are emptied to be chosen again.
                    if (iCol == idxCol_D + 1)
                    {
                        sView01.Cells[(int)iRow - 1, idxCol_L].Text = "";
                        sView01.Cells[(int)iRow - 1, idxCol_AP].Text = "";
                        sView01.Cells[(int)iRow - 1, idxCol_P].Text = "";
                        sView01.Cells[(int)iRow - 1, idxCol_AQ].Text = "";

                    }
                    // Changing G refills the location from the AT code of the same row. L and P
                    // are first unlocked and emptied, then locked again only for the parts found
                    // in the lookups, so a code with no match leaves them open for manual entry.
                    if (iCol == idxCol_G + 1)
                    {
                        string maNganh = sView01.Cells[(int)iRow - 1, idxCol_AT].Text;
                        string maTinhQuanHuyen = "";
                        string maTinh = "";
                        sView01.Cells[(int)iRow - 1, idxCol_L].Locked = false;
                        sView01.Cells[(int)iRow - 1, idxCol_P].Locked = false;

                        sView01.Cells[(int)iRow - 1, idxCol_L].Text = "";
                        sView01.Cells[(int)iRow - 1, idxCol_AP].Text = "";
                        sView01.Cells[(int)iRow - 1, idxCol_P].Text = "";
                        sView01.Cells[(int)iRow - 1, idxCol_AQ].Text = "";


                        if (maNganh.Length >= 5)
                        {
                            // The first three characters are looked up among the dicTinhTP values.
                            // The matching key is shown in L and the code is kept in AP. For
                            // "12300" only this lookup runs, and P stays open.
                            if (maNganh.Substring(3, 2).Equals("00"))
                            {
                                maTinhQuanHuyen = maNganh.Substring(0, 3);

                                foreach (KeyValuePair<string, string> tinh in HTKKWinDictionaryDiaDanh.dicTinhTP)
                                {
                                    if (tinh.Value.Equals(maTinhQuanHuyen))
                                    {
                                        sView01.Cells[(int)iRow - 1, idxCol_L].Text = tinh.Key;
                                        sView01.Cells[(int)iRow - 1, idxCol_L].Locked = true;
                                        sView01.Cells[(int)iRow - 1, idxCol_AP].Text = tinh.Value;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // For a code such as "12345", the prefix "123" fills L as above.
                                // The full code "12345" is then searched among the dicQuanHuyen
                                // keys to fill P and AQ.
                                maTinhQuanHuyen = maNganh.Substring(0, 3);
                                maTinh = maNganh;

                                foreach (KeyValuePair<string, string> tinh in HTKKWinDictionaryDiaDanh.dicTinhTP)
                                {
                                    if (tinh.Value.Equals(maTinhQuanHuyen))
                                    {
                                        sView01.Cells[(int)iRow - 1, idxCol_L].Text = tinh.Key;
                                        sView01.Cells[(int)iRow - 1, idxCol_L].Locked = true;
                                        sView01.Cells[(int)iRow - 1, idxCol_AP].Text = tinh.Value;
                                        break;
                                    }
                                }

                                Dictionary<string, string[]> dicQuanHuyenByTinhTP = HTKKWinDictionaryDiaDanh.dicQuanHuyenByTinhTP;
                                ComboBoxCellType cellTinh1 = new ComboBoxCellType();

                                // P becomes a combo box whose items are the list stored for the
                                // prefix in dicQuanHuyenByTinhTP, replacing its previous cell
                                // type. If the prefix has no entry, the indexer throws
                                // KeyNotFoundException and the catch skips the rest of the
                                // handler.
                                cellTinh1.Items = HTKKWinDictionaryDiaDanh.dicQuanHuyenByTinhTP[maTinhQuanHuyen];
                                sView01.Cells[(int)iRow - 1, idxCol_P].CellType = cellTinh1;
                                sView01.Cells[(int)iRow - 1, idxCol_P].Text = "";

                                // The search stops at the first matching key. When nothing
                                // matches, P stays empty and unlocked, with the new combo list
                                // available.
                                foreach (KeyValuePair<string, string> qh in HTKKWinDictionaryDiaDanh.dicQuanHuyen)
                                {
                                    if (qh.Key.Equals(maTinh))
                                    {
                                        sView01.Cells[(int)iRow - 1, idxCol_P].Text = qh.Value;
                                        sView01.Cells[(int)iRow - 1, idxCol_P].Locked = true;
                                        sView01.Cells[(int)iRow - 1, idxCol_AQ].Text = qh.Key;
                                        break;
                                    }
                                }

                            }

                        }





                    }
                    // Picking a new L invalidates the P choice, so P and its code AQ are emptied,
                    // while L's own code in AP is left as set.
                    if (iCol == idxCol_L + 1)
                    {
                        sView01.Cells[(int)iRow - 1, idxCol_P].Text = "";
                        sView01.Cells[(int)iRow - 1, idxCol_AQ].Text = "";
                    }

                    // Any text in column AL that HTKKFormater.IsNumber rejects is erased after the
                    // edit. KeyPress filters keys in the same column beforehand.
                    if (iCol == idxCol_AL + 1)
                    {
                        string txLaoDong = sView01.Cells[(int)iRow - 1, idxCol_AL].Text;
                        if (!HTKKFormater.IsNumber(txLaoDong))
                        {
                            sView01.Cells[(int)iRow - 1, idxCol_AL].Text = "";
                        }
                    }


                }

                // Loai To Khai
                if (iRow == CellId_ctLanThayThe[1] + 1 && iCol == CellId_ctLanThayThe[0] + 1)
                {
                    // The replacement count is normalised only for declaration type "T". If
                    // ConvertToInt yields 0, the cell is blanked; otherwise the converted number
                    // is written back, so "007" becomes "7" if ConvertToInt reads it as 7.
                    if (PeriodInfo.LoaiToKhai.Equals("T"))
                    {
                        string ctLanThayThe = sView01.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Text;
                        if (ConvertHelpers.ConvertToInt(ctLanThayThe) == 0)
                        {
                            sView01.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Text = "";
                        }
                        else
                        {
                            sView01.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Text = ConvertHelpers.ConvertToString(ConvertHelpers.ConvertToInt(ctLanThayThe));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region isValidDuLieuTK

        /// <summary>
        /// Returns false when Validate_0 leaves tab 0 pink, either because a rule failed or because
        /// it threw. The levelWarning loop runs after valid is decided, so its entries recolour
        /// tabs, tab 0 included, without changing the result.
        /// </summary>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            bool valid = true;
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

            // check validate
            if (winFpSpread.TabStrip[0].BackColor == Color.Pink) valid = false;


            // Check Color
            foreach (KeyValuePair<int, int> sheetLevel in levelWarning)
            {
                // The key is used as an index into TabStrip, and the value as the warning level
                // for that tab.
                int sheetIndex = sheetLevel.Key;
                int level = sheetLevel.Value;

                // Level 2 forces pink. Level 1 turns a white tab yellow; a tab already pink or
                // yellow keeps its colour. Every other level resets it to white.
                if (level == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (level == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else if (level != 1 && level != 2)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
            }

            return valid;
        }

        /// <summary>
        /// Re-checks every rule on sheet 0. Each checked cell first has its old mark removed with
        /// RemoveValidate and is then marked pink (error) or yellow (warning) with a message read
        /// from the sheet. Level records whether any pink mark was set and decides tab 0's colour
        /// at the end. Any exception is logged and turns tab 0 pink, so isValidDuLieuTK reports the
        /// sheet as invalid.
        /// </summary>
        private void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView01 = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo01 = ToKhaiInfo.SheetInfos[0];

                int Level = 0;

                // Message texts are read from cells E_15 to E_34 of the sheet itself. The variable
                // numbers do not follow the cell order: messageError13 comes from E_34, and
                // messageError20 to messageError24 come from E_29 to E_33.
                string messageError = HTKKFile.GetMessage(sView01, GeneralFunctions.ArrayCellId("E_15"));
                string messageError0 = HTKKFile.GetMessage(sView01, GeneralFunctions.ArrayCellId("E_16"));
                string messageError1 = HTKKFile.GetMessage(sView01, GeneralFunctions.ArrayCellId("E_17"));
                string messageError2 = HTKKFile.GetMessage(sView01, GeneralFunctions.ArrayCellId("E_18"));
                string messageError3 = HTKKFile.GetMessage(sView01, GeneralFunctions.ArrayCellId("E_19"));
                string messageError4 = HTKKFile.GetMessage(sView01, GeneralFunctions.ArrayCellId("E_20"));
                string messageError5 = HTKKFile.GetMessage(sView01, GeneralFunctions.ArrayCellId("E_21"));
                string messageError6 = HTKKFile.GetMessage(sView01, GeneralFunctions.ArrayCellId("E_22"));
                string messageError7 = HTKKFile.GetMessage(sView01, GeneralFunctions.ArrayCellId("E_23"));
                string messageError8 = HTKKFile.GetMessage(sView01, GeneralFunctions.ArrayCellId("E_24"));
                string messageError9 = HTKKFile.GetMessage(sView01, GeneralFunctions.ArrayCellId("E_25"));
                string messageError10 = HTKKFile.GetMessage(sView01, GeneralFunctions.ArrayCellId("E_26"));
                string messageError11 = HTKKFile.GetMessage(sView01, GeneralFunctions.ArrayCellId("E_27"));
                string messageError12 = HTKKFile.GetMessage(sView01, GeneralFunctions.ArrayCellId("E_28"));

                string messageError13 = HTKKFile.GetMessage(sView01, GeneralFunctions.ArrayCellId("E_34"));


                string messageError20 = HTKKFile.GetMessage(sView01, GeneralFunctions.ArrayCellId("E_29"));

                string messageError21 = HTKKFile.GetMessage(sView01, GeneralFunctions.ArrayCellId("E_30"));
                string messageError22 = HTKKFile.GetMessage(sView01, GeneralFunctions.ArrayCellId("E_31"));
                string messageError23 = HTKKFile.GetMessage(sView01, GeneralFunctions.ArrayCellId("E_32"));
                string messageError24 = HTKKFile.GetMessage(sView01, GeneralFunctions.ArrayCellId("E_33"));

                // Check Ct_thay_the
                if (PeriodInfo.LoaiToKhai.Equals("T"))
                {
                    // For declaration type "T", an empty count is an error. For any other type the
                    // cell is neither cleared nor checked here.
                    string ctLanThayThe = sView01.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Text;
                    HTKKFile.RemoveValidate(sView01, CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]);
                    if (ctLanThayThe.Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView01, CellId_ctLanThayThe[1], CellId_ctLanThayThe[0], messageError20);
                        Level = 2;
                    }
                }

                // Each of the four checkboxes is cast to bool, so all four must hold a boolean
                // before validation can get further.
                bool ctieu7a = (bool)sView01.Cells[CellId_ct7a[1], CellId_ct7a[0]].Value;
                bool ctieu7b = (bool)sView01.Cells[CellId_ct7b[1], CellId_ct7b[0]].Value;
                bool ctieu7c = (bool)sView01.Cells[CellId_ct7c[1], CellId_ct7c[0]].Value;
                bool ctieu7d = (bool)sView01.Cells[CellId_ct7d[1], CellId_ct7d[0]].Value;

                // Old marks on all four checkboxes are removed before the rules below decide
                // afresh.
                HTKKFile.RemoveValidate(sView01, CellId_ct7a[1], CellId_ct7a[0]);
                HTKKFile.RemoveValidate(sView01, CellId_ct7b[1], CellId_ct7b[0]);
                HTKKFile.RemoveValidate(sView01, CellId_ct7c[1], CellId_ct7c[0]);
                HTKKFile.RemoveValidate(sView01, CellId_ct7d[1], CellId_ct7d[0]);

                // At least one of 7a to 7d must be ticked. Otherwise all four are marked pink with
                // messageError and the sheet fails.
                if (ctieu7a == true || ctieu7b == true || ctieu7c == true || ctieu7d == true)
                {
                    // When at least one box is ticked, 7a and 7b must differ. Both ticked or both
                    // unticked gives a yellow warning on those two only, without raising Level.
                    // For example, 7d ticked alone leaves 7a and 7b both false and produces the
                    // warning.
                    if ((ctieu7a && ctieu7b) || (ctieu7a == false && ctieu7b == false))
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView01, CellId_ct7a[1], CellId_ct7a[0], messageError1);
                        HTKKFile.SetNodeBackGroundYellow(sView01, CellId_ct7b[1], CellId_ct7b[0], messageError1);
                    }
                }
                else
                {
                    HTKKFile.SetNodeBackGroundPink(sView01, CellId_ct7a[1], CellId_ct7a[0], messageError);
                    HTKKFile.SetNodeBackGroundPink(sView01, CellId_ct7b[1], CellId_ct7b[0], messageError);
                    HTKKFile.SetNodeBackGroundPink(sView01, CellId_ct7c[1], CellId_ct7c[0], messageError);
                    HTKKFile.SetNodeBackGroundPink(sView01, CellId_ct7d[1], CellId_ct7d[0], messageError);
                    Level = 2;
                }

                // With 7d ticked, every table 0 row is checked for eight required columns; each
                // empty one is marked pink with messageError20.
                if (ctieu7d)
                {
                    HTKKCMCTableInfo tb0 = sInfo01.Tables[0];
                    int frRow0 = tb0.Location.DataLocationTemplateRowStart - 1;

                    for (int row = 0; row < tb0.RowsValues.Count; row++)
                    {
                        string ctieu1a_Ct9 = sView01.Cells[frRow0 + row, idxCol_D].Text;
                        string ctieu1b_Ct10 = sView01.Cells[frRow0 + row, idxCol_G].Text;
                        string ctieu2_Ct11 = sView01.Cells[frRow0 + row, idxCol_L].Text;
                        string ctieu2_1_Ct12 = sView01.Cells[frRow0 + row, idxCol_P].Text;

                        string ctieu12a_Ct36 = sView01.Cells[frRow0 + row, idxCol_AE].Text;
                        string ctieu12b_Ct38 = sView01.Cells[frRow0 + row, idxCol_AL].Text;
                        string ctieu12c_Ct40 = sView01.Cells[frRow0 + row, idxCol_AN].Text;
                        string ctieu12d_Ct42 = sView01.Cells[frRow0 + row, idxCol_AO].Text;


                        // Old marks are removed row by row before checking, so a corrected cell
                        // loses its pink colour.
                        HTKKFile.RemoveValidate(sView01, frRow0 + row, idxCol_D);
                        HTKKFile.RemoveValidate(sView01, frRow0 + row, idxCol_G);
                        HTKKFile.RemoveValidate(sView01, frRow0 + row, idxCol_L);
                        HTKKFile.RemoveValidate(sView01, frRow0 + row, idxCol_P);
                        HTKKFile.RemoveValidate(sView01, frRow0 + row, idxCol_AE);
                        HTKKFile.RemoveValidate(sView01, frRow0 + row, idxCol_AL);
                        HTKKFile.RemoveValidate(sView01, frRow0 + row, idxCol_AN);
                        HTKKFile.RemoveValidate(sView01, frRow0 + row, idxCol_AO);

                        if (ctieu1a_Ct9.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView01, frRow0 + row, idxCol_D, messageError20);
                            Level = 2;
                        }

                        if (ctieu1b_Ct10.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView01, frRow0 + row, idxCol_G, messageError20);
                            Level = 2;
                        }

                        if (ctieu2_Ct11.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView01, frRow0 + row, idxCol_L, messageError20);
                            Level = 2;
                        }

                        if (ctieu2_1_Ct12.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView01, frRow0 + row, idxCol_P, messageError20);
                            Level = 2;
                        }

                        if (ctieu12a_Ct36.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView01, frRow0 + row, idxCol_AE, messageError20);
                            Level = 2;
                        }

                        if (ctieu12b_Ct38.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView01, frRow0 + row, idxCol_AL, messageError20);
                            Level = 2;
                        }
                        else
                        {
                            // A non-empty AL must pass HTKKFormater.IsNumber, else messageError21,
                            // and must not convert to 0, else messageError22. So "0" fails while
                            // "3" passes.
                            if (!HTKKFormater.IsNumber(ctieu12b_Ct38))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView01, frRow0 + row, idxCol_AL, messageError21);
                                Level = 2;
                            }
                            else
                            {
                                if (ConvertHelpers.ConvertToDouble(ctieu12b_Ct38) == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView01, frRow0 + row, idxCol_AL, messageError22);
                                    Level = 2;
                                }
                            }
                        }

                        if (ctieu12c_Ct40.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView01, frRow0 + row, idxCol_AN, messageError20);
                            Level = 2;
                        }

                        if (ctieu12d_Ct42.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView01, frRow0 + row, idxCol_AO, messageError20);
                            Level = 2;
                        }
                        else
                        {
                            // AO must parse as dd/MM/yyyy and fall no earlier than the 1900 lower
                            // bound, otherwise messageError23. A parsed date later than today gets
                            // messageError24. The comparison uses today's date at midnight, so a
                            // date equal to today passes and the following day fails.
                            DateTime end;
                            if (HTKKFormater.IsDateTime(ctieu12d_Ct42, "dd/MM/yyyy", out end) && end >= DateTime.ParseExact("01/01/1900", "dd/MM/yyyy", CultureInfo.InvariantCulture))
                            {
                                DateTime now = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                                if (end > now)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView01, frRow0 + row, idxCol_AO, messageError24);
                                    Level = 2;
                                }
                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundPink(sView01, frRow0 + row, idxCol_AO, messageError23);
                                Level = 2;
                            }
                        }



                    }
                }
                else
                {
                    // ButtonClick_0 collapses table 0 to one row when 7d is unticked, so only the
                    // first row's marks are removed here.
                    HTKKCMCTableInfo tb0 = sInfo01.Tables[0];
                    int frRow0 = tb0.Location.DataLocationTemplateRowStart - 1;

                    HTKKFile.RemoveValidate(sView01, frRow0, idxCol_D);
                    HTKKFile.RemoveValidate(sView01, frRow0, idxCol_G);
                    HTKKFile.RemoveValidate(sView01, frRow0, idxCol_L);
                    HTKKFile.RemoveValidate(sView01, frRow0, idxCol_P);
                    HTKKFile.RemoveValidate(sView01, frRow0, idxCol_AE);
                    HTKKFile.RemoveValidate(sView01, frRow0, idxCol_AL);
                    HTKKFile.RemoveValidate(sView01, frRow0, idxCol_AN);
                    HTKKFile.RemoveValidate(sView01, frRow0, idxCol_AO);
                }

                // CT_I

                HTKKCMCCellInfo ctNghiepNho = sInfo01.StaticCells.Find(cell => cell.Path == pathCtDoanhNghiepNho);
                HTKKCMCCellInfo ctSieuNghiepNho = sInfo01.StaticCells.Find(cell => cell.Path == pathCtDoanhSieuNghiepNho);

                bool ctcoDNN = (bool)sView01.Cells[ctNghiepNho.CellTemplate.RowIndex - 1, ctNghiepNho.CellTemplate.ColIndex - 1].Value;
                bool ctcoDSN = (bool)sView01.Cells[ctSieuNghiepNho.CellTemplate.RowIndex - 1, ctSieuNghiepNho.CellTemplate.ColIndex - 1].Value;

                // Marks on both CT_I boxes are cleared here. The both-ticked rule and the final
                // CT_II block may set them pink again.
                HTKKFile.RemoveValidate(sView01, ctNghiepNho.CellTemplate.RowIndex - 1, ctNghiepNho.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(sView01, ctSieuNghiepNho.CellTemplate.RowIndex - 1, ctSieuNghiepNho.CellTemplate.ColIndex - 1);

                // Ticking both options is an error, marked on both boxes with messageError0.
                if (ctcoDNN && ctcoDSN)
                {
                    HTKKFile.SetNodeBackGroundPink(sView01, ctNghiepNho.CellTemplate.RowIndex - 1, ctNghiepNho.CellTemplate.ColIndex - 1, messageError0);
                    HTKKFile.SetNodeBackGroundPink(sView01, ctSieuNghiepNho.CellTemplate.RowIndex - 1, ctSieuNghiepNho.CellTemplate.ColIndex - 1, messageError0);
                    Level = 2;
                }

                // CT_II
                for (int i = 1; i < sInfo01.Tables.Count; i++)
                {
                    // Each table from index 1 on is visited and dispatched by TableName. A table
                    // with any other name only has its marks removed.
                    HTKKCMCTableInfo tbI = sInfo01.Tables[i];
                    int frRowI = tbI.Location.DataLocationTemplateRowStart - 1;

                    for (int row = 0; row < tbI.RowsValues.Count; row++)
                    {
                        string ctieu3_Ct15 = sView01.Cells[frRowI + row, idxCol_C].Text;
                        string ctieu7a_Ct48 = sView01.Cells[frRowI + row, idxCol_AP].Text;
                        double ctieu8a_Ct50 = Convert.ToDouble(sView01.Cells[frRowI + row, idxCol_N].Value);
                        double ctieu8b_Ct52 = Convert.ToDouble(sView01.Cells[frRowI + row, idxCol_T].Value);
                        double ctieu8c_Ct54 = Convert.ToDouble(sView01.Cells[frRowI + row, idxCol_AH].Value);

                        // vuotNguong becomes true when at least one of T or AH is within its
                        // limit, so the limit errors are set only when both exceed. In the first
                        // Doanh_nghiep_nho branch, a T of 60,000,000,000 with an AH of
                        // 10,000,000,000 gives no error, because AH is within 20,000,000,000.
                        // Raising AH to 25,000,000,000 marks both cells.
                        bool vuotNguong = false;


                        HTKKFile.RemoveValidate(sView01, frRowI + row, idxCol_C);
                        HTKKFile.RemoveValidate(sView01, frRowI + row, idxCol_N);
                        HTKKFile.RemoveValidate(sView01, frRowI + row, idxCol_T);
                        HTKKFile.RemoveValidate(sView01, frRowI + row, idxCol_AH);


                        if (tbI.TableName.Equals("Doanh_nghiep_nho"))
                        {
                            // The required-value checks apply only while ct_a is ticked: C must
                            // not be empty, and N and AH must not be 0. T has no zero check.
                            if (ctcoDNN)
                            {
                                if (ctieu3_Ct15.Equals(""))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView01, frRowI + row, idxCol_C, messageError20);
                                    Level = 2;
                                }
                                if (ctieu8a_Ct50 == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView01, frRowI + row, idxCol_N, messageError20);
                                    Level = 2;
                                }
                                if (ctieu8c_Ct54 == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView01, frRowI + row, idxCol_AH, messageError20);
                                    Level = 2;
                                }
                            }

                            // The limit checks below run whether or not ct_a is ticked; a
                            // collapsed row reset to zeros passes them. Rows whose AP matches
                            // maLinhVuNN or maLinhVuCN allow N up to 100, T up to 50,000,000,000
                            // and AH up to 20,000,000,000. Other rows allow N up to 50, T up to
                            // 100,000,000,000 and AH up to 50,000,000,000.
                            if (ctieu7a_Ct48.Equals(maLinhVuNN) || ctieu7a_Ct48.Equals(maLinhVuCN))
                            {
                                if (ctieu8a_Ct50 > 100)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView01, frRowI + row, idxCol_N, messageError2);
                                    Level = 2;
                                }
                                if (ctieu8b_Ct52 <= 50000000000)
                                    vuotNguong = true;
                                if (ctieu8c_Ct54 <= 20000000000)
                                    vuotNguong = true;

                                if (!vuotNguong)
                                {
                                    if (ctieu8b_Ct52 > 50000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView01, frRowI + row, idxCol_T, messageError4);
                                        Level = 2;
                                    }
                                    if (ctieu8c_Ct54 > 20000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView01, frRowI + row, idxCol_AH, messageError6);
                                        Level = 2;
                                    }
                                }
                            }
                            else
                            {
                                if (ctieu8a_Ct50 > 50)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView01, frRowI + row, idxCol_N, messageError3);
                                    Level = 2;
                                }
                                if (ctieu8b_Ct52 <= 100000000000)
                                    vuotNguong = true;
                                if (ctieu8c_Ct54 <= 50000000000)
                                    vuotNguong = true;

                                if (!vuotNguong)
                                {
                                    if (ctieu8b_Ct52 > 100000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView01, frRowI + row, idxCol_T, messageError5);
                                        Level = 2;
                                    }
                                    if (ctieu8c_Ct54 > 50000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView01, frRowI + row, idxCol_AH, messageError7);
                                        Level = 2;
                                    }
                                }
                            }

                        }
                        else if (tbI.TableName.Equals("Doanh_nghiep_sieu_nho"))
                        {
                            // Doanh_nghiep_sieu_nho repeats the required-value checks for ct_b,
                            // then applies its own limits.
                            if (ctcoDSN)
                            {
                                if (ctieu3_Ct15.Equals(""))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView01, frRowI + row, idxCol_C, messageError20);
                                    Level = 2;
                                }
                                if (ctieu8a_Ct50 == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView01, frRowI + row, idxCol_N, messageError20);
                                    Level = 2;
                                }
                                if (ctieu8c_Ct54 == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView01, frRowI + row, idxCol_AH, messageError20);
                                    Level = 2;
                                }
                            }

                            // N above 10 is an error for every row of this table, whatever AP
                            // holds.
                            if (ctieu8a_Ct50 > 10)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView01, frRowI + row, idxCol_N, messageError8);
                                Level = 2;
                            }

                            // For the two AP codes, T and AH must both exceed 3,000,000,000 to be
                            // marked. For other codes, T must exceed 10,000,000,000 and AH
                            // 3,000,000,000. The AH error uses messageError11 in both branches.
                            if (ctieu7a_Ct48.Equals(maLinhVuNN) || ctieu7a_Ct48.Equals(maLinhVuCN))
                            {
                                if (ctieu8b_Ct52 <= 3000000000)
                                    vuotNguong = true;
                                if (ctieu8c_Ct54 <= 3000000000)
                                    vuotNguong = true;

                                if (!vuotNguong)
                                {
                                    if (ctieu8b_Ct52 > 3000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView01, frRowI + row, idxCol_T, messageError9);
                                        Level = 2;
                                    }
                                    if (ctieu8c_Ct54 > 3000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView01, frRowI + row, idxCol_AH, messageError11);
                                        Level = 2;
                                    }
                                }
                            }
                            else
                            {
                                if (ctieu8b_Ct52 <= 10000000000)
                                    vuotNguong = true;
                                if (ctieu8c_Ct54 <= 3000000000)
                                    vuotNguong = true;

                                if (!vuotNguong)
                                {
                                    if (ctieu8b_Ct52 > 10000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView01, frRowI + row, idxCol_T, messageError10);
                                        Level = 2;
                                    }
                                    if (ctieu8c_Ct54 > 3000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView01, frRowI + row, idxCol_AH, messageError11);
                                        Level = 2;
                                    }
                                }
                            }
                        }
                    }
                }

                // The last rule requires exactly one of two groups to be in use. levelFirstAmTinh
                // is set when either CT_I box is ticked, and levelFirstBinhThuong when any of the
                // listed column D checkboxes is ticked.
                bool levelFirstBinhThuong = false;
                bool levelFirstAmTinh = false;

                if (ctcoDNN || ctcoDSN)
                    levelFirstAmTinh = true;

                HTKKCMCCellInfo ctIIa = sInfo01.StaticCells.Find(cell => cell.Path == pathCTII_a);
                // The offset between the anchor cell's current 1-based row and row 82, the first
                // entry of the list below. If rows removed above the anchor have moved it to row
                // 80, the offset is -2, and list row 82 maps to sheet row 82 - 1 - 2 = 79.
                int ctIIaRowIdx = ctIIa.CellTemplate.RowIndex - 82;
                // Forty-four row numbers, from 82 to 168 in steps of two. Each names a 1-based row
                // whose column D cell must hold a boolean, since it is cast below.
                string lstRow = "82~84~86~88~90~92~94~96~98~100~102~104~106~108~110~112~114~116~118~120~122~124~126~128~130~132~134~136~138~140~142~144~146~148~150~152~154~156~158~160~162~164~166~168";
                string[] arrRow = lstRow.Split('~');

                // The scan stops at the first ticked box, because one is enough to put this group
                // in use.
                for (int row = 0; row < arrRow.Length; row++)
                {
                    bool ctieu1a = (bool)sView01.Cells[ConvertHelpers.ConvertToInt(arrRow[row]) - 1 + ctIIaRowIdx, idxCol_D].Value;
                    if (ctieu1a)
                    {
                        levelFirstBinhThuong = true;
                        break;
                    }
                }

                // Both groups in use: messageError13 is set on the two CT_I boxes and on all 44
                // column D cells.
                if (levelFirstBinhThuong && levelFirstAmTinh)
                {
                    HTKKFile.SetNodeBackGroundPink(sView01, ctNghiepNho.CellTemplate.RowIndex - 1, ctNghiepNho.CellTemplate.ColIndex - 1, messageError13);
                    HTKKFile.SetNodeBackGroundPink(sView01, ctSieuNghiepNho.CellTemplate.RowIndex - 1, ctSieuNghiepNho.CellTemplate.ColIndex - 1, messageError13);
                    for (int row = 0; row < arrRow.Length; row++)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView01, ConvertHelpers.ConvertToInt(arrRow[row]) - 1 + ctIIaRowIdx, idxCol_D, messageError13);
                    }


                    Level = 2;
                }
                else if (levelFirstBinhThuong || levelFirstAmTinh)
                {
                    // Exactly one group in use: marks on the column D cells are removed, and the
                    // CT_I boxes keep whatever the earlier rules set.
                    for (int row = 0; row < arrRow.Length; row++)
                    {
                        HTKKFile.RemoveValidate(sView01, ConvertHelpers.ConvertToInt(arrRow[row]) - 1 + ctIIaRowIdx, idxCol_D);
                    }
                }
                else
                {
                    // Neither group in use: messageError12 is set on the two CT_I boxes and on all
                    // 44 column D cells.
                    HTKKFile.SetNodeBackGroundPink(sView01, ctNghiepNho.CellTemplate.RowIndex - 1, ctNghiepNho.CellTemplate.ColIndex - 1, messageError12);
                    HTKKFile.SetNodeBackGroundPink(sView01, ctSieuNghiepNho.CellTemplate.RowIndex - 1, ctSieuNghiepNho.CellTemplate.ColIndex - 1, messageError12);
                    for (int row = 0; row < arrRow.Length; row++)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView01, ConvertHelpers.ConvertToInt(arrRow[row]) - 1 + ctIIaRowIdx, idxCol_D, messageError12);
                    }


                    Level = 2;
                }


                // Tab 0's colour is the summary that isValidDuLieuTK reads. It turns pink when any
                // rule above set Level to 2.
                if (Level == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (Level == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // The tab is turned pink after logging, so an exception counts as a failed
                // validation.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                winFpSpread.TabStrip[0].BackColor = Color.Pink;

            }
        }

        #endregion

        /// <summary>
        /// Deletes rowCount sheet rows starting at the 0-based frRow and updates the model's
        /// recorded positions to match. The callers in this class remove the matching entry from
        /// RowsValues themselves before calling.
        /// </summary>
        public static void RemoveDataRows(SheetView sView, int frRow, int rowCount, HTKKCMCSheetInfo sInfo)
        {
            // Any exception is swallowed without logging, and the table and static-cell updates
            // after the failing call are skipped.
            try
            {
                // A count of zero or less does nothing.
                if (rowCount <= 0) return;
                sView.Rows.Remove(frRow, rowCount);
                // remove các row cách 1 khoản = rowCount
                foreach (HTKKCMCTableInfo tableInfo in sInfo.Tables)
                {
                    // DataLocationTemplateRowStart is 1-based, so frRow + 1 is the removed row's
                    // 1-based number, and only tables starting strictly below it get Increment.
                    // Removing sheet row 40 (1-based 41) calls Increment(-1) on a table starting
                    // at 45, while the table that contains the removed row keeps its start.
                    if (tableInfo.Location.DataLocationTemplateRowStart > (frRow + 1))
                    {
                        tableInfo.Increment(rowCount * -1);
                    }
                }
                // remove cac vi tri dac biet co truy van truc tiep san sview
                sInfo.IncrementStaticCell(frRow, rowCount * -1);
            }
            catch (Exception)
            {
            }
        }

        #region FinishImportXML

        public void FinishImportXML(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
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

        #region Controls Events

        /// <summary>
        /// Limits keystrokes in the staff-count column of table 0 and in the replacement-count
        /// cell, using 0-based indexes. toRow_Table0 is the last data row itself, unlike the range
        /// in CellChange_0.
        /// </summary>
        public void KeyPress(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
        {
            try
            {
                // Only keystrokes on sheet 0 are examined; idxRow and idxCol arrive 0-based and
                // are compared with the 0-based table range and cell id.
                if (idxSheet == 0)
                {
                    SheetView sView01 = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo sInfo01 = ToKhaiInfo.SheetInfos[0];

                    // ThamChieu Table
                    HTKKCMCTableInfo tb0 = sInfo01.Tables[0];
                    int fromRow_Table0 = tb0.Location.DataLocationTemplateRowStart - 1;
                    int toRow_Table0 = tb0.Location.DataLocationTemplateRowStart - 1 + tb0.RowsValues.Count - 1;

                    if (idxRow >= fromRow_Table0 && idxRow <= toRow_Table0)
                    {
                        // The AL column and the replacement-count cell both pass the event to
                        // GeneralFunctions.CompareKeycode with the same mode argument, 1.
                        if (idxCol == idxCol_AL)
                        {
                            GeneralFunctions.CompareKeycode(e, 1);
                        }
                    }

                    if (idxRow == CellId_ctLanThayThe[1] && idxCol == CellId_ctLanThayThe[0])
                    {
                        GeneralFunctions.CompareKeycode(e, 1);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs and then rethrows, so the exception reaches the caller, unlike
                // ButtonClick_0 and CellChange_0, which only log.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        #endregion
    }
}
