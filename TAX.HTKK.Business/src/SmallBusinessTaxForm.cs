/*
 * Drives sheet 0 of a FarPoint spreadsheet form: it sets marks and cell locks from checkbox state
 * when data is bound, and it reacts to button clicks, cell changes and key presses. It also
 * validates the sheet before the form is accepted. The handlers read the layout from
 * ToKhaiInfo.SheetInfos[0]. Tables[0] follows checkbox 7d, and Tables[1] and Tables[2] follow two
 * enterprise-size checkboxes found by path in StaticCells. When one of these checkboxes is
 * cleared, all rows of its table but the first are deleted from RowsValues and from the sheet
 * through RemoveDataRows, which also adjusts the stored template positions. Validate colours cells
 * and tab 0, and isValidDuLieuTK reads tab 0's colour, together with a caller-supplied warning
 * map, to return the result.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Screen logic for sheet 0 of the form. Cell ids here are 0-based; where a handler receives
    /// 1-based row/column, it subtracts 1 before indexing the sheet.
    /// </summary>
    public class SmallBusinessTaxForm
    {
        //Cell static
        private static string cellId_ctLanDau = "G_2";
        /// <summary>
        /// Cell ids are "Column_Row" strings. ArrayCellId returns them as [col, row], so every use
        /// indexes Cells[id[1], id[0]].
        /// </summary>
        private static string cellId_ctThayThe = "K_2";
        /// <summary>
        /// Count cell beside the two report-type marks. AutoBindData_0 locks it when LoaiToKhai is
        /// "C" and unlocks it otherwise. CellChange_0 rewrites a zero entry as blank, KeyPress
        /// limits typing to digits, and Validate requires it to be non-empty when LoaiToKhai is
        /// "T".
        /// </summary>
        private static string cellId_ctLanThayThe = "T_2";
        //hệ số kê khai
        private static string cellId_ct7a = "D_47";
        /// <summary>
        /// Cells 7a to 7d sit in column D, two template rows apart. Validate requires at least one
        /// of the four to be ticked and gives a yellow warning when only one of 7a and 7b is
        /// ticked.
        /// </summary>
        private static string cellId_ct7b = "D_49";
        private static string cellId_ct7c = "D_51";
        /// <summary>
        /// 7d is the only one of the four with effects outside Validate. It sets the locks on
        /// Tables[0] in AutoBindData_0 and ButtonClick_0, and clearing it collapses that table to
        /// one row.
        /// </summary>
        private static string cellId_ct7d = "D_53";

        /// <summary>
        /// A new array is parsed on every access, so callers never share one mutable array.
        /// </summary>
        private static int[] CellId_ctLanDau
        {
            // The string field is the single source for this position. Editing it moves every read
            // and write of the first-time mark at once.
            get { return GeneralFunctions.ArrayCellId(cellId_ctLanDau); }
        }
        /// <summary>
        /// Written only in AutoBindData_0, which sets it to "X" or "" opposite to CellId_ctLanDau.
        /// No handler here reads it back.
        /// </summary>
        private static int[] CellId_ctThayThe
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ctThayThe); }
        }
        /// <summary>
        /// Used by AutoBindData_0, CellChange_0, Validate and KeyPress. CellChange_0 compares it
        /// after adding 1, because that handler gets 1-based positions, while KeyPress compares it
        /// directly.
        /// </summary>
        private static int[] CellId_ctLanThayThe
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ctLanThayThe); }
        }
        /// <summary>
        /// 7a, 7b and 7c are read only by Validate. Their ticks have no effect on locks or table
        /// rows.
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
        /// <summary>
        /// Read as a bool by AutoBindData_0, ButtonClick_0 and Validate. A null Value makes the
        /// unboxing cast throw in each of them.
        /// </summary>
        private static int[] CellId_ct7d
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct7d); }
        }

        //biến path
        private string pathCtDoanhNghiepNho = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CT08/CT_I/ct_a";
        /// <summary>
        /// Both paths are matched exactly against StaticCells[].Path to find the two
        /// enterprise-size checkboxes. If the template's path changes, the lookups fail and the
        /// dereferences that follow throw.
        /// </summary>
        private string pathCtDoanhSieuNghiepNho = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CT08/CT_I/ct_b";
        /// <summary>
        /// Located only in Validate. Its template row, minus 82, is the offset applied to every
        /// entry of the sector checkbox list.
        /// </summary>
        private string pathCTII_a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CT08/CT_II/ct_1";

        //biến mã lĩnh vực ngành nghề
        private string maLinhVuNN = "II.1";
        /// <summary>
        /// Validate compares column AO text with maLinhVuNN and maLinhVuCN to choose the tighter
        /// limits. Any other AO value, including an empty one, takes the other-sector branch.
        /// </summary>
        private string maLinhVuCN = "I.a1";
        private string maLinhVuTM = "I.a2";

        /// <summary>
        /// Nothing shown in this class sets this flag, so IFlag always returns false.
        /// </summary>
        private bool iflag = false;
        public bool IFlag()
        {
            return iflag;
        }

        /// <summary>
        /// No state is set here. The sheet, the layout and the period all come in as arguments to
        /// each handler, so one instance can serve repeated calls.
        /// </summary>
        public SmallBusinessTaxForm() { }

        #region Chuyển đổi chỉ số Cell và Column _ Chỉ số Index là 0
        /// <summary>
        /// Subtracting 1 gives the 0-based column index that SheetView.Cells expects. In
        /// CellChange_0, 1 is added back to compare with its 1-based iCol.
        /// </summary>
        private int idxCol_C { get { return HTKKFile.ColumnLettersToIndex("C") - 1; } }
        /// <summary>
        /// For D, a 1-based index of 4 gives idxCol_D = 3. Each property re-runs the conversion on
        /// every access.
        /// </summary>
        private int idxCol_D { get { return HTKKFile.ColumnLettersToIndex("D") - 1; } }
        private int idxCol_G { get { return HTKKFile.ColumnLettersToIndex("G") - 1; } }
        private int idxCol_L { get { return HTKKFile.ColumnLettersToIndex("L") - 1; } }
        private int idxCol_P { get { return HTKKFile.ColumnLettersToIndex("P") - 1; } }
        /// <summary>
        /// Column W is only cleared, in ButtonClick_0. No handler here locks it or validates it.
        /// </summary>
        private int idxCol_W { get { return HTKKFile.ColumnLettersToIndex("W") - 1; } }
        private int idxCol_AE { get { return HTKKFile.ColumnLettersToIndex("AE") - 1; } }
        private int idxCol_AL { get { return HTKKFile.ColumnLettersToIndex("AL") - 1; } }
        /// <summary>
        /// AN is the sector cell of Tables[0]. It is locked with 7d and required by Validate.
        /// </summary>
        private int idxCol_AN { get { return HTKKFile.ColumnLettersToIndex("AN") - 1; } }
        /// <summary>
        /// AO holds a code. In Tables[0], CellChange_0 writes the province code here. In Tables[1]
        /// and Tables[2], Validate reads it as the sector code compared with maLinhVuNN and
        /// maLinhVuCN.
        /// </summary>
        private int idxCol_AO { get { return HTKKFile.ColumnLettersToIndex("AO") - 1; } }
        /// <summary>
        /// AP receives the district code that CellChange_0 writes next to the district name in P.
        /// It is cleared whenever L, D or G changes.
        /// </summary>
        private int idxCol_AP { get { return HTKKFile.ColumnLettersToIndex("AP") - 1; } }
        private int idxCol_AQ { get { return HTKKFile.ColumnLettersToIndex("AQ") - 1; } }
        /// <summary>
        /// AQ and AR are only cleared, when 7d is unchecked in ButtonClick_0.
        /// </summary>
        private int idxCol_AR { get { return HTKKFile.ColumnLettersToIndex("AR") - 1; } }
        private int idxCol_N { get { return HTKKFile.ColumnLettersToIndex("N") - 1; } }
        private int idxCol_T { get { return HTKKFile.ColumnLettersToIndex("T") - 1; } }
        /// <summary>
        /// AS holds the region code string that both AutoBindData_0 and CellChange_0 split into
        /// province and district parts.
        /// </summary>
        private int idxCol_AS { get { return HTKKFile.ColumnLettersToIndex("AS") - 1; } }
        private int idxCol_AH { get { return HTKKFile.ColumnLettersToIndex("AH") - 1; } }
        #endregion

        /// <summary>
        /// PreBindData
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                // The log entry is tagged with the running method's name. Execution then continues
                // as if the call had completed.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets the report type marks and the lock state of every table row from the checkboxes
        /// currently on the sheet. The (bool) casts need each checkbox Value to be a non-null bool;
        /// otherwise the exception is logged and the remaining locks are left as they were.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Tables[0], Tables[1] and Tables[2] are addressed by position. A layout with
                // fewer tables throws here or below, and the exception is only logged.
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                /* Tính chất hồ sơ */
                if (PeriodInfo.LoaiToKhai.Equals("C"))
                {
                    // Any LoaiToKhai value other than "C", including "T", goes to the else branch.
                    // That branch swaps the two marks and unlocks the count cell.
                    sView.Cells[CellId_ctLanDau[1], CellId_ctLanDau[0]].Text = "X";
                    sView.Cells[CellId_ctThayThe[1], CellId_ctThayThe[0]].Text = "";
                    // A locked count cell keeps a first-time declaration from carrying a
                    // replacement count.
                    sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Locked = true;
                }
                else
                {
                    sView.Cells[CellId_ctLanDau[1], CellId_ctLanDau[0]].Text = "";
                    sView.Cells[CellId_ctThayThe[1], CellId_ctThayThe[0]].Text = "X";
                    // The count cell becomes editable. When LoaiToKhai is "T", Validate marks it
                    // pink while it is empty.
                    sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Locked = false;
                }

                // Read once before the loop, so one checkbox state applies to every row of
                // Tables[0].
                bool chkCt7d = (bool)sView.Cells[CellId_ct7d[1], CellId_ct7d[0]].Value;
                /* Chỉ tiêu 8 (*) Phần I Chỉ tiêu tổng hợp */
                HTKKCMCTableInfo tblaHSKD = sInfo.Tables[0];
                // DataLocationTemplateRowStart is 1-based, so subtracting 1 gives the 0-based
                // sheet row of the table's first data row.
                int idxFrRow_aHSKD = tblaHSKD.Location.DataLocationTemplateRowStart - 1;
                // RowsValues and the sheet rows must correspond one to one from the start row.
                // Example: DataLocationTemplateRowStart 60 with 3 values touches 0-based rows 59,
                // 60 and 61.
                for (int idxRow = 0; idxRow < tblaHSKD.RowsValues.Count; idxRow++)
                {
                    #region check trạng thái điền thông tin các ô của bảng (*) ở row = idxRow
                    // Seven input columns follow 7d. W, AO to AR and AS are not relocked here and
                    // keep whatever lock state they already had.
                    sView.Cells[idxFrRow_aHSKD + idxRow, idxCol_D].Locked = !chkCt7d;
                    sView.Cells[idxFrRow_aHSKD + idxRow, idxCol_G].Locked = !chkCt7d;
                    sView.Cells[idxFrRow_aHSKD + idxRow, idxCol_L].Locked = !chkCt7d;
                    sView.Cells[idxFrRow_aHSKD + idxRow, idxCol_P].Locked = !chkCt7d;
                    sView.Cells[idxFrRow_aHSKD + idxRow, idxCol_AE].Locked = !chkCt7d;
                    sView.Cells[idxFrRow_aHSKD + idxRow, idxCol_AL].Locked = !chkCt7d;
                    sView.Cells[idxFrRow_aHSKD + idxRow, idxCol_AN].Locked = !chkCt7d;
                    // Read after the 7d locks, because the rule below must have the last word on L
                    // and P.
                    string maDP = sView.Cells[idxFrRow_aHSKD + idxRow, idxCol_AS].Text;

                    // This runs after the !chkCt7d locks above and overrides them for L and P.
                    // Those two cells end up locked only by the region code rule below, whatever
                    // the checkbox says.
                    sView.Cells[idxFrRow_aHSKD + idxRow, idxCol_L].Locked = false;
                    sView.Cells[idxFrRow_aHSKD + idxRow, idxCol_P].Locked = false;
                    // Codes shorter than 5 characters leave L and P editable. When characters 3
                    // and 4 are both '0', the code names a whole province, so only the province
                    // cell is fixed. Otherwise the district is fixed too.
                    if (maDP.Length >= 5)
                    {
                        // Example: "01000" has '0' at indexes 3 and 4, so only L is locked.
                        // "01012" has '1' at index 3, so L and P are both locked. Indexes 3 and 4
                        // are safe to read because the length is at least 5.
                        if (maDP[3].Equals('0') && maDP[4].Equals('0'))
                        {
                            sView.Cells[idxFrRow_aHSKD + idxRow, idxCol_L].Locked = true;
                        }
                        else
                        {
                            sView.Cells[idxFrRow_aHSKD + idxRow, idxCol_L].Locked = true;
                            sView.Cells[idxFrRow_aHSKD + idxRow, idxCol_P].Locked = true;
                        }
                    }
                    #endregion
                }
                #region Bảng giải trình Tổng số vốn NN,CỔ PHẦN,... checkbox

                // Both lookups assume a static cell with the given path exists. If one is missing,
                // the dereference below throws and is only logged.
                HTKKCMCCellInfo ctDoanhNghiepNho = sInfo.StaticCells.Find((cell) => { return cell.Path == this.pathCtDoanhNghiepNho; });
                // ButtonClick_0, CellChange_0 and Validate repeat the same two lookups. The path
                // strings are the only link between these methods and the template's checkbox
                // cells.
                HTKKCMCCellInfo ctDoanhSieuNghiepNho = sInfo.StaticCells.Find((cell) => { return cell.Path == this.pathCtDoanhSieuNghiepNho; });

                // CellTemplate indexes are 1-based, so 1 is subtracted from both row and column.
                bool chkNo_DoanhNghiepNho = (bool)sView.Cells[
                    ctDoanhNghiepNho.CellTemplate.RowIndex - 1, ctDoanhNghiepNho.CellTemplate.ColIndex - 1].Value;
                // Unlike ButtonClick_0, this method never changes either checkbox and never
                // deletes rows. It only relocks, so a sheet bound with both boxes ticked keeps
                // both tables open.
                bool chkNo_DoanhSieuNghiepNho = (bool)sView.Cells[
                    ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1].Value;

                #region Table a) DN Nho
                // The table is chosen by position here. Validate chooses between the two by
                // TableName, so the template order and the names must agree.
                HTKKCMCTableInfo tblDoanhNghiepNho = sInfo.Tables[1];
                int idxFrRow_DoanhNghiepNho = tblDoanhNghiepNho.Location.DataLocationTemplateRowStart - 1;
                for (int idxRow = 0; idxRow < tblDoanhNghiepNho.RowsValues.Count; idxRow++)
                {
                    #region check trạng thái điền thông tin các ô của bảng (DN Nho) ở row = idxRow
                    // C, N, T and AH open together when the checkbox is ticked. AO is not locked
                    // here, although ButtonClick_0 and CellChange_0 clear it.
                    sView.Cells[idxFrRow_DoanhNghiepNho + idxRow, idxCol_C].Locked = !chkNo_DoanhNghiepNho;
                    sView.Cells[idxFrRow_DoanhNghiepNho + idxRow, idxCol_N].Locked = !chkNo_DoanhNghiepNho;
                    sView.Cells[idxFrRow_DoanhNghiepNho + idxRow, idxCol_T].Locked = !chkNo_DoanhNghiepNho;
                    sView.Cells[idxFrRow_DoanhNghiepNho + idxRow, idxCol_AH].Locked = !chkNo_DoanhNghiepNho;
                    #endregion
                }
                #endregion

                #region Table b) DN Siêu Nho
                // The same handling as Tables[1], driven by the second checkbox.
                HTKKCMCTableInfo tblDoanhSieuNghiepNho = sInfo.Tables[2];
                int idxFrRow_DoanhSieuNghiepNho = tblDoanhSieuNghiepNho.Location.DataLocationTemplateRowStart - 1;
                for (int idxRow = 0; idxRow < tblDoanhSieuNghiepNho.RowsValues.Count; idxRow++)
                {
                    #region check trạng thái điền thông tin các ô của bảng (DN Siêu Nho) ở row = idxRow
                    sView.Cells[idxFrRow_DoanhSieuNghiepNho + idxRow, idxCol_C].Locked = !chkNo_DoanhSieuNghiepNho;
                    sView.Cells[idxFrRow_DoanhSieuNghiepNho + idxRow, idxCol_N].Locked = !chkNo_DoanhSieuNghiepNho;
                    sView.Cells[idxFrRow_DoanhSieuNghiepNho + idxRow, idxCol_T].Locked = !chkNo_DoanhSieuNghiepNho;
                    sView.Cells[idxFrRow_DoanhSieuNghiepNho + idxRow, idxCol_AH].Locked = !chkNo_DoanhSieuNghiepNho;
                    #endregion
                }
                #endregion
                #endregion
            }
            catch (Exception ex)
            {
                // A failure part way through leaves the earlier locks applied and the later ones
                // unchanged.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// idxRow and idxCol are 0-based here, unlike CellChange_0. Only sheet 0 is handled.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // The check is made on the active sheet. A click on another sheet is ignored, even
                // if its row and column match a cell here.
                if (winFpSpread.ActiveSheetIndex != 0) return;

                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sView = winFpSpread.Sheets[0];

                // This reads the checkbox after the click, so false means the user has just
                // unchecked 7d.
                bool chkCt7d = (bool)sView.Cells[CellId_ct7d[1], CellId_ct7d[0]].Value;
                // idxRow and idxCol are compared directly with [row, col] from ArrayCellId, which
                // only matches if this handler gets 0-based positions.
                if (idxRow == CellId_ct7d[1] && idxCol == CellId_ct7d[0])
                {
                    HTKKCMCTableInfo tblaHSKD = sInfo.Tables[0];
                    int idxFrRow_aHSKD = tblaHSKD.Location.DataLocationTemplateRowStart - 1;
                    // This is a row count, not a sheet index. It drives the number of removal
                    // passes and is recounted after them.
                    int idxToRow_aHSKD = tblaHSKD.RowsValues.Count;

                    if (!chkCt7d)
                    {
                        // Removes every row but the first. RemoveAt(1) and the sheet row at
                        // idxFrRow+1 are both re-targeted each pass, because the next row shifts
                        // up after each removal. Example: 4 rows means 3 passes and 1 row left.
                        // The first row is kept as the template and cleared instead.
                        for (int i = 1; i < idxToRow_aHSKD; i++)
                        {
                            // tblaHSKD and sInfo.Tables[0] are the same table, so this removal is
                            // seen through both names.
                            sInfo.Tables[0].RowsValues.RemoveAt(1);
                            // RemoveDataRows also hands the shift to every table starting below
                            // this row and to IncrementStaticCell. Tables[1] and Tables[2]
                            // therefore move up before the enterprise-size code below reads their
                            // positions.
                            RemoveDataRows(sView, idxFrRow_aHSKD + 1, 1, sInfo);
                        }
                        // D and G are cleared through Text and the other columns through Value,
                        // which leaves the kept first row empty before it is relocked below.
                        sView.Cells[idxFrRow_aHSKD, idxCol_D].Text = "";
                        sView.Cells[idxFrRow_aHSKD, idxCol_G].Text = "";
                        sView.Cells[idxFrRow_aHSKD, idxCol_L].Value = "";
                        sView.Cells[idxFrRow_aHSKD, idxCol_P].Value = "";
                        // Column W is cleared here even though no handler here locks it or
                        // validates it.
                        sView.Cells[idxFrRow_aHSKD, idxCol_W].Value = "";
                        sView.Cells[idxFrRow_aHSKD, idxCol_AE].Value = "";
                        sView.Cells[idxFrRow_aHSKD, idxCol_AL].Value = "";
                        sView.Cells[idxFrRow_aHSKD, idxCol_AN].Value = "";
                        sView.Cells[idxFrRow_aHSKD, idxCol_AO].Value = "";
                        sView.Cells[idxFrRow_aHSKD, idxCol_AP].Value = "";
                        sView.Cells[idxFrRow_aHSKD, idxCol_AQ].Value = "";
                        sView.Cells[idxFrRow_aHSKD, idxCol_AR].Value = "";
                        // Clearing AS also removes the region code that AutoBindData_0 would
                        // otherwise use to relock L and P on the next bind.
                        sView.Cells[idxFrRow_aHSKD, idxCol_AS].Value = "";
                    }

                    // Recounted because the removal above may have shrunk the table to 1 row.
                    idxToRow_aHSKD = tblaHSKD.RowsValues.Count;
                    for (int idxRow_aHSKD = 0; idxRow_aHSKD < idxToRow_aHSKD; idxRow_aHSKD++)
                    {
                        #region check trạng thái của điền thông tin các ô của bảng (*) ở row=idxRow_aHSKD
                        // After a collapse this loop touches only the remaining first row. After a
                        // tick it unlocks every existing row.
                        sView.Cells[idxFrRow_aHSKD + idxRow_aHSKD, idxCol_D].Locked = !chkCt7d;
                        sView.Cells[idxFrRow_aHSKD + idxRow_aHSKD, idxCol_G].Locked = !chkCt7d;
                        sView.Cells[idxFrRow_aHSKD + idxRow_aHSKD, idxCol_L].Locked = !chkCt7d;
                        sView.Cells[idxFrRow_aHSKD + idxRow_aHSKD, idxCol_P].Locked = !chkCt7d;
                        sView.Cells[idxFrRow_aHSKD + idxRow_aHSKD, idxCol_AE].Locked = !chkCt7d;
                        sView.Cells[idxFrRow_aHSKD + idxRow_aHSKD, idxCol_AL].Locked = !chkCt7d;
                        sView.Cells[idxFrRow_aHSKD + idxRow_aHSKD, idxCol_AN].Locked = !chkCt7d;
                        #endregion
                    }
                }

                #region Bảng giải trình Tổng số vốn NN,CỔ PHẦN,... checkbox
                // These lookups run after the 7d block, which may already have removed rows and
                // handed the shift to IncrementStaticCell.
                HTKKCMCCellInfo ctDoanhNghiepNho = sInfo.StaticCells.Find((cell) => { return cell.Path == this.pathCtDoanhNghiepNho; });
                HTKKCMCCellInfo ctDoanhSieuNghiepNho = sInfo.StaticCells.Find((cell) => { return cell.Path == this.pathCtDoanhSieuNghiepNho; });

                #region Checkbox "(*) Doanh nghiệp nhỏ:" / "(**) Doanh nghiệp siêu nhỏ:";
                // Both values are read after the click has taken effect. The branches below then
                // use these snapshots, even after one box is cleared by code.
                bool chkNo_DoanhNghiepNho = (bool)winFpSpread.Sheets[0].Cells[
                    ctDoanhNghiepNho.CellTemplate.RowIndex - 1, ctDoanhNghiepNho.CellTemplate.ColIndex - 1].Value;
                bool chkNo_DoanhSieuNghiepNho = (bool)winFpSpread.Sheets[0].Cells[
                    ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1].Value;

                // Only one of the two enterprise-size boxes may be ticked. Ticking "small" clears
                // "micro", and the block further down does the reverse.
                if (idxRow == ctDoanhNghiepNho.CellTemplate.RowIndex - 1 && idxCol == ctDoanhNghiepNho.CellTemplate.ColIndex - 1) //ghntNd52Nckt246_BangGiaiTrinh_Checkbox_DNNho
                {
                    // Ticking the small-enterprise box forces the micro box false. Unticking it
                    // leaves the micro box as it was.
                    if (chkNo_DoanhNghiepNho)
                    {
                        // Only the other checkbox's value is changed here. Its table is not
                        // cleared or relocked until that checkbox's own click or a cell change
                        // reaches this handler.
                        winFpSpread.Sheets[0].Cells[ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1,
                            ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1].Value = false;
                    }
                    #region table a) Doanh nghiep nho

                    HTKKCMCTableInfo tblaDoanhNghiepNho = sInfo.Tables[1];
                    int idxFrRow_DoanhNghiepNho = tblaDoanhNghiepNho.Location.DataLocationTemplateRowStart - 1;
                    int idxToRow_DoanhNghiepNho = tblaDoanhNghiepNho.RowsValues.Count;
                    // Clearing the checkbox collapses Tables[1] the same way 7d collapses
                    // Tables[0], re-targeting row 1 on each pass.
                    if (!chkNo_DoanhNghiepNho)
                    {
                        for (int i = 1; i < idxToRow_DoanhNghiepNho; i++)
                        {
                            sInfo.Tables[1].RowsValues.RemoveAt(1);
                            RemoveDataRows(sView, idxFrRow_DoanhNghiepNho + 1, 1, sInfo);
                        }
                        sView.Cells[idxFrRow_DoanhNghiepNho, idxCol_C].Text = "";
                        sView.Cells[idxFrRow_DoanhNghiepNho, idxCol_N].Value = "0";
                        sView.Cells[idxFrRow_DoanhNghiepNho, idxCol_T].Value = "0";
                        sView.Cells[idxFrRow_DoanhNghiepNho, idxCol_AH].Value = "0";
                        // AO is emptied. In Validate an empty AO does not match maLinhVuNN or
                        // maLinhVuCN, so the other-sector limits apply, and the zeroed values pass
                        // them.
                        sView.Cells[idxFrRow_DoanhNghiepNho, idxCol_AO].Value = "";
                    }

                    // The table is recounted after any removal, so the lock loop covers exactly
                    // the rows that remain.
                    idxToRow_DoanhNghiepNho = tblaDoanhNghiepNho.RowsValues.Count;
                    for (int idxRow_DoanhNghiepNho = 0; idxRow_DoanhNghiepNho < idxToRow_DoanhNghiepNho; idxRow_DoanhNghiepNho++)
                    {
                        #region check trạng thái của điền thông tin các ô của bảng (DN Nho) ở row=idxRow_DoanhNghiepNho
                        sView.Cells[idxFrRow_DoanhNghiepNho + idxRow_DoanhNghiepNho, idxCol_C].Locked = !chkNo_DoanhNghiepNho;
                        sView.Cells[idxFrRow_DoanhNghiepNho + idxRow_DoanhNghiepNho, idxCol_N].Locked = !chkNo_DoanhNghiepNho;
                        sView.Cells[idxFrRow_DoanhNghiepNho + idxRow_DoanhNghiepNho, idxCol_T].Locked = !chkNo_DoanhNghiepNho;
                        sView.Cells[idxFrRow_DoanhNghiepNho + idxRow_DoanhNghiepNho, idxCol_AH].Locked = !chkNo_DoanhNghiepNho;
                        #endregion
                    }

                    #endregion
                }

                // This block is independent of the one above. A click hits only one checkbox cell,
                // so at most one of the two runs per click.
                if (idxRow == ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1 && idxCol == ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1) //ghntNd52Nckt246_BangGiaiTrinh_Checkbox_DNSieuNho
                {
                    if (chkNo_DoanhSieuNghiepNho)
                    {
                        // Ticking the micro box forces the small-enterprise box false. As in the
                        // block above, the other table is left as it is.
                        winFpSpread.Sheets[0].Cells[ctDoanhNghiepNho.CellTemplate.RowIndex - 1,
                            ctDoanhNghiepNho.CellTemplate.ColIndex - 1].Value = false;
                    }
                    #region table b) Doanh nghiep siêu nho

                    HTKKCMCTableInfo tblDoanhSieuNghiepNho = sInfo.Tables[2];
                    int idxFrRow_DoanhSieuNghiepNho = tblDoanhSieuNghiepNho.Location.DataLocationTemplateRowStart - 1;
                    // The count is taken before removal. Each pass deletes row 1, so a table of n
                    // rows needs n - 1 passes.
                    int idxToRow_DoanhSieuNghiepNho = tblDoanhSieuNghiepNho.RowsValues.Count;
                    if (!chkNo_DoanhSieuNghiepNho)
                    {
                        for (int i = 1; i < idxToRow_DoanhSieuNghiepNho; i++)
                        {
                            sInfo.Tables[2].RowsValues.RemoveAt(1);
                            RemoveDataRows(sView, idxFrRow_DoanhSieuNghiepNho + 1, 1, sInfo);
                        }
                        sView.Cells[idxFrRow_DoanhSieuNghiepNho, idxCol_C].Text = "";
                        sView.Cells[idxFrRow_DoanhSieuNghiepNho, idxCol_N].Value = "0";
                        sView.Cells[idxFrRow_DoanhSieuNghiepNho, idxCol_T].Value = "0";
                        sView.Cells[idxFrRow_DoanhSieuNghiepNho, idxCol_AH].Value = "0";
                        // As with Tables[1], the numeric columns get "0" so that Validate's
                        // conversions succeed.
                        sView.Cells[idxFrRow_DoanhSieuNghiepNho, idxCol_AO].Value = "";
                    }

                    idxToRow_DoanhSieuNghiepNho = tblDoanhSieuNghiepNho.RowsValues.Count;
                    for (int idxRow_DoanhSieuNghiepNho = 0; idxRow_DoanhSieuNghiepNho < idxToRow_DoanhSieuNghiepNho; idxRow_DoanhSieuNghiepNho++)
                    {
                        #region check trạng thái của điền thông tin các ô của bảng (DN Siêu Nho) ở row=idxRow_DoanhSieuNghiepNho
                        sView.Cells[idxFrRow_DoanhSieuNghiepNho + idxRow_DoanhSieuNghiepNho, idxCol_C].Locked = !chkNo_DoanhSieuNghiepNho;
                        sView.Cells[idxFrRow_DoanhSieuNghiepNho + idxRow_DoanhSieuNghiepNho, idxCol_N].Locked = !chkNo_DoanhSieuNghiepNho;
                        sView.Cells[idxFrRow_DoanhSieuNghiepNho + idxRow_DoanhSieuNghiepNho, idxCol_T].Locked = !chkNo_DoanhSieuNghiepNho;
                        // The lock state of every remaining row follows this table's own checkbox
                        // only.
                        sView.Cells[idxFrRow_DoanhSieuNghiepNho + idxRow_DoanhSieuNghiepNho, idxCol_AH].Locked = !chkNo_DoanhSieuNghiepNho;
                        #endregion
                    }
                    #endregion
                }
                #endregion
                #endregion
            }
            catch (Exception ex)
            {
                // Earlier steps stay applied. For example, rows already removed are not restored
                // if a later line throws.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// CellChange_0
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Changes made while another sheet is active are ignored.
                if (winFpSpread.ActiveSheetIndex != 0) return;

                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sView = winFpSpread.Sheets[0];

                #region Bảng giải trình Tổng số vốn NN,CỔ PHẦN,... checkbox
                HTKKCMCCellInfo ctDoanhNghiepNho = sInfo.StaticCells.Find((cell) => { return cell.Path == this.pathCtDoanhNghiepNho; });
                HTKKCMCCellInfo ctDoanhSieuNghiepNho = sInfo.StaticCells.Find((cell) => { return cell.Path == this.pathCtDoanhSieuNghiepNho; });

                #region Checkbox "(*) Doanh nghiệp nhỏ:" / "(**) Doanh nghiệp siêu nhỏ:";
                // The same unboxing casts as in the other handlers. A null checkbox Value throws
                // before any table work starts.
                bool chkNo_DoanhNghiepNho = (bool)winFpSpread.Sheets[0].Cells[
                    ctDoanhNghiepNho.CellTemplate.RowIndex - 1, ctDoanhNghiepNho.CellTemplate.ColIndex - 1].Value;
                bool chkNo_DoanhSieuNghiepNho = (bool)winFpSpread.Sheets[0].Cells[
                    ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1].Value;

                // A change to either enterprise-size checkbox re-applies the clearing and locking
                // to both tables.
                if (((iRow == ctDoanhNghiepNho.CellTemplate.RowIndex) && (iCol == ctDoanhNghiepNho.CellTemplate.ColIndex)) ||
                    ((iRow == ctDoanhSieuNghiepNho.CellTemplate.RowIndex) && (iCol == ctDoanhSieuNghiepNho.CellTemplate.ColIndex)))
                {
                    #region table a) Doanh nghiep nho

                    // iRow and iCol are 1-based here, so they are compared with CellTemplate
                    // indexes without subtracting 1, unlike ButtonClick_0.
                    HTKKCMCTableInfo tblaDoanhNghiepNho = sInfo.Tables[1];
                    int idxFrRow_DoanhNghiepNho = tblaDoanhNghiepNho.Location.DataLocationTemplateRowStart - 1;
                    int idxToRow_DoanhNghiepNho = tblaDoanhNghiepNho.RowsValues.Count;
                    // Both tables are processed on a change to either checkbox. Whichever box is
                    // false has its table collapsed and zeroed, so when both are false both tables
                    // shrink to one row.
                    if (!chkNo_DoanhNghiepNho)
                    {
                        for (int i = 1; i < idxToRow_DoanhNghiepNho; i++)
                        {
                            // Same removal pattern as ButtonClick_0. Row 1 of the list and the
                            // sheet row just below the first row are deleted on each pass.
                            sInfo.Tables[1].RowsValues.RemoveAt(1);
                            RemoveDataRows(sView, idxFrRow_DoanhNghiepNho + 1, 1, sInfo);
                        }
                        sView.Cells[idxFrRow_DoanhNghiepNho, idxCol_C].Text = "";
                        sView.Cells[idxFrRow_DoanhNghiepNho, idxCol_N].Value = "0";
                        sView.Cells[idxFrRow_DoanhNghiepNho, idxCol_T].Value = "0";
                        sView.Cells[idxFrRow_DoanhNghiepNho, idxCol_AH].Value = "0";
                        sView.Cells[idxFrRow_DoanhNghiepNho, idxCol_AO].Value = "";
                    }

                    // The table is recounted after the collapse, so a ticked box unlocks all
                    // existing rows and an unticked one locks the single remaining row.
                    idxToRow_DoanhNghiepNho = tblaDoanhNghiepNho.RowsValues.Count;
                    for (int idxRow_DoanhNghiepNho = 0; idxRow_DoanhNghiepNho < idxToRow_DoanhNghiepNho; idxRow_DoanhNghiepNho++)
                    {
                        #region check trạng thái của điền thông tin các ô của bảng (DN Nho) ở row=idxRow_DoanhNghiepNho
                        sView.Cells[idxFrRow_DoanhNghiepNho + idxRow_DoanhNghiepNho, idxCol_C].Locked = !chkNo_DoanhNghiepNho;
                        sView.Cells[idxFrRow_DoanhNghiepNho + idxRow_DoanhNghiepNho, idxCol_N].Locked = !chkNo_DoanhNghiepNho;
                        sView.Cells[idxFrRow_DoanhNghiepNho + idxRow_DoanhNghiepNho, idxCol_T].Locked = !chkNo_DoanhNghiepNho;
                        sView.Cells[idxFrRow_DoanhNghiepNho + idxRow_DoanhNghiepNho, idxCol_AH].Locked = !chkNo_DoanhNghiepNho;
                        #endregion
                    }

                    #endregion

                    #region table b) Doanh nghiep siêu nho

                    // Tables[2] is handled in the same way, driven by the micro checkbox.
                    HTKKCMCTableInfo tblDoanhSieuNghiepNho = sInfo.Tables[2];
                    int idxFrRow_DoanhSieuNghiepNho = tblDoanhSieuNghiepNho.Location.DataLocationTemplateRowStart - 1;
                    int idxToRow_DoanhSieuNghiepNho = tblDoanhSieuNghiepNho.RowsValues.Count;
                    if (!chkNo_DoanhSieuNghiepNho)
                    {
                        for (int i = 1; i < idxToRow_DoanhSieuNghiepNho; i++)
                        {
                            sInfo.Tables[2].RowsValues.RemoveAt(1);
                            // This removal shifts the rows below Tables[2]. Positions used later
                            // in this call come from sInfo, whose tables RemoveDataRows has
                            // already told to move.
                            RemoveDataRows(sView, idxFrRow_DoanhSieuNghiepNho + 1, 1, sInfo);
                        }
                        sView.Cells[idxFrRow_DoanhSieuNghiepNho, idxCol_C].Text = "";
                        sView.Cells[idxFrRow_DoanhSieuNghiepNho, idxCol_N].Value = "0";
                        sView.Cells[idxFrRow_DoanhSieuNghiepNho, idxCol_T].Value = "0";
                        sView.Cells[idxFrRow_DoanhSieuNghiepNho, idxCol_AH].Value = "0";
                        // AO is emptied so the row falls into the other-sector branch of Validate
                        // with zero values.
                        sView.Cells[idxFrRow_DoanhSieuNghiepNho, idxCol_AO].Value = "";
                    }

                    idxToRow_DoanhSieuNghiepNho = tblDoanhSieuNghiepNho.RowsValues.Count;
                    for (int idxRow_DoanhSieuNghiepNho = 0; idxRow_DoanhSieuNghiepNho < idxToRow_DoanhSieuNghiepNho; idxRow_DoanhSieuNghiepNho++)
                    {
                        #region check trạng thái của điền thông tin các ô của bảng (DN Siêu Nho) ở row=idxRow_DoanhSieuNghiepNho
                        sView.Cells[idxFrRow_DoanhSieuNghiepNho + idxRow_DoanhSieuNghiepNho, idxCol_C].Locked = !chkNo_DoanhSieuNghiepNho;
                        sView.Cells[idxFrRow_DoanhSieuNghiepNho + idxRow_DoanhSieuNghiepNho, idxCol_N].Locked = !chkNo_DoanhSieuNghiepNho;
                        sView.Cells[idxFrRow_DoanhSieuNghiepNho + idxRow_DoanhSieuNghiepNho, idxCol_T].Locked = !chkNo_DoanhSieuNghiepNho;
                        sView.Cells[idxFrRow_DoanhSieuNghiepNho + idxRow_DoanhSieuNghiepNho, idxCol_AH].Locked = !chkNo_DoanhSieuNghiepNho;
                        #endregion
                    }
                    #endregion
                }
                #endregion
                #endregion

                HTKKCMCTableInfo ctbl07_210 = sInfo.Tables[0];
                // The start is read after any removal above, so minRow reflects the current
                // position of Tables[0].
                int minRow_ctbl07_210 = ctbl07_210.Location.DataLocationTemplateRowStart - 1;
                // Both bounds are compared with the 1-based iRow. The range holds RowsValues.Count
                // + 1 values and includes maxRow.
                int maxRow_ctbl07_210 = ctbl07_210.Location.DataLocationTemplateRowStart - 1 + ctbl07_210.RowsValues.Count;

                // Example: DataLocationTemplateRowStart 60 with Count 3 gives minRow 59 and maxRow
                // 62, so a 1-based iRow from 59 to 62 enters this block.
                if (iRow >= minRow_ctbl07_210 && iRow <= maxRow_ctbl07_210)
                {
                    // Changing column D invalidates the chosen province and district, so both
                    // names (L, P) and their codes (AO, AP) are cleared.
                    if (iCol == idxCol_D + 1)
                    {
                        // (int)iRow - 1 turns the 1-based event row into the 0-based sheet row.
                        // The same conversion is used for every write below.
                        sView.Cells[(int)iRow - 1, idxCol_L].Text = "";
                        sView.Cells[(int)iRow - 1, idxCol_AO].Text = "";
                        sView.Cells[(int)iRow - 1, idxCol_P].Text = "";
                        sView.Cells[(int)iRow - 1, idxCol_AP].Text = "";
                    }
                    // Column G drives the location cells. L, P, AO and AP are all rebuilt from the
                    // code in AS.
                    if (iCol == idxCol_G + 1)
                    {
                        // (16)Vùng kinh té
                        string maDP = sView.Cells[(int)iRow - 1, idxCol_AS].Text;
                        string tinhTP = "";
                        string quanHuyen = "";

                        // Unlocked first, so a code that is too short or has no dictionary match
                        // leaves L and P editable.
                        sView.Cells[(int)iRow - 1, idxCol_L].Locked = false;
                        sView.Cells[(int)iRow - 1, idxCol_P].Locked = false;

                        // Cleared before the lookups, so a code with no match leaves all four
                        // cells empty.
                        sView.Cells[(int)iRow - 1, idxCol_L].Text = "";
                        sView.Cells[(int)iRow - 1, idxCol_AO].Text = "";
                        sView.Cells[(int)iRow - 1, idxCol_P].Text = "";
                        sView.Cells[(int)iRow - 1, idxCol_AP].Text = "";
                        // Codes shorter than 5 characters skip both lookups. The cells stay empty
                        // and unlocked.
                        if (maDP.Length >= 5)
                        {
                            // The first 3 characters identify the province. "00" in positions 3–4
                            // means no district, so only the province is filled and locked.
                            if (maDP[3].Equals('0') && maDP[4].Equals('0'))
                            {
                                // Example: maDP "01000" gives tinhTP "010". That is then searched
                                // for among the values of dicTinhTP.
                                tinhTP = maDP.Substring(0, 3);
                                // dicTinhTP maps a display name (key) to a code (value), so the
                                // search runs over values. The first match writes the name to L
                                // and the code to AO.
                                foreach (KeyValuePair<string, string> de in HTKKWinDictionaryDiaDanh.dicTinhTP)
                                {
                                    if (de.Value.Equals(tinhTP))
                                    {
                                        sView.Cells[(int)iRow - 1, idxCol_L].Text = de.Key;
                                        sView.Cells[(int)iRow - 1, idxCol_L].Locked = true;
                                        sView.Cells[(int)iRow - 1, idxCol_AO].Text = de.Value;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // Example: "01012" gives tinhTP "010" for the province and keeps
                                // "01012" whole for the district.
                                tinhTP = maDP.Substring(0, 3);
                                // The whole code is the district key in dicQuanHuyen. The province
                                // part still selects the district list.
                                quanHuyen = maDP;

                                // This is the same province search as in the branch above. The
                                // district steps below run whether or not it finds a match.
                                foreach (KeyValuePair<string, string> de in HTKKWinDictionaryDiaDanh.dicTinhTP)
                                {
                                    if (de.Value.Equals(tinhTP))
                                    {
                                        sView.Cells[(int)iRow - 1, idxCol_L].Text = de.Key;
                                        sView.Cells[(int)iRow - 1, idxCol_L].Locked = true;
                                        sView.Cells[(int)iRow - 1, idxCol_AO].Text = de.Value;
                                        break;
                                    }
                                }

                                Dictionary<string, string[]> items = HTKKWinDictionaryDiaDanh.dicQuanHuyenByTinhTP;
                                // A fresh combo is built on each call, so P offers only the
                                // districts of the province found from maDP.
                                ComboBoxCellType cboQuanHuyen = new ComboBoxCellType();
                                // The indexer throws when tinhTP is not a key. The exception is
                                // only logged, and the rest of this handler, including the
                                // replacement-count check below, is skipped.
                                cboQuanHuyen.Items = HTKKWinDictionaryDiaDanh.dicQuanHuyenByTinhTP[tinhTP];
                                sView.Cells[(int)iRow - 1, idxCol_P].CellType = cboQuanHuyen;
                                // Text is cleared after the new cell type is set, so no district
                                // from an earlier province remains.
                                sView.Cells[(int)iRow - 1, idxCol_P].Text = "";

                                // dicQuanHuyen is keyed the other way round from dicTinhTP: key is
                                // the full district code and value is the name, so here the key is
                                // matched.
                                foreach (KeyValuePair<string, string> de in HTKKWinDictionaryDiaDanh.dicQuanHuyen)
                                {
                                    if (de.Key.Equals(quanHuyen))
                                    {
                                        // On a match the name goes to P and the code to AP, and P
                                        // is locked. Without a match P stays unlocked with the new
                                        // combo.
                                        sView.Cells[(int)iRow - 1, idxCol_P].Text = de.Value;
                                        sView.Cells[(int)iRow - 1, idxCol_P].Locked = true;
                                        sView.Cells[(int)iRow - 1, idxCol_AP].Text = de.Key;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    #region (17) thiết lập lại giá trị phần Quận huyện
                    // A new province makes the district stale, so the district name and code are
                    // cleared.
                    if (iCol == idxCol_L + 1)
                    {
                        // (17) Tỉnh/TP nơi có tổng DT cao nhất
                        sView.Cells[(int)iRow - 1, idxCol_P].Text = "";
                        // AP is cleared together with P, so the district code never outlives its
                        // name.
                        sView.Cells[(int)iRow - 1, idxCol_AP].Text = "";
                    }
                    #endregion
                    if (iCol == idxCol_AL + 1)
                    {
                        // Non-numeric cost text is discarded. This backs up KeyPress, which only
                        // filters typed keys, not pasted values.
                        string txtAL = sView.Cells[(int)iRow - 1, idxCol_AL].Text;
                        // IsNumber decides the rule. A value it rejects is blanked, and Validate
                        // then reports the cell as required.
                        if (!HTKKFormater.IsNumber(txtAL))
                        {
                            sView.Cells[(int)iRow - 1, idxCol_AL].Text = "";
                        }
                    }
                }

                // 1 is added to the 0-based cell id, because iRow and iCol are 1-based here.
                if (iRow == CellId_ctLanThayThe[1] + 1 && iCol == CellId_ctLanThayThe[0] + 1)
                {
                    // The count is only normalised for "T" declarations. For other types any text
                    // stays as it was.
                    if (PeriodInfo.LoaiToKhai.Equals("T"))
                    {
                        //kiểm tra lần 0 trả về rỗng
                        string spinV = sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Text;
                        // ConvertToInt falls back to 0, so "0" and text that does not parse both
                        // become blank. If "007" parses to 7, the cell is rewritten as "7".
                        if (ConvertHelpers.ConvertToInt(spinV, 0) == 0)
                        {
                            sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Text = "";
                        }
                        else
                        {
                            // The value is written back through the same parse, so the stored text
                            // is the integer's canonical form.
                            sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Text = ConvertHelpers.ConvertToString(ConvertHelpers.ConvertToInt(spinV, 0));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged, and steps already done stay applied.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// isValidDuLieuTK
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            bool blnVal = true;
            //thuc hiện kiem tra nho
            Validate(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
            // Validate reports its result only through tab 0's colour, so this check must follow
            // the call directly.
            if (winFpSpread.TabStrip[0].BackColor == Color.Pink)
                blnVal = false;

            //duyệt tabstrip theo "levelWarning"
            int idxTab;
            int levelVal;
            // The map's keys are tab indexes and its values severities. Colours changed in this
            // loop do not affect blnVal, which was fixed above, even for tab 0.
            foreach (KeyValuePair<int, int> levelPair in levelWarning)
            {
                // Example: {0: 1} on a white tab 0 turns it yellow, {1: 2} turns tab 1 pink, and
                // {2: 0} resets tab 2 to white.
                idxTab = levelPair.Key;
                levelVal = levelPair.Value;
                // Level 2 forces pink. Level 1 turns a white tab yellow; an already pink or yellow
                // tab keeps its colour. Every other level resets the tab to white.
                if (levelVal == 2 && winFpSpread.TabStrip[idxTab].BackColor != Color.Pink)
                    winFpSpread.TabStrip[idxTab].BackColor = Color.Pink;
                else if (levelVal == 1 && winFpSpread.TabStrip[idxTab].BackColor == Color.White)
                    winFpSpread.TabStrip[idxTab].BackColor = Color.Yellow;
                else if (levelVal != 1 && levelVal != 2)
                    winFpSpread.TabStrip[idxTab].BackColor = Color.White;
            }
            // True exactly when Validate left tab 0 non-pink, including when its catch did not
            // fire.
            return blnVal;
        }

        /// <summary>
        /// Each check first removes the old marks on its cells, then re-marks failures pink or
        /// yellow and records severity 2 for pink. Tab 0's colour is set from that severity at the
        /// end.
        /// </summary>
        private void Validate(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                #region Relativize variables
                // Only sheet 0 and its layout are validated, whatever sheet is active.
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                // Severity for tab 0: 2 gives pink, 1 gives yellow, 0 gives white. This method
                // only ever assigns 2.
                int tabStripBackColor = 0;

                #region ->Message
                // Message texts are read from hidden cells E15–E31 of the sheet, so editing those
                // cells changes the messages shown.
                string msg_Required = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_" + "15"));
                string msg_chk = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_" + "16"));
                string msg_Nn = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_" + "17"));
                string msg_Ntong = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_" + "18"));
                // The message names do not follow the checks they serve. For example,
                // msg_2ApDung_b is shown for the other-sector staff limit and msg_lv_NN for the
                // NN/CN revenue limit, so trace each use before rewording a cell.
                string msg_2ApDung_b = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_" + "19"));
                string msg_lv_NN = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_" + "20"));
                string msg_lv_CN = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_" + "21"));
                string msg_2ApDung_c = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_" + "22"));
                string msg_lv_NN_2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_" + "23"));
                string msg_lv_CN_2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_" + "24"));
                string msg_Nn_3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_" + "25"));
                string msg_Ntc_3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_" + "26"));
                string msg_Ntong_3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_" + "27"));
                string msg_Nln_3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_" + "28"));
                string msg_iReq = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_" + "29"));
                string msg_iNum = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_" + "30"));
                string msg_iNum_3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_" + "31"));
                #endregion
                #endregion

                #region Validate "Thay the"
                // The count cell is required only for "T". For other types its mark is neither
                // removed nor set.
                if (PeriodInfo.LoaiToKhai.Equals("T"))
                {
                    string txtCtLanThayThe = sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Text;
                    // Each check removes the old mark before re-testing, so marks cleared by the
                    // user disappear on the next validation.
                    HTKKFile.RemoveValidate(sView, CellId_ctLanThayThe[1], CellId_ctLanThayThe[0], false);
                    // Only empty text fails. CellChange_0 turns a zero count into "", so a zero
                    // count also fails here.
                    if (txtCtLanThayThe.Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ctLanThayThe[1], CellId_ctLanThayThe[0], msg_iReq);
                        tabStripBackColor = 2;
                    }
                }
                #endregion
                #region Hệ số kê khai
                // If any of these Values is null, the unboxing cast throws and the catch marks tab
                // 0 pink.
                bool chkHeSoKeKhai_7a = (bool)sView.Cells[CellId_ct7a[1], CellId_ct7a[0]].Value;
                bool chkHeSoKeKhai_7b = (bool)sView.Cells[CellId_ct7b[1], CellId_ct7b[0]].Value;
                bool chkHeSoKeKhai_7c = (bool)sView.Cells[CellId_ct7c[1], CellId_ct7c[0]].Value;
                bool chkHeSoKeKhai_7d = (bool)sView.Cells[CellId_ct7d[1], CellId_ct7d[0]].Value;
                // The marks on all four cells are removed before the combined rule below, which
                // marks them as a group.
                HTKKFile.RemoveValidate(sView, CellId_ct7a[1], CellId_ct7a[0], false);
                HTKKFile.RemoveValidate(sView, CellId_ct7b[1], CellId_ct7b[0], false);
                HTKKFile.RemoveValidate(sView, CellId_ct7c[1], CellId_ct7c[0], false);
                HTKKFile.RemoveValidate(sView, CellId_ct7d[1], CellId_ct7d[0], false);
                #region check_hientai
                // At least one of 7a–7d is required. If exactly one of 7a and 7b is ticked, both
                // get a yellow warning only; tabStripBackColor is not raised.
                if (chkHeSoKeKhai_7a || chkHeSoKeKhai_7b || chkHeSoKeKhai_7c || chkHeSoKeKhai_7d)
                {
                    // Example: 7a true and 7b false makes both clauses true, so both get yellow.
                    // With both ticked the first clause is false. With neither ticked the second
                    // is false.
                    if ((!chkHeSoKeKhai_7a || !chkHeSoKeKhai_7b) && (chkHeSoKeKhai_7a || chkHeSoKeKhai_7b))
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView, CellId_ct7a[1], CellId_ct7a[0], msg_Nn);
                        HTKKFile.SetNodeBackGroundYellow(sView, CellId_ct7b[1], CellId_ct7b[0], msg_Nn);
                    }
                }
                else
                {
                    // None ticked: all four cells get the required message, and the tab becomes
                    // pink.
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct7a[1], CellId_ct7a[0], msg_Required);
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct7b[1], CellId_ct7b[0], msg_Required);
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct7c[1], CellId_ct7c[0], msg_Required);
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct7d[1], CellId_ct7d[0], msg_Required);
                    tabStripBackColor = 2;
                }
                #endregion check_hientai
                #endregion
                #region Phần I Xác định tổng DT, tổng số lao động, tổng chi phí
                // Rows of Tables[0] are required only when 7d is ticked. Otherwise only the first
                // row's marks are removed, since unchecking 7d collapses the table to one row.
                if (chkHeSoKeKhai_7d)
                {
                    // Each row is checked in full, so one row can collect several pink cells.
                    HTKKCMCTableInfo tbla = sInfo.Tables[0];
                    int idxFrRow_Tbla = tbla.Location.DataLocationTemplateRowStart - 1;
                    for (int idxRow = 0; idxRow < tbla.RowsValues.Count; idxRow++)
                    {
                        string strCell9 = sView.Cells[idxFrRow_Tbla + idxRow, idxCol_D].Text;
                        string strCell10 = sView.Cells[idxFrRow_Tbla + idxRow, idxCol_G].Text;
                        string strCell12 = sView.Cells[idxFrRow_Tbla + idxRow, idxCol_L].Text; // Tỉnh, TP nơi có tổng DT cao nhất
                        string strCell14 = sView.Cells[idxFrRow_Tbla + idxRow, idxCol_P].Text; // Huyện, Quận nơi có tổng DT cao nhất
                        string strCell16Number = sView.Cells[idxFrRow_Tbla + idxRow, idxCol_AE].Text; // (16) Số lao động bình quân trong kỳ
                        string strCell18Number = sView.Cells[idxFrRow_Tbla + idxRow, idxCol_AL].Text; // (18) Chi phí
                        string strCell20 = sView.Cells[idxFrRow_Tbla + idxRow, idxCol_AN].Text; // (20) Ngành kinh tế
                        // The marks on all seven cells of the row are removed before checking, so
                        // fixed cells lose their colour on this run.
                        HTKKFile.RemoveValidate(sView, idxFrRow_Tbla + idxRow, idxCol_D, false);
                        HTKKFile.RemoveValidate(sView, idxFrRow_Tbla + idxRow, idxCol_G, false);
                        HTKKFile.RemoveValidate(sView, idxFrRow_Tbla + idxRow, idxCol_L, false);
                        HTKKFile.RemoveValidate(sView, idxFrRow_Tbla + idxRow, idxCol_P, false);
                        HTKKFile.RemoveValidate(sView, idxFrRow_Tbla + idxRow, idxCol_AE, false);
                        HTKKFile.RemoveValidate(sView, idxFrRow_Tbla + idxRow, idxCol_AL, false);
                        HTKKFile.RemoveValidate(sView, idxFrRow_Tbla + idxRow, idxCol_AN, false);

                        #region check empty
                        // Required checks compare Text with "", so a cell holding only spaces
                        // passes.
                        if (strCell9.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxFrRow_Tbla + idxRow, idxCol_D, msg_iReq);
                            tabStripBackColor = 2;
                        }
                        if (strCell10.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxFrRow_Tbla + idxRow, idxCol_G, msg_iReq);
                            tabStripBackColor = 2;
                        }
                        if (strCell12.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxFrRow_Tbla + idxRow, idxCol_L, msg_iReq);
                            tabStripBackColor = 2;
                        }
                        if (strCell14.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxFrRow_Tbla + idxRow, idxCol_P, msg_iReq);
                            tabStripBackColor = 2;
                        }
                        if (strCell16Number.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxFrRow_Tbla + idxRow, idxCol_AE, msg_iReq);
                            tabStripBackColor = 2;
                        }
                        if (strCell18Number.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxFrRow_Tbla + idxRow, idxCol_AL, msg_iReq);
                            tabStripBackColor = 2;
                        }
                        else
                        {
                            // The cost goes through three tiers in turn: empty, then not a number
                            // by IsNumber, then zero. Each tier has its own message.
                            if (!HTKKFormater.IsNumber(strCell18Number))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxFrRow_Tbla + idxRow, idxCol_AL, msg_iNum);
                                tabStripBackColor = 2;
                            }
                            else
                            {
                                // A cost that parses to 0 is rejected with its own message,
                                // separately from an empty cost.
                                if (ConvertHelpers.ConvertToDouble(strCell18Number) == 0)
                                {
                                    // A cost of zero fails with msg_iNum_3, while empty and
                                    // non-numeric costs use msg_iReq and msg_iNum.
                                    HTKKFile.SetNodeBackGroundPink(sView, idxFrRow_Tbla + idxRow, idxCol_AL, msg_iNum_3);
                                    tabStripBackColor = 2;
                                }
                            }
                        }
                        if (strCell20.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxFrRow_Tbla + idxRow, idxCol_AN, msg_iReq);
                            tabStripBackColor = 2;
                        }
                        #endregion
                    }
                }
                else
                {
                    // Only the first row's marks are removed. The rows of Tables[0] beyond the
                    // first are not visited in this branch.
                    HTKKCMCTableInfo tbla = sInfo.Tables[0];
                    int idxFrRow_Tbla = tbla.Location.DataLocationTemplateRowStart - 1;
                    HTKKFile.RemoveValidate(sView, idxFrRow_Tbla, idxCol_D, false);
                    HTKKFile.RemoveValidate(sView, idxFrRow_Tbla, idxCol_G, false);
                    HTKKFile.RemoveValidate(sView, idxFrRow_Tbla, idxCol_L, false);
                    HTKKFile.RemoveValidate(sView, idxFrRow_Tbla, idxCol_P, false);
                    HTKKFile.RemoveValidate(sView, idxFrRow_Tbla, idxCol_AE, false);
                    HTKKFile.RemoveValidate(sView, idxFrRow_Tbla, idxCol_AL, false);
                    HTKKFile.RemoveValidate(sView, idxFrRow_Tbla, idxCol_AN, false);
                }
                #endregion

                #region Bảng giải trình Tổng số vốn NN,CỔ PHẦN,... checkbox
                HTKKCMCCellInfo ctDoanhNghiepNho = sInfo.StaticCells.Find((cell) => { return cell.Path == this.pathCtDoanhNghiepNho; });
                HTKKCMCCellInfo ctDoanhSieuNghiepNho = sInfo.StaticCells.Find((cell) => { return cell.Path == this.pathCtDoanhSieuNghiepNho; });

                #region Checkbox "(*) Doanh nghiệp nhỏ:" / "(**) Doanh nghiệp siêu nhỏ:";
                bool chkNo_DoanhNghiepNho = (bool)sView.Cells[
                    ctDoanhNghiepNho.CellTemplate.RowIndex - 1, ctDoanhNghiepNho.CellTemplate.ColIndex - 1].Value;
                bool chkNo_DoanhSieuNghiepNho = (bool)sView.Cells[
                    ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1].Value;

                // The marks on both checkbox cells are removed here, before the both-ticked rule
                // and the part II rule can set them again.
                HTKKFile.RemoveValidate(sView, ctDoanhNghiepNho.CellTemplate.RowIndex - 1, ctDoanhNghiepNho.CellTemplate.ColIndex - 1, false);
                HTKKFile.RemoveValidate(sView, ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1, false);
                #endregion
                #region ("CHECK" phần I Xác định số lao độngm tổng số vốn trong kỳ tính thuế)

                // Both enterprise sizes ticked together is an error. ButtonClick_0 normally
                // prevents this, but imported data can still contain it.
                if (chkNo_DoanhNghiepNho && chkNo_DoanhSieuNghiepNho)
                {
                    // Both cells get msg_chk. The part II rule below cannot overwrite them,
                    // because it runs only when neither box is ticked.
                    HTKKFile.SetNodeBackGroundPink(sView, ctDoanhNghiepNho.CellTemplate.RowIndex - 1, ctDoanhNghiepNho.CellTemplate.ColIndex - 1, msg_chk);
                    HTKKFile.SetNodeBackGroundPink(sView, ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1, msg_chk);
                    tabStripBackColor = 2;
                }
                #endregion
                #region (1) và (3) phần II Các chỉ tiêu chính (doanh thu, tổng vốn) theo tháng/quý
                // Every table after Tables[0] is visited. Branching is by TableName, so a table
                // with another name only has its marks removed.
                for (int idxTable = 1; idxTable < sInfo.Tables.Count; idxTable++)
                {
                    //Duyet table a,b
                    HTKKCMCTableInfo tbla = sInfo.Tables[idxTable];
                    int idxFrRow_aHSKD = tbla.Location.DataLocationTemplateRowStart - 1;
                    for (int idxRow_aHSKD = 0; idxRow_aHSKD < tbla.RowsValues.Count; idxRow_aHSKD++)
                    {
                        string strCell8_SLD = sView.Cells[idxFrRow_aHSKD + idxRow_aHSKD, idxCol_C].Text; // Số lao động bình quân trong kỳ 
                        string strCell8_MLV = sView.Cells[idxFrRow_aHSKD + idxRow_aHSKD, idxCol_AO].Text; // Ma Linh vuc
                        double strCell9 = Convert.ToDouble(sView.Cells[idxFrRow_aHSKD + idxRow_aHSKD, idxCol_N].Value); // TT so lao dong
                        double strCell10 = Convert.ToDouble(sView.Cells[idxFrRow_aHSKD + idxRow_aHSKD, idxCol_T].Value); // TT doanh thu
                        double strCell11 = Convert.ToDouble(sView.Cells[idxFrRow_aHSKD + idxRow_aHSKD, idxCol_AH].Value); // TT tong nguon von
                        // The flag is reset for each row. It becomes true when either revenue or
                        // capital is within its limit, which suppresses both limit marks.
                        bool is_Rate = false;

                        // The marks on C, N, T and AH are removed before this row's checks.
                        HTKKFile.RemoveValidate(sView, idxFrRow_aHSKD + idxRow_aHSKD, idxCol_C, false);
                        HTKKFile.RemoveValidate(sView, idxFrRow_aHSKD + idxRow_aHSKD, idxCol_N, false);
                        HTKKFile.RemoveValidate(sView, idxFrRow_aHSKD + idxRow_aHSKD, idxCol_T, false);
                        HTKKFile.RemoveValidate(sView, idxFrRow_aHSKD + idxRow_aHSKD, idxCol_AH, false);
                        if (tbla.TableName.Equals("Doanh_nghiep_nho"))
                        {
                            // The required checks run only when the checkbox is ticked. The limit
                            // checks below run in both states, and a collapsed table's zeroed
                            // values pass them.
                            if (chkNo_DoanhNghiepNho)
                            {
                                #region case DNN
                                if (strCell8_SLD.Equals(""))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxFrRow_aHSKD + idxRow_aHSKD, idxCol_C, msg_iReq);
                                    tabStripBackColor = 2;
                                }
                                // N and AH fail when they convert to 0. T has no zero check.
                                if (strCell9 == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxFrRow_aHSKD + idxRow_aHSKD, idxCol_N, msg_iReq);
                                    tabStripBackColor = 2;
                                }
                                if (strCell11 == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxFrRow_aHSKD + idxRow_aHSKD, idxCol_AH, msg_iReq);
                                    tabStripBackColor = 2;
                                }
                                #endregion
                            }

                            // NN and CN codes share the higher staff limit of 100 and the
                            // 50,000,000,000 and 20,000,000,000 value limits.
                            if (strCell8_MLV.Equals(this.maLinhVuNN) || strCell8_MLV.Equals(this.maLinhVuCN))
                            {
                                // The staff limit depends on sector: over 100 is an error for
                                // NN/CN, and over 50 for the other sectors further down.
                                if (strCell9 > 100)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxFrRow_aHSKD + idxRow_aHSKD, idxCol_N, msg_Ntong);
                                    tabStripBackColor = 2;
                                }

                                #region b) Áp dụng đối với các đơn vị thuộc lĩnh vực nông nghiệp hoặc lĩnh vực công nghiệp và xây dựng “Tình huống 2”
                                //Doanh thu
                                if (strCell10 <= 50000000000) //50,000,000,000
                                {
                                    // Example: T 60,000,000,000 and AH 10,000,000,000 set the flag
                                    // through capital, so neither value is marked. At
                                    // 60,000,000,000 and 25,000,000,000 both are marked.
                                    is_Rate = true;
                                }
                                //Nguon von
                                if (strCell11 <= 20000000000) //20,000,000,000
                                {
                                    is_Rate = true;
                                }
                                // Both limits must be exceeded before either cell is marked. Each
                                // cell is then marked only if it is over its own limit.
                                if (!is_Rate)
                                {
                                    //Doanh thu
                                    if (strCell10 > 50000000000)//> 50,000,000,000
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxFrRow_aHSKD + idxRow_aHSKD, idxCol_T, msg_lv_NN);
                                        tabStripBackColor = 2;
                                    }
                                    //Nguon von
                                    if (strCell11 > 20000000000) //20,000,000,000
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxFrRow_aHSKD + idxRow_aHSKD, idxCol_AH, msg_2ApDung_c);
                                        tabStripBackColor = 2;
                                    }
                                }
                                #endregion
                            }
                            else
                            {

                                // Staff limit for trade and services: more than 50 is an error.
                                if (strCell9 > 50)
                                {
                                    // The staff limit is checked on its own and does not depend on
                                    // the value limits below.
                                    HTKKFile.SetNodeBackGroundPink(sView, idxFrRow_aHSKD + idxRow_aHSKD, idxCol_N, msg_2ApDung_b);
                                    tabStripBackColor = 2;
                                }

                                #region Áp dụng đối với các đơn vị thuộc lĩnh vực thương mại, dịch vụ
                                //Doanh thu
                                if (strCell10 <= 100000000000)//100,000,000,000
                                {
                                    // Example: T 120,000,000,000 with AH 60,000,000,000 leaves the
                                    // flag false, so both T and AH are marked. With AH
                                    // 40,000,000,000 neither is marked.
                                    is_Rate = true;
                                }
                                //Nguon von
                                if (strCell11 <= 50000000000) //50,000,000,000
                                {
                                    is_Rate = true;
                                }
                                if (!is_Rate)
                                {
                                    //Doanh thu
                                    if (strCell10 > 100000000000)//> 100,000,000,000
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxFrRow_aHSKD + idxRow_aHSKD, idxCol_T, msg_lv_CN);
                                        tabStripBackColor = 2;
                                    }
                                    //Nguon von
                                    if (strCell11 > 50000000000)//> 50,000,000,000
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxFrRow_aHSKD + idxRow_aHSKD, idxCol_AH, msg_lv_NN_2);
                                        tabStripBackColor = 2;
                                    }
                                }
                                #endregion
                            }
                        }
                        else if (tbla.TableName.Equals("Doanh_nghiep_sieu_nho"))
                        {
                            // Micro rows repeat the required checks under the second checkbox.
                            if (chkNo_DoanhSieuNghiepNho)
                            {
                                #region case DNN
                                if (strCell8_SLD.Equals(""))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxFrRow_aHSKD + idxRow_aHSKD, idxCol_C, msg_iReq);
                                    tabStripBackColor = 2;
                                }
                                if (strCell9 == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxFrRow_aHSKD + idxRow_aHSKD, idxCol_N, msg_iReq);
                                    tabStripBackColor = 2;
                                }
                                if (strCell11 == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxFrRow_aHSKD + idxRow_aHSKD, idxCol_AH, msg_iReq);
                                    tabStripBackColor = 2;
                                }
                                #endregion
                            }

                            // Micro enterprises allow at most 10 staff in every sector.
                            if (strCell9 > 10)
                            {
                                // The staff limit of 10 applies before the sector split, so it
                                // holds for every sector code.
                                HTKKFile.SetNodeBackGroundPink(sView, idxFrRow_aHSKD + idxRow_aHSKD, idxCol_N, msg_lv_CN_2);
                                tabStripBackColor = 2;
                            }

                            if (strCell8_MLV.Equals(this.maLinhVuNN) || strCell8_MLV.Equals(this.maLinhVuCN))
                            {
                                #region b) Áp dụng đối với các đơn vị thuộc lĩnh vực nông nghiệp hoặc lĩnh vực công nghiệp và xây dựng “Tình huống 2”
                                //Doanh thu
                                if (strCell10 <= 3000000000)//3,000,000,000
                                {
                                    // Example: T 4,000,000,000 and AH 2,000,000,000 set the flag
                                    // through capital, so nothing is marked. At 4,000,000,000 and
                                    // 3,500,000,000 both are marked.
                                    is_Rate = true;
                                }
                                //Nguon von
                                if (strCell11 <= 3000000000) //3,000,000,000
                                {
                                    is_Rate = true;
                                }
                                if (!is_Rate)
                                {
                                    //Doanh thu
                                    if (strCell10 > 3000000000)//> 3,000,000,000
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxFrRow_aHSKD + idxRow_aHSKD, idxCol_T, msg_Nn_3);
                                        tabStripBackColor = 2;
                                    }
                                    //Nguon von
                                    if (strCell11 > 3000000000)//> 3,000,000,000
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxFrRow_aHSKD + idxRow_aHSKD, idxCol_AH, msg_Ntong_3);
                                        tabStripBackColor = 2;
                                    }
                                }
                                #endregion
                            }
                            else
                            {
                                #region Áp dụng đối với các đơn vị thuộc lĩnh vực thương mại, dịch vụ
                                //Doanh thu
                                if (strCell10 <= 10000000000)//10,000,000,000
                                {
                                    // Example: T 12,000,000,000 and AH 2,000,000,000 pass through
                                    // capital. At 12,000,000,000 and 4,000,000,000 both are
                                    // marked, capital with the same message as in the NN/CN
                                    // branch.
                                    is_Rate = true;
                                }
                                //Nguon von
                                if (strCell11 <= 3000000000) //3,000,000,000
                                {
                                    is_Rate = true;
                                }
                                if (!is_Rate)
                                {
                                    //Doanh thu
                                    if (strCell10 > 10000000000)//> 10,000,000,000
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxFrRow_aHSKD + idxRow_aHSKD, idxCol_T, msg_Ntc_3);
                                        tabStripBackColor = 2;
                                    }
                                    //Nguon von
                                    if (strCell11 > 3000000000)//> 3,000,000,000
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxFrRow_aHSKD + idxRow_aHSKD, idxCol_AH, msg_Ntong_3);
                                        tabStripBackColor = 2;
                                    }
                                }
                                #endregion
                            }
                        }
                    }
                }
                #endregion
                #region (2)
                //Lấy checkbox 1
                bool chkCt1 = false;
                // Part II counts as answered if either enterprise-size box or any sector checkbox
                // in the list is ticked.
                if (chkNo_DoanhNghiepNho || chkNo_DoanhSieuNghiepNho)
                {
                    // Ticking either enterprise-size box satisfies this rule before the sector
                    // list is read.
                    chkCt1 = true;
                }

                // The lookup has no null check. A missing ct_1 cell throws here and the catch
                // turns tab 0 pink.
                HTKKCMCCellInfo ctII_a = sInfo.StaticCells.Find((cell) => { return cell.Path == this.pathCTII_a; });
                // The offset is how far the ct_1 cell has moved from row 82 after rows were added
                // or removed above it. Example: RowIndex 85 gives 3, so list entry 84 reads
                // 0-based row 84 - 1 + 3 = 86.
                int idxRow_ChkbCtII_a = ctII_a.CellTemplate.RowIndex - 82;

                // 1-based template rows of the sector checkboxes in column D, every second row
                // from 82 to 168.
                string CellList_1412 = "82~84~86~88~90~92~94~96~98~100~102~104~106~108~110~112~114~116~118~120~122~124~126~128~130~132~134~136~138~140~142~144~146~148~150~152~154~156~158~160~162~164~166~168";
                // 44 entries, from 82 to 168 in steps of 2. Each is converted to a 0-based row and
                // shifted by the offset.
                string[] CellArray_1412 = CellList_1412.Split('~');
                for (int i = 0; i < CellArray_1412.Length; i++)
                {
                    // Each Value is cast to bool. An entry with a null Value throws and ends
                    // validation through the catch.
                    bool chkLoaiHinhKT = (bool)sView.Cells[ConvertHelpers.ConvertToInt(CellArray_1412[i], 0) - 1 + idxRow_ChkbCtII_a, idxCol_D].Value;
                    if (chkLoaiHinhKT)
                    {
                        chkCt1 = true;
                        // The scan stops at the first ticked box. Boxes after it are not read, so
                        // a null Value there does not throw.
                        break;
                    }
                }

                if (chkCt1)
                {
                    for (int i = 0; i < CellArray_1412.Length; i++)
                    {
                        // The marks are removed from every list row at once, so a mark set on an
                        // earlier run disappears as soon as any box is ticked.
                        HTKKFile.RemoveValidate(sView, ConvertHelpers.ConvertToInt(CellArray_1412[i], 0) - 1 + idxRow_ChkbCtII_a, idxCol_D, false);
                    }
                }
                else
                {
                    // If nothing is ticked, all the alternatives are marked pink with the same
                    // message.
                    HTKKFile.SetNodeBackGroundPink(sView, ctDoanhNghiepNho.CellTemplate.RowIndex - 1, ctDoanhNghiepNho.CellTemplate.ColIndex - 1, msg_Nln_3);
                    // Both enterprise-size checkboxes and all 44 sector cells get msg_Nln_3.
                    // Ticking any one of them clears the whole group on the next run.
                    HTKKFile.SetNodeBackGroundPink(sView, ctDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, ctDoanhSieuNghiepNho.CellTemplate.ColIndex - 1, msg_Nln_3);
                    for (int i = 0; i < CellArray_1412.Length; i++)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ConvertHelpers.ConvertToInt(CellArray_1412[i], 0) - 1 + idxRow_ChkbCtII_a, idxCol_D, msg_Nln_3);
                    }
                    // This sets pink severity no matter what the earlier checks found.
                    tabStripBackColor = 2;
                }
                #endregion
                #endregion

                // Tab 0's colour is the signal isValidDuLieuTK reads. Pink means the form is
                // invalid.
                if (tabStripBackColor == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (tabStripBackColor == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // The catch covers every step above, so a failing cast or lookup still ends with
                // tab 0 pink.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                // Any failure while validating leaves tab 0 pink, so the form is treated as
                // invalid instead of passing.
                winFpSpread.TabStrip[0].BackColor = Color.Pink;
            }
        }

        /// <summary>
        /// RemoveDataRows
        /// </summary>
        public static void RemoveDataRows(SheetView sView, int frRow, int rowCount, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                // A zero or negative count returns at once, with the sheet and the layout left
                // unchanged.
                if (rowCount <= 0) return;
                // Deletes rowCount sheet rows starting at 0-based frRow. The rows below move up by
                // rowCount.
                sView.Rows.Remove(frRow, rowCount);
                // Every table is examined, including the one whose rows are being removed. Its own
                // start is not above frRow + 1, so it is not moved.
                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    // frRow is 0-based and the template start is 1-based, hence frRow + 1. A table
                    // starting exactly at the removed row is not shifted.
                    if (table.Location.DataLocationTemplateRowStart > frRow + 1)
                    {
                        // Example: frRow 60 removes 0-based row 60, which is 1-based row 61. A
                        // table starting at 1-based 80 is passed -1, and one starting at 61 is not
                        // moved.
                        table.Increment(rowCount * -1);
                    }
                }
                // Static cells get the same negative shift from frRow. The checkbox positions read
                // later through CellTemplate depend on this.
                sInfo.IncrementStaticCell(frRow, rowCount * -1);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sự kiện chạy sau khi Import XML xong
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                // Rethrowing with "throw ex" resets the stack trace to this method.
                throw ex;
            }
        }

        /// <summary>
        /// Bắt sự kiện KeyPress của FarPoint
        /// </summary>
        public void KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
        {
            try
            {
                // On sheet 01
                if (idxSheet == 0)
                {
                    SheetView sView = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo tbla = sInfo.Tables[0];
                    // The range is recomputed for each key press, so it follows any rows removed
                    // or added since the last one.
                    int Tbla_Frrowindex = tbla.Location.DataLocationTemplateRowStart - 1;
                    // Inclusive 0-based range covering every current data row of Tables[0].
                    int Tbla_Torowindex = Tbla_Frrowindex + tbla.RowsValues.Count - 1;
                    // Example: start 60 with 3 rows gives 0-based rows 59 to 61. Here idxRow is
                    // compared without subtracting 1, so this handler gets 0-based positions.
                    if (idxRow >= Tbla_Frrowindex && idxRow <= Tbla_Torowindex)
                    {
                        // Only digits are accepted when typing into the cost cell (AL) and into
                        // the replacement-count cell.
                        if (idxCol == idxCol_AL)
                        {
                            // The digit filter applies only to typed keys. Pasted text is checked
                            // later by CellChange_0 and Validate.
                            GeneralFunctions.CompareKeycode(e, (int)GeneralFunctions.eKeyCodeType.eNumber);
                        }
                    }
                    // The count cell is checked separately, outside the table range, with the same
                    // digit filter.
                    if (idxRow == CellId_ctLanThayThe[1] && idxCol == CellId_ctLanThayThe[0])
                    {
                        // In the count cell the digit-only rule on key presses comes before
                        // CellChange_0's normalisation.
                        GeneralFunctions.CompareKeycode(e, (int)GeneralFunctions.eKeyCodeType.eNumber);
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
