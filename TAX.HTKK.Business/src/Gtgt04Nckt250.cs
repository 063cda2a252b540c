using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using System.IO;

using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// The class keeps no fields, so each method acts only on the spreadsheet and info objects
    /// passed to it.
    /// </summary>
    public class Gtgt04Nckt250
    {
        #region [AutoBindData]
        /// <summary>
        /// Sheet indexes are zero-based and ColumnLettersToIndex is used with "- 1", so Cells[45,
        /// index of Z − 1] is cell Z46 and Cells[4, index of K − 1] is K5. Nothing changes unless
        /// PeriodInfo.Nam converts to 2021 or later. Any exception is logged and not rethrown, so
        /// cells set before it stay as they were set.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) >= 2021)
                {
                    if (PeriodInfo.ThuHo.Equals("TH"))
                    {
                        // In the "TH" branch the K5 checkbox is ticked, and Q43 and Q45 are forced
                        // to "0" and locked so they cannot be edited.
                        sView.Cells[4, HTKKFile.ColumnLettersToIndex("K") - 1].Value = true;
                        sView.Cells[42, HTKKFile.ColumnLettersToIndex("Q") - 1].Value = "0";
                        sView.Cells[42, HTKKFile.ColumnLettersToIndex("Q") - 1].Locked = true;

                        sView.Cells[44, HTKKFile.ColumnLettersToIndex("Q") - 1].Value = "0";
                        sView.Cells[44, HTKKFile.ColumnLettersToIndex("Q") - 1].Locked = true;

                        // Z46 gets ten percent of Q46, rounded to a whole number: Q46 = 12,346
                        // gives 1,234.6, which rounds to 1,235. This branch sets the formula
                        // whether or not the appendix exists.
                        sView.Cells[45, HTKKFile.ColumnLettersToIndex("V") - 1].Text = "10%";
                        sView.Cells[45, HTKKFile.ColumnLettersToIndex("Z") - 1].Formula = "ROUND(Q46*10/100,0)";
                        sView.Cells[45, HTKKFile.ColumnLettersToIndex("X") - 1].Text = "[29]=[28]x10%";
                    }
                    else
                    {
                        // Otherwise K5 gets a new checkbox cell type and is cleared, and Q43 and
                        // Q45 are unlocked, which undoes the locks the "TH" branch sets.
                        CheckBoxCellType checkB = new CheckBoxCellType();
                        sView.Cells[4, HTKKFile.ColumnLettersToIndex("K") - 1].CellType = checkB;
                        sView.Cells[4, HTKKFile.ColumnLettersToIndex("K") - 1].Value = false;

                        sView.Cells[42, HTKKFile.ColumnLettersToIndex("Q") - 1].Locked = false;
                        sView.Cells[44, HTKKFile.ColumnLettersToIndex("Q") - 1].Locked = false;

                        sView.Cells[45, HTKKFile.ColumnLettersToIndex("V") - 1].Text = "2%";
                        // Z46 gets its formula here only when there is no appendix. With an
                        // appendix, Z46 is left unlocked for entry, and CellChange_0 sets
                        // the formula when Q46 changes.
                        if (ToKhaiInfo.SheetInfos[1] == null)
                        {
                            sView.Cells[45, HTKKFile.ColumnLettersToIndex("Z") - 1].Formula = "ROUND(Q46*2/100,0)";
                        }
                        sView.Cells[45, HTKKFile.ColumnLettersToIndex("X") - 1].Text = "[29]=[28]x2%";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Locks Z43 to Z46 on the control's first sheet when there is no appendix and unlocks them
        /// when there is one. This matches CellChange_0, which writes formulas into those Z cells
        /// only when an appendix exists. The method reaches the first sheet through
        /// sView.FpSpread.Sheets[0], whichever sheet sView itself is. Exceptions are logged and not
        /// rethrown.
        /// </summary>
        public void AutoBindData_1(SheetView sView, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                HTKKCMCSheetInfo bangPBXPkhau = ToKhaiInfo.SheetInfos[1];
                if (bangPBXPkhau != null)
                {
                    sView.FpSpread.Sheets[0].Cells[42, HTKKFile.ColumnLettersToIndex("Z") - 1].Locked = false;
                    sView.FpSpread.Sheets[0].Cells[43, HTKKFile.ColumnLettersToIndex("Z") - 1].Locked = false;
                    sView.FpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("Z") - 1].Locked = false;
                    sView.FpSpread.Sheets[0].Cells[45, HTKKFile.ColumnLettersToIndex("Z") - 1].Locked = false;
                }
                else
                {
                    sView.FpSpread.Sheets[0].Cells[42, HTKKFile.ColumnLettersToIndex("Z") - 1].Locked = true;
                    sView.FpSpread.Sheets[0].Cells[43, HTKKFile.ColumnLettersToIndex("Z") - 1].Locked = true;
                    sView.FpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("Z") - 1].Locked = true;
                    sView.FpSpread.Sheets[0].Cells[45, HTKKFile.ColumnLettersToIndex("Z") - 1].Locked = true;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region [Validate]
        /// <summary>
        /// Tab colours per levelWarning entry: 2 gives pink. 1 gives yellow, but only when the tab
        /// is currently white, so an earlier pink or yellow is kept. Any other value
        /// gives white. Validate_1 runs first, and it can add pink to tabs 0 and 1 on
        /// its own.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Validate_1 must run before the colouring loop, because the loop then sets the final
            // colour of each tab listed in levelWarning. A tab whose entry is neither 1 nor 2
            // turns white even if Validate_1 made it pink. For example, with levelWarning = {0:
            // 0}, tab 0 ends white after a mismatch on Z43. Tabs with no entry keep whatever
            // colour Validate_1 left.
            try
            {
                bool valid = true;
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
               
                foreach (KeyValuePair<int, int> pair in levelWarning)
                {
                    int numberTabstrip = pair.Key;
                    int therror = pair.Value;
                    if (therror == 2)
                        winFpSpread.TabStrip[numberTabstrip].BackColor = System.Drawing.Color.Pink;
                    else if (therror == 1 && winFpSpread.TabStrip[numberTabstrip].BackColor == System.Drawing.Color.White)
                        winFpSpread.TabStrip[numberTabstrip].BackColor = System.Drawing.Color.Yellow;
                    else if (therror != 1)
                        winFpSpread.TabStrip[numberTabstrip].BackColor = System.Drawing.Color.White;
                }
                // valid is never changed, so every normal return gives true, and failures reach
                // the caller as the exception rethrown after logging.
                return valid;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks appendix rows for required values and checks Z43 to Z46 on the main sheet against
        /// sums of appendix column G. Failing cells turn pink, with message texts looked up by id.
        /// When there is no appendix, the only step is clearing the mark on Z47 (row index 46).
        /// Errors are logged and rethrown to the caller.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView chitieu = winFpSpread.Sheets[0];
                SheetView pbkhu = winFpSpread.Sheets[1];
                HTKKFile.RemoveValidateBackGround(chitieu, 46, HTKKFile.ColumnLettersToIndex("Z") - 1);
                if (ToKhaiInfo.SheetInfos[1] != null)
                {
                    int levelColumnB = 0;
                    // levelColumnB starts from the caller's entry for tab 1, or 0 when there is
                    // none, and the checks below only ever raise it to 2. It is not written back
                    // into levelWarning.
                    levelWarning.TryGetValue(1, out levelColumnB);

                    int tenCotKhach = HTKKFile.ColumnLettersToIndex("C") - 1;
                    int giaMua = HTKKFile.ColumnLettersToIndex("D") - 1;
                    int thue = HTKKFile.ColumnLettersToIndex("E") - 1;
                    int giatriTSuat = HTKKFile.ColumnLettersToIndex("G") - 1;
                    int loaiHDon = HTKKFile.ColumnLettersToIndex("I") - 1;

                    HTKKCMCSheetInfo infomationOfSheet = ToKhaiInfo.SheetInfos[1];
                    List<HTKKCMCTableInfo> tables = infomationOfSheet.Tables;
                    string enterIsNull = HTKKFile.GetMessage(pbkhu, GeneralFunctions.ArrayCellId("E_20"));
                    string ketquavalidate26 = HTKKFile.GetMessage(pbkhu, GeneralFunctions.ArrayCellId("E_26"));
                    string ketquavalidate27 = HTKKFile.GetMessage(pbkhu, GeneralFunctions.ArrayCellId("E_27"));
                    string ketquavalidate28 = HTKKFile.GetMessage(pbkhu, GeneralFunctions.ArrayCellId("E_28"));
                    string ketquavalidate29 = HTKKFile.GetMessage(pbkhu, GeneralFunctions.ArrayCellId("E_29"));
                    int vitriBatDau = 0;
                    double tong8 = 0, tong10 = 0, tong5 = 0, tong0 = 0;
                    for (int iTable = 0; iTable < tables.Count; iTable++)
                    {
                        // Subtracting 1 turns DataLocationTemplateRowStart into a zero-based row
                        // index, and each entry of RowsValues maps to the next sheet row from
                        // there.
                        vitriBatDau = tables[iTable].Location.DataLocationTemplateRowStart - 1;
                        HTKKCMCRowInfo infomationOfRow = tables[iTable].RowsInfo;
                        List<HTKKCMCRowValue> dataOfRow = tables[iTable].RowsValues;
                        // The four sums restart at each table, so the checks after the loop use
                        // only the last table's totals. When there are no tables, all four stay 0.
                        tong8 = 0;
                        tong10 = 0;
                        tong5 = 0;
                        tong0 = 0;
                        for (int iRow = 0; iRow < dataOfRow.Count; iRow++)
                        {
                            // Marks left on columns C, D and E by an earlier run are cleared
                            // first, so a row that has since been corrected loses its pink.
                            HTKKFile.RemoveValidate(pbkhu, vitriBatDau + iRow, tenCotKhach, false);
                            HTKKFile.RemoveValidate(pbkhu, vitriBatDau + iRow, giaMua, false);
                            HTKKFile.RemoveValidate(pbkhu, vitriBatDau + iRow, thue, false);

                            string tenNguoiBan = pbkhu.Cells[vitriBatDau + iRow, tenCotKhach].Text;
                            double giaNguoiBan = ConvertHelpers.ConvertToDouble(pbkhu.Cells[vitriBatDau + iRow, giaMua].Value);
                            string maThueSuat = pbkhu.Cells[vitriBatDau + iRow, thue].Text;
                            string hinhThucHoaDon = pbkhu.Cells[vitriBatDau + iRow, loaiHDon].Text;
                            string tsuat = Convert.ToString(pbkhu.Cells[vitriBatDau + iRow, giatriTSuat].Value);

                            // Each row's column G value is added to one sum, chosen by the code in
                            // column I: "1" adds to tong8, "2" to tong10, "3" to tong5 and "5" to
                            // tong0. Any other code, including an empty one, adds to none of them.
                            if (hinhThucHoaDon == "1")
                            {
                                tong8 += ConvertHelpers.ConvertToDouble(tsuat);
                            }
                            else if (hinhThucHoaDon == "2")
                            {
                                tong10 += ConvertHelpers.ConvertToDouble(tsuat);
                            }
                            else if (hinhThucHoaDon == "3")
                            {
                                tong5 += ConvertHelpers.ConvertToDouble(tsuat);
                            }
                            else if (hinhThucHoaDon == "5")
                            {
                                tong0 += ConvertHelpers.ConvertToDouble(tsuat);
                            }

                            if (string.IsNullOrEmpty(tenNguoiBan))
                            {
                                HTKKFile.SetNodeBackGroundPink(pbkhu, vitriBatDau + iRow, tenCotKhach, enterIsNull, 0);
                                levelColumnB = 2;

                            }
                            if (giaNguoiBan == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(pbkhu, vitriBatDau + iRow, giaMua, enterIsNull, 0);
                                levelColumnB = 2;

                            }
                            if (string.IsNullOrEmpty(hinhThucHoaDon))
                            {
                                HTKKFile.SetNodeBackGroundPink(pbkhu, vitriBatDau + iRow, thue, enterIsNull, 0);
                                levelColumnB = 2;

                            }
                        }
                    }
                    List<HTKKCMCCellInfo> danhsachCot = ToKhaiInfo.SheetInfos[1].StaticCells;
                    // Each Z cell on rows 43 to 46 is read together with the AJ cell on the same
                    // row. Marks on the Z cells are cleared before the comparisons, so only
                    // current mismatches stay pink.
                    double checkTSOne8 = ConvertHelpers.ConvertToDouble(chitieu.Cells[42, HTKKFile.ColumnLettersToIndex("Z") - 1].Value);
                    double checkTSOne82 = ConvertHelpers.ConvertToDouble(chitieu.Cells[42, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value);
                    double checkT3One10 = ConvertHelpers.ConvertToDouble(chitieu.Cells[43, HTKKFile.ColumnLettersToIndex("Z") - 1].Value);
                    double checkT3One102 = ConvertHelpers.ConvertToDouble(chitieu.Cells[43, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value);
                    double checkTSThree5 = ConvertHelpers.ConvertToDouble(chitieu.Cells[44, HTKKFile.ColumnLettersToIndex("Z") - 1].Value);
                    double checkTSThree52 = ConvertHelpers.ConvertToDouble(chitieu.Cells[44, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value);
                    double checkTSTwo0 = ConvertHelpers.ConvertToDouble(chitieu.Cells[45, HTKKFile.ColumnLettersToIndex("Z") - 1].Value);
                    double checkTSTwo02 = ConvertHelpers.ConvertToDouble(chitieu.Cells[45, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value);

                    HTKKFile.RemoveValidateBackGround(chitieu, 42, HTKKFile.ColumnLettersToIndex("Z") - 1);
                    HTKKFile.RemoveValidateBackGround(chitieu, 43, HTKKFile.ColumnLettersToIndex("Z") - 1);
                    HTKKFile.RemoveValidateBackGround(chitieu, 44, HTKKFile.ColumnLettersToIndex("Z") - 1);
                    HTKKFile.RemoveValidateBackGround(chitieu, 45, HTKKFile.ColumnLettersToIndex("Z") - 1);

                    // Each Z value must equal its AJ value minus one sum, compared as exact
                    // doubles: row 43 uses tong8, row 44 tong0, row 45 tong5 and row 46 tong10.
                    // For example, AJ46 = 1,000 and tong10 = 300 require Z46 = 700. Any other
                    // value marks Z46 with the E_29 text and turns tab 0 pink.
                    if (checkTSOne8 != checkTSOne82 - tong8)
                    {
                        HTKKFile.SetNodeBackGroundPink(chitieu, 42, HTKKFile.ColumnLettersToIndex("Z") - 1, ketquavalidate26, 0);
                        winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                    }
                    if (checkT3One10 != checkT3One102 - tong0)
                    {
                        HTKKFile.SetNodeBackGroundPink(chitieu, 43, HTKKFile.ColumnLettersToIndex("Z") - 1, ketquavalidate27, 0);
                        winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                    }
                    if (checkTSThree5 != checkTSThree52 - tong5)
                    {
                        HTKKFile.SetNodeBackGroundPink(chitieu, 44, HTKKFile.ColumnLettersToIndex("Z") - 1, ketquavalidate28, 0);
                        winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                    }

                    if (checkTSTwo0 != checkTSTwo02 - tong10)
                    {
                        HTKKFile.SetNodeBackGroundPink(chitieu, 45, HTKKFile.ColumnLettersToIndex("Z") - 1, ketquavalidate29, 0);
                        winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                    }

                    // Tab 1 is coloured from levelColumnB alone. Yellow is reachable only when
                    // levelWarning already held 1 for tab 1, because the checks above only ever
                    // set 2.
                    if (levelColumnB == 2)
                    {
                        winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                    }
                    else if (levelColumnB == 1)
                    {
                        winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                    }
                    else
                    {
                        winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region [Custom]
        /// <summary>
        /// Returns the current year from the local system clock.
        /// </summary>
        public int GetDefaultYear()
        {
            return DateTime.Now.Year;
        }
        #endregion

        #region [CellChange]
        /// <summary>
        /// iRow and iCol are compared without the "- 1" used elsewhere, so here they are one-based.
        /// An edit to Q44 arrives as iRow 44 with the index of Q, and the formula is written at row
        /// index 43, which is Z44. Without an appendix no formula is set. Exceptions are logged and
        /// not rethrown.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView chitieu = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo bangPBXPkhau = ToKhaiInfo.SheetInfos[1];
                if (bangPBXPkhau != null)
                {
                    int col1T30T31 = HTKKFile.ColumnLettersToIndex("Q");
                    int col2T30T31 = HTKKFile.ColumnLettersToIndex("Z");
                    if (iCol == col1T30T31 && iRow == 43)
                    {
                        // Z43 becomes one percent of Q43, rounded to a whole number.
                        chitieu.Cells[(int)iRow - 1, col2T30T31 - 1].Formula = "ROUND(Q43*1/100,0)"; 
                    }

                    if (iCol == col1T30T31 && iRow == 44)
                    {
                        // Z44 becomes five percent of Q44: Q44 = 2,000 gives ROUND(100,0) = 100.
                        chitieu.Cells[(int)iRow - 1, col2T30T31 - 1].Formula = "ROUND(Q44*5/100,0)";
                    }

                    if (iCol == col1T30T31 && iRow == 45)
                    {
                        chitieu.Cells[(int)iRow - 1, col2T30T31 - 1].Formula = "ROUND(Q45*3/100,0)";
                    }

                    if (iCol == col1T30T31 && iRow == 46)
                    {
                        // The 2% here matches the formula that AutoBindData_0 sets for the
                        // branch that is not "TH".
                        chitieu.Cells[(int)iRow - 1, col2T30T31 - 1].Formula = "ROUND(Q46*2/100,0)";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView chitieu = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo ctc = ToKhaiInfo.SheetInfos[0];
                HTKKCMCSheetInfo pbkhu = ToKhaiInfo.SheetInfos[1];
                SheetView pbkhuSheetView = winFpSpread.Sheets[1];
                if (pbkhu != null)
                {
                    List<HTKKCMCTableInfo> tables = pbkhu.Tables;
                    int tenCotKhach = HTKKFile.ColumnLettersToIndex("C") - 1;
                    int giaMua = HTKKFile.ColumnLettersToIndex("D") - 1;
                    int thue = HTKKFile.ColumnLettersToIndex("E") - 1;
                    int loaiHDon = HTKKFile.ColumnLettersToIndex("I") - 1;
                    int vitriBatDau = 0;
                    for (int iTable = 0; iTable < tables.Count; iTable++)
                    {
                        vitriBatDau = tables[iTable].Location.DataLocationTemplateRowStart - 1;
                        HTKKCMCRowInfo infomationOfRow = tables[iTable].RowsInfo;
                        List<HTKKCMCRowValue> dataOfRow = tables[iTable].RowsValues;
                        for (int iRow = 0; iRow < dataOfRow.Count; iRow++)
                        {
                            string tenNguoiBan = pbkhuSheetView.Cells[vitriBatDau + iRow, tenCotKhach].Text;
                            string maThueSuat = pbkhuSheetView.Cells[vitriBatDau + iRow, loaiHDon].Text;
                            // getTenThueSuat reads the catalog file once for each row. A code with
                            // no catalog match writes an empty string into column E.
                            pbkhuSheetView.Cells[vitriBatDau + iRow, thue].Text = getTenThueSuat(maThueSuat);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Loads the XML catalog file from the HTKKConfig.INTERFACE_INI folder and scans its Item
        /// elements in document order. Each Value attribute is split on "###", and entries with
        /// fewer than two parts are skipped. The first entry whose first part equals maThueSuat
        /// returns its second part, so "A###B" maps code "A" to "B". With no match the result is
        /// "". A missing file, or an Item without a Value attribute, throws to the caller.
        /// </summary>
        private string getTenThueSuat(string maThueSuat)
        {
            string name = "";
            XmlDataDocument xD = new XmlDataDocument();
            // A null XmlResolver stops the loader from fetching external resources such as DTDs or
            // external entities.
            xD.XmlResolver = null;
            // The using block closes the file stream once loading ends, even if Load throws.
            using (FileStream fs = new FileStream(HTKKConfig.INTERFACE_INI + @"\DM_thue_suat_GTGT.xml", FileMode.Open, FileAccess.Read))
                xD.Load(fs);
            XmlNodeList nodeList = xD.GetElementsByTagName("Item");
            Dictionary<string, string> catalog = new Dictionary<string, string>();
            foreach (XmlNode node in nodeList)
            {
                string key = node.Attributes["Value"].Value;
                // "#" has no special meaning in a regular expression, so the split is on the
                // literal three-character text.
                string[] subs = System.Text.RegularExpressions.Regex.Split(key, "###");
                if (subs.Length < 2)
                {
                    continue;
                }
                else
                {
                    if (maThueSuat == subs[0])
                    {
                        name = subs[1];
                        break;
                    }
                }
            }
            return name;
        }
        #endregion

        #region [PreBindData]
        /// <summary>
        /// Sets the same lock rule as AutoBindData_1, before data is bound. It uses
        /// the first sheet of the control given here rather than going through a SheetView.
        /// </summary>
        public void PreBindData(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Exceptions are logged and not rethrown, so the caller sees no failure.
                HTKKCMCSheetInfo bangPBXPkhau = ToKhaiInfo.SheetInfos[1];
                SheetView chitieu = winFpSpread.Sheets[0];
                if (bangPBXPkhau != null)
                {
                    chitieu.Cells[42, HTKKFile.ColumnLettersToIndex("Z") - 1].Locked = false;
                    chitieu.Cells[43, HTKKFile.ColumnLettersToIndex("Z") - 1].Locked = false;
                    chitieu.Cells[44, HTKKFile.ColumnLettersToIndex("Z") - 1].Locked = false;
                    chitieu.Cells[45, HTKKFile.ColumnLettersToIndex("Z") - 1].Locked = false;
                }
                else
                {
                    chitieu.Cells[42, HTKKFile.ColumnLettersToIndex("Z") - 1].Locked = true;
                    chitieu.Cells[43, HTKKFile.ColumnLettersToIndex("Z") - 1].Locked = true;
                    chitieu.Cells[44, HTKKFile.ColumnLettersToIndex("Z") - 1].Locked = true;
                    chitieu.Cells[45, HTKKFile.ColumnLettersToIndex("Z") - 1].Locked = true;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
