/*
 * Prepares and maintains the cells of a three-sheet tax declaration grid. PreBindData and
 * AutoBindData_0 set the initial lock states and default values, hiding and zeroing cells
 * according to the tax year and period type. CellEditchange_0, _1 and _2 react to an edit on
 * sheets 0, 1 and 2: they fill linked columns from catalogue dictionaries held on the class,
 * recompute derived amounts, and toggle locks or pink validation marks. Column numbers from
 * HTKKFile.ColumnLettersToIndex and the row and column passed to the edit handlers are treated as
 * 1-based and reduced by one before indexing the FarPoint grid. Each handler catches every
 * exception and logs it with its method name, so a failure ends that handler early without
 * reaching the caller.
 */
using FarPoint.Win.Spread;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using System.Reflection;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;


namespace TAX.HTKK.Business
{
    public partial class CatalogueLoader
    {
        /// <summary>
        /// Unlocks the input cells of the first sheet and locks its two total cells. It also
        /// records the period year and type on the class. Steps already applied stay in effect when
        /// a later step throws, because the catch only logs.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                TaxYear = PeriodInfo.Nam;
                DeclarationPeriodType = PeriodInfo.KieuKy;
                HTKKCMCSheetInfo sheetInfo;

                // The whole block runs only when SheetInfos[2] is non-null, even though the edits
                // below target the first sheet and SheetInfos[0].
                sheetInfo = ToKhaiInfo.SheetInfos[2];
                if (sheetInfo != null)
                {
                    FarPoint.Win.Spread.SheetView sView;

                    TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sInfo;
                    TAX.HTKK.Utilities.Entity.HTKKCMCTableInfo sTableInfo;
                    TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sCellBVMT;
                    TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sCell;
                    int iRowStart;

                    sView = winFpSpread.Sheets[0];
                    sInfo = ToKhaiInfo.SheetInfos[0];

                    // Each colNNx pair holds the column in element 0 and the row in element 1, so
                    // the indexer gets them in reverse order.
                    sView.Cells[col30b[1], col30b[0]].Locked = false;
                    sView.Cells[col31b[1], col31b[0]].Locked = false;
                    sView.Cells[col32b[1], col32b[0]].Locked = false;
                    sView.Cells[col33b[1], col33b[0]].Locked = false;
                    sView.Cells[col30d[1], col30d[0]].Locked = false;
                    sView.Cells[col31d[1], col31d[0]].Locked = false;
                    sView.Cells[col32d[1], col32d[0]].Locked = false;
                    sView.Cells[col33d[1], col33d[0]].Locked = false;

                    #region ---  Cho 1 Data Location ---

                    // Starts at table 1 and stops before the last table, so the first and last
                    // tables of the sheet keep their column W locks.
                    for (int iCounter = 1; iCounter < sInfo.Tables.Count - 1; iCounter++)
                    {
                        sTableInfo = sInfo.Tables[iCounter];

                        // DataLocationTemplateRowStart is 1-based; subtracting one gives the grid
                        // row of the table's first data row. For example, a start of 25 with 3 row
                        // values unlocks grid rows 24, 25 and 26 in column W.
                        iRowStart = sTableInfo.Location.DataLocationTemplateRowStart - 1;

                        for (int i = 0; i < sTableInfo.RowsValues.Count; i++)
                        {
                            sView.Cells[iRowStart + i, idxCol_W].Locked = false;
                        }
                    }


                    #endregion

                    #region --- Tự động sinh cột DVT ----



                    #endregion

                    string pathTAIN = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKhaiTBVMT_TN/ThueTaiNguyen/tongCong";
                    // Finds the static cell whose Path is the resource-tax total. If no cell
                    // matches, Find returns null, and the Locked assignment below throws into the
                    // catch.
                    sCell = sInfo.StaticCells.Find(delegate (HTKKCMCCellInfo obj)
                    {
                        return obj.Path.Equals(pathTAIN);
                    });
                    string pathBVMT = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKhaiTBVMT_TN/ThueBVMT/tongCong";
                    sCellBVMT = sInfo.StaticCells.Find(delegate (HTKKCMCCellInfo obj)
                    {
                        return obj.Path.Equals(pathBVMT);
                    });
                    // The two totals are locked last, so they stay read-only even if an earlier
                    // unlock covered the same cell.
                    sView.Cells[sCellBVMT.CellTemplate.RowIndex - 1, sCellBVMT.CellTemplate.ColIndex - 1].Locked = true;

                    sView.Cells[sCell.CellTemplate.RowIndex - 1, sCell.CellTemplate.ColIndex - 1].Locked = true;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Applies period-dependent defaults to the first sheet: the agent flag, hiding a row, and
        /// zeroing two cells for periods past a cutoff.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                #region --- Khai Cu 0, bo sung 1 ----

                // ColumnLettersToIndex is 1-based, which is why the write below subtracts one.
                int iCol5 = HTKKFile.ColumnLettersToIndex("AA");

                if (PeriodInfo.ToChucKhaiThay == "1")
                {
                    // Row index 10 is the eleventh grid row. The flag is written only when it
                    // equals "1"; any other value leaves the cell as it was.
                    sView.Cells[10, iCol5 - 1].Text = PeriodInfo.ToChucKhaiThay;
                }
                #endregion

                #region --- Kỳ 6 tháng cuối năm --> xóa kỳ kê khai khoản 12 ---

                // Grid row 12 stays visible only for yearly ("Y") periods. A null KieuKy throws
                // here, and the catch skips the rest of the method.
                if (!PeriodInfo.KieuKy.Equals("Y"))
                {
                    sView.Rows[12].Visible = false;
                }
                #endregion

                #region --- EVENT ---

                string year = PeriodInfo.Nam;
                string month = PeriodInfo.Thang;
                string quy = PeriodInfo.Quy;
                string kieuKy = PeriodInfo.KieuKy;

                // ArrayCellId returns the column in element 0 and the row in element 1. These
                // values are used without the minus-one offset applied elsewhere.
                int[] arrBitCol_U = GeneralFunctions.ArrayCellId("U_105");
                int iCol = arrBitCol_U[0];
                int iRow = arrBitCol_U[1];

                int[] arrHSVMT = GeneralFunctions.ArrayCellId("U_106");
                int iColHSVMT = arrHSVMT[0];
                int iRowHSVMT = arrHSVMT[1];
                // The cutoff depends on the period type. For "Y" it is any year after 2018. For
                // "Q" it is a year after 2018 or 2018 quarter 4. For "M" and "D" it is a year
                // after 2018 or 2018 from month 8. An unparseable year converts to 0 and never
                // passes. Periods before the cutoff leave both cells untouched rather than
                // unlocking them.
                if (kieuKy.Equals("Y"))
                {
                    if (ConvertHelpers.ConvertToInt(year, 0) > 2018)
                    {
                        sView.Cells[iRow, iCol].Value = "0";
                        sView.Cells[iRow, iCol].Locked = true;
                        // U_106 is zeroed but not locked, unlike U_105.
                        sView.Cells[iRowHSVMT, iColHSVMT].Value = "0";
                    }
                }
                else if (kieuKy.Equals("Q"))
                {
                    // Example: year "2018" with quarter "3" fails both tests, so nothing changes.
                    // Quarter "4" passes the second test.
                    if (ConvertHelpers.ConvertToInt(year, 0) > 2018 || (ConvertHelpers.ConvertToInt(year, 0) == 2018 && ConvertHelpers.ConvertToInt(quy, 0) == 4))
                    {
                        sView.Cells[iRow, iCol].Value = "0";
                        sView.Cells[iRow, iCol].Locked = true;
                        sView.Cells[iRowHSVMT, iColHSVMT].Value = "0";
                    }
                }
                else if(kieuKy.Equals("M") || kieuKy.Equals("D"))
                {
                    // Example: "2018" with month "07" gives 7 and is skipped. Month "08" gives 8
                    // and triggers the zeroing.
                    if (ConvertHelpers.ConvertToInt(year, 0) > 2018 || (ConvertHelpers.ConvertToInt(year, 0) == 2018 && ConvertHelpers.ConvertToInt(month, 0) >= 8))
                    {
                        sView.Cells[iRow, iCol].Value = "0";
                        sView.Cells[iRow, iCol].Locked = true;
                        sView.Cells[iRowHSVMT, iColHSVMT].Value = "0";
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void SetFormula(FarPoint.Win.Spread.SheetView sView)
        {
            try
            {

                #region --- set công thức toàn tờ khai ----

                #region --- Khai Cu 0, bo sung 2 ----



                #endregion


                #region --- Tính toán gia tri cac o tong truong st08 ---

                #endregion

                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void ResetFormula(FarPoint.Win.Spread.SheetView sViewTK)
        {
            try
            {

                #region --- reset công thức toàn tờ khai ----

                #region --- Khai Cu 0, bo sung 2 ----



                #endregion


                #region --- Tính toán gia tri cac o tong truong st08 ---

                #endregion

                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles an edit on the first sheet at 1-based row iRow and column iCol. Several
        /// independent if blocks run in sequence, and any of them may fire for the same column.
        /// </summary>
        public void CellEditchange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
                   long iRow, long iCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];

                #region --- set cong thuc cot F,G,H,I ----
                int G = HTKKFile.ColumnLettersToIndex("F");
                int H = HTKKFile.ColumnLettersToIndex("E");
                int B = HTKKFile.ColumnLettersToIndex("C");
                int I = HTKKFile.ColumnLettersToIndex("Q");
                int AC = HTKKFile.ColumnLettersToIndex("AC");
                int AB = HTKKFile.ColumnLettersToIndex("AB");
                int J = HTKKFile.ColumnLettersToIndex("K");
                int K = HTKKFile.ColumnLettersToIndex("M");
                int U = HTKKFile.ColumnLettersToIndex("U");
                int L = HTKKFile.ColumnLettersToIndex("H");
                int M = HTKKFile.ColumnLettersToIndex("J");
                int N = HTKKFile.ColumnLettersToIndex("W");
                int AD = HTKKFile.ColumnLettersToIndex("AD");


                string[] dic;
                if (iCol == G)
                {
                    // This lookup uses the indexer, not TryGetValue, so text missing from the
                    // catalogue throws and lands in the catch. Column AC is written only when the
                    // entry has at least two elements.
                    dic = dicDMNganhNgheKD[sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                    if (dic.Length > 1)
                    {
                        sView.Cells[(int)iRow - 1, AC - 1].Text = dic[0];
                    }
                }
                if (iCol == H)
                {

                    // Column AB of the same row holds a marker that decides which place table
                    // applies: province, district or ward.
                    if (sView.Cells[(int)iRow - 1, AB - 1].Text.Trim() == "matinh")
                    {
                        // For provinces, the cell text is a key of dicTinhTP and the mapped value
                        // becomes the code in AC.
                        string idTinh = HTKKWinDictionaryDiaDanh.dicTinhTP[sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                        sView.Cells[(int)iRow - 1, AC - 1].Text = idTinh;
                    }

                    if (sView.Cells[(int)iRow - 1, AB - 1].Text.Trim() == "mahuyen")
                    {
                        // Districts and wards are reverse lookups: the code scans every entry and
                        // writes the key whose value equals the trimmed text. When several entries
                        // match, the last one scanned wins. When none match, AC keeps its previous
                        // code.
                        foreach (var item in HTKKWinDictionaryDiaDanh.dicQuanHuyen)
                        {
                            if (item.Value == sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim())
                                sView.Cells[(int)iRow - 1, AC - 1].Text = item.Key;
                        }
                    }

                    if (sView.Cells[(int)iRow - 1, AB - 1].Text.Trim() == "maxa")
                    {
                        foreach (var item in HTKKWinDictionaryDiaDanh.dicPhuongXa)
                        {
                            if (item.Value == sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim())
                                sView.Cells[(int)iRow - 1, AC - 1].Text = item.Key;
                        }
                    }
                }
                if (iCol == B)
                {
                    // Column AC of the row holds the catalogue marker: "ttdb", "tain1", "bvmt" or
                    // "tain2". The marker selects which dictionary fills the row when column C
                    // changes.
                    if (sView.Cells[(int)iRow - 1, AC - 1].Text.Trim() == "ttdb")
                    {
                        if (dicDMThueDB.TryGetValue(sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out dic) && dic.Length > 3)
                        {
                            sView.Cells[(int)iRow - 1, J - 1].Value = dic[1];
                            sView.Cells[(int)iRow - 1, K - 1].Value = dic[3];
                            sView.Cells[(int)iRow - 1, U - 1].Value = ConvertHelpers.ConvertToDouble(dic[4]);

                            sView.Cells[(int)iRow - 1, AB - 1].Value = dic[1];
                        }
                    }
                }
                if (iCol == B)
                {
                    if (sView.Cells[(int)iRow - 1, AC - 1].Text.Trim() == "tain1")
                    {
                        // The tab colour and cell validation are reset before every scan. A pink
                        // mark left by an earlier edit is therefore cleared unless this edit
                        // matches another flagged entry.
                        winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
                        HTKKFile.RemoveValidate(sView, (int)iRow - 1, B - 1, false);
                        // Matching compares the trimmed element 2 of each entry with the untrimmed
                        // cell text. A value typed with surrounding spaces therefore finds no
                        // match and writes nothing.
                        string dicValue = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;

                        foreach (var item in dicDMKhoangSan)
                        {
                            dic = item.Value;
                            if (dic[2].Trim().Equals(dicValue))
                            {
                                if (dic.Length > 3)
                                {
                                    if (dic.Length > 2)
                                    {
                                        // An entry whose element 4 converts to 0 (including
                                        // unparseable text) marks the cell pink with message E_36.
                                        // The entry's values are still copied into the row.
                                        if (ConvertHelpers.ConvertToInt(dic[4], 0) == 0)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, B - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36")), 0);
                                            winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                                        }

                                        sView.Cells[(int)iRow - 1, L - 1].Value = dic[1];
                                        sView.Cells[(int)iRow - 1, M - 1].Value = dic[3];
                                        sView.Cells[(int)iRow - 1, U - 1].Value = ConvertHelpers.ConvertToDouble(dic[4]);

                                        sView.Cells[(int)iRow - 1, AB - 1].Value = dic[0];
                                        sView.Cells[(int)iRow - 1, AD - 1].Value = dic[1];

                                        // The price comes from the dictionary key, not from the
                                        // matched name. With several matching entries, each one
                                        // overwrites the row and the last one scanned remains.
                                        double price = getDonGia(item.Key);
                                        sView.Cells[(int)iRow - 1, I - 1].Value = price;
                                    }
                                }
                            }
                        }

                    }
                }
                if (iCol == B)
                {
                    if (sView.Cells[(int)iRow - 1, AC - 1].Text.Trim() == "bvmt")
                    {
                        if (EnvTaxRates.TryGetValue(sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out dic) && dic.Length > 1)
                        {
                            sView.Cells[(int)iRow - 1, L - 1].Value = dic[0];
                            sView.Cells[(int)iRow - 1, M - 1].Value = dic[2];
                            // The rate from element 3 is written as Text into column Q, while the
                            // other columns receive Value.
                            sView.Cells[(int)iRow - 1, I - 1].Text = dic[3];

                            sView.Cells[(int)iRow - 1, AB - 1].Value = dic[0];
                            sView.Cells[(int)iRow - 1, AD - 1].Value = dic[0];
                        }
                    }
                }
                if (iCol == B)
                {
                    if (sView.Cells[(int)iRow - 1, AC - 1].Text.Trim() == "tain2")
                    {
                        HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                        HTKKCMCTableInfo table = sheetInfo.Tables[4];
                        HTKKCMCRowInfo row = table.RowsInfo;
                        HTKKCMCTableCellInfo ten = row.Cells.Find(delegate(HTKKCMCTableCellInfo obj)
                        {
                            return obj.Path.Equals("ct2_ten");
                        });
                        bool isDMMoi = false;
                        // IS_DM_MOI equal to "1" in the period variables selects
                        // EnvMineralCatalog; a missing or different value falls back to
                        // dicDMKhoangSan.
                        if((PeriodInfo.dicVar != null)
                            && (PeriodInfo.dicVar.Count() > 0)
                            && (PeriodInfo.dicVar.ContainsKey("IS_DM_MOI")))
                        {
                            string strDMMoi = PeriodInfo.dicVar["IS_DM_MOI"].ToString();
                            if (strDMMoi == "1")
                                isDMMoi = true;
                        }

                        if(isDMMoi)
                        {
                            // TryGetValue always assigns its out argument, so dic no longer holds
                            // an array from an earlier branch. On a miss it is null, and the null
                            // check below skips the writes.
                            EnvMineralCatalog.TryGetValue(sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out dic);
                        }
                        else
                        {
                            dicDMKhoangSan.TryGetValue(sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out dic);
                        }
                        

                        if (dic != null && dic.Length > 2)
                        {
                            sView.Cells[(int)iRow - 1, L - 1].Value = dic[1];
                            sView.Cells[(int)iRow - 1, M - 1].Value = dic[3];

                            sView.Cells[(int)iRow - 1, AB - 1].Value = dic[1];
                            sView.Cells[(int)iRow - 1, AD - 1].Value = dic[1];
                        }

                    }
                }
                #endregion
                // The bounds are 1-based and inclusive, from the start of table 2 to the start of
                // table 4 plus its row count. Example: starts 20 and 40 with 5 rows in table 4
                // cover rows 20 to 45. Inside that range, column M is unlocked only while column C
                // holds text.
                if (iCol == B
                    && iRow >= ToKhaiInfo.SheetInfos[0].Tables[2].Location.DataLocationTemplateRowStart
                    && iRow <= ToKhaiInfo.SheetInfos[0].Tables[4].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[4].RowsValues.Count)
                {
                    if (HTKKFormater.isNullString(sView.Cells[(int)iRow - 1, B - 1].Text))
                    {
                        sView.Cells[(int)iRow - 1, K - 1].Locked = true;
                    }
                    else sView.Cells[(int)iRow - 1, K - 1].Locked = false;
                }

                #region --- Hết giá trị cột W ----
                if (iCol == N)
                {
                    // The value is read before the formula is cleared and written back afterwards.
                    // The cell keeps the figure it showed but no longer carries a formula.
                    object OldValue = sView.Cells[(int)iRow - 1, N - 1].Value;
                    sView.Cells[(int)iRow - 1, N - 1].Formula = "";
                    sView.Cells[(int)iRow - 1, N - 1].Value = OldValue;
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Handles an edit on the second sheet. It recomputes two amount columns when the industry
        /// group in G18 changes. For yearly periods it locks or unlocks the amount cells of a row
        /// based on its revenue scaled by the months of the period.
        /// </summary>
        public void CellEditchange_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
                   long iRow, long iCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];

                #region --- set cong thuc cot F,G,H,I ----
                // As in CellEditchange_0, the names do not match the letters. F is column G, D is
                // H, W is U, J is K, K is M, L is N and N is O.
                int F = HTKKFile.ColumnLettersToIndex("G");
                int T = HTKKFile.ColumnLettersToIndex("U");
                int M = HTKKFile.ColumnLettersToIndex("N");
                int N = HTKKFile.ColumnLettersToIndex("O");
                int D = HTKKFile.ColumnLettersToIndex("H");
                int J = HTKKFile.ColumnLettersToIndex("K");
                int K = HTKKFile.ColumnLettersToIndex("M");
                int L = HTKKFile.ColumnLettersToIndex("N");
                int O = HTKKFile.ColumnLettersToIndex("O");
                int P = HTKKFile.ColumnLettersToIndex("P");
                int Q = HTKKFile.ColumnLettersToIndex("R");
                int R = HTKKFile.ColumnLettersToIndex("T");
                int W = HTKKFile.ColumnLettersToIndex("U");
                int X = HTKKFile.ColumnLettersToIndex("V");


                string[] dic;
                HTKKCMCTableInfo sTableInfo;
                int jRow;

                // This only reacts to column G at row 18 (1-based), which is the single
                // industry-group cell. The indexer throws for an unknown group, and the catch ends
                // the handler.
                if (iCol == F && iRow == 18)
                {
                    dic = dicDMNhomNganhNgheKD[sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                    if (dic.Length > 3)
                    {
                        // Elements 0, 2 and 3 of the group entry are written into column U at rows
                        // 18, 19 and 20.
                        sView.Cells[(int)iRow - 1, W - 1].Text = dic[0];
                        sView.Cells[(int)iRow + 1 - 1, W - 1].Text = dic[2];
                        sView.Cells[(int)iRow + 2 - 1, W - 1].Text = dic[3];

                        sTableInfo = ToKhaiInfo.SheetInfos[1].Tables[0];

                        for (jRow = 0; jRow < sTableInfo.RowsValues.Count; jRow++)
                        {
                            double dValue = ConvertHelpers.ConvertToDouble(sView.Cells[sTableInfo.Location.DataLocationTemplateRowStart + jRow - 1, HTKKFile.ColumnLettersToIndex("K") - 1].Value);
                            // For each row of table 0, column N gets the element-2 percentage of
                            // column K, and column O gets the element-3 percentage rounded to
                            // whole units. Example: K = 2,000,000 with rates "1" and "5" gives N =
                            // 20,000 and O = 100,000. Math.Round uses banker's rounding, so 12.5
                            // becomes 12.
                            sView.Cells[sTableInfo.Location.DataLocationTemplateRowStart + jRow - 1, HTKKFile.ColumnLettersToIndex("N") - 1].Value = ConvertHelpers.ConvertToDouble(dic[2]) / 100 * dValue;

                            sView.Cells[sTableInfo.Location.DataLocationTemplateRowStart + jRow - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Value = Math.Round(ConvertHelpers.ConvertToDouble(dic[3]) / 100 * dValue, 0);
                        }
                    }

                }
                string year = PeriodInfo.Nam;
                string month = PeriodInfo.Thang;
                string quy = PeriodInfo.Quy;
                string kieuKy = PeriodInfo.KieuKy;

                if (PeriodInfo.KieuKy == "Y"
                    && iCol == D)
                {
                    // The row and column are passed still 1-based here, unlike the direct cell
                    // accesses that subtract one.
                    string colL = GeneralFunctions.GetValueCustom(sView, (int)iRow, D, "NumberCellType");
                    // Counts the months of the declaration period inclusively from its MM/yyyy
                    // bounds. Example: 07/2022 to 06/2023 gives 1*12 + 6 - 7 + 1 = 12.
                    double month1 = (ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiDenThang, "MM/yyyy").Year - ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiTuThang, "MM/yyyy").Year) * 12
                     + ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiDenThang, "MM/yyyy").Month - ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiTuThang, "MM/yyyy").Month + 1;

                    // When revenue in column H times the month count is below 100,000,000, columns
                    // K, M, N and O of the row are zeroed and locked. Example: 8,000,000 × 12 =
                    // 96,000,000 triggers the lock.
                    if (ConvertHelpers.ConvertToDouble(colL) * month1 < 100000000)
                    {
                        sView.Cells[(int)iRow - 1, J - 1].Value = 0;
                        sView.Cells[(int)iRow - 1, J - 1].Locked = true;
                        sView.Cells[(int)iRow - 1, K - 1].Value = 0;
                        sView.Cells[(int)iRow - 1, K - 1].Locked = true;
                        sView.Cells[(int)iRow - 1, L - 1].Value = 0;
                        sView.Cells[(int)iRow - 1, L - 1].Locked = true;
                        sView.Cells[(int)iRow - 1, N - 1].Value = 0;
                        sView.Cells[(int)iRow - 1, N - 1].Locked = true;
                    }
                    else
                    {
                        // At or above the threshold, K, N and O are unlocked. Column M is decided
                        // separately by the period cutoffs below.
                        sView.Cells[(int)iRow - 1, J - 1].Locked = false;
                        sView.Cells[(int)iRow - 1, L - 1].Locked = false;
                        sView.Cells[(int)iRow - 1, N - 1].Locked = false;
                        // Column M follows the same period cutoffs as U_105 in AutoBindData_0.
                        // For any other period type, M keeps its current lock state.
                        if (kieuKy.Equals("Y"))
                        {
                            if (ConvertHelpers.ConvertToInt(year, 0) > 2018)
                            {
                                sView.Cells[(int)iRow - 1, K - 1].Value = "0";
                                sView.Cells[(int)iRow - 1, K - 1].Locked = true;
                            }
                            else sView.Cells[(int)iRow - 1, K - 1].Locked = false;
                        }
                        else if (kieuKy.Equals("Q"))
                        {
                            if (ConvertHelpers.ConvertToInt(year, 0) > 2018 || (ConvertHelpers.ConvertToInt(year, 0) == 2018 && ConvertHelpers.ConvertToInt(quy, 0) == 4))
                            {
                                sView.Cells[(int)iRow - 1, K - 1].Value = "0";
                                sView.Cells[(int)iRow - 1, K - 1].Locked = true;
                            }
                            else sView.Cells[(int)iRow - 1, K - 1].Locked = false;
                        }
                        else if (kieuKy.Equals("M") || kieuKy.Equals("D"))
                        {
                            if (ConvertHelpers.ConvertToInt(year, 0) > 2018 || (ConvertHelpers.ConvertToInt(year, 0) == 2018 && ConvertHelpers.ConvertToInt(month, 0) >= 8))
                            {
                                sView.Cells[(int)iRow - 1, K - 1].Value = "0";
                                sView.Cells[(int)iRow - 1, K - 1].Locked = true;
                            }
                            else sView.Cells[(int)iRow - 1, K - 1].Locked = false;
                        }
                    }
                }
                #endregion

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Handles an edit of column E on the third sheet. It fills column O from the
        /// special-consumption catalogue and flags entries from the mineral catalogue.
        /// </summary>
        public void CellEditchange_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
                   long iRow, long iCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[2];

                #region --- set cong thuc cot F,G,H,I ----
                // C holds column E and D holds column O.
                int C = HTKKFile.ColumnLettersToIndex("E");
                int D = HTKKFile.ColumnLettersToIndex("O");

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                if (sheetInfo != null)
                {
                    HTKKCMCTableInfo table = sheetInfo.Tables[0];
                    HTKKCMCDataLocation dataLocations = table.Location;
                    int startDataLocations = dataLocations.DataLocationTemplateRowStart;

                    // The range is 1-based and inclusive of one row past the last data row. For
                    // example, a start of 15 with 4 rows accepts rows 15 to 19.
                    if (iRow >= startDataLocations && iRow <= (startDataLocations + table.RowsValues.Count))
                    {
                        if(iCol == C)
                        {
                            string[] t08Col3;
                            if (dicDMThueDB.TryGetValue(sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out t08Col3) && t08Col3.Length > 3)
                            {
                                sView.Cells[(int)iRow - 1, D - 1].Value = t08Col3[1];
                            }
                        }
                        
                    }
                    // Unlike the fill above, this check runs for column E at any row, not only
                    // inside table 0.
                    if (iCol == C)
                    {
                        winFpSpread.TabStrip[2].BackColor = System.Drawing.Color.White;
                        HTKKFile.RemoveValidate(sView, (int)iRow - 1, C - 1, false);
                        string dicValue = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;

                        // Every entry whose trimmed element 2 equals the untrimmed cell text is
                        // checked. When element 4 converts to 0, the cell and tab 2 turn pink with
                        // message E_36. Nothing is written to the row.
                        foreach (var item in dicDMKhoangSan)
                        {
                            string[] rows = item.Value;
                            if (rows[2].Trim().Equals(dicValue))
                            {
                                if (rows.Length > 3)
                                {
                                    if (rows.Length > 2)
                                    {
                                        if (ConvertHelpers.ConvertToInt(rows[4], 0) == 0)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, C - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36")), 0);
                                            winFpSpread.TabStrip[2].BackColor = System.Drawing.Color.Pink;
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
                #endregion

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #region --- Events chi danh cho to khai ---


        #endregion

        #region sCell code

        /// <summary>
        /// Each property recomputes a zero-based grid column index from its letter on every read.
        /// idxCol_W gives the column unlocked for table rows in PreBindData.
        /// </summary>
        private int idxCol_W { get { return HTKKFile.ColumnLettersToIndex("W") - 1; } }
        private int idxCol_P { get { return HTKKFile.ColumnLettersToIndex("P") - 1; } }
        private int idxCol_U { get { return HTKKFile.ColumnLettersToIndex("U") - 1; } }
        private int idxCol_M { get { return HTKKFile.ColumnLettersToIndex("M") - 1; } }
        private int idxCol_Q { get { return HTKKFile.ColumnLettersToIndex("Q") - 1; } }
        private int idxCol_C { get { return HTKKFile.ColumnLettersToIndex("C") - 1; } }
        
        #endregion
        
    }
}
