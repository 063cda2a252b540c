/*
 * Validates the main declaration sheet of a FarPoint spreadsheet form, marking failing cells pink
 * with a message and colouring the first tab by the worst warning level. It starts from the level
 * stored under key 0 in levelWarning and reads message texts from column E of the last sheet. It
 * then walks sheet 0's static cell descriptors by path to collect totals and the cells that hold
 * them. Those totals are compared with each other, with column AB values and with period cut-offs.
 * Rows of the third table are then checked against the _dmKSData catalogue, and every table's
 * column C is scanned for values that start with hyphens; any exception is logged and stops the
 * remaining checks.
 */
using System;
using System.Collections.Generic;
using HTKKDanhmuc;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.IO;

namespace TAX.HTKK.Business
{
    public partial class CatalogueLoader
    {
        /// <summary>
        /// Checks the main sheet (Sheets[0]), uses Sheets[1] only for its Visible flag and reads
        /// messages from the last sheet, so the spread needs at least two sheets. levelWarning is
        /// only read, never updated, and the result shows only as cell marks and the tab colour.
        /// </summary>
        public void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int currentLevelWarning = 0;
            // TryGetValue leaves 0 when key 0 is absent; the checks below only ever set the level
            // to 2, so a stored level is never lowered here.
            levelWarning.TryGetValue(0, out currentLevelWarning);
            try
            {
                FarPoint.Win.Spread.SheetView shChinh = winFpSpread.Sheets[0];
                FarPoint.Win.Spread.SheetView shPLuc1 = winFpSpread.Sheets[1];// PLuc 01
                
                double decTongDThuChiuThueGTGT = 0;
                double decTongDThuChiuThueGTGT_PLuc = 0;
                double decTongDThuChiuThueGTGT_SheetPhuLuc = 0;
                double decTongThueGTGT = 0;
                double decTongThueGTGT_PLuc = 0;
                double decTongThueGTGT_Tren = 0;
                double decTongThueGTGT_1 = 0;
                double decTongThueGTGT_SheetPhuLuc = 0;

                // Message texts come from column E of the last sheet at zero-based rows 22, 14,
                // 25, 37, 16 and 17. Wherever Cells is indexed, ColumnLettersToIndex and template
                // indices get minus one, while GetValueCustom receives them unadjusted.
                string mLoi = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[22, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string mLoi1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[14, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string mLoi2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string mLoi3 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string mLoi4 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[16, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string mLoi5 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // mLoi6 comes from the main sheet via the E_51 message id and is used only by the
                // hyphen scan at the end.
                string mLoi6 = HTKKFile.GetMessage(shChinh, GeneralFunctions.ArrayCellId("E_51"));

                // These hold cells found by the path loop so later checks can mark them; if a path
                // is absent the reference stays null, and dereferencing it throws into the catch,
                // ending validation before the tab colour is set.
                Cell ctGtriHhoaDVu = null;
                Cell ctTongDoanhThu_2 = null;
                Cell ctGiaTriHHoa = null;
                Cell ctGiaTriHHoa_1 = null;

                // Every static descriptor is tested against each fixed path; one descriptor can
                // satisfy several blocks, and a later match overwrites values set by an earlier
                // one.
                List<HTKKCMCCellInfo> listSSheet = ToKhaiInfo.SheetInfos[0].StaticCells;
                for (int i = 0; i < listSSheet.Count; i++)
                {
                    if (listSSheet[i].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/kyDieuChinh")
                    {
                        // The period is expected as MM/yyyy text; prefixing "01/" makes a full
                        // date, so "03/2019" becomes 1 March 2019.
                        string strTest = shChinh.Cells[listSSheet[i].CellTemplate.RowIndex - 1, listSSheet[i].CellTemplate.ColIndex - 1].Text;
                        DateTime shDT3;
                        if (!string.IsNullOrEmpty(strTest))
                        {
                            DateTime.TryParseExact("01/" + strTest, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out shDT3);
                            // TryParseExact leaves shDT3 at DateTime.MinValue on failure, so an
                            // unparsable period, like an empty one, is neither flagged nor
                            // cleared.
                            if (shDT3 > DateTime.MinValue)
                            {
                                // The period must lie between the TuThang and DenThang months and
                                // not after now; with 01/2019 to 12/2019, "06/2018" is flagged and
                                // "12/2019" passes. An unparsable TuThang or DenThang throws into
                                // the catch.
                                if (shDT3 < DateTime.ParseExact(PeriodInfo.TuThang, "MM/yyyy", System.Globalization.CultureInfo.CurrentCulture)
                                || shDT3 > DateTime.ParseExact(PeriodInfo.DenThang, "MM/yyyy", System.Globalization.CultureInfo.CurrentCulture)
                                || shDT3 > DateTime.Now)
                                {
                                    HTKKFile.SetNodeBackGroundPink(shChinh, listSSheet[i].CellTemplate.RowIndex - 1, listSSheet[i].CellTemplate.ColIndex - 1, mLoi, 0);
                                    currentLevelWarning = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(shChinh, listSSheet[i].CellTemplate.RowIndex - 1, listSSheet[i].CellTemplate.ColIndex - 1, false);
                                }
                            }
                        }
                    }
                    if (listSSheet[i].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct34")
                    {
                        decTongDThuChiuThueGTGT = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(shChinh, listSSheet[i].CellTemplate.RowIndex, listSSheet[i].CellTemplate.ColIndex, "NumberCellType"));
                    }
                    // The ThueGTGTPhatSinh/ct34 row feeds two blocks: this one takes the tax total
                    // and its column AB counterpart for the appendix comparison, the next takes
                    // the same value as the upper figure for the revenue check.
                    if (listSSheet[i].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/ThueGTGTPhatSinh/ct34")
                    {
                        decTongThueGTGT = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(shChinh, listSSheet[i].CellTemplate.RowIndex, listSSheet[i].CellTemplate.ColIndex, "NumberCellType"));
                        decTongThueGTGT_PLuc = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(shChinh, listSSheet[i].CellTemplate.RowIndex, HTKKFile.ColumnLettersToIndex("AB"), "NumberCellType"));
                        ctGtriHhoaDVu = shChinh.Cells[listSSheet[i].CellTemplate.RowIndex - 1, listSSheet[i].CellTemplate.ColIndex - 1];
                        HTKKFile.RemoveValidateBackGround(shChinh, listSSheet[i].CellTemplate.RowIndex - 1, listSSheet[i].CellTemplate.ColIndex - 1);
                    }
                    if (listSSheet[i].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/ThueGTGTPhatSinh/ct34")
                    {
                        decTongThueGTGT_Tren = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(shChinh, listSSheet[i].CellTemplate.RowIndex, listSSheet[i].CellTemplate.ColIndex, "NumberCellType"));
                        ctTongDoanhThu_2 = shChinh.Cells[listSSheet[i].CellTemplate.RowIndex - 1, listSSheet[i].CellTemplate.ColIndex - 1];
                        HTKKFile.RemoveValidate(shChinh, listSSheet[i].CellTemplate.RowIndex - 1, listSSheet[i].CellTemplate.ColIndex - 1, false);
                    }
                    // When both ThueGTGTPhatSinh/ct34 and ct35 are present, whichever comes later
                    // in StaticCells supplies decTongThueGTGT_Tren and ctTongDoanhThu_2.
                    if (listSSheet[i].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/XDinhNVuThue/ct35")
                    {
                        decTongThueGTGT_Tren = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(shChinh, listSSheet[i].CellTemplate.RowIndex, listSSheet[i].CellTemplate.ColIndex, "NumberCellType"));
                        ctTongDoanhThu_2 = shChinh.Cells[listSSheet[i].CellTemplate.RowIndex - 1, listSSheet[i].CellTemplate.ColIndex - 1];
                        HTKKFile.RemoveValidate(shChinh, listSSheet[i].CellTemplate.RowIndex - 1, listSSheet[i].CellTemplate.ColIndex - 1, false);
                    }
                    if (listSSheet[i].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/XDinhNVuThue/ct36")
                    {
                        // ct36 and ct37 each pair the cell's own value with the value in column AB
                        // of the same row; each pair is compared after the loop.
                        decTongDThuChiuThueGTGT_PLuc = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(shChinh, listSSheet[i].CellTemplate.RowIndex, listSSheet[i].CellTemplate.ColIndex, "NumberCellType"));
                        decTongDThuChiuThueGTGT_SheetPhuLuc = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(shChinh, listSSheet[i].CellTemplate.RowIndex, HTKKFile.ColumnLettersToIndex("AB"), "NumberCellType"));
                        ctGiaTriHHoa = shChinh.Cells[listSSheet[i].CellTemplate.RowIndex - 1, listSSheet[i].CellTemplate.ColIndex - 1];
                        HTKKFile.RemoveValidateBackGround(shChinh, listSSheet[i].CellTemplate.RowIndex - 1, listSSheet[i].CellTemplate.ColIndex - 1);
                    }
                    if (listSSheet[i].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/XDinhNVuThue/ct37")
                    {
                        decTongThueGTGT_1               = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(shChinh, listSSheet[i].CellTemplate.RowIndex, listSSheet[i].CellTemplate.ColIndex, "NumberCellType"));
                        decTongThueGTGT_SheetPhuLuc     = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(shChinh, listSSheet[i].CellTemplate.RowIndex, HTKKFile.ColumnLettersToIndex("AB"), "NumberCellType"));
                        ctGiaTriHHoa_1                  = shChinh.Cells[listSSheet[i].CellTemplate.RowIndex - 1, listSSheet[i].CellTemplate.ColIndex - 1];
                        HTKKFile.RemoveValidateBackGround(shChinh, listSSheet[i].CellTemplate.RowIndex - 1, listSSheet[i].CellTemplate.ColIndex - 1);
                    }
                }
                // The upper figure may not exceed the DoanhThuThueTNCN/ct34 revenue total; 150
                // against 100 marks ctTongDoanhThu_2 with mLoi2 and skips the period rule below.
                if (decTongThueGTGT_Tren > decTongDThuChiuThueGTGT)
                {
                    HTKKFile.SetNodeBackGroundPink(shChinh, ctTongDoanhThu_2.Row.Index, ctTongDoanhThu_2.Column.Index, mLoi2, 0);
                    currentLevelWarning = 2;
                }
                else
                {
                    string _Nam         = PeriodInfo.Nam;
                    string _Thang       = PeriodInfo.Thang;
                    string _Quy         = PeriodInfo.Quy;
                    string _KieuKy      = PeriodInfo.KieuKy;
                    // A positive figure is flagged with mLoi3 only from a cut-off onward: years
                    // after 2018 for Y, also 2018 Q4 for Q, also 2018 months 8 to 12 for M or D.
                    // Any other KieuKy leaves the cell as the loop left it; zero or negative is
                    // cleared.
                    if (decTongThueGTGT_Tren > 0)
                    {
                        if (_KieuKy.Equals("Y"))
                        {
                            if (ConvertHelpers.ConvertToInt(_Nam, 0) > 2018)
                            {
                                HTKKFile.SetNodeBackGroundPink(shChinh, ctTongDoanhThu_2.Row.Index, ctTongDoanhThu_2.Column.Index, mLoi3, 0);
                                currentLevelWarning = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(shChinh, ctTongDoanhThu_2.Row.Index, ctTongDoanhThu_2.Column.Index, false);
                        }
                        else if (_KieuKy.Equals("Q"))
                        {
                            // Quarterly 2018 Q3 is cleared, while 2018 Q4 and any 2019 quarter are
                            // flagged.
                            if (ConvertHelpers.ConvertToInt(_Nam, 0) > 2018 || (ConvertHelpers.ConvertToInt(_Nam, 0) == 2018 && ConvertHelpers.ConvertToInt(_Quy, 0) == 4))
                            {
                                HTKKFile.SetNodeBackGroundPink(shChinh, ctTongDoanhThu_2.Row.Index, ctTongDoanhThu_2.Column.Index, mLoi3, 0);
                                currentLevelWarning = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(shChinh, ctTongDoanhThu_2.Row.Index, ctTongDoanhThu_2.Column.Index, false);
                        }
                        else if (_KieuKy.Equals("M") || _KieuKy.Equals("D"))
                        {
                            // Monthly 2018 month 7 is cleared, while 2018 month 8 and 2019 month 1
                            // are flagged.
                            if (ConvertHelpers.ConvertToInt(_Nam, 0) > 2018 || (ConvertHelpers.ConvertToInt(_Nam, 0) == 2018 && ConvertHelpers.ConvertToInt(_Thang, 0) >= 8))
                            {
                                HTKKFile.SetNodeBackGroundPink(shChinh, ctTongDoanhThu_2.Row.Index, ctTongDoanhThu_2.Column.Index, mLoi3, 0);
                                currentLevelWarning = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(shChinh, ctTongDoanhThu_2.Row.Index, ctTongDoanhThu_2.Column.Index, false);
                        }
                    }
                    else
                        HTKKFile.RemoveValidate(shChinh, ctTongDoanhThu_2.Row.Index, ctTongDoanhThu_2.Column.Index, false);
                }
                // The appendix comparisons below run only while sheet 1 is visible. Here the AB
                // value is first rounded to a whole number with Math.Round, which rounds halves to
                // even, so 1000 against 999.6 or 1000.5 passes but 1000 against 1001.5 is flagged.
                HTKKFile.RemoveValidateBackGround(shChinh, ctGtriHhoaDVu.Row.Index, ctGtriHhoaDVu.Column.Index);
                //Check
                if (decTongThueGTGT != Math.Round(decTongThueGTGT_PLuc, 0) && shPLuc1.Visible)
                {
                    // The mLoi1 mark is set only when SheetInfos[2] is null; when a third sheet
                    // descriptor exists, a mismatch leaves the cell unmarked.
                    if (ToKhaiInfo.SheetInfos[2] != null)
                    {
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(shChinh, ctGtriHhoaDVu.Row.Index, ctGtriHhoaDVu.Column.Index, mLoi1, 0);
                        currentLevelWarning = 2;
                    }
                }
                // Unlike the tax check, this revenue comparison is exact, so 500 against 500.4 is
                // flagged with mLoi4; the cell is cleared when the values match or sheet 1 is
                // hidden.
                if (decTongDThuChiuThueGTGT_PLuc != decTongDThuChiuThueGTGT_SheetPhuLuc && shPLuc1.Visible)
                {
                    HTKKFile.SetNodeBackGroundPink(shChinh, ctGiaTriHHoa.Row.Index, ctGiaTriHHoa.Column.Index, mLoi4, 0);
                    currentLevelWarning = 2;
                }
                else
                    HTKKFile.RemoveValidateBackGround(shChinh, ctGiaTriHHoa.Row.Index, ctGiaTriHHoa.Column.Index);
                // Cleared first, then marked with mLoi5 on an exact mismatch, again only when
                // SheetInfos[2] is null.
                HTKKFile.RemoveValidateBackGround(shChinh, ctGiaTriHHoa_1.Row.Index, ctGiaTriHHoa_1.Column.Index);
                if (decTongThueGTGT_1 != decTongThueGTGT_SheetPhuLuc && shPLuc1.Visible)
                {
                    if (ToKhaiInfo.SheetInfos[2] != null)
                    {
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(shChinh, ctGiaTriHHoa_1.Row.Index, ctGiaTriHHoa_1.Column.Index, mLoi5, 0);
                        currentLevelWarning = 2;
                    }
                }

                #region Checks Bảng danh sách BDS

                // Tables[2] of sheet 0 is checked row by row against the _dmKSData catalogue, from
                // its template start row for RowsValues.Count rows.
                HTKKCMCTableInfo tBDs = ToKhaiInfo.SheetInfos[0].Tables[2];
                int rowStartBDS = ConvertHelpers.ConvertToInt(tBDs.Location.DataLocationTemplateRowStart, 0);
                for (int i = 0; i < tBDs.RowsValues.Count; i++)
                {
                    // Column AB holds the row's catalogue code and column Q the compared amount;
                    // GetValueCustom takes rowStartBDS + i, while Cells calls use one less.
                    string valColMa = GeneralFunctions.GetValueCustom(shChinh, rowStartBDS + i, HTKKFile.ColumnLettersToIndex("AB"), "TextCellType");
                    string valColThueSuat = GeneralFunctions.GetValueCustom(shChinh, rowStartBDS + i, HTKKFile.ColumnLettersToIndex("Q"), "NumberCellType");

                    // Column C is cleared first so a row that now passes loses an old mark; it is
                    // flagged with E_36 when the code matches a catalogue entry whose thuesuat is
                    // blank or converts to 0. A code with no matching entry is not flagged.
                    HTKKFile.RemoveValidate(shChinh, rowStartBDS + i - 1, HTKKFile.ColumnLettersToIndex("C") - 1, false);
                    if (!HTKKFormater.isNullString(valColMa) && this._dmKSData != null && this._dmKSData.Count > 0)
                    {
                        CatalogItem item = this._dmKSData.Find(delegate (CatalogItem ii) { return ii.ma == valColMa; });
                        if (item != null && (HTKKFormater.isNullString(item.thuesuat) || ConvertHelpers.ConvertToInt(item.thuesuat, 0) == 0))
                        {
                            HTKKFile.SetNodeBackGroundPink(shChinh, rowStartBDS + i - 1, HTKKFile.ColumnLettersToIndex("C") - 1, HTKKFile.GetMessage(shChinh, GeneralFunctions.ArrayCellId("E_36")), 0);
                            currentLevelWarning = 2;
                        }
                    }

                    HTKKFile.RemoveValidate(shChinh, rowStartBDS + i - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, false);
                    // The Q check runs only for a coded row with a nonzero amount while the
                    // catalogue has entries.
                    if (!HTKKFormater.isNullString(valColMa)
                        && this._dmKSData != null && this._dmKSData.Count > 0
                        && ConvertHelpers.ToNumber(valColThueSuat, ".") != 0)
                    {
                        bool bRuleCheck = true;
                        CatalogItem item = this._dmKSData.Find(delegate (CatalogItem ii) { return ii.ma == valColMa; });
                        if (item != null)
                        {
                            // A positive cqtgia replaces giatoithieu as the minimum: with cqtgia
                            // 5,000,000, an amount of 4,000,000 gets E_35 however low giatoithieu
                            // is; with cqtgia 0 and giatoithieu 3,000,000, 2,500,000 gets E_34 and
                            // 3,000,000 passes.
                            if (ConvertHelpers.ToNumber(item.cqtgia, ".") > 0)
                            {
                                bRuleCheck = false;
                                if (ConvertHelpers.ToNumber(valColThueSuat, ".") < ConvertHelpers.ToNumber(item.cqtgia, "."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(shChinh, rowStartBDS + i - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(shChinh, GeneralFunctions.ArrayCellId("E_35")), 0);
                                    currentLevelWarning = 2;
                                }
                            }
                            if (bRuleCheck)
                            {
                                if (ConvertHelpers.ToNumber(valColThueSuat, ".") < ConvertHelpers.ToNumber(item.giatoithieu, "."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(shChinh, rowStartBDS + i - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(shChinh, GeneralFunctions.ArrayCellId("E_34")), 0);
                                    currentLevelWarning = 2;
                                }
                            }
                        }
                    }

                }

                #endregion

                #region Check kí tự đặc biệt --- ở cột C
                // This scan covers column C of every table on sheet 0 and only marks cells; it
                // never clears them.
                int columnStt = HTKKFile.ColumnLettersToIndex("C");
                HTKKCMCTableInfo tB;
                foreach (HTKKCMCTableInfo ot in ToKhaiInfo.SheetInfos[0].Tables)
                {
                    tB = ot;
                    int rowStart = tB.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < tB.RowsValues.Count; i++)
                    {
                        string valStt = shChinh.Cells[rowStart + i - 1, columnStt - 1].Text.Trim();
                        // Any trimmed value starting with three hyphens is flagged, which also
                        // covers the five-hyphen test, so "---abc" and "-----" are marked while
                        // "--x" is not.
                        if (valStt.StartsWith("-----") || valStt.StartsWith("---"))
                        {
                            HTKKFile.SetNodeBackGroundPink(shChinh, rowStart + i - 1, columnStt - 1, mLoi6, 0);
                            currentLevelWarning = 2;
                        }
                    }
                }
                #endregion

                // Level 2 turns tab 0 pink and level 1 yellow, otherwise white; level 1 can only
                // come from levelWarning, since nothing here sets it.
                if (currentLevelWarning == 2) shChinh.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (currentLevelWarning == 1) shChinh.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else shChinh.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception oEx)//Phần xử lý lỗi chung
            {
                // Any exception, such as a missing cell reference or an unparsable TuThang or
                // DenThang, is logged under the method name and swallowed, keeping marks already
                // made and leaving the tab colour unchanged.
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, oEx);
            }
        }
    }
}
