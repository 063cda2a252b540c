/*
 * Validates two appendix sheets of a FarPoint spreadsheet form and loads a lookup list from an XML
 * file. Validate_1 and Validate_2 walk the data rows of every table on sheet 1 and sheet 2
 * respectively. Cells that break a rule are marked pink with a message text read from column E of
 * the last sheet, and cells that pass have their marks cleared. Each method then colours its own
 * tab: pink if any rule failed, otherwise yellow or white depending on the level found under key 1
 * of levelWarning. Validate_2 also compares five values on sheet 2 with values held in sheet 0's
 * static cells, and GetDMKhoangSan parses the XML list once and caches it in two fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using System.Linq;


namespace TAX.HTKK.Business
{
    public partial class BusinessSheetValidator
    {
        #region Validate05031
        /// <summary>
        /// Checks every data row of every table on sheet 1 and colours tab 1 by the result.
        /// TTinChung is not read here. PeriodInfo drives the period-based rules: KieuKy picks the
        /// branch, and TuThang, DenThang, Nam, Quy and Thang supply the numbers.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int isLevelKT = 0;
            // TryGetValue leaves isLevelKT at 0 when key 1 is absent. A value of 1 only affects
            // the tab colour if no cell on this sheet fails.
            levelWarning.TryGetValue(1, out isLevelKT);

            #region Message
            // Message texts come from column E of the last sheet. Cells is zero-based, so row
            // index 21 is the 22nd row. These reads and the month count sit outside the try, so an
            // exception here reaches the caller instead of being logged.
            var textMST = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            var textMSTNotDup = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[27, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            var textRequire = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            var textRequireNotMore = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[28, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            var textRequireNotMore2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[39, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            var textNotMore = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[18, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            var textNotMore2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[19, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            var textNotMore3 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            // countMonth stays 0 unless KieuKy is "Y", and it is only used in the column K rule,
            // which also requires "Y".
            int countMonth = 0;
            if (PeriodInfo.KieuKy.Equals("Y"))
            {
                // The substrings read TuThang and DenThang as month in characters 0–1 and year in
                // characters 3–6. For "03/2020" to "02/2021" the count is (2021−2020)·12 + (2−3+1)
                // = 12, so both end months are included. Shorter strings make Substring throw.
                countMonth = (ConvertHelpers.ConvertToInt(PeriodInfo.DenThang.Substring(3, 4), 0) - ConvertHelpers.ConvertToInt(PeriodInfo.TuThang.Substring(3, 4), 0)) * 12 + (ConvertHelpers.ConvertToInt(PeriodInfo.DenThang.Substring(0, 2), 0) - ConvertHelpers.ConvertToInt(PeriodInfo.TuThang.Substring(0, 2), 0) + 1);
            }
            #endregion
            try
            {
                SheetView v1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                // With no sheet info the method returns before the tab colour is set, so tab 1
                // keeps its previous colour.
                if (sheetInfo == null) return;

                // rs gets one 0/1 flag per rule checked, with 1 meaning failed. It is only scanned
                // at the end for any 1.
                List<int> rs = new List<int>();

                // ColumnLettersToIndex is treated as 1-based: every Cells access subtracts 1,
                // while GetValueCustom is given the unadjusted row and column.
                int indexct22_3 = HTKKFile.ColumnLettersToIndex("D");
                int indexct22_3_Ten = HTKKFile.ColumnLettersToIndex("F");
                int indexct22_3_MST = HTKKFile.ColumnLettersToIndex("H");
                int indexct23_3 = HTKKFile.ColumnLettersToIndex("K");
                int indexct24_3 = HTKKFile.ColumnLettersToIndex("M");
                int indexct40_2 = HTKKFile.ColumnLettersToIndex("N");
                int indexct40 = HTKKFile.ColumnLettersToIndex("O");
                int indexct36 = HTKKFile.ColumnLettersToIndex("U");
                int indexct36_2 = HTKKFile.ColumnLettersToIndex("V");
                int i = 0;
                
                for (; i < sheetInfo.Tables.Count; i++)
                {
                    HTKKCMCTableInfo table = sheetInfo.Tables[i];
                    HTKKCMCDataLocation Location = table.Location;
                    // The template start row is 1-based. Row j of RowsValues sits at zero-based
                    // sheet row rowdatanhanluong + j − 1.
                    int rowdatanhanluong = Location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> listRowValue = table.RowsValues;
                    // Column F values already seen. The set is rebuilt for each table, so
                    // duplicates are only detected within one table.
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    for (int j = 0; j < listRowValue.Count; j++)
                    {

                        string ct22_3 = v1.Cells[rowdatanhanluong + j - 1, indexct22_3 - 1].Text;
                        string ct22_3_Ten = v1.Cells[rowdatanhanluong + j - 1, indexct22_3_Ten - 1].Text;
                        string ct22_3_MST = v1.Cells[rowdatanhanluong + j - 1, indexct22_3_MST - 1].Text;
                        string ct23_3 = GeneralFunctions.GetValueCustom(v1, rowdatanhanluong + j, indexct23_3, "NumberCellType");
                        string ct24_3 = GeneralFunctions.GetValueCustom(v1, rowdatanhanluong + j, indexct24_3, "NumberCellType");
                        string ct40_2 = GeneralFunctions.GetValueCustom(v1, rowdatanhanluong + j, indexct40_2, "NumberCellType");
                        string ct40 = GeneralFunctions.GetValueCustom(v1, rowdatanhanluong + j, indexct40, "NumberCellType");
                        object ct36 = v1.Cells[rowdatanhanluong + j - 1, indexct36 - 1].Value;
                        object ct36_2 = v1.Cells[rowdatanhanluong + j - 1, indexct36_2 - 1].Value;
                        // Rows that HaveToValidateRow rejects get their marks cleared in columns
                        // D, F, M, N and O and are skipped without adding any flag.
                        if (!GeneralFunctions.HaveToValidateRow(table.RowsInfo, listRowValue[j].RowValue.ToArray()))
                        {
                            HTKKFile.RemoveValidate(v1, rowdatanhanluong + j - 1, indexct22_3 - 1);
                            HTKKFile.RemoveValidate(v1, rowdatanhanluong + j - 1, indexct22_3_Ten - 1);
                            HTKKFile.RemoveValidate(v1, rowdatanhanluong + j - 1, indexct24_3 - 1);
                            HTKKFile.RemoveValidate(v1, rowdatanhanluong + j - 1, indexct40_2 - 1);
                            HTKKFile.RemoveValidate(v1, rowdatanhanluong + j - 1, indexct40 - 1);
                            continue;
                        }

                        // Column D is required: an empty value gets the textRequire message.
                        if (HTKKFormater.isNullString(ct22_3))
                        {
                            HTKKFile.SetNodeBackGroundPink(v1, rowdatanhanluong + j - 1, indexct22_3 - 1, textRequire, 0);
                            rs.Add(1);
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(v1, rowdatanhanluong + j - 1, indexct22_3 - 1);
                            rs.Add(0);
                        }

                        // Column F must be non-empty, then pass CheckMaSoThueCCCD, then be unique
                        // in this table. The checks run in that order, so a value failing the
                        // format check is never recorded for the duplicate test.
                        if (HTKKFormater.isNullString(ct22_3_Ten))
                        {
                            HTKKFile.SetNodeBackGroundPink(v1, rowdatanhanluong + j - 1, indexct22_3_Ten - 1, textRequire, 0);
                            rs.Add(1);
                        }
                        else if (!ValidateBase.CheckMaSoThueCCCD(ct22_3_Ten))
                        {
                            HTKKFile.SetNodeBackGroundPink(v1, rowdatanhanluong + j - 1, indexct22_3_Ten - 1, textMST, 0);
                            rs.Add(1);
                        }
                        else
                        {
                            // Both branches record the first occurrence of a value and clear its
                            // mark. A later row with the same value gets textMSTNotDup, while the
                            // first row stays valid.
                            if (dic.Count > 0)
                            {
                                if (dic.ContainsKey(ct22_3_Ten))
                                {
                                    HTKKFile.SetNodeBackGroundPink(v1, rowdatanhanluong + j - 1, indexct22_3_Ten - 1, textMSTNotDup, 0);
                                    rs.Add(1);
                                }
                                else
                                {
                                    dic.Add(ct22_3_Ten, "0");
                                    HTKKFile.RemoveValidate(v1, rowdatanhanluong + j - 1, indexct22_3_Ten - 1);
                                    rs.Add(0);
                                }
                            }
                            else
                            {
                                dic.Add(ct22_3_Ten, "0");
                                HTKKFile.RemoveValidate(v1, rowdatanhanluong + j - 1, indexct22_3_Ten - 1);
                                rs.Add(0);
                            }
                        }

                        // Column K is checked against column H times the month count. With H = 5
                        // and 12 months the limit is 60, so K = 61 fails while K = 60 passes. For
                        // any other KieuKy the cell is always cleared.
                        double a = ConvertHelpers.ConvertToDouble(ct23_3);
                        double b = ConvertHelpers.ConvertToDouble1(ct22_3_MST);
                        double c = countMonth;
                        if ((a > (b * c)) && PeriodInfo.KieuKy.Equals("Y"))
                        {
                            HTKKFile.SetNodeBackGroundPink(v1, rowdatanhanluong + j - 1, indexct23_3 - 1, textRequireNotMore, 0);
                            rs.Add(1);
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(v1, rowdatanhanluong + j - 1, indexct23_3 - 1);
                            rs.Add(0);
                        }

                        // Column M may not exceed column K. If it does not, a positive M can still
                        // fail a cutoff rule that depends on KieuKy and the period.
                        if (ConvertHelpers.ConvertToDouble(ct24_3) > ConvertHelpers.ConvertToDouble(ct23_3))
                        {
                            HTKKFile.SetNodeBackGroundPink(v1, rowdatanhanluong + j - 1, indexct24_3 - 1, textNotMore, 0);
                            rs.Add(1);
                        }
                        else
                        {
                            string year = PeriodInfo.Nam;
                            string month = PeriodInfo.Thang;
                            string quarter = PeriodInfo.Quy;
                            string type = PeriodInfo.KieuKy;
                            if (ConvertHelpers.ConvertToDouble(ct24_3) > 0)
                            {
                                // KieuKy "Y" fails for any year after 2018, "Q" also fails for
                                // 2018 quarter 4, and "M" or "D" also fails for 2018 months 8 and
                                // later. Unparsable numbers become 0 and never reach a cutoff.
                                if (type.Equals("Y"))
                                {
                                    if (ConvertHelpers.ConvertToInt(year, 0) > 2018)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(v1, rowdatanhanluong + j - 1, indexct24_3 - 1, textRequireNotMore2, 0);
                                        rs.Add(1);
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(v1, rowdatanhanluong + j - 1, indexct24_3 - 1);
                                        rs.Add(0);
                                    }
                                }
                                else if (type.Equals("Q"))
                                {
                                    if ((ConvertHelpers.ConvertToInt(year, 0) > 2018) || (ConvertHelpers.ConvertToInt(year, 0) == 2018 && ConvertHelpers.ConvertToInt(quarter, 0) == 4))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(v1, rowdatanhanluong + j - 1, indexct24_3 - 1, textRequireNotMore2, 0);
                                        rs.Add(1);
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(v1, rowdatanhanluong + j - 1, indexct24_3 - 1);
                                        rs.Add(0);
                                    }
                                }
                                else if ((type.Equals("M") || type.Equals("D")))
                                {
                                    if ((ConvertHelpers.ConvertToInt(year, 0) > 2018) || (ConvertHelpers.ConvertToInt(year, 0) == 2018 && ConvertHelpers.ConvertToInt(month, 0) >= 8) )
                                    {
                                        HTKKFile.SetNodeBackGroundPink(v1, rowdatanhanluong + j - 1, indexct24_3 - 1, textRequireNotMore2, 0);
                                        rs.Add(1);
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(v1, rowdatanhanluong + j - 1, indexct24_3 - 1);
                                        rs.Add(0);
                                    }
                                }

                            }
                            else
                            {
                                HTKKFile.RemoveValidate(v1, rowdatanhanluong + j - 1, indexct24_3 - 1);
                                rs.Add(0);
                            }
                        }

                        // Column N passes when it is within 1 of column U, or when either value is
                        // 0. For example, 100 against 100.6 passes, while 100 against 102 gets
                        // textNotMore2.
                        if (Math.Abs(ConvertHelpers.ConvertToDouble(ct40_2) - ConvertHelpers.ConvertToDouble(ct36)) < 1 || ConvertHelpers.ConvertToDouble(ct40_2) == 0 || ConvertHelpers.ConvertToDouble(ct36) == 0)
                        {
                            HTKKFile.RemoveValidate(v1, rowdatanhanluong + j - 1, indexct40_2 - 1);
                            rs.Add(0);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(v1, rowdatanhanluong + j - 1, indexct40_2 - 1, textNotMore2, 0);
                            rs.Add(1);
                        }

                        // Column O is matched against column V by the same rule. Its zero test
                        // uses ConvertToDouble1 rather than ConvertToDouble.
                        if (Math.Abs(ConvertHelpers.ConvertToDouble(ct40) - ConvertHelpers.ConvertToDouble(ct36_2)) < 1 || ConvertHelpers.ConvertToDouble1(ct40) == 0 || ConvertHelpers.ConvertToDouble(ct36_2) == 0)
                        {
                            HTKKFile.RemoveValidate(v1, rowdatanhanluong + j - 1, indexct40 - 1);
                            rs.Add(0);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(v1, rowdatanhanluong + j - 1, indexct40 - 1, textNotMore3, 0);
                            rs.Add(1);
                        }
                    }
                }
                // One failed rule anywhere on the sheet raises the level to 2, which overrides
                // whatever came from levelWarning.
                for (int k = 0; k < rs.Count; k++)
                    if (rs[k] == 1)
                    {
                        isLevelKT = 2;
                        break;
                    }
                if (isLevelKT == 2) v1.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (isLevelKT == 1) v1.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else v1.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception exc)
            {
                // On any exception inside the try, the error is logged under this method's name.
                // Cells already marked stay marked and the tab colour is left unchanged.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
            }
        }
        #endregion
        #region Validate05031_SAN
        /// <summary>
        /// Checks the data rows of sheet 2 and then compares five values on sheet 2 with matching
        /// values from sheet 0's static cells, colouring tab 2 by the result. TTinChung and
        /// PeriodInfo are not read here.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int isLevelKT = 0;
            levelWarning.TryGetValue(1, out isLevelKT);

            #region Message
            // Texts come from zero-based rows 41 and 45–49 of column E on the last sheet. As in
            // Validate_1, these reads are outside the try.
            var textGTGT = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[41, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            var textTNCN = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[45, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            var textTTDB = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[46, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            var textTAIN = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            var textBVMT = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[48, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            var textNotMore = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            #endregion
            try
            {
                SheetView v1 = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                if (sheetInfo == null) return;

                // Here only failures are added, so rs holds nothing but 1s.
                List<int> rs = new List<int>();

                int indexct12_3 = HTKKFile.ColumnLettersToIndex("I");
                int indexct12_3_1 = HTKKFile.ColumnLettersToIndex("L");
                int i = 0;
                for (; i < sheetInfo.Tables.Count; i++)
                {
                    HTKKCMCTableInfo table = sheetInfo.Tables[i];
                    HTKKCMCDataLocation Location = table.Location;
                    int rowdatanhanluong = Location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> listRowValue = table.RowsValues;
                    for (int j = 0; j < listRowValue.Count; j++)
                    {

                        string ct20 = GeneralFunctions.GetValueCustom(v1, rowdatanhanluong + j, indexct12_3, "NumberCellType");
                        string ct20_13 = GeneralFunctions.GetValueCustom(v1, rowdatanhanluong + j, indexct12_3_1, "NumberCellType");

                        // Both columns are cleared whether or not the row needs validating. This
                        // way a row that now passes, or is now skipped, loses any earlier mark.
                        if (!GeneralFunctions.HaveToValidateRow(table.RowsInfo, listRowValue[j].RowValue.ToArray()))
                        {
                            HTKKFile.RemoveValidate(v1, rowdatanhanluong + j - 1, indexct12_3 - 1);
                            HTKKFile.RemoveValidate(v1, rowdatanhanluong + j - 1, indexct12_3_1 - 1);


                            continue;
                        }

                        else
                        {
                            HTKKFile.RemoveValidate(v1, rowdatanhanluong + j - 1, indexct12_3 - 1);
                            HTKKFile.RemoveValidate(v1, rowdatanhanluong + j - 1, indexct12_3_1 - 1);

                            // When column L exceeds column I, both cells get textGTGT. For
                            // example, I = 100 and L = 120 marks both, while equal values pass.
                            if (ConvertHelpers.ConvertToDouble(ct20_13) > ConvertHelpers.ConvertToDouble(ct20))
                            {
                                HTKKFile.SetNodeBackGroundPink(v1, rowdatanhanluong + j - 1, indexct12_3 - 1, textGTGT, 0);
                                HTKKFile.SetNodeBackGroundPink(v1, rowdatanhanluong + j - 1, indexct12_3_1 - 1, textGTGT, 0);
                                rs.Add(1);
                            }
                        }
                    }
                }

                // The five values on sheet 2 are found by the Path of its static cells. A path
                // that never matches leaves its value at 0 and its cell reference null.
                List<HTKKCMCCellInfo> l1 = ToKhaiInfo.SheetInfos[2].StaticCells;
                double ct34_4_5 = 0;
                double ct37_4_5 = 0;
                double ct7 = 0;
                double ct17 = 0;
                double ct18 = 0;
                string path1 = "PLuc_01_1_PL_CNKD/ThueGTGT/ct12_3";
                string path2 = "PLuc_01_1_PL_CNKD/ThueTNCN/ct13_3";
                string path3 = "PLuc_01_1_PL_CNKD/ThueTTDB/tong_ct14_3";
                string path4 = "PLuc_01_1_PL_CNKD/ThueTAIN/tong_ct15_3";
                string path5 = "PLuc_01_1_PL_CNKD/ThueBVMT/tong_ct16_3";
                double ct34_ = 0;
                double ct37_ = 0;
                double ct7_ = 0;
                double ctthuetn_ = 0;
                double ctthuebvmt_ = 0;
                string xpath1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/ThueGTGTPhatSinh/ct34";
                string xpath2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/XDinhNVuThue/ct37";
                string xpath3 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKhaiThueTTDB/tong_ct7";
                string xpath4 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKhaiTBVMT_TN/ThueTaiNguyen/tongCong";
                string xpath5 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKhaiTBVMT_TN/ThueBVMT/tongCong";
                HTKKCMCCellInfo c1 = null;
                HTKKCMCCellInfo c2 = null;
                HTKKCMCCellInfo c3 = null;
                HTKKCMCCellInfo c4 = null;
                HTKKCMCCellInfo c5 = null;
                // Each path is checked on every element, so if a path occurs twice the last match
                // wins.
                for (i = 0; i < l1.Count; i++)
                {
                    if (l1[i].Path == path1)
                    {
                        ct34_4_5 = ConvertHelpers.ConvertToDouble(l1[i].Value);
                        c1 = l1[i];
                    }
                    if (l1[i].Path == path2)
                    {
                        ct37_4_5 = ConvertHelpers.ConvertToDouble(l1[i].Value);
                        c2 = l1[i];
                    }
                    if (l1[i].Path == path3)
                    {
                        ct7 = ConvertHelpers.ConvertToDouble(l1[i].Value);
                        c3 = l1[i];
                    }
                    if (l1[i].Path == path4)
                    {
                        ct17 = ConvertHelpers.ConvertToDouble(l1[i].Value);
                        c4 = l1[i];
                    }
                    if (l1[i].Path == path5)
                    {
                        ct18 = ConvertHelpers.ConvertToDouble(l1[i].Value);
                        c5 = l1[i];
                    }
                }

                // Sheet 0 is searched by XML-style paths. A missing path leaves its value at 0, so
                // it only compares equal to a sheet 2 value that is also 0.
                List<HTKKCMCCellInfo> l2 = ToKhaiInfo.SheetInfos[0].StaticCells;
                for (i = 0; i < l2.Count; i++)
                {
                    if (l2[i].Path == xpath1)
                    {
                        ct34_ = ConvertHelpers.ConvertToDouble(l2[i].Value);
                    }
                    if (l2[i].Path == xpath2)
                    {
                        ct37_ = ConvertHelpers.ConvertToDouble(l2[i].Value);
                    }
                    if (l2[i].Path == xpath3)
                    {
                        ct7_ = ConvertHelpers.ConvertToDouble(l2[i].Value);
                    }
                    if (l2[i].Path == xpath4)
                    {
                        ctthuetn_ = ConvertHelpers.ConvertToDouble(l2[i].Value);
                    }
                    if (l2[i].Path == xpath5)
                    {
                        ctthuebvmt_ = ConvertHelpers.ConvertToDouble(l2[i].Value);
                    }
                }
                // The five cells are cleared before comparing so that a pair that now matches
                // loses an earlier mark. RemoveValidateBackGround is used here, whereas the row
                // cells use RemoveValidate.
                if (c1 != null) HTKKFile.RemoveValidateBackGround(v1, c1.CellTemplate.RowIndex - 1, c1.CellTemplate.ColIndex - 1);
                if (c2 != null) HTKKFile.RemoveValidateBackGround(v1, c2.CellTemplate.RowIndex - 1, c2.CellTemplate.ColIndex - 1);
                if (c3 != null) HTKKFile.RemoveValidateBackGround(v1, c3.CellTemplate.RowIndex - 1, c3.CellTemplate.ColIndex - 1);
                if (c4 != null) HTKKFile.RemoveValidateBackGround(v1, c4.CellTemplate.RowIndex - 1, c4.CellTemplate.ColIndex - 1);
                if (c5 != null) HTKKFile.RemoveValidateBackGround(v1, c5.CellTemplate.RowIndex - 1, c5.CellTemplate.ColIndex - 1);
                // Each pair is compared with exact double equality, so 100 against 100.5 fails; no
                // tolerance is applied as in Validate_1. A mismatch is only marked, and only
                // raises the level, when the sheet 2 cell was found.
                if (ct34_4_5 != ct34_)
                {
                    if (c1 != null)
                    {
                        HTKKFile.SetNodeBackGroundPink(v1, c1.CellTemplate.RowIndex - 1, c1.CellTemplate.ColIndex - 1, textTNCN, 0);
                        isLevelKT = 2;
                    }
                }
                if (ct37_4_5 != ct37_)
                {
                    if (c2 != null)
                    {
                        HTKKFile.SetNodeBackGroundPink(v1, c2.CellTemplate.RowIndex - 1, c2.CellTemplate.ColIndex - 1, textTTDB, 0);
                        isLevelKT = 2;
                    }
                }
                if (ct7 != ct7_)
                {
                    if (c3 != null)
                    {
                        HTKKFile.SetNodeBackGroundPink(v1, c3.CellTemplate.RowIndex - 1, c3.CellTemplate.ColIndex - 1, textTAIN, 0);
                        isLevelKT = 2;
                    }
                }
                if (ct17 != ctthuetn_)
                {
                    if (c4 != null)
                    {
                        HTKKFile.SetNodeBackGroundPink(v1, c4.CellTemplate.RowIndex - 1, c4.CellTemplate.ColIndex - 1, textBVMT, 0);
                        isLevelKT = 2;
                    }
                }
                if (ct18 != ctthuebvmt_)
                {
                    if (c5 != null)
                    {
                        HTKKFile.SetNodeBackGroundPink(v1, c5.CellTemplate.RowIndex - 1, c5.CellTemplate.ColIndex - 1, textNotMore, 0);
                        isLevelKT = 2;
                    }
                }


                // Any row failure also raises the level to 2. Pink then outranks the yellow level
                // 1 from levelWarning, and white is used only when neither applies.
                for (i = 0; i < rs.Count; i++)
                    if (rs[i] == 1)
                    {
                        isLevelKT = 2;
                        break;
                    }
                if (isLevelKT == 2) v1.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Pink;
                else if (isLevelKT == 1) v1.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Yellow;
                else v1.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.White;

            }
            catch (Exception exc)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
            }

        }
        #endregion
        #region Kiem tra khoang san
        /// <summary>
        /// Returns a map built from the Cell elements of the XML file at pathFile. After the first
        /// successful load, the cached map is returned and pathFile is ignored. Returns null when
        /// loading or parsing throws.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSan(string pathFile)
        {
            try
            {
                // The cache check only looks at dicDMKhoangSanTmp. An empty cached map is treated
                // as not loaded, so the file is read again.
                if (dicDMKhoangSanTmp.Count > 0)
                    return dicDMKhoangSanTmp;
                Dictionary<string, string[]> dicKhoangSan = new Dictionary<string, string[]>();
                Dictionary<string, string> dic = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();
                // A null XmlResolver stops XmlDocument from fetching external resources referenced
                // by the file, such as a DTD.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(pathFile);
                XmlNodeList cells = xmlDoc.GetElementsByTagName("Cell");

                foreach (XmlNode cell in cells)
                {
                    // Each Value attribute is split on the literal "###". For "x###y###z" the
                    // returned map gets y → z, and dicKhoangSan gets z → the whole array. A
                    // missing attribute or fewer than three parts throws.
                    string value = cell.Attributes["Value"].Value;
                    string[] values = Regex.Split(value, "###");
                    string val = values[1];
                    string key = values[2];
                    // Add throws on a repeated key, whether in part 1 or part 2. That ends the
                    // load through the catch.
                    dic.Add(val, key);
                    dicKhoangSan.Add(key, values);
                }
                // Both caches are assigned only after every cell has parsed, so a failure part-way
                // leaves the earlier cached maps unchanged.
                this.dicDMKhoangSan = dicKhoangSan;
                this.dicDMKhoangSanTmp = dic;
                return dic;
            }
            catch (Exception exc)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
                // Callers receive null rather than an exception, and the next call tries the file
                // again because the cache was not filled.
                return null;
            }

        }
        #endregion
    }
}
