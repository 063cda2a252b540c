/*
 * Drives a four-sheet FarPoint Spread financial report form plus a trailing sheet that holds
 * period dates. It rewrites report dates in exported XML into year-month-day form and adjusts
 * cells when the form is shown, exported or edited. It also compares entered figures with figures
 * saved for an earlier period. isValidDuLieuTK calls Validate_0 to Validate_3, and each one reads
 * a flag cell on its sheet and passes it to checkSoNamTruoc, which colours differing cells and the
 * sheet tab. ButtonClick_N handles a click on the same flag cell by calling getSoKyTruoc, which
 * loads a saved file located by getPathDataFileOld. That call fills the comparison columns that
 * checkSoNamTruoc later reads, so a check run before any load compares against whatever those
 * columns already hold.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Linq;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using Newtonsoft.Json;
using System.IO;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Each handler gets the spreadsheet and the declaration objects as parameters and works on
    /// them directly. CellChange_0 is static, so it can be called without an instance.
    /// </summary>
    public class Tt200FinancialReportForm
    {
        /// <summary>
        /// Two row ranges that meet: the first ends at 171 and the second starts at 172. The Exp
        /// copies use the same bounds, except that the first one starts at 54 instead of 53.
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

        /// <summary>
        /// Has the same signature as the other ExportXML_N handlers; its body does nothing to the
        /// node, so only the shared log-and-rethrow path remains.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {

            }
            catch (Exception ex)
            {
                // Every handler logs the failure under its own method name and then rethrows the
                // same exception object, so the caller still sees it.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Rewrites the ngayLap text under PL_KQHDSXKD/PhanKy of the given node in place, turning a
        /// day/month/year date into year-month-day form. PeriodInfo is not read.
        /// </summary>
        public void ExportXML_1(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // The XPath is relative to xmlNode, so the caller must pass the parent of
                // PL_KQHDSXKD. If the path is absent, the method returns without changes.
                XmlNode XngayLapCtieu = xmlNode.SelectSingleNode("PL_KQHDSXKD/PhanKy/ngayLap");

                if (XngayLapCtieu != null)
                {
                    string ngayLapTK = XngayLapCtieu.InnerText;

                    // Text shorter than 8 characters is left as it is. Only text of 8 characters
                    // or more is rewritten.
                    if (ngayLapTK.Length >= 8)
                    {
                        // A day/month/year text is split on '/' into year, month and day, the
                        // month and day padded to two digits. Other text of 8 characters or more
                        // takes 4 characters from position 4 as the year and the single
                        // characters at positions 2 and 0, without any check.
                        string[] parts = ngayLapTK.Split('/');
                        // Example: "5/3/2024" splits into 5, 3 and 2024. The month and day are
                        // padded, so it becomes "2024-03-05".
                        XngayLapCtieu.InnerText = parts.Length == 3 ? parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0') : ngayLapTK.Substring(4, 4) + "-" + (ngayLapTK.Substring(2, 1)).PadLeft(2, '0') +
                                                  "-" + (ngayLapTK.Substring(0, 1)).PadLeft(2, '0');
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
        /// Same date rewrite as ExportXML_1, for the PL_LCTTTT section.
        /// </summary>
        public void ExportXML_2(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // Same rule as ExportXML_1: the XPath is relative to the node passed in, and if
                // the path is absent nothing changes.
                XmlNode XngayLapCtieu = xmlNode.SelectSingleNode("PL_LCTTTT/PhanKy/ngayLap");

                if (XngayLapCtieu != null)
                {
                    string ngayLapTK = XngayLapCtieu.InnerText;

                    if (ngayLapTK.Length >= 8)
                    {
                        string[] parts = ngayLapTK.Split('/');
                        // Example: "15/12/2023" becomes "2023-12-15". A single-digit day such as
                        // "1/12/2023" is padded to give "2023-12-01".
                        XngayLapCtieu.InnerText = parts.Length == 3 ? parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0') : ngayLapTK.Substring(4, 4) + "-" + (ngayLapTK.Substring(2, 1)).PadLeft(2, '0') +
                                                  "-" + (ngayLapTK.Substring(0, 1)).PadLeft(2, '0');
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
        /// Same date rewrite as ExportXML_1, for the PL_LCTTGT section.
        /// </summary>
        public void ExportXML_3(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // Same lookup as the other two date handlers; a missing PL_LCTTGT/PhanKy/ngayLap
                // node leaves the document untouched.
                XmlNode XngayLapCtieu = xmlNode.SelectSingleNode("PL_LCTTGT/PhanKy/ngayLap");

                if (XngayLapCtieu != null)
                {
                    string ngayLapTK = XngayLapCtieu.InnerText;

                    if (ngayLapTK.Length >= 8)
                    {
                        string[] parts = ngayLapTK.Split('/');
                        // Example: "7/1/2024" becomes "2024-01-07"; the day and month are each
                        // padded to two digits.
                        XngayLapCtieu.InnerText = parts.Length == 3 ? parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0') : ngayLapTK.Substring(4, 4) + "-" + (ngayLapTK.Substring(2, 1)).PadLeft(2, '0') +
                                                  "-" + (ngayLapTK.Substring(0, 1)).PadLeft(2, '0');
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
        /// Prepares the export spreadsheet. Only the first sheet changes, and only when the unit
        /// code is exactly "VND". Sheet row 38 (index 37) has its L and O text cleared. O through R
        /// are then painted one light grey for fill, text and bevel border, so they blend into the
        /// background, and O is locked.
        /// </summary>
        public void SetFPSpreadExp(FpSpread winFpExp, List<HTKKCMCSheetInfo> sheetInfos, HTKKPeriodInfo PeriodInfo,
                                   HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKHeaderInfo HTKKHeaderInfo)
        {
            try
            {
                int i = 0;

                // The loop stops one short of Sheets.Count, so the last sheet is never paired with
                // a sheetInfos entry. sheetInfos needs at least Sheets.Count - 1 items, or the
                // indexing throws.
                for (i = 0; i < winFpExp.Sheets.Count - 1; i++)
                {
                    SheetView sheet = winFpExp.Sheets[i];
                    HTKKCMCSheetInfo sheetInfo = sheetInfos[i];
                    // The loop visits every sheet but changes only sheet 0.
                    if (i == 0)
                    {
                        if (PeriodInfo.DonViTinhMa == "VND")
                        {
                            // Each index from ColumnLettersToIndex is reduced by 1 before it is
                            // used in Cells, so it is treated as one-based. "L" gives 12, which
                            // becomes column index 11.
                            sheet.Cells[37, HTKKFile.ColumnLettersToIndex("L") - 1].Text = "";
                            sheet.Cells[37, HTKKFile.ColumnLettersToIndex("O") - 1].Text = "";

                            Color color = Color.FromArgb(240, 240, 240);
                            sheet.Cells[37, HTKKFile.ColumnLettersToIndex("O") - 1].BackColor = color;
                            sheet.Cells[37, HTKKFile.ColumnLettersToIndex("O") - 1].ForeColor = color;
                            sheet.Cells[37, HTKKFile.ColumnLettersToIndex("O") - 1].Border = new BevelBorder(BevelBorderType.Raised, color, color);
                            sheet.Cells[37, HTKKFile.ColumnLettersToIndex("P") - 1].Border = new BevelBorder(BevelBorderType.Raised, color, color);
                            sheet.Cells[37, HTKKFile.ColumnLettersToIndex("Q") - 1].Border = new BevelBorder(BevelBorderType.Raised, color, color);
                            sheet.Cells[37, HTKKFile.ColumnLettersToIndex("R") - 1].Border = new BevelBorder(BevelBorderType.Raised, color, color);
                            // Only O is locked here. P to R get the grey border but keep their
                            // lock state.
                            sheet.Cells[37, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                        }
                    }
                }
                // Leaves the first sheet active once the adjustments are done.
                winFpExp.ActiveSheetIndex = 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Rows 152 and 153 are one-based sheet rows, so row 152 is at index 151. When both values
        /// in a column sum to zero, the total cell in index 150 of that column is opened for manual
        /// entry. An empty cell counts as 0.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // SheetInfos and Sheets are both indexed at 0. Both must have at least one entry,
                // or an exception is logged and rethrown.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sheet = winFpSpread.Sheets[0];
                // Columns R and W, converted to zero-based indices for Cells.
                int[] colIndex = new int[] { HTKKFile.ColumnLettersToIndex("R") - 1, HTKKFile.ColumnLettersToIndex("W") - 1 };
                int[] rowLoaiCK = new int[] { 152, 153 };

                // Reads Value, not displayed Text. Example: R152 at 1,000 and R153 at -1,000 also
                // sum to 0, so the total cell stays open even though both rows are filled.
                double nguyenTeKy = ConvertHelpers.ConvertToDouble(sheet.Cells[rowLoaiCK[0] - 1, colIndex[0]].Value);
                double doiGiaKy = ConvertHelpers.ConvertToDouble(sheet.Cells[rowLoaiCK[1] - 1, colIndex[0]].Value);

                if ((nguyenTeKy + doiGiaKy) == 0)
                {
                    // This method only unlocks the total cells. Locking them and giving them a
                    // formula happens in CellChange_0 when the rows are edited.
                    sheet.Cells[rowLoaiCK[0] - 2, colIndex[0]].Locked = false;
                }
                double nguyenTeNamTruoc = ConvertHelpers.ConvertToDouble(sheet.Cells[rowLoaiCK[0] - 1, colIndex[1]].Value);
                double doiGiaNamTruoc = ConvertHelpers.ConvertToDouble(sheet.Cells[rowLoaiCK[1] - 1, colIndex[1]].Value);

                if ((nguyenTeNamTruoc + doiGiaNamTruoc) == 0)
                {
                    sheet.Cells[rowLoaiCK[0] - 2, colIndex[1]].Locked = false;
                }

                // ArrayCellId gives the zero-based column first and the row second, as
                // ButtonClick_0 shows by comparing them with the clicked cell. GetValueCustom
                // takes a one-based row and column, hence the +1 on each.
                int[] arrCell = GeneralFunctions.ArrayCellId("D_52");
                string soliepLienCac = GeneralFunctions.GetValueCustom(sheet, arrCell[1] + 1, arrCell[0] + 1, "2");
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Sheet 1 counterpart: it reads the flag cell B_17, the cell that Validate_1 and
                // ButtonClick_1 also use.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                SheetView sheet = winFpSpread.Sheets[1];

                int[] arrCell_17 = GeneralFunctions.ArrayCellId("B_17");
                string soliepLienCac_17 = GeneralFunctions.GetValueCustom(sheet, arrCell_17[1] + 1, arrCell_17[0] + 1, "2");
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Sheet 2 counterpart: it reads flag cell C_38, which Validate_2 and ButtonClick_2
                // also use.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                SheetView sheet = winFpSpread.Sheets[2];

                int[] arrCell_37 = GeneralFunctions.ArrayCellId("C_38");
                string soliepLienCac_37 = GeneralFunctions.GetValueCustom(sheet, arrCell_37[1] + 1, arrCell_37[0] + 1, "2");
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Sheet 3 counterpart: it reads flag cell C_42, which Validate_3 and ButtonClick_3
                // also use.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[3];
                SheetView sheet = winFpSpread.Sheets[3];
                int[] arrCell_41 = GeneralFunctions.ArrayCellId("C_42");
                string soliepLienCac_41 = GeneralFunctions.GetValueCustom(sheet, arrCell_41[1] + 1, arrCell_41[0] + 1, "2");
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Runs the sheet checks, then applies the warning levels in levelWarning to the tab
        /// colours. Validate_0 always runs. Sheets 1 to 3 are checked only when their sheet info is
        /// not null, but SheetInfos must still have at least four entries to be indexed.
        /// </summary>
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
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

                // When sheets 2 and 3 are both visible, both tabs turn pink and message 0395 is
                // shown modally. A level 2 or level 1 entry below keeps that pink, but a level 0
                // entry for either index resets it to white.
                if (winFpSpread.Sheets[2].Visible && winFpSpread.Sheets[3].Visible)
                {
                    winFpSpread.TabStrip[2].BackColor = Color.Pink;
                    winFpSpread.TabStrip[3].BackColor = Color.Pink;

                    frmMessage msg = new frmMessage("0395", "3", "1", "Thông báo");
                    msg.ShowDialog();
                }

                int sheet_idx, level;
                // Keys are tab indices and values are levels. Example: value 1 turns a white tab
                // yellow, leaves a yellow tab alone, and leaves a pink tab pink because no branch
                // below matches. Values other than 0, 1 and 2 change nothing.
                foreach(KeyValuePair<int, int> entry in levelWarning)
                {
                    sheet_idx = entry.Key;
                    level = entry.Value;

                    //Giu nguyen mau, loi
                    if (level == 2 && winFpSpread.TabStrip[sheet_idx].BackColor == Color.Pink)
                    {
                        continue;
                    }

                    //Giu nguyen mau, canh bao
                    if (level == 1 && winFpSpread.TabStrip[sheet_idx].BackColor == Color.Yellow)
                    {
                        continue;
                    }

                    //Cap nhat lai mau
                    if (level == 2 && winFpSpread.TabStrip[sheet_idx].BackColor != Color.Pink)
                        winFpSpread.TabStrip[sheet_idx].BackColor = Color.Pink;
                    else if (level == 1 && winFpSpread.TabStrip[sheet_idx].BackColor == Color.White)
                    {
                        winFpSpread.TabStrip[sheet_idx].BackColor = Color.Yellow;
                    }
                    else if (level == 0)
                    {
                        winFpSpread.TabStrip[sheet_idx].BackColor = Color.White;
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
        /// Checks sheet 0 against the earlier-period file through checkSoNamTruoc. The D_52 flag
        /// decides whether differences are reported or cleared.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 0;

                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                int rowIndex = 0;
                int colIndex = HTKKFile.ColumnLettersToIndex("AC");
                int colIndexKT = HTKKFile.ColumnLettersToIndex("W");
                int colIndexTKT = HTKKFile.ColumnLettersToIndex("O");
                int rowIndexKTNTK = 38;

                string ngayCuoiKy = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[45-1, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                int[] arrCell_53 = GeneralFunctions.ArrayCellId("D_52");
                string soliepLienCac_53 = GeneralFunctions.GetValueCustom(sheet, arrCell_53[1] + 1, arrCell_53[0] + 1, "2");
                // Convert.ToBoolean accepts only "True" or "False" in any letter case, with
                // surrounding spaces allowed; a null string gives false. Any other text throws,
                // and the error is logged and rethrown. checkSoNamTruoc swallows its own errors.
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex, Convert.ToBoolean(soliepLienCac_53));

                // rowIndex is set to 0 above and never changed, so this branch sets tab 0
                // white after checkSoNamTruoc has run, unless that check set it yellow.
                if (rowIndex == 2 && winFpSpread.TabStrip[0].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (rowIndex == 1 && winFpSpread.TabStrip[0].BackColor == Color.White)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else if (rowIndex == 0 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Yellow)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 1;
                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                int colIndex = HTKKFile.ColumnLettersToIndex("B") - 1;
                int[] rowLoaiCK = new int[] { 16 };

                int[] arrCell_17 = GeneralFunctions.ArrayCellId("B_17");
                string soliuLienQuan_17 = GeneralFunctions.GetValueCustom(sheet, arrCell_17[1] + 1, arrCell_17[0] + 1, "2");

                // The same flag rule as Validate_0 applies: text other than True or False throws
                // before the check runs.
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, Convert.ToBoolean(soliuLienQuan_17));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Sheet 2 counterpart. Flag cell C_38 turns the check against the saved earlier file on or
        /// off.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 2;
                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                int colIndex = HTKKFile.ColumnLettersToIndex("C") - 1;
                int rowLoaiCK = 37;

                //Sheet Chi tieu bao cao luu chuyen tien te
                int[] arrCell_38 = GeneralFunctions.ArrayCellId("C_38");
                string soliepLienQuan_38 = GeneralFunctions.GetValueCustom(sheet, arrCell_38[1] + 1, arrCell_38[0] + 1, "2");

                // checkSoNamTruoc compares W with AI on this sheet, the same columns it uses for
                // sheets 0 and 3.
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, Convert.ToBoolean(soliepLienQuan_38));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Sheet 3 counterpart. Flag cell C_42 turns the check on or off.
        /// </summary>
        public void Validate_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 3;
                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                int colIndex = HTKKFile.ColumnLettersToIndex("C") - 1;
                int rowLoaiCK = 41;

                int[] arrCell_41 = GeneralFunctions.ArrayCellId("C_42");
                string soliepLienQuan_41 = GeneralFunctions.GetValueCustom(sheet, arrCell_41[1] + 1, arrCell_41[0] + 1, "2");

                // The sheet index is passed as the literal 3, matching sheetIndex above.
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, Convert.ToBoolean(soliepLienQuan_41));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Acts only when the click lands on flag cell D_52. idxRow and idxCol are zero-based, like
        /// the ArrayCellId result. The flag is read at the moment of the call.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                                    HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                int[] arrCell_53 = GeneralFunctions.ArrayCellId("D_52");
                string soliepLienCac_53 = GeneralFunctions.GetValueCustom(sheet, arrCell_53[1] + 1, arrCell_53[0] + 1, "2");
                if (idxCol == arrCell_53[0] && idxRow == arrCell_53[1])
                {
                    // With isReadDataFile false, saved values are written both to the comparison
                    // column and to the editable W column. With the flag false, every W cell on a
                    // template row is set to 0 instead.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, false, Convert.ToBoolean(soliepLienCac_53), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                                    HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[1];
                int[] arrCell_17 = GeneralFunctions.ArrayCellId("B_17");
                string soliepLienQuan_17 = GeneralFunctions.GetValueCustom(sheet, arrCell_17[1] + 1, arrCell_17[0] + 1, "2");
                // Compares the zero-based clicked position with B_17. Any other cell on sheet 1 is
                // ignored.
                if (idxCol == arrCell_17[0] && idxRow == arrCell_17[1])
                {
                    // For sheet 1, getSoKyTruoc reads the current-path file for both passes. The
                    // first pass fills J and N from I, and the second fills L and Q from K.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, false, Convert.ToBoolean(soliepLienQuan_17), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                                    HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[2];
                int[] arrCell_38 = GeneralFunctions.ArrayCellId("C_38");
                string soliepLienQuan_38 = GeneralFunctions.GetValueCustom(sheet, arrCell_38[1] + 1, arrCell_38[0] + 1, "2");
                // Only a click on C_38 starts a load. The flag must still parse as a boolean, or
                // the handler throws.
                if (idxCol == arrCell_38[0] && idxRow == arrCell_38[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, false, Convert.ToBoolean(soliepLienQuan_38), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                                    HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[3];
                int[] arrCell_42 = GeneralFunctions.ArrayCellId("C_42");
                string soliepLienQuan_42 = GeneralFunctions.GetValueCustom(sheet, arrCell_42[1] + 1, arrCell_42[0] + 1, "2");
                // Only a click on C_42 starts a load for sheet 3, using the same R, W and AI
                // mapping as sheet 2.
                if (idxCol == arrCell_42[0] && idxRow == arrCell_42[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, false, Convert.ToBoolean(soliepLienQuan_42), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Handles an edit on sheet 0. The total-cell logic uses the active cell, while the sign
        /// flip uses iRow and iCol, which are taken as one-based.
        /// </summary>
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                int NguyenTeCotSoCuoiNam = HTKKFile.ColumnLettersToIndex("R")-1;
                int NguyenTeCotSoDauNam = HTKKFile.ColumnLettersToIndex("W")-1;
                int[] rowLoaiCK = { 152, 153 };
                // Builds an address such as "R152" from the active cell's zero-based indices plus
                // 1, so it matches the one-based rows in rowLoaiCK.
                string rowCount = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1);
                

                // Example: R152 set to 200 with R153 at 0 gives a nonzero sum, so R151 (index 150)
                // is locked and given the formula R152+R153. If both are then cleared, the sum is
                // 0 and R151 is unlocked but keeps its formula.
                if (rowCount == ("R" + rowLoaiCK[0]) || rowCount == ("R" + rowLoaiCK[1]))
                {
                    // Reads displayed Text through ConvertToDouble1, whereas AutoBindData_0 reads
                    // Value through ConvertToDouble for the same cells.
                    double nguyenTeKy = ConvertHelpers.ConvertToDouble1(sheet.Cells[rowLoaiCK[0] - 1, NguyenTeCotSoCuoiNam].Text);
                    double doiGiaKy = ConvertHelpers.ConvertToDouble1(sheet.Cells[rowLoaiCK[1] - 1, NguyenTeCotSoCuoiNam].Text);

                    if ((nguyenTeKy + doiGiaKy) != 0)
                    {
                        if(rowLoaiCK[0]==152)
                        {
                            sheet.Cells[rowLoaiCK[0] - 2, NguyenTeCotSoCuoiNam].Locked = true;
                            sheet.Cells[rowLoaiCK[0] - 2, NguyenTeCotSoCuoiNam].Formula = "R152+R153";
                        }
                    }
                    else
                    {
                        sheet.Cells[rowLoaiCK[0] - 2, NguyenTeCotSoCuoiNam].Locked = false;
                    }
                }
                // Same rule for the W column: W151 gets the formula W152+W153 whenever W152 and
                // W153 do not sum to 0.
                if (rowCount == ("W" + rowLoaiCK[0]) || rowCount == ("W" + rowLoaiCK[1]))
                {
                    double nguyenTeNamTruoc = ConvertHelpers.ConvertToDouble1(sheet.Cells[rowLoaiCK[0] - 1, NguyenTeCotSoDauNam].Text);
                    double doiGiaNamTruoc = ConvertHelpers.ConvertToDouble1(sheet.Cells[rowLoaiCK[1] - 1, NguyenTeCotSoDauNam].Text);

                    if ((nguyenTeNamTruoc + doiGiaNamTruoc) != 0)
                    {
                        if (rowLoaiCK[0] == 152)
                        {
                            sheet.Cells[rowLoaiCK[0] - 2, NguyenTeCotSoDauNam].Locked = true;
                            sheet.Cells[rowLoaiCK[0] - 2, NguyenTeCotSoDauNam].Formula = "W152+W153";
                            sheet.Cells[rowLoaiCK[0] - 2, NguyenTeCotSoDauNam].Locked = true;
                        }
                    }
                    else
                    {
                        sheet.Cells[rowLoaiCK[0] - 2, NguyenTeCotSoDauNam].Locked = false;

                    }
                }

                // Cells in this list must hold negative amounts, so a positive entry is flipped.
                // Example: typing 500 into R_62 stores -500. The lookup matches a whole "Col_Row"
                // entry of the list, and iRow and iCol are taken as one-based.
                string control_attribute = "R_62;W_62;R_71;W_71;R_75;W_75;R_90;W_90;R_94;W_94;R_97;W_97;R_100;W_100;R_103;W_103;R_111;W_111;R_157;W_157;R_237;W_237";
                string control_merge_col = "I_40;J_40;I_41;J_41";

                // The flip runs only while sheet 0 is the active sheet, whichever sheet raised the
                // event.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    // Example: iCol 18 and iRow 62 give "R_62". That entry is in the list, so a
                    // value of 500 becomes -500. Zero or negative values are left as they are. The
                    // semicolons around both strings stop "R_6" from matching inside "R_62".
                    string cell_temp = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow.ToString();
                    if (((";" + control_attribute + ";").IndexOf(";" + cell_temp + ";") >= 0) && ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
                    {
                        winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * -1;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                string control_attribute = "R_62;W_62;R_71;W_71;R_75;W_75;R_90;W_90;R_94;W_94;R_97;W_97;R_100;W_100;R_103;W_103;R_111;W_111;R_157;W_157";
                string control_I = "I_24;I_26;I_32;I_35;I_36;I_39";

                string control_merge_col = "I_40;J_40;I_41;J_41;K_40;L_40;K_41;L_41";

                if (winFpSpread.ActiveSheetIndex == 1)
                {
                    string cell_temp = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow.ToString();
                   
                    string column_I = "I###+O###";

                    // iCol is compared with the one-based index of I, so it is treated as
                    // one-based.
                    if ((int)iCol == HTKKFile.ColumnLettersToIndex("I"))
                    {
                        winFpSpread.ActiveSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("K") - 1].Formula = column_I.Replace("###", iRow.ToString());
                    }
                }
            }

            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
            
        }

        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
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

        #region check nam truoc

        /// <summary>
        /// Fills a sheet's comparison columns from saved data files located by getPathDataFileOld.
        /// The first pass copies each saved cell in the source column into the comparison column
        /// and, unless isReadDataFile is set, into the value column. If the file is missing or
        /// isCheckLayDl is false, the value column is set to 0 instead. A second pass, acting only
        /// on sheet 1, does the same from the current-path file for column K. Errors are logged and
        /// not rethrown.
        /// </summary>
        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                                      HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isReadDataFile, bool isCheckLayDl,
                                      bool callIsCheck)
        {
            try
            {
                // The list order is current, 01TL, old. If getPathDataFileOld failed early and
                // returned fewer items, this indexing throws and the catch below only logs.
                List<string> Paths = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                string filePathCurrent = Paths[0];
                string filePath01Tl = Paths[1];
                string filePathOld = Paths[2];

                // Sheet 0 reads the file found by prefix search. Sheets 1 to 3 switch to the
                // current path, which is built from the prior year's period.
                string filePathPhuThugeted = filePathOld;

                SheetView sheet = winFpSpread.Sheets[sheetIndex];

                int ColumnBegin = 0;
                int ColumnValue = 0;
                int ColumnValueExp = 0;
                int ColumnBegin1 = 0;
                int ColumnValue1 = 0;
                int ColumnBegin1_01TL = 0;
                int ColumnValue1_01Tl = 0;
                int ColumnValue1Exp = 0;
                string controlI = "";

                // Sheets 0, 2 and 3 share R as the source, W as the value column and AI as the
                // comparison column.
                if (sheetIndex == 0)
                {
                    ColumnBegin = HTKKFile.ColumnLettersToIndex("R");
                    ColumnValue = HTKKFile.ColumnLettersToIndex("W");
                    ColumnValueExp = HTKKFile.ColumnLettersToIndex("AI");
                }
                if (sheetIndex == 2 || sheetIndex == 3)
                {
                    filePathPhuThugeted = filePathCurrent;
                    ColumnBegin = HTKKFile.ColumnLettersToIndex("R");
                    ColumnValue = HTKKFile.ColumnLettersToIndex("W");
                    ColumnValueExp = HTKKFile.ColumnLettersToIndex("AI");
                }
                if (sheetIndex == 1)
                {
                    filePathPhuThugeted = filePathCurrent;
                    ColumnBegin = HTKKFile.ColumnLettersToIndex("I");
                    ColumnValue = HTKKFile.ColumnLettersToIndex("J");
                    ColumnValueExp = HTKKFile.ColumnLettersToIndex("N");
                    ColumnBegin1 = HTKKFile.ColumnLettersToIndex("K");
                    ColumnValue1 = HTKKFile.ColumnLettersToIndex("O");
                    ColumnBegin1_01TL = HTKKFile.ColumnLettersToIndex("P");
                    ColumnValue1_01Tl = HTKKFile.ColumnLettersToIndex("L");
                    ColumnValue1Exp = HTKKFile.ColumnLettersToIndex("Q");
                    controlI = "I###+O###";
                }

                // The flag gates only the load. Without it, the else branch zeroes the value
                // column even when the file exists.
                if (File.Exists(filePathPhuThugeted) && isCheckLayDl)
                {
                    HTKKCMCSheetInfo sheetInfoOld = new HTKKCMCSheetInfo();
                    sheetInfoOld.GetDetailSheetInfo(filePathPhuThugeted);

                    // The loop starts at 1, so StaticCells[0] is never copied. Example: a saved
                    // cell in column R (index 18), sheet row 60, holding 1500 writes 1500 to AI60
                    // and, unless isReadDataFile is set, to W60.
                    for (int iMap = 1; iMap < sheetInfoOld.StaticCells.Count; iMap++)
                    {
                        if (sheetInfoOld.StaticCells[iMap].CellTemplate.ColIndex == ColumnBegin)
                        {
                            // RowIndex is one-based, like the column indices, so 1 is subtracted
                            // for Cells.
                            sheet.Cells[sheetInfoOld.StaticCells[iMap].CellTemplate.RowIndex - 1, ColumnValueExp-1].Value =
                            ConvertHelpers.ConvertToDouble(sheetInfoOld.StaticCells[iMap].Value);
                            if (!isReadDataFile)
                            {
                                sheet.Cells[sheetInfoOld.StaticCells[iMap].CellTemplate.RowIndex - 1, ColumnValue-1].Value =
                                ConvertHelpers.ConvertToDouble(sheetInfoOld.StaticCells[iMap].Value);
                            }
                        }

                    }
                }
                else
                {

                    // Uses the open form's own template cells to find which rows to zero, so the
                    // rows are known even without a saved file.
                    for (int iMap = 1; iMap < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; iMap++)
                    {
                        if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[iMap].CellTemplate.ColIndex == ColumnBegin)
                        {
                            if (!isReadDataFile)
                            {
                                sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[iMap].CellTemplate.RowIndex - 1, ColumnValue-1].Value = 0;
                            }
                        }
                    }
                }
                // Runs for every sheet, but the body acts only when sheetIndex is 1. The
                // isCheckLayDl flag is not checked here, so sheet 1's K pass loads whenever the
                // file exists.
                if (File.Exists(filePathCurrent))
                {
                    HTKKCMCSheetInfo sheetInfoOld = new HTKKCMCSheetInfo();
                    sheetInfoOld.GetDetailSheetInfo(filePathCurrent);
                    for (int iMap = 1; iMap < sheetInfoOld.StaticCells.Count; iMap++)
                    {
                        if (sheetIndex == 1)
                        {
                            if (sheetInfoOld.StaticCells[iMap].CellTemplate.ColIndex == ColumnBegin1)
                            {
                                // The saved K value goes to Q; with isReadDataFile false it also
                                // goes to L.
                                sheet.Cells[sheetInfoOld.StaticCells[iMap].CellTemplate.RowIndex - 1, ColumnValue1Exp-1].Value =
                                ConvertHelpers.ConvertToDouble(sheetInfoOld.StaticCells[iMap].Value);
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[sheetInfoOld.StaticCells[iMap].CellTemplate.RowIndex - 1, ColumnValue1_01Tl-1].Value =
                                    ConvertHelpers.ConvertToDouble(sheetInfoOld.StaticCells[iMap].Value);
                                }
                            }
                        }

                    }
                }
                else
                {
                    
                    // With no current-path file, sheet 1's L cells on K template rows are set to 0
                    // unless isReadDataFile is set.
                    for (int iMap = 1; iMap < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; iMap++)
                    {
                        if (sheetIndex == 1)
                        {
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[iMap].CellTemplate.ColIndex == ColumnBegin1)
                            {
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[iMap].CellTemplate.RowIndex - 1, ColumnValue1_01Tl-1].Value = 0;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }


        }

        /// <summary>
        /// Returns [current, 01TL, old] paths, in that order. All three start as the same current
        /// path and are replaced only when a match is found. If a period date is empty, all three are
        /// the current path. On an exception, the list may be partial.
        /// </summary>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                                        HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            List<string> Paths = new List<string>();
            try
            {
                // The base path is DATAFILES, then the taxpayer code from TTinChung, then the
                // sheet's DataFile name. The folder searched below uses HeaderInfo.mst instead.
                string filePathCurrent = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                string filePath01Tl = filePathCurrent;
                string filePathOld = filePathCurrent;

                string tungay0 = "";
                string denngay0 = "";

                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    Paths.Add(filePathCurrent);
                    Paths.Add(filePath01Tl);
                    Paths.Add(filePathOld);
                    return Paths;
                }
                // Example: TuNgay "01/01/2024" gives "01" + "01" + "2023" = "01012023". A date
                // with fewer than three slash parts throws, which leaves the list empty.
                tungay0 = PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0) - 1).ToString();

                denngay0 = PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2], 0) - 1).ToString();

                string path = HTKKConfig.DATAFILES + "\\" + HeaderInfo.mst;
                DirectoryInfo dir = new DirectoryInfo(path);
                if (sheetIndex == 0)
                {
                    // Example: DataFile "DF", Quy "1", Nam "2024", dates "01012023" and
                    // "31032023", and VersionXML "2.0.1" give
                    // "DF_Q012023_01012023_31032023_201.xml" appended to the base path.
                    filePathCurrent = filePathCurrent + "_Q0" + PeriodInfo.Quy +
                                          (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1) + "_" +
                                          tungay0 + "_" + denngay0 + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";

                    // Example: DataFile "DF_TL" with Nam 2024 gives the prefix "DF_2023_". The
                    // first directory entry whose name contains it wins, and GetFiles returns
                    // entries in no guaranteed order.
                    string prefixPath = ToKhaiInfo.SheetInfos[sheetIndex].DataFile.Replace("_DD", "").Replace("_TL", "") + "_" +
                        (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1) + "_";

                    if (dir.Exists)
                    {
                        FileInfo[] FileList = dir.GetFiles();
                        if (FileList.Length > 0)
                        {
                            foreach (FileInfo FI in FileList)
                            {
                                if (FI.Name.Contains(prefixPath))
                                {
                                    filePathOld = path + "\\" + FI.Name;
                                    break;
                                }
                            }
                        }
                    }
                }
                if (sheetIndex == 1 || sheetIndex == 2 || sheetIndex == 3)
                {
                    // Sheets 1 to 3 build the same prior-year current path as sheet 0. Only the
                    // 01TL path below is searched differently.
                    filePathCurrent = filePathCurrent + "_Q0" + PeriodInfo.Quy +
                                         (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1) + "_" +
                                         tungay0 + "_" + denngay0 + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";


                    int quy = ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0);
                    int nam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                    // Takes the month in which the quarter starts and uses it with the fiscal-year
                    // start date to build the quarter-to-year mapping.
                    int thangngaydauquy = GeneralFunctions.GetNgayDauQuy(quy, nam, 1, 1).Month;
                    Dictionary<string, string> NamTaiChinh = GeneralFunctions.GetQuyNamByThangNam(thangngaydauquy, nam, HeaderInfo.NgayBatDauNamTaiChinh);

                    // Steps back one quarter. Quarter 1 of 2024 becomes quarter 4 of 2023, and
                    // quarter 3 of 2024 becomes quarter 2 of 2024.
                    if (quy == 1)
                    {
                        quy = 4;
                        nam = nam - 1;
                    }
                    else
                    {
                        quy = quy - 1;
                    }
                    string namquykytruoc = "";
                    // The mapping is read by quarter number as text. TryGetValue leaves
                    // namquykytruoc null when that quarter is absent.
                    NamTaiChinh.TryGetValue(quy.ToString(), out namquykytruoc);
                    // The search runs only when the stepped-back year equals the year that the
                    // mapping gives for that quarter. Otherwise filePath01Tl stays the current
                    // path.
                    if (nam == ConvertHelpers.ConvertToInt(namquykytruoc, 0))
                    {
                        // Example: DataFile "DF", quarter 4, year "2023" give the prefix
                        // "DF_Q042023". A file must contain both this prefix and the version
                        // suffix to be picked.
                        string prefixByQuyNam = ToKhaiInfo.SheetInfos[sheetIndex].DataFile + "_Q0" + quy.ToString() + namquykytruoc;
                        string postfixByVersionXml = ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                        if (dir.Exists)
                        {
                            FileInfo[] FileList = dir.GetFiles();
                            if (FileList.Length > 0)
                            {
                                foreach (FileInfo FI in FileList)
                                {
                                    if (FI.Name.Contains(prefixByQuyNam) && FI.Name.Contains(postfixByVersionXml))
                                    {
                                        filePath01Tl = path + "\\" + FI.Name;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                }
                // Added in the order callers index: 0 is current, 1 is 01TL, 2 is old.
                Paths.Add(filePathCurrent);
                Paths.Add(filePath01Tl);
                Paths.Add(filePathOld);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return Paths;
        }

        /// <summary>
        /// Compares editable values with comparison columns that getSoKyTruoc filled. For each
        /// unlocked template cell, a different number with isCheck true turns the cell yellow
        /// unless it is already pink. Otherwise its validation mark is removed. The tab colour is
        /// then set from rowIndexWarning. Errors are logged and swallowed.
        /// </summary>
        private void checkSoNamTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                                      HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isCheck)
        {
            try
            {
                int rowIndexWarning = 0;

                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                
                // Sheets 0, 2 and 3 check that the prefix-search file exists. Sheet 1 switches to
                // the current path below.
                List<string> Paths = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                string filePathOld = Paths[2];

                int ColumnBegin = 0;
                int ColumnValue = 0;
                int ColumnValueExp = 0;
                int ColumnBegin1 = 0;
                int ColumnValue1 = 0;
                int ColumnValue1Exp = 0;
                int ColumnValue01Tl = 0;
                int ColumnValue01TlExp = 0;
                if (sheetIndex == 0 || sheetIndex == 2 || sheetIndex == 3)
                {
                    ColumnBegin = HTKKFile.ColumnLettersToIndex("R");
                    ColumnValue = HTKKFile.ColumnLettersToIndex("W");
                    ColumnValueExp = HTKKFile.ColumnLettersToIndex("AI");
                }
                // On sheet 1, the first loop compares J with N, the second compares L with Q, and
                // the block after it compares K with P.
                if (sheetIndex == 1)
                {
                    filePathOld = Paths[0];
                    ColumnBegin = HTKKFile.ColumnLettersToIndex("I");
                    ColumnValue = HTKKFile.ColumnLettersToIndex("J");
                    ColumnValueExp = HTKKFile.ColumnLettersToIndex("N");
                    ColumnBegin1 = HTKKFile.ColumnLettersToIndex("K");
                    ColumnValue1 = HTKKFile.ColumnLettersToIndex("O");
                    ColumnValue1Exp = HTKKFile.ColumnLettersToIndex("P");
                    ColumnValue01Tl = HTKKFile.ColumnLettersToIndex("L");
                    ColumnValue01TlExp = HTKKFile.ColumnLettersToIndex("Q");
                }

                // Reads E48 and E53 on the last sheet. E48 is passed when marking J, W or L cells,
                // and E53 when marking K cells.
                string ngayCuoiKy = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[48 - 1, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string ngayCuoiKyNamTruoc = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[53 - 1, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];

                // Starts at 1, like getSoKyTruoc, so the first template cell is never checked.
                // Both File.Exists calls run again for every template cell.
                for (int iMap = 1; iMap < sheetInfo.StaticCells.Count; iMap++)
                {
                    if (File.Exists(filePathOld))
                    {
                        // Example: W60 at 1,200 against AI60 at 1,000 with isCheck true marks W60
                        // yellow and sets the warning to 1. With isCheck false, the mark is
                        // removed even though the numbers differ.
                        if (sheetInfo.StaticCells[iMap].CellTemplate.ColIndex == ColumnValue && !sheet.Cells[sheetInfo.StaticCells[iMap].CellTemplate.RowIndex - 1, ColumnValue - 1].Locked)
                        {
                            string valueCurrent = GeneralFunctions.GetValueCustom(sheet, sheetInfo.StaticCells[iMap].CellTemplate.RowIndex, ColumnValue, "NumberCellType");
                            object valueExp = sheet.Cells[sheetInfo.StaticCells[iMap].CellTemplate.RowIndex - 1, ColumnValueExp - 1].Value;
                            if (ConvertHelpers.ConvertToDouble(valueCurrent) != ConvertHelpers.ConvertToDouble(valueExp) && isCheck)
                            {
                                if (sheet.Cells[sheetInfo.StaticCells[iMap].CellTemplate.RowIndex - 1, ColumnValue - 1].BackColor != Color.Pink)
                                {
                                    rowIndexWarning = 1;
                                    HTKKFile.SetNodeBackGroundYellow(sheet, sheetInfo.StaticCells[iMap].CellTemplate.RowIndex - 1, ColumnValue - 1, ngayCuoiKy);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet, sheetInfo.StaticCells[iMap].CellTemplate.RowIndex - 1, ColumnValue - 1, false);
                            }
                        }
                    }
                    // Only template cells in column L match here, since ColumnValue01Tl is set for
                    // sheet 1 alone. Its existence test uses the current path.
                    if (File.Exists(Paths[0]))
                    {
                        if (sheetInfo.StaticCells[iMap].CellTemplate.ColIndex == ColumnValue01Tl && !sheet.Cells[sheetInfo.StaticCells[iMap].CellTemplate.RowIndex - 1, ColumnValue01Tl - 1].Locked)
                        {
                            string valueCurrent = GeneralFunctions.GetValueCustom(sheet, sheetInfo.StaticCells[iMap].CellTemplate.RowIndex, ColumnValue01Tl, "NumberCellType");
                            object valueExp = sheet.Cells[sheetInfo.StaticCells[iMap].CellTemplate.RowIndex - 1, ColumnValue01TlExp - 1].Value;
                            if (ConvertHelpers.ConvertToDouble(valueCurrent) != ConvertHelpers.ConvertToDouble(valueExp) && isCheck)
                            {
                                if (sheet.Cells[sheetInfo.StaticCells[iMap].CellTemplate.RowIndex - 1, ColumnValue01Tl - 1].BackColor != Color.Pink)
                                {
                                    rowIndexWarning = 1;
                                    HTKKFile.SetNodeBackGroundYellow(sheet, sheetInfo.StaticCells[iMap].CellTemplate.RowIndex - 1, ColumnValue01Tl - 1, ngayCuoiKy);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet, sheetInfo.StaticCells[iMap].CellTemplate.RowIndex - 1, ColumnValue01Tl - 1, false);
                            }
                        }
                    }
                }
                //f01TL
                if (File.Exists(Paths[1]) && sheetIndex == 1)
                {
                    for (int iMap = 1; iMap < sheetInfo.StaticCells.Count; iMap++)
                    {
                        // Runs only for sheet 1 when the 01TL file exists. Its lock test reads the
                        // J cell of the row, while the compared and marked cell is K.
                        if (sheetInfo.StaticCells[iMap].CellTemplate.ColIndex == ColumnBegin1 && !sheet.Cells[sheetInfo.StaticCells[iMap].CellTemplate.RowIndex - 1, ColumnValue - 1].Locked)
                        {
                            string valueCurrent = GeneralFunctions.GetValueCustom(sheet, sheetInfo.StaticCells[iMap].CellTemplate.RowIndex, ColumnBegin1, "NumberCellType");
                            object valueExp = sheet.Cells[sheetInfo.StaticCells[iMap].CellTemplate.RowIndex - 1, ColumnValue1Exp - 1].Value;
                            if (ConvertHelpers.ConvertToDouble(valueCurrent) != ConvertHelpers.ConvertToDouble(valueExp) && isCheck)
                            {
                                if (sheet.Cells[sheetInfo.StaticCells[iMap].CellTemplate.RowIndex - 1, ColumnBegin1 - 1].BackColor != Color.Pink)
                                {
                                    rowIndexWarning = 1;
                                    // K cells are marked with the E53 date, not the E48 date used
                                    // above.
                                    HTKKFile.SetNodeBackGroundYellow(sheet, sheetInfo.StaticCells[iMap].CellTemplate.RowIndex - 1, ColumnBegin1 - 1, ngayCuoiKyNamTruoc);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet, sheetInfo.StaticCells[iMap].CellTemplate.RowIndex - 1, ColumnBegin1 - 1, false);
                            }
                        }
                    }
                }

                //set mau
                if (rowIndexWarning == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink)
                    return;
                // Example: one difference on a white tab turns it yellow, and on a pink tab leaves
                // it pink. No differences reset the tab to white whatever its colour, which can
                // undo a pink set earlier.
                if (rowIndexWarning == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow)
                    return;
                if (rowIndexWarning == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (rowIndexWarning == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else if (rowIndexWarning == 0)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion
    }
}
