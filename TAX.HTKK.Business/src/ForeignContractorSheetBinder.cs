/*
 * The code fills and checks one data table on the first sheet of a spreadsheet form. For period
 * type "D", AutoBindData_0 and UpdateFormula_0 write the period label into column BE of every data
 * row and lock those cells. isValidDuLieuTK calls checkTKChinh, which clears old cell markers row
 * by row, marks failing cells pink with a message and then colours the first sheet tab; the
 * caller's answer is read back from that tab colour. FinishImportXML fills column BU of each row
 * from column CR through a catalogue lookup.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Drawing;
using System.Windows.Forms;
using FarPoint.Win.Spread.CellType;
using System.Xml.Serialization;
using System.Xml;
using System.Reflection.Emit;

namespace TAX.HTKK.Business
{
    // NTNN03-TT80-NCKT308
    public class ForeignContractorSheetBinder
    {
        /// <summary>
        /// Codes held in tabSokhena while rows are checked; a value of 0, when no warning level is
        /// passed in, means the tab ends up white.
        /// </summary>
        private enum TabBackColor { Yellow = 1, Pink = 2 }

        // auto generate
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                if (PeriodInfo.KieuKy == "D")
                {
                    // DataLocationTemplateRowStart is one-based, so one is taken off to get the
                    // sheet's zero-based row; for a start of 10 and 3 rows the loop runs over rows
                    // 9 to 11.
                    int start = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart - 1;
                    for (int i = start; i <= (start + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count) - 1; i++)
                    {
                        // The column letters are turned into an index and reduced by one to match
                        // the sheet's zero-based columns, the same way every column is located in
                        // this class.
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("BE") - 1].Text = PeriodInfo.kyKKhai;
                        // Locking keeps the user from overwriting the period value that was filled
                        // in.
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("BE") - 1].Locked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here are only logged and not rethrown, so a failed fill leaves the sheet
                // open with column BE partly or wholly unset.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        // auto generate
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // The handler has no per-cell logic, so edits to any cell pass through without checks
            // here.
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        // auto generate
        public void UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                if (PeriodInfo.KieuKy == "D")
                {
                    // This repeats the BE fill from AutoBindData_0 so that rows present when
                    // formulas are updated are also filled and locked.
                    int start = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart - 1;
                    // The loop bounds match AutoBindData_0, so only as many rows as RowsValues
                    // holds are filled, counted from the template start row.
                    for (int i = start; i <= (start + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count) - 1; i++)
                    {
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("BE") - 1].Text = PeriodInfo.kyKKhai;
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("BE") - 1].Locked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        // kiem tra cac chi tieu bat buoc phai nhap lieu
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // checkTKChinh returns nothing; its verdict is left in the colour of the first
                // tab.
                checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                // The answer depends only on the tab colour, so a pink tab means failure even when
                // the pink came from the incoming warning level rather than a row check.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink)
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int tabSokhena = 0;
                // If levelWarning has no entry for key 0, tabSokhena stays 0; a stored level is
                // carried in, and row failures can only raise it to Pink, never lower it.
                levelWarning.TryGetValue(0, out tabSokhena);

                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tb = sInfo.Tables[0];

                int rowStart = tb.Location.DataLocationTemplateRowStart - 1;

                int colMaNTTransaction = HTKKFile.ColumnLettersToIndex("C") - 1;
                int colTenNTTransaction = HTKKFile.ColumnLettersToIndex("M") - 1;
                int colMSTTransaction = HTKKFile.ColumnLettersToIndex("AD") - 1;
                int colSoHDTransaction = HTKKFile.ColumnLettersToIndex("AL") - 1;
                int colNgayTransaction = HTKKFile.ColumnLettersToIndex("AR") - 1;
                int colMaHangHoaTransaction = HTKKFile.ColumnLettersToIndex("BE") - 1;
                int colMaPhanLoaiTransaction = HTKKFile.ColumnLettersToIndex("BK") - 1;
                int colMa102Transaction = HTKKFile.ColumnLettersToIndex("CR") - 1;
                int colTaiSanTransaction = HTKKFile.ColumnLettersToIndex("BU") - 1;
                int colTrigiaTransaction = HTKKFile.ColumnLettersToIndex("BX") - 1;
                int colCompa102Transaction = HTKKFile.ColumnLettersToIndex("CQ") - 1;

                // Rows are assumed to lie one after another from rowStart, one sheet row per entry
                // in RowsValues.
                for (int i = 0; i < tb.RowsValues.Count; i++)
                {
                    string sMaPhi = ConvertHelpers.ConvertToString(sView.Cells[rowStart + i, colMaNTTransaction].Value);
                    string sTenPhi = ConvertHelpers.ConvertToString(sView.Cells[rowStart + i, colTenNTTransaction].Value);
                    string sMaSoThue = ConvertHelpers.ConvertToString(sView.Cells[rowStart + i, colMSTTransaction].Value);
                    string sSoHoaDon = ConvertHelpers.ConvertToString(sView.Cells[rowStart + i, colSoHDTransaction].Value);
                    string sNgayTao = ConvertHelpers.ConvertToString(sView.Cells[rowStart + i, colNgayTransaction].Value);
                    string sMaHH = ConvertHelpers.ConvertToString(sView.Cells[rowStart + i, colMaHangHoaTransaction].Value);
                    string sMaPhanLoai = ConvertHelpers.ConvertToString(sView.Cells[rowStart + i, colMaPhanLoaiTransaction].Value);
                    string sTaiSanGiaoDich = ConvertHelpers.ConvertToString(sView.Cells[rowStart + i, colTaiSanTransaction].Value);
                    string sTaiSanGiaoDich84 = ConvertHelpers.ConvertToString(sView.Cells[rowStart + i, colTrigiaTransaction].Value);
                    string sCompa102 = ConvertHelpers.ConvertToString(sView.Cells[rowStart + i, colCompa102Transaction].Value);


                    // Markers from an earlier run are cleared before the checks, so cells the user
                    // has corrected lose their pink colour.
                    HTKKFile.RemoveValidate(sView, rowStart + i, colMaNTTransaction);
                    HTKKFile.RemoveValidate(sView, rowStart + i, colTenNTTransaction);
                    HTKKFile.RemoveValidate(sView, rowStart + i, colMSTTransaction);
                    HTKKFile.RemoveValidate(sView, rowStart + i, colSoHDTransaction);
                    HTKKFile.RemoveValidate(sView, rowStart + i, colNgayTransaction);
                    HTKKFile.RemoveValidate(sView, rowStart + i, colMaHangHoaTransaction);
                    HTKKFile.RemoveValidate(sView, rowStart + i, colTrigiaTransaction);


                    //Ma nha cung cap Bat buoc nhap
                    if (string.IsNullOrEmpty(sTenPhi))
                    {
                        // Column M takes at most one message per row: an empty name gives E_13,
                        // and only a filled name with an empty CQ gives E_30, also shown on M.
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, colTenNTTransaction, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), 0);
                        tabSokhena = (int)TabBackColor.Pink;
                    }
                    else if (string.IsNullOrEmpty(sCompa102))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, colTenNTTransaction, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30")), 0);
                        tabSokhena = (int)TabBackColor.Pink;
                    }

                    //Ma nha cung cap Bat buoc nhap
                    if (string.IsNullOrEmpty(sMaPhi))
                    {
                        // Column C is required and uses the same E_13 message as an empty name.
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, colMaNTTransaction, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), 0);
                        tabSokhena = (int)TabBackColor.Pink;
                    }

                    //Ma so thue nha cung cap
                    if (!string.IsNullOrEmpty(sMaSoThue) && !ValidateBase.CheckMaSoThue(sMaSoThue))
                    {
                        // A blank tax code is allowed; only a filled one is checked with
                        // CheckMaSoThue.
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, colMSTTransaction, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")), 0);
                        tabSokhena = (int)TabBackColor.Pink;
                    }

                    //Ngay Tao Hoac Ngay Tham Gia
                    if (!string.IsNullOrEmpty(sNgayTao))
                    {
                        // Slashes are removed before parsing, so "05/03/2024" becomes "05032024"
                        // and is read as ddMMyyyy; DateTime.MinValue is taken as the sign that the
                        // text could not be parsed.
                        DateTime dd = ConvertHelpers.ConvertToDateTime(sNgayTao.Replace("/", ""), "ddMMyyyy");
                        if (dd == DateTime.MinValue)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, colNgayTransaction, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28")), 0);
                            tabSokhena = (int)TabBackColor.Pink;
                        }
                        else if (dd.CompareTo(DateTime.Today) >= 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, colNgayTransaction, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            tabSokhena = (int)TabBackColor.Pink;
                        }
                    }


                    //Ma so HH
                    if (!string.IsNullOrEmpty(sMaHH))
                    {
                        DateTime ddHH = ConvertHelpers.ConvertToDateTime(sMaHH.Replace("/", ""), "ddMMyyyy");
                        // The format check runs on the original BE text, while the range check
                        // below uses the value parsed after the slashes were stripped.
                        if (!ValidateBase.ValidateFullDate(sMaHH, "ddMMyyyy"))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, colMaHangHoaTransaction, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18")), 0);
                            tabSokhena = (int)TabBackColor.Pink;
                        }
                        else if (ddHH > DateTime.ParseExact(PeriodInfo.DenNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture)
                            || ddHH < DateTime.ParseExact(PeriodInfo.TuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, colMaHangHoaTransaction, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")), 0);
                            tabSokhena = (int)TabBackColor.Pink;
                        }
                    }
                    //Trị giá không được vượt quá trị giá tài sản giao dịch nhân tỷ lệ
                    if (ConvertHelpers.ConvertToDouble(sTaiSanGiaoDich84) > Math.Round(ConvertHelpers.ConvertToDouble(sTaiSanGiaoDich) * ConvertHelpers.ConvertToDouble(sMaPhanLoai) / 100, 0))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, colTrigiaTransaction, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                        tabSokhena = (int)TabBackColor.Pink;
                    }

                    // BK and BU are cleared after the checks; no check above marks these two
                    // columns.
                    HTKKFile.RemoveValidate(sView, rowStart + i, colMaPhanLoaiTransaction);
                    HTKKFile.RemoveValidate(sView, rowStart + i, colTaiSanTransaction);
                }
                // The tab turns pink if any row failed or the level passed in was Pink, yellow
                // only when the level passed in was Yellow and no row failed, and white otherwise.
                if (tabSokhena == (int)TabBackColor.Pink)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (tabSokhena == (int)TabBackColor.Yellow)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tb = sInfo.Tables[0];
                int rowStart = tb.Location.DataLocationTemplateRowStart - 1;

                int colMa102Transaction = HTKKFile.ColumnLettersToIndex("CR") - 1;
                int colThueSuatTransaction = HTKKFile.ColumnLettersToIndex("BU") - 1;
                // Every table row is rewritten, so an existing BU value is replaced by the lookup
                // result for that row's CR value.
                for (int i = 0; i < tb.RowsValues.Count; i++)
                {
                    string sMa102 = ConvertHelpers.ConvertToString(sView.Cells[rowStart + i, colMa102Transaction].Value);
                    // Dots become commas before the lookup, so a value such as "1.5" is looked up
                    // as "1,5".
                    sMa102 = sMa102.Replace('.', ',');
                    // "DC_97" names the catalogue searched; the BU text written here is the base
                    // that checkTKChinh later multiplies by the BK percentage.
                    sView.Cells[rowStart + i, colThueSuatTransaction].Text = GeneralFunctions.getThuSuatByMa(sMa102, "DC_97");

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// The XML catalogue is loaded again on each call and every Item is scanned. Only Value
        /// attributes that split into exactly four parts on "###" count, and a first part equal to
        /// maNNKD yields the third and fourth parts joined by "_". For example, "A###x###5###10"
        /// with maNNKD "A" gives "5_10". Later matches overwrite earlier ones, and no match gives
        /// "".
        /// </summary>
        private string getThueSuat(string maNNKD)
        {
            try
            {
                string val = "";
                Dictionary<string, string> _Xml = new Dictionary<string, string>();
                string path = HTKKConfig.INTERFACE_INI + "\\DM_NNKD_NTNN.xml";
                XmlDocument doc = new XmlDocument();
                // With no resolver set, the loader does not fetch outside resources that the file
                // refers to, such as a DTD.
                doc.XmlResolver = null;
                doc.Load(path);
                XmlNodeList Datanodes = doc.GetElementsByTagName("Item");
                foreach (XmlNode item in Datanodes)
                {
                    // An Item without a Value attribute makes this line throw, which ends the scan
                    // through the catch below.
                    string[] code = System.Text.RegularExpressions.Regex.Split(item.Attributes["Value"].Value, "###");
                    if (code.Length == 4)
                    {
                        if (maNNKD.Equals(code[0]))
                        {
                            val = code[2] + "_" + code[3];
                        }
                    }
                }
                return val;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // A missing file, bad XML or a malformed item is logged and reported as an empty
                // string, the same result as no match.
                return "";
            }
        }
    }
}
