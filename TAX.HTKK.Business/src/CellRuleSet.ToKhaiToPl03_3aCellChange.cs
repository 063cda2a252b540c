/*
 * Handles cell-change events for a tax declaration spreadsheet. CellChange_0 to CellChange_4 react
 * to edits on the first sheet, and CellChange_5 reacts to edits on the sheet at idxPL03_3a. Each
 * handler matches the edited 1-based row or column against cell positions taken from
 * GeneralFunctions.ArrayCellId, ConvertPathToCellId, column letters or table templates. It then
 * calls recalculation and lock/unlock helpers defined elsewhere in the partial class, and edits on
 * the idxPL03_3a sheet push recalculated totals onto the first sheet. Every method logs any
 * exception through HTKKFile.Log under its own name and returns, so one failing step skips all
 * later steps without propagating. The private helpers clear, hide, unhide or strip validation
 * marks from rows flagged "x" in column AS, starting at row index 51 plus the first table's row
 * count.
 */
using FarPoint.Win.Spread;
using System;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CellRuleSet
    {
        #region Tờ khai chính
        /// <summary>
        /// Runs after an edit on the first sheet. It reacts only to the edited row, so a change in
        /// any column of a watched row triggers the same steps.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];

                // Each id array is used as [column, row] with zero-based indexes: cells are read
                // as Cells[id[1], id[0]], and the 1-based iRow is compared with id[1] + 1.
                int[] iCO_50 = GeneralFunctions.ArrayCellId("O_50");
                int[] iCO_51 = GeneralFunctions.ArrayCellId("O_51");
                int[] iCO_53 = GeneralFunctions.ArrayCellId("O_53");
                int[] iCO_54 = GeneralFunctions.ArrayCellId("O_54");
                // Resolves each path in the first sheet's layout to the same [column, row] array
                // form that ArrayCellId returns.
                int[] C2a = ConvertPathToCellId(SheetInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC3");
                int[] C2a_1 = ConvertPathToCellId(SheetInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC3a");
                int[] C2a_2 = ConvertPathToCellId(SheetInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC3b");
                int[] C2b = ConvertPathToCellId(SheetInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC4");
                int[] C2c = ConvertPathToCellId(SheetInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC6");
                int[] C2d = ConvertPathToCellId(SheetInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC7_tenThueSuat");
                int[] C2e = ConvertPathToCellId(SheetInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC8");
                int[] C2e_1 = ConvertPathToCellId(SheetInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC8a");
                int[] C3a = ConvertPathToCellId(SheetInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC11");
                int[] C3b = ConvertPathToCellId(SheetInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC12");
                int[] C3c = ConvertPathToCellId(SheetInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC13");
                int[] iCP_53 = GeneralFunctions.ArrayCellId("P_53");
                int[] C2b1 = ConvertPathToCellId(SheetInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC5");

                // An edit in any of these six rows recalculates through TinhCtE1_TK. That call
                // receives the first sheet info of the _ToKhaiInfo field, not of the ToKhaiInfo
                // parameter.
                if (iRow == C3a[1] + 1 || iRow == C3b[1] + 1 || iRow == C3c[1] + 1 || iRow == C2d[1] + 1 || iRow == C2e[1] + 1 || iRow == C2e_1[1] + 1) TinhCtE1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);

                // An edit in O_50's row overwrites O_53 with the current P_53 value. This happens
                // before the lock refresh below, which also runs for this row.
                if (iRow == iCO_50[1] + 1)
                {
                    sView.Cells[iCO_53[1], iCO_53[0]].Value = sView.Cells[iCP_53[1], iCP_53[0]].Value;
                }
                // Lock states are refreshed for edits in the rows of C2b1, O_53, O_54, O_50 or
                // O_51.
                if (iRow == C2b1[1] + 1 || iRow == iCO_53[1] + 1 || iRow == iCO_54[1] + 1 || iRow == iCO_50[1] + 1 || iRow == iCO_51[1] + 1)
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread);

                if (iRow == iCO_53[1] + 1 || iRow == iCO_54[1] + 1)
                    LockUnLockC3bTK(sView, SheetInfo);
                // The zeroing below runs only for edits in O_53's or O_54's row, after the extra
                // C3b lock pass.
                if (iRow == iCO_53[1] + 1 || iRow == iCO_54[1] + 1)
                {
                    Double c3 = Convert.ToDouble(sView.Cells[iCO_53[1], iCO_53[0]].Value);
                    Double c4 = Convert.ToDouble(sView.Cells[iCO_54[1], iCO_54[0]].Value);

                    Double subC3_C4 = c3 - c4;
                    // A zero or negative difference clears the six dependent cells. For example,
                    // O_53 = 100 and O_54 = 150 give -50, so all six are set to 0, while 150 and
                    // 100 give 50 and leave them unchanged.
                    if (subC3_C4 <= 0)
                    {
                        sView.Cells[C2a[1], C2a[0]].Value = 0;
                        sView.Cells[C2a_1[1], C2a_1[0]].Value = 0;
                        sView.Cells[C2a_2[1], C2a_2[0]].Value = 0;
                        sView.Cells[C2b[1], C2b[0]].Value = 0;
                        sView.Cells[C2b1[1], C2b1[0]].Value = 0;
                        sView.Cells[C2c[1], C2c[0]].Value = 0;
                    }
                }

            }
            catch (Exception ex)
            {
                // Logging is the only failure handling: the edit stays in the grid and no state is
                // rolled back.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// An edit anywhere in column E, on any row, reruns TongHopCtA1_TK on the first sheet.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // ColumnLettersToIndex yields a 1-based index, matching iCol; other handlers
                // subtract one from it before indexing Cells.
                Int32 E = HTKKFile.ColumnLettersToIndex("E");

                if (iCol == E)
                    TongHopCtA1_TK(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Same column-E rule as CellChange_1.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                Int32 E = HTKKFile.ColumnLettersToIndex("E");

                if (iCol == E)
                    TongHopCtA1_TK(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Same column-E rule as CellChange_1.
        /// </summary>
        public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                Int32 E = HTKKFile.ColumnLettersToIndex("E");

                if (iCol == E)
                    TongHopCtA1_TK(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Reacts only to edits in column M and splits them by row band.
        /// </summary>
        public void CellChange_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                Int32 M = HTKKFile.ColumnLettersToIndex("M");
                // iCell42 holds the id of M_41, which is the lower bound of the second band.
                int[] iCell33 = GeneralFunctions.ArrayCellId("M_33");
                int[] iCell42 = GeneralFunctions.ArrayCellId("M_41");
                // Rows from the top down to M_33's row refresh the general locks and then the C3b
                // locks.
                if (iCol == M && iRow <= iCell33[1] + 1)
                {
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread);
                    LockUnLockC3bTK(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0]);
                }
                // Rows from M_33's row through M_41's row, both ends included, rerun
                // TongHopCtD2_TK. An edit in M_33's row therefore triggers both the lock refresh
                // and this total.
                if (iCol == M && (iRow <= iCell42[1] + 1 && iRow >= iCell33[1] + 1))
                    TongHopCtD2_TK(winFpSpread.Sheets[0], _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Pl03_3a
        /// <summary>
        /// Runs after an edit on the idxPL03_3a sheet. It recalculates that sheet's own totals and
        /// then the first-sheet figures that depend on it.
        /// </summary>
        public void CellChange_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // sView and SheetInfo both use idxPL03_3a, so grid positions and template layout
                // refer to the same sheet.
                SheetView sView = winFpSpread.Sheets[idxPL03_3a];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[idxPL03_3a];
                Int32 I = HTKKFile.ColumnLettersToIndex("K");
                Int32 X = HTKKFile.ColumnLettersToIndex("X");
                Int32 Y = HTKKFile.ColumnLettersToIndex("Y");
                Int32 Z = HTKKFile.ColumnLettersToIndex("Z");
                Int32 AA = HTKKFile.ColumnLettersToIndex("AA");
                Int32 AE = HTKKFile.ColumnLettersToIndex("AE");
                Int32 BD = HTKKFile.ColumnLettersToIndex("BD");
                Int32 AF = HTKKFile.ColumnLettersToIndex("AF");
                Int32 AK = HTKKFile.ColumnLettersToIndex("AK");

                Int32 cn0 = HTKKFile.ColumnLettersToIndex("I");
                Int32 cn1 = HTKKFile.ColumnLettersToIndex("AX");
                Int32 cn2 = HTKKFile.ColumnLettersToIndex("K");
                Int32 cn3 = HTKKFile.ColumnLettersToIndex("AY");
                Int32 cn4 = HTKKFile.ColumnLettersToIndex("AG");
                Int32 cn5 = HTKKFile.ColumnLettersToIndex("AN");
                Int32 cn6 = HTKKFile.ColumnLettersToIndex("K");
                Int32 cn7 = HTKKFile.ColumnLettersToIndex("AW");
                Int32 cn8 = HTKKFile.ColumnLettersToIndex("C");
                Int32 c01 = HTKKFile.ColumnLettersToIndex("BE");
                Int32 c02 = HTKKFile.ColumnLettersToIndex("BF");
                // Nếu là cột X, Y, Z, AA thì Copy tích chọn của cột phí lệ phí vào cột dự kiến tương ứng
                if (iCol == X || iCol == Y || iCol == Z || iCol == AA)
                    sView.Cells[(int)iRow - 1, AE - 1].Value = sView.Cells[(int)iRow - 1, BD - 1].Value;

                // The body runs once per table on the sheet. Every first-sheet recalculation
                // inside it therefore repeats for each table whose trigger matches.
                for (int icc = 0; icc < SheetInfo.Tables.Count; icc++)
                {
                    HTKKCMCTableInfo table = SheetInfo.Tables[icc];
                    int l = table.Location.DataLocationTemplateRowStart - 1;
                    // List.Find returns null when no header cell has the path. Dereferencing
                    // CellTemplate below then throws, and the catch logs it, skipping every
                    // remaining table and the column-based recalculations after the loop.
                    HTKKCMCCellInfo uuDai_ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ten"));
                    HTKKCMCCellInfo uuDai_ma = table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));
                    HTKKCMCCellInfo duAn = table.Header.StaticCells.Find(cell => cell.Path.Equals("duAn"));
                    HTKKCMCCellInfo pathCucThue23 = table.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));
                    HTKKCMCCellInfo pathMaCucThue23 = table.Header.StaticCells.Find(cell => cell.Path.Equals("pathMaCucThue23"));
                    HTKKCMCCellInfo ct10_ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ten"));
                    HTKKCMCCellInfo ct10_ma = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ma"));

                    HTKKCMCCellInfo ct09c_ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ten"));
                    HTKKCMCCellInfo ct09c_ma = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ma"));

                    HTKKCMCCellInfo ct09b_ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ten"));
                    HTKKCMCCellInfo ct09b_ma = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ma"));
                    HTKKCMCCellInfo ct09a_ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ten"));
                    HTKKCMCCellInfo ct09a_ma = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ma"));

                    HTKKCMCCellInfo ct16 = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct16"));
                    // Template RowIndex and ColIndex are 1-based, hence the minus one when reading
                    // Cells; iRow is compared with RowIndex directly.
                    Boolean duanValue = Utilities.Core.ConvertHelpers.ConvertToBool(sView.Cells[duAn.CellTemplate.RowIndex - 1, duAn.CellTemplate.ColIndex - 1].Value);
                    String fCellName = sView.Cells[uuDai_ma.CellTemplate.RowIndex - 1, uuDai_ma.CellTemplate.ColIndex - 1].Text;
                    String pathCucThue23Value = sView.Cells[pathCucThue23.CellTemplate.RowIndex - 1, pathCucThue23.CellTemplate.ColIndex - 1].Text.Trim();
                    String pathMaCucThue23Value = sView.Cells[pathMaCucThue23.CellTemplate.RowIndex - 1, pathMaCucThue23.CellTemplate.ColIndex - 1].Text.Trim();
                    String ct10_tenValue = sView.Cells[ct10_ten.CellTemplate.RowIndex - 1, ct10_ten.CellTemplate.ColIndex - 1].Text.Trim();
                    String ct10_maValue = sView.Cells[ct10_ma.CellTemplate.RowIndex - 1, ct10_ma.CellTemplate.ColIndex - 1].Text.Trim();

                    // A change in the duAn row, or in column AE or AF, reruns TinhCtC11_TK and
                    // TinhCtD7_TK on the first sheet.
                    if (iRow == duAn.CellTemplate.RowIndex || iCol == AE || iCol == AF)
                    {
                        TinhCtC11_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                        TinhCtD7_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                    }

                    // The same triggers plus column AK rerun TinhCtC12_TK and TinhCtC13_TK.
                    if (iRow == duAn.CellTemplate.RowIndex || iCol == AE || iCol == AF || iCol == AK)
                    {

                        TinhCtC12_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                        TinhCtC13_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                    }

                    if (iRow == uuDai_ten.CellTemplate.RowIndex || iRow == pathCucThue23.CellTemplate.RowIndex)
                    {

                        // The first argument is true only when the uuDai_ma cell text equals
                        // UU_DAI_KHAC_TINH. This decides how LockTinhCQT treats the ct09 and ct10
                        // cells, with no cell passed in the null slot.
                        LockTinhCQT(fCellName == UU_DAI_KHAC_TINH, sView, ct09c_ten, ct09c_ma, ct09b_ten, ct09b_ma, ct09a_ten, ct09a_ma, null, pathCucThue23, ct10_ten);
                        LockUnlockMucBUuDaiCungTinh_PL03_3a(sView, SheetInfo);
                    }
                    if (iRow == pathCucThue23.CellTemplate.RowIndex)
                    {
                        // Only an edit in the pathCucThue23 cell's own column changes the ct10_ten
                        // lock and empties ct10_ma. Other columns of that row only propagate rows.
                        if (iCol == pathCucThue23.CellTemplate.ColIndex)
                        {

                            GeneralFunctions.LockUnLockCol(sView, ct10_ten.CellTemplate.RowIndex, ct10_ten.CellTemplate.ColIndex, false, true);
                            sView.Cells[ct10_ma.CellTemplate.RowIndex - 1, ct10_ma.CellTemplate.ColIndex - 1].Text = "";
                            // Rereads ct10_ma so the local copy matches the grid, which is now
                            // empty.
                            ct10_maValue = sView.Cells[ct10_ma.CellTemplate.RowIndex - 1, ct10_ma.CellTemplate.ColIndex - 1].Text.Trim();
                        }
                        // Rows are propagated here before TinhLaiCQTTheoUuDai_PL03_3A runs. For
                        // the pathCucThue23 row they are propagated again after it, so the
                        // propagation runs twice per table.
                        UpdateCacHangSauLuonGiongHangTruoc_PL03_3a(winFpSpread, ToKhaiInfo);
                    }
                    // Runs for every table on every edit, regardless of which cell changed.
                    TinhLaiCQTTheoUuDai_PL03_3A(sView, TTinChung, PeriodInfo, table);

                    if (iRow == uuDai_ten.CellTemplate.RowIndex || iRow == pathCucThue23.CellTemplate.RowIndex)
                    {
                        UpdateCacHangSauLuonGiongHangTruoc_PL03_3a(winFpSpread, ToKhaiInfo);
                    }
                }
                // The table's total is recalculated for edits in columns X, Y, Z, AA, AF, AK or
                // the column held in I, before the first-sheet figures that read it.
                if (iCol == X || iCol == Y || iCol == Z || iCol == AA || iCol == AF || iCol == AK || iCol == I)
                {
                    TinhCt16PL03_3a(sView, SheetInfo);
                }
                if (iCol == X || iCol == Y || iCol == Z || iCol == AA || iCol == AF)
                    TinhCtC11_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);

                if (iCol == X || iCol == Y || iCol == Z || iCol == AA || iCol == AF || iCol == AK)
                    TinhCtC12_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);

                if (iCol == X || iCol == Y || iCol == Z || iCol == AA || iCol == AF || iCol == AK)
                    TinhCtC13_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);

                if (iCol == X || iCol == Y || iCol == Z || iCol == AA || iCol == AF)
                    TinhCtD7_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);

                // Column C, column K and every column from X through AN inclusive (which covers
                // AE, AF and AK) rerun TinhCtE1_TK after all the other recalculations.
                if (iCol == cn8 || iCol == cn6 || (iCol >= X && iCol <= cn5))
                {
                    TinhCtE1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region PL03_3a

        public static void HandleEmptyCellChange(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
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

        #region Private function

        /// <summary>
        /// When the zero-based flag cell at idxRow, idxCol is checked, each row flagged "x" in
        /// column AS is cleared and hidden. When it is unchecked, those rows are shown again with
        /// their contents left as they are.
        /// </summary>
        private static void AnMucIII_IV_ND132(int idxRow, int idxCol, SheetView sView, int rowCountTable1)
        {
            try
            {
                int iCMuc;

                if (ConvertHelpers.ConvertToBool(sView.Cells[idxRow, idxCol].Value))
                {

                    // Scanning starts at zero-based row 51 plus rowCountTable1; for example, three
                    // rows in the first table start it at 54. It stops before NonEmptyRowCount.
                    iCMuc = 51 + rowCountTable1;

                    //Dòng bắt đầu
                    for (; iCMuc < sView.NonEmptyRowCount; iCMuc++)
                    {
                        if (sView.Cells[iCMuc, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                        {
                            for (int iCol = 0; iCol < sView.NonEmptyColumnCount; iCol++)
                            {
                                FarPoint.Win.Spread.Cell Cell = sView.Cells[iCMuc, iCol];
                                // Only unlocked cells with a cell type are reset, chosen by the
                                // type's string name: number cells to 0, checkboxes to false,
                                // anything else to an empty string. Locked cells keep their
                                // values.
                                if (Cell.Locked == false && Cell.CellType != null)
                                {
                                    if (Cell.CellType.ToString() == "NumberCellType")
                                    {
                                        Cell.Value = 0;
                                    }
                                    else if (Cell.CellType.ToString() == "CheckBoxCellType")
                                    {
                                        Cell.Value = false;
                                    }
                                    else
                                    {
                                        Cell.Value = "";
                                    }

                                }
                            }
                            // A row is hidden only after its editable cells are reset.
                            sView.Rows[iCMuc].Visible = false;
                        }
                    }
                }
                else
                {
                    // Uses the same start row and AS flag as the checked branch, so exactly the
                    // rows hidden there become visible again.
                    iCMuc = 51 + rowCountTable1;
                    //Dòng bắt đầu
                    for (; iCMuc < sView.NonEmptyRowCount; iCMuc++)
                    {
                        if (sView.Cells[iCMuc, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                        {
                            sView.Rows[iCMuc].Visible = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Clears the same AS-flagged rows as AnMucIII_IV_ND132 but leaves their visibility
        /// unchanged. Before resetting values, it first removes validation marks from cells that
        /// carry a note.
        /// </summary>
        private static void XoaDLIII_IV_ND132(int idxRow, int idxCol, SheetView sView, int rowCountTable1, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                //Dòng bắt đầu
                for (int iCMuc = 51 + rowCountTable1; iCMuc < sView.NonEmptyRowCount; iCMuc++)
                {
                    if (sView.Cells[iCMuc, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                    {
                        for (int iCol = 0; iCol < sView.NonEmptyColumnCount; iCol++)
                        {
                            FarPoint.Win.Spread.Cell Cell = sView.Cells[iCMuc, iCol];

                            // Locked cells with a note lose only their validation background, and
                            // unlocked cells with a note go through RemoveValidate. Cells with no
                            // note are left as they are.
                            if (Cell.Locked == true && !ConvertHelpers.IsNulOrEmpty(Cell.Note))
                            {
                                HTKKFile.RemoveValidateBackGround(sView, iCMuc, iCol);
                            }
                            else if (Cell.Locked == false && !ConvertHelpers.IsNulOrEmpty(Cell.Note))
                            {
                                HTKKFile.RemoveValidate(sView, iCMuc, iCol);
                            }
                            // The value reset below matches AnMucIII_IV_ND132 and runs after the
                            // validation cleanup of the same cell.
                            if (Cell.Locked == false && Cell.CellType != null)
                            {
                                if (Cell.CellType.ToString() == "NumberCellType")
                                {
                                    Cell.Value = 0;
                                }
                                else if (Cell.CellType.ToString() == "CheckBoxCellType")
                                {
                                    Cell.Value = false;
                                }
                                else
                                {
                                    Cell.Value = "";
                                }

                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
