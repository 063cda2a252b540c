/*
 * Fills and checks a sheet of repeated data rows. When a row's column X or Z cell is edited,
 * CellChange_0 reads that row's two code cells, looks up a rate through GetDinhSuatThue and writes
 * it into column AB. Validate_0, called through isValidDuLieuTK, walks every data row of the first
 * table. It marks empty or zero required cells pink with a message and clears marks from filled
 * ones. It then checks two dates and a tax amount in the footer, whose position moves down as rows
 * are added, and shows the worst level found as the first tab's colour.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Xml;
using FarPoint.Win.Spread;
using System.Reflection;
using System.Linq;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
namespace TAX.HTKK.Business
{
    public class Sddnn01TT80Nckt250
    {
        #region Fuction logic code
        #region Load Data
        /// <summary>
        /// Makes no change on load: the try block is empty, so nothing is bound and the catch never
        /// runs.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Cell changevalue
        /// <summary>
        /// iRow and iCol are treated as one-based here: the column test compares the index as
        /// returned, while every cell access subtracts 1 from both row and column.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                int MucDinhMuc = HTKKFile.ColumnLettersToIndex("X");
                int MucDuaTrenGiaDat = HTKKFile.ColumnLettersToIndex("Z");
                int HeSoDieuChinh = HTKKFile.ColumnLettersToIndex("AB");
                int MaHangDat = HTKKFile.ColumnLettersToIndex("AR");
                int MaLoaiDat = HTKKFile.ColumnLettersToIndex("AS");

                // Only edits in column X or Z trigger a lookup; editing the code columns AR or AS
                // does not refresh AB on its own.
                if (iCol == MucDinhMuc || iCol == MucDuaTrenGiaDat)
                {
                    // Both codes come from the edited row and are trimmed, so whitespace-only
                    // entries count as blank.
                    string MaLoaiD = sView.Cells[(int)iRow - 1, MaLoaiDat - 1].Text.Trim();
                    string MaHangD = sView.Cells[(int)iRow - 1, MaHangDat - 1].Text.Trim();
                    // If either code is blank, AB keeps whatever value it held before.
                    if (!string.IsNullOrEmpty(MaLoaiD) && !string.IsNullOrEmpty(MaHangD))
                    {
                        double MucDinhSuatThue = GetDinhSuatThue(MaLoaiD, MaHangD);
                        // GetDinhSuatThue returns -1 when the catalogue file, the land type or the
                        // grade is missing, so a missing rate and a rate of exactly 0 both end as
                        // 0 in AB, which Validate_0 then flags as a missing value.
                        if (MucDinhSuatThue > 0)
                            sView.Cells[(int)iRow - 1, HeSoDieuChinh - 1].Value = MucDinhSuatThue;
                        else
                            sView.Cells[(int)iRow - 1, HeSoDieuChinh - 1].Value = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Validate Data
        /// <summary>
        /// Runs Validate_0 and returns true whenever it finishes; flagged cells do not change the
        /// result, so problems show only as cell marks and the tab colour. Exceptions raised while
        /// validating are caught and logged inside Validate_0.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// CellValRule starts at levelWarning[0] when that key exists and at 0 otherwise; this
        /// method only ever raises it to 2, and the level is never written back into levelWarning.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                int CellValRule = 0;
                levelWarning.TryGetValue(0, out CellValRule);
               
                // Data-row column indexes; every cell access below subtracts 1 from them, as from
                // the row.
                int STT = HTKKFile.ColumnLettersToIndex("C");
                int MaTinhThanhRung = HTKKFile.ColumnLettersToIndex("F");
                int TenTinhThanhRung = HTKKFile.ColumnLettersToIndex("I");
                int MaHangDat = HTKKFile.ColumnLettersToIndex("R");
                int MaLoaiDat = HTKKFile.ColumnLettersToIndex("T");
                int DienTichRung = HTKKFile.ColumnLettersToIndex("V");
                int MucDinhMuc = HTKKFile.ColumnLettersToIndex("X");
                int MucDuaTrenGiaDat = HTKKFile.ColumnLettersToIndex("Z");
                int HeSoDieuChinh = HTKKFile.ColumnLettersToIndex("AB");

                // Footer ids give [0] as column and [1] as row and are used without the -1 offset;
                // the three footer ids are shifted by endRow below, while GioiHanThue is read at
                // its fixed position.
                int[] ngaylapKHai = GeneralFunctions.ArrayCellId("M_77");
                int[] ngaylapKhaiNv = GeneralFunctions.ArrayCellId("M_79");
                int[] MucThuePhaiNop = GeneralFunctions.ArrayCellId("M_81");
                int[] GioiHanThue = GeneralFunctions.ArrayCellId("AE_56");

                // Message texts are read from sheet cells once per run, before the row loop.
                string msgMondatorty = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22"));
                string msgValidTerm = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string msgValidTerm_7 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28"));
                string msgValidTerm_8 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29"));
 
                // Only the first table of the first sheet is checked, and the row count comes from
                // its stored RowsValues rather than from the sheet.
                HTKKCMCTableInfo tb = SheetInfo.Tables[0];

                // startRow is the template's first data row. endRow is the number of rows beyond
                // the first: for example, 3 rows give endRow 2, which moves every footer cell two
                // rows below its template position.
                int startRow = tb.Location.DataLocationTemplateRowStart;
                int endRow = tb.RowsValues.Count - 1;

                for (int i = 0; i < tb.RowsValues.Count; i++)
                {

                    // Each required text cell follows the same rule: blank after trimming marks it
                    // pink with the mandatory message and sets level 2, otherwise earlier marks
                    // are removed.
                    string TSTT = sView.Cells[startRow + i - 1, STT - 1].Text.Trim();
                    if (string.IsNullOrEmpty(TSTT))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow + i - 1, STT - 1, msgMondatorty, 0);
                        CellValRule = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, startRow + i - 1, STT - 1, false);
                    }
                    
                    string TMaTinhThanhRung = sView.Cells[startRow + i - 1, MaTinhThanhRung- 1].Text.Trim();
                    if (string.IsNullOrEmpty(TMaTinhThanhRung))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow + i - 1, MaTinhThanhRung - 1, msgMondatorty, 0);
                        CellValRule = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, startRow + i - 1, MaTinhThanhRung - 1, false);
                    }

                    string TMaTinhThanhRung2 = sView.Cells[startRow + i - 1, TenTinhThanhRung- 1].Text.Trim();
                    if (string.IsNullOrEmpty(TMaTinhThanhRung2))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow + i - 1, TenTinhThanhRung - 1, msgMondatorty, 0);
                        CellValRule = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, startRow + i - 1, TenTinhThanhRung - 1, false);
                    }

                    string TMaHangDat = sView.Cells[startRow + i - 1, MaHangDat - 1].Text.Trim();
                    if (string.IsNullOrEmpty(TMaHangDat))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow + i - 1, MaHangDat - 1, msgMondatorty, 0);
                        CellValRule = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, startRow + i - 1, MaHangDat - 1, false);
                    }
                    
                    string TMaLoaiDat = sView.Cells[startRow + i - 1, MaLoaiDat - 1].Text.Trim();
                    if (string.IsNullOrEmpty(TMaLoaiDat))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow + i - 1, MaLoaiDat - 1, msgMondatorty, 0);
                        CellValRule = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, startRow + i - 1, MaLoaiDat - 1, false);
                    }

                    double TDienTichRung = Convert.ToDouble(sView.Cells[startRow + i - 1, DienTichRung- 1].Value);
                    if (TDienTichRung == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow + i - 1, DienTichRung -1, msgMondatorty, 0);
                        CellValRule = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, startRow + i - 1, DienTichRung - 1, false);
                    }

                    string TMucDinhMuc = sView.Cells[startRow + i - 1, MucDinhMuc - 1].Text.Trim();
                    if (string.IsNullOrEmpty(TMucDinhMuc))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow + i - 1, MucDinhMuc - 1, msgMondatorty, 0);
                        CellValRule = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, startRow + i - 1, MucDinhMuc - 1, false);
                    }

                    string TMucDuaTrenGiaDat = sView.Cells[startRow + i - 1, MucDuaTrenGiaDat - 1].Text.Trim();
                    if (string.IsNullOrEmpty(TMucDuaTrenGiaDat))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow + i - 1, MucDuaTrenGiaDat - 1, msgMondatorty, 0);
                        CellValRule = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, startRow + i - 1, MucDuaTrenGiaDat - 1, false);
                    }

                    // AB holds the rate written by CellChange_0; a 0 there, including the 0
                    // written for a missing catalogue entry, is flagged as missing.
                    double DuaTrenGiaDat = Convert.ToDouble(sView.Cells[startRow + i - 1, HeSoDieuChinh- 1].Value);
                    if (DuaTrenGiaDat == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow + i - 1, HeSoDieuChinh - 1, msgMondatorty, 0);
                        CellValRule = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, startRow + i - 1, HeSoDieuChinh - 1, false);
                    }
                }

                //Kê khai
                string vNgaylapKHai = sView.Cells[ngaylapKHai[1] + endRow, ngaylapKHai[0]].Text.Trim();
                // The first date is required; its row is the template row plus endRow.
                if (string.IsNullOrEmpty(vNgaylapKHai))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, ngaylapKHai[1] + endRow, ngaylapKHai[0], msgMondatorty, 0);
                    CellValRule = 2;
                }
                else
                {
                    // Input must be exactly dd/MM/yyyy. Any other text marks the cell and the
                    // remaining checks continue.
                    DateTime ngay_lap;
                    if (!DateTime.TryParseExact(vNgaylapKHai, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out ngay_lap))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ngaylapKHai[1] + endRow, ngaylapKHai[0], msgValidTerm, 0);
                        CellValRule = 2;
                    }
                    else if (DateTime.Compare(ngay_lap, DateTime.Now) > 0)
                    {
                        // The parsed date has no time part, so today's date is midnight and never
                        // later than DateTime.Now; only dates from tomorrow onward are flagged.
                        HTKKFile.SetNodeBackGroundPink(sView, ngaylapKHai[1] + endRow, ngaylapKHai[0], msgValidTerm_7, 0);
                        CellValRule = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, ngaylapKHai[1] + endRow, ngaylapKHai[0], false);
                    }
                }

                //Kê khai cộng tác viên
                string vNgaylapKHaiCTV = sView.Cells[ngaylapKhaiNv[1] + endRow, ngaylapKhaiNv[0]].Text.Trim();
                // The second date is optional: a blank cell is cleared of marks, and a filled one
                // gets the same format and future-date checks as the first.
                if (!string.IsNullOrEmpty(vNgaylapKHaiCTV))
                {
                    DateTime ngay_lap;
                    // The '/' in the pattern stands for the current culture's date separator, so
                    // accepted input depends on regional settings.
                    if (!DateTime.TryParseExact(vNgaylapKHaiCTV, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out ngay_lap))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ngaylapKhaiNv[1] + endRow, ngaylapKhaiNv[0], msgValidTerm, 0);
                        CellValRule = 2;
                    }
                    else if (DateTime.Compare(ngay_lap, DateTime.Now) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ngaylapKhaiNv[1] + endRow, ngaylapKhaiNv[0], msgValidTerm_7, 0);
                        CellValRule = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, ngaylapKhaiNv[1] + endRow, ngaylapKhaiNv[0], false);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, ngaylapKhaiNv[1] + endRow, ngaylapKhaiNv[0], false);
                }

                //Tính số thuế phải nộp
                double vMucThuePhaiNop = Convert.ToDouble(sView.Cells[MucThuePhaiNop[1] + endRow, MucThuePhaiNop[0]].Value);
                // A tax amount of 0, or an empty cell, is treated as missing.
                if (vMucThuePhaiNop == 0)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, MucThuePhaiNop[1] + endRow, MucThuePhaiNop[0], msgMondatorty, 0);
                    CellValRule = 2;
                }
                else
                {
                    // An amount equal to the limit passes; only a larger one is flagged with
                    // msgValidTerm_8.
                    double MucKhongChiuThuePhaiNop = Convert.ToDouble(sView.Cells[GioiHanThue[1], GioiHanThue[0]].Value);
                    if (vMucThuePhaiNop > MucKhongChiuThuePhaiNop)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, MucThuePhaiNop[1] + endRow, MucThuePhaiNop[0], msgValidTerm_8, 0);
                        CellValRule = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, MucThuePhaiNop[1] + endRow, MucThuePhaiNop[0], false);
                    }
                }


                // Level 1 can only come from the starting value in levelWarning, since the checks
                // above set only 2; level 0 leaves the tab white.
                if (CellValRule == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (CellValRule == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                // After logging, marks already set stay in place and the tab keeps its earlier
                // colour.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }


        }
        #endregion
        #endregion

        #region Common Function
        /// <summary>
        /// Returns -1 when the file is missing or no match is found. The file is loaded and parsed
        /// again on every call, and CellChange_0 makes that call on each qualifying edit.
        /// </summary>
        public double GetDinhSuatThue(string ma_loai_dat, string ma_hang_dat)
        {
            string path = HTKKConfig.INTERFACE_INI + @"\Catalogue_Map_ThueSuatDat.xml";
            if (!System.IO.File.Exists(path))
                return -1;
            XmlDocument xDoc = new XmlDocument();
            // With XmlResolver set to null, external resources referenced by the document are not
            // fetched while loading.
            xDoc.XmlResolver = null;
            xDoc.Load(path);
            var Maps = xDoc.DocumentElement.SelectNodes("/Root/Map");

            if (Maps != null && Maps.Count > 0)
            {
                // Only the first Map whose MaLoaiDat matches is used, and within it only the first
                // child whose MaHangDat matches; later duplicates are ignored. For example, a Map
                // with MaLoaiDat="1" holding a child with MaHangDat="3" and ThueSuat="2" gives 2
                // for codes "1" and "3".
                var map = Maps.Cast<XmlNode>().FirstOrDefault(x => x.Attributes["MaLoaiDat"] != null && x.Attributes["MaLoaiDat"].Value == ma_loai_dat);
                if (map != null && map.ChildNodes.Count > 0)
                {
                    var value = map.ChildNodes.Cast<XmlNode>().FirstOrDefault(x => x.Attributes["MaHangDat"] != null && x.Attributes["MaHangDat"].Value == ma_hang_dat);
                    if (value != null && value.Attributes["ThueSuat"] != null)
                    {
                        return Convert.ToDouble(value.Attributes["ThueSuat"].Value);
                    }
                }
            }
            return -1;
        }
        #endregion
    }
}
