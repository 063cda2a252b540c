using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Drawing;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Code-behind for one return sheet. Cell ids are stored as "column letters_row" strings, and
    /// each CellId_ property turns one into an int array that is used as [1] = row and [0] = column
    /// when indexing Cells.
    /// </summary>
    public class PersonalIncomeTaxForm06
    {
        //Const
        #region Const
        #region CellId_Sheet
        //Mã HTKK của Cell
        /// <summary>
        /// Cell dữ liệu người nộp thuế
        /// </summary>
        private int[] CellId_ct12
        {
            // Each read converts the stored id again. Changing a cellId_ string therefore moves
            // every read and write of that field.
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct12);
            }
        }
        /// <summary>
        /// Cell dữ liệu người nộp thuế
        /// </summary>
        private int[] CellId_ct13
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct13);
            }
        }
        /// <summary>
        /// Cell dữ liệu người nộp thuế
        /// </summary>
        private int[] CellId_ct14
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct14);
            }
        }
        /// <summary>
        /// Cell dữ liệu người nộp thuế
        /// </summary>
        private int[] CellId_ct15
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct15);
            }
        }
        /// <summary>
        /// Cell dữ liệu người nộp thuế
        /// </summary>
        private int[] CellId_ct16
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct16);
            }
        }
        /// <summary>
        /// Cell dữ liệu người nộp thuế
        /// </summary>
        private int[] CellId_ct17
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct17);
            }
        }
        /// <summary>
        /// Cell dữ liệu người nộp thuế
        /// </summary>
        private int[] CellId_ct18
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct18);
            }
        }
        /// <summary>
        /// Cell dữ liệu người nộp thuế
        /// </summary>
        private int[] CellId_ct19
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct19);
            }
        }
        /// <summary>
        /// Chỉ tiêu có phát sinh
        /// </summary>
        private int[] CellId_SoPhatSinh_ct29
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoPhatSinh_ct29);
            }
        }
        /// <summary>
        /// Chỉ tiêu có phát sinh
        /// </summary>
        private int[] CellId_SoPhatSinh_ct30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoPhatSinh_ct30);
            }
        }
        /// <summary>
        /// Chỉ tiêu có phát sinh
        /// </summary>
        private int[] CellId_SoPhatSinh_ct31
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoPhatSinh_ct31);
            }
        }
        /// <summary>
        /// Chỉ tiêu có phát sinh
        /// </summary>
        private int[] CellId_SoPhatSinh_ct32
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoPhatSinh_ct32);
            }
        }

        /// <summary>
        /// Chỉ tiêu có phát sinh
        /// </summary>
        private int[] CellId_SoPhatSinh_ct33
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoPhatSinh_ct33);
            }
        }
        /// <summary>
        /// Chỉ tiêu có phát sinh
        /// </summary>
        private int[] CellId_SoPhatSinh_ct34
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoPhatSinh_ct34);
            }
        }
        /// <summary>
        /// Chỉ tiêu có phát sinh
        /// </summary>
        private int[] CellId_SoPhatSinh_ct35
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoPhatSinh_ct35);
            }
        }
        /// <summary>
        /// Chỉ tiêu có phát sinh
        /// </summary>
        private int[] CellId_SoPhatSinh_ct36
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoPhatSinh_ct36);
            }
        }
        /// <summary>
        /// Chỉ tiêu có phát sinh
        /// </summary>
        private int[] CellId_SoPhatSinh_ct37
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoPhatSinh_ct37);
            }
        }
        /// <summary>
        /// Chỉ tiêu có phát sinh
        /// </summary>
        private int[] CellId_SoPhatSinh_ct38
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoPhatSinh_ct38);
            }
        }
        /// <summary>
        /// Chỉ tiêu có phát sinh
        /// </summary>
        private int[] CellId_SoPhatSinh_ct39
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoPhatSinh_ct39);
            }
        }
        /// <summary>
        /// Chỉ tiêu có phát sinh
        /// </summary>
        private int[] CellId_SoPhatSinh_ct40
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoPhatSinh_ct40);
            }
        }
        /// <summary>
        /// Chỉ tiêu số luỹ kế
        /// </summary>
        private int[] CellId_SoLuyKe_ct29
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoLuyKe_ct29);
            }
        }
        /// <summary>
        /// Chỉ tiêu số luỹ kế
        /// </summary>
        private int[] CellId_SoLuyKe_ct30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoLuyKe_ct30);
            }
        }
        /// <summary>
        /// Chỉ tiêu số luỹ kế
        /// </summary>
        private List<int[]> lstIdxRowsRelate_SoLuyKe_Ct30
        {
            // Lists the cumulative and current-period cells of ct29, the cells that ct30's
            // cumulative value is computed from.
            get
            {
                return new List<int[]> { CellId_SoLuyKe_ct29, CellId_SoPhatSinh_ct29 };
            }
        }
        /// <summary>
        /// Chỉ tiêu số luỹ kế
        /// </summary>
        private int[] CellId_SoLuyKe_ct31
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoLuyKe_ct31);
            }
        }
        /// <summary>
        /// Chỉ tiêu số luỹ kế
        /// </summary>
        private int[] CellId_SoLuyKe_ct32
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoLuyKe_ct32);
            }
        }
        /// <summary>
        /// Chỉ tiêu số luỹ kế
        /// </summary>
        private List<int[]> lstIdxRowsRelate_SoLuyKe_Ct32
        {
            // Lists the cells that ct32's cumulative value is computed from: the cumulative and
            // current-period cells of ct31.
            get
            {
                return new List<int[]> { CellId_SoLuyKe_ct31, CellId_SoPhatSinh_ct31 };
            }
        }
        /// <summary>
        /// Chỉ tiêu số luỹ kế
        /// </summary>
        private int[] CellId_SoLuyKe_ct33
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoLuyKe_ct33);
            }
        }
        /// <summary>
        /// Chỉ tiêu số luỹ kế
        /// </summary>
        private int[] CellId_SoLuyKe_ct34
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoLuyKe_ct34);
            }
        }
        /// <summary>
        /// Chỉ tiêu số luỹ kế
        /// </summary>
        private int[] CellId_SoLuyKe_ct35
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoLuyKe_ct35);
            }
        }
        /// <summary>
        /// Chỉ tiêu số luỹ kế
        /// </summary>
        private int[] CellId_SoLuyKe_ct36
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoLuyKe_ct36);
            }
        }
        /// <summary>
        /// Chỉ tiêu số luỹ kế
        /// </summary>
        private int[] CellId_SoLuyKe_ct37
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoLuyKe_ct37);
            }
        }
        /// <summary>
        /// Chỉ tiêu số luỹ kế
        /// </summary>
        private int[] CellId_SoLuyKe_ct38
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoLuyKe_ct38);
            }
        }
        /// <summary>
        /// Chỉ tiêu số luỹ kế
        /// </summary>
        private int[] CellId_SoLuyKe_ct39
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoLuyKe_ct39);
            }
        }
        /// <summary>
        /// Chỉ tiêu số luỹ kế
        /// </summary>
        private int[] CellId_SoLuyKe_ct40
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoLuyKe_ct40);
            }
        }
        /// <summary>
        /// Chỉ tiêu số luỹ kế
        /// </summary>
        private List<int[]> lstIdxRowsRelate_SoLuyKe_Ct40
        {
            // Lists the cells that ct40's cumulative value is computed from: the cumulative and
            // current-period cells of ct39.
            get
            {
                return new List<int[]> { CellId_SoLuyKe_ct39, CellId_SoPhatSinh_ct39 };
            }
        }
        /// <summary>
        /// Chỉ tiêu số luỹ kế kỳ trước chuyển sang
        /// </summary>
        private int[] CellId_SoLuyKeKT_ct29
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoLuyKeKT_ct29);
            }
        }
        /// <summary>
        /// Chỉ tiêu số luỹ kế kỳ trước chuyển sang
        /// </summary>
        private int[] CellId_SoLuyKeKT_ct30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoLuyKeKT_ct30);
            }
        }
        /// <summary>
        /// Chỉ tiêu số luỹ kế kỳ trước chuyển sang
        /// </summary>
        private int[] CellId_SoLuyKeKT_ct31
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoLuyKeKT_ct31);
            }
        }
        /// <summary>
        /// Chỉ tiêu số luỹ kế kỳ trước chuyển sang
        /// </summary>
        private int[] CellId_SoLuyKeKT_ct32
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoLuyKeKT_ct32);
            }
        }
        /// <summary>
        /// Chỉ tiêu số luỹ kế kỳ trước chuyển sang
        /// </summary>
        private int[] CellId_SoLuyKeKT_ct33
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoLuyKeKT_ct33);
            }
        }
        /// <summary>
        /// Chỉ tiêu số luỹ kế kỳ trước chuyển sang
        /// </summary>
        private int[] CellId_SoLuyKeKT_ct34
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoLuyKeKT_ct34);
            }
        }
        /// <summary>
        /// Chỉ tiêu số luỹ kế kỳ trước chuyển sang
        /// </summary>
        private int[] CellId_SoLuyKeKT_ct35
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoLuyKeKT_ct35);
            }
        }
        /// <summary>
        /// Chỉ tiêu số luỹ kế kỳ trước chuyển sang
        /// </summary>
        private int[] CellId_SoLuyKeKT_ct36
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoLuyKeKT_ct36);
            }
        }
        /// <summary>
        /// Chỉ tiêu số luỹ kế kỳ trước chuyển sang
        /// </summary>
        private int[] CellId_SoLuyKeKT_ct37
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoLuyKeKT_ct37);
            }
        }
        /// <summary>
        /// Chỉ tiêu số luỹ kế kỳ trước chuyển sang
        /// </summary>
        private int[] CellId_SoLuyKeKT_ct38
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoLuyKeKT_ct38);
            }
        }
        /// <summary>
        /// Chỉ tiêu số luỹ kế kỳ trước chuyển sang
        /// </summary>
        private int[] CellId_SoLuyKeKT_ct39
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoLuyKeKT_ct39);
            }
        }
        /// <summary>
        /// Chỉ tiêu số luỹ kế kỳ trước chuyển sang
        /// </summary>
        private int[] CellId_SoLuyKeKT_ct40
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoLuyKeKT_ct40);
            }
        }
        /// <summary>
        /// Cell ID dữ liệu Người nộp thuế
        /// </summary>
        private string cellId_ct12 = "J_7";
        /// <summary>
        /// CellChange_0 compares these strings with the id it builds from the edited cell, so
        /// they must keep the same "letters_row" format.
        /// </summary>
        private string cellId_ct13 = "J_9";
        private string cellId_ct14 = "F_11";
        private string cellId_ct16 = "S_13";
        private string cellId_ct15 = "F_13";
        private string cellId_ct17 = "F_15";
        private string cellId_ct18 = "K_15";
        private string cellId_ct19 = "S_15";
        #endregion
        #region Const_ct25
        /// <summary>
        /// Cell ID của chỉ tiêu có phát sinh
        /// </summary>
        private string cellId_SoPhatSinh_ct29 = "P_40";
        private string cellId_SoPhatSinh_ct30 = "P_41";
        /// <summary>
        /// ct30 is 5% of ct29, rounded to a whole number. For example, 1,234,567 × 0.05 =
        /// 61,728.35, which becomes 61,728.
        /// </summary>
        private string formula_SoPhatSinh_ct30 = "ROUND(P40*0.05,0)";
        /// <summary>
        /// This path is the key used to find ct30's saved value in the data file.
        /// </summary>
        private string path_SoPhatSinh_ct30 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/SoPhatSinh/ct30";

        private string cellId_SoPhatSinh_ct31 = "P_43";
        private string cellId_SoPhatSinh_ct32 = "P_44";
        /// <summary>
        /// ct32 is 0.1% of ct31, rounded. For example, 1,234,567 × 0.001 = 1,234.567, which becomes
        /// 1,235.
        /// </summary>
        private string formula_SoPhatSinh_ct32 = "ROUND(P43*0.001,0)";
        private string path_SoPhatSinh_ct32 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/SoPhatSinh/ct32";

        private string cellId_SoPhatSinh_ct33 = "P_46";
        private string cellId_SoPhatSinh_ct34 = "P_47";
        private string cellId_SoPhatSinh_ct35 = "P_49";
        private string cellId_SoPhatSinh_ct36 = "P_50";
        private string cellId_SoPhatSinh_ct37 = "P_52";
        private string cellId_SoPhatSinh_ct38 = "P_53";
        private string cellId_SoPhatSinh_ct39 = "P_55";
        /// <summary>
        /// Cell ID của chỉ tiêu có phát sinh
        /// </summary>
        private string cellId_SoPhatSinh_ct40 = "P_56";
        /// <summary>
        /// 0.1/100 is the same 0.1% rate as ct32. For example, 5,000,000 gives 5,000.
        /// </summary>
        private string formula_SoPhatSinh_ct40 = "ROUND(P55*0.1/100,0)";
        private string path_SoPhatSinh_ct40 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/SoPhatSinh/ct40";

        /// <summary>
        /// Cell ID của chỉ tiêu số lũy kế
        /// </summary>
        private string cellId_SoLuyKe_ct29 = "V_40";
        /// <summary>
        /// The cumulative value is this period's amount plus the amount carried forward in column
        /// AB. For example, 10,000,000 + 25,000,000 = 35,000,000.
        /// </summary>
        private string formula_SoLuyKe_ct29 = "P40+AB40";
        private string path_SoLuyKe_ct29 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/SoLuyke/ct29";

        private string cellId_SoLuyKe_ct30 = "V_41";
        /// <summary>
        /// This is taken from the cumulative ct29, not from the current period. Continuing the
        /// example above, 35,000,000 × 0.05 = 1,750,000.
        /// </summary>
        private string formula_SoLuyKe_ct30 = "ROUND(V40*0.05,0)";
        private string path_SoLuyKe_ct30 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/SoLuyke/ct30";

        private string cellId_SoLuyKe_ct31 = "V_43";
        private string formula_SoLuyKe_ct31 = "P43+AB43";
        private string path_SoLuyKe_ct31 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/SoLuyke/ct31";

        private string cellId_SoLuyKe_ct32 = "V_44";
        private string formula_SoLuyKe_ct32 = "ROUND(V43*0.001,0)";
        private string path_SoLuyKe_ct32 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/SoLuyke/ct32";

        private string cellId_SoLuyKe_ct33 = "V_46";
        private string formula_SoLuyKe_ct33 = "P46+AB46";
        private string path_SoLuyKe_ct33 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/SoLuyke/ct33";

        /// <summary>
        /// ct34 has no formula or path, so no cell change recomputes it and DuaGiaTriTuDataFile
        /// does not reload it.
        /// </summary>
        private string cellId_SoLuyKe_ct34 = "V_47";

        private string cellId_SoLuyKe_ct35 = "V_49";
        private string formula_SoLuyKe_ct35 = "P49+AB49";
        private string path_SoLuyKe_ct35 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/SoLuyke/ct35";

        /// <summary>
        /// ct36 has no formula or path either, so it is left out of both recomputing and reloading.
        /// </summary>
        private string cellId_SoLuyKe_ct36 = "V_50";

        private string cellId_SoLuyKe_ct37 = "V_52";
        private string formula_SoLuyKe_ct37 = "P52+AB52";
        private string path_SoLuyKe_ct37 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/SoLuyke/ct37";

        private string cellId_SoLuyKe_ct38 = "V_53";
        private string formula_SoLuyKe_ct38 = "P53+AB53";
        private string path_SoLuyKe_ct38 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/SoLuyke/ct38";

        private string cellId_SoLuyKe_ct39 = "V_55";
        private string formula_SoLuyKe_ct39 = "P55+AB55";
        private string path_SoLuyKe_ct39 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/SoLuyke/ct39";

        /// <summary>
        /// Cell ID của chỉ tiêu số lũy kế
        /// </summary>
        private string cellId_SoLuyKe_ct40 = "V_56";
        private string formula_SoLuyKe_ct40 = "ROUND(V55*0.1/100,0)";
        private string path_SoLuyKe_ct40 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/SoLuyke/ct40";

        /// <summary>
        /// Cell ID của chỉ tiêu số lũy kế kỳ trước chuyển sang
        /// </summary>
        private string cellId_SoLuyKeKT_ct29 = "AB_40";
        private string cellId_SoLuyKeKT_ct30 = "AB_41";
        private string cellId_SoLuyKeKT_ct31 = "AB_43";
        private string cellId_SoLuyKeKT_ct32 = "AB_44";
        private string cellId_SoLuyKeKT_ct33 = "AB_46";
        private string cellId_SoLuyKeKT_ct34 = "AB_47";
        private string cellId_SoLuyKeKT_ct35 = "AB_49";
        private string cellId_SoLuyKeKT_ct36 = "AB_50";
        private string cellId_SoLuyKeKT_ct37 = "AB_52";
        private string cellId_SoLuyKeKT_ct38 = "AB_53";
        private string cellId_SoLuyKeKT_ct39 = "AB_55";
        private string cellId_SoLuyKeKT_ct40 = "AB_56";

        #endregion
        #endregion

        //Sự kiện
        #region Sự kiện

        /// <summary>
        /// Hàm dựng
        /// </summary>
        public PersonalIncomeTaxForm06()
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
        /// Giống Onload
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // The order matters. Agent cells are locked or unlocked first, then the
            // carried-forward column AB is filled, and values from the saved file are written last
            // so they override anything set before.
            try
            {
                //Xử lý thông tin tổ chức khai thay
                XuLyThongTin_ToChucKhaiThay(sView);

                //Lấy số lũy kế kỳ trước chuyển sang
                this.FillSoLuyKeKT_ToSheet(sView, PeriodInfo, ToKhaiInfo, HeaderInfo);

                //Duyệt file
                if (ToKhaiInfo.SheetInfos[0].IsReadDataFile)
                {
                    // Saved values are written as plain values, so they stay as saved until an
                    // edit puts a formula back.
                    DuaGiaTriTuDataFile(sView, ToKhaiInfo.SheetInfos[0]);
                }
            }
            catch (Exception ex)
            {
                // Errors during loading are only logged, so the sheet still opens with whatever
                // was filled before the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Xử lý một số trường hợp phát sinh thay đổi giá trị trên ô
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                //Lấy ra mã CellID
                string cellID = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow.ToString();
                //Tổ chức khai thay
                if (cellID == cellId_ct12 || cellID == cellId_ct13)
                {
                    XuLyThongTin_ToChucKhaiThay(winFpSpread.Sheets[0]);
                }
                else
                {
                    // Only these cells start a recalculation. Cells that a formula derives from
                    // them are left out, so writing a formula never sets off another edit here.
                    List<string> lstCellChangeId = new List<string> { this.cellId_SoPhatSinh_ct29, this.cellId_SoLuyKe_ct29, this.cellId_SoPhatSinh_ct31, this.cellId_SoLuyKe_ct31, this.cellId_SoPhatSinh_ct33, this.cellId_SoPhatSinh_ct35, this.cellId_SoPhatSinh_ct37, this.cellId_SoPhatSinh_ct38, this.cellId_SoPhatSinh_ct39, this.cellId_SoLuyKe_ct39 };
                    if (lstCellChangeId.Contains(cellID))
                    {
                        XuLyCellChange(winFpSpread.Sheets[0], cellID);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        //Phương thức
        #region Phương thức

        /// <summary>
        /// Kiểm tra hồ sơ có lỗi cách nhập hay không (chỉ lỗi nhảy cảnh báo 1 hoặc không dừng gửi tờ khai được)
        /// </summary>
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                bool flag = true;
                // Validate_0 sets the colour of tab 0. The check that follows reads that colour,
                // so it must run first.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                //Không đóng gói tờ khai khi sai so lan 2
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink)
                    flag = false;

                //Kiểm tra cảnh báo cho lên cái gì
                int indexSheet;
                int cskharTriceCaoNhat;
                // Keys are sheet indexes and values are the highest warning level: 2 turns the tab
                // pink, and 1 turns it yellow only if the tab is white.
                foreach (KeyValuePair<int, int> entry in levelWarning)
                {
                    indexSheet = entry.Key;
                    cskharTriceCaoNhat = entry.Value;
                    // Level 2 only changes the colour if the tab is not pink already.
                    if (cskharTriceCaoNhat == 2 && winFpSpread.TabStrip[indexSheet].BackColor != Color.Pink)
                    {
                        winFpSpread.TabStrip[indexSheet].BackColor = Color.Pink;
                    }
                    else if (cskharTriceCaoNhat == 1 && winFpSpread.TabStrip[indexSheet].BackColor == Color.White)
                    {
                        winFpSpread.TabStrip[indexSheet].BackColor = Color.Yellow;
                    }
                    else if (cskharTriceCaoNhat != 1 && cskharTriceCaoNhat != 2)
                    {
                        winFpSpread.TabStrip[indexSheet].BackColor = Color.White;
                    }
                }
                return flag;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // The error is logged and then rethrown, so the caller decides whether the return
                // can still be packaged.
                throw ex;
            }
        }

        /// <summary>
        /// Hàm thực hiện việc kiểm tra số liệu trên bảng kê
        /// </summary>
        /// <returns></returns>
        private void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                // 0 means no problem, 1 means a warning and 2 means an error. Only 0 and 2 are
                // ever set in this method.
                int cskarCaoNhatToanToKhai = 0;

                //Mã số thuế người nộp thuế
                string mstChuLaoDong = winFpSpread.Sheets[0].Cells[CellId_ct13[1], CellId_ct13[0]].Text;
                // An empty code is not an error; any earlier marker on the cell is removed.
                if (!HTKKFormater.isNullString(mstChuLaoDong))
                {
                    //Check định dạng mã số thuế
                    if (!ValidateBase.CheckMaSoThue(mstChuLaoDong))
                    {
                        // The cell is shown in pink with message "0047", and the whole return is
                        // raised to level 2.
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct13[1], CellId_ct13[0], HTKKFile.GetMessage("0047"), 0);
                        cskarCaoNhatToanToKhai = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct13[1], CellId_ct13[0], false);
                }
                else
                {
                    HTKKFile.RemoveValidate(sViewTK, CellId_ct13[1], CellId_ct13[0], false);
                }

                //Check màu tất cả các sheet trong tab
                if (cskarCaoNhatToanToKhai == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (cskarCaoNhatToanToKhai == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Xử lý thông tin tổ chức khai thay
        /// </summary>
        private void XuLyThongTin_ToChucKhaiThay(SheetView sViewTK)
        {
            try
            {
                //MST và tên đại lý thuế
                string mstDaiLyThue = sViewTK.Cells[CellId_ct12[1], CellId_ct12[0]].Text;
                string mstNguoiQuyetToan = sViewTK.Cells[CellId_ct13[1], CellId_ct13[0]].Text;

                //Neu ca hai deu trong thi cho by empty
                if (string.IsNullOrEmpty(mstDaiLyThue) && string.IsNullOrEmpty(mstNguoiQuyetToan))
                {
                    // Each agent cell from ct14 to ct19 gets the same call with true and two empty
                    // strings.
                    GeneralFunctions.ChangeValueCell(sViewTK, CellId_ct14[1], CellId_ct14[0], true, "", "");
                    GeneralFunctions.ChangeValueCell(sViewTK, CellId_ct15[1], CellId_ct15[0], true, "", "");
                    GeneralFunctions.ChangeValueCell(sViewTK, CellId_ct16[1], CellId_ct16[0], true, "", "");
                    GeneralFunctions.ChangeValueCell(sViewTK, CellId_ct17[1], CellId_ct17[0], true, "", "");
                    GeneralFunctions.ChangeValueCell(sViewTK, CellId_ct18[1], CellId_ct18[0], true, "", "");
                    GeneralFunctions.ChangeValueCell(sViewTK, CellId_ct19[1], CellId_ct19[0], true, "", "");

                }
                else
                {
                    // Only the lock is released here, so values already typed into the agent cells
                    // are kept.
                    sViewTK.Cells[CellId_ct14[1], CellId_ct14[0]].Locked = false;
                    sViewTK.Cells[CellId_ct15[1], CellId_ct15[0]].Locked = false;
                    sViewTK.Cells[CellId_ct16[1], CellId_ct16[0]].Locked = false;
                    sViewTK.Cells[CellId_ct17[1], CellId_ct17[0]].Locked = false;
                    sViewTK.Cells[CellId_ct18[1], CellId_ct18[0]].Locked = false;
                    sViewTK.Cells[CellId_ct19[1], CellId_ct19[0]].Locked = false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are passed to the caller, which logs them.
                throw ex;
            }
        }

        /// <summary>
        /// Xử lý sự kiện thay đổi của từng cell (Having event change)
        /// </summary>        
        private void XuLyCellChange(SheetView sView, string cellChangeID)
        {
            try
            {
                #region Cột có phát sinh
                if (cellId_SoPhatSinh_ct29 == cellChangeID)
                {
                    // Editing the current amount puts back the cumulative formula and both tax
                    // formulas. This is needed because a saved value or a typed total may have
                    // replaced them.
                    sView.Cells[CellId_SoLuyKe_ct29[1], CellId_SoLuyKe_ct29[0]].Formula = formula_SoLuyKe_ct29;
                    sView.Cells[CellId_SoPhatSinh_ct30[1], CellId_SoPhatSinh_ct30[0]].Formula = formula_SoPhatSinh_ct30;
                    sView.Cells[CellId_SoLuyKe_ct30[1], CellId_SoLuyKe_ct30[0]].Formula = formula_SoLuyKe_ct30;
                }
                else if (cellId_SoLuyKe_ct29 == cellChangeID)
                {
                    // Removes the formula so a cumulative value typed directly into V40 stays. The
                    // tax on the cumulative value is then computed again from that typed number.
                    sView.Cells[CellId_SoLuyKe_ct29[1], CellId_SoLuyKe_ct29[0]].ResetFormula();
                    sView.Cells[CellId_SoLuyKe_ct30[1], CellId_SoLuyKe_ct30[0]].Formula = formula_SoLuyKe_ct30;

                }
                else if (cellId_SoPhatSinh_ct31 == cellChangeID)
                {
                    // Works the same way as ct29: the cumulative value and both 0.1% tax cells go
                    // back to formulas.
                    sView.Cells[CellId_SoLuyKe_ct31[1], CellId_SoLuyKe_ct31[0]].Formula = formula_SoLuyKe_ct31;
                    sView.Cells[CellId_SoPhatSinh_ct32[1], CellId_SoPhatSinh_ct32[0]].Formula = formula_SoPhatSinh_ct32;
                    sView.Cells[CellId_SoLuyKe_ct32[1], CellId_SoLuyKe_ct32[0]].Formula = formula_SoLuyKe_ct32;
                }
                else if (cellId_SoLuyKe_ct31 == cellChangeID)
                {
                    // A cumulative value typed into V43 is kept, and ct32's cumulative value is
                    // computed again from it.
                    sView.Cells[CellId_SoLuyKe_ct31[1], CellId_SoLuyKe_ct31[0]].ResetFormula();
                    sView.Cells[CellId_SoLuyKe_ct32[1], CellId_SoLuyKe_ct32[0]].Formula = formula_SoLuyKe_ct32;

                }
                else if (cellId_SoPhatSinh_ct33 == cellChangeID)
                {
                    // For ct33, ct35, ct37 and ct38 only the cumulative sum is recomputed, because
                    // no tax cell depends on them.
                    sView.Cells[CellId_SoLuyKe_ct33[1], CellId_SoLuyKe_ct33[0]].Formula = formula_SoLuyKe_ct33;
                }
                else if (cellId_SoPhatSinh_ct35 == cellChangeID)
                {
                    sView.Cells[CellId_SoLuyKe_ct35[1], CellId_SoLuyKe_ct35[0]].Formula = formula_SoLuyKe_ct35;
                }
                else if (cellId_SoPhatSinh_ct37 == cellChangeID)
                {
                    sView.Cells[CellId_SoLuyKe_ct37[1], CellId_SoLuyKe_ct37[0]].Formula = formula_SoLuyKe_ct37;
                }
                else if (cellId_SoPhatSinh_ct38 == cellChangeID)
                {
                    sView.Cells[CellId_SoLuyKe_ct38[1], CellId_SoLuyKe_ct38[0]].Formula = formula_SoLuyKe_ct38;
                }
                else if (cellId_SoPhatSinh_ct39 == cellChangeID)
                {
                    // The cumulative value of ct39 and both ct40 tax cells are set back to
                    // formulas.
                    sView.Cells[CellId_SoLuyKe_ct39[1], CellId_SoLuyKe_ct39[0]].Formula = formula_SoLuyKe_ct39;
                    sView.Cells[CellId_SoPhatSinh_ct40[1], CellId_SoPhatSinh_ct40[0]].Formula = formula_SoPhatSinh_ct40;
                    sView.Cells[CellId_SoLuyKe_ct40[1], CellId_SoLuyKe_ct40[0]].Formula = formula_SoLuyKe_ct40;
                }
                else if (cellId_SoLuyKe_ct39 == cellChangeID)
                {
                    // Only ct40's cumulative value is recomputed; the cumulative cell V55 itself
                    // is not touched.
                    sView.Cells[CellId_SoLuyKe_ct40[1], CellId_SoLuyKe_ct40[0]].Formula = formula_SoLuyKe_ct40;
                }
                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Đưa giá trị từ data file vào
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="sInfoTK"></param>
        private void DuaGiaTriTuDataFile(SheetView sView, HTKKCMCSheetInfo sInfoTK)
        {
            try
            {
                //Lấy các giá trị từ Datafile load vào tờ khai
                double ctiu29_cotPhatSinh = Convert.ToDouble(sInfoTK.StaticCells.Find(cell => cell.Path == path_SoPhatSinh_ct30).Value);
                double ctiu31_cotPhatSinh = Convert.ToDouble(sInfoTK.StaticCells.Find(cell => cell.Path == path_SoPhatSinh_ct32).Value);
                double ctiu39_cotPhatSinh = Convert.ToDouble(sInfoTK.StaticCells.Find(cell => cell.Path == path_SoPhatSinh_ct40).Value);

                double ctiu29_luyke = Convert.ToDouble(sInfoTK.StaticCells.Find(cell => cell.Path == path_SoLuyKe_ct29).Value);
                double ctiu30_luyke = Convert.ToDouble(sInfoTK.StaticCells.Find(cell => cell.Path == path_SoLuyKe_ct30).Value);
                double ctiu31_luyke = Convert.ToDouble(sInfoTK.StaticCells.Find(cell => cell.Path == path_SoLuyKe_ct31).Value);
                double ctiu32_luyke = Convert.ToDouble(sInfoTK.StaticCells.Find(cell => cell.Path == path_SoLuyKe_ct32).Value);
                double ctiu33_luyke = Convert.ToDouble(sInfoTK.StaticCells.Find(cell => cell.Path == path_SoLuyKe_ct33).Value);
                double ctiu35_luyke = Convert.ToDouble(sInfoTK.StaticCells.Find(cell => cell.Path == path_SoLuyKe_ct35).Value);
                double ctiu37_luyke = Convert.ToDouble(sInfoTK.StaticCells.Find(cell => cell.Path == path_SoLuyKe_ct37).Value);
                double ctiu38_luyke = Convert.ToDouble(sInfoTK.StaticCells.Find(cell => cell.Path == path_SoLuyKe_ct38).Value);
                double ctiu39_luyke = Convert.ToDouble(sInfoTK.StaticCells.Find(cell => cell.Path == path_SoLuyKe_ct39).Value);
                double ctiu40_luyke = Convert.ToDouble(sInfoTK.StaticCells.Find(cell => cell.Path == path_SoLuyKe_ct40).Value);

                //Hiển thị giá trị lên sheet TK
                sView.Cells[CellId_SoPhatSinh_ct30[1], CellId_SoPhatSinh_ct30[0]].Value = ctiu29_cotPhatSinh;
                sView.Cells[CellId_SoPhatSinh_ct32[1], CellId_SoPhatSinh_ct32[0]].Value = ctiu31_cotPhatSinh;
                sView.Cells[CellId_SoPhatSinh_ct40[1], CellId_SoPhatSinh_ct40[0]].Value = ctiu39_cotPhatSinh;

                sView.Cells[CellId_SoLuyKe_ct29[1], CellId_SoLuyKe_ct29[0]].Value = ctiu29_luyke;
                sView.Cells[CellId_SoLuyKe_ct30[1], CellId_SoLuyKe_ct30[0]].Value = ctiu30_luyke;
                sView.Cells[CellId_SoLuyKe_ct31[1], CellId_SoLuyKe_ct31[0]].Value = ctiu31_luyke;
                sView.Cells[CellId_SoLuyKe_ct32[1], CellId_SoLuyKe_ct32[0]].Value = ctiu32_luyke;
                sView.Cells[CellId_SoLuyKe_ct33[1], CellId_SoLuyKe_ct33[0]].Value = ctiu33_luyke;
                sView.Cells[CellId_SoLuyKe_ct35[1], CellId_SoLuyKe_ct35[0]].Value = ctiu35_luyke;
                sView.Cells[CellId_SoLuyKe_ct37[1], CellId_SoLuyKe_ct37[0]].Value = ctiu37_luyke;
                sView.Cells[CellId_SoLuyKe_ct38[1], CellId_SoLuyKe_ct38[0]].Value = ctiu38_luyke;
                sView.Cells[CellId_SoLuyKe_ct39[1], CellId_SoLuyKe_ct39[0]].Value = ctiu39_luyke;
                sView.Cells[CellId_SoLuyKe_ct40[1], CellId_SoLuyKe_ct40[0]].Value = ctiu40_luyke;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Lấy giá trị kỳ trước chuyển sang
        /// </summary>
        private Dictionary<string, string> GetPreperiodValue(HTKKPeriodInfo periodInfo, HTKKCMCToKhaiInfo toKhaiInfo, HTKKHeaderInfo headerInfo, List<string> lstCellId)
        {
            try
            {
                //Lay thong tin phu luc
                Dictionary<string, string> dicSoLuyKe = new Dictionary<string, string>();
                List<string> lstNameXmlFileSoLuyKeLinhPhi, lstNameXmlFileSoLuyKeQuy;
                //Get thông tin kỳ trước chuyển sang
                lstNameXmlFileSoLuyKeLinhPhi = GeneralFunctions.GetPreperiodFileName_ThangAndQuy(periodInfo, toKhaiInfo, 0);
                lstNameXmlFileSoLuyKeQuy = GeneralFunctions.GetPreperiodFileName_ThangAndQuy(periodInfo, toKhaiInfo, 1);
                //Get path file NNT tương ứng
                string dataFolder = HTKKConfig.DATAFILES + "\\" + headerInfo.mst;
                DirectoryInfo di = new DirectoryInfo(dataFolder);
                int lengthFileNameRp = toKhaiInfo.DataFileNameSaveExtend.Split('_').Length - 1;
                string fileNamePreperiod = string.Empty;

                // Nothing is read unless the list passed 1 has a name.
                if (lstNameXmlFileSoLuyKeQuy != null && lstNameXmlFileSoLuyKeQuy.Count > 0)
                {
                    // The file from the list passed 1 is used by default. When the list passed 0
                    // also has a name, that file takes its place.
                    fileNamePreperiod = dataFolder + "\\" + lstNameXmlFileSoLuyKeQuy[0] + ".xml";
                    if (lstNameXmlFileSoLuyKeLinhPhi != null && lstNameXmlFileSoLuyKeLinhPhi.Count > 0)
                        fileNamePreperiod = dataFolder + "\\" + lstNameXmlFileSoLuyKeLinhPhi[0] + ".xml";

                    //Lay so luy ke ky truoc
                    if (!string.IsNullOrEmpty(fileNamePreperiod))
                    {
                        // A missing file is not an error; the result is simply empty.
                        if (File.Exists(fileNamePreperiod))
                        {
                            // Values are read by the cell ids in lstCellId, so the previous file
                            // must store its cumulative totals under the same cell ids.
                            dicSoLuyKe = GeneralFunctions.GetValueInXml(fileNamePreperiod, lstCellId);
                        }
                    }
                }

                return dicSoLuyKe;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Đồng bộ số liệu của kỳ trước sang
        /// </summary>
        private void FillSoLuyKeKT_ToSheet(SheetView sViewTK, HTKKPeriodInfo periodInfo, HTKKCMCToKhaiInfo toKhaiInfo, HTKKHeaderInfo headerInfo)
        {
            try
            {
                //Lay so luy ke tu file XML cua ky truoc
                List<string> lstCellId = new List<string> { this.cellId_SoLuyKe_ct29, this.cellId_SoLuyKe_ct30, this.cellId_SoLuyKe_ct31, this.cellId_SoLuyKe_ct32, this.cellId_SoLuyKe_ct33,
                 this.cellId_SoLuyKe_ct34, this.cellId_SoLuyKe_ct35, this.cellId_SoLuyKe_ct36, this.cellId_SoLuyKe_ct37, this.cellId_SoLuyKe_ct38, this.cellId_SoLuyKe_ct39, this.cellId_SoLuyKe_ct40 };

                Dictionary<string, string> dic = this.GetPreperiodValue(periodInfo, toKhaiInfo, headerInfo, lstCellId);
                // An empty result leaves column AB unchanged.
                if (dic != null && dic.Count > 0)
                {
                    // Each column V total from the previous period goes into the AB cell on the
                    // same row. The indexer needs every id to be present as a key; a missing one
                    // throws, and the error is logged and rethrown.
                    sViewTK.Cells[CellId_SoLuyKeKT_ct29[1], CellId_SoLuyKeKT_ct29[0]].Value = dic[cellId_SoLuyKe_ct29];
                    sViewTK.Cells[CellId_SoLuyKeKT_ct30[1], CellId_SoLuyKeKT_ct30[0]].Value = dic[cellId_SoLuyKe_ct30];
                    sViewTK.Cells[CellId_SoLuyKeKT_ct31[1], CellId_SoLuyKeKT_ct31[0]].Value = dic[cellId_SoLuyKe_ct31];
                    sViewTK.Cells[CellId_SoLuyKeKT_ct32[1], CellId_SoLuyKeKT_ct32[0]].Value = dic[cellId_SoLuyKe_ct32];
                    sViewTK.Cells[CellId_SoLuyKeKT_ct33[1], CellId_SoLuyKeKT_ct33[0]].Value = dic[cellId_SoLuyKe_ct33];
                    sViewTK.Cells[CellId_SoLuyKeKT_ct34[1], CellId_SoLuyKeKT_ct34[0]].Value = dic[cellId_SoLuyKe_ct34];
                    sViewTK.Cells[CellId_SoLuyKeKT_ct35[1], CellId_SoLuyKeKT_ct35[0]].Value = dic[cellId_SoLuyKe_ct35];
                    sViewTK.Cells[CellId_SoLuyKeKT_ct36[1], CellId_SoLuyKeKT_ct36[0]].Value = dic[cellId_SoLuyKe_ct36];
                    sViewTK.Cells[CellId_SoLuyKeKT_ct37[1], CellId_SoLuyKeKT_ct37[0]].Value = dic[cellId_SoLuyKe_ct37];
                    sViewTK.Cells[CellId_SoLuyKeKT_ct38[1], CellId_SoLuyKeKT_ct38[0]].Value = dic[cellId_SoLuyKe_ct38];
                    sViewTK.Cells[CellId_SoLuyKeKT_ct39[1], CellId_SoLuyKeKT_ct39[0]].Value = dic[cellId_SoLuyKe_ct39];
                    sViewTK.Cells[CellId_SoLuyKeKT_ct40[1], CellId_SoLuyKeKT_ct40[0]].Value = dic[cellId_SoLuyKe_ct40];
                }

            }//Ket thuc try
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
    }
}
