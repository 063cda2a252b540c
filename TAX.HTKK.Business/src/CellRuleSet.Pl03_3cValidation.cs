/*
 * Validates the sheet at idxPL03_3c of a FarPoint Spread workbook and recolours its tab to show
 * the outcome. For each table on the sheet, checkPL3_3C finds a fixed set of header cells by Path,
 * clears their earlier marks, reads their values, and paints a cell pink with a message when a
 * rule fails. The message texts are read from fixed cells of the workbook's last sheet. A code key
 * is collected across all tables, so a repeated key is flagged on every later table. The worst
 * level found, starting from the caller's levelWarning entry, sets the tab colour, and any
 * exception is logged and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;
using FarPoint.Win;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;
using System.IO;
using TAX.HTKK.Utilities;

namespace TAX.HTKK.Business
{
    public partial class CellRuleSet
    {
        #region Kiem tra PL 03-3C
        /// <summary>
        /// The static cells' template row and column are one-based, hence every -1 when addressing
        /// the zero-based FarPoint cells. The checks read only the sheet, ToKhaiInfo.SheetInfos and
        /// TTinChung.maCQTCapCuc.
        /// </summary>
        private void checkPL3_3C(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level;
                // TryGetValue leaves level at 0 when levelWarning has no entry for this sheet.
                // Otherwise the caller's value is the starting point, and this method can only
                // raise it to 2, never lower it.
                levelWarning.TryGetValue(idxPL03_3c, out level);
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[this.idxPL03_3c];
                // Returning here also skips the recolouring at the end, so the tab keeps whatever
                // colour it had.
                if (sheetInfo == null) return;
                SheetView sheetView = winFpSpread.Sheets[this.idxPL03_3c];
                // Message texts come from column E of the workbook's last sheet at fixed
                // zero-based rows 25, 81, 76, 77, 78 and 174. They are read once and shared by
                // every table. VALUE_REQUIRED_KY_TINH_THUE is reused by three different rules
                // below.
                string VALUE_REQUIRED_KY_TINH_THUE = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string VALUE_REQUIRED_MUC_GIAM_THUE = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[81, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string VALUE_REQUIRED_DU_LIEU_NHO_HON_CHUA_THUE_UU_DAI = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[76, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string VALUE_REQUIRED_SO_TIEN_THUE_NHO_HON_DU_LIEU = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[77, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string VALUE_REQUIRED_CHI_TIEU_NHO_HON_DU_LIEU = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[78, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string VALUE_REQUIRED_PHAN_CONG_NLD = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[174, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // Looked up via the E_214 cell id and used only for the duplicate-key marks.
                string MSG_216 = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_214"));
                if (sheetInfo != null)
                {
                    // Declared outside the table loop, so keys accumulate across all tables of the
                    // sheet. The first table with a given key is left unmarked, and each later
                    // table with the same key is marked.
                    List<string> lstValues = new List<string>();
                    for (int t1 = 0; t1 < sheetInfo.Tables.Count; t1++)
                    {
                        HTKKCMCTableInfo tableInfo = sheetInfo.Tables[t1];
                        int index1 = tableInfo.Location.DataLocationTemplateRowStart - 1;
                        string[] values = new string[tableInfo.RowsInfo.Cells.Count];
                        // Find returns null when no static cell has the Path. The first
                        // dereference of such a cell then throws, the catch logs it, and the tab
                        // colour is left unchanged.
                        HTKKCMCCellInfo cell = tableInfo.Header.StaticCells.Find((HTKKCMCCellInfo cell1) => { return cell1.Path.Equals("uuDai_ten"); });
                        HTKKCMCCellInfo cell2 = tableInfo.Header.StaticCells.Find((HTKKCMCCellInfo cell1) => { return cell1.Path.Equals("uuDai_ma"); });
                        HTKKCMCCellInfo cell3 = tableInfo.Header.StaticCells.Find((HTKKCMCCellInfo cell1) => { return cell1.Path.Equals("pathCucThue23"); });
                        HTKKCMCCellInfo cell4 = tableInfo.Header.StaticCells.Find((HTKKCMCCellInfo cell1) => { return cell1.Path.Equals("pathMaCucThue23"); });
                        HTKKCMCCellInfo cell5 = tableInfo.Header.StaticCells.Find((HTKKCMCCellInfo cell1) => { return cell1.Path.Equals("ct10_ten"); });
                        HTKKCMCCellInfo cell6 = tableInfo.Header.StaticCells.Find((HTKKCMCCellInfo cell1) => { return cell1.Path.Equals("ct10_ma"); });
                        HTKKCMCCellInfo cell7 = tableInfo.Header.StaticCells.Find((HTKKCMCCellInfo cell1) => { return cell1.Path.Equals("ct09c_ten"); });
                        HTKKCMCCellInfo cell8 = tableInfo.Header.StaticCells.Find((HTKKCMCCellInfo cell1) => { return cell1.Path.Equals("ct09c_ma"); });
                        HTKKCMCCellInfo cell9 = tableInfo.Header.StaticCells.Find((HTKKCMCCellInfo cell1) => { return cell1.Path.Equals("ct09b_ten"); });
                        HTKKCMCCellInfo cell10 = tableInfo.Header.StaticCells.Find((HTKKCMCCellInfo cell1) => { return cell1.Path.Equals("ct09b_ma"); });
                        HTKKCMCCellInfo cell11 = tableInfo.Header.StaticCells.Find((HTKKCMCCellInfo cell1) => { return cell1.Path.Equals("ct09a_ten"); });
                        HTKKCMCCellInfo cell12 = tableInfo.Header.StaticCells.Find((HTKKCMCCellInfo cell1) => { return cell1.Path.Equals("ct09a_ma"); });
                        HTKKCMCCellInfo cell13 = tableInfo.Header.StaticCells.Find((HTKKCMCCellInfo cell1) => { return cell1.Path.Equals("dn_sdld_nu"); });
                        HTKKCMCCellInfo cell14 = tableInfo.Header.StaticCells.Find((HTKKCMCCellInfo cell1) => { return cell1.Path.Equals("sold_nu"); });
                        HTKKCMCCellInfo cell15 = tableInfo.Header.StaticCells.Find((HTKKCMCCellInfo cell1) => { return cell1.Path.Equals("so_xn_sdld_nu"); });
                        HTKKCMCCellInfo cell16 = tableInfo.Header.StaticCells.Find((HTKKCMCCellInfo cell1) => { return cell1.Path.Equals("ngay_xn_sdld_nu"); });
                        HTKKCMCCellInfo cell17 = tableInfo.Header.StaticCells.Find((HTKKCMCCellInfo cell1) => { return cell1.Path.Equals("dn_sdld_dtoc"); });
                        HTKKCMCCellInfo cell18 = tableInfo.Header.StaticCells.Find((HTKKCMCCellInfo cell1) => { return cell1.Path.Equals("sold_dtoc"); });
                        HTKKCMCCellInfo cell19 = tableInfo.Header.StaticCells.Find((HTKKCMCCellInfo cell1) => { return cell1.Path.Equals("so_xn_sdld_dtoc"); });
                        HTKKCMCCellInfo cell20 = tableInfo.Header.StaticCells.Find((HTKKCMCCellInfo cell1) => { return cell1.Path.Equals("ngay_xn_sdld_dtoc"); });
                        HTKKCMCCellInfo cell21 = tableInfo.Header.StaticCells.Find((HTKKCMCCellInfo cell1) => { return cell1.Path.Equals("thueTNDN_uuDai/ct14"); });
                        HTKKCMCCellInfo cell22 = tableInfo.Header.StaticCells.Find((HTKKCMCCellInfo cell1) => { return cell1.Path.Equals("thueTNDN_uuDai/ct15"); });
                        HTKKCMCCellInfo cell23 = tableInfo.Header.StaticCells.Find((HTKKCMCCellInfo cell1) => { return cell1.Path.Equals("thueTNDN_uuDai/ct16"); });
                        HTKKCMCCellInfo cell24 = tableInfo.Header.StaticCells.Find((HTKKCMCCellInfo cell1) => { return cell1.Path.Equals("thueTNDN_uuDai/ct17"); });
                        HTKKCMCCellInfo cell25 = tableInfo.Header.StaticCells.Find((HTKKCMCCellInfo cell1) => { return cell1.Path.Equals("thueTNDN_uuDai/ct18"); });
                        HTKKCMCCellInfo cell26 = tableInfo.Header.StaticCells.Find((HTKKCMCCellInfo cell1) => { return cell1.Path.Equals("thueTNDN_uuDai/ct19"); });
                        HTKKCMCCellInfo cell27 = tableInfo.Header.StaticCells.Find((HTKKCMCCellInfo cell1) => { return cell1.Path.Equals("thueTNDN_uuDai/ct20"); });

                        // Old marks are cleared before any check runs, because the checks below
                        // only add marks; without this, a rule that now passes would stay pink.
                        // The thueTNDN_uuDai/ct15 and ct16 cells use RemoveValidateBackGround
                        // instead.
                        HTKKFile.RemoveValidate(sheetView, cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetView, cell3.CellTemplate.RowIndex - 1, cell3.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetView, cell5.CellTemplate.RowIndex - 1, cell5.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetView, cell7.CellTemplate.RowIndex - 1, cell7.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetView, cell9.CellTemplate.RowIndex - 1, cell9.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetView, cell11.CellTemplate.RowIndex - 1, cell11.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetView, cell13.CellTemplate.RowIndex - 1, cell13.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetView, cell17.CellTemplate.RowIndex - 1, cell17.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetView, cell14.CellTemplate.RowIndex - 1, cell14.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetView, cell18.CellTemplate.RowIndex - 1, cell18.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidateBackGround(sheetView, cell22.CellTemplate.RowIndex - 1, cell22.CellTemplate.ColIndex - 1);
                        HTKKFile.RemoveValidateBackGround(sheetView, cell23.CellTemplate.RowIndex - 1, cell23.CellTemplate.ColIndex - 1);
                        HTKKFile.RemoveValidate(sheetView, cell25.CellTemplate.RowIndex - 1, cell25.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetView, cell27.CellTemplate.RowIndex - 1, cell27.CellTemplate.ColIndex - 1, false);

                        bool ct13 = ConvertHelpers.ConvertToBool(sheetView.Cells[cell13.CellTemplate.RowIndex - 1, cell13.CellTemplate.ColIndex - 1].Value);
                        double ct14 = ConvertHelpers.ConvertToDouble(sheetView.Cells[cell14.CellTemplate.RowIndex - 1, cell14.CellTemplate.ColIndex - 1].Value);
                        bool ct17 = ConvertHelpers.ConvertToBool(sheetView.Cells[cell17.CellTemplate.RowIndex - 1, cell17.CellTemplate.ColIndex - 1].Value);
                        double ct18 = ConvertHelpers.ConvertToDouble(sheetView.Cells[cell18.CellTemplate.RowIndex - 1, cell18.CellTemplate.ColIndex - 1].Value);
                        // ct19 through ct25 hold the thueTNDN_uuDai/ct14 through ct20 cells
                        // (cell21 to cell27), so read the comparisons below by cell path.
                        double ct19 = ConvertHelpers.ConvertToDouble(sheetView.Cells[cell21.CellTemplate.RowIndex - 1, cell21.CellTemplate.ColIndex - 1].Value);
                        double ct20 = ConvertHelpers.ConvertToDouble(sheetView.Cells[cell22.CellTemplate.RowIndex - 1, cell22.CellTemplate.ColIndex - 1].Value);
                        double ct21 = ConvertHelpers.ConvertToDouble(sheetView.Cells[cell23.CellTemplate.RowIndex - 1, cell23.CellTemplate.ColIndex - 1].Value);
                        double ct22 = ConvertHelpers.ConvertToDouble(sheetView.Cells[cell24.CellTemplate.RowIndex - 1, cell24.CellTemplate.ColIndex - 1].Value);
                        double ct23 = ConvertHelpers.ConvertToDouble(sheetView.Cells[cell25.CellTemplate.RowIndex - 1, cell25.CellTemplate.ColIndex - 1].Value);
                        double ct24 = ConvertHelpers.ConvertToDouble(sheetView.Cells[cell26.CellTemplate.RowIndex - 1, cell26.CellTemplate.ColIndex - 1].Value);
                        double ct25 = ConvertHelpers.ConvertToDouble(sheetView.Cells[cell27.CellTemplate.RowIndex - 1, cell27.CellTemplate.ColIndex - 1].Value);

                        // uuDaiTen is the text of the uuDai_ma cell, but a missing value is marked
                        // on the uuDai_ten cell. maCqThue and maCuc come from the pathMaCucThue23
                        // and ct10_ma cells.
                        string uuDaiTen = sheetView.Cells[cell2.CellTemplate.RowIndex - 1, cell2.CellTemplate.ColIndex - 1].Text;
                        string maCqThue = sheetView.Cells[cell4.CellTemplate.RowIndex - 1, cell4.CellTemplate.ColIndex - 1].Text;
                        string maCuc = sheetView.Cells[cell6.CellTemplate.RowIndex - 1, cell6.CellTemplate.ColIndex - 1].Text;
                        // Plain concatenation, so different splits can collide, for example
                        // "12"+"3" and "1"+"23" both give "123". An empty key is not compared, so
                        // rows left blank there are not flagged as duplicates.
                        string key = maCqThue + maCuc;
                        // An empty key falls to the else branch and is simply added. A repeat
                        // marks the pathCucThue23 and ct10_ten cells, not the code cells the key
                        // was built from.
                        if (!string.IsNullOrEmpty(key) && lstValues.Contains(key))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, cell3.CellTemplate.RowIndex - 1, cell3.CellTemplate.ColIndex - 1, MSG_216, 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, cell5.CellTemplate.RowIndex - 1, cell5.CellTemplate.ColIndex - 1, MSG_216, 0);
                            level = 2;
                        }
                        else
                            lstValues.Add(key);
                        // Checking continues after this mark, so one table can collect several
                        // marks in one pass.
                        if (string.IsNullOrEmpty(uuDaiTen))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1, VALUE_REQUIRED_KY_TINH_THUE, 0);
                            level = 2;
                        }
                        // Runs only when uuDaiTen equals UU_DAI_KHAC_TINH. A true result from
                        // either helper raises level to 2. CheckCQTKhac_TSC is also given the
                        // maCQTCapCuc value from TTinChung.
                        if (uuDaiTen == UU_DAI_KHAC_TINH)
                        {
                            if (CheckBatNhapCQT(sheetView, cell3, cell4, cell5, cell6)) level = 2;
                            if (CheckCQTKhac_TSC(sheetView, TTinChung.maCQTCapCuc, cell3, cell4)) level = 2;
                        }
                        // Same condition as the block above. CheckBatNhapTinh receives the ct09c,
                        // ct09b and ct09a name and code cell pairs.
                        if (uuDaiTen == UU_DAI_KHAC_TINH)
                        {
                            if (CheckBatNhapTinh(sheetView, cell7, cell8, cell9, cell10, cell11, cell12)) level = 2;
                        }

                        // At least one of dn_sdld_nu and dn_sdld_dtoc must be true. When both are
                        // false, both cells get the VALUE_REQUIRED_PHAN_CONG_NLD mark. The cells
                        // are re-read here with Convert.ToBoolean, which turns a null value into
                        // false.
                        if (!Convert.ToBoolean(sheetView.Cells[cell13.CellTemplate.RowIndex - 1, cell13.CellTemplate.ColIndex - 1].Value) && !Convert.ToBoolean(sheetView.Cells[cell17.CellTemplate.RowIndex - 1, cell17.CellTemplate.ColIndex - 1].Value))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, cell13.CellTemplate.RowIndex - 1, cell13.CellTemplate.ColIndex - 1, VALUE_REQUIRED_PHAN_CONG_NLD, 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, cell17.CellTemplate.RowIndex - 1, cell17.CellTemplate.ColIndex - 1, VALUE_REQUIRED_PHAN_CONG_NLD, 0);
                            level = 2;
                        }
                        // A true flag needs a non-zero count. With ct13 true and sold_nu at 0,
                        // sold_nu is marked. With ct13 false the count is not checked at all.
                        if (ct13 == true)
                        {
                            if (ct14 == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, cell14.CellTemplate.RowIndex - 1, cell14.CellTemplate.ColIndex - 1, VALUE_REQUIRED_KY_TINH_THUE, 0);
                                level = 2;
                            }
                        }
                        // Same rule for the dtoc pair: ct17 true with sold_dtoc at 0 marks
                        // sold_dtoc.
                        if (ct17 == true)
                        {
                            if (ct18 == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, cell18.CellTemplate.RowIndex - 1, cell18.CellTemplate.ColIndex - 1, VALUE_REQUIRED_KY_TINH_THUE, 0);
                                level = 2;
                            }
                        }
                        // When either value is non-zero, ct20 must be strictly less than ct19;
                        // otherwise the ct15 cell is marked. For example, ct19 = 100 with ct20 =
                        // 100 fails, ct19 = 0 with ct20 = 5 fails, ct19 = 100 with ct20 = 40
                        // passes, and both 0 skips the rule.
                        if (ct19 != 0 || ct20 != 0)
                        {
                            if (ct20 >= ct19)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, cell22.CellTemplate.RowIndex - 1, cell22.CellTemplate.ColIndex - 1, VALUE_REQUIRED_MUC_GIAM_THUE, 0);
                                level = 2;
                            }
                        }
                        // ct21 may not exceed ct20, and equality passes. For example, with ct20 =
                        // 40, ct21 = 50 marks the ct16 cell and ct21 = 40 does not. This runs even
                        // when the rule above was skipped, so with ct20 = 0 any positive ct21
                        // fails.
                        if (ct21 > ct20)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, cell23.CellTemplate.RowIndex - 1, cell23.CellTemplate.ColIndex - 1, VALUE_REQUIRED_DU_LIEU_NHO_HON_CHUA_THUE_UU_DAI, 0);
                            level = 2;
                        }
                        // Same upper-bound pattern: ct23 (ct18 cell) may not exceed ct22 (ct17
                        // cell), and below, ct25 (ct20 cell) may not exceed ct24 (ct19 cell). Ties
                        // pass in both.
                        if (ct23 > ct22)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, cell25.CellTemplate.RowIndex - 1, cell25.CellTemplate.ColIndex - 1, VALUE_REQUIRED_SO_TIEN_THUE_NHO_HON_DU_LIEU, 0);
                            level = 2;
                        }
                        if (ct25 > ct24)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, cell27.CellTemplate.RowIndex - 1, cell27.CellTemplate.ColIndex - 1, VALUE_REQUIRED_CHI_TIEU_NHO_HON_DU_LIEU, 0);
                            level = 2;
                        }
                    }
                }
                // Level 2 comes from the rules above. Level 1 can only come from the caller's
                // levelWarning entry, since nothing in this method sets it. Any other value,
                // including the default 0, gives a white tab.
                if (level == 2)
                    winFpSpread.TabStrip[this.idxPL03_3c].BackColor = Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[this.idxPL03_3c].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[this.idxPL03_3c].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // The exception is logged with this method's name and not rethrown. Marks set
                // before the failure stay, and the tab colour is not updated.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
