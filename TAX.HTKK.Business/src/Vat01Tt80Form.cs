/*
 * Drives a spreadsheet declaration made of a main sheet at index 0 and appendix sheets at indexes
 * 1 to 7. Public members whose suffix is a sheet index fill defaults, react to cell edits,
 * refresh, clear and recompute totals, and isValidDuLieuTK marks bad cells and colours each tab.
 * Amounts flow from appendix detail tables into summary tables through GeneralFunctions helpers,
 * and from sheets 5 to 7 into indicators 32 and 33 on the main sheet. AutoBindData_0 stores the
 * declaration in _ToKhaiInfo, which the refresh and clear members for sheets 5 to 7 read, so it
 * must run first. Most members log and swallow exceptions, but a few rethrow.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds state for each instance: the row and key snapshots for sheets 2 to 4 and the
    /// declaration captured at bind time. Both belong to whichever declaration was bound last on
    /// this instance.
    /// </summary>
    public class Vat01Tt80Form
    {
        /// <summary>
        /// These sheet indexes are used both on ToKhaiInfo.SheetInfos and on the spread's Sheets
        /// collection, so the two collections must keep the same order for the index to reach the
        /// matching view and info.
        /// </summary>
        private int idx01_2_GTGT = 1;
        private int idx01_3_GTGT = 2;
        private int idx01_6_CSSX_GTGT = 3;
        private int idx01_6_VT_GTGT = 4;
        /// <summary>
        /// Zero-based cell positions parsed once from letter_row ids. Element 0 is the column and
        /// element 1 the row, which matches every Cells[id[1], id[0]] access in this class. These
        /// four are passed to the province helpers in AutoBindData_0 and checkTKChinh.
        /// </summary>
        private int[] cell11b = GeneralFunctions.ArrayCellId("D_24");
        private int[] cell11bMa = GeneralFunctions.ArrayCellId("P_24");
        private int[] cell11a = GeneralFunctions.ArrayCellId("D_26");
        private int[] cell09 = GeneralFunctions.ArrayCellId("B_16");
        /// <summary>
        /// Index of the appendix whose rate names are refilled on XML import and whose rate "5"
        /// rows are totalled against L47 of the main sheet during validation.
        /// </summary>
        private int sheetIdxPL_MGT = 5;
        /// <summary>
        /// Row and key snapshots for sheets 2, 3 and 4. UpdateAllChoTongTheoTinhDuLieuCu replaces
        /// the Old list of the sheet it is given, and each sheet's Refresh and ClearData members
        /// empty both lists of that sheet.
        /// </summary>
        private List<string> _listKeyAndRowTo_Pl01_2 = new List<string>();
        private List<string> _listRowAndKeyOld_Pl01_2 = new List<string>();
        private List<string> _listKeyAndRowTo_Pl_01_6CSSX = new List<string>();
        private List<string> _listRowAndKeyOld_Pl_01_6CSSX = new List<string>();
        private List<string> _listKeyAndRowTo_Pl_01_6DVVT = new List<string>();
        private List<string> _listRowAndKeyOld_Pl_01_6DVVT = new List<string>();
        /// <summary>
        /// Main-sheet cell ids kept as text. The matching properties below parse them on every
        /// access, so changing one string moves every read and write of that indicator at once.
        /// </summary>
        private string cellId_maNNKD = "P_4";
        private string cellId_tenNNKD = "Q_4";
        private string cellId_maTieuMuc = "L_27";
        private string cellId_ct21 = "I_36";
        private string cellId_ct22 = "L_37";
        private string cellId_ct30 = "J_47";
        private string cellId_ct31 = "L_47";
        private string cellId_ct32 = "J_48";
        /// <summary>
        /// One-based column numbers from ColumnLettersToIndex. Each use subtracts 1 before indexing
        /// Cells: column C gives 3, which is cell column 2.
        /// </summary>
        private int odrColC = HTKKFile.ColumnLettersToIndex("C");
        private int odrColD = HTKKFile.ColumnLettersToIndex("D");
        private int odrColE = HTKKFile.ColumnLettersToIndex("E");
        private int odrColL = HTKKFile.ColumnLettersToIndex("L");
        private int odrColG = HTKKFile.ColumnLettersToIndex("G");
        private int odrColH = HTKKFile.ColumnLettersToIndex("H");
        private int odrColI = HTKKFile.ColumnLettersToIndex("I");
        private int odrColP = HTKKFile.ColumnLettersToIndex("P");
        /// <summary>
        /// L28 receives the name found for the code written to L27.
        /// </summary>
        private int[] cellTenTieuMuc = GeneralFunctions.ArrayCellId("L_28");
        /// <summary>
        /// Declaration captured by AutoBindData_0. It stays null until that method runs, and until
        /// then the refresh and clear members for sheets 5 to 7 fail inside their try blocks and
        /// only log.
        /// </summary>
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        /// <summary>
        /// Each get parses the id again and returns a new array, in which [0] is the column and [1]
        /// the row.
        /// </summary>
        private int[] CellId_maNNKD
        {
            get { return GeneralFunctions.ArrayCellId(cellId_maNNKD); }
        }

        private int[] CellId_tenNNKD
        {
            get { return GeneralFunctions.ArrayCellId(cellId_tenNNKD); }
        }

        private int[] CellId_maTieuMuc
        {
            get { return GeneralFunctions.ArrayCellId(cellId_maTieuMuc); }
        }

        private int[] CellId_ct21
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct21); }
        }

        private int[] CellId_ct22
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct22); }
        }

        private int[] CellId_ct30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct30); }
        }

        private int[] CellId_ct31
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct31); }
        }

        private int[] CellId_ct32
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct32); }
        }

        /// <summary>
        /// An empty string is returned for every period and header node, so this form refuses no
        /// period here.
        /// </summary>
        public string CheckPeriod(HTKKPeriodInfo PeriodInfo, XmlNode TTinChungNode)
        {
            return string.Empty;
        }

        #region AutoBindData
        /// <summary>
        /// Hàm thực hiện điền dữ liệu mặc định cho tờ khai chính
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            // Every step shares one try block. A failure at any point, such as a catalogue file
            // that cannot be opened, is logged, and the defaults after that point are not written.
            try
            {
                // The declaration is captured here because Refresh_5 to Refresh_7 and ClearData_5
                // to ClearData_7 read this field instead of a parameter.
                _ToKhaiInfo = ToKhaiInfo;
                int[] cellLoaiToKhai = GeneralFunctions.ArrayCellId("K_27");
                // A return of type "C" sets the flag cell to 1, and every other type sets it to 0.
                sView.Cells[cellLoaiToKhai[1], cellLoaiToKhai[0]].Value = PeriodInfo.LoaiToKhai == "C" ? 1 : 0;
                // The code from TieuMucHachToanVal goes to P4. Its name, looked up in
                // Catalogue_DM_NNKD.xml under the 01_GTGT_TT80 prefix, goes to Q4, and an unknown
                // code leaves Q4 empty.
                sView.Cells[CellId_maNNKD[1], CellId_maNNKD[0]].Text = PeriodInfo.TieuMucHachToanVal;
                sView.Cells[CellId_tenNNKD[1], CellId_tenNNKD[0]].Text = getTenNNKD(PeriodInfo.TieuMucHachToanVal);
                // The sub-item code follows from the business-line code: "01" gives 1705, "05"
                // gives 1704, and any other value gives 1701.
                if (PeriodInfo.TieuMucHachToanVal.Equals("01"))
                {
                    sView.Cells[CellId_maTieuMuc[1], CellId_maTieuMuc[0]].Text = "1705";
                }
                else if (PeriodInfo.TieuMucHachToanVal.Equals("05"))
                {
                    sView.Cells[CellId_maTieuMuc[1], CellId_maTieuMuc[0]].Text = "1704";
                }
                else
                {
                    sView.Cells[CellId_maTieuMuc[1], CellId_maTieuMuc[0]].Text = "1701";
                }
                // The start date of the period decides which name GetTenTmByMaTm returns for the
                // code written to L27.
                DateTime ngayDauKy = GeneralFunctions.GetNgayDauKyKeKhai(TTinChung, PeriodInfo);
                // The code is read back from the cell, not from the branch above, so the name
                // always matches what the sheet shows.
                string maTM = sView.Cells[CellId_maTieuMuc[1], CellId_maTieuMuc[0]].Text.Trim();
                string tenTM = GeneralFunctions.GetTenTmByMaTm(maTM, ngayDauKy);
                sView.Cells[cellTenTieuMuc[1], cellTenTieuMuc[0]].Value = tenTM;
                // Passing true reapplies the lock without asking when the I36 checkbox is already
                // ticked in the bound data. The boolean result is not used on this path.
                XuLyCheckboxCt21(sView.FpSpread, true, ToKhaiInfo, TTinChung.mst, DicSheet);
                // This is zero-based row 36, which is Excel row 37, the same row that the "P37"
                // formula refers to.
                int rowCt43 = 36;
                // These are converted to zero-based columns for the Cells indexer: L and P become
                // 11 and 15.
                int colL = odrColL - 1;
                int colP = odrColP - 1;
                // A null result, which is returned unless the return is of type "C" and an earlier
                // file yields a value, is written as 0, so P37 always holds a number after
                // binding.
                double? preCt43 = GetPreperiod_CT43Value(PeriodInfo, ToKhaiInfo, HeaderInfo);
                sView.Cells[rowCt43, colP].Value = preCt43.GetValueOrDefault(0d);
                // Data loaded from a file and returns of type "B" keep the stored indicator 43 as
                // a plain value. Otherwise, L37 is made to follow the previous-period value
                // written to P37 on the line above.
                if (ToKhaiInfo.SheetInfos[0].IsReadDataFile || PeriodInfo.LoaiToKhai == "B")
                {
                    sView.Cells[rowCt43, colL].ResetFormula();
                }
                else
                {
                    sView.Cells[rowCt43, colL].Formula = "P37";
                }
                // Running this on bind makes the lock on the indicator 39 cell match the indicator
                // 38 value already present in the sheet.
                XuLyChiTieu40(sView, ToKhaiInfo.SheetInfos[0], true);
                HTKKCMCTTinChungInfo headerTTinChung = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // The rows of B16 and D26 are passed one-based, hence the +1 on their zero-based
                // ids, while the D24 and P24 ids are passed as arrays.
                GeneralFunctions.ThayDoiTinhTheoCQT2Cap(headerTTinChung, sView, PeriodInfo, ToKhaiInfo.SheetInfos[0], cell09[1] + 1, cell11a[1] + 1, cell11b, cell11bMa);
                // Sets P9 to V9 from which appendix sheet infos exist. TinhCt33TrenToKhai later
                // reads T9 to V9 to choose the source of indicator 33.
                SetCoPhuLucHayKhong(sView, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Stores the row and key snapshot of sheet 2 in _listRowAndKeyOld_Pl01_2 when that sheet
        /// is bound. A failure is logged.
        /// </summary>
        public void AutoBindData_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                UpdateAllChoTongTheoTinhDuLieuCu(sView.FpSpread, ToKhaiInfo, idx01_3_GTGT);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void AutoBindData_3(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            // Stores the sheet 3 snapshot. UpdateAllChoTongTheoTinhDuLieuCu logs its own failures,
            // so this member has no try block of its own.
            UpdateAllChoTongTheoTinhDuLieuCu(sView.FpSpread, ToKhaiInfo, idx01_6_CSSX_GTGT);
        }

        public void AutoBindData_4(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            // Stores the sheet 4 snapshot in the same way as AutoBindData_3.
            UpdateAllChoTongTheoTinhDuLieuCu(sView.FpSpread, ToKhaiInfo, idx01_6_VT_GTGT);
        }

        /// <summary>
        /// Hàm thực hiện tạo nút tải mẫu bảng kê
        /// </summary>
        public void AutoBindData_5(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // C1 of sheet 5 holds the template download button. ButtonClick_5 reacts to
                // zero-based cell (0, 2), which is this cell.
                int[] cellId = GeneralFunctions.ArrayCellId("C_1");
                if (Convert.ToString(sView.Cells[cellId[1], cellId[0]].CellType) != "ButtonCellType")
                {
                    ButtonCellType button = new ButtonCellType();
                    // The button is built only when the string form of the cell type differs from
                    // "ButtonCellType", so binding again keeps the existing button. TwoState false
                    // makes a push button that keeps no pressed state.
                    button.TwoState = false;
                    button.Text = "Mẫu tải bảng kê";
                    button.ShadowSize = 0;
                    button.TextColor = Color.Blue;
                    sView.Cells[cellId[1], cellId[0]].CellType = button;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void AutoBindData_6(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // B2 holds the appendix title. AutoBindData_7 writes the same cell id on its own
                // sheet.
                int[] cellId = GeneralFunctions.ArrayCellId("B_2");
                string title = "";
                // Only the period types "M" and "Q" are handled. Any other type leaves the title
                // empty and clears B2.
                if (PeriodInfo.KieuKy == "M")
                {
                    int thang = ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);
                    // A month that does not parse becomes 0, and with it no title matches, so the
                    // cell is cleared.
                    if (PeriodInfo.Nam.Equals("2023") && (thang >= 6 && thang <= 12))
                    {
                        title = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                    }
                    else if (PeriodInfo.Nam.Equals("2024") && (thang >= 1 && thang <= 6))
                    {
                        title = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    // In the quarterly case, the first listed year gives the first title to every
                    // quarter except "1", and the second listed year gives the second title to
                    // quarters "1" and "2". Any other quarter clears the title.
                    if (PeriodInfo.Nam.Equals("2023") && PeriodInfo.Quy != "1")
                    {
                        title = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                    }
                    else if (PeriodInfo.Nam.Equals("2024") && (PeriodInfo.Quy == "1" || PeriodInfo.Quy == "2"))
                    {
                        title = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                    }
                }
                // Periods outside both resolution windows write an empty title, which clears any
                // earlier one.
                sView.Cells[cellId[1], cellId[0]].Text = title;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void AutoBindData_7(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // Uses the same title cell as AutoBindData_6, with three titles chosen by year and
                // by month or quarter.
                int[] cellId = GeneralFunctions.ArrayCellId("B_2");
                string title = "";
                if (PeriodInfo.KieuKy == "M")
                {
                    // Every month of 2024 takes the first title. For 2025, months up to 6 take the
                    // second title and later months take the third.
                    int thang = ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);
                    // A month that fails to parse becomes 0, so in the second listed year it
                    // passes the thang <= 6 test and takes the second title.
                    if (PeriodInfo.Nam.Equals("2024"))
                    {
                        title = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 142/2024/QH15";
                    }
                    else if (PeriodInfo.Nam.Equals("2025") && thang <= 6)
                    {
                        title = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 174/2024/QH15";
                    }
                    else if (PeriodInfo.Nam.Equals("2025") && thang > 6 || PeriodInfo.Nam.Equals("2026"))
                    {
                        // The condition above groups as (second year and month above 6) or third
                        // year, because && binds tighter than ||. As a result, every month of the
                        // third year takes this title whatever its number.
                        title = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 204/2025/QH15";
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    // In the quarterly case, quarters "1" and "2" of the first listed year match
                    // no branch and leave B2 empty, while in the monthly case every month of that
                    // year has a title.
                    if (PeriodInfo.Nam.Equals("2024") && (PeriodInfo.Quy == "3" || PeriodInfo.Quy == "4"))
                    {
                        title = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 142/2024/QH15";
                    }
                    else if (PeriodInfo.Nam.Equals("2025") && (PeriodInfo.Quy == "1" || PeriodInfo.Quy == "2"))
                    {
                        title = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 174/2024/QH15";
                    }
                    else if (PeriodInfo.Nam.Equals("2025") && (PeriodInfo.Quy == "3" || PeriodInfo.Quy == "4") || PeriodInfo.Nam.Equals("2026"))
                    {
                        // As in the monthly case, && binds first, so any quarter value of the
                        // third listed year takes this title.
                        title = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 204/2025/QH15";
                    }
                }
                sView.Cells[cellId[1], cellId[0]].Text = title;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        /// <summary>
        /// Hàm thực hiện tính toán lại các bảng phụ lục sau khi nhập XML
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // The appendices are finished in sheet order 5, 1, 2, 3, 4. They share one try block,
            // so a failure in one is logged and the later ones are skipped.
            try
            {
                // This indexer is read before the null check, and the sheet at index 5 must exist
                // in the spread.
                HTKKCMCSheetInfo sInfoMgt = ToKhaiInfo.SheetInfos[sheetIdxPL_MGT];
                SheetView sViewMgt = winFpSpread.Sheets[sheetIdxPL_MGT];
                if (sInfoMgt != null)
                {
                    // This is the zero-based column index, whereas the SetLaiDongCon calls below
                    // receive one-based indexes.
                    int colTenThueSuat = HTKKFile.ColumnLettersToIndex("E") - 1;
                    int colThueSuat = HTKKFile.ColumnLettersToIndex("I") - 1;
                    foreach (HTKKCMCTableInfo tbl in sInfoMgt.Tables)
                    {
                        // Zero-based first data row. Each of the RowsValues.Count rows has its
                        // rate name refreshed from its rate code.
                        int rowStart = tbl.Location.DataLocationTemplateRowStart - 1;
                        for (int j = 0; j < tbl.RowsValues.Count; j++)
                        {
                            string maThueSuat = sViewMgt.Cells[rowStart + j, colThueSuat].Text;
                            sViewMgt.Cells[rowStart + j, colTenThueSuat].Text = getTenThueSuat(maThueSuat);
                        }
                    }
                }

                if (ToKhaiInfo.SheetInfos[idx01_2_GTGT] != null)
                {
                    // These are one-based column numbers, as SetLaiDongCon receives them. The T to
                    // AO and J to AP pairs are the same ones that CellChange_1 reapplies after
                    // edits of columns C, T or J.
                    int colJ = HTKKFile.ColumnLettersToIndex("J");
                    int colT = HTKKFile.ColumnLettersToIndex("T");
                    int colAO = HTKKFile.ColumnLettersToIndex("AO");
                    int colAP = HTKKFile.ColumnLettersToIndex("AP");
                    GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[idx01_2_GTGT], ToKhaiInfo.SheetInfos[idx01_2_GTGT], -1, -1, colT, colAO, 0);
                    GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[idx01_2_GTGT], ToKhaiInfo.SheetInfos[idx01_2_GTGT], -1, -1, colJ, colAP, 0);
                    foreach (HTKKCMCTableInfo tbl in ToKhaiInfo.SheetInfos[idx01_2_GTGT].Tables)
                    {
                        // The row start is not reduced by one here, unlike the loop above. It is
                        // passed as a one-based row to UpdateFromSViewToSInfo.
                        int rowStart = tbl.Location.DataLocationTemplateRowStart;
                        for (int j = 0; j < tbl.RowsValues.Count; j++)
                            GeneralFunctions.UpdateFromSViewToSInfo(winFpSpread.Sheets[idx01_2_GTGT], rowStart + j, -1, tbl.RowsInfo, tbl);
                    }
                    // The column 10 and 12 totals are computed only after the view rows have been
                    // copied back into the table info above.
                    TinhLaiTongCot10_12_PL01_2(winFpSpread, ToKhaiInfo);
                }

                if (ToKhaiInfo.SheetInfos[idx01_3_GTGT] != null)
                {
                    // The old row and key snapshot is taken before the totals are rebuilt, so the
                    // rebuild can compare against the state before the import.
                    UpdateAllChoTongTheoTinhDuLieuCu(winFpSpread, ToKhaiInfo, idx01_3_GTGT);
                    // Passing -1 asks for a full recomputation, which rebuilds the summary table
                    // of sheet 2 from its Tables[0].
                    TongTheoTungTinhPL_01_2(winFpSpread, ToKhaiInfo, -1);
                    int colJ = HTKKFile.ColumnLettersToIndex("J");
                    int colAQ = HTKKFile.ColumnLettersToIndex("AQ");
                    // Reapplies the J to AQ pairing that CellChange_2 applies after edits of
                    // columns C or J.
                    GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[idx01_3_GTGT], ToKhaiInfo.SheetInfos[idx01_3_GTGT], -1, -1, colJ, colAQ, 0);
                    foreach (HTKKCMCTableInfo tbl in ToKhaiInfo.SheetInfos[idx01_3_GTGT].Tables)
                    {
                        int rowStart = tbl.Location.DataLocationTemplateRowStart;
                        for (int j = 0; j < tbl.RowsValues.Count; j++)
                            GeneralFunctions.UpdateFromSViewToSInfo(winFpSpread.Sheets[idx01_3_GTGT], rowStart + j, -1, tbl.RowsInfo, tbl);
                    }
                }

                if (ToKhaiInfo.SheetInfos[idx01_6_CSSX_GTGT] != null)
                {
                    // Sheet 3 follows the same order as sheet 2: snapshot, full recomputation,
                    // then the sign-dependent N and P columns, then renumbering of Tables[1].
                    UpdateAllChoTongTheoTinhDuLieuCu(winFpSpread, ToKhaiInfo, idx01_6_CSSX_GTGT);
                    TinhTongTheoTinhPl01_3(winFpSpread, ToKhaiInfo, -1);
                    TinhCot_17_21_Pl_01_6CSSX(winFpSpread.Sheets[idx01_6_CSSX_GTGT], ToKhaiInfo.SheetInfos[idx01_6_CSSX_GTGT]);
                    // Tables[1] of this sheet must exist, or the exception is logged and the later
                    // appendices are skipped.
                    GeneralFunctions.fpSpReindexingTableTemplate(winFpSpread.Sheets[idx01_6_CSSX_GTGT], ToKhaiInfo.SheetInfos[idx01_6_CSSX_GTGT].Tables[1]);
                    // Unlike SetLaiDongCon, BindDataCQTInTable receives zero-based columns here:
                    // U, T and H become 20, 19 and 7.
                    HTKKCMCTableInfo tblCssx = ToKhaiInfo.SheetInfos[idx01_6_CSSX_GTGT].Tables[0];
                    int colU = HTKKFile.ColumnLettersToIndex("U") - 1;
                    int colT = HTKKFile.ColumnLettersToIndex("T") - 1;
                    int colH = HTKKFile.ColumnLettersToIndex("H") - 1;
                    GeneralFunctions.BindDataCQTInTable(winFpSpread.Sheets[idx01_6_CSSX_GTGT], tblCssx, colU, colT, colH);
                }

                if (ToKhaiInfo.SheetInfos[idx01_6_VT_GTGT] != null)
                {
                    // Sheet 4 gets the snapshot and the full recomputation, then the same binding
                    // with columns T, S and H, which become 19, 18 and 7.
                    UpdateAllChoTongTheoTinhDuLieuCu(winFpSpread, ToKhaiInfo, idx01_6_VT_GTGT);
                    TinhTongTheoTinhPl01_4(winFpSpread, ToKhaiInfo, -1);
                    HTKKCMCTableInfo tblVt = ToKhaiInfo.SheetInfos[idx01_6_VT_GTGT].Tables[0];
                    int colT = HTKKFile.ColumnLettersToIndex("T") - 1;
                    int colS = HTKKFile.ColumnLettersToIndex("S") - 1;
                    int colH = HTKKFile.ColumnLettersToIndex("H") - 1;
                    GeneralFunctions.BindDataCQTInTable(winFpSpread.Sheets[idx01_6_VT_GTGT], tblVt, colT, colS, colH);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns the name for a rate code, or an empty string when no item matches. A catalogue
        /// file that cannot be opened, or an item without a Value attribute, throws to the caller.
        /// </summary>
        private string getTenThueSuat(string maThueSuat)
        {
            string ten = "";
            XmlDataDocument sb = new XmlDataDocument();
            // A null resolver keeps the loader from fetching external entities or DTDs named in
            // the catalogue file.
            sb.XmlResolver = null;
            // The catalogue file is opened and parsed again on every call, once for each row being
            // named.
            using (FileStream fs = new FileStream(HTKKConfig.INTERFACE_INI + @"\DM_thue_suat_01_GTGT.xml", FileMode.Open, FileAccess.Read))
            {
                sb.Load(fs);
            }
            // Items are scanned in document order, and the first whose code part equals maThueSuat
            // supplies the name.
            XmlNodeList elemList = sb.GetElementsByTagName("Item");
            foreach (XmlNode item in elemList)
            {
                // Each item must have a Value attribute of the form "code###name". Items with
                // fewer parts are skipped, and an unknown code gives an empty name.
                string value = item.Attributes["Value"].Value;
                string[] arrVal = Regex.Split(value, "###");
                if (arrVal.Length < 2) continue;
                if (maThueSuat == arrVal[0])
                {
                    ten = arrVal[1];
                    break;
                }
            }
            return ten;
        }

        #region Validate
        /// <summary>
        /// Hàm thực hiện kiểm tra dữ liệu tờ khai và các phụ lục, tô màu tab tương ứng (Pink - Lỗi, Yellow - Cảnh báo, White - Bình thường)
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Every sheet is checked and its tab coloured. The method always returns true, so
            // callers must read the result from the tab colours and levelWarning.
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            // Each check gets its own sheet and starts from the level stored in levelWarning under
            // that sheet's index.
            checkPL1_2(winFpSpread.Sheets[1], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL1_3(winFpSpread.Sheets[2], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            // One method checks both sheets 3 and 4. The index selects the SheetInfos entry, the
            // visibility test and the tab to colour.
            checkPL1_6(winFpSpread.Sheets[3], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning, 3);
            checkPL1_6(winFpSpread.Sheets[4], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning, 4);
            // The sheet 5 check also writes to the main sheet, setting or clearing the L47
            // warning.
            checkPL_MGT_ND43(winFpSpread.Sheets[sheetIdxPL_MGT], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            return true;
        }

        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                // The starting level comes from levelWarning, so a level set earlier by the caller
                // is only ever raised here, never lowered. If the key is missing, TryGetValue
                // leaves it at 0.
                levelWarning.TryGetValue(0, out level);
                // The messages come from fixed E-column cells of this sheet through GetMessage, so
                // those cells must keep their text.
                string msgDoDai = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25"));
                string msgMst = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string msgSo = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28"));
                int colH = odrColH - 1;
                // Zero-based row 17 in column H is Excel cell H18.
                int rowMst = 17;
                string mst = sView.Cells[rowMst, colH].Text;
                // The header info is loaded again for TTinChung.mst on each check before the
                // province comparison.
                HTKKCMCTTinChungInfo headerTTinChung = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // A province mismatch found by this helper marks the sheet as an error without
                // marking a cell.
                if (GeneralFunctions.CheckTinhTheoCQTDbhc(headerTTinChung, sView, PeriodInfo, ToKhaiInfo.SheetInfos[0], cell09[1] + 1, cell11a[1] + 1))
                    level = 2;
                if (!string.IsNullOrEmpty(mst))
                {
                    // Lengths 10, 13 and 14 are checked as full tax codes, length 5 only needs to
                    // be numeric, and any other non-empty length is an error. An empty code is not
                    // flagged here.
                    if (mst.Length == 10 || mst.Length == 13 || mst.Length == 14)
                    {
                        if (!ValidateBase.CheckMaSoThue(mst))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowMst, colH, msgMst, 0);
                            level = 2;
                        }
                    }
                    else if (mst.Length == 5)
                    {
                        if (!HTKKFormater.IsNumber(mst))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowMst, colH, msgSo, 0);
                            level = 2;
                        }
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowMst, colH, msgDoDai, 0);
                        level = 2;
                    }
                }
                // The tab colour follows the level: 2 gives pink for an error, 1 gives yellow for
                // a warning, and anything else gives white.
                if (level == 2)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void checkPL1_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                // Key 1 matches this sheet's index, and the tab at index 1 is coloured at the end.
                levelWarning.TryGetValue(1, out level);
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                // When sheet 1 has no info, the method returns before reaching the tab, so the tab
                // keeps whatever colour it had.
                if (sInfo == null) return;
                // Third static cell of each table header. Its row and column are one-based, hence
                // the -1 on every access.
                int idxHeaderMst = 2;
                // The messages are read from the last sheet of the workbook at fixed rows, so that
                // sheet must stay last and keep its row layout.
                SheetView sViewMsg = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1];
                // Column E and rows 21, 22 and 24 are zero-based, so the messages come from E22,
                // E23 and E25 of the last sheet.
                int colMsg = HTKKFile.ColumnLettersToIndex("E") - 1;
                string msgBatBuoc = sViewMsg.Cells[21, colMsg].Text;
                string msgMstSai = sViewMsg.Cells[22, colMsg].Text;
                string msgDoDaiMst = sViewMsg.Cells[24, colMsg].Text;
                string msgTyLe = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_49"));
                string msgSoDong = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_50"));
                string msgTrungDongChinh = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_51"));
                // One-based column numbers. Every Cells access below subtracts 1.
                int colC = HTKKFile.ColumnLettersToIndex("C");
                int colE = HTKKFile.ColumnLettersToIndex("E");
                int colJ = HTKKFile.ColumnLettersToIndex("J");
                int colM = HTKKFile.ColumnLettersToIndex("M");
                int colQ = HTKKFile.ColumnLettersToIndex("Q");
                int colR = HTKKFile.ColumnLettersToIndex("R");
                int colT = HTKKFile.ColumnLettersToIndex("T");
                int colU = HTKKFile.ColumnLettersToIndex("U");
                int colAG = HTKKFile.ColumnLettersToIndex("AG");
                for (int t = 0; t < sInfo.Tables.Count; t++)
                {
                    HTKKCMCTableInfo tbl = sInfo.Tables[t];
                    // rowStart is zero-based, while rowHeader, read from the header template, is
                    // one-based.
                    int rowStart = tbl.Location.DataLocationTemplateRowStart - 1;
                    int rowHeader = tbl.Header.StaticCells[0].CellTemplate.RowIndex;
                    // Old marks on the ratio total and the row-count cell are removed first, so a
                    // table that has been corrected comes out unmarked on the next check.
                    HTKKFile.RemoveValidate(sView, rowHeader - 1, colU - 1, false);
                    HTKKFile.RemoveValidate(sView, rowHeader - 1, colE - 1, false);
                    int rowMst = tbl.Header.StaticCells[idxHeaderMst].CellTemplate.RowIndex;
                    int colMst = tbl.Header.StaticCells[idxHeaderMst].CellTemplate.ColIndex;
                    string mst = sView.Cells[rowMst - 1, colMst - 1].Text;
                    HTKKFile.RemoveValidate(sView, rowMst - 1, colMst - 1, false);
                    if (string.IsNullOrEmpty(mst))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowMst - 1, colMst - 1, msgBatBuoc, 0);
                        level = 2;
                    }
                    else
                    {
                        // Only lengths 5, 13 and 14 are accepted here, unlike the main sheet,
                        // which also allows 10. 5-character codes get no further check in this
                        // sheet.
                        if (mst.Length != 5 && mst.Length != 13 && mst.Length != 14)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowMst - 1, colMst - 1, msgDoDaiMst, 0);
                            level = 2;
                        }
                        else if (mst.Length == 13 || mst.Length == 14)
                        {
                            if (!ValidateBase.CheckMaSoThue(mst))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowMst - 1, colMst - 1, msgMstSai, 0);
                                level = 2;
                            }
                        }
                    }
                    // The allocation ratios in column U must total exactly 100 in the header row.
                    // The comparison is exact on doubles, so a total such as 99.999 fails it.
                    double tongTyLe = Convert.ToDouble(sView.Cells[rowHeader - 1, colU - 1].Value);
                    if (tongTyLe != 100d)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowHeader - 1, colU - 1, msgTyLe, 0);
                        level = 2;
                    }
                    // Each table must hold at least two data rows.
                    if (tbl.RowsValues.Count < 2)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowHeader - 1, colE - 1, msgSoDong, 0);
                        level = 2;
                    }
                    for (int j = 0; j < tbl.RowsValues.Count; j++)
                    {
                        // Marks on C, M and Q of each row are removed before the row is checked
                        // again.
                        HTKKFile.RemoveValidate(sView, rowStart + j, colC - 1, false);
                        HTKKFile.RemoveValidate(sView, rowStart + j, colM - 1, false);
                        HTKKFile.RemoveValidate(sView, rowStart + j, colQ - 1, false);
                        // Column AG holds the row type. Rows of type "01" must have M and Q
                        // filled, and each table may hold at most one such row.
                        string loaiDong = sView.Cells[rowStart + j, colAG - 1].Text;
                        string tenDonVi = sView.Cells[rowStart + j, colC - 1].Text;
                        string valE = sView.Cells[rowStart + j, colE - 1].Text;
                        string valJ = sView.Cells[rowStart + j, colJ - 1].Text;
                        string valM = sView.Cells[rowStart + j, colM - 1].Text;
                        string valQ = sView.Cells[rowStart + j, colQ - 1].Text;
                        string valR = sView.Cells[rowStart + j, colR - 1].Text;
                        double valT = ConvertHelpers.ConvertToDouble(sView.Cells[rowStart + j, colT - 1].Value);
                        double valU = ConvertHelpers.ConvertToDouble(sView.Cells[rowStart + j, colU - 1].Value);
                        // A row counts as empty only when C, E, J, M, Q and R are all blank and T
                        // and U are both 0. Only non-empty rows need a value in column C.
                        bool isEmptyRow = true;
                        if (!string.IsNullOrEmpty(tenDonVi) || !string.IsNullOrEmpty(valE) || !string.IsNullOrEmpty(valJ) || !string.IsNullOrEmpty(valM) || !string.IsNullOrEmpty(valQ) || !string.IsNullOrEmpty(valR) || valT != 0d || valU != 0d)
                            isEmptyRow = false;
                        if (!isEmptyRow)
                        {
                            if (string.IsNullOrEmpty(tenDonVi))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, colC - 1, msgBatBuoc, 0);
                                level = 2;
                            }
                        }
                        if (loaiDong == "01")
                        {
                            if (string.IsNullOrEmpty(valM))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, colM - 1, msgBatBuoc, 0);
                                level = 2;
                            }
                            if (string.IsNullOrEmpty(valQ))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, colQ - 1, msgBatBuoc, 0);
                                level = 2;
                            }
                        }
                        // The search covers the whole table, so it gives the same result on every
                        // pass of the row loop.
                        List<int> rowsChinh = GeneralFunctions.GetRowIndexInSViewByCompare(sView, tbl, colAG, "01");
                        if (rowsChinh.Count > 1)
                        {
                            // This marks every row of the table pink while two or more rows are of
                            // type "01", but it does not raise the level, so the tab colour does
                            // not change for this reason alone.
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, colC - 1, msgTrungDongChinh, 0);
                        }
                    }
                }
                if (level == 2)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void checkPL1_3(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // These are one-based columns. AP holds the row type, J the code, AI the maCqt
                // value, and M receives the mark for a duplicate maCqt.
                int colAP = HTKKFile.ColumnLettersToIndex("AP");
                int colJ = HTKKFile.ColumnLettersToIndex("J");
                int colM = HTKKFile.ColumnLettersToIndex("M");
                int colAI = HTKKFile.ColumnLettersToIndex("AI");
                int level = 0;
                // The level is read before the visibility test. A hidden sheet returns without
                // colouring its tab.
                levelWarning.TryGetValue(2, out level);
                if (!sView.FpSpread.Sheets[2].Visible) return;
                string msgTrungCqt = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_47"));
                string msgMst = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string msgTrungMst = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44"));
                string msgMst5So = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_43"));
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[2];
                HTKKCMCTableInfo tbl = sInfo.Tables[0];
                // One-based first data row, so each access below subtracts 1.
                int rowStart = tbl.Location.DataLocationTemplateRowStart;
                for (int j = 0; j < tbl.RowsValues.Count; j++)
                {
                    HTKKFile.RemoveValidate(sView, rowStart + j - 1, colJ - 1, false);
                    string loaiDong = sView.Cells[rowStart + j - 1, colAP - 1].Text.Trim();
                    string mst = sView.Cells[rowStart + j - 1, colJ - 1].Text.Trim();
                    // Rows of type "01" take the full code check and must be unique in column J,
                    // and rows of type "02" take the 5-digit check. An empty code passes both
                    // format checks.
                    if (loaiDong == "01")
                    {
                        if (!string.IsNullOrEmpty(mst) && !ValidateBase.CheckMaSoThue(mst))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + j - 1, colJ - 1, msgMst, 0);
                            level = 2;
                        }
                        List<int> rowsMst = GeneralFunctions.GetRowIndexInSViewByCompare(sView, sInfo.Tables[0], colJ, mst);
                        if (rowsMst.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + j - 1, colJ - 1, msgTrungMst, 0);
                            level = 2;
                        }
                    }
                    if (loaiDong == "02")
                    {
                        if (!string.IsNullOrEmpty(mst) && !ValidateBase.CheckMaSoThue5So(mst))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + j - 1, colJ - 1, msgMst5So, 0);
                            level = 2;
                        }
                    }
                    // The maCqt in column AI must be unique across Tables[0]. A duplicate marks
                    // column M of the row rather than AI.
                    string maCqt = sView.Cells[rowStart + j - 1, colAI - 1].Text.Trim();
                    List<int> rowsCqt = GeneralFunctions.GetRowIndexInSViewByCompare(sView, sInfo.Tables[0], colAI, maCqt);
                    if (rowsCqt.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j - 1, colM - 1, msgTrungCqt, 0);
                        level = 2;
                    }
                }
                if (level == 2)
                    sView.FpSpread.TabStrip[2].BackColor = Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[2].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[2].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void checkPL1_6(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning, int sheetIdx)
        {
            try
            {
                // D13 holds the main code that every row is compared against. It is read inside
                // the loop but stays the same from row to row.
                int[] cellMstChinh = GeneralFunctions.ArrayCellId("D_13");
                int colD = HTKKFile.ColumnLettersToIndex("D");
                int colE = HTKKFile.ColumnLettersToIndex("E");
                int level = 0;
                // sheetIdx selects the starting level, the sheet info, the visibility test and the
                // tab that is coloured.
                levelWarning.TryGetValue(sheetIdx, out level);
                if (!sView.FpSpread.Sheets[sheetIdx].Visible) return;
                string msgMst = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string msgTrungMst = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44"));
                string msgMst5So = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_43"));
                string msgKhacMstChinh = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_53"));
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[sheetIdx];
                HTKKCMCTableInfo tbl = sInfo.Tables[0];
                // One-based first data row. Old marks in columns D and E are removed, and then
                // column D is checked.
                int rowStart = tbl.Location.DataLocationTemplateRowStart;
                for (int j = 0; j < tbl.RowsValues.Count; j++)
                {
                    HTKKFile.RemoveValidate(sView, rowStart + j - 1, colD - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + j - 1, colE - 1, false);
                    string mstChinh = sView.Cells[cellMstChinh[1], cellMstChinh[0]].Text.Trim();
                    string mst = sView.Cells[rowStart + j - 1, colD - 1].Text.Trim();
                    // Codes of length 5 use the 5-digit rule below. Every other non-empty length
                    // goes through the full tax-code check.
                    if (!string.IsNullOrEmpty(mst) && mst.Length != 5 && !ValidateBase.CheckMaSoThue(mst))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j - 1, colD - 1, msgMst, 0);
                        level = 2;
                    }
                    if (!string.IsNullOrEmpty(mst) && mst.Length == 5 && !ValidateBase.CheckMaSoThue5So(mst))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j - 1, colD - 1, msgMst5So, 0);
                        level = 2;
                    }
                    // This compares the first ten characters of both codes. Codes shorter than
                    // ten characters, such as a 5-character code, are not compared.
                    if (!string.IsNullOrEmpty(mst) && mst.Length >= 10 && mstChinh.Length >= 10 && mst.Substring(0, 10) != mstChinh.Substring(0, 10))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j - 1, colD - 1, msgKhacMstChinh, 0);
                        level = 2;
                    }
                    // The duplicate search also runs on an empty code, so two blank rows can count
                    // as duplicates of each other.
                    List<int> rowsMst = GeneralFunctions.GetRowIndexInSViewByCompare(sView, sInfo.Tables[0], colD, mst);
                    if (rowsMst.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j - 1, colD - 1, msgTrungMst, 0);
                        level = 2;
                    }
                }
                if (level == 2)
                    sView.FpSpread.TabStrip[sheetIdx].BackColor = Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[sheetIdx].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[sheetIdx].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void checkPL_MGT_ND43(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                // Key 5 is this sheet's index. A hidden sheet returns before any check and before
                // the L47 comparison on the main sheet.
                levelWarning.TryGetValue(sheetIdxPL_MGT, out level);
                if (!sView.FpSpread.Sheets[sheetIdxPL_MGT].Visible) return;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[sheetIdxPL_MGT];
                HTKKCMCTableInfo tbl = sInfo.Tables[0];
                int rowStart = tbl.Location.DataLocationTemplateRowStart - 1;
                string[] values = new string[7];
                double tongThueGiam5 = 0d;
                for (int j = 0; j < tbl.RowsValues.Count; j++)
                {
                    values[0] = sView.Cells[rowStart + j, odrColC - 1].Text;
                    values[1] = Convert.ToString(sView.Cells[rowStart + j, odrColD - 1].Value);
                    values[2] = sView.Cells[rowStart + j, odrColE - 1].Text;
                    values[4] = Convert.ToString(sView.Cells[rowStart + j, odrColG - 1].Value);
                    values[6] = sView.Cells[rowStart + j, odrColI - 1].Text;
                    HTKKFile.RemoveValidate(sView, rowStart + j, odrColC - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + j, odrColD - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + j, odrColE - 1, false);
                    if (values[6] == "5")
                    {
                        tongThueGiam5 += ConvertHelpers.ConvertToDouble(values[4]);
                    }
                    // Columns C and E must be filled, and column D must convert to a non-zero
                    // number. Each gap is an error shown with the E32 message.
                    if (string.IsNullOrEmpty(values[0]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, odrColC - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32")), 0);
                        level = 2;
                    }
                    if (ConvertHelpers.ConvertToDouble(values[1]) == 0d)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, odrColD - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32")), 0);
                        level = 2;
                    }
                    if (string.IsNullOrEmpty(values[2]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + j, odrColE - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32")), 0);
                        level = 2;
                    }
                }
                // The comparison reads and marks cells on sheet 0, but the tab colour set at the
                // end is only this sheet's own.
                SheetView sViewTK = sView.FpSpread.Sheets[0];
                int[] cellL47 = GeneralFunctions.ArrayCellId("L_47");
                int[] cellJ47 = GeneralFunctions.ArrayCellId("J_47");
                double valL47 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[cellL47[1], cellL47[0]].Value);
                double valJ47 = ConvertHelpers.ConvertToDouble(sViewTK.Cells[cellJ47[1], cellJ47[0]].Value);
                // The allowed rule is L47 = J47 × 5% − the sum of column G over every rate "5"
                // row. For example, J47 = 1,000,000 and a reduction of 10,000 expect L47 = 40,000.
                // The comparison is exact on doubles, so any rounding difference at all raises the
                // yellow warning.
                if (valL47 == valJ47 * 0.05 - tongThueGiam5)
                {
                    HTKKFile.RemoveValidate(sViewTK, cellL47[1], cellL47[0], false);
                }
                else
                {
                    // A yellow warning is only set when the cell is not already pink, so an error
                    // mark placed by another check is not downgraded.
                    if (sViewTK.Cells[cellL47[1], cellL47[0]].BackColor != Color.Pink)
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK, cellL47[1], cellL47[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_33")));
                    }
                }
                if (level == 2)
                    sView.FpSpread.TabStrip[sheetIdxPL_MGT].BackColor = Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[sheetIdxPL_MGT].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[sheetIdxPL_MGT].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region CheckAddPhuLuc
        /// <summary>
        /// Refuses to add this appendix while the I36 checkbox is ticked, after showing warning
        /// 01GTGT0009, and returns true otherwise. A null checkbox value throws from the cast.
        /// </summary>
        public bool CanAddAppendix1(FpSpread winFpSpread, SheetView sView)
        {
            try
            {
                // The checkbox value is unboxed directly, so a null cell throws. The exception is
                // logged and then rethrown.
                bool value = (bool)winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value;
                if (value)
                {
                    frmMessage msg = new frmMessage("01GTGT0009", "", "3", "Cảnh báo");
                    msg.ShowDialog();
                    return false;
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
        /// Applies the same rule and message as CanAddAppendix1.
        /// </summary>
        public bool CanAddAppendix2(FpSpread winFpSpread, SheetView sView)
        {
            try
            {
                bool value = (bool)winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value;
                if (value)
                {
                    frmMessage msg = new frmMessage("01GTGT0009", "", "3", "Cảnh báo");
                    msg.ShowDialog();
                    return false;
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
        /// Applies the same rule but shows message 01GTGT0010 instead.
        /// </summary>
        public bool CanAddAppendix3(FpSpread winFpSpread, SheetView sView)
        {
            try
            {
                bool value = (bool)winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value;
                if (value)
                {
                    frmMessage msg = new frmMessage("01GTGT0010", "", "3", "Cảnh báo");
                    msg.ShowDialog();
                    return false;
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
        /// Applies the same rule and message as CanAddAppendix1.
        /// </summary>
        public bool CanAddAppendix4(FpSpread winFpSpread, SheetView sView)
        {
            try
            {
                bool value = (bool)winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value;
                if (value)
                {
                    frmMessage msg = new frmMessage("01GTGT0009", "", "3", "Cảnh báo");
                    msg.ShowDialog();
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Refresh / ClearData
        /// <summary>
        /// Refreshing sheet 1 only rewrites the appendix flags P9 to V9 from the current sheet
        /// infos.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Clearing sheet 1 only rewrites the appendix flags.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void Refresh_2(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Both snapshot lists of sheet 2 are emptied before the flags are rewritten.
                _listRowAndKeyOld_Pl01_2.Clear();
                _listKeyAndRowTo_Pl01_2.Clear();
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Does the same as Refresh_2 when sheet 2 is cleared.
        /// </summary>
        public void ClearData_2(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                _listRowAndKeyOld_Pl01_2.Clear();
                _listKeyAndRowTo_Pl01_2.Clear();
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Empties the sheet 3 snapshot lists and rewrites the flags.
        /// </summary>
        public void Refresh_3(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                _listRowAndKeyOld_Pl_01_6CSSX.Clear();
                _listKeyAndRowTo_Pl_01_6CSSX.Clear();
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Does the same as Refresh_3 when sheet 3 is cleared.
        /// </summary>
        public void ClearData_3(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                _listRowAndKeyOld_Pl_01_6CSSX.Clear();
                _listKeyAndRowTo_Pl_01_6CSSX.Clear();
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Empties the sheet 4 snapshot lists and rewrites the flags.
        /// </summary>
        public void Refresh_4(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                _listRowAndKeyOld_Pl_01_6DVVT.Clear();
                _listKeyAndRowTo_Pl_01_6DVVT.Clear();
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Does the same as Refresh_4 when sheet 4 is cleared.
        /// </summary>
        public void ClearData_4(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                _listRowAndKeyOld_Pl_01_6DVVT.Clear();
                _listKeyAndRowTo_Pl_01_6DVVT.Clear();
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Uses the declaration captured by AutoBindData_0, not the ToKhaiInfo parameter.
                // Indicator 33 is computed after the flags, so it reads the updated T9 to V9.
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], _ToKhaiInfo);
                TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Uses the captured declaration, then rewrites the flags and indicator 33 as ClearData_5
        /// does.
        /// </summary>
        public void Refresh_5(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], _ToKhaiInfo);
                TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Does the same as ClearData_5, for sheet 6.
        /// </summary>
        public void ClearData_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], _ToKhaiInfo);
                TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Does the same as Refresh_5, for sheet 6.
        /// </summary>
        public void Refresh_6(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], _ToKhaiInfo);
                TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Does the same as ClearData_5, for sheet 7.
        /// </summary>
        public void ClearData_7(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], _ToKhaiInfo);
                TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Does the same as Refresh_5, for sheet 7.
        /// </summary>
        public void Refresh_7(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], _ToKhaiInfo);
                TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region ButtonClick
        /// <summary>
        /// Hàm thực hiện thao tác click trên checkbox chỉ tiêu 21 của tờ khai
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet, out bool Obj)
        {
            // Obj starts as false, so a failure or a click on any other cell reports no change.
            Obj = false;
            try
            {
                // The active cell of the active sheet decides the action, so only a click on the
                // I36 checkbox is handled.
                int idxCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int idxRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                if (idxCol == CellId_ct21[0] && idxRow == CellId_ct21[1])
                {
                    // Obj becomes true only when the user confirmed the lock in the prompt.
                    Obj = XuLyCheckboxCt21(winFpSpread, false, ToKhaiInfo, TTinChung.mst, DicSheet);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Opens the sheet 5 template through ShowBangKe. ShowBangKe logs and reports its own
        /// failures, so the rethrow below covers only the code of this method.
        /// </summary>
        public void ButtonClick_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Only zero-based cell (0, 2), which is C1 where the button is placed, opens the
                // template.
                if (idxRow == 0 && idxCol == 2)
                {
                    ShowBangKe("Bang_Ke_01_ND15_GTGT_TT80.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same as ButtonClick_5, with the template file for sheet 6.
        /// </summary>
        public void ButtonClick_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 0 && idxCol == 2)
                {
                    ShowBangKe("Bang_Ke_01_GiamThue_GTGT_23_24_GTGT_TT80.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same as ButtonClick_5, with the template file for sheet 7.
        /// </summary>
        public void ButtonClick_7(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 0 && idxCol == 2)
                {
                    ShowBangKe("Bang_Ke_01_GiamThue_GTGT_NQ142_GTGT_TT80.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Hàm thực hiện sao chép mẫu bảng kê ra thư mục tạm và mở file
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // GetTempPath returns a path that ends with a separator, so the file name can be
                // appended directly.
                string tempFile = Path.GetTempPath() + sFileName;
                // The template is copied over any earlier copy in the temp folder before it is
                // opened. Any failure shows message 0433 instead.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName, tempFile, true);
                // Process.Start opens the copied file with the program associated with its
                // extension.
                Process.Start(tempFile);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                frmMessage msg = new frmMessage("0433", "3", "", "Thông báo");
                msg.ShowDialog();
            }
        }
        #endregion

        #region CellChange
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int[] cellP47 = GeneralFunctions.ArrayCellId("P_47");
                // The indicator 40 lock is re-evaluated on every change, before the active-sheet
                // test.
                XuLyChiTieu40(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], false);
                // The remaining steps run only while sheet 0 is the active sheet.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    // iRow and iCol are one-based here, which is why the zero-based cell ids are
                    // compared after adding 1.
                    if (iRow - 1 == CellId_ct22[1] && iCol - 1 == CellId_ct22[0])
                    {
                        // An emptied indicator 22 is reset to 0 rather than being left blank.
                        if (winFpSpread.Sheets[0].Cells[CellId_ct22[1], CellId_ct22[0]].Text == "")
                            winFpSpread.Sheets[0].Cells[CellId_ct22[1], CellId_ct22[0]].Value = 0;
                    }
                    // Editing indicator 30 copies the value from P47 into indicator 31.
                    if (iRow == CellId_ct30[1] + 1 && iCol == CellId_ct30[0] + 1)
                        winFpSpread.Sheets[0].Cells[CellId_ct31[1], CellId_ct31[0]].Value = winFpSpread.Sheets[0].Cells[cellP47[1], cellP47[0]].Value;
                    // The sheet 2 totals are recomputed in full (-1) on every main-sheet change,
                    // whichever cell changed.
                    TongTheoTungTinhPL_01_2(winFpSpread, ToKhaiInfo, -1);
                    // Only an edit of J48 recomputes indicator 33 here.
                    if (iRow == CellId_ct32[1] + 1 && iCol == CellId_ct32[0] + 1)
                        TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                HTKKCMCSheetInfo sInfoPbPl1_2 = ToKhaiInfo.SheetInfos[1];
                SheetView sViewPbPl1_2 = winFpSpread.Sheets[1];
                // Local one-based column numbers. odrColC hides the field of the same name and
                // holds the same value.
                int odrColC = HTKKFile.ColumnLettersToIndex("C");
                int odrColJ = HTKKFile.ColumnLettersToIndex("J");
                int odrColT = HTKKFile.ColumnLettersToIndex("T");
                int odrColU = HTKKFile.ColumnLettersToIndex("U");
                int odrColAG = HTKKFile.ColumnLettersToIndex("AG");
                int odrColAO = HTKKFile.ColumnLettersToIndex("AO");
                int odrColAP = HTKKFile.ColumnLettersToIndex("AP");
                // The message text is read from fixed row 50 of the last sheet, so the layout of
                // that sheet must not move.
                string msgTrungDongChinh = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[50, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                // An edit of column C reapplies both pairings. An edit of T or J reapplies only
                // the pairing that starts from that column.
                if (iCol == odrColC || iCol == odrColT)
                {
                    GeneralFunctions.SetLaiDongCon(sViewPbPl1_2, sInfoPbPl1_2, -1, -1, odrColT, odrColAO, 0);
                }
                if (iCol == odrColC || iCol == odrColJ)
                {
                    GeneralFunctions.SetLaiDongCon(sViewPbPl1_2, sInfoPbPl1_2, -1, -1, odrColJ, odrColAP, 0);
                }
                if (iCol == odrColT || iCol == odrColU)
                {
                    foreach (HTKKCMCTableInfo tbl in sInfoPbPl1_2.Tables)
                    {
                        // Only the table named 01_2_GTGT has its ratio total rewritten.
                        if (tbl.TableName == "01_2_GTGT")
                        {
                            int sInforRow = tbl.Location.DataLocationTemplateRowStart;
                            // For example, ratios of 60 and 40 in column U give 100, which
                            // checkPL1_2 then accepts as the header total.
                            double tongTyLe = GeneralFunctions.CalculateColSumTable(sViewPbPl1_2, tbl, odrColU);
                            // The ratio total is written two rows above the first data row, into
                            // the header row of the table.
                            sViewPbPl1_2.Cells[sInforRow - 2, odrColU - 1].Value = tongTyLe;
                        }
                    }
                }
                // A negative index means the edited row lies in no table. The duplicate list then
                // stays empty and nothing is marked.
                int tableIdx = GeneralFunctions.DetectIndexOfTable(sInfoPbPl1_2, (int)iRow);
                List<int> rowsChinh = new List<int>();
                if (tableIdx >= 0)
                    rowsChinh = GeneralFunctions.GetRowIndexInSViewByCompare(sViewPbPl1_2, sInfoPbPl1_2.Tables[tableIdx], odrColAG, "01");
                // Only an edit of column C marks a duplicate type "01" row, and it marks only the
                // edited row. checkPL1_2 marks every row of the table.
                if (iCol == odrColC)
                {
                    if (rowsChinh.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewPbPl1_2, (int)iRow - 1, odrColC - 1, msgTrungDongChinh, 0);
                    }
                }
                // Edits of the ratio or amount columns refresh the column 10 and 12 totals on
                // sheet 1.
                if (iCol == odrColT || iCol == odrColU)
                    TinhLaiTongCot10_12_PL01_2(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Works on sheet 2 and its info at index 2.
                SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[2];
                int odrColC = HTKKFile.ColumnLettersToIndex("C");
                int odrColJ = HTKKFile.ColumnLettersToIndex("J");
                int odrColAQ = HTKKFile.ColumnLettersToIndex("AQ");
                int[] cellJ16 = GeneralFunctions.ArrayCellId("J_16");
                // Columns C and J are one-based. Either edit reapplies the J to AQ pairing across
                // the sheet.
                if (iCol == odrColC || iCol == odrColJ)
                {
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, -1, -1, odrColJ, odrColAQ, 0);
                }
                // A change on row 16 recomputes every column (-1). Other rows recompute only the
                // edited column.
                if (iRow == cellJ16[1] + 1)
                    TongTheoTungTinhPL_01_2(winFpSpread, ToKhaiInfo, -1);
                else
                    TongTheoTungTinhPL_01_2(winFpSpread, ToKhaiInfo, (int)iCol);
                // An edit of column C runs checkLockUnLockCells with -1 for both row and column.
                if (iCol == odrColC)
                {
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
                }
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
                HTKKCMCSheetInfo sInfoPbPl3 = ToKhaiInfo.SheetInfos[3];
                SheetView sViewPbPl3 = winFpSpread.Sheets[3];
                // Rows 15 and 16, through O15 and O16, trigger a full recomputation. Other rows
                // recompute only the edited column.
                int[] cellObj_O_15 = GeneralFunctions.ArrayCellId("O_15");
                int[] cellObj_O_16 = GeneralFunctions.ArrayCellId("O_16");
                if (iRow == cellObj_O_15[1] + 1 || iRow == cellObj_O_16[1] + 1)
                    TinhTongTheoTinhPl01_3(winFpSpread, ToKhaiInfo, -1);
                else
                    TinhTongTheoTinhPl01_3(winFpSpread, ToKhaiInfo, (int)iCol);
                // The N and P columns and the numbering of Tables[1] are refreshed after every
                // edit, once the summary table has been recomputed.
                TinhCot_17_21_Pl_01_6CSSX(sViewPbPl3, sInfoPbPl3);
                GeneralFunctions.fpSpReindexingTableTemplate(sViewPbPl3, sInfoPbPl3.Tables[1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // An edit on row 15, through N15, recomputes every column. Other rows recompute
                // only the edited column.
                int[] cellObj_N_15 = GeneralFunctions.ArrayCellId("N_15");
                if (iRow == cellObj_N_15[1] + 1)
                    TinhTongTheoTinhPl01_4(winFpSpread, ToKhaiInfo, -1);
                else
                    TinhTongTheoTinhPl01_4(winFpSpread, ToKhaiInfo, (int)iCol);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Any edit on sheet 5 recomputes indicator 33 on the main sheet.
                TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Only edits of column D on sheet 6 update indicator 32 and then indicator 33.
                if (iCol == HTKKFile.ColumnLettersToIndex("D"))
                {
                    TinhLaiChiTieu32_TK(winFpSpread, ToKhaiInfo);
                    TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_7(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The view and the info of sheet 7 are read before the column test. The info may
                // be null, and the formula step below is skipped when it is.
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[7];
                SheetView sView = winFpSpread.Sheets[7];
                if (iCol == HTKKFile.ColumnLettersToIndex("D"))
                {
                    if (sInfo != null)
                    {
                        // One-based first data row, compared with the one-based iRow.
                        int rowStart = sInfo.Tables[0].Location.DataLocationTemplateRowStart;
                        // This applies to rows from the first data row up to one row past the
                        // last, inclusive, all one-based.
                        if (iRow >= rowStart && iRow <= rowStart + sInfo.Tables[0].RowsValues.Count)
                        {
                            // The value in column F is column D × 8%, rounded to a whole number.
                            // For example, D = 1,250,000 gives F = 100,000.
                            sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("F") - 1].Formula = "ROUND(D" + iRow + "*8/100,0)";
                        }
                    }
                    TinhLaiChiTieu32_TK(winFpSpread, ToKhaiInfo);
                    TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Locks and zeroes, or unlocks, the twelve main-sheet cells listed below according to the
        /// I36 checkbox. ButtonClick_0 passes the result back as Obj.
        /// </summary>
        private bool XuLyCheckboxCt21(FpSpread winFpSpread, bool isBindData, HTKKCMCToKhaiInfo ToKhaiInfo, string mstNNT, Dictionary<string, int> DicSheet)
        {
            try
            {
                // An empty checkbox cell counts as unticked.
                bool checkBox = ConvertHelpers.ConvertToBool(winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value);
                // Twelve cell ids joined by "###". The split returns them in this order, from J_40
                // first to J_49 last.
                string strCellId = "J_40###L_40###J_41###L_41###L_42###J_44###J_46###J_47###L_47###J_48###L_48###J_49";
                string[] strCellIds = strCellId.Split(new string[] { "###" }, StringSplitOptions.None);
                SheetView sView = winFpSpread.Sheets[0];
                // The sheet is protected before the loops so that the Locked flags set below take
                // effect.
                winFpSpread.Sheets[0].Protect = true;

                if (checkBox)
                {
                    // Yes is the default so that the bind path, which never shows the prompt,
                    // takes the lock branch.
                    DialogResult dlr = DialogResult.Yes;
                    // While binding data there is no prompt, and the lock is applied as if the
                    // user had answered Yes.
                    if (!isBindData)
                        dlr = MessageBox.Show("NNT chỉ được kê khai các chỉ tiêu: [22], [37], [38], [39a], [40b], [42]. Các chỉ tiêu còn lại khóa không cho kê khai. Bạn có tiếp tục thực hiện không?", "Thong bao", MessageBoxButtons.YesNo);
                    if (dlr == DialogResult.Yes)
                    {
                        for (int i = 0; i < strCellIds.Length; i++)
                        {
                            int[] cellId = GeneralFunctions.ArrayCellId(strCellIds[i]);
                            sView.Cells[cellId[1], cellId[0]].Locked = true;
                            // The locked indicators are zeroed as well as locked, so earlier
                            // entries do not stay in the totals.
                            sView.Cells[cellId[1], cellId[0]].Value = 0;
                        }
                        if (!isBindData)
                        {
                            // This returns true only when the user confirmed the lock
                            // interactively. The bind path and a refusal both fall through to
                            // false.
                            return true;
                        }
                    }
                    else
                        winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value = false;
                }
                else
                {
                    // Unticking only unlocks the cells. Values zeroed earlier are not restored.
                    for (int i = 0; i < strCellIds.Length; i++)
                    {
                        int[] cellId = GeneralFunctions.ArrayCellId(strCellIds[i]);
                        sView.Cells[cellId[1], cellId[0]].Locked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is rethrown for the caller to log. AutoBindData_0 and
                // ButtonClick_0 both catch it.
                throw ex;
            }
            // Reached on the bind path, when the user declines, and when the box is unticked.
            return false;
        }

        private void XuLyChiTieu40(SheetView sView, HTKKCMCSheetInfo sInfoTK, bool isBindData)
        {
            try
            {
                // Indicator 38 is read from L59 as a number. An empty or non-numeric cell counts
                // as 0 and unlocks indicator 39.
                double sumCt38 = 0;
                int excelRow38 = 58;
                int excelRow39 = 60;
                int colL = HTKKFile.ColumnLettersToIndex("L") - 1;
                // These are zero-based indexes, so Excel rows 59 and 61 are the ones used. A
                // non-zero indicator 38 forces indicator 39 to 0 and locks it.
                sumCt38 = ConvertHelpers.ConvertToDouble(sView.Cells[excelRow38, colL].Value);
                if (sumCt38 != 0)
                {
                    sView.Cells[excelRow39, colL].Value = 0;
                    sView.Cells[excelRow39, colL].Locked = true;
                }
                else
                    sView.Cells[excelRow39, colL].Locked = false;
            }
            catch (Exception ex)
            {
                // The exception is rethrown. AutoBindData_0 and CellChange_0 catch and log it.
                throw ex;
            }
        }

        /// <summary>
        /// Returns the L_62 value of the first earlier-period file found for the taxpayer folder,
        /// or null when none applies.
        /// </summary>
        private double? GetPreperiod_CT43Value(HTKKPeriodInfo periodInfo, HTKKCMCToKhaiInfo toKhaiInfo, HTKKHeaderInfo headerInfo)
        {
            try
            {
                double? res = null;
                // Lấy file XML kỳ trước
                List<string> listFileName = GeneralFunctions.GetPreperiodFileName_ThangQuy(periodInfo, toKhaiInfo);
                // Files are searched in the DATAFILES folder named after headerInfo.mst.
                string pathDataMst = HTKKConfig.DATAFILES + @"\" + headerInfo.mst;
                DirectoryInfo dirMst = new DirectoryInfo(pathDataMst);
                bool toKhaiBoSung = periodInfo.LoaiToKhai.Equals("C");
                // The previous-period value is read only for a return of type "C" and only when
                // the taxpayer's data folder exists. Otherwise the method returns null, which the
                // caller writes as 0.
                if (dirMst.Exists && toKhaiBoSung && listFileName.Count > 0)
                {
                    FileInfo[] childFiles = dirMst.GetFiles();
                    if (childFiles.Length > 0)
                    {
                        bool isFound = false;
                        foreach (string fileNameSearch in listFileName)
                        {
                            foreach (FileInfo childFile in childFiles)
                            {
                                // The match is on a substring of the file name, and the first
                                // matching file in directory order wins, taken in the order of
                                // listFileName.
                                if (childFile.Name.Contains(fileNameSearch))
                                {
                                    // The value stored under L_62 in the matched file is read. An
                                    // empty value leaves the result null, but the search still
                                    // stops here.
                                    string sVal = GeneralFunctions.GetValueInXml(pathDataMst + @"\" + childFile.Name, "L_62");
                                    if (!string.IsNullOrEmpty(sVal))
                                    {
                                        res = Convert.ToDouble(sVal);
                                    }
                                    isFound = true;
                                    break;
                                }
                            }
                            if (isFound)
                            {
                                break;
                            }
                        }
                    }
                }
                return res;
            }
            catch (Exception ex)
            {
                // The exception is rethrown to AutoBindData_0, the caller shown here.
                throw ex;
            }
        }

        /// <summary>
        /// Hàm thực hiện truyền giá trị mặc định của năm hiện tại theo hệ thống
        /// </summary>
        /// <returns></returns>
        public int GetDefaultYear()
        {
            // The year comes from the local system clock.
            return DateTime.Now.Year;
        }

        /// <summary>
        /// Returns the name of a code from Catalogue_DM_NNKD.xml, or an empty string when none
        /// matches. The file is opened and parsed on every call.
        /// </summary>
        private string getTenNNKD(string maNNKD)
        {
            string ten = "";
            XmlDataDocument sb = new XmlDataDocument();
            sb.XmlResolver = null;
            // A catalogue file that cannot be opened throws here, and AutoBindData_0 logs it.
            using (FileStream fs = new FileStream(HTKKConfig.INTERFACE_INI + @"\Catalogue_DM_NNKD.xml", FileMode.Open, FileAccess.Read))
            {
                sb.Load(fs);
            }
            XmlNodeList elemList = sb.GetElementsByTagName("Item");
            foreach (XmlNode item in elemList)
            {
                // An Item without a Value attribute throws here, because the indexer returns null
                // before .Value is read.
                string value = item.Attributes["Value"].Value;
                string[] arrVal = Regex.Split(value, "###");
                if (arrVal.Length < 3) continue;
                // Only entries of the form "01_GTGT_TT80###code###name" count, and the first
                // matching one wins.
                if (maNNKD == arrVal[1] && arrVal[0] == "01_GTGT_TT80")
                {
                    ten = arrVal[2];
                    break;
                }
            }
            return ten;
        }
        #endregion

        #region UpdateFormula
        /// <summary>
        /// Hàm thực hiện tính toán các công thức trong bảng phân bổ của phụ lục 1_2
        /// </summary>
        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // True is returned whatever happens. A failure is only logged.
            try
            {
                TinhLaiTongCot10_12_PL01_2(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return true;
        }

        public bool UpdateFormula_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Recomputes the sheet 2 summary in full and returns true even after a logged
                // failure.
                TongTheoTungTinhPL_01_2(winFpSpread, ToKhaiInfo, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return true;
        }

        public bool UpdateFormula_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Recomputes sheet 3 in the same order as CellChange_3 with -1: summary table,
                // then columns N and P, then renumbering.
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[3];
                SheetView sView = winFpSpread.Sheets[3];
                TinhTongTheoTinhPl01_3(winFpSpread, ToKhaiInfo, -1);
                TinhCot_17_21_Pl_01_6CSSX(sView, sInfo);
                GeneralFunctions.fpSpReindexingTableTemplate(sView, sInfo.Tables[1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return true;
        }

        public void UpdateFormula_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Recomputes the sheet 4 summary in full.
                TinhTongTheoTinhPl01_4(winFpSpread, ToKhaiInfo, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public bool UpdateFormula_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Indicator 32 is computed first and then indicator 33.
                TinhLaiChiTieu32_TK(winFpSpread, ToKhaiInfo);
                TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Hàm thực hiện tính toán bảng phân bổ phụ lục 1_6 CSSX khi có thay đổi
        /// </summary>
        public void TinhTongTheoTinhPl01_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iCol)
        {
            // Works on sheet 3 and returns silently when its view or its info is absent.
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[3];
                SheetView sView = winFpSpread.Sheets[3];
                if (sInfo == null || sView == null) return;
                int odrColE = HTKKFile.ColumnLettersToIndex("E");
                int odrColR = HTKKFile.ColumnLettersToIndex("R");
                int odrColK = HTKKFile.ColumnLettersToIndex("K");
                int odrColL = HTKKFile.ColumnLettersToIndex("L");
                int odrColZ = HTKKFile.ColumnLettersToIndex("Z");
                int odrColAA = HTKKFile.ColumnLettersToIndex("AA");
                int odrColC = HTKKFile.ColumnLettersToIndex("C");
                // This is the same column as odrColR, so column R maps to itself in the copy.
                int odrColR_ref = HTKKFile.ColumnLettersToIndex("R");
                Dictionary<int, int> dicColumns = new Dictionary<int, int>();
                // The keys are source columns and the values are target columns. Dictionary.Add
                // throws on a duplicate key, so every key must be distinct.
                dicColumns.Add(odrColE, odrColC);
                dicColumns.Add(odrColR, odrColR_ref);
                dicColumns.Add(odrColZ, odrColZ);
                dicColumns.Add(odrColAA, odrColAA);
                if (iCol < 0 || iCol == odrColE)
                {
                    Dictionary<string, int> dicRowsTmp = new Dictionary<string, int>();
                    // The target table is rebuilt only for a full recomputation (iCol < 0) or when
                    // the grouping column E changes.
                    GeneralFunctions.CopyTableToTable2(sView, sInfo, sInfo.Tables[0], 1, dicColumns, true, ref dicRowsTmp, true);
                }
                // Edits of K or L re-sum Z and AA between tables 01_6_GTGT_1 and 01_6_GTGT_2,
                // passing R as both the source and the target key column.
                if (iCol == odrColK || iCol == odrColL)
                {
                    List<int> lstColSum = new List<int>();
                    lstColSum.Add(odrColZ);
                    lstColSum.Add(odrColAA);
                    GeneralFunctions.TinhLaiCacGiaTriKhiThayDoiTuBangSangBang(sView, sInfo, "01_6_GTGT_1", "01_6_GTGT_2", odrColR, odrColR_ref, lstColSum);
                }
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Hàm thực hiện tính toán bảng phân bổ phụ lục 1_3 khi có thay đổi
        /// </summary>
        public void TongTheoTungTinhPL_01_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iCol)
        {
            try
            {
                // Works on sheet 2 and its info at index 2, and returns silently when either is
                // absent.
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[2];
                SheetView sView = winFpSpread.Sheets[2];
                if (sInfo == null || sView == null) return;
                int odrColM = HTKKFile.ColumnLettersToIndex("M");
                int odrColAI = HTKKFile.ColumnLettersToIndex("AI");
                int odrColU = HTKKFile.ColumnLettersToIndex("U");
                int odrColY = HTKKFile.ColumnLettersToIndex("Y");
                int odrColC = HTKKFile.ColumnLettersToIndex("C");
                int odrColAL = HTKKFile.ColumnLettersToIndex("AL");
                Dictionary<int, int> dicColumns = new Dictionary<int, int>();
                // Column M of the detail table maps to C of the summary, AI maps to AL, and Y maps
                // to Y.
                dicColumns.Add(odrColM, odrColC);
                dicColumns.Add(odrColAI, odrColAL);
                dicColumns.Add(odrColY, odrColY);
                if (iCol < 0 || iCol == odrColM)
                {
                    Dictionary<string, int> dicRowsTmp = new Dictionary<string, int>();
                    GeneralFunctions.CopyTableToTable2(sView, sInfo, sInfo.Tables[0], 1, dicColumns, true, ref dicRowsTmp, true);
                }
                // Only an edit of column U re-sums column Y, with AI as the key in the first table
                // and AL in the second.
                if (iCol == odrColU)
                {
                    List<int> lstColSum = new List<int>();
                    lstColSum.Add(odrColY);
                    GeneralFunctions.TinhLaiCacGiaTriKhiThayDoiTuBangSangBang(sView, sInfo, "01_3_GTGT_1", "01_3_GTGT_2", odrColAI, odrColAL, lstColSum);
                }
                // The rows of Tables[1] are renumbered after every recomputation, whichever
                // columns changed.
                GeneralFunctions.fpSpReindexingTableTemplate(sView, sInfo.Tables[1]);
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Hàm thực hiện tính toán bảng phân bổ phụ lục 1_6 DVVT khi có thay đổi
        /// </summary>
        public void TinhTongTheoTinhPl01_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iCol)
        {
            try
            {
                // Works on sheet 4 and returns silently when its view or its info is absent.
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[4];
                SheetView sView = winFpSpread.Sheets[4];
                if (sInfo == null || sView == null) return;
                int odrColE = HTKKFile.ColumnLettersToIndex("E");
                int odrColQ = HTKKFile.ColumnLettersToIndex("Q");
                int odrColL = HTKKFile.ColumnLettersToIndex("L");
                int odrColN = HTKKFile.ColumnLettersToIndex("N");
                int odrColE_ref = HTKKFile.ColumnLettersToIndex("E");
                int odrColQ_ref = HTKKFile.ColumnLettersToIndex("Q");
                Dictionary<int, int> dicColumns = new Dictionary<int, int>();
                // Columns E, Q and N each map to the same column in the summary table.
                dicColumns.Add(odrColE, odrColE_ref);
                dicColumns.Add(odrColQ, odrColQ_ref);
                dicColumns.Add(odrColN, odrColN);
                if (iCol < 0 || iCol == odrColE)
                {
                    Dictionary<string, int> dicRowsTmp = new Dictionary<string, int>();
                    GeneralFunctions.CopyTableToTable2(sView, sInfo, sInfo.Tables[0], 1, dicColumns, true, ref dicRowsTmp, true);
                }
                // Only an edit of column L re-sums column N, with Q as the key column in both
                // tables.
                if (iCol == odrColL)
                {
                    List<int> lstColSum = new List<int>();
                    lstColSum.Add(odrColN);
                    GeneralFunctions.TinhLaiCacGiaTriKhiThayDoiTuBangSangBang(sView, sInfo, "01_6_GTGT_1", "01_6_GTGT_2", odrColQ, odrColQ_ref, lstColSum);
                }
                GeneralFunctions.fpSpReindexingTableTemplate(sView, sInfo.Tables[1]);
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Hàm thực hiện đánh dấu trên tờ khai các phụ lục có hay không
        /// </summary>
        public void SetCoPhuLucHayKhong(SheetView sViewToKhai, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // This method has no try block. A short or null SheetInfos list throws to the caller,
            // and every caller shown logs it.
            int[] cellObj_P_9 = GeneralFunctions.ArrayCellId("P_9");
            int[] cellObj_Q_9 = GeneralFunctions.ArrayCellId("Q_9");
            int[] cellObj_R_9 = GeneralFunctions.ArrayCellId("R_9");
            int[] cellObj_S_9 = GeneralFunctions.ArrayCellId("S_9");
            int[] cellObj_T_9 = GeneralFunctions.ArrayCellId("T_9");
            int[] cellObj_U_9 = GeneralFunctions.ArrayCellId("U_9");
            int[] cellObj_V_9 = GeneralFunctions.ArrayCellId("V_9");
            // Each flag is 1 when the appendix at the matching sheet index exists and 0 when it
            // does not. SheetInfos must hold at least 8 entries.
            sViewToKhai.Cells[cellObj_P_9[1], cellObj_P_9[0]].Value = ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
            sViewToKhai.Cells[cellObj_Q_9[1], cellObj_Q_9[0]].Value = ToKhaiInfo.SheetInfos[2] == null ? 0 : 1;
            sViewToKhai.Cells[cellObj_R_9[1], cellObj_R_9[0]].Value = ToKhaiInfo.SheetInfos[3] == null ? 0 : 1;
            sViewToKhai.Cells[cellObj_S_9[1], cellObj_S_9[0]].Value = ToKhaiInfo.SheetInfos[4] == null ? 0 : 1;
            sViewToKhai.Cells[cellObj_T_9[1], cellObj_T_9[0]].Value = ToKhaiInfo.SheetInfos[5] == null ? 0 : 1;
            sViewToKhai.Cells[cellObj_U_9[1], cellObj_U_9[0]].Value = ToKhaiInfo.SheetInfos[6] == null ? 0 : 1;
            sViewToKhai.Cells[cellObj_V_9[1], cellObj_V_9[0]].Value = ToKhaiInfo.SheetInfos[7] == null ? 0 : 1;
        }

        /// <summary>
        /// Hàm thực hiện tính toán các cột ở bảng PB phụ lục 1_6 CSSX
        /// </summary>
        public void TinhCot_17_21_Pl_01_6CSSX(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                // Returns silently when the sheet or its info is absent.
                if (sView == null || sInfo == null) return;
                int odrColN = HTKKFile.ColumnLettersToIndex("N");
                int odrColZ = HTKKFile.ColumnLettersToIndex("Z");
                int odrColP = HTKKFile.ColumnLettersToIndex("P");
                int odrColQ = HTKKFile.ColumnLettersToIndex("Q");
                int odrColAA = HTKKFile.ColumnLettersToIndex("AA");
                // Static-cell paths in the info of sheet 3. The path_22 cell supplies the sign
                // test used for every row below.
                string paths19 = "Pluc_01_6_GTGT_CSSX/CongCacTinh/ct19";
                string paths20 = "Pluc_01_6_GTGT_CSSX/SoThuePhaiNop/ct20";
                string paths23 = "Pluc_01_6_GTGT_CSSX/CongCacTinh/ct23";
                string paths24 = "Pluc_01_6_GTGT_CSSX/SoThuePhaiNop/ct24";
                string paths22 = "path_22";

                // List.Find returns null when no static cell has this path. The later CellTemplate
                // access then throws, is caught and logged, and nothing is written.
                HTKKCMCCellInfo cell22 = sInfo.StaticCells.Find(cell => cell.Path.Equals(paths22));
                HTKKCMCCellInfo cell19 = sInfo.StaticCells.Find(cell => cell.Path.Equals(paths19));
                HTKKCMCCellInfo cell20 = sInfo.StaticCells.Find(cell => cell.Path.Equals(paths20));
                HTKKCMCCellInfo cell23 = sInfo.StaticCells.Find(cell => cell.Path.Equals(paths23));
                HTKKCMCCellInfo cell24 = sInfo.StaticCells.Find(cell => cell.Path.Equals(paths24));

                double value22 = Convert.ToDouble(sView.Cells[cell22.CellTemplate.RowIndex - 1, cell22.CellTemplate.ColIndex - 1].Value);

                // Every table of the sheet is processed, not only Tables[0].
                foreach (HTKKCMCTableInfo tbl in sInfo.Tables)
                {
                    int sInforRow = tbl.Location.DataLocationTemplateRowStart;
                    for (int j = 0; j < tbl.RowsValues.Count; j++)
                    {
                        // Column N takes the column Z value only when the cell at path "path_22"
                        // is zero or positive, and column P takes column AA only when it is
                        // negative, so exactly one of N or P is non-zero on each row. For example,
                        // value22 = -3 gives N = 0 and P = AA, while value22 = 0 gives N = Z and P
                        // = 0.
                        sView.Cells[sInforRow + j - 1, odrColN - 1].Value = value22 < 0d ? 0 : sView.Cells[sInforRow + j - 1, odrColZ - 1].Value;
                        sView.Cells[sInforRow + j - 1, odrColP - 1].Value = value22 < 0d ? sView.Cells[sInforRow + j - 1, odrColAA - 1].Value : 0;
                    }
                }

                // The four summary rows follow the same sign rule. The ct19 and ct20 rows write
                // column N from Z, and the ct23 and ct24 rows write column Q from AA.
                sView.Cells[cell19.CellTemplate.RowIndex - 1, odrColN - 1].Value = value22 < 0d ? 0 : sView.Cells[cell19.CellTemplate.RowIndex - 1, odrColZ - 1].Value;
                sView.Cells[cell20.CellTemplate.RowIndex - 1, odrColN - 1].Value = value22 < 0d ? 0 : sView.Cells[cell20.CellTemplate.RowIndex - 1, odrColZ - 1].Value;
                sView.Cells[cell23.CellTemplate.RowIndex - 1, odrColQ - 1].Value = value22 < 0d ? sView.Cells[cell23.CellTemplate.RowIndex - 1, odrColAA - 1].Value : 0;
                sView.Cells[cell24.CellTemplate.RowIndex - 1, odrColQ - 1].Value = value22 < 0d ? sView.Cells[cell24.CellTemplate.RowIndex - 1, odrColAA - 1].Value : 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm thực hiện tính toán chỉ tiêu 33 ở tờ khai
        /// </summary>
        public void TinhCt33TrenToKhai(SheetView sViewTK)
        {
            try
            {
                // L48 receives indicator 33, copied from one of P48, Q48 or R48.
                int[] cellObj_L_48 = GeneralFunctions.ArrayCellId("L_48");
                int[] cellObj_P_48 = GeneralFunctions.ArrayCellId("P_48");
                int[] cellObj_Q_48 = GeneralFunctions.ArrayCellId("Q_48");
                int[] cellObj_R_48 = GeneralFunctions.ArrayCellId("R_48");
                int[] cellObj_T_9 = GeneralFunctions.ArrayCellId("T_9");
                int[] cellObj_U_9 = GeneralFunctions.ArrayCellId("U_9");
                int[] cellObj_V_9 = GeneralFunctions.ArrayCellId("V_9");

                // The flags are compared as trimmed text, so only a cell that reads exactly "1"
                // counts as set. For example, T9 = 0 and U9 = 1 copy Q48 into L48.
                string val_cellObj_T_9 = sViewTK.Cells[cellObj_T_9[1], cellObj_T_9[0]].Text.Trim();
                string val_cellObj_U_9 = sViewTK.Cells[cellObj_U_9[1], cellObj_U_9[0]].Text.Trim();
                string val_cellObj_V_9 = sViewTK.Cells[cellObj_V_9[1], cellObj_V_9[0]].Text.Trim();

                // The appendix flags take priority in the order T, U, V. When none is set,
                // indicator 33 falls back to Q48, the same source as flag U.
                if (val_cellObj_T_9 == "1")
                    sViewTK.Cells[cellObj_L_48[1], cellObj_L_48[0]].Value = sViewTK.Cells[cellObj_P_48[1], cellObj_P_48[0]].Value;
                else if (val_cellObj_U_9 == "1")
                    sViewTK.Cells[cellObj_L_48[1], cellObj_L_48[0]].Value = sViewTK.Cells[cellObj_Q_48[1], cellObj_Q_48[0]].Value;
                else if (val_cellObj_V_9 == "1")
                    sViewTK.Cells[cellObj_L_48[1], cellObj_L_48[0]].Value = sViewTK.Cells[cellObj_R_48[1], cellObj_R_48[0]].Value;
                else
                    sViewTK.Cells[cellObj_L_48[1], cellObj_L_48[0]].Value = sViewTK.Cells[cellObj_Q_48[1], cellObj_Q_48[0]].Value;
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Sheets 5, 6 and 7 are the appendices that feed indicators 32 and 33.
                HTKKCMCSheetInfo sInfoBangPhanBoPl_3 = ToKhaiInfo.SheetInfos[5];
                HTKKCMCSheetInfo sInfoBangPhanBoPl2 = ToKhaiInfo.SheetInfos[6];
                HTKKCMCSheetInfo sInfoBangPhanBoPl3 = ToKhaiInfo.SheetInfos[7];

                #region Xử lý cập nhật chỉ tiêu 32 tờ khai
                // Indicator 32 is recomputed only when sheet 6 or sheet 7 exists, but indicator 33
                // also responds to sheet 5.
                if (sInfoBangPhanBoPl2 != null || sInfoBangPhanBoPl3 != null)
                {
                    TinhLaiChiTieu32_TK(winFpSpread, ToKhaiInfo);
                }
                #endregion

                #region Xử lý cập nhật chỉ tiêu 33 tờ khai
                if (sInfoBangPhanBoPl_3 != null || sInfoBangPhanBoPl2 != null || sInfoBangPhanBoPl3 != null)
                {
                    TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
                }
                #endregion
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Hàm thực hiện lưu lại danh sách dòng và khóa hiện có của bảng phụ lục theo chỉ số sheet
        /// </summary>
        public void UpdateAllChoTongTheoTinhDuLieuCu(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int sheetIndex)
        {
            try
            {
                // Each snapshot is built by GetRowOnSViewCreateDictionary from Tables[0] of its
                // sheet and two key columns.
                List<int> lstColumn;
                // Only the snapshot for the given sheet is replaced. Other sheet indexes leave
                // every list as it was.
                if (sheetIndex == idx01_3_GTGT)
                {
                    lstColumn = new List<int>();
                    int odrColM = HTKKFile.ColumnLettersToIndex("M");
                    int odrColAI = HTKKFile.ColumnLettersToIndex("AI");
                    lstColumn.Add(odrColM);
                    lstColumn.Add(odrColAI);
                    // Sheet 2 uses key columns M and AI.
                    _listRowAndKeyOld_Pl01_2 = GeneralFunctions.GetRowOnSViewCreateDictionary(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2].Tables[0], lstColumn);
                }
                if (sheetIndex == idx01_6_CSSX_GTGT)
                {
                    lstColumn = new List<int>();
                    int odrColE = HTKKFile.ColumnLettersToIndex("E");
                    int odrColR = HTKKFile.ColumnLettersToIndex("R");
                    lstColumn.Add(odrColE);
                    lstColumn.Add(odrColR);
                    // Sheet 3 uses key columns E and R.
                    _listRowAndKeyOld_Pl_01_6CSSX = GeneralFunctions.GetRowOnSViewCreateDictionary(winFpSpread.Sheets[3], ToKhaiInfo.SheetInfos[3].Tables[0], lstColumn);
                }
                if (sheetIndex == idx01_6_VT_GTGT)
                {
                    lstColumn = new List<int>();
                    int odrColE = HTKKFile.ColumnLettersToIndex("E");
                    int odrColQ = HTKKFile.ColumnLettersToIndex("Q");
                    lstColumn.Add(odrColE);
                    lstColumn.Add(odrColQ);
                    // Sheet 4 uses key columns E and Q.
                    _listRowAndKeyOld_Pl_01_6DVVT = GeneralFunctions.GetRowOnSViewCreateDictionary(winFpSpread.Sheets[4], ToKhaiInfo.SheetInfos[4].Tables[0], lstColumn);
                }
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Hàm thực hiện tính toán cột 10, 12 ở bảng PB phụ lục 1_2
        /// </summary>
        public void TinhLaiTongCot10_12_PL01_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // This method has no try block, so a missing static cell throws out to the caller.
            HTKKCMCSheetInfo sInfoPbPl2 = ToKhaiInfo.SheetInfos[1];
            // Returns quietly when sheet 1 has no info, so the caller needs no check.
            if (sInfoPbPl2 == null) return;
            SheetView sViewPbPl2 = winFpSpread.Sheets[1];
            int odrColT = HTKKFile.ColumnLettersToIndex("T");
            int odrColX = HTKKFile.ColumnLettersToIndex("X");

            // Paths of the two static total cells on sheet 1.
            string pathSum10 = "PLuc_01_2_GTGT/ct13";
            string pathSum12 = "PLuc_01_2_GTGT/ct14";
            // If a path is missing, FirstOrDefault returns null and the write below throws.
            HTKKCMCCellInfo sInfoCell10 = sInfoPbPl2.StaticCells.FirstOrDefault(x => x.Path == pathSum10);
            HTKKCMCCellInfo sInfoCell12 = sInfoPbPl2.StaticCells.FirstOrDefault(x => x.Path == pathSum12);
            // Column T is summed over the table headers and column X over the groups, and the
            // results go to the ct13 and ct14 cells.
            double value10 = GeneralFunctions.CalculateSumHeaderByGroup(sViewPbPl2, sInfoPbPl2.Tables, odrColT);
            double value12 = GeneralFunctions.CalculateSumByGroup(sViewPbPl2, sInfoPbPl2.Tables, odrColX, false);
            // The template row and column are one-based, so 1 is subtracted before writing.
            sViewPbPl2.Cells[sInfoCell10.CellTemplate.RowIndex - 1, sInfoCell10.CellTemplate.ColIndex - 1].Value = value10;
            sViewPbPl2.Cells[sInfoCell12.CellTemplate.RowIndex - 1, sInfoCell12.CellTemplate.ColIndex - 1].Value = value12;
        }

        /// <summary>
        /// Hàm thực hiện tính lại chỉ tiêu 32 ở tờ khai với các giá trị lấy từ các phụ lục giảm thuế
        /// </summary>
        public void TinhLaiChiTieu32_TK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // J48 on the main sheet receives indicator 32.
            int[] cellObj_J_48 = GeneralFunctions.ArrayCellId("J_48");
            // Both variables point at J9, so each sheet's own J9 value is read.
            int[] cellObj_J_109 = GeneralFunctions.ArrayCellId("J_9");
            int[] cellObj_J_119 = GeneralFunctions.ArrayCellId("J_9");

            // This method has no try block. Failures go to the caller, and every caller shown logs
            // them.
            SheetView sViewChiTieu = winFpSpread.Sheets[0];
            HTKKCMCSheetInfo sInfoPbPl3 = ToKhaiInfo.SheetInfos[6];
            HTKKCMCSheetInfo sInfoPbPl4 = ToKhaiInfo.SheetInfos[7];

            // Only sheets whose info exists are read. With neither sheet present, J48 keeps its
            // current value.
            if (sInfoPbPl3 != null)
            {
                SheetView sViewBangPhanBoPl_3 = winFpSpread.Sheets[6];
                sViewChiTieu.Cells[cellObj_J_48[1], cellObj_J_48[0]].Value = sViewBangPhanBoPl_3.Cells[cellObj_J_109[1], cellObj_J_109[0]].Value;
            }

            // When both sheets 6 and 7 exist, sheet 7 is written last and its value wins.
            if (sInfoPbPl4 != null)
            {
                SheetView sViewBangPhanBoPl_4 = winFpSpread.Sheets[7];
                sViewChiTieu.Cells[cellObj_J_48[1], cellObj_J_48[0]].Value = sViewBangPhanBoPl_4.Cells[cellObj_J_119[1], cellObj_J_119[0]].Value;
            }
        }
    }
}
