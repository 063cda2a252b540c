/*
 * Drives the input grid of a three-sheet declaration: sheet 1 holds row tables, sheet 2 holds rows
 * matched against them, and sheet 0 receives totals. An edit on sheet 1 first computes that row's
 * tax amounts in the grid from a revenue column and a group code. The row is then written back to
 * the model, tinhTong_Pl01_1 recomputes group totals into static cells of sheet 1, and tinhTk
 * copies them into sheet 0. The same chain runs after an Excel import, and isValidDuLieuTK reruns
 * tinhTk before checking rows and colouring tabs. Paging lives in the static
 * GeneralFunctions._page and _pageSize, which every redraw of sheet 1 shares, and the dataChange
 * flag tells a switch to sheet 0 whether totals need copying again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Linq;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Drawing;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Apart from path strings and group codes, its only changing state is dataChange; each method
    /// reads and writes the grid and the HTKKCMCToKhaiInfo model it is given.
    /// </summary>
    public class EcommerceForeignSupplierForm
    {
        #region declare
        private string path_I_sum_HH_ct4_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuNCCNN/ct09";
        private string path_I_sum_HH_ct5_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueGTGTNCCNN/ct09";
        private string path_I_sum_HH_ct6_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueTNCNNCCNN/ct09";
        private string path_I_sum_HH_ct7_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/TongSoThueDaKhauTruNCCNN/ct09";

        private string path_I_sum_DV_ct4_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuNCCNN/ct10";
        private string path_I_sum_DV_ct5_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueGTGTNCCNN/ct10";
        private string path_I_sum_DV_ct6_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueTNCNNCCNN/ct10";
        private string path_I_sum_DV_ct7_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/TongSoThueDaKhauTruNCCNN/ct10";

        private string path_I_sum_VT_ct4_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuNCCNN/ct11";
        private string path_I_sum_VT_ct5_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueGTGTNCCNN/ct11";
        private string path_I_sum_VT_ct6_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueTNCNNCCNN/ct11";
        private string path_I_sum_VT_ct7_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/TongSoThueDaKhauTruNCCNN/ct11";

        private string path_I_sum_KHAC_ct4_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuNCCNN/ct12";
        private string path_I_sum_KHAC_ct5_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueGTGTNCCNN/ct12";
        private string path_I_sum_KHAC_ct6_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueTNCNNCCNN/ct12";
        private string path_I_sum_KHAC_ct7_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/TongSoThueDaKhauTruNCCNN/ct12";


        private string path_II_sum_HH_ct4_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuHKD/ct16";
        private string path_II_sum_HH_ct5_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueGTGTHKD/ct16";
        private string path_II_sum_HH_ct6_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueTNCNHKD/ct16";
        private string path_II_sum_HH_ct7_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/TongSoThueDaKhauTruHKD/ct16";

        private string path_II_sum_DV_ct4_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuHKD/ct17";
        private string path_II_sum_DV_ct5_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueGTGTHKD/ct17";
        private string path_II_sum_DV_ct6_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueTNCNHKD/ct17";
        private string path_II_sum_DV_ct7_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/TongSoThueDaKhauTruHKD/ct17";

        private string path_II_sum_VT_ct4_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuHKD/ct18";
        private string path_II_sum_VT_ct5_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueGTGTHKD/ct18";
        private string path_II_sum_VT_ct6_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueTNCNHKD/ct18";
        private string path_II_sum_VT_ct7_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/TongSoThueDaKhauTruHKD/ct18";

        private string path_II_sum_KHAC_ct4_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuHKD/ct19";
        private string path_II_sum_KHAC_ct5_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueGTGTHKD/ct19";
        private string path_II_sum_KHAC_ct6_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueTNCNHKD/ct19";
        private string path_II_sum_KHAC_ct7_tk = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/TongSoThueDaKhauTruHKD/ct19";



        /// <summary>
        /// Relative cell paths inside a row of sheet 1 table 0; methods turn them into positions at
        /// run time by matching the cell info Path, rather than hard-coding columns.
        /// </summary>
        private string pl01_1_table1_pathCt2 = "ct02";
        private string pl01_1_table1_pathCt3 = "ct03";
        private string pl01_1_table1_pathCt4 = "ct04";
        private string pl01_1_table1_pathCt5 = "ct05";
        private string pl01_1_table1_pathCt6 = "ct06";
        private string pl01_1_table1_pathCt7Ma = "ct07_ma";
        private string pl01_1_table1_pathCt7Ten = "ct07_ten";
        private string pl01_1_table1_pathCt8 = "ct08";
        private string pl01_1_table1_pathCt9 = "ct09";
        private string pl01_1_table1_pathCt10 = "ct10";
        private string pl01_1_table1_pathCt11 = "ct11";


        private string pl01_1_table1_sum_HH_8 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongHangHoa/ct12";
        private string pl01_1_table1_sum_HH_9 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongHangHoa/ct13";
        private string pl01_1_table1_sum_HH_10 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongHangHoa/ct14";
        private string pl01_1_table1_sum_HH_11 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongHangHoa/ct15";

        private string pl01_1_table1_sum_DV_8 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongDichVu/ct12";
        private string pl01_1_table1_sum_DV_9 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongDichVu/ct13";
        private string pl01_1_table1_sum_DV_10 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongDichVu/ct14";
        private string pl01_1_table1_sum_DV_11 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongDichVu/ct15";

        private string pl01_1_table1_sum_VT_8 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongVanTai/ct12";
        private string pl01_1_table1_sum_VT_9 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongVanTai/ct13";
        private string pl01_1_table1_sum_VT_10 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongVanTai/ct14";
        private string pl01_1_table1_sum_VT_11 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongVanTai/ct15";

        private string pl01_1_table1_sum_KHAC_8 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongKinhDoanhKhac/ct12";
        private string pl01_1_table1_sum_KHAC_9 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongKinhDoanhKhac/ct13";
        private string pl01_1_table1_sum_KHAC_10 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongKinhDoanhKhac/ct14";
        private string pl01_1_table1_sum_KHAC_11 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongKinhDoanhKhac/ct15";



        /// <summary>
        /// Relative cell paths inside rows of the tables after table 0. ct08_ma holds the group
        /// code used for rates and totals, ct07 is read as a boolean that switches the ct11 rates,
        /// and ct13 receives the "true" or "false" match flag from TinhSoThueDuocGiam.
        /// </summary>
        private string pl01_1_table2_pathCt2 = "ct02";
        private string pl01_1_table2_pathCt3 = "ct03";
        private string pl01_1_table2_pathCt4 = "ct04";
        private string pl01_1_table2_pathCt5 = "ct05";
        private string pl01_1_table2_pathCt6 = "ct06";
        private string pl01_1_table2_pathCt7 = "ct07";
        private string pl01_1_table2_pathCt8_ten = "ct08_ten";
        private string pl01_1_table2_pathCt8_ma = "ct08_ma";
        private string pl01_1_table2_pathCt9 = "ct09";
        private string pl01_1_table2_pathCt10 = "ct10";
        private string pl01_1_table2_pathCt11 = "ct11";
        private string pl01_1_table2_pathCt12 = "ct12";
        private string pl01_1_table2_pathCt13 = "ct13";

        /// <summary>
        /// Static cells for the section II totals: suffixes 9 to 12 name the summed row column,
        /// stored under nodes ct13 to ct16 of the HoKinhDoanh group nodes.
        /// </summary>
        private string pl01_1_table2_sum_HH_9 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongHangHoa/ct13";
        private string pl01_1_table2_sum_HH_10 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongHangHoa/ct14";
        private string pl01_1_table2_sum_HH_11 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongHangHoa/ct15";
        private string pl01_1_table2_sum_HH_12 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongHangHoa/ct16";

        private string pl01_1_table2_sum_DV_9 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongDichVu/ct13";
        private string pl01_1_table2_sum_DV_10 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongDichVu/ct14";
        private string pl01_1_table2_sum_DV_11 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongDichVu/ct15";
        private string pl01_1_table2_sum_DV_12 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongDichVu/ct16";

        private string pl01_1_table2_sum_VT_9 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongVanTai/ct13";
        private string pl01_1_table2_sum_VT_10 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongVanTai/ct14";
        private string pl01_1_table2_sum_VT_11 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongVanTai/ct15";
        private string pl01_1_table2_sum_VT_12 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongVanTai/ct16";

        private string pl01_1_table2_sum_KHAC_9 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongKinhDoanhKhac/ct13";
        private string pl01_1_table2_sum_KHAC_10 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongKinhDoanhKhac/ct14";
        private string pl01_1_table2_sum_KHAC_11 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongKinhDoanhKhac/ct15";
        private string pl01_1_table2_sum_KHAC_12 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongKinhDoanhKhac/ct16";



        /// <summary>
        /// Paths in sheet 2 table 0 used by TinhSoThueDuocGiam: ct08 and ct09_ma form the match key
        /// against a sheet 1 row's ct06 and ct08_ma, and ct11 is the amount subtracted.
        /// </summary>
        private string pl01_2_pathCt08 = "ct08";
        private string pl01_2_pathCt09Ma = "ct09_ma";
        private string pl01_2_pathCt11 = "ct11";

        private int colMaHangHoa = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AD");
        private string pl01_1_nameColEnd = "AK";

        /// <summary>
        /// Set by edits and imports and cleared only by isValidDuLieuTK; SheetTabChange_0 reads it
        /// to decide whether the sheet 0 totals must be copied again.
        /// </summary>
        private bool dataChange = false;

        /// <summary>
        /// Group codes compared as strings against the ct07_ma or ct08_ma cell; they pick the rate
        /// in the Tinh* methods and the rows counted in each total. Any other code falls into the
        /// last branch of each rate chain, which uses the same rate as MA_NHOM_NGANH_MA_DICH_VU,
        /// but only exact matches are counted in the totals, so a row with any other code enters no
        /// total.
        /// </summary>
        private string MA_NHOM_NGANH_MA_HANG_HOA = "12";
        private string MA_NHOM_NGANH_MA_DICH_VU = "13";
        private string MA_NHOM_NGANH_MA_VAN_TAI = "14";
        private string MA_NHOM_NGANH_MA_KHAC = "15";
        #endregion declare


        #region pl01_1
        #region autobind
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

        /// <summary>
        /// Prepares sheet 1 for first display: puts the grid in Normal operation mode, rewinds the
        /// shared page index to 0 and draws that page.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                sView.OperationMode = OperationMode.Normal;

                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tbInfo = sInfo.Tables[0];
                int sheetIndex = 1;

                // Reset because _page is static state shared by every redraw and may still point
                // at a later page from before.
                GeneralFunctions._page = 0;
                GeneralFunctions.ShowSheetTablePage(winFpSpread, sheetIndex, sInfo, GeneralFunctions._page);


            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        #endregion autobind

        #region cellchange + buttonClick
        /// <summary>
        /// Reacts to edits on sheet 0: when the edited column is U, copies the same row's AR value
        /// into Y and its AS value into AC. iRow and iCol arrive 1-based, which is why iCol is
        /// compared to ColumnLettersToIndex results directly and both are reduced by one when
        /// indexing Cells.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView_0 = winFpSpread.Sheets[0];
                int colCCCD = HTKKFile.ColumnLettersToIndex("U");
                int colTen = HTKKFile.ColumnLettersToIndex("Y");
                int colMaSoThue = HTKKFile.ColumnLettersToIndex("AR");
                int colCCCDSView = HTKKFile.ColumnLettersToIndex("AC");
                int colMsThueSView = HTKKFile.ColumnLettersToIndex("AS");
                if (iCol == colCCCD)
                {
                    sView_0.Cells[(int)(iRow - 1), colTen - 1].Value = sView_0.Cells[(int)(iRow - 1), colMaSoThue - 1].Value;
                    sView_0.Cells[(int)(iRow - 1), colCCCDSView - 1].Value = sView_0.Cells[(int)(iRow - 1), colMsThueSView - 1].Value;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        
        /// <summary>
        /// Handles edits on sheet 1: works out which table owns the edited row and recomputes that
        /// row's tax columns in the grid. It then writes the row back to the model, rebuilds the
        /// totals on sheet 1 and sheet 0, and redraws the page with its error marks.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Set before the F5/F6 early return, so even those keystrokes leave sheet 0 marked
                // for copying on the next switch to tab 0.
                dataChange = true;
                if (GeneralFunctions.KEY_PRESS == Keys.F5 || GeneralFunctions.KEY_PRESS == Keys.F6)
                    return;

                int sheetIndex_1 = 1;
                HTKKCMCSheetInfo sInfo_Pl01_1 = ToKhaiInfo.SheetInfos[sheetIndex_1];
                SheetView sView_Pl01_1 = winFpSpread.Sheets[sheetIndex_1];
                HTKKCMCTableInfo tbInfo_1 = sInfo_Pl01_1.Tables[0];
                HTKKCMCTableInfo tbInfo_2 = sInfo_Pl01_1.Tables[1];

                // Column positions here are the 1-based template ColIndex values, the same
                // numbering as iCol. Find returns null for a missing path; the resulting exception
                // is caught and logged below, abandoning the rest of the edit handling.
                int colPL01_1_Table1_Ct7_Ma = tbInfo_1.RowsInfo.Cells.Find(x => x.Path == pl01_1_table1_pathCt7Ten).CellTemplate.ColIndex;
                int colPL01_1_Table1_Ct8 = tbInfo_1.RowsInfo.Cells.Find(x => x.Path == pl01_1_table1_pathCt8).CellTemplate.ColIndex;
                int colPL01_1_Table1_Ct9 = tbInfo_1.RowsInfo.Cells.Find(x => x.Path == pl01_1_table1_pathCt9).CellTemplate.ColIndex;
                int colPL01_1_Table1_Ct10 = tbInfo_1.RowsInfo.Cells.Find(x => x.Path == pl01_1_table1_pathCt10).CellTemplate.ColIndex;
                int colPL01_1_Table1_Ct11 = tbInfo_1.RowsInfo.Cells.Find(x => x.Path == pl01_1_table1_pathCt11).CellTemplate.ColIndex;

                int colPL01_1_Table2_Ma = tbInfo_2.RowsInfo.Cells.Find(x => x.Path == pl01_1_table2_pathCt8_ten).CellTemplate.ColIndex;
                int colPL01_1_Table2_Ct09 = tbInfo_2.RowsInfo.Cells.Find(x => x.Path == pl01_1_table2_pathCt9).CellTemplate.ColIndex;
                int colPL01_1_Table2_Ct10 = tbInfo_2.RowsInfo.Cells.Find(x => x.Path == pl01_1_table2_pathCt10).CellTemplate.ColIndex;
                int colPL01_1_Table2_Ct11 = tbInfo_2.RowsInfo.Cells.Find(x => x.Path == pl01_1_table2_pathCt11).CellTemplate.ColIndex;
                int colPL01_1_Table2_Ct12 = tbInfo_2.RowsInfo.Cells.Find(x => x.Path == pl01_1_table2_pathCt12).CellTemplate.ColIndex;

                HTKKCMCTableInfo tb_Info = null;

                // The page size is computed once and cached in static state, and it is needed
                // before the row arithmetic below.
                if (GeneralFunctions._pageSize == 0)
                    GeneralFunctions._pageSize = GeneralFunctions.tinhPageSize_Large(sInfo_Pl01_1, "X6");

                // Converts the on-screen row to a row number across all pages: page 2 with a page
                // size of 50 and iRow 7 gives 2 * 50 + 7 = 107. timBangBatDauSView maps that
                // number to the owning table, and a negative result is treated as no owning table.
                int numDongPageSview = GeneralFunctions._page * GeneralFunctions._pageSize + (int)iRow;
                int indexOfTableBelong = GeneralFunctions.timBangBatDauSView(sInfo_Pl01_1, numDongPageSview);
                if(indexOfTableBelong >= 0)
                    tb_Info = sInfo_Pl01_1.Tables[indexOfTableBelong];

                // With no owning table the edit changes nothing beyond the dataChange flag set
                // above.
                if (tb_Info == null)
                    return;


                // Table 0: changing the code column or ct08 recomputes ct09 and ct10 of this row.
                // Both calls read the grid, so they see the value just typed.
                if (indexOfTableBelong == 0 && (iCol == colPL01_1_Table1_Ct7_Ma || iCol == colPL01_1_Table1_Ct8))
                {
                    TinhCt9_table1_PL01_1(winFpSpread, ToKhaiInfo, (int)iRow);
                }
                if (indexOfTableBelong == 0 && (iCol == colPL01_1_Table1_Ct7_Ma || iCol == colPL01_1_Table1_Ct8))
                {
                    TinhCt10_table1_PL01_1(winFpSpread, ToKhaiInfo, (int)iRow);
                }

                if (indexOfTableBelong == 0 && iCol >= colPL01_1_Table1_Ct7_Ma)
                {
                    sView_Pl01_1.Cells[(int)iRow - 1, colPL01_1_Table1_Ct11 - 1].Value = Convert.ToDouble(sView_Pl01_1.Cells[(int)iRow - 1, colPL01_1_Table1_Ct9 - 1].Value) +
                        Convert.ToDouble(sView_Pl01_1.Cells[(int)iRow - 1, colPL01_1_Table1_Ct10 - 1].Value);
                }

                // Other tables: changing the ct08_ten column or the revenue column ct09 recomputes
                // ct10 and ct11 in the grid row.
                if (indexOfTableBelong > 0 && (iCol == colPL01_1_Table2_Ma || iCol == colPL01_1_Table2_Ct09))
                {
                    TinhCt10_II_table2_3_PL01_1(winFpSpread, ToKhaiInfo, (int)iRow);
                }

                if (indexOfTableBelong > 0 && (iCol == colPL01_1_Table2_Ma || iCol == colPL01_1_Table2_Ct09))
                {
                    TinhCt11_II_table2_3_PL01_1(winFpSpread, ToKhaiInfo, (int)iRow);
                }

                // Grid row ct12 = ct10 + ct11; for example 10,000 and 5,000 give 15,000.
                if (indexOfTableBelong > 0 && iCol >= colPL01_1_Table2_Ct09)
                {
                    sView_Pl01_1.Cells[(int)iRow - 1, colPL01_1_Table2_Ct12 - 1].Value = Convert.ToDouble(sView_Pl01_1.Cells[(int)iRow - 1, colPL01_1_Table2_Ct10 - 1].Value) +
                        Convert.ToDouble(sView_Pl01_1.Cells[(int)iRow - 1, colPL01_1_Table2_Ct11 - 1].Value);
                }


                // Both calls work over model rows. TinhSoThueDuocGiam subtracts from ct12 in
                // place, so the sum must be rebuilt first, or the reduction would be applied again
                // to an already reduced value.
                if (indexOfTableBelong > 0 && iCol >= colPL01_1_Table2_Ct09)
                {
                    TinhTongSoThueDaKhauTru_PL01_1(ToKhaiInfo);
                    TinhSoThueDuocGiam(ToKhaiInfo);
                }
                // Copies the edited grid row into the model row of the owning table;
                // tinhTong_Pl01_1 below sums model rows, so this must come before the totals.
                GeneralFunctions.UpdateFromSViewToSInfoLarge(sView_Pl01_1, (int)iRow, -1, tb_Info.RowsInfo, sInfo_Pl01_1, indexOfTableBelong);

                // Totals are rebuilt only when the edit lies in the computed part of the row, from
                // the code column rightwards. tinhTk must follow tinhTong_Pl01_1 because it copies
                // the static totals that call produces.
                if ((indexOfTableBelong == 0 && iCol >= colPL01_1_Table1_Ct7_Ma) || (indexOfTableBelong > 0 && iCol >= colPL01_1_Table2_Ma))
                {
                    tinhTong_Pl01_1(winFpSpread, ToKhaiInfo);
                    tinhTk(winFpSpread, ToKhaiInfo);
                }
                // update view
                if (indexOfTableBelong >= 0)
                {
                    // Redraws from the model so the grid shows values written by the model-level
                    // recomputations, then re-applies the error marks.
                    GeneralFunctions.ShowSheetTablePage(winFpSpread, sheetIndex_1, sInfo_Pl01_1, GeneralFunctions._page);
                    GeneralFunctions.showRowsErrorLarge(sView_Pl01_1, sInfo_Pl01_1);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Opens the template workbook when the active cell is row 12, column 1 (FarPoint active
        /// indexes are 0-based); any other active cell does nothing.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                int colButton = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int rowButton = winFpSpread.ActiveSheet.ActiveRowIndex;
                if (rowButton == 12 && colButton == 1)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_01_1_CNKD_NCCNN_TMDT.xlsx");
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same pattern as ButtonClick_1, but for the button at active row 7, column 1, opening a
        /// different workbook.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                int colButton = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int rowButton = winFpSpread.ActiveSheet.ActiveRowIndex;
                if (rowButton == 7 && colButton == 1)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_Giam_Thue_NQ43.xls");
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion cellchange + buttonClick

        #region validate
        /// <summary>
        /// Runs every check for the declaration and returns true only when none of tabs 0 to 2 is
        /// pink after the checks. It clears dataChange, removes the previous big-data error log,
        /// refreshes the sheet 0 totals with tinhTk, then runs Validate_1 and Validate_2, which set
        /// the colours of tabs 1 and 2.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Cleared here, so a later switch to sheet 0 skips the copy until the next edit or
                // import.
                dataChange = false;
                HTKKFile.deleteLogErrorBigData();
                // true: khong loi; false: co loi
                bool valid = true;
                // tinhTk runs first, so sheet 0 shows the totals that match the rows being
                // checked.
                tinhTk(winFpSpread, ToKhaiInfo);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                // Validate_2 runs after Validate_1; each sets only its own tab colour, and the tab
                // test below reads the colours they leave.
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);


                // The result depends on the colours of tabs 0 to 2 at this point. Tabs coloured by
                // the loop below do not change the returned value.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink || winFpSpread.TabStrip[2].BackColor == Color.Pink)
                    valid = false;

                int indexTab; int levelTab;

                // levelWarning comes from the caller, keyed by tab index: 2 forces pink, and 1
                // turns a white tab yellow without downgrading a pink one.
                foreach (var item in levelWarning)
                {
                    indexTab = item.Key;
                    levelTab = item.Value;

                    if (levelTab == 2)
                        winFpSpread.TabStrip[indexTab].BackColor = Color.Pink;
                    else if (levelTab == 1 && winFpSpread.TabStrip[indexTab].BackColor == Color.White)
                        winFpSpread.TabStrip[indexTab].BackColor = Color.Yellow;


                }

                return valid;
            }
            catch (Exception ex)
            {
                // Any exception reports the declaration as invalid.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Checks each data row of sheet 1 table 0 and appends error entries to rows that fail.
        /// Failing rows are then sorted to the front, the view jumps to the page of the first table
        /// with errors and is redrawn, and tab 1 takes the colour of the worst level found.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
             Dictionary<int, int> levelWarning)
        {
            try
            {
                //check sview
                int levelCurrent = 0;
                // Starts from the caller's level for tab 1, so a level 2 passed in keeps the tab
                // pink and sorts rows error-first even when every row passes.
                levelWarning.TryGetValue(1, out levelCurrent);
                // truyen vao paras
                int sheetIndex = 1; // index cua to khai 01/...
                SheetView sView = winFpSpread.Sheets[sheetIndex]; // truyen vao sheet cua to khai 01/...; winFpSpread.Sheets[0] -> sheet dieu khien
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[sheetIndex]; // truyen vao thong tin sheet to khai
                if (sInfo == null)
                    return;

                if (GeneralFunctions._pageSize == 0)
                    GeneralFunctions._pageSize = GeneralFunctions.tinhPageSize_Large(sInfo, "X6");

                // Index of the first table that had errors; -1 means no page jump.
                int indexSheetMin = -1;
                int indexTable = 0;
                foreach (var tb in sInfo.Tables)
                {
                    List<HTKKCMCTableCellInfo> cells = tb.RowsInfo.Cells;
                    string sectionName;
                    // The section label only feeds LogErrorBigData.
                    switch (indexTable)
                    {
                        case 0:
                            sectionName = "Mục I";
                            break;
                        case 1:
                            sectionName = "Mục II.1";
                            break;
                        case 2:
                            sectionName = "Mục II.2";
                            break;
                        default:
                            sectionName = "";
                            break;
                    }

                    // Only table 0 is checked field by field; the other tables go straight to the
                    // sorting step below.
                    if (indexTable == 0)
                    {
                        // FindIndex gives positions in the row's value list, not grid columns;
                        // grid columns come from CellTemplate.ColIndex when an error is recorded.
                        int colCt2_PL01_1 = cells.FindIndex(x => x.Path == pl01_1_table1_pathCt2);
                        int colCt3_PL01_1 = cells.FindIndex(x => x.Path == pl01_1_table1_pathCt3);
                        int colCt4_PL01_1 = cells.FindIndex(x => x.Path == pl01_1_table1_pathCt4);
                        int colCt5_PL01_1 = cells.FindIndex(x => x.Path == pl01_1_table1_pathCt5);
                        int colCt6_PL01_1 = cells.FindIndex(x => x.Path == pl01_1_table1_pathCt6);

                        int colCt7_Ma_PL01_1 = cells.FindIndex(x => x.Path == pl01_1_table1_pathCt7Ma);
                        int colCt7_Ten_PL01_1 = cells.FindIndex(x => x.Path == pl01_1_table1_pathCt7Ten);
                        int colCt8_PL01_1 = cells.FindIndex(x => x.Path == pl01_1_table1_pathCt8);
                        int colCt9_PL01_1 = cells.FindIndex(x => x.Path == pl01_1_table1_pathCt9);
                        int colCt10_PL01_1 = cells.FindIndex(x => x.Path == pl01_1_table1_pathCt10);
                        int colCt11_PL01_1 = cells.FindIndex(x => x.Path == pl01_1_table1_pathCt11);

                        StringBuilder templateMessage = new StringBuilder();

                        // Message texts are read through HTKKFile.GetMessage from the sheet, using
                        // the given ids.
                        string messageRequiredCell = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_12"));
                        string messageIDCard = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                        string messageErrorCell = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_14"));

                        int _startRow = tb.Location.DataLocationTemplateRowStart;
                        for (int j = 0; j < tb.RowsValues.Count; j++)
                        {
                            var values = tb.RowsValues;
                            var rows = values[j];
                            // Cuts each row back to the table's cell count, dropping error entries
                            // appended by an earlier run. Repeated validation therefore does not
                            // pile up stale errors, and the sort below inspects fresh ones.
                            rows.RowValue = rows.RowValue.GetRange(0, cells.Count);
                            var vl = rows.RowValue.Take(tb.RowsInfo.Cells.Count).ToList();
                            // Rows that checkHaveNewDataOfTable rejects are skipped and get no
                            // error entries.
                            if (!GeneralFunctions.checkHaveNewDataOfTable(tb.RowsInfo, rows.RowValue))
                                continue;


                            // PL01-1
                            string valueCtNumber1 = values[j].RowValue[colCt2_PL01_1];
                            // Each failed check appends four entries after the cell values: the
                            // marker "error", the 1-based grid column, the message and the level
                            // "2". A row failing two checks gets eight entries, and the sort below
                            // looks only at the first group.
                            if (string.IsNullOrEmpty(valueCtNumber1))
                            {
                                rows.RowValue.Add("error");
                                rows.RowValue.Add(cells[colCt2_PL01_1].CellTemplate.ColIndex.ToString());
                                string messageCt1_PL01_1 = "ct02 " + messageRequiredCell;
                                rows.RowValue.Add(messageCt1_PL01_1);
                                levelCurrent = 2;
                                rows.RowValue.Add(levelCurrent.ToString());

                                // rows.RowValue[0] identifies the row in the big-data error log.
                                GeneralFunctions.LogErrorBigData(sView.SheetName, sectionName, messageCt1_PL01_1, rows.RowValue[0]);
                            }
                            string valueCt3_PL01_1 = values[j].RowValue[colCt3_PL01_1];
                            if (string.IsNullOrEmpty(valueCt3_PL01_1))
                            {
                                rows.RowValue.Add("error");
                                rows.RowValue.Add(cells[colCt3_PL01_1].CellTemplate.ColIndex.ToString());
                                string messageCt3_PL01_1 = "ct03 " + messageRequiredCell;
                                rows.RowValue.Add(messageCt3_PL01_1);
                                levelCurrent = 2;
                                rows.RowValue.Add(levelCurrent.ToString());

                                GeneralFunctions.LogErrorBigData(sView.SheetName, sectionName, messageCt3_PL01_1, rows.RowValue[0]);
                            }

                            string valueCt4_PL01_1 = values[j].RowValue[colCt4_PL01_1];
                            if (string.IsNullOrEmpty(valueCt4_PL01_1))
                            {
                                rows.RowValue.Add("error");
                                rows.RowValue.Add(cells[colCt4_PL01_1].CellTemplate.ColIndex.ToString());
                                string messageCt4_PL01_1 = "ct04 " + messageRequiredCell;
                                rows.RowValue.Add(messageCt4_PL01_1);
                                levelCurrent = 2;
                                rows.RowValue.Add(levelCurrent.ToString());

                                GeneralFunctions.LogErrorBigData(sView.SheetName, sectionName, messageCt4_PL01_1, rows.RowValue[0]);
                            }
                            string valueCt5_PL01_1 = values[j].RowValue[colCt5_PL01_1];
                            if (string.IsNullOrEmpty(valueCt5_PL01_1))
                            {
                                rows.RowValue.Add("error");
                                rows.RowValue.Add(cells[colCt5_PL01_1].CellTemplate.ColIndex.ToString());
                                string messageCt5_PL01_1 = "ct05 " + messageRequiredCell;
                                rows.RowValue.Add(messageCt5_PL01_1);
                                levelCurrent = 2;
                                rows.RowValue.Add(levelCurrent.ToString());

                                GeneralFunctions.LogErrorBigData(sView.SheetName, sectionName, messageCt5_PL01_1, rows.RowValue[0]);
                            }
                            // ct08 fails only on the exact text "0"; an empty ct08 passes this
                            // check.
                            string valueCt8_PL01_1 = values[j].RowValue[colCt8_PL01_1];
                            if (valueCt8_PL01_1 == "0")
                            {
                                rows.RowValue.Add("error");
                                rows.RowValue.Add(cells[colCt8_PL01_1].CellTemplate.ColIndex.ToString());
                                string messageCt8_PL01_1 = "ct08 " + messageRequiredCell;
                                rows.RowValue.Add(messageCt8_PL01_1);
                                levelCurrent = 2;
                                rows.RowValue.Add(levelCurrent.ToString());

                                GeneralFunctions.LogErrorBigData(sView.SheetName, sectionName, messageCt8_PL01_1, rows.RowValue[0]);
                            }
                            // The presence check is on ct07_ma, but the error is placed on the
                            // ct07_ten column.
                            string valueCt17Ma_PL01_1 = values[j].RowValue[colCt7_Ma_PL01_1];
                            if (string.IsNullOrEmpty(valueCt17Ma_PL01_1))
                            {
                                rows.RowValue.Add("error");
                                rows.RowValue.Add(cells[colCt7_Ten_PL01_1].CellTemplate.ColIndex.ToString());
                                string messageCt9_PL01_1 = "ct07 " + messageRequiredCell;
                                rows.RowValue.Add(messageCt9_PL01_1);
                                levelCurrent = 2;
                                rows.RowValue.Add(levelCurrent.ToString());

                                GeneralFunctions.LogErrorBigData(sView.SheetName, sectionName, messageCt9_PL01_1, rows.RowValue[0]);
                            }

                            // ct06 is optional; only a non-empty value is run through
                            // ValidateBase.CheckMaSoThueCCCD.
                            string valueCtMaSoThue_PL01_1 = values[j].RowValue[colCt6_PL01_1];
                            if (!string.IsNullOrEmpty(valueCtMaSoThue_PL01_1) && !ValidateBase.CheckMaSoThueCCCD(valueCtMaSoThue_PL01_1))
                            {
                                rows.RowValue.Add("error");
                                rows.RowValue.Add(cells[colCt6_PL01_1].CellTemplate.ColIndex.ToString());
                                string messageCtMaSoThue_PL01_1 = "ct06 " + messageIDCard;
                                rows.RowValue.Add(messageCtMaSoThue_PL01_1);
                                levelCurrent = 2;
                                rows.RowValue.Add(levelCurrent.ToString());

                                GeneralFunctions.LogErrorBigData(sView.SheetName, sectionName, messageCtMaSoThue_PL01_1, rows.RowValue[0]);
                            }
                        }
                    }

                    // OrderByDescending on a bool is stable, so rows whose first appended group is
                    // a level 2 error move to the front while keeping their relative order.
                    // levelCurrent is not reset per table, so once it is 2 every later table is
                    // sorted this way too. Otherwise rows return to the integer order of their
                    // first value, which must parse with int.Parse, or the method ends in the
                    // catch without colouring tab 1.
                    if (levelCurrent == 2)
                    {
                        tb.RowsValues = tb.RowsValues.OrderByDescending(x => x.RowValue.Count > cells.Count && x.RowValue[cells.Count] == "error" && x.RowValue[cells.Count + 3] == 2.ToString()).ToList();
                        if (indexSheetMin < 0)
                        {
                            indexSheetMin = indexTable;
                        }
                    }
                    else
                        tb.RowsValues = tb.RowsValues.OrderBy(x => int.Parse(x.RowValue[0])).ToList();

                    indexTable++;
                }

                // tinh page active when co loi; chuyen sang tinh theo startRow
                if (indexSheetMin >= 0)
                {
                    int rowStartIndex = sInfo.Tables[indexSheetMin].Location.DataLocationTemplateRowStart;
                    // Jumps to the page holding the first table with errors. For example, a start
                    // row of 60 with a page size of 50 gives Math.Ceiling(1.2) - 1 = 1.
                    GeneralFunctions._page = (int)Math.Ceiling(rowStartIndex / (decimal)GeneralFunctions._pageSize) - 1;
                }

                // Redraws the page chosen above, or the current page when there were no errors.
                GeneralFunctions.ShowSheetTablePage(winFpSpread, sheetIndex, sInfo, GeneralFunctions._page);
                if (indexSheetMin >= 0)
                    GeneralFunctions.showRowsErrorLarge(sView, sInfo);

                // The tab colour follows the final level: 2 pink, 1 yellow, otherwise white.
                if (levelCurrent == 2)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (levelCurrent == 1)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks each row of sheet 2 table 0: a non-empty value in position 2 must equal the ct06
        /// value of at least one row in some table of sheet 1. Otherwise column E of that row is
        /// marked pink with message E_18, and tab 2 turns pink.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
           Dictionary<int, int> levelWarning)
        {
            try
            {
                //check sview
                int sheetIndex_2 = 2;// truyen vao paras
                // With no sheet 2 model there is nothing to check, and tab 2 keeps its colour.
                if (ToKhaiInfo.SheetInfos[sheetIndex_2] == null)
                    return;
                SheetView sView_2 = winFpSpread.Sheets[sheetIndex_2]; // truyen vao sheet cua to khai 01/...
                HTKKCMCSheetInfo sInfo_2 = ToKhaiInfo.SheetInfos[sheetIndex_2]; // truyen vao thong tin sheet to khai
                int levelCurrent_2 = 0;
                // Starts from the caller's level for tab 2, so a level of 1 or 2 passed in sets
                // the tab colour even when all rows match.
                levelWarning.TryGetValue(sheetIndex_2, out levelCurrent_2);

                string messageMst_2 = HTKKFile.GetMessage(sView_2, GeneralFunctions.ArrayCellId("E_18"));
                // The column from ColumnLettersToIndex is reduced by one to index the grid, as
                // elsewhere in this class.
                int colShowErr = HTKKFile.ColumnLettersToIndex("E") - 1;
                HTKKCMCTableInfo tbInfo_1 = ToKhaiInfo.SheetInfos[sheetIndex_2].Tables[0];
                int row_startIndex_2 = tbInfo_1.Location.DataLocationTemplateRowStart;

                // Clears old marks on every row first, so a row fixed since the last run loses its
                // pink mark. Row positions are the 1-based template start row plus i, minus one.
                for (int i = 0; i < tbInfo_1.RowsValues.Count; i++)
                {
                    HTKKFile.RemoveValidate(sView_2, row_startIndex_2 + i - 1, colShowErr, false);
                }

                for (int i = 0; i < tbInfo_1.RowsValues.Count; i++)
                {
                    // Empty values are skipped, so those rows are never flagged.
                    string valueMst = tbInfo_1.RowsValues[i].RowValue[2];
                    if (string.IsNullOrEmpty(valueMst))
                        continue;

                    int countMst = 0;
                    // Each sheet 1 table is searched by its ct06 column; the count only needs to
                    // be nonzero, so a match in any one table is enough.
                    foreach (var tb in ToKhaiInfo.SheetInfos[1].Tables)
                    {
                        int indexCt6_PL01_1 = GeneralFunctions.GetIndexColFromPath_Dinamic(tb, pl01_1_table2_pathCt6);

                        HTKKCMCRowValue row_PL01_1 = tb.RowsValues.Find(x => x.RowValue[indexCt6_PL01_1] == valueMst);
                        if (row_PL01_1 != null)
                            countMst++;
                    }

                    if (countMst == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView_2, row_startIndex_2 + i - 1, colShowErr, messageMst_2, 0);
                        levelCurrent_2 = 2;
                        continue;
                    }
                }

                // The tab colour reflects the final level: 2 pink, 1 yellow, otherwise white.
                if (levelCurrent_2 == 2)
                    winFpSpread.TabStrip[sheetIndex_2].BackColor = Color.Pink;
                else if (levelCurrent_2 == 1)
                    winFpSpread.TabStrip[sheetIndex_2].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[sheetIndex_2].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        #endregion validate

        #region updateView, resetInput
        /// <summary>
        /// Recomputes after an Excel import into sheet 1 or sheet 2, in the same order as an edit:
        /// row sums, reductions from sheet 2, totals on sheet 1, then sheet 0.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int sheetIndex = winFpSpread.ActiveSheetIndex;
                // An import into sheet 1 replaces its rows, so the view goes back to page 0, and
                // formula recalculation is held off until the redraw is done.
                if (sheetIndex == 1)
                {
                    dataChange = true;
                    winFpSpread.SuspendLayout();
                    //Locking the auto-calculation of Formulas
                    winFpSpread.ActiveSheet.AutoCalculation = false;
                    HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                    SheetView sView = winFpSpread.ActiveSheet;

                    GeneralFunctions._page = 0;
                    TinhTongSoThueDaKhauTru_PL01_1(ToKhaiInfo);
                    TinhSoThueDuocGiam(ToKhaiInfo);
                    tinhTong_Pl01_1(winFpSpread, ToKhaiInfo);
                    tinhTk(winFpSpread, ToKhaiInfo);

                    GeneralFunctions.ShowSheetTablePage(winFpSpread, sheetIndex, sInfo, GeneralFunctions._page);
                }

                // Sheet 2 feeds the reductions on sheet 1, so an import there redoes the whole
                // chain and redraws sheet 1 at its current page.
                if (sheetIndex == 2)
                {
                    dataChange = true;
                    TinhTongSoThueDaKhauTru_PL01_1(ToKhaiInfo);
                    TinhSoThueDuocGiam(ToKhaiInfo);
                    tinhTong_Pl01_1(winFpSpread, ToKhaiInfo);
                    tinhTk(winFpSpread, ToKhaiInfo);

                    GeneralFunctions.ShowSheetTablePage(winFpSpread, 1, ToKhaiInfo.SheetInfos[1], GeneralFunctions._page);
                }

                // Runs for any active sheet, re-enabling recalculation on whichever sheet is
                // active.
                winFpSpread.ActiveSheet.AutoCalculation = true;
                winFpSpread.ResumeLayout();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// After an XML import this only redraws sheet 1 from page 0; no row or total recomputation
        /// happens here.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                dataChange = true;
                winFpSpread.SuspendLayout();
                //Locking the auto-calculation of Formulas
                winFpSpread.ActiveSheet.AutoCalculation = false;
                int sheetIndex = 1;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[sheetIndex];


                GeneralFunctions._page = 0;
                GeneralFunctions.ShowSheetTablePage(winFpSpread, sheetIndex, sInfo, GeneralFunctions._page);
                winFpSpread.ActiveSheet.AutoCalculation = true;

                winFpSpread.ResumeLayout();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Draws the requested page of sheet 1 and re-applies error marks for it; the page argument
        /// is passed on as is and is not stored in _page.
        /// </summary>
        public void UpadatePage_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int page)
        {
            try
            {
                // truyen vao paras
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1]; // truyen vao thong tin sheet to khai
                HTKKCMCTableInfo tbInfo = sInfo.Tables[0];


                int sheetIndexOfFpSpread = 1;
                GeneralFunctions.ShowSheetTablePage(winFpSpread, sheetIndexOfFpSpread, sInfo, page);

                GeneralFunctions.showRowsErrorLarge(winFpSpread.Sheets[sheetIndexOfFpSpread], sInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Redraws the current page of sheet 1 and always returns true. Unlike the other handlers
        /// it has no catch, so a redraw failure reaches the caller.
        /// </summary>
        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            GeneralFunctions.ShowSheetTablePage(winFpSpread, 1, ToKhaiInfo.SheetInfos[1], GeneralFunctions._page);
            return true;
        }



        /// <summary>
        /// Rebuilds the 32 total cells of sheet 1 from the model rows: 16 from table 0 keyed by
        /// ct07_ma and 16 from the other tables keyed by ct08_ma, four columns for each of the four
        /// group codes. It then redraws the page so the totals show.
        /// </summary>
        public void tinhTong_Pl01_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                int sheetIndex_pl01_1 = 1;
                HTKKCMCSheetInfo sInfo_pl01_1 = ToKhaiInfo.SheetInfos[sheetIndex_pl01_1];

                // tinh bang1 HH:
                tong1LoaiTrongBang1(sInfo_pl01_1, tableIndex: 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_HANG_HOA, pl01_1_table1_pathCt8, pl01_1_table1_sum_HH_8);
                tong1LoaiTrongBang1(sInfo_pl01_1, tableIndex: 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_HANG_HOA, pl01_1_table1_pathCt9, pl01_1_table1_sum_HH_9);
                tong1LoaiTrongBang1(sInfo_pl01_1, tableIndex: 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_HANG_HOA, pl01_1_table1_pathCt10, pl01_1_table1_sum_HH_10);
                tong1LoaiTrongBang1(sInfo_pl01_1, tableIndex: 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_HANG_HOA, pl01_1_table1_pathCt11, pl01_1_table1_sum_HH_11);

                // tinh bang1 DV
                tong1LoaiTrongBang1(sInfo_pl01_1, tableIndex: 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_DICH_VU, pl01_1_table1_pathCt8, pl01_1_table1_sum_DV_8);
                tong1LoaiTrongBang1(sInfo_pl01_1, tableIndex: 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_DICH_VU, pl01_1_table1_pathCt9, pl01_1_table1_sum_DV_9);
                tong1LoaiTrongBang1(sInfo_pl01_1, tableIndex: 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_DICH_VU, pl01_1_table1_pathCt10, pl01_1_table1_sum_DV_10);
                tong1LoaiTrongBang1(sInfo_pl01_1, tableIndex: 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_DICH_VU, pl01_1_table1_pathCt11, pl01_1_table1_sum_DV_11);

                // tinh bang1 VT
                tong1LoaiTrongBang1(sInfo_pl01_1, tableIndex: 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_VAN_TAI, pl01_1_table1_pathCt8, pl01_1_table1_sum_VT_8);
                tong1LoaiTrongBang1(sInfo_pl01_1, tableIndex: 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_VAN_TAI, pl01_1_table1_pathCt9, pl01_1_table1_sum_VT_9);
                tong1LoaiTrongBang1(sInfo_pl01_1, tableIndex: 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_VAN_TAI, pl01_1_table1_pathCt10, pl01_1_table1_sum_VT_10);
                tong1LoaiTrongBang1(sInfo_pl01_1, tableIndex: 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_VAN_TAI, pl01_1_table1_pathCt11, pl01_1_table1_sum_VT_11);

                // tinh bang1 KHAC
                tong1LoaiTrongBang1(sInfo_pl01_1, tableIndex: 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_KHAC, pl01_1_table1_pathCt8, pl01_1_table1_sum_KHAC_8);
                tong1LoaiTrongBang1(sInfo_pl01_1, tableIndex: 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_KHAC, pl01_1_table1_pathCt9, pl01_1_table1_sum_KHAC_9);
                tong1LoaiTrongBang1(sInfo_pl01_1, tableIndex: 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_KHAC, pl01_1_table1_pathCt10, pl01_1_table1_sum_KHAC_10);
                tong1LoaiTrongBang1(sInfo_pl01_1, tableIndex: 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_KHAC, pl01_1_table1_pathCt11, pl01_1_table1_sum_KHAC_11);




                // tinh bang HH
                tong1LoaiTrongBang2_3(sInfo_pl01_1, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_HANG_HOA, pl01_1_table2_pathCt9, pl01_1_table2_sum_HH_9);
                tong1LoaiTrongBang2_3(sInfo_pl01_1, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_HANG_HOA, pl01_1_table2_pathCt10, pl01_1_table2_sum_HH_10);
                tong1LoaiTrongBang2_3(sInfo_pl01_1, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_HANG_HOA, pl01_1_table2_pathCt11, pl01_1_table2_sum_HH_11);
                tong1LoaiTrongBang2_3(sInfo_pl01_1, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_HANG_HOA, pl01_1_table2_pathCt12, pl01_1_table2_sum_HH_12);

                // tinh bang DV
                tong1LoaiTrongBang2_3(sInfo_pl01_1, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_DICH_VU, pl01_1_table2_pathCt9, pl01_1_table2_sum_DV_9);
                tong1LoaiTrongBang2_3(sInfo_pl01_1, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_DICH_VU, pl01_1_table2_pathCt10, pl01_1_table2_sum_DV_10);
                tong1LoaiTrongBang2_3(sInfo_pl01_1, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_DICH_VU, pl01_1_table2_pathCt11, pl01_1_table2_sum_DV_11);
                tong1LoaiTrongBang2_3(sInfo_pl01_1, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_DICH_VU, pl01_1_table2_pathCt12, pl01_1_table2_sum_DV_12);

                // tinh bang VT
                tong1LoaiTrongBang2_3(sInfo_pl01_1, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_VAN_TAI, pl01_1_table2_pathCt9, pl01_1_table2_sum_VT_9);
                tong1LoaiTrongBang2_3(sInfo_pl01_1, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_VAN_TAI, pl01_1_table2_pathCt10, pl01_1_table2_sum_VT_10);
                tong1LoaiTrongBang2_3(sInfo_pl01_1, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_VAN_TAI, pl01_1_table2_pathCt11, pl01_1_table2_sum_VT_11);
                tong1LoaiTrongBang2_3(sInfo_pl01_1, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_VAN_TAI, pl01_1_table2_pathCt12, pl01_1_table2_sum_VT_12);

                // tinh bang KHAC
                tong1LoaiTrongBang2_3(sInfo_pl01_1, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_KHAC, pl01_1_table2_pathCt9, pl01_1_table2_sum_KHAC_9);
                tong1LoaiTrongBang2_3(sInfo_pl01_1, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_KHAC, pl01_1_table2_pathCt10, pl01_1_table2_sum_KHAC_10);
                tong1LoaiTrongBang2_3(sInfo_pl01_1, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_KHAC, pl01_1_table2_pathCt11, pl01_1_table2_sum_KHAC_11);
                tong1LoaiTrongBang2_3(sInfo_pl01_1, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_KHAC, pl01_1_table2_pathCt12, pl01_1_table2_sum_KHAC_12);

                GeneralFunctions.ShowSheetTablePage(winFpSpread, sheetIndex_pl01_1, sInfo_pl01_1, GeneralFunctions._page);


            }
            catch (Exception ex)
            {
                // A failed sum, for example on non-numeric text, stops the remaining sums and
                // leaves the later totals at their old values.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// tong cac dong cua table1 sheet PL01_1
        /// </summary>
        /// <param name="sInfo"></param>
        /// <param name="tableIndex"></param>
        /// <param name="pathMa"></param>
        /// <param name="ma"></param>
        /// <param name="pathNumber"></param>
        /// <param name="pathSum"></param>
        public void tong1LoaiTrongBang1(HTKKCMCSheetInfo sInfo, int tableIndex, string pathMa, string ma, string pathNumber, string pathSum)
        {
            HTKKCMCTableInfo tbInfo = sInfo.Tables[tableIndex];
            int indexCol = tbInfo.RowsInfo.Cells.FindIndex(x => x.Path == pathMa);
            int indexColNumber = tbInfo.RowsInfo.Cells.FindIndex(x => x.Path == pathNumber);
            HTKKCMCCellInfo cellInfo = sInfo.StaticCells.Find(x => x.Path == pathSum);
            double result = 0.0;
            List<HTKKCMCRowValue> rows = tbInfo.RowsValues.FindAll(x => x.RowValue[indexCol] == ma);
            foreach (var row in rows)
            {
                result += Convert.ToDouble(row.RowValue[indexColNumber]);
            }

            // Overwrites the previous total; with no matching rows it stores 0.
            cellInfo.Value = result.ToString();
        }

        /// <summary>
        /// tong cac dong cua table2 va table3 sheet PL01_1
        /// </summary>
        /// <param name="sInfo"></param>
        /// <param name="pathMa"></param>
        /// <param name="ma"></param>
        /// <param name="pathNumber"></param>
        /// <param name="pathSum"></param>
        public void tong1LoaiTrongBang2_3(HTKKCMCSheetInfo sInfo, string pathMa, string ma, string pathNumber, string pathSum)
        {
            // Same sum as tong1LoaiTrongBang1, but accumulated across all tables not named
            // table_1, each with its own column positions, into one static cell. With no such
            // tables or no matches the cell becomes 0.
            double result = 0.0;
            HTKKCMCCellInfo cellInfo = sInfo.StaticCells.Find(x => x.Path == pathSum);
            foreach (var tb in sInfo.Tables)
            {
                // Skipping by name keeps table_1 rows out of the section II totals.
                if (tb.TableName == "table_1") continue;
                int indexCol = tb.RowsInfo.Cells.FindIndex(x => x.Path == pathMa);
                int indexColNumber = tb.RowsInfo.Cells.FindIndex(x => x.Path == pathNumber);
                List<HTKKCMCRowValue> rows = tb.RowsValues.FindAll(x => x.RowValue[indexCol] == ma);
                foreach (var row in rows)
                {
                    result += Convert.ToDouble(row.RowValue[indexColNumber]);
                }
            }

            cellInfo.Value = result.ToString();
        }


        /// <summary>
        /// Copies the sheet 0 totals again when the user moves to tab 0 after a change. dataChange
        /// is not cleared here, so each return to tab 0 repeats the copy until isValidDuLieuTK
        /// runs.
        /// </summary>
        public void SheetTabChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int sheetIndex)
        {
            try
            {
                if (sheetIndex == 0 && dataChange)
                {
                    tinhTk(winFpSpread, ToKhaiInfo);

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Copies the 32 totals already stored in sheet 1's static cells into the matching sheet 0
        /// cells, in both the model and the grid. It does no summing, so tinhTong_Pl01_1 must run
        /// first for the values to be current.
        /// </summary>
        public void tinhTk(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            HTKKCMCSheetInfo sInfo_Pl01_1 = ToKhaiInfo.SheetInfos[1];
            HTKKCMCSheetInfo sInfoTk = ToKhaiInfo.SheetInfos[0];
            SheetView sViewTk = winFpSpread.Sheets[0];
            //// I PLuc_01_1_BK_CNKD_NCCNN_TMDT
            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table1_sum_HH_8, path_I_sum_HH_ct4_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table1_sum_HH_9, path_I_sum_HH_ct5_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table1_sum_HH_10, path_I_sum_HH_ct6_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table1_sum_HH_11, path_I_sum_HH_ct7_tk);

            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table1_sum_DV_8, path_I_sum_DV_ct4_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table1_sum_DV_9, path_I_sum_DV_ct5_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table1_sum_DV_10, path_I_sum_DV_ct6_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table1_sum_DV_11, path_I_sum_DV_ct7_tk);

            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table1_sum_VT_8, path_I_sum_VT_ct4_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table1_sum_VT_9, path_I_sum_VT_ct5_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table1_sum_VT_10, path_I_sum_VT_ct6_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table1_sum_VT_11, path_I_sum_VT_ct7_tk);

            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table1_sum_KHAC_8, path_I_sum_KHAC_ct4_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table1_sum_KHAC_9, path_I_sum_KHAC_ct5_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table1_sum_KHAC_10, path_I_sum_KHAC_ct6_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table1_sum_KHAC_11, path_I_sum_KHAC_ct7_tk);

            //// II PLuc_01_1_BK_CNKD_NCCNN_TMDT
            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table2_sum_HH_9, path_II_sum_HH_ct4_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table2_sum_HH_10, path_II_sum_HH_ct5_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table2_sum_HH_11, path_II_sum_HH_ct6_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table2_sum_HH_12, path_II_sum_HH_ct7_tk);

            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table2_sum_DV_9, path_II_sum_DV_ct4_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table2_sum_DV_10, path_II_sum_DV_ct5_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table2_sum_DV_11, path_II_sum_DV_ct6_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table2_sum_DV_12, path_II_sum_DV_ct7_tk);

            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table2_sum_VT_9, path_II_sum_VT_ct4_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table2_sum_VT_10, path_II_sum_VT_ct5_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table2_sum_VT_11, path_II_sum_VT_ct6_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table2_sum_VT_12, path_II_sum_VT_ct7_tk);

            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table2_sum_KHAC_9, path_II_sum_KHAC_ct4_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table2_sum_KHAC_10, path_II_sum_KHAC_ct5_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table2_sum_KHAC_11, path_II_sum_KHAC_ct6_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfoTk, sViewTk, pl01_1_table2_sum_KHAC_12, path_II_sum_KHAC_ct7_tk);


        }

        /// <summary>
        /// Copies one static value from the sheet 1 model to the sheet 0 model and shows it at the
        /// template position, whose 1-based row and column are shifted to the grid's 0-based
        /// indexes. If either path is missing, Find returns null and the copy throws to the caller.
        /// </summary>
        public void tongPhuLucSangTk(HTKKCMCSheetInfo sInfo_Pl01_1, HTKKCMCSheetInfo sInfoTk, SheetView sViewTk, string pathPhuLuc, string pathTk)
        {
            HTKKCMCCellInfo cell_phuLuc = sInfo_Pl01_1.StaticCells.Find(x => x.Path == pathPhuLuc);
            HTKKCMCCellInfo cell_Tk = sInfoTk.StaticCells.Find(x => x.Path == pathTk);

            cell_Tk.Value = cell_phuLuc.Value;
            sViewTk.Cells[cell_Tk.CellTemplate.RowIndex - 1, cell_Tk.CellTemplate.ColIndex - 1].Value = cell_Tk.Value;
        }


        /// <summary>
        /// Only redraws the current page of sheet 1 from the model; it does not change data itself.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                winFpSpread.SuspendLayout();
                GeneralFunctions.ShowSheetTablePage(winFpSpread, 1, ToKhaiInfo.SheetInfos[1], GeneralFunctions._page);

                winFpSpread.ResumeLayout();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        #endregion updateView, resetInput
        #endregion pl01_1

        #region xml
        /// <summary>
        /// Before export, sets every tenCQTNoiNop node under the given node to a fixed name and
        /// every maCQTNoiNop node to a fixed code. The paths are relative to xmlNode, and with no
        /// matching nodes nothing changes.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                string xpathCQtCapTren = "HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/tenCQTNoiNop";
                XmlNodeList xmlNodeCqtCapTren = xmlNode.SelectNodes(xpathCQtCapTren);
                foreach (XmlNode tenCqtNode in xmlNodeCqtCapTren)
                {
                    tenCqtNode.InnerText = "Chi cục Thuế Thương mại điện tử";
                }
                string xpathCQtQuanLy = "HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/maCQTNoiNop";
                XmlNodeList xmlNodeCqtQuanLy = xmlNode.SelectNodes(xpathCQtQuanLy);
                foreach (XmlNode maCqtNode in xmlNodeCqtQuanLy)
                {
                    maCqtNode.InnerText = "82700";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion xml

        #region TheoNQ43
        /// <summary>
        /// For each row of every sheet 1 table except table_1, finds the first sheet 2 row whose
        /// ct08 equals the row's ct06 and whose ct09_ma equals its ct08_ma. On a match, that row's
        /// ct11 is subtracted from ct12 and ct13 becomes "true"; otherwise ct13 becomes "false".
        /// For example, ct12 700 with a matching ct11 of 150 becomes 550. The subtraction is in
        /// place, so TinhTongSoThueDaKhauTru_PL01_1 must first reset ct12 to ct10 + ct11.
        /// </summary>
        public void TinhSoThueDuocGiam(HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            HTKKCMCSheetInfo pl01_1 = ToKhaiInfo.SheetInfos[1];
            HTKKCMCSheetInfo pl01_2 = ToKhaiInfo.SheetInfos[2];
            HTKKCMCTableInfo pl01_2_Info = pl01_2.Tables[0];

            foreach (var sIfoT in pl01_1.Tables)
            {
                // table_1 rows are left untouched; reductions apply only to the other tables.
                if (sIfoT.TableName == "table_1")
                    continue;


                for (int i = 0; i < sIfoT.RowsValues.Count; i++)
                {
                    HTKKCMCRowValue pl01_1_row = sIfoT.RowsValues[i];
                    int indexCt6_PL01_1 = GeneralFunctions.GetIndexColFromPath_Dinamic(sIfoT, pl01_1_table2_pathCt6);
                    int indexCt8Ma_PL01_1 = GeneralFunctions.GetIndexColFromPath_Dinamic(sIfoT, pl01_1_table2_pathCt8_ma);
                    int indexCt12_PL01_1 = GeneralFunctions.GetIndexColFromPath_Dinamic(sIfoT, pl01_1_table2_pathCt12);
                    int indexCt13_PL01_1 = GeneralFunctions.GetIndexColFromPath_Dinamic(sIfoT, pl01_1_table2_pathCt13);

                    int indexCt08_PL01_2 = GeneralFunctions.GetIndexColFromPath_Dinamic(pl01_2_Info, pl01_2_pathCt08);
                    int indexCt09Ma_PL01_2 = GeneralFunctions.GetIndexColFromPath_Dinamic(pl01_2_Info, pl01_2_pathCt09Ma);
                    int indexCt11_PL01_2 = GeneralFunctions.GetIndexColFromPath_Dinamic(pl01_2_Info, pl01_2_pathCt11);

                    string valueCt6_PL01_1 = pl01_1_row.RowValue[indexCt6_PL01_1];
                    string valueCt8Ma_PL01_1 = pl01_1_row.RowValue[indexCt8Ma_PL01_1];
                    // The comparison is exact string equality, so any difference in text between
                    // the two sheets means no match.
                    HTKKCMCRowValue pl01_2_row = pl01_2_Info.RowsValues.Find(x => x.RowValue[indexCt08_PL01_2] == valueCt6_PL01_1 && x.RowValue[indexCt09Ma_PL01_2] == valueCt8Ma_PL01_1);

                    if (pl01_2_row != null)
                    {
                        // The result is stored back in the model row as text through
                        // Convert.ToString.
                        pl01_1_row.RowValue[indexCt12_PL01_1] = Convert.ToString(Convert.ToDouble(pl01_1_row.RowValue[indexCt12_PL01_1]) - Convert.ToDouble(pl01_2_row.RowValue[indexCt11_PL01_2]));
                        pl01_1_row.RowValue[indexCt13_PL01_1] = "true";
                    }
                    else pl01_1_row.RowValue[indexCt13_PL01_1] = "false";

                }



            }
        }

        /// <summary>
        /// Rebuilds the per-row total in the model for every sheet 1 table: in table_1, ct11 = ct09
        /// + ct10; elsewhere, ct12 = ct10 + ct11. For example, ct10 500 and ct11 200 give ct12 700.
        /// This overwrites any earlier reduction by TinhSoThueDuocGiam, which is why that method is
        /// called after this one.
        /// </summary>
        public void TinhTongSoThueDaKhauTru_PL01_1(HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            HTKKCMCSheetInfo pl01_1 = ToKhaiInfo.SheetInfos[1];

            foreach (var sIfoT in pl01_1.Tables)
            {
                for (int i = 0; i < sIfoT.RowsValues.Count; i++)
                {
                    // The table name, not its index, decides which sum applies, so only a table
                    // named table_1 gets the ct11 rule.
                    if (sIfoT.TableName == "table_1")
                    {
                        HTKKCMCRowValue rows_PL01_1 = sIfoT.RowsValues[i];
                        int indexCt09_PL01_1 = GeneralFunctions.GetIndexColFromPath_Dinamic(sIfoT, pl01_1_table1_pathCt9);
                        int indexCt10_PL01_1 = GeneralFunctions.GetIndexColFromPath_Dinamic(sIfoT, pl01_1_table1_pathCt10);
                        int indexCt11_PL01_1 = GeneralFunctions.GetIndexColFromPath_Dinamic(sIfoT, pl01_1_table1_pathCt11);
                        string valueCt09_PL01_1 = rows_PL01_1.RowValue[indexCt09_PL01_1];
                        string valueCt10_PL01_1 = rows_PL01_1.RowValue[indexCt10_PL01_1];
                        rows_PL01_1.RowValue[indexCt11_PL01_1] = Convert.ToString(Convert.ToDouble(valueCt09_PL01_1) + Convert.ToDouble(valueCt10_PL01_1));
                    }
                    else
                    {
                        HTKKCMCRowValue rows_PL01_1 = sIfoT.RowsValues[i];
                        int indexCt10_PL01_1 = GeneralFunctions.GetIndexColFromPath_Dinamic(sIfoT, pl01_1_table2_pathCt10);
                        int indexCt11_PL01_1 = GeneralFunctions.GetIndexColFromPath_Dinamic(sIfoT, pl01_1_table2_pathCt11);
                        int indexCt12_PL01_1 = GeneralFunctions.GetIndexColFromPath_Dinamic(sIfoT, pl01_1_table2_pathCt12);
                        string valueCt10_PL01_1 = rows_PL01_1.RowValue[indexCt10_PL01_1];
                        string valueCt11_PL01_1 = rows_PL01_1.RowValue[indexCt11_PL01_1];
                        rows_PL01_1.RowValue[indexCt12_PL01_1] = Convert.ToString(Convert.ToDouble(valueCt10_PL01_1) + Convert.ToDouble(valueCt11_PL01_1));
                    }

                }



            }
        }

        /// <summary>
        /// Grid-only computation of ct09 for one row of table 0: ct08 times a rate chosen by the
        /// ct07_ma text, 0.01 for code 12, 0.05 for 13, 0.03 for 14 and 0.05 for any other. For
        /// example, ct08 2,000,000 with code 14 gives 60,000. CellChange_1 later copies the row to
        /// the model through UpdateFromSViewToSInfoLarge.
        /// </summary>
        public void TinhCt9_table1_PL01_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iRow)
        {
            SheetView sView = winFpSpread.Sheets[1];
            HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
            HTKKCMCTableInfo tbInfo = sInfo.Tables[0];
            int colCt7Ma_PL01_1 = GeneralFunctions.GetColFromPath_Dinamic(tbInfo, pl01_1_table1_pathCt7Ma);
            int colCt8_PL01_1 = GeneralFunctions.GetColFromPath_Dinamic(tbInfo, pl01_1_table1_pathCt8);
            int colCt9_PL01_1 = GeneralFunctions.GetColFromPath_Dinamic(tbInfo, pl01_1_table1_pathCt9);

            // The code is read from the cell's display Text while the amount comes from Value, so
            // an empty amount cell with a null Value counts as 0.
            string valueCt7Ma_PL01_1 = sView.Cells[iRow - 1, colCt7Ma_PL01_1 - 1].Text;
            double valueCt8_PL01_1 = Convert.ToDouble(sView.Cells[iRow - 1, colCt8_PL01_1 - 1].Value);
            sView.Cells[iRow - 1, colCt9_PL01_1 - 1].Value = valueCt7Ma_PL01_1 == MA_NHOM_NGANH_MA_HANG_HOA ? valueCt8_PL01_1 * 0.01 :
                valueCt7Ma_PL01_1 == MA_NHOM_NGANH_MA_DICH_VU ? valueCt8_PL01_1 * 0.05 :
                valueCt7Ma_PL01_1 == MA_NHOM_NGANH_MA_VAN_TAI ? valueCt8_PL01_1 * 0.03 :
                valueCt8_PL01_1 * 0.05;

        }

        /// <summary>
        /// Same pattern as TinhCt9_table1_PL01_1, but for ct10, with rates 0.005, 0.02, 0.015 and
        /// 0.02 for codes 12, 13, 14 and others. For example, ct08 2,000,000 with code 12 gives
        /// 10,000.
        /// </summary>
        public void TinhCt10_table1_PL01_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iRow)
        {
            SheetView sView = winFpSpread.Sheets[1];
            HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
            HTKKCMCTableInfo tbInfo = sInfo.Tables[0];
            int colCt7Ma_PL01_1 = GeneralFunctions.GetColFromPath_Dinamic(tbInfo, pl01_1_table1_pathCt7Ma);
            int colCt8_PL01_1 = GeneralFunctions.GetColFromPath_Dinamic(tbInfo, pl01_1_table1_pathCt8);
            int colCt10_PL01_1 = GeneralFunctions.GetColFromPath_Dinamic(tbInfo, pl01_1_table1_pathCt10);

            string valueCt7Ma_PL01_1 = sView.Cells[iRow - 1, colCt7Ma_PL01_1 - 1].Text;
            double valueCt8_PL01_1 = Convert.ToDouble(sView.Cells[iRow - 1, colCt8_PL01_1 - 1].Value);
            sView.Cells[iRow - 1, colCt10_PL01_1 - 1].Value = valueCt7Ma_PL01_1 == MA_NHOM_NGANH_MA_HANG_HOA ? valueCt8_PL01_1 * 0.005 :
                valueCt7Ma_PL01_1 == MA_NHOM_NGANH_MA_DICH_VU ? valueCt8_PL01_1 * 0.02 :
                valueCt7Ma_PL01_1 == MA_NHOM_NGANH_MA_VAN_TAI ? valueCt8_PL01_1 * 0.015 :
                valueCt8_PL01_1 * 0.02;

        }

        /// <summary>
        /// Computes ct10 from the revenue column ct09 in grid row iRow for the tables after
        /// table_1, with rates 0.01, 0.05, 0.03 and 0.05 for codes 12, 13, 14 and others. For
        /// example, ct09 1,000,000 with code 13 gives 50,000. Every such table is visited, and each
        /// writes into row iRow at its own column positions.
        /// </summary>
        public void TinhCt10_II_table2_3_PL01_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iRow)
        {
            SheetView sView = winFpSpread.Sheets[1];
            HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];

            foreach (var tb in sInfo.Tables)
            {
                if (tb.TableName == "table_1") continue;

                int colPL01_1_Ma = GeneralFunctions.GetColFromPath_Dinamic(tb, pl01_1_table2_pathCt8_ma);
                int colPL01_1_CtDoanhThu = GeneralFunctions.GetColFromPath_Dinamic(tb, pl01_1_table2_pathCt9);
                int colPL01_1_Ct10 = GeneralFunctions.GetColFromPath_Dinamic(tb, pl01_1_table2_pathCt10);

                string valueCt8Ma_PL01_1 = sView.Cells[iRow - 1, colPL01_1_Ma - 1].Text;
                double valueDtPL01_1 = Convert.ToDouble(sView.Cells[iRow - 1, colPL01_1_CtDoanhThu - 1].Value);
                sView.Cells[iRow - 1, colPL01_1_Ct10 - 1].Value = valueCt8Ma_PL01_1 == MA_NHOM_NGANH_MA_HANG_HOA ? valueDtPL01_1 * 0.01 :
                   valueCt8Ma_PL01_1 == MA_NHOM_NGANH_MA_DICH_VU ? valueDtPL01_1 * 0.05 :
                   valueCt8Ma_PL01_1 == MA_NHOM_NGANH_MA_VAN_TAI ? valueDtPL01_1 * 0.03 :
                   valueDtPL01_1 * 0.05;
            }

        }

        /// <summary>
        /// Computes ct11 from ct09 in grid row iRow for the tables after table_1, with the boolean
        /// in ct07 choosing the rate set. Unchecked uses 0.005, 0.02, 0.015 and 0.02 for codes 12,
        /// 13, 14 and others; checked uses 0.01, 0.05, 0.02 and 0.05. For example, ct09 1,000,000
        /// with code 14 gives 15,000 unchecked and 20,000 checked.
        /// </summary>
        public void TinhCt11_II_table2_3_PL01_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iRow)
        {
            SheetView sView = winFpSpread.Sheets[1];
            HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];

            foreach (var tb in sInfo.Tables)
            {
                if (tb.TableName == "table_1") continue;

                int colPL01_1_Checked = GeneralFunctions.GetColFromPath_Dinamic(tb, pl01_1_table2_pathCt7);
                int colPL01_1_Ma = GeneralFunctions.GetColFromPath_Dinamic(tb, pl01_1_table2_pathCt8_ma);
                int colPL01_1_CtDoanhThu = GeneralFunctions.GetColFromPath_Dinamic(tb, pl01_1_table2_pathCt9);
                int colPL01_1_Ct11 = GeneralFunctions.GetColFromPath_Dinamic(tb, pl01_1_table2_pathCt11);


                // Convert.ToBoolean treats a null cell value as false, so an untouched checkbox
                // uses the lower set; text other than true or false throws, and CellChange_1
                // catches and logs it.
                bool valueCheckedPL01_1 = Convert.ToBoolean(sView.Cells[iRow - 1, colPL01_1_Checked - 1].Value);
                string valueCt8Ma_PL01_1 = sView.Cells[iRow - 1, colPL01_1_Ma - 1].Text;
                double valueDtPL01_1 = Convert.ToDouble(sView.Cells[iRow - 1, colPL01_1_CtDoanhThu - 1].Value);

                if (!valueCheckedPL01_1)
                    sView.Cells[iRow - 1, colPL01_1_Ct11 - 1].Value = valueCt8Ma_PL01_1 == MA_NHOM_NGANH_MA_HANG_HOA ? valueDtPL01_1 * 0.005 :
                       valueCt8Ma_PL01_1 == MA_NHOM_NGANH_MA_DICH_VU ? valueDtPL01_1 * 0.02 :
                       valueCt8Ma_PL01_1 == MA_NHOM_NGANH_MA_VAN_TAI ? valueDtPL01_1 * 0.015 :
                       valueDtPL01_1 * 0.02;
                else
                    sView.Cells[iRow - 1, colPL01_1_Ct11 - 1].Value = valueCt8Ma_PL01_1 == MA_NHOM_NGANH_MA_HANG_HOA ? valueDtPL01_1 * 0.01 :
                       valueCt8Ma_PL01_1 == MA_NHOM_NGANH_MA_DICH_VU ? valueDtPL01_1 * 0.05 :
                       valueCt8Ma_PL01_1 == MA_NHOM_NGANH_MA_VAN_TAI ? valueDtPL01_1 * 0.02 :
                       valueDtPL01_1 * 0.05;
            }

        }

        #endregion TheoNQ43
    }
}
