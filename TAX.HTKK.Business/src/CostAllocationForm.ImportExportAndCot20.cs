/*
 * Post-processes a cost-allocation grid after an XML import, and also handles period export and
 * row checks. FinishImportXML fills the managing tax office code and name on the first sheet.
 * Then, for each table of the second sheet, it marks header rows and their dated child rows in
 * column AL, fills AS and AK from getValueCot20a, sums child AE amounts into each header, collects
 * child entries in dicTongCT20a and calls ButtonClick_1. getValueCot20a turns a date range into a
 * whole or fractional month count and multiplies it by valueCot19. GetRowDelete reads the AL marks
 * from that pass and records in dicHDXoa each mark whose group does not line up; ExportXML_0
 * rewrites the period text for non-yearly periods.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CostAllocationForm
    {
        #region fUNCTION Khi import xml
        /// <summary>
        /// Hàm xử lý dữ liệu sau khi import XML
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void FinishImportXML(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Both the grid and its layout metadata come from index 1, so spread sheet 1 is
                // read against the second sheet info; sheet 0 is only touched for the two tax
                // office fields below.
                SheetView winSheetView0 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo0 = ToKhaiInfo.SheetInfos[1];

                List<int> lSttYear = new List<int>();
                Dictionary<string, string> dicAudited = new Dictionary<string, string>();
                DateTime dateNone = new DateTime(1990, 10, 10);
                // Path is checked for null first because the lookup runs over every static cell of
                // the first sheet, and not all of them are bound to an XML path.
                HTKKCMCCellInfo cCellMTKT = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CQTGhiThongTin/maCQTQLyKThu"));
                if (cCellMTKT != null && !HTKKFormater.isNullString(cCellMTKT.Value))
                {
                    string cValueMa = cCellMTKT.Value, cValueChuc = "", cValueTen = "";
                    // Keeps the first three characters and appends "00", so "10105" becomes
                    // "10100"; the stored code needs at least three characters or Substring
                    // throws, which the catch logs and rethrows.
                    cValueChuc = cValueMa.Substring(0, 3) + "00";
                    // Takes the key of the first dictionary entry whose value equals the derived
                    // code and whose key contains no " - "; if nothing matches, cValueTen stays
                    // empty and an empty text is written.
                    foreach (KeyValuePair<string, string> kp in HTKKWinDictionaryDiaDanh.CoQuanThueCapCuc)
                    {
                        if (kp.Value == cValueChuc && kp.Key.IndexOf(" - ") == -1)
                        {
                            cValueTen = kp.Key;
                            break;
                        }
                    }
                    // Both path-bound cells are used without a null check; their template row and
                    // column are one-based, hence the "- 1" when writing into the zero-based
                    // spread cells.
                    HTKKCMCCellInfo cCell1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("null_3"));
                    HTKKCMCCellInfo cCell2 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("null_2"));
                    winFpSpread.Sheets[0].Cells[cCell1.CellTemplate.RowIndex - 1, cCell1.CellTemplate.ColIndex - 1].Text = cValueChuc;
                    winFpSpread.Sheets[0].Cells[cCell2.CellTemplate.RowIndex - 1, cCell2.CellTemplate.ColIndex - 1].Text = cValueTen;
                }

                #region local var
                // These indexes are treated as one-based: they go unchanged into GetValueCustom
                // together with the one-based row dtlStart + rowIndex, and every direct Cells
                // access subtracts 1.
                int cEDC = HTKKFile.ColumnLettersToIndex("E"),
                    cFNS = HTKKFile.ColumnLettersToIndex("F"),
                    cGNT = HTKKFile.ColumnLettersToIndex("G"),
                    cHNDC = HTKKFile.ColumnLettersToIndex("H"),
                    cINSBH = HTKKFile.ColumnLettersToIndex("I"),
                    cJMST = HTKKFile.ColumnLettersToIndex("J"),
                    cKTND = HTKKFile.ColumnLettersToIndex("K"),
                    cNTNCT = HTKKFile.ColumnLettersToIndex("N"),
                    cPTNCT = HTKKFile.ColumnLettersToIndex("P"),
                    cSTHDN = HTKKFile.ColumnLettersToIndex("S"),
                    cTTNDC = HTKKFile.ColumnLettersToIndex("T"),
                    cUTSTT = HTKKFile.ColumnLettersToIndex("U"),
                    cVTTH = HTKKFile.ColumnLettersToIndex("V"),
                    cWNP = HTKKFile.ColumnLettersToIndex("W"),
                    cXNBDHH = HTKKFile.ColumnLettersToIndex("X"),
                    cYDDTHCT = HTKKFile.ColumnLettersToIndex("Y"),
                    cZDDSTHCT = HTKKFile.ColumnLettersToIndex("Z"),
                    cAATuSinh = HTKKFile.ColumnLettersToIndex("AA"),
                    cABTLTSCD = HTKKFile.ColumnLettersToIndex("AB"),
                    cACTyLePB = HTKKFile.ColumnLettersToIndex("AC"),
                    cADPhanBo20 = HTKKFile.ColumnLettersToIndex("AD"),
                    cAEPhanBo20 = HTKKFile.ColumnLettersToIndex("AE"),
                    cAFKhongPB = HTKKFile.ColumnLettersToIndex("AF"),
                    cAGCoc = HTKKFile.ColumnLettersToIndex("AG"),
                    cAIMaTta = HTKKFile.ColumnLettersToIndex("AI"),
                    cAJMaLyDo = HTKKFile.ColumnLettersToIndex("AJ"),
                    cALCheck = HTKKFile.ColumnLettersToIndex("AL");
                #endregion

                int stt;
                HTKKCMCTableInfo tableInfo;
                HTKKCMCDataLocation dataLocation;
                int dtlStart;
                List<HTKKCMCRowValue> rowsValues;
                Dictionary<string, string> dicSttDong;
                int ttHangHoa, ttDem, ttDong, rowIndex;
                DateTime ngayHopDong, ngayThanhLy;
                double value20;

                // Each table is handled on its own: a first pass writes AL marks and AS/AK values,
                // a second pass reads those marks to sum headers and fill dicTongCT20a, then
                // ButtonClick_1 runs.
                for (stt = 0; stt < sheetInfo0.Tables.Count; stt++)
                {
                    tableInfo = sheetInfo0.Tables[stt];
                    dataLocation = tableInfo.Location;
                    dtlStart = dataLocation.DataLocationTemplateRowStart;
                    rowsValues = tableInfo.RowsValues;
                    dicSttDong = new Dictionary<string, string>();
                    // ttHangHoa numbers header rows, ttDem counts children under the current
                    // header, and ttDong holds the one-based row of the current header so its AL
                    // mark can be rewritten.
                    ttHangHoa = ttDem = ttDong = 0;
                    ttDong = dtlStart;
                    ngayHopDong = ngayThanhLy = DateTime.Now;
                    value20 = 0;

                    #region Doi cot STT - cSTT
                    // Many columns are read per row, but this pass decides only from G, Y, Z, AA,
                    // AB and the current AL text.
                    for (rowIndex = 0; rowIndex < rowsValues.Count; rowIndex++)
                    {
                        string cValueColSTT = winSheetView0.Cells[dtlStart + rowIndex - 1, cEDC - 1].Text.Trim();
                        string cValueColMTSHKB = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cFNS, "0");
                        string cValueColEMAC = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cGNT, "2");
                        string cValueColMStoHK = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cHNDC, "0");
                        string cValueColINSNDI = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cINSBH, "2");
                        string cValueColTTKTP = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cJMST, "2");
                        string cValueColMaSVvHvAS = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cKTND, "0");
                        string cValueColNgayTNND = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cNTNCT, "14");
                        string cValueColNgayHHCNTDB = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cPTNCT, "0");
                        string cValueColTMNPBP20 = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cSTHDN, "2");
                        string cValueColTGTT = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cTTNDC, "0");
                        string cValueColSTTNDC = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cUTSTT, "NumberCellType");
                        string cValueColTDNPB = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cVTTH, "NumberCellType");
                        string cValueColKTNPBP20 = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cWNP, "NumberCellType");
                        string cValueColPBNPP20 = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cXNBDHH, "2");
                        string cValueColTyLPBP = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cYDDTHCT, "14");
                        string cValueColTTBNPNQ = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cZDDSTHCT, "14");
                        string cValueColDNPNQ = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cAATuSinh, "NumberCellType");
                        string cValueColCTBT = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cABTLTSCD, "NumberCellType");
                        string cValueColKTPB = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cACTyLePB, "NumberCellType");
                        string cValueColPB20 = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cADPhanBo20, "NumberCellType");
                        string cValueColTTDN = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cAEPhanBo20, "NumberCellType");
                        string cValueColSTNPB = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cAFKhongPB, "NumberCellType");
                        string cValueColMaLPBKC = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cAGCoc, "NumberCellType");
                        string cValueColLL = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cAIMaTta, "0");
                        string cValueColKTL = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cAJMaLyDo, "0");
                        string cValueCheck = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cALCheck, "0");

                        // A row with empty AA is a header when G does not convert to true: it
                        // opens a new group, resets the child count and its Y and Z dates become
                        // the range later child rows are checked against.
                        if (HTKKFormater.isNullString(cValueColDNPNQ))
                        {
                            if (!ConvertHelpers.ConvertToBool(cValueColEMAC))
                            {
                                ttDong = dtlStart + rowIndex;
                                ttHangHoa = ttHangHoa + 1;
                                ttDem = 0;
                                ngayHopDong = ConvertHelpers.ConvertToDateTime(cValueColTyLPBP, "dd/MM/yyyy");
                                ngayThanhLy = ConvertHelpers.ConvertToDateTime(cValueColTTBNPNQ, "dd/MM/yyyy");
                            }
                        }
                        else if (DateTime.Compare(ConvertHelpers.ConvertToDateTime(cValueColTyLPBP, "dd/MM/yyyy"), ngayHopDong) >= 0 &&
                            DateTime.Compare(ConvertHelpers.ConvertToDateTime(cValueColTTBNPNQ, "dd/MM/yyyy"), ngayThanhLy) <= 0)
                        {
                            // A child is counted only if its dates lie inside the header range and
                            // the header row lies above it in this table. Each accepted child gets
                            // "group_index", and the header mark is rewritten as "group.count": a
                            // header with two children ends as "1.2" above "1_1" and "1_2".
                            if (rowIndex > 0 && ttDong >= dtlStart && ttDong < dtlStart + rowIndex)
                            {
                                ttDem = ttDem + 1;
                                winSheetView0.Cells[dtlStart + rowIndex - 1, cALCheck - 1].Text = ttHangHoa + "_" + ttDem;
                                winSheetView0.Cells[ttDong - 1, cALCheck - 1].Text = ttHangHoa + "." + ttDem;
                            }
                        } // End if

                        string cKey2 = cValueColTyLPBP.Replace("/", "") + cValueColTTBNPNQ.Replace("/", "");
                        DateTime ngayBKInBaoHiem = ConvertHelpers.ConvertToDateTime(cValueColTyLPBP, "dd/MM/yyyy");
                        DateTime ngayKetThucBaoHanhBaoTri = ConvertHelpers.ConvertToDateTime(cValueColTTBNPNQ, "dd/MM/yyyy");
                        // With isDataVB6 false, AS gets the amount from getValueCot20a and AK its
                        // month count through the out parameter; otherwise AS copies AE and AK is
                        // left unchanged.
                        if (isDataVB6 == false)
                        {
                            // The row's AL text just written is passed as valueDongTuSinh, so an
                            // empty mark keeps the row out of the same-year case of
                            // getValueCot20a.
                            winSheetView0.Cells[dtlStart + rowIndex - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = getValueCot20a
                                    (ngayBKInBaoHiem, ngayKetThucBaoHanhBaoTri, ngayHopDong, ngayThanhLy,
                                    ConvertHelpers.ConvertToDouble(cValueColCTBT),
                                    winSheetView0.Cells[dtlStart + rowIndex - 1, cALCheck - 1].Text, out value20);
                            winSheetView0.Cells[dtlStart + rowIndex - 1, HTKKFile.ColumnLettersToIndex("AK") - 1].Value = value20;
                        }
                        else
                        {
                            winSheetView0.Cells[dtlStart + rowIndex - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = winSheetView0.Cells[dtlStart + rowIndex - 1, cAEPhanBo20 - 1].Value;
                        }
                    } // Next row1
                    #endregion

                    #region NEW
                    // Both dictionaries are fields replaced for every table, so entries from an
                    // earlier table are dropped before this table's rows are added.
                    dicTongCT20a = new Dictionary<string, double[]>();
                    dicTongCT20 = new Dictionary<string, double[]>();

                    // A second pass is needed because a header's final "group.count" mark is only
                    // known after all its children were seen in the first pass.
                    for (rowIndex = 0; rowIndex < rowsValues.Count; rowIndex++)
                    {
                        string cValueColSTT = winSheetView0.Cells[dtlStart + rowIndex - 1, cEDC - 1].Text.Trim();
                        string cValueColMTSHKB = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cFNS, "0");
                        string cValueColEMAC = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cGNT, "2");
                        string cValueColMStoHK = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cHNDC, "0");
                        string cValueColINSNDI = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cINSBH, "2");
                        string cValueColTTKTP = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cJMST, "2");
                        string cValueColMaSVvHvAS = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cKTND, "0");
                        string cValueColNgayTNND = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cNTNCT, "14");
                        string cValueColNgayHHCNTDB = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cPTNCT, "0");
                        string cValueColTMNPBP20 = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cSTHDN, "2");
                        string cValueColTGTT = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cTTNDC, "0");
                        string cValueColSTTNDC = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cUTSTT, "NumberCellType");
                        string cValueColTDNPB = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cVTTH, "NumberCellType");
                        string cValueColKTNPBP20 = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cWNP, "NumberCellType");
                        string cValueColPBNPP20 = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cXNBDHH, "2");
                        string cValueColTyLPBP = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cYDDTHCT, "14");
                        string cValueColTTBNPNQ = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cZDDSTHCT, "14");
                        string cValueColDNPNQ = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cAATuSinh, "NumberCellType");
                        string cValueColCTBT = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cABTLTSCD, "NumberCellType");
                        string cValueColKTPB = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cACTyLePB, "NumberCellType");
                        string cValueColPB20 = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cADPhanBo20, "NumberCellType");
                        string cValueColTTDN = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cAEPhanBo20, "NumberCellType");
                        string cValueColSTNPB = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cAFKhongPB, "NumberCellType");
                        string cValueColMaLPBKC = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cAGCoc, "NumberCellType");
                        string cValueColLL = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cAIMaTta, "0");
                        string cValueColKTL = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cAJMaLyDo, "0");
                        string cValueCheck = GeneralFunctions.GetValueCustom(winSheetView0, dtlStart + rowIndex, cALCheck, "0");

                        // Only header marks pass this test, as the "." must follow at least one
                        // character; the number after the dot is how many rows below the header
                        // are summed.
                        if (!HTKKFormater.isNullString(cValueCheck) && cValueCheck.IndexOf(".") > 0)
                        {
                            // The AE formula is cleared so the summed amount written below stays a
                            // plain value instead of being recalculated.
                            winSheetView0.Cells[dtlStart + rowIndex - 1, cAEPhanBo20 - 1].Formula = "";
                            string[] arrCheck = cValueCheck.Split('.');
                            int checkStt = ConvertHelpers.ConvertToInt(arrCheck[1], 0);

                            HTKKCMCSheetInfo sheetInfo1 = ToKhaiInfo.SheetInfos[1];
                            HTKKCMCTableInfo tableInfo1 = sheetInfo1.Tables[0];
                            HTKKCMCDataLocation dataLocation1 = tableInfo1.Location;
                            int dtlStart1 = dataLocation1.DataLocationTemplateRowStart;

                            winSheetView0.Cells[dtlStart + rowIndex - 1, cAEPhanBo20 - 1].Value = 0;
                            double kq = 0;
                            // Adds AE of rows rowIndex+1 through rowIndex+count, the children
                            // directly under the header; the AS value set inside the loop is
                            // overwritten once the loop ends.
                            for (; checkStt > 0; checkStt--)
                            {
                                kq += ConvertHelpers.ConvertToDouble(winSheetView0.Cells[dtlStart + rowIndex + checkStt - 1, cAEPhanBo20 - 1].Value);
                                winSheetView0.Cells[dtlStart + rowIndex - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = winSheetView0.Cells[dtlStart + rowIndex - 1, cAEPhanBo20 - 1].Value;
                            }
                            // Math.Round without a mode rounds half to even, so children of 100.4
                            // and 200.1 give 300.5, stored as 300; AS and AE of the header both
                            // get this rounded sum.
                            winSheetView0.Cells[dtlStart + rowIndex - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = Math.Round(kq, 0);
                            winSheetView0.Cells[dtlStart + rowIndex - 1, cAEPhanBo20 - 1].Value = Math.Round(kq, 0);
                        }

                        // key3 joins the E text with the Y and Z dates stripped of slashes, e.g.
                        // "1" + "01012023" + "31122023" gives "10101202331122023".
                        string key3 = cValueColSTT + cValueColTyLPBP.Replace("/", "") + cValueColTTBNPNQ.Replace("/", "");
                        // Only child rows with AA set enter dicTongCT20a; the reference range
                        // passed here is the last one set during the first pass, as this pass does
                        // not update ngayHopDong or ngayThanhLy.
                        if (!HTKKFormater.isNullString(cValueColDNPNQ))
                        {
                            double cot20a = getValueCot20a(ConvertHelpers.ConvertToDateTime(cValueColTyLPBP, "dd/MM/yyyy"), ConvertHelpers.ConvertToDateTime(cValueColTTBNPNQ, "dd/MM/yyyy"),
                                    ngayHopDong, ngayThanhLy,
                                    ConvertHelpers.ConvertToDouble(cValueColCTBT),
                                    cValueCheck, out value20);
                            // The array holds E and AA as numbers, the computed amount and 0; rows
                            // sharing key3 leave only the last row's array in the dictionary.
                            double[] arrValues = new double[] { ConvertHelpers.ConvertToDouble(cValueColSTT), ConvertHelpers.ConvertToDouble(cValueColDNPNQ), cot20a, 0 };
                            AddOrUpdateDicArr(dicTongCT20a, key3, arrValues);
                        }
                    }

                    // ButtonClick_1 receives the table start row and the G column, both converted
                    // to zero-based.
                    ButtonClick_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, dtlStart - 1, cGNT - 1);

                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under this method's name and rethrown to the caller.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region function TinhCot20
        /// <summary>
        /// Hàm xử lý cột 20 
        /// </summary>
        /// <param name="dateCol17"></param>
        /// <param name="dateCol18"></param>
        /// <param name="dateNamDau"></param>
        /// <param name="dateNamCuoi"></param>
        /// <param name="valueCot19"></param>
        /// <param name="valueDongTuSinh"></param>
        /// <param name="soThang"></param>
        /// <returns></returns>
        public static double getValueCot20a(DateTime dateCol17, DateTime dateCol18, DateTime dateNamDau, DateTime dateNamCuoi, double valueCot19, string valueDongTuSinh, out double soThang)
        {
            // The result is soThang times valueCot19, where soThang is the month count between
            // dateCol17 and dateCol18; branches are tested in order and the first match decides,
            // so a later branch never sees a case an earlier one caught.
            double kq = 0;
            soThang = 0;
            try
            {
                string nam_hd = dateCol17.ToString("yyyy");
                string nam_tt = dateCol18.ToString("yyyy");
                // A start on day 1 and an end on the last day count both end months fully:
                // 01/01/2023 to 31/12/2023 gives 0*12 + 12 - 1 + 1 = 12 months.
                if (dateCol17.Day == 1 && dateCol18.Day == DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month))
                {
                    soThang = kq = (dateCol18.Year - dateCol17.Year) * 12 + dateCol18.Month - dateCol17.Month + 1;
                    kq = kq * valueCot19;
                }
                else if (dateCol17.Day != 1 && dateCol18.Day != DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month) && dateCol17.Day - dateCol18.Day == 1) //Tien ngay thang sau ngay lap hoa don mot ngay
                {
                    // When the end day is exactly one less than the start day, only whole months
                    // count: 15/03/2023 to 14/06/2023 gives 3.
                    soThang = kq = (dateCol18.Year - dateCol17.Year) * 12 + dateCol18.Month - dateCol17.Month;
                    kq = kq * valueCot19;
                }
                else if (ConvertHelpers.ConvertToInt(nam_tt, 0) - ConvertHelpers.ConvertToInt(nam_hd, 0) == 0 && ConvertHelpers.ConvertToInt(dateNamDau.Day, 0) - ConvertHelpers.ConvertToInt(dateNamCuoi.Day, 0) > 0 && !HTKKFormater.isNullString(valueDongTuSinh)) //Chi ap dung cho tai san cung nam va ton tai dinh trong ke toan
                {
                    // This same-year case needs the reference start day greater than the reference
                    // end day and a non-empty mark; its fractions divide by the days left in the
                    // reference start month plus the reference end day, e.g. 15/01 and 14/12 give
                    // 31 - 15 + 14 + 1 = 31. If none of its three inner cases matches, soThang and
                    // the result stay 0.
                    if (dateCol17.Day != 1 && dateCol18.Day == DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month))
                    {
                        kq = (dateCol18.Year - dateCol17.Year) * 12 + dateCol18.Month - dateCol17.Month;
                        // With that 31-day denominator, 10/03/2023 to 31/05/2023 gives 2 + (31 -
                        // 10 + 1)/31 = 2 + 22/31, about 2.71 months.
                        soThang = kq = kq + (dateCol18.Day - dateCol17.Day + 1) / (double)(DateTime.DaysInMonth(dateNamDau.Year, dateNamDau.Month) - dateNamDau.Day + dateNamCuoi.Day + 1);
                        kq = kq * valueCot19;
                    }
                    else if (dateCol17.Day == 1 && dateCol18.Day != DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month))
                    {
                        kq = (dateCol18.Year - dateCol17.Year) * 12 + dateCol18.Month - dateCol17.Month;
                        // Only the end part is fractional here: 01/03/2023 to 20/05/2023 with the
                        // same denominator gives 2 + 20/31.
                        soThang = kq = kq + dateCol18.Day / (double)(DateTime.DaysInMonth(dateNamDau.Year, dateNamDau.Month) - dateNamDau.Day + 1 + dateNamCuoi.Day);
                        kq = kq * valueCot19;
                    }
                    else if (valueDongTuSinh.IndexOf(".") > -1)
                    {
                        soThang = kq = (dateCol18.Year - dateCol17.Year) * 12 + dateCol18.Month - dateCol17.Month + 1;
                        kq = kq * valueCot19;
                    }
                }
                else if (dateCol17.Day != 1 && dateCol18.Day != DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month) && dateCol17.Day - dateCol18.Day > 1) //Tien ngay thang sau ngay lap hoa don tren 1 ngay
                {
                    kq = (dateCol18.Year - dateCol17.Year) * 12 + dateCol18.Month - dateCol17.Month;
                    // Start day more than one past the end day removes the missing days over the
                    // end month length: 20/01/2023 to 10/04/2023 gives 3 - 9/30 = 2.7 months.
                    soThang = kq = kq - (dateCol17.Day - dateCol18.Day - 1) / (double)DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month);
                    kq = kq * valueCot19;
                }
                else if (dateCol17.Day != 1 && dateCol18.Day != DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month) && dateCol17.Day - dateCol18.Day < 1) //Tien ngay, thang truoc ngay lap hoa don
                {
                    kq = (dateCol18.Year - dateCol17.Year) * 12 + dateCol18.Month - dateCol17.Month;
                    // End day on or after the start day adds the inclusive days over the end month
                    // length: 10/01/2023 to 20/03/2023 gives 2 + 11/31, about 2.35.
                    soThang = kq = kq + (dateCol18.Day - dateCol17.Day + 1) / (double)DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month);
                    kq = kq * valueCot19;
                }
                else if (dateCol17.Day != 1 && dateCol18.Day == DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month) && dateCol17.Day - dateCol18.Day < 1) //Tien ngay thang truoc ngay lap hoa don
                {
                    kq = (dateCol18.Year - dateCol17.Year) * 12 + dateCol18.Month - dateCol17.Month;
                    // End on the month's last day with a later start day: 10/01/2023 to 31/03/2023
                    // gives 2 + 22/31; the doubles avoid integer division.
                    soThang = kq = kq + (Convert.ToDouble(dateCol18.Day) - Convert.ToDouble(dateCol17.Day) + 1) / DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month);
                    kq = kq * valueCot19;
                }
                else if (dateCol17.Day == 1 && dateCol18.Day != DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month) && dateCol17.Day - dateCol18.Day < 1) //Tien thang sau ngay lap hoa don
                {
                    // Start on day 1 with a mid-month end: 01/01/2023 to 15/03/2023 gives 2 +
                    // 15/31; with a day-1 start the day difference is never above 0, so the last
                    // test always holds.
                    soThang = kq = (dateCol18.Year - dateCol17.Year) * 12 + dateCol18.Month - dateCol17.Month + (ConvertHelpers.ConvertToDouble1(dateCol18.Day) / ConvertHelpers.ConvertToDouble1(DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month)));
                    kq = kq * valueCot19;
                }
                else
                {
                    // Reached when the start is not on day 1, the end is on a last day earlier in
                    // the month than the start day, and the same-year case did not apply:
                    // 30/01/2023 to 28/02/2023 gives 2 whole months.
                    soThang = kq = (dateCol18.Year - dateCol17.Year) * 12 + dateCol18.Month - dateCol17.Month + 1;
                    kq = kq * valueCot19;
                }
            }
            catch (Exception ex)
            {
                // An exception is logged and swallowed; the method then returns kq and leaves
                // soThang as far as they had been set.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return kq;
        }
        /// <summary>
        /// Puts newValue under key, replacing any earlier array for that key; a null key or
        /// dictionary raises an exception that is logged and swallowed, leaving no entry.
        /// </summary>
        public static void AddOrUpdateDicArr(Dictionary<string, double[]> dic, string key, double[] newValue)
        {
            try
            {
                double[] findValue;
                if (dic.TryGetValue(key, out findValue))
                {
                    dic[key] = newValue;
                }
                else
                {
                    dic.Add(key, newValue);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region excel

        /// <summary>
        /// Ghi kỳ kê khai theo quý vào XML
        /// </summary>
        /// <param name="PeriodInfo"></param>
        /// <param name="xmlNode"></param>
        /// <param name="header"></param>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode, HTKKHeaderInfo header)
        {
            try
            {
                // Only non-yearly periods are rewritten; a "Y" period keeps whatever kyKKhai text
                // the node already has.
                if (!PeriodInfo.KieuKy.Equals("Y"))
                {
                    string tntue = PeriodInfo.TuNgay;
                    // TuNgay is split on "/" and its second and third fields, month and year for a
                    // dd/MM/yyyy value, are passed as integers; fewer than three fields throws,
                    // which is logged and rethrown.
                    if (!HTKKFormater.isNullString(tntue) && tntue.IndexOf("/") > 0)
                    {
                        string[] arrFromDate = tntue.Split(new char[] { '/' });
                        string blmbd = "01/01";
                        // "01/01" is passed as the third argument of GetQuyByNamTC; a null result
                        // leaves the XML unchanged.
                        List<string> newQuy = GeneralFunctions.GetQuyByNamTC(ConvertHelpers.ConvertToInt(arrFromDate[1], 0), ConvertHelpers.ConvertToInt(arrFromDate[2], 0), blmbd);
                        if (newQuy != null)
                        {
                            // The first two returned items joined by "/" are written as escaped
                            // text into kyKKhai below xmlNode; a missing node makes
                            // SelectSingleNode return null and the assignment throw.
                            xmlNode.SelectSingleNode("HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kyKKhai").InnerText = System.Security.SecurityElement.Escape(newQuy[0] + "/" + newQuy[1]);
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
        /// Same insert-or-replace rule as AddOrUpdateDicArr for double values; failures are logged
        /// and swallowed.
        /// </summary>
        public static void AddOrUpdateDicStrDouble(Dictionary<string, double> dic, string key, double newValue)
        {
            try
            {
                double findValue;
                if (dic.TryGetValue(key, out findValue))
                {
                    dic[key] = newValue;
                }
                else
                {
                    dic.Add(key, newValue);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Tạo từ điển kiểm tra các Row bị xóa
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void GetRowDelete(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Column AL holds the marks from the first pass of FinishImportXML: "n.k" on a
                // header with k children and "n_i" on each child.
                int cALCheck = HTKKFile.ColumnLettersToIndex("AL");

                SheetView winSheetView0 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo0 = ToKhaiInfo.SheetInfos[1];
                // Only the first table of the second sheet is checked here, while FinishImportXML
                // walks every table.
                HTKKCMCTableInfo tableInfo = sheetInfo0.Tables[0];
                int intStartRow = tableInfo.Location.DataLocationTemplateRowStart;

                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    //Get column check, từ checkStt lấy số lượng các hàng trong hóa đơn nếu có hơn 1 hàng, hoặc ID hàng hóa giống nhau đưa vào tháng thu hồi
                    string checkStt = winSheetView0.Cells[intStartRow + i - 1, cALCheck - 1].Text;
                    if (HTKKFormater.isNullString(checkStt))
                    {
                        continue;
                    }

                    //Đếm số dòng cần phải xóa
                    if (checkStt.IndexOf(".") > -1)
                    {
                        bool b1 = false;
                        //Lấy số lượng các hàng trong hóa đơn.
                        int so_hd = ConvertHelpers.ConvertToInt(checkStt.Split('.')[1], 0);

                        // đếm số dòng con trùng thông tin hóa đơn
                        int so_dong_xoa = 0;
                        // Counts the following rows whose mark starts with this header's group
                        // number and "_", stopping at the first empty AL cell.
                        for (int j = i + 1; j < tableInfo.RowsValues.Count; j++)
                        {
                            string checkSttTamTI = winSheetView0.Cells[intStartRow + j - 1, cALCheck - 1].Text;
                            if (HTKKFormater.isNullString(checkSttTamTI))
                            {
                                break;
                            }
                            if (checkSttTamTI.StartsWith(checkStt.Split('.')[0] + "_")) so_dong_xoa++;
                        }
                        // A header is recorded under its own mark when its count differs from the
                        // children found: "2.3" followed by "2_1", "2_2" and then an empty AL cell
                        // gives 2 against 3.
                        if (so_hd != so_dong_xoa)
                            //Gắn vào từ điển
                            HTKKFile.AddOrUpdateDicStr(dicHDXoa, checkStt, "1");
                    }
                    else if (checkStt.IndexOf("_") > -1)
                    {
                        //So sánh ID hàng hóa có bằng với ID phía trên
                        bool bAllBang = false;
                        // A child mark is kept only when some earlier non-empty AL cell starts
                        // with its group part, the text before "_"; otherwise the mark is recorded
                        // with "1".
                        for (int j = 0; j < i; j++)
                        {
                            string gtriTamCheckID = winSheetView0.Cells[intStartRow + j - 1, cALCheck - 1].Text;
                            if (HTKKFormater.isNullString(gtriTamCheckID))
                            {
                                continue;
                            }
                            if (gtriTamCheckID.StartsWith(checkStt.Split('_')[0]))
                            {
                                bAllBang = true;
                                break;
                            }
                        }
                        //Nếu giá trị tìm được
                        if (!bAllBang) HTKKFile.AddOrUpdateDicStr(dicHDXoa, checkStt, "1");
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are logged under this method's name and rethrown; entries already added
                // to dicHDXoa stay there.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
    }
}
