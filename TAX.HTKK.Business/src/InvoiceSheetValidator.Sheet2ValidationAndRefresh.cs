/*
 * Checks the invoice rows on sheet index 2 of the spread, then colours that sheet's tab by the
 * worst result. Each row's invoice type, form, serial and number range are tested on their own and
 * against rows of table 0 on sheet 0. Bad cells turn pink and questionable ones yellow, each
 * carrying a message text read from column E of the last sheet. The form checks look up
 * invoiceCategoryMap, which GetDMHoaDon fills from an XML catalogue and caches together with
 * dicDMHoaDonTmp. Refresh_1 and Refresh_2 set the two flags in row 14 of sheet 0 in opposite ways
 * and add a link to a template workbook stored beside the interface template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Xml;
using System.Text.RegularExpressions;
using FarPoint.Win.Spread.CellType;

namespace TAX.HTKK.Business
{
    public partial class InvoiceSheetValidator
    {
        /// <summary>
        /// Validates every data row of every table of sheet index 2. Rows with no content only have
        /// their old marks cleared; all other rows are cleared and then checked column by column.
        /// Errors add 1 to lstIsError and warnings add 0, and the tab colour is set from that list
        /// at the end.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // codeAlert starts at the level stored under key 2 in levelWarning, or 0 when that key
            // is absent. Only a pink error found here can raise it, to 2, so a yellow tab comes
            // only from the level passed in.
            int codeAlert = 0;
            levelWarning.TryGetValue(2, out codeAlert);
            // Message texts are read from column E of the last sheet at fixed 0-based rows; for
            // example index 37 is sheet row 38. Each text becomes the note on a highlighted cell.
            // These reads happen before the try block, so their failures are not logged here.
            string aramE321112 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string aramE581112 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[31, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string aramE561112 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string aramE351112 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string aramE291112 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[35, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string aramE471112 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[36, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string aramE311112 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string aramE711112 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[55, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string aramE691112 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[53, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string aramE521112 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string aramE681112 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[53, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string aramE671112 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[54, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string aramE651112 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string aramE621112 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

            try
            {
                // The same sheet index 2 is both the sheet whose cells are validated and the tab
                // whose colour is set at the end.
                SheetView svChiTieu = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                // With no sheet info the method returns early and leaves the tab colour as it was.
                if (sheetInfo == null) return;

                List<int> lstIsError = new List<int>();
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                HTKKCMCDataLocation dataLocation = tableInfo.Location;
                // columnChkRemove is the 0-based index of the first data row. The entries that
                // checkTrung_01 returns are later parsed as 0-based row indices and compared with
                // each row to mark repeated number ranges.
                int columnChkRemove = dataLocation.DataLocationTemplateRowStart - 1;
                string[] str = GeneralFunctions.checkTrung_01(winFpSpread, columnChkRemove, "V", "Y", "B", "C", "O", "S", "", false, 3, "aa");
                for (int tIndex = 0; tIndex < sheetInfo.Tables.Count; tIndex++)
                {
                    tableInfo = sheetInfo.Tables[tIndex];
                    dataLocation = tableInfo.Location;
                    // DataLocationTemplateRowStart is 1-based, so row i sits at index start + i -
                    // 1; with a start of 10, the first row is index 9.
                    int templateDataRowIndex = dataLocation.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rowValues = tableInfo.RowsValues;
                    for (int iRowIndex = 0; iRowIndex < rowValues.Count; iRowIndex++)
                    {
                        // ColumnLettersToIndex is treated as 1-based, so every cell access below
                        // subtracts one from it.
                        int col = HTKKFile.ColumnLettersToIndex("C");
                        int cot = HTKKFile.ColumnLettersToIndex("D");
                        int day = HTKKFile.ColumnLettersToIndex("O");
                        int dic = HTKKFile.ColumnLettersToIndex("S");

                        int end = HTKKFile.ColumnLettersToIndex("V"); // So tu
                        int let = HTKKFile.ColumnLettersToIndex("Y"); // So den
                        string valueCot1 = svChiTieu.Cells[templateDataRowIndex + iRowIndex - 1, col - 1].Text;
                        string valueCot2 = svChiTieu.Cells[templateDataRowIndex + iRowIndex - 1, cot - 1].Text;
                        string valueCot3 = svChiTieu.Cells[templateDataRowIndex + iRowIndex - 1, day - 1].Text;
                        string valueCot4 = svChiTieu.Cells[templateDataRowIndex + iRowIndex - 1, dic - 1].Text;
                        string valueCot5 = svChiTieu.Cells[templateDataRowIndex + iRowIndex - 1, end - 1].Text;
                        string valueCot6 = svChiTieu.Cells[templateDataRowIndex + iRowIndex - 1, let - 1].Text;
                        string msg = "";

                        // A row counts as blank when C, O and S are empty and V and Y convert to
                        // 0. A row holding only zeros in V and Y, or text only in D, is therefore
                        // skipped without being checked.
                        if (HTKKFormater.isNullString(valueCot1) && HTKKFormater.isNullString(valueCot3) && HTKKFormater.isNullString(valueCot4)
                            && ConvertHelpers.ConvertToDouble(valueCot5) == 0 && ConvertHelpers.ConvertToDouble(valueCot6) == 0)
                        {
                            HTKKFile.RemoveValidate(svChiTieu, templateDataRowIndex + iRowIndex - 1, col - 1);
                            HTKKFile.RemoveValidate(svChiTieu, templateDataRowIndex + iRowIndex - 1, cot - 1);
                            HTKKFile.RemoveValidate(svChiTieu, templateDataRowIndex + iRowIndex - 1, day - 1);
                            HTKKFile.RemoveValidate(svChiTieu, templateDataRowIndex + iRowIndex - 1, dic - 1);
                            HTKKFile.RemoveValidate(svChiTieu, templateDataRowIndex + iRowIndex - 1, end - 1);
                            HTKKFile.RemoveValidate(svChiTieu, templateDataRowIndex + iRowIndex - 1, let - 1);
                        } else
                        {
                            // Marks from an earlier run are cleared before the checks, so a cell
                            // that has since been corrected does not stay coloured.
                            HTKKFile.RemoveValidate(svChiTieu, templateDataRowIndex + iRowIndex - 1, col - 1);
                            HTKKFile.RemoveValidate(svChiTieu, templateDataRowIndex + iRowIndex - 1, cot - 1);
                            HTKKFile.RemoveValidate(svChiTieu, templateDataRowIndex + iRowIndex - 1, day - 1);
                            HTKKFile.RemoveValidate(svChiTieu, templateDataRowIndex + iRowIndex - 1, dic - 1);
                            HTKKFile.RemoveValidate(svChiTieu, templateDataRowIndex + iRowIndex - 1, end - 1);
                            HTKKFile.RemoveValidate(svChiTieu, templateDataRowIndex + iRowIndex - 1, let - 1);
                            // check cot 1
                            if (string.IsNullOrEmpty(valueCot1))
                            {
                                HTKKFile.SetNodeBackGroundPink(svChiTieu, templateDataRowIndex + iRowIndex - 1, col - 1, aramE321112);
                                lstIsError.Add(1);
                            }

                            if (string.IsNullOrEmpty(valueCot2))
                            {
                                HTKKFile.SetNodeBackGroundPink(svChiTieu, templateDataRowIndex + iRowIndex - 1, cot - 1, aramE321112);
                                lstIsError.Add(1);
                            }
                            // check cot 3
                            string mstTemp = "";
                            if (string.IsNullOrEmpty(valueCot3))
                            {
                                HTKKFile.SetNodeBackGroundPink(svChiTieu, templateDataRowIndex + iRowIndex - 1, day - 1, aramE321112);
                                lstIsError.Add(1);
                            }
                            else
                            {
                                // mstTemp is the first field of the catalogue entry keyed by
                                // column C. A value missing from invoiceCategoryMap throws, and
                                // the catch below logs it and rethrows.
                                if (!string.IsNullOrEmpty(valueCot1)) mstTemp = invoiceCategoryMap[valueCot1][0];
                                msg = GeneralFunctions.CheckMauSoHD(valueCot3, mstTemp, valueCot1);
                                // CheckMauSoHD result "1" marks the form as an error. With "2" the
                                // serial in column S must end in "E", or column O turns pink. Any
                                // other result only runs the electronic-serial check.
                                if (msg.Equals("1"))
                                {
                                    HTKKFile.SetNodeBackGroundPink(svChiTieu, templateDataRowIndex + iRowIndex - 1, day - 1, aramE581112);
                                    lstIsError.Add(1);
                                }
                                else if (msg.Equals("2"))
                                {
                                    if (valueCot4.Length > 0)
                                    {
                                        // For a serial ending in "E", a result of "3" from
                                        // CheckSoLienHDDT gives a yellow warning that adds 0, so
                                        // it does not turn the tab pink.
                                        if (valueCot4.Substring(valueCot4.Length - 1).Equals("E"))
                                        {
                                            if (GeneralFunctions.CheckSoLienHDDT(valueCot3, mstTemp, valueCot1, valueCot4).Equals("3"))
                                            {
                                                HTKKFile.SetNodeBackGroundYellow(svChiTieu, templateDataRowIndex + iRowIndex - 1, day - 1, aramE681112);
                                                lstIsError.Add(0);
                                            }
                                        }
                                        else
                                        {
                                            // A result of "2" with a serial that is empty or does
                                            // not end in "E" is an error on column O.
                                            HTKKFile.SetNodeBackGroundPink(svChiTieu, templateDataRowIndex + iRowIndex - 1, day - 1, aramE561112);
                                            lstIsError.Add(1);
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(svChiTieu, templateDataRowIndex + iRowIndex - 1, day - 1, aramE561112);
                                        lstIsError.Add(1);
                                    }
                                }
                                else
                                {
                                    //Kiểm tra số liên tại cột 4
                                    if (valueCot4.Length > 0)
                                    {
                                        // This branch has no error for a missing "E": the serial
                                        // is only cross-checked when it already ends in "E".
                                        if (valueCot4.Substring(valueCot4.Length - 1).Equals("E"))
                                        {
                                            if (GeneralFunctions.CheckSoLienHDDT(valueCot3, mstTemp, valueCot1, valueCot4).Equals("3"))
                                            {
                                                HTKKFile.SetNodeBackGroundYellow(svChiTieu, templateDataRowIndex + iRowIndex - 1, day - 1, aramE681112);
                                                lstIsError.Add(0);
                                            }
                                        }
                                    }
                                }
                            }

                            // check cot 4
                            if (string.IsNullOrEmpty(valueCot4))
                            {
                                HTKKFile.SetNodeBackGroundPink(svChiTieu, templateDataRowIndex + iRowIndex - 1, dic - 1, aramE321112);
                                lstIsError.Add(1);
                            }
                            else
                            {
                                // CheckSoHD validates the serial against the same catalogue field.
                                // Result "1" and result "2" each mark column S pink with a
                                // different message.
                                msg = GeneralFunctions.CheckSoHD(valueCot4, mstTemp);
                                if (msg.Equals("1"))
                                {
                                    HTKKFile.SetNodeBackGroundPink(svChiTieu, templateDataRowIndex + iRowIndex - 1, dic - 1, aramE351112);
                                    lstIsError.Add(1);
                                }
                                else if (msg.Equals("2"))
                                {
                                    HTKKFile.SetNodeBackGroundPink(svChiTieu, templateDataRowIndex + iRowIndex - 1, dic - 1, aramE291112);
                                    lstIsError.Add(1);
                                }
                            }

                            // check cot 5 , 6
                            if (string.IsNullOrEmpty(valueCot5) && string.IsNullOrEmpty(valueCot6))
                            {
                                // V and Y must be filled together. Both empty marks both cells,
                                // and exactly one empty marks only the empty cell.
                                HTKKFile.SetNodeBackGroundPink(svChiTieu, templateDataRowIndex + iRowIndex - 1, end - 1, aramE321112);
                                HTKKFile.SetNodeBackGroundPink(svChiTieu, templateDataRowIndex + iRowIndex - 1, let - 1, aramE321112);
                                lstIsError.Add(1);
                            }
                            else if (!string.IsNullOrEmpty(valueCot5) && string.IsNullOrEmpty(valueCot6))
                            {
                                HTKKFile.SetNodeBackGroundPink(svChiTieu, templateDataRowIndex + iRowIndex - 1, let - 1, aramE321112);
                                lstIsError.Add(1);
                            }
                            else if (string.IsNullOrEmpty(valueCot5) && !string.IsNullOrEmpty(valueCot6))
                            {
                                HTKKFile.SetNodeBackGroundPink(svChiTieu, templateDataRowIndex + iRowIndex - 1, end - 1, aramE321112);
                                lstIsError.Add(1);
                            }
                            else
                            {
                                // Both values are parsed as integers, with 0 on failure. From 50
                                // to 20 marks both cells; from 20 to 50 passes.
                                if (ConvertHelpers.ConvertToInt(valueCot5, 0) > ConvertHelpers.ConvertToInt(valueCot6, 0))
                                {
                                    HTKKFile.SetNodeBackGroundPink(svChiTieu, templateDataRowIndex + iRowIndex - 1, end - 1, aramE471112);
                                    HTKKFile.SetNodeBackGroundPink(svChiTieu, templateDataRowIndex + iRowIndex - 1, let - 1, aramE471112);
                                    lstIsError.Add(1);
                                }
                            }

                            // The duplicate check runs only when both V and Y hold a value.
                            if (!HTKKFormater.isNullString(valueCot5) && !HTKKFormater.isNullString(valueCot6))
                            {
                                // The list from checkTrung_01 must have more than one entry before
                                // any row is matched against it.
                                if (str.Length > 1)
                                {
                                    for (int i = 0; i < str.Length; i++)
                                    {
                                        // Convert.ToInt32 throws on an entry that is not numeric,
                                        // which ends the whole validation through the catch below.
                                        if (templateDataRowIndex + iRowIndex - 1 == Convert.ToInt32(str[i]))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(svChiTieu, templateDataRowIndex + iRowIndex - 1, end - 1, aramE521112);
                                            HTKKFile.SetNodeBackGroundPink(svChiTieu, templateDataRowIndex + iRowIndex - 1, let - 1, aramE521112);
                                            lstIsError.Add(1);
                                            break;
                                        }
                                    }
                                }
                            }

                            // check cot 5 6 < fa.1.1
                            List<HTKKCMCRowValue> fhdphc = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Where(p => p.RowValue[16].ToString() == valueCot3 && p.RowValue[17].ToString() == valueCot4).ToList();
                            // fhdphc holds the sheet 0 rows whose fields 16 and 17 equal the text
                            // of columns O and S. When there is none, the range refers to an
                            // unknown form and serial and both range cells turn pink.
                            if (fhdphc.Count == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(svChiTieu, templateDataRowIndex + iRowIndex - 1, end - 1, aramE651112);
                                HTKKFile.SetNodeBackGroundPink(svChiTieu, templateDataRowIndex + iRowIndex - 1, let - 1, aramE651112);
                                lstIsError.Add(1);
                            }
                            else
                            {
                                bool flag = false;
                                for (int i = 0; i < fhdphc.Count; i++)
                                {
                                    // The first matching row whose range contains this one is
                                    // used. With 1–100 there, 5–100 here passes, while 5–120 fails
                                    // and turns pink below.
                                    if (ConvertHelpers.ConvertToDouble(fhdphc[i].RowValue[21]) <= ConvertHelpers.ConvertToDouble(valueCot5)
                                    && ConvertHelpers.ConvertToDouble(fhdphc[i].RowValue[22]) >= ConvertHelpers.ConvertToDouble(valueCot6))
                                    {
                                        if (ConvertHelpers.ConvertToDouble(fhdphc[i].RowValue[21]) != ConvertHelpers.ConvertToDouble(valueCot5))
                                        {
                                            // A start that differs only narrows the range, so V
                                            // gets a yellow note and nothing is added to
                                            // lstIsError.
                                            HTKKFile.SetNodeBackGroundYellow(svChiTieu, templateDataRowIndex + iRowIndex - 1, end - 1, HTKKFile.GetMessage(svChiTieu, GeneralFunctions.ArrayCellId("E_59")));
                                        }
                                        if (ConvertHelpers.ConvertToDouble(fhdphc[i].RowValue[22]) != ConvertHelpers.ConvertToDouble(valueCot6))
                                        {
                                            HTKKFile.SetNodeBackGroundYellow(svChiTieu, templateDataRowIndex + iRowIndex - 1, let - 1, HTKKFile.GetMessage(svChiTieu, GeneralFunctions.ArrayCellId("E_60")));
                                        }
                                        flag = true;
                                        break;
                                    }
                                }
                                // No matching sheet 0 row contains the whole range from V to Y, so
                                // both cells turn pink.
                                if (!flag)
                                {
                                    HTKKFile.SetNodeBackGroundPink(svChiTieu, templateDataRowIndex + iRowIndex - 1, end - 1, aramE621112);
                                    HTKKFile.SetNodeBackGroundPink(svChiTieu, templateDataRowIndex + iRowIndex - 1, let - 1, aramE621112);
                                    lstIsError.Add(1);
                                }
                            }
                        }

                    }

                }
                // Any single 1 in the list sets the alert to 2; warnings (0) leave it unchanged.
                for (int k = 0; k < lstIsError.Count; k++)
                {
                    if (lstIsError[k] == 1)
                    {
                        codeAlert = 2;
                        break;
                    }
                }

                // Pink for level 2 and yellow for level 1; every other value, including 0, gives
                // white.
                if (codeAlert == 2) svChiTieu.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Pink;
                else if (codeAlert == 1) svChiTieu.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Yellow;
                else svChiTieu.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.White;

            }
            catch (Exception ex)
            {
                // The failure is logged under the method's name and then rethrown, so the caller
                // still sees it.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the catalogue keyed by the second "###"-separated field of each Item's Value
        /// attribute. It also stores the full field arrays in invoiceCategoryMap for the lookups in
        /// Validate_2.
        /// </summary>
        public Dictionary<string, string> GetDMHoaDon(string pathFile)
        {
            try
            {
                // A non-empty cached dictionary is returned without reading the file. An empty
                // catalogue is never cached, so each call reloads it.
                if (dicDMHoaDonTmp.Count > 0) return dicDMHoaDonTmp;
                Dictionary<string, string[]> dicListHoaDon = new Dictionary<string, string[]>();
                Dictionary<string, string> dicListHoaDonTmp = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();
                // With XmlResolver set to null, the loader resolves no external DTDs or entities
                // while reading the file.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(pathFile);
                XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Item");
                foreach (XmlNode node in nodeList)
                {
                    String strList = node.Attributes["Value"].Value;
                    // Each Value must split into at least two fields. With "a###b###c", both the
                    // key and the value are "b", and the map entry holds all three fields.
                    string[] dataString = Regex.Split(strList, "###");
                    string key = dataString[1];
                    string value = dataString[1];
                    // A repeated key makes Add throw, and so does a missing attribute or a short
                    // field list. The catch then returns null and leaves both fields unchanged.
                    dicListHoaDonTmp.Add(key, value);
                    dicListHoaDon.Add(key, dataString);
                }

                // Both fields are replaced only after every item has loaded, so a failed load
                // never leaves half-filled data.
                invoiceCategoryMap = dicListHoaDon;
                dicDMHoaDonTmp = dicListHoaDonTmp;

                return dicListHoaDonTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// For actionType 2, clears and locks the two flags in row 14 of sheet 0. For actionType 1,
        /// sets B, clears G, unlocks both and links the 3_12 template on sheet 1. Other values
        /// change nothing.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                int columnB = HTKKFile.ColumnLettersToIndex("B");
                int columnG = HTKKFile.ColumnLettersToIndex("G");
                int row2 = 14;

                if (actionType == 2)
                {
                    winFpSpread.Sheets[0].Cells[row2 - 1, columnB - 1].Value = false;
                    winFpSpread.Sheets[0].Cells[row2 - 1, columnG - 1].Value = false;
                    winFpSpread.Sheets[0].Cells[row2 - 1, columnB - 1].Locked = true;
                    winFpSpread.Sheets[0].Cells[row2 - 1, columnG - 1].Locked = true;
                }
                else if (actionType == 1)
                {
                    winFpSpread.Sheets[0].Cells[row2 - 1, columnG - 1].Value = false;
                    winFpSpread.Sheets[0].Cells[row2 - 1, columnB - 1].Value = true;
                    winFpSpread.Sheets[0].Cells[row2 - 1, columnB - 1].Locked = false;
                    winFpSpread.Sheets[0].Cells[row2 - 1, columnG - 1].Locked = false;
                    // The link path is the template's folder up to and including the last
                    // backslash, plus a fixed file name. Without a backslash, LastIndexOf gives -1
                    // and only the bare file name remains.
                    int pos = ToKhaiInfo.InterfaceTemplateExcel.LastIndexOf('\\');
                    string strPath = ToKhaiInfo.InterfaceTemplateExcel.Substring(0, pos + 1);
                    strPath = strPath + "Bangke_BC26_Mau_3_12.xls";
                    // The link is placed at row index 2 of sheet 1 and carries the label shown to
                    // the user.
                    GeneralFunctions.InsertHyperLink(winFpSpread.Sheets[1], 2, HTKKFile.ColumnLettersToIndex("B"), "Mẫu tải bảng kê", strPath);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a failed refresh leaves the sheet partly updated and
                // does not reach the caller.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void SheetTabClick(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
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
        /// Mirrors Refresh_1 with the flags reversed: for actionType 1, G is set, B is cleared and
        /// the 3_10 template is linked on sheet 2. Unlike Refresh_1, it never unlocks the flags.
        /// </summary>
        public void Refresh_2(FpSpread winFpSpread, int actionType, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                int columnB = HTKKFile.ColumnLettersToIndex("B");
                int columnG = HTKKFile.ColumnLettersToIndex("G");
                int row2 = 14;

                // actionType 2 clears both flags, and the lock below then applies to them as well.
                if (actionType == 2)
                {
                    winFpSpread.Sheets[0].Cells[row2 - 1, columnG - 1].Value = false;
                    winFpSpread.Sheets[0].Cells[row2 - 1, columnB - 1].Value = false;
                }
                else if (actionType == 1)
                {
                    winFpSpread.Sheets[0].Cells[row2 - 1, columnG - 1].Value = true;
                    winFpSpread.Sheets[0].Cells[row2 - 1, columnB - 1].Value = false;
                    int pos = ToKhaiInfo.InterfaceTemplateExcel.LastIndexOf('\\');
                    string strPath = ToKhaiInfo.InterfaceTemplateExcel.Substring(0, pos + 1);
                    strPath = strPath + "Bangke_BC26_Mau_3_10.xls";
                    GeneralFunctions.InsertHyperLink(winFpSpread.Sheets[2], 2, HTKKFile.ColumnLettersToIndex("B"), "Mẫu tải bảng kê", strPath);
                }
                // The flags are locked for every actionType, including values that change nothing
                // above.
                winFpSpread.Sheets[0].Cells[row2 - 1, columnB - 1].Locked = true;
                winFpSpread.Sheets[0].Cells[row2 - 1, columnG - 1].Locked = true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

    }

}
