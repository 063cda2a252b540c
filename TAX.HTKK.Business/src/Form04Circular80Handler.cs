/*
 * Fills, recalculates and checks a tax form spread whose sheet 0 is the main form and sheet 1 is a
 * shareholder appendix grid. AutoBindData_0 writes period data into fixed cells. ClearData_0,
 * CellChange_0, UpdateFormula_0 and Refresh_0 keep two summary cells on sheet 0 (AB_32 and AB_33)
 * tied by formula to the cells BD32 and BD33. isValidDuLieuTK first colours the main sheet tab and
 * then checks every appendix row. It marks bad cells pink and colours the appendix tab from the
 * resulting warning level, where 2 is an error and 1 a warning. Cell ids come from
 * GeneralFunctions.ArrayCellId as [column, row], judging by how they index Cells[row, column].
 */
using FarPoint.Win.Spread;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class Form04Circular80Handler
    {
        #region Bind dữ liệu tờ khai
        /// <summary>
        /// Copies the settlement code and name, the lock state for declaration type "B" and the
        /// year into the main sheet and PeriodInfo.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int[] cellCode = GeneralFunctions.ArrayCellId("BE_10");
                int[] cellName = GeneralFunctions.ArrayCellId("BD_10");
                // The code and name are written only when the code is non-empty; otherwise BE_10
                // and BD_10 keep whatever they held. The code goes to BE_10 and the name to BD_10.
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    sView.Cells[cellCode[1], cellCode[0]].Text = PeriodInfo.MaQuyetToan;
                    sView.Cells[cellName[1], cellName[0]].Text = PeriodInfo.TenQuyetToan;
                }

               
                int[] cellLoaiToKhai = GeneralFunctions.ArrayCellId("N_23");
                int[] cellKetQuaGD = GeneralFunctions.ArrayCellId("AH_23");
                // Only type "B" touches these two cells, and it locks them. Any other type leaves
                // their lock state as it was, so nothing here unlocks them again.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    sView.Cells[cellLoaiToKhai[1], cellLoaiToKhai[0]].Locked = true;
                    sView.Cells[cellKetQuaGD[1], cellKetQuaGD[0]].Locked = true;
                }

                // Takes the year from the end date. For text shaped like dd/MM/yyyy the split
                // gives three parts, and the yyyy part replaces PeriodInfo.Nam when it differs.
                // Text with any other number of parts leaves Nam unchanged.
                string[] arrDenNgay = PeriodInfo.DenNgay.Split('/');
                if(arrDenNgay.Length == 3 && PeriodInfo.Nam != arrDenNgay[2])
                {
                    PeriodInfo.Nam = arrDenNgay[2];
                }
            }
            catch (Exception ex)
            {
                // Failures here, including a null DenNgay, are logged and swallowed, so binding
                // never stops the caller.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Khởi tạo dữ liệu
        //Tờ khai: Dữ liệu mặc định
        public void ClearData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Puts the default formulas on the main sheet, so AB_32 shows BD32 and AB_33 shows
                // BD33.
                var formulaGiaTriHangHoaDichVu = "BD32";
                var formulaDoanhThuTinhThue = "BD33";
                int startColIndex = HTKKFile.ColumnLettersToIndex("BD");
                int endColIndex = HTKKFile.ColumnLettersToIndex("BS");
                int[] cellIdTKGiaTriHangHoaDichVu = GeneralFunctions.ArrayCellId("AB_32");
                int[] cellIdTKDoanhThutinhThue = GeneralFunctions.ArrayCellId("AB_33");
                winFpSpread.Sheets[0].Cells[cellIdTKGiaTriHangHoaDichVu[1], cellIdTKGiaTriHangHoaDichVu[0]].Formula = formulaGiaTriHangHoaDichVu;
                winFpSpread.Sheets[0].Cells[cellIdTKDoanhThutinhThue[1], cellIdTKDoanhThutinhThue[0]].Formula = formulaDoanhThuTinhThue;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region Tính toán công thức
        /// <summary>
        /// Runs when a cell changes. Only the column index matters and iRow is not used. A change
        /// in the column of BD re-applies the AB_32 formula, a change in the column of BS
        /// re-applies the AB_33 formula, and any other column does nothing.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                var formulaGiaTriHangHoaDichVu = "BD32";
                var formulaDoanhThuTinhThue = "BD33";
                int startColIndex = HTKKFile.ColumnLettersToIndex("BD");
                int endColIndex = HTKKFile.ColumnLettersToIndex("BS");
                int[] cellIdTKGiaTriHangHoaDichVu = GeneralFunctions.ArrayCellId("AB_32");
                int[] cellIdTKDoanhThutinhThue = GeneralFunctions.ArrayCellId("AB_33");
                if (iCol == startColIndex) winFpSpread.Sheets[0].Cells[cellIdTKGiaTriHangHoaDichVu[1], cellIdTKGiaTriHangHoaDichVu[0]].Formula = formulaGiaTriHangHoaDichVu;
                if (iCol == endColIndex) winFpSpread.Sheets[0].Cells[cellIdTKDoanhThutinhThue[1], cellIdTKDoanhThutinhThue[0]].Formula = formulaDoanhThuTinhThue;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Unlike AutoBindData_0 and ClearData_0, this method logs and then rethrows, so
                // the caller sees the failure.
                throw ex;
            }
        }
        /// <summary>
        /// Re-applies both summary formulas unconditionally, with the same result as ClearData_0.
        /// </summary>
        public void UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                var formulaGiaTriHangHoaDichVu = "BD32";
                var formulaDoanhThuTinhThue = "BD33";
                int startColIndex = HTKKFile.ColumnLettersToIndex("BD");
                int endColIndex = HTKKFile.ColumnLettersToIndex("BS");
                int[] cellIdTKGiaTriHangHoaDichVu = GeneralFunctions.ArrayCellId("AB_32");
                int[] cellIdTKDoanhThutinhThue = GeneralFunctions.ArrayCellId("AB_33");
                winFpSpread.Sheets[0].Cells[cellIdTKGiaTriHangHoaDichVu[1], cellIdTKGiaTriHangHoaDichVu[0]].Formula = formulaGiaTriHangHoaDichVu;
                winFpSpread.Sheets[0].Cells[cellIdTKDoanhThutinhThue[1], cellIdTKDoanhThutinhThue[0]].Formula = formulaDoanhThuTinhThue;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Either clears or restores the two summary formulas, depending on actionType.
        /// </summary>
        public void Refresh_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int actionType)
        {
            try
            {
                var formulaGiaTriHangHoaDichVu = "BD32";
                var formulaDoanhThuTinhThue = "BD33";
                int startColIndex = HTKKFile.ColumnLettersToIndex("BD");
                int endColIndex = HTKKFile.ColumnLettersToIndex("BS");
                int[] cellIdTKGiaTriHangHoaDichVu = GeneralFunctions.ArrayCellId("AB_32");
                int[] cellIdTKDoanhThutinhThue = GeneralFunctions.ArrayCellId("AB_33");
                // With actionType 2 the formulas are removed and both cells are set to 0. They
                // stay 0 until a later call to this method with another actionType, ClearData_0 or
                // UpdateFormula_0 puts the formulas back. Any other actionType restores the
                // formulas.
                if (actionType == 2) {
                    winFpSpread.Sheets[0].Cells[cellIdTKGiaTriHangHoaDichVu[1], cellIdTKGiaTriHangHoaDichVu[0]].ResetFormula();
                    winFpSpread.Sheets[0].Cells[cellIdTKGiaTriHangHoaDichVu[1], cellIdTKGiaTriHangHoaDichVu[0]].Value = 0;
                    winFpSpread.Sheets[0].Cells[cellIdTKDoanhThutinhThue[1], cellIdTKDoanhThutinhThue[0]].ResetFormula();
                    winFpSpread.Sheets[0].Cells[cellIdTKDoanhThutinhThue[1], cellIdTKDoanhThutinhThue[0]].Value = 0;
                }
                else{
                    winFpSpread.Sheets[0].Cells[cellIdTKGiaTriHangHoaDichVu[1], cellIdTKGiaTriHangHoaDichVu[0]].Formula = formulaGiaTriHangHoaDichVu;
                    winFpSpread.Sheets[0].Cells[cellIdTKDoanhThutinhThue[1], cellIdTKDoanhThutinhThue[0]].Formula = formulaDoanhThuTinhThue;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Logic kiểm tra dữ liệu khi nhấn nút Kiểm tra (chỉ bôi nền thông báo lỗi)

        /// <summary>
        /// Kiểm tra hợp lệ dữ liệu tờ khai
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="levelWarning">[mức lỗi tại Tab thứ k]</param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Runs the main sheet check and then the appendix check. It returns true whenever both
            // finish, so the outcome of validation is shown only by the pink cells and tab
            // colours, not by the return value. Any exception is logged and rethrown.
            try
            {
                checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                checkPL4_1(winFpSpread.Sheets[1], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Does no cell checks. It only colours tab 0 from levelWarning[0]: 2 gives pink, 1 gives
        /// yellow, and anything else, including a missing key (TryGetValue yields 0), gives white.
        /// </summary>
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                //Mức cảnh báo của Sheet thứ [0]
                int warningTab0;
                levelWarning.TryGetValue(0, out warningTab0);
                if (warningTab0 == 2) // lỗi nghiêm trọng
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (warningTab0 == 1) // cảnh báo
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks each appendix row. The text columns E, R, AG, AM, AR and AW are required, the tax
        /// codes in L and Y are checked only when present, AR and AW must be past dates with AW not
        /// before AR, and BD and BS must be non-zero. Rows that share the CC key are also flagged.
        /// After the loop, tab 1 is coloured pink, yellow or white from the final level.
        /// </summary>
        private void checkPL4_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                //Mức cảnh báo của Sheet thứ [1]
                int warningTab1;
                // A missing key gives 0. warningTab1 is a local copy: raising it below changes
                // only the tab colour and never writes back into levelWarning.
                levelWarning.TryGetValue(1, out warningTab1);

                // A hidden appendix sheet returns before any cell is cleared or marked and before
                // tab 1 is coloured, so earlier marks and colours stay as they were.
                if (!sView.Visible) return;

                HTKKCMCSheetInfo sheetInfoPL4_1 = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tableInfoPL4_1 = sheetInfoPL4_1.Tables[0];
                // The template's start row minus one is used as the sheet row index of the first
                // data row, and data row i is read at rowStartPL4_1 + i.
                int rowStartPL4_1 = tableInfoPL4_1.Location.DataLocationTemplateRowStart - 1;
                string cellStringE = "";
                string cellStringL = "";
                string cellStringR = "";
                string cellStringY = "";
                string cellStringAG = "";
                string cellStringAM = "";
                string cellStringAR = "";
                string cellStringAW = "";
                double cellDoubleBD = 0;
                double cellDoubleBS = 0;

                // Only the column part [0] of each id is kept. The row comes from the loop, so the
                // "_23" row in these ids has no effect.
                int cellETableId = GeneralFunctions.ArrayCellId("E_23")[0];
                int cellLTableId = GeneralFunctions.ArrayCellId("L_23")[0];
                int cellRTableId = GeneralFunctions.ArrayCellId("R_23")[0];
                int cellYTableId = GeneralFunctions.ArrayCellId("Y_23")[0];
                int cellAGTableId = GeneralFunctions.ArrayCellId("AG_23")[0];
                int cellAMTableId = GeneralFunctions.ArrayCellId("AM_23")[0];
                int cellARTableId = GeneralFunctions.ArrayCellId("AR_23")[0];
                int cellAWTableId = GeneralFunctions.ArrayCellId("AW_23")[0];
                int cellBDTableId = GeneralFunctions.ArrayCellId("BD_23")[0];
                int cellBSTableId = GeneralFunctions.ArrayCellId("BS_23")[0];
                int cellCCTableId = GeneralFunctions.ArrayCellId("CC_23")[0];


                // The row count comes from the table's RowsValues, not from the sheet. Sheet rows
                // beyond that count are never checked.
                for (int i = 0; i < tableInfoPL4_1.RowsValues.Count; i++)
                {
                    cellStringE = sView.Cells[rowStartPL4_1 + i, cellETableId].Text;
                    cellStringL = sView.Cells[rowStartPL4_1 + i, cellLTableId].Text;
                    cellStringR = sView.Cells[rowStartPL4_1 + i, cellRTableId].Text;
                    cellStringY = sView.Cells[rowStartPL4_1 + i, cellYTableId].Text;
                    cellStringAG = sView.Cells[rowStartPL4_1 + i, cellAGTableId].Text;
                    cellStringAM = sView.Cells[rowStartPL4_1 + i, cellAMTableId].Text;
                    cellStringAR = sView.Cells[rowStartPL4_1 + i, cellARTableId].Text;
                    cellStringAW = sView.Cells[rowStartPL4_1 + i, cellAWTableId].Text;
                    // BD and BS are read from the cell Value as numbers. All other columns are
                    // read as displayed Text.
                    cellDoubleBD = ConvertHelpers.ConvertToDouble(sView.Cells[rowStartPL4_1 + i, cellBDTableId].Value);
                    cellDoubleBS = ConvertHelpers.ConvertToDouble(sView.Cells[rowStartPL4_1 + i, cellBSTableId].Value);
                    // The CC cell holds the key used for the duplicate check below.
                    string strCheckTrung = ConvertHelpers.ConvertCellValueToText(sView, rowStartPL4_1 + i, cellCCTableId);
                    // Bỏ đỏ làm lại
                    HTKKFile.RemoveValidate(sView, rowStartPL4_1 + i, cellETableId);
                    // Old marks on all ten checked columns of the row are cleared first, so a
                    // corrected cell loses its pink mark. Only cells that still fail are marked
                    // again. CC itself is never cleared or marked.
                    HTKKFile.RemoveValidate(sView, rowStartPL4_1 + i, cellLTableId);
                    HTKKFile.RemoveValidate(sView, rowStartPL4_1 + i, cellRTableId);
                    HTKKFile.RemoveValidate(sView, rowStartPL4_1 + i, cellYTableId);
                    HTKKFile.RemoveValidate(sView, rowStartPL4_1 + i, cellAGTableId);
                    HTKKFile.RemoveValidate(sView, rowStartPL4_1 + i, cellAMTableId);
                    HTKKFile.RemoveValidate(sView, rowStartPL4_1 + i, cellARTableId);
                    HTKKFile.RemoveValidate(sView, rowStartPL4_1 + i, cellAWTableId);
                    HTKKFile.RemoveValidate(sView, rowStartPL4_1 + i, cellBDTableId);
                    HTKKFile.RemoveValidate(sView, rowStartPL4_1 + i, cellBSTableId);

                    //E (DANH SÁCH CỔ ĐÔNG LÀ CÁ NHÂN)
                    if (string.IsNullOrEmpty(cellStringE))
                    {
                        // An empty required text field (E, R, AG, AM, AR or AW) gets the message
                        // taken from id E_13 and raises the tab level to 2.
                        HTKKFile.SetNodeBackGroundPink(sView, rowStartPL4_1 + i, cellETableId, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        warningTab1 = 2;
                    }
                    //L (MÃ SỐ THUẾ CỦA CỔ ĐÔNG)
                    if (!string.IsNullOrEmpty(cellStringL))
                    {
                        // The tax code in L is optional. Only a non-empty value is passed to
                        // ValidateBase.CheckMaSoThue, and a rejected value gets the E_17 message.
                        // Column Y below follows the same rule.
                        if (!ValidateBase.CheckMaSoThue(cellStringL))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStartPL4_1 + i, cellLTableId, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")));
                            warningTab1 = 2;
                        }
                    }

                    //R (DANH SÁCH CỔ ĐÔNG LÀ TO CHUC)
                    if (string.IsNullOrEmpty(cellStringR))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStartPL4_1 + i, cellRTableId, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        warningTab1 = 2;
                    }
                    //Y (MÃ SỐ THUẾ CỦA TỔ CHỨC)
                    if (!string.IsNullOrEmpty(cellStringY))
                    {
                        if (!ValidateBase.CheckMaSoThue(cellStringY))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStartPL4_1 + i, cellYTableId, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")));
                            warningTab1 = 2;
                        }
                    }

                    //AG (SỐ QUYẾT ĐỊNH THÀNH LẬP DOANH NGHIỆP CÓ VỐN ĐẦU TƯ NƯỚC NGOÀI)
                    if (string.IsNullOrEmpty(cellStringAG))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStartPL4_1 + i, cellAGTableId, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        warningTab1 = 2;
                    }
                    //AM (SỐ GIẤY PHÉP ĐẦU TƯ)
                    if (string.IsNullOrEmpty(cellStringAM))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStartPL4_1 + i, cellAMTableId, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        warningTab1 = 2;
                    }
                    //AR (NGÀY SỞ HỮU THỰC TẾ)
                    var dateSoHuu = ConvertHelpers.ConvertToDateTime(cellStringAR, "dd/MM/yyyy");
                    // The date is parsed before the emptiness test because the AW check below
                    // compares against dateSoHuu.
                    if (string.IsNullOrEmpty(cellStringAR))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStartPL4_1 + i, cellARTableId, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        warningTab1 = 2;
                    }
                    else
                    {
                        // DateTime.MinValue is taken as the sign that the text did not parse as
                        // dd/MM/yyyy, and the cell gets the E_29 message.
                        if (dateSoHuu == DateTime.MinValue)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStartPL4_1 + i, cellARTableId, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29")));
                            warningTab1 = 2;
                        }
                        else if (dateSoHuu.CompareTo(DateTime.Today) >= 0)
                        {
                            // The ownership date must be strictly before today. A date equal to
                            // today also fails with E_30, because CompareTo returns 0 and the test
                            // is >= 0.
                            HTKKFile.SetNodeBackGroundPink(sView, rowStartPL4_1 + i, cellARTableId, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30")));
                            warningTab1 = 2;
                        }
                    }

                    //AW (NGÀY THAY ĐỔI THÔNG TIN ĐĂNG KÝ THUẾ)
                    if (string.IsNullOrEmpty(cellStringAW))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStartPL4_1 + i, cellAWTableId, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        warningTab1 = 2;
                    }
                    else
                    {
                        var dateAWTableId = ConvertHelpers.ConvertToDateTime(cellStringAW, "dd/MM/yyyy");
                        // AW follows the same parse and past-date rules as AR, plus an order rule
                        // against AR.
                        if (dateAWTableId == DateTime.MinValue)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStartPL4_1 + i, cellAWTableId, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29")));
                            warningTab1 = 2;
                        }
                        else if (dateAWTableId.CompareTo(DateTime.Today) >= 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStartPL4_1 + i, cellAWTableId, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30")));
                            warningTab1 = 2;
                        }
                        // Ngày thay đổi không được trước ngày sở hữu
                        else if (dateAWTableId.CompareTo(dateSoHuu) < 0)
                        {
                            // For example, AR = 15/03/2020 and AW = 10/03/2020 gives CompareTo < 0
                            // and the E_31 message. When AR failed to parse, dateSoHuu is
                            // MinValue, so this test cannot fire.
                            HTKKFile.SetNodeBackGroundPink(sView, rowStartPL4_1 + i, cellAWTableId, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_31")));
                            warningTab1 = 2;
                        }
                    }

                    //BD (SỐ LƯỢNG CỔ PHIẾU SỞ HỮU)
                    if (cellDoubleBD == 0)
                    {
                        // Only a value exactly equal to 0 is rejected, with the E_13 message. BS
                        // below follows the same rule.
                        HTKKFile.SetNodeBackGroundPink(sView, rowStartPL4_1 + i, cellBDTableId, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        warningTab1 = 2;
                    }
                    //BS (TỶ LỆ SỞ HỮU): không cho nhập 0
                    if (cellDoubleBS == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStartPL4_1 + i, cellBSTableId, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        warningTab1 = 2;
                    }

                    //Check trùng dữ liệu trong lưới
                    int check = tableInfoPL4_1.RowsValues.Count(p => p.RowValue[12].Equals(strCheckTrung.Trim()));
                    if (check > 1)
                    {
                        // A duplicate marks E, R, AG, AM, AR and AW with the E_25 message and
                        // passes i + 1, the 1-based data row number. L, Y, BD and BS are not
                        // marked for duplicates.
                        HTKKFile.SetNodeBackGroundPink(sView, rowStartPL4_1 + i, cellETableId, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")), i+1);
                        HTKKFile.SetNodeBackGroundPink(sView, rowStartPL4_1 + i, cellRTableId, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")), i + 1);
                        HTKKFile.SetNodeBackGroundPink(sView, rowStartPL4_1 + i, cellAGTableId, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")), i + 1);
                        HTKKFile.SetNodeBackGroundPink(sView, rowStartPL4_1 + i, cellAMTableId, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")), i + 1);
                        warningTab1 = 2;

                        HTKKFile.SetNodeBackGroundPink(sView, rowStartPL4_1 + i, cellARTableId, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")), i + 1);
                        warningTab1 = 2;
                        HTKKFile.SetNodeBackGroundPink(sView, rowStartPL4_1 + i, cellAWTableId, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")), i + 1);
                        warningTab1 = 2;
                    }
                }

                //Mức cảnh báo của Sheet thứ [1]
                if (warningTab1 == 2) // lỗi nghiêm trọng
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (warningTab1 == 1) // cảnh báo
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;

            }
            catch (Exception ex)
            {
                // Logged and rethrown, so isValidDuLieuTK rethrows it in turn.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
    }
}
