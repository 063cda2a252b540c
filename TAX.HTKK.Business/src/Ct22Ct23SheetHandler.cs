/*
 * Drives sheet 0 of a FarPoint Spread declaration form. It loads two fee-level catalogs from XML
 * into per-instance caches, fills and locks the row-47 location cells depending on whether the
 * taxpayer's tax office matches the period's, reacts to cell edits, validates the CT23 rows and
 * fills descriptions after an XML import. Every call shown here runs ThayDoiTinhTheoCQT and then
 * LockTheoCQT as a pair, from AutoBindData_0, CellChange_0 and UpdateFormula_0. Neither of the two
 * has exception handling, so they rely on those callers to catch and log. The flag in cell R_28 is
 * shared state: AutoBindData_0 writes it and LockTheoCQT reads it, so the pair is rerun after it
 * changes. FinishImportXML reads only the cached catalogs, so the GetDMMucLePhiMonBai methods must
 * have run first for it to write anything but empty strings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread.Model;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using Newtonsoft.Json;
using TAX.HTKK.Utilities;

using System.IO;
using System.Xml;
using System.Text.RegularExpressions;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no reference to the spread: each public method receives the FpSpread and info objects
    /// from its caller, while the catalogs and cell coordinates live in fields.
    /// </summary>
    public class Ct22Ct23SheetHandler
    {
        /// <summary>
        /// Cell ids are column letters, an underscore and a row number. The CellId_CT22 properties
        /// parse them on each access into an array that is indexed as [1] for the row and [0] for
        /// the column when reading Cells.
        /// </summary>
        string cellId_CT22_ct5 = "Y_47", cellId_CT22_ct6 = "AA_47";
        Dictionary<string, string[]> dicKSTmpMB22 = new Dictionary<string, string[]>();
        /// <summary>
        /// Cache for GetDMMucLePhiMonBaiCT22: once it holds any entry the XML is not read again,
        /// and FinishImportXML looks up the AO_47 code in it.
        /// </summary>
        Dictionary<string, string> resultDicMB22 = new Dictionary<string, string>();

        Dictionary<string, string[]> dicKSTmpMB23 = new Dictionary<string, string[]>();
        /// <summary>
        /// Cache for GetDMMucLePhiMonBaiCT23, filled the same way and read by FinishImportXML for
        /// every CT23 row.
        /// </summary>
        Dictionary<string, string> resultDicMB23 = new Dictionary<string, string>();

        /// <summary>
        /// The result of ColumnLettersToIndex is treated as one-based throughout, with 1 subtracted
        /// before indexing Cells, so this is the zero-based column T that holds the CT23 tax codes
        /// checked in Validate_0.
        /// </summary>
        private int idxCT23_ColT = (HTKKFile.ColumnLettersToIndex("T") - 1);
        private int[] CellId_CT22_ct5
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_CT22_ct5);
            }
        }
        private int[] CellId_CT22_ct6
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_CT22_ct6);
            }
        }
        /// <summary>
        /// Zero-based column Y: CellChange_0 compares the one-based edited column with col5 + 1,
        /// while Validate_0 uses it directly.
        /// </summary>
        private int col5 = HTKKFile.ColumnLettersToIndex("Y") - 1;
        private int idxCT23_ColAA = (HTKKFile.ColumnLettersToIndex("AA") - 1);

        /// <summary>
        /// Lấy DM mức lệ phí môn bài cho CT22
        /// </summary>
        public Dictionary<string, string> GetDMMucLePhiMonBaiCT22(string pathFile)
        {
            try
            {
                // A non-empty cache is returned as is, even for a different pathFile, so the first
                // successful load decides the list for the life of this instance.
                if (resultDicMB22 != null && resultDicMB22.Count > 0)
                    return resultDicMB22;
                String path = pathFile;
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched.
                doc.XmlResolver = null;
                // A missing file gives null rather than an empty dictionary and leaves the cache
                // empty, so a later call tries the file again.
                if (!File.Exists(path)) return null;
                doc.Load(path);

                XmlNodeList lst = doc.GetElementsByTagName("Item");

                foreach (XmlNode var in lst)
                {
                    // Each Item's Value attribute holds a code and a description joined by "###".
                    // A missing Value attribute throws and ends in the catch.
                    string strVar = var.Attributes["Value"].Value;
                    string[] tmp = Regex.Split(strVar, "###");
                    // Only codes of 500000 or more are kept: "1000000###..." is added under key
                    // "1000000" while "300000###..." is skipped. A non-numeric code makes
                    // int.Parse throw, and a value without "###" makes tmp[1] throw.
                    if (tmp.Length > 0 && int.Parse(tmp[0]) >= 500000)
                    {
                        string ma = tmp[0];
                        string moTa = tmp[1];
                        // Duplicate codes keep the first description found.
                        if (!resultDicMB22.ContainsKey(ma))
                            resultDicMB22.Add(ma, moTa);
                    }
                }
                return resultDicMB22;
            }
            catch (Exception ex)
            {
                // On any exception the method returns null, but entries added before the failure
                // stay in the cache and are returned by the next call.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        public Dictionary<string, string> GetDMMucLePhiMonBaiCT23(string pathFile)
        {
            try
            {
                // Same caching rule as the CT22 list: a non-empty cache skips the file read.
                if (resultDicMB23 != null && resultDicMB23.Count > 0)
                    return resultDicMB23;
                String path = pathFile;
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                if (!File.Exists(path)) return null;
                doc.Load(path);

                XmlNodeList lst = doc.GetElementsByTagName("Item");

                foreach (XmlNode var in lst)
                {
                    string strVar = var.Attributes["Value"].Value;
                    string[] tmp = Regex.Split(strVar, "###");
                    // Regex.Split returns at least one element, so this test passes for every item
                    // and there is no minimum code as in the CT22 list. A value without "###"
                    // throws at tmp[1] and the method returns null.
                    if (tmp.Length > 0)
                    {
                        string ma = tmp[0];
                        string moTa = tmp[1];
                        if (!resultDicMB23.ContainsKey(ma))
                            resultDicMB23.Add(ma, moTa);
                    }
                }
                return resultDicMB23;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Applies the location fill and locks from whatever R_28 currently holds, before
                // the period's own values are written.
                ThayDoiTinhTheoCQT(winFpSpread.Sheets[0], TTinChung, ToKhaiInfo, PeriodInfo);
                LockTheoCQT(winFpSpread.Sheets[0], TTinChung, ToKhaiInfo, PeriodInfo);

                bool isStartCS = false;
                string ngayThanhLap = "";
                // When dicVar has any entry, both keys below must exist and hold convertible
                // values, otherwise an exception is thrown and only logged.
                if (PeriodInfo.dicVar.Count > 0)
                {
                    isStartCS = Convert.ToBoolean(PeriodInfo.dicVar["CoSoMoiThanhLap"]);
                    ngayThanhLap = (string)PeriodInfo.dicVar["NgayThanhLap"];

                    // The flag goes into R_28, the same cell as cellCt09, and the date into AA_28,
                    // on sheet 0 only.
                    int[] cell_isStartCS = GeneralFunctions.ArrayCellId("R_28");
                    int[] cell_ngayThanhLap = GeneralFunctions.ArrayCellId("AA_28");
                    winFpSpread.Sheets[0].Cells[cell_isStartCS[1], cell_isStartCS[0]].Value = isStartCS;
                    winFpSpread.Sheets[0].Cells[cell_ngayThanhLap[1], cell_ngayThanhLap[0]].Text = ngayThanhLap;
                    // The general lock pass runs first and the pair is then repeated, because
                    // LockTheoCQT reads the R_28 flag just written and its lock settings are
                    // applied after the general ones.
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
                    ThayDoiTinhTheoCQT(winFpSpread.Sheets[0], TTinChung, ToKhaiInfo, PeriodInfo);
                    LockTheoCQT(winFpSpread.Sheets[0], TTinChung, ToKhaiInfo, PeriodInfo);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // These are one-based column numbers, matching the one-based iRow and iCol this
                // handler receives; each is reduced by 1 when indexing Cells.
                int colX = HTKKFile.ColumnLettersToIndex("AD");
                int colY = HTKKFile.ColumnLettersToIndex("AN");
                int colThue = HTKKFile.ColumnLettersToIndex("AA");
                int colMien = HTKKFile.ColumnLettersToIndex("AO");
                int col35 = HTKKFile.ColumnLettersToIndex("AC");
                int col4 = HTKKFile.ColumnLettersToIndex("C");
                int col9 = HTKKFile.ColumnLettersToIndex("J");// tỉnh
                int col11 = HTKKFile.ColumnLettersToIndex("AL");
                int col10 = HTKKFile.ColumnLettersToIndex("S");
                List<int> cols35 = new List<int>();
                cols35.Add(col35);

                int activeSheetIndex = winFpSpread.ActiveSheetIndex;
                var sheetKMP = ToKhaiInfo.SheetInfos[0];
                var CT1 = sheetKMP.Tables[0];
                var CT1Loc = CT1.Location;
                int rowStart_CT1 = CT1Loc.DataLocationTemplateRowStart;
                var rowsValue = CT1.RowsValues;
                // Only edits made while sheet 0 is active are handled.
                if (activeSheetIndex == 0)
                {
                    SheetView fpSpread = winFpSpread.Sheets[0];
                    // Emptying column AD in the edited row also clears column AN of that row.
                    if (string.IsNullOrEmpty(fpSpread.Cells[(int)iRow - 1, colX - 1].Text))
                        fpSpread.Cells[(int)iRow - 1, colY - 1].Text = "";
                    // An edit on row 28, the R_28 flag row, redoes the general locks and then the
                    // fill-and-lock pair, since LockTheoCQT depends on that flag.
                    if (iRow == cellCt09[1] + 1)
                    {
                        GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);

                        ThayDoiTinhTheoCQT(winFpSpread.Sheets[0], TTinChung, ToKhaiInfo, PeriodInfo);
                        LockTheoCQT(winFpSpread.Sheets[0], TTinChung, ToKhaiInfo, PeriodInfo);

                    }
                    // When column AD, Y or AA changes, column AC is recomputed from AN: if AN has
                    // text, AC copies the value from AO, otherwise AC becomes 0. Both branches
                    // lock AC the same way before writing.
                    if (iCol == colX || iCol == col5 + 1 || iCol == colThue)
                    {
                        string strMien = fpSpread.Cells[(int)iRow - 1, colY - 1].Text.Trim();
                        if (!string.IsNullOrEmpty(strMien))
                        {
                            GeneralFunctions.LockUnLockCols(fpSpread, (int)iRow, cols35, true, false);
                            fpSpread.Cells[(int)iRow - 1, col35 - 1].Value = fpSpread.Cells[(int)iRow - 1, colMien - 1].Value;
                        }
                        else
                        {

                            GeneralFunctions.LockUnLockCols(fpSpread, (int)iRow, cols35, true, false);
                            fpSpread.Cells[(int)iRow - 1, col35 - 1].Value = 0;
                        }
                    }
                    // Typing into column C of a row fills its province from the period's tax
                    // office: the first three characters of maCQTCapCuc are matched against the
                    // values of dicTinhTPMoi.
                    if (iCol == col4)
                    {
                        string val = fpSpread.Cells[(int)iRow - 1, col4 - 1].Text;
                        if (!string.IsNullOrEmpty(val))
                        {
                            Dictionary<string, string> dic = HTKKWinDictionaryDiaDanh.dicTinhTPMoi;
                            foreach (var var in dic)
                            {
                                // A maCQTCapCuc shorter than three characters makes Substring
                                // throw, which ends in the catch. The break means only the first
                                // matching entry is used.
                                if (var.Value.Equals(PeriodInfo.maCQTCapCuc.Substring(0, 3)))
                                {
                                    // The matching entry's key goes to column J and the
                                    // three-character code to column AL, the columns that
                                    // Validate_0 later checks against PeriodInfo.MaTinh.
                                    fpSpread.Cells[(int)iRow - 1, col9 - 1].Text = var.Key;
                                    fpSpread.Cells[(int)iRow - 1, col11 - 1].Text = PeriodInfo.maCQTCapCuc.Substring(0, 3);

                                    var xaHuyen = HTKKWinDictionaryDiaDanh.getDanhMucPhuongXaMoi(PeriodInfo.maCQTCapCuc.Substring(0, 3));
                                    if (xaHuyen != null)
                                    {
                                        // The ward list for that code is inserted as a combobox in
                                        // column S of the same row. If no list is returned, column
                                        // S is left as it was.
                                        GeneralFunctions.InsertCombobox(fpSpread, (int)iRow, col10, xaHuyen, true);
                                        if (fpSpread.Cells[(int)iRow - 1, col10 - 1] != null && string.IsNullOrWhiteSpace(fpSpread.Cells[(int)iRow - 1, col10 - 1].Text.Trim()))
                                        {
                                            fpSpread.Cells[(int)iRow - 1, col10 - 1].Value = "";
                                            fpSpread.Cells[(int)iRow - 1, col10 - 1].Value = "";
                                        }
                                    }
                                    break;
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

        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, System.Collections.Generic.Dictionary<string, int> DicSheet)
        {
            try
            {
                int iCol = winFpSpread.ActiveSheet.ActiveColumnIndex; // Cột đang active
                int iRow = winFpSpread.ActiveSheet.ActiveRowIndex; // Hàng đang active
                int activeSheetIndex = winFpSpread.ActiveSheetIndex; // Chỉ số Sheet đang active

                FarPoint.Win.Spread.SheetView sheetTK = winFpSpread.Sheets[0];
                var sheetKMP = ToKhaiInfo.SheetInfos[0];
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Validate_0 logs its own exceptions, so this returns true even when
                // validation fails partway.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, System.Collections.Generic.Dictionary<int, int> levelWarning)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
                var sheetInfo = ToKhaiInfo.SheetInfos[0];
                int iWarning = 0;
                // The warning level starts from the incoming level for sheet 0, or 0 if none is
                // given. The loop only raises it to 2, and the result is shown through the tab
                // color, not written back to levelWarning.
                levelWarning.TryGetValue(0, out iWarning);

                int[] cellKhaiNuaNam = GeneralFunctions.ArrayCellId("R_28");

                int colC = HTKKFile.ColumnLettersToIndex("C");
                int colAA = HTKKFile.ColumnLettersToIndex("AA");
                int colAO = HTKKFile.ColumnLettersToIndex("AO");

                int[] cellKhaiBoSung = GeneralFunctions.ArrayCellId("J_47");
                int[] cellNgayKhaiBoSung = GeneralFunctions.ArrayCellId("O_47");
                int colJ = HTKKFile.ColumnLettersToIndex("J");
                int colAL = HTKKFile.ColumnLettersToIndex("AL");

                int colO = HTKKFile.ColumnLettersToIndex("O");
                int colAM = HTKKFile.ColumnLettersToIndex("AM");

                // Message texts come from cells in column E of the sheet; the required,
                // wrong-tax-code and province messages are the ones applied in the checks below.
                string strValidateRequire = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_15")); // Chua nhap du lieu
                string strLoaiHang = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_17"));
                string strValidateSaiMSThue = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_18"));

                string strChuSoHuuNha = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_26"));
                string strMaSoThue = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_27"));
                string strMenh = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_28"));
                string strQuanHuyen = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_34"));


                double ct5 = ConvertHelpers.ConvertToDouble1(sheet.Cells[CellId_CT22_ct5[1], CellId_CT22_ct5[0]].Value);
                double ct6 = ConvertHelpers.ConvertToDouble1(sheet.Cells[CellId_CT22_ct6[1], CellId_CT22_ct6[0]].Value);

                bool isKhaiNuaNam = ConvertHelpers.ConvertToBool(sheet.Cells[cellKhaiNuaNam[1], cellKhaiNuaNam[0]].Value);
                HTKKCMCTableInfo cT23 = sheetInfo.Tables[0];

                // DataLocationTemplateRowStart is treated as one-based, so subtracting 1 gives the
                // zero-based first CT23 row, and row i of RowsValues sits at rowStart + i.
                int rowStart = cT23.Location.DataLocationTemplateRowStart - 1;

                var KhaiThay = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                for (int i = 0; i < cT23.RowsValues.Count; i++)
                {
                    string strT = sheet.Cells[rowStart + i, idxCT23_ColT].Text;
                    string strC = sheet.Cells[rowStart + i, colC - 1].Text;
                    double ct35 = Convert.ToDouble(sheet.Cells[rowStart + i, col5].Value);
                    double ct345 = Convert.ToDouble(sheet.Cells[rowStart + i, colAO - 1].Value);
                    // Any earlier mark on column J of this row is cleared first, so the province
                    // check below marks only rows that still fail.
                    HTKKFile.RemoveValidate(sheet, rowStart + i, colJ - 1, false);

                    // The tax code in column T is checked in order: required when column C is
                    // filled, then by length. A 5-character code such as "12345" goes to
                    // CheckMaSoThue5So and any other length to CheckMaSoThue. A row that passes,
                    // or has both C and T empty, has its mark on T removed.
                    if (!string.IsNullOrEmpty(strC) && (string.IsNullOrEmpty(strT)))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, rowStart + i, idxCT23_ColT, strValidateRequire, 0);
                        iWarning = 2;
                    }
                    else if ((!string.IsNullOrEmpty(strT)) && strT.Length != 5 && !ValidateBase.CheckMaSoThue(strT))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, rowStart + i, idxCT23_ColT, strValidateSaiMSThue, 0);
                        iWarning = 2;
                    }
                    else if (!string.IsNullOrEmpty(strT) && strT.Length == 5 && !ValidateBase.CheckMaSoThue5So(strT))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, rowStart + i, idxCT23_ColT, strValidateSaiMSThue, 0);
                        iWarning = 2;
                    }
                    else HTKKFile.RemoveValidate(sheet, rowStart + i, idxCT23_ColT, false);

                    // Column AL holds the province code. An empty code is not checked; any other
                    // code must equal PeriodInfo.MaTinh, or column J is marked with the province
                    // message.
                    string valA = sheet.Cells[rowStart + i, colAL - 1].Text;

                    if (!string.IsNullOrEmpty(valA))
                    {
                        if (valA != PeriodInfo.MaTinh)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, rowStart + i, colJ - 1, strQuanHuyen, 0);
                            iWarning = 2;
                        }
                    }
                }

                // Level 2 colors the sheet tab pink. Level 1 can only come from the incoming
                // levelWarning and gives yellow, and anything else resets the tab to white.
                if (iWarning == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (iWarning == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void XuLyCT22_ct5(SheetView sViewTK, int iRow)
        {
            try
            {
                // iRow is a zero-based row and only the columns come from the CT22 cell ids, so
                // this can act on any row of table 1.
                double ct5 = Convert.ToDouble(sViewTK.Cells[iRow, CellId_CT22_ct5[0]].Value);
                // The threshold is 10,000,000,000 for the value in column Y.
                double nguongDoanhThu = 10000000000;
                // Rows after zero-based 46, which is row 47 on the sheet, only get a default of
                // 1,000,000 in AA when AA reads as 0; existing values are kept.
                if (iRow > 46)
                {
                    if (ConvertHelpers.ConvertToDouble1(sViewTK.Cells[iRow, CellId_CT22_ct6[0]].Value) == 0)
                        sViewTK.Cells[iRow, CellId_CT22_ct6[0]].Value = 1000000;
                }
                else
                {
                    // Row 47 and earlier rows get AA from Y: Y = 12,000,000,000 gives 3,000,000,
                    // while Y of exactly 10,000,000,000 gives 2,000,000 because the test is
                    // strictly greater.
                    if (ct5 > nguongDoanhThu)
                        sViewTK.Cells[iRow, CellId_CT22_ct6[0]].Value = 3000000;
                    else
                        sViewTK.Cells[iRow, CellId_CT22_ct6[0]].Value = 2000000;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Cell ids for the single CT22 line: the code is read from AO_47 and the
                // description written to AA_47.
                int[] cellDKhaiBoSung = GeneralFunctions.ArrayCellId("AA_47");
                int[] cellNKhaiBoSung = GeneralFunctions.ArrayCellId("AO_47");

                // One-based columns AA and AO, used for the CT23 rows below.
                int cDKhaiBoSung = HTKKFile.ColumnLettersToIndex("AA");
                int cNKhaiBoSung = HTKKFile.ColumnLettersToIndex("AO");

                FarPoint.Win.Spread.SheetView tmpSheet = winFpSpread.Sheets[0];

                // Each CT23 row gets its description in column AA from the code in column AO. The
                // lookup uses the CT23 list cached by GetDMMucLePhiMonBaiCT23, so nothing is
                // filled unless that list was loaded earlier. An unknown code gives an empty
                // string, and an empty AO cell is read as an empty code.
                if (ToKhaiInfo.SheetInfos[0].Tables.Count > 0)
                {
                    HTKKCMCTableInfo CT23 = ToKhaiInfo.SheetInfos[0].Tables[0];
                    int rowStart_ct23 = CT23.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < CT23.RowsValues.Count; i++)
                    {
                        string mongBai2 = Convert.ToString(tmpSheet.Cells[rowStart_ct23 + i - 1, cNKhaiBoSung - 1].Value).Trim();
                        string gcQSDD1 = resultDicMB23.ContainsKey(mongBai2) ? resultDicMB23[mongBai2] : "";

                        tmpSheet.Cells[rowStart_ct23 + i - 1, cDKhaiBoSung - 1].Value = gcQSDD1;
                    }
                }
               
                    // Runs after the CT23 loop, so if that loop also covered row 47 the CT22
                    // lookup is what stays in AA_47. An unknown or empty code writes an empty
                    // string.
                    string mongBai = Convert.ToString(tmpSheet.Cells[cellNKhaiBoSung[1], cellNKhaiBoSung[0]].Value).Trim();
                    string gcQSDD = resultDicMB22.ContainsKey(mongBai) ? resultDicMB22[mongBai] : "";
                    tmpSheet.Cells[cellDKhaiBoSung[1], cellDKhaiBoSung[0]].Value = gcQSDD;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Errors are logged and then passed on to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Row 47 cells for the province and district names and codes; cellTenTinh's row also
        /// selects which static cells LockTheoCQT handles.
        /// </summary>
        private int[] cellTenTinh = GeneralFunctions.ArrayCellId("J_47");
        private int[] cellMaTinh = GeneralFunctions.ArrayCellId("AL_47");
        private int[] cellTenHuyen = GeneralFunctions.ArrayCellId("O_47");
        private int[] cellMaHuyen = GeneralFunctions.ArrayCellId("AM_47");
        private int[] cellKhaiNuaNam = GeneralFunctions.ArrayCellId("J_30");
        /// <summary>
        /// R_28 is the same cell that AutoBindData_0 writes the new-establishment flag into;
        /// every reader of IsKhaiNuaNam below reads it from here.
        /// </summary>
        private int[] cellCt09 = GeneralFunctions.ArrayCellId("R_28");

        /// <summary>
        /// Cell ids of table 1 on row 47; the Y, AA and AD entries pick the static cells that
        /// LockTheoCQT unlocks.
        /// </summary>
        private int[] cellCt2_Bang1 = GeneralFunctions.ArrayCellId("C_47"); // B1
        private int[] cellCt4_Bang1 = GeneralFunctions.ArrayCellId("T_47"); // B1
        private int[] cellCt5_Bang1 = GeneralFunctions.ArrayCellId("Y_47"); // B1
        private int[] cellCt6_Bang1 = GeneralFunctions.ArrayCellId("AA_47"); // B1
        private int[] cellCt9_Bang1 = GeneralFunctions.ArrayCellId("AD_47"); // B1
        /// <summary>
        /// Z_33 receives 1 when LockTheoCQT locks row 47 and 0 when it unlocks it.
        /// </summary>
        private int[] cellKhoaBang1 = GeneralFunctions.ArrayCellId("Z_33"); // B1
        /// <summary>
        /// Ward name and code cells on row 47, filled or cleared by ThayDoiTinhTheoCQT.
        /// </summary>
        private int[] cellTenXa = GeneralFunctions.ArrayCellId("S_47");
        private int[] cellMaXa = GeneralFunctions.ArrayCellId("AK_47");

        public void LockTheoCQT(SheetView sView, HTKKCMCTTinChungInfo TTinChung, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
            // KhaiThay is the header info for the taxpayer's tax code, and its tax office is
            // compared with the period's. The R_28 flag is read as a boolean: an empty cell gives
            // false, and text that does not parse throws to the caller.
            var KhaiThay = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
            bool IsKhaiNuaNam = Convert.ToBoolean(sView.Cells[cellCt09[1], cellCt09[0]].Value);
            // Row 47 is locked when the tax offices differ or the flag is set. StaticCells
            // template indexes are one-based, hence the + 1 when comparing with cellTenTinh.
            if ((KhaiThay.maCQTQuanLy != PeriodInfo.maCQTQuanLy) || IsKhaiNuaNam)
            {
                foreach (var cell in ToKhaiInfo.SheetInfos[0].StaticCells)
                {
                    HTKKCMCCellInfo cellInfo = cell;
                    if (cellInfo.CellTemplate.RowIndex == (cellTenTinh[1] + 1))
                    {
                        sView.Cells[cellTenTinh[1], cellInfo.CellTemplate.ColIndex - 1].Value = cellInfo.DefaultValue; // Lấy giá trị mặc định => locked
                        GeneralFunctions.LockUnLockCol(sView, cellTenTinh[1] + 1, cellInfo.CellTemplate.ColIndex, true, true);
                    }
                }
                // Every static cell on row 47 has been reset to its default and locked, and 1 in
                // Z_33 records this.
                sView.Cells[cellKhoaBang1[1], cellKhoaBang1[0]].Value = 1;
            }
            else
            {
                // Otherwise only the static cells on row 47 in columns Y, AA and AD are unlocked;
                // other static cells keep the lock state they already had.
                foreach (var cell in ToKhaiInfo.SheetInfos[0].StaticCells)
                {
                    HTKKCMCCellInfo cellInfo = cell;
                    if (cellInfo.CellTemplate.RowIndex == (cellTenTinh[1] + 1))
                    {
                        if (cellInfo.CellTemplate.ColIndex == (cellCt5_Bang1[0] + 1)
                        || cellInfo.CellTemplate.ColIndex == (cellCt6_Bang1[0] + 1)
                        || cellInfo.CellTemplate.ColIndex == (cellCt9_Bang1[0] + 1))
                            GeneralFunctions.LockUnLockCol(sView, cellTenTinh[1] + 1, cellInfo.CellTemplate.ColIndex, false, false);
                    }
                }
                sView.Cells[cellKhoaBang1[1], cellKhoaBang1[0]].Value = 0;
            }
        }

        public bool UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Reapplies the fill and then the locks, returning false only when one of them
                // throws.
                ThayDoiTinhTheoCQT(winFpSpread.Sheets[0], TTinChung, ToKhaiInfo, PeriodInfo);
                LockTheoCQT(winFpSpread.Sheets[0], TTinChung, ToKhaiInfo, PeriodInfo);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        public void ThayDoiTinhTheoCQT(SheetView sView, HTKKCMCTTinChungInfo TTinChung, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
            int colJ = HTKKFile.ColumnLettersToIndex("J");
            int colAL = HTKKFile.ColumnLettersToIndex("AL");
            int colS = HTKKFile.ColumnLettersToIndex("S");
            int colAK = HTKKFile.ColumnLettersToIndex("AK");

            // The fill depends only on whether the period's tax office matches the one in the
            // header info.
            var KhaiThay = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
            bool IsKhaiNuaNam = Convert.ToBoolean(sView.Cells[cellCt09[1], cellCt09[0]].Value);
            // Tên tỉnh/Mã tỉnh của mục B

            if (PeriodInfo.maCQTQuanLy == KhaiThay.maCQTQuanLy)
            {

                // Matching offices: the province and ward names and codes come from the header
                // info, and the J and S cells are unlocked.
                sView.Cells[cellTenTinh[1], cellTenTinh[0]].Text = KhaiThay.tenTinhNNT;
                sView.Cells[cellMaTinh[1], cellMaTinh[0]].Text = KhaiThay.maTinhNNT;
                sView.Cells[cellTenXa[1], cellTenXa[0]].Text = KhaiThay.tenXaPhuongNNT;
                sView.Cells[cellMaXa[1], cellMaXa[0]].Text = KhaiThay.maXaPhuongNNT;
                GeneralFunctions.LockUnLockCol(sView, (cellTenTinh[1] + 1), cellTenTinh[0] + 1, false, false);
                GeneralFunctions.LockUnLockCol(sView, (cellTenXa[1] + 1), cellTenXa[0] + 1, false, false);
            }
            else
            {
                // Different offices: all four cells are cleared and J and S locked. LockTheoCQT,
                // run next by every caller here, may then overwrite the row-47 static cells with
                // their defaults.
                sView.Cells[cellTenTinh[1], cellTenTinh[0]].Text = "";
                sView.Cells[cellMaTinh[1], cellMaTinh[0]].Text = "";
                sView.Cells[cellTenXa[1], cellTenXa[0]].Text = "";
                sView.Cells[cellMaXa[1], cellMaXa[0]].Text = "";
                GeneralFunctions.LockUnLockCol(sView, (cellTenTinh[1] + 1), cellTenTinh[0] + 1, true, true);
                GeneralFunctions.LockUnLockCol(sView, (cellTenXa[1] + 1), cellTenXa[0] + 1, true, true);
            }
        }
    }
}
