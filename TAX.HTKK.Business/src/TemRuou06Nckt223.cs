/*
 * Keeps one declaration sheet whose table rows hold pairs of from/to numbers, counts (G, N, P, Q,
 * S) and a remaining range (V, W, X). When the sheet is not read from a data file, AutoBindData_0
 * seeds the table from the previous period's XML through LayGiaTriTonKyTruoc and
 * GetRowDataValueInXml, keeps those records in rowValues and marks each seeded row with 1 in
 * column AA. KeyPress and CellChange_0 handle edits inside the table rows: they filter keys and
 * recompute the first and last numbers, the counts and the remaining range. isValidDuLieuTK later
 * rechecks every row and the footer, compares seeded rows with rowValues, colours failures and
 * returns false when anything is pink; FinishImportXML copies column D into C after an XML import.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Data.OleDb;
using System.Xml;
using System.IO;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class TemRuou06Nckt223
    {
        #region Properties

        /// <summary>
        /// Footer cells are given as column letters, an underscore and a template row.
        /// isValidDuLieuTK turns each one into an array through ArrayCellId and uses element 0 as
        /// the column and element 1 as the row. It adds the table's row count minus one to that
        /// row, because the footer is read lower as the table grows.
        /// </summary>
        private string cellId_nguoiKy = "N_33";
        private string cellId_ngayLap = "N_35";
        private string cellId_nguoiLap = "D_33";

        private int[] CellId_nguoiKy
        {
            get { return GeneralFunctions.ArrayCellId(cellId_nguoiKy); }
        }

        private int[] CellId_ngayLap
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ngayLap); }
        }

        private int[] CellId_nguoiLap
        {
            get { return GeneralFunctions.ArrayCellId(cellId_nguoiLap); }
        }

        /// <summary>
        /// Each idxCol_ property recomputes a column index on every read: the ColumnLettersToIndex
        /// result minus one, which is the index the Cells indexer is given. The event handlers
        /// compare these values with iCol - 1, so moving a column only needs its letter changed
        /// here.
        /// </summary>
        private int idxCol_C
        {
            get { return HTKKFile.ColumnLettersToIndex("C") - 1; }
        }

        private int idxCol_D
        {
            get { return HTKKFile.ColumnLettersToIndex("D") - 1; }
        }

        private int idxCol_E
        {
            get { return HTKKFile.ColumnLettersToIndex("E") - 1; }
        }

        private int idxCol_F
        {
            get { return HTKKFile.ColumnLettersToIndex("F") - 1; }
        }

        private int idxCol_G
        {
            get { return HTKKFile.ColumnLettersToIndex("G") - 1; }
        }

        /// <summary>
        /// Returns a new list of the four range columns H, I, J and K on each read. CellChange_0
        /// uses Contains on it to tell whether the edited cell belongs to one of the two from/to
        /// pairs. Such an edit triggers FormatSoHD on that cell and the range recalculation.
        /// </summary>
        private List<int> lstRefCol5
        {
            get
            {
                return new List<int>() { idxCol_H, idxCol_I, idxCol_J, idxCol_K};
            }
        }

        private int idxCol_H
        {
            get { return HTKKFile.ColumnLettersToIndex("H") - 1; }
        }

        private int idxCol_I
        {
            get { return HTKKFile.ColumnLettersToIndex("I") - 1; }
        }

        private int idxCol_J
        {
            get { return HTKKFile.ColumnLettersToIndex("J") - 1; }
        }

        private int idxCol_K
        {
            get { return HTKKFile.ColumnLettersToIndex("K") - 1; }
        }

        private int idxCol_L
        {
            get { return HTKKFile.ColumnLettersToIndex("L") - 1; }
        }

        private int idxCol_M
        {
            get { return HTKKFile.ColumnLettersToIndex("M") - 1; }
        }

        private int idxCol_N
        {
            get { return HTKKFile.ColumnLettersToIndex("N") - 1; }
        }

        private int idxCol_P
        {
            get { return HTKKFile.ColumnLettersToIndex("P") - 1; }
        }

        private int idxCol_Q
        {
            get { return HTKKFile.ColumnLettersToIndex("Q") - 1; }
        }
        private int idxCol_R
        {
            get { return HTKKFile.ColumnLettersToIndex("R") - 1; }
        }

        private int idxCol_S
        {
            get { return HTKKFile.ColumnLettersToIndex("S") - 1; }
        }

        private int idxCol_T
        {
            get { return HTKKFile.ColumnLettersToIndex("T") - 1; }
        }

        private int idxCol_V
        {
            get { return HTKKFile.ColumnLettersToIndex("V") - 1; }
        }

        private int idxCol_W
        {
            get { return HTKKFile.ColumnLettersToIndex("W") - 1; }
        }

        private int idxCol_X
        {
            get { return HTKKFile.ColumnLettersToIndex("X") - 1; }
        }

        private int idxCol_AA
        {
            get { return HTKKFile.ColumnLettersToIndex("AA") - 1; }
        }

        #region E_13
        /// <summary>
        /// The validation message texts are kept in sheet cells E13 to E35, and isValidDuLieuTK
        /// fetches them with GetMessage. Each property only parses its cell id, so changing the
        /// text in the template cell changes the note put on the flagged cell.
        /// </summary>
        private int[] CellId_E13
        {
            get { return GeneralFunctions.ArrayCellId("E_13"); }
        }
        #endregion

        #region E_14
        private int[] CellId_E14
        {
            get { return GeneralFunctions.ArrayCellId("E_14"); }
        }
        #endregion

        #region E_15
        private int[] CellId_E15
        {
            get { return GeneralFunctions.ArrayCellId("E_15"); }
        }
        #endregion

        #region E_16
        private int[] CellId_E16
        {
            get { return GeneralFunctions.ArrayCellId("E_16"); }
        }
        #endregion

        #region E_17
        private int[] CellId_E17
        {
            get { return GeneralFunctions.ArrayCellId("E_17"); }
        }
        #endregion

        #region E_18
        private int[] CellId_E18
        {
            get { return GeneralFunctions.ArrayCellId("E_18"); }
        }
        #endregion

        #region E_19
        private int[] CellId_E19
        {
            get { return GeneralFunctions.ArrayCellId("E_19"); }
        }
        #endregion

        #region E_20
        private int[] CellId_E20
        {
            get { return GeneralFunctions.ArrayCellId("E_20"); }
        }
        #endregion

        #region E_21
        private int[] CellId_E21
        {
            get { return GeneralFunctions.ArrayCellId("E_21"); }
        }
        #endregion

        #region E_22
        private int[] CellId_E22
        {
            get { return GeneralFunctions.ArrayCellId("E_22"); }
        }
        #endregion

        #region E_23
        private int[] CellId_E23
        {
            get { return GeneralFunctions.ArrayCellId("E_23"); }
        }
        #endregion

        #region E_24
        private int[] CellId_E24
        {
            get { return GeneralFunctions.ArrayCellId("E_24"); }
        }
        #endregion

        #region E_25
        private int[] CellId_E25
        {
            get { return GeneralFunctions.ArrayCellId("E_25"); }
        }
        #endregion

        #region E_26
        private int[] CellId_E26
        {
            get { return GeneralFunctions.ArrayCellId("E_26"); }
        }
        #endregion

        #region E_35
        private int[] CellId_E35
        {
            get { return GeneralFunctions.ArrayCellId("E_35"); }
        }
        #endregion
        #endregion

        #region AutoBindData
        /// <summary>
        /// Seeds the sheet only when the sheet info says its data was not read from a data file, so
        /// a declaration opened from saved data keeps its own rows. The seeding also fills
        /// rowValues, which isValidDuLieuTK needs for its changed-range check. When this path is
        /// skipped, rowValues stays as it was, which is null on a fresh instance, and that check
        /// does nothing.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tblInfo = (shInfo != null && shInfo.Tables.Count > 0) ? shInfo.Tables[0] : null;
                string key_action = "";
                GeneralFunctions.dicVar.TryGetValue("key_action", out key_action);

                // Data của tờ khai có được tạo từ file excel
                if (shInfo.IsReadDataFile == false)
                {
                    // Lấy tồn từ kỳ trước
                    LayGiaTriTonKyTruoc(sView, PeriodInfo, HeaderInfo, ToKhaiInfo);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under the method name and then rethrown, so the caller still
                // sees the failure. Every public method in the class ends with this same catch.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw (ex);
            }
        }
        #endregion

        #region KeyPress
        /// <summary>
        /// Filters keystrokes only on sheet 0 and only inside the table rows. idxRow is zero-based
        /// here, so the bounds run from the template start minus one to that value plus the row
        /// count minus one. With a template start of 10 and 3 rows, rows 9 to 11 are filtered.
        /// Columns R and T use CompareKeycode mode 0 and the range columns H to K use mode 1; every
        /// other cell accepts any key.
        /// </summary>
        public void KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
        {
            try
            {
                if (idxSheet == 0)
                {
                    SheetView sViewTK = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo tblInfo = shInfo.Tables[0];
                    int start = tblInfo.Location.DataLocationTemplateRowStart - 1;
                    int end = start + tblInfo.RowsValues.Count - 1;
                    if (idxRow >= start && idxRow <= end)
                    {
                        if (idxCol == idxCol_R || idxCol == idxCol_T)
                        {
                            GeneralFunctions.CompareKeycode(e, 0);
                        }

                        if (idxCol == idxCol_H || idxCol == idxCol_I || idxCol == idxCol_J || idxCol == idxCol_K)
                        {
                            GeneralFunctions.CompareKeycode(e, 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw (ex);
            }
        }
        #endregion

        #region OnLeaveCell
        public void LeaveCell_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, long iRow, long iCol, long iNewRow, long iNewCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw (ex);
            }
        }
        #endregion

        #region OnCellChange
        /// <summary>
        /// Recomputes the derived columns of one row after an edit. iRow and iCol arrive one-based:
        /// Cells access subtracts one, while GetValueCustom gets the one-based row and idxCol + 1.
        /// For edits in H to K, P, R or T, three passes run in order. The first derives L, M and G
        /// from the ranges and fills V, W and X. The second sets Q or S from the R or T list and
        /// refreshes M, L and the remainder. The third blanks V and W for the empty and fully used
        /// cases.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tblInfo = shInfo.Tables[0];
                int start = tblInfo.Location.DataLocationTemplateRowStart - 1;
                int end = start + tblInfo.RowsValues.Count - 1;

                string tmpStr = "";
                string str_so_luong, str_so_luong_xoa, str_so_luong_huy;
                int so_luong, so_luong_xoa, so_luong_huy;
                string str_tu_so, str_den_so, str_tu_so_2, str_den_so_2, str_so_cuoi, str_so_luong_dung, str_so_ton, str_so_dau, str_so_hd;
                int so_cuoi, so_luong_dung, so_ton, so_dau;
                // so_du is shared by the three passes. When every count is zero, the third pass
                // writes it into X unchanged. In that case the first pass has ended in its last
                // branch with so_ton = 0, so X becomes "0".
                int so_du = 0;
                // result starts empty and is filled by the first pass. The second pass reads
                // result[0] and relies on the first pass having filled it; this holds because both
                // passes are gated by the same set of columns.
                string[] result = new string[0];
                // Column F is rewritten through FormatKyHieu on any row of the sheet, because this
                // runs before the table-row bounds check.
                if (iCol - 1 == idxCol_F)
                {
                    tmpStr = sViewTK.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                    sViewTK.Cells[(int)iRow - 1, (int)iCol - 1].Text = GeneralFunctions.FormatKyHieu(tmpStr);
                }

                #region Điều kiện
                // Everything below applies only to table rows. It uses the same zero-based bounds
                // as KeyPress, after the one-based iRow has been shifted down by one.
                if (iRow - 1 >= start && iRow - 1 <= end)
                {
                    // Kiểm tra sự thay đổi của cột
                    if (lstRefCol5.Contains((int)iCol - 1) || iCol - 1 == idxCol_P || iCol - 1 == idxCol_R || iCol - 1 == idxCol_T)
                    {
                        // Only the four range cells are passed through FormatSoHD here; P, R and T
                        // keep their text as typed.
                        if (lstRefCol5.Contains((int)iCol - 1))
                        {
                            tmpStr = sViewTK.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                            sViewTK.Cells[(int)iRow - 1, (int)iCol - 1].Text = GeneralFunctions.FormatSoHD(tmpStr);
                        }
                        #region Lấy số lượng của hóa đơn

                        // Every count read (G, N, P, Q, S) goes through GetValueCustom with "16"
                        // and then through ConvertToInt with a default of 0. A blank or unparsable
                        // count therefore acts as 0 in all the sums and comparisons below.
                        str_so_luong = GeneralFunctions.GetValueCustom(sViewTK, (int)iRow, idxCol_P + 1, "16");
                        str_so_luong_xoa = GeneralFunctions.GetValueCustom(sViewTK, (int)iRow, idxCol_Q + 1, "16");
                        str_so_luong_huy = GeneralFunctions.GetValueCustom(sViewTK, (int)iRow, idxCol_S + 1, "16");
                        so_luong = ConvertHelpers.ConvertToInt(str_so_luong, 0);
                        so_luong_xoa = ConvertHelpers.ConvertToInt(str_so_luong_xoa, 0);
                        so_luong_huy = ConvertHelpers.ConvertToInt(str_so_luong_huy, 0);

                        str_tu_so = sViewTK.Cells[(int)iRow - 1, idxCol_H].Text; // Tu so
                        str_den_so = sViewTK.Cells[(int)iRow - 1, idxCol_I].Text; // đến số
                        str_tu_so_2 = sViewTK.Cells[(int)iRow - 1, idxCol_J].Text; // Tu so
                        str_den_so_2 = sViewTK.Cells[(int)iRow - 1, idxCol_K].Text; // đến số

                        // getTusoDenso combines the two from/to pairs. result[0] is used as the
                        // first number: it is written to L and is the base for M. result[2] is
                        // written to G. A result[0] of "-1" leaves L, M and G untouched.
                        result = GeneralFunctions.getTusoDenso(str_tu_so, str_den_so, str_tu_so_2, str_den_so_2);

                        str_so_luong_dung = GeneralFunctions.GetValueCustom(sViewTK, (int)iRow, idxCol_N + 1, "16");

                        if (!result[0].Equals("-1"))
                        {
                            // Fill số đầu và cuối
                            if ((so_luong + so_luong_xoa + so_luong_huy) > 0)
                            {
                                sViewTK.Cells[(int)iRow - 1, idxCol_L].Text = GeneralFunctions.FormatSoHD(result[0]);
                                // Fill số cuối
                                so_luong_dung = ConvertHelpers.ConvertToInt(str_so_luong_dung, 0);
                                so_dau = ConvertHelpers.ConvertToInt(result[0], 0);
                                // The last number is the first number plus the used count minus
                                // one. With result[0] = "0000101" and N = 20, so_dau is 101 and M
                                // gets FormatSoHD of 120.
                                so_cuoi = (so_dau + so_luong_dung - 1);
                                sViewTK.Cells[(int)iRow - 1, idxCol_M].Text = GeneralFunctions.FormatSoHD(so_cuoi.ToString());
                            }
                            else
                            {
                                // When no used, deleted or cancelled quantity is entered, only L
                                // is cleared here. M keeps its text, and that text is read back
                                // just below.
                                sViewTK.Cells[(int)iRow - 1, idxCol_L].Text = "";
                            }
                            sViewTK.Cells[(int)iRow - 1, idxCol_G].Value = result[2];
                        }
                        #endregion

                        // The remainder cases depend on so_ton (G), so_luong_dung (N) and the sum
                        // of P, Q and S. Example for the second branch: M = 120, G = 50 and N = 20
                        // give so_du = 30, V = 121, W = 150 and X = 30. That is the range right
                        // after the last used number.
                        str_so_cuoi = sViewTK.Cells[(int)iRow - 1, idxCol_M].Text;
                        str_so_luong_dung = GeneralFunctions.GetValueCustom(sViewTK, (int)iRow, idxCol_N + 1, "16");
                        str_so_ton = GeneralFunctions.GetValueCustom(sViewTK, (int)iRow, idxCol_G + 1, "16");

                        so_cuoi = ConvertHelpers.ConvertToInt(str_so_cuoi, 0);
                        so_luong_dung = ConvertHelpers.ConvertToInt(str_so_luong_dung, 0);
                        so_ton = ConvertHelpers.ConvertToInt(str_so_ton, 0);

                        // When G equals N and some quantity is entered, nothing is left: V and W
                        // are cleared and X becomes 0.
                        if (so_ton == so_luong_dung && (so_luong + so_luong_huy + so_luong_xoa) > 0)
                        {
                            so_du = (so_ton - so_luong_dung);
                            sViewTK.Cells[(int)iRow - 1, idxCol_V].Text = "";
                            sViewTK.Cells[(int)iRow - 1, idxCol_W].Text = "";
                            sViewTK.Cells[(int)iRow - 1, idxCol_X].Value = so_du.ToString();
                        }
                        else if (so_ton > so_luong_dung && (so_luong + so_luong_huy + so_luong_xoa) > 0)
                        {
                            so_du = (so_ton - so_luong_dung);
                            sViewTK.Cells[(int)iRow - 1, idxCol_V].Text = GeneralFunctions.FormatSoHD((so_cuoi + 1).ToString());
                            sViewTK.Cells[(int)iRow - 1, idxCol_W].Text = GeneralFunctions.FormatSoHD((so_cuoi + so_du).ToString());
                            sViewTK.Cells[(int)iRow - 1, idxCol_X].Value = so_du.ToString();
                        }
                        else if (so_ton > so_luong_dung && (so_luong + so_luong_huy + so_luong_xoa) == 0 && (str_tu_so.Equals("") && str_den_so.Equals("")))
                        {
                            so_du = (so_ton);
                            sViewTK.Cells[(int)iRow - 1, idxCol_V].Text = GeneralFunctions.FormatSoHD(str_tu_so_2);
                            sViewTK.Cells[(int)iRow - 1, idxCol_W].Text = GeneralFunctions.FormatSoHD(str_den_so_2);
                            sViewTK.Cells[(int)iRow - 1, idxCol_X].Value = so_du.ToString();
                        }
                        else if (so_ton > so_luong_dung && (so_luong + so_luong_huy + so_luong_xoa) == 0 && (str_tu_so_2.Equals("") && str_den_so_2.Equals("")))
                        {
                            so_du = (so_ton);
                            sViewTK.Cells[(int)iRow - 1, idxCol_V].Text = GeneralFunctions.FormatSoHD(str_tu_so);
                            sViewTK.Cells[(int)iRow - 1, idxCol_W].Text = GeneralFunctions.FormatSoHD(str_den_so);
                            sViewTK.Cells[(int)iRow - 1, idxCol_X].Value = so_du.ToString();
                        }
                        else
                        {
                            so_du = (so_ton);
                            sViewTK.Cells[(int)iRow - 1, idxCol_V].Text = GeneralFunctions.FormatSoHD(str_tu_so);
                            sViewTK.Cells[(int)iRow - 1, idxCol_W].Text = GeneralFunctions.FormatSoHD(str_den_so_2);
                            sViewTK.Cells[(int)iRow - 1, idxCol_X].Value = so_du.ToString();
                        }
                    }
                    // Second pass. For an edit in R, the number of entries that GetSoLuongHD
                    // counts in R is written to Q; for an edit in T, the count goes to S. This
                    // keeps those two columns in step with the lists typed in R and T.
                    if (iCol - 1 == idxCol_H || iCol - 1 == idxCol_I || iCol - 1 == idxCol_J || iCol - 1 == idxCol_K || iCol - 1 == idxCol_P || iCol - 1 == idxCol_R || iCol - 1 == idxCol_T)
                    {
                        tmpStr = sViewTK.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        str_so_hd = GeneralFunctions.GetSoLuongHD(tmpStr);
                        if (iCol - 1 == idxCol_R)
                        {
                            sViewTK.Cells[(int)iRow - 1, idxCol_Q].Value = str_so_hd;
                        }

                        if (iCol - 1 == idxCol_T)
                        {
                            sViewTK.Cells[(int)iRow - 1, idxCol_S].Value = str_so_hd;
                        }

                        // The counts are read again because Q or S may have just changed. M is
                        // then recomputed from the L text currently in the sheet, before L is
                        // rewritten from result[0].
                        str_so_luong = GeneralFunctions.GetValueCustom(sViewTK, (int)iRow, idxCol_P + 1, "16");
                        str_so_luong_xoa = GeneralFunctions.GetValueCustom(sViewTK, (int)iRow, idxCol_Q + 1, "16");
                        str_so_luong_huy = GeneralFunctions.GetValueCustom(sViewTK, (int)iRow, idxCol_S + 1, "16");
                        so_luong = ConvertHelpers.ConvertToInt(str_so_luong, 0);
                        so_luong_xoa = ConvertHelpers.ConvertToInt(str_so_luong_xoa, 0);
                        so_luong_huy = ConvertHelpers.ConvertToInt(str_so_luong_huy, 0);

                        str_so_dau = sViewTK.Cells[(int)iRow - 1, idxCol_L].Text;
                        str_so_luong_dung = GeneralFunctions.GetValueCustom(sViewTK, (int)iRow, idxCol_N + 1, "16");
                        so_luong_dung = ConvertHelpers.ConvertToInt(str_so_luong_dung, 0);
                        so_dau = ConvertHelpers.ConvertToInt(str_so_dau, 0);
                        so_cuoi = (so_dau + so_luong_dung) - 1;

                        if ((so_luong_huy + so_luong_xoa + so_luong) > 0)
                        {
                            sViewTK.Cells[(int)iRow - 1, idxCol_M].Text = GeneralFunctions.FormatSoHD(so_cuoi.ToString());
                            if (!result[0].Equals("-1"))
                            {
                                sViewTK.Cells[(int)iRow - 1, idxCol_L].Text = GeneralFunctions.FormatSoHD(result[0]);
                            }
                        }
                        else
                        {
                            sViewTK.Cells[(int)iRow - 1, idxCol_M].Text = "";
                            sViewTK.Cells[(int)iRow - 1, idxCol_L].Text = "";
                        }

                        str_so_ton = GeneralFunctions.GetValueCustom(sViewTK, (int)iRow, idxCol_G + 1, "16");
                        so_ton = ConvertHelpers.ConvertToInt(str_so_ton, 0);
                        // Only the case where G is above N with a positive quantity is recomputed
                        // here, using the same formula as the first pass. The other cases keep
                        // what the first pass wrote, and the third pass finishes them.
                        if (so_ton > so_luong_dung && (so_luong + so_luong_xoa + so_luong_huy) > 0)
                        {
                            so_du = (so_ton - so_luong_dung);
                            sViewTK.Cells[(int)iRow - 1, idxCol_V].Text = GeneralFunctions.FormatSoHD((so_cuoi + 1).ToString());
                            sViewTK.Cells[(int)iRow - 1, idxCol_W].Text = GeneralFunctions.FormatSoHD((so_cuoi + so_du).ToString());
                            sViewTK.Cells[(int)iRow - 1, idxCol_X].Value = so_du.ToString();
                        }
                    }
                    // Third pass. If every count is zero, V and W are blanked and X gets so_du. If
                    // G equals N with some quantity, or G is below N, V and W are blanked and X is
                    // set to 0. The case where G is above N is left as already computed.
                    if (lstRefCol5.Contains((int)iCol - 1) || iCol - 1 == idxCol_P || iCol - 1 == idxCol_R || iCol - 1 == idxCol_T)
                    {
                        str_so_ton = GeneralFunctions.GetValueCustom(sViewTK, (int)iRow, idxCol_G + 1, "16");
                        str_so_luong_dung = GeneralFunctions.GetValueCustom(sViewTK, (int)iRow, idxCol_N + 1, "16");
                        str_so_luong = GeneralFunctions.GetValueCustom(sViewTK, (int)iRow, idxCol_P + 1, "16");
                        str_so_luong_xoa = GeneralFunctions.GetValueCustom(sViewTK, (int)iRow, idxCol_Q + 1, "16");
                        str_so_luong_huy = GeneralFunctions.GetValueCustom(sViewTK, (int)iRow, idxCol_S + 1, "16");
                        so_ton = ConvertHelpers.ConvertToInt(str_so_ton, 0);
                        so_luong_dung = ConvertHelpers.ConvertToInt(str_so_luong_dung, 0);
                        so_luong = ConvertHelpers.ConvertToInt(str_so_luong, 0);
                        so_luong_xoa = ConvertHelpers.ConvertToInt(str_so_luong_xoa, 0);
                        so_luong_huy = ConvertHelpers.ConvertToInt(str_so_luong_huy, 0);

                        if (so_ton + so_luong_dung + so_luong + so_luong_xoa + so_luong_huy == 0)
                        {
                            sViewTK.Cells[(int)iRow - 1, idxCol_V].Text = "";
                            sViewTK.Cells[(int)iRow - 1, idxCol_W].Text = "";
                            sViewTK.Cells[(int)iRow - 1, idxCol_X].Value = so_du.ToString();
                        }
                        else if (so_ton == so_luong_dung && so_luong_huy + so_luong_xoa + so_luong > 0)
                        {
                            sViewTK.Cells[(int)iRow - 1, idxCol_V].Text = "";
                            sViewTK.Cells[(int)iRow - 1, idxCol_W].Text = "";
                            sViewTK.Cells[(int)iRow - 1, idxCol_X].Value = "0";
                        }
                        else if (so_ton < so_luong_dung)
                        {
                            sViewTK.Cells[(int)iRow - 1, idxCol_V].Text = "";
                            sViewTK.Cells[(int)iRow - 1, idxCol_W].Text = "";
                            sViewTK.Cells[(int)iRow - 1, idxCol_X].Value = "0";
                        }
                    }
                }
                #endregion

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw (ex);
            }
        }
        #endregion

        #region isValidDuLieuTK
        /// <summary>
        /// Checks the whole table and the footer. Each failing cell is marked pink through
        /// SetNodeBackGroundPink with a message from the template, or yellow when a seeded range
        /// was changed. iMessageType keeps the worst result seen: 2 for any pink, 1 for yellow
        /// only, 0 otherwise. It colours tab 0 at the end, and the method returns false only when
        /// that tab ends up pink.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
                                          HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Level 2 always turns a tab pink. Level 1 turns it yellow only when it is white,
                // so a pink tab stays pink. Any other level resets the tab to white.
                foreach (KeyValuePair<int, int> kvp in levelWarning)
                {
                    int index = kvp.Key;
                    int level = kvp.Value;

                    if (level == 2) winFpSpread.TabStrip[index].BackColor = Color.Pink;
                    else if (level == 1 && winFpSpread.TabStrip[index].BackColor == Color.White) winFpSpread.TabStrip[index].BackColor = Color.Yellow;
                    else if (level != 1 && level != 2) winFpSpread.TabStrip[index].BackColor = Color.White;
                }

                int iMessageType = 0;
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[0];

                string strMessageRequired = HTKKFile.GetMessage(sViewTK, CellId_E13);
                string strMessageOverloadInvoice = HTKKFile.GetMessage(sViewTK, CellId_E14);
                string strConstraintFormatCheck = HTKKFile.GetMessage(sViewTK, CellId_E15);
                string strMessageNumeric = HTKKFile.GetMessage(sViewTK, CellId_E16);

                string strConstraintDateNow = HTKKFile.GetMessage(sViewTK, CellId_E18);
                string strConstraintLengthEqualComma = HTKKFile.GetMessage(sViewTK, CellId_E19);
                string strMessageLargerThanToNumber = HTKKFile.GetMessage(sViewTK, CellId_E20);
                string strMessageScale = HTKKFile.GetMessage(sViewTK, CellId_E21);
                string strMessageDataRange = HTKKFile.GetMessage(sViewTK, CellId_E22);
                string strMessageIdentical = HTKKFile.GetMessage(sViewTK, CellId_E23);
                string strMessageLengthEqualComma = HTKKFile.GetMessage(sViewTK, CellId_E24);
                string strMessageDatetime = HTKKFile.GetMessage(sViewTK, CellId_E25);
                string strMessageDate = HTKKFile.GetMessage(sViewTK, CellId_E26);
                string strMessageChangeValueAfterImportXML = HTKKFile.GetMessage(sViewTK, CellId_E35);
                // This message is looked up by code instead of being read from a sheet cell. It is
                // used for a footer date that does not parse as dd/MM/yyyy.
                string strConstraintDatetime2 = HTKKFile.GetMessage("0071");

                HTKKCMCTableInfo tblInfo = shInfo.Tables[0];
                int rowStart = tblInfo.Location.DataLocationTemplateRowStart - 1;
                // These flags are set when checkHDXoa returns -1 for R or for T, and while either
                // is set the checkTrungXoa overlap check is skipped. They are declared outside the
                // row loop, so a value set on one row is still set when later rows are checked.
                bool status_adjust_so_hd = false;
                bool status_adjust_so_hd_5 = false;
                // so_dot holds column G of the row being checked. P, N and the entry counts of R
                // and T are each compared against it.
                double so_dot = 0;
                #region Kiểm tra trùng lập số seri
                // checkTrung runs once per column pair over the whole table, before the row loop:
                // H/I, J/K and the remaining range V/W, with B, E, D and F passed as well. Each
                // result is a list of row indices, compared as Int32 with the sheet row rowStart +
                // iRow. A list of length one or less is ignored.
                string[] check_column5 = GeneralFunctions.checkTrung(winFpSpread, rowStart, "H", "I", "B", "E", "D", "F", "", false, 1);
                string[] check_column7 = GeneralFunctions.checkTrung(winFpSpread, rowStart, "J", "K", "B", "E", "D", "F", "", false, 1);
                string[] check_column9 = GeneralFunctions.checkTrung(winFpSpread, rowStart, "V", "W", "B", "E", "D", "F", "", false, 1);

                #endregion
                #region Kiểm tra rỗng cho từng dòng
                // rowdata matches the table's RowsInfo cells by position. Slots 1, 13 and 15 are
                // never filled and stay null. HaveToValidateRow receives the whole array and
                // decides whether the row gets the full checks.
                string[] rowdata = new string[tblInfo.RowsInfo.Cells.Count];
                int emptyRow = -1;
                string tatca;

                for (int iRow = 0; iRow < tblInfo.RowsValues.Count; iRow++)
                {
                    // Column AA is the marker that LayGiaTriTonKyTruoc sets to 1 on each row it
                    // fills from the previous period.
                    tatca = sViewTK.Cells[rowStart + iRow, idxCol_AA].Text.Trim();
                    rowdata[0] = sViewTK.Cells[rowStart + iRow, idxCol_C].Text.Trim();
                    rowdata[2] = sViewTK.Cells[rowStart + iRow, idxCol_E].Text.Trim();
                    rowdata[3] = sViewTK.Cells[rowStart + iRow, idxCol_F].Text.Trim();
                    // Count columns G, N and P are read through GetValueCustom, which takes a
                    // one-based row and column, hence the + 1 on both.
                    rowdata[4] = GeneralFunctions.GetValueCustom(sViewTK, rowStart + iRow + 1, idxCol_G + 1, "16");
                    rowdata[5] = sViewTK.Cells[rowStart + iRow, idxCol_H].Text.Trim();
                    rowdata[6] = sViewTK.Cells[rowStart + iRow, idxCol_I].Text.Trim();
                    rowdata[7] = sViewTK.Cells[rowStart + iRow, idxCol_J].Text.Trim();
                    rowdata[8] = sViewTK.Cells[rowStart + iRow, idxCol_K].Text.Trim();
                    rowdata[9] = sViewTK.Cells[rowStart + iRow, idxCol_L].Text.Trim();
                    rowdata[10] = sViewTK.Cells[rowStart + iRow, idxCol_M].Text.Trim();
                    rowdata[11] = GeneralFunctions.GetValueCustom(sViewTK, rowStart + iRow + 1, idxCol_N + 1, "16");
                    rowdata[12] = GeneralFunctions.GetValueCustom(sViewTK, rowStart + iRow + 1, idxCol_P + 1, "16");
                    rowdata[14] = sViewTK.Cells[rowStart + iRow, idxCol_R].Text.Trim();
                    rowdata[16] = sViewTK.Cells[rowStart + iRow, idxCol_T].Text.Trim();
                    rowdata[17] = sViewTK.Cells[rowStart + iRow, idxCol_V].Text.Trim();
                    rowdata[18] = sViewTK.Cells[rowStart + iRow, idxCol_W].Text.Trim();

                    bool check = GeneralFunctions.HaveToValidateRow(tblInfo.RowsInfo, rowdata);
                    // For a row that HaveToValidateRow rejects, only the marks on C, E and F are
                    // removed.
                    if (!check)
                    {
                        HTKKFile.RemoveValidate(sViewTK, rowStart + iRow, idxCol_C, false);
                        HTKKFile.RemoveValidate(sViewTK, rowStart + iRow, idxCol_E, false);
                        HTKKFile.RemoveValidate(sViewTK, rowStart + iRow, idxCol_F, false);
                    }
                    else
                    {
                        // Remove validate
                        HTKKFile.RemoveValidate(sViewTK, rowStart + iRow, idxCol_C, false);
                        HTKKFile.RemoveValidate(sViewTK, rowStart + iRow, idxCol_E, false);
                        HTKKFile.RemoveValidate(sViewTK, rowStart + iRow, idxCol_F, false);
                        HTKKFile.RemoveValidate(sViewTK, rowStart + iRow, idxCol_H, false);
                        HTKKFile.RemoveValidate(sViewTK, rowStart + iRow, idxCol_I, false);
                        HTKKFile.RemoveValidate(sViewTK, rowStart + iRow, idxCol_J, false);
                        HTKKFile.RemoveValidate(sViewTK, rowStart + iRow, idxCol_K, false);
                        HTKKFile.RemoveValidate(sViewTK, rowStart + iRow, idxCol_P, false);
                        HTKKFile.RemoveValidate(sViewTK, rowStart + iRow, idxCol_R, false);
                        HTKKFile.RemoveValidate(sViewTK, rowStart + iRow, idxCol_T, false);

                        // V and W are not passed to RemoveValidate. Instead they get X's
                        // background colour and their notes are cleared, so X's colour in that row
                        // serves as the unmarked look.
                        Color color = sViewTK.Cells[rowStart + iRow, idxCol_X].BackColor;
                        sViewTK.Cells[rowStart + iRow, idxCol_V].BackColor = color;
                        sViewTK.Cells[rowStart + iRow, idxCol_V].Note = "";
                        sViewTK.Cells[rowStart + iRow, idxCol_W].BackColor = color;
                        sViewTK.Cells[rowStart + iRow, idxCol_W].Note = "";

                        if (tatca.Equals("1"))
                        {
                            emptyRow++;
                            if (rowValues != null)
                                if (rowValues.Count > 0)
                                {
                                    Dictionary<string, string> dicValue = rowValues[emptyRow];
                                    if (!dicValue[pathCt18].Equals(rowdata[5]) || !dicValue[pathCt19].Equals(rowdata[6]))
                                    {
                                        HTKKFile.SetNodeBackGroundYellow(sViewTK, rowStart + iRow, idxCol_H, strMessageChangeValueAfterImportXML);
                                        HTKKFile.SetNodeBackGroundYellow(sViewTK, rowStart + iRow, idxCol_I, strMessageChangeValueAfterImportXML);
                                        if (iMessageType != 2) iMessageType = 1;
                                    }
                                }
                        }
                        // Columns C, E and F are required. F is also checked by CheckSoTemRuou:
                        // "1" selects the format message and "2" selects the length message.
                        if (string.IsNullOrEmpty(rowdata[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_C, strMessageRequired);
                            iMessageType = 2;
                        }

                        if (string.IsNullOrEmpty(rowdata[2]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_E, strMessageRequired);
                            iMessageType = 2;
                        }

                        if (string.IsNullOrEmpty(rowdata[3]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_F, strMessageRequired); 
                            iMessageType = 2;
                        }
                        else
                        {
                            string kiemtra = GeneralFunctions.CheckSoTemRuou(rowdata[3]);
                            if (kiemtra == "1")
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_F, strConstraintFormatCheck);
                                iMessageType = 2;
                            }
                            else if (kiemtra == "2")
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_F, strConstraintLengthEqualComma);
                                iMessageType = 2;
                            }
                        }
                        // checkSoTonSoPH reports on the two from/to pairs. kq[0] says what to
                        // read: "1" the H/I pair through kq[1], "2" the J/K pair through kq[2],
                        // "3" both pairs plus kq[3]. In kq[1] and kq[2], "1" and "2" mark the from
                        // or to cell as required, "3" marks both cells as not numeric, and "4"
                        // lets the R and T checks run.
                        string[] kq = GeneralFunctions.checkSoTonSoPH(rowdata[5], rowdata[6], rowdata[7], rowdata[8]);
                        #region Check từ số đến số

                        if (kq[0].Equals("1"))
                        {
                            if (kq[1].Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_H, strMessageRequired);
                                iMessageType = 2;
                            }
                            else if (kq[1].Equals("2"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_I, strMessageRequired);
                                iMessageType = 2;
                            }
                            else if (kq[1].Equals("3"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_H, strMessageNumeric);
                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_I, strMessageNumeric);
                                iMessageType = 2;
                            }
                            else if (kq[1].Equals("4"))
                            {
                                // The R and T checks are the same in every branch. A non-empty
                                // list must pass isDuLieuHL, or it is marked with the data range
                                // message. A passing list is checked by checkHDXoa against L and M
                                // when both are filled, and a result of -1 marks it with the scale
                                // message. Then checkTrungXoa on R and T returning "3" marks both
                                // cells.
                                bool isDuLieuHL = GeneralFunctions.isDuLieuHL(rowdata[14]);
                                if (!HTKKFormater.isNullString(rowdata[14]))
                                {
                                    if (isDuLieuHL)
                                    {
                                        if (!HTKKFormater.isNullString(rowdata[9] ) && !HTKKFormater.isNullString(rowdata[10]))
                                        {
                                            string xdl = GeneralFunctions.checkHDXoa(rowdata[9], rowdata[10], rowdata[14]);
                                            if (xdl.Equals("-1"))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_R, strMessageScale);
                                                iMessageType = 2;
                                                status_adjust_so_hd = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_R, strMessageDataRange);
                                        iMessageType = 2;
                                    }
                                }
                                isDuLieuHL = GeneralFunctions.isDuLieuHL(rowdata[16]);
                                if (!HTKKFormater.isNullString(rowdata[16]))
                                {
                                    if (isDuLieuHL)
                                    {
                                        if (!HTKKFormater.isNullString(rowdata[9]) && !HTKKFormater.isNullString(rowdata[10]))
                                        {
                                            string xdl = GeneralFunctions.checkHDXoa(rowdata[9], rowdata[10], rowdata[16]);
                                            if (xdl.Equals("-1"))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_T, strMessageScale);
                                                iMessageType = 2;
                                                status_adjust_so_hd_5 = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_T, strMessageDataRange);
                                        iMessageType = 2;
                                    }
                                }
                                if ((!HTKKFormater.isNullString(rowdata[14]) || !HTKKFormater.isNullString(rowdata[16])) && !status_adjust_so_hd_5 && !status_adjust_so_hd)
                                {
                                    string xdl_trung = GeneralFunctions.checkTrungXoa("", rowdata[14], rowdata[16]);
                                    if (xdl_trung.Equals("3"))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_R, strMessageScale);
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_T, strMessageScale);
                                        iMessageType = 2;
                                    }
                                }
                            }
                        }
                        else if (kq[0].Equals("2"))
                        {
                            if (kq[2].Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_J, strMessageRequired);
                                iMessageType = 2;
                            }
                            else if (kq[2].Equals("2"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_K, strMessageRequired);
                                iMessageType = 2;
                            }
                            else if (kq[2].Equals("3"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_J, strMessageNumeric);
                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_K, strMessageNumeric);
                                iMessageType = 2;
                            }
                            else if (kq[2].Equals("4"))
                            {
                                bool isDuLieuHL = GeneralFunctions.isDuLieuHL(rowdata[14]);
                                if (!HTKKFormater.isNullString(rowdata[14]))
                                {
                                    if (isDuLieuHL)
                                    {
                                        if (!HTKKFormater.isNullString(rowdata[9]) && !HTKKFormater.isNullString(rowdata[10]))
                                        {
                                            string xdl = GeneralFunctions.checkHDXoa(rowdata[9], rowdata[10], rowdata[14]);
                                            if (xdl.Equals("-1"))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_R, strMessageScale);
                                                iMessageType = 2;
                                                status_adjust_so_hd = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_R, strMessageDataRange);
                                        iMessageType = 2;
                                    }
                                }
                                isDuLieuHL = GeneralFunctions.isDuLieuHL(rowdata[16]);
                                if (!HTKKFormater.isNullString(rowdata[16]))
                                {
                                    if (isDuLieuHL)
                                    {
                                        if (!HTKKFormater.isNullString(rowdata[9]) && !HTKKFormater.isNullString(rowdata[10]))
                                        {
                                            string xdl = GeneralFunctions.checkHDXoa(rowdata[9], rowdata[10], rowdata[16]);
                                            if (xdl.Equals("-1"))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_T, strMessageScale);
                                                iMessageType = 2;
                                                status_adjust_so_hd_5 = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_T, strMessageDataRange);
                                        iMessageType = 2;
                                    }
                                }
                                if ((!HTKKFormater.isNullString(rowdata[14]) || !HTKKFormater.isNullString(rowdata[16])) && !status_adjust_so_hd_5 && !status_adjust_so_hd)
                                {
                                    string xdl_trung = GeneralFunctions.checkTrungXoa("", rowdata[14], rowdata[16]);
                                    if (xdl_trung.Equals("3"))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_R, strMessageScale);
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_T, strMessageScale);
                                        iMessageType = 2;
                                    }
                                }
                            }
                        }
                        else if (kq[0].Equals("3"))
                        {
                            if (kq[1].Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_H, strMessageRequired);
                                iMessageType = 2;
                            }
                            else if (kq[1].Equals("2"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_I, strMessageRequired);
                                iMessageType = 2;
                            }
                            else if (kq[1].Equals("3"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_H, strMessageNumeric);
                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_I, strMessageNumeric);
                                iMessageType = 2;
                            }

                            if (kq[2].Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_J, strMessageRequired);
                                iMessageType = 2;
                            }
                            else if (kq[2].Equals("2"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_K, strMessageRequired);
                                iMessageType = 2;
                            }
                            else if (kq[2].Equals("3"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_J, strMessageNumeric);
                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_K, strMessageNumeric);
                                iMessageType = 2;
                            }

                            if (kq[3].Equals("1") && !rowdata[6].Equals("0000000"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_I, strMessageLargerThanToNumber);
                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_J, strMessageLargerThanToNumber);
                                iMessageType = 2;
                            }
                            // In the both-pairs branch, the R and T checks run only when both
                            // pairs came back as "4".
                            if (kq[1].Equals("4") && kq[2].Equals("4"))
                            {
                                bool isDuLieuHL = GeneralFunctions.isDuLieuHL(rowdata[14]);
                                if (!HTKKFormater.isNullString(rowdata[14]))
                                {
                                    if (isDuLieuHL)
                                    {
                                        if (!HTKKFormater.isNullString(rowdata[9]) && !HTKKFormater.isNullString(rowdata[10]))
                                        {
                                            string xdl = GeneralFunctions.checkHDXoa(rowdata[9], rowdata[10], rowdata[14]);
                                            if (xdl.Equals("-1"))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_R, strMessageScale);
                                                iMessageType = 2;
                                                status_adjust_so_hd = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_R, strMessageDataRange);
                                        iMessageType = 2;
                                    }
                                }
                                isDuLieuHL = GeneralFunctions.isDuLieuHL(rowdata[16]);
                                if (!HTKKFormater.isNullString(rowdata[16]))
                                {
                                    if (isDuLieuHL)
                                    {
                                        if (!HTKKFormater.isNullString(rowdata[9]) && !HTKKFormater.isNullString(rowdata[10]))
                                        {
                                            string xdl = GeneralFunctions.checkHDXoa(rowdata[9], rowdata[10], rowdata[16]);
                                            if (xdl.Equals("-1"))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_T, strMessageScale);
                                                iMessageType = 2;
                                                status_adjust_so_hd_5 = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_T, strMessageDataRange);
                                        iMessageType = 2;
                                    }
                                }
                                if ((!HTKKFormater.isNullString(rowdata[14]) || !HTKKFormater.isNullString(rowdata[16])) && !status_adjust_so_hd_5 && !status_adjust_so_hd)
                                {
                                    string xdl_trung = GeneralFunctions.checkTrungXoa("", rowdata[14], rowdata[16]);
                                    if (xdl_trung.Equals("3"))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_R, strMessageScale);
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_T, strMessageScale);
                                        iMessageType = 2;
                                    }
                                }
                            }
                        }

                        #endregion

                        #region Điều kiện so sánh bé hơn
                        // These comparisons use G. A P above G flags P. An entry count in R or T,
                        // taken from GetSoLuongHD, above G flags that column with its own message.
                        so_dot = ConvertHelpers.ConvertToDouble(rowdata[4]);
                        if (ConvertHelpers.ConvertToDouble(rowdata[12]) > so_dot && !HTKKFormater.isNullString(rowdata[12]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_P, strMessageIdentical);
                            iMessageType = 2;
                        }
                        if (!HTKKFormater.isNullString(rowdata[14]))
                        {
                            double count_row = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetSoLuongHD(rowdata[14]));
                            if (count_row > so_dot)
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_R, strMessageDatetime);
                                iMessageType = 2;
                            }
                        }
                        if (!HTKKFormater.isNullString(rowdata[16]))
                        {
                            double count_row = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetSoLuongHD(rowdata[16]));
                            if (count_row > so_dot)
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_T, strMessageDate);
                                iMessageType = 2;
                            }
                        }

                        #endregion

                        #region Điều kiện so sánh lớn hơn

                        // N above G always makes the row an error. The message goes on whichever
                        // of P, R and T are non-empty, and iMessageType becomes 2 whichever of
                        // them are filled.
                        if (ConvertHelpers.ConvertToDouble(rowdata[11]) > so_dot)
                        {
                            if (!HTKKFormater.isNullString(rowdata[12]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_P, strMessageLengthEqualComma);
                            }
                            if (!HTKKFormater.isNullString(rowdata[14]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_R, strMessageLengthEqualComma);
                            }
                            if (!HTKKFormater.isNullString(rowdata[16]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + iRow, idxCol_T, strMessageLengthEqualComma);
                            }
                            iMessageType = 2;
                        }
                        #endregion
                        #region check trùng các hóa đơn
                        // Duplicate checks: a pair is flagged only when both of its cells are
                        // filled and this sheet row appears in that pair's checkTrung list. The
                        // break stops at the first match.
                        if (!HTKKFormater.isNullString(rowdata[5]) && !HTKKFormater.isNullString(rowdata[6]))
                        {
                            if (check_column5.Length > 1)
                            {
                                for (int n = 0; n < check_column5.Length; n++)
                                {
                                    if ((rowStart + iRow) == Convert.ToInt32(check_column5[n]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, (rowStart + iRow), idxCol_H, strMessageOverloadInvoice);
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, (rowStart + iRow), idxCol_I, strMessageOverloadInvoice);
                                        iMessageType = 2;
                                        break;
                                    }
                                }
                            }
                        }
                        if (!HTKKFormater.isNullString(rowdata[7]) && !HTKKFormater.isNullString(rowdata[8]))
                        {
                            if (check_column7.Length > 1)
                            {
                                for (int n = 0; n < check_column7.Length; n++)
                                {
                                    if ((rowStart + iRow) == Convert.ToInt32(check_column7[n]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, (rowStart + iRow), idxCol_J, strMessageOverloadInvoice);
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, (rowStart + iRow), idxCol_K, strMessageOverloadInvoice);
                                        iMessageType = 2;
                                        break;
                                    }
                                }
                            }
                        }
                        if (!HTKKFormater.isNullString(rowdata[17]) && !HTKKFormater.isNullString(rowdata[18]))
                        {
                            if (check_column9.Length > 1)
                            {
                                for (int n = 0; n < check_column9.Length; n++)
                                {
                                    if ((rowStart + iRow) == Convert.ToInt32(check_column9[n]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, (rowStart + iRow), idxCol_V, strMessageOverloadInvoice);
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, (rowStart + iRow), idxCol_W, strMessageOverloadInvoice);
                                        iMessageType = 2;
                                        break;
                                    }
                                }
                            }
                        }
                        #endregion

                    }
                }
                #endregion
                #region Kiểm chỉ tiêu (Người ký, Người lập, Ngày lập)
                // The footer row is the row stored for the cell plus the table row count minus
                // one. With a table of 4 rows, the signer cell is read 3 rows below the position
                // stored in the array; the preparer and date cells below use the same shift.
                int checkIndexNguoiKy = CellId_nguoiKy[1] + tblInfo.RowsValues.Count - 1;
                string checkNguoiKy = sViewTK.Cells[checkIndexNguoiKy, CellId_nguoiKy[0]].Text.Trim();
                if (string.IsNullOrEmpty(checkNguoiKy))
                {
                    HTKKFile.SetNodeBackGroundPink(sViewTK, checkIndexNguoiKy, CellId_nguoiKy[0], strMessageRequired);
                    iMessageType = 2;
                }
                else
                    HTKKFile.RemoveValidate(sViewTK, checkIndexNguoiKy, CellId_nguoiKy[0], false);

                int checkIndexNguoiLap = CellId_nguoiLap[1] + tblInfo.RowsValues.Count - 1;
                string checkNguoiLap = sViewTK.Cells[checkIndexNguoiLap, CellId_nguoiLap[0]].Text.Trim();

                if (string.IsNullOrEmpty(checkNguoiLap))
                {
                    HTKKFile.SetNodeBackGroundPink(sViewTK, checkIndexNguoiLap, CellId_nguoiLap[0], strMessageRequired);
                    iMessageType = 2;
                }
                else
                    HTKKFile.RemoveValidate(sViewTK, checkIndexNguoiLap, CellId_nguoiLap[0], false);

                // The date must be non-empty, parse as dd/MM/yyyy and not be later than
                // DateTime.Now. A value that does not parse gets the looked-up message, and a
                // later date gets the date-now message.
                int checkIndexNgayLap = CellId_ngayLap[1] + tblInfo.RowsValues.Count - 1;
                DateTime ngayLapDateTime;
                string ngayLap = sViewTK.Cells[checkIndexNgayLap, CellId_ngayLap[0]].Text.Trim();
                bool existsNgaylap = HTKKFormater.IsDateTime(ngayLap, @"dd/MM/yyyy", out ngayLapDateTime);
                if (string.IsNullOrEmpty(ngayLap))
                {
                    HTKKFile.SetNodeBackGroundPink(sViewTK, checkIndexNgayLap, CellId_ngayLap[0], strMessageRequired);
                    iMessageType = 2;
                }
                else if (!existsNgaylap)
                {
                    HTKKFile.SetNodeBackGroundPink(sViewTK, checkIndexNgayLap, CellId_ngayLap[0], strConstraintDatetime2);
                    iMessageType = 2;
                }
                else
                {
                    if (DateTime.Compare(ngayLapDateTime, DateTime.Now) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, checkIndexNgayLap, CellId_ngayLap[0], strConstraintDateNow);
                        iMessageType = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sViewTK, checkIndexNgayLap, CellId_ngayLap[0], false);
                }
                #endregion
                #region Xử lý màu ở tab
                // Tab 0 takes its colour from iMessageType alone, replacing any colour that
                // levelWarning gave it. A pink result is the only way this method returns false.
                if (iMessageType == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (iMessageType == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;

                if (winFpSpread.TabStrip[0].BackColor == Color.Pink) return false;
                #endregion
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw (ex);
            }
        }
        #endregion

        #region FinishImportXML
        /// <summary>
        /// After an XML import, copies the text of column D into column C for every table row.
        /// LayGiaTriTonKyTruoc writes ct2 into both columns, so C and D hold the same text after
        /// either path. The indexes here are computed inline but point at the same columns as
        /// idxCol_C and idxCol_D.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tblInfo = shInfo.Tables[0];
                int start = tblInfo.Location.DataLocationTemplateRowStart - 1;
                string tmpStr = "";
                int index = HTKKFile.ColumnLettersToIndex("D");
                int index2 = HTKKFile.ColumnLettersToIndex("C");
                for (int i = 0; i < tblInfo.RowsValues.Count; i++)
                {
                    tmpStr = sViewTK.Cells[start + i, index - 1].Text;
                    sViewTK.Cells[start + i, index2 - 1].Text = tmpStr;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw (ex);
            }
        }
        #endregion

        #region Other functions

        /// <summary>
        /// Pre-fills the table from the previous period's declaration. The file name comes from
        /// GetPreperiodFileName_Quy. The method returns without changes when that name is empty, or
        /// when no file in the DATAFILES folder for headerInfo.mst has a name containing it.
        /// Otherwise it reads six columns from the matching .xml file, inserts one sheet row per
        /// record, fills the rows and renumbers column B.
        /// </summary>
        private void LayGiaTriTonKyTruoc(SheetView sViewTK, HTKKPeriodInfo periodInfo, HTKKHeaderInfo headerInfo, HTKKCMCToKhaiInfo tokhaiInfo)
        {
            try
            {
                #region Kiểm tra file kỳ trước
                string tokhai_name_previous = GeneralFunctions.GetPreperiodFileName_Quy(periodInfo, tokhaiInfo);
                if (string.IsNullOrEmpty(tokhai_name_previous)) return;
                string folder = HTKKConfig.DATAFILES + "\\" + headerInfo.mst;
                DirectoryInfo di = new DirectoryInfo(folder);
                bool isExist = false;
                // GetFiles throws when the folder does not exist. The catch below logs that and
                // rethrows it to AutoBindData_0, which logs and rethrows it again.
                FileInfo[] arr = di.GetFiles();
                if (arr.Length > 0)
                {
                    foreach (FileInfo f in arr)
                    {
                        // A file whose name contains the previous-period name anywhere is enough
                        // to continue.
                        if (f.Name.Contains(tokhai_name_previous))
                        {
                            isExist = true;
                            break;
                        }
                    }
                }
                if (!isExist) return;
                #endregion Kiểm tra file kỳ trước
                HTKKCMCSheetInfo shInfo = tokhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tblInfo = shInfo.Tables[0];
                // These are the ct paths to pull from the file. GetRowDataValueInXml removes
                // entries from this list while it searches, so a new list is built on each call.
                List<string> listCellPathProblem = new List<string>()
                                                   {
                                                       pathCt2,
                                                       pathCt3,
                                                       pathCt4,
                                                       pathCt18,
                                                       pathCt19,
                                                       pathCt20
                                                   };
                rowValues = GetRowDataValueInXml(
                                                    String.Format("{0}\\{1}.xml", folder, tokhai_name_previous), 
                                                    tblInfo,
                                                    listCellPathProblem
                                                );
                int numberOfRow = rowValues.Count;
                // rowStart is the one-based template start; used as a zero-based index, it is the
                // row just after the template row. Each pass inserts a row there, copies the full
                // width of the template row into it and adds a default row to tblInfo. With a
                // template start of 10 and 3 records, rows 10, 11 and 12 are inserted after
                // template row 9.
                int rowStart = tblInfo.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < numberOfRow; i++)
                {
                    sViewTK.Rows.Add(rowStart, 1);
                    sViewTK.CopyRange(rowStart - 1, -1, rowStart, -1, 1, -1, false);
                    tblInfo.addNewDefaultRow(i + 1);
                }
                // Called once, after all insertions, with the insertion row and the total number
                // of rows added.
                shInfo.IncrementStaticCell(rowStart, numberOfRow);
                int x = rowStart - 1;
                for (int i = 0; i < rowValues.Count; i++)
                {
                    sViewTK.Cells[x + i, idxCol_C].Text = rowValues[i][pathCt2];
                    sViewTK.Cells[x + i, idxCol_D].Text = rowValues[i][pathCt2];
                    sViewTK.Cells[x + i, idxCol_E].Text = rowValues[i][pathCt3];
                    sViewTK.Cells[x + i, idxCol_F].Text = rowValues[i][pathCt4];
                    sViewTK.Cells[x + i, idxCol_G].Value = rowValues[i][pathCt20];
                    sViewTK.Cells[x + i, idxCol_H].Text = rowValues[i][pathCt18];
                    sViewTK.Cells[x + i, idxCol_I].Text = rowValues[i][pathCt19];
                    sViewTK.Cells[x + i, idxCol_V].Text = rowValues[i][pathCt18];
                    sViewTK.Cells[x + i, idxCol_W].Text = rowValues[i][pathCt19];
                    sViewTK.Cells[x + i, idxCol_X].Value = rowValues[i][pathCt20];
                    sViewTK.Cells[x+i, idxCol_AA].Value = 1;

                    // The height is reset to the preferred height for the text just written only
                    // when the two differ by more than 5. Smaller differences are left alone.
                    Row row = sViewTK.Rows[x + i];
                    float height = row.GetPreferredHeight();
                    if (row.Height < height - 5 || row.Height > height + 5)
                        row.Height = height;

                }
                // Column B, one left of C, is renumbered 1, 2, 3 and so on over RowsValues.Count
                // rows starting at the template row. That count includes the default rows added
                // above.
                int counter1 = 1;
                for (int i = x; i < x + tblInfo.RowsValues.Count; i++)
                {
                    sViewTK.Cells[i, idxCol_C - 1].Text = counter1.ToString();
                    counter1++;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw (ex);
            }
        }

        /// <summary>
        /// Reads one table section from a saved declaration XML. The RowInfo/Cell list gives each
        /// column's position through its Path attribute. Each RowData holds the row's values as one
        /// string joined by ###, so the value for a path is the split piece at that path's
        /// position. Example: with Path ct18 at position 5, the sixth piece of every RowData
        /// becomes dicValues["ct18"]. Records with an empty ct18 or ct19 are dropped.
        /// </summary>
        private List<Dictionary<string, string>> GetRowDataValueInXml(string filename, HTKKCMCTableInfo tableInfo, List<string> lstCellPath)
        {
            List<Dictionary<string, string>> lstDicKey = new List<Dictionary<string, string>>();
            try
            {
                XmlDocument doc = new XmlDocument();
                // With XmlResolver set to null, the loader does not fetch external resources the
                // document refers to, such as an external DTD.
                doc.XmlResolver = null;
                doc.Load(filename);
                // The section is matched on its TableName attribute. If no section matches,
                // sectionNode is null and the next line throws; the catch then returns an empty
                // list.
                XmlNode sectionNode = doc.SelectSingleNode("Sections/Section[@TableName='" + tableInfo.TableName + "']");
                XmlNodeList nodeList = sectionNode.SelectNodes("RowInfo/Cell");
                Dictionary<int, string> dicKeyIndex = new Dictionary<int, string>();
                for (int j = 0; j < nodeList.Count; j++)
                {
                    string currentPath = nodeList[j].Attributes["Path"].Value;
                    if (lstCellPath.Contains(currentPath))
                    {
                        dicKeyIndex.Add(j, currentPath);
                    }
                    // Every scanned path is removed from lstCellPath, wanted or not, and the loop
                    // stops once all wanted paths are found. As a result, the caller's list loses
                    // every entry that was found.
                    lstCellPath.Remove(currentPath);
                    if (lstCellPath.Count == 0)
                    {
                        break;
                    }
                }
                // If no wanted path appears in RowInfo, an empty list is returned, and rowValues
                // ends up empty.
                if (dicKeyIndex.Count == 0) return lstDicKey;
                XmlNodeList rowDatas = sectionNode.SelectNodes("RowData");
                for (int i = 0; i < rowDatas.Count; i++)
                {
                    Dictionary<string, string> dicValues = new Dictionary<string, string>();
                    string strSeparate = "###";
                    string[] strValues = ConvertHelpers.ConvertToString(rowDatas[i].InnerXml).Split(new string[] { strSeparate }, StringSplitOptions.None);
                    for (int idx = 0; idx < strValues.Length; idx++)
                    {
                        // Pieces at unwanted positions are ignored. A RowData with fewer pieces
                        // than a wanted position has no entry for that key.
                        if (dicKeyIndex.ContainsKey(idx)) dicValues.Add(dicKeyIndex[idx], strValues[idx]);
                    }
                    // Reading ct18 and ct19 directly throws KeyNotFoundException when a record
                    // lacks them. The catch then returns the records gathered so far.
                    if (!dicValues["ct18"].Equals("") && !dicValues["ct19"].Equals("")) lstDicKey.Add(dicValues);
                }
                return lstDicKey;
            }
            catch (Exception ex)
            {
                // Here failures are logged and not rethrown, so LayGiaTriTonKyTruoc goes on with
                // whatever rows were read, possibly none.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return lstDicKey;
            }
        }
        #endregion

        #region properties
        /// <summary>
        /// Holds the previous-period records, one dictionary per record, keyed by the pathCt
        /// values. LayGiaTriTonKyTruoc sets it and isValidDuLieuTK reads it. It stays null until a
        /// previous-period file has been loaded, and until then the validator skips its
        /// changed-range check.
        /// </summary>
        private List<Dictionary<string, string>> rowValues = null;
        /// <summary>
        /// Path names matched against the Path attribute of RowInfo/Cell in the previous-period
        /// XML. They are also the keys of the rowValues dictionaries.
        /// </summary>
        private string pathCt2 = "ct2";
        private string pathCt3 = "ct3";
        private string pathCt4 = "ct4";
        private string pathCt18 = "ct18";
        private string pathCt19 = "ct19";
        private string pathCt20 = "ct20";
        #endregion
    }
}
