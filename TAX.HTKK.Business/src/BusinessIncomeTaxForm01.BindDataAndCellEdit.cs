/*
 * Fills and reacts to cells of a FarPoint spreadsheet declaration form. PreBindData and the
 * AutoBindData_n methods take period, header and declaration info. They write defaults, labels,
 * locks and appendix flags into the sheet they are given before the user edits, and keep period
 * and header data in fields. The CellEditchange_n methods run after a cell changes: they look up
 * the entered code in in-memory catalog dictionaries and copy the matching fields into other
 * columns of the same row. Every method catches any exception and only logs it with the method
 * name, so cells written before a failure keep their new values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
namespace TAX.HTKK.Business
{
    public partial class BusinessIncomeTaxForm01
    {

        /// <summary>
        /// Copies the period's year and period type into fields before binding; the other arguments
        /// are not read here, and a null PeriodInfo is only logged.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                declarationYear = PeriodInfo.Nam;
                declarationPeriodType = PeriodInfo.KieuKy;
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exc);
            }
        }

        /// <summary>
        /// Tham gia cac sheet nghiep vu vào binding du lieu mac định
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Header and period are stored in fields so they can be read outside this method.
                _HeaderInfo = HeaderInfo;
                _PeriodInfo = PeriodInfo;
                //thêm dữ liệu mức thuế
                if (PeriodInfo.Thang == "07" && PeriodInfo.Nam == "2022" && _dicMucThue.Count == 0)
                {
                    // The rate table is filled only for one fixed month and only while it is
                    // empty, so binding again does not add the same keys a second time; each key
                    // maps to a list of two amounts.
                    _dicMucThue.Add("020201", new List<double>() { 2000, 1000 });
                    _dicMucThue.Add("020202", new List<double>() { 1000, 500 });
                    _dicMucThue.Add("020203", new List<double>() { 300, 300 });
                    _dicMucThue.Add("020205", new List<double>() { 1500, 1000 });
                    _dicMucThue.Add("020206", new List<double>() { 2000, 1000 });
                    _dicMucThue.Add("020207", new List<double>() { 1000, 300 });
                    _dicMucThue.Add("020208", new List<double>() { 1000, 300 });
                    _dicMucThue.Add("020209", new List<double>() { 1000, 300 });
                }

                //Luu thong tin to chuc khai thay neu co
                sView.Cells[rowTem36 - 1, colTCKhaiThay - 1].Text = PeriodInfo.ToChucKhaiThay;
                CheckPhuLuc(sView.FpSpread, ToKhaiInfo);
                // The tax office name and code go into columns AC and AD of the template row only
                // when AC is blank and a managing office code exists, so a value already on the
                // sheet is not overwritten.
                if (String.IsNullOrEmpty(sView.Cells[rowTem36 - 1, colAC - 1].Text.Trim()) && !String.IsNullOrEmpty(PeriodInfo.maCQTQuanLy))
                {
                    sView.Cells[rowTem36 - 1, colAC - 1].Text = PeriodInfo.tenCQTQuanLy; ;
                    sView.Cells[rowTem36 - 1, colAD - 1].Text = PeriodInfo.maCQTQuanLy; ;
                }
                // TypeSelectionCell, SecondaryTypeCell and the other cell arrays hold the column
                // at index 0 and the row at index 1, matching FarPoint's Cells[row, column] order.
                var maSoThue = sView.Cells[TypeSelectionCell[1], TypeSelectionCell[0]].Text.Trim();
                var MSDHDien = sView.Cells[SecondaryTypeCell[1], SecondaryTypeCell[0]].Text.Trim();
                bool isPhanGiaiSoThue; 
                // When the TCCNKhaiNopThay cell converts to true, the split flag comes from the
                // MSDHDien cell being empty and the identity number cell is locked; otherwise the
                // maSoThue cell decides and the identity cell is unlocked. Both branches call the
                // same two helpers in the same order, with only the flag differing. A null cell
                // value converts to false.
                if (Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value))
                {
                    isPhanGiaiSoThue = String.IsNullOrEmpty(MSDHDien);
                    RangBuocKyTinhThueHinhThucKeKhai(sView, PeriodInfo, isPhanGiaiSoThue);
                    ThayDoiCacHinhThucKeKhai(sView, ToKhaiInfo, PeriodInfo, isPhanGiaiSoThue);
                    sView.Cells[ct07_SoDinhDanh[1], ct07_SoDinhDanh[0]].Locked = true;
                }
                else
                {
                    isPhanGiaiSoThue = String.IsNullOrEmpty(maSoThue);
                    RangBuocKyTinhThueHinhThucKeKhai(sView, PeriodInfo, isPhanGiaiSoThue);
                    ThayDoiCacHinhThucKeKhai(sView, ToKhaiInfo, PeriodInfo, isPhanGiaiSoThue);
                    sView.Cells[ct07_SoDinhDanh[1], ct07_SoDinhDanh[0]].Locked = false;
                }
                CheckChonPhuLucVaHinhThucKhongThoaMan(sView, PeriodInfo, ToKhaiInfo);
                // Each appendix flag cell gets 1 when the declaration has sheet info at that index
                // and 0 when the slot is null; for example, a non-null SheetInfos[4] puts 1 into
                // cellPhuLuc01_4.
                sView.Cells[cellPhuLuc01_3[1], cellPhuLuc01_3[0]].Value = ToKhaiInfo.SheetInfos[3] == null ? 0 : 1;
                sView.Cells[cellPhuLuc01_4[1], cellPhuLuc01_4[0]].Value = ToKhaiInfo.SheetInfos[4] == null ? 0 : 1;
                sView.Cells[cellPhuLuc01_5[1], cellPhuLuc01_5[0]].Value = ToKhaiInfo.SheetInfos[5] == null ? 0 : 1;
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exc);
            }
        }
        /// <summary>
        /// Only runs CheckPhuLuc on the spreadsheet that owns the given sheet, logging any failure.
        /// </summary>
        public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                CheckPhuLuc(sView.FpSpread, ToKhaiInfo);
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exc);
            }
        }

        public void AutoBindData_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {

            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exc);
            }
        }
        public void AutoBindData_4(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // The B_2 position is used below with the row at index 1 and the column at index
                // 0.
                var cell_B_2 = GeneralFunctions.ArrayCellId("B_2");
                // Starts empty, so a period matching no branch writes an empty title into B_2 and
                // clears any earlier one.
                var giamthue = "";
                // D and M periods are matched by month number, Q periods by quarter. ConvertToInt
                // is given 0 as its default, so a month that yields 0 matches no range. For
                // example, Thang "09" gives 9, which lies in the 7 to 12 range checked for the
                // first year.
                if (PeriodInfo.KieuKy == "D" || PeriodInfo.KieuKy == "M")
                {
                    if (PeriodInfo.Nam.Equals("2023") && (ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) >= 7 && ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) <= 12))
                    {
                        giamthue = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                    }
                    else if (PeriodInfo.Nam.Equals("2024") && (ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) >= 1 && ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) <= 6))
                    {
                        giamthue = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                    }
                    
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    // Quarters are compared as exact strings, so "3" matches but "03" does not.
                    if (PeriodInfo.Nam.Equals("2023") && (PeriodInfo.Quy == "3" || PeriodInfo.Quy == "4"))
                    {
                        giamthue = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                    }
                    else if (PeriodInfo.Nam.Equals("2024") && (PeriodInfo.Quy == "1" || PeriodInfo.Quy == "2"))
                    {
                        giamthue = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                    }
                }
                sView.Cells[cell_B_2[1], cell_B_2[0]].Text = giamthue;
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exc);
            }
        }
        public void AutoBindData_5(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                var cell_B_2 = GeneralFunctions.ArrayCellId("B_2");
                var giamthue = "";
                // The branches are tried in order and the first match sets the title; a period
                // matching none leaves B_2 empty. Unlike AutoBindData_4, these titles carry no
                // leading line break.
                if (PeriodInfo.Nam.Equals("2024"))
                {
                    giamthue = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 142/2024/QH15";
                }
                else if (PeriodInfo.Nam.Equals("2025") && (ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) <= 6 && (!String.IsNullOrEmpty(PeriodInfo.Thang)) || ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0) <= 2 && (!String.IsNullOrEmpty(PeriodInfo.Quy))))
                {
                    giamthue = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 174/2024/QH15";
                }
                else if (PeriodInfo.Nam.Equals("2025") && (ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) > 6 && (!String.IsNullOrEmpty(PeriodInfo.Thang)) || ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0) > 2 && (!String.IsNullOrEmpty(PeriodInfo.Quy))) || PeriodInfo.Nam.Equals("2026"))
                {
                    giamthue = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 204/2025/QH15";
                }
                sView.Cells[cell_B_2[1], cell_B_2[0]].Text = giamthue;
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exc);
            }
        }

        private void SetFormula(SheetView sView)
        {
            try
            {

            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exc);
            }
        }
        private void ResetFormula(SheetView sViewTK)
        {
            try
            {

            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exc);
            }
        }
        /// <summary>
        /// Su kien khi người dùng nhập tay hoac thay doi du lieu trong ô
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Int64 iRow, Int64 iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                // ColumnLettersToIndex results, like iRow and iCol, are reduced by 1 before
                // indexing cells, so all of them are handled as 1-based.
                int colB12 = HTKKFile.ColumnLettersToIndex("F");
                int colB11 = HTKKFile.ColumnLettersToIndex("E");
                int colB8 = HTKKFile.ColumnLettersToIndex("C");
                int colB10 = HTKKFile.ColumnLettersToIndex("Q");
                // This local colAC hides the class member of the same name within this method;
                // column AC holds the keyword that selects which lookup a column C edit uses.
                int colAC = HTKKFile.ColumnLettersToIndex("AC");
                int colAB = HTKKFile.ColumnLettersToIndex("AB");
                int colB15a = HTKKFile.ColumnLettersToIndex("K");
                int colB15b = HTKKFile.ColumnLettersToIndex("M");
                int colB15d = HTKKFile.ColumnLettersToIndex("U");
                int colB13a = HTKKFile.ColumnLettersToIndex("H");
                int colB13b = HTKKFile.ColumnLettersToIndex("J");
                int colAJ = HTKKFile.ColumnLettersToIndex("W");
                int colAD = HTKKFile.ColumnLettersToIndex("AD");
                int colAE = HTKKFile.ColumnLettersToIndex("AE");
                // Editing column F looks the trimmed text up with the indexer, so a text that is
                // not a key throws, is logged, and nothing is written. A match with at least two
                // fields puts its first field into column AC.
                if (iCol == colB12)
                {
                    var dataNganhNghe = dicDMNganhNgheKD[sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                    if (dataNganhNghe.Length > 1)
                    {
                        sView.Cells[(int)iRow - 1, colAC - 1].Text = dataNganhNghe[0];
                    }
                }

                // Column C edits pass through several blocks in turn, each guarded by the keyword
                // in column AC of the same row (ttdb, tain1, bvmt, tain2), and then through the
                // lock rule below; since the keywords differ, at most one lookup block writes
                // values.
                if (iCol == colB8)
                {
                    if (sView.Cells[(int)iRow - 1, colAC - 1].Text.Trim() == "ttdb")
                    {
                        string[] data;
                        // An unknown code leaves the row untouched. On a match, field 1 goes to K
                        // and AB, field 3 to M, field 4 as a number to U, and the sub-item code
                        // derived from field 1 with the TTDB group goes to AE.
                        if (dicDMThueDB.TryGetValue(sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out data) && data.Length > 3)
                        {
                            sView.Cells[(int)iRow - 1, colB15a - 1].Value = data[1];
                            sView.Cells[(int)iRow - 1, colB15b - 1].Value = data[3];
                            sView.Cells[(int)iRow - 1, colB15d - 1].Value = ConvertHelpers.ConvertToDouble(data[4]);
                            sView.Cells[(int)iRow - 1, colAB - 1].Value = data[1];
                            var data1 = GeneralFunctions.GetMaTieuMucByMaHH(data[1], "TTDB");
                            sView.Cells[(int)iRow - 1, colAE - 1].Value = data1;
                        }
                    }
                }
                if (iCol == colB8)
                {
                    if (sView.Cells[(int)iRow - 1, colAC - 1].Text.Trim() == "tain1")
                    {
                        // The tab colour is reset to white and the cell's validation cleared
                        // first, so a warning from an earlier entry does not remain when the new
                        // code is accepted.
                        winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
                        HTKKFile.RemoveValidate(sView, (int)iRow - 1, colB8 - 1, false);
                        var key = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        // The catalog is scanned by value rather than by key: every entry whose
                        // third field, trimmed, equals the untrimmed cell text is applied. When
                        // several entries match, the last one in enumeration order leaves its
                        // values in the row.
                        foreach (KeyValuePair<string, string[]> kvp in dicDMKhoangSan)
                        {
                            string[] value = kvp.Value;
                            if (value[2].Trim().Equals(key) == true)
                            {
                                if (value.Length > 3)
                                {
                                    if (value.Length > 2)
                                    {
                                        // When field 4 converts to 0, the cell turns pink with the
                                        // E_36 message and the sheet tab turns pink, but the row
                                        // is still filled below.
                                        if (ConvertHelpers.ConvertToInt(value[4], 0) == 0)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, (int)iCol - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36")));
                                            winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                                        }
                                        // Field 1 goes to H, AB and AD, field 3 to J, and field 4
                                        // as a number to U. Field 7 goes to AE only when the entry
                                        // has exactly eight fields, otherwise AE is cleared. The
                                        // unit price found through the entry's key goes to Q.
                                        sView.Cells[(int)iRow - 1, colB13a - 1].Value = value[1];
                                        sView.Cells[(int)iRow - 1, colB13b - 1].Value = value[3];
                                        sView.Cells[(int)iRow - 1, colB15d - 1].Value = ConvertHelpers.ConvertToDouble(value[4]);
                                        sView.Cells[(int)iRow - 1, colAB - 1].Value = value[1];
                                        sView.Cells[(int)iRow - 1, colAD - 1].Value = value[1];
                                        sView.Cells[(int)iRow - 1, colAE - 1].Value = value.Length == 8 ? value[7] : "";
                                        double  donGia = getDonGia(kvp.Key);
                                        sView.Cells[(int)iRow - 1, colB10 - 1].Value = donGia;
                                    }
                                }
                            }
                        }
                    }
                }
                if (iCol == colB8)
                {
                    if (sView.Cells[(int)iRow - 1, colAC - 1].Text.Trim() == "bvmt")
                    {
                        string[] data;
                        // An unknown code leaves the row unchanged. A match puts field 0 into H,
                        // AB and AD, field 2 into J, field 3 as text into Q, and the BVMT sub-item
                        // code into AE.
                        if (envProtectionTaxMap.TryGetValue(sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out data) && data.Length > 1)
                        {
                            sView.Cells[(int)iRow - 1, colB13a - 1].Value = data[0];
                            sView.Cells[(int)iRow - 1, colB13b - 1].Value = data[2];
                            sView.Cells[(int)iRow - 1, colB10 - 1].Text = data[3];
                            sView.Cells[(int)iRow - 1, colAB - 1].Value = data[0];
                            sView.Cells[(int)iRow - 1, colAD - 1].Value = data[0];
                            var data1 = GeneralFunctions.GetMaTieuMucByMaHH(data[0], "BVMT");
                            sView.Cells[(int)iRow - 1, colAE - 1].Value = data1;
                        }
                    }
                }
                if (iCol == colB8)
                {
                    if (sView.Cells[(int)iRow - 1, colAC - 1].Text.Trim() == "tain2")
                    {
                        var sheet0 = ToKhaiInfo.SheetInfos[0];
                        HTKKCMCTableInfo table = sheet0.Tables[4];
                        HTKKCMCRowInfo rowInfo = table.RowsInfo;
                        HTKKCMCTableCellInfo cellInfo = rowInfo.Cells.Find(obj => obj.Path.Equals("ct2_ten"));
                        bool isDmmoi = false;
                        // IS_DM_MOI counts only when dicVar exists, contains the key, and the
                        // value's string form is exactly "1"; in every other case isDmmoi stays
                        // false.
                        if(PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count() > 0)
                        {
                            if(PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                            {
                                var isDM = PeriodInfo.dicVar["IS_DM_MOI"].ToString();
                                if (isDM == "1") isDmmoi = true;
                            }    
                        }    
                        
                        // Which table the code is looked up in depends on the period's IS_DM_MOI
                        // variable. When it equals "1", bvmtLookup is used, otherwise
                        // dicDMKhoangSan is used. A code that is not in the chosen table finds no
                        // entry, and the row is left as it is.
                        string[] data;
                        (isDmmoi ? bvmtLookup : dicDMKhoangSan).TryGetValue(sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out data);
                        // TryGetValue leaves data null when the code is absent, so the null check
                        // guards the writes. A match puts field 1 into H, AB and AD, field 3 into
                        // J, and the PBVMT sub-item code into AE.
                        if (data != null && data.Length > 2)
                        {
                            sView.Cells[(int)iRow - 1, colB13a - 1].Value = data[1];
                            sView.Cells[(int)iRow - 1, colB13b - 1].Value = data[3];
                            sView.Cells[(int)iRow - 1, colAB - 1].Value = data[1];
                            sView.Cells[(int)iRow - 1, colAD - 1].Value = data[1];
                            var data1 = GeneralFunctions.GetMaTieuMucByMaHH(data[1], "PBVMT");
                            sView.Cells[(int)iRow - 1, colAE - 1].Value = data1;
                        }
                    }
                }
                if (iCol == colB8)
                {
                    // For any row from the start of table 2 through the start of table 4 plus its
                    // row count, an empty column C locks column M and a non-empty one unlocks it.
                    // For example, with table 2 starting at 20 and table 4 starting at 40 with 3
                    // rows, rows 20 to 43 are covered.
                    if (iRow >= ToKhaiInfo.SheetInfos[0].Tables[2].Location.DataLocationTemplateRowStart && iRow <= ToKhaiInfo.SheetInfos[0].Tables[4].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[4].RowsValues.Count)
                    {
                        if (HTKKFormater.isNullString(sView.Cells[(int)iRow -1, colB8 -1].Text))
                        {
                            sView.Cells[(int)iRow - 1, colB15b - 1].Locked = true;
                        }
                        else sView.Cells[(int)iRow - 1, colB15b - 1].Locked = false;
                    }
                }
                #region Loai bo cong thuc theo yeu cau moi
                // Editing column W reads the current value, clears the formula and writes the
                // value back. The number stays in the cell whatever clearing the formula does, but
                // it is no longer recalculated.
                if (iCol == colAJ)
                {
                    var dataDoub = sView.Cells[(int)iRow - 1, colAJ - 1].Value;
                    sView.Cells[(int)iRow - 1, colAJ - 1].Formula = "";
                    sView.Cells[(int)iRow - 1, colAJ - 1].Value = dataDoub;
                }
                #endregion

            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exc);
            }
        }
        public void CellEditchange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Int64 iRow, Int64 iCol)
        {
            try
            {
                // Always works on the second sheet of the spreadsheet.
                SheetView sView = winFpSpread.Sheets[1];
                int colC3a = HTKKFile.ColumnLettersToIndex("G");
                int colU = HTKKFile.ColumnLettersToIndex("U");
                int colB6 = HTKKFile.ColumnLettersToIndex("N");
                int colB7 = HTKKFile.ColumnLettersToIndex("O");
                int colC2 = HTKKFile.ColumnLettersToIndex("H");
                int colC4 = HTKKFile.ColumnLettersToIndex("K");
                int colC4a = HTKKFile.ColumnLettersToIndex("M");
                int colC4b = HTKKFile.ColumnLettersToIndex("N");
                int colC4d = HTKKFile.ColumnLettersToIndex("O");
                int colC4e = HTKKFile.ColumnLettersToIndex("P");
                int colC4g = HTKKFile.ColumnLettersToIndex("R");
                int colC5 = HTKKFile.ColumnLettersToIndex("T");
                int colC6 = HTKKFile.ColumnLettersToIndex("U");
                int colAC = HTKKFile.ColumnLettersToIndex("V");
                int colAJ = HTKKFile.ColumnLettersToIndex("W");
                int colC7 = HTKKFile.ColumnLettersToIndex("X");
                int colAD = HTKKFile.ColumnLettersToIndex("Y");
                int colC4c = HTKKFile.ColumnLettersToIndex("P");
                if (iCol == colC4)
                {
                    var data = dicDMNhomNganhNgheKD[sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                    if (data.Length > 3)
                    {
                        sView.Cells[(int)iRow - 1, colAJ - 1].Text = data[0];
                        sView.Cells[(int)iRow - 1, colC7 - 1].Value = Convert.ToDouble(data[2]);
                        sView.Cells[(int)iRow - 1, colAD - 1].Value = Convert.ToDouble(data[3]);
                    }
                }

            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exc);
            }
        }
    }
}
