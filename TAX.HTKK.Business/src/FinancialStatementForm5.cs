/*
 * Supports a three-sheet statement form in a FarPoint spread through per-sheet hooks, each
 * numbered by the sheet index it serves. The export hooks rewrite the ngayLap date in two XML
 * sections to yyyy-MM-dd. The button and validation hooks read a flag cell on their sheet and pass
 * it to getSoKyTruoc or checkSoNamTruoc. getSoKyTruoc copies prior-period figures from saved XML
 * data files into fixed and editable columns. checkSoNamTruoc compares the editable columns
 * against the fixed ones and colours cells and tabs, where pink outranks yellow and yellow
 * outranks white. Both helpers get their file paths from getPathDataFileOld, and unlike the public
 * hooks they log failures without rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FarPoint.Win;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using System.Drawing;
using System.Reflection;
using System.Xml;
using Newtonsoft.Json.Linq;
using System.IO;
namespace TAX.HTKK.Business
{
    /// <summary>
    /// Only CellChange_0 to CellChange_2 are static; the other hooks are instance methods, and none
    /// of the shown methods keep state between calls.
    /// </summary>
    public class FinancialStatementForm5
    {
        private HTKKCMCToKhaiInfo tKhaiInfoOld = new HTKKCMCToKhaiInfo();
        /// <summary>
        /// Makes no change to xmlNode; any exception is logged under the method name and rethrown
        /// to the caller.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            { }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #region Phan
        /// <summary>
        /// Edits xmlNode in place. If the PL_KQHDSXKD/PhanKy/ngayLap node is absent below xmlNode,
        /// the XML is left unchanged.
        /// </summary>
        public void ExportXML_1(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // The XPath is relative, so xmlNode must be the parent that holds the PL_KQHDSXKD
                // element.
                XmlNode p1 = xmlNode.SelectSingleNode("PL_KQHDSXKD/PhanKy/ngayLap");
                if (p1 != null)
                {
                    string p1Value = p1.InnerText;
                    // A short value such as "1/2/24" (6 characters) fails this test and keeps its
                    // original text.
                    if (p1Value.Length >= 8)
                    {
                        // Rewrites the date as yyyy-MM-dd: a day/month/year text is split on '/',
                        // e.g. "1/2/2024" or "01/02/2024" gives "2024-02-01"; text without '/' is
                        // read as ddMMyyyy by fixed positions. Values shorter than 8
                        // characters are left as they are.
                        string[] parts = p1Value.Split('/');
                        // parts[2] is not padded, so "01/02/24" (8 characters, three parts)
                        // becomes "24-02-01", keeping a two-digit year.
                        p1.InnerText = parts.Length == 3 ? parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0') : p1Value.Substring(4, 4) + "-" + p1Value.Substring(2, 2) + "-" + p1Value.Substring(0, 2);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// Works like ExportXML_1 but targets the PL_LCTTTT/PhanKy/ngayLap node; a missing node
        /// leaves xmlNode unchanged.
        /// </summary>
        public void ExportXML_2(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // Relative XPath: xmlNode must contain the PL_LCTTTT element directly.
                XmlNode p1 = xmlNode.SelectSingleNode("PL_LCTTTT/PhanKy/ngayLap");
                if (p1 != null)
                {
                    string p1Value = p1.InnerText;
                    if (p1Value.Length >= 8)
                    {
                        // Uses the same date rewrite as the income statement
                        // export, applied to the cash flow node. Both must change together if the
                        // stored date layout changes.
                        string[] parts = p1Value.Split('/');
                        p1.InnerText = parts.Length == 3 ? parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0') : p1Value.Substring(4, 4) + "-" + p1Value.Substring(2, 2) + "-" + p1Value.Substring(0, 2);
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
        /// The try block is empty, so this always returns true.
        /// </summary>
        public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            bool flag = true;
            try
            { }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                flag = false;
            }

            return flag;
        }

        /// <summary>
        /// Returns the user's answer only when cells (2,0) and (1,0) on sheet 0 both hold true. If
        /// neither cell is true, or only one is, it returns true. If either cell is empty or holds
        /// a non-bool, the unboxing cast throws; the exception is logged and the method returns
        /// false.
        /// </summary>
        public bool ValidatePeriod_axfpsPhuLuc(FpSpread winFpSpread)
        {
            bool flag = true;
            try
            {
                // The equality test combined with the second operand reduces to both cells being
                // true.
                if ((bool)winFpSpread.Sheets[0].Cells[2, 0].Value == (bool)winFpSpread.Sheets[0].Cells[1, 0].Value
                    && (bool)winFpSpread.Sheets[0].Cells[1, 0].Value)
                {
                    // Shows a modal message built from code "0314"; after it closes, its Yes
                    // property becomes the validation result.
                    frmMessage frm = new frmMessage("0314", "2", "", "Thông báo");
                    frm.ShowDialog();
                    return frm.Yes;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                flag = false;
            }
            return flag;
        }


        #region Phan
        /// <summary>
        /// Empty binding hook for sheet 0; exceptions would be logged and rethrown.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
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
        /// Builds the expected path of sheet 1's saved data file for the current period and checks
        /// whether that file exists. It also reads the B_6 flag on sheet 1, but writes no cells.
        /// int.Parse throws FormatException when PeriodInfo.Nam is not numeric; that exception is
        /// logged and rethrown.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                //Doc File So Ky Truoc
                //Kiem Tra Up Tep To Khai Ki Truoc
                string pathFile = HTKKConfig.DATAFILES + @"\" + TTinChung.mst + @"\" + ToKhaiInfo.SheetInfos[1].DataFile;
                int nam;
                nam = int.Parse(PeriodInfo.Nam);
                // Each date contributes its day and month text followed by Nam. For example, with
                // Nam "2024", TuNgay "01/01/2024" and DenNgay "31/03/2024", the name gains
                // "_2024_01012024_31032024".
                pathFile += "_" + nam + "_" + PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] +
                                nam + "_" + PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] +
                                nam;
                // The version has its dots and underscores removed, so "2.0.1" adds "_201.xml".
                pathFile += "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                bool isShowSoKyTruoc = false;
                if (System.IO.File.Exists(pathFile)) isShowSoKyTruoc = true;

                //Kiem Tralay du lieu ki truoc
                SheetView sheet = winFpSpread.Sheets[1];
                // As the click tests in the ButtonClick methods show, id[0] is the zero-based
                // column and id[1] the zero-based row; GetValueCustom is given both plus one.
                int[] id = GeneralFunctions.ArrayCellId("B_6");
                string LayDl = GeneralFunctions.GetValueCustom(sheet, id[1] + 1, id[0] + 1, "2");
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        /// <summary>
        /// Same steps as AutoBindData_1, but uses sheet 2's data file and the B_35 flag cell on
        /// sheet 2.
        /// </summary>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                //Doc File So Ky Truoc
                //Kiem Tra Up Tep To Khai Ki Truoc
                string pathFile = HTKKConfig.DATAFILES + @"\" + TTinChung.mst + @"\" + ToKhaiInfo.SheetInfos[2].DataFile;
                int nam;
                nam = int.Parse(PeriodInfo.Nam);
                pathFile += "_" + nam + "_" + PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] +
                                nam + "_" + PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] +
                                nam;
                pathFile += "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                bool isShowSoKyTruoc = false;
                if (System.IO.File.Exists(pathFile)) isShowSoKyTruoc = true;

                //Kiem Tralay du lieu ki truoc
                SheetView sheet = winFpSpread.Sheets[2];
                int[] id = GeneralFunctions.ArrayCellId("B_35");
                string LayDl = GeneralFunctions.GetValueCustom(sheet, id[1] + 1, id[0] + 1, "2");
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
        #endregion


        /// <summary>
        /// Loads prior-period figures into sheet 0 when the clicked cell is B_10. isReadDataFile is
        /// false, so both the fixed and the editable columns are filled.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {

                SheetView sheet = winFpSpread.Sheets[0];
                int[] id = GeneralFunctions.ArrayCellId("B_10");
                // This read runs on every click, before the position test, so a failure here is
                // raised even for clicks elsewhere on the sheet.
                string LayDl = GeneralFunctions.GetValueCustom(sheet, id[1] + 1, id[0] + 1, "2");// Check Xem Co Lay Dl Khong
                // idxRow and idxCol are compared with the zero-based indices from ArrayCellId.
                if (idxCol == id[0] && idxRow == id[1])
                {
                    // Convert.ToBoolean accepts "True" or "False" in any case and treats a null
                    // string as false. Any other text throws FormatException, which is logged and
                    // rethrown.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, false, Convert.ToBoolean(LayDl), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Sheet 1 counterpart of ButtonClick_0, triggered by the B_6 cell.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[1];
                int[] id = GeneralFunctions.ArrayCellId("B_6");
                string LayDl = GeneralFunctions.GetValueCustom(sheet, id[1] + 1, id[0] + 1, "2");// Check Xem Co Lay Dl Khong
                if (idxCol == id[0] && idxRow == id[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, false, Convert.ToBoolean(LayDl), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        /// <summary>
        /// Sheet 2 counterpart of ButtonClick_0, triggered by the B_35 cell.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[2];
                int[] id = GeneralFunctions.ArrayCellId("B_35");
                string LayDl = GeneralFunctions.GetValueCustom(sheet, id[1] + 1, id[0] + 1, "2");// Check Xem Co Lay Dl Khong
                if (idxCol == id[0] && idxRow == id[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, false, Convert.ToBoolean(LayDl), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Empty cell-change hook for sheet 0.
        /// </summary>
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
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


        public static void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // "###" is replaced by the row number, and both occurrences are replaced.
                string idCal = "I###+R###";

                // iCol is compared directly with the one-based letter index, so iCol is one-based
                // as well.
                if (iCol == HTKKFile.ColumnLettersToIndex("I"))
                {
                    // The formula goes to ActiveSheet rather than a fixed sheet index, so it lands
                    // on whichever sheet is active. The -1 adjustments convert one-based iRow and
                    // the column index to zero-based cell coordinates.
                    winFpSpread.ActiveSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = idCal.Replace("###", iRow.ToString());
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        /// <summary>
        /// Empty cell-change hook for sheet 2.
        /// </summary>
        public static void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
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
        /// Runs the per-sheet validators for each SheetInfos entry that is not null. Then, for
        /// every entry in levelWarning, it applies the level to that sheet's tab colour.
        /// </summary>
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Sheet 0
                if (ToKhaiInfo.SheetInfos[0] != null) Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);

                // Sheet 1
                if (ToKhaiInfo.SheetInfos[1] != null) Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);

                // Sheet 2
                if (ToKhaiInfo.SheetInfos[2] != null) Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);


                int sheet, level;
                // Levels apply in priority order. Level 2 turns the tab pink. Level 1 turns it
                // yellow only from white, so a pink tab given level 1 stays pink. Level 0 resets
                // the tab to white. Any other level leaves the tab as it is.
                foreach (KeyValuePair<int, int> entry in levelWarning)
                {
                    sheet = entry.Key;
                    level = entry.Value;
                    if (level == 2 && winFpSpread.TabStrip[sheet].BackColor == Color.Pink)
                    {
                        // Da bi mau hong thi khong huong vao xem bien co bi mau gi khac nua
                        continue;
                    }
                    else if (level == 1 && winFpSpread.TabStrip[sheet].BackColor == Color.Yellow)
                    {
                        // Da bi mau vang thi khong xem nua
                        continue;
                    }
                    else if (level == 2 && winFpSpread.TabStrip[sheet].BackColor != Color.Pink)
                        winFpSpread.TabStrip[sheet].BackColor = Color.Pink;
                    else if (level == 1 && winFpSpread.TabStrip[sheet].BackColor == Color.White)
                    {
                        winFpSpread.TabStrip[sheet].BackColor = Color.Yellow;
                    }
                    else if (level == 0)
                    {
                        winFpSpread.TabStrip[sheet].BackColor = Color.White;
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
        /// Empty validator for sheet 0, called from isValidDuLieuTK.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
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
        /// Passes sheet 1's B_6 flag to checkSoNamTruoc. When the flag is false, all examined cells
        /// on sheet 1 have their marks removed.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[1];
                int[] id = GeneralFunctions.ArrayCellId("B_6");
                string LayDl = GeneralFunctions.GetValueCustom(sheet, id[1] + 1, id[0] + 1, "2");// Check Xem Co Lay Dl Khong
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, Convert.ToBoolean(LayDl));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        /// <summary>
        /// Passes sheet 2's B_35 flag to checkSoNamTruoc, the same way Validate_1 does for sheet 1.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[2];
                int[] id = GeneralFunctions.ArrayCellId("B_35");
                string LayDl = GeneralFunctions.GetValueCustom(sheet, id[1] + 1, id[0] + 1, "2");// Check Xem Co Lay Dl Khong
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, Convert.ToBoolean(LayDl));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        #region get So Ki Truoc


        /// <summary>
        /// Copies prior-period values into a sheet. For each static cell whose template column
        /// matches the source column, the value is written into the fixed column. Unless
        /// isReadDataFile is true, it is also written into the editable column. Template row and
        /// column indices are one-based, hence the -1 on every cell access. callIsCheck is not
        /// read. Errors are logged and not rethrown.
        /// </summary>
        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isReadDataFile, bool isCheckLayDl, bool callIsCheck)
        {
            try
            {
                // If getPathDataFileOld failed, the list is empty and indexing it throws; the
                // catch below then logs the error and leaves the sheet unchanged.
                List<string> filePaths = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);

                string dataFile = filePaths[0];
                string dataFileOld_N = filePaths[2];
                // Sheet 0 reads the year file found by pattern search. Sheets 1 to 3 switch to
                // filePaths[0] below.
                string pathFile = dataFileOld_N;

                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                int colIndex = 0;
                int colDataLay = 0;
                int colDataFix = 0;

                int colIndexOld = 0;
                int colDataLayOld = 0;
                int colDataFixOld = 0;

                if (sheetIndex == 0)
                {
                    colIndex = HTKKFile.ColumnLettersToIndex("R");
                    colDataLay = HTKKFile.ColumnLettersToIndex("W");
                    colDataFix = HTKKFile.ColumnLettersToIndex("AC");
                }

                // For sheet 3, getPathDataFileOld leaves dataFile as the base name without a
                // period suffix.
                if (sheetIndex == 2 || sheetIndex == 3)
                {
                    pathFile = dataFile;
                    colIndex = HTKKFile.ColumnLettersToIndex("R");
                    colDataLay = HTKKFile.ColumnLettersToIndex("W");
                    colDataFix = HTKKFile.ColumnLettersToIndex("AC");
                }

                if (sheetIndex == 1)
                {
                    pathFile = dataFile;
                    colIndex = HTKKFile.ColumnLettersToIndex("I");
                    colDataLay = HTKKFile.ColumnLettersToIndex("J");
                    colDataFix = HTKKFile.ColumnLettersToIndex("P");
                    colIndexOld = HTKKFile.ColumnLettersToIndex("M");
                    colDataLayOld = HTKKFile.ColumnLettersToIndex("N");
                    colDataFixOld = HTKKFile.ColumnLettersToIndex("S");
                }

                // When the flag cell is false or the file is missing, the else branch zeroes the
                // editable column and leaves the fixed column as it is.
                if (File.Exists(pathFile) && isCheckLayDl)
                {
                    HTKKCMCSheetInfo sheetData = new HTKKCMCSheetInfo();
                    sheetData.GetDetailSheetInfo(pathFile);
                    // The loops start at 1, so StaticCells[0] is never copied or reset.
                    for (int iStaticCell = 1; iStaticCell < sheetData.StaticCells.Count; iStaticCell++)
                    {
                        if (sheetData.StaticCells[iStaticCell].CellTemplate.ColIndex == colIndex)
                        {
                            // Values are converted to double by ConvertHelpers.ConvertToDouble
                            // before being stored.
                            sheet.Cells[sheetData.StaticCells[iStaticCell].CellTemplate.RowIndex - 1, colDataFix - 1].Value = ConvertHelpers.ConvertToDouble(sheetData.StaticCells[iStaticCell].Value);
                            if (!isReadDataFile)
                            {
                                sheet.Cells[sheetData.StaticCells[iStaticCell].CellTemplate.RowIndex - 1, colDataLay - 1].Value = ConvertHelpers.ConvertToDouble(sheetData.StaticCells[iStaticCell].Value);
                            }
                        }
                    }
                }
                else
                {
                    for (int iStaticCell = 1; iStaticCell < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; iStaticCell++)
                    {
                        if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[iStaticCell].CellTemplate.ColIndex == colIndex)
                        {
                            if (!isReadDataFile)
                            {
                                // With isReadDataFile true, this branch writes nothing.
                                sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[iStaticCell].CellTemplate.RowIndex - 1, colDataLay - 1].Value = 0;
                            }
                        }
                    }
                }

                // Unlike the first pass, this pass does not check isCheckLayDl. It writes cells
                // only on sheet 1, for columns M to S/N.
                if (File.Exists(dataFile))
                {
                    HTKKCMCSheetInfo sheetData = new HTKKCMCSheetInfo();
                    sheetData.GetDetailSheetInfo(dataFile);
                    for (int iStaticCell = 1; iStaticCell < sheetData.StaticCells.Count; iStaticCell++)
                    {
                        if (sheetIndex == 1)
                        {
                            if (sheetData.StaticCells[iStaticCell].CellTemplate.ColIndex == colIndexOld)
                            {
                                sheet.Cells[sheetData.StaticCells[iStaticCell].CellTemplate.RowIndex - 1, colDataFixOld - 1].Value = ConvertHelpers.ConvertToDouble(sheetData.StaticCells[iStaticCell].Value);
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[sheetData.StaticCells[iStaticCell].CellTemplate.RowIndex - 1, colDataLayOld - 1].Value = ConvertHelpers.ConvertToDouble(sheetData.StaticCells[iStaticCell].Value);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Zeroes column N for sheet 1 when dataFile is missing; for other sheets it
                    // changes nothing.
                    for (int iStaticCell = 1; iStaticCell < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; iStaticCell++)
                    {
                        if (sheetIndex == 1)
                        {
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[iStaticCell].CellTemplate.ColIndex == colIndexOld)
                            {
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[iStaticCell].CellTemplate.RowIndex - 1, colDataLayOld - 1].Value = 0;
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
        /// Returns [current-style path, quarter file, year file]; when either period date is empty
        /// all three are the current-style path.
        /// </summary>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            // The entries are added together after the try block's work, so the list holds either
            // all three paths or, after an exception, none.
            List<string> filePaths = new List<string>();
            try
            {
                string dataFile = HTKKConfig.DATAFILES + @"\" + TTinChung.mst + @"\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                string dataFileOld_Q = dataFile;
                string dataFileOld_N = dataFile;
                string strThangTL = "";
                string strQuyTL = "";

                // The early return keeps every entry as the bare base path, with no period or
                // version suffix.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    filePaths.Add(dataFile);
                    filePaths.Add(dataFileOld_Q);
                    filePaths.Add(dataFileOld_N);
                    return filePaths;
                }

                // Takes day and month from the date and the year minus one. For example, TuNgay
                // "01/04/2024" gives "01042023", and DenNgay "30/06/2024" gives "30062023".
                strThangTL = PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0) - 1).ToString();
                strQuyTL = PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2], 0) - 1).ToString();

                // Files found by search are built under HeaderInfo.mst's folder, while the base
                // path uses TTinChung.mst.
                string folderName = HTKKConfig.DATAFILES + @"\" + HeaderInfo.mst;
                System.IO.DirectoryInfo folder = new System.IO.DirectoryInfo(folderName);
                if (sheetIndex == 0)
                {
                    // For example, DataFile "X_DD" with Nam "2024" gives the pattern "X_2023_".
                    // The first file name containing it becomes the year path; GetFiles does not
                    // guarantee any order.
                    string fileNamePattern = ToKhaiInfo.SheetInfos[sheetIndex].DataFile.Replace("_DD", "").Replace("_TL", "") + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_";
                    if (folder.Exists)
                    {
                        FileInfo[] files = folder.GetFiles();
                        if (files.Length > 0)
                        {
                            foreach (FileInfo fileInfo in files)
                            {
                                if (fileInfo.Name.Contains(fileNamePattern))
                                {
                                    dataFileOld_N = folderName + @"\" + fileInfo.Name;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (sheetIndex == 1 || sheetIndex == 2)
                {
                    // Names the same quarter one year back. For example, Quy "2", Nam "2024" and
                    // version "2.0.1" append "_Q022023_01042023_30062023_201.xml".
                    dataFile = dataFile + "_Q0" + PeriodInfo.Quy + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_" + strThangTL + "_" + strQuyTL + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";

                    int quy, nam, pre_month;
                    quy = ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0);
                    nam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                    pre_month = GeneralFunctions.GetNgayDauQuy(quy, nam, 1, 1).Month;
                    Dictionary<string, string> lsQuyNStart;
                    lsQuyNStart = GeneralFunctions.GetQuyNamByThangNam(pre_month, nam, HeaderInfo.NgayBatDauNamTaiChinh);
                    // Steps back one quarter, with quarter 1 wrapping to quarter 4 of the previous
                    // year. For example, Quy 1 of 2024 becomes quarter 4 of 2023.
                    if (quy == 1)
                    {
                        quy = 4;
                        nam--;
                    }
                    else
                    {
                        quy--;
                    }
                    string NamValue = "";
                    lsQuyNStart.TryGetValue(quy.ToString(), out NamValue);
                    // The quarter-file search runs only when the year that GetQuyNamByThangNam
                    // maps to the previous quarter equals the stepped-back year.
                    if (nam == ConvertHelpers.ConvertToInt(NamValue, 0))
                    {
                        string q0x = ToKhaiInfo.SheetInfos[sheetIndex].DataFile + "_Q0" + quy.ToString() + NamValue;
                        string Version = ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";

                        if (folder.Exists)
                        {
                            FileInfo[] files = folder.GetFiles();
                            if (files.Length > 0)
                            {
                                foreach (FileInfo fileInfo in files)
                                {
                                    // A file must contain both the DataFile + "_Q0" + quarter +
                                    // year prefix and the version text; the first match wins.
                                    if (fileInfo.Name.Contains(q0x) && fileInfo.Name.Contains(Version))
                                    {
                                        dataFileOld_Q = folderName + @"\" + fileInfo.Name;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                filePaths.Add(dataFile);
                filePaths.Add(dataFileOld_Q);
                filePaths.Add(dataFileOld_N);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);

            }

            return filePaths;
        }


        #endregion
        #region Check so ky truoc
        /// <summary>
        /// Marks an editable cell yellow when it differs from its fixed prior-period value, and
        /// removes the mark when the values match or isCheck is false. Then it sets the tab colour.
        /// Errors are logged and not rethrown.
        /// </summary>
        private void checkSoNamTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isCheck)
        {
            try
            {
                int level = 0;

                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                List<string> filePaths = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);

                int colDataLay = 0;
                int colDataFix = 0;
                if (sheetIndex == 0 || sheetIndex == 2)
                {
                    colDataLay = HTKKFile.ColumnLettersToIndex("W");
                    colDataFix = HTKKFile.ColumnLettersToIndex("AC");

                    // Sheets 0 and 2 return here without touching cells or the tab when
                    // filePaths[0] does not exist.
                    if (filePaths == null || (filePaths != null && !System.IO.File.Exists(filePaths[0])))
                        return;
                }
                if (sheetIndex == 1)
                {
                    colDataLay = HTKKFile.ColumnLettersToIndex("J");
                    // Sheet 1 compares column J against P, where getSoKyTruoc writes the
                    // fixed figure for J.
                    colDataFix = HTKKFile.ColumnLettersToIndex("P");
                }
                // The yellow-mark message is taken from row 26, column E of the last sheet, so
                // that sheet's layout must keep the text in that cell.
                string yellowMsg = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                HTKKCMCSheetInfo sheetData = ToKhaiInfo.SheetInfos[sheetIndex];
                for (int iStaticCell = 1; iStaticCell < sheetData.StaticCells.Count; iStaticCell++)
                {
                    // For sheet 1 there is no early return. With no file, no cell is examined,
                    // level stays 0, and the tab is still reset to white.
                    if (System.IO.File.Exists(filePaths[0]))
                    {
                        if (sheetData.StaticCells[iStaticCell].CellTemplate.ColIndex == colDataLay
                            && !sheet.Cells[sheetData.StaticCells[iStaticCell].CellTemplate.RowIndex - 1, colDataLay - 1].Locked)
                        {
                            // GetValueCustom takes one-based coordinates here, while the fixed
                            // value is read with zero-based ones. Both are converted to double
                            // before the comparison, so a value of 1500 and the text "1500" count
                            // as equal.
                            string yCoMi = GeneralFunctions.GetValueCustom(sheet, sheetData.StaticCells[iStaticCell].CellTemplate.RowIndex, colDataLay, "NumberCellType");
                            object ky = sheet.Cells[sheetData.StaticCells[iStaticCell].CellTemplate.RowIndex - 1, colDataFix - 1].Value;

                            if (ConvertHelpers.ConvertToDouble(yCoMi) != ConvertHelpers.ConvertToDouble(ky) && isCheck)
                            {
                                // A cell already pink is left pink and does not raise level.
                                if (sheet.Cells[sheetData.StaticCells[iStaticCell].CellTemplate.RowIndex - 1, colDataLay - 1].BackColor != Color.Pink)
                                {
                                    level = 1;
                                    HTKKFile.SetNodeBackGroundYellow(sheet, sheetData.StaticCells[iStaticCell].CellTemplate.RowIndex - 1, colDataLay - 1, yellowMsg);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet, sheetData.StaticCells[iStaticCell].CellTemplate.RowIndex - 1, colDataLay - 1, false);
                            }
                        }
                    }
                }

                // level only reaches 0 or 1 in this method. So the tab turns yellow only from
                // white, and a result of 0 resets it to white whatever colour it had.
                if (level == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink)
                    return;
                if (level == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow)
                    return;
                if (level == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (level == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else if (level == 0)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }
        #endregion

        /// <summary>
        /// Writes the declaration period's start and end dates into cells S_30 and U_30 on sheet 0
        /// after an XML import. ArrayCellId's row (index 1) and column (index 0) are used here as
        /// zero-based cell coordinates.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung)
        {
            try
            {
                SheetView sheet1 = winFpSpread.Sheets[0];

                //Gán ngày mở sổ
                sheet1.Cells[GeneralFunctions.ArrayCellId("S_30")[1], GeneralFunctions.ArrayCellId("S_30")[0]].Value = TTinChung.kyKKhaiTuNgay;

                //Gán ngày kết thúc Năm
                sheet1.Cells[GeneralFunctions.ArrayCellId("U_30")[1], GeneralFunctions.ArrayCellId("U_30")[0]].Value = TTinChung.kyKKhaiDenNgay;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
