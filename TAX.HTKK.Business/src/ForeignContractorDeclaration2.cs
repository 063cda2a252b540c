/*
 * Runs one FarPoint spreadsheet tax declaration made of a main sheet (index 0) and two list sheets
 * (indexes 1 and 2). Most handler methods keep two formula cells on the main sheet, AF_34 and
 * AF_35, in step with the list sheets. ClearData, UpdateFormula and column-matched CellChange
 * calls assign the formula text BK34 and BK35 again, while Refresh with action type 2 replaces
 * them with a plain 0 when the other list sheet is hidden. AutoBindData_0 fills period data into
 * the main sheet header, and isValidDuLieuTK runs per-sheet checks that mark bad cells pink and
 * color each sheet tab by warning level. Cell positions come from text ids passed to
 * GeneralFunctions.ArrayCellId; element 0 of the result is used as the column and element 1 as the
 * row.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using System.Linq;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Tờ khai  NTNN (Nhà thầu nước ngoài) /HTKK/TT80/NCKT251: Tờ khai thuế nhà thầu (Áp dụng đối với trường hợp nhà thầu trực tiếp kê khai, nộp thuế)
    /// </summary>
    public class ForeignContractorDeclaration2
    {
        #region CellId

        /// <summary>
        /// Text cell ids for main-sheet items. Each one is turned into indexes only through the
        /// matching property below, which calls ArrayCellId again on every read.
        /// </summary>
        private string cellId_ct10 = "N_11";
        private string cellId_ct11 = "N_13";
        private string cellId_ct22d = "V_57";
        private string cellId_ct23d = "V_58";
        private string cellId_ct24d = "V_59";
        private string cellId_ct25d = "V_60";

        #endregion CellId

        #region XMLCellBind

        /// <summary>
        /// CellID_CT10
        /// </summary>
        private int[] CellId_ct10 { get { return TAX.HTKK.Business.GeneralFunctions.ArrayCellId(cellId_ct10); } }

        /// <summary>
        /// CellID_CT11
        /// </summary>
        private int[] CellId_ct11 { get { return TAX.HTKK.Business.GeneralFunctions.ArrayCellId(cellId_ct11); } }

        /// <summary>
        /// CellID_CT22D
        /// </summary>
        private int[] CellId_ct22d { get { return TAX.HTKK.Business.GeneralFunctions.ArrayCellId(cellId_ct22d); } }

        /// <summary>
        /// CellID_CT23D
        /// </summary>
        private int[] CellId_ct23d { get { return TAX.HTKK.Business.GeneralFunctions.ArrayCellId(cellId_ct23d); } }

        /// <summary>
        /// CellID_CT24D
        /// </summary>
        private int[] CellId_ct24d { get { return TAX.HTKK.Business.GeneralFunctions.ArrayCellId(cellId_ct24d); } }

        /// <summary>
        /// CellID_CT25D
        /// </summary>
        private int[] CellId_ct25d { get { return TAX.HTKK.Business.GeneralFunctions.ArrayCellId(cellId_ct25d); } }

        #endregion XMLCellBind

        #region Function

        /// <summary>
        /// Hàm Autobind dữ liệu từ Xml
        /// </summary>
        /// <param name="sView">SheetView</param>
        /// <param name="ToKhaiInfo">ToKhaiInfo</param>
        /// <param name="TTinChung">TTinChung</param>
        /// <param name="PeriodInfo">PeriodInfo</param>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // Any exception in the steps below is logged and swallowed. A failure partway, such as
            // Split on a null DenNgay, keeps the cell changes already made, and the caller is not
            // told.
            try
            {
                // In the Cells[row, column] lookups below, element 1 of each array is the row and
                // element 0 is the column.
                int[] CellID_TenQuyetToan = TAX.HTKK.Business.GeneralFunctions.ArrayCellId("BL_8");
                int[] CellID_MaQuyetToan = TAX.HTKK.Business.GeneralFunctions.ArrayCellId("BK_8");
                int[] CellID_BoSung = TAX.HTKK.Business.GeneralFunctions.ArrayCellId("AE_9");
                int[] CellID_Nam = TAX.HTKK.Business.GeneralFunctions.ArrayCellId("AR_9");

                // Earlier validation marks on the two header fields are cleared first, whether or
                // not the fields get locked below.
                HTKKFile.RemoveValidate(sView, CellID_BoSung[1], CellID_BoSung[0], false);
                HTKKFile.RemoveValidate(sView, CellID_Nam[1], CellID_Nam[0], false);

                // The settlement name and code are written only when a code is present. With a
                // null or empty code, both cells keep the text they already had.
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    sView.Cells[CellID_TenQuyetToan[1], CellID_TenQuyetToan[0]].Text = PeriodInfo.TenQuyetToan;
                    sView.Cells[CellID_MaQuyetToan[1], CellID_MaQuyetToan[0]].Text = PeriodInfo.MaQuyetToan;
                }
                // Only a period of type "B" locks the two header cells. Other types leave their
                // Locked state as it was, so nothing in this method unlocks them.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    sView.Cells[CellID_BoSung[1], CellID_BoSung[0]].Locked = true;
                    sView.Cells[CellID_Nam[1], CellID_Nam[0]].Locked = true;
                }
                // DenNgay is split on slashes. For text with exactly two slashes there are three
                // parts, and the part after the second slash becomes Nam when it differs from the
                // current Nam. Text with fewer or more slashes leaves Nam unchanged.
                string[] arrNam = PeriodInfo.DenNgay.Split('/');
                if (arrNam.Length == 3 && PeriodInfo.Nam != arrNam[2])
                {
                    PeriodInfo.Nam = arrNam[2];
                }
            }
            catch (Exception ex)
            {
                // MethodBase.GetCurrentMethod().Name labels the log entry with this method's name;
                // the same pattern is used in every catch block of the class.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm Clear dữ liệu khỏi các ô của bảng Spread
        /// </summary>
        /// <param name="winFpSpread">FarPoint.Win.Spread.FpSpread</param>
        /// <param name="ToKhaiInfo">ToKhaiInfo</param>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Clearing does not blank AF_34 and AF_35. It assigns their formula text again, which
            // undoes a 0 that Refresh_1 or Refresh_2 stored after ResetFormula. Errors are logged
            // and not rethrown.
            try
            {
                // The formula strings use letter-number cell form (BK34), unlike the underscore
                // ids such as AF_34 that ArrayCellId takes.
                string ct35_1 = "BK34";
                string ct35_2 = "BK35";
                int[] CellID_CT35_1 = TAX.HTKK.Business.GeneralFunctions.ArrayCellId("AF_34");
                int[] CellID_CT35_2 = TAX.HTKK.Business.GeneralFunctions.ArrayCellId("AF_35");
                winFpSpread.Sheets[0].Cells[CellID_CT35_1[1], CellID_CT35_1[0]].Formula = ct35_1;
                winFpSpread.Sheets[0].Cells[CellID_CT35_2[1], CellID_CT35_2[0]].Formula = ct35_2;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm Clear dữ liệu khỏi các ô của bảng Spread
        /// </summary>
        /// <param name="winFpSpread">FarPoint.Win.Spread.FpSpread</param>
        /// <param name="ToKhaiInfo">ToKhaiInfo</param>
        public void ClearData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Behaves the same as ClearData_1: the same two formulas go onto sheet 0, whichever
            // list sheet is being cleared.
            try
            {
                string ct35_1 = "BK34";
                string ct35_2 = "BK35";
                int[] CellID_CT35_1 = TAX.HTKK.Business.GeneralFunctions.ArrayCellId("AF_34");
                int[] CellID_CT35_2 = TAX.HTKK.Business.GeneralFunctions.ArrayCellId("AF_35");
                winFpSpread.Sheets[0].Cells[CellID_CT35_1[1], CellID_CT35_1[0]].Formula = ct35_1;
                winFpSpread.Sheets[0].Cells[CellID_CT35_2[1], CellID_CT35_2[0]].Formula = ct35_2;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sự kiện Change trên từng sheet
        /// </summary>
        /// <param name="winFpSpread">FarPoint.Win.Spread.FpSpread</param>
        /// <param name="ToKhaiInfo">ToKhaiInfo</param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
        }

        /// <summary>
        /// Sự kiện Change trên từng sheet
        /// </summary>
        /// <param name="winFpSpread">FarPoint.Win.Spread.FpSpread</param>
        /// <param name="ToKhaiInfo">ToKhaiInfo</param>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Only the column is examined and iRow is ignored. An edit in column BD or BY on any
            // row assigns the matching formula again; edits in other columns change nothing.
            // Unlike Refresh, exceptions here are logged and then rethrown to the caller.
            try
            {

                string ct35_1 = "BK34";
                string ct35_2 = "BK35";
                // Column letters are converted with HTKKFile.ColumnLettersToIndex and compared
                // with iCol. BY is also the column that checkPL2_1 reads as ThueTNNPaySeller on
                // the first list sheet.
                int iCT34TuNgay = HTKKFile.ColumnLettersToIndex("BD");
                int iCT34DenNgay = HTKKFile.ColumnLettersToIndex("BY");
                int[] CellID_CT35_1 = TAX.HTKK.Business.GeneralFunctions.ArrayCellId("AF_34");
                int[] CellID_CT35_2 = TAX.HTKK.Business.GeneralFunctions.ArrayCellId("AF_35");
                // The two tests are independent: a BD edit assigns only the AF_34 formula, and a
                // BY edit assigns only the AF_35 formula.
                if (iCol == iCT34TuNgay)
                    winFpSpread.Sheets[0].Cells[CellID_CT35_1[1], CellID_CT35_1[0]].Formula = ct35_1;

                if (iCol == iCT34DenNgay)
                    winFpSpread.Sheets[0].Cells[CellID_CT35_2[1], CellID_CT35_2[0]].Formula = ct35_2;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Hàm cập nhật công thức
        /// </summary>
        /// <param name="winFpSpread">FarPoint.Win.Spread.FpSpread</param>
        /// <param name="ToKhaiInfo">ToKhaiInfo</param>
        public void UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Assigns both formulas on sheet 0 unconditionally, which puts back any formula that
            // Refresh removed. Failures are logged and rethrown.
            try
            {
                string ct35_1 = "BK34";
                string ct35_2 = "BK35";
                int[] CellID_CT35_1 = TAX.HTKK.Business.GeneralFunctions.ArrayCellId("AF_34");
                int[] CellID_CT35_2 = TAX.HTKK.Business.GeneralFunctions.ArrayCellId("AF_35");
                winFpSpread.Sheets[0].Cells[CellID_CT35_1[1], CellID_CT35_1[0]].Formula = ct35_1;
                winFpSpread.Sheets[0].Cells[CellID_CT35_2[1], CellID_CT35_2[0]].Formula = ct35_2;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Hàm refresh
        /// </summary>
        /// <param name="winFpSpread">FarPoint.Win.Spread.FpSpread</param>
        /// <param name="actionType">Thao tác thực hiện</param>
        /// <param name="ToKhaiInfo">Thông tin tờ khai</param>
        public void Refresh_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int actionType)
        {
            // Puts AF_34 and AF_35 into one of two states. With actionType 2 and sheet 2 hidden,
            // the formulas are removed and both cells hold 0; every other case assigns the
            // formulas again. For example, actionType 2 with sheet 2 visible, or actionType 1 with
            // sheet 2 hidden, both take the formula branch. Errors are logged and swallowed.
            try
            {
                string ct35_1 = "BK34";
                string ct35_2 = "BK35";
                int[] CellID_CT35_1 = TAX.HTKK.Business.GeneralFunctions.ArrayCellId("AF_34");
                int[] CellID_CT35_2 = TAX.HTKK.Business.GeneralFunctions.ArrayCellId("AF_35");
                // Refresh_1 tests the visibility of sheet 2, while Refresh_2 tests sheet 1.
                if (actionType == 2 && !winFpSpread.Sheets[2].Visible)
                {
                    // The formula is reset first and 0 is then stored as a plain value. The else
                    // branch, ClearData, UpdateFormula and CellChange later assign the formula
                    // text again.
                    winFpSpread.Sheets[0].Cells[CellID_CT35_1[1], CellID_CT35_1[0]].ResetFormula();
                    winFpSpread.Sheets[0].Cells[CellID_CT35_1[1], CellID_CT35_1[0]].Value = 0;
                    winFpSpread.Sheets[0].Cells[CellID_CT35_2[1], CellID_CT35_2[0]].ResetFormula();
                    winFpSpread.Sheets[0].Cells[CellID_CT35_2[1], CellID_CT35_2[0]].Value = 0;
                }
                else
                {
                    winFpSpread.Sheets[0].Cells[CellID_CT35_1[1], CellID_CT35_1[0]].Formula = ct35_1;
                    winFpSpread.Sheets[0].Cells[CellID_CT35_2[1], CellID_CT35_2[0]].Formula = ct35_2;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sự kiện Change trên từng sheet
        /// </summary>
        /// <param name="winFpSpread">FarPoint.Win.Spread.FpSpread</param>
        /// <param name="ToKhaiInfo">ToKhaiInfo</param>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Same as CellChange_1 except that the second trigger column is BS. On the second list
            // sheet, checkPL2_2 reads BS as ThueTNNPaySeller and BD as ThuNhapChiTra.
            try
            {
                string ct35_1 = "BK34";
                string ct35_2 = "BK35";
                int iCT34TuNgay = HTKKFile.ColumnLettersToIndex("BD");
                int iCT34DenNgay = HTKKFile.ColumnLettersToIndex("BS");
                int[] CellID_CT35_1 = TAX.HTKK.Business.GeneralFunctions.ArrayCellId("AF_34");
                int[] CellID_CT35_2 = TAX.HTKK.Business.GeneralFunctions.ArrayCellId("AF_35");
                if (iCol == iCT34TuNgay)
                    winFpSpread.Sheets[0].Cells[CellID_CT35_1[1], CellID_CT35_1[0]].Formula = ct35_1;

                if (iCol == iCT34DenNgay)
                    winFpSpread.Sheets[0].Cells[CellID_CT35_2[1], CellID_CT35_2[0]].Formula = ct35_2;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Hàm cập nhật công thức
        /// </summary>
        /// <param name="winFpSpread">FarPoint.Win.Spread.FpSpread</param>
        /// <param name="ToKhaiInfo">ToKhaiInfo</param>
        public void UpdateFormula_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Same behaviour as UpdateFormula_1, on the same two main-sheet cells.
            try
            {
                string ct35_1 = "BK34";
                string ct35_2 = "BK35";
                int[] CellID_CT35_1 = TAX.HTKK.Business.GeneralFunctions.ArrayCellId("AF_34");
                int[] CellID_CT35_2 = TAX.HTKK.Business.GeneralFunctions.ArrayCellId("AF_35");
                winFpSpread.Sheets[0].Cells[CellID_CT35_1[1], CellID_CT35_1[0]].Formula = ct35_1;
                winFpSpread.Sheets[0].Cells[CellID_CT35_2[1], CellID_CT35_2[0]].Formula = ct35_2;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Hàm refresh
        /// </summary>
        /// <param name="winFpSpread">FarPoint.Win.Spread.FpSpread</param>
        /// <param name="ToKhaiInfo">Thông tin tờ khai</param>
        /// <param name="actionType">Thao tác thực hiện</param>
        public void Refresh_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int actionType)
        {
            // Mirrors Refresh_1 but depends on sheet 1's visibility. With actionType 2 and sheet 1
            // hidden, AF_34 and AF_35 lose their formulas and become 0; otherwise the formulas are
            // assigned again. Errors are logged and swallowed.
            try
            {
                string ct35_1 = "BK34";
                string ct35_2 = "BK35";
                int[] CellID_CT35_1 = TAX.HTKK.Business.GeneralFunctions.ArrayCellId("AF_34");
                int[] CellID_CT35_2 = TAX.HTKK.Business.GeneralFunctions.ArrayCellId("AF_35");
                if (actionType == 2 && !winFpSpread.Sheets[1].Visible)
                {
                    winFpSpread.Sheets[0].Cells[CellID_CT35_1[1], CellID_CT35_1[0]].ResetFormula();
                    winFpSpread.Sheets[0].Cells[CellID_CT35_1[1], CellID_CT35_1[0]].Value = 0;
                    winFpSpread.Sheets[0].Cells[CellID_CT35_2[1], CellID_CT35_2[0]].ResetFormula();
                    winFpSpread.Sheets[0].Cells[CellID_CT35_2[1], CellID_CT35_2[0]].Value = 0;
                }
                else
                {
                    winFpSpread.Sheets[0].Cells[CellID_CT35_1[1], CellID_CT35_1[0]].Formula = ct35_1;
                    winFpSpread.Sheets[0].Cells[CellID_CT35_2[1], CellID_CT35_2[0]].Formula = ct35_2;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }



        /// <summary>
        /// Kiểm tra tờ khai có hợp lệ trước khi ghi xml
        /// </summary>
        /// <param name="winFpSpread">FpSpread</param>
        /// <param name="ToKhaiInfo">Thông tin tờ khai</param>
        /// <param name="TTinChung">Thông tin chung</param>
        /// <param name="PeriodInfo">Thông tin kỳ</param>
        /// <param name="HeaderInfo">Thông tin header</param>
        /// <returns>True nếu ghi xuống file xml</returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Runs the main-sheet check and then both list-sheet checks, each coloring its own
            // tab. The method returns true whenever no check throws, so results appear only as
            // pink cells and tab colors, not in the return value. A throw from any check skips the
            // remaining checks.
            try
            {
                // Sheets 0, 1 and 2 go to checks that read levelWarning keys 0, 1 and 2
                // respectively. levelWarning is only read, never updated.
                checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                checkPL2_1(winFpSpread.Sheets[1], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning); // Check bảng kê lần đầu
                checkPL2_2(winFpSpread.Sheets[2], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning); // Check bảng kê bổ sung, điều chỉnh                              
                return true;
            }
            catch (Exception ex)
            {
                // An exception thrown by a check is logged there first, logged again here, and
                // then passed on.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Makes no cell checks on the main sheet. It only colors tab 0 from the incoming level
        /// under key 0: 2 gives pink, 1 gives yellow, and any other value gives white.
        /// </summary>
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelWarningSheet = 0;
                // TryGetValue leaves levelWarningSheet at 0 when key 0 is missing, so a missing
                // entry means a white tab.
                levelWarning.TryGetValue(0, out levelWarningSheet);
                if (levelWarningSheet == 2) sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (levelWarningSheet == 1) sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks every data row of the first list sheet, marks each failing cell pink with a
        /// message and raises the sheet level to 2. The level starts from levelWarning key 1, so a
        /// caller-supplied 1 still gives a yellow tab when no row fails; this method only ever sets
        /// 2.
        /// </summary>
        private void checkPL2_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo tinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelWarningSheet = 0;
                levelWarning.TryGetValue(1, out levelWarningSheet);

                // A hidden sheet is skipped entirely, including the tab coloring, so its tab keeps
                // its previous color.
                if (!sView.Visible) return;

                // The number of rows checked comes from the model's RowsValues, while the field
                // values are read from grid cells.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                // The grid row is one less than the stored template start. For example, a stored
                // start of 24 gives rowStart 23, so table row j is read from grid row 23 + j.
                int rowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;

                string STT = "";
                string MST_NguonChi = "";
                string MST_NguonTra = "";
                string DiaChiNguonChi = "";
                string DiaChiNguonTra = "";
                string From_Day = "";
                string To_Day = "";
                double ThuNhapChiTra = 0;
                double ThueTNNPaySeller = 0;
                double ThueTNNPayBuyer = 0;
                // Check trùng 1 dòng chỉ được chứa 1
                var valueCheckTrung = "";

                // Only element 0 (the column) is taken from each id. Rows come from rowStart + j
                // instead.
                int CellID_STT = GeneralFunctions.ArrayCellId("E_23")[0];
                int CellID_MST_NhaThauChi = GeneralFunctions.ArrayCellId("J_23")[0];
                int CellID_MST_NhaThauTra = GeneralFunctions.ArrayCellId("O_23")[0];
                int CellID_DiaChiNhaThauChi = GeneralFunctions.ArrayCellId("W_23")[0];
                int CellID_DiaChiNhaThauTra = GeneralFunctions.ArrayCellId("AJ_23")[0];
                int CellID_FromDay = GeneralFunctions.ArrayCellId("AS_23")[0];
                int CellID_ToDay = GeneralFunctions.ArrayCellId("AY_23")[0];
                int CellID_ThuNhapChiTra = GeneralFunctions.ArrayCellId("BG_23")[0];
                int CellID_ThueTNNPaySeller = GeneralFunctions.ArrayCellId("BY_23")[0];
                int CellID_ThueTNNPayBuyer = GeneralFunctions.ArrayCellId("CJ_23")[0];
                // The CP cell holds the per-row key that the duplicate check compares against
                // column 13 of every stored row.
                int CellID_Range = GeneralFunctions.ArrayCellId("CP_23")[0];

                for (int j = 0; j < tableInfo.RowsValues.Count; j++)
                {
                    // The key is read as text through ConvertCellValueToText and is trimmed only
                    // at comparison time.
                    valueCheckTrung = ConvertHelpers.ConvertCellValueToText(sView, (rowStart + j), CellID_Range);

                    STT = sView.Cells[rowStart + j, CellID_STT].Text;
                    MST_NguonChi = sView.Cells[rowStart + j, CellID_MST_NhaThauChi].Text;
                    MST_NguonTra = sView.Cells[rowStart + j, CellID_MST_NhaThauTra].Text;
                    DiaChiNguonChi = sView.Cells[rowStart + j, CellID_DiaChiNhaThauChi].Text;
                    DiaChiNguonTra = sView.Cells[rowStart + j, CellID_DiaChiNhaThauTra].Text;
                    From_Day = sView.Cells[rowStart + j, CellID_FromDay].Text;
                    To_Day = sView.Cells[rowStart + j, CellID_ToDay].Text;
                    ThuNhapChiTra = ConvertHelpers.ConvertToDouble(sView.Cells[rowStart + j, CellID_ThuNhapChiTra].Value);
                    ThueTNNPaySeller = ConvertHelpers.ConvertToDouble(sView.Cells[rowStart + j, CellID_ThueTNNPaySeller].Value);
                    ThueTNNPayBuyer = ConvertHelpers.ConvertToDouble(sView.Cells[rowStart + j, CellID_ThueTNNPayBuyer].Value);

                    // Earlier marks are removed from the ten read cells before the checks run, so
                    // a cell that has since been fixed returns to normal. Every cell marked as a
                    // duplicate below is among these ten.
                    HTKKFile.RemoveValidate(sView, rowStart + j, CellID_STT, false);
                    HTKKFile.RemoveValidate(sView, rowStart + j, CellID_MST_NhaThauChi, false);
                    HTKKFile.RemoveValidate(sView, rowStart + j, CellID_MST_NhaThauTra, false);
                    HTKKFile.RemoveValidate(sView, rowStart + j, CellID_DiaChiNhaThauChi, false);
                    HTKKFile.RemoveValidate(sView, rowStart + j, CellID_DiaChiNhaThauTra, false);
                    HTKKFile.RemoveValidate(sView, rowStart + j, CellID_FromDay, false);
                    HTKKFile.RemoveValidate(sView, rowStart + j, CellID_ToDay, false);
                    HTKKFile.RemoveValidate(sView, rowStart + j, CellID_ThuNhapChiTra, false);
                    HTKKFile.RemoveValidate(sView, rowStart + j, CellID_ThueTNNPaySeller, false);
                    HTKKFile.RemoveValidate(sView, rowStart + j, CellID_ThueTNNPayBuyer, false);

                    // Không được bỏ trống
                    if (string.IsNullOrEmpty(STT))
                    {
                        // The E_13 id supplies the message for every required field that is empty
                        // in this method.
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_STT, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        levelWarningSheet = 2;

                    }

                    // Không được bỏ trống
                    if (string.IsNullOrEmpty(MST_NguonChi))
                    {
                        // On this sheet MST_NguonChi only has to be non-empty; its format is not
                        // checked. checkPL2_2 does check it with CheckMaSoThue.
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_MST_NhaThauChi, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        levelWarningSheet = 2;
                    }

                    // Mã số thuế nhà thầu nhận trả chưa đúng
                    if (string.IsNullOrEmpty(MST_NguonTra) == false)
                    {
                        // A blank MST_NguonTra is accepted. A non-empty one must pass
                        // ValidateBase.CheckMaSoThue, or it is marked with the E_17 message.
                        if (ValidateBase.CheckMaSoThue(MST_NguonTra) == false)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_MST_NhaThauTra, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")));
                            levelWarningSheet = 2;
                        }
                    }

                    // Không được bỏ trống
                    if (string.IsNullOrEmpty(DiaChiNguonChi))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_DiaChiNhaThauChi, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        levelWarningSheet = 2;
                    }

                    // Không được bỏ trống
                    if (string.IsNullOrEmpty(DiaChiNguonTra))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_DiaChiNhaThauTra, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        levelWarningSheet = 2;
                    }
                    // Không được bỏ trống
                    DateTime ngayTu = ConvertHelpers.ConvertToDateTime(From_Day, "dd/MM/yyyy");
                    // ngayTu is parsed before the blank test because the To_Day rule below
                    // compares against it. A From date must be non-empty and parse as dd/MM/yyyy;
                    // a DateTime.MinValue result counts as unparsable (E_29). It must also fall
                    // strictly before today (E_30), so today's date is rejected.
                    if (string.IsNullOrEmpty(From_Day))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_FromDay, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        levelWarningSheet = 2;
                    }
                    else
                    {
                        if (ngayTu == DateTime.MinValue)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_FromDay, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29")));
                            levelWarningSheet = 2;
                        }
                        else if (ngayTu.CompareTo(DateTime.Today) >= 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_FromDay, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30")));
                            levelWarningSheet = 2;
                        }
                    }
                    // Không được bỏ trống
                    if (string.IsNullOrEmpty(To_Day))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_ToDay, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        levelWarningSheet = 2;
                    }
                    else
                    {
                        // To_Day follows the same three rules and must also not be earlier than
                        // ngayTu (E_31). A To date three days before the From date is marked;
                        // equal dates pass. When From_Day was unparsable, ngayTu is MinValue, so
                        // no parsed To date is earlier and E_31 cannot occur.
                        DateTime ngayDen = ConvertHelpers.ConvertToDateTime(To_Day, "dd/MM/yyyy");
                        if (ngayDen == DateTime.MinValue)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_ToDay, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29")));
                            levelWarningSheet = 2;
                        }
                        else if (ngayDen.CompareTo(DateTime.Today) >= 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_ToDay, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30")));
                            levelWarningSheet = 2;
                        }
                        else if (ngayDen.CompareTo(ngayTu) < 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_ToDay, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_31")));
                            levelWarningSheet = 2;
                        }
                    }
                    
                    // Không được bỏ trống
                    if (ThuNhapChiTra == 0)
                    {
                        // Amounts are converted with ConvertToDouble, and only exactly zero is
                        // rejected, so a negative amount passes. The same rule applies to
                        // ThueTNNPaySeller below.
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_ThuNhapChiTra, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        levelWarningSheet = 2;
                    }

                    // Không được bỏ trống
                    if (ThueTNNPaySeller == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_ThueTNNPaySeller, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        levelWarningSheet = 2;
                    }

                    // Check trùng 1 dòng chỉ được chứa 1 
                    var count = tableInfo.RowsValues.Count(p => p.RowValue[13].Equals(valueCheckTrung.Trim()));

                    // count includes the current row's own stored entry when it matches, so count
                    // > 1 means at least one other row shares the key. For example, keys A, B, A
                    // in three rows give counts 2, 1, 2, so rows 1 and 3 are marked with E_34 and
                    // positions 1 and 3 are passed as j + 1. The key comes from the grid and the
                    // compared values come from RowsValues, so the check depends on the model
                    // matching the grid.
                    if (count > 1)
                    {
                        // Duplicate marks go on STT, MST_NguonChi and both address cells. They do
                        // not go on MST_NguonTra or the date cells.
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_STT, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34")), j + 1);
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_MST_NhaThauChi, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34")), j + 1);
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_DiaChiNhaThauChi, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34")), j + 1);
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_DiaChiNhaThauTra, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34")), j + 1);
                        levelWarningSheet = 2;
                    }
                }

                // Tab 1 ends pink if any row failed. Otherwise the incoming key-1 value decides
                // between yellow and white. The computed level is not written back to
                // levelWarning.
                if (levelWarningSheet == 2) sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (levelWarningSheet == 1) sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;

            }
            catch (Exception ex)
            {
                // Logged under this method's name and rethrown, which also stops isValidDuLieuTK
                // before checkPL2_2 runs.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks the second list sheet row by row like checkPL2_1, but with its own columns and
        /// rules. The paying tax code is optional but format-checked, and From_Day only has to be
        /// present. To_Day must parse and be before today; Day_CN must parse, be before today and
        /// not fall before To_Day. The level starts from levelWarning key 2 and decides the color
        /// of tab 2.
        /// </summary>
        private void checkPL2_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo tinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelWarningSheet = 0;
                levelWarning.TryGetValue(2, out levelWarningSheet);

                // A hidden sheet gets no row checks, and tab 2 keeps its color.
                if (!sView.Visible) return;

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                // Same offset as the first list sheet: the stored template start minus one is the
                // grid row of table row 0.
                int rowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;

                string STT = "";
                string MST_NguonChi = "";
                string DiaChiNguonChi = "";
                string MST_NguonTra = "";
                string DiaChiNguonTra = "";
                string From_Day = "";
                string To_Day = "";
                string Day_CN = "";
                double ThuNhapChiTra = 0;
                double ThueTNNPaySeller = 0;
                // Check trùng 1 dòng chỉ được chứa 1
                var valueCheckTrung = "";

                // These columns differ from the first list sheet even where the names match. For
                // example, the receiving tax code is in Y here and in O there, and the duplicate
                // key is in CC instead of CP.
                int CellID_STT = GeneralFunctions.ArrayCellId("E_23")[0];
                int CellID_MST_NhaThauChi = GeneralFunctions.ArrayCellId("L_23")[0];
                int CellID_MST_NhaThauTra = GeneralFunctions.ArrayCellId("Y_23")[0];
                int CellID_DiaChiNhaThauChi = GeneralFunctions.ArrayCellId("R_23")[0];
                int CellID_DiaChiNhaThauTra = GeneralFunctions.ArrayCellId("AG_23")[0];
                int CellID_FromDay = GeneralFunctions.ArrayCellId("AM_23")[0];
                int CellID_ToDay = GeneralFunctions.ArrayCellId("AR_23")[0];
                int CellID_Day_CN = GeneralFunctions.ArrayCellId("AW_23")[0];
                int CellID_ThuNhapChiTra = GeneralFunctions.ArrayCellId("BD_23")[0];
                int CellID_ThueTNNPaySeller = GeneralFunctions.ArrayCellId("BS_23")[0];
                int CellID_Range = GeneralFunctions.ArrayCellId("CC_23")[0];

                for (int j = 0; j < tableInfo.RowsValues.Count; j++)
                {
                    // The CC text read here is the key for this row's duplicate count below.
                    valueCheckTrung = ConvertHelpers.ConvertCellValueToText(sView, (rowStart + j), CellID_Range);

                    STT = sView.Cells[rowStart + j, CellID_STT].Text;
                    MST_NguonChi = sView.Cells[rowStart + j, CellID_MST_NhaThauChi].Text;
                    DiaChiNguonChi = sView.Cells[rowStart + j, CellID_DiaChiNhaThauChi].Text;
                    MST_NguonTra = sView.Cells[rowStart + j, CellID_MST_NhaThauTra].Text;
                    DiaChiNguonTra = sView.Cells[rowStart + j, CellID_DiaChiNhaThauTra].Text;
                    From_Day = sView.Cells[rowStart + j, CellID_FromDay].Text;
                    To_Day = sView.Cells[rowStart + j, CellID_ToDay].Text;
                    Day_CN = sView.Cells[rowStart + j, CellID_Day_CN].Text;
                    // Only ThuNhapChiTra and ThueTNNPaySeller are read as numbers on this sheet.
                    ThuNhapChiTra = ConvertHelpers.ConvertToDouble(sView.Cells[rowStart + j, CellID_ThuNhapChiTra].Value);
                    ThueTNNPaySeller = ConvertHelpers.ConvertToDouble(sView.Cells[rowStart + j, CellID_ThueTNNPaySeller].Value);
                    
                    // Ten cells, including Day_CN, have earlier marks cleared before being checked
                    // again.
                    HTKKFile.RemoveValidate(sView, rowStart + j, CellID_STT, false);
                    HTKKFile.RemoveValidate(sView, rowStart + j, CellID_MST_NhaThauChi, false);
                    HTKKFile.RemoveValidate(sView, rowStart + j, CellID_DiaChiNhaThauChi, false);
                    HTKKFile.RemoveValidate(sView, rowStart + j, CellID_MST_NhaThauTra, false);
                    HTKKFile.RemoveValidate(sView, rowStart + j, CellID_DiaChiNhaThauTra, false);
                    HTKKFile.RemoveValidate(sView, rowStart + j, CellID_FromDay, false);
                    HTKKFile.RemoveValidate(sView, rowStart + j, CellID_ToDay, false);
                    HTKKFile.RemoveValidate(sView, rowStart + j, CellID_Day_CN, false);
                    HTKKFile.RemoveValidate(sView, rowStart + j, CellID_ThuNhapChiTra, false);
                    HTKKFile.RemoveValidate(sView, rowStart + j, CellID_ThueTNNPaySeller, false);
                    
                    // Không được bỏ trống
                    if (string.IsNullOrEmpty(STT))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_STT, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        levelWarningSheet = 2;
                    }

                    // Mã số thuế nhà thầu chi trả chưa đúng
                    if (string.IsNullOrEmpty(MST_NguonChi) == false)
                    {
                        // Unlike checkPL2_1, a blank MST_NguonChi is accepted here. Only a
                        // non-empty one is checked with CheckMaSoThue and, if it fails, marked
                        // E_17.
                        if (ValidateBase.CheckMaSoThue(MST_NguonChi) == false)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_MST_NhaThauChi, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")));
                            levelWarningSheet = 2;
                        }
                    }

                    // Không được bỏ trống
                    if (string.IsNullOrEmpty(DiaChiNguonChi))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_DiaChiNhaThauChi, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        levelWarningSheet = 2;
                    }

                    // Mã số thuế nhà thầu nhận trả chưa đúng
                    if (string.IsNullOrEmpty(MST_NguonTra) == false)
                    {
                        if (ValidateBase.CheckMaSoThue(MST_NguonTra) == false)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_MST_NhaThauTra, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")));
                            levelWarningSheet = 2;
                        }
                    }

                    // Không được bỏ trống
                    if (string.IsNullOrEmpty(DiaChiNguonTra))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_DiaChiNhaThauTra, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        levelWarningSheet = 2;
                    }
                    // Không được bỏ trống
                    if (string.IsNullOrEmpty(From_Day))
                    {
                        // From_Day is checked for presence only. It is never parsed, so any
                        // non-empty text passes, and it takes no part in the date-order rules on
                        // this sheet.
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_FromDay, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        levelWarningSheet = 2;
                    }
                    // ngayDen is parsed ahead of the blank test because the Day_CN order rule
                    // below compares against it, even when To_Day failed its own checks.
                    DateTime ngayDen = ConvertHelpers.ConvertToDateTime(To_Day, "dd/MM/yyyy");
                    // Không được bỏ trống
                    if (string.IsNullOrEmpty(To_Day))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_ToDay, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        levelWarningSheet = 2;
                    }
                    else
                    {
                        // A MinValue result counts as unparsable (E_29). A parsed date on or after
                        // today is rejected (E_30), and no order rule applies to To_Day itself.
                        if (ngayDen == DateTime.MinValue)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_ToDay, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29")));
                            levelWarningSheet = 2;
                        }
                        else if (ngayDen.CompareTo(DateTime.Today) >= 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_ToDay, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30")));
                            levelWarningSheet = 2;
                        }
                    }

                    // Không được bỏ trống
                    if (string.IsNullOrEmpty(Day_CN))
                    {
                        // Day_CN is required and must be a valid dd/MM/yyyy date strictly before
                        // today.
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_Day_CN, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        levelWarningSheet = 2;
                    }
                    else
                    {
                        DateTime NgayChungTu = ConvertHelpers.ConvertToDateTime(Day_CN, "dd/MM/yyyy");
                        if (NgayChungTu == DateTime.MinValue)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_Day_CN, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29")));
                            levelWarningSheet = 2;
                        }
                        else if (NgayChungTu.CompareTo(DateTime.Today) >= 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_Day_CN, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30")));
                            levelWarningSheet = 2;
                        }
                        else if (NgayChungTu.CompareTo(ngayDen) < 0)
                        {
                            // The Day_CN date may not be earlier than To_Day (E_31). A Day_CN two
                            // days after To_Day passes, one day before it fails, and equal dates
                            // pass. When To_Day was unparsable, ngayDen is MinValue and this rule
                            // cannot fail.
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_Day_CN, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_31")));
                            levelWarningSheet = 2;
                        }
                    }

                    // Không được bỏ trống
                    if (ThuNhapChiTra == 0)
                    {
                        // As on the first list sheet, only exactly zero is rejected and negative
                        // amounts pass.
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_ThuNhapChiTra, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        levelWarningSheet = 2;
                    }

                    // Không được bỏ trống
                    if (ThueTNNPaySeller == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_ThueTNNPaySeller, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        levelWarningSheet = 2;
                    }

                    // Check trùng 1 dòng chỉ được chứa 1 
                    var count = tableInfo.RowsValues.Count(p => p.RowValue[12].Equals(valueCheckTrung.Trim()));

                    // Stored column 12 is compared with the trimmed CC text. Matches are marked
                    // with E_35 on STT, both address cells and all three date cells, but not on
                    // the tax code cells. For instance, keys X, X in two rows mark both rows, at
                    // positions 1 and 2.
                    if (count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_STT, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35")), j + 1);
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_DiaChiNhaThauChi, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35")), j + 1);
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_DiaChiNhaThauTra, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35")), j + 1);
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_FromDay, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35")), j + 1);
                        levelWarningSheet = 2;
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_ToDay, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35")), j + 1);
                        levelWarningSheet = 2;
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, CellID_Day_CN, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35")), j + 1);
                        levelWarningSheet = 2;
                    }
                }
                // Tab 2 ends pink if any row failed. Otherwise the incoming key-2 level decides
                // between yellow and white.
                if (levelWarningSheet == 2) sView.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Pink;
                else if (levelWarningSheet == 1) sView.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Yellow;
                else sView.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                // Logged under this method's name and rethrown, so isValidDuLieuTK also fails
                // instead of returning true.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion Function
    }
}
