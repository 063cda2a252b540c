/*
 * Drives a two-sheet FarPoint Spread form. Binding fills sheet 0 from the period and header data
 * and restores dependent cell types on sheet 1. The CellChange and ButtonClick handlers keep
 * groups of boolean option cells mutually exclusive and re-lock or re-fill the columns that depend
 * on them. The Validate methods highlight bad cells in pink and color the matching sheet tab, and
 * ExportXML_0 copies two period fields into the XML. Cell ids from GeneralFunctions.ArrayCellId
 * are zero-based [column, row] pairs, while ColumnLettersToIndex results, template row starts and
 * the handlers' iRow/iCol are 1-based, so direct Cells access subtracts 1 and comparisons with
 * event coordinates add 1. Most methods catch and log every exception, so a failure skips the
 * remaining steps without reaching the caller; TaoKyThueNgayThang and the ThayDoi helpers have no
 * catch of their own.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Xml;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;
using System.Globalization;
using System.Drawing;

namespace TAX.HTKK.Business
{
    public class RefundRequestForm
    {
        /// <summary>
        /// 1-based number of column D. CellChange_0 uses it as the copy target for columns S and
        /// AB, and Validate_0 reads the mst values from it.
        /// </summary>
        private int colD = HTKKFile.ColumnLettersToIndex("D");
        /// <summary>
        /// Annex flag cell: it holds 1 when the second sheet info exists and 0 otherwise, and is
        /// rewritten by ClearData_1 and Refresh_1.
        /// </summary>
        private int[] cellPhuLuc = GeneralFunctions.ArrayCellId("BJ_15");
        /// <summary>
        /// The three top-level options in D_19, D_21 and D_30 are kept mutually exclusive by
        /// ButtonClick_0.
        /// </summary>
        private int[] cellHoanThue = GeneralFunctions.ArrayCellId("D_19");
        private int[] cellNopThua = GeneralFunctions.ArrayCellId("D_21");
        private int[] cellTraTienNopThua = GeneralFunctions.ArrayCellId("D_30");
        /// <summary>
        /// Sub-options under D_21. DefaultLockUnLockNopThua_2_1 leaves them editable only while
        /// D_21 is checked, and LockUnLockHoanNopThua clears the other two whenever one of them is
        /// checked.
        /// </summary>
        private int[] cellNopThua2_1 = GeneralFunctions.ArrayCellId("F_24");
        private int[] cellNopThua2_2 = GeneralFunctions.ArrayCellId("F_26");
        private int[] cellNopThua2_3 = GeneralFunctions.ArrayCellId("F_28");
        /// <summary>
        /// Name/code pair filled from PeriodInfo.TenXa and PeriodInfo.MaXa on every bind.
        /// </summary>
        private int[] cellKGTenXa = GeneralFunctions.ArrayCellId("M_10");
        private int[] cellKGMaXa = GeneralFunctions.ArrayCellId("BE_10");
        /// <summary>
        /// Two name/code pairs, L_8/BJ_8 and L_9/BJ_9. AutoBindData_0 writes them only when both
        /// period authority codes are present.
        /// </summary>
        private int[] cellCQTCuc = GeneralFunctions.ArrayCellId("L_8");
        private int[] cellMaCQTCuc = GeneralFunctions.ArrayCellId("BJ_8");
        private int[] cellCQTChiCuc = GeneralFunctions.ArrayCellId("L_9");
        private int[] cellCQTMaChiCuc = GeneralFunctions.ArrayCellId("BJ_9");

        //Dieu chinh
        private int colCt05_Tb1_TK = HTKKFile.ColumnLettersToIndex("S");
        private int colCt05Ma_Tb1_TK = HTKKFile.ColumnLettersToIndex("BJ");
        private int colCt06_1_Tb1_TK = HTKKFile.ColumnLettersToIndex("Y");
        private int colCt06_1_Ma_Tb1_TK = HTKKFile.ColumnLettersToIndex("BK");
        private int colCt06_2_Tb1_TK = HTKKFile.ColumnLettersToIndex("AB");
        private int colCt06_2_Ma_Tb1_TK = HTKKFile.ColumnLettersToIndex("BM");
        private int colCt08_Tb1_TK = HTKKFile.ColumnLettersToIndex("AI");
        private int colCt09_Tb1_TK = HTKKFile.ColumnLettersToIndex("AN");
        private int colCt10_Tb1_TK = HTKKFile.ColumnLettersToIndex("AS");

        /// <summary>
        /// Columns of table 2 on sheet 0. AB and BJ match numbers used for table 0, but they point
        /// at different rows because each table has its own template row start.
        /// </summary>
        private int colCt07_Tb2_TK = HTKKFile.ColumnLettersToIndex("AB");
        private int colCt07Ma_Tb2_TK = HTKKFile.ColumnLettersToIndex("BJ");
        private int colCt12_Tb2_TK = HTKKFile.ColumnLettersToIndex("AY");
        private int colCt13_Tb2_TK = HTKKFile.ColumnLettersToIndex("AZ");
        private int colCt14_Tb2_TK = HTKKFile.ColumnLettersToIndex("BA");

        //Ban
        string pathNopThuaBangIII = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TTDeNghiXuLyHoan/TTinNNT/CTietTTinNNT";
        //Bảng III Hoàn thuế
        private int colCt07_TbIII_TK = HTKKFile.ColumnLettersToIndex("AB");
        /// <summary>
        /// Columns of the table found by pathNopThuaBangIII. AF/BK and AM/BL receive the header
        /// authority, and AQ/BM and AV/BN are filled from those codes.
        /// </summary>
        private int colCt08_1_TbIII_TK = HTKKFile.ColumnLettersToIndex("AF");
        private int colCt08_1_Ma_TbIII_TK = HTKKFile.ColumnLettersToIndex("BK");
        private int colCt08_2_TbIII_TK = HTKKFile.ColumnLettersToIndex("AM");
        private int colCt08_2_Ma_TbIII_TK = HTKKFile.ColumnLettersToIndex("BL");
        private int colCt09_1_TbIII_TK = HTKKFile.ColumnLettersToIndex("AQ");
        private int colCt09_1_Ma_TbIII_TK = HTKKFile.ColumnLettersToIndex("BM");
        private int colCt09_2_TbIII_TK = HTKKFile.ColumnLettersToIndex("AV");
        private int colCt09_2_Ma_TbIII_TK = HTKKFile.ColumnLettersToIndex("BN");

        //BANG 3
        private int[] cellTuKy = GeneralFunctions.ArrayCellId("G_4");
        /// <summary>
        /// The N_4 and O_4 cells hold 1 when the trimmed text of G_4 or I_4 is numeric and 0
        /// otherwise. AutoBindData_1 and CellChange_1 recompute them.
        /// </summary>
        private int[] cellTuKyIsNumber = GeneralFunctions.ArrayCellId("N_4");
        private int[] cellDenKy = GeneralFunctions.ArrayCellId("I_4");
        private int[] cellDenKyIsNumber = GeneralFunctions.ArrayCellId("O_4");
        /// <summary>
        /// Sheet 1 table 0 columns. Editing H resets the period cell I. O holds the kind code read
        /// by SetCellTypeTheoKieuKy and TaoKyThueNgayThang. T holds the period text that
        /// FinishImportExcel copies back into I.
        /// </summary>
        private int colKieuKy = HTKKFile.ColumnLettersToIndex("H");
        private int colKyKK = HTKKFile.ColumnLettersToIndex("I");
        private int colKyKKTemp = HTKKFile.ColumnLettersToIndex("T");
        private int colMaKieuKy = HTKKFile.ColumnLettersToIndex("O");

        FarPoint.Win.Spread.CellType.ComboBoxCellType comboQuy = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
        FarPoint.Win.Spread.CellType.ComboBoxCellType comboThang = new FarPoint.Win.Spread.CellType.ComboBoxCellType();

        /// <summary>
        /// Captured in AutoBindData_0. Refresh_1 and the table helpers below read it, so
        /// AutoBindData_0 must run before them.
        /// </summary>
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        #region Binding Data
        /// <summary>
        /// Runs on load for sheet 0. It sets the annex flag, locks the D_21 sub-options, fills the
        /// authority and name/code cells from PeriodInfo, and restores the column N combos. It then
        /// flags BL_9 by comparing authority codes and fills or locks the authority columns of
        /// table 0. Finally it restores the combos of the pathNopThuaBangIII table.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // Must be stored before ThayDoiTheoBuTruHoan_BangII_TK and _BangIII_TK run below,
                // because both read _ToKhaiInfo instead of a parameter.
                _ToKhaiInfo = ToKhaiInfo;
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                sView.Cells[cellPhuLuc[1], cellPhuLuc[0]].Value = ToKhaiInfo.SheetInfos[1] != null ? 1 : 0;
                // Applies the lock state of F_24, F_26 and F_28 from the D_21 value already in the
                // sheet.
                DefaultLockUnLockNopThua_2_1(sView);
                // The header's maCQTQuanLy is compared with PeriodInfo's below to decide
                // isVangLai.
                HTKKCMCTTinChungInfo headerInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // If either code is null or empty, all four authority cells keep their previous
                // contents.
                if (!(string.IsNullOrEmpty(PeriodInfo.maCQTQuanLy) || string.IsNullOrEmpty(PeriodInfo.maCQTCapCuc)))
                {
                    sView.Cells[cellCQTCuc[1], cellCQTCuc[0]].Value = PeriodInfo.tenCQTCapCuc;
                    sView.Cells[cellMaCQTCuc[1], cellMaCQTCuc[0]].Value = PeriodInfo.maCQTCapCuc;
                    sView.Cells[cellCQTChiCuc[1], cellCQTChiCuc[0]].Value = PeriodInfo.tenCQTQuanLy;
                    sView.Cells[cellCQTMaChiCuc[1], cellCQTMaChiCuc[0]].Value = PeriodInfo.maCQTQuanLy;
                }

                // A null or empty name or code is written as "", so these cells never receive
                // null.
                sView.Cells[cellKGTenXa[1], cellKGTenXa[0]].Value = !string.IsNullOrEmpty(PeriodInfo.TenXa) ? PeriodInfo.TenXa : "";
                sView.Cells[cellKGMaXa[1], cellKGMaXa[0]].Value = !string.IsNullOrEmpty(PeriodInfo.MaXa) ? PeriodInfo.MaXa : "";

                // deleteText is false on bind, so existing column N text survives when its
                // combobox is restored.
                ThayDoiTheoBuTruHoan_BangII_TK(sView, false);

                //Kiem tra TK có vãng lai không
                bool isVangLai = PeriodInfo.maCQTQuanLy != headerInfo.maCQTQuanLy;

                //Set check vang lai bang ii
                int[] cBL_9 = GeneralFunctions.ArrayCellId("BL_9");
                // Stores isVangLai in BL_9 as 1 or 0 so the sheet itself can refer to it.
                sView.Cells[cBL_9[1], cBL_9[0]].Value = isVangLai ? 1 : 0;

                //Lock unlock bang II
                LockUnLockCQT_II_TK(sView, sInfo, PeriodInfo, isVangLai, TTinChung.mst, false);

                //Lock unlock bangIII
                ThayDoiTheoBuTruHoan_BangIII_TK(sView, false);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                //Bang 3
                string tuKy = sView.Cells[cellTuKy[1], cellTuKy[0]].Text.Trim();
                sView.Cells[cellTuKyIsNumber[1], cellTuKyIsNumber[0]].Value = (GeneralFunctions.IsNumeric(tuKy) ? 1 : 0);
                string denKy = sView.Cells[cellDenKy[1], cellDenKy[0]].Text.Trim();
                sView.Cells[cellDenKyIsNumber[1], cellDenKyIsNumber[0]].Value = (GeneralFunctions.IsNumeric(denKy) ? 1 : 0);

                //Reset lai bang 3 ky ke khai
                int startRow = sInfo.Tables[0].Location.DataLocationTemplateRowStart;
                for (int i = 0; i < sInfo.Tables[0].RowsValues.Count; i++)
                {
                    // The period text is read before SetCellTypeTheoKieuKy and written back after
                    // it, so the value stays in the cell once its cell type is replaced.
                    string kyKKTXT = sView.Cells[startRow + i - 1, colKyKK - 1].Text.Trim();
                    string maKieuKyTXT = sView.Cells[startRow + i - 1, colMaKieuKy - 1].Text.Trim();
                    GeneralFunctions.SetCellTypeTheoKieuKy(sView, maKieuKyTXT, startRow + i, colKyKK);
                    sView.Cells[startRow + i - 1, colKyKK - 1].Text = kyKKTXT;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region CellChange
        /// <summary>
        /// Handles an edit on sheet 0, with iRow and iCol 1-based. DetectIndexOfTable maps the row
        /// to a table index, which picks the copy rules. The method then keeps the two
        /// XML-path-located static cells mutually exclusive and re-evaluates locks when either
        /// changes.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                int sIndex = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);

                // Edits to S, AI or AN in table 0 copy that table into the next one. Keys of
                // dicCopyPTValue are source columns and values are target columns: S lands in D,
                // while BJ, AI, AN and AS keep their column. BJ and AS are carried along but
                // editing them does not start a copy.
                if (sIndex == 0 && (iCol == colCt05_Tb1_TK || iCol == colCt08_Tb1_TK || iCol == colCt09_Tb1_TK))
                {
                    Dictionary<int, int> dicCopyPTValue = new Dictionary<int, int>();
                    dicCopyPTValue.Add(colCt05_Tb1_TK, colD);
                    dicCopyPTValue.Add(colCt05Ma_Tb1_TK, colCt05Ma_Tb1_TK);
                    dicCopyPTValue.Add(colCt08_Tb1_TK, colCt08_Tb1_TK);
                    dicCopyPTValue.Add(colCt09_Tb1_TK, colCt09_Tb1_TK);
                    dicCopyPTValue.Add(colCt10_Tb1_TK, colCt10_Tb1_TK);

                    Dictionary<string, int> dicAddNewRow = new Dictionary<string, int>();
                    GeneralFunctions.CopyTableToTable2(sView, sInfo, sInfo.Tables[0], 1, dicCopyPTValue, true, ref dicAddNewRow, true);
                }

                // The same scheme for table 2 into table 3: edits to AB, AY or AZ copy AB into D
                // and keep BJ, AY, AZ and BA in place.
                if (sIndex == 2 && (iCol == colCt07_Tb2_TK || iCol == colCt12_Tb2_TK || iCol == colCt13_Tb2_TK))
                {
                    Dictionary<int, int> dicCopyPTValue = new Dictionary<int, int>();
                    dicCopyPTValue.Add(colCt07_Tb2_TK, colD);
                    dicCopyPTValue.Add(colCt07Ma_Tb2_TK, colCt07Ma_Tb2_TK);
                    dicCopyPTValue.Add(colCt12_Tb2_TK, colCt12_Tb2_TK);
                    dicCopyPTValue.Add(colCt13_Tb2_TK, colCt13_Tb2_TK);
                    dicCopyPTValue.Add(colCt14_Tb2_TK, colCt14_Tb2_TK);

                    Dictionary<string, int> dicAddNewRow = new Dictionary<string, int>();
                    GeneralFunctions.CopyTableToTable2(sView, sInfo, sInfo.Tables[2], 3, dicCopyPTValue, true, ref dicAddNewRow, true);
                }

                //Xử lý bảng tờ khai
                HTKKCMCCellInfo ct23tiengTK = sInfo.StaticCells.FirstOrDefault(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TTDeNghiXuLyHoan/TTinDeNghi/HinhThucHoanTra/chuyenKhoan");
                HTKKCMCCellInfo ct25tienMat = sInfo.StaticCells.FirstOrDefault(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TTDeNghiXuLyHoan/TTinDeNghi/HinhThucHoanTra/tienMat");

                // Read after the edit has been applied. Convert.ToBoolean turns a null cell value
                // into false.
                bool check23 = Convert.ToBoolean(sView.Cells[ct23tiengTK.CellTemplate.RowIndex - 1, ct23tiengTK.CellTemplate.ColIndex - 1].Value);
                bool check24 = Convert.ToBoolean(sView.Cells[ct25tienMat.CellTemplate.RowIndex - 1, ct25tienMat.CellTemplate.ColIndex - 1].Value);

                // Checking one of the pair clears the other. Unchecking leaves both unchecked,
                // because the branches require the edited cell to be true.
                if (iRow == ct23tiengTK.CellTemplate.RowIndex && iCol == ct23tiengTK.CellTemplate.ColIndex && check23)
                {
                    sView.Cells[ct25tienMat.CellTemplate.RowIndex - 1, ct25tienMat.CellTemplate.ColIndex - 1].Value = false;
                }

                if (iRow == ct25tienMat.CellTemplate.RowIndex && iCol == ct25tienMat.CellTemplate.ColIndex && check24)
                {
                    sView.Cells[ct23tiengTK.CellTemplate.RowIndex - 1, ct23tiengTK.CellTemplate.ColIndex - 1].Value = false;
                }

                //check fixed cot 25 <- 23
                if (iRow == ct23tiengTK.CellTemplate.RowIndex && iCol == ct23tiengTK.CellTemplate.ColIndex ||
                    iRow == ct25tienMat.CellTemplate.RowIndex && iCol == ct25tienMat.CellTemplate.ColIndex)
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles an edit on sheet 1. It refreshes the G_4 and I_4 numeric flags, and when a table
        /// row's kind or period changes it rebuilds the period cell and the derived columns P to S.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];

                // cellTuKy holds zero-based indexes, so +1 is needed to match the 1-based event
                // coordinates.
                if (iCol == cellTuKy[0] + 1 && iRow == cellTuKy[1] + 1)
                {
                    string tuKy = sView.Cells[cellTuKy[1], cellTuKy[0]].Text.Trim();
                    sView.Cells[cellTuKyIsNumber[1], cellTuKyIsNumber[0]].Value = (GeneralFunctions.IsNumeric(tuKy) ? 1 : 0);
                }
                if (iCol == cellDenKy[0] + 1 && iRow == cellDenKy[1] + 1)
                {
                    string denKy = sView.Cells[cellDenKy[1], cellDenKy[0]].Text.Trim();
                    sView.Cells[cellDenKyIsNumber[1], cellDenKyIsNumber[0]].Value = (GeneralFunctions.IsNumeric(denKy) ? 1 : 0);
                }

                if (iCol == colKieuKy)
                {
                    sView.Cells[(int)iRow - 1, colKyKK - 1].Text = "";
                    string maKieuKyTXT = sView.Cells[(int)iRow - 1, colMaKieuKy - 1].Text;
                    GeneralFunctions.SetCellTypeTheoKieuKy(sView, maKieuKyTXT, (int)iRow, colKyKK);
                }

                // Also runs after the clear above. TaoKyThueNgayThang then returns at once on the
                // blank period, so P to S keep their old values until a new period is entered.
                if (iCol == colKieuKy || iCol == colKyKK)
                {
                    TaoKyThueNgayThang(sView, (int)iRow);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void initComboboxQuy()
        {
            comboQuy = new ComboBoxCellType();
            string[] strarr = new string[4];
            for (int i = 1; i <= 4; i++)
            {
                strarr[i - 1] = "Q" + i.ToString();
            }
            comboQuy.ItemData = strarr;
            comboQuy.Items = strarr;
        }
        private void initComboboxThang()
        {
            comboThang = new ComboBoxCellType();
            string[] strarr = new string[12];
            for (int i = 1; i <= 12; i++)
            {
                strarr[i - 1] = i.ToString();
            }
            comboThang.ItemData = strarr;
            comboThang.Items = strarr;
        }
        #endregion

        #region Export XML file
        /// <summary>
        /// Writes PeriodInfo.TenXa and PeriodInfo.MaXa into the header nodes. A node that
        /// SelectSingleNode does not find is skipped, not created.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                //------------lay gia tri Xa ---------//
                XmlNode nodeTenXa = xmlNode.SelectSingleNode("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/tenXa");
                XmlNode nodeMaXa = xmlNode.SelectSingleNode("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maXa");
                if (nodeTenXa != null) nodeTenXa.InnerText = PeriodInfo.TenXa;
                if (nodeMaXa != null) nodeMaXa.InnerText = PeriodInfo.MaXa;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Import Xml finish
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
        }
        #endregion

        #region Validate
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Checks tables 0 and 2 of sheet 0. Each checked cell first loses its old highlight, and
        /// any failure turns the cell pink and raises level to 2. The tab color then reflects the
        /// highest level.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                //Thong bao lay tu sheet cuoi
                SheetView sViewMsg = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1];
                // The four message texts are read from zero-based rows 17 to 20 of column E on the
                // last sheet, whatever that sheet holds.
                int colMsg = HTKKFile.ColumnLettersToIndex("E") - 1;
                string msgSoTien = sViewMsg.Cells[17, colMsg].Text;
                string msgMst = sViewMsg.Cells[18, colMsg].Text;
                string msgCt13 = sViewMsg.Cells[19, colMsg].Text;
                string msgNgay = sViewMsg.Cells[20, colMsg].Text;

                int colNgay = HTKKFile.ColumnLettersToIndex("AW");

                int level = 0;
                // TryGetValue leaves level at 0 when key 0 is absent, so an incoming warning level
                // is kept and can only be raised here.
                levelWarning.TryGetValue(0, out level);

                HTKKCMCTableInfo tbl = sInfo.Tables[0];
                int startRow = tbl.Location.DataLocationTemplateRowStart - 1;
                for (int i = 0; i < tbl.RowsValues.Count; i++)
                {
                    double ct08 = ConvertHelpers.ConvertToDouble(sView.Cells[startRow + i, colCt08_Tb1_TK - 1].Value);
                    double ct09 = ConvertHelpers.ConvertToDouble(sView.Cells[startRow + i, colCt09_Tb1_TK - 1].Value);
                    // The highlight is removed before the check, so a corrected cell turns clear
                    // on the next validation.
                    HTKKFile.RemoveValidate(sView, startRow + i, colCt09_Tb1_TK - 1, false);
                    // Column AN must not be below AI. For example, AI = 500 and AN = 300 marks AN
                    // pink, while equal values pass.
                    if (ct09 < ct08)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow + i, colCt09_Tb1_TK - 1, msgSoTien, 0);
                        level = 2;
                    }
                }

                tbl = sInfo.Tables[2];
                startRow = tbl.Location.DataLocationTemplateRowStart - 1;
                for (int i = 0; i < tbl.RowsValues.Count; i++)
                {
                    // Table 2 checks the mst in column D, AZ against AY, and a date in column AW.
                    string mst = sView.Cells[startRow + i, colD - 1].Text;
                    double ct12 = ConvertHelpers.ConvertToDouble(sView.Cells[startRow + i, colCt12_Tb2_TK - 1].Value);
                    double ct13 = ConvertHelpers.ConvertToDouble(sView.Cells[startRow + i, colCt13_Tb2_TK - 1].Value);
                    string ngay = sView.Cells[startRow + i, colNgay - 1].Text;
                    HTKKFile.RemoveValidate(sView, startRow + i, colD - 1, false);
                    HTKKFile.RemoveValidate(sView, startRow + i, colCt13_Tb2_TK - 1, false);
                    HTKKFile.RemoveValidate(sView, startRow + i, colNgay - 1, false);

                    if (!string.IsNullOrEmpty(mst))
                    {
                        // Blank mst values are not checked. Others are trimmed before
                        // CheckMaSoThue.
                        if (!ValidateBase.CheckMaSoThue(mst.Trim()))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRow + i, colD - 1, msgMst, 0);
                            level = 2;
                        }
                    }

                    // AZ must not exceed AY. For example, AY = 100 and AZ = 150 fails, while AZ =
                    // 100 passes.
                    if (ct13 > ct12)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow + i, colCt13_Tb2_TK - 1, msgCt13, 0);
                        level = 2;
                    }

                    if (!string.IsNullOrEmpty(ngay))
                    {
                        DateTime ngayValue;
                        // The text must match dd/MM/yyyy and must not fall before the 1900 lower
                        // bound. A well-formed date in an earlier year still fails.
                        if (!(HTKKFormater.IsDateTime(ngay, "dd/MM/yyyy", out ngayValue) && ngayValue >= DateTime.ParseExact("01/01/1900", "dd/MM/yyyy", CultureInfo.InvariantCulture)))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRow + i, colNgay - 1, msgNgay, 0);
                            level = 2;
                        }
                    }
                }

                // This method only ever sets level 2, so yellow appears only when levelWarning
                // already held 1 for sheet 0 and nothing failed here.
                if (level == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks the dates in column D of sheet 1 table 0. It accepts any value that matches
        /// dd/MM/yyyy, with no lower bound unlike Validate_0. When sInfo is null the checks are
        /// skipped but the tab is still colored.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];

                int level = 0;
                levelWarning.TryGetValue(1, out level);

                // Unlike colNgay in Validate_0, this value is already zero-based, so the cell
                // accesses below do not subtract 1.
                int colNgay = HTKKFile.ColumnLettersToIndex("D") - 1;
                string msgNgay = HTKKFile.GetMessage("0071");

                if (sInfo != null)
                {
                    HTKKCMCTableInfo tbl = sInfo.Tables[0];
                    if (tbl != null)
                    {
                        int startRow = tbl.Location.DataLocationTemplateRowStart - 1;
                        for (int i = 0; i < tbl.RowsValues.Count; i++)
                        {
                            string ngay = sView.Cells[startRow + i, colNgay].Text;
                            HTKKFile.RemoveValidate(sView, startRow + i, colNgay, false);
                            if (!string.IsNullOrEmpty(ngay))
                            {
                                DateTime ngayValue;
                                if (!HTKKFormater.IsDateTime(ngay, "dd/MM/yyyy", out ngayValue))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow + i, colNgay, msgNgay, 0);
                                    level = 2;
                                }
                            }
                        }
                    }
                }

                if (level == 2)
                    winFpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Phu luc
        /// <summary>
        /// Uses the ToKhaiInfo argument, whereas Refresh_1 uses the instance captured at bind time.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellPhuLuc[1], cellPhuLuc[0]].Value = ToKhaiInfo.SheetInfos[1] != null ? 1 : 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Reads _ToKhaiInfo, so a call before AutoBindData_0 throws on null and the exception is
        /// logged.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellPhuLuc[1], cellPhuLuc[0]].Value = _ToKhaiInfo.SheetInfos[1] != null ? 1 : 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region TaoKyThueNgayThang
        /// <summary>
        /// Fills P and Q with the period's first and last dates, and R and S with its first and
        /// last month, from the kind code in O and the period text in I. A blank period or an
        /// unrecognized code leaves P to S unchanged. This method has no try block, so exceptions
        /// reach the caller.
        /// </summary>
        public void TaoKyThueNgayThang(SheetView sViewPL, int iRow)
        {
            string maKieuKyTXT = sViewPL.Cells[iRow - 1, colMaKieuKy - 1].Text.Trim();
            string kyKKTXT = sViewPL.Cells[iRow - 1, colKyKK - 1].Text.Trim();
            if (string.IsNullOrEmpty(kyKKTXT))
                return;
            switch (maKieuKyTXT)
            {
                case "M":
                    // The MinValue check guards the ParseExact calls below, which throw on text
                    // that does not match dd/MM/yyyy.
                    if ((ConvertHelpers.ConvertToDateTime("01/" + kyKKTXT, "dd/MM/yyyy")) == DateTime.MinValue)
                        return;
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("P") - 1].Text = DateTime.ParseExact("01/" + kyKKTXT, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).ToString("dd/MM/yyyy");
                    // Adding one month and then subtracting a day gives the month's last day. For
                    // example, "02/2024" gives P 01/02/2024 and Q 29/02/2024, and R and S
                    // "02/2024".
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Text = DateTime.ParseExact("01/" + kyKKTXT, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy");
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text = kyKKTXT;
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("S") - 1].Text = kyKKTXT;
                    break;
                // A full date fills P and Q with the same day. For example, "15/08/2024" gives R
                // and S "08/2024".
                case "D":
                    if (((ConvertHelpers.ConvertToDateTime(kyKKTXT, "dd/MM/yyyy")) == DateTime.MinValue))
                        return;
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("P") - 1].Text = kyKKTXT;
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Text = kyKKTXT;
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text = ConvertHelpers.ConvertToDateTime(kyKKTXT, "dd/MM/yyyy").ToString("MM/yyyy");
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("S") - 1].Text = ConvertHelpers.ConvertToDateTime(kyKKTXT, "dd/MM/yyyy").ToString("MM/yyyy");
                    break;
                // A year alone spans the whole year. For example, "2024" gives P 01/01/2024, Q
                // 31/12/2024, R "01/2024" and S "12/2024".
                case "Y":
                    if (((ConvertHelpers.ConvertToDateTime("01/01/" + kyKKTXT, "dd/MM/yyyy")) == DateTime.MinValue))
                        return;
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("P") - 1].Text = DateTime.ParseExact("01/01/" + kyKKTXT, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).ToString("dd/MM/yyyy");
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Text = DateTime.ParseExact("01/12/" + kyKKTXT, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy");
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text = "01/" + kyKKTXT;
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("S") - 1].Text = "12/" + kyKKTXT;
                    break;
                // "Q3/2024" checks day 01 of month 3*3-2 = 7, padded to "07". P is then
                // GetNgayDauQuy(3, 2024, 1, 1), and Q is three months later less one day. Text
                // without '/' makes Split('/')[1] throw.
                case "Q":
                    if (((ConvertHelpers.ConvertToDateTime("01/" + (ConvertHelpers.ConvertToInt(kyKKTXT.Split('/')[0].Replace("Q", ""), 0) * 3 - 2).ToString().PadLeft(2, '0') + "/" + kyKKTXT.Split('/')[1], "dd/MM/yyyy")) == DateTime.MinValue))
                        return;
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("P") - 1].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(kyKKTXT.Split('/')[0].Replace("Q", "")), int.Parse(kyKKTXT.Split('/')[1]), 1, 1).ToString("dd/MM/yyyy");
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(kyKKTXT.Split('/')[0].Replace("Q", "")), int.Parse(kyKKTXT.Split('/')[1]), 1, 1).AddMonths(3).AddDays(-1).ToString("dd/MM/yyyy");
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text = kyKKTXT;
                    sViewPL.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("S") - 1].Text = kyKKTXT;
                    break;
                default:
                    return;
            }

        }
        #endregion

        #region Update Formula
        /// <summary>
        /// Uses the lock state of the first data row as the signal for the whole table. If S is
        /// locked, SetAllValueInRowSame_Table is applied to S and BJ; if Y is locked, to Y, BK, AB
        /// and BM. It returns false only when an exception is logged.
        /// </summary>
        public bool UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];

                List<int> colEnable = new List<int>();
                colEnable.Add(colCt05_Tb1_TK);
                colEnable.Add(colCt05Ma_Tb1_TK);
                HTKKCMCTableInfo tInfo = ToKhaiInfo.SheetInfos[0].Tables[0];
                int startRow = tInfo.Location.DataLocationTemplateRowStart;
                // startRow is 1-based, so the first data row is read at startRow - 1.
                bool isLocked = sView.Cells[startRow - 1, colCt05_Tb1_TK - 1].Locked;

                if (isLocked)
                    GeneralFunctions.SetAllValueInRowSame_Table(sView, tInfo, colEnable, isLocked);

                List<int> colCQT = new List<int>();
                colCQT.Add(colCt06_1_Tb1_TK);
                colCQT.Add(colCt06_1_Ma_Tb1_TK);
                colCQT.Add(colCt06_2_Tb1_TK);
                colCQT.Add(colCt06_2_Ma_Tb1_TK);
                bool isLocked2 = sView.Cells[startRow - 1, colCt06_1_Tb1_TK - 1].Locked;

                if (isLocked2)
                    GeneralFunctions.SetAllValueInRowSame_Table(sView, tInfo, colCQT, isLocked2);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }

        }
        #endregion

        #region Function sub
        /// <summary>
        /// D_21 checked unlocks F_24, F_26 and F_28; unchecked locks them, passing true for the
        /// second flag only in that branch. Positions are passed 1-based, which is why each index
        /// gets +1.
        /// </summary>
        public void DefaultLockUnLockNopThua_2_1(SheetView sView)
        {
            try
            {
                bool isNopThua = Convert.ToBoolean(sView.Cells[cellNopThua[1], cellNopThua[0]].Value);
                if (isNopThua)
                {
                    GeneralFunctions.LockUnLockCol(sView, cellNopThua2_1[1] + 1, cellNopThua2_1[0] + 1, false, false);
                    GeneralFunctions.LockUnLockCol(sView, cellNopThua2_2[1] + 1, cellNopThua2_2[0] + 1, false, false);
                    GeneralFunctions.LockUnLockCol(sView, cellNopThua2_3[1] + 1, cellNopThua2_3[0] + 1, false, false);
                }
                else
                {
                    GeneralFunctions.LockUnLockCol(sView, cellNopThua2_1[1] + 1, cellNopThua2_1[0] + 1, true, true);
                    GeneralFunctions.LockUnLockCol(sView, cellNopThua2_2[1] + 1, cellNopThua2_2[0] + 1, true, true);
                    GeneralFunctions.LockUnLockCol(sView, cellNopThua2_3[1] + 1, cellNopThua2_3[0] + 1, true, true);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Called by ButtonClick_0 for clicks from the D_21 row through the F_28 row. It matches on
        /// the row alone, since each option sits on its own row. All four values are read before
        /// any write, so one call applies at most one branch.
        /// </summary>
        public void LockUnLockHoanNopThua(SheetView sView, int iRow)
        {
            try
            {
                bool isNopThua = Convert.ToBoolean(sView.Cells[cellNopThua[1], cellNopThua[0]].Value);
                bool ch1 = Convert.ToBoolean(sView.Cells[cellNopThua2_1[1], cellNopThua2_1[0]].Value);
                bool ch2 = Convert.ToBoolean(sView.Cells[cellNopThua2_2[1], cellNopThua2_2[0]].Value);
                bool ch3 = Convert.ToBoolean(sView.Cells[cellNopThua2_3[1], cellNopThua2_3[0]].Value);

                // Checking D_21 preselects F_24 and clears the other two, so the sub-options start
                // with exactly one chosen.
                if (iRow == cellNopThua[1] + 1 && isNopThua)
                {
                    sView.Cells[cellNopThua2_1[1], cellNopThua2_1[0]].Value = true;
                    sView.Cells[cellNopThua2_2[1], cellNopThua2_2[0]].Value = false;
                    sView.Cells[cellNopThua2_3[1], cellNopThua2_3[0]].Value = false;
                }

                if (iRow == cellNopThua2_1[1] + 1 && ch1)
                {
                    sView.Cells[cellNopThua2_2[1], cellNopThua2_2[0]].Value = false;
                    sView.Cells[cellNopThua2_3[1], cellNopThua2_3[0]].Value = false;
                }
                if (iRow == cellNopThua2_2[1] + 1 && ch2)
                {
                    sView.Cells[cellNopThua2_1[1], cellNopThua2_1[0]].Value = false;
                    sView.Cells[cellNopThua2_3[1], cellNopThua2_3[0]].Value = false;
                }
                if (iRow == cellNopThua2_3[1] + 1 && ch3)
                {
                    sView.Cells[cellNopThua2_1[1], cellNopThua2_1[0]].Value = false;
                    sView.Cells[cellNopThua2_2[1], cellNopThua2_2[0]].Value = false;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Fills Y/BK and AB/BM of each table 0 row with authority names and codes and sets the
        /// lock on Y and AB. When isVangLai is true, the values come from PeriodInfo. Otherwise
        /// they come from GetHeaderInfo(mst). isSet true overwrites every row; false fills only
        /// rows whose Y is empty.
        /// </summary>
        public void LockUnLockCQT_II_TK(SheetView sView, HTKKCMCSheetInfo sInfo, HTKKPeriodInfo PeriodInfo, bool isVangLai, string mst, bool isSet)
        {
            try
            {
                HTKKCMCTTinChungInfo headerInfo = GeneralFunctions.GetHeaderInfo(mst, true);

                HTKKCMCTableInfo tbl = sInfo.Tables[0];
                int datastartingRowIndex = sInfo.Tables[0].Location.DataLocationTemplateRowStart;

                //--- lay du lieu checkbox nop thua hoan thue
                bool ck_ch1 = Convert.ToBoolean(sView.Cells[cellHoanThue[1], cellHoanThue[0]].Value);
                bool ck_ch2 = Convert.ToBoolean(sView.Cells[cellNopThua[1], cellNopThua[0]].Value);
                bool ck_ch3 = Convert.ToBoolean(sView.Cells[cellTraTienNopThua[1], cellTraTienNopThua[0]].Value);

                bool ck_ch21 = Convert.ToBoolean(sView.Cells[cellNopThua2_1[1], cellNopThua2_1[0]].Value);
                bool ck_ch22 = Convert.ToBoolean(sView.Cells[cellNopThua2_2[1], cellNopThua2_2[0]].Value);
                bool ck_ch23 = Convert.ToBoolean(sView.Cells[cellNopThua2_3[1], cellNopThua2_3[0]].Value);

                if (isVangLai)
                {
                    // In the isVangLai case, the columns are editable only while F_26 is checked.
                    bool isLocked = ck_ch22 ? false : true;
                    string tenCQTCC = "";
                    // A blank maCQTCapCuc leaves the name empty, while the code is still passed to
                    // ThayDoiCQTTheoTinhDynamic2 as is.
                    if (!string.IsNullOrEmpty(PeriodInfo.maCQTCapCuc))
                        tenCQTCC = HTKKWinDictionaryDiaDanh.GetTenCoQuanThueCapCuc(PeriodInfo.maCQTCapCuc, false);

                    for (int i = 0; i < tbl.RowsValues.Count; i++)
                    {
                        string ctMaTbl1 = sView.Cells[datastartingRowIndex + i - 1, colCt06_1_Tb1_TK - 1].Text.Trim();
                        // Equivalent to isSet || Y is empty.
                        if (isSet || (!isSet && string.IsNullOrEmpty(ctMaTbl1)))
                            GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView, tenCQTCC, PeriodInfo.maCQTCapCuc, PeriodInfo.tenCQTQuanLy, PeriodInfo.maCQTQuanLy, datastartingRowIndex + i, colCt06_1_Tb1_TK, colCt06_1_Ma_Tb1_TK, colCt06_2_Tb1_TK, colCt06_2_Ma_Tb1_TK);

                        GeneralFunctions.LockUnLockCol(sView, datastartingRowIndex + i, colCt06_1_Tb1_TK, isLocked);
                        GeneralFunctions.LockUnLockCol(sView, datastartingRowIndex + i, colCt06_2_Tb1_TK, isLocked);
                    }
                }
                else
                {
                    // Editable only when D_19, D_30 and F_26 are all unchecked. For example, D_19
                    // checked locks the columns, while only D_21 with F_24 checked leaves them
                    // editable.
                    bool isLocked = (!ck_ch1 && !ck_ch3 && !ck_ch22) ? false : true;
                    for (int i = 0; i < tbl.RowsValues.Count; i++)
                    {
                        string ctMaTbl1 = sView.Cells[datastartingRowIndex + i - 1, colCt06_1_Tb1_TK - 1].Text.Trim();
                        if (isSet || (!isSet && string.IsNullOrEmpty(ctMaTbl1)))
                            GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView, headerInfo.tenCQTCapCuc, headerInfo.maCQTCapCuc, headerInfo.tenCQTQuanLy, headerInfo.maCQTQuanLy, datastartingRowIndex + i, colCt06_1_Tb1_TK, colCt06_1_Ma_Tb1_TK, colCt06_2_Tb1_TK, colCt06_2_Ma_Tb1_TK);

                        GeneralFunctions.LockUnLockCol(sView, datastartingRowIndex + i, colCt06_1_Tb1_TK, isLocked);
                        GeneralFunctions.LockUnLockCol(sView, datastartingRowIndex + i, colCt06_2_Tb1_TK, isLocked);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #region [Event]

        /// <summary>
        /// Handles a click on sheet 0. The row and column come from the active cell, not the
        /// arguments. Steps run in order: enforce the D_19/D_21/D_30 exclusion, lock the
        /// sub-options from the new D_21 value, then handle sub-option exclusion. For rows from
        /// D_19 to D_30 it also refills the authority columns and rebuilds the combos.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // The active indexes are zero-based, so +1 makes them comparable with the cell ids
                // +1 below.
                idxCol = winFpSpread.ActiveSheet.ActiveColumnIndex + 1;
                idxRow = winFpSpread.ActiveSheet.ActiveRowIndex + 1;
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                int[] positionCBox_ = GeneralFunctions.ArrayCellId("D_19");
                //-Load du lieu checkbox
                //-Disable mutex
                //-Lock unlock hoan thue, nop thua
                //-Lock unlock data table theo DKien
                bool ck_ch1 = Convert.ToBoolean(sView.Cells[cellHoanThue[1], cellHoanThue[0]].Value);
                bool ck_ch2 = Convert.ToBoolean(sView.Cells[cellNopThua[1], cellNopThua[0]].Value);
                bool ck_ch3 = Convert.ToBoolean(sView.Cells[cellTraTienNopThua[1], cellTraTienNopThua[0]].Value);

                if (idxRow == cellHoanThue[1] + 1 && ck_ch1)
                {
                    sView.Cells[cellNopThua[1], cellNopThua[0]].Value = false;
                    sView.Cells[cellTraTienNopThua[1], cellTraTienNopThua[0]].Value = false;
                }
                if (idxRow == cellNopThua[1] + 1 && ck_ch2)
                {
                    sView.Cells[cellHoanThue[1], cellHoanThue[0]].Value = false;
                    sView.Cells[cellTraTienNopThua[1], cellTraTienNopThua[0]].Value = false;
                }
                if (idxRow == cellTraTienNopThua[1] + 1 && ck_ch3)
                {
                    sView.Cells[cellHoanThue[1], cellHoanThue[0]].Value = false;
                    sView.Cells[cellNopThua[1], cellNopThua[0]].Value = false;
                }

                // Runs after the exclusion above, so a D_21 just cleared by checking D_19 locks
                // its sub-options in the same click.
                DefaultLockUnLockNopThua_2_1(sView);

                if (idxRow >= cellNopThua[1] + 1 && idxRow <= cellNopThua2_3[1] + 1)
                {
                    LockUnLockHoanNopThua(sView, idxRow);
                }

                //Kiem tra TK có vãng lai không
                if (idxRow >= cellHoanThue[1] + 1 && idxRow <= cellTraTienNopThua[1] + 1)
                {
                    HTKKCMCTTinChungInfo headerInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                    bool isVangLai = PeriodInfo.maCQTQuanLy != headerInfo.maCQTQuanLy;
                    LockUnLockCQT_II_TK(sView, sInfo, PeriodInfo, isVangLai, TTinChung.mst, true);
                }

                //-Tao, Xoa off bang III
                int index = GeneralFunctions.DetectIndexOfTable(sInfo, idxRow);
                // deleteText true: switching the top options clears column N text in table 0 and
                // column X text in the other table.
                if (idxRow >= cellHoanThue[1] + 1 && idxRow <= cellTraTienNopThua[1] + 1)
                {
                    ThayDoiTheoBuTruHoan_BangII_TK(sView, true);
                    ThayDoiTheoBuTruHoan_BangIII_TK(sView, true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Only a click on zero-based active row 4 of the active sheet calls ShowBangKe with the
        /// fixed file name. Other rows do nothing.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                var icol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                var irow = winFpSpread.ActiveSheet.ActiveRowIndex;
                var activeSheet = winFpSpread.ActiveSheetIndex;
                if (irow == 4)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_01_1_DNXLNT_TT80.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Thanh cong tu import Excel
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Works on whichever sheet is active and its matching SheetInfos entry.
                int activeSheet = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[activeSheet];

                HTKKCMCTableInfo tbl = sInfo.Tables[0];
                int datastartingRowIndex = tbl.Location.DataLocationTemplateRowStart;
                SheetView sView = winFpSpread.ActiveSheet;
                for (int i = 0; i < sInfo.Tables[0].RowsValues.Count; i++)
                {
                    string kyKKTXT = sView.Cells[datastartingRowIndex + i - 1, colKyKKTemp - 1].Text.Trim();
                    string maKieuKyTXT = sView.Cells[datastartingRowIndex + i - 1, colMaKieuKy - 1].Text.Trim();
                    GeneralFunctions.SetCellTypeTheoKieuKy(sView, maKieuKyTXT, datastartingRowIndex + i, colKyKK);
                    sView.Cells[datastartingRowIndex + i - 1, colKyKK - 1].Text = kyKKTXT;
                }

                for (int i = 0; i < tbl.RowsValues.Count; i++)
                {
                    TaoKyThueNgayThang(sView, datastartingRowIndex + i);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion [Event]

        /// <summary>
        /// When D_19 is checked, column N of each table 0 row gets a combobox from
        /// DicCellTypeChuong, and S and BJ are set to the "1001" item from the first row's S
        /// combobox, with S locked. When it is unchecked, N returns to a text cell and S is
        /// unlocked.
        /// </summary>
        public void ThayDoiTheoBuTruHoan_BangII_TK(SheetView sView, bool deleteText)
        {
            TextCellType cellText = new TextCellType();
            int[] positionCBox_ = GeneralFunctions.ArrayCellId("D_19");
            int colctMauMuc = HTKKFile.ColumnLettersToIndex("N");

            bool isChecked_Ch1 = Convert.ToBoolean(sView.Cells[positionCBox_[1], positionCBox_[0]].Value);
            HTKKCMCTableInfo tblInfo = _ToKhaiInfo.SheetInfos[0].Tables[0];
            int dataRow = tblInfo.Location.DataLocationTemplateRowStart;

            if (isChecked_Ch1)
            {
                var dicMarkCellComboboxChuong = DicCellTypeChuong();
                //Load 1001 theo lan order
                string key1001 = "1001";

                // Items come from the first data row's S combobox. If key "1001" is missing, S is
                // written as "" while BJ still gets "1001".
                Dictionary<string, string> dicItemTypeComBoxChuong = GeneralFunctions.GetDMFromCombobox(sView, dataRow, colCt05_Tb1_TK);
                string text1001 = dicItemTypeComBoxChuong.ContainsKey(key1001) ? dicItemTypeComBoxChuong[key1001] : "";

                for (int i = 0; i < tblInfo.RowsValues.Count; i++)
                {
                    GeneralFunctions.InsertCombobox(sView, dataRow + i, colctMauMuc, dicMarkCellComboboxChuong, deleteText);
                    sView.Cells[dataRow + i - 1, colCt05_Tb1_TK - 1].Text = text1001;
                    sView.Cells[dataRow + i - 1, colCt05Ma_Tb1_TK - 1].Text = key1001;
                    GeneralFunctions.LockUnLockCol(sView, dataRow + i, colCt05_Tb1_TK, true);
                }
            }
            else
            {
                for (int i = 0; i < tblInfo.RowsValues.Count; i++)
                {
                    // One TextCellType instance is assigned to every row's N cell.
                    sView.Cells[dataRow + i - 1, colctMauMuc - 1].CellType = cellText;
                    if (deleteText)
                        sView.Cells[dataRow + i - 1, colctMauMuc - 1].Text = "";
                    GeneralFunctions.LockUnLockCol(sView, dataRow + i, colCt05_Tb1_TK, false);
                }
            }

        }

        /// <summary>
        /// Returns a new two-entry map with keys equal to values on each call, so a caller can
        /// change its copy without affecting others.
        /// </summary>
        public Dictionary<string, string> DicCellTypeChuong()
        {
            var dicMarkCellCombobox = new Dictionary<string, string>() { { "557", "557" }, { "757", "757" } };
            return dicMarkCellCombobox;
        }

        /// <summary>
        /// Like the table 0 version, but for column X of the table matching pathNopThuaBangIII, and
        /// S and BJ are not set when D_19 is checked.
        /// </summary>
        public void ThayDoiTheoBuTruHoan_BangIII_TK(SheetView sView, bool deleteText)
        {
            TextCellType cellText = new TextCellType();
            int[] positionCBox_ = GeneralFunctions.ArrayCellId("D_19");
            int colctMauMuc = HTKKFile.ColumnLettersToIndex("X");

            bool isChecked_Ch1 = Convert.ToBoolean(sView.Cells[positionCBox_[1], positionCBox_[0]].Value);

            // FindIndex returns -1 when no table has that path, and the list indexer then throws
            // ArgumentOutOfRangeException. This method does not catch it.
            int idxBl_III = _ToKhaiInfo.SheetInfos[0].Tables.FindIndex(x => x.TablePath == pathNopThuaBangIII);
            HTKKCMCTableInfo tblInfo = _ToKhaiInfo.SheetInfos[0].Tables[idxBl_III];
            int dataRow = tblInfo.Location.DataLocationTemplateRowStart;

            if (isChecked_Ch1)
            {
                #region Chuong
                var dicMarkCellComboboxChuong = DicCellTypeChuong();
                for (int i = 0; i < tblInfo.RowsValues.Count; i++)
                {
                    GeneralFunctions.InsertCombobox(sView, dataRow + i, colctMauMuc, dicMarkCellComboboxChuong, deleteText);
                }
                #endregion
            }
            else
            {
                #region Xoa
                for (int i = 0; i < tblInfo.RowsValues.Count; i++)
                {
                    sView.Cells[dataRow + i - 1, colctMauMuc - 1].CellType = cellText;
                    if (deleteText)
                        sView.Cells[dataRow + i - 1, colctMauMuc - 1].Text = "";
                    GeneralFunctions.LockUnLockCol(sView, dataRow + i, colCt05_Tb1_TK, false);
                }
                #endregion
            }
        }

        //- Khi vãng lai vẫn tính theo CQT
        //- Khi ko vẫn tính theo CQT
        //- Khi vừa copy ctiêu vừa tính theo CQT
        public void ThayDoiCQTTheoTTinChung_BangIII_TK(SheetView sView, HTKKCMCTTinChungInfo TTinChung, int iRow)
        {
            // Writes the authority from GetHeaderInfo(TTinChung.mst) into AF/BK and AM/BL of the
            // pathNopThuaBangIII table, then calls LockUnLockCol on AF and AM with its default
            // argument.
            int idxBl_III = _ToKhaiInfo.SheetInfos[0].Tables.FindIndex(x => x.TablePath == pathNopThuaBangIII);
            HTKKCMCTableInfo tblInfo = _ToKhaiInfo.SheetInfos[0].Tables[idxBl_III];
            int dataRow = tblInfo.Location.DataLocationTemplateRowStart;
            HTKKCMCTTinChungInfo headerInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);

            // A negative iRow means every data row. Otherwise iRow is taken as one 1-based sheet
            // row.
            if (iRow < 0)
            {
                for (int i = 0; i < tblInfo.RowsValues.Count; i++)
                {
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView, headerInfo.tenCQTCapCuc, headerInfo.maCQTCapCuc, headerInfo.tenCQTQuanLy, headerInfo.maCQTQuanLy, dataRow + i
                                                                                , colCt08_1_TbIII_TK, colCt08_1_Ma_TbIII_TK
                                                                                , colCt08_2_TbIII_TK, colCt08_2_Ma_TbIII_TK);
                    GeneralFunctions.LockUnLockCol(sView, dataRow + i, colCt08_1_TbIII_TK);
                    GeneralFunctions.LockUnLockCol(sView, dataRow + i, colCt08_2_TbIII_TK);
                }
            }
            else
            {
                GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView, headerInfo.tenCQTCapCuc, headerInfo.maCQTCapCuc, headerInfo.tenCQTQuanLy, headerInfo.maCQTQuanLy, iRow
                                                                                        , colCt08_1_TbIII_TK, colCt08_1_Ma_TbIII_TK
                                                                                        , colCt08_2_TbIII_TK, colCt08_2_Ma_TbIII_TK);
                GeneralFunctions.LockUnLockCol(sView, iRow, colCt08_1_TbIII_TK);
                GeneralFunctions.LockUnLockCol(sView, iRow, colCt08_2_TbIII_TK);
            }
        }

        public void ThayDoiTinhTheoCQT_BangIII_TK(SheetView sView, bool awaySet, int iRow)
        {
            // Reads each row's codes from BK and BL, the code columns that
            // ThayDoiCQTTheoTTinChung_BangIII_TK passes to ThayDoiCQTTheoTinhDynamic2, and passes
            // them with awaySet to ThayDoiTinhTheoCQTDangBang2 to fill AQ/BM and AV/BN. A negative
            // iRow means every row.
            HTKKCMCSheetInfo sInfo = _ToKhaiInfo.SheetInfos[0];
            int idxBl_III = sInfo.Tables.FindIndex(x => x.TablePath == pathNopThuaBangIII);
            HTKKCMCTableInfo tblInfo = _ToKhaiInfo.SheetInfos[0].Tables[idxBl_III];
            int dataRow = tblInfo.Location.DataLocationTemplateRowStart;

            if (iRow < 0)
            {
                for (int i = 0; i < tblInfo.RowsValues.Count; i++)
                {
                    // Cells is read zero-based with dataRow + i - 1, while the helper receives the
                    // 1-based dataRow + i.
                    var maCQTCapCuc_Cac_TC04 = sView.Cells[dataRow + i - 1, colCt08_1_Ma_TbIII_TK - 1].Text.Trim();
                    var maCQT_ = sView.Cells[dataRow + i - 1, colCt08_2_Ma_TbIII_TK - 1].Text.Trim();
                    GeneralFunctions.ThayDoiTinhTheoCQTDangBang2(maCQTCapCuc_Cac_TC04, maCQT_, sView, colCt09_1_TbIII_TK, colCt09_1_Ma_TbIII_TK, colCt09_2_TbIII_TK, colCt09_2_Ma_TbIII_TK, dataRow + i, awaySet);
                    GeneralFunctions.LockUnLockCol(sView, dataRow + i, colCt09_1_TbIII_TK);
                    GeneralFunctions.LockUnLockCol(sView, dataRow + i, colCt09_2_TbIII_TK);
                }
            }
            else
            {
                // For one row, iRow is 1-based, so the codes are read at iRow - 1.
                var maCQTCapCuc_Cac_TC04 = sView.Cells[iRow - 1, colCt08_1_Ma_TbIII_TK - 1].Text.Trim();
                var maCQT_ = sView.Cells[iRow - 1, colCt08_2_Ma_TbIII_TK - 1].Text.Trim();
                GeneralFunctions.ThayDoiTinhTheoCQTDangBang2(maCQTCapCuc_Cac_TC04, maCQT_, sView, colCt09_1_TbIII_TK, colCt09_1_Ma_TbIII_TK, colCt09_2_TbIII_TK, colCt09_2_Ma_TbIII_TK, iRow, awaySet);
                GeneralFunctions.LockUnLockCol(sView, iRow, colCt09_1_TbIII_TK);
                GeneralFunctions.LockUnLockCol(sView, iRow, colCt09_2_TbIII_TK);
            }
        }
        #endregion
    }
}
