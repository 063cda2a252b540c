/*
 * Reacts to edits in the spreadsheet sheets of a tax declaration and its appendices. Each
 * CellChange handler receives the FarPoint spread, the declaration and shared-info objects, and
 * the 1-based row and column of the edited cell. It matches that position against fixed column
 * letters or against the rows of header cells found by path. It then copies values from helper
 * columns into visible cells, locks or unlocks cell ranges, and calls the recompute methods that
 * update totals on the main declaration. Every handler catches and logs its own exceptions, so a
 * failure stops the remaining steps but leaves any cells already written in place.
 */
using System;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Reflection;
using System.Windows.Forms;

namespace TAX.HTKK.Business
{
    public partial class AppendixPl03Binder
    {
        /// <summary>
        /// Handles edits on the PL03-3d sheet. Column-driven copies run first, then a pass over
        /// each table that reacts to header rows, and finally column-driven recomputes of the main
        /// declaration. iRow and iCol are 1-based, so every Cells access subtracts one.
        /// </summary>
        public void CellChange_8(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                //PL 03-3d
                SheetView PL03_3d = winFpSpread.Sheets[this.idxPL03_3d];
                HTKKCMCSheetInfo SheetInfo_PL03_3d = ToKhaiInfo.SheetInfos[this.idxPL03_3d];

                // ColumnLettersToIndex yields a 1-based index that is compared directly with iCol
                // and reduced by one for Cells. Some names share a column: iColP_2 and iColQ_2 are
                // both BA, iColC and iColC_PL033d are both K, and iColAB and iColAA_PL033d are
                // both AW.
                int iColA = HTKKFile.ColumnLettersToIndex("I");
                int iColAB = HTKKFile.ColumnLettersToIndex("AW");
                int iColC = HTKKFile.ColumnLettersToIndex("K");
                int iColAC = HTKKFile.ColumnLettersToIndex("AX");
                int iColF_2 = HTKKFile.ColumnLettersToIndex("P");
                int iColG_2 = HTKKFile.ColumnLettersToIndex("Q");
                int iColH_2 = HTKKFile.ColumnLettersToIndex("R");
                int iColJ_2 = HTKKFile.ColumnLettersToIndex("U");
                int iColM2_2 = HTKKFile.ColumnLettersToIndex("AF");
                int iColN_2 = HTKKFile.ColumnLettersToIndex("AG");
                int iColP_2 = HTKKFile.ColumnLettersToIndex("BA");
                int iColR_2 = HTKKFile.ColumnLettersToIndex("BB");
                int iColQ_2 = HTKKFile.ColumnLettersToIndex("BA");
                int iColN_3 = HTKKFile.ColumnLettersToIndex("AL");
                int iColO_3 = HTKKFile.ColumnLettersToIndex("AQ");
                //mau so 03-3/TNDN
                int iColC_PL033d = HTKKFile.ColumnLettersToIndex("K");
                int iColAA_PL033d = HTKKFile.ColumnLettersToIndex("AW");
               

                // An edit in P, Q, R or U copies the value held in column BB of the same row into
                // AF.
                if (iCol == iColF_2 || iCol == iColG_2 || iCol == iColH_2 || iCol == iColJ_2)
                    PL03_3d.Cells[(int)iRow - 1, iColM2_2 - 1].Value = PL03_3d.Cells[(int)iRow - 1, iColR_2 - 1].Value;

                // AF is included so that a direct edit of AF also refreshes AG from BA. For P, Q,
                // R and U edits, this step runs after AF was set just above.
                if (iCol == iColF_2 || iCol == iColG_2 || iCol == iColH_2 || iCol == iColJ_2 || iCol == iColM2_2)
                {
                    PL03_3d.Cells[(int)iRow - 1, iColN_2 - 1].Value = PL03_3d.Cells[(int)iRow - 1, iColP_2 - 1].Value;
                }

                //Đổi đối tượng ưu đãi của PL03-3d cần đồng bộ với đối tượng ưu đãi trên tờ khai.
                if (iCol == iColN_2 || iCol == iColN_3)
                {
                    // This also fires when AG itself is edited, so a value typed into AG is
                    // replaced at once by the BA value of that row.
                    PL03_3d.Cells[(int)iRow - 1, iColN_2 - 1].Value = PL03_3d.Cells[(int)iRow - 1, iColQ_2 - 1].Value;
                }
              
                // Every table on the sheet gets the same processing. The edited row is compared
                // against each table's template rows, so only the table owning that row normally
                // reacts, apart from the steps that run unconditionally.
                for (int ii = 0; ii < SheetInfo_PL03_3d.Tables.Count; ii++)
                {
                    HTKKCMCTableInfo TableInfo = SheetInfo_PL03_3d.Tables[ii];
                    int irowtable = TableInfo.Location.DataLocationTemplateRowStart - 1;

                    // Header cells are looked up by Path. If a path is absent, the lookup gives no
                    // cell and the first dereference of it throws, which lands in the catch and
                    // skips all later steps.
                    HTKKCMCCellInfo cellUuDai_ten = TableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ten"));
                    HTKKCMCCellInfo cellUuDai_ma = TableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));
                    HTKKCMCCellInfo cellpathCucThue23 = TableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));
                    HTKKCMCCellInfo cellpathMaCucThue23 = TableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("pathMaCucThue23"));
                    HTKKCMCCellInfo cellct10aTen = TableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct10a_ten"));
                    HTKKCMCCellInfo cellct10aMa = TableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct10a_ma"));
                    HTKKCMCCellInfo cellct09cTen = TableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ten"));
                    HTKKCMCCellInfo cellct09cMa = TableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ma"));
                    HTKKCMCCellInfo cellct09bTen = TableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ten"));
                    HTKKCMCCellInfo cellct09bMa = TableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ma"));
                    HTKKCMCCellInfo cellct09aTen = TableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ten"));
                    HTKKCMCCellInfo cellct09aMa = TableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ma"));
                    HTKKCMCCellInfo cellct10 = TableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct10"));
                    HTKKCMCCellInfo cellct11 = TableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct11"));
                    HTKKCMCCellInfo cellct12 = TableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct12"));
                    HTKKCMCCellInfo cellct13 = TableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct13"));
                    HTKKCMCCellInfo cellct14 = TableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct14"));
                    HTKKCMCCellInfo cellct15 = TableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct15"));
                    HTKKCMCCellInfo cellct16 = TableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct16"));
                    HTKKCMCCellInfo cellct17 = TableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct17"));
                    HTKKCMCCellInfo cellct18 = TableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct18"));
                    HTKKCMCCellInfo celldn_chuyenGiao = TableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("dn_chuyenGiao"));
                    HTKKCMCCellInfo celldn_khoaHocCN = TableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("dn_khoaHocCN"));
                    HTKKCMCCellInfo cellso_gcn = TableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("so_gcn"));
                    HTKKCMCCellInfo cellngayCap = TableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ngayCap"));
                    HTKKCMCCellInfo cellnoiCap = TableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("noiCap"));
                    //footer
                    HTKKCMCCellInfo cellct23 = TableInfo.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct23"));

                    // Changing ct12 or ct13 rewrites ct14 with the value in column AW of ct14's
                    // own row.
                    if (iRow == cellct12.CellTemplate.RowIndex || iRow == cellct13.CellTemplate.RowIndex)
                    {
                        PL03_3d.Cells[cellct14.CellTemplate.RowIndex - 1, cellct14.CellTemplate.ColIndex - 1].Value = PL03_3d.Cells[cellct14.CellTemplate.RowIndex - 1, iColAA_PL033d - 1].Value;
                    }

                    // Both flags are read on every pass, whatever row was edited, because both
                    // checkbox branches below use them. An empty cell converts to false.
                    bool chuyenGiaoValue = Convert.ToBoolean(PL03_3d.Cells[celldn_chuyenGiao.CellTemplate.RowIndex - 1, celldn_chuyenGiao.CellTemplate.ColIndex - 1].Value);
                    bool khoaHocCNValue = Convert.ToBoolean(PL03_3d.Cells[celldn_khoaHocCN.CellTemplate.RowIndex - 1, celldn_khoaHocCN.CellTemplate.ColIndex - 1].Value);

                    if (iRow == celldn_chuyenGiao.CellTemplate.RowIndex)
                    {
                        if (chuyenGiaoValue)
                        {
                            // Ticking the transfer box forces ct13 to 50 and opens the range ct10
                            // to ct12 together with ct14. Clearing it sets ct13 to 0 and locks the
                            // same cells with the true flags.
                            PL03_3d.Cells[cellct13.CellTemplate.RowIndex - 1, cellct13.CellTemplate.ColIndex - 1].Value = 50;
                            LockUnlockTrong1Khoang(PL03_3d, TableInfo, cellct10, cellct12, null, false, false);

                            //cac o lien quan ma cQT
                            GeneralFunctions.LockUnLockCol(PL03_3d, cellct14.CellTemplate.RowIndex, cellct14.CellTemplate.ColIndex, false, false);

                        }
                        else
                        {
                            PL03_3d.Cells[cellct13.CellTemplate.RowIndex - 1, cellct13.CellTemplate.ColIndex - 1].Value = 0;
                            LockUnlockTrong1Khoang(PL03_3d, TableInfo, cellct10, cellct12, null, true, true);

                            // cac o lien quan ma cQT
                            GeneralFunctions.LockUnLockCol(PL03_3d, cellct14.CellTemplate.RowIndex, cellct14.CellTemplate.ColIndex, true, true);

                        }
                    }

                    // The science-and-technology box governs the wider range from ct10 to ct18.
                    // When it is checked the whole range opens.
                    if (iRow == celldn_khoaHocCN.CellTemplate.RowIndex)
                    {
                        if (khoaHocCNValue)
                        {
                            // The false flags match the state the transfer branch gives ct10 to
                            // ct12.
                            LockUnlockTrong1Khoang(PL03_3d, TableInfo, cellct10, cellct18, null, false, false);
                        }
                        else if (chuyenGiaoValue)
                        {
                            // ct10 to ct12 and ct14 stay open for the checked chuyenGiao box.
                            foreach (HTKKCMCCellInfo c in TableInfo.Header.StaticCells.FindAll(cell => cell.CellTemplate.RowIndex > cellct12.CellTemplate.RowIndex && cell.CellTemplate.RowIndex <= cellct18.CellTemplate.RowIndex && cell != cellct14))
                                GeneralFunctions.LockUnLockCol(PL03_3d, c.CellTemplate.RowIndex, c.CellTemplate.ColIndex, true, true);
                        }
                        else
                        {
                            // Neither box is checked, so the whole range ct10 to ct18 is locked
                            // again.
                            LockUnlockTrong1Khoang(PL03_3d, TableInfo, cellct10, cellct18, null, true, true);
                        }
                    }

                    // A change in ct14 feeds the declaration's C13 figure, so that figure is
                    // recomputed.
                    if (iRow == cellct14.CellTemplate.RowIndex)
                        TinhCtC13_TK(winFpSpread);

                    // ct12 takes the BA value of its own row whenever ct10 or ct11 changes.
                    if (iRow == cellct10.CellTemplate.RowIndex || iRow == cellct11.CellTemplate.RowIndex)
                        PL03_3d.Cells[cellct12.CellTemplate.RowIndex - 1, cellct12.CellTemplate.ColIndex - 1].Value = PL03_3d.Cells[cellct12.CellTemplate.RowIndex - 1, iColP_2 - 1].Value;

                    // ct17 takes the value in column BA (iColQ_2) of its own row whenever ct15 or
                    // ct16 changes.
                    if (iRow == cellct15.CellTemplate.RowIndex || iRow == cellct16.CellTemplate.RowIndex)
                        PL03_3d.Cells[cellct17.CellTemplate.RowIndex - 1, cellct17.CellTemplate.ColIndex - 1].Value = PL03_3d.Cells[cellct17.CellTemplate.RowIndex - 1, iColQ_2 - 1].Value;

                    // These texts are read after the copies above, so they reflect the current
                    // state of the sheet. stringmacqt and ct10MaValue are passed to the tax-office
                    // recalculation below.
                    string maUDSelected = PL03_3d.Cells[cellUuDai_ma.CellTemplate.RowIndex - 1, cellUuDai_ma.CellTemplate.ColIndex - 1].Text;
                    //Đồng bộ giá trị trên tab Uu dai và tab Tinh luong CQT
                    string stringcqt23 = PL03_3d.Cells[cellpathCucThue23.CellTemplate.RowIndex - 1, cellpathCucThue23.CellTemplate.ColIndex - 1].Text.Trim();
                    string stringmacqt = PL03_3d.Cells[cellpathMaCucThue23.CellTemplate.RowIndex - 1, cellpathMaCucThue23.CellTemplate.ColIndex - 1].Text.Trim();
                    string ct10TenValue = PL03_3d.Cells[cellct10aTen.CellTemplate.RowIndex - 1, cellct10aTen.CellTemplate.ColIndex - 1].Text.Trim();
                    string ct10MaValue = PL03_3d.Cells[cellct10aMa.CellTemplate.RowIndex - 1, cellct10aMa.CellTemplate.ColIndex - 1].Text.Trim();

                    if (iRow == cellUuDai_ten.CellTemplate.RowIndex || iRow == cellpathCucThue23.CellTemplate.RowIndex)
                    {
                        // The lock state of the ct09 cells, the tax-office path and ct10a name
                        // follows whether the selected incentive code equals UU_DAI_KHAC_TINH.
                        LockTinhCQT(maUDSelected == UU_DAI_KHAC_TINH ? true : false, PL03_3d, cellct09cTen, cellct09cMa, cellct09bTen, cellct09bMa, cellct09aTen, cellct09aMa, null, cellpathCucThue23, cellct10aTen);
                        LockUnlockMucBUuDaiCungTinh_PL03_3d(PL03_3d, SheetInfo_PL03_3d);
                    }
                    if (iRow == cellpathCucThue23.CellTemplate.RowIndex)
                    {
                        // Nếu thay đổi mã CQT, mở khoá cellct10aTen và xoá cellct10aMa
                        if (iCol == cellpathCucThue23.CellTemplate.ColIndex)
                        {
                            // Only an edit in the path's own column does this. Other columns on
                            // that row skip the reset.
                            GeneralFunctions.LockUnLockCol(PL03_3d, cellct10aTen.CellTemplate.RowIndex, cellct10aTen.CellTemplate.ColIndex, false, true);
                            // Clearing the code means ct10MaValue, which was read before the
                            // clear, must be re-read. Otherwise ThayDoiTinhTheoCQT would receive
                            // the old code.
                            PL03_3d.Cells[cellct10aMa.CellTemplate.RowIndex - 1, cellct10aMa.CellTemplate.ColIndex - 1].Text = "";

                            // Cập nhật giá trị
                            ct10MaValue = PL03_3d.Cells[cellct10aMa.CellTemplate.RowIndex - 1, cellct10aMa.CellTemplate.ColIndex - 1].Text.Trim();
                        }

                        // Recomputes the ct09 cells from the tax-office code, then propagates
                        // values to the following rows.
                        ThayDoiTinhTheoCQT(stringmacqt, ct10MaValue, PL03_3d, cellct09cTen, cellct09cMa, cellct09bTen, cellct09bMa, cellct09aTen, cellct09aMa, null);
                        UpdateCacHangSauLuonGiongHangTruoc_PL03_3d(winFpSpread, ToKhaiInfo);
                    }

                    // Runs on every table pass for any edit, not only for incentive rows.
                    TinhLaiCQTTheoUuDai_PL03_3D(PL03_3d, TTinChung, PeriodInfo, TableInfo);

                    // The propagation is repeated after the recalculation above. For a path-row
                    // edit, it therefore runs twice: once before the recalculation and once after
                    // it.
                    if (iRow == cellUuDai_ten.CellTemplate.RowIndex || iRow == cellpathCucThue23.CellTemplate.RowIndex)
                    {
                        UpdateCacHangSauLuonGiongHangTruoc_PL03_3d(winFpSpread, ToKhaiInfo);
                    }
                }

                // Tính lại Chi tiêu 16
                if (iCol == iColC_PL033d || iCol == iColF_2 || iCol == iColG_2 ||
                    iCol == iColH_2 || iCol == iColJ_2 || iCol == iColM2_2 || iCol == iColN_2 ||
                    iCol == iColN_3)
                {
                    // Recomputes ct16 after the table loop, so it sees every value copied or
                    // recalculated above.
                    TinhCt16PL03_3d(PL03_3d, SheetInfo_PL03_3d);
                }

                // Same column set as the ct16 check except K, so an edit in K skips the C12 and
                // C13 recomputes.
                if (iCol == iColF_2 || iCol == iColG_2 || iCol == iColH_2 || iCol == iColJ_2 || iCol == iColM2_2 || iCol == iColN_2 || iCol == iColN_3)
                    TinhCtC12_TK(winFpSpread);

                if (iCol == iColF_2 || iCol == iColG_2 || iCol == iColH_2 || iCol == iColJ_2 || iCol == iColM2_2 || iCol == iColN_2 || iCol == iColN_3)
                    TinhCtC13_TK(winFpSpread);

                // K or any column from P through AQ inclusive, which covers AF, AG and AL,
                // triggers a recompute of E1.
                if (iCol == iColC || (iCol >= iColF_2 && iCol <= iColO_3))
                    TinhCtE1_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name and is not rethrown. Cell
                // writes made before the failure are kept.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Only an edit in column AL has an effect. It first rebuilds the C16 total on the first
        /// sheet, and then E1 is recomputed from it.
        /// </summary>
        public void CellChange_9(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int iColT = HTKKFile.ColumnLettersToIndex("AL");

                if (iCol == iColT)
                {
                    TongHopCtC16_TK(winFpSpread.Sheets[0]);
                    TinhCtE1_TK(winFpSpread);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Takes the same arguments as the other handlers, but its body does nothing, so an edit
        /// routed here changes no cell.
        /// </summary>
        public void ReservedCellChangeHandler(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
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
        /// Reacts only to column E in rows up to one past the row returned for cell id E_30.
        /// </summary>
        public void CellChange_10(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int iColD_C3b = HTKKFile.ColumnLettersToIndex("E");
                // Element 1 of the array is used as a row. Adding one before comparing with the
                // 1-based iRow means the array's row is zero-based. For example, if it returned
                // 29, rows 1 to 30 of column E would pass.
                int iRowD_C3b = GeneralFunctions.ArrayCellId("E_30")[1];

                if (iCol == iColD_C3b && iRow <= iRowD_C3b + 1)
                {
                    // Both totals on the first sheet are rebuilt before the general lock pass and
                    // the C3b lock pass run.
                    TongHopCtB15_TK(winFpSpread.Sheets[0]);
                    TongHopCtD2_TK(winFpSpread.Sheets[0]);
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread);
                    LockUnLockC3bTK(winFpSpread.Sheets[0]);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Mẫu số: 03/TNDN
        /// chi tiêu 29, 30, 33
        /// </summary>
        public void CellChange_11(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The same zero-based row convention applies: the row of N_12 plus one is the
                // 1-based row compared with iRow.
                int[] iArrCell = GeneralFunctions.ArrayCellId("N_12");
                if (iRow == iArrCell[1] + 1) //chi tieu 30
                {
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread);
                }

                // tinh lai chi tieu 32
                int iColM_C4 = HTKKFile.ColumnLettersToIndex("X");
                // Edits in X, Z, AA, AC or AD rebuild the E6 total first and then recompute E5.
                int iColN_C4 = HTKKFile.ColumnLettersToIndex("Z");
                int iColO_C4 = HTKKFile.ColumnLettersToIndex("AA");
                int iColQ_C4 = HTKKFile.ColumnLettersToIndex("AC");
                int iColR_C4 = HTKKFile.ColumnLettersToIndex("AD");
                if (iCol == iColM_C4 || iCol == iColN_C4 || iCol == iColO_C4 || iCol == iColQ_C4 || iCol == iColR_C4)
                {
                    TongHopCtE6_TK(winFpSpread.Sheets[0]);
                    TinhCtE5_TK(winFpSpread.Sheets[0]);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Mẫu số: 03
        /// chi tiêu 27, 28, 31, 42
        /// </summary>
        public void CellChange_12(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Handles edits on the PL03-8 sheet. All copies below act on the edited row, or on
                // every data row of the first table when a summary row changes.
                SheetView PL03_8 = winFpSpread.Sheets[this.idxPL03_8];
                HTKKCMCSheetInfo SheetInfo_PL03_8 = ToKhaiInfo.SheetInfos[this.idxPL03_8];

                int[] iArrCell21 = GeneralFunctions.ArrayCellId("I_21");
                int[] iArrCell23 = GeneralFunctions.ArrayCellId("I_23");

                int iColF_I23 = HTKKFile.ColumnLettersToIndex("P");
                int iColH_I23 = HTKKFile.ColumnLettersToIndex("T");
                int iColI_I23 = HTKKFile.ColumnLettersToIndex("R");
                int iColL_I23 = HTKKFile.ColumnLettersToIndex("V");
                int iColP_I23 = HTKKFile.ColumnLettersToIndex("AA");
                int iColT_I23 = HTKKFile.ColumnLettersToIndex("BA");
                int iColAP_I23 = HTKKFile.ColumnLettersToIndex("AS");
                int iColAR_I23 = HTKKFile.ColumnLettersToIndex("AU");
                int iColAS_I23 = HTKKFile.ColumnLettersToIndex("AV");
                int iColN_SheetI21 = HTKKFile.ColumnLettersToIndex("AF");
                int iColR_SheetI21 = HTKKFile.ColumnLettersToIndex("AI");
                int iColV_SheetI21 = HTKKFile.ColumnLettersToIndex("AY");
                int iColS_SheetI21 = HTKKFile.ColumnLettersToIndex("AM");
                int iColW_SheetI21 = HTKKFile.ColumnLettersToIndex("AZ");
                int iColX_SheetI21 = HTKKFile.ColumnLettersToIndex("AN");
                int iColY_SheetI21 = HTKKFile.ColumnLettersToIndex("AO");
                //I21
                int iColE_SheetI21 = HTKKFile.ColumnLettersToIndex("E");
                int iColAN_SheetI21 = HTKKFile.ColumnLettersToIndex("AR");
                
                // The AR text of the edited row, trimmed, decides the branch. Only the exact
                // strings 01, 02 and 03 are acted on.
                string value_16 = PL03_8.Cells[(int)iRow - 1, iColAN_SheetI21 - 1].Text.Trim();
                if (value_16 == "01" && iCol == iColE_SheetI21)
                {
                    // For code 01, an edit in E fills P with the taxpayer's tax code and locks it.
                    // The office columns R, AS, T and BA are then filled from the taxpayer's
                    // office codes.
                    PL03_8.Cells[(int)iRow - 1, iColF_I23 - 1].Value = TTinChung.mst;
                    GeneralFunctions.LockUnLockCol(PL03_8, (int)iRow, iColF_I23, true, false);
                    ThayDoiTinhTheoCQTDangBang(TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy, PL03_8, SheetInfo_PL03_8,
                        iColI_I23, iColAP_I23, iColH_I23, iColT_I23, (int)iRow, false);
                }
                if (iCol == iColI_I23)
                {
                    HTKKCMCTTinChungInfo TTChungCQT = GeneralFunctions.GetHeaderInfo(TTinChung.mst,true);
                }
                if (value_16 == "02" || value_16 == "03")
                {
                    if (iCol == iColE_SheetI21)
                    {
                        // For codes 02 and 03, an edit in E opens P, R and AA for manual entry.
                        GeneralFunctions.LockUnLockCol(PL03_8, (int)iRow, iColF_I23, false, true);
                        GeneralFunctions.LockUnLockCol(PL03_8, (int)iRow, iColI_I23, false, true);
                        GeneralFunctions.LockUnLockCol(PL03_8, (int)iRow, iColP_I23, false, true);
                    }
                    if (iCol == iColI_I23)
                    {
                        // For codes 02 and 03, an edit in R reapplies the table-wide lock rules
                        // using the taxpayer's office codes.
                        SetLockUnlockBang_P_03_8(PL03_8, SheetInfo_PL03_8,
                           TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);
                    }
                }
               

                // An edit in AF copies that row's AY value into AI.
                if (iCol == iColN_SheetI21)
                    PL03_8.Cells[(int)iRow - 1, iColR_SheetI21 - 1].Value = PL03_8.Cells[(int)iRow - 1, iColV_SheetI21 - 1].Value;

                if (iRow == iArrCell23[1] + 1)
                {
                    // When the I_23 summary row changes, AI is refreshed from AY for every data
                    // row. For example, with the start at row 20 and 3 rows, rows 20 to 22 are
                    // updated at Cells rows 19 to 21.
                    HTKKCMCTableInfo TableInfo8_4_1 = SheetInfo_PL03_8.Tables[0];
                    int iRowBegin = TableInfo8_4_1.Location.DataLocationTemplateRowStart;
                    for (int ii = 0; ii < TableInfo8_4_1.RowsValues.Count; ii++)
                    {
                        PL03_8.Cells[iRowBegin + ii - 1, iColR_SheetI21 - 1].Value = PL03_8.Cells[iRowBegin + ii - 1, iColV_SheetI21 - 1].Value;
                    }
                }

                // An edit in AF has already rewritten AI just above. The AM refresh from AZ
                // therefore runs after that copy for both AF and AI edits.
                if (iCol == iColN_SheetI21 || iCol == iColR_SheetI21)
                    PL03_8.Cells[(int)iRow - 1, iColS_SheetI21 - 1].Value = PL03_8.Cells[(int)iRow - 1, iColW_SheetI21 - 1].Value;

                if (iRow == iArrCell21[1] + 1 || iRow == iArrCell23[1] + 1)
                {
                    // Changing either the I_21 or the I_23 summary row refreshes AM from AZ across
                    // all data rows of the first table.
                    HTKKCMCTableInfo TableInfo8_4_1 = SheetInfo_PL03_8.Tables[0];
                    int iRowBegin = TableInfo8_4_1.Location.DataLocationTemplateRowStart;
                    for (int ii = 0; ii < TableInfo8_4_1.RowsValues.Count; ii++)
                    {
                        PL03_8.Cells[iRowBegin + ii - 1, iColS_SheetI21 - 1].Value = PL03_8.Cells[iRowBegin + ii - 1, iColW_SheetI21 - 1].Value;
                    }
                }
                // AN and AO feed the G1 and G2 figures on the declaration respectively.
                if (iCol == iColX_SheetI21)
                    TinhCtG1_TK(winFpSpread);
                if (iCol == iColY_SheetI21)
                    TinhCtG2_TK(winFpSpread);
                // Any edit in E reapplies the table-wide lock rules whatever the AR code. Because
                // this runs last, its settings are applied after the unlocks made above for codes
                // 02 and 03.
                if (iCol == iColE_SheetI21)
                    SetLockUnlockBang_P_03_8(PL03_8, SheetInfo_PL03_8,
                           TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);

            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name. Any copies already made to the
                // sheet remain.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
