/*
 * Fills and checks the first sheet of a declaration held in a FarPoint spreadsheet. AutoBindData_0
 * writes the accounting mode from PeriodInfo into AA_22. In mode "1" it copies values from columns
 * BP, BQ and BR of the same rows into the entry cells and locks them; in any other mode it copies
 * them into AB_68 and S_70 instead. It also locks two cells from a fixed cutoff period onward and
 * fills a blank AG_72 from PeriodInfo.TuNgay. isValidDuLieuTK runs Validate_0, which marks empty
 * or invalid cells pink and stores a level for tab 0 in the shared levelWarning dictionary, then
 * repaints each tab listed there.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Drawing;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class CorporateTaxBinder21
    {
        /// <summary>
        /// Cell ids are kept as column-letter_row text; the properties below parse them again on
        /// every read, while cellNgayHopDong is parsed once when the binder is created.
        /// </summary>
        string cellId_ct22 = "BH_54";
        string cellId_ct23 = "BH_55";
        private int[] cellNgayHopDong = GeneralFunctions.ArrayCellId("AG_72");
        private int[] CellId_ct22 { get { return GeneralFunctions.ArrayCellId(cellId_ct22); } }
        private int[] CellId_ct23 { get { return GeneralFunctions.ArrayCellId(cellId_ct23); } }
        /// <summary>
        /// Validate_0 checks the cells this method fills or clears (AB_39, I_51, S_53, S_56, AB_68,
        /// S_70), so whether it runs first decides what gets flagged. A failure part-way keeps the
        /// writes already made.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                /*1. Tiêu mục nhận dữ liệu, Tiêu mục kê khai*/
                int[] cellTieuMucNhan = GeneralFunctions.ArrayCellId("AB_39");
                // Each id array is used as [0] = column and [1] = row when indexing sView.Cells,
                // and both are passed + 1 to LockUnLockCol.
                int[] cellTieuMucNhanVal = GeneralFunctions.ArrayCellId("I_51");
                int[] cellTieuMucKeKhai = GeneralFunctions.ArrayCellId("S_53");
                int[] cellTieuMucKeKhaiVal = GeneralFunctions.ArrayCellId("S_56");

                /*Nhận QĐ bổ sung*/
                int[] cellTieuMucNhan2 = GeneralFunctions.ArrayCellId("AB_68");
                int[] cellTieuMucNhanVal2 = GeneralFunctions.ArrayCellId("S_70");

                int[] cellTieuMucHachToanVal = GeneralFunctions.ArrayCellId("BP_51");
                int[] cellTieuMucHachToanVal1 = GeneralFunctions.ArrayCellId("AA_22");

                // The - 1 applied to these columns below brings them in line with the Cells
                // indexing, matching the + 1 given to LockUnLockCol.
                int colTieuMucOriginHT01 = HTKKFile.ColumnLettersToIndex("BP");
                int colTieuMucOriginHT02 = HTKKFile.ColumnLettersToIndex("BQ");
                int colTieuMucOriginHT04 = HTKKFile.ColumnLettersToIndex("BR");

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                
                // The mode cell is written in every mode. Only "1" takes the copy-and-lock branch;
                // any other value, including null, takes the else branch.
                sView.Cells[cellTieuMucHachToanVal1[1], cellTieuMucHachToanVal1[0]].Value = PeriodInfo.TieuMucHachToanVal;
                if (PeriodInfo.TieuMucHachToanVal == "1") // Hach toan theo muc goc
                {
                    // For a new supplementary declaration ("C") not loaded from a file, AB_68 and
                    // S_70 are blanked, and Validate_0 then marks both as empty until they are
                    // filled.
                    if (!ToKhaiInfo.SheetInfos[0].IsReadDataFile && PeriodInfo.LoaiToKhai == "C") // neu khong read file va la to khai bo sung
                    {
                        sView.Cells[cellTieuMucNhan2[1], cellTieuMucNhan2[0]].Value = "";
                        sView.Cells[cellTieuMucNhanVal2[1], cellTieuMucNhanVal2[0]].Value = "";
                    }

                    // Each entry cell takes the source value on its own row: AB_39, S_53 and S_56
                    // from BP, I_51 from BQ, and BP_51 from BR. Validate_0 later checks S_56 as a
                    // tax code.
                    sView.Cells[cellTieuMucNhan[1], cellTieuMucNhan[0]].Value = sView.Cells[cellTieuMucNhan[1], colTieuMucOriginHT01 - 1].Value;
                    sView.Cells[cellTieuMucNhanVal[1], cellTieuMucNhanVal[0]].Value = sView.Cells[cellTieuMucNhanVal[1], colTieuMucOriginHT02 - 1].Value;
                    sView.Cells[cellTieuMucHachToanVal[1], cellTieuMucHachToanVal[0]].Value = sView.Cells[cellTieuMucHachToanVal[1], colTieuMucOriginHT04 - 1].Value;

                    sView.Cells[cellTieuMucKeKhai[1], cellTieuMucKeKhai[0]].Value = sView.Cells[cellTieuMucKeKhai[1], colTieuMucOriginHT01 - 1].Value;
                    sView.Cells[cellTieuMucKeKhaiVal[1], cellTieuMucKeKhaiVal[0]].Value = sView.Cells[cellTieuMucKeKhaiVal[1], colTieuMucOriginHT01 - 1].Value;

                    // The copied cells get true here, while the two supplementary cells below get
                    // false so they stay open for entry.
                    GeneralFunctions.LockUnLockCol(sView, cellTieuMucNhan[1] + 1, cellTieuMucNhan[0] + 1, true, false);
                    GeneralFunctions.LockUnLockCol(sView, cellTieuMucNhanVal[1] + 1, cellTieuMucNhanVal[0] + 1, true, false);
                    GeneralFunctions.LockUnLockCol(sView, cellTieuMucKeKhai[1] + 1, cellTieuMucKeKhai[0] + 1, true, false);
                    GeneralFunctions.LockUnLockCol(sView, cellTieuMucKeKhaiVal[1] + 1, cellTieuMucKeKhaiVal[0] + 1, true, false);

                    /*kich hoat tiêu mục nhan bo sung*/
                    GeneralFunctions.LockUnLockCol(sView, cellTieuMucNhan2[1] + 1, cellTieuMucNhan2[0] + 1, false, false);
                    GeneralFunctions.LockUnLockCol(sView, cellTieuMucNhanVal2[1] + 1, cellTieuMucNhanVal2[0] + 1, false, false);
                }
                else
                {
                    // In other modes the source values go to the supplementary cells instead:
                    // AB_68 from BP on AB_39's row, and S_70 from BP on S_56's row. Nothing is
                    // locked or unlocked in this branch.
                    sView.Cells[cellTieuMucNhan2[1], cellTieuMucNhan2[0]].Value = sView.Cells[cellTieuMucNhan[1], colTieuMucOriginHT01 - 1].Value;
                    sView.Cells[cellTieuMucNhanVal2[1], cellTieuMucNhanVal2[0]].Value = sView.Cells[cellTieuMucKeKhaiVal[1], colTieuMucOriginHT01 - 1].Value;
                }

                DateTime ngayResetVatVang = ConvertHelpers.ConvertToDateTime2("15/12/2025", "dd/MM/yyyy");
                // Both dates are parsed in the same dd/MM/yyyy form so they can be compared. How
                // an unparsable kyKKhai turns out depends on ConvertToDateTime2.
                DateTime kyKkhai = ConvertHelpers.ConvertToDateTime2(PeriodInfo.kyKKhai, "dd/MM/yyyy");

                var cellInkeghk_bs = GeneralFunctions.ArrayCellId("AW_98");
                var cellInkeghk_ghsbs = GeneralFunctions.ArrayCellId("AW_99");
                var cellXacDinhKyhieuHoso = GeneralFunctions.ArrayCellId("AW_101");
                // From the cutoff onward, AW_98 and AW_99 are set to 0 and locked, and AW_101 is
                // set to 2. Before the cutoff, all three cells are left as they are.
                if (kyKkhai >= ngayResetVatVang)
                {
                    sView.Cells[cellInkeghk_bs[1], cellInkeghk_bs[0]].Locked = true;
                    sView.Cells[cellInkeghk_bs[1], cellInkeghk_bs[0]].Value = 0;

                    sView.Cells[cellInkeghk_ghsbs[1], cellInkeghk_ghsbs[0]].Locked = true;
                    sView.Cells[cellInkeghk_ghsbs[1], cellInkeghk_ghsbs[0]].Value = 0;
                    sView.Cells[cellXacDinhKyhieuHoso[1], cellXacDinhKyhieuHoso[0]].Value = 2;
                }

                // A value already loaded or typed into AG_72 is kept; only a blank cell takes
                // PeriodInfo.TuNgay.
                if (string.IsNullOrEmpty(sView.Cells[cellNgayHopDong[1], cellNgayHopDong[0]].Text))
                    sView.Cells[cellNgayHopDong[1], cellNgayHopDong[0]].Text = PeriodInfo.TuNgay;
            }
            catch (Exception ex)
            {
                // Logged and not rethrown, so the caller gets no sign that the bind stopped early.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns true whenever it completes. Problems show only as pink cells and tab colours;
        /// any exception is logged and rethrown.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo,
          Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                int key;
                int value;
                // Runs after Validate_0, so tab 0 is painted again from the level that method just
                // stored. Each key is used as a tab index; for example, {0: 2, 1: 0} makes tab 0
                // pink and tab 1 white.
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    key = item.Key;
                    value = item.Value;
                    // A warning turns a tab yellow only when it is currently white. A tab with
                    // value 1 that is already yellow or pink keeps its colour.
                    if (value == 2) winFpSpread.TabStrip[key].BackColor = Color.Pink; //có lỗi => màu đỏ
                    else if (value == 1 && winFpSpread.TabStrip[key].BackColor == Color.White)
                        winFpSpread.TabStrip[key].BackColor = Color.Yellow; // có cảnh báo => màu vàng
                    else if (value != 1) winFpSpread.TabStrip[key].BackColor = Color.White; // bình thường
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Clears earlier marks on each checked cell, then marks empty or invalid ones pink and
        /// sets the tab 0 level to 2. The level is stored and the tab coloured only if no exception
        /// occurs first.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            Dictionary<int, int> levelWarning) //1. Kiểm Tra màu lỗi => ko lỗi
        {
            var isError = 0;
            // When key 0 is absent, TryGetValue leaves isError at 0; otherwise the level starts
            // from the stored value, and the checks below only ever set it to 2.
            levelWarning.TryGetValue(0, out isError);
            // S_56 and S_70 are the cells AutoBindData_0 fills as the declared and supplementary
            // values; here they are checked as tax codes.
            int[] cellMaSoThuePA = GeneralFunctions.ArrayCellId("S_56");
            int[] cellMaSoThueBS = GeneralFunctions.ArrayCellId("S_70");
            int[] cellTieuMucNhan2 = GeneralFunctions.ArrayCellId("AB_68");
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];
                // Both message texts come from column E of the last sheet, rows 21 and 12. The
                // first goes with empty-cell marks, the second with invalid tax-code marks.
                String batKhaDi = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String maSoThueSai =
                    winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[12, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // Order matters, because in mode "1" the first loop treats indexes 0 and 1 (S_32,
                // S_36) apart from the other three.
                string[] listValidateRequired =
                    ("S_32~S_36~AB_39~I_51~S_53").Split('~');
                /*Kiem tra thong tin chung*/
                if (listValidateRequired.Length > 0)
                {
                    for (int i = 0; i < listValidateRequired.Length; i++)
                    {
                        var cellId = GeneralFunctions.ArrayCellId(listValidateRequired[i]);

                        // In mode "1", S_32 and S_36 get RemoveValidate, and the copied cells
                        // AB_39, I_51 and S_53 get RemoveValidateBackGround. In other modes, all
                        // five get RemoveValidate.
                        if (PeriodInfo.TieuMucHachToanVal == "1")
                        {
                            if (i >= 0 && i <= 1) // xác định mã cq thuế và MST
                            {
                                HTKKFile.RemoveValidate(sheetView, cellId[1], cellId[0], false);
                            }
                            else
                            {
                                HTKKFile.RemoveValidateBackGround(sheetView, cellId[1], cellId[0]);
                            }
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheetView, cellId[1], cellId[0], false);
                        }
                    }
                }

                /*Kiem tra TMNhan + TMNhanVal*/
                if (listValidateRequired.Length > 0)
                {
                    for (int i = 0; i < listValidateRequired.Length; i++)
                    {
                        var cellId = GeneralFunctions.ArrayCellId(listValidateRequired[i]);
                        // Trim makes a cell holding only spaces count as empty; for example, "  "
                        // in I_51 marks it pink and sets the level to 2.
                        var value = sheetView.Cells[cellId[1], cellId[0]].Text.Trim();
                        if (string.IsNullOrEmpty(value))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, cellId[1], cellId[0], batKhaDi, 0);
                            isError = 2;
                        }
                    }
                }

                // S_56 uses RemoveValidate in mode "2", while S_70 and AB_68 below use it in mode
                // "1"; each otherwise uses RemoveValidateBackGround.
                if (PeriodInfo.TieuMucHachToanVal == "2")
                {
                    HTKKFile.RemoveValidate(sheetView, cellMaSoThuePA[1], cellMaSoThuePA[0], false);
                }
                else
                {
                    HTKKFile.RemoveValidateBackGround(sheetView, cellMaSoThuePA[1], cellMaSoThuePA[0]);
                }

                var maSoThuePA = sheetView.Cells[cellMaSoThuePA[1], cellMaSoThuePA[0]].Text.Trim();
                // S_56 is not in the required list, so an empty value passes; only a non-empty
                // value that fails CheckMaSoThue is marked.
                if (!string.IsNullOrEmpty(maSoThuePA) && !ValidateBase.CheckMaSoThue(maSoThuePA))
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, cellMaSoThuePA[1], cellMaSoThuePA[0], maSoThueSai, 0);
                    isError = 2;
                }

                if (PeriodInfo.TieuMucHachToanVal == "1")
                {
                    HTKKFile.RemoveValidate(sheetView, cellMaSoThueBS[1], cellMaSoThueBS[0], false);
                }
                else
                {
                    HTKKFile.RemoveValidateBackGround(sheetView, cellMaSoThueBS[1], cellMaSoThueBS[0]);
                }

                var cellValueMaSoThueBS = sheetView.Cells[cellMaSoThueBS[1], cellMaSoThueBS[0]].Text.Trim();
                // Unlike S_56, S_70 is required. An empty value gets the empty-cell message, and a
                // non-empty value that fails CheckMaSoThue gets the tax-code message; the two
                // checks cannot both fire.
                if (string.IsNullOrEmpty(cellValueMaSoThueBS))
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, cellMaSoThueBS[1], cellMaSoThueBS[0], batKhaDi, 0);

                    isError = 2;
                }

                if (!string.IsNullOrEmpty(cellValueMaSoThueBS) && !ValidateBase.CheckMaSoThue(cellValueMaSoThueBS))
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, cellMaSoThueBS[1], cellMaSoThueBS[0], maSoThueSai, 0);
                    isError = 2;
                }

                var cellValue_TMGocBoSung = sheetView.Cells[cellTieuMucNhan2[1], cellTieuMucNhan2[0]].Text.Trim();

                if (PeriodInfo.TieuMucHachToanVal == "1")
                {
                    HTKKFile.RemoveValidate(sheetView, cellTieuMucNhan2[1], cellTieuMucNhan2[0], false);
                }
                else
                {
                    HTKKFile.RemoveValidateBackGround(sheetView, cellTieuMucNhan2[1], cellTieuMucNhan2[0]);
                }

                // AB_68 is required in every mode, so after AutoBindData_0 blanks it for an unread
                // "C" declaration, tab 0 stays pink until the cell is filled.
                if (string.IsNullOrEmpty(cellValue_TMGocBoSung))
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, cellTieuMucNhan2[1], cellTieuMucNhan2[0], batKhaDi, 0);
                    isError = 2;
                }
                
                // The level is stored before colouring, so isValidDuLieuTK repaints tab 0 from the
                // same value. A level of 1 can only come from what was already stored.
                levelWarning[0] = isError;
                if (isError == 2) sheetView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (isError == 1) sheetView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else sheetView.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // Swallowed, so the stored level and tab 0 colour stay as they were when a check
                // throws.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
