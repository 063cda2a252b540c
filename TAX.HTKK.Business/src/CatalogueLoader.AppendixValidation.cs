/*
 * Validates two appendix sheets of a spread-based declaration and loads a cached catalogue from
 * XML. Validate_1 and Validate_2 each walk the table rows of one model sheet (index 1 and 2) in
 * ToKhaiInfo and read the matching cells from the spread sheet at the same index. Cells that fail
 * a check are marked pink with a message text, and those texts are read from fixed rows of the
 * spread's last sheet; cells that pass have earlier marks cleared. Each method then works out an
 * error level, starting from levelWarning key 1, and colours its sheet's tab pink, yellow or
 * white. Validate_2 also compares five totals on its sheet with five cells of sheet 0.
 * GetDMKhoangSan parses Cell elements of an XML file into two dictionaries held in fields and
 * returns the cached one on later calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Reflection;
using System.IO;
using System.Drawing;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;
using System.ComponentModel.Design;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Text.RegularExpressions;

using System.Drawing.Printing;
using System.Xml.XPath;
namespace TAX.HTKK.Business
{
    public partial class CatalogueLoader
    {
        /// <summary>
        /// Checks every row of each table on sheet 1. Column D must be filled. Column F must be
        /// filled, pass ValidateBase.CheckMaSoThue and be unique within its table. Columns K, M, N
        /// and O face the numeric limits below. For validated rows each check appends 0 (pass) or 1
        /// (fail) to lstFlag, and any 1 raises the level to 2. TTinChung is not read here.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int levelError = 0;
            // TryGetValue leaves levelError at 0 when key 1 is absent, so the starting level is
            // whatever is stored under key 1, or 0. Nothing is written back to levelWarning; the
            // result shows only as the tab colour.
            levelWarning.TryGetValue(1, out levelError);

            // Message texts come from column E of the last sheet. Cells is 0-based and the code
            // subtracts 1 from every ColumnLettersToIndex result, treating it as 1-based. The rows
            // used are 21 for a code failing CheckMaSoThue, 27 for a duplicate, 23 for empty
            // fields, 28 for the K limit and 39 for the period rule on M.
            string strMessTo4_250 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string strMessTo8_250 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[27, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string strMessTo6_250 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string strMessTo9_250 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[28, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string strMessTo15_250 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[39, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            //to htkk mau moi
            string strMessTo18_250 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[18, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            // Rows 18, 19 and 20 hold the messages for M exceeding K, for N disagreeing with U,
            // and for O disagreeing with V.
            string strMessTo19_250 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[19, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string strMessTo20_250 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            //End to htkk mau moi
            int thang = 0;
            // For yearly periods ("Y"), thang counts the months from TuThang to DenThang
            // inclusive. Characters 0-1 are read as the month and 3-6 as the year, so both strings
            // need at least 7 characters. Example: TuThang "04/2019" and DenThang "03/2020" give
            // (2020-2019)*12 + (3-4) + 1 = 12. For other period kinds thang stays 0.
            if (PeriodInfo.KieuKy.Equals("Y"))
            {
                thang = ((ConvertHelpers.ConvertToInt(PeriodInfo.DenThang.Substring(3, 4), 0) - ConvertHelpers.ConvertToInt(PeriodInfo.TuThang.Substring(3, 4), 0)) * 12) + (ConvertHelpers.ConvertToInt(PeriodInfo.DenThang.Substring(0, 2), 0) - ConvertHelpers.ConvertToInt(PeriodInfo.TuThang.Substring(0, 2), 0)) + 1;
            }

            // Any exception inside is logged and swallowed, and the tab colour is then left as it
            // was.
            try
            {
                SheetView sheet4_Template = winFpSpread.Sheets[1];
                // Spread sheet 1 and model sheet 1 are paired by index. A null model sheet returns
                // before any cell or tab is touched.
                HTKKCMCSheetInfo sheet4 = ToKhaiInfo.SheetInfos[1];
                List<int> lstFlag = new List<int>();

                if (sheet4 == null) return;
                // Column positions stay 1-based. Direct Cells reads subtract 1, while
                // GetValueCustom is given them unchanged.
                int ColIndex_01_2_STT_t4_250 = HTKKFile.ColumnLettersToIndex("D");
                int ColIndex_02_2_MT_t4_250 = HTKKFile.ColumnLettersToIndex("F");
                int ColIndex_03_2_MHH_t4_250 = HTKKFile.ColumnLettersToIndex("H");

                int ColIndex_03_3_SL_t4_250 = HTKKFile.ColumnLettersToIndex("K");
                int ColIndex_04_3_KD_t4_250 = HTKKFile.ColumnLettersToIndex("M");
                int ColIndex_05_3_TSKTHT_t4_250 = HTKKFile.ColumnLettersToIndex("N");
                int ColIndex_06_3_THT_t4_250 = HTKKFile.ColumnLettersToIndex("O");

                int ColIndex_10_3_TTNST_t4_250 = HTKKFile.ColumnLettersToIndex("U");

                int ColIndex_11_3_TKT_t4_250 = HTKKFile.ColumnLettersToIndex("V");

                // Passed as the last argument of every SetNodeBackGroundPink call; it stays 0.
                int DongDauTienTrenLuoi_t4_250 = 0;
                int tableIdx = 0;
                for (; tableIdx < sheet4.Tables.Count; tableIdx++)
                {
                    HTKKCMCTableInfo table = sheet4.Tables[tableIdx];
                    HTKKCMCDataLocation loc = table.Location;
                    // The start row is treated as 1-based, so row idx of the table is spread row
                    // intRowStart + idx - 1. Example: start 10 and idx 2 read Cells row 11.
                    int intRowStart = loc.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> lstRowVal = table.RowsValues;

                    // Holds the codes from column F already accepted in this table; only the keys
                    // are consulted. It is recreated per table, so a code repeated in a different
                    // table is not flagged.
                    Dictionary<string, string> dic = new Dictionary<string, string>();

                    for (int idx = 0; idx < lstRowVal.Count; idx++)
                    {
                        // D, F and H are read as display text. H is later converted to a number
                        // and multiplied by thang.
                        string strValCheckNullDau = sheet4_Template.Cells[intRowStart + idx - 1, ColIndex_01_2_STT_t4_250 - 1].Text;
                        string strValCheckNullMa = sheet4_Template.Cells[intRowStart + idx - 1, ColIndex_02_2_MT_t4_250 - 1].Text;
                        string strValCheckNullMaHH = sheet4_Template.Cells[intRowStart + idx - 1, ColIndex_03_2_MHH_t4_250 - 1].Text;

                        // K, M, N and O are read through GetValueCustom with the NumberCellType
                        // hint, while U and V are taken below as raw cell values.
                        string strgiatritinh = GeneralFunctions.GetValueCustom(sheet4_Template, intRowStart + idx, ColIndex_03_3_SL_t4_250, "NumberCellType");
                        string strMax_to15_250 = GeneralFunctions.GetValueCustom(sheet4_Template, intRowStart + idx, ColIndex_04_3_KD_t4_250, "NumberCellType");
                        string strto6 = GeneralFunctions.GetValueCustom(sheet4_Template, intRowStart + idx, ColIndex_05_3_TSKTHT_t4_250, "NumberCellType");
                        string strto9 = GeneralFunctions.GetValueCustom(sheet4_Template, intRowStart + idx, ColIndex_06_3_THT_t4_250, "NumberCellType");

                        object str6QuaTammthk = sheet4_Template.Cells[intRowStart + idx - 1, ColIndex_10_3_TTNST_t4_250 - 1].Value;
                        object str8Nhapkhau = sheet4_Template.Cells[intRowStart + idx - 1, ColIndex_11_3_TKT_t4_250 - 1].Value;

                        // HaveToValidateRow decides from the row's template info and entered
                        // values whether this row is checked at all.
                        bool checkrow = GeneralFunctions.HaveToValidateRow(table.RowsInfo, lstRowVal[idx].RowValue.ToArray());

                        if (!checkrow)
                        {
                            // Skipped rows get their marks on D, F, M, N and O cleared and add no
                            // flag, so they never raise the level.
                            HTKKFile.RemoveValidate(sheet4_Template, intRowStart + idx - 1, ColIndex_01_2_STT_t4_250 - 1, false);
                            HTKKFile.RemoveValidate(sheet4_Template, intRowStart + idx - 1, ColIndex_02_2_MT_t4_250 - 1, false);
                            HTKKFile.RemoveValidate(sheet4_Template, intRowStart + idx - 1, ColIndex_04_3_KD_t4_250 - 1, false);
                            HTKKFile.RemoveValidate(sheet4_Template, intRowStart + idx - 1, ColIndex_05_3_TSKTHT_t4_250 - 1, false);
                            HTKKFile.RemoveValidate(sheet4_Template, intRowStart + idx - 1, ColIndex_06_3_THT_t4_250 - 1, false);
                        }
                        else
                        {
                            // An empty D is marked with the empty-field message from row 23.
                            if (HTKKFormater.isNullString(strValCheckNullDau))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet4_Template, intRowStart + idx - 1, ColIndex_01_2_STT_t4_250 - 1, strMessTo6_250, DongDauTienTrenLuoi_t4_250);
                                lstFlag.Add(1);
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet4_Template, intRowStart + idx - 1, ColIndex_01_2_STT_t4_250 - 1, false);
                                lstFlag.Add(0);
                            }

                            // F is checked in this order: empty, then CheckMaSoThue, then
                            // duplicate. Only a code passing the first two checks enters dic, so a
                            // later row repeating an invalid code gets the format message rather
                            // than the duplicate message.
                            if (HTKKFormater.isNullString(strValCheckNullMa))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet4_Template, intRowStart + idx - 1, ColIndex_02_2_MT_t4_250 - 1, strMessTo6_250, DongDauTienTrenLuoi_t4_250);
                                lstFlag.Add(1);
                            }
                            else if (!ValidateBase.CheckMaSoThue(strValCheckNullMa))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet4_Template, intRowStart + idx - 1, ColIndex_02_2_MT_t4_250 - 1, strMessTo4_250, DongDauTienTrenLuoi_t4_250);
                                lstFlag.Add(1);
                            }
                            else
                            {
                                // Both branches record an unseen code and clear the cell; the
                                // first valid code of a table always takes the else path.
                                if (dic.Count > 0)
                                {
                                    if (dic.ContainsKey(strValCheckNullMa))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet4_Template, intRowStart + idx - 1, ColIndex_02_2_MT_t4_250 - 1, strMessTo8_250, DongDauTienTrenLuoi_t4_250);
                                        lstFlag.Add(1);
                                    }
                                    else
                                    {
                                        dic.Add(strValCheckNullMa, "0");
                                        HTKKFile.RemoveValidate(sheet4_Template, intRowStart + idx - 1, ColIndex_02_2_MT_t4_250 - 1, false);
                                        lstFlag.Add(0);
                                    }
                                }
                                else
                                {
                                    dic.Add(strValCheckNullMa, "0");
                                    HTKKFile.RemoveValidate(sheet4_Template, intRowStart + idx - 1, ColIndex_02_2_MT_t4_250 - 1, false);
                                    lstFlag.Add(0);
                                }
                            }
                            //// 6
                            if (ConvertHelpers.ConvertToDouble(strgiatritinh) > (ConvertHelpers.ConvertToDouble1(strValCheckNullMaHH) * thang) && PeriodInfo.KieuKy.Equals("Y"))
                            {
                                // K is flagged here only for yearly periods, when it exceeds H
                                // times the month count. Example: H = 100 and thang = 12 with K =
                                // 1300 gives 1300 > 1200, so K turns pink; K = 1200 passes. For
                                // other period kinds the condition is false and K is cleared.
                                HTKKFile.SetNodeBackGroundPink(sheet4_Template, intRowStart + idx - 1, ColIndex_03_3_SL_t4_250 - 1, strMessTo9_250, DongDauTienTrenLuoi_t4_250);
                                lstFlag.Add(1);

                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet4_Template, intRowStart + idx - 1, ColIndex_03_3_SL_t4_250 - 1, false);
                                lstFlag.Add(0);
                            }
                            ////7
                            if (ConvertHelpers.ConvertToDouble(strMax_to15_250) > ConvertHelpers.ConvertToDouble(strgiatritinh))
                            {
                                // M above K is flagged first, with the row 18 message. Only when M
                                // is at most K does the period rule below run.
                                HTKKFile.SetNodeBackGroundPink(sheet4_Template, intRowStart + idx - 1, ColIndex_04_3_KD_t4_250 - 1, strMessTo18_250, DongDauTienTrenLuoi_t4_250);
                                lstFlag.Add(1);

                            }
                            else
                            {
                                string str6Nam = PeriodInfo.Nam;
                                string str6Thang = PeriodInfo.Thang;
                                string str6Quy = PeriodInfo.Quy;
                                string str6KieuKy = PeriodInfo.KieuKy;
                                // A positive M is flagged when the period lies past a cut-off that
                                // depends on its kind. For Y the year must be above 2018. For Q
                                // the year must be above 2018, or quarter 4 of 2018. For M or D
                                // the year must be above 2018, or month 8 or later of 2018.
                                // Example: KieuKy "Q", Nam "2018", Quy "3" clears the cell. With
                                // any other KieuKy, a positive M adds no flag and leaves the
                                // cell's mark unchanged.
                                if (ConvertHelpers.ConvertToDouble(strMax_to15_250) > 0)
                                {
                                    if (str6KieuKy.Equals("Y"))
                                    {
                                        if (ConvertHelpers.ConvertToInt(str6Nam, 0) > 2018)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheet4_Template, intRowStart + idx - 1, ColIndex_04_3_KD_t4_250 - 1, strMessTo15_250, DongDauTienTrenLuoi_t4_250);
                                            lstFlag.Add(1);
                                        }
                                        else
                                        {
                                            HTKKFile.RemoveValidate(sheet4_Template, intRowStart + idx - 1, ColIndex_04_3_KD_t4_250 - 1, false);
                                            lstFlag.Add(0);

                                        }
                                    }
                                    else if (str6KieuKy.Equals("Q"))
                                    {
                                        if (ConvertHelpers.ConvertToInt(str6Nam, 0) > 2018 || (ConvertHelpers.ConvertToInt(str6Nam, 0) == 2018 &&
                                            ConvertHelpers.ConvertToInt(str6Quy, 0) == 4))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheet4_Template, intRowStart + idx - 1, ColIndex_04_3_KD_t4_250 - 1, strMessTo15_250, DongDauTienTrenLuoi_t4_250);
                                            lstFlag.Add(1);
                                        }
                                        else
                                        {
                                            HTKKFile.RemoveValidate(sheet4_Template, intRowStart + idx - 1, ColIndex_04_3_KD_t4_250 - 1, false);
                                            lstFlag.Add(0);

                                        }
                                    }
                                    else if (str6KieuKy.Equals("M") || str6KieuKy.Equals("D"))
                                    {
                                        if (ConvertHelpers.ConvertToInt(str6Nam, 0) > 2018 || (ConvertHelpers.ConvertToInt(str6Nam, 0) == 2018
                                            && ConvertHelpers.ConvertToInt(str6Thang, 0) >= 8))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheet4_Template, intRowStart + idx - 1, ColIndex_04_3_KD_t4_250 - 1, strMessTo15_250, DongDauTienTrenLuoi_t4_250);
                                            lstFlag.Add(1);
                                        }
                                        else
                                        {
                                            HTKKFile.RemoveValidate(sheet4_Template, intRowStart + idx - 1, ColIndex_04_3_KD_t4_250 - 1, false);
                                            lstFlag.Add(0);

                                        }
                                    }
                                }
                                else
                                {
                                    // A zero or negative M, once it is not above K, is cleared.
                                    HTKKFile.RemoveValidate(sheet4_Template, intRowStart + idx - 1, ColIndex_04_3_KD_t4_250 - 1, false);
                                    lstFlag.Add(0);
                                }

                            }
                            ////8
                            if (Math.Abs(ConvertHelpers.ConvertToDouble(strto6) - ConvertHelpers.ConvertToDouble(str6QuaTammthk)) < 1
                                || ConvertHelpers.ConvertToDouble(strto6) == 0 || ConvertHelpers.ConvertToDouble(str6QuaTammthk) == 0)
                            {
                                // N and U count as agreeing when they differ by less than 1, or
                                // when either is 0. Example: N = 500 and U = 500.6 clear the cell;
                                // N = 500 and U = 502 mark N pink with the row 19 message; N = 0
                                // clears whatever U holds.
                                HTKKFile.RemoveValidate(sheet4_Template, intRowStart + idx - 1, ColIndex_05_3_TSKTHT_t4_250 - 1, false);
                                lstFlag.Add(0);
                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet4_Template, intRowStart + idx - 1, ColIndex_05_3_TSKTHT_t4_250 - 1, strMessTo19_250, DongDauTienTrenLuoi_t4_250);
                                lstFlag.Add(1);
                            }

                            ////9
                            if (Math.Abs(ConvertHelpers.ConvertToDouble(strto9) - ConvertHelpers.ConvertToDouble(str8Nhapkhau)) < 1
                                || ConvertHelpers.ConvertToDouble1(strto9) == 0 || ConvertHelpers.ConvertToDouble(str8Nhapkhau) == 0)
                            {
                                // O is compared with V using the same tolerance and zero
                                // exemption, with the row 20 message; O's zero test uses
                                // ConvertToDouble1.
                                HTKKFile.RemoveValidate(sheet4_Template, intRowStart + idx - 1, ColIndex_06_3_THT_t4_250 - 1, false);
                                lstFlag.Add(0);
                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet4_Template, intRowStart + idx - 1, ColIndex_06_3_THT_t4_250 - 1, strMessTo20_250, DongDauTienTrenLuoi_t4_250);
                                lstFlag.Add(1);
                            }

                        }
                    }
                }
                // A single failing check anywhere on the sheet gives level 2; otherwise the
                // starting level stays.
                for (int idx = 0; idx < lstFlag.Count; idx++)
                    if (lstFlag[idx] == 1)
                    {
                        levelError = 2;
                        break;
                    }

                // Tab 1 turns pink for level 2, yellow for 1 and white for anything else. Level 1
                // can only come from levelWarning, since this method sets nothing but 2.
                if (levelError == 2)
                    sheet4_Template.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (levelError == 1)
                    sheet4_Template.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    sheet4_Template.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
                return;
            }
            catch (Exception ex)
            {
                // The failure is logged under this method's name and the method returns normally.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Checks sheet 2 in two parts. First, in each validated table row, column L must not
        /// exceed column I. Then five totals among sheet 2's static cells must equal five static
        /// cells of sheet 0. Any failure marks cells pink and sets the level to 2, and the tab is
        /// coloured as in Validate_1.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int levelError = 0;
            levelWarning.TryGetValue(1, out levelError);

            // Row 41 of the last sheet holds the message for the row check. Rows 45 to 49 hold one
            // message for each of the five totals, in the same order as the paths below.
            string strMessTo10_250 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[41, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string strMessTo12_250 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[45, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string strMessTo13_250 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[46, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string strMessTo14_250 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string strMessTo15_250 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[48, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string strMessTo16_250 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

            try
            {
                // Spread and model are paired at index 2. A null model sheet returns before any
                // cell or tab is touched.
                SheetView sheet5_Template = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheet5 = ToKhaiInfo.SheetInfos[2];
                List<int> lstFlag_5_250 = new List<int>();

                if (sheet5 == null) return;
                int ColIndex_04_3_SPtinh_t5_250 = HTKKFile.ColumnLettersToIndex("I");
                int ColIndex_05_3_TSVKKD_t5_250 = HTKKFile.ColumnLettersToIndex("L");

                int DongDauTienTrenLuoi_t5_250 = 0;
                int tableIdx = 0;
                for (; tableIdx < sheet5.Tables.Count; tableIdx++)
                {
                    HTKKCMCTableInfo table = sheet5.Tables[tableIdx];
                    HTKKCMCDataLocation loc = table.Location;
                    int intRowStart = loc.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> lstRowVal = table.RowsValues;

                    for (int idx = 0; idx < lstRowVal.Count; idx++)
                    {
                        string strPhaitrano_quocgia_to04_250 = GeneralFunctions.GetValueCustom(sheet5_Template, intRowStart + idx, ColIndex_04_3_SPtinh_t5_250, "NumberCellType");
                        string strPhaitrano_tinhthanhpho_to05_250 = GeneralFunctions.GetValueCustom(sheet5_Template, intRowStart + idx, ColIndex_05_3_TSVKKD_t5_250, "NumberCellType");
                        bool checkrow = GeneralFunctions.HaveToValidateRow(table.RowsInfo, lstRowVal[idx].RowValue.ToArray());

                        if (!checkrow)
                        {
                            HTKKFile.RemoveValidate(sheet5_Template, intRowStart + idx - 1, ColIndex_04_3_SPtinh_t5_250 - 1, false);
                            HTKKFile.RemoveValidate(sheet5_Template, intRowStart + idx - 1, ColIndex_05_3_TSVKKD_t5_250 - 1, false);
                        }
                        else
                        {
                            // Validated rows are cleared before checking, so a mark stays only if
                            // the check fails again. Unlike Validate_1, passing rows add no flag.
                            HTKKFile.RemoveValidate(sheet5_Template, intRowStart + idx - 1, ColIndex_04_3_SPtinh_t5_250 - 1, false);
                            HTKKFile.RemoveValidate(sheet5_Template, intRowStart + idx - 1, ColIndex_05_3_TSVKKD_t5_250 - 1, false);

                            ////to09
                            if (ConvertHelpers.ConvertToDouble(strPhaitrano_tinhthanhpho_to05_250) > ConvertHelpers.ConvertToDouble(strPhaitrano_quocgia_to04_250))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet5_Template, intRowStart + idx - 1, ColIndex_04_3_SPtinh_t5_250 - 1, strMessTo10_250, DongDauTienTrenLuoi_t5_250);
                                HTKKFile.SetNodeBackGroundPink(sheet5_Template, intRowStart + idx - 1, ColIndex_05_3_TSVKKD_t5_250 - 1, strMessTo10_250, DongDauTienTrenLuoi_t5_250);
                                lstFlag_5_250.Add(1);
                            }
                            ////END to09

                        }
                    }
                }
                ///to12-16
                List<HTKKCMCCellInfo> lstStaCell5_250 = ToKhaiInfo.SheetInfos[2].StaticCells;

                // Totals default to 0. A path not found among the static cells leaves its value at
                // 0, and that 0 still takes part in the comparison.
                double dblto12_c1_250 = 0;
                double dblto13_c2_250 = 0;
                double dblto14_c3_250 = 0;
                double dblto15_c4_250 = 0;
                double dblto16_c5_250 = 0;

                // These sheet 2 paths pair by position with the sheet 0 paths below: ct12_3 with
                // ct34, ct13_3 with ct37, tong_ct14_3 with tong_ct7, and the two tong_ct paths
                // with the two tongCong paths.
                string strXPathto12_c1_250 = "PLuc_01_1_PL_CNKD/ThueGTGT/ct12_3";
                string strXPathto13_c2_250 = "PLuc_01_1_PL_CNKD/ThueTNCN/ct13_3";
                string strXPathto14_c3_250 = "PLuc_01_1_PL_CNKD/ThueTTDB/tong_ct14_3";
                string strXPathto15_c4_250 = "PLuc_01_1_PL_CNKD/ThueTAIN/tong_ct15_3";
                string strXPathto16_c5_250 = "PLuc_01_1_PL_CNKD/ThueBVMT/tong_ct16_3";

                double dblto12_c1_to1_250 = 0;
                double dblto13_c2_to1_250 = 0;
                double dblto14_c3_to1_250 = 0;
                double dblto15_c4_to1_250 = 0;
                double dblto16_c5_to1_250 = 0;

                string strTaiXPathTo12_c1_to1_250 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/ThueGTGTPhatSinh/ct34";
                string strTaiXPathTo13_c2_to1_250 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/XDinhNVuThue/ct37";
                string strTaiXPathTo14_c3_to1_250 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKhaiThueTTDB/tong_ct7";
                string strTaiXPathTo15_c4_to1_250 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKhaiTBVMT_TN/ThueTaiNguyen/tongCong";
                string strTaiXPathTo16_c5_to1_250 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKhaiTBVMT_TN/ThueBVMT/tongCong";

                // These keep the matched sheet 2 cells so they can be cleared and marked. A
                // mismatch whose sheet 2 cell was not found is not reported and does not raise the
                // level.
                HTKKCMCCellInfo objInfoto12_c1 = null;
                HTKKCMCCellInfo objInfoto13_c2 = null;
                HTKKCMCCellInfo objInfoto14_c3 = null;
                HTKKCMCCellInfo objInfoto15_c4 = null;
                HTKKCMCCellInfo objInfoto16_c5 = null;
                //lay gia tri to 12-16
                for (int idx = 0; idx < lstStaCell5_250.Count; idx++)
                {
                    // Each path is tested separately on every entry. If a path occurs more than
                    // once, the last occurrence sets both the value and the cell.
                    if (lstStaCell5_250[idx].Path == strXPathto12_c1_250)
                    {
                        dblto12_c1_250 = ConvertHelpers.ConvertToDouble(lstStaCell5_250[idx].Value);
                        objInfoto12_c1 = lstStaCell5_250[idx];
                    }
                    if (lstStaCell5_250[idx].Path == strXPathto13_c2_250)
                    {
                        dblto13_c2_250 = ConvertHelpers.ConvertToDouble(lstStaCell5_250[idx].Value);
                        objInfoto13_c2 = lstStaCell5_250[idx];
                    }
                    if (lstStaCell5_250[idx].Path == strXPathto14_c3_250)
                    {
                        dblto14_c3_250 = ConvertHelpers.ConvertToDouble(lstStaCell5_250[idx].Value);
                        objInfoto14_c3 = lstStaCell5_250[idx];
                    }
                    if (lstStaCell5_250[idx].Path == strXPathto15_c4_250)
                    {
                        dblto15_c4_250 = ConvertHelpers.ConvertToDouble(lstStaCell5_250[idx].Value);
                        objInfoto15_c4 = lstStaCell5_250[idx];
                    }
                    if (lstStaCell5_250[idx].Path == strXPathto16_c5_250)
                    {
                        dblto16_c5_250 = ConvertHelpers.ConvertToDouble(lstStaCell5_250[idx].Value);
                        objInfoto16_c5 = lstStaCell5_250[idx];
                    }
                }

                //lay gia tri to1
                List<HTKKCMCCellInfo> lstStaCell4_250 = ToKhaiInfo.SheetInfos[0].StaticCells;
                // Static cells of sheet 0 supply the values the totals must equal. Only their
                // values are kept, since nothing on sheet 0 is marked.
                for (int idx = 0; idx < lstStaCell4_250.Count; idx++)
                {
                    if (lstStaCell4_250[idx].Path == strTaiXPathTo12_c1_to1_250)
                    {
                        dblto12_c1_to1_250 = ConvertHelpers.ConvertToDouble(lstStaCell4_250[idx].Value);
                    }
                    if (lstStaCell4_250[idx].Path == strTaiXPathTo13_c2_to1_250)
                    {
                        dblto13_c2_to1_250 = ConvertHelpers.ConvertToDouble(lstStaCell4_250[idx].Value);
                    }
                    if (lstStaCell4_250[idx].Path == strTaiXPathTo14_c3_to1_250)
                    {
                        dblto14_c3_to1_250 = ConvertHelpers.ConvertToDouble(lstStaCell4_250[idx].Value);
                    }
                    if (lstStaCell4_250[idx].Path == strTaiXPathTo15_c4_to1_250)
                    {
                        dblto15_c4_to1_250 = ConvertHelpers.ConvertToDouble(lstStaCell4_250[idx].Value);
                    }
                    if (lstStaCell4_250[idx].Path == strTaiXPathTo16_c5_to1_250)
                    {
                        dblto16_c5_to1_250 = ConvertHelpers.ConvertToDouble(lstStaCell4_250[idx].Value);
                    }

                }
                //so sanh 12-16
                if (objInfoto12_c1 != null) HTKKFile.RemoveValidateBackGround(sheet5_Template, objInfoto12_c1.CellTemplate.RowIndex - 1, objInfoto12_c1.CellTemplate.ColIndex - 1);//to12
                // Every found total has its background cleared before comparing, so a corrected
                // value loses an earlier mark even when the values now agree.
                if (objInfoto13_c2 != null) HTKKFile.RemoveValidateBackGround(sheet5_Template, objInfoto13_c2.CellTemplate.RowIndex - 1, objInfoto13_c2.CellTemplate.ColIndex - 1);//to13
                if (objInfoto14_c3 != null) HTKKFile.RemoveValidateBackGround(sheet5_Template, objInfoto14_c3.CellTemplate.RowIndex - 1, objInfoto14_c3.CellTemplate.ColIndex - 1);//to14
                if (objInfoto15_c4 != null) HTKKFile.RemoveValidateBackGround(sheet5_Template, objInfoto15_c4.CellTemplate.RowIndex - 1, objInfoto15_c4.CellTemplate.ColIndex - 1);//to15
                if (objInfoto16_c5 != null) HTKKFile.RemoveValidateBackGround(sheet5_Template, objInfoto16_c5.CellTemplate.RowIndex - 1, objInfoto16_c5.CellTemplate.ColIndex - 1);//to16
                //to12
                if (dblto12_c1_250 != dblto12_c1_to1_250)
                {
                    // The comparison is exact double inequality with no tolerance, unlike the row
                    // checks in Validate_1. Example: a sheet 2 total of 5 with its sheet 0 path
                    // absent is compared with 0, and the cell is marked.
                    if (objInfoto12_c1 != null)
                    {

                        HTKKFile.SetNodeBackGroundPink(sheet5_Template, objInfoto12_c1.CellTemplate.RowIndex - 1, objInfoto12_c1.CellTemplate.ColIndex - 1, strMessTo12_250, DongDauTienTrenLuoi_t5_250);
                        levelError = 2;
                    }
                }
                //to13
                if (dblto13_c2_250 != dblto13_c2_to1_250)
                {
                    if (objInfoto13_c2 != null)
                    {

                        HTKKFile.SetNodeBackGroundPink(sheet5_Template, objInfoto13_c2.CellTemplate.RowIndex - 1, objInfoto13_c2.CellTemplate.ColIndex - 1, strMessTo13_250, DongDauTienTrenLuoi_t5_250);
                        levelError = 2;
                    }
                }
                //to14
                if (dblto14_c3_250 != dblto14_c3_to1_250)
                {
                    if (objInfoto14_c3 != null)
                    {

                        HTKKFile.SetNodeBackGroundPink(sheet5_Template, objInfoto14_c3.CellTemplate.RowIndex - 1, objInfoto14_c3.CellTemplate.ColIndex - 1, strMessTo14_250, DongDauTienTrenLuoi_t5_250);
                        levelError = 2;
                    }
                }
                //to15
                if (dblto15_c4_250 != dblto15_c4_to1_250)
                {
                    if (objInfoto15_c4 != null)
                    {

                        HTKKFile.SetNodeBackGroundPink(sheet5_Template, objInfoto15_c4.CellTemplate.RowIndex - 1, objInfoto15_c4.CellTemplate.ColIndex - 1, strMessTo15_250, DongDauTienTrenLuoi_t5_250);
                        levelError = 2;
                    }
                }
                //to16
                if (dblto16_c5_250 != dblto16_c5_to1_250)
                {
                    if (objInfoto16_c5 != null)
                    {

                        HTKKFile.SetNodeBackGroundPink(sheet5_Template, objInfoto16_c5.CellTemplate.RowIndex - 1, objInfoto16_c5.CellTemplate.ColIndex - 1, strMessTo16_250, DongDauTienTrenLuoi_t5_250);
                        levelError = 2;
                    }
                }

                // A failure in the row check also sets level 2, even when all five totals matched.
                for (int idx = 0; idx < lstFlag_5_250.Count; idx++)
                    if (lstFlag_5_250[idx] == 1)
                    {
                        levelError = 2;
                        break;
                    }

                // Tab 2 turns pink for level 2, yellow for 1 and white for anything else.
                if (levelError == 2)
                    sheet5_Template.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Pink;
                else if (levelError == 1)
                    sheet5_Template.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Yellow;
                else
                    sheet5_Template.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.White;

                return;
            }
            catch (System.Exception ex)
            {
                // The failure is logged under this method's name. Marks already set before the
                // exception remain, and the tab keeps its previous colour.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Builds a catalogue from an XML file in which each Cell element's Value attribute holds
        /// fields separated by "###". Field 1 maps to field 2 in the returned dictionary, and field
        /// 2 maps to the whole field array in dicDMKhoangSan. Both dictionaries are cached in
        /// fields of the class.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSan(string pathFile)
        {
            try
            {
                // The cache is used only when it is non-empty, so a file that yields no Cell
                // elements is read again on every call, and pathFile is ignored once the cache is
                // filled.
                if (dicDMKhoangSanTmp.Count > 0)
                {
                    return dicDMKhoangSanTmp;
                }
                Dictionary<string, string[]> dickhoangsan = new Dictionary<string, string[]>();
                Dictionary<string, string> dickhoangsanTmp = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                // With no resolver set, external resources the file refers to, such as a DTD, are
                // not fetched while loading.
                doc.XmlResolver = null;
                doc.Load(pathFile);
                XmlNodeList elemList = doc.GetElementsByTagName("Cell");
                foreach (XmlNode node in elemList)
                {
                    // "###" has no regex metacharacters, so Regex.Split splits on it literally.
                    // Example: "a###K1###7" maps "K1" to "7", and "7" to the three fields. A
                    // missing Value attribute, fewer than three fields, or a repeated field 1 or
                    // field 2 throws, and the catch below handles it.
                    string kq = node.Attributes["Value"].Value;
                    string[] arr = Regex.Split(kq, "###");
                    string ds_key = arr[1];
                    string ds_id = arr[2];
                    dickhoangsanTmp.Add(ds_key, ds_id);

                    dickhoangsan.Add(ds_id, arr);
                }
                // Both fields are assigned only after every Cell has parsed, so a failed parse
                // leaves the previous cache in place.
                dicDMKhoangSan = dickhoangsan;
                dicDMKhoangSanTmp = dickhoangsanTmp;
                return dickhoangsanTmp;
            }
            catch (Exception ex)
            {
                // Returns null on any failure; because the cache is still empty, a later call
                // tries the file again.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
    }
}
