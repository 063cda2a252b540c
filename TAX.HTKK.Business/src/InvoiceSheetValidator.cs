/*
 * Drives an invoice declaration made of three spreadsheet sheets: it answers clicks, fills sheets
 * when they are bound, and updates cells after edits. On the main sheet, the check boxes in
 * columns B and G of row 13 are kept mutually exclusive. When the main sheet's data did not come
 * from a saved file, the previous quarter's closing stock is read from its saved XML and copied
 * into new rows. Cells are addressed as ColumnLettersToIndex(letter) - 1, while row and column
 * numbers passed into the CellEditchange handlers are one-based and are reduced by one before use.
 * Errors are logged and then rethrown, except in FinishImportExcel, which only logs, and in
 * ShowBangKe and GetRowDataValueInXml, which handle the failure themselves.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Control;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Linq;
using System.IO;
using System.Diagnostics;

namespace TAX.HTKK.Business
{
    public partial class InvoiceSheetValidator
    {
        #region "Variable"
        /// <summary>
        /// Holds the previous-period rows that LayGiaTriTonKyTruoc read with GetRowDataValueInXml.
        /// Each dictionary maps a cell path such as "maHoaDon" to its text, and only rows with both
        /// a from-number and a to-number are kept.
        /// </summary>
        private List<System.Collections.Generic.Dictionary<string, string>> rowValues;
        private static Predicate<HTKKCMCCellInfo> cellFilter;
        #endregion

        #region "SheetClick"
        /// <summary>
        /// Xu ly click tren sheet chinh
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // Row 13 holds two check boxes, in columns B and G, and the branches below keep at
            // most one of them ticked after a click.
            try
            {
                // The cell at row 4, column 1 opens the report template and nothing else, so the
                // check-box logic is skipped.
                if (idxRow == 4 && idxCol == 1)
                {
                    ShowBangKe("Bao_Cao_BC26_AC.xls");
                    return;
                }
                // When sheet 2 is visible, a click on B does not untick G if G is already ticked.
                // Only a click on G moves the tick.
                if (winFpSpread.Sheets[2].Visible)
                {
                    // B was clicked while G is ticked, so G stays ticked and B is reset to false.
                    if (idxCol == HTKKFile.ColumnLettersToIndex("B") - 1 && idxRow == 13
                            && ConvertHelpers.ToBoolOrDefault(winFpSpread.Sheets[0].Cells[13, HTKKFile.
                             ColumnLettersToIndex("G") - 1].Value, false))
                    {
                        // Written before G, matching the order of the other branches, so the final
                        // state is B false and G true.
                        winFpSpread.Sheets[0].Cells[13, HTKKFile.
                             ColumnLettersToIndex("B") - 1].Value = false;
                        winFpSpread.Sheets[0].Cells[13, HTKKFile.
                             ColumnLettersToIndex("G") - 1].Value = true;
                    }
                    else if (idxCol == HTKKFile.ColumnLettersToIndex("B") - 1 && idxRow == 13)
                    {
                        // B was clicked while G is not ticked, so G is cleared and B keeps
                        // whatever value the click gave it.
                        winFpSpread.Sheets[0].Cells[13, HTKKFile.
                             ColumnLettersToIndex("G") - 1].Value = false;
                    }
                    else if (idxCol == HTKKFile.ColumnLettersToIndex("G") - 1 && idxRow == 13)
                    {
                        // G was clicked. It is forced to true if it is not already ticked, and B
                        // is always cleared, so repeated clicks on G never leave both boxes empty.
                        if (!ConvertHelpers.ToBoolOrDefault(winFpSpread.Sheets[0].Cells[13, HTKKFile.
                             ColumnLettersToIndex("G") - 1].Value, false))
                            winFpSpread.Sheets[0].Cells[13, HTKKFile.
                                 ColumnLettersToIndex("G") - 1].Value = true;
                        winFpSpread.Sheets[0].Cells[13, HTKKFile.
                                 ColumnLettersToIndex("B") - 1].Value = false;
                    }
                }
                else
                {
                    // When sheet 2 is hidden, a click on B in row 13 selects B. A click on any
                    // other cell, in any row, selects G.
                    if (idxCol == HTKKFile.ColumnLettersToIndex("B") - 1 && idxRow == 13)
                    {
                        winFpSpread.Sheets[0].Cells[13, HTKKFile.ColumnLettersToIndex("B") - 1].Value = true;
                        winFpSpread.Sheets[0].Cells[13, HTKKFile.ColumnLettersToIndex("G") - 1].Value = false;
                    }
                    else
                    {
                        winFpSpread.Sheets[0].Cells[13, HTKKFile.ColumnLettersToIndex("B") - 1].Value = false;
                        winFpSpread.Sheets[0].Cells[13, HTKKFile.ColumnLettersToIndex("G") - 1].Value = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is logged under the current method's name before the exception is
                // passed back to the caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Opens the template for the sheet-1 list when the cell at row 1, column 1 is clicked.
        /// Other cells do nothing.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                                 HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 1 && idxCol == 1)
                {
                    ShowBangKe("Bangke_BC26_Mau_3_12.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same as ButtonClick_1, but for the sheet-2 list template.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                                 HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 1 && idxCol == 1)
                {
                    ShowBangKe("Bangke_BC26_Mau_3_10.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Copies a template from the excel folder under INTERFACE_TEMPLATES into the temp folder,
        /// overwriting any older copy, and opens that copy with the shell's default program. The
        /// user therefore edits the copy and never the template.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // GetTempPath returns the path with a trailing separator, so the name can be
                // appended directly.
                string sPath = Path.GetTempPath() + sFileName;
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, sPath, true);
                Process.Start(sPath);
            }
            catch (Exception exc)
            {
                // A missing template or a failed launch is not rethrown. It is logged and the user
                // is shown message "0433".
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exc);
                frmMessage frm = new frmMessage("0433", "3", "", "Thông báo");
                frm.ShowDialog();
            }
        }

        #endregion

        #region "Bind Data from xml"
        /// <summary>
        /// Overide lai ham dien du lieu cua tờ khai vào sheeet
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // Sets the initial state of the row 13 check boxes from whether sheets 1 and 2 exist
            // and were loaded from a data file. It then fills in the previous period's stock.
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                // Both check boxes are unlocked so that ButtonClick_0 can receive clicks on them.
                sView.Cells[13, HTKKFile.ColumnLettersToIndex("G") - 1].Locked = false;
                sView.Cells[13, HTKKFile.ColumnLettersToIndex("B") - 1].Locked = false;
                // A new (not file-loaded) sheet 1 ticks B outright. A file-loaded sheet 1 ticks B
                // only if neither box is ticked, so a saved choice is kept.
                if (sheetInfo != null && !ToKhaiInfo.SheetInfos[1].IsReadDataFile)
                {
                    sView.Cells[13, HTKKFile.ColumnLettersToIndex("B") - 1].Value = true;
                }
                else if (sheetInfo != null)
                {
                    if (!ConvertHelpers.ToBoolOrDefault(sView.Cells[13, HTKKFile.ColumnLettersToIndex("B") - 1].Value, false)
                        && !ConvertHelpers.ToBoolOrDefault(sView.Cells[13, HTKKFile.ColumnLettersToIndex("G") - 1].Value, false))
                    {
                        sView.Cells[13, HTKKFile.ColumnLettersToIndex("B") - 1].Value = true;
                        sView.Cells[13, HTKKFile.ColumnLettersToIndex("G") - 1].Value = false;
                    }
                }
                // The same test for sheet 2 ticks G. If both sheets are new, B and G both end up
                // true at this point.
                sheetInfo = ToKhaiInfo.SheetInfos[2];
                if (sheetInfo != null && !ToKhaiInfo.SheetInfos[2].IsReadDataFile)
                {
                    sView.Cells[13, HTKKFile.ColumnLettersToIndex("G") - 1].Value = true;
                }
                else if (sheetInfo != null)
                {
                    if (!ConvertHelpers.ToBoolOrDefault(sView.Cells[13, HTKKFile.ColumnLettersToIndex("B") - 1].Value, false)
                        && !ConvertHelpers.ToBoolOrDefault(sView.Cells[13, HTKKFile.ColumnLettersToIndex("G") - 1].Value, false))
                    {
                        sView.Cells[13, HTKKFile.ColumnLettersToIndex("B") - 1].Value = false;
                        sView.Cells[13, HTKKFile.ColumnLettersToIndex("G") - 1].Value = true;
                    }
                }

                HTKKCMCSheetInfo sh1Info = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sh1Info.Tables[0];
                // The previous quarter is read only for a new declaration. A file-loaded main
                // sheet keeps its saved rows.
                if (!sh1Info.IsReadDataFile)
                {
                    LayGiaTriTonKyTruoc(sView, PeriodInfo, HeaderInfo, ToKhaiInfo);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// After an Excel import, runs CellChange_0 over every imported row of the main table,
        /// using column I, so that values depending on those cells are refreshed.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                                             HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];

                // Row numbers start at DataLocationTemplateRowStart, one past the zero-based index
                // of the first data row used in LayGiaTriTonKyTruoc.
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    CellChange_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo,
                        tableInfo.Location.DataLocationTemplateRowStart + i, 
                        HTKKFile.ColumnLettersToIndex("I") - 1);
                }
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, the error is only logged, so a failed refresh does
                // not abort the import.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// lay du lieu ton ky truoc
        /// </summary>
        /// <param name="sViewTK"></param>
        /// <param name="periodInfo"></param>
        /// <param name="headerInfo"></param>
        /// <param name="tokhaiInfo"></param>
        private void LayGiaTriTonKyTruoc(SheetView sViewTK, HTKKPeriodInfo periodInfo, HTKKHeaderInfo headerInfo, HTKKCMCToKhaiInfo tokhaiInfo)
        {
            // Copies the previous quarter's closing stock into new rows of the main table. It does
            // nothing if no previous-period file is found.
            try
            {
                string fileName = GeneralFunctions.GetPreperiodFileName_Quy(periodInfo, tokhaiInfo);
                // An empty name means there is no previous quarter to look up, so the method
                // returns with the sheet unchanged.
                if (String.IsNullOrEmpty(fileName)) return;
                // Saved declarations are kept in a folder per taxpayer, named after
                // headerInfo.mst, under DATAFILES.
                string dataFolder = HTKKConfig.DATAFILES + "\\" + headerInfo.mst;
                DirectoryInfo aDir = new DirectoryInfo(dataFolder);

                bool isExists = false;
                FileInfo[] listFile = aDir.GetFiles();
                if (listFile.Length > 0)
                {
                    foreach (FileInfo file in listFile)
                    {
                        // The match is on a substring of the file name. A file counts if its name
                        // contains fileName anywhere, so the exact ".xml" file loaded below may
                        // still be absent; in that case the reader returns an empty list.
                        if (file.Name.Contains(fileName))
                        {
                            isExists = true;
                            break;
                        }
                    }
                }
                if (!isExists) return;
                // Sets isExistsDlKyTruoc as soon as a matching file is seen, before any rows are
                // read.
                isExistsDlKyTruoc = true;
                HTKKCMCSheetInfo sheetInfo = tokhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                // The cell paths to read from the previous file. GetRowDataValueInXml removes
                // entries from this list as it finds them.
                List<string> lstCellPath = new List<string>
                    { "maHoaDon",
                      "kHieuMauHDon",
                      "tenHDon",
                      "kHieuHDon",
                      "tonCuoiKy_tuSo",
                      "tonCuoiKy_denSo" ,
                      "tonCuoiKy_soLuong"
                    };
                rowValues = GetRowDataValueInXml(dataFolder + "\\" + fileName + ".xml", tableInfo, lstCellPath);
                int iRow = rowValues.Count;
                int dataLocationTemplateRowStart = tableInfo.Location.DataLocationTemplateRowStart;
                // Each pass inserts one blank row at the zero-based index
                // DataLocationTemplateRowStart and copies the row above it into the new row. The
                // table model gets a matching default row, so the sheet and the model stay the
                // same length.
                for (int i = 0; i < iRow; i++)
                {
                    sViewTK.Rows.Add(dataLocationTemplateRowStart, 1);
                    sViewTK.CopyRange(dataLocationTemplateRowStart - 1, -1, dataLocationTemplateRowStart, -1, 1, -1, false);
                    tableInfo.addNewDefaultRow(i + 1);
                }
                // Informs the sheet info that iRow rows were inserted at
                // DataLocationTemplateRowStart.
                sheetInfo.IncrementStaticCell(dataLocationTemplateRowStart, iRow);

                // The data is written starting at the template row itself. Example: with start 15
                // and three records, rows 14, 15 and 16 (zero-based) get the data, and row 17, the
                // last copy, keeps the next number.
                int rowTemplate = dataLocationTemplateRowStart - 1;
                for (int i = 0; i < rowValues.Count; i++)
                {
                    // Column B holds the running number, 1, 2, 3 and so on.
                    sViewTK.Cells[rowTemplate + i, HTKKFile.ColumnLettersToIndex("B") - 1].Text = (i + 1).ToString();
                    sViewTK.Cells[rowTemplate + i, HTKKFile.ColumnLettersToIndex("C") - 1].Text = rowValues[i]["maHoaDon"];
                    sViewTK.Cells[rowTemplate + i, HTKKFile.ColumnLettersToIndex("D") - 1].Text = rowValues[i]["tenHDon"];
                    sViewTK.Cells[rowTemplate + i, HTKKFile.ColumnLettersToIndex("E") - 1].Text = rowValues[i]["kHieuMauHDon"];
                    sViewTK.Cells[rowTemplate + i, HTKKFile.ColumnLettersToIndex("F") - 1].Text = rowValues[i]["kHieuHDon"];
                    // The quantity is stored as a number and the from/to numbers as text, so
                    // leading zeros in invoice numbers are kept.
                    sViewTK.Cells[rowTemplate + i, HTKKFile.ColumnLettersToIndex("G") - 1].Value = ConvertHelpers.ConvertToDouble(rowValues[i]["tonCuoiKy_soLuong"]);
                    sViewTK.Cells[rowTemplate + i, HTKKFile.ColumnLettersToIndex("H") - 1].Text = rowValues[i]["tonCuoiKy_tuSo"];
                    sViewTK.Cells[rowTemplate + i, HTKKFile.ColumnLettersToIndex("I") - 1].Text = rowValues[i]["tonCuoiKy_denSo"];

                    // Columns Z, X and Y receive a second copy of the quantity, from-number and
                    // to-number.
                    sViewTK.Cells[rowTemplate + i, HTKKFile.ColumnLettersToIndex("Z") - 1].Value = ConvertHelpers.ConvertToDouble(rowValues[i]["tonCuoiKy_soLuong"]);
                    sViewTK.Cells[rowTemplate + i, HTKKFile.ColumnLettersToIndex("X") - 1].Text = rowValues[i]["tonCuoiKy_tuSo"];
                    sViewTK.Cells[rowTemplate + i, HTKKFile.ColumnLettersToIndex("Y") - 1].Text = rowValues[i]["tonCuoiKy_denSo"];

                    // Columns AA, AC and AD receive a copy of the invoice code, from-number and
                    // to-number.
                    sViewTK.Cells[rowTemplate + i, HTKKFile.ColumnLettersToIndex("AA") - 1].Text = rowValues[i]["maHoaDon"];
                    sViewTK.Cells[rowTemplate + i, HTKKFile.ColumnLettersToIndex("AC") - 1].Text = rowValues[i]["tonCuoiKy_tuSo"];
                    sViewTK.Cells[rowTemplate + i, HTKKFile.ColumnLettersToIndex("AD") - 1].Text = rowValues[i]["tonCuoiKy_denSo"];
                    Row row = sViewTK.Rows[rowTemplate + i];
                    float height = row.GetPreferredHeight();
                    // The height is reset only when it differs from the preferred height by more
                    // than 5. Example: preferred 30 and height 20 gives 20 < 25, so the height
                    // becomes 30; preferred 22 leaves a height of 20 alone.
                    if (row.Height < height - 5 || row.Height > height + 5)
                        row.Height = height;
                }

                // The row after the last record gets the next number. With 3 records it shows "4".
                sViewTK.Cells[rowTemplate + rowValues.Count, HTKKFile.ColumnLettersToIndex("B") - 1].Text = (rowValues.Count + 1).ToString();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Lay gia tri tu file xml cua ky truoc
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="tableInfo"></param>
        /// <returns></returns>
        private List<Dictionary<string, string>> GetRowDataValueInXml(string filename, HTKKCMCTableInfo tableInfo,
                                                  List<string> lstCellPath)
        {
            // Reads one table from a saved declaration. RowInfo/Cell lists the column paths in
            // order, and each RowData holds the values joined by "###". The result is one
            // dictionary per row for the requested paths.
            List<Dictionary<string, string>> rsList = new List<Dictionary<string, string>>();
            try
            {
                XmlDocument document = new XmlDocument();
                document.Load(filename);
                // Selects the Section whose TableName attribute equals the table's name. If none
                // matches, sectionNode is null, the next call throws, and the catch returns an
                // empty list.
                XmlNode sectionNode = document.SelectSingleNode("Sections/Section[@TableName='" + tableInfo.TableName + "']");

                // The position of each Cell within RowInfo is the position of its value in every
                // RowData string.
                XmlNodeList rowInfoCellNodeList = sectionNode.SelectNodes("RowInfo/Cell");
                Dictionary<int, string> Dhh = new Dictionary<int, string>();
                for (int j = 0; j < rowInfoCellNodeList.Count; j++)
                {
                    // Every Cell is expected to have a Path attribute. Without one, the indexer is
                    // null and the catch returns an empty list.
                    string path = rowInfoCellNodeList[j].Attributes["Path"].Value;
                    if (lstCellPath.Contains(path))
                    {
                        // Records column position to path only for wanted paths. Example: Cells
                        // [stt, maHoaDon, tenHDon] give {1: maHoaDon, 2: tenHDon}.
                        Dhh.Add(j, path);
                    }
                    // Removing each seen path from the caller's list lets the scan stop once all
                    // wanted paths are found. It also empties the list the caller passed in.
                    lstCellPath.Remove(path);
                    if (lstCellPath.Count == 0)
                    {
                        // neu da lay het gia tri cua hoa don thi break khong lay nua
                        break;
                    }
                }

                // If no requested path appears in RowInfo, no rows are read.
                if (Dhh.Count == 0) return rsList;
                XmlNodeList RowData = sectionNode.SelectNodes("RowData");
                for (int i = 0; i < RowData.Count; i++)
                {
                    Dictionary<string, string> row = new Dictionary<string, string>();

                    string sDauXuongDong = "###";

                    // Splitting "a###b###c" gives ["a", "b", "c"]. With StringSplitOptions.None,
                    // empty values keep their positions.
                    string[] RowDataValues = (ConvertHelpers.ConvertToString(RowData[i].InnerXml)).Split(new string[] { sDauXuongDong }, StringSplitOptions.None);
                    for (int j = 0; j < RowDataValues.Length; j++)
                    {
                        // Values past the last known column, or not requested, are skipped. A row
                        // with fewer parts simply lacks those keys.
                        if (Dhh.ContainsKey(j))
                            row.Add(Dhh[j], (RowDataValues[j]));
                    }
                    // chi lay nhung dong co ton cuoi ky : tu so va den so <> ""
                    if (!row["tonCuoiKy_tuSo"].Equals("") && !row["tonCuoiKy_denSo"].Equals(""))
                        rsList.Add(row);
                }
                // If a row lacks the tonCuoiKy_tuSo or tonCuoiKy_denSo key, the lookup above
                // throws. The catch then returns only the rows gathered before it.
                return rsList;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Failures are logged rather than rethrown, so the caller sees an empty or partial
                // list and adds that many rows.
                return rsList;
            }
        }
        #endregion

        #region "AutoBinData"

        /// <summary>
        /// Adds a link to the sheet-1 list template, placed in the same folder as the declaration's
        /// Excel template.
        /// </summary>
        public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Keeps everything up to and including the last backslash. If the path has none,
                // index is -1 and Substring(0, 0) leaves only the file name.
                var index = (ToKhaiInfo.InterfaceTemplateExcel.LastIndexOf('\\'));
                string path = ToKhaiInfo.InterfaceTemplateExcel.Substring(0, index + 1);
                path += "Bangke_BC26_Mau_3_12.xls";
                GeneralFunctions.InsertHyperLink(sView, 2,
                    HTKKFile.ColumnLettersToIndex("B"),
                    "Mẫu tải bảng kê", path
                    );
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Adds the sheet-2 template link, then runs reloadCacheTuSoDenSo once for each row of the
        /// sheet-2 table.
        /// </summary>
        public void AutoBindData_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
           HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                var index = ToKhaiInfo.InterfaceTemplateExcel.LastIndexOf('\\');
                string path = ToKhaiInfo.InterfaceTemplateExcel.Substring(0, index + 1);
                path += "Bangke_BC26_Mau_3_10.xls";
                GeneralFunctions.InsertHyperLink(sView, 2,
                    HTKKFile.ColumnLettersToIndex("B"),
                    "Mẫu tải bảng kê", path
                    );
                HTKKCMCSheetInfo sheetInfo3 = ToKhaiInfo.SheetInfos[2];
                HTKKCMCTableInfo
                    tableInfo = sheetInfo3.Tables[0];
                // Rows are passed as the zero-based index of the template row plus the row's
                // offset, the same layout LayGiaTriTonKyTruoc uses.
                int dataLocationTemplateRowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                if (tableInfo.RowsValues.Count() > 0)
                {
                    for (int i = 0; i < tableInfo.RowsValues.Count(); i++)
                    {
                        reloadCacheTuSoDenSo(sView, ToKhaiInfo, dataLocationTemplateRowStart + i);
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

        #region "Cell Editchange"
        /// <summary>
        /// Hien thi ten hoa don theo ma hoa don
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                      HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // When the invoice code in column C of the main sheet is edited, fills the symbol (E)
            // and name (D) from invoiceCategoryMap. It then sets the maximum length of the symbol
            // cell.
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];

                int ma = HTKKFile.ColumnLettersToIndex("C");
                int ten = HTKKFile.ColumnLettersToIndex("D");
                int kyhieu = HTKKFile.ColumnLettersToIndex("E");
                // iCol is one-based, which is why it is compared with the letter index unchanged
                // and reduced by one for cell access.
                if (iCol == ma)
                {
                    // magoc is the untrimmed text of the same cell. It is used below as a second
                    // lookup key, while the first lookup uses the trimmed text.
                    string magoc = sheetView.Cells[(int)iRow - 1, ma - 1].Text;
                    string[] arrayDMHoaDon = invoiceCategoryMap[sheetView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                    // Element 1 is written as the symbol and element 2 as the name. A two-element
                    // entry clears the name, and a shorter entry leaves both cells untouched.
                    if (arrayDMHoaDon.Length >= 3)
                    {
                        sheetView.Cells[(int)iRow - 1, kyhieu - 1].Text = arrayDMHoaDon[1];
                        sheetView.Cells[(int)iRow - 1, ten - 1].Text = arrayDMHoaDon[2];
                    }
                    else if (arrayDMHoaDon.Length == 2)
                    {
                        sheetView.Cells[(int)iRow - 1, kyhieu - 1].Text = arrayDMHoaDon[1];
                        sheetView.Cells[(int)iRow - 1, ten - 1].Text = "";
                    }

                    string loaiHoaDonGoc = "";
                    if (!string.IsNullOrEmpty(magoc))
                        loaiHoaDonGoc = invoiceCategoryMap[magoc][0];

                    // Element 0 selects the limit: "0" or "4" caps the symbol at 13 characters,
                    // and anything else, including an empty code, caps it at 20.
                    if (loaiHoaDonGoc.Equals("0") || loaiHoaDonGoc.Equals("4"))
                    {
                        // A new text cell type with word wrap is set each time, so the limit
                        // follows the latest code entered.
                        FarPoint.Win.Spread.CellType.TextCellType ct = new FarPoint.Win.Spread.CellType.TextCellType() { WordWrap = true };
                        ct.MaxLength = 13;
                        sheetView.Cells[(int)iRow - 1, kyhieu - 1].CellType = ct;
                    }
                    else
                    {
                        FarPoint.Win.Spread.CellType.TextCellType ct = new FarPoint.Win.Spread.CellType.TextCellType() { WordWrap = true };
                        ct.MaxLength = 20;
                        sheetView.Cells[(int)iRow - 1, kyhieu - 1].CellType = ct;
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
        /// Hien thi ten hoa don theo ma hoa don
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellEditchange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                      HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Same lookup as CellEditchange_0, applied to sheet 1, with the symbol in column O
            // instead of E.
            try
            {
                SheetView sheetView = winFpSpread.Sheets[1];

                int ma = HTKKFile.ColumnLettersToIndex("C");
                int ten = HTKKFile.ColumnLettersToIndex("D");
                int kyhieu = HTKKFile.ColumnLettersToIndex("O");
                if (iCol == ma)
                {
                    // An empty code skips the second lookup and leaves loaiHoaDonGoc empty, which
                    // gives the 20-character limit.
                    string magoc = sheetView.Cells[(int)iRow - 1, ma - 1].Text;
                    string[] arrayDMHoaDon = invoiceCategoryMap[sheetView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                    if (arrayDMHoaDon.Length >= 3)
                    {
                        sheetView.Cells[(int)iRow - 1, kyhieu - 1].Text = arrayDMHoaDon[1];
                        sheetView.Cells[(int)iRow - 1, ten - 1].Text = arrayDMHoaDon[2];
                    }
                    else if (arrayDMHoaDon.Length == 2)
                    {
                        sheetView.Cells[(int)iRow - 1, kyhieu - 1].Text = arrayDMHoaDon[1];
                        sheetView.Cells[(int)iRow - 1, ten - 1].Text = "";
                    }

                    string loaiHoaDonGoc = "";
                    if (!string.IsNullOrEmpty(magoc))
                        loaiHoaDonGoc = invoiceCategoryMap[magoc][0];

                    // The 13 or 20 character limit is applied to column O of the edited row.
                    if (loaiHoaDonGoc.Equals("0") || loaiHoaDonGoc.Equals("4"))
                    {
                        FarPoint.Win.Spread.CellType.TextCellType ct = new FarPoint.Win.Spread.CellType.TextCellType() { WordWrap = true };
                        ct.MaxLength = 13;
                        sheetView.Cells[(int)iRow - 1, kyhieu - 1].CellType = ct;
                    }
                    else
                    {
                        FarPoint.Win.Spread.CellType.TextCellType ct = new FarPoint.Win.Spread.CellType.TextCellType() { WordWrap = true };
                        ct.MaxLength = 20;
                        sheetView.Cells[(int)iRow - 1, kyhieu - 1].CellType = ct;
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
        /// Hien thi ten hoa don theo ma hoa don
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellEditchange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                      HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Same lookup as CellEditchange_0, applied to sheet 2, with the symbol in column O.
            try
            {
                SheetView sheetView = winFpSpread.Sheets[2];

                int ma = HTKKFile.ColumnLettersToIndex("C");
                int ten = HTKKFile.ColumnLettersToIndex("D");
                int kyhieu = HTKKFile.ColumnLettersToIndex("O");
                if (iCol == ma)
                {
                    string magoc = sheetView.Cells[(int)iRow - 1, ma - 1].Text;
                    // Only the code column triggers this. Edits in any other column of sheet 2
                    // leave the row unchanged.
                    string[] arrayDMHoaDon = invoiceCategoryMap[sheetView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                    if (arrayDMHoaDon.Length >= 3)
                    {
                        sheetView.Cells[(int)iRow - 1, kyhieu - 1].Text = arrayDMHoaDon[1];
                        sheetView.Cells[(int)iRow - 1, ten - 1].Text = arrayDMHoaDon[2];
                    }
                    else if (arrayDMHoaDon.Length == 2)
                    {
                        sheetView.Cells[(int)iRow - 1, kyhieu - 1].Text = arrayDMHoaDon[1];
                        sheetView.Cells[(int)iRow - 1, ten - 1].Text = "";
                    }

                    string loaiHoaDonGoc = "";
                    if (!string.IsNullOrEmpty(magoc))
                        loaiHoaDonGoc = invoiceCategoryMap[magoc][0];

                    // Codes of type "0" or "4" allow 13 characters in column O, and all others
                    // allow 20.
                    if (loaiHoaDonGoc.Equals("0") || loaiHoaDonGoc.Equals("4"))
                    {
                        FarPoint.Win.Spread.CellType.TextCellType ct = new FarPoint.Win.Spread.CellType.TextCellType() { WordWrap = true };
                        ct.MaxLength = 13;
                        sheetView.Cells[(int)iRow - 1, kyhieu - 1].CellType = ct;
                    }
                    else
                    {
                        FarPoint.Win.Spread.CellType.TextCellType ct = new FarPoint.Win.Spread.CellType.TextCellType() { WordWrap = true };
                        ct.MaxLength = 20;
                        sheetView.Cells[(int)iRow - 1, kyhieu - 1].CellType = ct;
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
    }
}
