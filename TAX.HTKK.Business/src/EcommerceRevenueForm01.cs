/*
 * Handles grid events, calculations and checks for a return laid out on sheets 0, 1 and 2 of a
 * FarPoint Spread control, keeping each sheet's HTKKCMCSheetInfo model in step with the grid.
 * Edits on the paged sheet 1 derive two amounts from revenue at a rate set by the row's group
 * code, copy the row to its model and refresh totals. Totals follow a fixed chain:
 * TinhTongSoThueDaKhauTru_PL01_1 rebuilds ct12, TinhSoThueDuocGiam subtracts matching sheet-2
 * reductions, tinhTong_Pl01_1 sums per group and tinhTk copies those sums into sheet 0.
 * isValidDuLieuTK recomputes everything, then Validate_1 and Validate_2 mark errors and colour the
 * tabs. The dataChange flag and the static paging fields of GeneralFunctions are shared by these
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using System.Data;
using System.IO;
using FarPoint.Win.Spread.CellType;
using System.Drawing;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace TAX.HTKK.Business
{
    /// <summary>
    /// Apart from the dataChange flag, the instance holds only fixed path and code strings. The
    /// grid and the return model are passed into every call, and the page index, page size and
    /// footer state are read from static fields of GeneralFunctions.
    /// </summary>
    public class EcommerceRevenueForm01
    {
        string pathTable0 = "PLuc_01_1_BK_CNKD_TMDT/BKeCNKD-NguoiVN/CTietCNKD";      
        /// <summary>
        /// Row-template paths, matched against RowsInfo.Cells[].Path of each sheet-1 table to find
        /// where a value sits in a row's RowValue list. They are relative to one row, unlike the
        /// full total paths further down, which are looked up among a sheet's StaticCells.
        /// </summary>
        string pl01_1_pathCt01 = "path_stt";
        string pl01_1_pathCt02 = "ct02";
        string pl01_1_pathCt03 = "ct03";
        string pl01_1_pathCt04 = "ct04";
        string pl01_1_pathCt05 = "ct05";
        string pl01_1_pathCt06 = "ct06";
        string pl01_1_pathCt07 = "ct07";
        string pl01_1_pathCt08Ma = "ct08_ma";
        string pl01_1_pathCt08Ten = "ct08_ten";
        string pl01_1_pathCt13 = "ct13";
        string pl01_1_pathMaGiayTo = "ma_giayto";
        string pl01_1_pathTenGiayTo = "ten_giayto";

        /// <summary>
        /// Sheet-0 cells written by tinhTk. The ct09, ct10, ct11 and ct12 leaves take the ct09
        /// totals of group codes 01, 02, 03 and 04 in that order, and the TongCong/ct13_1 cell
        /// takes the sum of those four values.
        /// </summary>
        string tk_pathCt04_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThu/ct09";
        string tk_pathCt04_2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThu/ct10";
        string tk_pathCt04_3 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThu/ct11";
        string tk_pathCt04_4 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThu/ct12";
        string tk_pathCt04_5 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/TongCong/ct13_1";


        /// <summary>
        /// Filled in the same order from the per-group ct10 totals (the ct14 cells of the TongCong
        /// groups), with TongCong/ct13_2 holding the sum of the four.
        /// </summary>
        string tk_pathCt05_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueGTGT/ct09";
        string tk_pathCt05_2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueGTGT/ct10";
        string tk_pathCt05_3 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueGTGT/ct11";
        string tk_pathCt05_4 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueGTGT/ct12";
        string tk_pathCt05_5 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/TongCong/ct13_2";

        /// <summary>
        /// Filled in the same order from the per-group ct11 totals (the ct15 cells), with
        /// TongCong/ct13_3 holding their sum.
        /// </summary>
        string tk_pathCt06_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueTNCN/ct09";
        string tk_pathCt06_2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueTNCN/ct10";
        string tk_pathCt06_3 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueTNCN/ct11";
        string tk_pathCt06_4 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/SoThueTNCN/ct12";
        string tk_pathCt06_5 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/TongCong/ct13_3";

        /// <summary>
        /// Filled in the same order from the per-group ct12 totals (the ct16 cells), which are net
        /// of matching reductions by the time tinhTk copies them; TongCong/ct13_4 holds their sum.
        /// </summary>
        string tk_pathCt07_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/TongSoThueDaKhauTru/ct09";
        string tk_pathCt07_2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/TongSoThueDaKhauTru/ct10";
        string tk_pathCt07_3 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/TongSoThueDaKhauTru/ct11";
        string tk_pathCt07_4 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/TongSoThueDaKhauTru/ct12";
        string tk_pathCt07_5 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/TongCong/ct13_4";


        /// <summary>
        /// tinhTong_Pl01_1 sums each row's ct09 into the ct13 total of its group, ct10 into ct14,
        /// ct11 into ct15 and ct12 into ct16. One total cell exists for each of the four group
        /// codes, sixteen in all.
        /// </summary>
        string pl01_1_pathCt09 = "ct09";
        string pl01_1_pathTotal09_HangHoa = "PLuc_01_1_BK_CNKD_TMDT/TongCongHangHoa/ct13";
        string pl01_1_pathTotal09_DichVu = "PLuc_01_1_BK_CNKD_TMDT/TongCongDichVu/ct13";
        string pl01_1_pathTotal09_VanTai = "PLuc_01_1_BK_CNKD_TMDT/TongCongVanTai/ct13";
        string pl01_1_pathTotal09_Khac = "PLuc_01_1_BK_CNKD_TMDT/TongCongKinhDoanhKhac/ct13";
        string pl01_1_pathCt10 = "ct10";
        string pl01_1_pathTotal10_HangHoa = "PLuc_01_1_BK_CNKD_TMDT/TongCongHangHoa/ct14";
        string pl01_1_pathTotal10_DichVu = "PLuc_01_1_BK_CNKD_TMDT/TongCongDichVu/ct14";
        string pl01_1_pathTotal10_VanTai = "PLuc_01_1_BK_CNKD_TMDT/TongCongVanTai/ct14";
        string pl01_1_pathTotal10_Khac = "PLuc_01_1_BK_CNKD_TMDT/TongCongKinhDoanhKhac/ct14";
        string pl01_1_pathCt11 = "ct11";
        string pl01_1_pathTotal11_HangHoa = "PLuc_01_1_BK_CNKD_TMDT/TongCongHangHoa/ct15";
        string pl01_1_pathTotal11_DichVu = "PLuc_01_1_BK_CNKD_TMDT/TongCongDichVu/ct15";
        string pl01_1_pathTotal11_VanTai = "PLuc_01_1_BK_CNKD_TMDT/TongCongVanTai/ct15";
        string pl01_1_pathTotal11_Khac = "PLuc_01_1_BK_CNKD_TMDT/TongCongKinhDoanhKhac/ct15";
        string pl01_1_pathCt12 = "ct12";
        string pl01_1_pathTotal12_HangHoa = "PLuc_01_1_BK_CNKD_TMDT/TongCongHangHoa/ct16";
        string pl01_1_pathTotal12_DichVu = "PLuc_01_1_BK_CNKD_TMDT/TongCongDichVu/ct16";
        string pl01_1_pathTotal12_VanTai = "PLuc_01_1_BK_CNKD_TMDT/TongCongVanTai/ct16";
        string pl01_1_pathTotal12_Khac = "PLuc_01_1_BK_CNKD_TMDT/TongCongKinhDoanhKhac/ct16";

        /// <summary>
        /// Sheet-2 row paths. A reduction row matches a sheet-1 row when its ct08 equals the row's
        /// ct06, its ct09_ma equals ct08_ma and its ma_quan_ly_tmdt equals ct03; the reduction's
        /// ct11 is the amount taken off ct12.
        /// </summary>
        string pl01_2_pathCt08 = "ct08";
        string pl01_2_pathCt09Ma = "ct09_ma";
        string pl01_2_pathCt09Ten = "ct09_ten";
        string pl01_2_pathCt10 = "ct10";
        string pl01_2_pathCt11 = "ct11";
        string pl01_2_pathMaQuanLyTMDT = "ma_quan_ly_tmdt";

        string pl01_1_nameColEnd = "AC";

		string MA_NHOM_NGANH_MA_HANG_HOA = "01";
		/// <summary>
		/// Business-group codes compared against the ct08_ma value of each appendix row; every rate
		/// branch and per-group total below keys off exactly these four strings.
		/// </summary>
		string MA_NHOM_NGANH_MA_DICH_VU = "02";
		string MA_NHOM_NGANH_MA_VAN_TAI = "03";
		string MA_NHOM_NGANH_MA_KHAC = "04";

		/// <summary>
		/// Document-type codes compared with the ma_giayto value of a row in Validate_1: 1000
		/// triggers the tax-code check on ct06, 2080 the 12-character length check.
		/// </summary>
		string MA_LOAI_GIAY_TO_MST = "1000";
		string TEN_LOAI_GIAY_TO_MST = "Mã sô thuế";

		string MA_LOAI_GIAY_TO_CCCD = "2080";
		string TEN_LOAI_GIAY_TO_CCCD = "CCCD";
		/// <summary>
		/// Set by CellChange_1 and both import handlers, read by SheetTabChange_0, and cleared only
		/// in isValidDuLieuTK.
		/// </summary>
		bool dataChange = false;
		public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            finally
            {
            }
        }
        /// <summary>
        /// Prepares sheet 1 for display: the sheet is put in normal operation mode, a button with
        /// the caption shown is placed through setButton at row 3, column 2, and the first page of
        /// its tables is drawn.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sViewOne = winFpSpread.Sheets[1];
                // Normal operation mode lets the user edit cells of sheet 1 directly, which is
                // what raises CellChange_1.
                sViewOne.OperationMode = OperationMode.Normal;
                GeneralFunctions.setButton(sViewOne, 3, 2, "Tải bảng kê");
                HTKKCMCSheetInfo sheet1 = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo synevelTable = sheet1.Tables[0];
                int si = 1;
                // The page index and dataInfoOld are static and shared, so they are reset here
                // before drawing; otherwise the page reached in an earlier return would carry over
                // into this one. CellChange_1 later reads dataInfoOld.showFooter from this same
                // shared state.
                GeneralFunctions._page = 0;
                GeneralFunctions.dataInfoOld = null;
                GeneralFunctions.ShowSheetTablePage(winFpSpread, si, sheet1, GeneralFunctions._page);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            finally
            {
            }
        }
        /// <summary>
        /// Reacts to an edit on sheet 1. The row's group code picks the rates, the derived columns
        /// Q, R and U are rewritten in the grid, and the row is copied back to its table model
        /// before totals, the page and the error marks are redrawn. iRow and iCol arrive in the
        /// one-based numbering, as every grid access subtracts 1 from them.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
				dataChange = true;
				// F5 and F6 presses return before any recalculation, while dataChange is still set
				// so a later tab switch to the main return recomputes it.
				if (GeneralFunctions.KEY_PRESS == Keys.F5 || GeneralFunctions.KEY_PRESS == Keys.F6)
				{
					return;
				}

				int indexOfSheet = 1;
				SheetView sView = winFpSpread.Sheets[indexOfSheet];
				HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[indexOfSheet];
				HTKKCMCTableInfo tbInfo = null;
				// Page size is computed lazily once and cached in the shared GeneralFunctions
				// state, so it must be set before any page-offset arithmetic below.
				if (GeneralFunctions._pageSize == 0) GeneralFunctions._pageSize = GeneralFunctions.tinhPageSize_Large(sheet, "P2");
				// The grid shows one page at a time, so the visible row index is shifted by the
				// page offset to find the row in the full data set; with _pageSize 100 on page 2,
				// visible row 5 becomes 205.
				int iRowNew = GeneralFunctions._page * GeneralFunctions._pageSize + (int)iRow;
				// timBangBatDauSView maps the absolute row to the index of the sheet-1 table that
				// holds it. A negative index leaves tbInfo null, and the edit is then ignored with
				// nothing written to the model.
				int indexTk = GeneralFunctions.timBangBatDauSView(sheet, iRowNew);
				if (indexTk >= 0) tbInfo = sheet.Tables[indexTk];
				if (tbInfo == null) return;
				// Column letters are converted on each edit. The converted numbers are one above
				// the grid's zero-based index, which is why every cell access below subtracts 1
				// while iCol is compared with the numbers as returned.
				int colCt01Col = HTKKFile.ColumnLettersToIndex("M");
				int colCt08MaCol = HTKKFile.ColumnLettersToIndex("Y");
				int ct01Col = HTKKFile.ColumnLettersToIndex("L");
				int Ct10Col = HTKKFile.ColumnLettersToIndex("P");
				int Ct11Col = HTKKFile.ColumnLettersToIndex("Q");
				int Ct12Col = HTKKFile.ColumnLettersToIndex("R");
				int Ct13Col = HTKKFile.ColumnLettersToIndex("U");
				string lv = "";
				// The group code is read from column Y of the edited row. Without one no rate can
				// apply, so the row is only copied to the model and neither the derived columns
				// nor the totals are touched.
				var ct01 = sView.Cells[(int)iRow - 1, colCt08MaCol - 1].Value;
				if (ct01 != null && !string.IsNullOrEmpty(ct01.ToString()))
				{
					lv = ct01.ToString().Trim();
				}
				else
				{
					GeneralFunctions.UpdateFromSViewToSInfoLarge(sView, (int)iRow, -1, tbInfo.RowsInfo, sheet, indexTk);

					return;
				}
				// The checkbox in column L selects which second rate set is used for the value
				// written into column R.
				bool isCheckCt7 = Convert.ToBoolean(sView.Cells[(int)iRow - 1, ct01Col - 1].Value);
				double Ct10Value = Convert.ToDouble(sView.Cells[(int)iRow - 1, Ct10Col - 1].Value);
				// Ct13Cell refers to column Q here and Ct12Cell below to column R. A group code
				// outside 01 to 04 matches no branch, so Q and R keep whatever values they already
				// hold.
				var Ct13Cell = sView.Cells[(int)iRow - 1, Ct11Col - 1];
				// Column Q is recomputed only when column M or the revenue column P changes; the
				// rate depends on the group, e.g. revenue 10,000,000 in group 01 gives 100,000 and
				// in group 02 gives 500,000.
				if (iCol == colCt01Col || iCol == Ct10Col)
				{
					// The four tests are separate ifs, but the codes differ, so at most one of
					// them applies. Group 03 revenue of 10,000,000 gives 300,000 in column Q, and
					// group 04 gives 500,000.
					if (lv == MA_NHOM_NGANH_MA_HANG_HOA)
					{
						// Math.Round with no mode argument rounds an exact half to the even whole
						// number, and the rounded double is stored directly in the cell.
						Ct13Cell.Value = Math.Round(Ct10Value * 0.01, 0);
					}
					if (lv == MA_NHOM_NGANH_MA_DICH_VU)
					{
						Ct13Cell.Value = Math.Round(Ct10Value * 0.05, 0);
					}
					if (lv == MA_NHOM_NGANH_MA_VAN_TAI)
					{
						Ct13Cell.Value = Math.Round(Ct10Value * 0.03, 0);
					}
					if (lv == MA_NHOM_NGANH_MA_KHAC)
					{
						Ct13Cell.Value = Math.Round(Ct10Value * 0.05, 0);
					}
				}

				var Ct12Cell = sView.Cells[(int)iRow - 1, Ct12Col - 1];
				// Column R is recomputed on changes to M, L or P; without the checkbox, group 01
				// revenue 10,000,000 gives 50,000, with it 100,000.
				if (iCol == colCt01Col || iCol == ct01Col || iCol == Ct10Col)
				{
					// For group 03 at 10,000,000 the unchecked set gives 150,000 and the checked
					// set 200,000. Groups 02 and 04 share the same rate in each set.
					if (!isCheckCt7)
					{
						if (lv == MA_NHOM_NGANH_MA_HANG_HOA)
						{
							Ct12Cell.Value = Math.Round(Ct10Value * 0.005, 0);
						}
						if (lv == MA_NHOM_NGANH_MA_DICH_VU)
						{
							Ct12Cell.Value = Math.Round(Ct10Value * 0.02, 0);
						}
						if (lv == MA_NHOM_NGANH_MA_VAN_TAI)
						{
							Ct12Cell.Value = Math.Round(Ct10Value * 0.015, 0);
						}
						if (lv == MA_NHOM_NGANH_MA_KHAC)
						{
							Ct12Cell.Value = Math.Round(Ct10Value * 0.02, 0);
						}

					}
					// In the checked set the rates for groups 01, 02 and 04 equal the column Q
					// rates, so R then equals Q for those groups; only group 03 differs, at 2%
					// against 3%.
					if (isCheckCt7)
					{
						if (lv == MA_NHOM_NGANH_MA_HANG_HOA)
						{
							Ct12Cell.Value = Math.Round(Ct10Value * 0.01, 0);
						}
						if (lv == MA_NHOM_NGANH_MA_DICH_VU)
						{
							Ct12Cell.Value = Math.Round(Ct10Value * 0.05, 0);
						}
						if (lv == MA_NHOM_NGANH_MA_VAN_TAI)
						{
							Ct12Cell.Value = Math.Round(Ct10Value * 0.02, 0);
						}
						if (lv == MA_NHOM_NGANH_MA_KHAC)
						{
							Ct12Cell.Value = Math.Round(Ct10Value * 0.05, 0);
						}
					}
				}
				// Column U is the rounded sum of Q and R and is refreshed for any edit at or right
				// of column M; e.g. Q 100,000 plus R 50,000 gives 150,000.
				if (iCol >= colCt01Col)
					sView.Cells[(int)iRow - 1, Ct13Col - 1].Value = Math.Round((Convert.ToDouble(Ct13Cell.Value) + Convert.ToDouble(Ct12Cell.Value)), 0);
				// The grid values must be copied back to the row model before totals are computed,
				// because tinhTong_Pl01_1 reads the model, not the grid.
				GeneralFunctions.UpdateFromSViewToSInfoLarge(sView, (int)iRow, -1, tbInfo.RowsInfo, sheet, indexTk);

				// Totals are recalculated only when the current page displays the footer, sparing
				// a full pass over all rows on other pages.
				if (GeneralFunctions.dataInfoOld.showFooter)
					tinhTong_Pl01_1(ToKhaiInfo);
				// The page is redrawn from the model after the totals, so the grid shows the
				// stored row and any new footer totals. Error marks are then applied on top of the
				// redrawn cells.
				GeneralFunctions.ShowSheetTablePage(winFpSpread, indexOfSheet, sheet, GeneralFunctions._page);

				//showError
				GeneralFunctions.showRowsErrorLarge(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1]);
			}
			catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Opens the summary workbook only when the button cell at row 2, column 1 is active,
        /// matching the button placed by AutoBindData_1.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // The check uses the active cell of the active sheet, not the idxRow and idxCol
                // arguments.
                int activeColumn = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int iRowBtn = winFpSpread.ActiveSheet.ActiveRowIndex;
                if (iRowBtn == 2 && activeColumn == 1)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_01_1_CNKD_TMDT.xlsx");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            finally
            {

            }
        }
        /// <summary>
        /// Runs the full validation pass: resets dataChange, clears the big-data error log,
        /// refreshes the main return, then validates both appendices. Returns false when tab 0, 1 or
        /// 2 is pink, and raises each tab's colour from levelWarning without lowering pink to
        /// yellow.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // This is the only place dataChange is cleared, so switching to tab 0 after a
                // validation skips the recompute until another edit or import sets the flag again.
                dataChange = false;
                // The big-data log is emptied first because Validate_1 appends one entry to it for
                // each error found in this pass.
                HTKKFile.deleteLogErrorBigData();
                bool kq = true;
                // tinhTk runs before the checks so the totals and sheet 0 reflect the current
                // rows. It has no catch of its own, so a failure there lands in the catch below
                // and the method returns false.
                tinhTk(winFpSpread, ToKhaiInfo);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                // The colours of the main tab and both appendix tabs decide the result.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink || winFpSpread.TabStrip[2].BackColor == Color.Pink)
                    kq = false;
                // kq is already fixed at this point, so a tab that turns pink only in this loop
                // does not change the returned value. A level of 0 or any other value leaves the
                // tab's colour as it is.
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    int _tab = item.Key;
                    int lvl = item.Value;
                    if (lvl == 2)
                        winFpSpread.TabStrip[_tab].BackColor = Color.Pink;
                    else if (lvl == 1 && winFpSpread.TabStrip[_tab].BackColor == Color.White)
                        winFpSpread.TabStrip[_tab].BackColor = Color.Yellow;
                }
                return kq;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            finally
            {
            }
        }

        //PLuc_01_1_BK_CNKD_TMDT/BKeCNKD-NguoiVN/CTietCNKD
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // TryGetValue leaves vLevel at 0 when tab 1 has no entry. The pass starts from the
                // caller's level for tab 1 and only ever raises it: level 1 is set only while
                // below 2, and level 2 is never lowered.
                int vLevel = 0;
                levelWarning.TryGetValue(1, out vLevel);
                int sheetIndex = 1;
                SheetView sView = winFpSpread.Sheets[sheetIndex];


                HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[sheetIndex];
                if (sheet == null) return;
                if (GeneralFunctions._pageSize == 0) GeneralFunctions._pageSize = GeneralFunctions.tinhPageSize_Large(sheet, "P2");
                // bangXulyBat keeps the index of the first table that ends at level 2, or -1 while
                // there is none; it decides which page is shown afterwards. indexBatDauPl01 counts
                // the tables so that each gets its section label.
                int bangXulyBat = -1;
                int indexBatDauPl01 = 0;
                // The sheet-2 table is read here because each sheet-1 row is cross-checked against
                // it. GetColFromPath_Dinamic gives a grid column, used with -1, and
                // GetIndexColFromPath_Dinamic a position in RowValue.
                HTKKCMCSheetInfo sheetPL01_2 = ToKhaiInfo.SheetInfos[2];
                HTKKCMCTableInfo pl01_2Table = sheetPL01_2.Tables[0];
                SheetView sheetViewPl012 = winFpSpread.Sheets[2];
                int startPL01_2 = pl01_2Table.Location.DataLocationTemplateRowStart;
                int colCt10_PL01_2 = GeneralFunctions.GetColFromPath_Dinamic(pl01_2Table, pl01_2_pathCt10);
                int indexMaQuanLyTMDT_GiamThue = GeneralFunctions.GetIndexColFromPath_Dinamic(pl01_2Table, pl01_2_pathMaQuanLyTMDT);
                int indexCt09Ma_GiamThue = GeneralFunctions.GetIndexColFromPath_Dinamic(pl01_2Table, pl01_2_pathCt09Ma);

                // Old highlights on the reduction appendix are removed first so that only
                // mismatches found in this pass stay pink.
                for (int j = 0; j < pl01_2Table.RowsValues.Count; j++)
                {
                    HTKKFile.RemoveValidate(sheetViewPl012, startPL01_2 + j - 1, colCt10_PL01_2 -1, false);
                }

                // Tables are checked in order, and vLevel is not reset between them, so once one
                // table reaches level 2 every later table is also sorted as blocking.
                foreach (var sheetItem in sheet.Tables)
                {
                    // The first table is labelled "Mục I" in the error log and every later table
                    // "Mục II".
                    string describe = indexBatDauPl01 == 0 ? "Mục I" : "Mục II";
                    var cells = sheetItem.RowsInfo.Cells;
                    // Each FindIndex returns -1 when the template lacks that path. The first
                    // RowValue access with -1 then throws, and the outer catch ends the whole
                    // pass.
                    var index_Ct01 = cells.FindIndex(x => x.Path == pl01_1_pathCt01);
                    var index_Ct02 = cells.FindIndex(x => x.Path == pl01_1_pathCt02);
                    var index03 = cells.FindIndex(x => x.Path == pl01_1_pathCt03);
                    var index04 = cells.FindIndex(x => x.Path == pl01_1_pathCt04);
                    var index05 = cells.FindIndex(x => x.Path == pl01_1_pathCt05);
                    var index06 = cells.FindIndex(x => x.Path == pl01_1_pathCt06);
                    var index07 = cells.FindIndex(x => x.Path == pl01_1_pathCt07);
                    var index08 = cells.FindIndex(x => x.Path == pl01_1_pathCt08Ten);
                    var index08Ma = cells.FindIndex(x => x.Path == pl01_1_pathCt08Ma);
                    var index09 = cells.FindIndex(x => x.Path == pl01_1_pathCt09);
                    var index10 = cells.FindIndex(x => x.Path == pl01_1_pathCt10);
                    var index11 = cells.FindIndex(x => x.Path == pl01_1_pathCt11);
                    var indexID = cells.FindIndex(x => x.Path == pl01_1_pathMaGiayTo);
                    var indexName09 = cells.FindIndex(x => x.Path == pl01_1_pathTenGiayTo);
                    var sb = new StringBuilder();
                    // Messages are read by id from cells of the sheet itself, so their wording
                    // comes from the sheet template rather than from this code.
                    var required = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_12"));
                    // Phải nhập ở
                    var required_id = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));//Sai mã số thuế
                    var required_id_cccd = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_14"));//Sai CCCD
                    var invaildTS = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15"));// Sai tổng số
                    var duplicated = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19"));// Dữ Liệu Bị Trùng
                    var required_ten = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20"));// Phải nhập tên

                    for (int i = 0; i < sheetItem.RowsValues.Count; i++)
                    {
                        int RowStartSView = sheetItem.Location.DataLocationTemplateRowStart;
                        var rows = sheetItem.RowsValues[i];
                        // Truncating the row to the template width drops error entries left by an
                        // earlier pass, so errors never pile up across validations.
                        rows.RowValue = rows.RowValue.GetRange(0, cells.Count);
                        var rowErr = rows.RowValue.Take(sheetItem.RowsInfo.Cells.Count).ToList();
                        // A table holding a single untouched row is treated as empty and skipped;
                        // its checkbox value is normalised to "true" or "false" first so the
                        // emptiness check compares like with like.
                        if (i == 0 && sheetItem.RowsValues.Count == 1)
                        {
                            rows.RowValue[index07] = (rows.RowValue[index07] == "1" || rows.RowValue[index07] == "true") ? "true" : "false";
                            if (!GeneralFunctions.checkHaveNewDataOfTable(sheetItem.RowsInfo, rows.RowValue))
                            {
                                continue;
                            }
                        }

                        // Each error is recorded as four entries appended after the template
                        // cells: the marker "error", the template column index to highlight, the
                        // message and the level as text. Several errors on one row follow one
                        // another in the same four-entry pattern.
                        var value01 = sheetItem.RowsValues[i].RowValue[index_Ct01];
                        if (string.IsNullOrEmpty(value01))
                        {
                            rows.RowValue.Add("error");
                            rows.RowValue.Add(cells[index_Ct01].CellTemplate.ColIndex.ToString());
                            string msg = $"ct01 {required}";
                            rows.RowValue.Add(msg);
                            vLevel = 2;
                            rows.RowValue.Add(vLevel.ToString());
                            // RowValue[0] is passed to the log as the row's identifier. It is also
                            // the value parsed as an integer when the rows are re-sorted below.
                            GeneralFunctions.LogErrorBigData(sView.SheetName, describe, msg, rows.RowValue[0]);
                        }
                        // Every required check stands alone, so a single row can collect several
                        // errors in one pass.
                        var value02 = sheetItem.RowsValues[i].RowValue[index_Ct02];
                        if (string.IsNullOrEmpty(value02))
                        {
                            rows.RowValue.Add("error");
                            rows.RowValue.Add(cells[index_Ct02].CellTemplate.ColIndex.ToString());
                            string msg = $"ct02 {required}";
                            rows.RowValue.Add(msg);
                            vLevel = 2;
                            rows.RowValue.Add(vLevel.ToString());
                            GeneralFunctions.LogErrorBigData(sView.SheetName, describe, msg, rows.RowValue[0]);
                        }
                        var value03 = sheetItem.RowsValues[i].RowValue[index03];
                        if (string.IsNullOrEmpty(value03))
                        {
                            rows.RowValue.Add("error");
                            rows.RowValue.Add(cells[index03].CellTemplate.ColIndex.ToString());
                            string msg = $"ct03 {required}";
                            rows.RowValue.Add(msg);
                            vLevel = 2;
                            rows.RowValue.Add(vLevel.ToString());
                            GeneralFunctions.LogErrorBigData(sView.SheetName, describe, msg, rows.RowValue[0]);
                        }

                        var value04 = sheetItem.RowsValues[i].RowValue[index04];
                        if (string.IsNullOrEmpty(value04))
                        {
                            rows.RowValue.Add("error");
                            rows.RowValue.Add(cells[index04].CellTemplate.ColIndex.ToString());
                            string msg = $"ct04 {required}";
                            rows.RowValue.Add(msg);
                            vLevel = 2;
                            rows.RowValue.Add(vLevel.ToString());
                            GeneralFunctions.LogErrorBigData(sView.SheetName, describe, msg, rows.RowValue[0]);
                        }
                        var value05 = sheetItem.RowsValues[i].RowValue[index05];
                        if (string.IsNullOrEmpty(value05))
                        {
                            rows.RowValue.Add("error");
                            rows.RowValue.Add(cells[index05].CellTemplate.ColIndex.ToString());
                            string msg = $"ct05 {required}";
                            rows.RowValue.Add(msg);
                            vLevel = 2;
                            rows.RowValue.Add(vLevel.ToString());
                            GeneralFunctions.LogErrorBigData(sView.SheetName, describe, msg, rows.RowValue[0]);
                        }
                        // A missing document type is reported against the document-name column,
                        // since that column is the one the user sees.
                        var valueID = sheetItem.RowsValues[i].RowValue[indexID];
                        if (string.IsNullOrEmpty(valueID))
                        {
                            rows.RowValue.Add("error");
                            rows.RowValue.Add(cells[indexName09].CellTemplate.ColIndex.ToString());
                            string msg = $"Loại giấy tờ {required}";
                            rows.RowValue.Add(msg);
                            vLevel = 2;
                            rows.RowValue.Add(vLevel.ToString());
                            GeneralFunctions.LogErrorBigData(sView.SheetName, describe, msg, rows.RowValue[0]);
                        }
						var value06s = sheetItem.RowsValues[i].RowValue[index06];

						if (string.IsNullOrEmpty(value06s))
						{
							rows.RowValue.Add("error");
							rows.RowValue.Add(cells[index06].CellTemplate.ColIndex.ToString());
							string msg = $"ct06 {required}";
							rows.RowValue.Add(msg);
							vLevel = 2;
							rows.RowValue.Add(vLevel.ToString());
							GeneralFunctions.LogErrorBigData(sView.SheetName, describe, msg, rows.RowValue[0]);
						}

						// A tax-code check runs only when the document type is 1000 and an ID is
						// present, so an empty ID is reported once, by the required check above.
						if (valueID == MA_LOAI_GIAY_TO_MST && !ValidateBase.CheckMaSoThueCCCD(value06s) && !String.IsNullOrEmpty(value06s))
						{
							rows.RowValue.Add("error");
							rows.RowValue.Add(cells[index06].CellTemplate.ColIndex.ToString());
							string msg = $"{required_id}";
							rows.RowValue.Add(msg);
							vLevel = 2;
							rows.RowValue.Add(vLevel.ToString());
							GeneralFunctions.LogErrorBigData(sView.SheetName, describe, msg, rows.RowValue[0]);
						}

						// For document type 2080 the ID must be exactly 12 characters long; only
						// the length is checked here.
						if (valueID == MA_LOAI_GIAY_TO_CCCD && value06s.Length != 12 && !String.IsNullOrEmpty(value06s))
						{
							rows.RowValue.Add("error");
							rows.RowValue.Add(cells[index06].CellTemplate.ColIndex.ToString());
							string msg = $"{required_id_cccd}";
							rows.RowValue.Add(msg);
							vLevel = 2;
							rows.RowValue.Add(vLevel.ToString());
							GeneralFunctions.LogErrorBigData(sView.SheetName, describe, msg, rows.RowValue[0]);
						}

						// The ct08 code is the value tested, but the error points at the ct08 name
						// column, as it does for the document type.
						var value08Ma = sheetItem.RowsValues[i].RowValue[index08Ma];
						if (string.IsNullOrEmpty(value08Ma))
						{
							rows.RowValue.Add("error");
							rows.RowValue.Add(cells[index08].CellTemplate.ColIndex.ToString());
							string msg = $"ct08 {required}";
							rows.RowValue.Add(msg);
							vLevel = 2;
							rows.RowValue.Add(vLevel.ToString());
							GeneralFunctions.LogErrorBigData(sView.SheetName, describe, msg, rows.RowValue[0]);
						}



						// Example: ct09 100 with ct10 120 and ct11 50 raises the warning because
						// 100 is less than 120; ct09 150 with the same values passes both
						// comparisons.
						var value09 = sheetItem.RowsValues[i].RowValue[index09];
						var value10 = sheetItem.RowsValues[i].RowValue[index10];
						var value11 = sheetItem.RowsValues[i].RowValue[index11];
						// The ct09 check raises only a warning (level 1) and never lowers a
						// blocking level already set for the table.
						if (ConvertHelpers.ConvertToDouble(value09) < ConvertHelpers.ConvertToDouble(value10) ||
							ConvertHelpers.ConvertToDouble(value09) < ConvertHelpers.ConvertToDouble(value11))
						{
							rows.RowValue.Add("error");
							rows.RowValue.Add(cells[index09].CellTemplate.ColIndex.ToString());
							string msg = $"ct09 {invaildTS}";
							rows.RowValue.Add(msg);
							if (vLevel != 2) vLevel = 1;

							// The entry records level 1 even when the table is already at level 2,
							// because this row's own error is only a warning.
							rows.RowValue.Add(1.ToString());
							GeneralFunctions.LogErrorBigData(sView.SheetName, describe, msg, rows.RowValue[0]);
						}

						// A row counts as duplicate when another row in the same table has the
						// same ct03, ct06 and ct08_ma; every member of such a group is flagged,
						// not only the later copies.
						var checktrung = sheetItem.RowsValues.FindAll(x => x.RowValue[index03] == value03 &&
															x.RowValue[index06] == value06s &&
															x.RowValue[index08Ma] == value08Ma);

						// A row always matches its own keys, so the count starts at 1. The match
						// is exact string equality, so values that differ only in case or
						// surrounding spaces are not duplicates, while rows whose three keys are
						// all empty do match one another.
						if (checktrung.Count > 1)
						{
							rows.RowValue.Add("error");
							rows.RowValue.Add(cells[index03].CellTemplate.ColIndex.ToString());
							string msg = $"{duplicated}";
							rows.RowValue.Add(msg);
							vLevel = 2;
							rows.RowValue.Add(vLevel.ToString());
							GeneralFunctions.LogErrorBigData(sView.SheetName, describe, msg, rows.RowValue[0]);
						}


						// Both sums start at 0. When no reduction row matches, the loop below has
						// nothing to mark and vLevel is not raised, so such a row passes this
						// check whatever its ct11.
						double tongCt10 = 0;
						double tongCt11 = 0;
						// Reduction rows match on ID, group code and platform code. Their ct10
						// total must equal their ct11 total plus this row's ct11; e.g. reduction
						// ct10 300 against ct11 100 plus row ct11 200 passes.
						var pl01_2 = pl01_2Table.RowsValues.FindAll(x => x.RowValue[2] == value06s &&
									x.RowValue[indexCt09Ma_GiamThue] == value08Ma &&
									x.RowValue[indexMaQuanLyTMDT_GiamThue] == value03);
						foreach (var pl01_2item in pl01_2)
						{
							// Positions 4 and 5 of a reduction row, like position 2 in the match
							// above, are read directly, while the group and platform keys are
							// located through the path lookups made before the table loop.
							tongCt10 += Convert.ToDouble(pl01_2item.RowValue[4]);
							tongCt11 += Convert.ToDouble(pl01_2item.RowValue[5]);
						}
						// Example: a reduction ct10 of 250 against a reduction ct11 of 100 plus
						// the row's ct11 of 200 (300 in all) fails, so the matching reduction rows
						// are marked and tab 2 turns pink at once.
						if (tongCt10 != (tongCt11 + Convert.ToDouble(value11)))
						{
							foreach (var itemGiamThue in pl01_2)
							{

								// Each mismatching reduction row is looked up again by its key, so
								// with duplicate keys only the first matching row is highlighted.
								int rowIndexError = pl01_2Table.RowsValues.FindIndex(x => x.RowValue[2] == itemGiamThue.RowValue[2] &&
										x.RowValue[indexCt09Ma_GiamThue] == itemGiamThue.RowValue[indexCt09Ma_GiamThue] &&
										x.RowValue[indexMaQuanLyTMDT_GiamThue] == itemGiamThue.RowValue[indexMaQuanLyTMDT_GiamThue]);
								if (rowIndexError >= 0)
								{
									// The reduction grid row is the table's start row plus the row
									// index minus one, with no page offset. The mark goes on its
									// ct10 column, which the loop before the table pass cleared.
									HTKKFile.SetNodeBackGroundPink(sheetViewPl012, startPL01_2 + rowIndexError - 1, colCt10_PL01_2 -1, required_ten);
									vLevel = 2;
									winFpSpread.TabStrip[2].BackColor = Color.Pink;
								}
							}
						}
					}
					if (vLevel == 2)
					{
						// For blocking errors, rows whose level-2 error marker sits right after
						// the template cells are sorted first, so they show on the first page;
						// otherwise rows return to their sequence-number order.
						sheetItem.RowsValues = sheetItem.RowsValues.OrderByDescending(x => x.RowValue.Count > sheetItem.RowsInfo.Cells.Count && x.RowValue[sheetItem.RowsInfo.Cells.Count] == "error" && x.RowValue[sheetItem.RowsInfo.Cells.Count + 3] == 2.ToString()).ToList();
						if (bangXulyBat < 0)
						{
							bangXulyBat = indexBatDauPl01;
						}
					}
					else
						sheetItem.RowsValues = sheetItem.RowsValues.OrderBy(x => int.Parse(x.RowValue[0])).ToList();
					indexBatDauPl01++;
				}
                if (bangXulyBat >= 0)
                {
                    var xuLyBatInfo = ToKhaiInfo.SheetInfos[sheetIndex].Tables[bangXulyBat];
                    var dataRowStart = xuLyBatInfo.Location.DataLocationTemplateRowStart;
                    // The page holding the first failing table is derived from its start row;
                    // start row 250 with page size 100 gives Math.Ceiling(2.5) - 1 = 2.
                    var page = Math.Ceiling(dataRowStart / (decimal)GeneralFunctions._pageSize) - 1;
                    // The cast truncates a value Math.Ceiling has already made whole; start row
                    // 100 with page size 100 gives Math.Ceiling(1) - 1 = 0, so page 0.
                    GeneralFunctions._page = (int)page;
                }
                // The current page is redrawn even when no table failed, so the rows appear in the
                // order the sort just gave them.
                GeneralFunctions.ShowSheetTablePage(winFpSpread, sheetIndex, sheet, GeneralFunctions._page);
                if (!(bangXulyBat < 0)) GeneralFunctions.showRowsErrorLarge(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1]);

                // vLevel carries over between tables, so one blocking error anywhere turns the
                // whole tab pink.
                if (vLevel == 2) sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (vLevel == 1) sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else sView.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

		
		/// <summary>
		/// Validates the reduction appendix: ct08, ct09_ten and the platform code are required, and
		/// ct08 must match a ct06 ID found in some table of the first appendix.
		/// </summary>
		public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
		{
			try
			{
				// The same index is used for the sheet, the model, the levelWarning key and the
				// tab.
				int sViewIndex = 2;
				if (ToKhaiInfo.SheetInfos[sViewIndex] == null) return;
				SheetView sView = winFpSpread.Sheets[sViewIndex];
				HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[sViewIndex];
				int vLevel = 0;
				// vLevel starts from the caller's level for tab 2 and is only ever raised to 2
				// below.
				levelWarning.TryGetValue(sViewIndex, out vLevel);
				string messageRequiredCell = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18"));// Tổ chức...
				var required = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_12"));// Phải nhập ở

				// Only the first table of sheet 2 is checked. Grid columns come from
				// GetColFromPath_Dinamic, used with -1, and RowValue positions from
				// GetIndexColFromPath_Dinamic.
				HTKKCMCTableInfo htklTable = ToKhaiInfo.SheetInfos[2].Tables[0];
				int colCt08Table = GeneralFunctions.GetColFromPath_Dinamic(htklTable, pl01_2_pathCt08);
				int colCt09TenTable = GeneralFunctions.GetColFromPath_Dinamic(htklTable, pl01_2_pathCt09Ten);
				int colmaTMDT = GeneralFunctions.GetColFromPath_Dinamic(htklTable, pl01_2_pathMaQuanLyTMDT);
				int RowStartSView = htklTable.Location.DataLocationTemplateRowStart;
				int indexCt08 = GeneralFunctions.GetIndexColFromPath_Dinamic(htklTable, pl01_2_pathCt08);
				int indexCt09Ten = GeneralFunctions.GetIndexColFromPath_Dinamic(htklTable, pl01_2_pathCt09Ten);
				int indexmaTMDT = GeneralFunctions.GetIndexColFromPath_Dinamic(htklTable, pl01_2_pathMaQuanLyTMDT);



				for (int i = 0; i < htklTable.RowsValues.Count; i++)
				{
					// Old marks on the three checked columns are cleared for every row, including
					// a single untouched row that is skipped below. The ct10 column marked by
					// Validate_1 is not among them, so the marks from that earlier pass stay.
					HTKKFile.RemoveValidate(sView, RowStartSView + i - 1, colCt08Table - 1, false);
					HTKKFile.RemoveValidate(sView, RowStartSView + i - 1, colCt09TenTable - 1, false);
					HTKKFile.RemoveValidate(sView, RowStartSView + i - 1, colmaTMDT - 1, false);
					// As in the first appendix, a table with only one untouched row is skipped.
					if (i == 0 && htklTable.RowsValues.Count == 1)
					{
						if (!GeneralFunctions.checkHaveNewDataOfTable(htklTable.RowsInfo, htklTable.RowsValues[i].RowValue))
						{
							continue;
						}
					}


					// ct08 is required; when it is present it is also looked up in sheet 1 further
					// down.
					var valueMaTMDT = htklTable.RowsValues[i].RowValue[indexCt08];
					if (string.IsNullOrEmpty(valueMaTMDT))
					{
						HTKKFile.SetNodeBackGroundPink(sView, RowStartSView + i - 1, colCt08Table - 1, required);
						vLevel = 2;
					}

					var valueNameTMDT = htklTable.RowsValues[i].RowValue[indexCt09Ten];
					if (string.IsNullOrEmpty(valueNameTMDT))
					{
						HTKKFile.SetNodeBackGroundPink(sView, RowStartSView + i - 1, colCt09TenTable - 1, required);
						vLevel = 2;
					}

					var valuenmaTMDT = htklTable.RowsValues[i].RowValue[indexmaTMDT];
					if (string.IsNullOrEmpty(valuenmaTMDT))
					{
						HTKKFile.SetNodeBackGroundPink(sView, RowStartSView + i - 1, colmaTMDT - 1, required);
						vLevel = 2;
					}
					// ct08 must equal the ct06 of at least one row in some sheet-1 table.
					// checkRows counts matching tables, not rows, and only a count of zero
					// matters; ct08 equal to a ct06 in the second table gives 1 and passes.
					if (!string.IsNullOrEmpty(valueMaTMDT))
					{
						int checkRows = 0;
						foreach (HTKKCMCTableInfo item in ToKhaiInfo.SheetInfos[1].Tables)
						{
							// The ct06 position is looked up per table, since each table has its
							// own row template.
							int indexCt6_PL01_1 = GeneralFunctions.GetIndexColFromPath_Dinamic(item, pl01_1_pathCt06);
							HTKKCMCRowValue checkMaTMDT = item.RowsValues.Find(x => x.RowValue[indexCt6_PL01_1] == valueMaTMDT);
							if (checkMaTMDT != null) checkRows++;
						}
						if (checkRows == 0)
						{
							HTKKFile.SetNodeBackGroundPink(sView, RowStartSView + i - 1, colCt08Table - 1, messageRequiredCell);
							vLevel = 2;
						}
					}
				}
				// The final branch keeps a pink set by Validate_1 for reduction mismatches instead
				// of turning the tab back to white.
				if (vLevel == 2) winFpSpread.TabStrip[sViewIndex].BackColor = Color.Pink;
				else if (vLevel == 1) winFpSpread.TabStrip[sViewIndex].BackColor = Color.Yellow;
				else if (winFpSpread.TabStrip[sViewIndex].BackColor != Color.Pink) winFpSpread.TabStrip[sViewIndex].BackColor = Color.White;

			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
		}

		/// <summary>
		/// Runs after an Excel import and re-invokes itself on the UI thread when called from a
		/// worker; a disposed control or a missing handle is silently ignored.
		/// </summary>
		public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // A null or disposed control leaves no grid to update, so nothing is recalculated.
            if (winFpSpread == null || winFpSpread.IsDisposed) return;
            if (winFpSpread.InvokeRequired)
            {
                if (!winFpSpread.IsHandleCreated) return;

                try
                {
                    // Invoke blocks the worker until the UI thread has run the second call. The
                    // two catches cover the control going away between the checks above and the
                    // call itself.
                    winFpSpread.Invoke((MethodInvoker)delegate { FinishImportExcel(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo); });
                }
                catch (ObjectDisposedException) { }
                catch (InvalidOperationException) { }
            }
            else
            {
                try
                {
					// Marks the data as changed so tab 0 is recomputed on the next switch, even
					// though tinhTk also runs below.
					dataChange = true;
					winFpSpread.SuspendLayout();
                    // Automatic calculation on the active sheet is paused while many cells change
                    // and switched back on once sheet 1 has been redrawn.
                    winFpSpread.ActiveSheet.AutoCalculation = false;
                    int selectedSheet = winFpSpread.ActiveSheetIndex;
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[selectedSheet];
                    // When sheet 1 is active its page index is reset to 0; when another sheet is
                    // active, sheet 1 is redrawn at whatever page was current.
                    if (selectedSheet == 1)
                    {
                        var sView = winFpSpread.ActiveSheet;
                        GeneralFunctions._page = 0;
						// Order matters: ct12 is rebuilt as ct10 plus ct11, then the matching
						// reductions are subtracted, and only after that are the main return and
						// totals recomputed.
						TinhTongSoThueDaKhauTru_PL01_1(ToKhaiInfo);
						TinhSoThueDuocGiam(ToKhaiInfo);
                        // tinhTk and tinhTong_Pl01_1 each repeat the rebuild and the subtraction.
                        // Because every subtraction follows a fresh rebuild of ct12 from ct10 plus
                        // ct11, ct12 ends up reduced only once.
                        tinhTk(winFpSpread, ToKhaiInfo);
                        tinhTong_Pl01_1(ToKhaiInfo);
                        GeneralFunctions.ShowSheetTablePage(winFpSpread, selectedSheet, sheetInfo, GeneralFunctions._page);
                    }
                    else
                    {
						dataChange = true;

						TinhTongSoThueDaKhauTru_PL01_1(ToKhaiInfo);
						TinhSoThueDuocGiam(ToKhaiInfo);
						tinhTk(winFpSpread, ToKhaiInfo);
                        tinhTong_Pl01_1(ToKhaiInfo);
                        GeneralFunctions.ShowSheetTablePage(winFpSpread, 1, ToKhaiInfo.SheetInfos[1], GeneralFunctions._page);
                    }
                    winFpSpread.ActiveSheet.AutoCalculation = true;
                    winFpSpread.ResumeLayout();
                }
                catch (Exception ex)
                {
                    HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                }
                finally
                {
                }
            }
        }
        /// <summary>
        /// After an XML import ct12 is rebuilt from ct10 plus ct11, less any matching reduction,
        /// and the totals and the main return are recomputed.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
				dataChange = true;

				winFpSpread.SuspendLayout();
                winFpSpread.ActiveSheet.AutoCalculation = false;
                int si = 1;

                HTKKCMCSheetInfo sheetInfo1 = ToKhaiInfo.SheetInfos[si];
                // The page is reset to 0 so the imported rows are shown from the first page.
                GeneralFunctions._page = 0;

				// tinhTk already runs tinhTong_Pl01_1, so the call after it recomputes the same
				// totals. Each run starts by rebuilding ct12, so the reduction is not taken twice.
				tinhTk(winFpSpread, ToKhaiInfo);
                tinhTong_Pl01_1(ToKhaiInfo);
                GeneralFunctions.ShowSheetTablePage(winFpSpread, si, sheetInfo1, GeneralFunctions._page);

                winFpSpread.ActiveSheet.AutoCalculation = true;
                winFpSpread.ResumeLayout();
            }


            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            finally
            {

            }
        }
        public void UpadatePage_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int page)
        {
            try
            {
                // page is zero-based: with _totalPage 3, page 2 gives 3 >= 3 and the totals are
                // refreshed, while page 1 gives 2 and they are not.
                var sheetInfo = ToKhaiInfo.SheetInfos[1];
                var synevelTableInfo = sheetInfo.Tables[0];
                int si = 1;
                // Totals are refreshed only on the last page, where the footer that shows them is
                // displayed.
                if (page + 1 >= GeneralFunctions._totalPage) tinhTong_Pl01_1(ToKhaiInfo);
                // Error marks are drawn after the page so they apply to the rows now on screen.
                GeneralFunctions.ShowSheetTablePage(winFpSpread, si, sheetInfo, page);
                GeneralFunctions.showRowsErrorLarge(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            finally
            {

            }
        }
        /// <summary>
        /// Only redraws the current page of sheet 1 and its error marks; no value is recalculated,
        /// and true is always returned.
        /// </summary>
        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            GeneralFunctions.ShowSheetTablePage(winFpSpread, 1, ToKhaiInfo.SheetInfos[1], GeneralFunctions._page);
			GeneralFunctions.showRowsErrorLarge(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1]);
			return true;
        }
        // tong sheet 1-2
        public void tinhTong_Pl01_1(HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
				int sheetIndex = 1;
				HTKKCMCSheetInfo sheet1 = ToKhaiInfo.SheetInfos[sheetIndex];
				// Find returns null for a missing path, and that cell's assignment below then
				// throws. The catch then leaves the totals reset only up to that cell.
				HTKKCMCCellInfo ct09HangHoa = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal09_HangHoa);
				HTKKCMCCellInfo ct09DichVu = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal09_DichVu);
				HTKKCMCCellInfo ct09VanTai = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal09_VanTai);
				HTKKCMCCellInfo ct09Khac = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal09_Khac);

				HTKKCMCCellInfo ct10HangHoa = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal10_HangHoa);
				HTKKCMCCellInfo ct10DichVu = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal10_DichVu);
				HTKKCMCCellInfo ct10VanTai = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal10_VanTai);
				HTKKCMCCellInfo ct10Khac = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal10_Khac);

				HTKKCMCCellInfo ct11HangHoa = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal11_HangHoa);
				HTKKCMCCellInfo ct11DichVu = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal11_DichVu);
				HTKKCMCCellInfo ct11VanTai = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal11_VanTai);
				HTKKCMCCellInfo ct11Khac = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal11_Khac);

				HTKKCMCCellInfo ct12HangHoa = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal12_HangHoa);
				HTKKCMCCellInfo ct12DichVu = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal12_DichVu);
				HTKKCMCCellInfo ct12VanTai = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal12_VanTai);
				HTKKCMCCellInfo ct12Khac = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal12_Khac);
                // Every total starts at "0" so the additions below can parse it; the totals stay
                // strings and are parsed again on each addition.
                ct09HangHoa.Value = "0";
                ct09DichVu.Value = "0";
                ct09VanTai.Value = "0";
                ct09Khac.Value = "0";
                ct10HangHoa.Value = "0";
                ct10DichVu.Value = "0";
                ct10VanTai.Value = "0";
                ct10Khac.Value = "0";
                ct11HangHoa.Value = "0";
                ct11DichVu.Value = "0";
                ct11VanTai.Value = "0";
                ct11Khac.Value = "0";
                ct12HangHoa.Value = "0";
                ct12DichVu.Value = "0";
                ct12VanTai.Value = "0";
                ct12Khac.Value = "0";

                // ct12 is rebuilt as ct10 plus ct11 and the matching reductions are then
                // subtracted before the per-group totals are summed.
                TinhTongSoThueDaKhauTru_PL01_1(ToKhaiInfo);
                // The reduction step needs sheet 2, so it is skipped when that sheet is absent,
                // and ct12 then keeps ct10 plus ct11.
                if (ToKhaiInfo.SheetInfos[2] != null)
                    TinhSoThueDuocGiam(ToKhaiInfo);

                foreach (var synevelTableInfo in sheet1.Tables)
                {
                    for (int i = 0; i < synevelTableInfo.RowsValues.Count; i++)
                    {
                        int indexCt8Ma = synevelTableInfo.RowsInfo.Cells.FindIndex(x => x.Path == pl01_1_pathCt08Ma);
                        int indexCt10 = synevelTableInfo.RowsInfo.Cells.FindIndex(x => x.Path == pl01_1_pathCt10);
                        int indexCt11 = synevelTableInfo.RowsInfo.Cells.FindIndex(x => x.Path == pl01_1_pathCt11);
                        int indexCt12 = synevelTableInfo.RowsInfo.Cells.FindIndex(x => x.Path == pl01_1_pathCt12);

						// Rows whose group code is not 01 to 04 match no branch and add to no
						// total.
						var lv = synevelTableInfo.RowsValues[i].RowValue[indexCt8Ma];
						// Only the template cells with paths ct09 to ct12 are summed; j serves
						// both as the template index and as the position in RowValue.
						for (int j = 0; j < synevelTableInfo.RowsInfo.Cells.Count; j++)
                        {
                            var cell = synevelTableInfo.RowsInfo.Cells[j];
                            if (cell.Path != pl01_1_pathCt09 && cell.Path != pl01_1_pathCt10 && cell.Path != pl01_1_pathCt11 && cell.Path != pl01_1_pathCt12)
                                continue;
                            // Rounding applies to the running total at each step, not to the final
                            // sum. Two group 01 values of 0.4 give round(0.4) = 0, then round(0 +
                            // 0.4) = 0, where the plain sum 0.8 would round to 1.
                            if (cell.Path == pl01_1_pathCt09 && lv == MA_NHOM_NGANH_MA_HANG_HOA)
                                ct09HangHoa.Value = $"{Math.Round(Convert.ToDouble(ct09HangHoa.Value) + Convert.ToDouble(synevelTableInfo.RowsValues[i].RowValue[j]), 0)}";
                            if (cell.Path == pl01_1_pathCt09 && lv == MA_NHOM_NGANH_MA_DICH_VU)
                                ct09DichVu.Value = $"{Math.Round(Convert.ToDouble(ct09DichVu.Value) + Convert.ToDouble(synevelTableInfo.RowsValues[i].RowValue[j]), 0)}";
                            // The transport ct09 total is not rounded, unlike the other group
                            // totals.
                            if (cell.Path == pl01_1_pathCt09 && lv == MA_NHOM_NGANH_MA_VAN_TAI)
                                ct09VanTai.Value = $"{Convert.ToDouble(ct09VanTai.Value) + Convert.ToDouble(synevelTableInfo.RowsValues[i].RowValue[j])}";
                            if (cell.Path == pl01_1_pathCt09 && lv == MA_NHOM_NGANH_MA_KHAC)
                                ct09Khac.Value = $"{Math.Round(Convert.ToDouble(ct09Khac.Value) + Convert.ToDouble(synevelTableInfo.RowsValues[i].RowValue[j]), 0)}";
                            if (cell.Path == pl01_1_pathCt10 && lv == MA_NHOM_NGANH_MA_HANG_HOA)
                                ct10HangHoa.Value = $"{Math.Round(Convert.ToDouble(ct10HangHoa.Value) + Convert.ToDouble(synevelTableInfo.RowsValues[i].RowValue[j]), 0)}";
                            if (cell.Path == pl01_1_pathCt10 && lv == MA_NHOM_NGANH_MA_DICH_VU)
                                ct10DichVu.Value = $"{Math.Round(Convert.ToDouble(ct10DichVu.Value) + Convert.ToDouble(synevelTableInfo.RowsValues[i].RowValue[j]), 0)}";
                            if (cell.Path == pl01_1_pathCt10 && lv == MA_NHOM_NGANH_MA_VAN_TAI)
                                ct10VanTai.Value = $"{Math.Round(Convert.ToDouble(ct10VanTai.Value) + Convert.ToDouble(synevelTableInfo.RowsValues[i].RowValue[j]), 0)}";
                            if (cell.Path == pl01_1_pathCt10 && lv == MA_NHOM_NGANH_MA_KHAC)
                                ct10Khac.Value = $"{Math.Round(Convert.ToDouble(ct10Khac.Value) + Convert.ToDouble(synevelTableInfo.RowsValues[i].RowValue[j]), 0)}";
                            if (cell.Path == pl01_1_pathCt11 && lv == MA_NHOM_NGANH_MA_HANG_HOA)
                                ct11HangHoa.Value = $"{Math.Round(Convert.ToDouble(ct11HangHoa.Value) + Convert.ToDouble(synevelTableInfo.RowsValues[i].RowValue[j]), 0)}";
                            if (cell.Path == pl01_1_pathCt11 && lv == MA_NHOM_NGANH_MA_DICH_VU)
                                ct11DichVu.Value = $"{Math.Round(Convert.ToDouble(ct11DichVu.Value) + Convert.ToDouble(synevelTableInfo.RowsValues[i].RowValue[j]), 0)}";
                            if (cell.Path == pl01_1_pathCt11 && lv == MA_NHOM_NGANH_MA_VAN_TAI)
                                ct11VanTai.Value = $"{Math.Round(Convert.ToDouble(ct11VanTai.Value) + Convert.ToDouble(synevelTableInfo.RowsValues[i].RowValue[j]), 0)}";
                            if (cell.Path == pl01_1_pathCt11 && lv == MA_NHOM_NGANH_MA_KHAC)
                                ct11Khac.Value = $"{Math.Round(Convert.ToDouble(ct11Khac.Value) + Convert.ToDouble(synevelTableInfo.RowsValues[i].RowValue[j]), 0)}";
                            // ct12 is summed after the reduction step, so these four totals are
                            // net of any matching reductions.
                            if (cell.Path == pl01_1_pathCt12 && lv == MA_NHOM_NGANH_MA_HANG_HOA)
                                ct12HangHoa.Value = $"{Math.Round(Convert.ToDouble(ct12HangHoa.Value) + Convert.ToDouble(synevelTableInfo.RowsValues[i].RowValue[j]), 0)}";
                            if (cell.Path == pl01_1_pathCt12 && lv == MA_NHOM_NGANH_MA_DICH_VU)
                                ct12DichVu.Value = $"{Math.Round(Convert.ToDouble(ct12DichVu.Value) + Convert.ToDouble(synevelTableInfo.RowsValues[i].RowValue[j]), 0)}";
                            if (cell.Path == pl01_1_pathCt12 && lv == MA_NHOM_NGANH_MA_VAN_TAI)
                                ct12VanTai.Value = $"{Math.Round(Convert.ToDouble(ct12VanTai.Value) + Convert.ToDouble(synevelTableInfo.RowsValues[i].RowValue[j]), 0)}";
                            if (cell.Path == pl01_1_pathCt12 && lv == MA_NHOM_NGANH_MA_KHAC)
                                ct12Khac.Value = $"{Math.Round(Convert.ToDouble(ct12Khac.Value) + Convert.ToDouble(synevelTableInfo.RowsValues[i].RowValue[j]), 0)}";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            finally
            {

            }
        }
        /// <summary>
        /// The main return is recomputed only when switching to tab 0 after data has changed since
        /// the last validation.
        /// </summary>
        public void SheetTabChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int sheetIndex)
        {
            try
            {
				// dataChange is left set here, so each later switch to tab 0 recomputes again
				// until isValidDuLieuTK clears the flag.
				if (sheetIndex == 0 && dataChange)
				{
					tinhTk(winFpSpread, ToKhaiInfo);
				}
			}
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            finally
            {
            }
        }
        /// <summary>
        /// Copies the per-group totals of the first appendix into the main return and its grid, and
        /// fills each grand-total cell with the sum of its four group values. Totals are recomputed
        /// first, so ct12 is rebuilt from ct10 plus ct11, less any matching reduction, at this point.
        /// </summary>
        public void tinhTk(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
			// There is no catch here: a missing sheet, cell or path throws to the caller, and
			// every caller shown wraps the call in its own try and logs the failure.
			HTKKCMCSheetInfo sheet1 = ToKhaiInfo.SheetInfos[1];
            HTKKCMCSheetInfo sheet0 = ToKhaiInfo.SheetInfos[0];
            SheetView sView = winFpSpread.Sheets[0];
            tinhTong_Pl01_1(ToKhaiInfo);
            HTKKCMCCellInfo ct09HangHoa = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal09_HangHoa);
            HTKKCMCCellInfo tk_ct04_1 = sheet0.StaticCells.Find(x => x.Path == tk_pathCt04_1);
            // Each copy updates both the model cell and the grid cell; the template row and column
            // are one-based, hence the -1.
            tk_ct04_1.Value = ct09HangHoa.Value;
            sView.Cells[tk_ct04_1.CellTemplate.RowIndex - 1, tk_ct04_1.CellTemplate.ColIndex - 1].Value = tk_ct04_1.Value;

            HTKKCMCCellInfo ct09DichVu = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal09_DichVu);
            HTKKCMCCellInfo tk_ct04_2 = sheet0.StaticCells.Find(x => x.Path == tk_pathCt04_2);
            tk_ct04_2.Value = ct09DichVu.Value;
            sView.Cells[tk_ct04_2.CellTemplate.RowIndex - 1, tk_ct04_2.CellTemplate.ColIndex - 1].Value = tk_ct04_2.Value;

            HTKKCMCCellInfo ct09VanTai = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal09_VanTai);
            HTKKCMCCellInfo tk_ct04_3 = sheet0.StaticCells.Find(x => x.Path == tk_pathCt04_3);
            tk_ct04_3.Value = ct09VanTai.Value;
            sView.Cells[tk_ct04_3.CellTemplate.RowIndex - 1, tk_ct04_3.CellTemplate.ColIndex - 1].Value = tk_ct04_3.Value;

            HTKKCMCCellInfo ct09Khac = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal09_Khac);
            HTKKCMCCellInfo tk_ct04_4 = sheet0.StaticCells.Find(x => x.Path == tk_pathCt04_4);
            tk_ct04_4.Value = ct09Khac.Value;
            sView.Cells[tk_ct04_4.CellTemplate.RowIndex - 1, tk_ct04_4.CellTemplate.ColIndex - 1].Value = tk_ct04_4.Value;

            HTKKCMCCellInfo tk_ct04_5 = sheet0.StaticCells.Find(x => x.Path == tk_pathCt04_5);
            // The grand total is summed from the four values just copied, without rounding; 100,
            // 200, 300 and 400 give "1000". The string uses the current culture's number format,
            // as do the parses.
            tk_ct04_5.Value = $"{Convert.ToDouble(tk_ct04_1.Value) + Convert.ToDouble(tk_ct04_2.Value) + Convert.ToDouble(tk_ct04_3.Value) + Convert.ToDouble(tk_ct04_4.Value)}";
            sView.Cells[tk_ct04_5.CellTemplate.RowIndex - 1, tk_ct04_5.CellTemplate.ColIndex - 1].Value = tk_ct04_5.Value;

            HTKKCMCCellInfo ct10HangHoa = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal10_HangHoa);
            HTKKCMCCellInfo tk_ct05_1 = sheet0.StaticCells.Find(x => x.Path == tk_pathCt05_1);
            tk_ct05_1.Value = ct10HangHoa.Value;
            sView.Cells[tk_ct05_1.CellTemplate.RowIndex - 1, tk_ct05_1.CellTemplate.ColIndex - 1].Value = tk_ct05_1.Value;

            HTKKCMCCellInfo ct10DichVu = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal10_DichVu);
            HTKKCMCCellInfo tk_ct05_2 = sheet0.StaticCells.Find(x => x.Path == tk_pathCt05_2);
            tk_ct05_2.Value = ct10DichVu.Value;
            sView.Cells[tk_ct05_2.CellTemplate.RowIndex - 1, tk_ct05_2.CellTemplate.ColIndex - 1].Value = tk_ct05_2.Value;

            HTKKCMCCellInfo ct10VanTai = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal10_VanTai);
            HTKKCMCCellInfo tk_ct05_3 = sheet0.StaticCells.Find(x => x.Path == tk_pathCt05_3);
            tk_ct05_3.Value = ct10VanTai.Value;
            sView.Cells[tk_ct05_3.CellTemplate.RowIndex - 1, tk_ct05_3.CellTemplate.ColIndex - 1].Value = tk_ct05_3.Value;

            HTKKCMCCellInfo ct10Khac = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal10_Khac);
            HTKKCMCCellInfo tk_ct05_4 = sheet0.StaticCells.Find(x => x.Path == tk_pathCt05_4);
            tk_ct05_4.Value = ct10Khac.Value;
            sView.Cells[tk_ct05_4.CellTemplate.RowIndex - 1, tk_ct05_4.CellTemplate.ColIndex - 1].Value = tk_ct05_4.Value;

            HTKKCMCCellInfo tk_ct05_5 = sheet0.StaticCells.Find(x => x.Path == tk_pathCt05_5);
            tk_ct05_5.Value = $"{Convert.ToDouble(tk_ct05_1.Value) + Convert.ToDouble(tk_ct05_2.Value) + Convert.ToDouble(tk_ct05_3.Value) + Convert.ToDouble(tk_ct05_4.Value)}";
            sView.Cells[tk_ct05_5.CellTemplate.RowIndex - 1, tk_ct05_5.CellTemplate.ColIndex - 1].Value = tk_ct05_5.Value;

            HTKKCMCCellInfo ct11HangHoa = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal11_HangHoa);
            HTKKCMCCellInfo tk_ct06_1 = sheet0.StaticCells.Find(x => x.Path == tk_pathCt06_1);
            tk_ct06_1.Value = ct11HangHoa.Value;
            sView.Cells[tk_ct06_1.CellTemplate.RowIndex - 1, tk_ct06_1.CellTemplate.ColIndex - 1].Value = tk_ct06_1.Value;

            HTKKCMCCellInfo ct11DichVu = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal11_DichVu);
            HTKKCMCCellInfo tk_ct06_2 = sheet0.StaticCells.Find(x => x.Path == tk_pathCt06_2);
            tk_ct06_2.Value = ct11DichVu.Value;
            sView.Cells[tk_ct06_2.CellTemplate.RowIndex - 1, tk_ct06_2.CellTemplate.ColIndex - 1].Value = tk_ct06_2.Value;

            HTKKCMCCellInfo ct11VanTai = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal11_VanTai);
            HTKKCMCCellInfo tk_ct06_3 = sheet0.StaticCells.Find(x => x.Path == tk_pathCt06_3);
            tk_ct06_3.Value = ct11VanTai.Value;
            sView.Cells[tk_ct06_3.CellTemplate.RowIndex - 1, tk_ct06_3.CellTemplate.ColIndex - 1].Value = tk_ct06_3.Value;

            HTKKCMCCellInfo ct11Khac = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal11_Khac);
            HTKKCMCCellInfo tk_ct06_4 = sheet0.StaticCells.Find(x => x.Path == tk_pathCt06_4);
            tk_ct06_4.Value = ct11Khac.Value;
            sView.Cells[tk_ct06_4.CellTemplate.RowIndex - 1, tk_ct06_4.CellTemplate.ColIndex - 1].Value = tk_ct06_4.Value;

            HTKKCMCCellInfo tk_ct06_5 = sheet0.StaticCells.Find(x => x.Path == tk_pathCt06_5);
            tk_ct06_5.Value = $"{Convert.ToDouble(tk_ct06_1.Value) + Convert.ToDouble(tk_ct06_2.Value) + Convert.ToDouble(tk_ct06_3.Value) + Convert.ToDouble(tk_ct06_4.Value)}";
            sView.Cells[tk_ct06_5.CellTemplate.RowIndex - 1, tk_ct06_5.CellTemplate.ColIndex - 1].Value = tk_ct06_5.Value;

            HTKKCMCCellInfo ct12HangHoa = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal12_HangHoa);
            HTKKCMCCellInfo tk_ct07_1 = sheet0.StaticCells.Find(x => x.Path == tk_pathCt07_1);
            // This block carries the ct12 totals, which are already net of reductions after
            // tinhTong_Pl01_1.
            tk_ct07_1.Value = ct12HangHoa.Value;
            sView.Cells[tk_ct07_1.CellTemplate.RowIndex - 1, tk_ct07_1.CellTemplate.ColIndex - 1].Value = tk_ct07_1.Value;

            HTKKCMCCellInfo ct12DichVu = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal12_DichVu);
            HTKKCMCCellInfo tk_ct07_2 = sheet0.StaticCells.Find(x => x.Path == tk_pathCt07_2);
            tk_ct07_2.Value = ct12DichVu.Value;
            sView.Cells[tk_ct07_2.CellTemplate.RowIndex - 1, tk_ct07_2.CellTemplate.ColIndex - 1].Value = tk_ct07_2.Value;

            HTKKCMCCellInfo ct12VanTai = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal12_VanTai);
            HTKKCMCCellInfo tk_ct07_3 = sheet0.StaticCells.Find(x => x.Path == tk_pathCt07_3);
            tk_ct07_3.Value = ct12VanTai.Value;
            sView.Cells[tk_ct07_3.CellTemplate.RowIndex - 1, tk_ct07_3.CellTemplate.ColIndex - 1].Value = tk_ct07_3.Value;

            HTKKCMCCellInfo ct12Khac = sheet1.StaticCells.Find(x => x.Path == pl01_1_pathTotal12_Khac);
            HTKKCMCCellInfo tk_ct07_4 = sheet0.StaticCells.Find(x => x.Path == tk_pathCt07_4);
            tk_ct07_4.Value = ct12Khac.Value;
            sView.Cells[tk_ct07_4.CellTemplate.RowIndex - 1, tk_ct07_4.CellTemplate.ColIndex - 1].Value = tk_ct07_4.Value;

            HTKKCMCCellInfo tk_ct07_5 = sheet0.StaticCells.Find(x => x.Path == tk_pathCt07_5);
            tk_ct07_5.Value = $"{Convert.ToDouble(tk_ct07_1.Value) + Convert.ToDouble(tk_ct07_2.Value) + Convert.ToDouble(tk_ct07_3.Value) + Convert.ToDouble(tk_ct07_4.Value)}";
            sView.Cells[tk_ct07_5.CellTemplate.RowIndex - 1, tk_ct07_5.CellTemplate.ColIndex - 1].Value = tk_ct07_5.Value;
        }
        /// <summary>
        /// Only redraws the current page of sheet 1 from its model, with layout suspended during
        /// the redraw; it removes no data itself.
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
            finally
            {
            }
        }

        /// <summary>
        /// Opens the reduction workbook only when the button cell at row 7, column 1 is active.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // As in ButtonClick_1, the active cell decides, not idxRow or idxCol.
                int activeColumn = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int iRowBtn = winFpSpread.ActiveSheet.ActiveRowIndex;
                if (iRowBtn == 7 && activeColumn == 1)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_Giam_Thue_NQ43_01_CNKD_TMDT.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            finally
            {

            }
        }

        /// <summary>
        /// For each first-appendix row with ct03, ct06 and ct08_ma all present, subtracts the ct11
        /// of the first reduction row matching on ID, group code and platform code from ct12, and
        /// sets ct13 to "true". Rows without a match get "false", while rows missing a key keep
        /// their ct13 unchanged. Calling this twice subtracts twice unless ct12 is rebuilt in
        /// between.
        /// </summary>
        public void TinhSoThueDuocGiam(HTKKCMCToKhaiInfo ToKhaiInfo)
		{
			// Requires sheet 2 and its first table; tinhTong_Pl01_1 checks for the sheet before
			// calling.
			HTKKCMCSheetInfo sheet1 = ToKhaiInfo.SheetInfos[1];
			HTKKCMCSheetInfo sheet2 = ToKhaiInfo.SheetInfos[2];
			HTKKCMCTableInfo tbInfo2 = sheet2.Tables[0];

			foreach (var tbInfo1 in sheet1.Tables)
			{
				for (int i = 0; i < tbInfo1.RowsValues.Count; i++)
				{
					HTKKCMCRowValue rows = tbInfo1.RowsValues[i];

					int indexCt06 = GeneralFunctions.GetIndexColFromPath_Dinamic(tbInfo1, pl01_1_pathCt06);
					int indexCt08_PL01_1 = GeneralFunctions.GetIndexColFromPath_Dinamic(tbInfo1, pl01_1_pathCt08Ma);
					int indexCt03_PL01_1 = GeneralFunctions.GetIndexColFromPath_Dinamic(tbInfo1, pl01_1_pathCt03);
					int indexCt12_PL01_1 = GeneralFunctions.GetIndexColFromPath_Dinamic(tbInfo1, pl01_1_pathCt12);
					int indexCt13_PL01_1 = GeneralFunctions.GetIndexColFromPath_Dinamic(tbInfo1, pl01_1_pathCt13);

					// Keys pair up across the sheets: sheet-2 ct08 with sheet-1 ct06, ct09_ma with
					// ct08_ma, and ma_quan_ly_tmdt with ct03.
					int indexCt08_PL01_2 = GeneralFunctions.GetIndexColFromPath_Dinamic(tbInfo2, pl01_2_pathCt08);
					int indexCt09Ma_PL01_2 = GeneralFunctions.GetIndexColFromPath_Dinamic(tbInfo2, pl01_2_pathCt09Ma);
					int indexCt11_PL01_2 = GeneralFunctions.GetIndexColFromPath_Dinamic(tbInfo2, pl01_2_pathCt11);
					int indexMaQuanLyTMDT_PL01_2 = GeneralFunctions.GetIndexColFromPath_Dinamic(tbInfo2, pl01_2_pathMaQuanLyTMDT);

					var valueCt3_PL01_1 = rows.RowValue[indexCt03_PL01_1];
					var valueCt6_PL01_1 = rows.RowValue[indexCt06];
					var valueCt8Ma_PL01_1 = rows.RowValue[indexCt08_PL01_1];

					if (string.IsNullOrEmpty(valueCt3_PL01_1) || string.IsNullOrEmpty(valueCt6_PL01_1) || string.IsNullOrEmpty(valueCt8Ma_PL01_1))
						continue;
					var valueLoop = tbInfo2.RowsValues.Find(x => x.RowValue[indexCt08_PL01_2] == valueCt6_PL01_1 &&
														x.RowValue[indexCt09Ma_PL01_2] == valueCt8Ma_PL01_1 &&
														x.RowValue[indexMaQuanLyTMDT_PL01_2] == valueCt3_PL01_1
					);

					if (valueLoop != null)
					{
						// Example: ct12 500 with a matching reduction ct11 of 120 becomes "380"
						// and ct13 "true". The result is not rounded and is written as text in the
						// current culture's number format.
						rows.RowValue[indexCt12_PL01_1] = Convert.ToString(Convert.ToDouble(rows.RowValue[indexCt12_PL01_1]) - Convert.ToDouble(valueLoop.RowValue[indexCt11_PL01_2]));
						rows.RowValue[indexCt13_PL01_1] = "true";
					}
					else rows.RowValue[indexCt13_PL01_1] = "false";

				}
			}

		}

		/// <summary>
		/// Rebuilds ct12 as ct10 plus ct11 for every row, without rounding; this must run before
		/// TinhSoThueDuocGiam so that the reduction is applied to a fresh value.
		/// </summary>
		public void TinhTongSoThueDaKhauTru_PL01_1(HTKKCMCToKhaiInfo ToKhaiInfo)
		{
			HTKKCMCSheetInfo sheet1 = ToKhaiInfo.SheetInfos[1];

			foreach (var tbInfo1 in sheet1.Tables)
			{
				for (int i = 0; i < tbInfo1.RowsValues.Count; i++)
				{
					HTKKCMCRowValue rows = tbInfo1.RowsValues[i];

					var indexCt10 = GeneralFunctions.GetIndexColFromPath_Dinamic(tbInfo1, pl01_1_pathCt10);
					var indexCt11 = GeneralFunctions.GetIndexColFromPath_Dinamic(tbInfo1, pl01_1_pathCt11);
					var indexCt12 = GeneralFunctions.GetIndexColFromPath_Dinamic(tbInfo1, pl01_1_pathCt12);

					var Ct10Value = rows.RowValue[indexCt10];
					var Ct11Value = rows.RowValue[indexCt11];

					rows.RowValue[indexCt12] = Convert.ToString(Convert.ToDouble(Ct10Value) + Convert.ToDouble(Ct11Value));

				}
			}
		}
	}
}
