/*
 * Binds, reacts to and validates the first sheet of one declaration form held in a FarPoint
 * spreadsheet. AutoBindData_0 copies source values from columns BP, BQ and BR into entry cells
 * when TieuMucHachToanVal is "1", or into AB_70 and S_72 otherwise, and locks two income amounts
 * from the AW_98 checkbox. ButtonClick_0 repeats that lock when the checkbox is clicked and resets
 * the linked amounts. isValidDuLieuTK runs Validate_0, which marks empty or malformed cells pink
 * and stores its level for sheet 0 in levelWarning, and then colors every tab from that
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;

using FarPoint.Win.Spread;
using Newtonsoft.Json.Linq;

using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    public class Tndn05TT89Nckt309
    {
        private string cellId_ct22 = "BH_54";
        private int[] CellId_ct22 { get { return GeneralFunctions.ArrayCellId(cellId_ct22); } }

        private string cellId_ct23 = "BH_55";
        private int[] CellId_ct23 { get { return GeneralFunctions.ArrayCellId(cellId_ct23); } }

        /// <summary>
        /// Cell coordinates are parsed once per instance. Each array holds the zero-based column at
        /// index 0 and the row at index 1, which is how every Cells[id[1], id[0]] access here reads
        /// them.
        /// </summary>
        private int[] cellNgayHopDong = GeneralFunctions.ArrayCellId("AG_74");
        /// <summary>
        /// The checked state of this checkbox decides whether AW_100 and AW_103 are locked. It is
        /// read both on bind and on click.
        /// </summary>
        private int[] checkboxKhongPhatSinhThuNhap = GeneralFunctions.ArrayCellId("AW_98");
        private int[] cell_ct18 = GeneralFunctions.ArrayCellId("AW_100");
        private int[] cell_ct21 = GeneralFunctions.ArrayCellId("AW_103");
        private int[] cell_ct19 = GeneralFunctions.ArrayCellId("AW_101");

        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int[] cellId1 = GeneralFunctions.ArrayCellId("AB_39");
                int[] cellId2 = GeneralFunctions.ArrayCellId("I_51");
                int[] cellId11 = GeneralFunctions.ArrayCellId("S_53");
                int[] cellId12 = GeneralFunctions.ArrayCellId("S_56");
                int[] cellId13 = GeneralFunctions.ArrayCellId("AB_70");
                int[] cellId14 = GeneralFunctions.ArrayCellId("S_72");

                int[] cellId3 = GeneralFunctions.ArrayCellId("BP_51");
                int[] cellId4_tieumuchachtoan = GeneralFunctions.ArrayCellId("AA_22");

                // ColumnLettersToIndex is treated as one-based, hence the -1 when indexing Cells.
                int col_BP_Val1 = HTKKFile.ColumnLettersToIndex("BP");
                int col_BQ_Val2 = HTKKFile.ColumnLettersToIndex("BQ");
                int col_BR_Val3 = HTKKFile.ColumnLettersToIndex("BR");
                var sheetInfo0 = ToKhaiInfo.SheetInfos[0];

                // AA_22 receives the period's TieuMucHachToanVal whichever branch below runs.
                sView.Cells[cellId4_tieumuchachtoan[1], cellId4_tieumuchachtoan[0]].Value = PeriodInfo.TieuMucHachToanVal;

                // 49: Ma tieu muc hach toan
                if (PeriodInfo.TieuMucHachToanVal == "1")
                {
                    // AB_70 and S_72 are blanked only when IsReadDataFile is false and LoaiToKhai
                    // is "C", so values loaded otherwise survive. Once blanked, Validate_0 flags
                    // them pink as empty until they are filled.
                    if (!ToKhaiInfo.SheetInfos[0].IsReadDataFile && PeriodInfo.LoaiToKhai == "C")
                    {
                        sView.Cells[cellId13[1], cellId13[0]].Value = ""; sView.Cells[cellId14[1], cellId14[0]].Value = "";
                    }

                    // Each target takes the value from a source column on its own row: AB_39, S_53
                    // and S_56 from BP, I_51 from BQ, and BP_51 from BR_51.
                    sView.Cells[cellId1[1], cellId1[0]].Value = sView.Cells[cellId1[1], col_BP_Val1 - 1].Value;
                    sView.Cells[cellId2[1], cellId2[0]].Value = sView.Cells[cellId2[1], col_BQ_Val2 - 1].Value;
                    sView.Cells[cellId3[1], cellId3[0]].Value = sView.Cells[cellId3[1], col_BR_Val3 - 1].Value;
                    sView.Cells[cellId11[1], cellId11[0]].Value = sView.Cells[cellId11[1], col_BP_Val1 - 1].Value;
                    sView.Cells[cellId12[1], cellId12[0]].Value = sView.Cells[cellId12[1], col_BP_Val1 - 1].Value;

                    // LockUnLockCol takes a one-based row and column, hence the +1. The copied
                    // cells get true as the first flag, while AB_70 and S_72 get false.
                    GeneralFunctions.LockUnLockCol(sView, cellId1[1] + 1, cellId1[0] + 1, true, false);
                    GeneralFunctions.LockUnLockCol(sView, cellId2[1] + 1, cellId2[0] + 1, true, false);
                    GeneralFunctions.LockUnLockCol(sView, cellId11[1] + 1, cellId11[0] + 1, true, false);
                    GeneralFunctions.LockUnLockCol(sView, cellId12[1] + 1, cellId12[0] + 1, true, false);
                    GeneralFunctions.LockUnLockCol(sView, cellId13[1] + 1, cellId13[0] + 1, false, false);
                    GeneralFunctions.LockUnLockCol(sView, cellId14[1] + 1, cellId14[0] + 1, false, false);
                }
                else
                {
                    // Under any other value only S_56 gets the true flag. AB_70 and S_72 are
                    // filled from BP_39 and BP_56, the BP cells on the rows of AB_39 and S_56.
                    GeneralFunctions.LockUnLockCol(sView, cellId12[1] + 1, cellId12[0] + 1, true, false);

                    sView.Cells[cellId13[1], cellId13[0]].Value = sView.Cells[cellId1[1], col_BP_Val1 - 1].Value;
                    sView.Cells[cellId14[1], cellId14[0]].Value = sView.Cells[cellId12[1], col_BP_Val1 - 1].Value;
                }

                // The contract date is filled only when empty, so a date the user typed or loaded
                // survives a rebind. The declaration start date goes into the cell and into
                // kyKKhaiTuNgay.
                if (String.IsNullOrEmpty(sView.Cells[cellNgayHopDong[1], cellNgayHopDong[0]].Text))
                {
                    sView.Cells[cellNgayHopDong[1], cellNgayHopDong[0]].Text = PeriodInfo.TuNgay;
                    TTinChung.kyKKhaiTuNgay = PeriodInfo.TuNgay;
                }

                // B.1, B.2
                bool isKhongPhatSinhThuNhap = ConvertHelpers.ToBoolOrDefault(sView.Cells[checkboxKhongPhatSinhThuNhap[1], checkboxKhongPhatSinhThuNhap[0]].Value, false);
                sView.Cells[cell_ct18[1], cell_ct18[0]].Locked = isKhongPhatSinhThuNhap;
                sView.Cells[cell_ct21[1], cell_ct21[0]].Locked = isKhongPhatSinhThuNhap;
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a failure midway leaves the cells bound up
                // to that point.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // The position comes from ActiveSheet while cells are read from Sheets[0]. Only a
                // click landing on AW_98's coordinates does anything.
                int activeCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int activeRow = winFpSpread.ActiveSheet.ActiveRowIndex;

                SheetView sheetView = winFpSpread.Sheets[0];

                if (activeCol == checkboxKhongPhatSinhThuNhap[0] && activeRow == checkboxKhongPhatSinhThuNhap[1])
                {
                    // Example: checking the box locks AW_100 and AW_103, sets both to 0 and sets
                    // AW_101 to 0. Unchecking unlocks them, still sets both to 0, and sets AW_101
                    // to 2.
                    bool isKhongPhatSinhThuNhap = ConvertHelpers.ToBoolOrDefault(sheetView.Cells[checkboxKhongPhatSinhThuNhap[1], checkboxKhongPhatSinhThuNhap[0]].Value, false);
                    sheetView.Cells[cell_ct18[1], cell_ct18[0]].Locked = isKhongPhatSinhThuNhap;
                    sheetView.Cells[cell_ct18[1], cell_ct18[0]].Value = 0;
                    sheetView.Cells[cell_ct21[1], cell_ct21[0]].Locked = isKhongPhatSinhThuNhap;
                    sheetView.Cells[cell_ct21[1], cell_ct21[0]].Value = 0;

                    sheetView.Cells[cell_ct19[1], cell_ct19[0]].Value = isKhongPhatSinhThuNhap ? 0 : 2;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Validate_0 writes its result into levelWarning[0] before the loop below reads
                // it, so tab 0 is colored from the fresh level.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                foreach (var levelwarn in levelWarning)
                {
                    int index = levelwarn.Key, level = levelwarn.Value;
                    // Level 2 paints pink. Level 1 paints yellow only over a white tab, so a pink
                    // or yellow tab at level 1 keeps its color. Any other level resets the tab to
                    // white.
                    if (level == 2) { winFpSpread.TabStrip[index].BackColor = Color.Pink; }
                    else if (level == 1 && winFpSpread.TabStrip[index].BackColor == Color.White) { winFpSpread.TabStrip[index].BackColor = Color.Yellow; }
                    else if (level != 1) { winFpSpread.TabStrip[index].BackColor = Color.White; }
                }

                // Returns true whenever no exception occurs; problems show only as pink or yellow
                // tabs and cells.
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Starts from the level already stored for sheet 0, or 0 when none is stored. This
            // method only ever raises it to 2, so a stored 2 is not lowered here.
            int warningLevel = 0; levelWarning.TryGetValue(0, out warningLevel);

            int[] cellN_ct33 = GeneralFunctions.ArrayCellId("S_56");
            int[] cellQ_ct34 = GeneralFunctions.ArrayCellId("S_72");
            int[] cellL_ct35 = GeneralFunctions.ArrayCellId("AB_70");

            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                // The texts attached to pink marks come from column E, zero-based rows 21 and 12,
                // of the last sheet. The first is used for empty cells and the second for a failed
                // CheckMaSoThue.
                string validateFlagSo11TruocCong = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string validateFlagMSTThuHoTruocCong = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[12, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                string lstNodeKhongKiemTraTrong = "S_32~S_36~AB_39~I_51~S_53";
                var arrKiemTras = lstNodeKhongKiemTraTrong.Split(new string[] { "~" }, StringSplitOptions.None);
                if (arrKiemTras.Length > 0)
                {
                    for (int i = 0; i < arrKiemTras.Length; i++)
                    {
                        int[] cellId = GeneralFunctions.ArrayCellId(arrKiemTras[i]);
                        // Earlier marks are cleared first. Under "1", S_32 and S_36 get
                        // RemoveValidate, while the three cells AutoBindData_0 copies into get
                        // RemoveValidateBackGround. Under any other value all five get
                        // RemoveValidate.
                        if (PeriodInfo.TieuMucHachToanVal == "1")
                        {
                            if (i >= 0 && i <= 1)
                            {
                                HTKKFile.RemoveValidate(sView, cellId[1], cellId[0], false);
                            }
                            else
                            {
                                HTKKFile.RemoveValidateBackGround(sView, cellId[1], cellId[0]);
                            }
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, cellId[1], cellId[0], false);
                        }
                    }
                }

                if (arrKiemTras.Length > 0)
                {
                    for (int i = 0; i < arrKiemTras.Length; i++)
                    {
                        int[] cellId = GeneralFunctions.ArrayCellId(arrKiemTras[i]);

                        // The text is trimmed, so a cell holding only spaces counts as empty and
                        // is marked pink.
                        string value = sView.Cells[cellId[1], cellId[0]].Text.Trim();
                        if (string.IsNullOrEmpty(value))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cellId[1], cellId[0], validateFlagSo11TruocCong);
                            warningLevel = 2;
                        }
                    }
                }


                #region Khu vực kiểm tra ở phần Thông tin TK

                // S_56 switches on "2" here, whereas S_72 and AB_70 below switch on "1".
                if (PeriodInfo.TieuMucHachToanVal == "2")
                {
                    HTKKFile.RemoveValidate(sView, cellN_ct33[1], cellN_ct33[0], false);
                }
                else
                {
                    HTKKFile.RemoveValidateBackGround(sView, cellN_ct33[1], cellN_ct33[0]);
                }
                string numberN_ct33 = sView.Cells[cellN_ct33[1], cellN_ct33[0]].Text.Trim();
                // S_56 may stay empty; only a filled value must pass CheckMaSoThue.
                if (!string.IsNullOrEmpty(numberN_ct33))
                {
                    if (!ValidateBase.CheckMaSoThue(numberN_ct33))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellN_ct33[1], cellN_ct33[0], validateFlagMSTThuHoTruocCong);
                        warningLevel = 2;
                    }
                }

                if (PeriodInfo.TieuMucHachToanVal == "1")
                {
                    HTKKFile.RemoveValidate(sView, cellQ_ct34[1], cellQ_ct34[0], false);
                }
                else
                {
                    HTKKFile.RemoveValidateBackGround(sView, cellQ_ct34[1], cellQ_ct34[0]);
                }
                string numberQ_ct34 = sView.Cells[cellQ_ct34[1], cellQ_ct34[0]].Text.Trim();
                // S_72 is required and, once filled, must also pass CheckMaSoThue. The two
                // conditions exclude each other, so at most one mark is set.
                if (string.IsNullOrEmpty(numberQ_ct34))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellQ_ct34[1], cellQ_ct34[0], validateFlagSo11TruocCong);
                    warningLevel = 2;
                }

                if (!string.IsNullOrEmpty(numberQ_ct34) && !ValidateBase.CheckMaSoThue(numberQ_ct34))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellQ_ct34[1], cellQ_ct34[0], validateFlagMSTThuHoTruocCong);
                    warningLevel = 2;
                }

                string numberL_ct35 = sView.Cells[cellL_ct35[1], cellL_ct35[0]].Text.Trim();
                if (PeriodInfo.TieuMucHachToanVal == "1")
                {
                    HTKKFile.RemoveValidate(sView, cellL_ct35[1], cellL_ct35[0], false);
                }
                else
                {
                    HTKKFile.RemoveValidateBackGround(sView, cellL_ct35[1], cellL_ct35[0]);
                }
                // AB_70 is required, but its content is not otherwise checked.
                if (string.IsNullOrEmpty(numberL_ct35))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellL_ct35[1], cellL_ct35[0], validateFlagSo11TruocCong);
                    warningLevel = 2;
                }


                #endregion Khu vực kiểm tra ở phần Thông tin TK

                // Tab 0 is colored here as well, and the level is stored for the caller's loop.
                if (warningLevel == 2) { sView.FpSpread.TabStrip[0].BackColor = Color.Pink; }
                else if (warningLevel == 1) { sView.FpSpread.TabStrip[0].BackColor = Color.Yellow; }
                else { sView.FpSpread.TabStrip[0].BackColor = Color.White; }
                levelWarning[0] = warningLevel;
            }
            catch (Exception ex)
            {
                // If the exception comes before the write-back above, levelWarning[0] keeps its
                // earlier value.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
    }
}
