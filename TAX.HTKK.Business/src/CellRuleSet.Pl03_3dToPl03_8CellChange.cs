using System;
using System.Reflection;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CellRuleSet
    {
        #region Cell Changed

        /// <summary>
        /// Su kien Cell Change cho PL03-3d
        /// </summary>
        public void CellChange_8(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The sheet and its layout info are taken with the same index, idxPL03_3d, so the
                // cells and their templates describe the same appendix.
                SheetView sheet = winFpSpread.Sheets[idxPL03_3d];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_3d];

                #region Khai bao col

                int colP = HTKKFile.ColumnLettersToIndex("P");
                int colQ = HTKKFile.ColumnLettersToIndex("Q");
                int colR = HTKKFile.ColumnLettersToIndex("R");
                // Cot U - Nam
                int colU = HTKKFile.ColumnLettersToIndex("U");

                int colAF = HTKKFile.ColumnLettersToIndex("AF");
                int colAG = HTKKFile.ColumnLettersToIndex("AG");
                int colBA = HTKKFile.ColumnLettersToIndex("BA");
                int colBB = HTKKFile.ColumnLettersToIndex("BB");
                int colBC = HTKKFile.ColumnLettersToIndex("BC");
                // Cot AL
                int colAL = HTKKFile.ColumnLettersToIndex("AL");
                int colAQ = HTKKFile.ColumnLettersToIndex("AQ");
                int colK = HTKKFile.ColumnLettersToIndex("K");
                // Cot AW - MST cuc thue quan ly
                int colAW = HTKKFile.ColumnLettersToIndex("AW");

                #endregion

                // iRow and iCol are 1-based, but Cells is 0-based, so every cell access subtracts
                // 1. Editing P, Q, R or U refreshes AF from the value held in BB on the same row.
                if (iCol == colP || iCol == colQ || iCol == colR || iCol == colU)
                    sheet.Cells[(int)iRow - 1, colAF - 1].Value = sheet.Cells[(int)iRow - 1, colBB - 1].Value;

                // This copy must stay after the AF copy. AF is one of its triggers, so an edit to
                // P, Q, R or U refreshes AF first and then AG. For example, editing Q on row 12
                // copies BB12 into AF12, then BA12 into AG12.
                if (iCol == colP || iCol == colQ || iCol == colR || iCol == colU || iCol == colAF)
                    sheet.Cells[(int)iRow - 1, colAG - 1].Value = sheet.Cells[(int)iRow - 1, colBA - 1].Value;

                // AG is rewritten from BA even when the user typed into AG itself, so a manual AG
                // entry does not survive.
                if (iCol == colAG || iCol == colAL)
                {
                    sheet.Cells[(int)iRow - 1, colAG - 1].Value = sheet.Cells[(int)iRow - 1, colBA - 1].Value;
                }

                // Each table is handled on its own. Find returns null when a header path is
                // missing. Reading CellTemplate on that null throws, and the catch below then
                // skips every later table and all the totals.
                for (int j = 0; j < sheetInfo.Tables.Count; j++)
                {
                    #region Khai bao

                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[j];

                    // Cot uuDai_ten - Ten uu dai
                    HTKKCMCCellInfo cell_uuDai_ten = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ten"));
                    // Cot uuDai_ma - Ma uu dai
                    HTKKCMCCellInfo cell_uuDai_ma = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));
                    // Cot pathCucThue23 - Cơ quan thuế trực tiếp quản lý của ĐTNT CTP/ĐTNT/
                    HTKKCMCCellInfo cell_pathCucThue23 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));
                    // Cot pathMaCucThue23 - Mã số thuế Cơ quan thuế trực tiếp quản lý của ĐTNT CTP/ĐTNT/
                    HTKKCMCCellInfo cell_pathMaCucThue23 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("pathMaCucThue23"));

                    // Cot ct10a_ten - Ten doanh nghiep khac 10a
                    HTKKCMCCellInfo cell_ct10a_ten = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct10a_ten"));
                    // Cot ct10a_ma - MST doanh nghiep khac 10a
                    HTKKCMCCellInfo cell_ct10a_ma = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct10a_ma"));
                    // Cot ct09c_ten - Tên dự án đầu tư mới 09c
                    HTKKCMCCellInfo cell_ct09c_ten = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ten"));
                    // Cot ct09c_ma- Ma dự án đầu tư mới 09c
                    HTKKCMCCellInfo cell_ct09c_ma = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ma"));
                    // Cot ct09b_ten - Ten dự án đầu tư mới 09b
                    HTKKCMCCellInfo cell_ct09b_ten = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ten"));
                    // Cot ct09b_ma - Ma dự án đầu tư mới 09b
                    HTKKCMCCellInfo cell_ct09b_ma = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ma"));
                    // Cot ct09a_ten - Ten dự án đầu tư mới 09a
                    HTKKCMCCellInfo cell_ct09a_ten = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ten"));
                    // Cot ct09a_ma - Ma dự án đầu tư mới 09a
                    HTKKCMCCellInfo cell_ct09a_ma = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ma"));
                    // Cot ct10
                    HTKKCMCCellInfo cell_ct10 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct10"));
                    // Cot ct11
                    HTKKCMCCellInfo cell_ct11 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct11"));
                    // Cot ct12
                    HTKKCMCCellInfo cell_ct12 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct12"));
                    // Cot ct13
                    HTKKCMCCellInfo cell_ct13 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct13"));
                    // Cot ct14
                    HTKKCMCCellInfo cell_ct14 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct14"));
                    #endregion
                    // Cot ct14
                    if (iRow == cell_ct12.CellTemplate.RowIndex || iRow == cell_ct13.CellTemplate.RowIndex)
                    {
                        sheet.Cells[cell_ct14.CellTemplate.RowIndex - 1, cell_ct14.CellTemplate.ColIndex - 1].Value = sheet.Cells[cell_ct14.CellTemplate.RowIndex - 1, colAW - 1].Value;
                    }

                    #region Khai bao bien
                    // Cot dn_chuyenGiao
                    HTKKCMCCellInfo cell_ndn = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("dn_chuyenGiao"));
                    // Cot dn_khoaHocCN
                    HTKKCMCCellInfo cell_ndo = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("dn_khoaHocCN"));
                    // Convert.ToBoolean turns a null cell into false but throws on text that is
                    // not a boolean.
                    bool isDN = Convert.ToBoolean(sheet.Cells[cell_ndn.CellTemplate.RowIndex - 1, cell_ndn.CellTemplate.ColIndex - 1].Value);
                    bool isDS = Convert.ToBoolean(sheet.Cells[cell_ndo.CellTemplate.RowIndex - 1, cell_ndo.CellTemplate.ColIndex - 1].Value);

                    // The two flags are read from both checkbox rows before either branch runs, so
                    // each branch sees the state as of this change.
                    if (iRow == cell_ndn.CellTemplate.RowIndex)
                    {
                        if (isDN)
                        {
                            // When dn_chuyenGiao is ticked, ct13 is forced to 50 and the
                            // ct10..ct12 range and ct14 get the flag pair false, false. When it is
                            // cleared, ct13 goes to 0 and they get true, true, so the two branches
                            // always mirror each other.
                            sheet.Cells[cell_ct13.CellTemplate.RowIndex - 1, cell_ct13.CellTemplate.ColIndex - 1].Value = 50;

                            LockUnlockTrong1Khoang(sheet, tableInfo, cell_ct10, cell_ct12, null, false, false);
                            GeneralFunctions.LockUnLockCol(sheet, cell_ct14.CellTemplate.RowIndex, cell_ct14.CellTemplate.ColIndex, false, false);
                        }
                        else if (isDN.Equals(false))
                        {
                            sheet.Cells[cell_ct13.CellTemplate.RowIndex - 1, cell_ct13.CellTemplate.ColIndex - 1].Value = 0;

                            LockUnlockTrong1Khoang(sheet, tableInfo, cell_ct10, cell_ct12, null, true, true);
                            GeneralFunctions.LockUnLockCol(sheet, cell_ct14.CellTemplate.RowIndex, cell_ct14.CellTemplate.ColIndex, true, true);
                        }
                    }

                    // Doanh nghiep khoa hoc cong nghe
                    if (iRow == cell_ndo.CellTemplate.RowIndex)
                    {
                        if (isDS)
                        {
                            // The range here runs from ct10 to the ct18 cell found by
                            // cell_ndm_Find, with dn_khoaHocCN passed as the extra cell. The flag
                            // pair again mirrors the unticked branch.
                            LockUnlockTrong1Khoang(sheet, tableInfo, cell_ct10, cell_ndm_Find(tableInfo), cell_ndo, false, false);
                        }
                        else
                        {
                            LockUnlockTrong1Khoang(sheet, tableInfo, cell_ct10, cell_ndm_Find(tableInfo), cell_ndo, true, true);
                        }
                    }
                    // Cot ct14
                    if (iRow == cell_ct14.CellTemplate.RowIndex)
                    {
                        // The recalculation uses the _ToKhaiInfo field rather than the ToKhaiInfo
                        // parameter, and sheet 0 is the main declaration.
                        TinhCtC13_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                    }
                    #endregion
                    // Cot ct10, ct11
                    if (iRow == cell_ct10.CellTemplate.RowIndex || iRow == cell_ct11.CellTemplate.RowIndex)
                        sheet.Cells[cell_ct12.CellTemplate.RowIndex - 1, cell_ct12.CellTemplate.ColIndex - 1].Value = sheet.Cells[cell_ct12.CellTemplate.RowIndex - 1, colBA - 1].Value;

                    #region Co quan thue
                    #region khai bao
                    // Cot mst - Cơ quan thuế
                    HTKKCMCCellInfo cell_mst = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct15"));
                    // Cot nam - Cơ quan thuế
                    HTKKCMCCellInfo cell_nam = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct16"));
                    // Cot ndl - Cơ quan thuế
                    HTKKCMCCellInfo cell_ndl = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct17"));
                    #endregion

                    // Editing ct15 or ct16 refreshes ct17 from the colBC column of ct17's row.
                    if (iRow == cell_mst.CellTemplate.RowIndex || iRow == cell_nam.CellTemplate.RowIndex)
                        sheet.Cells[cell_ndl.CellTemplate.RowIndex - 1, cell_ndl.CellTemplate.ColIndex - 1].Value = sheet.Cells[cell_ndl.CellTemplate.RowIndex - 1, colBC - 1].Value;

                    #endregion
                    // These reads come after the copies above, so they see the values this change
                    // just wrote. The code of the incentive is not trimmed, so the comparison with
                    // UU_DAI_KHAC_TINH below needs an exact text match.
                    string teuuDai = sheet.Cells[cell_uuDai_ma.CellTemplate.RowIndex - 1, cell_uuDai_ma.CellTemplate.ColIndex - 1].Text;
                    string cqKhong = sheet.Cells[cell_pathCucThue23.CellTemplate.RowIndex - 1, cell_pathCucThue23.CellTemplate.ColIndex - 1].Text.Trim();
                    string maCqKhong = sheet.Cells[cell_pathMaCucThue23.CellTemplate.RowIndex - 1, cell_pathMaCucThue23.CellTemplate.ColIndex - 1].Text.Trim();
                    string ten0605Khong = sheet.Cells[cell_ct10a_ten.CellTemplate.RowIndex - 1, cell_ct10a_ten.CellTemplate.ColIndex - 1].Text.Trim();
                    string matKhong = sheet.Cells[cell_ct10a_ma.CellTemplate.RowIndex - 1, cell_ct10a_ma.CellTemplate.ColIndex - 1].Text.Trim();

                    // Cot uuDai_ten - Ten uu dai va pathCucThue23 - Co quan thue
                    if (iRow == cell_uuDai_ten.CellTemplate.RowIndex || iRow == cell_pathCucThue23.CellTemplate.RowIndex)
                    {
                        // Only an exact match with UU_DAI_KHAC_TINH passes true. Any other code,
                        // including an empty one, passes false.
                        LockTinhCQT(teuuDai == UU_DAI_KHAC_TINH ? true : false,
                            sheet, cell_ct09c_ten, cell_ct09c_ma, cell_ct09b_ten, cell_ct09b_ma, cell_ct09a_ten, cell_ct09a_ma, null, cell_pathCucThue23, cell_ct10a_ten);
                        LockUnlockMucBUuDaiCungTinh_PL03_3d(sheet, sheetInfo);
                    }

                    // Cot pathCucThue23 - Co quan thue
                    if (iRow == cell_pathCucThue23.CellTemplate.RowIndex)
                    {
                        // voi uu dai khac tinh, se kiem tra voi dong 0605
                        if (iCol == cell_pathCucThue23.CellTemplate.ColIndex)
                        {
                            // A new tax office choice clears the 10a tax code. matKhong is read
                            // again here so that later logic sees the cleared value and not the
                            // one read above.
                            GeneralFunctions.LockUnLockCol(sheet, cell_ct10a_ten.CellTemplate.RowIndex, cell_ct10a_ten.CellTemplate.ColIndex, false, true);
                            sheet.Cells[cell_ct10a_ma.CellTemplate.RowIndex - 1, cell_ct10a_ma.CellTemplate.ColIndex - 1].Text = "";
                            matKhong = sheet.Cells[cell_ct10a_ma.CellTemplate.RowIndex - 1, cell_ct10a_ma.CellTemplate.ColIndex - 1].Text.Trim();
                        }
                        // When the change is on the pathCucThue23 row, this call also runs again
                        // at the end of the loop body. That later run repeats the copy after
                        // TinhLaiCQTTheoUuDai_PL03_3D has recalculated the tax office.
                        UpdateCacHangSauLuonGiongHangTruoc_PL03_3d(winFpSpread, ToKhaiInfo);
                    }

                    // This runs for every table on every change, whatever row or column was
                    // edited.
                    TinhLaiCQTTheoUuDai_PL03_3D(sheet, TTinChung, PeriodInfo, tableInfo);
                    if (iRow == cell_uuDai_ten.CellTemplate.RowIndex || iRow == cell_pathCucThue23.CellTemplate.RowIndex)
                    {
                        UpdateCacHangSauLuonGiongHangTruoc_PL03_3d(winFpSpread, ToKhaiInfo);
                    }
                }

                // Ct16 thue TNDN doanh nghiep cung ung hang hoa
                if (iCol == colK || iCol == colP || iCol == colQ || iCol == colR || iCol == colU || iCol == colAF || iCol == colAG || iCol == colAL)
                {
                    TinhCt16PL03_3d(sheet, sheetInfo);
                }
                if (iCol == colP || iCol == colQ || iCol == colR || iCol == colU || iCol == colAF || iCol == colAG || iCol == colAL)
                    TinhCtC12_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);

                if (iCol == colP || iCol == colQ || iCol == colR || iCol == colU || iCol == colAF || iCol == colAG || iCol == colAL)
                    TinhCtC13_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);

                // && binds tighter than ||, so this means K, or any column from P through AQ
                // inclusive. That range also takes in columns that trigger nothing else here.
                if (iCol == colK || iCol >= colP && iCol <= colAQ)
                {
                    TinhCtE1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed. Any cells already written before the failure
                // stay changed, and the totals after it are not recalculated.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        // Cot ndm - Cơ quan thuế
        private static HTKKCMCCellInfo cell_ndm_Find(HTKKCMCTableInfo tableInfo)
        {
            // Looked up again on each call, so the result is null when a table has no ct18 header
            // cell.
            return tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct18"));
        }

        public void CellChange_9(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                #region Khai bao
                // Cot AL - Doanh so
                int colAL = HTKKFile.ColumnLettersToIndex("AL");
                #endregion

                // A change in AL re-totals C16 on the main sheet before E1 is recalculated, in
                // that order.
                if (iCol == colAL)
                {
                    TongHopCtC16_TK(winFpSpread.Sheets[0], _ToKhaiInfo.SheetInfos[0]);
                    TinhCtE1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void HandleEmptyCellChange(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_10(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                #region Khai bao
                // cot E - thu do lan 1 co quan thue
                int colE = HTKKFile.ColumnLettersToIndex("E");

                int rowE_30 = GeneralFunctions.ArrayCellId("E_30")[1];
                #endregion

                // Only column E changes on rows up to rowE_30 + 1 trigger the B15/D2 totals.
                if (iCol == colE && iRow <= rowE_30 + 1)
                {
                    #region Sua B15 - tổng hợp ngày 09/01/2013
                    TongHopCtB15_TK(winFpSpread.Sheets[0]);
                    #endregion

                    TongHopCtD2_TK(winFpSpread.Sheets[0],_ToKhaiInfo.SheetInfos[0]);
                    // The general lock pass runs before LockUnLockC3bTK, so the C_3b state it sets
                    // is the last one applied and is not overwritten.
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);

                    //ngay 28/05/2013, them code lock unlock C_3b_tk
                    LockUnLockC3bTK(winFpSpread.Sheets[0],ToKhaiInfo.SheetInfos[0]);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_11(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

                // Element 1 of the id array is compared after adding 1, which matches it against
                // the 1-based iRow.
                int[] ArrayCellId_N_12 = GeneralFunctions.ArrayCellId("N_12");

                if (iRow == ArrayCellId_N_12[1] + 1)
                {
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
               }

                // cot X - x,y,z bang E_6
                int colX = HTKKFile.ColumnLettersToIndex("X");

                // cot Z - x,y,z bang E_6
                int colZ = HTKKFile.ColumnLettersToIndex("Z");

                // cot AA - x,y,z bang E_6
                int colAA = HTKKFile.ColumnLettersToIndex("AA");

                // cot AC - tong x+y+z bang E_6
                int colAC = HTKKFile.ColumnLettersToIndex("AC");

                // cot AD - tong x+y+z bang E_6
                int colAD = HTKKFile.ColumnLettersToIndex("AD");

                if (iCol == colX || iCol == colZ || iCol == colAA || iCol == colAC || iCol == colAD)
                {
                    // E6 is totalled before E5 is recalculated, and this order is kept on every
                    // trigger column.
                    TongHopCtE6_TK(winFpSpread.Sheets[0],_ToKhaiInfo.SheetInfos[0]);
                    TinhCtE5_TK(winFpSpread.Sheets[0],_ToKhaiInfo.SheetInfos[0]);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Su kien Cell Change cho PL03-8
        /// </summary>
        public void CellChange_12(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[idxPL03_8];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_8];

                int[] arrCell_I_21 = GeneralFunctions.ArrayCellId("I_21"); // Hàng Tổng
                int[] arrCell_I_23 = GeneralFunctions.ArrayCellId("I_23"); // Hàng tổng hợp
                #region Khai báo col tren Sheet
                // Cot U hang J - Mã hồ sơ khai GTGT của đơn vị trực tiếp quản lý
                int colU = HTKKFile.ColumnLettersToIndex("P");
                // Cot Y hang AD - Tên ngành nghề co doanh so khong thich hop
                int colY = HTKKFile.ColumnLettersToIndex("T");
                // Cot U hang AJ - MST cua dv co quan co doanh so khong thich hop
                int colU_AJ = HTKKFile.ColumnLettersToIndex("R");
                // Cot AE - Nam
                int colAE = HTKKFile.ColumnLettersToIndex("AA");
                // Cot BE - Ten doanh nghiep CUNG UNG
                int col_BE = HTKKFile.ColumnLettersToIndex("BA");
                // Cot B - Ngành nghề sx kinh doanh DTDA và CƯTT
                int colB = HTKKFile.ColumnLettersToIndex("AS");
                // Cot AB - Doanh so CUNG UNG
                int colAB_CungUng = HTKKFile.ColumnLettersToIndex("AF");
                // Cot AE - Doanh so
                int colAE_CungUng = HTKKFile.ColumnLettersToIndex("AI");
                // Cot AH - Tong doanh so cung ung
                int colAH = HTKKFile.ColumnLettersToIndex("AY");
                // Cot AI_Doanhso - DOANH SỐ thực hiện giao dịch
                int colAI_Doanhso = HTKKFile.ColumnLettersToIndex("AM");
                // Cot AI_Tongdoanhso - TỔNG DOANH SỐ mua sản phẩm phụ trợ, linh kiện, bán thành phẩm của cơ sở SXLR
                int colAI_Tongdoanhso = HTKKFile.ColumnLettersToIndex("AZ");
                // Cot AL - Doanh số thực hiện giao dịch
                int colAL = HTKKFile.ColumnLettersToIndex("AN");
                // Cot AM - TỔNG DOANH SỐ mua sản phẩm phụ trợ, linh kiện, bán thành phẩm của cơ sở SXLR
                int colAM = HTKKFile.ColumnLettersToIndex("AO");


                int colE = HTKKFile.ColumnLettersToIndex("E");
                int colAF = HTKKFile.ColumnLettersToIndex("AR");
                #endregion

                // The row code is read from the trimmed text of column AR, so padded codes such as
                // " 01" still match.
                string dong = sheet.Cells[(int)iRow - 1, colAF - 1].Text.Trim();

                // Cot E
                if (dong == "01" && iCol == colE)
                {
                    // For row 01 the taxpayer's own tax code is written into the row, that cell
                    // gets the flag pair true, false, and the province-dependent cells are reset
                    // from the taxpayer's tax offices.
                    sheet.Cells[(int)iRow - 1, colU - 1].Value = TTinChung.mst;

                    GeneralFunctions.LockUnLockCol(sheet, (int)iRow, colU, true, false);

                    ThayDoiTinhTheoCQTDangBang(TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy, sheet, sheetInfo, colU_AJ, colB, colY, col_BE, (int)iRow, false);
                }

                // Rows 02 and 03 get the opposite flags on the same three cells whenever E is
                // edited. The whole table's lock state is rechecked only when the tax-code column
                // changes.
                if (dong == "02" || dong == "03")
                {
                    if (iCol == colE)
                    {
                        GeneralFunctions.LockUnLockCol(sheet, (int)iRow, colU, false, true);

                        GeneralFunctions.LockUnLockCol(sheet, (int)iRow, colU_AJ, false, true);

                        GeneralFunctions.LockUnLockCol(sheet, (int)iRow, colAE, false, true);
                    }

                    if (iCol == colU_AJ)
                        SetLockUnlockBang_P_03_8(sheet, sheetInfo, TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);
                }

                // Doanh so = Tong doanh so cung ung
                if (iCol == colAB_CungUng)
                    sheet.Cells[(int)iRow - 1, colAE_CungUng - 1].Value = sheet.Cells[(int)iRow - 1, colAH - 1].Value;

                // A change on the summary row I_23 repeats that copy for every data row. Rows
                // start at DataLocationTemplateRowStart (1-based) and there are RowsValues.Count
                // of them, so an empty table copies nothing. For example, a start of 20 with 3
                // rows writes rows 20 to 22.
                if (iRow == arrCell_I_23[1] + 1)
                {
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                    int iRow_QuyA1 = tableInfo.Location.DataLocationTemplateRowStart;

                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        // Doanh so = Tong doanh so cung ung
                        sheet.Cells[iRow_QuyA1 + i - 1, colAE_CungUng - 1].Value = sheet.Cells[iRow_QuyA1 + i - 1, colAH - 1].Value;
                    }
                }

                // Cot AI_Doanhso = AI_Tongdoanhso
                if (iCol == colAB_CungUng || iCol == colAE_CungUng)
                    sheet.Cells[(int)iRow - 1, colAI_Doanhso - 1].Value = sheet.Cells[(int)iRow - 1, colAI_Tongdoanhso - 1].Value;

                // Copy các giá trị cột AI_Tongdoanhso sang AI_Doanhso cho các dòng của bảng
                if (iRow == arrCell_I_21[1] + 1 || iRow == arrCell_I_23[1] + 1)
                {
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                    int iRow_QuyA1 = tableInfo.Location.DataLocationTemplateRowStart;

                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        // Cot AI_Doanhso = AI_Tongdoanhso
                        sheet.Cells[iRow_QuyA1 + i - 1, colAI_Doanhso - 1].Value = sheet.Cells[iRow_QuyA1 + i - 1, colAI_Tongdoanhso - 1].Value;
                    }
                }


                if (iCol == colAL)
                    TinhCtG1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);

                // Cot AM
                if (iCol == colAM)
                    TinhCtG2_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);

                // The table-wide lock pass for column E runs last, after the row 01, 02 and 03
                // handling, so its result is the one that stays.
                if (iCol == colE)
                    SetLockUnlockBang_P_03_8(sheet, sheetInfo, TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion  Cell Changed
    }
}
