/*
 * Runs a multi-sheet excise tax return in a FarPoint Spread workbook. Sheet 0 is the main form and
 * sheets 1 to 3 are appendices. Each numbered hook (AutoBindData_n, CellChange_n, ButtonClick_n,
 * Validate_n, UpdateFormula_n) serves sheet n. Catalog loaders read XML or serialized files into
 * paired caches: code to display text for comboboxes, and display text to the full record, which
 * ChangeComboboxForRow uses to fill the code, unit, rate and TieuMuc cells of a row. Edits copy
 * helper columns, recompute sheet 2 totals and reformat sheet 3 money cells by currency code.
 * AutoBindData_0 must run before ClearData_1 or Refresh_1.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FarPoint.Win.Spread;
using HTKKDanhmuc;
using HTKKSerializer;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Globalization;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Instances keep the catalog caches and the form info across calls, so a catalog loaded once
    /// is reused until the instance is dropped.
    /// </summary>
    public class ExciseTaxFormHandler
    {
        /// <summary>
        /// Maps display text (the name, plus " (rate %)" when a rate exists) to the full split
        /// record for codes starting with "1". ChangeComboboxForRow looks rows up here by the
        /// cell's text and reads field 1 as the code, field 3 as the unit and field 4 as the rate.
        /// </summary>
        private Dictionary<string, string[]> dicDMThueDB = new Dictionary<string, string[]>();
        /// <summary>
        /// Maps code to display text. It also acts as the cache flag: both loaders of this catalog
        /// return it unchanged once it has any entry, whatever path is passed later.
        /// </summary>
        private Dictionary<string, string> dicDMThueDBTmp = new Dictionary<string, string>();
        /// <summary>
        /// Same layout as dicDMThueDB, but for codes starting with "2" and keyed by the bare name
        /// with no rate suffix. It is consulted for rows of table 01_TTDB_II.
        /// </summary>
        private Dictionary<string, string[]> dicDichVuThueDB = new Dictionary<string, string[]>();
        /// <summary>
        /// Maps code to name. When it is non-empty, both loaders of this catalog skip reading
        /// files.
        /// </summary>
        private Dictionary<string, string> dicDichVuThueDBTmp = new Dictionary<string, string>();

        /// <summary>
        /// Maps field 0 of each XoSoDienToan record to the whole record. ChangeComboboxForRow
        /// searches it by field 1 and reads field 0 as the code, field 2 as the rate and field 3 as
        /// the unit.
        /// </summary>
        private Dictionary<string, string[]> dicDanhMucSoXoDienToan = new Dictionary<string, string[]>();
        /// <summary>
        /// Maps field 0 to field 1. GetDMSoXoDienToan fills it, and NeuChonXoSoDienToan passes it
        /// to InsertCombobox for column G of table 01_TTDB_II.
        /// </summary>
        private Dictionary<string, string> dicDanhMucSoXoDienToanTmp = new Dictionary<string, string>();
        /// <summary>
        /// Unit catalog keyed by 1-based position in its file ("1", "2", and so on).
        /// </summary>
        Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();

        /// <summary>
        /// The folder is relative, so the XoSoDienToan file is found only when the process's
        /// current directory sits beside InterfaceIni.
        /// </summary>
        string FOLDER_DM = @"..\InterfaceIni";

        /// <summary>
        /// ArrayCellId yields [column, row] as zero-based indexes. The code indexes Cells with [1],
        /// [0] directly and adds 1 for helpers that take 1-based positions, such as LockUnLockCol
        /// and GetValueCustom.
        /// </summary>
        int[] cellNopTruSoChinh = GeneralFunctions.ArrayCellId("AT_13");
        /// <summary>
        /// Sheet 0 cells that receive 1 or 0 depending on whether appendix sheet 1 or 2 exists.
        /// </summary>
        int[] cellPhuLuc1 = GeneralFunctions.ArrayCellId("AT_15");
        int[] cellPhuLuc2 = GeneralFunctions.ArrayCellId("AT_16");

        /// <summary>
        /// The cellCt11a to cellCt11c, cellCt09 and cellCt10 cells of sheet 0, with a code cell for
        /// each cellCt11 entry. They are passed together to ThayDoiTinhTheoCQT in AutoBindData_0
        /// and to CheckTinhTheoCQT in Validate_0.
        /// </summary>
        int[] cellCt11c = GeneralFunctions.ArrayCellId("M_33");
        int[] cellCt11cMa = GeneralFunctions.ArrayCellId("AT_33");
        int[] cellCt11b = GeneralFunctions.ArrayCellId("M_35");
        int[] cellCt11bMa = GeneralFunctions.ArrayCellId("AT_35");
        int[] cellCt11a = GeneralFunctions.ArrayCellId("M_37");
        int[] cellCt11aMa = GeneralFunctions.ArrayCellId("AT_37");
        int[] cellCt09 = GeneralFunctions.ArrayCellId("AC_27");
        int[] cellCt10 = GeneralFunctions.ArrayCellId("S_29");
        /// <summary>
        /// These two positions are also used on sheet 3. ThayDoiCellType_PL01_4 reads the currency
        /// code at the R_27 position there, and CellChange_3 reformats only for edits at or below
        /// the O_27 row.
        /// </summary>
        int[] cellTenDonViTien = GeneralFunctions.ArrayCellId("O_27");
        int[] cellMaDonViTien = GeneralFunctions.ArrayCellId("R_27");
        /// <summary>
        /// Both properties recompute the array from the string on every access.
        /// </summary>
        private int[] CellId_TieuMuc { get { return GeneralFunctions.ArrayCellId(cellId_TieuMuc);} }
        private int[] CellId_N47 { get { return GeneralFunctions.ArrayCellId(cellId_N47); } }

        /// <summary>
        /// Zero-based column indexes ready for Cells[row, col]. ColumnLettersToIndex is 1-based
        /// throughout this class, so "F" gives 6 and idxCol_F gives 5.
        /// </summary>
        private int idxCol_F { get { return HTKKFile.ColumnLettersToIndex("F") - 1; } }
        private int idxCol_G { get { return HTKKFile.ColumnLettersToIndex("G") - 1; } }
        private int idxCol_P { get { return HTKKFile.ColumnLettersToIndex("P") - 1; } }
        private int idxCol_S { get { return HTKKFile.ColumnLettersToIndex("S") - 1; } }
        private int idxCol_V { get { return HTKKFile.ColumnLettersToIndex("V") - 1; } }
        private int idxCol_AA { get { return HTKKFile.ColumnLettersToIndex("AA") - 1; } }
        private int idxCol_AD { get { return HTKKFile.ColumnLettersToIndex("AD") - 1; } }
        private int idxCol_AG { get { return HTKKFile.ColumnLettersToIndex("AG") - 1; } }
        private int idxCol_AN { get { return HTKKFile.ColumnLettersToIndex("AN") - 1; } }
        /// <summary>
        /// The _PL1 variants resolve the same letters as the plain ones. Validate_1 uses
        /// idxCol_E_PL1 on sheet 1.
        /// </summary>
        private int idxCol_C_PL1 { get { return HTKKFile.ColumnLettersToIndex("C") - 1; } }
        private int idxCol_D_PL1 { get { return HTKKFile.ColumnLettersToIndex("D") - 1; } }
        private int idxCol_E_PL1 { get { return HTKKFile.ColumnLettersToIndex("E") - 1; } }
        private int idxCol_F_PL1 { get { return HTKKFile.ColumnLettersToIndex("F") - 1; } }
        private int idxCol_G_PL1 { get { return HTKKFile.ColumnLettersToIndex("G") - 1; } }
        private int idxCol_H_PL1 { get { return HTKKFile.ColumnLettersToIndex("H") - 1; } }

        //ve pl01-4
        private int colL_PL01_4 = HTKKFile.ColumnLettersToIndex("L");
        /// <summary>
        /// Table names on sheet 0, matched against TableName by ChangeComboboxForRow and
        /// CellChange_0. If a name is absent, Find returns null and the caller's row arithmetic
        /// throws.
        /// </summary>
        string nameTable_01_TTDB_I_1 = "01_TTDB_I_1";
        string nameTable_01_TTDB_I_2 = "01_TTDB_I_2";
        string nameTable_01_TTDB_II = "01_TTDB_II";
        string nameTable_01_TTDB_III_A = "01_TTDB_III_A";
        string nameTable_01_TTDB_III_B = "01_TTDB_III_B";
        string nameTable_01_TTDB_III_C = "01_TTDB_III_C";

        /// <summary>
        /// Format passed to InsertNumberCell for sheet 3 money cells when the currency code is
        /// neither empty nor VND. VND or an empty code gets "0" instead, and VND values are also
        /// forced to whole numbers.
        /// </summary>
        string DEFAULT_LOAI_TIEN_KHAC = "0,00";
        string maDonViTienVND = "VND";
        /// <summary>
        /// Validate_3 looks for this code in column AT of sheet 0's third table to choose the row
        /// whose column V it compares with the sheet 3 total.
        /// </summary>
        string maCaSiNo = "20200";

        /// <summary>
        /// Cell ids behind the CellId_TieuMuc and CellId_N47 properties.
        /// </summary>
        string cellId_TieuMuc = "L_14";
        string cellId_N47 = "N_47";

        /// <summary>
        /// Set only by AutoBindData_0. ClearData_1 and Refresh_1 read this field, so calling them
        /// before it is set raises a null reference that their catch blocks only log.
        /// </summary>
        HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        #region Automatic update

        
        /// <summary>
        /// Prepares sheet 0 when the return opens. It seeds the M_41 and N_41 cells from the period
        /// and writes the appendix flags. It then sets the CQT cells according to whether the
        /// period's maCQTCapCuc equals the current header's. Last, for TieuMuc "03", it switches
        /// table 01_TTDB_II to the XoSoDienToan combobox. Exceptions are logged with the method
        /// name and rethrown.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                _ToKhaiInfo = ToKhaiInfo;
                SheetView sViewMain = winFpSpread.Sheets[0];

                // Both cells are written only while M_41 is blank. A value already on the form,
                // whether typed or imported, is kept, and N_41 is then left alone as well.
                int[] rcMaTieuMuc = GeneralFunctions.ArrayCellId("M_41");
                int[] rcNganhNgheKD = GeneralFunctions.ArrayCellId("N_41");
                if (string.IsNullOrEmpty(sViewMain.Cells[rcMaTieuMuc[1],rcMaTieuMuc[0]].Text.Trim()))
                {
                    sViewMain.Cells[rcMaTieuMuc[1], rcMaTieuMuc[0]].Text = PeriodInfo.TieuMucHachToanVal;
                    sViewMain.Cells[rcNganhNgheKD[1], rcNganhNgheKD[0]].Text = PeriodInfo.NganhNgheKinhDoanh;
                }

                // The appendix flags are 1 when the appendix sheet info exists and 0 otherwise.
                // ClearData_1 and Refresh_1 repeat this after appendices change.
                sViewMain.Cells[cellPhuLuc1[1], cellPhuLuc1[0]].Value = _ToKhaiInfo.SheetInfos[1] != null ? 1 : 0;
                sViewMain.Cells[cellPhuLuc2[1], cellPhuLuc2[0]].Value = _ToKhaiInfo.SheetInfos[2] != null ? 1 : 0; 

                // The header is fetched again from TTinChung.mst. isTinHInh is true when its
                // maCQTCapCuc equals the one stored on the period.
                HTKKCMCTTinChungInfo headerNew = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                bool isTinHInh = PeriodInfo.maCQTCapCuc == headerNew.maCQTCapCuc ? true : false;
                // On a match, the five cells get LockUnLockCol(true, true). Otherwise they get
                // (false, false), and ThayDoiTinhTheoCQT then rewrites them from the header's
                // maCQTCapCuc and maCQTNoiNop.
                if (isTinHInh == true) //neu la tinh
                {
                    GeneralFunctions.LockUnLockCol(sViewMain, cellCt09[1] + 1, cellCt09[0] + 1, true, true);
                    GeneralFunctions.LockUnLockCol(sViewMain, cellCt10[1] + 1, cellCt10[0] + 1, true, true);
                    GeneralFunctions.LockUnLockCol(sViewMain, cellCt11a[1] + 1, cellCt11a[0] + 1, true, true);
                    GeneralFunctions.LockUnLockCol(sViewMain, cellCt11b[1] + 1, cellCt11b[0] + 1, true, true);
                    GeneralFunctions.LockUnLockCol(sViewMain, cellCt11c[1] + 1, cellCt11c[0] + 1, true, true);
                }
                else
                {
                    GeneralFunctions.LockUnLockCol(sViewMain, cellCt09[1] + 1, cellCt09[0] + 1, false, false);
                    GeneralFunctions.LockUnLockCol(sViewMain, cellCt10[1] + 1, cellCt10[0] + 1, false, false);
                    GeneralFunctions.LockUnLockCol(sViewMain, cellCt11a[1] + 1, cellCt11a[0] + 1, false, false);
                    GeneralFunctions.LockUnLockCol(sViewMain, cellCt11b[1] + 1, cellCt11b[0] + 1, false, false);
                    GeneralFunctions.LockUnLockCol(sViewMain, cellCt11c[1] + 1, cellCt11c[0] + 1, false, false);
                    GeneralFunctions.ThayDoiTinhTheoCQT(headerNew.maCQTCapCuc, headerNew.maCQTNoiNop, sViewMain, PeriodInfo, cellCt11c, cellCt11cMa, cellCt11b, cellCt11bMa, cellCt11a, cellCt11aMa, null, cellCt09, cellCt10,true);
                }

                // Works from the ToKhaiInfo argument and acts only when TieuMucHachToanVal is
                // "03".
                NeuChonXoSoDienToan(sViewMain, ToKhaiInfo, PeriodInfo);
            }
            catch (Exception ex)
            {
                // Rethrowing lets the host see the failure. AutoBindData_3, CellChange_3,
                // FinishImportXML, ClearData_1 and Refresh_1 only log.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// No automatic binding for sheet 2; the body does nothing.
        /// </summary>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Applies the currency-dependent number formats to sheet 3, then hands that sheet and its
        /// sheet info to SaveAllCellTypeOfSheet. Errors here are logged and not rethrown.
        /// </summary>
        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                ThayDoiCellType_PL01_4(winFpSpread, ToKhaiInfo);
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[3], ToKhaiInfo.SheetInfos[3], 3);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        #endregion Automatic update

        

        /// <summary>
        /// Khi click vao cac button
        /// </summary>
        #region Click
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            // ActiveRowIndex and ActiveColumnIndex are zero-based and refer to whichever sheet is
            // active, unlike the 1-based iRow and iCol of the CellChange hooks. Only active cell
            // (2, 1) opens the template copy.
            try
            {
                int iCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int iRow = winFpSpread.ActiveSheet.ActiveRowIndex;

                int idxActi = winFpSpread.ActiveSheetIndex;
                SheetView sViewMain = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfoMain = ToKhaiInfo.SheetInfos[0];
                if (iRow == 2 && iCol == 1)
                {
                    ShowBangKe("Bangkekhautru_01TTDB_TT80.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Same pattern as ButtonClick_1: only the active cell at zero-based row 5, column 1 opens
        /// a copy of the named template.
        /// </summary>
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int iCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int iRow = winFpSpread.ActiveSheet.ActiveRowIndex;

                int idxActi = winFpSpread.ActiveSheetIndex;
                SheetView sViewMain = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfoMain = ToKhaiInfo.SheetInfos[0];
                if (iRow == 5 && iCol == 1)
                {
                    ShowBangKe("BangKe_THDT_TTDB.xls");
                }


            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
        #endregion Click


        /// <summary>
        /// Khi change data => update lai Table lien quan =>update lai cac Cells
        /// </summary>
        #region CellChange
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
        }

        /// <summary>
        /// Order matters here. ChangeComboboxForRow first fills the cells that depend on column G.
        /// The AW value is then copied to AA, and the sheet 2 totals are recomputed. Last, the
        /// goods text is checked for a dash prefix. iRow and iCol are 1-based, hence the -1 on
        /// every Cells access.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            ChangeComboboxForRow(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow, iCol);

            int iColHangHoa = HTKKFile.ColumnLettersToIndex("G");
            int iColDovi = HTKKFile.ColumnLettersToIndex("P");
            int iColDonGia = HTKKFile.ColumnLettersToIndex("S");
            int iColThueSuat = HTKKFile.ColumnLettersToIndex("V");
            int colMaTieuMuc01_1 = HTKKFile.ColumnLettersToIndex("AA");
            int iColThueSusatDaNhap = HTKKFile.ColumnLettersToIndex("AW");
            HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
            SheetView sview = winFpSpread.Sheets[0];
            HTKKCMCTableInfo tbl_01_TTDB_II = SheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_II);
            // iRowEnd is the last data row of 01_TTDB_II; for example, a start of 30 with 4 rows
            // gives 33. The copy below applies to any row at or above that end, not only to rows
            // of 01_TTDB_II.
            int iRowStart = tbl_01_TTDB_II.Location.DataLocationTemplateRowStart;
            int iRowEnd = iRowStart + tbl_01_TTDB_II.RowsValues.Count - 1;

            // Applies when column G, P, S or V of that row changed.
            if (iRow <= iRowEnd)
                if (iCol == iColHangHoa || iCol == iColDovi || iCol == iColDonGia || iCol == iColThueSuat) winFpSpread.Sheets[0].Cells[(int)iRow - 1, colMaTieuMuc01_1 - 1].Value = winFpSpread.Sheets[0].Cells[(int)iRow - 1, iColThueSusatDaNhap - 1].Value;
            
            // Recomputes sheet 2 totals after every sheet 0 edit. It returns at once when appendix
            // sheet 2 is absent.
            TinhTongTheoTungTinh(winFpSpread, ToKhaiInfo);

            int haveErr = 0;
            // Text starting with three or more dashes is marked pink with message E_122 and turns
            // tab 0 pink. Any other text clears that cell's mark and turns the tab white, so the
            // tab reflects only this cell until the next full validation.
            if (iCol == iColHangHoa)
            {
                string mess_E_122 = HTKKFile.GetMessage(sview, GeneralFunctions.ArrayCellId("E_122"));
                string macode = sview.Cells[(int)iRow - 1, iColHangHoa - 1].Text.Trim();
                if (macode.StartsWith("-----") || macode.StartsWith("---"))
                {
                    HTKKFile.SetNodeBackGroundPink(sview, (int)iRow - 1, iColHangHoa - 1, mess_E_122);
                    haveErr = 2;
                }
                else
                    HTKKFile.RemoveValidate(sview, (int)iRow - 1, iColHangHoa - 1);

                if (haveErr == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
        }



        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[1];

                int iColNgayThang = HTKKFile.ColumnLettersToIndex("H");
                int iColSochungtu = HTKKFile.ColumnLettersToIndex("I");
                int iColMaSoThue = HTKKFile.ColumnLettersToIndex("J");
                int iColTenChuHang = HTKKFile.ColumnLettersToIndex("K");
                int iColToKhaiHQ = HTKKFile.ColumnLettersToIndex("Q");

                // Several names share a letter: iColD2 and iColToKhaiHQ are both Q, iColE2 and
                // iColG2 are both R, iColE1 and iColI are both N, and iColF2 and iColI2 are both
                // S.
                int iColD1 = HTKKFile.ColumnLettersToIndex("L");
                int iColD2 = HTKKFile.ColumnLettersToIndex("Q");

                int iColE1 = HTKKFile.ColumnLettersToIndex("N");
                int iColE2 = HTKKFile.ColumnLettersToIndex("R");

                int iColF1 = HTKKFile.ColumnLettersToIndex("O");
                int iColF2 = HTKKFile.ColumnLettersToIndex("S");

                int iColG = HTKKFile.ColumnLettersToIndex("M");
                int iColG2 = HTKKFile.ColumnLettersToIndex("R");

                int iColI = HTKKFile.ColumnLettersToIndex("N");
                int iColI2 = HTKKFile.ColumnLettersToIndex("S");

                // The first copy uses table 1's data start as its row boundary. The later copies
                // use the table index from DetectIndexOfTable for the 1-based iRow.
                HTKKCMCTableInfo tblInfo_504_05 = ToKhaiInfo.SheetInfos[1].Tables[1];
                int iRowStart_504_05 = tblInfo_504_05.Location.DataLocationTemplateRowStart;
                int idxTable = GeneralFunctions.DetectIndexOfTable(SheetInfo, (int)iRow);
                if (iRow < iRowStart_504_05)
                {
                    if (iCol == iColSochungtu || iCol == iColNgayThang) sView.Cells[(int)iRow - 1, iColD1 - 1].Value = sView.Cells[(int)iRow - 1, iColD2 - 1].Value;
                }

                if (idxTable == 0)
                {
                    if (iCol == iColMaSoThue || iCol == iColTenChuHang || iCol == iColD1)
                        sView.Cells[(int)iRow - 1, iColE1 - 1].Value = sView.Cells[(int)iRow - 1, iColE2 - 1].Value;
                }
                if (idxTable == 0 && (iCol == iColNgayThang || iCol == iColSochungtu || iCol == iColMaSoThue || iCol == iColTenChuHang || iCol == iColD1 || iCol == iColG || iCol == iColE1))
                {
                    sView.Cells[(int)iRow - 1, iColF1 - 1].Value = sView.Cells[(int)iRow - 1, iColF2 - 1].Value;
                }



                if (idxTable == 1)
                {
                    if (iCol == iColSochungtu || iCol == iColNgayThang) sView.Cells[(int)iRow - 1, iColTenChuHang - 1].Value = sView.Cells[(int)iRow - 1, iColToKhaiHQ - 1].Value;
                }

                if (idxTable == 1 && (iCol == iColNgayThang || iCol == iColSochungtu || iCol == iColMaSoThue || iCol == iColTenChuHang))
                {
                    sView.Cells[(int)iRow - 1, iColG - 1].Value = sView.Cells[(int)iRow - 1, iColG2 - 1].Value;
                }
                if (idxTable == 1 && (iCol == iColNgayThang || iCol == iColSochungtu || iCol == iColMaSoThue || iCol == iColTenChuHang || iCol == iColD1 || iCol == iColG))
                {
                    sView.Cells[(int)iRow - 1, iColI - 1].Value = sView.Cells[(int)iRow - 1, iColI2 - 1].Value;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Handles sheet 2 edits. A change in column F rechecks cell locks for the whole form (-1,
        /// -1). A change in K recomputes the CQT cells from the code in S. A change in K or O, or
        /// any edit on row 21, recomputes the totals. Table 1 is reindexed after every edit,
        /// whatever the column.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int iColSTT = HTKKFile.ColumnLettersToIndex("F");
                int iColMaDoanhThu = HTKKFile.ColumnLettersToIndex("G");
                int iColMaSoThue = HTKKFile.ColumnLettersToIndex("J");
                int iColSoVB = HTKKFile.ColumnLettersToIndex("K");
                int iColNgayBan = HTKKFile.ColumnLettersToIndex("S");
                int iColMaTinh = HTKKFile.ColumnLettersToIndex("M");
                int iColMaCQT = HTKKFile.ColumnLettersToIndex("U");
                int iColDoanhthu = HTKKFile.ColumnLettersToIndex("N");
                int iColThue = HTKKFile.ColumnLettersToIndex("V");
                int iColThue2 = HTKKFile.ColumnLettersToIndex("Q");
                int iColMaLoaiThue = HTKKFile.ColumnLettersToIndex("O");
                int iColMa = HTKKFile.ColumnLettersToIndex("G");
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[2];
                SheetView sheetDanhsHD = winFpSpread.Sheets[2];
                
                //Lock/unlock cell
                if (iCol == iColSTT) GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
                if (iCol == iColSoVB)
                {
                    // maPL takes the text in column S of the edited row and is passed, with the
                    // 1-based row and columns M, U, N and V, to ThayDoiCQTTheoTinhDynamic.
                    string maPL = sheetDanhsHD.Cells[(int)iRow - 1, iColNgayBan - 1].Text.Trim();
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic(sheetDanhsHD, maPL, (int)iRow, iColMaTinh, iColMaCQT, iColDoanhthu, iColThue, false);
                }
                // Row 21 is compared with the 1-based iRow, so it matches that fixed sheet row
                // whatever the table layout.
                if (iColSoVB == iCol || iCol == iColMaLoaiThue || iRow == 21)
                {
                    TinhTongTheoTungTinh(winFpSpread, ToKhaiInfo);
                }
                GeneralFunctions.fpSpReindexingTableTemplate(sheetDanhsHD, SheetInfo.Tables[1]);
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reformats sheet 3 money cells only for edits on or below the 1-based row of
        /// cellTenDonViTien. Cell types are saved after every edit. Errors are logged, not
        /// rethrown.
        /// </summary>
        public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                //Thay doi Celltype (neu tiền) cac o trong sheet PL01-4
                if(iRow >= cellTenDonViTien[1] + 1) ThayDoiCellType_PL01_4(winFpSpread, ToKhaiInfo);
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[3], ToKhaiInfo.SheetInfos[3], 3);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        /// <summary>
        /// Validate du lieu tren to khai
        /// </summary>
        #region Validate
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Runs the four sheet validations in order. result is never changed, so the return is
            // true whenever no exception escapes; findings show only as cell marks and tab colors.
            // Validate_2 swallows its own errors, while an exception from Validate_0, 1 or 3 stops
            // the chain and is rethrown. Each validator reads its starting level from levelWarning
            // but does not write it back.
            try
            {
                bool result = true;

                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return result;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
        /// <summary>
        /// Checks sheet 0. It starts from the level stored under key 0 (0 when absent) and forces
        /// level 2 when CheckTinhTheoCQT returns true. It then scans column G of every table for
        /// repeated codes (E_22) and dash-prefixed text (E_122). Level 2 paints tab 0 pink, level 1
        /// yellow, anything else white.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {

                int iColHangHoa = HTKKFile.ColumnLettersToIndex("G");
                SheetView SViewToKhai = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo SheetInfoToKhai = ToKhaiInfo.SheetInfos[0];
                SheetView SViewPL01_1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo SheetInfoPL01_1 = ToKhaiInfo.SheetInfos[1];

                int levelW = 0;
                levelWarning.TryGetValue(0, out levelW);

                bool isTinHInh = false;

                string mess_E_13 = HTKKFile.GetMessage(SViewToKhai, GeneralFunctions.ArrayCellId("E_13"));
                string mess_E_16 = HTKKFile.GetMessage(SViewToKhai, GeneralFunctions.ArrayCellId("E_16"));
                string mess_E_17 = HTKKFile.GetMessage(SViewToKhai, GeneralFunctions.ArrayCellId("E_17"));
                string mess_E_18 = HTKKFile.GetMessage(SViewToKhai, GeneralFunctions.ArrayCellId("E_18"));
                string mess_E_20 = HTKKFile.GetMessage(SViewToKhai, GeneralFunctions.ArrayCellId("E_20"));
                string mess_E_28 = HTKKFile.GetMessage(SViewToKhai, GeneralFunctions.ArrayCellId("E_28"));
                string mess_E_35 = HTKKFile.GetMessage(SViewToKhai, GeneralFunctions.ArrayCellId("E_35"));
                string mess_E_22 = HTKKFile.GetMessage(SViewToKhai, GeneralFunctions.ArrayCellId("E_22"));
                string mess_E_122 = HTKKFile.GetMessage(SViewToKhai, GeneralFunctions.ArrayCellId("E_122"));


                HTKKCMCTTinChungInfo headerNew = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                if (GeneralFunctions.CheckTinhTheoCQT(headerNew.maCQTCapCuc, headerNew.maCQTNoiNop, SViewToKhai, PeriodInfo, cellCt11c, cellCt11cMa, cellCt11b, cellCt11bMa, 
                    cellCt11a, cellCt11aMa, null, cellCt09, cellCt10,true, false)) levelW = 2;


                //validate mã loại hàng hóa đặc biệt
                foreach (HTKKCMCTableInfo tblInfo in SheetInfoToKhai.Tables)
                {
                    int iRowStart = tblInfo.Location.DataLocationTemplateRowStart;
                    // Blank cells are skipped. A value found more than once in the same table
                    // marks this row, and each repeat is marked when the loop reaches it. For
                    // example, codes A, B, A in one table mark rows 1 and 3 but not row 2.
                    for (int i = 0; i < tblInfo.RowsValues.Count; i++)
                    {
                        string value = SViewToKhai.Cells[iRowStart + i - 1, iColHangHoa - 1].Text.Trim();
                        if (string.IsNullOrEmpty(value)) continue;
                        List<int> lsRowSameValue = GeneralFunctions.GetRowIndexInSViewByCompare(SViewToKhai, tblInfo, iColHangHoa, value);
                        if (lsRowSameValue.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(SViewToKhai, iRowStart + i - 1, iColHangHoa - 1, mess_E_22);
                            levelW = 2;
                        }
                        // Text beginning with three or more dashes is flagged, whether or not it
                        // is also a repeat.
                        string valueShort = SViewToKhai.Cells[iRowStart + i - 1, iColHangHoa - 1].Text.Trim();
                        if (valueShort.StartsWith("-----") || valueShort.StartsWith("---"))
                        {
                            HTKKFile.SetNodeBackGroundPink(SViewToKhai, iRowStart + i - 1, iColHangHoa - 1, mess_E_122);
                            levelW = 2;
                        }

                    }
                }
                if (levelW == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelW == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks the date in column E of every table on sheet 1. It returns early, leaving tab 1
        /// unchanged, when the sheet info is null. HaveToValidateRow receives a blank array sized
        /// to the template row with only element 3 set to the E text, so the template needs at
        /// least four cells. Rows it excludes have their mark removed.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {

                int levelW = 0;
                levelWarning.TryGetValue(1, out levelW);

                SheetView SViewPL01_1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo SheetInfoPL01_1 = ToKhaiInfo.SheetInfos[1];
                if (SheetInfoPL01_1 == null) return;

                string mess_E_71 = HTKKFile.GetMessage("0071");
                string mess_E_112 = HTKKFile.GetMessage("0112");
                string mess_E_21 = HTKKFile.GetMessage(SViewPL01_1, GeneralFunctions.ArrayCellId("E_21"));
                string mess_E_24 = HTKKFile.GetMessage(SViewPL01_1, GeneralFunctions.ArrayCellId("E_24"));
                string mess_E_25 = HTKKFile.GetMessage(SViewPL01_1, GeneralFunctions.ArrayCellId("E_25"));
                string mess_E_26 = HTKKFile.GetMessage(SViewPL01_1, GeneralFunctions.ArrayCellId("E_26"));

                //PL01_1
                HTKKCMCTableInfo tbl_PL01_1 = null;
                foreach (HTKKCMCTableInfo tblInfo in SheetInfoPL01_1.Tables)
                {
                    if (tblInfo != null)
                    {
                        int iRowStart = tblInfo.Location.DataLocationTemplateRowStart - 1;
                        string[] row = new string[tblInfo.RowsInfo.Cells.Count];
                        for (int i = 0; i < tblInfo.RowsValues.Count; i++)
                        {
                            row[3] = SViewPL01_1.Cells[iRowStart + i, idxCol_E_PL1].Text;
                            bool isValidateRow = GeneralFunctions.HaveToValidateRow(tblInfo.RowsInfo, row);
                            if (!isValidateRow)
                            {
                                HTKKFile.RemoveValidate(SViewPL01_1, iRowStart + i, idxCol_E_PL1);
                                continue;
                            }
                            // Both sides become month counts (12 * year + month), so the day is
                            // ignored. A period in month 5 of year Y gives 12Y+5. A date in month
                            // 6 of year Y gives 12Y+6 and is flagged E_112, while any day in month
                            // 5 passes. If Nam or Thang does not convert, 0 is used and almost
                            // every date counts as later. Text not matching dd/MM/yyyy gets E_71.
                            if (!string.IsNullOrEmpty(row[3]))
                            {
                                DateTime resut;
                                if (DateTime.TryParseExact(row[3], "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out resut))
                                {
                                    int month_YearTK = 12 * ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) + ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);
                                    int month_Year1 = 12 * resut.Year + resut.Month;

                                    if (month_YearTK < month_Year1)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(SViewPL01_1, iRowStart + i, idxCol_E_PL1, mess_E_112);
                                        levelW = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(SViewPL01_1, iRowStart + i, idxCol_E_PL1);
                                    }
                                }
                                else
                                {
                                    HTKKFile.SetNodeBackGroundPink(SViewPL01_1, iRowStart + i, idxCol_E_PL1, mess_E_71);
                                    levelW = 2;
                                }

                            }

                            else
                            {
                                // An empty date is accepted only on a table's first row; any later
                                // empty row gets E_21.
                                if (i > 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(SViewPL01_1, iRowStart + i, idxCol_E_PL1, mess_E_21);
                                    levelW = 2;
                                }
                            }

                        }
                    }

                }

                if (levelW == 2)
                    SViewPL01_1.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (levelW == 1)
                    SViewPL01_1.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    SViewPL01_1.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks table 0 of sheet 2 row by row: the identifier in J according to the type code in
        /// W, and the code in S against the period and against other rows. All marks from the S
        /// checks go on column K. Unlike the other validators, errors here are only logged, so
        /// isValidDuLieuTK carries on.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {

                int levelW = 0;
                levelWarning.TryGetValue(2, out levelW);

                SheetView sheetDanhSHD = winFpSpread.Sheets[2]; //PL01_2
                HTKKCMCSheetInfo SheetInfo_2 = ToKhaiInfo.SheetInfos[2];
                if (SheetInfo_2 == null) return;

                int iColTypeInvoice = HTKKFile.ColumnLettersToIndex("W");
                int colMaSoThue = HTKKFile.ColumnLettersToIndex("G");
                int colSoCMNDHC = HTKKFile.ColumnLettersToIndex("J");
                int colMaTinh = HTKKFile.ColumnLettersToIndex("S");
                int colMaCQT = HTKKFile.ColumnLettersToIndex("K");
                int colToKhaiKhauTru = HTKKFile.ColumnLettersToIndex("M");
                int colHoTaiXuat = HTKKFile.ColumnLettersToIndex("U");
                int colFrmTaiXuat = HTKKFile.ColumnLettersToIndex("N");
                int colCthTaiXuat = HTKKFile.ColumnLettersToIndex("V");

                string mess_E_84 = HTKKFile.GetMessage(sheetDanhSHD, GeneralFunctions.ArrayCellId("E_84"));
                string mess_E_38 = HTKKFile.GetMessage(sheetDanhSHD, GeneralFunctions.ArrayCellId("E_38"));
                string mess_E_78 = HTKKFile.GetMessage(sheetDanhSHD, GeneralFunctions.ArrayCellId("E_78"));
                string mess_E_76 = HTKKFile.GetMessage(sheetDanhSHD, GeneralFunctions.ArrayCellId("E_76"));
                string mess_E_79 = HTKKFile.GetMessage(sheetDanhSHD, GeneralFunctions.ArrayCellId("E_79"));
                string mess_E_82 = HTKKFile.GetMessage(sheetDanhSHD, GeneralFunctions.ArrayCellId("E_82"));

                HTKKCMCTableInfo tbldonTonKhoBangKhau = SheetInfo_2.Tables[0];

                int iRowStart_donTonKhoBangKhau = tbldonTonKhoBangKhau.Location.DataLocationTemplateRowStart;

                HTKKCMCTTinChungInfo headerNew = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                for (var i = 0; i < tbldonTonKhoBangKhau.RowsValues.Count; i++)
                {
                    string maLoaiNguoiNop = sheetDanhSHD.Cells[iRowStart_donTonKhoBangKhau + i - 1, iColTypeInvoice - 1].Text.Trim();
                    string soCMNDHC = sheetDanhSHD.Cells[iRowStart_donTonKhoBangKhau + i - 1, colSoCMNDHC - 1].Text.Trim();

                    // Type "1": a non-empty J must pass CheckMaSoThue (E_76), and a J value found
                    // more than once in table 0 is flagged E_79.
                    if (maLoaiNguoiNop == "1")
                    {
                        if(!string.IsNullOrEmpty(soCMNDHC) && !ValidateBase.CheckMaSoThue(soCMNDHC))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetDanhSHD, iRowStart_donTonKhoBangKhau + i - 1, colSoCMNDHC - 1, mess_E_76);
                            levelW = 2;
                        }

                        List<int> lsRowSameValue = GeneralFunctions.GetRowIndexInSViewByCompare(sheetDanhSHD, SheetInfo_2.Tables[0], colSoCMNDHC, soCMNDHC);
                        if (lsRowSameValue.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetDanhSHD, iRowStart_donTonKhoBangKhau + i - 1, colSoCMNDHC - 1, mess_E_79);
                            levelW = 2;
                        }
                    }

                    // Type "2": only a non-empty J is checked, with CheckMaSoThue5So (E_82). Other
                    // type codes get no identifier check.
                    if (maLoaiNguoiNop == "2")
                    {
                        if (!string.IsNullOrEmpty(soCMNDHC))
                        {
                            if (!ValidateBase.CheckMaSoThue5So(soCMNDHC))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetDanhSHD, iRowStart_donTonKhoBangKhau + i - 1, colSoCMNDHC - 1, mess_E_82);
                                levelW = 2;
                            }
                        }
                    }

                    // maTinh_CuoiCung appends "00" to the S code, so code 101 becomes 10100. When
                    // PeriodInfo.MaTinh is set, the raw code is compared with it (E_84). Only when
                    // MaTinh is empty and maCQTQuanLy is set is the padded form compared with
                    // maCQTCapCuc (E_38).
                    string maTinhAdd = sheetDanhSHD.Cells[iRowStart_donTonKhoBangKhau + i - 1, colMaTinh - 1].Text.Trim();
                    string maTinh_CuoiCung = maTinhAdd + "00";
                    //check mã tinh k dc trung voi ma tinh cua tk
                    if (!string.IsNullOrEmpty(PeriodInfo.MaTinh))
                    {
                        if (maTinhAdd == PeriodInfo.MaTinh)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetDanhSHD, iRowStart_donTonKhoBangKhau + i - 1, colMaCQT - 1, mess_E_84);
                            levelW = 2;
                        }
                    }
                    else if (!string.IsNullOrEmpty(PeriodInfo.maCQTQuanLy))
                    {
                        if (maTinh_CuoiCung == PeriodInfo.maCQTCapCuc)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetDanhSHD, iRowStart_donTonKhoBangKhau + i - 1, colMaCQT - 1, mess_E_38);
                            levelW = 2;
                        }

                    }

                    // The duplicate count looks for maTinhAdd in column S of the first table. More
                    // than one hit marks every matching row, including this one.
                    List<int> lsRowSameValue2 = GeneralFunctions.GetRowIndexInSViewByCompare(sheetDanhSHD, SheetInfo_2.Tables[0], colMaTinh, maTinhAdd);
                    if (lsRowSameValue2.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetDanhSHD, iRowStart_donTonKhoBangKhau + i - 1, colMaCQT - 1, mess_E_78);
                        levelW = 2;
                    }

                }

                if (levelW == 2)
                    sheetDanhSHD.FpSpread.TabStrip[2].BackColor = Color.Pink;
                else if (levelW == 1)
                    sheetDanhSHD.FpSpread.TabStrip[2].BackColor = Color.Yellow;
                else
                    sheetDanhSHD.FpSpread.TabStrip[2].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks sheet 3. The date at J_21 must be present (E_47) and not after now (E_48). The
        /// total in the tongCong static cell, divided by 1.1 and rounded, must equal column V of
        /// the first row in sheet 0's third table whose AT code is maCaSiNo. A mismatch there is
        /// only a yellow warning (level 1) and never lowers level 2.
        /// </summary>
        public void Validate_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelW = 0;
                levelWarning.TryGetValue(3, out levelW);

                SheetView sheetDanhSHD = winFpSpread.Sheets[3];
                int colC = HTKKFile.ColumnLettersToIndex("B");
                int colF = HTKKFile.ColumnLettersToIndex("F");
                int colL = HTKKFile.ColumnLettersToIndex("L");
                int colO = HTKKFile.ColumnLettersToIndex("O");

                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[3];
                if (SheetInfo == null) return;

                // Message texts are read from column E of the last sheet at fixed zero-based rows.
                SheetView sheetMessage = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1];
                int colMessage = HTKKFile.ColumnLettersToIndex("E");
                string mess_E_47 = sheetMessage.Cells[47, colMessage - 1].Text;
                string mess_E_48 = sheetMessage.Cells[48, colMessage - 1].Text;
                string mess_E_120 = sheetMessage.Cells[120, colMessage - 1].Text;

                //ngay lap phu luc
                string ngayPhuLuc = GeneralFunctions.GetValueCustom(sheetDanhSHD, GeneralFunctions.ArrayCellId("J_21")[1] + 1, GeneralFunctions.ArrayCellId("J_21")[0] + 1, "14");
                if (string.IsNullOrEmpty(ngayPhuLuc))
                {
                    HTKKFile.SetNodeBackGroundPink(sheetDanhSHD, GeneralFunctions.ArrayCellId("J_21")[1], GeneralFunctions.ArrayCellId("j_21")[0], HTKKFile.GetMessage(sheetDanhSHD, GeneralFunctions.ArrayCellId("E_47")));
                    levelW = 2;
                }
                else
                {

                    DateTime resultPhuLuc;
                    HTKKFormater.IsDateTime(ngayPhuLuc, "dd/MM/yyyy", out resultPhuLuc);
                    HTKKFormater.IsDateTime(ngayPhuLuc, "dd/MM/yyyy", out resultPhuLuc);
                    // DateTime.Now includes the time of day, so a date equal to today's date
                    // (midnight) is not later and passes.
                    if (DateTime.Compare(resultPhuLuc, DateTime.Now) > 0) //So sánh 2 ngay
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetDanhSHD, GeneralFunctions.ArrayCellId("J_21")[1], GeneralFunctions.ArrayCellId("J_21")[0], HTKKFile.GetMessage(sheetDanhSHD, GeneralFunctions.ArrayCellId("E_48")));
                        levelW = 2;
                    }
                }

                string pathTongCong = "Pluc_01_TT146/PLPhieuTHDoanhThu/BKDoanhThu/tongCong";
                HTKKCMCCellInfo ColTongThueGTGTBan = SheetInfo.StaticCells.FirstOrDefault(x => x.Path == pathTongCong);
                // The total's earlier background is cleared before each check, so a resolved
                // mismatch loses its yellow mark. A null Value converts to 0.
                HTKKFile.RemoveValidateBackGround(sheetDanhSHD, ColTongThueGTGTBan.CellTemplate.RowIndex - 1, ColTongThueGTGTBan.CellTemplate.ColIndex - 1);
                double ThueGTBanFromSheet = Convert.ToDouble(sheetDanhSHD.Cells[ColTongThueGTGTBan.CellTemplate.RowIndex - 1, ColTongThueGTGTBan.CellTemplate.ColIndex - 1].Value);


                HTKKCMCTableInfo tblBC26TNDN = ToKhaiInfo.SheetInfos[0].Tables[2];
                int iRowStart_C26 = tblBC26TNDN.Location.DataLocationTemplateRowStart;
                int indexCol_Md_AT = HTKKFile.ColumnLettersToIndex("V"); //index cua col  
                int idxColTrongParent_C26 = HTKKFile.ColumnLettersToIndex("AT");
                double tinhValue_C26 = 0;

                // Takes the first row whose AT text equals maCaSiNo. With no such row,
                // tinhValue_C26 stays 0, and any total that does not round to 0 after division by
                // 1.1 is flagged.
                for (var i = 0; i < tblBC26TNDN.RowsValues.Count; i++)
                {
                    string valueCodeUseHD_C26 = winFpSpread.Sheets[0].Cells[iRowStart_C26 + i - 1, idxColTrongParent_C26 - 1].Text;
                    double valueColTinhTong = Convert.ToDouble(winFpSpread.Sheets[0].Cells[iRowStart_C26 + i - 1, indexCol_Md_AT - 1].Value);
                    if (valueCodeUseHD_C26 == maCaSiNo)
                    {
                        tinhValue_C26 = valueColTinhTong;
                        break;
                    }
                }
                // For example, a total of 1,100,000 divided by 1.1 rounds to 1,000,000. Column V
                // holding 1,000,000 passes, while 999,000 triggers E_120. Math.Round without a
                // mode rounds halves to even.
                if (Math.Round(tinhValue_C26, 0) != Math.Round(ThueGTBanFromSheet / 1.1, 0))
                {
                    HTKKFile.SetNodeBackGroundYellow(sheetDanhSHD, ColTongThueGTGTBan.CellTemplate.RowIndex - 1, ColTongThueGTGTBan.CellTemplate.ColIndex - 1, mess_E_120);
                    if (levelW != 2) levelW = 1;
                }


                if (levelW == 2)
                    sheetDanhSHD.FpSpread.TabStrip[3].BackColor = Color.Pink;
                else if (levelW == 1)
                    sheetDanhSHD.FpSpread.TabStrip[3].BackColor = Color.Yellow;
                else
                    sheetDanhSHD.FpSpread.TabStrip[3].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion Validate

        /// <summary>
        /// Lấy danh mục mặt hàng ,dịch vụ chịu thuế Tiêu thụ đặc biệt
        /// </summary>
        #region GetDanhmuc
        public Dictionary<string, string> GetDMThueTieuThuDB(string pathFile)
        {
            // Loads the code-"1" catalog from an XML file of Cell elements. Each Value attribute
            // is split on "###", and a record is kept when field 1 starts with "1" and the last
            // field is "1". Returns the cached map when it already holds entries. Returns null
            // when the file is missing or any step throws, and the caches then stay as they were.
            try
            {
                string pathXML = pathFile;
                if (dicDMThueDBTmp.Count > 0) return dicDMThueDBTmp;
                Dictionary<string, string[]> dicDM = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDMView = new Dictionary<string, string>();

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                if (!File.Exists(pathXML)) return null;
                xmlDoc.Load(pathXML);
                XmlNodeList xmlNList = xmlDoc.GetElementsByTagName("Cell");
                foreach (XmlNode node in xmlNList)
                {
                    string nodeValue = node.Attributes["Value"].Value;
                    // Example: the fields id###1010###Name###unit###65###…###1 give code 1010 and
                    // display "Name (65 %)". The view map gets 1010 -> display, and the full map
                    // gets display -> all fields. Only the first occurrence of a code or display
                    // text is kept. Field 4 is read for every kept record, so a kept value with
                    // fewer than five fields throws and the method returns null.
                    string[] listInfor = Regex.Split(nodeValue, "###");
                    if (listInfor.Length > 2)
                    {
                        if (listInfor[1].StartsWith("1") && listInfor[listInfor.Length - 1] == "1")
                        {
                            string item = listInfor[1];
                            string itemView = listInfor[2].Trim();
                            string taxRate = listInfor[4].Trim();
                            if (!string.IsNullOrEmpty(taxRate))
                            {
                                itemView = itemView + " (" + taxRate + " %)";
                            }
                            if (!dicDMView.ContainsKey(item)) dicDMView.Add(item, itemView);
                            if (!dicDM.ContainsKey(itemView)) dicDM.Add(itemView, listInfor);
                        }
                    }
                }//for

                // Both maps are replaced only after the whole file parsed. An empty result leaves
                // the cache empty, so the next call reads the file again.
                dicDMThueDB = dicDM;
                dicDMThueDBTmp = dicDMView;
                return dicDMView;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Lấy danh mục mặt hàng ,dịch vụ chịu thuế Tiêu thụ đặc biệt
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDBNew(List<HTKKDanhmuc.PathDm> pathDms)
        {
            // Builds the same two code-"1" maps from a list of sources, merging all of them. It
            // returns the cached map when present and null for a null or empty list. A new-style
            // source pairs a serialized config (pathSaveDataFile, or pathSaveInt when that file is
            // missing) with a serialized data file. An old-style source is parsed like
            // GetDMThueTieuThuDB.
            try
            {
                if (dicDMThueDBTmp.Count > 0) return dicDMThueDBTmp;
                CatalogItem itemDm;
                Dictionary<string, string[]> dicDM = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDMView = new Dictionary<string, string>();

                Serializer serializer = new Serializer();
                if (pathDms == null || pathDms.Count == 0)
                {//chua import danh muc moi
                    return null;
                }

                foreach (PathDm item in pathDms)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    // Kiểm tra nếu là danh mục mới thì lấy theo cách lấy danh mục mới, cũ thì lấy và kiểu cũ
                    if (item.dmNew)
                    {
                        // A new-style entry without a data path or pathSaveInt is skipped and does
                        // not fail the call.
                        if (HTKKFormater.isNullString(item.pathDataDm) || HTKKFormater.isNullString(item.pathSaveInt))
                        {
                            continue;
                        }
                        string datadmcf = item.pathSaveDataFile;
                        if (!System.IO.File.Exists(datadmcf)) datadmcf = item.pathSaveInt;
                        string strMain = File.ReadAllText(datadmcf);
                        //danh muc mau
                        dmconfig dmcfMaster = serializer.Deserialize<dmconfig>(strMain);
                        strMain = File.ReadAllText(item.pathDataDm);
                        //danh muc xml
                        danhmuc dmMaster = serializer.Deserialize<danhmuc>(strMain);
                        if (dmMaster != null && dmMaster.items.Count > 0 && dmcfMaster != null && dmcfMaster.dmcfs.Count > 0)
                        {
                            List<CatalogItem> lsItemMaster = dmMaster.items;
                            CatalogConfigEntry dmcfitem = null;
                            // The config entry used is the first whose type equals the data file's
                            // type. With no match, or no cells in it, the whole method returns
                            // null and drops anything gathered from earlier sources in this call.
                            foreach (CatalogConfigEntry dmcfChild in dmcfMaster.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(dmcfChild.type) && dmcfChild.type.Equals(dmMaster.type))
                                {
                                    dmcfitem = dmcfChild;
                                    break;
                                }
                            }
                            if (dmcfitem == null || dmcfitem.cells == null || dmcfitem.cells.Count == 0) return null;
                            for (int i = 0; i < lsItemMaster.Count; i++)
                            {
                                CatalogItem dmItem = lsItemMaster[i];
                                itemDm = dmItem;
                                // An empty active list admits each item whose check converts to
                                // true and whose code starts with "1". Convert.ToBoolean accepts
                                // true or false in any letter case and throws on other text, which
                                // ends the method with null. A non-empty active list admits only
                                // items whose id appears between tildes, such as "~12~", and whose
                                // check is exactly "true".
                                if (HTKKFormater.isNullString(dmcfitem.active))
                                {
                                    if (!HTKKFormater.isNullString(dmItem.check) && Convert.ToBoolean(dmItem.check))
                                    {
                                        if (dmItem.ma.StartsWith("1"))
                                        {
                                            // The record follows the split XML layout (id, code,
                                            // name, unit, rate, "0", "1"), so ChangeComboboxForRow
                                            // reads fields 1, 3 and 4 the same way for either
                                            // source. GetParentDanhMuc receives both maps by ref,
                                            // with macha and all items, before the item itself is
                                            // added.
                                            string[] listInfor = new string[7] { dmItem.id, dmItem.ma, dmItem.ten, dmItem.dvt, dmItem.thuesuat, "0", "1" };
                                            String item2 = listInfor[1];
                                            string itemView = listInfor[2];
                                            if (!string.IsNullOrEmpty(dmItem.thuesuat))
                                            {
                                                itemView = itemView + " (" + dmItem.thuesuat + " %)";
                                            }
                                            GeneralFunctions.GetParentDanhMuc(ref dicDMView, ref dicDM, dmItem.macha, dmMaster.items);
                                            if (!dicDMView.ContainsKey(item2)) dicDMView.Add(item2, itemView);
                                            if (!dicDM.ContainsKey(itemView)) dicDM.Add(itemView, listInfor);
                                        }
                                    }
                                }
                                else
                                {
                                    if (dmcfitem.active.IndexOf("~" + dmItem.id + "~") > -1)
                                    {
                                        if (dmItem.ma.StartsWith("1") && "true".Equals(dmItem.check))
                                        {
                                            string[] listInfor = new string[7] { dmItem.id, dmItem.ma, dmItem.ten, dmItem.dvt, dmItem.thuesuat, "0", "1" };
                                            String item2 = listInfor[1];
                                            string itemView = listInfor[2];
                                            if (!string.IsNullOrEmpty(dmItem.thuesuat))
                                            {
                                                itemView = itemView + " (" + dmItem.thuesuat + " %)";
                                            }
                                            GeneralFunctions.GetParentDanhMuc(ref dicDMView, ref dicDM, dmItem.macha, dmMaster.items);
                                            if (!dicDMView.ContainsKey(item2)) dicDMView.Add(item2, itemView);
                                            if (!dicDM.ContainsKey(itemView)) dicDM.Add(itemView, listInfor);
                                        }
                                    }
                                }
                            }//for

                        }

                    }
                    else
                    {
                        // The fallback to pathSaveIntOld is taken without checking that that file
                        // exists. A failing Load ends the method with null.
                        string pathXML = item.pathSaveDataFileOld;
                        if (!System.IO.File.Exists(pathXML)) pathXML = item.pathSaveIntOld;
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.XmlResolver = null;
                        xmlDoc.Load(pathXML);
                        XmlNodeList xmlNList = xmlDoc.GetElementsByTagName("Cell");
                        foreach (XmlNode node in xmlNList)
                        {
                            string nodeValue = node.Attributes["Value"].Value;
                            string[] listInfor = Regex.Split(nodeValue, "###");
                            if (listInfor.Length > 2)
                            {
                                if (listInfor[1].StartsWith("1") && listInfor[listInfor.Length - 1] == "1")
                                {
                                    string item2 = listInfor[1];
                                    string itemView = listInfor[2].Trim();
                                    string taxRate = listInfor[4].Trim();
                                    if (!string.IsNullOrEmpty(taxRate))
                                    {
                                        itemView = itemView + " (" + taxRate + " %)";
                                    }
                                    if (!dicDMView.ContainsKey(item2)) dicDMView.Add(item2, itemView);
                                    if (!dicDM.ContainsKey(itemView)) dicDM.Add(itemView, listInfor);
                                }
                            }
                        }//for
                    }
                }


                // Both caches are shared with GetDMThueTieuThuDB, so whichever loader fills them
                // first serves later calls of both.
                dicDMThueDB = dicDM;
                dicDMThueDBTmp = dicDMView;
                return dicDMView;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lấy danh mục mặt hàng ,dịch vụ chịu thuế Tiêu thụ đặc biệt
        /// </summary>
        public Dictionary<string, string> GetDichVuThueTieuThuDB(string pathFile)
        {
            // Code-"2" counterpart of GetDMThueTieuThuDB. It keeps records whose field 1 starts
            // with "2", and the display text is the trimmed name with no rate suffix, so
            // dicDichVuThueDB is keyed by the bare name.
            try
            {
                string pathXML = pathFile;
                if (dicDichVuThueDBTmp.Count > 0) return dicDichVuThueDBTmp;
                Dictionary<string, string[]> dicDM = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDMView = new Dictionary<string, string>();

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                if (!File.Exists(pathXML)) return null;
                xmlDoc.Load(pathXML);
                XmlNodeList xmlNList = xmlDoc.GetElementsByTagName("Cell");
                foreach (XmlNode node in xmlNList)
                {
                    string nodeValue = node.Attributes["Value"].Value;
                    string[] listInfor = Regex.Split(nodeValue, "###");
                    if (listInfor.Length > 2)
                    {
                        if (listInfor[1].StartsWith("2") && listInfor[listInfor.Length - 1] == "1")
                        {
                            string item = listInfor[1];
                            string itemView = listInfor[2].Trim();
                            if (!dicDMView.ContainsKey(item)) dicDMView.Add(item, itemView);
                            if (!dicDM.ContainsKey(itemView)) dicDM.Add(itemView, listInfor);
                        }
                    }
                }//for

                // These caches are shared with GetDichVuThueTieuThuDBNew.
                dicDichVuThueDB = dicDM;
                dicDichVuThueDBTmp = dicDMView;
                return dicDMView;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lấy danh mục mặt hàng ,dịch vụ chịu thuế Tiêu thụ đặc biệt
        /// </summary>
        public Dictionary<string, string> GetDichVuThueTieuThuDBNew(List<HTKKDanhmuc.PathDm> pathDms)
        {
            // Code-"2" counterpart of GetDMThueTieuThuDBNew, with the same source handling, config
            // matching and admission rules. The differences: codes must start with "2", and no
            // rate is appended to the name.
            try
            {
                if (dicDichVuThueDBTmp.Count > 0) return dicDichVuThueDBTmp;
                CatalogItem itemDm;
                Dictionary<string, string[]> dicDM = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDMView = new Dictionary<string, string>();

                Serializer serializer = new Serializer();
                if (pathDms == null || pathDms.Count == 0)
                {//chua import danh muc moi
                    return null;
                }

                foreach (PathDm item in pathDms)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    // Kiểm tra nếu là danh mục mới thì lấy theo cách lấy danh mục mới, cũ thì lấy và kiểu cũ
                    if (item.dmNew)
                    {
                        if (HTKKFormater.isNullString(item.pathDataDm) || HTKKFormater.isNullString(item.pathSaveInt))
                        {
                            continue;
                        }
                        string datadmcf = item.pathSaveDataFile;
                        if (!System.IO.File.Exists(datadmcf)) datadmcf = item.pathSaveInt;
                        string strMain = File.ReadAllText(datadmcf);
                        //danh muc mau
                        dmconfig dmcfMaster = serializer.Deserialize<dmconfig>(strMain);
                        strMain = File.ReadAllText(item.pathDataDm);
                        //danh muc xml
                        danhmuc dmMaster = serializer.Deserialize<danhmuc>(strMain);
                        if (dmMaster != null && dmMaster.items.Count > 0 && dmcfMaster != null && dmcfMaster.dmcfs.Count > 0)
                        {
                            List<CatalogItem> lsItemMaster = dmMaster.items;
                            CatalogConfigEntry dmcfitem = null;
                            foreach (CatalogConfigEntry dmcfChild in dmcfMaster.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(dmcfChild.type) && dmcfChild.type.Equals(dmMaster.type))
                                {
                                    dmcfitem = dmcfChild;
                                    break;
                                }
                            }
                            // As in the code-"1" loader, a source without a matching config entry
                            // makes the whole call return null.
                            if (dmcfitem == null || dmcfitem.cells == null || dmcfitem.cells.Count == 0) return null;
                            for (int i = 0; i < lsItemMaster.Count; i++)
                            {
                                CatalogItem dmItem = lsItemMaster[i];
                                itemDm = dmItem;
                                if (HTKKFormater.isNullString(dmcfitem.active))
                                {
                                    if (!HTKKFormater.isNullString(dmItem.check) && Convert.ToBoolean(dmItem.check))
                                    {
                                        if (dmItem.ma.StartsWith("2"))
                                        {
                                            string[] listInfor = new string[7] { dmItem.id, dmItem.ma, dmItem.ten, dmItem.dvt, dmItem.thuesuat, "0", "1" };
                                            String item2 = listInfor[1];
                                            string itemView = listInfor[2];
                                            GeneralFunctions.GetParentDanhMuc(ref dicDMView, ref dicDM, dmItem.macha, dmMaster.items);
                                            if (!dicDMView.ContainsKey(item2)) dicDMView.Add(item2, itemView);
                                            if (!dicDM.ContainsKey(itemView)) dicDM.Add(itemView, listInfor);
                                        }
                                    }
                                }
                                else
                                {
                                    if (dmcfitem.active.IndexOf("~" + dmItem.id + "~") > -1)
                                    {
                                        if (dmItem.ma.StartsWith("2") && "true".Equals(dmItem.check))
                                        {
                                            string[] listInfor = new string[7] { dmItem.id, dmItem.ma, dmItem.ten, dmItem.dvt, dmItem.thuesuat, "0", "1" };
                                            String item2 = listInfor[1];
                                            string itemView = listInfor[2];
                                            GeneralFunctions.GetParentDanhMuc(ref dicDMView, ref dicDM, dmItem.macha, dmMaster.items);
                                            if (!dicDMView.ContainsKey(item2)) dicDMView.Add(item2, itemView);
                                            if (!dicDM.ContainsKey(itemView)) dicDM.Add(itemView, listInfor);
                                        }
                                    }
                                }
                            }//for

                        }

                    }
                    else
                    {
                        string pathXML = item.pathSaveDataFileOld;
                        if (!System.IO.File.Exists(pathXML)) pathXML = item.pathSaveIntOld;
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.XmlResolver = null;
                        xmlDoc.Load(pathXML);
                        XmlNodeList xmlNList = xmlDoc.GetElementsByTagName("Cell");
                        foreach (XmlNode node in xmlNList)
                        {
                            string nodeValue = node.Attributes["Value"].Value;
                            string[] listInfor = Regex.Split(nodeValue, "###");
                            if (listInfor.Length > 2)
                            {
                                if (listInfor[1].StartsWith("2") && listInfor[listInfor.Length - 1] == "1")
                                {
                                    string item2 = listInfor[1];
                                    string itemView = listInfor[2].Trim();
                                    if (!dicDMView.ContainsKey(item2)) dicDMView.Add(item2, itemView);
                                    if (!dicDM.ContainsKey(itemView)) dicDM.Add(itemView, listInfor);
                                }
                            }
                        }//for
                    }
                }


                dicDichVuThueDB = dicDM;
                dicDichVuThueDBTmp = dicDMView;
                return dicDMView;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lấy danh mục đơn vị tính
        /// </summary>
        /// <param name="pathFile"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDMTTDBDonVi(string pathFile)
        {
            // Reads each Item element's lowercase value attribute into a map keyed by position
            // ("1" for the first). The result is cached once non-empty. The file's existence is
            // not checked, so a missing file or an Item without value is logged and null is
            // returned.
            try
            {
                if (dicDMDonVi.Count > 0) return dicDMDonVi;
                Dictionary<string, string> dicDMView = new Dictionary<string, string>();

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(pathFile);
                XmlNodeList xmlNList = xmlDoc.GetElementsByTagName("Item");
                int i = 0;
                foreach (XmlNode node in xmlNList)
                {
                    string nodeValue = node.Attributes["value"].Value;
                    i++;
                    dicDMView.Add("" + i, nodeValue);

                }//for

                dicDMDonVi = dicDMView;
                return dicDMView;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lấy danh mục số xổ điện toán
        /// </summary>
        public Dictionary<string, string> GetDMSoXoDienToan()
        {
            // Loads the XoSoDienToan catalog from a fixed file under FOLDER_DM straight into both
            // fields, keeping items whose Value splits into at least three "###" fields. A
            // repeated field-0 key makes Add throw, and the method logs and returns null. Entries
            // added before that point stay, and because the display map is then non-empty, later
            // calls return it as it is.
            try
            {
                if (dicDanhMucSoXoDienToanTmp.Count > 0) return dicDanhMucSoXoDienToanTmp;
                string pathXML = FOLDER_DM + @"\Catalogue_DM_XoSoDienToan.xml";
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(pathXML);
                XmlNodeList xmlNList = xmlDoc.GetElementsByTagName("Item");
                foreach (XmlNode node in xmlNList)
                {
                    string nodeValue = node.Attributes["Value"].Value;
                    string[] listInfor = Regex.Split(nodeValue, "###");
                    if (listInfor.Length > 2)
                    {
                        string item = listInfor[0];
                        string itemView = listInfor[1].Trim();
                        // lsItem takes every field in order, so the stored array holds the same
                        // values as listInfor.
                        List<string> lsItem = new List<string>();
                        for (int i = 0; i < listInfor.Count(); i++)
                        {
                            lsItem.Add(listInfor[i]);
                        }
                        dicDanhMucSoXoDienToan.Add(item, lsItem.ToArray());
                        if (!dicDanhMucSoXoDienToanTmp.ContainsKey(item)) dicDanhMucSoXoDienToanTmp.Add(item, itemView);
                    }
                }
                return dicDanhMucSoXoDienToanTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        #endregion GetDanhmuc


        #region Other
        /// <summary>
        /// Refreshes derived cells after an XML import. The first block reruns ChangeComboboxForRow
        /// on column G of every sheet 0 data row, so imported text fills its dependent cells and
        /// text missing from the loaded catalogs is cleared. It then reformats and saves the sheet
        /// 3 cell types. Each block has its own catch, so a failure in the first does not skip the
        /// second.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int iColMaMatHang = HTKKFile.ColumnLettersToIndex("G");
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                for (int i = 0; i < SheetInfo.Tables.Count; i++)
                {
                    HTKKCMCTableInfo tblInfo = SheetInfo.Tables[i];
                    int iRowStart = tblInfo.Location.DataLocationTemplateRowStart;
                    for (int j = 0; j < tblInfo.RowsValues.Count; j++)
                    {
                        ChangeComboboxForRow(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRowStart + j, iColMaMatHang);
                    }
                }

                //Thay doi Celltype (neu tiền) cac o trong sheet PL01-4
                ThayDoiCellType_PL01_4(winFpSpread, ToKhaiInfo);
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[3], ToKhaiInfo.SheetInfos[3], 3);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }

            try
            {
                int iColma = HTKKFile.ColumnLettersToIndex("F");
                int iColHTTX = HTKKFile.ColumnLettersToIndex("W");
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[2];
                if (SheetInfo != null)
                {
                    SheetView sViewChungTu = winFpSpread.Sheets[2];

                    HTKKCMCTableInfo tbl503 = SheetInfo.Tables[0];
                    int rowStart_503 = tbl503.Location.DataLocationTemplateRowStart;

                    // GetDMFromCombobox reads the list of the column F combobox on the first data
                    // row. Each row's W text is then looked up: a hit writes the mapped value into
                    // F, and a miss clears F.
                    Dictionary<string, string> dkNDanhMuc = GeneralFunctions.GetDMFromCombobox(sViewChungTu, rowStart_503, iColma);
                    for (int i = 0; i < tbl503.RowsValues.Count; i++)
                    {
                        string HTTX = sViewChungTu.Cells[rowStart_503 + i - 1, iColHTTX - 1].Text.Trim();
                        if (dkNDanhMuc.ContainsKey(HTTX))
                        {
                            sViewChungTu.Cells[rowStart_503 + i - 1, iColma - 1].Text = dkNDanhMuc[HTTX];
                        }
                        else sViewChungTu.Cells[rowStart_503 + i - 1, iColma - 1].Text = "";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Khi thay doi phu luc/clear data/delete file xml
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Recomputes the appendix flags and cell locks after appendices change. It reads
            // _ToKhaiInfo rather than its ToKhaiInfo argument, so AutoBindData_0 must already have
            // run on this instance.
            try
            {
                winFpSpread.Sheets[0].Cells[cellPhuLuc1[1], cellPhuLuc1[0]].Value = _ToKhaiInfo.SheetInfos[1] != null ? 1 : 0;
                winFpSpread.Sheets[0].Cells[cellPhuLuc2[1], cellPhuLuc2[0]].Value = _ToKhaiInfo.SheetInfos[2] != null ? 1 : 0; ;

                GeneralFunctions.checkLockUnLockCells(_ToKhaiInfo, winFpSpread, -1, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {

            try
            {
                // Performs the same steps as ClearData_1 whatever actionType is passed, with the
                // same dependence on _ToKhaiInfo.
                winFpSpread.Sheets[0].Cells[cellPhuLuc1[1], cellPhuLuc1[0]].Value = _ToKhaiInfo.SheetInfos[1] != null ? 1 : 0;
                winFpSpread.Sheets[0].Cells[cellPhuLuc2[1], cellPhuLuc2[0]].Value = _ToKhaiInfo.SheetInfos[2] != null ? 1 : 0; ;

                GeneralFunctions.checkLockUnLockCells(_ToKhaiInfo, winFpSpread, -1, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        #endregion


        #region UpdateFormular
        /// <summary>
        /// Tính toán và update lại các giá trị trong Sheet
        /// Condition: Theo yêu cầu của từng tờ khai
        /// </summary>
        #region updateFormular

        public bool UpdateFormula_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // The sheet 2 formula update is the TinhTongTheoTungTinh recomputation; the method
            // returns true whenever that call does not throw.
            TinhTongTheoTungTinh(winFpSpread, ToKhaiInfo);
            return true;
        }
        public bool UpdateFormula_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Sheet 3 has nothing to recompute here.
            return true;
        }
        #endregion updateFormular
        #endregion
        #region Private function

        /// <summary>
        /// Acts only for TieuMuc "03". It loads the XoSoDienToan catalog and puts a combobox built
        /// from the field-0-to-name map on column G of each 01_TTDB_II data row. It then calls
        /// LockUnLockCol(true, true) on every template column of every row in the other sheet 0
        /// tables. Any other value changes nothing, including locks left by an earlier call.
        /// </summary>
        public void NeuChonXoSoDienToan(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
            int iCol = HTKKFile.ColumnLettersToIndex("G");
            List<HTKKCMCTableInfo> lsTblnfo = ToKhaiInfo.SheetInfos[0].Tables;
            string t11t = PeriodInfo.TieuMucHachToanVal;
            if (t11t == "03")
            {
                // The return value is ignored, because the loader fills dicDanhMucSoXoDienToanTmp,
                // which the loop below reads. If loading fails, that map may be empty or partial.
                GetDMSoXoDienToan();
                HTKKCMCTableInfo tblInfo = lsTblnfo.FirstOrDefault(x => x.TableName == "01_TTDB_II");
                int iRowStart = tblInfo.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < tblInfo.RowsValues.Count; i++)
                {
                    GeneralFunctions.InsertCombobox(sView, iRowStart + i, iCol, dicDanhMucSoXoDienToanTmp,false);
                }
                //lock cac combobox
                foreach (HTKKCMCTableInfo tblInfoT5 in lsTblnfo)
                {
                    if (tblInfoT5.TableName == "01_TTDB_II") continue;
                    int iRowStart01_2 = tblInfoT5.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < tblInfoT5.RowsValues.Count; i++)
                    {
                        foreach (HTKKCMCTableCellInfo col in tblInfoT5.RowsInfo.Cells)
                        {
                            GeneralFunctions.LockUnLockCol(sView, iRowStart01_2 + i, col.CellTemplate.ColIndex, true, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing without appendix sheet 2. Otherwise it passes table 0 and table 1 of that
        /// sheet to TongCongTheoTungTinh, with columns S and K, G, and Q as the extra check column,
        /// then reindexes every table of the sheet.
        /// </summary>
        public void TinhTongTheoTungTinh(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[2];
            if (SheetInfo == null) return;
            SheetView SheetViewData = winFpSpread.Sheets[2];
            int idxColMaSoThue = HTKKFile.ColumnLettersToIndex("K");
            int idxColRowTax = HTKKFile.ColumnLettersToIndex("S");
            int colindexExcel_AX = HTKKFile.ColumnLettersToIndex("Q");
            int colIndexAY = HTKKFile.ColumnLettersToIndex("O");
            int colindexexcelF = HTKKFile.ColumnLettersToIndex("G");

            Dictionary<int, int> dicCheckCol = new Dictionary<int, int>();

            //Ap Them cot can check
            dicCheckCol.Add(colindexExcel_AX, colindexExcel_AX);

            GeneralFunctions.TongCongTheoTungTinh(SheetInfo, SheetViewData, SheetInfo.Tables[0], idxColRowTax, idxColMaSoThue, SheetViewData, SheetInfo.Tables[1], 1, idxColRowTax, colindexexcelF, dicCheckCol);
            foreach (HTKKCMCTableInfo tbl in SheetInfo.Tables) GeneralFunctions.fpSpReindexingTableTemplate(SheetViewData, tbl);

            
        }

        /// <summary>
        /// Copies the named template from the excel folder under INTERFACE_TEMPLATES into the temp
        /// folder, overwriting an earlier copy, and opens the copy rather than the template. Any
        /// failure, such as a missing template or a copy still open and locked, is logged and shown
        /// as message 0433.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // Path.GetTempPath ends with a directory separator, so plain concatenation forms
                // the file path.
                string destFile = Path.GetTempPath() + sFileName;

                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName, destFile, true);
                Process.Start(destFile);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                frmMessage f = new frmMessage("0433", "3", "", "Thông báo");
                f.ShowDialog();
            }
        }
        #endregion Private function

        #region popup form
        /// <summary>
        /// Fills the cells that depend on the text in column G of sheet 0, choosing the catalog by
        /// table. Rows from 01_TTDB_I_1 to 01_TTDB_I_2 use dicDMThueDB. Rows of 01_TTDB_II use
        /// dicDichVuThueDB, or the XoSoDienToan catalog for TieuMuc "03". Rows from 01_TTDB_III_A
        /// to 01_TTDB_III_C use dicDMThueDB with only code and unit. Lookups are by display text,
        /// so the catalogs must be loaded first; otherwise any non-empty text counts as unknown.
        /// Errors are logged only.
        /// </summary>
        public void ChangeComboboxForRow(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                int iColHangHoa = HTKKFile.ColumnLettersToIndex("G");
                if (iCol != iColHangHoa) return;

                int iCol06 = HTKKFile.ColumnLettersToIndex("AT");
                int iColHDV = HTKKFile.ColumnLettersToIndex("P");
                int iColDGia = HTKKFile.ColumnLettersToIndex("AD");
                int iColCkhau = HTKKFile.ColumnLettersToIndex("AY");
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tbl_01_TTDB_I_1 = SheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_I_1);
                HTKKCMCTableInfo tbl_01_TTDB_I_2 = SheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_I_2);
                HTKKCMCTableInfo tbl_01_TTDB_II = SheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_II);
                HTKKCMCTableInfo tbl_01_TTDB_III_A = SheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_III_A);
                HTKKCMCTableInfo tbl_01_TTDB_III_B = SheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_III_B);
                HTKKCMCTableInfo tbl_01_TTDB_III_C = SheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_III_C);

                // Each range runs from a table's first data row to its last; for example, a start
                // of 20 with 3 rows gives 20 to 22. Each test spans from the first named table's
                // start to the last one's end, so rows lying between them also match.
                int iRowStart_I_1 = tbl_01_TTDB_I_1.Location.DataLocationTemplateRowStart;
                int iRowEnd_I_1 = iRowStart_I_1 + tbl_01_TTDB_I_1.RowsValues.Count - 1;
                int iRowStart_I_2 = tbl_01_TTDB_I_2.Location.DataLocationTemplateRowStart;
                int iRowEnd_I_2 = iRowStart_I_2 + tbl_01_TTDB_I_2.RowsValues.Count - 1;
                int iRowStart_II = tbl_01_TTDB_II.Location.DataLocationTemplateRowStart;
                int iRowEnd_II = iRowStart_II + tbl_01_TTDB_II.RowsValues.Count - 1;
                int iRowStart_III_A = tbl_01_TTDB_III_A.Location.DataLocationTemplateRowStart;
                int iRowEnd_III_A = iRowStart_III_A + tbl_01_TTDB_III_A.RowsValues.Count - 1;
                int iRowStart_III_B = tbl_01_TTDB_III_B.Location.DataLocationTemplateRowStart;
                int iRowEnd_III_B = iRowStart_III_B + tbl_01_TTDB_III_B.RowsValues.Count - 1;
                int iRowStart_III_C = tbl_01_TTDB_III_C.Location.DataLocationTemplateRowStart;
                int iRowEnd_III_C = iRowStart_III_C + tbl_01_TTDB_III_C.RowsValues.Count - 1;

                if (iRow >= iRowStart_I_1 && iRow <= iRowEnd_I_2)
                {
                    string _item2 = sView.Cells[(int)iRow - 1, iColHangHoa - 1].Text.Trim();
                    sView.Cells[(int)iRow - 1, iCol06 - 1].Text = "";
                    // Empty text resets the code and unit, locks the unit cell and zeroes the
                    // rate. Unknown text clears the goods text, unit, rate and AY cells, then
                    // returns. Known text sets the code from field 1, unlocks the unit cell and
                    // fills it from field 3, sets the rate from field 4 as a number, and sets AY
                    // from GetMaTieuMucByMaHH on the code.
                    if (HTKKFormater.isNullString(_item2))
                    {
                        sView.Cells[(int)iRow - 1, iCol06 - 1].ResetValue();
                        sView.Cells[(int)iRow - 1, iColHDV - 1].ResetValue();
                        sView.Cells[(int)iRow - 1, iColHDV - 1].Locked = true;
                        sView.Cells[(int)iRow - 1, iColDGia - 1].Value = 0;
                    }
                    else
                    {
                        // Kiểm tra xem mã này có trong danh mục không
                        if (!dicDMThueDB.ContainsKey(_item2))
                        {
                            sView.Cells[(int)iRow - 1, iColHangHoa - 1].Text = "";
                            sView.Cells[(int)iRow - 1, iColHDV - 1].Text = "";
                            sView.Cells[(int)iRow - 1, iColDGia - 1].Value = 0;
                            sView.Cells[(int)iRow - 1, iColCkhau - 1].Value = "";
                            return;
                        }
                        string[] _Value3 = dicDMThueDB[_item2];
                        sView.Cells[(int)iRow - 1, iCol06 - 1].Text = _Value3[1];
                        sView.Cells[(int)iRow - 1, iColHDV - 1].Locked = false;
                        sView.Cells[(int)iRow - 1, iColHDV - 1].Value = _Value3[3];
                        sView.Cells[(int)iRow - 1, iColDGia - 1].Value = ConvertHelpers.ConvertToDouble(_Value3[4]);
                        string maThue = GeneralFunctions.GetMaTieuMucByMaHH(_Value3[1], "TTDB");
                        sView.Cells[(int)iRow - 1, iColCkhau - 1].Value = maThue;
                    }
                }
                else if (iRow >= iRowStart_II && iRow <= iRowEnd_II)
                {
                    string itemName = sView.Cells[(int)iRow - 1, iColHangHoa - 1].Text;
                    sView.Cells[(int)iRow - 1, iCol06 - 1].Value = "";
                    if (HTKKFormater.isNullString(itemName))
                    {
                        sView.Cells[(int)iRow - 1, iCol06 - 1].ResetValue();
                        sView.Cells[(int)iRow - 1, iColDGia - 1].Value = 0;
                    }
                    else
                    {
                        string tieuMuc = PeriodInfo.TieuMucHachToanVal;
                        // Outside TieuMuc "03", these rows work like the rows above but leave the
                        // unit cell alone.
                        if (tieuMuc != "03")
                        {
                            if (!dicDichVuThueDB.ContainsKey(itemName))
                            {
                                sView.Cells[(int)iRow - 1, iColHangHoa - 1].Text = "";
                                sView.Cells[(int)iRow - 1, iColDGia - 1].Value = 0;
                                sView.Cells[(int)iRow - 1, iColCkhau - 1].Value = "";
                                return;
                            }
                            string[] _Value3 = dicDichVuThueDB[itemName];
                            sView.Cells[(int)iRow - 1, iCol06 - 1].Value = _Value3[1];
                            sView.Cells[(int)iRow - 1, iColDGia - 1].Value = ConvertHelpers.ConvertToDouble(_Value3[4]);
                            string maThue = GeneralFunctions.GetMaTieuMucByMaHH(_Value3[1], "TTDB");
                            sView.Cells[(int)iRow - 1, iColCkhau - 1].Value = maThue;
                        }
                        else
                        {
                            // FirstOrDefault on a dictionary yields a pair with a null Value when
                            // nothing matches, which the next test catches. In that case the G
                            // text is kept while unit, rate and AY are cleared. A match gives the
                            // code from field 0, the rate from field 2 and the unit from field 3.
                            KeyValuePair<string, string[]> soXo = dicDanhMucSoXoDienToan.FirstOrDefault(x => x.Value[1] == itemName);
                            if (soXo.Value == null || soXo.Value.Count() == 0)
                            {
                                sView.Cells[(int)iRow - 1, iColHDV - 1].Value = "";
                                sView.Cells[(int)iRow - 1, iColDGia - 1].Value = 0;
                                sView.Cells[(int)iRow - 1, iColCkhau - 1].Value = "";
                                return;
                            }
                            string[] _Value3 = soXo.Value;
                            sView.Cells[(int)iRow - 1, iCol06 - 1].Value = _Value3[0];
                            sView.Cells[(int)iRow - 1, iColHDV - 1].Value = _Value3[3];
                            sView.Cells[(int)iRow - 1, iColDGia - 1].Value = ConvertHelpers.ConvertToDouble(_Value3[2]);
                            string maThue = GeneralFunctions.GetMaTieuMucByMaHH(_Value3[0], "TTDB");
                            sView.Cells[(int)iRow - 1, iColCkhau - 1].Value = maThue;
                        }
                    }
                }
                else if (iRow >= iRowStart_III_A && iRow <= iRowEnd_III_C)
                {
                    // These rows set only code and unit. Unknown text clears the goods text and
                    // unit and leaves the rate alone.
                    string _item2 = sView.Cells[(int)iRow - 1, iColHangHoa - 1].Text.Trim();
                    sView.Cells[(int)iRow - 1, iCol06 - 1].Text = "";
                    if (HTKKFormater.isNullString(_item2))
                    {
                        sView.Cells[(int)iRow - 1, iCol06 - 1].ResetValue();
                    }
                    else
                    {
                        if (!dicDMThueDB.ContainsKey(_item2))
                        {
                            sView.Cells[(int)iRow - 1, iColHangHoa - 1].Text = "";
                            sView.Cells[(int)iRow - 1, iColHDV - 1].Value = "";
                            return;
                        }
                        string[] _Value3 = dicDMThueDB[_item2];
                        sView.Cells[(int)iRow - 1, iCol06 - 1].Text = _Value3[1];
                        sView.Cells[(int)iRow - 1, iColHDV - 1].Value = _Value3[3];
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion popup form
        /// <summary>
        /// Re-creates sheet 3 number cells with a format chosen by the currency code at the R_27
        /// position of that sheet. This covers column L of each table 0 row, the tongCong total and
        /// the doiChieuChenhLech cell. An empty or VND code gives format "0" and turns values into
        /// Int32; any other code gives DEFAULT_LOAI_TIEN_KHAC and keeps decimals. Exceptions
        /// propagate to the callers, which log them.
        /// </summary>
        public void ThayDoiCellType_PL01_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[3];
            SheetView SheetViewData = winFpSpread.Sheets[3];

            HTKKCMCTableInfo tbl = SheetInfo.Tables[0];
            int iRowStart_PL01_4 = tbl.Location.DataLocationTemplateRowStart;
            string codeDT = SheetViewData.Cells[cellMaDonViTien[1], cellMaDonViTien[0]].Text.Trim(); ;
            for (int i = 0; i < tbl.RowsValues.Count; i++)
            {
                // InsertNumberCell takes 1-based positions while Cells is zero-based, hence the -1
                // only on reads. The validation comes from the table's third template cell. A null
                // Value converts to 0.
                double dtlTemp_PL01_4 = Convert.ToDouble(SheetViewData.Cells[iRowStart_PL01_4 + i - 1, colL_PL01_4 - 1].Value);
                HTKKCMCValidate validateDtlChinhLech_PL01_4 = SheetInfo.Tables[0].RowsInfo.Cells[2].Validate;
                GeneralFunctions.InsertNumberCell(SheetViewData, iRowStart_PL01_4 + i, colL_PL01_4, dtlTemp_PL01_4.ToString(), validateDtlChinhLech_PL01_4, codeDT == "" || codeDT == maDonViTienVND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                
                // Convert.ToInt32 rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4. A
                // value outside the Int32 range throws OverflowException, which stops the method.
                if (codeDT == maDonViTienVND)
                {
                    SheetViewData.Cells[iRowStart_PL01_4 + i - 1, colL_PL01_4 - 1].Value = Convert.ToInt32(SheetViewData.Cells[iRowStart_PL01_4 + i - 1, colL_PL01_4 - 1].Value);
                }
            }
            //ben ngoai
            string pathTong = "Pluc_01_TT146/PLPhieuTHDoanhThu/BKDoanhThu/tongCong";
            // Static cells are found by XML path. FirstOrDefault returns null when the path is
            // absent, and the next line then throws.
            HTKKCMCCellInfo ThueTong = SheetInfo.StaticCells.FirstOrDefault(x => x.Path == pathTong);
            double curDTLMuaTemp = Convert.ToDouble(SheetViewData.Cells[ThueTong.CellTemplate.RowIndex -1, ThueTong.CellTemplate.ColIndex-1].Value);
            HTKKCMCValidate CurValidateDTLMua = ThueTong.Validate;
            GeneralFunctions.InsertNumberCell(SheetViewData, ThueTong.CellTemplate.RowIndex, ThueTong.CellTemplate.ColIndex, curDTLMuaTemp.ToString(), CurValidateDTLMua, codeDT == "" || codeDT == maDonViTienVND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
            //lam tron
            if (codeDT == maDonViTienVND)
            {
                SheetViewData.Cells[ThueTong.CellTemplate.RowIndex - 1, ThueTong.CellTemplate.ColIndex - 1].Value = Convert.ToInt32(SheetViewData.Cells[ThueTong.CellTemplate.RowIndex - 1, ThueTong.CellTemplate.ColIndex - 1].Value);
            }
            //ban chenh lech
            string pathChenhLenh = "Pluc_01_TT146/PLPhieuTHDoanhThu/BKDoanhThu/doiChieuChenhLech";
            // The doiChieuChenhLech cell gets the same format choice and VND conversion as the
            // total above.
            HTKKCMCCellInfo ThueChenhLech = SheetInfo.StaticCells.FirstOrDefault(x => x.Path == pathChenhLenh);
            double curChenhLenhTemp = Convert.ToDouble(SheetViewData.Cells[ThueChenhLech.CellTemplate.RowIndex - 1, ThueChenhLech.CellTemplate.ColIndex - 1].Value);
            HTKKCMCValidate CurValidateChenhLech = ThueChenhLech.Validate;
            GeneralFunctions.InsertNumberCell(SheetViewData, ThueChenhLech.CellTemplate.RowIndex, ThueChenhLech.CellTemplate.ColIndex, curChenhLenhTemp.ToString(), CurValidateChenhLech, codeDT == "" || codeDT == maDonViTienVND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
            //lam tron
            if (codeDT == maDonViTienVND)
            {
                SheetViewData.Cells[ThueChenhLech.CellTemplate.RowIndex - 1, ThueChenhLech.CellTemplate.ColIndex - 1].Value = Convert.ToInt32(SheetViewData.Cells[ThueChenhLech.CellTemplate.RowIndex - 1, ThueChenhLech.CellTemplate.ColIndex - 1].Value);
            }
        }
    }
}
