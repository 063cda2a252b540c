/*
 * Drives sheet 0 of a FarPoint spread and keeps it in step with the model in
 * ToKhaiInfo.SheetInfos[0]. Table 0 is gated by the boolean cell D_53, and tables 1 and 2 by two
 * static boolean cells found by XML path. AutoBindData_0 sets locks from stored values,
 * ButtonClick_0 handles clicks in zero-based coordinates, and CellChange_0 handles edits in
 * one-based ones, writing '#'-joined key formulas into column AJ. FinishImportXML splits those AJ
 * keys back into their columns. isValidDuLieuTK runs Validate_0, which colours cells and tab 0,
 * then reads that colour.
 */
#pragma warning disable 0168
#pragma warning disable 0169
#pragma warning disable 0219
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Windows.Forms;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Drawing;
using FarPoint;
using FarPoint.Win.Spread;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Keeps no per-sheet state of its own: every handler re-reads the boolean cells from sheet 0
    /// on each call and re-finds the static cells in sInfo. The sheet values are therefore what
    /// decides locking and validation, so tests must set cell values rather than fields.
    /// </summary>
    public class Ct08TaxForm
    {
        bool iflag = false;
        /// <summary>
        /// Returns the iflag field, which starts false; callers read it through this method rather
        /// than the field.
        /// </summary>
        public bool IFlag()
        {
            return iflag;
        }

        /// <summary>
        /// Path of a static cell looked up in sInfo.StaticCells; that cell's CellTemplate row and
        /// column are one-based, so each use subtracts 1 before indexing sheet 0. Changing the path
        /// without the template makes Find return no match and the following CellTemplate access
        /// throw inside the handler's catch.
        /// </summary>
        private string pathCtDoanhNghiepNho = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CT08/CT_I/ct_a"; //cell doanh nghiep nho
        private string pathCtDoanhSieuNghiepNho = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CT08/CT_I/ct_b"; //cell doanh nghiep sieu nho
        /// <summary>
        /// Only the RowIndex of this static cell is used, as the anchor of the block of boolean
        /// cells in column D that Validate_0 scans.
        /// </summary>
        private string pathCTII_a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CT08/CT_II/ct_a"; //hoat dong kinh doanh
        /// <summary>
        /// These codes are compared for equality with the column AH text of tables 1 and 2 in
        /// Validate_0: a row whose AH equals maLinhVuNN or maLinhVuCN gets one set of thresholds,
        /// any other text gets the other set.
        /// </summary>
        private string maLinhVuNN = "II.1"; //ma linh vuc nong nghiep
        private string maLinhVuCN = "I.a1"; //ma linh vuc cong nghiep
        private string maLinhVuTM = "I.a2"; //ma linh vuc thuong mai


        /// <summary>
        /// ArrayCellId turns a letter_row name into an int array that this class indexes as [1] for
        /// the row and [0] for the column, passing both straight to sheet Cells. ButtonClick_0
        /// compares them directly with its zero-based click coordinates.
        /// </summary>
        private static string cellId_ct7a  = "D_47"; //doanh nghiep nho
        /// <summary>
        /// Recomputed on every read; nothing is cached, so changing the string field changes every
        /// later lookup.
        /// </summary>
        private static int[] CellId_ct7a { get { return GeneralFunctions.ArrayCellId(cellId_ct7a); } }

        private static string cellId_ct7b = "D_49"; //doanh nghiep sieu nho
        private static int[] CellId_ct7b { get { return GeneralFunctions.ArrayCellId(cellId_ct7b); } }

        private static string cellId_ct7c = "D_51"; //hoat dong kinh doanh co phat sinh hang hoa voi ca nhan ngoai nganh
        private static int[] CellId_ct7c { get { return GeneralFunctions.ArrayCellId(cellId_ct7c); } }

        /// <summary>
        /// The boolean in this cell decides whether table 0 rows are editable and whether
        /// Validate_0 checks them as mandatory; when it is false the table is cut back to one blank
        /// row.
        /// </summary>
        private static string cellId_ct7d = "D_53"; //ca nhan khai thue thu nhap
        private static int[] CellId_ct7d { get { return GeneralFunctions.ArrayCellId(cellId_ct7d); } }

        #region khoi tao bien cho cac cot cua table 1
        /// <summary>
        /// Each property turns a column letter into the zero-based column used with sheet Cells by
        /// subtracting 1 from ColumnLettersToIndex. CellChange_0 adds the 1 back when comparing
        /// with its one-based column numbers.
        /// </summary>
        private int idxCol_C
        {
            get { return "C".ColumnLettersToIndex() - 1; }
        }
        private int idxCol_D
        {
            get { return "D".ColumnLettersToIndex() - 1; }
        }
        private int idxCol_G
        {
            get { return "G".ColumnLettersToIndex() - 1; }
        }
        private int idxCol_L
        {
            get { return "L".ColumnLettersToIndex() - 1; }
        }
        private int idxCol_I
        {
            get { return "I".ColumnLettersToIndex() - 1; }
        }
        private int idxCol_O
        {
            get { return "O".ColumnLettersToIndex() - 1; }
        }
        private int idxCol_V
        {
            get { return "V".ColumnLettersToIndex() - 1; }
        }
        private int idxCol_AM
        {
            get { return "AM".ColumnLettersToIndex() - 1; }
        }
        private int idxCol_P
        {
            get { return "P".ColumnLettersToIndex() - 1; }
        }
        private int idxCol_N
        {
            get { return "N".ColumnLettersToIndex() - 1; }
        }
        private int idxCol_R
        {
            get { return "R".ColumnLettersToIndex() - 1; }
        }
        private int idxCol_T
        {
            get { return "T".ColumnLettersToIndex() - 1; }
        }
        private int idxCol_W
        {
            get { return "W".ColumnLettersToIndex() - 1; }
        }
        private int idxCol_AB
        {
            get { return "AB".ColumnLettersToIndex() - 1; }
        }
        private int idxCol_AH
        {
            get { return "AH".ColumnLettersToIndex() - 1; }
        }
        private int idxCol_AI
        {
            get { return "AI".ColumnLettersToIndex() - 1; }
        }
        private int idxCol_AJ
        {
            get { return "AJ".ColumnLettersToIndex() - 1; }
        }
        private int idxCol_AK
        {
            get { return "AK".ColumnLettersToIndex() - 1; }
        }
        private int idxCol_AL
        {
            get { return "AL".ColumnLettersToIndex() - 1; }
        }
        
        #endregion

        public void PreBindData(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
              TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Applies cell locks for all three tables from the boolean values already stored in sheet
        /// 0, without changing any data. It edits only the given SheetView, reading row counts and
        /// start rows from the model, so the model and sheet must already agree on how many rows
        /// each table has.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Assumes the sheet model has at least three tables; a smaller list makes
                // Tables[2] throw, which the catch logs after the earlier tables have already been
                // locked.
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                // Unboxing the cell Value to bool throws if the cell holds null or a non-bool, so
                // a missing value ends the whole method in the catch.
                bool flag_ct7d = (bool)sView.Cells[CellId_ct7d[1], CellId_ct7d[0]].Value;

                HTKKCMCTableInfo t1 = sInfo.Tables[0];
                // Template rows are one-based, hence the minus one; table rows then follow on
                // consecutive sheet rows, one per entry in RowsValues.
                int t1_row_start = t1.Location.DataLocationTemplateRowStart - 1;
                for (int idx = 0; idx < t1.RowsValues.Count; idx++)
                {
                    // A true flag unlocks the row's input columns D, G, L, P and W; a false flag
                    // locks them.
                    sView.Cells[t1_row_start + idx, idxCol_D].Locked = !flag_ct7d;
                    sView.Cells[t1_row_start + idx, idxCol_G].Locked = !flag_ct7d;
                    sView.Cells[t1_row_start + idx, idxCol_L].Locked = !flag_ct7d;
                    sView.Cells[t1_row_start + idx, idxCol_P].Locked = !flag_ct7d;
                    sView.Cells[t1_row_start + idx, idxCol_W].Locked = !flag_ct7d;
                    // Column AL holds the row's location code; its fourth and fifth characters
                    // decide how L and P are locked below.
                    string vt = sView.Cells[t1_row_start + idx, idxCol_AL].Text;
                    // Both columns are first set unlocked so that a code too short to inspect
                    // leaves them editable.
                    sView.Cells[t1_row_start + idx, idxCol_L].Locked = false;
                    sView.Cells[t1_row_start + idx, idxCol_P].Locked = false;
                    // The length check keeps Substring(3, 2) from throwing on codes shorter than
                    // five characters.
                    if (vt.Length >= 5)
                    {
                        // Example: AL "12300" has "00" at positions 3 and 4, so only L is locked;
                        // AL "12345" locks both L and P.
                        if (vt.Substring(3, 2).Equals("00"))
                        {
                            sView.Cells[t1_row_start + idx, idxCol_L].Locked = true;
                        }
                        else
                        {
                            sView.Cells[t1_row_start + idx, idxCol_L].Locked = true;
                            sView.Cells[t1_row_start + idx, idxCol_P].Locked = true;
                        }
                    }
                }

                // The two static cells are found by exact path match; their checked states gate
                // tables 1 and 2 respectively.
                HTKKCMCCellInfo cel_doanh_nghiep_nho = sInfo.StaticCells.Find(
                (cell) => cell.Path == pathCtDoanhNghiepNho);
                HTKKCMCCellInfo cel_doanh_sieu_nghiep_nho = sInfo.StaticCells.Find(
                    (cell) => cell.Path == pathCtDoanhSieuNghiepNho);
                bool flag_doanh_nghiep_nho = (bool)sView.Cells[cel_doanh_nghiep_nho.CellTemplate.RowIndex - 1, cel_doanh_nghiep_nho.CellTemplate.ColIndex - 1].Value;
                bool flag_doanh_sieu_nghiep_nho = (bool)sView.Cells[cel_doanh_sieu_nghiep_nho.CellTemplate.RowIndex - 1, cel_doanh_sieu_nghiep_nho.CellTemplate.ColIndex - 1].Value;
                
                HTKKCMCTableInfo t2 = sInfo.Tables[1];
                int t2_row_start = t2.Location.DataLocationTemplateRowStart - 1;
                for (int idx = 0; idx < t2.RowsValues.Count; idx++)
                {
                    // Table 1 columns C, N, T and AB are editable only while the first static cell
                    // is true.
                    sView.Cells[t2_row_start + idx, idxCol_C].Locked = !flag_doanh_nghiep_nho;
                    sView.Cells[t2_row_start + idx, idxCol_N].Locked = !flag_doanh_nghiep_nho;
                    sView.Cells[t2_row_start + idx, idxCol_T].Locked = !flag_doanh_nghiep_nho;
                    sView.Cells[t2_row_start + idx, idxCol_AB].Locked = !flag_doanh_nghiep_nho;
                }

                HTKKCMCTableInfo t3 = sInfo.Tables[2];
                int t3_row_start = t3.Location.DataLocationTemplateRowStart - 1;
                for (int idx = 0; idx < t3.RowsValues.Count; idx++)
                {
                    // Table 2 uses the same four columns as table 1 but follows the second static
                    // cell.
                    sView.Cells[t3_row_start + idx, idxCol_C].Locked = !flag_doanh_sieu_nghiep_nho;
                    sView.Cells[t3_row_start + idx, idxCol_N].Locked = !flag_doanh_sieu_nghiep_nho;
                    sView.Cells[t3_row_start + idx, idxCol_T].Locked = !flag_doanh_sieu_nghiep_nho;
                    sView.Cells[t3_row_start + idx, idxCol_AB].Locked = !flag_doanh_sieu_nghiep_nho;
                }
            }
            catch (Exception ex)
            {
                // Locks applied before the failure stay in place; the error is only logged.
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles a click on sheet 0 at zero-based idxRow and idxCol. A click on D_53 or on either
        /// static boolean cell trims the matching table to one row when its value is false, clears
        /// that row and relocks the table. Checking one static cell sets the other to false, so at
        /// most one of them stays true through this path.
        /// </summary>
        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Clicks on any other sheet are ignored, because all coordinates here refer to
                // sheet 0.
                if (winFpSpread.ActiveSheetIndex != 0) return;

                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                FarPoint.Win.Spread.SheetView sheet0 = winFpSpread.Sheets[0];
                // Read once before any branch; the value read here is the one used for trimming
                // and locking table 0.
                bool flag_ct7d = (bool)sheet0.Cells[CellId_ct7d[1], CellId_ct7d[0]].Value;

                // CellId_ct7d holds sheet indices directly, so it is compared with the zero-based
                // click position without adjustment.
                if (idxRow == CellId_ct7d[1] && idxCol == CellId_ct7d[0])
                {
                    // c7d
                    HTKKCMCTableInfo t1 = sInfo.Tables[0];
                    int t1_start_row_num = t1.Location.DataLocationTemplateRowStart - 1;
                    int t1_size = t1.RowsValues.Count;
                    // When the flag is false, every row except the first is removed from both the
                    // model and the sheet, and the first row is blanked.
                    if (!flag_ct7d)
                    {
                        // Each pass removes model entry 1 and sheet row start+1, so the next
                        // surplus row moves into that slot. Example: 4 rows give 3 passes and
                        // leave row 0 only. Model and sheet must shrink together so later row
                        // counts still match.
                        for (int i = 1; i < t1_size; i++)
                        {
                            sInfo.Tables[0].RowsValues.RemoveAt(1);
                            RemoveDataRows(sheet0, t1_start_row_num + 1, 1, sInfo);
                        }
                        // The first row cannot be removed, so its visible and hidden columns are
                        // emptied instead.
                        sheet0.Cells[t1_start_row_num, idxCol_D].Text = "";
                        sheet0.Cells[t1_start_row_num, idxCol_G].Text = "";
                        sheet0.Cells[t1_start_row_num, idxCol_L].Value = "";
                        sheet0.Cells[t1_start_row_num, idxCol_P].Value = "";
                        sheet0.Cells[t1_start_row_num, idxCol_W].Value = "";
                        sheet0.Cells[t1_start_row_num, idxCol_AH].Value = "";
                        sheet0.Cells[t1_start_row_num, idxCol_AI].Value = "";
                        // "####" is what the AJ key formula from CellChange_0 yields when its four
                        // joined parts are all empty, so the reset row carries the same empty key.
                        sheet0.Cells[t1_start_row_num, idxCol_AJ].Value = "####";
                        sheet0.Cells[t1_start_row_num, idxCol_AK].Value = "";
                        sheet0.Cells[t1_start_row_num, idxCol_AL].Value = "";
                    }

                    // After trimming, RowsValues.Count is 1, so only the first row is relocked;
                    // when the flag is true every existing row is unlocked.
                    for (int i = 0; i < t1.RowsValues.Count; i++)
                    {
                        sheet0.Cells[t1_start_row_num + i, idxCol_D].Locked = !flag_ct7d;
                        sheet0.Cells[t1_start_row_num + i, idxCol_G].Locked = !flag_ct7d;
                        sheet0.Cells[t1_start_row_num + i, idxCol_L].Locked = !flag_ct7d;
                        sheet0.Cells[t1_start_row_num + i, idxCol_P].Locked = !flag_ct7d;
                        sheet0.Cells[t1_start_row_num + i, idxCol_W].Locked = !flag_ct7d;
                    }
                }

                // The positions are re-read here because RemoveDataRows above may have shifted
                // static cells upward.
                HTKKCMCCellInfo cel_doanh_nghiep_nho = sInfo.StaticCells.Find(
                (cell) => cell.Path == pathCtDoanhNghiepNho);
                HTKKCMCCellInfo cel_doanh_sieu_nghiep_nho = sInfo.StaticCells.Find(
                    (cell) => cell.Path == pathCtDoanhSieuNghiepNho);
                // Both values are read before either branch writes, so a write to one cell below
                // is not seen by the other local.
                bool flag_doanh_nghiep_nho = (bool)winFpSpread.Sheets[0].Cells[cel_doanh_nghiep_nho.CellTemplate.RowIndex - 1, cel_doanh_nghiep_nho.CellTemplate.ColIndex - 1].Value;
                bool flag_doanh_sieu_nghiep_nho = (bool)winFpSpread.Sheets[0].Cells[cel_doanh_sieu_nghiep_nho.CellTemplate.RowIndex - 1, cel_doanh_sieu_nghiep_nho.CellTemplate.ColIndex - 1].Value;

                // Static cell templates are one-based, so they are lowered by one to match the
                // zero-based click coordinates.
                if (idxRow == cel_doanh_nghiep_nho.CellTemplate.RowIndex - 1
                    && idxCol == cel_doanh_nghiep_nho.CellTemplate.ColIndex - 1)
                {
                    //a73a
                    if (flag_doanh_nghiep_nho)
                    {
                        // Checking this cell forces the other static cell to false; the local
                        // flag_doanh_sieu_nghiep_nho keeps the value read earlier.
                        winFpSpread.Sheets[0].Cells[cel_doanh_sieu_nghiep_nho.CellTemplate.RowIndex - 1, cel_doanh_sieu_nghiep_nho.CellTemplate.ColIndex - 1].Value = false;
                    }

                    HTKKCMCTableInfo t2 = sInfo.Tables[1];
                    int my_start_row_num = t2.Location.DataLocationTemplateRowStart - 1;
                    int my_size = t2.RowsValues.Count;

                    // Same trim-and-reset pattern as table 0, applied to table 1 with its own
                    // start row.
                    if (!flag_doanh_nghiep_nho)
                    {
                        for (int i = 1; i < my_size; i++)
                        {
                            sInfo.Tables[1].RowsValues.RemoveAt(1);
                            RemoveDataRows(sheet0, my_start_row_num + 1, 1, sInfo);
                        }
                        sheet0.Cells[my_start_row_num, idxCol_C].Text = "";
                        // Numeric columns are reset to "0" instead of empty, so Validate_0
                        // converts them to 0 rather than failing on blank text.
                        sheet0.Cells[my_start_row_num, idxCol_N].Value = "0";
                        sheet0.Cells[my_start_row_num, idxCol_T].Value = "0";
                        sheet0.Cells[my_start_row_num, idxCol_AB].Value = "0";
                        sheet0.Cells[my_start_row_num, idxCol_AH].Value = "";
                        // "##" matches the table 1 and 2 key formula "#"&AH&"#"&C with both parts
                        // empty.
                        sheet0.Cells[my_start_row_num, idxCol_AJ].Value = "##";
                    }
                    
                    // With the flag false the loop runs once, locking the blanked first row.
                    for (int i = 0; i < t2.RowsValues.Count; i++)
                    {
                        sheet0.Cells[my_start_row_num + i, idxCol_C].Locked = !flag_doanh_nghiep_nho;
                        sheet0.Cells[my_start_row_num + i, idxCol_N].Locked = !flag_doanh_nghiep_nho;
                        sheet0.Cells[my_start_row_num + i, idxCol_T].Locked = !flag_doanh_nghiep_nho;
                        sheet0.Cells[my_start_row_num + i, idxCol_AB].Locked = !flag_doanh_nghiep_nho;
                    }
                }

                // Mirror of the branch above for the second static cell and table 2.
                if (idxRow == cel_doanh_sieu_nghiep_nho.CellTemplate.RowIndex - 1
                    && idxCol == cel_doanh_sieu_nghiep_nho.CellTemplate.ColIndex - 1)
                {
                    //a73b
                    if (flag_doanh_sieu_nghiep_nho)
                    {
                        // Checking this cell clears the first static cell, keeping the two choices
                        // exclusive when set from this handler.
                        winFpSpread.Sheets[0].Cells[cel_doanh_nghiep_nho.CellTemplate.RowIndex - 1, cel_doanh_nghiep_nho.CellTemplate.ColIndex - 1].Value = false;
                    }
                    HTKKCMCTableInfo t3 = sInfo.Tables[2];
                    int my_start_row_num = t3.Location.DataLocationTemplateRowStart - 1;
                    int my_size = t3.RowsValues.Count;
                    
                    // Unlike the click on the first cell, this branch leaves table 1 untouched;
                    // only table 2 is trimmed and relocked.
                    if (!flag_doanh_sieu_nghiep_nho)
                    {
                        for (int i = 1; i < my_size; i++)
                        {
                            sInfo.Tables[2].RowsValues.RemoveAt(1);
                            RemoveDataRows(sheet0, my_start_row_num + 1, 1, sInfo);
                        }
                        sheet0.Cells[my_start_row_num, idxCol_C].Text = "";
                        sheet0.Cells[my_start_row_num, idxCol_N].Value = "0";
                        sheet0.Cells[my_start_row_num, idxCol_T].Value = "0";
                        sheet0.Cells[my_start_row_num, idxCol_AB].Value = "0";
                        sheet0.Cells[my_start_row_num, idxCol_AH].Value = "";
                        sheet0.Cells[my_start_row_num, idxCol_AJ].Value = "##";
                    }
                    for (int i = 0; i < t3.RowsValues.Count; i++)
                    {
                        sheet0.Cells[my_start_row_num + i, idxCol_C].Locked = !flag_doanh_sieu_nghiep_nho;
                        sheet0.Cells[my_start_row_num + i, idxCol_N].Locked = !flag_doanh_sieu_nghiep_nho;
                        sheet0.Cells[my_start_row_num + i, idxCol_T].Locked = !flag_doanh_sieu_nghiep_nho;
                        sheet0.Cells[my_start_row_num + i, idxCol_AB].Locked = !flag_doanh_sieu_nghiep_nho;
                    }
                }
                
            }

            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles an edited cell at one-based iRow and iCol, as the template comparisons without
        /// adjustment and the iRow - 1 cell accesses show. It keeps table 1 and 2 state in line
        /// with the static boolean cells, fills province and district columns of table 0 from the
        /// location code in AL, and rewrites the AJ key formulas that FinishImportXML later splits.
        /// </summary>
        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Edits on sheets other than sheet 0 are ignored.
                if (winFpSpread.ActiveSheetIndex != 0) return;

                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                FarPoint.Win.Spread.SheetView sheet0 = winFpSpread.Sheets[0];

                HTKKCMCCellInfo cel_doanh_nghiep_nho = sInfo.StaticCells.Find(
                (cell) => cell.Path == pathCtDoanhNghiepNho);
                HTKKCMCCellInfo cel_doanh_sieu_nghiep_nho = sInfo.StaticCells.Find(
                    (cell) => cell.Path == pathCtDoanhSieuNghiepNho);
                // Casting each cell Value to bool throws when the cell is null, which ends the
                // handler in the catch before any table is touched.
                bool flag_doanh_nghiep_nho = (bool)winFpSpread.Sheets[0].Cells[cel_doanh_nghiep_nho.CellTemplate.RowIndex - 1, cel_doanh_nghiep_nho.CellTemplate.ColIndex - 1].Value;
                bool flag_doanh_sieu_nghiep_nho = (bool)winFpSpread.Sheets[0].Cells[cel_doanh_sieu_nghiep_nho.CellTemplate.RowIndex - 1, cel_doanh_sieu_nghiep_nho.CellTemplate.ColIndex - 1].Value;
                
                // B7a b2
                if ((iRow == cel_doanh_nghiep_nho.CellTemplate.RowIndex && iCol == cel_doanh_nghiep_nho.CellTemplate.ColIndex)
                     || (iRow == cel_doanh_sieu_nghiep_nho.CellTemplate.RowIndex && iCol == cel_doanh_sieu_nghiep_nho.CellTemplate.ColIndex))
                {
                    //a73a
                    HTKKCMCTableInfo t2 = sInfo.Tables[1];
                    int my_start_row_num = t2.Location.DataLocationTemplateRowStart - 1;
                    int my_size = t2.RowsValues.Count;

                    // When the first static cell is false, table 1 is cut back to its first row
                    // and that row is reset.
                    if (!flag_doanh_nghiep_nho)
                    {
                        // Same removal order as in ButtonClick_0: model entry 1 and sheet row
                        // start+1 go together each pass.
                        for (int i = 1; i < my_size; i++)
                        {
                            sInfo.Tables[1].RowsValues.RemoveAt(1);
                            RemoveDataRows(sheet0, my_start_row_num + 1, 1, sInfo);
                        }
                        sheet0.Cells[my_start_row_num, idxCol_C].Text = "";
                        sheet0.Cells[my_start_row_num, idxCol_N].Value = "0";
                        sheet0.Cells[my_start_row_num, idxCol_T].Value = "0";
                        sheet0.Cells[my_start_row_num, idxCol_AB].Value = "0";
                        sheet0.Cells[my_start_row_num, idxCol_AH].Value = "";
                        sheet0.Cells[my_start_row_num, idxCol_AJ].Value = "##";
                    }
                    
                    // Row count is read after trimming, so a false flag locks only the remaining
                    // first row.
                    for (int i = 0; i < t2.RowsValues.Count; i++)
                    {
                        sheet0.Cells[my_start_row_num + i, idxCol_C].Locked = !flag_doanh_nghiep_nho;
                        sheet0.Cells[my_start_row_num + i, idxCol_N].Locked = !flag_doanh_nghiep_nho;
                        sheet0.Cells[my_start_row_num + i, idxCol_T].Locked = !flag_doanh_nghiep_nho;
                        sheet0.Cells[my_start_row_num + i, idxCol_AB].Locked = !flag_doanh_nghiep_nho;
                    }

                    //a73b
                    HTKKCMCTableInfo t3 = sInfo.Tables[2];
                    int my_start_row_num3 = t3.Location.DataLocationTemplateRowStart - 1;
                    int my_size3 = t3.RowsValues.Count;

                    // Table 2 gets the same treatment from the second static cell, using its own
                    // start row read after table 1's trim.
                    if (!flag_doanh_sieu_nghiep_nho)
                    {
                        for (int i = 1; i < my_size3; i++)
                        {
                            sInfo.Tables[2].RowsValues.RemoveAt(1);
                            RemoveDataRows(sheet0, my_start_row_num3 + 1, 1, sInfo);
                        }
                        sheet0.Cells[my_start_row_num3, idxCol_C].Text = "";
                        sheet0.Cells[my_start_row_num3, idxCol_N].Value = "0";
                        sheet0.Cells[my_start_row_num3, idxCol_T].Value = "0";
                        sheet0.Cells[my_start_row_num3, idxCol_AB].Value = "0";
                        sheet0.Cells[my_start_row_num3, idxCol_AH].Value = "";
                        sheet0.Cells[my_start_row_num3, idxCol_AJ].Value = "##";
                    }
                    for (int i = 0; i < t3.RowsValues.Count; i++)
                    {
                        sheet0.Cells[my_start_row_num3 + i, idxCol_C].Locked = !flag_doanh_sieu_nghiep_nho;
                        sheet0.Cells[my_start_row_num3 + i, idxCol_N].Locked = !flag_doanh_sieu_nghiep_nho;
                        sheet0.Cells[my_start_row_num3 + i, idxCol_T].Locked = !flag_doanh_sieu_nghiep_nho;
                        sheet0.Cells[my_start_row_num3 + i, idxCol_AB].Locked = !flag_doanh_sieu_nghiep_nho;
                    }
                }

                //C7d
                HTKKCMCTableInfo tableC = sInfo.Tables[0];
                // The start is zero-based and the end adds the row count. Example: template start
                // 30 with 3 rows gives 29 and 32, covering the table's one-based rows 30 to 32.
                int c_row_start = tableC.Location.DataLocationTemplateRowStart - 1;
                int c_row_end = tableC.Location.DataLocationTemplateRowStart - 1 + tableC.RowsValues.Count;
                // Any edit to D, G, L, P or W in table 0 rewrites the row's AJ key, since those
                // edits can change AL, AH, AI or W.
                if (iRow >= c_row_start && iRow <= c_row_end
                    && (iCol == idxCol_D + 1 || iCol == idxCol_G + 1 || iCol == idxCol_L + 1 || iCol == idxCol_P + 1 || iCol == idxCol_W + 1))
                {
                    
                    // Builds a sheet formula using A1 references on the one-based row. Example:
                    // iRow 30 gives "#"&TRIM(AL30)&"#"&TRIM(AH30)&"#"&TRIM(AI30)&"#"&W30.
                    string tableKey = "\"#\"&TRIM(AL" + iRow + ")&\"#\"&TRIM(AH" + iRow + ")&\"#\"&TRIM(AI" + iRow + ")&\"#\"&W" + iRow;
                    // The formula is written to zero-based row iRow - 1, the same sheet row the A1
                    // references in the key name.
                    sheet0.Cells[(int)iRow - 1, idxCol_AJ].Formula = tableKey;
                }

                if (iRow >= c_row_start && iRow <= c_row_end)
                {
                    // Changing column D invalidates the location chain, so AL and both province
                    // and district values with their codes are emptied.
                    if (iCol == idxCol_D + 1)
                    {
                        sheet0.Cells[(int)iRow - 1, idxCol_AL].Text = "";
                        sheet0.Cells[(int)iRow - 1, idxCol_L].Text = "";
                        sheet0.Cells[(int)iRow - 1, idxCol_AH].Text = "";
                        sheet0.Cells[(int)iRow - 1, idxCol_P].Text = "";
                        sheet0.Cells[(int)iRow - 1, idxCol_AI].Text = "";
                    }
                    // Changing column G fills province and, when the code names a district, the
                    // district from the AL code of the same row.
                    if (iCol == idxCol_G + 1)
                    {
                        string vtqhqlns = sheet0.Cells[(int)iRow - 1, idxCol_AL].Text;
                        string ma_tinh = "";
                        string ma_quan = "";
                        // Unlocked and emptied first so that a code that matches nothing leaves
                        // both columns editable and blank.
                        sheet0.Cells[(int)iRow - 1, idxCol_L].Locked = false;
                        sheet0.Cells[(int)iRow - 1, idxCol_P].Locked = false;
                        sheet0.Cells[(int)iRow - 1, idxCol_L].Text = "";
                        sheet0.Cells[(int)iRow - 1, idxCol_AH].Text = "";
                        sheet0.Cells[(int)iRow - 1, idxCol_P].Text = "";
                        sheet0.Cells[(int)iRow - 1, idxCol_AI].Text = "";
                        // Codes shorter than five characters fill nothing and keep Substring from
                        // throwing.
                        if (vtqhqlns.Length >= 5)
                        {
                            // Example: AL "12300" has "00" at positions 3 and 4, so only the
                            // province is set; AL "12345" also sets the district.
                            if (vtqhqlns.Substring(3, 2).Equals("00"))
                            {
                                // The province code is the first three characters of AL.
                                ma_tinh = vtqhqlns.Substring(0, 3);
                                // Linear search over dicTinhTP by value: the entry's key is the
                                // text shown in L and its value, the code, goes into AH. The first
                                // match wins.
                                foreach (var row in HTKKWinDictionaryDiaDanh.dicTinhTP)
                                {
                                    if (row.Value.Equals(ma_tinh))
                                    {
                                        sheet0.Cells[(int)iRow - 1, idxCol_L].Text = row.Key.ToString();
                                        sheet0.Cells[(int)iRow - 1, idxCol_L].Locked = true;
                                        sheet0.Cells[(int)iRow - 1, idxCol_AH].Text = row.Value;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // For a district code the whole AL string is the district key and
                                // its first three characters the province code.
                                ma_tinh = vtqhqlns.Substring(0, 3);
                                ma_quan = vtqhqlns;
                                foreach (var row in HTKKWinDictionaryDiaDanh.dicTinhTP)
                                {
                                    if (row.Value.Equals(ma_tinh))
                                    {
                                        sheet0.Cells[(int)iRow - 1, idxCol_L].Text = row.Key.ToString();
                                        sheet0.Cells[(int)iRow - 1, idxCol_L].Locked = true;
                                        sheet0.Cells[(int)iRow - 1, idxCol_AH].Text = row.Value;
                                        break;
                                    }
                                }

                                //ds các quận/huyện theo tỉnh
                                FarPoint.Win.Spread.CellType.ComboBoxCellType comCell = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
                                // The combo in P lists only the districts of the found province,
                                // looked up in dicQuanHuyenByTinhTP by that three-character code.
                                comCell.Items = HTKKWinDictionaryDiaDanh.dicQuanHuyenByTinhTP[ma_tinh];
                                sheet0.Cells[(int)iRow - 1, idxCol_P].CellType = comCell;
                                // Emptied after the type change so a stale district from another
                                // province does not stay visible.
                                sheet0.Cells[(int)iRow - 1, idxCol_P].Text = "";

                                // dicQuanHuyen is keyed by the full code; a match fills P with the
                                // name, locks it and stores the code in AI.
                                foreach (var rowQuanHuyen in HTKKWinDictionaryDiaDanh.dicQuanHuyen)
                                {
                                    if (rowQuanHuyen.Key.Equals(ma_quan))
                                    {
                                        
                                        sheet0.Cells[(int)iRow - 1, idxCol_P].Text = rowQuanHuyen.Value;
                                        sheet0.Cells[(int)iRow - 1, idxCol_P].Locked = true;
                                        sheet0.Cells[(int)iRow - 1, idxCol_AI].Text = rowQuanHuyen.Key;
                                        break;
                                    }
                                }
                            }

                        }
                    }
                    // Changing the province in L makes any chosen district invalid, so P and its
                    // code AI are cleared.
                    if (iCol == idxCol_L + 1)
                    {
                        sheet0.Cells[(int)iRow - 1, idxCol_P].Text = "";
                        sheet0.Cells[(int)iRow - 1, idxCol_AI].Text = "";
                    }
                }

                //C8
                HTKKCMCTableInfo t8 = sInfo.Tables[1];
                // Same one-based range test as table 0, using table 1's own start row and size.
                int t8_start_row = t8.Location.DataLocationTemplateRowStart - 1;
                int t8_end_row = t8.Location.DataLocationTemplateRowStart - 1 + t8.RowsValues.Count;
                if (iRow >= t8_start_row && iRow <= t8_end_row && iCol == idxCol_C + 1)
                {  
                    // Example: iRow 40 gives "#"&TRIM(AH40)&"#"&C40, the two-part key that
                    // FinishImportXML splits.
                    string tableKey = "\"#\"&TRIM(AH" + iRow + ")&\"#\"&C" + iRow;
                    sheet0.Cells[(int)iRow - 1, idxCol_AJ].Formula = tableKey;
                }

                //C9
                HTKKCMCTableInfo t9 = sInfo.Tables[2];
                // Table 2 keys have the same shape as table 1 keys.
                int t9_start_row = t9.Location.DataLocationTemplateRowStart - 1;
                int t9_end_row = t9.Location.DataLocationTemplateRowStart - 1 + t9.RowsValues.Count;
                if (iRow >= t9_start_row && iRow <= t9_end_row && iCol == idxCol_C + 1)
                {
                    string tableKey = "\"#\"&TRIM(AH" + iRow + ")&\"#\"&C" + iRow;
                    sheet0.Cells[(int)iRow - 1, idxCol_AJ].Formula = tableKey;
                }
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns false only when Validate_0 leaves tab 0 pink. It then applies the levelWarning
        /// map of tab index to level onto the tab colours.
        /// </summary>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            bool flag = true;
            // Must run first: it recomputes cell marks and sets the tab 0 colour that the next
            // line reads.
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
            // The result is fixed here, before the loop, so later colour changes to tab 0 do not
            // change the return value.
            if (winFpSpread.TabStrip[0].BackColor == Color.Pink)
                flag = false;

            foreach (KeyValuePair<int, int> item in levelWarning)
            {
                int tab = item.Key;
                int valueTab = item.Value;
                // Level 2 makes the tab pink whatever colour it had.
                if (valueTab == 2) //pink
                {
                    if (winFpSpread.TabStrip[tab].BackColor != Color.Pink)
                        winFpSpread.TabStrip[tab].BackColor = Color.Pink;
                }
                else if (valueTab == 1) //yellow
                {
                    // Level 1 turns only a white tab yellow, so a pink tab is never lowered to
                    // yellow.
                    if (winFpSpread.TabStrip[tab].BackColor == Color.White)
                        winFpSpread.TabStrip[tab].BackColor = Color.Yellow;
                }
                else
                    winFpSpread.TabStrip[tab].BackColor = Color.White;
            }
            return flag;
        }
       

        /// <summary>
        /// Clears and re-marks every checked cell on sheet 0, then colours tab 0 from the worst
        /// result: pink when flag reaches 2. Each check calls RemoveValidate on its cells before
        /// testing, so marks from an earlier run disappear once the data is corrected.
        /// </summary>
        private void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheet0 = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                // Severity gathered over all checks: 0 means none, 2 means a pink error. The
                // checks in this method only ever assign 2.
                int flag = 0;
                //key message err
                string msg_err_HanhChinh = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sheet0, TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_15"));
                string msg_err_ChonCaHai = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sheet0, TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_16"));
                string msg_err_ChonLoaiHinh = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sheet0, TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_17"));
                string msg_err_cInfo0_1 = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sheet0, TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_18"));
                string msg_err_cInfo0_2 = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sheet0, TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_19"));
                string msg_err_cInfo1_1 = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sheet0, TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_20"));
                string msg_err_cInfo1_2 = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sheet0, TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_21"));
                string msg_err_cInfo2_1 = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sheet0, TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_22"));
                string msg_err_cInfo2_2 = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sheet0, TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_23"));
                string msg_err_cInfo3_1 = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sheet0, TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_24"));
                string msg_err_cInfo3_2 = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sheet0, TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_25"));
                string msg_err_cInfo4_1 = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sheet0, TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_26"));
                string msg_err_cInfo4_2 = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sheet0, TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_27"));
                string msg_err_HoatDong = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sheet0, TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_28"));
                string msg_err_mandatory = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sheet0, TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_29"));

                #region hanh chinh
                // Each cast throws on a null cell, which sends control to the catch and makes tab
                // 0 pink.
                bool flag_ct7a = (bool)sheet0.Cells[CellId_ct7a[1], CellId_ct7a[0]].Value;
                bool flag_ct7b = (bool)sheet0.Cells[CellId_ct7b[1], CellId_ct7b[0]].Value;
                bool flag_ct7c = (bool)sheet0.Cells[CellId_ct7c[1], CellId_ct7c[0]].Value;
                bool flag_ct7d = (bool)sheet0.Cells[CellId_ct7d[1], CellId_ct7d[0]].Value;

                int idxRow = 0;

                TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheet0, CellId_ct7a[1], CellId_ct7a[0], false);
                TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheet0, CellId_ct7b[1], CellId_ct7b[0], false);
                TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheet0, CellId_ct7c[1], CellId_ct7c[0], false);
                TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheet0, CellId_ct7d[1], CellId_ct7d[0], false);

                // At least one of the four cells must be true; otherwise all four turn pink.
                if (flag_ct7a || flag_ct7b || flag_ct7c || flag_ct7d)
                {
                    // Flags exactly one of 7a and 7b. Example: 7a true, 7b false makes both parts
                    // true, so both cells are marked yellow; both true or both false skips it.
                    // Yellow does not raise flag.
                    if ((!flag_ct7a || !flag_ct7b)
                       && (flag_ct7a || flag_ct7b))
                    {
                        //loi
                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundYellow(sheet0, CellId_ct7a[1], CellId_ct7a[0], msg_err_ChonLoaiHinh);
                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundYellow(sheet0, CellId_ct7b[1], CellId_ct7b[0], msg_err_ChonLoaiHinh);
                    }
                }
                else
                {
                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, CellId_ct7a[1], CellId_ct7a[0], msg_err_HanhChinh, 0);
                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, CellId_ct7b[1], CellId_ct7b[0], msg_err_HanhChinh, 0);
                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, CellId_ct7c[1], CellId_ct7c[0], msg_err_HanhChinh, 0);
                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, CellId_ct7d[1], CellId_ct7d[0], msg_err_HanhChinh, 0);
                    flag = 2;
                }
                
                // With D_53 true, every table 0 row must have D, G, L, P and W filled; each empty
                // one turns pink.
                if (flag_ct7d)
                {
                    HTKKCMCTableInfo t1 = sInfo.Tables[0];
                    int t1_row_start = t1.Location.DataLocationTemplateRowStart - 1;
                    for (int i = 0; i < t1.RowsValues.Count; i++)
                    {
                        string DiaDanhCua = sheet0.Cells[t1_row_start + i, idxCol_D].Text;
                        string LinhVucHoatDong = sheet0.Cells[t1_row_start + i, idxCol_G].Text;
                        string TinhTP = sheet0.Cells[t1_row_start + i, idxCol_L].Text;
                        string QuanHuyen = sheet0.Cells[t1_row_start + i, idxCol_P].Text;
                        string ThayDoi = sheet0.Cells[t1_row_start + i, idxCol_W].Text;

                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheet0, t1_row_start + i, idxCol_D, false);
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheet0, t1_row_start + i, idxCol_G, false);
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheet0, t1_row_start + i, idxCol_L, false);
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheet0, t1_row_start + i, idxCol_P, false);
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheet0, t1_row_start + i, idxCol_W, false);
                        //kiem tra du lieu 
                        if (DiaDanhCua.Equals(""))
                        {
                            TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, t1_row_start + i, idxCol_D, msg_err_mandatory, 0);
                            flag = 2;
                        }
                        if (LinhVucHoatDong.Equals(""))
                        {
                            TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, t1_row_start + i, idxCol_G, msg_err_mandatory, 0);
                            flag = 2;
                        }
                        if (TinhTP.Equals(""))
                        {
                            TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, t1_row_start + i, idxCol_L, msg_err_mandatory, 0);
                            flag = 2;
                        }
                        if (QuanHuyen.Equals(""))
                        {
                            TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, t1_row_start + i, idxCol_P, msg_err_mandatory, 0);
                            flag = 2;
                        }
                        if (ThayDoi.Equals(""))
                        {
                            TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, t1_row_start + i, idxCol_W, msg_err_mandatory, 0);
                            flag = 2;
                        }
                    }
                }
                else
                {
                    // With D_53 false only the first row is cleared, since both handlers trim
                    // table 0 to one row in that state.
                    HTKKCMCTableInfo t1 = sInfo.Tables[0];
                    int t1_row_start = t1.Location.DataLocationTemplateRowStart - 1;
                    TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheet0, t1_row_start, idxCol_D, false);
                    TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheet0, t1_row_start, idxCol_G, false);
                    TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheet0, t1_row_start, idxCol_L, false);
                    TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheet0, t1_row_start, idxCol_P, false);
                    TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheet0, t1_row_start, idxCol_W, false);
                }
                #endregion

                #region ct7bi : doanh nghiep : muc (c)  
                
                HTKKCMCCellInfo cel_doanh_nghiep_nho = sInfo.StaticCells.Find(
                (cell) => cell.Path == pathCtDoanhNghiepNho);
                HTKKCMCCellInfo cel_doanh_sieu_nghiep_nho = sInfo.StaticCells.Find(
                    (cell) => cell.Path == pathCtDoanhSieuNghiepNho);
                bool flag_doanh_nghiep_nho = (bool)sheet0.Cells[cel_doanh_nghiep_nho.CellTemplate.RowIndex - 1, cel_doanh_nghiep_nho.CellTemplate.ColIndex - 1].Value;
                bool flag_doanh_sieu_nghiep_nho = (bool)sheet0.Cells[cel_doanh_sieu_nghiep_nho.CellTemplate.RowIndex - 1, cel_doanh_sieu_nghiep_nho.CellTemplate.ColIndex - 1].Value;

                TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheet0, cel_doanh_nghiep_nho.CellTemplate.RowIndex - 1, cel_doanh_nghiep_nho.CellTemplate.ColIndex - 1, false);
                TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheet0, cel_doanh_sieu_nghiep_nho.CellTemplate.RowIndex - 1, cel_doanh_sieu_nghiep_nho.CellTemplate.ColIndex - 1, false);

                // Both static cells true at once is an error; this can arise when the values come
                // from a source other than ButtonClick_0.
                if (flag_doanh_nghiep_nho && flag_doanh_sieu_nghiep_nho)
                {
                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, cel_doanh_nghiep_nho.CellTemplate.RowIndex - 1, cel_doanh_nghiep_nho.CellTemplate.ColIndex - 1, msg_err_ChonCaHai, 0);
                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, cel_doanh_sieu_nghiep_nho.CellTemplate.RowIndex - 1, cel_doanh_sieu_nghiep_nho.CellTemplate.ColIndex - 1, msg_err_ChonCaHai, 0);
                    flag = 2;
                }

                #endregion

                #region a7311 ... a7315
                // idxRow is reused here as a table index, starting at 1 to skip table 0. Each
                // table is routed by TableName, so other names are read but not checked.
                for (idxRow = 1; idxRow < (sInfo.Tables).Count; idxRow++)
                {
                    HTKKCMCTableInfo t2 = sInfo.Tables[idxRow];
                    int my_start_row_num = t2.Location.DataLocationTemplateRowStart - 1;
                    for (int i = 0; i < t2.RowsValues.Count; i++)
                    {
                        string MaKhoanThuNhapKHAC = sheet0.Cells[my_start_row_num + i, idxCol_C].Text;
                        string MaLinhVucHoatDongKHAC = sheet0.Cells[my_start_row_num + i, idxCol_AH].Text;
                        double DoanhThuTrongKy = System.Convert.ToDouble(sheet0.Cells[my_start_row_num + i, idxCol_N].Value);
                        double TongThuNhapTrongKy = System.Convert.ToDouble(sheet0.Cells[my_start_row_num + i, idxCol_T].Value);
                        double CacKhoanThuGiamTruTrongKy = System.Convert.ToDouble(sheet0.Cells[my_start_row_num + i, idxCol_AB].Value);
                        // Set true when at least one of T and AB is within its limit; the pair is
                        // marked only when both exceed.
                        bool flagMucII = false;
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheet0, my_start_row_num + i, idxCol_C, false);
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheet0, my_start_row_num + i, idxCol_N, false);
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheet0, my_start_row_num + i, idxCol_T, false);
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheet0, my_start_row_num + i, idxCol_AB, false);

                        if (t2.TableName.Equals("Doanh_nghiep_nho"))
                        {
                            //Validate table  B7a bi b2
                            if (flag_doanh_nghiep_nho)
                            {
                                if (MaKhoanThuNhapKHAC.Equals(""))
                                {
                                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, my_start_row_num + i, idxCol_C, msg_err_mandatory, 0);
                                    flag = 2;
                                }

                                if (DoanhThuTrongKy == 0)
                                {
                                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, my_start_row_num + i, idxCol_N, msg_err_mandatory, 0);
                                    flag = 2;
                                }
                                if (CacKhoanThuGiamTruTrongKy == 0)
                                {
                                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, my_start_row_num + i, idxCol_AB, msg_err_mandatory, 0);
                                    flag = 2;
                                }

                            }

                            // Range checks below run whatever the static cell value, relying on
                            // the "0" reset values to pass them.
                            if (MaLinhVucHoatDongKHAC.Equals(maLinhVuNN) || MaLinhVucHoatDongKHAC.Equals(maLinhVuCN))
                            {
                                // For the NN and CN codes N must not exceed 100; example: N 120
                                // marks N pink.
                                if (DoanhThuTrongKy > 100)
                                {
                                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, my_start_row_num + i, idxCol_N, msg_err_cInfo0_1, 0);
                                    flag = 2;
                                }

                                // Example: T 60000000000 and AB 10000000000 leaves flagMucII true
                                // through AB, so nothing is marked; with AB 25000000000 both
                                // exceed and both turn pink.
                                if (TongThuNhapTrongKy <= 50000000000)
                                {
                                    flagMucII = true;
                                }
                                if (CacKhoanThuGiamTruTrongKy <= 20000000000)
                                {
                                    flagMucII = true;
                                }
                                if (flagMucII == false)
                                {
                                    if (TongThuNhapTrongKy > 50000000000)
                                    {
                                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, my_start_row_num + i, idxCol_T, msg_err_cInfo1_1, 0);
                                        flag = 2;
                                    }
                                    if (CacKhoanThuGiamTruTrongKy > 20000000000)
                                    {
                                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, my_start_row_num + i, idxCol_AB, msg_err_cInfo2_1, 0);
                                        flag = 2;
                                    }
                                }
                            }
                            else
                            {
                                // For other activity codes the limits are 50 for N, 100000000000
                                // for T and 50000000000 for AB.
                                if (DoanhThuTrongKy > 50)
                                {
                                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, my_start_row_num + i, idxCol_N, msg_err_cInfo0_2, 0);
                                    flag = 2;
                                }

                                if (TongThuNhapTrongKy <= 100000000000)
                                {
                                    flagMucII = true;
                                }
                                if (CacKhoanThuGiamTruTrongKy <= 50000000000)
                                {
                                    flagMucII = true;
                                }
                                if (flagMucII == false)
                                {
                                    if (TongThuNhapTrongKy > 100000000000)
                                    {
                                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, my_start_row_num + i, idxCol_T, msg_err_cInfo1_2, 0);
                                        flag = 2;
                                    }
                                    if (CacKhoanThuGiamTruTrongKy > 50000000000)
                                    {
                                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, my_start_row_num + i, idxCol_AB, msg_err_cInfo2_2, 0);
                                        flag = 2;
                                    }
                                }
                            }
                        }
                        else if (t2.TableName.Equals("Doanh_nghiep_sieu_nho"))
                        {

                            //Validate table  B7a bi B3
                            if (flag_doanh_sieu_nghiep_nho)
                            {
                                // Same mandatory rules as table 1, gated by the second static
                                // cell.
                                if (MaKhoanThuNhapKHAC.Equals(""))
                                {
                                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, my_start_row_num + i, idxCol_C, msg_err_mandatory, 0);
                                    flag = 2;
                                }

                                if (DoanhThuTrongKy == 0)
                                {
                                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, my_start_row_num + i, idxCol_N, msg_err_mandatory, 0);
                                    flag = 2;
                                }
                            
                                if (CacKhoanThuGiamTruTrongKy == 0)
                                {
                                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, my_start_row_num + i, idxCol_AB, msg_err_mandatory, 0);
                                    flag = 2;
                                }
                            
                            }
                            // In table 2, N above 10 is an error for every activity code.
                            if (DoanhThuTrongKy > 10)
                            {
                                TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, my_start_row_num + i, idxCol_N, msg_err_cInfo3_1, 0);
                                flag = 2;
                            }

                            if (MaLinhVucHoatDongKHAC.Equals(maLinhVuNN) || MaLinhVucHoatDongKHAC.Equals(maLinhVuCN))
                            {
                                // For NN and CN codes both T and AB are limited to 3000000000, and
                                // an excess AB uses msg_err_cInfo4_2.
                                if (TongThuNhapTrongKy <= 3000000000)
                                {
                                    flagMucII = true;
                                }
                                if (CacKhoanThuGiamTruTrongKy <= 3000000000)
                                {
                                    flagMucII = true;
                                }
                                if (flagMucII == false)
                                {
                                    if (TongThuNhapTrongKy > 3000000000)
                                    {
                                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, my_start_row_num + i, idxCol_T, msg_err_cInfo3_2, 0);
                                        flag = 2;
                                    }
                                    if (CacKhoanThuGiamTruTrongKy > 3000000000)
                                    {
                                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, my_start_row_num + i, idxCol_AB, msg_err_cInfo4_2, 0);
                                        flag = 2;
                                    }
                                }
                            }
                            else
                            {
                                // For other codes T is limited to 10000000000 and AB to
                                // 3000000000; example: T 12000000000 with AB 2000000000 marks
                                // nothing.
                                if (TongThuNhapTrongKy <= 10000000000)
                                {
                                    flagMucII = true;
                                }
                                if (CacKhoanThuGiamTruTrongKy <= 3000000000)
                                {
                                    flagMucII = true;
                                }
                                if (flagMucII == false)
                                {
                                    if (TongThuNhapTrongKy > 10000000000)
                                    {
                                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, my_start_row_num + i, idxCol_T, msg_err_cInfo4_1, 0);
                                        flag = 2;
                                    }
                                    if (CacKhoanThuGiamTruTrongKy > 3000000000)
                                    {
                                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, my_start_row_num + i, idxCol_AB, msg_err_cInfo4_2, 0);
                                        flag = 2;
                                    }
                                }
                            }
                        }

                    }
                }

                #endregion

                #region biii4- 2022 ... 2033
                // Starts true when either static cell is true; otherwise at least one cell of the
                // block scanned below must be true.
                bool checkIn3a = false;
                if (flag_doanh_nghiep_nho || flag_doanh_sieu_nghiep_nho)
                {
                    checkIn3a = true;
                }

                HTKKCMCCellInfo cel_a = sInfo.StaticCells.Find(
                (cell) => cell.Path == pathCTII_a);
                // idxCta is how far the anchor cell has moved from template row 82, for example
                // after rows were removed; it shifts every row in the list. Example: RowIndex 85
                // gives 3, so entry 82 reads zero-based row 84.
                int idxCta = cel_a.CellTemplate.RowIndex - 82;//82 là số dòng đầu tiên của bảng dữ liệu
                // The list holds every second row from 82 to 138, 29 rows in all.
                string str = "82~84~86~88~90~92~94~96~98~100~102~104~106~108~110~112~114~116~118~120~122~124~126~128~130~132~134~136~138";
                string[] range = str.Split('~');
                for (int i = 0; i < range.Length; i++)
                {
                    // Unboxing throws if any scanned D cell is null, which ends the method in the
                    // catch.
                    bool ck = (bool)sheet0.Cells[ConvertHelpers.ConvertToInt(range[i], 0) - 1 + idxCta, idxCol_D].Value;
                    if (ck == true)
                    {
                        checkIn3a = true;
                        break;
                    }
                }
                
                // When the condition holds, marks left on all 29 cells are removed.
                if (checkIn3a == true)
                {
                    //remove valiadte
                    for (int i = 0; i < range.Length; i++)
                    {
                        // Removing and setting validation use the same shifted row numbers as the
                        // read above, so all of them refer to the same cells.
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheet0, ConvertHelpers.ConvertToInt(range[i], 0) - 1 + idxCta, idxCol_D, false);
                    }
                }
                else
                {
                    //Validate CT7b9i - 4
                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, cel_doanh_nghiep_nho.CellTemplate.RowIndex - 1, cel_doanh_nghiep_nho.CellTemplate.ColIndex - 1, msg_err_HoatDong, 0);
                    // When nothing is chosen, both static cells and all 29 block cells turn pink
                    // with the same message.
                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, cel_doanh_sieu_nghiep_nho.CellTemplate.RowIndex - 1, cel_doanh_sieu_nghiep_nho.CellTemplate.ColIndex - 1, msg_err_HoatDong, 0);
                    for (int i = 0; i < range.Length; i++)
                    {
                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet0, ConvertHelpers.ConvertToInt(range[i], 0) - 1 + idxCta, idxCol_D, msg_err_HoatDong, 0);
                    }
                    flag = 2;
                }

                #endregion

                // The tab colour is the only output isValidDuLieuTK reads to decide its result.
                if (flag == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if(flag == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Any exception makes tab 0 pink, so isValidDuLieuTK returns false when validation
                // could not finish.
                winFpSpread.TabStrip[0].BackColor = Color.Pink;
            }
        }

        /// <summary>
        /// Removes rowCount sheet rows from zero-based frRow and shifts the model positions that
        /// lay below them. Callers first remove the matching RowsValues entries; this method
        /// changes only the sheet and the positions. Failures are swallowed.
        /// </summary>
        public static void RemoveDataRows(SheetView sView, int frRow, int rowCount, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                // Zero or negative counts leave the sheet and model unchanged.
                if (rowCount <= 0) return;
                sView.Rows.Remove(frRow, rowCount);

                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    // Template starts are one-based, so only tables starting after the removed row
                    // move up. Example: frRow 20 shifts a table starting at 25 to 24. Callers pass
                    // start+1, so the table being trimmed keeps its own start.
                    if (table.Location.DataLocationTemplateRowStart > frRow + 1)
                    {
                        table.Increment(rowCount * -1);
                    }
                }

                // Static cells below frRow move up by the same count, which keeps later lookups by
                // path pointing at the right sheet cells.
                sInfo.IncrementStaticCell(frRow, rowCount * -1);
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Runs after XML import: splits each row's AJ key text back into its columns. It fills
        /// table 0's visible names from dictionaries and table 1 and 2's AH and C from their
        /// two-part key. It rethrows after logging, so a failure reaches the import caller.
        /// </summary>
        public void FinishImportXML(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheet0 = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo t1 = sInfo.Tables[0];
                int t1_row_start = t1.Location.DataLocationTemplateRowStart - 1;
                string tableKey = "";
                string tableKey2 = "";
                int start = 0;
                // Rows are taken from the model count, so the sheet must already hold one row per
                // imported entry.
                for (start = 0; start < t1.RowsValues.Count; start++)
                {
                    // The key text has the form built by CellChange_0. Example:
                    // "#12345#123#12345#1" splits into "", "12345", "123", "12345", "1".
                    tableKey2 = sheet0.Cells[t1_row_start + start, idxCol_AJ].Text;  //Ma tinh + quan+ ma CQT
                    // The leading '#' makes element 0 empty, so a complete key yields five parts;
                    // shorter text leaves the row untouched.
                    if (tableKey2.Split('#').Length >= 5)
                    {
                        // Parts 4 to 1 go to W, AI, AH and AL, reversing the order the formula
                        // joined them.
                        sheet0.Cells[t1_row_start + start, idxCol_W].Text = tableKey2.Split('#')[4].Replace("#", "");
                        sheet0.Cells[t1_row_start + start, idxCol_AI].Text = tableKey2.Split('#')[3];
                        sheet0.Cells[t1_row_start + start, idxCol_AH].Text = tableKey2.Split('#')[2];
                        sheet0.Cells[t1_row_start + start, idxCol_AL].Text = tableKey2.Split('#')[1];
                        // AK gets the first three characters of AL followed by "00"; in the
                        // example "12345" gives "12300". Substring throws on a part shorter than
                        // three characters, which the catch logs and rethrows.
                        sheet0.Cells[t1_row_start + start, idxCol_AK].Text = (tableKey2.Split('#')[1]).Trim().Substring(0, 3) + "00";
                        // Column D shows the CoQuanThueQuanLy entry for that "00" code; the first
                        // matching key wins.
                        foreach (var rowKey in HTKKWinDictionaryDiaDanh.CoQuanThueQuanLy)
                        {
                            if (((tableKey2.Split('#')[1]).Trim().Substring(0, 3) + "00") == rowKey.Key)
                            {
                                sheet0.Cells[t1_row_start + start, idxCol_D].Text = rowKey.Value;
                                break;
                            }
                        }

                        // Column G shows the entry keyed by the full trimmed AL code.
                        foreach (var rowKey in HTKKWinDictionaryDiaDanh.CoQuanThueQuanLy)
                        {
                            if ((tableKey2.Split('#')[1]).Trim() == rowKey.Key)
                            {
                                sheet0.Cells[t1_row_start + start, idxCol_G].Text = rowKey.Value;
                                break;
                            }
                        }

                        // dicTinhTP is searched by value, the province code from AH, and its key
                        // is the name shown in L.
                        foreach (var rowDiaDanh in HTKKWinDictionaryDiaDanh.dicTinhTP)
                        {
                            KeyValuePair<string, string> itemDiaDanh = rowDiaDanh;
                            if (itemDiaDanh.Value.Equals(tableKey2.Split('#')[2]))
                            {
                                sheet0.Cells[t1_row_start + start, idxCol_L].Text = itemDiaDanh.Key;
                                break;
                            }
                        }

                        // dicQuanHuyen is searched by key, the district code from AI, and its
                        // value is the name shown in P.
                        foreach (var rowQuanHuyen in HTKKWinDictionaryDiaDanh.dicQuanHuyen)
                        {
                            KeyValuePair<string, string> itemQuanHuyen = rowQuanHuyen;
                            if (itemQuanHuyen.Key.Equals(tableKey2.Split('#')[3]))
                            {
                                sheet0.Cells[t1_row_start + start, idxCol_P].Text = itemQuanHuyen.Value;
                                break;
                            }
                        }
                    }
                }

                // Tables after table 0 use the two-part key "#AH#C"; example: "#123#X" gives AH
                // "123" and C "X".
                for (int i = 1; i < sInfo.Tables.Count; i++)
                {
                    HTKKCMCTableInfo t2 = sInfo.Tables[i];
                    int t2_row_start = t2.Location.DataLocationTemplateRowStart - 1;
                    for (start = 0; start < t2.RowsValues.Count; start++)
                    {
                        tableKey = sheet0.Cells[t2_row_start + start, idxCol_AJ].Text;  //Ma tinh + quan 
                        // Three parts are needed because of the empty element before the first
                        // '#'.
                        if (tableKey.Split('#').Length >= 3)
                        {
                            sheet0.Cells[t2_row_start + start, idxCol_C].Text = tableKey.Split('#')[2].Replace("#", "");
                            sheet0.Cells[t2_row_start + start, idxCol_AH].Text = tableKey.Split('#')[1];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Rethrowing after the log lets the import caller see the failure, unlike the
                // other handlers in this class, which only log.
                throw ex;
            }
        }
    }
}
