/*
 * Backs a three-sheet tax declaration shown in a FarPoint spreadsheet. Sheet 0 has two checkbox
 * cells (E_10, E_12) that say which of the two appendix sheets, 1 or 2, applies, and an appendix
 * sheet exists only when its entry in ToKhaiInfo.SheetInfos is non-null. The bind methods set
 * those checkboxes from which appendix sheets exist and fill location cells on sheet 2 from
 * PeriodInfo. isValidDuLieuTK runs Validate_0, Validate_1 and Validate_2 in that order; each
 * clears its earlier marks, marks bad cells pink with a message and colours the sheet tab. The
 * button handlers open a copy of an Excel template, and CellChange_2 ties column N to column L on
 * sheet 2.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;

using FarPoint.Win.Spread;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Class thuc hien tinh nang cho to khai ho kinh doanh, ca nhan kinh doanh
    /// </summary>
    public class HouseholdBusinessAccountingForm
    {
        

        #region Master Data

        /// <summary>
        /// ArrayCellId gives a two-element index pair; every use here reads element [1] as the row
        /// and [0] as the column in Cells[row, col]. These two cells are the checkboxes on sheet 0
        /// that AutoBindData_0 sets and Validate_0 reads.
        /// </summary>
        private int[] cell_hoptackd = GeneralFunctions.ArrayCellId("E_10");
        private int[] cell_chothuebds = GeneralFunctions.ArrayCellId("E_12");

        /// <summary>
        /// Target cells on sheet 2 that only AutoBindData_2 writes; each name cell has a matching
        /// code cell in column W.
        /// </summary>
        private int[] cell_xaphuongPl2 = GeneralFunctions.ArrayCellId("F_30");
        private int[] cell_maXaphuongPl2 = GeneralFunctions.ArrayCellId("W_30");
        private int[] cell_tinhPl2 = GeneralFunctions.ArrayCellId("E_32");
        private int[] cell_maTinhPl2 = GeneralFunctions.ArrayCellId("W_32");

        #endregion

        #region Even Click 
        /// <summary>
        /// Reacts only to the cell at row 8, column 1; clicks on any other cell do nothing. Errors
        /// from ShowBangKe never reach this catch, because ShowBangKe handles its own.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Nut mo mau bang ke 01-1
                if (idxRow == 8 && idxCol == 1)
                {
                    ShowBangKe("Bang_Ke_01_1_CNKD_TCKT_HKD.xls");
                    return;
                }
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        

        /// <summary>
        /// Same as ButtonClick_1, but opens the 01-2 template for a click at row 8, column 1.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Nut mo mau bang ke 01-2
                if (idxRow == 8 && idxCol == 1)
                {
                    ShowBangKe("Bang_Ke_01_2_CNKD_TCKT_HKD.xls");
                    return;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion 

        #region Function
        /// <summary>
        /// Copies the named workbook from the excel folder under INTERFACE_TEMPLATES into the temp
        /// folder, then opens the copy with Process.Start, so the user edits the copy and the
        /// template stays unchanged. Any failure (missing template, locked temp file, nothing able
        /// to open it) is logged and shown as message "0433", and is not rethrown.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // Path.GetTempPath returns a path that ends with a separator, so plain
                // concatenation gives a valid file path.
                string sTempPath = Path.GetTempPath() + sFileName;
                // The overwrite flag lets a second click replace a copy left by an earlier click,
                // as long as that copy is not still open and locked.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName, sTempPath, true);
                Process.Start(sTempPath);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                var objMess = new frmMessage("0433", "3", "", "Thông báo");
                objMess.ShowDialog();
            }
        }

        #endregion

        #region Cell Change 
        /// <summary>
        /// iRow and iCol arrive 1-based, which is why each index is reduced by one before use. For
        /// example, an edit in column L on row 5 gives iRow 5 and iCol 12;
        /// ColumnLettersToIndex("L") - 1 is 11, the test matches, and the cells at row index 4 are
        /// used. Unlike the other handlers, this one logs errors without rethrowing them.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int SheetView = 2;
                var Sheets = ToKhaiInfo.SheetInfos[SheetView];
                var sView = winFpSpread.Sheets[SheetView];

                int cell_ds_nguoi_nhan_luong_before_L = HTKKFile.ColumnLettersToIndex("L") - 1;
                int cell_ds_cho_thue_ts_N = HTKKFile.ColumnLettersToIndex("N") - 1;
                if (iCol - 1 == cell_ds_nguoi_nhan_luong_before_L)
                {
                    // A value above 500,000,000 in column L locks column N and sets it false; at
                    // or below, N is unlocked and set true. A value that does not convert to a
                    // number counts as 0, so N becomes true and editable.
                    sView.Cells[(int)iRow - 1, cell_ds_cho_thue_ts_N].Locked = (ConvertHelpers.ConvertToDouble(sView.Cells[(int)iRow - 1, cell_ds_nguoi_nhan_luong_before_L].Value) > 500000000);
                    // Example: 600,000,000 in L gives Locked true and Value false for N; exactly
                    // 500,000,000 gives Locked false and Value true.
                    sView.Cells[(int)iRow - 1, cell_ds_cho_thue_ts_N].Value = (ConvertHelpers.ConvertToDouble(sView.Cells[(int)iRow - 1, cell_ds_nguoi_nhan_luong_before_L].Value) <= 500000000);
                }
                

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Even Cell Change

        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
               
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Validate
        /// <summary>
        /// The result is always true whenever no exception escapes, so callers learn about errors
        /// only from the pink cells and tab colours. Order matters only in that Validate_0 checks
        /// which appendix sheets exist, while Validate_1 and Validate_2 do nothing for a sheet that
        /// is absent.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

       
        #region Validate Sheet 01

        /// <summary>
        /// Checks the sheet 0 checkboxes against which appendix sheets exist. The starting level
        /// comes from levelWarning; TryGetValue leaves 0 when the key is missing. The level is
        /// never written back.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int SheetView = 0;
                var sView = winFpSpread.Sheets[SheetView];
                var Sheets = ToKhaiInfo.SheetInfos[SheetView];
                int level_sheet = 0;
                levelWarning.TryGetValue(SheetView, out level_sheet);
                // ToBoolOrDefault with false means an empty or unconvertible cell counts as
                // unchecked.
                bool HasHoTroSoHuuCheckBox = ConvertHelpers.ToBoolOrDefault(sView.Cells[cell_hoptackd[1], cell_hoptackd[0]].Value, false);
                bool HasChoThueSoHuuCheckBox = ConvertHelpers.ToBoolOrDefault(sView.Cells[cell_chothuebds[1], cell_chothuebds[0]].Value, false);


                // Old marks on both checkbox cells are cleared first, so a problem corrected since
                // the last run no longer shows.
                HTKKFile.RemoveValidateBackGround1(sView, cell_hoptackd[1], cell_hoptackd[0]);
                HTKKFile.RemoveValidateBackGround1(sView, cell_chothuebds[1], cell_chothuebds[0]);
                // Khong chon hoac chon ca hai muc tai e_10 va e_12
                if ((!HasHoTroSoHuuCheckBox && !HasChoThueSoHuuCheckBox) || (HasHoTroSoHuuCheckBox && HasChoThueSoHuuCheckBox))
                {
                    // Neither box or both boxes checked marks both cells with the E_15 message.
                    // Because this starts an else-if chain, the missing-appendix checks below run
                    // only when exactly one box is checked.
                    HTKKFile.SetNodeBackGroundPink(sView, cell_chothuebds[1], cell_chothuebds[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")));
                    HTKKFile.SetNodeBackGroundPink(sView, cell_hoptackd[1], cell_hoptackd[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")));
                    level_sheet = 2;
                }
                // Khong nhap bảng kê ở mục hợp tác (check, bang ke null)
                else if (HasHoTroSoHuuCheckBox && ToKhaiInfo.SheetInfos[1] == null)
                {
                    // E_10 is checked but appendix sheet 1 is absent.
                    HTKKFile.SetNodeBackGroundPink(sView, cell_hoptackd[1], cell_hoptackd[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16")));
                    level_sheet = 2;
                }
                // Khong nhập bảng kê ở mục cho thuê (check, bang ke null)
                else if (HasChoThueSoHuuCheckBox && ToKhaiInfo.SheetInfos[2] == null)
                {
                    // E_12 is checked but appendix sheet 2 is absent.
                    HTKKFile.SetNodeBackGroundPink(sView, cell_chothuebds[1], cell_chothuebds[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")));
                    level_sheet = 2;
                }
                // Maket 2019 - Nhap bang ke trong truong hợp to khai phat sinh
                if (PeriodInfo.ToKhaiPhatSinh > 0 && (ToKhaiInfo.SheetInfos[2] == null))
                {
                    // This check stands apart from the checkboxes: whenever ToKhaiPhatSinh is
                    // above 0, appendix sheet 2 must exist, even if only E_10 is checked.
                    HTKKFile.SetNodeBackGroundPink(sView, cell_chothuebds[1], cell_chothuebds[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")));
                    level_sheet = 2;
                }
                // Khong duoc nhap dong thoi ca hai bang ke
                if (ToKhaiInfo.SheetInfos[1] != null && ToKhaiInfo.SheetInfos[2] != null)
                {
                    // Having both appendix sheets is flagged on the E_12 cell with the E_31
                    // message, whatever the checkboxes say.
                    HTKKFile.SetNodeBackGroundPink(sView, cell_chothuebds[1], cell_chothuebds[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_31")));
                    level_sheet = 2;
                }

                // Level 2 colours the tab pink, 1 yellow and anything else white. These methods
                // only ever raise the level to 2, so yellow can only come from the starting value
                // taken from levelWarning.
                if (level_sheet == 2)
                    winFpSpread.TabStrip[SheetView].BackColor = Color.Pink;
                else if (level_sheet == 1)
                    winFpSpread.TabStrip[SheetView].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[SheetView].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region Validate Sheet 02

        /// <summary>
        /// Validates the tax-code column (E) of the appendix table on sheet 1. It returns at once
        /// when that sheet is absent, leaving its tab colour as it was. First throws if no table
        /// has the given path, and that exception is logged and rethrown.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int SheetView = 1;
                if (ToKhaiInfo.SheetInfos[SheetView] == null) return;

                var sView = winFpSpread.Sheets[SheetView];

                var Sheets = ToKhaiInfo.SheetInfos[SheetView];
                int level_sheet = 0;
                levelWarning.TryGetValue(SheetView, out level_sheet);


                string strMessThongBao = HTKKFile.GetMessage("0047");
                string strErrDuplicateMaSoThue = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string strErrEmptyMSOT = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30"));
                int cell_MaNguoiLamChungColumn = HTKKFile.ColumnLettersToIndex("D") - 1;
                int cell_MaSoThueColumn = HTKKFile.ColumnLettersToIndex("E") - 1;



                // Validate duplicate MST
                HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[SheetView].Tables.First(t => t.TablePath == "PLuc_HKD_CNKD/CTietBKeHKD_CNKD");
                var rows = tableInfo.RowsValues;
                // Table row i sits at sheet row index rowFirst + i - 1, so the template start row
                // is read as 1-based. For example, rowFirst 10 puts row 0 at index 9.
                int rowFirst = tableInfo.Location.DataLocationTemplateRowStart;
                // All marks in the column are cleared before any row is checked, so fixed rows
                // lose their pink even when other rows still fail.
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    HTKKFile.RemoveValidate(sView, rowFirst + i-1, cell_MaSoThueColumn, false);
                }
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    // RowValue[1] is the value being checked, and its mark goes in column E. An
                    // empty value gets the E_30 message, and a non-empty value that fails
                    // CheckMaSoThueCCCD gets message "0047"; the two cases exclude each other.
                    if (string.IsNullOrEmpty(rows[i].RowValue[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowFirst + i - 1, cell_MaSoThueColumn, strErrEmptyMSOT);

                        level_sheet = 2;
                    }
                    else if (!ValidateBase.CheckMaSoThueCCCD(rows[i].RowValue[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowFirst + i - 1, cell_MaSoThueColumn, strMessThongBao);

                        level_sheet = 2;
                    }
                    // The duplicate test runs regardless of the checks above and marks every row
                    // of a repeated value. For example, values A, B, A mark rows 0 and 2. Two
                    // empty rows also equal each other, so they get the duplicate mark as well as
                    // the empty mark. Each row scans the whole table, so the cost grows with the
                    // square of the row count.
                    if (tableInfo.RowsValues.Where(r => r.RowValue[1] == rows[i].RowValue[1]).Count() > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowFirst + i - 1, cell_MaSoThueColumn, strErrDuplicateMaSoThue);
                        level_sheet = 2;
                    }
                }

                if (level_sheet == 2)
                    winFpSpread.TabStrip[SheetView].BackColor = Color.Pink;
                else if (level_sheet == 1)
                    winFpSpread.TabStrip[SheetView].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[SheetView].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion


        #region Validate Sheet 03

        /// <summary>
        /// Same steps as Validate_1, applied to appendix sheet 2, the CTietBKeCNTTS table and the
        /// tax-code column G. It returns at once when sheet 2 is absent.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int SheetView = 2;
                if (ToKhaiInfo.SheetInfos[SheetView] == null) return;

                var sView = winFpSpread.Sheets[SheetView];

                var Sheets = ToKhaiInfo.SheetInfos[SheetView];
                int level_sheet = 0;
                levelWarning.TryGetValue(SheetView, out level_sheet);


                string strMessThongBao = HTKKFile.GetMessage("0047");
                string strErrDuplicateMaSoThue = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string strErrEmptyMSOT = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30"));
                int cell_MaNguoiLamChungColumn = HTKKFile.ColumnLettersToIndex("D") - 1;
                int cell_MaSoThueColumn = HTKKFile.ColumnLettersToIndex("G") - 1;



                // Validate duplicate MST
                HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[SheetView].Tables.First(t => t.TablePath == "PLuc_CANHAN_TTS/CTietBKeCNTTS");
                var rows = tableInfo.RowsValues;
                int rowFirst = tableInfo.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    HTKKFile.RemoveValidate(sView, rowFirst + i-1, cell_MaSoThueColumn, false);
                }

                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    if (string.IsNullOrEmpty(rows[i].RowValue[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowFirst + i - 1, cell_MaSoThueColumn, strErrEmptyMSOT);

                        level_sheet = 2;
                    }
                    else if (!ValidateBase.CheckMaSoThueCCCD(rows[i].RowValue[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowFirst + i - 1, cell_MaSoThueColumn, strMessThongBao);

                        level_sheet = 2;
                    }
                    // As on sheet 1, every row sharing a value is marked, and empty values count
                    // as duplicates of each other.
                    if (tableInfo.RowsValues.Where(r => r.RowValue[1] == rows[i].RowValue[1]).Count() > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowFirst + i - 1, cell_MaSoThueColumn, strErrDuplicateMaSoThue);
                        level_sheet = 2;
                    }
                }

                if (level_sheet == 2)
                    winFpSpread.TabStrip[SheetView].BackColor = Color.Pink;
                else if (level_sheet == 1)
                    winFpSpread.TabStrip[SheetView].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[SheetView].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion


        #endregion

        #region Bind Data

        #region Bind Data Sheet 01

        /// <summary>
        /// Each checkbox is set to whether its appendix sheet exists, so a loaded declaration shows
        /// the state that Validate_0 later reads from the same cells. It takes the sheet directly,
        /// not the whole spread.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Xử lý hien thị CheckBox hỗ trợ hoặc co sở hữu
                sView.Cells[cell_hoptackd[1], cell_hoptackd[0]].Value = ToKhaiInfo.SheetInfos[1] == null ? false : true;
                sView.Cells[cell_chothuebds[1], cell_chothuebds[0]].Value = ToKhaiInfo.SheetInfos[2] == null ? false : true;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region Bind Data Sheet 03

        /// <summary>
        /// Copies the name and code of the commune/ward and of the province from PeriodInfo into
        /// the four cell_*Pl2 cells. It overwrites whatever those cells held each time it runs.
        /// </summary>
        public void AutoBindData_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Hien thi thong tin xa phuong va tinh
                sView.Cells[cell_xaphuongPl2[1], cell_xaphuongPl2[0]].Value = PeriodInfo.TenXa;
                sView.Cells[cell_maXaphuongPl2[1], cell_maXaphuongPl2[0]].Value = PeriodInfo.MaXa;

                sView.Cells[cell_tinhPl2[1], cell_tinhPl2[0]].Value = PeriodInfo.TenTinh;
                sView.Cells[cell_maTinhPl2[1], cell_maTinhPl2[0]].Value = PeriodInfo.MaTinh;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #endregion
    }
}
