/*
 * Drives sheet 0 of a FarPoint Spread tax form. It sets lock states and marks when data is bound,
 * reacts to checkbox clicks and cell edits, filters typed keys, and validates the sheet by
 * colouring cells and the sheet tab. Shared state lives in the spread cells and in
 * ToKhaiInfo.SheetInfos[0], whose Tables[0..2] carry each repeating table's 1-based template start
 * row and its RowsValues list. Handlers read these positions on every call, so RemoveDataRows must
 * keep them in step whenever sheet rows are deleted. isValidDuLieuTK runs Validate_0 first and
 * then reads tab 0's colour. Most handlers log exceptions and swallow them, so a failed step can
 * leave the sheet partly updated.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Drawing;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Keeps no row data of its own, only constant paths, cell ids and column helpers. Every
    /// handler takes the spread and the declaration info as arguments and works on sheet 0 and
    /// SheetInfos[0].
    /// </summary>
    public class Ct08SmallBusinessSheet2
    {
        /// <summary>
        /// Not assigned anywhere after initialisation in this class, so IFlag always returns false.
        /// </summary>
        private bool iflag = false;

        public bool IFlag()
        {
            return this.iflag;
        }
        /// <summary>
        /// Paths of the two category checkboxes, small and micro. They are looked up in
        /// sInfo.StaticCells, whose CellTemplate RowIndex and ColIndex are compared with the
        /// 1-based change events and reduced by 1 before they index cells.
        /// </summary>
        private string pathCtDoanhNghiepNho = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CT08/CT_I/ct_a";
        private string pathCtDoanhSieuNghiepNho = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CT08/CT_I/ct_b";
        /// <summary>
        /// Path of the static cell used as an anchor in Validate_0. Its template row minus 82 gives
        /// how far the column-D checkbox list has moved from its template position.
        /// </summary>
        private string pathCTII_a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CT08/CT_II/ct_1";
        /// <summary>
        /// Compared with column AP in Validate_0. A row whose AP equals II.1 or I.a1 is held to the
        /// first set of limits, and any other AP value to the second set.
        /// </summary>
        private string maLinhVuNN = "II.1";
        private string maLinhVuCN = "I.a1";
        private string maLinhVuTM = "I.a2";

        // Ct lần đầu - thay thế
        private static string cellId_ctLanDau = "G_2";
        private static string cellId_ctThayThe = "K_2";
        private static string cellId_ctLanThayThe = "T_2";
        /// <summary>
        /// The id is parsed again on every access. Element [0] is used as the column and [1] as the
        /// row, both as 0-based spread indexes: ButtonClick_0 and KeyPress compare them directly
        /// with 0-based coordinates, while CellChange_0 adds 1 to match its 1-based event.
        /// </summary>
        private static int[] CellId_ctLanDau { get { return GeneralFunctions.ArrayCellId(cellId_ctLanDau); } }
        private static int[] CellId_ctThayThe { get { return GeneralFunctions.ArrayCellId(cellId_ctThayThe); } }
        private static int[] CellId_ctLanThayThe { get { return GeneralFunctions.ArrayCellId(cellId_ctLanThayThe); } }

        // Loại doanh nghiệp nhỏ, siêu nhỏ
        private static string cellId_ct7a = "D_47";
        private static string cellId_ct7b = "D_49";
        private static string cellId_ct7c = "D_51";
        private static string cellId_ct7d = "D_53";
        /// <summary>
        /// Checkboxes 7a to 7d. Only 7d controls whether section I's table (Tables[0]) can be
        /// edited and is checked. Validate_0 also requires at least one of the four to be ticked
        /// and requires 7a and 7b to agree.
        /// </summary>
        private static int[] CellId_ct7a { get { return GeneralFunctions.ArrayCellId(cellId_ct7a); } }
        private static int[] CellId_ct7b { get { return GeneralFunctions.ArrayCellId(cellId_ct7b); } }
        private static int[] CellId_ct7c { get { return GeneralFunctions.ArrayCellId(cellId_ct7c); } }
        private static int[] CellId_ct7d { get { return GeneralFunctions.ArrayCellId(cellId_ct7d); } }

        /// <summary>
        /// FarPoint cell indexes are 0-based, while HTKKFile.ColumnLettersToIndex is 1-based here,
        /// hence the -1. CellChange_0 compares 1-based event columns against idxCol_X + 1.
        /// </summary>
        private int idxCol_C { get { return HTKKFile.ColumnLettersToIndex("C") - 1; } }
        private int idxCol_D { get { return HTKKFile.ColumnLettersToIndex("D") - 1; } }
        private int idxCol_G { get { return HTKKFile.ColumnLettersToIndex("G") - 1; } }
        private int idxCol_L { get { return HTKKFile.ColumnLettersToIndex("L") - 1; } }
        private int idxCol_P { get { return HTKKFile.ColumnLettersToIndex("P") - 1; } }
        private int idxCol_W { get { return HTKKFile.ColumnLettersToIndex("W") - 1; } }
        private int idxCol_AE { get { return HTKKFile.ColumnLettersToIndex("AE") - 1; } }
        private int idxCol_AL { get { return HTKKFile.ColumnLettersToIndex("AL") - 1; } }
        private int idxCol_AN { get { return HTKKFile.ColumnLettersToIndex("AN") - 1; } }
        private int idxCol_AO { get { return HTKKFile.ColumnLettersToIndex("AO") - 1; } }
        private int idxCol_AP { get { return HTKKFile.ColumnLettersToIndex("AP") - 1; } }
        private int idxCol_AQ { get { return HTKKFile.ColumnLettersToIndex("AQ") - 1; } }
        private int idxCol_AR { get { return HTKKFile.ColumnLettersToIndex("AR") - 1; } }
        private int idxCol_N { get { return HTKKFile.ColumnLettersToIndex("N") - 1; } }
        private int idxCol_T { get { return HTKKFile.ColumnLettersToIndex("T") - 1; } }
        private int idxCol_AS { get { return HTKKFile.ColumnLettersToIndex("AS") - 1; } }
        private int idxCol_AH { get { return HTKKFile.ColumnLettersToIndex("AH") - 1; } }
        private int idxCol_AT { get { return HTKKFile.ColumnLettersToIndex("AT") - 1; } }
        private int idxCol_AI { get { return HTKKFile.ColumnLettersToIndex("AI") - 1; } }
        private int idxCol_AK { get { return HTKKFile.ColumnLettersToIndex("AK") - 1; } }



        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try { }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// Sets the marks in G_2 and K_2 and the lock state of all three tables from the current
        /// checkbox values. It writes only lock flags and the two mark texts, never row contents,
        /// so it can run again after any change without losing input.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                // A value of "C" puts X in G_2, clears K_2 and locks the count cell T_2. Any other
                // value, such as "T", puts X in K_2 instead and unlocks T_2 so that a count can be
                // typed.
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

                // Unboxing the cell Value to bool throws if the cell holds null. The catch below
                // then logs the error, and the remaining lock steps are skipped.
                bool ctDoanhNghiepSieuNho = (bool)sView.Cells[CellId_ct7d[1], CellId_ct7d[0]].Value;

                // Mục I
                {
                    HTKKCMCTableInfo tInfo = sInfo.Tables[0];
                    // Despite its name, colIndex is the 0-based sheet row of the table's first
                    // data row, because DataLocationTemplateRowStart is 1-based. Row i of
                    // RowsValues sits at sheet row colIndex + i.
                    int colIndex = tInfo.Location.DataLocationTemplateRowStart - 1;

                    for (int i = 0; i < tInfo.RowsValues.Count; i++)
                    {
                        sView.Cells[colIndex + i, idxCol_D].Locked = !ctDoanhNghiepSieuNho;
                        sView.Cells[colIndex + i, idxCol_G].Locked = !ctDoanhNghiepSieuNho;
                        sView.Cells[colIndex + i, idxCol_L].Locked = !ctDoanhNghiepSieuNho;
                        sView.Cells[colIndex + i, idxCol_P].Locked = !ctDoanhNghiepSieuNho;
                        sView.Cells[colIndex + i, idxCol_AE].Locked = !ctDoanhNghiepSieuNho;
                        sView.Cells[colIndex + i, idxCol_AL].Locked = !ctDoanhNghiepSieuNho;
                        sView.Cells[colIndex + i, idxCol_AI].Locked = !ctDoanhNghiepSieuNho;
                        sView.Cells[colIndex + i, idxCol_AK].Locked = !ctDoanhNghiepSieuNho;
                        sView.Cells[colIndex + i, idxCol_AN].Locked = !ctDoanhNghiepSieuNho;
                        sView.Cells[colIndex + i, idxCol_AO].Locked = !ctDoanhNghiepSieuNho;

                        string thueTRTK = sView.Cells[colIndex + i, idxCol_AT].Text;
                        // L and P are unlocked here and then relocked from the code in AT. For
                        // these two columns the AT code, not the 7d box, sets the final state. A
                        // code shorter than 5 characters leaves both cells unlocked.
                        sView.Cells[colIndex + i, idxCol_L].Locked = false;
                        sView.Cells[colIndex + i, idxCol_P].Locked = false;
                        if(thueTRTK.Length >= 5)
                        {
                            // Characters 3 and 4 of the code decide the case. For example, "10100"
                            // gives "00", so only L is locked. "10123" gives "23", so both L and P
                            // are locked.
                            string maTinhThanhPho = thueTRTK.Substring(3, 2);
                            if(maTinhThanhPho.Equals("00"))
                            {
                                sView.Cells[colIndex + i, idxCol_L].Locked = true;
                            }    
                            else
                            {
                                sView.Cells[colIndex + i, idxCol_L].Locked = true;
                                sView.Cells[colIndex + i, idxCol_P].Locked = true;
                            }    
                        }    
                    }
                }

                // Mục II
                var ctDoanhNghiepNho = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhNghiepNho);
                var ctDoanhSieuNghiepNho = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhSieuNghiepNho);

                // CellTemplate indexes are 1-based, so 1 is subtracted from each to address the
                // checkbox cell itself.
                bool ckDoanhNghiepNho = (bool)sView.Cells[ctDoanhNghiepNho.CellTemplate.RowIndex - 1, ctDoanhNghiepNho.CellTemplate.ColIndex - 1].Value;
                bool ckDoanhSieuNghiepNho = (bool)sView.Cells[ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1].Value;

                {
                    // Tables[1] follows the small-business box and Tables[2] follows the micro
                    // box. In both tables the editable columns are C, N, T and AH, and they lock
                    // whenever their own box is unticked.
                    HTKKCMCTableInfo tInfo = sInfo.Tables[1];
                    int colIndex = tInfo.Location.DataLocationTemplateRowStart - 1;
                    for (int i = 0; i < tInfo.RowsValues.Count; i++)
                    {
                        sView.Cells[colIndex + i, idxCol_C].Locked = !ckDoanhNghiepNho;
                        sView.Cells[colIndex + i, idxCol_N].Locked = !ckDoanhNghiepNho;
                        sView.Cells[colIndex + i, idxCol_T].Locked = !ckDoanhNghiepNho;
                        sView.Cells[colIndex + i, idxCol_AH].Locked = !ckDoanhNghiepNho;
                    }
                }
                {
                    HTKKCMCTableInfo tInfo = sInfo.Tables[2];
                    int colIndex = tInfo.Location.DataLocationTemplateRowStart - 1;

                    for (int i = 0; i < tInfo.RowsValues.Count; i++)
                    {
                        sView.Cells[colIndex + i, idxCol_C].Locked = !ckDoanhSieuNghiepNho;
                        sView.Cells[colIndex + i, idxCol_N].Locked = !ckDoanhSieuNghiepNho;
                        sView.Cells[colIndex + i, idxCol_T].Locked = !ckDoanhSieuNghiepNho;
                        sView.Cells[colIndex + i, idxCol_AH].Locked = !ckDoanhSieuNghiepNho;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// idxRow and idxCol are 0-based here, unlike in CellChange_0. Only clicks on sheet 0
        /// are handled.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {

            try
            {
                // Clicks on any other sheet return at once, before any cell is read.
                if (winFpSpread.ActiveSheetIndex != 0)
                    return;

                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                var sView = winFpSpread.Sheets[0];

                // Read on every click but used only when the click lands on 7d itself.
                bool ctDoanhNghiepSieuNho = (bool)sView.Cells[CellId_ct7d[1], CellId_ct7d[0]].Value;
                #region 7d
                // Section I's table is trimmed and relocked only for a click on 7d. Clicks on the
                // category boxes fall through to the regions below.
                if (idxRow == CellId_ct7d[1] && idxCol == CellId_ct7d[0])
                {
                    HTKKCMCTableInfo tInfo = sInfo.Tables[0];
                    int colIndex = tInfo.Location.DataLocationTemplateRowStart - 1;
                    int rowCount = tInfo.RowsValues.Count;

                    // When 7d is off, every data row except the first is deleted from both
                    // RowsValues and the sheet. The first row's inputs, including the code columns
                    // AP to AT, are then blanked, so the table keeps exactly one empty row.
                    if (!ctDoanhNghiepSieuNho)
                    {
                        // The pass count comes from rowCount, taken before any deletion. Each pass
                        // removes what is then the second row (index 1), so with 3 rows it runs
                        // twice and leaves 1. RowsValues and the sheet shrink together, which
                        // keeps later Count reads and template rows in step.
                        for (int i = 1; i < rowCount; i++)
                        {
                            sInfo.Tables[0].RowsValues.RemoveAt(1);
                            // colIndex + 1 is the 0-based sheet row of the table's current second
                            // row. RemoveDataRows also moves up the start rows of tables below and
                            // the static cells, such as the category boxes.
                            RemoveDataRows(sView, colIndex + 1, 1, sInfo);
                        }
                        sView.Cells[colIndex, idxCol_D].Text = "";
                        sView.Cells[colIndex, idxCol_G].Text = "";
                        sView.Cells[colIndex, idxCol_L].Value = "";
                        sView.Cells[colIndex, idxCol_P].Value = "";
                        sView.Cells[colIndex, idxCol_W].Value = "";
                        sView.Cells[colIndex, idxCol_AE].Value = "";
                        sView.Cells[colIndex, idxCol_AL].Value = "";
                        sView.Cells[colIndex, idxCol_AN].Value = "";
                        sView.Cells[colIndex, idxCol_AO].Value = "";
                        sView.Cells[colIndex, idxCol_AP].Value = "";
                        sView.Cells[colIndex, idxCol_AQ].Value = "";
                        sView.Cells[colIndex, idxCol_AR].Value = "";
                        sView.Cells[colIndex, idxCol_AS].Value = "";
                        sView.Cells[colIndex, idxCol_AT].Value = "";
                        sView.Cells[colIndex, idxCol_AI].Value = "";
                        sView.Cells[colIndex, idxCol_AK].Value = "";
                    }

                    // Uses the updated Count, so only the rows that remain are relocked.
                    for (int i = 0; i < tInfo.RowsValues.Count; i++)
                    {
                        sView.Cells[colIndex + i, idxCol_D].Locked = !ctDoanhNghiepSieuNho;
                        sView.Cells[colIndex + i, idxCol_G].Locked = !ctDoanhNghiepSieuNho;
                        sView.Cells[colIndex + i, idxCol_L].Locked = !ctDoanhNghiepSieuNho;
                        sView.Cells[colIndex + i, idxCol_P].Locked = !ctDoanhNghiepSieuNho;
                        sView.Cells[colIndex + i, idxCol_AE].Locked = !ctDoanhNghiepSieuNho;
                        sView.Cells[colIndex + i, idxCol_AL].Locked = !ctDoanhNghiepSieuNho;
                        sView.Cells[colIndex + i, idxCol_AN].Locked = !ctDoanhNghiepSieuNho;
                        sView.Cells[colIndex + i, idxCol_AO].Locked = !ctDoanhNghiepSieuNho;
                        sView.Cells[colIndex + i, idxCol_AI].Locked = !ctDoanhNghiepSieuNho;
                        sView.Cells[colIndex + i, idxCol_AK].Locked = !ctDoanhNghiepSieuNho;
                    }
                }
                #endregion

                // Positions of the category boxes come from the sheet info on each call, not from
                // fixed ids, so they stay correct after rows above them are removed.
                var ctDoanhNghiepNho = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhNghiepNho);
                var ctDoanhSieuNghiepNho = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhSieuNghiepNho);

                bool ckDoanhNghiepNho = (bool)winFpSpread.Sheets[0].Cells[ctDoanhNghiepNho.CellTemplate.RowIndex - 1, ctDoanhNghiepNho.CellTemplate.ColIndex - 1].Value;
                bool ckDoanhSieuNghiepNho = (bool)winFpSpread.Sheets[0].Cells[ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1].Value;

                #region DN nho
                if (idxRow == ctDoanhNghiepNho.CellTemplate.RowIndex - 1 && idxCol == ctDoanhNghiepNho.CellTemplate.ColIndex - 1)
                {
                    // The small and micro checkboxes are made mutually exclusive: ticking one
                    // unticks the other. The other's table is not cleared here. CellChange_0
                    // clears it when the value change fires for that cell.
                    if (ckDoanhNghiepNho)
                    {
                        winFpSpread.Sheets[0].Cells[ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1].Value = false;
                    }

                    HTKKCMCTableInfo tInfo = sInfo.Tables[1];
                    int colIndex = tInfo.Location.DataLocationTemplateRowStart - 1;
                    int rowCount = tInfo.RowsValues.Count;

                    if (!ckDoanhNghiepNho)
                    {
                        for (int i = 1; i < rowCount; i++)
                        {
                            sInfo.Tables[1].RowsValues.RemoveAt(1);
                            RemoveDataRows(sView, colIndex + 1, 1, sInfo);
                        }
                         
                        // Column C is cleared through Text and the numeric columns through Value,
                        // matching how Validate_0 reads each of them.
                        sView.Cells[colIndex, idxCol_C].Text = "";
                        sView.Cells[colIndex, idxCol_N].Value = "0";
                        sView.Cells[colIndex, idxCol_T].Value = "0";
                        sView.Cells[colIndex, idxCol_AH].Value = "0";
                        sView.Cells[colIndex, idxCol_AP].Value = ""; 
                    }

                    for (int i = 0; i < tInfo.RowsValues.Count; i++)
                    {
                        sView.Cells[colIndex + i, idxCol_C].Locked = !ckDoanhNghiepNho;
                        sView.Cells[colIndex + i, idxCol_N].Locked = !ckDoanhNghiepNho;
                        sView.Cells[colIndex + i, idxCol_T].Locked = !ckDoanhNghiepNho;
                        sView.Cells[colIndex + i, idxCol_AH].Locked = !ckDoanhNghiepNho;
                    }
                }
                #endregion DN nho 

                #region DN sieu nho
                // Mirrors the small-business branch for the micro box and Tables[2]. Ticking this
                // box unticks the small box, and unticking it trims and resets table 2 the same
                // way.
                if (idxRow == ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1 && idxCol == ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1)
                {
                    if (ckDoanhSieuNghiepNho)
                    {
                        winFpSpread.Sheets[0].Cells[ctDoanhNghiepNho.CellTemplate.RowIndex - 1, ctDoanhNghiepNho.CellTemplate.ColIndex - 1].Value = false;
                    }

                    HTKKCMCTableInfo tInfo = sInfo.Tables[2];
                    int colIndex = tInfo.Location.DataLocationTemplateRowStart - 1;
                    int rowCount = tInfo.RowsValues.Count;

                    if (!ckDoanhSieuNghiepNho)
                    {
                        for (int i = 1; i < rowCount; i++)
                        {
                            sInfo.Tables[2].RowsValues.RemoveAt(1);
                            RemoveDataRows(sView, colIndex + 1, 1, sInfo);
                        }

                        sView.Cells[colIndex, idxCol_C].Text = "";
                        sView.Cells[colIndex, idxCol_N].Value = "0";
                        sView.Cells[colIndex, idxCol_T].Value = "0";
                        sView.Cells[colIndex, idxCol_AH].Value = "0";
                        sView.Cells[colIndex, idxCol_AP].Value = "";
                    }

                    for (int i = 0; i < tInfo.RowsValues.Count; i++)
                    {
                        sView.Cells[colIndex + i, idxCol_C].Locked = !ckDoanhSieuNghiepNho;
                        sView.Cells[colIndex + i, idxCol_N].Locked = !ckDoanhSieuNghiepNho;
                        sView.Cells[colIndex + i, idxCol_T].Locked = !ckDoanhSieuNghiepNho;
                        sView.Cells[colIndex + i, idxCol_AH].Locked = !ckDoanhSieuNghiepNho;
                    }
                }

                #endregion DN sieu nho

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles a value change on sheet 0. iRow and iCol are 1-based here: they are compared
        /// with template indexes unchanged and with idxCol_X + 1, and reduced by 1 before they
        /// index cells.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex != 0)
                    return;

                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                var sView = winFpSpread.Sheets[0];

                var ctDoanhNghiepNho = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhNghiepNho);
                var ctDoanhSieuNghiepNho = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhSieuNghiepNho);

                bool ckDoanhNghiepNho = (bool)winFpSpread.Sheets[0].Cells[ctDoanhNghiepNho.CellTemplate.RowIndex - 1, ctDoanhNghiepNho.CellTemplate.ColIndex - 1].Value;
                bool ckDoanhSieuNghiepNho = (bool)winFpSpread.Sheets[0].Cells[ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1].Value;

                #region CellChange 7a 7b 7c 7d
                // A change to either category checkbox refreshes both tables 1 and 2. This also
                // catches the box unticked by ButtonClick_0, so its table gets cleared.
                if (iRow == ctDoanhNghiepNho.CellTemplate.RowIndex && iCol == ctDoanhNghiepNho.CellTemplate.ColIndex
                    || iRow == ctDoanhSieuNghiepNho.CellTemplate.RowIndex && iCol == ctDoanhSieuNghiepNho.CellTemplate.ColIndex)
                {
                    {
                        // Both tables are refreshed from the current box values, so this region's
                        // result does not depend on which box fired the event.
                        HTKKCMCTableInfo tInfo = sInfo.Tables[1];
                        int colIndex = tInfo.Location.DataLocationTemplateRowStart - 1;
                        int rowCount = tInfo.RowsValues.Count;

                        if (!ckDoanhNghiepNho)
                        {
                            // The first row is kept, the same way as in ButtonClick_0.
                            for (int i = 1; i < rowCount; i++)
                            {
                                sInfo.Tables[1].RowsValues.RemoveAt(1);
                                RemoveDataRows(sView, colIndex + 1, 1, sInfo);
                            }
                            sView.Cells[colIndex, idxCol_C].Text = "";
                            // The zeros match what ButtonClick_0 writes, so both handlers leave a
                            // reset row in the same state.
                            sView.Cells[colIndex, idxCol_N].Value = "0";
                            sView.Cells[colIndex, idxCol_T].Value = "0";
                            sView.Cells[colIndex, idxCol_AH].Value = "0";
                            sView.Cells[colIndex, idxCol_AP].Value = "";
                        }

                        for (int i = 0; i < tInfo.RowsValues.Count; i++)
                        {
                            sView.Cells[colIndex + i, idxCol_C].Locked = !ckDoanhNghiepNho;
                            sView.Cells[colIndex + i, idxCol_N].Locked = !ckDoanhNghiepNho;
                            sView.Cells[colIndex + i, idxCol_T].Locked = !ckDoanhNghiepNho;
                            sView.Cells[colIndex + i, idxCol_AH].Locked = !ckDoanhNghiepNho;
                        }
                    }

                    {
                        HTKKCMCTableInfo tInfo = sInfo.Tables[2];
                        int colIndex = tInfo.Location.DataLocationTemplateRowStart - 1;
                        int rowCount = tInfo.RowsValues.Count;

                        if (!ckDoanhSieuNghiepNho)
                        {
                            for (int i = 1; i < rowCount; i++)
                            {
                                sInfo.Tables[2].RowsValues.RemoveAt(1);
                                RemoveDataRows(sView, colIndex + 1, 1, sInfo);
                            }

                            sView.Cells[colIndex, idxCol_C].Text = "";
                            sView.Cells[colIndex, idxCol_N].Value = "0";
                            sView.Cells[colIndex, idxCol_T].Value = "0";
                            sView.Cells[colIndex, idxCol_AH].Value = "0";
                            sView.Cells[colIndex, idxCol_AP].Value = "";
                        }

                        for (int i = 0; i < tInfo.RowsValues.Count; i++)
                        {
                            sView.Cells[colIndex + i, idxCol_C].Locked = !ckDoanhSieuNghiepNho;
                            sView.Cells[colIndex + i, idxCol_N].Locked = !ckDoanhSieuNghiepNho;
                            sView.Cells[colIndex + i, idxCol_T].Locked = !ckDoanhSieuNghiepNho;
                            sView.Cells[colIndex + i, idxCol_AH].Locked = !ckDoanhSieuNghiepNho;
                        }
                    }
                }
                #endregion CellChange 7a 7b 7c 7d

                // Edits inside section I's table are dispatched by column. The bounds are rowStart
                // = start - 1 and rowEnd = rowStart + count. With a template start of 20 and 3
                // rows, they are 19 and 22, checked against the 1-based iRow, whose data rows are
                // 20 to 22.
                HTKKCMCTableInfo tInfoMucI = sInfo.Tables[0];
                int rowStart = tInfoMucI.Location.DataLocationTemplateRowStart - 1;
                int rowEnd = tInfoMucI.Location.DataLocationTemplateRowStart - 1 + tInfoMucI.RowsValues.Count;
                if (iRow >= rowStart && iRow <= rowEnd)
                {
                    #region I.2
                    // A new D value blanks L, P and the code columns AP and AQ that the G handler
                    // fills from them, so the place fields must be chosen again.
                    if (iCol == idxCol_D + 1)
                    {
                        sView.Cells[(int)iRow - 1, idxCol_L].Text = "";
                        sView.Cells[(int)iRow - 1, idxCol_AP].Text = "";
                        sView.Cells[(int)iRow - 1, idxCol_P].Text = "";
                        sView.Cells[(int)iRow - 1, idxCol_AQ].Text = "";
                    }
                    #endregion I.2

                    #region I.3
                    // A new G value rebuilds L and P from the code in AT of the same row. L shows
                    // the Key of the first dicTinhTP entry whose Value equals the code's first 3
                    // characters. When characters 3 and 4 are not "00", P also becomes a drop-down
                    // for that province and shows the Value of the dicQuanHuyen entry whose Key
                    // equals the whole code.
                    if (iCol == idxCol_G + 1)
                    {
                        string maCoQuanThuThue = sView.Cells[(int)iRow - 1, idxCol_AT].Text;

                        string maTinhThanhPho = "";
                        string maQuanHuyen = "";

                        // Both cells are unlocked and blanked first. A code with no matching
                        // entry, or one shorter than 5 characters, then leaves L and P empty and
                        // editable.
                        sView.Cells[(int)iRow - 1, idxCol_L].Locked = false;
                        sView.Cells[(int)iRow - 1, idxCol_P].Locked = false;

                        sView.Cells[(int)iRow - 1, idxCol_L].Text = "";
                        sView.Cells[(int)iRow - 1, idxCol_AP].Text = "";
                        sView.Cells[(int)iRow - 1, idxCol_P].Text = "";
                        sView.Cells[(int)iRow - 1, idxCol_AQ].Text = "";

                        if (maCoQuanThuThue.Length >= 5)
                        {
                            // Thue TP
                            if (maCoQuanThuThue.Substring(3, 2).Equals("00"))
                            {
                                // For example, the code "10100" gives the key "101". The loop
                                // stops at the first entry with that Value, locks L and copies the
                                // code into AP.
                                maTinhThanhPho = maCoQuanThuThue.Substring(0, 3);
                                foreach (var cot in HTKKWinDictionaryDiaDanh.dicTinhTP)
                                {
                                    if (cot.Value.Equals(maTinhThanhPho))
                                    {
                                        sView.Cells[(int)iRow - 1, idxCol_L].Text = cot.Key;
                                        sView.Cells[(int)iRow - 1, idxCol_L].Locked = true;
                                        sView.Cells[(int)iRow - 1, idxCol_AP].Text = cot.Value;
                                        break;
                                    }
                                }
                            }
                            // Thue QH
                            else
                            {
                                maTinhThanhPho = maCoQuanThuThue.Substring(0, 3);
                                maQuanHuyen = maCoQuanThuThue;
                                foreach (var cot in HTKKWinDictionaryDiaDanh.dicTinhTP)
                                {
                                    if (cot.Value.Equals(maTinhThanhPho))
                                    {
                                        sView.Cells[(int)iRow - 1, idxCol_L].Text = cot.Key;
                                        sView.Cells[(int)iRow - 1, idxCol_L].Locked = true;
                                        sView.Cells[(int)iRow - 1, idxCol_AP].Text = cot.Value;
                                        break;
                                    }
                                }

                                // A new combo cell type is built for each change from
                                // dicQuanHuyenByTinhTP[maTinhThanhPho], so P's choices always
                                // follow the province just taken from the code.
                                ComboBoxCellType ddlMaQuan = new ComboBoxCellType();
                                ddlMaQuan.Items = HTKKWinDictionaryDiaDanh.dicQuanHuyenByTinhTP[maTinhThanhPho];
                                sView.Cells[(int)iRow - 1, idxCol_P].CellType = ddlMaQuan;
                                sView.Cells[(int)iRow - 1, idxCol_P].Text = "";
                                foreach (var cot in HTKKWinDictionaryDiaDanh.dicQuanHuyen)
                                {
                                    if (cot.Key.Equals(maQuanHuyen))
                                    {
                                        // Only an exact match of the full code fills and locks P
                                        // and writes the code to AQ. Otherwise P stays an empty,
                                        // editable drop-down.
                                        sView.Cells[(int)iRow - 1, idxCol_P].Text = cot.Value;
                                        sView.Cells[(int)iRow - 1, idxCol_P].Locked = true;
                                        sView.Cells[(int)iRow - 1, idxCol_AQ].Text = cot.Key;
                                        break;
                                    }
                                }
                            }
                        }

                    }
                    #endregion I.3

                    #region I.12
                    // Changing L blanks P and its code in AQ, since a district picked for the
                    // previous L no longer applies.
                    if (iCol == idxCol_L + 1)
                    {
                        sView.Cells[(int)iRow - 1, idxCol_P].Text = "";
                        sView.Cells[(int)iRow - 1, idxCol_AQ].Text = "";
                    }
                    #endregion I.12

                    #region I.21
                    // Non-numeric text in AL is removed as soon as it is entered.
                    // HTKKFormater.IsNumber decides what counts as a number, and Validate_0
                    // applies the same test.
                    if (iCol == idxCol_AL + 1)
                    {
                        string val = sView.Cells[(int)iRow - 1, idxCol_AL].Text;
                        if (!HTKKFormater.IsNumber(val))
                        {
                            sView.Cells[(int)iRow - 1, idxCol_AL].Text = "";
                        }
                    }
                    #endregion I.21
                }

                #region CT lan thay the
                // The 0-based T_2 id is raised by 1 on both axes to match the 1-based event.
                if (iRow == CellId_ctLanThayThe[1] + 1 && iCol == CellId_ctLanThayThe[0] + 1)
                {
                    if (PeriodInfo.LoaiToKhai.Equals("T"))
                    {
                        string lanThayThe = sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Text;
                        // Text that ConvertHelpers.ConvertToInt reads as 0 is blanked, which
                        // Validate_0 then flags as missing. Any other text is rewritten from the
                        // integer ConvertToInt returns, so the cell holds only that number's
                        // string. For non-"T" declarations the text is left untouched.
                        if (ConvertHelpers.ConvertToInt(lanThayThe) == 0)
                        {
                            sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Text = "";
                        }
                        else
                        {
                            sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Text = ConvertHelpers.ConvertToString(ConvertHelpers.ConvertToInt(lanThayThe));
                        }

                    }
                }
                #endregion CT lan thay the
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns false only when Validate_0 left tab 0 pink. The level-1 entries in levelWarning
        /// turn a tab yellow only if it is currently white. Any other level resets the tab to white.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // valid is fixed right after Validate_0 and before levelWarning is applied. An entry
            // that turns tab 0 pink in the loop therefore does not change the returned value.
            bool valid = true;
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
            if (winFpSpread.TabStrip[0].BackColor == Color.Pink)
                valid = false;
            foreach (var lw in levelWarning)
            {
                int tabIndex = lw.Key;
                int level = lw.Value;

                // For example, level 2 makes any tab pink. Level 1 turns a white tab yellow and
                // leaves pink or yellow tabs alone. Level 0 or 3 makes the tab white, even if it
                // was pink.
                if (level == 2 && winFpSpread.TabStrip[tabIndex].BackColor != Color.Pink)
                    winFpSpread.TabStrip[tabIndex].BackColor = Color.Pink;
                else if (level == 1 && winFpSpread.TabStrip[tabIndex].BackColor == Color.White)
                    winFpSpread.TabStrip[tabIndex].BackColor = Color.Yellow;
                else if (level != 1 && level != 2)
                    winFpSpread.TabStrip[tabIndex].BackColor = Color.White;
            }
            return valid;
        }

        /// <summary>
        /// Recomputes every mark on sheet 0 and then colours tab 0 pink, yellow or white for
        /// warningLevel 2, 1 or 0. Each check calls RemoveValidate on its cell before it may set a
        /// pink mark (an error) or a yellow mark (a warning), so marks from an earlier run do not
        /// linger on cells that now pass.
        /// </summary>
        private void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                var sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                // Only ever raised. Pink checks set it to 2, and the AI/AK warnings use Math.Max
                // to reach at least 1, so once it is 2 it stays 2.
                int warningLevel = 0;
                #region Msg
                // Message texts are read from the sheet's own cells E_15 to E_35 through
                // HTKKFile.GetMessage. The wording of every mark therefore comes from the sheet,
                // not from this code.
                string MsgColorYellow = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15"));
                string MsgBatBuoc = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16"));
                string MsgCoChonMayDong = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17"));
                string MsgDNNhoLaoDongNN = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18"));
                string MsgSaiVonNN = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19"));
                string MsgSaiTNNN = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20"));
                string MsgSaiTLNN = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21"));
                string MsgDNNhoLaoDong = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22"));
                string MsgSaiVon = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string MsgSaiTN = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24"));
                string MsgSaiTL = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25"));
                string MsgDNSieuNhoLaoDongNN = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26"));
                string MsgSaiTNToiDaNN = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_27"));
                string MsgChuaChonMucI = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28"));
                string MsgBatBuocMucI_2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34"));
                string MsgRongTCThue = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29"));
                string MsgRongNgayDangKyVonThap = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30"));
                string MsgRongNgayDangKyVon0 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_31"));
                string MsgDinhDangNDDKV = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32"));
                string MsgNgayDKVLon = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_33"));
                string MsgNamDN = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35"));
                #endregion Msg

                #region CT lan thay the
                // Only a "T" declaration needs the count in T_2. For any other type, T_2's mark is
                // neither cleared nor set here.
                if (PeriodInfo.LoaiToKhai.Equals("T"))
                {
                    string lanThayThe = sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Text;
                    HTKKFile.RemoveValidate(sView, CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]);
                    if (lanThayThe.Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ctLanThayThe[1], CellId_ctLanThayThe[0], MsgRongTCThue);
                        warningLevel = 2;
                    }
                }
                #endregion

                // Like the other bool casts in this file, these throw on a null Value. The catch
                // below then turns tab 0 pink.
                bool ct7a = (bool)sView.Cells[CellId_ct7a[1], CellId_ct7a[0]].Value;
                bool ct7b = (bool)sView.Cells[CellId_ct7b[1], CellId_ct7b[0]].Value;
                bool ct7c = (bool)sView.Cells[CellId_ct7c[1], CellId_ct7c[0]].Value;
                bool ct7d = (bool)sView.Cells[CellId_ct7d[1], CellId_ct7d[0]].Value;

                HTKKFile.RemoveValidate(sView, CellId_ct7a[1], CellId_ct7a[0]);
                HTKKFile.RemoveValidate(sView, CellId_ct7b[1], CellId_ct7b[0]);
                HTKKFile.RemoveValidate(sView, CellId_ct7c[1], CellId_ct7c[0]);
                HTKKFile.RemoveValidate(sView, CellId_ct7d[1], CellId_ct7d[0]);
                // At least one of 7a to 7d must be ticked, or all four turn pink. If some are
                // ticked but 7a and 7b differ, both turn yellow. That warning does not raise
                // warningLevel, so on its own it leaves the tab white.
                if ((ct7a | ct7b | ct7c | ct7d) == true)
                {
                    if (ct7a != ct7b)
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView, CellId_ct7a[1], CellId_ct7a[0], MsgCoChonMayDong);
                        HTKKFile.SetNodeBackGroundYellow(sView, CellId_ct7b[1], CellId_ct7b[0], MsgCoChonMayDong);
                    }
                }
                else
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct7a[1], CellId_ct7a[0], MsgColorYellow);
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct7b[1], CellId_ct7b[0], MsgColorYellow);
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct7c[1], CellId_ct7c[0], MsgColorYellow);
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct7d[1], CellId_ct7d[0], MsgColorYellow);

                    warningLevel = 2;
                }

                #region Muc I
                if (ct7d)
                {
                    HTKKCMCTableInfo tInfo = sInfo.Tables[0];
                    int colIndex = tInfo.Location.DataLocationTemplateRowStart - 1;
                    for (int i = 0; i < tInfo.RowsValues.Count; i++)
                    {
                        string col_D = sView.Cells[colIndex + i, idxCol_D].Text;
                        string col_G = sView.Cells[colIndex + i, idxCol_G].Text;
                        string col_L = sView.Cells[colIndex + i, idxCol_L].Text;
                        string col_P = sView.Cells[colIndex + i, idxCol_P].Text;
                        string col_AE = sView.Cells[colIndex + i, idxCol_AE].Text;
                        string col_AL = sView.Cells[colIndex + i, idxCol_AL].Text;
                        string col_AN = sView.Cells[colIndex + i, idxCol_AN].Text;
                        string col_AO = sView.Cells[colIndex + i, idxCol_AO].Text;
                        string col_AI = sView.Cells[colIndex + i, idxCol_AI].Text;
                        string col_AK = sView.Cells[colIndex + i, idxCol_AK].Text;

                        HTKKFile.RemoveValidate(sView, colIndex + i, idxCol_D);
                        HTKKFile.RemoveValidate(sView, colIndex + i, idxCol_G);
                        HTKKFile.RemoveValidate(sView, colIndex + i, idxCol_L);
                        HTKKFile.RemoveValidate(sView, colIndex + i, idxCol_P);
                        HTKKFile.RemoveValidate(sView, colIndex + i, idxCol_AE);
                        HTKKFile.RemoveValidate(sView, colIndex + i, idxCol_AL);
                        HTKKFile.RemoveValidate(sView, colIndex + i, idxCol_AN);
                        HTKKFile.RemoveValidate(sView, colIndex + i, idxCol_AO);
                        HTKKFile.RemoveValidate(sView, colIndex + i, idxCol_AI);
                        HTKKFile.RemoveValidate(sView, colIndex + i, idxCol_AK);

                        if (col_D.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_D, MsgRongTCThue);
                            warningLevel = 2;
                        }
                        if (col_G.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_G, MsgRongTCThue);
                            warningLevel = 2;
                        }
                        if (col_L.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_L, MsgRongTCThue);
                            warningLevel = 2;
                        }
                        if (col_P.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_P, MsgRongTCThue);
                            warningLevel = 2;
                        }    
                        if (col_AE.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_AE, MsgRongTCThue);
                            warningLevel = 2;
                        }
                        if (col_AL.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_AL, MsgRongTCThue);
                            warningLevel = 2;
                        }    
                        else
                        {
                            // Non-numeric text and a numeric zero both turn AL pink but with
                            // different messages. For example, "abc" gets the first message and
                            // "0" gets the second.
                            if (!HTKKFormater.IsNumber(col_AL))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_AL, MsgRongNgayDangKyVonThap);
                                warningLevel = 2;
                            }    
                            else if(ConvertHelpers.ConvertToDouble(col_AL) == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_AL, MsgRongNgayDangKyVon0);
                                warningLevel = 2;
                            }    
                        }    
                        if (col_AN.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_AN, MsgRongTCThue);
                            warningLevel = 2;
                        }
                        // A blank AI or AK is only a yellow warning, and it raises warningLevel to
                        // at least 1.
                        if(col_AI.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sView, colIndex + i, idxCol_AI, MsgNamDN);
                            warningLevel = Math.Max(warningLevel, 1);
                        }
                        if(col_AK.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sView, colIndex + i, idxCol_AK, MsgNamDN);
                            warningLevel = Math.Max(warningLevel, 1);
                        }    
                        if (col_AO.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_AO, MsgRongTCThue);
                            warningLevel = 2;
                        }
                        else
                        {
                            DateTime NDDKV;
                            // A date that fails to parse, or falls before the fixed lower bound,
                            // gets the format message. A valid date later than today gets its own
                            // message instead.
                            if(HTKKFormater.IsDateTime(col_AO, "dd/MM/yyyy", out NDDKV) && NDDKV >= DateTime.ParseExact("01/01/1900", "dd/MM/yyyy", CultureInfo.InvariantCulture))
                            {
                                // Built from the date parts only, so the time of day is dropped
                                // and a date equal to today passes.
                                DateTime nowDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                                if (NDDKV > nowDate)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_AO, MsgNgayDKVLon);
                                    warningLevel = 2;
                                }
                            }    
                            else
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_AO, MsgDinhDangNDDKV);
                                warningLevel = 2;
                            }    
                        }
                    }
                }
                else
                {
                    // With 7d off, only the first row's marks are cleared. ButtonClick_0 trims the
                    // table to that single row when 7d is unticked.
                    HTKKCMCTableInfo tInfo = sInfo.Tables[0];
                    int colIndex = tInfo.Location.DataLocationTemplateRowStart - 1;

                    HTKKFile.RemoveValidate(sView, colIndex, idxCol_D);
                    HTKKFile.RemoveValidate(sView, colIndex, idxCol_G);
                    HTKKFile.RemoveValidate(sView, colIndex, idxCol_L);
                    HTKKFile.RemoveValidate(sView, colIndex, idxCol_P);
                    HTKKFile.RemoveValidate(sView, colIndex, idxCol_AE);
                    HTKKFile.RemoveValidate(sView, colIndex, idxCol_AL);
                    HTKKFile.RemoveValidate(sView, colIndex, idxCol_AN);
                    HTKKFile.RemoveValidate(sView, colIndex, idxCol_AO);
                    HTKKFile.RemoveValidate(sView, colIndex, idxCol_AI);
                    HTKKFile.RemoveValidate(sView, colIndex, idxCol_AK);
                }    
                #endregion Muc I

                #region Muc II
                var ctDoanhNghiepNho = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhNghiepNho);
                var ctDoanhSieuNghiepNho = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhSieuNghiepNho);

                bool ckDoanhNghiepNho = (bool)sView.Cells[ctDoanhNghiepNho.CellTemplate.RowIndex - 1, ctDoanhNghiepNho.CellTemplate.ColIndex - 1].Value;
                bool ckDoanhSieuNghiepNho = (bool)sView.Cells[ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1].Value;
                HTKKFile.RemoveValidate(sView, ctDoanhNghiepNho.CellTemplate.RowIndex - 1, ctDoanhNghiepNho.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(sView, ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1);
                // Ticking both category boxes is an error on both. Their marks were cleared just
                // above, so a single ticked box shows no mark from this check.
                if (ckDoanhNghiepNho && ckDoanhSieuNghiepNho)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, ctDoanhNghiepNho.CellTemplate.RowIndex - 1, ctDoanhNghiepNho.CellTemplate.ColIndex - 1, MsgBatBuoc);
                    HTKKFile.SetNodeBackGroundPink(sView, ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1, MsgBatBuoc);
                    warningLevel = 2;
                }
                #region DN nho
                // Tables from index 1 onward are walked and told apart by TableName, not by index.
                // A table with any other name has its marks cleared but gets no checks.
                for (int sc = 1; sc < sInfo.Tables.Count; sc++)
                {
                    HTKKCMCTableInfo tInfo = sInfo.Tables[sc];
                    int colIndex = tInfo.Location.DataLocationTemplateRowStart - 1;

                    for (int i = 0; i < tInfo.RowsValues.Count; i++)
                    {
                        string col_C = sView.Cells[colIndex + i, idxCol_C].Text;
                        string col_AP = sView.Cells[colIndex + i, idxCol_AP].Text;
                        double col_N = Convert.ToDouble(sView.Cells[colIndex + i, idxCol_N].Value);
                        double col_T = Convert.ToDouble(sView.Cells[colIndex + i, idxCol_T].Value);
                        double col_AH = Convert.ToDouble(sView.Cells[colIndex + i, idxCol_AH].Value);

                        bool flag = false;

                        HTKKFile.RemoveValidate(sView, colIndex + i, idxCol_C);
                        HTKKFile.RemoveValidate(sView, colIndex + i, idxCol_N);
                        HTKKFile.RemoveValidate(sView, colIndex + i, idxCol_T);
                        HTKKFile.RemoveValidate(sView, colIndex + i, idxCol_AH);

                        // Required fields are checked only while the box is ticked, but the limit
                        // checks run for every row either way. A row reset to zeros by the click
                        // handlers passes them.
                        if (tInfo.TableName.Equals("Doanh_nghiep_nho"))
                        {
                            if (ckDoanhNghiepNho)
                            {
                                if (col_C.Equals(""))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_C, MsgRongTCThue);
                                    warningLevel = 2;
                                }
                                if (col_N == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_N, MsgRongTCThue);
                                    warningLevel = 2;
                                }                       
                                if (col_AH == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_AH, MsgRongTCThue);
                                    warningLevel = 2;
                                }
                            }
                            // For AP II.1 or I.a1, N above 100 is an error. T and AH fail only
                            // together, since T ≤ 50,000,000,000 or AH ≤ 20,000,000,000 sets flag.
                            // For example, T = 60,000,000,000 with AH = 10,000,000,000 passes;
                            // with AH = 25,000,000,000, both cells turn pink.
                            if (col_AP.Equals(maLinhVuNN) || col_AP.Equals(maLinhVuCN))
                            {
                                if (col_N > 100)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_N, MsgDNNhoLaoDongNN);
                                    warningLevel = 2;
                                }
                                if (col_T <= 50000000000)
                                {
                                    flag = true;
                                }
                                if (col_AH <= 20000000000)
                                {
                                    flag = true;
                                }

                                if (flag == false)
                                {
                                    if (col_T > 50000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_T, MsgSaiTNNN);
                                        warningLevel = 2;
                                    }
                                    if (col_AH > 20000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_AH, MsgDNNhoLaoDong);
                                        warningLevel = 2;
                                    }
                                }
                            }
                            else
                            {
                                // For any other AP, N above 50 is an error. T and AH fail together
                                // only when T is above 100,000,000,000 and AH is above
                                // 50,000,000,000.
                                if (col_N > 50)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_N, MsgSaiVonNN);
                                    warningLevel = 2;
                                }
                                if (col_T <= 100000000000)
                                {
                                    flag = true;
                                }
                                if (col_AH <= 50000000000)
                                {
                                    flag = true;
                                }

                                if (flag == false)
                                {
                                    if (col_T > 100000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_T, MsgSaiTLNN);
                                        warningLevel = 2;
                                    }
                                    if (col_AH > 50000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_AH, MsgSaiVon);
                                        warningLevel = 2;
                                    }
                                }
                            }
                        }
                        else if (tInfo.TableName.Equals("Doanh_nghiep_sieu_nho"))
                        {
                            if (ckDoanhSieuNghiepNho)
                            {
                                if (col_C.Equals(""))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_C, MsgRongTCThue);
                                    warningLevel = 2;
                                }
                                if (col_N == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_N, MsgRongTCThue);
                                    warningLevel = 2;
                                }                           
                                if (col_AH == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_AH, MsgRongTCThue);
                                    warningLevel = 2;
                                }
                            }
                            // In the micro table, N above 10 is an error whatever AP holds, and
                            // this applies even when the box is unticked.
                            if(col_N > 10)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_N, MsgSaiTN);
                                warningLevel = 2;
                            }    
                            // Micro limits: for AP II.1 or I.a1, both T and AH must exceed
                            // 3,000,000,000 to fail. For other AP values, T must exceed
                            // 10,000,000,000 and AH must exceed 3,000,000,000.
                            if (col_AP.Equals(maLinhVuNN) || col_AP.Equals(maLinhVuCN))
                            {
                                if (col_T <= 3000000000)
                                {
                                    flag = true;
                                }
                                if (col_AH <= 3000000000)
                                {
                                    flag = true;
                                }

                                if (flag == false)
                                {
                                    if (col_T > 3000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_T, MsgSaiTL);
                                        warningLevel = 2;
                                    }
                                    if (col_AH > 3000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_AH, MsgSaiTNToiDaNN);
                                        warningLevel = 2;
                                    }
                                }
                            }
                            else
                            {
                                if (col_T <= 10000000000)
                                {
                                    flag = true;
                                }
                                if (col_AH <= 3000000000)
                                {
                                    flag = true;
                                }

                                if (flag == false)
                                {
                                    if (col_T > 10000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_T, MsgDNSieuNhoLaoDongNN);
                                        warningLevel = 2;
                                    }
                                    if (col_AH > 3000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, colIndex + i, idxCol_AH, MsgSaiTNToiDaNN);
                                        warningLevel = 2;
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion DN nho
                #endregion Muc II

                #region Muc III - I
                bool choseMucI = false;
                bool choseMucIII = false;

                if (ckDoanhNghiepNho || ckDoanhSieuNghiepNho)
                {
                    choseMucIII = true;
                }

                var ctThamChieu_A = sInfo.StaticCells.Find(cell => cell.Path == pathCTII_a);


                // range is how far the anchor has moved from template row 82. Each listed template
                // row is shifted by range and made 0-based. For example, an anchor at row 85 gives
                // range 3, so the entry "82" reads sheet row 82 - 1 + 3 = 84.
                int range = ctThamChieu_A.CellTemplate.RowIndex - 82;
                string emStr = "82~84~86~88~90~92~94~96~98~100~102~104~106~108~110~112~114~116~118~120~122~124~126~128~130~132~134~136~140~142~144~146~148~150~152~154~156~158~160~162~164~166~168";
                string[] emArr = emStr.Split('~');
                // Stops at the first ticked box. A null Value in any listed cell reached before
                // that throws on the bool cast.
                for (int i = 0; i < emArr.Length; i++)
                {
                    bool chon = (bool)sView.Cells[ConvertHelpers.ConvertToInt(emArr[i]) - 1 + range, idxCol_D].Value;
                    if (chon)
                    {
                        choseMucI = true;
                        break;
                    }
                }

                // If both are chosen, both category boxes and every listed D cell turn pink. If
                // exactly one is chosen, only the D marks are cleared here; the box marks were
                // already cleared in section II. If neither is chosen, all of them turn pink with
                // the not-chosen message.
                if (choseMucI && choseMucIII)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, ctDoanhNghiepNho.CellTemplate.RowIndex - 1, ctDoanhNghiepNho.CellTemplate.ColIndex - 1, MsgBatBuocMucI_2);
                    HTKKFile.SetNodeBackGroundPink(sView, ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1, MsgBatBuocMucI_2);
                    for (int i = 0; i < emArr.Length; i++)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ConvertHelpers.ConvertToInt(emArr[i]) - 1 + range, idxCol_D, MsgBatBuocMucI_2);
                    }
                    warningLevel = 2;
                }
                else if (choseMucI || choseMucIII)
                {
                    for (int i = 0; i < emArr.Length; i++)
                    {
                        HTKKFile.RemoveValidate(sView, ConvertHelpers.ConvertToInt(emArr[i]) - 1 + range, idxCol_D);
                    }
                }
                else
                {
                    HTKKFile.SetNodeBackGroundPink(sView, ctDoanhNghiepNho.CellTemplate.RowIndex - 1, ctDoanhNghiepNho.CellTemplate.ColIndex - 1, MsgChuaChonMucI);
                    HTKKFile.SetNodeBackGroundPink(sView, ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1, MsgChuaChonMucI);

                    for (int i = 0; i < emArr.Length; i++)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ConvertHelpers.ConvertToInt(emArr[i]) - 1 + range, idxCol_D, MsgChuaChonMucI);
                    }
                    warningLevel = 2;
                }
                #endregion Muc III - I

                if(warningLevel == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (warningLevel == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // A failure anywhere in the checks marks tab 0 pink, so isValidDuLieuTK reports
                // the sheet as invalid.
                winFpSpread.TabStrip[0].BackColor = Color.Pink;
            }
        }

        /// <summary>
        /// Deletes rowCount sheet rows starting at 0-based frRow, then moves every later table
        /// start and the static cells up to match. Callers remove the matching RowsValues entries
        /// themselves, before calling. Any exception is swallowed without logging.
        /// </summary>
        public static void RemoveDataRows(SheetView sView, int frRow, int rowCount, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                if (rowCount <= 0)
                    return;

                sView.Rows.Remove(frRow, rowCount);

                foreach (var tInfo in sInfo.Tables)
                {
                    // Template starts are 1-based, so frRow + 1 is the first deleted row in those
                    // terms, and only tables starting after it are shifted. For example, deleting
                    // frRow 20 (row 21) moves a table starting at 30 to 29 and leaves one starting
                    // at 20 where it is.
                    if (tInfo.Location.DataLocationTemplateRowStart > frRow + 1)
                    {
                        tInfo.Increment(rowCount * -1);
                    }
                }
                // Static cells, including the category boxes and the anchor used in Validate_0,
                // are shifted by the same negative count from frRow. IncrementStaticCell decides
                // which cells move.
                sInfo.IncrementStaticCell(frRow, rowCount * -1);
            }
            catch (Exception)
            {
            }

        }

        #region Import XML
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Validate KeyPress
        /// <summary>
        /// Filters typed keys on sheet 0, where idxRow and idxCol are 0-based. Keys typed into AL
        /// of section I's data rows, or into the count cell T_2, go through
        /// GeneralFunctions.CompareKeycode with argument 1. Unlike most handlers here, it logs an
        /// error and then rethrows it to the caller.
        /// </summary>
        public void KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
        {
            try
            {
                if (idxSheet == 0)
                {
                    var sView = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                    #region Bảng I
                    {
                        HTKKCMCTableInfo tInfo = sInfo.Tables[0];
                        int colIndex = tInfo.Location.DataLocationTemplateRowStart - 1;
                        // colIndexE is the last data row, so the range covers exactly the rows in
                        // RowsValues. With a template start of 20 and 3 rows, it runs from 19 to
                        // 21.
                        int colIndexE = colIndex + tInfo.RowsValues.Count - 1;
                        if (idxRow >= colIndex && idxRow <= colIndexE)
                        {
                            if (idxCol == idxCol_AL)
                            {
                                GeneralFunctions.CompareKeycode(e, 1);
                            }
                        }
                    }
                    #endregion
                    // T_2 gets the same key filter as AL, and CellChange_0 then normalises the
                    // entered count.
                    if (idxRow == CellId_ctLanThayThe[1] && idxCol == CellId_ctLanThayThe[0])
                    {
                        GeneralFunctions.CompareKeycode(e, 1);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion
    }
}
