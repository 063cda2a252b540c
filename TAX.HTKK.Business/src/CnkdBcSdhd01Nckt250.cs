/*
 * Drives a spreadsheet form whose first sheet has one row per form code and symbol, holding an
 * opening number range, a purchased range, counts and lists of numbers taken out of them, and the
 * closing range that is left. CellChange_0 rewrites the derived cells of an edited row from the
 * typed ones, and FinishImportExcel replays it on every row after an import. Validate_0 and
 * Validate_1 colour bad cells pink and warnings yellow, using message texts read from fixed cells
 * of the last sheet, and colour tabs 0 and 1. isValidDuLieuTK then folds those tab colours and
 * levelWarning into one result. The catalogue loaders fill dictionary fields on first success and
 * later return them as a cache, and CellEditchange_1 reads those same fields, so the loaders must
 * run before it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;
using System.Xml;
using System.IO;
using HTKKDanhmuc;
using HTKKSerializer;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.Xml.XPath;


namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds per-form state: the catalogue dictionaries, which double as caches once filled, the
    /// price-file list that GetDMKhoangSanNew keeps adding to, and the rows carried over from the
    /// previous period. Most column positions come from the letter-based properties below, so
    /// moving a column in the template means changing a letter there. KeyPress, CellChange_0's
    /// rate-row formulas and the validators name some letters directly, and those places must be
    /// changed alongside.
    /// </summary>
    public class CnkdBcSdhd01Nckt250
    {
        #region Properties
        /// <summary>
        /// Rows read from the previous period's data file by LayGiaTriTonKyTruoc, one dictionary
        /// per RowData element keyed by cell path; it is replaced on every carry-over.
        /// </summary>
        private List<Dictionary<string, string>> rowValues;

        /// <summary>
        /// Mining catalogue entries as full split arrays, keyed by the entry's third field in
        /// GetDMKhoangSan or by the composite key in GetDMKhoangSanNew. In both forms the display
        /// name sits at index 2 and the rate at index 4, which is what CellEditchange_1 reads when
        /// it scans the values.
        /// </summary>
        private Dictionary<string, string[]> dicDMKhoangSan = new Dictionary<string, string[]>();
        /// <summary>
        /// Code-to-name map returned by GetDMKhoangSan and GetDMKhoangSanNew; when it is non-empty
        /// both return it at once, so whichever of the two runs first fills the cache for both.
        /// </summary>
        private Dictionary<string, string> dicDMKhoangSanTmp = new Dictionary<string, string>();

        /// <summary>
        /// Environment-tax catalogue keyed by its second field, filled by GetDMThueBVMT together
        /// with the code-to-name map below, which is also that method's cache.
        /// </summary>
        private Dictionary<string, string[]> dicDMThueBVMT = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMThueBVMTTmp = new Dictionary<string, string>();

        /// <summary>
        /// Special consumption tax catalogue keyed by display text; CellEditchange_1 looks up the
        /// appendix name cell in it and writes the code at index 1 into column O.
        /// </summary>
        private Dictionary<string, string[]> dicDMThueDB = new Dictionary<string, string[]>();
        /// <summary>
        /// Code-to-display-text map returned by both special consumption tax loaders, and the cache
        /// both of them check first.
        /// </summary>
        private Dictionary<string, string> dicDMThueDBTmp = new Dictionary<string, string>();

        private Dictionary<string, string[]> dicDMKSBVMT = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMKSBVMTTmp = new Dictionary<string, string>();

        /// <summary>
        /// Catalogue items kept by GetDMKhoangSanNew, each a copy whose id has been replaced by its
        /// composite key; rebuilt whenever that method rebuilds its cache.
        /// </summary>
        private List<HTKKDanhmuc.CatalogItem> _dmKSData = new List<HTKKDanhmuc.CatalogItem>();
        private List<HTKKDanhmuc.CatalogItem> _dmBVMTData = new List<HTKKDanhmuc.CatalogItem>();
        private bool _isDmMoi = false;
        private string namKK = "";
        private string kieuKyKK = "";

        /// <summary>
        /// Distinct price-file paths gathered from every new-format PathDm that GetDMKhoangSanNew
        /// has seen; the list grows across calls and is handed to getDmTaiNguyenForTinh.
        /// </summary>
        private List<string> pathDonGiaTinh = new List<string>();
        /// <summary>
        /// Column C. Each column property is ColumnLettersToIndex minus one, the zero-based index
        /// SheetView.Cells takes; CellChange_0 receives 1-based rows and columns, and
        /// GetValueCustom is called with +1 on both to go back to 1-based.
        /// </summary>
        private int idxCol_MaHoaDon
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("C") - 1;
            }
        }
        private int idxCol_KyHieuMau
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("D") - 1;
            }
        }
        /// <summary>
        /// Column E, the symbol; CellChange_0 normalises it with FormatKyHieu as it is typed, and
        /// Validate_0 requires it on every non-blank row.
        /// </summary>
        private int idxCol_KyHieuHD
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("E") - 1;
            }
        }
        /// <summary>
        /// Column F, the count for the opening plus purchased ranges. CellChange_0 writes it from
        /// getTusoDenso's element 2, carry-over fills it from ct25, and Validate_0 uses it as the
        /// ceiling for the used count and for each list count.
        /// </summary>
        private int idxCol_soTonMuaTrKy_tongSo
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("F") - 1;
            }
        }
        /// <summary>
        /// Columns G and H, the opening range. CellChange_0 reformats them with FormatSoHD as they
        /// are typed, and KeyPress filters keys in them with mode 1.
        /// </summary>
        private int idxCol_soTonDauKy_tuSo
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("G") - 1;
            }
        }
        private int idxCol_soTonDauKy_denSo
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("H") - 1;
            }
        }
        private int idxCol_muaTrongKy_tuSo
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("I") - 1;
            }
        }
        private int idxCol_muaTrongKy_denSo
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("J") - 1;
            }
        }
        /// <summary>
        /// Columns K and L hold the used range that CellChange_0 derives; whenever it fills L, the
        /// value is K plus the count in M minus one.
        /// </summary>
        private int idxCol_tongSoSuDung_tuSo
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("K") - 1;
            }
        }
        private int idxCol_tongSoSuDung_denSo
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("L") - 1;
            }
        }
        /// <summary>
        /// Column M, the total used count. This class only reads it, through GetValueCustom, and
        /// uses it for L and for the closing range.
        /// </summary>
        private int idxCol_tongSoSuDung_cong
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("M") - 1;
            }
        }
        /// <summary>
        /// Column O, the count used. Editing it runs every block of CellChange_0, which is why
        /// FinishImportExcel replays edits on this column to rebuild a whole row.
        /// </summary>
        private int idxCol_soDaSDung
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("O") - 1;
            }
        }
        /// <summary>
        /// Columns P, R and T hold counts that CellChange_0 derives with GetSoLuongHD from the
        /// number lists in Q, S and U. In the four rows below the table, P and R instead get rate
        /// formulas.
        /// </summary>
        private int idxCol_xoaBo_soLuong
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("P") - 1;
            }
        }
        /// <summary>
        /// Column Q, the list of deleted numbers; KeyPress filters it with mode 0, and Validate_0
        /// checks that its numbers lie inside K to L and that its count is at most F.
        /// </summary>
        private int idxCol_xoaBo_so
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("Q") - 1;
            }
        }

        private int idxCol_mat_soLuong
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("R") - 1;
            }
        }
        private int idxCol_mat_so
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("S") - 1;
            }
        }

        private int idxCol_huy_soLuong
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("T") - 1;
            }
        }
        private int idxCol_huy_so
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("U") - 1;
            }
        }
        /// <summary>
        /// Columns W, X and Y hold the closing range and its count; only the last block of
        /// CellChange_0 writes them, and Validate_0 checks the W to X range for overlaps.
        /// </summary>
        private int idxCol_tonCuoiKy_tuSo
        {
            get
            {

                return HTKKFile.ColumnLettersToIndex("W") - 1;
            }
        }
        private int idxCol_tonCuoiKy_denSo
        {
            get
            {

                return HTKKFile.ColumnLettersToIndex("X") - 1;
            }
        }
        private int idxCol_tonCuoiKy_soLuong
        {
            get
            {

                return HTKKFile.ColumnLettersToIndex("Y") - 1;
            }
        }
        #endregion
        #region 0. Event
        /// <summary>
        ///  Hàm bắt sự kiện nhả click vào ô trên tờ khai
        /// </summary>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="idxRow">Dòng</param>
        /// <param name="idxCol">Cột</param>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Only the cell at row 5, column 1, as passed in, opens the printed template; a
                // click on any other cell does nothing.
                if (idxRow == 5 && idxCol == 1)
                {
                    ShowBangKe("Bao_Cao_01BC_SDHD_CNKD.xls");

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Errors are logged and then passed on to the caller, unlike ShowBangKe, which
                // shows a message and keeps the error to itself.
                throw ex;
            }
        }
        /// <summary>
        /// Copies the named workbook from the templates' excel folder into the temp folder,
        /// overwriting any earlier copy, and opens that copy with the shell's default program, so
        /// the template itself is never opened for editing.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // Path.GetTempPath ends with a directory separator, so plain concatenation with
                // the file name gives a full path.
                string tmpFile = Path.GetTempPath() + sFileName;
                File.Copy(TAX.HTKK.Utilities.Core.HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, tmpFile, true);
                System.Diagnostics.Process.Start(tmpFile);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Any failure, such as a missing template or no program for the file type, is
                // logged and shown to the user through frmMessage instead of being thrown.
                frmMessage msg = new frmMessage("0433", "3", "", "Thông báo");
                msg.ShowDialog();
            }
        }
        #endregion

        #region 0. Autobind

        /// <summary>
        /// Prepares the first sheet. Unless the sheet was loaded from a saved data file, it carries
        /// rows over from the previous period. It then writes the period's start and end dates into
        /// E14 and F14. Both steps share one try, so an error from the carry-over is logged here
        /// and also skips the date writes.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableKHBS = sheetInfo.Tables[0];
                // Carry-over inserts rows and fills them from the template row down, so it is run
                // only when the sheet was not read from a data file.
                if (!sheetInfo.IsReadDataFile)
                {
                    LayGiaTriTonKyTruoc(sView, PeriodInfo, HeaderInfo, ToKhaiInfo);
                }

                // Row index 13 is row 14; Validate_0 reads the formula in M14 of this same row to
                // find the date cells it checks.
                sView.Cells[13, HTKKFile.ColumnLettersToIndex("E") - 1].Text = PeriodInfo.TuNgay;
                sView.Cells[13, HTKKFile.ColumnLettersToIndex("F") - 1].Text = PeriodInfo.DenNgay;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Unlocks column R in the four rows below the data table so that rate rows can be typed
        /// into. It acts only when the form has a second sheet info, though the cells it unlocks
        /// are on sheet 0.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo1 = ToKhaiInfo.SheetInfos[1];
                if (sheetInfo1 != null)
                {
                    SheetView shView16 = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo sheetInfo16 = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo table16 = sheetInfo16.Tables[0];
                    // Example: template start row 20 and three data rows give datalocation 19 and
                    // dataCount 21. The loop then runs i from 31 to 34 and unlocks zero-based rows
                    // 30 to 33, which are the 1-based rows 31 to 34 that CellChange_0 matches as
                    // dataCount+10 to dataCount+13.
                    int datalocation_16 = table16.Location.DataLocationTemplateRowStart - 1;
                    int dataCount_16 = datalocation_16 + table16.RowsValues.Count - 1;
                    // This loop must cover the same rows that CellChange_0 checks
                    // with iRow > dataCount+9 and iRow < dataCount+14, or users could type into
                    // rows whose formulas are not set, or the reverse.
                    for (int i = dataCount_16 + 10; i < dataCount_16 + 14; i++)
                    {
                        shView16.Cells[i - 1, idxCol_mat_soLuong].Locked = false;
                    }


                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region 0. PreBindData

        /// <summary>
        /// Same unlock as AutoBindData_1. It is repeated before binding so the rows stay
        /// editable whichever hook runs.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo1 = ToKhaiInfo.SheetInfos[1];
                if (sheetInfo1 != null)
                {
                    SheetView shView16 = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo sheetInfo16 = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo table16 = sheetInfo16.Tables[0];
                    int datalocation_16 = table16.Location.DataLocationTemplateRowStart - 1;
                    int dataCount_16 = datalocation_16 + table16.RowsValues.Count - 1;
                    // The bounds match AutoBindData_1 exactly; changing one loop without the other
                    // would let the two hooks unlock different rows.
                    for (int i = dataCount_16 + 10; i < dataCount_16 + 14; i++)
                    {
                        shView16.Cells[i - 1, idxCol_mat_soLuong].Locked = false;
                    }

                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion
        #region private
        /// <summary>
        /// Carries the previous period's rows into the first table. It gets the previous file name
        /// from GetPreperiodFileName_Quy and checks that a matching file exists in the taxpayer's
        /// folder. It then reads six cell paths from that file's XML, inserts one row per data row,
        /// and fills C, D, E, G, H and F. Errors are logged and rethrown to AutoBindData_0.
        /// </summary>
        private void LayGiaTriTonKyTruoc(SheetView sViewTK, HTKKPeriodInfo periodInfo, HTKKHeaderInfo headerInfo, HTKKCMCToKhaiInfo tokhaiInfo)
        {
            try
            {
                string preperiodFileName = GeneralFunctions.GetPreperiodFileName_Quy(periodInfo, tokhaiInfo);
                // No previous-period name means there is nothing to carry over, and the sheet
                // stays as the template made it.
                if (String.IsNullOrEmpty(preperiodFileName))
                {
                    return;
                }
                string taxpayerDataFiles = HTKKConfig.DATAFILES + "\\" + headerInfo.mst;
                // A missing taxpayer folder makes GetFiles throw; the catch below logs and
                // rethrows, and AutoBindData_0 logs it again and skips its date writes.
                System.IO.DirectoryInfo files = new System.IO.DirectoryInfo(taxpayerDataFiles);
                bool isCheck = false;
                System.IO.FileInfo[] infoFiles = files.GetFiles();
                if (infoFiles.Length > 0)
                {
                    foreach (System.IO.FileInfo file in infoFiles)
                    {
                        // Any file whose name merely contains the previous-period name passes this
                        // check. The file then read is exactly that name plus .xml, and if that
                        // file is absent, GetRowDataValueInXml logs the error and returns no rows.
                        if (file.Name.Contains(preperiodFileName))
                        {
                            isCheck = true;
                            break;
                        }
                    }
                }
                if (!isCheck)
                {

                    return;
                }

                HTKKCMCSheetInfo sheetInfo = tokhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo table = sheetInfo.Tables[0];

                // null_3, ct06 and ct07 go to C, D and E, ct23 and ct24 go to G and H, and ct25
                // goes to F as a number. GetRowDataValueInXml removes found paths from this list,
                // so a fresh list is built on each call.
                List<string> lstCellPathGetValue = new List<string>() { "null_3", "ct06", "ct07", "ct23", "ct24", "ct25" };
                rowValues = GetRowDataValueInXml(taxpayerDataFiles + "\\" + preperiodFileName + ".xml", table, lstCellPathGetValue);
                // An empty previous file inserts no rows and fills nothing, leaving the template
                // rows as they were.
                int countRow = rowValues.Count;

                int row_start = table.Location.DataLocationTemplateRowStart;

                for (int i = 0; i < countRow; i++)
                {
                    // Each pass inserts one row right below the template row, since zero-based
                    // row_start is the row after it. It copies the template row into the new row
                    // and adds a default row value, so the sheet and the table model grow
                    // together, one row each.
                    sViewTK.Rows.Add(row_start, 1);
                    sViewTK.CopyRange(row_start - 1, -1, row_start, -1, 1, -1, false);
                    table.addNewDefaultRow(i + 1);
                }
                // Tells sheetInfo that countRow rows went in at row_start, so the static cells it
                // tracks keep up with the grown table.
                sheetInfo.IncrementStaticCell(row_start, countRow);

                // Values are written starting at the template row itself, the first data row, and
                // go down one sheet row per previous-period row.
                int baseRowInput = row_start - 1;
                for (int rowSource = 0; rowSource < rowValues.Count; rowSource++)
                {

                    // Every row dictionary must hold all six paths. If a RowData element is
                    // shorter than RowInfo, its key is missing and indexing it throws
                    // KeyNotFoundException, which ends the carry-over through the catch.
                    sViewTK.Cells[baseRowInput + rowSource, idxCol_MaHoaDon].Text = rowValues[rowSource]["null_3"];
                    sViewTK.Cells[baseRowInput + rowSource, idxCol_KyHieuMau].Text = rowValues[rowSource]["ct06"];
                    sViewTK.Cells[baseRowInput + rowSource, idxCol_KyHieuHD].Text = rowValues[rowSource]["ct07"];
                    sViewTK.Cells[baseRowInput + rowSource, idxCol_soTonDauKy_tuSo].Text = rowValues[rowSource]["ct23"];
                    sViewTK.Cells[baseRowInput + rowSource, idxCol_soTonDauKy_denSo].Text = rowValues[rowSource]["ct24"];
                    // F is stored as an integer value rather than text, so later numeric reads of
                    // F see a number; a blank or non-numeric ct25 becomes 0.
                    sViewTK.Cells[baseRowInput + rowSource, idxCol_soTonMuaTrKy_tongSo].Value = ConvertHelpers.ConvertToInt(rowValues[rowSource]["ct25"], 0);

                    FarPoint.Win.Spread.Row spreadRow = sViewTK.Rows[baseRowInput + rowSource];
                    // Row heights are reset only when they differ from the preferred height by
                    // more than 5. For example, with a preferred height of 20, a height of 23 is
                    // kept and a height of 30 becomes 20.
                    float preferredHeight = spreadRow.GetPreferredHeight();
                    if (spreadRow.Height < preferredHeight - 5 || spreadRow.Height > preferredHeight + 5)
                        spreadRow.Height = preferredHeight;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        private List<Dictionary<string, string>> GetRowDataValueInXml(string filename, HTKKCMCTableInfo tableInfo, List<string> lstCellPath)
        {
            List<Dictionary<string, string>> _rowValues = new List<Dictionary<string, string>>();
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver set, external entities and DTDs referenced by the file are not
                // fetched while loading.
                doc.XmlResolver = null;
                doc.Load(filename);

                // The table name is placed inside the XPath quotes as it is. A missing section
                // leaves nodeSection null, so the next line throws and the catch returns an empty
                // list.
                XmlNode nodeSection = doc.SelectSingleNode("Sections/Section[@TableName='" + tableInfo.TableName + "']");
                XmlNodeList lstCell = nodeSection.SelectNodes("RowInfo/Cell");

                Dictionary<int, string> dicIdx = new Dictionary<int, string>();

                for (int i = 0; i < lstCell.Count; i++)
                {
                    // Every path seen is removed from lstCellPath, which is the caller's list,
                    // whether or not it was wanted. A path listed twice in RowInfo therefore keeps
                    // its first position, and the loop stops as soon as every wanted path has been
                    // found.
                    string rowPath = lstCell[i].Attributes["Path"].Value;
                    if (lstCellPath.Contains(rowPath))
                    {
                        dicIdx.Add(i, rowPath);
                    }
                    lstCellPath.Remove(rowPath);
                    if (lstCellPath.Count == 0)
                    {
                        break;
                    }
                }

                // None of the wanted paths appear in this section, so no rows are read at all.
                if (dicIdx.Count == 0) return _rowValues;

                XmlNodeList lstRowData = nodeSection.SelectNodes("RowData");
                for (int i = 0; i < lstRowData.Count; i++)
                {
                    Dictionary<string, string> dicRowDataPath = new Dictionary<string, string>();

                    string splitter = "###";
                    // StringSplitOptions.None keeps empty fields, so positions stay lined up with
                    // RowInfo even when a value is blank; a row shorter than RowInfo simply lacks
                    // the keys for the missing positions.
                    string[] range = ConvertHelpers.ConvertToString(lstRowData[i].InnerXml).Split(new string[] { splitter }, StringSplitOptions.None);

                    for (int j = 0; j < range.Length; j++)
                    {
                        if (dicIdx.ContainsKey(j))
                            dicRowDataPath.Add(dicIdx[j], range[j]);
                    }

                    _rowValues.Add(dicRowDataPath);

                }

                return _rowValues;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // On any failure, including a missing file or bad XML, the rows read so far are
                // returned instead of throwing.
                return _rowValues;
            }
        }
        #endregion
        #region Cell change
        //TK
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Recomputes the derived cells of one edited row. iRow and iCol are 1-based, so each
            // Cells index subtracts one. Inside the data table, the blocks below run in order, and
            // later blocks read what earlier ones wrote: first the used-range start and F, then
            // the list counts, then the used-range end, then the closing range. Below the table,
            // editing K in one of the four rate rows writes formulas into P and R. Errors are
            // logged and rethrown.
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfoTK = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableTK = sheetInfoTK.Tables[0];
                int datalocation = tableTK.Location.DataLocationTemplateRowStart - 1;
                // dataCount is the zero-based index of the last data row; for example, template
                // start 20 with 3 rows gives indices 19 to 21, so 1-based rows 20 to 22 count as
                // data rows.
                int dataCount = datalocation + tableTK.RowsValues.Count - 1;
                string col = "";
                string cot = "";
                int soSD = 0;
                int soXoaSL = 0;
                int soMatSL1 = 0;
                int soHuySL1 = 0;
                // day carries getTusoDenso's result between blocks. Element 0 is the used-range
                // start, where "-1" means no usable range, and element 2 is the count written to
                // F. The blocks that test day[0] rely on the first block having filled it in this
                // same call.
                string[] day = new string[1];
                if (iRow - 1 >= datalocation && iRow - 1 <= dataCount)
                {
                    if (iCol - 1 == idxCol_KyHieuHD)
                    {
                        // The symbol typed into E is replaced at once by its FormatKyHieu form.
                        string KyHieu = sViewTK.Cells[(int)iRow - 1, idxCol_KyHieuHD].Text;
                        sViewTK.Cells[(int)iRow - 1, idxCol_KyHieuHD].Text = GeneralFunctions.FormatKyHieu(KyHieu);
                    }


                    // Edits to the range inputs G to J, to K and L, or to the number cells O, Q, S
                    // and U recompute the used-range start and, when the range is usable, the
                    // count in F.
                    if (iCol - 1 == idxCol_tongSoSuDung_tuSo || iCol - 1 == idxCol_tongSoSuDung_denSo ||
                        iCol - 1 == idxCol_soTonDauKy_tuSo || iCol - 1 == idxCol_soTonDauKy_denSo ||
                        iCol - 1 == idxCol_muaTrongKy_tuSo || iCol - 1 == idxCol_muaTrongKy_denSo ||
                        iCol - 1 == idxCol_soDaSDung || iCol - 1 == idxCol_xoaBo_so || iCol - 1 == idxCol_mat_so || iCol - 1 == idxCol_huy_so)
                    {
                        // Only the four typed range inputs are reformatted with FormatSoHD; K and
                        // L are written by this method itself.
                        if (iCol - 1 == idxCol_soTonDauKy_tuSo || iCol - 1 == idxCol_soTonDauKy_denSo ||
                        iCol - 1 == idxCol_muaTrongKy_tuSo || iCol - 1 == idxCol_muaTrongKy_denSo)
                        {
                            string Sohd = sViewTK.Cells[(int)iRow - 1, (int)iCol-1].Text;
                            sViewTK.Cells[(int)iRow - 1, (int)iCol - 1].Text = GeneralFunctions.FormatSoHD(Sohd);
                        }

                        String soDaSD = ConvertHelpers.ConvertCellValueToText(sViewTK, (int)iRow - 1, idxCol_soDaSDung);
                        String soxoaBo = ConvertHelpers.ConvertCellValueToText(sViewTK, (int)iRow - 1, idxCol_xoaBo_soLuong);
                        String soMat = ConvertHelpers.ConvertCellValueToText(sViewTK, (int)iRow - 1, idxCol_mat_soLuong);
                        String soHuy = ConvertHelpers.ConvertCellValueToText(sViewTK, (int)iRow - 1, idxCol_huy_soLuong);

                        string sTuSoTonDauKi = sViewTK.Cells[(int)iRow - 1, idxCol_soTonDauKy_tuSo].Text;
                        string sDenSoTonDauKi = sViewTK.Cells[(int)iRow - 1, idxCol_soTonDauKy_denSo].Text;
                        string sTuSoDa = sViewTK.Cells[(int)iRow - 1, idxCol_muaTrongKy_tuSo].Text;
                        string sDenSoDa = sViewTK.Cells[(int)iRow - 1, idxCol_muaTrongKy_denSo].Text;
                        day = GeneralFunctions.getTusoDenso(sTuSoTonDauKi, sDenSoTonDauKi, sTuSoDa, sDenSoDa);

                        // Reads M, the used count, through GetValueCustom, which takes the 1-based
                        // row and column.
                        string so_tonTuMuaTrKy = GeneralFunctions.GetValueCustom(sViewTK, (int)iRow, idxCol_tongSoSuDung_cong + 1, "NumberCellType");

                        if (!day[0].Equals("-1"))
                        {
                            soSD = ConvertHelpers.ConvertToInt(soDaSD, 0);
                            soHuySL1 = ConvertHelpers.ConvertToInt(soHuy, 0);
                            soXoaSL = ConvertHelpers.ConvertToInt(soxoaBo, 0);
                            soMatSL1 = ConvertHelpers.ConvertToInt(soMat, 0);

                            // With anything used, deleted, lost or cancelled, K takes the range
                            // start and L becomes start + M − 1. For example, start 0000101 with M
                            // = 50 gives L = FormatSoHD("150"). With nothing taken out, only K is
                            // cleared here.
                            if (soHuySL1 + soMatSL1 + soXoaSL + soSD > 0)
                            {
                                sViewTK.Cells[(int)iRow - 1, idxCol_tongSoSuDung_tuSo].Text = GeneralFunctions.FormatSoHD(day[0]);
                                int number = ConvertHelpers.ConvertToInt(day[0], 0) + ConvertHelpers.ConvertToInt(so_tonTuMuaTrKy, 0) - 1;
                                string str = number.ToString();
                                sViewTK.Cells[(int)iRow - 1, idxCol_tongSoSuDung_denSo].Text = GeneralFunctions.FormatSoHD(str);//tu so, den so 
                            }
                            else
                            {
                                sViewTK.Cells[(int)iRow - 1, idxCol_tongSoSuDung_tuSo].Text = "";
                            }


                            // F is written whenever the range is usable, even when nothing has
                            // been used yet.
                            sViewTK.Cells[(int)iRow - 1, idxCol_soTonMuaTrKy_tongSo].Value = ConvertHelpers.ConvertToInt(day[2], 0);
                        }
                    }
                    // Edits to the lists Q, S and U or to the count O refresh the counts P, R and
                    // T with GetSoLuongHD and then rebuild the used range from the new totals.
                    if (iCol - 1 == idxCol_xoaBo_so || iCol - 1 == idxCol_mat_so || iCol - 1 == idxCol_huy_so || iCol - 1 == idxCol_soDaSDung)
                    {

                        string soxoaBo = sViewTK.Cells[(int)iRow - 1, idxCol_xoaBo_so].Text;
                        string sl = GeneralFunctions.GetSoLuongHD(soxoaBo);
                        sViewTK.Cells[(int)iRow - 1, idxCol_xoaBo_soLuong].Value = sl;


                        string soMat = sViewTK.Cells[(int)iRow - 1, idxCol_mat_so].Text;
                        string sl1 = GeneralFunctions.GetSoLuongHD(soMat);
                        sViewTK.Cells[(int)iRow - 1, idxCol_mat_soLuong].Value = sl1;

                        string soHuy = sViewTK.Cells[(int)iRow - 1, idxCol_huy_so].Text;
                        string sl2 = GeneralFunctions.GetSoLuongHD(soHuy);
                        sViewTK.Cells[(int)iRow - 1, idxCol_huy_soLuong].Value = sl2;


                        // The four counts are read back after being written, so the sum below sees
                        // the new values; these variables also feed the block for O that follows.
                        String soDaSD = ConvertHelpers.ConvertCellValueToText(sViewTK, (int)iRow - 1, idxCol_soDaSDung);
                        String soxoaBoSL = ConvertHelpers.ConvertCellValueToText(sViewTK, (int)iRow - 1, idxCol_xoaBo_soLuong);
                        String soMatSL = ConvertHelpers.ConvertCellValueToText(sViewTK, (int)iRow - 1, idxCol_mat_soLuong);
                        String soHuySL = ConvertHelpers.ConvertCellValueToText(sViewTK, (int)iRow - 1, idxCol_huy_soLuong);
                        soSD = ConvertHelpers.ConvertToInt(soDaSD, 0);
                        soHuySL1 = ConvertHelpers.ConvertToInt(soHuySL, 0);
                        soMatSL1 = ConvertHelpers.ConvertToInt(soMatSL, 0);
                        soXoaSL = ConvertHelpers.ConvertToInt(soxoaBoSL, 0);

                        if (soHuySL1 + soMatSL1 + soXoaSL + soSD > 0)
                        {

                            // day was filled by the first block, which runs for every column that
                            // can reach this point.
                            if (!day[0].Equals("-1"))
                            {
                                sViewTK.Cells[(int)iRow - 1, idxCol_tongSoSuDung_tuSo].Text = GeneralFunctions.FormatSoHD(day[0]);
                            }

                            // K is read back after the write above, so L = K + M − 1 is based on
                            // the new start.
                            string string_cot = GeneralFunctions.GetValueCustom(sViewTK, (int)iRow, idxCol_tongSoSuDung_tuSo + 1, "NumberCellType");
                            string so_ctieu = GeneralFunctions.GetValueCustom(sViewTK, (int)iRow, idxCol_tongSoSuDung_cong + 1, "NumberCellType");
                            int number_cot = ConvertHelpers.ConvertToInt(string_cot, 0) + ConvertHelpers.ConvertToInt(so_ctieu, 0) - 1;
                            string out_cot = number_cot.ToString();

                            sViewTK.Cells[(int)iRow - 1, idxCol_tongSoSuDung_denSo].Text = GeneralFunctions.FormatSoHD(out_cot);//tu so, den so
                        }
                        else
                        {
                            // When nothing is taken out of the ranges, there is no used range, so
                            // both K and L are emptied.
                            sViewTK.Cells[(int)iRow - 1, idxCol_tongSoSuDung_denSo].Text = String.Empty;
                            sViewTK.Cells[(int)iRow - 1, idxCol_tongSoSuDung_tuSo].Text = String.Empty;
                        }
                    }
                    // For O, the used range is rebuilt once more from K as it stands now, using
                    // the counts the block above has just read.
                    if (iCol - 1 == idxCol_soDaSDung)
                    {
                        //Xử lí cột số lượng hóa đơn đã sử dụng

                        string string_cot = sViewTK.Cells[(int)iRow - 1, idxCol_tongSoSuDung_tuSo].Text;
                        string so_ctieu = GeneralFunctions.GetValueCustom(sViewTK, (int)iRow, idxCol_tongSoSuDung_cong + 1, "NumberCellType");
                        string Calc_ctieu = GeneralFunctions.GetValueCustom(sViewTK, (int)iRow, idxCol_soTonMuaTrKy_tongSo + 1, "NumberCellType");

                        int num_cot = ConvertHelpers.ConvertToInt(string_cot, 0);
                        int num_ctieu = ConvertHelpers.ConvertToInt(so_ctieu, 0);

                        int number_cot = num_cot + num_ctieu - 1;
                        string out_cot = number_cot.ToString();


                        // These sums come from the previous block, which always runs when O is the
                        // edited column.
                        if (soHuySL1 + soMatSL1 + soXoaSL + soSD > 0)
                        {
                            sViewTK.Cells[(int)iRow - 1, idxCol_tongSoSuDung_denSo].Text = GeneralFunctions.FormatSoHD(out_cot);//tu so, den so
                            if (!day[0].Equals("-1"))
                            {
                                sViewTK.Cells[(int)iRow - 1, idxCol_tongSoSuDung_tuSo].Text = GeneralFunctions.FormatSoHD(day[0]);
                            }
                        }
                        else
                        {
                            sViewTK.Cells[(int)iRow - 1, idxCol_tongSoSuDung_denSo].Text = String.Empty;
                            sViewTK.Cells[(int)iRow - 1, idxCol_tongSoSuDung_tuSo].Text = String.Empty;
                        }

                    }
                    // Every edit to a range input or number cell except K and L recomputes the
                    // closing range W, X and Y from F, K and M.
                    if (iCol - 1 == idxCol_soTonDauKy_tuSo || iCol - 1 == idxCol_soTonDauKy_denSo ||
                        iCol - 1 == idxCol_muaTrongKy_tuSo || iCol - 1 == idxCol_muaTrongKy_denSo ||
                        iCol - 1 == idxCol_soDaSDung || iCol - 1 == idxCol_xoaBo_so || iCol - 1 == idxCol_mat_so || iCol - 1 == idxCol_huy_so)
                    {
                        string sTuSoTonDauKi = sViewTK.Cells[(int)iRow - 1, idxCol_soTonDauKy_tuSo].Text;
                        string sDenSoTonDauKi = sViewTK.Cells[(int)iRow - 1, idxCol_soTonDauKy_denSo].Text;
                        string sTuSoMua = sViewTK.Cells[(int)iRow - 1, idxCol_muaTrongKy_tuSo].Text;
                        string sDenSoMua = sViewTK.Cells[(int)iRow - 1, idxCol_muaTrongKy_denSo].Text;
                        // Recomputed here because K, L and the counts may have changed since day
                        // was first filled in this call.
                        day = GeneralFunctions.getTusoDenso(sTuSoTonDauKi, sDenSoTonDauKi, sTuSoMua, sDenSoMua);


                        // soTonDauKy is F, the total of the opening and purchased counts, and
                        // num_ctieu is M, the total used; the closing count is their difference.
                        string so_ctieu_2 = GeneralFunctions.GetValueCustom(sViewTK, (int)iRow, idxCol_soTonMuaTrKy_tongSo + 1, "NumberCellType");
                        //Xử lí cột Ton cuối kỳ
                        string string_cot = sViewTK.Cells[(int)iRow - 1, idxCol_tongSoSuDung_tuSo].Text;
                        string so_ctieu = GeneralFunctions.GetValueCustom(sViewTK, (int)iRow, idxCol_tongSoSuDung_cong + 1, "NumberCellType");

                        string soDaSD = ConvertHelpers.ConvertCellValueToText(sViewTK, (int)iRow - 1, idxCol_soDaSDung);
                        String soxoaBoSL = ConvertHelpers.ConvertCellValueToText(sViewTK, (int)iRow - 1, idxCol_xoaBo_soLuong);
                        String soMatSL = ConvertHelpers.ConvertCellValueToText(sViewTK, (int)iRow - 1, idxCol_mat_soLuong);
                        String soHuySL = ConvertHelpers.ConvertCellValueToText(sViewTK, (int)iRow - 1, idxCol_huy_soLuong);
                        int soTonDauKy = ConvertHelpers.ConvertToInt(so_ctieu_2, 0);
                        soSD = ConvertHelpers.ConvertToInt(soDaSD, 0);
                        soHuySL1 = ConvertHelpers.ConvertToInt(soHuySL, 0);
                        soMatSL1 = ConvertHelpers.ConvertToInt(soMatSL, 0);
                        soXoaSL = ConvertHelpers.ConvertToInt(soxoaBoSL, 0);
                        int num_cot = ConvertHelpers.ConvertToInt(string_cot, 0);
                        int num_ctieu = ConvertHelpers.ConvertToInt(so_ctieu, 0);
                        // number_cot is the last used number, K + M − 1, and any closing range
                        // starts right after it.
                        int number_cot = num_cot + num_ctieu - 1;
                        if (!day[0].Equals("-1"))
                        {
                            // The cases are tried in order. Equal totals with something used leave
                            // no closing range and a closing count of 0.
                            if (soTonDauKy == num_ctieu && soHuySL1 + soMatSL1 + soXoaSL + soSD > 0)
                            {
                                int number = (soTonDauKy - num_ctieu);
                                sViewTK.Cells[(int)iRow - 1, idxCol_tonCuoiKy_tuSo].Text = String.Empty;
                                sViewTK.Cells[(int)iRow - 1, idxCol_tonCuoiKy_denSo].Text = String.Empty;
                                sViewTK.Cells[(int)iRow - 1, idxCol_tonCuoiKy_soLuong].Value = number;

                            }
                            else if (soTonDauKy > num_ctieu && soHuySL1 + soMatSL1 + soXoaSL + soSD > 0)
                            {
                                int number1 = soTonDauKy - num_ctieu;
                                sViewTK.Cells[(int)iRow - 1, idxCol_tonCuoiKy_tuSo].Text = GeneralFunctions.FormatSoHD((number_cot + 1).ToString());
                                sViewTK.Cells[(int)iRow - 1, idxCol_tonCuoiKy_denSo].Text = GeneralFunctions.FormatSoHD((number_cot + number1).ToString());
                                sViewTK.Cells[(int)iRow - 1, idxCol_tonCuoiKy_soLuong].Value = number1;

                            }
                            else if ((soTonDauKy > num_ctieu && soHuySL1 + soMatSL1 + soXoaSL + soSD > 0 || soHuySL1 + soMatSL1 + soXoaSL + soSD == 0) && String.IsNullOrEmpty(sTuSoTonDauKi) && String.IsNullOrEmpty(sDenSoTonDauKi))
                            {
                                sViewTK.Cells[(int)iRow - 1, idxCol_tonCuoiKy_tuSo].Text = GeneralFunctions.FormatSoHD(sTuSoMua);
                                sViewTK.Cells[(int)iRow - 1, idxCol_tonCuoiKy_denSo].Text = GeneralFunctions.FormatSoHD(sDenSoMua);
                                sViewTK.Cells[(int)iRow - 1, idxCol_tonCuoiKy_soLuong].Value = soTonDauKy;
                            }
                            else if ((soTonDauKy > num_ctieu && soHuySL1 + soMatSL1 + soXoaSL + soSD == 0 || soHuySL1 + soMatSL1 + soXoaSL + soSD == 0) && String.IsNullOrEmpty(sTuSoMua) && String.IsNullOrEmpty(sDenSoMua))
                            {
                                sViewTK.Cells[(int)iRow - 1, idxCol_tonCuoiKy_tuSo].Text = GeneralFunctions.FormatSoHD(sTuSoTonDauKi);
                                sViewTK.Cells[(int)iRow - 1, idxCol_tonCuoiKy_denSo].Text = GeneralFunctions.FormatSoHD(sDenSoTonDauKi);
                                sViewTK.Cells[(int)iRow - 1, idxCol_tonCuoiKy_soLuong].Value = soTonDauKy;
                            }
                            else
                            {
                                int number1 = soTonDauKy;
                                sViewTK.Cells[(int)iRow - 1, idxCol_tonCuoiKy_tuSo].Text = GeneralFunctions.FormatSoHD(sTuSoTonDauKi);
                                sViewTK.Cells[(int)iRow - 1, idxCol_tonCuoiKy_denSo].Text = GeneralFunctions.FormatSoHD(sDenSoMua);
                                sViewTK.Cells[(int)iRow - 1, idxCol_tonCuoiKy_soLuong].Value = number1;
                            }
                        }
                    }
                    // The form code typed into D is upper-cased in place.
                    if (iCol - 1 == idxCol_KyHieuMau)
                    {

                        string tu = sViewTK.Cells[(int)iRow - 1, idxCol_KyHieuMau].Text;
                        sViewTK.Cells[(int)iRow - 1, idxCol_KyHieuMau].Text = tu.ToUpper();

                    }
                }


                // The four rows dataCount+10 to dataCount+13 (1-based) below the data table take a
                // rate applied to column K, written as formulas into P and R. These are the same
                // rows whose R cells AutoBindData_1 and PreBindData unlock. Example:
                // K=1,000,000 in the first of them gives P=10,000 and R=5,000.
                if ((iRow > dataCount + 9) && (iRow < dataCount + 14))
                {
                    // Formulas are written only when K in one of these rows is the edited cell,
                    // and each of the four rows has its own pair of rates.
                    if ((iCol - 1 == idxCol_tongSoSuDung_tuSo))
                    {
                        if (iRow == dataCount + 10)
                        {

                            col = "ROUND(K" + iRow + "*0.01,0)";
                            cot = "ROUND(K" + iRow + "*0.005,0)";
                        }
                        if (iRow == dataCount + 11)
                        {
                            col = "ROUND(K" + iRow + "*0.05,0)";
                            cot = "ROUND(K" + iRow + "*0.02,0)";
                        }

                        if (iRow == dataCount + 12)
                        {
                            col = "ROUND(K" + iRow + "*0.03,0)";
                            cot = "ROUND(K" + iRow + "*0.015,0)";
                        }
                        if (iRow == dataCount + 13)
                        {
                            col = "ROUND(K" + iRow + "*0.02,0)";
                            cot = "ROUND(K" + iRow + "*0.01,0)";
                        }
                        // The formulas name K with the 1-based iRow, as spreadsheet formulas
                        // expect, while Cells takes iRow − 1.
                        sViewTK.Cells[(int)iRow - 1, idxCol_xoaBo_soLuong].Formula = col;
                        sViewTK.Cells[(int)iRow - 1, idxCol_mat_soLuong].Formula = cot;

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

        #region Keypress
        /// <summary>
        /// Filters keystrokes in the first sheet's data rows: CompareKeycode mode 0 for the number
        /// lists Q, S and U, and mode 1 for the range inputs G to J. Here idxRow and idxCol are
        /// already zero-based, unlike in CellChange_0, so the column numbers subtract one and the
        /// row is compared with datalocation as it is. The return value is false whatever key is
        /// pressed.
        /// </summary>
        public bool KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
        {
            try
            {
                switch (idxSheet)
                {
                    case 0:
                        int idxCol_SoTonDauKy_TuSo = HTKKFile.ColumnLettersToIndex("G");
                        int idxCol_SoTonDauKy_DenSo = HTKKFile.ColumnLettersToIndex("H");
                        int idxCol_MuaTrongKy_TuSo = HTKKFile.ColumnLettersToIndex("I");
                        int idxCol_MuaTrongKy_DenSo = HTKKFile.ColumnLettersToIndex("J");
                        int idxCol_XoaBo = HTKKFile.ColumnLettersToIndex("Q");
                        int idxCol_Mat = HTKKFile.ColumnLettersToIndex("S");
                        int idxCol_Huy = HTKKFile.ColumnLettersToIndex("U");

                        HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                        HTKKCMCTableInfo table = sheetInfo.Tables[0];
                        int datalocation = table.Location.DataLocationTemplateRowStart - 1;
                        int dataCount = datalocation + table.RowsValues.Count - 1;
                        if (idxRow >= datalocation && idxRow <= dataCount)
                        {
                            if (idxCol == idxCol_XoaBo - 1 || idxCol == idxCol_Mat - 1 || idxCol == idxCol_Huy - 1)
                            {
                                GeneralFunctions.CompareKeycode(e, 0);
                            }
                            if (idxCol == idxCol_SoTonDauKy_TuSo - 1 || idxCol == idxCol_SoTonDauKy_DenSo - 1 ||
                                idxCol == idxCol_MuaTrongKy_TuSo - 1 || idxCol == idxCol_MuaTrongKy_DenSo - 1)
                            {
                                GeneralFunctions.CompareKeycode(e, 1);
                            }
                        }
                        break;
                }
                return false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion
        #region Validate
        /// <summary>
        /// Runs both sheet validations, which colour tabs 0 and 1, then turns the tab colours and
        /// levelWarning into one pass or fail result. Both validations log errors inside their try
        /// blocks and return normally, so such a failure shows only through the tab colour left
        /// behind.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                bool flag = true;
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                // flag stays true as long as any of tabs 0 to 3 is white; this line needs the form
                // to have at least four tabs.
                if (winFpSpread.TabStrip[0].BackColor != Color.White && winFpSpread.TabStrip[1].BackColor != Color.White
                    && winFpSpread.TabStrip[2].BackColor != Color.White && winFpSpread.TabStrip[3].BackColor != Color.White) flag = false;
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    int idxTabStrip = item.Key;
                    int loiCap = item.Value;
                    // levelWarning levels: 2 colours the tab pink and leaves flag as it is; 1
                    // colours a still-white tab yellow, and a tab already coloured keeps its colour;
                    // any other level resets the tab to white. Both of the last two make the result
                    // false.
                    if (loiCap == 2)
                        winFpSpread.TabStrip[idxTabStrip].BackColor = System.Drawing.Color.Pink;
                    else if (loiCap == 1 && winFpSpread.TabStrip[idxTabStrip].BackColor == Color.White)
                    {
                        flag = false;
                        winFpSpread.TabStrip[idxTabStrip].BackColor = System.Drawing.Color.Yellow;
                    }

                    else
                    {
                        flag = false;
                        if (loiCap != 1) winFpSpread.TabStrip[idxTabStrip].BackColor = System.Drawing.Color.White;
                    }
                }
                return flag;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks every data row of the first sheet and the date rows, colouring bad cells pink and
        /// warnings yellow, then colours tab 0. lstErr collects a 1 for each error and a 0 for each
        /// warning. Errors inside are logged without rethrowing, which leaves the tab colour
        /// unchanged.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int level = 0;
                // Messages sit at fixed zero-based rows of column E on the last sheet, so that
                // sheet's layout and these row numbers must stay in step.
                SheetView sViewMsg = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1];
                int idxColMsg = HTKKFile.ColumnLettersToIndex("E") - 1;
                string msgBatBuoc = sViewMsg.Cells[12, idxColMsg].Text;
                string msgTrungDay = sViewMsg.Cells[13, idxColMsg].Text;
                string msgMauSoKhongHopLe = sViewMsg.Cells[16, idxColMsg].Text;
                string msgMauSoKhongChoPhep = sViewMsg.Cells[17, idxColMsg].Text;
                string msgKyHieuKhongHopLe = sViewMsg.Cells[14, idxColMsg].Text;
                string msgDaySoSai = sViewMsg.Cells[15, idxColMsg].Text;
                string msgKyHieuKhongChoPhep = sViewMsg.Cells[19, idxColMsg].Text;
                string msgTonTrungMua = sViewMsg.Cells[20, idxColMsg].Text;
                string msgNgoaiDaySD = sViewMsg.Cells[21, idxColMsg].Text;
                string msgSaiDinhDangSo = sViewMsg.Cells[22, idxColMsg].Text;
                string msgVuotTongSD = sViewMsg.Cells[23, idxColMsg].Text;
                string msgTongVuot = sViewMsg.Cells[24, idxColMsg].Text;
                string msgXoaVuot = sViewMsg.Cells[25, idxColMsg].Text;
                string msgMatVuot = sViewMsg.Cells[26, idxColMsg].Text;
                string msgHuyVuot = sViewMsg.Cells[27, idxColMsg].Text;
                string msgCanhBaoHDDT = sViewMsg.Cells[52, idxColMsg].Text;
                string msgNgayBatBuoc = sViewMsg.Cells[37, idxColMsg].Text;
                string msgNgaySauHienTai = sViewMsg.Cells[28, idxColMsg].Text;
                string msgNgayTruocKy = sViewMsg.Cells[51, idxColMsg].Text;

                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfoTK = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableTK = sheetInfoTK.Tables[0];
                HTKKCMCDataLocation dataLocationTK = tableTK.Location;

                int iTuDongLenDongSauForChiTieu = dataLocationTK.DataLocationTemplateRowStart;
                List<HTKKCMCRowValue> tableValues = tableTK.RowsValues;

                string[] arrTrungTon = GeneralFunctions.checkTrung(winFpSpread, iTuDongLenDongSauForChiTieu - 1, "G", "H", "B", "C", "D", "E", "", false, 1);
                string[] arrTrungMua = GeneralFunctions.checkTrung(winFpSpread, iTuDongLenDongSauForChiTieu - 1, "I", "J", "B", "C", "D", "E", "", false, 1);
                string[] arrTrungTonCuoi = GeneralFunctions.checkTrung(winFpSpread, iTuDongLenDongSauForChiTieu - 1, "W", "X", "B", "C", "D", "E", "", false, 1);

                List<int> lstErr = new List<int>();
                for (int i = 0; i < tableValues.Count; i++)
                {
                    // iRowTK is zero-based; GetValueCustom gets iRowTK + 1 below because it takes
                    // 1-based rows.
                    int iRowTK = iTuDongLenDongSauForChiTieu + i - 1;

                    string maHoaDon = sViewTK.Cells[iRowTK, idxCol_MaHoaDon].Text;
                    string kyHieuMau = sViewTK.Cells[iRowTK, idxCol_KyHieuMau].Text;
                    string kyHieuHD = sViewTK.Cells[iRowTK, idxCol_KyHieuHD].Text;
                    string tongTonMua = GeneralFunctions.GetValueCustom(sViewTK, iRowTK + 1, idxCol_soTonMuaTrKy_tongSo + 1, "16");
                    string sTuSoTonDauKi = sViewTK.Cells[iRowTK, idxCol_soTonDauKy_tuSo].Text;
                    string sDenSoTonDauKi = sViewTK.Cells[iRowTK, idxCol_soTonDauKy_denSo].Text;
                    string sTuSoMua = sViewTK.Cells[iRowTK, idxCol_muaTrongKy_tuSo].Text;
                    string sDenSoMua = sViewTK.Cells[iRowTK, idxCol_muaTrongKy_denSo].Text;
                    string sTuSoSD = sViewTK.Cells[iRowTK, idxCol_tongSoSuDung_tuSo].Text;
                    string sDenSoSD = sViewTK.Cells[iRowTK, idxCol_tongSoSuDung_denSo].Text;
                    string tongSD = GeneralFunctions.GetValueCustom(sViewTK, iRowTK + 1, idxCol_tongSoSuDung_cong + 1, "16");
                    string soDaSD = GeneralFunctions.GetValueCustom(sViewTK, iRowTK + 1, idxCol_soDaSDung + 1, "16");
                    string soXoa = sViewTK.Cells[iRowTK, idxCol_xoaBo_so].Text;
                    string soMat = sViewTK.Cells[iRowTK, idxCol_mat_so].Text;
                    string soHuy = sViewTK.Cells[iRowTK, idxCol_huy_so].Text;
                    string tonCuoiTu = sViewTK.Cells[iRowTK, idxCol_tonCuoiKy_tuSo].Text;
                    string tonCuoiDen = sViewTK.Cells[iRowTK, idxCol_tonCuoiKy_denSo].Text;
                    string ketQua = "";

                    // A row with every input blank is skipped: its old marks are cleared and no
                    // error is added for it.
                    if (HTKKFormater.isNullString(kyHieuMau) && HTKKFormater.isNullString(kyHieuHD) && ConvertHelpers.ConvertToDouble(tongTonMua) == 0
                        && HTKKFormater.isNullString(sTuSoTonDauKi) && HTKKFormater.isNullString(sDenSoTonDauKi)
                        && HTKKFormater.isNullString(sTuSoMua) && HTKKFormater.isNullString(sDenSoMua) && ConvertHelpers.ConvertToDouble(soDaSD) == 0
                        && HTKKFormater.isNullString(soXoa) && HTKKFormater.isNullString(soMat) && HTKKFormater.isNullString(soHuy))
                    {
                        // When the table has only this one blank row, D and the model's row value
                        // at index 1 are emptied too.
                        if (tableValues.Count == 1)
                        {
                            sViewTK.Cells[iTuDongLenDongSauForChiTieu - 1, idxCol_KyHieuMau].Text = "";
                            ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues[0].RowValue[1] = "";
                        }
                        HTKKFile.RemoveValidate(sViewTK, iRowTK, idxCol_KyHieuMau, false);
                        HTKKFile.RemoveValidate(sViewTK, iRowTK, idxCol_KyHieuHD, false);
                        HTKKFile.RemoveValidate(sViewTK, iRowTK, idxCol_soTonMuaTrKy_tongSo, false);
                        HTKKFile.RemoveValidate(sViewTK, iRowTK, idxCol_soTonDauKy_tuSo, false);
                        HTKKFile.RemoveValidate(sViewTK, iRowTK, idxCol_soTonDauKy_denSo, false);
                        HTKKFile.RemoveValidate(sViewTK, iRowTK, idxCol_muaTrongKy_tuSo, false);
                        HTKKFile.RemoveValidate(sViewTK, iRowTK, idxCol_muaTrongKy_denSo, false);
                        HTKKFile.RemoveValidateBackGround(sViewTK, iRowTK, idxCol_tongSoSuDung_denSo);
                        HTKKFile.RemoveValidateBackGround(sViewTK, iRowTK, idxCol_tongSoSuDung_cong);
                        HTKKFile.RemoveValidate(sViewTK, iRowTK, idxCol_soDaSDung, false);
                        HTKKFile.RemoveValidate(sViewTK, iRowTK, idxCol_xoaBo_so, false);
                        HTKKFile.RemoveValidate(sViewTK, iRowTK, idxCol_mat_so, false);
                        HTKKFile.RemoveValidate(sViewTK, iRowTK, idxCol_huy_so, false);
                    }
                    else
                    {
                        // Old marks are cleared first, so only problems found in this run stay
                        // coloured.
                        HTKKFile.RemoveValidate(sViewTK, iRowTK, idxCol_KyHieuMau, false);
                        HTKKFile.RemoveValidate(sViewTK, iRowTK, idxCol_KyHieuHD, false);
                        HTKKFile.RemoveValidate(sViewTK, iRowTK, idxCol_soTonDauKy_tuSo, false);
                        HTKKFile.RemoveValidate(sViewTK, iRowTK, idxCol_soTonDauKy_denSo, false);
                        HTKKFile.RemoveValidate(sViewTK, iRowTK, idxCol_muaTrongKy_tuSo, false);
                        HTKKFile.RemoveValidate(sViewTK, iRowTK, idxCol_muaTrongKy_denSo, false);
                        HTKKFile.RemoveValidate(sViewTK, iRowTK, idxCol_soDaSDung, false);
                        HTKKFile.RemoveValidate(sViewTK, iRowTK, idxCol_xoaBo_so, false);
                        HTKKFile.RemoveValidate(sViewTK, iRowTK, idxCol_mat_so, false);
                        HTKKFile.RemoveValidate(sViewTK, iRowTK, idxCol_huy_so, false);
                        HTKKFile.RemoveValidateBackGround(sViewTK, iRowTK, idxCol_tonCuoiKy_tuSo);
                        HTKKFile.RemoveValidateBackGround(sViewTK, iRowTK, idxCol_tonCuoiKy_denSo);
                        // This static field on GeneralFunctions is set for every non-blank row,
                        // before the form-code checks below.
                        GeneralFunctions.strMauSoHD_01GTKT = "02GTGT";

                        if (HTKKFormater.isNullString(kyHieuMau))
                        {
                            HTKKFile.SetNodeBackGroundPink(sViewTK, iRowTK, idxCol_KyHieuMau, msgBatBuoc);
                            lstErr.Add(1);
                        }
                        else
                        {
                            // A CheckMauSoHD result of "1" marks the code invalid. A result of "2"
                            // allows the code only with a symbol ending in E, and a
                            // CheckSoLienHDDT result of "3" then adds a yellow warning. Any other
                            // result runs only that warning check.
                            ketQua = GeneralFunctions.CheckMauSoHD(kyHieuMau, "0", maHoaDon);
                            if (ketQua == "1")
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, iRowTK, idxCol_KyHieuMau, msgMauSoKhongHopLe);
                                lstErr.Add(1);
                            }
                            else if (ketQua == "2")
                            {
                                if (kyHieuHD.Length > 0)
                                {
                                    if (kyHieuHD.Substring(kyHieuHD.Length - 1).Equals("E"))
                                    {
                                        if (GeneralFunctions.CheckSoLienHDDT(kyHieuMau, "0", maHoaDon, kyHieuHD).Equals("3"))
                                        {
                                            HTKKFile.SetNodeBackGroundYellow(sViewTK, iRowTK, idxCol_KyHieuMau, msgCanhBaoHDDT);
                                            lstErr.Add(0);
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, iRowTK, idxCol_KyHieuMau, msgMauSoKhongChoPhep);
                                        lstErr.Add(1);
                                    }
                                }
                                else
                                {
                                    HTKKFile.SetNodeBackGroundPink(sViewTK, iRowTK, idxCol_KyHieuMau, msgMauSoKhongChoPhep);
                                    lstErr.Add(1);
                                }
                            }
                            else
                            {
                                if (kyHieuHD.Length > 0 && kyHieuHD.Substring(kyHieuHD.Length - 1).Equals("E"))
                                {
                                    if (GeneralFunctions.CheckSoLienHDDT(kyHieuMau, "0", maHoaDon, kyHieuHD).Equals("3"))
                                    {
                                        HTKKFile.SetNodeBackGroundYellow(sViewTK, iRowTK, idxCol_KyHieuMau, msgCanhBaoHDDT);
                                        lstErr.Add(0);
                                    }
                                }
                            }
                        }

                        if (HTKKFormater.isNullString(kyHieuHD))
                        {
                            HTKKFile.SetNodeBackGroundPink(sViewTK, iRowTK, idxCol_KyHieuHD, msgBatBuoc);
                            lstErr.Add(1);
                        }
                        else
                        {
                            // CheckSoHD results "1" and "2" each mark E pink with their own
                            // message; any other result passes.
                            ketQua = GeneralFunctions.CheckSoHD(kyHieuHD, "0");
                            if (ketQua.Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, iRowTK, idxCol_KyHieuHD, msgKyHieuKhongHopLe);
                                lstErr.Add(1);
                            }
                            else if (ketQua.Equals("2"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, iRowTK, idxCol_KyHieuHD, msgKyHieuKhongChoPhep);
                                lstErr.Add(1);
                            }
                        }

                        // Element 0 of checkSoTonSoPH chooses which ranges to check: "1" the
                        // opening range only, "2" the purchased range only, "3" both. Elements 1
                        // and 2 hold each range's result, and element 3 is "1" when the two ranges
                        // clash. Only a range result of "4" leads on to checking the lists Q, S
                        // and U.
                        string[] arrSoTonSoPH = GeneralFunctions.checkSoTonSoPH(sTuSoTonDauKi, sDenSoTonDauKi, sTuSoMua, sDenSoMua);
                        if (arrSoTonSoPH[0].Equals("1"))
                        {
                            KiemTraDaySo(sViewTK, iRowTK, arrSoTonSoPH[1], idxCol_soTonDauKy_tuSo, idxCol_soTonDauKy_denSo, msgBatBuoc, msgDaySoSai, lstErr);
                            if (arrSoTonSoPH[1].Equals("4"))
                            {
                                KiemTraSoXoaMatHuy(sViewTK, iRowTK, sTuSoSD, sDenSoSD, soXoa, soMat, soHuy, msgNgoaiDaySD, msgSaiDinhDangSo, lstErr);
                            }
                        }
                        else if (arrSoTonSoPH[0].Equals("2"))
                        {
                            KiemTraDaySo(sViewTK, iRowTK, arrSoTonSoPH[2], idxCol_muaTrongKy_tuSo, idxCol_muaTrongKy_denSo, msgBatBuoc, msgDaySoSai, lstErr);
                            if (arrSoTonSoPH[2].Equals("4"))
                            {
                                KiemTraSoXoaMatHuy(sViewTK, iRowTK, sTuSoSD, sDenSoSD, soXoa, soMat, soHuy, msgNgoaiDaySD, msgSaiDinhDangSo, lstErr);
                            }
                        }
                        else if (arrSoTonSoPH[0].Equals("3"))
                        {
                            // tu so
                            KiemTraDaySo(sViewTK, iRowTK, arrSoTonSoPH[1], idxCol_soTonDauKy_tuSo, idxCol_soTonDauKy_denSo, msgBatBuoc, msgDaySoSai, lstErr);
                            //den so
                            KiemTraDaySo(sViewTK, iRowTK, arrSoTonSoPH[2], idxCol_muaTrongKy_tuSo, idxCol_muaTrongKy_denSo, msgBatBuoc, msgDaySoSai, lstErr);
                            // A clash between the two ranges is not marked when H reads 0000000.
                            if (arrSoTonSoPH[3].Equals("1") && !sDenSoTonDauKi.Equals("0000000"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, iRowTK, idxCol_soTonDauKy_denSo, msgTonTrungMua);
                                HTKKFile.SetNodeBackGroundPink(sViewTK, iRowTK, idxCol_muaTrongKy_tuSo, msgTonTrungMua);
                                lstErr.Add(1);
                            }
                            // With both ranges present, the number lists are checked only when
                            // both range results are "4".
                            if (arrSoTonSoPH[1].Equals("4") && arrSoTonSoPH[2].Equals("4"))
                            {
                                KiemTraSoXoaMatHuy(sViewTK, iRowTK, sTuSoSD, sDenSoSD, soXoa, soMat, soHuy, msgNgoaiDaySD, msgSaiDinhDangSo, lstErr);
                            }
                        }

                        // O may not exceed F; for example, F = 80 with O = 81 marks O pink.
                        if (ConvertHelpers.ConvertToInt(soDaSD, 0) > ConvertHelpers.ConvertToInt(tongTonMua, 0))
                        {
                            HTKKFile.SetNodeBackGroundPink(sViewTK, iRowTK, idxCol_soDaSDung, msgVuotTongSD);
                            lstErr.Add(1);
                        }

                        // Each of Q, S and U is turned into a count with GetSoLuongHD and compared
                        // with F on its own; blank lists are not compared.
                        double so_cot_tong = ConvertHelpers.ConvertToDouble(tongTonMua);
                        double soLuong = 0.0;
                        if (!HTKKFormater.isNullString(soXoa))
                        {
                            soLuong = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetSoLuongHD(soXoa));
                            if (soLuong > so_cot_tong)
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, iRowTK, idxCol_xoaBo_so, msgXoaVuot);
                                lstErr.Add(1);
                            }
                        }

                        if (!HTKKFormater.isNullString(soMat))
                        {
                            soLuong = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetSoLuongHD(soMat));
                            if (soLuong > so_cot_tong)
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, iRowTK, idxCol_mat_so, msgMatVuot);
                                lstErr.Add(1);
                            }
                        }

                        if (!HTKKFormater.isNullString(soHuy))
                        {
                            soLuong = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetSoLuongHD(soHuy));
                            if (soLuong > so_cot_tong)
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, iRowTK, idxCol_huy_so, msgHuyVuot);
                                lstErr.Add(1);
                            }
                        }

                        // M above F marks every filled count or list cell, but adds only one
                        // error.
                        if (ConvertHelpers.ConvertToDouble(tongSD) > so_cot_tong)
                        {
                            if (!HTKKFormater.isNullString(soDaSD))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, iRowTK, idxCol_soDaSDung, msgTongVuot);
                            }
                            if (!HTKKFormater.isNullString(soXoa))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, iRowTK, idxCol_xoaBo_so, msgTongVuot);
                            }
                            if (!HTKKFormater.isNullString(soMat))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, iRowTK, idxCol_mat_so, msgTongVuot);
                            }
                            if (!HTKKFormater.isNullString(soHuy))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, iRowTK, idxCol_huy_so, msgTongVuot);
                            }
                            lstErr.Add(1);
                        }

                        // Overlap marks are applied only to ranges whose two ends are both filled.
                        if (!HTKKFormater.isNullString(sTuSoTonDauKi) && !HTKKFormater.isNullString(sDenSoTonDauKi))
                        {
                            DanhDauTrung(sViewTK, iRowTK, arrTrungTon, idxCol_soTonDauKy_tuSo, idxCol_soTonDauKy_denSo, msgTrungDay, lstErr);
                        }
                        if (!HTKKFormater.isNullString(sTuSoMua) && !HTKKFormater.isNullString(sDenSoMua))
                        {
                            DanhDauTrung(sViewTK, iRowTK, arrTrungMua, idxCol_muaTrongKy_tuSo, idxCol_muaTrongKy_denSo, msgTrungDay, lstErr);
                        }
                        if (!HTKKFormater.isNullString(tonCuoiTu) && !HTKKFormater.isNullString(tonCuoiDen))
                        {
                            DanhDauTrung(sViewTK, iRowTK, arrTrungTonCuoi, idxCol_tonCuoiKy_tuSo, idxCol_tonCuoiKy_denSo, msgTrungDay, lstErr);
                        }
                    }
                }

                // The date rows are found from the formula in M14, which is read as a bare
                // reference: "M40" gives row 40 for the first date and row 42 for the second. A
                // formula of any other shape converts to 0.
                int idxCol_Ngay = HTKKFile.ColumnLettersToIndex("M");
                string formulaNgay = sViewTK.Cells[13, HTKKFile.ColumnLettersToIndex("M") - 1].Formula;
                int iRowNgay1 = ConvertHelpers.ConvertToInt(formulaNgay.Replace("M", ""), 0);
                int iRowNgay2 = iRowNgay1 + 2;
                HTKKFile.RemoveValidate(sViewTK, iRowNgay1 - 1, idxCol_Ngay - 1, false);
                HTKKFile.RemoveValidate(sViewTK, iRowNgay2 - 1, idxCol_Ngay - 1, false);
                // The first date cell only has to be filled. The second must also be filled, not
                // before the period start, and not after now.
                if (HTKKFormater.isNullString(sViewTK.Cells[iRowNgay1 - 1, idxCol_Ngay - 1].Text))
                {
                    HTKKFile.SetNodeBackGroundPink(sViewTK, iRowNgay1 - 1, idxCol_Ngay - 1, msgNgayBatBuoc);
                    lstErr.Add(1);
                }
                if (HTKKFormater.isNullString(sViewTK.Cells[iRowNgay2 - 1, idxCol_Ngay - 1].Text))
                {
                    HTKKFile.SetNodeBackGroundPink(sViewTK, iRowNgay2 - 1, idxCol_Ngay - 1, msgNgayBatBuoc);
                    lstErr.Add(1);
                }
                else
                {
                    // Both dates are parsed as dd/MM/yyyy, which is how AutoBindData_0 writes the
                    // period dates from PeriodInfo.
                    DateTime ngay = ConvertHelpers.ConvertToDateTime(sViewTK.Cells[iRowNgay2 - 1, idxCol_Ngay - 1].Text, "dd/MM/yyyy");
                    DateTime tuNgayKy = ConvertHelpers.ConvertToDateTime(PeriodInfo.TuNgay, "dd/MM/yyyy");
                    // TotalDays > 0 means strictly before the period's first day, so a date equal
                    // to that day passes.
                    if ((tuNgayKy - ngay).TotalDays > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, iRowNgay2 - 1, idxCol_Ngay - 1, msgNgayTruocKy);
                        lstErr.Add(1);
                    }
                    // The comparison is with DateTime.Now, time of day included, so today's date,
                    // parsed at midnight, is never after now.
                    if ((ngay - DateTime.Now).TotalDays > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, iRowNgay2 - 1, idxCol_Ngay - 1, msgNgaySauHienTai);
                        lstErr.Add(1);
                    }
                }

                // A single 1 in lstErr makes the tab pink. Warnings recorded as 0 alone leave the
                // tab white, though their cells stay yellow.
                for (int i = 0; i < lstErr.Count; i++)
                    if (lstErr[i] == 1)
                    {
                        level = 2;
                        break;
                    }
                if (level == 2)
                    sViewTK.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == 1)
                    sViewTK.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sViewTK.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Marks one range from a checkSoTonSoPH result: "1" puts the required message on the start
        /// cell, "2" on the end cell, and "3" the wrong-range message on both cells. Any other
        /// result, "4" included, marks nothing.
        /// </summary>
        private void KiemTraDaySo(SheetView sView, int iRow, string ketQua, int idxColTu, int idxColDen, string msgBatBuoc, string msgDaySoSai, List<int> lstErr)
        {
            if (ketQua.Equals("1"))
            {
                HTKKFile.SetNodeBackGroundPink(sView, iRow, idxColTu, msgBatBuoc);
                lstErr.Add(1);
            }
            else if (ketQua.Equals("2"))
            {
                HTKKFile.SetNodeBackGroundPink(sView, iRow, idxColDen, msgBatBuoc);
                lstErr.Add(1);
            }
            else if (ketQua.Equals("3"))
            {
                HTKKFile.SetNodeBackGroundPink(sView, iRow, idxColTu, msgDaySoSai);
                HTKKFile.SetNodeBackGroundPink(sView, iRow, idxColDen, msgDaySoSai);
                lstErr.Add(1);
            }
        }

        /// <summary>
        /// Checks the lists Q, S and U against the used range K to L. If at least one list is
        /// filled and none lies outside the range, checkTrungXoa then checks the lists against each
        /// other. Its result "1" marks Q and S, "2" Q and U, "3" S and U, and "4" all three, each
        /// with the outside-range message and one error.
        /// </summary>
        private void KiemTraSoXoaMatHuy(SheetView sView, int iRow, string sTuSoSD, string sDenSoSD, string soXoa, string soMat, string soHuy, string msgNgoaiDay, string msgSaiDinhDang, List<int> lstErr)
        {
            bool loiXoa = KiemTraSoTrongDay(sView, iRow, idxCol_xoaBo_so, soXoa, sTuSoSD, sDenSoSD, msgNgoaiDay, msgSaiDinhDang, lstErr);
            bool loiMat = KiemTraSoTrongDay(sView, iRow, idxCol_mat_so, soMat, sTuSoSD, sDenSoSD, msgNgoaiDay, msgSaiDinhDang, lstErr);
            bool loiHuy = KiemTraSoTrongDay(sView, iRow, idxCol_huy_so, soHuy, sTuSoSD, sDenSoSD, msgNgoaiDay, msgSaiDinhDang, lstErr);

            // A format error does not stop this cross-check, because KiemTraSoTrongDay returns
            // false for it.
            if ((!HTKKFormater.isNullString(soXoa) || !HTKKFormater.isNullString(soMat) || !HTKKFormater.isNullString(soHuy)) && !loiHuy && !loiMat && !loiXoa)
            {
                string ketQua = GeneralFunctions.checkTrungXoa(soXoa, soMat, soHuy);
                if (ketQua.Equals("1"))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, iRow, idxCol_xoaBo_so, msgNgoaiDay);
                    HTKKFile.SetNodeBackGroundPink(sView, iRow, idxCol_mat_so, msgNgoaiDay);
                    lstErr.Add(1);
                }
                else if (ketQua.Equals("2"))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, iRow, idxCol_xoaBo_so, msgNgoaiDay);
                    HTKKFile.SetNodeBackGroundPink(sView, iRow, idxCol_huy_so, msgNgoaiDay);
                    lstErr.Add(1);
                }
                else if (ketQua.Equals("3"))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, iRow, idxCol_mat_so, msgNgoaiDay);
                    HTKKFile.SetNodeBackGroundPink(sView, iRow, idxCol_huy_so, msgNgoaiDay);
                    lstErr.Add(1);
                }
                else if (ketQua.Equals("4"))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, iRow, idxCol_xoaBo_so, msgNgoaiDay);
                    HTKKFile.SetNodeBackGroundPink(sView, iRow, idxCol_mat_so, msgNgoaiDay);
                    HTKKFile.SetNodeBackGroundPink(sView, iRow, idxCol_huy_so, msgNgoaiDay);
                    lstErr.Add(1);
                }
            }
        }

        /// <summary>
        /// Returns true only when the list is well formed, K and L are both filled, and checkHDXoa
        /// answers "-1", after marking the cell outside the range. A blank list returns false
        /// unmarked. A badly formed list is marked with the format message but also returns false,
        /// and with K or L empty no range check is made.
        /// </summary>
        private bool KiemTraSoTrongDay(SheetView sView, int iRow, int idxCol, string soHD, string sTuSoSD, string sDenSoSD, string msgNgoaiDay, string msgSaiDinhDang, List<int> lstErr)
        {
            bool hopLe = GeneralFunctions.isDuLieuHL(soHD);
            if (HTKKFormater.isNullString(soHD)) return false;
            if (hopLe)
            {
                if (!HTKKFormater.isNullString(sTuSoSD) && !HTKKFormater.isNullString(sDenSoSD))
                {
                    if (GeneralFunctions.checkHDXoa(sTuSoSD, sDenSoSD, soHD).Equals("-1"))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iRow, idxCol, msgNgoaiDay);
                        lstErr.Add(1);
                        return true;
                    }
                }
            }
            else
            {
                HTKKFile.SetNodeBackGroundPink(sView, iRow, idxCol, msgSaiDinhDang);
                lstErr.Add(1);
            }
            return false;
        }

        /// <summary>
        /// Marks the row's two range cells when checkTrung listed the row. The list entries are
        /// compared with the zero-based row, and a list of one element or none counts as no
        /// overlap. A non-numeric entry makes Convert.ToInt32 throw, and Validate_0's catch logs
        /// it.
        /// </summary>
        private void DanhDauTrung(SheetView sView, int iRow, string[] arrTrung, int idxColTu, int idxColDen, string msg, List<int> lstErr)
        {
            if (arrTrung.Length > 1)
            {
                for (int j = 0; j < arrTrung.Length; j++)
                {
                    if (iRow == Convert.ToInt32(arrTrung[j]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iRow, idxColTu, msg);
                        HTKKFile.SetNodeBackGroundPink(sView, iRow, idxColDen, msg);
                        lstErr.Add(1);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Validates the appendix sheet, sheet 1: in every table, L may not exceed I, and five
        /// totals on the appendix must equal five totals on the main sheet, matched by cell path.
        /// The level starts from levelWarning's key 1, or 0 when that key is absent, and any
        /// mismatch raises it to 2 before tab 1 is coloured. levelWarning itself is only read here.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int level;

            levelWarning.TryGetValue(1, out level);
            // Messages come from zero-based rows 60 and 64 to 68 of column E on the last sheet.
            // These reads sit outside the try, so a short message sheet throws to the caller.
            string invTongLuyKe = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[60,
                 HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string invTongSoCTuTruoc = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[64,
                 HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string invTongSoCKyBaoCao = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[65,
                 HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string invSoCHuy = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[66,
                 HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string invSoCSDung = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[67,
                 HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string invSoLuongTonTaiThoi = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[68,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;

            try
            {
                SheetView sViewPL = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfoPL = ToKhaiInfo.SheetInfos[1];
                if (sheetInfoPL == null)
                    return;
                List<int> lstErr = new List<int>();

                // Column numbers stay 1-based for GetValueCustom and are reduced by one for
                // RemoveValidate and the markers, as are the rows.
                int iTuDongLenDongSauForChiTieuPL = HTKKFile.ColumnLettersToIndex("I");
                int iTuDongLenDongSauForChiTieulPL = HTKKFile.ColumnLettersToIndex("L");

                for (int index = 0; index < sheetInfoPL.Tables.Count; ++index)
                {
                    HTKKCMCTableInfo tableInfo = sheetInfoPL.Tables[index];
                    HTKKCMCDataLocation dataLocation = tableInfo.Location;
                    int iTuDongLenDongSauForChiTieu = dataLocation.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> tableValues = tableInfo.RowsValues;
                    for (int j = 0; j < tableValues.Count; j++)
                    {
                        string idxSoCSuDng = GeneralFunctions.GetValueCustom(sViewPL, iTuDongLenDongSauForChiTieu + j,
                                 iTuDongLenDongSauForChiTieuPL, "NumberCellType");
                        string idxSoCXoaBo = GeneralFunctions.GetValueCustom(sViewPL, iTuDongLenDongSauForChiTieu + j,
                                 iTuDongLenDongSauForChiTieulPL, "NumberCellType");
                        // A row that HaveToValidateRow rejects only has its old marks cleared. On
                        // a row that must be checked, I = 5 with L = 7 marks both cells.
                        bool isCheck = GeneralFunctions.HaveToValidateRow(tableInfo.RowsInfo, tableValues[j].RowValue.ToArray());
                        if (!isCheck)
                        {
                            HTKKFile.RemoveValidate(sViewPL, iTuDongLenDongSauForChiTieu + j - 1, iTuDongLenDongSauForChiTieuPL - 1, false);
                            HTKKFile.RemoveValidate(sViewPL, iTuDongLenDongSauForChiTieu + j - 1, iTuDongLenDongSauForChiTieulPL - 1, false);
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sViewPL, iTuDongLenDongSauForChiTieu + j - 1, iTuDongLenDongSauForChiTieuPL - 1, false);
                            HTKKFile.RemoveValidate(sViewPL, iTuDongLenDongSauForChiTieu + j - 1, iTuDongLenDongSauForChiTieulPL - 1, false);
                            if (ConvertHelpers.ConvertToDouble(idxSoCXoaBo) > ConvertHelpers.ConvertToDouble(idxSoCSuDng))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewPL, iTuDongLenDongSauForChiTieu + j - 1, iTuDongLenDongSauForChiTieuPL - 1, invTongLuyKe);
                                HTKKFile.SetNodeBackGroundPink(sViewPL, iTuDongLenDongSauForChiTieu + j - 1, iTuDongLenDongSauForChiTieulPL - 1, invTongLuyKe);
                                lstErr.Add(1);
                            }


                        }
                    }
                }

                List<HTKKCMCCellInfo> staticCells = ToKhaiInfo.SheetInfos[1].StaticCells;
                double A = 0.0, B = 0.0, C = 0.0, D = 0.0, E = 0.0;
                // The appendix paths A to E pair with main-sheet paths: A with cach2F, B with
                // cach2V, C with cach2AD, D with cach2AF, and E with cach2AH.
                string cotA = "PLuc_01_1_PL_CNKD/ThueGTGT/ct12_3";
                string cotB = "PLuc_01_1_PL_CNKD/ThueTNCN/ct13_3";
                string cotC = "PLuc_01_1_PL_CNKD/ThueTTDB/tong_ct14_3";
                string cotD = "PLuc_01_1_PL_CNKD/ThueTAIN/tong_ct15_3";
                string cotE = "PLuc_01_1_PL_CNKD/ThueBVMT/tong_ct16_3";
                double invA = 0, invB = 0, invC = 0, invD = 0, invE = 0;
                string cach2F = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CTietDThuTThue/KThueGTGT_TNCN/ThueGTGT/ct30";
                string cach2V = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CTietDThuTThue/KThueGTGT_TNCN/ThueTNCN/ct30";
                string cach2AD = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CTietDThuTThue/KThueKhac/CT31/soThuePNop";
                string cach2AF = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CTietDThuTThue/KThueKhac/CT32/soThuePNop";
                string cach2AH = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CTietDThuTThue/KThueKhac/CT33/soThuePNop";
                HTKKCMCCellInfo soLuyChuyenBacA = null, soLuyChuyenBacB = null, soLuyChuyenBacC = null,
                    soLuyChuyenBacD = null, soLuyChuyenBacE = null;
                // Each static cell whose path matches keeps its value as a double and the cell
                // itself, so its position can be marked; if a path repeats, the last match wins.
                for (int index = 0; index < staticCells.Count; ++index)
                {
                    if (staticCells[index].Path == cotA)
                    {
                        A = ConvertHelpers.ConvertToDouble(staticCells[index].Value);
                        soLuyChuyenBacA = staticCells[index];
                    }
                    if (staticCells[index].Path == cotB)
                    {
                        B = ConvertHelpers.ConvertToDouble(staticCells[index].Value);
                        soLuyChuyenBacB = staticCells[index];
                    }
                    if (staticCells[index].Path == cotC)
                    {
                        C = ConvertHelpers.ConvertToDouble(staticCells[index].Value);
                        soLuyChuyenBacC = staticCells[index];
                    }
                    if (staticCells[index].Path == cotD)
                    {
                        D = ConvertHelpers.ConvertToDouble(staticCells[index].Value);
                        soLuyChuyenBacD = staticCells[index];
                    }
                    if (staticCells[index].Path == cotE)
                    {
                        E = ConvertHelpers.ConvertToDouble(staticCells[index].Value);
                        soLuyChuyenBacE = staticCells[index];
                    }
                }

                List<HTKKCMCCellInfo> staticCells1 = ToKhaiInfo.SheetInfos[0].StaticCells;
                for (int index = 0; index < staticCells1.Count; ++index)
                {

                    if (staticCells1[index].Path == cach2V)
                    {
                        invB = ConvertHelpers.ConvertToDouble(staticCells1[index].Value);
                    }
                    if (staticCells1[index].Path == cach2F)
                    {
                        invA = ConvertHelpers.ConvertToDouble(staticCells1[index].Value);
                    }
                    if (staticCells1[index].Path == cach2AD)
                    {
                        invC = ConvertHelpers.ConvertToDouble(staticCells1[index].Value);
                    }
                    if (staticCells1[index].Path == cach2AF)
                    {
                        invD = ConvertHelpers.ConvertToDouble(staticCells1[index].Value);
                    }
                    if (staticCells1[index].Path == cach2AH)
                    {
                        invE = ConvertHelpers.ConvertToDouble(staticCells1[index].Value);
                    }
                }

                // Old marks on the five appendix totals are cleared before comparing, so only
                // current mismatches stay pink.
                HTKKFile.RemoveValidateBackGround(sViewPL, soLuyChuyenBacA.CellTemplate.RowIndex - 1, soLuyChuyenBacA.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidateBackGround(sViewPL, soLuyChuyenBacB.CellTemplate.RowIndex - 1, soLuyChuyenBacB.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidateBackGround(sViewPL, soLuyChuyenBacC.CellTemplate.RowIndex - 1, soLuyChuyenBacC.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidateBackGround(sViewPL, soLuyChuyenBacD.CellTemplate.RowIndex - 1, soLuyChuyenBacD.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidateBackGround(sViewPL, soLuyChuyenBacE.CellTemplate.RowIndex - 1, soLuyChuyenBacE.CellTemplate.ColIndex - 1);
                // The comparison is exact on the converted doubles; 1000 against 1000.0 counts as
                // equal, while 1000 against 999 marks the appendix cell with its own message.
                if (A != invA)
                {
                    if (soLuyChuyenBacA != null)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewPL,
                        soLuyChuyenBacA.CellTemplate.RowIndex - 1, soLuyChuyenBacA.CellTemplate.ColIndex - 1, invTongSoCTuTruoc);
                        level = 2;
                    }
                }

                if (B != invB)
                {
                    if (soLuyChuyenBacB != null)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewPL,
                        soLuyChuyenBacB.CellTemplate.RowIndex - 1, soLuyChuyenBacB.CellTemplate.ColIndex - 1, invTongSoCKyBaoCao);
                        level = 2;
                    }
                }
                if (C != invC)
                {
                    if (soLuyChuyenBacC != null)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewPL,
                        soLuyChuyenBacC.CellTemplate.RowIndex - 1, soLuyChuyenBacC.CellTemplate.ColIndex - 1, invSoCHuy);
                        level = 2;
                    }
                }
                if (D != invD)
                {
                    if (soLuyChuyenBacD != null)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewPL,
                        soLuyChuyenBacD.CellTemplate.RowIndex - 1, soLuyChuyenBacD.CellTemplate.ColIndex - 1, invSoCSDung);
                        level = 2;
                    }
                }
                if (E != invE)
                {
                    if (soLuyChuyenBacE != null)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewPL,
                        soLuyChuyenBacE.CellTemplate.RowIndex - 1, soLuyChuyenBacE.CellTemplate.ColIndex - 1, invSoLuongTonTaiThoi);
                        level = 2;
                    }
                }


                //check lỗi tab chỉ tiêu
                for (int i = 0; i < lstErr.Count; i++)
                    if (lstErr[i] == 1)
                    {
                        level = 2;
                        break;
                    }
                // A yellow tab can come only from a level of 1 already stored in levelWarning,
                // with no error found here.
                if (level == 2)
                    sViewPL.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (level == 1)
                    sViewPL.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    sViewPL.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region Sau khi import xml
        /// <summary>
        /// Replays CellChange_0 on column O for every row after an import. This runs all four row
        /// blocks and rebuilds K, L, F, P, R, T, W, X and Y from the imported inputs. Rows are
        /// passed 1-based, as CellChange_0 expects; an error stops the replay and is rethrown.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sview = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                for (int j = 0; j < sheetInfo.Tables.Count; j++)
                {
                    HTKKCMCTableInfo table = sheetInfo.Tables[j];
                    HTKKCMCDataLocation dataLocation = table.Location;
                    int iTuDongLenDongSauForChiTieu = dataLocation.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> tableValues = table.RowsValues;
                    for (int i = 0; i < tableValues.Count; i++)
                    {
                        // idxCol_soDaSDung + 1 is column O in 1-based form, the one column that
                        // makes CellChange_0 run every block.
                        CellChange_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iTuDongLenDongSauForChiTieu + i, idxCol_soDaSDung + 1);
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
        #region Danh mục
        /// <summary>
        /// Hàm lấy danh mục trên bản tờ khai
        /// </summary>
        /// <param name="pathFile"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDMKhoangSan(string pathFile)
        {
            try
            {
                // A filled cache is returned at once, and pathFile is then ignored;
                // GetDMKhoangSanNew shares this same cache.
                if (dicDMKhoangSanTmp.Count > 0) return dicDMKhoangSanTmp;

                Dictionary<string, string[]> dicDMKS = new Dictionary<string, string[]>();
                Dictionary<string, string> _dicDMKhoangSanTmp = new Dictionary<string, string>();

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(pathFile);
                XmlNodeList nodeList = doc.GetElementsByTagName("Cell");
                // Each Cell Value is split on ###: field 1 maps to field 2 in the returned map,
                // and field 2 keys the full entry. A duplicate field 1 or 2, or an entry with
                // fewer than three fields, throws, and the catch returns null, leaving the earlier
                // cache untouched.
                foreach (XmlNode node in nodeList)
                {
                    String value = node.Attributes["Value"].Value;
                    String[] result = Regex.Split(value, "###");
                    String key = result[1];
                    String keydata = result[2];
                    _dicDMKhoangSanTmp.Add(key, keydata);
                    dicDMKS.Add(keydata, result);
                }
                dicDMKhoangSan = dicDMKS;
                dicDMKhoangSanTmp = _dicDMKhoangSanTmp;
                return _dicDMKhoangSanTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        public Dictionary<string, string> GetDMKhoangSanNew(List<PathDm> pathDms, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                _isDmMoi = true;
                // While the cache is filled, later calls return it and ignore their pathDms and
                // PeriodInfo.
                if (dicDMKhoangSanTmp.Count > 0) return dicDMKhoangSanTmp;

                _dmKSData = new List<CatalogItem>();
                List<HTKKDanhmuc.CatalogItem> dataChuaLevelKs = new List<CatalogItem>();
                Dictionary<string, string[]> dicDMKS = new Dictionary<string, string[]>();
                Dictionary<string, string> _dicDMKhoangSanTmp = new Dictionary<string, string>();

                Serializer serial = new Serializer();
                // No paths gives null, not an empty map.
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }

                foreach (PathDm pathDms2 in pathDms)
                {
                    if (pathDms2 == null)
                    {
                    }
                    else if (pathDms2.dmNew)
                    {
                        // Each price-file path is added once, across calls, in the order it is
                        // first seen.
                        if (pathDms2.pathDonGiaTinh != null && pathDms2.pathDonGiaTinh.Count > 0)
                        {
                            foreach (string item in pathDms2.pathDonGiaTinh)
                            {
                                string find = pathDonGiaTinh.Find(o => o.Equals(item));
                                if (HTKKFormater.isNullString(find)) pathDonGiaTinh.Add(item);
                            }
                        }
                        // Entries lacking the catalogue data path or the fallback config path are
                        // skipped.
                        if (HTKKFormater.isNullString(pathDms2.pathDataDm)
                            || HTKKFormater.isNullString(pathDms2.pathSaveInt))
                        {
                            continue;
                        }
                        // The saved config is read when it exists; otherwise the one at
                        // pathSaveInt is read.
                        string path_data = pathDms2.pathSaveDataFile;
                        if (!File.Exists(path_data)) path_data = pathDms2.pathSaveInt;

                        string text_data = File.ReadAllText(path_data);
                        dmconfig config = serial.Deserialize<dmconfig>(text_data);

                        text_data = File.ReadAllText(pathDms2.pathDataDm);
                        danhmuc danhmuc = serial.Deserialize<danhmuc>(text_data);
                        if (danhmuc != null && danhmuc.items.Count > 0)
                        {
                            if (config != null && config.dmcfs.Count > 0)
                            {
                                List<CatalogItem> items = danhmuc.items;
                                CatalogConfigEntry configItem = null;
                                // The config entry whose type matches the catalogue's type is
                                // used. With none, or one without cells, the whole method returns
                                // null, even if other PathDm entries were fine.
                                foreach (CatalogConfigEntry x in config.dmcfs)
                                {
                                    if (!HTKKFormater.isNullString(x.type) && x.type.Equals(danhmuc.type))
                                    {
                                        configItem = x;
                                        break;
                                    }
                                }
                                if (configItem == null || configItem.cells == null || configItem.cells.Count == 0) return null;
                                for (int i = 0; i < items.Count; i++)
                                {
                                    var item = items[i];

                                    // An empty active list takes every item. Otherwise only items
                                    // whose id appears as ~id~ are taken, so id 12 does not match
                                    // ~123~.
                                    if (HTKKFormater.isNullString(configItem.active))
                                    {
                                        dataChuaLevelKs.Add(item);
                                    }
                                    else
                                    {
                                        if (configItem.active.IndexOf("~" + item.id + "~") > -1)
                                        {
                                            dataChuaLevelKs.Add(item);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Old-format catalogues are XML Cell entries. Only entries whose last
                        // field is "1" are taken, with fields 0 to 4 read as id, code, name, unit
                        // and rate.
                        string path_data = pathDms2.pathSaveDataFileOld;
                        if (!File.Exists(path_data)) path_data = pathDms2.pathSaveIntOld;

                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.Load(path_data);
                        XmlNodeList lstCell = doc.GetElementsByTagName("Cell");
                        foreach (XmlNode cell in lstCell)
                        {
                            string value = cell.Attributes["Value"].Value;
                            string[] valueArr = Regex.Split(value, "###");
                            if (valueArr[valueArr.Length - 1] == "1")
                            {
                                CatalogItem itemDataKs = new CatalogItem();
                                itemDataKs.id = valueArr[0];
                                itemDataKs.ma = valueArr[1];
                                itemDataKs.ten = valueArr[2];
                                itemDataKs.dvt = valueArr[3];
                                itemDataKs.thuesuat = valueArr[4];
                                if (namKK.Equals("2019") && kieuKyKK.Equals("Y"))
                                {
                                    continue;
                                }
                                dataChuaLevelKs.Add(itemDataKs);
                            }
                        }
                    }
                }

                if (dataChuaLevelKs != null && dataChuaLevelKs.Count > 0)
                {
                    // Each item whose code has entries in the price list is replaced in place by
                    // one copy per price, each carrying that price and isCqt. Example: [a, b, c]
                    // with two prices for b becomes [a, b1, b2, c]. For monthly periods b is
                    // removed before the inserts and otherwise after them, and the final order is
                    // the same.
                    List<CatalogItem> lstDonGiaTinh = GeneralFunctions.getDmTaiNguyenForTinh(pathDonGiaTinh, PeriodInfo);
                    // thêm giá  tính
                    List<CatalogItem> ksData = HTKKSerializer.Serializer.DeepCopy(dataChuaLevelKs);
                    // ksData is a deep copy, so items are found in it by id, and dataChuaLevelKs
                    // stays unchanged while it is iterated.
                    foreach (CatalogItem iT in dataChuaLevelKs)
                    {
                        List<CatalogItem> lstCoGiaTinh = lstDonGiaTinh.FindAll(obj => obj.ma.Equals(iT.ma));
                        if (lstCoGiaTinh != null && lstCoGiaTinh.Count > 0)
                        {
                            CatalogItem x = ksData.Find(obj => obj.id == iT.id);
                            int index = ksData.FindIndex(obj => obj.id == iT.id);

                            if (x != null)
                            {
                                if (PeriodInfo.KieuKy == "M")
                                {
                                    ksData.Remove(x);
                                }
                            }
                            for (int i = 0; i < lstCoGiaTinh.Count; i++)
                            {
                                CatalogItem itemKs = HTKKSerializer.Serializer.DeepCopy(iT);
                                itemKs.cqtgia = lstCoGiaTinh[i].cqtgia;
                                itemKs.isCqt = true;
                                ksData.Insert(index + i, itemKs);
                            }
                            ksData.Remove(x);
                        }
                    }

                    // lấy danh sách duy nhất  tên và thuế suất
                    dataChuaLevelKs = HTKKSerializer.Serializer.DeepCopy(ksData);
                    ksData = new List<CatalogItem>();
                    // For a name shared by several items, each item adds whatever
                    // getTaiNguyenForCombobox returns for it. When that is null, only the group's
                    // first item is added, as a plain copy without indentation. Repeated results
                    // drop out later by key.
                    foreach (CatalogItem item in dataChuaLevelKs)
                    {
                        CatalogItem itemBD = HTKKSerializer.Serializer.DeepCopy(item);
                        string tenBD = itemBD.ten;

                        List<CatalogItem> lstTTS = dataChuaLevelKs.FindAll(obj => obj.ten.Equals(tenBD));
                        if (lstTTS != null && lstTTS.Count > 1)
                        {
                            itemBD = GeneralFunctions.getTaiNguyenForCombobox(itemBD, lstTTS);
                            if (itemBD == null && item.id == lstTTS[0].id)
                            {
                                ksData.Add(HTKKSerializer.Serializer.DeepCopy(item));
                            }
                        }
                        if (itemBD != null)
                        {
                            // A numeric level prefixes the name with addSpace padding for that
                            // level, so the display name carries leading spaces.
                            if (!HTKKFormater.isNullString(itemBD.level) && HTKKFormater.IsNumber(itemBD.level))
                            {
                                itemBD.ten = HTKKFile.addSpace(ConvertHelpers.ConvertToInt(itemBD.level, 0)) + itemBD.ten;
                            }
                            ksData.Add(itemBD);
                        }
                    }

                    // tạo key
                    for (int i = 0; i < ksData.Count; i++)
                    {
                        // The key joins id, code, rate, minimum price and authority price with
                        // underscores, null fields counting as empty. For example, id 5, code A1,
                        // rate 10, no minimum and price 200 give 5_A1_10__200. The first item with
                        // a given key wins, and later ones with that key are dropped.
                        CatalogItem itemDm = HTKKSerializer.Serializer.DeepCopy(ksData[i]);
                        string[] tempResult1 = new string[]{
                        itemDm.id,
                        "_",
                        itemDm.ma,
                        "_",
                        itemDm.thuesuat,
                        "_",
                        itemDm.giatoithieu,
                        "_",
                        itemDm.cqtgia
                    };
                        string key = string.Concat(tempResult1);


                        // The stored entry keeps the name at index 2 and the rate at index 4, the
                        // positions CellEditchange_1 reads.
                        string[] tempResult = new string[]{
                        key,
                        itemDm.ma,
                        itemDm.ten,
                        itemDm.dvt,
                        itemDm.thuesuat,
                        "0",
                        "1"
                    };

                        string[] result = tempResult;
                        itemDm.id = key;

                        if (dicDMKS.ContainsKey(key)) continue;
                        string ketqua = result[2];
                        _dicDMKhoangSanTmp.Add(key, ketqua);
                        dicDMKS.Add(key, result);
                        _dmKSData.Add(itemDm);
                    }
                }

                dicDMKhoangSan = dicDMKS;
                dicDMKhoangSanTmp = _dicDMKhoangSanTmp;
                return _dicDMKhoangSanTmp;
            }
            catch (Exception ex)
            {
                // Any error, such as a missing file, bad content or an indexing failure, returns
                // null without touching the cache.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Hàm lấy danh mục trên bản tờ khai
        /// </summary>
        /// <param name="pathFile"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDMThueTieuThuDB(string pathFile)
        {
            try
            {
                string path = pathFile;

                // A filled cache is returned at once, whatever pathFile says.
                if (dicDMThueDBTmp.Count > 0) return dicDMThueDBTmp;

                Dictionary<string, string[]> _dicDMThueDB = new Dictionary<string, string[]>();
                Dictionary<string, string> _dicDMThueDBTmp = new Dictionary<string, string>();

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                // A missing file gives null instead of an exception.
                if (!File.Exists(path)) return null;
                doc.Load(path);
                XmlNodeList nodeList = doc.GetElementsByTagName("Cell");
                foreach (XmlNode node in nodeList)
                {
                    String value = node.Attributes["Value"].Value;
                    String[] result = Regex.Split(value, "###");
                    // Entries need at least five fields. The display text is the trimmed name plus
                    // the rate in brackets, with no space before %: name X and rate 65 give "X
                    // (65%)". The first entry wins for each code and for each text.
                    if (result.Length > 4)
                    {
                        String key = result[1];
                        String textKey = result[2].Trim() + " (" + result[4].Trim() + "%)";
                        if (!_dicDMThueDBTmp.ContainsKey(key))
                            _dicDMThueDBTmp.Add(key, textKey);

                        if (!_dicDMThueDB.ContainsKey(textKey))
                            _dicDMThueDB.Add(textKey, result);

                    }
                }
                dicDMThueDB = _dicDMThueDB;
                dicDMThueDBTmp = _dicDMThueDBTmp;
                return _dicDMThueDBTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        public Dictionary<string, string> GetDMThueTieuThuDBNew(List<PathDm> pathDms)
        {
            try
            {
                // Shares its cache with GetDMThueTieuThuDB, so whichever of the two fills it first
                // decides the text format the other returns.
                if (dicDMThueDBTmp.Count > 0) return dicDMThueDBTmp;

                Dictionary<string, string[]> _dicDMThueDB = new Dictionary<string, string[]>();
                Dictionary<string, string> _dicDMThueDBTmp = new Dictionary<string, string>();

                Serializer serial = new Serializer();
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }


                foreach (PathDm pathDms2 in pathDms)
                {
                    if (pathDms2 == null)
                    {
                    }
                    else if (pathDms2.dmNew)
                    {
                        if (HTKKFormater.isNullString(pathDms2.pathDataDm)
                            || HTKKFormater.isNullString(pathDms2.pathSaveInt))
                        {
                            continue;
                        }
                        // The saved config is preferred, with pathSaveInt as the fallback, the
                        // same as in GetDMKhoangSanNew.
                        string path_data = pathDms2.pathSaveDataFile;
                        if (!File.Exists(path_data)) path_data = pathDms2.pathSaveInt;

                        string text_data = File.ReadAllText(path_data);
                        dmconfig config = serial.Deserialize<dmconfig>(text_data);

                        text_data = File.ReadAllText(pathDms2.pathDataDm);
                        danhmuc danhmuc = serial.Deserialize<danhmuc>(text_data);
                        if (danhmuc != null && danhmuc.items.Count > 0)
                        {
                            if (config != null && config.dmcfs.Count > 0)
                            {
                                List<CatalogItem> items = danhmuc.items;
                                CatalogConfigEntry configItem = null;
                                foreach (CatalogConfigEntry x in config.dmcfs)
                                {
                                    if (!HTKKFormater.isNullString(x.type) && x.type.Equals(danhmuc.type))
                                    {
                                        configItem = x;
                                        break;
                                    }
                                }
                                // No config entry of the catalogue's type, or one without cells,
                                // makes the whole method return null.
                                if (configItem == null || configItem.cells == null || configItem.cells.Count == 0) return null;
                                for (int i = 0; i < items.Count; i++)
                                {
                                    var item = items[i];
                                    string[] result;

                                    if (HTKKFormater.isNullString(configItem.active))
                                    {
                                        // Only checked items whose code starts with "1" are taken.
                                        // The display text here is "name (rate %)", with a space
                                        // before "%", and CellEditchange_1 looks entries
                                        // up by this exact text.
                                        if (!HTKKFormater.isNullString(item.check) && Convert.ToBoolean(item.check))
                                        {
                                            // Convert.ToBoolean above accepts true in any letter
                                            // case and throws on other non-empty text, which the
                                            // catch turns into a null result.
                                            if (item.ma.StartsWith("1"))
                                            {
                                                result = new string[]{
                                                    item.id,
                                                    item.ma,
                                                    item.ten,
                                                    item.dvt,
                                                    item.thuesuat,
                                                    "0",
                                                    "1"
                                                };
                                                string key_Tch = result[1];
                                                string value_Text = result[2];
                                                if (!string.IsNullOrEmpty(item.thuesuat))
                                                {
                                                    value_Text = value_Text + " (" + item.thuesuat + " %)";
                                                }
                                                if (!_dicDMThueDBTmp.ContainsKey(key_Tch)) _dicDMThueDBTmp.Add(key_Tch, value_Text);

                                                if (!_dicDMThueDB.ContainsKey(value_Text)) _dicDMThueDB.Add(value_Text, result);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // With an active list, an item must appear in it as ~id~,
                                        // have a code starting with 1, and have check exactly
                                        // "true" in lower case.
                                        if (configItem.active.IndexOf("~" + item.id + "~") > -1)
                                        {
                                            if (item.ma.StartsWith("1") && "true".Equals(item.check))
                                            {
                                                result = new string[]{
                                                    item.id,
                                                    item.ma,
                                                    item.ten,
                                                    item.dvt,
                                                    item.thuesuat,
                                                    "0",
                                                    "1"
                                                };
                                                string key_Tch = result[1];
                                                string value_Text = result[2];
                                                if (!string.IsNullOrEmpty(item.thuesuat))
                                                {
                                                    value_Text = value_Text + " (" + item.thuesuat + " %)";
                                                }
                                                if (!_dicDMThueDBTmp.ContainsKey(key_Tch)) _dicDMThueDBTmp.Add(key_Tch, value_Text);

                                                if (!_dicDMThueDB.ContainsKey(value_Text)) _dicDMThueDB.Add(value_Text, result);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Old-format entries need more than two fields, a code starting with 1,
                        // and a last field of "1"; the rate is appended only when a fifth field
                        // exists.
                        string path_data = pathDms2.pathSaveDataFileOld;
                        if (!File.Exists(path_data)) path_data = pathDms2.pathSaveIntOld;

                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.Load(path_data);
                        XmlNodeList lstCell = doc.GetElementsByTagName("Cell");
                        foreach (XmlNode cell in lstCell)
                        {
                            string value = cell.Attributes["Value"].Value;

                            string[] result = Regex.Split(value, "###");
                            if (result.Length > 2)
                            {
                                if (result[1].StartsWith("1") && result[result.Length - 1] == "1")
                                {
                                    string key = result[1];
                                    string valueTexts = result[2].Trim();

                                    string thuesuat = result.Length > 4 ? result[4].Trim() : "";
                                    if (!string.IsNullOrEmpty(thuesuat))
                                    {
                                        valueTexts = valueTexts + " (" + thuesuat + " %)";
                                    }
                                    if (!_dicDMThueDBTmp.ContainsKey(key))
                                        _dicDMThueDBTmp.Add(key, valueTexts);

                                    if (!_dicDMThueDB.ContainsKey(valueTexts))
                                        _dicDMThueDB.Add(valueTexts, result);
                                }
                            }
                        }
                    }
                }

                dicDMThueDB = _dicDMThueDB;
                dicDMThueDBTmp = _dicDMThueDBTmp;
                return _dicDMThueDBTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Hàm lấy danh mục trên bản tờ khai
        /// </summary>
        /// <param name="pathFile"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDMThueBVMT(string pathFile, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                string ngayCuoiThang;
                string ngayBanHanh = "";
                // GetListNgayBanHanhDMuc returns the catalogue's issue dates as one string
                // separated by carriage returns, split here with cain13.
                ngayCuoiThang = GeneralFunctions.GetListNgayBanHanhDMuc(pathFile);
                String[] arrNgayThangMax = ngayCuoiThang.Split(HTKKUtils.cain13);

                List<string> ngayThangNVBonus = new List<string>();
                // Catalogue files in the INTERFACE_INI folder add more candidates, each being the
                // file name with the prefix and the XML suffix removed.
                string tmpPath = HTKKConfig.INTERFACE_INI;
                DirectoryInfo files = new System.IO.DirectoryInfo(tmpPath);
                if (files.Exists)
                {
                    System.IO.FileInfo[] inffiles = files.GetFiles();
                    if (inffiles.Length > 0)
                    {
                        foreach (System.IO.FileInfo file in inffiles)
                        {
                            if (file.Name.Contains(GeneralFunctions.sPrefixFileCatalogueThueBVMT))
                            {
                                ngayThangNVBonus.Add(file.Name.Replace(GeneralFunctions.sPrefixFileCatalogueThueBVMT, "").Replace(GeneralFunctions.sFeedBFile_XML, ""));
                            }
                        }
                    }
                }

                // dtTemp holds the latest issue date accepted so far, starting at 1 January of
                // DEFAULT_YEAR, so earlier candidates are never picked.
                DateTime dtTemp = new DateTime(HTKKFile.DEFAULT_YEAR, 1, 1);
                int iNam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                int iThang = ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);
                // The cache is checked only after the folder scan, so a cached call still reads
                // the folder.
                if (dicDMThueBVMTTmp.Count > 0) return dicDMThueBVMTTmp;

                // trường hợp, ngày khai báo sau ngày 31/12/2020, sẽ tìm được  ngày ban hành là 12/2020
                DateTime dateTemp;
                // For monthly and daily periods the cut-off is the last day of the month: year
                // 2021, month 2 gives 28 February 2021. The latest candidate not after the cut-off
                // is taken, with later entries winning ties. The folder files are searched first,
                // and the issue-date list only if none of them fits.
                if (PeriodInfo.KieuKy == GeneralFunctions.sKyLoaiM || PeriodInfo.KieuKy == GeneralFunctions.sKyLoaiD)
                {
                    dateTemp = new DateTime(iNam, iThang, 1);
                    dateTemp = dateTemp.AddMonths(1);
                    dateTemp = dateTemp.AddDays(-1);

                    for (int i = 0; i < ngayThangNVBonus.Count; i++)
                    {
                        // Substring(2) drops the first two characters before parsing, so a
                        // six-character entry such as 122020 is parsed from "2020" with the yyyy
                        // pattern, as 1 January 2020.
                        if (dateTemp >= HTKKUtils.chuyenNgayBanHanh(ngayThangNVBonus[i].Substring(2)))
                        {
                            if (HTKKUtils.chuyenNgayBanHanh(ngayThangNVBonus[i].Substring(2)) >= dtTemp)
                            {
                                dtTemp = HTKKUtils.chuyenNgayBanHanh(ngayThangNVBonus[i].Substring(2));
                                ngayBanHanh = ngayThangNVBonus[i];
                            }
                        }
                    }
                    if (String.IsNullOrEmpty(ngayBanHanh))
                    {
                        for (int i = 0; i < arrNgayThangMax.Length; i++)
                        {
                            if (dateTemp >= HTKKUtils.chuyenNgayBanHanh(arrNgayThangMax[i].Substring(2)))
                            {
                                if (HTKKUtils.chuyenNgayBanHanh(arrNgayThangMax[i].Substring(2)) >= dtTemp)
                                {
                                    dtTemp = HTKKUtils.chuyenNgayBanHanh(arrNgayThangMax[i].Substring(2));
                                    ngayBanHanh = arrNgayThangMax[i];
                                }
                            }
                        }
                    }
                }
                else if (PeriodInfo.KieuKy == GeneralFunctions.sKyLoaiY)
                {
                    // For yearly periods the cut-off is 31 December. The current year skips the
                    // search and uses the fixed suffix 012020.
                    dateTemp = new DateTime(iNam, 12, 1);
                    dateTemp = dateTemp.AddMonths(1);
                    dateTemp = dateTemp.AddDays(-1);

                    if (PeriodInfo.Nam == DateTime.Now.Year.ToString())
                    {
                        ngayBanHanh = "012020";
                    }
                    else
                    {
                        for (int i = 0; i < ngayThangNVBonus.Count; i++)
                        {
                            if (dateTemp >= HTKKUtils.chuyenNgayBanHanh(ngayThangNVBonus[i].Substring(2)))
                            {
                                if (HTKKUtils.chuyenNgayBanHanh(ngayThangNVBonus[i].Substring(2)) >= dtTemp)
                                {
                                    dtTemp = HTKKUtils.chuyenNgayBanHanh(ngayThangNVBonus[i].Substring(2));
                                    ngayBanHanh = ngayThangNVBonus[i];
                                }
                            }
                        }
                        if (String.IsNullOrEmpty(ngayBanHanh))
                        {
                            for (int i = 0; i < arrNgayThangMax.Length; i++)
                            {
                                if (dateTemp >= HTKKUtils.chuyenNgayBanHanh(arrNgayThangMax[i].Substring(2)))
                                {
                                    if (HTKKUtils.chuyenNgayBanHanh(arrNgayThangMax[i].Substring(2)) >= dtTemp)
                                    {
                                        dtTemp = HTKKUtils.chuyenNgayBanHanh(arrNgayThangMax[i].Substring(2));
                                        ngayBanHanh = arrNgayThangMax[i];
                                    }
                                }
                            }
                        }
                    }

                }
                else if (PeriodInfo.KieuKy == GeneralFunctions.sKyLoaiQ)
                {
                    int iQuy = ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0);
                    // For a quarter, the cut-off is the last day of the quarter.
                    dateTemp = GeneralFunctions.GetNgayDauQuy(iQuy, iNam, 1, 1);
                    dateTemp = dateTemp.AddMonths(3);
                    dateTemp = dateTemp.AddDays(-1);
                    for (int i = 0; i < ngayThangNVBonus.Count; i++)
                    {
                        if (dateTemp >= HTKKUtils.chuyenNgayBanHanh(ngayThangNVBonus[i].Substring(2)))
                        {
                            if (HTKKUtils.chuyenNgayBanHanh(ngayThangNVBonus[i].Substring(2)) >= dtTemp)
                            {
                                dtTemp = HTKKUtils.chuyenNgayBanHanh(ngayThangNVBonus[i].Substring(2));
                                ngayBanHanh = ngayThangNVBonus[i];
                            }
                        }
                    }
                    if (String.IsNullOrEmpty(ngayBanHanh))
                    {
                        for (int i = 0; i < arrNgayThangMax.Length; i++)
                        {
                            if (dateTemp >= HTKKUtils.chuyenNgayBanHanh(arrNgayThangMax[i].Substring(2)))
                            {
                                if (HTKKUtils.chuyenNgayBanHanh(arrNgayThangMax[i].Substring(2)) >= dtTemp)
                                {
                                    dtTemp = HTKKUtils.chuyenNgayBanHanh(arrNgayThangMax[i].Substring(2));
                                    ngayBanHanh = arrNgayThangMax[i];
                                }
                            }
                        }
                    }
                }
                // The chosen suffix names the catalogue file; when no candidate fits, the suffix
                // stays empty, and a file that does not exist returns null.
                string path = pathFile + "\\Catalogue_DM_thue_BVMT_" + ngayBanHanh + ".xml";

                Dictionary<string, string[]> _dicDMThueBVMT = new Dictionary<string, string[]>();
                Dictionary<string, string> _dicDMThueBVMTTmp = new Dictionary<string, string>();

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                if (!File.Exists(path)) return null;
                doc.Load(path);
                // Entries here are Item elements, not Cell. Field 0 maps to field 1, and field 1
                // keys the full entry; a duplicate field 0 or 1 throws, and the catch returns
                // null.
                XmlNodeList nodeList = doc.GetElementsByTagName("Item");
                foreach (XmlNode node in nodeList)
                {
                    String value = node.Attributes["Value"].Value;
                    String[] result = Regex.Split(value, "###");
                    string key = result[0];
                    string keydata = result[1];
                    _dicDMThueBVMTTmp.Add(key, keydata);
                    _dicDMThueBVMT.Add(result[1], result);
                }
                dicDMThueBVMT = _dicDMThueBVMT;
                dicDMThueBVMTTmp = _dicDMThueBVMTTmp;
                return _dicDMThueBVMTTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        #endregion

        #region CellEditChange
        /// <summary>
        /// Reacts to edits of the name column E on the appendix sheet. In the first table, the
        /// chosen text is looked up in dicDMThueDB and its code at index 1 goes to column O. In the
        /// second table, the name is compared with every dicDMKhoangSan entry, and a match whose
        /// rate converts to 0 marks the cell pink with message E_72 and turns tab 1 pink. Both
        /// cases need the catalogue loaders to have run first.
        /// </summary>
        public void CellEditchange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];

                // These are 1-based column numbers, compared with the 1-based iCol; only the Cells
                // index subtracts one.
                int idx_TenBH = HTKKFile.ColumnLettersToIndex("E");
                int idx_MaBH = HTKKFile.ColumnLettersToIndex("O");

                HTKKCMCSheetInfo shInfoPL = ToKhaiInfo.SheetInfos[1];
                if (shInfoPL != null)
                {
                    HTKKCMCTableInfo tbInfoPL = shInfoPL.Tables[0];
                    HTKKCMCDataLocation dtlPL = tbInfoPL.Location;
                    int iTuDongLenDongSauPL = dtlPL.DataLocationTemplateRowStart;
                    if (iRow >= iTuDongLenDongSauPL && iRow <= iTuDongLenDongSauPL + tbInfoPL.RowsValues.Count)
                    {
                        if (iCol == idx_TenBH)
                        {
                            #region Bắt đầu update tên, mã tại PL
                            //Key value từ điển đã bind value vào rồi nên không cần phải tạo lại
                            string[] result = dicDMThueDB[sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];

                            // A text that is not in dicDMThueDB makes the lookup above throw
                            // KeyNotFoundException, which the catch logs, leaving O unchanged.
                            if (result.Length > 3)
                            {
                                sView.Cells[(int)iRow - 1, idx_MaBH - 1].Value = result[1];
                            }
                            #endregion
                        }
                    }

                    HTKKCMCTableInfo tbInfoPL1 = shInfoPL.Tables[1];
                    HTKKCMCDataLocation dtlPL1 = tbInfoPL1.Location;
                    int iTuDongLenDongSauPL1 = dtlPL1.DataLocationTemplateRowStart;
                    if (iRow >= iTuDongLenDongSauPL1 && iRow <= iTuDongLenDongSauPL1 + tbInfoPL1.RowsValues.Count)
                    {
                        if (iCol == idx_TenBH)
                        {
                            // Tab 1 is reset to white and the cell's mark cleared before the
                            // check, which drops any earlier pink left by Validate_1.
                            winFpSpread.TabStrip[1].BackColor = Color.White;
                            HTKKFile.RemoveValidate(sView, (int)iRow - 1, idx_TenBH - 1, false);
                            string tenHangOld = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                            foreach (KeyValuePair<String, String[]> item in dicDMKhoangSan)
                            {
                                string[] result = item.Value;
                                // Every entry is checked without stopping at the first match, and
                                // ConvertToInt's default of 0 treats an empty or non-numeric rate
                                // as 0.
                                if (result[2].Trim().Equals(tenHangOld))
                                {
                                    if (result.Length > 3)
                                    {
                                        if (result.Length > 2)
                                        {
                                            if (ConvertHelpers.ConvertToInt(result[4], 0) == 0)
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, idx_TenBH - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_72")));
                                                winFpSpread.TabStrip[1].BackColor = Color.Pink;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        /// <summary>
        /// Date helpers used by GetDMThueBVMT to split the issue-date list and to compare issue
        /// dates with the period's cut-off.
        /// </summary>
        private static class HTKKUtils
        {
            /// <summary>
            /// Separator of the list GeneralFunctions.GetListNgayBanHanhDMuc returns.
            /// </summary>
            public static readonly char cain13 = (char)13;

            /// <summary>
            /// The first day of an issue date written "MMyyyy" or "yyyy" (catalogue file names
            /// are Catalogue_DM_thue_BVMT_MMyyyy.xml).
            /// </summary>
            public static DateTime chuyenNgayBanHanh(string ngayBanHanh)
            {
                // ParseExact accepts either pattern in the invariant culture and throws
                // FormatException for any other shape, which GetDMThueBVMT's catch turns into a
                // null result.
                return DateTime.ParseExact(ngayBanHanh, new string[] { "MMyyyy", "yyyy" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
            }
        }
    }
}
