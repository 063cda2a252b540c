/*
 * Fills, checks and converts data on the first sheet of a spreadsheet form whose rows come from
 * the first table of the first sheet info. For period type "D", binding and each formula update
 * write PeriodInfo.kyKKhai into column BE of every data row and lock it. isValidDuLieuTK runs
 * checkTKChinh, which clears and re-marks pink cells row by row and then colors the first tab
 * strip entry. The result is read back from that color, so the two must stay in this order.
 * FinishImportXML rewrites column BU from the codes in column CR after an XML import.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

using System.Xml;
using System.Text.RegularExpressions;

using TAX.HTKK.Utilities.Entity;
using HTKKCore = TAX.HTKK.Utilities.Core.HTKKFile;
using HTKKCMCToKhaiInfo = TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo;
using HTKKCMCTTinChungInfo = TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo;
using HTKKPeriodInfo = TAX.HTKK.Utilities.Entity.HTKKPeriodInfo;
using HTKKHeaderInfo = TAX.HTKK.Utilities.Entity.HTKKHeaderInfo;
using HTKKConfig = TAX.HTKK.Utilities.Core.HTKKConfig;
using ConvertHelpers = TAX.HTKK.Utilities.Core.ConvertHelpers;

namespace TAX.HTKK.Business
{
    public class ForeignContractorForm80
    {
        /// <summary>
        /// Stamps column BE only when PeriodInfo.KieuKy is exactly "D"; other period types leave
        /// the sheet untouched. Exceptions are logged and swallowed here, unlike UpdateFormula_0,
        /// which rethrows them.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                
                FarPoint.Win.Spread.SheetView CurrSheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo CurrSheetInfo = ToKhaiInfo.SheetInfos[0];
                if(PeriodInfo.KieuKy=="D")
                {
                    // Subtracting 1 turns the template start row into the zero-based sheet row,
                    // and the last row adds RowsValues.Count minus 1. For a template start of 10
                    // and three rows, sheet rows 9, 10 and 11 are stamped. With no rows, the loop
                    // does not run.
                    int DataRowStart_1 = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart - 1;
                    int iEnd_1 = DataRowStart_1 + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                    for (int iRow = DataRowStart_1; iRow <= iEnd_1; iRow++)
                    {
                        // The ColumnLettersToIndex result minus 1 gives the zero-based column that
                        // Cells expects; every column in this class is adjusted the same way.
                        // Locking follows the text so the stamped value cannot be edited.
                        CurrSheetView.Cells[iRow, HTKKCore.ColumnLettersToIndex("BE") - 1].Text = PeriodInfo.kyKKhai;
                        CurrSheetView.Cells[iRow, HTKKCore.ColumnLettersToIndex("BE") - 1].Locked = true;
                    }
                }
               
            }
            catch (Exception ex)
            {
                HTKKCore.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Has no cell-change logic for the first sheet; the catch only logs and rethrows.
        /// </summary>
        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, 
            long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKCore.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw (ex);
            }
        }
        /// <summary>
        /// Same stamping as AutoBindData_0, repeated on every formula update. This means rows
        /// added since binding also get BE filled and locked.
        /// </summary>
        public void UpdateFormula_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
               FarPoint.Win.Spread.SheetView CurrSheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo CurrSheetInfo = ToKhaiInfo.SheetInfos[0];
                if (PeriodInfo.KieuKy == "D")
                {
                    int DataRowStart_1 = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart - 1;
                    int iEnd_1 = DataRowStart_1 + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                    for (int iRow = DataRowStart_1; iRow <= iEnd_1; iRow++)
                    {
                        CurrSheetView.Cells[iRow, HTKKCore.ColumnLettersToIndex("BE") - 1].Text = PeriodInfo.kyKKhai;
                        CurrSheetView.Cells[iRow, HTKKCore.ColumnLettersToIndex("BE") - 1].Locked = true;
                    }
                }

            }
            catch (Exception ex)
            {
                HTKKCore.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw (ex);
            }
        }
        /// <summary>
        /// Returns false exactly when the first tab strip entry is pink after checkTKChinh. A level
        /// of 2 passed in through levelWarning[0] therefore fails validation even when every row is
        /// clean. Exceptions from the checks are logged and rethrown rather than turned into false.
        /// </summary>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo
            , HTKKHeaderInfo HeaderInfo, System.Collections.Generic.Dictionary<int, int> levelWarning)
        {
            try
            {
                checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink) return false;
                return true;
            }
            catch (Exception ex)
            {
                HTKKCore.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw (ex);
            }
        }

        /// <summary>
        /// Checks each data row of the first table and marks bad cells pink with a message looked
        /// up by code. tabActive starts from levelWarning[0], or 0 when the key is absent, since
        /// TryGetValue writes the default on a miss. Any row error raises it to 2. Only 2 is set
        /// inside the loop, so yellow can come only from a level of 1 passed in.
        /// </summary>
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, System.Collections.Generic.Dictionary<int, int> levelWarning)
        {
            try
            {
                int tabActive = 0;
                levelWarning.TryGetValue(0, out tabActive);
                HTKKCMCSheetInfo CurrSheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo CurrTable = CurrSheetInfo.Tables[0];

                // Row k of RowsValues sits at sheet row DataRowStart + k, using the same
                // zero-based shift as the stamping loops.
                int DataRowStart = CurrTable.Location.DataLocationTemplateRowStart - 1;
                int colMaSoThueCty = HTKKCore.ColumnLettersToIndex("C") - 1;
                int colTenCty = HTKKCore.ColumnLettersToIndex("M") - 1;
                int colMaSoThueNguoi = HTKKCore.ColumnLettersToIndex("AD") - 1;
                int colMaSoHieuVanBan = HTKKCore.ColumnLettersToIndex("AL") - 1;
                int colNgayKy = HTKKCore.ColumnLettersToIndex("AR") - 1;
                int colNgayHetHieuLuc = HTKKCore.ColumnLettersToIndex("BE") - 1;
                int colTyLeThueDaNop = HTKKCore.ColumnLettersToIndex("BK") - 1;
                int colNamApDungDTNT = HTKKCore.ColumnLettersToIndex("CR") - 1;
                int colThueSuatUuDai = HTKKCore.ColumnLettersToIndex("BU") - 1;
                int colSoThueDaNop = HTKKCore.ColumnLettersToIndex("BX") - 1;
                int colThueTN = HTKKCore.ColumnLettersToIndex("CQ") - 1;
                for (int k = 0; k < CurrTable.RowsValues.Count; k++)
                {
                    string maSoThueCty = ConvertHelpers.ConvertToString(sView.Cells[DataRowStart + k, colMaSoThueCty].Value);

                    string tenCty = ConvertHelpers.ConvertToString(sView.Cells[DataRowStart + k, colTenCty].Value);
                    string maSoThueNguoi = ConvertHelpers.ConvertToString(sView.Cells[DataRowStart + k, colMaSoThueNguoi].Value);
                    string soHieuvanBan = ConvertHelpers.ConvertToString(sView.Cells[DataRowStart + k, colMaSoHieuVanBan].Value);
                    string ngayKy = ConvertHelpers.ConvertToString(sView.Cells[DataRowStart + k, colNgayKy].Value);
                    string ngayHetHieuLuc = ConvertHelpers.ConvertToString(sView.Cells[DataRowStart + k, colNgayHetHieuLuc].Value);
                    string tyLeThueDaNop = ConvertHelpers.ConvertToString(sView.Cells[DataRowStart + k, colTyLeThueDaNop].Value);
                    string thueSuatUuDai = ConvertHelpers.ConvertToString(sView.Cells[DataRowStart + k, colThueSuatUuDai].Value);
                    string soThueDaNop = ConvertHelpers.ConvertToString(sView.Cells[DataRowStart + k, colSoThueDaNop].Value);
                    string thueTN = ConvertHelpers.ConvertToString(sView.Cells[DataRowStart + k, colThueTN].Value);

                    // Earlier markers are cleared on the checked cells before the tests run, so a
                    // corrected cell returns to normal and only current errors stay pink.
                    HTKKCore.RemoveValidate(sView, DataRowStart + k, colMaSoThueCty, false);
                    HTKKCore.RemoveValidate(sView, DataRowStart + k, colTenCty, false);
                    HTKKCore.RemoveValidate(sView, DataRowStart + k, colMaSoThueNguoi, false);
                    HTKKCore.RemoveValidate(sView, DataRowStart + k, colMaSoHieuVanBan, false);
                    HTKKCore.RemoveValidate(sView, DataRowStart + k, colNgayKy, false);
                    HTKKCore.RemoveValidate(sView, DataRowStart + k, colNgayHetHieuLuc, false);
                    HTKKCore.RemoveValidate(sView, DataRowStart + k, colSoThueDaNop, false);


                    // These two checks exclude each other: when the name in M is empty, an empty
                    // CQ value is not reported for that row. Both messages are placed on the
                    // column M cell.
                    if (string.IsNullOrEmpty(tenCty))
                    {
                        HTKKCore.SetNodeBackGroundPink(sView, DataRowStart + k, colTenCty, HTKKCore.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), 0);
                        tabActive = 2;
                    }
                    else if (string.IsNullOrEmpty(thueTN))
                    {
                        HTKKCore.SetNodeBackGroundPink(sView, DataRowStart + k, colTenCty, HTKKCore.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30")), 0);
                        tabActive = 2;
                    }
                    // The tax code in column C is required. The one in column AD may be empty, but
                    // when present it must pass ValidateBase.CheckMaSoThue.
                    if (string.IsNullOrEmpty(maSoThueCty))
                    {
                        HTKKCore.SetNodeBackGroundPink(sView, DataRowStart + k, colMaSoThueCty, HTKKCore.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), 0);
                        tabActive = 2;
                    }

                    if (!string.IsNullOrEmpty(maSoThueNguoi) & !ValidateBase.CheckMaSoThue(maSoThueNguoi))
                    {
                        HTKKCore.SetNodeBackGroundPink(sView, DataRowStart + k, colMaSoThueNguoi, TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")), 0);
                        tabActive = 2;
                    }
                    // An empty AR value is accepted. Otherwise the slashes are removed and the
                    // rest is parsed as ddMMyyyy. DateTime.MinValue is treated as unparseable, and
                    // a date of today or later is rejected, since CompareTo with DateTime.Today
                    // then returns 0 or more.
                    if (string.IsNullOrEmpty(ngayKy))
                    {}
                    else
                    {
                        DateTime ngayky = ConvertHelpers.ConvertToDateTime(ngayKy.Replace("/", ""), "ddMMyyyy");
                        if (ngayky == DateTime.MinValue)
                        {
                            HTKKCore.SetNodeBackGroundPink(sView, DataRowStart + k, colNgayKy, HTKKCore.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28")), 0);
                            tabActive = 2;
                        }
                        else if (ngayky.CompareTo(DateTime.Today) >= 0)
                        {
                            HTKKCore.SetNodeBackGroundPink(sView, DataRowStart + k, colNgayKy, HTKKCore.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            tabActive = 2;
                        }
                    }
                    // An empty BE value is accepted. A non-empty one must pass ValidateFullDate
                    // and then fall between PeriodInfo.TuNgay and DenNgay, both ends inclusive.
                    // Those period strings are parsed exactly as dd/MM/yyyy, and a FormatException
                    // from them reaches the catch, where it is logged and rethrown, stopping the
                    // check for all remaining rows.
                    if(string.IsNullOrEmpty(ngayHetHieuLuc))
                    { }
                    else
                    {
                        DateTime ngayhethieuluc = ConvertHelpers.ConvertToDateTime(ngayHetHieuLuc.Replace("/", ""), "ddMMyyyy");
                        if(!ValidateBase.ValidateFullDate(ngayHetHieuLuc,"ddMMyyyy"))
                        {
                            HTKKCore.SetNodeBackGroundPink(sView, DataRowStart + k, colNgayHetHieuLuc, HTKKCore.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18")), 0);
                            tabActive = 2;
                        }
                        else if (ngayhethieuluc > DateTime.ParseExact(PeriodInfo.DenNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture)
                            || ngayhethieuluc < DateTime.ParseExact(PeriodInfo.TuNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture))
                        {
                            HTKKCore.SetNodeBackGroundPink(sView, DataRowStart + k, colNgayHetHieuLuc, HTKKCore.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")), 0);
                            tabActive = 2;
                        }
                    }
                    
                    // The amount in BX may not exceed BU times BK divided by 100, rounded to a
                    // whole number. With BU 200000 and BK 5 the cap is 10000, so 10001 is marked.
                    // Math.Round rounds halves to even by default, so a product giving 2.5 caps at
                    // 2.
                    if(ConvertHelpers.ConvertToDouble(soThueDaNop)>Math.Round(ConvertHelpers.ConvertToDouble(thueSuatUuDai) * ConvertHelpers.ConvertToDouble(tyLeThueDaNop) / 100))
                    {
                        HTKKCore.SetNodeBackGroundPink(sView, DataRowStart + k, colSoThueDaNop, HTKKCore.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                        tabActive = 2;
                    }

                    // BK and BU are cleared after the checks and never marked in this loop, so
                    // every run leaves them without markers.
                    HTKKCore.RemoveValidate(sView, DataRowStart + k, colTyLeThueDaNop, false);
                    HTKKCore.RemoveValidate(sView, DataRowStart + k, colThueSuatUuDai, false);
                }
                // The tab color is the method's output: pink for 2, yellow for 1 and white
                // otherwise. isValidDuLieuTK reads it back.
                if (tabActive == 2) sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (tabActive == 1) sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKCore.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw (ex);
            }
        }
        /// <summary>
        /// Looks up a code in DM_NNKD_NTNN.xml under HTKKConfig.INTERFACE_INI. Each Item's Value
        /// attribute is split on "###", and only entries with exactly four parts count. A match on
        /// the first part yields the third and fourth parts joined by "_", so "A###B###C###D" gives
        /// "C_D" for code "A". Later matches overwrite earlier ones, and no match gives "". Any
        /// failure, such as a missing file or Value attribute, is logged and also gives "".
        /// </summary>
        private string getThueSuat(string maNNKD)
        {
            try
            {
                //Lay thue suat theo ma nganh nghe kinh doanh
                string thueSuat = "";
                string pathFile = HTKKConfig.INTERFACE_INI + "\\DM_NNKD_NTNN.xml";
                XmlDocument doc = new XmlDocument();
                // With XmlResolver null, the document resolves no external resources while
                // loading.
                doc.XmlResolver = null;
                doc.Load(pathFile);
                XmlNodeList elemList = doc.GetElementsByTagName("Item");
                foreach (XmlNode el in elemList)
                {
                    string value = el.Attributes["Value"].Value;
                    string[] arrValue = Regex.Split(value, "###");
                    if (arrValue.Length == 4)
                    {
                        if (maNNKD.Equals(arrValue[0]))
                        {
                            //GAN TY LE DA NOP VÀ THUE SUAT UU DAI
                            thueSuat = arrValue[2] + "_" + arrValue[3];
                        }
                    }
                }
                return thueSuat;
            }
            catch (Exception ex)
            {
                HTKKCore.Log(MethodBase.GetCurrentMethod().Name, ex);
                return "";
            }
        }
        /// <summary>
        /// For each data row, dots in the CR value are replaced by commas, so "0.5" becomes "0,5".
        /// GeneralFunctions.getThuSuatByMa is then called with that code and "DC_97", and its
        /// result is written as text into BU. Errors are logged and rethrown.
        /// </summary>
        public void FinishImportXML(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                //chuyen tu mã thue suat sang ty le thue suat


                //Lấy thuế suất ưu đãi dựa vào dữ liệu nhap
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo CurrSheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo CurrTable = CurrSheetInfo.Tables[0];

                int DataRowStart = CurrTable.Location.DataLocationTemplateRowStart - 1;
                int colTyLe_DTNT = HTKKCore.ColumnLettersToIndex("CR") - 1;
                int colThueSuatUuDai = HTKKCore.ColumnLettersToIndex("BU") - 1;
                for (int k = 0; k < CurrTable.RowsValues.Count; k++)
                {
                    string tyLe_DTNT = ConvertHelpers.ConvertToString(sView.Cells[DataRowStart + k, colTyLe_DTNT].Value);
                    tyLe_DTNT = tyLe_DTNT.Replace('.', ',');
                    sView.Cells[DataRowStart + k, colThueSuatUuDai].Text = GeneralFunctions.getThuSuatByMa(tyLe_DTNT, "DC_97");
                }
            }
            catch (Exception ex)
            {
                HTKKCore.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw (ex);
            }
        }
    }
}
