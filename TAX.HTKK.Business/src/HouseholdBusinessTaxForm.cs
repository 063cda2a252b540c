/*
 * Provides the sheet-binding and cell-edit handlers for a household business tax declaration form
 * built on FarPoint Spread sheets. The binding methods run when the form is filled. They copy
 * period and header data into fields that are kept for later handlers, write defaults into the
 * first sheet, and set the appendix flags and the appendix title. The edit handlers branch on the
 * edited row and column: they look up catalog dictionaries to fill dependent columns, put back or
 * strip formulas, reindex tables, and colour cells or tabs pink for validation. The handlers treat
 * row and column numbers, including those from HTKKFile.ColumnLettersToIndex, as 1-based and
 * subtract 1 before each Cells access, while cell arrays such as TaxpayerNameCell hold a 0-based
 * column at [0] and row at [1]. Each method wraps its body in a try/catch that logs the exception
 * under the method name and swallows it, so a failing step skips the rest of that handler without
 * stopping the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class HouseholdBusinessTaxForm
    {
        #region Phần ClassName Method
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // The year and period kind are stored on the instance so that later handlers can
                // read them without a PeriodInfo argument.
                this.declarationYear = PeriodInfo.Nam;
                this.declarationPeriodType = PeriodInfo.KieuKy;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so binding continues with the field
                // values left as they were.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Header and period info are kept in fields so that helper methods called during
                // later edits can use them.
                this._HeaderInfo = HeaderInfo;
                this._PeriodInfo = PeriodInfo;
                // The lookup table is filled only for the single month and year tested here, and
                // only while it is empty. The Count guard matters because Dictionary.Add throws on
                // a duplicate key, so binding a second time would otherwise fail before reaching
                // the cell updates below.
                if (PeriodInfo.Thang == "07" && PeriodInfo.Nam == "2022" && this._dicMucThue.Count == 0)
                {
                    this._dicMucThue.Add("020201", new List<double> { 2000.0, 1000.0 });
                    this._dicMucThue.Add("020202", new List<double> { 1000.0, 500.0 });
                    this._dicMucThue.Add("020203", new List<double> { 300.0, 300.0 });
                    this._dicMucThue.Add("020205", new List<double> { 1500.0, 1000.0 });
                    this._dicMucThue.Add("020206", new List<double> { 2000.0, 1000.0 });
                    this._dicMucThue.Add("020207", new List<double> { 1000.0, 300.0 });
                    this._dicMucThue.Add("020208", new List<double> { 1000.0, 300.0 });
                    this._dicMucThue.Add("020209", new List<double> { 1000.0, 300.0 });
                }
                // Field rows and columns such as rowTem36 and colTCKhaiThay are 1-based, hence the
                // -1.
                sView.Cells[this.rowTem36 - 1, this.colTCKhaiThay - 1].Text = PeriodInfo.ToChucKhaiThay;
                this.CheckPhuLuc(sView.FpSpread, ToKhaiInfo);
                // The tax authority name and code are filled only when the name cell is still
                // blank and the period carries a code, so values the user has already entered are
                // not overwritten.
                if (string.IsNullOrEmpty(sView.Cells[this.rowTem36 - 1, this.colAC - 1].Text.Trim()) && !string.IsNullOrEmpty(PeriodInfo.maCQTQuanLy))
                {
                    sView.Cells[this.rowTem36 - 1, this.colAC - 1].Text = PeriodInfo.tenCQTQuanLy;
                    sView.Cells[this.rowTem36 - 1, this.colAD - 1].Text = PeriodInfo.maCQTQuanLy;
                }
                string c24Data = sView.Cells[this.TaxpayerNameCell[1], this.TaxpayerNameCell[0]].Text.Trim();
                string c02Data = sView.Cells[this.ContactNameCell[1], this.ContactNameCell[0]].Text.Trim();
                bool chuaCoDuLieu;
                // When the filer-on-behalf checkbox cell is true, the contact name cell decides
                // whether the form still has no data; otherwise the taxpayer name cell decides.
                // Both branches then run the same two methods in the same order: constraints
                // first, then form-type changes.
                if (Convert.ToBoolean(sView.Cells[this.TCCNKhaiNopThay[1], this.TCCNKhaiNopThay[0]].Value))
                {
                    chuaCoDuLieu = string.IsNullOrEmpty(c02Data);
                    this.RangBuocKyTinhThueHinhThucKeKhai(sView, PeriodInfo, chuaCoDuLieu);
                    this.ThayDoiCacHinhThucKeKhai(sView, ToKhaiInfo, PeriodInfo, chuaCoDuLieu);
                }
                else
                {
                    chuaCoDuLieu = string.IsNullOrEmpty(c24Data);
                    this.RangBuocKyTinhThueHinhThucKeKhai(sView, PeriodInfo, chuaCoDuLieu);
                    this.ThayDoiCacHinhThucKeKhai(sView, ToKhaiInfo, PeriodInfo, chuaCoDuLieu);
                }
                // Runs after the form-type methods, so it checks the appendix choices against the
                // form type those methods have just settled.
                this.CheckChonPhuLucVaHinhThucKhongThoaMan(sView, PeriodInfo, ToKhaiInfo);
                // Each flag cell gets 1 when the matching appendix sheet (index 3 or 4) exists in
                // the declaration and 0 when that slot is null.
                sView.Cells[this.cellPhuLuc01_3[1], this.cellPhuLuc01_3[0]].Value = ToKhaiInfo.SheetInfos[3] == null ? 0 : 1;
                sView.Cells[this.cellPhuLuc01_4[1], this.cellPhuLuc01_4[0]].Value = ToKhaiInfo.SheetInfos[4] == null ? 0 : 1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // The only step for sheet 1 is re-checking the appendix selection against the
                // declaration.
                this.CheckPhuLuc(sView.FpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }


        public void AutoBindData_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void AutoBindData_4(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // ArrayCellId returns the column at [0] and the row at [1], matching the
                // Cells[row, column] order used below.
                int[] index_cell_phuluc_title = GeneralFunctions.ArrayCellId("B_2");
                string title = "";
                // Monthly ("M") and "D" periods are matched by month number, and quarterly ("Q")
                // periods by quarter string. A month that does not parse becomes 0 and fails both
                // ranges. For example, Thang "09" in the first tested year gives 9, which falls in
                // the range 7–12 and selects the first title.
                if (PeriodInfo.KieuKy == "D" || PeriodInfo.KieuKy == "M")
                {
                    if ((PeriodInfo.Nam.Equals("2023") && (ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) >= 7 && ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) <= 12)))
                    {
                        title = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                    }
                    else if ((PeriodInfo.Nam.Equals("2024") && (ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) >= 1 && ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) <= 6)))
                    {
                        title = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    if (PeriodInfo.Nam.Equals("2023") && (PeriodInfo.Quy == "3" || PeriodInfo.Quy == "4"))
                    {
                        title = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                    }
                    else if (PeriodInfo.Nam.Equals("2024") && (PeriodInfo.Quy == "1" || PeriodInfo.Quy == "2"))
                    {
                        title = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                    }
                }
                // The title is written even when empty, so any other period kind, or a period
                // outside both windows, clears a title left from an earlier period.
                sView.Cells[index_cell_phuluc_title[1], index_cell_phuluc_title[0]].Text = title;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        private void SetFormula(SheetView sView)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        private void ResetFormula(SheetView sViewTK)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }



        #endregion

        #region Custom
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                // The local names do not follow the column letters they hold (index_C is column F,
                // index_A is column C), so go by the string argument when changing a branch.
                int index_C = HTKKFile.ColumnLettersToIndex("F");
                int index_B = HTKKFile.ColumnLettersToIndex("E");
                int index_A = HTKKFile.ColumnLettersToIndex("C");
                int index_O = HTKKFile.ColumnLettersToIndex("Q");
                int index_U = HTKKFile.ColumnLettersToIndex("AC");
                int index_S = HTKKFile.ColumnLettersToIndex("AB");
                int index_K = HTKKFile.ColumnLettersToIndex("K");
                int index_J = HTKKFile.ColumnLettersToIndex("M");
                int index_Q = HTKKFile.ColumnLettersToIndex("U");
                int index_I = HTKKFile.ColumnLettersToIndex("H");
                int index_L = HTKKFile.ColumnLettersToIndex("J");
                int index_R = HTKKFile.ColumnLettersToIndex("W");
                int index_W = HTKKFile.ColumnLettersToIndex("AD");
                int index_X = HTKKFile.ColumnLettersToIndex("AE");
                string[] row;
                // Editing the column F cell looks its text up in the business-line catalog and
                // stores row[0] in column AC. That AC value is the category tag ("ttdb", "tain1",
                // "bvmt", "tain2") that the column C branches below test, so column F must be set
                // before column C can be filled. A text that is not in the catalog makes the
                // indexer throw, and the catch skips the rest of this handler.
                if (iCol == index_C)
                {
                    row = this.dicDMNganhNgheKD[sViewTK.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                    if (row.Length > 1)
                    {
                        sViewTK.Cells[(int)iRow - 1, index_U - 1].Text = row[0];
                    }
                }
                if (iCol == index_A)
                {
                    // For "ttdb" rows with a non-empty column C, the catalog entry fills columns
                    // K, M, U and AB. It also fills the sub-item code in AE, derived from the
                    // entry's code under the "TTDB" group.
                    if (sViewTK.Cells[(int)iRow - 1, index_U - 1].Text.Trim() == "ttdb" && !string.IsNullOrEmpty(sViewTK.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()))
                    {
                        row = this.dicDMThueDB[sViewTK.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                        if (row.Length > 3)
                        {
                            sViewTK.Cells[(int)iRow - 1, index_K - 1].Value = row[1];
                            sViewTK.Cells[(int)iRow - 1, index_J - 1].Value = row[3];
                            sViewTK.Cells[(int)iRow - 1, index_Q - 1].Value = ConvertHelpers.ConvertToDouble(row[4]);
                            sViewTK.Cells[(int)iRow - 1, index_S - 1].Value = row[1];
                            string mTM2 = GeneralFunctions.GetMaTieuMucByMaHH(row[1], "TTDB");
                            sViewTK.Cells[(int)iRow - 1, index_X - 1].Value = mTM2;
                        }
                    }
                }
                if (iCol == index_A)
                {
                    // For "tain1" rows, the tab colour and the cell validation are reset first, so
                    // a pink mark from an earlier choice does not stay when the new one is valid.
                    if (sViewTK.Cells[(int)iRow - 1, index_U - 1].Text.Trim() == "tain1")
                    {
                        winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
                        HTKKFile.RemoveValidate(sViewTK, (int)iRow - 1, index_A - 1, false);
                        string tenHangHoa = sViewTK.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        // The catalog is scanned by the item name in data[2] rather than looked up
                        // by key. The comparison uses the untrimmed cell text, and every matching
                        // entry is applied, so a later match overwrites an earlier one.
                        foreach (KeyValuePair<string, string[]> item in this.dicDMKhoangSan)
                        {
                            string[] data = item.Value;
                            bool flagAA = data[2].Trim().Equals(tenHangHoa);
                            if (flagAA)
                            {
                                if (data.Length > 3)
                                {
                                    if (data.Length > 2)
                                    {
                                        // An entry whose data[4] parses to 0, or does not parse at
                                        // all, marks the cell and the tab pink with message E_36.
                                        // The columns are still filled after the mark.
                                        if (ConvertHelpers.ConvertToInt(data[4], 0) == 0)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sViewTK, (int)iRow - 1, index_A - 1, HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_36")), 0);
                                            winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                                        }
                                        sViewTK.Cells[(int)iRow - 1, index_I - 1].Value = data[1];
                                        sViewTK.Cells[(int)iRow - 1, index_L - 1].Value = data[3];
                                        sViewTK.Cells[(int)iRow - 1, index_Q - 1].Value = ConvertHelpers.ConvertToDouble(data[4]);
                                        sViewTK.Cells[(int)iRow - 1, index_S - 1].Value = data[1];
                                        sViewTK.Cells[(int)iRow - 1, index_W - 1].Value = data[1];
                                        // Column AE takes data[7] only when the entry has exactly
                                        // eight fields; otherwise it is cleared to an empty
                                        // string.
                                        sViewTK.Cells[(int)iRow - 1, index_X - 1].Value = (data.Length == 8) ? data[7] : "";
                                        // The value for column Q comes from getDonGia, keyed by
                                        // the catalog key rather than the name.
                                        double donGia = this.getDonGia(item.Key);
                                        sViewTK.Cells[(int)iRow - 1, index_O - 1].Value = donGia;
                                    }
                                }
                            }
                        }
                    }
                }
                if (iCol == index_A)
                {
                    if (sViewTK.Cells[(int)iRow - 1, index_U - 1].Text.Trim() == "bvmt" && !string.IsNullOrEmpty(sViewTK.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()))
                    {
                        // For "bvmt" rows the environment catalog is indexed directly, so an
                        // unknown name throws and the catch ends the handler. Column Q is set
                        // through Text rather than Value, so the sheet parses row[3] as typed
                        // input.
                        row = this.environmentTaxCatalog[sViewTK.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                        if (row.Length > 1)
                        {
                            sViewTK.Cells[(int)iRow - 1, index_I - 1].Value = row[0];
                            sViewTK.Cells[(int)iRow - 1, index_L - 1].Value = row[2];
                            sViewTK.Cells[(int)iRow - 1, index_O - 1].Text = row[3];
                            sViewTK.Cells[(int)iRow - 1, index_S - 1].Value = row[0];
                            sViewTK.Cells[(int)iRow - 1, index_W - 1].Value = row[0];
                            string mTM2 = GeneralFunctions.GetMaTieuMucByMaHH(row[0], "BVMT");
                            sViewTK.Cells[(int)iRow - 1, index_X - 1].Value = mTM2;
                        }
                    }
                }
                if (iCol == index_A)
                {
                    if (sViewTK.Cells[(int)iRow - 1, index_U - 1].Text.Trim() == "tain2" && !string.IsNullOrEmpty(sViewTK.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()))
                    {
                        HTKKCMCSheetInfo sheetInfo5 = ToKhaiInfo.SheetInfos[0];
                        HTKKCMCTableInfo tableInfo5 = sheetInfo5.Tables[4];
                        HTKKCMCRowInfo rowInfo5 = tableInfo5.RowsInfo;
                        HTKKCMCTableCellInfo data_db = rowInfo5.Cells.Find((HTKKCMCTableCellInfo cell) => cell.Path.Equals("ct2_ten"));
                        bool useNewCatalog = false;
                        // The new mineral catalog is used only when the period's variable map
                        // holds IS_DM_MOI with the string "1". A missing map, a missing key or any
                        // other value falls back to the old catalog.
                        if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count<KeyValuePair<string, object>>() > 0 && PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                        {
                            string IS_DM_MOI = PeriodInfo.dicVar["IS_DM_MOI"].ToString();
                            if (IS_DM_MOI == "1")
                            {
                                useNewCatalog = true;
                            }
                        }
                        if (useNewCatalog)
                        {
                            this.mineralEnvTaxCatalog.TryGetValue(sViewTK.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out row);
                        }
                        else
                        {
                            // TryGetValue sets row to null when the name is absent, so the null
                            // check below leaves the row unchanged instead of throwing.
                            this.dicDMKhoangSan.TryGetValue(sViewTK.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out row);
                        }
                        if (row != null && row.Length > 2)
                        {
                            sViewTK.Cells[(int)iRow - 1, index_I - 1].Value = row[1];
                            sViewTK.Cells[(int)iRow - 1, index_L - 1].Value = row[3];
                            sViewTK.Cells[(int)iRow - 1, index_S - 1].Value = row[1];
                            sViewTK.Cells[(int)iRow - 1, index_W - 1].Value = row[1];
                            // The sub-item code here is derived under the "PBVMT" group, unlike
                            // the "TTDB" and "BVMT" groups used above.
                            string mTM2 = GeneralFunctions.GetMaTieuMucByMaHH(row[1], "PBVMT");
                            sViewTK.Cells[(int)iRow - 1, index_X - 1].Value = mTM2;
                        }
                    }
                }

                // Applies only to rows from the template start of table 2 through the template
                // start of table 4 plus its row count. Column M is locked while column C is empty
                // and unlocked once an item is chosen.
                if (iCol == index_A && iRow >= ToKhaiInfo.SheetInfos[0].Tables[2].Location.DataLocationTemplateRowStart && iRow <= ToKhaiInfo.SheetInfos[0].Tables[4].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[4].RowsValues.Count)
                {
                    if (HTKKFormater.isNullString(sViewTK.Cells[(int)iRow - 1, index_A - 1].Text))
                    {
                        sViewTK.Cells[(int)iRow - 1, index_J - 1].Locked = true;
                    }
                    else
                    {
                        sViewTK.Cells[(int)iRow - 1, index_J - 1].Locked = false;
                    }
                }
                // Editing column W replaces its formula with the value currently shown. Reading
                // the value before clearing the formula keeps the displayed number, so the typed
                // amount is no longer recomputed.
                if (iCol == index_R)
                {
                    object val = sViewTK.Cells[(int)iRow - 1, index_R - 1].Value;
                    sViewTK.Cells[(int)iRow - 1, index_R - 1].Formula = "";
                    sViewTK.Cells[(int)iRow - 1, index_R - 1].Value = val;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }



        public void CellEditchange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Works on the second sheet, the appendix, not the main declaration sheet.
                SheetView sViewPL014 = winFpSpread.Sheets[1];
                int index_F = HTKKFile.ColumnLettersToIndex("G");
                int index_B = HTKKFile.ColumnLettersToIndex("U");
                int index_A = HTKKFile.ColumnLettersToIndex("N");
                int index_M = HTKKFile.ColumnLettersToIndex("O");
                int index_E = HTKKFile.ColumnLettersToIndex("H");
                int index_H = HTKKFile.ColumnLettersToIndex("K");
                int index_J = HTKKFile.ColumnLettersToIndex("M");
                int index_I = HTKKFile.ColumnLettersToIndex("N");
                int index_K = HTKKFile.ColumnLettersToIndex("O");
                int index_L = HTKKFile.ColumnLettersToIndex("P");
                int index_N = HTKKFile.ColumnLettersToIndex("R");
                int index_P = HTKKFile.ColumnLettersToIndex("T");
                int index_Q = HTKKFile.ColumnLettersToIndex("U");
                int index_R = HTKKFile.ColumnLettersToIndex("V");
                int index_S = HTKKFile.ColumnLettersToIndex("W");
                int index_T = HTKKFile.ColumnLettersToIndex("X");
                int index_U = HTKKFile.ColumnLettersToIndex("Y");
                int index_O = HTKKFile.ColumnLettersToIndex("P");

                if (iCol == index_H)
                {
                    string[] row = this.dicDMNhomNganhNgheKD[sViewPL014.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                    if (row.Length > 3)
                    {
                        sViewPL014.Cells[(int)iRow - 1, index_S - 1].Text = row[0];
                        sViewPL014.Cells[(int)iRow - 1, index_T - 1].Value = Convert.ToDouble(row[2]);
                        sViewPL014.Cells[(int)iRow - 1, index_U - 1].Value = Convert.ToDouble(row[3]);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                int index_C = HTKKFile.ColumnLettersToIndex("F");
                int index_B = HTKKFile.ColumnLettersToIndex("E");
                int index_A = HTKKFile.ColumnLettersToIndex("C");
                int index_U = HTKKFile.ColumnLettersToIndex("AC");
                int index_S = HTKKFile.ColumnLettersToIndex("AB");
                int index_K = HTKKFile.ColumnLettersToIndex("K");
                int index_J = HTKKFile.ColumnLettersToIndex("M");
                int index_Q = HTKKFile.ColumnLettersToIndex("U");
                int index_I = HTKKFile.ColumnLettersToIndex("H");
                int index_L = HTKKFile.ColumnLettersToIndex("J");
                int index_O = HTKKFile.ColumnLettersToIndex("Q");
                int index_R = HTKKFile.ColumnLettersToIndex("W");
                int index_P = HTKKFile.ColumnLettersToIndex("L");
                // The ### placeholder is replaced with the 1-based row, so an edit on row 40 gives
                // ROUND(M40*Q40,0) in column W.
                string sFormulaThueGTGT = "ROUND(M###*Q###,0)";
                HTKKCMCSheetInfo sheetInfo0 = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo0 = sheetInfo0.Tables[4];
                HTKKCMCDataLocation tempRow = tableInfo0.Location;
                int dongHangHoaDichVuBatDau = tempRow.DataLocationTemplateRowStart;
                // The goods/services range runs from table 4's template start row to that start
                // plus its row count, inclusive at both ends.
                int dongHangHoaDichVuKetthuc = dongHangHoaDichVuBatDau + tableInfo0.RowsValues.Count;
                if (iRow >= dongHangHoaDichVuBatDau && iRow <= dongHangHoaDichVuKetthuc)
                {
                    // A manual edit of column W freezes its current value by dropping the formula.
                    // An edit of column M or Q then puts the formula back, which returns the row
                    // to automatic calculation.
                    if (iCol == index_R)
                    {
                        object val = sViewTK.Cells[(int)(iRow - 1), index_R - 1].Value;
                        sViewTK.Cells[(int)(iRow - 1), index_R - 1].Formula = "";
                        sViewTK.Cells[(int)(iRow - 1), index_R - 1].Value = val;
                    }
                    if (iCol == index_J || iCol == index_O)
                    {
                        string sFormulaThueGTGT2 = sFormulaThueGTGT.Replace("###", iRow.ToString());
                        sViewTK.Cells[(int)(iRow - 1), index_R - 1].Formula = sFormulaThueGTGT2;
                    }
                }
                // Quantity edits in column Q on "tain1" rows run the resource validation, which
                // depends on the category tag in column AC.
                if (iCol == index_O)
                {
                    if (sViewTK.Cells[(int)(iRow - 1), index_U - 1].Text.Trim() == "tain1")
                    {
                        this.validateTaiNguyen(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow, iCol);
                    }
                }
                List<HTKKCMCTableInfo> tables = ToKhaiInfo.SheetInfos[0].Tables;
                int j = tables.Count - 1;
                // j starts at the last table and stops once it is no longer greater than Count-3,
                // so the last two tables of sheet 0 are reindexed after each edit.
                while (j > tables.Count - 3)
                {
                    SheetView sView = winFpSpread.Sheets[0];
                    HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[0].Tables[0];
                    fpSpReindexingTableTemplate(winFpSpread.Sheets[0], tables[j]);
                    j--;
                }
                SheetView sheetViewAction = winFpSpread.Sheets[0];
                string item = sheetViewAction.Cells[(int)(iRow - 1), this.colMaNhom - 1].Text.Trim();
                int rowNumTable0 = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                // Edits in column L or T recalculate the declaration's totals through
                // TinhBenToKhaiCot28Den31_b_d.
                if (iCol == index_P || iCol == HTKKFile.ColumnLettersToIndex("T"))
                {
                    this.TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
                }
                // Changing the form-type column first applies the constraints between form types
                // for the edited row, then updates the form types, then re-checks the appendix
                // choices.
                if (iCol == this.colB)
                {
                    this.RangBuocGiuaHinhThucKeKhai(sViewTK, PeriodInfo, (int)iRow);
                    string c24Data = sViewTK.Cells[this.TaxpayerNameCell[1], this.TaxpayerNameCell[0]].Text.Trim();
                    string c02Data = sViewTK.Cells[this.ContactNameCell[1], this.ContactNameCell[0]].Text.Trim();
                    // True when the edited 1-based row lies between the row of the
                    // HKD_CNKDNopThueKhoan cell and the row of the HKDChuyenDoiPpTinhThue cell,
                    // inclusive. Both of those arrays hold 0-based rows at [1], hence the +1 and
                    // +2.
                    bool choDongYCot = iRow >= this.HKD_CNKDNopThueKhoan[1] + 1 && iRow < this.HKDChuyenDoiPpTinhThue[1] + 2;
                    if (Convert.ToBoolean(sViewTK.Cells[this.TCCNKhaiNopThay[1], this.TCCNKhaiNopThay[0]].Value))
                    {
                        this.ThayDoiCacHinhThucKeKhai(sViewTK, ToKhaiInfo, PeriodInfo, choDongYCot);
                    }
                    else
                    {
                        this.ThayDoiCacHinhThucKeKhai(sViewTK, ToKhaiInfo, PeriodInfo, choDongYCot);
                    }
                    this.CheckChonPhuLucVaHinhThucKhongThoaMan(sViewTK, PeriodInfo, ToKhaiInfo);
                }
                if (iRow >= this.HKD_CNKDNopThueKhoan[1] + 1 || iRow <= this.HKDChuyenDoiPpTinhThue[1] + 1)
                {
                    // Passing -1, -1 to checkLockUnLockCells reapplies the lock state across the
                    // declaration rather than for one cell.
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
                }
                if (iCol == index_A)
                {
                    string messMaNganh = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_78"));
                    string dataMaNganh = sViewTK.Cells[(int)iRow - 1, index_A - 1].Text.Trim();
                    bool coLoi = false;
                    // Catalog text that starts with dashes (three or more) is rejected with
                    // message E_78. Any other text clears the cell's validation mark.
                    if (dataMaNganh.StartsWith("-----") || dataMaNganh.StartsWith("---"))
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, (int)iRow - 1, index_A - 1, messMaNganh, 0);
                        coLoi = true;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sViewTK, (int)iRow - 1, index_A - 1, false);
                    }
                    // The first tab's colour follows only this cell's result, so a valid entry
                    // here turns the tab white again.
                    if (coLoi)
                    {
                        winFpSpread.TabStrip[0].BackColor = Color.Pink;
                    }
                    else
                    {
                        winFpSpread.TabStrip[0].BackColor = Color.White;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

    }
}
