/*
 * Drives a FarPoint spreadsheet form with at least four sheets plus a last sheet that is only read
 * for column-E text. The export hooks rewrite ngayLap date nodes in the XML into year-month-day
 * order. The setup, bind and cell-change handlers lock, grey or give formulas to cells on sheets 0
 * and 1. A click on a sheet's flag cell runs getSoKyTruoc, which finds older data files through
 * getPathDataFileOld and copies their values into comparison columns. The Validate methods call
 * checkSoNamTruoc to mark cells that differ from those columns. Tab colours White, Yellow and Pink
 * are the shared state these methods read and overwrite.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Linq;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;
using System.IO;
using System.Reflection;
using System.Drawing;
using FarPoint.Win.Spread.CellType;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// The shown methods change no field of this class. Each one works on the FpSpread, sheet info
    /// and period objects passed to it. CellChange_0 is static, so it can be called without an
    /// instance.
    /// </summary>
    public class FinancialStatementTt200Form
    {
        private int rowBeginLT = 53;
        private int rowEndLT = 171;
        private int rowBeginKLT = 172;
        private int rowEndKLT = 249;

        private int rowBeginLTExp = 54;
        private int rowEndLTExp = 171;
        private int rowBeginKLTExp = 172;
        private int rowEndKLTExp = 249;

        private HTKKCMCToKhaiInfo tKhaiInfoOld = new HTKKCMCToKhaiInfo();

        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Edits the XML in place, so the caller's document carries the new date text. The node is
        /// looked up relative to xmlNode, and when it is absent nothing changes. Any error is
        /// logged under this method's name and rethrown.
        /// </summary>
        public void ExportXML_1(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                XmlNode ngayLapNode = xmlNode.SelectSingleNode("PL_KQHDSXKD/PhanKy/ngayLap");
                if (ngayLapNode != null)
                {
                    string ngayLap = ngayLapNode.InnerText;
                    if (ngayLap.Length >= 8)
                    {
                        // Text shorter than 8 characters is left unchanged. Only the first ngayLap
                        // under PL_KQHDSXKD/PhanKy is rewritten: a day/month/year text is split on
                        // '/', other text is read as ddMMyyyy by fixed positions.
                        string[] parts = ngayLap.Split('/');
                        // Worked cases: "7/3/yyyy" splits into three parts and becomes
                        // "yyyy-03-07", because day and month are padded to two digits while the
                        // year part is copied as it stands. "0703yyyy" has no '/' and is cut at
                        // positions 4–7, 2–3 and 0–1, which also gives "yyyy-03-07".
                        ngayLapNode.InnerText = parts.Length == 3 ? parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0') :
                            ngayLap.Substring(4, 4) + "-" +
                            ngayLap.Substring(2, 2) + "-" +
                            ngayLap.Substring(0, 2);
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
        /// Same rewrite as ExportXML_1, but for the ngayLap node under PL_LCTTTT/PhanKy. When that
        /// node is absent, the XML is left as it was.
        /// </summary>
        public void ExportXML_2(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                XmlNode ngayLapNode = xmlNode.SelectSingleNode("PL_LCTTTT/PhanKy/ngayLap");
                if (ngayLapNode != null)
                {
                    string ngayLap = ngayLapNode.InnerText;
                    if (ngayLap.Length >= 8)
                    {
                        string[] parts = ngayLap.Split('/');
                        // For "12/5/yyyy" the result is "yyyy-05-12": only the month needs padding
                        // here.
                        ngayLapNode.InnerText = parts.Length == 3 ? parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0') :
                            ngayLap.Substring(4, 4) + "-" +
                            ngayLap.Substring(2, 2) + "-" +
                            ngayLap.Substring(0, 2);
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
        /// Same rewrite as ExportXML_1, but for the ngayLap node under PL_LCTTGT/PhanKy. Errors are
        /// logged and rethrown to the caller.
        /// </summary>
        public void ExportXML_3(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                XmlNode ngayLapNode = xmlNode.SelectSingleNode("PL_LCTTGT/PhanKy/ngayLap");
                if (ngayLapNode != null)
                {
                    string ngayLap = ngayLapNode.InnerText;
                    if (ngayLap.Length >= 8)
                    {
                        string[] parts = ngayLap.Split('/');
                        // For "1/11/yyyy" the result is "yyyy-11-01": the day is padded and the
                        // month is already two digits.
                        ngayLapNode.InnerText = parts.Length == 3 ? parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0') :
                            ngayLap.Substring(4, 4) + "-" +
                            ngayLap.Substring(2, 2) + "-" +
                            ngayLap.Substring(0, 2);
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
        /// Adjusts the export spread before output. The loop pairs sheet i with sheetInfos[i] for
        /// every sheet except the last, so sheetInfos needs at least Count - 1 entries; otherwise
        /// the indexer throws and the error is logged and rethrown. Only sheet 0 is changed, and
        /// only when DonViTinhMa equals "VND" exactly. Any other unit leaves every sheet as loaded.
        /// </summary>
        public void SetFPSpreadExp(FpSpread winFpExp, List<HTKKCMCSheetInfo> sheetInfos, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKHeaderInfo HTKKHeaderInfo)
        {
            try
            {
                for (int i = 0; i < winFpExp.Sheets.Count - 1; i++)
                {
                    SheetView spreadSheet = winFpExp.Sheets[i];
                    HTKKCMCSheetInfo sheetInfo = sheetInfos[i];
                    if (i == 0)
                    {
                        if (PeriodInfo.DonViTinhMa == "VND")
                        {
                            // Row index 37 is the 38th spreadsheet row. ColumnLettersToIndex is
                            // treated as one-based throughout this class, so 1 is subtracted
                            // before indexing Cells; for "L" (12) that gives index 11. L38 and O38
                            // are emptied before O38 is greyed.
                            spreadSheet.Cells[37, HTKKFile.ColumnLettersToIndex("L") - 1].Text = "";

                            spreadSheet.Cells[37, HTKKFile.ColumnLettersToIndex("O") - 1].Text = "";
                            // Fore and back colours are the same light grey (240, 240, 240), so
                            // any text later put in O38 would not show against its background. The
                            // raised grey borders on O through R make the four cells look like one
                            // greyed block. Locking O38 stops the user from editing it.
                            Color grayColor = new Color();
                            grayColor = Color.FromArgb(240, 240, 240);
                            spreadSheet.Cells[37, HTKKFile.ColumnLettersToIndex("O") - 1].BackColor = grayColor;
                            spreadSheet.Cells[37, HTKKFile.ColumnLettersToIndex("O") - 1].ForeColor = grayColor;
                            spreadSheet.Cells[37, HTKKFile.ColumnLettersToIndex("O") - 1].Border = new FarPoint.Win.BevelBorder(FarPoint.Win.BevelBorderType.Raised, grayColor, grayColor);
                            spreadSheet.Cells[37, HTKKFile.ColumnLettersToIndex("P") - 1].Border = new FarPoint.Win.BevelBorder(FarPoint.Win.BevelBorderType.Raised, grayColor, grayColor);
                            spreadSheet.Cells[37, HTKKFile.ColumnLettersToIndex("Q") - 1].Border = new FarPoint.Win.BevelBorder(FarPoint.Win.BevelBorderType.Raised, grayColor, grayColor);
                            spreadSheet.Cells[37, HTKKFile.ColumnLettersToIndex("R") - 1].Border = new FarPoint.Win.BevelBorder(FarPoint.Win.BevelBorderType.Raised, grayColor, grayColor);
                            spreadSheet.Cells[37, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                        }
                    }
                }
                // Sheet 0 is made active after the loop, whichever sheet was active before.
                winFpExp.ActiveSheetIndex = 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Runs on sheet 0 when data is bound. The row numbers 152 and 153 are spreadsheet rows, so
        /// indexes 151 and 152 are read, and indexRows[0] - 2 is index 150, the cell R151 just
        /// above them. When R152 + R153 is 0, R151 is unlocked so the user can type into it. A
        /// nonzero sum leaves its Locked state as it was; CellChange_0 locks it and gives it a
        /// formula. SheetInfos needs an entry at 0.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                    HTKKCMCTTinChungInfo TTinChung,
                                    HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                SheetView ShView = winFpSpread.Sheets[0];
                int col_R = HTKKFile.ColumnLettersToIndex("R") - 1;
                int col_W = HTKKFile.ColumnLettersToIndex("W") - 1;
                int[] indexRows = new int[] { 152, 153 };
                double value152 = 0;
                double value153 = 0;
                // The cell values are converted with ConvertToDouble, so an empty cell counts as 0.
                value152 = ConvertHelpers.ConvertToDouble(ShView.Cells[indexRows[0] - 1, col_R].Value);
                value153 = ConvertHelpers.ConvertToDouble(ShView.Cells[indexRows[1] - 1, col_R].Value);
                // The test is on the sum, not on each cell. R152 = 5 and R153 = -5 also count as 0
                // and unlock R151, while R152 = 5 and R153 = 0 do not.
                if (value152 + value153 == 0)
                {
                    ShView.Cells[indexRows[0] - 2, col_R].Locked = false;
                }

                // Same test for column W: W152 and W153 decide whether W151 is unlocked.
                double value152W = 0;
                double value153W = 0;
                value152W = ConvertHelpers.ConvertToDouble(ShView.Cells[indexRows[0] - 1, col_W].Value);
                value153W = ConvertHelpers.ConvertToDouble(ShView.Cells[indexRows[1] - 1, col_W].Value);
                if (value152W + value153W == 0)
                {
                    ShView.Cells[indexRows[0] - 2, col_W].Locked = false;
                }

                // ArrayCellId yields the zero-based column and row of D52. Both are raised by 1
                // for GetValueCustom, which checkSoNamTruoc also calls with a one-based row first
                // and a one-based column second.
                int[] IndexPositions = GeneralFunctions.ArrayCellId("D_52"); // Lấy vị trí [latter, number]
                string value = GeneralFunctions.GetValueCustom(ShView, IndexPositions[1] + 1, IndexPositions[0] + 1, "2");
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reads cell B17 on sheet 1, the cell that Validate_1 and ButtonClick_1 convert to a
        /// true/false flag. The form needs at least two sheets and two sheet info entries; an index
        /// past the end throws and is logged and rethrown.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                    HTKKCMCTTinChungInfo TTinChung,
                                    HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                SheetView ShView = winFpSpread.Sheets[1];
                int[] IndexPositions = GeneralFunctions.ArrayCellId("B_17"); // Lấy vị trí [latter, number]
                string value = GeneralFunctions.GetValueCustom(ShView, IndexPositions[1] + 1, IndexPositions[0] + 1, "2");
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reads cell C38 on sheet 2, the cell that Validate_2 and ButtonClick_2 convert to a
        /// true/false flag. The form needs at least three sheets and three sheet info entries.
        /// </summary>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                    HTKKCMCTTinChungInfo TTinChung,
                                    HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                SheetView ShView = winFpSpread.Sheets[2];
                int[] IndexPositions = GeneralFunctions.ArrayCellId("C_38"); // Lấy vị trí [latter, number]
                string value = GeneralFunctions.GetValueCustom(ShView, IndexPositions[1] + 1, IndexPositions[0] + 1, "2");
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reads cell C42 on sheet 3, the cell that Validate_3 and ButtonClick_3 convert to a
        /// true/false flag. The form needs at least four sheets and four sheet info entries.
        /// </summary>
        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                    HTKKCMCTTinChungInfo TTinChung,
                                    HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[3];
                SheetView ShView = winFpSpread.Sheets[3];
                int[] IndexPositions = GeneralFunctions.ArrayCellId("C_42"); // Lấy vị trí [latter, number]
                string value = GeneralFunctions.GetValueCustom(ShView, IndexPositions[1] + 1, IndexPositions[0] + 1, "2");
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Runs the sheet checks and then settles the tab colours. Validate_0 always runs.
        /// Validate_1 to Validate_3 run only when the matching SheetInfos entry is non-null, and
        /// each may recolour its tab through checkSoNamTruoc. When sheets 2 and 3 are both visible,
        /// both tabs are set to Pink after those checks and message "0395" is shown, so a White
        /// reset made by the checks cannot clear that Pink. levelWarning, keyed by sheet index, is
        /// applied last.
        /// </summary>
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                    HTKKCMCTTinChungInfo TTinChung,
                                    HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[1] != null)
                    Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[2] != null)
                    Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[3] != null)
                    Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (winFpSpread.Sheets[2].Visible && winFpSpread.Sheets[3].Visible)
                {
                    winFpSpread.TabStrip[2].BackColor = Color.Pink;
                    winFpSpread.TabStrip[3].BackColor = Color.Pink;
                    frmMessage frmMessage = new frmMessage("0395", "3", "1", "Thông báo");
                    frmMessage.ShowDialog();
                }

                int sheetIdx;
                int levelDiff;
                // Each entry maps a tab index to a level. Level 2 turns the tab Pink. Level 1
                // turns it Yellow only when it is White. Level 0 resets it to White, even from
                // Pink. Traced: level 1 on a Pink tab matches no branch and the tab stays Pink;
                // level 1 on a Yellow tab is skipped by continue. Any level other than 0, 1 or 2
                // leaves the tab unchanged.
                foreach (var item in levelWarning)
                {
                    sheetIdx = item.Key;
                    levelDiff = item.Value;
                    if (levelDiff == 2 && winFpSpread.TabStrip[sheetIdx].BackColor == Color.Pink)
                    {
                        continue;
                    }
                    else if (levelDiff == 1 && winFpSpread.TabStrip[sheetIdx].BackColor == Color.Yellow)
                    {
                        continue;
                    }
                    else if (levelDiff == 2 && winFpSpread.TabStrip[sheetIdx].BackColor != Color.Pink)
                        winFpSpread.TabStrip[sheetIdx].BackColor = Color.Pink;
                    else if (levelDiff == 1 && winFpSpread.TabStrip[sheetIdx].BackColor == Color.White)
                    {
                        winFpSpread.TabStrip[sheetIdx].BackColor = Color.Yellow;
                    }
                    else if (levelDiff == 0)
                    {
                        winFpSpread.TabStrip[sheetIdx].BackColor = Color.White;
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
        /// Checks sheet 0. The flag comes from D52 and is turned into a bool with
        /// Convert.ToBoolean, which accepts "True" or "False" in any case and throws
        /// FormatException on other text, including an empty string. That error is logged and
        /// rethrown, which ends isValidDuLieuTK before the later sheets are checked.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                    HTKKCMCTTinChungInfo TTinChung,
                                    HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 0;
                SheetView ShView = winFpSpread.Sheets[sheetIndex];
                int levelErr = 0;
                int colI = HTKKFile.ColumnLettersToIndex("AC");
                int colW = HTKKFile.ColumnLettersToIndex("W");
                int colO = HTKKFile.ColumnLettersToIndex("O");
                int rowGanDung = 38;
                // The value read here is not used. levelErr stays 0, so the tab update below
                // resets tab 0 to White unless checkSoNamTruoc has coloured it yellow.
                string hauToChuC = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[44, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // Lấy giá trị ô có phải là số năm trước không

                int[] IndexPositions = GeneralFunctions.ArrayCellId("D_52"); // Lấy vị trí [latter, number]
                string value = GeneralFunctions.GetValueCustom(ShView, IndexPositions[1] + 1, IndexPositions[0] + 1, "2");
                // A false flag makes checkSoNamTruoc clear the marks on every compared cell
                // instead of adding new ones.
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex, Convert.ToBoolean(value));

                if (levelErr == 2 && winFpSpread.TabStrip[0].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (levelErr == 1 && winFpSpread.TabStrip[0].BackColor == Color.White)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else if (levelErr == 0 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Yellow)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks sheet 1 against the B17 flag. checkSoNamTruoc does all the work for this sheet,
        /// including its tab colour. Flag text that cannot be converted throws, and the error is
        /// logged and rethrown.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                    HTKKCMCTTinChungInfo TTinChung,
                                    HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 1;
                SheetView ShView = winFpSpread.Sheets[sheetIndex];
                int migColCode = HTKKFile.ColumnLettersToIndex("B") - 1;
                int rowBatDau = 16;
                int[] IndexPositions = GeneralFunctions.ArrayCellId("B_17"); // Lấy vị trí [latter, number]
                string value = GeneralFunctions.GetValueCustom(ShView, IndexPositions[1] + 1, IndexPositions[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex, Convert.ToBoolean(value));

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks sheet 2 against the C38 flag. The comparison and the tab colour come entirely
        /// from checkSoNamTruoc, which uses columns R, W and AI on this sheet.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                            HTKKCMCTTinChungInfo TTinChung,
                            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 2;
                SheetView ShView = winFpSpread.Sheets[sheetIndex];
                int migColCode = HTKKFile.ColumnLettersToIndex("C") - 1;
                int rowBatDau = 37;
                // Lấy giá trị ô có phải là số năm trước không
                int[] IndexPositions = GeneralFunctions.ArrayCellId("C_38"); // Lấy vị trí [latter, number]
                string value = GeneralFunctions.GetValueCustom(ShView, IndexPositions[1] + 1, IndexPositions[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex, Convert.ToBoolean(value));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks sheet 3 against the C42 flag, in the same way as sheet 2. This is the last check
        /// that isValidDuLieuTK runs before it handles the visibility of sheets 2 and 3.
        /// </summary>
        public void Validate_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                            HTKKCMCTTinChungInfo TTinChung,
                            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 3;
                SheetView ShView = winFpSpread.Sheets[sheetIndex];
                int migColCode = HTKKFile.ColumnLettersToIndex("C") - 1;
                int rowBatDau = 41;
                // Lấy giá trị ô có phải là số năm trước không
                int[] IndexPositions = GeneralFunctions.ArrayCellId("C_42"); // Lấy vị trí [latter, number]
                string value = GeneralFunctions.GetValueCustom(ShView, IndexPositions[1] + 1, IndexPositions[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex, Convert.ToBoolean(value));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Handles a button click on sheet 0. Only a click whose column and row equal the
        /// zero-based position of D52 loads older data; any other cell does nothing beyond reading
        /// the flag. getSoKyTruoc is called with isReadDataFile false, so file values are written
        /// into column W as well as column AI. The flag decides whether the data file is used at
        /// all or column W is zeroed instead.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                        HTKKCMCTTinChungInfo TTinChung,
                                        HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView ShView = winFpSpread.Sheets[0];
                // Lấy giá trị ô có phải là số năm trước không
                int[] IndexPositions = GeneralFunctions.ArrayCellId("D_52"); // Lấy vị trí [latter, number]
                string value = GeneralFunctions.GetValueCustom(ShView, IndexPositions[1] + 1, IndexPositions[0] + 1, "2");
                // idxCol and idxRow must be zero-based to match IndexPositions. The flag text is
                // converted only when the position matches, so a bad flag does not affect clicks
                // elsewhere.
                if (idxCol == IndexPositions[0] && idxRow == IndexPositions[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, false, Convert.ToBoolean(value), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Handles a click on the B17 flag of sheet 1. On this sheet getSoKyTruoc fills column N
        /// and also copies the file's column K into L and Q.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                        HTKKCMCTTinChungInfo TTinChung,
                                        HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView ShView = winFpSpread.Sheets[1];
                // Lấy giá trị ô có phải là số năm trước không
                int[] IndexPositions = GeneralFunctions.ArrayCellId("B_17"); // Lấy vị trí [latter, number]
                string value = GeneralFunctions.GetValueCustom(ShView, IndexPositions[1] + 1, IndexPositions[0] + 1, "2");
                if (idxCol == IndexPositions[0] && idxRow == IndexPositions[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, false, Convert.ToBoolean(value), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Handles a click on the C38 flag of sheet 2. On this sheet getSoKyTruoc reads the
        /// period-named file and fills columns AI and W.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                        HTKKCMCTTinChungInfo TTinChung,
                                        HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView ShView = winFpSpread.Sheets[2];
                // Lấy giá trị ô có phải là số năm trước không
                int[] IndexPositions = GeneralFunctions.ArrayCellId("C_38"); // Lấy vị trí [latter, number]
                string value = GeneralFunctions.GetValueCustom(ShView, IndexPositions[1] + 1, IndexPositions[0] + 1, "2");
                if (idxCol == IndexPositions[0] && idxRow == IndexPositions[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, false, Convert.ToBoolean(value), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Handles a click on the C42 flag of sheet 3. It loads data the same way as for sheet 2.
        /// </summary>
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                        HTKKCMCTTinChungInfo TTinChung,
                                        HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView ShView = winFpSpread.Sheets[3];
                // Lấy giá trị ô có phải là số năm trước không
                int[] IndexPositions = GeneralFunctions.ArrayCellId("C_42"); // Lấy vị trí [latter, number]
                string value = GeneralFunctions.GetValueCustom(ShView, IndexPositions[1] + 1, IndexPositions[0] + 1, "2");
                if (idxCol == IndexPositions[0] && idxRow == IndexPositions[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, false, Convert.ToBoolean(value), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #region ==CELLCHANGE==
        /// <summary>
        /// Sự kiện Cell change
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                    HTKKCMCTTinChungInfo TTinChung,
                                    HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Reacts to an edit on sheet 0 in two ways. The first part looks at the active
                // cell, not iRow and iCol. After an edit of R152 or R153, a nonzero R152 + R153
                // locks R151 and gives it the formula R152+R153, while a zero sum unlocks R151;
                // column W is handled the same way with W151. The second part runs when sheet 0 is
                // active and checks the cell at iRow and iCol against a list of cells whose
                // entries are kept non-positive.
                SheetView ShView = winFpSpread.Sheets[0];
                int col_R = HTKKFile.ColumnLettersToIndex("R") - 1;
                int col_W = HTKKFile.ColumnLettersToIndex("W") - 1;
                int[] indexRows = new int[] { 152, 153 };

                // Builds an A1-style name from the zero-based active cell: column index 17 and row
                // index 151 give "R152". This name has no separator, unlike positionCell below,
                // which uses the "R_62" form.
                string name = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1).ToString();
                if (name == "R" + indexRows[0] || name == "R" + indexRows[1])
                {
                    double value152 = 0;
                    double value153 = 0;
                    // Reads the displayed Text with ConvertToDouble1, whereas AutoBindData_0 reads
                    // Value with ConvertToDouble. Both use the same rule: a zero sum unlocks the
                    // cell above the two rows.
                    value152 = ConvertHelpers.ConvertToDouble1(ShView.Cells[indexRows[0] - 1, col_R].Text);
                    value153 = ConvertHelpers.ConvertToDouble1(ShView.Cells[indexRows[1] - 1, col_R].Text);
                    if (value152 + value153 != 0)
                    {
                        if (indexRows[0] == 152)
                        {
                            ShView.Cells[indexRows[0] - 2, col_R].Locked = true;
                            // Locking R151 with this formula makes it follow the two rows below
                            // it: R152 = 300 and R153 = 200 give 500 in R151, and the user can no
                            // longer type over it.
                            ShView.Cells[indexRows[0] - 2, col_R].Formula = "R152+R153";
                        }
                    }
                    else
                    {
                        ShView.Cells[indexRows[0] - 2, col_R].Locked = false;
                    }
                }

                if (name == "W" + indexRows[0] || name == "W" + indexRows[1])
                {
                    double value152W = 0;
                    double value153W = 0;
                    value152W = ConvertHelpers.ConvertToDouble1(ShView.Cells[indexRows[0] - 1, col_W].Text);
                    value153W = ConvertHelpers.ConvertToDouble1(ShView.Cells[indexRows[1] - 1, col_W].Text);
                    if (value152W + value153W != 0)
                    {
                        if (indexRows[0] == 152)
                        {
                            ShView.Cells[indexRows[0] - 2, col_W].Locked = true;
                            ShView.Cells[indexRows[0] - 2, col_W].Formula = "W152+W153";
                        }
                    }
                    else
                    {
                        ShView.Cells[indexRows[0] - 2, col_W].Locked = false;
                    }
                }

                // Cell names here are column letters, '_' and a one-based row. The list covers
                // eleven rows in both R and W.
                string arrCellChange = "R_62;W_62;R_71;W_71;R_75;W_75;R_90;W_90;R_94;W_94;R_97;W_97;R_100;W_100;R_103;W_103;R_111;W_111;R_157;W_157;R_237;W_237";
                string arrCellChange1 = "I_40;J_40;I_41;J_41";
                string positionCell;

                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    // iCol and iRow are used as one-based here. ColumnIndexToLetters(18) gives
                    // "R", and the write-back below subtracts 1 from each, so an edit of R62
                    // arrives as iRow 62 and iCol 18.
                    positionCell = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow.ToString();
                    // The name must match a whole entry, so "R_6" does not match "R_62".
                    // Positive entries in the listed cells are made negative, and zero or
                    // negative entries stay as they are.
                    if ((";" + arrCellChange + ";").IndexOf(";" + positionCell + ";") >= 0)
                    {
                        // Writes go to the active sheet, which the check above has fixed as sheet
                        // 0. Example: typing 1500 in W90 leaves -1500 in it.
                        if (ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
                            winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * (-1);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                    HTKKCMCTTinChungInfo TTinChung,
                                    HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                string arrCellChange = "R_62;W_62;R_71;W_71;R_75;W_75;R_90;W_90;R_94;W_94;R_97;W_97;R_100;W_100;R_103;W_103;R_111;W_111;R_157;W_157";
                string arrCellChange1 = "I_24;I_26;I_32;I_35;I_36;I_39";
                string arrCellDelete = "I_40;J_40;I_41;J_41;K_40;L_40;K_41;L_41";
                string positionCell;
                // Kỳ này
                if (winFpSpread.ActiveSheetIndex == 1)
                {
                    positionCell = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow.ToString();
                    string formulaValue = "I###+O###";

                    if ((int)iCol == HTKKFile.ColumnLettersToIndex("I"))
                    {
                        winFpSpread.ActiveSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("K") - 1].Formula = formulaValue.Replace("###", iRow.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion ==END CELLCHANGE==

        #region ==CELL EDITVALUE==
        /// <summary>
        /// Sự kiện CELL EDITCHANGE
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                        HTKKCMCTTinChungInfo TTinChung,
                                        HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion ==END CELL EDITVALUE==

        #region === Lấy dữ liệu từ kỳ trước ===
        /// <summary>
        /// Lấy dữ liệu kỳ trước
        /// </summary>
        /// <param name="PeriodInfo"></param>
        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                        HTKKCMCTTinChungInfo TTinChung,
                                        HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isReadDataFile, bool isCheckLayDl, bool callIsCheck)
        {
            try
            {
                // Each index of the returned list is read without a count check.
                // getPathDataFileOld returns an empty list if it throws. This indexing then
                // throws, and the catch below logs the error and swallows it.
                List<string> pathList = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                string pathDataFile = pathList[0];
                string pathDataFileBSTruoc = pathList[1];
                string pathDataFileBSSau = pathList[2];
                string pathDataFileBS = pathDataFileBSSau;
                SheetView ShView = winFpSpread.Sheets[sheetIndex];
                int col_R = 0; // Giá trị kì này
                int col_W = 0; // Giá trị kì trước
                int col_AI = 0; // Cột giá trị OPEN, bỏ check
                int col_R_Ky_Nay = 0;
                int col_Giam_Le = 0;
                int col_Giam_Nam = 0;
                int col_R_bs_truoc = 0;
                int col_Giam_Le_bs_truoc = 0;
                string arowcell = "";
                // Column numbers are one-based: R is 18, W is 23 and AI is 35. Sheet 0 keeps
                // pathDataFileBS as pathList[2], the file that getPathDataFileOld found by name
                // search.
                if (sheetIndex == 0)
                {
                    col_R = HTKKFile.ColumnLettersToIndex("R");
                    col_W = HTKKFile.ColumnLettersToIndex("W");
                    col_AI = HTKKFile.ColumnLettersToIndex("AI");
                }

                // Sheets 2 and 3 use the same columns as sheet 0, but read the file named from the
                // period, pathList[0].
                if (sheetIndex == 2 || sheetIndex == 3)
                {
                    pathDataFileBS = pathDataFile;
                    col_R = HTKKFile.ColumnLettersToIndex("R");
                    col_W = HTKKFile.ColumnLettersToIndex("W");
                    col_AI = HTKKFile.ColumnLettersToIndex("AI");
                }

                // Sheet 1 uses I, J and N in the roles that R, W and AI play on the other sheets.
                // K, L and Q serve the second copy below.
                if (sheetIndex == 1)
                {
                    pathDataFileBS = pathDataFile;
                    col_R = HTKKFile.ColumnLettersToIndex("I");
                    col_W = HTKKFile.ColumnLettersToIndex("J");
                    col_AI = HTKKFile.ColumnLettersToIndex("N");
                    col_R_Ky_Nay = HTKKFile.ColumnLettersToIndex("K");
                    col_Giam_Le = HTKKFile.ColumnLettersToIndex("O");
                    col_Giam_Nam = HTKKFile.ColumnLettersToIndex("P");

                    col_R_bs_truoc = HTKKFile.ColumnLettersToIndex("L");
                    col_Giam_Le_bs_truoc = HTKKFile.ColumnLettersToIndex("Q");
                    arowcell = "I###+O###";
                }
                // Tồn tại dữ liệu kỳ trước
                if (File.Exists(pathDataFileBS) && isCheckLayDl)
                {
                    HTKKCMCSheetInfo header = new HTKKCMCSheetInfo();
                    header.GetDetailSheetInfo(pathDataFileBS);
                    // The loop starts at 1, so StaticCells[0] is never copied. ColIndex is
                    // compared with one-based numbers and RowIndex has 1 taken off before
                    // indexing, so both template coordinates are one-based: a template cell R15
                    // lands in AI15 and W15.
                    for (int i = 1; i < header.StaticCells.Count; i++)
                    {
                        if (header.StaticCells[i].CellTemplate.ColIndex == col_R)
                        {
                            ShView.Cells[header.StaticCells[i].CellTemplate.RowIndex - 1, col_AI - 1].Value = ConvertHelpers.ConvertToDouble(header.StaticCells[i].Value);
                            if (!isReadDataFile)
                            {
                                ShView.Cells[header.StaticCells[i].CellTemplate.RowIndex - 1, col_W - 1].Value = ConvertHelpers.ConvertToDouble(header.StaticCells[i].Value);
                            }
                        }
                    }
                }
                else
                {
                    // Without a usable file, the form's own template list decides which rows are
                    // zeroed. Column AI (or N) is not touched, so values from an earlier load stay
                    // in it.
                    for (int i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
                    {
                        if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == col_R)
                        {
                            if (!isReadDataFile)
                            {
                                ShView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, col_W - 1].Value = 0;
                            }
                        }
                    }
                }

                // TTKDT
                if (File.Exists(pathDataFile) && isCheckLayDl)
                {
                    // The second copy always reads pathList[0] but writes only on sheet 1. Values
                    // of template column K in the file go to Q and, unless isReadDataFile is set,
                    // to L.
                    HTKKCMCSheetInfo header = new HTKKCMCSheetInfo();
                    header.GetDetailSheetInfo(pathDataFile);
                    for (int i = 1; i < header.StaticCells.Count; i++)
                    {
                        if (sheetIndex == 1)
                        {
                            if (header.StaticCells[i].CellTemplate.ColIndex == col_R_Ky_Nay)
                            {
                                ShView.Cells[header.StaticCells[i].CellTemplate.RowIndex - 1, col_Giam_Le_bs_truoc - 1].Value = ConvertHelpers.ConvertToDouble(header.StaticCells[i].Value);
                                if (!isReadDataFile)
                                {
                                    ShView.Cells[header.StaticCells[i].CellTemplate.RowIndex - 1, col_R_bs_truoc - 1].Value = ConvertHelpers.ConvertToDouble(header.StaticCells[i].Value);

                                }
                            }
                        }
                    }
                }
                else
                {
                    // When pathList[0] does not exist or the flag is false, column L on sheet 1 is
                    // zeroed for rows whose template column is K, unless isReadDataFile is set.
                    for (int i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
                    {
                        if (sheetIndex == 1)
                        {
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == col_R_Ky_Nay)
                            {
                                if (!isReadDataFile)
                                {
                                    ShView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, col_R_bs_truoc - 1].Value = 0;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Builds three candidate paths under HTKKConfig.DATAFILES, returned in this order: the
        /// file named from the period one year back, a file found for the quarter before, and a
        /// file found by a year-name search. The base path uses TTinChung.mst, while the folder
        /// that is searched uses HeaderInfo.mst. Entries that no search replaces stay equal to the
        /// base path without suffix, and callers test them with File.Exists.
        /// </summary>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo,
                                        HTKKCMCTTinChungInfo TTinChung,
                                        HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            List<string> pathList = new List<string>();
            try
            {
                string pathDataFile = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                string pathDataFileBSTruoc = pathDataFile;
                string pathDataFileBSSau = pathDataFile;
                string tDateStringStart = "";
                string tDateStringEnd = "";
                // Without both period dates, all three entries are the base path.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    pathList.Add(pathDataFile);
                    pathList.Add(pathDataFileBSTruoc);
                    pathList.Add(pathDataFileBSSau);
                    return pathList;
                }
                // TuNgay and DenNgay are read as day/month/year. The day and month parts are kept
                // as typed and the year is lowered by 1, so "01/04/" followed by year Y gives
                // "0104" and then Y - 1 as digits. Text with fewer than two '/' throws before
                // anything is added, so the error is logged and an empty list is returned.
                tDateStringStart = PeriodInfo.TuNgay.Split('/')[0] +
                                    PeriodInfo.TuNgay.Split('/')[1] +
                                    (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0) - 1).ToString();
                tDateStringEnd = PeriodInfo.DenNgay.Split('/')[0] +
                                    PeriodInfo.DenNgay.Split('/')[1] +
                                    (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2], 0) - 1).ToString();
                string folderPath = HTKKConfig.DATAFILES + "\\" + HeaderInfo.mst;
                DirectoryInfo folderInfo = new DirectoryInfo(folderPath);
                if (sheetIndex == 0)
                {
                    // The sheet 0 name is the base, then "_Q0", Quy, Nam - 1, "_", the start text,
                    // "_", the end text, "_", VersionXML with '.' and '_' removed, and ".xml".
                    // Example: Quy "2", Nam N and VersionXML "a.b_c" give base_Q02, then N - 1,
                    // then _start_end_abc.xml.
                    pathDataFile = pathDataFile + "_Q0" + PeriodInfo.Quy + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_" + tDateStringStart + "_" + tDateStringEnd + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                    // The search key drops "_DD" and "_TL" from DataFile and adds "_", Nam - 1 and
                    // "_". It therefore matches any file of that sheet from the year before,
                    // whatever quarter or dates follow in the name. The first match in the order
                    // GetFiles returns becomes the third entry.
                    string sheetNameOld = ToKhaiInfo.SheetInfos[sheetIndex].DataFile.Replace("_DD", "").Replace("_TL", "") + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_";
                    if (folderInfo.Exists)
                    {
                        var files = folderInfo.GetFiles();
                        if (files.Length > 0)
                        {
                            foreach (var file in files)
                            {
                                if (file.Name.Contains(sheetNameOld))
                                {
                                    pathDataFileBSSau = folderPath + "\\" + file.Name;
                                    break;
                                }
                            }
                        }
                    }
                }
                // Sheets 1 to 3 use the same first name and then look for a file of the quarter
                // before. Quarter 1 steps back to quarter 4 of the year before; any other quarter
                // steps back by one within the same year.
                if (sheetIndex == 1 || sheetIndex == 2 || sheetIndex == 3)
                {
                    pathDataFile = pathDataFile + "_Q0" + PeriodInfo.Quy + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_" + tDateStringStart + "_" + tDateStringEnd + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                    int Qui = ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0);
                    int Year = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);

                    // GetQuyNamByThangNam gets the month of the quarter's first day and the
                    // financial-year start, and its result is looked up by quarter number. The
                    // search runs only when the year stored for the stepped-back quarter equals
                    // the stepped-back Year. Example: Quy 1 and Nam N need temp["4"] to hold N -
                    // 1.
                    int month = GeneralFunctions.GetNgayDauQuy(Qui, Year, 1, 1).Month;
                    Dictionary<string, string> temp = GeneralFunctions.GetQuyNamByThangNam(month, Year, HeaderInfo.NgayBatDauNamTaiChinh);
                    if (Qui == 1) { Qui = 4; Year--; }
                    else { Qui--; }
                    string tempYear = "";
                    temp.TryGetValue(Qui.ToString(), out tempYear);
                    if (Year == ConvertHelpers.ConvertToInt(tempYear, 0))
                    {
                        // A match must contain both DataFile + "_Q0" + quarter + year, for example
                        // "_Q04" for quarter 4, and the version text ending in ".xml". The first
                        // such file in GetFiles order becomes the second entry.
                        string sheetNameOld = ToKhaiInfo.SheetInfos[sheetIndex].DataFile + "_Q0" + Qui.ToString() + tempYear;
                        string paraName = ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                        if (folderInfo.Exists)
                        {
                            var files = folderInfo.GetFiles();
                            if (files.Length > 0)
                            {
                                foreach (var file in files)
                                {
                                    if (file.Name.Contains(sheetNameOld) && file.Name.Contains(paraName))
                                    {
                                        pathDataFileBSTruoc = folderPath + "\\" + file.Name;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                pathList.Add(pathDataFile);
                pathList.Add(pathDataFileBSTruoc);
                pathList.Add(pathDataFileBSSau);
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
            return pathList;
        }

        private void checkSoNamTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                        HTKKCMCTTinChungInfo TTinChung,
                                        HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isCheck)
        {
            // Compares the values shown on the sheet with the columns that getSoKyTruoc filled,
            // and marks differences. Sheets 0, 2 and 3 compare W with AI when pathList[2] exists.
            // Sheet 1 compares J with N and L with Q when pathList[0] exists, and K with P when
            // pathList[1] exists. When a value differs and isCheck is true, the cell turns yellow
            // through SetNodeBackGroundYellow unless it is already Pink. Equal values, and every
            // value when isCheck is false, go through RemoveValidate. Failures are only logged, so
            // earlier marks stay in place.
            try
            {
                int levelErr = 0;
                SheetView ShView = winFpSpread.Sheets[sheetIndex];

                List<string> pathList = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                // An empty pathList makes this index throw. The error is only logged, so neither
                // cells nor the tab change.
                string pathDataFile = pathList[2];
                int col_R = 0; // Giá trị kì này
                int col_W = 0; // Giá trị kì trước
                int col_AI = 0; // Cột giá trị OPEN, bỏ check
                int col_R_kt = 0;
                int col_AIhidden_kt = 0;
                int col_R_bs_truoc = 0;
                int col_Giam_Le_bs_truoc = 0;
                int col_Giam_Nam_bs_truoc = 0;
                switch (sheetIndex)
                {
                    case 0:
                    case 2:
                    case 3:
                        col_R = HTKKFile.ColumnLettersToIndex("R");
                        col_W = HTKKFile.ColumnLettersToIndex("W");
                        col_AI = HTKKFile.ColumnLettersToIndex("AI");
                        break;
                }

                if (sheetIndex == 1)
                {
                    pathDataFile = pathList[0];
                    col_R = HTKKFile.ColumnLettersToIndex("I");
                    col_W = HTKKFile.ColumnLettersToIndex("J");
                    col_AI = HTKKFile.ColumnLettersToIndex("N");

                    col_R_bs_truoc = HTKKFile.ColumnLettersToIndex("K");
                    col_Giam_Le_bs_truoc = HTKKFile.ColumnLettersToIndex("O");
                    col_Giam_Nam_bs_truoc = HTKKFile.ColumnLettersToIndex("P");
                    col_R_kt = HTKKFile.ColumnLettersToIndex("L");
                    col_AIhidden_kt = HTKKFile.ColumnLettersToIndex("Q");
                }
                // Texts from E48 and E53 of the last sheet are passed to SetNodeBackGroundYellow:
                // E48 for the first two comparisons and E53 for the third.
                string nameNumber = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string nameNumberLCTT = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[52, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];

                for (int i = 1; i < sheetInfo.StaticCells.Count; i++)
                {
                    if (File.Exists(pathDataFile))
                    {
                        // Only cells whose template column is W and whose sheet cell is unlocked
                        // are compared, so locked cells are never marked or cleared. Example: W20
                        // shows 1000 while AI20 holds 900 and isCheck is true, so W20 turns yellow
                        // and levelErr becomes 1. With 900 in both, RemoveValidate clears W20.
                        if (sheetInfo.StaticCells[i].CellTemplate.ColIndex == col_W && ShView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col_W - 1].Locked == false)
                        {
                            String valueW = GeneralFunctions.GetValueCustom(ShView, sheetInfo.StaticCells[i].CellTemplate.RowIndex, col_W, "NumberCellType");
                            object valueU = ShView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col_AI - 1].Value;
                            if (ConvertHelpers.ConvertToDouble(valueW) != ConvertHelpers.ConvertToDouble(valueU) && isCheck)
                            {
                                // A Pink cell keeps its colour and does not raise levelErr, so a
                                // sheet whose only differences are in Pink cells ends with
                                // levelErr 0.
                                if (ShView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col_W - 1].BackColor != Color.Pink)
                                {
                                    levelErr = 1;
                                    HTKKFile.SetNodeBackGroundYellow(ShView, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col_W - 1, nameNumber);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(ShView, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col_W - 1, false);
                            }
                        }
                    }
                    // On sheets other than 1, col_R_kt stays 0. The column test comes first, so
                    // the Locked lookup at col_R_kt - 1 is reached only for cells that match it.
                    if (File.Exists(pathList[0]))
                    {
                        // Check Bổ xung kì trước - sau
                        if (sheetInfo.StaticCells[i].CellTemplate.ColIndex == col_R_kt && ShView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col_R_kt - 1].Locked == false)
                        {
                            String valueW = GeneralFunctions.GetValueCustom(ShView, sheetInfo.StaticCells[i].CellTemplate.RowIndex, col_R_kt, "NumberCellType");
                            object valueU = ShView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col_AIhidden_kt - 1].Value;
                            if (ConvertHelpers.ConvertToDouble(valueW) != ConvertHelpers.ConvertToDouble(valueU) && isCheck)
                            {
                                if (ShView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col_R_kt - 1].BackColor != Color.Pink)
                                {
                                    levelErr = 1;

                                    HTKKFile.SetNodeBackGroundYellow(ShView, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col_R_kt - 1, nameNumber);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(ShView, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col_R_kt - 1, false);
                            }
                        }
                    }
                    if (File.Exists(pathList[1]) && sheetIndex == 1)
                    {
                        // Sheet 1 only: column K is compared with P, and differences are marked
                        // with the E53 text instead of E48.
                        if (sheetInfo.StaticCells[i].CellTemplate.ColIndex == col_R_bs_truoc && ShView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col_W - 1].Locked == false)
                        {
                            String valueW = GeneralFunctions.GetValueCustom(ShView, sheetInfo.StaticCells[i].CellTemplate.RowIndex, col_R_bs_truoc, "NumberCellType");
                            object valueU = ShView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col_Giam_Nam_bs_truoc - 1].Value;
                            if (ConvertHelpers.ConvertToDouble(valueW) != ConvertHelpers.ConvertToDouble(valueU) && isCheck)
                            {
                                if (ShView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col_R_bs_truoc - 1].BackColor != Color.Pink)
                                {
                                    levelErr = 1;

                                    HTKKFile.  SetNodeBackGroundYellow(ShView, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col_R_bs_truoc - 1, nameNumberLCTT);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(ShView, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, col_R_bs_truoc - 1, false);
                            }
                        }
                    }
                }
                // levelErr is set only to 0 or 1 in this method. Traced: levelErr 1 returns early
                // on a Yellow tab, turns a White tab Yellow and leaves a Pink tab Pink. levelErr 0
                // sets the tab White whatever it was, which is why isValidDuLieuTK sets Pink on
                // tabs 2 and 3 only after these checks.
                if (levelErr == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink)
                    return;
                else if (levelErr == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow)
                    return;


                if (levelErr == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (levelErr == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else if (levelErr == 0)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion === Hết Lấy dữ liệu từ kỳ trước ===
    }
}
