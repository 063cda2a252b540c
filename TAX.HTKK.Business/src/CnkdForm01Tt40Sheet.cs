/*
 * Runs a multi-sheet tax declaration grid built on FarPoint Spread. Sheet 0 is the main form,
 * sheets 1 to 3 are optional sheets whose presence the code tests through null entries in
 * ToKhaiInfo.SheetInfos, and the last sheet supplies message text. The public methods are
 * per-event, per-sheet hooks (bind, edit, change, validate, refresh, clear, import, button) that
 * read and write cells by template address, shifting addresses below table 0 by the rows that
 * table has gained. Catalog loaders parse XML or JSON files into dictionaries cached in fields,
 * and the edit handlers look up the text a user picked to fill neighbouring columns. Validators
 * clear earlier marks, colour failing cells pink with a message and recolour the sheet tab.
 * PreBindData and AutoBindData_0 should run first, because later calls read the period and header
 * they store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Xml;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using HTKKSerializer;
using FarPoint.Win;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// One instance carries state between calls: catalog caches, the period and header saved during
    /// binding, and the lists of catalog items. The fields at the end hold cell addresses from
    /// GeneralFunctions.ArrayCellId, whose row and column parts are used directly as zero-based
    /// Cells indexes. Cells that lie below table 0 on sheet 0 are addressed at their template
    /// position plus Tables[0].RowsValues.Count - 1, so they follow the rows that table has gained.
    /// ct04, ct07 and the B_ flag cells are read without that offset.
    /// </summary>
    public class CnkdForm01Tt40Sheet
    {
        /// <summary>
        /// Saves only the year and period type, into namKK and kieuKyKK. The old-format branches of
        /// GetDMKhoangSanNew and GetDMKSBVMTNew read them to drop rows when the year is "2019" and
        /// the type is "Y". If this never runs, both fields stay empty and that skip never happens.
        /// A failure such as a null PeriodInfo is logged and swallowed.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                namKK = PeriodInfo.Nam;
                kieuKyKK = PeriodInfo.KieuKy;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Bind step for sheet 0. It keeps HeaderInfo and PeriodInfo in fields for later handlers,
        /// fills the agent and tax-office cells of row 36, and refreshes the flag that records
        /// whether sheet 1 exists. It then applies the period rules to the six filing-type check
        /// boxes, applies the matching lock and default pattern, re-checks that the ticked boxes
        /// agree with the attached sheets, and records whether sheet 3 exists. Any exception is
        /// logged and the remaining steps are skipped.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // These fields must be set before ThayDoiCacHinhThucKeKhai runs with isDefault
                // true, because it dereferences _HeaderInfo. Refresh_1 and Refresh_2 also pass
                // _PeriodInfo later.
                _HeaderInfo = HeaderInfo;
                _PeriodInfo = PeriodInfo;
                // Seeds the rate table only for the period whose month is "07" and year is "2022".
                // The Count check stops a second bind from calling Add with the same keys, which
                // would throw ArgumentException and abort the rest of this method.
                if (PeriodInfo.Thang == "07" && PeriodInfo.Nam == "2022" && _dicMucThue.Count == 0)
                {
                    _dicMucThue.Add("020201", new System.Collections.Generic.List<double>() { 2000, 1000 });
                    _dicMucThue.Add("020202", new System.Collections.Generic.List<double>() { 1000, 500 });
                    _dicMucThue.Add("020203", new System.Collections.Generic.List<double>() { 300, 300 });
                    _dicMucThue.Add("020205", new System.Collections.Generic.List<double>() { 1500, 1000 });
                    _dicMucThue.Add("020206", new System.Collections.Generic.List<double>() { 2000, 1000 });
                    _dicMucThue.Add("020207", new System.Collections.Generic.List<double>() { 1000, 300 });
                    _dicMucThue.Add("020208", new System.Collections.Generic.List<double>() { 1000, 300 });
                    _dicMucThue.Add("020209", new System.Collections.Generic.List<double>() { 1000, 300 });
                }
                // rowTem36 and the col fields are one-based numbers, hence the - 1 before indexing
                // Cells.
                sView.Cells[rowTem36 - 1, colTCKhaiThay - 1].Text = PeriodInfo.ToChucKhaiThay;
                CheckPhuLuc(sView.FpSpread, ToKhaiInfo);
                // The office name and code are written only when column AC is blank and a managing
                // office code exists, so a value already present in the cell is kept.
                if (string.IsNullOrEmpty(sView.Cells[rowTem36 - 1, colAC - 1].Text.Trim()) && !string.IsNullOrEmpty(PeriodInfo.maCQTQuanLy))
                {
                    sView.Cells[rowTem36 - 1, colAC - 1].Text = PeriodInfo.tenCQTQuanLy;
                    sView.Cells[rowTem36 - 1, colAD - 1].Text = PeriodInfo.maCQTQuanLy;
                }

                // Only the emptiness of these two cells matters here. An empty cell is taken to
                // mean the form has not been filled yet, and it turns on the defaulting path in
                // the two calls below.
                string txtCt04 = sView.Cells[ct04[HTKKConst.CONST_ROW_ID_TEMPLATE], ct04[HTKKConst.CONST_COL_ID_TEMPLATE]].Text.Trim();
                string ctKhaiThay = sView.Cells[ct22[HTKKConst.CONST_ROW_ID_TEMPLATE], ct22[HTKKConst.CONST_COL_ID_TEMPLATE]].Text.Trim();
                bool notHaveValue;
                // When the TCCNKhaiNopThay box is ticked, emptiness of the ct22 cell decides the
                // default. Otherwise emptiness of ct04 decides it. The same two calls follow in
                // both branches, and only the flag they receive differs.
                if (Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[HTKKConst.CONST_ROW_ID_TEMPLATE], TCCNKhaiNopThay[HTKKConst.CONST_COL_ID_TEMPLATE]].Value))
                {
                    notHaveValue = (string.IsNullOrEmpty(ctKhaiThay) ? true : false);
                    RangBuocKyTinhThueHinhThucKeKhai(sView, PeriodInfo, notHaveValue);
                    ThayDoiCacHinhThucKeKhai(sView, ToKhaiInfo, PeriodInfo, notHaveValue);
                }
                else
                {
                    notHaveValue = (string.IsNullOrEmpty(txtCt04) ? true : false);
                    RangBuocKyTinhThueHinhThucKeKhai(sView, PeriodInfo, notHaveValue);
                    ThayDoiCacHinhThucKeKhai(sView, ToKhaiInfo, PeriodInfo, notHaveValue);
                }

                // The return value is ignored here. The call is made for its side effect of
                // marking the check boxes pink when the chosen filing type does not fit the
                // attached sheets.
                CheckChonPhuLucVaHinhThucKhongThoaMan(sView, PeriodInfo, ToKhaiInfo);
                // AC_48 holds 1 when sheet info 3 exists and 0 otherwise. Refresh_3 and
                // ClearData_3 write the same value.
                sView.Cells[cellPhuLuc01_3[HTKKConst.CONST_ROW_ID_TEMPLATE], cellPhuLuc01_3[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = (ToKhaiInfo.SheetInfos[3] == null) ? 0 : 1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Bind step for sheet 1. It only rewrites the AE_36 flag on sheet 0 so that it reflects
        /// whether sheet info 1 exists.
        /// </summary>
        public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                CheckPhuLuc(sView.FpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void AutoBindData_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        void SetFormula(SheetView sView)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        void ResetFormula(SheetView sViewTK)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Edit handler for sheet 0. iRow and iCol are one-based, so every Cells access subtracts
        /// one. Column AC of the row holds a type code ("ttdb", "tain1", "bvmt" or "tain2"), and
        /// the code picks a catalog by it. The text picked in column C is looked up in that
        /// catalog, and the matching row array fills the neighbouring cells. Each branch tests the
        /// column again, so several branches can run for one edit. An exception stops the handler
        /// and is only logged.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                int iCT1 = HTKKFile.ColumnLettersToIndex("F");
                int iCT2_1 = HTKKFile.ColumnLettersToIndex("E");

                //Tên ngành nghề kinh doanh
                int colNganhNgheKD = HTKKFile.ColumnLettersToIndex("C");
                int colDonGia = HTKKFile.ColumnLettersToIndex("Q");
                int colMaTTDB = HTKKFile.ColumnLettersToIndex("AC");
                int colMaBVMT = HTKKFile.ColumnLettersToIndex("AB");
                int colCT07 = HTKKFile.ColumnLettersToIndex("K");
                int colCT09 = HTKKFile.ColumnLettersToIndex("M");
                int colCT17 = HTKKFile.ColumnLettersToIndex("U");
                //Tên khoáng sản
                int colTenKS = HTKKFile.ColumnLettersToIndex("H");
                int colDVTKS = HTKKFile.ColumnLettersToIndex("J");
                int colCtKhaiThay = HTKKFile.ColumnLettersToIndex("W");
                //Tên mức thuế TTĐB
                int colTenMucThueTTDB = HTKKFile.ColumnLettersToIndex("AD");
                int col29 = HTKKFile.ColumnLettersToIndex("AE");
                // An edit in column F looks the text up in dicDMNganhNgheKD with the indexer. Text
                // that is not a key throws KeyNotFoundException, which is logged, and the row is
                // left as it was. Element 0 of the entry, the id field GetDMNganhNgheKD stored,
                // goes into AC. That is the column the later branches compare with type codes.
                if (iCol == iCT1)
                {
                    string[] RowItem_NganhNgheKD = dicDMNganhNgheKD[sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                    if (RowItem_NganhNgheKD.Length > 1)
                    {
                        sView.Cells[(int)iRow - 1, colMaTTDB - 1].Text = RowItem_NganhNgheKD[0];
                    }
                }
                // For "ttdb" rows, the C text must match a display name built by a
                // GetDMThueTieuThuDB loader, which includes the rate in brackets. With TryGetValue
                // an unknown name leaves the row unchanged. Element 1 goes to K and AB, element 3
                // to M, element 4 to U as a number, and AE gets the sub-item code that
                // GetMaTieuMucByMaHH returns for element 1 with "TTDB".
                if (iCol == colNganhNgheKD)
                {
                    //Mã THUẾ TTĐB
                    if (sView.Cells[(int)iRow - 1, colMaTTDB - 1].Text.Trim() == "ttdb")
                    {
                        string[] RowItem_DB;
                        if (dicDMThueDB.TryGetValue(sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out RowItem_DB) && RowItem_DB.Length > 3)
                        {
                            sView.Cells[(int)iRow - 1, colCT07 - 1].Value = RowItem_DB[1];
                            //dvt
                            sView.Cells[(int)iRow - 1, colCT09 - 1].Value = RowItem_DB[3];
                            //Thue
                            sView.Cells[(int)iRow - 1, colCT17 - 1].Value = ConvertHelpers.ConvertToDouble(RowItem_DB[4]);
                            sView.Cells[(int)iRow - 1, colMaBVMT - 1].Value = RowItem_DB[1];
                            string maTM = GeneralFunctions.GetMaTieuMucByMaHH(RowItem_DB[1], "TTDB");
                            sView.Cells[(int)iRow - 1, col29 - 1].Value = maTM;
                        }
                    }

                }
                if (iCol == colNganhNgheKD)
                {
                    // For "tain1" rows, any earlier mark on C and the tab colour are reset first,
                    // then every dicDMKhoangSan entry is scanned. Element 2 of each entry is
                    // trimmed but the typed text is not, so text with a leading or trailing space
                    // finds no match. If several entries share the name, each match rewrites the
                    // row and the last one wins.
                    if (sView.Cells[(int)iRow - 1, colMaTTDB - 1].Text.Trim() == "tain1")
                    {
                        winFpSpread.TabStrip[0].BackColor = Color.White;
                        HTKKFile.RemoveValidate(sView, (int)iRow - 1, colNganhNgheKD - 1);
                        string _valNN = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;

                        foreach (KeyValuePair<string, string[]> itemDM in dicDMKhoangSan)
                        {
                            string[] RowItem_Ns = itemDM.Value;
                            if (RowItem_Ns[2].Trim().Equals(_valNN))
                            {
                                if (RowItem_Ns.Length > 3)
                                {
                                    if (RowItem_Ns.Length > 2)
                                    {
                                        // A match whose rate, element 4, converts to 0 is marked
                                        // pink with the E_36 message and turns the tab pink, but
                                        // the row is still filled from it.
                                        if (ConvertHelpers.ConvertToInt(RowItem_Ns[4], 0) == 0)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, colNganhNgheKD - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36")));
                                            winFpSpread.TabStrip[0].BackColor = Color.Pink;
                                        }
                                        // With GetDMKhoangSanNew rows ({key, ma, ten, dvt,
                                        // thuesuat, "0", "1", matieumuc}), H, AB and AD get ma, J
                                        // gets dvt and U gets the rate. AE gets matieumuc only
                                        // when the row has exactly eight elements, otherwise an
                                        // empty string.
                                        sView.Cells[(int)iRow - 1, colTenKS - 1].Value = RowItem_Ns[1];
                                        sView.Cells[(int)iRow - 1, colDVTKS - 1].Value = RowItem_Ns[3];
                                        //Thue
                                        sView.Cells[(int)iRow - 1, colCT17 - 1].Value = ConvertHelpers.ConvertToDouble(RowItem_Ns[4]);
                                        sView.Cells[(int)iRow - 1, colMaBVMT - 1].Value = RowItem_Ns[1];
                                        sView.Cells[(int)iRow - 1, colTenMucThueTTDB - 1].Value = RowItem_Ns[1];
                                        sView.Cells[(int)iRow - 1, col29 - 1].Value = (RowItem_Ns.Length == 8 ? RowItem_Ns[7] : "");
                                        // The entry key is passed to getDonGia. GetDMKhoangSanNew
                                        // keys entries by the same composite string it writes into
                                        // the ids of _dmKSData, so the lookup can match. Without a
                                        // positive cqtgia the price written to Q is 0.
                                        double price = getDonGia(itemDM.Key);
                                        sView.Cells[(int)iRow - 1, colDonGia - 1].Value = price;
                                    }
                                }
                            }
                        }
                    }
                }
                // For "bvmt" rows the catalog is dicDMThueBVMT, keyed by display name. Its arrays
                // come from GetDMThueBVMT with the id at element 0 and the name at element 1.
                // Element 3 is written to Q through Text rather than Value, so the cell parses it
                // the way typed input would be parsed.
                if (iCol == colNganhNgheKD)
                {
                    //Mã BVMT
                    if (sView.Cells[(int)iRow - 1, colMaTTDB - 1].Text.Trim() == "bvmt")
                    {
                        string[] RowItem_DB;
                        if (dicDMThueBVMT.TryGetValue(sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out RowItem_DB) && RowItem_DB.Length > 1)
                        {
                            sView.Cells[(int)iRow - 1, colTenKS - 1].Value = RowItem_DB[0];
                            sView.Cells[(int)iRow - 1, colDVTKS - 1].Value = RowItem_DB[2];
                            sView.Cells[(int)iRow - 1, colDonGia - 1].Text = RowItem_DB[3];

                            sView.Cells[(int)iRow - 1, colMaBVMT - 1].Value = RowItem_DB[0];
                            sView.Cells[(int)iRow - 1, colTenMucThueTTDB - 1].Value = RowItem_DB[0];
                            string maTM = GeneralFunctions.GetMaTieuMucByMaHH(RowItem_DB[0], "BVMT");
                            sView.Cells[(int)iRow - 1, col29 - 1].Value = maTM;
                        }
                    }
                }
                //Thu phi bao ve moi truong trong san xuat khai thac khoang san
                if (iCol == colNganhNgheKD)
                {
                    // For "tain2" rows the catalog is chosen by the period variable IS_DM_MOI. "1"
                    // selects dicDMKSBVMT, filled by GetDMKSBVMTNew. Any other value, or a missing
                    // key or dictionary, selects dicDMKhoangSan.
                    if (sView.Cells[(int)iRow - 1, colMaTTDB - 1].Text.Trim() == "tain2")
                    {
                        var tokhai = ToKhaiInfo.SheetInfos[0];
                        var table = tokhai.Tables[4];
                        var rowsInfo = table.RowsInfo;
                        var cellsInfo = rowsInfo.Cells.Find(obj => obj.Path.Equals("ct2_ten"));
                        var dmoi = false;
                        if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count() > 0 && PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                        {
                            var isMoi = PeriodInfo.dicVar["IS_DM_MOI"].ToString();
                            if (isMoi == "1") dmoi = true;
                        }
                        // TryGetValue leaves RowItem_DB null when the text is not a key, which the
                        // null test below handles. Unlike "tain1", this branch writes neither the
                        // rate in U nor the price in Q.
                        string[] RowItem_DB;
                        if (dmoi)
                        {
                            dicDMKSBVMT.TryGetValue(sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out RowItem_DB);
                        } else
                        {
                            dicDMKhoangSan.TryGetValue(sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out RowItem_DB);
                        }
                        
                        if (RowItem_DB != null && RowItem_DB.Length > 2)
                        {
                            sView.Cells[(int)iRow - 1, colTenKS - 1].Value = RowItem_DB[1];
                            sView.Cells[(int)iRow - 1, colDVTKS - 1].Value = RowItem_DB[3];
                            sView.Cells[(int)iRow - 1, colMaBVMT - 1].Value = RowItem_DB[1];
                            sView.Cells[(int)iRow - 1, colTenMucThueTTDB - 1].Value = RowItem_DB[1];
                            // The sub-item code comes from GeneralFunctions.GetMaTieuMucByMaHH
                            // with the "PBVMT" group. FinishImportXML uses the same group for
                            // "tain2" rows.
                            string maTM = GeneralFunctions.GetMaTieuMucByMaHH(RowItem_DB[1], "PBVMT");
                            sView.Cells[(int)iRow - 1, col29 - 1].Value = maTM;
                        }
                    }
                }
                // For rows from the first data row of table 2 up to the start of table 4 plus its
                // row count, column M is locked while C is empty and unlocked once C has text.
                if (iCol == colNganhNgheKD && iRow >= ToKhaiInfo.SheetInfos[0].Tables[2].Location.DataLocationTemplateRowStart && iRow <= ToKhaiInfo.SheetInfos[0].Tables[4].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[4].RowsValues.Count)
                {
                    if (HTKKFormater.isNullString(sView.Cells[(int)iRow - 1, colNganhNgheKD - 1].Text))
                    {
                        sView.Cells[(int)iRow - 1, colCT09 - 1].Locked = true;
                    }
                    else sView.Cells[(int)iRow - 1, colCT09 - 1].Locked = false;
                }
                object val;
                // Reading the value before clearing the formula and writing it back turns column W
                // into a constant that keeps the displayed number and no longer recalculates.
                if (iCol == colCtKhaiThay)
                {
                    val = sView.Cells[(int)iRow - 1, colCtKhaiThay - 1].Value;
                    sView.Cells[(int)iRow - 1, colCtKhaiThay - 1].Formula = "";
                    sView.Cells[(int)iRow - 1, colCtKhaiThay - 1].Value = val;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Edit handler for sheet 1. Only column K is acted on. Its text is looked up in
        /// dicDMNhomNganhNgheKD with the indexer, so unknown text throws and is logged. For an
        /// entry with more than three elements, W gets element 0 and X and Y get elements 2 and 3
        /// as numbers. A non-numeric element throws after W is written. CellChange_1 later reads X
        /// and Y as percentages.
        /// </summary>
        public void CellEditchange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                int iCT1 = HTKKFile.ColumnLettersToIndex("G");
                int iMaTTDB = HTKKFile.ColumnLettersToIndex("U");
                int iCT3 = HTKKFile.ColumnLettersToIndex("N");
                int iCT4 = HTKKFile.ColumnLettersToIndex("O");

                int iCT2 = HTKKFile.ColumnLettersToIndex("H");
                int iCT7 = HTKKFile.ColumnLettersToIndex("K");
                int iCT9 = HTKKFile.ColumnLettersToIndex("M");
                int iCT10 = HTKKFile.ColumnLettersToIndex("N");
                int iCT12 = HTKKFile.ColumnLettersToIndex("O");
                int iCT13 = HTKKFile.ColumnLettersToIndex("P");
                int iCT15a = HTKKFile.ColumnLettersToIndex("R");
                int iCT16 = HTKKFile.ColumnLettersToIndex("T");
                int iCT17 = HTKKFile.ColumnLettersToIndex("U");
                int iCT18 = HTKKFile.ColumnLettersToIndex("V");
                int iCT19 = HTKKFile.ColumnLettersToIndex("W");
                int iCT20 = HTKKFile.ColumnLettersToIndex("X");
                int iCT21 = HTKKFile.ColumnLettersToIndex("Y");

                int col16 = HTKKFile.ColumnLettersToIndex("P");

                if (iCol == iCT7)
                {
                    string[] RowItem_DB = dicDMNhomNganhNgheKD[sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                    if (RowItem_DB.Length > 3)
                    {
                        sView.Cells[(int)iRow - 1, iCT19 - 1].Text = RowItem_DB[0];
                        sView.Cells[(int)iRow - 1, iCT20 - 1].Value = Convert.ToDouble(RowItem_DB[2]);
                        sView.Cells[(int)iRow - 1, iCT21 - 1].Value = Convert.ToDouble(RowItem_DB[3]);
                    }
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Change handler for sheet 0. It keeps the W formula of table 4 rows in step with manual
        /// edits, checks the price for "tain1" rows, renumbers the last two tables, copies totals
        /// into the b and d cells of rows ct28 to ct31, and reapplies the filing-type rules when a
        /// column B box changes. At the end it checks that a C value does not start with dashes.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                int iCT1 = HTKKFile.ColumnLettersToIndex("F");
                int iCT2_1 = HTKKFile.ColumnLettersToIndex("E");
                //Tên ngành nghề kinh doanh
                int colNganhNgheKD = HTKKFile.ColumnLettersToIndex("C");

                //Mã thuế TTĐB
                int colMaTTDB = HTKKFile.ColumnLettersToIndex("AC");
                int colMaBVMT = HTKKFile.ColumnLettersToIndex("AB");
                int iCT7 = HTKKFile.ColumnLettersToIndex("K");
                int iCT9 = HTKKFile.ColumnLettersToIndex("M");
                int colCtKhaiThay = HTKKFile.ColumnLettersToIndex("U");
                int iCT8 = HTKKFile.ColumnLettersToIndex("H");
                int iCT10 = HTKKFile.ColumnLettersToIndex("J");
                int iCT16 = HTKKFile.ColumnLettersToIndex("Q");
                int iCT17 = HTKKFile.ColumnLettersToIndex("W");
                int colSoTien = HTKKFile.ColumnLettersToIndex("L");

                // Formula template for column W. For example, a change on one-based row 215 writes
                // "ROUND(M215*Q215,0)". Because iRow is one-based, the number matches the row in
                // A1 notation.
                string saveMT = @"ROUND(M###*Q###,0)";

                var tableInfo = ToKhaiInfo.SheetInfos[0].Tables[4];
                int dataRowsIndex = tableInfo.Location.DataLocationTemplateRowStart;
                int totalRow = tableInfo.RowsValues.Count;

                // Only rows inside table 4 are handled, from its first data row to that row plus
                // its row count. Editing W itself turns it into a constant. Editing M or Q puts
                // the formula back, so a manual W value lasts only until one of those inputs
                // changes.
                if (iRow >= dataRowsIndex && iRow <= dataRowsIndex + totalRow)
                {
                    if (iCol == iCT17)
                    {
                        var val = sView.Cells[(int)iRow - 1, iCT17 - 1].Value;
                        sView.Cells[(int)iRow - 1, iCT17 - 1].Formula = "";
                        sView.Cells[(int)iRow - 1, iCT17 - 1].Value = val;
                    }
                    else if (iCol == iCT9 || iCol == iCT16)
                    {
                        sView.Cells[(int)iRow - 1, iCT17 - 1].Formula = saveMT.Replace("###", iRow.ToString());
                    }
                }
                if (iCol == iCT16)
                {
                    // Only "tain1" rows get the price check against the catalog. validateTaiNguyen
                    // itself returns early unless the column is Q.
                    if (sView.Cells[(int)iRow - 1, colMaTTDB - 1].Text.Trim() == "tain1")
                    {
                        validateTaiNguyen(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow, iCol);
                    }
                }


                // Check giatri o to khai 12 13 14
                var listTableInfos = ToKhaiInfo.SheetInfos[0].Tables;
                // The loop runs over the last two tables of sheet 0. With five tables it visits
                // indexes 4 and 3 and rewrites their sequence-number column, because rows may have
                // been added or removed.
                for (int j = listTableInfos.Count - 1; j > listTableInfos.Count - 3; j--)
                {
                    fpSpReindexingTableTemplate(winFpSpread.Sheets[0], listTableInfos[j]);
                }

                SheetView sheetView = winFpSpread.Sheets[0];
                // The group code in column AE of the changed row selects which of the four total
                // rows may be copied below.
                string maNhom = sView.Cells[(int)iRow - 1, colMaNhom - 1].Text.Trim();
                // Offset for cells below table 0: its row count minus the one template row.
                int tableRow = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;

                // The a cells' column index is zero-based, so + 1 compares it with the one-based
                // iCol. When that column changes on a row whose group code is "01", the value
                // computed in column AG of the ct28 row goes into ct28b. Codes "02", "03" and "04"
                // do the same for ct29, ct30 and ct31.
                if (iCol == ct28a[HTKKConst.CONST_COL_ID_TEMPLATE] + 1 && maNhom == "01") sheetView.Cells[ct28b[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, ct28b[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = sheetView.Cells[ct28b[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, colCongThucCot28_31_b - 1].Value;
                if (iCol == ct29a[HTKKConst.CONST_COL_ID_TEMPLATE] + 1 && maNhom == "02") sheetView.Cells[ct29b[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, ct29b[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = sheetView.Cells[ct29b[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, colCongThucCot28_31_b - 1].Value;
                if (iCol == ct30a[HTKKConst.CONST_COL_ID_TEMPLATE] + 1 && maNhom == "03") sheetView.Cells[ct30b[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, ct30b[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = sheetView.Cells[ct30b[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, colCongThucCot28_31_b - 1].Value;
                if (iCol == ct31a[HTKKConst.CONST_COL_ID_TEMPLATE] + 1 && maNhom == "04") sheetView.Cells[ct31b[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, ct31b[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = sheetView.Cells[ct31b[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, colCongThucCot28_31_b - 1].Value;

                // The same pattern for the c and d cells. The value comes from column AH of the c
                // cell's row, which is also the d cell's row.
                if (iCol == ct28c[HTKKConst.CONST_COL_ID_TEMPLATE] + 1 && maNhom == "01") sheetView.Cells[ct28d[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, ct28d[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = sheetView.Cells[ct28c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, colCongThucCot28_31_d - 1].Value;
                if (iCol == ct29c[HTKKConst.CONST_COL_ID_TEMPLATE] + 1 && maNhom == "02") sheetView.Cells[ct29d[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, ct29d[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = sheetView.Cells[ct29c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, colCongThucCot28_31_d - 1].Value;
                if (iCol == ct30c[HTKKConst.CONST_COL_ID_TEMPLATE] + 1 && maNhom == "03") sheetView.Cells[ct30d[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, ct30d[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = sheetView.Cells[ct30c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, colCongThucCot28_31_d - 1].Value;
                if (iCol == ct31c[HTKKConst.CONST_COL_ID_TEMPLATE] + 1 && maNhom == "04") sheetView.Cells[ct31d[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, ct31d[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = sheetView.Cells[ct31c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, colCongThucCot28_31_d - 1].Value;

                string txtCt04, ctKhaiThay;
                bool notHaveValue;
                // A change in column B, where the six filing-type check boxes sit, first makes the
                // ticked box exclusive where the period allows it. notHaveValue is true when the
                // row lies between the first and the last check-box row, and in that case the
                // default header values are written into the form.
                if (iCol == colB)
                {
                    RangBuocGiuaHinhThucKeKhai(sView, PeriodInfo, (int)iRow);
                    txtCt04 = sView.Cells[ct04[HTKKConst.CONST_ROW_ID_TEMPLATE], ct04[HTKKConst.CONST_COL_ID_TEMPLATE]].Text.Trim();
                    ctKhaiThay = sView.Cells[ct22[HTKKConst.CONST_ROW_ID_TEMPLATE], ct22[HTKKConst.CONST_COL_ID_TEMPLATE]].Text.Trim();
                    if (iRow >= HKD_CNKDNopThueKhoan[HTKKConst.CONST_ROW_ID_TEMPLATE] + 1 && iRow < HKDChuyenDoiPpTinhThue[HTKKConst.CONST_ROW_ID_TEMPLATE] + 2)
                        notHaveValue = true;
                    else
                        notHaveValue = false;

                    // Both branches pass the same arguments, so the TCCNKhaiNopThay flag does not
                    // change the outcome here.
                    if (Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[HTKKConst.CONST_ROW_ID_TEMPLATE], TCCNKhaiNopThay[HTKKConst.CONST_COL_ID_TEMPLATE]].Value))
                    {
                        ThayDoiCacHinhThucKeKhai(sView, ToKhaiInfo, PeriodInfo, notHaveValue);
                    }
                    else
                    {
                        ThayDoiCacHinhThucKeKhai(sView, ToKhaiInfo, PeriodInfo, notHaveValue);
                    }
                    CheckChonPhuLucVaHinhThucKhongThoaMan(sView, PeriodInfo, ToKhaiInfo);
                }

                if (iRow >= HKD_CNKDNopThueKhoan[HTKKConst.CONST_ROW_ID_TEMPLATE] + 1 || iRow <= HKDChuyenDoiPpTinhThue[HTKKConst.CONST_ROW_ID_TEMPLATE] + 1)
                {
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
                }
                int flag = 0;
                // Names that begin with three dashes are rejected with the E_78 message (the
                // five-dash test is contained in it). The tab colour is then set from this one
                // cell, so it can turn white even while other cells of the sheet are still pink
                // from Validate_0.
                if (iCol == colNganhNgheKD)
                {
                    string msgCD = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_78"));
                    string _val = sView.Cells[(int)iRow - 1, colNganhNgheKD - 1].Text.Trim();
                    if (_val.StartsWith("-----") || _val.StartsWith("---"))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, colNganhNgheKD - 1, msgCD);
                        flag = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, (int)iRow - 1, colNganhNgheKD - 1);
                    if (flag == 2)
                        winFpSpread.TabStrip[0].BackColor = Color.Pink;
                    else
                        winFpSpread.TabStrip[0].BackColor = Color.White;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Change handler for sheet 1. It reads the two percentages in X and Y of the changed row
        /// and the amount in N. When K or N changes it writes the rounded amounts into O and P.
        /// After any change on the sheet it recomputes the linked total cells on sheet 0.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                int iCT1 = HTKKFile.ColumnLettersToIndex("F");
                int iCT2_1 = HTKKFile.ColumnLettersToIndex("E");
                //Tên ngành nghề kinh doanh
                int colNganhNgheKD = HTKKFile.ColumnLettersToIndex("C");
                int iCT5 = HTKKFile.ColumnLettersToIndex("G");

                int iMaTTDB = HTKKFile.ColumnLettersToIndex("AC");
                int iCT3 = HTKKFile.ColumnLettersToIndex("AB");
                int iCT7 = HTKKFile.ColumnLettersToIndex("K");
                int iCT9 = HTKKFile.ColumnLettersToIndex("M");
                int iCT17 = HTKKFile.ColumnLettersToIndex("U");
                //Tên khoáng sản
                int iCT2 = HTKKFile.ColumnLettersToIndex("H");
                int iCT10 = HTKKFile.ColumnLettersToIndex("J");

                int iCT15b = HTKKFile.ColumnLettersToIndex("N");
                int iCT15c = HTKKFile.ColumnLettersToIndex("O");
                int iCT16 = HTKKFile.ColumnLettersToIndex("P");
                int iCT16b = HTKKFile.ColumnLettersToIndex("R");
                int iCT18 = HTKKFile.ColumnLettersToIndex("W");

                // ArrayCellId gets the column letter and the one-based row, for example "X_12" for
                // row 12, and returns the zero-based indexes of that cell.
                int[] cellTT30 = GeneralFunctions.ArrayCellId("X_" + iRow);
                int[] cellTT31 = GeneralFunctions.ArrayCellId("Y_" + iRow);

                double value30 = ConvertHelpers.ConvertToDouble(sView.Cells[cellTT30[HTKKConst.CONST_ROW_ID_TEMPLATE], cellTT30[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);
                double value31 = ConvertHelpers.ConvertToDouble(sView.Cells[cellTT31[HTKKConst.CONST_ROW_ID_TEMPLATE], cellTT31[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);

                // GetValueCustom is given the one-based row and column here, as elsewhere in this
                // file, while Cells is indexed zero-based.
                double cost = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sView, (int)iRow, iCT15b, "NumberCellType"));

                if (iCol == iCT7 || iCol == iCT15b)
                {
                    // Math.Round with one argument uses banker's rounding, so halves go to the
                    // even whole number. For example, N = 10,000,000 and X = 5 gives 500,000 in O.
                    // With N = 5 and X = 50 the exact value 2.5 becomes 2.
                    double cost14 = Math.Round(cost * (value30 / 100), 0);
                    sView.Cells[(int)iRow - 1, iCT15c - 1].Value = cost14;
                }

                if (iCol == iCT7 || iCol == iCT15b)
                {
                    double cost16 = Math.Round(cost * (value31 / 100), 0);
                    sView.Cells[(int)iRow - 1, iCT16 - 1].Value = cost16;
                }

                // Runs on every change of sheet 1, not only on K or N. It first copies the a and c
                // totals from column AJ, then the b and d totals from AG and AH.
                ThayDoiToKhai28Den31_a_c(winFpSpread, ToKhaiInfo);
                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
        }

        public void CellClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Only a change in column E of sheet 3 recomputes the b and d totals on sheet 0.
        /// </summary>
        public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            if(iCol == col3_PL01_3) TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
        }
        //Kiem tra ky tinh thue trong mot qui dinh
        public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Months are counted as (year - 1) * 12 + month. For example, March 2025 gives
                // 2024 * 12 + 3 = 24291, and the declared period is counted the same way so the
                // two can be compared.
                int currentMon = (DateTime.Now.Year - 1) * 12 + DateTime.Now.Month;
                // Quarters are counted as (year - 1) * 4 + (month + 2) / 3, using integer
                // division. Example: June 2024 gives 2023 * 4 + 2 = 8094.
                int currentQuarter = (DateTime.Now.Year - 1) * 4 + ((DateTime.Now.Month + 2) / 3);
                // Int32.Parse throws on an empty or non-numeric year or month. The catch then logs
                // the error and returns false, so such a period is rejected without a message.
                int userYear = Int32.Parse(PeriodInfo.Nam);
                int userMonth;
                frmMessage msg;
                // A monthly period later than the current month shows message 0062 and fails. A
                // count of zero or less fails silently. Any period type other than "M" or "Q"
                // skips both checks and passes.
                if (PeriodInfo.KieuKy == "M")
                {
                    userMonth = (userYear - 1) * 12 + Int32.Parse(PeriodInfo.Thang);
                    if (userMonth > 0)
                    {

                        if (userMonth > currentMon)
                        {
                            msg = new frmMessage("0062", "3", "", "Thông báo");
                            msg.ShowDialog();
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    // A quarterly period is rejected with message 0045 when it lies after the
                    // current quarter, counted with the same formula as currentQuarter.
                    int userQuat = (userYear - 1) * 4 + Int32.Parse(PeriodInfo.Quy);
                    if (userQuat > currentQuarter)
                    {
                        msg = new frmMessage("0045", "3", "", "Thông báo");
                        msg.ShowDialog();
                        return false;
                    }
                    // Fixed lower bound on the quarter count. Earlier quarters are refused with
                    // message 01XSBHDC0007.
                    int minUserQuat = 8059;
                    if (userQuat < minUserQuat)
                    {

                        msg = new frmMessage("01XSBHDC0007", "3", "", "Thông báo");
                        msg.ShowDialog();
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Runs the three sheet validators in order and returns true in every case. Its results are
        /// visible only as pink cells and tab colours. Validate_0 reads Tables[0] before entering
        /// its try block, so a failure there propagates out of this method.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            return true;
        }

        /// <summary>
        /// Checks sheet 0. It clears earlier marks, then tests the required header cells, that each
        /// T total is not below its L total, the address and agent fields when a filing-type box is
        /// ticked, duplicate names in table 1, duplicate name-and-price pairs in later tables, the
        /// check-box and sheet combination, catalog prices in table 2, and names starting with
        /// dashes. The tab ends pink when any check fails.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int flag = 0;
            // The starting level comes from levelWarning key 0. A missing key leaves flag at 0.
            // Only a caller-supplied 1 can produce the yellow tab, since the checks below only
            // ever set 2.
            levelWarning.TryGetValue(0, out flag);

            int colTT2_E = HTKKFile.ColumnLettersToIndex("C");
            int col2 = HTKKFile.ColumnLettersToIndex("E");
            int col3 = HTKKFile.ColumnLettersToIndex("F");
            int colTTDB = HTKKFile.ColumnLettersToIndex("Q");

            string pathCt04 = "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/NNT/tenNNT";
            string pathCt05 = "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/NNT/mst";
            string pathCt19 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct10";
            string ctPath17_tuGio = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT11/tuGio";
            string ctPath17_tuPhut = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT11/tuPhut";
            string ctPath17_denGio = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT11/denGio";
            string ctPath17_denPhut = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT11/denPhut";
            string ctCt18_soNha = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12b_soNha";
            string ctCt18_phuong = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12c_tenPhuong";
            string ctCt18_huyen = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12d_tenQuan";
            string ctCt18_tinh = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12d_tenTinh";
            string ctCt18_tinh_ma = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12d_maTinh";
            string ctCt18_quan_ma = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12d_maQuan";

            // Addresses of the four L and four T total cells. The checks below shift them by
            // tableRow, like the other cells under table 0.
            int[] cellCt22a = GeneralFunctions.ArrayCellId("L_212");
            int[] cellCt23a = GeneralFunctions.ArrayCellId("L_214");
            int[] cellCt24a = GeneralFunctions.ArrayCellId("L_216");
            int[] cellCt25a = GeneralFunctions.ArrayCellId("L_218");
            int[] cellCt22c = GeneralFunctions.ArrayCellId("T_212");
            int[] cellCt23c = GeneralFunctions.ArrayCellId("T_214");
            int[] cellCt24c = GeneralFunctions.ArrayCellId("T_216");
            int[] cellCt25c = GeneralFunctions.ArrayCellId("T_218");

            int tableRow = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;

            try
            {
                SheetView vi = winFpSpread.Sheets[0];
                #region Check MD
                // Message texts are read from column E of the last sheet at fixed zero-based rows,
                // so that sheet's layout must keep those rows. Each text is passed to
                // SetNodeBackGroundPink with the cell it describes.
                string mescd77 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string mescd80 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[41, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgCD21 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgCD76 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[42, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgCD78 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[43, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgCD80 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[45, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgCD81 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[46, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgCD82 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgCD83 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[48, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgCD83a = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[66, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgCD83b = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[67, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgCD94 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[75, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgCD94a = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[76, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgCD78Note = HTKKFile.GetMessage(vi, GeneralFunctions.ArrayCellId("E_78"));

                // Find returns null when a path is not among the static cells. The first use of
                // CellTemplate then throws, the error is logged, and the remaining checks and the
                // tab colour update are skipped.
                HTKKCMCCellInfo ctSoNha = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(ctCt18_soNha));
                HTKKCMCCellInfo ctPhuong = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(ctCt18_phuong));
                HTKKCMCCellInfo ctHuyen = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(ctCt18_huyen));
                HTKKCMCCellInfo ctTinh = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(ctCt18_tinh));
                HTKKCMCCellInfo ctTinhMa = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(ctCt18_tinh_ma));
                HTKKCMCCellInfo ctQuanMa = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(ctCt18_quan_ma));

                // Marks from an earlier run are removed first, so a cell that has since been
                // corrected loses its pink background.
                HTKKFile.RemoveValidate(vi, ct05[HTKKConst.CONST_ROW_ID_TEMPLATE], ct05[HTKKConst.CONST_COL_ID_TEMPLATE]);
                HTKKFile.RemoveValidate(vi, ct09[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, ct09[HTKKConst.CONST_COL_ID_TEMPLATE]);
                HTKKFile.RemoveValidate(vi, ctTinh.CellTemplate.RowIndex - 1, ctTinh.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(vi, ctHuyen.CellTemplate.RowIndex - 1, ctHuyen.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(vi, ctPhuong.CellTemplate.RowIndex - 1, ctPhuong.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(vi, ctSoNha.CellTemplate.RowIndex - 1, ctSoNha.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(vi, ct22[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, ct22[HTKKConst.CONST_COL_ID_TEMPLATE]);
                HTKKFile.RemoveValidate(vi, ct23[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, ct23[HTKKConst.CONST_COL_ID_TEMPLATE]);
                HTKKFile.RemoveValidate(vi, ct24[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, ct24[HTKKConst.CONST_COL_ID_TEMPLATE]);

                //Remove validate ttCTietHHDV
                HTKKFile.RemoveValidate(vi, cellCt22a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt22a[HTKKConst.CONST_COL_ID_TEMPLATE]);
                HTKKFile.RemoveValidate(vi, cellCt23a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt23a[HTKKConst.CONST_COL_ID_TEMPLATE]);
                HTKKFile.RemoveValidate(vi, cellCt24a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt24a[HTKKConst.CONST_COL_ID_TEMPLATE]);
                HTKKFile.RemoveValidate(vi, cellCt25a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt25a[HTKKConst.CONST_COL_ID_TEMPLATE]);
                HTKKFile.RemoveValidate(vi, cellCt22c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt22c[HTKKConst.CONST_COL_ID_TEMPLATE]);
                HTKKFile.RemoveValidate(vi, cellCt23c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt23c[HTKKConst.CONST_COL_ID_TEMPLATE]);
                HTKKFile.RemoveValidate(vi, cellCt24c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt24c[HTKKConst.CONST_COL_ID_TEMPLATE]);
                HTKKFile.RemoveValidate(vi, cellCt25c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt25c[HTKKConst.CONST_COL_ID_TEMPLATE]);
                #endregion
                // Check cd35
                Object cd35 = vi.Cells[ct05[HTKKConst.CONST_ROW_ID_TEMPLATE], ct05[HTKKConst.CONST_COL_ID_TEMPLATE]].Text.Trim();
                // ct05 is required only while unlocked. A cell that the filing-type rules have
                // locked may stay empty.
                if (string.IsNullOrEmpty(cd35.ToString()) && !vi.Cells[ct05[HTKKConst.CONST_ROW_ID_TEMPLATE], ct05[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked)
                {
                    HTKKFile.SetNodeBackGroundPink(vi, ct05[HTKKConst.CONST_ROW_ID_TEMPLATE], ct05[HTKKConst.CONST_COL_ID_TEMPLATE], mescd77);
                    flag = 2;
                }
                // Check 47
                int iTableRowStart_CT15 = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart;
                // Clears the marks on column F of every table 0 row, then marks each row whose F
                // cell is unlocked and empty.
                for (int iRow = 0; iRow < ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count; iRow++)
                {
                    HTKKFile.RemoveValidate(vi, iTableRowStart_CT15 + iRow - 1, col3 - 1);
                }
                for (int iRow = 0; iRow < ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count; iRow++)
                {
                    if (!vi.Cells[iTableRowStart_CT15 + iRow - 1, col3 - 1].Locked && string.IsNullOrEmpty(vi.Cells[iTableRowStart_CT15 + iRow - 1, col3 - 1].Text.Trim()))
                    {
                        HTKKFile.SetNodeBackGroundPink(vi, iTableRowStart_CT15 + iRow - 1, col3 - 1, mescd77);
                        flag = 2;
                    }
                }
                // Check cd50
                double numberList = Convert.ToDouble(vi.Cells[ct09[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, ct09[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);
                if (numberList == 0 && !vi.Cells[ct09[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, ct09[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked)
                {
                    HTKKFile.SetNodeBackGroundPink(vi, ct09[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, ct09[HTKKConst.CONST_COL_ID_TEMPLATE], mescd77);
                    flag = 2;
                }
                // Cot 51
                Double ct20a = Convert.ToDouble(vi.Cells[cellCt22a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt22a[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);
                Double ct21a = Convert.ToDouble(vi.Cells[cellCt23a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt23a[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);
                Double ct22a = Convert.ToDouble(vi.Cells[cellCt24a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt24a[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);
                Double ct23a = Convert.ToDouble(vi.Cells[cellCt25a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt25a[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);

                Double ct20c = Convert.ToDouble(vi.Cells[cellCt22c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt22c[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);
                Double ct21c = Convert.ToDouble(vi.Cells[cellCt23c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt23c[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);
                Double ct22c = Convert.ToDouble(vi.Cells[cellCt24c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt24c[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);
                Double ct23c = Convert.ToDouble(vi.Cells[cellCt25c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt25c[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);
                // Each of the four rows requires T to be at least L. For example, L = 5,000,000
                // and T = 4,000,000 marks both cells with that row's message.
                if (ct20c < ct20a)
                {
                    HTKKFile.SetNodeBackGroundPink(vi, cellCt22a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt22a[HTKKConst.CONST_COL_ID_TEMPLATE], msgCD80);
                    HTKKFile.SetNodeBackGroundPink(vi, cellCt22c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt22c[HTKKConst.CONST_COL_ID_TEMPLATE], msgCD80);
                    flag = 2;
                }
                if (ct21c < ct21a)
                {
                    HTKKFile.SetNodeBackGroundPink(vi, cellCt23a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt23a[HTKKConst.CONST_COL_ID_TEMPLATE], msgCD81);
                    HTKKFile.SetNodeBackGroundPink(vi, cellCt23c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt23c[HTKKConst.CONST_COL_ID_TEMPLATE], msgCD81);
                    flag = 2;
                }
                if (ct22c < ct22a)
                {
                    HTKKFile.SetNodeBackGroundPink(vi, cellCt24a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt24a[HTKKConst.CONST_COL_ID_TEMPLATE], msgCD82);
                    HTKKFile.SetNodeBackGroundPink(vi, cellCt24c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt24c[HTKKConst.CONST_COL_ID_TEMPLATE], msgCD82);
                    flag = 2;
                }
                if (ct23c < ct23a)
                {
                    HTKKFile.SetNodeBackGroundPink(vi, cellCt25a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt25a[HTKKConst.CONST_COL_ID_TEMPLATE], msgCD83);
                    HTKKFile.SetNodeBackGroundPink(vi, cellCt25c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, cellCt25c[HTKKConst.CONST_COL_ID_TEMPLATE], msgCD83);
                    flag = 2;
                }

                //--------------Check NNT
                if (Convert.ToBoolean(vi.Cells[HKD_CNKDNopThueKhoan[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKDNopThueKhoan[HTKKConst.CONST_COL_ID_TEMPLATE]].Value)
                    || Convert.ToBoolean(vi.Cells[CNKDNopPs[HTKKConst.CONST_ROW_ID_TEMPLATE], CNKDNopPs[HTKKConst.CONST_COL_ID_TEMPLATE]].Value)
                        || Convert.ToBoolean(vi.Cells[HKD_CNKDNopKeKhai[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKDNopKeKhai[HTKKConst.CONST_COL_ID_TEMPLATE]].Value))
                {

                    //ctSoNha
                    string cellSoNha = vi.Cells[ctSoNha.CellTemplate.RowIndex - 1, ctSoNha.CellTemplate.ColIndex - 1].Text.Trim();
                    // The address fields are required only when one of the three filing-type boxes
                    // named in the condition above is ticked, and only for unlocked cells.
                    if (HTKKFormater.isNullString(cellSoNha) && !vi.Cells[ctSoNha.CellTemplate.RowIndex - 1, ctSoNha.CellTemplate.ColIndex - 1].Locked)
                    {
                        HTKKFile.SetNodeBackGroundPink(vi, ctSoNha.CellTemplate.RowIndex - 1, ctSoNha.CellTemplate.ColIndex - 1, mescd77);
                        flag = 2;
                    }
                    //ctPhuong
                    string cellPhuong = vi.Cells[ctPhuong.CellTemplate.RowIndex - 1, ctPhuong.CellTemplate.ColIndex - 1].Text.Trim();
                    if (HTKKFormater.isNullString(cellPhuong) && !vi.Cells[ctPhuong.CellTemplate.RowIndex - 1, ctPhuong.CellTemplate.ColIndex - 1].Locked)
                    {
                        HTKKFile.SetNodeBackGroundPink(vi, ctPhuong.CellTemplate.RowIndex - 1, ctPhuong.CellTemplate.ColIndex - 1, mescd77);
                        flag = 2;
                    }
                    //ctHuyen
                    string cellHuyen = vi.Cells[ctHuyen.CellTemplate.RowIndex - 1, ctHuyen.CellTemplate.ColIndex - 1].Text.Trim();
                    if (HTKKFormater.isNullString(cellHuyen) && !vi.Cells[ctHuyen.CellTemplate.RowIndex - 1, ctHuyen.CellTemplate.ColIndex - 1].Locked)
                    {
                        HTKKFile.SetNodeBackGroundPink(vi, ctHuyen.CellTemplate.RowIndex - 1, ctHuyen.CellTemplate.ColIndex - 1, mescd77);
                        flag = 2;
                    }
                    //ctTinh
                    string cellTinh = vi.Cells[ctTinh.CellTemplate.RowIndex - 1, ctTinh.CellTemplate.ColIndex - 1].Text.Trim();
                    if (HTKKFormater.isNullString(cellTinh) && !vi.Cells[ctTinh.CellTemplate.RowIndex - 1, ctTinh.CellTemplate.ColIndex - 1].Locked)
                    {
                        HTKKFile.SetNodeBackGroundPink(vi, ctTinh.CellTemplate.RowIndex - 1, ctTinh.CellTemplate.ColIndex - 1, mescd77);
                        flag = 2;
                    }

                    // When the managing office code differs from the provincial one, a filled
                    // district must have a code that starts the managing office code. For example,
                    // district code "101" passes with office "10105" and fails with "10205". When
                    // the two office codes are equal, the province code is tested against the
                    // provincial code in the same way.
                    if (!HTKKFormater.isNullString(cellHuyen) && !vi.Cells[ctHuyen.CellTemplate.RowIndex - 1, ctHuyen.CellTemplate.ColIndex - 1].Locked && TTinChung.maCQTQuanLy != TTinChung.maCQTCapCuc)
                    {
                        string cellQuanMa = vi.Cells[ctQuanMa.CellTemplate.RowIndex - 1, ctQuanMa.CellTemplate.ColIndex - 1].Text.Trim();
                        if (!string.IsNullOrEmpty(cellQuanMa) && !TTinChung.maCQTQuanLy.StartsWith(cellQuanMa))
                        {
                            HTKKFile.SetNodeBackGroundPink(vi, ctHuyen.CellTemplate.RowIndex - 1, ctHuyen.CellTemplate.ColIndex - 1, msgCD83b);
                            flag = 2;
                        }
                    }
                    else
                    {
                        if (!HTKKFormater.isNullString(cellTinh) && !vi.Cells[ctTinh.CellTemplate.RowIndex - 1, ctTinh.CellTemplate.ColIndex - 1].Locked && TTinChung.maCQTQuanLy == TTinChung.maCQTCapCuc)
                        {
                            string cellTinhMa = vi.Cells[ctTinhMa.CellTemplate.RowIndex - 1, ctTinhMa.CellTemplate.ColIndex - 1].Text.Trim();
                            if (!string.IsNullOrEmpty(cellTinhMa) && !TTinChung.maCQTCapCuc.StartsWith(cellTinhMa))
                            {
                                HTKKFile.SetNodeBackGroundPink(vi, ctTinh.CellTemplate.RowIndex - 1, ctTinh.CellTemplate.ColIndex - 1, msgCD83a);
                                flag = 2;
                            }
                        }
                    }
                    //Check_Khai thay lan dau
                    var ctKhaiThay = vi.Cells[ct22[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, ct22[HTKKConst.CONST_COL_ID_TEMPLATE]].Text.Trim();
                    // If any of the three agent fields has text, all three are required. All three
                    // empty is accepted.
                    var ctLanThu = vi.Cells[ct23[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, ct23[HTKKConst.CONST_COL_ID_TEMPLATE]].Text.Trim();
                    var Ct4 = vi.Cells[ct24[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, ct24[HTKKConst.CONST_COL_ID_TEMPLATE]].Text.Trim();
                    if (!string.IsNullOrEmpty(ctKhaiThay) || !string.IsNullOrEmpty(ctLanThu) || !string.IsNullOrEmpty(Ct4))
                    {
                        if (string.IsNullOrEmpty(ctKhaiThay))
                        {
                            HTKKFile.SetNodeBackGroundPink(vi, ct22[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, ct22[HTKKConst.CONST_COL_ID_TEMPLATE], mescd77);
                            flag = 2;
                        }
                        if (string.IsNullOrEmpty(ctLanThu))
                        {
                            HTKKFile.SetNodeBackGroundPink(vi, ct23[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, ct23[HTKKConst.CONST_COL_ID_TEMPLATE], mescd77);
                            flag = 2;
                        }
                        if (string.IsNullOrEmpty(Ct4))
                        {
                            HTKKFile.SetNodeBackGroundPink(vi, ct24[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, ct24[HTKKConst.CONST_COL_ID_TEMPLATE], mescd77);
                            flag = 2;
                        }
                    }
                    //Check_ma so thue
                    string ctMST = vi.Cells[ct23[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, ct23[HTKKConst.CONST_COL_ID_TEMPLATE]].Text.Trim();
                    // The ct23 cell is also checked for the format that ValidateBase.CheckMaSoThue
                    // accepts, but only when it has text.
                    if (!string.IsNullOrEmpty(ctMST) && !ValidateBase.CheckMaSoThue(ctMST))
                    {
                        HTKKFile.SetNodeBackGroundPink(vi, ct23[HTKKConst.CONST_ROW_ID_TEMPLATE] + tableRow, ct23[HTKKConst.CONST_COL_ID_TEMPLATE], msgCD21);
                        flag = 2;
                    }
                }

                //--------------Check NP
                var tableInfos = ToKhaiInfo.SheetInfos[0].Tables;
                // Table 1 is where names must be unique. The later tables are checked on name and
                // price together.
                var tableNP = tableInfos[1];

                // Before the duplicate checks, the marks on columns C and Q are cleared for every
                // row of table 1 and of each later table.
                for (int i = 1; i < ToKhaiInfo.SheetInfos[0].Tables.Count; i++)
                {
                    int iTableRowStart = ToKhaiInfo.SheetInfos[0].Tables[i].Location.DataLocationTemplateRowStart;
                    for (int iRow = 0; iRow < ToKhaiInfo.SheetInfos[0].Tables[i].RowsValues.Count; iRow++)
                    {
                        HTKKFile.RemoveValidate(vi, iTableRowStart + iRow - 1, colTT2_E - 1);
                        HTKKFile.RemoveValidate(vi, iTableRowStart + iRow - 1, colTTDB - 1);

                    }
                }

                var firstRow = tableNP.Location.DataLocationTemplateRowStart;
                // The loop starts at index 1, so the first data row is never marked here. A row is
                // marked when GeneralFunctions.GetRowIndexInSViewByCompare reports more than one
                // matching row in table 1.
                for (int iRow = 1; iRow < tableNP.RowsValues.Count; iRow++)
                {
                    string valNN = vi.Cells[firstRow + iRow - 1, colTT2_E - 1].Text.Trim();
                    List<int> listRows = GeneralFunctions.GetRowIndexInSViewByCompare(vi, tableNP, colTT2_E, valNN);
                    if (listRows.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(vi, firstRow + iRow - 1, colTT2_E - 1, msgCD78);
                        flag = 2;
                    }
                }

                // For table 2 onward, a row is a duplicate when another row has the same C text
                // and the same Q number. The number is compared through its ToString form.
                for (int i = 2; i < ToKhaiInfo.SheetInfos[0].Tables.Count; i++)
                {
                    int iTableRowStart = ToKhaiInfo.SheetInfos[0].Tables[i].Location.DataLocationTemplateRowStart;
                    for (int iRow = 1; iRow < ToKhaiInfo.SheetInfos[0].Tables[i].RowsValues.Count; iRow++)
                    {
                        string valNN = vi.Cells[iTableRowStart + iRow - 1, colTT2_E - 1].Text.Trim();
                        double valTTDB = Convert.ToDouble(vi.Cells[iTableRowStart + iRow - 1, colTTDB - 1].Value);
                        List<int> listCols = new List<int>();
                        listCols.Add(colTT2_E);
                        listCols.Add(colTTDB);
                        List<string> listVals = new List<string>();
                        listVals.Add(valNN);
                        listVals.Add(valTTDB.ToString());
                        List<int> listRows = GeneralFunctions.GetRowIndexInSViewByCompares(vi, ToKhaiInfo.SheetInfos[0].Tables[i], listCols, listVals);
                        if (listRows.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(vi, iTableRowStart + iRow - 1, colTT2_E - 1, msgCD94a);
                            HTKKFile.SetNodeBackGroundPink(vi, iTableRowStart + iRow - 1, colTTDB - 1, msgCD94a);
                            flag = 2;
                        }
                    }
                }
                //Check
                if(!CheckChonPhuLucVaHinhThucKhongThoaMan(vi, PeriodInfo, ToKhaiInfo))
                {
                    // A failed check-box and sheet combination marks the tab here as well, in
                    // addition to the cells the check itself marks.
                    vi.FpSpread.TabStrip[0].BackColor = Color.Pink;
                    flag = 2;
                }
                // Check muc thue
                var tableInfo2 = ToKhaiInfo.SheetInfos[0].Tables[2];
                // Price checks for table 2. Each row's code in AB is looked up by ma in _dmKSData,
                // which GetDMKhoangSanNew fills. With an empty list nothing is checked.
                var currentDataRow = ConvertHelpers.ConvertToInt(tableInfo2.Location.DataLocationTemplateRowStart, 0);
                for (int i = 0; i < tableInfo2.RowsValues.Count; i++)
                {
                    var valColMa = GeneralFunctions.GetValueCustom(vi, currentDataRow + i, HTKKFile.ColumnLettersToIndex("AB"), "TextCellType");
                    var ctType = GeneralFunctions.GetValueCustom(vi, currentDataRow + i, HTKKFile.ColumnLettersToIndex("Q"), "NumberCellType");
                    if (!HTKKFormater.isNullString(valColMa) && _dmKSData != null && _dmKSData.Count > 0)
                    {
                        // The first item whose code equals the text is used.
                        HTKKDanhmuc.CatalogItem itemKS = _dmKSData.Find(x => valColMa.Equals(x.ma));
                        // A catalog item with an empty rate, or a rate that converts to 0, marks
                        // column C of the row with the E_36 message.
                        if (itemKS != null && (HTKKFormater.isNullString(itemKS.thuesuat) || ConvertHelpers.ConvertToInt(itemKS.thuesuat, 0) == 0))
                        {
                            HTKKFile.SetNodeBackGroundPink(vi, currentDataRow + i - 1, HTKKFile.ColumnLettersToIndex("C") - 1, HTKKFile.GetMessage(vi, GeneralFunctions.ArrayCellId("E_36")));
                            flag = 2;
                        }
                    }
                    //kiem tra CQT
                    if (!HTKKFormater.isNullString(valColMa) && _dmKSData != null && _dmKSData.Count > 0 &&
                            ConvertHelpers.ToNumber(ctType, ".") != 0
                    )
                    {
                        // The same rule as validateTaiNguyen. If the item has a positive cqtgia, Q
                        // must not be below it (E_35), and the minimum is not checked. Otherwise Q
                        // must not be below giatoithieu (E_34). For example, cqtgia 1200 with Q =
                        // 1000 fails. With no cqtgia, giatoithieu 800 with Q = 700 fails.
                        bool passed = true;
                        HTKKDanhmuc.CatalogItem itemKS = _dmKSData.Find(x => valColMa.Equals(x.ma));
                        if (itemKS != null)
                        {
                            if (ConvertHelpers.ToNumber(itemKS.cqtgia, ".") > 0)
                            {
                                passed = false;
                                if (ConvertHelpers.ToNumber(ctType, ".") < ConvertHelpers.ToNumber(itemKS.cqtgia, "."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(vi, currentDataRow + i - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(vi, GeneralFunctions.ArrayCellId("E_35")));
                                    flag = 2;
                                }
                            }
                            if (passed)
                            {
                                if (ConvertHelpers.ToNumber(ctType, ".") < ConvertHelpers.ToNumber(itemKS.giatoithieu, "."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(vi, currentDataRow + i - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(vi, GeneralFunctions.ArrayCellId("E_34")));
                                    flag = 2;
                                }
                            }
                        }

                    }
                }
                //Check ngành nghề
                foreach (var table in ToKhaiInfo.SheetInfos[0].Tables)
                {
                    // This check covers every table, table 0 included, and marks names in column C
                    // that start with three dashes.
                    int iTableRowStart = table.Location.DataLocationTemplateRowStart;
                    for (int iRow = 0; iRow < table.RowsValues.Count; iRow++)
                    {
                        string _val = vi.Cells[iTableRowStart + iRow - 1, colTT2_E - 1].Text.Trim();
                        if (_val.StartsWith("-----") || _val.StartsWith("---"))
                        {
                            HTKKFile.SetNodeBackGroundPink(vi, iTableRowStart + iRow - 1, colTT2_E - 1, msgCD78Note);
                            flag = 2;
                        }
                    }
                }
                // A value of 1 can only come from levelWarning, since every failed check above
                // sets 2.
                if (flag == 2)
                    vi.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (flag == 1)
                    vi.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    vi.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks sheet 1. Column D, the tax code in G, the amount in N and K must be filled. G
        /// must also pass CheckMaSoThue, the pair of G and K must not repeat, and K and W are
        /// checked through GeneralFunctions.ValidateCombobox. Failures are collected in listFlag
        /// and turn into a pink tab after the try block.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int flag = 0;
            levelWarning.TryGetValue(1, out flag);

            string ttinph24 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

            string msgCDTT20_16 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[27, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string msgCDTT20_1 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string ttinph19 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[41, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string msgCDTT20_19 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[44, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string thoikicp81a = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[74, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string thoikicp81b = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[73, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            List<int> listFlag = new List<int>();
            // Sheets[1] is taken before the try. The colouring after the try therefore runs even
            // when a check throws, but an absent sheet info returns early and leaves the tab
            // colour as it was.
            SheetView vi = winFpSpread.Sheets[1];

            try
            {
                var tableInfo = ToKhaiInfo.SheetInfos[1];
                if (tableInfo == null)
                    return;

                int col5CT3 = HTKKFile.ColumnLettersToIndex("D");
                int col5CT15 = HTKKFile.ColumnLettersToIndex("G");

                int col5CT7 = HTKKFile.ColumnLettersToIndex("N");
                int col5CT8 = HTKKFile.ColumnLettersToIndex("K");
                int col5MaTTDB = HTKKFile.ColumnLettersToIndex("W");
                var table = tableInfo.Tables[0];
                var location = table.Location;
                var currentDataRow = location.DataLocationTemplateRowStart;
                // Marks on the four checked columns are cleared for every row before any row is
                // checked.
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    HTKKFile.RemoveValidate(vi, currentDataRow + i - 1, col5CT3 - 1);
                    HTKKFile.RemoveValidate(vi, currentDataRow + i - 1, col5CT15 - 1);
                    HTKKFile.RemoveValidate(vi, currentDataRow + i - 1, col5CT8 - 1);
                    HTKKFile.RemoveValidate(vi, currentDataRow + i - 1, col5CT7 - 1);
                }
                List<string> listCheckedKeys = new List<string>();

                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    string valueCT3 = vi.Cells[currentDataRow + i - 1, col5CT3 - 1].Text;
                    string valueCT15 = vi.Cells[currentDataRow + i - 1, col5CT15 - 1].Text;
                    string valueCT8 = vi.Cells[currentDataRow + i - 1, col5CT8 - 1].Text;
                    double valueCT7 = Convert.ToDouble(vi.Cells[currentDataRow + i - 1, col5CT7 - 1].Value);
                    string key = "";

                    // GeneralFunctions.FormatKey builds the key from G and K. The first row with a
                    // key is accepted, and each later row with the same key has both cells marked.
                    key = GeneralFunctions.FormatKey(valueCT15, valueCT8);
                    if (!listCheckedKeys.Contains(key))
                    {
                        listCheckedKeys.Add(key);
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(vi, currentDataRow + i - 1, col5CT15 - 1, msgCDTT20_19);
                        HTKKFile.SetNodeBackGroundPink(vi, currentDataRow + i - 1, col5CT8 - 1, msgCDTT20_19);
                        listFlag.Add(1);
                    }

                    if (HTKKFormater.isNullString(valueCT3))
                    {
                        HTKKFile.SetNodeBackGroundPink(vi, currentDataRow + i - 1, col5CT3 - 1, msgCDTT20_1);
                        listFlag.Add(1);
                    }

                    if (HTKKFormater.isNullString(valueCT15))
                    {
                        HTKKFile.SetNodeBackGroundPink(vi, currentDataRow + i - 1, col5CT15 - 1, msgCDTT20_1);
                        listFlag.Add(1);
                    }
                    else
                    {
                        // The tax-code format is checked only when G has text, so an empty G gets
                        // the required-field message and not the format message.
                        if (!ValidateBase.CheckMaSoThue(valueCT15))
                        {
                            HTKKFile.SetNodeBackGroundPink(vi, currentDataRow + i - 1, col5CT15 - 1, ttinph24);
                            listFlag.Add(1);
                        }
                    }
                    if (valueCT7 == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(vi, currentDataRow + i - 1, col5CT7 - 1, msgCDTT20_1);
                        listFlag.Add(1);
                    }
                    if (HTKKFormater.isNullString(valueCT8))
                    {
                        HTKKFile.SetNodeBackGroundPink(vi, currentDataRow + i - 1, col5CT8 - 1, msgCDTT20_1);
                        listFlag.Add(1);
                    }
                }
                List<int> col5CT14 = new List<int>();
                col5CT14.Add(col5CT8);
                List<int> col5MaTTDB25 = new List<int>();
                col5MaTTDB25.Add(col5MaTTDB);
                // ValidateCombobox checks the K column against the W column and shows the two
                // given messages. Any positive result marks the tab as failed.
                Int32 result = GeneralFunctions.ValidateCombobox(vi, table, col5CT14, col5MaTTDB25, thoikicp81b, thoikicp81a, "");
                if (result > 0) listFlag.Add(1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            // Any 1 in listFlag raises the level to 2. The loop stops at the first one.
            for (int i = 0; i < listFlag.Count; i++)
            {
                if (listFlag[i] == 1)
                {
                    flag = 2;
                    break;
                }
            }
            if (flag == 2)
                vi.FpSpread.TabStrip[1].BackColor = Color.Pink;
            else if (flag == 1)
                vi.FpSpread.TabStrip[1].BackColor = Color.Yellow;
            else
                vi.FpSpread.TabStrip[1].BackColor = Color.White;
        }

        /// <summary>
        /// Checks every table of sheet 2. Columns C and G must be filled, and the numbers in R and
        /// T must not be negative. Each cell's mark is cleared or set in the same pass. A
        /// non-numeric value in one of the number columns the loop reads throws, which is logged
        /// and leaves the tab colour unchanged.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int flag = 0;
            levelWarning.TryGetValue(1, out flag);

            string ttinph24 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

            string msgCDTT20_16 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[27, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string msgCDTT20_1 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string ttinph19 = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[41, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string msgCDTT20_mst = winFpSpread.Sheets[(winFpSpread.Sheets.Count - 1)].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

            List<int> listFlag = new List<int>();
            SheetView vi = winFpSpread.Sheets[2];

            try
            {
                var tableInfo = ToKhaiInfo.SheetInfos[2];
                if (tableInfo == null)
                    return;

                int coll2CT16 = HTKKFile.ColumnLettersToIndex("C");
                int coll2CT19a = HTKKFile.ColumnLettersToIndex("G");
                int coll2CT19b = HTKKFile.ColumnLettersToIndex("H");
                int coll2CT20 = HTKKFile.ColumnLettersToIndex("I");
                int coll2CT21b = HTKKFile.ColumnLettersToIndex("L");
                int coll2CT22 = HTKKFile.ColumnLettersToIndex("N");
                int coll2CT22a = HTKKFile.ColumnLettersToIndex("O");
                int coll2CT23 = HTKKFile.ColumnLettersToIndex("Q");
                int coll2CT23a = HTKKFile.ColumnLettersToIndex("R");
                int coll2CT24 = HTKKFile.ColumnLettersToIndex("T");

                for (int iTable = 0; iTable < tableInfo.Tables.Count; iTable++)
                {
                    var table = tableInfo.Tables[iTable];
                    var location = table.Location;
                    var dataRow = location.DataLocationTemplateRowStart;
                    var tableRows = table.RowsValues;
                    // Each row adds one flag per checked cell, 0 for pass and 1 for fail, and the
                    // tab becomes pink when any 1 is present.
                    var listCheckedKeys = new Dictionary<string, string>();
                    for (int i = 0; i < tableRows.Count; i++)
                    {
                        string valueCT16 = vi.Cells[dataRow + i - 1, coll2CT16 - 1].Text.Trim();
                        string valueCT19a = vi.Cells[dataRow + i - 1, coll2CT19a - 1].Text.Trim();
                        double valueCT19b = Convert.ToDouble(vi.Cells[dataRow + i - 1, coll2CT19b - 1].Value);
                        double valueCT20 = Convert.ToDouble(vi.Cells[dataRow + i - 1, coll2CT20 - 1].Value);
                        double valueCT21b = Convert.ToDouble(vi.Cells[dataRow + i - 1, coll2CT21b - 1].Value);
                        double valueCT22 = Convert.ToDouble(vi.Cells[dataRow + i - 1, coll2CT22 - 1].Value);
                        double valueCT22a = Convert.ToDouble(vi.Cells[dataRow + i - 1, coll2CT22a - 1].Value);
                        double valueCT23 = Convert.ToDouble(vi.Cells[dataRow + i - 1, coll2CT23 - 1].Value);
                        double valueCT23a = Convert.ToDouble(vi.Cells[dataRow + i - 1, coll2CT23a - 1].Value);
                        double valueCT24 = Convert.ToDouble(vi.Cells[dataRow + i - 1, coll2CT24 - 1].Value);
                        string key = "";
                        if (HTKKFormater.isNullString(valueCT16))
                        {
                            HTKKFile.SetNodeBackGroundPink(vi, dataRow + i - 1, coll2CT16 - 1, msgCDTT20_1);
                            listFlag.Add(1);
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(vi, dataRow + i - 1, coll2CT16 - 1);
                            listFlag.Add(0);
                        }

                        if (HTKKFormater.isNullString(valueCT19a))
                        {
                            HTKKFile.SetNodeBackGroundPink(vi, dataRow + i - 1, coll2CT19a - 1, msgCDTT20_1);
                            listFlag.Add(1);
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(vi, dataRow + i - 1, coll2CT19a - 1);
                            listFlag.Add(0);
                        }

                        if (valueCT23a < 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(vi, dataRow + i - 1, coll2CT23a - 1, msgCDTT20_mst);
                            listFlag.Add(1);
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(vi, dataRow + i - 1, coll2CT23a - 1);
                            listFlag.Add(0);
                        }

                        if (valueCT24 < 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(vi, dataRow + i - 1, coll2CT24 - 1, msgCDTT20_mst);
                            listFlag.Add(1);
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(vi, dataRow + i - 1, coll2CT24 - 1);
                            listFlag.Add(0);
                        }
                    }
                }

                for (int i = 0; i < listFlag.Count; i++)
                {
                    if (listFlag[i] == 1)
                    {
                        flag = 2;
                        break;
                    }
                }
                if (flag == 2)
                    vi.FpSpread.TabStrip[2].BackColor = Color.Pink;
                else if (flag == 1)
                    vi.FpSpread.TabStrip[2].BackColor = Color.Yellow;
                else
                    vi.FpSpread.TabStrip[2].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #region Dictionary
        /// <summary>
        /// Each catalog has a pair of dictionaries. The one without Tmp maps a display name, or in
        /// GetDMKhoangSanNew a composite key, to the full row array that the edit handlers use to
        /// fill cells. The Tmp one maps id to name, is what the loaders return, and serves as the
        /// cache marker: when it is not empty, the loader returns it without reading files.
        /// </summary>
        private Dictionary<string, string[]> dicDMKhoangSan = new Dictionary<string, string[]>();
        /// <summary>
        /// Filled by both GetDMDonVi and GetDMTTDBDonVi, so whichever of them runs first decides
        /// what both return.
        /// </summary>
        Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();
        private Dictionary<string, string> dicDMKhoangSanTmp = new Dictionary<string, string>();

        private Dictionary<string, string[]> dicDMThueBVMT = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMThueBVMTTmp = new Dictionary<string, string>();

        private Dictionary<string, string[]> dicDMNganhNgheKD = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMNganhNgheKDTmp = new Dictionary<string, string>();

        private Dictionary<string, string[]> dicDMNhomNganhNgheKD = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMNhomNganhNgheKDTmp = new Dictionary<string, string>();

        private Dictionary<string, string[]> dicDMThueDB = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMThueDBTmp = new Dictionary<string, string>();
        #endregion
        /// <summary>
        /// Loads the catalog from the Cell elements of an XML file. Each Value attribute is split
        /// on "###", with element 1 as id and element 2 as name. For example,
        /// "7###X1###Sand###m3###4" gives id "X1" and name "Sand". A repeated id or name makes Add
        /// throw, so null is returned and neither cache is set.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSan(string pathFile)
        {
            try
            {
                if (dicDMKhoangSanTmp.Count > 0)
                    return dicDMKhoangSanTmp;
                else
                {
                    Dictionary<string, string[]> dicTmpByTen = new Dictionary<string, string[]>();
                    Dictionary<string, string> dicTmp = new Dictionary<string, string>();

                    //Load du lieu tuyen
                    XmlDocument doc3 = new XmlDocument();
                    // With no resolver, XmlDocument does not fetch DTDs or external entities
                    // referenced by the file.
                    doc3.XmlResolver = null;
                    doc3.Load(pathFile);
                    XmlNodeList nodeList3 = doc3.GetElementsByTagName("Cell");

                    foreach (XmlNode node3 in nodeList3)
                    {
                        string value = node3.Attributes["Value"].Value;
                        string[] RowItem = Regex.Split(value, "###");
                        string _id = RowItem[1];
                        string _ten = RowItem[2];
                        dicTmp.Add(_id, _ten);

                        dicTmpByTen.Add(_ten, RowItem);
                    }
                    // The fields are assigned only after the whole file has loaded, so a failure
                    // partway through leaves the previous cache in place.
                    dicDMKhoangSan = dicTmpByTen;
                    dicDMKhoangSanTmp = dicTmp;

                    return dicTmp;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Set to true by the two loaders whose names end in New, including calls answered from the
        /// cache.
        /// </summary>
        Boolean _isDmMoi = false;
        /// <summary>
        /// Filled by GetDMKhoangSanNew with copies whose id is the composite key. getDonGia,
        /// validateTaiNguyen, Validate_0 and FinishImportXML read it.
        /// </summary>
        private List<HTKKDanhmuc.CatalogItem> _dmKSData = new List<HTKKDanhmuc.CatalogItem>();
        /// <summary>
        /// Builds the catalog behind "tain1" rows from a list of sources, each either a JSON
        /// catalog with a JSON config or an older XML file. It then replaces items that have
        /// provincial prices with one copy per price, resolves names that occur more than once,
        /// indents names by level, and keys every row by a composite id. A config without a
        /// matching type makes the whole method return null.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSanNew(List<HTKKDanhmuc.PathDm> pathDms, HTKKPeriodInfo PeriodInfo)
        {
            string prePaths = "###0103###020101###020302###020303###0301###0302###0303###0304###0401###0402###0403###0404###0405###0702" +
                "###07030101###07030102###07030201###07030202###090201###090202###090204###090205###";
            try
            {
                _isDmMoi = true;
                // The cache is keyed only on dicDMKhoangSanTmp, which GetDMKhoangSan and
                // GetDMKSBVMT also fill. If either of them ran first, its result is returned here
                // and _dmKSData keeps whatever it held.
                if (dicDMKhoangSanTmp.Count > 0)
                    return dicDMKhoangSanTmp;
                else
                {
                    _dmKSData = new List<HTKKDanhmuc.CatalogItem>();
                    List<HTKKDanhmuc.CatalogItem> tmpDM = new List<HTKKDanhmuc.CatalogItem>();
                    Dictionary<string, string[]> dicTmpByTen = new Dictionary<string, string[]>();
                    Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                    HTKKSerializer.Serializer serializer = new HTKKSerializer.Serializer();

                    //Load cấu hình mẫu và đơn giá tính
                    if (pathDms == null || pathDms.Count == 0)
                    {
                        return null;
                    }

                    // Null entries are skipped. dmNew selects between the JSON format and the
                    // older XML format for each source.
                    foreach (HTKKDanhmuc.PathDm itemPD in pathDms)
                    {
                        if (itemPD == null) continue;
                        if (itemPD.dmNew)
                        {
                            // Price-file paths are collected without repeats into the
                            // pathDonGiaTinh field. The field is never cleared, so paths from
                            // earlier calls remain and are passed to getDmTaiNguyenForTinh below.
                            if (itemPD.pathDonGiaTinh != null && itemPD.pathDonGiaTinh.Count > 0)
                            {
                                foreach (var path in itemPD.pathDonGiaTinh)
                                {
                                    Predicate<string> TemFunc = null;
                                    var data = new
                                    {
                                        p = path
                                    };
                                    TemFunc = delegate (string o)
                                    {
                                        return o.Equals(data.p);
                                    };

                                    string itemPath = pathDonGiaTinh.Find(TemFunc);
                                    if (HTKKFormater.isNullString(itemPath))
                                        pathDonGiaTinh.Add(data.p);
                                }
                            }

                            if (HTKKFormater.isNullString(itemPD.pathDataDm) || HTKKFormater.isNullString(itemPD.pathSaveInt)) continue;

                            var pathSaveDataFile = itemPD.pathSaveDataFile;
                            // The saved config file takes precedence, and the initial config path
                            // is the fallback when the saved file does not exist.
                            if (!System.IO.File.Exists(pathSaveDataFile)) pathSaveDataFile = itemPD.pathSaveInt;

                            string json = System.IO.File.ReadAllText(pathSaveDataFile);
                            HTKKDanhmuc.dmconfig cf = serializer.Deserialize<HTKKDanhmuc.dmconfig>(json);

                            json = System.IO.File.ReadAllText(itemPD.pathDataDm);
                            HTKKDanhmuc.danhmuc dm = serializer.Deserialize<HTKKDanhmuc.danhmuc>(json);

                            if (dm != null && dm.items.Count > 0 && cf != null && cf.dmcfs.Count > 0)
                            {
                                //Load Danh mục
                                List<HTKKDanhmuc.CatalogItem> items = dm.items;

                                // The first config entry whose type equals the catalog's type is
                                // used.
                                HTKKDanhmuc.CatalogConfigEntry dmcf = null;
                                foreach (var c in cf.dmcfs)
                                {

                                    if (!HTKKFormater.isNullString(c.type) && c.type.Equals(dm.type))
                                    {
                                        dmcf = c;
                                        break;
                                    }
                                }
                                // A missing entry, or an entry without cells, returns null from
                                // the whole method. Sources not yet read are dropped and the
                                // caches stay unchanged.
                                if (dmcf == null || dmcf.cells == null || dmcf.cells.Count == 0)
                                    return null;
                                for (int i = 0; i < items.Count; i++)
                                {
                                    HTKKDanhmuc.CatalogItem itemDm = items[i];
                                    if (HTKKFormater.isNullString(dmcf.active))
                                    {
                                        tmpDM.Add(itemDm);
                                    }
                                    else
                                    {

                                        // An empty active list keeps every item. Otherwise only
                                        // ids enclosed in "~" are kept. For example, active
                                        // "~3~7~" keeps ids 3 and 7 but not 37, because "~37~"
                                        // does not contain "~3~".
                                        if (dmcf.active.IndexOf("~" + itemDm.id + "~") > -1)
                                        {
                                            tmpDM.Add(itemDm);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            var pathSaveDataFile = itemPD.pathSaveDataFileOld;
                            if (!System.IO.File.Exists(pathSaveDataFile)) pathSaveDataFile = itemPD.pathSaveIntOld;
                            //Load du lieu tuyen
                            XmlDocument doc3 = new XmlDocument();
                            doc3.XmlResolver = null;
                            doc3.Load(pathSaveDataFile);
                            XmlNodeList nodeList3 = doc3.GetElementsByTagName("Cell");

                            foreach (XmlNode node3 in nodeList3)
                            {
                                string value = node3.Attributes["Value"].Value;
                                string[] RowItem = Regex.Split(value, "###");

                                // Old-format rows are kept only when their last element is "1".
                                // Elements 0 to 4 become id, ma, ten, dvt and thuesuat.
                                if (RowItem[RowItem.Length - 1] == "1")
                                {
                                    HTKKDanhmuc.CatalogItem itemOld = new HTKKDanhmuc.CatalogItem();
                                    itemOld.id = RowItem[0];
                                    itemOld.ma = RowItem[1];
                                    itemOld.ten = RowItem[2];
                                    itemOld.dvt = RowItem[3];
                                    itemOld.thuesuat = RowItem[4];

                                    // With year "2019" and period type "Y", as saved by
                                    // PreBindData, every old-format row is skipped.
                                    if (namKK.Equals("2019") && kieuKyKK.Equals("Y"))
                                    {
                                        continue;
                                    }
                                    tmpDM.Add(itemOld);
                                }
                            }
                        }
                    }

                    // Check điều kiện -> nếu thỏa mãn -> Thêm dm_taiguyen chọn
                    if (tmpDM != null && tmpDM.Count > 0)
                    {
                        // GeneralFunctions.getDmTaiNguyenForTinh returns the provincial price
                        // entries for the collected price files and the period. Items are matched
                        // to them by ma.
                        var listDm = GeneralFunctions.getDmTaiNguyenForTinh(pathDonGiaTinh, PeriodInfo);
                        // Changes are made on a deep copy, so the loop can insert and remove
                        // entries in tmpDM2 while it iterates over tmpDM.
                        var tmpDM2 = Serializer.DeepCopy(tmpDM);
                        foreach (var iT in tmpDM)
                        {
                            Predicate<HTKKDanhmuc.CatalogItem> TemFunc_find = null;
                            Predicate<HTKKDanhmuc.CatalogItem> TemFunc_remove = null;
                            Predicate<HTKKDanhmuc.CatalogItem> TemFunc_indexof = null;

                            var data_c = new
                            {
                                iT = iT
                            };

                            TemFunc_find = delegate (HTKKDanhmuc.CatalogItem obj)
                            {
                                return obj.ma.Equals(data_c.iT.ma);
                            };
                            // Each item with provincial entries for its ma is replaced by one deep
                            // copy per entry, carrying that entry's cqtgia and isCqt = true. The
                            // copies are inserted at the original's index. For example, two
                            // entries with cqtgia 100 and 120 for an item at index 3 give copies
                            // at 3 and 4.
                            List<HTKKDanhmuc.CatalogItem> tmps = listDm.FindAll(TemFunc_find);
                            if (tmps != null && tmps.Count > 0)
                            {
                                TemFunc_remove = delegate (HTKKDanhmuc.CatalogItem obj)
                                {
                                    return obj.id == data_c.iT.id;
                                };
                                HTKKDanhmuc.CatalogItem rm = tmpDM2.Find(TemFunc_remove);

                                TemFunc_indexof = delegate (HTKKDanhmuc.CatalogItem obj)
                                {
                                    return obj.id == data_c.iT.id;
                                };
                                var id_rm = tmpDM2.FindIndex(TemFunc_indexof);
                                if (rm != null)
                                {
                                    // In monthly periods the original is removed before the copies
                                    // go in. Otherwise it stays until the copies are inserted
                                    // ahead of it, and the Remove below then takes it out.
                                    if (PeriodInfo.KieuKy == "M")
                                    {
                                        tmpDM2.Remove(rm);
                                    }
                                }
                                for (int i = 0; i < tmps.Count; i++)
                                {
                                    var tmpc = Serializer.DeepCopy(data_c.iT);
                                    tmpc.cqtgia = tmps[i].cqtgia;
                                    tmpc.isCqt = true;
                                    tmpDM2.Insert(id_rm + i, tmpc);

                                }
                                tmpDM2.Remove(rm);
                            }
                        }
                        tmpDM = Serializer.DeepCopy(tmpDM2);
                        tmpDM2 = new List<HTKKDanhmuc.CatalogItem>();
                        // Second pass over the expanded list, one deep copy per item. Where a name
                        // is shared by several items, GeneralFunctions.getTaiNguyenForCombobox
                        // decides which one survives. When it returns null, only the first item
                        // with that name is kept.
                        foreach (var itemT in tmpDM)
                        {
                            HTKKDanhmuc.CatalogItem item = Serializer.DeepCopy(itemT);
                            Predicate<HTKKDanhmuc.CatalogItem> TemFunc = null;
                            var data = new
                            {
                                ten = item.ten
                            };
                            //Lấy danh sách theo tên
                            TemFunc = delegate (HTKKDanhmuc.CatalogItem obj)
                            {
                                return obj.ten.Equals(data.ten);
                            };
                            List<HTKKDanhmuc.CatalogItem> find = tmpDM.FindAll(TemFunc);
                            // If dữ liệu tồn tại trên 1 phần tử nghĩa là sẽ cần check IsCqt vì có thể trường hợp có 2 hoặc nhiều phần tử giống nhau dẫn đến đưa vào combobox bị lỗi hoặc mất dòng dữ liệu
                            if (find != null && find.Count > 1)
                            {
                                item = GeneralFunctions.getTaiNguyenForCombobox(item, find);
                                if (item == null && itemT.id == find[0].id)
                                {
                                    tmpDM2.Add(Serializer.DeepCopy(itemT));
                                }
                            }
                            if (item != null)
                            {
                                // A numeric level puts HTKKFile.addSpace(level) in front of the
                                // name.
                                if (!HTKKFormater.isNullString(item.level) && HTKKFormater.IsNumber(item.level))
                                {
                                    item.ten = HTKKFile.addSpace(ConvertHelpers.ConvertToInt(item.level, 0)) + item.ten;
                                }
                                tmpDM2.Add(item);
                            }
                        }

                        for (int i = 0; i < tmpDM2.Count; i++)
                        {
                            HTKKDanhmuc.CatalogItem itemT = Serializer.DeepCopy(tmpDM2[i]);
                            // The composite key joins id, ma, rate, minimum and provincial price
                            // with "_". For example, id "5", ma "K", rate "3", an empty minimum
                            // and cqtgia "120" give "5_K_3__120". The same key becomes the
                            // dictionary key and the item's id, which getDonGia relies on.
                            string _id = itemT.id + "_" + itemT.ma + "_" + itemT.thuesuat + "_" + itemT.giatoithieu + "_" + itemT.cqtgia;
                            //Load dong do du lieu
                            var RowItem = new string[] { _id, itemT.ma, itemT.ten, itemT.dvt, itemT.thuesuat, "0", "1", itemT.matieumuc };
                            itemT.id = _id;
                            // When two items produce the same key, only the first is kept.
                            if (dicTmpByTen.ContainsKey(_id)) continue;
                            //Dic tên
                            string _ten = RowItem[2];
                            dicTmp.Add(_id, _ten);
                            dicTmpByTen.Add(_id, RowItem);
                            _dmKSData.Add(itemT);
                        }
                    }
                    // Here dicDMKhoangSan is keyed by composite key, while GetDMKhoangSan keys it
                    // by name. The "tain1" branch of CellEditchange_0 compares element 2 of each
                    // row and works with either, but a TryGetValue on the typed name does not.
                    dicDMKhoangSan = dicTmpByTen;
                    dicDMKhoangSanTmp = dicTmp;

                    return dicTmp;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the field itself, so changes made by a caller are seen by getDonGia,
        /// validateTaiNguyen and the validators.
        /// </summary>
        public List<HTKKDanhmuc.CatalogItem> GetItemDm_GetDMKhoangSan()
        {
            return _dmKSData;
        }

        /// <summary>
        /// Returns true only when the declared period lies entirely within the item's validity
        /// range, from cqthltu to cqthlden. A missing bound gives false.
        /// </summary>
        bool kyKeKhaiTrongHL(HTKKDanhmuc.CatalogItem itemTinh, HTKKPeriodInfo PeriodInfo)
        {
            bool flag = false;

            try
            {
                DateTime dt;
                DateTime[] DateRangeKK = new DateTime[2];
                DateTime[] DateRangeTinhToan = new DateTime[2];

                //Lấy mốc thời gian tính toán
                if (!HTKKFormater.isNullString(itemTinh.cqthltu))
                {
                    // In a custom format, "/" stands for the current culture's date separator. A
                    // date that does not match throws, and the catch returns false.
                    DateRangeTinhToan[0] = DateTime.ParseExact(itemTinh.cqthltu, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    return false;
                }
                if (!HTKKFormater.isNullString(itemTinh.cqthlden))
                {
                    DateRangeTinhToan[1] = DateTime.ParseExact(itemTinh.cqthlden, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    return false;
                }

                string yearKK = PeriodInfo.Nam;
                string tuNgay = PeriodInfo.TuNgay;
                // Start of the period: TuNgay when set, otherwise the first day of TuThang, given
                // as "MM/yyyy", otherwise 1 January of Nam.
                if (!HTKKFormater.isNullString(tuNgay))
                    dt = DateTime.ParseExact(tuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                else
                {
                    tuNgay = PeriodInfo.TuThang;
                    if (!HTKKFormater.isNullString(tuNgay))
                        dt = DateTime.ParseExact("01/" + tuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    else
                        dt = DateTime.ParseExact("01/01/" + yearKK, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                }
                DateRangeKK[0] = dt;

                // End of the period: DenNgay when set, otherwise the last day of DenThang's month,
                // otherwise 31 December of Nam.
                tuNgay = PeriodInfo.DenNgay;
                if (!HTKKFormater.isNullString(tuNgay))
                    dt = DateTime.ParseExact(tuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                else
                {
                    tuNgay = PeriodInfo.DenThang;
                    if (!HTKKFormater.isNullString(tuNgay))
                    {
                        dt = DateTime.ParseExact("01/" + tuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                        // Last day of the month is found as the first of the month, plus one
                        // month, minus one day. For example, "02/2024" gives 01/02/2024, then
                        // 01/03/2024, then 29/02/2024.
                        var tmpTime = new DateTime(dt.Year, dt.Month, 1);
                        tmpTime = tmpTime.AddMonths(1);
                        dt = tmpTime.AddDays(-1);
                    }
                    else
                    {
                        dt = DateTime.ParseExact("01/12/" + yearKK, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                        var tmpTime = new DateTime(dt.Year, dt.Month, 1);
                        tmpTime = tmpTime.AddMonths(1);
                        dt = tmpTime.AddDays(-1);
                    }


                }
                DateRangeKK[1] = dt;

                // Both ends must lie inside the range. A period that overlaps it only in part
                // returns false.
                if (DateRangeKK[0] >= DateRangeTinhToan[0] && DateRangeKK[1] <= DateRangeTinhToan[1])
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            return flag;
        }

        /// <summary>
        /// Cache for the catalog behind "tain2" rows when IS_DM_MOI is "1". The Tmp dictionary is
        /// the cache marker.
        /// </summary>
        private Dictionary<string, string[]> dicDMKSBVMT = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMKSBVMTTmp = new Dictionary<string, string>();

        private List<HTKKDanhmuc.CatalogItem> _dmBVMTData = new List<HTKKDanhmuc.CatalogItem>();
        /// <summary>
        /// Loads the same XML layout as GetDMKhoangSan and reads and writes the same dicDMKhoangSan
        /// and dicDMKhoangSanTmp fields. Whichever of the two runs first therefore decides what
        /// both return, and dicDMKSBVMT is not filled here.
        /// </summary>
        public Dictionary<string, string> GetDMKSBVMT(string pathFile)
        {
            try
            {
                if (dicDMKhoangSanTmp.Count > 0)
                    return dicDMKhoangSanTmp;
                else
                {
                    Dictionary<string, string[]> dicTmpByTen = new Dictionary<string, string[]>();
                    Dictionary<string, string> dicTmp = new Dictionary<string, string>();

                    //Load du lieu tuyen
                    XmlDocument doc3 = new XmlDocument();
                    doc3.XmlResolver = null;
                    doc3.Load(pathFile);
                    XmlNodeList nodeList3 = doc3.GetElementsByTagName("Cell");

                    foreach (XmlNode node3 in nodeList3)
                    {
                        string value = node3.Attributes["Value"].Value;
                        string[] RowItem = Regex.Split(value, "###");
                        string _id = RowItem[1];
                        string _ten = RowItem[2];
                        dicTmp.Add(_id, _ten);

                        dicTmpByTen.Add(_ten, RowItem);
                    }
                    dicDMKhoangSan = dicTmpByTen;
                    dicDMKhoangSanTmp = dicTmp;

                    return dicTmp;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Builds the "tain2" catalog into dicDMKSBVMT and _dmBVMTData. It has its own cache marker
        /// but follows the same source handling as GetDMKhoangSanNew, without the provincial price
        /// step. Names that occur more than once get the item code appended so each entry stays
        /// distinct.
        /// </summary>
        public Dictionary<string, string> GetDMKSBVMTNew(List<HTKKDanhmuc.PathDm> pathDms)
        {
            try
            {
                _isDmMoi = true;
                if (dicDMKSBVMTTmp.Count > 0)
                    return dicDMKSBVMTTmp;
                else
                {
                    _dmBVMTData = new List<HTKKDanhmuc.CatalogItem>();
                    HTKKDanhmuc.CatalogItem item;
                    List<HTKKDanhmuc.CatalogItem> tmpDM = new List<HTKKDanhmuc.CatalogItem>();
                    Dictionary<string, string[]> dicTmpByTen = new Dictionary<string, string[]>();
                    Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                    HTKKSerializer.Serializer serializer = new HTKKSerializer.Serializer();

                    //Load cấu hình mẫu và đơn giá tính
                    if (pathDms == null || pathDms.Count == 0)
                    {
                        return null;
                    }
                    foreach (HTKKDanhmuc.PathDm itemPD in pathDms)
                    {
                        if (itemPD == null) continue;
                        if (itemPD.dmNew)
                        {
                            if (HTKKFormater.isNullString(itemPD.pathDataDm) || HTKKFormater.isNullString(itemPD.pathSaveInt)) continue;

                            var pathSaveDataFile = itemPD.pathSaveDataFile;
                            if (!System.IO.File.Exists(pathSaveDataFile)) pathSaveDataFile = itemPD.pathSaveInt;

                            string json = System.IO.File.ReadAllText(pathSaveDataFile);
                            HTKKDanhmuc.dmconfig cf = serializer.Deserialize<HTKKDanhmuc.dmconfig>(json);

                            json = System.IO.File.ReadAllText(itemPD.pathDataDm);
                            HTKKDanhmuc.danhmuc dm = serializer.Deserialize<HTKKDanhmuc.danhmuc>(json);

                            if (dm != null && dm.items.Count > 0 && cf != null && cf.dmcfs.Count > 0)
                            {
                                //Load Danh mục
                                List<HTKKDanhmuc.CatalogItem> items = dm.items;

                                HTKKDanhmuc.CatalogConfigEntry dmcf = null;
                                foreach (var c in cf.dmcfs)
                                {

                                    if (!HTKKFormater.isNullString(c.type) && c.type.Equals(dm.type))
                                    {
                                        dmcf = c;
                                        break;
                                    }
                                }
                                if (dmcf == null || dmcf.cells == null || dmcf.cells.Count == 0)
                                    return null;
                                for (int i = 0; i < items.Count; i++)
                                {
                                    item = items[i];
                                    if (HTKKFormater.isNullString(dmcf.active))
                                    {
                                        // With no active list, an item needs check text that
                                        // Convert.ToBoolean accepts as true, in any casing. Other
                                        // non-empty text such as "1" throws FormatException, and
                                        // the method returns null.
                                        if (!HTKKFormater.isNullString(item.check) && Convert.ToBoolean(item.check))
                                            tmpDM.Add(item);
                                    }
                                    else
                                    {

                                        // With an active list, membership alone decides and check
                                        // is ignored.
                                        if (dmcf.active.IndexOf("~" + item.id + "~") > -1)
                                        {
                                            tmpDM.Add(item);
                                        }
                                    }
                                }
                            }


                        }
                        else
                        {
                            var pathSaveDataFile = itemPD.pathSaveDataFileOld;
                            if (!System.IO.File.Exists(pathSaveDataFile)) pathSaveDataFile = itemPD.pathSaveIntOld;
                            //Load du lieu tuyen
                            XmlDocument doc3 = new XmlDocument();
                            doc3.XmlResolver = null;
                            doc3.Load(pathSaveDataFile);
                            XmlNodeList nodeList3 = doc3.GetElementsByTagName("Cell");

                            foreach (XmlNode node3 in nodeList3)
                            {
                                string value = node3.Attributes["Value"].Value;
                                string[] RowItem = Regex.Split(value, "###");

                                if (RowItem[RowItem.Length - 1] == "1")
                                {
                                    item = new HTKKDanhmuc.CatalogItem();
                                    item.id = RowItem[0];
                                    item.ma = RowItem[1];
                                    item.ten = RowItem[2];
                                    item.dvt = RowItem[3];
                                    item.thuesuat = RowItem[4];

                                    if (namKK.Equals("2019") && kieuKyKK.Equals("Y"))
                                    {
                                        continue;
                                    }
                                    tmpDM.Add(item);
                                }
                            }
                        }
                    }

                    if (tmpDM != null && tmpDM.Count > 0)
                    {
                        foreach (var itemT in tmpDM)
                        {
                            // These are the deserialized objects themselves, so the id assignment
                            // below changes them in place.
                            item = itemT;

                            #region Mã lưu lượng xả thải có thể cùng chỉ tiêu nên sẽ bỏ ma trong tên
                            var ten_dm = item.ten;
                            Predicate<HTKKDanhmuc.CatalogItem> TemFunc = null;
                            var data = new
                            {
                                ten = ten_dm
                            };
                            TemFunc = delegate (HTKKDanhmuc.CatalogItem obj)
                            {
                                return obj.ten.Equals(data.ten);
                            };
                            List<HTKKDanhmuc.CatalogItem> find = tmpDM.FindAll(TemFunc);
                            // Names that occur more than once get the code appended. For example,
                            // two items named "Water" with ma "A1" and "A2" show as "Water( A1 )"
                            // and "Water( A2 )".
                            if (find != null && find.Count > 1)
                            {
                                ten_dm = ten_dm + "( " + item.ma + " )";
                            }
                            #endregion
                            string _id = item.id + "_" + item.ma + "_" + item.thuesuat + "_" + item.giatoithieu + "_" + item.cqtgia;
                            //Load dong do du lieu
                            var RowItem = new string[] { _id, item.ma, ten_dm, item.dvt, item.thuesuat, "0", "1", item.matieumuc };
                            // The item's id becomes the composite key, as in GetDMKhoangSanNew.
                            item.id = _id;
                            // Duplicate keys are skipped. The name map keeps the first row for a
                            // name, while every distinct key is added to _dmBVMTData.
                            if (dicTmp.ContainsKey(_id)) continue;
                            string _ten = RowItem[2];

                            dicTmp.Add(_id, _ten);

                            if (!dicTmpByTen.ContainsKey(_ten))
                            {
                                dicTmpByTen.Add(_ten, RowItem);
                            }
                            _dmBVMTData.Add(item);
                        }
                    }
                    dicDMKSBVMT = dicTmpByTen;
                    dicDMKSBVMTTmp = dicTmp;

                    return dicTmp;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        public List<HTKKDanhmuc.CatalogItem> GetItemDm_GetDMKSBVMT()
        {
            return _dmBVMTData;
        }

        /// <summary>
        /// Reads the lowercase value attribute of each Item element and numbers the entries "1",
        /// "2" and so on in document order. The third Item, for example, gets key "3". A missing
        /// attribute throws, and the method returns null.
        /// </summary>
        public Dictionary<string, string> GetDMDonVi(string pathFile)
        {
            try
            {
                if (dicDMDonVi.Count > 0)
                    return dicDMDonVi;
                else
                {
                    Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                    //Load du lieu tuyen
                    XmlDocument doc3 = new XmlDocument();
                    doc3.XmlResolver = null;
                    doc3.Load(pathFile);
                    XmlNodeList nodeList3 = doc3.GetElementsByTagName("Item");
                    int size = 0;
                    foreach (XmlNode node3 in nodeList3)
                    {
                        string value = node3.Attributes["value"].Value;
                        size = size + 1;
                        dicTmp.Add(size.ToString(), value);
                    }
                    dicDMDonVi = dicTmp;
                    return dicTmp;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Same reading as GetDMDonVi, into the same dicDMDonVi field, so the first of the two to
        /// load supplies both.
        /// </summary>
        public Dictionary<string, string> GetDMTTDBDonVi(string pathFile)
        {
            try
            {
                if (dicDMDonVi.Count > 0)
                    return dicDMDonVi;
                else
                {
                    Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                    //Load du lieu tuyen
                    XmlDocument doc3 = new XmlDocument();
                    doc3.XmlResolver = null;
                    doc3.Load(pathFile);
                    XmlNodeList nodeList3 = doc3.GetElementsByTagName("Item");
                    int size = 0;
                    foreach (XmlNode node3 in nodeList3)
                    {
                        string value = node3.Attributes["value"].Value;
                        size = size + 1;
                        dicTmp.Add(size.ToString(), value);
                    }
                    dicDMDonVi = dicTmp;
                    return dicTmp;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Removes rowCount rows starting at zero-based frRow, then moves every table that starts
        /// below them up by the same count, and updates the static cells through
        /// IncrementStaticCell. Table starts are one-based, so frRow + 1 is the first removed row.
        /// </summary>
        public static void RemoveDataRows(SheetView sView, int frRow, int rowCount, HTKKCMCSheetInfo sInfo)
        {
            if (rowCount == 0) return;
            sView.Rows.Remove(frRow, rowCount);
            foreach (HTKKCMCTableInfo table in sInfo.Tables)
            {
                // For example, removing 3 rows from frRow 9 moves a table that starts at 20 to 17,
                // and leaves one that starts at 10 in place.
                if (table.Location.DataLocationTemplateRowStart > frRow + 1)
                {
                    table.Increment(rowCount * -1);
                }
            }
            sInfo.IncrementStaticCell(frRow, rowCount * -1);
        }

        public static void fpSpReindexingTableTemplate(SheetView sView, HTKKCMCTableInfo tableInfo)
        {
            try
            {
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    int iColumnSTT = tableInfo.iColumnSTT;
                    bool isColumnCaption = false;
                    // Rows get 1, 2, 3 and so on in the one-based iColumnSTT column. When
                    // CellTableSTT is set, its value is the prefix. For example, "2" and three
                    // rows give "2.1", "2.2" and "2.3".
                    if (tableInfo.CellTableSTT != null)
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, tableInfo.iColumnSTT - 1].Text = tableInfo.CellTableSTT.Value + "." + (i + 1).ToString();
                    }
                    else
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, tableInfo.iColumnSTT - 1].Text = (i + 1).ToString();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Picks the catalog version file that applies to the period and loads it. Versions come
        /// from file names in HTKKConfig.INTERFACE_INI ending in "MMyyyy", and the latest one dated
        /// on or before the last day of the period wins. The file itself is then opened under
        /// pathFile. Entries are keyed by name into dicDMThueBVMT.
        /// </summary>
        public Dictionary<string, string> GetDMThueBVMT(string pathFile, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                string IsTraiNguyen = "";
                string pathThue;
                string value;
                value = "012024#012023#072022#042022#112020#092020#012020#012019#012018#052017#052015#092014#092013#022013#011900";
                List<string> lst = new List<string>();
                string pathInter = HTKKConfig.INTERFACE_INI;
                DirectoryInfo d = new DirectoryInfo(pathInter);
                if (d.Exists)
                {
                    FileInfo[] files = d.GetFiles();
                    if (files.Length > 0)
                    {
                        foreach (var file in files)
                        {
                            if (file.Name.Contains("Catalogue_DM_thue_BVMT_"))
                            {
                                // The part after the prefix, without ".xml", is the version. For
                                // example, "Catalogue_DM_thue_BVMT_012024.xml" gives "012024":
                                // month "01", year "2024".
                                lst.Add(file.Name.Replace("Catalogue_DM_thue_BVMT_", "").Replace(".xml", ""));
                            }
                        }
                    }
                }

                DateTime cnkdTime;
                DateTime dmTime;
                DateTime selectedTime = new DateTime(1900, 1, 1);
                int ConvertNam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                int ConvertThang = ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);
                // The directory scan above runs on every call, but the cached map is returned
                // without looking at the period, so a later call for another period gets the first
                // result.
                if (dicDMThueBVMTTmp.Count > 0)
                    return dicDMThueBVMTTmp;
                else
                {
                    //10/2020 update danh mục thuế bảo vệ môi trường
                    if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "D")
                    {
                        // Month and day periods use the last day of the month as the cut-off. For
                        // example, July 2023 gives 31/07/2023.
                        cnkdTime = new DateTime(ConvertNam, ConvertThang, 1);
                        cnkdTime = cnkdTime.AddMonths(1);
                        cnkdTime = cnkdTime.AddDays(-1);
                        for (int i = 0; i < lst.Count; i++)
                        {
                            // For example, with versions "012023" and "012024" and a cut-off of
                            // 31/07/2023, 01/01/2024 is skipped for being after the cut-off, and
                            // "012023" is kept as the latest date not later than it.
                            dmTime = new DateTime(ConvertHelpers.ConvertToInt(lst[i].Substring(2), 0), ConvertHelpers.ConvertToInt(lst[i].Substring(0, 2), 0), 1);
                            if (DateTime.Compare(cnkdTime, dmTime) < 0)
                            {
                                continue;
                            }
                            if (DateTime.Compare(dmTime, selectedTime) < 0)
                            {
                                continue;
                            }
                            selectedTime = dmTime;
                            IsTraiNguyen = lst[i];
                        }
                    }
                    else if (PeriodInfo.KieuKy == "Y")
                    {
                        cnkdTime = new DateTime(ConvertNam, 12, 1);
                        cnkdTime = cnkdTime.AddMonths(1);
                        cnkdTime = cnkdTime.AddDays(-1);
                        // Year "2020" always uses version "012020", whatever files exist. Other
                        // years compare against 31 December.
                        if (PeriodInfo.Nam == "2020")
                        {
                            IsTraiNguyen = "012020";
                        }
                        else
                        {
                            for (int i = 0; i < lst.Count; i++)
                            {
                                dmTime = new DateTime(ConvertHelpers.ConvertToInt(lst[i].Substring(2), 0), ConvertHelpers.ConvertToInt(lst[i].Substring(0, 2), 0), 1);
                                if (DateTime.Compare(cnkdTime, dmTime) < 0)
                                {
                                    continue;
                                }
                                if (DateTime.Compare(dmTime, selectedTime) < 0)
                                {
                                    continue;
                                }
                                selectedTime = dmTime;
                                IsTraiNguyen = lst[i];
                            }
                        }
                    }
                    else if (PeriodInfo.KieuKy == "Q")
                    {
                        int ConvertQuy = ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0);
                        // The cut-off is the date from GetNgayDauQuy plus three months minus one day.
                        DateTime ngayDauQuy = GeneralFunctions.GetNgayDauQuy(ConvertQuy, ConvertNam, 1, 1);
                        cnkdTime = ngayDauQuy.AddMonths(3);
                        cnkdTime = cnkdTime.AddDays(-1);
                        for (int i = 0; i < lst.Count; i++)
                        {
                            dmTime = new DateTime(ConvertHelpers.ConvertToInt(lst[i].Substring(2), 0), ConvertHelpers.ConvertToInt(lst[i].Substring(0, 2), 0), 1);
                            if (DateTime.Compare(cnkdTime, dmTime) < 0)
                            {
                                continue;
                            }
                            if (DateTime.Compare(dmTime, selectedTime) < 0)
                            {
                                continue;
                            }
                            selectedTime = dmTime;
                            IsTraiNguyen = lst[i];
                        }
                    }
                    // If no version qualifies, the name has no version part. When the file does
                    // not exist, null is returned and nothing is cached.
                    pathThue = pathFile + @"\Catalogue_DM_thue_BVMT_" + IsTraiNguyen + ".xml";
                    //Load du lieu tuyen
                    Dictionary<string, string[]> dicTmpByTen = new Dictionary<string, string[]>();
                    Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                    XmlDocument doc3 = new XmlDocument();
                    doc3.XmlResolver = null;
                    if (!System.IO.File.Exists(pathThue)) return null;
                    doc3.Load(pathThue);
                    XmlNodeList nodeList3 = doc3.GetElementsByTagName("Item");

                    foreach (XmlNode node3 in nodeList3)
                    {
                        value = node3.Attributes["Value"].Value;
                        string[] RowItem = Regex.Split(value, "###");
                        // Item values are split on "###", with id at element 0 and name at element
                        // 1. A repeated id or name throws on Add, and the method returns null.
                        string _id = RowItem[0];
                        string _ten = RowItem[1];
                        dicTmp.Add(_id, _ten);
                        dicTmpByTen.Add(RowItem[1], RowItem);
                    }
                    dicDMThueBVMT = dicTmpByTen;
                    dicDMThueBVMTTmp = dicTmp;

                    return dicTmp;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Loads the Cell elements of the given file. Only rows with at least three elements and
        /// element 2 equal to "1" are kept, with element 0 as id and element 1 as name. A missing
        /// file gives null. A repeated id or name throws on Add, and the method returns null.
        /// </summary>
        public Dictionary<string, string> GetDMNganhNgheKD(string pathFile)
        {
            try
            {
                var pathDm = pathFile;

                if (dicDMNganhNgheKDTmp.Count > 0)
                    return dicDMNganhNgheKDTmp;
                else
                {
                    Dictionary<string, string[]> dicTmpByTen = new Dictionary<string, string[]>();
                    Dictionary<string, string> dicTmp = new Dictionary<string, string>();

                    //Load du lieu tuyen

                    XmlDocument doc3 = new XmlDocument();
                    doc3.XmlResolver = null;
                    if (!System.IO.File.Exists(pathDm)) return null;
                    doc3.Load(pathDm);
                    XmlNodeList nodeList3 = doc3.GetElementsByTagName("Cell");

                    foreach (XmlNode node3 in nodeList3)
                    {
                        string value = node3.Attributes["Value"].Value;
                        string[] RowItem = Regex.Split(value, "###");
                        if (RowItem.Length > 2 && RowItem[2] == "1")
                        {
                            string _id = RowItem[0];
                            string _ten = RowItem[1];
                            dicTmp.Add(_id, _ten);
                            dicTmpByTen.Add(RowItem[1], RowItem);
                        }

                    }
                    dicDMNganhNgheKD = dicTmpByTen;
                    dicDMNganhNgheKDTmp = dicTmp;

                    return dicTmp;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Loads DM_NHOMNGANHNGHE.xml from the given folder. Items with at least two elements are
        /// kept, id at element 0 and name at element 1, and the name map feeds CellEditchange_1.
        /// </summary>
        public Dictionary<string, string> GetDMNhomNganhNgheKD(string pathFile)
        {
            try
            {
                var pathDm = pathFile + "\\" + "DM_NHOMNGANHNGHE.xml";

                if (dicDMNhomNganhNgheKDTmp.Count > 0)
                    return dicDMNhomNganhNgheKDTmp;
                else
                {
                    Dictionary<string, string[]> dicTmpByTen = new Dictionary<string, string[]>();
                    Dictionary<string, string> dicTmp = new Dictionary<string, string>();

                    //Load du lieu tuyen

                    XmlDocument doc3 = new XmlDocument();
                    doc3.XmlResolver = null;
                    if (!System.IO.File.Exists(pathDm)) return null;
                    doc3.Load(pathDm);
                    XmlNodeList nodeList3 = doc3.GetElementsByTagName("Item");

                    foreach (XmlNode node3 in nodeList3)
                    {
                        string value = node3.Attributes["Value"].Value;
                        string[] RowItem = Regex.Split(value, "###");
                        if (RowItem.Length > 1)
                        {
                            string _id = RowItem[0];
                            string _ten = RowItem[1];
                            dicTmp.Add(_id, _ten);
                            dicTmpByTen.Add(RowItem[1], RowItem);
                        }

                    }
                    dicDMNhomNganhNgheKD = dicTmpByTen;
                    dicDMNhomNganhNgheKDTmp = dicTmp;

                    return dicTmp;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Loads the older XML form of the "ttdb" catalog. Rows need at least five elements. The id
        /// is element 1, and the display name adds the rate. Repeated ids or names are skipped, so
        /// the first one wins.
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDB(string pathFile)
        {
            try
            {
                var dmThueDB = pathFile;
                if (dicDMThueDBTmp.Count > 0)
                    return dicDMThueDBTmp;
                else
                {
                    Dictionary<string, string[]> dicTmpByTen = new Dictionary<string, string[]>();
                    Dictionary<string, string> dicTmp = new Dictionary<string, string>();

                    //Load du lieu tuyen

                    XmlDocument doc3 = new XmlDocument();
                    doc3.XmlResolver = null;
                    if (!System.IO.File.Exists(dmThueDB)) return null;
                    doc3.Load(dmThueDB);
                    XmlNodeList nodeList3 = doc3.GetElementsByTagName("Cell");

                    foreach (XmlNode node3 in nodeList3)
                    {
                        string value = node3.Attributes["Value"].Value;
                        string[] RowItem = Regex.Split(value, "###");
                        if (RowItem.Length > 4)
                        {
                            string _id = RowItem[1];
                            // For example, name "Beer" and rate "65" give "Beer (65%)". The
                            // CellEditchange_0 lookup must match this text exactly.
                            string _ten = RowItem[2].Trim() + " (" + RowItem[4].Trim() + "%)";
                            if (!dicTmp.ContainsKey(_id)) dicTmp.Add(_id, _ten);
                            if (!dicTmpByTen.ContainsKey(_ten)) dicTmpByTen.Add(_ten, RowItem);
                        }
                    }
                    dicDMThueDB = dicTmpByTen;
                    dicDMThueDBTmp = dicTmp;

                    return dicTmp;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Loads the "ttdb" catalog from a list of sources in the same JSON or XML forms as the
        /// other New loaders. The display names here put a space before "%", for example "Beer (65
        /// %)", unlike GetDMThueTieuThuDB.
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDBNew(List<HTKKDanhmuc.PathDm> pathDms)
        {
            try
            {
                if (dicDMThueDBTmp.Count > 0)
                    return dicDMThueDBTmp;
                else
                {
                    HTKKDanhmuc.CatalogItem item;
                    Dictionary<string, string[]> dicTmpByTen = new Dictionary<string, string[]>();
                    Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                    HTKKSerializer.Serializer serializer = new HTKKSerializer.Serializer();

                    //Load cấu hình mẫu và đơn giá tính
                    if (pathDms == null || pathDms.Count == 0)
                    {
                        return null;
                    }
                    foreach (HTKKDanhmuc.PathDm itemPD in pathDms)
                    {
                        if (itemPD == null)
                            continue;
                        if (itemPD.dmNew)
                        {
                            if (HTKKFormater.isNullString(itemPD.pathDataDm) || HTKKFormater.isNullString(itemPD.pathSaveInt)) continue;

                            var pathSaveDataFile = itemPD.pathSaveDataFile;
                            if (!System.IO.File.Exists(pathSaveDataFile)) pathSaveDataFile = itemPD.pathSaveInt;

                            string json = System.IO.File.ReadAllText(pathSaveDataFile);
                            HTKKDanhmuc.dmconfig cf = serializer.Deserialize<HTKKDanhmuc.dmconfig>(json);

                            json = System.IO.File.ReadAllText(itemPD.pathDataDm);
                            HTKKDanhmuc.danhmuc dm = serializer.Deserialize<HTKKDanhmuc.danhmuc>(json);

                            if (dm != null && dm.items.Count > 0 && cf != null && cf.dmcfs.Count > 0)
                            {
                                //Load Danh mục
                                List<HTKKDanhmuc.CatalogItem> items = dm.items;

                                HTKKDanhmuc.CatalogConfigEntry dmcf = null;
                                foreach (var c in cf.dmcfs)
                                {

                                    if (!HTKKFormater.isNullString(c.type) && c.type.Equals(dm.type))
                                    {
                                        dmcf = c;
                                        break;
                                    }
                                }
                                if (dmcf == null || dmcf.cells == null || dmcf.cells.Count == 0)
                                    return null;
                                for (int i = 0; i < items.Count; i++)
                                {
                                    item = items[i];
                                    if (HTKKFormater.isNullString(dmcf.active))
                                    {
                                        if (!HTKKFormater.isNullString(item.check) && Convert.ToBoolean(item.check))
                                        {
                                            var RowItem = new string[] { item.id, item.ma, item.ten, item.dvt, item.thuesuat, "0", "1" };

                                            //Load dong do du lieu
                                            string _id = RowItem[1];
                                            string _ten = RowItem[2];

                                            //Khởi tạo tên node nếu có thuế suất
                                            if (!string.IsNullOrEmpty(item.thuesuat))
                                            {
                                                _ten = _ten + " (" + item.thuesuat + " %)";
                                            }
                                            // Both dictionaries are passed by ref to
                                            // GeneralFunctions.GetParentDanhMuc with the item's
                                            // parent code and the full item list, before the item
                                            // itself is added.
                                            GeneralFunctions.GetParentDanhMuc(ref dicTmp, ref dicTmpByTen, item.macha, dm.items);
                                            if (!dicTmp.ContainsKey(_id)) dicTmp.Add(_id, _ten);
                                            if (!dicTmpByTen.ContainsKey(_ten)) dicTmpByTen.Add(_ten, RowItem);
                                        }
                                    }
                                    else
                                    {

                                        if (dmcf.active.IndexOf("~" + item.id + "~") > -1)
                                        {
                                            // This branch needs check to be exactly "true"
                                            // (case-sensitive) and skips the item when it is null.
                                            // The branch without an active list accepts any casing.
                                            if ("true".Equals(item.check))
                                            {
                                                var RowItem = new string[] { item.id, item.ma, item.ten, item.dvt, item.thuesuat, "0", "1" };

                                                //Load dong do du lieu
                                                string _id = RowItem[1];
                                                string _ten = RowItem[2];

                                                //Khởi tạo tên node nếu có thuế suất
                                                if (!string.IsNullOrEmpty(item.thuesuat))
                                                {
                                                    _ten = _ten + " (" + item.thuesuat + " %)";
                                                }
                                                GeneralFunctions.GetParentDanhMuc(ref dicTmp, ref dicTmpByTen, item.macha, dm.items);
                                                if (!dicTmp.ContainsKey(_id)) dicTmp.Add(_id, _ten);
                                                if (!dicTmpByTen.ContainsKey(_ten)) dicTmpByTen.Add(_ten, RowItem);
                                            }

                                        }
                                    }
                                }
                            }


                        }
                        else
                        {

                            var pathSaveDataFileOld = itemPD.pathSaveDataFileOld;
                            if (!System.IO.File.Exists(pathSaveDataFileOld)) pathSaveDataFileOld = itemPD.pathSaveIntOld;
                            //Load du lieu tuyen
                            XmlDocument doc3 = new XmlDocument();
                            doc3.XmlResolver = null;
                            doc3.Load(pathSaveDataFileOld);
                            XmlNodeList nodeList3 = doc3.GetElementsByTagName("Cell");

                            foreach (XmlNode node3 in nodeList3)
                            {
                                string value = node3.Attributes["Value"].Value;
                                string[] RowItem = Regex.Split(value, "###");

                                if (RowItem.Length > 2)
                                {
                                    // Old-format rows need at least three elements and a last
                                    // element of "1". The rate is appended only when a fifth
                                    // element exists and has text.
                                    if (RowItem[RowItem.Length - 1] == "1")
                                    {
                                        string _id = RowItem[1];
                                        string _ten = RowItem[2].Trim();

                                        //Khởi tạo tên node nếu có thuế suất
                                        var ThueSuatTheoMa = RowItem.Length > 4 ? RowItem[4].Trim() : "";
                                        if (!string.IsNullOrEmpty(ThueSuatTheoMa))
                                        {
                                            _ten = _ten + " (" + ThueSuatTheoMa + " %)";
                                        }

                                        if (!dicTmp.ContainsKey(_id)) dicTmp.Add(_id, _ten);
                                        if (!dicTmpByTen.ContainsKey(_ten)) dicTmpByTen.Add(_ten, RowItem);
                                    }
                                }
                            }
                        }
                    }
                    dicDMThueDB = dicTmpByTen;
                    dicDMThueDBTmp = dicTmp;
                    return dicTmp;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Runs when sheet 1 is refreshed. It rewrites the sheet 1 presence flag, zeroes all
        /// sixteen total cells of rows ct28 to ct31, and re-checks the check-box and sheet
        /// combination, passing the period saved by AutoBindData_0.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int actionType)
        {
            try
            {
                SheetView vi = winFpSpread.Sheets[1];
                CheckPhuLuc(winFpSpread, ToKhaiInfo);
                ClearDataCt28DenCt31(winFpSpread, ToKhaiInfo);
                CheckChonPhuLucVaHinhThucKhongThoaMan(winFpSpread.Sheets[0], _PeriodInfo, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Re-checks the check-box and sheet combination after sheet 2 is refreshed.
        /// </summary>
        public void Refresh_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int actionType)
        {
            try
            {
                CheckChonPhuLucVaHinhThucKhongThoaMan(winFpSpread.Sheets[0], _PeriodInfo, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Rewrites the sheet 3 presence flag in AC_48 and copies the b and d totals from columns
        /// AG and AH.
        /// </summary>
        public void Refresh_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int actionType)
        {
            try
            {
                var vi = winFpSpread.Sheets[0];
                var itemCell = vi.Cells[cellPhuLuc01_3[HTKKConst.CONST_ROW_ID_TEMPLATE], cellPhuLuc01_3[HTKKConst.CONST_COL_ID_TEMPLATE]];
                itemCell.Value =  (ToKhaiInfo.SheetInfos[3] == null) ? 0 : 1;
                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same steps as Refresh_1 without the combination check, so the marks on the check boxes
        /// are not updated.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                CheckPhuLuc(winFpSpread, ToKhaiInfo);
                ClearDataCt28DenCt31(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same steps as Refresh_3.
        /// </summary>
        public void ClearData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                var vi = winFpSpread.Sheets[0];
                var itemCell = vi.Cells[cellPhuLuc01_3[HTKKConst.CONST_ROW_ID_TEMPLATE], cellPhuLuc01_3[HTKKConst.CONST_COL_ID_TEMPLATE]];
                itemCell.Value = (ToKhaiInfo.SheetInfos[3] == null) ? 0 : 1;
                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// After an XML import, fills AE, the sub-item code, for every row of tables 1 onward of
        /// sheet 0. Any error is logged and then rethrown to the caller.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView vi = winFpSpread.Sheets[0];
                var tableInfo = ToKhaiInfo.SheetInfos[0];

                int col5MaTTDB = HTKKFile.ColumnLettersToIndex("AB");
                int col5MaTieuMuc = HTKKFile.ColumnLettersToIndex("AE");
                int col5Loai = HTKKFile.ColumnLettersToIndex("AC");

                // Table 0 is skipped. Rows with an empty AB get an empty sub-item code in AE. The
                // code is looked up for the row's type in AC.
                for (int iTable = 1; iTable < tableInfo.Tables.Count; iTable++)
                {
                    var table = tableInfo.Tables[iTable];
                    var location = table.Location;
                    var dataRow = location.DataLocationTemplateRowStart;
                    var tableRows = table.RowsValues;


                    for (int i = 0; i < tableRows.Count; i++)
                    {
                        string valueTTDB = vi.Cells[dataRow + i - 1, col5MaTTDB - 1].Text.Trim();
                        string valueMaTieuMuc = "";
                        string loai = vi.Cells[dataRow + i - 1, col5Loai - 1].Text.Trim();
                        if (!string.IsNullOrEmpty(valueTTDB))
                        {
                            if (loai == "bvmt")
                                valueMaTieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(valueTTDB, "BVMT");
                            else if (loai == "tain2")
                                valueMaTieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(valueTTDB, "PBVMT");
                            else if (loai == "tain1")
                            {
                                // For "tain1" rows the code comes from the catalog item with the
                                // same ma. When none is found, the existing AE text is kept.
                                HTKKDanhmuc.CatalogItem itemKS = _dmKSData == null ? null : _dmKSData.Find(x => valueTTDB.Equals(x.ma));
                                valueMaTieuMuc = itemKS != null ? itemKS.matieumuc : vi.Cells[dataRow + i - 1, col5MaTieuMuc - 1].Text;
                            }
                            else
                                valueMaTieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(valueTTDB, "TTDB");
                        }
                        // Rows with an empty AB get an empty AE, clearing any code already there.
                        vi.Cells[dataRow + i - 1, col5MaTieuMuc - 1].Value = valueMaTieuMuc;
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
        /// Returns the provincial price of the catalog item whose id equals the given key, or 0.
        /// Errors are logged and rethrown.
        /// </summary>
        public double getDonGia(String ma)
        {
            try
            {
                double rs = 0;
                var data = new
                {
                    ma = ma,
                };
                // An empty key or an empty _dmKSData gives 0 without searching.
                if (!HTKKFormater.isNullString(data.ma) && _dmKSData != null && _dmKSData.Count > 0)
                {
                    // The item whose key equals the given key supplies the price. Without a
                    // positive cqtgia the price is 0.
                    HTKKDanhmuc.CatalogItem itemKS = _dmKSData.Find(x => x.id == data.ma);
                    if (itemKS != null)
                    {
                        if (ConvertHelpers.ToNumber(itemKS.cqtgia, ".") > 0)
                        {
                            rs = ConvertHelpers.ConvertToDouble1(ConvertHelpers.ToNumber(itemKS.cqtgia, "."));
                        }
                    }

                }
                return rs;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks the Q price of one "tain1" row when column Q changes. The row's earlier mark on Q
        /// is cleared first. Only cell marks change here, and the tab colour is left alone. Errors
        /// are logged and rethrown.
        /// </summary>
        public void validateTaiNguyen(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView vi = winFpSpread.Sheets[0];

                int colTT = HTKKFile.ColumnLettersToIndex("Q");
                if (iCol == colTT)
                {
                    var data = new
                    {
                        valColMa = GeneralFunctions.GetValueCustom(vi, (int)(iRow), HTKKFile.ColumnLettersToIndex("AB"), "TextCellType"),
                    };
                    string valColLuyKe = GeneralFunctions.GetValueCustom(vi, (int)(iRow), HTKKFile.ColumnLettersToIndex("Q"), "NumberCellType");

                    HTKKFile.RemoveValidate(vi, (int)(iRow - 1), HTKKFile.ColumnLettersToIndex("Q") - 1);
                    // A zero or empty Q is not checked, so clearing the price also removes the
                    // mark.
                    if (!HTKKFormater.isNullString(data.valColMa) && _dmKSData != null && _dmKSData.Count > 0 &&
                            ConvertHelpers.ToNumber(valColLuyKe, ".") != 0
                    )
                    {
                        bool passed = true;
                        HTKKDanhmuc.CatalogItem itemKS = _dmKSData.Find(x => data.valColMa.Equals(x.ma));
                        if (itemKS != null)
                        {
                            if (ConvertHelpers.ToNumber(itemKS.cqtgia, ".") > 0)
                            {
                                passed = false;
                                if (ConvertHelpers.ToNumber(valColLuyKe, ".") < ConvertHelpers.ToNumber(itemKS.cqtgia, "."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(vi, (int)(iRow - 1), HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(vi, GeneralFunctions.ArrayCellId("E_35")));
                                }
                            }
                            if (passed)
                            {
                                if (ConvertHelpers.ToNumber(valColLuyKe, ".") < ConvertHelpers.ToNumber(itemKS.giatoithieu, "."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(vi, (int)(iRow - 1), HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(vi, GeneralFunctions.ArrayCellId("E_34")));
                                }
                            }
                        }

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
        /// Copies the totals computed in hidden column AJ into the L and T cells of rows ct28 to
        /// ct31 on sheet 0. Both cells of a row get the same AJ value. Nothing happens while sheet
        /// info 1 is null.
        /// </summary>
        public void ThayDoiToKhai28Den31_a_c(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            SheetView vi = winFpSpread.Sheets[1];
            if (vi == null || ToKhaiInfo.SheetInfos[1] == null) return;
            SheetView viTK = winFpSpread.Sheets[0];
            int tblRow = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;

            int col11 = HTKKFile.ColumnLettersToIndex("K");
            int col14 = HTKKFile.ColumnLettersToIndex("N");
            int col15 = HTKKFile.ColumnLettersToIndex("O");
            int col16 = HTKKFile.ColumnLettersToIndex("P");
            int col18 = HTKKFile.ColumnLettersToIndex("R");
            int colCt28b = HTKKFile.ColumnLettersToIndex("W");
            int colCt28a_c = HTKKFile.ColumnLettersToIndex("AJ");
            int colCt29a_251_c = HTKKFile.ColumnLettersToIndex("AI");

            viTK.Cells[ct28a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct28a[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = viTK.Cells[ct28a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, colCt28a_c - 1].Value;
            viTK.Cells[ct28c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct28c[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = viTK.Cells[ct28c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, colCt28a_c - 1].Value;

            viTK.Cells[ct29a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct29a[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = viTK.Cells[ct29a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, colCt28a_c - 1].Value;
            viTK.Cells[ct29c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct29c[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = viTK.Cells[ct29a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, colCt28a_c - 1].Value;

            viTK.Cells[ct30a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct30a[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = viTK.Cells[ct30a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, colCt28a_c - 1].Value;
            viTK.Cells[ct30c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct30c[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = viTK.Cells[ct30a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, colCt28a_c - 1].Value;

            viTK.Cells[ct31a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct31a[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = viTK.Cells[ct31a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, colCt28a_c - 1].Value;
            viTK.Cells[ct31c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct31c[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = viTK.Cells[ct31a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, colCt28a_c - 1].Value;
        }

        /// <summary>
        /// Zeroes the a, b, c and d cells of rows ct28 to ct31, all shifted by the table 0 offset.
        /// </summary>
        public void ClearDataCt28DenCt31(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            int tblRow = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
            SheetView viTK = winFpSpread.Sheets[0];

            viTK.Cells[ct28a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct28a[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;
            viTK.Cells[ct29a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct29a[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;
            viTK.Cells[ct30a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct30a[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;
            viTK.Cells[ct31a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct31a[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;

            viTK.Cells[ct28b[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct28b[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;
            viTK.Cells[ct29b[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct29b[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;
            viTK.Cells[ct30b[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct30b[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;
            viTK.Cells[ct31b[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct31b[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;

            viTK.Cells[ct28c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct28c[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;
            viTK.Cells[ct29c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct29c[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;
            viTK.Cells[ct30c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct30c[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;
            viTK.Cells[ct31c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct31c[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;

            viTK.Cells[ct28d[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct28d[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;
            viTK.Cells[ct29d[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct29d[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;
            viTK.Cells[ct30d[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct30d[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;
            viTK.Cells[ct31d[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct31d[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;
        }

        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            return true;
        }

        /// <summary>
        /// Applies the lock and default pattern for the ticked filing-type boxes. Yearly periods
        /// lock the agent block ct22 to ct27. Then the first matching case runs: TCCNKhaiNopThay,
        /// then ThueKhoan together with ChuyenDoi, then any of ThueKhoan, Ps or KeKhai. With
        /// isDefault, header data is copied into one block and the other block is emptied. ct07 and
        /// ct14 to ct16 end up locked in every case.
        /// </summary>
        public void ThayDoiCacHinhThucKeKhai(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo, bool isDefault)
        {
            int colC1 = HTKKFile.ColumnLettersToIndex("F");
            int tblRowCT05 = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
            if (PeriodInfo.KieuKy == "Y")
            {
                {
                    sView.Cells[ct22[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct22[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = true;
                    sView.Cells[ct23[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct23[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = true;
                    sView.Cells[ct24[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct24[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = true;
                    sView.Cells[ct25[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct25[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = true;
                    sView.Cells[ct26[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct26[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = true;
                    sView.Cells[ct27[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct27[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = true;
                }
            }

            #region set HinhThucKeKhai
            // First case: table 0 is cut to one row and locked, the total cells are unlocked
            // without being cleared, and the static cells of the taxpayer part are reset to their
            // defaults and locked.
            if (Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[HTKKConst.CONST_ROW_ID_TEMPLATE], TCCNKhaiNopThay[HTKKConst.CONST_COL_ID_TEMPLATE]].Value))
            {
                LockAndDeleteNN(sView, ToKhaiInfo, true, true);
                // The offset is read again because LockAndDeleteNN may have removed rows from
                // table 0. The old value would address cells that have moved up.
                tblRowCT05 = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                LockAndDeleteABC(sView, ToKhaiInfo, false, false);
                for (int i = 0; i < ToKhaiInfo.SheetInfos[0].StaticCells.Count; i++)
                {
                    int iRowDT = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.RowIndex;
                    int iCellDT = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.ColIndex;
                    string valCellDT = ToKhaiInfo.SheetInfos[0].StaticCells[i].DefaultValue;
                    // The range runs from the row after ct05 to one row past ct17_1, shifted by
                    // the table 0 offset, so it covers the static cells of the taxpayer part.
                    if (iRowDT >= ct05[HTKKConst.CONST_ROW_ID_TEMPLATE] + 1 && iRowDT < ct17_1[HTKKConst.CONST_ROW_ID_TEMPLATE] + 2 + tblRowCT05)
                    {
                        sView.Cells[iRowDT - 1, iCellDT - 1].Value = valCellDT;
                        sView.Cells[iRowDT - 1, iCellDT - 1].Locked = true;
                    }
                }
                if (isDefault)
                {
                    sView.Cells[ct04[HTKKConst.CONST_ROW_ID_TEMPLATE], ct04[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = "";
                    sView.Cells[ct07[HTKKConst.CONST_ROW_ID_TEMPLATE], ct07[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = "";
                    sView.Cells[ct14[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct14[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = "";
                    sView.Cells[ct15[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct15[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = "";
                    sView.Cells[ct16[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct16[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = "";

                    // In this case the header details fill the agent cells ct22 to ct27, and the
                    // taxpayer name, tax code and contact cells are emptied.
                    sView.Cells[ct22[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct22[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = _HeaderInfo.tenNNT;
                    sView.Cells[ct23[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct23[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = _HeaderInfo.mst;
                    // The address is joined with " - ". For example, street "12 A", district "D1"
                    // and province "P" give "12 A - D1 - P".
                    sView.Cells[ct24[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct24[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = (_HeaderInfo.dchiNNT + " - " + _HeaderInfo.tenHuyenNNT + " - " + _HeaderInfo.tenTinhNNT);
                    sView.Cells[ct25[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct25[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = _HeaderInfo.dthoaiNNT;
                    sView.Cells[ct26[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct26[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = _HeaderInfo.faxNNT;
                    sView.Cells[ct27[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct27[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = _HeaderInfo.emailNNT;
                }
                sView.Cells[ct22[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct22[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = true;
                sView.Cells[ct23[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct23[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = true;
                sView.Cells[ct24[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct24[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = true;
                sView.Cells[ct25[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct25[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = true;
                sView.Cells[ct26[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct26[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = true;
                sView.Cells[ct27[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct27[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = true;
            }
            else if (Convert.ToBoolean(sView.Cells[HKD_CNKDNopThueKhoan[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKDNopThueKhoan[HTKKConst.CONST_COL_ID_TEMPLATE]].Value)
                    && Convert.ToBoolean(sView.Cells[HKDChuyenDoiPpTinhThue[HTKKConst.CONST_ROW_ID_TEMPLATE], HKDChuyenDoiPpTinhThue[HTKKConst.CONST_COL_ID_TEMPLATE]].Value))
            {
                // Second case: ThueKhoan and ChuyenDoi are both ticked. Table 0 is unlocked and
                // the taxpayer part is unlocked, while the total cells and the rows of the later
                // tables are locked and cleared.
                LockAndDeleteNN(sView, ToKhaiInfo, false, false);
                tblRowCT05 = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;

                for (int i = 0; i < ToKhaiInfo.SheetInfos[0].StaticCells.Count; i++)
                {
                    int iRowDT = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.RowIndex;
                    int iCellDT = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.ColIndex;
                    string valCellDT = ToKhaiInfo.SheetInfos[0].StaticCells[i].DefaultValue;
                    //Loai tru cac chi tieu: phần b Kỳ tính thuế
                    if (iRowDT >= ct05[HTKKConst.CONST_ROW_ID_TEMPLATE] + 1 && iRowDT < ct17_1[HTKKConst.CONST_ROW_ID_TEMPLATE] + 2 + tblRowCT05)
                    {
                        sView.Cells[iRowDT - 1, iCellDT - 1].Locked = false;
                    }
                }
                LockAndDeleteABC(sView, ToKhaiInfo, true, true);

                if (isDefault)
                {
                    sView.Cells[ct04[HTKKConst.CONST_ROW_ID_TEMPLATE], ct04[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = _HeaderInfo.tenNNT;
                    sView.Cells[ct07[HTKKConst.CONST_ROW_ID_TEMPLATE], ct07[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = _HeaderInfo.mst;
                    sView.Cells[ct14[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct14[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = _HeaderInfo.dthoaiNNT;
                    sView.Cells[ct15[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct15[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = _HeaderInfo.faxNNT;
                    sView.Cells[ct16[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct16[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = _HeaderInfo.emailNNT;

                    sView.Cells[ct22[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct22[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = "";
                    sView.Cells[ct23[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct23[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = "";
                    sView.Cells[ct24[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct24[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = "";
                    sView.Cells[ct25[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct25[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = "";
                    sView.Cells[ct26[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct26[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = "";
                    sView.Cells[ct27[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct27[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = "";
                }
            }
            else if (Convert.ToBoolean(sView.Cells[HKD_CNKDNopThueKhoan[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKDNopThueKhoan[HTKKConst.CONST_COL_ID_TEMPLATE]].Value)
                    || Convert.ToBoolean(sView.Cells[CNKDNopPs[HTKKConst.CONST_ROW_ID_TEMPLATE], CNKDNopPs[HTKKConst.CONST_COL_ID_TEMPLATE]].Value)
                        || Convert.ToBoolean(sView.Cells[HKD_CNKDNopKeKhai[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKDNopKeKhai[HTKKConst.CONST_COL_ID_TEMPLATE]].Value)
                        )
            {
                // Third case: the taxpayer part, ct05, ct09, table 0 and the later tables are
                // unlocked and nothing is deleted. The defaults put the header details into the
                // taxpayer cells and empty the agent cells.
                tblRowCT05 = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                for (int i = 0; i < ToKhaiInfo.SheetInfos[0].StaticCells.Count; i++)
                {
                    int iRowDT = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.RowIndex;
                    int iCellDT = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.ColIndex;
                    string valCellDT = ToKhaiInfo.SheetInfos[0].StaticCells[i].DefaultValue;
                    //Loai tru cac chi tieu: phần b Kỳ tính thuế
                    if (iRowDT >= ct05[HTKKConst.CONST_ROW_ID_TEMPLATE] + 1 && iRowDT < ct17_1[HTKKConst.CONST_ROW_ID_TEMPLATE] + 2 + tblRowCT05)
                    {
                        sView.Cells[iRowDT - 1, iCellDT - 1].Locked = false;
                    }
                }

                sView.Cells[ct05[HTKKConst.CONST_ROW_ID_TEMPLATE], ct05[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = false;
                sView.Cells[ct09[HTKKConst.CONST_ROW_ID_TEMPLATE], ct09[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = false;

                LockAndDeleteNN(sView, ToKhaiInfo, false, false);
                LockAndDeleteABC(sView, ToKhaiInfo, false, false);
                if (isDefault)
                {
                    sView.Cells[ct04[HTKKConst.CONST_ROW_ID_TEMPLATE], ct04[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = _HeaderInfo.tenNNT;
                    sView.Cells[ct07[HTKKConst.CONST_ROW_ID_TEMPLATE], ct07[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = _HeaderInfo.mst;
                    sView.Cells[ct14[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct14[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = _HeaderInfo.dthoaiNNT;
                    sView.Cells[ct15[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct15[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = _HeaderInfo.faxNNT;
                    sView.Cells[ct16[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct16[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = _HeaderInfo.emailNNT;

                    sView.Cells[ct22[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct22[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = "";
                    sView.Cells[ct23[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct23[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = "";
                    sView.Cells[ct24[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct24[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = "";
                    sView.Cells[ct25[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct25[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = "";
                    sView.Cells[ct26[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct26[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = "";
                    sView.Cells[ct27[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct27[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = "";
                }
            }

            // Runs after every case, so these cells stay read-only whichever box is ticked.
            sView.Cells[ct07[HTKKConst.CONST_ROW_ID_TEMPLATE], ct07[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = true;
            sView.Cells[ct14[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct14[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = true;
            sView.Cells[ct15[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct15[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = true;
            sView.Cells[ct16[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct16[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = true;
            #endregion            
        }

        /// <summary>
        /// Sets the allowed check boxes for the period type. In the locking arguments, true means
        /// locked. Yearly periods tick ThueKhoan when defaulting and leave only ChuyenDoi open.
        /// Monthly and quarterly periods clear all boxes and leave TCCNKhaiNopThay and KeKhai open.
        /// Day periods clear all boxes and leave Ps and TCCNKhaiNopThay open.
        /// </summary>
        public void RangBuocKyTinhThueHinhThucKeKhai(SheetView sView, HTKKPeriodInfo PeriodInfo, bool isDefault)
        {
            if (PeriodInfo.KieuKy == "Y")
            {
                if (isDefault)
                {
                    SetHinhThucKeKhai(sView, true, false, false, false, false, false);
                }
                LockUnlockHinhThucKeKhai(sView, true, true, true, true, true, false);
            }
            if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "Q")
            {
                if (isDefault)
                {
                    SetHinhThucKeKhai(sView, false, false, false, false, false, false);
                }
                LockUnlockHinhThucKeKhai(sView, true, true, false, false, true, true);
            }
            if (PeriodInfo.KieuKy == "D")
            {
                if (isDefault)
                {
                    SetHinhThucKeKhai(sView, false, false, false, false, false, false);
                }
                LockUnlockHinhThucKeKhai(sView, true, false, false, true, true, true);
            }
        }

        /// <summary>
        /// Runs when a box in column B changes. If the changed row is one of the boxes open for the
        /// period and the box is now ticked, that box becomes the only ticked one and the lock
        /// pattern is reapplied. Unticking does nothing here.
        /// </summary>
        public void RangBuocGiuaHinhThucKeKhai(SheetView sView, HTKKPeriodInfo PeriodInfo, int iRow)
        {
            bool HKD_CNKDNopThueKhoanValue = Convert.ToBoolean(sView.Cells[HKD_CNKDNopThueKhoan[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKDNopThueKhoan[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);
            bool CNKDNopPsValue = Convert.ToBoolean(sView.Cells[CNKDNopPs[HTKKConst.CONST_ROW_ID_TEMPLATE], CNKDNopPs[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);
            bool TCCNKhaiNopThayValue = Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[HTKKConst.CONST_ROW_ID_TEMPLATE], TCCNKhaiNopThay[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);
            bool HKD_CNKDNopKeKhaiValue = Convert.ToBoolean(sView.Cells[HKD_CNKDNopKeKhai[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKDNopKeKhai[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);
            bool HKD_CNKD_NNXDDoanhThuValue = Convert.ToBoolean(sView.Cells[HKD_CNKD_NNXDDoanhThu[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKD_NNXDDoanhThu[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);
            bool HKDChuyenDoiPpTinhThueValue = Convert.ToBoolean(sView.Cells[HKDChuyenDoiPpTinhThue[HTKKConst.CONST_ROW_ID_TEMPLATE], HKDChuyenDoiPpTinhThue[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);


            // Nếu tick HKD_CNKDNopKeKhai
            if (iRow == HKD_CNKDNopKeKhai[HTKKConst.CONST_ROW_ID_TEMPLATE] + 1 && HKD_CNKDNopKeKhaiValue != false && (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "Q"))
            {
                SetHinhThucKeKhai(sView, false, false, false, true, false, false);
                LockUnlockHinhThucKeKhai(sView, true, true, false, false, false, true);
            }
            // In monthly and quarterly periods, ticking KeKhai also unlocks NNXDDoanhThu (fifth
            // argument false), while ticking TCCNKhaiNopThay restores the default pattern.
            if (iRow == TCCNKhaiNopThay[HTKKConst.CONST_ROW_ID_TEMPLATE] + 1 && TCCNKhaiNopThayValue != false && (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "Q"))
            {
                SetHinhThucKeKhai(sView, false, false, true, false, false, false);
                LockUnlockHinhThucKeKhai(sView, true, true, false, false, true, true);
            }
            // In day periods Ps and TCCNKhaiNopThay exclude each other, and both stay open.
            if (iRow == CNKDNopPs[HTKKConst.CONST_ROW_ID_TEMPLATE] + 1 && CNKDNopPsValue != false && (PeriodInfo.KieuKy == "D"))
            {
                SetHinhThucKeKhai(sView, false, true, false, false, false, false);
                LockUnlockHinhThucKeKhai(sView, true, false, false, true, true, true);
            }
            if (iRow == TCCNKhaiNopThay[HTKKConst.CONST_ROW_ID_TEMPLATE] + 1 && TCCNKhaiNopThayValue != false && (PeriodInfo.KieuKy == "D"))
            {
                SetHinhThucKeKhai(sView, false, false, true, false, false, false);
                LockUnlockHinhThucKeKhai(sView, true, false, false, true, true, true);
            }
        }

        /// <summary>
        /// Despite the Show names, true locks the cell and false unlocks it.
        /// </summary>
        public void LockUnlockHinhThucKeKhai(SheetView sView, bool HKD_CNKDNopThueKhoanShow, bool CNKDNopPsShow, bool TCCNKhaiNopThayShow, bool HKD_CNKDNopKeKhaiShow, bool HKD_CNKD_NNXDDoanhThuShow, bool HKDChuyenDoiPpTinhThueShow)
        {
            sView.Cells[HKD_CNKDNopThueKhoan[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKDNopThueKhoan[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = HKD_CNKDNopThueKhoanShow;
            sView.Cells[CNKDNopPs[HTKKConst.CONST_ROW_ID_TEMPLATE], CNKDNopPs[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = CNKDNopPsShow;
            sView.Cells[TCCNKhaiNopThay[HTKKConst.CONST_ROW_ID_TEMPLATE], TCCNKhaiNopThay[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = TCCNKhaiNopThayShow;
            sView.Cells[HKD_CNKDNopKeKhai[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKDNopKeKhai[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = HKD_CNKDNopKeKhaiShow;
            sView.Cells[HKD_CNKD_NNXDDoanhThu[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKD_NNXDDoanhThu[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = HKD_CNKD_NNXDDoanhThuShow;
            sView.Cells[HKDChuyenDoiPpTinhThue[HTKKConst.CONST_ROW_ID_TEMPLATE], HKDChuyenDoiPpTinhThue[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = HKDChuyenDoiPpTinhThueShow;
        }

        /// <summary>
        /// Writes the six check-box values in the fixed order ThueKhoan, Ps, TCCNKhaiNopThay,
        /// KeKhai, NNXDDoanhThu, ChuyenDoi.
        /// </summary>
        public void SetHinhThucKeKhai(SheetView sView, bool valueHKD_CNKDNopThueKhoan, bool valueCNKDNopPs, bool valueTCCNKhaiNopThay, bool valueHKD_CNKDNopKeKhai, bool valueHKD_CNKD_NNXDDoanhThu, bool valueHKDChuyenDoiPpTinhThue)
        {
            sView.Cells[HKD_CNKDNopThueKhoan[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKDNopThueKhoan[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = valueHKD_CNKDNopThueKhoan;
            sView.Cells[CNKDNopPs[HTKKConst.CONST_ROW_ID_TEMPLATE], CNKDNopPs[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = valueCNKDNopPs;
            sView.Cells[TCCNKhaiNopThay[HTKKConst.CONST_ROW_ID_TEMPLATE], TCCNKhaiNopThay[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = valueTCCNKhaiNopThay;
            sView.Cells[HKD_CNKDNopKeKhai[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKDNopKeKhai[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = valueHKD_CNKDNopKeKhai;
            sView.Cells[HKD_CNKD_NNXDDoanhThu[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKD_NNXDDoanhThu[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = valueHKD_CNKD_NNXDDoanhThu;
            sView.Cells[HKDChuyenDoiPpTinhThue[HTKKConst.CONST_ROW_ID_TEMPLATE], HKDChuyenDoiPpTinhThue[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = valueHKDChuyenDoiPpTinhThue;
        }

        /// <summary>
        /// Returns false and marks the boxes when the ticked boxes do not fit the attached sheets.
        /// The rules are tested in order, and the first that fails decides the message, read by
        /// code from Message.xml. For example, ThueKhoan alone with sheet 1 attached fails with
        /// message 0564.
        /// </summary>
        public Boolean CheckChonPhuLucVaHinhThucKhongThoaMan(SheetView sView, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            bool HKD_CNKDNopThueKhoanValue = Convert.ToBoolean(sView.Cells[HKD_CNKDNopThueKhoan[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKDNopThueKhoan[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);
            bool CNKDNopPsValue = Convert.ToBoolean(sView.Cells[CNKDNopPs[HTKKConst.CONST_ROW_ID_TEMPLATE], CNKDNopPs[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);
            bool TCCNKhaiNopThayValue = Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[HTKKConst.CONST_ROW_ID_TEMPLATE], TCCNKhaiNopThay[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);
            bool HKD_CNKDNopKeKhaiValue = Convert.ToBoolean(sView.Cells[HKD_CNKDNopKeKhai[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKDNopKeKhai[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);
            bool HKD_CNKD_NNXDDoanhThuValue = Convert.ToBoolean(sView.Cells[HKD_CNKD_NNXDDoanhThu[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKD_NNXDDoanhThu[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);
            bool HKDChuyenDoiPpTinhThueValue = Convert.ToBoolean(sView.Cells[HKDChuyenDoiPpTinhThue[HTKKConst.CONST_ROW_ID_TEMPLATE], HKDChuyenDoiPpTinhThue[HTKKConst.CONST_COL_ID_TEMPLATE]].Value);


            // Earlier marks are removed from these five boxes before the rules run.
            HTKKFile.RemoveValidate(sView, HKD_CNKDNopThueKhoan[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKDNopThueKhoan[HTKKConst.CONST_COL_ID_TEMPLATE]);
            HTKKFile.RemoveValidate(sView, CNKDNopPs[HTKKConst.CONST_ROW_ID_TEMPLATE], CNKDNopPs[HTKKConst.CONST_COL_ID_TEMPLATE]);
            HTKKFile.RemoveValidate(sView, HKD_CNKDNopKeKhai[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKDNopKeKhai[HTKKConst.CONST_COL_ID_TEMPLATE]);
            HTKKFile.RemoveValidate(sView, HKD_CNKD_NNXDDoanhThu[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKD_NNXDDoanhThu[HTKKConst.CONST_COL_ID_TEMPLATE]);
            HTKKFile.RemoveValidate(sView, HKDChuyenDoiPpTinhThue[HTKKConst.CONST_ROW_ID_TEMPLATE], HKDChuyenDoiPpTinhThue[HTKKConst.CONST_COL_ID_TEMPLATE]);

            string ct11;
            // Sheets 1 and 2 may not both be attached. No ticked box, NNXDDoanhThu alone, or
            // ChuyenDoi alone each fail as well.
            if (ToKhaiInfo.SheetInfos[1] != null && ToKhaiInfo.SheetInfos[2] != null)
            {
                ct11 = _xmlMessage.GetMessage("0532");
                ThongBaoVeChonHinhThuc(sView, ct11, false, false, false, false, false, false, true);
                return false;
            }
            else if (!HKD_CNKDNopThueKhoanValue && !CNKDNopPsValue && !TCCNKhaiNopThayValue && !HKD_CNKDNopKeKhaiValue && !HKD_CNKD_NNXDDoanhThuValue && !HKDChuyenDoiPpTinhThueValue)
            {
                ct11 = _xmlMessage.GetMessage("0565");
                ThongBaoVeChonHinhThuc(sView, ct11, false, false, false, false, false, false, true);
                return false;
            }
            else if (HKD_CNKD_NNXDDoanhThuValue && !HKD_CNKDNopThueKhoanValue && !CNKDNopPsValue && !TCCNKhaiNopThayValue && !HKD_CNKDNopKeKhaiValue && !HKDChuyenDoiPpTinhThueValue)
            {
                ct11 = _xmlMessage.GetMessage("0560");
                ThongBaoVeChonHinhThuc(sView, ct11, false, false, false, false, true, false, false);
                return false;
            }
            else if (HKDChuyenDoiPpTinhThueValue && !HKD_CNKDNopThueKhoanValue && !CNKDNopPsValue && !TCCNKhaiNopThayValue && !HKD_CNKDNopKeKhaiValue && !HKD_CNKD_NNXDDoanhThuValue)
            {
                ct11 = _xmlMessage.GetMessage("0561");
                ThongBaoVeChonHinhThuc(sView, ct11, false, false, false, false, false, true, false);
                return false;
            }
            else
            {
                // With TCCNKhaiNopThay ticked, sheet 1 is required, and any other combination of
                // boxes is then accepted.
                if (TCCNKhaiNopThayValue)
                {
                    if (ToKhaiInfo.SheetInfos[1] == null)
                    {
                        ct11 = _xmlMessage.GetMessage("0562");
                        ThongBaoVeChonHinhThuc(sView, ct11, false, false, true, false, false, false, false);
                        return false;
                    }
                }
                else if (!HKD_CNKDNopThueKhoanValue && !CNKDNopPsValue && !TCCNKhaiNopThayValue && HKD_CNKDNopKeKhaiValue && !HKD_CNKD_NNXDDoanhThuValue && !HKDChuyenDoiPpTinhThueValue)
                {
                    // KeKhai ticked alone requires sheet 2.
                    if (ToKhaiInfo.SheetInfos[2] == null)
                    {
                        ct11 = _xmlMessage.GetMessage("0563");
                        ThongBaoVeChonHinhThuc(sView, ct11, false, false, false, true, false, false, false);
                        return false;
                    }
                }
                else if (!(!HKD_CNKDNopThueKhoanValue && !CNKDNopPsValue && !TCCNKhaiNopThayValue && HKD_CNKDNopKeKhaiValue && HKD_CNKD_NNXDDoanhThuValue && !HKDChuyenDoiPpTinhThueValue))
                {
                    // Any other combination except exactly KeKhai with NNXDDoanhThu must have
                    // neither sheet 1 nor sheet 2 attached.
                    if (ToKhaiInfo.SheetInfos[1] != null || ToKhaiInfo.SheetInfos[2] != null)
                    {
                        ct11 = _xmlMessage.GetMessage("0564");
                        ThongBaoVeChonHinhThuc(sView, ct11, false, false, false, false, false, false, true);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Marks check boxes pink with the message. A box whose Show argument is true is always
        /// marked. With all, the ticked boxes are marked when any box is ticked, and every unlocked
        /// box is marked when none is ticked, showing the choices still open.
        /// </summary>
        public void ThongBaoVeChonHinhThuc(SheetView sView, string message
                , bool HKD_CNKDNopThueKhoanShow, bool CNKDNopPsShow, bool TCCNKhaiNopThayShow
                , bool HKD_CNKDNopKeKhaiShow, bool HKD_CNKD_NNXDDoanhThuShow, bool HKDChuyenDoiPpTinhThueShow, bool all)
        {
            bool isChechedAll = false;
            if (
                Convert.ToBoolean(sView.Cells[HKD_CNKDNopThueKhoan[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKDNopThueKhoan[HTKKConst.CONST_COL_ID_TEMPLATE]].Value)
                || Convert.ToBoolean(sView.Cells[CNKDNopPs[HTKKConst.CONST_ROW_ID_TEMPLATE], CNKDNopPs[HTKKConst.CONST_COL_ID_TEMPLATE]].Value)
                || Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[HTKKConst.CONST_ROW_ID_TEMPLATE], TCCNKhaiNopThay[HTKKConst.CONST_COL_ID_TEMPLATE]].Value)
                || Convert.ToBoolean(sView.Cells[HKD_CNKDNopKeKhai[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKDNopKeKhai[HTKKConst.CONST_COL_ID_TEMPLATE]].Value)
                || Convert.ToBoolean(sView.Cells[HKD_CNKD_NNXDDoanhThu[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKD_NNXDDoanhThu[HTKKConst.CONST_COL_ID_TEMPLATE]].Value)
                || Convert.ToBoolean(sView.Cells[HKDChuyenDoiPpTinhThue[HTKKConst.CONST_ROW_ID_TEMPLATE], HKDChuyenDoiPpTinhThue[HTKKConst.CONST_COL_ID_TEMPLATE]].Value)
            ) isChechedAll = true;

            if (isChechedAll)
            {
                if (HKD_CNKDNopThueKhoanShow || (all && Convert.ToBoolean(sView.Cells[HKD_CNKDNopThueKhoan[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKDNopThueKhoan[HTKKConst.CONST_COL_ID_TEMPLATE]].Value)))
                    HTKKFile.SetNodeBackGroundPink(sView, HKD_CNKDNopThueKhoan[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKDNopThueKhoan[HTKKConst.CONST_COL_ID_TEMPLATE], message);
                if (CNKDNopPsShow || (all && Convert.ToBoolean(sView.Cells[CNKDNopPs[HTKKConst.CONST_ROW_ID_TEMPLATE], CNKDNopPs[HTKKConst.CONST_COL_ID_TEMPLATE]].Value)))
                    HTKKFile.SetNodeBackGroundPink(sView, CNKDNopPs[HTKKConst.CONST_ROW_ID_TEMPLATE], CNKDNopPs[HTKKConst.CONST_COL_ID_TEMPLATE], message);
                if (TCCNKhaiNopThayShow || (all && Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[HTKKConst.CONST_ROW_ID_TEMPLATE], TCCNKhaiNopThay[HTKKConst.CONST_COL_ID_TEMPLATE]].Value)))
                    HTKKFile.SetNodeBackGroundPink(sView, TCCNKhaiNopThay[HTKKConst.CONST_ROW_ID_TEMPLATE], TCCNKhaiNopThay[HTKKConst.CONST_COL_ID_TEMPLATE], message);
                if (HKD_CNKDNopKeKhaiShow || (all && Convert.ToBoolean(sView.Cells[HKD_CNKDNopKeKhai[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKDNopKeKhai[HTKKConst.CONST_COL_ID_TEMPLATE]].Value)))
                    HTKKFile.SetNodeBackGroundPink(sView, HKD_CNKDNopKeKhai[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKDNopKeKhai[HTKKConst.CONST_COL_ID_TEMPLATE], message);
                if (HKD_CNKD_NNXDDoanhThuShow || (all && Convert.ToBoolean(sView.Cells[HKD_CNKD_NNXDDoanhThu[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKD_NNXDDoanhThu[HTKKConst.CONST_COL_ID_TEMPLATE]].Value)))
                    HTKKFile.SetNodeBackGroundPink(sView, HKD_CNKD_NNXDDoanhThu[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKD_NNXDDoanhThu[HTKKConst.CONST_COL_ID_TEMPLATE], message);
                if (HKDChuyenDoiPpTinhThueShow || (all && Convert.ToBoolean(sView.Cells[HKDChuyenDoiPpTinhThue[HTKKConst.CONST_ROW_ID_TEMPLATE], HKDChuyenDoiPpTinhThue[HTKKConst.CONST_COL_ID_TEMPLATE]].Value)))
                    HTKKFile.SetNodeBackGroundPink(sView, HKDChuyenDoiPpTinhThue[HTKKConst.CONST_ROW_ID_TEMPLATE], HKDChuyenDoiPpTinhThue[HTKKConst.CONST_COL_ID_TEMPLATE], message);
            }
            else
            {

                if (HKD_CNKDNopThueKhoanShow
                    || (all && !sView.Cells[HKD_CNKDNopThueKhoan[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKDNopThueKhoan[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked)
                    )
                    HTKKFile.SetNodeBackGroundPink(sView, HKD_CNKDNopThueKhoan[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKDNopThueKhoan[HTKKConst.CONST_COL_ID_TEMPLATE], message);
                if (CNKDNopPsShow
                    || (all && !sView.Cells[CNKDNopPs[HTKKConst.CONST_ROW_ID_TEMPLATE], CNKDNopPs[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked)
                    )
                    HTKKFile.SetNodeBackGroundPink(sView, CNKDNopPs[HTKKConst.CONST_ROW_ID_TEMPLATE], CNKDNopPs[HTKKConst.CONST_COL_ID_TEMPLATE], message);
                if (TCCNKhaiNopThayShow
                    || (all && !sView.Cells[TCCNKhaiNopThay[HTKKConst.CONST_ROW_ID_TEMPLATE], TCCNKhaiNopThay[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked)
                    )
                    HTKKFile.SetNodeBackGroundPink(sView, TCCNKhaiNopThay[HTKKConst.CONST_ROW_ID_TEMPLATE], TCCNKhaiNopThay[HTKKConst.CONST_COL_ID_TEMPLATE], message);
                if (HKD_CNKDNopKeKhaiShow
                    || (all && !sView.Cells[HKD_CNKDNopKeKhai[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKDNopKeKhai[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked)
                    )
                    HTKKFile.SetNodeBackGroundPink(sView, HKD_CNKDNopKeKhai[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKDNopKeKhai[HTKKConst.CONST_COL_ID_TEMPLATE], message);
                if (HKD_CNKD_NNXDDoanhThuShow
                            || (all && !sView.Cells[HKD_CNKD_NNXDDoanhThu[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKD_NNXDDoanhThu[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked)
                            )
                    HTKKFile.SetNodeBackGroundPink(sView, HKD_CNKD_NNXDDoanhThu[HTKKConst.CONST_ROW_ID_TEMPLATE], HKD_CNKD_NNXDDoanhThu[HTKKConst.CONST_COL_ID_TEMPLATE], message);
                if (HKDChuyenDoiPpTinhThueShow
                            || (all && !sView.Cells[HKDChuyenDoiPpTinhThue[HTKKConst.CONST_ROW_ID_TEMPLATE], HKDChuyenDoiPpTinhThue[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked)
                            )
                    HTKKFile.SetNodeBackGroundPink(sView, HKDChuyenDoiPpTinhThue[HTKKConst.CONST_ROW_ID_TEMPLATE], HKDChuyenDoiPpTinhThue[HTKKConst.CONST_COL_ID_TEMPLATE], message);
            }
        }

        /// <summary>
        /// Handles column F of table 0. With isDelete, every row but the first is removed, the
        /// first row's F and AC are emptied, and F is locked. isLock then locks F on every
        /// remaining row, and false unlocks it again, even just after isDelete locked it.
        /// </summary>
        public void LockAndDeleteNN(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, bool isLock, bool isDelete)
        {
            int colC1 = HTKKFile.ColumnLettersToIndex("F");
            var tableInfo = ToKhaiInfo.SheetInfos[0].Tables[0];
            var tableRow = tableInfo.Location.DataLocationTemplateRowStart;
            if (isDelete)
            {
                // GeneralFunctions.RemoveDataRows gets the zero-based first data row and the count
                // minus one, so exactly one row remains.
                if (tableInfo.RowsValues.Count > 1)
                {
                    GeneralFunctions.RemoveDataRows(sView, 0, tableRow - 1, tableInfo.RowsValues.Count - 1, ToKhaiInfo.SheetInfos[0]);
                }
                sView.Cells[tableRow - 1, colC1 - 1].Value = "";
                sView.Cells[tableRow - 1, colAC - 1].Value = "";
                sView.Cells[tableRow - 1, colC1 - 1].Locked = true;
            }
            if (isLock)
            {
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    sView.Cells[tableRow + i - 1, colC1 - 1].Locked = true;
                }

            }
            else
            {
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    sView.Cells[tableRow + i - 1, colC1 - 1].Locked = false;
                }
            }

        }

        /// <summary>
        /// Handles the total cells and the rows of every table after table 0. isLock locks the L
        /// cells of rows ct28 to ct31 and the T cells of ct29 to ct31, and each cell locked this
        /// way is set to 0. isDelete also zeroes the ct28 T cell, cuts each later table to one row,
        /// and resets values to the template defaults.
        /// </summary>
        public void LockAndDeleteABC(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, bool isLock, bool isDelete)
        {
            int colC1 = HTKKFile.ColumnLettersToIndex("C");
            int colM = HTKKFile.ColumnLettersToIndex("M");
            int colP = HTKKFile.ColumnLettersToIndex("P");
            int colQ = HTKKFile.ColumnLettersToIndex("Q");
            int colX = HTKKFile.ColumnLettersToIndex("X");

            int tblRow = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;

            sView.Cells[ct28a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct28a[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = (isLock ? true : false);
            sView.Cells[ct29a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct29a[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = (isLock ? true : false);
            sView.Cells[ct30a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct30a[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = (isLock ? true : false);
            sView.Cells[ct31a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct31a[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = (isLock ? true : false);

            sView.Cells[ct29c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct29c[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = (isLock ? true : false);
            sView.Cells[ct30c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct30c[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = (isLock ? true : false);
            sView.Cells[ct31c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct31c[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked = (isLock ? true : false);

            // The test follows the assignments above, so only cells this call has just locked are
            // zeroed. Unlocking leaves values as they are.
            if (sView.Cells[ct28a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct28a[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked) sView.Cells[ct28a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct28a[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;
            if (sView.Cells[ct29a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct29a[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked) sView.Cells[ct29a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct29a[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;
            if (sView.Cells[ct30a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct30a[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked) sView.Cells[ct30a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct30a[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;
            if (sView.Cells[ct31a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct31a[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked) sView.Cells[ct31a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct31a[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;

            if (sView.Cells[ct29c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct29c[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked) sView.Cells[ct29c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct29c[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;
            if (sView.Cells[ct30c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct30c[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked) sView.Cells[ct30c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct30c[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;
            if (sView.Cells[ct31c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct31c[HTKKConst.CONST_COL_ID_TEMPLATE]].Locked) sView.Cells[ct31c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct31c[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;

            if (isDelete)
            {
                sView.Cells[ct28a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct28a[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;
                sView.Cells[ct29a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct29a[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;
                sView.Cells[ct30a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct30a[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;
                sView.Cells[ct31a[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct31a[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;

                sView.Cells[ct28c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct28c[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;
                sView.Cells[ct29c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct29c[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;
                sView.Cells[ct30c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct30c[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;
                sView.Cells[ct31c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRow, ct31c[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = 0;
            }

            if (isDelete)
            {
                for (int i = 1; i < ToKhaiInfo.SheetInfos[0].Tables.Count; i++)
                {
                    var tableNN = ToKhaiInfo.SheetInfos[0].Tables[i];
                    var tableRowNN = tableNN.Location.DataLocationTemplateRowStart;
                    // Every row but the first is removed, then the remaining row gets each
                    // template cell's default value.
                    if (tableNN.RowsValues.Count > 1)
                    {
                        GeneralFunctions.RemoveDataRows(sView, 0, tableRowNN - 1, tableNN.RowsValues.Count - 1, ToKhaiInfo.SheetInfos[0]);
                    }
                    foreach (var cell in tableNN.RowsInfo.Cells)
                    {
                        sView.Cells[tableRowNN - 1, cell.CellTemplate.ColIndex - 1].Value = cell.DefaultValue;
                    }
                }
            }
            // When locking, every template column of each row is locked. When unlocking, only
            // columns C, M, P and Q are opened, so the other columns keep their current lock.
            for (int i = 1; i < ToKhaiInfo.SheetInfos[0].Tables.Count; i++)
            {
                var tableNN = ToKhaiInfo.SheetInfos[0].Tables[i];
                var tableRowNN = tableNN.Location.DataLocationTemplateRowStart;
                for (int iRow = 0; iRow < tableNN.RowsValues.Count; iRow++)
                {
                    foreach (var cell in tableNN.RowsInfo.Cells)
                    {
                        if (isLock) sView.Cells[tableRowNN + iRow - 1, cell.CellTemplate.ColIndex - 1].Locked = true;
                        else
                        {
                            sView.Cells[tableRowNN + iRow - 1, colC1 - 1].Locked = false;
                            sView.Cells[tableRowNN + iRow - 1, colM - 1].Locked = false;
                            sView.Cells[tableRowNN + iRow - 1, colP - 1].Locked = false;
                            sView.Cells[tableRowNN + iRow - 1, colQ - 1].Locked = false;
                        }
                        if (isDelete) sView.Cells[tableRowNN + iRow - 1, cell.CellTemplate.ColIndex - 1].Value = cell.DefaultValue;
                    }
                }
            }
        }

        /// <summary>
        /// Writes "1" to AE_36 on sheet 0 when sheet info 1 exists and "0" otherwise.
        /// </summary>
        public void CheckPhuLuc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            winFpSpread.Sheets[0].Cells[cellCoPhuLuc[HTKKConst.CONST_ROW_ID_TEMPLATE], cellCoPhuLuc[HTKKConst.CONST_COL_ID_TEMPLATE]].Text = (ToKhaiInfo.SheetInfos[1] == null) ? "0" : "1";
        }

        /// <summary>
        /// Opens the sheet 1 template workbook when the active cell is zero-based row 7, column 1.
        /// Other cells do nothing. Errors are logged and rethrown.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int iCurCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int iCurRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                int keySheet = winFpSpread.ActiveSheetIndex;
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                if (iCurRow == 7 && iCurCol == 1)
                {
                    ShowBangKe("BangKe_01_CNKD_TT40.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Opens the sheet 2 template workbook when the active cell is zero-based row 1, column 2.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int iCurCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int iCurRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                int keySheet = winFpSpread.ActiveSheetIndex;
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];


                if (iCurRow == 1 && iCurCol == 2)
                {
                    ShowBangKe("BangKe_01_2_CNKD_TT40.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Opens the sheet 3 template workbook for the clicked cell at row 0, column 2, taken from
        /// the parameters rather than from the active cell.
        /// </summary>
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                
                if (idxRow == 0 && idxCol == 2)
                {
                    ShowBangKe("Bang_Ke_01_ND15_CNKD_TT40.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Copies the named workbook from the excel folder under HTKKConfig.INTERFACE_TEMPLATES
        /// into the temp folder and opens the copy with Process.Start, so edits in the opened file
        /// do not change the template.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                string tempFileName = Path.GetTempPath() + sFileName;
                // The third argument overwrites an earlier copy of the same name, for example one
                // left by a previous click.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, tempFileName, true);
                Process.Start(tempFileName);
            }
            catch (Exception ex)
            {
                // A failed copy or start is logged and reported with message 0433, and the
                // exception is not passed on.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                frmMessage msg = new frmMessage("0433", "3", "", "Thông báo");
                msg.ShowDialog();
            }
        }

        /// <summary>
        /// Copies the values computed in hidden columns into the b and d cells of rows ct28 to
        /// ct31. For the b cells the source is column AG of the same row, and for the d cells it is
        /// column AH of the c cell's row. Unlike CellChange_0, the group code is not checked.
        /// </summary>
        public void TinhBenToKhaiCot28Den31_b_d(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            int colF = HTKKFile.ColumnLettersToIndex("W");

            SheetView sView = winFpSpread.Sheets[0];

            var sView2 = winFpSpread.Sheets[1];
            int tblRowCT05 = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
            sView.Cells[ct28b[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct28b[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = sView.Cells[ct28b[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, colCongThucCot28_31_b - 1].Value;
            sView.Cells[ct29b[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct29b[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = sView.Cells[ct29b[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, colCongThucCot28_31_b - 1].Value;
            sView.Cells[ct30b[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct30b[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = sView.Cells[ct30b[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, colCongThucCot28_31_b - 1].Value;
            sView.Cells[ct31b[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct31b[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = sView.Cells[ct31b[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, colCongThucCot28_31_b - 1].Value;

            sView.Cells[ct28d[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct28d[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = sView.Cells[ct28c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, colCongThucCot28_31_d - 1].Value;
            sView.Cells[ct29d[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct29d[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = sView.Cells[ct29c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, colCongThucCot28_31_d - 1].Value;
            sView.Cells[ct30d[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct30d[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = sView.Cells[ct30c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, colCongThucCot28_31_d - 1].Value;
            sView.Cells[ct31d[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, ct31d[HTKKConst.CONST_COL_ID_TEMPLATE]].Value = sView.Cells[ct31c[HTKKConst.CONST_ROW_ID_TEMPLATE] + tblRowCT05, colCongThucCot28_31_d - 1].Value;
        }

        /// <summary>
        /// After an Excel import, recomputes the a and c totals from AJ and then the b and d
        /// totals. When sheet info 3 exists the b and d copy runs a second time.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            ThayDoiToKhai28Den31_a_c(winFpSpread, ToKhaiInfo);
            TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);

            var tableInfo = winFpSpread.Sheets[3];
            var sInfo = ToKhaiInfo.SheetInfos[3];
            if (sInfo != null)
            {
                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            }
        }

        #region Declare Variable
        /// <summary>
        /// Cell on sheet 0 that holds 1 or 0 depending on whether sheet info 3 exists.
        /// </summary>
        private int[] cellPhuLuc01_3 = GeneralFunctions.ArrayCellId("AC_48");
        /// <summary>
        /// One-based column E of sheet 3. Changes in this column trigger the total copy in
        /// CellChange_3.
        /// </summary>
        private int col3_PL01_3 = HTKKFile.ColumnLettersToIndex("E");
        #endregion
        /// <summary>
        /// Set by PreBindData. Both stay empty until then, and the old-format loaders compare them
        /// with "2019" and "Y".
        /// </summary>
        private string namKK = "";
        private string kieuKyKK = "";
        /// <summary>
        /// Price-file paths gathered by GetDMKhoangSanNew. The list only grows during the life of
        /// the instance.
        /// </summary>
        private List<string> pathDonGiaTinh = new List<string>();

        /// <summary>
        /// Null until AutoBindData_0 runs. ThayDoiCacHinhThucKeKhai dereferences it when
        /// defaulting, so a column B change before binding throws inside CellChange_0 and is only
        /// logged.
        /// </summary>
        private HTKKHeaderInfo _HeaderInfo = null;
        private HTKKPeriodInfo _PeriodInfo = null;
        /// <summary>
        /// Message texts for the check-box rules, looked up by code in
        /// CheckChonPhuLucVaHinhThucKhongThoaMan. The path is relative.
        /// </summary>
        private XMLMessage _xmlMessage = new XMLMessage("../Project/Message.xml");
        /// <summary>
        /// Public map from code to a list of two numbers. AutoBindData_0 fills it only for the "07"
        /// / "2022" period.
        /// </summary>
        public Dictionary<string, List<double>> _dicMucThue = new Dictionary<string, List<double>>();
        #region
        /// <summary>
        /// The six filing-type check boxes in column B, in the order used by SetHinhThucKeKhai and
        /// LockUnlockHinhThucKeKhai.
        /// </summary>
        private int[] HKD_CNKDNopThueKhoan = GeneralFunctions.ArrayCellId("B_6");
        private int[] CNKDNopPs = GeneralFunctions.ArrayCellId("B_8");
        private int[] TCCNKhaiNopThay = GeneralFunctions.ArrayCellId("B_10");
        private int[] HKD_CNKDNopKeKhai = GeneralFunctions.ArrayCellId("B_13");
        private int[] HKD_CNKD_NNXDDoanhThu = GeneralFunctions.ArrayCellId("B_15");
        private int[] HKDChuyenDoiPpTinhThue = GeneralFunctions.ArrayCellId("B_17");

        /// <summary>
        /// One-based column B. CellChange_0 compares iCol with it to detect a check-box change.
        /// </summary>
        private int colB = HTKKFile.ColumnLettersToIndex("B");

        // Thong tin NNT
        private int[] ct04 = GeneralFunctions.ArrayCellId("F_46");
        /// <summary>
        /// Taxpayer header cells. ct05 and ct09 are the required cells in Validate_0, and ct07 and
        /// ct14 to ct16 are locked after every filing-type change.
        /// </summary>
        private int[] ct05 = GeneralFunctions.ArrayCellId("G_48");
        private int[] ct06 = GeneralFunctions.ArrayCellId("F_50");
        private int[] ct07 = GeneralFunctions.ArrayCellId("F_52");

        private int[] ct09 = GeneralFunctions.ArrayCellId("F_63");
        private int[] ct13a = GeneralFunctions.ArrayCellId("H_92");
        private int[] ct14 = GeneralFunctions.ArrayCellId("E_94");
        private int[] ct15 = GeneralFunctions.ArrayCellId("J_94");
        private int[] ct16 = GeneralFunctions.ArrayCellId("Q_94");
        private int[] ct17 = GeneralFunctions.ArrayCellId("J_96");
        private int[] ct17_1 = GeneralFunctions.ArrayCellId("S_96");
        private int[] ct22 = GeneralFunctions.ArrayCellId("I_169");
        private int[] ct23 = GeneralFunctions.ArrayCellId("I_171");
        private int[] ct24 = GeneralFunctions.ArrayCellId("E_173");
        private int[] ct25 = GeneralFunctions.ArrayCellId("E_175");
        private int[] ct26 = GeneralFunctions.ArrayCellId("J_175");
        private int[] ct27 = GeneralFunctions.ArrayCellId("Q_175");

        #region 01-1
        /// <summary>
        /// The four total rows each have a cells in L, b cells in P, c cells in T and d cells in X.
        /// All of them are shifted by the table 0 offset when used.
        /// </summary>
        private int[] ct28a = GeneralFunctions.ArrayCellId("L_212");
        private int[] ct29a = GeneralFunctions.ArrayCellId("L_214");
        private int[] ct30a = GeneralFunctions.ArrayCellId("L_216");
        private int[] ct31a = GeneralFunctions.ArrayCellId("L_218");

        /// <summary>
        /// Filled from column AG by TinhBenToKhaiCot28Den31_b_d and CellChange_0.
        /// </summary>
        private int[] ct28b = GeneralFunctions.ArrayCellId("P_212");
        private int[] ct29b = GeneralFunctions.ArrayCellId("P_214");
        private int[] ct30b = GeneralFunctions.ArrayCellId("P_216");
        private int[] ct31b = GeneralFunctions.ArrayCellId("P_218");

        private int[] ct28c = GeneralFunctions.ArrayCellId("T_212");
        private int[] ct29c = GeneralFunctions.ArrayCellId("T_214");
        private int[] ct30c = GeneralFunctions.ArrayCellId("T_216");
        private int[] ct31c = GeneralFunctions.ArrayCellId("T_218");

        /// <summary>
        /// Filled from column AH of the matching c row.
        /// </summary>
        private int[] ct28d = GeneralFunctions.ArrayCellId("X_212");
        private int[] ct29d = GeneralFunctions.ArrayCellId("X_214");
        private int[] ct30d = GeneralFunctions.ArrayCellId("X_216");
        private int[] ct31d = GeneralFunctions.ArrayCellId("X_218");
        #endregion

        /// <summary>
        /// One-based columns. AA gets ToChucKhaiThay, and AC and AD get the tax office name and
        /// code on row 36.
        /// </summary>
        private int colTCKhaiThay = HTKKFile.ColumnLettersToIndex("AA");
        private int colAB = HTKKFile.ColumnLettersToIndex("AB");
        private int colAM = HTKKFile.ColumnLettersToIndex("AM");
        private int colAC = HTKKFile.ColumnLettersToIndex("AC");
        private int colAD = HTKKFile.ColumnLettersToIndex("AD");

        /// <summary>
        /// Written by CheckPhuLuc with "1" or "0" according to whether sheet info 1 exists.
        /// </summary>
        private int[] cellCoPhuLuc = GeneralFunctions.ArrayCellId("AE_36");

        /// <summary>
        /// One-based row that AutoBindData_0 writes its agent and tax office values into.
        /// </summary>
        private int rowTem36 = 36;

        private string pathCt18b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDChuaDangKyThue/ct18b_tenQuocTich";
        private string pathCt18c2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDChuaDangKyThue/ct18c_2_noiCap_ten";
        private string pathCt18d2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct18d_2_noiCap_ten";
        private string pathCt18e2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct18e_2_noiCap_ten";

        /// <summary>
        /// Hidden source columns for the total copies: AG feeds the b cells and AH feeds the d
        /// cells.
        /// </summary>
        private int colCongThucCot28_31_b = HTKKFile.ColumnLettersToIndex("AG");
        private int colCongThucCot28_31_d = HTKKFile.ColumnLettersToIndex("AH");

        //Nhom
        private int colMaNhom = HTKKFile.ColumnLettersToIndex("AE");

        #endregion

        #region Declare Count-Ctinh NQP
        /// <summary>
        /// Each string adds the R and AD cells of one row in A1 notation. For example, fmlCt19 adds
        /// R40 and AD40.
        /// </summary>
        private static string fmlCt19 = "R40+AD40";
        private static string fmlCt20 = "R41+AD41";
        private static string fmlCt21 = "R42+AD42";
        private static string fmlCt22 = "R43+AD43";
        private static string fmlCt23 = "R44+AD44";

        private static string fmlCt24 = "R46+AD46";
        private static string fmlCt25 = "R47+AD47";
        private static string fmlCt26 = "R48+AD48";
        private static string fmlCt27 = "R49+AD49";
        private static string fmlCt28 = "R50+AD50";

        private static string fmlCt29 = "R52+AD52";

        private static string fmlCt31 = "R54+AD54";

        private static string fmlCt33 = "R57+AD57";
        private static string fmlCt34 = "R58+AD58";
        private static string fmlCt35 = "R59+AD59";
        private static string fmlCt36 = "R60+AD60";
        private static string fmlCt37 = "R61+AD61";
        
        #endregion
    }
}
