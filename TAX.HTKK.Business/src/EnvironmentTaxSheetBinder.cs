/*
 * Drives the three data sheets of a tax declaration in a FarPoint Spread workbook. Sheet 0 is the
 * declaration, sheets 1 and 2 hold the tables named 01_1_TBVMT_* and 01_2_TBVMT_*, and the last
 * sheet holds message texts read by fixed row in column E. AutoBindData_n prepare each sheet on
 * load, CellChange_n react to edits, and FinishImportXML repeats the recomputation after an XML
 * import; the edit and import paths fill catalogue values and recompute dependent columns and
 * grouped totals. Validate_n paint bad cells and each sheet's tab pink or yellow, and
 * isValidDuLieuTK reads those tab colours back. State passes through instance fields:
 * GetDMThueBVMT loads the catalogue the CellChange handlers look names up in, and
 * LuuToanBoHangHoaToKhai builds per-code sums that TinhCot10Pl_01_2 and TinhCot11Pl_01_2 turn into
 * shares and amounts on sheet 2. Table row starts and ColumnLettersToIndex results are 1-based, so
 * most cell accesses subtract one.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Linq;
using FarPoint.Win;
using System.Drawing;
using Newtonsoft.Json;
using FarPoint.Win.Spread;
using System.Reflection;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// One instance keeps state across event calls: the catalogue caches, the per-code aggregates
    /// and the references stored by AutoBindData_0 all persist between the handlers below.
    /// </summary>
    public class EnvironmentTaxSheetBinder
    {
        public List<CacheFormula> formulas = new List<CacheFormula>() { };

        /// <summary>
        /// Maps the second ###-separated part of each catalogue Item (the text shown in goods
        /// cells) to all of that item's parts. Only GetDMThueBVMT fills it. The CellChange handlers
        /// index it directly, so a lookup before loading, or with text that is not a key, throws
        /// KeyNotFoundException; the handler's catch logs it and skips its remaining steps.
        /// </summary>
        private Dictionary<string, string[]> dicDMThueBVMT = new Dictionary<string, string[]>();
        /// <summary>
        /// Cache for GetDMThan: code to name for codes starting "0102" or equal to "020118". Once
        /// it is non-empty, later calls return it without reading the file again.
        /// </summary>
        private Dictionary<string, string> dicDMThueBVMT4 = new Dictionary<string, string>();
        /// <summary>
        /// Cache for GetDMThueBVMT: first part (code) to second part (name) for every catalogue
        /// item. Once it is non-empty, later calls return it whatever period they pass, so the
        /// catalogue file is chosen only once per instance.
        /// </summary>
        private Dictionary<string, string> dicDMThueBVMTTmp = new Dictionary<string, string>();

        /// <summary>
        /// Cache for GetDMXangDau: code to name for codes whose first four characters are "0202".
        /// </summary>
        private Dictionary<string, string> dicDMXangDau = new Dictionary<string, string>();
        private Dictionary<string, string> dicDMXangDauTmp = new Dictionary<string, string>();

        private Common common = new Common();
        /// <summary>
        /// Goods code compared with column AC in CellChange_0. Any other non-empty code sets column
        /// O to 100 and locks it, while this code or an empty cell sets O to 0 and unlocks it.
        /// </summary>
        private string MA_XANG_RON92 = "020206";

        /// <summary>
        /// ArrayCellId results are used as [column, row] and passed straight to Cells, so they are
        /// 0-based. These two cells receive 1 or 0 depending on whether sheet info 1 and sheet info
        /// 2 exist; see AutoBindData_0 and ClearData_1.
        /// </summary>
        private int[] cellTemPhuLuc1 = GeneralFunctions.ArrayCellId("AE_9");
        private int[] cellTemPhuLuc2 = GeneralFunctions.ArrayCellId("AF_9");

        /// <summary>
        /// These cell positions are passed together, in this order, both to ThayDoiTinhTheoCQT in
        /// AutoBindData_0 and to CheckTinhTheoCQT in Validate_0. Both argument lists have to stay
        /// in step when a position changes.
        /// </summary>
        private int[] cellCt11d = GeneralFunctions.ArrayCellId("H_56");
        private int[] cellCt11dMa = GeneralFunctions.ArrayCellId("AC_56");
        private int[] cellCt11c = GeneralFunctions.ArrayCellId("H_58");
        private int[] cellCt11cMa = GeneralFunctions.ArrayCellId("AC_58");
        private int[] cellCt11b = GeneralFunctions.ArrayCellId("H_60");
        private int[] cellCt11bMa = GeneralFunctions.ArrayCellId("AC_60");
        private int[] cellCt11a = GeneralFunctions.ArrayCellId("H_62");
        private int[] cellCt09 = GeneralFunctions.ArrayCellId("H_45");
        private int[] cellCt10 = GeneralFunctions.ArrayCellId("H_47");

        /// <summary>
        /// Compared with the AI cell of each 01_2_TBVMT_1 group header in Validate_2, to split
        /// per-code totals into two dictionaries. LockUnLockPl01_2 compares the same cell with the
        /// literal "01".
        /// </summary>
        private string LOAI_MA_CHINH = "01";
        private string LOAI_MA_CHI_NHANH = "02";

        /// <summary>
        /// Per goods code taken from column AC of the declaration table, these hold the sums of
        /// column L (Col4) and column V (Col7). LuuToanBoHangHoaToKhai rebuilds both from scratch.
        /// TinhCot10Pl_01_2 divides by Col4 and TinhCot11Pl_01_2 multiplies by Col7, so both
        /// methods read whatever the last rebuild left.
        /// </summary>
        private Dictionary<string, double> dicToKhaiHangHoaCol4 = new Dictionary<string, double>();
        private Dictionary<string, double> dicToKhaiHangHoaCol7 = new Dictionary<string, double>();

        /// <summary>
        /// Set by AutoBindData_0. UpdateFormula_1 reads _ToKhaiInfo and FinishImportXML reads
        /// _TTinChung instead of their own arguments, so both need AutoBindData_0 to have run on
        /// this same instance first.
        /// </summary>
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        private HTKKCMCTTinChungInfo _TTinChung = null;

        /// <summary>
        /// Allowed column R values per goods code. AutoBindData_0 seeds it only for period 07/2022
        /// and only while it is empty, and Validate_0 checks it under the same period condition.
        /// </summary>
        public Dictionary<string, List<double>> _dicMucThue = new Dictionary<string, List<double>>();

        /// <summary>
        /// These properties are 0-based (letter index minus one) and are used directly with Cells
        /// in AutoBindData_0 and Validate_0. CellChange_0, CellChange_1, Validate_1 and
        /// LuuToanBoHangHoaToKhai declare locals with some of the same names holding 1-based
        /// indexes, and those locals hide the properties inside those methods.
        /// </summary>
        private int idxCol_C { get { return HTKKFile.ColumnLettersToIndex("C") - 1; } }
        private int idxCol_J { get { return HTKKFile.ColumnLettersToIndex("J") - 1; } }
        private int idxCol_L { get { return HTKKFile.ColumnLettersToIndex("L") - 1; } }
        private int idxCol_O { get { return HTKKFile.ColumnLettersToIndex("O") - 1; } }
        private int idxCol_R { get { return HTKKFile.ColumnLettersToIndex("R") - 1; } }
        private int idxCol_V { get { return HTKKFile.ColumnLettersToIndex("V") - 1; } }

        private int idxCol_AC { get { return HTKKFile.ColumnLettersToIndex("AC") - 1; } }

        /// <summary>
        /// Prepares sheet 0 after load. It keeps ToKhaiInfo and TTinChung, seeds _dicMucThue for
        /// July 2022, fills empty AD cells from the goods code in AC, rebuilds the per-code
        /// aggregates, flags which appendices exist and applies the province cells driven by the
        /// tax office. All steps share one try, so an exception in an early step skips every later
        /// one after logging.
        /// </summary>
        public void AutoBindData_0(
            FarPoint.Win.Spread.SheetView sView,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Stored for UpdateFormula_1 and FinishImportXML, which read these fields rather
                // than their own arguments.
                _ToKhaiInfo = ToKhaiInfo;
                _TTinChung = TTinChung;
                // lấy thông tin sheet của tờ khai
                HTKKCMCSheetInfo siToKhai = ToKhaiInfo.SheetInfos[0];
                // lấy thông tin bảng dữ liệu của tờ khai
                HTKKCMCTableInfo tableToKhai = siToKhai.Tables[0];
                // 1-based row of the first data row of the declaration table; cell access below
                // subtracts one.
                int windowData_RowStart = tableToKhai.Location.DataLocationTemplateRowStart;
                string maHH = "";
                string dsMaHHKoChoSua = "#010108#0106#020109#020120#020121#020119#020112#020205#010102#020206#";

                // Seeds allowed values only once per instance and only when the period is month
                // "07" of "2022". For example, code 020201 then accepts 2000 or 1000 in column R,
                // and Validate_0 flags any other value for that code.
                if (PeriodInfo.Thang == "07" && PeriodInfo.Nam == "2022" && this._dicMucThue.Count == 0)
                {
                    _dicMucThue.Add("020201", new List<double>() { 2000, 1000 });
                    _dicMucThue.Add("020202", new List<double>() { 1000, 500 });
                    _dicMucThue.Add("020203", new List<double>() { 300, 300 });
                    _dicMucThue.Add("020205", new List<double>() { 1500, 1000 });
                    _dicMucThue.Add("020206", new List<double>() { 2000, 1000 });
                    _dicMucThue.Add("020207", new List<double>() { 1000, 300 });
                    _dicMucThue.Add("020208", new List<double>() { 1000, 300 });
                    _dicMucThue.Add("020209", new List<double>() { 1000, 300 });
                }

                // điền tiểu mục theo mã hàng hóa khi còn trống
                int idxCol_AD = HTKKFile.ColumnLettersToIndex("AD");
                // For each data row whose goods code in AC is non-empty and whose AD is empty,
                // derives the tiêu mục from the code. An AD that already holds a value, such as
                // one loaded from file, is left unchanged.
                for (int iRow = 0; iRow < tableToKhai.RowsValues.Count; iRow++)
                {
                    // idxCol_AC here is the 0-based class property, so no minus one is applied,
                    // while the row still needs it.
                    maHH = sView.Cells[windowData_RowStart + iRow - 1, idxCol_AC].Text;
                    if (!string.IsNullOrEmpty(maHH))
                    {
                        // idxCol_AD is the 1-based local from above, so idxCol_AD - 1 addresses
                        // column AD itself.
                        if (string.IsNullOrEmpty(sView.Cells[windowData_RowStart + iRow - 1, idxCol_AD - 1].Text))
                        {
                            string tieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(maHH, "BVMT");
                            sView.Cells[windowData_RowStart + iRow - 1, idxCol_AD - 1].Text = tieuMuc;
                        }
                    }
                }
                // Builds dicToKhaiHangHoaCol4 and dicToKhaiHangHoaCol7 from the current sheet.
                // Later share and amount recalculations on sheet 2 depend on these sums.
                LuuToanBoHangHoaToKhai(sView, tableToKhai);
                //set gtri template phụ
                sView.Cells[cellTemPhuLuc1[1], cellTemPhuLuc1[0]].Value = (ToKhaiInfo.SheetInfos[1] == null ? 0 : 1);
                // Cell AE_9 gets 1 when sheet info 1 exists, and AF_9 gets 1 when sheet info 2
                // exists; otherwise each gets 0. ClearData_1 writes the same flags.
                sView.Cells[cellTemPhuLuc2[1], cellTemPhuLuc2[0]].Value = (ToKhaiInfo.SheetInfos[2] == null ? 0 : 1);

                // Header info is fetched by the taxpayer's MST. Its two tax-office codes, with the
                // fixed cells declared as fields, drive ThayDoiTinhTheoCQT on this sheet.
                HTKKCMCTTinChungInfo headerInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                GeneralFunctions.ThayDoiTinhTheoCQT(headerInfo.maCQTCapCuc, headerInfo.maCQTNoiNop, sView, PeriodInfo, cellCt11d, cellCt11dMa, cellCt11c, cellCt11cMa, cellCt11b, cellCt11bMa, cellCt11a, cellCt09, cellCt10, true);
            }
            catch (Exception ex)
            {
                // Failures are only logged; the caller gets no signal that the later steps did not
                // run.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Reindexes sheet 1 from sheet info 1 and its last table. When sheet info 1 is null, the
        /// dereference throws and the catch logs it.
        /// </summary>
        public void AutoBindData_1(
            FarPoint.Win.Spread.SheetView sView,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // lấy thông tin sheet của tờ khai
                HTKKCMCSheetInfo siToKhai = ToKhaiInfo.SheetInfos[1];
                // The sheet template is reindexed first and then the last table, the same order
                // the other callers here use.
                GeneralFunctions.fpSpReindexingSheetTemplate(sView, siToKhai);
                GeneralFunctions.fpSpReindexingTableTemplate(sView, siToKhai.Tables[siToKhai.Tables.Count - 1]);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Prepares sheet 2. The group-header lock state is applied first, so every 01_2_TBVMT_1
        /// header whose AI is "01" gets the taxpayer's name and MST and has them locked, and only
        /// then is the sheet reindexed.
        /// </summary>
        public void AutoBindData_2(
            FarPoint.Win.Spread.SheetView sView,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // lấy thông tin sheet của tờ khai
                HTKKCMCSheetInfo siToKhai = ToKhaiInfo.SheetInfos[2];
                // -1 means no single row is edited, so no G or N cells are cleared; only the
                // per-header fill and lock pass runs.
                LockUnLockPl01_2(sView, siToKhai, TTinChung, -1);
                GeneralFunctions.fpSpReindexingSheetTemplate(sView, siToKhai);
                GeneralFunctions.fpSpReindexingTableTemplate(sView, siToKhai.Tables[siToKhai.Tables.Count - 1]);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles an edit on sheet 0 (iRow and iCol are 1-based). A column C edit sets and locks
        /// column O from the goods code and fills J, R and AD from the catalogue entry named in C.
        /// A C, L, O or R edit rebuilds the per-code sums. Whenever sheet info 2 exists, every
        /// share and amount on sheet 2 is then recomputed and its group and total tables refreshed.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                //lay ve sheet to khai
                FarPoint.Win.Spread.SheetView sViewToKhai = winFpSpread.Sheets[0];

                // These locals are 1-based and hide the 0-based class properties for the rest of
                // this method, which is why every Cells access below subtracts one.
                int idxCol_C = HTKKFile.ColumnLettersToIndex("C");
                int idxCol_AC = HTKKFile.ColumnLettersToIndex("AC");
                int idxCol_J = HTKKFile.ColumnLettersToIndex("J");
                int idxCol_L = HTKKFile.ColumnLettersToIndex("L");
                int idxCol_O = HTKKFile.ColumnLettersToIndex("O");
                int idxCol_R = HTKKFile.ColumnLettersToIndex("R");
                int idxCol_V = HTKKFile.ColumnLettersToIndex("V");
                int idxCol_AD = HTKKFile.ColumnLettersToIndex("AD");

                // Despite its name, this holds the index of column AC, where the goods code sits
                // on sheet 0.
                int idxCol_AD_PL11 = HTKKFile.ColumnLettersToIndex("AC");

                // Sheet 0 is expected to hold exactly one data table, at index 0.
                HTKKCMCTableInfo tableToKhai = ToKhaiInfo.SheetInfos[0].Tables[0];
                HTKKCMCDataLocation location = tableToKhai.Location;
                int windowData_RowStart = location.DataLocationTemplateRowStart;//vi trị dòng bắt đầu
                List<HTKKCMCRowValue> RowsValues = tableToKhai.RowsValues; //tham khao HTCM
                //Khóa mở cột thuế riêng BVMT
                if (iRow >= windowData_RowStart && iRow <= windowData_RowStart + RowsValues.Count && iCol == idxCol_C)
                {
                    // Runs only for a column C edit in the data rows; the range check also accepts
                    // the row just past the last data row. For example, code 020201 gives O = 100
                    // and locked, while 020206 or an empty AC gives O = 0 and editable.
                    string maHH = winFpSpread.Sheets[0].Cells[(int)iRow - 1, idxCol_AD_PL11 - 1].Text.Trim();
                    if(!string.IsNullOrEmpty(maHH) && maHH != MA_XANG_RON92)
                    { 
                        winFpSpread.Sheets[0].Cells[(int)iRow - 1, idxCol_O - 1].Value = 100;
                        GeneralFunctions.LockUnLockCol(winFpSpread.Sheets[0], (int)iRow, idxCol_O, true, false);
                    }

                    else
                    {
                        winFpSpread.Sheets[0].Cells[(int)iRow - 1, idxCol_O - 1].Value = 0;
                        GeneralFunctions.LockUnLockCol(winFpSpread.Sheets[0], (int)iRow, idxCol_O, false, false);
                    }
                }
                
                if (iRow >= windowData_RowStart && iRow <= windowData_RowStart + RowsValues.Count && iCol == idxCol_C)
                {
                    // Column C shows the catalogue name, which is the key of dicDMThueBVMT. A name
                    // that is not a key throws here, and the later recomputations in this handler
                    // are then skipped after logging.
                    string[] dmThueBVMT = dicDMThueBVMT[sViewToKhai.Cells[(int)iRow - 1, idxCol_C - 1].Text.Trim()];
                    // Only a four-part catalogue entry fills J from part 2, R from part 3 and AD
                    // from the tiêu mục of part 0. Entries with any other part count leave those
                    // cells as they were.
                    if (dmThueBVMT.Length == 4)
                    {
                        sViewToKhai.Cells[(int)iRow - 1, idxCol_J - 1].Text = dmThueBVMT[2];
                        sViewToKhai.Cells[(int)iRow - 1, idxCol_R - 1].Text = dmThueBVMT[3];
                        //fill tiểu mục
                        string tieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(dmThueBVMT[0], "BVMT");
                        sViewToKhai.Cells[(int)iRow - 1, idxCol_AD - 1].Text = tieuMuc;
                    }
                    // Re-evaluates cell locking across the workbook, since C, J, R and AD may have
                    // changed.
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
                }
                
                // The sums are rebuilt only for edits to C, L, O or R, so changes in other columns
                // do not reach sheet 2 through them.
                if (iCol == idxCol_C || iCol == idxCol_L || iCol == idxCol_O || iCol == idxCol_R)
                {
                    LuuToanBoHangHoaToKhai(sViewToKhai, tableToKhai);
                }

                // When sheet 2 exists, every row's share (AE) is recomputed first (-1 means all
                // rows) and then every amount (AF). The amount uses the share, so the order
                // matters.
                if (ToKhaiInfo.SheetInfos[2] != null)
                {
                    TinhCot10Pl_01_2(winFpSpread, ToKhaiInfo.SheetInfos[2], -1);
                    TinhCot11Pl_01_2(winFpSpread, ToKhaiInfo.SheetInfos[2]);

                    // P and AB are passed as the two sum columns and G as both remaining column
                    // arguments of the copy from 01_2_TBVMT_1 into 01_2_TBVMT_2.
                    int colSum01 = HTKKFile.ColumnLettersToIndex("P");
                    int colSum02 = HTKKFile.ColumnLettersToIndex("AB");

                    int cotGiaTriTinh01_1 = HTKKFile.ColumnLettersToIndex("G");
                    int cotTinhTheo01_1 = HTKKFile.ColumnLettersToIndex("G");

                    // AD, AE and AF are the columns passed for display checks; AF alone is passed
                    // for number comparison.
                    List<int> lstColDisplayCheck = new List<int>();
                    int idxCol_AD1 = HTKKFile.ColumnLettersToIndex("AD");
                    int idxCol_AE1 = HTKKFile.ColumnLettersToIndex("AE");
                    int idxCol_AF1 = HTKKFile.ColumnLettersToIndex("AF");
                    lstColDisplayCheck.Add(idxCol_AD1);
                    lstColDisplayCheck.Add(idxCol_AE1);
                    lstColDisplayCheck.Add(idxCol_AF1);

                    List<int> lstColCompareNumber = new List<int>();
                    lstColCompareNumber.Add(idxCol_AF1);

                    // Recomputes the 01_2_TBVMT_2 grouping from 01_2_TBVMT_1 on sheet 2 after the
                    // amounts above have been refreshed.
                    GeneralFunctions.TinhLaiCacGiaTriKhiThayDoiTuBangF7SangBangF7(
                        winFpSpread.Sheets[2],
                        ToKhaiInfo.SheetInfos[2],
                        "01_2_TBVMT_1",
                        "01_2_TBVMT_2",
                        colSum01,
                        colSum02,
                        cotGiaTriTinh01_1,
                        cotTinhTheo01_1,
                        lstColCompareNumber
                        );
                    //Tính lại tổng theo cột AF
                    List<HTKKCMCTableInfo> lstTablePL01_2 = new List<HTKKCMCTableInfo>();
                    // Collects every table named 01_2_TBVMT_2 (there may be several groups) so
                    // their AF group sums can be recalculated together.
                    foreach (HTKKCMCTableInfo table in ToKhaiInfo.SheetInfos[2].Tables)
                    {
                        if (table.TableName == "01_2_TBVMT_2")
                            lstTablePL01_2.Add(table);
                    }
                    GeneralFunctions.CalculateSumByGroup(winFpSpread.Sheets[2], lstTablePL01_2 , idxCol_AF1, true);

                    // Finally carries 01_2_TBVMT_1 values into the 01_2_TBVMT_3 table, using AB
                    // and G with the three display-check columns.
                    GeneralFunctions.TinhLaiCacGiaTriKhiThayDoiTuBangSangBang(
                        winFpSpread.Sheets[2],
                        ToKhaiInfo.SheetInfos[2],
                        "01_2_TBVMT_1",
                        "01_2_TBVMT_3",
                        colSum02,
                        cotTinhTheo01_1,
                        lstColDisplayCheck);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles an edit on sheet 1 (iRow and iCol are 1-based). An AE edit fills
        /// catalogue-derived columns, flags duplicates and copies AF and AG from the first matching
        /// row of table 0 into matching 01_1_TBVMT_2 rows. Header edits reroute tax-office codes
        /// and push header values into hidden child-row columns. Group sums on AL are always
        /// recomputed, and the province and grand-total tables are rebuilt for the columns that
        /// feed them.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                //lay trang tinh thue
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];

                //(3) Mã số thuế
                int[] cellMST = GeneralFunctions.ArrayCellId("S_50");
                //(4) Mã chi nhánh
                int[] cellMaCN = GeneralFunctions.ArrayCellId("X_50");
                //(6) Mã chi cục thuế
                int[] cellMaCC = GeneralFunctions.ArrayCellId("Z_50");
                //(9) Mã cơ quan thuế nơi cơ sở đóng trụ sở
                int[] cellMaNop = GeneralFunctions.ArrayCellId("AB_50");
                //mã chọn cqt
                int[] cellLoaiCN = GeneralFunctions.ArrayCellId("AA_50");
                //mã lý do
                int[] cellLyDoCN = GeneralFunctions.ArrayCellId("AC_50");
                // All the column indexes below are 1-based; they hide the 0-based class properties
                // for the rest of this method.
                int[] cellMaDVT = GeneralFunctions.ArrayCellId("AE_50");
                int idxCol_C = HTKKFile.ColumnLettersToIndex("C");
                int idxCol_G = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_Q = HTKKFile.ColumnLettersToIndex("Q");
                int idxCol_U = HTKKFile.ColumnLettersToIndex("U");
                int idxCol_W = HTKKFile.ColumnLettersToIndex("W");
                int idxCol_S = HTKKFile.ColumnLettersToIndex("S");
                int idxCol_X = HTKKFile.ColumnLettersToIndex("X");
                int idxCol_Z = HTKKFile.ColumnLettersToIndex("Z");
                int idxCol_AB = HTKKFile.ColumnLettersToIndex("AB");
                int idxCol_AA = HTKKFile.ColumnLettersToIndex("AA");
                int idxCol_AC = HTKKFile.ColumnLettersToIndex("AC");
                int idxCol_AE = HTKKFile.ColumnLettersToIndex("AE");
                int idxCol_AD = HTKKFile.ColumnLettersToIndex("AD");
                int idxCol_AF = HTKKFile.ColumnLettersToIndex("AF");
                int idxCol_AG = HTKKFile.ColumnLettersToIndex("AG");
                int idxCol_AH = HTKKFile.ColumnLettersToIndex("AH");
                int idxCol_AI = HTKKFile.ColumnLettersToIndex("AI");
                int idxCol_AJ = HTKKFile.ColumnLettersToIndex("AJ");
                int idxCol_AK = HTKKFile.ColumnLettersToIndex("AK");
                int idxCol_AL = HTKKFile.ColumnLettersToIndex("AL");
                int idxCol_AN = HTKKFile.ColumnLettersToIndex("AN");
                int idxCol_AO = HTKKFile.ColumnLettersToIndex("AO");
                int idxCol_AP = HTKKFile.ColumnLettersToIndex("AP");
                int idxCol_AR = HTKKFile.ColumnLettersToIndex("AR");
                int idxCol_AQ = HTKKFile.ColumnLettersToIndex("AQ");
                int idxCol_AS = HTKKFile.ColumnLettersToIndex("AS");
                int idxCol_AT = HTKKFile.ColumnLettersToIndex("AT");
                int idxCol_AU = HTKKFile.ColumnLettersToIndex("AU");
                int idxCol_AV = HTKKFile.ColumnLettersToIndex("AV");
                int idxCol_AW = HTKKFile.ColumnLettersToIndex("AW");
                int idxCol_AX = HTKKFile.ColumnLettersToIndex("AX");
                int idxCol_AY = HTKKFile.ColumnLettersToIndex("AY");
                int idxCol_AZ = HTKKFile.ColumnLettersToIndex("AZ");
                int idxCol_BA = HTKKFile.ColumnLettersToIndex("BA");
                int idxCol_BB = HTKKFile.ColumnLettersToIndex("BB");

                int idxCol_E1 = HTKKFile.ColumnLettersToIndex("E");
                int idxCol_G1 = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_E2 = HTKKFile.ColumnLettersToIndex("E");
                int idxCol_G2 = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_F2 = HTKKFile.ColumnLettersToIndex("F");
                int idxCol_E4 = HTKKFile.ColumnLettersToIndex("E");
                int idxCol_G4 = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_AD1 = HTKKFile.ColumnLettersToIndex("AJ");
                int idxCol_AF1 = HTKKFile.ColumnLettersToIndex("AL");
                // The duplicate-goods message is read from the last sheet at 0-based row 22,
                // column E; Validate_1 reads the same cell.
                string idErrHangHoaTHueCovid = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[22, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // Sheet info 1 describes sheet 1's tables. When it is null, the first table lookup
                // throws and the catch logs it.
                HTKKCMCSheetInfo siTTTinhThue = ToKhaiInfo.SheetInfos[1];

                //Tìm bảng của hàng hóa đang nhập và xử lý
                int tableIdxOfCell = GeneralFunctions.DetectIndexOfTable(siTTTinhThue, (int)iRow);

                // The AE value is the catalogue name keyed in dicDMThueBVMT. For a four-part
                // entry, AK and AN get part 3, AR gets the tiêu mục of part 0, and AQ gets that
                // tiêu mục's name as of the first day of the declaration period.
                if (iCol == idxCol_AE)
                {
                    object objMaHHMuaVao = sView.Cells[(int)iRow - 1, idxCol_AE - 1].Value;
                    // An empty AE cell returns null, and the whole block is skipped, including the
                    // lock refresh.
                    if (objMaHHMuaVao != null)
                    {
                        string[] dmThueBVMT = dicDMThueBVMT[objMaHHMuaVao.ToString().Trim()];
                        if (dmThueBVMT.Length == 4)
                        {
                            sView.Cells[(int)iRow - 1, idxCol_AK - 1].Text = dmThueBVMT[3];
                            sView.Cells[(int)iRow - 1, idxCol_AN - 1].Text = dmThueBVMT[3];
                            //fill tiểu mục
                            string tieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(dmThueBVMT[0], "BVMT");
                            sView.Cells[(int)iRow - 1, idxCol_AR - 1].Text = tieuMuc;
                            //fill tên tiểu mục
                            DateTime ngayDauKyKeKhai = GeneralFunctions.GetNgayDauKyKeKhai(TTinChung, PeriodInfo);
                            string tieuMucName = GeneralFunctions.GetTenTmByMaTm(tieuMuc, ngayDauKyKeKhai);
                            sView.Cells[(int)iRow - 1, idxCol_AQ - 1].Text = tieuMucName;
                        }
                        // Locking is re-evaluated after the fill, as in CellChange_0.
                        GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
                    }
                }

                // Repeats the tiêu mục and name fill for the same AE edit; running it twice leaves
                // the same values in AR and AQ.
                if (iCol == idxCol_AE)
                {
                    object objMaHHMuaVao = sView.Cells[(int)iRow - 1, idxCol_AE - 1].Value;
                    if (objMaHHMuaVao != null)
                    {
                        string[] dmThueBVMT = dicDMThueBVMT[objMaHHMuaVao.ToString().Trim()];
                        if (dmThueBVMT.Length == 4)
                        {
                            //fill tiểu mục
                            string tieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(dmThueBVMT[0], "BVMT");
                            sView.Cells[(int)iRow - 1, idxCol_AR - 1].Text = tieuMuc;
                            //fill tên tiểu mục
                            DateTime ngayDauKyKeKhai = GeneralFunctions.GetNgayDauKyKeKhai(TTinChung, PeriodInfo);
                            string tieuMucName = GeneralFunctions.GetTenTmByMaTm(tieuMuc, ngayDauKyKeKhai);
                            sView.Cells[(int)iRow - 1, idxCol_AQ - 1].Text = tieuMucName;

                        }
                    }
                }

                //kiem tra trung hàng hóa => bôi hồng khi đã nhập hàng hóa thuế covid mới gán message
                if (iCol == idxCol_AE)
                {
                    // Looks up the table holding the edited row again and asks for rows of that
                    // table matching an empty value in column AD. If more than one is returned,
                    // the AE cell is painted pink with the duplicate message.
                    int sameTableIdx = GeneralFunctions.DetectIndexOfTable(siTTTinhThue, (int)iRow);
                    List<int> lstRowSame = GeneralFunctions.GetRowIndexInSViewByCompare(sView, siTTTinhThue.Tables[sameTableIdx], idxCol_AD, "");
                    if (lstRowSame.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, idxCol_AE - 1, idErrHangHoaTHueCovid, 0);
                    }
                }

                // Any AE, AF or AG edit copies AF from the first table 0 row whose AE equals this
                // row's AE into AO of every 01_1_TBVMT_2 row with that AE. For example, with table
                // 0 holding AE = name X and AF = 500, every group row showing X gets AO = 500.
                if (iCol == idxCol_AE || iCol == idxCol_AF || iCol == idxCol_AG)
                {
                    string col04Value = sView.Cells[(int)iRow - 1, idxCol_AE - 1].Text.Trim();
                    // Row indexes returned for table 0 are 1-based, hence the minus one when
                    // reading the AF cell.
                    List<int> lstRowCheckCell = GeneralFunctions.GetRowIndexInSViewByCompare(sView, siTTTinhThue.Tables[0], idxCol_AE, col04Value);
                    foreach (HTKKCMCTableInfo table in siTTTinhThue.Tables)
                    {
                        if (table.TableName != "01_1_TBVMT_2")
                            continue;
                        int dtRowStart = table.Location.DataLocationTemplateRowStart;
                        for (int i = 0; i < table.RowsValues.Count; i++)
                        {
                            string compName = sView.Cells[dtRowStart + i - 1, idxCol_AE - 1].Text.Trim();
                            if (compName == col04Value)
                            {
                                // If table 0 has no row with this AE, only the edited row's AO is
                                // reset to 0 rather than every matching group row.
                                if (lstRowCheckCell.Count > 0)
                                    sView.Cells[dtRowStart + i - 1, idxCol_AO - 1].Value = sView.Cells[lstRowCheckCell[0] - 1, idxCol_AF - 1].Value;
                                else
                                    sView.Cells[(int)iRow - 1, idxCol_AO - 1].Value = 0;
                            }
                        }
                    }
                }
                // Same pass as the one above, but for AG into AP: matching group rows take AG from
                // the first table 0 row with the same AE, or the edited row's AP becomes 0 when
                // none exists.
                if (iCol == idxCol_AE || iCol == idxCol_AF || iCol == idxCol_AG)
                {
                    string col04Value = sView.Cells[(int)iRow - 1, idxCol_AE - 1].Text.Trim();
                    List<int> lstRowCheckCell = GeneralFunctions.GetRowIndexInSViewByCompare(sView, siTTTinhThue.Tables[0], idxCol_AE, col04Value);
                    foreach (HTKKCMCTableInfo table in siTTTinhThue.Tables)
                    {
                        if (table.TableName != "01_1_TBVMT_2")
                            continue;
                        int dtRowStart = table.Location.DataLocationTemplateRowStart;
                        for (int i = 0; i < table.RowsValues.Count; i++)
                        {
                            string compName = sView.Cells[dtRowStart + i - 1, idxCol_AE - 1].Text.Trim();
                            if (compName == col04Value)
                            {
                                if (lstRowCheckCell.Count > 0)
                                    sView.Cells[dtRowStart + i - 1, idxCol_AP - 1].Value = sView.Cells[lstRowCheckCell[0] - 1, idxCol_AG - 1].Value;
                                else
                                    sView.Cells[(int)iRow - 1, idxCol_AP - 1].Value = 0;
                            }
                        }
                    }
                }

                //Thay đổi cơ quan thuế theo thông tin tính
                if (iCol == idxCol_S && iRow == cellMST[1] + 1)
                {
                    // An S edit on the static row just below cellMST's 0-based row, which makes it
                    // the 1-based row of the edit, reroutes the fixed tax-office cells using the
                    // code in column X of that row.
                    string maLoai = sView.Cells[(int)iRow - 1, idxCol_X - 1].Text.Trim();
                    GeneralFunctions.ThayDoiCQTTheoTinhStatic(sView, maLoai, cellMaCC, cellMaNop, cellLoaiCN, cellLyDoCN, false);
                }

                //Thay đổi cơ quan thuế theo thông tin tính
                if (iCol == idxCol_S && tableIdxOfCell >= 0 && siTTTinhThue.Tables[tableIdxOfCell].TableName == "01_1_TBVMT_2")
                {
                    // An S edit inside a 01_1_TBVMT_2 group reroutes that row's own tax-office
                    // columns Z, AB, AA and AC from its X value; the static and group cases use
                    // different helpers.
                    string maLoai = sView.Cells[(int)iRow - 1, idxCol_X - 1].Text.Trim();
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic(sView, maLoai, (int)iRow, idxCol_Z, idxCol_AB, idxCol_AA, idxCol_AC, false);
                }

                // DetectIndexOfTable gives a negative value for rows outside any table, so
                // header-copy work happens only for edits inside a table.
                if (tableIdxOfCell >= 0)
                {
                    // For edits to G, Q, U, S, Z or AA, each call pairs a visible source column
                    // with a hidden target: Q→AS, S→AT, X→AU, U→AV, W→AW, Z→AX, AB→AY, AA→AZ,
                    // AC→BA and G→BB. This is the same mapping FinishImportXML applies to every
                    // table.
                    if (iCol == idxCol_G || iCol == idxCol_Q || iCol == idxCol_U || iCol == idxCol_S || iCol == idxCol_Z || iCol == idxCol_AA)
                    {
                        GeneralFunctions.SetLaiDongCon(sView, siTTTinhThue, tableIdxOfCell, -1, idxCol_Q, idxCol_AS, 0);
                        GeneralFunctions.SetLaiDongCon(sView, siTTTinhThue, tableIdxOfCell, -1, idxCol_S, idxCol_AT, 0);
                        GeneralFunctions.SetLaiDongCon(sView, siTTTinhThue, tableIdxOfCell, -1, idxCol_X, idxCol_AU, 0);
                        GeneralFunctions.SetLaiDongCon(sView, siTTTinhThue, tableIdxOfCell, -1, idxCol_U, idxCol_AV, 0);
                        GeneralFunctions.SetLaiDongCon(sView, siTTTinhThue, tableIdxOfCell, -1, idxCol_W, idxCol_AW, 0);
                        GeneralFunctions.SetLaiDongCon(sView, siTTTinhThue, tableIdxOfCell, -1, idxCol_Z, idxCol_AX, 0);
                        GeneralFunctions.SetLaiDongCon(sView, siTTTinhThue, tableIdxOfCell, -1, idxCol_AB, idxCol_AY, 0);
                        GeneralFunctions.SetLaiDongCon(sView, siTTTinhThue, tableIdxOfCell, -1, idxCol_AA, idxCol_AZ, 0);
                        GeneralFunctions.SetLaiDongCon(sView, siTTTinhThue, tableIdxOfCell, -1, idxCol_AC, idxCol_BA, 0);
                        GeneralFunctions.SetLaiDongCon(sView, siTTTinhThue, tableIdxOfCell, -1, idxCol_G, idxCol_BB, 0);

                    }
                }
                // Group sums on AL are recomputed for every 01_1_TBVMT_2 table on each edit,
                // whatever column changed.
                List<HTKKCMCTableInfo> lstTablePL01_1 = new List<HTKKCMCTableInfo>();
                foreach (HTKKCMCTableInfo table in siTTTinhThue.Tables)
                {
                    if (table.TableName == "01_1_TBVMT_2")
                        lstTablePL01_1.Add(table);
                }
                GeneralFunctions.CalculateSumByGroup(sView, lstTablePL01_1, idxCol_AL, true);


                // The per-province table depends on S and on the goods and amount columns, so it
                // is rebuilt only for these edits.
                if (iCol == idxCol_S || iCol == idxCol_AE || iCol == idxCol_AF || iCol == idxCol_AG || iCol == idxCol_AI)
                {
                    TinhTongTheoTinhPl01_1(winFpSpread, ToKhaiInfo);
                }
                // The grand-total table does not depend on S but does depend on AL, so its trigger
                // list differs from the one above.
                if (iCol == idxCol_AE || iCol == idxCol_AF || iCol == idxCol_AG || iCol == idxCol_AI || iCol == idxCol_AL)
                {
                    TinhBangTongCongPl01_1(winFpSpread, ToKhaiInfo);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Nothing runs on a combo close-up on sheet 2.
        /// </summary>
        public void ComboCloseUp_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles an edit on sheet 2 (iRow and iCol are 1-based). An AB edit fills
        /// catalogue-derived columns and flags duplicates. P reroutes tax-office codes, and D
        /// refreshes the name and MST lock. Header edits push header values into hidden child
        /// columns, AB and AD recompute the edited row's share, and AB, AD and AE recompute all
        /// amounts. After the grouped tables are rebuilt, each 01_2_TBVMT_3 row's AE gets the
        /// summed share for its code.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                //lay trang PL_TBVMT_02_2
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[2];
                //Mã số thuế đầu vào
                int[] cellMSTDauVao = GeneralFunctions.ArrayCellId("AB_49");
                // idxColMST, idxColNNT and the other indexes below are 1-based. idxColNNT (column
                // D) is the edit that triggers LockUnLockPl01_2.
                int idxColMST = HTKKFile.ColumnLettersToIndex("C");
                int idxColNNT = HTKKFile.ColumnLettersToIndex("D");
                int idxColIsChiNhanh = HTKKFile.ColumnLettersToIndex("AI");

                int idxCol_G = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_N = HTKKFile.ColumnLettersToIndex("N");
                int idxCol_R = HTKKFile.ColumnLettersToIndex("R");
                int idxCol_T = HTKKFile.ColumnLettersToIndex("T");
                int idxCol_P = HTKKFile.ColumnLettersToIndex("P");
                int idxCol_U = HTKKFile.ColumnLettersToIndex("U");
                int idxCol_W = HTKKFile.ColumnLettersToIndex("W");
                int idxCol_Y = HTKKFile.ColumnLettersToIndex("Y");
                int idxCol_X = HTKKFile.ColumnLettersToIndex("X");
                int idxCol_Z = HTKKFile.ColumnLettersToIndex("Z");
                int idxCol_AB = HTKKFile.ColumnLettersToIndex("AB");
                int idxCol_AA = HTKKFile.ColumnLettersToIndex("AA");
                int idxCol_AC = HTKKFile.ColumnLettersToIndex("AC");
                int idxCol_AD = HTKKFile.ColumnLettersToIndex("AD");
                int idxCol_AE = HTKKFile.ColumnLettersToIndex("AE");
                int idxCol_AF = HTKKFile.ColumnLettersToIndex("AF");
                int idxCol_AH = HTKKFile.ColumnLettersToIndex("AH");

                int idxCol_AL = HTKKFile.ColumnLettersToIndex("AL");
                int idxCol_AM = HTKKFile.ColumnLettersToIndex("AM");
                int idxCol_AN = HTKKFile.ColumnLettersToIndex("AN");
                int idxCol_AO = HTKKFile.ColumnLettersToIndex("AO");
                int idxCol_AP = HTKKFile.ColumnLettersToIndex("AP");
                int idxCol_AQ = HTKKFile.ColumnLettersToIndex("AQ");
                int idxCol_AR = HTKKFile.ColumnLettersToIndex("AR");
                int idxCol_AS = HTKKFile.ColumnLettersToIndex("AS");
                int idxCol_AT = HTKKFile.ColumnLettersToIndex("AT");
                int idxCol_AU = HTKKFile.ColumnLettersToIndex("AU");
                int idxCol_AK = HTKKFile.ColumnLettersToIndex("AK");
                int idxCol_AJ = HTKKFile.ColumnLettersToIndex("AJ");

                int idxCol_E1 = HTKKFile.ColumnLettersToIndex("E");
                int idxCol_G1 = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_E2 = HTKKFile.ColumnLettersToIndex("E");
                int idxCol_G2 = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_F2 = HTKKFile.ColumnLettersToIndex("F");
                int idxCol_E3 = HTKKFile.ColumnLettersToIndex("E");
                int idxCol_G3 = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_AD1 = HTKKFile.ColumnLettersToIndex("AD");
                int idxCol_AF1 = HTKKFile.ColumnLettersToIndex("AF");

                // Duplicate message read from the last sheet at 0-based row 22, column E, as on
                // sheet 1.
                string idErrHangHoaTHueCovid = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[22, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                //lay thong tin sheet Phu luc BVMT 02_2
                HTKKCMCSheetInfo siTTThueBVMT = ToKhaiInfo.SheetInfos[2];
                // Holds the table count of sheet info 2; the checks below index tables through
                // DetectIndexOfTable instead.
                int lastIdxTableCheck = siTTThueBVMT.Tables.Count;

                //Tìm bảng của hàng hóa đang nhập và xử lý
                int tableIdxOfCell = GeneralFunctions.DetectIndexOfTable(siTTThueBVMT, (int)iRow);

                // cellMSTDauVao[0] is 0-based, so adding one gives the 1-based index of column AB,
                // and this block runs on every AB edit, like the next one.
                string[] tieuMucArr;
                if (iCol == cellMSTDauVao[0] + 1)
                {
                    // AB shows the catalogue name. A four-part entry writes part 2 to AC and part
                    // 3 to AE and AH. For an AB edit, TinhCot10Pl_01_2 runs later in this handler
                    // and recomputes AE for the same row, so AE ends up with the computed share.
                    tieuMucArr = dicDMThueBVMT[sView.Cells[(int)iRow - 1, idxCol_AB - 1].Text.Trim()];
                    if (tieuMucArr.Length == 4)
                    {
                        sView.Cells[(int)iRow - 1, idxCol_AC - 1].Text = tieuMucArr[2];
                        sView.Cells[(int)iRow - 1, idxCol_AE - 1].Text = tieuMucArr[3];
                        sView.Cells[(int)iRow - 1, idxCol_AH - 1].Text = tieuMucArr[3];
                    }
                }

                //Set tieu muc theo mã HH
                if (iCol == idxCol_AB)
                {
                    // For a four-part entry, AK gets the tiêu mục of part 0 and AJ its name as of
                    // the first day of the period; an empty AB skips the block.
                    object objMaHHMuaVao = sView.Cells[(int)iRow - 1, idxCol_AB - 1].Value;
                    if (objMaHHMuaVao != null)
                    {
                        string[] dmThueBVMT = dicDMThueBVMT[objMaHHMuaVao.ToString().Trim()];
                        if (dmThueBVMT.Length == 4)
                        {
                            //fill tiểu mục
                            string tieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(dmThueBVMT[0], "BVMT");
                            sView.Cells[(int)iRow - 1, idxCol_AK - 1].Text = tieuMuc;
                            //fill tên tiểu mục
                            DateTime ngayDauKyKeKhai = GeneralFunctions.GetNgayDauKyKeKhai(TTinChung, PeriodInfo);
                            string tieuMucName = GeneralFunctions.GetTenTmByMaTm(tieuMuc, ngayDauKyKeKhai);
                            sView.Cells[(int)iRow - 1, idxCol_AJ - 1].Text = tieuMucName;

                        }
                    }
                }

                //kiem tra trung hàng hóa => bôi hồng khi đã nhập hàng hóa thuế covid mới gán message
                if (iCol == idxCol_AB)
                {
                    // Asks for rows of the edited row's table matching an empty value in column
                    // AA. If more than one is returned, the AB cell is painted pink with the
                    // duplicate message.
                    int sameTableIdx = GeneralFunctions.DetectIndexOfTable(siTTThueBVMT, (int)iRow);
                    List<int> lstRowSame = GeneralFunctions.GetRowIndexInSViewByCompare(sView, siTTThueBVMT.Tables[sameTableIdx], idxCol_AA, "");
                    if (lstRowSame.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, idxCol_AB - 1, idErrHangHoaTHueCovid, 0);
                    }
                }
                //Thay đổi cơ quan thuế theo thông tin tính
                if (iCol == idxCol_P)
                {
                    // A P edit reroutes the row's tax-office columns W, Y, X and Z using the code
                    // in U of the same row.
                    string maLoai = sView.Cells[(int)iRow - 1, idxCol_U - 1].Text.Trim();
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic(sView, maLoai, (int)iRow, idxCol_W, idxCol_Y, idxCol_X, idxCol_Z, false);
                }

                if (iCol == idxColNNT)
                {
                    // Passing the row also clears G and N on that row when its AI is not "01",
                    // after the header pass has filled or unlocked them.
                    LockUnLockPl01_2(sView, siTTThueBVMT, TTinChung,(int)iRow);
                }

                // Only edits inside a 01_2_TBVMT_1 table copy header values to hidden columns:
                // N→AL, P→AM, U→AN, R→AO, T→AP, W→AQ, Y→AR, X→AS, Z→AT and G→AU. FinishImportXML
                // applies the same mapping.
                if (tableIdxOfCell >= 0 && siTTThueBVMT.Tables[tableIdxOfCell].TableName == "01_2_TBVMT_1" && (iCol == idxColNNT || iCol == idxCol_G || iCol == idxCol_N ||
                    iCol == idxCol_R || iCol == idxCol_P || iCol == idxCol_W || iCol == idxCol_X || iCol == idxCol_AB))
                {
                    GeneralFunctions.SetLaiDongCon(sView, siTTThueBVMT, tableIdxOfCell, -1, idxCol_N, idxCol_AL, 0);
                    GeneralFunctions.SetLaiDongCon(sView, siTTThueBVMT, tableIdxOfCell, -1, idxCol_P, idxCol_AM, 0);
                    GeneralFunctions.SetLaiDongCon(sView, siTTThueBVMT, tableIdxOfCell, -1, idxCol_U, idxCol_AN, 0);

                    GeneralFunctions.SetLaiDongCon(sView, siTTThueBVMT, tableIdxOfCell, -1, idxCol_R, idxCol_AO, 0);
                    GeneralFunctions.SetLaiDongCon(sView, siTTThueBVMT, tableIdxOfCell, -1, idxCol_T, idxCol_AP, 0);
                    GeneralFunctions.SetLaiDongCon(sView, siTTThueBVMT, tableIdxOfCell, -1, idxCol_W, idxCol_AQ, 0);
                    GeneralFunctions.SetLaiDongCon(sView, siTTThueBVMT, tableIdxOfCell, -1, idxCol_Y, idxCol_AR, 0);
                    GeneralFunctions.SetLaiDongCon(sView, siTTThueBVMT, tableIdxOfCell, -1, idxCol_X, idxCol_AS, 0);

                    GeneralFunctions.SetLaiDongCon(sView, siTTThueBVMT, tableIdxOfCell, -1, idxCol_Z, idxCol_AT, 0);

                    GeneralFunctions.SetLaiDongCon(sView, siTTThueBVMT, tableIdxOfCell, -1, idxCol_G, idxCol_AU, 0);
                }

                // Only the edited row's share is recomputed here. For example, AD = 3 with a
                // declaration total of 15 in column L for that code gives AE = 3 / 15 × 100 = 20.
                if (iCol == idxCol_AB || iCol == idxCol_AD)
                {
                    TinhCot10Pl_01_2(winFpSpread, siTTThueBVMT, (int)iRow);
                }

                // Amounts are recomputed for all rows because an AE change can come from either
                // this row or the share step above.
                if (iCol == idxCol_AB || iCol == idxCol_AD || iCol == idxCol_AE)
                {
                    TinhCot11Pl_01_2(winFpSpread, siTTThueBVMT);
                }
                // The per-province table 01_2_TBVMT_2 depends on P and AB.
                if (iCol == idxCol_P || iCol == idxCol_AB)
                {
                    TinhTongTheoTinhPl01_2(winFpSpread, ToKhaiInfo);
                }
                // The grand-total table is rebuilt only on AB edits here; AD and AE edits reach
                // the totals through the recalculation that follows.
                if (iCol == idxCol_AB)
                {
                    TinhBangTongCongPl01_2(winFpSpread, ToKhaiInfo);
                }
                // For an AD or AE edit, the 01_2_TBVMT_2 and 01_2_TBVMT_3 grouping is recomputed
                // with P and AB as sum columns and G as both remaining column arguments. AD, AE
                // and AF are passed for display checks.
                if (iCol == idxCol_AD || iCol == idxCol_AE)
                {
                    List<int> lstColDisplayCheck = new List<int>();
                    lstColDisplayCheck.Add(idxCol_AD);
                    lstColDisplayCheck.Add(idxCol_AE);
                    lstColDisplayCheck.Add(idxCol_AF);

                    List<int> lstColCompareNumber = new List<int>();
                    lstColCompareNumber.Add(idxCol_AF);

                    GeneralFunctions.TinhLaiCacGiaTriKhiThayDoiTuBangF7SangBangF7(
                    winFpSpread.Sheets[2],
                    ToKhaiInfo.SheetInfos[2],
                    "01_2_TBVMT_1",
                    "01_2_TBVMT_2",
                    idxCol_P,
                    idxCol_AB,
                    idxCol_G1,
                    idxCol_G2,
                    lstColCompareNumber
                    );

                    GeneralFunctions.TinhLaiCacGiaTriKhiThayDoiTuBangSangBang(
                    sView,
                    siTTThueBVMT,
                    "01_2_TBVMT_1",
                    "01_2_TBVMT_3",
                    idxCol_AB,
                    idxCol_G3,
                    lstColDisplayCheck);
                }
                // Group sums on AF are refreshed for every 01_2_TBVMT_2 table after any edit that
                // can change them.
                if (iCol == idxColNNT || iCol == idxCol_P || iCol == idxCol_AB || iCol == idxCol_AD || iCol == idxCol_AE)
                {
                    List<HTKKCMCTableInfo> lstTablePL01_2_02 = new List<HTKKCMCTableInfo>();
                    foreach (HTKKCMCTableInfo table in siTTThueBVMT.Tables)
                    {
                        if (table.TableName == "01_2_TBVMT_2")
                            lstTablePL01_2_02.Add(table);
                    }
                    GeneralFunctions.CalculateSumByGroup(sView, lstTablePL01_2_02, idxCol_AF, true);
                }

                // Sums AE per goods code in AA across all 01_2_TBVMT_1 groups. For example, rows
                // for code X with AE 60 and 40 give 100, which Validate_2 requires.
                Dictionary<string, double> dicTongTien = GeneralFunctions.SumValueInTableByKey(sView, siTTThueBVMT, "01_2_TBVMT_1", idxCol_AA, idxCol_AE);
                // The outer loop rewrites the same 01_2_TBVMT_3 values once per key. When no sums
                // exist, the body never runs and AE in 01_2_TBVMT_3 keeps its old values.
                foreach (KeyValuePair<string, double> kvp in dicTongTien)
                {
                    foreach (HTKKCMCTableInfo dt in siTTThueBVMT.Tables)
                    {
                        if (dt.TableName == "01_2_TBVMT_3")
                        {
                            int startRow = dt.Location.DataLocationTemplateRowStart;
                            for (int i = 0; i < dt.RowsValues.Count; i++)
                            {
                                // Column E of 01_2_TBVMT_3 holds the goods code; a code with no
                                // summed share gets 0.
                                string mst = sView.Cells[startRow + i - 1, idxCol_E3 - 1].Text.Trim();
                                sView.Cells[startRow + i - 1, idxCol_AE - 1].Value = dicTongTien.ContainsKey(mst) ? dicTongTien[mst] : 0;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Accepts every period; the catch returns false only if the assignment itself throws.
        /// </summary>
        public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                bool isValid = true;
                return isValid;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Runs the three sheet validators in order and then reads the tab colours they set: any
        /// pink tab gives false. Yellow only warns, so it still returns true. levelWarning seeds
        /// each validator's starting level by sheet index 0, 1 and 2.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            //Kiem tra sheet to khai
            this.Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, ref levelWarning);
            //Kiem tra sheet pl tbvmt 01_1
            this.Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, ref levelWarning);
            //Kiem tra sheet pl tbvmt 01_2
            this.Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, ref levelWarning);
            // All sheets share one FpSpread, so TabStrip[i] is the tab of sheet i.
            if (winFpSpread.Sheets[0].FpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink)
                return false;
            else if (winFpSpread.Sheets[1].FpSpread.TabStrip[1].BackColor == System.Drawing.Color.Pink)
                return false;
            else if (winFpSpread.Sheets[2].FpSpread.TabStrip[2].BackColor == System.Drawing.Color.Pink)
                return false;
            else return true;
        }
        /// <summary>
        /// Validates sheet 0. It rechecks the tax-office province cells, clears old marks on C, L,
        /// O and R, then flags duplicates, zero L or O, and disallowed R values for July 2022.
        /// Level 2 turns the tab pink, level 1 yellow and 0 white. Because the starting level comes
        /// from levelWarning, a caller can force a warning or error even when no row fails.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, ref Dictionary<int, int> levelWarning)
        {
            int isError = 0;
            // TryGetValue leaves isError at 0 when the dictionary has no entry for sheet 0.
            levelWarning.TryGetValue(0, out isError);
            try
            {
                int idxCol_AC = HTKKFile.ColumnLettersToIndex("AC");
                //lay trang to khai
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                //lay thong tin To khai
                HTKKCMCSheetInfo siToKhai = ToKhaiInfo.SheetInfos[0];
                //Thong tin bang
                HTKKCMCTableInfo tableToKhai = siToKhai.Tables[0];
                // Converted to a 0-based row here, so the loop uses the 0-based class properties
                // for columns with no extra minus one.
                int windowData_RowStart = tableToKhai.Location.DataLocationTemplateRowStart - 1;
                //lay ve dong tieu de bang
                HTKKCMCRowInfo columnHearderTableToKhai = tableToKhai.RowsInfo;
                // Sized from the header row's cell count; only the first six slots are filled, in
                // the column order C, J, L, O, R, V that HaveToValidateRow receives.
                string[] strToKhaiRow = new string[tableToKhai.RowsInfo.Cells.Count];

                // Message texts are read from sheet 0 at fixed cells in column E through
                // GetMessage.
                string msgErrKhongDuocTrongHangHoaChiu = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17"));

                string msgErrDonViKhongDuocNho = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_31"));
                string msgErrSoLuongKhongDuocNho = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32"));
                string msgErrDoNhotKhong = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_33"));

                string msgErrHangHoaTHueCovid = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_50"));
                string msgErrPhuLucChiTiet = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_51"));

                HTKKCMCTTinChungInfo headerInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // A mismatch reported by the province-cell check marks the whole sheet as an
                // error.
                if (GeneralFunctions.CheckTinhTheoCQT(headerInfo.maCQTCapCuc, headerInfo.maCQTNoiNop, sView, PeriodInfo, cellCt11d, cellCt11dMa, cellCt11c, cellCt11cMa, cellCt11b, cellCt11bMa, cellCt11a, cellCt09, cellCt10, true,false))
                    isError = 2;

                //Duyệt từ dòng cần kiểm tra
                for (int i = 0; i < tableToKhai.RowsValues.Count; i++)
                {
                    // Old marks are removed before the checks, so a row that passes this time
                    // loses its colour.
                    HTKKFile.RemoveValidate(sView, windowData_RowStart + i, idxCol_C, false);
                    HTKKFile.RemoveValidate(sView, windowData_RowStart + i, idxCol_L, false);
                    HTKKFile.RemoveValidate(sView, windowData_RowStart + i, idxCol_O, false);
                    HTKKFile.RemoveValidate(sView, windowData_RowStart + i, idxCol_R, false);
                    //Tạo một mảng và gán giá trị từ dòng đang kiểm tra vào
                    strToKhaiRow[0] = ConvertHelpers.ConvertToString(sView.Cells[windowData_RowStart + i, idxCol_C].Value);
                    strToKhaiRow[1] = ConvertHelpers.ConvertToString(sView.Cells[windowData_RowStart + i, idxCol_J].Value);
                    strToKhaiRow[2] = ConvertHelpers.ConvertToString(sView.Cells[windowData_RowStart + i, idxCol_L].Value);
                    strToKhaiRow[3] = ConvertHelpers.ConvertToString(sView.Cells[windowData_RowStart + i, idxCol_O].Value);
                    strToKhaiRow[4] = ConvertHelpers.ConvertToString(sView.Cells[windowData_RowStart + i, idxCol_R].Value);
                    strToKhaiRow[5] = ConvertHelpers.ConvertToString(sView.Cells[windowData_RowStart + i, idxCol_V].Value);
                    // idxCol_AC here is the 1-based local, hence minus one. This code is what
                    // _dicMucThue is keyed by, while the duplicate check uses the name in C.
                    string maHH = ConvertHelpers.ConvertToString(sView.Cells[windowData_RowStart + i, idxCol_AC - 1].Value);
                    //Kiểm tra các điều kiện validate của dòng
                    bool shouldValidate = GeneralFunctions.HaveToValidateRow(tableToKhai.RowsInfo, strToKhaiRow);
                    //Nếu dòng có phát sinh dữ liệu => tiến hành validate dòng

                    if (!shouldValidate)
                        continue;

                    // A row is a duplicate only when both C and R match another row. For example,
                    // two rows with the same goods name and the same R value are both painted
                    // pink, while the same name with different R values passes.
                    if (!string.IsNullOrEmpty(strToKhaiRow[0]))//Mã hàng hóa
                    {
                        //list col check compare

                        List<int> lstColCompare = new List<int>();
                        // The 0-based properties are turned back into 1-based indexes for
                        // GetRowIndexInSViewByCompares.
                        lstColCompare.Add(idxCol_C + 1);
                        lstColCompare.Add(idxCol_R + 1);

                        List<string> lstColDataEntry = new List<string>();
                        lstColDataEntry.Add(strToKhaiRow[0]);
                        lstColDataEntry.Add(strToKhaiRow[4]);

                        List<int> lstRowSameWith = GeneralFunctions.GetRowIndexInSViewByCompares(sView, tableToKhai, lstColCompare, lstColDataEntry);
                        if (lstRowSameWith.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, windowData_RowStart + i, idxCol_C, msgErrHangHoaTHueCovid, 0);
                            HTKKFile.SetNodeBackGroundPink(sView, windowData_RowStart + i, idxCol_R, msgErrHangHoaTHueCovid, 0);
                            isError = 2;
                        }
                    }

                    // A row with goods but a zero or empty unit (L) or quantity (O) is only a
                    // warning (level 1). A level 2 already set by an earlier row is kept.
                    if (!string.IsNullOrEmpty(strToKhaiRow[0]) && ConvertHelpers.ConvertToDouble(strToKhaiRow[2])==0)//Đơn vị
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView, windowData_RowStart + i, idxCol_L, msgErrKhongDuocTrongHangHoaChiu);
                        // Math.Max keeps a level 2 already set by an earlier row or the province
                        // check.
                        isError = Math.Max(isError, 1);
                    }
                    if (!string.IsNullOrEmpty(strToKhaiRow[0]) && ConvertHelpers.ConvertToDouble(strToKhaiRow[3]) == 0)//Số lượng
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView, windowData_RowStart + i, idxCol_O, msgErrKhongDuocTrongHangHoaChiu);
                        isError = Math.Max(isError, 1);
                    }
                    //Check Thuế suất
                    if(!string.IsNullOrEmpty(strToKhaiRow[0]) && PeriodInfo.Thang == "07" && PeriodInfo.Nam == "2022" && _dicMucThue.Count > 0)
                    {
                        // A code missing from _dicMucThue is not checked. The R text is converted
                        // to a number and compared with the allowed list.
                        if (_dicMucThue.ContainsKey(maHH) && !_dicMucThue[maHH].Contains(ConvertHelpers.ConvertToDouble(strToKhaiRow[4])))
                        {
                            string err = "";
                            // Builds the allowed values joined by " hoặc ". For example, {2000,
                            // 1000} gives "2000 hoặc 1000 hoặc ", and the trailing separator is
                            // then cut off.
                            foreach (var di in _dicMucThue[maHH])
                            {
                                err += di.ToString() + " hoặc ";
                            }
                            err = err.Substring(0, err.Length - " hoặc ".Length);
                            HTKKFile.SetNodeBackGroundPink(sView, windowData_RowStart + i, idxCol_R, msgErrPhuLucChiTiet + " " + err, 0);
                            isError = 2;
                        }
                    }
                   
                }
                // Final level decides the tab colour; the exception path leaves the previous
                // colour unchanged.
                if (isError == 2)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (isError == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = Color.White;
               
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }

        }
        /// <summary>
        /// Validates sheet 1 when sheet info 1 exists. Each table 0 goods code must be unique and
        /// present in the declaration. Each 01_1_TBVMT_2 group needs an MST, name and tax-office
        /// fields. Each group row needs codes that exist in table 0, and the AI totals per code
        /// must match between the 01_1_TBVMT_1 and 01_1_TBVMT_2 tables. Combobox contents are
        /// checked last.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, ref Dictionary<int, int> levelWarning)
        {
            HTKKCMCSheetInfo siPhuLuc = ToKhaiInfo.SheetInfos[1];
            // Without sheet info 1, the method returns before touching the tab colour.
            if (siPhuLuc == null)
                return;
            //lay trang to khai
            FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];
            // Indexes in this method are 1-based; every Cells access subtracts one.
            int idxCol_C = HTKKFile.ColumnLettersToIndex("C");
            int idxCol_G = HTKKFile.ColumnLettersToIndex("G");

            int idxCol_Q = HTKKFile.ColumnLettersToIndex("Q");
            int idxCol_U = HTKKFile.ColumnLettersToIndex("U");
            int idxCol_W = HTKKFile.ColumnLettersToIndex("W");

            int idxCol_S = HTKKFile.ColumnLettersToIndex("S");
            int idxCol_X = HTKKFile.ColumnLettersToIndex("X");
            int idxCol_Z = HTKKFile.ColumnLettersToIndex("Z");
            int idxCol_AB = HTKKFile.ColumnLettersToIndex("AB");

            int idxCol_AA = HTKKFile.ColumnLettersToIndex("AA");
            int idxCol_AC = HTKKFile.ColumnLettersToIndex("AC");
            int idxCol_AE = HTKKFile.ColumnLettersToIndex("AE");
            int idxCol_AD = HTKKFile.ColumnLettersToIndex("AD");
            int idxCol_AF = HTKKFile.ColumnLettersToIndex("AF");

            int idxCol_AG = HTKKFile.ColumnLettersToIndex("AG");
            int idxCol_AH = HTKKFile.ColumnLettersToIndex("AH");
            int idxCol_AI = HTKKFile.ColumnLettersToIndex("AI");
            int idxCol_AJ = HTKKFile.ColumnLettersToIndex("AJ");
            int idxCol_AK = HTKKFile.ColumnLettersToIndex("AK");
            int idxCol_AL = HTKKFile.ColumnLettersToIndex("AL");
            int idxCol_AN = HTKKFile.ColumnLettersToIndex("AN");

            int idxCol_D = HTKKFile.ColumnLettersToIndex("D");
            int idxCol_G1 = HTKKFile.ColumnLettersToIndex("G");

            int idxCol_E2 = HTKKFile.ColumnLettersToIndex("E");
            int idxCol_G2 = HTKKFile.ColumnLettersToIndex("G");
            int idxCol_F2 = HTKKFile.ColumnLettersToIndex("F");

            int idxCol_E3 = HTKKFile.ColumnLettersToIndex("E");
            int idxCol_G3 = HTKKFile.ColumnLettersToIndex("G");
            int idxCol_AD1 = HTKKFile.ColumnLettersToIndex("AJ");
            int idxCol_AF1 = HTKKFile.ColumnLettersToIndex("AL");

            int isError = 0;
            // Starts from the level recorded for sheet 1, or 0 when there is none.
            levelWarning.TryGetValue(1, out isError);
            try
            {
                // Message texts come from the last sheet, 0-based rows in column E; the row
                // numbers are fixed positions in that sheet.
                FarPoint.Win.Spread.SheetView sMessage = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1];
                string msgErrKhongDuocTrongCoSo = sMessage.Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgErrKhongPhaiMST = sMessage.Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgErrKhongDuocTrongCNhanh = sMessage.Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgErrKhongDuocTrong = sMessage.Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgErrKhongDuocTrongNNT = sMessage.Cells[16, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgErrHangHoaTHueCovid = sMessage.Cells[22, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgErrKhongDuocTrongCQTQD = sMessage.Cells[24, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgErrKhongDuocTrongCCThue = sMessage.Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgErrKhongDuocTrongChiRa = sMessage.Cells[26, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgErrKhongDung = sMessage.Cells[27, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgErrKhongDuocTrongNgay = sMessage.Cells[28, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgErrKhongDuocTrongHangHoaChiu = sMessage.Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                string msgErrKhongCoTrenToKhai = sMessage.Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgErrKhongDungMaHH = sMessage.Cells[41, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                // Combobox messages are read from an XML file at a path relative to the working
                // directory.
                TAX.HTKK.Utilities.Entity.XMLMessage xmlMsg = new TAX.HTKK.Utilities.Entity.XMLMessage("../Project/Message.xml");
                string msgErrCheckRong = xmlMsg.GetMessage("0627");
                string msgErrCheckInList = xmlMsg.GetMessage("0628");
                string msgErrCheckXoa = xmlMsg.GetMessage("0629");
                //lay ve bang PL 01-1
                HTKKCMCTableInfo tableToKhaiPL1 = siPhuLuc.Tables[0];
                // First data row of table 0, 1-based.
                int windowData_Row_Start = tableToKhaiPL1.Location.DataLocationTemplateRowStart;
               

                for (int i = 0; i < tableToKhaiPL1.RowsValues.Count; i++)
                {
                    // Clears the old mark on AE before rechecking this row.
                    HTKKFile.RemoveValidate(sView, windowData_Row_Start + i - 1, idxCol_AE - 1, false);
                    // The code in AD is matched against column AC of the declaration table and
                    // against AD of table 0 itself.
                    string maHH = sView.Cells[windowData_Row_Start + i - 1, idxCol_AD - 1].Text.Trim();
                    //kiem tra trung hang hoa ở pl 01-1 - có ở tờ khai
                    List<int> lstRowSameWithToKhai = GeneralFunctions.GetRowIndexInSViewByCompare(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0].Tables[0], HTKKFile.ColumnLettersToIndex("AC"), maHH);
                    // kiểm tra trùng giá trị cột
                    List<int> lstRowSameWithInPL1 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, tableToKhaiPL1, idxCol_AD, maHH);
                    // A duplicate within table 0 takes priority over the declaration check, so a
                    // row gets only one of the two messages.
                    if (lstRowSameWithInPL1.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, windowData_Row_Start + i - 1, idxCol_AE - 1, msgErrHangHoaTHueCovid, 0);
                        isError = 2;
                    }else if(lstRowSameWithToKhai.Count == 0)
                    {
                        // A code that is not in the declaration gets its own message and makes the
                        // sheet an error.
                        HTKKFile.SetNodeBackGroundPink(sView, windowData_Row_Start + i - 1, idxCol_AE - 1, msgErrKhongCoTrenToKhai, 0);
                        isError = 2;
                    }

                }

                //lay ve tat ca cac bang trong sheet PL 01-1
                List<HTKKCMCTableInfo> lstTablePL01_1 = siPhuLuc.Tables.Where(x => x.TableName == "01_1_TBVMT_2").ToList();
                // StaticCells[2] of each group header is taken as the MST cell; its template row
                // and column give the header row and the MST column.
                int idxStartRow = 2;
                // Each 01_1_TBVMT_2 group is validated separately, with the header first and then
                // its data rows.
                foreach (HTKKCMCTableInfo tablePL in lstTablePL01_1)
                {
                    //index dòng startRow
                    int tableRowIndexStart = tablePL.Header.StaticCells[idxStartRow].CellTemplate.RowIndex;
                    //index cột template C
                    int tableColumnIndex = tablePL.Header.StaticCells[idxStartRow].CellTemplate.ColIndex;

                    //Remove validate các vùng
                    HTKKFile.RemoveValidate(sView, tableRowIndexStart - 1, tableColumnIndex - 1, false);
                    // Marks on G, Q, U, S, Z and AA are cleared, although Q gets no check below,
                    // so a mark on Q is only removed.
                    HTKKFile.RemoveValidate(sView, tableRowIndexStart - 1, idxCol_G - 1, false);
                    HTKKFile.RemoveValidate(sView, tableRowIndexStart - 1, idxCol_Q - 1, false);
                    HTKKFile.RemoveValidate(sView, tableRowIndexStart - 1, idxCol_U - 1, false);
                    HTKKFile.RemoveValidate(sView, tableRowIndexStart - 1, idxCol_S - 1, false);
                    HTKKFile.RemoveValidate(sView, tableRowIndexStart - 1, idxCol_Z - 1, false);
                    HTKKFile.RemoveValidate(sView, tableRowIndexStart - 1, idxCol_AA - 1, false);

                    // An empty MST gets the required message; a non-empty one must pass
                    // ValidateBase.CheckMaSoThue, or it gets the not-an-MST message.
                    string mst = sView.Cells[tableRowIndexStart - 1, tableColumnIndex - 1].Text.Trim();
                    if (string.IsNullOrEmpty(mst))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, tableRowIndexStart - 1, tableColumnIndex - 1, msgErrKhongDuocTrong, 0);
                        isError = 2;
                    }
                    else
                    {
                        if (!ValidateBase.CheckMaSoThue(mst))
                        {
                           HTKKFile.SetNodeBackGroundPink(sView, tableRowIndexStart - 1, tableColumnIndex - 1, msgErrKhongPhaiMST, 0);
                            isError = 2;
                        }
                    }
                    //tên
                    string tenNNT = sView.Cells[tableRowIndexStart - 1, idxCol_G - 1].Text.Trim();
                    // The name in G, S, U, Z and AA are all required in the header row; each empty
                    // one is painted pink.
                    if (string.IsNullOrEmpty(tenNNT))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, tableRowIndexStart - 1, idxCol_G - 1, msgErrKhongDuocTrong, 0);
                        isError = 2;
                    }
                    //trụ sở
                    string mQuanCapCapCS = sView.Cells[tableRowIndexStart - 1, idxCol_S - 1].Text.Trim();
                    if (string.IsNullOrEmpty(mQuanCapCapCS))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, tableRowIndexStart - 1, idxCol_S - 1, msgErrKhongDuocTrong, 0);
                        isError = 2;
                    }
                    string mQuanCapCapONT = sView.Cells[tableRowIndexStart - 1, idxCol_U - 1].Text.Trim();
                    if (string.IsNullOrEmpty(mQuanCapCapONT))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, tableRowIndexStart - 1, idxCol_U - 1, msgErrKhongDuocTrong, 0);
                        isError = 2;
                    }
                    string mQuanCapChiCucThue = sView.Cells[tableRowIndexStart - 1, idxCol_Z - 1].Text.Trim();
                    if (string.IsNullOrEmpty(mQuanCapChiCucThue))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, tableRowIndexStart - 1, idxCol_Z - 1, msgErrKhongDuocTrong, 0);
                        isError = 2;
                    }
                    string maLoai = sView.Cells[tableRowIndexStart - 1, idxCol_AA - 1].Text.Trim();
                    if (string.IsNullOrEmpty(maLoai))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, tableRowIndexStart - 1, idxCol_AA - 1, msgErrKhongDuocTrong, 0);
                        isError = 2;
                    }
                    // Despite its name, this is the 1-based first data row of the group, not an
                    // end row.
                    int tableRowIndexEnd = tablePL.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < tablePL.RowsValues.Count; i++)
                    {
                        //remove validate
                        HTKKFile.RemoveValidate(sView, tableRowIndexEnd + i - 1, idxCol_AE - 1, false);
                        // AD holds the code and AE the text shown for it; both are read from the
                        // same row.
                        string maHH = sView.Cells[tableRowIndexEnd + i - 1, idxCol_AD - 1].Text.Trim();
                        string maHHMua = sView.Cells[tableRowIndexEnd + i - 1, idxCol_AE - 1].Text.Trim();
                        // Duplicate counting looks in table 0, not in this group. A code appearing
                        // more than once in table 0 flags every group row with that code.
                        List<int> lstRowSameWithPL01_1 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, tableToKhaiPL1, idxCol_AD, maHH);
                        HTKKFile.RemoveValidate(sView, tableRowIndexEnd + i - 1, idxCol_AE - 1, false);
                        // AE is checked against AE of table 0. With no match, the row gets the
                        // wrong-code message unless an earlier branch already flagged it.
                        List<int> lstRowSameWithToKhai = GeneralFunctions.GetRowIndexInSViewByCompare(sView, siPhuLuc.Tables[0], idxCol_AE, maHHMua);
                        // An empty code or text is reported first, and the other two checks are
                        // then skipped for that row.
                        if (String.IsNullOrEmpty(maHH) || string.IsNullOrEmpty(maHHMua))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, tableRowIndexEnd + i - 1, idxCol_AE - 1, msgErrKhongDuocTrong, 0);
                            isError = 2;
                        }
                        else if (lstRowSameWithPL01_1.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, tableRowIndexEnd + i - 1, idxCol_AE - 1, msgErrHangHoaTHueCovid, 0);
                            isError = 2;
                        }
                        else if(lstRowSameWithToKhai.Count == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, tableRowIndexEnd + i - 1, idxCol_AE - 1, msgErrKhongDungMaHH, 0);
                            isError = 2;
                        }
                    }
                }

                // Sums AI per code in AD for the 01_1_TBVMT_1 tables and for the 01_1_TBVMT_2
                // tables separately.
                Dictionary<string, double> dicTongTienPL01 = GeneralFunctions.SumValueInTableByKey(sView, siPhuLuc, "01_1_TBVMT_1", idxCol_AD, idxCol_AI);
                Dictionary<string, double> dicTongTienPL02 = GeneralFunctions.SumValueInTableByKey(sView, siPhuLuc, "01_1_TBVMT_2", idxCol_AD, idxCol_AI);
                foreach (HTKKCMCTableInfo dt in siPhuLuc.Tables){
                    if (dt.TableName == "01_1_TBVMT_2"){
                        int startRow = dt.Location.DataLocationTemplateRowStart;
                        for (int i = 0; i < dt.RowsValues.Count; i++){
                            HTKKFile.RemoveValidate(sView, startRow + i - 1, idxCol_AI - 1, false);
                            string mst = sView.Cells[startRow + i - 1, idxCol_AD - 1].Text.Trim();

                            double tongTienPL01 = dicTongTienPL01.ContainsKey(mst) ? dicTongTienPL01[mst] : 0;
                            double tongTienPL02 = dicTongTienPL02.ContainsKey(mst) ? dicTongTienPL02[mst] : 0;
                            // Totals are compared after rounding to six decimals. For example, 500
                            // in the first table against 300 + 150 = 450 across groups flags every
                            // group row with that code.
                            if(Math.Round(tongTienPL01,6) != Math.Round(tongTienPL02, 6))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + i - 1, idxCol_AI - 1, msgErrKhongDung, 0);
                                isError = 2;
                            }
                               
                        }
                    }
                }

                //Validate combobox bảng 1 - 1CBĐChinh - 1CBNgoài
                List<string> lstNameKey = new List<string>();
                // Header combobox name keys paired, position by position, with the code keys in
                // lstNameKeyMa; both lists must keep the same order and length.
                lstNameKey.Add("ct5_ten");
                lstNameKey.Add("ct4_ten");
                lstNameKey.Add("path_7");
                lstNameKey.Add("ct6_ten");

                List<string> lstNameKeyMa = new List<string>();
                lstNameKeyMa.Add("ct5_ma");
                lstNameKeyMa.Add("ct4_ma");
                lstNameKeyMa.Add("path_8");
                lstNameKeyMa.Add("ct6_ma");

                foreach (HTKKCMCTableInfo dt in lstTablePL01_1)
                {
                    // A positive return from a combobox validator means at least one error, which
                    // makes the sheet an error.
                    int err = GeneralFunctions.ValidateComboboxTableHeader(sView, dt, lstNameKey, lstNameKeyMa, msgErrCheckInList, msgErrCheckRong, msgErrCheckXoa);
                    if (err > 0)
                        isError = 2;
                }
                //combobox Bảng1
                List<int> kiemTraTrung = new List<int>();
                // Row comboboxes: AE is checked against AD in each group.
                kiemTraTrung.Add(idxCol_AE);
                List<int> kiemTraCot = new List<int>();
                kiemTraCot.Add(idxCol_AD);
                foreach (HTKKCMCTableInfo dt in lstTablePL01_1)
                {
                    int err = GeneralFunctions.ValidateCombobox(sView, dt, kiemTraTrung, kiemTraCot, msgErrCheckInList, msgErrCheckRong, msgErrCheckXoa);
                    if (err > 0)
                        isError = 2;
                }
                // Static comboboxes outside the tables use full paths rooted at
                // PLuc_01_1_TBVMT/DonViTieuThu, except the path_7 and path_8 entries.
                lstNameKey = new List<string>();
                lstNameKey.Add("PLuc_01_1_TBVMT/DonViTieuThu/ct5_ten");
                lstNameKey.Add("PLuc_01_1_TBVMT/DonViTieuThu/ct4_ten");
                lstNameKey.Add("path_7");
                lstNameKey.Add("PLuc_01_1_TBVMT/DonViTieuThu/ct6_ten");

                lstNameKeyMa = new List<string>();
                lstNameKeyMa.Add("PLuc_01_1_TBVMT/DonViTieuThu/ct5_ma");
                lstNameKeyMa.Add("PLuc_01_1_TBVMT/DonViTieuThu/ct4_ma");
                lstNameKeyMa.Add("path_8");
                lstNameKeyMa.Add("PLuc_01_1_TBVMT/DonViTieuThu/ct6_ma");

                int err0 = GeneralFunctions.ValidateComboboxStatic(
                    sView,
                    siPhuLuc,
                    lstNameKey,
                    lstNameKeyMa,
                    msgErrCheckInList,
                    msgErrCheckRong,
                    msgErrCheckXoa);
                if (err0 > 0)
                    isError = 2;

                // Runs the row combobox check on AE against AD once more for every group.
                List<int> kiemTraTrungBangCN = new List<int>();
                kiemTraTrungBangCN.Add(idxCol_AE);
                List<int> kiemTraCotBangCN = new List<int>();
                kiemTraCotBangCN.Add(idxCol_AD);

                foreach (HTKKCMCTableInfo dt in lstTablePL01_1)
                {
                    int err = GeneralFunctions.ValidateCombobox(sView, dt, kiemTraTrungBangCN, kiemTraCotBangCN, msgErrCheckInList, msgErrCheckRong, msgErrCheckXoa);
                    if (err > 0)
                        isError = 2;
                }
                // Tab colour follows the final level, as in Validate_0.
                if (isError == 2)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (isError == 1)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Validates sheet 2 when sheet info 2 exists. Each 01_2_TBVMT_1 group header must have
        /// exactly one payer type and a substitute type, plus a valid MST in N. Group rows must
        /// hold a code present in the declaration and a non-zero AD. Duplicates are tolerated only
        /// in July 2022, and for branch groups, codes are cross-checked between main and branch
        /// groups. The summed share per code must equal 100.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, ref Dictionary<int, int> levelWarning)
        {
            HTKKCMCSheetInfo siPhuLucCovid = ToKhaiInfo.SheetInfos[2];
            // Without sheet info 2, the method returns and the tab colour is left as it was.
            if (siPhuLucCovid == null)
                return;
            //lay trang to khai
            FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[2];
            // Both counts are read from the same two fixed cells for every group, since
            // ArrayCellId gives 0-based [column, row].
            int[] idxCol_SearchRow42Cell0 = GeneralFunctions.ArrayCellId("AI_42");
            int[] idxCol_SearchRow42Cell1 = GeneralFunctions.ArrayCellId("AI_43");

            int idxCol_D = HTKKFile.ColumnLettersToIndex("D");
            int idxCol_AI = HTKKFile.ColumnLettersToIndex("AI");

            int idxCol_C = HTKKFile.ColumnLettersToIndex("C");
            int idxCol_G = HTKKFile.ColumnLettersToIndex("G");
            int idxCol_N = HTKKFile.ColumnLettersToIndex("N");

            int idxCol_R = HTKKFile.ColumnLettersToIndex("R");
            int idxCol_T = HTKKFile.ColumnLettersToIndex("T");
            int idxCol_P = HTKKFile.ColumnLettersToIndex("P");
            int idxCol_U = HTKKFile.ColumnLettersToIndex("U");
            int idxCol_W = HTKKFile.ColumnLettersToIndex("W");
            int idxCol_Y = HTKKFile.ColumnLettersToIndex("Y");

            int idxCol_X = HTKKFile.ColumnLettersToIndex("X");
            int idxCol_Z = HTKKFile.ColumnLettersToIndex("Z");
            int idxCol_AB = HTKKFile.ColumnLettersToIndex("AB");
            int idxCol_AA = HTKKFile.ColumnLettersToIndex("AA");
            int idxCol_AC = HTKKFile.ColumnLettersToIndex("AC");
            int idxCol_AD = HTKKFile.ColumnLettersToIndex("AD");
            int idxCol_AE = HTKKFile.ColumnLettersToIndex("AE");
            int idxCol_AF = HTKKFile.ColumnLettersToIndex("AF");
            int idxCol_AH = HTKKFile.ColumnLettersToIndex("AH");

            int idxCol_E4 = HTKKFile.ColumnLettersToIndex("E");
            // Starts from the level recorded for sheet 2, or 0 when there is none.
            int isError = 0;
            levelWarning.TryGetValue(2, out isError);
            try
            {
                FarPoint.Win.Spread.SheetView sMessage = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1];
                string msgErrKhongDuocTrongCoSo = sMessage.Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgErrKhongPhaiMST = sMessage.Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgErrKhongDuocTrongCNhanh = sMessage.Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgErrKhongDuocTrong = sMessage.Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgErrKhongDuocTrongNNT = sMessage.Cells[16, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgErrSpecCheckTrungTK = sMessage.Cells[22, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgErrFTrongLoaiNguoiThay = sMessage.Cells[24, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgErrChuaChonLoaiNguoiNop = sMessage.Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgErrChonNhieuLoaiNguoiNop = sMessage.Cells[26, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgErrKhongDuocTrongThue = sMessage.Cells[27, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgErrCheckInPLoai = sMessage.Cells[28, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgErrCheckInPLoaiNNT = sMessage.Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgErrCheckInListToKhai = sMessage.Cells[46, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgErrKhongDuocTrongNoibo = sMessage.Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                // These two messages come from sheet 2 itself; the others come from the last
                // sheet.
                string msgErrFTrongLoaiNguoiNop = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_43"));
                string msgErrFTrongNguoiNhanoTien = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44"));
                
                string msgErrHangHoaTHueCovid = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_75"));

                string msgErrKhongDuocTrongSoTienHangHoa = sMessage.Cells[45, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                TAX.HTKK.Utilities.Entity.XMLMessage xmlMsg = new TAX.HTKK.Utilities.Entity.XMLMessage("../Project/Message.xml");
                string msgErrCheckRong = xmlMsg.GetMessage("0627");
                string msgErrCheckInList = xmlMsg.GetMessage("0628");
                string msgErrCheckXoa = xmlMsg.GetMessage("0629");

                // All groups named 01_2_TBVMT_1; the two passes below walk them in the same order.
                List<HTKKCMCTableInfo> lstTablePL01_2_01 = siPhuLucCovid.Tables.Where(x => x.TableName == "01_2_TBVMT_1").ToList();

                #region validate table full
                //Tổng cột tiền thuế BVMT
                Dictionary<string, double> dicTongTienThueBVMT_MA1 = new Dictionary<string, double>();
                // Per goods code, these collect the sum of AF for groups whose header AI equals
                // LOAI_MA_CHINH (MA1) and for groups whose header AI equals LOAI_MA_CHI_NHANH
                // (MA2).
                Dictionary<string, double> dicTongTienThueBVMT_MA2 = new Dictionary<string, double>();

                // FirstOrDefault returns null when no 01_2_TBVMT_3 table exists; the next line
                // then throws, and the catch skips the whole validation.
                HTKKCMCTableInfo tableTongCong = siPhuLucCovid.Tables.FirstOrDefault(x => x.TableName == "01_2_TBVMT_3");
                int startRowTongCong = tableTongCong.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < tableTongCong.RowsValues.Count; i++)
                {
                    // Only the AE marks of the total table are cleared here; the share check at
                    // the end re-marks them.
                    HTKKFile.RemoveValidate(sView, startRowTongCong + i - 1, idxCol_AE - 1, false);
                }
                foreach (HTKKCMCTableInfo dt in lstTablePL01_2_01)
                {
                    int startRowTable = dt.Location.DataLocationTemplateRowStart;

                    // startRowTable is 1-based, so startRowTable - 2 is the 0-based index of the
                    // header row just above the first data row.
                    HTKKFile.RemoveValidate(sView, startRowTable - 2, idxCol_D - 1, false);
                    HTKKFile.RemoveValidate(sView, startRowTable - 2, idxCol_N - 1, false);
                    HTKKFile.RemoveValidate(sView, startRowTable - 2, idxCol_P - 1, false);
                    HTKKFile.RemoveValidate(sView, startRowTable - 2, idxCol_AE - 1, false);

                    // Convert.ToInt32 turns an empty cell into 0, which reports that no payer type
                    // has been chosen.
                    int payerTypeCount = Convert.ToInt32(sView.Cells[idxCol_SearchRow42Cell0[1], idxCol_SearchRow42Cell0[0]].Value);
                    int substituteTypeCount = Convert.ToInt32(sView.Cells[idxCol_SearchRow42Cell1[1], idxCol_SearchRow42Cell1[0]].Value);
                    string maNNT = (sView.Cells[startRowTable - 2, idxCol_AI - 1].Value != null) ? sView.Cells[startRowTable - 2, idxCol_AI - 1].Value.ToString().Trim() : "";
                    // The checks are exclusive. A payer count of 0 or more than 1 is reported
                    // first, and the substitute count is examined only when exactly one payer type
                    // is set.
                    if (payerTypeCount == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRowTable - 2, idxCol_D - 1, msgErrChuaChonLoaiNguoiNop, 0);
                        isError = 2;
                    }
                    else if (payerTypeCount > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRowTable - 2, idxCol_D - 1, msgErrChonNhieuLoaiNguoiNop, 0);
                        isError = 2;
                    }
                    else if (substituteTypeCount == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRowTable - 2, idxCol_D - 1, msgErrFTrongLoaiNguoiThay, 0);
                        isError = 2;
                    }

                    // MST in column N of the header is required and must pass
                    // ValidateBase.CheckMaSoThue.
                    string mst0 = sView.Cells[startRowTable - 2, idxCol_N - 1].Text.Trim();
                    if (string.IsNullOrEmpty(mst0))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRowTable - 2, idxCol_N - 1, msgErrKhongDuocTrong, 0);
                        isError = 2;
                    }
                    else
                    {
                        if (!ValidateBase.CheckMaSoThue(mst0))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRowTable - 2, idxCol_N - 1, msgErrKhongPhaiMST, 0);
                            isError = 2;
                        }
                    }
                    //Ma nguoi thay
                    string cn = sView.Cells[startRowTable - 2, idxCol_U - 1].Text.Trim();
                    string maCNVsMST = cn + "00";

                    // Counts rows of the sheet's first table whose U equals this header's U; more
                    // than one match paints P pink with the duplicate message.
                    List<int> lstRowSameWithPL01_2 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, siPhuLucCovid.Tables[0], idxCol_U, cn);
                    if (lstRowSameWithPL01_2.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRowTable - 2, idxCol_P - 1, msgErrHangHoaTHueCovid, 0);
                        isError = 2;
                    }

                    for (int i = 0; i < dt.RowsValues.Count; i++)
                    {
                        // Clears old marks on AB, AD and AF of each data row before rechecking it.
                        HTKKFile.RemoveValidate(sView, startRowTable + i - 1, idxCol_AB - 1, false);
                        HTKKFile.RemoveValidate(sView, startRowTable + i - 1, idxCol_AD - 1, false);
                        HTKKFile.RemoveValidate(sView, startRowTable + i - 1, idxCol_AF - 1, false);

                        // AA holds the goods code; a null cell is read as an empty string.
                        string maHH = (sView.Cells[startRowTable + i - 1, idxCol_AA - 1].Value != null) ? sView.Cells[startRowTable + i - 1, idxCol_AA - 1].Value.ToString().Trim() : "";
                        List<int> lstRowSameToKhai = GeneralFunctions.GetRowIndexInSViewByCompare(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0].Tables[0], HTKKFile.ColumnLettersToIndex("AC"), maHH);
                        List<int> lstRowSame = GeneralFunctions.GetRowIndexInSViewByCompare(sView, dt, idxCol_AA, maHH);
                        // In July 2022, a repeated non-empty code is accepted. In any other
                        // period, or when the code is empty, repeats are flagged on AB.
                        if (lstRowSame.Count > 1)
                        {
                            if (string.IsNullOrEmpty(maHH) || PeriodInfo.Thang != "07" || PeriodInfo.Nam != "2022")
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRowTable + i - 1, idxCol_AB - 1, msgErrSpecCheckTrungTK, 0);
                                isError = 2;
                            }
                        }
                        else if (lstRowSameToKhai.Count == 0)
                        {
                            // A code that is not in column AC of the declaration is flagged only
                            // when it is not a duplicate.
                            HTKKFile.SetNodeBackGroundPink(sView, startRowTable + i - 1, idxCol_AB - 1, msgErrCheckInListToKhai, 0);
                            isError = 2;
                        }

                        double tienThueBVMTDau = Convert.ToDouble(sView.Cells[startRowTable + i - 1, idxCol_AD - 1].Value);
                        if (tienThueBVMTDau == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRowTable + i - 1, idxCol_AD - 1, msgErrKhongDuocTrong, 0);
                            isError = 2;
                        }
                        double tienThueBVMTMua = Convert.ToDouble(sView.Cells[startRowTable + i - 1, idxCol_AF - 1].Value);
                        // Only rows with a code contribute. For example, two main-group rows for
                        // code X with AF 40 and 60 give MA1[X] = 100.
                        if (maNNT == LOAI_MA_CHINH && !string.IsNullOrEmpty(maNNT) && !string.IsNullOrEmpty(maHH))
                        {
                            string key = maHH;
                            if (!dicTongTienThueBVMT_MA1.ContainsKey(key))
                                dicTongTienThueBVMT_MA1.Add(key, tienThueBVMTMua);
                            else
                                dicTongTienThueBVMT_MA1[key] = dicTongTienThueBVMT_MA1[key] + tienThueBVMTMua;
                        }
                        if (maNNT == LOAI_MA_CHI_NHANH && !string.IsNullOrEmpty(maNNT) && !string.IsNullOrEmpty(maHH))
                        {
                            string key = maHH;
                            if (!dicTongTienThueBVMT_MA2.ContainsKey(key))
                                dicTongTienThueBVMT_MA2.Add(key, tienThueBVMTMua);
                            else
                                dicTongTienThueBVMT_MA2[key] = dicTongTienThueBVMT_MA2[key] + tienThueBVMTMua;
                        }

                    }
                }
                // Second pass over the same groups: it reports empty codes, repeats outside July
                // 2022, and codes of branch groups that appear in only one of the two
                // dictionaries.
                foreach (HTKKCMCTableInfo dt in lstTablePL01_2_01)
                {
                    int startRowTable = dt.Location.DataLocationTemplateRowStart;
                    string maNNT = (sView.Cells[startRowTable - 2, idxCol_AI - 1].Value != null) ? sView.Cells[startRowTable - 2, idxCol_AI - 1].Value.ToString().Trim() : "";
                    for (int i = 0; i < dt.RowsValues.Count; i++)
                    {
                        string maHH = (sView.Cells[startRowTable + i - 1, idxCol_AA - 1].Value != null) ? sView.Cells[startRowTable + i - 1, idxCol_AA - 1].Value.ToString().Trim() : "";
                        // The AB text is added to the messages below, so the pink cell shows which
                        // item it concerns.
                        string tienThueBVMT = (sView.Cells[startRowTable + i - 1, idxCol_AB - 1].Value != null) ? sView.Cells[startRowTable + i - 1, idxCol_AB - 1].Value.ToString().Trim() : "";
                        List<int> lstRowSame = GeneralFunctions.GetRowIndexInSViewByCompare(sView, dt, idxCol_AA, maHH);
                        if (string.IsNullOrEmpty(maHH))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRowTable + i - 1, idxCol_AB - 1, msgErrKhongDuocTrong, 0);
                            isError = 2;
                        }
                        else if (lstRowSame.Count > 1)
                        {
                            // Here repeats are tolerated in July 2022 only when AB is non-empty.
                            if (string.IsNullOrEmpty(tienThueBVMT) || PeriodInfo.Thang != "07" || PeriodInfo.Nam != "2022")
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRowTable + i - 1, idxCol_AB - 1, msgErrSpecCheckTrungTK, 0);
                                isError = 2;
                            }
                        }
                        else if (!string.IsNullOrEmpty(maNNT) && !string.IsNullOrEmpty(maHH))
                        {
                            // Only groups whose header AI equals LOAI_MA_CHI_NHANH are
                            // cross-checked; any other header value ends this row's checks.
                            if (maNNT != LOAI_MA_CHI_NHANH)
                                continue;
                            string key = maHH;
                            // A code seen only in main groups gets one message, and a code seen
                            // only in branch groups gets another; a code present in both passes.
                            if (dicTongTienThueBVMT_MA1.ContainsKey(key) && !dicTongTienThueBVMT_MA2.ContainsKey(key))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRowTable + i - 1, idxCol_AB - 1, msgErrCheckInPLoai + " " + tienThueBVMT, 0);
                                isError = 2;
                            }
                            else if (!dicTongTienThueBVMT_MA1.ContainsKey(key) && dicTongTienThueBVMT_MA2.ContainsKey(key))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRowTable + i - 1, idxCol_AB - 1, msgErrCheckInPLoaiNNT + " " + tienThueBVMT, 0);
                                isError = 2;
                            }
                        }

                    }
                }
                //Kiểm tra tổng tỷ lệ của từng hàng hóa có khác 100 hay không
                Dictionary<string, double> dicTongTienThue = GeneralFunctions.SumValueInTableByKey(sView, siPhuLucCovid, "01_2_TBVMT_1", idxCol_AA, idxCol_AE);
                // Each code whose summed share in AE, rounded to six decimals, is not exactly 100
                // marks AE in every 01_2_TBVMT_3 row whose column E holds that code. For example,
                // 60 + 30 = 90 is flagged.
                foreach (KeyValuePair<string, double> kvp in dicTongTienThue)
                {
                    if (Math.Round(kvp.Value, 6) != 100)
                    {
                        foreach (HTKKCMCTableInfo dt in siPhuLucCovid.Tables)
                        {
                            if (dt.TableName == "01_2_TBVMT_3")
                            {
                                int startRow = dt.Location.DataLocationTemplateRowStart;
                                for (int i = 0; i < dt.RowsValues.Count; i++)
                                {
                                    string mst = sView.Cells[startRow + i - 1, idxCol_E4 - 1].Text.Trim();
                                    if (mst == kvp.Key)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, startRow + i - 1, idxCol_AE - 1, msgErrKhongDuocTrongSoTienHangHoa, 0);
                                        isError = 2;
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion

                #region validateExct

                //Validate combobox bảng 1 - 1CBĐChinh - 1CBNgoài
                List<string> lstNameKey = new List<string>();
                // Header combobox name keys paired by position with lstNameKeyMa. This sheet uses
                // path_9 and path_10 where sheet 1 uses path_7 and path_8.
                lstNameKey.Add("ct5_ten");
                lstNameKey.Add("ct4_ten");
                lstNameKey.Add("path_9");
                lstNameKey.Add("ct6_ten");

                List<string> lstNameKeyMa = new List<string>();
                lstNameKeyMa.Add("ct5_ma");
                lstNameKeyMa.Add("ct4_ma");
                lstNameKeyMa.Add("path_10");
                lstNameKeyMa.Add("ct6_ma");

                // A positive return from a combobox validator makes the sheet an error.
                foreach (HTKKCMCTableInfo dt in lstTablePL01_2_01)
                {
                    int err = GeneralFunctions.ValidateComboboxTableHeader(sView, dt, lstNameKey, lstNameKeyMa, msgErrCheckInList, msgErrCheckRong, msgErrCheckXoa);
                    if (err > 0)
                        isError = 2;
                }
                //combobox Bảng1
                List<int> kiemTraTrung = new List<int>();
                // Row comboboxes on sheet 2: AB is checked against AA in each 01_2_TBVMT_1 group.
                kiemTraTrung.Add(idxCol_AB);
                List<int> kiemTraCot = new List<int>();
                kiemTraCot.Add(idxCol_AA);
                foreach (HTKKCMCTableInfo dt in lstTablePL01_2_01)
                {
                    int err = GeneralFunctions.ValidateCombobox(sView, dt, kiemTraTrung, kiemTraCot, msgErrCheckInList, msgErrCheckRong, msgErrCheckXoa);
                    if (err > 0)
                        isError = 2;
                }
                #endregion

                // Tab colour follows the final level, as in the other validators.
                if (isError == 2)
                    sView.FpSpread.TabStrip[2].BackColor = Color.Pink;
                else if (isError == 1)
                    sView.FpSpread.TabStrip[2].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[2].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Loads the goods catalogue for the period, fills dicDMThueBVMT (name to all parts) and
        /// dicDMThueBVMTTmp (code to name), and returns the code-to-name map. The first non-empty
        /// result is cached and returned on every later call. A missing file returns null, and any
        /// exception is logged and also returns null.
        /// </summary>
        public Dictionary<string, string> GetDMThueBVMT(string pathFile, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                string listCurrentDateCatDVMT = "";
                // ConvertToInt falls back to 0 for an unparsable value; a month of 0 makes the
                // DateTime constructor below throw, so such a period yields null.
                int nam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                int thang = ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);

                // Each #-separated token is parsed below as a two-digit month followed by a year,
                // giving the first day of that month.
                listCurrentDateCatDVMT = "012027#102026#052026#042026#032026#012026#072025#012025#012024#012023#072022#042022#112020#092020#012020#012019#012018#052017#052015#092014#092013#022013#011900";

                string[] listMST = listCurrentDateCatDVMT.Split('#');
                DateTime dateToCheck;
                DateTime duLieuMax = new DateTime(1900, 1, 1);
                string currentDate = "";
                // The cache check comes after the parsing setup but before any file access.
                if (dicDMThueBVMTTmp.Count > 0)
                    return dicDMThueBVMTTmp;
                string foder = "";
                // For any other KieuKy value, currentDate keeps its initial value and no token is
                // selected.
                if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "D")
                {
                    // First day of the period's month, plus one month, minus one day, gives the
                    // month's last day. For example, 08/2022 gives 31/08/2022.
                    dateToCheck = new DateTime(nam, thang, 1);
                    dateToCheck = dateToCheck.AddMonths(1);
                    dateToCheck = dateToCheck.AddDays(-1);
                    // Keeps the latest token not after that last day. For 31/08/2022, 012023 is
                    // skipped as later and 072022 is the latest remaining token, so the file is
                    // Catalogue_DM_thue_BVMT_072022.xml.
                    for (int i = 0; i < listMST.Length; i++)
                    {
                        DateTime inputDate = new DateTime(ConvertHelpers.ConvertToInt(listMST[i].Substring(2), 0), ConvertHelpers.ConvertToInt(listMST[i].Substring(0, 2), 0), 1);
                        if (DateTime.Compare(dateToCheck, inputDate) < 0)
                            continue;

                        // The greater-or-equal test against the 1900-01-01 start lets the 011900
                        // token qualify for any period.
                        if (DateTime.Compare(inputDate, duLieuMax) >= 0)
                        {
                            duLieuMax = inputDate;
                            currentDate = listMST[i];
                        }
                    }
                }

                foder = pathFile + "\\Catalogue_DM_thue_BVMT_" + currentDate + ".xml";
                Dictionary<string, string[]> dicData = new Dictionary<string, string[]>();
                Dictionary<string, string> dicData2 = new Dictionary<string, string>();
                XmlDocument xmlDocument = new XmlDocument();
                // With no resolver set, loading the file does not fetch external resources it
                // references.
                xmlDocument.XmlResolver = null;
                // A missing file returns null without changing the caches.
                if (!File.Exists(foder))
                    return null;
                xmlDocument.Load(foder);
                XmlNodeList nodesByName = xmlDocument.GetElementsByTagName("Item");
                foreach (XmlNode xmlNode in nodesByName)
                {
                    // Each Item must carry a Value attribute of at least two ###-separated parts.
                    // For example, four parts give the Length 4 entries that the CellChange
                    // handlers use, and a missing attribute or part throws and returns null.
                    string value = xmlNode.Attributes["Value"].Value;
                    // "###" contains no regex metacharacters, so Regex.Split splits on the literal
                    // separator.
                    string[] parts = Regex.Split(value, "###");
                    string code = parts[0];
                    string name = parts[1];
                    // A repeated code or a repeated name makes Add throw, so a catalogue with
                    // duplicates is rejected as a whole and the caches stay unchanged.
                    dicData2.Add(code, name);
                    dicData.Add(parts[1], parts);
                }
                // Both caches are replaced only after every item has been read.
                dicDMThueBVMT = dicData;
                dicDMThueBVMTTmp = dicData2;
                return dicData2;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Picks the catalogue file the same way as GetDMThueBVMT and returns code to name for
        /// items whose code starts with "0102" or equals "020118". The result is cached in
        /// dicDMThueBVMT4 once non-empty.
        /// </summary>
        public Dictionary<string, string> GetDMThan(string pathFile, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                string listCurrentDateCatDVMT = "";
                int nam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                int thang = ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);

                listCurrentDateCatDVMT = "012027#102026#052026#042026#032026#012026#072025#012025#012024#012023#072022#042022#112020#092020#012020#012019#012018#052017#052015#092014#092013#022013#011900";

                string[] listMST = listCurrentDateCatDVMT.Split('#');
                DateTime dateToCheck;
                DateTime duLieuMax = new DateTime(1900, 1, 1);
                string currentDate = "";
                // Returns the cached map before touching the file, whatever period is passed.
                if (dicDMThueBVMT4.Count > 0)
                    return dicDMThueBVMT4;
                string foder = "";
                if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "D")
                {
                    dateToCheck = new DateTime(nam, thang, 1);
                    dateToCheck = dateToCheck.AddMonths(1);
                    dateToCheck = dateToCheck.AddDays(-1);
                    for (int i = 0; i < listMST.Length; i++)
                    {
                        DateTime inputDate = new DateTime(ConvertHelpers.ConvertToInt(listMST[i].Substring(2), 0), ConvertHelpers.ConvertToInt(listMST[i].Substring(0, 2), 0), 1);
                        if (DateTime.Compare(dateToCheck, inputDate) < 0)
                            continue;

                        if (DateTime.Compare(inputDate, duLieuMax) >= 0)
                        {
                            duLieuMax = inputDate;
                            currentDate = listMST[i];
                        }
                    }
                }

                foder = pathFile + "\\Catalogue_DM_thue_BVMT_" + currentDate + ".xml";
                Dictionary<string, string[]> dicData = new Dictionary<string, string[]>();
                Dictionary<string, string> dicData2 = new Dictionary<string, string>();
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                if (!File.Exists(foder))
                    return null;
                xmlDocument.Load(foder);
                XmlNodeList nodesByName = xmlDocument.GetElementsByTagName("Item");
                foreach (XmlNode xmlNode in nodesByName)
                {
                    string value = xmlNode.Attributes["Value"].Value;
                    string[] parts = Regex.Split(value, "###");
                    string code = parts[0];
                    string name = parts[1];
                    // A code shorter than four characters makes Substring throw, so the method
                    // logs and returns null.
                    if (code.Substring(0, 4).Equals("0102") || code.Equals("020118"))
                        dicData2.Add(code, name);
                }
                // Only this filtered map is cached; it does not touch dicDMThueBVMT or
                // dicDMThueBVMTTmp.
                dicDMThueBVMT4 = dicData2;
                return dicData2;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Same file selection as GetDMThueBVMT; returns code to name for items whose code starts
        /// with "0202". The result is cached in dicDMXangDau once non-empty.
        /// </summary>
        public Dictionary<string, string> GetDMXangDau(string pathFile, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                string listCurrentDateCatDVMT = "";
                int nam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                int thang = ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);

                listCurrentDateCatDVMT = "012027#102026#052026#042026#032026#012026#072025#012025#012024#012023#072022#042022#112020#092020#012020#012019#012018#052017#052015#092014#092013#022013#011900";

                string[] listMST = listCurrentDateCatDVMT.Split('#');
                DateTime dateToCheck;
                DateTime duLieuMax = new DateTime(1900, 1, 1);
                string currentDate = "";
                // Returns the cached map before touching the file, whatever period is passed.
                if (dicDMXangDau.Count > 0)
                    return dicDMXangDau;
                string foder = "";
                if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "D")
                {
                    dateToCheck = new DateTime(nam, thang, 1);
                    dateToCheck = dateToCheck.AddMonths(1);
                    dateToCheck = dateToCheck.AddDays(-1);
                    for (int i = 0; i < listMST.Length; i++)
                    {
                        DateTime inputDate = new DateTime(ConvertHelpers.ConvertToInt(listMST[i].Substring(2), 0), ConvertHelpers.ConvertToInt(listMST[i].Substring(0, 2), 0), 1);
                        if (DateTime.Compare(dateToCheck, inputDate) < 0)
                            continue;

                        if (DateTime.Compare(inputDate, duLieuMax) >= 0)
                        {
                            duLieuMax = inputDate;
                            currentDate = listMST[i];
                        }
                    }
                }

                foder = pathFile + "\\Catalogue_DM_thue_BVMT_" + currentDate + ".xml";
                Dictionary<string, string[]> dicData = new Dictionary<string, string[]>();
                Dictionary<string, string> dicData2 = new Dictionary<string, string>();
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                if (!File.Exists(foder))
                    return null;
                xmlDocument.Load(foder);
                XmlNodeList nodesByName = xmlDocument.GetElementsByTagName("Item");
                foreach (XmlNode xmlNode in nodesByName)
                {
                    string value = xmlNode.Attributes["Value"].Value;
                    string[] parts = Regex.Split(value, "###");
                    string code = parts[0];
                    string name = parts[1];
                    // A code shorter than four characters makes Substring throw, so the method
                    // logs and returns null.
                    if (code.Substring(0, 4).Equals("0202"))
                        dicData2.Add(code, name);
                }
                dicDMXangDau = dicData2;
                return dicData2;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Brings the sheets up to date after an XML import. It unlocks R for listed goods codes on
        /// sheet 0, and recomputes sheet 2 amounts and the province and total tables of both
        /// appendices. It then reindexes each appendix, reapplies the hidden header columns and
        /// writes every data row back into the table info. The amounts use the per-code sums from
        /// the last LuuToanBoHangHoaToKhai call; this method does not rebuild them.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                //lay trang to khai
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                //lay thong tin To khai
                HTKKCMCSheetInfo siToKhai = ToKhaiInfo.SheetInfos[0];
                //Thong tin bang
                HTKKCMCTableInfo tableToKhai = siToKhai.Tables[0];
                // 0-based first data row, paired below with 0-based columns (minus one on the
                // 1-based AC index, and the class property for R).
                int windowData_RowStart = tableToKhai.Location.DataLocationTemplateRowStart - 1;
                string maHH = "";

                int idxCol_AD_PL11 = HTKKFile.ColumnLettersToIndex("AC");
                // Codes are matched as whole #-delimited tokens. For example, "0106" matches
                // "#0106#", while "010" and an empty cell ("##") do not match.
                string dsMaHHKoChoSua = "#010108#0106#020109#020120#020121#020119#020112#020205#010102#020206#";
                for (int iRow = 0; iRow < tableToKhai.RowsValues.Count; iRow++)
                {
                    maHH = sView.Cells[windowData_RowStart + iRow, idxCol_AD_PL11 - 1].Text;
                    if (dsMaHHKoChoSua.Contains("#" + maHH + "#"))
                    {
                        // Only unlocks R; rows whose code is not listed keep their existing lock
                        // state.
                        sView.Cells[windowData_RowStart + iRow, idxCol_R].Locked = false;
                    }
                }


                // Amounts on sheet 2 are recomputed before the totals below, which read them.
                if (ToKhaiInfo.SheetInfos[2] != null)
                    TinhCot11Pl_01_2(winFpSpread, ToKhaiInfo.SheetInfos[2]);

                // These four calls each return early when their sheet info is missing, so they run
                // whether or not the appendices exist.
                TinhTongTheoTinhPl01_1(winFpSpread, ToKhaiInfo);
                TinhBangTongCongPl01_1(winFpSpread, ToKhaiInfo);

                TinhTongTheoTinhPl01_2(winFpSpread, ToKhaiInfo);
                TinhBangTongCongPl01_2(winFpSpread, ToKhaiInfo);
                // Sheet 1 is reindexed before the hidden columns are reapplied, so the per-table
                // loop sees the current row layout.
                if(ToKhaiInfo.SheetInfos[1] != null) { 
                    // Sheet template is reindexed before the last table, the same order
                    // AutoBindData_1 uses.
                    GeneralFunctions.fpSpReindexingSheetTemplate(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1]);
                    GeneralFunctions.fpSpReindexingTableTemplate(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1].Tables[ToKhaiInfo.SheetInfos[1].Tables.Count - 1]);
                    int cotGiaTriTinh01_1 = HTKKFile.ColumnLettersToIndex("G");
                    int idxColQ = HTKKFile.ColumnLettersToIndex("Q");
                    int idxColU = HTKKFile.ColumnLettersToIndex("U");
                    int idxColW = HTKKFile.ColumnLettersToIndex("W");
                    int idxColS = HTKKFile.ColumnLettersToIndex("S");
                    int idxColX = HTKKFile.ColumnLettersToIndex("X");
                    int idxColZ = HTKKFile.ColumnLettersToIndex("Z");
                    int idxColAB = HTKKFile.ColumnLettersToIndex("AB");
                    int idxColAA = HTKKFile.ColumnLettersToIndex("AA");
                    int idxColAC = HTKKFile.ColumnLettersToIndex("AC");
                    int idxColAS = HTKKFile.ColumnLettersToIndex("AS");
                    int idxColAT = HTKKFile.ColumnLettersToIndex("AT");
                    int idxColAU = HTKKFile.ColumnLettersToIndex("AU");
                    int idxColAV = HTKKFile.ColumnLettersToIndex("AV");
                    int idxColAW = HTKKFile.ColumnLettersToIndex("AW");
                    int idxColAX = HTKKFile.ColumnLettersToIndex("AX");
                    int idxColAY = HTKKFile.ColumnLettersToIndex("AY");
                    int idxColAZ = HTKKFile.ColumnLettersToIndex("AZ");
                    int idxColBA = HTKKFile.ColumnLettersToIndex("BA");
                    int idxColBB = HTKKFile.ColumnLettersToIndex("BB");
                    
                    // Applies the same source-to-hidden-column pairs as CellChange_1 to every
                    // table of sheet 1, with G as the source for BB.
                    for (int tb = 0; tb < ToKhaiInfo.SheetInfos[1].Tables.Count; tb++)
                    {
                        GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], tb, -1, idxColQ, idxColAS, 0);
                        GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], tb, -1, idxColS, idxColAT, 0);
                        GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], tb, -1, idxColX, idxColAU, 0);
                        GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], tb, -1, idxColU, idxColAV, 0);
                        GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], tb, -1, idxColW, idxColAW, 0);
                        GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], tb, -1, idxColZ, idxColAX, 0);
                        GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], tb, -1, idxColAB, idxColAY, 0);
                        GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], tb, -1, idxColAA, idxColAZ, 0);
                        GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], tb, -1, idxColAC, idxColBA, 0);
                        GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], tb, -1, cotGiaTriTinh01_1, idxColBB, 0);
                    }
                    // Writes each data row from the grid back into its table info, so the stored
                    // values match what is shown after the recalculation.
                    foreach (HTKKCMCTableInfo table in ToKhaiInfo.SheetInfos[1].Tables)
                    {
                        int dataTableRowIdxStart = table.Location.DataLocationTemplateRowStart;
                        for (int k = 0; k < table.RowsValues.Count; k++)
                            GeneralFunctions.UpdateFromSViewToSInfo(winFpSpread.Sheets[1], dataTableRowIdxStart + k, -1, table.RowsInfo, table);
                    }
                }
                if (ToKhaiInfo.SheetInfos[2] != null)
                {
                    // Sheet 2 is reindexed and its header name, MST and locks are reapplied before
                    // the hidden columns are copied. LockUnLockPl01_2 uses _TTinChung, set by
                    // AutoBindData_0.
                    GeneralFunctions.fpSpReindexingSheetTemplate(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2]);
                    GeneralFunctions.fpSpReindexingTableTemplate(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2].Tables[ToKhaiInfo.SheetInfos[2].Tables.Count - 1]);
                    LockUnLockPl01_2(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2], _TTinChung, -1);
                    
                    int cotGiaTriTinh01_2 = HTKKFile.ColumnLettersToIndex("G");
                    int idxColN = HTKKFile.ColumnLettersToIndex("N");
                    int idxColR = HTKKFile.ColumnLettersToIndex("R");
                    int idxColT = HTKKFile.ColumnLettersToIndex("T");
                    int idxColP = HTKKFile.ColumnLettersToIndex("P");
                    int idxColU = HTKKFile.ColumnLettersToIndex("U");
                    int idxColW = HTKKFile.ColumnLettersToIndex("W");
                    int idxColY = HTKKFile.ColumnLettersToIndex("Y");
                    int idxColX = HTKKFile.ColumnLettersToIndex("X");
                    int idxColZ = HTKKFile.ColumnLettersToIndex("Z");
                    int idxColAL = HTKKFile.ColumnLettersToIndex("AL");
                    int idxColAM = HTKKFile.ColumnLettersToIndex("AM");
                    int idxColAN = HTKKFile.ColumnLettersToIndex("AN");
                    int idxColAO = HTKKFile.ColumnLettersToIndex("AO");
                    int idxColAP = HTKKFile.ColumnLettersToIndex("AP");
                    int idxColAQ = HTKKFile.ColumnLettersToIndex("AQ");
                    int idxColAR = HTKKFile.ColumnLettersToIndex("AR");
                    int idxColAS = HTKKFile.ColumnLettersToIndex("AS");
                    int idxColAT = HTKKFile.ColumnLettersToIndex("AT");
                    int idxColAU = HTKKFile.ColumnLettersToIndex("AU");
                    // Same source-to-hidden-column pairs as CellChange_2, applied to every table
                    // of sheet 2.
                    for (int tb = 0; tb < ToKhaiInfo.SheetInfos[2].Tables.Count; tb++)
                    {
                        GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2], tb, -1, idxColN, idxColAL, 0);
                        GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2], tb, -1, idxColP, idxColAM, 0);
                        GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2], tb, -1, idxColU, idxColAN, 0);
                        GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2], tb, -1, idxColR, idxColAO, 0);
                        GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2], tb, -1, idxColT, idxColAP, 0);
                        GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2], tb, -1, idxColW, idxColAQ, 0);
                        GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2], tb, -1, idxColY, idxColAR, 0);
                        GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2], tb, -1, idxColX, idxColAS, 0);
                        GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2], tb, -1, idxColZ, idxColAT, 0);
                        GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2], tb, -1, cotGiaTriTinh01_2, idxColAU, 0);
                    }
                    // Syncs every data row of sheet 2 back into its table info, as for sheet 1.
                    foreach (HTKKCMCTableInfo table in ToKhaiInfo.SheetInfos[2].Tables)
                    {
                        int dataTableRowIdxStart = table.Location.DataLocationTemplateRowStart;
                        for (int k = 0; k < table.RowsValues.Count; k++)
                            GeneralFunctions.UpdateFromSViewToSInfo(winFpSpread.Sheets[2], dataTableRowIdxStart + k, -1, table.RowsInfo, table);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        public double TinhTongTheoIsDonViHH(FarPoint.Win.Spread.SheetView sView, HTKKCMCTableInfo dataTable, int colIsDonViOrHH, int colSum)
        {
            try
            {
                int windowData_RowStart = dataTable.Location.DataLocationTemplateRowStart;

                double sum = 0;
                for (int iRow = 0; iRow < dataTable.RowsValues.Count; iRow++)
                {
                    // The flag is read for every row, and its value is added only when the flag is
                    // false.
                    bool isDonViHH = Convert.ToBoolean(sView.Cells[windowData_RowStart + iRow - 1, colIsDonViOrHH - 1].Value);

                    //duyệt tất cả các dòng mà isDonViOrHH là hàng hóa
                    double val = Convert.ToDouble(sView.Cells[windowData_RowStart + iRow - 1, colSum - 1].Value);
                    if (!isDonViHH)
                    {
                        sum += val;
                    }
                }
                return sum;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return 0;
            }
        }

        /// <summary>
        /// Scans the table's rows from the 1-based startRow and records, for each parent code, the
        /// 1-based row of its last occurrence. It stops at the first row with an empty child code,
        /// or right after recording a row whose parent and child codes both match the given pair.
        /// For example, with rows (A, x), (A, y), (B, z) and the pair (A, y), it returns {A:
        /// startRow + 1}.
        /// </summary>
        public Dictionary<string, int> DetectChildenRowByValue(FarPoint.Win.Spread.SheetView sView, HTKKCMCTableInfo table,
            int startRow,
            int colParentCheckTo,
            int colChildenCheckTo,
            string valueParentCompareFrom,
            string valueChildenCompareFrom) {
            try
            {
                Dictionary<string, int> dic = new Dictionary<string, int>();
                for (int iRow = 0; iRow < table.RowsValues.Count; iRow++)
                {
                    string parentCode = sView.Cells[startRow + iRow - 1, colParentCheckTo - 1].Text.Trim();
                    string childenCode= sView.Cells[startRow + iRow - 1, colChildenCheckTo - 1].Text.Trim();
                    // Returns what has been collected so far; rows after an empty child cell are
                    // never examined.
                    if (string.IsNullOrEmpty(childenCode))
                        return dic;
                    // A later row for the same parent overwrites the earlier one, so each value is
                    // the last row seen before stopping.
                    if (!dic.ContainsKey(parentCode))
                        dic.Add(parentCode, startRow + iRow);
                    else
                        dic[parentCode] = startRow + iRow;
                    // The matching row is recorded before returning, so the result always contains
                    // the requested parent.
                    if (parentCode == valueParentCompareFrom && childenCode == valueChildenCompareFrom)
                        return dic;                        

                }
                return dic;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                // On an exception the caller gets null rather than a partial dictionary.
                return null;
            }
        }

        /// <summary>
        /// After data is cleared, it rewrites the two appendix-presence flags on sheet 0 and
        /// re-evaluates cell locking across the workbook.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                //set gtri template phụ
                winFpSpread.Sheets[0].Cells[cellTemPhuLuc1[1], cellTemPhuLuc1[0]].Value = (ToKhaiInfo.SheetInfos[1] == null ? 0 : 1);
                // Same flag values as AutoBindData_0: 1 when the sheet info exists, 0 otherwise.
                winFpSpread.Sheets[0].Cells[cellTemPhuLuc2[1], cellTemPhuLuc2[0]].Value = (ToKhaiInfo.SheetInfos[2] == null ? 0 : 1);

                GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// No refresh work is done for sheet 1.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recomputes sheet 1's province and grand-total tables and its AL group sums, then
        /// reindexes it. It has no try/catch, so an exception (for example when sheet info 1 is
        /// null) reaches the caller; otherwise it returns true.
        /// </summary>
        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Uses the argument for sheet info here, while the two totals calls below use
            // _ToKhaiInfo from AutoBindData_0.
            HTKKCMCSheetInfo si = ToKhaiInfo.SheetInfos[1];
            FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];

            int idxCol_AL1 = HTKKFile.ColumnLettersToIndex("AL");

            //Tính lại phụ lục 01
            TinhTongTheoTinhPl01_1(winFpSpread, _ToKhaiInfo);
            // The grand-total table is rebuilt after the province table, the same order
            // CellChange_1 and FinishImportXML use.
            TinhBangTongCongPl01_1(winFpSpread, _ToKhaiInfo);

            // Collects every 01_1_TBVMT_2 group so AL sums can be recalculated across all of them.
            List<HTKKCMCTableInfo> lstTablePL01_1 = new List<HTKKCMCTableInfo>();
            foreach (HTKKCMCTableInfo table in si.Tables)
            {
                if (table.TableName == "01_1_TBVMT_2")
                    lstTablePL01_1.Add(table);
            }
            GeneralFunctions.CalculateSumByGroup(sView, lstTablePL01_1, idxCol_AL1, true);

            // The table is reindexed before the sheet template here, the reverse of the order used
            // elsewhere in this class.
            GeneralFunctions.fpSpReindexingTableTemplate(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1].Tables[ToKhaiInfo.SheetInfos[1].Tables.Count - 1]);
            GeneralFunctions.fpSpReindexingSheetTemplate(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1]);

            return true;
        }

        /// <summary>
        /// Recomputes sheet 2's province and grand-total tables and its AF group sums, then
        /// reindexes. Exceptions are logged and true is returned regardless.
        /// </summary>
        public bool UpdateFormula_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                HTKKCMCSheetInfo si = ToKhaiInfo.SheetInfos[2];
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[2];

                int idxCol_AF1 = HTKKFile.ColumnLettersToIndex("AF");

                //Tính lại phụ lục 01-2
                TinhTongTheoTinhPl01_2(winFpSpread, ToKhaiInfo);
                // The grand-total table is built after the province table.
                TinhBangTongCongPl01_2(winFpSpread, ToKhaiInfo);

                List<HTKKCMCTableInfo> lstTablePL01_2 = new List<HTKKCMCTableInfo>();
                foreach (HTKKCMCTableInfo table in si.Tables)
                {
                    if (table.TableName == "01_2_TBVMT_2")
                        lstTablePL01_2.Add(table);
                }
                // Collects every 01_2_TBVMT_2 group so their AF sums are recalculated together.
                GeneralFunctions.CalculateSumByGroup(sView, lstTablePL01_2, idxCol_AF1, true);

                GeneralFunctions.fpSpReindexingTableTemplate(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2].Tables[ToKhaiInfo.SheetInfos[2].Tables.Count - 1]);
                GeneralFunctions.fpSpReindexingSheetTemplate(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }

            // The return value does not reflect whether the recalculation succeeded.
            return true;
        }

        public void Refresh_2(FpSpread winFpSpread, int actionType)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Rebuilds the per-code sums from the declaration table: L into dicToKhaiHangHoaCol4 and V
        /// into dicToKhaiHangHoaCol7, keyed by the trimmed code in AC. Rows with an empty code are
        /// summed under the empty key. For example, two rows for code X with L 10 and 5 and V 200
        /// and 100 give Col4[X] = 15 and Col7[X] = 300.
        /// </summary>
        public void LuuToanBoHangHoaToKhai(FarPoint.Win.Spread.SheetView sView, HTKKCMCTableInfo table)
        {
            try
            {
                // These locals are 1-based and hide the 0-based class properties inside this
                // method.
                int idxCol_C = HTKKFile.ColumnLettersToIndex("C");
                int idxCol_AC = HTKKFile.ColumnLettersToIndex("AC");

                // tổng số lượng
                int idxCol_L = HTKKFile.ColumnLettersToIndex("L");
                // tổng thuế BVMT
                int idxCol_V = HTKKFile.ColumnLettersToIndex("V");
                // Both dictionaries are cleared first. If a cell later fails to convert, they are
                // left holding only the rows read before it.
                dicToKhaiHangHoaCol4.Clear();
                dicToKhaiHangHoaCol7.Clear();
                int dataTableRowIdxStart = table.Location.DataLocationTemplateRowStart;
                for (int iRow = 0; iRow < table.RowsValues.Count; iRow++)
                {
                    string maHHDuoi14 = sView.Cells[dataTableRowIdxStart + iRow - 1, idxCol_AC - 1].Text.Trim();
                    double sumSoLuong = Convert.ToDouble(sView.Cells[dataTableRowIdxStart + iRow - 1, idxCol_L - 1].Value);
                    double sumTienThue = Convert.ToDouble(sView.Cells[dataTableRowIdxStart + iRow - 1, idxCol_V - 1].Value);
                    // The first row for a code creates its entry, and later rows add to it.
                    if (!dicToKhaiHangHoaCol4.ContainsKey(maHHDuoi14))
                    {
                        dicToKhaiHangHoaCol4.Add(maHHDuoi14, sumSoLuong);
                    }
                    else
                    {
                        dicToKhaiHangHoaCol4[maHHDuoi14] = dicToKhaiHangHoaCol4[maHHDuoi14] + sumSoLuong;
                    }

                    if (!dicToKhaiHangHoaCol7.ContainsKey(maHHDuoi14))
                    {
                        dicToKhaiHangHoaCol7.Add(maHHDuoi14, sumTienThue);
                    }
                    else
                    {
                        dicToKhaiHangHoaCol7[maHHDuoi14] = dicToKhaiHangHoaCol7[maHHDuoi14] + sumTienThue;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets AF on every 01_2_TBVMT_1 row to the rounded share of the declaration's V total for
        /// the row's code. It then recomputes AF group sums over those tables. For example, AE = 20
        /// and Col7[X] = 300 give AF = 20 / 100 × 300 = 60.
        /// </summary>
        public void TinhCot11Pl_01_2(FpSpread winFpSpread, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                // Sheet 2 is fixed by index; the sheet info argument supplies its tables.
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[2];
                if (sView != null)
                {
                    int idxCol_AB = HTKKFile.ColumnLettersToIndex("AB");
                    int idxCol_AA = HTKKFile.ColumnLettersToIndex("AA");
                    int idxCol_AE = HTKKFile.ColumnLettersToIndex("AE");
                    int idxCol_AF = HTKKFile.ColumnLettersToIndex("AF");
                    foreach (HTKKCMCTableInfo table in sInfo.Tables)
                    {
                        // Only 01_2_TBVMT_1 tables hold the rows this computation fills.
                        if (table.TableName != "01_2_TBVMT_1")
                            continue;
                        int startRow = table.Location.DataLocationTemplateRowStart;
                        for (int i = 0; i < table.RowsValues.Count; i++)
                        {
                            string maHHDuoi14 = sView.Cells[startRow + i - 1, idxCol_AA - 1].Text.Trim();
                            double tienThueBVMT = Convert.ToDouble(sView.Cells[startRow + i - 1, idxCol_AE - 1].Value);
                            // The amount is rounded to a whole number. A code absent from the sums
                            // or with a zero total gives 0, so no multiplication by a missing
                            // value happens.
                            sView.Cells[startRow + i - 1, idxCol_AF - 1].Value = (dicToKhaiHangHoaCol7.ContainsKey(maHHDuoi14) && dicToKhaiHangHoaCol7[maHHDuoi14] != 0 ? Math.Round(tienThueBVMT / 100 * dicToKhaiHangHoaCol7[maHHDuoi14], 0) : 0);
                        }
                    }
                    // Group sums are recalculated after all rows have their new AF.
                    List<HTKKCMCTableInfo> lstTablePL01_2 = new List<HTKKCMCTableInfo>();
                    foreach (HTKKCMCTableInfo table in sInfo.Tables)
                    {
                        if (table.TableName == "01_2_TBVMT_1")
                            lstTablePL01_2.Add(table);
                    }
                    GeneralFunctions.CalculateSumByGroup(sView, lstTablePL01_2, idxCol_AF, true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets AE on 01_2_TBVMT_1 rows to AD as a percentage of the declaration's L total for the
        /// row's code, rounded to six decimals. A negative iRow recomputes every row; otherwise
        /// only that 1-based row is recomputed, whichever table it belongs to. For example, AD = 3
        /// and Col4[X] = 15 give AE = 20.
        /// </summary>
        public void TinhCot10Pl_01_2(FpSpread winFpSpread, HTKKCMCSheetInfo sInfo, int iRow)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[2];
                if (sView != null)
                {
                    int idxCol_AB = HTKKFile.ColumnLettersToIndex("AB");
                    int idxCol_AA = HTKKFile.ColumnLettersToIndex("AA");
                    int idxCol_AD = HTKKFile.ColumnLettersToIndex("AD");
                    int idxCol_AE = HTKKFile.ColumnLettersToIndex("AE");
                    // CellChange_0 passes -1 to refresh all rows, and CellChange_2 passes the
                    // edited row.
                    if (iRow < 0)
                    {
                        foreach (HTKKCMCTableInfo table in sInfo.Tables)
                        {
                            if (table.TableName != "01_2_TBVMT_1")
                                continue;
                            int startRow = table.Location.DataLocationTemplateRowStart;
                            for (int i = 0; i < table.RowsValues.Count; i++)
                            {
                                string maHHDuoi14 = sView.Cells[startRow + i - 1, idxCol_AA - 1].Text.Trim();
                                double tienThueBVMT = Convert.ToDouble(sView.Cells[startRow + i - 1, idxCol_AD - 1].Value);
                                // A code absent from the sums or with a zero total gives 0 rather
                                // than a division by zero.
                                sView.Cells[startRow + i - 1, idxCol_AE - 1].Value = (dicToKhaiHangHoaCol4.ContainsKey(maHHDuoi14) && dicToKhaiHangHoaCol4[maHHDuoi14] != 0 ? Math.Round(tienThueBVMT / dicToKhaiHangHoaCol4[maHHDuoi14] * 100, 6) : 0);
                            }
                        }
                    }
                    else
                    {
                        // The single-row path does not check the table name, so the caller must
                        // pass a data row of a 01_2_TBVMT_1 table.
                        string maHHDuoi14 = sView.Cells[iRow - 1, idxCol_AA - 1].Text.Trim();
                        double tienThueBVMT = Convert.ToDouble(sView.Cells[iRow - 1, idxCol_AD - 1].Value);
                        sView.Cells[iRow - 1, idxCol_AE - 1].Value = (dicToKhaiHangHoaCol4.ContainsKey(maHHDuoi14) && dicToKhaiHangHoaCol4[maHHDuoi14] != 0 ? Math.Round(tienThueBVMT / dicToKhaiHangHoaCol4[maHHDuoi14] * 100, 6) : 0);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Rebuilds the per-province table 01_1_TBVMT_3 from the 01_1_TBVMT_2 groups. It then sums
        /// AL over the 01_1_TBVMT_3 tables and reindexes sheet 1. It does nothing when sheet 1 or
        /// its info is missing.
        /// </summary>
        public void TinhTongTheoTinhPl01_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo fThongTinQuanLy = ToKhaiInfo.SheetInfos[1];
                // CellChange_1 and FinishImportXML call this whether or not the appendix exists;
                // this guard makes that harmless.
                if (sView == null || fThongTinQuanLy == null)
                    return;
                //Cột mã cơ quan thuế nơi cơ sở đóng trụ sở chính
                int idxColS = HTKKFile.ColumnLettersToIndex("S");
                int idxColX = HTKKFile.ColumnLettersToIndex("X");

                int idxCol_AE = HTKKFile.ColumnLettersToIndex("AE");
                int idxCol_AD = HTKKFile.ColumnLettersToIndex("AD");
                int idxColAL = HTKKFile.ColumnLettersToIndex("AL");
                int idxCol_E1 = HTKKFile.ColumnLettersToIndex("E");
                int idxCol_G1 = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_E2 = HTKKFile.ColumnLettersToIndex("E");
                int idxCol_G2 = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_F2 = HTKKFile.ColumnLettersToIndex("F");

                // X is copied into E of the target group header.
                Dictionary<int, int> lstIdxColCopyF7 = new Dictionary<int, int>();
                lstIdxColCopyF7.Add(idxColX, idxCol_E1);

                // S is used to fetch data into G of the target.
                Dictionary<int, int> lstIdxColGetdataF7 = new Dictionary<int, int>();
                lstIdxColGetdataF7.Add(idxColS, idxCol_G1);

                // Data columns map source to target: AE→G, AD→E and AL→AL. Each key must be unique
                // in these dictionaries.
                Dictionary<int, int> lstColCalculate = new Dictionary<int, int>();
                lstColCalculate.Add(idxCol_AE, idxCol_G1);
                lstColCalculate.Add(idxCol_AD, idxCol_E1);
                lstColCalculate.Add(idxColAL, idxColAL);

                GeneralFunctions.CopyTableToTableGroup_F7_F7(sView, fThongTinQuanLy, "01_1_TBVMT_2", "01_1_TBVMT_3", lstIdxColCopyF7, lstIdxColGetdataF7, lstColCalculate, true);

                //Tính lại thành tiền cho 01_1_TBVMT_3
                List<HTKKCMCTableInfo> lstTablePL01_1 = new List<HTKKCMCTableInfo>();
                // Sums AL per group across every 01_1_TBVMT_3 table that the copy produced.
                foreach (HTKKCMCTableInfo table in fThongTinQuanLy.Tables)
                {
                    if (table.TableName == "01_1_TBVMT_3")
                        lstTablePL01_1.Add(table);
                }
                GeneralFunctions.CalculateSumByGroup(sView, lstTablePL01_1, idxColAL, true);

                // Reindexing comes last, after tables may have changed size.
                GeneralFunctions.fpSpReindexingSheetTemplate(sView, fThongTinQuanLy);
                GeneralFunctions.fpSpReindexingTableTemplate(sView, fThongTinQuanLy.Tables[fThongTinQuanLy.Tables.Count - 1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Rebuilds the grand-total table 01_1_TBVMT_4 from the 01_1_TBVMT_2 groups. It then writes
        /// the AL column sum of the sheet's last table into the static cell at
        /// PLuc_01_1_TBVMT/TongCong/tong and reindexes.
        /// </summary>
        public void TinhBangTongCongPl01_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo fThongTinQuanLy = ToKhaiInfo.SheetInfos[1];
                // Returns early when sheet 1 or its info is missing.
                if (sView == null || fThongTinQuanLy == null)
                    return;
                //Cột mã cơ quan thuế nơi cơ sở đóng trụ sở chính
                int idxColS = HTKKFile.ColumnLettersToIndex("S");
                int idxColX = HTKKFile.ColumnLettersToIndex("X");

                int idxCol_AE = HTKKFile.ColumnLettersToIndex("AE");
                int idxCol_AD = HTKKFile.ColumnLettersToIndex("AD");
                int idxColAJ = HTKKFile.ColumnLettersToIndex("AJ");
                int idxColAL = HTKKFile.ColumnLettersToIndex("AL");
                int idxCol_E1 = HTKKFile.ColumnLettersToIndex("E");
                int idxCol_G1 = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_E2 = HTKKFile.ColumnLettersToIndex("E");
                int idxCol_G2 = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_F2 = HTKKFile.ColumnLettersToIndex("F");

                // AD is the grouping source, written to E of the target.
                Dictionary<int, int> lstIdxColGetdataF5 = new Dictionary<int, int>();
                lstIdxColGetdataF5.Add(idxCol_AD, idxCol_E1);

                // Data columns map source to target: AE→G, AD→E, AJ→AJ and AL→AL.
                Dictionary<int, int> lstColCalculate = new Dictionary<int, int>();
                lstColCalculate.Add(idxCol_AE, idxCol_G2);
                lstColCalculate.Add(idxCol_AD, idxCol_E2);
                lstColCalculate.Add(idxColAJ, idxColAJ);
                lstColCalculate.Add(idxColAL, idxColAL);

                GeneralFunctions.CopyTableToTableGroup_F7_F5(sView, fThongTinQuanLy, "01_1_TBVMT_2", "01_1_TBVMT_4", lstIdxColGetdataF5, lstColCalculate, true);

                //Tính lại tổng cộng cho 01_1_TBVMT_4
                HTKKCMCTableInfo dtBangTongCongSoTieuThu = fThongTinQuanLy.Tables[fThongTinQuanLy.Tables.Count - 1];
                // The sheet's last table is taken as the total table, so the table order in the
                // sheet info has to keep it last.
                double sumColAL = GeneralFunctions.CalculateColSumTable(sView, dtBangTongCongSoTieuThu, idxColAL);
                //Lấy ô tổng cộng
                string pathTong = "PLuc_01_1_TBVMT/TongCong/tong";
                // Find returns null when no static cell has this path; the next line then throws
                // and the catch logs it.
                HTKKCMCCellInfo cellTongCong = fThongTinQuanLy.StaticCells.Find(cell => cell.Path.Equals(pathTong));
                // Template indexes are 1-based, hence the minus ones.
                sView.Cells[cellTongCong.CellTemplate.RowIndex - 1, cellTongCong.CellTemplate.ColIndex - 1].Value = sumColAL;

                // Reindexing follows the writes, as in the province method.
                GeneralFunctions.fpSpReindexingSheetTemplate(sView, fThongTinQuanLy);
                GeneralFunctions.fpSpReindexingTableTemplate(sView, fThongTinQuanLy.Tables[fThongTinQuanLy.Tables.Count - 1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Rebuilds the per-province table 01_2_TBVMT_2 from the 01_2_TBVMT_1 groups and reindexes
        /// sheet 2. U goes to the target header's E, P is used to fetch G, and AB→G, AA→E and AF→AF
        /// are carried as data. It does nothing when sheet 2 or its info is missing.
        /// </summary>
        public void TinhTongTheoTinhPl01_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo fThongTinQuanLy = ToKhaiInfo.SheetInfos[2];
                // Guard for callers that run without the appendix.
                if (sView == null || fThongTinQuanLy == null)
                    return;
                //Mã CQT
                int idxColP = HTKKFile.ColumnLettersToIndex("P");
                //Mã CQT
                int idxColU = HTKKFile.ColumnLettersToIndex("U");

                // Column U is copied to the target header's E column.
                int idxCol_AB = HTKKFile.ColumnLettersToIndex("AB");
                int idxCol_AA = HTKKFile.ColumnLettersToIndex("AA");
                int idxColAF = HTKKFile.ColumnLettersToIndex("AF");
                int idxCol_E1 = HTKKFile.ColumnLettersToIndex("E");
                int idxCol_G1 = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_E2 = HTKKFile.ColumnLettersToIndex("E");
                int idxCol_G2 = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_F2 = HTKKFile.ColumnLettersToIndex("F");

                // U is copied into E of the target group header.
                Dictionary<int, int> lstIdxColCopyF7 = new Dictionary<int, int>();
                lstIdxColCopyF7.Add(idxColU, idxCol_E1);

                // P is used to fetch data into G of the target.
                Dictionary<int, int> lstIdxColGetdataF7 = new Dictionary<int, int>();
                lstIdxColGetdataF7.Add(idxColP, idxCol_G1);

                // Data columns map source to target: AB→G, AA→E and AF→AF.
                Dictionary<int, int> lstColCalculate = new Dictionary<int, int>();
                lstColCalculate.Add(idxCol_AB, idxCol_G1);
                lstColCalculate.Add(idxCol_AA, idxCol_E1);
                lstColCalculate.Add(idxColAF, idxColAF);


                // Unlike the sheet 1 version, no extra group sum is computed here; CellChange_2
                // and UpdateFormula_2 recompute AF sums separately.
                GeneralFunctions.CopyTableToTableGroup_F7_F7(sView, fThongTinQuanLy, "01_2_TBVMT_1", "01_2_TBVMT_2", lstIdxColCopyF7, lstIdxColGetdataF7, lstColCalculate, true);

                // Reindexing follows the table rebuild.
                GeneralFunctions.fpSpReindexingSheetTemplate(sView, fThongTinQuanLy);
                GeneralFunctions.fpSpReindexingTableTemplate(sView, fThongTinQuanLy.Tables[fThongTinQuanLy.Tables.Count - 1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Rebuilds the grand-total table 01_2_TBVMT_3 from the 01_2_TBVMT_1 groups, grouped by AA.
        /// It then writes the AF sum of the sheet's last table into the static cell at
        /// PLuc_01_2_TBVMT/TongCong/tong and reindexes. It does nothing when sheet 2 or its info is
        /// missing.
        /// </summary>
        public void TinhBangTongCongPl01_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo fThongTinQuanLy = ToKhaiInfo.SheetInfos[2];
                if (sView == null || fThongTinQuanLy == null)
                    return;
                //Mã CQT
                int idxColP = HTKKFile.ColumnLettersToIndex("P");
                //Mã CQT
                int idxColU = HTKKFile.ColumnLettersToIndex("U");

                int idxCol_AB = HTKKFile.ColumnLettersToIndex("AB");
                int idxCol_AA = HTKKFile.ColumnLettersToIndex("AA");

                int idxCol_AC = HTKKFile.ColumnLettersToIndex("AC");
                int idxCol_AD = HTKKFile.ColumnLettersToIndex("AD");
                int idxCol_AE = HTKKFile.ColumnLettersToIndex("AE");
                int idxCol_AF = HTKKFile.ColumnLettersToIndex("AF");
                int idxCol_E1 = HTKKFile.ColumnLettersToIndex("E");
                int idxCol_G1 = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_E2 = HTKKFile.ColumnLettersToIndex("E");
                int idxCol_G2 = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_F2 = HTKKFile.ColumnLettersToIndex("F");

                // AA is the grouping source, written to E of the target.
                Dictionary<int, int> lstIdxColGetdataF5 = new Dictionary<int, int>();
                lstIdxColGetdataF5.Add(idxCol_AA, idxCol_E1);

                // Data columns map source to target: AB→G, AA→E, and AC, AD, AE and AF to
                // themselves.
                Dictionary<int, int> lstColCalculate = new Dictionary<int, int>();
                lstColCalculate.Add(idxCol_AB, idxCol_G1);
                lstColCalculate.Add(idxCol_AA, idxCol_E1);
                lstColCalculate.Add(idxCol_AC, idxCol_AC);
                lstColCalculate.Add(idxCol_AD, idxCol_AD);
                lstColCalculate.Add(idxCol_AE, idxCol_AE);
                lstColCalculate.Add(idxCol_AF, idxCol_AF);

                GeneralFunctions.CopyTableToTableGroup_F7_F5(sView, fThongTinQuanLy, "01_2_TBVMT_1", "01_2_TBVMT_3", lstIdxColGetdataF5, lstColCalculate, true);
                // The sheet's last table is taken as the total table, so it has to stay last in
                // the sheet info.
                HTKKCMCTableInfo dtBangTongCongSoTieuThu = fThongTinQuanLy.Tables[fThongTinQuanLy.Tables.Count - 1];
                // Sums AF over that last table; this becomes the figure shown in the static total
                // cell.
                double sumColAF = GeneralFunctions.CalculateColSumTable(sView, dtBangTongCongSoTieuThu, idxCol_AF);
                //Lấy ô tổng cộng
                string pathTong = "PLuc_01_2_TBVMT/TongCong/tong";
                // A missing static cell gives null, and the assignment then throws and is logged.
                HTKKCMCCellInfo cellTongCong = fThongTinQuanLy.StaticCells.Find(cell => cell.Path.Equals(pathTong));
                sView.Cells[cellTongCong.CellTemplate.RowIndex - 1, cellTongCong.CellTemplate.ColIndex - 1].Value = sumColAF;

                // Reindexing comes after the total is written.
                GeneralFunctions.fpSpReindexingSheetTemplate(sView, fThongTinQuanLy);
                GeneralFunctions.fpSpReindexingTableTemplate(sView, fThongTinQuanLy.Tables[fThongTinQuanLy.Tables.Count - 1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// For every 01_2_TBVMT_1 group header, an AI of "01" fills G with the taxpayer's name and
        /// N with the MST from TTinChung and locks both; any other AI unlocks them. When iRow is 0
        /// or more and that 1-based row's AI is not "01", the row's G and N are also cleared.
        /// AutoBindData_2 and FinishImportXML pass -1 so nothing is cleared.
        /// </summary>
        public void LockUnLockPl01_2(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo, HTKKCMCTTinChungInfo TTinChung,  int iRow)
        {
            try
            {
                // These indexes are 1-based.
                int idxCol_D = HTKKFile.ColumnLettersToIndex("D");
                int idxCol_AI = HTKKFile.ColumnLettersToIndex("AI");

                int idxCol_G = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_N = HTKKFile.ColumnLettersToIndex("N");
                // Only group headers of 01_2_TBVMT_1 tables are touched.
                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    if (table.TableName != "01_2_TBVMT_1")
                        continue;
                    // startRow is 1-based, so startRow - 2 below is the 0-based header row and
                    // startRow - 1 is the same row 1-based, as LockUnLockCol receives it.
                    int startRow = table.Location.DataLocationTemplateRowStart;
                    string val = sView.Cells[startRow - 2, idxCol_AI - 1].Text.Trim();
                    if (val == "01")
                    {
                        // Overwrites whatever was typed in G and N with the values from TTinChung
                        // each time this runs.
                        sView.Cells[startRow - 2, idxCol_G - 1].Value = TTinChung.tenNNT;
                        sView.Cells[startRow - 2, idxCol_N - 1].Value = TTinChung.mst;

                        GeneralFunctions.LockUnLockCol(sView, startRow - 1, idxCol_G, true, false);
                        GeneralFunctions.LockUnLockCol(sView, startRow - 1, idxCol_N, true, false);
                    }
                    else
                    {
                        // Unlocking leaves the current G and N values in place; only the
                        // single-row path below clears them.
                        GeneralFunctions.LockUnLockCol(sView, startRow - 1, idxCol_G, false, false);
                        GeneralFunctions.LockUnLockCol(sView, startRow - 1, idxCol_N, false, false);
                    }
                }
                if (iRow >= 0)
                {
                    // iRow is the edited 1-based row from CellChange_2; it is expected to be a
                    // group header row, where AI is held.
                    string val = sView.Cells[iRow - 1, idxCol_AI - 1].Text.Trim();
                    if (val != "01")
                    {
                        // Clearing happens after the header pass, so a row switched away from "01"
                        // loses the values that pass had filled in.
                        sView.Cells[iRow - 1, idxCol_G - 1].Value = "";
                        sView.Cells[iRow - 1, idxCol_N - 1].Value = "";
                    }
                }                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
    }
}
