/*
 * Drives a three-sheet financial statement form in a FarPoint spreadsheet: it rewrites report
 * dates in exported XML, fills comparison columns from earlier saved data files, and flags rows
 * whose entered figures differ from them. A button click on a sheet's marker cell calls
 * getSoKyTruoc, which asks getPathDataFileOld for candidate file paths under HTKKConfig.DATAFILES
 * and copies matching static-cell values into fixed columns of that sheet. isValidDuLieuTK runs
 * Validate_1 and Validate_2, which call checkSoNamTruoc; it compares columns that getSoKyTruoc
 * writes, so its result depends on that copy having run first. The spreadsheet cells and the tab
 * colours are the only state the methods share. Warning text is read from fixed cells of the
 * workbook's last sheet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread.CellType;
using System.Drawing;
using System.Windows.Forms;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Per-sheet handlers are chosen by the number suffix, which matches the sheet index in
    /// winFpSpread.Sheets and in ToKhaiInfo.SheetInfos.
    /// </summary>
    public class FinancialStatementTt49Handler
    {
        HTKKCMCToKhaiInfo tKhaiInfoOld = new HTKKCMCToKhaiInfo();

        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            { }
            catch (Exception ex)
            {
                // The error is logged under this method's own name and then rethrown, so the
                // calling form still sees the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ExportXML_1(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // The path is relative to the node passed in, so that node must be the parent of
                // PL_KQHDSXKD; if the path matches nothing, the XML is left unchanged.
                XmlNode xDate = xmlNode.SelectSingleNode("PL_KQHDSXKD/PhanKy/ngayLap");
                if (xDate != null)
                {
                    String date = xDate.InnerText;
                    // Dates shorter than 8 characters are left untouched, e.g. "1/1/23".
                    if (!(date.Length < 8))
                    {
                        string[] parts = date.Split('/');
                        // With three slash-separated parts the order is reversed and padded, e.g.
                        // "5/3/2023" becomes "2023-03-05"; without slashes, characters 4 to 7 are
                        // taken as year, character 2 as month and character 0 as day, e.g.
                        // "1-2-2023" becomes "2023-02-01".
                        xDate.InnerText = parts.Length == 3 ? parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0') : date.Substring(4, 4) + "-" + date.Substring(2, 1).PadLeft(2, '0') + "-" + date.Substring(0, 1).PadLeft(2, '0');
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
        /// Does the same date reformatting as ExportXML_1, but for the cash-flow
        /// appendix node.
        /// </summary>
        public void ExportXML_2(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                XmlNode xDate = xmlNode.SelectSingleNode("PL_LCTTTT/PhanKy/ngayLap");
                if (xDate != null)
                {
                    String date = xDate.InnerText;
                    if (!(date.Length < 8))
                    {
                        string[] parts = date.Split('/');
                        xDate.InnerText = parts.Length == 3 ? parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0') : date.Substring(4, 4) + "-" + date.Substring(2, 1).PadLeft(2, '0') + "-" + date.Substring(0, 1).PadLeft(2, '0');
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            bool isTrue = true;
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                isTrue = false;
            }

            return isTrue;
        }

        public bool ValidatePeriod_axfpsPhuLuc(FpSpread winFpSpread)
        {
            bool isTrue = true;
            try
            {
                // This only asks when the flags in rows 1 and 2 of column 0 on the first sheet are
                // both true; a null or non-bool value fails the cast and ends up in the catch
                // below.
                if ((bool)winFpSpread.Sheets[0].Cells[2, 0].Value == (bool)winFpSpread.Sheets[0].Cells[1, 0].Value && (bool)winFpSpread.Sheets[0].Cells[1, 0].Value)
                {
                    frmMessage notiForm = new frmMessage("0314", "2", "", "Thông báo");
                    notiForm.ShowDialog();
                    // The user's answer in the dialog decides whether validation passes.
                    return notiForm.Yes;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Any failure, including an empty flag cell, makes the period invalid instead of
                // propagating.
                isTrue = false;
            }

            return isTrue;
        }

        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            { }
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
                string fileTM01DN1 = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[1].DataFile;
                int Nam = int.Parse(PeriodInfo.Nam);
                // The name is built as DataFile_Nam_ddMMNam_ddMMNam_version.xml with dots and
                // underscores removed from the version, e.g. TuNgay "01/01/2023", DenNgay
                // "31/12/2023", VersionXML "2.0.1" give "..._2023_01012023_31122023_201.xml"; a
                // non-numeric Nam makes int.Parse throw.
                fileTM01DN1 = fileTM01DN1 + "_" + Nam.ToString() + "_" + PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + Nam.ToString() + "_" + PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + Nam.ToString() + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                bool isExsiteTM01DN1 = false;
                if (File.Exists(fileTM01DN1)) isExsiteTM01DN1 = true;

                SheetView tkCTiet = winFpSpread.Sheets[1];
                // ArrayCellId returns {column, row} as zero-based indexes, as the click
                // comparisons and FinishImportXML show; GetValueCustom is given both plus one.
                int[] iCellId = GeneralFunctions.ArrayCellId("B_6");
                string isLayDl = GeneralFunctions.GetValueCustom(tkCTiet, iCellId[1] + 1, iCellId[0] + 1, "2");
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
                string fileTM01DN2 = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[2].DataFile;
                int Nam = int.Parse(PeriodInfo.Nam);
                fileTM01DN2 = fileTM01DN2 + "_" + Nam.ToString() + "_" + PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + Nam.ToString() + "_" + PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + Nam.ToString() + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                bool isExsiteTM01DN2 = false;
                if (File.Exists(fileTM01DN2)) isExsiteTM01DN2 = true;

                SheetView tkCTiet = winFpSpread.Sheets[2];
                int[] iCellId = GeneralFunctions.ArrayCellId("B_35");
                string isLayDl = GeneralFunctions.GetValueCustom(tkCTiet, iCellId[1] + 1, iCellId[0] + 1, "2");
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #region Auto
        /// <summary>
        /// Them tu dong so lieu theo ky truoc
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView tkCTiet = winFpSpread.Sheets[0];
                int[] iCellId = GeneralFunctions.ArrayCellId("B_10");
                string isLayDl = GeneralFunctions.GetValueCustom(tkCTiet, iCellId[1] + 1, iCellId[0] + 1, "2");
                // Convert.ToBoolean is evaluated before the position test, so a cell text other
                // than "True" or "False" throws even when the click was elsewhere; a null string
                // gives false.
                if (Convert.ToBoolean(isLayDl) && idxCol == iCellId[0] && idxRow == iCellId[1])
                {
                    // Passing isReadDataFile false makes getSoKyTruoc also write the copied values
                    // into the editable column, not only the reference column.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, false, Convert.ToBoolean(isLayDl), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo,
                                    long idxRow, long idxCol)
        {
            try
            {
                SheetView tkCTiet = winFpSpread.Sheets[1];
                int[] iCellId = GeneralFunctions.ArrayCellId("B_6");
                string isLayDl = GeneralFunctions.GetValueCustom(tkCTiet, iCellId[1] + 1, iCellId[0] + 1, "2");
                // Unlike ButtonClick_0, this fires on any click of the B_6 cell and passes the
                // checkbox state on; when it is false, getSoKyTruoc zeroes the editable column
                // instead of loading data.
                if (idxCol == iCellId[0] && idxRow == iCellId[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, false, Convert.ToBoolean(isLayDl), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo,
                                    long idxRow, long idxCol)
        {
            try
            {
                SheetView tkCTiet = winFpSpread.Sheets[2];
                int[] iCellId = GeneralFunctions.ArrayCellId("B_35");
                string isLayDl = GeneralFunctions.GetValueCustom(tkCTiet, iCellId[1] + 1, iCellId[0] + 1, "2");
                if (idxCol == iCellId[0] && idxRow == iCellId[1])
                {
                    // Same flow as ButtonClick_1, keyed on cell B_35 of the third sheet.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, false, Convert.ToBoolean(isLayDl), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Cell_Change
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
                string validateCell = "I###+R###";
                // iCol is compared to ColumnLettersToIndex, so it is one-based like that helper's
                // result.
                if (iCol == HTKKFile.ColumnLettersToIndex("I"))
                {
                    // The formula goes into column M of the edited row, e.g. an edit in row 12
                    // sets M12 to "I12+R12"; it targets the active sheet, so it lands on whichever
                    // sheet raised the change.
                    winFpSpread.ActiveSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = validateCell.Replace("###", iRow.ToString());
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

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

        #endregion

        #region Validate
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // These run first and may recolour tabs through checkSoNamTruoc; the levelWarning
                // pass below runs afterwards and so has the last word.
                if (ToKhaiInfo.SheetInfos[0] != null) Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[1] != null) Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[2] != null) Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);

                // Keys are tab indexes and values are warning levels: 2 forces pink, 1 turns only
                // a white tab yellow so that pink is never downgraded, and 0 resets the tab to
                // white whatever its colour.
                foreach (KeyValuePair<int, int> kvp in levelWarning)
                {
                    int k = kvp.Key;
                    int v = kvp.Value;

                    if (v == 2 && winFpSpread.TabStrip[k].BackColor == Color.Pink) continue;
                    if (v == 1 && winFpSpread.TabStrip[k].BackColor == Color.Yellow) continue;

                    if (v == 2 && winFpSpread.TabStrip[k].BackColor != Color.Pink) winFpSpread.TabStrip[k].BackColor = Color.Pink;
                    else if (v == 1 && winFpSpread.TabStrip[k].BackColor == Color.White)
                    {
                        winFpSpread.TabStrip[k].BackColor = Color.Yellow;

                    }
                    else if (v == 0)
                    {
                        winFpSpread.TabStrip[k].BackColor = Color.White;

                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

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

        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView tkCTiet = winFpSpread.Sheets[1];
                int[] iCellId = GeneralFunctions.ArrayCellId("B_6");
                // The B_6 checkbox decides whether differing rows are flagged or only cleared.
                string isLayDl = GeneralFunctions.GetValueCustom(tkCTiet, iCellId[1] + 1, iCellId[0] + 1, "2");

                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, Convert.ToBoolean(isLayDl));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView tkCTiet = winFpSpread.Sheets[2];
                int[] iCellId = GeneralFunctions.ArrayCellId("B_35");
                string isLayDl = GeneralFunctions.GetValueCustom(tkCTiet, iCellId[1] + 1, iCellId[0] + 1, "2");

                // Same check for the third sheet, keyed on its B_35 checkbox.
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, Convert.ToBoolean(isLayDl));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Prior period
        /// <summary>
        /// Copies figures from an earlier data file into reference columns of one sheet, and when
        /// isReadDataFile is false also into the editable column next to them; when no file is
        /// found or isCheckLayDl is false, the editable cells are set to 0 instead. Errors are
        /// logged and swallowed, so callers never see a failure from here.
        /// </summary>
        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo,
                                    int sheetIndex, bool isReadDataFile, bool isCheckLayDl, bool callIsCheck)
        {
            SheetView tkCTiet;
            int colDataGetYear = 0;
            string pathDataFileOld;
            try
            {
                // The list holds the current-period path, then the prior-quarter path, then the
                // prior-year path.
                List<String> list = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                // The locals are bound by position, not by the names used inside
                // getPathDataFileOld: fileDataOld takes entry 0, which that method calls
                // fileDataCur, and fileDataCur takes entry 2, which it calls fileDataOldExsc.
                string fileDataOld = list[0];
                string fileDataOldExsc = list[1];
                string fileDataCur = list[2];
                // Sheet 0 keeps entry 2, the file found by name search for the previous year; the
                // blocks below switch sheets 1 to 3 to entry 0.
                pathDataFileOld = fileDataCur;

                tkCTiet = winFpSpread.Sheets[sheetIndex];

                //Sheet 01-DN
                int colCUCodeOld = 0, colCUCodeNew = 0, colELink = 0, colELink1 = 0, colGetYear = 0, colGetYearOld = 0, colGetYearOldExcs = 0;
                string validateCellOld = "";

                if (sheetIndex == 0) //01/DN
                {
                    // ColumnLettersToIndex gives one-based column numbers, which is why every use
                    // below subtracts 1 before indexing Cells.
                    colELink = HTKKFile.ColumnLettersToIndex("R");
                    colCUCodeOld = HTKKFile.ColumnLettersToIndex("W");
                    colDataGetYear = HTKKFile.ColumnLettersToIndex("AC");
                }

                //Sheet 03-DN | Sheet 01-DN
                if (sheetIndex == 2 || sheetIndex == 3)
                {
                    pathDataFileOld = fileDataOld;
                    colELink = HTKKFile.ColumnLettersToIndex("R");
                    colCUCodeOld = HTKKFile.ColumnLettersToIndex("W");
                    colDataGetYear = HTKKFile.ColumnLettersToIndex("AC");
                }


                //Sheet 02-DN
                if (sheetIndex == 1)
                {
                    // Sheet 1 has a second pair of targets: values from column M of the source go
                    // into columns S and N.
                    pathDataFileOld = fileDataOld;
                    colELink = HTKKFile.ColumnLettersToIndex("I");
                    colCUCodeOld = HTKKFile.ColumnLettersToIndex("J");
                    colDataGetYear = HTKKFile.ColumnLettersToIndex("P");
                    colELink1 = HTKKFile.ColumnLettersToIndex("M");

                    colCUCodeNew = HTKKFile.ColumnLettersToIndex("R");
                    colGetYearOld = HTKKFile.ColumnLettersToIndex("N");
                    colGetYearOldExcs = HTKKFile.ColumnLettersToIndex("S");
                    validateCellOld = "I###+R###";
                }

                // Values are loaded only when the file exists and the checkbox is on; otherwise
                // the else branch clears the editable column.
                if (File.Exists(pathDataFileOld) && isCheckLayDl)
                {
                    HTKKCMCSheetInfo sheetDataOld = new HTKKCMCSheetInfo();
                    // The saved file is parsed into a sheet-info object so its static cells can be
                    // matched against this sheet's layout by template column and row.
                    sheetDataOld.GetDetailSheetInfo(pathDataFileOld);

                    // The loop starts at 1, so static cell 0 is never copied or cleared.
                    for (int i = 1; i < sheetDataOld.StaticCells.Count; i++)
                    {
                        if (sheetDataOld.StaticCells[i].CellTemplate.ColIndex == colELink)
                        {
                            // Template RowIndex is one-based, hence the minus 1, e.g. a column-R
                            // cell at template row 15 writes to zero-based row 14 of column AC.
                            tkCTiet.Cells[sheetDataOld.StaticCells[i].CellTemplate.RowIndex - 1, colDataGetYear - 1].Value = ConvertHelpers.ConvertToDouble(sheetDataOld.StaticCells[i].Value);

                            if (!isReadDataFile)
                            {
                                tkCTiet.Cells[sheetDataOld.StaticCells[i].CellTemplate.RowIndex - 1, colCUCodeOld - 1].Value = ConvertHelpers.ConvertToDouble(sheetDataOld.StaticCells[i].Value);
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
                    {
                        if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == colELink)
                        {
                            if (!isReadDataFile)
                            {
                                // Clearing uses the current form's own template, because no source
                                // file supplies the rows.
                                tkCTiet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, colCUCodeOld - 1].Value = 0;
                            }
                        }
                    }
                }

                // This second pass uses entry 0 whether or not the first pass used it, and its
                // body acts only on sheet 1.
                if (File.Exists(fileDataOld))
                {
                    HTKKCMCSheetInfo sheetDataOld = new HTKKCMCSheetInfo();
                    sheetDataOld.GetDetailSheetInfo(fileDataOld);

                    for (int i = 1; i < sheetDataOld.StaticCells.Count; i++)
                    {
                        if (sheetIndex == 1)
                        {
                            if (sheetDataOld.StaticCells[i].CellTemplate.ColIndex == colELink1)
                            {
                                // Column S always receives the value; column N gets it only when
                                // isReadDataFile is false, mirroring the first pass.
                                tkCTiet.Cells[sheetDataOld.StaticCells[i].CellTemplate.RowIndex - 1, colGetYearOldExcs - 1].Value = ConvertHelpers.ConvertToDouble(sheetDataOld.StaticCells[i].Value);

                                if (!isReadDataFile)
                                {
                                    tkCTiet.Cells[sheetDataOld.StaticCells[i].CellTemplate.RowIndex - 1, colGetYearOld - 1].Value = ConvertHelpers.ConvertToDouble(sheetDataOld.StaticCells[i].Value);
                                }
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
                    {
                        if (sheetIndex == 1)
                        {
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == colELink1)
                            {
                                if (!isReadDataFile)
                                {
                                    // Without the source file, column N of each matching row is
                                    // zeroed so that no earlier figure remains.
                                    tkCTiet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, colGetYearOld - 1].Value = 0;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged only, so a missing sheet or bad period leaves the sheet
                // partly filled.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns three paths in a fixed order: an entry rebuilt for sheets 1 and 2, a
        /// prior-quarter match for sheets 1 and 2, and a prior-year match for sheet 0. Each starts
        /// as the bare DataFile path with no suffix and is replaced only when its branch finds or
        /// builds a name. On an exception the entries added so far are returned, which may be none.
        /// </summary>
        private List<String> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            List<String> pathData = new List<String>();
            try
            {
                string fileDataCur = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                string fileDataOld = fileDataCur;
                string fileDataOldExsc = fileDataCur;
                string ngayKyTruoc = "";
                string ngayKyTruocExsc = "";

                // With no period dates, all three entries are the same bare base path.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    pathData.Add(fileDataCur);
                    pathData.Add(fileDataOld);
                    pathData.Add(fileDataOldExsc);
                    return pathData;
                }


                // Day and month are kept and the year lowered by one, e.g. TuNgay "01/04/2023"
                // gives "01042022" and DenNgay "30/06/2023" gives "30062022".
                ngayKyTruoc = PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2]) - 1).ToString();
                ngayKyTruocExsc = PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2]) - 1).ToString();
                // The search folder uses HeaderInfo.mst, while the base paths above use
                // TTinChung.mst.
                String pathForder = HTKKConfig.DATAFILES + "\\" + HeaderInfo.mst;
                DirectoryInfo Dir = new DirectoryInfo(pathForder);
                if (sheetIndex == 0)//01/DN
                {
                    // E.g. DataFile "X_DD" with Nam "2023" searches for names containing
                    // "X_2022_"; the first match in the order GetFiles returns wins.
                    String fileSearch = ToKhaiInfo.SheetInfos[sheetIndex].DataFile.Replace("_DD", "").Replace("_TL", "") + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam) - 1).ToString() + "_";
                    if (Dir.Exists)
                    {
                        FileInfo[] rgFiles = Dir.GetFiles();
                        if (rgFiles.Length > 0)
                        {
                            foreach (FileInfo fi in rgFiles)
                            {
                                if (fi.Name.Contains(fileSearch))
                                {
                                    fileDataOldExsc = pathForder + "\\" + fi.Name;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (sheetIndex == 1 || sheetIndex == 2)//02/DN,03/DN
                {
                    // E.g. DataFile "X", Quy "2", Nam "2023", version "2.0.1" give
                    // "X_Q022022_01042022_30062022_201.xml" with the dates above.
                    fileDataCur = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile + "_Q0" + PeriodInfo.Quy + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam) - 1).ToString() + "_" + ngayKyTruoc + "_" + ngayKyTruocExsc + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";

                    int quy = ConvertHelpers.ConvertToInt(PeriodInfo.Quy);
                    int nam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam);
                    int firstMonth = GeneralFunctions.GetNgayDauQuy(quy, nam, 1, 1).Month;
                    // The quarter-to-year map is computed from the current quarter's first month
                    // and year before quy and nam are moved back, so it reflects the fiscal year
                    // that starts on HeaderInfo.NgayBatDauNamTaiChinh.
                    Dictionary<string, string> mapQuyNam = GeneralFunctions.GetQuyNamByThangNam(firstMonth, nam, HeaderInfo.NgayBatDauNamTaiChinh);
                    // Quarter 1 wraps to quarter 4 of the previous year, e.g. Q1 2023 looks for Q4
                    // 2022.
                    if (quy == 1)
                    {
                        quy = 4;
                        nam = nam - 1;
                    }
                    else
                    {
                        quy = quy - 1;
                    }
                    string namThuocQuy = "";
                    mapQuyNam.TryGetValue(quy.ToString(), out namThuocQuy);
                    // The search runs only when the previous quarter's year from the map equals
                    // the computed year; otherwise the prior-quarter entry stays the bare base
                    // path.
                    if (nam == ConvertHelpers.ConvertToInt(namThuocQuy))
                    {
                        string fileSearch = ToKhaiInfo.SheetInfos[sheetIndex].DataFile + "_Q0" + quy.ToString() + namThuocQuy;
                        string fileSearchEx = ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                        if (Dir.Exists)
                        {
                            FileInfo[] rgFiles = Dir.GetFiles();
                            if (rgFiles.Length > 0)
                            {
                                foreach (FileInfo fi in rgFiles)
                                {
                                    // The name must contain both the quarter prefix, e.g.
                                    // "X_Q042022", and the current version suffix, so files saved
                                    // under another version are skipped.
                                    if (fi.Name.Contains(fileSearch) && fi.Name.Contains(fileSearchEx))
                                    {
                                        fileDataOld = pathForder + "\\" + fi.Name;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }


                pathData.Add(fileDataCur);
                pathData.Add(fileDataOld);
                pathData.Add(fileDataOldExsc);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

            return pathData;
        }
        #endregion

        #region Tooltip
        /// <summary>
        /// Marks rows of one sheet whose editable value differs from the loaded reference value,
        /// then sets the sheet tab's colour from the result. Errors are logged and swallowed.
        /// </summary>
        private void checkSoNamTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isCheck)
        {
            try
            {
                int pos = 0;
                SheetView tkCTiet = winFpSpread.Sheets[sheetIndex];
                List<String> fileOldPath = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);

                int colELink = 0, colCUCodeOld = 0, colDataGetYear = 0;
                // Sheets 0 and 2 stop at once when entry 0 of the path list is missing, so their
                // existing cell marks are left as they are.
                if (sheetIndex == 0 || sheetIndex == 2)
                {
                    colELink = HTKKFile.ColumnLettersToIndex("R");
                    colCUCodeOld = HTKKFile.ColumnLettersToIndex("W");
                    colDataGetYear = HTKKFile.ColumnLettersToIndex("AC");

                    if (fileOldPath == null || (fileOldPath != null && !File.Exists(fileOldPath[0]))) return;
                }

                if (sheetIndex == 1)
                {
                    colELink = HTKKFile.ColumnLettersToIndex("I");
                    colCUCodeOld = HTKKFile.ColumnLettersToIndex("J");
                    // Column N on sheet 1 is the column getSoKyTruoc fills from column M of the
                    // earlier file.
                    colDataGetYear = HTKKFile.ColumnLettersToIndex("N");
                }

                // The tooltip text comes from the last sheet of the workbook, zero-based row 25 of
                // column E.
                string warningToolTip = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string warningValidCal = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[52, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[sheetIndex];
                for (int i = 1; i < sheet.StaticCells.Count; i++)
                {
                    if (File.Exists(fileOldPath[0]))
                    {
                        // Locked cells are skipped, so only editable rows are compared.
                        if (sheet.StaticCells[i].CellTemplate.ColIndex == colCUCodeOld && !tkCTiet.Cells[sheet.StaticCells[i].CellTemplate.RowIndex - 1, colCUCodeOld - 1].Locked)
                        {
                            // GetValueCustom is given the one-based template row and column, while
                            // the reference value is read by zero-based Cells index.
                            string valueDataGetYear = GeneralFunctions.GetValueCustom(tkCTiet, sheet.StaticCells[i].CellTemplate.RowIndex, colCUCodeOld, "NumberCellType");
                            object valueDataGetYearExcs = tkCTiet.Cells[sheet.StaticCells[i].CellTemplate.RowIndex - 1, colDataGetYear - 1].Value;

                            // E.g. J = 500 and N = 450 with the checkbox on marks the row; equal
                            // values, or the checkbox off, clear its mark.
                            if (ConvertHelpers.ConvertToDouble(valueDataGetYear) != ConvertHelpers.ConvertToDouble(valueDataGetYearExcs) && isCheck)
                            {
                                // A cell already pink from another check keeps its pink colour and
                                // is neither marked nor cleared.
                                if (tkCTiet.Cells[sheet.StaticCells[i].CellTemplate.RowIndex - 1, colCUCodeOld - 1].BackColor != Color.Pink)
                                {
                                    pos = 1;
                                    HTKKFile.SetNodeBackGroundYellow(tkCTiet, sheet.StaticCells[i].CellTemplate.RowIndex - 1, colCUCodeOld - 1, warningToolTip);

                                }
                            }
                            else
                            {
                                // Clearing runs on every matching row that is not flagged, so
                                // fixing a value removes its earlier yellow mark.
                                HTKKFile.RemoveValidate(tkCTiet, sheet.StaticCells[i].CellTemplate.RowIndex - 1, colCUCodeOld - 1, false);
                            }
                        }
                    }
                }

                // A tab already at the colour for this level is left alone.
                if (pos == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink) return;
                if (pos == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow) return;

                // Level 1 turns only a white tab yellow; level 0 resets the tab to white even if
                // another check had coloured it.
                if (pos == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink) winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (pos == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White) winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else if (pos == 0) winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung)
        {
            try
            {
                SheetView tkCTiet = winFpSpread.Sheets[0];

                // ArrayCellId gives {column, row} zero-based, so these write the declared period
                // start and end into cells S30 and U30 of the first sheet.
                tkCTiet.Cells[GeneralFunctions.ArrayCellId("S_30")[1], GeneralFunctions.ArrayCellId("S_30")[0]].Value = TTinChung.kyKKhaiTuNgay;
                tkCTiet.Cells[GeneralFunctions.ArrayCellId("U_30")[1], GeneralFunctions.ArrayCellId("U_30")[0]].Value = TTinChung.kyKKhaiDenNgay;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
    }
}
