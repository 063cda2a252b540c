/*
 * Drives the main sheet of a personal income tax settlement form in a FarPoint spread. It fills
 * and clears taxpayer and agent fields, keeps groups of check-box cells mutually exclusive, locks
 * or unlocks dependent cells and rows, writes amounts out in words, colours invalid cells pink and
 * copies the tax code into exported XML. Cells are addressed by ids such as "C_7", which
 * GeneralFunctions.ArrayCellId turns into an array whose element 1 is used as the row and element
 * 0 as the column. On load, AutoBindData_0 runs LockIV, LockVb and LockHeader without clearing
 * data; on a click, ButtonClick_0 routes by row to the same three methods with clearing on. The
 * header boxes C_7 to C_13 and the options L_91 to L_97 are read and written by several of these
 * methods, so changing one method's cell ids or branches changes what the others see.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using System.Drawing;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Class xử lý tờ khai quyết toán TNCN
    /// </summary>
    public class PersonalIncomeTaxSettlementHandler
    {
        /// <summary>
        /// Hàm gọi sự kiện load dữ liệu bắt đầu vào màn hình Tờ khai
        /// </summary>
        /// <param name="sView"></param>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Order matters here. LockIV first settles which header boxes may stay checked and
            // locks the L options. LockVb then locks rows 108 to 116 from the options that are
            // left. LockHeader last fills the party details from the final box states. With
            // isClearData false, LockIV leaves the stored fee and option values alone, so a
            // reopened form keeps its data. Failures are only logged, so loading goes on with
            // whatever state was reached.
            try
            {
                LockIV(sView, ToKhaiInfo, false);
                LockVb(sView, ToKhaiInfo, false);
                LockHeader(sView, ToKhaiInfo, TTinChung, false);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm gọi sự kiện Change value từng ô
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Int64 iRow, Int64 iCol)
        {
            try
            {
                // F_130 and F_136 hold amounts; AB_130 and AB_136 receive the same amounts written
                // out in words by MoneyHelpers.MoneyToText.
                int[] TotalGrossIncomTax10 = GeneralFunctions.ArrayCellId("F_130");
                int[] TotalGrossIncomTax10BC = GeneralFunctions.ArrayCellId("AB_130");

                int[] TotalGrossIncomTax20 = GeneralFunctions.ArrayCellId("F_136");
                int[] TotalGrossIncomTax20BC = GeneralFunctions.ArrayCellId("AB_136");

                SheetView fpSheetView = winFpSpread.Sheets[0];
                double TotalGrossIncomTaxValue30 = Convert.ToDouble(fpSheetView.Cells[TotalGrossIncomTax10[1], TotalGrossIncomTax10[0]].Value);
                string numberToText = "";
                // The words are rewritten only when the changed row equals the amount cell's row
                // index plus one; a change reported for any other row leaves AB_130 as it is.
                if (iRow == (TotalGrossIncomTax10[1] + 1))
                {
                    numberToText = MoneyHelpers.MoneyToText(TotalGrossIncomTaxValue30.ToString());
                    fpSheetView.Cells[TotalGrossIncomTax10BC[1], TotalGrossIncomTax10BC[0]].Value = numberToText;
                }

                // F_136 is also the fee cell that LockIV locks and, on a click, sets to 0; AB_136
                // is rewritten only here, so it refreshes only when this method runs for the
                // matching row.
                double TotalGrossIncomTaxValue20 = Convert.ToDouble(fpSheetView.Cells[TotalGrossIncomTax20[1], TotalGrossIncomTax20[0]].Value);
                if (iRow == (TotalGrossIncomTax20[1] + 1))
                {
                    numberToText = MoneyHelpers.MoneyToText(TotalGrossIncomTaxValue20.ToString());
                    fpSheetView.Cells[TotalGrossIncomTax20BC[1], TotalGrossIncomTax20BC[0]].Value = numberToText;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm gọi sự kiện nhấn button html
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // The active sheet is used here, while CellChange_0 and isValidDuLieuTK always
                // read sheet 0.
                int sheetIndex = winFpSpread.ActiveSheetIndex;
                SheetView fpSpread = winFpSpread.Sheets[sheetIndex];

                // These ranges are zero-based row indexes of the clicked cell. Rows 90-96 hold the
                // four L-column options, and rows 6-13 hold the header boxes C_7 to C_13.
                if (idxRow >= 90 && idxRow <= 96)
                    LockVb(fpSpread, ToKhaiInfo, true, idxRow, idxCol);

                // The ranges 90-96 and 6-13 do not overlap, so a click runs at most one of LockVb
                // and LockIV, each with isClearData true.
                if (idxRow >= 6 && idxRow <= 13)
                {
                    LockIV(fpSpread, ToKhaiInfo, true, idxRow, idxCol);
                }

                // Rows 6, 8 and 12 lie inside the 6-13 range, so LockHeader runs after LockIV has
                // already unchecked any conflicting boxes. It then fills or blanks the details
                // from the adjusted states. Clicks on rows 7, 9, 10, 11 and 13 skip this step.
                if (idxRow == 6 || idxRow == 8 || idxRow == 12)
                {
                    LockHeader(fpSpread, ToKhaiInfo, TTinChung, true, idxRow, idxCol);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // The Lock methods log and rethrow, so an error there is logged twice before it
                // reaches the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Hàm điền hoặc xóa thông tin người nộp thuế và đại lý thuế theo các ô chọn
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="toKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="isClearData"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        private void LockHeader(SheetView sView, HTKKCMCToKhaiInfo toKhaiInfo, HTKKCMCTTinChungInfo TTinChung, bool isClearData, int idxRow = -1, int idxCol = -1)
        {
            // Reads C_7, C_9 and C_13 and copies values from TTinChung into the detail cells, or
            // blanks them, so the sheet matches the current boxes. Anything typed by hand into
            // these cells is overwritten or erased whenever this runs.
            try
            {
                #region cell check
                int[] ckXacdinhDaiLyThue = GeneralFunctions.ArrayCellId("C_7");
                int[] ckTncnDaiLyThue = GeneralFunctions.ArrayCellId("C_9");
                int[] ckTcDaiLyThue = GeneralFunctions.ArrayCellId("C_13");
                int[] txtTenNNT7 = GeneralFunctions.ArrayCellId("I_19");
                int[] txtMaSoThue7 = GeneralFunctions.ArrayCellId("I_21");
                int[] txtTenNNT9 = GeneralFunctions.ArrayCellId("I_23");
                int[] txtMaSoThue9 = GeneralFunctions.ArrayCellId("I_25");
                int[] txtSdt = GeneralFunctions.ArrayCellId("I_27");
                int[] txtDienThoaiNNT = GeneralFunctions.ArrayCellId("F_29");
                int[] txtEmailNNT = GeneralFunctions.ArrayCellId("T_29");
                int[] txtTenDonViTndl = GeneralFunctions.ArrayCellId("Q_31");
                int[] txtMstTndl = GeneralFunctions.ArrayCellId("F_33");
                int[] txtSoHdTdl = GeneralFunctions.ArrayCellId("K_35");
                int[] txtNgayKyHdTndl = GeneralFunctions.ArrayCellId("T_35");
                int[] txtTenDL = GeneralFunctions.ArrayCellId("F_67");
                int[] txtMaSoThueDlc = GeneralFunctions.ArrayCellId("F_69");
                int[] txtSdtTc = GeneralFunctions.ArrayCellId("F_80");
                int[] txtEmailTc = GeneralFunctions.ArrayCellId("S_80");
                #endregion

                bool ckbXacdinhDaiLyThue = ConvertHelpers.ToBoolOrDefault(sView.Cells[ckXacdinhDaiLyThue[1], ckXacdinhDaiLyThue[0]].Value, false);
                bool ckbTncnDaiLyThue = ConvertHelpers.ToBoolOrDefault(sView.Cells[ckTncnDaiLyThue[1], ckTncnDaiLyThue[0]].Value, false);
                bool ckbTcDaiLyThue = ConvertHelpers.ToBoolOrDefault(sView.Cells[ckTcDaiLyThue[1], ckTcDaiLyThue[0]].Value, false);

                // Either C_7 or C_9 fills both the taxpayer block (I_19, I_21, F_29, T_29) and the
                // agent block (Q_31, F_33, K_35, T_35).
                if (ckbXacdinhDaiLyThue || ckbTncnDaiLyThue)
                {
                    sView.Cells[txtTenNNT7[1], txtTenNNT7[0]].Text = TTinChung.tenNNT;

                    // A 13-character tax code gets a hyphen after its tenth character, e.g.
                    // 0123456789001 becomes 0123456789-001; any other length is shown as stored. A
                    // null mst throws here, and the error is logged and rethrown.
                    if (TTinChung.mst.Length == 13)
                    {
                        sView.Cells[txtMaSoThue7[1], txtMaSoThue7[0]].Text = TTinChung.mst.Insert(10, "-");
                    }
                    else
                        sView.Cells[txtMaSoThue7[1], txtMaSoThue7[0]].Text = TTinChung.mst;
                    sView.Cells[txtDienThoaiNNT[1], txtDienThoaiNNT[0]].Text = TTinChung.dthoaiNNT;
                    sView.Cells[txtEmailNNT[1], txtEmailNNT[0]].Text = TTinChung.emailNNT;

                    // tờ khai ủy quyền
                    sView.Cells[txtTenDonViTndl[1], txtTenDonViTndl[0]].Text = TTinChung.tenDLyThue;
                    // The agent's code follows the same hyphen rule as the taxpayer's.
                    if (TTinChung.mstDLyThue.Length == 13)
                    {
                        sView.Cells[txtMstTndl[1], txtMstTndl[0]].Text = TTinChung.mstDLyThue.Insert(10, "-");
                    }
                    else
                        sView.Cells[txtMstTndl[1], txtMstTndl[0]].Text = TTinChung.mstDLyThue;
                    sView.Cells[txtSoHdTdl[1], txtSoHdTdl[0]].Text = TTinChung.soHDongDLyThue;
                    sView.Cells[txtNgayKyHdTndl[1], txtNgayKyHdTndl[0]].Text = TTinChung.ngayKyHDDLyThue;
                }
                else
                {
                    // With neither C_7 nor C_9 checked, both blocks are blanked, so unchecking the
                    // last of the two erases what was shown.
                    sView.Cells[txtTenNNT7[1], txtTenNNT7[0]].Text = "";
                    sView.Cells[txtMaSoThue7[1], txtMaSoThue7[0]].Text = "";
                    sView.Cells[txtDienThoaiNNT[1], txtDienThoaiNNT[0]].Text = "";
                    sView.Cells[txtEmailNNT[1], txtEmailNNT[0]].Text = "";

                    sView.Cells[txtTenDonViTndl[1], txtTenDonViTndl[0]].Text = "";
                    sView.Cells[txtMstTndl[1], txtMstTndl[0]].Text = "";
                    sView.Cells[txtSoHdTdl[1], txtSoHdTdl[0]].Text = "";
                    sView.Cells[txtNgayKyHdTndl[1], txtNgayKyHdTndl[0]].Text = "";
                }
                // C_13 fills F_67, F_69, F_80 and S_80 with the taxpayer's own name, code, phone
                // and email, not with the agent fields. F_69 is the cell that checkTKChinh later
                // validates as a tax code or citizen ID.
                if (ckbTcDaiLyThue)
                {
                    sView.Cells[txtTenDL[1], txtTenDL[0]].Text = TTinChung.tenNNT;

                    if (TTinChung.mst.Length == 13)
                    {
                        sView.Cells[txtMaSoThueDlc[1], txtMaSoThueDlc[0]].Text = TTinChung.mst.Insert(10, "-");
                    }
                    else
                        sView.Cells[txtMaSoThueDlc[1], txtMaSoThueDlc[0]].Text = TTinChung.mst;
                    sView.Cells[txtSdtTc[1], txtSdtTc[0]].Text = TTinChung.dthoaiNNT;
                    sView.Cells[txtEmailTc[1], txtEmailTc[0]].Text = TTinChung.emailNNT;

                }
                else
                {
                    // Unchecking C_13 blanks these four cells, which also empties the F_69 value
                    // that checkTKChinh would check.
                    sView.Cells[txtTenDL[1], txtTenDL[0]].Text = "";

                    sView.Cells[txtMaSoThueDlc[1], txtMaSoThueDlc[0]].Text = "";
                    sView.Cells[txtSdtTc[1], txtSdtTc[0]].Text = "";
                    sView.Cells[txtEmailTc[1], txtEmailTc[0]].Text = "";
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Hàm chỉ cho chọn 1 trong 4 ô và khóa mở các dòng 108 - 116
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="toKhaiInfo"></param>
        /// <param name="isClearData"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        private void LockVb(SheetView sView, HTKKCMCToKhaiInfo toKhaiInfo, bool isClearData, int idxRow = -1, int idxCol = -1)
        {
            try
            {
                int[] ckTongThueThuNhap = GeneralFunctions.ArrayCellId("L_91");
                int[] ckThueTNCN = GeneralFunctions.ArrayCellId("L_93");
                int[] ckThueTNDN = GeneralFunctions.ArrayCellId("L_95");
                int[] ckThueKhac = GeneralFunctions.ArrayCellId("L_97");

                FarPoint.Win.Spread.Cell cell_ckTongThueThuNhap = sView.Cells[ckTongThueThuNhap[1], ckTongThueThuNhap[0]];
                FarPoint.Win.Spread.Cell cell_ckThueTNCN = sView.Cells[ckThueTNCN[1], ckThueTNCN[0]];
                FarPoint.Win.Spread.Cell cell_ckThueTNDN = sView.Cells[ckThueTNDN[1], ckThueTNDN[0]];
                FarPoint.Win.Spread.Cell cell_ckThueKhac = sView.Cells[ckThueKhac[1], ckThueKhac[0]];

                // The array order fixes each option's index: L_91 is 0, L_93 is 1, L_95 is 2 and
                // L_97 is 3. The idx chosen below picks from this order.
                FarPoint.Win.Spread.Cell[] cellArr = { cell_ckTongThueThuNhap, cell_ckThueTNCN, cell_ckThueTNDN, cell_ckThueKhac };

                //chi chon 1 trong 4 option
                int idx = -1;
                bool isChecked = false;
                // The clicked row is matched against each option's row. idx stays -1 when no
                // option row matches, as with the default idxRow of -1, and then no box is
                // unchecked.
                if (idxRow == ckTongThueThuNhap[1])
                {
                    idx = 0;
                    isChecked = ConvertHelpers.ToBoolOrDefault(cell_ckTongThueThuNhap.Value, false);
                }
                else if (idxRow == ckThueTNCN[1])
                {
                    idx = 1;
                    isChecked = ConvertHelpers.ToBoolOrDefault(cell_ckThueTNCN.Value, false);
                }
                else if (idxRow == ckThueTNDN[1])
                {
                    idx = 2;
                    isChecked = ConvertHelpers.ToBoolOrDefault(cell_ckThueTNDN.Value, false);
                }
                else if (idxRow == ckThueKhac[1])
                {
                    idx = 3;
                    isChecked = ConvertHelpers.ToBoolOrDefault(cell_ckThueKhac.Value, false);
                }
                // Only a box that ends up checked clears the others. Clicking L_95 so it becomes
                // checked sets L_91, L_93 and L_97 to false, while clicking it off leaves the rest
                // as they are, so at most one option stays checked.
                if (idx >= 0 && isChecked)
                {
                    for (int i = 0; i < cellArr.Length; i++)
                    {
                        if (i != idx)
                            cellArr[i].Value = false;
                    }
                }

                // Rows 108 to 116 follow L_95 and L_97. With either one checked, true is passed as
                // both flags to lockUnlockMultiCellsStatic; otherwise false is passed. This runs
                // on every call, including load, so the row state is refreshed even when no box
                // changed.
                bool isLocked = ConvertHelpers.ToBoolOrDefault(cell_ckThueTNDN.Value, false)
                    || ConvertHelpers.ToBoolOrDefault(cell_ckThueKhac.Value, false);
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, toKhaiInfo.SheetInfos[0], 108, 116, isLocked, isLocked);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Hàm khóa mở các ô chọn đầu tờ khai, mục ủy quyền và các dòng liên quan
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="toKhaiInfo"></param>
        /// <param name="isClearData"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        private void LockIV(SheetView sView, HTKKCMCToKhaiInfo toKhaiInfo, bool isClearData, int idxRow = -1, int idxCol = -1)
        {
            // Handles the four header boxes C_7, C_9, C_11 and C_13 and the cells that depend on
            // them: the L_91 to L_97 options shared with LockVb, the fee cell F_136, and rows
            // 23-29 and 56-61.
            try
            {
                #region cell check
                int[] ckXacdinhDaiLyThue = GeneralFunctions.ArrayCellId("C_7");
                int[] ckTncnDaiLyThue = GeneralFunctions.ArrayCellId("C_9");
                int[] ckTcDaiLyThue = GeneralFunctions.ArrayCellId("C_11");
                int[] ckTcDvicDaiLyThue = GeneralFunctions.ArrayCellId("C_13");

                /*UyQuyen*/
                int[] ckTndl = GeneralFunctions.ArrayCellId("L_91");
                int[] ckNnt = GeneralFunctions.ArrayCellId("L_93");
                int[] ckNntUyQuyen = GeneralFunctions.ArrayCellId("L_95");
                int[] ckDcduUyQuyen = GeneralFunctions.ArrayCellId("L_97");

                int[] udUyQuyen = GeneralFunctions.ArrayCellId("T_29");
                int[] nntUyQuyen = GeneralFunctions.ArrayCellId("T_28");

                int[] ctPhiUyquyen = GeneralFunctions.ArrayCellId("F_136");
                #endregion
                #region cell control

                FarPoint.Win.Spread.Cell cell_chkXacdinhDaiLyThue = sView.Cells[ckXacdinhDaiLyThue[1], ckXacdinhDaiLyThue[0]];
                FarPoint.Win.Spread.Cell cell_chkTncnDaiLyThue = sView.Cells[ckTncnDaiLyThue[1], ckTncnDaiLyThue[0]];
                FarPoint.Win.Spread.Cell cell_chkTcDaiLyThue = sView.Cells[ckTcDaiLyThue[1], ckTcDaiLyThue[0]];
                FarPoint.Win.Spread.Cell cell_chkTcDvicDaiLyThue = sView.Cells[ckTcDvicDaiLyThue[1], ckTcDvicDaiLyThue[0]];

                /*UyQuyen*/
                FarPoint.Win.Spread.Cell cell_ckTndlUyQuyen = sView.Cells[ckTndl[1], ckTndl[0]];
                FarPoint.Win.Spread.Cell cell_ckNntUyQuyen = sView.Cells[ckNnt[1], ckNnt[0]];
                FarPoint.Win.Spread.Cell cell_ckNntorgUyQuyen = sView.Cells[ckNntUyQuyen[1], ckNntUyQuyen[0]];
                FarPoint.Win.Spread.Cell cell_ckDcduUyQuyen = sView.Cells[ckDcduUyQuyen[1], ckDcduUyQuyen[0]];

                FarPoint.Win.Spread.Cell cell_udUyQuyen = sView.Cells[udUyQuyen[1], udUyQuyen[0]];
                FarPoint.Win.Spread.Cell cell_nntUyQuyen = sView.Cells[nntUyQuyen[1], nntUyQuyen[0]];

                FarPoint.Win.Spread.Cell cell_ctPhiUyquyen = sView.Cells[ctPhiUyquyen[1], ctPhiUyquyen[0]];

                // Only the first matching branch runs, so their order decides the result. C_7
                // checked with C_11 unchecked locks and unchecks C_9 and C_13. C_7 and C_11 both
                // checked fall through to the third branch instead, which locks only C_13 and
                // leaves C_9 open.
                if (ConvertHelpers.ToBoolOrDefault(cell_chkXacdinhDaiLyThue.Value, false) && !ConvertHelpers.ToBoolOrDefault(cell_chkTcDaiLyThue.Value, false))
                {
                    cell_chkTncnDaiLyThue.Locked = true;
                    cell_chkTcDvicDaiLyThue.Locked = true;
                    cell_chkTncnDaiLyThue.Value = false;
                    cell_chkTcDvicDaiLyThue.Value = false;
                }
                else if (ConvertHelpers.ToBoolOrDefault(cell_chkTncnDaiLyThue.Value, false) && !ConvertHelpers.ToBoolOrDefault(cell_chkTcDaiLyThue.Value, false))
                {
                    cell_chkXacdinhDaiLyThue.Locked = true;
                    cell_chkTcDvicDaiLyThue.Locked = true;
                    cell_chkXacdinhDaiLyThue.Value = false;
                    cell_chkTcDvicDaiLyThue.Value = false;
                }
                else if (ConvertHelpers.ToBoolOrDefault(cell_chkTcDaiLyThue.Value, false))
                {
                    // C_11 alone, or C_11 together with C_7 or C_9, reaches this branch and blocks
                    // only C_13.
                    cell_chkTcDvicDaiLyThue.Locked = true;
                    cell_chkTcDvicDaiLyThue.Value = false;
                }
                else if (ConvertHelpers.ToBoolOrDefault(cell_chkTcDvicDaiLyThue.Value, false))
                {
                    // C_13 checked while the other three are unchecked locks and unchecks all
                    // three, so C_13 stands alone.
                    cell_chkXacdinhDaiLyThue.Locked = true;
                    cell_chkXacdinhDaiLyThue.Value = false;
                    cell_chkTncnDaiLyThue.Locked = true;
                    cell_chkTncnDaiLyThue.Value = false;
                    cell_chkTcDaiLyThue.Locked = true;
                    cell_chkTcDaiLyThue.Value = false;
                }
                else if (!ConvertHelpers.ToBoolOrDefault(cell_chkXacdinhDaiLyThue.Value, false)
                    && !ConvertHelpers.ToBoolOrDefault(cell_chkTncnDaiLyThue.Value, false)
                    && !ConvertHelpers.ToBoolOrDefault(cell_chkTcDaiLyThue.Value, false)
                    && !ConvertHelpers.ToBoolOrDefault(cell_chkTcDvicDaiLyThue.Value, false))
                {
                    // Every combination of the four boxes matches exactly one of these five
                    // branches, and this last one is reached only when all four are unchecked. It
                    // is the only place a box is unlocked again, so unchecking the box that locked
                    // the others reopens every box.
                    cell_chkXacdinhDaiLyThue.Locked = false;
                    cell_chkXacdinhDaiLyThue.Value = false;
                    cell_chkTncnDaiLyThue.Locked = false;
                    cell_chkTncnDaiLyThue.Value = false;
                    cell_chkTcDaiLyThue.Locked = false;
                    cell_chkTcDaiLyThue.Value = false;
                    cell_chkTcDvicDaiLyThue.Locked = false;
                    cell_chkTcDvicDaiLyThue.Value = false;
                }

                // F_136 is editable only while C_11 is checked. L_97 is locked by C_7, and L_91,
                // L_93 and L_95 are locked by C_9 or C_13. These values are read after the
                // branches above, so they reflect any boxes those branches unchecked.
                cell_ctPhiUyquyen.Locked = !ConvertHelpers.ToBoolOrDefault(cell_chkTcDaiLyThue.Value, false);
                cell_ckDcduUyQuyen.Locked = ConvertHelpers.ToBoolOrDefault(cell_chkXacdinhDaiLyThue.Value, false);
                cell_ckTndlUyQuyen.Locked = ConvertHelpers.ToBoolOrDefault(cell_chkTncnDaiLyThue.Value, false)
                    || ConvertHelpers.ToBoolOrDefault(cell_chkTcDvicDaiLyThue.Value, false);
                cell_ckNntUyQuyen.Locked = ConvertHelpers.ToBoolOrDefault(cell_chkTncnDaiLyThue.Value, false)
                    || ConvertHelpers.ToBoolOrDefault(cell_chkTcDvicDaiLyThue.Value, false);
                cell_ckNntorgUyQuyen.Locked = ConvertHelpers.ToBoolOrDefault(cell_chkTncnDaiLyThue.Value, false)
                    || ConvertHelpers.ToBoolOrDefault(cell_chkTcDvicDaiLyThue.Value, false);

                //remove data
                if (isClearData)
                {
                    // On a click, isClearData is true and these cells are reset whatever branch
                    // ran: F_136 goes to 0 and all four L options go to false, so any choice made
                    // in the LockVb group is lost when a header box is clicked. On load the flag
                    // is false and the stored values remain.
                    cell_ctPhiUyquyen.Value = 0;
                    cell_ckDcduUyQuyen.Value = false;
                    cell_ckTndlUyQuyen.Value = false;
                    cell_ckNntUyQuyen.Value = false;
                    cell_ckNntorgUyQuyen.Value = false;
                }
                #endregion


                // Rows 23-29 and 56-61 follow C_13 alone: its value is passed as both flags to
                // lockUnlockMultiCellsStatic for each range, using the first sheet's info.
                bool isLocked = ConvertHelpers.ToBoolOrDefault(cell_chkTcDvicDaiLyThue.Value, false);
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, toKhaiInfo.SheetInfos[0], 23, 29, isLocked, isLocked);
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, toKhaiInfo.SheetInfos[0], 56, 61, isLocked, isLocked);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Hàm validate dữ liệu tờ khai
        /// </summary>
        /// <param name="winFpSpread"></param>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Returns true whenever the check returns, because checkTKChinh catches its own
            // errors. Findings show only as pink cells and the tab colour, not in the result.
            try
            {
                checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// check màn hình TK chính
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                // level starts from the entry for key 0 in levelWarning, or from 0 when that key
                // is missing. This method only ever raises it to 2, and the final value is not
                // written back to the dictionary.
                levelWarning.TryGetValue(0, out level);

                //check lại mã số thuế hoặc CCCD
                int[] txtMstCnUt = GeneralFunctions.ArrayCellId("F_69");
                string txtMstCnUtText = ConvertHelpers.ToStringOrDefault(sView.Cells[txtMstCnUt[1], txtMstCnUt[0]].Value, "");
                // An empty F_69 is accepted. Only non-empty text that fails
                // ValidateBase.CheckMaSoThueCCCD marks the cell pink, with the message read from
                // cell E_13.
                if (!ValidateBase.CheckMaSoThueCCCD(txtMstCnUtText) && txtMstCnUtText.Length > 0)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, txtMstCnUt[1], txtMstCnUt[0],
                        HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"))
                    , 0);
                    level = 2;
                }



                //check hơp lệ các checkbox
                int[] ckXacdinhDaiLyThue = GeneralFunctions.ArrayCellId("C_7");
                int[] ckTncnDaiLyThue = GeneralFunctions.ArrayCellId("C_9");
                // The rule below goes by cell, not by variable name: C_11 checked while C_7 and
                // C_9 are both unchecked marks C_11 pink, with the message read from E_30.
                int[] ckTcDvicDaiLyThue = GeneralFunctions.ArrayCellId("C_11");
                int[] ckTcDaiLyThue = GeneralFunctions.ArrayCellId("C_13");

                bool ckbXacdinhDaiLyThue = ConvertHelpers.ToBoolOrDefault(sView.Cells[ckXacdinhDaiLyThue[1], ckXacdinhDaiLyThue[0]].Value, false);
                bool ckbTncnDaiLyThue = ConvertHelpers.ToBoolOrDefault(sView.Cells[ckTncnDaiLyThue[1], ckTncnDaiLyThue[0]].Value, false);
                bool ckbTcDvicDaiLyThue = ConvertHelpers.ToBoolOrDefault(sView.Cells[ckTcDvicDaiLyThue[1], ckTcDvicDaiLyThue[0]].Value, false);
                bool ckbTcDaiLyThue = ConvertHelpers.ToBoolOrDefault(sView.Cells[ckTcDaiLyThue[1], ckTcDaiLyThue[0]].Value, false);

                if (ckbTcDvicDaiLyThue && !(ckbXacdinhDaiLyThue || ckbTncnDaiLyThue))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, ckTcDvicDaiLyThue[1], ckTcDvicDaiLyThue[0],
                        HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30"))
                    , 0);
                    level = 2;
                }
                // Tab 0 turns pink for level 2 and yellow for level 1, which can only come from
                // levelWarning. It turns white for any other value, so a clean check also clears
                // an earlier colour.
                if (level == 2)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = Color.White;


            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed here, so the tab colour may be left as it was
                // before the check.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Hàm to xử lý trả dữ liệu cho XML: chép mã số thuế vào chỉ tiêu mã số thuế cũ
        /// </summary>
        /// <param name="PeriodInfo"></param>
        /// <param name="xmlNode"></param>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // The paths are relative, so xmlNode must be the direct parent of the HSoKhaiThue
                // element, as a whole XmlDocument is.
                var item = xmlNode.SelectSingleNode("HSoKhaiThue/TTinChung/TTinTKhaiThue/NNT/mst");
                // Nothing is written when the taxpayer's mst node is missing or empty. A
                // whitespace-only value passes this test and is copied as an empty string after
                // Trim.
                if (item == null || string.IsNullOrEmpty(item.InnerText)) return;
                string mstText = item.InnerText.Trim();

                var mstNode = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/mst_cu");
                // If mst_cu is absent, the value is dropped without error and no node is created.
                if (mstNode != null)
                {
                    mstNode.InnerText = mstText;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }



    }
}
