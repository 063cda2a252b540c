/*
 * Drives a two-sheet spreadsheet form held in an FpSpread. Sheet 0 is the main page and sheet 1
 * holds a table of rows. Each method reads and writes cells through ids such as "AV_66", which are
 * turned into column/row pairs. AutoBindData_0 and AutoBindData_1 fill in defaults, lock cells and
 * format money cells for the chosen currency code, then record cell states with
 * SaveAllCellTypeOfSheet. CellChange_0, CellChange_1 and ButtonClick_0 react to edits and clicks:
 * they rebuild formulas, copy column AV formulas into column AB on sheet 1, and keep the ct08/ct09
 * checkboxes opposite. isValidDuLieuTK runs Validate_0 and Validate_1, which mark bad cells pink
 * and colour each tab, and the tab colours then decide the result; every method logs any exception
 * under its own name and rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TAX.HTKK.Utilities;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread.CellType;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no state besides the cell id strings, which this class never reassigns; every method
    /// receives the spread and the form info as arguments.
    /// </summary>
    public class Form01Tt80Declaration
    {
        #region Khai bao cac hang so
        /// <summary>
        /// Ids are written as column letters, an underscore and the row number used by the formulas
        /// below, so AV_62 in the format lists names the same cell as AV62 in the ct35 formula.
        /// </summary>
        string cellId_O30 = "O_30";
        string cellId_P30 = "P_30";
        string cellId_Q30 = "Q_30";
        string cellId_AF23 = "AF_23";

        /// <summary>
        /// ct08 and ct09 are checkboxes that ButtonClick_0 keeps opposite. ct10 is a date cell that
        /// is editable only while ct09 is ticked. Validate_0 requires exactly one of the two ct20
        /// boxes to be ticked whenever an agent tax id is present.
        /// </summary>
        string cellId_ct08 = "Y_28";
        string cellId_ct09 = "AS_28";
        string cellId_ct20_donvi = "S_49";
        string cellId_ct20_daily = "AC_49";
        string cellId_ct10 = "AM_29";
        string cellId_ct38 = "AV_69";
        string cellId_PL1_ct9 = "K_19";

        /// <summary>
        /// The E cells on each sheet hold message texts that the validations read with
        /// HTKKFile.GetMessage and attach to the cells they paint pink.
        /// </summary>
        string cellId_E13 = "E_13";
        string cellId_E19 = "E_19";
        string cellId_E25 = "E_25";
        string cellId_E28 = "E_28";
        string cellId_E29 = "E_29";
        string cellId_E31 = "E_31";

        /// <summary>
        /// Each id property parses its string again on every access. Callers index the result as
        /// [1] for the row and [0] for the column of Cells, both zero-based, which is why the
        /// change handlers add 1 before comparing with iRow and iCol.
        /// </summary>
        private int[] CellId_O30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_O30); }
        }
        private int[] CellId_P30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_P30); }
        }
        private int[] CellId_Q30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_Q30); }
        }
        private int[] CellId_X31
        {
            get { return GeneralFunctions.ArrayCellId("X_31"); }
        }
        private int[] CellId_AF23
        {
            get { return GeneralFunctions.ArrayCellId(cellId_AF23); }
        }
        private int[] CellId_ct08
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct08); }
        }
        private int[] CellId_ct09
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct09); }
        }
        private int[] CellId_ct20_donvi
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct20_donvi); }
        }
        private int[] CellId_ct20_daily
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct20_daily); }
        }
        private int[] CellId_ct10
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct10); }
        }
        /// <summary>
        /// AV_66 holds the formula result the user sees, and BG_66 in the same row is the reference
        /// value that Validate_0 requires AV_66 to match within a tolerance; AV_68 and BG_68 pair
        /// up the same way for ct37.
        /// </summary>
        private int[] CellId_ct35//Thuế phát sinh trong kỳ
        {
            get { return GeneralFunctions.ArrayCellId("AV_66"); }
        }
        private int[] CellId_ct35_CThuc//Thuế phát sinh trong kỳ Tính theo CT
        {
            get { return GeneralFunctions.ArrayCellId("BG_66"); }
        }
        private int[] CellId_ct37//Thuế TNDN Phải nộp (66-67) Quý
        {
            get { return GeneralFunctions.ArrayCellId("AV_68"); }
        }
        private int[] CellId_ct37_CThuc//Thuế TNDN Phải nộp (66-67)  Quý Tính theo CT
        {
            get { return GeneralFunctions.ArrayCellId("BG_68"); }
        }
        private int[] CellId_ct38
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct38); }
        }
        /// <summary>
        /// P_54 shows the currency name and BG_54 holds its code. Every formatting and rounding
        /// decision reads the code, and only the exact code "VND" is treated differently.
        /// </summary>
        private int[] CellId_LoaiTien
        {
            get { return GeneralFunctions.ArrayCellId("P_54"); }
        }
        private int[] CellId_MaLoaiTien
        {
            get { return GeneralFunctions.ArrayCellId("BG_54"); }
        }
        /// <summary>
        /// K_19 lives on sheet 1. Validate_1 compares it against the rounded allocated total, and
        /// both AutoBindData_1 and CellChange_0 format it with the currency code.
        /// </summary>
        private int[] CellId_PL1_ct9
        {
            get { return GeneralFunctions.ArrayCellId(cellId_PL1_ct9); }
        }
        /// <summary>
        /// Index cột D trong phụ lục 01-2, sheet[1]
        /// </summary>
        private int idxPL1_ColD
        {
            // The -1 shifts the result of ColumnLettersToIndex so it can be used directly as a
            // Cells column index, in the same way as the [0] of the ArrayCellId pairs.
            get { return HTKKFile.ColumnLettersToIndex("D") - 1; }
        }
        /// <summary>
        /// Index cột L trong phụ lục 01-2, sheet[1]
        /// </summary>
        private int idxPL1_ColL
        {
            get { return HTKKFile.ColumnLettersToIndex("L") - 1; }
        }
        /// <summary>
        /// Index cột U trong phụ lục 01-2, sheet[1]
        /// </summary>
        private int idxPL1_ColU
        {
            get { return HTKKFile.ColumnLettersToIndex("U") - 1; }
        }
        /// <summary>
        /// Index cột AB trong phụ lục 01-2, sheet[1]
        /// </summary>
        private int idxPL1_ColAB
        {
            get { return HTKKFile.ColumnLettersToIndex("AB") - 1; }
        }
        /// <summary>
        /// Index cột AV trong phụ lục 01-2, sheet[1]
        /// </summary>
        private int idxPL1_ColAV
        {
            get { return HTKKFile.ColumnLettersToIndex("AV") - 1; }
        }

        /// <summary>
        /// Index cột AL trong phụ lục 01-2, sheet[1]
        /// </summary>
        private int idxPL1_ColAL
        {
            get { return HTKKFile.ColumnLettersToIndex("AL") - 1; }
        }

        private int[] CellId_E13
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E13);
            }
        }
        private int[] CellId_E19
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E19);
            }
        }
        private int[] CellId_E25
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E25);
            }
        }
        private int[] CellId_E28
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E28);
            }
        }
        private int[] CellId_E29
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E29);
            }
        }
        private int[] CellId_E31
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E31);
            }
        }
        /// <summary>
        /// Validate_0 picks between the E_32 and E_33 messages by currency code, not by which of
        /// ct35 or ct37 failed.
        /// </summary>
        private int[] CellId_E32
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_32");
            }
        }
        private int[] CellId_E33
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_33");
            }
        }
        #endregion
        #region Khai bao function
        /// <summary>
        /// Prepares sheet 0 from the period and shared info. It writes LanXuatBan to AF_23, ticks a
        /// checkbox from TieuMucHachToanVal, locks or unlocks ct10, handles the signer boxes, fills
        /// in the currency cells and formats money cells. The cell states are recorded last.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheetMain = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                sheetMain.Cells[CellId_AF23[1], CellId_AF23[0]].Text = PeriodInfo.LanXuatBan;

                // Only the values "1", "2" and "3" change anything here. Each one ticks its own
                // cell in row 30 and writes a fixed text into X_31. Any other value, or null,
                // leaves those cells untouched.
                if (PeriodInfo.TieuMucHachToanVal != null)
                {
                    switch (PeriodInfo.TieuMucHachToanVal)
                    {
                        case "1"://4301:Thu từ tiền cho thuê đất/thuê mặt nước; tiền thuê đất, mặt nước được ghi thu một lần cho cả thời gian thuê và tiền thu về đất, mặt nước trả tiền một lần
                            sheetMain.Cells[CellId_O30[1], CellId_O30[0]].Value = true;
                            sheetMain.Cells[CellId_X31[1], CellId_X31[0]].Text = "3752";
                            break;
                        case "3"://4306:Thu từ hoạt động kinh tế của cơ quan thuộc Trung ương quản lý
                            sheetMain.Cells[CellId_P30[1], CellId_P30[0]].Value = true;
                            sheetMain.Cells[CellId_X31[1], CellId_X31[0]].Text = "3952";
                            break;
                        case "2"://4302:Thu từ hoạt động kinh tế của địa phương quản lý
                            sheetMain.Cells[CellId_Q30[1], CellId_Q30[0]].Value = true;
                            sheetMain.Cells[CellId_X31[1], CellId_X31[0]].Text = "3802";
                            break;
                    }
                }

                //xử lý đánh dấu check cho điều chỉnh CT
                var isDieuChinh = Convert.ToBoolean(sheetMain.Cells[CellId_ct09[1], CellId_ct09[0]].Value);
                // With the correction box (ct09) ticked, ct10 loses its formula and becomes
                // editable. Otherwise it stays locked. ButtonClick_0 keeps the same
                // rule.
                if (isDieuChinh)
                {
                    sheetMain.Cells[CellId_ct10[1], CellId_ct10[0]].ResetFormula();
                    sheetMain.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = false;
                }
                else
                    sheetMain.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = true;
                // xử lý đánh dấu check cho người ký. 
                if (!string.IsNullOrEmpty(TTinChung.tenDLyThue) && !string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    // When both the agent name and the agent tax id are present, the agent signer
                    // box is ticked only if sheetInfo.IsReadDataFile is false; otherwise the
                    // values already in the cells stay as they are.
                    if (!sheetInfo.IsReadDataFile)
                        sheetMain.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = true;
                }
                else
                {
                    // Without both agent fields, each signer cell is passed to ChangeValueCell
                    // with identical arguments, so the two cells are treated alike.
                    GeneralFunctions.ChangeValueCell(sheetMain, CellId_ct20_donvi[1], CellId_ct20_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sheetMain, CellId_ct20_daily[1], CellId_ct20_daily[0], true, "", false);
                }
                // xử lý chọn loại tiền
                sheetMain.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text = PeriodInfo.DonViTinhMa;
                // The currency name cell is locked right after it is filled, so the user cannot
                // type over the name that matches the code in BG_54.
                sheetMain.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Text = PeriodInfo.DonViTinhTen;
                sheetMain.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;

                // Cell ids are joined with "###" into one string for changFormatCell. AV62 and
                // AV64 feed the ct35 formula, and AV66 to AV68 hold ct35, the value subtracted
                // from it, and ct37. AV63 and AV65, which the formulas divide by 100, are left
                // out.
                string strIdxArr = "AV_62###AV_64###AV_66###AV_67###AV_68";
                // The code is read back from BG_54 instead of being taken from PeriodInfo.
                // CellChange_0 reads the same cell after a currency change, so both paths format
                // from one source.
                string donViTinh = sheetMain.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                GeneralFunctions.changFormatCell(sheetMain, strIdxArr, donViTinh);
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    sheetMain.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }

                // Lưu giá trị default cho trạng thái các ô nhập liệu
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                // Logs the exception under the current method's name and rethrows it, so the
                // caller still sees the failure; every method below handles exceptions the same
                // way.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Formats sheet 1's money cells with PeriodInfo.DonViTinhMa: column AB in every table row,
        /// AB in the total row found by its path, and K_19. It does nothing when SheetInfos[1] is
        /// null.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheetMain = winFpSpread.Sheets[0];
                SheetView sheetPhuLuc = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfoPL1 = ToKhaiInfo.SheetInfos[1];

                if (sheetInfoPL1 != null)
                {
                    HTKKCMCTableInfo tableMxTau1 = sheetInfoPL1.Tables[0];
                    int RowIndex = tableMxTau1.Location.DataLocationTemplateRowStart;
                    string strIdxArr_PhuLuc = "";
                    for (int i = 0; i < tableMxTau1.RowsValues.Count; i++)
                    {
                        // For a table starting at row 20 with three rows, this builds
                        // "AB_20###AB_21###AB_22###", and the Substring below strips the trailing
                        // separator.
                        strIdxArr_PhuLuc += "AB_" + (RowIndex + i) + "###";
                    }
                    strIdxArr_PhuLuc = strIdxArr_PhuLuc.Substring(0, strIdxArr_PhuLuc.Length - 3);
                    string donViTinh_PhuLuc = PeriodInfo.DonViTinhMa;
                    GeneralFunctions.changFormatCell(sheetPhuLuc, strIdxArr_PhuLuc, donViTinh_PhuLuc);
                    strIdxArr_PhuLuc = "";
                    // Find returns the first static cell whose Path matches. If no cell has that
                    // path, cellTemp is null, the next line throws, and the catch logs and
                    // rethrows the exception.
                    HTKKCMCCellInfo cellTemp = sheetInfoPL1.StaticCells.Find(
                                delegate(HTKKCMCCellInfo cell)
                                {
                                    return cell.Path == "PLuc_01_DK/tongCong";
                                }
                            );
                    // CellTemplate.RowIndex goes into the id string unchanged, using the same row
                    // numbering as DataLocationTemplateRowStart in the loop above.
                    strIdxArr_PhuLuc = "AB_" + cellTemp.CellTemplate.RowIndex;
                    GeneralFunctions.changFormatCell(sheetPhuLuc, strIdxArr_PhuLuc, donViTinh_PhuLuc);
                    strIdxArr_PhuLuc = "K_19";
                    GeneralFunctions.changFormatCell(sheetPhuLuc, strIdxArr_PhuLuc, donViTinh_PhuLuc);

                    // Lưu giá trị default cho trạng thái các ô nhập liệu
                    GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], 1);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Reacts to an edit on sheet 0 at the one-based iRow and iCol. A change of the currency
        /// cell reformats both sheets and resets the ct35 and ct37 formulas. An edit in column AV
        /// between rows 62 and 67 rebuilds the formula that reads that row and recopies sheet 1's
        /// AB formulas. Sheet 0's cell states are saved afterwards, whichever sheet is active.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                FpSpread fpTmp = winFpSpread;
                int idxSheet = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                if (idxSheet == 0)
                {
                    #region sheetMain
                    SheetView sheet = winFpSpread.Sheets[0];
                    #region tính các chỉ tiêu
                    // The default formulas round to 2 decimals, and under VND they round to 0.
                    // With AV62=1234.5 and AV63=10, the first term is 123.45, or 123 under VND.
                    // ct37 is AV66-AV67 when that is positive and 0 otherwise.
                    string cThucTinhCt35 = "ROUND(AV62*AV63/100,2) + ROUND(AV64*AV65/100,2)";
                    string cThucTinhCt37 = "IF(AV66-AV67>0,ROUND(AV66-AV67,2),0)";

                    //Đổi loại tiền
                    if (CellId_LoaiTien[1] + 1 == iRow && CellId_LoaiTien[0] + 1 == iCol)
                    {
                        string strIdxArr = "AV_62###AV_64###AV_66###AV_67###AV_68";
                        string donViTinh = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        GeneralFunctions.changFormatCell(sheet, strIdxArr, donViTinh);
                        if (donViTinh == "VND")
                        {
                            cThucTinhCt35 = "ROUND(AV62*AV63/100,0) + ROUND(AV64*AV65/100,0)";
                            cThucTinhCt37 = "IF(AV66-AV67>0,ROUND(AV66-AV67,0),0)";
                        }
                        sheet.Cells[CellId_ct35[1], CellId_ct35[0]].Formula = cThucTinhCt35;
                        sheet.Cells[CellId_ct37[1], CellId_ct37[0]].Formula = cThucTinhCt37;
                        // Sheet 1's AB cells, its total and K_19 get the same formatting as in
                        // AutoBindData_1. tinhCt5 then recopies the AB formulas from column AV.
                        SheetView sheetPhuLuc = fpTmp.Sheets[1];
                        HTKKCMCSheetInfo sheetPhuLucInfo = ToKhaiInfo.SheetInfos[1];
                        if (sheetPhuLucInfo != null)
                        {
                            HTKKCMCTableInfo tableMxTau1 = sheetPhuLucInfo.Tables[0];
                            int RowIndex = tableMxTau1.Location.DataLocationTemplateRowStart;
                            strIdxArr = "";
                            for (int i = 0; i < tableMxTau1.RowsValues.Count; i++)
                            {
                                strIdxArr += "AB_" + (RowIndex + i) + "###";
                            }
                            // Guards the trim, so a table with no rows leaves the string empty
                            // instead of passing a negative length to Substring.
                            if (strIdxArr.Length >= 3)
                                strIdxArr = strIdxArr.Substring(0, strIdxArr.Length - 3);
                            GeneralFunctions.changFormatCell(sheetPhuLuc, strIdxArr, donViTinh);
                            strIdxArr = "";
                            HTKKCMCCellInfo cellTemp = sheetPhuLucInfo.StaticCells.Find(
                                        delegate(HTKKCMCCellInfo cell)
                                        {
                                            return cell.Path == "PLuc_01_DK/tongCong";
                                        }
                                    );
                            strIdxArr = "AB_" + cellTemp.CellTemplate.RowIndex;
                            GeneralFunctions.changFormatCell(sheetPhuLuc, strIdxArr, donViTinh);
                            strIdxArr = "K_19";
                            GeneralFunctions.changFormatCell(sheetPhuLuc, strIdxArr, donViTinh);

                            tinhCt5(winFpSpread, ToKhaiInfo);
                        }
                    }


                    //Tính lại cột CT35
                    if (iRow >= 62 && iRow <= 65 && CellId_ct35[0] + 1 == iCol)
                    {
                        string donViTinh = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (donViTinh == "VND")
                        {
                            cThucTinhCt35 = "ROUND(AV62*AV63/100,0) + ROUND(AV64*AV65/100,0)";
                        }
                        sheet.Cells[CellId_ct35[1], CellId_ct35[0]].Formula = cThucTinhCt35;
                    }

                    //Tính lại cột CT37
                    if (iRow >= 62 && iRow <= 66 && CellId_ct37[0] + 1 == iCol)
                    {

                        string donViTinh = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (donViTinh == "VND")
                        {
                            cThucTinhCt37 = "IF(AV66-AV67>0,ROUND(AV66-AV67,0),0)";
                        }
                        sheet.Cells[CellId_ct37[1], CellId_ct37[0]].Formula = cThucTinhCt37;
                    }
                    // Any AV edit from row 62 to row 67 also refreshes sheet 1's AB formulas
                    // through tinhCt5.
                    if (iRow >= 62 && iRow <= 67 && CellId_ct37[0] + 1 == iCol)
                    {
                        tinhCt5(winFpSpread, ToKhaiInfo);
                    }
                    #endregion
                    #endregion
                }
                // Runs even when a sheet other than 0 is active, so sheet 0's states are recorded
                // after every change event.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Reacts to edits on sheet 1. An edit in column U copies that row's AV formula text into
        /// AB, which is the one-row version of tinhCt5. iRow is one-based, hence the -1.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int idxSheet = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                if (idxSheet == 1)
                {
                    #region sheetMain
                    SheetView sheets = winFpSpread.Sheets[1];
                    #region tính các chỉ tiêu

                    if (idxPL1_ColU + 1 == iCol)
                    {
                        sheets.Cells[(int)iRow - 1, idxPL1_ColAB].Formula = sheets.Cells[(int)iRow - 1, idxPL1_ColAV].Formula;
                    }

                    #endregion
                    #endregion
                }
                // Runs whether or not sheet 1 is active.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], 1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Handles clicks on sheet 0 checkboxes. idxRow and idxCol are compared with the ids
        /// unadjusted, unlike iRow and iCol in the change handlers, so they are zero-based.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sheetMain = winFpSpread.Sheets[0];

                    var isKhaiBoSung = Convert.ToBoolean(sheetMain.Cells[CellId_ct08[1], CellId_ct08[0]].Value);
                    var isDieuChinh = Convert.ToBoolean(sheetMain.Cells[CellId_ct09[1], CellId_ct09[0]].Value);

                    bool isInit = isKhaiBoSung ? true : isDieuChinh;
                    // Clicking ct08 sets ct09 to the opposite of ct08's value, and clicking ct09
                    // sets ct08 to the opposite of ct09's. In both branches ct10 ends up unlocked
                    // exactly when ct09 ends up ticked, which is the rule AutoBindData_0 applies.
                    // Only the ct08 branch also empties ct10.
                    if (idxRow == CellId_ct08[1] && idxCol == CellId_ct08[0])
                    {
                        if (!isKhaiBoSung)
                        {
                            sheetMain.Cells[CellId_ct09[1], CellId_ct09[0]].Value = true;
                            sheetMain.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = false;
                        }
                        else
                        {
                            sheetMain.Cells[CellId_ct09[1], CellId_ct09[0]].Value = false;
                            sheetMain.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = true;
                            sheetMain.Cells[CellId_ct10[1], CellId_ct10[0]].Value = "";
                        }
                    }
                    else if (idxRow == CellId_ct09[1] && idxCol == CellId_ct09[0])
                    {
                        if (!isDieuChinh)
                        {
                            sheetMain.Cells[CellId_ct08[1], CellId_ct08[0]].Value = true;
                            sheetMain.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = true;
                        }
                        else
                        {
                            sheetMain.Cells[CellId_ct08[1], CellId_ct08[0]].Value = false;
                            sheetMain.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = false;
                        }
                    }

                    // Ticking either signer box clears the other one. Unticking a box leaves the
                    // other unchanged, so both can end up unticked, and Validate_0 flags that when
                    // an agent tax id is present.
                    if (idxRow == CellId_ct20_daily[1] && idxCol == CellId_ct20_daily[0])
                    {
                        var isDaiLy = Convert.ToBoolean(sheetMain.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);
                        if (isDaiLy)
                            sheetMain.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value = false;
                        return;
                    }
                    if (idxRow == CellId_ct20_donvi[1] && idxCol == CellId_ct20_donvi[0])
                    {
                        var isDonVi = Convert.ToBoolean(sheetMain.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                        if (isDonVi)
                            sheetMain.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = false;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Copies the formula text of column AV into column AB for every row of sheet 1's table. It
        /// starts at DataLocationTemplateRowStart - 1, which matches the one-based numbering
        /// AutoBindData_1 uses in its "AB_" ids. It does nothing when SheetInfos[1] is null.
        /// </summary>
        private void tinhCt5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[1];// sheet phu luc
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];

                if (sheetInfo != null)
                {
                    HTKKCMCTableInfo table = sheetInfo.Tables[0];
                    int diem_bat_dau_nhap_lieu = table.Location.DataLocationTemplateRowStart - 1;
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        sheet.Cells[diem_bat_dau_nhap_lieu + i, idxPL1_ColAB].Formula = sheet.Cells[diem_bat_dau_nhap_lieu + i, idxPL1_ColAV].Formula;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        #region Khai báo hàm thực hiện các bước validate báo cáo
        /// <summary>
        /// Runs both sheet validations and returns false if either tab ends up pink. The
        /// levelWarning entries are applied only when validation passes. Level 2 gives pink, level
        /// 1 turns a white tab yellow, and every other level sets white.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Each validation runs only when its sheet info exists. A tab whose validation is
                // skipped keeps whatever colour it had before, and that colour still counts in the
                // pink test below.
                if (ToKhaiInfo.SheetInfos[0] != null)
                    Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                if (ToKhaiInfo.SheetInfos[1] != null)
                    Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink)
                    return false;

                // Reached only when neither tab is pink, so the result is already true. The loop
                // only recolours tabs from the caller's levels.
                foreach (KeyValuePair<int, int> one in levelWarning)
                {
                    int idxSheet = one.Key;
                    int level = one.Value;

                    if (level == 2 && winFpSpread.TabStrip[idxSheet].BackColor != Color.Pink)
                        winFpSpread.TabStrip[idxSheet].BackColor = Color.Pink;
                    else if (level == 1 && winFpSpread.TabStrip[idxSheet].BackColor == Color.White)
                        winFpSpread.TabStrip[idxSheet].BackColor = Color.Yellow;
                    else if (level != 1 && level != 2)
                        winFpSpread.TabStrip[idxSheet].BackColor = Color.White;
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks sheet 0 and paints each failure pink with a message taken from the sheet. ct08 or
        /// ct09 must be ticked, ct10 must hold a valid date when ct09 is ticked, and the signer
        /// pair must have exactly one tick when an agent tax id exists. ct35 and ct37 must match
        /// their reference values within a tolerance, and AN58 to AN61 must not be empty. Tab 0
        /// turns pink if any check failed and white otherwise.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheetMain = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                int levelWarning = 0;

                string cellRequireMessageError = HTKKFile.GetMessage(sheetMain, CellId_E19);
                string cellInvalidMessageError = HTKKFile.GetMessage(sheetMain, CellId_E25);
                string khaiBoSungMessageError = HTKKFile.GetMessage(sheetMain, CellId_E31);
                string strMessageCt35 = HTKKFile.GetMessage(sheetMain, CellId_E32);
                string strMessageCt37 = HTKKFile.GetMessage(sheetMain, CellId_E33);

                // Convert.ToBoolean gives false for a null cell value, so an empty checkbox counts
                // as unticked in every check below.
                bool isKhaiBoSung = Convert.ToBoolean(sheetMain.Cells[CellId_ct08[1], CellId_ct08[0]].Value);
                bool isDieuChinh = Convert.ToBoolean(sheetMain.Cells[CellId_ct09[1], CellId_ct09[0]].Value);
                bool isDonVi = Convert.ToBoolean(sheetMain.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                bool isDaiLy = Convert.ToBoolean(sheetMain.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);
                if (!isKhaiBoSung && !isDieuChinh)
                {
                    HTKKFile.SetNodeBackGroundPink(sheetMain, CellId_ct08[1], CellId_ct08[0], cellRequireMessageError);
                    HTKKFile.SetNodeBackGroundPink(sheetMain, CellId_ct09[1], CellId_ct09[0], cellRequireMessageError);
                    levelWarning = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sheetMain, CellId_ct08[1], CellId_ct08[0]);
                    HTKKFile.RemoveValidate(sheetMain, CellId_ct09[1], CellId_ct09[0]);
                }
                // xử lý ràng buộc input
                HTKKFile.RemoveValidate(sheetMain, CellId_ct10[1], CellId_ct10[0]);
                if (isDieuChinh)
                {
                    var dateCt10 = sheetMain.Cells[CellId_ct10[1], CellId_ct10[0]].Text;
                    // The placeholder "../../...." counts as empty. Any other text must parse with
                    // the dd/MM/yyyy pattern, or the cell gets the message looked up by the code
                    // "0071".
                    if (string.IsNullOrEmpty(dateCt10) || dateCt10.Equals("../../...."))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetMain, CellId_ct10[1], CellId_ct10[0], cellRequireMessageError);
                        levelWarning = 2;
                    }
                    else
                    {
                        DateTime dtSave;
                        if (!HTKKFormater.IsDateTime(dateCt10, "dd/MM/yyyy", out dtSave))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetMain, CellId_ct10[1], CellId_ct10[0], HTKKFile.GetMessage("0071"));
                            levelWarning = 2;
                        }
                    }

                }
               
                // kiểm tra lựa chọn người ký (đơn vị hoặc đại lý thuế)
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    
                    if (isDonVi && isDaiLy)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetMain, CellId_ct20_daily[1], CellId_ct20_daily[0], cellInvalidMessageError);
                        HTKKFile.SetNodeBackGroundPink(sheetMain, CellId_ct20_donvi[1], CellId_ct20_donvi[0], cellInvalidMessageError);
                        levelWarning = 2;
                    }
                    else if (!isDonVi && !isDaiLy)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetMain, CellId_ct20_daily[1], CellId_ct20_daily[0], cellRequireMessageError);
                        HTKKFile.SetNodeBackGroundPink(sheetMain, CellId_ct20_donvi[1], CellId_ct20_donvi[0], cellRequireMessageError);
                        levelWarning = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetMain, CellId_ct20_daily[1], CellId_ct20_daily[0]);
                        HTKKFile.RemoveValidate(sheetMain, CellId_ct20_donvi[1], CellId_ct20_donvi[0]);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sheetMain, CellId_ct20_daily[1], CellId_ct20_daily[0]);
                    HTKKFile.RemoveValidate(sheetMain, CellId_ct20_donvi[1], CellId_ct20_donvi[0]);
                }

                string donViTinh = sheetMain.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                double ct35_cThuc = ConvertHelpers.ConvertToDouble(sheetMain.Cells[CellId_ct35_CThuc[1], CellId_ct35_CThuc[0]].Value);
                double ct35 = ConvertHelpers.ConvertToDouble(sheetMain.Cells[CellId_ct35[1], CellId_ct35[0]].Value);
                double ct35_delta = 0;
                double ct37_cThuc = ConvertHelpers.ConvertToDouble(sheetMain.Cells[CellId_ct37_CThuc[1], CellId_ct37_CThuc[0]].Value);
                double ct37 = ConvertHelpers.ConvertToDouble(sheetMain.Cells[CellId_ct37[1], CellId_ct37[0]].Value);
                double ct37_delta = 0;

                // The tolerance is 0.1% of the reference, capped at 5 outside VND and at 100000
                // under VND. For a VND reference of 50,000,000 the delta is 50,000. For
                // 500,000,000 the 0.1% would be 500,000, so the cap of 100,000 applies. Outside
                // VND, a reference of 2,000 gives 2, and 10,000 is capped at 5.
                if (donViTinh != "VND")
                {
                    ct35_delta = (Math.Abs(ct35_cThuc) * 0.001 < 5) ? (Math.Abs(ct35_cThuc) * 0.001) : 5;

                    ct37_delta = (Math.Abs(ct37_cThuc) * 0.001 < 5) ? (Math.Abs(ct37_cThuc) * 0.001) : 5;
                }
                else
                {
                    ct35_delta = (Math.Abs(ct35_cThuc) * 0.001 < 100000) ? (Math.Abs(ct35_cThuc) * 0.001) : 100000;

                    ct37_delta = (Math.Abs(ct37_cThuc) * 0.001 < 100000) ? (Math.Abs(ct37_cThuc) * 0.001) : 100000;
                }
                // Old marks on ct35 and ct37 are cleared before the comparisons, so a value that
                // now fits loses its pink.
                HTKKFile.RemoveValidateBackGround(sheetMain, CellId_ct35[1], CellId_ct35[0]);
                HTKKFile.RemoveValidateBackGround(sheetMain, CellId_ct37[1], CellId_ct37[0]);

                // Compares absolute values, so a ct35 of -100 passes against a reference of 100.
                // The message depends on the currency: E32's text outside VND and E33's under VND,
                // for ct35 and ct37 alike.
                if (Math.Abs(ct35) > Math.Abs(ct35_cThuc) + ct35_delta ||
                    Math.Abs(ct35) < Math.Abs(ct35_cThuc) - ct35_delta)
                {
                    if (donViTinh != "VND")
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetMain, CellId_ct35[1], CellId_ct35[0], strMessageCt35);
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetMain, CellId_ct35[1], CellId_ct35[0], strMessageCt37);
                    }
                    levelWarning = 2;
                }

                if (Math.Abs(ct37) > Math.Abs(ct37_cThuc) + ct37_delta ||
                    Math.Abs(ct37) < Math.Abs(ct37_cThuc) - ct37_delta)
                {
                    if (donViTinh != "VND")
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetMain, CellId_ct37[1], CellId_ct37[0], strMessageCt35);
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetMain, CellId_ct37[1], CellId_ct37[0], strMessageCt37);
                    }
                    levelWarning = 2;
                }


                // Each of AN58 to AN61 must hold text. Old marks are removed first, so only the
                // cells that are empty now end up pink.
                int[] arrRowIdx = { 58,59,60,61};
                for (int idxRow = 0; idxRow < arrRowIdx.Length; idxRow++)
                {
                    int[] cellIdTemp = GeneralFunctions.ArrayCellId("AN_" + arrRowIdx[idxRow]);
                    HTKKFile.RemoveValidate(sheetMain, cellIdTemp[1], cellIdTemp[0]);
                    var text = sheetMain.Cells[cellIdTemp[1], cellIdTemp[0]].Text;
                    if (string.IsNullOrEmpty(text))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetMain, cellIdTemp[1], cellIdTemp[0], cellRequireMessageError);
                        levelWarning = 2;
                    }
                }

                if (levelWarning == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelWarning == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Checks sheet 1's table rows and its two totals, marks failures pink, and colours tab 1
        /// pink if any check failed or white otherwise. It reads Tables[0] and the static cells
        /// without a null check on sheetInfo, so it relies on the caller skipping it when
        /// SheetInfos[1] is null, as isValidDuLieuTK does.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheetMain = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                int levelWarning = 0;

                string cellRequireMessageError = HTKKFile.GetMessage(sheetMain, CellId_E19);
                string cellInvalidMessageError = HTKKFile.GetMessage(sheetMain, CellId_E13);

                HTKKCMCTableInfo table = sheetInfo.Tables[0];
                int diem_bat_dau_nhap_lieu = table.Location.DataLocationTemplateRowStart - 1;
                // data_value needs at least five slots. Slots 0, 1, 2 and 4 receive columns D, L,
                // U and AL of each row, and slot 3 stays null. The array is refilled for every row
                // before HaveToValidateRow decides whether that row is validated.
                string[] data_value = new string[table.RowsInfo.Cells.Count];
                bool isNotEmptyRow = false;
                // pathU29 locates the total that must equal 100, and PLuc_01_DK/tongCong locates
                // the total compared with K_19. Both are read through their one-based CellTemplate
                // positions minus 1.
                HTKKCMCCellInfo cellInfotongCong = sheetInfo.StaticCells.Find(
                            delegate(HTKKCMCCellInfo cell)
                            {
                                return cell.Path == "pathU29";
                            }
                        );
                HTKKCMCCellInfo cellInfoPhanbo = sheetInfo.StaticCells.Find(
                            delegate(HTKKCMCCellInfo cell)
                            {
                                return cell.Path == "PLuc_01_DK/tongCong";
                            }
                        );
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    data_value[0] = sheetMain.Cells[diem_bat_dau_nhap_lieu + i, idxPL1_ColD].Text;
                    data_value[1] = sheetMain.Cells[diem_bat_dau_nhap_lieu + i, idxPL1_ColL].Text;
                    data_value[2] = sheetMain.Cells[diem_bat_dau_nhap_lieu + i, idxPL1_ColU].Text;
                    data_value[4] = sheetMain.Cells[diem_bat_dau_nhap_lieu + i, idxPL1_ColAL].Text;
                    bool isAutoRow = GeneralFunctions.HaveToValidateRow(table.RowsInfo, data_value);
                    // isNotEmptyRow becomes true once any row is selected, and it gates both total
                    // checks after the loop.
                    if (isAutoRow)
                        isNotEmptyRow = true;
                    // Validate
                    if (isAutoRow)
                    {
                        // A selected row with both D and L empty is skipped. Later rows, the
                        // totals and the tab colour are still checked.
                        if (string.IsNullOrEmpty(data_value[0]) && string.IsNullOrEmpty(data_value[1]))
                        {
                            HTKKFile.RemoveValidate(sheetMain, diem_bat_dau_nhap_lieu + i, idxPL1_ColD);
                            HTKKFile.RemoveValidate(sheetMain, diem_bat_dau_nhap_lieu + i, idxPL1_ColL);
                            HTKKFile.RemoveValidateBackGround(sheetMain, cellInfotongCong.CellTemplate.RowIndex - 1, cellInfotongCong.CellTemplate.ColIndex - 1);
                            continue;
                        }

                        // D must be present and pass CheckMaSoThue, and L must be present. A
                        // missing value gets E19's message, and a D that fails the check gets
                        // E13's message.
                        if (string.IsNullOrEmpty(data_value[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetMain, diem_bat_dau_nhap_lieu + i, idxPL1_ColD, cellRequireMessageError);
                            levelWarning = 2;
                        }
                        else if (!ValidateBase.CheckMaSoThue(data_value[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetMain, diem_bat_dau_nhap_lieu + i, idxPL1_ColD, cellInvalidMessageError);
                            levelWarning = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sheetMain, diem_bat_dau_nhap_lieu + i, idxPL1_ColD);
                        if (string.IsNullOrEmpty(data_value[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetMain, diem_bat_dau_nhap_lieu + i, idxPL1_ColL, cellRequireMessageError);
                            levelWarning = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sheetMain, diem_bat_dau_nhap_lieu + i, idxPL1_ColL);
                    }
                    else
                    {
                        // Rows that are not selected lose any earlier marks on D and L.
                        HTKKFile.RemoveValidate(sheetMain, diem_bat_dau_nhap_lieu + i, idxPL1_ColD);
                        HTKKFile.RemoveValidate(sheetMain, diem_bat_dau_nhap_lieu + i, idxPL1_ColL);
                    }
                }

                double ct1 = Convert.ToDouble(sheetMain.Cells[cellInfotongCong.CellTemplate.RowIndex - 1, cellInfotongCong.CellTemplate.ColIndex - 1].Value);
                double ct5 = Math.Round(Convert.ToDouble(sheetMain.Cells[cellInfoPhanbo.CellTemplate.RowIndex - 1, cellInfoPhanbo.CellTemplate.ColIndex - 1].Value), 2);


                double cot19phuluc1 = Math.Round(Convert.ToDouble(sheetMain.Cells[CellId_PL1_ct9[1], CellId_PL1_ct9[0]].Value), 2);


                // The first total must be exactly 100 with no rounding, so 99.999 fails. The
                // second is compared after rounding both sides to 2 decimals, so 1234.567 and
                // 1234.57 match. When no row is selected, both marks are removed.
                if (!(ct1 == 100) && isNotEmptyRow)
                {
                    HTKKFile.SetNodeBackGroundPink(sheetMain, cellInfotongCong.CellTemplate.RowIndex - 1, cellInfotongCong.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetMain, CellId_E28));
                    levelWarning = 2;
                }
                else
                {
                    HTKKFile.RemoveValidateBackGround(sheetMain, cellInfotongCong.CellTemplate.RowIndex - 1, cellInfotongCong.CellTemplate.ColIndex - 1);
                }
                if (!(ct5 == cot19phuluc1) && isNotEmptyRow)
                {
                    HTKKFile.SetNodeBackGroundPink(sheetMain, cellInfoPhanbo.CellTemplate.RowIndex - 1, cellInfoPhanbo.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetMain, CellId_E29));
                    levelWarning = 2;
                }
                else
                {
                    HTKKFile.RemoveValidateBackGround(sheetMain, cellInfoPhanbo.CellTemplate.RowIndex - 1, cellInfoPhanbo.CellTemplate.ColIndex - 1);
                }

                // levelWarning only reaches 2 in this method, so tab 1 ends up pink after any
                // failed check and white otherwise.
                if (levelWarning == 2)
                    winFpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (levelWarning == 1)
                    winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
    }
}
