/*
 * Fills and validates the first sheet of a Spread-based declaration form. The sheet's own checkbox
 * cells decide which fields are filled, locked or unlocked. AutoBindData_0 writes taxpayer values
 * into spare cells in columns BN and BO. It sets the four checkbox cells from PeriodInfo, then
 * runs the lock and fill helpers, which read those checkboxes back from the sheet. FinishImportXML
 * adjusts the ct25 fields after an XML load. isValidDuLieuTK runs Validate_0, which checks cell
 * O_41 and records a 0/1/2 severity per sheet in levelWarning. It then colours the sheet tabs from
 * that severity.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.XPath;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;

namespace TAX.HTKK.Business
{
    public class CorporateTaxDeclarationBinder
    {
        /// <summary>
        /// Each cell id is a string of column letters, an underscore and a row number. In every use
        /// of ArrayCellId's array, [1] is the row and [0] the column. They index Cells directly,
        /// and one is added before they are passed to GeneralFunctions helpers.
        /// </summary>
        private int[] cellCnbds = GeneralFunctions.ArrayCellId("C_18");
        private int[] cellBdgbds = GeneralFunctions.ArrayCellId("C_20");
        private int[] cellBds = GeneralFunctions.ArrayCellId("I_16");
        private int[] cellTsk = GeneralFunctions.ArrayCellId("AG_16");

        private int[] cellCt4 = GeneralFunctions.ArrayCellId("O_39");
        private int[] cellCt5 = GeneralFunctions.ArrayCellId("O_41");

        private int[] cellCt9cTen = GeneralFunctions.ArrayCellId("I_74");
        private int[] cellCt9cMa = GeneralFunctions.ArrayCellId("BM_74");

        private int[] cellCt9bTen = GeneralFunctions.ArrayCellId("I_78");
        private int[] cellCt9bMa = GeneralFunctions.ArrayCellId("BM_78");

        private int[] cellCt9a = GeneralFunctions.ArrayCellId("I_80");


        /// <summary>
        /// These spare cells in columns BN and BO receive the taxpayer's province, ward and address
        /// in AutoBindData_0.
        /// </summary>
        private int[] cellTenTinhHeader = GeneralFunctions.ArrayCellId("BN_74");
        private int[] cellMaTinhHeader = GeneralFunctions.ArrayCellId("BO_74");

        private int[] cellTenXaHeader = GeneralFunctions.ArrayCellId("BN_78");
        private int[] cellMaXaHeader = GeneralFunctions.ArrayCellId("BO_78");

        private int[] cellDiaChiHeader = GeneralFunctions.ArrayCellId("BN_80");

        /// <summary>
        /// ColumnLettersToIndex is offset by one from Cells indexing, which is why every read
        /// through colBN subtracts one.
        /// </summary>
        private int colBN = HTKKFile.ColumnLettersToIndex("BN");
        private int colBO = HTKKFile.ColumnLettersToIndex("BO");

        /// <summary>
        /// These two ids are used only for their rows, which bound the static row range that
        /// LockUnlockItem2Columns locks or unlocks.
        /// </summary>
        private int[] cell_item_2_static_start = GeneralFunctions.ArrayCellId("T_51");
        private int[] cell_item_2_static_end = GeneralFunctions.ArrayCellId("I_80");


        /// <summary>
        /// These paths are matched against HTKKCMCCellInfo.Path in sInfo.StaticCells to locate
        /// template cells. CellTemplate indexes are offset by one from Cells indexing.
        /// </summary>
        private string pathCt10 = @"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThongTinCoQuanBanDauGia/ct10";
        private string pathCt11 = @"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThongTinCoQuanBanDauGia/ct11";

        private string path_item_3_static_start = @"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct16";
        private string path_item_3_static_end = @"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct23";

        private string pathCt25Ten = @"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct25_ten";
        private string pathCt25Ma = @"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct25";

        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Only the first sheet and its first sheet info are used.
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                //set data de tu dong bind du
                sView.Cells[cellTenTinhHeader[1], cellTenTinhHeader[0]].Value = TTinChung.tenTinhNNT;
                sView.Cells[cellMaTinhHeader[1], cellMaTinhHeader[0]].Value = TTinChung.maTinhNNT;

                sView.Cells[cellTenXaHeader[1], cellTenXaHeader[0]].Value = TTinChung.tenXaPhuongNNT;
                sView.Cells[cellMaXaHeader[1], cellMaXaHeader[0]].Value = TTinChung.maXaPhuongNNT;

                sView.Cells[cellDiaChiHeader[1], cellDiaChiHeader[0]].Value = TTinChung.dchiNNT;

                // ToChucCNDNVonChuyenNhuong selects one of the two checkboxes. For example, 1
                // checks C_18 and clears C_20, 2 does the reverse, and any other value clears
                // both. TieuMucHachToanVal picks I_16 or AG_16 in the same way, by the strings "1"
                // and "2".
                sView.Cells[cellCnbds[1], cellCnbds[0]].Value = (PeriodInfo.ToChucCNDNVonChuyenNhuong == 1) ? true : false;
                sView.Cells[cellBdgbds[1], cellBdgbds[0]].Value = (PeriodInfo.ToChucCNDNVonChuyenNhuong == 2) ? true : false;

                sView.Cells[cellBds[1], cellBds[0]].Value = (PeriodInfo.TieuMucHachToanVal == "1") ? true : false;
                sView.Cells[cellTsk[1], cellTsk[0]].Value = (PeriodInfo.TieuMucHachToanVal == "2") ? true : false;

                // The checkbox cells must be written first, because each helper below reads them
                // back from the sheet. SetCt24 runs last because it combines all four checkboxes.
                LockUnlockCt25NameColumn(sView, sInfo);
                AutoBidingItem1(sView, sInfo);
                AutoBidingItem2(sView, sInfo, PeriodInfo);
                AutoBidingItem3(sView, sInfo);

                SetCt24(sView, sInfo);
            }
            catch (Exception ex)
            {
                // Any exception, such as a path that Find does not match, is logged here. The
                // helper calls after the failing one are then skipped.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #region Event Sự kiện.

        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        //xu ly cac du lieu sau khi load xml
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                // If either path is missing, Find returns null and the dereference below throws
                // into the catch, which only logs.
                HTKKCMCCellInfo cellCT25_TEN = sInfo.StaticCells.Find(x => x.Path == pathCt25Ten);
                HTKKCMCCellInfo cellCT25_MA = sInfo.StaticCells.Find(x => x.Path == pathCt25Ma);
                
                // After an XML load, the ct25 name cell is overwritten with whatever the ct25 code
                // cell holds.
                sView.Cells[cellCT25_TEN.CellTemplate.RowIndex - 1, cellCT25_TEN.CellTemplate.ColIndex - 1].Value =
                    sView.Cells[cellCT25_MA.CellTemplate.RowIndex - 1, cellCT25_MA.CellTemplate.ColIndex - 1].Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Check dữ liệu.
        /// </summary>
        /// <param name="winFpSpread">Control Spread</param>
        /// <param name="ToKhaiInfo">ToKhaiInfo</param>
        /// <param name="TTinChung">TTinChung</param>
        /// <param name="PeriodInfo">PeriodInfo</param>
        /// <param name="HeaderInfo">HeaderInfo</param>
        /// <param name="levelWarning">Số lỗi từng sheet</param>
        /// <returns>Thành công - True; Có ngoại lệ - False</returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Validate_0 catches and logs its own exceptions. This method therefore returns
                // false only when the tab colouring below throws.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    int sheetIndex = item.Key;
                    int level = item.Value;
                    // Yellow is applied only when the tab is still white, so a pink tab set by the
                    // validation above is not downgraded. Any other level resets the tab to white.
                    if (level == 2) winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                    else if (level == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White) winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                    else if (level != 1) winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
                }

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Hàm validate.
        /// </summary>
        /// <param name="winFpSpread">Control Spread</param>
        /// <param name="ToKhaiInfo">ToKhaiInfo</param>
        /// <param name="TTinChung">TTinChung</param>
        /// <param name="PeriodInfo">PeriodInfo</param>
        /// <param name="levelWarning">Số lỗi từng sheet</param>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Level 0 means no error, 1 means a warning (yellow tab) and 2 means an error
                // (pink tab).
                SheetView sView = winFpSpread.Sheets[0];

                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                int level = 0;
                // The level starts from the value already stored for sheet 0, or 0 if there is
                // none. The check below can only raise it, so an earlier 2 survives even when O_41
                // is valid.
                levelWarning.TryGetValue(0, out level);

                // Both messages are read from rows 16 and 18, column E, of the last sheet. They
                // are the empty-value message and the invalid-value message.
                string labelCheckVat = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[16, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string labelCheckVatValue = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[18, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                #region IA.
                int[] rowColCT41 = GeneralFunctions.ArrayCellId("O_41");
                // The previous marker is removed first, so a value that has been corrected loses
                // its pink background on this pass.
                HTKKFile.RemoveValidate(sView, rowColCT41[1], rowColCT41[0], false);
                string ct41 = sView.Cells[rowColCT41[1], rowColCT41[0]].Text.Trim();

                if (string.IsNullOrEmpty(ct41))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, rowColCT41[1], rowColCT41[0], labelCheckVat, 0);
                    level = 2;
                }
                // The two checks exclude each other. An empty value gets the first message, and a
                // non-empty value failing CheckMaSoThue gets the second.
                if (!string.IsNullOrEmpty(ct41) && !ValidateBase.CheckMaSoThue(ct41))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, rowColCT41[1], rowColCT41[0], labelCheckVatValue, 0);
                    level = 2;
                }
                #endregion

                // The local level is written back to levelWarning so the caller keeps the result.
                levelWarning[0] = level;
                if (level == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region DATA SOURCE

        public void LockUnlockItem2Columns(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            // Convert.ToBoolean on a null cell value gives false, so an empty checkbox counts as
            // unchecked.
            bool unlock = Convert.ToBoolean(sView.Cells[cellCnbds[1], cellCnbds[0]].Value);
            List<int> cols = new List<int>();
            cols.Add(HTKKFile.ColumnLettersToIndex("E"));
            cols.Add(HTKKFile.ColumnLettersToIndex("I"));
            cols.Add(HTKKFile.ColumnLettersToIndex("Q"));

            if (unlock)
            {
                
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cell_item_2_static_start[1] + 1, cell_item_2_static_end[1] + 1, false, false);
                GeneralFunctions.LockUnLockColsInTable(sView, sInfo.Tables[0], cols, false, false, false);
            }
            else
            {
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cell_item_2_static_start[1] + 1, cell_item_2_static_end[1] + 1, true, true);
                GeneralFunctions.LockUnLockColsInTable(sView, sInfo.Tables[0], cols, true, true, false);
            }
        }

        public void LockUnlockCt25NameColumn(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            // Only the ct25 name cell's lock state depends on C_18 here. Checked passes true, true
            // and unchecked passes false, false, with the template's row and column passed as
            // stored.
            bool unlock = Convert.ToBoolean(sView.Cells[cellCnbds[1], cellCnbds[0]].Value);
            HTKKCMCCellInfo cell_item3_start = sInfo.StaticCells.Find(x => x.Path == path_item_3_static_start);
            HTKKCMCCellInfo cell_item3_end = sInfo.StaticCells.Find(x => x.Path == path_item_3_static_end);
            HTKKCMCCellInfo cellCT25Ten = sInfo.StaticCells.Find(x => x.Path == pathCt25Ten);

            if (unlock)
            {
                GeneralFunctions.LockUnLockCol(sView, cellCT25Ten.CellTemplate.RowIndex, cellCT25Ten.CellTemplate.ColIndex, true, true);
            }
            else
            {
                GeneralFunctions.LockUnLockCol(sView, cellCT25Ten.CellTemplate.RowIndex, cellCT25Ten.CellTemplate.ColIndex, false, false);
            }
        }

        public void AutoBidingItem1(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            // C_18 controls the O_39 to O_41 rows. Checked locks them with true flags and copies
            // values in; unchecked passes false flags and leaves their values as they are.
            bool ctnct = Convert.ToBoolean(sView.Cells[cellCnbds[1], cellCnbds[0]].Value);
            if (ctnct)
            {
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellCt4[1] + 1, cellCt5[1] + 1, true, true);

                // Values are copied from column BN on the same rows, where AutoBindData_0 placed
                // the taxpayer header values; BN is converted to zero-based with the minus one.
                sView.Cells[cellCt4[1], cellCt4[0]].Value = sView.Cells[cellCt4[1], colBN - 1].Value;
                sView.Cells[cellCt5[1], cellCt5[0]].Value = sView.Cells[cellCt5[1], colBN - 1].Value;
            }
            else
            {
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellCt4[1] + 1, cellCt5[1] + 1, false, false);
            }
        }

        public void AutoBidingItem2(SheetView sView, HTKKCMCSheetInfo sInfo, HTKKPeriodInfo PeriodInfo)
        {
            // I_16 controls the ct9 province and ward cells. Checked sets the two name cells with
            // flags true, false and may fill them. Unchecked sets all five cells, including I_80,
            // with true, true.
            bool ctnbn = Convert.ToBoolean(sView.Cells[cellBds[1], cellBds[0]].Value);
            if (ctnbn)
            {
                GeneralFunctions.LockUnLockCol(sView, cellCt9cTen[1] + 1, cellCt9cTen[0] + 1, true, false);
                GeneralFunctions.LockUnLockCol(sView, cellCt9bTen[1] + 1, cellCt9bTen[0] + 1, true, false);

                // The names and codes are written only when both TenTinh and TenXa are non-empty.
                // Otherwise the existing cell contents stay, and MaTinh and MaXa are not checked.
                if (!string.IsNullOrEmpty(PeriodInfo.TenTinh) && !string.IsNullOrEmpty(PeriodInfo.TenXa))
                {
                    sView.Cells[cellCt9cTen[1], cellCt9cTen[0]].Value = PeriodInfo.TenTinh;
                    sView.Cells[cellCt9bTen[1], cellCt9bTen[0]].Value = PeriodInfo.TenXa;

                    // The codes go to column BM on the same rows as the names.
                    sView.Cells[cellCt9cMa[1], cellCt9cMa[0]].Value = PeriodInfo.MaTinh;
                    sView.Cells[cellCt9bMa[1], cellCt9bMa[0]].Value = PeriodInfo.MaXa;
                }
            }
            else
            {
                GeneralFunctions.LockUnLockCol(sView, cellCt9cTen[1] + 1, cellCt9cTen[0] + 1, true, true);
                GeneralFunctions.LockUnLockCol(sView, cellCt9cMa[1] + 1, cellCt9cMa[0] + 1, true, true);

                GeneralFunctions.LockUnLockCol(sView, cellCt9bMa[1] + 1, cellCt9bMa[0] + 1, true, true);
                GeneralFunctions.LockUnLockCol(sView, cellCt9bTen[1] + 1, cellCt9bTen[0] + 1, true, true);

                GeneralFunctions.LockUnLockCol(sView, cellCt9a[1] + 1, cellCt9a[0] + 1, true, true);
            }
        }

        public void AutoBidingItem3(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            // This method has no try block, so a null from Find escapes to AutoBindData_0's catch.
            // In that case SetCt24 is skipped.
            bool ctns = Convert.ToBoolean(sView.Cells[cellBdgbds[1], cellBdgbds[0]].Value);
            HTKKCMCCellInfo cellCt10 = sInfo.StaticCells.Find(x => x.Path == pathCt10);
            HTKKCMCCellInfo cellCt11 = sInfo.StaticCells.Find(x => x.Path == pathCt11);
            // When C_20 is unchecked, nothing is written or locked here. The ct10 and ct11 cells
            // keep their values.
            if (ctns)
            {
                // The ct10 and ct11 cells take the value in column BN of their own row.
                sView.Cells[cellCt10.CellTemplate.RowIndex - 1, cellCt10.CellTemplate.ColIndex - 1].Value = 
                    sView.Cells[cellCt10.CellTemplate.RowIndex - 1, colBN - 1].Value;
                
                sView.Cells[cellCt11.CellTemplate.RowIndex - 1, cellCt11.CellTemplate.ColIndex - 1].Value =
                    sView.Cells[cellCt11.CellTemplate.RowIndex - 1, colBN - 1].Value;
            }
        }

        public void SetCt24(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            HTKKCMCCellInfo cell25Ten = sInfo.StaticCells.Find(x => x.Path == pathCt25Ten);
            HTKKCMCCellInfo cell25Ma = sInfo.StaticCells.Find(x => x.Path == pathCt25Ma);

            // The checkbox values are combined into ct25 values. For example, with C_18 checked,
            // both ct25 cells become "20" whatever the others are. With C_18 unchecked, C_20 and
            // I_16 both checked also give "20". Any other mix only resets the name cell's flags to
            // false.
            bool isCheckCnbds = Convert.ToBoolean(sView.Cells[cellCnbds[1], cellCnbds[0]].Value);
            bool isCheckBdgbds = Convert.ToBoolean(sView.Cells[cellBdgbds[1], cellBdgbds[0]].Value);
            bool isCheckBds = Convert.ToBoolean(sView.Cells[cellBds[1], cellBds[0]].Value);
            bool isCheckTsk = Convert.ToBoolean(sView.Cells[cellTsk[1], cellTsk[0]].Value);

            if (isCheckCnbds)
            {
                // This is the same lock call that LockUnlockCt25NameColumn makes for a checked
                // C_18. Here it is followed by writing the value.
                GeneralFunctions.LockUnLockCol(sView, cell25Ten.CellTemplate.RowIndex, cell25Ten.CellTemplate.ColIndex, true, true);

                //bind data
                sView.Cells[cell25Ten.CellTemplate.RowIndex - 1, cell25Ten.CellTemplate.ColIndex - 1].Value = "20";
                sView.Cells[cell25Ma.CellTemplate.RowIndex - 1, cell25Ma.CellTemplate.ColIndex - 1].Value = "20";
            }
            else
            {
                // This branch needs C_20 and I_16 both checked.
                if (isCheckBdgbds && isCheckBds)
                {
                    GeneralFunctions.LockUnLockCol(sView, cell25Ten.CellTemplate.RowIndex, cell25Ten.CellTemplate.ColIndex, true, true);

                    //bind data
                    sView.Cells[cell25Ten.CellTemplate.RowIndex - 1, cell25Ten.CellTemplate.ColIndex - 1].Value = "20";
                    sView.Cells[cell25Ma.CellTemplate.RowIndex - 1, cell25Ma.CellTemplate.ColIndex - 1].Value = "20";

                }
                else GeneralFunctions.LockUnLockCol(sView, cell25Ten.CellTemplate.RowIndex, cell25Ten.CellTemplate.ColIndex, false, false);
            }
        }
        #endregion
    }
}
