/*
 * Runs a four-sheet financial statement form: it rewrites sign dates during XML export, fills
 * prior-period columns from earlier saved data files, compares entered figures with those prior
 * values, and keeps some totals and signs in step while cells are edited. getPathDataFileOld turns
 * the data folder, tax code and period into three candidate paths (period, quarter, year).
 * getSoKyTruoc, called from the ButtonClick handlers, copies values from those files into the
 * sheet. checkSoNamTruoc, called from the Validate methods, compares them. Both are gated by a
 * flag read from one cell per sheet, and tab back colors carry the shared warning level: White 0,
 * Yellow 1, Pink 2.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Windows.Forms;
using FarPoint.Win.Spread.Model;
using System.Drawing;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Handler methods whose suffix _0 to _3 is the sheet index they act on for AutoBindData,
    /// Validate and ButtonClick; cell ids such as "B_10" are a column letter and a 1-based row
    /// joined by an underscore, so "R_114" is the cell named R114 in formulas.
    /// </summary>
    public class Tt49FinancialStatementSheet
    {
        /// <summary>
        /// Leaves the exported XML untouched for this part, because the try block holds no
        /// statements.
        /// </summary>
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
        /// Converts the ngayLap text under PL_KQHDXSKD/PhanKy from day/month/year into
        /// year-month-day form, changing the export node in place.
        /// </summary>
        public void ExportXML_1(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // SelectSingleNode uses a path relative to xmlNode; when the node is absent the
                // export is left as it is.
                XmlNode ngayTinhThue = xmlNode.SelectSingleNode("PL_KQHDXSKD/PhanKy/ngayLap");
                if (ngayTinhThue != null)
                {
                    string ngayThangNam = ngayTinhThue.InnerText;
                    // Text shorter than eight characters, such as an empty date, is left
                    // unchanged.
                    if (ngayThangNam.Length >= 8)
                    {
                        string[] parts = ngayThangNam.Split('/');
                        // With three slash-separated parts, "5/3/2024" becomes "2024-03-05": the
                        // parts are reordered and day and month padded to two digits. Any other
                        // text of eight or more characters is read by position: year from
                        // characters 4 to 7, month from character 2 and day from character 0, each
                        // taken as one character and padded to two digits.
                        ngayTinhThue.InnerText = parts.Length == 3 ? parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0') : ngayThangNam.Substring(4, 4) + "-" + ngayThangNam.Substring(2, 1).PadLeft(2, '0') + "-" + ngayThangNam.Substring(0, 1).PadLeft(2, '0');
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
        /// Runs on the export node for the PL_LCTTTT part; a missing node or text under eight
        /// characters leaves the XML unchanged.
        /// </summary>
        public void ExportXML_2(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                XmlNode ngayTinhThue = xmlNode.SelectSingleNode("PL_LCTTTT/PhanKy/ngayLap");
                if (ngayTinhThue != null)
                {
                    string ngayThangNam = ngayTinhThue.InnerText;
                    if (ngayThangNam.Length >= 8)
                    {
                        // Same date rewrite as ExportXML_1, for the PL_LCTTTT sign
                        // date.
                        string[] parts = ngayThangNam.Split('/');
                        ngayTinhThue.InnerText = parts.Length == 3 ? parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0') : ngayThangNam.Substring(4, 4) + "-" + ngayThangNam.Substring(2, 1).PadLeft(2, '0') + "-" + ngayThangNam.Substring(0, 1).PadLeft(2, '0');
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
        /// Applies the ExportXML_1 date rewrite to the ngayLap of the PL_LCTTGT part; the logic is
        /// identical and only the XPath differs.
        /// </summary>
        public void ExportXML_3(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                XmlNode ngayTinhThue = xmlNode.SelectSingleNode("PL_LCTTGT/PhanKy/ngayLap");
                if (ngayTinhThue != null)
                {
                    string ngayThangNam = ngayTinhThue.InnerText;
                    if (ngayThangNam.Length >= 8)
                    {
                        string[] parts = ngayThangNam.Split('/');
                        ngayTinhThue.InnerText = parts.Length == 3 ? parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0') : ngayThangNam.Substring(4, 4) + "-" + ngayThangNam.Substring(2, 1).PadLeft(2, '0') + "-" + ngayThangNam.Substring(0, 1).PadLeft(2, '0');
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
        /// Locates the sheet 0 flag cell B10 and reads it with the same lookup the validators use;
        /// no sheet cell is written.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sheetView = winFpSpread.Sheets[0];
                // ArrayCellId returns zero-based indexes as [column, row], hence the +1 on each
                // before GetValueCustom, which takes 1-based row and column.
                int[] cellIdx = GeneralFunctions.ArrayCellId("B_10");
                string updating = GeneralFunctions.GetValueCustom(sheetView, cellIdx[1]+1, cellIdx[0]+1, "2");

            }
            catch (Exception ex)
            {
                 HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Reads the sheet 1 flag the same way; this sheet keeps its flag in B7 rather than B10.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                SheetView sheetView = winFpSpread.Sheets[1];
                int[] cellIdx = GeneralFunctions.ArrayCellId("B_7");
                string updating = GeneralFunctions.GetValueCustom(sheetView, cellIdx[1]+1, cellIdx[0]+1, "2");

            }
            catch (Exception ex)
            {
                 HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Sheet 2 keeps its flag in B35.
        /// </summary>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                SheetView sheetView = winFpSpread.Sheets[2];
                int[] cellIdx = GeneralFunctions.ArrayCellId("B_35");
                string updating = GeneralFunctions.GetValueCustom(sheetView, cellIdx[1]+1, cellIdx[0]+1, "2");

            }
            catch (Exception ex)
            {
                 HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Sheet 3 keeps its flag in B35 as well, the same cell as sheet 2.
        /// </summary>
        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[3];
                SheetView sheetView = winFpSpread.Sheets[3];
                int[] cellIdx = GeneralFunctions.ArrayCellId("B_35");
                string updating = GeneralFunctions.GetValueCustom(sheetView, cellIdx[1]+1, cellIdx[0]+1, "2");

            }
            catch (Exception ex)
            {
                 HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Runs the per-sheet validators, flags sheets 2 and 3 together when both are visible, then
        /// applies the caller's levelWarning map, whose keys are tab indexes and whose values are
        /// levels 0 (White), 1 (Yellow) or 2 (Pink). The map is applied last, so it can change
        /// colors the validators have just set.
        /// </summary>
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Sheet 0 is validated unconditionally; sheets 1 to 3 only when their sheet info
                // entry is non-null.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[1] != null) Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[2] != null) Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[3] != null) Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);

                // Having sheets 2 and 3 visible at once turns both tabs pink and shows message
                // 0395 modally, before the warning map is applied.
                if (winFpSpread.Sheets[2].Visible && winFpSpread.Sheets[3].Visible)
                {
                    winFpSpread.TabStrip[2].BackColor = Color.Pink;
                    winFpSpread.TabStrip[3].BackColor = Color.Pink;
                    frmMessage frm = new frmMessage("0395", "3", "1", "Thông báo");  
                    frm.ShowDialog();
                }

                foreach (KeyValuePair<int, int> index in levelWarning)
                {
                    int key = index.Key;
                    int value = index.Value;

                    // A tab already showing the color of its level is skipped.
                    if (value == 2 && winFpSpread.TabStrip[key].BackColor == Color.Pink)
                        continue;

                    if (value == 1 && winFpSpread.TabStrip[key].BackColor == Color.Yellow)
                        continue;

                    // Level 2 turns any tab pink; level 1 turns only a white tab yellow, so a pink
                    // tab stays pink; level 0 resets the tab to white even if it was pink. For
                    // example, a pink tab with value 1 matches no branch and keeps its pink; a
                    // value outside 0 to 2 changes nothing.
                    if (value == 2 && winFpSpread.TabStrip[key].BackColor != Color.Pink)
                        winFpSpread.TabStrip[key].BackColor = Color.Pink;
                    else if (value == 1 && winFpSpread.TabStrip[key].BackColor == Color.White)
                    {
                        winFpSpread.TabStrip[key].BackColor = Color.Yellow;
                    }
                    else if (value == 0)
                    {
                        winFpSpread.TabStrip[key].BackColor = Color.White;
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
        /// Reads the B10 flag and passes it to checkSoNamTruoc as isCheck; that call marks
        /// mismatches on sheet 0 and sets its tab color, and the block below then adjusts the tab
        /// again.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 0;
                SheetView sheetView = winFpSpread.Sheets[sheetIndex];
                int colError = 0;
int[] cellIdx = GeneralFunctions.ArrayCellId("B_10");
                              string updating = GeneralFunctions.GetValueCustom(sheetView, cellIdx[1]+1, cellIdx[0]+1, "2");
                    // Convert.ToBoolean accepts only "True" or "False" text, ignoring case, and
                    // maps null to false; any other text throws FormatException, which the catch
                    // logs and rethrows.
                    checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, Convert.ToBoolean(updating));
                    
                  

                // colError is still 0 here, so this resets the sheet 0 tab to white unless
                // checkSoNamTruoc just set it yellow.
                if (colError == 2 && winFpSpread.TabStrip[0].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (colError == 1 && winFpSpread.TabStrip[0].BackColor == Color.White)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else if (colError == 0 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Yellow)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                 HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Validates sheet 1 with its B7 flag; checkSoNamTruoc compares J against P and N against S
        /// on this sheet, and M against R when a quarter file is found.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 1;
                SheetView sheetView = winFpSpread.Sheets[sheetIndex];
                int Col_A = HTKKFile.ColumnLettersToIndex("B") - 1;
                int Col_B = 6;
int[] cellIdx = GeneralFunctions.ArrayCellId("B_7");
                   string updating = GeneralFunctions.GetValueCustom(sheetView, cellIdx[1]+1, cellIdx[0]+1, "2");
checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, Convert.ToBoolean(updating));
                

            }
            catch (Exception ex)
            {
                 HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Validates sheet 2 with its B35 flag; checkSoNamTruoc compares column W with AC here.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 2;
                SheetView sheetView = winFpSpread.Sheets[sheetIndex];
                int Col_A = HTKKFile.ColumnLettersToIndex("B") - 1;
                int Col_B = 34;
int[] cellIdx = GeneralFunctions.ArrayCellId("B_35");
                   string updating = GeneralFunctions.GetValueCustom(sheetView, cellIdx[1]+1, cellIdx[0]+1, "2");
checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, Convert.ToBoolean(updating));
                }
            catch (Exception ex)
            {
                 HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Same as Validate_2 for sheet 3, which keeps its flag in the same cell, B35.
        /// </summary>
        public void Validate_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 3;
                SheetView sheetView = winFpSpread.Sheets[sheetIndex];
                int Col_A = HTKKFile.ColumnLettersToIndex("B") - 1;
                int Col_B = 34;
int[] cellIdx = GeneralFunctions.ArrayCellId("B_35");
                   string updating = GeneralFunctions.GetValueCustom(sheetView, cellIdx[1]+1, cellIdx[0]+1, "2");
checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, Convert.ToBoolean(updating));
                }
            catch (Exception ex)
            {
                 HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Called for button clicks on sheet 0 and acts only when the clicked cell is B10. It then
        /// loads prior-period values with isReadDataFile false, so both the reference column and
        /// the entry column are filled, and with the B10 flag deciding whether the data file is
        /// read at all.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                // Tờ 01
                SheetView sheetView = winFpSpread.Sheets[0];
                int[] cellIdx = GeneralFunctions.ArrayCellId("B_10");
                string updating = GeneralFunctions.GetValueCustom(sheetView, cellIdx[1] + 1, cellIdx[0] + 1, "2");
                // idxRow and idxCol are compared directly with the zero-based indexes from
                // ArrayCellId, unlike CellClick_0, which subtracts 1 first.
                if (idxCol == cellIdx[0] && idxRow == cellIdx[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0,false, Convert.ToBoolean(updating), true);
                }
            }
            catch (Exception ex)
            {
                 HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                // Tờ 02
                SheetView sheetView = winFpSpread.Sheets[1];
                int[] cellIdx = GeneralFunctions.ArrayCellId("B_7");
                string updating = GeneralFunctions.GetValueCustom(sheetView, cellIdx[1] + 1, cellIdx[0] + 1, "2");
                if (idxCol == cellIdx[0] && idxRow == cellIdx[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, false, Convert.ToBoolean(updating), true);
                }
            }
            catch (Exception ex)
            {
                 HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        
        /// <summary>
        /// Sheet 2 version, triggered from B35; values from column R of the data file go to AC and
        /// W.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                // Tờ 03
                SheetView sheetView = winFpSpread.Sheets[2];
                int[] cellIdx = GeneralFunctions.ArrayCellId("B_35");
                string updating = GeneralFunctions.GetValueCustom(sheetView, cellIdx[1] + 1, cellIdx[0] + 1, "2");
                if (idxCol == cellIdx[0] && idxRow == cellIdx[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, false, Convert.ToBoolean(updating), true);
                }
            }
            catch (Exception ex)
            {
                 HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        
        /// <summary>
        /// Sheet 3 version, also triggered from B35, with the same R to AC and W mapping as sheet
        /// 2.
        /// </summary>
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                // Tờ 04
                SheetView sheetView = winFpSpread.Sheets[3];
                int[] cellIdx = GeneralFunctions.ArrayCellId("B_35");
                string updating = GeneralFunctions.GetValueCustom(sheetView, cellIdx[1] + 1, cellIdx[0] + 1, "2");
                if (idxCol == cellIdx[0] && idxRow == cellIdx[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, false, Convert.ToBoolean(updating), true);
                }
            }
            catch (Exception ex)
            {
                 HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// When the clicked cell is R113 (iRow and iCol are 1-based), decides for R113 and W113
        /// whether each is a locked sum or a free entry cell. A total becomes a locked formula over
        /// the two rows beneath it when either of those holds a nonzero value. When both are zero
        /// it is unlocked and its formula cleared so a figure can be typed in. Errors are logged
        /// and not rethrown.
        /// </summary>
        public static void CellClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];

                int[] cellMaxPre = GeneralFunctions.ArrayCellId("R_113");
                int[] cellMaxSub = GeneralFunctions.ArrayCellId("W_113");
                int[] cellPre = GeneralFunctions.ArrayCellId("R_114");
                int[] cellSub = GeneralFunctions.ArrayCellId("R_115");
                int[] cellPre1 = GeneralFunctions.ArrayCellId("W_114");
                int[] cellSub1 = GeneralFunctions.ArrayCellId("W_115");
                if (iRow - 1 == cellMaxPre[1] && iCol - 1 == cellMaxPre[0])
                {
                    double value1 = ConvertHelpers.ConvertToDouble(sheetView.Cells[cellPre[1], cellPre[0]].Value);
                    double value2 = ConvertHelpers.ConvertToDouble(sheetView.Cells[cellSub[1], cellSub[0]].Value);
                    double value3 = ConvertHelpers.ConvertToDouble(sheetView.Cells[cellPre1[1], cellPre1[0]].Value);
                    double value4 = ConvertHelpers.ConvertToDouble(sheetView.Cells[cellSub1[1], cellSub1[0]].Value);

                    // Example: R114 = 0 and R115 = 250 give a locked R113 with formula R114+R115,
                    // while R114 = R115 = 0 leave R113 editable. W113 follows the same rule from
                    // W114 and W115, though only a click on R113 triggers it.
                    if (value1 == 0 && value2 == 0)
                    {
                        sheetView.Cells[cellMaxPre[1], cellMaxPre[0]].Locked = false;
                        sheetView.Cells[cellMaxPre[1], cellMaxPre[0]].ResetFormula();
                    }
                    else
                    {
                        sheetView.Cells[cellMaxPre[1], cellMaxPre[0]].Locked = true;
                        sheetView.Cells[cellMaxPre[1], cellMaxPre[0]].Formula = @"R114+R115";
                    }

                    if (value3 == 0 && value4 == 0)
                    {
                        sheetView.Cells[cellMaxSub[1], cellMaxSub[0]].Locked = false;
                        sheetView.Cells[cellMaxSub[1], cellMaxSub[0]].ResetFormula();
                    }
                    else
                    {
                        sheetView.Cells[cellMaxSub[1], cellMaxSub[0]].Locked = true;
                        sheetView.Cells[cellMaxSub[1], cellMaxSub[0]].Formula = @"W114+W115";
                    }
                }
            }
            catch (Exception ex)
            {
                 HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        
        /// <summary>
        /// On a change to sheet 0, re-applies the R113/W113 formula rule, then turns a positive
        /// entry into its negative for the cells listed in dodo.
        /// </summary>
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];

                int Col_R = HTKKFile.ColumnLettersToIndex("R") - 1;
                int Col_W = HTKKFile.ColumnLettersToIndex("W") - 1;
                int[] rowD = new int[2];
                rowD[0] = 152;
                rowD[1] = 153;

                int[] cellMaxPre = GeneralFunctions.ArrayCellId("R_113");
                int[] cellMaxSub = GeneralFunctions.ArrayCellId("W_113");
                int[] cellPre = GeneralFunctions.ArrayCellId("R_114");
                int[] cellSub = GeneralFunctions.ArrayCellId("R_115");
                int[] cellPre1 = GeneralFunctions.ArrayCellId("W_114");
                int[] cellSub1 = GeneralFunctions.ArrayCellId("W_115");
                // Same total-formula rule as CellClick_0, applied after a cell
                // change.
                if (iRow - 1 == cellMaxPre[1] && iCol - 1 == cellMaxPre[0])
                {
                    double value1 = ConvertHelpers.ConvertToDouble(sheetView.Cells[cellPre[1], cellPre[0]].Value);
                    double value2 = ConvertHelpers.ConvertToDouble(sheetView.Cells[cellSub[1], cellSub[0]].Value);
                    double value3 = ConvertHelpers.ConvertToDouble(sheetView.Cells[cellPre1[1], cellPre1[0]].Value);
                    double value4 = ConvertHelpers.ConvertToDouble(sheetView.Cells[cellSub1[1], cellSub1[0]].Value);

                    if (value1 == 0 && value2 == 0)
                    {
                        sheetView.Cells[cellMaxPre[1], cellMaxPre[0]].Locked = false;
                        sheetView.Cells[cellMaxPre[1], cellMaxPre[0]].ResetFormula();
                    }
                    else
                    {
                        sheetView.Cells[cellMaxPre[1], cellMaxPre[0]].Locked = true;
                        sheetView.Cells[cellMaxPre[1], cellMaxPre[0]].Formula = @"R114+R115";
                    }

                    if (value3 == 0 && value4 == 0)
                    {
                        sheetView.Cells[cellMaxSub[1], cellMaxSub[0]].Locked = false;
                        sheetView.Cells[cellMaxSub[1], cellMaxSub[0]].ResetFormula();
                    }
                    else
                    {
                        sheetView.Cells[cellMaxSub[1], cellMaxSub[0]].Locked = true;
                        sheetView.Cells[cellMaxSub[1], cellMaxSub[0]].Formula = @"W114+W115";
                    }
                }
                string currentCell = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1).ToString();
                if (currentCell == "R" + rowD[0] || currentCell == "R" + rowD[1])
                {
                }
                // dodo pairs columns R and W for rows 45, 48, 52, 55, 59, 65, 69, 72, 75, 78, 85
                // and 107, written in the id form ArrayCellId takes.
                string dodo = "R_45;W_45;R_48;W_48;R_52;W_52;R_55;W_55;R_59;W_59;R_65;W_65;R_69;W_69;R_72;W_72;R_75;W_75;R_78;W_78;R_85;W_85;R_107;W_107";
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    // iCol is 1-based here, as ColumnIndexToLetters expects, so iCol 18 with iRow
                    // 45 builds "R_45".
                    string strCurrentCellID = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow.ToString();
                    //nếu là các ô chứa số là số lớn hơn 0 và nằm trong dãy ô chứa số âm thì đổi thành số âm
                    if (dodo.IndexOf(strCurrentCellID) >= 0 && ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
                    {
                        // Example: typing 1500 into W52 stores -1500. Zero and negative entries
                        // are left alone, so the value does not flip back when the handler runs
                        // again.
                        winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value =
                            ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * -1 ;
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
        /// When the changed column is I (iCol is 1-based), writes the formula I{row}+R{row} into
        /// column M of the same row on the active sheet; for row 12 that is "I12+R12". Changes in
        /// other columns leave M alone.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                string formulaLead = "I###+R###";
                if (iCol == HTKKFile.ColumnLettersToIndex("I"))
                {
                    winFpSpread.ActiveSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = formulaLead.Replace(@"###", iRow.ToString());
                }
            }
            catch (Exception ex)
            {
                 HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Takes no action on edit changes, because the try block is empty.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long iRow, long iCol)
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
        /// Copies prior-period figures from a saved data file into the given sheet. Column A is the
        /// column read from the file, C the column that always receives the value, and B the entry
        /// column, which receives it too unless isReadDataFile is true. Sheets 0, 2 and 3 use R, AC
        /// and W. Sheet 1 uses I, P and J, and also maps M from its file into S and N.
        /// </summary>
        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isReadDataFile, bool isCheckLayDl, bool callIsCheck)
        {
            try
            {
                // files holds three paths in a fixed order: [0] period file, [1] quarter file, [2]
                // year file.
                List<string> files = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                string filePath = files[0];
                string filePathQuy = files[1];
                string filePathNam = files[2];
                // fileToRun starts as the year path, which sheet 0 keeps; sheets 1 to 3 switch it
                // to the period path below.
                string fileToRun = filePathNam;

                #region Prepare Variable
                SheetView sheetView = winFpSpread.Sheets[sheetIndex];

               
                //Dữ liệu lưu trong file XML
                int cellA = 0;
                int cellB = 0;
                int cellC = 0;

                int cellAQuy = 0;
                int cellBQuy = 0;

                int cellAtypeS2a = 0;
                int cellBtypeS2a = 0;
                int cellDtypeS2a = 0;
                string SoNamTruoc_S2a = "";

                if (sheetIndex == 0)
                {
                    cellA = HTKKFile.ColumnLettersToIndex("R");
                    cellB = HTKKFile.ColumnLettersToIndex("W");
                    cellC = HTKKFile.ColumnLettersToIndex("AC");
                }
                if (sheetIndex == 2 || sheetIndex == 3)
                {
                    fileToRun = filePath;
                    cellA = HTKKFile.ColumnLettersToIndex("R");
                    cellB = HTKKFile.ColumnLettersToIndex("W");
                    cellC = HTKKFile.ColumnLettersToIndex("AC");
                }
                if (sheetIndex == 1)
                {
                    fileToRun = filePath;
                    cellA = HTKKFile.ColumnLettersToIndex("I");
                    cellB = HTKKFile.ColumnLettersToIndex("J");
                    cellC = HTKKFile.ColumnLettersToIndex("P");

                    cellAQuy = HTKKFile.ColumnLettersToIndex("M");
                    cellBQuy = HTKKFile.ColumnLettersToIndex("R");

                    cellAtypeS2a = HTKKFile.ColumnLettersToIndex("N");
                    cellBtypeS2a = HTKKFile.ColumnLettersToIndex("S");

                    SoNamTruoc_S2a = "I###+R###";
                }
                #endregion

                // The file is read only when it exists and isCheckLayDl, the sheet's flag, is
                // true. Otherwise the entry column is zeroed for each template row in column A,
                // unless isReadDataFile is set, and column C is not touched.
                if (File.Exists(fileToRun) && isCheckLayDl)
                {
                    HTKKCMCSheetInfo dataFileSheet = new HTKKCMCSheetInfo();
                    dataFileSheet.GetDetailSheetInfo(fileToRun);

                    // The loop starts at 1, so StaticCells entry 0 is not copied; template
                    // ColIndex and RowIndex are 1-based, hence the -1 when addressing Cells.
                    for (int idx = 1; idx < dataFileSheet.StaticCells.Count; idx++)
                    {
                        if (dataFileSheet.StaticCells[idx].CellTemplate.ColIndex == cellA)
                        {
                            int idxRow = dataFileSheet.StaticCells[idx].CellTemplate.RowIndex - 1;
                            // Entries past index 221 land two rows below their template row: for
                            // idx 230 with RowIndex 240, the value goes to zero-based row 241,
                            // which is sheet row 242.
                            if (idx > 221)
                            {
                                idxRow = dataFileSheet.StaticCells[idx].CellTemplate.RowIndex - 1 + 2;
                            }
                            sheetView.Cells[idxRow, cellC - 1].Value = ConvertHelpers.ConvertToDouble(dataFileSheet.StaticCells[idx].Value);
                            if(!isReadDataFile)
                            {
                                sheetView.Cells[idxRow, cellB - 1].Value = ConvertHelpers.ConvertToDouble(dataFileSheet.StaticCells[idx].Value);
                            }
                            
                        }
                    }
                }
                else
                {
                    for (int idx = 1; idx < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; idx++)
                    {
                        if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[idx].CellTemplate.ColIndex == cellA)
                        {
                            if (!isReadDataFile)
                            {
                                sheetView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[idx].CellTemplate.RowIndex - 1, cellB - 1].Value = 0;
                            }
                        }
                    }
                }

                // This second pass writes only on sheet 1: values in column M of the period file
                // go to S, and to N unless isReadDataFile is set; with no file, N is zeroed
                // instead. For sheets 0, 2 and 3 the loops visit the cells but write nothing.
                if (File.Exists(filePath))
                {
                    HTKKCMCSheetInfo dataFileSheet1 = new HTKKCMCSheetInfo();
                    dataFileSheet1.GetDetailSheetInfo(filePath);

                    for (int idx = 1; idx < dataFileSheet1.StaticCells.Count; idx++)
                    {
                        if (sheetIndex == 1)
                        {
                            if (dataFileSheet1.StaticCells[idx].CellTemplate.ColIndex == cellAQuy)
                            {
                                sheetView.Cells[dataFileSheet1.StaticCells[idx].CellTemplate.RowIndex - 1, cellBtypeS2a - 1].Value = ConvertHelpers.ConvertToDouble(dataFileSheet1.StaticCells[idx].Value);
                                if(!isReadDataFile)
                                {
                                    sheetView.Cells[dataFileSheet1.StaticCells[idx].CellTemplate.RowIndex - 1, cellAtypeS2a - 1].Value = ConvertHelpers.ConvertToDouble(dataFileSheet1.StaticCells[idx].Value);
                                }
                            }
                        }
                    }
                }
                else
                {
                    for (int idx = 1; idx < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; idx++)
                    {
                        if (sheetIndex == 1)
                        {
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[idx].CellTemplate.ColIndex == cellAQuy)
                            {
                                if (!isReadDataFile)
                                {
                                    sheetView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[idx].CellTemplate.RowIndex - 1, cellAtypeS2a - 1].Value = 0;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the calling ButtonClick handler returns
                // normally.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Builds the list [period path, quarter path, year path] under HTKKConfig.DATAFILES. All
        /// three start as the base path DATAFILES\&lt;TTinChung.mst&gt;\&lt;DataFile&gt;, while
        /// quarter and year files are searched in DATAFILES\&lt;HeaderInfo.mst&gt;. On an exception
        /// the list may hold fewer than three entries.
        /// </summary>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            List<string> files = new List<string>();
            try
            {
                string filePath = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                string filePathQuy = filePath;
                string filePathNam = filePath;


                string month = ""; string year = "";
                // When either period date is empty, all three entries are the base path.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    files.Add(filePath);
                    files.Add(filePathQuy);
                    files.Add(filePathNam);
                    return files;
                }
                // Each date is split on '/', and its first two parts are joined with the third
                // minus one: TuNgay "01/01/2024" gives "01012023", and DenNgay "31/12/2024" gives
                // "31122023".
                month = PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0) - 1).ToString();
                year = PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2], 0) - 1).ToString();

                string pathDataxml = HTKKConfig.DATAFILES + "\\" + HeaderInfo.mst;
                DirectoryInfo dir = new DirectoryInfo(pathDataxml);

                if (sheetIndex == 0)
                {
                    // Example for sheet 0 with DataFile "X", Quy "2", Nam "2024", VersionXML
                    // "2.0.1" and the dates above: the path ends in
                    // X_Q022023_01012023_31122023_201.xml.
                    filePath = filePath + "_Q0" + PeriodInfo.Quy + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1) + "_" + month + "_" + year + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";

                    // The year file is the first file, in the order GetFiles returns them, whose
                    // name contains DataFile without "_DD" and "_TL" plus "_" + (Nam - 1) + "_".
                    // For example, "X_DD" with Nam 2024 searches for "X_2023_". If nothing
                    // matches, filePathNam stays the base path.
                    string fileNameSearch = ToKhaiInfo.SheetInfos[sheetIndex].DataFile.Replace("_DD", "").Replace("_TL", "") + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString()+"_";
                    if (dir.Exists)
                    {
                        FileInfo[] files1 = dir.GetFiles();
                        if (files1.Length > 0)
                        {
                            foreach (FileInfo file in files1)
                            {
                                if (file.Name.Contains(fileNameSearch))
                                {
                                    filePathNam = pathDataxml + "\\" + file.Name;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Sheets 1 to 3 build the period path the same way and then look up the previous
                // quarter's file; other sheet indexes keep the base path.
                switch (sheetIndex)
                {
                    case 1:
                    case 2:
                    case 3:
                        {
                            filePath = filePath + "_Q0" + PeriodInfo.Quy + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1) + "_" + month + "_" + year + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                            int IntQuy = ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0);
                            int IntNam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                            // IntThang is the month of the quarter's first day; with the
                            // financial-year start it is passed to GetQuyNamByThangNam, whose
                            // dictionary is looked up by quarter number text below.
                            int IntThang = GeneralFunctions.GetNgayDauQuy(IntQuy, IntNam, 1, 1).Month;
                            Dictionary<string, string> KyPhuongPhapTinh = GeneralFunctions.GetQuyNamByThangNam(IntThang, IntNam, HeaderInfo.NgayBatDauNamTaiChinh);
                            // Previous quarter: quarter 1 of 2024 steps back to quarter 4 of 2023,
                            // and quarter 3 of 2024 to quarter 2 of 2024.
                            if (IntQuy == 1)
                            {
                                IntQuy = 4;
                                IntNam--;
                            }
                            else
                            {
                                IntQuy--;
                            }
                            string namSauNamDangKy = "";
                            // The quarter file is searched only when the dictionary's year for
                            // that quarter key equals the stepped-back year; a missing key leaves
                            // namSauNamDangKy null.
                            KyPhuongPhapTinh.TryGetValue(IntQuy.ToString(), out namSauNamDangKy);
                            if (IntNam == ConvertHelpers.ConvertToInt(namSauNamDangKy, 0))
                            {
                                string file = ToKhaiInfo.SheetInfos[sheetIndex].DataFile + "_Q0" + (IntQuy) + namSauNamDangKy;
                                string check = ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                                if (dir.Exists)
                                {
                                    FileInfo[] files1 = dir.GetFiles();
                                    if (files1.Length > 0)
                                    {
                                        foreach (FileInfo file1 in files1)
                                        {
                                            // A match needs both DataFile + "_Q0" + quarter + year
                                            // and the version suffix in its name, for example
                                            // "X_Q042023" and "201.xml". The first match becomes
                                            // the quarter path; otherwise the base path remains.
                                            if (file1.Name.Contains(file) && file1.Name.Contains(check))
                                            {
                                                filePathQuy = pathDataxml + "\\" + file1.Name;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        }
                }

                
                
                files.Add(filePath);
                files.Add(filePathQuy);
                files.Add(filePathNam);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return files;
        }

        /// <summary>
        /// Compares the sheet's entry columns with the prior-period values loaded by getSoKyTruoc,
        /// marks differing cells yellow, then sets the tab color. Comparisons run only for unlocked
        /// cells of template rows, and only when the related file exists. When isCheck is false or
        /// the values match, the cell's mark is cleared through RemoveValidate. A cell already pink
        /// is not turned yellow.
        /// </summary>
        private void checkSoNamTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isCheck)
        {
            try
            {
                int colError = 0;

                SheetView sheetView = winFpSpread.Sheets[sheetIndex];

                List<string> files = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                string filePathNam = files[2];

                int cellA = 0, cellB = 0, cellC = 0;
                int cellAQuy = 0, cellBQuy = 0, cellCQuy = 0, cellAtypeS2a = 0, cellBtypeS2a = 0;


                if (sheetIndex == 0)
                {
                    cellA = HTKKFile.ColumnLettersToIndex("R");
                    cellB = HTKKFile.ColumnLettersToIndex("W");
                    cellC = HTKKFile.ColumnLettersToIndex("AC");
                }

                if (sheetIndex == 2 || sheetIndex == 3)
                {
                    cellA = HTKKFile.ColumnLettersToIndex("R");
                    cellB = HTKKFile.ColumnLettersToIndex("W");
                    cellC = HTKKFile.ColumnLettersToIndex("AC");
                }
                if (sheetIndex == 1)
                {
                    // Sheet 1 checks against the period file instead of the year file, the same
                    // file getSoKyTruoc loads for it.
                    filePathNam = files[0];
                    cellA = HTKKFile.ColumnLettersToIndex("I");
                    cellB = HTKKFile.ColumnLettersToIndex("J");
                    cellC = HTKKFile.ColumnLettersToIndex("P");
                    cellAQuy = HTKKFile.ColumnLettersToIndex("M");
                    cellBQuy = HTKKFile.ColumnLettersToIndex("Q");
                    cellCQuy = HTKKFile.ColumnLettersToIndex("R");

                    cellAtypeS2a = HTKKFile.ColumnLettersToIndex("N");
                    cellBtypeS2a = HTKKFile.ColumnLettersToIndex("S");
                }

                // The message codes attached to marks come from the text of E48 and E53 on the
                // last sheet: E48 for the entry-column and N checks, E53 for the quarter check.
                string removeMsgCode = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string errorCode = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[52, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];

                for (int i = 1; i < sheetInfo.StaticCells.Count; i++)
                {
                    // For each template cell in the entry column (W, or J on sheet 1), compares
                    // its value with column C of the same row (AC, or P). Example: W60 = 1000 and
                    // AC60 = 900 with isCheck true mark W60 yellow and raise colError to 1.
                    if (File.Exists(filePathNam) && sheetInfo.StaticCells[i].CellTemplate.ColIndex == cellB && !sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, cellB - 1].Locked)
                    {
                        string value = GeneralFunctions.GetValueCustom(sheetView, sheetInfo.StaticCells[i].CellTemplate.RowIndex, cellB, "NumberCellType");
                        object value1 = sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, cellC - 1].Value;
                        if (ConvertHelpers.ConvertToDouble(value) != ConvertHelpers.ConvertToDouble(value1) && isCheck)
                        {
                            if (sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, cellB - 1].BackColor != System.Drawing.Color.Pink)
                            {
                                colError = 1;
                                // SetNodeBackGroundYellow takes zero-based row and column, unlike
                                // GetValueCustom above, which takes 1-based ones.
                                HTKKFile.SetNodeBackGroundYellow(sheetView, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, cellB - 1, removeMsgCode);
                            }
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheetView, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, cellB - 1, false);
                        }

                    }

                    // Compares N with S on sheet 1 when the period file exists; on other sheets
                    // cellAtypeS2a is left at 0.
                    if (File.Exists(files[0]) && sheetInfo.StaticCells[i].CellTemplate.ColIndex == cellAtypeS2a && !sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, cellAtypeS2a - 1].Locked)
                    {
                        string value = GeneralFunctions.GetValueCustom(sheetView, sheetInfo.StaticCells[i].CellTemplate.RowIndex, cellAtypeS2a, "NumberCellType");
                        object value1 = sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, cellBtypeS2a - 1].Value;
                        if (ConvertHelpers.ConvertToDouble(value) != ConvertHelpers.ConvertToDouble(value1) && isCheck)
                        {
                            if (sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, cellAtypeS2a - 1].BackColor != System.Drawing.Color.Pink)
                            {
                                colError = 1;
                                HTKKFile.SetNodeBackGroundYellow(sheetView, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, cellAtypeS2a - 1, removeMsgCode);
                            }
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheetView, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, cellAtypeS2a - 1, false);
                        }

                    }

                    // On sheet 1, when the quarter file exists, column M is compared with R, and
                    // mismatches carry the E53 code.
                    if (File.Exists(files[1]) && sheetIndex == 1)
                    {
                        if (sheetInfo.StaticCells[i].CellTemplate.ColIndex == cellAQuy && !sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, cellB - 1].Locked)
                        {
                            string value = GeneralFunctions.GetValueCustom(sheetView, sheetInfo.StaticCells[i].CellTemplate.RowIndex, cellAQuy, "NumberCellType");
                            object value1 = sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, cellCQuy - 1].Value;
                            if (ConvertHelpers.ConvertToDouble(value) != ConvertHelpers.ConvertToDouble(value1) && isCheck)
                            {
                                if (sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, cellAQuy - 1].BackColor != System.Drawing.Color.Pink)
                                {
                                    colError = 1;
                                    HTKKFile.SetNodeBackGroundYellow(sheetView, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, cellAQuy - 1, errorCode);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheetView, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, cellAQuy - 1, false);
                            }
                        }
                    }
                }

                // colError is only set to 0 or 1 in this method. For level 1 a yellow or pink tab
                // is left as it is, but level 0 resets the tab to white, even from pink.
                if (colError == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink) return;

                if (colError == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow) return;

                if (colError == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (colError == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else if (colError == 0)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the Validate callers continue.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// After an XML import, copies the declaration period start and end from TTinChung into S30
        /// and U30 on sheet 0.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung)
        {
            try
            {
                // Tờ 1
                SheetView sheetView1 = winFpSpread.Sheets[0];

                sheetView1.Cells[GeneralFunctions.ArrayCellId("S_30")[1], GeneralFunctions.ArrayCellId("S_30")[0]].Value = TTinChung.kyKKhaiTuNgay;
                sheetView1.Cells[GeneralFunctions.ArrayCellId("U_30")[1], GeneralFunctions.ArrayCellId("U_30")[0]].Value = TTinChung.kyKKhaiDenNgay;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Row bounds kept as begin/end pairs for two ranges, 53 to 171 and 172 to 249, plus an Exp
        /// set whose first range starts at row 54 instead of 53.
        /// </summary>
        private int rowBeginLT = 53;
        private int rowEndLT = 171;
        private int rowBeginKLT = 172;
        private int rowEndKLT = 249;
        private int rowBeginLTExp = 54;
        private int rowEndLTExp = 171;
        private int rowBeginKLTExp = 172;
        private int rowEndKLTExp = 249;
        private HTKKCMCToKhaiInfo tKhaiInfoOld = new HTKKCMCToKhaiInfo();
    }
}
