/*
 * Drives a two-sheet FarPoint Spread tax form: a main sheet of mineral rows and an optional
 * appendix sheet of tax office rows. Catalogue loaders read XML or serialized config files into
 * instance caches (dicDMKhoangSanChiTiet, dicDMKhoangSanChiTietTem, _dmKSData). The bind,
 * cell-change, import and price methods look rows up in those caches, so a loader must run first
 * or every lookup misses. AutoBindData_0 and FinishImportXML set codes and lock or unlock the rate
 * column per catalogue entry, while CellChange_0 and CellChange_1 react to one edited cell,
 * refilling dependent columns and recomputing totals. Validate_0 and Validate_1 clear earlier
 * marks, colour failing cells pink for errors or yellow for warnings, and colour each sheet tab by
 * the worst level found; AutoBindData_0 also stores the form in _ToKhaiInfo, which ClearData_1 and
 * Refresh_1 read later.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.IO;
using System.Reflection;
using HTKKDanhmuc;
using HTKKSerializer;

namespace TAX.HTKK.Business
{
    public class Form01TT80Controller
    {
        #region "Khai báo biến"
        Dictionary<string, string> dicDMMo = new Dictionary<string, string>();
        /// <summary>
        /// Catalogue rows keyed by catalogue key, each value being the full field array; filled by
        /// GetDMKhoangSan or GetDMKhoangSanNew and searched by AutoBindData_0, CellChange_0 and
        /// FinishImportXML. Until a loader runs it is empty, so FirstOrDefault yields a default
        /// pair with null Key and Value, which the callers treat as no match.
        /// </summary>
        Dictionary<string, string[]> dicDMKhoangSanChiTiet = new Dictionary<string, string[]>();
        /// <summary>
        /// Cache for GetDMDonVi: once it holds any entry, later calls return it and never reread a
        /// file.
        /// </summary>
        Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();
        /// <summary>
        /// Catalogue key to display name; both catalogue loaders treat a non-empty dictionary as
        /// already loaded and return it at once, so an empty load is retried on the next call.
        /// </summary>
        Dictionary<string, string> dicDMKhoangSanChiTietTem = new Dictionary<string, string>();
        /// <summary>
        /// Catalogue items whose id has been replaced by the composite key built in
        /// GetDMKhoangSanNew; getDonGia and the price range check in Validate_0 search it with
        /// Contains, and GetItemDm_GetDMKhoangSan hands out this same list.
        /// </summary>
        List<CatalogItem> _dmKSData = new List<CatalogItem>();
        /// <summary>
        /// Price file paths gathered across every GetDMKhoangSanNew call that reads a new-format
        /// entry; a path is added only once, and the whole list is passed on to read provincial
        /// prices.
        /// </summary>
        List<string> pathDonGiaTinh = new List<string>();
        Common common = new Common();
        /// <summary>
        /// Relative folder for the mine catalogue file, so File.Exists and Load resolve it against
        /// the process's current directory.
        /// </summary>
        string FOLDER_DM = "..\\InterfaceIni";
        /// <summary>
        /// 1-based row of the last click on sheet 0, written by CellClick_0; the sheet 1
        /// counterpart on the next line is written by CellClick_1.
        /// </summary>
        long rowLastClickSheet0 = 0;
        long rowLastClickSheet1 = 0;
        /// <summary>
        /// Item nodes of the mine catalogue, loaded on the first successful GetDMKhoangSanTuMaMo
        /// call and kept for the life of the controller.
        /// </summary>
        private XmlNodeList nodeListDmMoKhoangSan = null;
        string IS_MO = "mo";
        /// <summary>
        /// Cell id arrays are read as [1] row and [0] column and indexed without subtracting one,
        /// whereas the column constants from ColumnLettersToIndex below are always reduced by one
        /// before indexing.
        /// </summary>
        int[] cellCoPhuLuc = GeneralFunctions.ArrayCellId("AM_11");
        int[] cellCoMaV5 = GeneralFunctions.ArrayCellId("AM_12");
        /// <summary>
        /// Three name and code cell pairs passed together, in this order, to ThayDoiTinhTheoCQT in
        /// AutoBindData_0 and to CheckTinhTheoCQT in Validate_0.
        /// </summary>
        int[] cell09c = GeneralFunctions.ArrayCellId("M_14");
        int[] cell09cMa = GeneralFunctions.ArrayCellId("AK_14");
        int[] cell09b = GeneralFunctions.ArrayCellId("M_16");
        int[] cell09bMa = GeneralFunctions.ArrayCellId("AK_16");
        int[] cell09a = GeneralFunctions.ArrayCellId("M_18");
        int[] cell09aMa = GeneralFunctions.ArrayCellId("AK_18");
        /// <summary>
        /// Appendix column constants: CellChange_1 compares them directly with its 1-based iCol and
        /// subtracts one when indexing cells; AL holds the row type code such as "01" or "02".
        /// </summary>
        int colMaLoai_PL = HTKKFile.ColumnLettersToIndex("AL");
        int colLoai_PL = HTKKFile.ColumnLettersToIndex("F");
        /// <summary>
        /// Cells read as counts by CellChange_1; only the first is compared, against 1, when a row
        /// of type "01" is chosen.
        /// </summary>
        int[] cellCountNoiCoVanPhongDh_PL = GeneralFunctions.ArrayCellId("AL_30");
        int[] cellCountNoiCoLongHoThuyDien_PL = GeneralFunctions.ArrayCellId("AL_32");
        /// <summary>
        /// Name and code column pairs on the appendix: S with X, U with W, Z with AB and AA with
        /// AC; CellChange_1 passes them to the helpers that fill them and locks all eight for type
        /// "02" rows.
        /// </summary>
        int col8_PL = HTKKFile.ColumnLettersToIndex("S");
        int col8Ma_PL = HTKKFile.ColumnLettersToIndex("X");
        int col7_PL = HTKKFile.ColumnLettersToIndex("U");
        int col7Ma_PL = HTKKFile.ColumnLettersToIndex("W");
        int col9Cuc_PL = HTKKFile.ColumnLettersToIndex("Z");
        int col9MaCuc_PL = HTKKFile.ColumnLettersToIndex("AB");
        int col9QuanLy_PL = HTKKFile.ColumnLettersToIndex("AA");
        int col9MaQuanLy_PL = HTKKFile.ColumnLettersToIndex("AC");
        /// <summary>
        /// Header and sub-row column pairs handed to SetLaiDongCon for the appendix, both in
        /// CellChange_1 and after import in FinishImportXML.
        /// </summary>
        int col06Header_PL = HTKKFile.ColumnLettersToIndex("Q");
        int col10Header_PL = HTKKFile.ColumnLettersToIndex("AE");
        int col06DongCon_PL = HTKKFile.ColumnLettersToIndex("AM");
        int col10DongCon_PL = HTKKFile.ColumnLettersToIndex("AN");

        /// <summary>
        /// Appendix amount columns: a change in AE or AF triggers sums of AF and AG into each
        /// table's header row in CellChange_1.
        /// </summary>
        int colCt10_PL = HTKKFile.ColumnLettersToIndex("AE");
        int colCt11_PL = HTKKFile.ColumnLettersToIndex("AF");
        int colCt12_PL = HTKKFile.ColumnLettersToIndex("AG");

        int[] cellCt10Sum = GeneralFunctions.ArrayCellId("AE_48");
        int[] cellCt12Sum = GeneralFunctions.ArrayCellId("AG_48");
        /// <summary>
        /// Form passed to the last AutoBindData_0 call; null until then.
        /// </summary>
        HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        #endregion

        #region "Bind dữ liệu"

        /// <summary>
        /// Hàm Bind dữ liệu và khóa/mở ô theo danh mục khoáng sản cho tờ khai 01/TAIN
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // Stores the form, fills the province and tax office cells from header data, sets the
            // appendix flag, then walks every data row of every sheet 0 table and locks or unlocks
            // its rate cell in AA by the catalogue entry whose code matches column E. If the
            // catalogue has not been loaded, no row matches and every AA cell is locked.
            try
            {
                _ToKhaiInfo = ToKhaiInfo;
                // The header is read again by tax code, and its two tax office codes, rather than
                // the caller's TTinChung, drive the name and code cells set on the next line.
                HTKKCMCTTinChungInfo mTTinChung = GeneralFunctions.GetHeaderInfo(TTinChung.mst,true);
                GeneralFunctions.ThayDoiTinhTheoCQT(mTTinChung.maCQTCapCuc, mTTinChung.maCQTNoiNop, sView, PeriodInfo, cell09c, cell09cMa, cell09b, cell09bMa, cell09a, cell09aMa, null, null, null, true);
                // The appendix flag cell is 1 when the form has a second sheet and 0 otherwise.
                sView.Cells[cellCoPhuLuc[1], cellCoPhuLuc[0]].Value = _ToKhaiInfo.SheetInfos[1] != null ? 1 : 0;
                // Called before the loop, which takes each table's data start row and row count
                // from the same SheetInfos[0].
                GeneralFunctions.fpSpReindexingSheetTemplate(sView, ToKhaiInfo.SheetInfos[0]);
                List<HTKKCMCTableInfo> templateTables = ToKhaiInfo.SheetInfos[0].Tables;
                int codeColIndex = HTKKFile.ColumnLettersToIndex("E");
                int lockColIndex = HTKKFile.ColumnLettersToIndex("AA");
                KeyValuePair<string, string[]> item1 = new KeyValuePair<string, string[]>();
                for (int t = 0; t < templateTables.Count; t++)
                {
                    // DataLocationTemplateRowStart is 1-based, so rStart + x - 1 is the zero-based
                    // grid row of data row x; with rStart 20, row 0 is grid row 19 and row 2 is
                    // grid row 21.
                    int rStart = templateTables[t].Location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rows = templateTables[t].RowsValues;
                    for (int x = 0; x < rows.Count; x++)
                    {
                        // Column E holds the code written by CellChange_0 or FinishImportXML; an
                        // empty or unknown code finds no entry and falls to the locked branch.
                        string valueCol2Ma = sView.Cells[rStart + x - 1, codeColIndex - 1].Text.Trim();
                        // Rows are matched on the catalogue code (index 1) typed in column E.
                        item1 = dicDMKhoangSanChiTiet.FirstOrDefault(x1 => x1.Value.Length > 1 && x1.Value[1].ToString() == valueCol2Ma);
                        // The rate cell in column AA is editable only for items flagged at index 5
                        // or with code 1101; otherwise it is locked and its highlight cleared.
                        if (item1.Value != null && item1.Value.Length > 5 && (item1.Value[5] == "1" || item1.Value[1] == "1101")) //Kiểm tra chi tiết
                        {
                            // An unlocked rate cell has its validation mark removed; a locked one
                            // only loses its background, through RemoveValidateBackGround.
                            sView.Cells[rStart + x - 1, lockColIndex - 1].Locked = false;
                            HTKKFile.RemoveValidate(sView, rStart + x - 1, lockColIndex - 1);
                        }
                        else
                        {
                            sView.Cells[rStart + x - 1, lockColIndex - 1].Locked = true;
                            HTKKFile.RemoveValidateBackGround(sView, rStart + x - 1, lockColIndex - 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under this method's name and rethrown, so the caller still
                // sees the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
        /// <summary>
        /// Binds the appendix sheet by reading the "stt" static cell of its first table and writing
        /// "1" there only when it is blank, so an existing number is kept. It reads SheetInfos[1]
        /// directly, so when the form has no appendix, or no "stt" cell exists, the call throws
        /// after logging.
        /// </summary>
        public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int col1Header = HTKKFile.ColumnLettersToIndex("C");
                int col2 = HTKKFile.ColumnLettersToIndex("J");
                int col2Header = HTKKFile.ColumnLettersToIndex("G");
                int col3Header = HTKKFile.ColumnLettersToIndex("Q");
                int col4DongCon = HTKKFile.ColumnLettersToIndex("U");
                int col11Header = HTKKFile.ColumnLettersToIndex("W");
                int col5Header = HTKKFile.ColumnLettersToIndex("S");
                int col6Header = HTKKFile.ColumnLettersToIndex("X");
                int col7Header = HTKKFile.ColumnLettersToIndex("Z");
                int col8Header = HTKKFile.ColumnLettersToIndex("AB");
                int col9Header = HTKKFile.ColumnLettersToIndex("AA");
                int col10Header = HTKKFile.ColumnLettersToIndex("AC");
                int col12Header = HTKKFile.ColumnLettersToIndex("AE");
                int col13Header = HTKKFile.ColumnLettersToIndex("AF");
                int col14DongCon = HTKKFile.ColumnLettersToIndex("AG");

                HTKKCMCTableInfo templateTable = ToKhaiInfo.SheetInfos[1].Tables[0];
                HTKKCMCCellInfo cellStt = templateTable.Header.StaticCells.FirstOrDefault(x => x.Path == "stt");
                //Set STT
                string stt = sView.Cells[cellStt.CellTemplate.RowIndex - 1, cellStt.CellTemplate.ColIndex - 1].Text.Trim();
                if (string.IsNullOrEmpty(stt))
                    sView.Cells[cellStt.CellTemplate.RowIndex - 1, cellStt.CellTemplate.ColIndex - 1].Text = "1";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public void AutoBindData_3(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {

            }
            catch (Exception ex)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region "Thay đổi giá trị trên lưới"
        /// <summary>
        /// Handles an edit on sheet 0 at the 1-based iRow and iCol. It maps the name chosen in
        /// column G back to a catalogue entry, writes its code to E and its sub-item to AN, and,
        /// when G itself changed, refills unit, price, rate and lock state; it then applies the
        /// exclusive rule between V and AD and recomputes the sheet totals. The catalogue must be
        /// loaded first, since every lookup goes through dicDMKhoangSanChiTiet and _dmKSData.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                //Sheet Hiện hành
                SheetView sView = winFpSpread.Sheets[0];
                List<HTKKCMCTableInfo> tables = ToKhaiInfo.SheetInfos[0].Tables;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                int col1 = HTKKFile.ColumnLettersToIndex("C");
                int col1Header = HTKKFile.ColumnLettersToIndex("AM");
                int col2Header = HTKKFile.ColumnLettersToIndex("G");
                int col2 = HTKKFile.ColumnLettersToIndex("E");
                int col3Header = HTKKFile.ColumnLettersToIndex("P");
                int col5Header = HTKKFile.ColumnLettersToIndex("S");
                int col7Header = HTKKFile.ColumnLettersToIndex("V");
                int col9Header = HTKKFile.ColumnLettersToIndex("AA");
                int col10Header = HTKKFile.ColumnLettersToIndex("AD");
                int col1Ref = HTKKFile.ColumnLettersToIndex("AN");
                int col10Ref = HTKKFile.ColumnLettersToIndex("AO");
                int col4Ref = HTKKFile.ColumnLettersToIndex("AL");
                int col13Ref = HTKKFile.ColumnLettersToIndex("AR");

                int tIndex = -1;
                // Message shown when the chosen mineral has no rate, read from cell E_26 through
                // GetMessage.
                string message = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26"));
                string textCol1 = sView.Cells[(int)iRow - 1, col1Header - 1].Text.Trim();
                // Rows marked "mo" in column AM are skipped entirely.
                if (textCol1 == IS_MO)
                    return;
                tIndex = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);

                double valueCol10 = ConvertHelpers.ConvertToDouble(sView.Cells[(int)iRow - 1, col10Header - 1].Value);
                double valueCol7 = ConvertHelpers.ConvertToDouble(sView.Cells[(int)iRow - 1, col7Header - 1].Value);

                string valueCol2 = sView.Cells[(int)iRow - 1, col2Header - 1].Text.Trim();
                KeyValuePair<string, string[]> item1 = new KeyValuePair<string, string[]>();
                // A direct cast, so it throws InvalidCastException, which is logged and rethrown,
                // when column G is not a combobox cell.
                ComboBoxCellType cType = (ComboBoxCellType)sView.Cells[(int)iRow - 1, col2Header - 1].CellType;
                string[] listItem = cType.Items;
                string[] listItemData = cType.ItemData;
                Dictionary<string, string> item = new Dictionary<string, string>();
                for (int i = 0; i < listItemData.Length; i++)
                {
                    if (!item.ContainsKey(listItemData[i]))
                    {
                        item.Add(listItemData[i], listItem[i]);
                    }
                }
                // The selected display name is mapped back to a catalogue entry by its name at
                // index 2; if two entries share a name, the first one wins.
                item1 = dicDMKhoangSanChiTiet.FirstOrDefault(x => x.Value.Length > 1 && x.Value[2].ToString().Trim() == valueCol2);
                // Key is null when no name matched, so an unknown or empty G leaves E and AN
                // unchanged.
                if (!string.IsNullOrEmpty(item1.Key) && item1.Value.Length > 1)
                {
                    // Index 1 is the code and index 7 the sub-item code; arrays shorter than eight
                    // fields leave AN empty.
                    sView.Cells[(int)iRow - 1, col2 - 1].Text = item1.Value[1];
                    sView.Cells[(int)iRow - 1, col1Ref - 1].Text = item1.Value.Length > 7 ? item1.Value[7] : "";

                }
                // Changing the mineral clears unit, price, rate and the hidden reference rate
                // before they are refilled below.
                if (iCol == col2Header)
                {
                    sView.Cells[(int)iRow - 1, col3Header - 1].Text = "";
                    sView.Cells[(int)iRow - 1, col7Header - 1].Value = 0;
                    sView.Cells[(int)iRow - 1, col9Header - 1].Value = 0;
                    sView.Cells[(int)iRow - 1, col10Ref - 1].Value = 0;
                }
                // Runs only for a G edit with a match; if no entry matched, the cells cleared
                // above stay that way, e.g. choosing a name absent from the catalogue leaves P
                // blank and V, AA and AO at 0.
                if (iCol == col2Header && item1.Key != null && item1.Value.Length > 3)
                {
                    // A zero or non-numeric rate marks the mineral cell as an error and stops,
                    // leaving the cleared cells empty and totals unchanged.
                    if (ConvertHelpers.ConvertToInt(item1.Value[4], 0) == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, col2Header - 1, message, 0);
                        return;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, (int)iRow - 1, col2Header - 1);
                    }
                    // Unit comes from index 3 and price from getDonGia using the composite key,
                    // which is the dictionary key for catalogues built by GetDMKhoangSanNew.
                    sView.Cells[(int)iRow - 1, col3Header - 1].Text = item1.Value[3].ToString();
                    double donGia = getDonGia(item1.Key);
                    sView.Cells[(int)iRow - 1, col7Header - 1].Value = donGia;
                    sView.Cells[(int)iRow - 1, col9Header - 1].Text = item1.Value[4];
                    // The rate is also kept in hidden column AO so it can be restored when the
                    // price column is filled again.
                    sView.Cells[(int)iRow - 1, col10Ref - 1].Text = item1.Value[4];
                    // Same lock rule as AutoBindData_0 and FinishImportXML: an index 5 flag of "1"
                    // or code "1101" leaves the rate editable.
                    if (item1.Value[5] == "1" || item1.Value[1] == "1101")
                        sView.Cells[(int)iRow - 1, col9Header - 1].Locked = false;
                    else
                        sView.Cells[(int)iRow - 1, col9Header - 1].Locked = true;
                    // AL receives the composite key at index 0; Validate_0 later reads AL to find
                    // the item for the price range check.
                    sView.Cells[(int)iRow - 1, col4Ref - 1].Text = item1.Value[0];
                }

                // Called on every sheet 0 edit that passes the "mo" test, with G and AR as its
                // column arguments, before the V and AD rule runs.
                GeneralFunctions.SetLaiDongCon(sView, ToKhaiInfo.SheetInfos[0], 0, (int)iRow, col2Header, col13Ref, 0);
                double cot1 = Convert.ToDouble(sView.Cells[(int)iRow - 1, col10Header - 1].Value);
                double cot7 = Convert.ToDouble(sView.Cells[(int)iRow - 1, col7Header - 1].Value);
                // Columns AD and V are mutually exclusive: entering AD zeros the rate and price;
                // entering V zeros AD and restores the rate from AO.
                if (iCol == col10Header && valueCol10 > 0)
                {
                    // E.g. entering 200 in AD sets AA and V to 0; entering 5000 in V sets AD to 0
                    // and copies AO back into AA, undoing the zeroed rate.
                    sView.Cells[(int)iRow - 1, col9Header - 1].Value = 0;
                    sView.Cells[(int)iRow - 1, col7Header - 1].Value = 0;
                }
                if (iCol == col7Header && valueCol7 > 0)
                {
                    sView.Cells[(int)iRow - 1, col10Header - 1].Value = 0;
                }
                // AO was written above only for a G edit; for a V edit it still holds the rate
                // stored when the mineral was chosen or, after import, the value copied in
                // FinishImportXML.
                var vRef12 = sView.Cells[(int)iRow - 1, col10Ref - 1].Value;
                if (iCol == col7Header && valueCol7 > 0)
                {
                    sView.Cells[(int)iRow - 1, col9Header - 1].Value = vRef12;
                }
                // Totals are recomputed after every change on sheet 0.
                TinhTong48(sView, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Handles an edit on the appendix sheet. A change of type, header or amount columns
        /// rebuilds sub-rows through SetLaiDongCon, and a change in AE or AF re-sums AF and AG into
        /// the table header row. Choosing a type sets or locks the province and tax office cells,
        /// and a change in S refills the tax office cells from the province code in X.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                // Messages are read from fixed rows in column E of the last sheet, which holds the
                // message texts.
                string message = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[28, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                // A negative table index skips the column sums below.
                int tIndex = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                //Nếu thay đổi cột 1 hoặc cột 2 thì cột 4 và cột 5 được sinh lại theo config
                if (iCol == colLoai_PL || iCol == col06Header_PL)
                {
                    // Both row arguments are -1 here, unlike CellChange_0, which passes sheet
                    // index 0 and the edited row.
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, -1, -1, col06Header_PL, col06DongCon_PL, 0);
                }
                if (iCol == colLoai_PL || iCol == col10Header_PL || iCol == colCt11_PL)
                {
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, -1, -1, col10Header_PL, col10DongCon_PL, 0);
                }
                // Rows in column AF and AG are summed into the table header row, one row above the
                // data start.
                if (tIndex >= 0 && (iCol == colCt10_PL || iCol == colCt11_PL))
                {
                    int cellHeaderRowIndex = sInfo.Tables[tIndex].Header.StaticCells[0].CellTemplate.RowIndex;
                    HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[1].Tables[tIndex];
                    int rStart = table.Location.DataLocationTemplateRowStart;
                    // With rStart 30, data starts at grid row 29 and the sums land in grid row 28;
                    // the AF sum written here is the value Validate_1 requires to equal 100.
                    double ctTong10 = GeneralFunctions.CalculateColSumTable(sView, table, colCt11_PL);
                    sView.Cells[rStart - 2, colCt11_PL - 1].Value = ctTong10;
                    double ctTong12 = GeneralFunctions.CalculateColSumTable(sView, table, colCt12_PL);
                    sView.Cells[rStart - 2, colCt12_PL - 1].Value = ctTong12;
                }

                // AL is read from the edited row, while the two counts are read from fixed cells
                // whatever column changed.
                var valueCol4 = sView.Cells[(int)iRow - 1, colMaLoai_PL - 1].Value;
                int countNoi1 = Convert.ToInt32(sView.Cells[cellCountNoiCoVanPhongDh_PL[1], cellCountNoiCoVanPhongDh_PL[0]].Value);
                int countNoi2 = Convert.ToInt32(sView.Cells[cellCountNoiCoLongHoThuyDien_PL[1], cellCountNoiCoLongHoThuyDien_PL[0]].Value);
                if (iCol == colLoai_PL)
                {

                    // Type "01" places the tax office by province; more than one such row in the
                    // appendix is an error.
                    if (valueCol4 != null && valueCol4.ToString().Trim() == "01") //Chi cuc thue theo cqt tinh dynamic
                    {

                        // The row is only marked; the province and tax office cells are still
                        // filled below.
                        if (countNoi1 > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, colLoai_PL - 1, message, 0);
                        }
                        // Fills the row's province columns first, then its tax office columns,
                        // both with false as the last flag.
                        GeneralFunctions.ThayDoiTinhTheoCQTDangBang(sView, sInfo, PeriodInfo, -1, col8_PL, col8Ma_PL, col7_PL, col7Ma_PL, -1, -1, (int)iRow, false);
                        GeneralFunctions.ThayDoiCQTTheoCQTOKyTinhThueDangBang(sView, sInfo, PeriodInfo, -1, col9Cuc_PL, col9MaCuc_PL, col9QuanLy_PL, col9MaQuanLy_PL, (int)iRow, false);
                        // For this tax office code the column S cell stays locked.
                        if (PeriodInfo.maCQTCapCuc == "82500")
                            GeneralFunctions.LockUnLockCol(sView, (int)iRow, col8_PL, false, true);
                    }
                    // Type "02" locks all province and tax office columns for that row.
                    if (valueCol4 != null && valueCol4.ToString().Trim() == "02") //Long ho thuy dien thi chi cuc lock
                    {

                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col8_PL, false, true);
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col8Ma_PL, false, true);
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col7_PL, false, true);
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col7Ma_PL, false, true);
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col9Cuc_PL, false, true);
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col9MaCuc_PL, false, true);
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col9QuanLy_PL, false, true);
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col9MaQuanLy_PL, false, true);
                    }
                }
                if (iCol == col8_PL)
                {
                    // The province code is taken from X, the code partner of S, rather than from
                    // the display text in S.
                    string valueCol8 = sView.Cells[(int)iRow - 1, col8Ma_PL - 1].Text.Trim();
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic(sView, valueCol8, (int)iRow, col9Cuc_PL, col9MaCuc_PL, col9QuanLy_PL, col9MaQuanLy_PL, false);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        #region "Thay đổi giá trị trên lưới"
        /// <summary>
        /// Bắt sự kiện click vào 1 dòng trên lưới để lấy row index
        /// </summary>
        public void CellClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Records the clicked row for later use; unlike the change handlers, both click
            // handlers log and swallow exceptions.
            try
            {
                rowLastClickSheet0 = iRow;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Records the last clicked row on the appendix sheet, with the same error handling as
        /// CellClick_0.
        /// </summary>
        public void CellClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {

            try
            {
                rowLastClickSheet1 = iRow;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion





        #region "Validate"
        /// <summary>
        /// Runs both sheet checks and always returns true, leaving the outcome in cell colours and
        /// tab colours. levelWarning is only read: key 0 gives sheet 0's starting level and key 1
        /// gives sheet 1's, and neither method writes back.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            return true;
        }

        /// <summary>
        /// Checks every data row of every sheet 0 table: it clears earlier marks, then tests for an
        /// empty mineral with amounts, the appendix flag pair, a missing stored rate, duplicate
        /// rows, zero quantity and the price range. It then checks the header cell of 01_TAIN_1
        /// tables and duplicate header values across them; level 2 (pink) is an error and level 1
        /// (yellow) a warning.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int myLevel = 0;
            // Starts from the caller's level and only ever raises it, so a level 2 passed in keeps
            // the tab pink even when every check passes.
            levelWarning.TryGetValue(0, out myLevel);
            try
            {
                //Sheet Hiện hành
                SheetView sView = winFpSpread.Sheets[0];

                int col1 = HTKKFile.ColumnLettersToIndex("C");
                int col3 = HTKKFile.ColumnLettersToIndex("F");
                int col2Ref = HTKKFile.ColumnLettersToIndex("G");
                int col2 = HTKKFile.ColumnLettersToIndex("E");

                int col1Ref = HTKKFile.ColumnLettersToIndex("AL");
                int col3Header = HTKKFile.ColumnLettersToIndex("P");
                int col5Header = HTKKFile.ColumnLettersToIndex("S");
                int col7Header = HTKKFile.ColumnLettersToIndex("V");
                int col9Header = HTKKFile.ColumnLettersToIndex("AA");
                int col10Header = HTKKFile.ColumnLettersToIndex("AD");
                int col13Ref = HTKKFile.ColumnLettersToIndex("AP");
                int valueColREF = HTKKFile.ColumnLettersToIndex("AO");

                // Message texts come from column E of the last sheet at zero-based rows 18, 32,
                // 33, 34 and 25.
                string message = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[18, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string message1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string message2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[33, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string message3 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[34, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string message4 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                //Tinh Theo CQT
                HTKKCMCTTinChungInfo TTinChung_hdr = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // A true result from the tax office check on the name and code cells sets level 2
                // without marking a cell here.
                if (GeneralFunctions.CheckTinhTheoCQT(TTinChung_hdr.maCQTCapCuc, TTinChung_hdr.maCQTNoiNop, sView, PeriodInfo, cell09c, cell09cMa, cell09b, cell09bMa, cell09a, cell09aMa, null, null, null, true, false))
                    myLevel = 2;

                Dictionary<int, int> shareContent = new Dictionary<int, int>();
                List<HTKKCMCTableInfo> tables = ToKhaiInfo.SheetInfos[0].Tables;
                for (int t = 0; t < tables.Count; t++)
                {
                    int rStart = tables[t].Location.DataLocationTemplateRowStart;
                    // Per table, set once any row of a 01_TAIN_1 table has a name, a unit or a
                    // non-zero amount.
                    bool chk = false;
                    List<HTKKCMCRowValue> rows = tables[t].RowsValues;
                    for (int x = 0; x < rows.Count; x++)
                    {

                        // Marks left by earlier runs on G, S, V and AD, and on the table's header
                        // cell, are cleared before the tests below may set them again.
                        HTKKFile.RemoveValidate(sView, rStart + x - 1, col2Ref - 1);
                        HTKKFile.RemoveValidate(sView, rStart + x - 1, col5Header - 1);
                        HTKKFile.RemoveValidate(sView, rStart + x - 1, col7Header - 1);
                        HTKKFile.RemoveValidate(sView, rStart + x - 1, col10Header - 1);
                        HTKKFile.RemoveValidate(sView, rStart - 2, col2Ref - 1);
                        string valueCol2 = sView.Cells[rStart + x - 1, col2Ref - 1].Text.Trim();
                        string valueCol3 = sView.Cells[rStart + x - 1, col3Header - 1].Text.Trim();
                        double valueCol5 = Convert.ToDouble(sView.Cells[rStart + x - 1, col5Header - 1].Value);
                        double valueCol7 = Convert.ToDouble(sView.Cells[rStart + x - 1, col7Header - 1].Value);
                        double valueCol9 = Convert.ToDouble(sView.Cells[rStart + x - 1, col9Header - 1].Value);
                        double valueCol10 = Convert.ToDouble(sView.Cells[rStart + x - 1, col10Header - 1].Value);
                        string valueColRef = sView.Cells[rStart + x - 1, col13Ref - 1].Text.Trim();
                        var valueColRef1 = sView.Cells[rStart + x - 1, valueColREF - 1].Value;

                        if (!chk && tables[t].TableName == "01_TAIN_1")
                        {
                            if (!string.IsNullOrEmpty(valueCol2) || !string.IsNullOrEmpty(valueCol3) || valueCol5 != 0 || valueCol7 != 0 || valueCol9 != 0 || valueCol10 != 0)
                            {
                                chk = true;
                            }
                        }
                        // The appendix flag set without its companion flag marks every row as an
                        // error.
                        int c0 = Convert.ToInt32(sView.Cells[cellCoPhuLuc[1], cellCoPhuLuc[0]].Value);
                        int c1 = Convert.ToInt32(sView.Cells[cellCoMaV5[1], cellCoMaV5[0]].Value);
                        // A row with no mineral in G but a positive quantity, price or AD value is
                        // an error on G.
                        if (string.IsNullOrEmpty(valueCol2) && (valueCol5 > 0 || valueCol7 > 0 || valueCol10 > 0))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rStart + x - 1, col2Ref - 1, message, 0);
                            myLevel = 2;
                        }
                        if (c0 == 1 && c1 == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rStart + x - 1, col2Ref - 1, message1, 0);
                            myLevel = 2;
                        }
                        // A mineral with no stored rate in AO is an error.
                        if (!string.IsNullOrEmpty(valueCol2) && (valueColRef1 == null || (valueColRef1 != null && Convert.ToDouble(valueColRef1) == 0)))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rStart + x - 1, col2Ref - 1, message4, 0);
                            myLevel = 2;
                        }

                        // The duplicate test compares AP, G, V and AD as text against every row of
                        // the same table.
                        if (!string.IsNullOrEmpty(valueCol2))
                        {
                            List<int> ls1 = new List<int>();
                            ls1.Add(col13Ref);
                            ls1.Add(col2Ref);
                            ls1.Add(col7Header);
                            ls1.Add(col10Header);
                            List<string> ls1Val = new List<string>();
                            ls1Val.Add(valueColRef);
                            ls1Val.Add(valueCol2);
                            ls1Val.Add(valueCol7.ToString());
                            ls1Val.Add(valueCol10.ToString());
                            // Rows with the same sub-item, mineral, price and column AD are
                            // duplicates; the count includes the row itself, hence the test for
                            // more than one.
                            List<int> sameValue = GeneralFunctions.GetRowIndexInSViewByCompares(sView, tables[t], ls1, ls1Val);
                            if (sameValue.Count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rStart + x - 1, col2Ref - 1, message2, 0);
                                HTKKFile.SetNodeBackGroundPink(sView, rStart + x - 1, col7Header - 1, message2, 0);
                                HTKKFile.SetNodeBackGroundPink(sView, rStart + x - 1, col10Header - 1, message2, 0);
                                myLevel = 2;
                            }
                        }
                        // A mineral with zero quantity in S is only a warning; level 1 is set
                        // unless level 2 is already reached.
                        if (valueCol5 == 0 && !string.IsNullOrEmpty(valueCol2))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sView, rStart + x - 1, col5Header - 1, message);
                            if (myLevel != 2)
                                myLevel = 1;
                        }
                        // AL carries the composite key written by CellChange_0, which is the form
                        // of the ids stored in _dmKSData.
                        string cellIdPath2 = sView.Cells[rStart + x - 1, col1Ref - 1].Text.Trim();
                        // The price check runs only when a price is entered and AD is zero.
                        if (!HTKKFormater.isNullString(cellIdPath2)
                            && _dmKSData != null && _dmKSData.Count > 0
                                && ConvertHelpers.ToNumber(valueCol10, ".") == 0M && ConvertHelpers.ToNumber(valueCol7, ".") != 0M)
                        {
                            bool chk1 = true;
                            CatalogItem itemDm = _dmKSData.Find(o => o.id.Contains(cellIdPath2));
                            if (itemDm != null)
                            {
                                // The range check needs both bounds present; with either missing,
                                // no price mark is set.
                                if (chk1 && !string.IsNullOrEmpty(itemDm.giatoithieu) && !string.IsNullOrEmpty(itemDm.giatoida))
                                {
                                    // A price below the catalogue minimum less 20% is an error,
                                    // e.g. minimum 100000 allows down to 80000; above the maximum
                                    // is only a warning.
                                    if (ConvertHelpers.ToNumber(valueCol7, ".")
                                        < (ConvertHelpers.ToNumber(itemDm.giatoithieu, ".") - (ConvertHelpers.ToNumber(itemDm.giatoithieu, ".") * 20 / 100)))
                                    {
                                        // The low-price message comes from cell E_24 and the
                                        // high-price message from E_36, both read through
                                        // GetMessage on sheet 0.
                                        HTKKFile.SetNodeBackGroundPink(sView, rStart + x - 1, col7Header - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")), 0);
                                        myLevel = 2;
                                    }
                                    if (ConvertHelpers.ToNumber(valueCol7, ".")
                                         > (ConvertHelpers.ToNumber(itemDm.giatoida, ".")))
                                    {
                                        HTKKFile.SetNodeBackGroundYellow(sView, rStart + x - 1, col7Header - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36")));
                                        if (myLevel != 2)
                                            myLevel = 1;
                                    }
                                }

                            }

                        }
                    }
                    // In table 01_TAIN_1, any filled row requires the header cell two rows above
                    // the data.
                    if (tables[t].TableName == "01_TAIN_1")
                    {
                        // This is the header cell whose mark was cleared at the top of each row
                        // iteration.
                        string valueCol5Table = sView.Cells[rStart - 2, col2Ref - 1].Text.Trim();
                        if (string.IsNullOrEmpty(valueCol5Table) && chk)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rStart - 2, col2Ref - 1, message, 0);
                            myLevel = 2;
                        }
                    }
                }
                //Check trùng Ma Loại khoáng sản
                List<HTKKCMCTableInfo> table = ToKhaiInfo.SheetInfos[0].Tables.Where(x => x.TableName == "01_TAIN_1").ToList();
                List<string> map = new List<string>();
                foreach (HTKKCMCTableInfo HTKKCMCTableInfo in table)
                {
                    int index1 = HTKKCMCTableInfo.Header.StaticCells[0].CellTemplate.RowIndex;
                    string value = sView.Cells[index1 - 1, col2Ref - 1].Text.Trim();
                    // The first occurrence is accepted and each later repeat is marked; empty
                    // values are compared too, so of two tables with blank headers the second is
                    // marked.
                    if (!map.Contains(value))
                        map.Add(value);
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, index1 - 1, col2Ref - 1, message3, 0);
                        myLevel = 2;
                    }
                }
                // Level 2 colours the tab pink, level 1 yellow, otherwise white; level 1 never
                // overrides level 2.
                if (myLevel == 2)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (myLevel == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Checks the appendix: it clears every data and header mark, then for each table tests the
        /// header tax code in Q, the 100 total in AF and the presence of type "01" and "02" rows,
        /// and for each row the required type, name and unlocked columns. Column letters follow the
        /// local names, so col7Header is S and col8Header is X, unlike sheet 0's validator.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int myLevel = 0;
            levelWarning.TryGetValue(1, out myLevel);
            try
            {
                //Sheet Hiện hành
                SheetView sView = winFpSpread.Sheets[1];
                // Without an appendix it returns before colouring, leaving tab 1 as it was.
                if (ToKhaiInfo.SheetInfos[1] == null) return;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];

                int col1 = HTKKFile.ColumnLettersToIndex("F");
                int col1Ref = HTKKFile.ColumnLettersToIndex("AL");
                int col1Header = HTKKFile.ColumnLettersToIndex("C");
                int col2Header = HTKKFile.ColumnLettersToIndex("G");

                int col5Header = HTKKFile.ColumnLettersToIndex("Q");
                int col6Header = HTKKFile.ColumnLettersToIndex("U");
                int col11Header = HTKKFile.ColumnLettersToIndex("W");
                int col7Header = HTKKFile.ColumnLettersToIndex("S");
                int col8Header = HTKKFile.ColumnLettersToIndex("X");
                int col9Header = HTKKFile.ColumnLettersToIndex("Z");
                int col10Header = HTKKFile.ColumnLettersToIndex("AB");
                int col3Header = HTKKFile.ColumnLettersToIndex("AA");
                int col4Header = HTKKFile.ColumnLettersToIndex("AC");
                int col12Header = HTKKFile.ColumnLettersToIndex("AE");
                int col13Header = HTKKFile.ColumnLettersToIndex("AF");
                int col14Header = HTKKFile.ColumnLettersToIndex("AG");

                string message = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[18, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string message2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[12, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string message4 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[27, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string message5 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[31, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string message6 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[30, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string message7 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                //Clear Color
                foreach (HTKKCMCTableInfo HTKKCMCTableInfo in ToKhaiInfo.SheetInfos[1].Tables)
                {
                    HTKKCMCTableInfo table = HTKKCMCTableInfo;
                    int rStart1 = table.Location.DataLocationTemplateRowStart;
                    for (int t1 = 0; t1 < table.RowsValues.Count; t1++)
                    {
                        foreach (HTKKCMCTableCellInfo cell in table.RowsInfo.Cells)
                        {
                            HTKKFile.RemoveValidate(sView, rStart1 + t1 - 1, cell.CellTemplate.ColIndex - 1, true);
                        }
                    }
                    // Header marks are cleared on the row of the second static cell, while the
                    // checks below mark the row of the first static cell.
                    int rStart = table.Header.StaticCells[1].CellTemplate.RowIndex;
                    foreach (HTKKCMCCellInfo cell in table.Header.StaticCells)
                    {
                        HTKKFile.RemoveValidate(sView, rStart - 1, cell.CellTemplate.ColIndex - 1, true);
                    }
                }
                foreach (HTKKCMCTableInfo HTKKCMCTableInfo1 in ToKhaiInfo.SheetInfos[1].Tables)
                {
                    HTKKCMCTableInfo table = HTKKCMCTableInfo1;
                    //Chek nguoi tham phu
                    int cellHeaderRowIndex = table.Header.StaticCells[0].CellTemplate.RowIndex;
                    var value5 = sView.Cells[cellHeaderRowIndex - 1, col5Header - 1].Value;
                    // The else-if chain sets at most one mark on Q: empty first, then a
                    // five-character code checked by CheckMaSoThue5So, then any other length
                    // checked by CheckMaSoThue.
                    if (value5 == null || string.IsNullOrEmpty(value5.ToString().Trim()))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellHeaderRowIndex - 1, col5Header - 1, message, 0);
                        myLevel = 2;
                    }
                    else if (value5 != null && !string.IsNullOrEmpty(value5.ToString().Trim()) && value5.ToString().Trim().Length == 5 && !ValidateBase.CheckMaSoThue5So(value5.ToString().Trim()))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellHeaderRowIndex - 1, col5Header - 1, message2, 0);
                        myLevel = 2;
                    }
                    else if (value5 != null && !string.IsNullOrEmpty(value5.ToString().Trim()) && !ValidateBase.CheckMaSoThue(value5.ToString().Trim()))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellHeaderRowIndex - 1, col5Header - 1, message2, 0);
                        myLevel = 2;
                    }
                    // This is the AF sum written by CellChange_1; e.g. shares of 60 and 40 pass,
                    // while 60 and 30 fail.
                    double value16 = Convert.ToDouble(sView.Cells[cellHeaderRowIndex - 1, col13Header - 1].Value);
                    // The share percentages in column AF must total exactly 100.
                    if (value16 != 100)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellHeaderRowIndex - 1, col13Header - 1, message6, 0);
                        myLevel = 2;
                    }
                    // Each appendix table needs at least two rows, including one of type "01" and
                    // one of type "02".
                    if (table.RowsValues.Count < 2)
                    {
                        // Fewer than two rows is already an error, so the type check runs only for
                        // tables with two or more rows.
                        HTKKFile.SetNodeBackGroundPink(sView, cellHeaderRowIndex - 1, col2Header - 1, message4, 0);
                        myLevel = 2;
                    }
                    else
                    {
                        // table2 holds the rows of type "01" and table1 those of type "02"; either
                        // list being empty marks G in the header.
                        List<int> table2 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, table, colMaLoai_PL, "01");
                        List<int> table1 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, table, colMaLoai_PL, "02");
                        if (table2.Count < 1 || table1.Count < 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cellHeaderRowIndex - 1, col2Header - 1, message4, 0);
                            myLevel = 2;
                        }

                    }
                    //Check detail
                    int rStart = table.Location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rows = table.RowsValues;
                    for (int t = 0; t < rows.Count; t++)
                    {

                        // Each row needs type text in F, a type code in AL and a name in G; U, S,
                        // Z and AA are required only while unlocked, so columns locked for a type
                        // "02" row in CellChange_1 are exempt.
                        string valueLoai = sView.Cells[rStart + t - 1, colLoai_PL - 1].Text.Trim();
                        string valueMaLoai = sView.Cells[rStart + t - 1, colMaLoai_PL - 1].Text.Trim();
                        string value1 = sView.Cells[rStart + t - 1, col1Header - 1].Text.Trim();
                        string value2 = sView.Cells[rStart + t - 1, col2Header - 1].Text.Trim();
                        string value6 = sView.Cells[rStart + t - 1, col6Header - 1].Text.Trim();
                        string value7 = sView.Cells[rStart + t - 1, col7Header - 1].Text.Trim();
                        string value8 = sView.Cells[rStart + t - 1, col8Header - 1].Text.Trim();
                        string value9 = sView.Cells[rStart + t - 1, col9Header - 1].Text.Trim();
                        string value3 = sView.Cells[rStart + t - 1, col3Header - 1].Text.Trim();
                        double value12 = Convert.ToDouble(sView.Cells[rStart + t - 1, col12Header - 1].Value);
                        double value13 = Convert.ToDouble(sView.Cells[rStart + t - 1, col13Header - 1].Value);

                        if (string.IsNullOrEmpty(valueLoai) || string.IsNullOrEmpty(valueMaLoai))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rStart + t - 1, colLoai_PL - 1, message, 0);
                            myLevel = 2;
                        }
                        if (string.IsNullOrEmpty(value2))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rStart + t - 1, col2Header - 1, message, 0);
                            myLevel = 2;
                        }
                        if (string.IsNullOrEmpty(value6) && !sView.Cells[rStart + t - 1, col6Header - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rStart + t - 1, col6Header - 1, message, 0);
                            myLevel = 2;
                        }
                        if (string.IsNullOrEmpty(value7) && !sView.Cells[rStart + t - 1, col7Header - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rStart + t - 1, col7Header - 1, message, 0);
                            myLevel = 2;
                        }
                        // A type "02" row may not repeat the column X value of the first type "01"
                        // row.
                        List<int> checkRows = GeneralFunctions.GetRowIndexInSViewByCompare(sView, table, col1Ref, "01");
                        if (checkRows.Count > 0)
                        {
                            string value2_01 = sView.Cells[checkRows[0] - 1, col8Header - 1].Text.Trim();
                            if (!string.IsNullOrEmpty(value2_01))
                            {
                                List<int> checkList = new List<int>();
                                checkList.Add(col1Ref);
                                checkList.Add(col8Header);
                                List<string> listValue = new List<string>();
                                listValue.Add("02");
                                listValue.Add(value2_01);
                                List<int> sameValue = GeneralFunctions.GetRowIndexInSViewByCompares(sView, table, checkList, listValue);
                                if (sameValue.Count > 0)
                                {
                                    foreach (int t1 in sameValue)
                                    {
                                        int t2 = t1;
                                        // The mark goes on S of each matching "02" row, not on the
                                        // row being iterated.
                                        HTKKFile.SetNodeBackGroundPink(sView, t2 - 1, col7Header - 1, message7, 0);
                                        myLevel = 2;
                                    }
                                }
                            }

                        }
                        if (string.IsNullOrEmpty(value9) && !sView.Cells[rStart + t - 1, col9Header - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rStart + t - 1, col9Header - 1, message, 0);
                            myLevel = 2;
                        }
                        if (string.IsNullOrEmpty(value3) && !sView.Cells[rStart + t - 1, col3Header - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rStart + t - 1, col3Header - 1, message, 0);
                            myLevel = 2;
                        }
                    }
                }
                if (myLevel == 2)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (myLevel == 1)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }




        #endregion

        #region "Lấy dữ liệu danh mục"
        /// <summary>
        /// Returns the children of the mine item whose Value equals maMo and tenMo joined by "###",
        /// mapping first field to second field. It returns null when the file is missing, an empty
        /// dictionary when no item matches, and on any exception whatever had been collected so
        /// far; a repeated first field keeps its first name.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSanTuMaMo(string maMo, string tenMo)
        {
            Dictionary<string, string> dicDMKhoangSanChiTietTem1 = new Dictionary<string, string>();
            try
            {
                String pathFile1 = FOLDER_DM + "\\DM_MO_KHOANG_SAN.xml";
                // The mine node list is loaded once and reused; a missing file returns null and
                // leaves it unloaded so a later call retries.
                if (nodeListDmMoKhoangSan == null)
                {
                    XmlDocument xDoc = new XmlDocument();
                    // A null XmlResolver stops the document from fetching external resources while
                    // loading.
                    xDoc.XmlResolver = null;
                    if (!File.Exists(pathFile1))
                        return null;
                    xDoc.Load(pathFile1);
                    nodeListDmMoKhoangSan = xDoc.GetElementsByTagName("Item");
                }
                // Mine entries are matched on code and name joined by "###", the same separator
                // used inside each Value.
                string valueMo = maMo + "###" + tenMo;
                // An Item without a Value attribute throws here, and the catch returns the empty
                // dictionary.
                XmlNode resultNodeMo = nodeListDmMoKhoangSan.Cast<XmlNode>().FirstOrDefault(n => n.Attributes["Value"].InnerText == valueMo);
                if (resultNodeMo == null)
                    return dicDMKhoangSanChiTietTem1;
                foreach (XmlNode n in resultNodeMo.ChildNodes)
                {
                    string value = n.Attributes["Value"].Value.Trim();
                    // Regex.Split on "###" splits on that literal; a value without the separator
                    // yields one field, so arrList[1] throws and the catch returns the partial
                    // result.
                    string[] arrList = System.Text.RegularExpressions.Regex.Split(value, "###");
                    string valueData = arrList[0];
                    string valueName = arrList[1];
                    if (!dicDMKhoangSanChiTietTem1.ContainsKey(valueData))
                    {
                        dicDMKhoangSanChiTietTem1.Add(valueData, valueName);
                    }
                }
                return dicDMKhoangSanChiTietTem1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return dicDMKhoangSanChiTietTem1;
            }
        }
        /// <summary>
        /// Finds the code of a mineral by mine code and mineral name, reloading the file on every
        /// call. The result is null when the file is missing or either level has no match, and
        /// empty when no dm_mo_khoang_san node exists or reading fails; the mineral's ma attribute
        /// is returned trimmed.
        /// </summary>
        public string GetMaKhoangSan(string maMo, string tenKhoangSan)
        {
            try
            {
                String pathFile1 = FOLDER_DM + "\\DM_MO_KHOANG_SAN.xml";
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                if (!File.Exists(pathFile1))
                    return null;
                xDoc.Load(pathFile1);
                var nodeList = xDoc.GetElementsByTagName("dm_mo_khoang_san");
                foreach (XmlNode node1 in nodeList)
                {
                    // Only the first dm_mo_khoang_san node is searched; every path inside the loop
                    // returns.
                    XmlNode resultNodeMo = node1.ChildNodes.Cast<XmlNode>().FirstOrDefault(n => n.Attributes["ma"].InnerText == maMo);
                    if (resultNodeMo == null)
                        return null;
                    // The second search runs over the matched mine node's children, comparing
                    // their ten attribute with the exact, untrimmed name.
                    XmlNode resultNodeFinal = resultNodeMo.ChildNodes.Cast<XmlNode>().FirstOrDefault(n => n.Attributes["ten"].InnerText == tenKhoangSan);
                    if (resultNodeFinal == null)
                        return null;
                    return resultNodeFinal.Attributes["ma"].Value.Trim();
                }
                return "";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return "";
            }
        }
        /// <summary>
        /// Loads the older catalogue from the Cell nodes of an XML file: field 1 becomes the key,
        /// field 2 the name, and the whole split array the detail. Any error, such as a Cell with
        /// fewer than three fields or a repeated code, logs and returns null, leaving the earlier
        /// dictionaries in place.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSan(string pathFile)
        {
            try
            {
                // Cached once filled; the path argument is ignored afterwards.
                if (dicDMKhoangSanChiTietTem.Count > 0)
                    return dicDMKhoangSanChiTietTem;
                Dictionary<string, string[]> itemData = new Dictionary<string, string[]>();
                Dictionary<string, string> itemText = new Dictionary<string, string>();
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.Load(pathFile);
                XmlNodeList nodeList = xDoc.GetElementsByTagName("Cell");
                foreach (XmlNode node in nodeList)
                {
                    string value = node.Attributes["Value"].Value;
                    string[] arrList = System.Text.RegularExpressions.Regex.Split(value, "###");
                    string valueData = arrList[1];
                    string valueName = arrList[2];
                    // Only active rows (last field "1") enter the catalogue; a duplicate code
                    // throws on Add and the catch returns null.
                    if (arrList[arrList.Length - 1] == "1")
                    {
                        itemText.Add(valueData, valueName);
                        itemData.Add(valueData, arrList);
                    }
                }
                // The shared dictionaries are replaced only after the whole file is read, so a
                // failed load never leaves them half filled.
                dicDMKhoangSanChiTiet = itemData;
                dicDMKhoangSanChiTietTem = itemText;
                return dicDMKhoangSanChiTietTem;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;

            }
        }
        /// <summary>
        /// Loads the mineral catalogue from a list of path entries, each in the new serialized
        /// format or the older XML format, into one item list. Items with provincial prices are
        /// split into one copy per price, items sharing a name are merged for the combobox, and
        /// each survivor becomes an eight-field array under a composite key. The results replace
        /// dicDMKhoangSanChiTiet, dicDMKhoangSanChiTietTem and _dmKSData, and null is returned for
        /// no entries, an unmatched config type or any exception.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSanNew(List<PathDm> pathDms,HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Cached after the first successful load; later calls with other paths or a
                // different period return the old result.
                if (dicDMKhoangSanChiTietTem.Count > 0)
                    return dicDMKhoangSanChiTietTem;
                // _dmKSData is replaced before the input checks, so a call that later returns null
                // does not keep items from an earlier load.
                _dmKSData = new List<CatalogItem>();
                CatalogItem item0;
                List<CatalogItem> itemData0 = new List<CatalogItem>();
                Dictionary<string, string[]> itemData = new Dictionary<string, string[]>();
                Dictionary<string, string> itemText = new Dictionary<string, string>();
                Serializer tmp = new Serializer();
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }
                // Entries are processed in list order, and items from every entry are appended to
                // itemData0 in that order.
                foreach (var entry in pathDms)
                {
                    if (entry == null)
                    {
                        continue;
                    }
                    if (entry.dmNew)
                    {
                        if (entry.pathDonGiaTinh != null && entry.pathDonGiaTinh.Count > 0)
                        {
                            foreach (var p in entry.pathDonGiaTinh)
                            {
                                string pathDMFinded = pathDonGiaTinh.Find(o => o.Equals(p));
                                if (HTKKFormater.isNullString(pathDMFinded))
                                    pathDonGiaTinh.Add(p);
                            }
                        }

                        // The saved data file is preferred when it exists, though the check below
                        // tests only pathDataDm and pathSaveInt.
                        string pathFile = entry.pathSaveDataFile;
                        // Falls back to the install copy of the config when the saved data file is
                        // absent.
                        if (!File.Exists(pathFile))
                            pathFile = entry.pathSaveInt;

                        if (HTKKFormater.isNullString(entry.pathDataDm) || HTKKFormater.isNullString(entry.pathSaveInt))
                        {
                            continue;
                        }
                        string interString = File.ReadAllText(pathFile);
                        // The config and the data are separate files: the config decides which
                        // data type applies and which ids are active.
                        dmconfig interface_ = tmp.Deserialize<dmconfig>(interString);
                        interString = File.ReadAllText(entry.pathDataDm);
                        danhmuc dmdata = tmp.Deserialize<danhmuc>(interString);

                        // An entry whose data has no items, or whose config has no entries, adds
                        // nothing and the loop moves on.
                        if (dmdata != null && dmdata.items.Count > 0 && interface_ != null && interface_.dmcfs.Count > 0)
                        {
                            List<CatalogItem> values = dmdata.items;
                            CatalogConfigEntry dmcf = null;
                            // The first config entry whose type equals the data file's type is
                            // used; later ones of the same type are ignored.
                            foreach (CatalogConfigEntry dmcfItem in interface_.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(dmcfItem.type) && dmcfItem.type.Equals(dmdata.type))
                                {
                                    dmcf = dmcfItem;
                                    break;
                                }
                            }
                            // A data file whose type has no matching config returns null for the
                            // whole load, discarding items already gathered from earlier entries.
                            if (dmcf == null || dmcf.cells == null || dmcf.cells.Count == 0)
                                return null;
                            for (int v = 0; v < values.Count; v++)
                            {
                                CatalogItem valueItem = values[v];
                                item0 = valueItem;
                                // With no active list, every item of the data file is taken.
                                if (HTKKFormater.isNullString(dmcf.active))
                                {
                                    itemData0.Add(valueItem);
                                }
                                else
                                {
                                    // The active list is tilde-delimited, so an id is wrapped in
                                    // "~" to avoid matching a longer id that contains it.
                                    if (dmcf.active.IndexOf("~" + valueItem.id + "~") > -1)
                                    {
                                        itemData0.Add(valueItem);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        string pathFile = entry.pathSaveDataFileOld;
                        if (!File.Exists(pathFile))
                            pathFile = entry.pathSaveIntOld;

                        XmlDocument xDoc = new XmlDocument();
                        xDoc.XmlResolver = null;
                        // Old-format XML is loaded without an existence check on the fallback
                        // path; a missing file throws and the whole call returns null.
                        xDoc.Load(pathFile);
                        XmlNodeList nodeList = xDoc.GetElementsByTagName("Cell");
                        foreach (XmlNode node in nodeList)
                        {
                            string value = node.Attributes["Value"].Value;
                            string[] arrList = System.Text.RegularExpressions.Regex.Split(value, "###");
                            // Only rows whose last "###" field is "1" are taken as active.
                            if (arrList[arrList.Length - 1] == "1")
                            {
                                // Only five fields are copied from the "###" parts; an active row
                                // with fewer than five parts throws and the whole call returns
                                // null.
                                item0 = new CatalogItem();
                                item0.id = arrList[0];
                                item0.ma = arrList[1];
                                item0.ten = arrList[2];
                                item0.dvt = arrList[3];
                                item0.thuesuat = arrList[4];
                                itemData0.Add(item0);
                            }
                        }
                    }

                }
                if(itemData0 !=null && itemData0.Count>0)
                {
                    // Provincial price entries for every gathered price path and the given period;
                    // with none, the list is used as read.
                    List<CatalogItem> lstDmTaiNguyen = GeneralFunctions.getDmTaiNguyenForTinh(pathDonGiaTinh, PeriodInfo);
                    // Changes go to a deep copy while itemData0 is iterated, since removing from
                    // or inserting into a list under foreach would throw; e.g. [A, B, C] with two
                    // prices for B becomes [A, B1, B2, C].
                    List<CatalogItem> lstClone = Serializer.DeepCopy<List<CatalogItem>>(itemData0);
                    if(lstDmTaiNguyen != null && lstDmTaiNguyen.Count > 0)
                    {
                        foreach (CatalogItem iT in itemData0)
                        {
                            // Each catalogue item with matching provincial price entries is
                            // expanded into one copy per price, inserted where the original sat so
                            // list order is kept.
                            List<CatalogItem> dmTaiNguyen =lstDmTaiNguyen.FindAll(obj => obj.id.Equals(iT.id));
                            if (dmTaiNguyen != null && dmTaiNguyen.Count > 0)
                            {
                                CatalogItem oldItem = lstClone.Find(obj => obj.id == iT.id);
                                // The index is read before removal; inserting at oldIndex + i
                                // places the copies back into the same slot in order.
                                int oldIndex = lstClone.FindIndex(obj => obj.id == iT.id);
                                if (oldItem != null)
                                {
                                    // Removal comes before the inserts so the original item is
                                    // replaced by its copies, not kept alongside them.
                                    lstClone.Remove(oldItem);
                                }
                                for (int i = 0; i < dmTaiNguyen.Count; i++)
                                {
                                    CatalogItem addItem = Serializer.DeepCopy<CatalogItem>(iT);
                                    // Each copy keeps the original item's fields and takes only
                                    // the price from the matching entry.
                                    addItem.cqtgia = dmTaiNguyen[i].cqtgia;
                                    lstClone.Insert(oldIndex + i, addItem);
                                }
                            }
                        }
                        // The expanded list replaces itemData0 for the merge step below.
                        itemData0 = Serializer.DeepCopy<List<CatalogItem>>(lstClone);
                    }
                    lstClone = new List<CatalogItem>();
                    foreach (CatalogItem item in itemData0)
                    {
                        CatalogItem itemTemp = Serializer.DeepCopy<CatalogItem>(item);
                        // Items sharing a display name are reduced to one combobox entry; when the
                        // helper returns null, only the first item of that name is kept.
                        List<CatalogItem> dmTaiSanTungLH = itemData0.FindAll(obj => obj.ten.Equals(itemTemp.ten));
                        if (dmTaiSanTungLH != null && dmTaiSanTungLH.Count > 1)
                        {
                            itemTemp = GeneralFunctions.getTaiNguyenForCombobox(itemTemp, dmTaiSanTungLH);
                            if (itemTemp == null)
                            {
                                // Compared by id, so price-expanded copies of the first item,
                                // which share its id, are all kept.
                                if (item.id == dmTaiSanTungLH[0].id)
                                {
                                    lstClone.Add(Serializer.DeepCopy<CatalogItem>(item));
                                }
                            }
                        }
                        // A non-null result from the helper, or any item outside a same-name
                        // group, goes on to the indentation step.
                        if (itemTemp != null)
                        {
                            if(!HTKKFormater.isNullString(itemTemp.level) && HTKKFormater.IsNumber(itemTemp.level))
                            {
                                // A numeric level indents the name by that many spaces so nested
                                // items show as a tree in the combobox.
                                itemTemp.ten = HTKKFile.addSpace(ConvertHelpers.ConvertToInt(itemTemp.level, 0)) + itemTemp.ten; 
                            }
                            lstClone.Add(itemTemp);
                        }
                    }

                    // Each item is deep-copied so changing its id below does not alter lstClone.
                    for (int v = 0; v < lstClone.Count; v++)
                    {
                        CatalogItem valueItem = Serializer.DeepCopy<CatalogItem>(lstClone[v]);

                        // Catalogue row layout consumed elsewhere: [0] composite key, [1] code,
                        // [2] display name, [3] unit, [4] rate, [5] "0" flag, [6] "1" active flag,
                        // [7] sub-item code. Index 5 is always "0" here, so only code "1101"
                        // unlocks the rate cell for items built by this method.
                        string[] data = new string[8] { 
                                valueItem.id + "_" + valueItem.ma + "_" + valueItem.thuesuat +"_" + valueItem.giatoithieu +"_" + valueItem.cqtgia, valueItem.ma,
                                valueItem.ten,valueItem.dvt,valueItem.thuesuat,"0","1",valueItem.matieumuc
                                                        };
                        // The key joins id, code, rate, minimum price and tax-office price with
                        // "_" so the same mineral split per tax office price stays distinct, e.g.
                        // id 12, code 1101, rate 10, min 50000, price 80000 gives
                        // "12_1101_10_50000_80000".
                        string key = valueItem.id + "_" + valueItem.ma + "_" + valueItem.thuesuat +"_" + valueItem.giatoithieu +"_" + valueItem.cqtgia;
                        // The stored id is replaced by the composite key, so later lookups with
                        // Contains on id match against this joined string, not the raw id.
                        valueItem.id = valueItem.id + "_" + valueItem.ma + "_" + valueItem.thuesuat + "_" + valueItem.giatoithieu + "_" + valueItem.cqtgia;
                            // Duplicate composite keys are dropped; the first occurrence wins in
                            // both dictionaries and in _dmKSData.
                            if (!itemData.ContainsKey(key))
                            {
                                // The name stored in both dictionaries is index 2 of the array,
                                // the possibly indented name.
                                string value = data[2];
                                itemText.Add(key, value);
                                itemData.Add(key, data);
                                // Only items added here reach _dmKSData, so its entries match the
                                // dictionary keys one to one.
                                _dmKSData.Add(valueItem);
                            }
                    }
                }

                // Assigned even when no item was gathered; the empty dictionary then makes the
                // next call load again.
                dicDMKhoangSanChiTiet = itemData;
                dicDMKhoangSanChiTietTem = itemText;
                return dicDMKhoangSanChiTietTem;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;

            }
        }
        /// <summary>
        /// Returns the live _dmKSData list, empty until GetDMKhoangSanNew has filled it; its ids
        /// are composite keys, not raw catalogue ids.
        /// </summary>
        public List<CatalogItem> GetItemDm_GetDMKhoangSan()
        {
            return _dmKSData;
        }
        /// <summary>
        /// Reads the value attribute of every Item node into a dictionary keyed "1", "2" and so on.
        /// A node without that attribute throws, logs and returns null, leaving the cache empty so
        /// the next call retries.
        /// </summary>
        public Dictionary<string, string> GetDMDonVi(string pathFile)
        {
            XmlDocument xDoc;
            try
            {
                if (dicDMDonVi.Count > 0)
                    return dicDMDonVi;
                Dictionary<string, string> itemText = new Dictionary<string, string>();
                xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.Load(pathFile);
                XmlNodeList nodeList = xDoc.GetElementsByTagName("Item");
                int index = 0;
                foreach (XmlNode node in nodeList)
                {
                    string value = node.Attributes["value"].Value;
                    // The counter advances before use, so the first unit gets key "1".
                    index++;
                    // Units are keyed by their 1-based position in the file, not by any value
                    // inside it.
                    itemText.Add(index.ToString(), value);
                }
                dicDMDonVi = itemText;
                return itemText;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }

        }
        #endregion

        #region "Methods"
        public void ExportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        /// <summary>
        /// Completes an import: it rebuilds sub-rows of the first sheet 0 table, restores code,
        /// sub-item and rate lock for each row from the catalogue, and copies AA into AO. It then
        /// rebuilds the appendix sub-rows and writes every grid row of both sheets back into the
        /// form model. Column names differ from CellChange_0: col13Ref is AN, col1Ref is AA and
        /// col4Ref is AR.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                int col2Ref = HTKKFile.ColumnLettersToIndex("G");
                int col2 = HTKKFile.ColumnLettersToIndex("E");
                int col13Ref = HTKKFile.ColumnLettersToIndex("AN");
                int col1Ref = HTKKFile.ColumnLettersToIndex("AA");
                int ref1 = HTKKFile.ColumnLettersToIndex("AO");
                int col4Ref = HTKKFile.ColumnLettersToIndex("AR");
                SheetView sheet1 = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheet1Info = ToKhaiInfo.SheetInfos[0];
                List<HTKKCMCTableInfo> tables1 = sheet1Info.Tables;
                // Sheets[1] is taken even without an appendix; only its use below is guarded by
                // the null check.
                SheetView sheet2 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheet2Info = ToKhaiInfo.SheetInfos[1];
                // Sub-rows are rebuilt only for the first table on sheet 0.
                int rStart = tables1[0].Location.DataLocationTemplateRowStart;
                for (int i = 0; i < tables1[0].RowsValues.Count; i++)
                {
                    // rStart + i is 1-based, the same row convention CellChange_0 passes, with G
                    // and AR as the columns.
                    GeneralFunctions.SetLaiDongCon(sheet1, ToKhaiInfo.SheetInfos[0], 0, rStart + i, col2Ref, col4Ref, 0);
                }
                foreach (HTKKCMCTableInfo HTKKCMCTableInfo in tables1)
                {
                    HTKKCMCTableInfo table = HTKKCMCTableInfo;
                    int rStart1 = table.Location.DataLocationTemplateRowStart;
                    for (int t1 = 0; t1 < table.RowsValues.Count; t1++)
                    {
                        object mSoKS = sheet1.Cells[rStart1 + t1 - 1, col2Ref - 1].Value;
                        if (mSoKS != null)
                        {
                            // Both sides are trimmed, so the spaces added to leveled names in
                            // GetDMKhoangSanNew do not block the match; the same trimming applies
                            // in CellChange_0.
                            KeyValuePair<string, string[]> item1 = dicDMKhoangSanChiTiet.FirstOrDefault(x => x.Value.Length > 1 && x.Value[2].ToString().Trim() == mSoKS.ToString().Trim());
                            if (!string.IsNullOrEmpty(item1.Key) && item1.Value.Length > 1)
                            {
                                sheet1.Cells[rStart1 + t1 - 1, col2 - 1].Text = item1.Value[1];
                                sheet1.Cells[rStart1 + t1 - 1, col13Ref - 1].Text = item1.Value.Length > 7 ? item1.Value[7] : "";
                                // Same lock rule as AutoBindData_0, applied to AA.
                                if (item1.Value[5] == "1" || item1.Value[1] == "1101")
                                {
                                    sheet1.Cells[rStart1 + t1 - 1, col1Ref - 1].Locked = false;
                                    HTKKFile.RemoveValidate(sheet1, rStart1 + t1 - 1, col1Ref - 1);
                                }
                                else
                                {
                                    sheet1.Cells[rStart1 + t1 - 1, col1Ref - 1].Locked = true;
                                    HTKKFile.RemoveValidateBackGround(sheet1, rStart1 + t1 - 1, col1Ref - 1);

                                }
                            }
                        }
                    }
                }
                for (int i = 0; i < tables1.Count; i++)
                {
                    // Runs for every row of every table, so rows with no mineral copy their AA
                    // value, empty or zero, as well.
                    int rStart1 = tables1[i].Location.DataLocationTemplateRowStart;
                    for (int t1 = 0; t1 < tables1[i].RowsValues.Count; t1++)
                    {
                        // After import, the hidden reference column AO is copied from AA so later
                        // price entry can restore the rate.
                        sheet1.Cells[rStart1 + t1 - 1, ref1 - 1].Value = sheet1.Cells[rStart1 + t1 - 1, col1Ref - 1].Value;
                    }
                }
                if (sheet2Info != null)
                {
                    // Appendix sub-rows are rebuilt for both column pairs, the same calls
                    // CellChange_1 makes on a type or amount edit.
                    GeneralFunctions.SetLaiDongCon(sheet2, sheet2Info, -1, -1, col06Header_PL, col06DongCon_PL, 0);
                    GeneralFunctions.SetLaiDongCon(sheet2, sheet2Info, -1, -1, col10Header_PL, col10DongCon_PL, 0);
                }
                foreach (HTKKCMCTableInfo HTKKCMCTableInfo in tables1)
                {
                    HTKKCMCTableInfo table = HTKKCMCTableInfo;
                    int rStart1 = table.Location.DataLocationTemplateRowStart;
                    // Grid values are written back into the form model so the imported state is
                    // what gets saved.
                    for (int t1 = 0; t1 < table.RowsValues.Count; t1++)
                        GeneralFunctions.UpdateFromSViewToSInfo(sheet1, rStart1 + t1, -1, table.RowsInfo, table);
                }
                if (sheet2Info != null)
                {
                    foreach (HTKKCMCTableInfo HTKKCMCTableInfo2 in sheet2Info.Tables)
                    {
                        HTKKCMCTableInfo table = HTKKCMCTableInfo2;
                        int rStart1 = table.Location.DataLocationTemplateRowStart;
                        for (int t1 = 0; t1 < table.RowsValues.Count; t1++)
                            GeneralFunctions.UpdateFromSViewToSInfo(sheet2, rStart1 + t1, -1, table.RowsInfo, table);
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
        /// Returns the tax office price of the first _dmKSData item whose composite id contains ma.
        /// It returns 0 when ma is empty, the list is empty, nothing matches or the price is not
        /// positive; conversion errors are logged and rethrown.
        /// </summary>
        public double getDonGia(string ma)
        {
            double res = 0;
            try
            {
                if (!HTKKFormater.isNullString(ma) &&
                        _dmKSData != null && _dmKSData.Count > 0)
                {
                    // Matched by Contains on the composite id, so a short code can match an
                    // unintended longer entry; the first hit wins.
                    CatalogItem itemDm = _dmKSData.Find(x => x.id.Contains(ma));
                    if (itemDm != null)
                    {
                        // Only a positive tax office price is used; otherwise the price stays 0.
                        if (ConvertHelpers.ToNumber(itemDm.cqtgia, ".") > 0)
                        {
                            // The price text is parsed with "." passed to ToNumber as the
                            // separator, then turned into a double.
                            res = ConvertHelpers.ConvertToDouble1(ConvertHelpers.ToNumber(itemDm.cqtgia, "."));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
            return res;
        }

        public void TinhTong48(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            int col7Header = HTKKFile.ColumnLettersToIndex("S");//Tổng sản lượng
            int col13Ref = HTKKFile.ColumnLettersToIndex("AG");//Tổng số thuế phải nộp
            string path4 = @"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/BangChiTietTNguyen/tongSanLuong";
            string path8 = @"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/BangChiTietTNguyen/tongThuePhaiNop";


            // The two total cells are located by path in the form model rather than by fixed
            // address, so moving them in the template needs no change here.
            HTKKCMCCellInfo cell1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path4));
            HTKKCMCCellInfo cell2 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path8));
            double col7HeaderS = 0;
            double col13RefS = 0;
            List<HTKKCMCTableInfo> tables = ToKhaiInfo.SheetInfos[0].Tables;
            foreach (HTKKCMCTableInfo table in tables)
            {
                int rStart = table.Location.DataLocationTemplateRowStart;
                for (int t = 0; t < table.RowsValues.Count; t++)
                {
                    // Sums column S and column AG over all rows of every table on sheet 0.
                    var value41 = Convert.ToDouble(sView.Cells[rStart + t - 1, col7Header - 1].Value);
                    col7HeaderS = col7HeaderS + value41;
                    var value812 = Convert.ToDouble(sView.Cells[rStart + t - 1, col13Ref - 1].Value);
                    col13RefS = col13RefS + value812;
                }
            }
            // Throws if the form lacks either total cell path.
            sView.Cells[cell1.CellTemplate.RowIndex - 1, cell1.CellTemplate.ColIndex - 1].Value = col7HeaderS;
            sView.Cells[cell2.CellTemplate.RowIndex - 1, cell2.CellTemplate.ColIndex - 1].Value = col13RefS;
        }
        /// <summary>
        /// Resets the appendix flag on sheet 0 from the form stored in _ToKhaiInfo; errors,
        /// including a call before any bind, are logged and swallowed.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Reads the form stored at bind time, not the argument, so it needs a prior bind.
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc[1], cellCoPhuLuc[0]].Value = _ToKhaiInfo.SheetInfos[1] != null ? 1 : 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Performs the same appendix flag reset as ClearData_1 and swallows errors the same way.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc[1], cellCoPhuLuc[0]].Value = _ToKhaiInfo.SheetInfos[1] != null ? 1 : 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #region Tự lock những cell đã chọn chi cuc
        /// <summary>
        /// Tự lock những cell đã chọn chi cuc
        /// </summary>
        public void LockCell(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Sets the lock state of column S on every row of the appendix table 01_1_TAIN_1
            // according to its type code in AL; other tables are left alone.
            HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
            // Without an appendix there is nothing to lock.
            if (sInfo == null)
                return;
            foreach (HTKKCMCTableInfo table in sInfo.Tables)
            {
                if (table.TableName == "01_1_TAIN_1")
                {
                    int rStart = table.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        // In 01_1_TAIN_1, column S is locked on "01" rows and unlocked on all
                        // others.
                        if (sView.Cells[rStart + i - 1, colMaLoai_PL - 1].Text.Trim() == "01")
                        {
                            GeneralFunctions.LockUnLockCol(sView, rStart + i, col8_PL, true, false);
                        }
                        else
                            GeneralFunctions.LockUnLockCol(sView, rStart + i, col8_PL, false, false);
                    }
                }
            }
        }
        #endregion
        #endregion
    }
}
