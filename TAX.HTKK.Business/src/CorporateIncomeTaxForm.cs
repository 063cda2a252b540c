/*
 * Holds the per-form rules behind a spreadsheet-based corporate income tax declaration with four
 * sheets: sheet 0 is the main declaration, sheets 1 and 2 hold appendix tables, and sheet 3 is the
 * supplementary adjustment sheet. Period and supplementary-filing checks show a message dialog and
 * return false on the first failed rule. Binding and button clicks route through two helpers. One
 * helper switches the preferential-rate field [26] between free text and a numeric cell. The other
 * locks or unlocks the [32] group. The three Validate methods colour invalid cells and set their
 * sheet's tab colour, and isValidDuLieuTK passes only when all three tabs end white.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Drawing;
using System.Globalization;
using System.IO;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Every cell position used here comes from GeneralFunctions.ArrayCellId. Index [1] of the
    /// result is always used as the grid row and index [0] as the column.
    /// </summary>
    public class CorporateIncomeTaxForm
    {
        #region Khởi tạo
        /// <summary>
        /// Accepts either a lone "0" or a semicolon-separated list of whole numbers from 1 to 99
        /// with no leading zero. For example, "10;15" and "5" match, while "0;5", "100", "05" and
        /// "10;" do not. It is used only for [26] when the preferential checkbox is ticked.
        /// </summary>
        Regex regexCt26_mulVal = new Regex(@"^0$|^([1-9][0-9]?)(;[1-9][0-9]?)*$");

        /// <summary>
        /// The checkbox cell that decides whether [26] is free text checked by the regex or a
        /// numeric cell.
        /// </summary>
        string cellId_ckbUuDai = "H_47";
        string cellId_ct26 = "K_47";
        string pathCt26 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct26";
        /// <summary>
        /// One shared instance; the NumberCellType_ct26 getter re-applies its settings every time
        /// it is read.
        /// </summary>
        NumberCellType numberCellType_ct26 = new NumberCellType();

        string cellId_ct29 = "K_50";
        /// <summary>
        /// The [29] formula when the checkbox is clear. With K41 = 1000000, K42 = 20 and K47 = 50:
        /// 1000000*20/100 = 200000, then *50/100 = 100000, rounded to 0 decimals.
        /// </summary>
        string formulaCt29 = @"ROUND(K41*K42/100*K47/100,0)";
        string pathCt29 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct29";

        string cellId_ct30 = "K_51";

        string cellId_ct30a = "K_52";

        string cellId_ct30b = "K_53";

        string cellId_ct31 = "K_54";
        /// <summary>
        /// Static-cell path used by FillSupplementaryTaxAdjustment to find [31] in the earlier
        /// declaration's sheet info.
        /// </summary>
        string pathCt31 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct31";

        //Không được xóa
        int[] CellId_ckbUuDai { get { return GeneralFunctions.ArrayCellId(cellId_ckbUuDai); } }

        int[] CellId_ct26 { get { return GeneralFunctions.ArrayCellId(cellId_ct26); } }
        /// <summary>
        /// Each read sets 3 decimal places, "." as the separator and an upper limit of 100 on the
        /// shared cell type before returning it. Every cell given this type therefore shares the
        /// same object.
        /// </summary>
        NumberCellType NumberCellType_ct26 { get { numberCellType_ct26.DecimalPlaces = 3; numberCellType_ct26.DecimalSeparator = "."; numberCellType_ct26.MaximumValue = 100; return numberCellType_ct26; } }

        int[] CellId_ct29 { get { return GeneralFunctions.ArrayCellId(cellId_ct29); } }

        int[] CellId_ct30 { get { return GeneralFunctions.ArrayCellId(cellId_ct30); } }
        int[] CellId_ct30a { get { return GeneralFunctions.ArrayCellId(cellId_ct30a); } }
        int[] CellId_ct30b { get { return GeneralFunctions.ArrayCellId(cellId_ct30b); } }

        int[] CellId_ct31 { get { return GeneralFunctions.ArrayCellId(cellId_ct31); } }

        string cellId_ct32 = "F_56";
        int[] CellId_ct32 { get { return GeneralFunctions.ArrayCellId(cellId_ct32); } }
        /// <summary>
        /// Validation marks problems on this cell, but the value it checks is read from the P_58
        /// cell.
        /// </summary>
        string cellId_ct32a = "H_58";
        //Dùng cho validate
        string cellIdValue_ct32a = "P_58";
        int[] CellId_ct32a { get { return GeneralFunctions.ArrayCellId(cellId_ct32a); } }
        int[] CellIdValue_ct32a { get { return GeneralFunctions.ArrayCellId(cellIdValue_ct32a); } }
        string cellId_ct32b = "H_60";
        int[] CellId_ct32b { get { return GeneralFunctions.ArrayCellId(cellId_ct32b); } }
        string cellId_ct32c = "H_62";
        int[] CellId_ct32c { get { return GeneralFunctions.ArrayCellId(cellId_ct32c); } }
        string cellId_ct32d = "H_64";
        int[] CellId_ct32d { get { return GeneralFunctions.ArrayCellId(cellId_ct32d); } }

        string cellId_ngayKy = "J_69";
        int[] CellId_ngayKy { get { return GeneralFunctions.ArrayCellId(cellId_ngayKy); } }

        /// <summary>
        /// Cells whose text HTKKFile.GetMessage reads to build the tooltip shown when Validate_0
        /// marks a [32] sub-field.
        /// </summary>
        int[] CellId_E25 { get { return GeneralFunctions.ArrayCellId("E_25"); } }
        int[] CellId_E30 { get { return GeneralFunctions.ArrayCellId("E_30"); } }
        int[] CellId_E22 { get { return GeneralFunctions.ArrayCellId("E_22"); } }
        int[] CellId_E38 { get { return GeneralFunctions.ArrayCellId("E_38"); } }

        /// <summary>
        /// Set only by AutoBindData_0 from the checkbox value at load time and passed into
        /// XuLyCheckBox_ThueSuatUuDai on later clicks.
        /// </summary>
        bool loadedValueCbxUuDai;


        #endregion Khởi tạo

        #region BScncbl: 2 - ValidatePeriod_ALL

        /// <summary>
        /// Runs the rules in a fixed order and stops at the first failure. The fiscal-year check
        /// shows no dialog here. Then come the future-period check and the year check, which
        /// accepts years 2000 through 2014 except 2014 Q4. For example, 2014 Q3 passes, while 2014
        /// Q4, 2015 Q1 and 1999 Q2 fail.
        /// </summary>
        public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                if (!GeneralFunctions.CheckNamTaiChinh(HeaderInfo.NgayBatDauNamTaiChinh))
                {
                    return false;
                }

                if (!ValidatePeriod_mskQuy(PeriodInfo))
                {
                    return false;
                }
                // A Nam or Quy that is not an integer throws here, and the catch logs it and
                // returns false without any dialog.
                int Nam = int.Parse(PeriodInfo.Nam);
                int Quy = int.Parse(PeriodInfo.Quy);
                if (Nam <= 1999)
                {
                    frmMessage sbw = new frmMessage("0067", "3", "", "Thông báo");
                    sbw.ShowDialog();
                    return false;
                }

                // The two conditions together make 2014 Q3 the latest accepted period.
                if (Nam > 2014 || (Nam == 2014 && Quy == 4))
                {
                    frmMessage sbw = new frmMessage("0341", "3", "", "Thông báo");
                    sbw.ShowDialog();
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        /// <summary>
        /// Compares the first day of the period with the first day of the current month. A period
        /// starting in the current month passes, and one starting in any later month is rejected
        /// with a dialog.
        /// </summary>
        public bool ValidatePeriod_mskQuy(HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Check kỳ tuyết đối < kỳ hiện tại
                DateTime dKyTuyetDoi = GeneralFunctions.NgayDauKyTinhThue(PeriodInfo);
                DateTime dKyHienTai = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                if (dKyTuyetDoi > dKyHienTai)
                {
                    frmMessage sbw = new frmMessage("0045", "3", "", "Thông báo");
                    sbw.ShowDialog();
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        #endregion 2 - ValidatePeriod_mskQuy

        #region BScncbl: 3 - BindSheetData

        /// <summary>
        /// Prepares sheet 0 after data is loaded. It records the checkbox value and applies the
        /// bind-mode rules for [26]/[29] and the lock state of the [32] group, so the cells match
        /// the saved data before the user edits anything.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView,
            HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Convert.ToBoolean on a null cell value gives false, so an empty checkbox counts
                // as unticked.
                loadedValueCbxUuDai = System.Convert.ToBoolean(sView.Cells[CellId_ckbUuDai[1], CellId_ckbUuDai[0]].Value);
                XuLyCheckBox_ThueSuatUuDai(sView, ToKhaiInfo, true, loadedValueCbxUuDai);
                XuLyCheckBox_Ct32(sView);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion 3 - BindSheetData

        #region BScncbl: 4 - KeyPress

        /// <summary>
        /// Reacts only to keys typed into the [26] cell on sheet 0 while the preferential checkbox
        /// is ticked, passing the event to GeneralFunctions.CompareKeycode with 2. Unlike the other
        /// handlers, it rethrows after logging, so the caller sees the failure.
        /// </summary>
        public void KeyPress(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
        {
            try
            {
                if (idxSheet == 0)
                {
                    FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                    if (idxRow == CellId_ct26[1] && idxCol == CellId_ct26[0])
                    {
                        bool cbxUuDai = System.Convert.ToBoolean(sView.Cells[CellId_ckbUuDai[1], CellId_ckbUuDai[0]].Value);
                        if (cbxUuDai)
                        {
                            GeneralFunctions.CompareKeycode(e, 2);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        #endregion 4 - KeyPress

        #region BScncbl: 5 - OnCellChange

        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion 5 - OnCellChange

        #region BScncbl: 6 - OnButtonClick

        /// <summary>
        /// Uses the active cell of the active sheet to tell which checkbox was clicked. It only
        /// matches when the active sheet has a checkbox at the same row and column as those on
        /// sheet 0.
        /// </summary>
        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int iCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int iRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                if (iCol == CellId_ckbUuDai[0] && iRow == CellId_ckbUuDai[1])
                {
                    // Passes false for isBindData, so ticking the box asks for confirmation and
                    // unticking it resets [26] to 0.
                    XuLyCheckBox_ThueSuatUuDai(winFpSpread.ActiveSheet, ToKhaiInfo, false, loadedValueCbxUuDai);
                }
                else if (iCol == CellId_ct32[0] && iRow == CellId_ct32[1])
                {
                    XuLyCheckBox_Ct32(winFpSpread.ActiveSheet);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion 6 - OnButtonClick

        #region BScncbl: 7 - isValidDuLieuTK

        /// <summary>
        /// All three validators run before any tab is checked, so every sheet's cell marks are
        /// refreshed on each call. Each validator catches its own exceptions, so one failing does
        /// not stop the others. A yellow tab (warning) also fails this check, because only white
        /// passes.
        /// </summary>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
            Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
            Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
            if ((winFpSpread.TabStrip[0].BackColor != Color.White) ||
                (winFpSpread.TabStrip[1].BackColor != Color.White) ||
                winFpSpread.TabStrip[2].BackColor != Color.White
                )
                return false;
            return true;
        }

        /// <summary>
        /// Checks sheet 0: the [26] format when the preferential box is ticked, and the four [32]
        /// sub-fields when the [32] box is ticked. At the end, borderColor 2 turns the first tab
        /// pink, 1 turns it yellow and 0 turns it white.
        /// </summary>
        public void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];

                int borderColor = 0;

                // Text is used rather than Value because, when the box is ticked, [26] has no
                // numeric cell type and may hold a semicolon list.
                string ct26Val = sView.Cells[CellId_ct26[1], CellId_ct26[0]].Text;
                bool cbxUuDai = Convert.ToBoolean(sView.Cells[CellId_ckbUuDai[1], CellId_ckbUuDai[0]].Value);
                if (cbxUuDai)
                {
                    if (!regexCt26_mulVal.IsMatch(ct26Val))
                    {
                        borderColor = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, CellId_ct26[1], CellId_ct26[0], false);
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, CellId_ct26[1], CellId_ct26[0], false);
                }

                bool cbxPhanBo = Convert.ToBoolean(sView.Cells[CellId_ct32[1], CellId_ct32[0]].Value);
                if (cbxPhanBo)
                {
                    string ct32aVal = sView.Cells[CellIdValue_ct32a[1], CellIdValue_ct32a[0]].Text;
                    // Empty text or 0 counts as missing. Text that is not an integer throws, the
                    // catch logs it, and the tab colour from the previous run is left as it was.
                    if (string.IsNullOrEmpty(ct32aVal) || int.Parse(ct32aVal) == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct32a[1], CellId_ct32a[0], HTKKFile.GetMessage(winFpSpread, CellId_E30[1], CellId_E30[0]), 0);
                        borderColor = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, CellId_ct32a[1], CellId_ct32a[0], false);
                    string ct32bVal = sView.Cells[CellId_ct32b[1], CellId_ct32b[0]].Text;
                    if (string.IsNullOrEmpty(ct32bVal))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct32b[1], CellId_ct32b[0], HTKKFile.GetMessage(winFpSpread, CellId_E22[1], CellId_E22[0]), 0);
                        borderColor = 2;
                    }
                    else
                    {
                        DateTime tempDate;
                        // Only the exact dd/MM/yyyy form parsed with the invariant culture is
                        // accepted. A one-digit day such as "5/03/…" fails and is marked invalid.
                        if (!DateTime.TryParseExact(ct32bVal, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out tempDate))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, CellId_ct32b[1], CellId_ct32b[0], "Ngày không hợp lệ", 0);
                            borderColor = 2;
                        }
                        else
                        {
                            // A date on or before the declaration deadline gets a yellow warning
                            // rather than a pink error. A later date clears the mark.
                            if (tempDate <= GeneralFunctions.GetHanNopToKhai(PeriodInfo, null))
                            {
                                HTKKFile.SetNodeBackGroundYellow(sView, CellId_ct32b[1], CellId_ct32b[0], HTKKFile.GetMessage(winFpSpread, CellId_E38[1], CellId_E38[0]));
                                borderColor = 1;
                            }
                            else
                                HTKKFile.RemoveValidate(sView, CellId_ct32b[1], CellId_ct32b[0], false);
                        }
                    }
                    object ct32cVal = sView.Cells[CellId_ct32c[1], CellId_ct32c[0]].Value;
                    double ct31Val = System.Convert.ToDouble(sView.Cells[CellId_ct31[1], CellId_ct31[0]].Value);
                    if (ct32cVal == null || System.Convert.ToDouble(ct32cVal) == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct32c[1], CellId_ct32c[0], HTKKFile.GetMessage(winFpSpread, CellId_E22[1], CellId_E22[0]), 0);
                        borderColor = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, CellId_ct32c[1], CellId_ct32c[0], false);
                    object ct32dVal = sView.Cells[CellId_ct32d[1], CellId_ct32d[0]].Value;
                    if (ct32dVal == null || System.Convert.ToDouble(ct32dVal) == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct32d[1], CellId_ct32d[0], HTKKFile.GetMessage(winFpSpread, CellId_E22[1], CellId_E22[0]), 0);
                        borderColor = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, CellId_ct32d[1], CellId_ct32d[0], false);
                }
                else
                {
                    // With [32] unticked, XuLyCheckBox_Ct32 has already cleared or zeroed these
                    // cells, so any earlier marks are removed instead of re-checked.
                    HTKKFile.RemoveValidate(sView, CellId_ct32a[1], CellId_ct32a[0], false);
                    HTKKFile.RemoveValidate(sView, CellId_ct32b[1], CellId_ct32b[0], false);
                    HTKKFile.RemoveValidate(sView, CellId_ct32c[1], CellId_ct32c[0], false);
                    HTKKFile.RemoveValidate(sView, CellId_ct32d[1], CellId_ct32d[0], false);
                }
                if (borderColor == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (borderColor == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Checks sheet 1. In its first table, each row that needs validation must carry a
        /// well-formed tax code when one is entered. The sheet total must also equal the ct6 cell
        /// exactly, and any difference turns the tab pink.
        /// </summary>
        public void Validate_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int borderColor = 0;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];

                HTKKCMCTableInfo tInfo = sheetInfo.Tables[0];

                // Template positions are 1-based and grid indices are 0-based, so each template
                // row or column index has 1 subtracted throughout the validators.
                int iDataRowBegin = tInfo.Location.DataLocationTemplateRowStart - 1;

                HTKKCMCRowInfo rInfo = tInfo.RowsInfo;
                int iColumnSTT = rInfo.Cells[0].CellTemplate.ColIndex - 1;
                int iColumnMST = rInfo.Cells[1].CellTemplate.ColIndex - 1;
                int iColumnSDienThoai = rInfo.Cells[2].CellTemplate.ColIndex - 1;
                int iColumnSGiayChungNhan = rInfo.Cells[3].CellTemplate.ColIndex - 1;
                int iColumnNgayChungNhan = rInfo.Cells[4].CellTemplate.ColIndex - 1;
                int iColumnThueChuyenChuyen = rInfo.Cells[5].CellTemplate.ColIndex - 1;

                // Only slots 0 to 5 are filled; slots 6 and 7 stay null for every row passed to
                // HaveToValidateRow.
                string[] strRow = new string[8];

                bool haveToValidate;
                for (int i = 0; i < tInfo.RowsValues.Count; i++)
                {
                    strRow[0] = sView.Cells[iDataRowBegin + i, iColumnSTT].Text;
                    strRow[1] = sView.Cells[iDataRowBegin + i, iColumnMST].Text;
                    strRow[2] = sView.Cells[iDataRowBegin + i, iColumnSDienThoai].Text;
                    strRow[3] = sView.Cells[iDataRowBegin + i, iColumnSGiayChungNhan].Text;
                    strRow[4] = sView.Cells[iDataRowBegin + i, iColumnNgayChungNhan].Text;
                    strRow[5] = sView.Cells[iDataRowBegin + i, iColumnThueChuyenChuyen].Text;


                    haveToValidate = GeneralFunctions.HaveToValidateRow(rInfo, strRow);
                    // A row that does not need validation only has its tax-code mark removed
                    // before moving on.
                    if (!haveToValidate)
                    {
                        HTKKFile.RemoveValidate(sView, iDataRowBegin + i, iColumnMST, false);
                        continue;
                    }

                    // An empty tax code is allowed. Only a non-empty value that fails
                    // CheckMaSoThue is marked.
                    if (!string.IsNullOrEmpty(strRow[1]) && !ValidateBase.CheckMaSoThue(strRow[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iDataRowBegin + i, iColumnMST, HTKKFile.GetMessage("0047"), 0);
                        borderColor = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, iDataRowBegin + i, iColumnMST, false);
                }

                // If either path is not among the static cells, Find returns null, the next lines
                // throw, and the catch logs it before the tab colour is set.
                HTKKCMCCellInfo compareCell = sheetInfo.StaticCells.Find(cell => cell.Path == @"PL01_1_TNDN/BangThueTNDNTamTinh/tongCot12");
                HTKKCMCCellInfo rootCell = sheetInfo.StaticCells.Find(cell => cell.Path == @"PL01_1_TNDN/ct6");
                int rootCellCol = rootCell.CellTemplate.ColIndex - 1;
                int rootCellRow = rootCell.CellTemplate.RowIndex - 1;
                int compareCellCol = compareCell.CellTemplate.ColIndex - 1;
                int compareCellRow = compareCell.CellTemplate.RowIndex - 1;
                double rootVal = Convert.ToDouble(sView.Cells[rootCellRow, rootCellCol].Value);
                double compareVal = Convert.ToDouble(sView.Cells[compareCellRow, compareCellCol].Value);
                // Exact double equality, so any difference at all, however small, is marked.
                if (compareVal != rootVal)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, compareCellRow, compareCellCol, HTKKFile.GetMessage("01B-TNDN009"), 0);
                    borderColor = 2;
                }
                else
                    HTKKFile.RemoveValidate(sView, compareCellRow, compareCellCol, false);

                if (borderColor == 2)
                    winFpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (borderColor == 1)
                    winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Checks sheet 2 table by table. Within each table, a visible row that needs validation
        /// must have column 1 filled, a well-formed tax code in column 2 if one is given, and a
        /// non-zero amount in column 5. The header's own fields 1, 2 and 5 are checked only when
        /// some row or the header itself needs validation. The tab colour is set once after all
        /// tables.
        /// </summary>
        public void Validate_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int borderColor = 0;

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[2];

                List<HTKKCMCTableInfo> tInfo = sheetInfo.Tables;

                HTKKCMCStaticOfTable headerTable1 = tInfo[0].Header;

                // Both arrays are reused across tables and rows, and a slot that is never written
                // keeps its earlier value or null. The header array fills slots 1, 2, 4 and 5, and
                // the row array fills slots 1 to 5 and 7.
                string[] strHeaderRow = new string[8];

                string[] strDataRow = new string[8];

                int iDataRowBegin;
                HTKKCMCStaticOfTable headerTable;
                HTKKCMCRowInfo rInfo;

                for (int j = 0; j < tInfo.Count; j++)
                {
                    headerTable = tInfo[j].Header;
                    rInfo = tInfo[j].RowsInfo;
                    iDataRowBegin = tInfo[j].Location.DataLocationTemplateRowStart - 1;

                    strHeaderRow[1] = sView.Cells[headerTable.StaticCells[1].CellTemplate.RowIndex - 1, headerTable.StaticCells[1].CellTemplate.ColIndex - 1].Text;
                    strHeaderRow[2] = sView.Cells[headerTable.StaticCells[2].CellTemplate.RowIndex - 1, headerTable.StaticCells[2].CellTemplate.ColIndex - 1].Text;
                    // The value is read through Convert.ToString, so an empty cell (null Value)
                    // gives an empty string. The same applies to columns 4 and 5 in the row loop.
                    strHeaderRow[4] = Convert.ToString(sView.Cells[headerTable.StaticCells[4].CellTemplate.RowIndex - 1, headerTable.StaticCells[4].CellTemplate.ColIndex - 1].Value);
                    strHeaderRow[5] = Convert.ToString(sView.Cells[headerTable.StaticCells[5].CellTemplate.RowIndex - 1, headerTable.StaticCells[5].CellTemplate.ColIndex - 1].Value);

                    // The header decision is computed before the row loop, so it depends only on
                    // the header cells and not on this table's rows.
                    bool haveToValidateHeader = GeneralFunctions.HaveToValidateHeaderRow(sView, headerTable1, tInfo[j].iColumnSTT, strHeaderRow);

                    bool haveToValidate = false;
                    for (int i = 0; i < tInfo[j].RowsValues.Count; i++)
                    {
                        strDataRow[1] = sView.Cells[iDataRowBegin + i, rInfo.Cells[1].CellTemplate.ColIndex - 1].Text;
                        strDataRow[2] = sView.Cells[iDataRowBegin + i, rInfo.Cells[2].CellTemplate.ColIndex - 1].Text;
                        strDataRow[3] = sView.Cells[iDataRowBegin + i, rInfo.Cells[3].CellTemplate.ColIndex - 1].Text;
                        strDataRow[4] = Convert.ToString(sView.Cells[iDataRowBegin + i, rInfo.Cells[4].CellTemplate.ColIndex - 1].Value);
                        strDataRow[5] = Convert.ToString(sView.Cells[iDataRowBegin + i, rInfo.Cells[5].CellTemplate.ColIndex - 1].Value);
                        strDataRow[7] = sView.Cells[iDataRowBegin + i, rInfo.Cells[7].CellTemplate.ColIndex - 1].Text;

                        // Hidden rows are treated as not needing validation even when they hold
                        // data, so their marks are removed.
                        bool visible = sView.Cells[iDataRowBegin + i, rInfo.Cells[1].CellTemplate.ColIndex - 1].Row.Visible;
                        bool haveToValidateRow = GeneralFunctions.HaveToValidateRow(rInfo, strDataRow) && visible;
                        if (haveToValidateRow)
                        {
                            // This flag is true if at least one visible row in the current table
                            // needs checking. It then forces the header checks below.
                            haveToValidate = true;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, iDataRowBegin + i, rInfo.Cells[1].CellTemplate.ColIndex - 1, false);
                            HTKKFile.RemoveValidate(sView, iDataRowBegin + i, rInfo.Cells[2].CellTemplate.ColIndex - 1, false);
                            HTKKFile.RemoveValidate(sView, iDataRowBegin + i, rInfo.Cells[5].CellTemplate.ColIndex - 1, false);
                            continue;
                        }

                        if (string.IsNullOrEmpty(strDataRow[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iDataRowBegin + i, rInfo.Cells[1].CellTemplate.ColIndex - 1, HTKKFile.GetMessage("0017"), 0);
                            borderColor = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, iDataRowBegin + i, rInfo.Cells[1].CellTemplate.ColIndex - 1, false);

                        if (!string.IsNullOrEmpty(strDataRow[2]) && !ValidateBase.CheckMaSoThue(strDataRow[2]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iDataRowBegin + i, rInfo.Cells[2].CellTemplate.ColIndex - 1, HTKKFile.GetMessage("0047"), 0);
                            borderColor = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, iDataRowBegin + i, rInfo.Cells[2].CellTemplate.ColIndex - 1, false);

                        // The amount in column 5 must parse as a number and be non-zero. Empty
                        // or 0 is marked as required.
                        if (string.IsNullOrEmpty(strDataRow[5]) || Convert.ToDouble(strDataRow[5]) == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iDataRowBegin + i, rInfo.Cells[5].CellTemplate.ColIndex - 1, HTKKFile.GetMessage("0017"), 0);
                            borderColor = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, iDataRowBegin + i, rInfo.Cells[5].CellTemplate.ColIndex - 1, false);
                    }
                    // Header marks are cleared only when neither any row nor the header itself
                    // called for validation.
                    if (!haveToValidate && !haveToValidateHeader)
                    {
                        HTKKFile.RemoveValidate(sView, headerTable.StaticCells[1].CellTemplate.RowIndex - 1, headerTable.StaticCells[1].CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sView, headerTable.StaticCells[2].CellTemplate.RowIndex - 1, headerTable.StaticCells[2].CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sView, headerTable.StaticCells[5].CellTemplate.RowIndex - 1, headerTable.StaticCells[5].CellTemplate.ColIndex - 1, false);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(strHeaderRow[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, headerTable.StaticCells[1].CellTemplate.RowIndex - 1, headerTable.StaticCells[1].CellTemplate.ColIndex - 1, HTKKFile.GetMessage("0017"), 0);
                            borderColor = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, headerTable.StaticCells[1].CellTemplate.RowIndex - 1, headerTable.StaticCells[1].CellTemplate.ColIndex - 1, false);
                        if (!string.IsNullOrEmpty(strHeaderRow[2]) && !ValidateBase.CheckMaSoThue(strHeaderRow[2]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, headerTable.StaticCells[2].CellTemplate.RowIndex - 1, headerTable.StaticCells[2].CellTemplate.ColIndex - 1, HTKKFile.GetMessage("0047"), 0);
                            borderColor = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, headerTable.StaticCells[2].CellTemplate.RowIndex - 1, headerTable.StaticCells[2].CellTemplate.ColIndex - 1, false);
                        // As with the rows, non-numeric text throws. The catch then logs it and
                        // skips both the remaining tables and the tab colour update.
                        if (string.IsNullOrEmpty(strHeaderRow[5]) || Convert.ToDouble(strHeaderRow[5]) == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, headerTable.StaticCells[5].CellTemplate.RowIndex - 1, headerTable.StaticCells[5].CellTemplate.ColIndex - 1, HTKKFile.GetMessage("0017"), 0);
                            borderColor = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, headerTable.StaticCells[5].CellTemplate.RowIndex - 1, headerTable.StaticCells[5].CellTemplate.ColIndex - 1, false);
                    }
                }
                if (borderColor == 2)
                    winFpSpread.TabStrip[2].BackColor = Color.Pink;
                else if (borderColor == 1)
                    winFpSpread.TabStrip[2].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[2].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion 7 - isValidDuLieuTK

        #region BScncbl: 8 - CheckKHBS

        /// <summary>
        /// Decides whether a supplementary filing may be created. It reads the filing number from
        /// the main data file name and rejects a date later than today. For the first supplement it
        /// requires the base file and a date no earlier than the allowed start. For later
        /// supplements it requires the previous one to exist and to be dated strictly earlier. Any
        /// exception returns false without a dialog.
        /// </summary>
        public bool CheckKHBS(string fullNameDataFileToKhaiChinh,
            string strFileNameExtend,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            bool isValid = true;
            try
            {
                // Example: for "…\XYZ12345678_03.xml", _fileName is "XYZ12345678_03.xml". The last
                // "_" is at index 11, so strFirstName is the first 3 characters, "XYZ". The two
                // characters after "_" give 3, so _so_lan is 2.
                string _fileName = fullNameDataFileToKhaiChinh.Substring(fullNameDataFileToKhaiChinh.LastIndexOf('\\') + 1);
                string strFirstName = _fileName.Substring(0, _fileName.LastIndexOf('_') - 8);
                string _ParentPath = fullNameDataFileToKhaiChinh.Substring(0, fullNameDataFileToKhaiChinh.LastIndexOf('\\'));
                int beginIndex = _fileName.LastIndexOf("_") + 1;
                // This assumes at least two digits follow the last underscore and eight characters
                // come before it. Shorter names throw, and the catch returns false.
                int _so_lan = int.Parse(_fileName.Substring(beginIndex, 2)) - 1;

                string so_Lan = _so_lan + "";
                // Numbers from 0 to 9 are zero-padded to two digits, so 0 becomes "00" and 2
                // becomes "02". Values of 10 and above are used as they are.
                if (_so_lan < 10)
                {
                    so_Lan = _so_lan.ToString().PadLeft(2, '0');
                }
                // The "d/M/yyyy" pattern is parsed with a null provider, which means the current
                // culture. A date later than now gives a negative difference and is rejected.
                DateTime dNgay_lap_kbhs = DateTime.ParseExact(PeriodInfo.NgayLapKHBS, "d/M/yyyy", null);
                DateTime today = DateTime.Now;
                TimeSpan diff = today - dNgay_lap_kbhs;
                if (diff.TotalDays < 0)
                {
                    frmMessage sbw = new frmMessage("0408", "3", "", "Thông báo");
                    sbw.ShowDialog();
                    return false;
                }

                // The eight characters before the underscore are replaced by "00000000". With the
                // example above, this gives "…\XYZ00000000_02.xml".
                string strFilePath = _ParentPath + "\\" + strFirstName + "00000000_" + so_Lan + ".xml";

                // "00" means the data file carried number 01, so the base declaration file must
                // exist on disk.
                if (so_Lan == "00")
                {
                    if (!File.Exists(strFilePath))
                    {
                        frmMessage sbw = new frmMessage("0405", "3", "", "Thông báo");
                        sbw.ShowDialog();
                        return false;
                    }
                    else
                    {
                        DateTime dNgay_bdau_ho_kbhs = GeneralFunctions.GetNgayBatDauDuocNopKHBS(PeriodInfo);
                        // DateTime.MinValue from GetNgayBatDauDuocNopKHBS turns the earliest-date
                        // check off.
                        if (dNgay_bdau_ho_kbhs != DateTime.MinValue
                            && dNgay_lap_kbhs < dNgay_bdau_ho_kbhs)
                        {
                            frmMessage sbw = new frmMessage("0406", "3", "", "Thông báo");
                            sbw.ShowDialog();
                            return false;
                        }
                    }
                }
                else if (so_Lan != "00")
                {
                    if (!GeneralFunctions.CheckKHBSLanTruoc(strFirstName, HeaderInfo, _so_lan))
                    {
                        frmMessage sbw = new frmMessage("0404", "3", "", "Thông báo");
                        sbw.ShowDialog();
                        return false;
                    }
                    else // So Sánh ngày lập bổ sung phải lớn hơn ngày lập thổ bổ sung lần trước 
                    {
                        DateTime dNgayLapKHBSLanTruoc = GeneralFunctions.getDateKHBS(strFirstName, HeaderInfo, _so_lan);
                        DateTime dNgayKHBSHienTai = DateTime.ParseExact(PeriodInfo.NgayLapKHBS, "d/M/yyyy", null);
                        TimeSpan tsHieu = dNgayKHBSHienTai - dNgayLapKHBSLanTruoc;
                        // A zero or negative gap is rejected, so the new date must come strictly
                        // after the previous supplement's date.
                        if (tsHieu.TotalDays <= 0)
                        {
                            frmMessage sbw = new frmMessage("0407", "3", "", "Thông báo");
                            sbw.ShowDialog();
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                isValid = false;
            }

            return isValid;
        }

        #endregion 8 - CheckKHBS

        #region BScncbl: 9 - FillSupplementaryTaxAdjustment

        /// <summary>
        /// Copies [31] into the adjustment block of sheet 3. ct4 gets the value stored in the
        /// earlier declaration's sheet info, ct5 gets the value now on sheet 0, and ct6 gets their
        /// difference. For example, an earlier 100 and a current 150 give ct4 = 100, ct5 = 150 and
        /// ct6 = 50.
        /// </summary>
        public void FillSupplementaryTaxAdjustment(FarPoint.Win.Spread.FpSpread winFpSpread,
            HTKKCMCSheetInfo KHBS_LanTruoc, HTKKCMCSheetInfo sKHBSInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[3];
                SheetView skbhlansau = winFpSpread.Sheets[0];

                double? _oldValue = null;
                double? _newValue = null;

                HTKKCMCCellInfo _ct31 = KHBS_LanTruoc.StaticCells.Find(cell => cell.Path == pathCt31);
                // When the earlier sheet info has no [31] cell, sheet 3 is left untouched.
                if (_ct31 != null)
                {
                    // The position comes from the earlier sheet info's template but is read from
                    // sheet 0, so both layouts must place [31] in the same cell. An empty cell
                    // reads as 0.
                    _oldValue = Convert.ToDouble(skbhlansau.Cells[_ct31.CellTemplate.RowIndex - 1, _ct31.CellTemplate.ColIndex - 1].Value);
                    _newValue = Convert.ToDouble(_ct31.Value);

                    if (_oldValue != null)
                    {
                        HTKKCMCCellInfo ctx = sKHBSInfo.StaticCells.Find(cell => cell.Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct4");
                        HTKKCMCCellInfo cty = sKHBSInfo.StaticCells.Find(cell => cell.Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct5");
                        HTKKCMCCellInfo ctz = sKHBSInfo.StaticCells.Find(cell => cell.Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct6");
                        // The formula is reset before each value is written, so the written value
                        // stays in the cell instead of a formula result.
                        sView.Cells[ctx.CellTemplate.RowIndex - 1, ctx.CellTemplate.ColIndex - 1].ResetFormula();
                        sView.Cells[ctx.CellTemplate.RowIndex - 1, ctx.CellTemplate.ColIndex - 1].Value = _newValue;
                        sView.Cells[cty.CellTemplate.RowIndex - 1, cty.CellTemplate.ColIndex - 1].ResetFormula();
                        sView.Cells[cty.CellTemplate.RowIndex - 1, cty.CellTemplate.ColIndex - 1].Value = _oldValue;
                        sView.Cells[ctz.CellTemplate.RowIndex - 1, ctz.CellTemplate.ColIndex - 1].ResetFormula();
                        sView.Cells[ctz.CellTemplate.RowIndex - 1, ctz.CellTemplate.ColIndex - 1].Value = _oldValue - _newValue;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion 9 - FillSupplementaryTaxAdjustment

        #region BScncbl: 12 - ApplyXmlFieldDefaults

        /// <summary>
        /// Adjusts the XML being exported. The accounting sub-item is copied into the first
        /// tieuMucHachToan element found anywhere in the document, but only when the period
        /// supplies a non-empty value. An empty ct32b element is marked xsi:nil="true".
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                XmlNode xnMLNS = xmlNode.SelectSingleNode("//tieuMucHachToan");
                if (xnMLNS != null && !string.IsNullOrEmpty(PeriodInfo.TieuMucHachToanVal))
                {
                    xnMLNS.InnerText = PeriodInfo.TieuMucHachToanVal;
                }
                XmlNode xnCt32b = xmlNode.SelectSingleNode("//CTieuTKhaiChinh/ct32b");
                if (xnCt32b != null && string.IsNullOrEmpty(xnCt32b.InnerText))
                    ((XmlElement)xnCt32b).SetAttribute("nil", "http://www.w3.org/2001/XMLSchema-instance", "true");
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion 12 - ApplyXmlFieldDefaults

        #region BScncbl: 13 - GetBudgetChapterNotes

        /// <summary>
        /// Returns two note lines built from the period's accounting sub-item, or null when it is
        /// empty. Callers must handle the null case. Errors are logged and rethrown.
        /// </summary>
        public string[] GetBudgetChapterNotes(HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                if (!string.IsNullOrEmpty(PeriodInfo.TieuMucHachToanVal))
                    return new string[] { "Hỗ trợ hạch toán MLNSNN:",
                    "Hạch toán chỉ tiêu [31] vào mục 1050, tiểu mục " + PeriodInfo.TieuMucHachToanVal };
                return null;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion 13 - GetBudgetChapterNotes

        #region BScncbl: Hàm con

        #region BScncbl: 1 - XuLyCheckBox_ThueSuatUuDai

        /// <summary>
        /// Applies the rules for the preferential checkbox. In both modes, a ticked box turns [26]
        /// into an untyped empty cell and sets [29] to 0 through ChangeValueCell with false. A
        /// clear box gives [26] the 0–100 numeric type and puts the formula back on [29]. Bind mode
        /// keeps an existing [26] value and fills only a null value with 0. Click mode asks for
        /// confirmation before clearing and, when unticking, always sets [26] to 0.
        /// </summary>
        private void XuLyCheckBox_ThueSuatUuDai(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, bool isBindData, bool cbxLoadedUuDai)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                //Checkbox Ưu Đãi
                bool cbxUuDai = System.Convert.ToBoolean(sView.Cells[CellId_ckbUuDai[1], CellId_ckbUuDai[0]].Value);
                if (isBindData)
                {
                    #region IsBindData = true
                    if (cbxUuDai)
                    {
                        // Resetting the cell type allows free text such as "10;15", which
                        // Validate_0 later checks against the regex.
                        sView.Cells[CellId_ct26[1], CellId_ct26[0]].ResetCellType(); ; //Bỏ Ràng Buộc kiểu cell
                        GeneralFunctions.ChangeValueCell(sView, CellId_ct26[1], CellId_ct26[0], false, "", "");

                        GeneralFunctions.ChangeValueCell(sView, CellId_ct29[1], CellId_ct29[0], false, "", 0);

                    }
                    else
                    {
                        // NumberCellType_ct26 is read here, which re-applies its 3-decimal,
                        // maximum-100 settings.
                        sView.Cells[CellId_ct26[1], CellId_ct26[0]].CellType = NumberCellType_ct26;
                        if (sView.Cells[CellId_ct26[1], CellId_ct26[0]].Value == null)
                            sView.Cells[CellId_ct26[1], CellId_ct26[0]].Value = 0;

                        // With the flag true and formulaCt29, [29] is computed from the sheet
                        // again, as opposed to the fixed 0 used when the box is ticked.
                        GeneralFunctions.ChangeValueCell(sView, CellId_ct29[1], CellId_ct29[0], true, formulaCt29, 0);
                    }
                    #endregion
                }
                else
                {
                    #region IsBindData = false
                    if (cbxUuDai)
                    {
                        DialogResult dlgr = MessageBox.Show("Các chỉ tiêu liên quan đến mức thuế suất ưu đãi [26], [29] sẽ bị xóa bằng 0. Bạn có đồng ý không?", "Thông báo", MessageBoxButtons.YesNo);

                        if (dlgr == DialogResult.Yes)
                        {
                            sView.Cells[CellId_ct26[1], CellId_ct26[0]].ResetCellType(); ; //Bỏ Ràng Buộc kiểu cell
                            GeneralFunctions.ChangeValueCell(sView, CellId_ct26[1], CellId_ct26[0], false, "", "");
                            GeneralFunctions.ChangeValueCell(sView, CellId_ct29[1], CellId_ct29[0], false, "", 0);
                        }
                        else
                        {
                            // Declining the dialog only unticks the box and leaves [26] and [29]
                            // as they were.
                            sView.Cells[CellId_ckbUuDai[1], CellId_ckbUuDai[0]].Value = false;
                        }
                    }
                    else
                    {
                        sView.Cells[CellId_ct26[1], CellId_ct26[0]].CellType = NumberCellType_ct26;
                        sView.Cells[CellId_ct26[1], CellId_ct26[0]].Value = 0;

                        GeneralFunctions.ChangeValueCell(sView, CellId_ct29[1], CellId_ct29[0], true, formulaCt29, 0);
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region BScncbl: 2 - XuLyCheckBox_Ct32
        /// <summary>
        /// Unlocks the four [32] sub-fields when the [32] box is ticked. When it is unticked, it
        /// clears them (text fields reset, amounts set to 0, and the hidden P_58 value reset as
        /// well) and then locks them. Validate_0 relies on this to skip the group when the box is
        /// clear.
        /// </summary>
        private void XuLyCheckBox_Ct32(SheetView sView)
        {
            try
            {
                bool cbxPhanBo = System.Convert.ToBoolean(sView.Cells[CellId_ct32[1], CellId_ct32[0]].Value);
                if (cbxPhanBo)
                {
                    sView.Cells[CellId_ct32a[1], CellId_ct32a[0]].Locked = false;
                    sView.Cells[CellId_ct32b[1], CellId_ct32b[0]].Locked = false;
                    sView.Cells[CellId_ct32c[1], CellId_ct32c[0]].Locked = false;
                    sView.Cells[CellId_ct32d[1], CellId_ct32d[0]].Locked = false;
                }
                else
                {
                    sView.Cells[CellId_ct32a[1], CellId_ct32a[0]].ResetValue();
                    // The P_58 cell is the one Validate_0 reads for [32a], so it is cleared
                    // together with the visible H_58 cell.
                    sView.Cells[CellIdValue_ct32a[1], CellIdValue_ct32a[0]].ResetValue();
                    sView.Cells[CellId_ct32b[1], CellId_ct32b[0]].ResetValue();
                    sView.Cells[CellId_ct32c[1], CellId_ct32c[0]].Value = 0;
                    sView.Cells[CellId_ct32d[1], CellId_ct32d[0]].Value = 0;

                    sView.Cells[CellId_ct32a[1], CellId_ct32a[0]].Locked = true;
                    sView.Cells[CellId_ct32b[1], CellId_ct32b[0]].Locked = true;
                    sView.Cells[CellId_ct32c[1], CellId_ct32c[0]].Locked = true;
                    sView.Cells[CellId_ct32d[1], CellId_ct32d[0]].Locked = true;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #endregion BScncbl: Hàm con
    }
}
