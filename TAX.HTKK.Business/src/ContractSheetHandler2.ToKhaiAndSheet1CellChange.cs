/*
 * Handles cell edits on a tax declaration spreadsheet. One handler recomputes two indicators on
 * the first sheet when one particular row changes. The other drives the contract detail sheet
 * (sheet index 1). There, an edit in a given column can trigger dictionary lookups, contract
 * validations, grouping of rows by the integer part of their sequence number, splitting of payment
 * periods, and recalculation of contract totals, monthly average and yearly revenue and tax flags.
 * Those results are then pushed into the ct23, ct24 and contract code cells of sheet 0. Validation
 * messages come from fixed cells on the last sheet, several checks return early and skip the later
 * recalculation, and any exception is logged under the handler's name instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class ContractSheetHandler2
    {
        /// <summary>
        /// Edit handler for the first sheet. It only reacts when the edited row matches the row
        /// derived from the "U_211" cell id, then recomputes indicator 25 and then indicator 26.
        /// Indicator 25 is computed from the class field _ToKhaiInfo, not from the ToKhaiInfo
        /// parameter.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int[] colU_211 = GeneralFunctions.ArrayCellId("U_211");
                // The comparison adds one to the second element that ArrayCellId returns, so it
                // matches the row number as passed in iRow.
                if (iRow == (colU_211[1] + 1)) //U_211
                {
                    TinhChiTieu25_TK(winFpSpread, _ToKhaiInfo);
                    TinhChiTieu26_TK(winFpSpread);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with the method name obtained through reflection and is
                // swallowed, so a failed recalculation leaves the sheet as it was.
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Edit handler for the contract detail sheet. iRow and iCol are one-based: every cell
        /// access below subtracts one. Each block runs only for the edited columns it lists, so the
        /// handler does work only for the columns that matter.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheetData = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                // With no sheet definition for index 1, nothing is processed.
                if (sheetInfo == null) return;

                // The column constants are one-based indices built from column letters, and
                // several range checks below (for example AA up to AJ) depend on their numeric
                // order.
                int COL_STT = HTKKFile.ColumnLettersToIndex("B");
                int COL_KY_TT = HTKKFile.ColumnLettersToIndex("D");
                int COL_MA_HD = HTKKFile.ColumnLettersToIndex("E");
                int COL_TEN_HD = HTKKFile.ColumnLettersToIndex("F");
                int COL_TEN_DV_HD = HTKKFile.ColumnLettersToIndex("G");
                int COL_TEN_DV_HTAT = HTKKFile.ColumnLettersToIndex("J");
                int COL_DIA_CHI_HTAT = HTKKFile.ColumnLettersToIndex("K");
                int COL_MA_TINH_HTAT = HTKKFile.ColumnLettersToIndex("L");
                int COL_MA_HUYEN_HTAT = HTKKFile.ColumnLettersToIndex("M");
                int COL_MA_XA_HTAT = HTKKFile.ColumnLettersToIndex("N");
                int COL_MUC_DICH = HTKKFile.ColumnLettersToIndex("O");
                int COL_MA_MUC_DICH = HTKKFile.ColumnLettersToIndex("P");
                int COL_COT_S = HTKKFile.ColumnLettersToIndex("S");
                int COL_COT_T = HTKKFile.ColumnLettersToIndex("T");
                int COL_MA_PHUONG_XA = HTKKFile.ColumnLettersToIndex("U");
                int COL_TEN_PHUONG_XA = HTKKFile.ColumnLettersToIndex("V");
                int COL_COT_W = HTKKFile.ColumnLettersToIndex("W");
                int COL_KY_KE = HTKKFile.ColumnLettersToIndex("AA");
                int COL_TU_NGAY = HTKKFile.ColumnLettersToIndex("AB");
                int COL_DEN_NGAY = HTKKFile.ColumnLettersToIndex("AC");
                int COL_COT_AD = HTKKFile.ColumnLettersToIndex("AD");
                int COL_COT_AE = HTKKFile.ColumnLettersToIndex("AE");
                int COL_DOANH_THU = HTKKFile.ColumnLettersToIndex("AI");
                int COL_TONG_GIA_TRI_HD = HTKKFile.ColumnLettersToIndex("AJ");
                int COL_DOANH_THU_BQ_THANG = HTKKFile.ColumnLettersToIndex("AK");
                int COL_DOANH_THU_NAM = HTKKFile.ColumnLettersToIndex("AL");
                int COL_CA_NHAN_NOP_THUE = HTKKFile.ColumnLettersToIndex("AM");
                int COL_DOANH_THU_KY_TT = HTKKFile.ColumnLettersToIndex("AQ");
                int COL_TT_HOP_DONG = HTKKFile.ColumnLettersToIndex("AU");
                int COL_MA_TT_HD = HTKKFile.ColumnLettersToIndex("AT");
                int COL_MA_HD_TO_KHAI = HTKKFile.ColumnLettersToIndex("AV");
                int COL_COT_AF = HTKKFile.ColumnLettersToIndex("AF");
                int COL_COT_AH = HTKKFile.ColumnLettersToIndex("AH");
                int COL_COT_AG = HTKKFile.ColumnLettersToIndex("AG");

                // XPath-like paths used to find static cells on sheet 0: indicators ct23 and ct24
                // and the header contract code.
                string pathCt23ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct23";
                string pathCt24ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct24";
                string pathMaHDToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";

                // Validation messages are read from column E of the last sheet, each from a fixed
                // row (zero-based rows 47, 39, 40, 49, 52, 53).
                string msgNhieuHopDong = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string msgTrungKy = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[39, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string msgHopDongDauTien = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string msgDenNgay1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string msgDenNgay2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[52, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string msgDenNgay3 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[53, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                // Column groups passed to the period-splitting and lock/unlock helpers, which use
                // them to decide which columns to copy, lock or keep editable on contract and
                // period rows.
                List<int> listSheet2Col = new List<int>();
                listSheet2Col.Add(COL_TEN_DV_HD);
                listSheet2Col.Add(COL_TEN_DV_HTAT);
                listSheet2Col.Add(COL_DIA_CHI_HTAT);
                listSheet2Col.Add(COL_MA_TINH_HTAT);
                listSheet2Col.Add(COL_MA_HUYEN_HTAT);
                listSheet2Col.Add(COL_MA_XA_HTAT);
                listSheet2Col.Add(COL_MUC_DICH);
                listSheet2Col.Add(COL_COT_S);
                listSheet2Col.Add(COL_COT_T);
                listSheet2Col.Add(COL_TEN_PHUONG_XA);
                listSheet2Col.Add(COL_DOANH_THU);

                List<int> listSheet2Col2 = new List<int>();
                listSheet2Col2.Add(COL_COT_W);
                listSheet2Col2.Add(COL_TT_HOP_DONG);
                listSheet2Col2.Add(COL_MA_HD_TO_KHAI);

                List<int> ModifiedRowColList = new List<int>();
                ModifiedRowColList.Add(COL_TONG_GIA_TRI_HD);

                List<int> ListSaveCol2 = new List<int>();
                ListSaveCol2.Add(COL_DOANH_THU);
                ListSaveCol2.Add(COL_CA_NHAN_NOP_THUE);
                ListSaveCol2.Add(COL_DOANH_THU_KY_TT);

                List<int> ListReadOnlyCols = new List<int>();
                ListReadOnlyCols.Add(COL_COT_AD);

                List<int> ListKyKeCols = new List<int>();
                ListKyKeCols.Add(COL_KY_KE);

                List<int> ListNgayCols = new List<int>();
                ListNgayCols.Add(COL_TU_NGAY);
                ListNgayCols.Add(COL_DEN_NGAY);
                ListNgayCols.Add(COL_COT_AE);

                List<int> ListTenHDCols = new List<int>();
                ListTenHDCols.Add(COL_TEN_HD);

                List<int> ListTongGiaTriCols = new List<int>();
                ListTongGiaTriCols.Add(COL_TONG_GIA_TRI_HD);

                // Cells for indicators 24 and 23 on sheet 0. The revenue totals are written into
                // these at the end.
                HTKKCMCCellInfo cell_ct24 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(n => n.Path == pathCt24ToKhai);
                HTKKCMCCellInfo cell_ct23 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(n => n.Path == pathCt23ToKhai);

                #region  muc dich
                // Picking a purpose text replaces it with the dictionary entry: element 0 goes to
                // the code column P and element 1 back to the text column. The indexer throws when
                // the text is not a key, and the outer catch logs that.
                if (iCol == COL_MUC_DICH)
                {
                    string[] mucDich = dicDMMucDich[sheetData.Cells[(int)iRow - 1, COL_MUC_DICH - 1].Text.Trim()];
                    if (mucDich.Length == 2)
                    {
                        sheetData.Cells[(int)iRow - 1, COL_MA_MUC_DICH - 1].Text = mucDich[0];
                        sheetData.Cells[(int)iRow - 1, COL_MUC_DICH - 1].Text = mucDich[1];
                    }
                }
                #endregion
                #region tt hop dong
                if (iCol == COL_TT_HOP_DONG)
                {
                    string[] ttHopDong;
                    // For contract status a missing key only clears the status code column. A
                    // two-element entry writes the code to AT and the canonical text back to AU.
                    if (!dicDMTTHopDong.TryGetValue(sheetData.Cells[(int)iRow - 1, COL_TT_HOP_DONG - 1].Text.Trim(), out ttHopDong))
                        sheetData.Cells[(int)iRow - 1, COL_MA_TT_HD - 1].Text = "";
                    else if (ttHopDong.Length == 2)
                    {
                        sheetData.Cells[(int)iRow - 1, COL_MA_TT_HD - 1].Text = ttHopDong[0];
                        sheetData.Cells[(int)iRow - 1, COL_TT_HOP_DONG - 1].Text = ttHopDong[1];
                    }
                }
                #endregion
                #region ma xa theo cqt
                if (iCol == COL_TEN_PHUONG_XA)
                {
                    // Chooses the first ward entry whose name is contained in the typed text, then
                    // writes its key to column U and its name back to column V.
                    var DicTemp = dicDMPhuongXaTheoCQTTmp.Where(byTenPhuongXaTheoCQT => sheetData.Cells[(int)iRow - 1, COL_TEN_PHUONG_XA - 1].Text.Trim().Contains(byTenPhuongXaTheoCQT.Value)).FirstOrDefault();
                    sheetData.Cells[(int)iRow - 1, COL_MA_PHUONG_XA - 1].Text = DicTemp.Key;
                    sheetData.Cells[(int)iRow - 1, COL_TEN_PHUONG_XA - 1].Text = DicTemp.Value;
                }
                #endregion
                #region Ten hop dong 
                // valueMaHD keeps the contract code chosen in this edit. If no code was chosen, it
                // is read from column E below.
                string valueMaHD = "";
                if (iCol == COL_TEN_HD)
                {
                    string valueTenHD = sheetData.Cells[(int)iRow - 1, COL_TEN_HD - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(valueTenHD))
                    {
                        // Reverse lookup: the contract code is the key of the first dictionary
                        // entry whose value equals the chosen name exactly.
                        valueMaHD = dicDMHopDongTmp.Where(n => n.Value.Equals(valueTenHD)).FirstOrDefault().Key;

                        if (!string.IsNullOrEmpty(valueMaHD))
                        {
                            sheetData.Cells[(int)iRow - 1, COL_MA_HD - 1].Text = valueMaHD;
                            // After writing the code, the row's dates are checked against a
                            // one-time payment contract, the sequence numbers are recomputed, and
                            // the handler stops when the duplicate-period or first-contract check
                            // fails.
                            CheckNeuTichChonHDKyThanhToan1Lan(sheetData, sheetInfo, PeriodInfo, valueMaHD, (int)iRow, COL_TU_NGAY, COL_DEN_NGAY, COL_COT_AD, COL_COT_AF);
                            TinhLaiSTT(sheetData, sheetInfo, COL_STT, COL_MA_HD);
                            if (!CheckChonHopDongTrungKy(sheetData, sheetInfo, COL_STT, COL_MA_HD, COL_TEN_HD, msgTrungKy, true)) { return; }
                            if (!CheckChonHopDongDauTien(sheetData, sheetInfo, COL_STT, COL_MA_HD, COL_TEN_HD, msgHopDongDauTien, true)) { return; }
                        }
                    }
                }
                #endregion
                if (string.IsNullOrEmpty(valueMaHD))
                    valueMaHD = sheetData.Cells[(int)iRow - 1, COL_MA_HD - 1].Text.Trim();
                // The sequence number in column B has the form "parent" or "parent.child". For
                // example "3.2" gives the parent "3", and "3" stays "3".
                string iOrder = sheetData.Cells[(int)iRow - 1, COL_STT - 1].Text.Trim();
                string[] dem = iOrder.Split('.');
                string iOrderParent = dem[0];
                // Groups row numbers by parent sequence number. The first row of each group is the
                // contract row itself and the rest are its period rows. An edited row whose parent
                // is not a group key ends the handler.
                Dictionary<string, List<int>> iOrderHasChilds = LayCacHangCungHopDong(sheetData, sheetInfo, COL_STT);
                if (!iOrderHasChilds.ContainsKey(iOrderParent)) return;
                int iRowGoc = iOrderHasChilds[iOrderParent][0];

                if (iCol == COL_TEN_HD)
                {
                    // For period type "D_D" only one contract group is allowed. With more than
                    // one, the contract row's name cell is marked pink with the message and
                    // processing stops. Otherwise any earlier mark is removed.
                    if (PeriodInfo.KieuKy == "D_D" && iOrderHasChilds.Count() > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetData, iRowGoc - 1, COL_TEN_HD - 1, msgNhieuHopDong , 0);
                        return;
                    }
                    HTKKFile.RemoveValidate(sheetData, iRowGoc - 1, COL_TEN_HD - 1, false );
                }

                // An edit to a from or to date is checked against the contract row's dates, and
                // when the check fails, nothing further is recalculated.
                if ((iCol == COL_TU_NGAY) || (iCol == COL_DEN_NGAY)) if (!CheckDenNgayNhoHonTuNgay(sheetData, iRowGoc, (int)iRow, COL_TU_NGAY, COL_DEN_NGAY, msgDenNgay1, msgDenNgay2, msgDenNgay3, true, COL_COT_AF)) { return; };

                // When the row does not hold the MA_HOP_DONG code, a date change re-evaluates
                // whether that period row must pay tax.
                if (valueMaHD != MA_HOP_DONG && ((iCol == COL_TU_NGAY) || (iCol == COL_DEN_NGAY))) CheckDongConCaNhanPhaiNopThue(sheetData, COL_STT, (int)iRow, COL_COT_AF, COL_TU_NGAY, COL_DEN_NGAY, sheetInfo);

                // The contract code is recalculated only when the edited row is the contract row
                // itself and its status, name or dates changed.
                if (iRowGoc == iRow && ((iCol == COL_TT_HOP_DONG) || (iCol == COL_TEN_HD) || (iCol == COL_TU_NGAY) || (iCol == COL_DEN_NGAY)))
                {
                    TinhMaHopDong(sheetData, TTinChung, COL_TU_NGAY, COL_MA_HD, COL_STT, COL_MA_TT_HD, COL_MA_HD_TO_KHAI, (int)iRow, ToKhaiInfo.SheetInfos[1].Tables[0]);
                }
                // For "D_D" periods, a non-empty contract declaration code in column AV of the
                // contract row is copied into the header contract code cell on sheet 0. The cell
                // position is one-based, like the sheet columns.
                if (PeriodInfo.KieuKy == "D_D" && ((iCol == COL_TEN_HD) || (iCol == COL_TT_HOP_DONG) || (iCol == COL_MA_HD_TO_KHAI)))
                {
                    string currentValue = sheetData.Cells[iRowGoc - 1, COL_MA_HD_TO_KHAI - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(currentValue))
                    {
                        HTKKCMCCellInfo maHDToKhai = ToKhaiInfo.SheetInfos[0].StaticCells.Find(n => n.Path == pathMaHDToKhai);
                        winFpSpread.Sheets[0].Cells[maHDToKhai.CellTemplate.RowIndex - 1, maHDToKhai.CellTemplate.ColIndex - 1].Text = currentValue;
                    }
                }

                // numberChange counts the rows that the two period routines below add or change. A
                // positive value forces renumbering and regrouping, so that later steps see the
                // new rows.
                int numberChange = 0;

                if ((iCol == COL_TEN_HD) || (iCol == COL_KY_KE) || (iCol == COL_TU_NGAY) || (iCol == COL_DEN_NGAY) || (iCol == COL_COT_AD) || (iCol == COL_COT_AE))
                {
                    // Stable payment-period splitting is tried first. The split at year boundaries
                    // runs only when the first routine changed nothing.
                    numberChange = TinhKyThanhToanOnDinh(sheetData, sheetInfo, PeriodInfo, COL_KY_KE, (int)iRow, COL_MA_HD, COL_TEN_HD, COL_TU_NGAY, COL_DEN_NGAY, COL_COT_AD, COL_COT_AE, COL_STT, COL_COT_AF, listSheet2Col, listSheet2Col2, COL_KY_TT, iRowGoc);
                    if (numberChange == 0)
                    {
                        numberChange = TuDongTachNeuVatNam(sheetData, sheetInfo, (int)iRow, COL_MA_HD, COL_TEN_HD, COL_TU_NGAY, COL_DEN_NGAY, COL_COT_AE, COL_STT, COL_COT_AF, listSheet2Col, listSheet2Col2, COL_KY_TT, COL_KY_KE, iRowGoc);
                    }
                    if (numberChange > 0)
                    {
                        TinhLaiSTT(sheetData, sheetInfo, COL_STT, COL_MA_HD);
                        iOrderHasChilds = LayCacHangCungHopDong(sheetData, sheetInfo, COL_STT);
                    }
                }

                // Any column from AA through AI, or the contract name, resets the contract totals
                // and rebuilds them from each period row. Column AJ is excluded because a direct
                // edit of it is summed separately below.
                if ((iOrderHasChilds.Count > 0) && ((iCol == COL_TEN_HD) || ((iCol >= COL_KY_KE) && (iCol < COL_TONG_GIA_TRI_HD))))
                {
                    // iRowGoc is read again because regrouping may have moved the contract row.
                    iRowGoc = iOrderHasChilds[iOrderParent][0];
                    // Revenue in AI is cleared only for name, period or date edits. Total value in
                    // AJ is always cleared before the loop accumulates into it.
                    if ((iCol == COL_TEN_HD) || (iCol == COL_KY_KE) || (iCol == COL_TU_NGAY) || (iCol == COL_DEN_NGAY) || (iCol == COL_COT_AD) || (iCol == COL_COT_AE)) sheetData.Cells[iRowGoc - 1, COL_DOANH_THU - 1].Value = 0;
                    sheetData.Cells[iRowGoc - 1, COL_TONG_GIA_TRI_HD - 1].Value = 0;
                    for (int i = 0; i < iOrderHasChilds[iOrderParent].Count; i++)
                    {
                        int iRowCurrent = iOrderHasChilds[iOrderParent][i];
                        // Index 0 is the contract row, whose AH is zeroed. Every later row is a
                        // period row that updates its year display and adds into the contract
                        // totals.
                        if (i == 0) sheetData.Cells[iRowCurrent - 1, COL_COT_AH - 1].Value = 0;
                        else
                        {
                            AutoShowYear(sheetData, iRowCurrent, COL_MA_HD, COL_TU_NGAY, COL_DEN_NGAY, COL_COT_AD);
                            bool isChangeNgay = true;
                            // isChangeNgay tells TinhTongGiaTriHD whether the edit touched name,
                            // period or date columns, as opposed to other columns in the AA–AI
                            // range.
                            if ((iCol == COL_TEN_HD) || (iCol == COL_KY_KE) || (iCol == COL_TU_NGAY) || (iCol == COL_DEN_NGAY) || (iCol == COL_COT_AD) || (iCol == COL_COT_AE)) isChangeNgay = true;
                            else isChangeNgay = false;
                            TinhTongGiaTriHD(sheetData, iRowGoc, iRowCurrent, COL_MA_HD, COL_TU_NGAY, COL_DEN_NGAY, COL_COT_AE, COL_COT_AF, COL_TONG_GIA_TRI_HD, COL_COT_AH, COL_COT_AG, COL_DOANH_THU, isChangeNgay);
                        }
                    }
                }
                // A direct edit of a period's total value (AJ) is summed back into the group,
                // except for the MA_HOP_DONG contract.
                if (valueMaHD != MA_HOP_DONG)
                    if (iCol == COL_TONG_GIA_TRI_HD) SumTinhTongGiaTriHD(sheetData, iOrderHasChilds[iOrderParent], COL_TONG_GIA_TRI_HD, COL_TU_NGAY, COL_DEN_NGAY, COL_COT_AF);

                // The monthly average revenue (AK) is derived from the AJ totals just rebuilt, so
                // it must run after the totals loop.
                if (iOrderHasChilds.Count > 0)
                    if (((iCol == COL_TEN_HD) || ((iCol >= COL_KY_KE) && (iCol <= COL_TONG_GIA_TRI_HD)))) DoanhThuBinhQuanThangCuaHD(sheetData, COL_TONG_GIA_TRI_HD, COL_DOANH_THU_BQ_THANG, COL_MA_HD, COL_DOANH_THU, iOrderHasChilds[iOrderParent]);

                // Yearly revenue (AL) is recomputed over all groups, passing -1 as the last
                // argument.
                if ((iCol == COL_TEN_HD) || (iCol == COL_TONG_GIA_TRI_HD) || (iCol == COL_KY_KE) || (iCol == COL_TU_NGAY) || (iCol == COL_DEN_NGAY) || (iCol == COL_COT_AE) || (iCol == COL_DOANH_THU))
                    TongDoanhThuPhatSinhTrongNam(sheetData, iOrderHasChilds, COL_COT_AD, COL_TONG_GIA_TRI_HD, COL_DOANH_THU_NAM, COL_STT, -1);

                // The tax liability flag (AM) depends on the monthly average and yearly revenue,
                // so it runs after both are updated.
                if ((iCol == COL_TEN_HD) || (iCol == COL_TONG_GIA_TRI_HD) || (iCol == COL_KY_KE) || (iCol == COL_TU_NGAY) || (iCol == COL_DEN_NGAY) || (iCol == COL_COT_AE) || (iCol == COL_DOANH_THU) || (iCol == COL_DOANH_THU_NAM)) CaNhanPhaiNopThue(sheetData, iOrderHasChilds, PeriodInfo, COL_MA_HD, COL_DOANH_THU_BQ_THANG, COL_DOANH_THU_NAM, COL_STT, COL_CA_NHAN_NOP_THUE, COL_TU_NGAY, COL_DEN_NGAY, COL_COT_AF);

                // Taxable revenue for the period (AQ) is recomputed for edits in columns AA
                // through AP. A direct edit of AQ is instead summed into the group for contracts
                // other than MA_HOP_DONG.
                if (iOrderHasChilds.Count > 0 && (iCol == COL_TEN_HD || (iCol >= COL_KY_KE && iCol < COL_DOANH_THU_KY_TT))) DoanhThuTinhTheTrongKy(sheetData, iOrderHasChilds, COL_MA_HD, COL_STT, COL_CA_NHAN_NOP_THUE, COL_DOANH_THU_KY_TT, COL_TONG_GIA_TRI_HD, COL_TU_NGAY, COL_DEN_NGAY);
                if (valueMaHD != MA_HOP_DONG)
                    if (iCol == COL_DOANH_THU_KY_TT) SumDoanhThuTinhTheTrongKy(sheetData, iOrderHasChilds[iOrderParent], COL_DOANH_THU_KY_TT, COL_TU_NGAY, COL_DEN_NGAY);

                // The totals from AJ go into indicator ct23 on sheet 0 and those from AQ into
                // ct24. Each is refreshed only when its source column range was affected.
                if (iOrderHasChilds.Count > 0 && (iCol == COL_TEN_HD || (iCol >= COL_KY_KE && iCol <= COL_TONG_GIA_TRI_HD)))
                    TongDoanhThuPhatSinhTrongKyCuaToKhai(winFpSpread.Sheets[0], sheetData, PeriodInfo, cell_ct23, iOrderHasChilds, COL_COT_AF, COL_TONG_GIA_TRI_HD, COL_TU_NGAY, COL_DEN_NGAY, COL_MA_HD);

                if (iOrderHasChilds.Count > 0 && (iCol == COL_TEN_HD || (iCol >= COL_KY_KE && iCol <= COL_DOANH_THU_KY_TT))) TongDoanhThuTinhThueCuaToKhai(winFpSpread.Sheets[0], sheetData, PeriodInfo, cell_ct24, iOrderHasChilds, COL_COT_AF, COL_DOANH_THU_KY_TT, COL_TU_NGAY, COL_DEN_NGAY, COL_MA_HD);

                if (iCol == COL_TEN_HD)
                {
                    // After a name change, a rule that two contracts may not be consecutive is
                    // checked with the message from zero-based row 51.
                    string msgLienTiep = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                    Check2HopDongKhongDuocLienTiep(sheetData, sheetInfo, COL_STT, COL_MA_HD, COL_TEN_HD, msgLienTiep, true);
                }

                // Locking and unlocking of contract and period rows is recomputed from the current
                // grouping and the column groups built above.
                if ((iCol == COL_TEN_HD) || (iCol == COL_KY_KE) || (iCol == COL_TU_NGAY) || (iCol == COL_DEN_NGAY) || (iCol == COL_COT_AE) || (iCol == COL_DOANH_THU) || (iCol == COL_TONG_GIA_TRI_HD) || (iCol == COL_DOANH_THU_NAM))
                    LockUnLockDongHopDongHoacKy(sheetData, sheetInfo, COL_STT, COL_MA_HD, COL_KY_TT, COL_COT_AF, listSheet2Col, listSheet2Col2, ListKyKeCols, ListNgayCols, ModifiedRowColList, ListTenHDCols, ListSaveCol2, COL_TU_NGAY, COL_DEN_NGAY, ListTongGiaTriCols, COL_DOANH_THU_NAM, COL_CA_NHAN_NOP_THUE, ListReadOnlyCols, iOrderHasChilds);

                // A failed payment-type check after a name change stops the handler before
                // contract status is propagated to period rows.
                if (iCol == COL_TEN_HD)
                    if (!CheckChonLoaiNopThue(winFpSpread, ToKhaiInfo, PeriodInfo)) { return; }
                if ((iCol == COL_TEN_HD) || (iCol == COL_KY_KE) || (iCol == COL_TU_NGAY) || (iCol == COL_DEN_NGAY) || (iCol == COL_COT_AE) || (iCol == COL_TT_HOP_DONG) || (iCol == COL_MA_HD_TO_KHAI))
                {
                    // The status code, status text and contract declaration code of each group's
                    // contract row are copied to all rows of that group, using the edited row's
                    // parent sequence number.
                    string sttParent = sheetData.Cells[(int)iRow - 1, COL_STT - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(sttParent))
                    {
                        foreach (KeyValuePair<string, List<int>> item in iOrderHasChilds)
                        {
                            string maTTHopDong = sheetData.Cells[item.Value[0] - 1, COL_MA_TT_HD - 1].Text.Trim();
                            string ttHopDong = sheetData.Cells[item.Value[0] - 1, COL_TT_HOP_DONG - 1].Text.Trim();
                            string maHDKhai = sheetData.Cells[item.Value[0] - 1, COL_MA_HD_TO_KHAI - 1].Text.Trim();

                            // sttParent is cut to the part before the first dot, so for "3.2" all
                            // three propagation calls get "3".
                            if (sttParent.IndexOf(".") >= 0) sttParent = sttParent.Substring(0, sttParent.IndexOf("."));
                            Set1RowHDToAllRowKy(sheetData, item.Value, COL_STT, COL_MA_TT_HD, maTTHopDong, sttParent);
                            Set1RowHDToAllRowKy(sheetData, item.Value, COL_STT, COL_TT_HOP_DONG, ttHopDong, sttParent);
                            Set1RowHDToAllRowKy(sheetData, item.Value, COL_STT, COL_MA_HD_TO_KHAI, maHDKhai, sttParent);
                        }
                    }
                }
                // After rows were added or changed by period splitting, the indicator 23 check is
                // run on the AM flag of the edited row's group.
                if (numberChange > 0)
                    CheckChiTieu23BoTichDongHD(sheetData, iOrderHasChilds[iOrderParent], COL_CA_NHAN_NOP_THUE);
                // The edited row's height is adjusted last, after all of its cells have been
                // rewritten.
                GeneralFunctions.SetRowHeight(sheetData, (int)iRow);
            }
            catch (Exception ex)
            {
                // As in the other handler, the failure is logged with the method name and not
                // rethrown, so any steps after the failing one are skipped.
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
    }
}
