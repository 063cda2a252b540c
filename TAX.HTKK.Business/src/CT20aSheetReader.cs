/*
 * Fills and maintains the personal income tax form that spans a main declaration sheet (sheet 0)
 * and a detail table (sheet 1). AutoBindData_0 caches the formulas of main-sheet cells U54–U62 and
 * an E49 template in dicFormulaTK, then sets up the main sheet for the period: it hides rows for
 * yearly periods, fills U54 from detail totals and locks U58/U59 for later periods. Refresh_1 and
 * CellEditchange_1 rely on that cache, so AutoBindData_0 must run before them. AutoBindData_1
 * loads detail rows into the shared dictionaries dicTongCT20a and dicTongCT20. CellEditchange_1
 * reacts to edits in columns F, P, AI and G by filling neighbouring cells from catalog
 * dictionaries, building the AJ link code and renumbering column B. Each method logs any exception
 * and returns, keeping cells already written.
 */
using FarPoint.Win.Spread;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Tờ khai thu nhập cá nhân có ủy nhiệm, chỉ định thu nhập ngoài bán hàng hóa, dịch vụ (Mẫu số 25/TNCN)
    /// Mẫu 04/TN01 Quyết định 179/QĐ-BTC 
    /// </summary>
    public partial class CT20aSheetReader
    {
        private DateTime dateNamDau;
        private DateTime dateNamCuoi;
        private static Predicate<HTKKCMCCellInfo> CellFilterOne;
        private static Predicate<HTKKCMCCellInfo> CellFilterTwo;
        private static Predicate<HTKKCMCCellInfo> CellFilterThree;

        #region [CustomFunc]
        /// <summary>
        /// Chi phi giam tru gia canh tu cac phan A,B(II),D
        /// Tu dong lien ket chi phi giam tru gia canh sang To khai chinh
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // Any exception is only logged by the catch below; cells written before the failure
            // keep their new values.
            try
            {
                // Sheet 0 is the main declaration and sheet 1 the detail table. Row numbers below
                // are 1-based, as are ColumnLettersToIndex results, so each is reduced by one for
                // the zero-based Cells indexer.
                SheetView spreadSheet0 = winFpSpread.Sheets[0];
                SheetView spreadSheet1 = winFpSpread.Sheets[1];

                HTKKCMCSheetInfo sheet1Info = ToKhaiInfo.SheetInfos[1];

                #region [ToKhai GiamTruTheoThang]
                // Row 47 holds the B checkbox read for the totals, and it is hidden together with
                // row 49 for yearly periods; row 90 holds the P and R cells that are cleared for
                // yearly periods.
                int rowFrom = 47;
                int rowTo = 49;
                int rowSoNguoiPhuThuocDF = 90;
                int colIndexCa2 = HTKKFile.ColumnLettersToIndex("P");
                int colIndexCa3 = HTKKFile.ColumnLettersToIndex("R");
                //Ho ten
                int colCaHoTen = HTKKFile.ColumnLettersToIndex("G");
                //MST
                int colCaMST = HTKKFile.ColumnLettersToIndex("H");
                //SoCMND
                int colCaSoCMND = HTKKFile.ColumnLettersToIndex("I");
                //NgaySinh
                int colCaNgaySinh = HTKKFile.ColumnLettersToIndex("J");
                //NoiKyHopDong
                int colCaNoiKyHopDong = HTKKFile.ColumnLettersToIndex("K");
                //MucDichCungCapHangHoa
                int colCaMucDichCungCapHangHoa = HTKKFile.ColumnLettersToIndex("N");
                //SoThang
                int colCaSoThang = HTKKFile.ColumnLettersToIndex("P");
                //ThoiHanHopDongThueBDS
                int colCaThoiHanHopDongThueBDS = HTKKFile.ColumnLettersToIndex("S");
                //TuThangKeTCuaThoiHanHopDongThueBDS
                int colCaTuThangKeTCuaThoiHanHopDongThueBDS = HTKKFile.ColumnLettersToIndex("T");
                //DenThangKetKTCuaThoiHanHopDongThueBDS
                int colCaDenThangKetKTCuaThoiHanHopDongThueBDS = HTKKFile.ColumnLettersToIndex("U");
                //SoTienGiamTruThueBDSUyND
                int colCaSoTienGiamTruThueBDSUyND = HTKKFile.ColumnLettersToIndex("V");
                //TongSoTienGiamTruThueBDSUyND
                int colCaTongSoTienGiamTruThueBDSUyND = HTKKFile.ColumnLettersToIndex("W");
                //QuyetDinhTuThiHanhAn
                int colCaQuyetDinhTuThiHanhAn = HTKKFile.ColumnLettersToIndex("X");
                //NgayRaQuyetDinhTuThiHanhAn
                int colCaNgayRaQuyetDinhTuThiHanhAn = HTKKFile.ColumnLettersToIndex("Y");
                //ThoiHanDuocGiamTruGiaCanhTuHTKhac
                int colCaThoiHanDuocGiamTruGiaCanhTuHTKhac = HTKKFile.ColumnLettersToIndex("Z");
                //ToiTHangKeTuThoiHanTrenNam
                int colCaTuThangKeTuThoiHanTrenNam = HTKKFile.ColumnLettersToIndex("AA");
                //DenThangKeTuThoiHanTrenNam
                int colCaDenThangKeTuThoiHanTrenNam = HTKKFile.ColumnLettersToIndex("AB");
                //TongSoTienGiamTruGiaCanhTuHTKhac
                int colCaTongSoTienGiamTruGiaCanhTuHTKhac = HTKKFile.ColumnLettersToIndex("AC");
                //SoTienGiamTruNguoiPhuThuoc
                int colCaSoTienGiamTruNguoiPhuThuoc = HTKKFile.ColumnLettersToIndex("AD");
                //SoNguoiPhuThuoc
                int colCaSoNguoiPhuThuoc = HTKKFile.ColumnLettersToIndex("AE");
                //TongSoTienGiamTruNguoiPhuThuoc
                int colCaTongSoTienGiamTruNguoiPhuThuoc = HTKKFile.ColumnLettersToIndex("AF");
                //TongSoTienGiamTruGiaCanh
                int colCaTongSoTienGiamTruGiaCanh = HTKKFile.ColumnLettersToIndex("AG");
                //GhiChu
                int colCaGhiChu = HTKKFile.ColumnLettersToIndex("AI");
                // Of the detail-sheet columns mapped from G to AJ, the totals below read only AC
                // (deduction amount), AE (dependant count) and the two dates in Y and Z.
                int colThongTinLienKetToKhaiChinh = HTKKFile.ColumnLettersToIndex("AJ");

                ///[CT22]
                string ct219 = spreadSheet0.Cells[54 - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Text;
                // ct219 is the text of U54 taken before anything is written, and the totals block
                // overwrites U54 only when this reads as zero.
                int i0 = 0;
                // For every static cell of sheet 0 whose template row lies between 54 and 62, the
                // formula currently in column U on that row is cached under a key such as "U_54".
                // Several static cells on one row write the same key again.
                for (; i0 < ToKhaiInfo.SheetInfos[0].StaticCells.Count; i0++)
                {
                    int rowNum = ToKhaiInfo.SheetInfos[0].StaticCells[i0].CellTemplate.RowIndex;
                    if (rowNum >= 54 && rowNum <= 62)
                    {
                        string formula = spreadSheet0.Cells[rowNum - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Formula;
                        HTKKFile.AddOrUpdateDicStr(dicFormulaTK, "U_" + rowNum.ToString(), formula);
                    }
                }

                int iColE = HTKKFile.ColumnLettersToIndex("E");
                // The E49 formula is kept as a template in which ### stands for the detail sheet
                // name. The name is filled in each time the formula is put back (Refresh_1
                // and CellEditchange_1). The live cell is emptied until then.
                HTKKFile.AddOrUpdateDicStr(dicFormulaTK, "E_49", "IF(L90=\"1\",\"\",TRIM('###'!AJ22))");
                winFpSpread.Sheets[0].Cells[(49 - 1), (iColE - 1)].Formula = "";


                // KieuKy "Y" marks a yearly period. The row 90 P and R cells lose both text and
                // formula, and rows 47 and 49 are hidden.
                if (PeriodInfo.KieuKy == "Y")
                {
                    winFpSpread.Sheets[0].Cells[rowSoNguoiPhuThuocDF - 1, colIndexCa2 - 1].Text = "";
                    winFpSpread.Sheets[0].Cells[rowSoNguoiPhuThuocDF - 1, colIndexCa2 - 1].Formula = "";

                    winFpSpread.Sheets[0].Cells[rowSoNguoiPhuThuocDF - 1, colIndexCa3 - 1].Text = "";
                    winFpSpread.Sheets[0].Cells[rowSoNguoiPhuThuocDF - 1, colIndexCa3 - 1].Formula = "";

                    FarPoint.Win.Spread.Row r = spreadSheet0.Rows[rowFrom - 1];
                    r.Visible = false;
                    FarPoint.Win.Spread.Row r1 = spreadSheet0.Rows[rowTo - 1];
                    r1.Visible = false;
                }
                #endregion [ToKhaiGiamTruTheoThang]

                #region [ToKhaiChinhSuaBoSung]
                // The detail totals go into U54 only when sheet 1 has info and U54 currently reads
                // as zero, so a non-zero value already there is kept.
                if (sheet1Info != null && ConvertHelpers.ConvertToDouble1(ct219) == 0)
                {
                    string sheet1Name = spreadSheet1.SheetName;
                    // valueB45 holds column B of row 47 (rowFrom). This checkbox chooses between
                    // summing every detail row and filtering the rows by date.
                    object valueB45 = spreadSheet0.Cells[rowFrom - 1, HTKKFile.ColumnLettersToIndex("B") - 1].Value;
                    double sumR = 0;
                    double sumS = 0;
                    // An unset B47 counts as unchecked. For yearly periods every row of the
                    // table is summed whatever the checkbox says.
                    if (ConvertHelpers.ConvertToBool(valueB45) || PeriodInfo.KieuKy == "Y")
                    {

                        #region [Kieu Ky D]
                        // Only the first table of sheet 1 is summed. Its rows start at the
                        // template start row and run for RowsValues.Count rows, and each row's AC
                        // text is added to sumR and its AE text to sumS.
                        HTKKCMCTableInfo table1Info = sheet1Info.Tables[0];
                        HTKKCMCDataLocation location1Info = table1Info.Location;
                        int rowNum = location1Info.DataLocationTemplateRowStart;

                        List<HTKKCMCRowValue> rowsValues = table1Info.RowsValues;
                        Dictionary<string, string> dicObj = new Dictionary<string, string>();
                        i0 = 0;
                        for (; i0 < rowsValues.Count; i0++)
                        {
                            string u = spreadSheet1.Cells[rowNum + i0 - 1, colCaTongSoTienGiamTruGiaCanhTuHTKhac - 1].Text;
                            string v = spreadSheet1.Cells[rowNum + i0 - 1, colCaSoNguoiPhuThuoc - 1].Text;
                            sumR += ConvertHelpers.ConvertToDouble1(u);
                            sumS += ConvertHelpers.ConvertToDouble1(v);
                        }
                        #endregion [KieuKyD]

                    }
                    else
                    {
                        #region [KieuKyM]
                        // This is the same first-table walk as the branch above, but each row is
                        // kept or dropped by comparing its Y and Z dates with the period.
                        HTKKCMCTableInfo table1Info = sheet1Info.Tables[0];
                        HTKKCMCDataLocation location1Info = table1Info.Location;
                        int rowNum = location1Info.DataLocationTemplateRowStart;

                        List<HTKKCMCRowValue> rowsValues = table1Info.RowsValues;
                        Dictionary<string, string> dicObj = new Dictionary<string, string>();
                        i0 = 0;
                        for (; i0 < rowsValues.Count; i0++)
                        {
                            string u = spreadSheet1.Cells[rowNum + i0 - 1, colCaTongSoTienGiamTruGiaCanhTuHTKhac - 1].Text;
                            string v = spreadSheet1.Cells[rowNum + i0 - 1, colCaSoNguoiPhuThuoc - 1].Text;
                            string w = spreadSheet1.Cells[rowNum + i0 - 1, colCaNgayRaQuyetDinhTuThiHanhAn - 1].Text;
                            string x = spreadSheet1.Cells[rowNum + i0 - 1, colCaThoiHanDuocGiamTruGiaCanhTuHTKhac - 1].Text;
                            //tu ngay
                            DateTime dateTu = ConvertHelpers.ConvertToDateTime(w, "dd/MM/yyyy");
                            //den ngay 
                            DateTime dateDen = ConvertHelpers.ConvertToDateTime(x, "dd/MM/yyyy");
                            // The period bounds come from PeriodInfo and are parsed again on each
                            // row, using the same dd/MM/yyyy format as the row dates.
                            DateTime dateTenTu = ConvertHelpers.ConvertToDateTime(PeriodInfo.TuNgay, "dd/MM/yyyy");
                            DateTime dateTenDen = ConvertHelpers.ConvertToDateTime(PeriodInfo.DenNgay, "dd/MM/yyyy");
                            // A row counts only when both its Y and Z dates fall inside the
                            // period, bounds included. For a period of 01/03/2019–31/03/2019, Y
                            // 05/03/2019 with Z 20/03/2019 is summed, but Z 05/04/2019 gives
                            // dateDen - dateTenDen = 5 days, which is above 0, so that row is
                            // skipped.
                            if ((dateTu - dateTenTu).TotalDays >= 0 && (dateDen - dateTenTu).TotalDays >= 0 && (dateTu - dateTenDen).TotalDays <= 0 && (dateDen - dateTenDen).TotalDays <= 0)
                            {
                                sumR += ConvertHelpers.ConvertToDouble1(u);
                                sumS += ConvertHelpers.ConvertToDouble1(v);
                            }
                        }
                        #endregion [KieuKyM]
                    }
                    // Math.Round with no mode rounds halves to the even neighbour, so 1,500.5
                    // becomes 1,500 and 1,501.5 becomes 1,502.
                    spreadSheet0.Cells[54 - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = Math.Round(sumR);
                }
                #endregion [ToKhaiChinhSua]

                #region [LICH SU UPDATE]
                // The period's year and start date decide whether U58 and U59 are forced to "0"
                // and locked.
                string nam = PeriodInfo.Nam;
                string thangQuy = PeriodInfo.TuNgay;
                DateTime dthangQuy = ConvertHelpers.ConvertToDateTime(thangQuy, "dd/MM/yyyy");
                DateTime th8Nam2018 = new DateTime(2018, 8, 1);
                string kieuKY = PeriodInfo.KieuKy;
                // ArrayCellId returns a [column, row] pair that is passed to the Cells indexer as
                // is, with no 1 subtracted, unlike the letter-based coordinates above.
                int[] arrCellIdH = GeneralFunctions.ArrayCellId("U_58");
                int iColA = arrCellIdH[0];
                int iRowA = arrCellIdH[1];
                int[] arrCellIdH1 = GeneralFunctions.ArrayCellId("U_59");
                int iColA1 = arrCellIdH1[0];
                int iRowA1 = arrCellIdH1[1];

                if (kieuKY.Equals("Y"))
                {
                    // For a yearly period the cells are locked for years after 2018; a year of
                    // 2018 or earlier leaves them untouched.
                    if (ConvertHelpers.ConvertToInt(nam, 0) > 2018)
                    {
                        spreadSheet0.Cells[iRowA, iColA].Value = "0";
                        spreadSheet0.Cells[iRowA, iColA].Locked=true;
                        spreadSheet0.Cells[iRowA1, iColA1].Value = "0";
                        spreadSheet0.Cells[iRowA1, iColA1].Locked = true ;
                    }
                }
                else
                {
                    // For other period types the cells are locked from August 2018 on. Year 2018
                    // with TuNgay 01/07/2018 falls before th8Nam2018 and stays editable, while
                    // TuNgay 01/10/2018 is locked.
                    if (ConvertHelpers.ConvertToInt(nam, 0) > 2018 || (ConvertHelpers.ConvertToInt(nam, 0) == 2018 && dthangQuy >= th8Nam2018))
                    {
                        spreadSheet0.Cells[iRowA, iColA].Value = "0";
                        spreadSheet0.Cells[iRowA, iColA].Locked = true;
                        spreadSheet0.Cells[iRowA1, iColA1].Value = "0";
                        spreadSheet0.Cells[iRowA1, iColA1].Locked = true;
                    }
                }

                #endregion [LICH SU UPDATE]
            }
            catch (Exception ex)
            {
                // The error is logged under the method name and not rethrown, so the caller sees
                // no failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Bind data CT20_02 ToKhai Chinh, DocNguyen
        /// Chi nho Bind data CT20_02 moi lan them moi/thay the/sua/xoa ban ghi
        /// CT20_03 khong auto update data vao ToKhaiChinh
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView spreadSheet1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheet1Info = ToKhaiInfo.SheetInfos[1];
                List<HTKKCMCCellInfo> sheet1CellsInfo = sheet1Info.StaticCells;

                // These are 1-based column indices on sheet 1. B is the row number, and E, Y, Z,
                // AA and AC feed the dictionaries below.
                int stt = HTKKFile.ColumnLettersToIndex("B");
                int hoTen = HTKKFile.ColumnLettersToIndex("E");
                int cmnd = HTKKFile.ColumnLettersToIndex("Y");
                int serial = HTKKFile.ColumnLettersToIndex("Z");
                int kyChiTra = HTKKFile.ColumnLettersToIndex("AA");
                int loaiThuNhap = HTKKFile.ColumnLettersToIndex("AC");
                int ngayCapMSThue = HTKKFile.ColumnLettersToIndex("AD");

                // Every table of sheet 1 is walked, whereas AutoBindData_0 reads only the first
                // one.
                for (int t0 = 0; t0 < sheet1Info.Tables.Count; t0++)
                {
                    HTKKCMCTableInfo table1Info = sheet1Info.Tables[t0];
                    HTKKCMCDataLocation location1Info = table1Info.Location;
                    int rowNum = location1Info.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rowsValues = table1Info.RowsValues;

                    #region [FIRST_DATA]
                    // On a first load that did not come from a data file, the first row's B cell
                    // is seeded with "0.0", the same text CellEditchange_1 gives an unchecked
                    // first row.
                    if (!sheet1Info.IsReadDataFile && isFirtLoad)
                    {
                        spreadSheet1.Cells[rowNum - 1, stt - 1].Text = "0.0";
                    }
                    #endregion [FIRST_DATA]

                    for (int i0 = 0; i0 < table1Info.RowsValues.Count; i0++)
                    {
                        // Slashes are stripped from Y and Z before they are joined into the key,
                        // so "01/02/2019" and "01022019" give the same key part.
                        string colValCMND = spreadSheet1.Cells[rowNum + i0 - 1, cmnd - 1].Text.Replace("/", "");
                        string colValCMND2 = spreadSheet1.Cells[rowNum + i0 - 1, serial - 1].Text.Replace("/", "");
                        string colVal18 = spreadSheet1.Cells[rowNum + i0 - 1, kyChiTra - 1].Text;
                        string colVal07 = spreadSheet1.Cells[rowNum + i0 - 1, hoTen - 1].Text;

                        // Rows whose AA text is empty are skipped and add nothing to either
                        // dictionary.
                        if (HTKKFormater.isNullString(colVal18))
                            continue;

                        // The key is Y followed directly by Z, so rows with the same Y and Z share
                        // one dictionary key.
                        string key = colValCMND + colValCMND2;
                        string value6 = GeneralFunctions.GetValueCustom(spreadSheet1, rowNum + i0, loaiThuNhap, "NumberCellType");
                        // The array holds E, AA and AC as numbers, plus a constant 1, in that
                        // order. AC is read through GetValueCustom with the "NumberCellType" hint
                        // instead of from its cell text.
                        double[] value = new double[] { ConvertHelpers.ConvertToDouble(colVal07), ConvertHelpers.ConvertToDouble(colVal18), ConvertHelpers.ConvertToDouble(value6), 1 };

                        // Both class-level dictionaries receive this row under the same key.
                        AddOrUpdateDicArr(dicTongCT20a, key, value);
                        AddOrUpdateDicArr(dicTongCT20, key, value);
                    }
                }

                // A static cell of sheet 1 holding the text "VB6" marks data in that format. The
                // first match sets the shared isDataVB6 flag and ends the scan.
                foreach (HTKKCMCCellInfo cellInfo in sheet1CellsInfo)
                {
                    if (cellInfo.Value == "VB6")
                    {
                        isDataVB6 = true;
                        break;
                    }
                }
                // This method never resets the flag, so a flag already true from an earlier call
                // also leads to FinishImportXML.
                if (isDataVB6)
                    FinishImportXML(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion [CustomFunc]

        #region [CellEditChange]
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion [CellEditChange]

        #region [Refresh]
        /// <summary>
        /// actionType 2 clears the main-sheet cells that depend on sheet 1, and actionType 1 writes
        /// their formulas back; any other value changes nothing.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                int iColE = HTKKFile.ColumnLettersToIndex("E");
                int rowCT220 = 49;
                string vFormula = "";

                #region [TEXT_CODE]
                // sum, phai and nguyenT supply the row numbers used inside the U56/U57 and U59
                // formulas.
                int du = 54;
                int sum = 55;
                int bu = 56;
                int phai = 57;
                int nguyenT = 58;
                int tongSo = 59;
                int thue = 60;
                int duocMienGT = 61;
                int thueConLai = 62;

                int kieuKyD = 73;

                int ngayTCCQuyetDinh = 75;
                #endregion

                if (actionType == 2)
                {
                    // Row index 48 is zero-based, so this is E49, the cell whose formula template
                    // AutoBindData_0 cached.
                    winFpSpread.Sheets[0].Cells[48, iColE - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[48, iColE - 1].Text = "";

                    // U54–U57, U59 and U62 each lose their formula and are set to 0; U58, U60 and
                    // U61 are left as they are.
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("U_54")[1], GeneralFunctions.ArrayCellId("U_54")[0]].Formula = "";
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("U_54")[1], GeneralFunctions.ArrayCellId("U_54")[0]].Value = 0;

                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("U_55")[1], GeneralFunctions.ArrayCellId("U_55")[0]].Formula = "";
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("U_55")[1], GeneralFunctions.ArrayCellId("U_55")[0]].Value = 0;

                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("U_56")[1], GeneralFunctions.ArrayCellId("U_56")[0]].Formula = "";
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("U_56")[1], GeneralFunctions.ArrayCellId("U_56")[0]].Value = 0;

                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("U_57")[1], GeneralFunctions.ArrayCellId("U_57")[0]].Formula = "";
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("U_57")[1], GeneralFunctions.ArrayCellId("U_57")[0]].Value = 0;

                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("U_59")[1], GeneralFunctions.ArrayCellId("U_59")[0]].Formula = "";
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("U_59")[1], GeneralFunctions.ArrayCellId("U_59")[0]].Value = 0;

                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("U_62")[1], GeneralFunctions.ArrayCellId("U_62")[0]].Formula = "";
                    winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("U_62")[1], GeneralFunctions.ArrayCellId("U_62")[0]].Value = 0;
                }
                else if (actionType == 1)
                {
                    int[] xyBangTru = GeneralFunctions.ArrayCellId("B_45");
                    // E49 gets its formula back only when the B45 checkbox is set; otherwise it
                    // keeps whatever it holds.
                    if (ConvertHelpers.ConvertToBool(winFpSpread.Sheets[0].Cells[xyBangTru[1], xyBangTru[0]].Value))
                    {
                        // AutoBindData_0 must already have stored "E_49". If it has not, vFormula
                        // is null, Replace throws and the catch logs the error, and none of the U
                        // formulas below get set.
                        dicFormulaTK.TryGetValue("E_49", out vFormula);
                        winFpSpread.Sheets[0].Cells[48, iColE - 1].Formula = vFormula.Replace("###", winFpSpread.Sheets[1].SheetName);
                    }


                    ///Tính toán giảm trừ gia cảnh
                    int[] xy1 = GeneralFunctions.ArrayCellId("U_54");
                    // U54 and U55 round the AE value on the same row to a whole number.
                    winFpSpread.Sheets[0].Cells[xy1[1], xy1[0]].Formula = "ROUND(AE54,0)";
                    xy1 = GeneralFunctions.ArrayCellId("U_55");
                    winFpSpread.Sheets[0].Cells[xy1[1], xy1[0]].Formula = "ROUND(AE55,0)";
                    // U56 and U57 share one formula, 5% of U55; for example, U55 = 1,000,000 gives
                    // 50,000 in both.
                    string xsF = "ROUND(U" + sum + "*0.05,0)";
                    xy1 = GeneralFunctions.ArrayCellId("U_56");
                    winFpSpread.Sheets[0].Cells[xy1[1], xy1[0]].Formula = xsF;
                    xy1 = GeneralFunctions.ArrayCellId("U_57");
                    winFpSpread.Sheets[0].Cells[xy1[1], xy1[0]].Formula = xsF;

                    // U59 is half of U57 scaled by U58/U55, and the IF returns 0 when U55 is 0.
                    // For example, U55 1,000,000, U57 50,000 and U58 400,000 give ROUND(50,000 ×
                    // 0.4 × 0.5) = 10,000.
                    string xsF59 = "IF(U" + sum + "<>0,ROUND(U" + phai + "*(U" + nguyenT + "/U" + sum + ")*0.5,0),0)";
                    xy1 = GeneralFunctions.ArrayCellId("U_59");
                    winFpSpread.Sheets[0].Cells[xy1[1], xy1[0]].Formula = xsF59;
                    xy1 = GeneralFunctions.ArrayCellId("U_62");
                    // U62 is U57 - U59 + U61 with a floor of 0. With the numbers above and U61 = 0
                    // it is 40,000, and whenever U59 exceeds U57 + U61 it is 0.
                    winFpSpread.Sheets[0].Cells[xy1[1], xy1[0]].Formula = "IF(U57-U59+U61>0,U57-U59+U61,0)";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion [Refresh]

        #region [Sheet1CT20a, Sheet2CT20b]
        /// <summary>
        /// BIND CT20
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellEditchange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // iRow and iCol are 1-based, as the "- 1" on every Cells access shows, and each
            // handler below acts only when iCol is its own column.
            try
            {
                SheetView spreadSheet1 = winFpSpread.Sheets[1];

                #region [TEXT_CODE]
                // Subtracting 2 from these indices addresses the column to the left in zero-based
                // terms, so cotF - 2 is E, cotP - 2 is O and cotAI - 2 is AH.
                int cotF = HTKKFile.ColumnLettersToIndex("F");
                int cotH = HTKKFile.ColumnLettersToIndex("H");
                int cotI = HTKKFile.ColumnLettersToIndex("I");
                int cotJ = HTKKFile.ColumnLettersToIndex("J");
                int cotK = HTKKFile.ColumnLettersToIndex("K");

                int cotN = HTKKFile.ColumnLettersToIndex("N");
                int cotP = HTKKFile.ColumnLettersToIndex("P");
                int cotS = HTKKFile.ColumnLettersToIndex("S");
                int cotT = HTKKFile.ColumnLettersToIndex("T");
                int cotU = HTKKFile.ColumnLettersToIndex("U");
                int cotV = HTKKFile.ColumnLettersToIndex("V");
                int cotW = HTKKFile.ColumnLettersToIndex("W");
                int cotX = HTKKFile.ColumnLettersToIndex("X");
                int cotY = HTKKFile.ColumnLettersToIndex("Y");
                int cotZ = HTKKFile.ColumnLettersToIndex("Z");
                int cotAA = HTKKFile.ColumnLettersToIndex("AA");

                int cotAB = HTKKFile.ColumnLettersToIndex("AB");
                int cotAC = HTKKFile.ColumnLettersToIndex("AC");
                int cotAD = HTKKFile.ColumnLettersToIndex("AD");
                int cotAE = HTKKFile.ColumnLettersToIndex("AE");
                int cotAF = HTKKFile.ColumnLettersToIndex("AF");
                int cotAG = HTKKFile.ColumnLettersToIndex("AG");
                int cotAI = HTKKFile.ColumnLettersToIndex("AI");
                int cotAJ = HTKKFile.ColumnLettersToIndex("AJ");
                #endregion [TEXT_CODE]

                ///_CT20_01 AutoBind Data các phần
                #region [Section_01 SearchMaHD_DDMM]
                if (iCol == cotF)
                {
                    // The trimmed F text is looked up in dicDMHopDong. A two-element entry puts
                    // its first element into E, and any other result leaves E as it was.
                    string[] arrDMHopDong = null;
                    dicDMHopDong.TryGetValue(spreadSheet1.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out arrDMHopDong);
                    if (arrDMHopDong != null && arrDMHopDong.Length == 2)
                    {
                        spreadSheet1.Cells[(int)iRow - 1, cotF - 2].Text = arrDMHopDong[0];
                    }

                    ///ALWAYS_BIND mst_ngayKDHD
                    string[] arrDMTTHopDong21 = null;
                    // The AJ link code is rebuilt here too. When the AI entry's first element is
                    // "01", AJ becomes maCQTNoiNop_mst000_Y-without-slashes_E; for example, code
                    // "C1", tax code "123", Y 15/03/2019 and E "X" give "C1_123000_15032019_X".
                    // Otherwise AJ is emptied.
                    dicDMTTHopDong.TryGetValue(spreadSheet1.Cells[(int)iRow - 1, cotAI - 1].Text.Trim(), out arrDMTTHopDong21);
                    if (arrDMTTHopDong21 != null && arrDMTTHopDong21[0] == "01")
                    {
                        string ngayKyHopDong21 = spreadSheet1.Cells[(int)iRow - 1, cotY - 1].Text.Replace("/", "");
                        // E is read after the F lookup above, so the link code carries the value
                        // just bound.
                        string ma21 = spreadSheet1.Cells[(int)iRow - 1, cotF - 2].Text;
                        spreadSheet1.Cells[(int)iRow - 1, cotAJ - 1].Text = TTinChung.maCQTNoiNop + "_" + TTinChung.mst + "000_" + ngayKyHopDong21 + "_" + ma21;
                    }
                    else
                    {
                        spreadSheet1.Cells[(int)iRow - 1, cotAJ - 1].Text = "";
                    }
                    // CellChange_1 runs only for edits in column F, after the AJ link code is set.
                    CellChange_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, (int)iRow, (int)iCol);
                }
                #endregion [Section_01 SearchMaHD_DDMM]

                ///_CT20_02 AutoBind Data các phần,
                ///		  và thay đổi tự động cột 22.
                #region [Section_02a Search MucDichCungCapHLHH_ChungThuc, Section_02b SearchTTHopDong_ChungThuc]
                if (iCol == cotP)
                {
                    // The trimmed P text is used directly as the key into dicDMMucDich, and a
                    // two-element entry puts its first element into O.
                    string[] arrDMMucDich = dicDMMucDich[spreadSheet1.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                    if (arrDMMucDich.Length == 2)
                    {
                        spreadSheet1.Cells[(int)iRow - 1, cotP - 2].Text = arrDMMucDich[0];
                    }
                }
                if (iCol == cotAI)
                {
                    // An unknown or empty AI code clears AH, and AJ below.
                    string[] arrDMTTHopDong = null;
                    dicDMTTHopDong.TryGetValue(spreadSheet1.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out arrDMTTHopDong);
                    if (arrDMTTHopDong != null && arrDMTTHopDong.Length == 2)
                    {
                        // A found entry of some other length leaves AH unchanged; only a missing
                        // entry empties it.
                        spreadSheet1.Cells[(int)iRow - 1, cotAI - 2].Text = arrDMTTHopDong[0];
                    }
                    else if (arrDMTTHopDong == null)
                    {
                        spreadSheet1.Cells[(int)iRow - 1, cotAI - 2].Text = "";
                    }
                    //BEGIN: CT210 Tang so cong thuc - bo UDCausgCTH1351
                    if (arrDMTTHopDong != null && arrDMTTHopDong[0] == "01")
                    {
                        string ngayKyHopDong21 = spreadSheet1.Cells[(int)iRow - 1, cotY - 1].Text.Replace("/", "");
                        string ma21 = spreadSheet1.Cells[(int)iRow - 1, cotF - 2].Text;
                        spreadSheet1.Cells[(int)iRow - 1, cotAJ - 1].Text = TTinChung.maCQTNoiNop + "_" + TTinChung.mst + "000_" + ngayKyHopDong21 + "_" + ma21;

                        #region [UDCausgCTH1351]
                        int cot48 = 44;
                        int cot48h = HTKKFile.ColumnLettersToIndex("B") - 1;
                        int[] w48A = GeneralFunctions.ArrayCellId("E_49");
                        int[] w_AJ22 = GeneralFunctions.ArrayCellId("AJ_22");

                        #region [DEBUG_MOI]
                        // When sheet 1 is visible, E49 on the main sheet gets the cached template
                        // with ### replaced by sheet 1's name. When sheet 1 is hidden, E49 loses
                        // both its formula and its value.
                        if (winFpSpread.Sheets[1].Visible)
                        {
                            string vFormula = "";
                            // As in Refresh_1, a missing "E_49" template leaves vFormula null, so
                            // Replace throws and the catch logs the error.
                            dicFormulaTK.TryGetValue("E_49", out vFormula);
                            winFpSpread.Sheets[0].Cells[w48A[1], w48A[0]].Formula = vFormula.Replace("###", winFpSpread.Sheets[1].SheetName);
                        }
                        else
                        {
                            winFpSpread.Sheets[0].Cells[w48A[1], w48A[0]].Formula = "";
                            winFpSpread.Sheets[0].Cells[w48A[1], w48A[0]].Value = "";
                        }
                        #endregion [DEBUG_MOI]
                        #endregion [UDCausgCTH1351]
                    }
                    //END: CT210

                    else
                    {
                        // A known AI code other than "01" also empties AJ.
                        spreadSheet1.Cells[(int)iRow - 1, cotAJ - 1].Text = "";
                    }
                }
                #endregion [Section_02a Search MucDichCungCapHLHH_ChungThuc, Section_02b SearchTTHopDong_ChungThuc]

                ///_CT20_03 Đánh số thứ tự các dòng theo ô đánh dấu cột G
                #region [Section_03a SearchMaCheckBox, Section_03b MaBieu_TT02ndNam]
                HTKKCMCSheetInfo sheet1Info = ToKhaiInfo.SheetInfos[1];
                // Renumbering runs for an edit in column G. It walks every row of every table on
                // sheet 1 and derives each B cell from the B text of the row above.
                int colIndexLA = HTKKFile.ColumnLettersToIndex("G");
                int colIndexMaRow = HTKKFile.ColumnLettersToIndex("B");
                if (iCol == colIndexLA)
                {
                    //So thu tu STT cot B trong bang CT20a va CT20b
                    string valueColC = "";
                    for (int i0 = 0; i0 < sheet1Info.Tables.Count; i0++)
                    {
                        HTKKCMCTableInfo table1Info = sheet1Info.Tables[i0];
                        HTKKCMCDataLocation location1Info = table1Info.Location;
                        int rowNum = location1Info.DataLocationTemplateRowStart;
                        List<HTKKCMCRowValue> rowsValues = table1Info.RowsValues;
                        for (int i1 = 0; i1 < rowsValues.Count; i1++)
                        {
                            // The G value is cast straight to bool, so each row's checkbox must
                            // hold a boolean value.
                            object valueColG = spreadSheet1.Cells[rowNum + i1 - 1, colIndexLA - 1].Value;
                            // Each table restarts at its own first row: a checked row gets "1",
                            // centred, and an unchecked row gets "0.0", left-aligned.
                            if (i1 == 0)
                            {
                                if ((bool)valueColG)
                                {
                                    spreadSheet1.Cells[rowNum + i1 - 1, colIndexMaRow - 1].HorizontalAlignment = CellHorizontalAlignment.Center;
                                    spreadSheet1.Cells[rowNum + i1 - 1, colIndexMaRow - 1].Text = "1";
                                }
                                else
                                {
                                    spreadSheet1.Cells[rowNum + i1 - 1, colIndexMaRow - 1].HorizontalAlignment = CellHorizontalAlignment.Left;
                                    spreadSheet1.Cells[rowNum + i1 - 1, colIndexMaRow - 1].Text = "0.0";
                                }
                            }
                            else
                            {
                                // A checked row takes the whole part of the B text above and adds
                                // one. "2.1" above gives "3", left-aligned, and "2" gives "3",
                                // centred; a dot at position 0 does not count as a dot.
                                if ((bool)valueColG)
                                {
                                    valueColC = spreadSheet1.Cells[rowNum + i1 - 2, colIndexMaRow - 1].Text;
                                    if (valueColC.IndexOf(".") > 0)
                                    {
                                        spreadSheet1.Cells[rowNum + i1 - 1, colIndexMaRow - 1].HorizontalAlignment = CellHorizontalAlignment.Left;
                                        spreadSheet1.Cells[rowNum + i1 - 1, colIndexMaRow - 1].Text = (ConvertHelpers.ConvertToInt(valueColC.Split('.')[0], 0) + 1).ToString();
                                    }
                                    else
                                    {
                                        spreadSheet1.Cells[rowNum + i1 - 1, colIndexMaRow - 1].HorizontalAlignment = CellHorizontalAlignment.Center;
                                        spreadSheet1.Cells[rowNum + i1 - 1, colIndexMaRow - 1].Text = (ConvertHelpers.ConvertToInt(valueColC, 0) + 1).ToString();
                                    }
                                }
                                else
                                {
                                    // An unchecked row adds one after the dot of the B text above,
                                    // or starts a new ".0" group: "2.1" gives "2.2", and "2" gives
                                    // "3.0". Traced from a table's top, G values checked,
                                    // unchecked, unchecked, checked number B as 1, 2.0, 2.1, 3.
                                    valueColC = spreadSheet1.Cells[rowNum + i1 - 2, colIndexMaRow - 1].Text;
                                    if (valueColC.IndexOf(".") > 0)
                                    {
                                        spreadSheet1.Cells[rowNum + i1 - 1, colIndexMaRow - 1].HorizontalAlignment = CellHorizontalAlignment.Left;
                                        spreadSheet1.Cells[rowNum + i1 - 1, colIndexMaRow - 1].Text = valueColC.Split('.')[0] + "." + (ConvertHelpers.ConvertToInt(valueColC.Split('.')[1], 0) + 1);
                                    }
                                    else
                                    {
                                        spreadSheet1.Cells[rowNum + i1 - 1, colIndexMaRow - 1].HorizontalAlignment = CellHorizontalAlignment.Left;
                                        spreadSheet1.Cells[rowNum + i1 - 1, colIndexMaRow - 1].Text = (ConvertHelpers.ConvertToInt(valueColC, 0) + 1) + ".0";
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion [CT203]
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, and B cells already renumbered before the
                // failure keep their new text.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion [Sheet1CT20a, Sheet2CT20b]
    }
}
