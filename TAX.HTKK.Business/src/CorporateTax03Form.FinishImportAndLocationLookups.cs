/*
 * Finishes an imported declaration by filling lookup-derived columns and formulas on the spread
 * sheets. FinishImportXML walks the template data rows of sheets 13 and 14 and calls the
 * LayThemThongTin helpers on each row. Each helper reads a code cell and, when it holds a value,
 * passes it to GeneralFunctions to fill further columns. Each processed row is then copied back
 * into its table info, so the model holds the looked-up values. AutoBindData_15 writes a late-day
 * count when NgayLapKHBS is set, and TinhLaiCt16PL_03_8 rewrites column U formulas on sheet 13
 * when an edited row falls in set ranges.
 */
using System;
using TAX.HTKK.Utilities.Core;
using System.Xml.Serialization;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;
using System.Drawing;
using FarPoint.Win;
using Newtonsoft.Json;

namespace TAX.HTKK.Business
{
    public partial class CorporateTax03Form
    {
        public void AutoBindData_15(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Runs only when NgayLapKHBS is non-empty; with an empty string nothing is
                // written.
                if (PeriodInfo.NgayLapKHBS != "")
                {
                    // Cells here takes zero-based indexes, so row 4 is the fifth grid row and idx4
                    // subtracts one from the one-based column index of BD.
                    int iRow = 4;
                    //Ngày nộp chậm
                    int idx4 = HTKKFile.ColumnLettersToIndex("BD") - 1;
                    double ngayNop_bx4 = 0.0;
                    // The count from SoNgayNopCham is stored as a number, not as text.
                    ngayNop_bx4 = GeneralFunctions.SoNgayNopCham(PeriodInfo, null);
                    sView.Cells[iRow, idx4].Value = ngayNop_bx4;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a failure leaves the cell unchanged.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Maps a start "dd/MM" to a fixed end date in the year after iNam, e.g. "01/04" with 2023
        /// gives "30/06/2024". Any other start value returns an empty string.
        /// </summary>
        private String getDenNgayNC(String ngayBdNamTc, int iNam)
        {
            String denNgayNC = "";
            try
            {
                if (ngayBdNamTc.Equals("01/01"))
                {
                    denNgayNC = "31/03/" + ConvertHelpers.ConvertToString(iNam + 1);
                }
                else if (ngayBdNamTc.Equals("01/04"))
                {
                    denNgayNC = "30/06/" + ConvertHelpers.ConvertToString(iNam + 1);
                }
                else if (ngayBdNamTc.Equals("01/07"))
                {
                    denNgayNC = "30/09/" + ConvertHelpers.ConvertToString(iNam + 1);
                }
                else if (ngayBdNamTc.Equals("01/10"))
                {
                    denNgayNC = "31/12/" + ConvertHelpers.ConvertToString(iNam + 1);
                }
            }
            catch (Exception ex)
            {
                // Unlike the other methods here, this one logs and then rethrows, so callers see
                // the exception.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
            return denNgayNC;
        }
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // tinh huyen
                FarPoint.Win.Spread.SheetView gSheet = winFpSpread.Sheets[13];
                HTKKCMCSheetInfo sInfo_ = ToKhaiInfo.SheetInfos[13];
                if (sInfo_ != null)
                {
                    HTKKCMCTableInfo tInfo = sInfo_.Tables[0];

                    // Rs is used as a one-based row number: the helpers subtract one before
                    // reading Cells, so row Rs + iRow is the iRow-th data row.
                    int Rs = tInfo.Location.DataLocationTemplateRowStart;

                    for (int iRow = 0; iRow < tInfo.RowsValues.Count; iRow++)
                    {
                        // The lookup runs before the sync below so the synced row includes the
                        // filled columns.
                        LayThemThongTinTinhHuyen_PL03_8(gSheet, Rs + iRow);
                        //update nlau vao sInfo
                        GeneralFunctions.UpdateFromSViewToSInfo(gSheet, Rs + iRow, -1, tInfo.RowsInfo, tInfo);
                    }
                
                }
                FarPoint.Win.Spread.SheetView gSheet_ = winFpSpread.Sheets[14];
                HTKKCMCSheetInfo sInfo_32 = ToKhaiInfo.SheetInfos[14];
                if (sInfo_32 != null)
                {
                    for (int iTableIdx = 0; iTableIdx < sInfo_32.Tables.Count; iTableIdx++)
                    {
                        HTKKCMCTableInfo tInfo = sInfo_32.Tables[iTableIdx];

                        int Rs = tInfo.Location.DataLocationTemplateRowStart;

                        for (int iRow = 0; iRow < tInfo.RowsValues.Count; iRow++)
                        {
                            // The value read from AK by the next call may come from this lookup,
                            // which is given AJ and AK, so this call must run first.
                            LayThemThongTinCQTChiCuc_PL03_9(gSheet_, Rs + iRow);
                            LayThemThongTinTinhHuyen_PL03_9(gSheet_, Rs + iRow);
                            //set lai dong con
                            GeneralFunctions.SetLaiDongCon(gSheet_, sInfo_32, iTableIdx, Rs + iRow, HTKKFile.ColumnLettersToIndex("C"), HTKKFile.ColumnLettersToIndex("AR"), 0);
                            GeneralFunctions.SetLaiDongCon(gSheet_, sInfo_32, iTableIdx, Rs + iRow, HTKKFile.ColumnLettersToIndex("H"), HTKKFile.ColumnLettersToIndex("AS"), 0);
                            //update nlau vao sInfo
                            GeneralFunctions.UpdateFromSViewToSInfo(gSheet_, Rs + iRow, -1, tInfo.RowsInfo, tInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // One logged exception ends processing of all later rows and sheets.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Reads a code from column Y and a second value from column Z of the given one-based row,
        /// then fills columns AE to AH through ThayDoiTinhTheoCQTDangBang2.
        /// </summary>
        public void LayThemThongTinTinhHuyen_PL03_8(FarPoint.Win.Spread.SheetView sView, int iRow)
        {
            try
            {
                int iColumn_Y = HTKKFile.ColumnLettersToIndex("Y");
                int iColumn_Z = HTKKFile.ColumnLettersToIndex("Z");
                int iColumn_AE = HTKKFile.ColumnLettersToIndex("AE");
                int iColumn_AF = HTKKFile.ColumnLettersToIndex("AF");
                int iColumn_AG = HTKKFile.ColumnLettersToIndex("AG");
                int iColumn_AH = HTKKFile.ColumnLettersToIndex("AH");
                string masoThue_tinh = sView.Cells[iRow - 1, iColumn_Y - 1].Text;
                string maCQT_tinh = sView.Cells[iRow - 1, iColumn_Z - 1].Text;

                // Empty cells and the literal "0" are skipped, so unfilled rows are left as they
                // are.
                if(!string.IsNullOrEmpty(masoThue_tinh) && masoThue_tinh != "0"){
                    // Dots are removed before the lookup, e.g. "12.34" becomes "1234".
                    masoThue_tinh = masoThue_tinh.Replace(".", "");
                    GeneralFunctions.ThayDoiTinhTheoCQTDangBang2(masoThue_tinh, maCQT_tinh, sView, iColumn_AE, iColumn_AF, iColumn_AG, iColumn_AH, iRow, true);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same flow as the PL03_8 version but on sheet 14's layout: the code comes from AH, the
        /// second value from AK, and the filled columns are AN to AQ.
        /// </summary>
        public void LayThemThongTinTinhHuyen_PL03_9(FarPoint.Win.Spread.SheetView sView, int iRow)
        {
            try
            {
                int iColumn_AH = HTKKFile.ColumnLettersToIndex("AH");
                int iColumn_AK = HTKKFile.ColumnLettersToIndex("AK");
                int iColumn_AN = HTKKFile.ColumnLettersToIndex("AN");
                int iColumn_AO = HTKKFile.ColumnLettersToIndex("AO");
                int iColumn_AP = HTKKFile.ColumnLettersToIndex("AP");
                int iColumn_AQ = HTKKFile.ColumnLettersToIndex("AQ");
                string masoThue_tinh = sView.Cells[iRow - 1, iColumn_AH - 1].Text;
                string maCQT_tinh = sView.Cells[iRow - 1, iColumn_AK - 1].Text;
                if (!string.IsNullOrEmpty(masoThue_tinh) && masoThue_tinh != "0")
                {
                    masoThue_tinh = masoThue_tinh.Replace(".", "");
                    GeneralFunctions.ThayDoiTinhTheoCQTDangBang2(masoThue_tinh, maCQT_tinh, sView, iColumn_AN, iColumn_AO, iColumn_AP, iColumn_AQ, iRow, true);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }
        /// <summary>
        /// Uses the code in AH to have GetCQTChiCucTuCQTCuc fill the AJ/AK columns of the row;
        /// empty or "0" codes are skipped.
        /// </summary>
        public void LayThemThongTinCQTChiCuc_PL03_9(FarPoint.Win.Spread.SheetView sView, int iRow)
        {
            try
            {
                int iColumn_AH = HTKKFile.ColumnLettersToIndex("AH");
                int iColumn_AK = HTKKFile.ColumnLettersToIndex("AK");
                int iColumn_AJ = HTKKFile.ColumnLettersToIndex("AJ");
                string masoThue_tinh = sView.Cells[iRow - 1, iColumn_AH - 1].Text;
                if (!string.IsNullOrEmpty(masoThue_tinh) && masoThue_tinh != "0")
                {
                    masoThue_tinh = masoThue_tinh.Replace(".", "");
                    GeneralFunctions.GetCQTChiCucTuCQTCuc(masoThue_tinh, sView, iColumn_AJ, iColumn_AK, iRow);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// iRow_TK is one-based, while ArrayCellId's second element is compared after adding one,
        /// so it is treated as zero-based.
        /// </summary>
        public void TinhLaiCt16PL_03_8(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iRow_TK)
        {
            FarPoint.Win.Spread.SheetView gSheet = winFpSpread.Sheets[13];
            HTKKCMCSheetInfo sInfo_ = ToKhaiInfo.SheetInfos[13];

            int[] param56o = GeneralFunctions.ArrayCellId("O_56");
            int[] param56q = GeneralFunctions.ArrayCellId("O_62");

            int[] param56s = GeneralFunctions.ArrayCellId("O_65");
            int[] param56u = GeneralFunctions.ArrayCellId("O_70");

            // Acts only when the edited row lies within the rows of O_56 to O_62 or of O_65 to
            // O_70, both inclusive.
            if ((((iRow_TK >= param56o[1] + 1) && (iRow_TK <= param56q[1] + 1)) //st56
                    || ((iRow_TK >= param56s[1] + 1) && (iRow_TK <= param56u[1] + 1))))//kh56 
            {
                // Unlike FinishImportXML, this method has no null check or try/catch around the
                // sheet info.
                HTKKCMCTableInfo tInfo = sInfo_.Tables[0];

                int Rs = tInfo.Location.DataLocationTemplateRowStart;
                for (int iRow = 0; iRow < tInfo.RowsValues.Count; iRow++)
                {
                    // Each data row gets U = ROUND($K$29*L{n}/100,0) with its own one-based row n.
                    // For example, with Rs = 10 the first formula references L10 and goes into
                    // zero-based row 9.
                    winFpSpread.Sheets[13].Cells[Rs + iRow - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = string.Format("ROUND($K$29*L{0}/100,0)", Rs + iRow);
                }

            }
        }

        /// <summary>
        /// Opaque light gray (alpha 255, RGB 192,192,192).
        /// </summary>
        private static Color lockCellBackColor = System.Drawing.Color.FromArgb(((byte)(255)), ((byte)(192)), ((byte)(192)), ((byte)(192)));
        /// <summary>
        /// All four channels are zero, so this color is fully transparent.
        /// </summary>
        private static Color editableCellBackColor = System.Drawing.Color.FromArgb(((byte)(0)), ((byte)(0)), ((byte)(0)), ((byte)(0)));
    }
}
