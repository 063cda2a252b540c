/*
 * Fills and locks the cells of a spreadsheet tax declaration from the loaded declaration data, and
 * re-checks them on refresh. AutoBindData_0 stores the period, header, declaration and shared-info
 * objects in fields, then sets defaults and lock states on sheet 0. Refresh_1, Refresh_2,
 * Refresh_3 and AutoBindData_3 read those fields, so AutoBindData_0 must run before them.
 * AutoBindData_1 and AutoBindData_2 follow the same steps on sheets 1 and 2: they build column
 * lists, run one lock pass over the rows, then run one check that uses a cell on the last sheet.
 * Each method catches its own exceptions and only logs them, so cells written before a failure
 * keep their new values.
 */
using System;
using FarPoint.Win.Spread;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Xml.Linq;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win;
using Newtonsoft.Json;

namespace TAX.HTKK.Business
{
    public partial class ContractSheetHandler
    {
        // Nhap du lieu tu file XML du lieu cho 5 cot .............................................................
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // Any exception is logged with the method name and is not rethrown. A failure part way
            // through leaves the earlier cell writes and lock changes in place, and the remaining
            // steps do not run.
            try
            {
                // These fields outlive the call. Refresh_1, Refresh_2, Refresh_3 and
                // AutoBindData_3 take the declaration and period from here rather than from their
                // own arguments.
                _PeriodInfo = PeriodInfo;
                _HeaderInfo = HeaderInfo;
                _ToKhaiInfo = ToKhaiInfo;
                _TTinChung = TTinChung;

                FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[0];

                // The code subtracts one from these values before indexing Cells, so it treats
                // them as one-based. For example, the value for "AA" minus one gives the
                // zero-based column AA.
                int colL = HTKKFile.ColumnLettersToIndex("L");
                int colAA = HTKKFile.ColumnLettersToIndex("AA");
                //tháng/quý
                int colAM = HTKKFile.ColumnLettersToIndex("AM");
                //mã cơ quan thuế
                int colAC = HTKKFile.ColumnLettersToIndex("AC");
                //tên cơ quan thuế
                int colAD = HTKKFile.ColumnLettersToIndex("AD");


                // Each id array is indexed as [1] for the row and [0] for the column in Cells[row,
                // column], and the rest of the file follows the same order.
                int[] cell42 = GeneralFunctions.ArrayCellId("F_42"); //Trường hợp đăng ký khấu trừ thuế
                int[] cell44 = GeneralFunctions.ArrayCellId("F_44"); //Trường hợp khai bổ sung
                int[] cell54 = GeneralFunctions.ArrayCellId("H_54"); //Lần phát sinh
                int[] cell64 = GeneralFunctions.ArrayCellId("E_64"); //Số hợp đồng
                int[] cell64_2 = GeneralFunctions.ArrayCellId("J_64"); //ngày hợp đồng
                int[] cell64_3 = GeneralFunctions.ArrayCellId("Q_64"); //giá trị hợp đồng
                int[] cell186 = GeneralFunctions.ArrayCellId("I_186");
                int[] cell194 = GeneralFunctions.ArrayCellId("H_194");
                int[] cell194_2 = GeneralFunctions.ArrayCellId("S_194");
                int[] cell40 = GeneralFunctions.ArrayCellId("F_40"); //đơn vị tiền tệ
                string strXpath = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";
                // With the minus one applied below, 37 becomes zero-based row 36. The
                // organisation-name cell and the tax-office cells share this row.
                int rowStar = 37;
                //tên tổ chức khai thay
                if (string.IsNullOrEmpty(sheetView.Cells[rowStar - 1, colAA - 1].Text) && !string.IsNullOrEmpty(PeriodInfo.ToChucKhaiThay))
                {
                    // The value is written only when the cell is blank and the period supplies a
                    // non-empty value. Text that is already on the sheet is never overwritten.
                    sheetView.Cells[rowStar - 1, colAA - 1].Text = PeriodInfo.ToChucKhaiThay;
                }

                ////tên cơ quan thuế
                if (string.IsNullOrEmpty(sheetView.Cells[rowStar - 1, colAC - 1].Text.Trim()) && !string.IsNullOrEmpty(PeriodInfo.maCQTQuanLy))
                {
                    // The test checks the code maCQTQuanLy, but the name goes into AC and the code
                    // into AD. The blank test trims AC, so an AC that holds only spaces counts as
                    // blank. The AA check above does not trim.
                    sheetView.Cells[rowStar - 1, colAC - 1].Text = PeriodInfo.tenCQTQuanLy;
                    sheetView.Cells[rowStar - 1, colAD - 1].Text = PeriodInfo.maCQTQuanLy;
                }

                // Both option states are read before the quarterly/monthly block below overwrites
                // them. On a "Q" or "M" declaration that block also sets chkSelected1 to the
                // forced false, so the branch at the end follows the option now on the sheet.
                bool chkSelected1 = System.Convert.ToBoolean(sheetView.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value);
                // Convert.ToBoolean returns false for a null cell value and parses "True"/"False"
                // strings. Any other text throws a FormatException, which the outer catch logs,
                // and every step after this is skipped.
                bool chkSelected2 = System.Convert.ToBoolean(sheetView.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value);

                string cell42_2 = sheetView.Cells[cell42[1], cell42[0]].Text;
                string cell186_2 = sheetView.Cells[cell186[1], cell186[0]].Text;
                //Đơn vị tiền
                if (PeriodInfo.KieuKy == "D_D")
                {
                    // The currency cell is editable only when KieuKy is exactly "D_D", compared
                    // with case. Every other period type locks it, and so does a null KieuKy.
                    sheetView.Cells[cell40[1], cell40[0]].Locked = false;
                }
                else sheetView.Cells[cell40[1], cell40[0]].Locked = true;
                //Tờ khai quý hoặc tháng thì mặc định sẽ chuyển là nộp thuế
                if (PeriodInfo.KieuKy == "Q" || PeriodInfo.KieuKy == "M")
                {
                    // For "Q" or "M" periods the second option is forced on and the first off, and
                    // both cells are locked so the user cannot switch them. Other period types
                    // leave both cells as they were.
                    sheetView.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value = false;
                    sheetView.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value = true;
                    sheetView.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Locked = true;
                    sheetView.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Locked = true;
                    chkSelected1 = false;
                }

                // This runs after the forced Q/M values are written, so it sees the defaults. It
                // receives the arguments, which at this point are the same objects just stored in
                // the fields.
                CheckChonLoaiNopThue(winFpSpread, ToKhaiInfo, PeriodInfo);
                // The boolean passed on is whether F_42 is empty when the first option is
                // selected, otherwise whether I_186 is empty. Both texts were captured before any
                // cell on this sheet was changed.
                if (chkSelected1)
                    LockUnlockTheoLoaiNopThue(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, string.IsNullOrEmpty(cell42_2));
                else
                    LockUnlockTheoLoaiNopThue(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, string.IsNullOrEmpty(cell186_2));

                // Đánh dấu có phụ lục 01-3
                sheetView.Cells[cellCoPhuLuc_01_3[1], cellCoPhuLuc_01_3[0]].Value = _ToKhaiInfo.SheetInfos[3] != null ? 1 : 0;
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, and the caller gets no signal that
                // binding stopped early.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        // Nhap du lieu tu file XML du lieu cho phu luc 01-2 ...........................................
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Sheet 1 is paired with SheetInfos[1]. When that entry is null the method returns
                // before touching the sheet, so the sheet keeps its template state.
                FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                if (sheetInfo == null) return;

                // These letter indices are passed to the helpers as returned, without the minus
                // one that AutoBindData_0 applies before indexing Cells.
                int colB = HTKKFile.ColumnLettersToIndex("B");
                int colD = HTKKFile.ColumnLettersToIndex("D");
                int colE = HTKKFile.ColumnLettersToIndex("E");
                int colF = HTKKFile.ColumnLettersToIndex("F");
                int colG = HTKKFile.ColumnLettersToIndex("G");
                int colJ = HTKKFile.ColumnLettersToIndex("J");
                int colK = HTKKFile.ColumnLettersToIndex("K");
                int colL = HTKKFile.ColumnLettersToIndex("L");
                int colM = HTKKFile.ColumnLettersToIndex("M");
                int colN = HTKKFile.ColumnLettersToIndex("N");
                int colO = HTKKFile.ColumnLettersToIndex("O");
                int colP = HTKKFile.ColumnLettersToIndex("P");
                int colS = HTKKFile.ColumnLettersToIndex("S");
                int colT = HTKKFile.ColumnLettersToIndex("T");
                int colU = HTKKFile.ColumnLettersToIndex("U");
                int colV = HTKKFile.ColumnLettersToIndex("V");
                int colW = HTKKFile.ColumnLettersToIndex("W");
                int colAA = HTKKFile.ColumnLettersToIndex("AA");
                int colAB = HTKKFile.ColumnLettersToIndex("AB");
                int colAC = HTKKFile.ColumnLettersToIndex("AC");
                int colAD = HTKKFile.ColumnLettersToIndex("AD");
                int colAE = HTKKFile.ColumnLettersToIndex("AE");
                int colAI = HTKKFile.ColumnLettersToIndex("AI");
                int colAJ = HTKKFile.ColumnLettersToIndex("AJ");
                int colAK = HTKKFile.ColumnLettersToIndex("AK");
                int colAL = HTKKFile.ColumnLettersToIndex("AL");
                int colAM = HTKKFile.ColumnLettersToIndex("AM");
                int colAQ = HTKKFile.ColumnLettersToIndex("AQ");
                int colAR = HTKKFile.ColumnLettersToIndex("AR");
                int colAS = HTKKFile.ColumnLettersToIndex("AS");
                int colAU = HTKKFile.ColumnLettersToIndex("AU");
                int colAT = HTKKFile.ColumnLettersToIndex("AT");
                int colAV = HTKKFile.ColumnLettersToIndex("AV");
                int colAF = HTKKFile.ColumnLettersToIndex("AF");
                int colAH = HTKKFile.ColumnLettersToIndex("AH");
                int colAG = HTKKFile.ColumnLettersToIndex("AG");
                int colBB = HTKKFile.ColumnLettersToIndex("BB");
                int rowStar = 0;

                foreach (HTKKCMCTableInfo tableInfo in sheetInfo.Tables)
                {
                    HTKKCMCDataLocation location = tableInfo.Location;
                    int rowAdd = location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rowsValues = tableInfo.RowsValues;
                }
                // Each list below goes to LockUnLockDongHopDongHoacKy as a separate argument, and
                // a column may appear in more than one list. Here the contract group has 11
                // columns, and AI is in both this list and cellsDisable.
                List<int> lCellContractNo = new List<int>();
                lCellContractNo.Add(colG);
                lCellContractNo.Add(colJ);
                lCellContractNo.Add(colK);
                lCellContractNo.Add(colL);
                lCellContractNo.Add(colM);
                lCellContractNo.Add(colN);
                lCellContractNo.Add(colO);
                lCellContractNo.Add(colS);
                lCellContractNo.Add(colT);
                lCellContractNo.Add(colV);
                lCellContractNo.Add(colAI);

                List<int> lCellSignDate = new List<int>();
                lCellSignDate.Add(colW);
                lCellSignDate.Add(colAU);
                lCellSignDate.Add(colAV);

                List<int> lCellCheckTime = new List<int>();//Các cell cần check thời gian hợp lệ
                lCellCheckTime.Add(colAJ);

                List<int> cellsDisable = new List<int>();//Danh sách cell bị disable
                cellsDisable.Add(colAI);
                cellsDisable.Add(colAM);
                cellsDisable.Add(colAQ);

                List<int> cellsEMT = new List<int>();
                cellsEMT.Add(colAD);

                List<int> cellsAddress = new List<int>();
                cellsAddress.Add(colAA);

                List<int> cellsDontClear = new List<int>();
                cellsDontClear.Add(colAB);
                cellsDontClear.Add(colAC);
                cellsDontClear.Add(colAE);

                // F is the option column. It also goes to Check2HopDongKhongDuocLienTiep on its
                // own as colF.
                List<int> lCellOption = new List<int>();
                lCellOption.Add(colF); //Option

                // AJ is in both the time-check list and this list, so the helper receives it for
                // two roles.
                List<int> lCellDel = new List<int>();
                lCellDel.Add(colAJ);

                // Builds a dictionary from string keys to lists of row numbers by reading column
                // B. It is computed once, before the lock pass, and handed to that pass as its
                // last argument.
                Dictionary<string, List<int>> lColCheckLien2Dong = LayCacHangCungHopDong(sheetView, sheetInfo, colB);
                // Arguments are positional: B, E, D and AF come first, then the lists, then AB and
                // AC again on their own even though they are also in cellsDontClear, then AL and
                // AM, with AM also in cellsDisable. AutoBindData_2 puts its own columns in the
                // same slots, so keep the order when editing.
                LockUnLockDongHopDongHoacKy(sheetView, sheetInfo, colB, colE, colD, colAF, lCellContractNo, lCellSignDate, cellsAddress, cellsDontClear, lCellCheckTime, lCellOption, cellsDisable, colAB, colAC, lCellDel, colAL, colAM, cellsEMT, lColCheckLien2Dong);

                // Reads zero-based row 51, column E, of whatever sheet is last in the workbook,
                // trimmed. Adding or removing a sheet changes which sheet this reads.
                string giaTriCheck = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                // The check runs after the lock pass, so it sees the lock states just set. The
                // final argument is always true from this caller.
                Check2HopDongKhongDuocLienTiep(sheetView, sheetInfo, colB, colE, colF, giaTriCheck, true);
            }
            catch (Exception ex)
            {
                // Logged and swallowed like the other bind methods, and the sheet keeps any
                // partial changes.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        // Nhap du lieu tu file XML du lieu cho phu luc 01-3 ...........................................
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Sheet 2 is paired with SheetInfos[2] and handled like sheet 1 in AutoBindData_1,
                // but with a different column map. A null entry returns with no changes.
                FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                if (sheetInfo == null) return;

                int colB = HTKKFile.ColumnLettersToIndex("B");
                int colD = HTKKFile.ColumnLettersToIndex("D");
                int colE = HTKKFile.ColumnLettersToIndex("E");
                int colF = HTKKFile.ColumnLettersToIndex("F");
                int colG = HTKKFile.ColumnLettersToIndex("G");
                int colJ = HTKKFile.ColumnLettersToIndex("J");
                int colL = HTKKFile.ColumnLettersToIndex("L");
                int colO = HTKKFile.ColumnLettersToIndex("O");
                int colP = HTKKFile.ColumnLettersToIndex("P");
                int colQ = HTKKFile.ColumnLettersToIndex("Q");
                int colR = HTKKFile.ColumnLettersToIndex("R");
                int colS = HTKKFile.ColumnLettersToIndex("S");
                int colU = HTKKFile.ColumnLettersToIndex("U");
                int colT = HTKKFile.ColumnLettersToIndex("T");
                int colV = HTKKFile.ColumnLettersToIndex("V");
                int colW = HTKKFile.ColumnLettersToIndex("W");
                int colY = HTKKFile.ColumnLettersToIndex("Y");
                int colX = HTKKFile.ColumnLettersToIndex("X");
                int colZ = HTKKFile.ColumnLettersToIndex("Z");
                int colAA = HTKKFile.ColumnLettersToIndex("AA");
                int colAB = HTKKFile.ColumnLettersToIndex("AB");
                int colAC = HTKKFile.ColumnLettersToIndex("AC");
                int colAD = HTKKFile.ColumnLettersToIndex("AD");
                int colAE = HTKKFile.ColumnLettersToIndex("AE");
                int colAL = HTKKFile.ColumnLettersToIndex("AL");
                int colAM = HTKKFile.ColumnLettersToIndex("AM");
                int colAN = HTKKFile.ColumnLettersToIndex("AN");
                int colAO = HTKKFile.ColumnLettersToIndex("AO");
                int colAP = HTKKFile.ColumnLettersToIndex("AP");
                int colAQ = HTKKFile.ColumnLettersToIndex("AQ");
                int colAR = HTKKFile.ColumnLettersToIndex("AR");
                int colAS = HTKKFile.ColumnLettersToIndex("AS");
                int colAU = HTKKFile.ColumnLettersToIndex("AU");
                int colAT = HTKKFile.ColumnLettersToIndex("AT");
                int colAV = HTKKFile.ColumnLettersToIndex("AV");
                int colAI = HTKKFile.ColumnLettersToIndex("AI");
                int colAK = HTKKFile.ColumnLettersToIndex("AK");
                int colAJ = HTKKFile.ColumnLettersToIndex("AJ");

                int rowStar = 0;

                foreach (HTKKCMCTableInfo tableInfo in sheetInfo.Tables)
                {
                    HTKKCMCDataLocation location = tableInfo.Location;
                    int rowAdd = location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rowsValues = tableInfo.RowsValues;
                }

                // This sheet's contract group has 13 columns, against 11 on sheet 1. AL is both
                // the last entry here and the first entry in cellsDisable.
                List<int> lCellContractNo = new List<int>();
                lCellContractNo.Add(colG);
                lCellContractNo.Add(colJ);
                lCellContractNo.Add(colL);
                lCellContractNo.Add(colO);
                lCellContractNo.Add(colP);
                lCellContractNo.Add(colQ);
                lCellContractNo.Add(colR);
                lCellContractNo.Add(colS);
                lCellContractNo.Add(colU);
                lCellContractNo.Add(colV);
                lCellContractNo.Add(colW);
                lCellContractNo.Add(colY);
                lCellContractNo.Add(colAL);

                // Z takes the place that W has in AutoBindData_1's sign-date list, and AU and AV
                // stay in both lists.
                List<int> lCellSignDate = new List<int>();
                lCellSignDate.Add(colZ);
                lCellSignDate.Add(colAU);
                lCellSignDate.Add(colAV);

                List<int> lCellCheckTime = new List<int>();
                lCellCheckTime.Add(colAM);

                List<int> cellsDisable = new List<int>();//Danh sách cell bị disable
                cellsDisable.Add(colAL);
                cellsDisable.Add(colAP);
                cellsDisable.Add(colAQ);

                List<int> cellsEMT = new List<int>();
                cellsEMT.Add(colAD);

                List<int> cellsDontClear = new List<int>();
                cellsDontClear.Add(colAB);
                cellsDontClear.Add(colAC);
                cellsDontClear.Add(colAE);

                List<int> lCellOption = new List<int>();
                lCellOption.Add(colF); //Option

                List<int> cellsAddress = new List<int>();
                cellsAddress.Add(colAA);

                List<int> lCellDel = new List<int>();
                // AM is both the time-check column and the delete column here, the same pairing as
                // AJ on sheet 1.
                lCellDel.Add(colAM);

                Dictionary<string, List<int>> lColCheckLien2Dong = LayCacHangCungHopDong(sheetView, sheetInfo, colB);
                // AI sits in the slot where sheet 1 passes AF, and AO and AP sit in the slots of
                // AL and AM.
                LockUnLockDongHopDongHoacKy(sheetView, sheetInfo, colB, colE, colD, colAI, lCellContractNo, lCellSignDate, cellsAddress, cellsDontClear, lCellCheckTime, lCellOption, cellsDisable, colAB, colAC, lCellDel, colAO, colAP, cellsEMT, lColCheckLien2Dong);

                // This reads the same last-sheet cell as AutoBindData_1, so both appendix sheets
                // are checked against one shared value.
                string giaTriCheck = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                Check2HopDongKhongDuocLienTiep(sheetView, sheetInfo, colB, colE, colF, giaTriCheck, true);
            }
            catch (Exception ex)
            {
                // Any exception is only logged, leaving sheet 2 partly processed.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        // Đánh dấu có phụ lục 01-3 ...........................................
        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Unlike AutoBindData_0, this reads the _ToKhaiInfo field rather than the
                // ToKhaiInfo argument. It relies on the main bind having set the field. Without
                // it, the null reference is caught and only logged.
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc_01_3[1], cellCoPhuLuc_01_3[0]].Value = _ToKhaiInfo.SheetInfos[3] != null ? 1 : 0;
            }
            catch (Exception ex)
            {
                // An exception here, including a null _ToKhaiInfo, is only logged, and the flag
                // cell keeps its earlier value.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        // ================================================================================================
        #region Sự kiện Cell EditChange
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch(Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Sự kiện Row Edit chang ---Refresh-----
        public void Refresh_0(FpSpread winFpSpread, int actionType)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // Uses the declaration and period fields stored by the last AutoBindData_0 call,
                // not any object passed to this refresh.
                CheckChonLoaiNopThue(winFpSpread, _ToKhaiInfo, _PeriodInfo);
            }
            catch (Exception ex)
            {
                // A failure in the check is logged and the refresh returns normally.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void Refresh_2(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // _nhapTuExcel is cleared before the check, so the check always runs with it
                // false. Refresh_1 makes the same call but leaves the flag as it was.
                _nhapTuExcel = false;
                CheckChonLoaiNopThue(winFpSpread, _ToKhaiInfo, _PeriodInfo);
            }
            catch (Exception ex)
            {
                // Once the flag has been cleared, it stays false even if the check that follows
                // throws.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void Refresh_3(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // Đánh dấu có phụ lục 01-3
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc_01_3[1], cellCoPhuLuc_01_3[0]].Value = _ToKhaiInfo.SheetInfos[3] != null ? 1 : 0;
                // Called after the flag cell on sheet 0 is rewritten. It is reached only if that
                // write did not throw, for example when _ToKhaiInfo is set.
                TinhChiTieu25_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                // An exception from either the flag write or the calculation is logged, and the
                // refresh returns normally.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Sự kiện Cell EditChang
        public void CellEditchange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            
        }
        public void CellEditchange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            
        }
        #endregion

        #region KHỐI KIỂM TRA MỖI Ô NHẬP
        /// <summary>
        /// Sự kiện CellChange
        /// </summary>
        /// <param name="winFpSpread"> THS hiện tại</param>
        /// <param name="ToKhaiInfo">THôn tin tờ khai</param>
        /// <param name="TTinChung">thông tin chung</param>
        /// <param name="iRow">Hàng thay đổi</param>
        /// <param name="iCol">Cột thay đổi</param>
        /// <param name="PeriodInfo"> File xml</param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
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
    }
}
