/*
 * Drives a single-sheet FarPoint spreadsheet form: it fills header cells from the period data,
 * locks or unlocks the entry cells that belong to the document type chosen in L28, and keeps input
 * masks and per-row codes in step as cells change. Validate_0 clears earlier marks, then checks
 * the header date, the fields of the chosen document type and every entered table row. Each
 * failing cell is marked pink with a message read from fixed cells in column E of the last sheet,
 * and the first tab is colored by the worst level reached. isValidDuLieuTK wraps Validate_0 and
 * then colors the tabs from the levels passed in. The two FinishImport methods put the type label,
 * sequence numbers and row codes back into the sheet after an XML or Excel import.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Linq;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread.CellType;
using Newtonsoft.Json;
using System.Windows.Forms;
using System.Reflection;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no instance state: every method works only on the spread and info objects passed in,
    /// so calls can come in any order. The constants below give the code-to-cell mapping that all
    /// methods share.
    /// </summary>
    public class DsTienNopTmdtNckt282
    {
        /// <summary>
        /// Levels written to iBackgroundLevel and read back from levelWarning, on ValidateBase's scale.
        /// </summary>
        private enum TxVLDErrors { ErrVLDWarning = ValidateBase.LEVEL_WARNING, ErrVLDCode = ValidateBase.LEVEL_ERROR }

        #region Constant
        /// <summary>
        /// Codes that may appear in L28 for the document type. FinishImportXML maps "1", "2", "3"
        /// (and also "4") to the labels it writes into D28, and the other methods compare L28
        /// against these three.
        /// </summary>
        private const string So_TK = "1";
        private const string So_QD = "2";
        private const string So_TB = "3";

        /// <summary>
        /// Identity-type codes read from column L of a table row. Only the tax-code and 12-digit
        /// identity codes trigger a format check in Validate_0; any other code only has to be
        /// non-empty.
        /// </summary>
        private const string Loai_MST = "1000";
        private const string Loai_Ho_Chieu = "1020";
        private const string Loai_CCCD = "2080";
        private const string Loai_Giay_DKKD = "3000";

        /// <summary>
        /// Period-type codes read from L33. CellChange_0 picks the I33 input mask from them, and
        /// Validate_0 picks the I33 date check from them.
        /// </summary>
        private const string KY_THANG = "M";
        private const string KY_QUY = "Q";
        private const string KY_NAM = "Y";
        private const string KY_LAN_PHAT_SINH = "D";

        /// <summary>
        /// One-based sheet row numbers. Code that indexes Cells subtracts 1, while CellChange_0
        /// compares them directly against the one-based iRow it receives.
        /// </summary>
        private const int Row_ngay_QD = 38;
        private const int Row_ngay_TB = 40;
        private const int Row_loai_ky = 33;
        private const int Row_Ct05 = 28;

        #endregion

        /// <summary>
        /// Runs when the form is bound. It copies two period values into the header and then sets
        /// the lock state of the type-dependent cells to match whatever code is already in L28, so
        /// a reopened form has the same cells editable as after a live selection.
        /// </summary>
        public void AutoBindData_0(
                FarPoint.Win.Spread.SheetView sView
                , HTKKCMCToKhaiInfo ToKhaiInfo
                , HTKKCMCTTinChungInfo TTinChung
                , HTKKPeriodInfo PeriodInfo
                , HTKKHeaderInfo HeaderInfo
            )
        {
            try
            {
                // ArrayCellId returns the column at index 0 and the row at index 1, which is why
                // Cells is indexed [id[1], id[0]] here and everywhere else in the file.
                int[] mCellIdLanPhatHanh = GeneralFunctions.ArrayCellId("E_9");
                sView.Cells[mCellIdLanPhatHanh[1], mCellIdLanPhatHanh[0]].Text = PeriodInfo.LanXuatBan;


                int[] mCellMaHSDuAnDTId = GeneralFunctions.ArrayCellId("E_13");
                sView.Cells[mCellMaHSDuAnDTId[1], mCellMaHSDuAnDTId[0]].Text = PeriodInfo.MaHSDuAnDT;

                // ColumnLettersToIndex gives a one-based index ("E" becomes 5), so each Cells
                // access subtracts 1. The variable names do not follow the letters: odrColD is
                // column E.
                int odrColC = HTKKFile.ColumnLettersToIndex("D");
                int odrColD = HTKKFile.ColumnLettersToIndex("E");
                int odrColL = HTKKFile.ColumnLettersToIndex("L");
                int odrColG = HTKKFile.ColumnLettersToIndex("G");
                int odrColI = HTKKFile.ColumnLettersToIndex("I");

                // L28 holds the document-type code. The three checks below unlock E33 and I33 for
                // code "1", E38 for code "2" and E40 for code "3". Any other code, including an
                // empty cell, leaves all of them locked.
                string selectedindex_C25_3_7_CharI = sView.Cells[Row_Ct05 - 1, odrColL - 1].Text;

                // Only the lock state changes here. Cell text is left as it is, unlike
                // CellChange_0, which also clears these cells when the type changes.
                if (selectedindex_C25_3_7_CharI == So_TK)
                {
                    sView.Cells[Row_loai_ky - 1, odrColD - 1].Locked = false;
                    sView.Cells[Row_loai_ky - 1, odrColI - 1].Locked = false;
                }
                else
                {
                    sView.Cells[Row_loai_ky - 1, odrColD - 1].Locked = true;
                    sView.Cells[Row_loai_ky - 1, odrColI - 1].Locked = true;
                }

                // The check for "2" is independent of the one above, so at most one group of cells
                // ends up unlocked, because L28 holds a single code.
                if (selectedindex_C25_3_7_CharI == So_QD)
                {
                    sView.Cells[Row_ngay_QD - 1, odrColD - 1].Locked = false;
                }
                else
                {
                    sView.Cells[Row_ngay_QD - 1, odrColD - 1].Locked = true;
                }
                if (selectedindex_C25_3_7_CharI == So_TB)
                {
                    sView.Cells[Row_ngay_TB - 1, odrColD - 1].Locked = false;
                }
                else
                {
                    sView.Cells[Row_ngay_TB - 1, odrColD - 1].Locked = true;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name and then rethrown, so the
                // caller still sees the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void CellChange_0(
            FarPoint.Win.Spread.FpSpread winFpSpread
            , HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo
            , long iRow
            , long iCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];

                // One-based column indexes, compared directly with iCol and reduced by 1 for
                // Cells. Names differ from letters: odrColC is D and odrColF is G.
                int odrColC = HTKKFile.ColumnLettersToIndex("D");
                int odrColL = HTKKFile.ColumnLettersToIndex("L");
                int odrColF = HTKKFile.ColumnLettersToIndex("G");
                int odrColE = HTKKFile.ColumnLettersToIndex("E");
                int odrColI = HTKKFile.ColumnLettersToIndex("I");

                // Fires only for an edit of D28. The code is then read from L28, not from D28
                // itself, so L28 must already hold the code for the new selection when this event
                // runs.
                if (iCol == odrColC && iRow == Row_Ct05)
                {
                    //xu ly neu la so quyet dinh thi hien ngay va an nguoi ban hanh va neu khong thi ngược lại
                    string indexItemSelected = sView.Cells[Row_Ct05 - 1, odrColL - 1].Text;
                    // For a code "1" document the period type is forced to monthly: L33 gets "M",
                    // E33 gets the matching text and is locked, and only I33 stays editable.
                    if (indexItemSelected == So_TK)
                    {
                        sView.Cells[Row_loai_ky - 1, odrColL - 1].Text = KY_THANG;
                        sView.Cells[Row_loai_ky - 1, odrColE - 1].Text = "Tháng";
                        sView.Cells[Row_loai_ky - 1, odrColI - 1].Text = "";

                        sView.Cells[Row_loai_ky - 1, odrColE - 1].Locked = true;
                        sView.Cells[Row_loai_ky - 1, odrColI - 1].Locked = false;


                        // The mask cell's text is cleared and its cell type reset before the new
                        // mask is attached, so old text that no longer fits the mask does not stay
                        // in the cell.
                        var maskKy = new MaskCellType();
                        maskKy.MaskChar = '.';
                        maskKy.Mask = "00/0000";
                        sView.Cells[Row_loai_ky - 1, odrColI - 1].Text = "";
                        sView.Cells[Row_loai_ky - 1, odrColI - 1].ResetCellType();
                        sView.Cells[Row_loai_ky - 1, odrColI - 1].CellType = maskKy;

                    }
                    else
                    {
                        // Any other type empties and locks all three period cells. Validate_0 only
                        // checks them for code "1", so leaving them empty does not raise errors.
                        sView.Cells[Row_loai_ky - 1, odrColL - 1].Text = "";
                        sView.Cells[Row_loai_ky - 1, odrColE - 1].Text = "";
                        sView.Cells[Row_loai_ky - 1, odrColI - 1].Text = "";

                        sView.Cells[Row_loai_ky - 1, odrColE - 1].Locked = true;
                        sView.Cells[Row_loai_ky - 1, odrColI - 1].Locked = true;
                    }

                    // E38 and E40 are cleared on every type change, whichever type is picked, so a
                    // date entered for a previous type never stays behind. Only the matching cell
                    // is unlocked.
                    if (indexItemSelected == So_QD)
                    {
                        sView.Cells[Row_ngay_QD - 1, odrColE - 1].Text = "";


                        sView.Cells[Row_ngay_QD - 1, odrColE - 1].Locked = false;
                    }
                    else
                    {
                        sView.Cells[Row_ngay_QD - 1, odrColE - 1].Text = "";


                        sView.Cells[Row_ngay_QD - 1, odrColE - 1].Locked = true;
                    }

                    if (indexItemSelected == So_TB)
                    {
                        sView.Cells[Row_ngay_TB - 1, odrColE - 1].Text = "";


                        sView.Cells[Row_ngay_TB - 1, odrColE - 1].Locked = false;
                    }
                    else
                    {
                        sView.Cells[Row_ngay_TB - 1, odrColE - 1].Text = "";


                        sView.Cells[Row_ngay_TB - 1, odrColE - 1].Locked = true;
                    }
                }

                // Fires when E33 (the period type) is edited. The code in L33 picks the I33 mask.
                // For example, "Q" gives "0/0000", so a quarter is typed as one digit, a slash and
                // a four-digit year.
                if (iCol == odrColE && iRow == Row_loai_ky)
                {
                    string indexLK = sView.Cells[Row_loai_ky - 1, odrColL - 1].Text;
                    var maskKy = new MaskCellType();
                    maskKy.MaskChar = '.';
                    // A code outside the four cases leaves Mask unset, and the empty mask is still
                    // attached below.
                    switch (indexLK)
                    {
                        case KY_NAM:
                            maskKy.Mask = "0000";
                            break;
                        case KY_QUY:
                            maskKy.Mask = "0/0000";
                            break;
                        case KY_THANG:
                            maskKy.Mask = "00/0000";
                            break;
                        case KY_LAN_PHAT_SINH:
                            maskKy.Mask = "00/00/0000";
                            break;
                    }

                    // I33 is emptied on every period-type change, so text typed under the old mask
                    // has to be entered again.
                    sView.Cells[Row_loai_ky - 1, odrColI - 1].Text = "";
                    sView.Cells[Row_loai_ky - 1, odrColI - 1].ResetCellType();
                    sView.Cells[Row_loai_ky - 1, odrColI - 1].CellType = maskKy;
                }


                //Set up STT table 1
                HTKKCMCTableInfo table1 = ToKhaiInfo.SheetInfos[0].Tables[0];
                if ((iCol == odrColC || iCol == odrColE || iCol == odrColI) && (iRow >= 70 && iRow <= table1.Location.DataLocationTemplateRowStart + table1.RowsValues.Count))
                {
                    string txtMST = sView.Cells[(int)iRow - 1, odrColC - 1].Text;
                    string txtDVHC = sView.Cells[(int)iRow - 1, odrColE - 1].Text;
                    string txtDV = sView.Cells[(int)iRow - 1, odrColI - 1].Text;

                    if (!string.IsNullOrEmpty(txtMST) || !string.IsNullOrEmpty(txtDVHC)
                        || ConvertHelpers.ConvertToDouble(txtDV) != 0)
                    {
                        sView.Cells[(int)iRow - 1, odrColF - 1].Text = "1701";
                    }
                    else sView.Cells[(int)iRow - 1, odrColF - 1].Text = "";
                }

                //Set up STT table 2
                HTKKCMCTableInfo table2 = ToKhaiInfo.SheetInfos[0].Tables[1];
                // Same rule for the second table, bounded by that table's own start row, and the
                // code written to G is "1003". An edit inside both row ranges runs both blocks,
                // and the second one runs last.
                if ((iCol == odrColC || iCol == odrColE || iCol == odrColI) && (iRow >= table2.Location.DataLocationTemplateRowStart && iRow <= table2.Location.DataLocationTemplateRowStart + table2.RowsValues.Count))
                {

                    string txtMST = sView.Cells[(int)iRow - 1, odrColC - 1].Text;
                    string txtDVHC = sView.Cells[(int)iRow - 1, odrColE - 1].Text;
                    string txtDV = sView.Cells[(int)iRow - 1, odrColI - 1].Text;

                    if (!string.IsNullOrEmpty(txtMST) || !string.IsNullOrEmpty(txtDVHC)
                        || ConvertHelpers.ConvertToDouble(txtDV) != 0)
                    {
                        sView.Cells[(int)iRow - 1, odrColF - 1].Text = "1003";
                    }
                    else sView.Cells[(int)iRow - 1, odrColF - 1].Text = "";
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks the whole sheet and marks failing cells pink. Each check first clears the earlier
        /// mark on its cells, so a corrected value loses its mark on the next run. The local level
        /// starts from levelWarning[0] and ends as the error level if any check fails. Only the
        /// first tab's color is set from it, and levelWarning itself is not updated.
        /// </summary>
        public void Validate_0(
            FarPoint.Win.Spread.FpSpread winFpSpread
            , HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo
            , Dictionary<int, int> levelWarning)
        {
            try
            {
                int iBackgroundLevel = 0;

                // If key 0 is missing, TryGetValue sets the level to 0, which the final color
                // logic treats as neither error nor warning.
                levelWarning.TryGetValue(0, out iBackgroundLevel);

                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];

                var sheetInfo = ToKhaiInfo.SheetInfos[0];

                int odrColA = HTKKFile.ColumnLettersToIndex("C") - 1;
                int odrColD = HTKKFile.ColumnLettersToIndex("L") - 1;
                int odrColC = HTKKFile.ColumnLettersToIndex("D") - 1;
                int odrColG = HTKKFile.ColumnLettersToIndex("E") - 1;
                int odrColE = HTKKFile.ColumnLettersToIndex("G") - 1;
                int odrColI = HTKKFile.ColumnLettersToIndex("I") - 1;

                int[] mCellIdngay = GeneralFunctions.ArrayCellId("E_17");
                string ngay = sView.Cells[mCellIdngay[1], mCellIdngay[0]].Text.Trim();
                var isNgay = false;
                var isNhap_data = false;

                // Error texts are read from zero-based rows of column E on the last sheet, so each
                // message shown depends on that sheet's layout. Only 0071 for the header date
                // comes from GetMessage instead.
                string errorValidate_0071 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].
                            Cells[14, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string errorValidate_clientRules77 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].
                            Cells[16, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string errorValidate_0049 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].
                            Cells[19, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string errorValidate_0002 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].
                            Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string errorValidate_0050 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].
                            Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string errorValidate_0051 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].
                            Cells[Row_Ct05, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string errorValidate_0052 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].
                            Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string errorValidate_0053 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].
                            Cells[30, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string errorValidate_0054 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].
                            Cells[Row_loai_ky, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string errorValidate_0041 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].
                            Cells[35, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                // isNgay reports whether the E17 text parsed. The branches below use it only when
                // E17 is not empty, so an empty date is not an error.
                DateTime ngayClient = HTKKFormater.ConvertToDateTime(ngay, out isNgay);

                // The mark on E17 is cleared before the checks, so if none of them fires the cell
                // returns to normal.
                HTKKFile.RemoveValidate(sView, mCellIdngay[1], mCellIdngay[0], false);

                //Neu truong ngay de trong thi khong báo Validate 0071
                if (string.IsNullOrEmpty(ngay))
                {

                }
                else
                {
                    if (!isNgay)
                    {
                        // Message row/sheet index 0 is passed for header cells. Table rows below
                        // pass their one-based row number in the table instead.
                        HTKKFile.SetNodeBackGroundPink(
                        sView,
                        mCellIdngay[1],
                        mCellIdngay[0],
                        HTKKFile.GetMessage("0071")
                        , 0);
                        iBackgroundLevel = (int)TxVLDErrors.ErrVLDCode;
                    }
                    else
                    {
                        // [Clientrules-74] Ngày trình tờ khai (tag XML TTin.NLapTKhai) > thời điểm tờ khai lập 
                        if ((ngayClient - DateTime.Now.Date).TotalDays > 0)
                        {
                            // A parsed date later than today's date gives a positive day count and
                            // is rejected. Today's date itself gives 0 and is accepted.
                            HTKKFile.SetNodeBackGroundPink(
                            sView,
                            mCellIdngay[1],
                            mCellIdngay[0],
                            errorValidate_clientRules77
                            , 0);
                            iBackgroundLevel = (int)TxVLDErrors.ErrVLDCode;
                        }
                    }
                }

                #region Ky_quyet_toan: Bắt buộc nhập, lớn hơn kỳ tính thuế >> 

                // Cells of the type-dependent block: the type code L28, the period type E33, the
                // period code L33, the period value I33, and the dates in E38 and E40.
                int[] LoaiQTo = GeneralFunctions.ArrayCellId("L_28");
                int[] Tungay = GeneralFunctions.ArrayCellId("E_33");
                int[] KyQTO = GeneralFunctions.ArrayCellId("L_33");
                int[] texngay = GeneralFunctions.ArrayCellId("I_33");
                int[] SoQD = GeneralFunctions.ArrayCellId("E_38");
                int[] NgayKyQD = GeneralFunctions.ArrayCellId("E_40");


                string sLoaiQTo = sView.Cells[LoaiQTo[1], LoaiQTo[0]].Text.Trim();
                string sTungay = sView.Cells[Tungay[1], Tungay[0]].Text.Trim();
                string sKyQTO = sView.Cells[KyQTO[1], KyQTO[0]].Text.Trim();
                string stetxngay = sView.Cells[texngay[1], texngay[0]].Text.Trim();
                string sSoQD = sView.Cells[SoQD[1], SoQD[0]].Text.Trim();
                string sNgayKyQD = sView.Cells[NgayKyQD[1], NgayKyQD[0]].Text.Trim();

                // All four dependent cells are cleared of marks before only the chosen type's
                // cells are checked, so switching type removes marks on cells that no longer
                // apply.
                HTKKFile.RemoveValidate(sView, Tungay[1], Tungay[0], false);
                HTKKFile.RemoveValidate(sView, texngay[1], texngay[0], false);
                HTKKFile.RemoveValidate(sView, SoQD[1], SoQD[0], false);
                HTKKFile.RemoveValidate(sView, NgayKyQD[1], NgayKyQD[0], false);

                // For code "1", both E33 and I33 are required. I33 is then parsed according to the
                // period code. A year code "Y", or any other code, gets no format check beyond
                // being present.
                if (sLoaiQTo == So_TK)
                {
                    if (string.IsNullOrEmpty(sTungay))
                    {
                        HTKKFile.SetNodeBackGroundPink(
                        sView,
                        Tungay[1],
                        Tungay[0],
                        errorValidate_0071
                        , 0);

                        iBackgroundLevel = (int)TxVLDErrors.ErrVLDCode;
                    }
                    if (string.IsNullOrEmpty(stetxngay))
                    {
                        HTKKFile.SetNodeBackGroundPink(
                        sView,
                        texngay[1],
                        texngay[0],
                        errorValidate_0071
                        , 0);

                        iBackgroundLevel = (int)TxVLDErrors.ErrVLDCode;
                    }
                    else
                    {
                        if (sKyQTO == KY_THANG)
                        {
                            // The code treats DateTime.MinValue as a failed parse. A monthly value
                            // such as "05/2024" is checked as the date "01/05/2024", so month 13
                            // fails.
                            if (ConvertHelpers.ConvertToDateTime("01/" + stetxngay, "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                HTKKFile.SetNodeBackGroundPink(
                                sView,
                                texngay[1],
                                texngay[0],
                                errorValidate_0051
                                , 0);

                                iBackgroundLevel = (int)TxVLDErrors.ErrVLDCode;
                            }
                        }
                        else if (sKyQTO == KY_LAN_PHAT_SINH)
                        {
                            // A one-time period must be a full dd/MM/yyyy date in I33.
                            if (ConvertHelpers.ConvertToDateTime(stetxngay, "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                HTKKFile.SetNodeBackGroundPink(
                                sView,
                                texngay[1],
                                texngay[0],
                                errorValidate_0051
                                , 0);

                                iBackgroundLevel = (int)TxVLDErrors.ErrVLDCode;
                            }
                        }
                        else if (sKyQTO == KY_QUY)
                        {
                            // A quarter is turned into its first month as quarter*3-2. For
                            // example, "2/2024" becomes "01/04/2024"; a leading "Q" is stripped
                            // first. Quarter 5 gives month 13 and fails. Text without a "/" makes
                            // the [1] index throw, which the catch logs and rethrows.
                            if (ConvertHelpers.ConvertToDateTime("01/" + (ConvertHelpers.ConvertToInt(stetxngay.Split('/')[0].Replace(KY_QUY, ""), 0) * 3 - 2).ToString().PadLeft(2, '0') + "/" + stetxngay.Split('/')[1]
                                , "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                HTKKFile.SetNodeBackGroundPink(
                                sView,
                                texngay[1],
                                texngay[0],
                                errorValidate_0051
                                , 0);

                                iBackgroundLevel = (int)TxVLDErrors.ErrVLDCode;
                            }
                        }
                    }
                }
                else if (sLoaiQTo == So_QD)
                {
                    // For code "2", E38 is required and must parse as dd/MM/yyyy, otherwise it
                    // gets the message from row 29.
                    if (string.IsNullOrEmpty(sSoQD))
                    {
                        HTKKFile.SetNodeBackGroundPink(
                        sView,
                        SoQD[1],
                        SoQD[0],
                        errorValidate_0071
                        , 0);

                        iBackgroundLevel = (int)TxVLDErrors.ErrVLDCode;
                    }
                    else
                    {
                        if (ConvertHelpers.ConvertToDateTime(sSoQD, "dd/MM/yyyy") == DateTime.MinValue)
                        {
                            HTKKFile.SetNodeBackGroundPink(
                            sView,
                            SoQD[1],
                            SoQD[0],
                            errorValidate_0052
                            , 0);

                            iBackgroundLevel = (int)TxVLDErrors.ErrVLDCode;
                        }
                    }
                }
                else if (sLoaiQTo == So_TB)
                {
                    // For code "3", E40 is required and must parse as dd/MM/yyyy, otherwise it
                    // gets the message from row 30.
                    if (string.IsNullOrEmpty(sNgayKyQD))
                    {
                        HTKKFile.SetNodeBackGroundPink(
                        sView,
                        NgayKyQD[1],
                        NgayKyQD[0],
                        errorValidate_0071
                        , 0);

                        iBackgroundLevel = (int)TxVLDErrors.ErrVLDCode;
                    }
                    else
                    {
                        if (ConvertHelpers.ConvertToDateTime(sNgayKyQD, "dd/MM/yyyy") == DateTime.MinValue)
                        {
                            HTKKFile.SetNodeBackGroundPink(
                            sView,
                            NgayKyQD[1],
                            NgayKyQD[0],
                            errorValidate_0053
                            , 0);

                            iBackgroundLevel = (int)TxVLDErrors.ErrVLDCode;
                        }
                    }
                }

                #endregion

                #region check row table

                // Every table on the sheet is walked. Each table's rows start at its template
                // start row (made zero-based below) and run for RowsValues.Count rows.
                for (int index = 0; index < sheetInfo.Tables.Count; index++)
                {
                    HTKKCMCTableInfo table = sheetInfo.Tables[index];

                    int iColDataFirstRow = table.Location.DataLocationTemplateRowStart - 1;

                    string[] cellValues = new string[7];

                    int firstCellID = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == odrColC + 1);

                    for (int row = 0; row < table.RowsValues.Count; row++)
                    {
                        // The six slots hold columns C, D, E, I, L and G in that order. Slot 3
                        // (the amount) and slot 4 (the identity type) are the ones that get
                        // special handling below.
                        cellValues[0] = ConvertHelpers.ConvertToString(sView.Cells[iColDataFirstRow + row, odrColA].Value);
                        cellValues[1] = ConvertHelpers.ConvertToString(sView.Cells[iColDataFirstRow + row, odrColC].Value);
                        cellValues[2] = ConvertHelpers.ConvertToString(sView.Cells[iColDataFirstRow + row, odrColG].Value);
                        cellValues[3] = ConvertHelpers.ConvertToString(sView.Cells[iColDataFirstRow + row, odrColI].Value);
                        cellValues[4] = ConvertHelpers.ConvertToString(sView.Cells[iColDataFirstRow + row, odrColD].Value);
                        cellValues[5] = ConvertHelpers.ConvertToString(sView.Cells[iColDataFirstRow + row, odrColE].Value);

                        // Fix Default back level
                        HTKKFile.RemoveValidate(sView, iColDataFirstRow + row, odrColA, false);
                        // Column L is read but not cleared here, and no check below marks it.
                        HTKKFile.RemoveValidate(sView, iColDataFirstRow + row, odrColC, false);
                        HTKKFile.RemoveValidate(sView, iColDataFirstRow + row, odrColG, false);
                        HTKKFile.RemoveValidate(sView, iColDataFirstRow + row, odrColE, false);
                        HTKKFile.RemoveValidate(sView, iColDataFirstRow + row, odrColI, false);

                        // A row is skipped entirely when every text is empty and the amount text
                        // is empty or exactly "0". Any other amount text makes the
                        // row count as entered.
                        if (!string.IsNullOrEmpty(cellValues[0]) || !string.IsNullOrEmpty(cellValues[1])
                            || !string.IsNullOrEmpty(cellValues[2]) || (!string.IsNullOrEmpty(cellValues[3]) && cellValues[3] != "0")
                            || !string.IsNullOrEmpty(cellValues[4]) || !string.IsNullOrEmpty(cellValues[5]))
                        {
                            // Set once any row in any table is entered. If it stays false after
                            // the loop, the whole sheet is treated as empty.
                            isNhap_data = true;
                        }
                        else continue;

                        //Validate va dinh dang nguoi nhan

                        if (string.IsNullOrEmpty(cellValues[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(
                                    sView,
                                    iColDataFirstRow + row,
                                    odrColA,
                                    errorValidate_0071
                                    , (row + 1));
                            iBackgroundLevel = (int)TxVLDErrors.ErrVLDCode;
                        }
                        if (string.IsNullOrEmpty(cellValues[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(
                                    sView,
                                    iColDataFirstRow + row,
                                    odrColC,
                                    errorValidate_0071
                                    , (row + 1));
                            iBackgroundLevel = (int)TxVLDErrors.ErrVLDCode;
                        }
                        else
                        {
                            //Validate MST khi nguoi nhan\nguoi chiu tnthay la ca nhan
                            if (cellValues[4] == Loai_MST)
                            {
                                // With identity type "1000", D must pass CheckMaSoThueCCCD. A
                                // failure shows the message from row 17.
                                if (!ValidateBase.CheckMaSoThueCCCD(cellValues[1]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(
                                        sView,
                                        iColDataFirstRow + row,
                                        odrColC,
                                        errorValidate_0002
                                        , (row + 1));
                                    iBackgroundLevel = (int)TxVLDErrors.ErrVLDCode;
                                }
                            }
                            else if (cellValues[4] == Loai_CCCD)
                            {
                                // With identity type "2080", D must be exactly 12 characters and
                                // also pass CheckMaSoThueCCCD. Both failures show the message from
                                // row 35. For example, an 11-character value fails on length
                                // without reaching the second check.
                                if (cellValues[1].Length != 12)
                                {
                                    HTKKFile.SetNodeBackGroundPink(
                                        sView,
                                        iColDataFirstRow + row,
                                        odrColC,
                                        errorValidate_0041
                                        , (row + 1));
                                    iBackgroundLevel = (int)TxVLDErrors.ErrVLDCode;
                                }
                                else
                                {
                                    if (!ValidateBase.CheckMaSoThueCCCD(cellValues[1]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(
                                            sView,
                                            iColDataFirstRow + row,
                                            odrColC,
                                            errorValidate_0041
                                            , (row + 1));
                                        iBackgroundLevel = (int)TxVLDErrors.ErrVLDCode;
                                    }
                                }
                            }
                        }

                        if (string.IsNullOrEmpty(cellValues[2]))
                        {
                            HTKKFile.SetNodeBackGroundPink(
                                    sView,
                                    iColDataFirstRow + row,
                                    odrColG,
                                    errorValidate_0071
                                    , (row + 1));
                            iBackgroundLevel = (int)TxVLDErrors.ErrVLDCode;
                        }

                        if (string.IsNullOrEmpty(cellValues[5]))
                        {
                            HTKKFile.SetNodeBackGroundPink(
                                    sView,
                                    iColDataFirstRow + row,
                                    odrColE,
                                    errorValidate_0071
                                    , (row + 1));
                            iBackgroundLevel = (int)TxVLDErrors.ErrVLDCode;
                        }

                        if (ConvertHelpers.ConvertToDouble(cellValues[3]) == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(
                                sView,
                                iColDataFirstRow + row,
                                odrColI,
                                errorValidate_0071
                                , (row + 1));
                            iBackgroundLevel = (int)TxVLDErrors.ErrVLDCode;
                        }
                    }
                }

                // With no entered row anywhere, column D of the first data row in both table 1 and
                // table 2 is marked, so the sheet must define at least two tables.
                if (!isNhap_data)
                {
                    HTKKCMCTableInfo table = sheetInfo.Tables[0];

                    int iColDataFirstRow = table.Location.DataLocationTemplateRowStart - 1;
                    HTKKFile.SetNodeBackGroundPink(
                                    sView,
                                    iColDataFirstRow,
                                    odrColC,
                                    errorValidate_0071
                                    , 1);
                    iBackgroundLevel = (int)TxVLDErrors.ErrVLDCode;
                    //Table 2 cung nhap
                    HTKKCMCTableInfo table2nd = sheetInfo.Tables[1];

                    int iColDataFirstRow_2nd = table2nd.Location.DataLocationTemplateRowStart - 1;

                    HTKKFile.SetNodeBackGroundPink(
                                    sView,
                                    iColDataFirstRow_2nd,
                                    odrColC,
                                    errorValidate_0071
                                    , 1);
                    iBackgroundLevel = (int)TxVLDErrors.ErrVLDCode;
                }

                #endregion

                // The first tab gets pink for the error level, yellow for the warning level and
                // white otherwise. A run that finds errors therefore always ends with a pink tab.
                if (iBackgroundLevel == (int)TxVLDErrors.ErrVLDCode)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (iBackgroundLevel == (int)TxVLDErrors.ErrVLDWarning)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Full validation pass. It clears the big-data error log, runs Validate_0, then recolors
        /// each tab listed in levelWarning (the dictionary key is the tab index).
        /// </summary>
        public bool isValidDuLieuTK(
            FarPoint.Win.Spread.FpSpread winFpSpread
            , HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo
            , HTKKHeaderInfo HeaderInfo
            , Dictionary<int, int> levelWarning)
        {
            try
            {
                // The log is cleared before validation runs, so it does not hold entries from an
                // earlier pass.
                HTKKFile.deleteLogErrorBigData();
                bool valid = true;

                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                foreach (KeyValuePair<int, int> kvp in levelWarning)
                {
                    // Set background sheet
                    int iSheet = kvp.Key;
                    int iColorLevel = kvp.Value;

                    // Pink is applied on any error entry. Yellow is applied only to a tab that is
                    // still white, so a warning never covers a pink tab, whether Validate_0 set it
                    // or an earlier entry did.
                    if (iColorLevel == (int)TxVLDErrors.ErrVLDCode)
                        winFpSpread.TabStrip[iSheet].BackColor = System.Drawing.Color.Pink;
                    else if (iColorLevel == (int)TxVLDErrors.ErrVLDWarning
                        && winFpSpread.TabStrip[iSheet].BackColor == System.Drawing.Color.White)
                        winFpSpread.TabStrip[iSheet].BackColor = System.Drawing.Color.Yellow;
                }

                // The result is true on every path that returns. Problems are reported through
                // cell marks and tab colors instead, and exceptions are logged and rethrown.
                return valid;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #region Button left click

        /// <summary>
        /// Handles a click on the active sheet. Only the active cell at zero-based row 0, column 2
        /// (cell C1) does anything.
        /// </summary>
        public void ButtonClick_0(
            FpSpread winFpSpread
           , HTKKCMCToKhaiInfo ToKhaiInfo
           , HTKKCMCTTinChungInfo TTinChung
           , HTKKPeriodInfo PeriodInfo
           , Dictionary<string, int> DicSheet)
        {
            try
            {
                // The active cell is read at click time, so the action depends on the selection
                // when the handler runs, not on any cell passed in.
                int odrCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int odrRow = winFpSpread.ActiveSheet.ActiveRowIndex;

                if (odrRow == 0 && odrCol == 2)
                {
                    //Xu ly xuat bang ke 05, upload tu file local
                    GeneralFunctions.ShowBangKe("Bang_Ke_Ds_tien_nop_TMDT.xls");
                }

            }
            catch (Exception ex)
            {
                // Unlike the methods above, this exception is logged and not rethrown.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion
        /// <summary>
        /// After an XML import, rebuilds the label in D28 from the code in L28 using the local map
        /// below.
        /// </summary>
        public void FinishImportXML(
            FarPoint.Win.Spread.FpSpread winFpSpread
            , HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                //Xu ly xuat note
                int[] mCellA2Id = GeneralFunctions.ArrayCellId("L_28");
                // D28 receives the label. The code in L28 is read from the first sheet, whichever
                // sheet is active.
                int[] mCellA3Id = GeneralFunctions.ArrayCellId("D_28");

                string strTitleId = winFpSpread.Sheets[0].Cells[mCellA2Id[1], mCellA2Id[0]].Text;

                Dictionary<string, string> mapper = new Dictionary<string, string>()
                {
                    {"1", "Số tờ khai"},
                    {"2", "Số quyết định"},
                    {"3", "Số thông báo"},
                    {"4", "Mã định danh hồ sơ (ID)"}
                };

                // A code missing from the map, an empty L28 included, makes the indexer throw
                // KeyNotFoundException. The catch logs it and D28 keeps its previous text.
                string strTitle = mapper[strTitleId];

                winFpSpread.Sheets[0].Cells[mCellA3Id[1], mCellA3Id[0]].Text = strTitle;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// After an Excel import, writes the sequence numbers 1..n into column B and the table's
        /// fixed code into column G of every row in each table. The codes are the same ones that
        /// CellChange_0 assigns.
        /// </summary>
        public void FinishImportExcel(
           FarPoint.Win.Spread.FpSpread winFpSpread
           , HTKKCMCToKhaiInfo ToKhaiInfo
           , HTKKCMCTTinChungInfo TTinChung
           , HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                // Zero-based indexes of B (sequence numbers) and G (row codes); the variable named
                // odrColC is column G.
                int odrColb = HTKKFile.ColumnLettersToIndex("B") - 1;
                int odrColC = HTKKFile.ColumnLettersToIndex("G") - 1;
                string a = "";


                for (int index = 0; index < sheetInfo.Tables.Count; index++)
                {
                    // Table 0 gets "1701" and table 1 gets "1003". Any later table keeps the last
                    // value set, which is "1003".
                    if (index == 0)
                        a = "1701";
                    else if (index == 1)
                        a = "1003";

                    HTKKCMCTableInfo table = sheetInfo.Tables[index];

                    // The first table is skipped when it has a single row with no new data, so an
                    // empty template row gets no number or code. Because index is 0 here,
                    // RowsValues[index] is that single row.
                    if (index == 0 && table.RowsValues.Count == 1 && !GeneralFunctions.checkHaveNewDataOfTable(table.RowsInfo, table.RowsValues[index].RowValue)) { continue; }

                    // Column arrays with one entry per row. For example, three rows give B the
                    // values "1", "2", "3" and G the table's code three times.
                    object[,] stt = new object[table.RowsValues.Count, 1];
                    object[,] sttnd = new object[table.RowsValues.Count, 1];
                    for (int row = 0; row < table.RowsValues.Count; row++)
                    {
                        stt[row, 0] = Convert.ToString(row + 1);
                        sttnd[row, 0] = a;
                    }

                    // Both branches make the same two SetArray calls, each writing its column
                    // downward from the table's zero-based start row.
                    if (winFpSpread.InvokeRequired)
                    {
                        sView.SetArray(table.Location.DataLocationTemplateRowStart - 1, odrColb, stt);
                        sView.SetArray(table.Location.DataLocationTemplateRowStart - 1, odrColC, sttnd);
                    }
                    else
                    {
                        sView.SetArray(table.Location.DataLocationTemplateRowStart - 1, odrColb, stt);
                        sView.SetArray(table.Location.DataLocationTemplateRowStart - 1, odrColC, sttnd);
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a failure in one table leaves the later
                // tables unnumbered.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

    }
}
