using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class RefundTaxDeclarationSheet
    {
        #region Cell variable

        /// <summary>
        /// Treated as a one-based column index, like the other ColumnLettersToIndex fields:
        /// wherever these fields reach Cells directly, 1 is subtracted first, while
        /// GeneralFunctions helpers receive them unchanged. Column D is the destination of the name
        /// column in both copy maps built in CellChange_0.
        /// </summary>
        private int colD = "D".ColumnLettersToIndex();

        #region PHU_LUC

        /// <summary>
        /// Flag cell on the main sheet: 1 when appendix 01 exists, 0 when it does not.
        /// AutoBindData_0, ClearData_1 and Refresh_1 all rewrite it from the
        /// same rule.
        /// </summary>
        private int[] cellPhuLuc = GeneralFunctions.ArrayCellId("BJ_15");

        #endregion

        #region TK_09

        /// <summary>
        /// Refund checkbox. It and the overpayment checkbox below are kept mutually exclusive by
        /// CellChange_0.
        /// </summary>
        private int[] cellHoanThue = GeneralFunctions.ArrayCellId("D_19");
        /// <summary>
        /// Overpayment checkbox. ArrayCellId results are used straight as zero-based Cells
        /// coordinates, with the column at [0] and the row at [1]; that is why the event handlers
        /// compare their one-based iRow against [1] + 1.
        /// </summary>
        private int[] cellNopThua = GeneralFunctions.ArrayCellId("D_21");

        #endregion

        #region TK_09_BangI

        //================= Cơ quan thu ở bảng I =================
        private int[] cellCQTCuc = GeneralFunctions.ArrayCellId("L_8");
        /// <summary>
        /// The code cells in column BJ sit beside the name cells in column L. AutoBindData_0 writes
        /// both pairs from the period info, and only when that info carries both agency codes.
        /// </summary>
        private int[] cellMaCQTCuc = GeneralFunctions.ArrayCellId("BJ_8");
        //--------------------------------
        private int[] cellCQTChiCuc = GeneralFunctions.ArrayCellId("L_9");
        private int[] cellCQTMaChiCuc = GeneralFunctions.ArrayCellId("BJ_9");
        //--------------------------------

        #endregion

        #region TK_09_BangII

        //Chương
        private int colCt05_Tb1_TK = "S".ColumnLettersToIndex();
        /// <summary>
        /// Code column for the chapter shown in column S. In refund mode
        /// ThayDoiTheoBuTruHoan_BangII_TK writes the default code 1001 here on every row of table
        /// 0.
        /// </summary>
        private int colCt05Ma_Tb1_TK = "BJ".ColumnLettersToIndex();

        //Cơ quan thu - (30-50% & 100% cho DA)
        private int colCt06_1_Tb1_TK = "Y".ColumnLettersToIndex();
        /// <summary>
        /// Agency name/code pairs per row of table 0: Y with its code in BK, and AB with its code
        /// in BM. AutoBindData_0 fills both pairs through ThayDoiCQTTheoTinhDynamic2.
        /// UpdateFormula_0 hands them to SetAllValueInRowSame_Table when Y is locked.
        /// </summary>
        private int colCt06_1_Ma_Tb1_TK = "BK".ColumnLettersToIndex();
        private int colCt06_2_Tb1_TK = "AB".ColumnLettersToIndex();
        private int colCt06_2_Ma_Tb1_TK = "BM".ColumnLettersToIndex();

        /// <summary>
        /// Amount columns of table 0. An edit in AI or AN, or in chapter column S, makes
        /// CellChange_0 copy table 0. AS is copied but does not trigger the copy. Validate_0
        /// compares the same letters AI and AN.
        /// </summary>
        private int colCt08_Tb1_TK = "AI".ColumnLettersToIndex();
        private int colCt09_Tb1_TK = "AN".ColumnLettersToIndex();
        private int colCt10_Tb1_TK = "AS".ColumnLettersToIndex();

        #endregion

        #region TK_09_BangII Phần D(Doanh nghiệp hoạt động trong KCN, doanh nghiệp hoạt động ngoài KCN trong KKT)

        /// <summary>
        /// Columns of table index 2 on sheet 0 that CellChange_0 watches and copies. They share the
        /// letters AB and BJ with fields of table 0, so the table a column belongs to is decided by
        /// index_table, never by the column alone.
        /// </summary>
        private int colCt07_Tb2_TK = "AB".ColumnLettersToIndex();
        private int colCt07Ma_Tb2_TK = "BJ".ColumnLettersToIndex();

        /// <summary>
        /// The second copy map carries AY, AZ and BA unchanged. An edit in AY or AZ triggers that
        /// copy; an edit in BA does not.
        /// </summary>
        private int colCt12_Tb2_TK = "AY".ColumnLettersToIndex();
        private int colCt13_Tb2_TK = "AZ".ColumnLettersToIndex();
        private int colCt14_Tb2_TK = "BA".ColumnLettersToIndex();

        #endregion

        #region TK_09_BangIII

        /// <summary>
        /// XML path of table III. FindIndex on TablePath locates this table among sheet 0's tables.
        /// The lookup must succeed, because a result of -1 is used directly as a list index.
        /// </summary>
        private string pathNopThuaBangIII = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TTDeNghiXuLyHoan/TTinNNT/CTietTTinNNT";

        /// <summary>
        /// An edit in this column, or in AF or AM, on a row that DetectIndexOfTable places in table
        /// index 2 makes CellChange_0 refill that row's deductible-amount columns.
        /// </summary>
        private int colCt07_TbIII_TK = "AB".ColumnLettersToIndex();

        //Cơ quan thu - (30-50% & 100% cho DA)
        private int colCt08_1_TbIII_TK = "AF".ColumnLettersToIndex();
        /// <summary>
        /// Agency pairs of table III: AF with its code in BK, and AM with its code in BL.
        /// ThayDoiTinhTheoCQT_BangIII_TK reads these codes to refill AQ/BM and AV/BN.
        /// </summary>
        private int colCt08_1_Ma_TbIII_TK = "BK".ColumnLettersToIndex();
        private int colCt08_2_TbIII_TK = "AM".ColumnLettersToIndex();
        private int colCt08_2_Ma_TbIII_TK = "BL".ColumnLettersToIndex();

        //Số tiền được khấu trừ
        private int colCt09_1_TbIII_TK = "AQ".ColumnLettersToIndex();
        private int colCt09_1_Ma_TbIII_TK = "BM".ColumnLettersToIndex();
        private int colCt09_2_TbIII_TK = "AV".ColumnLettersToIndex();
        private int colCt09_2_Ma_TbIII_TK = "BN".ColumnLettersToIndex();

        #endregion

        #region HEADER

        /// <summary>
        /// From/to period cells on the appendix sheet. Each is paired with a flag cell (N4, O4)
        /// that holds 1 when the trimmed text is numeric and 0 otherwise. AutoBindData_1 and
        /// CellChange_1 keep the flags current.
        /// </summary>
        private int[] cellTuKy = GeneralFunctions.ArrayCellId("G_4");
        private int[] cellTuKyIsNumber = GeneralFunctions.ArrayCellId("N_4");

        private int[] cellDenKy = GeneralFunctions.ArrayCellId("I_4");
        private int[] cellDenKyIsNumber = GeneralFunctions.ArrayCellId("O_4");

        private int colKieuKy = "H".ColumnLettersToIndex();
        private int colKyKK = "I".ColumnLettersToIndex();
        private int colKyKKTemp = "T".ColumnLettersToIndex();
        private int colMaKieuKy = "O".ColumnLettersToIndex();

        /// <summary>
        /// Quarter and month comboboxes. initComboboxQuy and initComboboxThang replace these
        /// instances with filled ones.
        /// </summary>
        private ComboBoxCellType comboQuy = new ComboBoxCellType();
        private ComboBoxCellType comboThang = new ComboBoxCellType();

        #endregion

        /// <summary>
        /// Set only by AutoBindData_0. The helper methods and Refresh_1 read it, so
        /// they need a bind to have run first.
        /// </summary>
        HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        #endregion

        #region /* ---------- AUTO BIND DATA ---------- */

        public void AutoBindData_0(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo,
            Dictionary<string, int> DicSheet)
        {
            try
            {
                // Must come before the ThayDoiTheoBuTruHoan calls below, which read the
                // declaration through this field.
                _ToKhaiInfo = ToKhaiInfo;
                #region Trang bia
                SheetView sViewTrangBia = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfoTrangBia = ToKhaiInfo.SheetInfos[0];

                //Bind value phu luc 01
                sViewTrangBia.Cells[cellPhuLuc[1], cellPhuLuc[0]].Value = ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;

                #region Bindding TK_09_BangI

                //Search cuc thue by ma so thue 
                HTKKCMCTTinChungInfo infoTemp = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);

                // Both codes are required. With either one empty, the four cells keep whatever
                // they held.
                if (!string.IsNullOrEmpty(PeriodInfo.maCQTQuanLy) && !string.IsNullOrEmpty(PeriodInfo.maCQTCapCuc))
                {
                    //Nếu maCQTQuanLy & maCQTCapCuc có trữ trong database thì bind tên theo xml
                    sViewTrangBia.Cells[cellCQTCuc[1], cellCQTCuc[0]].Value = PeriodInfo.tenCQTCapCuc;
                    sViewTrangBia.Cells[cellMaCQTCuc[1], cellMaCQTCuc[0]].Value = PeriodInfo.maCQTCapCuc;
                    //--------------------------------
                    sViewTrangBia.Cells[cellCQTChiCuc[1], cellCQTChiCuc[0]].Value = PeriodInfo.tenCQTQuanLy;
                    sViewTrangBia.Cells[cellCQTMaChiCuc[1], cellCQTMaChiCuc[0]].Value = PeriodInfo.maCQTQuanLy;
                    //--------------------------------
                }
                //--------------------------------

                #endregion

                #region Xử lý đổi geometry "NCKHHoanthue&Nopthua" & CQT

                //Hoan va noplai
                ThayDoiTheoBuTruHoan_BangII_TK(sViewTrangBia, false);
                //Thay đổi CQT ở bảng II --*
                bool isSameCQT = PeriodInfo.maCQTQuanLy == infoTemp.maCQTQuanLy;

                // A stored managing-agency code that differs from the one looked up by tax code
                // wins: every row of table 0 gets the period's names and codes, and both name
                // columns get LockUnLockCol with true. Otherwise, including an empty period code,
                // the looked-up agency fills only rows whose BK code is still empty, with false
                // passed instead.
                if (!string.IsNullOrEmpty(PeriodInfo.maCQTQuanLy) && PeriodInfo.maCQTQuanLy != infoTemp.maCQTQuanLy)
                {
                    //Thay đổi lại CQT thoe MST
                    int startRow2 = sInfoTrangBia.Tables[0].Location.DataLocationTemplateRowStart;
                    // startRow2 is one-based, so the helpers get startRow2 + i unchanged.
                    for (int i = 0; i < sInfoTrangBia.Tables[0].RowsValues.Count; i++)
                    {
                        GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sViewTrangBia,
                            PeriodInfo.tenCQTCapCuc,
                            PeriodInfo.maCQTCapCuc,
                            PeriodInfo.tenCQTQuanLy,
                            PeriodInfo.maCQTQuanLy,
                            startRow2 + i,
                            colCt06_1_Tb1_TK,
                            colCt06_1_Ma_Tb1_TK,
                            colCt06_2_Tb1_TK,
                            colCt06_2_Ma_Tb1_TK
                         );

                        //Khóa cột CQT
                        GeneralFunctions.LockUnLockCol(sViewTrangBia, startRow2 + i, colCt06_1_Tb1_TK, true, false);

                        //Khóa cột Cục thuế
                        GeneralFunctions.LockUnLockCol(sViewTrangBia, startRow2 + i, colCt06_2_Tb1_TK, true, false);
                    }
                    //--------------------------------
                }
                else
                {
                    //Thay đổi lại CQT thoe MST
                    for (int i = 0; i < sInfoTrangBia.Tables[0].RowsValues.Count; i++)
                    {
                        int startRow2 = sInfoTrangBia.Tables[0].Location.DataLocationTemplateRowStart;
                        // Reads column BK of the row with both indices reduced by 1 for Cells. A
                        // row the user or an earlier bind already filled keeps its agency.
                        string maTinh1 = sViewTrangBia.Cells[startRow2 + i - 1, colCt06_1_Ma_Tb1_TK - 1].Text.Trim();

                        if (string.IsNullOrEmpty(maTinh1))
                        {
                            GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sViewTrangBia,
                            infoTemp.tenCQTCapCuc,
                            infoTemp.maCQTCapCuc,
                            infoTemp.tenCQTQuanLy,
                            infoTemp.maCQTQuanLy,
                            startRow2 + i,
                            colCt06_1_Tb1_TK,
                            colCt06_1_Ma_Tb1_TK,
                            colCt06_2_Tb1_TK,
                            colCt06_2_Ma_Tb1_TK
                         );

                            //Khóa cột CQT
                            GeneralFunctions.LockUnLockCol(sViewTrangBia, startRow2 + i, colCt06_1_Tb1_TK, false, false);

                            //Khóa cột Cục thuế
                            GeneralFunctions.LockUnLockCol(sViewTrangBia, startRow2 + i, colCt06_2_Tb1_TK, false, false);
                        }
                    }
                }

                #endregion

                //hoan va noplai
                ThayDoiTheoBuTruHoan_BangIII_TK(sViewTrangBia, false);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        public void AutoBindData_1(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo,
            Dictionary<string, int> DicSheet)
        {
            /* -----Chứng từ khấu trừ/ thu được hoàn đã khấu trừ ------*/
            try
            {
                #region Sheet phu luc 01
                SheetView sViewPL = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfoPL = ToKhaiInfo.SheetInfos[1];

                #region Bind value "Ky tinh thue or ky tinh thue KK"
                string ttuKy = sViewPL.Cells[cellTuKy[1], cellTuKy[0]].Text.Trim();
                sViewPL.Cells[cellTuKyIsNumber[1], cellTuKyIsNumber[0]].Value = ttuKy.IsNumeric() ? 1 : 0;
                string tdenKy = sViewPL.Cells[cellDenKy[1], cellDenKy[0]].Text.Trim();
                sViewPL.Cells[cellDenKyIsNumber[1], cellDenKyIsNumber[0]].Value = tdenKy.IsNumeric() ? 1 : 0;
                #endregion
                #region Xử lý bảng 01

                HTKKCMCTableInfo tableInfo = sInfoPL.Tables[0];
                int startRow = tableInfo.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    string kyHd2 = sViewPL.Cells[startRow + i - 1, colKyKK - 1].Text.Trim();
                    string maKieuKyHd3 = sViewPL.Cells[startRow + i - 1, colMaKieuKy - 1].Text.Trim();
                    // The period text is saved before SetCellTypeTheoKieuKy and written back after
                    // it, so the row keeps its value whatever cell type the call installs.
                    GeneralFunctions.SetCellTypeTheoKieuKy(sViewPL, maKieuKyHd3, startRow + i, colKyKK);
                    sViewPL.Cells[startRow + i - 1, colKyKK - 1].Text = kyHd2;
                }
                //--------------------------------

                #endregion
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region /* ---------- SHEET CHANGE ---------- */

        /// <summary>
        /// Handles an edit on sheet 0, with one-based iRow and iCol. It keeps refund and
        /// overpayment exclusive and restyles the chapter columns when the refund row changes. It
        /// refills table III agency cells when BJ holds a code, column AB was edited and the row's
        /// table is named 01_DNXLNT_3. It refills the deductible-amount columns and copies tables 0
        /// and 2 on watched edits. Last, it keeps transfer and cash exclusive. Every test runs on
        /// each call.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            long iRow, long iCol)
        {
            try
            {
                #region TK 02 - TrangBia
                SheetView sViewTrangBia = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfoTrangBia = ToKhaiInfo.SheetInfos[0];

                // Same cell as cellHoanThue. Any edit on that row, checked or unchecked, reruns
                // both chapter restylers with deleteText true.
                int[] maxKyDynamicIndex = GeneralFunctions.ArrayCellId("D_19");

                // Both checkbox values are read before either is cleared. The tests below match on
                // row only, and the two checkboxes sit on different rows, so at most one test
                // applies per edit. Checking one box clears the other; unchecking leaves the other
                // alone.
                bool cellHoanThue_value = Convert.ToBoolean(sViewTrangBia.Cells[cellHoanThue[1], cellHoanThue[0]].Value);
                bool cellNopThua_value = Convert.ToBoolean(sViewTrangBia.Cells[cellNopThua[1], cellNopThua[0]].Value);

                //Xử lý Hoàn thuế or nộp thừa
                if (iRow == cellHoanThue[1] + 1 && cellHoanThue_value)
                {
                    sViewTrangBia.Cells[cellNopThua[1], cellNopThua[0]].Value = false;
                }

                //Xử lý Nộp thừa or Hoàn thuế
                if (iRow == cellNopThua[1] + 1 && cellNopThua_value)
                {
                    sViewTrangBia.Cells[cellHoanThue[1], cellHoanThue[0]].Value = false;
                }

                //Xác định index của báng XML trong table XML
                int index_table = GeneralFunctions.DetectIndexOfTable(sInfoTrangBia, (int)iRow);

                //Xử lý thay đổi geometry checkbox NCK Hoàn,Nộp
                if (iRow == maxKyDynamicIndex[1] + 1)
                {
                    //Hoan va noplai
                    ThayDoiTheoBuTruHoan_BangII_TK(sViewTrangBia, true);

                    //hoan va noplai
                    ThayDoiTheoBuTruHoan_BangIII_TK(sViewTrangBia, true);
                }

                #region Xử lý thay đổi CQT của Bảng III theo CQT ở thông tin chung --*

                //Lấy giá trị mã CQT trên form
                string tempMaCQT = sViewTrangBia.Cells[(int)iRow - 1, colCt07Ma_Tb2_TK - 1].Text.Trim();

                //Lấy giá trị mã CQT bảng III
                string tempMaCQT_3 = sViewTrangBia.Cells[(int)iRow - 1, colCt08_1_Ma_TbIII_TK - 1].Text.Trim();

                //Nếu mã CQT != null && Giá trị ngừơi dùng nhập + Đang thuộc Sheet Trước bạ
                if (!string.IsNullOrEmpty(tempMaCQT) && iCol == colCt07_Tb2_TK
                    && sInfoTrangBia.Tables[index_table].TableName == "01_DNXLNT_3")
                {
                    //Thực hiện cập nhật lại CQT mới theo giá trị người dùng nhập
                    ThayDoiCQTTheoTTinChung_BangIII_TK(sViewTrangBia, TTinChung, (int)iRow);
                }
                #endregion
                #region Xử lý thay đổi geometry phần đã nộp ở bảng III theo CQT --*
                // Only rows of table index 2 react here. The edited row is passed as is, so only
                // that row is refilled, with awaySet true.
                if ((iCol == colCt07_TbIII_TK ||
                iCol == colCt08_1_TbIII_TK ||
                iCol == colCt08_2_TbIII_TK
                ) && index_table == 2)
                {
                    ThayDoiTinhTheoCQT_BangIII_TK(sViewTrangBia, true, (int)iRow);
                }
                #endregion
                #endregion

                #region TK 02 - B1 Copy

                //Khi người dùng thay đổi [Cơ quan thu thuế] trong bảng I hoặc [Tổng số tiền thu được, đã ngấu trừ, của cơ quan thu thuế] trong bảng II
                if (index_table == 0 &&
                    (iCol == colCt05_Tb1_TK ||
                    iCol == colCt08_Tb1_TK ||
                    iCol == colCt09_Tb1_TK))
                {
                    #region Copy Bang 1
                    // Maps each source column to a destination column for CopyTableToTable2. Only
                    // the chapter name moves, from S into D; BJ, AI, AN and AS map to themselves.
                    // Dictionary.Add throws on a repeated key, so each column may appear only
                    // once.
                    Dictionary<int, int> dicCellBang1
                        = new Dictionary<int, int>();
                    dicCellBang1.Add(colCt05_Tb1_TK, colD);
                    dicCellBang1.Add(colCt05Ma_Tb1_TK, colCt05Ma_Tb1_TK);
                    dicCellBang1.Add(colCt08_Tb1_TK, colCt08_Tb1_TK);
                    dicCellBang1.Add(colCt09_Tb1_TK, colCt09_Tb1_TK);
                    dicCellBang1.Add(colCt10_Tb1_TK, colCt10_Tb1_TK);

                    Dictionary<string, int> DicSheet1 = new Dictionary<string, int>();
                    // Works on the whole of table 0, not only the edited row. DicSheet1 is created
                    // fresh on each edit, so anything the helper stores in it is dropped after the
                    // call.
                    GeneralFunctions.CopyTableToTable2(sViewTrangBia, sInfoTrangBia, sInfoTrangBia.Tables[0], 1, dicCellBang1, true, ref DicSheet1, true);
                    #endregion

                }
                #endregion
                #region TK 02 - B2 Copy

                //Xử lý cơ quan thuế
                if (index_table == 2 && (
                    iCol == colCt07_Tb2_TK ||
                    iCol == colCt12_Tb2_TK ||
                    iCol == colCt13_Tb2_TK)
                )
                {
                    #region Copy Bang 2

                    Dictionary<int, int> dicCellBang2
                        = new Dictionary<int, int>();
                    // Same pattern as the first map: AB's name goes to D, while the code column BJ
                    // and the amounts AY, AZ and BA keep their columns.
                    dicCellBang2.Add(colCt07_Tb2_TK, colD);
                    dicCellBang2.Add(colCt07Ma_Tb2_TK, colCt07Ma_Tb2_TK);
                    dicCellBang2.Add(colCt12_Tb2_TK, colCt12_Tb2_TK);
                    dicCellBang2.Add(colCt13_Tb2_TK, colCt13_Tb2_TK);
                    dicCellBang2.Add(colCt14_Tb2_TK, colCt14_Tb2_TK);

                    Dictionary<string, int> DicSheet2 = new Dictionary<string, int>();
                    // The source here is Tables[2] and the numeric argument is 3 rather than 1.
                    // DicSheet2 again lives only for this call.
                    GeneralFunctions.CopyTableToTable2(sViewTrangBia, sInfoTrangBia, sInfoTrangBia.Tables[2], 3, dicCellBang2, true, ref DicSheet2, true);
                    #endregion

                }
                #endregion

                //Chuyen khoan or tien mat
                HTKKCMCCellInfo _chuyenKhoan = ToKhaiInfo.SheetInfos[0].StaticCells
                    .FirstOrDefault(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TTDeNghiXuLyHoan/TTinDeNghi/HinhThucHoanTra/chuyenKhoan");
                // Both payment-method cells are looked up by XML path among sheet 0's static
                // cells. Both must be present, since they are dereferenced below; an absent one
                // ends the handler in the catch block. This part runs on every edit, after all
                // table handling.
                HTKKCMCCellInfo _tienMat = ToKhaiInfo.SheetInfos[0].StaticCells
                    .FirstOrDefault(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TTDeNghiXuLyHoan/TTinDeNghi/HinhThucHoanTra/tienMat");

                // CellTemplate indices are one-based: they are compared with iRow/iCol directly
                // and reduced by 1 for Cells.
                bool value1 = Convert.ToBoolean(sViewTrangBia.Cells[_chuyenKhoan.CellTemplate.RowIndex - 1, _chuyenKhoan.CellTemplate.ColIndex - 1].Value);
                bool value2 = Convert.ToBoolean(sViewTrangBia.Cells[_tienMat.CellTemplate.RowIndex - 1, _tienMat.CellTemplate.ColIndex - 1].Value);

                //Khi click vào [Chuyển khoản]
                if (iRow == _chuyenKhoan.CellTemplate.RowIndex &&
                    iCol == _chuyenKhoan.CellTemplate.ColIndex &&
                    value1)
                    sViewTrangBia.Cells[_tienMat.CellTemplate.RowIndex - 1, _tienMat.CellTemplate.ColIndex - 1].Value = false;

                //Khi click vào [Tiền mặt]
                if (iRow == _tienMat.CellTemplate.RowIndex &&
                    iCol == _tienMat.CellTemplate.ColIndex &&
                    value2)
                    sViewTrangBia.Cells[_chuyenKhoan.CellTemplate.RowIndex - 1, _chuyenKhoan.CellTemplate.ColIndex - 1].Value = false;

                // After a click on either option, checked or unchecked, checkLockUnLockCells
                // re-evaluates locking for the declaration.
                if ((iRow == _chuyenKhoan.CellTemplate.RowIndex && iCol == _chuyenKhoan.CellTemplate.ColIndex)
                    ||
                    (iRow == _tienMat.CellTemplate.RowIndex && iCol == _tienMat.CellTemplate.ColIndex))
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Handles an edit on appendix sheet 1 with one-based iRow and iCol.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            long iRow, long iCol
            )
        {
            try
            {
                #region Sheet phu luc 01
                SheetView sViewPL = winFpSpread.Sheets[1];

                #region Kiểm tra value của Ky tinh thue or Ky tinh thue KK
                // The cellTuKy coordinates are zero-based, so each gets + 1 to match the one-based
                // event position.
                if (iCol == cellTuKy[0] + 1 && iRow == cellTuKy[1] + 1)
                {
                    string tuKy = sViewPL.Cells[cellTuKy[1], cellTuKy[0]].Text.Trim();
                    sViewPL.Cells[cellTuKyIsNumber[1], cellTuKyIsNumber[0]].Value = tuKy.IsNumeric() ? 1 : 0;
                }

                if (iCol == cellDenKy[0] + 1 && iRow == cellDenKy[1] + 1)
                {
                    string denKy = sViewPL.Cells[cellDenKy[1], cellDenKy[0]].Text.Trim();
                    sViewPL.Cells[cellDenKyIsNumber[1], cellDenKyIsNumber[0]].Value = denKy.IsNumeric() ? 1 : 0;
                }
                #endregion

                #region Xử lý thay đổi geometry "Kieu Ky, Ky, [So - Rieng cho KK QT]"
                //Xử ly khi thay đổi loại kì [Kì kê khai hoặc quyết toán]
                if (iCol == colKieuKy) // update kykk
                {
                    // Changing the period type empties the period before the cell is retyped.
                    // TaoKyThueNgayThang, called just after, then finds no period and returns
                    // without touching the date columns. Dates are derived only once a new period
                    // is entered in I.
                    sViewPL.Cells[(int)iRow - 1, colKyKK - 1].Text = "";
                    string maKieuKy = sViewPL.Cells[(int)iRow - 1, colMaKieuKy - 1].Text;
                    GeneralFunctions.SetCellTypeTheoKieuKy(sViewPL, maKieuKy, (int)iRow, colKyKK);
                }

                //Cập nhật ngày tháng năm Từ-Đến khi thay đổi Kì tính thuế
                if (iCol == colKieuKy || iCol == colKyKK)
                {
                    TaoKyThueNgayThang(sViewPL, (int)iRow);
                }
                #endregion
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Fills comboQuy with Q1 to Q4, the prefix form that TaoKyThueNgayThang strips before
        /// parsing a quarter. Display items and item data are the same array.
        /// </summary>
        private void initComboboxQuy()
        {
            comboQuy = new ComboBoxCellType();
            string[] listString = new string[4];
            for (int i = 1; i <= 4; i++)
            {
                listString[i - 1] = ("Q" + i);
            }

            comboQuy.ItemData = listString;
            comboQuy.Items = listString;
        }
        /// <summary>
        /// Fills comboThang with 1 to 12 as both display items and item data, with no leading zero.
        /// </summary>
        private void initComboboxThang()
        {
            comboThang = new ComboBoxCellType();
            string[] listString = new string[12];
            for (int i = 1; i <= 12; i++)
            {
                listString[i - 1] = (i.ToString());
            }

            comboThang.ItemData = listString;
            comboThang.Items = listString;
        }
        #endregion
        #region /* ---------- HTKK EXPORT XML ---------- */

        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region /* ---------- FINISH IMPORT XML ---------- */

        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
        }
        #endregion

        public void TaoKyThueNgayThang(SheetView sViewPL, int iRow)
        {
            string maKyThue = sViewPL.Cells[iRow - 1, colMaKieuKy - 1].Text.Trim();
            string kyThue = sViewPL.Cells[iRow - 1, colKyKK - 1].Text.Trim();

            if (string.IsNullOrEmpty(kyThue)) return;

            switch (maKyThue)
            {
                // Month period in MM/yyyy. Example 02/2024: P is 01/02/2024; that date plus one
                // month minus one day gives Q as 29/02/2024; R and S are both 02/2024.
                case "M":
                    DateTime dateBind = ConvertHelpers.ConvertToDateTime("01/" + kyThue, "dd/MM/yyyy");
                    if (dateBind == DateTime.MinValue)
                    {
                        return;
                    }

                    sViewPL.Cells[iRow - 1, "P".ColumnLettersToIndex() - 1].Text = dateBind.ToString("dd/MM/yyyy");
                    DateTime d_temp = DateTime.ParseExact("01/" + kyThue, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None);
                    d_temp = d_temp.AddMonths(1);
                    d_temp = d_temp.AddDays(-1);
                    sViewPL.Cells[iRow - 1, "Q".ColumnLettersToIndex() - 1].Text = d_temp.ToString("dd/MM/yyyy");
                    sViewPL.Cells[iRow - 1, "R".ColumnLettersToIndex() - 1].Text = kyThue;
                    sViewPL.Cells[iRow - 1, "S".ColumnLettersToIndex() - 1].Text = kyThue;
                    break;
                // Single-day period in dd/MM/yyyy. Example 15/03/2024: P and Q are that same date,
                // and R and S are 03/2024.
                case "D":
                    dateBind = ConvertHelpers.ConvertToDateTime(kyThue, "dd/MM/yyyy");
                    if (dateBind == DateTime.MinValue)
                    {
                        return;
                    }

                    sViewPL.Cells[iRow - 1, "P".ColumnLettersToIndex() - 1].Text = kyThue;
                    sViewPL.Cells[iRow - 1, "Q".ColumnLettersToIndex() - 1].Text = kyThue;
                    sViewPL.Cells[iRow - 1, "R".ColumnLettersToIndex() - 1].Text = ConvertHelpers.ConvertToDateTime(kyThue, "dd/MM/yyyy").ToString("MM/yyyy");
                    sViewPL.Cells[iRow - 1, "S".ColumnLettersToIndex() - 1].Text = ConvertHelpers.ConvertToDateTime(kyThue, "dd/MM/yyyy").ToString("MM/yyyy");
                    break;

                // Year period in yyyy. Example 2024: P is 01/01/2024. Q starts from 01/12/2024,
                // adds a month and steps back a day to 31/12/2024. R is 01/2024 and S is 12/2024.
                case "Y":
                    dateBind = ConvertHelpers.ConvertToDateTime("01/01/" + kyThue, "dd/MM/yyyy");
                    if (dateBind == DateTime.MinValue)
                    {
                        return;
                    }

                    sViewPL.Cells[iRow - 1, "P".ColumnLettersToIndex() - 1].Text = DateTime.ParseExact("01/01/" + kyThue, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).ToString("dd/MM/yyyy");
                    d_temp = DateTime.ParseExact("01/12/" + kyThue, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None);
                    d_temp = d_temp.AddMonths(1);
                    d_temp = d_temp.AddDays(-1);
                    sViewPL.Cells[iRow - 1, "Q".ColumnLettersToIndex() - 1].Text = d_temp.ToString("dd/MM/yyyy");
                    sViewPL.Cells[iRow - 1, "R".ColumnLettersToIndex() - 1].Text = "01/" + kyThue;
                    sViewPL.Cells[iRow - 1, "S".ColumnLettersToIndex() - 1].Text = "12/" + kyThue;
                    break;
                // Quarter period in Qn/yyyy. The period must contain a slash, since the part after
                // it is read as the year. The check builds the quarter's first month as n * 3 - 2,
                // so Q3/2024 is tested as 01/07/2024.
                case "Q":
                    dateBind = ConvertHelpers.ConvertToDateTime("01/" + (ConvertHelpers.ConvertToInt(kyThue.Split('/')[0].Replace("Q", ""), 0) * 3 - 2).ToString().PadLeft(2, '0') + "/" +
                        kyThue.Split('/')[1], "dd/MM/yyyy");
                    if (dateBind == DateTime.MinValue)
                    {
                        return;
                    }

                    // P and Q both come from GetNgayDauQuy with the same quarter and year. Q is
                    // that date plus three months minus one day, so a start of 01/07/2024 yields
                    // 30/09/2024. R and S keep the raw period text.
                    sViewPL.Cells[iRow - 1, "P".ColumnLettersToIndex() - 1].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(kyThue.Split('/')[0].Replace("Q", "")), int.Parse(kyThue.Split('/')[1]), 1, 1).ToString("dd/MM/yyyy");
                    DateTime temp = GeneralFunctions.GetNgayDauQuy(int.Parse(kyThue.Split('/')[0].Replace("Q", "")), int.Parse(kyThue.Split('/')[1]), 1, 1);
                    temp = temp.AddMonths(3);
                    temp = temp.AddDays(-1);
                    sViewPL.Cells[iRow - 1, "Q".ColumnLettersToIndex() - 1].Text = temp.ToString("dd/MM/yyyy");
                    sViewPL.Cells[iRow - 1, "R".ColumnLettersToIndex() - 1].Text = kyThue;
                    sViewPL.Cells[iRow - 1, "S".ColumnLettersToIndex() - 1].Text = kyThue;
                    break;
            }
        }
        #region /* ---------- VALIDATE ---------- */
        /// <summary>
        /// Returns true without reading any of its arguments.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo,
            Dictionary<int, int> levelWarning
            )
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                return false;
            }

        }
        /// <summary>
        /// Validates sheet 0 and colours its tab. The starting level comes from levelWarning[0],
        /// and each failed check raises it to 2. Every checked cell is cleared of its previous mark
        /// before being tested, so a corrected value loses its pink on the next run.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            Int32 levelCurrentTable = 0;
            try
            {
                SheetView sViewTrangBia = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfoTrangBia = ToKhaiInfo.SheetInfos[0];
                // Error texts are read from column E, zero-based rows 17 to 20, of the last sheet
                // in the workbook, so that sheet must hold them there.
                string strErr = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strErr1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[18, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strErr2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[19, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strErr4 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                //--------------------------
                //Chi so  so sanh
                int indexReference = HTKKFile.ColumnLettersToIndex("AI");
                int indexIndicator = HTKKFile.ColumnLettersToIndex("AN");

                //Cot ma so thue
                int maSoThue = HTKKFile.ColumnLettersToIndex("D");
                int soThuDuocHoan = HTKKFile.ColumnLettersToIndex("AY");
                int hangHoaVatTuDen = HTKKFile.ColumnLettersToIndex("AZ");
                int hangHoaVatTuDenNgay = HTKKFile.ColumnLettersToIndex("AW");

                // TryGetValue writes 0 when key 0 is absent, so an absent entry counts as no
                // warning.
                levelWarning.TryGetValue(0, out levelCurrentTable);

                #region -------* Bang 3 Validate *------- 

                HTKKCMCTableInfo tableInfoSourceTb3 = sInfoTrangBia.Tables[0];

                // Already zero-based here, unlike the table handlers, so rows go to Cells without
                // a further - 1.
                int startRowTb3 = tableInfoSourceTb3.Location.DataLocationTemplateRowStart - 1;

                #region Muc I: Số thuế NNT đề nghị hoàn

                for (int i = 0; i < tableInfoSourceTb3.RowsValues.Count; i++)
                {
                    double totalRipples = ConvertHelpers.ConvertToDouble(sViewTrangBia.Cells[startRowTb3 + i, indexReference - 1].Value);
                    double totalRipples1 = ConvertHelpers.ConvertToDouble(sViewTrangBia.Cells[startRowTb3 + i, indexIndicator - 1].Value);

                    HTKKFile.RemoveValidate(sViewTrangBia, startRowTb3 + i, indexIndicator - 1, false);

                    // On each row of table 0, the AN amount must be at least the AI amount.
                    // Example: AI 100 with AN 80 fails and marks AN pink; AN 100 passes.
                    if (totalRipples1 < totalRipples)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTrangBia, startRowTb3 + i, indexIndicator - 1, strErr);
                        levelCurrentTable = 2;
                    }
                }
                #endregion

                #region Muc II: Chung tu khau tru


                HTKKCMCTableInfo tableInfoSourceTb31 = sInfoTrangBia.Tables[2];

                // Checks table index 2. A non-empty column D must pass ValidateBase.CheckMaSoThue
                // after trimming. AZ may not exceed AY. A non-empty AW must be a dd/MM/yyyy date
                // on or after 01/01/1900.
                int startRowTb31 = tableInfoSourceTb31.Location.DataLocationTemplateRowStart - 1;

                for (int i = 0; i < tableInfoSourceTb31.RowsValues.Count; i++)
                {
                    //Err 1	Giá trị này phải là mã số thuế
                    string maSoThueValue = sViewTrangBia.Cells[startRowTb31 + i, maSoThue - 1].Text;
                    double soThuDoc = ConvertHelpers.ConvertToDouble(sViewTrangBia.Cells[startRowTb31 + i, soThuDuocHoan - 1].Value);
                    double hangHoa = ConvertHelpers.ConvertToDouble(sViewTrangBia.Cells[startRowTb31 + i, hangHoaVatTuDen - 1].Value);
                    string hangHoaDen = sViewTrangBia.Cells[startRowTb31 + i, hangHoaVatTuDenNgay - 1].Text;

                    HTKKFile.RemoveValidate(sViewTrangBia, startRowTb31 + i, maSoThue - 1, false);
                    HTKKFile.RemoveValidate(sViewTrangBia, startRowTb31 + i, hangHoaVatTuDen - 1, false);
                    HTKKFile.RemoveValidate(sViewTrangBia, startRowTb31 + i, hangHoaVatTuDenNgay - 1, false);

                    if (!string.IsNullOrEmpty(maSoThueValue))
                    {
                        if (!ValidateBase.CheckMaSoThue(maSoThueValue.Trim()))
                        {
                            HTKKFile.SetNodeBackGroundPink(sViewTrangBia, startRowTb31 + i, maSoThue - 1, strErr1);
                            levelCurrentTable = 2;
                        }
                    }

                    if (hangHoa > soThuDoc)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTrangBia, startRowTb31 + i, maSoThue - 1, strErr2);
                        levelCurrentTable = 2;
                    }

                    if (!string.IsNullOrEmpty(hangHoaDen))
                    {
                        //Err 3	Giá trị không đúng định dạng kiểu dữ liệu
                        DateTime date;
                        // When IsDateTime fails, || short-circuits, so date is compared only after
                        // a successful parse.
                        if (!HTKKFormater.IsDateTime(hangHoaDen, "dd/MM/yyyy", out date) || date < DateTime.ParseExact("01/01/1900", "dd/MM/yyyy", CultureInfo.InvariantCulture))
                        {
                            HTKKFile.SetNodeBackGroundPink(sViewTrangBia, startRowTb31 + i, hangHoaVatTuDenNgay - 1, strErr4);
                            levelCurrentTable = 2;
                        }
                    }
                }

                #endregion

                #region set Tab color B3

                // Level 2 colours the tab pink, 1 yellow and anything else white. Level 1 can only
                // come from the incoming levelWarning value, since this method sets only 2.
                if (levelCurrentTable == 2)
                {
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                }
                else if (levelCurrentTable == 1)
                {
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                }
                else
                {
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
                }

                #endregion

                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Validates appendix sheet 1. On each row of its first table, a non-empty column D must be
        /// a dd/MM/yyyy date; otherwise it is marked with message 0071. With no appendix
        /// (SheetInfos[1] null), no cell is checked, but tab 1 is still coloured from
        /// levelWarning[1].
        /// </summary>
        public void Validate_1(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            Int32 levelCurrentTable = 0;
            try
            {
                SheetView sViewPL = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfoPL = ToKhaiInfo.SheetInfos[1];
                levelWarning.TryGetValue(1, out levelCurrentTable);

                int dataColPL = HTKKFile.ColumnLettersToIndex("D") - 1;
                string strErr = HTKKFile.GetMessage("0071");

                if (sInfoPL != null)
                {
                    #region bang 1

                    HTKKCMCTableInfo tableInfo = sInfoPL.Tables[0];
                    if (tableInfo != null)
                    {
                        int dataRowPL = tableInfo.Location.DataLocationTemplateRowStart - 1;
                        for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                        {
                            string hd6 = sViewPL.Cells[dataRowPL + i, dataColPL].Text;

                            HTKKFile.RemoveValidate(sViewPL, dataRowPL + i, dataColPL, false);

                            if (!string.IsNullOrEmpty(hd6))
                            {
                                DateTime ngay;
                                if (!HTKKFormater.IsDateTime(hd6, "dd/MM/yyyy", out ngay))
                                {
                                    //Err 3	Giá trị không đúng định dạng kiểu dữ liệu
                                    HTKKFile.SetNodeBackGroundPink(sViewPL, dataRowPL + i, dataColPL, strErr);
                                    levelCurrentTable = 2;
                                }
                            }
                        }
                    }
                    //--------------------------
                    #endregion
                }

                if (levelCurrentTable == 2)
                {
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                }
                else if (levelCurrentTable == 1)
                {
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                }
                else
                {
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region /* ---------- CLEAR DATA ---------- */
        /// <summary>
        /// Rewrites the appendix flag from the ToKhaiInfo passed in, not from the one
        /// AutoBindData_0 saved.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                #region Sheet Trang bia
                #region Sheet phu luc 01
                winFpSpread.Sheets[0].Cells[cellPhuLuc[1], cellPhuLuc[0]].Value = ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
                #endregion
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region /* ---------- REFRESH ---------- */
        /// <summary>
        /// Same as ClearData_1, but uses the info saved at bind time. actionType is not read.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, Int32 actionType)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellPhuLuc[1], cellPhuLuc[0]].Value = _ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region /* ---------- FUNCTION ---------- */
        /// <summary>
        /// Puts column N of table 0 into refund or non-refund form, following the refund checkbox.
        /// Checked: each row gets a combobox with the DicCellTypeChuong items, column S gets the
        /// default name, BJ gets code 1001, and LockUnLockCol receives true for S. Unchecked: N
        /// becomes a text cell, emptied when deleteText is true, and LockUnLockCol receives false
        /// for S.
        /// </summary>
        public void ThayDoiTheoBuTruHoan_BangII_TK(SheetView sView, bool deleteText)
        {
            TextCellType textType = new TextCellType();

            int[] maxKyDynamicIndex = GeneralFunctions.ArrayCellId("D_19");
            int colDelBang2 = HTKKFile.ColumnLettersToIndex("N");
            // Convert.ToBoolean reads an unset (null) cell as false, so a fresh form takes the
            // non-refund branch.
            bool hoanThue = Convert.ToBoolean(sView.Cells[maxKyDynamicIndex[1], maxKyDynamicIndex[0]].Value);

            HTKKCMCTableInfo tableInfo = _ToKhaiInfo.SheetInfos[0].Tables[0];
            int index = tableInfo.Location.DataLocationTemplateRowStart;

            if (hoanThue) //Hoan
            {
                #region DicCellType
                Dictionary<string, string> DicCellType = DicCellTypeChuong();
                string tempDefault = "1001";
                // The default name is looked up by code 1001 in the combobox of column S at the
                // first data row. If 1001 is not among its items, every row gets an empty name
                // next to the code.
                Dictionary<string, string> dic = GeneralFunctions.GetDMFromCombobox(sView, index, colCt05_Tb1_TK);
                string valueDefault = dic.ContainsKey(tempDefault) ? dic[tempDefault] : "";
                #endregion
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    // deleteText is passed through unchanged: AutoBindData_0 sends false and
                    // CellChange_0 sends true.
                    GeneralFunctions.InsertCombobox(sView, index + i, colDelBang2, DicCellType, deleteText);
                    #region Set default code
                    sView.Cells[index + i - 1, colCt05_Tb1_TK - 1].Text = valueDefault;
                    sView.Cells[index + i - 1, colCt05Ma_Tb1_TK - 1].Text = tempDefault;
                    #endregion

                    //Khóa cột Chương
                    GeneralFunctions.LockUnLockCol(sView, index + i, colCt05_Tb1_TK, true, false);
                }

            }
            else
            {
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    sView.Cells[index + i - 1, colDelBang2 - 1].CellType = textType;
                    if (deleteText)
                        sView.Cells[index + i - 1, colDelBang2 - 1].Text = "";

                    //Khóa cột Chương
                    GeneralFunctions.LockUnLockCol(sView, index + i, colCt05_Tb1_TK, false, false);
                }
            }
        }
        /// <summary>
        /// Items for the chapter comboboxes in columns N and X, with each code mapped to itself. A
        /// new dictionary is built on every call.
        /// </summary>
        public Dictionary<string, string> DicCellTypeChuong()
        {
            return new Dictionary<string, string>
            {
                { "557", "557" },
                { "757", "757" },
            };
        }
        /// <summary>
        /// Same switch for column X of table III, located by path. Checked: each row only gets the
        /// combobox, with no default value and no lock call. Unchecked: X becomes text, emptied
        /// when deleteText is true, and LockUnLockCol gets false for column S on the table III
        /// rows.
        /// </summary>
        public void ThayDoiTheoBuTruHoan_BangIII_TK(SheetView sView, bool deleteText)
        {
            TextCellType textType = new TextCellType();

            int[] maxKyDynamicIndex = GeneralFunctions.ArrayCellId("D_19");
            int colDelBang2 = HTKKFile.ColumnLettersToIndex("X");
            bool hoanThue = Convert.ToBoolean(sView.Cells[maxKyDynamicIndex[1], maxKyDynamicIndex[0]].Value);

            // FindIndex returns -1 when no table has this path, and Tables[-1] then throws, so
            // table III must be present in sheet 0's layout.
            int dtIndex = _ToKhaiInfo.SheetInfos[0].Tables.FindIndex(x => x.TablePath == pathNopThuaBangIII);
            HTKKCMCTableInfo tableInfo = _ToKhaiInfo.SheetInfos[0].Tables[dtIndex];
            int index = tableInfo.Location.DataLocationTemplateRowStart;

            if (hoanThue) //Hoan
            {
                #region DicCellType
                Dictionary<string, string> DicCellType = DicCellTypeChuong();
                #endregion

                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    GeneralFunctions.InsertCombobox(sView, index + i, colDelBang2, DicCellType, deleteText);

                }
            }
            else //Ko hoan thue
            {
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    sView.Cells[index + i - 1, colDelBang2 - 1].CellType = textType;
                    if (deleteText)
                        sView.Cells[index + i - 1, colDelBang2 - 1].Text = "";

                    //Khóa cột Chương
                    GeneralFunctions.LockUnLockCol(sView, index + i, colCt05_Tb1_TK, false, false);
                }
            }
        }
        /// <summary>
        /// Refills the table III agency columns AF/BK and AM/BL from GetHeaderInfo for the
        /// taxpayer's tax code. A negative iRow refills every table III row; otherwise only the
        /// one-based row iRow. Either way, LockUnLockCol receives false for both name columns.
        /// </summary>
        public void ThayDoiCQTTheoTTinChung_BangIII_TK(SheetView sView, HTKKCMCTTinChungInfo TTinChung, Int32 iRow)
        {
            int dtIndex = _ToKhaiInfo.SheetInfos[0].Tables.FindIndex(x => x.TablePath == pathNopThuaBangIII);
            HTKKCMCTableInfo tableInfo = _ToKhaiInfo.SheetInfos[0].Tables[dtIndex];
            int index = tableInfo.Location.DataLocationTemplateRowStart;

            #region Search cuc thue by ma so thue 
            // Looked up again on every call, even when only one row changes.
            HTKKCMCTTinChungInfo infoTemp = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
            #endregion

            //Thay đổi lại CQT thoe MST
            if (iRow < 0)
            {
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView,
                            infoTemp.tenCQTCapCuc,
                            infoTemp.maCQTCapCuc,
                            infoTemp.tenCQTQuanLy,
                            infoTemp.maCQTQuanLy,
                            index + i,
                            colCt08_1_TbIII_TK,
                            colCt08_1_Ma_TbIII_TK,
                            colCt08_2_TbIII_TK,
                            colCt08_2_Ma_TbIII_TK
                         );
                    //Khóa cột CQT
                    GeneralFunctions.LockUnLockCol(sView, index + i, colCt08_1_TbIII_TK, false, false);
                    //Khóa cột Cục thuế
                    GeneralFunctions.LockUnLockCol(sView, index + i, colCt08_2_TbIII_TK, false, false);
                }
            }
            else
            {
                GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView,
                            infoTemp.tenCQTCapCuc,
                            infoTemp.maCQTCapCuc,
                            infoTemp.tenCQTQuanLy,
                            infoTemp.maCQTQuanLy,
                            iRow,
                            colCt08_1_TbIII_TK,
                            colCt08_1_Ma_TbIII_TK,
                            colCt08_2_TbIII_TK,
                            colCt08_2_Ma_TbIII_TK
                         );
                //Khóa cột CQT
                GeneralFunctions.LockUnLockCol(sView, iRow, colCt08_1_TbIII_TK, false, false);
                //Khóa cột Cục thuế
                GeneralFunctions.LockUnLockCol(sView, iRow, colCt08_2_TbIII_TK, false, false);
            }
        }
        /// <summary>
        /// Refills the deductible-amount pairs AQ/BM and AV/BN of table III from the agency codes
        /// in BK and BL, through ThayDoiTinhTheoCQTDangBang2, with awaySet passed through. A
        /// negative iRow covers all rows; otherwise only the single one-based row.
        /// </summary>
        public void ThayDoiTinhTheoCQT_BangIII_TK(SheetView sView, bool awaySet, Int32 iRow)
        {
            HTKKCMCSheetInfo sInfoPL = _ToKhaiInfo.SheetInfos[0];
            int dtIndex = sInfoPL.Tables.FindIndex(x => x.TablePath == pathNopThuaBangIII);

            HTKKCMCTableInfo tableInfo = _ToKhaiInfo.SheetInfos[0].Tables[dtIndex];
            int startRow = tableInfo.Location.DataLocationTemplateRowStart;

            if (iRow < 0)
            {
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    // The codes are read from Cells with the - 1 offsets, while the helper gets
                    // the one-based row.
                    string maTinh1 = sView.Cells[startRow + i - 1, colCt08_1_Ma_TbIII_TK - 1].Text.Trim();
                    string maTinh2 = sView.Cells[startRow + i - 1, colCt08_2_Ma_TbIII_TK - 1].Text.Trim();

                    GeneralFunctions.ThayDoiTinhTheoCQTDangBang2(maTinh1,
                        maTinh2,
                        sView,
                        colCt09_1_TbIII_TK,
                        colCt09_1_Ma_TbIII_TK,
                        colCt09_2_TbIII_TK,
                        colCt09_2_Ma_TbIII_TK,
                        startRow + i,
                        awaySet
                        );

                    //Khóa cột CQT
                    GeneralFunctions.LockUnLockCol(sView, startRow + i, colCt09_1_TbIII_TK, false, false);
                    //Khóa cột Cục thuế
                    GeneralFunctions.LockUnLockCol(sView, startRow + i, colCt09_2_TbIII_TK, false, false);
                }
            }
            else
            {
                string maTinh1 = sView.Cells[iRow - 1, colCt08_1_Ma_TbIII_TK - 1].Text.Trim();
                string maTinh2 = sView.Cells[iRow - 1, colCt08_2_Ma_TbIII_TK - 1].Text.Trim();

                GeneralFunctions.ThayDoiTinhTheoCQTDangBang2(maTinh1,
                    maTinh2,
                    sView,
                    colCt09_1_TbIII_TK,
                    colCt09_1_Ma_TbIII_TK,
                    colCt09_2_TbIII_TK,
                    colCt09_2_Ma_TbIII_TK,
                    iRow,
                    awaySet
                    );

                //Khóa cột CQT
                GeneralFunctions.LockUnLockCol(sView, iRow, colCt09_1_TbIII_TK, false, false);
                //Khóa cột Cục thuế
                GeneralFunctions.LockUnLockCol(sView, iRow, colCt09_2_TbIII_TK, false, false);
            }
        }
        #endregion

        #region /* ---------- Button Click ---------- */
        /// <summary>
        /// Opens Bang_Ke_01_1_DNXLNT_TT80.xls through ShowBangKe when the active cell is on
        /// zero-based row 4, the fifth row of the active sheet. The decision uses the active cell,
        /// not idxRow or idxCol.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                int Col = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int Row = winFpSpread.ActiveSheet.ActiveRowIndex;
                int Sheet = winFpSpread.ActiveSheetIndex;
                if (Row == 4)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_01_1_DNXLNT_TT80.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region /* ---------- FINISH KHI IMPORT EXCEL ---------- */
        public void FinishImportExcel(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                #region Xử lý bảng 01
                Int32 sheetIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sInfopl01 = ToKhaiInfo.SheetInfos[sheetIndex];
                HTKKCMCTableInfo tableInfo = sInfopl01.Tables[0];
                int startRow = tableInfo.Location.DataLocationTemplateRowStart;
                SheetView sViewPL = winFpSpread.ActiveSheet;

                for (int i = 0; i < sInfopl01.Tables[0].RowsValues.Count; i++)
                {
                    string kyHd2 = sViewPL.Cells[startRow + i - 1, colKyKKTemp - 1].Text.Trim();
                    string maKieuKyHd3 = sViewPL.Cells[startRow + i - 1, colMaKieuKy - 1].Text.Trim();
                    GeneralFunctions.SetCellTypeTheoKieuKy(sViewPL, maKieuKyHd3, startRow + i, colKyKK);

                    //Bind value
                    sViewPL.Cells[startRow + i - 1, colKyKK - 1].Text = kyHd2;
                }
                #endregion

                #region Bind ngay thang nam
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    TaoKyThueNgayThang(sViewPL, startRow + i);
                }

                #endregion

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region /* ---------- Cập nhật công thức mới từ lần Update thứ 23 ---------- */
        /// <summary>
        /// On table 0 of sheet 0, hands the chapter columns S/BJ and the agency columns Y/BK/AB/BM
        /// to SetAllValueInRowSame_Table. Each group goes only when its cell on the first data row
        /// is Locked. In this class, LockUnLockCol gets true for S in refund mode and for Y and AB
        /// when the period's agency overrides the lookup.
        /// </summary>
        public bool UpdateFormula_0(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sViewTrangBia = winFpSpread.Sheets[0];
                #region Bằng II: Đổ giá trị xuông Phần IV: Đề nghị hoàn  
                #region Cột: 5-6 Đổ toàn bộ đồng 4 <=> toàn bộ row

                List<int> listMaCell = new List<int>();
                listMaCell.Add(colCt05_Tb1_TK); //Chuong
                listMaCell.Add(colCt05Ma_Tb1_TK);

                HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[0].Tables[0];
                int startRow_Tb1 = tableInfo.Location.DataLocationTemplateRowStart;
                bool isLockedA = sViewTrangBia.Cells[startRow_Tb1 - 1, colCt05_Tb1_TK - 1].Locked;
                if (isLockedA)
                    GeneralFunctions.SetAllValueInRowSame_Table(sViewTrangBia,
                        tableInfo,
                        listMaCell,
                        isLockedA);

                #endregion
                #region Cột 7-10 Đổ toàn bộ đồng 4 <=> toàn bộ row

                listMaCell = new List<int>();
                listMaCell.Add(colCt06_1_Tb1_TK); //Cot 6.1 Tb1
                listMaCell.Add(colCt06_1_Ma_Tb1_TK);
                listMaCell.Add(colCt06_2_Tb1_TK); //Cot 6.2 Tb2
                listMaCell.Add(colCt06_2_Ma_Tb1_TK);

                bool isLocked = sViewTrangBia.Cells[startRow_Tb1 - 1, colCt06_1_Tb1_TK - 1].Locked;
                if (isLocked)
                    GeneralFunctions.SetAllValueInRowSame_Table(sViewTrangBia,
                        tableInfo,
                        listMaCell,
                        isLocked);

                #endregion

                #endregion

                // True on success; false only when an exception was logged.
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        #endregion
    }
}
