/*
 * Fills and checks the first sheet of a declaration held in a FarPoint spreadsheet. AutoBindData_0
 * writes the accounting mode into AA_22 and, in mode "1", copies the BP/BQ/BR source values into
 * the entry cells and locks them; in other modes it copies them into AB_68 and S_70. It then
 * reconciles AG_72 with PeriodInfo.TuNgay in both directions and uses that start date to decide
 * whether AW_98 and AW_99 are locked at 0 and whether AW_101 gets 2 or 20. isValidDuLieuTK runs
 * Validate_0, which marks empty or invalid cells pink and stores tab 0's level in the shared
 * levelWarning dictionary, then colours each listed tab.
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
    public class CorporateTaxBinder80
    {
        /// <summary>
        /// Kept as text ids; the two properties re-parse them on every access, while
        /// cellNgayHopDong is parsed once per instance.
        /// </summary>
        string cellId_ct22 = "BH_54";
        string cellId_ct23 = "BH_55";
        private int[] cellNgayHopDong = GeneralFunctions.ArrayCellId("AG_72");
        private int[] CellId_ct22 { get { return GeneralFunctions.ArrayCellId(cellId_ct22); } }
        private int[] CellId_ct23 { get { return GeneralFunctions.ArrayCellId(cellId_ct23); } }
        /// <summary>
        /// Besides filling the sheet, this method can change the caller's PeriodInfo: a non-blank
        /// AG_72 overwrites PeriodInfo.TuNgay. Exceptions are logged and not rethrown, so a failure
        /// part-way keeps the writes already made.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                /*1. Tiêu mục nhận dữ liệu, Tiêu mục kê khai*/
                int[] cellTieuMucNhan = GeneralFunctions.ArrayCellId("AB_39");
                // Id arrays index Cells as [row = id[1], column = id[0]] and are passed + 1 to
                // LockUnLockCol.
                int[] cellTieuMucNhanVal = GeneralFunctions.ArrayCellId("I_51");
                int[] cellTieuMucKeKhai = GeneralFunctions.ArrayCellId("S_53");
                int[] cellTieuMucKeKhaiVal = GeneralFunctions.ArrayCellId("S_56");

                /*Nhận QĐ bổ sung*/
                int[] cellTieuMucNhan2 = GeneralFunctions.ArrayCellId("AB_68");
                int[] cellTieuMucNhanVal2 = GeneralFunctions.ArrayCellId("S_70");

                int[] cellTieuMucHachToanVal = GeneralFunctions.ArrayCellId("BP_51");
                int[] cellTieuMucHachToanVal1 = GeneralFunctions.ArrayCellId("AA_22");

                // The - 1 applied when reading these source columns matches the Cells indexing
                // used for the ids.
                int colTieuMucOriginHT01 = HTKKFile.ColumnLettersToIndex("BP");
                int colTieuMucOriginHT02 = HTKKFile.ColumnLettersToIndex("BQ");
                int colTieuMucOriginHT04 = HTKKFile.ColumnLettersToIndex("BR");

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                
                // Written in every mode. Only the exact text "1" takes the locked copy branch.
                sView.Cells[cellTieuMucHachToanVal1[1], cellTieuMucHachToanVal1[0]].Value = PeriodInfo.TieuMucHachToanVal;
                if (PeriodInfo.TieuMucHachToanVal == "1") // Hach toan theo muc goc
                {
                    // A new "C" declaration not read from a file starts with AB_68 and S_70 blank;
                    // Validate_0 marks both pink until they are entered.
                    if (!ToKhaiInfo.SheetInfos[0].IsReadDataFile && PeriodInfo.LoaiToKhai == "C") // neu khong read file va la to khai bo sung
                    {
                        sView.Cells[cellTieuMucNhan2[1], cellTieuMucNhan2[0]].Value = "";
                        sView.Cells[cellTieuMucNhanVal2[1], cellTieuMucNhanVal2[0]].Value = "";
                    }

                    // Source values are read from the same row: BP feeds AB_39, S_53 and S_56, BQ
                    // feeds I_51, and BR feeds BP_51.
                    sView.Cells[cellTieuMucNhan[1], cellTieuMucNhan[0]].Value = sView.Cells[cellTieuMucNhan[1], colTieuMucOriginHT01 - 1].Value;
                    sView.Cells[cellTieuMucNhanVal[1], cellTieuMucNhanVal[0]].Value = sView.Cells[cellTieuMucNhanVal[1], colTieuMucOriginHT02 - 1].Value;
                    sView.Cells[cellTieuMucHachToanVal[1], cellTieuMucHachToanVal[0]].Value = sView.Cells[cellTieuMucHachToanVal[1], colTieuMucOriginHT04 - 1].Value;

                    sView.Cells[cellTieuMucKeKhai[1], cellTieuMucKeKhai[0]].Value = sView.Cells[cellTieuMucKeKhai[1], colTieuMucOriginHT01 - 1].Value;
                    sView.Cells[cellTieuMucKeKhaiVal[1], cellTieuMucKeKhaiVal[0]].Value = sView.Cells[cellTieuMucKeKhaiVal[1], colTieuMucOriginHT01 - 1].Value;

                    // The four copied cells are locked, and the two supplementary cells below are
                    // opened for entry.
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
                    // Outside mode "1", the BP value on AB_39's row goes to AB_68 and the BP value
                    // on S_56's row goes to S_70, with no lock changes.
                    sView.Cells[cellTieuMucNhan2[1], cellTieuMucNhan2[0]].Value = sView.Cells[cellTieuMucNhan[1], colTieuMucOriginHT01 - 1].Value;
                    sView.Cells[cellTieuMucNhanVal2[1], cellTieuMucNhanVal2[0]].Value = sView.Cells[cellTieuMucKeKhaiVal[1], colTieuMucOriginHT01 - 1].Value;
                }

                // The cutoff is compared below with the start date resolved from AG_72 and TuNgay.
                DateTime ngayResetVatVang = ConvertHelpers.ConvertToDateTime2("15/12/2025", "dd/MM/yyyy");
                DateTime kyKkhai = ConvertHelpers.ConvertToDateTime2(PeriodInfo.kyKKhai, "dd/MM/yyyy");

                var cellInkeghk_bs = GeneralFunctions.ArrayCellId("AW_98");
                var cellInkeghk_ghsbs = GeneralFunctions.ArrayCellId("AW_99");
                var cellXacDinhKyhieuHoso = GeneralFunctions.ArrayCellId("AW_101");
                // AG_72 and PeriodInfo.TuNgay are made to agree: a blank cell takes TuNgay,
                // otherwise TuNgay takes the cell text. This must run before startDate is parsed,
                // because that parse reads TuNgay.
                if (string.IsNullOrEmpty(sView.Cells[cellNgayHopDong[1], cellNgayHopDong[0]].Text))
                    sView.Cells[cellNgayHopDong[1], cellNgayHopDong[0]].Text = PeriodInfo.TuNgay;
                else
                    PeriodInfo.TuNgay = sView.Cells[cellNgayHopDong[1], cellNgayHopDong[0]].Text;

                // For example, if AG_72 holds a day before the cutoff, startDate comes before it,
                // AW_98 and AW_99 keep their state, and AW_101 becomes 20.
                DateTime startDate = ConvertHelpers.ConvertToDateTime2(PeriodInfo.TuNgay, "dd/MM/yyyy");

                // On or after the cutoff, AW_98 and AW_99 are forced to 0 and locked.
                if (startDate >= ngayResetVatVang)
                {
                    sView.Cells[cellInkeghk_bs[1], cellInkeghk_bs[0]].Locked = true;
                    sView.Cells[cellInkeghk_bs[1], cellInkeghk_bs[0]].Value = 0;

                    sView.Cells[cellInkeghk_ghsbs[1], cellInkeghk_ghsbs[0]].Locked = true;
                    sView.Cells[cellInkeghk_ghsbs[1], cellInkeghk_ghsbs[0]].Value = 0;
                    sView.Cells[cellXacDinhKyhieuHoso[1], cellXacDinhKyhieuHoso[0]].Value = 2;
                }

                // AW_101 is rewritten on each run that reaches this line: 2 from the cutoff onward
                // and 20 before it, so an earlier value in the cell is replaced.
                if (startDate >= ngayResetVatVang) sView.Cells[cellXacDinhKyhieuHoso[1], cellXacDinhKyhieuHoso[0]].Value = 2;
                else sView.Cells[cellXacDinhKyhieuHoso[1], cellXacDinhKyhieuHoso[0]].Value = 20;
            }
            catch (Exception ex)
            {
                // Logged only; the caller cannot tell that the bind stopped early.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns true on completion, with results shown through cell and tab colours. Exceptions
        /// are logged and rethrown.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo,
          Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                int key;
                int value;
                // Runs after Validate_0 has written levelWarning[0], so tab 0 is recoloured from
                // that value. For example, {0: 0, 2: 2} makes tab 0 white and tab 2 pink.
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    key = item.Key;
                    value = item.Value;
                    // 2 gives pink. 1 gives yellow only if the tab is currently white, and keeps
                    // any other colour. Any other value makes the tab white.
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
        /// Each checked cell first has earlier marks removed, then empty or invalid ones are marked
        /// pink and the tab 0 level is raised to 2.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            Dictionary<int, int> levelWarning) //1. Kiểm Tra màu lỗi => ko lỗi
        {
            var isError = 0;
            // Starts from the level already stored for tab 0, or 0 if none is stored; the checks
            // below can only set it to 2.
            levelWarning.TryGetValue(0, out isError);
            int[] cellMaSoThuePA = GeneralFunctions.ArrayCellId("S_56");
            int[] cellMaSoThueBS = GeneralFunctions.ArrayCellId("S_70");
            int[] cellTieuMucNhan2 = GeneralFunctions.ArrayCellId("AB_68");
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];
                // Message texts for the pink marks are read from column E of the last sheet: row
                // 21 for empty cells and row 12 for invalid tax codes.
                String batKhaDi = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String maSoThueSai =
                    winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[12, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // Indexes 0 and 1 (S_32, S_36) are handled apart from the rest in mode "1", so the
                // order of this list matters.
                string[] listValidateRequired =
                    ("S_32~S_36~AB_39~I_51~S_53").Split('~');
                /*Kiem tra thong tin chung*/
                if (listValidateRequired.Length > 0)
                {
                    for (int i = 0; i < listValidateRequired.Length; i++)
                    {
                        var cellId = GeneralFunctions.ArrayCellId(listValidateRequired[i]);

                        // Mode "1": S_32 and S_36 use RemoveValidate, and the copied cells AB_39,
                        // I_51 and S_53 use RemoveValidateBackGround. Any other mode: all five use
                        // RemoveValidate.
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
                        // Text is trimmed, so a value of only spaces is treated as missing and
                        // sets the level to 2.
                        var value = sheetView.Cells[cellId[1], cellId[0]].Text.Trim();
                        if (string.IsNullOrEmpty(value))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, cellId[1], cellId[0], batKhaDi, 0);
                            isError = 2;
                        }
                    }
                }

                // The clearing call for S_56 switches on mode "2", while S_70 and AB_68 switch on
                // mode "1".
                if (PeriodInfo.TieuMucHachToanVal == "2")
                {
                    HTKKFile.RemoveValidate(sheetView, cellMaSoThuePA[1], cellMaSoThuePA[0], false);
                }
                else
                {
                    HTKKFile.RemoveValidateBackGround(sheetView, cellMaSoThuePA[1], cellMaSoThuePA[0]);
                }

                var maSoThuePA = sheetView.Cells[cellMaSoThuePA[1], cellMaSoThuePA[0]].Text.Trim();
                // An empty S_56 is accepted; only a non-empty value that fails CheckMaSoThue is
                // flagged with the tax-code message.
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
                // S_70 must be filled: empty gets the empty-cell message, and a non-empty value
                // that fails CheckMaSoThue gets the tax-code message; the two checks cannot both
                // fire.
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

                // AB_68 is required in every mode, including after AutoBindData_0 has blanked it
                // for a new "C" declaration.
                if (string.IsNullOrEmpty(cellValue_TMGocBoSung))
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, cellTieuMucNhan2[1], cellTieuMucNhan2[0], batKhaDi, 0);
                    isError = 2;
                }
                
                // The level is stored before colouring so that isValidDuLieuTK repaints from the
                // same value; 1 can only survive from a value stored before this call.
                levelWarning[0] = isError;
                if (isError == 2) sheetView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (isError == 1) sheetView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else sheetView.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // Swallowed: when a check throws, levelWarning[0] and the tab 0 colour are not
                // updated.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
