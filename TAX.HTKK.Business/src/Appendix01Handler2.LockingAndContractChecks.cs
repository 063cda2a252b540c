/*
 * Manages the taxpayer header cells and the contract and payment-period rows of a FarPoint
 * spreadsheet appendix. It locks, fills or blanks header cells from two filing-type tick boxes,
 * checks those boxes against the period type and the sheets present, checks the
 * underscore-separated contract code, and keeps the period rows of each contract in step with
 * their contract row. Contract groups come as a dictionary of 1-based row lists. The first entry
 * of each list is used as the contract row and the rest as its period rows, so every cell access
 * in those methods subtracts 1 from both row and column. Errors are shown by colouring a cell pink
 * with a message. Every method except ThongBaoVeChonHinhThuc catches exceptions and logs them
 * under its own name, and the bool methods then return false.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class Appendix01Handler2
    {
        /// <summary>
        /// Sets up the header block from the first tick box on sheet 0. When it is ticked, the
        /// cells from M_66 to Q_192 are unlocked and the taxpayer details from _HeaderInfo go into
        /// the F_42 to Q_64 cells. When it is not ticked, those cells are locked and the details
        /// are blanked. isDefault also resets the second block of cells, which the ticked case
        /// blanks and the unticked case fills from the same header.
        /// </summary>
        public void LockUnlockTheoLoaiNopThue(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, bool isDefault)
        {
            try
            {
                // Only the first sheet of the control is touched, and every cell id below is
                // resolved against it.
                SheetView sheetView = winFpSpread.Sheets[0];
                int colDCKDKTT = HTKKFile.ColumnLettersToIndex("L");
                int colDThoaiKDKTT = HTKKFile.ColumnLettersToIndex("AA");
                int colEmailKDKTT = HTKKFile.ColumnLettersToIndex("AM");
                int colFax = HTKKFile.ColumnLettersToIndex("AC");
                int colTen = HTKKFile.ColumnLettersToIndex("AD");
                // Each id is used as a pair: element 1 is passed as the row index and element 0 as
                // the column index of the FarPoint Cells[row, column] indexer.
                int[] F_42 = GeneralFunctions.ArrayCellId("F_42");
                int[] F_44 = GeneralFunctions.ArrayCellId("F_44");
                int[] H_54 = GeneralFunctions.ArrayCellId("H_54");
                int[] H_50 = GeneralFunctions.ArrayCellId("H_50");
                int[] H_48 = GeneralFunctions.ArrayCellId("H_48");
                int[] E_64 = GeneralFunctions.ArrayCellId("E_64");
                int[] J_64 = GeneralFunctions.ArrayCellId("J_64");
                int[] Q_64 = GeneralFunctions.ArrayCellId("Q_64");
                int[] M_66 = GeneralFunctions.ArrayCellId("M_66");
                int[] M_68 = GeneralFunctions.ArrayCellId("M_68");
                int[] I_186 = GeneralFunctions.ArrayCellId("I_186");
                int[] E_188 = GeneralFunctions.ArrayCellId("E_188");
                int[] E_190 = GeneralFunctions.ArrayCellId("E_190");
                int[] E_192 = GeneralFunctions.ArrayCellId("E_192");
                int[] J_192 = GeneralFunctions.ArrayCellId("J_192");
                int[] Q_192 = GeneralFunctions.ArrayCellId("Q_192");
                int[] H_194 = GeneralFunctions.ArrayCellId("H_194");
                int[] S_194 = GeneralFunctions.ArrayCellId("S_194");
                // Convert.ToBoolean turns a null cell value into false, so an untouched tick box
                // counts as unticked.
                bool khaiTheoPLuatDanSuVal = Convert.ToBoolean(sheetView.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value);
                bool khaiTheoPLuatDanThueVal = Convert.ToBoolean(sheetView.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value);

                // Only the first tick box decides the branch; nothing below reads the second box's
                // value.
                if (khaiTheoPLuatDanSuVal)
                {
                    sheetView.Cells[M_66[1], M_66[0]].Locked = false;
                    sheetView.Cells[M_68[1], M_68[0]].Locked = false;
                    sheetView.Cells[I_186[1], I_186[0]].Locked = false;
                    sheetView.Cells[E_188[1], E_188[0]].Locked = false;
                    sheetView.Cells[E_190[1], E_190[0]].Locked = false;
                    sheetView.Cells[E_192[1], E_192[0]].Locked = false;
                    sheetView.Cells[J_192[1], J_192[0]].Locked = false;
                    sheetView.Cells[Q_192[1], Q_192[0]].Locked = false;

                    // These header values are written each time the method runs in this branch,
                    // not only when isDefault is set, so any edits the user made to these cells
                    // are overwritten.
                    sheetView.Cells[F_42[1], F_42[0]].Value = _HeaderInfo.tenNNT;// Tên
                    sheetView.Cells[F_44[1], F_44[0]].Value = _HeaderInfo.mst;// Mã số thuế
                    sheetView.Cells[H_54[1], H_54[0]].Value = _HeaderInfo.dchiNNT;// Địa chỉ
                    sheetView.Cells[H_50[1], H_50[0]].Value = _HeaderInfo.tenHuyenNNT;//Huyện
                    sheetView.Cells[H_48[1], H_48[0]].Value = _HeaderInfo.tenTinhNNT; //Tỉnh
                    sheetView.Cells[E_64[1], E_64[0]].Value = _HeaderInfo.dthoaiNNT; // Điện thoại
                    sheetView.Cells[J_64[1], J_64[0]].Value = _HeaderInfo.faxNNT;//Fax

                    sheetView.Cells[Q_64[1], Q_64[0]].Value = _HeaderInfo.emailNNT; //Email
                    // With isDefault, the second block of cells (I_186 to S_194) is emptied,
                    // because in this branch the details live in the upper cells.
                    if (isDefault)
                    {
                        sheetView.Cells[I_186[1], I_186[0]].Value = "";
                        sheetView.Cells[E_188[1], E_188[0]].Value = "";
                        sheetView.Cells[E_190[1], E_190[0]].Value = "";
                        sheetView.Cells[E_192[1], E_192[0]].Value = "";
                        sheetView.Cells[J_192[1], J_192[0]].Value = "";
                        sheetView.Cells[Q_192[1], Q_192[0]].Value = "";
                        sheetView.Cells[H_194[1], H_194[0]].Value = "";
                        sheetView.Cells[S_194[1], S_194[0]].Value = "";
                    }
                }
                else
                {
                    // The address, district and province cells are blanked here and again a few
                    // lines below, so they end up empty either way.
                    sheetView.Cells[H_54[1], H_54[0]].Value = "";
                    sheetView.Cells[H_50[1], H_50[0]].Value = "";
                    sheetView.Cells[H_48[1], H_48[0]].Value = "";
                    // Locking comes before the value writes, and the values are still written
                    // because Locked only limits what the user can edit.
                    sheetView.Cells[M_66[1], M_66[0]].Locked = true;
                    sheetView.Cells[M_68[1], M_68[0]].Locked = true;
                    sheetView.Cells[I_186[1], I_186[0]].Locked = true;
                    sheetView.Cells[E_188[1], E_188[0]].Locked = true;
                    sheetView.Cells[E_190[1], E_190[0]].Locked = true;
                    sheetView.Cells[E_192[1], E_192[0]].Locked = true;
                    sheetView.Cells[J_192[1], J_192[0]].Locked = true;
                    sheetView.Cells[Q_192[1], Q_192[0]].Locked = true;
                    sheetView.Cells[F_42[1], F_42[0]].Value = "";// Tên
                    sheetView.Cells[F_44[1], F_44[0]].Value = "";// Mã số thuế
                    sheetView.Cells[H_54[1], H_54[0]].Value = "";// Địa chỉ
                    sheetView.Cells[H_50[1], H_50[0]].Value = "";//Huyện
                    sheetView.Cells[H_48[1], H_48[0]].Value = ""; //Tỉnh
                    sheetView.Cells[E_64[1], E_64[0]].Value = ""; // Điện thoại
                    sheetView.Cells[J_64[1], J_64[0]].Value = "";//Fax

                    sheetView.Cells[Q_64[1], Q_64[0]].Value = ""; //Email
                    // With isDefault in this branch, the details move down: M_66 and M_68 are
                    // cleared, the I_186 to Q_192 cells get the header values, and H_194 and S_194
                    // are blanked.
                    if (isDefault)
                    {
                        sheetView.Cells[M_66[1], M_66[0]].Value = "";
                        sheetView.Cells[M_68[1], M_68[0]].Value = "";
                        sheetView.Cells[I_186[1], I_186[0]].Value = _HeaderInfo.tenNNT;
                        sheetView.Cells[E_188[1], E_188[0]].Value = _HeaderInfo.mst;
                        // The three address parts are joined with " - "; for example, address "12
                        // A", district "B" and province "C" give "12 A - B - C".
                        sheetView.Cells[E_190[1], E_190[0]].Value = _HeaderInfo.dchiNNT + " - " + _HeaderInfo.tenHuyenNNT + " - " + _HeaderInfo.tenTinhNNT;
                        sheetView.Cells[E_192[1], E_192[0]].Value = _HeaderInfo.dthoaiNNT;
                        sheetView.Cells[J_192[1], J_192[0]].Value = _HeaderInfo.faxNNT;
                        sheetView.Cells[Q_192[1], Q_192[0]].Value = _HeaderInfo.emailNNT;
                        sheetView.Cells[H_194[1], H_194[0]].Value = "";
                        sheetView.Cells[S_194[1], S_194[0]].Value = "";
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is only logged, so cells changed before the failure keep their new
                // state.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks the two filing-type tick boxes and returns true only when the choice fits the
        /// period and the sheets that exist. The checks run in a fixed order and only the first
        /// failure is reported. The message text comes from _xmlMessage, and ThongBaoVeChonHinhThuc
        /// marks the boxes.
        /// </summary>
        public bool CheckChonLoaiNopThue(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];
                bool khaiTheoPLuatDanSuBool = Convert.ToBoolean(sheetView.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value);
                bool khaiTheoPLuatDanThueBool = Convert.ToBoolean(sheetView.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value);

                // Old marks on both boxes are cleared first, so a choice that now passes leaves no
                // stale pink cell behind.
                HTKKFile.RemoveValidate(sheetView, khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0], false);
                HTKKFile.RemoveValidate(sheetView, khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0], false);

                string messageError;
                // A period type of "Q" or "M" cannot be combined with the first box. This check
                // comes before the others, so it wins even when the sheets would also fail.
                if ((PeriodInfo.KieuKy == "Q" || PeriodInfo.KieuKy == "M") && khaiTheoPLuatDanSuBool == true)
                {
                    messageError = _xmlMessage.GetMessage("0566");
                    ThongBaoVeChonHinhThuc(sheetView, messageError, false, false, true);
                    return false;
                }
                // Neither box ticked gives message 0535, and every box that is still unlocked is
                // marked.
                if (!khaiTheoPLuatDanThueBool && !khaiTheoPLuatDanSuBool)
                {
                    messageError = _xmlMessage.GetMessage("0535");
                    ThongBaoVeChonHinhThuc(sheetView, messageError, false, false, true);
                    return false;
                }
                // When SheetInfos[1] and SheetInfos[2] both exist, the check fails whatever the
                // boxes say. As a result, ticking both boxes always fails: with both sheets
                // present it gives 0532, with [1] missing it gives 0558, and otherwise [2] is
                // missing and it gives 0559.
                if (ToKhaiInfo.SheetInfos[1] != null && ToKhaiInfo.SheetInfos[2] != null)
                {
                    messageError = _xmlMessage.GetMessage("0532");
                    ThongBaoVeChonHinhThuc(sheetView, messageError, true, true, false);
                    return false;
                }
                // The first box needs SheetInfos[1] and the second needs SheetInfos[2]. Each
                // failure marks only the box concerned.
                if (khaiTheoPLuatDanSuBool)
                {
                    if (ToKhaiInfo.SheetInfos[1] == null)
                    {
                        messageError = _xmlMessage.GetMessage("0558");
                        ThongBaoVeChonHinhThuc(sheetView, messageError, true, false, false);
                        return false;
                    }
                }
                if (khaiTheoPLuatDanThueBool)
                {
                    if (ToKhaiInfo.SheetInfos[2] == null)
                    {
                        messageError = _xmlMessage.GetMessage("0559");
                        ThongBaoVeChonHinhThuc(sheetView, messageError, false, true, false);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // An exception during the checks counts as a failed choice, not as a pass.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Finds a contract row whose row directly above also carries the contract code, which
        /// means two contract rows sit next to each other. It marks the first such row pink with
        /// duoiHopDongLaKyTinhThue.
        /// </summary>
        public bool Check2HopDongKhongDuocLienTiep(SheetView sView, HTKKCMCSheetInfo sInfo, int colCt06, int colCt06aMa, int colCt06aTen, string duoiHopDongLaKyTinhThue, bool tuDongXoaThongBao)
        {
            try
            {
                // The groups come from LayCacHangCungHopDong for colCt06, and only the first row
                // of each group is looked at.
                Dictionary<string, List<int>> cacHopDong = LayCacHangCungHopDong(sView, sInfo, colCt06);
                int row;
                string dataCt06aMa;
                foreach (KeyValuePair<string, List<int>> item in cacHopDong)
                {
                    row = item.Value[0];
                    // When tuDongXoaThongBao is set, the old mark on each group's name cell is
                    // cleared before the check, so a pair that has since been fixed loses its
                    // highlight.
                    if (tuDongXoaThongBao)
                        HTKKFile.RemoveValidate(sView, row - 1, colCt06aTen - 1, false);
                    dataCt06aMa = sView.Cells[row - 1, colCt06aMa - 1].Text.Trim();
                    if (dataCt06aMa == MA_HOP_DONG)
                    {
                        // Although the variable name says "after", index row - 2 is the row above:
                        // for row 15 the code cell read is Cells[14, …] and this one is Cells[13,
                        // …], that is, row 14.
                        string dataRowAfterCt06aMa = sView.Cells[row - 2, colCt06aMa - 1].Text.Trim();
                        if (dataRowAfterCt06aMa == dataCt06aMa)
                        {
                            // The mark goes on the name column of the lower row, and the loop
                            // stops, so at most one pair is marked per call.
                            HTKKFile.SetNodeBackGroundPink(sView, row - 1, colCt06aTen - 1, duoiHopDongLaKyTinhThue, 0);
                            break;//Nếu sai rồi thì dừng lại làm gì nữa
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            // true means only that the scan ran without an exception; a pair that was found is
            // shown by the pink cell, not by the result.
            return true;
        }

        /// <summary>
        /// Sets the lock and clear state of each contract group's rows through
        /// GeneralFunctions.LockUnLockCols, using the column lists given for each case. Period rows
        /// get the period lists, adjusted by their generated and straddling-year flag cells and by
        /// their dates. The contract row then has every period list reset and its own lists
        /// applied. Groups are processed in dictionary order.
        /// </summary>
        public void LockUnLockDongHopDongHoacKy(SheetView sView, HTKKCMCSheetInfo sInfo, int colSTT, int colCt06aMa, int colTemDongTuSinh,
            int colTemVatNam, List<int> colAnKy, List<int> colAnNhungKhongXoaDuLieuKy,
            List<int> colAnNeuTuSinh, List<int> colAnNeuVatNam, List<int> colAnNeuLaHopDong, List<int> colKhongKhoaXoaDataNeuVatNamDongKy,
            List<int> colKhongAnNeuLaHopDong, int colTuNgay, int colDenNgay, List<int> colAnNeuTruocVatNam, int colTongDoanhThuPhatSinhTrongNamTungCN,
            int colCaNhanThuocDienPhaiNopThue, List<int> colAnKhoaNeuLaDongHD, Dictionary<string, List<int>> cacHopDong)
        {
            try
            {
                // An empty dictionary leaves the sheet untouched.
                if (cacHopDong.Count > 0)
                {
                    int rowHopDong, rowHopDongYThanhToanCuoiCung;
                    string dataCt06aMa, dataColTemTuSinh, dataColTemVatNam, dataColTuNgay, dataColDenNgay;
                    double dataColTongDoanhThuPhatSinhTrongNamTungCN;
                    foreach (KeyValuePair<string, List<int>> item in cacHopDong)
                    {
                        rowHopDong = item.Value[0];
                        // Index 0 is the contract row, so this loop visits only the period rows.
                        for (int i = 1; i < item.Value.Count; i++)
                        {
                            rowHopDongYThanhToanCuoiCung = item.Value[i];
                            dataCt06aMa = sView.Cells[rowHopDongYThanhToanCuoiCung - 1, colCt06aMa - 1].Text.Trim();
                            dataColTemTuSinh = sView.Cells[rowHopDongYThanhToanCuoiCung - 1, colTemDongTuSinh - 1].Text.Trim();
                            dataColTemVatNam = sView.Cells[rowHopDongYThanhToanCuoiCung - 1, colTemVatNam - 1].Text.Trim();
                            dataColTuNgay = sView.Cells[rowHopDongYThanhToanCuoiCung - 1, colTuNgay - 1].Text.Trim();
                            dataColDenNgay = sView.Cells[rowHopDongYThanhToanCuoiCung - 1, colDenNgay - 1].Text.Trim();
                            dataColTongDoanhThuPhatSinhTrongNamTungCN = Convert.ToDouble(sView.Cells[rowHopDongYThanhToanCuoiCung - 1, colTongDoanhThuPhatSinhTrongNamTungCN - 1].Value);
                            // The liability tick cell is locked only when the row's revenue is
                            // above 100,000,000. Exactly 100,000,000 stays editable, while
                            // 100,000,001 locks it. This runs for every period row, including rows
                            // whose code equals MA_HOP_DONG.
                            sView.Cells[rowHopDongYThanhToanCuoiCung - 1, colCaNhanThuocDienPhaiNopThue - 1].Locked = dataColTongDoanhThuPhatSinhTrongNamTungCN > 100000000;

                            if (dataCt06aMa != MA_HOP_DONG)//Nếu dòng rowHopDongYThanhToanCuoiCung là kỳ thì ẩn xoá cả dòng
                            {
                                // Each list is first given its default state for a period row, and
                                // the flag-dependent calls come after it. The order matters: a
                                // later call overrides an earlier one for the same columns, so a
                                // row whose flag was removed goes back to the default.
                                GeneralFunctions.LockUnLockCols(sView, rowHopDongYThanhToanCuoiCung, colAnKy, true, true);
                                // colAnNeuVatNam is reset to false, false here and set again only
                                // when the straddling flag below is "1".
                                GeneralFunctions.LockUnLockCols(sView, rowHopDongYThanhToanCuoiCung, colAnNeuVatNam, false, false);
                                GeneralFunctions.LockUnLockCols(sView, rowHopDongYThanhToanCuoiCung, colAnNhungKhongXoaDuLieuKy, true, false);
                                if (dataColTemTuSinh == "1")
                                {
                                    GeneralFunctions.LockUnLockCols(sView, rowHopDongYThanhToanCuoiCung, colAnNeuTuSinh, true, false);
                                }
                                if (dataColTemVatNam == "1")
                                {
                                    GeneralFunctions.LockUnLockCols(sView, rowHopDongYThanhToanCuoiCung, colAnNeuVatNam, true, false);
                                    GeneralFunctions.LockUnLockCols(sView, rowHopDongYThanhToanCuoiCung, colKhongKhoaXoaDataNeuVatNamDongKy, false, true);
                                }
                                GeneralFunctions.LockUnLockCols(sView, rowHopDongYThanhToanCuoiCung, colAnNeuLaHopDong, false, false);
                                // When both dates are filled and their third parts from splitDay
                                // differ, colAnNeuTruocVatNam is applied with true, false. An
                                // empty date skips this, so an incomplete row keeps the earlier
                                // settings.
                                if (!string.IsNullOrEmpty(dataColTuNgay) && !string.IsNullOrEmpty(dataColDenNgay) && splitDay(dataColTuNgay)[2] != splitDay(dataColDenNgay)[2])
                                    GeneralFunctions.LockUnLockCols(sView, rowHopDongYThanhToanCuoiCung, colAnNeuTruocVatNam, true, false);
                                // Once the row's own columns are set, its liability tick is
                                // matched to the two rows below it.
                                Neu1Trong2DongVatNamTichThiDongTrenAnTheo(sView, colSTT, colTemVatNam, rowHopDongYThanhToanCuoiCung, colCaNhanThuocDienPhaiNopThue, colTuNgay, colDenNgay);
                            }
                        }
                        // The contract row is handled after all its period rows. It gets true for
                        // colAnNeuLaHopDong and colAnKhoaNeuLaDongHD and false, false for every
                        // list used on period rows, so changes made to its cells during the loop
                        // do not remain.
                        GeneralFunctions.LockUnLockCols(sView, rowHopDong, colAnNeuLaHopDong, true, false);
                        GeneralFunctions.LockUnLockCols(sView, rowHopDong, colKhongAnNeuLaHopDong, false, false);
                        GeneralFunctions.LockUnLockCols(sView, rowHopDong, colAnKy, false, false);
                        GeneralFunctions.LockUnLockCols(sView, rowHopDong, colAnNhungKhongXoaDuLieuKy, false, false);
                        GeneralFunctions.LockUnLockCols(sView, rowHopDong, colAnNeuTuSinh, false, false);
                        GeneralFunctions.LockUnLockCols(sView, rowHopDong, colAnNeuVatNam, false, false);
                        GeneralFunctions.LockUnLockCols(sView, rowHopDong, colKhongKhoaXoaDataNeuVatNamDongKy, false, false);
                        GeneralFunctions.LockUnLockCols(sView, rowHopDong, colAnNeuTruocVatNam, false, false);
                        GeneralFunctions.LockUnLockCols(sView, rowHopDong, colAnKhoaNeuLaDongHD, true, true);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Marks one or both filing-type tick boxes pink with the message. A box whose own flag is
        /// set is marked even if it is locked. When only all is set, a box is marked only while it
        /// is unlocked.
        /// </summary>
        public void ThongBaoVeChonHinhThuc(SheetView sView, string message, bool khaiTheoPLuatDanSuShow, bool khaiTheoPLuatDanThueShow, bool all)
        {
            if (khaiTheoPLuatDanSuShow || (all && !sView.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Locked))
                HTKKFile.SetNodeBackGroundPink(sView, khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0], message, 0);
            if (khaiTheoPLuatDanThueShow || (all && !sView.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Locked))
                HTKKFile.SetNodeBackGroundPink(sView, khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0], message, 0);
        }

        /// <summary>
        /// Checks the contract code in one cell. An empty cell counts as valid. Otherwise the code
        /// must have four parts separated by "_", in the form A_B_C_D, and each rule checked below
        /// must pass. Every failure marks the cell with the message taken from the E_23 cell and
        /// returns false.
        /// </summary>
        public bool CheckSaiCauTrungMaHD(SheetView sView, HTKKCMCTTinChungInfo TTinChung, int colMaHopdong, int rowMaHopDong)
        {
            try
            {
                string maHopDong = sView.Cells[rowMaHopDong - 1, colMaHopdong - 1].Text.Trim();
                // An empty code passes, so this check never forces the user to enter a code.
                if (string.IsNullOrEmpty(maHopDong)) return true;
                // The underscore must appear after position 0. A code that starts with "_" has
                // IndexOf 0 and goes to the else branch, which fails.
                if (maHopDong.IndexOf("_") > 0)
                {
                    string[] arr = maHopDong.Split('_');
                    // Exactly four parts are needed, so "A_B_C" and "A_B_C_D_E" both fail, and so
                    // does any code with an empty part at the end, such as "A_B_C_".
                    if (arr.Length != 4)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                        return false;
                    }

                    //check Cơ quan thuế bằng hoặc NULL
                    if (HTKKFormater.isNullString(arr[0]) ||
                        (!HTKKFormater.isNullString(arr[0]) && !arr[0].Equals(TTinChung.maCQTNoiNop)))
                    {
                        // Reached when the first part is null by isNullString or is not equal to
                        // TTinChung.maCQTNoiNop. The comparison is case-sensitive.
                        HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                        return false;
                    }

                    //MST
                    if (HTKKFormater.isNullString(arr[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                        return false;
                    }


                    // If the tax code in TTinChung.mst is at least as long as the second part, the
                    // two must be equal. If the second part is longer, it only has to start with
                    // mst. For example, with mst "0101234567", "0101234567-001" passes, "01012"
                    // fails, and "0101234568" fails.
                    if ((TTinChung.mst.Length >= arr[1].Length && !arr[1].Equals(TTinChung.mst))
                          ||
                         (TTinChung.mst.Length < arr[1].Length && !arr[1].Substring(0, TTinChung.mst.Length).Equals(TTinChung.mst))
                        )
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                        return false;
                    }

                    if (HTKKFormater.isNullString(arr[2]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                        return false;
                    }

                    //Check ngày hợp lệ
                    DateTime tmpNgayThangNam = DateTime.Now;
                    // The third part is reformatted by toDateDDMMYYYY and must then parse as
                    // dd/MM/yyyy. The parsed date is not used after the check.
                    string tmpNgayThangNamCheck = HTKKFormater.toDateDDMMYYYY(arr[2], false);
                    if (!HTKKFormater.IsDateTime(tmpNgayThangNamCheck, "dd/MM/yyyy", out tmpNgayThangNam))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                        return false;
                    }

                    // The last part fails when it is null by isNullString or converts to 0, so
                    // "A_B_C_0" fails.
                    if (HTKKFormater.isNullString(arr[3]) || (!HTKKFormater.isNullString(arr[3]) && ConvertHelpers.ConvertToInt(arr[3], 0) == 0))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                        return false;
                    }

                }
                else
                {
                    // A non-empty code without an underscore after the first character fails.
                    HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Copies valueCopy into column colCopy of every period row in the group, but only when the
        /// whole-number part of the contract row's sequence number equals valueHD. Each row height
        /// is then adjusted to fit the new text.
        /// </summary>
        public void Set1RowHDToAllRowKy(SheetView sView, List<int> hopDong, int colStt, int colCopy, string valueCopy, string valueHD)
        {
            try
            {
                string dataStt = sView.Cells[hopDong[0] - 1, colStt - 1].Text.Trim();
                // A contract row with no sequence number stops the copy.
                if (string.IsNullOrEmpty(dataStt)) return;
                // Anything from the first dot on is removed, so "3.1" becomes "3" and is compared
                // with valueHD as text.
                if (dataStt.IndexOf(".") >= 0)
                    dataStt = dataStt.Substring(0, dataStt.IndexOf("."));
                if (dataStt == valueHD)
                {
                    // Index 0 is the contract row itself, so it keeps its value and only the
                    // following rows receive valueCopy.
                    for (int i = 1; i < hopDong.Count; i++)
                    {
                        sView.Cells[hopDong[i] - 1, colCopy - 1].Text = valueCopy;
                        GeneralFunctions.SetRowHeight(sView, hopDong[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Re-labels a run of generated straddling-year rows that ends at rowKy and shares the
        /// contract's end date. Each row in the run becomes a payment period and the row above the
        /// run becomes the final payment. The contract name is then blanked on the run ending at
        /// rowKy. rowKy and rowHD are 1-based.
        /// </summary>
        public void ResetDongThanhToanCuoiCung(SheetView sView, int rowKy, int colTenHD, int colMaHD, int colTemVatNam, int colTemTuSinh, int colDenNgay, int rowHD)
        {
            try
            {
                string dataColDenNgay = sView.Cells[rowKy - 1, colDenNgay - 1].Text.Trim();
                string dataColDenNgayHD = sView.Cells[rowHD - 1, colDenNgay - 1].Text.Trim();

                string dataColTemVatNam = sView.Cells[rowKy - 1, colTemVatNam - 1].Text.Trim();
                // rowKy used directly as a 0-based index is the row below, so this reads the flag
                // of the next row.
                string dataColTemVatNamNext = sView.Cells[rowKy, colTemVatNam - 1].Text.Trim();
                string dataColTemTuSinh = sView.Cells[rowKy - 1, colTemTuSinh - 1].Text.Trim();
                int tmpRowKy = 0;//Vị trí dòng tìm thấy
                // The relabel runs only when rowKy is the last flagged row of its run, that is,
                // the row below is not "1". rowKy must also be generated and have the same end
                // date as the contract row. For example, rowKy 10 flagged with row 11 unflagged
                // qualifies, but if row 11 is also flagged, the later row of the run is the one to
                // handle it.
                if (dataColDenNgay == dataColDenNgayHD && dataColTemTuSinh == "1" && dataColTemVatNam == "1" && dataColTemVatNamNext != "1")
                {
                    string dataColMaHD = sView.Cells[rowKy, colMaHD - 1].Text.Trim();
                    // If the row below already carries either payment code, the relabel is skipped
                    // so those codes are left as they are.
                    if (dataColMaHD != MA_KY_THANH_TOAN && dataColMaHD != MA_KY_THANH_TOAN_CUOI_CUNG)
                    {
                        tmpRowKy = rowKy;
                        dataColTemVatNam = sView.Cells[tmpRowKy - 1, colTemVatNam - 1].Text.Trim();
                        // This walks upward while the flag column is "1", turning each row into a
                        // payment period and blanking its name. For example, if rowKy is 10 and
                        // rows 10 and 9 are flagged, the walk stops at row 8. The final-payment
                        // code is then written to that row 8.
                        while (dataColTemVatNam == "1")
                        {
                            sView.Cells[tmpRowKy - 1, colMaHD - 1].Text = MA_KY_THANH_TOAN;
                            sView.Cells[tmpRowKy - 1, colTenHD - 1].Text = "";//Nó quy định luôn mã HD =02 là ký thanh toán nên nếu có bao nhiêu đã người dùng gõ vào thì cũng xoá
                            tmpRowKy--;
                            dataColTemVatNam = sView.Cells[tmpRowKy - 1, colTemVatNam - 1].Text.Trim();
                        }
                        sView.Cells[tmpRowKy - 1, colMaHD - 1].Text = MA_KY_THANH_TOAN_CUOI_CUNG;
                        // The name for the final payment code comes from dicDMHopDongTmp. If that
                        // key is missing, the lookup throws and the exception is logged.
                        sView.Cells[tmpRowKy - 1, colTenHD - 1].Text = dicDMHopDongTmp[MA_KY_THANH_TOAN_CUOI_CUNG];
                    }
                }
                //Xoá tên hợp đồng ở tất cả các dòng trong 1 chu kỳ kể cả dòng đang thao tác
                tmpRowKy = rowKy;
                // This walk runs in every case, even when the relabel above was skipped. It blanks
                // names from rowKy upward until the first unflagged row, which keeps its name.
                dataColTemVatNam = sView.Cells[tmpRowKy - 1, colTemVatNam - 1].Text.Trim();
                while (dataColTemVatNam == "1")
                {
                    sView.Cells[tmpRowKy - 1, colTenHD - 1].Text = "";
                    tmpRowKy--;
                    dataColTemVatNam = sView.Cells[tmpRowKy - 1, colTemVatNam - 1].Text.Trim();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Ticks the contract row's liability cell only when every one of its period rows is
        /// ticked, and unticks it otherwise.
        /// </summary>
        public void CheckChiTieu23BoTichDongHD(SheetView sView, List<int> hopDong, int colCaNhanPhaiNopThue)
        {
            try
            {
                // An empty list has no contract row, so nothing is changed.
                if (hopDong.Count == 0) return;
                int rowHD = hopDong[0];
                int numAll = 0;
                for (int i = 1; i < hopDong.Count; i++)
                {
                    int rowTmp = hopDong[i];
                    bool isCheck = Convert.ToBoolean(sView.Cells[rowTmp - 1, colCaNhanPhaiNopThue - 1].Value);
                    if (isCheck)
                        numAll++;
                }
                // Three period rows with two ticked give numAll 2, which is not 3, so the contract
                // row is unticked. A group with only the contract row gives 0 == 0, so it is
                // ticked.
                if (numAll == hopDong.Count - 1)
                    sView.Cells[rowHD - 1, colCaNhanPhaiNopThue - 1].Value = true;
                else
                {
                    sView.Cells[rowHD - 1, colCaNhanPhaiNopThue - 1].Value = false;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Removes rows once a period no longer needs splitting. The check passes when the row's
        /// two dates share the same third part from splitDay, the next two rows are both
        /// straddling-year rows, and all three rows have the same leading sequence number.
        /// RemoveDataRows is then called with row and a count of 2.
        /// </summary>
        public void CheckDongConCaNhanPhaiNopThue(SheetView sView, int colSTT, int row, int colVatNam, int colTuNgay, int colDenNgay, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                string dataCol22 = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                string dataCol23 = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                // Without both dates the years cannot be compared, so the sheet is left as it is.
                if (string.IsNullOrEmpty(dataCol22) || string.IsNullOrEmpty(dataCol23)) return;
                // Despite the "RowUp" name, this reads row itself; the names "Row" and "RowDown"
                // below refer to row + 1 and row + 2.
                string dataCol01RowUp = sView.Cells[row - 1, colSTT - 1].Text.Trim();
                string[] arrDataCol01RowUp = dataCol01RowUp.Split('.');
                string dataCol01Row = sView.Cells[row - 1 + 1, colSTT - 1].Text.Trim();
                string[] arrDataCol01Row = dataCol01Row.Split('.');
                string dataCol01RowDown = sView.Cells[row - 1 + 2, colSTT - 1].Text.Trim();
                string[] arrDataCol01RowDown = dataCol01RowDown.Split('.');
                string dataCol20Row = sView.Cells[row - 1 + 1, colVatNam - 1].Text.Trim();
                string dataCol20RowDown = sView.Cells[row - 1 + 2, colVatNam - 1].Text.Trim();
                // Sequence numbers are compared only up to their first dot: "4", "4.1" and "4.2"
                // all give "4" and match, while "5.1" does not match "4".
                if (!string.IsNullOrEmpty(dataCol22) && !string.IsNullOrEmpty(dataCol23) && splitDay(dataCol22)[2] == splitDay(dataCol23)[2]
                    && dataCol20Row == "1" && dataCol20RowDown == "1"
                    && arrDataCol01RowUp[0] == arrDataCol01Row[0] && arrDataCol01RowUp[0] == arrDataCol01RowDown[0]
                    )
                {
                    //thì xoá dòng hiện tại và dòng dưới đi
                    GeneralFunctions.RemoveDataRows(sView, 0, row, 2, sInfo);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// When rowKy's dates straddle a boundary, meaning their third parts from splitDay differ,
        /// this sets rowKy's liability tick from the two rows below it. Those two rows must be
        /// straddling-year rows with the same leading sequence number. The tick is true only when
        /// both of those rows are ticked. It is called for each period row by
        /// LockUnLockDongHopDongHoacKy.
        /// </summary>
        public void Neu1Trong2DongVatNamTichThiDongTrenAnTheo(SheetView sView, int colSTT, int colTemVatNam, int rowKy, int colCaNhanThuocDienPhaiNopThue, int colTuNgay, int colDenNgay)
        {
            try
            {
                // As in CheckDongConCaNhanPhaiNopThue, "RowUp" is rowKy itself, and the other two
                // values come from the two rows below it.
                string dataCol01RowUp = sView.Cells[rowKy - 1, colSTT - 1].Text.Trim();
                string[] arrDataCol01RowUp = dataCol01RowUp.Split('.');
                string dataCol01Row = sView.Cells[rowKy + 1 - 1, colSTT - 1].Text.Trim();
                string[] arrDataCol01Row = dataCol01Row.Split('.');
                string dataCol01RowDown = sView.Cells[rowKy + 2 - 1, colSTT - 1].Text.Trim();
                string[] arrDataCol01RowDown = dataCol01RowDown.Split('.');
                string dataCol20Row = sView.Cells[rowKy + 1 - 1, colTemVatNam - 1].Text.Trim();
                string dataCol20RowDown = sView.Cells[rowKy + 2 - 1, colTemVatNam - 1].Text.Trim();
                string dataCol22, dataCol23;
                dataCol22 = sView.Cells[rowKy - 1, colTuNgay - 1].Text.Trim();
                dataCol23 = sView.Cells[rowKy - 1, colDenNgay - 1].Text.Trim();
                // This is the opposite date test to CheckDongConCaNhanPhaiNopThue: the third parts
                // must differ here, while that method requires them to match before it removes
                // rows.
                if (!string.IsNullOrEmpty(dataCol22) && !string.IsNullOrEmpty(dataCol23) && splitDay(dataCol22)[2] != splitDay(dataCol23)[2] && dataCol20Row == "1" && dataCol20RowDown == "1" &&
                    arrDataCol01RowUp[0] == arrDataCol01Row[0] && arrDataCol01RowUp[0] == arrDataCol01RowDown[0])
                {
                    // Convert.ToBoolean treats a null cell as false, so a blank tick in either
                    // lower row unticks rowKy. Only when both lower rows are ticked does rowKy get
                    // ticked.
                    if (Convert.ToBoolean(sView.Cells[rowKy + 1 - 1, colCaNhanThuocDienPhaiNopThue - 1].Value)
                        && Convert.ToBoolean(sView.Cells[rowKy + 2 - 1, colCaNhanThuocDienPhaiNopThue - 1].Value)
                        )//Nếu 2 dòng tích thì dòng trên cũng tích
                    {
                        sView.Cells[rowKy - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = true;
                    }
                    else
                    {
                        sView.Cells[rowKy - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = false;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
