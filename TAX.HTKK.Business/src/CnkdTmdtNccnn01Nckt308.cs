/*
 * Runs a two-sheet FarPoint form. Sheet 1 holds table rows grouped by the codes "01" to "04", and
 * sheet 0 holds totals copied from it. CellChange_1 keeps each edited row's computed column in
 * step and writes the row back into the sheet model. tinhTong_Pl01_1 then sums each code into
 * static cells of sheet 1, and tinhTk copies those sums into static cells of sheet 0. Sheet 1 is
 * shown page by page through the shared static _page and _pageSize of GeneralFunctions.
 * isValidDuLieuTK refreshes sheet 0, runs Validate_1 to mark and sort failing rows and colour tab
 * 1, then judges validity from the tab colours.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Apart from the dataChange flag, every field is a lookup key. Keys are matched by exact
    /// string equality against cell Path values or cell contents. A path absent from the form
    /// definition makes List.Find return null or FindIndex return -1, and the calling method then
    /// ends in its catch block.
    /// </summary>
    public class CnkdTmdtNccnn01Nckt308
    {
        #region add login Trước khi ra file CHT

        //Pl01_1_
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

        /// <summary>
        /// Same four-by-four pattern for the totals of the tables after table 0: ct16 to ct19 take
        /// codes "01" to "04", summed by tong1LoaiTrongBang2_3 across all of those tables.
        /// </summary>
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


        #endregion

        #region on لll_01-1
        /// <summary>
        /// Column paths of table 0, searched inside RowsInfo.Cells rather than among static cells.
        /// They are relative names, so the same short name such as "ct09" means a different column
        /// in each table.
        /// </summary>
        string pl01_1_table1_pathCt2 = "ct02";
        string pl01_1_table1_pathCt3 = "ct03";
        string pl01_1_table1_pathCt4 = "ct04";
        string pl01_1_table1_pathCt5 = "ct05";
        string pl01_1_table1_pathCt6 = "ct06";
        /// <summary>
        /// ct07_ma holds the group code that the totals filter on. ct07_ten is the column that
        /// edits are compared against in CellChange_1 and that the ct07 error marker points at.
        /// </summary>
        string pl01_1_table1_pathCt7Ma = "ct07_ma";

        string pl01_1_table1_pathCt7Ten = "ct07_ten";
        string pl01_1_table1_pathCt8 = "ct08";
        string pl01_1_table1_pathCt9 = "ct09";
        string pl01_1_table1_pathCt10 = "ct10";
        string pl01_1_table1_pathCt11 = "ct11";

        /// <summary>
        /// Static cells on sheet 1 holding the per-code totals of table 0: ct12 takes the sum of
        /// column ct08, ct13 of ct09, ct14 of ct10 and ct15 of ct11, as paired in tinhTong_Pl01_1.
        /// </summary>
        string pl01_1_table1_sum_HH_8 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongHangHoa/ct12";
        string pl01_1_table1_sum_HH_9 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongHangHoa/ct13";
        string pl01_1_table1_sum_HH_10 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongHangHoa/ct14";
        string pl01_1_table1_sum_HH_11 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongHangHoa/ct15";

        string pl01_1_table1_sum_DV_8 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongDichVu/ct12";
        string pl01_1_table1_sum_DV_9 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongDichVu/ct13";
        string pl01_1_table1_sum_DV_10 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongDichVu/ct14";
        string pl01_1_table1_sum_DV_11 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongDichVu/ct15";

        string pl01_1_table1_sum_VT_8 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongVanTai/ct12";
        string pl01_1_table1_sum_VT_9 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongVanTai/ct13";
        string pl01_1_table1_sum_VT_10 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongVanTai/ct14";
        string pl01_1_table1_sum_VT_11 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongVanTai/ct15";

        string pl01_1_table1_sum_KHAC_8 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongKinhDoanhKhac/ct12";
        string pl01_1_table1_sum_KHAC_9 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongKinhDoanhKhac/ct13";
        string pl01_1_table1_sum_KHAC_10 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongKinhDoanhKhac/ct14";
        string pl01_1_table1_sum_KHAC_11 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/ToChucNuocNgoai/TongCongKinhDoanhKhac/ct15";

        /// <summary>
        /// The 1-based index of column AD, computed once when the object is built.
        /// TinhCt10_Pl_Bang1 reads the group code from this column, subtracting 1 for the
        /// zero-based sheet cells.
        /// </summary>
        int colMaHangHoa = HTKKFile.ColumnLettersToIndex("AD");

        /// <summary>
        /// The later-table layout is shifted by one column against table 0. The code sits in
        /// ct08_ma and the summed columns are ct09 to ct12, and these paths are searched in every
        /// table other than "table_1".
        /// </summary>
        string pl01_1_table2_pathCt2 = "ct02";
        string pl01_1_table2_pathCt3 = "ct03";
        string pl01_1_table2_pathCt4 = "ct04";
        string pl01_1_table2_pathCt5 = "ct05";
        string pl01_1_table2_pathCt6 = "ct06";
        string pl01_1_table2_pathCt7 = "ct07";
        string pl01_1_table2_pathCt8_ten = "ct08_ten";
        string pl01_1_table2_pathCt8_ma = "ct08_ma";
        string pl01_1_table2_pathCt9 = "ct09";
        string pl01_1_table2_pathCt10 = "ct10";
        string pl01_1_table2_pathCt11 = "ct11";
        string pl01_1_table2_pathCt12 = "ct12";

        /// <summary>
        /// Static cells for totals across all later tables together: ct13 to ct16 take the sums of
        /// columns ct09 to ct12.
        /// </summary>
        string pl01_1_table2_sum_HH_9 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongHangHoa/ct13";
        string pl01_1_table2_sum_HH_10 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongHangHoa/ct14";
        string pl01_1_table2_sum_HH_11 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongHangHoa/ct15";
        string pl01_1_table2_sum_HH_12 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongHangHoa/ct16";

        string pl01_1_table2_sum_DV_9 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongDichVu/ct13";
        string pl01_1_table2_sum_DV_10 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongDichVu/ct14";
        string pl01_1_table2_sum_DV_11 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongDichVu/ct15";
        string pl01_1_table2_sum_DV_12 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongDichVu/ct16";

        string pl01_1_table2_sum_VT_9 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongVanTai/ct13";
        string pl01_1_table2_sum_VT_10 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongVanTai/ct14";
        string pl01_1_table2_sum_VT_11 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongVanTai/ct15";
        string pl01_1_table2_sum_VT_12 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongVanTai/ct16";

        string pl01_1_table2_sum_KHAC_9 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongKinhDoanhKhac/ct13";
        string pl01_1_table2_sum_KHAC_10 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongKinhDoanhKhac/ct14";
        string pl01_1_table2_sum_KHAC_11 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongKinhDoanhKhac/ct15";
        string pl01_1_table2_sum_KHAC_12 = "PLuc_01_1_BK_CNKD_NCCNN_TMDT/HoKinhDoanh/TongCongKinhDoanhKhac/ct16";

        string pl01_1_nameColEnd = "AK";
        #endregion
        /// <summary>
        /// Set to true by CellChange_1 and by both import handlers, and cleared by isValidDuLieuTK.
        /// SheetTabChange_0 reads it to decide whether sheet 0 gets the totals copied again.
        /// </summary>
        bool dataChange = false;
        #region on sửa chức năng đặt giá trị
        /// <summary>
        /// Group codes are compared as exact strings with a row's code column. A cell holding "1"
        /// instead of "01" falls into no total and gets no rate in TinhCt10_Pl_Bang1.
        /// </summary>
        string MA_NHOM_NGANH_MA_HANG_HOA = "01";
        string MA_NHOM_NGANH_MA_DICH_VU = "02";
        string MA_NHOM_NGANH_MA_VAN_TAI = "03";
        string MA_NHOM_NGANH_MA_KHAC = "04";
        #endregion
        #region Sử dung cho click vào các button trên form tice : open,save,new,....
        /// <summary>
        /// load dữ liệu
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Prepares sheet 1 for display by resetting the shared page to 0 and drawing that first
        /// page from the sheet model. Any page the user had open before is dropped.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                // OperationMode.Normal lets single cells of sheet 1 be selected and edited.
                sView.OperationMode = OperationMode.Normal;
                int sheetIndex = 1;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                HTKKCMCTableInfo table1Info = sInfo.Tables[0];

                // GeneralFunctions._page is static state shared by every paged handler here.
                // CellChange_1 turns shown rows into model rows with it, and Validate_1 overwrites
                // it with the page of the first error.
                GeneralFunctions._page = 0;
                //load cột bên trái
                GeneralFunctions.ShowSheetTablePage(winFpSpread, sheetIndex, sInfo, GeneralFunctions._page);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// sự kiện thay đổi giá trị
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Handles edits on sheet 0, and only a change in column U acts. That change copies
            // column AR into column Y and column AS into column AC of the same row.
            // ColumnLettersToIndex gives 1-based numbers, and iRow and iCol are compared with them
            // directly, hence the -1 when indexing sView.Cells.
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                int iColBatDau = HTKKFile.ColumnLettersToIndex("U");
                int iColThanhTien = HTKKFile.ColumnLettersToIndex("Y");
                int iColNoiDung = HTKKFile.ColumnLettersToIndex("AR");
                int iColMaNhomNg = HTKKFile.ColumnLettersToIndex("AC");
                int iColSTT = HTKKFile.ColumnLettersToIndex("AS");
                if (iCol == iColBatDau)
                {
                    sView.Cells[(int)iRow - 1, iColThanhTien - 1].Value = sView.Cells[(int)iRow - 1, iColNoiDung - 1].Value;
                    sView.Cells[(int)iRow - 1, iColMaNhomNg - 1].Value = sView.Cells[(int)iRow - 1, iColSTT - 1].Value;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Handles edits on sheet 1 in a fixed order: locate the table of the edited row, update
        /// its computed column, write the row into the model, then recompute totals if needed.
        /// Column positions come from the table templates, not from the sheet, so they follow the
        /// form definition.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Set before the F5/F6 check, so a change made while those keys are pressed still
                // counts for SheetTabChange_0. The early return then skips every recalculation.
                dataChange = true;
                if (GeneralFunctions.KEY_PRESS == Keys.F5 || GeneralFunctions.KEY_PRESS == Keys.F6) return;
                int sheetIndex = 1;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                SheetView sView = winFpSpread.Sheets[sheetIndex];
                //đoạn này các biến cell để nhập liệu giữa bảng không ổn định
                //nên để tạm hard code
                HTKKCMCTableInfo table1Info = sInfo.Tables[0];
                // Tables[1] supplies the column positions used for every table after table 0, so
                // all later tables are handled with table 1's layout.
                HTKKCMCTableInfo table2Info = sInfo.Tables[1];

                //bảng 1
                int iHangHoa_DichVu_ColPathTable1 = table1Info.RowsInfo.Cells.Find(p => p.Path == pl01_1_table1_pathCt7Ten).CellTemplate.ColIndex;
                int iCt8ColPathTable1 = table1Info.RowsInfo.Cells.Find(p => p.Path == pl01_1_table1_pathCt8).CellTemplate.ColIndex;
                int iCt9ColPathTable1 = table1Info.RowsInfo.Cells.Find(p => p.Path == pl01_1_table1_pathCt9).CellTemplate.ColIndex;
                int iCt10ColPathTable1 = table1Info.RowsInfo.Cells.Find(p => p.Path == pl01_1_table1_pathCt10).CellTemplate.ColIndex;
                int iCt11ColPathTable1 = table1Info.RowsInfo.Cells.Find(p => p.Path == pl01_1_table1_pathCt11).CellTemplate.ColIndex;

                //bảng 2,3
                int iMaColPathTable2 = table2Info.RowsInfo.Cells.Find(p => p.Path == pl01_1_table2_pathCt8_ten).CellTemplate.ColIndex;
                int iCt9ColPathTable2 = table2Info.RowsInfo.Cells.Find(p => p.Path == pl01_1_table2_pathCt9).CellTemplate.ColIndex;
                int iCt10ColPathTable2 = table2Info.RowsInfo.Cells.Find(p => p.Path == pl01_1_table2_pathCt10).CellTemplate.ColIndex;
                int iCt11ColPathTable2 = table2Info.RowsInfo.Cells.Find(p => p.Path == pl01_1_table2_pathCt11).CellTemplate.ColIndex;
                int iCt12ColPathTable2 = table2Info.RowsInfo.Cells.Find(p => p.Path == pl01_1_table2_pathCt12).CellTemplate.ColIndex;

                HTKKCMCTableInfo table = null;
                // The page size is computed only once and kept in shared static state. Validate_1
                // does the same, so whichever runs first fixes it for both.
                if (GeneralFunctions._pageSize == 0) GeneralFunctions._pageSize = GeneralFunctions.tinhPageSize_Large(sInfo, "X6");
                // iRow counts from the top of the shown page, so the page offset turns it into a
                // row of the whole model. Example: page 2, page size 20 and iRow 5 give 2 * 20 + 5
                // = 45.
                int rowAbsolute = GeneralFunctions._page * GeneralFunctions._pageSize + (int)iRow;
                // A negative index means the row lies in no table, and the handler then returns
                // without writing anything back.
                int tableIndex = GeneralFunctions.timBangBatDauSView(sInfo, rowAbsolute);
                if (tableIndex >= 0)
                {
                    table = sInfo.Tables[tableIndex];
                }
                if (table == null) return;
                if (tableIndex == 0 && (iCol == iCt9ColPathTable1 || iCol == iCt10ColPathTable1))
                {
                    sView.Cells[(int)iRow - 1, iCt11ColPathTable1 - 1].Value = Convert.ToDouble(sView.Cells[(int)iRow - 1, iCt9ColPathTable1 - 1].Value) + Convert.ToDouble(sView.Cells[(int)iRow - 1, iCt10ColPathTable1 - 1].Value);
                }

                if (tableIndex > 0 && (iCol == iCt10ColPathTable2 || iCol == iCt11ColPathTable2))
                {
                    // Later tables keep the same rule one column further on, so ct12 becomes ct10
                    // plus ct11.
                    sView.Cells[(int)iRow - 1, iCt12ColPathTable2 - 1].Value = Convert.ToDouble(sView.Cells[(int)iRow - 1, iCt10ColPathTable2 - 1].Value) + Convert.ToDouble(sView.Cells[(int)iRow - 1, iCt11ColPathTable2 - 1].Value);
                }

                // Copies the edited row, including any sum just written, into the table's row
                // values that tinhTong_Pl01_1 reads. It must run before the totals, or they would
                // be built from the old row.
                GeneralFunctions.UpdateFromSViewToSInfoLarge(sView, (int)iRow, -1, table.RowsInfo, sInfo, tableIndex);
                // && binds tighter than ||, so the test reads as two cases. Either the edit is in
                // table 0 at or after the ct07_ten column, or in a later table at or after the
                // ct08_ten column. Columns before these change no totals.
                if (tableIndex == 0 && (iCol >= iHangHoa_DichVu_ColPathTable1) || tableIndex > 0 && (iCol >= iMaColPathTable2))
                {
                    // Order matters here: tinhTong_Pl01_1 fills the sum cells of sheet 1 that
                    // tinhTk then copies to sheet 0.
                    tinhTong_Pl01_1(winFpSpread, ToKhaiInfo);
                    tinhTk(winFpSpread, ToKhaiInfo);

                }
                // Only edits in later tables redraw the current page and re-mark error rows; an
                // edit in table 0 leaves the page as drawn.
                if (tableIndex > 0)
                {
                    GeneralFunctions.ShowSheetTablePage(winFpSpread, sheetIndex, sInfo, GeneralFunctions._page);
                    GeneralFunctions.showRowsErrorLarge(sView, sInfo);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// sự kiện click vào button click
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Reads the active cell rather than idxRow and idxCol. Only zero-based row 12,
                // column 1 of the active sheet opens the named workbook through ShowBangKe; any
                // other click does nothing.
                int col = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int row = winFpSpread.ActiveSheet.ActiveRowIndex;
                if (row == 12 && col == 1)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_01_1_CNKD_NCCNN_TMDT.xlsx");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// kiểm tra tính hợp lệ của du lieu
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning"></param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Returns false when tab 0 or tab 1 is pink after the checks, or when any step throws;
            // otherwise returns true.
            try
            {
                // Clearing dataChange here marks the current data as checked.
                // deleteLogErrorBigData empties the error log that Validate_1 refills through
                // LogErrorBigData.
                dataChange = false;
                HTKKFile.deleteLogErrorBigData();
                bool isValid = true;

                // tinhTk copies the sums already stored on sheet 1 without recomputing them, so
                // sheet 0 reflects the last tinhTong_Pl01_1 run.
                tinhTk(winFpSpread, ToKhaiInfo);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                // Validity is judged by the colour of tabs 0 and 1 after the checks; errors found on
                // the annex colour tab 1 and make the result invalid.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink) isValid = false;
                #region
                // Applies the levels passed in by the caller: level 2 turns a tab pink, and level
                // 1 turns it yellow only while it is white, so pink is never lowered. The loop
                // runs after isValid is set, so these colours change the display but not the
                // returned value.
                foreach (KeyValuePair<int, int> lever in levelWarning)
                {
                    int sheetIndex = lever.Key;
                    int mucDoLoi = lever.Value;
                    if (mucDoLoi == 2) winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                    else if (mucDoLoi == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White) winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                }
                #endregion
                return isValid;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                // Any exception during the checks counts as invalid data.
                return false;
            }
        }
        /// <summary>
        /// hàm kiểm tra dữ liệu
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning"></param>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Checks the rows of table 0 of sheet 1 and records each failed rule inside the row
            // itself. Four strings are appended after the template columns: "error", the 1-based
            // sheet column, the message and the level. Later tables get no rule checks and are
            // only re-sorted.
            try
            {
                int cellError;
                // Starts from the level already recorded for sheet 1, or 0 when the dictionary has
                // no entry for it. Inside the loop it only ever rises to 2 and is not reset
                // between tables.
                levelWarning.TryGetValue(1, out cellError);
                int sheetIndex = 1;
                SheetView sView = winFpSpread.Sheets[sheetIndex];
                HTKKCMCSheetInfo ixSheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                if (ixSheetInfo == null) return;
                // Same one-time page size setup as CellChange_1; the value is needed below to turn
                // a start row into a page number.
                if (GeneralFunctions._pageSize == 0) GeneralFunctions._pageSize = GeneralFunctions.tinhPageSize_Large(ixSheetInfo, "X6");
                int tableIndexError = -1;
                int tableIndex = 0;
                foreach (HTKKCMCTableInfo table in ixSheetInfo.Tables)
                {
                    //cột cần xử lý, lỗi thì hiển thị cột đó đên đầu
                    #region bắt đầu kiểm tra hợp lệ dữ liệu
                    //xác định vị trí cột dữ liệu trong sheet
                    #region data variable
                    var cells = table.RowsInfo.Cells;
                    // Section label written with each logged error: "Mục I" for table 0, "Mục
                    // II.1" and "Mục II.2" for tables 1 and 2, and empty for any further table.
                    string currency = tableIndex == 0 ? "Mục I" : (tableIndex == 1 ? "Mục II.1" : (tableIndex == 2 ? "Mục II.2" : ""));
                    if (tableIndex == 0)
                    {
                        // FindIndex gives 0-based positions within a row's values, unlike
                        // CellTemplate.ColIndex, which is the 1-based sheet column. The error
                        // marker stores the latter.
                        int colIndex_pl01_1_table1_pathCt2 = cells.FindIndex(x => x.Path == pl01_1_table1_pathCt2);
                        int colIndex_pl01_1_table1_pathCt3 = cells.FindIndex(x => x.Path == pl01_1_table1_pathCt3);
                        int colIndex_pl01_1_table1_pathCt4 = cells.FindIndex(x => x.Path == pl01_1_table1_pathCt4);
                        int colIndex_pl01_1_table1_pathCt5 = cells.FindIndex(x => x.Path == pl01_1_table1_pathCt5);
                        int colIndex_pl01_1_table1_pathCt6 = cells.FindIndex(x => x.Path == pl01_1_table1_pathCt6);
                        int colIndex_pl01_1_table1_pathCt7Ma = cells.FindIndex(x => x.Path == pl01_1_table1_pathCt7Ma);
                        int colIndex_pl01_1_table1_pathCt7Ten = cells.FindIndex(x => x.Path == pl01_1_table1_pathCt7Ten);
                        int colIndex_pl01_1_table1_pathCt8 = cells.FindIndex(x => x.Path == pl01_1_table1_pathCt8);
                        int colIndex_pl01_1_table1_pathCt9 = cells.FindIndex(x => x.Path == pl01_1_table1_pathCt9);
                        int colIndex_pl01_1_table1_pathCt10 = cells.FindIndex(x => x.Path == pl01_1_table1_pathCt10);
                        int colIndex_pl01_1_table1_pathCt11 = cells.FindIndex(x => x.Path == pl01_1_table1_pathCt11);

                        //Ct07, Ct09-11
                        StringBuilder str = new StringBuilder();
                        // Message texts are read from cells E_12, E_13 and E_14 of sheet 1. ma3
                        // serves every missing-value rule and the ct08 rule, and ma6 serves the
                        // ct06 check.
                        string ma3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_12"));
                        string ma6 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                        string ma7 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_14"));

                        int rowStartBackup = table.Location.DataLocationTemplateRowStart;
                        #endregion
                        for (int i = 0; i < table.RowsValues.Count; i++)
                        {
                            List<HTKKCMCRowValue> lstRowValues = table.RowsValues;
                            HTKKCMCRowValue rowItem = lstRowValues[i];
                            // Trims each row to the template width, which drops every marker
                            // appended by an earlier run, so repeated validation does not pile up
                            // stale errors. A row shorter than cells.Count makes GetRange throw.
                            rowItem.RowValue = rowItem.RowValue.GetRange(0, cells.Count);
                            List<string> lstRowValuesBig = rowItem.RowValue.Take(table.RowsInfo.Cells.Count).ToList();
                            // Rows with nothing entered are skipped and therefore keep no markers.
                            if (!GeneralFunctions.checkHaveNewDataOfTable(table.RowsInfo, rowItem.RowValue))
                            {
                                continue;
                            }

                            #region Bóc từng cột ra, validate
                            // ct02 to ct05 each fail when null or empty. Every failure appends its
                            // own group of four strings, so one row can carry several groups.
                            string ct2Value = lstRowValues[i].RowValue[colIndex_pl01_1_table1_pathCt2];
                            if (String.IsNullOrEmpty(ct2Value))
                            {
                                // The order "error", column, message, level is fixed. The sort
                                // after the loop reads the first group at cells.Count and
                                // cells.Count + 3.
                                rowItem.RowValue.Add("error");
                                rowItem.RowValue.Add(cells[colIndex_pl01_1_table1_pathCt2].CellTemplate.ColIndex.ToString());
                                string messageCt2 = "ct02 " + ma3;
                                rowItem.RowValue.Add(messageCt2);
                                // Raising cellError marks the row and also lifts the level for the
                                // whole sheet. That level decides the sort, the page jump and the
                                // tab colour below.
                                cellError = 2;
                                rowItem.RowValue.Add(cellError.ToString());
                                // RowValue[0] is passed to the log as the row's identifier, next
                                // to the sheet name and section label.
                                GeneralFunctions.LogErrorBigData(sView.SheetName, currency, messageCt2, rowItem.RowValue[0]);
                            }

                            string ct3Value = lstRowValues[i].RowValue[colIndex_pl01_1_table1_pathCt3];
                            if (String.IsNullOrEmpty(ct3Value))
                            {
                                rowItem.RowValue.Add("error");
                                rowItem.RowValue.Add(cells[colIndex_pl01_1_table1_pathCt3].CellTemplate.ColIndex.ToString());
                                string messageCt3 = "ct03 " + ma3;
                                rowItem.RowValue.Add(messageCt3);
                                cellError = 2;
                                rowItem.RowValue.Add(cellError.ToString());
                                GeneralFunctions.LogErrorBigData(sView.SheetName, currency, messageCt3, rowItem.RowValue[0]);
                            }

                            string ct4Value = lstRowValues[i].RowValue[colIndex_pl01_1_table1_pathCt4];
                            if (String.IsNullOrEmpty(ct4Value))
                            {
                                rowItem.RowValue.Add("error");
                                rowItem.RowValue.Add(cells[colIndex_pl01_1_table1_pathCt4].CellTemplate.ColIndex.ToString());
                                string messageCt4 = "ct04 " + ma3;
                                rowItem.RowValue.Add(messageCt4);
                                cellError = 2;
                                rowItem.RowValue.Add(cellError.ToString());
                                GeneralFunctions.LogErrorBigData(sView.SheetName, currency, messageCt4, rowItem.RowValue[0]);
                            }

                            string ct5Value = lstRowValues[i].RowValue[colIndex_pl01_1_table1_pathCt5];
                            if (String.IsNullOrEmpty(ct5Value))
                            {
                                rowItem.RowValue.Add("error");
                                rowItem.RowValue.Add(cells[colIndex_pl01_1_table1_pathCt5].CellTemplate.ColIndex.ToString());
                                string messageCt5 = "ct05 " + ma3;
                                rowItem.RowValue.Add(messageCt5);
                                cellError = 2;
                                rowItem.RowValue.Add(cellError.ToString());
                                GeneralFunctions.LogErrorBigData(sView.SheetName, currency, messageCt5, rowItem.RowValue[0]);
                            }

                            // ct08 fails only on the exact text "0"; an empty ct08 or "0.0" passes
                            // this rule.
                            string ct8Value = lstRowValues[i].RowValue[colIndex_pl01_1_table1_pathCt8];
                            if (ct8Value == "0")
                            {
                                rowItem.RowValue.Add("error");
                                rowItem.RowValue.Add(cells[colIndex_pl01_1_table1_pathCt8].CellTemplate.ColIndex.ToString());
                                string messageCt8 = "ct08 " + ma3;
                                rowItem.RowValue.Add(messageCt8);
                                cellError = 2;
                                rowItem.RowValue.Add(cellError.ToString());
                                GeneralFunctions.LogErrorBigData(sView.SheetName, currency, messageCt8, rowItem.RowValue[0]);
                            }

                            // The code column ct07_ma is tested, but the marker records the column
                            // of ct07_ten, so the error is shown against that column.
                            string maValue = lstRowValues[i].RowValue[colIndex_pl01_1_table1_pathCt7Ma];
                            if (String.IsNullOrEmpty(maValue))
                            {
                                rowItem.RowValue.Add("error");
                                rowItem.RowValue.Add(cells[colIndex_pl01_1_table1_pathCt7Ten].CellTemplate.ColIndex.ToString());
                                string messageCt7 = "ct07 " + ma3;
                                rowItem.RowValue.Add(messageCt7);
                                cellError = 2;
                                rowItem.RowValue.Add(cellError.ToString());
                                GeneralFunctions.LogErrorBigData(sView.SheetName, currency, messageCt7, rowItem.RowValue[0]);
                            }
                            string ct6 = lstRowValues[i].RowValue[colIndex_pl01_1_table1_pathCt6];

                            // An empty ct06 is allowed. Only a non-empty value goes through
                            // ValidateBase.CheckMaSoThueCCCD, and a false result adds a level-2
                            // marker with the ma6 message.
                            if (!String.IsNullOrEmpty(ct6))
                            {
                                if (ValidateBase.CheckMaSoThueCCCD(ct6) == false)
                                {
                                    rowItem.RowValue.Add("error");
                                    rowItem.RowValue.Add(cells[colIndex_pl01_1_table1_pathCt6].CellTemplate.ColIndex.ToString());
                                    string messageCt6 = "ct06 " + ma6;
                                    rowItem.RowValue.Add(messageCt6);
                                    cellError = 2;
                                    rowItem.RowValue.Add(cellError.ToString());
                                    GeneralFunctions.LogErrorBigData(sView.SheetName, currency, messageCt6, rowItem.RowValue[0]);
                                }
                            }

                        }
                    }
                    #endregion
                    #endregion
                    //đánh dấu số dòng bị lỗi
                    if (cellError == 2)
                    {
                        // OrderByDescending on a bool puts rows whose first marker group has level
                        // 2 ahead of the rest. Being stable, it keeps the existing order within
                        // each part. In the else branch, rows return to ascending order of column
                        // 0 parsed as an integer, so "10" follows "9". A non-numeric first value
                        // makes Int32.Parse throw and ends validation in the catch.
                        table.RowsValues = table.RowsValues.OrderByDescending(x => x.RowValue.Count > cells.Count && x.RowValue[cells.Count] == "error" && x.RowValue[cells.Count + 3] == cellError.ToString()).ToList();
                        // Only the first table with errors is remembered, and it alone decides
                        // which page is shown.
                        if (tableIndexError < 0)
                        {
                            tableIndexError = tableIndex;
                        }
                    }
                    else table.RowsValues = table.RowsValues.OrderBy(x => Int32.Parse(x.RowValue[0])).ToList();
                    //đánh dấu hết --
                    tableIndex++;

                }
                // With no errors the shared page is left as it was.
                if (tableIndexError >= 0)
                {
                    int rowStartError = ixSheetInfo.Tables[tableIndexError].Location.DataLocationTemplateRowStart;
                    // The page is derived from the start row of the first table with errors. For
                    // example, a start row of 45 and a page size of 20 gives (45 - 1) / 20 = 2,
                    // so page 2. A start row within the first page yields page 0.
                    GeneralFunctions._page = (rowStartError - 1) / GeneralFunctions._pageSize;
                }
                // The page is redrawn whether or not errors were found, so the new row order
                // shows. Error rows are highlighted only when some table failed.
                GeneralFunctions.ShowSheetTablePage(winFpSpread, sheetIndex, ixSheetInfo, GeneralFunctions._page);
                if (tableIndexError >= 0) GeneralFunctions.showRowsErrorLarge(sView, ixSheetInfo);


                // The tab colour comes from the highest level seen: pink for 2, yellow for 1,
                // white otherwise. isValidDuLieuTK reads the pink colour of tabs 0 and 1 to decide
                // whether the form is valid.
                if (cellError == 2) sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (cellError == 1) sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else sView.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // An exception here leaves tab 1 with its earlier colour, which isValidDuLieuTK
                // then reads as the result.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// sự kiện hoàn thành việc import excel vào tờ khai
        /// </summary>
        /// <param name="sView">sheetview</param>
        /// <param name="wsCellView">word sheet</param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // After an Excel import, marks the data changed, recomputes every total of sheet 1 and
            // copies them to sheet 0, then shows page 0. Layout stays suspended for the whole
            // sequence and is resumed once at the end.
            try
            {
                dataChange = true;
                winFpSpread.SuspendLayout();
                // Automatic calculation is turned off here and is turned back on once the page
                // has been shown.
                winFpSpread.ActiveSheet.AutoCalculation = false;
                // Unlike FinishImportXML, the sheet comes from ActiveSheetIndex rather than a
                // fixed index 1.
                int sheetIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                SheetView sView = winFpSpread.ActiveSheet;

                GeneralFunctions._page = 0;
                // tinhTong_Pl01_1 also redraws sheet 1 at the shared page, which was just reset to
                // 0, so the imported data opens on its first page.
                tinhTong_Pl01_1(winFpSpread, ToKhaiInfo);
                tinhTk(winFpSpread, ToKhaiInfo);
                GeneralFunctions.ShowSheetTablePage(winFpSpread, sheetIndex, sInfo, GeneralFunctions._page);
                sView.AutoCalculation = true;
                winFpSpread.ResumeLayout();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// sự kiện hoàn thành việc import xml vào form tờ khai
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="wsCellView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // After an XML import only the first page of sheet 1 is drawn from the model; no
            // totals are recomputed here. dataChange is set, so the next switch to tab 0 copies
            // the stored sums to sheet 0.
            try
            {
                dataChange = true;
                winFpSpread.SuspendLayout();
                // AutoCalculation is off on the active sheet while the page is filled and back on
                // afterwards, so formulas are not recalculated after every single cell.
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
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// sự kiện update lại page (làm mới trang)
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="wsCellView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="page"></param>
        public void UpadatePage_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int page)
        {
            // Draws the requested page of sheet 1 and then re-marks its error rows, so rows
            // flagged by Validate_1 stay highlighted after paging.
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo table1Info = sInfo.Tables[0];
                int sheetIndex = 1;
                GeneralFunctions.ShowSheetTablePage(winFpSpread, sheetIndex, sInfo, page);
                GeneralFunctions.showRowsErrorLarge(winFpSpread.Sheets[sheetIndex], sInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// updateFormula
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            #region thủ tục update
            // Always reports success without changing the sheet or the model.
            return true;
            #endregion
        }

        /// <summary>
        /// hàm tính tổng theo từng nhóm ngành của phụ lục 01-1
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        public void tinhTong_Pl01_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Fills sixteen static sum cells from table 0 (four codes times columns ct08 to ct11)
            // and sixteen from the later tables (four codes times ct09 to ct12). It then redraws
            // the current page so the sums show. All calls share one try block, so a failure in
            // one leaves the remaining sums at their old values.
            try
            {
                int sheetIndex = 1;

                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[sheetIndex];

                //tổ chức nước ngoài
                tong1LoaiTrongBang1(sInfo, 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_HANG_HOA, pl01_1_table1_pathCt8, pl01_1_table1_sum_HH_8);
                tong1LoaiTrongBang1(sInfo, 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_HANG_HOA, pl01_1_table1_pathCt9, pl01_1_table1_sum_HH_9);
                tong1LoaiTrongBang1(sInfo, 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_HANG_HOA, pl01_1_table1_pathCt10, pl01_1_table1_sum_HH_10);
                tong1LoaiTrongBang1(sInfo, 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_HANG_HOA, pl01_1_table1_pathCt11, pl01_1_table1_sum_HH_11);

                tong1LoaiTrongBang1(sInfo, 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_DICH_VU, pl01_1_table1_pathCt8, pl01_1_table1_sum_DV_8);
                tong1LoaiTrongBang1(sInfo, 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_DICH_VU, pl01_1_table1_pathCt9, pl01_1_table1_sum_DV_9);
                tong1LoaiTrongBang1(sInfo, 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_DICH_VU, pl01_1_table1_pathCt10, pl01_1_table1_sum_DV_10);
                tong1LoaiTrongBang1(sInfo, 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_DICH_VU, pl01_1_table1_pathCt11, pl01_1_table1_sum_DV_11);

                tong1LoaiTrongBang1(sInfo, 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_VAN_TAI, pl01_1_table1_pathCt8, pl01_1_table1_sum_VT_8);
                tong1LoaiTrongBang1(sInfo, 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_VAN_TAI, pl01_1_table1_pathCt9, pl01_1_table1_sum_VT_9);
                tong1LoaiTrongBang1(sInfo, 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_VAN_TAI, pl01_1_table1_pathCt10, pl01_1_table1_sum_VT_10);
                tong1LoaiTrongBang1(sInfo, 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_VAN_TAI, pl01_1_table1_pathCt11, pl01_1_table1_sum_VT_11);

                tong1LoaiTrongBang1(sInfo, 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_KHAC, pl01_1_table1_pathCt8, pl01_1_table1_sum_KHAC_8);
                tong1LoaiTrongBang1(sInfo, 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_KHAC, pl01_1_table1_pathCt9, pl01_1_table1_sum_KHAC_9);
                tong1LoaiTrongBang1(sInfo, 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_KHAC, pl01_1_table1_pathCt10, pl01_1_table1_sum_KHAC_10);
                tong1LoaiTrongBang1(sInfo, 0, pl01_1_table1_pathCt7Ma, MA_NHOM_NGANH_MA_KHAC, pl01_1_table1_pathCt11, pl01_1_table1_sum_KHAC_11);

                // ho kinh doanh 
                tong1LoaiTrongBang2_3(sInfo, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_HANG_HOA, pl01_1_table2_pathCt9, pl01_1_table2_sum_HH_9);
                tong1LoaiTrongBang2_3(sInfo, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_HANG_HOA, pl01_1_table2_pathCt10, pl01_1_table2_sum_HH_10);
                tong1LoaiTrongBang2_3(sInfo, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_HANG_HOA, pl01_1_table2_pathCt11, pl01_1_table2_sum_HH_11);
                tong1LoaiTrongBang2_3(sInfo, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_HANG_HOA, pl01_1_table2_pathCt12, pl01_1_table2_sum_HH_12);

                tong1LoaiTrongBang2_3(sInfo, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_DICH_VU, pl01_1_table2_pathCt9, pl01_1_table2_sum_DV_9);
                tong1LoaiTrongBang2_3(sInfo, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_DICH_VU, pl01_1_table2_pathCt10, pl01_1_table2_sum_DV_10);
                tong1LoaiTrongBang2_3(sInfo, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_DICH_VU, pl01_1_table2_pathCt11, pl01_1_table2_sum_DV_11);
                tong1LoaiTrongBang2_3(sInfo, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_DICH_VU, pl01_1_table2_pathCt12, pl01_1_table2_sum_DV_12);

                tong1LoaiTrongBang2_3(sInfo, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_VAN_TAI, pl01_1_table2_pathCt9, pl01_1_table2_sum_VT_9);
                tong1LoaiTrongBang2_3(sInfo, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_VAN_TAI, pl01_1_table2_pathCt10, pl01_1_table2_sum_VT_10);
                tong1LoaiTrongBang2_3(sInfo, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_VAN_TAI, pl01_1_table2_pathCt11, pl01_1_table2_sum_VT_11);
                tong1LoaiTrongBang2_3(sInfo, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_VAN_TAI, pl01_1_table2_pathCt12, pl01_1_table2_sum_VT_12);

                tong1LoaiTrongBang2_3(sInfo, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_KHAC, pl01_1_table2_pathCt9, pl01_1_table2_sum_KHAC_9);
                tong1LoaiTrongBang2_3(sInfo, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_KHAC, pl01_1_table2_pathCt10, pl01_1_table2_sum_KHAC_10);
                tong1LoaiTrongBang2_3(sInfo, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_KHAC, pl01_1_table2_pathCt11, pl01_1_table2_sum_KHAC_11);
                tong1LoaiTrongBang2_3(sInfo, pl01_1_table2_pathCt8_ma, MA_NHOM_NGANH_MA_KHAC, pl01_1_table2_pathCt12, pl01_1_table2_sum_KHAC_12);

                // The redraw uses the shared page, so the user stays on the page they were
                // viewing.
                GeneralFunctions.ShowSheetTablePage(winFpSpread, sheetIndex, sInfo, GeneralFunctions._page);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        //table1
        public void tong1LoaiTrongBang1(HTKKCMCSheetInfo sInfo, int tableIndex, string pathMa, string ma, string pathNumber, string pathSum)
        {
            // Sums one column over the rows of one table whose code column equals ma and stores
            // the total as a string in a static cell of the same sheet. With no matching row the
            // cell gets "0". A sum path absent from StaticCells leaves sumCell null and throws at
            // the assignment; an absent column path throws as soon as a row is read.
            int maIndex = sInfo.Tables[tableIndex].RowsInfo.Cells.FindIndex(x => x.Path == pathMa);
            int numberIndex = sInfo.Tables[tableIndex].RowsInfo.Cells.FindIndex(x => x.Path == pathNumber);

            HTKKCMCCellInfo sumCell = sInfo.StaticCells.Find(x => x.Path == pathSum);

            double sum = 0;
            List<HTKKCMCRowValue> lstNumber = sInfo.Tables[tableIndex].RowsValues.FindAll(x => x.RowValue[maIndex] == ma);
            foreach (HTKKCMCRowValue i in lstNumber)
            {
                sum += Convert.ToDouble(i.RowValue[numberIndex]);
            }

            // sum.ToString() also follows the current culture, so a fractional total is written
            // with that culture's decimal separator.
            sumCell.Value = sum.ToString();

        }

        //các bảng dưới
        public void tong1LoaiTrongBang2_3(HTKKCMCSheetInfo sInfo, string pathMa, string ma, string pathNumber, string pathSum)
        {
            // Sums one column, filtered by code, across every table except the one named
            // "table_1", keeping a single running total. The sum cell is rewritten after each
            // table, so its last value covers all of them: 100 for code "01" in one table and 40
            // in the next ends as "140". If no table qualifies, the cell is not written at all.
            double sum = 0;
            foreach (HTKKCMCTableInfo hkk in sInfo.Tables)
            {
                // Table 0 is skipped by its TableName, not by position, unlike tinhTong_Pl01_1,
                // which addresses it as index 0.
                if (hkk.TableName == "table_1") continue;

                // Column positions are looked up per table, so each later table may place its
                // columns differently.
                int maIndex = hkk.RowsInfo.Cells.FindIndex(x => x.Path == pathMa);
                int numberIndex = hkk.RowsInfo.Cells.FindIndex(x => x.Path == pathNumber);

                HTKKCMCCellInfo sumCell = sInfo.StaticCells.Find(x => x.Path == pathSum);
                List<HTKKCMCRowValue> lstNumber = hkk.RowsValues.FindAll(x => x.RowValue[maIndex] == ma);

                foreach (HTKKCMCRowValue i in lstNumber) sum += Convert.ToDouble(i.RowValue[numberIndex]);

                sumCell.Value = sum.ToString();
            }

        }

        /// <summary>
        /// sự kiện thay đổi tab
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="sheetIndex"></param>
        public void SheetTabChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int sheetIndex)
        {
            try
            {
                // Switching to tab 0 after an edit or import copies the sums stored on sheet 1
                // without recomputing them. dataChange stays set, so every later switch repeats
                // the copy until isValidDuLieuTK clears it.
                if (sheetIndex == 0 && dataChange)
                {
                    tinhTk(winFpSpread, ToKhaiInfo);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Copies all thirty-two sums of sheet 1 to their cells on sheet 0, into both the model and
        /// the visible grid. It has no try block, so an exception goes to the caller's handler and
        /// the remaining copies are skipped.
        /// </summary>
        public void tinhTk(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            HTKKCMCSheetInfo sInfo_Pl01_1 = ToKhaiInfo.SheetInfos[1];
            HTKKCMCSheetInfo sInfo_Tk = ToKhaiInfo.SheetInfos[0];
            SheetView sView_Tk = winFpSpread.Sheets[0];

            // Within each group the four sum columns map in order to the DoanhThuNCCNN,
            // SoThueGTGTNCCNN, SoThueTNCNNCCNN and TongSoThueDaKhauTruNCCNN cells. For example,
            // the code "01" total of ct12 goes to DoanhThuNCCNN/ct09.
            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table1_sum_HH_8, path_I_sum_HH_ct4_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table1_sum_HH_9, path_I_sum_HH_ct5_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table1_sum_HH_10, path_I_sum_HH_ct6_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table1_sum_HH_11, path_I_sum_HH_ct7_tk);

            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table1_sum_DV_8, path_I_sum_DV_ct4_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table1_sum_DV_9, path_I_sum_DV_ct5_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table1_sum_DV_10, path_I_sum_DV_ct6_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table1_sum_DV_11, path_I_sum_DV_ct7_tk);

            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table1_sum_VT_8, path_I_sum_VT_ct4_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table1_sum_VT_9, path_I_sum_VT_ct5_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table1_sum_VT_10, path_I_sum_VT_ct6_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table1_sum_VT_11, path_I_sum_VT_ct7_tk);

            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table1_sum_KHAC_8, path_I_sum_KHAC_ct4_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table1_sum_KHAC_9, path_I_sum_KHAC_ct5_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table1_sum_KHAC_10, path_I_sum_KHAC_ct6_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table1_sum_KHAC_11, path_I_sum_KHAC_ct7_tk);

            // From here the later-table sums ct13 to ct16 go to the matching HKD cells ct16 to
            // ct19, in the same four-column order.
            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table2_sum_HH_9, path_II_sum_HH_ct4_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table2_sum_HH_10, path_II_sum_HH_ct5_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table2_sum_HH_11, path_II_sum_HH_ct6_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table2_sum_HH_12, path_II_sum_HH_ct7_tk);

            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table2_sum_DV_9, path_II_sum_DV_ct4_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table2_sum_DV_10, path_II_sum_DV_ct5_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table2_sum_DV_11, path_II_sum_DV_ct6_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table2_sum_DV_12, path_II_sum_DV_ct7_tk);

            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table2_sum_VT_9, path_II_sum_VT_ct4_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table2_sum_VT_10, path_II_sum_VT_ct5_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table2_sum_VT_11, path_II_sum_VT_ct6_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table2_sum_VT_12, path_II_sum_VT_ct7_tk);

            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table2_sum_KHAC_9, path_II_sum_KHAC_ct4_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table2_sum_KHAC_10, path_II_sum_KHAC_ct5_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table2_sum_KHAC_11, path_II_sum_KHAC_ct6_tk);
            tongPhuLucSangTk(sInfo_Pl01_1, sInfo_Tk, sView_Tk, pl01_1_table2_sum_KHAC_12, path_II_sum_KHAC_ct7_tk);

        }

        /// <summary>
        /// Copies one stored value from a sheet 1 static cell to a sheet 0 static cell without
        /// recomputing it. If the sum cell was never computed, its old contents pass through as
        /// they are.
        /// </summary>
        public void tongPhuLucSangTk(HTKKCMCSheetInfo sInfo_Pl01_1, HTKKCMCSheetInfo sInfoTk, SheetView sViewTk, string pathPhuLuc, string pathTk)
        {
            // Both cells must exist among the static cells; a null result throws at the assignment
            // below.
            HTKKCMCCellInfo cellValuePhuLuc = sInfo_Pl01_1.StaticCells.Find(x => x.Path == pathPhuLuc);
            HTKKCMCCellInfo cellValueTk = sInfoTk.StaticCells.Find(x => x.Path == pathTk);

            cellValueTk.Value = cellValuePhuLuc.Value;
            // The model and the visible cell are written together. RowIndex and ColIndex of the
            // template are 1-based, hence the -1 offsets.
            sViewTk.Cells[cellValueTk.CellTemplate.RowIndex - 1, cellValueTk.CellTemplate.ColIndex - 1].Value = cellValueTk.Value;
        }

        /// <summary>
        /// Changes nothing in the model; it redraws sheet 1 at the shared page from whatever the
        /// model holds, with layout suspended during the redraw.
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
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets column R of one row to column Q times a rate chosen by the code text in column AD:
        /// 1% for "01", 5% for "02", 3% for "03" and 5% for "04". Example: Q = 2,000,000 with code
        /// "03" gives 60,000. Any other code leaves R unchanged. iRow is 1-based, like the column
        /// numbers.
        /// </summary>
        public void TinhCt10_Pl_Bang1(SheetView sView, HTKKCMCSheetInfo sInfo, int iRow)
        {
            // Text gives the cell's displayed string, so the code is compared as the cell shows
            // it.
            string maNhomNghanh = sView.Cells[iRow - 1, colMaHangHoa - 1].Text;
            int colDoanhThu = HTKKFile.ColumnLettersToIndex("Q");
            int colThue = HTKKFile.ColumnLettersToIndex("R");
            // Only one of the four tests can match, because the codes differ; a null Q counts as 0
            // and yields a rate of 0.
            if (maNhomNghanh == MA_NHOM_NGANH_MA_HANG_HOA) sView.Cells[iRow - 1, colThue - 1].Value = Convert.ToDouble(sView.Cells[iRow - 1, colDoanhThu - 1].Value) * 0.01;
            if (maNhomNghanh == MA_NHOM_NGANH_MA_DICH_VU) sView.Cells[iRow - 1, colThue - 1].Value = Convert.ToDouble(sView.Cells[iRow - 1, colDoanhThu - 1].Value) * 0.05;
            if (maNhomNghanh == MA_NHOM_NGANH_MA_VAN_TAI) sView.Cells[iRow - 1, colThue - 1].Value = Convert.ToDouble(sView.Cells[iRow - 1, colDoanhThu - 1].Value) * 0.03;
            if (maNhomNghanh == MA_NHOM_NGANH_MA_KHAC) sView.Cells[iRow - 1, colThue - 1].Value = Convert.ToDouble(sView.Cells[iRow - 1, colDoanhThu - 1].Value) * 0.05;
        }

        #endregion
    }
}
