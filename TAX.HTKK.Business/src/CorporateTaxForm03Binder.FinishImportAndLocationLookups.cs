/*
 * Imported declaration data for two appendix sheets is completed by looking up tax-office and
 * province details for each row, and a late-payment day count is calculated into a fixed cell.
 * FinishImportXML walks every imported row of the sheets at indexes 13 and 14. For each row it
 * calls the per-sheet lookup methods, which read a tax code from the row and hand it to
 * GeneralFunctions helpers along with target columns. It then copies the row back from the sheet
 * view into the table info. Errors in each public method are logged and swallowed, so a failed
 * lookup leaves the grid partly filled instead of stopping the import.
 */
using FarPoint.Win.Spread;
using System;
using System.Drawing;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// <c>CorporateTaxForm03Binder</c> là lớp
    /// <p class="shorten">Class xử lý chức năng kê khai thuế TNDN 03-TNDN</p>
    /// </summary>
    public partial class CorporateTaxForm03Binder
    {
        /// <summary>
        /// Opaque grey (alpha 255, RGB 192 each), while the editable colour below has alpha 0 and
        /// is therefore fully transparent.
        /// </summary>
        private static Color lockCellBackColor = Color.FromArgb(255, 192, 192, 192);
        private static Color editableCellBackColor = Color.FromArgb(0, 0, 0, 0);

        /// <summary>
        /// Method <c>AutoBindData_15</c>
        /// <p class="detail">Tính Số ngày chậm nộp kể từ ngày bắt đầu lập biên bản kiểm tra hồ sơ khai thuế bổ sung </p>
        /// </summary>
        /// <param name="sView"></param>
        public void AutoBindData_15(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                #region Tính Số ngày chậm nộp kể từ ngày bắt đầu lập biên bản kiểm tra hồ sơ khai thuế bổ sung 

                // The calculation only runs when the supplementary-record date is not an empty
                // string; otherwise the target cell keeps whatever value it had.
                if (PeriodInfo.NgayLapKHBS != "")
                {
                    int iRow = 4;

                    // The helper's column index is reduced by one before it is used with Cells, as
                    // in the lookup methods below.
                    int colChiTieu = HTKKFile.ColumnLettersToIndex("BD") - 1;

                    double _SoNgayChamNop = 0;

                    // The day count comes wholly from GeneralFunctions.SoNgayNopCham using the
                    // period info; this method only places the result at row 4 of that column.
                    _SoNgayChamNop = GeneralFunctions.SoNgayNopCham(PeriodInfo, null);

                    sView.Cells[iRow, colChiTieu].Value = _SoNgayChamNop;
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Maps a fiscal-year start given as "dd/MM" to an end date in the following year; for
        /// example "01/04" with iNam 2023 gives "30/06/2024". Any start other than the four listed
        /// returns an empty string.
        /// </summary>
        private string getDenNgayNC(string ngayBdNamTc, int iNam)
        {
            string denNgay = "";
            try
            {
                if (ngayBdNamTc.Equals("01/01"))
                {
                    denNgay = "31/03/" + ConvertHelpers.ConvertToString(iNam + 1); ;
                }
                else if (ngayBdNamTc.Equals("01/04"))
                {
                    denNgay = "30/06/" + ConvertHelpers.ConvertToString(iNam + 1);
                }
                else if (ngayBdNamTc.Equals("01/07"))
                {
                    denNgay = "30/09/" + ConvertHelpers.ConvertToString(iNam + 1);
                }
                else if (ngayBdNamTc.Equals("01/10"))
                {
                    denNgay = "31/12/" + ConvertHelpers.ConvertToString(iNam + 1);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Unlike the public methods here, this one logs and then rethrows, so callers see
                // the failure.
                throw ex;
            }
            return denNgay;
        }

        /// <summary>
        /// Method <c>FinishImportXML</c>
        /// <p class="detail">Sự kiện sau khi đọc dữ liệu từ file xml</p>
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void FinishImportXML(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Both sheets share one try block, so an exception while handling the first sheet
            // skips the second sheet entirely.
            try
            {
                //Nếu sheet là PL03-8
                FarPoint.Win.Spread.SheetView sView_PL23 = winFpSpread.Sheets[13];
                HTKKCMCSheetInfo SheetInfo_PL23 = ToKhaiInfo.SheetInfos[13];

                if (SheetInfo_PL23 != null)
                {
                    HTKKCMCTableInfo tableInfo_PL23 = SheetInfo_PL23.Tables[0];
                    int iRowStart_PL23 = tableInfo_PL23.Location.DataLocationTemplateRowStart;

                    // One pass per imported row; rows are addressed from the table's template
                    // start row, so row i of the data is sheet row start + i.
                    for (int iRow = 0; iRow < tableInfo_PL23.RowsValues.Count; iRow++)
                    {
                        // The lookup must run before UpdateFromSViewToSInfo so that any cells it
                        // fills are included when the row is copied back into tableInfo.
                        LayThemThongTinTinhHuyen_PL03_8(sView_PL23, iRowStart_PL23 + iRow);

                        GeneralFunctions.UpdateFromSViewToSInfo(sView_PL23, iRowStart_PL23 + iRow, -1, tableInfo_PL23.RowsInfo, tableInfo_PL23);
                    }
                }

                //Nếu sheet là PL03-9
                FarPoint.Win.Spread.SheetView sView_PL24 = winFpSpread.Sheets[14];
                HTKKCMCSheetInfo SheetInfo_PL24 = ToKhaiInfo.SheetInfos[14];
                if (SheetInfo_PL24 != null)
                {
                    // Unlike the first sheet, which only uses table 0, every table of this sheet
                    // is processed, each with its own start row.
                    for (int iTable = 0; iTable < SheetInfo_PL24.Tables.Count; iTable++)
                    {
                        HTKKCMCTableInfo tableInfo_PL24 = SheetInfo_PL24.Tables[iTable];
                        int iRowStart_PL24 = tableInfo_PL24.Location.DataLocationTemplateRowStart;

                        for (int iRow = 0; iRow < tableInfo_PL24.RowsValues.Count; iRow++)
                        {
                            // Runs before the province lookup because it is given column AK as a
                            // target, and the province lookup reads AK as MaCQT; running it first
                            // lets the second lookup see any value it sets there.
                            LayThemThongTinCQTChiCuc_PL03_9(sView_PL24, iRowStart_PL24 + iRow);

                            LayThemThongTinTinhHuyen_PL03_9(sView_PL24, iRowStart_PL24 + iRow);

                            // Called twice with two column pairs (C with AR, H with AS) for the
                            // same row and table index.
                            GeneralFunctions.SetLaiDongCon(sView_PL24, SheetInfo_PL24, iTable, iRowStart_PL24 + iRow, HTKKFile.ColumnLettersToIndex("C"), HTKKFile.ColumnLettersToIndex("AR"), 0);
                            GeneralFunctions.SetLaiDongCon(sView_PL24, SheetInfo_PL24, iTable, iRowStart_PL24 + iRow, HTKKFile.ColumnLettersToIndex("H"), HTKKFile.ColumnLettersToIndex("AS"), 0);

                            GeneralFunctions.UpdateFromSViewToSInfo(sView_PL24, iRowStart_PL24 + iRow, -1, tableInfo_PL24.RowsInfo, tableInfo_PL24);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Reads the tax code from column Y and the office code from column Z, then passes them on
        /// with the old and new office columns (AE/AF and AG/AH).
        /// </summary>
        public void LayThemThongTinTinhHuyen_PL03_8(FarPoint.Win.Spread.SheetView sView, int iRow) //Lấy thông tin Tỉnh, Huyện
        {
            try
            {
                int colMST = HTKKFile.ColumnLettersToIndex("Y");
                int colMST_CQT = HTKKFile.ColumnLettersToIndex("Z");

                int colCQTCu = HTKKFile.ColumnLettersToIndex("AE");
                int colCQTCu_Branch = HTKKFile.ColumnLettersToIndex("AF");

                int colCQTMoi = HTKKFile.ColumnLettersToIndex("AG");
                int colCQTMoi_Branch = HTKKFile.ColumnLettersToIndex("AH");

                // Row and column are both reduced by one for Cells, while the unreduced iRow and
                // column indexes are passed to the helper.
                string MaSoThue = sView.Cells[iRow - 1, colMST - 1].Text;
                string MaCQT = sView.Cells[iRow - 1, colMST_CQT - 1].Text;

                // Rows with no tax code, or with "0", are skipped. Dots are removed before the
                // lookup, so "12.345" is sent as "12345".
                if (!string.IsNullOrEmpty(MaSoThue) && MaSoThue != "0")
                {
                    MaSoThue = MaSoThue.Replace(".", "");
                    GeneralFunctions.ThayDoiTinhTheoCQTDangBang2(MaSoThue, MaCQT, sView, colCQTCu, colCQTCu_Branch, colCQTMoi, colCQTMoi_Branch, iRow, true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same steps as the PL03-8 version, but with columns shifted: the tax code is in AH, the
        /// office code in AK, and the outputs go to AN/AO and AP/AQ.
        /// </summary>
        public void LayThemThongTinTinhHuyen_PL03_9(FarPoint.Win.Spread.SheetView sView, int iRow) //Lấy thông tin Tỉnh, Huyện
        {
            try
            {
                int colMST = HTKKFile.ColumnLettersToIndex("AH");
                int colMST_CQT = HTKKFile.ColumnLettersToIndex("AK");

                int colCQTCu = HTKKFile.ColumnLettersToIndex("AN");
                int colCQTCu_Branch = HTKKFile.ColumnLettersToIndex("AO");

                int colCQTMoi = HTKKFile.ColumnLettersToIndex("AP");
                int colCQTMoi_Branch = HTKKFile.ColumnLettersToIndex("AQ");

                string MaSoThue = sView.Cells[iRow - 1, colMST - 1].Text;
                string MaCQT = sView.Cells[iRow - 1, colMST_CQT - 1].Text;

                if (!string.IsNullOrEmpty(MaSoThue) && MaSoThue != "0")
                {
                    MaSoThue = MaSoThue.Replace(".", "");
                    GeneralFunctions.ThayDoiTinhTheoCQTDangBang2(MaSoThue, MaCQT, sView, colCQTCu, colCQTCu_Branch, colCQTMoi, colCQTMoi_Branch, iRow, true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Reads the tax code from AH and passes it on with columns AJ and AK to
        /// GetCQTChiCucTuCQTCuc. The office code in AK is not read here.
        /// </summary>
        public void LayThemThongTinCQTChiCuc_PL03_9(FarPoint.Win.Spread.SheetView sView, int iRow) //Lấy thông tin CQT chi cục
        {
            try
            {
                int colMST = HTKKFile.ColumnLettersToIndex("AH");
                int colMST_CQT = HTKKFile.ColumnLettersToIndex("AK");
                int colCoQuanThuChuQuan = HTKKFile.ColumnLettersToIndex("AJ");

                string MaSoThue = sView.Cells[iRow - 1, colMST - 1].Text;

                if (!string.IsNullOrEmpty(MaSoThue) && MaSoThue != "0")
                {
                    MaSoThue = MaSoThue.Replace(".", "");

                    GeneralFunctions.GetCQTChiCucTuCQTCuc(MaSoThue, sView, colCoQuanThuChuQuan, colMST_CQT, iRow);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Holds two path strings so that its methods can be used as predicates over
        /// HTKKCMCCellInfo. The matching field has to be assigned before the predicate is used.
        /// </summary>
        private sealed class CellPathMatcher
        {
            public string pathCT_B2;
            public string pathCT_B3;

            public bool MatchesCtB2Path(HTKKCMCCellInfo cell)
            {
                // Plain string equality, so it is case-sensitive, and a null field matches only
                // cells whose Path is also null.
                return cell.Path == pathCT_B2;
            }

            public bool MatchesCtB3Path(HTKKCMCCellInfo cell)
            {
                return cell.Path == pathCT_B3;
            }
        }
    }
}
