/*
 * Fills in and checks values on the main sheet and the PL03 sheets of a FarPoint spread.
 * SetAllPhuLuc writes one 1/0 flag per PL03 sheet onto sheet 0, depending on whether `_ToKhaiInfo`
 * holds sheet info for it. SetTieuMucChoBang looks up a sub-item name for a code read from a cell
 * and hands it on for a table. Four calculators walk each table of the PL03_3a/3b/3c/3d sheets and
 * set a tax-payable cell from an incentive code and two totals. CheckE2_TK compares ctE2 with
 * values that include the ct16 cells TinhCt16PL03_3a writes, and every method catches and logs any
 * exception with its own name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;

namespace TAX.HTKK.Business
{
    public partial class CellRuleSet
    {
        /// <summary>
        /// Writes one flag per PL03 sheet into sheet 0, in cells R_16 through AH_16: 1 when
        /// `_ToKhaiInfo.SheetInfos` holds an entry at that sheet's index, 0 when the slot is null.
        /// ArrayCellId's result is used with the column at [0] and the row at [1], which is why
        /// every Cells indexer below takes [1] first.
        /// </summary>
        public void SetAllPhuLuc(FpSpread winFpSpread)
        {
            try
            {
                SheetView view = winFpSpread.Sheets[0];
                int[] r_16_id = GeneralFunctions.ArrayCellId("R_16");
                int[] s_16_id = GeneralFunctions.ArrayCellId("S_16");
                int[] t_16_id = GeneralFunctions.ArrayCellId("T_16");
                int[] u_16_id = GeneralFunctions.ArrayCellId("U_16");
                int[] v_16_id = GeneralFunctions.ArrayCellId("V_16");
                int[] w_16_id = GeneralFunctions.ArrayCellId("W_16");
                int[] x_16_id = GeneralFunctions.ArrayCellId("X_16");
                int[] y_16_id = GeneralFunctions.ArrayCellId("Y_16");
                int[] z_16_id = GeneralFunctions.ArrayCellId("Z_16");
                int[] aa_16_id = GeneralFunctions.ArrayCellId("AA_16");
                int[] ab_16_id = GeneralFunctions.ArrayCellId("AB_16");
                int[] ac_16_id = GeneralFunctions.ArrayCellId("AC_16");
                int[] ad_16_id = GeneralFunctions.ArrayCellId("AD_16");
                int[] ae_16_id = GeneralFunctions.ArrayCellId("AE_16");
                int[] af_16_id = GeneralFunctions.ArrayCellId("AF_16");
                int[] ag_16_id = GeneralFunctions.ArrayCellId("AG_16");
                int[] ah_16_id = GeneralFunctions.ArrayCellId("AH_16");

                // Cells and sheet indexes are paired by hand in this fixed order: AC_16 flags
                // idxPL03_ND92, and AD_16 to AH_16 take 9, 8a, 8, 8b, 8c in that order. Adding a
                // sheet means adding both a cell id and its own line here.
                view.Cells[r_16_id[1], r_16_id[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_1a] != null ? 1 : 0;
                view.Cells[s_16_id[1], s_16_id[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_1b] != null ? 1 : 0;
                view.Cells[t_16_id[1], t_16_id[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_1c] != null ? 1 : 0;
                view.Cells[u_16_id[1], u_16_id[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_2] != null ? 1 : 0;
                view.Cells[v_16_id[1], v_16_id[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_3a] != null ? 1 : 0;
                view.Cells[w_16_id[1], w_16_id[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_3b] != null ? 1 : 0;
                view.Cells[x_16_id[1], x_16_id[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_3c] != null ? 1 : 0;
                view.Cells[y_16_id[1], y_16_id[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_3d] != null ? 1 : 0;
                view.Cells[z_16_id[1], z_16_id[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_4] != null ? 1 : 0;
                view.Cells[aa_16_id[1], aa_16_id[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_5] != null ? 1 : 0;
                view.Cells[ab_16_id[1], ab_16_id[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_6] != null ? 1 : 0;
                view.Cells[ac_16_id[1], ac_16_id[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_ND92] != null ? 1 : 0;
                view.Cells[ad_16_id[1], ad_16_id[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_9] != null ? 1 : 0;
                view.Cells[ae_16_id[1], ae_16_id[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_8a] != null ? 1 : 0;
                view.Cells[af_16_id[1], af_16_id[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_8] != null ? 1 : 0;
                view.Cells[ag_16_id[1], ag_16_id[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_8b] != null ? 1 : 0;
                view.Cells[ah_16_id[1], ah_16_id[0]].Value = _ToKhaiInfo.SheetInfos[idxPL03_8c] != null ? 1 : 0;
            }
            catch (Exception ex)
            {
                // A failure part-way, such as an index outside SheetInfos, leaves the flags
                // already written in place and the later ones unchanged.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Row and column arrive 1-based and are each reduced by 1 before indexing. The code in
        /// (row, colMaTieuMuc) is resolved to a name valid on the first day of the declaration
        /// period, built from `_TTinChung` and `_PeriodInfo`. That name is then passed with the
        /// table and the unchanged colTenTieuMuc to SetAllRowSame.
        /// </summary>
        public void SetTieuMucChoBang(SheetView sView, int row, int colMaTieuMuc, HTKKCMCTableInfo table, int colTenTieuMuc)
        {
            try
            {
                // Trimming keeps surrounding spaces typed into the cell from changing the code
                // used for the lookup.
                string maTm = sView.Cells[row - 1, colMaTieuMuc - 1].Text.Trim();
                DateTime ngayDauKy = GeneralFunctions.GetNgayDauKyKeKhai(_TTinChung, _PeriodInfo);
                string tenTm = GeneralFunctions.GetTenTmByMaTm(maTm, ngayDauKy);
                GeneralFunctions.SetAllRowSame(sView, table, colTenTieuMuc, tenTm);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// For each table, sets footer cell thueTNDN_phaiNop/ct16 to 0 when the header incentive
        /// code uuDai_ma is "01", otherwise to tong11 minus tong15 floored at 0. Example: tong11 =
        /// 500 and tong15 = 200 give 300, while tong11 = 100 and tong15 = 250 give 0. Cell
        /// templates hold 1-based RowIndex/ColIndex, hence the -1 on every lookup.
        /// </summary>
        public void TinhCt16PL03_3a(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                // A null sheet info means the sheet is absent, and nothing is written.
                if (sInfo == null) return;
                List<HTKKCMCTableInfo> tables = sInfo.Tables;
                foreach (HTKKCMCTableInfo table in tables)
                {
                    // FirstOrDefault yields null when a path is not in the template. The
                    // dereference below then throws, the catch logs it, and tables after this one
                    // are left unprocessed.
                    HTKKCMCCellInfo ctUuDai = table.Header.StaticCells.FirstOrDefault(x => x.Path == "uuDai_ma");
                    HTKKCMCCellInfo thueTNDN = table.Footer.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct16");
                    HTKKCMCCellInfo thueUuDai_tong11 = table.Footer.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_uuDai/tong11");
                    HTKKCMCCellInfo thueUuDai_tong15 = table.Footer.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_uuDai/tong15");
                    string ctUuDai_ma = sView.Cells[ctUuDai.CellTemplate.RowIndex - 1, ctUuDai.CellTemplate.ColIndex - 1].Text.Trim();
                    double tong11 = Convert.ToDouble(sView.Cells[thueUuDai_tong11.CellTemplate.RowIndex - 1, thueUuDai_tong11.CellTemplate.ColIndex - 1].Value);
                    double tong15 = Convert.ToDouble(sView.Cells[thueUuDai_tong15.CellTemplate.RowIndex - 1, thueUuDai_tong15.CellTemplate.ColIndex - 1].Value);
                    // The trimmed text must equal "01" exactly; a cell showing "1" takes the
                    // subtraction branch.
                    if (ctUuDai_ma == "01")
                    {
                        sView.Cells[thueTNDN.CellTemplate.RowIndex - 1, thueTNDN.CellTemplate.ColIndex - 1].Value = 0;
                    }
                    else
                    {
                        if (tong11 - tong15 < 0)
                            sView.Cells[thueTNDN.CellTemplate.RowIndex - 1, thueTNDN.CellTemplate.ColIndex - 1].Value = 0;
                        else
                            sView.Cells[thueTNDN.CellTemplate.RowIndex - 1, thueTNDN.CellTemplate.ColIndex - 1].Value = tong11 - tong15;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The body matches TinhCt16PL03_3a line for line, with the same paths and floor at zero;
        /// only the sheet info passed in differs.
        /// </summary>
        public void TinhCt16PL03_3b(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                if (sInfo == null) return;
                List<HTKKCMCTableInfo> tables = sInfo.Tables;
                foreach (HTKKCMCTableInfo table in tables)
                {
                    HTKKCMCCellInfo ctUuDai = table.Header.StaticCells.FirstOrDefault(x => x.Path == "uuDai_ma");
                    HTKKCMCCellInfo thueTNDN = table.Footer.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct16");
                    HTKKCMCCellInfo thueUuDai_tong11 = table.Footer.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_uuDai/tong11");
                    HTKKCMCCellInfo thueUuDai_tong15 = table.Footer.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_uuDai/tong15");
                    string ctUuDai_ma = sView.Cells[ctUuDai.CellTemplate.RowIndex - 1, ctUuDai.CellTemplate.ColIndex - 1].Text.Trim();
                    double tong11 = Convert.ToDouble(sView.Cells[thueUuDai_tong11.CellTemplate.RowIndex - 1, thueUuDai_tong11.CellTemplate.ColIndex - 1].Value);
                    double tong15 = Convert.ToDouble(sView.Cells[thueUuDai_tong15.CellTemplate.RowIndex - 1, thueUuDai_tong15.CellTemplate.ColIndex - 1].Value);
                    if (ctUuDai_ma == "01")
                    {
                        sView.Cells[thueTNDN.CellTemplate.RowIndex - 1, thueTNDN.CellTemplate.ColIndex - 1].Value = 0;
                    }
                    else
                    {
                        if (tong11 - tong15 < 0)
                            sView.Cells[thueTNDN.CellTemplate.RowIndex - 1, thueTNDN.CellTemplate.ColIndex - 1].Value = 0;
                        else
                            sView.Cells[thueTNDN.CellTemplate.RowIndex - 1, thueTNDN.CellTemplate.ColIndex - 1].Value = tong11 - tong15;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Differs from the 3a/3b rule in two ways: every cell, the result ct21 included, is looked
        /// up in the table header rather than the footer, and the inputs are ct15 and ct16. The
        /// result is 0 for code "01", otherwise ct15 minus ct16 floored at 0; for example, ct15 =
        /// 80 and ct16 = 30 give 50.
        /// </summary>
        public void TinhCt21PL03_3c(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                if (sInfo == null) return;
                List<HTKKCMCTableInfo> tables = sInfo.Tables;
                foreach (HTKKCMCTableInfo table in tables)
                {
                    HTKKCMCCellInfo ctUuDai = table.Header.StaticCells.FirstOrDefault(x => x.Path == "uuDai_ma");
                    HTKKCMCCellInfo thueTNDN = table.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct21");
                    HTKKCMCCellInfo thueUuDai_ct15 = table.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_uuDai/ct15");
                    HTKKCMCCellInfo thueUuDai_ct16 = table.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_uuDai/ct16");
                    string ctUuDai_ma = sView.Cells[ctUuDai.CellTemplate.RowIndex - 1, ctUuDai.CellTemplate.ColIndex - 1].Text.Trim();
                    double ct15 = Convert.ToDouble(sView.Cells[thueUuDai_ct15.CellTemplate.RowIndex - 1, thueUuDai_ct15.CellTemplate.ColIndex - 1].Value);
                    double ct16 = Convert.ToDouble(sView.Cells[thueUuDai_ct16.CellTemplate.RowIndex - 1, thueUuDai_ct16.CellTemplate.ColIndex - 1].Value);
                    if (ctUuDai_ma == "01")
                    {
                        sView.Cells[thueTNDN.CellTemplate.RowIndex - 1, thueTNDN.CellTemplate.ColIndex - 1].Value = 0;
                    }
                    else
                    {
                        if (ct15 - ct16 < 0)
                            sView.Cells[thueTNDN.CellTemplate.RowIndex - 1, thueTNDN.CellTemplate.ColIndex - 1].Value = 0;
                        else
                            sView.Cells[thueTNDN.CellTemplate.RowIndex - 1, thueTNDN.CellTemplate.ColIndex - 1].Value = ct15 - ct16;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Writes ct23 from footer totals tong19 and tong22. Unlike the other three calculators,
        /// the difference has no floor at zero: tong19 = 100 and tong22 = 150 store -50. Code "01"
        /// still forces 0.
        /// </summary>
        public void TinhCt16PL03_3d(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                if (sInfo == null) return;
                List<HTKKCMCTableInfo> tables = sInfo.Tables;
                foreach (HTKKCMCTableInfo table in tables)
                {
                    HTKKCMCCellInfo ctUuDai = table.Header.StaticCells.FirstOrDefault(x => x.Path == "uuDai_ma");
                    HTKKCMCCellInfo thueTNDN = table.Footer.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct23");
                    HTKKCMCCellInfo thueUuDai_tong19 = table.Footer.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_uuDai/tong19");
                    HTKKCMCCellInfo thueUuDai_tong22 = table.Footer.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_uuDai/tong22");
                    string ctUuDai_ma = sView.Cells[ctUuDai.CellTemplate.RowIndex - 1, ctUuDai.CellTemplate.ColIndex - 1].Text.Trim();
                    double tong19 = Convert.ToDouble(sView.Cells[thueUuDai_tong19.CellTemplate.RowIndex - 1, thueUuDai_tong19.CellTemplate.ColIndex - 1].Value);
                    double tong22 = Convert.ToDouble(sView.Cells[thueUuDai_tong22.CellTemplate.RowIndex - 1, thueUuDai_tong22.CellTemplate.ColIndex - 1].Value);
                    if (ctUuDai_ma == "01")
                    {
                        sView.Cells[thueTNDN.CellTemplate.RowIndex - 1, thueTNDN.CellTemplate.ColIndex - 1].Value = 0;
                    }
                    else
                    {
                        sView.Cells[thueTNDN.CellTemplate.RowIndex - 1, thueTNDN.CellTemplate.ColIndex - 1].Value = tong19 - tong22;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns true when the main sheet's ctE2 equals ctD8, minus the summed ct16 of PL03_3a
        /// tables whose duAn cell is true, minus cell E_29 of the PL03_ND92 sheet. Example: ctD8 =
        /// 1000, two flagged tables with ct16 of 200 and 100, and E_29 = 50 expect ctE2 = 650. The
        /// ct16 values are read as stored, so they reflect current totals only after
        /// TinhCt16PL03_3a has run.
        /// </summary>
        public bool CheckE2_TK(FpSpread winFpSpread, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                SheetView view = winFpSpread.Sheets[0];
                double utMienGiamKy = 0;
                double ctNopHoacBu = 0;
                HTKKCMCCellInfo ctD8 = sInfo.StaticCells.Find((HTKKCMCCellInfo x) => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctD8");
                HTKKCMCCellInfo ctE2 = sInfo.StaticCells.Find((HTKKCMCCellInfo x) => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctE2");

                // The ids from ConvertPathToCellId are used the same way as ArrayCellId's, with
                // the column at [0] and the row at [1].
                int[] ctD8_id = ConvertPathToCellId(sInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctD8");
                int[] ctE2_id = ConvertPathToCellId(sInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctE2");
                int[] e_29 = GeneralFunctions.ArrayCellId("E_29");
                double ctE2_Val = Convert.ToDouble(view.Cells[ctE2_id[1], ctE2_id[0]].Value);
                double ctD8_Val = Convert.ToDouble(view.Cells[ctD8_id[1], ctD8_id[0]].Value);
                // E_29 is read from the PL03_ND92 sheet, not sheet 0; ArrayCellId gives only a
                // position, and the sheet is chosen by the indexer.
                ctNopHoacBu = Convert.ToDouble(winFpSpread.Sheets[idxPL03_ND92].Cells[e_29[1], e_29[0]].Value);

                // With no 3a sheet the deduction stays 0, and the check reduces to ctE2 == ctD8 -
                // E_29.
                if (_ToKhaiInfo.SheetInfos[idxPL03_3a] != null)
                {
                    foreach (HTKKCMCTableInfo table in _ToKhaiInfo.SheetInfos[idxPL03_3a].Tables)
                    {
                        HTKKCMCCellInfo duAn = table.Header.StaticCells.FirstOrDefault(x => x.Path == "duAn");
                        HTKKCMCCellInfo thueTNDN = table.Footer.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct16");
                        // Convert.ToBoolean maps a null cell value to false, so a table whose duAn
                        // cell was never set adds nothing.
                        bool flag = Convert.ToBoolean(winFpSpread.Sheets[idxPL03_3a].Cells[duAn.CellTemplate.RowIndex - 1, duAn.CellTemplate.ColIndex - 1].Value);
                        double thue = Convert.ToDouble(winFpSpread.Sheets[idxPL03_3a].Cells[thueTNDN.CellTemplate.RowIndex - 1, thueTNDN.CellTemplate.ColIndex - 1].Value);
                        if (flag)
                            utMienGiamKy += thue;
                    }
                }

                // The comparison is exact equality on doubles, with no tolerance applied.
                bool result = ctE2_Val == (ctD8_Val - utMienGiamKy - ctNopHoacBu);
                return result;
            }
            catch (Exception ex)
            {
                // Because false is returned after logging, the caller sees a failed lookup the
                // same way as a mismatch.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
    }
}
