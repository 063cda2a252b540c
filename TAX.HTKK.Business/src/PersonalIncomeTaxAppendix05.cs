/*
 * Runs a four-sheet FarPoint Spread form: sheet 0 holds the main declaration and sheets 1 to 3
 * hold appendix tables, and the public methods here handle binding, cell edits, clicks, imports,
 * clearing and validation for those sheets. After an edit, the sheet row is copied into the
 * HTKKCMC table model, and then derived values are rebuilt in a fixed order. Dependant rows on
 * sheet 3 are counted and priced into ct15 and ct16 of sheet 1, the lookup formulas in columns BJ
 * and BK feed ct23 and ct24, and the ct25 lock follows ct24. The totals on sheet 0 are copied from
 * formula column AG into the ct16 and ct31 cells. Two pieces of state are shared between calls:
 * the period and declaration cached by AutoBindData_0, and mstCu, which CellClick_3 sets and
 * CellChange_3 reads. Validate_1 to Validate_3 mark cells pink and colour their own tabs, and
 * isValidDuLieuTK combines their results into one answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
namespace TAX.HTKK.Business
{
    public class PersonalIncomeTaxAppendix05
    {
        /// <summary>
        /// Holds the trimmed ct08 text of a sheet 3 row as it was before an edit. CellClick_3
        /// records it, and CellChange_3 reads it and then replaces it. While it is empty,
        /// CellChange_3 does not recount the previous employee.
        /// </summary>
        private string mstCu = "";
        /// <summary>
        /// Code value compared with ct09a_ma on sheets 1 and 2 and with ct12_ma on sheet 3. When it
        /// matches, the paired identifier (ct09 or ct13) must be exactly 12 characters wherever
        /// that pair is checked.
        /// </summary>
        private string MA_DDCN = "01";

        /// <summary>
        /// Cell ids for the name and code written by AutoBindData_0. For every ArrayCellId result
        /// in this class, element 1 is used as the row index and element 0 as the column index of
        /// Cells, with nothing subtracted. Values from ColumnLettersToIndex and
        /// GetColFromPath_Dinamic always have one subtracted first, so the two kinds of index must
        /// not be mixed.
        /// </summary>
        private int[] cellTenTruongHopQuyetToan_tk = GeneralFunctions.ArrayCellId("H_15");
        private int[] cellMaTruongHopQuyetToan_tk = GeneralFunctions.ArrayCellId("AG_15");
        /// <summary>
        /// Tick box read from Sheets[0]. It decides whether table 1 of sheet 1 is open for entry
        /// and whether Validate_1 checks that table. ButtonClick_0 compares only the active row
        /// with element 1 of this id, so any button click on that row is handled as a click on the
        /// box.
        /// </summary>
        private int[] cellCt04_tk = GeneralFunctions.ArrayCellId("Y_17");
        /// <summary>
        /// Target cells on Sheets[0] for the two totals. capNhatCt16_Tk and capNhatCt31_Tk fill
        /// them by copying the value in column AG of the same row, so each total is only as current
        /// as the formula in that AG cell.
        /// </summary>
        private int[] cellCt16_tk = GeneralFunctions.ArrayCellId("U_59");
        private int[] cellCt31_tk = GeneralFunctions.ArrayCellId("U_81");
        private int[] cellDanhDauPL05_2_tk = GeneralFunctions.ArrayCellId("AH_15");
        /// <summary>
        /// Column AG as a 1-based index. It is used only as colCongThuc_tk - 1 when the two totals
        /// are read from their formula cells.
        /// </summary>
        private int colCongThuc_tk = HTKKFile.ColumnLettersToIndex("AG");
        /// <summary>
        /// Path keys for table 0 of sheet 1. Each key is matched against the Path of the table's
        /// RowsInfo.Cells. GetColFromPath_Dinamic turns a key into a 1-based sheet column, and
        /// FindIndex or GetIndexColFromPath_Dinamic turns it into a position in RowValue. Keys ct41
        /// to ct50 are resolved against table 1 of sheet 1, and ct52 to ct59 against table 2.
        /// </summary>
        private string path_ct07_PL05_1 = "ct07";
        private string path_ct08_PL05_1 = "ct08";
        private string path_ct08a_PL05_1 = "ct08a";
        private string path_ct09aTen_PL05_1 = "ct09a_ten";
        private string path_ct09aMa_PL05_1 = "ct09a_ma";
        private string path_ct09_PL05_1 = "ct09";
        private string path_ct10_PL05_1 = "ct10";
        private string path_ct11_PL05_1 = "ct11";
        private string path_ct12_PL05_1 = "ct12";
        private string path_ct13_PL05_1 = "ct13";
        private string path_ct14_PL05_1 = "ct14";
        private string path_ct15_PL05_1 = "ct15";
        private string path_ct16_PL05_1 = "ct16";
        private string path_ct17_PL05_1 = "ct17";
        private string path_ct18_PL05_1 = "ct18";
        private string path_ct19_PL05_1 = "ct19";
        private string path_ct20_PL05_1 = "ct20";
        private string path_ct21_PL05_1 = "ct21";
        private string path_ct22_PL05_1 = "ct22";
        private string path_ct23_PL05_1 = "ct23";
        private string path_ct24_PL05_1 = "ct24";
        private string path_ct25_PL05_1 = "ct25";
        private string path_ct41_PL05_1 = "ct41";
        private string path_ct42_PL05_1 = "ct42";
        private string path_ct42a_PL05_1 = "ct42a";
        private string path_ct44_PL05_1 = "ct44";
        private string path_ct45_PL05_1 = "ct45";
        private string path_ct46_PL05_1 = "ct46";
        private string path_ct47_PL05_1 = "ct47";
        private string path_ct48_PL05_1 = "ct48";
        private string path_ct49_PL05_1 = "ct49";
        private string path_ct50_PL05_1 = "ct50";
        private string path_ct52_PL05_1 = "ct52";
        private string path_ct53_PL05_1 = "ct53";
        private string path_ct58_PL05_1 = "ct58";
        private string path_ct59_PL05_1 = "ct59";
        private string path_ct60_PL05_1 = "ct60";
        private string path_ct61_PL05_1 = "ct61";
        /// <summary>
        /// Helper columns on sheet 1, as 1-based indices. BJ and BK receive the VLOOKUP formulas
        /// written by layCt60_61LenBang1_05_1 and are subtracted when ct23 and ct24 are computed.
        /// BL is copied into ct22 while ct10 or ct11 is ticked. BM holds the deduction computed for
        /// ct16, and Validate_1 uses it as the upper bound for ct16.
        /// </summary>
        private int colCongThuc60_PL05_1 = HTKKFile.ColumnLettersToIndex("BJ");
        private int colCongThuc61_PL05_1 = HTKKFile.ColumnLettersToIndex("BK");
        private int colCongThuc22_PL05_1 = HTKKFile.ColumnLettersToIndex("BL");
        private int colCongThuc16_PL05_1 = HTKKFile.ColumnLettersToIndex("BM");


        /// <summary>
        /// Path keys for table 0 of sheet 2, read by Validate_2 and CellChange_2. Sharing text with
        /// a sheet 1 key causes no clash, because each key is resolved only against its own table.
        /// </summary>
        private string path_ct07_PL05_2 = "ct07";
        private string path_ct08_PL05_2 = "ct08";
        private string path_ct08a_PL05_2 = "ct08a";
        private string path_ct09_PL05_2 = "ct09";
        private string path_ct09aMa_PL05_2 = "ct09a_ma";
        private string path_ct11_PL05_2 = "ct11";
        private string path_ct12_PL05_2 = "ct12";
        private string path_ct12a_PL05_2 = "ct12a";
        private string path_ct12b_PL05_2 = "ct12b";
        private string path_ct15_PL05_2 = "ct15";
        private string path_ct16_PL05_2 = "ct16";
        private string path_ct20_PL05_2 = "ct20";
        private string path_ct21_PL05_2 = "ct21";

        /// <summary>
        /// Path keys for table 0 of sheet 3, used by Validate_3, CellChange_3, CellClick_3 and the
        /// ct15 and ct16 calculations. Here ct15 and ct16 are month values: Validate_3 parses them
        /// as "MM/yyyy", and TinhSoThang strips the slash and parses them as "MMyyyy".
        /// </summary>
        private string path_ct07_PL05_3 = "ct07";
        private string path_ct08a_PL05_3 = "ct8a";
        private string path_ct09_PL05_3 = "ct09";
        private string path_ct08_PL05_3 = "ct08";
        private string path_ct10_PL05_3 = "ct10";
        private string path_ct11_PL05_3 = "ct11";
        private string path_ct12Ma_PL05_3 = "ct12_ma";
        private string path_ct13_PL05_3 = "ct13";
        private string path_ct14Ten_PL05_3 = "ct14_ten";
        private string path_ct14Ma_PL05_3 = "ct14_ma";
        private string path_ct15_PL05_3 = "ct15";
        private string path_ct16_PL05_3 = "ct16";

        /// <summary>
        /// Set by AutoBindData_0. They are read by Refresh_1 and Refresh_3, which receive no
        /// declaration, and by CellChange_1, CellChange_3 and tinhLaiPhuLuc05_1_VaTk, which pass
        /// _PeriodInfo on rather than a period argument. With a null period,
        /// tinhSoTienGiamTruGiaCanh_ct16_PL05_1 throws when it reads the dates, logs in its catch,
        /// and leaves ct16 unchanged.
        /// </summary>
        private HTKKPeriodInfo _PeriodInfo = null;
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Cached for handlers that receive no period or declaration, such as Refresh_1
                // and the sheet 3 recount. Calls that run before this method would see null.
                _PeriodInfo = PeriodInfo;
                _ToKhaiInfo = ToKhaiInfo;
                // Settlement case name and code are filled only when a code exists, so an empty
                // code leaves the template's cells untouched.
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    sView.Cells[cellTenTruongHopQuyetToan_tk[1], cellTenTruongHopQuyetToan_tk[0]].Value = PeriodInfo.TenQuyetToan;
                    sView.Cells[cellMaTruongHopQuyetToan_tk[1], cellMaTruongHopQuyetToan_tk[0]].Value = PeriodInfo.MaQuyetToan;
                }
            }
            catch (Exception ex)
            {
                // Most methods in this class use this catch. The error is logged under the
                // method's name and the call returns normally, so cells already written before the
                // failure stay written and the remaining steps of that call are skipped.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Binds sheet 1. The two false arguments keep the ct22 and ct23 values already in the
        /// sheet and apply only their locks. The ct24 method is not called on this path, so its
        /// loaded values also survive the bind.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Sheet views and SheetInfos share indexes throughout the class: 0 is the main
                // declaration, and 1, 2 and 3 are the three appendix sheets. Tables[0], Tables[1]
                // and Tables[2] of a SheetInfo are the tables of that sheet in order.
                SheetView sView = winFpSpread.Sheets[1];
                // BH20 of sheet 1 receives the period's month count. For example, a period
                // covering months 4 to 12 of one year stores 0 × 12 + 12 − 4 + 1 = 9. An empty or
                // unparsable date stores 0.
                int[] cellLoaiTNDN = GeneralFunctions.ArrayCellId("BH_20");
                // Stores the period length in months at BH20 of appendix 05-1.
                int soThangUuDai09 = TinhSoThangTuNgayDenNgay(PeriodInfo.TuNgay, PeriodInfo.DenNgay);
                sView.Cells[cellLoaiTNDN[1], cellLoaiTNDN[0]].Value = soThangUuDai09;

                // Table 0 of sheet 1 holds one row per employee. Its ct10 and ct11 ticks decide
                // the locks on ct22 and ct23, and its ct24 decides the lock on ct25.
                HTKKCMCTableInfo tablePhuLuc = ToKhaiInfo.SheetInfos[1].Tables[0];
                HTKKCMCTableInfo table2 = ToKhaiInfo.SheetInfos[1].Tables[1];
                // Formulas for ct60 and ct61 must be in place before ct22 and ct23 are evaluated,
                // because ct23 reads their results.
                layCt60_61LenBang1_05_1(winFpSpread, ToKhaiInfo);
                // false keeps values already loaded; only lock states are applied here.
                anHienTheoCt10_11_VaGanCongThuc22_PL05_1(sView, tablePhuLuc, -1, -1, false);
                anHienTheoCt10_11_VaGanCongThuc23_PL05_1(sView, tablePhuLuc, -1, -1, false);
                // Applies the ct04 tick from Sheets[0] to table 1 of sheet 1. When ct04 is not
                // ticked and that table has more than one row, this call also removes the table's
                // data before locking it.
                lockUnlockBang2_PL05_1(winFpSpread, ToKhaiInfo);
                // No row is passed, so every row of table 0 gets its ct25 lock from the ct24 value
                // currently in the sheet.
                anHienCt25_PL05_1(sView, tablePhuLuc);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void AutoBindData_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                List<int> lstCotBoLap = new List<int>();
                lstCotBoLap.Add(HTKKFile.ColumnLettersToIndex("S"));
                
                HTKKCMCTableInfo tablePhuLuc = ToKhaiInfo.SheetInfos[2].Tables[0];
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[3];
                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[3].Tables[0];
                int startRow_Table = table.Location.DataLocationTemplateRowStart;
                
                HTKKCMCTableInfo tablePhuLuc05_1 = ToKhaiInfo.SheetInfos[1].Tables[0];
                int startRow_Table_PhuLuc05_1 = tablePhuLuc05_1.Location.DataLocationTemplateRowStart;


            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles edits on sheet 1. iRow and iCol are 1-based, as the Cells accesses here subtract
        /// one. The blocks below are not exclusive, so one edit can match several of them, and each
        /// matching block runs its recalculation in turn. For example, an edit in ct08 runs the
        /// dependant recount and then the ct22 to ct25 chain.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo table = sheetInfo.Tables[0];
                HTKKCMCTableInfo table2 = sheetInfo.Tables[1];
                HTKKCMCTableInfo table3 = sheetInfo.Tables[2];
                int startRow_Table = table.Location.DataLocationTemplateRowStart;
                int startRow_Table2 = table2.Location.DataLocationTemplateRowStart;
                int startRow_Table3 = table3.Location.DataLocationTemplateRowStart;
                // The columns are 1-based sheet positions looked up by path in table 0. Rows of
                // table 0 run from startRow_Table up to, but not including, startRow_Table2, and
                // each block below uses that range to act only on employee rows.
                int col_CT7 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct07_PL05_1);
                int col_CT08 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct08_PL05_1);
                int col_CT10 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct10_PL05_1);
                int col_CT12 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct12_PL05_1);
                int col_CT20 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct20_PL05_1);
                int col_CT21 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct21_PL05_1);
                int col_CT22 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct22_PL05_1);
                // Tax id of the edited row, used to find that employee's dependants in appendix
                // 05-3.
                string mstCreated = sView.Cells[(int)iRow - 1, col_CT08 - 1].Text;
                // Index of the table that contains iRow. It is used at the end to push that row
                // into the matching table model. A negative value means the row lies in none of
                // the tables, and the push is skipped.
                int indexTableParent = GeneralFunctions.DetectIndexOfTable(sheetInfo, (int)iRow);
                // Any edit up to ct08 in table 1 can change which dependants match the row, so the
                // count and deduction are redone and the ct16 total is refreshed.
                if (iCol <= col_CT08 && iRow >= startRow_Table && iRow < startRow_Table2)
                {
                    // The row is looked up in the model by the new id, so the model takes the
                    // edit first.
                    GeneralFunctions.UpdateFromSViewToSInfo(sView, (int)iRow, -1, table.RowsInfo, table);
                    tinhSoLuongNguoiPhuThuoc_ct15_PL05_1(winFpSpread, ToKhaiInfo, mstCreated, (int)iRow);
                    tinhSoTienGiamTruGiaCanh_ct16_PL05_1(winFpSpread, ToKhaiInfo, _PeriodInfo, mstCreated, (int)iRow);
                    capNhatCt16_Tk(winFpSpread);
                }
                if (iCol == col_CT7 && iRow >= startRow_Table && iRow < startRow_Table2)
                {
                    // Editing ct07 refreshes both totals on Sheets[0]. This block does not recount
                    // dependants; that happens only through the first block.
                    capNhatCt16_Tk(winFpSpread);
                    capNhatCt31_Tk(winFpSpread);
                }
                // ct08, and columns ct10 through ct19, feed ct22 to ct25. These cells are
                // recalculated in dependency order: ct22, then ct23 and ct24, then ct25 (which
                // depends on ct24).
                if ((iCol == col_CT08 || (iCol >= col_CT10 && iCol < col_CT20)) && iRow >= startRow_Table && iRow < startRow_Table2)
                {
                    // The edited column is passed so that, when both ct10 and ct11 end up ticked,
                    // the box the user just changed is kept. For rows with either box ticked, ct22
                    // takes the current value of column BL.
                    anHienTheoCt10_11_VaGanCongThuc22_PL05_1(sView, table, (int)iRow, (int)iCol);
                    anHienTheoCt10_11_VaGanCongThuc23_PL05_1(sView, table, (int)iRow, (int)iCol);
                    anHienTheoCt10_11_VaGanCongThuc24_PL05_1(sView, table, (int)iRow, (int)iCol);
                    anHienCt25_PL05_1(sView, table, (int)iRow);
                    capNhatCt31_Tk(winFpSpread);
                }
                // Editing ct21 or ct22 directly skips ct22's formula copy so a manual ct22 is
                // kept; only ct23 to ct25 are redone.
                if ((iCol == col_CT21 || iCol == col_CT22) && iRow >= startRow_Table && iRow < startRow_Table2)
                {
                    anHienTheoCt10_11_VaGanCongThuc23_PL05_1(sView, table, (int)iRow, (int)iCol);
                    anHienTheoCt10_11_VaGanCongThuc24_PL05_1(sView, table, (int)iRow, (int)iCol);
                    anHienCt25_PL05_1(sView, table, (int)iRow);
                }
                // Rows at or below table 3 hold ct60 and ct61 values that the lookups in every
                // table-1 row read, so all rows are recomputed.
                if (iRow >= startRow_Table3)
                {
                    // No row is passed, so all four calls take their all-rows branch. ct22 is
                    // refilled from column BL in every row with ct10 or ct11 ticked, which
                    // replaces any ct22 typed by hand in those rows.
                    anHienTheoCt10_11_VaGanCongThuc22_PL05_1(sView, table);
                    anHienTheoCt10_11_VaGanCongThuc23_PL05_1(sView, table);
                    anHienTheoCt10_11_VaGanCongThuc24_PL05_1(sView, table);
                    anHienCt25_PL05_1(sView, table);
                    capNhatCt31_Tk(winFpSpread);
                }
                

                // Pushes the edited sheet row back into the row values that validation and export
                // read. Without this, the model keeps the old value.
                if (indexTableParent >= 0)
                    GeneralFunctions.UpdateFromSViewToSInfo(sView, (int)iRow, -1, sheetInfo.Tables[indexTableParent].RowsInfo, sheetInfo.Tables[indexTableParent]);

                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Active indices are 0-based. Element 1 of cellCt04_tk is compared with the active
                // row without any offset, because ArrayCellId values are already used as 0-based
                // indices elsewhere in the class.
                int activeRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                // Reacts only when the active row is the ct04 row of the main sheet.
                if (activeRow == cellCt04_tk[1])
                {
                    // Runs on every button click in that row, whether the box is being ticked or
                    // unticked. Unticking can remove the extra rows of table 1 on sheet 1 before
                    // the table is locked.
                    lockUnlockBang2_PL05_1(winFpSpread, ToKhaiInfo);
                    // A null cell converts to false, so no message is shown. ShowDialog is modal
                    // and returns only after the user closes the message.
                    bool ctCheck = Convert.ToBoolean(winFpSpread.ActiveSheet.Cells[cellCt04_tk[1], cellCt04_tk[0]].Value);
                    if (ctCheck)
                    {
                        frmMessage frm = new frmMessage("0705", "3", "", "Thông báo");
                        frm.ShowDialog();
                    }
                }
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles button clicks on sheet 1. The active row and column are 0-based, so each is
        /// raised by one before it is compared with table starts and path columns or passed to the
        /// shared helpers, which take 1-based values.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                int col = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int row = winFpSpread.ActiveSheet.ActiveRowIndex;
                int sheet = winFpSpread.ActiveSheetIndex;
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tablePhuLuc05_1 = sheetInfo.Tables[0];
                HTKKCMCTableInfo table2 = sheetInfo.Tables[1];
                HTKKCMCTableInfo table3 = sheetInfo.Tables[2];
                int indexTableParent = GeneralFunctions.DetectIndexOfTable(sheetInfo, row + 1);
                int startRow_TablePhuLuc05_1 = tablePhuLuc05_1.Location.DataLocationTemplateRowStart;
                int startRow_Table2 = table2.Location.DataLocationTemplateRowStart;
                int startRow_Table3 = table3.Location.DataLocationTemplateRowStart;
                int col_CT10 = GeneralFunctions.GetColFromPath_Dinamic(tablePhuLuc05_1, path_ct10_PL05_1);
                int col_CT11 = GeneralFunctions.GetColFromPath_Dinamic(tablePhuLuc05_1, path_ct11_PL05_1);
                // The clicked row is copied into its table model before anything else. The model,
                // which Validate_1 and the dependant lookups read, then matches the sheet after
                // the click.
                if (indexTableParent >= 0)
                    GeneralFunctions.UpdateFromSViewToSInfo(sView, row + 1, -1, sheetInfo.Tables[indexTableParent].RowsInfo, sheetInfo.Tables[indexTableParent]);

                
                // Active indices are 0-based; this is on-sheet row 13, column D.
                if (row == 12 && col == 3)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_05_1_QTT_TT89.xlsx");
                }
                // A click on the ct10 or ct11 box is converted to 1-based row and column before
                // the shared handlers are called.
                if (row + 1 >= startRow_TablePhuLuc05_1 && row + 1 < startRow_Table2 && (col == col_CT10 - 1 || col == col_CT11 - 1))
                {
                    anHienTheoCt10_11_VaGanCongThuc22_PL05_1(sView, tablePhuLuc05_1, row + 1, col + 1);
                    anHienTheoCt10_11_VaGanCongThuc23_PL05_1(sView, tablePhuLuc05_1, row + 1, col + 1);
                    // No row is passed to the ct24 method, so it takes its all-rows branch. ct24
                    // is reset and recomputed in every row of table 0, while ct22, ct23 and ct25
                    // are handled only for the clicked row.
                    anHienTheoCt10_11_VaGanCongThuc24_PL05_1(sView, tablePhuLuc05_1);
                    anHienCt25_PL05_1(sView, tablePhuLuc05_1, row + 1);
                    capNhatCt31_Tk(winFpSpread);
                }

                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles edits on sheet 2. Every edit, in any column, is pushed into table 0's model and
        /// refreshes the ct31 total on Sheets[0]. Only an edit in ct12 also overwrites ct21 from
        /// column BH.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int col_ThuNhapTinhThuePhatSinh = HTKKFile.ColumnLettersToIndex("BH");
                SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCTableInfo tablePhuLuc05_2 = ToKhaiInfo.SheetInfos[2].Tables[0];
                int col_CT12 = GeneralFunctions.GetColFromPath_Dinamic(tablePhuLuc05_2, path_ct12_PL05_2);
                int col_CT21 = GeneralFunctions.GetColFromPath_Dinamic(tablePhuLuc05_2, path_ct21_PL05_2);
                // Changing ct12 copies the value from column BH into ct21, overwriting any manual
                // ct21.
                if (iCol == col_CT12)
                    sView.Cells[(int)iRow - 1, col_CT21 - 1].Value = sView.Cells[(int)iRow - 1, col_ThuNhapTinhThuePhatSinh - 1].Value;
                GeneralFunctions.UpdateFromSViewToSInfo(sView, (int)iRow, -1, tablePhuLuc05_2.RowsInfo, tablePhuLuc05_2);
                // The ct31 total is copied after every sheet 2 edit, whichever column changed.
                capNhatCt31_Tk(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long idxRow, long idxCol)
        {
            try
            {
                int col = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int row = winFpSpread.ActiveSheet.ActiveRowIndex;
                int sheet = winFpSpread.ActiveSheetIndex;
                // Active indices are 0-based, so row 12, column 2 is sheet row 13, column C of the
                // active sheet. Only that cell opens the workbook through ShowBangKe. Clicks
                // elsewhere do nothing here.
                if (row == 12 && col == 2)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_05_3_QTT_TT89.xlsx");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles edits on sheet 3. The employee named by the row's current ct08 is recounted.
        /// When ct08 itself changed, the employee named by mstCu is recounted as well, so a
        /// dependant moved from one employee to another is removed from the first count and added
        /// to the second.
        /// </summary>
        public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[3];
                SheetView PPL05_1 = winFpSpread.Sheets[1];
                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[3].Tables[0];
                HTKKCMCTableInfo tablePLu05_1 = ToKhaiInfo.SheetInfos[1].Tables[0];
                int startRow_TablePhuLuc05_1 = tablePLu05_1.Location.DataLocationTemplateRowStart;
                // The index is found using appendix 05-1's path name, but against table 3 of
                // appendix 05-3. It is then used to read ct08 from appendix 05-1 rows.
                int indexMst_PL05_1 = GeneralFunctions.GetIndexColFromPath_Dinamic(table, path_ct08_PL05_1);
                int col_CT8 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct08_PL05_3);
                int col_CT15 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct15_PL05_3);
                string mst_Pl05_3 = "";
                // The recount methods search sheet 3's RowsValues, not the sheet cells. Without
                // this push they would count the edited row with its value from before the edit.
                GeneralFunctions.UpdateFromSViewToSInfo(sView, (int)iRow, -1, table.RowsInfo, table);
                // A change to the dependant's taxpayer id or month range alters the count and
                // deduction of the employee it points to.
                if (iCol == col_CT8 || iCol >= col_CT15)
                {
                    mst_Pl05_3 = sView.Cells[(int)iRow - 1, col_CT8 - 1].Text.Trim();
                    int index = -1;
                    // An empty ct08 leaves index at -1, so no employee row is recounted. FindIndex
                    // returns the first match, so if two sheet 1 rows share the same ct08, only
                    // the first one is updated.
                    if (!string.IsNullOrEmpty(mst_Pl05_3))
                        index = tablePLu05_1.RowsValues.FindIndex(x => x.RowValue[indexMst_PL05_1] == mst_Pl05_3);
                    if (index >= 0)
                    {
                        // Row values are kept in sheet order, so the sheet row equals the table
                        // start plus the list index.
                        int rowUpdate_PL05_1 = startRow_TablePhuLuc05_1 + index;
                        // The same id and sheet row go to both calls. The count is written to
                        // ct15, and the deduction to ct16 and column BM of that row, in both the
                        // model and the sheet.
                        tinhSoLuongNguoiPhuThuoc_ct15_PL05_1(winFpSpread, ToKhaiInfo, mst_Pl05_3, rowUpdate_PL05_1);
                        tinhSoTienGiamTruGiaCanh_ct16_PL05_1(winFpSpread, ToKhaiInfo, _PeriodInfo, mst_Pl05_3, rowUpdate_PL05_1);
                        // Only the ct25 lock is reapplied for this row. ct22, ct23 and ct24 keep
                        // their current values, so ct25 follows the ct24 already on the sheet.
                        anHienCt25_PL05_1(winFpSpread.Sheets[1], tablePLu05_1, rowUpdate_PL05_1);
                        // Copies the whole sheet 1 row back into its model, so every column of
                        // that row agrees with what the two calculations just wrote.
                        GeneralFunctions.UpdateFromSViewToSInfo(PPL05_1, rowUpdate_PL05_1, -1, tablePLu05_1.RowsInfo, tablePLu05_1);
                        capNhatCt16_Tk(winFpSpread);
                    }
                }
                // When the id in a dependant row changes, the employee it used to point to (mstCu,
                // captured on click) also loses that dependant and is recounted.
                if (iCol == col_CT8 && !string.IsNullOrEmpty(mstCu) && mstCu != mst_Pl05_3)
                {
                    // Same lookup, using the id recorded before the edit. The model row on sheet 3
                    // already holds the new id, so the old employee's recount no longer includes
                    // this dependant. For example, an employee with two dependants drops to one,
                    // and the new employee gains one.
                    int indexCu = -1;
                    if (!string.IsNullOrEmpty(mstCu))
                        indexCu = tablePLu05_1.RowsValues.FindIndex(x => x.RowValue[indexMst_PL05_1] == mstCu);
                    if (indexCu >= 0)
                    {
                        int rowUpdate_PL05_1 = startRow_TablePhuLuc05_1 + indexCu;
                        tinhSoLuongNguoiPhuThuoc_ct15_PL05_1(winFpSpread, ToKhaiInfo, mstCu, rowUpdate_PL05_1);
                        tinhSoTienGiamTruGiaCanh_ct16_PL05_1(winFpSpread, ToKhaiInfo, _PeriodInfo, mstCu, rowUpdate_PL05_1);
                        anHienCt25_PL05_1(winFpSpread.Sheets[1], tablePLu05_1, rowUpdate_PL05_1);
                        GeneralFunctions.UpdateFromSViewToSInfo(PPL05_1, rowUpdate_PL05_1, -1, tablePLu05_1.RowsInfo, tablePLu05_1);
                        capNhatCt16_Tk(winFpSpread);
                    }
                }
                // Remembers the current id so the next change in this row can find the previous
                // employee.
                if (mstCu != mst_Pl05_3)
                {
                    // When the edited column is neither ct08 nor ct15 or later, mst_Pl05_3 is
                    // still empty at this point, so mstCu is cleared. A later ct08 edit made
                    // without a fresh click then recounts only the new employee.
                    mstCu = mst_Pl05_3;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        

        /// <summary>
        /// Runs Validate_1, Validate_2 and Validate_3 in that order. Each reads its starting level
        /// from levelWarning, marks cells, and sets the colour of its own tab (1, 2 or 3). None of
        /// the three sets tab 0, so the returned flag reflects the colour tab 0 already had when
        /// this method began.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Clears the log of the previous run before validating.
                HTKKFile.deleteLogErrorBigData();

                bool flagIsValid = true;
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                // Only the main sheet tab being pink makes the result false. Errors on the
                // appendix tabs only colour their tabs.
                if (winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink)
                    flagIsValid = false;
                // The dictionary is applied again after the validators and after flagIsValid has
                // been fixed. For example, with levelWarning {0: 2}, tab 0 turns pink here, but
                // the method still returns true unless tab 0 was pink before. With {2: 1} and no
                // errors on sheet 2, Validate_2 has already set yellow, and this loop leaves it
                // yellow.
                foreach (KeyValuePair<int, int> entry in levelWarning)
                {
                    int keySheet = entry.Key;
                    int valueLevelWarning = entry.Value;
                    // Level 2 forces pink. Level 1 turns a tab yellow only when it is still white,
                    // so it never downgrades pink.
                    if (valueLevelWarning == 2)
                        winFpSpread.TabStrip[keySheet].BackColor = System.Drawing.Color.Pink;
                    else if (valueLevelWarning == 1 && winFpSpread.TabStrip[keySheet].BackColor == System.Drawing.Color.White)
                            winFpSpread.TabStrip[keySheet].BackColor = System.Drawing.Color.Yellow;
                }
                return flagIsValid;
            }
                
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Each validator catches its own errors, so this path is reached when deleting the
                // log, reading the tabs or walking the dictionary throws. The declaration is then
                // reported as invalid.
                return false;
            }
        }

        /// <summary>
        /// Checks the three tables of sheet 1 mainly against their model rows (RowsValues), not the
        /// sheet text, so edited rows must already be pushed into the model. Rows of tables 1 and 2
        /// are also cross-checked against the employee rows of table 0 through ct08.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelError = 0;
                // The sheet's starting level comes from levelWarning. The checks below only raise
                // it to 2, except the duplicate checks, whose returned state replaces it.
                levelWarning.TryGetValue(1, out levelError);
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                // A null sheetInfo returns before any mark is cleared or set, and the tab keeps
                // the colour it had from an earlier run.
                if (sheetInfo == null)
                    return;
                StringBuilder msg = new StringBuilder();

                HTKKCMCTableInfo table = sheetInfo.Tables[0];
                HTKKCMCTableInfo table2 = sheetInfo.Tables[1];
                HTKKCMCTableInfo table3 = sheetInfo.Tables[2];
                // Message texts come from cells in column E of sheet 1, read through GetMessage.
                // Each failed check passes one of these messages, together with the row's 1-based
                // number within its table, to SetNodeBackGroundPink.
                string cellTen = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_14"));
                string cellMst = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_12"));
                string cellMst10 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15"));
                string cellMaDvi13 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16"));
                string cellDoLon = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20"));
                string cellMota41_42onside53 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_49"));
                string cellMota41_42notside53 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_50"));
                string cellMota41_42Vuotqua = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_51"));
                string cellacccStep42Step42a = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_52"));
                int startRow_Table = table.Location.DataLocationTemplateRowStart;
                string cellMota14a = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17"));
                string cellTotalStep217 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18"));
                string cellTotalStepMax = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19"));

                int col_CT07 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct07_PL05_1);
                int col_CT08 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct08_PL05_1);
                int col_CT09aTen = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct09aTen_PL05_1);

                int col_CT09 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct09_PL05_1);
                int col_CT13 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct13_PL05_1);
                int col_CT14 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct14_PL05_1);
                int col_CT16 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct16_PL05_1);
                int col_CT19 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct19_PL05_1);

                // These are positions in RowsInfo.Cells and index a row's RowValue list, whereas
                // the col_ values above are 1-based sheet columns. A path missing from the table
                // gives -1 here, because List.FindIndex returns -1 when nothing matches.
                int indexCt07 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct07_PL05_1);
                int indexCt08 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct08_PL05_1);
                int indexCt08a = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct08a_PL05_1);
                int indexCt09aMa = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct09aMa_PL05_1);
                int indexCt09 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct09_PL05_1);
                int indexCt10 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct10_PL05_1);
                int indexCt11 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct11_PL05_1);
                int indexCt12 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct12_PL05_1);
                int indexCt13 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct13_PL05_1);
                int indexCt14 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct14_PL05_1);
                int indexCt16 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct16_PL05_1);
                int indexCt17 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct17_PL05_1);
                int indexCt18 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct18_PL05_1);
                int indexCt19 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct19_PL05_1);
                int indexCt21 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct21_PL05_1);
                // Each cell's marking is removed before its check, so a value corrected since the
                // last run loses its pink.
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    HTKKCMCRowValue row = table.RowsValues[i];
                    // Convert.ToBoolean on a null value gives false, so an empty tick box counts
                    // as unticked.
                    bool ctCheck = Convert.ToBoolean(row.RowValue[indexCt10]);
                    bool ctCheck2 = Convert.ToBoolean(row.RowValue[indexCt11]);
                    // ct08, ct12 and ct09 are read once per row and used by several checks. ct12
                    // is the upper bound for both ct13 and ct14 below.
                    string ct08 = row.RowValue[indexCt08];
                    string ct12 = row.RowValue[indexCt12];
                    string ct09 = row.RowValue[indexCt09];

                    // validate Cot 7 ten
                    HTKKFile.RemoveValidate(sView, startRow_Table + i - 1, col_CT07 - 1);
                    // List position i maps to Cells row startRow_Table + i - 1 and is reported to
                    // the user as row i + 1. For example, in a table starting at sheet row 30, the
                    // third row (i = 2) is Cells index 31, which is sheet row 32, and it is
                    // reported as row 3.
                    string ct7 = row.RowValue[indexCt07];
                    if (string.IsNullOrEmpty(ct7))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow_Table + i - 1, col_CT07 - 1, cellTen, i + 1);
                        levelError = 2 ;
                    }

                    // validate Cot 8 Mst
                    HTKKFile.RemoveValidate(sView, startRow_Table + i - 1, col_CT08 - 1);
                    bool ctCheck_CT08a = Convert.ToBoolean(row.RowValue[indexCt08a]);
                    // A tax id is required only when ct10 or ct11 is ticked.
                    if (ctCheck || ctCheck2)
                    {
                        // With neither ct10 nor ct11 ticked, an empty ct08 passes this check. The
                        // ct09 rules below then decide whether the row is identified well enough.
                        if (string.IsNullOrEmpty(ct08))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRow_Table + i - 1, col_CT08 - 1, cellTen, i + 1);
                            levelError = 2;
                        }
                    }
                    // The format check runs whenever ct08 holds text, whatever the ticks. For
                    // example, with ct08a unticked, a 10-character value that CheckMaSoThueCCCD
                    // accepts still fails on length and is marked with the message from E15.
                    if (!string.IsNullOrEmpty(ct08))
                    {
                        // When ct08a is ticked, the id must pass CheckMaSoThueCCCD and be 10
                        // characters long. Otherwise it must be 12 characters.
                        if (ctCheck_CT08a)
                        {
                            if (!ValidateBase.CheckMaSoThueCCCD(ct08) || ct08.Length != 10)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow_Table + i - 1, col_CT08 - 1, cellMst, i + 1);
                                levelError = 2;
                            }
                        }
                        else
                        {
                            if (!ValidateBase.CheckMaSoThueCCCD(ct08) || ct08.Length != 12)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow_Table + i - 1, col_CT08 - 1, cellMst10, i + 1);
                                levelError = 2;
                            }
                        }
                    }

                    // validate Cot 9 ten va Ma so dang ky Cot 9a ma
                    HTKKFile.RemoveValidate(sView, startRow_Table + i - 1, col_CT09 - 1);
                    HTKKFile.RemoveValidate(sView, startRow_Table + i - 1, col_CT09aTen - 1);
                    // Marks about a missing or wrong code are placed on the ct09a_ten column,
                    // whose earlier mark is cleared just above. The code itself is read from the
                    // ct09a_ma value in the model.
                    string ct9aMa = row.RowValue[indexCt09aMa];
                    // At least one of ct08, ct09 and ct09a must be given. ct09 and its kind code
                    // ct09a must be entered together.
                    if (string.IsNullOrEmpty(ct08) && string.IsNullOrEmpty(ct09) && string.IsNullOrEmpty(ct9aMa))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow_Table + i - 1, col_CT09aTen - 1, cellTen, i + 1);
                        HTKKFile.SetNodeBackGroundPink(sView, startRow_Table + i - 1, col_CT09 - 1, cellTen, i + 1);
                        levelError = 2;
                    }
                    else if (!string.IsNullOrEmpty(ct9aMa) && string.IsNullOrEmpty(ct09))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow_Table + i - 1, col_CT09 - 1, cellTen, i + 1);
                        levelError = 2;
                    }
                    else if (string.IsNullOrEmpty(ct9aMa) && !string.IsNullOrEmpty(ct09))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow_Table + i - 1, col_CT09aTen - 1, cellTen, i + 1);
                        levelError = 2;
                    } 
                    else
                    {
                        // Code "01" requires a 12-character ct09.
                        if (ct9aMa == MA_DDCN && ct09.Length != 12)
                        {
                            // The else branch is reached either with ct09 and ct09a_ma both
                            // filled, or with both empty while ct08 is filled. In the second case
                            // ct9aMa cannot equal "01", so ct09.Length is never read on an empty
                            // value. For example, code "01" with a 9-character ct09 is marked with
                            // the message from E16.
                            HTKKFile.SetNodeBackGroundPink(sView, startRow_Table + i - 1, col_CT09 - 1, cellMaDvi13, i + 1);
                            levelError = 2;
                        }
                    }
                    // With ct08a ticked, code "01" is rejected. Without it, a row missing ct08
                    // must use code "01".
                    if (ctCheck_CT08a)
                    {
                        // These checks run on every row in addition to the pairing checks above,
                        // so one row can receive more than one mark on the ct09a_ten column in the
                        // same run.
                        if (ct9aMa == MA_DDCN)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRow_Table + i - 1, col_CT09aTen - 1, cellMota41_42notside53, i + 1);
                            levelError = 2;
                        }
                    }
                    else
                    {
                        // For example, with ct08a unticked, ct08 empty and ct09a_ma "02",
                        // ct09a_ten is marked with the message from E51. The same row with ct08
                        // filled passes this check, whatever its code.
                        if (string.IsNullOrEmpty(ct08))
                        {
                            if (ct9aMa != MA_DDCN)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow_Table + i - 1, col_CT09aTen - 1, cellMota41_42Vuotqua, i + 1);
                                levelError = 2;
                            }
                        }
                        
                    }

                    // validate Cot 13 khong vuot qua cot 12
                    HTKKFile.RemoveValidate(sView, startRow_Table + i - 1, col_CT13 - 1);
                    string ct13 = row.RowValue[indexCt13];
                    if (Convert.ToDouble(ct13) > Convert.ToDouble(ct12))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow_Table + i - 1, col_CT13 - 1, cellMota14a, i + 1);
                        levelError = 2;
                    }
                    // validate Cot 14 khong vuot qua cot 12
                    HTKKFile.RemoveValidate(sView, startRow_Table + i - 1, col_CT14 - 1);
                    string ct14 = row.RowValue[indexCt14];
                    if (Convert.ToDouble(ct14) > Convert.ToDouble(ct12))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow_Table + i - 1, col_CT14 - 1, cellTotalStep217, i + 1);
                        levelError = 2;
                    }
                    // validate Cot 16 khong vuot qua gia tri cong thuc
                    HTKKFile.RemoveValidate(sView, startRow_Table + i - 1, col_CT16 - 1);
                    // The ceiling is column BM, which holds the computed deduction; see the family
                    // deduction method.
                    object ct16CongThuc = sView.Cells[startRow_Table + i - 1, colCongThuc16_PL05_1 - 1].Value;
                    // ct16 is read from the model and its bound from the BM cell on the sheet. A
                    // BM cell that was never filled converts to 0, so any positive ct16 in that
                    // row is marked.
                    string ct16 = row.RowValue[indexCt16];
                    if (Convert.ToDouble(ct16) > Convert.ToDouble(ct16CongThuc))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow_Table + i - 1, col_CT16 - 1, cellacccStep42Step42a, i + 1);
                        levelError = 2;
                    }
                    // validate cot 19 khong duoc vuot qua muc toi da
                    HTKKFile.RemoveValidate(sView, startRow_Table + i - 1, col_CT19 - 1);
                    // The comparison is strict: a ct19 of 36,000,000 passes, and 36,000,001 is
                    // marked with the message from E19.
                    string ct19 = row.RowValue[indexCt19];
                    // Fixed cap of 36,000,000 on ct19.
                    if (Convert.ToDouble(ct19) > 36000000)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow_Table + i - 1,col_CT19 - 1, cellTotalStepMax, i + 1);
                        levelError = 2;
                    }
                }
                // Flags duplicate ct08 values in table 1. A positive state replaces the current
                // level.
                int state = GeneralFunctions.checkTrungGiaTri1CotTrongBang(sView, table, col_CT08, cellDoLon, false, -1);
                if (state > 0) levelError = state;
                // Bang 2
                string cell41 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21"));
                string cell42 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22"));
                string cell44 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string cell45 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24"));
                string cell46 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25"));
                string cell47 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26"));
                string cell48 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_27"));
                string cell49 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28"));
                string cell50 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29"));
                int startRow_Table2 = table2.Location.DataLocationTemplateRowStart;

                int col_CT41 = GeneralFunctions.GetColFromPath_Dinamic(table2, path_ct41_PL05_1);
                int col_CT42 = GeneralFunctions.GetColFromPath_Dinamic(table2, path_ct42_PL05_1);
                int col_CT44 = GeneralFunctions.GetColFromPath_Dinamic(table2, path_ct44_PL05_1);
                int col_CT45 = GeneralFunctions.GetColFromPath_Dinamic(table2, path_ct45_PL05_1);
                int col_CT46 = GeneralFunctions.GetColFromPath_Dinamic(table2, path_ct46_PL05_1);
                int col_CT47 = GeneralFunctions.GetColFromPath_Dinamic(table2, path_ct47_PL05_1);
                int col_CT48 = GeneralFunctions.GetColFromPath_Dinamic(table2, path_ct48_PL05_1);
                int col_CT49 = GeneralFunctions.GetColFromPath_Dinamic(table2, path_ct49_PL05_1);
                int col_CT50 = GeneralFunctions.GetColFromPath_Dinamic(table2, path_ct50_PL05_1);

                int indexCt41 = table2.RowsInfo.Cells.FindIndex(x => x.Path == path_ct41_PL05_1);
                int indexCt42 = table2.RowsInfo.Cells.FindIndex(x => x.Path == path_ct42_PL05_1);
                int indexCt42a = table2.RowsInfo.Cells.FindIndex(x => x.Path == path_ct42a_PL05_1);
                int indexCt44 = table2.RowsInfo.Cells.FindIndex(x => x.Path == path_ct44_PL05_1);
                int indexCt45 = table2.RowsInfo.Cells.FindIndex(x => x.Path == path_ct45_PL05_1);
                int indexCt46 = table2.RowsInfo.Cells.FindIndex(x => x.Path == path_ct46_PL05_1);
                int indexCt47 = table2.RowsInfo.Cells.FindIndex(x => x.Path == path_ct47_PL05_1);
                int indexCt48 = table2.RowsInfo.Cells.FindIndex(x => x.Path == path_ct48_PL05_1);
                int indexCt49 = table2.RowsInfo.Cells.FindIndex(x => x.Path == path_ct49_PL05_1);
                int indexCt50 = table2.RowsInfo.Cells.FindIndex(x => x.Path == path_ct50_PL05_1);
                // Table 2 is checked only when ct04 on the main sheet is ticked, matching the lock
                // in lockUnlockBang2_PL05_1.
                bool ctStatus = Convert.ToBoolean(winFpSpread.Sheets[0].Cells[cellCt04_tk[1], cellCt04_tk[0]].Value);
                // Sheets[0] is read directly, not the active sheet, so this check follows the ct04
                // box whichever sheet the user is on. When the box is unticked, the whole loop is
                // skipped, including its RemoveValidate calls.
                if (ctStatus)
                {
                    // Empty rows are not skipped in this loop, unlike the table 2 loop further
                    // down.
                    for (int i = 0; i < table2.RowsValues.Count; i++)
                    {
                        HTKKCMCRowValue row = table2.RowsValues[i];
                        // ct42's mark is cleared before the lookup, so a row that now finds its
                        // employee loses an earlier no-match mark. The other columns are cleared
                        // only after a match is found.
                        string valueCt42 = row.RowValue[indexCt42];
                        HTKKFile.RemoveValidate(sView, startRow_Table2 + i - 1, col_CT42 - 1);
                        // Each table 2 row must refer to a table 1 employee by ct42 = ct08.
                        // Without a match, the other columns cannot be compared and the row is
                        // skipped after marking.
                        HTKKCMCRowValue rowPhuLuc = table.RowsValues.Find(x => x.RowValue[indexCt08] == valueCt42);
                        if (rowPhuLuc == null)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRow_Table2 + i - 1, col_CT42 - 1, cell41, i + 1);
                            levelError = 2;
                            continue;
                        }
                        HTKKFile.RemoveValidate(sView, startRow_Table2 + i - 1, col_CT41 - 1);
                        string valueCt41 = row.RowValue[indexCt41];
                        if (string.IsNullOrEmpty(valueCt41))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRow_Table2 + i - 1, col_CT41 - 1, cellTen, i + 1);
                            levelError = 2;
                        }
                        // ct42a has the role here that ct08a has in table 0: when ticked, ct42
                        // must be 10 characters, otherwise 12, and CheckMaSoThueCCCD must accept
                        // it in both cases.
                        bool valueCt42a = Convert.ToBoolean(row.RowValue[indexCt42a]);

                        if (string.IsNullOrEmpty(valueCt42))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRow_Table2 + i - 1, col_CT42 - 1, cellTen, i + 1);
                            levelError = 2;
                        }
                        else
                        {
                            if (valueCt42a)
                            {
                                if (!ValidateBase.CheckMaSoThueCCCD(valueCt42) || valueCt42.Length != 10)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_Table2 + i - 1, col_CT42 - 1, cellMst, i + 1);
                                    levelError = 2;
                                }
                            }
                            else
                            {
                                if (!ValidateBase.CheckMaSoThueCCCD(valueCt42) || valueCt42.Length != 12)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_Table2 + i - 1, col_CT42 - 1, cellMst10, i + 1);
                                    levelError = 2;
                                }
                            }
                        }
                        
                        HTKKFile.RemoveValidate(sView, startRow_Table2 + i - 1, col_CT44 - 1);
                        string valueCt44 = row.RowValue[indexCt44];
                        // Each amount in a table 1 row is bounded by a column of the matched table
                        // 0 row: ct44 by ct12, ct45 by ct13, ct46 by ct14, ct47 by ct17, ct48 by
                        // ct18, ct49 by ct19 and ct50 by ct21.
                        string valueCt12_PL05_1 = rowPhuLuc.RowValue[indexCt12];
                        if (Convert.ToDouble(valueCt44) > Convert.ToDouble(valueCt12_PL05_1))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRow_Table2 + i - 1, col_CT44 - 1, cell42, i + 1);
                            levelError = 2;
                        }
                        // For example, ct44 10,000,000, ct45 6,000,000 and ct46 5,000,000 sum to
                        // 11,000,000. ct45 is marked with the message from E23 and its comparison
                        // with ct13 is skipped. ct46 is still compared with ct14 below.
                        HTKKFile.RemoveValidate(sView, startRow_Table2 + i - 1, col_CT45 - 1);
                        string valueCt45 = row.RowValue[indexCt45];
                        string valueCt46 = row.RowValue[indexCt46];
                        string valueCt13_PL05_1 = rowPhuLuc.RowValue[indexCt13];
                        // ct45 + ct46 may not exceed ct44. ct45 is compared with the employee's
                        // ct13 only when the sum is within bounds, so a row never gets both
                        // messages on ct45.
                        if (Convert.ToDouble(valueCt45) + Convert.ToDouble(valueCt46) > Convert.ToDouble(valueCt44))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRow_Table2 + i - 1, col_CT45 - 1, cell44, i + 1);
                            levelError = 2;
                        }
                        else
                        {
                            if (Convert.ToDouble(valueCt45) > Convert.ToDouble(valueCt13_PL05_1))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow_Table2 + i - 1, col_CT45 - 1, cell45, i + 1);
                                levelError = 2;
                            }
                        }

                        HTKKFile.RemoveValidate(sView, startRow_Table2 + i - 1, col_CT46 - 1);
                        string valueCt14_PL05_1 = rowPhuLuc.RowValue[indexCt14];
                        if (Convert.ToDouble(valueCt46) > Convert.ToDouble(valueCt14_PL05_1))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRow_Table2 + i - 1, col_CT46 - 1, cell46, i + 1);
                            levelError = 2;
                        }

                        HTKKFile.RemoveValidate(sView, startRow_Table2 + i - 1, col_CT47 - 1);
                        string valueCt47 = row.RowValue[indexCt47];
                        string valueCt17_PL05_1 = rowPhuLuc.RowValue[indexCt17];
                        if (Convert.ToDouble(valueCt47) > Convert.ToDouble(valueCt17_PL05_1))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRow_Table2 + i - 1, col_CT47 - 1,cell47, i + 1);
                            levelError = 2;
                        }

                        HTKKFile.RemoveValidate(sView, startRow_Table2 + i - 1, col_CT48 - 1);
                        string valueCt48 = row.RowValue[indexCt48];
                        string valueCt18_PL05_1 = rowPhuLuc.RowValue[indexCt18];
                        if (Convert.ToDouble(valueCt48) > Convert.ToDouble(valueCt18_PL05_1))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRow_Table2 + i - 1, col_CT48 - 1, cell48, i + 1);
                            levelError = 2;
                        }

                        HTKKFile.RemoveValidate(sView, startRow_Table2 + i - 1, col_CT49 - 1);
                        string valueCt49 = row.RowValue[indexCt49];
                        string valueCt19_PL05_1 = rowPhuLuc.RowValue[indexCt19];
                        if (Convert.ToDouble(valueCt49) > Convert.ToDouble(valueCt19_PL05_1))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRow_Table2 + i - 1, col_CT49 - 1, cell49, i + 1);
                            levelError = 2;
                        }

                        HTKKFile.RemoveValidate(sView, startRow_Table2 + i - 1, col_CT50 - 1);
                        string valueCt50 = row.RowValue[indexCt50];
                        string valueCt21_PL05_1 = rowPhuLuc.RowValue[indexCt21];
                        if (Convert.ToDouble(valueCt50) > Convert.ToDouble(valueCt21_PL05_1))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRow_Table2 + i - 1, col_CT50 - 1, cell50, i + 1);
                            levelError = 2;
                        }
                    }
                }
                
                
                // The repeated-value check on ct42 runs whether or not ct04 is ticked, so repeats
                // in a locked table 1 still raise the level.
                int state2 = GeneralFunctions.checkTrungGiaTri1CotTrongBang(sView, table2, col_CT42, cellDoLon, false, -1);
                if (state2 > 0) levelError = state2;

                // Bang 3
                string cell52 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30"));
                string cell53 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_31"));
                int startRow_Table3 = table3.Location.DataLocationTemplateRowStart;

                int col_CT52 = GeneralFunctions.GetColFromPath_Dinamic(table3, path_ct52_PL05_1);
                int col_CT53 = GeneralFunctions.GetColFromPath_Dinamic(table3, path_ct53_PL05_1);
                int col_CT58 = GeneralFunctions.GetColFromPath_Dinamic(table3, path_ct58_PL05_1);
                int col_CT59 = GeneralFunctions.GetColFromPath_Dinamic(table3, path_ct59_PL05_1);

                int indexCt52 = table3.RowsInfo.Cells.FindIndex(x => x.Path == path_ct52_PL05_1);
                int indexCt53 = table3.RowsInfo.Cells.FindIndex(x => x.Path == path_ct53_PL05_1);
                int indexCt58 = table3.RowsInfo.Cells.FindIndex(x => x.Path == path_ct58_PL05_1);
                int indexCt59 = table3.RowsInfo.Cells.FindIndex(x => x.Path == path_ct59_PL05_1);
                // Table 2 rows are checked on every run, whatever the state of ct04. Here ct53
                // plays the part of ct42 and matches a table 0 row through its ct08.
                for (int i = 0; i < table3.RowsValues.Count; i++)
                {
                    HTKKCMCRowValue row = table3.RowsValues[i];
                    HTKKFile.RemoveValidate(sView, startRow_Table3 + i - 1, col_CT53 - 1);
                    // Empty rows are skipped entirely.
                    bool ct = GeneralFunctions.ValidateTableEmptyNoSView(table3, row);
                    if (!ct) continue;
                    string valueCt53 = row.RowValue[indexCt53];
                    // Each table 3 row must also refer to a table 1 employee, by ct53 = ct08.
                    HTKKCMCRowValue rowPhuLuc = table.RowsValues.Find(x => x.RowValue[indexCt08] == valueCt53);
                    if (rowPhuLuc == null)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow_Table3 + i - 1, col_CT53 - 1,cell41, i + 1);
                        levelError = 2;
                        continue;
                    }

                    HTKKFile.RemoveValidate(sView, startRow_Table3 + i - 1, col_CT52 - 1);
                    string valueCt52 = row.RowValue[indexCt52];
                    if (string.IsNullOrEmpty(valueCt52))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow_Table3 + i - 1, col_CT52 - 1,cellTen, i + 1);
                        levelError = 2;
                    }

                    // For example, with the employee's ct12 at 100,000,000, a ct58 of 100,000,000
                    // passes, and 100,000,001 is marked with the message from E30. ct59 is checked
                    // the same way against the same bound, with the message from E31.
                    HTKKFile.RemoveValidate(sView, startRow_Table3 + i - 1, col_CT58 - 1);
                    string valueCt58 = row.RowValue[indexCt58];
                    string valueCt12_PL05_1 = rowPhuLuc.RowValue[indexCt12];
                    // ct58 and ct59 are each capped by the same employee's ct12.
                    if (Convert.ToDouble(valueCt58) > Convert.ToDouble(valueCt12_PL05_1))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow_Table3 + i - 1, col_CT58 - 1,cell52, i + 1);
                        levelError = 2;
                    }

                    HTKKFile.RemoveValidate(sView, startRow_Table3 + i - 1, col_CT59 - 1);
                    string valueCt59 = row.RowValue[indexCt59];
                    if (Convert.ToDouble(valueCt59) > Convert.ToDouble(valueCt12_PL05_1))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow_Table3 + i - 1, col_CT59 - 1,cell53, i + 1);
                        levelError = 2;
                    }
                }

                int state3 = GeneralFunctions.checkTrungGiaTri1CotTrongBang(sView, table2, col_CT42, cellDoLon, false, -1);
                if (state3 > 0) levelError = state3;

                // Checks for repeated ct53 values in table 2. As with the other repeat checks, a
                // positive result replaces the current level.
                int state4 = GeneralFunctions.checkTrungGiaTri1CotTrongBang(sView, table3, col_CT53, cellDoLon, false, -1);
                if (state4 > 0) levelError = state4;

                // Only levels 2 and 1 are recognised. Any other value, including 0, sets the tab
                // to white, which also clears a colour left from an earlier run.
                if (levelError == 2)
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (levelError == 1)
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks table 0 of sheet 2 and skips rows that are wholly empty. On this sheet ct08 is
        /// optional, and the amount checks compare columns within the same row only, with no lookup
        /// into other sheets.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int indexsheet = 2;
                int levelError = 0;
                levelWarning.TryGetValue(indexsheet, out levelError);
                SheetView sView = winFpSpread.Sheets[indexsheet];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[indexsheet];
                if (sheetInfo == null)
                    return;
                HTKKCMCTableInfo table = sheetInfo.Tables[0];
                // Sheet 2 reads its own message cells in column E. The variable names do not
                // follow those of sheet 1: here E14 is the message for blanks and E12 the message
                // for a ticked ct08a whose value fails.
                string celNotBlank = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_14"));
                string cellTen = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_12"));
                string cell10k = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15"));
                string cell10k2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16"));
                string celDodai = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20"));
                string cellTen_CT11 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32"));
                string cellMa13 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_33"));
                string cell13K = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34"));
                string cellDvi15 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_47"));
                string cellThoigianTu_12a_12b = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_48"));
                int startRow_Table = table.Location.DataLocationTemplateRowStart;
                int col_CT07 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct07_PL05_2);
                int col_CT08 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct08_PL05_2);
                int col_CT09 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct09_PL05_2);
                int col_CT12 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct12_PL05_2);
                int col_CT15 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct15_PL05_2);
                
                int col_CT16 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct16_PL05_2);
                int col_CT20 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct20_PL05_2);
                int col_CT21 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct21_PL05_2);

                int indexCt7 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct07_PL05_2);
                int indexCt8 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct08_PL05_2);
                int indexCt8a = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct08a_PL05_2);
                int indexCt9 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct09_PL05_2);
                int indexCt9aMa = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct09aMa_PL05_2);
                int indexCt11 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct11_PL05_2);
                int indexCt12 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct12_PL05_2);
                int indexCt12a = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct12a_PL05_2);
                int indexCt12b = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct12b_PL05_2);

                int indexCt15 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct15_PL05_2);
                int indexCt16 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct16_PL05_2);
                int indexCt20 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct20_PL05_2);
                int indexCt21 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct21_PL05_2);
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    HTKKCMCRowValue row = table.RowsValues[i];
                    // Rows left fully empty are not validated.
                    bool ct = GeneralFunctions.ValidateTableEmptyNoSView(table, row);
                    if (!ct) continue;

                    //A01
                    HTKKFile.RemoveValidate(sView, startRow_Table + i - 1, col_CT07 - 1);
                    string valueCt07 = row.RowValue[indexCt7];
                    if (string.IsNullOrEmpty(valueCt07))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow_Table + i - 1, col_CT07 - 1, celNotBlank, i + 1);
                        levelError = 2;
                    }

                    //A02
                    HTKKFile.RemoveValidate(sView, startRow_Table + i - 1, col_CT08 - 1);
                    string valueCt08 = row.RowValue[indexCt8];
                    bool valueCt08a = Convert.ToBoolean(row.RowValue[indexCt8a]);
                    // When ct08 holds text, it follows the ct08a rule: 10 characters when ticked,
                    // 12 otherwise. CheckMaSoThueCCCD must accept it in both cases.
                    if (!string.IsNullOrEmpty(valueCt08))
                    {
                        if (valueCt08a)
                        {
                            if (!ValidateBase.CheckMaSoThueCCCD(valueCt08) || valueCt08.Length != 10)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow_Table + i - 1, col_CT08 - 1, cellTen, i + 1);
                                levelError = 2;
                            }
                        }
                        else
                        {
                            if (!ValidateBase.CheckMaSoThueCCCD(valueCt08) || valueCt08.Length != 12)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow_Table + i - 1, col_CT08 - 1, cell10k, i + 1);
                                levelError = 2;
                            }
                        }
                    }
                    

                    //A03
                    HTKKFile.RemoveValidate(sView, startRow_Table + i - 1, col_CT09 - 1);
                    string valueCt09 = row.RowValue[indexCt9];
                    string valueCt9a = row.RowValue[indexCt9aMa];
                    // ct09 is required only when ct08 is empty.
                    if (string.IsNullOrEmpty(valueCt08) && string.IsNullOrEmpty(valueCt09))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow_Table + i - 1, col_CT09 - 1,celNotBlank, i + 1);
                        levelError = 2;
                    }
                    else
                    {
                        // For example, with ct08 filled, ct09 empty and ct09a_ma "01", this branch
                        // is reached. The ?? turns a null ct09 into a length of 0, so ct09 is
                        // marked with the message from E16.
                        if (valueCt9a == MA_DDCN && (valueCt09 ?? "").Length != 12)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRow_Table + i - 1, col_CT09 - 1, cell10k2, i + 1);
                            levelError = 2;
                        }
                    }

                    //A04 tong cot 12, 12a, 12b khong vuot qua cot 11
                    HTKKFile.RemoveValidate(sView, startRow_Table + i - 1, col_CT12 - 1);
                    // ct11 is the common bound for checks A04 to A07 and is read once per row.
                    string valueCt11 = row.RowValue[indexCt11];
                    string valueCt12 = row.RowValue[indexCt12];
                    string valueCt12a = row.RowValue[indexCt12a];
                    string valueCt12b = row.RowValue[indexCt12b];
                    // ct12 + ct12a + ct12b may not exceed ct11.
                    if (Convert.ToDouble(valueCt12) + Convert.ToDouble(valueCt12a) + Convert.ToDouble(valueCt12b) > Convert.ToDouble(valueCt11))
                    {
                        // For example, ct12 5,000,000, ct12a 3,000,000 and ct12b 2,500,000 total
                        // 10,500,000. With ct11 at 10,000,000, the mark is placed on ct12 with the
                        // message from E32.
                        HTKKFile.SetNodeBackGroundPink(sView, startRow_Table + i - 1, col_CT12 - 1, cellTen_CT11, i + 1);
                        levelError = 2;
                    }

                    //A05 cot 15 khong vuot qua cot 11
                    HTKKFile.RemoveValidate(sView, startRow_Table + i - 1, col_CT15 - 1);
                    string valueCt15 = row.RowValue[indexCt15];
                    if (Convert.ToDouble(valueCt15) > Convert.ToDouble(valueCt11))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow_Table + i - 1, col_CT15 - 1, cellMa13, i + 1);
                        levelError = 2;
                    }

                    // A06 cot 16 khong vuot qua cot 11
                    HTKKFile.RemoveValidate(sView, startRow_Table + i - 1, col_CT16 - 1);
                    string valueCt16 = row.RowValue[indexCt16];
                    if (Convert.ToDouble(valueCt16) > Convert.ToDouble(valueCt11))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow_Table + i - 1, col_CT16 - 1, cell13K, i + 1);
                        levelError = 2;
                    }

                    // A07 cot 20 khong vuot qua cot 11
                    HTKKFile.RemoveValidate(sView, startRow_Table + i - 1, col_CT20 - 1);
                    string valueCt20 = row.RowValue[indexCt20];
                    if (Convert.ToDouble(valueCt20) > Convert.ToDouble(valueCt11))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow_Table + i - 1, col_CT20 - 1, cellDvi15, i + 1);
                        levelError = 2;
                    }

                    // A08 cot 21 khong vuot qua cot 20
                    HTKKFile.RemoveValidate(sView, startRow_Table + i - 1, col_CT21 - 1);
                    string valueCt21 = row.RowValue[indexCt21];
                    // ct21 may not exceed ct20.
                    if (Convert.ToDouble(valueCt21) > Convert.ToDouble(valueCt20))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow_Table + i - 1, col_CT21 - 1, cellThoigianTu_12a_12b, i + 1);
                        levelError = 2;
                    }

                }

                // Repeated ct08 values across sheet 2 rows are reported with the message from E20.
                // As on sheet 1, a positive result replaces the level.
                int state = GeneralFunctions.checkTrungGiaTri1CotTrongBang(sView, table, col_CT08, celDodai, false, -1);
                if (state > 0) levelError = state;

                if (levelError == 2)
                    sView.FpSpread.TabStrip[indexsheet].BackColor = System.Drawing.Color.Pink;
                else if (levelError == 1)
                    sView.FpSpread.TabStrip[indexsheet].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[indexsheet].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks table 0 of sheet 3 and skips rows that are wholly empty. While sheet 1 holds
        /// data, each row's ct08 must match a sheet 1 row. Its date, codes and names must be
        /// filled, and its ct15 to ct16 month range must lie inside the period from PeriodInfo and
        /// must not run backwards.
        /// </summary>
        public void Validate_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int indexsheet = 3;
                int levelError = 0;
                levelWarning.TryGetValue(indexsheet, out levelError);
                SheetView PFsView = winFpSpread.Sheets[indexsheet];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[indexsheet];
                if (sheetInfo == null)
                    return;
                HTKKCMCTableInfo table = sheetInfo.Tables[0];
                string celNotBlank = HTKKFile.GetMessage(PFsView, GeneralFunctions.ArrayCellId("E_14"));
                string cellTen = HTKKFile.GetMessage(PFsView, GeneralFunctions.ArrayCellId("E_12"));
                string cell10k = HTKKFile.GetMessage(PFsView, GeneralFunctions.ArrayCellId("E_15"));
                string cell10k2 = HTKKFile.GetMessage(PFsView, GeneralFunctions.ArrayCellId("E_16"));
                string celDodai = HTKKFile.GetMessage(PFsView, GeneralFunctions.ArrayCellId("E_20"));
                string cell42 = HTKKFile.GetMessage(PFsView, GeneralFunctions.ArrayCellId("E_35"));
                string cell44 = HTKKFile.GetMessage(PFsView, GeneralFunctions.ArrayCellId("E_36"));
                string celMa36 = HTKKFile.GetMessage(PFsView, GeneralFunctions.ArrayCellId("E_13"));
                string celMa37 = HTKKFile.GetMessage(PFsView, GeneralFunctions.ArrayCellId("E_37"));
                string cell13 = HTKKFile.GetMessage(PFsView, GeneralFunctions.ArrayCellId("E_38"));
                string cell15Debiter = HTKKFile.GetMessage(PFsView, GeneralFunctions.ArrayCellId("E_39"));
                int startRow_Table = table.Location.DataLocationTemplateRowStart;

                int col_CT07 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct07_PL05_3);
                int col_CT08 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct08_PL05_3);
                int col_CT09 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct09_PL05_3);
                int col_CT10 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct10_PL05_3);
                int col_CT11 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct11_PL05_3);
                int col_CT12Ma = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct12Ma_PL05_3);
                int col_CT13 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct13_PL05_3);
                int col_CT14Ten = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct14Ten_PL05_3);
                int col_CT15 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct15_PL05_3);
                int col_CT16 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct16_PL05_3);

                int indexCt7 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct07_PL05_3);
                int indexCt8 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct08_PL05_3);
                int indexCt8a = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct08a_PL05_3);
                int indexCt9 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct09_PL05_3);
                int indexCt10 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct10_PL05_3);
                int indexCt11 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct11_PL05_3);
                int indexCt12Ma = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct12Ma_PL05_3);
                int indexCt13 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct13_PL05_3);
                int indexCt14Ma = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct14Ma_PL05_3);
                int indexCt15 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct15_PL05_3);
                int indexCt16 = table.RowsInfo.Cells.FindIndex(x => x.Path == path_ct16_PL05_3);
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    // ct08's mark is cleared before the empty-row skip, so clearing a row also
                    // clears its old mark.
                    HTKKFile.RemoveValidate(PFsView, startRow_Table + i - 1, col_CT08 - 1);
                    HTKKCMCRowValue row = table.RowsValues[i];
                    string valueCt08 = row.RowValue[indexCt8];
                    bool ct = GeneralFunctions.ValidateTableEmptyNoSView(table, row);
                    if (!ct) continue;

                    #region "Loi: 205_PL05_3_HD_CHTM", "Loi: 206_PL05_3_HD_CDVV"
                    // Sheet 1's table and whether it is empty are read again for every sheet 3
                    // row. The answer is the same for every row of one run.
                    HTKKCMCTableInfo tablePhuLuc05_1 = ToKhaiInfo.SheetInfos[1].Tables[0];
                    // The cross-check with appendix 05-1 runs only while that table holds data.
                    // With an empty 05-1, any id is accepted.
                    bool ctStatus = GeneralFunctions.ValidateTableEmpty(winFpSpread.Sheets[1], tablePhuLuc05_1, GeneralFunctions.getAllColumnsInTable(tablePhuLuc05_1));
                    if (ctStatus)
                    {
                        // indexCt8 is appendix 05-3's column index, applied to appendix 05-1 rows.
                        HTKKCMCRowValue row_PLu05_1 = ToKhaiInfo.SheetInfos[1].Tables[0].RowsValues.Find(x => x.RowValue[indexCt8] == valueCt08);
                        // A row with no match has ct08 marked with the message from E35. The row's
                        // other checks still run.
                        if (row_PLu05_1 == null)
                        {
                            HTKKFile.SetNodeBackGroundPink(PFsView, startRow_Table + i - 1, col_CT08 - 1, cell42, i + 1);
                            levelError = 2;
                        }
                    }

                    #endregion

                    // A01
                    HTKKFile.RemoveValidate(PFsView, startRow_Table + i - 1, col_CT07 - 1);
                    string valueCt07 = row.RowValue[indexCt7];
                    if (string.IsNullOrEmpty(valueCt07))
                    {
                        HTKKFile.SetNodeBackGroundPink(PFsView, startRow_Table + i - 1, col_CT07 - 1, celNotBlank, i + 1);
                        levelError = 2;
                    }

                    // A02
                    bool valueCt08a = Convert.ToBoolean(row.RowValue[indexCt8a]);
                    
                    if (!string.IsNullOrEmpty(valueCt08))
                    {
                        if (valueCt08a)
                        {
                            if (!ValidateBase.CheckMaSoThueCCCD(valueCt08) || valueCt08.Length != 10)
                            {
                                HTKKFile.SetNodeBackGroundPink(PFsView, startRow_Table + i - 1, col_CT08 - 1, cellTen, i + 1);
                                levelError = 2;
                            }
                        }
                        else
                        {
                            if (!ValidateBase.CheckMaSoThueCCCD(valueCt08) || valueCt08.Length != 12)
                            {
                                HTKKFile.SetNodeBackGroundPink(PFsView, startRow_Table + i - 1, col_CT08 - 1, cell10k, i + 1);
                                levelError = 2;
                            }
                        }
                    }

                    // A03
                    HTKKFile.RemoveValidate(PFsView, startRow_Table + i - 1, col_CT09 - 1);
                    string valueCt9 = row.RowValue[indexCt9];
                    if (string.IsNullOrEmpty(valueCt9))
                    {
                        HTKKFile.SetNodeBackGroundPink(PFsView, startRow_Table + i - 1, col_CT09 - 1, celNotBlank, i + 1);
                        levelError = 2;
                    }
                    // A04
                    HTKKFile.RemoveValidate(PFsView, startRow_Table + i - 1, col_CT10 - 1);
                    // ct10 must parse as a "dd/MM/yyyy" date no later than DateTime.Now. Now
                    // includes the time of day, so today's date passes.
                    string valueCt10 = row.RowValue[indexCt10];
                    if (string.IsNullOrEmpty(valueCt10))
                    {
                        HTKKFile.SetNodeBackGroundPink(PFsView, startRow_Table + i - 1, col_CT10 - 1, celNotBlank, i + 1);
                        levelError = 2;
                    }
                    else
                    {
                        DateTime valueCt10_Day = TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToDateTime2(valueCt10, "dd/MM/yyyy");
                        // so sanh voi ngay hien tai
                        if (DateTime.Compare(valueCt10_Day, DateTime.Now) > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(PFsView, startRow_Table + i - 1, col_CT10 - 1, cell44, i + 1);
                            levelError = 2;
                        }
                    }


                    // A05
                    HTKKFile.RemoveValidate(PFsView, startRow_Table + i - 1, col_CT11 - 1);
                    string valueCt11 = row.RowValue[indexCt11];
                    if (string.IsNullOrEmpty(valueCt11))
                    {
                        HTKKFile.SetNodeBackGroundPink(PFsView, startRow_Table + i - 1, col_CT11 - 1, celNotBlank, i + 1);
                        levelError = 2;
                    }
                    else
                    {
                        // ct11 is marked with the message from E13 when CheckMaSoThueCCCD rejects
                        // it or when it is exactly 13 characters long.
                        if (!ValidateBase.CheckMaSoThueCCCD(valueCt11) || valueCt11.Length == 13)
                        {
                            HTKKFile.SetNodeBackGroundPink(PFsView, startRow_Table + i - 1, col_CT11 - 1, celMa36, i + 1);
                            levelError = 2;
                        }
                    }


                    // A06
                    HTKKFile.RemoveValidate(PFsView, startRow_Table + i - 1, col_CT13 - 1);
                    string valueCt13 = row.RowValue[indexCt13];
                    string valueCt12Ma = row.RowValue[indexCt12Ma];
                    // ct13 is optional. It is checked only when filled, and only for the
                    // 12-character length required when ct12_ma is "01".
                    if (!string.IsNullOrEmpty(valueCt13))
                    {
                        if (valueCt12Ma == MA_DDCN && valueCt13.Length != 12)
                        {
                            HTKKFile.SetNodeBackGroundPink(PFsView, startRow_Table + i - 1, col_CT13 - 1, celMa37, i + 1);
                            levelError = 2;
                        }
                    }

                    // A07
                    HTKKFile.RemoveValidate(PFsView, startRow_Table + i - 1, col_CT14Ten - 1);
                    // The ct14_ma value is the one tested, but the mark is placed on the ct14_ten
                    // column.
                    string valueCt14Ma = row.RowValue[indexCt14Ma];
                    if (string.IsNullOrEmpty(valueCt14Ma))
                    {
                        HTKKFile.SetNodeBackGroundPink(PFsView, startRow_Table + i - 1, col_CT14Ten - 1, celNotBlank, i + 1);
                        levelError = 2;
                    }

                    // The period bounds are parsed again for every row. Because months parse to
                    // the first day of the month, a period that starts on the 15th of a month
                    // marks a ct15 or ct16 naming that same month as outside the period.
                    DateTime tuNgayKy = TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToDateTime2(PeriodInfo.TuNgay, "dd/MM/yyyy");
                    DateTime denNgayKy = TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToDateTime2(PeriodInfo.DenNgay, "dd/MM/yyyy");
                    string valueCt15 = row.RowValue[indexCt15];
                    // Month values are parsed as "MM/yyyy", so each compares as the first day of
                    // its month against the period's start and end dates.
                    DateTime PL5_3_15 = TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToDateTime2(valueCt15, "MM/yyyy");
                    HTKKFile.RemoveValidate(PFsView, startRow_Table + i - 1, col_CT15 - 1);
                    if (string.IsNullOrEmpty(valueCt15))
                    {
                        HTKKFile.SetNodeBackGroundPink(PFsView, startRow_Table + i - 1, col_CT15 - 1, celNotBlank, i + 1);
                        levelError = 2;
                    }
                    else
                    {
                        // Both months must fall within the settlement period, and the start month
                        // may not be after the end month.
                        if (DateTime.Compare(tuNgayKy, PL5_3_15) > 0 || DateTime.Compare(PL5_3_15, denNgayKy) > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(PFsView, startRow_Table + i - 1, col_CT15 - 1, cell13, i + 1);
                            levelError = 2;
                        }
                    }


                    string valueCt16 = row.RowValue[indexCt16];
                    DateTime PL5_3_16 = TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToDateTime2(valueCt16, "MM/yyyy");
                    HTKKFile.RemoveValidate(PFsView, startRow_Table + i - 1, col_CT16 - 1);
                    if (string.IsNullOrEmpty(valueCt16))
                    {
                        HTKKFile.SetNodeBackGroundPink(PFsView, startRow_Table + i - 1, col_CT16 - 1, celNotBlank, i + 1);
                        levelError = 2;
                    }
                    else
                    {
                        if (DateTime.Compare(tuNgayKy, PL5_3_16) > 0 || DateTime.Compare(PL5_3_16, denNgayKy) > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(PFsView, startRow_Table + i - 1, col_CT16 - 1, cell13, i + 1);
                            levelError = 2;
                        }
                    }

                    // ct15 later than ct16 marks ct15 with the message from E39. This runs
                    // whenever ct15 is filled, whatever ct16 holds.
                    if (!string.IsNullOrEmpty(valueCt15))
                    {
                        if (DateTime.Compare(PL5_3_15, PL5_3_16) > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(PFsView, startRow_Table + i - 1, col_CT15 - 1, cell15Debiter, i + 1);
                            levelError = 2;
                        }
                    }
                    
                }

                // Duplicate check on ct11, the dependant's own id, across appendix 05-3.
                int state = GeneralFunctions.checkTrungGiaTri1CotTrongBang(PFsView, table, col_CT11, celDodai, false, -1);
                if (state > 0) levelError = state;

                if (levelError == 2)
                    PFsView.FpSpread.TabStrip[indexsheet].BackColor = System.Drawing.Color.Pink;
                else if (levelError == 1)
                    PFsView.FpSpread.TabStrip[indexsheet].BackColor = System.Drawing.Color.Yellow;
                else
                    PFsView.FpSpread.TabStrip[indexsheet].BackColor = System.Drawing.Color.White;
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Any button click on this sheet refreshes the ct31 total. Only the click at row 12,
        /// column 2 (sheet row 13, column C) also opens the named workbook.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int col = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int row = winFpSpread.ActiveSheet.ActiveRowIndex;
                int sheet = winFpSpread.ActiveSheetIndex;
                if (row == 12 && col == 2)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_05_2_QTT_TT89.xlsx");
                }
                capNhatCt31_Tk(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // The control may be gone by the time an import finishes. Without this check,
            // BeginInvoke would throw on a disposed control or one without a handle.
            if (winFpSpread == null || winFpSpread.IsDisposed || !winFpSpread.IsHandleCreated)
            {
                return;
            }
            try
            {
                // Import can finish on a worker thread. Re-posting to the UI thread keeps all cell
                // writes on the thread that owns the control.
                if (winFpSpread.InvokeRequired)
                {
                    winFpSpread.BeginInvoke(new Action(() =>
                        FinishImportExcel(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo)));
                    return;
                }
                // Layout and auto-calculation are turned back on before the lookups are written,
                // so the new formulas are evaluated.
                winFpSpread.ResumeLayout();
                // AutoCalculation is switched on for the active sheet only, whichever sheet that
                // is when the import finishes.
                winFpSpread.ActiveSheet.AutoCalculation = true;
                // The import can change the row count of table 2 on sheet 1, so the BJ and BK
                // formulas are rebuilt with a range sized to the current rows.
                layCt60_61LenBang1_05_1(winFpSpread, ToKhaiInfo);
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tablePhuLuc05_1 = sheetInfo.Tables[0];
                HTKKCMCTableInfo table2 = sheetInfo.Tables[2];
                SheetView sView = winFpSpread.Sheets[1];
                // Dependant-related recalculation runs only when the active sheet is appendix 05-1
                // or 05-3.
                if (winFpSpread.ActiveSheetIndex == 1 || winFpSpread.ActiveSheetIndex == 3)
                {
                    // ct15 is recounted for every row, but the deduction method is not called on
                    // this path, so ct16 and column BM keep their current values. ct22 to ct25 are
                    // then redone for every row.
                    tinhSoLuongNguoiPhuThuoc_ct15_PL05_1(winFpSpread, ToKhaiInfo);
                    anHienTheoCt10_11_VaGanCongThuc22_PL05_1(sView, tablePhuLuc05_1);
                    anHienTheoCt10_11_VaGanCongThuc23_PL05_1(sView, tablePhuLuc05_1);
                    anHienTheoCt10_11_VaGanCongThuc24_PL05_1(sView, tablePhuLuc05_1);
                    anHienCt25_PL05_1(sView, tablePhuLuc05_1);
                }
                // Runs after every import, whatever sheet is active. An unticked ct04 on Sheets[0]
                // therefore removes imported rows from table 1 of sheet 1 when it holds more than
                // one row.
                lockUnlockBang2_PL05_1(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Rebuilds the BJ and BK formulas for the current rows, then copies ct16 from column AG.
        /// UpdateFormula_1 and Refresh_1 run the same pair. None of the three catches errors, so an
        /// exception reaches the caller.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            layCt60_61LenBang1_05_1(winFpSpread, ToKhaiInfo);
            capNhatCt16_Tk(winFpSpread);
        }

        /// <summary>
        /// Returns true whenever both calls complete. An exception from either call is not caught
        /// here.
        /// </summary>
        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            layCt60_61LenBang1_05_1(winFpSpread, ToKhaiInfo);
            capNhatCt16_Tk(winFpSpread);
            return true;
        }

        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            // Uses the declaration cached by AutoBindData_0, since this method receives none.
            layCt60_61LenBang1_05_1(winFpSpread, _ToKhaiInfo);
            capNhatCt16_Tk(winFpSpread);
        }

        /// <summary>
        /// For sheet 2, clearing, formula updates and refreshes only copy the ct31 total from
        /// column AG.
        /// </summary>
        public void ClearData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            capNhatCt31_Tk(winFpSpread);
        }

        public bool UpdateFormula_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            capNhatCt31_Tk(winFpSpread);
            return true;
        }

        public void Refresh_2(FpSpread winFpSpread, int actionType)
        {
            capNhatCt31_Tk(winFpSpread);
        }

        public void ClearData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Clearing, updating or refreshing appendix 05-3 changes dependants, so the whole of
            // appendix 05-1 and both main-sheet totals are recomputed.
            tinhLaiPhuLuc05_1_VaTk(winFpSpread, ToKhaiInfo);
        }

        public bool UpdateFormula_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            tinhLaiPhuLuc05_1_VaTk(winFpSpread, ToKhaiInfo);
            return true;
        }

        public void Refresh_3(FpSpread winFpSpread, int actionType)
        {
            tinhLaiPhuLuc05_1_VaTk(winFpSpread, _ToKhaiInfo);
        }

        /// <summary>
        /// Order matters here. The count and deduction come first, then ct22, then ct23 and ct24
        /// (which read ct22), then ct25 (which reads ct24), and the totals come last.
        /// </summary>
        public void tinhLaiPhuLuc05_1_VaTk(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            
            SheetView PPL05_1 = winFpSpread.Sheets[1];
            HTKKCMCTableInfo tablePhuLuc05_1 = ToKhaiInfo.SheetInfos[1].Tables[0];
            // With no id, the count method recounts every row, and with no row the deduction
            // method recomputes every row, so this is the complete rebuild of sheet 1.
            tinhSoLuongNguoiPhuThuoc_ct15_PL05_1(winFpSpread, ToKhaiInfo);
            // The period comes from _PeriodInfo, not from an argument, so it is whatever
            // AutoBindData_0 last cached.
            tinhSoTienGiamTruGiaCanh_ct16_PL05_1(winFpSpread, ToKhaiInfo, _PeriodInfo);
            anHienTheoCt10_11_VaGanCongThuc22_PL05_1(PPL05_1, tablePhuLuc05_1);
            anHienTheoCt10_11_VaGanCongThuc23_PL05_1(PPL05_1, tablePhuLuc05_1);
            anHienTheoCt10_11_VaGanCongThuc24_PL05_1(PPL05_1, tablePhuLuc05_1);
            anHienCt25_PL05_1(PPL05_1, tablePhuLuc05_1);
            capNhatCt16_Tk(winFpSpread);
            capNhatCt31_Tk(winFpSpread);
        }

        /// <summary>
        /// After an XML import, only the BJ and BK formulas are rebuilt. Counts, deductions and
        /// totals keep their imported values.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                layCt60_61LenBang1_05_1(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ExportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, System.Xml.XmlNode xmlNode)
        {
            try
            {
                // The export node is passed to FillDataMstCu. Any error is logged and thrown again
                // by the catch below.
                GeneralFunctions.FillDataMstCu(xmlNode);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Unlike the other handlers, this one logs the error and rethrows it, so the
                // export caller sees the failure.
                throw ex;
            }
        }

        /// <summary>
        /// Writes ct15 of sheet 1, the number of sheet 3 rows whose ct08 equals the employee's
        /// ct08. A non-empty mstNguoiNopThue updates one row, at iRow_PL05_1. An empty one recounts
        /// every row. Each count is stored as text in the model and as a number in the sheet cell.
        /// </summary>
        public void tinhSoLuongNguoiPhuThuoc_ct15_PL05_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, string mstNguoiNopThue = "", int iRow_PL05_1 = -1)
        {
            try
            {
                HTKKCMCTableInfo tablePhuLuc05_1 = ToKhaiInfo.SheetInfos[1].Tables[0];
                SheetView PPL05_1 = winFpSpread.Sheets[1];
                // Positions in RowValue for sheet 1's ct08 and ct15, plus ct15's 1-based sheet
                // column. The sheet 3 position for ct08 is looked up separately, because each
                // table has its own layout.
                int indexCT8_PL051 = GeneralFunctions.GetIndexColFromPath_Dinamic(tablePhuLuc05_1, path_ct08_PL05_1);
                int indexCT15_PL05_1 = GeneralFunctions.GetIndexColFromPath_Dinamic(tablePhuLuc05_1, path_ct15_PL05_1);
                int col_CT15_PL05_1 = GeneralFunctions.GetColFromPath_Dinamic(tablePhuLuc05_1, path_ct15_PL05_1);

                HTKKCMCTableInfo tablePhuLuc05_3 = ToKhaiInfo.SheetInfos[3].Tables[0];
                int indexCT8_PL05_3 = GeneralFunctions.GetIndexColFromPath_Dinamic(tablePhuLuc05_3, path_ct08_PL05_3);
                
                // With an id given, only the matching employee's ct15 is set, written at
                // iRow_PL05_1. Without an id, every row is recounted, and rows with no dependants
                // are reset to 0.
                if (!string.IsNullOrEmpty(mstNguoiNopThue))
                {
                    HTKKCMCRowValue row_PL05_1 = tablePhuLuc05_1.RowsValues.Find(x => x.RowValue[indexCT8_PL051] == mstNguoiNopThue);
                    // An id with no sheet 1 row is ignored. iRow_PL05_1 must be the 1-based sheet
                    // row of the row found, because the cell write goes there without comparing
                    // the two.
                    if (row_PL05_1 != null)
                    {
                        // The count of dependant rows in appendix 05-3 whose ct08 equals this id.
                        // Duplicate dependant rows are counted twice.
                        int countPhuThuoc_ct15_pl5_1 = tablePhuLuc05_3.RowsValues.Count(x => x.RowValue[indexCT8_PL05_3] == mstNguoiNopThue);
                        row_PL05_1.RowValue[indexCT15_PL05_1] = countPhuThuoc_ct15_pl5_1.ToString();
                        PPL05_1.Cells[iRow_PL05_1 - 1, col_CT15_PL05_1 - 1].Value = countPhuThuoc_ct15_pl5_1;
                    }
                }
                else
                {
                    int startRow_PL05_1 = tablePhuLuc05_1.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < tablePhuLuc05_1.RowsValues.Count; i++)
                    {
                        string mstDangXet = tablePhuLuc05_1.RowsValues[i].RowValue[indexCT8_PL051];
                        // For example, if sheet 3 holds three rows with ct08 X and two with Y, the
                        // employee X gets 3 and Y gets 2. An employee whose ct08 appears nowhere
                        // on sheet 3 gets 0.
                        int index = tablePhuLuc05_3.RowsValues.FindIndex(x => x.RowValue[indexCT8_PL05_3] == mstDangXet);
                        if (index >= 0)
                        {
                            int countPhuThuoc_ct15_pl5_1 = tablePhuLuc05_3.RowsValues.Count(x => x.RowValue[indexCT8_PL05_3] == mstDangXet);
                            tablePhuLuc05_1.RowsValues[i].RowValue[indexCT15_PL05_1] = countPhuThuoc_ct15_pl5_1.ToString(); ;
                            PPL05_1.Cells[startRow_PL05_1 + i - 1, col_CT15_PL05_1 - 1].Value = countPhuThuoc_ct15_pl5_1;
                        }
                        else
                        {
                            tablePhuLuc05_1.RowsValues[i].RowValue[indexCT15_PL05_1] = "0";
                            PPL05_1.Cells[startRow_PL05_1 + i - 1, col_CT15_PL05_1 - 1].Value = 0;
                            continue;
                        }
                        
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Writes ct16 and column BM of sheet 1. Unlike the count method, the mode is chosen by
        /// iRow_PL05_1: a positive row recomputes only the employee whose ct08 equals
        /// mstNguoiNopThue, and anything else recomputes every row.
        /// </summary>
        public void tinhSoTienGiamTruGiaCanh_ct16_PL05_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo, string mstNguoiNopThue = "", int iRow_PL05_1 = -1)
        {
            try
            {
                // Family deduction written to ct16 is 15,500,000 per month of the period plus
                // 6,200,000 per dependant-month. For example, a 12-month period with one dependant
                // from month 3 to month 12 gives 15,500,000 × 12 + 6,200,000 × 10 = 248,000,000.
                int KT_GIAM_TRU_BAN_THAN = 15500000;
                // The arithmetic is done in int. A total above 2,147,483,647 would wrap, which is
                // about 346 dependant-months alongside a full-year personal deduction.
                int KT_GIAM_TRU_PHU_THUOC = 6200000;
                HTKKCMCTableInfo tablePhuLuc05_1 = ToKhaiInfo.SheetInfos[1].Tables[0];
                SheetView PPL05_1 = winFpSpread.Sheets[1];
                int indexCT8_PL051 = GeneralFunctions.GetIndexColFromPath_Dinamic(tablePhuLuc05_1, path_ct08_PL05_1);
                int indexCT16_PL_05_1 = GeneralFunctions.GetIndexColFromPath_Dinamic(tablePhuLuc05_1, path_ct16_PL05_1);
                int col_CT16_PL05_1 = GeneralFunctions.GetColFromPath_Dinamic(tablePhuLuc05_1, path_ct16_PL05_1);

                HTKKCMCTableInfo tablePhuLuc05_3 = ToKhaiInfo.SheetInfos[3].Tables[0];
                int indexCT8_PL05_3 = GeneralFunctions.GetIndexColFromPath_Dinamic(tablePhuLuc05_3, path_ct08_PL05_3);
                int indexCT15_PL05_3 = GeneralFunctions.GetIndexColFromPath_Dinamic(tablePhuLuc05_3, path_ct15_PL05_3);
                int indexCT16_PL05_3 = GeneralFunctions.GetIndexColFromPath_Dinamic(tablePhuLuc05_3, path_ct16_PL05_3);

                // Months in the period, counted inclusively. The result is 0 when PeriodInfo's
                // dates are empty or do not parse, which leaves only the dependant part of the
                // deduction.
                int soThangGiamTru = TinhSoThangTuNgayDenNgay(PeriodInfo.TuNgay, PeriodInfo.DenNgay);
                // A positive row selects the single-employee path. Otherwise all rows are
                // recomputed.
                if (iRow_PL05_1 > 0)
                {
                    HTKKCMCRowValue row_PL05_1 = tablePhuLuc05_1.RowsValues.Find(x => x.RowValue[indexCT8_PL051] == mstNguoiNopThue);
                    if (row_PL05_1 != null)
                    {
                        List<HTKKCMCRowValue> row_PL05_3 = tablePhuLuc05_3.RowsValues.FindAll(x => x.RowValue[indexCT8_PL05_3] == mstNguoiNopThue);
                        int tongThangGiamTru = 0;
                        foreach (HTKKCMCRowValue rowDangXet_PL05_3 in row_PL05_3)
                        {
                            HTKKCMCRowValue row = rowDangXet_PL05_3;
                            // A dependant row adds months only when both ct15 and ct16 are filled.
                            // If either is empty, the row contributes nothing.
                            string ctStart = row.RowValue[indexCT15_PL05_3];
                            string ctEnd = row.RowValue[indexCT16_PL05_3];
                            if (!string.IsNullOrEmpty(ctStart) && !string.IsNullOrEmpty(ctEnd))
                            {
                                int month = TinhSoThang(ctStart, ctEnd);
                                // Reversed or unparsable ranges give 0 or a negative month count
                                // and add nothing, so they do not reduce the deduction.
                                if (month > 0)
                                {
                                    tongThangGiamTru += KT_GIAM_TRU_PHU_THUOC * month;
                                }
                            }
                        }
                        // For example, two dependants covering months 1 to 12 and months 7 to 12
                        // give 18 dependant-months, and 18 × 6,200,000 = 111,600,000. With a
                        // 12-month period, 12 × 15,500,000 = 186,000,000, so ct16 becomes
                        // 297,600,000.
                        row_PL05_1.RowValue[indexCT16_PL_05_1] = (tongThangGiamTru + KT_GIAM_TRU_BAN_THAN * soThangGiamTru).ToString();
                        PPL05_1.Cells[iRow_PL05_1 - 1, col_CT16_PL05_1 - 1].Value = tongThangGiamTru + KT_GIAM_TRU_BAN_THAN * soThangGiamTru;
                        // The computed amount is also stored in column BM, and Validate_1 uses
                        // it as the ceiling for ct16. This is why a user can lower ct16 but not
                        // raise it above the computed value.
                        PPL05_1.Cells[iRow_PL05_1 - 1, colCongThuc16_PL05_1 - 1].Value = PPL05_1.Cells[iRow_PL05_1 - 1, col_CT16_PL05_1 - 1].Value;
                    }
                }
                else
                {
                    int startRow_PL05_1 = tablePhuLuc05_1.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < tablePhuLuc05_1.RowsValues.Count; i++)
                    {
                        string mstDangXet = tablePhuLuc05_1.RowsValues[i].RowValue[indexCT8_PL051];
                        // FindIndex only decides whether any sheet 3 row matches. FindAll below
                        // collects every matching row for the month sum.
                        int index = tablePhuLuc05_3.RowsValues.FindIndex(x => x.RowValue[indexCT8_PL05_3] == mstDangXet);
                        if (index >= 0)
                        {
                            List<HTKKCMCRowValue> row = tablePhuLuc05_3.RowsValues.FindAll(x => x.RowValue[indexCT8_PL05_3] == mstDangXet);
                            int tongThangGiamTru = 0;
                            foreach (HTKKCMCRowValue rowDangXet in row)
                            {
                                string ctStart = rowDangXet.RowValue[indexCT15_PL05_3];
                                string ctEnd = rowDangXet.RowValue[indexCT16_PL05_3];
                                if (!string.IsNullOrEmpty(ctStart) && !string.IsNullOrEmpty(ctEnd))
                                {
                                    int month = TinhSoThang(ctStart, ctEnd);
                                    if (month > 0)
                                        tongThangGiamTru += KT_GIAM_TRU_PHU_THUOC * month;
                                }
                            }
                            // Same formula as the single-row path. The model gets the int as text,
                            // the sheet cell gets the int itself, and BM gets a copy of the ct16
                            // cell.
                            tablePhuLuc05_1.RowsValues[i].RowValue[indexCT16_PL_05_1] = (tongThangGiamTru + KT_GIAM_TRU_BAN_THAN * soThangGiamTru).ToString();
                            PPL05_1.Cells[startRow_PL05_1 + i - 1, col_CT16_PL05_1 - 1].Value = tongThangGiamTru + KT_GIAM_TRU_BAN_THAN * soThangGiamTru;
                            PPL05_1.Cells[startRow_PL05_1 + i - 1, colCongThuc16_PL05_1 - 1].Value = PPL05_1.Cells[startRow_PL05_1 + i - 1, col_CT16_PL05_1 - 1].Value;
                        }
                        else
                        {
                            // An employee with no dependant rows in appendix 05-3 still receives
                            // the personal part of the deduction.
                            tablePhuLuc05_1.RowsValues[i].RowValue[indexCT16_PL_05_1] = (KT_GIAM_TRU_BAN_THAN * soThangGiamTru).ToString();
                            PPL05_1.Cells[startRow_PL05_1 + i - 1, col_CT16_PL05_1 - 1].Value = KT_GIAM_TRU_BAN_THAN * soThangGiamTru;
                            PPL05_1.Cells[startRow_PL05_1 + i - 1, colCongThuc16_PL05_1 - 1].Value = PPL05_1.Cells[startRow_PL05_1 + i - 1, col_CT16_PL05_1 - 1].Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Counts months inclusively from "MM/yyyy" inputs; the slashes are stripped before parsing
        /// as MMyyyy. For example, 03 to 12 of the same year gives 0 × 12 + 12 − 3 + 1 = 10. If
        /// either value is empty or fails to parse, the result is 0.
        /// </summary>
        public int TinhSoThang(string tuThang, string denThang)
        {
            try
            {
                if (string.IsNullOrEmpty(tuThang) || string.IsNullOrEmpty(denThang))
                    return 0;
                tuThang = tuThang.Replace("/", "");
                denThang = denThang.Replace("/", "");
                DateTime tuNgayVal = TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToDateTime2(tuThang, "MMyyyy");
                DateTime denNgayVal = TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToDateTime2(denThang, "MMyyyy");
                // Example across a year end: month 11 of one year to month 2 of the next gives 1 ×
                // 12 + 2 − 11 + 1 = 4. In reverse order the result is −1 × 12 + 11 − 2 + 1 = −2,
                // which the deduction methods ignore.
                return (denNgayVal.Year - tuNgayVal.Year) * 12 + denNgayVal.Month - tuNgayVal.Month + 1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return 0;
            }
        }

        /// <summary>
        /// Period length in whole months, inclusive. The day part of each date is ignored, so a
        /// period from the 15th of one month to the 1st of the next still counts as 2.
        /// </summary>
        public int TinhSoThangTuNgayDenNgay(string tuNgay, string denNgay)
        {
            try
            {
                if (string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay))
                    return 0;
                DateTime tuNgayVal = TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToDateTime2(tuNgay, "dd/MM/yyyy");
                DateTime denNgayVal = TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToDateTime2(denNgay, "dd/MM/yyyy");
                // For example, the first to the last day of one calendar year gives 0 × 12 + 12 −
                // 1 + 1 = 12, and a period inside a single month gives 1. An end before the start
                // gives 0 or less.
                return (denNgayVal.Year - tuNgayVal.Year) * 12 + denNgayVal.Month - tuNgayVal.Month + 1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return 0;
            }
        }

        /// <summary>
        /// Sets ct22 and its lock in table 0 of sheet 1. A positive iRow handles that 1-based row
        /// only and settles a double tick using iCol. Otherwise every row is handled. When
        /// updateValue is false, the stored ct22 is kept and only the lock is applied.
        /// </summary>
        public void anHienTheoCt10_11_VaGanCongThuc22_PL05_1(SheetView sView, HTKKCMCTableInfo table, int iRow = -1, int iCol = -1, bool updateValue = true)
        {
            try
            {
                int col_CT10 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct10_PL05_1);
                int col_CT11 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct11_PL05_1);
                int col_CT22 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct22_PL05_1);
                if (iRow > 0)
                {
                    // The ticks are read from the sheet cells, not the model, so a tick the user
                    // has just set counts even before the row is pushed into the model.
                    bool ctCheck = Convert.ToBoolean(sView.Cells[iRow - 1, col_CT10 - 1].Value);
                    bool ctCheck2 = Convert.ToBoolean(sView.Cells[iRow - 1, col_CT11 - 1].Value);
                    if (ctCheck || ctCheck2)
                    {
                        // ct10 and ct11 are mutually exclusive. If both are ticked, the column the
                        // user just changed (iCol) wins and the other box is cleared in the sheet
                        // and in the local flag.
                        if (ctCheck && ctCheck2)
                        {
                            if (iCol == col_CT10)
                            {
                                sView.Cells[iRow - 1, col_CT11 - 1].Value = false;
                                ctCheck2 = false;
                            }
                            else
                            {
                                sView.Cells[iRow - 1, col_CT10 - 1].Value = false;
                                ctCheck = false;
                            }
                        }
                        // With updateValue false (the initial bind), only the lock state is
                        // applied, so values already loaded into ct22 are not overwritten by the
                        // formula in column BL.
                        if (updateValue)
                        {
                            sView.Cells[iRow - 1, col_CT22 - 1].Value = sView.Cells[iRow - 1, colCongThuc22_PL05_1 - 1].Value;
                            GeneralFunctions.UpdateFromSViewToSInfo(sView, iRow, -1, table.RowsInfo, table);
                        }
                        // When ct10 is ticked, ct22 is locked to the formula value. When ct11 is
                        // ticked, ct22 is left editable. When neither is ticked, LockUnLockCol is
                        // called with the extra trailing flag.
                        if (ctCheck)
                        {
                            // LockUnLockCol and UpdateFromSViewToSInfo take the 1-based row and
                            // column, whereas Cells needs both reduced by one. The fifth argument
                            // is passed only on the path where neither box is ticked.
                            GeneralFunctions.LockUnLockCol(sView, iRow, col_CT22, true);
                            
                        }
                        else
                        {
                            GeneralFunctions.LockUnLockCol(sView, iRow, col_CT22, false);
                        }
                    }
                    else
                    {
                        GeneralFunctions.LockUnLockCol(sView, iRow, col_CT22, true, true);
                    }
                }
                else
                {
                    // In the all-rows branch no column was edited, so a row with both boxes ticked
                    // is not settled. It keeps both ticks, takes BL into ct22 when updateValue is
                    // true, and gets the lock used for ct10.
                    int startRow_Table = table.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        bool ctCheck = Convert.ToBoolean(sView.Cells[startRow_Table + i - 1, col_CT10 - 1].Value);
                        bool ctCheck2 = Convert.ToBoolean(sView.Cells[startRow_Table + i - 1, col_CT11 - 1].Value);
                        if (ctCheck || ctCheck2)
                        {
                            if (updateValue)
                            {
                                sView.Cells[startRow_Table + i - 1, col_CT22 - 1].Value = sView.Cells[startRow_Table + i - 1, colCongThuc22_PL05_1 - 1].Value;
                                GeneralFunctions.UpdateFromSViewToSInfo(sView, startRow_Table + i, -1, table.RowsInfo, table);
                            }
                            if (ctCheck)
                            {
                                GeneralFunctions.LockUnLockCol(sView, startRow_Table + i, col_CT22, true);
                                
                            }
                            else
                            {
                                GeneralFunctions.LockUnLockCol(sView, startRow_Table + i, col_CT22, false);
                            }
                        }
                        else
                        {
                            GeneralFunctions.LockUnLockCol(sView, startRow_Table + i, col_CT22, true, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets ct23, the amount by which ct21, BJ and BK together exceed ct22, and applies its
        /// lock. It has the same modes as the ct22 method. It reads ct22 from the sheet, so
        /// wherever both run, the ct22 method is called first to make that value final.
        /// </summary>
        public void anHienTheoCt10_11_VaGanCongThuc23_PL05_1(SheetView sView, HTKKCMCTableInfo table, int iRow = -1, int iCol = -1, bool updateValue = true)
        {
            try
            {
                int col_CT10 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct10_PL05_1);
                int col_CT11 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct11_PL05_1);
                int col_CT21 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct21_PL05_1);
                int col_CT22 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct22_PL05_1);
                int col_CT23 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct23_PL05_1);
                if (iRow > 0)
                {
                    bool ctCheck = Convert.ToBoolean(sView.Cells[iRow - 1, col_CT10 - 1].Value);
                    bool ctCheck2 = Convert.ToBoolean(sView.Cells[iRow - 1, col_CT11 - 1].Value);
                    // ct23 is zeroed before the checks, so a row whose ct10 and ct11 are both
                    // cleared does not keep an old refund amount.
                    if (updateValue)
                        sView.Cells[iRow - 1, col_CT23 - 1].Value = 0;

                    if (ctCheck || ctCheck2)
                    {
                        if (ctCheck && ctCheck2)
                        {
                            if (iCol == col_CT10)
                            {
                                sView.Cells[iRow - 1, col_CT11 - 1].Value = false;
                                ctCheck2 = false;
                            }
                            else
                            {
                                sView.Cells[iRow - 1, col_CT10 - 1].Value = false;
                                ctCheck = false;
                            }
                        }
                        // ct20 and ctIn21 hold this row's ct22 and ct21 cells. Empty cells convert
                        // to 0.
                        double ct20 = Convert.ToDouble(sView.Cells[iRow - 1, col_CT22 - 1].Value);
                        double ctIn21 = Convert.ToDouble(sView.Cells[iRow - 1, col_CT21 - 1].Value);
                        // BJ and BK hold IFERROR lookups, so a row with no match in table 2
                        // subtracts 0 for each of them.
                        double GiamTruTuThien = Convert.ToDouble(sView.Cells[iRow - 1, colCongThuc60_PL05_1 - 1].Value);
                        double GiamTruNhanDao = Convert.ToDouble(sView.Cells[iRow - 1, colCongThuc61_PL05_1 - 1].Value);
                        if (updateValue)
                        {
                            // Let x = ct22 − ct21 − ct60 − ct61. When x is negative, ct23 gets
                            // |round(x)| and ct24 (set in the next method) stays 0. Otherwise ct23
                            // is 0. For example, 10,000,000 − 12,500,000 − 0 − 0 gives ct23 =
                            // 2,500,000. Math.Round with no mode uses banker's rounding, so .5
                            // goes to the even integer.
                            sView.Cells[iRow - 1, col_CT23 - 1].Value = ct20 - ctIn21 - GiamTruTuThien - GiamTruNhanDao < 0 ? Math.Abs(Math.Round(ct20 - ctIn21 - GiamTruTuThien - GiamTruNhanDao, 0)) : 0;
                            GeneralFunctions.UpdateFromSViewToSInfo(sView, iRow, -1, table.RowsInfo, table);
                        }
                        if (ctCheck)
                        {
                            GeneralFunctions.LockUnLockCol(sView, iRow, col_CT23, true);
                            
                        }
                        else
                        {
                            GeneralFunctions.LockUnLockCol(sView, iRow, col_CT23, false);
                        }
                    }
                    else
                    {
                        // With neither box ticked, ct23 keeps the 0 written above (when
                        // updateValue is true) and is locked with the extra flag, the same as
                        // ct22.
                        GeneralFunctions.LockUnLockCol(sView, iRow, col_CT23, true, true);
                    }
                }
                else
                {
                    int startRow_Table = table.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        bool ctCheck = Convert.ToBoolean(sView.Cells[startRow_Table + i - 1, col_CT10 - 1].Value);
                        bool ctCheck2 = Convert.ToBoolean(sView.Cells[startRow_Table + i - 1, col_CT11 - 1].Value);
                        // In the all-rows pass, ct23 is zeroed only when updateValue is true.
                        // As in the single-row branch, loaded values are kept on bind.
                        if (updateValue)
                            sView.Cells[startRow_Table + i - 1, col_CT23 - 1].Value = 0;
                        if (ctCheck || ctCheck2)
                        {
                            // The all-rows branch does not settle a double tick. Such a row is
                            // computed and locked as if ct10 alone were ticked.
                            double ct20 = Convert.ToDouble(sView.Cells[startRow_Table + i - 1, col_CT22 - 1].Value);
                            double ctIn21 = Convert.ToDouble(sView.Cells[startRow_Table + i - 1, col_CT21 - 1].Value);
                            double GiamTruTuThien = Convert.ToDouble(sView.Cells[startRow_Table + i - 1, colCongThuc60_PL05_1 - 1].Value);
                            double GiamTruNhanDao = Convert.ToDouble(sView.Cells[startRow_Table + i - 1, colCongThuc61_PL05_1 - 1].Value);
                            if (updateValue)
                            {
                                sView.Cells[startRow_Table + i - 1, col_CT23 - 1].Value = ct20 - ctIn21 - GiamTruTuThien - GiamTruNhanDao < 0 ? Math.Abs(Math.Round(ct20 - ctIn21 - GiamTruTuThien - GiamTruNhanDao, 0)) : 0;
                                GeneralFunctions.UpdateFromSViewToSInfo(sView, startRow_Table + i, -1, table.RowsInfo, table);
                            }
                            if (ctCheck)
                            {
                                GeneralFunctions.LockUnLockCol(sView, startRow_Table + i, col_CT23, true);
                                
                            }
                            else
                            {
                                GeneralFunctions.LockUnLockCol(sView, startRow_Table + i, col_CT23, false);
                            }
                        }
                        else
                        {
                            GeneralFunctions.LockUnLockCol(sView, startRow_Table + i, col_CT23, true, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// Has no updateValue switch: every call zeroes ct24 before deciding, so rows with neither
        /// box ticked end with 0. AutoBindData_1 does not call it, so loaded ct24 values survive
        /// binding. This method changes no lock; the ct25 lock is set afterwards from ct24 by
        /// anHienCt25_PL05_1.
        /// </summary>
        public void anHienTheoCt10_11_VaGanCongThuc24_PL05_1(SheetView sView, HTKKCMCTableInfo table, int iRow = -1, int iCol = -1)
        {
            try
            {
                int col_CT10 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct10_PL05_1);
                int col_CT11 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct11_PL05_1);
                int col_CT21 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct21_PL05_1);
                int col_CT22 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct22_PL05_1);
                int col_CT24 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct24_PL05_1);
                if (iRow > 0)
                {
                    bool ctCheck = Convert.ToBoolean(sView.Cells[iRow - 1, col_CT10 - 1].Value);
                    bool ctCheck2 = Convert.ToBoolean(sView.Cells[iRow - 1, col_CT11 - 1].Value);
                    sView.Cells[iRow - 1, col_CT24 - 1].Value = 0;
                    if (ctCheck || ctCheck2)
                    {
                        if (ctCheck && ctCheck2)
                        {
                            if (iCol == col_CT10)
                            {
                                sView.Cells[iRow - 1, col_CT11 - 1].Value = false;
                                ctCheck2 = false;
                            }
                            else
                            {
                                sView.Cells[iRow - 1, col_CT10 - 1].Value = false;
                                ctCheck = false;
                            }
                        }
                        // For example, ct22 12,000,000, ct21 2,000,000, BJ 1,000,000 and BK
                        // 500,000 give 8,500,000, so ct24 is 8,500,000 and the ct23 method has
                        // written 0.
                        double ct20 = Convert.ToDouble(sView.Cells[iRow - 1, col_CT22 - 1].Value);
                        double ctIn21 = Convert.ToDouble(sView.Cells[iRow - 1, col_CT21 - 1].Value);
                        double GiamTruTuThien = Convert.ToDouble(sView.Cells[iRow - 1, colCongThuc60_PL05_1 - 1].Value);
                        double GiamTruNhanDao = Convert.ToDouble(sView.Cells[iRow - 1, colCongThuc61_PL05_1 - 1].Value);
                        // Mirror of ct23: ct24 = round(x) when x ≥ 0 and 0 otherwise. For any row,
                        // at most one of ct23 and ct24 is non-zero.
                        sView.Cells[iRow - 1, col_CT24 - 1].Value = ct20 - ctIn21 - GiamTruTuThien - GiamTruNhanDao < 0 ? 0 : Math.Round(ct20 - ctIn21 - GiamTruTuThien - GiamTruNhanDao, 0);
                        GeneralFunctions.UpdateFromSViewToSInfo(sView, iRow, -1, table.RowsInfo, table);
                    }
                }
                else
                {
                    int startRow_Table = table.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        bool ctCheck = Convert.ToBoolean(sView.Cells[startRow_Table + i - 1, col_CT10 - 1].Value);
                        bool ctCheck2 = Convert.ToBoolean(sView.Cells[startRow_Table + i - 1, col_CT11 - 1].Value);
                        // The same reset is applied to every row in the all-rows pass. A double
                        // tick is not settled, and the row is computed like any other ticked row.
                        sView.Cells[startRow_Table + i - 1, col_CT24 - 1].Value = 0;
                        if (ctCheck || ctCheck2)
                        {
                            double ct20 = Convert.ToDouble(sView.Cells[startRow_Table + i - 1, col_CT22 - 1].Value);
                            double ctIn21 = Convert.ToDouble(sView.Cells[startRow_Table + i - 1, col_CT21 - 1].Value);
                            double GiamTruTuThien = Convert.ToDouble(sView.Cells[startRow_Table + i - 1, colCongThuc60_PL05_1 - 1].Value);
                            double GiamTruNhanDao = Convert.ToDouble(sView.Cells[startRow_Table + i - 1, colCongThuc61_PL05_1 - 1].Value);
                            sView.Cells[startRow_Table + i - 1, col_CT24 - 1].Value = ct20 - ctIn21 - GiamTruTuThien - GiamTruNhanDao < 0 ? 0 : Math.Round(ct20 - ctIn21 - GiamTruTuThien - GiamTruNhanDao, 0);
                            GeneralFunctions.UpdateFromSViewToSInfo(sView, startRow_Table + i, -1, table.RowsInfo, table);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void anHienCt25_PL05_1(SheetView sView, HTKKCMCTableInfo table, int iRow = -1)
        {
            try
            {
                // ct25 is editable only while ct24 is at most 50,000. Any larger amount locks it
                // with the extra flag.
                int doLonCT25 = 50000;
                int col_CT24 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct24_PL05_1);
                int col_CT25 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct25_PL05_1);
                if (iRow > 0)
                {
                    // For example, a ct24 of 50,000 leaves ct25 editable and 50,001 locks it. An
                    // empty ct24 converts to 0 and also leaves ct25 editable.
                    double ct24 = Convert.ToDouble(sView.Cells[iRow - 1, col_CT24 - 1].Value);
                    if (ct24 > doLonCT25)
                        GeneralFunctions.LockUnLockCol(sView, iRow, col_CT25, true, true);
                    else
                        GeneralFunctions.LockUnLockCol(sView, iRow, col_CT25, false);
                }
                else
                {
                    int startRow_Table = table.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        double ct24 = Convert.ToDouble(sView.Cells[startRow_Table + i - 1, col_CT24 - 1].Value);
                        if (ct24 > doLonCT25)
                            GeneralFunctions.LockUnLockCol(sView, startRow_Table + i, col_CT25, true, true);
                        else
                            GeneralFunctions.LockUnLockCol(sView, startRow_Table + i, col_CT25, false);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void lockUnlockBang2_PL05_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // The ct04 tick box on the main sheet controls table 2 of appendix 05-1. Ticked means
            // the table is unlocked for entry. Unticked means extra rows are removed (when there
            // is more than one) and the table is locked.
            bool isLock = Convert.ToBoolean(winFpSpread.Sheets[0].Cells[cellCt04_tk[1], cellCt04_tk[0]].Value);
            // Tables[1] is table 1 of sheet 1, the same table that Validate_1 checks only while
            // ct04 is ticked.
            HTKKCMCTableInfo table2 = ToKhaiInfo.SheetInfos[1].Tables[1];
            if (isLock)
                GeneralFunctions.LockUnLockColsInTable(winFpSpread.Sheets[1], table2, GeneralFunctions.getAllColumnsInTable(table2), false, false, false);
            else
            {
                // Data is removed only when the table has more than one row. A single row is left
                // in place and only locked.
                if (table2.RowsValues.Count > 1)
                {
                    GeneralFunctions.RemoveDataOfTable(winFpSpread.Sheets[1],1, ToKhaiInfo.SheetInfos[1]);
                }
                GeneralFunctions.LockUnLockColsInTable(winFpSpread.Sheets[1], table2, GeneralFunctions.getAllColumnsInTable(table2), true, true, false);
            }
                
        }

        public void capNhatCt16_Tk(FpSpread winFpSpread)
        {
            SheetView PTK = winFpSpread.Sheets[0];
            // Copies the result of the formula in column AG of the same row into the ct16 cell.
            // The formula column must be recalculated first, or a stale total is written.
            PTK.Cells[cellCt16_tk[1], cellCt16_tk[0]].Value = PTK.Cells[cellCt16_tk[1],colCongThuc_tk - 1].Value;
        }

        public void capNhatCt31_Tk(FpSpread winFpSpread)
        {
            SheetView PTK = winFpSpread.Sheets[0];
            // Same copy for ct31. Every edit that changes ct23 or ct24, including sheet 05-2
            // edits, calls this so the total stays in step.
            PTK.Cells[cellCt31_tk[1], cellCt31_tk[0]].Value = PTK.Cells[cellCt31_tk[1],colCongThuc_tk - 1].Value;
        }

        public void layCt60_61LenBang1_05_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Wherever both happen, this is called before ct23 and ct24 are computed. It is also
            // called after anything that can change the row count of table 2, because the range
            // text is fixed into each formula when it is written.
            SheetView sView = winFpSpread.Sheets[1];
            HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
            HTKKCMCTableInfo table1 = sheetInfo.Tables[0];
            HTKKCMCTableInfo table3 = sheetInfo.Tables[2];
            int startRow_Table = table1.Location.DataLocationTemplateRowStart;
            int startRow_Table3 = table3.Location.DataLocationTemplateRowStart;

            // The lookup range covers columns E to Y of table 3. It starts one row above table 3's
            // first data row and ends one row past its last row, so the range tracks the row count
            // each time the formulas are rebuilt.
            string colTable = "E" + (startRow_Table3 - 1).ToString() + ":Y" + (startRow_Table3 + table3.RowsValues.Count + 1).ToString();
            // For example, with table 2 starting at sheet row 70 and holding 3 rows, colTable is
            // "E69:Y74". In the range E:Y, the 19th column is W and the 21st is Y, the last column
            // of the range.
            for (int i = 0; i < table1.RowsValues.Count; i++)
            {
                // Table rows from DataLocationTemplateRowStart are 1-based and Cells[] is 0-based,
                // so every cell access in this class subtracts one from both row and column.
                int iRow = startRow_Table + i - 1;
                int iRow_Table = startRow_Table + i;
                // Looks up the employee's column E value in table 3 and returns the 19th column of
                // the range. This is ct60, counted from E. When there is no match, IFERROR turns
                // the #N/A into 0, so ct23 and ct24 can always subtract it.
                sView.Cells[iRow, colCongThuc60_PL05_1 - 1].Formula =
                    "IFERROR(VLOOKUP(E" + iRow_Table + "," + colTable + ",19,0),0)";
                // Same lookup, returning the 21st column of the range (ct61). Formula text uses
                // 1-based sheet rows, which is why iRow_Table is used here and iRow is used for
                // the cell index.
                sView.Cells[iRow, colCongThuc61_PL05_1 - 1].Formula =
                    "IFERROR(VLOOKUP(E" + iRow_Table + "," + colTable + ",21,0),0)";
            }
        }

        public void CellClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView PPL05_3 = winFpSpread.Sheets[3];
                SheetView PPL05_1 = winFpSpread.Sheets[1];
                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[3].Tables[0];
                // Only clicks in the ct08 column of sheet 3 record mstCu, and clicks elsewhere
                // keep the last recorded value. For example, clicking a ct08 that holds A and
                // changing it to B makes CellChange_3 recount B's employee, then A's, and then
                // store B.
                int col_CT8 = GeneralFunctions.GetColFromPath_Dinamic(table, path_ct08_PL05_3);
                
                // Records the id before editing so CellChange_3 can recount the employee
                // it pointed to.
                if (iCol == col_CT8)
                    mstCu = PPL05_3.Cells[(int)iRow - 1, col_CT8 - 1].Text.Trim();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
    
}
