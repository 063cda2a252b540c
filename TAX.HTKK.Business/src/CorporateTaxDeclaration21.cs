/*
 * Fills and locks cells of a single-sheet declaration grid when it is created. It reads four
 * checkbox cells and a few header values, and from them decides which ranges are locked and which
 * cells get copied or fixed values. AutoBindData_0 is the entry point: it first writes the
 * checkboxes and taxpayer header cells from TTinChung and PeriodInfo, then calls the helpers, each
 * of which reads those checkbox cells back from the sheet. Cell positions come either from
 * spreadsheet-style ids parsed into [column, row] index pairs, or from sheet metadata looked up by
 * XML path, whose CellTemplate indices are one-based. FinishImportXML and the validation methods
 * work on sheet 0 and colour tabs from the warning levels the caller passes in.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no state besides the cell coordinates and paths below; every method reads and writes
    /// only the sheet and metadata passed to it.
    /// </summary>
    public class CorporateTaxDeclaration21
    {
        /// <summary>
        /// Each id is parsed once when the object is built, and code below uses element [1] as the
        /// row index and element [0] as the column index into sView.Cells. C_18 and C_20 are the
        /// pair bound from TieuMucHachToanVal, and I_22 and AG_22 the pair bound from
        /// ToChucCNDNVonChuyenNhuong.
        /// </summary>
        private int[] cellCnbds = GeneralFunctions.ArrayCellId("C_18");
        private int[] cellBdgbds = GeneralFunctions.ArrayCellId("C_20");
        private int[] cellBds = GeneralFunctions.ArrayCellId("I_22");
        private int[] cellTsk = GeneralFunctions.ArrayCellId("AG_22");
        /// <summary>
        /// O_39 and O_41 bound the rows AutoBidingItem1 toggles, and are the two cells it fills
        /// from column BN of their own rows.
        /// </summary>
        private int[] cellCt4 = GeneralFunctions.ArrayCellId("O_39");
        private int[] cellCt5 = GeneralFunctions.ArrayCellId("O_41");

        /// <summary>
        /// The name cells I_74 and I_78 are toggled by AutoBidingItem2, which also writes names
        /// into them and codes into BM_74 and BM_78.
        /// </summary>
        private int[] cellCt9cTen = GeneralFunctions.ArrayCellId("I_74");
        private int[] cellCt9cMa = GeneralFunctions.ArrayCellId("BM_74");
        private int[] cellCt9bTen = GeneralFunctions.ArrayCellId("I_78");
        private int[] cellCt9bMa = GeneralFunctions.ArrayCellId("BM_78");
        private int[] cellCt9a = GeneralFunctions.ArrayCellId("I_80");

        /// <summary>
        /// Column BN and BO cells in rows 74, 78 and 80 receive the taxpayer's province, ward and
        /// address from TTinChung in AutoBindData_0.
        /// </summary>
        private int[] cellTenTinhHeader = GeneralFunctions.ArrayCellId("BN_74");
        private int[] cellMaTinhHeader = GeneralFunctions.ArrayCellId("BO_74");

        private int[] cellTenXaHeader = GeneralFunctions.ArrayCellId("BN_78");
        private int[] cellMaXaHeader = GeneralFunctions.ArrayCellId("BO_78");

        private int[] cellDiaChiHeader = GeneralFunctions.ArrayCellId("BN_80");

        /// <summary>
        /// Used with -1 as a Cells column index, so ColumnLettersToIndex is treated here as giving
        /// one-based numbers.
        /// </summary>
        private int colBN = HTKKFile.ColumnLettersToIndex("BN");
        private int colBO = HTKKFile.ColumnLettersToIndex("BO");
        /// <summary>
        /// Rows 51 through 80 form the range LockUnlockStaticRange toggles; only the row parts of
        /// these two ids are used.
        /// </summary>
        private int[] cell_item_2_static_start = GeneralFunctions.ArrayCellId("T_51");
        private int[] cell_item_2_static_end = GeneralFunctions.ArrayCellId("I_80");

        /// <summary>
        /// Paths are matched against sInfo.StaticCells. List.Find returns null when no cell has the
        /// path, and the following .CellTemplate access then throws, which the try/catch in
        /// AutoBindData_0 or FinishImportXML logs.
        /// </summary>
        private string pathCt10 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThongTinCoQuanThiHanhAn/ct10";
        private string pathCt11 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThongTinCoQuanThiHanhAn/ct11";
        private string path_item_3_static_start = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct16";
        private string path_item_3_static_end = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct23";
        private string pathCt25Ten = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct25_ten";
        private string pathCt25Ma = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct25";
        /// <summary>
        /// Bind dữ liệu khi khởi tạo tờ khai
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Only sheet 0 is handled, and the helpers below all receive this sheet's
                // metadata.
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                // Thông tin của người nộp thuế
                sView.Cells[cellTenTinhHeader[1], cellTenTinhHeader[0]].Value = TTinChung.tenTinhNNT;
                sView.Cells[cellMaTinhHeader[1], cellMaTinhHeader[0]].Value = TTinChung.maTinhNNT;
                sView.Cells[cellTenXaHeader[1], cellTenXaHeader[0]].Value = TTinChung.tenXaPhuongNNT;
                sView.Cells[cellMaXaHeader[1], cellMaXaHeader[0]].Value = TTinChung.maXaPhuongNNT;
                sView.Cells[cellDiaChiHeader[1], cellDiaChiHeader[0]].Value = TTinChung.dchiNNT;

                // Bind lại checkbox
                sView.Cells[cellCnbds[1], cellCnbds[0]].Value = (PeriodInfo.TieuMucHachToanVal == "1" ? true : false);
                sView.Cells[cellBdgbds[1], cellBdgbds[0]].Value = (PeriodInfo.TieuMucHachToanVal == "2" ? true : false);

                // Each member of a pair is set true only when its PeriodInfo value matches, so a
                // value that is neither 1 nor 2 leaves both cells unchecked. For example,
                // TieuMucHachToanVal "2" gives C_18 false and C_20 true.
                sView.Cells[cellBds[1], cellBds[0]].Value = (PeriodInfo.ToChucCNDNVonChuyenNhuong == 1 ? true : false);
                sView.Cells[cellTsk[1], cellTsk[0]].Value = (PeriodInfo.ToChucCNDNVonChuyenNhuong == 2 ? true : false);


                // Xử lý lock unlock, bind dữ liệu
                LockUnlockTenColumn(sView, sInfo);

                // The helpers re-read the checkbox cells just written, so these calls must stay
                // after the writes above. An exception in any of them, such as a path missing from
                // StaticCells, skips all the remaining calls.
                AutoBidingItem1(sView, sInfo);
                AutoBidingItem2(sView, sInfo, PeriodInfo);
                AutoBidingItem3(sView, sInfo);

                // Runs last and toggles the same ct25_ten cell as LockUnlockTenColumn, so its
                // choice of flags is the one left in place.
                SetCt24(sView, sInfo);
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm sử lý sự kiện khi thay đổi giá trị của một cell trên văn bản
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm thực hiện công việc khi bấm nút
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {

            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm thực hiện công việc sau khi import từ file XML
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCCellInfo cellCt25Ten = sInfo.StaticCells.Find(x => x.Path == pathCt25Ten);
                HTKKCMCCellInfo cellCt25Ma = sInfo.StaticCells.Find(x => x.Path == pathCt25Ma);

                // Copies the value of the ct25 code cell into the ct25_ten cell. The -1 turns the
                // one-based CellTemplate indices into Cells indices.
                sView.Cells[cellCt25Ten.CellTemplate.RowIndex - 1, cellCt25Ten.CellTemplate.ColIndex - 1].Value = sView.Cells[cellCt25Ma.CellTemplate.RowIndex - 1, cellCt25Ma.CellTemplate.ColIndex - 1].Value;
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm thực hiện validate dữ liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Validate_0 catches and logs its own exceptions, so the false return below can
                // only come from the tab loop.
                this.Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                // Each sheet tab is coloured by its level: 2 gives pink, and 1 gives yellow only
                // when the tab is currently white; a tab already yellow or pink keeps its colour.
                // Any other level gives white.
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    int sheetIndex = item.Key;
                    int levelSheet = item.Value;

                    if (levelSheet == 2)
                        winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Pink;
                    else if (levelSheet == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == System.Drawing.Color.White)
                        winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Yellow;
                    else if (levelSheet != 1)
                        winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.White;
                }

                // Returns true even when a level is 2; problems are reported only through the tab
                // colours.
                return true;
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Validate dữ liệu tờ khai
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning"></param>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                int levelSheet = 0;
                // A missing key 0 leaves levelSheet at 0, so tab 0 turns white.
                levelWarning.TryGetValue(0, out levelSheet);

                // Set lại màu tab
                if (levelSheet == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (levelSheet == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void LockUnlockStaticRange(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            // Convert.ToBoolean gives false for a null cell value, so an empty checkbox counts as
            // unchecked.
            bool value = Convert.ToBoolean(sView.Cells[cellCnbds[1], cellCnbds[0]].Value);
            List<int> listNoLoackCol = new List<int>();
            listNoLoackCol.Add(HTKKFile.ColumnLettersToIndex("E"));
            listNoLoackCol.Add(HTKKFile.ColumnLettersToIndex("I"));
            listNoLoackCol.Add(HTKKFile.ColumnLettersToIndex("Q"));

            if (value == true)
            {
                // The +1 turns the parsed row into the one-based numbering that
                // CellTemplate.RowIndex uses elsewhere in this class.
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cell_item_2_static_start[1]+1, cell_item_2_static_end[1]+1, false, false);
                GeneralFunctions.LockUnLockColsInTable(sView, sInfo.Tables[0], listNoLoackCol, false, false, false);
            }
            else
            {
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cell_item_2_static_start[1] + 1, cell_item_2_static_end[1] + 1, true, true);
                GeneralFunctions.LockUnLockColsInTable(sView, sInfo.Tables[0], listNoLoackCol, true, true, false);
            }
        }

        public void LockUnlockTenColumn(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            bool value = Convert.ToBoolean(sView.Cells[cellCnbds[1], cellCnbds[0]].Value);
            HTKKCMCCellInfo cell_ct16 = sInfo.StaticCells.Find(x => x.Path == path_item_3_static_start);
            HTKKCMCCellInfo cell_ct23 = sInfo.StaticCells.Find(x => x.Path == path_item_3_static_end);
            HTKKCMCCellInfo cellCt25Ten = sInfo.StaticCells.Find(x => x.Path == pathCt25Ten);

            // Toggles only the ct25_ten cell, keyed on the C_18 checkbox. CellTemplate indices go
            // in unchanged because LockUnLockCol takes the same one-based numbers that the +1
            // calls elsewhere produce.
            if (value == true)
            {
                GeneralFunctions.LockUnLockCol(sView, cellCt25Ten.CellTemplate.RowIndex, cellCt25Ten.CellTemplate.ColIndex, true, true);
            }
            else
            {
                GeneralFunctions.LockUnLockCol(sView, cellCt25Ten.CellTemplate.RowIndex, cellCt25Ten.CellTemplate.ColIndex, false, false);
            }
        }

        public void AutoBidingItem1(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            bool value = Convert.ToBoolean(sView.Cells[cellCnbds[1], cellCnbds[0]].Value);

            // When C_18 is checked, rows 39 to 41 are toggled with true flags, and O_39 and O_41
            // take the values held in column BN of the same rows. When it is unchecked, only the
            // flags change and existing values stay.
            if (value == true)
            {
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellCt4[1]+1, cellCt5[1]+1, true, true);
                sView.Cells[cellCt4[1], cellCt4[0]].Value = sView.Cells[cellCt4[1], colBN-1].Value;
                sView.Cells[cellCt5[1], cellCt5[0]].Value = sView.Cells[cellCt5[1], colBN-1].Value;
            }
            else
            {
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellCt4[1] + 1, cellCt5[1] + 1, false, false);
            }
        }

        public void AutoBidingItem2(SheetView sView, HTKKCMCSheetInfo sInfo, HTKKPeriodInfo PeriodInfo)
        {
            bool value = Convert.ToBoolean(sView.Cells[cellCnbds[1], cellCnbds[0]].Value);

            if (value == true)
            {
                GeneralFunctions.LockUnLockCol(sView, cellCt9cTen[1] + 1, cellCt9cTen[0] + 1, true, false);
                GeneralFunctions.LockUnLockCol(sView, cellCt9bTen[1] + 1, cellCt9bTen[0] + 1, true, false);

                // Names and codes are written only when both the province and ward names are
                // non-empty; otherwise the cells keep what they held, though their lock flags were
                // already changed.
                if (!string.IsNullOrEmpty(PeriodInfo.TenTinh) && !string.IsNullOrEmpty(PeriodInfo.TenXa))
                {
                    sView.Cells[cellCt9cTen[1], cellCt9cTen[0]].Value = PeriodInfo.TenTinh;
                    sView.Cells[cellCt9bTen[1], cellCt9bTen[0]].Value = PeriodInfo.TenXa;
                    sView.Cells[cellCt9cMa[1], cellCt9cMa[0]].Value = PeriodInfo.MaTinh;
                    sView.Cells[cellCt9bMa[1], cellCt9bMa[0]].Value = PeriodInfo.MaXa;
                }
            }
            else
            {
                GeneralFunctions.LockUnLockCol(sView, cellCt9cTen[1] + 1, cellCt9cTen[0] + 1, false, false);
                GeneralFunctions.LockUnLockCol(sView, cellCt9bTen[1] + 1, cellCt9bTen[0] + 1, false, false);
            }
        }

        public void AutoBidingItem3(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            // Keyed on C_20, not C_18. When it is unchecked nothing is changed, not even a lock
            // state.
            bool value = Convert.ToBoolean(sView.Cells[cellBdgbds[1], cellBdgbds[0]].Value);
            HTKKCMCCellInfo cell_ct10 = sInfo.StaticCells.Find(x => x.Path == pathCt10);
            HTKKCMCCellInfo cell_ct11 = sInfo.StaticCells.Find(x => x.Path == pathCt11);
            
            if (value == true)
            {
                // ct10 and ct11 each take the value from column BN of their own row, the same copy
                // pattern AutoBidingItem1 uses.
                sView.Cells[cell_ct10.CellTemplate.RowIndex - 1, cell_ct10.CellTemplate.ColIndex - 1].Value = sView.Cells[cell_ct10.CellTemplate.RowIndex - 1, colBN - 1].Value;
                sView.Cells[cell_ct11.CellTemplate.RowIndex - 1, cell_ct11.CellTemplate.ColIndex - 1].Value = sView.Cells[cell_ct11.CellTemplate.RowIndex - 1, colBN - 1].Value;
            }
        }

        public void SetCt24(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            HTKKCMCCellInfo cellCt25Ten = sInfo.StaticCells.Find(x => x.Path == pathCt25Ten);
            HTKKCMCCellInfo cellCt25Ma = sInfo.StaticCells.Find(x => x.Path == pathCt25Ma);

            // bds holds the C_18 checkbox, bdgbds C_20 and status_30_32 I_22.
            bool bds = Convert.ToBoolean(sView.Cells[cellCnbds[1], cellCnbds[0]].Value);
            bool bdgbds = Convert.ToBoolean(sView.Cells[cellBdgbds[1], cellBdgbds[0]].Value);
            bool status_30_32 = Convert.ToBoolean(sView.Cells[cellBds[1], cellBds[0]].Value);
            bool col43_32 = Convert.ToBoolean(sView.Cells[cellTsk[1], cellTsk[0]].Value);


            // The lock-and-write happens when C_18 is checked, or when C_20 and I_22 are both
            // checked. For example, C_18 false, C_20 true and I_22 false falls to the else branch,
            // which only toggles the lock and leaves both cells' values unchanged.
            if (bds == true)
            {
                GeneralFunctions.LockUnLockCol(sView, cellCt25Ten.CellTemplate.RowIndex, cellCt25Ten.CellTemplate.ColIndex, true, true);
                // The name cell and the code cell both receive the literal "20".
                sView.Cells[cellCt25Ten.CellTemplate.RowIndex - 1, cellCt25Ten.CellTemplate.ColIndex - 1].Value = "20";
                sView.Cells[cellCt25Ma.CellTemplate.RowIndex - 1, cellCt25Ma.CellTemplate.ColIndex - 1].Value = "20";
            }
            else if ((bdgbds == true && status_30_32 == true))
            {
                GeneralFunctions.LockUnLockCol(sView, cellCt25Ten.CellTemplate.RowIndex, cellCt25Ten.CellTemplate.ColIndex, true, true);
                sView.Cells[cellCt25Ten.CellTemplate.RowIndex - 1, cellCt25Ten.CellTemplate.ColIndex - 1].Value = "20";
                sView.Cells[cellCt25Ma.CellTemplate.RowIndex - 1, cellCt25Ma.CellTemplate.ColIndex - 1].Value = "20";
            }
            else
            {
                GeneralFunctions.LockUnLockCol(sView, cellCt25Ten.CellTemplate.RowIndex, cellCt25Ten.CellTemplate.ColIndex, false, false);

            }
        }
    }
}
