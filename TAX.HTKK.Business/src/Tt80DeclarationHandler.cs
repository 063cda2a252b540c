/*
 * Handles load, edit, click and validation events for a two-sheet FarPoint spreadsheet
 * declaration. Sheet 0 holds paired checkboxes, a date, a currency and a computed amount, and
 * sheet 1 holds a table of rows with totals. AutoBindData_0 and AutoBindData_1 set defaults, locks
 * and currency formats. CellChange_0, CellChange_1 and ButtonClick_0 keep formulas, formats and
 * checkbox pairs consistent as the user edits. isValidDuLieuTK runs Validate_0 and then
 * Validate_1, which mark bad cells pink with a message and colour each sheet tab, and then applies
 * the caller's levelWarning map before the pink tabs decide the result. Cell positions are stored
 * as strings such as "AV_64" and parsed on every read into an array whose element 0 is the column
 * and element 1 the row for Cells[row, col], and each method logs any exception under its own name
 * and rethrows it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Entity;
using System.Drawing;

namespace TAX.HTKK.Business
{
    /** Xử lý các sự kiện xảy ra trên lưới của Tờ khai */
    public class Tt80DeclarationHandler
    {
        /// <summary>
        /// Cell addresses are written as column letters, an underscore and a one-based row, so
        /// "AV_64" is column AV, row 64. All of them are read on sheet 0 except cellId_PL1_ct9,
        /// which Validate_1 reads on sheet 1.
        /// </summary>
        private string cellId_O30 = "O_30";
        private string cellId_P30 = "P_30";
        private string cellId_Q30 = "Q_30";
        private string cellId_W31 = "W_31";
        private string cellId_O31 = "O_31";
        private string cellId_AF23 = "AF_23";
        private string cellId_R30 = "R_30";
        private string cellId_W30 = "W_30";
        private string cellId_ct08 = "Y_28";
        private string cellId_ct09 = "AS_28";
        /// <summary>
        /// ct20_donvi and ct20_daily form a second pair of checkboxes. ButtonClick_0 keeps them
        /// from both staying ticked, and Validate_0 requires exactly one of them to be ticked only
        /// when TTinChung.mstDLyThue is set.
        /// </summary>
        private string cellId_ct20_donvi = "Q_49";
        private string cellId_ct20_daily = "Y_49";
        private string cellId_ct10 = "AM_29";
        private string cellId_ct30 = "AV_58";
        private string cellId_ct30a = "AV_59";
        private string cellId_ct30b = "AV_60";
        /// <summary>
        /// AV64 receives the rounding formula that CellChange_0 builds from AV62 and AV63.
        /// Validate_0 compares its value with the reference amount in BG64.
        /// </summary>
        private string cellId_ct34 = "AV_64";
        private string cellId_PL1_ct9 = "K_19";

        #region 私有变量CellId读取处理
        /// <summary>
        /// Each property re-parses its string with GeneralFunctions.ArrayCellId on every read.
        /// Element 0 is used as the column and element 1 as the row in Cells[row, col].
        /// CellChange_0 adds 1 to both before comparing them with its one-based iRow and iCol.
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

        private int[] CellId_W31
        {
            get { return GeneralFunctions.ArrayCellId(cellId_W31); }
        }

        private int[] CellId_O31
        {
            get { return GeneralFunctions.ArrayCellId(cellId_O31); }
        }

        /// <summary>
        /// X31 is addressed by a literal string and receives the text that AutoBindData_0 picks
        /// from TieuMucHachToanVal.
        /// </summary>
        private int[] CellId_X31
        {
            get { return GeneralFunctions.ArrayCellId("X_31"); }
        }

        private int[] CellId_AF23
        {
            get { return GeneralFunctions.ArrayCellId(cellId_AF23); }
        }

        private int[] CellId_R30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_R30); }
        }

        private int[] CellId_W30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_W30); }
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

        private int[] CellId_ct30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct30); }
        }

        private int[] CellId_ct30a
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct30a); }
        }

        private int[] CellId_ct30b
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct30b); }
        }

        private int[] CellId_ct34
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct34); }
        }

        /// <summary>
        /// BG64 holds the reference amount that Validate_0 compares with the ct34 value in AV64,
        /// within a tolerance.
        /// </summary>
        private int[] CellId_ct34_CThuc
        {
            get { return GeneralFunctions.ArrayCellId("BG_64"); }
        }

        /// <summary>
        /// P54 shows the currency name. An edit of this cell is what triggers the reformatting
        /// branch in CellChange_0.
        /// </summary>
        private int[] CellId_LoaiTien
        {
            get { return GeneralFunctions.ArrayCellId("P_54"); }
        }

        /// <summary>
        /// BG54 holds the currency code. The exact, case-sensitive text "VND" selects whole-unit
        /// rounding and the larger tolerance; any other text selects two-decimal rounding and a cap
        /// of 5.
        /// </summary>
        private int[] CellId_MaLoaiTien
        {
            get { return GeneralFunctions.ArrayCellId("BG_54"); }
        }

        private int[] CellId_PL1_ct9
        {
            get { return GeneralFunctions.ArrayCellId(cellId_PL1_ct9); }
        }
        #endregion

        #region 私有变量index读取处理
        /// <summary>
        /// These are zero-based column indexes for the sheet 1 table, one less than what
        /// HTKKFile.ColumnLettersToIndex returns. CellChange_1 adds the 1 back to compare with its
        /// one-based iCol.
        /// </summary>
        private int idxPL1_ColD
        {
            get { return HTKKFile.ColumnLettersToIndex("D") - 1; }
        }

        private int idxPL1_ColL
        {
            get { return HTKKFile.ColumnLettersToIndex("L") - 1; }
        }

        private int idxPL1_ColU
        {
            get { return HTKKFile.ColumnLettersToIndex("U") - 1; }
        }

        private int idxPL1_ColAB
        {
            get { return HTKKFile.ColumnLettersToIndex("AB") - 1; }
        }

        private int idxPL1_ColAV
        {
            get { return HTKKFile.ColumnLettersToIndex("AV") - 1; }
        }

        private int idxPL1_ColAL
        {
            get { return HTKKFile.ColumnLettersToIndex("AL") - 1; }
        }
        #endregion

        #region 私有变量errormess的声明与Read
        /// <summary>
        /// HTKKFile.GetMessage turns the content of these cells into error texts. The same address
        /// is read from sheet 0 or sheet 1, depending on the caller.
        /// </summary>
        private int[] CellId_E13
        {
            get { return GeneralFunctions.ArrayCellId("E_13"); }
        }

        private int[] CellId_E19
        {
            get { return GeneralFunctions.ArrayCellId("E_19"); }
        }

        private int[] CellId_E22
        {
            get { return GeneralFunctions.ArrayCellId("E_22"); }
        }

        private int[] CellId_E25
        {
            get { return GeneralFunctions.ArrayCellId("E_25"); }
        }

        private int[] CellId_E28
        {
            get { return GeneralFunctions.ArrayCellId("E_28"); }
        }

        private int[] CellId_E29
        {
            get { return GeneralFunctions.ArrayCellId("E_29"); }
        }

        private int[] CellId_E30
        {
            get { return GeneralFunctions.ArrayCellId("E_30"); }
        }

        private int[] CellId_E31
        {
            get { return GeneralFunctions.ArrayCellId("E_31"); }
        }

        private int[] CellId_E32
        {
            get { return GeneralFunctions.ArrayCellId("E_32"); }
        }
        #endregion

        /// <summary>
        /// 自动绑定数据
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Only sheet 0 and its SheetInfos[0] entry are touched here. Sheet 1 is handled by
                // AutoBindData_1.
                SheetView sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                #region 根据PeriodInfo参数自动绑定
                if (PeriodInfo.TieuMucHachToanVal != null)
                {
                    // Each known code ticks exactly one of O30, P30 and Q30, unticks the other two
                    // and writes its own text to X31. Note that "2" maps to Q30 and "3" maps to
                    // P30. A null or any other value leaves all four cells as loaded.
                    switch (PeriodInfo.TieuMucHachToanVal)
                    {
                        case "1":
                            sheetView.Cells[CellId_O30[1], CellId_O30[0]].Value = true;
                            sheetView.Cells[CellId_P30[1], CellId_P30[0]].Value = false;
                            sheetView.Cells[CellId_Q30[1], CellId_Q30[0]].Value = false;
                            sheetView.Cells[CellId_X31[1], CellId_X31[0]].Text = "3751";
                            break;
                        case "3":
                            sheetView.Cells[CellId_O30[1], CellId_O30[0]].Value = false;
                            sheetView.Cells[CellId_P30[1], CellId_P30[0]].Value = true;
                            sheetView.Cells[CellId_Q30[1], CellId_Q30[0]].Value = false;
                            sheetView.Cells[CellId_X31[1], CellId_X31[0]].Text = "3951";
                            break;
                        case "2":
                            sheetView.Cells[CellId_O30[1], CellId_O30[0]].Value = false;
                            sheetView.Cells[CellId_P30[1], CellId_P30[0]].Value = false;
                            sheetView.Cells[CellId_Q30[1], CellId_Q30[0]].Value = true;
                            sheetView.Cells[CellId_X31[1], CellId_X31[0]].Text = "3801";
                            break;
                    }
                }

                // Only period type "D" fills AF23 with LanXuatBan. Other period types leave the
                // cell as loaded.
                if (PeriodInfo.KieuKy == "D")
                {
                    sheetView.Cells[CellId_AF23[1], CellId_AF23[0]].Text = PeriodInfo.LanXuatBan;
                }

                bool isDuoc_gia_han = false;
                // ct08 and ct09 are two checkboxes where at most one should be ticked. ct10 is
                // their date cell: it is locked when neither box is ticked, and it is editable or
                // cleared otherwise. ButtonClick_0 applies the same rule when a box is
                // clicked.
                bool isDaily_duoc_gia_han = Convert.ToBoolean(sheetView.Cells[CellId_ct08[1], CellId_ct08[0]].Value); //TH xin gia han
                isDuoc_gia_han = Convert.ToBoolean(sheetView.Cells[CellId_ct09[1], CellId_ct09[0]].Value); //TH được gia han
                if (!isDaily_duoc_gia_han && !isDuoc_gia_han)
                {
                    sheetView.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = true;
                }
                else if (isDaily_duoc_gia_han)
                {
                    GeneralFunctions.ChangeValueCell(sheetView, CellId_ct10[1], CellId_ct10[0], true, "", "");
                }
                else
                {
                    sheetView.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = false;
                }

                // Without an agent tax code, the two ct20 checkboxes are
                // cleared through ChangeValueCell.
                if (String.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(sheetView, CellId_ct20_donvi[1], CellId_ct20_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sheetView, CellId_ct20_daily[1], CellId_ct20_daily[0], true, "", false);
                }
                else
                {
                    // A sheet filled from a data file keeps its saved ct20 ticks. Otherwise the
                    // agent box is ticked by default and the unit box unticked.
                    if (!sheetInfo.IsReadDataFile)
                    {
                        sheetView.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = true;
                        sheetView.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value = false;
                    }
                }
                #endregion

                //Chuyển các giá trị PeriodInfo sang Đơn vị tiền tệ để thực hiện binding trong trang Validate
                sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text = PeriodInfo.DonViTinhMa;
                // BG54 gets the currency code and P54 its name. P54 is locked here for every
                // LoaiToKhai value.
                sheetView.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Text = PeriodInfo.DonViTinhTen;
                sheetView.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                //Khi load file lên thì định dạng lại format tiền
                String cellId = "AV_62###AV_64";
                // The "###" separator lets changFormatCell format several cells in one call. Here
                // AV62 and AV64 get the number format for the code just written to BG54, the same
                // format CellChange_0 reapplies when P54 changes.
                String maDonViTinh = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                GeneralFunctions.changFormatCell(sheetView, cellId, maDonViTinh);

                //Nếu là B thì "Loại tiền" luôn bị khóa
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    sheetView.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }
                // This runs last, so the stored cell types include the locks and formats set
                // above.
                GeneralFunctions.SaveAllCellTypeOfSheet(sheetView, sheetInfo, 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// 自动绑定数据
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheetView0 = winFpSpread.Sheets[0];
                SheetView sheetView1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                // A declaration without a second sheet has a null SheetInfos[1]. In that case
                // nothing is formatted or saved.
                if (sheetInfo != null)
                {
                    //Tạo định dạng các ô theo đúng đơn vị tiền tệ chọn ở PL01
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                    int index_Data_Location_Template_Row_Start = tableInfo.Location.DataLocationTemplateRowStart;
                    String cellId = "";
                    // Builds a "###"-joined list of AB cells, one per table row, starting at the
                    // one-based start row. For example, start 15 with three rows gives
                    // "AB_15###AB_16###AB_17" once the trailing separator is cut.
                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        cellId = cellId + "AB_" + (index_Data_Location_Template_Row_Start + i) + "###";
                    }
                    // With no rows the string is empty, so Substring(0, -3) throws
                    // ArgumentOutOfRangeException, which the catch below logs and rethrows.
                    cellId = cellId.Substring(0, cellId.Length - 3);
                    // Sheet 1 takes its currency code from PeriodInfo here, while CellChange_0
                    // later reads it from BG54 on sheet 0.
                    String maDonViTinh = PeriodInfo.DonViTinhMa;
                    GeneralFunctions.changFormatCell(sheetView1, cellId, maDonViTinh);
                    cellId = ""; //Định dạng ô tổng cộng
                    // The total row comes from the static cell with this path. Its template
                    // RowIndex is one-based, which is why Validate_1 subtracts 1 before indexing
                    // Cells.
                    HTKKCMCCellInfo itemTongCong = sheetInfo.StaticCells.Find(cell => cell.Path == "PLuc_01_DK/tongCong");
                    cellId = "AB_" + itemTongCong.CellTemplate.RowIndex; 
                    GeneralFunctions.changFormatCell(sheetView1, cellId, maDonViTinh);
                    // K19 is the same cell as CellId_PL1_ct9, the value that Validate_1 requires
                    // the total to equal, so it gets the same number format.
                    cellId = "K_19";
                    GeneralFunctions.changFormatCell(sheetView1, cellId, maDonViTinh);

                    // Stores sheet 1's cell types only after all three format calls have run.
                    GeneralFunctions.SaveAllCellTypeOfSheet(sheetView1, sheetInfo, 1);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Xử lý sự kiện cell change (sheet0)
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The sheet-0 logic runs only while sheet 0 is active. iRow and iCol are
                // one-based, which is why each test below adds 1 to a zero-based cell array.
                int activeIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                if (activeIndex == 0)   //0
                {
                    // The default ct34 formula keeps two decimals and turns a zero or negative
                    // product into 0; VND switches it to whole units.
                    SheetView sheetView = winFpSpread.Sheets[0];

                    //Định dạng lại công thức
                    string cell_ct34Value = "IF(ROUND(AV62*AV63/100,2)>0,ROUND(AV62*AV63/100,2),0)";
                    // This block runs only for an edit of the currency name cell P54, and it takes
                    // the code from BG54.
                    if (CellId_LoaiTien[1] + 1 == iRow && CellId_LoaiTien[0] + 1 == iCol)
                    {
                        String cellId = "AV_62###AV_64";
                        String maDonViTinh = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        GeneralFunctions.changFormatCell(sheetView, cellId, maDonViTinh);
                        // VND rounds to whole units. For example, AV62 = 1234.5 and AV63 = 10 give
                        // 123.45 with the default formula and 123 for VND.
                        if (maDonViTinh == "VND")
                        {
                            cell_ct34Value = "IF(ROUND(AV62*AV63/100,0)>0,ROUND(AV62*AV63/100,0),0)";
                        }
                        // The formula is written whatever the currency, so switching away from VND
                        // brings back two-decimal rounding.
                        sheetView.Cells[CellId_ct34[1],CellId_ct34[0]].Formula =cell_ct34Value;

                        #region Tạo định dạng các ô theo đúng đơn vị tiền tệ chọn ở PL01
                        SheetView sheetView1 = winFpSpread.Sheets[1];
                        HTKKCMCSheetInfo sheetInfo1 = ToKhaiInfo.SheetInfos[1];
                        // Sheet 1's AB cells, its total cell and K19 are reformatted with the same
                        // code. tinhCt5 then recopies the AV formulas into AB for every table row.
                        if (sheetInfo1 != null)
                        {
                            HTKKCMCTableInfo tableInfo = sheetInfo1.Tables[0];
                            int index_Data_Location_Template_Row_Start = tableInfo.Location.DataLocationTemplateRowStart;    
                            cellId = "";
                            for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                            {
                                cellId = cellId + "AB_" + (index_Data_Location_Template_Row_Start + i) + "###";
                            }
                            // Unlike AutoBindData_1, an empty table is accepted here: the string
                            // stays empty instead of being cut.
                            if (cellId.Length >= 3)
                                cellId = cellId.Substring(0, cellId.Length - 3);
                            GeneralFunctions.changFormatCell(sheetView1, cellId, maDonViTinh);
                            cellId = ""; //Định dạng ô tổng cộng
                            HTKKCMCCellInfo itemTongCong = sheetInfo1.StaticCells.Find(cell => cell.Path == "PLuc_01_DK/tongCong");
                            cellId = "AB_" + itemTongCong.CellTemplate.RowIndex; 
                            GeneralFunctions.changFormatCell(sheetView1, cellId, maDonViTinh);
                            cellId = "K_19";
                            GeneralFunctions.changFormatCell(sheetView1, cellId, maDonViTinh);
                            tinhCt5(winFpSpread, ToKhaiInfo);
                        }
                        #endregion
                    }

                    // An edit to AV62 or AV63 rebuilds the ct34 formula in AV64, using the
                    // rounding that matches the current code in BG54.
                    if (iRow >= 62 && iRow <= 63 && CellId_ct34[0] + 1 == iCol)
                    {
                        String maDonViTinh = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maDonViTinh == "VND")
                        {
                            cell_ct34Value = "IF(ROUND(AV62*AV63/100,0)>0,ROUND(AV62*AV63/100,0),0)";
                        }
                        sheetView.Cells[CellId_ct34[1], CellId_ct34[0]].Formula = cell_ct34Value;
                    }

                    //Tinh cot 5 trong PLuc 01-1
                    if (iRow >= 62 && iRow <= 64 && CellId_ct34[0] + 1 == iCol)
                    {                        
                        #region Tao ham de tinh cot 5 trong pluc 01-1
                        // Edits to AV62 through AV64 also refresh column AB on sheet 1. An edit to
                        // AV62 or AV63 therefore runs both this call and the block above.
                        tinhCt5(winFpSpread, ToKhaiInfo);
                        #endregion
                    }
                }

                // Saves sheet 0's cell types on every call, even when another sheet was active and
                // nothing changed.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], sheetInfo, 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Xử lý sự kiện cell change (sheet1)
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int activeIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                if (activeIndex == 1)
                {
                    SheetView sheetView = winFpSpread.Sheets[1];

                    // Only an edit in column U of sheet 1 has an effect: the AV formula of that
                    // same row is copied into AB. This is the single-row form of what tinhCt5 does
                    // for all rows, and iRow is one-based, hence the minus 1.
                    if (idxPL1_ColU + 1 == iCol)
                    {
                        sheetView.Cells[(int)iRow - 1, idxPL1_ColAB].Formula = sheetView.Cells[(int)iRow - 1, idxPL1_ColAV].Formula;
                    }
                }

                // Stores sheet 1's cell types on every call, whichever sheet was active.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], 1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)    //0
        {
            try
            {
                // Clicks are handled only while sheet 0 is active. idxRow and idxCol are compared
                // with the zero-based cell arrays directly, unlike the one-based iRow in
                // CellChange_0.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sheetView = winFpSpread.Sheets[0];

                    bool isDaily_duoc_gia_han = Convert.ToBoolean(sheetView.Cells[CellId_ct08[1], CellId_ct08[0]].Value); //TH xin gia han
                    bool isDuoc_gia_han = Convert.ToBoolean(sheetView.Cells[CellId_ct09[1], CellId_ct09[0]].Value); //TH được gia han
                    bool isDuoc_GH_hoac_Xin_GH = isDaily_duoc_gia_han ? isDaily_duoc_gia_han : isDuoc_gia_han;

                    if (idxRow == CellId_ct08[1] && idxCol == CellId_ct08[0])
                    {
                        // If ct08 reads unticked when it is clicked, ct09 is ticked and ct10
                        // unlocked. If it reads ticked, ct09 is unticked and ct10 is locked and
                        // emptied.
                        if (!isDaily_duoc_gia_han)
                        {
                            sheetView.Cells[CellId_ct09[1], CellId_ct09[0]].Value = true;
                            sheetView.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = false;
                        }
                        else
                        {
                            sheetView.Cells[CellId_ct09[1], CellId_ct09[0]].Value = false;
                            sheetView.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = true;
                            sheetView.Cells[CellId_ct10[1], CellId_ct10[0]].Value = "";
                        }
                    }
                    else if (idxRow == CellId_ct09[1] && idxCol == CellId_ct09[0])
                    {
                        // A click on ct09 mirrors the ct08 case. After any of the four branches
                        // the pair holds opposite values and ct10 is unlocked exactly when ct09 is
                        // ticked, which matches the rule in AutoBindData_0 and the date check in
                        // Validate_0.
                        if (!isDuoc_gia_han)
                        {
                            sheetView.Cells[CellId_ct08[1], CellId_ct08[0]].Value = true;
                            sheetView.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = true;
                        }
                        else
                        {
                            sheetView.Cells[CellId_ct08[1], CellId_ct08[0]].Value = false;
                            sheetView.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = false;
                        }
                    }


                    // The ct20 pair is kept exclusive in one direction only. A box that reads
                    // ticked unticks its partner, and one that reads unticked leaves the partner
                    // alone, so both can end unticked.
                    if (idxRow == CellId_ct20_daily[1] && idxCol == CellId_ct20_daily[0])
                    {
                        bool isDailyMS01 = Convert.ToBoolean(sheetView.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);
                        if (isDailyMS01) sheetView.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value = false;
                        return;
                    }
                    else if (idxRow == CellId_ct20_donvi[1] && idxCol == CellId_ct20_donvi[0])
                    {
                        // This is the same one-way rule seen from the unit box. Both branches
                        // return, so a ct20 click never reaches any later step.
                        bool isDonViMS01 = Convert.ToBoolean(sheetView.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                        if (isDonViMS01) sheetView.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = false;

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
        /// Tạo hàm để tình cột 5 trong phụ lục 01-1
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        private void tinhCt5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sheetView1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo1 = ToKhaiInfo.SheetInfos[1];
                if (sheetInfo1 != null)
                {
                    HTKKCMCTableInfo tableInfo = sheetInfo1.Tables[0];
                    // DataLocationTemplateRowStart is one-based, so subtracting 1 gives the
                    // zero-based Cells row of the first table row. Row j of RowsValues maps to
                    // that row plus j.
                    int index_Data_Location_Template_Row_Start = tableInfo.Location.DataLocationTemplateRowStart-1;

                    for (int j = 0; j < tableInfo.RowsValues.Count; j++)
                    {
                        // The formula text is copied, not the value, so in every table row AB
                        // carries the same formula as AV. Validate_1 later compares the two
                        // columns.
                        sheetView1.Cells[index_Data_Location_Template_Row_Start + j, idxPL1_ColAB].Formula = sheetView1.Cells[index_Data_Location_Template_Row_Start + j, idxPL1_ColAV].Formula;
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
        /// 校验
        /// 错误级别：0-没有错误，1-黄色:允许提交，2－粉色:禁止提交
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning"></param>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Both sheets are validated, and each sets its own tab colour. After that, the
            // levelWarning entries can recolour tabs by sheet index: 2 forces pink, 1 turns a
            // white tab yellow, and any other level resets the tab to white.
            try
            {
                /** GOT01 **/
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                // Validate_0 colours only tab 0 and Validate_1 only tab 1, so their order does not
                // matter. The loop below starts from those colours.
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                //--刷新错误级别;
                int indexsheet;
                int levelWarn;
                foreach (KeyValuePair<int, int> keyValue in levelWarning)
                {
                    indexsheet = keyValue.Key;
                    levelWarn = keyValue.Value;
                    // Level 1 changes only a tab that is currently white. A tab that is already
                    // pink or yellow keeps its colour.
                    if (levelWarn == 2 && winFpSpread.TabStrip[indexsheet].BackColor != Color.Pink)
                        winFpSpread.TabStrip[indexsheet].BackColor = Color.Pink;
                    else if (levelWarn == 1 && winFpSpread.TabStrip[indexsheet].BackColor == Color.White)
                        winFpSpread.TabStrip[indexsheet].BackColor = Color.Yellow;
                    else if (levelWarn != 1 && levelWarn != 2)
                        winFpSpread.TabStrip[indexsheet].BackColor = Color.White;
                }
                // Only tabs 0 and 1 decide the result: pink on either one means false. Because any
                // level other than 1 or 2 whitens a tab, an entry {0: 0} turns a pink tab 0 white
                // and can make the result true.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink)
                    return false;
                 else return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // level is only ever raised to 2 in this method. Any failed check sets it, and it
                // picks the tab colour at the end.
                int level = 0;

                #region Check lỗi sheet
                //1. Load message
                string item19E = HTKKFile.GetMessage(sheetView, CellId_E19);
                string item22E = HTKKFile.GetMessage(sheetView, CellId_E22);
                string item25E = HTKKFile.GetMessage("0071");
                string item28E = HTKKFile.GetMessage(sheetView, CellId_E25);
                string item29E = HTKKFile.GetMessage(sheetView, CellId_E29);
                string item31E = HTKKFile.GetMessage(sheetView, CellId_E31);
                string item32E = HTKKFile.GetMessage(sheetView, CellId_E32);
                //2. Get value
                bool isDaily_duoc_gia_han = Convert.ToBoolean(sheetView.Cells[CellId_ct08[1], CellId_ct08[0]].Value); //TH xin gia han
                bool isDuoc_gia_han = Convert.ToBoolean(sheetView.Cells[CellId_ct09[1], CellId_ct09[0]].Value); //TH được gia han
                bool isDonVi = Convert.ToBoolean(sheetView.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                bool isDaiLy = Convert.ToBoolean(sheetView.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);

                //3.Validate

                if (!isDaily_duoc_gia_han && !isDuoc_gia_han)
                {
                    // Exactly one of ct08 and ct09 must be ticked. If neither is ticked, both get
                    // item19E; if both are, both get item22E. Only the valid case clears their
                    // marks.
                    HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct08[1], CellId_ct08[0], item19E, 0);
                    HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct09[1], CellId_ct09[0], item19E, 0);
                    level = 2;
                }
                else if (isDaily_duoc_gia_han && isDuoc_gia_han)
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct08[1], CellId_ct08[0], item22E, 0);
                    HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct09[1], CellId_ct09[0], item22E, 0);
                    level = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sheetView, CellId_ct08[1], CellId_ct08[0], false);
                    HTKKFile.RemoveValidate(sheetView, CellId_ct09[1], CellId_ct09[0], false);
                }

                //VALIDATE NGAY GIA HAN	
                HTKKFile.RemoveValidate(sheetView, CellId_ct10[1], CellId_ct10[0], false);
                // ct10's old mark is cleared first, so the date cell ends unmarked when ct09 is
                // unticked. With ct09 ticked, empty text gets item19E, and text that
                // HTKKFormater.IsDateTime rejects for the pattern dd/MM/yyyy gets item25E.
                if (isDuoc_gia_han)
                {
                    String ngayGiaHanStr = sheetView.Cells[CellId_ct10[1], CellId_ct10[0]].Text;
                    if (String.IsNullOrEmpty(ngayGiaHanStr))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct10[1], CellId_ct10[0], item19E, 0);
                        level = 2;
                    }
                    else
                    {
                        DateTime ngayGiaHan;
                        if (!HTKKFormater.IsDateTime(ngayGiaHanStr, "dd/MM/yyyy", out ngayGiaHan))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct10[1], CellId_ct10[0], item25E, 0);
                            level = 2;
                        }
                    }
                }

                // With an agent tax code, exactly one of the two ct20 boxes must be ticked. If
                // both are ticked they get item28E; if neither is, they get item19E.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (isDonVi && isDaiLy)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct20_daily[1], CellId_ct20_daily[0], item28E, 0);
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct20_donvi[1], CellId_ct20_donvi[0], item28E, 0);
                        level = 2;
                    }
                    else if (!isDonVi && !isDaiLy)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct20_daily[1], CellId_ct20_daily[0], item19E, 0);
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct20_donvi[1], CellId_ct20_donvi[0], item19E, 0);
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetView, CellId_ct20_daily[1], CellId_ct20_daily[0], false);
                        HTKKFile.RemoveValidate(sheetView, CellId_ct20_donvi[1], CellId_ct20_donvi[0], false);
                    }
                }
                else
                {
                    // Without an agent tax code, leaving both boxes unticked is accepted. Only
                    // ticking both is flagged, with item29E.
                    if (isDonVi && isDaiLy)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct20_daily[1], CellId_ct20_daily[0], item29E, 0);
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct20_donvi[1], CellId_ct20_donvi[0], item29E, 0);
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetView, CellId_ct20_daily[1], CellId_ct20_daily[0], false);
                        HTKKFile.RemoveValidate(sheetView, CellId_ct20_donvi[1], CellId_ct20_donvi[0], false);
                    }
                }

                //So sánh đổ màu các giá trị nhập vào theo đơn vị tiền tệ cụ thể
                String maLoaiTien = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                // BG64 holds the reference amount and AV64 the ct34 value. The check allows a gap
                // of 0.1% of the reference, capped at 5 for non-VND codes and at 100000 for VND.
                double tongTienThueNK = ConvertHelpers.ConvertToDouble(sheetView.Cells[CellId_ct34_CThuc[1], CellId_ct34_CThuc[0]].Value);
                double tongTienThueNK_KM = ConvertHelpers.ConvertToDouble(sheetView.Cells[CellId_ct34[1], CellId_ct34[0]].Value);
                double bienThienChoPhep = 0;
                if (maLoaiTien != "VND")
                {
                    // For example, a reference of 1000 in another currency allows a gap of 1. A
                    // reference of 20000 gives 20, which is capped at 5.
                    bienThienChoPhep = Math.Abs(tongTienThueNK) * 0.001 < 5 ? Math.Abs(tongTienThueNK) * 0.001 : 5;
                }
                else
                {
                    // For example, a VND reference of 50000000 allows 50000. A reference of
                    // 300000000 gives 300000, which is capped at 100000.
                    bienThienChoPhep = Math.Abs(tongTienThueNK) * 0.001 < 100000 ? Math.Abs(tongTienThueNK) * 0.001 : 100000;
                }
                // The old mark is removed first, so a value back within range ends up unmarked.
                HTKKFile.RemoveValidateBackGround(sheetView, CellId_ct34[1], CellId_ct34[0]);
                // Absolute values are compared, so the sign is ignored. For example, a VND
                // reference of 50000000 and an AV64 of 50060000 differ by 60000, above the 50000
                // allowed, so AV64 turns pink with item32E.
                if (Math.Abs(tongTienThueNK_KM) > Math.Abs(tongTienThueNK) + bienThienChoPhep || Math.Abs(tongTienThueNK_KM) < Math.Abs(tongTienThueNK) - bienThienChoPhep)
                {
                    if (maLoaiTien != "VND")
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct34[1], CellId_ct34[0], item31E, 0);
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct34[1], CellId_ct34[0], item32E, 0);
                    }
                    level = 2;
                }

                //VALIDATE THONG TIN NGUOI DAI DIEN THEO PHAP LUAT
                int[] arr_cell = { 58, 59, 60, 61 };
                // Cells AN58 to AN61 must each hold text. Each is cleared first and marked with
                // item19E when empty. After this loop, tab 0 becomes pink when level is 2 and
                // white when it stayed 0.
                for (int i = 0; i < arr_cell.Length; i++)
                {
                    int[] idCell = GeneralFunctions.ArrayCellId("AN_" + arr_cell[i]);
                    HTKKFile.RemoveValidate(sheetView, idCell[1], idCell[0], false);
                    string item = sheetView.Cells[idCell[1], idCell[0]].Text;
                    if (String.IsNullOrEmpty(item))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, idCell[1], idCell[0], item19E, 0);
                        level = 2;
                    }
                }

                //nếu có lỗi thì đổi nền chỉ báo sheet thành pink
                if (level == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Sheet 0 is read only for the currency code and the item31E and item32E messages.
                // Sheet 1 holds the table being checked.
                SheetView sheetView = winFpSpread.Sheets[0];
                SheetView sheetView1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo1 = ToKhaiInfo.SheetInfos[1];
                // With no second sheet the method returns before touching tab 1, so that tab keeps
                // its previous colour.
                if (sheetInfo1 == null) return;

                int level = 0;

                #region Check lỗi sheet
                //1. Load message
                string item19E = HTKKFile.GetMessage(sheetView1, CellId_E19);
                string item13E = HTKKFile.GetMessage(sheetView1, CellId_E13);
                string item28E = HTKKFile.GetMessage(sheetView1, CellId_E28);
                string item30E = HTKKFile.GetMessage(sheetView1, CellId_E30);
                string item31E = HTKKFile.GetMessage(sheetView, CellId_E31);
                string item32E = HTKKFile.GetMessage(sheetView, CellId_E32);
                //2. Get value
                HTKKCMCTableInfo tableInfo = (sheetInfo1 != null && sheetInfo1.Tables != null && sheetInfo1.Tables.Count > 0) ? sheetInfo1.Tables[0] : null;
                // The footer cell (path "pathU29") must equal 100, and the total cell must equal
                // K19. Both templates use one-based indexes, so each use subtracts 1.
                HTKKCMCCellInfo itemFooter = sheetInfo1.StaticCells.Find(cell => cell.Path == "pathU29");
                HTKKCMCCellInfo itemTongCong = sheetInfo1.StaticCells.Find(cell => cell.Path == "PLuc_01_DK/tongCong");
                // This flag is set once any row needs validation. The footer and total checks
                // after the loop fail only when it is true.
                bool validate_100_Count_If_Have_Hang_Thue_To_Khai = false;
                //3.Validate
                if (tableInfo != null)
                {
                    // Subtracting 1 turns the one-based template start into the zero-based Cells
                    // row of table row 0.
                    int index_Data_Location_Template_Row_Start = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    // valueTemp is sized from the row template and reused across rows. Slots 0, 1,
                    // 2 and 4 take the text of columns D, L, U and AL; any other slot keeps null.
                    string[] valueTemp = new String[tableInfo.RowsInfo.Cells.Count];
                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        valueTemp[0] = sheetView1.Cells[index_Data_Location_Template_Row_Start + i, idxPL1_ColD].Text;
                        valueTemp[1] = sheetView1.Cells[index_Data_Location_Template_Row_Start + i, idxPL1_ColL].Text;
                        valueTemp[2] = sheetView1.Cells[index_Data_Location_Template_Row_Start + i, idxPL1_ColU].Text;
                        valueTemp[4] = sheetView1.Cells[index_Data_Location_Template_Row_Start + i, idxPL1_ColAL].Text;
                        // The four texts are joined to test for an empty row. For example, empty
                        // D, L and U with "0,0000" in AL count as empty.
                        String valueOfRow = valueTemp[0] + valueTemp[1] + valueTemp[2] + valueTemp[4];
                        if (String.IsNullOrEmpty(valueOfRow) || valueOfRow.Equals("0,0000"))
                        {
                            HTKKFile.RemoveValidate(sheetView1, index_Data_Location_Template_Row_Start + i, idxPL1_ColD, false);
                            HTKKFile.RemoveValidate(sheetView1, index_Data_Location_Template_Row_Start + i, idxPL1_ColL, false);
                            HTKKFile.RemoveValidateBackGround(sheetView1, itemFooter.CellTemplate.RowIndex - 1, itemFooter.CellTemplate.ColIndex - 1);
                            HTKKFile.RemoveValidateBackGround(sheetView1, itemTongCong.CellTemplate.RowIndex - 1, itemTongCong.CellTemplate.ColIndex - 1);
                            // The loop stops at the first empty row, so rows after it are neither
                            // checked nor cleared. The footer and total marks cleared here are set
                            // again by the total checks below.
                            break;
                        }
                        // GeneralFunctions.HaveToValidateRow decides from the row template and the
                        // collected texts whether this row is checked. Rows it skips get their D
                        // and L marks, and the footer and total marks, cleared.
                        bool haveToValidate = GeneralFunctions.HaveToValidateRow(tableInfo.RowsInfo, valueTemp);
                        if (haveToValidate) validate_100_Count_If_Have_Hang_Thue_To_Khai = true;
                        if (!haveToValidate)
                        {
                            HTKKFile.RemoveValidate(sheetView1, index_Data_Location_Template_Row_Start + i, idxPL1_ColD, false);
                            HTKKFile.RemoveValidate(sheetView1, index_Data_Location_Template_Row_Start + i, idxPL1_ColL, false);
                            HTKKFile.RemoveValidateBackGround(sheetView1, itemFooter.CellTemplate.RowIndex - 1, itemFooter.CellTemplate.ColIndex - 1);
                            HTKKFile.RemoveValidateBackGround(sheetView1, itemTongCong.CellTemplate.RowIndex - 1, itemTongCong.CellTemplate.ColIndex - 1);
                        }
                        else
                        {
                            //GOT-01-10: kiểm tra ma so thue dai ly
                            if (!ValidateBase.CheckMaSoThue(valueTemp[0]))
                            {
                                // Column D must pass ValidateBase.CheckMaSoThue; otherwise it is
                                // marked with item13E. A passing value has its mark cleared.
                                HTKKFile.SetNodeBackGroundPink(sheetView1, index_Data_Location_Template_Row_Start + i, idxPL1_ColD, item13E, 0);
                                level = 2;
                            }
                            else HTKKFile.RemoveValidate(sheetView1, index_Data_Location_Template_Row_Start + i, idxPL1_ColD, false);
                            //Validate GOT-01-23: kiểm tra lại tiền thuế nhập khẩu tương ứng
                            //So sánh đổ màu các giá trị nhập vào theo đơn vị tiền tệ cụ thể
                            String maLoaiTien = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                            // The one-based row in these cell ids is the zero-based row plus 1.
                            // For example, with DataLocationTemplateRowStart 15 and i = 0, this
                            // builds "AB_15" and "AV_15".
                            int[] cellIdMAX = GeneralFunctions.ArrayCellId("AB_" + (index_Data_Location_Template_Row_Start + i + 1));
                            int[] cellIdMIN = GeneralFunctions.ArrayCellId("AV_" + (index_Data_Location_Template_Row_Start + i + 1));
                            // The reference is read from column AV and the compared value from
                            // column AB, whose formula tinhCt5 and CellChange_1 copy from AV. Only
                            // the AB cell is ever marked.
                            double tongTienThueNK_MAX = ConvertHelpers.ConvertToDouble(sheetView1.Cells[cellIdMIN[1], cellIdMIN[0]].Value);
                            double tongTienThueNK_KM = ConvertHelpers.ConvertToDouble(sheetView1.Cells[cellIdMAX[1], cellIdMAX[0]].Value);
                            double bienThienChoPhep = 0;
                            HTKKFile.RemoveValidateBackGround(sheetView1, cellIdMAX[1], cellIdMAX[0]);
                            // The tolerance and comparison follow the ct34 rule in Validate_0:
                            // 0.1% of the AV value, capped at 5, or at 100000 for VND, with signs
                            // ignored.
                            if (maLoaiTien != "VND")
                            {
                                bienThienChoPhep = Math.Abs(tongTienThueNK_MAX) * 0.001 < 5 ? Math.Abs(tongTienThueNK_MAX) * 0.001 : 5;
                            }
                            else
                            {
                                bienThienChoPhep = Math.Abs(tongTienThueNK_MAX) * 0.001 < 100000 ? Math.Abs(tongTienThueNK_MAX) * 0.001 : 100000;
                            }
                            if (Math.Abs(tongTienThueNK_KM) > Math.Abs(tongTienThueNK_MAX) + bienThienChoPhep || Math.Abs(tongTienThueNK_KM) < Math.Abs(tongTienThueNK_MAX) - bienThienChoPhep)
                            {
                                if (maLoaiTien != "VND")
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView1, cellIdMAX[1], cellIdMAX[0], item31E, 0);
                                }
                                else
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView1, cellIdMAX[1], cellIdMAX[0], item32E, 0);
                                }

                                level = 2;
                            }
                        }
                    }
                    //VALIDATE TONG CONG	
                    double memberPer = Convert.ToDouble(sheetView1.Cells[itemFooter.CellTemplate.RowIndex - 1, itemFooter.CellTemplate.ColIndex - 1].Value);
                    double memberSum = Convert.ToDouble(sheetView1.Cells[itemTongCong.CellTemplate.RowIndex - 1, itemTongCong.CellTemplate.ColIndex - 1].Value);
                    double tyLe = Convert.ToDouble(sheetView1.Cells[CellId_PL1_ct9[1], CellId_PL1_ct9[0]].Value);
                    // The footer uses exact equality with no tolerance. For example, a footer of
                    // 99.99 is flagged with item28E.
                    if (memberPer != 100 && validate_100_Count_If_Have_Hang_Thue_To_Khai)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView1, itemFooter.CellTemplate.RowIndex - 1, itemFooter.CellTemplate.ColIndex - 1, item28E, 0);
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround(sheetView1, itemFooter.CellTemplate.RowIndex - 1, itemFooter.CellTemplate.ColIndex - 1);
                    }
                    // The total must equal K19 exactly; otherwise it is marked with item30E. When
                    // no row was validated, both marks are cleared.
                    if (memberSum != tyLe && validate_100_Count_If_Have_Hang_Thue_To_Khai)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView1, itemTongCong.CellTemplate.RowIndex - 1, itemTongCong.CellTemplate.ColIndex - 1, item30E, 0);
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround(sheetView1, itemTongCong.CellTemplate.RowIndex - 1, itemTongCong.CellTemplate.ColIndex - 1);
                    }
                }
                // Tab 1 turns pink when any check above set level to 2, and white otherwise.
                if (level == 2)
                    winFpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[1].BackColor = Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
