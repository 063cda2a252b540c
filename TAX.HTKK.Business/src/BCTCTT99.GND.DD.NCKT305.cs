/*
 * Drives a four-sheet financial statement form in a FarPoint spreadsheet. It writes the reporting
 * period into sheet 0, colors each sheet's tab from warning levels supplied by the caller, and
 * answers clicks on two control cells on every sheet. Cell B_24 locks or unlocks the explanation
 * column U over the sheet's row range. Cell B_22 either zeroes a prior-period column or fills it
 * from a data file saved for an earlier period: sheet 0 finds that file through
 * getPathDataFileOldNam and matches rows by the number in each cell path, while sheets 1 to 3 use
 * getPathDataFileOld and match rows by position. Each instance method catches and logs its own
 * exceptions instead of passing them on.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds only fixed cell addresses and row ranges, so one instance can serve repeated events.
    /// Every handler receives the spreadsheet and the form's info objects as arguments.
    /// </summary>
    public class FinancialStatementForm6
    {
        #region FunctionCommon
        /// <summary>
        /// Inclusive row bounds for each sheet, compared against CellTemplate.RowIndex and reduced
        /// by one before indexing sView.Cells. Sheet 0 uses 52–372, sheet 1 uses 52–84, sheet 2
        /// uses 52–108 and sheet 3 uses 53–128.
        /// </summary>
        private int rowStart_Tk = 52;
        private int rowEnd_Tk = 372;
        private int rowStart_PL01_1 = 52;
        private int rowEnd_PL01_1 = 84;
        private int rowStart_PL01_2 = 52;
        private int rowEnd_PL01_2 = 108;
        private int rowStart_PL01_3 = 53;
        private int rowEnd_PL01_3 = 128;

        /// <summary>
        /// Column U holds the explanation entries that the B_24 toggle locks or unlocks on every
        /// sheet; it is matched against template column indices, which are one-based here.
        /// </summary>
        private int colThuyetMinh = HTKKFile.ColumnLettersToIndex("U");

        /// <summary>
        /// Current and prior value columns of sheet 0. CellChange_0 checks the edited column
        /// against these before it recomputes the total row.
        /// </summary>
        private int colCuoiNam_TK = HTKKFile.ColumnLettersToIndex("V");
        private int colDauNam_TK = HTKKFile.ColumnLettersToIndex("W");

        /// <summary>
        /// V and W again, for sheets 1 to 3, the same letters as the sheet 0 pair.
        /// </summary>
        private int colNamNay_Pl = HTKKFile.ColumnLettersToIndex("V");
        private int colNamTruoc_Pl = HTKKFile.ColumnLettersToIndex("W");

        /// <summary>
        /// Period cells on sheet 0, filled by AutoBindData_0. Element 0 is the column and element 1
        /// is the row, and both are passed to Cells without the minus-one applied to template
        /// indices.
        /// </summary>
        private int[] cellTuNgay = GeneralFunctions.ArrayCellId("AB_11");
        private int[] cellDenNgay = GeneralFunctions.ArrayCellId("AC_11");
        private int[] cellKieuKy = GeneralFunctions.ArrayCellId("AD_11");
        private int[] cellKyKKhai = GeneralFunctions.ArrayCellId("AE_11");



        /// <summary>
        /// Same address as the B_22 control cell that each ButtonClick handler resolves for itself.
        /// </summary>
        private int[] cellLayDataNamTruoc = GeneralFunctions.ArrayCellId("B_22");

        #endregion

        #region DataBind
        /// <summary>
        /// Writes the period start, end and period type into the AB_11 to AE_11 cells of sheet 0.
        /// The last cell gets a quarter label when KieuKy is "Q", for example "Quý 3" for Quy "3".
        /// For any other type it gets one of two half-year labels.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                var sInfo = ToKhaiInfo.SheetInfos[0];

                var sView = winFpSpread.Sheets[0];
                sView.Cells[cellTuNgay[1], cellTuNgay[0]].Text = PeriodInfo.TuNgay;
                sView.Cells[cellDenNgay[1], cellDenNgay[0]].Text = PeriodInfo.DenNgay;
                sView.Cells[cellKieuKy[1], cellKieuKy[0]].Text = PeriodInfo.KieuKy;
                if (PeriodInfo.KieuKy == "Q")
                    sView.Cells[cellKyKKhai[1], cellKyKKhai[0]].Text = "Quý " + PeriodInfo.Quy;
                else
                {
                    // Only a kyKKhai of exactly "1" selects the first label; anything else,
                    // including null or empty, falls to the second.
                    sView.Cells[cellKyKKhai[1], cellKyKKhai[0]].Text = PeriodInfo.kyKKhai == "1" ? "6 tháng cuối kỳ" : "6 tháng đầu kỳ";
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so cells written before the failing step
                // keep their new text.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Binding hook for sheet 1. Its try block is empty, so the sheet is left as it is; the
        /// sheet 2 and sheet 3 hooks below are the same.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {


            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Validate
        /// <summary>
        /// Runs the four tab-coloring steps in sheet order and returns true once they finish. Each
        /// Validate_n logs its own exceptions, so a failure inside one neither stops the later ones
        /// nor turns the result false. The result is false only when an exception reaches this
        /// method's own catch. No cell data is checked here; the levels come from the caller's
        /// dictionary.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        /// <summary>
        /// Maps the warning level stored under key 0 to the color of tab 0: 2 gives pink, 1 gives
        /// yellow, and anything else gives white.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int idx = 0;
                var sView = winFpSpread.Sheets[idx];

                int level = 0;
                // A sheet key absent from the dictionary leaves level at 0, so that tab turns
                // white.
                levelWarning.TryGetValue(0, out level);

                if (level == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Same mapping as Validate_0, keyed by and applied to sheet 1; Validate_2 and Validate_3
        /// repeat it for their own index.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int idx = 1;

                int level = 0;
                levelWarning.TryGetValue(idx, out level);

                if (level == 2)
                    winFpSpread.TabStrip[idx].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[idx].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[idx].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int idx = 2;

                int level = 0;
                levelWarning.TryGetValue(idx, out level);

                if (level == 2)
                    winFpSpread.TabStrip[idx].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[idx].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[idx].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void Validate_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int idx = 3;

                int level = 0;
                levelWarning.TryGetValue(idx, out level);

                if (level == 2)
                    winFpSpread.TabStrip[idx].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[idx].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[idx].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Event

        /// <summary>
        /// Handles a click on sheet 0. A click on B_24 locks or unlocks column U across rows
        /// 52–372. A click on B_22 zeroes column W or fills it from last year's sheet 0 file
        /// through getSoKyTruoc_Tk. Clicks elsewhere change nothing.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                int index = 0;
                var sView = winFpSpread.Sheets[index];
                var sInfo = ToKhaiInfo.SheetInfos[index];
                int colCuoiNam = HTKKFile.ColumnLettersToIndex("V");
                int colDauNam = HTKKFile.ColumnLettersToIndex("W");


                int[] idCauHinhCotThuyetMinh = GeneralFunctions.ArrayCellId("B_24");
                if (idxRow == idCauHinhCotThuyetMinh[1] && idxCol == idCauHinhCotThuyetMinh[0])
                {
                    // A null cell value converts to false. A false value locks column U and a true
                    // value unlocks it, because the negated value is passed as both isLock and
                    // deleteData.
                    bool isNoShowThuyetMinh = Convert.ToBoolean(sView.Cells[idCauHinhCotThuyetMinh[1], idCauHinhCotThuyetMinh[0]].Value);
                    lockUnlockCotThuyetMinh(sView, sInfo, rowStart_Tk, rowEnd_Tk, colThuyetMinh, !isNoShowThuyetMinh, !isNoShowThuyetMinh);
                }

                int[] idLayData = GeneralFunctions.ArrayCellId("B_22");
                // Both indices are shifted up by one before GetValueCustom reads the control, with
                // "2" as its last argument. Convert.ToBoolean accepts only true or false text, in
                // any letter case; other text throws, and the catch logs it without loading
                // anything.
                string strChooseYear = GeneralFunctions.GetValueCustom(sView, idLayData[1] + 1, idLayData[0] + 1, "2");
                if (idxCol == idLayData[0] && idxRow == idLayData[1])
                {
                    // resetValue is the negated choice. An unchecked B_22 zeroes W, and a checked
                    // one copies last year's V values into W.
                    getSoKyTruoc_Tk(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, index, !Convert.ToBoolean(strChooseYear));
                    
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Sheet 1 version of the same two controls, over rows 52–84. Here the B_22 load runs
        /// twice: the old file's V goes into the current W, and its X goes into the current Y. Each
        /// call reopens the same file, and both calls get the same reset flag, so a reset zeroes W
        /// and Y together.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                int index = 1;
                var sView = winFpSpread.Sheets[index];
                var sInfo = ToKhaiInfo.SheetInfos[index];
                int colCuoiNam = HTKKFile.ColumnLettersToIndex("V");
                int colDauNam = HTKKFile.ColumnLettersToIndex("W");
                int colCuoiNamTruoc = HTKKFile.ColumnLettersToIndex("X");
                int colDauNamTruoc = HTKKFile.ColumnLettersToIndex("Y");
                
                int[] idCauHinhCotThuyetMinh = GeneralFunctions.ArrayCellId("B_24");
                if (idxRow == idCauHinhCotThuyetMinh[1] && idxCol == idCauHinhCotThuyetMinh[0])
                {
                    bool isNoShowThuyetMinh = Convert.ToBoolean(sView.Cells[idCauHinhCotThuyetMinh[1], idCauHinhCotThuyetMinh[0]].Value);
                    lockUnlockCotThuyetMinh(sView, sInfo, rowStart_PL01_1, rowEnd_PL01_1, colThuyetMinh, !isNoShowThuyetMinh, !isNoShowThuyetMinh);
                }

                int[] idLayData = GeneralFunctions.ArrayCellId("B_22");
                string strChooseYear = GeneralFunctions.GetValueCustom(sView, idLayData[1] + 1, idLayData[0] + 1, "2");
                if (idxCol == idLayData[0] && idxRow == idLayData[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, index, !Convert.ToBoolean(strChooseYear), rowStart_PL01_1, rowEnd_PL01_1, colCuoiNam, colDauNam);
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, index, !Convert.ToBoolean(strChooseYear), rowStart_PL01_1, rowEnd_PL01_1, colCuoiNamTruoc, colDauNamTruoc);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Sheet 2 version, over rows 52–108, with a single V-to-W copy.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                int index = 2;
                var sView = winFpSpread.Sheets[index];
                var sInfo = ToKhaiInfo.SheetInfos[index];
                int colCuoiNam = HTKKFile.ColumnLettersToIndex("V");
                int colDauNam = HTKKFile.ColumnLettersToIndex("W");

                int[] idCauHinhCotThuyetMinh = GeneralFunctions.ArrayCellId("B_24");
                if (idxRow == idCauHinhCotThuyetMinh[1] && idxCol == idCauHinhCotThuyetMinh[0])
                {
                    bool isNoShowThuyetMinh = Convert.ToBoolean(sView.Cells[idCauHinhCotThuyetMinh[1], idCauHinhCotThuyetMinh[0]].Value);
                    lockUnlockCotThuyetMinh(sView, sInfo, rowStart_PL01_2, rowEnd_PL01_2, colThuyetMinh, !isNoShowThuyetMinh, !isNoShowThuyetMinh);
                }

                int[] idLayData = GeneralFunctions.ArrayCellId("B_22");
                string strChooseYear = GeneralFunctions.GetValueCustom(sView, idLayData[1] + 1, idLayData[0] + 1, "2");
                if (idxCol == idLayData[0] && idxRow == idLayData[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, index, !Convert.ToBoolean(strChooseYear), rowStart_PL01_2, rowEnd_PL01_2, colCuoiNam, colDauNam);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Sheet 3 version, over rows 53–128; its range starts one row lower than the other
        /// supplementary sheets.
        /// </summary>
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                int index = 3;
                var sView = winFpSpread.Sheets[index];
                var sInfo = ToKhaiInfo.SheetInfos[index];
                int colCuoiNam = HTKKFile.ColumnLettersToIndex("V");
                int colDauNam = HTKKFile.ColumnLettersToIndex("W");

                int[] idCauHinhCotThuyetMinh = GeneralFunctions.ArrayCellId("B_24");
                if (idxRow == idCauHinhCotThuyetMinh[1] && idxCol == idCauHinhCotThuyetMinh[0])
                {
                    bool isNoShowThuyetMinh = Convert.ToBoolean(sView.Cells[idCauHinhCotThuyetMinh[1], idCauHinhCotThuyetMinh[0]].Value);
                    lockUnlockCotThuyetMinh(sView, sInfo, rowStart_PL01_3, rowEnd_PL01_3, colThuyetMinh, !isNoShowThuyetMinh, !isNoShowThuyetMinh);
                }

                int[] idLayData = GeneralFunctions.ArrayCellId("B_22");
                string strChooseYear = GeneralFunctions.GetValueCustom(sView, idLayData[1] + 1, idLayData[0] + 1, "2");
                if (idxCol == idLayData[0] && idxRow == idLayData[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, index, !Convert.ToBoolean(strChooseYear), rowStart_PL01_3, rowEnd_PL01_3, colCuoiNam, colDauNam);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Cell_Change
        /// <summary>
        /// Keeps row 229 of sheet 0 equal to the sum of rows 230 and 234 in the edited column, but
        /// only when the edit lands on one of those two rows in V or W. For example, 100 in V230
        /// and 50 in V234 give 150 in V229. Editing row 229 itself does not trigger a recompute.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                var sView = winFpSpread.Sheets[0];
                int row_TO_SUM = 229;
                int row_266_21 = 230;
                int row_266_40 = 234;
                if ((iRow == row_266_21 || iRow == row_266_40) && (iCol == colCuoiNam_TK || iCol == colDauNam_TK))
                {
                    sView.Cells[row_TO_SUM - 1, (int)iCol - 1].Value = Convert.ToDouble(sView.Cells[row_266_21 - 1, (int)iCol - 1].Value) + Convert.ToDouble(sView.Cells[row_266_40 - 1, (int)iCol - 1].Value);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Change hooks for sheets 1 and 3. Their try blocks are empty, so edits there trigger no
        /// recalculation.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Cell_EditChange
        /// <summary>
        /// Edit-change hook for sheet 0 with an empty body; totals are updated only from
        /// CellChange_0.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region layDataKySau_KyTruoc
        /// <summary>
        /// Fills or clears column col5 of one sheet within rows rowStart..rowEnd. With resetValue
        /// it writes zeros. Otherwise it loads the sheet info from the file named first by
        /// getPathDataFileOld and copies each old col4 value into col5 of the same row.
        /// </summary>
        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool resetValue, int rowStart, int rowEnd, int col4, int col5)
        {
            try
            {
                var sView = winFpSpread.Sheets[sheetIndex];
                var sInfo = ToKhaiInfo.SheetInfos[sheetIndex];

                if (resetValue)
                {
                    // Zeroing is driven by the template: only rows with a col4 cell inside the
                    // range get a zero in col5, and other rows keep their col5 value.
                    for (int iCt = 0; iCt < sInfo.StaticCells.Count; iCt++)
                    {
                        var Cell = sInfo.StaticCells[iCt];
                        if (Cell.CellTemplate.RowIndex >= rowStart && Cell.CellTemplate.RowIndex <= rowEnd)
                        {
                            if (Cell.CellTemplate.ColIndex == col4)
                            {
                                sView.Cells[Cell.CellTemplate.RowIndex - 1, col5 - 1].Value = 0; // Gán về 0
                            }
                        }
                    }
                }
                else
                {
                    // Only the first path is used: the current-period file name rebuilt with the
                    // prior year. If getPathDataFileOld logged an error and returned an empty
                    // list, this index throws and this method's catch logs it as well.
                    var listPath = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                    string fileMau = listPath[0];
                    // When the file does not exist, nothing is written, so col5 keeps what it held
                    // before; unlike the reset branch, nothing is zeroed.
                    if (File.Exists(fileMau))
                    {
                        var sInfoOld = new HTKKCMCSheetInfo();
                        sInfoOld.GetDetailSheetInfo(fileMau);

                        for (int iCt = 0; iCt < sInfoOld.StaticCells.Count; iCt++)
                        {
                            var Cell = sInfoOld.StaticCells[iCt];
                            // Rows are matched by position: the old row number is used directly,
                            // which relies on the old file laying out its rows like the current
                            // sheet.
                            if (Cell.CellTemplate.RowIndex >= rowStart && Cell.CellTemplate.RowIndex <= rowEnd)
                            {
                                if (Cell.CellTemplate.ColIndex == col4)
                                {
                                    sView.Cells[Cell.CellTemplate.RowIndex - 1, col5 - 1].Value = ConvertHelpers.ConvertToDouble(Cell.Value); // Gán vào giá trị năm nay
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Builds candidate paths for an earlier period of one sheet, starting from
        /// DATAFILES\mst\DataFile. For sheets 1 to 3 it also searches for the previous quarter's
        /// saved file, and for sheet 0 for a previous-year file.
        /// </summary>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            List<string> result = new List<string>();
            try
            {
                string fileMauNay = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                string fileMauTruoc = fileMauNay;
                string filePath = fileMauNay;

                string tuNgay = "";
                string denNgay = "";
                // With no start or end date, the list holds just the base path; that single
                // element is all getSoKyTruoc reads.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    result.Add(fileMauNay);
                    return result;
                }
                // Dates are read as day/month/year. The year is replaced by the one before and the
                // separators dropped, so "01/04/2024" becomes "01042023". A date with fewer than
                // three parts throws, and the method returns the still-empty list.
                tuNgay = PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] +
                         ((ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0)) - 1).ToString();

                denNgay = PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] +
                         ((ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2], 0)) - 1).ToString();

                // Existing files are searched under HeaderInfo.mst, while the base path above uses
                // TTinChung.mst.
                string folderPath = HTKKConfig.DATAFILES + "\\" + HeaderInfo.mst;
                DirectoryInfo dirInfo = new DirectoryInfo(folderPath);

                #region Quý
                if (sheetIndex == 0)
                {

                    // With Quy "2", Nam "2024", a period of 01/04/2024 to 30/06/2024 and
                    // VersionXML "2.0.1", the appended part is
                    // "_Q022023_01042023_30062023_201.xml".
                    fileMauNay = fileMauNay + "_" + "Q0" + PeriodInfo.Quy + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_"
                                 + tuNgay + "_" + denNgay + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                    // The search key is the data file name with "_DD" and "_TL" removed, plus the
                    // prior year between underscores. The first directory entry whose name
                    // contains it, in the order GetFiles returns, becomes the third result.
                    string fileOld = ToKhaiInfo.SheetInfos[sheetIndex].DataFile.Replace("_DD", "").Replace("_TL", "") + "_"
                                     + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_";
                    #region Kỳ Trước
                    if (dirInfo.Exists)
                    {
                        var files = dirInfo.GetFiles();
                        if (files.Length > 0)
                        {
                            foreach (System.IO.FileInfo fileInfo in files)
                            {
                                if (fileInfo.Name.Contains(fileOld))
                                {
                                    filePath = folderPath + "\\" + fileInfo.Name;
                                    break;
                                }
                            }
                        }

                    }
                    #endregion
                }
                #endregion

                #region Quý để phân tích
                if (sheetIndex == 1 || sheetIndex == 2 || sheetIndex == 3)
                {
                    // Sheets 1 to 3 get the same rebuilt name as sheet 0 as their first result.
                    fileMauNay = fileMauNay + "_" + "Q0" + PeriodInfo.Quy + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_"
                                 + tuNgay + "_" + denNgay + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                    // Steps back one quarter. Quarter 1 wraps to quarter 4 of the previous year,
                    // so Quy 1 of 2024 becomes quarter 4 of 2023, while Quy 3 of 2024 becomes
                    // quarter 2 of 2024.
                    int quy = ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0);
                    int nam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);

                    int monthByYear = GeneralFunctions.GetNgayDauQuy(quy, nam, 1, 1).Month;
                    // The map is built from the first month of the current quarter and the fiscal
                    // year start, before nam is decremented. It is then looked up by the previous
                    // quarter's number.
                    var mapYear = GeneralFunctions.GetQuyNamByThangNam(monthByYear, nam, HeaderInfo.NgayBatDauNamTaiChinh);
                    if (quy == 1)
                    {
                        quy = 4;
                        nam--;
                    }
                    else
                    {
                        quy = quy - 1;
                    }

                    string QuyNamCheck = "";
                    mapYear.TryGetValue(quy.ToString(),out QuyNamCheck);
                    // The search runs only when the map gives the stepped-back year for that
                    // quarter. A missing key or any other year leaves the second result at the
                    // base path.
                    if (nam == ConvertHelpers.ConvertToInt(QuyNamCheck, 0))
                    {
                        // A candidate name must contain both the data file name with "Q0", quarter
                        // and year, and the version suffix; the first such name in GetFiles order
                        // is taken.
                        string fileOld = ToKhaiInfo.SheetInfos[sheetIndex].DataFile + "_" + "Q0" + quy+ QuyNamCheck;
                        string fileVersion = ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                        if (dirInfo.Exists)
                        {
                            var files = dirInfo.GetFiles();
                            if (files.Length > 0)
                            {
                                foreach (System.IO.FileInfo fileInfo in files)
                                {
                                    if (fileInfo.Name.Contains(fileOld) && fileInfo.Name.Contains(fileVersion))
                                    {
                                        fileMauTruoc = folderPath + "\\" + fileInfo.Name;
                                        break;
                                    }
                                }
                            }

                        }
                    }
                }
                #endregion

                // The order of results is fixed: the rebuilt name, then the previous-quarter
                // match, then the previous-year match, with the last two falling back to the base
                // path. For a sheet index outside 0 to 3, the first entry is the bare base path.
                result.Add(fileMauNay);
                result.Add(fileMauTruoc);
                result.Add(filePath);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return result;
        }
        /// <summary>
        /// Sheet 0 version of the prior-period load. It zeroes column W or fills it from the
        /// previous year's sheet 0 file, found through getPathDataFileOldNam.
        /// </summary>
        private void getSoKyTruoc_Tk(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool resetValue)
        {
            try
            {
                int rowStart = 50;
                int rowEnd = 259;
                int col4 = HTKKFile.ColumnLettersToIndex("V");
                int col5 = HTKKFile.ColumnLettersToIndex("W");
                var sView = winFpSpread.Sheets[sheetIndex];
                var sInfo = ToKhaiInfo.SheetInfos[sheetIndex];

                // Reset uses the field range 52–372, not the local 50–259 that filters the old
                // file below.
                if (resetValue)
                {
                    for (int iCt = 0; iCt < sInfo.StaticCells.Count; iCt++)
                    {
                        var Cell = sInfo.StaticCells[iCt];
                        if (Cell.CellTemplate.RowIndex >= rowStart_Tk && Cell.CellTemplate.RowIndex <= rowEnd_Tk)
                        {
                            if (Cell.CellTemplate.ColIndex == col4)
                            {
                                sView.Cells[Cell.CellTemplate.RowIndex - 1, col5 - 1].Value = 0; // Gán về 0
                            }
                        }
                    }
                }
                else
                {
                    var listPath = getPathDataFileOldNam(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                    string fileMau = listPath[0];
                    // Every "_DD" is removed from the rebuilt name before the existence check, so
                    // the previous-year file is looked for without that marker.
                    fileMau = fileMau.Replace("_DD", "");
                    if (File.Exists(fileMau))
                    {
                        var sInfoOld = new HTKKCMCSheetInfo();
                        sInfoOld.GetDetailSheetInfo(fileMau);

                        for (int iCt = 0; iCt < sInfoOld.StaticCells.Count; iCt++)
                        {
                            var Cell = sInfoOld.StaticCells[iCt];
                            // Old cells are filtered to rows 50–259 of the old layout, while the
                            // target cells are found among current cells in rows 52–372.
                            if (Cell.CellTemplate.RowIndex >= rowStart && Cell.CellTemplate.RowIndex <= rowEnd)
                            {
                                if (Cell.CellTemplate.ColIndex == col4)
                                {
                                    // Rows are matched by the number inside each cell's path
                                    // rather than by row position, because the two files cover
                                    // different row ranges. The first current cell whose path
                                    // holds the same number wins. Old cells with no match are
                                    // skipped.
                                    string ctOld = GeneralFunctions.GetNumberInString(Cell.Path);
                                    var cellNew = sInfo.StaticCells.Find(cellItem => (GeneralFunctions.GetNumberInString(cellItem.Path) == ctOld && (cellItem.CellTemplate.RowIndex >= rowStart_Tk && cellItem.CellTemplate.RowIndex <= rowEnd_Tk)));
                                    if(cellNew!=null)
                                        sView.Cells[cellNew.CellTemplate.RowIndex - 1, col5 - 1].Value = ConvertHelpers.ConvertToDouble(Cell.Value); // Gán vào giá trị năm truoc
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Builds the expected name of the previous fiscal year's file for a sheet. It returns a
        /// one-element list: the base path when there is no start date, and an empty string on
        /// failure.
        /// </summary>
        private List<string> getPathDataFileOldNam(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            List<string> result = new List<string>();
            try
            {
                string fileMauNay = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                string donViTien = "";

                string tuNgay = "";
                string denNgay = "";

                // Any DonViTinhMa other than "NT", including empty, selects "VND".
                if (PeriodInfo.DonViTinhMa == "NT")
                    donViTien = "NT";
                else
                    donViTien = "VND";

                if (HTKKFormater.isNullString(PeriodInfo.TuNgay))
                {
                    result.Add(fileMauNay);
                    return result;
                }
                tuNgay = PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] +
                         ((ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0)) - 1).ToString();

                // Cuts the date string by fixed positions, which assumes a two-digit day and
                // month. "1/4/2024" gives "142023", Substring throws, and the catch adds an empty
                // path.
                string strFullName = tuNgay.Substring(0, 2) + "/" + tuNgay.Substring(2, 2) + "/" + tuNgay.Substring(4, 4);

                DateTime dtOld = DateTime.ParseExact(strFullName, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                // The end date is one year after the prior start, minus a day. Start 01/04/2024
                // gives old start 01/04/2023, plus 12 months gives 01/04/2024, and minus a day
                // gives "31032024".
                DateTime dtNew = dtOld.AddMonths(12);
                dtNew = dtNew.AddDays(-1);
                denNgay = dtNew.ToString("ddMMyyyy");

                // With Nam "2024", VND and version "2.0.1", the appended part is
                // "_2023_01042023_31032024_VND_201.xml".
                fileMauNay = fileMauNay + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_"
                             + tuNgay + "_" + denNgay + "_" + donViTien + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";

                result.Add(fileMauNay);
            }
            catch (Exception ex)
            {
                // The list still gets one element, so the caller's [0] access works; File.Exists
                // on an empty path returns false, so nothing is copied.
                result.Add("");
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return result;
        }
        #endregion

        #region Load_File
        /// <summary>
        /// Import completion hooks for XML and, below, Excel. Both try blocks are empty, so
        /// imported values are left as imported.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region LockHidden

        /// <summary>
        /// Locks or unlocks column colLock in every row that has a template cell within
        /// startRow..endRow, skipping template cells drawn in bold. There is no exception handling
        /// here, so failures reach the calling ButtonClick handler's catch and are logged there.
        /// </summary>
        public static void lockUnlockCotThuyetMinh(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo, int startRow, int endRow, int colLock, bool isLock, bool deleteData)
        {
            foreach (var cell in sInfo.StaticCells)
            {
                if (cell.CellTemplate.RowIndex >= startRow && cell.CellTemplate.RowIndex <= endRow)
                {
                    var styleModel = sView.Models.Style;
                    // The composite style decides boldness rather than the cell's own style alone;
                    // a null font counts as not bold.
                    var compositeStyle = styleModel.GetCompositeInfo(cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1, -1, null);
                    bool isBold = compositeStyle.Font != null && compositeStyle.Font.Bold;
                    if (!isBold)
                    {
                        // This runs once per qualifying template cell, so a row with several
                        // non-bold cells is handled repeatedly. A row is skipped only when all of
                        // its template cells in range are bold.
                        GeneralFunctions.LockUnLockCol(sView, cell.CellTemplate.RowIndex, colLock, isLock, deleteData);
                    }
                }
            }
        }

        #endregion
    }
}
