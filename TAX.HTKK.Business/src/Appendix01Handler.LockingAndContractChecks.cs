/*
 * Manages the lock state and validation of cells on FarPoint spreadsheet sheets for an appendix.
 * One part works on two checkbox cells, khaiTheoPLuatDanSu and khaiTheoPLuatDanThue. Depending on
 * which is ticked, it copies header fields from _HeaderInfo into one block of cells or another,
 * and checks the choice against the period type and the sheets present. The other part walks
 * contract groups, each a list of 1-based rows whose first entry is the contract row and the rest
 * its period rows, and locks, hides, renames or recomputes cells in them. Errors are shown with
 * HTKKFile.SetNodeBackGroundPink and cleared with HTKKFile.RemoveValidate, and the methods with a
 * try block log caught exceptions under their own name.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using System.Reflection;
using Newtonsoft.Json;

namespace TAX.HTKK.Business
{
    public partial class Appendix01Handler
    {
        /// <summary>
        /// Switches the taxpayer block and the block for the person filing on their behalf. When
        /// khaiTheoPLuatDanSu is ticked, it unlocks M_66, M_68 and the 186–192 cells and fills the
        /// upper header cells from _HeaderInfo. Otherwise it clears and locks those cells. When
        /// isDefault is false, only the 186–194 and M_66/M_68 values are left alone; the header
        /// cells are overwritten or cleared in both branches.
        /// </summary>
        public void LockUnlockTheoLoaiNopThue(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, bool isDefault)
        {
            try
            {
                // Only the first sheet of the spread is touched here.
                SheetView sheetView = winFpSpread.Sheets[0];

                int colD = HTKKFile.ColumnLettersToIndex("L");
                int colH = HTKKFile.ColumnLettersToIndex("AA");
                int colL = HTKKFile.ColumnLettersToIndex("AM");
                int colI = HTKKFile.ColumnLettersToIndex("AC");
                int colJ = HTKKFile.ColumnLettersToIndex("AD");

                // tư cách là cá nhân KD có TNTT
                int[] colE_42_22 = GeneralFunctions.ArrayCellId("F_42");
                // The variable names do not match the cell ids they hold (colE_50_22 holds "H_54",
                // colE_52_22 holds "H_50"), so always go by the id string. Each array is used as
                // [1] = row and [0] = column in Cells[row, col].
                int[] colE_44_22 = GeneralFunctions.ArrayCellId("F_44");
                int[] colE_50_22 = GeneralFunctions.ArrayCellId("H_54");
                int[] colE_52_22 = GeneralFunctions.ArrayCellId("H_50");
                int[] colE_54_22 = GeneralFunctions.ArrayCellId("H_48");
                int[] colE_56_22 = GeneralFunctions.ArrayCellId("E_64");
                int[] colE_58_22 = GeneralFunctions.ArrayCellId("J_64");
                int[] colE_60_22 = GeneralFunctions.ArrayCellId("Q_64");
                int[] colH_66_22 = GeneralFunctions.ArrayCellId("M_66");
                int[] colH_68_22 = GeneralFunctions.ArrayCellId("M_68");

                // ngưởi nộp thuê thay
                int[] colE_186_22 = GeneralFunctions.ArrayCellId("I_186");
                int[] colE_188_22 = GeneralFunctions.ArrayCellId("E_188");
                int[] colE_190_22 = GeneralFunctions.ArrayCellId("E_190");
                int[] colE_192_22 = GeneralFunctions.ArrayCellId("E_192");
                int[] colJ_192_22 = GeneralFunctions.ArrayCellId("J_192");
                int[] colQ_192_22 = GeneralFunctions.ArrayCellId("Q_192");
                int[] colH_194_22 = GeneralFunctions.ArrayCellId("H_194");
                int[] colS_194_22 = GeneralFunctions.ArrayCellId("S_194");

                // Convert.ToBoolean on a null cell Value gives false. A cell text that is not a
                // boolean throws, and the catch below logs it and leaves the cells as far as they
                // were changed.
                bool khaiTheoPLuatDSu = Convert.ToBoolean(sheetView.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value);
                bool khaiTheoPLuatDThue = Convert.ToBoolean(sheetView.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value);

                if (khaiTheoPLuatDSu)
                {
                    sheetView.Cells[colH_66_22[1], colH_66_22[0]].Locked = false;
                    sheetView.Cells[colH_68_22[1], colH_68_22[0]].Locked = false;

                    sheetView.Cells[colE_186_22[1], colE_186_22[0]].Locked = false;
                    sheetView.Cells[colE_188_22[1], colE_188_22[0]].Locked = false;
                    sheetView.Cells[colE_190_22[1], colE_190_22[0]].Locked = false;
                    sheetView.Cells[colE_192_22[1], colE_192_22[0]].Locked = false;
                    sheetView.Cells[colJ_192_22[1], colJ_192_22[0]].Locked = false;
                    sheetView.Cells[colQ_192_22[1], colQ_192_22[0]].Locked = false;

                    // Address, district and province go to three separate cells here, while the
                    // isDefault path of the other branch joins them into one cell.
                    sheetView.Cells[colE_42_22[1], colE_42_22[0]].Value = _HeaderInfo.tenNNT;
                    sheetView.Cells[colE_44_22[1], colE_44_22[0]].Value = _HeaderInfo.mst;
                    sheetView.Cells[colE_50_22[1], colE_50_22[0]].Value = _HeaderInfo.dchiNNT;
                    sheetView.Cells[colE_52_22[1], colE_52_22[0]].Value = _HeaderInfo.tenHuyenNNT;
                    sheetView.Cells[colE_54_22[1], colE_54_22[0]].Value = _HeaderInfo.tenTinhNNT;
                    sheetView.Cells[colE_56_22[1], colE_56_22[0]].Value = _HeaderInfo.dthoaiNNT;
                    sheetView.Cells[colE_58_22[1], colE_58_22[0]].Value = _HeaderInfo.faxNNT;
                    sheetView.Cells[colE_60_22[1], colE_60_22[0]].Value = _HeaderInfo.emailNNT;

                    // Clears the on-behalf block only on a default run, so the user's entries
                    // there survive later calls.
                    if (isDefault)
                    {
                        sheetView.Cells[colE_186_22[1], colE_186_22[0]].Value = "";
                        sheetView.Cells[colE_188_22[1], colE_188_22[0]].Value = "";
                        sheetView.Cells[colE_190_22[1], colE_190_22[0]].Value = "";
                        sheetView.Cells[colE_192_22[1], colE_192_22[0]].Value = "";
                        sheetView.Cells[colJ_192_22[1], colJ_192_22[0]].Value = "";
                        sheetView.Cells[colQ_192_22[1], colQ_192_22[0]].Value = "";
                        sheetView.Cells[colH_194_22[1], colH_194_22[0]].Value = "";
                        sheetView.Cells[colS_194_22[1], colS_194_22[0]].Value = "";
                    }
                }
                else
                {
                    sheetView.Cells[colE_50_22[1], colE_50_22[0]].Value = "";
                    sheetView.Cells[colE_52_22[1], colE_52_22[0]].Value = "";
                    sheetView.Cells[colE_54_22[1], colE_54_22[0]].Value = "";

                    // Locking M_66, M_68 and the 186–192 cells here is the reverse of the unlocks
                    // in the ticked branch. H_194 and S_194 are neither locked nor unlocked by
                    // this method in either branch.
                    sheetView.Cells[colH_66_22[1], colH_66_22[0]].Locked = true;
                    sheetView.Cells[colH_68_22[1], colH_68_22[0]].Locked = true;

                    sheetView.Cells[colE_186_22[1], colE_186_22[0]].Locked = true;
                    sheetView.Cells[colE_188_22[1], colE_188_22[0]].Locked = true;
                    sheetView.Cells[colE_190_22[1], colE_190_22[0]].Locked = true;
                    sheetView.Cells[colE_192_22[1], colE_192_22[0]].Locked = true;
                    sheetView.Cells[colJ_192_22[1], colJ_192_22[0]].Locked = true;
                    sheetView.Cells[colQ_192_22[1], colQ_192_22[0]].Locked = true;

                    sheetView.Cells[colE_42_22[1], colE_42_22[0]].Value = "";
                    sheetView.Cells[colE_44_22[1], colE_44_22[0]].Value = "";
                    sheetView.Cells[colE_50_22[1], colE_50_22[0]].Value = "";
                    sheetView.Cells[colE_52_22[1], colE_52_22[0]].Value = "";
                    sheetView.Cells[colE_54_22[1], colE_54_22[0]].Value = "";
                    sheetView.Cells[colE_56_22[1], colE_56_22[0]].Value = "";
                    sheetView.Cells[colE_58_22[1], colE_58_22[0]].Value = "";
                    sheetView.Cells[colE_60_22[1], colE_60_22[0]].Value = "";

                    if (isDefault)
                    {
                        sheetView.Cells[colH_66_22[1], colH_66_22[0]].Value = "";
                        sheetView.Cells[colH_68_22[1], colH_68_22[0]].Value = "";

                        sheetView.Cells[colE_186_22[1], colE_186_22[0]].Value = _HeaderInfo.tenNNT;
                        sheetView.Cells[colE_188_22[1], colE_188_22[0]].Value = _HeaderInfo.mst;
                        // Joins three header fields with " - ". For example, address "X", district
                        // "Y" and province "Z" give "X - Y - Z".
                        sheetView.Cells[colE_190_22[1], colE_190_22[0]].Value = _HeaderInfo.dchiNNT + " - " + _HeaderInfo.tenHuyenNNT + " - " + _HeaderInfo.tenTinhNNT;
                        sheetView.Cells[colE_192_22[1], colE_192_22[0]].Value = _HeaderInfo.dthoaiNNT;
                        sheetView.Cells[colJ_192_22[1], colJ_192_22[0]].Value = _HeaderInfo.faxNNT;
                        sheetView.Cells[colQ_192_22[1], colQ_192_22[0]].Value = _HeaderInfo.emailNNT;

                        // H_194 and S_194 are emptied on every default run, whichever box is
                        // ticked.
                        sheetView.Cells[colH_194_22[1], colH_194_22[0]].Value = "";
                        sheetView.Cells[colS_194_22[1], colS_194_22[0]].Value = "";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Validates the choice of the two checkboxes and returns false at the first rule that
        /// fails, after marking the relevant checkbox. The order is: a "Q" or "M" period with
        /// khaiTheoPLuatDanSu ticked, neither box ticked, both SheetInfos[1] and SheetInfos[2]
        /// present, khaiTheoPLuatDanSu without SheetInfos[1], and khaiTheoPLuatDanThue without
        /// SheetInfos[2]. For example, with period type "Y", only khaiTheoPLuatDanThue ticked,
        /// SheetInfos[1] null and SheetInfos[2] set, every rule passes and it returns true.
        /// </summary>
        public bool CheckChonLoaiNopThue(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];

                bool khaiTheoPLuatDSu = Convert.ToBoolean(sheetView.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value);
                bool khaiTheoPLuatDThue = Convert.ToBoolean(sheetView.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value);

                // Old marks are removed before any rule runs, so a passing call leaves both
                // checkboxes unmarked and a failing call leaves only the new mark.
                HTKKFile.RemoveValidate(sheetView, khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0], false);
                HTKKFile.RemoveValidate(sheetView, khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0], false);

                string strMsg;

                // kỳ tháng/quý không được khai theo pháp luật dân sự
                if ((PeriodInfo.KieuKy == "Q" || PeriodInfo.KieuKy == "M") && khaiTheoPLuatDSu)
                {
                    strMsg = _xmlMessage.GetMessage("0566");
                    // all = true marks only those checkboxes that are not locked, so a locked box
                    // never gets this message.
                    ThongBaoVeChonHinhThuc(sheetView, strMsg, false, false, true);
                    return false;
                }

                //bắt phải chọn 1 trong 2
                if (!khaiTheoPLuatDThue && !khaiTheoPLuatDSu)
                {
                    strMsg = _xmlMessage.GetMessage("0535");
                    ThongBaoVeChonHinhThuc(sheetView, strMsg, false, false, true);
                    return false;
                }

                // check chọn mã 1 bên sheet 1
                // check chọn mã 2 bên sheet 2

                if (ToKhaiInfo.SheetInfos[1] != null && ToKhaiInfo.SheetInfos[2] != null)
                {
                    strMsg = _xmlMessage.GetMessage("0532");
                    // Both flags are set, so both checkboxes are marked whatever their lock state.
                    ThongBaoVeChonHinhThuc(sheetView, strMsg, true, true, false);
                    return false;
                }

                if (khaiTheoPLuatDSu && ToKhaiInfo.SheetInfos[1] == null)
                {
                    strMsg = _xmlMessage.GetMessage("0558");
                    ThongBaoVeChonHinhThuc(sheetView, strMsg, true, false, false);
                    return false;
                }

                if (khaiTheoPLuatDThue && ToKhaiInfo.SheetInfos[2] == null)
                {
                    strMsg = _xmlMessage.GetMessage("0559");
                    ThongBaoVeChonHinhThuc(sheetView, strMsg, false, true, false);
                    return false;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the contract groups from LayCacHangCungHopDong and looks only at each group's first
        /// row. When that row's code cell equals MA_HOP_DONG and the row directly above holds the
        /// same code, it marks the name cell with duoiHopDongLaKyTinhThue and stops at the first
        /// such hit. The return value is false only when an exception was caught; a mark being set
        /// still returns true.
        /// </summary>
        public bool Check2HopDongKhongDuocLienTiep(SheetView sView, HTKKCMCSheetInfo sInfo, int colCt06, int colCt06aMa, int colCt06aTen, string duoiHopDongLaKyTinhThue, bool tuDongXoaThongBao)
        {
            try
            {
                // lay cac hop dong
                // duyet tung hop dong xem co ky lien tiep hay khong
                var dicHD = LayCacHangCungHopDong(sView, sInfo, colCt06);
                int hang;
                string value, valueTemp;
                foreach (KeyValuePair<string, List<int>> item in dicHD)
                {
                    hang = item.Value[0];
                    // When tuDongXoaThongBao is set, each contract row's old mark is cleared
                    // before the test, so only current hits stay marked.
                    if (tuDongXoaThongBao) HTKKFile.RemoveValidate(sView, hang - 1, colCt06aTen - 1, false);
                    value = sView.Cells[hang - 1, colCt06aMa - 1].Text.Trim();
                    if (value == MA_HOP_DONG) // neu la mã hợp đồng
                    {
                        // hang is 1-based, so hang - 1 is this row's 0-based index and hang - 2 is
                        // the row above it.
                        valueTemp = sView.Cells[hang - 2, colCt06aMa - 1].Text.Trim();
                        if (valueTemp == value)// nếu mà trùng nhau
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, hang - 1, colCt06aTen - 1, duoiHopDongLaKyTinhThue);

                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return false;
            }

            return true;
        }
        /// <summary>
        /// For every group in cacHopDong, it sets the lock state of each period row first and then
        /// of the contract row. The calls on a row run in a fixed order, and a later LockUnLockCols
        /// call on an overlapping column list overrides an earlier one. Reordering them changes
        /// which columns end up hidden or locked. An empty dictionary does nothing.
        /// </summary>
        public void LockUnLockDongHopDongHoacKy(SheetView sView, HTKKCMCSheetInfo sInfo, int colSTT, int colCt06aMa, int colTemDongTuSinh, int colTemVatNam, List<int> colAnKy, List<int> colAnNhungKhongXoaDuLieuKy,
            List<int> colAnNeuTuSinh, List<int> colAnNeuVatNam, List<int> colAnNeuLaHopDong, List<int> colKhongKhoaXoaDataNeuVatNamDongKy, List<int> colKhongAnNeuLaHopDong,
            int colTuNgay, int colDenNgay, List<int> colAnNeuTruocVatNam, int colTongDoanhThuPhatSinhTrongNamTungCN, int colCaNhanThuocDienPhaiNopThue, List<int> colAnKhoaNeuLaDongHD,
            Dictionary<string, List<int>> cacHopDong)
        {
            try
            {
                if (cacHopDong.Count > 0)
                {
                    int hangHD, hangCuaHD;
                    string value, valueTemp1, valueTemp2, tuNgay, denNgay;
                    double temp1;

                    foreach (KeyValuePair<string, List<int>> item in cacHopDong)
                    {
                        // Entry 0 is the contract row; entries 1 onward are its period rows, all
                        // 1-based.
                        hangHD = item.Value[0];// vi tri dong hop dong
                        for (int j = 1; j < item.Value.Count; j++) // duyệt các kỳ của hợp đồng
                        {
                            hangCuaHD = item.Value[j];
                            value = sView.Cells[hangCuaHD - 1, colCt06aMa - 1].Text.Trim();
                            valueTemp1 = sView.Cells[hangCuaHD - 1, colTemDongTuSinh - 1].Text.Trim();
                            valueTemp2 = sView.Cells[hangCuaHD - 1, colTemVatNam - 1].Text.Trim();
                            tuNgay = sView.Cells[hangCuaHD - 1, colTuNgay - 1].Text.Trim();
                            denNgay = sView.Cells[hangCuaHD - 1, colDenNgay - 1].Text.Trim();
                            // A null revenue cell converts to 0, which leaves the cell below
                            // unlocked. A non-numeric value throws, and the catch then skips all
                            // remaining rows and groups.
                            temp1 = Convert.ToDouble(sView.Cells[hangCuaHD - 1, colTongDoanhThuPhatSinhTrongNamTungCN - 1].Value);
                            // Revenue strictly above 100000000 locks the cell. For example,
                            // 150000000 locks it, while exactly 100000000 leaves it unlocked. This
                            // runs for every period row, including rows whose code is MA_HOP_DONG.
                            sView.Cells[hangCuaHD - 1, colCaNhanThuocDienPhaiNopThue - 1].Locked = temp1 > 100000000 ? true : false;
                            if (value != MA_HOP_DONG)
                            {
                                // Period rows start from a baseline where all colAnKy columns get
                                // (true, true). The flag-specific calls below then adjust columns
                                // on top of that baseline.
                                GeneralFunctions.LockUnLockCols(sView, hangCuaHD, colAnKy, true, true);
                                // kiem tra ky Vat Nam
                                GeneralFunctions.LockUnLockCols(sView, hangCuaHD, colAnNeuVatNam, false, false);
                                GeneralFunctions.LockUnLockCols(sView, hangCuaHD, colAnNhungKhongXoaDuLieuKy, true, false);
                                if (valueTemp1 == "1")// ky tu sinh
                                {
                                    GeneralFunctions.LockUnLockCols(sView, hangCuaHD, colAnNeuTuSinh, true, false);
                                }
                                if (valueTemp2 == "1")// ky vat nam
                                {
                                    GeneralFunctions.LockUnLockCols(sView, hangCuaHD, colAnNeuVatNam, true, false);
                                    GeneralFunctions.LockUnLockCols(sView, hangCuaHD, colKhongKhoaXoaDataNeuVatNamDongKy, false, true);
                                }
                                GeneralFunctions.LockUnLockCols(sView, hangCuaHD, colAnNeuLaHopDong, false, false);

                                if (!string.IsNullOrEmpty(tuNgay) && !string.IsNullOrEmpty(denNgay))
                                {
                                    // When element 2 of splitDay differs between the from-date and
                                    // the to-date, colAnNeuTruocVatNam gets (true, false). If
                                    // either date is empty, this step is skipped.
                                    if (splitDay(tuNgay)[2] != splitDay(denNgay)[2])
                                        GeneralFunctions.LockUnLockCols(sView, hangCuaHD, colAnNeuTruocVatNam, true, false);
                                }
                                // Runs for each period row after its own locks are set. It may
                                // overwrite this row's colCaNhanThuocDienPhaiNopThue value from
                                // the ticks in the next two rows.
                                Neu1Trong2DongVatNamTichThiDongTrenAnTheo(sView, colSTT, colTemVatNam, hangCuaHD, colCaNhanThuocDienPhaiNopThue
                                  , colTuNgay, colDenNgay);
                            }
                        }
                        // The contract row is set after all its period rows. colAnKhoaNeuLaDongHD
                        // goes last with (true, true), so those columns end locked even if they
                        // also appear in an earlier list.
                        GeneralFunctions.LockUnLockCols(sView, hangHD, colAnNeuLaHopDong, true, false);
                        GeneralFunctions.LockUnLockCols(sView, hangHD, colKhongAnNeuLaHopDong, false, false);
                        GeneralFunctions.LockUnLockCols(sView, hangHD, colAnKy, false, false);
                        GeneralFunctions.LockUnLockCols(sView, hangHD, colAnNhungKhongXoaDuLieuKy, false, false);
                        GeneralFunctions.LockUnLockCols(sView, hangHD, colAnNeuTuSinh, false, false);
                        GeneralFunctions.LockUnLockCols(sView, hangHD, colAnNeuVatNam, false, false);
                        GeneralFunctions.LockUnLockCols(sView, hangHD, colKhongKhoaXoaDataNeuVatNamDongKy, false, false);
                        GeneralFunctions.LockUnLockCols(sView, hangHD, colAnNeuTruocVatNam, false, false);
                        GeneralFunctions.LockUnLockCols(sView, hangHD, colAnKhoaNeuLaDongHD, true, true);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Marks the two checkboxes with message. An explicit show flag marks a box whatever its
        /// lock state, while all marks a box only if it is unlocked. For example, (false, false,
        /// true) with khaiTheoPLuatDanSu locked and khaiTheoPLuatDanThue unlocked marks only
        /// khaiTheoPLuatDanThue. This method has no try block, so exceptions reach the caller.
        /// </summary>
        public void ThongBaoVeChonHinhThuc(SheetView sView, string message, bool khaiTheoPLuatDanSuShow, bool khaiTheoPLuatDanThueShow, bool all)
        {
            if (khaiTheoPLuatDanSuShow || (all && !sView.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Locked))
                HTKKFile.SetNodeBackGroundPink(sView, khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0], message);
            if (khaiTheoPLuatDanThueShow || (all && !sView.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Locked))
                HTKKFile.SetNodeBackGroundPink(sView, khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0], message);
        }

        /// <summary>
        /// Checks one contract code cell. An empty cell passes. Otherwise the value must split on
        /// "_" into four parts: the first equal to TTinChung.maCQTNoiNop, the second matching
        /// TTinChung.mst, the third a date, and the fourth a nonzero number. Every failure marks
        /// the cell with the message read from cell E_23 and returns false.
        /// </summary>
        public bool CheckSaiCauTrungMaHD(SheetView sView, HTKKCMCTTinChungInfo TTinChung, int colMaHopdong, int rowMaHopDong)
        {
            try
            {
                string value = sView.Cells[rowMaHopDong - 1, colMaHopdong - 1].Text.Trim();
                if (string.IsNullOrEmpty(value))
                    return true;
                // IndexOf must be greater than 0, so a code that starts with "_" fails through the
                // else branch just like a code with no "_" at all.
                if (value.IndexOf("_") > 0)//Kiem tra cấu trúc mã hợp đồng
                {
                    string[] lst = value.Split('_');
                    if (lst.Length != 4)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")));
                        return false;
                    }
                    if (HTKKFormater.isNullString(lst[0]) || (!HTKKFormater.isNullString(lst[0]) && !lst[0].Equals(TTinChung.maCQTNoiNop)))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")));
                        return false;
                    }
                    if (HTKKFormater.isNullString(lst[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")));
                        return false;
                    }
                    // When the part is no longer than the mst, the two must be equal. When it is
                    // longer, it must start with the mst. For example, with a ten-character mst, a
                    // ten-character part must match exactly, and a thirteen-character part must
                    // begin with the mst. A shorter part can never be equal, so it always fails.
                    if ((TTinChung.mst.Length >= lst[1].Length && !lst[1].Equals(TTinChung.mst))
                         || (TTinChung.mst.Length < lst[1].Length && !lst[1].Substring(0, TTinChung.mst.Length).Equals(TTinChung.mst))
                      )
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")));
                        return false;
                    }
                    if (HTKKFormater.isNullString(lst[2]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")));
                        return false;
                    }
                    // The initial DateTime.Now is only a placeholder for the out parameter; the
                    // check depends only on the return value of IsDateTime.
                    DateTime temp = DateTime.Now;
                    // The third part is first reformatted by toDateDDMMYYYY and then must parse as
                    // dd/MM/yyyy.
                    string strDate = HTKKFormater.toDateDDMMYYYY(lst[2], false);
                    if (!HTKKFormater.IsDateTime(strDate, "dd/MM/yyyy", out temp))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")));
                        return false;
                    }
                    // Any fourth part that ConvertToInt turns into 0, such as "0", fails just like
                    // an empty one.
                    if (HTKKFormater.isNullString(lst[3]) || (!HTKKFormater.isNullString(lst[3]) && ConvertHelpers.ConvertToInt(lst[3], 0) == 0))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")));
                        return false;
                    }
                }
                else
                {
                    HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")));
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Copies valueCopy into colCopy of every period row in the group, but only when the
        /// contract row's STT text, cut at the first ".", equals valueHD. For example, "3.0"
        /// becomes "3". Row heights are refreshed after each write. An empty STT returns without
        /// changes, and an empty list throws at hopDong[0], which is then logged.
        /// </summary>
        public void Set1RowHDToAllRowKy(SheetView sView, List<int> hopDong, int colStt, int colCopy, string valueCopy, string valueHD)
        {
            try
            {
                string value = sView.Cells[hopDong[0] - 1, colStt - 1].Text.Trim();
                if (string.IsNullOrEmpty(value)) return;
                if (value.IndexOf(".") >= 0) value = value.Substring(0, value.IndexOf("."));
                if (value == valueHD)
                {
                    for (int j = 1; j < hopDong.Count; j++)
                    {
                        sView.Cells[hopDong[j] - 1, colCopy - 1].Text = valueCopy;
                        GeneralFunctions.SetRowHeight(sView, hopDong[j]);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Handles the last payment row of a contract. When the period's to-date equals the
        /// contract's to-date, the row has both the tu-sinh and vat-nam flags set to "1", and the
        /// next row's vat-nam flag is not "1", it recodes the run of flagged rows upward. The
        /// second loop then always clears the names in that run.
        /// </summary>
        public void ResetDongThanhToanCuoiCung(SheetView sView, int rowKy, int colTenHD, int colMaHD, int colTemVatNam, int colTemTuSinh, int colDenNgay, int rowHD)
        {
            try
            {
                string valueTemp2 = sView.Cells[rowKy - 1, colDenNgay - 1].Text.Trim();// ngay ky
                string valueTemp3 = sView.Cells[rowHD - 1, colDenNgay - 1].Text.Trim();// ngay hop dong
                string valueTemp4 = sView.Cells[rowKy - 1, colTemVatNam - 1].Text.Trim();
                // rowKy is 1-based, so index rowKy reads the row just below it.
                string valueTemp4_5 = sView.Cells[rowKy, colTemVatNam - 1].Text.Trim();
                string valueTemp5 = sView.Cells[rowKy - 1, colTemTuSinh - 1].Text.Trim();
                int rowTemp = 0;
                if (valueTemp2 == valueTemp3 && valueTemp5 == "1" && valueTemp4 == "1" && valueTemp4_5 != "1")// neu la dong thanh toan cuoi ky
                {
                    string maHopDong = sView.Cells[rowKy, colMaHD - 1].Text.Trim();
                    // Recoding is skipped when the row below already holds one of the two payment
                    // codes.
                    if (maHopDong != MA_KY_THANH_TOAN && maHopDong != MA_KY_THANH_TOAN_CUOI_CUNG)// nếu không phải là dòng dưới hoặc cùng mã hợp đồng, thực hiện thay cả vat năm
                    {
                        rowTemp = rowKy;
                        valueTemp4 = sView.Cells[rowTemp - 1, colTemVatNam - 1].Text.Trim();
                        // Walks upward while the vat-nam flag is "1". Each flagged row gets
                        // MA_KY_THANH_TOAN and an empty name, and the first unflagged row above
                        // gets MA_KY_THANH_TOAN_CUOI_CUNG. For example, with flags on rows 11 and
                        // 12 and rowKy 12, rows 12 and 11 are recoded and row 10 gets the final
                        // code.
                        while (valueTemp4 == "1")
                        {
                            sView.Cells[rowTemp - 1, colMaHD - 1].Text = MA_KY_THANH_TOAN;
                            sView.Cells[rowTemp - 1, colTenHD - 1].Text = "";
                            rowTemp--;
                            valueTemp4 = sView.Cells[rowTemp - 1, colTemVatNam - 1].Text.Trim();
                        }
                        // set value mới vào hàng
                        sView.Cells[rowTemp - 1, colMaHD - 1].Text = MA_KY_THANH_TOAN_CUOI_CUNG;
                        // Throws KeyNotFoundException, and the catch logs it, if dicDMHopDongTmp
                        // lacks MA_KY_THANH_TOAN_CUOI_CUNG.
                        sView.Cells[rowTemp - 1, colTenHD - 1].Text = dicDMHopDongTmp[MA_KY_THANH_TOAN_CUOI_CUNG];
                    }
                }
                // reset bỏ text tên cột dưới cùng
                rowTemp = rowKy;
                valueTemp4 = sView.Cells[rowTemp - 1, colTemVatNam - 1].Text.Trim();
                while (valueTemp4 == "1")
                {
                    sView.Cells[rowTemp - 1, colTenHD - 1].Text = "";
                    rowTemp--;
                    valueTemp4 = sView.Cells[rowTemp - 1, colTemVatNam - 1].Text.Trim();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The contract row's checkbox becomes true only when every period row is ticked. For
        /// example, with three periods of which two are ticked it becomes false. A group with only
        /// the contract row gives 0 == 0, so the box is set to true.
        /// </summary>
        public void CheckChiTieu23BoTichDongHD(SheetView sView, List<int> hopDong, int colCaNhanPhaiNopThue)
        {
            try
            {
                if (hopDong.Count == 0) return;
                int hang = hopDong[0];
                int dem = 0;
                for (int j = 1; j < hopDong.Count; j++)
                {
                    int hangHopDong = hopDong[j];
                    bool value = Convert.ToBoolean(sView.Cells[hangHopDong - 1, colCaNhanPhaiNopThue - 1].Value);
                    if (value)
                        dem++;
                }
                if (dem == hopDong.Count - 1)
                    sView.Cells[hang - 1, colCaNhanPhaiNopThue - 1].Value = true;
                else
                {
                    sView.Cells[hang - 1, colCaNhanPhaiNopThue - 1].Value = false;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// row is 1-based. When both dates are present, element 2 of splitDay is equal for them,
        /// the next two rows have the vat-nam flag "1", and all three STT values share the part
        /// before ".", it removes the two following rows. For example, "4.1", "4.2" and "4.3" share
        /// "4". Either date being empty returns without changes.
        /// </summary>
        public void CheckDongConCaNhanPhaiNopThue(SheetView sView, int colSTT, int row, int colVatNam, int colTuNgay, int colDenNgay, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                string valueTuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                string valueDenNgay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                if (string.IsNullOrEmpty(valueTuNgay) || string.IsNullOrEmpty(valueDenNgay)) return;

                string[] temp1 = sView.Cells[row - 1, colSTT - 1].Text.Trim().Split('.');
                string[] temp2 = sView.Cells[row, colSTT - 1].Text.Trim().Split('.');
                string[] temp3 = sView.Cells[row + 1, colSTT - 1].Text.Trim().Split('.');

                string valueVat1 = sView.Cells[row, colVatNam - 1].Text.Trim();
                string valueVat2 = sView.Cells[row + 1, colVatNam - 1].Text.Trim();
                if (!string.IsNullOrEmpty(valueTuNgay) && !string.IsNullOrEmpty(valueDenNgay)
                    && splitDay(valueTuNgay)[2] == splitDay(valueDenNgay)[2] && valueVat1 == "1" && valueVat2 == "1"
                    && temp1[0] == temp2[0] && temp1[0] == temp3[0])
                {
                    // The arguments 0, row and 2 are passed to RemoveDataRows with sInfo; per the
                    // code's note, this deletes the two rows that follow.
                    GeneralFunctions.RemoveDataRows(sView, 0, row, 2, sInfo);// xoa 2 dong sau
                }
            }

            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Uses the same three-row pattern as CheckDongConCaNhanPhaiNopThue, but applies it when
        /// element 2 of splitDay differs between the two dates. Instead of removing the rows, it
        /// sets this row's colCaNhanThuocDienPhaiNopThue to true only when both following rows are
        /// ticked, and to false otherwise.
        /// </summary>
        public void Neu1Trong2DongVatNamTichThiDongTrenAnTheo(SheetView sView, int colSTT, int colTemVatNam, int rowKy, int colCaNhanThuocDienPhaiNopThue
            , int colTuNgay, int colDenNgay)
        {
            try
            {
                // rowKy is 1-based, so indexes rowKy - 1, rowKy and rowKy + 1 are this row and the
                // two below it. Only the part of STT before the first "." is compared.
                string[] temp1 = sView.Cells[rowKy - 1, colSTT - 1].Text.Trim().Split('.');
                string[] temp2 = sView.Cells[rowKy, colSTT - 1].Text.Trim().Split('.');
                string[] temp3 = sView.Cells[rowKy + 1, colSTT - 1].Text.Trim().Split('.');

                string valueVat1 = sView.Cells[rowKy, colTemVatNam - 1].Text.Trim();
                string valueVat2 = sView.Cells[rowKy + 1, colTemVatNam - 1].Text.Trim();
                string valueTuNgay = sView.Cells[rowKy - 1, colTuNgay - 1].Text.Trim();
                string valueDenNgay = sView.Cells[rowKy - 1, colDenNgay - 1].Text.Trim();
                if (!string.IsNullOrEmpty(valueTuNgay) && !string.IsNullOrEmpty(valueDenNgay)
                    && splitDay(valueTuNgay)[2] != splitDay(valueDenNgay)[2] && valueVat1 == "1" && valueVat2 == "1"
                    && temp1[0] == temp2[0] && temp1[0] == temp3[0])
                {
                    if (Convert.ToBoolean(sView.Cells[rowKy, colCaNhanThuocDienPhaiNopThue - 1].Value)
                        && Convert.ToBoolean(sView.Cells[rowKy + 1, colCaNhanThuocDienPhaiNopThue - 1].Value))// ca 2 dong sau co tick thi tich dong tren
                        sView.Cells[rowKy - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = true;
                    else
                        sView.Cells[rowKy - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = false;
                }
            }

            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
    }

}
