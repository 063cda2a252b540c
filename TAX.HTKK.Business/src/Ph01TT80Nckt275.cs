/*
 * Drives the spreadsheet behaviour of one declaration sheet that holds three tables on sheet 0.
 * Tables[0] is the detail table. Tables[1] is rebuilt from it by TongTheoLoaiTien. Tables[2] is
 * shown and checked only for periods from December 2023 through 2026. Amount cells are re-created
 * as number cells whose last InsertNumberCell argument is "0" when the row's currency code is
 * empty or "VND", and "0,00" otherwise. CellChange_0 and UpdateFormula_0 keep the derived table in
 * step with edits, and Validate_0 marks bad cells pink and colours the tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using System.Reflection;
using FarPoint.Win.Spread.CellType;
namespace TAX.HTKK.Business
{
    public class Ph01TT80Nckt275
    {
        /// <summary>
        /// Passed as the last InsertNumberCell argument for any row whose currency code is neither
        /// empty nor "VND"; those two cases get "0" instead.
        /// </summary>
        string DEFAULT_LOAI_TIEN_KHAC = "0,00";
        /// <summary>
        /// Column letters are converted once. These indexes go to the GeneralFunctions helpers as
        /// they are, and are reduced by one when indexing sView.Cells, which is zero-based. C, K
        /// and O form the duplicate key of a detail row, and L, Q and T receive number cell types.
        /// </summary>
        int col2_Tb1 = HTKKFile.ColumnLettersToIndex("C");
        int col3_Tb1 = HTKKFile.ColumnLettersToIndex("K");
        int col4_Tb1 = HTKKFile.ColumnLettersToIndex("L");
        int col5_Tb1 = HTKKFile.ColumnLettersToIndex("O");
        int col6_Tb1 = HTKKFile.ColumnLettersToIndex("Q");
        int col7_Tb1 = HTKKFile.ColumnLettersToIndex("T");
        /// <summary>
        /// Column AE is the second half of the grouping key in Validate_0 and the source of the
        /// currency code in CapNhatLaiCellType.
        /// </summary>
        int col3Ma_Tb1 = HTKKFile.ColumnLettersToIndex("AE");

        int colMaTm_Tb1 = HTKKFile.ColumnLettersToIndex("I");

        /// <summary>
        /// Set by AutoBindData_0 from its argument.
        /// </summary>
        HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        /// <summary>
        /// Runs before binding and gives the amount cells of the first and third tables their
        /// number cell types. Each value and the currency code (field 3) come from the model's row
        /// values, not from the sheet. InsertNumberCell takes a one-based row, so row i of a table
        /// goes to DataLocationTemplateRowStart + i. For example, a row whose field 3 is "USD" gets
        /// "0,00" for L, Q and T, while "VND" or "" gets "0".
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];

                HTKKCMCTableInfo tb1Info = ToKhaiInfo.SheetInfos[0].Tables[0];
                int M_Dong = tb1Info.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < tb1Info.RowsValues.Count; i++)
                {
                    // Fields 4, 6 and 7 of each detail row map to columns L, Q and T, each with
                    // the validation of the same field index.
                    string loaiTien = tb1Info.RowsValues[i].RowValue[4];
                    string loaiTien2 = tb1Info.RowsValues[i].RowValue[6];
                    string loaiTien3 = tb1Info.RowsValues[i].RowValue[7];
                    string maTm1 = tb1Info.RowsValues[i].RowValue[3];

                    HTKKCMCValidate validateLoaiTien = tb1Info.RowsInfo.Cells[4].Validate;
                    HTKKCMCValidate validateLoaiTien2 = tb1Info.RowsInfo.Cells[6].Validate;
                    HTKKCMCValidate validateLoaiTien3 = tb1Info.RowsInfo.Cells[7].Validate;
                    GeneralFunctions.InsertNumberCell(sView, M_Dong + i, this.col4_Tb1, loaiTien, validateLoaiTien, (maTm1 == "" || maTm1 == "VND") ? "0" : this.DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(sView, M_Dong + i, this.col6_Tb1, loaiTien2, validateLoaiTien2, (maTm1 == "" || maTm1 == "VND") ? "0" : this.DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(sView, M_Dong + i, this.col7_Tb1, loaiTien3, validateLoaiTien3, (maTm1 == "" || maTm1 == "VND") ? "0" : this.DEFAULT_LOAI_TIEN_KHAC);
                }

                // In the third table only the column L amount (field 4) is typed here.
                HTKKCMCTableInfo tb3Info = ToKhaiInfo.SheetInfos[0].Tables[2];
                int M_Dong_TB3 = tb3Info.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < tb3Info.RowsValues.Count; i++)
                {
                    string loaiTien = tb3Info.RowsValues[i].RowValue[4];
                    string maTm1 = tb3Info.RowsValues[i].RowValue[3];

                    HTKKCMCValidate validateLoaiTien = tb3Info.RowsInfo.Cells[4].Validate;
                    GeneralFunctions.InsertNumberCell(sView, M_Dong_TB3 + i, this.col4_Tb1, loaiTien, validateLoaiTien, (maTm1 == "" || maTm1 == "VND") ? "0" : this.DEFAULT_LOAI_TIEN_KHAC);
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and not rethrown, so rows after the failing one keep their
                // earlier cell types.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Reapplies cell types from the sheet's own currency codes, then hides the third table
        /// unless the period lies in the window. A year or month that does not parse falls back to
        /// 0, and a year of 0 hides the table. Examples: 2023/11 hides it, 2023/12 and 2026/05 show
        /// it, and 2027/01 hides it.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                _ToKhaiInfo = ToKhaiInfo;
                CapNhatLaiCellType(sView, ToKhaiInfo);
                int nam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                int thang = ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);

                if (nam < 2023 || nam > 2026 || (nam == 2023 && thang < 12))
                {
                    HTKKCMCTableInfo tb3Info = ToKhaiInfo.SheetInfos[0].Tables[2];
                    // DataLocationTemplateRowStart is one-based while sView.Rows is zero-based. So
                    // M_Dong_TB3 - 3 is the row two above the first data row, and M_Dong_TB3 + i -
                    // 1 is data row i.
                    int M_Dong_TB3 = tb3Info.Location.DataLocationTemplateRowStart;
                    // Ẩn tiêu đề
                                            sView.Rows[M_Dong_TB3 - 3].Visible = false;

                    // Only as many rows as the model holds are hidden; a table with no rows hides
                    // just the header.
                    for (int i = 0; i < tb3Info.RowsValues.Count; i++)
                    {
                        // Ẩn dữ liệu
                        sView.Rows[M_Dong_TB3 + i - 1].Visible = false;
                    }
                }
            }
            catch (Exception exp)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exp);
            }
        }

        /// <summary>
        /// Handles an edit at one-based iRow and iCol, returning at once when the last key pressed
        /// was F5. Otherwise it reads the row's amounts and re-types them when column K changes.
        /// When L or O changes above the third table, it copies AB into T. It then rebuilds the
        /// derived table, reindexes the detail table and saves cell types.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                if (GeneralFunctions.KEY_PRESS == Keys.F5)
                {
                    return;
                }
                HTKKCMCSheetInfo sView_Model = ToKhaiInfo.SheetInfos[0];
                int ctTGTTVAB = HTKKFile.ColumnLettersToIndex("AB");
                int ctTGTTVAE = HTKKFile.ColumnLettersToIndex("AE");
                int ctTMA = HTKKFile.ColumnLettersToIndex("C");
                int ctClectB = HTKKFile.ColumnLettersToIndex("T");
                int ctClectE = HTKKFile.ColumnLettersToIndex("AE");
                SheetView sView = winFpSpread.Sheets[0];

                double loaiTien = Convert.ToDouble(sView.Cells[(int)iRow - 1, this.col4_Tb1 - 1].Value);
                double loaiTien1 = Convert.ToDouble(sView.Cells[(int)iRow - 1, this.col5_Tb1 - 1].Value);
                double loaiTien2 = Convert.ToDouble(sView.Cells[(int)iRow - 1, this.col6_Tb1 - 1].Value);
                double loaiTien3 = Convert.ToDouble(sView.Cells[(int)iRow - 1, this.col7_Tb1 - 1].Value);
                // Column AB is read here, before any change in this handler, and is what column T
                // receives below.
                double quyDoi = Convert.ToDouble(sView.Cells[(int)iRow - 1, ctTGTTVAB - 1].Value);
                // Here the currency code is the trimmed text of column K itself, not column AE as
                // in CapNhatLaiCellType. For example, changing K to "USD" re-creates L, Q and T
                // with "0,00", and changing it back to "VND" uses "0".
                if (iCol == this.col3_Tb1)
                {
                    string mtTtNoiBo = Convert.ToString(sView.Cells[(int)iRow - 1, (this.col3_Tb1) - 1].Value).Trim();

                    HTKKCMCValidate validateLoaiTien = sView_Model.Tables[0].RowsInfo.Cells[4].Validate;
                    HTKKCMCValidate validateLoaiTien2 = sView_Model.Tables[0].RowsInfo.Cells[6].Validate;
                    HTKKCMCValidate validateLoaiTien3 = sView_Model.Tables[0].RowsInfo.Cells[7].Validate;
                    GeneralFunctions.InsertNumberCell(sView, (int)iRow, this.col4_Tb1, loaiTien.ToString(), validateLoaiTien, (mtTtNoiBo == "" || mtTtNoiBo == "VND") ? "0" : this.DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(sView, (int)iRow, this.col6_Tb1, loaiTien2.ToString(), validateLoaiTien2, (mtTtNoiBo == "" || mtTtNoiBo == "VND") ? "0" : this.DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(sView, (int)iRow, this.col7_Tb1, loaiTien3.ToString(), validateLoaiTien3, (mtTtNoiBo == "" || mtTtNoiBo == "VND") ? "0" : this.DEFAULT_LOAI_TIEN_KHAC);
                }

                HTKKCMCTableInfo tb3Info = ToKhaiInfo.SheetInfos[0].Tables[2];
                int M_Dong_TB3 = tb3Info.Location.DataLocationTemplateRowStart;
                // An edit in L or O on any row above the third table's first data row sets T to
                // AB; edits in the third table are left alone. For example, with AB = 24000 on row
                // 15 and the third table starting at row 40, changing L on row 15 writes 24000
                // into T.
                if (iCol == this.col4_Tb1 || iCol == this.col5_Tb1)
                {
                    if (iRow < M_Dong_TB3) sView.Cells[(int)iRow - 1, this.col7_Tb1 - 1].Value = quyDoi;
                }

                // T is updated before the rebuild so that TongTheoLoaiTien copies the new value
                // into the derived table.
                if (iRow < M_Dong_TB3) TongTheoLoaiTien(winFpSpread, ToKhaiInfo);
                // Reindexing runs for every change that gets this far, including edits in the
                // third table, and the cell types are saved after it.
                GeneralFunctions.fpSpReindexingTableTemplate(sView, sView_Model.Tables[0]);
                GeneralFunctions.SaveAllCellTypeOfSheet(sView, ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Problems are reported only through cell marks and the tab colour. The result is true
        /// unless an exception escapes, and Validate_0 logs and swallows its own.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Re-checks the detail table and, inside the period window, checks the third table against
        /// the detail totals. Each checked cell has its old mark removed before new marks are set,
        /// so fixed problems clear on the next run. The worst level found decides the tab colour.
        /// The incoming levelWarning entry for sheet 0 is only read, as a starting level, and the
        /// result is not written back.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                // If key 0 is missing, TryGetValue leaves level at 0.
                levelWarning.TryGetValue(0, out level);

                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sView_Model = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo M_sTBChiTietData = sView_Model.Tables[0];
                // Converted to a zero-based row, so row + i is detail row i in sView.Cells.
                int row = M_sTBChiTietData.Location.DataLocationTemplateRowStart - 1;

                // Message texts are read from the sheet's own cells. E_22 is for an empty required
                // cell, E_24 for a duplicate detail row and E_25 for K without AE. E_26, E_27 and
                // E_28 are for the third table's duplicate, unknown-code and over-total checks.
                int[] arrCell = GeneralFunctions.ArrayCellId("E_22");
                string msg29 = HTKKFile.GetMessage(sView, arrCell);
                string msgValidate333 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24"));
                string msgValidate411 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25"));
                string msgValidate412 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26"));
                string msgValidate413 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_27"));
                string msgValidate414 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28"));
                
                List<string> valCheckDupGT = new List<string>();
                List<string> maTmChung = new List<string>();
                List<string> maTmNoiBo = new List<string>();
                string[,] maTmAll = new string[M_sTBChiTietData.RowsValues.Count, 3];

                int i = 0;
                for (; i < M_sTBChiTietData.RowsValues.Count; i++)
                {
                    HTKKFile.RemoveValidate(sView, (row + i), this.col2_Tb1 - 1);
                    HTKKFile.RemoveValidate(sView, (row + i), this.col3_Tb1 - 1);
                    HTKKFile.RemoveValidate(sView, (row + i), this.col5_Tb1 - 1);

                    string ttcpmt = sView.Cells[(row + i), this.col2_Tb1 - 1].Text;
                    string mtTtNoiBo = sView.Cells[(row + i), this.col3_Tb1 - 1].Text;
                    string mtTtNoiBoAn = sView.Cells[(row + i), this.col3Ma_Tb1 - 1].Text;
                    string ttcp = sView.Cells[(row + i), this.col5_Tb1 - 1].Text;
                    string giaTri = ConvertHelpers.ConvertToString(sView.Cells[(row + i), this.col4_Tb1 - 1].Value);

                    string ttcpmtAn = sView.Cells[(row + i), this.colMaTm_Tb1 - 1].Text;

                    string key = ttcpmtAn + "~" + mtTtNoiBoAn;
                    string keyKhongGop = ttcpmt + mtTtNoiBo + ttcp;

                    // The first row with a given key passes and every later one is marked. For
                    // example, rows 1 and 3 with equal C, K and O leave row 1 clear and mark C, K
                    // and O on row 3.
                    if (!valCheckDupGT.Contains(keyKhongGop)) valCheckDupGT.Add(keyKhongGop);
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, (row + i), this.col2_Tb1 - 1, msgValidate333);
                        HTKKFile.SetNodeBackGroundPink(sView, (row + i), this.col3_Tb1 - 1, msgValidate333);
                        HTKKFile.SetNodeBackGroundPink(sView, (row + i), this.col5_Tb1 - 1, msgValidate333);
                        level = 2;
                    }

                    if (String.IsNullOrEmpty(ttcpmt))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, (row + i), this.col2_Tb1 - 1, msg29);
                        level = 2;
                    }


                    if (String.IsNullOrEmpty(mtTtNoiBo))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, (row + i), this.col3_Tb1 - 1, msg29);
                        level = 2;
                    }

                    // K typed but AE empty gets its own message. An empty K already got E_22
                    // above, so the two never fire on the same row.
                    if (!String.IsNullOrEmpty(mtTtNoiBo) && String.IsNullOrEmpty(mtTtNoiBoAn))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, (row + i), this.col3_Tb1 - 1, msgValidate411);
                        level = 2;
                    }

                    // Codes and keys are collected for every row, including rows that failed the
                    // checks above, and empty texts are collected too.
                    if (!maTmNoiBo.Contains(ttcpmtAn)) maTmNoiBo.Add(ttcpmtAn);
                    if (!maTmChung.Contains(key)) maTmChung.Add(key);

                    maTmAll[i, 0] = ttcpmtAn;
                    maTmAll[i, 1] = mtTtNoiBoAn;
                    // Column L is kept as a string and converted only when summed.
                    maTmAll[i, 2] = giaTri;
                }

                int nam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                int thang = ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);

                // This uses the same period window as the hiding in AutoBindData_0.
                // Outside it the summary table is not checked at all, so its hidden rows cannot
                // turn the tab pink.
                if (nam < 2023 || nam > 2026 || (nam == 2023 && thang < 12)) { }
                else
                {
                    // kiểm tra tổng hợp
                    Dictionary<string, double> dicMTB = new Dictionary<string, double>();

                    // Sums column L per distinct I~AE key. Example: detail rows (A, X, 100), (A,
                    // X, 50) and (A, Y, 30) give A~X = 150 and A~Y = 30.
                    i = 0;
                    for (; i < maTmChung.Count; i++)
                    {
                        string[] sSplit = maTmChung[i].Split('~');

                        double doMM = 0;
                        if (sSplit != null && sSplit.Length == 2)
                        {
                            for (int j = 0; j < maTmAll.GetLength(0); j++)
                            {
                                if (sSplit[0] == maTmAll[j, 0] && sSplit[1] == maTmAll[j, 1])
                                {
                                    doMM += ConvertHelpers.ConvertToDouble(maTmAll[j, 2]);
                                }
                            }
                        }

                        // Add never meets a duplicate key because maTmChung holds each key once.
                        dicMTB.Add(maTmChung[i], doMM);
                    }

                    HTKKCMCTableInfo tbInfoModel = sView_Model.Tables[2];
                    // Zero-based start row of the third table, derived the same way as for the
                    // detail table.
                    int end = tbInfoModel.Location.DataLocationTemplateRowStart - 1;
                    List<string> valCheck = new List<string>();
                    i = 0;
                    for (; i < tbInfoModel.RowsValues.Count; i++)
                    {

                        HTKKFile.RemoveValidate(sView, (end + i), this.col2_Tb1 - 1);
                        HTKKFile.RemoveValidate(sView, (end + i), this.col3_Tb1 - 1);
                        HTKKFile.RemoveValidate(sView, (end + i), this.col4_Tb1 - 1);

                        string ttcpmt = sView.Cells[end + i, this.col2_Tb1 - 1].Text;
                        string mtTtNoiBo = sView.Cells[end + i, this.col3_Tb1 - 1].Text;
                        string mtTtNoiBoAn = sView.Cells[end + i, this.col3Ma_Tb1 - 1].Text;
                        string ttcpmtAn = sView.Cells[end + i, this.colMaTm_Tb1 - 1].Text;

                        double giaTri = ConvertHelpers.ConvertToDouble(sView.Cells[end + i, this.col4_Tb1 - 1].Value);

                        // The duplicate key for the third table is C+K only; later repeats mark C
                        // and K.
                        string key = ttcpmt + mtTtNoiBo;
                        if (!valCheck.Contains(key)) valCheck.Add(key);
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, (end + i), this.col2_Tb1 - 1, msgValidate412);
                            HTKKFile.SetNodeBackGroundPink(sView, (end + i), this.col3_Tb1 - 1, msgValidate412);
                            level = 2;
                        }

                        // C and K must both be filled or both be empty; a row with only one of
                        // them marks the empty one with E_22. A fully empty row passes these two
                        // checks.
                        if (!String.IsNullOrEmpty(ttcpmt) && String.IsNullOrEmpty(mtTtNoiBo))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, (end + i), this.col3_Tb1 - 1, msg29);
                            level = 2;
                        }

                        if (String.IsNullOrEmpty(ttcpmt) && !String.IsNullOrEmpty(mtTtNoiBo))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, (end + i), this.col2_Tb1 - 1, msg29);
                            level = 2;
                        }


                        if (!String.IsNullOrEmpty(ttcpmtAn))
                        {
                            if (!maTmNoiBo.Contains(ttcpmtAn))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, (end + i), this.col2_Tb1 - 1, msgValidate413);
                                level = 2;
                            }
                            string key1 = ttcpmtAn + "~" + mtTtNoiBoAn;
                            // The amount in L may not exceed the detail total for the same I~AE
                            // key. For example, with A~X = 150, an amount of 150 passes and 200 is
                            // marked. A key with no detail rows at all is marked too, even when
                            // the amount is 0.
                            if (dicMTB.ContainsKey(key1))
                            {
                                double dbSheet1 = dicMTB[key1];
                                if (giaTri > dbSheet1)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, (end + i), this.col4_Tb1 - 1, msgValidate414);
                                    level = 2;
                                }
                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, (end + i), this.col4_Tb1 - 1, msgValidate414);
                                level = 2;
                            }
                        }
                    }
                }
                // Level 2 comes from any mark above; level 1 can only come from the incoming
                // levelWarning value.
                if (level == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                // On an exception the marks set so far stay and the tab colour is not updated.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Rebuilds the derived table only when the last key pressed was F6, and returns true in
        /// every case.
        /// </summary>
        public bool UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            if (GeneralFunctions.KEY_PRESS == Keys.F6)
            {
                TongTheoLoaiTien(winFpSpread, ToKhaiInfo);
            }
            return true;
        }

        public void ClearData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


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

        /// <summary>
        /// After an XML import, re-types the amount cells from the currency codes now in column AE
        /// of the sheet; exceptions are not caught here.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            CapNhatLaiCellType(winFpSpread.Sheets[0], ToKhaiInfo);
        }

        /// <summary>
        /// Rebuilds the second table from the detail table on the same sheet through
        /// GeneralFunctions.CopyPaseTableToTable. The column map holds only T to T, and columns AE,
        /// K and C go in as the helper's further column arguments. Exceptions reach the caller:
        /// CellChange_0 catches them, while UpdateFormula_0 does not.
        /// </summary>
        public void TongTheoLoaiTien(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            HTKKCMCSheetInfo sView_Model = ToKhaiInfo.SheetInfos[0];
            int ctTGTTVAB = HTKKFile.ColumnLettersToIndex("AB");
            int ctTGTTVAE = HTKKFile.ColumnLettersToIndex("AE");
            int ctTMA = HTKKFile.ColumnLettersToIndex("C");
            int ctClectB = HTKKFile.ColumnLettersToIndex("T");
            int ctClectE = HTKKFile.ColumnLettersToIndex("AE");
            SheetView sView = winFpSpread.Sheets[0];
            // Danh sách tiêu mục của bảng chi  tiết và bảng tổng hợp
            Dictionary<int, int> colDetthue = new Dictionary<int, int>();
            colDetthue.Add(this.col7_Tb1, this.col7_Tb1);
            GeneralFunctions.CopyPaseTableToTable(sView_Model.Tables[0], sView_Model.Tables[1], sView, sView, colDetthue, ctTGTTVAE, ctClectE, this.col3_Tb1, ctTMA, "", sView_Model, -1, "", true);

        }

        /// <summary>
        /// Re-creates the number cells of all three tables. Values come from the model's row
        /// values, but the currency code comes from column AE of the sheet row, unlike PreBindData,
        /// which uses field 3 of the model. Detail rows get L, Q and T (fields 4, 6 and 7),
        /// second-table rows get T (field 2) and third-table rows get L (field 4). Cell types are
        /// saved once, after all three loops.
        /// </summary>
        public void CapNhatLaiCellType(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // cap nhat lai celltype tại vị trí dòng chi tiết
            HTKKCMCTableInfo tbChiTiet = ToKhaiInfo.SheetInfos[0].Tables[0];
            int M_Dong = tbChiTiet.Location.DataLocationTemplateRowStart;
            int i = 0;
            for (; i < tbChiTiet.RowsValues.Count; i++)
            {
                string colSoTien = tbChiTiet.RowsValues[i].RowValue[4];
                string colSoTien1 = tbChiTiet.RowsValues[i].RowValue[6];
                string colSoTien2 = tbChiTiet.RowsValues[i].RowValue[7];
                // The sheet read uses a zero-based row, hence (M_Dong + i) - 1, while
                // InsertNumberCell below takes M_Dong + i.
                string maTm1 = ConvertHelpers.ConvertToString(sView.Cells[(M_Dong + i) - 1, this.col3Ma_Tb1 - 1].Value);

                HTKKCMCValidate validateSoTien = tbChiTiet.RowsInfo.Cells[4].Validate;
                HTKKCMCValidate validateSoTien1 = tbChiTiet.RowsInfo.Cells[6].Validate;
                HTKKCMCValidate validateSoTien2 = tbChiTiet.RowsInfo.Cells[7].Validate;

                GeneralFunctions.InsertNumberCell(sView, M_Dong + i, this.col4_Tb1, colSoTien, validateSoTien, (maTm1 == "" || maTm1 == "VND") ? "0" : this.DEFAULT_LOAI_TIEN_KHAC);
                GeneralFunctions.InsertNumberCell(sView, M_Dong + i, this.col6_Tb1, colSoTien1, validateSoTien1, (maTm1 == "" || maTm1 == "VND") ? "0" : this.DEFAULT_LOAI_TIEN_KHAC);
                GeneralFunctions.InsertNumberCell(sView, M_Dong + i, this.col7_Tb1, colSoTien2, validateSoTien2, (maTm1 == "" || maTm1 == "VND") ? "0" : this.DEFAULT_LOAI_TIEN_KHAC);
            }

            HTKKCMCTableInfo tbReindexing = ToKhaiInfo.SheetInfos[0].Tables[1];
            int M_DongReindexing = tbReindexing.Location.DataLocationTemplateRowStart;
            i = 0;
            for (; i < tbReindexing.RowsValues.Count; i++)
            {
                string colSoTien2 = tbReindexing.RowsValues[i].RowValue[2];
                string maTm1 = ConvertHelpers.ConvertToString(sView.Cells[(M_DongReindexing + i) - 1, this.col3Ma_Tb1- 1].Value);

                HTKKCMCValidate validateSoTien2 = tbReindexing.RowsInfo.Cells[2].Validate;
                GeneralFunctions.InsertNumberCell(sView, M_DongReindexing + i, this.col7_Tb1, colSoTien2, validateSoTien2, (maTm1 == "" || maTm1 == "VND") ? "0" : this.DEFAULT_LOAI_TIEN_KHAC);
            }

            HTKKCMCTableInfo tbInfo = ToKhaiInfo.SheetInfos[0].Tables[2];
            int M_DongThue = tbInfo.Location.DataLocationTemplateRowStart;
            i = 0;
            for (; i < tbInfo.RowsValues.Count; i++)
            {
                string colSoTien = tbInfo.RowsValues[i].RowValue[4];
                string maTm1 = ConvertHelpers.ConvertToString(sView.Cells[M_DongThue + i - 1, this.col3Ma_Tb1 - 1].Value);
                HTKKCMCValidate validateSoTien = tbInfo.RowsInfo.Cells[4].Validate;
                GeneralFunctions.InsertNumberCell(sView, M_DongThue + i, this.col4_Tb1, colSoTien, validateSoTien, (maTm1 == "" || maTm1 == "VND") ? "0" : this.DEFAULT_LOAI_TIEN_KHAC);
            }

            // save cell type
            GeneralFunctions.SaveAllCellTypeOfSheet(sView, ToKhaiInfo.SheetInfos[0], 0);
        }
    }
}
