/*
 * Keeps sheet 0 of a FarPoint Spread form consistent while it is filled in, and checks it before
 * it is accepted. AutoBindData_0 sets which fields are locked when earlier data is loaded.
 * ButtonClick_0 and CellChange_0 react to checkbox clicks and edits: they trim a dependent table
 * to one blank row through RemoveDataRows and then re-lock its columns. KeyPress passes key
 * presses in two fields to GeneralFunctions.CompareKeycode. isValidDuLieuTK runs Validate_0, which
 * re-marks cells pink or yellow, stores the worst level as the colour of tab 0, and reads that
 * colour back as its result. All handlers take positions from the HTKKCMCSheetInfo of sheet 0, and
 * RemoveDataRows shifts that object's table starts and static cells after each removal.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Each handler re-derives cell positions from the HTKKCMCToKhaiInfo passed in on every call,
    /// so the next event sees any row shifts that RemoveDataRows made in an earlier one.
    /// </summary>
    public class SmallBusinessSheetRules
    {
        private bool iflag;
        public bool IFlag()
        {
            return iflag;
        }

        /// <summary>
        /// Fixed positions written as column letter, underscore and row number. The properties
        /// below turn each one through GeneralFunctions.ArrayCellId into an int pair, which the
        /// code indexes as [1] for the zero-based row and [0] for the zero-based column of
        /// SheetView.Cells.
        /// </summary>
        private static string cellId_ctLanDau = "G_2";
        private static string cellId_ctThayThe = "K_2";
        private static string cellId_ctLanThayThe = "T_2";
        private static string cellId_ct7a = "D_47";
        private static string cellId_ct7b = "D_49";
        private static string cellId_ct7c = "D_51";
        private static string cellId_ct7d = "D_53";

        /// <summary>
        /// Recomputed on each access. Unlike StaticCells, these fixed positions are not updated by
        /// RemoveDataRows.
        /// </summary>
        private static int[] CellId_ctLanDau
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ctLanDau);
            }
        }

        private static int[] CellId_ctThayThe
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ctThayThe);
            }
        }

        private static int[] CellId_ctLanThayThe
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ctLanThayThe);
            }
        }

        private static int[] CellId_ct7a
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct7a);
            }
        }

        private static int[] CellId_ct7b
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct7b);
            }
        }

        private static int[] CellId_ct7c
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct7c);
            }
        }

        private static int[] CellId_ct7d
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct7d);
            }
        }

        /// <summary>
        /// Paths matched against HTKKCMCCellInfo.Path in the sheet's StaticCells. They locate the
        /// ct_a and ct_b checkboxes and the ct_1 cell that anchors the list of column-D checkboxes
        /// used in the combined check of Validate_0.
        /// </summary>
        string pathCtDoanhNghiepNho = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CT08/CT_I/ct_a";
        string pathCtDoanhSieuNghiepNho = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CT08/CT_I/ct_b";
        string pathCTII_a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CT08/CT_II/ct_1";

        /// <summary>
        /// Compared with the text of column AP in Tables[1] and Tables[2]. A row whose code equals
        /// the first or second value gets the first set of limits in Validate_0; any other text,
        /// including empty, gets the second set.
        /// </summary>
        string maLinhVuNN = "II.1";
        string maLinhVuCN = "I.a1";
        string maLinhVuTM = "I.a2";

        /// <summary>
        /// Zero-based column index for SheetView.Cells, one less than
        /// HTKKFile.ColumnLettersToIndex. CellChange_0 adds the one back when it compares with its
        /// iCol. The value is recomputed on each access.
        /// </summary>
        private int idxCol_C
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("C") - 1;
            }
        }

        private int idxCol_D
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("D") - 1;
            }
        }

        private int idxCol_G
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("G") - 1;
            }
        }

        private int idxCol_L
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("L") - 1;
            }
        }

        private int idxCol_P
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("P") - 1;
            }
        }

        private int idxCol_W
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("W") - 1;
            }
        }

        private int idxCol_AE
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AE") - 1;
            }
        }

        private int idxCol_AL
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AL") - 1;
            }
        }

        private int idxCol_AN
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AN") - 1;
            }
        }

        private int idxCol_AO
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AO") - 1;
            }
        }

        private int idxCol_AP
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AP") - 1;
            }
        }

        private int idxCol_AQ
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AQ") - 1;
            }
        }

        private int idxCol_AR
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AR") - 1;
            }
        }

        private int idxCol_N
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("N") - 1;
            }
        }

        private int idxCol_T
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("T") - 1;
            }
        }

        private int idxCol_AS
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AS") - 1;
            }
        }

        private int idxCol_AH
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AH") - 1;
            }
        }

        private int idxCol_AT
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AT") - 1;
            }
        }

        private int idxCol_AI
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AI") - 1;
            }
        }

        private int idxCol_AK
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AK") - 1;
            }
        }

        #region Hien thong tin ban dau vao to khai

        /// <summary>
        /// The try block is empty, so calling this has no effect.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Tu dong tinh toan lai cot khi lay du lieu cu

        /// <summary>
        /// Sets which fields are locked from values already in the sheet, using the same lock rules
        /// as ButtonClick_0 but without clearing or removing any rows. If any exception occurs, it
        /// is logged and the remaining steps are skipped; this includes a checkbox whose Value is
        /// not a bool, which makes the cast fail.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                #region Tao bien

                // Only sheet 0 and its first three tables are used. Tables[0] is governed by the
                // ct7d checkbox; Tables[1] and Tables[2] are governed by the ct_a and ct_b
                // checkboxes found in StaticCells.
                HTKKCMCSheetInfo hSheetInfo = ToKhaiInfo.SheetInfos[0];

                // "C" puts an X in the first-time cell, clears the replacement cell and locks the
                // replacement-count cell. Every other LoaiToKhai marks the replacement cell and
                // unlocks the count so it can be typed. CellChange_0 and Validate_0 treat the
                // count only when LoaiToKhai is "T".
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

                // ct7c is locked on every call, whatever the other checkboxes hold.
                sView.Cells[CellId_ct7c[1], CellId_ct7c[0]].Locked = true;

                // ct7d alone decides whether the Tables[0] columns below are editable. A column is
                // locked exactly when this box is clear.
                bool bIs47 = (bool)sView.Cells[CellId_ct7d[1], CellId_ct7d[0]].Value;

                HTKKCMCTableInfo table1 = hSheetInfo.Tables[0];
                // DataLocationTemplateRowStart is 1-based, so subtracting one gives the zero-based
                // sheet row of the table's first data row. Entry i of RowsValues sits at that row
                // plus i.
                int rowHeader1 = table1.Location.DataLocationTemplateRowStart -1;
                for (int i = 0; i < table1.RowsValues.Count; i++)
                {
                    // Ten columns are gated. W, AP, AQ, AR, AS and AT are left as they are here,
                    // although ButtonClick_0 blanks them when it resets the first row.
                    sView.Cells[rowHeader1 + i, idxCol_D].Locked = !bIs47;
                    sView.Cells[rowHeader1 + i, idxCol_G].Locked = !bIs47;
                    sView.Cells[rowHeader1 + i, idxCol_L].Locked = !bIs47;
                    sView.Cells[rowHeader1 + i, idxCol_P].Locked = !bIs47;
                    sView.Cells[rowHeader1 + i, idxCol_AE].Locked = !bIs47;
                    sView.Cells[rowHeader1 + i, idxCol_AL].Locked = !bIs47;
                    sView.Cells[rowHeader1 + i, idxCol_AI].Locked = !bIs47;
                    sView.Cells[rowHeader1 + i, idxCol_AK].Locked = !bIs47;
                    sView.Cells[rowHeader1 + i, idxCol_AN].Locked = !bIs47;
                    sView.Cells[rowHeader1 + i, idxCol_AO].Locked = !bIs47;
                }

                // Looked up by path in StaticCells on each call, so the position is whatever
                // StaticCells holds now, including any offsets passed to IncrementStaticCell.
                HTKKCMCCellInfo cellDoanhNghiepNho = hSheetInfo.StaticCells.Find(cell =>
                {
                    return cell.Path == this.pathCtDoanhNghiepNho;
                });
                HTKKCMCCellInfo cellDoanhSieuNghiepNho = hSheetInfo.StaticCells.Find(cell =>
                {
                    return cell.Path == this.pathCtDoanhSieuNghiepNho;
                });

                // CellTemplate.RowIndex and ColIndex are 1-based, hence the two minus-ones when
                // addressing SheetView.Cells.
                bool bIsDoanhNghiepNho = (bool)sView.Cells[cellDoanhNghiepNho.CellTemplate.RowIndex - 1, cellDoanhNghiepNho.CellTemplate.ColIndex - 1].Value;
                bool bIsDoanhSieuNghiepNho = (bool)sView.Cells[cellDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, cellDoanhSieuNghiepNho.CellTemplate.ColIndex - 1].Value;

                // Tables[1] and Tables[2] share the same four editable columns C, N, T and AH.
                // Each table is gated by its own checkbox: ct_a for Tables[1], ct_b for Tables[2].
                HTKKCMCTableInfo table2 = hSheetInfo.Tables[1];
                int rowHeader2 = table2.Location.DataLocationTemplateRowStart - 1;
                for (int i = 0; i < table2.RowsValues.Count; i++)
                {
                    sView.Cells[rowHeader2 + i, idxCol_C].Locked = !bIsDoanhNghiepNho;
                    sView.Cells[rowHeader2 + i, idxCol_N].Locked = !bIsDoanhNghiepNho;
                    sView.Cells[rowHeader2 + i, idxCol_T].Locked = !bIsDoanhNghiepNho;
                    sView.Cells[rowHeader2 + i, idxCol_AH].Locked = !bIsDoanhNghiepNho;
                }

                HTKKCMCTableInfo table3 = hSheetInfo.Tables[2];
                int rowHeader3 = table3.Location.DataLocationTemplateRowStart - 1;
                for (int i = 0; i < table3.RowsValues.Count; i++)
                {
                    sView.Cells[rowHeader3 + i, idxCol_C].Locked = !bIsDoanhSieuNghiepNho;
                    sView.Cells[rowHeader3 + i, idxCol_N].Locked = !bIsDoanhSieuNghiepNho;
                    sView.Cells[rowHeader3 + i, idxCol_T].Locked = !bIsDoanhSieuNghiepNho;
                    sView.Cells[rowHeader3 + i, idxCol_AH].Locked = !bIsDoanhSieuNghiepNho;
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Khi click vao nut tren man hinh

        /// <summary>
        /// Handles a click on sheet 0. idxRow and idxCol are zero-based here: they are compared
        /// directly with CellId_ct7d and with CellTemplate indices minus one. Each branch acts on
        /// the checkbox value as read at call time. Exceptions are logged and swallowed.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                #region Khi man hinh la fpKetQuaKT

                // Only the form sheet is handled; a click on any other sheet returns at once.
                if (winFpSpread.ActiveSheetIndex != 0)
                {
                    return;
                }

                #endregion

                #region Tao bien

                HTKKCMCSheetInfo hSheetInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sView = winFpSpread.Sheets[0];
                #endregion

                #region 4.1

                bool bIs47 = (bool)sView.Cells[CellId_ct7d[1], CellId_ct7d[0]].Value;
                // ct7d is read on every click, but it is acted on only when the clicked cell is
                // ct7d itself.
                if (idxRow == CellId_ct7d[1] && idxCol == CellId_ct7d[0])
                {
                    HTKKCMCTableInfo table1 = hSheetInfo.Tables[0];
                    int rowDauTien = table1.Location.DataLocationTemplateRowStart - 1;
                    int numRow = table1.RowsValues.Count;
                    if (!bIs47)
                    {
                        // Trims the table to its first row. RemoveAt(1) and removal of sheet row
                        // rowDauTien + 1 are repeated numRow - 1 times, because each removal moves
                        // the next row up into that slot. With 3 rows the loop runs for i = 1 and
                        // 2 and leaves one row. The list entry and the sheet row are removed in
                        // step, so RowsValues.Count keeps matching the rows shown.
                        for (int i = 1; i < numRow; i++)
                        {
                            hSheetInfo.Tables[0].RowsValues.RemoveAt(1);
                            RemoveDataRows(sView, rowDauTien + 1, 1, hSheetInfo);
                        }
                        // The kept first row is blanked rather than removed, so the table is left
                        // with one empty row.
                        sView.Cells[rowDauTien, idxCol_D].Text = "";
                        sView.Cells[rowDauTien, idxCol_G].Text = "";
                        sView.Cells[rowDauTien, idxCol_L].Value = "";
                        sView.Cells[rowDauTien, idxCol_P].Value = "";
                        sView.Cells[rowDauTien, idxCol_W].Value = "";
                        sView.Cells[rowDauTien, idxCol_AE].Value = "";
                        sView.Cells[rowDauTien, idxCol_AL].Value = "";
                        sView.Cells[rowDauTien, idxCol_AN].Value = "";
                        sView.Cells[rowDauTien, idxCol_AO].Value = "";
                        sView.Cells[rowDauTien, idxCol_AP].Value = "";
                        sView.Cells[rowDauTien, idxCol_AQ].Value = "";
                        sView.Cells[rowDauTien, idxCol_AR].Value = "";
                        sView.Cells[rowDauTien, idxCol_AS].Value = "";
                        sView.Cells[rowDauTien, idxCol_AT].Value = "";
                        sView.Cells[rowDauTien, idxCol_AI].Value = "";
                        sView.Cells[rowDauTien, idxCol_AK].Value = "";
                    }
                    // Runs after trimming. When the box is clear, only the single remaining row is
                    // relocked.
                    for (int i = 0; i < table1.RowsValues.Count; i++)
                    {
                        sView.Cells[rowDauTien + i, idxCol_D].Locked = !bIs47;
                        sView.Cells[rowDauTien + i, idxCol_G].Locked = !bIs47;
                        sView.Cells[rowDauTien + i, idxCol_L].Locked = !bIs47;
                        sView.Cells[rowDauTien + i, idxCol_P].Locked = !bIs47;
                        sView.Cells[rowDauTien + i, idxCol_AE].Locked = !bIs47;
                        sView.Cells[rowDauTien + i, idxCol_AL].Locked = !bIs47;
                        sView.Cells[rowDauTien + i, idxCol_AN].Locked = !bIs47;
                        sView.Cells[rowDauTien + i, idxCol_AO].Locked = !bIs47;
                        sView.Cells[rowDauTien + i, idxCol_AI].Locked = !bIs47;
                        sView.Cells[rowDauTien + i, idxCol_AK].Locked = !bIs47;
                    }
                }
                #endregion

                #region 5.1 , 5.2
                // 5.1
                HTKKCMCCellInfo cellDoanhNghiepNho = hSheetInfo.StaticCells.Find(cell =>
                {
                    return cell.Path == this.pathCtDoanhNghiepNho;
                });
                HTKKCMCCellInfo cellDoanhSieuNghiepNho = hSheetInfo.StaticCells.Find(cell =>
                {
                    return cell.Path == this.pathCtDoanhSieuNghiepNho;
                });

                // Both checkboxes are read before either branch below changes one, so each branch
                // sees the values from before this handler ran.
                bool bIsDoanhNghiepNho = (bool)winFpSpread.Sheets[0].Cells[cellDoanhNghiepNho.CellTemplate.RowIndex - 1, cellDoanhNghiepNho.CellTemplate.ColIndex - 1].Value;
                bool bIsDoanhSieuNghiepNho = (bool)winFpSpread.Sheets[0].Cells[cellDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, cellDoanhSieuNghiepNho.CellTemplate.ColIndex - 1].Value;

                // Click on ct_a. When ct_a is set, ct_b is cleared, so a click that sets one of
                // the pair leaves the other clear.
                if ((idxRow == cellDoanhNghiepNho.CellTemplate.RowIndex - 1 && idxCol == cellDoanhNghiepNho.CellTemplate.ColIndex - 1))
                {
                    if (bIsDoanhNghiepNho)
                    {
                        winFpSpread.Sheets[0].Cells[cellDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, cellDoanhSieuNghiepNho.CellTemplate.ColIndex - 1].Value = false;
                    }

                    HTKKCMCTableInfo table2 = hSheetInfo.Tables[1];
                    int rowDauTien = table2.Location.DataLocationTemplateRowStart - 1;
                    int numRow = table2.RowsValues.Count;
                    if (!bIsDoanhNghiepNho)
                    {
                        for (int i = 1; i < numRow; i++)
                        {
                            hSheetInfo.Tables[1].RowsValues.RemoveAt(1);
                            RemoveDataRows(sView, rowDauTien + 1, 1, hSheetInfo);
                        }
                        sView.Cells[rowDauTien, idxCol_C].Text = "";
                        sView.Cells[rowDauTien, idxCol_N].Value = "0";
                        sView.Cells[rowDauTien, idxCol_T].Value = "0";
                        sView.Cells[rowDauTien, idxCol_AH].Value = "0";
                        sView.Cells[rowDauTien, idxCol_AP].Value = "";
                    }

                    for (int i = 0; i < table2.RowsValues.Count; i++)
                    {
                        sView.Cells[rowDauTien + i, idxCol_C].Locked = !bIsDoanhNghiepNho;
                        sView.Cells[rowDauTien + i, idxCol_N].Locked = !bIsDoanhNghiepNho;
                        sView.Cells[rowDauTien + i, idxCol_T].Locked = !bIsDoanhNghiepNho;
                        sView.Cells[rowDauTien + i, idxCol_AH].Locked = !bIsDoanhNghiepNho;
                    }

                }

                // Mirror of the branch above for ct_b and Tables[2]. Setting ct_b clears ct_a;
                // clearing ct_b trims Tables[2] to one reset row.
                if ((idxRow == cellDoanhSieuNghiepNho.CellTemplate.RowIndex - 1 && idxCol == cellDoanhSieuNghiepNho.CellTemplate.ColIndex - 1))
                {
                    if (bIsDoanhSieuNghiepNho)
                    {
                        winFpSpread.Sheets[0].Cells[cellDoanhNghiepNho.CellTemplate.RowIndex - 1, cellDoanhNghiepNho.CellTemplate.ColIndex - 1].Value = false;
                    }
                    HTKKCMCTableInfo table3 = hSheetInfo.Tables[2];
                    int rowDauTien = table3.Location.DataLocationTemplateRowStart - 1;
                    int numRow = table3.RowsValues.Count;
                    if (!bIsDoanhSieuNghiepNho)
                    {
                        for (int i = 1; i < numRow; i++)
                        {
                            hSheetInfo.Tables[2].RowsValues.RemoveAt(1);
                            RemoveDataRows(sView, rowDauTien + 1, 1, hSheetInfo);
                        }
                        sView.Cells[rowDauTien, idxCol_C].Text = "";
                        sView.Cells[rowDauTien, idxCol_N].Value = "0";
                        sView.Cells[rowDauTien, idxCol_T].Value = "0";
                        sView.Cells[rowDauTien, idxCol_AH].Value = "0";
                        sView.Cells[rowDauTien, idxCol_AP].Value = "";
                    }

                    for (int i = 0; i < table3.RowsValues.Count; i++)
                    {
                        sView.Cells[rowDauTien + i, idxCol_C].Locked = !bIsDoanhSieuNghiepNho;
                        sView.Cells[rowDauTien + i, idxCol_N].Locked = !bIsDoanhSieuNghiepNho;
                        sView.Cells[rowDauTien + i, idxCol_T].Locked = !bIsDoanhSieuNghiepNho;
                        sView.Cells[rowDauTien + i, idxCol_AH].Locked = !bIsDoanhSieuNghiepNho;
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Khi gia tri o thay doi

        /// <summary>
        /// Handles a changed cell on sheet 0. Unlike ButtonClick_0 and KeyPress, iRow and iCol are
        /// 1-based here. They are compared with CellTemplate indices as they stand, and with CellId
        /// and idxCol values plus one. The cell actually read or written is row iRow - 1.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                #region Khi man hinh la fpKetQuaKT
                if (winFpSpread.ActiveSheetIndex != 0)
                {
                    return;
                }
                #endregion

                #region Tao bien
                HTKKCMCSheetInfo hSheetInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sView = winFpSpread.Sheets[0];

                HTKKCMCCellInfo cellDoanhNghiepNho = hSheetInfo.StaticCells.Find(cell =>
                {
                    return cell.Path == this.pathCtDoanhNghiepNho;
                });
                HTKKCMCCellInfo cellDoanhSieuNghiepNho = hSheetInfo.StaticCells.Find(cell =>
                {
                    return cell.Path == this.pathCtDoanhSieuNghiepNho;
                });

                bool bIsDoanhNghiepNho = (bool)winFpSpread.Sheets[0].Cells[cellDoanhNghiepNho.CellTemplate.RowIndex - 1, cellDoanhNghiepNho.CellTemplate.ColIndex - 1].Value;
                bool bIsDoanhSieuNghiepNho = (bool)winFpSpread.Sheets[0].Cells[cellDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, cellDoanhSieuNghiepNho.CellTemplate.ColIndex - 1].Value;
                #endregion

                #region 5.1 , 5.2

                // A change to either checkbox re-syncs both Tables[1] and Tables[2]. Whichever box
                // changed, each table ends up trimmed and locked to match its own checkbox.
                if ((iRow == cellDoanhNghiepNho.CellTemplate.RowIndex && iCol == cellDoanhNghiepNho.CellTemplate.ColIndex) || 
                    (iRow == cellDoanhSieuNghiepNho.CellTemplate.RowIndex && iCol == cellDoanhSieuNghiepNho.CellTemplate.ColIndex))
                {
                    HTKKCMCTableInfo table2 = hSheetInfo.Tables[1];
                    int rowDauTien = table2.Location.DataLocationTemplateRowStart - 1;
                    int numRow = table2.RowsValues.Count;
                    if (!bIsDoanhNghiepNho)
                    {
                        for (int i = 1; i < numRow; i++)
                        {
                            hSheetInfo.Tables[1].RowsValues.RemoveAt(1);
                            RemoveDataRows(sView, rowDauTien + 1, 1, hSheetInfo);
                        }
                        sView.Cells[rowDauTien, idxCol_C].Text = "";
                        sView.Cells[rowDauTien, idxCol_N].Value = "0";
                        sView.Cells[rowDauTien, idxCol_T].Value = "0";
                        sView.Cells[rowDauTien, idxCol_AH].Value = "0";
                        sView.Cells[rowDauTien, idxCol_AP].Value = "";
                    }
                    for (int i = 0; i < table2.RowsValues.Count; i++)
                    {
                        sView.Cells[rowDauTien + i, idxCol_C].Locked = !bIsDoanhNghiepNho;
                        sView.Cells[rowDauTien + i, idxCol_N].Locked = !bIsDoanhNghiepNho;
                        sView.Cells[rowDauTien + i, idxCol_T].Locked = !bIsDoanhNghiepNho;
                        sView.Cells[rowDauTien + i, idxCol_AH].Locked = !bIsDoanhNghiepNho;
                    }

                    // Same steps for Tables[2]. rowDauTien2 is read only after Tables[1] has been
                    // trimmed. If Tables[2] starts below Tables[1], RemoveDataRows has already
                    // moved that start up, and reading it now picks up the shift.
                    HTKKCMCTableInfo table3 = hSheetInfo.Tables[2];
                    int rowDauTien2 = table3.Location.DataLocationTemplateRowStart - 1;
                    int numRow2 = table3.RowsValues.Count;
                    if (!bIsDoanhSieuNghiepNho)
                    {
                        for (int i = 1; i < numRow2; i++)
                        {
                            hSheetInfo.Tables[2].RowsValues.RemoveAt(1);
                            RemoveDataRows(sView, rowDauTien2 + 1, 1, hSheetInfo);
                        }
                        sView.Cells[rowDauTien2, idxCol_C].Text = "";
                        sView.Cells[rowDauTien2, idxCol_N].Value = "0";
                        sView.Cells[rowDauTien2, idxCol_T].Value = "0";
                        sView.Cells[rowDauTien2, idxCol_AH].Value = "0";
                        sView.Cells[rowDauTien2, idxCol_AP].Value = "";
                    }
                    for (int i = 0; i < table3.RowsValues.Count; i++)
                    {
                        sView.Cells[rowDauTien2 + i, idxCol_C].Locked = !bIsDoanhSieuNghiepNho;
                        sView.Cells[rowDauTien2 + i, idxCol_N].Locked = !bIsDoanhSieuNghiepNho;
                        sView.Cells[rowDauTien2 + i, idxCol_T].Locked = !bIsDoanhSieuNghiepNho;
                        sView.Cells[rowDauTien2 + i, idxCol_AH].Locked = !bIsDoanhSieuNghiepNho;
                    }
                }

                #endregion

                #region Cot ngay lap hoa don 7c

                // Non-numeric text typed into column AL of Tables[0] is wiped at once. This
                // matches the numeric check Validate_0 later applies to the same column.
                HTKKCMCTableInfo table7c = hSheetInfo.Tables[0];
                int rowStart = table7c.Location.DataLocationTemplateRowStart - 1;
                // Both bounds are built from the 1-based template start minus one, then compared
                // with the 1-based iRow.
                int rowEnd = table7c.Location.DataLocationTemplateRowStart - 1 + table7c.RowsValues.Count;

                if (iRow >= rowStart && iRow <= rowEnd)
                {
                    if (iCol == idxCol_AL + 1)
                    {
                        // iRow is 1-based, so the edited cell is row iRow - 1 in SheetView.Cells.
                        string value = sView.Cells[(int)iRow - 1, idxCol_AL].Text;
                        if (!HTKKFormater.IsNumber(value))
                        {
                            sView.Cells[(int)iRow - 1, idxCol_AL].Text = "";
                        }

                    }
                }

                #endregion

                #region Cot lan thay the

                // The replacement-count cell, compared in 1-based form. Under "T", any value that
                // ConvertToInt turns into 0 is blanked; with the default of 0, that includes text
                // it cannot parse. Validate_0 then flags the blank as missing. Any other value is
                // written back as the parsed integer's string.
                if (iRow == CellId_ctLanThayThe[1] + 1 && iCol == CellId_ctLanThayThe[0] + 1)
                {
                    if (PeriodInfo.LoaiToKhai.Equals("T"))
                    {
                        string value = sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Text;
                        if (ConvertHelpers.ConvertToInt(value, 0) == 0)
                        {
                            sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Text = "";
                        }
                        else
                        {
                            sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Text = ConvertHelpers.ConvertToString(ConvertHelpers.ConvertToInt(value, 0));
                        }
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }

        }
        #endregion

        #region Validate du lieu
        /// <summary>
        /// Entry point for checking the form. Validate_0 recolours tab 0, and the result is false
        /// exactly when that tab ends up pink. The levelWarning entries are applied only
        /// afterwards, so they recolour tabs but cannot change the returned value.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            bool bIsVadidate = true;

            // Validate_0 catches its own exceptions and turns tab 0 pink on one, so a failure
            // during checking also yields false.
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

            if (winFpSpread.TabStrip[0].BackColor == Color.Pink)
            {
                bIsVadidate = false;
            }

            // Key is a tab index in TabStrip; Value is the level, compared below with 1 and 2.
            foreach (var item in levelWarning)
            {
                int sheetIndex = item.Key;
                int valueId = item.Value;
                // 2 always gives pink. 1 gives yellow only on a white tab; a tab already pink or
                // yellow keeps its colour. Any other level resets the tab to white.
                if (valueId == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (valueId == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else if (valueId != 1 && valueId != 2)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
            }

            return bIsVadidate;
        }

        /// <summary>
        /// Clears earlier marks and re-marks cells of sheet 0, pink for errors and yellow for
        /// warnings, then sets tab 0 to the worst level found. Each check removes a cell's old mark
        /// before deciding, so a rerun reflects only the current values. No check stops the ones
        /// after it.
        /// </summary>
        private void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                #region Tao bien Sheet

                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo hSheetInfoRight = ToKhaiInfo.SheetInfos[0];
                // Worst level so far: 0 none, 1 warning, 2 error. Errors set it to 2 outright,
                // while warnings set 1 only when it is not already 2, so the level never falls
                // back.
                int typeKQ = 0; // 1 la canh bao , 2 la loi

                // Message texts are read from cells E_15 to E_35 of the sheet itself through
                // HTKKFile.GetMessage.
                string mes_Error_Required = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15"));
                string mean_Error_Required = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16"));
                string mes_outDate1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17"));
                string mean_formatWarring1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18"));
                string mean_formatWarring2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19"));
                string mean_formatWarring3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20"));
                string mean_formatWarring4 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21"));
                string mean_formatWarring5 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22"));
                string mean_formatWarring6 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string mean_formatWarring7 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24"));
                string mean_formatWarring8 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25"));
                string mean_formatWarring9 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26"));
                string mean_formatWarring10 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_27"));
                string mean_formatWarring11 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28"));
                string mean_calWarring1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34"));
                string mean_calError1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29"));
                string mean_calError2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30"));
                string mean_calError3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_31"));
                string mean_calWarring2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32"));
                string mean_calWarring3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_33"));
                string mean_calWarring4 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35"));

                #endregion

                #region Validate lan thay the

                // Under "T" the replacement count must not be empty. CellChange_0 blanks zero and
                // unparsable entries, so those fail here too.
                if (PeriodInfo.LoaiToKhai.Equals("T"))
                {
                    string giaTriLanThayThe = sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Text;
                    HTKKFile.RemoveValidate(sView, CellId_ctLanThayThe[1], CellId_ctLanThayThe[0], false);
                    if (giaTriLanThayThe.Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ctLanThayThe[1], CellId_ctLanThayThe[0], mean_calError1, 0);
                        typeKQ = 2;
                    }
                }

                #endregion

                #region Validate check box

                // Here bIs53 holds ct7d, the box that gates the Tables[0] rows checked below.
                // bIs47 holds ct7a here, whereas in the other methods bIs47 holds ct7d.
                bool bIs47 = (bool)sView.Cells[CellId_ct7a[1], CellId_ct7a[0]].Value;
                bool bIs78 = (bool)sView.Cells[CellId_ct7b[1], CellId_ct7b[0]].Value;
                bool bIs49 = (bool)sView.Cells[CellId_ct7c[1], CellId_ct7c[0]].Value;
                bool bIs53 = (bool)sView.Cells[CellId_ct7d[1], CellId_ct7d[0]].Value;

                HTKKFile.RemoveValidate(sView, CellId_ct7a[1], CellId_ct7a[0], false);
                HTKKFile.RemoveValidate(sView, CellId_ct7b[1], CellId_ct7b[0], false);
                HTKKFile.RemoveValidate(sView, CellId_ct7c[1], CellId_ct7c[0], false);
                HTKKFile.RemoveValidate(sView, CellId_ct7d[1], CellId_ct7d[0], false);

                // At least one of the four boxes must be set; otherwise all four turn pink as
                // required. When exactly one of ct7a and ct7b is set, both get a yellow note.
                // typeKQ is not raised for that note, so on its own it leaves the tab white.
                if (bIs47 || bIs78 || bIs49 || bIs53)
                {
                    if ((bIs47 || bIs78) && !(bIs47 && bIs78))
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView, CellId_ct7a[1], CellId_ct7a[0], mes_outDate1);
                        HTKKFile.SetNodeBackGroundYellow(sView, CellId_ct7b[1], CellId_ct7b[0], mes_outDate1);
                    }
                }
                else
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct7a[1], CellId_ct7a[0], mes_Error_Required, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct7b[1], CellId_ct7b[0], mes_Error_Required, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct7c[1], CellId_ct7c[0], mes_Error_Required, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct7d[1], CellId_ct7d[0], mes_Error_Required, 0);
                    typeKQ = 2;
                }

                #endregion

                #region Validate cac cot ngay lap

                // With ct7d set, each row of Tables[0] needs D, G, L, P, AE, AL, AN and AO. An
                // empty AI or AK only raises a warning.
                if (bIs53)
                {
                    HTKKCMCTableInfo tableFirst = hSheetInfoRight.Tables[0];
                    int rowHeaderSheetProperty = tableFirst.Location.DataLocationTemplateRowStart - 1;
                    for (int i = 0; i < tableFirst.RowsValues.Count; i++)
                    {
                        string ngaydn = sView.Cells[rowHeaderSheetProperty + i, idxCol_D].Text;
                        string ngaybd = sView.Cells[rowHeaderSheetProperty + i, idxCol_G].Text;
                        string ngaydk = sView.Cells[rowHeaderSheetProperty + i, idxCol_L].Text;
                        string ngaydx = sView.Cells[rowHeaderSheetProperty + i, idxCol_P].Text;
                        string noidn = sView.Cells[rowHeaderSheetProperty + i, idxCol_AE].Text;
                        string nghenn = sView.Cells[rowHeaderSheetProperty + i, idxCol_AL].Text;
                        string tenvp = sView.Cells[rowHeaderSheetProperty + i, idxCol_AN].Text;
                        string masoty = sView.Cells[rowHeaderSheetProperty + i, idxCol_AO].Text;
                        string namvp = sView.Cells[rowHeaderSheetProperty + i, idxCol_AI].Text;
                        string ndungvp = sView.Cells[rowHeaderSheetProperty + i, idxCol_AK].Text;

                        HTKKFile.RemoveValidate(sView, rowHeaderSheetProperty + i, idxCol_D, false);
                        HTKKFile.RemoveValidate(sView, rowHeaderSheetProperty + i, idxCol_G, false);
                        HTKKFile.RemoveValidate(sView, rowHeaderSheetProperty + i, idxCol_L, false);
                        HTKKFile.RemoveValidate(sView, rowHeaderSheetProperty + i, idxCol_P, false);
                        HTKKFile.RemoveValidate(sView, rowHeaderSheetProperty + i, idxCol_AE, false);
                        HTKKFile.RemoveValidate(sView, rowHeaderSheetProperty + i, idxCol_AL, false);
                        HTKKFile.RemoveValidate(sView, rowHeaderSheetProperty + i, idxCol_AN, false);
                        HTKKFile.RemoveValidate(sView, rowHeaderSheetProperty + i, idxCol_AO, false);
                        HTKKFile.RemoveValidate(sView, rowHeaderSheetProperty + i, idxCol_AI, false);
                        HTKKFile.RemoveValidate(sView, rowHeaderSheetProperty + i, idxCol_AK, false);

                        if (ngaydk.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_L, mean_calError1, 0);
                            typeKQ = 2;
                        }
                        if (ngaydx.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_P, mean_calError1, 0);
                            typeKQ = 2;
                        }
                        if (ngaydn.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_D, mean_calError1, 0);
                            typeKQ = 2;
                        }
                        if (ngaybd.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_G, mean_calError1, 0);
                            typeKQ = 2;
                        }
                        if (noidn.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_AE, mean_calError1, 0);
                            typeKQ = 2;
                        }
                        // AL must be non-empty, numeric by HTKKFormater.IsNumber, and not zero.
                        // Each of these failures shows its own message.
                        if (nghenn.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_AL, mean_calError1, 0);
                            typeKQ = 2;
                        }
                        else
                        {
                            if (!HTKKFormater.IsNumber(nghenn))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_AL, mean_calError2, 0);
                                typeKQ = 2;
                            }
                            else if (ConvertHelpers.ConvertToDouble(nghenn) == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_AL, mean_calError3, 0);
                                typeKQ = 2;
                            }
                        }
                        if (tenvp.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_AN, mean_calError1, 0);
                            typeKQ = 2;
                        }
                        if (namvp.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sView, rowHeaderSheetProperty + i, idxCol_AI, mean_calWarring4);
                            if (typeKQ != 2) typeKQ = 1;
                        }
                        if (ndungvp.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sView, rowHeaderSheetProperty + i, idxCol_AK, mean_calWarring4);
                            if (typeKQ != 2) typeKQ = 1;
                        }

                        // AO must parse as dd/MM/yyyy, be no earlier than the date in the check
                        // and no later than today. Today is built from the date parts alone, so a
                        // value equal to today passes. A date after today is flagged with one
                        // message; text that fails to parse, or a date before the earliest
                        // allowed, is flagged with the other.
                        if (masoty.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_AO, mean_calError1, 0);
                            typeKQ = 2;
                        }
                        else
                        {
                            DateTime dtmst;
                            if (HTKKFormater.IsDateTime(masoty, "dd/MM/yyyy", out dtmst) && dtmst >= DateTime.ParseExact("01/01/1900", "dd/MM/yyyy", CultureInfo.InvariantCulture))
                            {
                                DateTime now = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

                                if (dtmst > now)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_AO, mean_calWarring3, 0);
                                    typeKQ = 2;
                                }
                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_AO, mean_calWarring2, 0);
                                typeKQ = 2;
                            }
                        }
                    }
                }
                else
                {
                    // With ct7d clear, only the first row's marks are removed. ButtonClick_0 trims
                    // Tables[0] to that single row when the box is cleared.
                    HTKKCMCTableInfo tableFirst = hSheetInfoRight.Tables[0];
                    int rowHeaderSheetProperty = tableFirst.Location.DataLocationTemplateRowStart - 1;

                    HTKKFile.RemoveValidate(sView, rowHeaderSheetProperty, idxCol_D, false);
                    HTKKFile.RemoveValidate(sView, rowHeaderSheetProperty, idxCol_G, false);
                    HTKKFile.RemoveValidate(sView, rowHeaderSheetProperty, idxCol_L, false);
                    HTKKFile.RemoveValidate(sView, rowHeaderSheetProperty, idxCol_P, false);
                    HTKKFile.RemoveValidate(sView, rowHeaderSheetProperty, idxCol_AE, false);
                    HTKKFile.RemoveValidate(sView, rowHeaderSheetProperty, idxCol_AL, false);
                    HTKKFile.RemoveValidate(sView, rowHeaderSheetProperty, idxCol_AN, false);
                    HTKKFile.RemoveValidate(sView, rowHeaderSheetProperty, idxCol_AO, false);
                    HTKKFile.RemoveValidate(sView, rowHeaderSheetProperty, idxCol_AI, false);
                    HTKKFile.RemoveValidate(sView, rowHeaderSheetProperty, idxCol_AK, false);
                }

                #endregion

                #region Validate check box

                HTKKCMCCellInfo cellDoanhNghiepNho = hSheetInfoRight.StaticCells.Find(cell =>
                {
                    return cell.Path == this.pathCtDoanhNghiepNho;
                });
                HTKKCMCCellInfo cellDoanhSieuNghiepNho = hSheetInfoRight.StaticCells.Find(cell =>
                {
                    return cell.Path == this.pathCtDoanhSieuNghiepNho;
                });

                bool bIsDoanhNghiepNho = (bool)sView.Cells[cellDoanhNghiepNho.CellTemplate.RowIndex - 1, cellDoanhNghiepNho.CellTemplate.ColIndex - 1].Value;
                bool bIsDoanhSieuNghiepNho = (bool)sView.Cells[cellDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, cellDoanhSieuNghiepNho.CellTemplate.ColIndex - 1].Value;

                HTKKFile.RemoveValidate(sView, cellDoanhNghiepNho.CellTemplate.RowIndex - 1, cellDoanhNghiepNho.CellTemplate.ColIndex - 1, false);
                HTKKFile.RemoveValidate(sView, cellDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, cellDoanhSieuNghiepNho.CellTemplate.ColIndex - 1, false);
                // Having both set at once is an error on both cells. Having neither set is handled
                // later by the combined check.
                if (bIsDoanhNghiepNho && bIsDoanhSieuNghiepNho)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellDoanhNghiepNho.CellTemplate.RowIndex - 1, cellDoanhNghiepNho.CellTemplate.ColIndex - 1, mean_Error_Required, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, cellDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, cellDoanhSieuNghiepNho.CellTemplate.ColIndex - 1, mean_Error_Required, 0);
                    typeKQ = 2;
                }

                #endregion

                #region Validate cac cot trong tung bang

                // Starts at 1 because Tables[0] was checked above. The branch taken depends on
                // TableName, so a table whose name matches neither branch has its marks cleared
                // but is not checked.
                for (int t = 1; t < hSheetInfoRight.Tables.Count; t++)
                {
                    HTKKCMCTableInfo tableFirst = hSheetInfoRight.Tables[t];
                    int rowHeaderSheetProperty = tableFirst.Location.DataLocationTemplateRowStart - 1;
                    for (int i = 0; i < tableFirst.RowsValues.Count; i++)
                    {
                        string mghh = sView.Cells[rowHeaderSheetProperty + i, idxCol_C].Text;
                        string masoty = sView.Cells[rowHeaderSheetProperty + i, idxCol_AP].Text;
                        double tdt = Convert.ToDouble(sView.Cells[rowHeaderSheetProperty + i, idxCol_N].Value);
                        double tsd = Convert.ToDouble(sView.Cells[rowHeaderSheetProperty + i, idxCol_T].Value);
                        double tst = Convert.ToDouble(sView.Cells[rowHeaderSheetProperty + i, idxCol_AH].Value);
                        // Set when at least one of T and AH is within its limit; the limit errors
                        // fire only when both exceed. Example: with the first code, T =
                        // 60000000000 and AH = 10000000000 set it through AH, so neither cell is
                        // flagged.
                        bool bIs = false;

                        HTKKFile.RemoveValidate(sView, rowHeaderSheetProperty + i, idxCol_C, false);
                        HTKKFile.RemoveValidate(sView, rowHeaderSheetProperty + i, idxCol_N, false);
                        HTKKFile.RemoveValidate(sView, rowHeaderSheetProperty + i, idxCol_T, false);
                        HTKKFile.RemoveValidate(sView, rowHeaderSheetProperty + i, idxCol_AH, false);

                        // Required-field checks apply only when ct_a is set. The limit checks on
                        // N, T and AH below apply to every row either way, and a reset row of
                        // zeros passes them.
                        if (tableFirst.TableName.Equals("Doanh_nghiep_nho"))
                        {
                            #region Validate 5.1

                            if (bIsDoanhNghiepNho)
                            {
                                if (mghh.Equals(""))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_C, mean_calError1, 0);
                                    typeKQ = 2;
                                }
                                if (tdt == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_N, mean_calError1, 0);
                                    typeKQ = 2;
                                }
                                if (tsd == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_T, mean_calError1, 0);
                                    typeKQ = 2;
                                }
                                if (tst == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_AH, mean_calError1, 0);
                                    typeKQ = 2;
                                }
                            }

                            #endregion

                            // For codes maLinhVuNN and maLinhVuCN, N above 100 is an error. Any
                            // other code, including an empty AP, uses the tighter N limit and the
                            // higher T and AH limits in the else branch.
                            if (masoty.Equals(maLinhVuNN) || masoty.Equals(maLinhVuCN))
                            {
                                if (tdt > 100)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_N, mean_formatWarring1, 0);
                                    typeKQ = 2;
                                }
                                if (tsd <= 50000000000)
                                    bIs = true;
                                if (tst <= 20000000000)
                                    bIs = true;
                                if (!bIs)
                                {
                                    if (tsd > 50000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_T, mean_formatWarring3, 0);
                                        typeKQ = 2;
                                    }
                                    if (tst > 20000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_AH, mean_formatWarring5, 0);
                                        typeKQ = 2;
                                    }
                                }
                            }
                            else
                            {
                                if (tdt > 50)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_N, mean_formatWarring2, 0);
                                    typeKQ = 2;
                                }
                                if (tsd <= 100000000000)
                                    bIs = true;
                                if (tst <= 50000000000)
                                    bIs = true;
                                if (!bIs)
                                {
                                    if (tsd > 100000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_T, mean_formatWarring4, 0);
                                        typeKQ = 2;
                                    }
                                    if (tst > 50000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_AH, mean_formatWarring6, 0);
                                        typeKQ = 2;
                                    }
                                }
                            }
                        }
                        else if (tableFirst.TableName.Equals("Doanh_nghiep_sieu_nho"))
                        {
                            #region Validate 5.2
                            // Same required checks, gated by ct_b. Unlike the table above, the N
                            // limit of 10 applies to every code. Only T's limit depends on the
                            // code (3000000000 versus 10000000000); AH's limit is 3000000000
                            // either way.
                            if (bIsDoanhSieuNghiepNho)
                            {
                                if (mghh.Equals(""))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_C, mean_calError1, 0);
                                    typeKQ = 2;
                                }
                                if (tdt == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_N, mean_calError1, 0);
                                    typeKQ = 2;
                                }
                                if (tsd == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_T, mean_calError1, 0);
                                    typeKQ = 2;
                                }
                                if (tst == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_AH, mean_calError1, 0);
                                    typeKQ = 2;
                                }
                            }
                            if (tdt > 10)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_N, mean_formatWarring7, 0);
                                typeKQ = 2;
                            }
                            if (masoty.Equals(maLinhVuNN) || masoty.Equals(maLinhVuCN))
                            {
                                if (tsd <= 3000000000)
                                    bIs = true;
                                if (tst <= 3000000000)
                                    bIs = true;
                                if (!bIs)
                                {
                                    if (tsd > 3000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_T, mean_formatWarring8, 0);
                                        typeKQ = 2;
                                    }
                                    if (tst > 3000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_AH, mean_formatWarring10, 0);
                                        typeKQ = 2;
                                    }
                                }
                            }
                            else
                            {
                                if (tsd <= 10000000000)
                                    bIs = true;
                                if (tst <= 3000000000)
                                    bIs = true;
                                if (!bIs)
                                {
                                    if (tsd > 10000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_T, mean_formatWarring9, 0);
                                        typeKQ = 2;
                                    }
                                    if (tst > 3000000000)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowHeaderSheetProperty + i, idxCol_AH, mean_formatWarring10, 0);
                                        typeKQ = 2;
                                    }
                                }
                            }
                            #endregion
                        }
                    }
                }

                #endregion

                #region Validate check box gop

                #region 7.1 > 4.1 , 7.2 > 4.2

                bool bIsCoChiTieuII = false;
                bool bIsCoChiTieuI = false;

                if (bIsDoanhNghiepNho || bIsDoanhSieuNghiepNho)
                {
                    bIsCoChiTieuI = true;
                }

                HTKKCMCCellInfo clb_group_1_list_ct1 = hSheetInfoRight.StaticCells.Find(cell =>
                {
                    return cell.Path == this.pathCTII_a;
                });
                // List rows are given relative to the ct_1 cell, whose own number in listId is 82.
                // start1 = RowIndex - 82, and entry n maps to zero-based row n - 1 + start1. For n
                // = 82 that is RowIndex - 1, the ct_1 cell itself; for 84 it is two rows below.
                // Because ct_1 comes from StaticCells, the list follows any offset applied to that
                // cell.
                int start1 = clb_group_1_list_ct1.CellTemplate.RowIndex - 82;
                string listId = "82~84~86~88~90~92~94~96~98~100~102~104~106~108~110~112~114~116~118~120~122~124~126~128~130~132~134~136~140~142~144~146~148~150~152~154~156~158~160~162~164~166~168";
                string[] listNumberId = listId.Split('~');
                for (int i = 0; i < listNumberId.Length; i++)
                {
                    // Stops at the first set checkbox. Each listed cell read must hold a bool
                    // Value, or the cast throws.
                    bool tmp = (bool)sView.Cells[ConvertHelpers.ConvertToInt(listNumberId[i], 0) - 1 + start1, idxCol_D].Value;
                    if (tmp)
                    {
                        bIsCoChiTieuII = true;
                        break;
                    }
                }

                if (bIsCoChiTieuII && bIsCoChiTieuI)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellDoanhNghiepNho.CellTemplate.RowIndex - 1, cellDoanhNghiepNho.CellTemplate.ColIndex - 1, mean_calWarring1, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, cellDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, cellDoanhSieuNghiepNho.CellTemplate.ColIndex - 1, mean_calWarring1, 0);
                    for (int i = 0; i < listNumberId.Length; i++)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ConvertHelpers.ConvertToInt(listNumberId[i], 0) - 1 + start1, idxCol_D, mean_calWarring1, 0);
                    }
                    typeKQ = 2;
                }
                else if(bIsCoChiTieuII || bIsCoChiTieuI)
                {
                    // The ct_a and ct_b cells are not touched in this case. Their marks were
                    // already removed and reapplied by the checkbox check above.
                    for (int i = 0; i < listNumberId.Length; i++)
                    {
                        HTKKFile.RemoveValidate(sView, ConvertHelpers.ConvertToInt(listNumberId[i], 0) - 1 + start1, idxCol_D, false);
                    }
                }
                else
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellDoanhNghiepNho.CellTemplate.RowIndex - 1, cellDoanhNghiepNho.CellTemplate.ColIndex - 1, mean_formatWarring11, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, cellDoanhSieuNghiepNho.CellTemplate.RowIndex - 1, cellDoanhSieuNghiepNho.CellTemplate.ColIndex - 1, mean_formatWarring11, 0);
                    for (int i = 0; i < listNumberId.Length; i++)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ConvertHelpers.ConvertToInt(listNumberId[i], 0) - 1 + start1, idxCol_D, mean_formatWarring11, 0);
                    }
                    typeKQ = 2;
                }

                #endregion

                #endregion

                #region Load mau back  ground

                // The result is stored as tab 0's colour, which isValidDuLieuTK reads back.
                if (typeKQ == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (typeKQ == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;

                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Any failure counts as an error, so isValidDuLieuTK returns false.
                winFpSpread.TabStrip[0].BackColor = Color.Pink;
            }
        }

        #endregion

        #region Remove datarows

        /// <summary>
        /// Removes rowCount sheet rows starting at zero-based frRow, then shifts the model to
        /// match. Every table whose 1-based start lies beyond frRow + 1 is moved up by rowCount,
        /// and the static cells are passed to IncrementStaticCell with the same offset. It does not
        /// touch RowsValues; callers remove the list entries themselves. A rowCount of zero or less
        /// does nothing, and any exception is ignored.
        /// </summary>
        public static void RemoveDataRows(SheetView sView, int frRow, int rowCount, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                if (rowCount > 0)
                {
                    // Sheet rows are removed first, and the table and static-cell offsets are
                    // adjusted afterwards in the same call.
                    sView.Rows.Remove(frRow, rowCount);

                    foreach (HTKKCMCTableInfo t in sInfo.Tables)
                    {
                        // frRow + 1 is the 1-based number of the first removed row. The trimming
                        // callers pass frRow = rowDauTien + 1, which equals the table's own start;
                        // the test then reads start > start + 1 and fails, so the trimmed table
                        // stays put and only tables starting further down move.
                        if (t.Location.DataLocationTemplateRowStart > frRow + 1)
                        {
                            t.Increment(-1 * rowCount);
                        }
                    }

                    sInfo.IncrementStaticCell(frRow, -1 * rowCount);
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region Import xml tu thue dien tu

        /// <summary>
        /// The try block is empty, so calling this has no effect.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region ExportXML

        /// <summary>
        /// Passes the node to GeneralFunctions.FillDataMstCu; PeriodInfo is not used. Failures are
        /// logged and then rethrown to the caller.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                GeneralFunctions.FillDataMstCu(xmlNode);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region Key Press

        /// <summary>
        /// Hands key presses to GeneralFunctions.CompareKeycode with mode 1, but only for two
        /// fields on sheet 0: column AL in the rows of Tables[0], and the replacement-count cell.
        /// idxRow and idxCol are zero-based here, unlike the 1-based values CellChange_0 receives.
        /// Failures are logged and rethrown.
        /// </summary>
        public void KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
        {
            try
            {
                if (idxSheet == 0)
                {
                    SheetView sView = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                    HTKKCMCTableInfo table1 = sheetInfo.Tables[0];
                    int rowDauTien = table1.Location.DataLocationTemplateRowStart - 1;
                    // Last zero-based row of Tables[0]. With a template start of 30 and 2 rows,
                    // rowDauTien is 29 and rowCuoikcung is 30.
                    int rowCuoikcung = rowDauTien + table1.RowsValues.Count - 1;

                    if (idxRow >= rowDauTien && idxRow <= rowCuoikcung)
                    {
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
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

    }
}
