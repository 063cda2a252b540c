/*
 * Binds a tax declaration held in FarPoint Spread sheets and reacts to edits on those sheets.
 * PreBindData and AutoBindData_0 keep the period and header in class fields. The AutoBindData_N
 * methods then fill sheet N: sheet 0 gets its header cells, the form-type rules and the appendix
 * flags, while sheets 4 and 5 get a title chosen from the period. CellEditchange_0 and
 * CellEditchange_1 look up the picked cell text in catalog dictionaries and copy the catalog
 * values into fixed columns of the same row. CellChange_0 keeps the W amount formula in step,
 * reindexes tables, relocks cells and marks bad entries pink. Each method catches and logs every
 * exception, so a failure ends that method quietly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.XPath;
using Newtonsoft.Json;
using FarPoint.Win;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities;
using System.Drawing;

namespace TAX.HTKK.Business
{
    public partial class BusinessForm01Tt40
    {
        #region [Bind Data]
        /// <summary>
        /// Trước khi bind data toKhaiInfo sẽ chạy hàm sau để khởi tạo các datalocation
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Keeps the year and the period kind in fields for later handlers. If PeriodInfo
                // is null, the exception is logged and both fields keep their earlier values.
                taxYear = PeriodInfo.Nam;
                periodType = PeriodInfo.KieuKy;
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exc);
            }

        }
        /// <summary>
        /// Lấy data từ winFpSpread gán ngược dữ liệu vào ToKhaiInfo
        /// </summary>
        /// <param name="sView">sheet hiện thời bên winFpSpread</param>
        /// <param name="ToKhaiInfo">ToKhaiInfo cần binding</param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Caches the header and period in fields so that other methods of this class can
                // read them after binding.
                _HeaderInfo = HeaderInfo;
                _PeriodInfo = PeriodInfo;

                // The rate table is filled only for the period with month "07" and year "2022",
                // compared as strings, so "7" does not match. The Count check keeps a repeated
                // bind from adding the same keys a second time.
                if (PeriodInfo.Thang == "07" && PeriodInfo.Nam == "2022" && _dicMucThue.Count == 0)
                {
                    _dicMucThue.Add("020201", new List<double> { 2000, 1000 });
                    _dicMucThue.Add("020202", new List<double> { 1000, 500 });
                    _dicMucThue.Add("020203", new List<double> { 300, 300 });
                    _dicMucThue.Add("020205", new List<double> { 1500, 1000 });
                    _dicMucThue.Add("020206", new List<double> { 2000, 1000 });
                    _dicMucThue.Add("020207", new List<double> { 1000, 300 });
                    _dicMucThue.Add("020208", new List<double> { 1000, 300 });
                    _dicMucThue.Add("020209", new List<double> { 1000, 300 });
                }

                // rowTem36 and the col fields are 1-based, so 1 is subtracted to get the sheet's
                // 0-based cell index.
                sView.Cells[rowTem36 - 1, colTCKhaiThay - 1].Text = PeriodInfo.ToChucKhaiThay;

                CheckPhuLuc(sView.FpSpread, ToKhaiInfo);

                // The managing tax office name and code are filled only when AC is still blank and
                // PeriodInfo carries a code, so a value already in the sheet is kept.
                if (string.IsNullOrEmpty(sView.Cells[rowTem36 - 1, colAC - 1].Text.Trim()) && !string.IsNullOrEmpty(PeriodInfo.maCQTQuanLy))
                {
                    sView.Cells[rowTem36 - 1, colAC - 1].Text = PeriodInfo.tenCQTQuanLy;
                    sView.Cells[rowTem36 - 1, colAD - 1].Text = PeriodInfo.maCQTQuanLy;
                }

                // Cell arrays hold [column, row] as 0-based values, so they are read as [1], [0]
                // with no subtraction.
                string Cot28 = sView.Cells[item04Cell[1], item04Cell[0]].Text.Trim();
                string Cot31 = sView.Cells[headerNameCell[1], headerNameCell[0]].Text.Trim();
                bool cot;
                // The ticked state of the TCCNKhaiNopThay checkbox picks which header cell's
                // emptiness becomes the flag. Convert.ToBoolean returns false for a null Value, so
                // an untouched checkbox takes the else branch.
                if (Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value))
                {
                    cot = string.IsNullOrEmpty(Cot31);
                    RangBuocKyTinhThueHinhThucKeKhai(sView, PeriodInfo, cot);
                    ThayDoiCacHinhThucKeKhai(sView, ToKhaiInfo, PeriodInfo, cot);
                }
                else
                {
                    cot = string.IsNullOrEmpty(Cot28);
                    RangBuocKyTinhThueHinhThucKeKhai(sView, PeriodInfo, cot);
                    ThayDoiCacHinhThucKeKhai(sView, ToKhaiInfo, PeriodInfo, cot);
                }
                // Runs only after both form-type methods have updated the sheet, so it checks the
                // appendix choice against the final state.
                CheckChonPhuLucVaHinhThucKhongThoaMan(sView, PeriodInfo, ToKhaiInfo);

                // Writes 1 when the declaration holds a sheet at index 3, 4 or 5 and 0 when that
                // slot is null. This keeps the appendix selector cells in line with the sheets
                // that exist.
                sView.Cells[cellPhuLuc01_3[1], cellPhuLuc01_3[0]].Value = ToKhaiInfo.SheetInfos[3] == null ? 0 : 1;
                sView.Cells[cellPhuLuc01_4[1], cellPhuLuc01_4[0]].Value = ToKhaiInfo.SheetInfos[4] == null ? 0 : 1;
                sView.Cells[cellPhuLuc01_5[1], cellPhuLuc01_5[0]].Value = ToKhaiInfo.SheetInfos[5] == null ? 0 : 1;

            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exc);
            }
        }
        public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // For sheet 1, binding only re-runs the appendix check against the spread.
                CheckPhuLuc(sView.FpSpread, ToKhaiInfo);
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exc);
            }

        }
        public void AutoBindData_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {

            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exc);
            }

        }
        public void AutoBindData_4(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // "B_2" gives the [column, row] pair of the title cell.
                int[] cellTieude = GeneralFunctions.ArrayCellId("B_2");
                string ppTitle = "";
                // For KieuKy "D" or "M", months 7–12 of 2023 give the resolution 101 title and
                // months 1–6 of 2024 give the 110 title. Example: Nam "2024" with Thang "03"
                // converts to 3 and takes the 110 title. The month converts with 0 as fallback,
                // and 0 falls in no range.
                if (PeriodInfo.KieuKy == "D" || PeriodInfo.KieuKy == "M")
                {
                    if (PeriodInfo.Nam.Equals("2023") && (ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) >= 7 && ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) <= 12))
                    {
                        ppTitle = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                    }
                    else if (PeriodInfo.Nam.Equals("2024") && (ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) >= 1 && ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) <= 6))
                    {
                        ppTitle = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    if (PeriodInfo.Nam.Equals("2023") && (PeriodInfo.Quy == "3" || PeriodInfo.Quy == "4"))
                    {
                        ppTitle = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                    }
                    else if (PeriodInfo.Nam.Equals("2024") && (PeriodInfo.Quy == "1" || PeriodInfo.Quy == "2"))
                    {
                        ppTitle = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                    }
                }
                sView.Cells[cellTieude[1], cellTieude[0]].Text = ppTitle;
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exc);
            }
        }
        public void AutoBindData_5(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo,
        HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int[] cellTieude = GeneralFunctions.ArrayCellId("B_2");
                string ppTitle = "";
                // Sheet 5 picks its title by year alone: 2024 and 2025 each have one text, and
                // every other year writes an empty title.
                if (PeriodInfo.Nam.Equals("2024"))
                {
                    ppTitle = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 142/2024/QH15";
                }
                else if (PeriodInfo.Nam.Equals("2025"))
                {
                    ppTitle = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 174/2024/QH15";
                }
                sView.Cells[cellTieude[1], cellTieude[0]].Text = ppTitle;
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exc);
            }
        }

        /// <summary>
        /// Set công thức cho các cell trên tờ khai
        /// </summary>
        /// <param name="sView"></param>
        void SetFormula(SheetView sView)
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
        /// Xoá các cell trên tờ khai
        /// </summary>
        /// <param name="sViewTK"></param>
        void ResetFormula(SheetView sViewTK)
        {
            try
            {
                
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exc);
            }
        }
        #endregion

        #region [Event]
        /// <summary>
        /// Sự kiện khi click vào kết quả auto complete trên winspread
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            long iRow, long iCol)
        {
            try
            {
                // Always works on sheet 0. iRow and iCol are 1-based, as are the indexes from
                // ColumnLettersToIndex, so each cell access subtracts 1.
                SheetView sView = winFpSpread.Sheets[0];
                int colF = HTKKFile.ColumnLettersToIndex("F");
                int colE = HTKKFile.ColumnLettersToIndex("E");
                int colC = HTKKFile.ColumnLettersToIndex("C");
                int colQ = HTKKFile.ColumnLettersToIndex("Q");
                int colAC = HTKKFile.ColumnLettersToIndex("AC");
                int colAB = HTKKFile.ColumnLettersToIndex("AB");
                int colK = HTKKFile.ColumnLettersToIndex("K");
                int colM = HTKKFile.ColumnLettersToIndex("M");
                int colU = HTKKFile.ColumnLettersToIndex("U");
                int colH = HTKKFile.ColumnLettersToIndex("H");
                int colJ = HTKKFile.ColumnLettersToIndex("J");
                int colW = HTKKFile.ColumnLettersToIndex("W");
                int colAD = HTKKFile.ColumnLettersToIndex("AD");
                int colAE = HTKKFile.ColumnLettersToIndex("AE");

                string[] arrTmp;
                // A pick in column F writes the first catalog value into AC. The later column-C
                // branches read AC as the row's tag: "ttdb", "tain1", "bvmt" or "tain2".
                if (iCol == colF)
                {
                    // The dictionary indexer throws when the cell text is not a key. The exception
                    // is logged by the catch, and every later step of this edit is skipped.
                    arrTmp = dicDMNganhNgheKD[sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                    if (arrTmp.Length > 1)
                    {
                        sView.Cells[(int)iRow - 1, colAC - 1].Text = arrTmp[0];
                    }
                }
                // The column-C blocks are separate ifs, but each one tests a different AC tag, so
                // at most one of them fills the row.
                if (iCol == colC)
                {
                    if (sView.Cells[(int)iRow - 1, colAC - 1].Text.Trim() == "ttdb")
                    {
                        // TryGetValue leaves the row unchanged when the picked text is not a key.
                        // On a hit, the code goes to K and AB, element [3] to M and element [4] as
                        // a number to U. AE gets the sub-item code looked up for that code under
                        // "TTDB".
                        if (dicDMThueDB.TryGetValue(sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out arrTmp) && arrTmp.Length > 3)
                        {
                            sView.Cells[(int)iRow - 1, colK - 1].Value = arrTmp[1];
                            sView.Cells[(int)iRow - 1, colM - 1].Value = arrTmp[3];
                            sView.Cells[(int)iRow - 1, colU - 1].Value = ConvertHelpers.ConvertToDouble(arrTmp[4]);
                            sView.Cells[(int)iRow - 1, colAB - 1].Value = arrTmp[1];

                            string maMuc = GeneralFunctions.GetMaTieuMucByMaHH(arrTmp[1], "TTDB");
                            sView.Cells[(int)iRow - 1, colAE - 1].Value = maMuc;
                        }
                    }
                }
                if (iCol == colC)
                {
                    if (sView.Cells[(int)iRow - 1, colAC - 1].Text.Trim() == "tain1")
                    {
                        // The tab colour and the C validation are reset first, so a pink mark from
                        // an earlier pick does not linger after a new one.
                        winFpSpread.TabStrip[0].BackColor = Color.White;
                        HTKKFile.RemoveValidate(sView, (int)iRow - 1, colC - 1, false);
                        string value = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;

                        // This lookup matches on element [2] of each entry, compared trimmed
                        // against the untrimmed cell text, rather than on the key. Each match is
                        // applied in turn, so the last matching entry wins.
                        foreach (KeyValuePair<string, string[]> item in dicDMKhoangSan)
                        {
                            arrTmp = item.Value;
                            if (arrTmp[2].Trim().Equals(value))
                            {
                                if (arrTmp.Length > 3)
                                {
                                    if (arrTmp.Length > 2)
                                    {
                                        // When element [4] converts to 0, the cell and the sheet
                                        // tab are marked pink with the E_36 message, but the row
                                        // is still filled.
                                        if (ConvertHelpers.ConvertToInt(arrTmp[4], 0) == 0)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, colC - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36")), 0);
                                            winFpSpread.TabStrip[0].BackColor = Color.Pink;
                                        }
                                        sView.Cells[(int)iRow - 1, colH - 1].Value = arrTmp[1];
                                        sView.Cells[(int)iRow - 1, colJ - 1].Value = arrTmp[3];
                                        sView.Cells[(int)iRow - 1, colU - 1].Value = ConvertHelpers.ConvertToDouble(arrTmp[4]);
                                        sView.Cells[(int)iRow - 1, colAB - 1].Value = arrTmp[1];
                                        sView.Cells[(int)iRow - 1, colAD - 1].Value = arrTmp[1];
                                        // AE gets element [7] only for entries with exactly eight
                                        // elements; any other length clears it.
                                        sView.Cells[(int)iRow - 1, colAE - 1].Value = arrTmp.Length == 8 ? arrTmp[7] : "";

                                        // The unit price is looked up by the matched dictionary
                                        // key, not by the displayed text, and written to Q.
                                        double dDonGia = getDonGia(item.Key);
                                        sView.Cells[(int)iRow - 1, colQ - 1].Value = dDonGia;

                                    }
                                }
                            }
                        }
                    }
                }
                if (iCol == colC)
                {
                    if (sView.Cells[(int)iRow - 1, colAC - 1].Text.Trim() == "bvmt")
                    {
                        // Environmental-tax rows map the catalog as [0] to H, AB and AD, [2] to J
                        // and [3] as text to Q. AE gets the sub-item code looked up under "BVMT".
                        if (envTaxCategories.TryGetValue(sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out arrTmp) && arrTmp.Length > 1)
                        {
                            sView.Cells[(int)iRow - 1, colH - 1].Value = arrTmp[0];
                            sView.Cells[(int)iRow - 1, colJ - 1].Value = arrTmp[2];
                            sView.Cells[(int)iRow - 1, colQ - 1].Text = arrTmp[3];
                            sView.Cells[(int)iRow - 1, colAB - 1].Value = arrTmp[0];
                            sView.Cells[(int)iRow - 1, colAD - 1].Value = arrTmp[0];

                            string maMuc = GeneralFunctions.GetMaTieuMucByMaHH(arrTmp[0], "BVMT");
                            sView.Cells[(int)iRow - 1, colAE - 1].Value = maMuc;
                        }
                    }
                }


                if (iCol == colC)
                {
                    if (sView.Cells[(int)iRow - 1, colAC - 1].Text.Trim() == "tain2")
                    {
                        HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                        HTKKCMCTableInfo table = SheetInfo.Tables[4];
                        HTKKCMCRowInfo row =
                                                  table.RowsInfo;
                        HTKKCMCTableCellInfo cellInfoCheck =
                            row.Cells.Find(obj => obj.Path.Equals("ct2_ten"));
                        // "IS_DM_MOI" set to "1" in the period variables switches the lookup to
                        // the mineral environmental catalog; a missing flag or any other value
                        // uses dicDMKhoangSan.
                        bool isKSBVMT = false;
                        if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count() > 0 && PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                        {
                            string valueTmp = PeriodInfo.dicVar["IS_DM_MOI"].ToString();
                            if (valueTmp == "1")
                                isKSBVMT = true;
                        }
                        if(isKSBVMT)
                        {
                            // On a miss, TryGetValue sets arrTmp to null, and the check below then
                            // skips the row.
                            mineralEnvTaxCategories.TryGetValue(sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out arrTmp);
                        }
                        else
                        {
                            dicDMKhoangSan.TryGetValue(sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out arrTmp);
                        }
                            
                        if (arrTmp != null && arrTmp.Length > 2)
                        {
                            sView.Cells[(int)iRow - 1, colH - 1].Value = arrTmp[1];
                            sView.Cells[(int)iRow - 1, colJ - 1].Value = arrTmp[3];
                            sView.Cells[(int)iRow - 1, colAB - 1].Value = arrTmp[1];
                            sView.Cells[(int)iRow - 1, colAD - 1].Value = arrTmp[1];

                            // The sub-item code is looked up under "PBVMT" for both catalogs.
                            string maMuc = GeneralFunctions.GetMaTieuMucByMaHH(arrTmp[1], "PBVMT");
                            sView.Cells[(int)iRow - 1, colAE - 1].Value = maMuc;
                        }
                    }
                }
                // The check covers rows from the start of table 2 up to the start of table 4 plus
                // its row count. Example: starts 20 and 40 with 3 rows give rows 20–43. In those
                // rows M stays locked while C is empty.
                if (iCol == colC && iRow >= ToKhaiInfo.SheetInfos[0].Tables[2].Location.DataLocationTemplateRowStart && iRow <= ToKhaiInfo.SheetInfos[0].Tables[4].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[4].RowsValues.Count)
                {
                    if (HTKKFormater.isNullString(sView.Cells[(int)iRow - 1, colC - 1].Text))
                    {
                        sView.Cells[(int)iRow - 1, colM - 1].Locked = true;
                    }
                    else
                        sView.Cells[(int)iRow - 1, colM - 1].Locked = false;
                }

                // thành tiền
                if (iCol == colW)
                {
                    // Reading the value, clearing the formula and writing the value back turns W
                    // into a fixed number. Later M or Q edits therefore no longer change it until
                    // CellChange_0 puts the formula back.
                    var thanhTien = sView.Cells[(int)iRow - 1, colW - 1].Value;
                    sView.Cells[(int)iRow - 1, colW - 1].Formula = "";
                    sView.Cells[(int)iRow - 1, colW - 1].Value = thanhTien;
                }
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exc);
            }
        }
        public void CellEditchange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            long iRow, long iCol)
        {
            try
            {
                // Works on sheet 1, where only column K edits are handled.
                SheetView sView = winFpSpread.Sheets[1];
                int colG = HTKKFile.ColumnLettersToIndex("G");
                int colU = HTKKFile.ColumnLettersToIndex("U");
                int colN = HTKKFile.ColumnLettersToIndex("N");
                int colO = HTKKFile.ColumnLettersToIndex("O");
                int colH = HTKKFile.ColumnLettersToIndex("H");
                int colK = HTKKFile.ColumnLettersToIndex("K");
                int colM = HTKKFile.ColumnLettersToIndex("M");
                int colNN = HTKKFile.ColumnLettersToIndex("N");
                int colO1 = HTKKFile.ColumnLettersToIndex("O");
                int colP = HTKKFile.ColumnLettersToIndex("P");
                int colR = HTKKFile.ColumnLettersToIndex("R");
                int colT = HTKKFile.ColumnLettersToIndex("T");
                int colU1 = HTKKFile.ColumnLettersToIndex("U");
                int colV = HTKKFile.ColumnLettersToIndex("V");
                int colW1 = HTKKFile.ColumnLettersToIndex("W");
                int colW2 = HTKKFile.ColumnLettersToIndex("X");
                int colW3 = HTKKFile.ColumnLettersToIndex("Y");
                int colAD = HTKKFile.ColumnLettersToIndex("P");
                if (iCol == colK)
                {
                    string[] arrTmp = dicDMNhomNganhNgheKD[sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                    if (arrTmp.Length > 3)
                    {
                        sView.Cells[(int)iRow - 1, colW1 - 1].Text = arrTmp[0];
                        sView.Cells[(int)iRow - 1, colW2 - 1].Value = Convert.ToDouble(arrTmp[2]);
                        sView.Cells[(int)iRow - 1, colW3 - 1].Value = Convert.ToDouble(arrTmp[3]);
                    }
                }
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exc);
            }
        }
        /// <summary>
        /// Sự kiện sau khi chỉnh sửa giá trị của cell
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                int colF = HTKKFile.ColumnLettersToIndex("F");
                int colE = HTKKFile.ColumnLettersToIndex("E");
                int colC = HTKKFile.ColumnLettersToIndex("C");
                int colAC = HTKKFile.ColumnLettersToIndex("AC");
                int colAB = HTKKFile.ColumnLettersToIndex("AB");
                int colK = HTKKFile.ColumnLettersToIndex("K");
                int colM = HTKKFile.ColumnLettersToIndex("M");
                int colU = HTKKFile.ColumnLettersToIndex("U");
                int colH = HTKKFile.ColumnLettersToIndex("H");
                int colJ = HTKKFile.ColumnLettersToIndex("J");
                int colQ = HTKKFile.ColumnLettersToIndex("Q");
                int colW = HTKKFile.ColumnLettersToIndex("W");

                int colL = HTKKFile.ColumnLettersToIndex("L");

                // "###" is replaced with the 1-based row number, so row 45 gives ROUND(M45*Q45,0),
                // the product of M and Q rounded to whole units.
                string formulaWTien = "ROUND(M###*Q###,0)";

                // The W rules apply only from table 4's template start row through start plus its
                // current row count.
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo table = SheetInfo.Tables[4];
                HTKKCMCDataLocation Location = table.Location;
                int dataStartRow = Location.DataLocationTemplateRowStart;

                if (iRow >= dataStartRow && iRow <= (dataStartRow + table.RowsValues.Count))
                {
                    // tính thành tiền
                    if (iCol == colW)
                    {
                        var thanhTien = sView.Cells[(int)iRow - 1, colW - 1].Value;
                        sView.Cells[(int)iRow - 1, colW - 1].Formula = "";
                        sView.Cells[(int)iRow - 1, colW - 1].Value = thanhTien;
                    }
                    else if (iCol == colM || iCol == colQ)
                    {
                        sView.Cells[(int)iRow - 1, colW - 1].Formula = formulaWTien.Replace("###", iRow.ToString());
                    }
                }
                // Only a Q edit on a row tagged "tain1" runs the resource validation.
                if (iCol == colQ)
                {
                    if (sView.Cells[(int)iRow - 1, colAC - 1].Text.Trim() == "tain1")
                    {
                        validateTaiNguyen(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow, iCol);
                    }

                }

                //Nhóm + bảo vệ môi trường
                IList<HTKKCMCTableInfo> lTableInfo = ToKhaiInfo.SheetInfos[0].Tables;
                // The loop visits the last two tables of sheet 0, from the final one backwards,
                // and reindexes each after the edit.
                for (int index = lTableInfo.Count - 1; index > lTableInfo.Count - 3; index--)
                {
                    SheetView SheetSrc = winFpSpread.Sheets[0];
                    HTKKCMCTableInfo tableSrc = ToKhaiInfo.SheetInfos[0].Tables[0];
                    fpSpReindexingTableTemplate(winFpSpread.Sheets[0], lTableInfo[index]);
                }

                SheetView sViewTT = winFpSpread.Sheets[0];
                string maNhom = sView.Cells[(int)iRow - 1, colMaNhom - 1].Text.Trim();
                int iRowNhom = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                // Edits in column L or T recompute the dependent totals through
                // TinhBenToKhaiCot28Den31_b_d.
                if (iCol == HTKKFile.ColumnLettersToIndex("L") || iCol == HTKKFile.ColumnLettersToIndex("T"))
                    TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
                // A column-B edit applies the form-type rules for that row. The flag is true for
                // rows from HKD_CNKDNopThueKhoan's row + 1 up to HKDChuyenDoiPpTinhThue's row + 1;
                // the +1 turns the 0-based stored rows into iRow's 1-based numbering.
                if (iCol == colB)
                {
                    RangBuocGiuaHinhThucKeKhai(sView, PeriodInfo, (int)iRow);

                    string Cot28 = sView.Cells[item04Cell[1], item04Cell[0]].Text.Trim();
                    string Cot31 = sView.Cells[headerNameCell[1], headerNameCell[0]].Text.Trim();
                    bool cot = iRow >= HKD_CNKDNopThueKhoan[1] + 1 && iRow < HKDChuyenDoiPpTinhThue[1] + 2;
                    if (Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value))
                    {
                        ThayDoiCacHinhThucKeKhai(sView, ToKhaiInfo, PeriodInfo, cot);
                    }
                    else
                    {
                        ThayDoiCacHinhThucKeKhai(sView, ToKhaiInfo, PeriodInfo, cot);
                    }
                    CheckChonPhuLucVaHinhThucKhongThoaMan(sView, PeriodInfo, ToKhaiInfo);
                }

                // When this holds, locking is recomputed for the declaration, with -1 passed for
                // both row and column.
                if (iRow >= HKD_CNKDNopThueKhoan[1] + 1 || iRow <= HKDChuyenDoiPpTinhThue[1] + 1)
                {
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
                }

                // set Pink vung C
                int validateError = 0;
                // A C value that starts with "---", which also covers "-----", is marked pink with
                // the E_78 message. Any other value clears the mark. The tab colour is then set
                // from this check alone, which replaces any pink set earlier in the same edit.
                if (iCol == colC)
                {
                    string strErr_E_78 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_78"));
                    string strValue = sView.Cells[(int)iRow - 1, colC - 1].Text.Trim();
                    if (strValue.StartsWith("-----") || strValue.StartsWith("---"))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, colC - 1, strErr_E_78, 0);
                        validateError = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, (int)iRow - 1, colC - 1, false);

                    if (validateError == 2)
                        winFpSpread.TabStrip[0].BackColor = Color.Pink;
                    else
                        winFpSpread.TabStrip[0].BackColor = Color.White;
                }
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exc);
            }
        }
        #endregion
    }
}
