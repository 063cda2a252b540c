/*
 * Manages the first sheet of a FarPoint spreadsheet for a contract-based declaration. It switches
 * a block of declarant cells between editable-and-blank and locked-and-prefilled from
 * `_HeaderInfo`, based on two checkbox cells, and validates that checkbox choice and the structure
 * of contract codes. It also keeps each contract row in step with its period rows. Contract groups
 * are lists of 1-based row numbers: the first entry is the contract row and the rest are its
 * period rows, and methods subtract 1 from rows and columns when indexing cells. Errors are shown
 * by painting a cell pink with a message and cleared with `HTKKFile.RemoveValidate`, and every
 * method except `ThongBaoVeChonHinhThuc` catches and logs exceptions under its own name.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class ContractSheetHandler
    {
        /// <summary>
        /// Sets the locks and values of two cell blocks from the state of the civil-law checkbox:
        /// the taxpayer header cells and a second block of declarant cells. When `isDefault` is
        /// true it also resets the second block's contents, so callers pass true only when existing
        /// entries there should be overwritten.
        /// </summary>
        public void LockUnlockTheoLoaiNopThue(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, bool isDefault)
        {
            try
            {
                // Only the first sheet is touched; every cell position below is applied to it.
                SheetView sView = winFpSpread.Sheets[0];
                int colSTTHopDong = HTKKFile.ColumnLettersToIndex("L");
                int colSTTKy = HTKKFile.ColumnLettersToIndex("AA");
                int colHoTenMST = HTKKFile.ColumnLettersToIndex("AM");
                int colChuKyTen = HTKKFile.ColumnLettersToIndex("AC");
                int colChuKyChucVu = HTKKFile.ColumnLettersToIndex("AD");
                // Each `ArrayCellId` result is read as [1] = row and [0] = column, matching how
                // the checkbox fields are indexed further down.
                int[] TEN = GeneralFunctions.ArrayCellId("F_42");
                int[] MST = GeneralFunctions.ArrayCellId("F_44");
                int[] DIACHI = GeneralFunctions.ArrayCellId("H_54");
                int[] HUYEN = GeneralFunctions.ArrayCellId("H_50");
                int[] TINH = GeneralFunctions.ArrayCellId("H_48");
                int[] DTNHA = GeneralFunctions.ArrayCellId("E_64");
                int[] FAX = GeneralFunctions.ArrayCellId("J_64");
                int[] EMAIL = GeneralFunctions.ArrayCellId("Q_64");
                int[] CTENDL = GeneralFunctions.ArrayCellId("M_66");
                int[] CMSTDL = GeneralFunctions.ArrayCellId("M_68");
                int[] CTEN = GeneralFunctions.ArrayCellId("I_186");
                int[] CMST = GeneralFunctions.ArrayCellId("E_188");
                int[] CDIACHI = GeneralFunctions.ArrayCellId("E_190");
                int[] CDTHOAI = GeneralFunctions.ArrayCellId("E_192");
                int[] CSFAX = GeneralFunctions.ArrayCellId("J_192");
                int[] CEMAIL = GeneralFunctions.ArrayCellId("Q_192");
                int[] CTENDLY = GeneralFunctions.ArrayCellId("H_194");
                int[] CCHUCDANH = GeneralFunctions.ArrayCellId("S_194");

                // `Convert.ToBoolean` returns false for a null cell value, so an untouched
                // checkbox counts as unchecked; only the civil-law box chooses the branch below.
                bool khaiTheoPLuatDanSuCheck = Convert.ToBoolean(sView.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value);
                bool khaiTheoPLuatDanThueCheck = Convert.ToBoolean(sView.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value);
                // Civil-law branch: the second block becomes editable and the header cells are
                // refilled from `_HeaderInfo`, overwriting anything typed there.
                if (khaiTheoPLuatDanSuCheck)
                {
                    sView.Cells[CTENDL[1], CTENDL[0]].Locked = false;
                    sView.Cells[CMSTDL[1], CMSTDL[0]].Locked = false;
                    sView.Cells[CTEN[1], CTEN[0]].Locked = false;
                    sView.Cells[CMST[1], CMST[0]].Locked = false;
                    sView.Cells[CDIACHI[1], CDIACHI[0]].Locked = false;
                    sView.Cells[CDTHOAI[1], CDTHOAI[0]].Locked = false;
                    sView.Cells[CSFAX[1], CSFAX[0]].Locked = false;
                    sView.Cells[CEMAIL[1], CEMAIL[0]].Locked = false;

                    sView.Cells[TEN[1], TEN[0]].Value = _HeaderInfo.tenNNT;
                    sView.Cells[MST[1], MST[0]].Value = _HeaderInfo.mst;
                    sView.Cells[DIACHI[1], DIACHI[0]].Value = _HeaderInfo.dchiNNT;
                    sView.Cells[HUYEN[1], HUYEN[0]].Value = _HeaderInfo.tenHuyenNNT;
                    sView.Cells[TINH[1], TINH[0]].Value = _HeaderInfo.tenTinhNNT;
                    sView.Cells[DTNHA[1], DTNHA[0]].Value = _HeaderInfo.dthoaiNNT;
                    sView.Cells[FAX[1], FAX[0]].Value = _HeaderInfo.faxNNT;
                    sView.Cells[EMAIL[1], EMAIL[0]].Value = _HeaderInfo.emailNNT;

                    // With `isDefault`, the second block starts empty so the user fills it in by
                    // hand.
                    if (isDefault)
                    {
                        sView.Cells[CTEN[1], CTEN[0]].Value = "";
                        sView.Cells[CMST[1], CMST[0]].Value = "";
                        sView.Cells[CDIACHI[1], CDIACHI[0]].Value = "";
                        sView.Cells[CDTHOAI[1], CDTHOAI[0]].Value = "";
                        sView.Cells[CSFAX[1], CSFAX[0]].Value = "";
                        sView.Cells[CEMAIL[1], CEMAIL[0]].Value = "";
                        sView.Cells[CTENDLY[1], CTENDLY[0]].Value = "";
                        sView.Cells[CCHUCDANH[1], CCHUCDANH[0]].Value = "";
                    }
                }
                else
                {
                    // Other branch: the header cells are blanked and the second block is locked,
                    // so its content comes only from the defaults below or earlier values.
                    sView.Cells[DIACHI[1], DIACHI[0]].Value = "";
                    sView.Cells[HUYEN[1], HUYEN[0]].Value = "";
                    sView.Cells[TINH[1], TINH[0]].Value = "";
                    sView.Cells[CTENDL[1], CTENDL[0]].Locked = true;
                    sView.Cells[CMSTDL[1], CMSTDL[0]].Locked = true;
                    sView.Cells[CTEN[1], CTEN[0]].Locked = true;
                    sView.Cells[CMST[1], CMST[0]].Locked = true;
                    sView.Cells[CDIACHI[1], CDIACHI[0]].Locked = true;
                    sView.Cells[CDTHOAI[1], CDTHOAI[0]].Locked = true;
                    sView.Cells[CSFAX[1], CSFAX[0]].Locked = true;
                    sView.Cells[CEMAIL[1], CEMAIL[0]].Locked = true;

                    sView.Cells[TEN[1], TEN[0]].Value = "";
                    sView.Cells[MST[1], MST[0]].Value = "";
                    sView.Cells[DIACHI[1], DIACHI[0]].Value = "";
                    sView.Cells[HUYEN[1], HUYEN[0]].Value = "";
                    sView.Cells[TINH[1], TINH[0]].Value = "";
                    sView.Cells[DTNHA[1], DTNHA[0]].Value = "";
                    sView.Cells[FAX[1], FAX[0]].Value = "";
                    sView.Cells[EMAIL[1], EMAIL[0]].Value = "";

                    // Default fill copies the taxpayer's header data into the locked second block
                    // and clears the two agent cells.
                    if (isDefault)
                    {
                        sView.Cells[CTENDL[1], CTENDL[0]].Value = "";
                        sView.Cells[CMSTDL[1], CMSTDL[0]].Value = "";
                        sView.Cells[CTEN[1], CTEN[0]].Value = _HeaderInfo.tenNNT;
                        sView.Cells[CMST[1], CMST[0]].Value = _HeaderInfo.mst;
                        // Address, district and province are joined with " - ", e.g. "12 Main St",
                        // "District 1", "Province X" gives "12 Main St - District 1 - Province X".
                        sView.Cells[CDIACHI[1], CDIACHI[0]].Value = _HeaderInfo.dchiNNT + " - "+ _HeaderInfo.tenHuyenNNT + " - " +_HeaderInfo.tenTinhNNT;
                        sView.Cells[CDTHOAI[1], CDTHOAI[0]].Value = _HeaderInfo.dthoaiNNT;
                        sView.Cells[CSFAX[1], CSFAX[0]].Value = _HeaderInfo.faxNNT;
                        sView.Cells[CEMAIL[1], CEMAIL[0]].Value = _HeaderInfo.emailNNT;
                        sView.Cells[CTENDLY[1], CTENDLY[0]].Value = "";
                        sView.Cells[CCHUCDANH[1], CCHUCDANH[0]].Value = "";
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception stops the method part-way; cells already changed keep their new
                // locks and values.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Validates the tax-type checkbox choice against the period type and which sub-sheets
        /// exist. It returns false at the first failed rule, marking at most one message, and
        /// returns true only when every rule passes. An exception also yields false.
        /// </summary>
        public bool CheckChonLoaiNopThue(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                bool khaiTheoPLuatDanSuCheck = Convert.ToBoolean(sView.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value);
                bool khaiTheoPLuatDanThueCheck = Convert.ToBoolean(sView.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value);

                // Old marks on both checkboxes are cleared first, so a now-valid choice no longer
                // shows a stale pink error.
                HTKKFile.RemoveValidate(sView, khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0], false);
                HTKKFile.RemoveValidate(sView, khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0], false);

                string message;
                // Civil-law declaration is rejected for quarterly ("Q") or monthly ("M") periods;
                // `all` = true marks whichever of the two boxes is still unlocked.
                if (((PeriodInfo.KieuKy == "Q") || (PeriodInfo.KieuKy == "M")) && khaiTheoPLuatDanSuCheck)
                {
                    message = _xmlMessage.GetMessage("0566");
                    ThongBaoVeChonHinhThuc(sView, message, false, false, true);
                    return false;
                }
                // At least one of the two boxes must be ticked.
                if (khaiTheoPLuatDanSuCheck == false && khaiTheoPLuatDanThueCheck == false)
                {
                    message = _xmlMessage.GetMessage("0535");
                    ThongBaoVeChonHinhThuc(sView, message, false, false, true);
                    return false;
                }
                // `SheetInfos` entries 1 and 2 existing together is an error on its own, whichever
                // boxes are ticked.
                if (ToKhaiInfo.SheetInfos[1] != null && ToKhaiInfo.SheetInfos[2] != null)
                {
                    message = _xmlMessage.GetMessage("0532");
                    ThongBaoVeChonHinhThuc(sView, message, true, true, false);
                    return false;
                }
                else
                {
                    // Each ticked box needs its matching sub-sheet: entry 1 for civil law, entry 2
                    // for tax law; only the offending box is marked.
                    if (khaiTheoPLuatDanSuCheck && ToKhaiInfo.SheetInfos[1] == null)
                    {
                        message = _xmlMessage.GetMessage("0558");
                        ThongBaoVeChonHinhThuc(sView, message, true, false, false);
                        return false;
                    }
                    if (khaiTheoPLuatDanThueCheck && ToKhaiInfo.SheetInfos[2] == null)
                    {
                        message = _xmlMessage.GetMessage("0559");
                        ThongBaoVeChonHinhThuc(sView, message, false, true, false);
                        return false;
                    }
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Flags a contract row whose code equals `MA_HOP_DONG` when the row directly above it has
        /// the same code, i.e. two contract rows in a row. It marks only the first such case, then
        /// stops. The result reports only whether an exception happened, not whether a mark was
        /// set.
        /// </summary>
        public bool Check2HopDongKhongDuocLienTiep(SheetView sView, HTKKCMCSheetInfo sInfo, int colCt06, int colCt06aMa, int colCt06aTen, string duoiHopDongLaKyTinhThue, bool tuDongXoaThongBao)
        {
            try
            {
                // Each dictionary value lists the contract row first, followed by its period rows.
                Dictionary<string, List<int>> cacHopDong = LayCacHangCungHopDong(sView, sInfo, colCt06);
                foreach (KeyValuePair<string, List<int>> hd in cacHopDong)
                {
                    int rowHD = hd.Value[0];
                    // With `tuDongXoaThongBao`, the previous mark on the contract's name cell is
                    // cleared before that contract is rechecked; contracts after a `break` are
                    // neither cleared nor checked.
                    if (tuDongXoaThongBao) HTKKFile.RemoveValidate(sView, rowHD - 1, colCt06aTen - 1, false);
                    string maHDHienTai = sView.Cells[rowHD - 1, colCt06aMa - 1].Text.Trim();
                    if (maHDHienTai == MA_HOP_DONG)
                    {
                        // `rowHD - 2` is the 0-based index of the 1-based row just above the
                        // contract row.
                        string maHDTruoc = sView.Cells[rowHD - 2, colCt06aMa - 1].Text.Trim();
                        if(maHDTruoc == maHDHienTai)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowHD - 1, colCt06aTen - 1, duoiHopDongLaKyTinhThue);
                            // Only the first adjacent pair gets a message; the loop ends here.
                            break;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Applies the lock and hide settings of every column group to each contract's period rows
        /// and then to the contract row itself, using the groups in `cacHopDong`. Rows whose code
        /// is `MA_HOP_DONG` are skipped in the period loop. Order matters: later calls on the same
        /// row and columns override earlier ones.
        /// </summary>
        public void LockUnLockDongHopDongHoacKy(SheetView sView, HTKKCMCSheetInfo sInfo, int colSTT, int colCt06aMa, int colTemDongTuSinh, int colTemVatNam, List<int> colAnKy, List<int> colAnNhungKhongXoaDuLieuKy, List<int> colAnNeuTuSinh, List<int> colAnNeuVatNam, List<int> colAnNeuLaHopDong, List<int> colKhongKhoaXoaDataNeuVatNamDongKy, List<int> colKhongAnNeuLaHopDong, int colTuNgay, int colDenNgay, List<int> colAnNeuTruocVatNam, int colTongDoanhThuPhatSinhTrongNamTungCN, int colCaNhanThuocDienPhaiNopThue, List<int> colAnKhoaNeuLaDongHD, Dictionary<string, List<int>> cacHopDong)
        {
            try
            {
                if (cacHopDong.Count > 0)
                {
                    foreach (KeyValuePair<string, List<int>> a in cacHopDong)
                    {
                        int rowHD = a.Value[0];
                        // Index 0 is the contract row, so the period rows start at 1.
                        for (int i = 1; i < a.Value.Count; i++)
                        {
                            int rowKy = a.Value[i];
                            string maHDDongKy = sView.Cells[rowKy - 1, colCt06aMa - 1].Text.Trim();
                            string dongTuSinh = sView.Cells[rowKy - 1, colTemDongTuSinh - 1].Text.Trim();
                            string dongVatNam = sView.Cells[rowKy - 1, colTemVatNam - 1].Text.Trim();
                            string tuNgay = sView.Cells[rowKy - 1, colTuNgay - 1].Text.Trim();
                            string denNgay = sView.Cells[rowKy - 1, colDenNgay - 1].Text.Trim();
                            // A null cell converts to 0; non-numeric text throws, which is caught
                            // below and leaves the remaining rows unprocessed.
                            double tongDoanhThu = Convert.ToDouble(sView.Cells[rowKy - 1, colTongDoanhThuPhatSinhTrongNamTungCN - 1].Value);
                            // Revenue above 100,000,000 locks the "must pay tax" cell, e.g.
                            // 150,000,000 locks it while exactly 100,000,000 leaves it editable.
                            sView.Cells[rowKy - 1, colCaNhanThuocDienPhaiNopThue - 1].Locked = tongDoanhThu > 100000000 ? true : false;
                            if (maHDDongKy != MA_HOP_DONG)
                            {
                                GeneralFunctions.LockUnLockCols(sView, rowKy, colAnKy, true, true);
                                // `colAnNeuVatNam` is set to (false, false) for every period row
                                // first, so rows without the flag get that setting; flagged rows
                                // are set again just below.
                                GeneralFunctions.LockUnLockCols(sView, rowKy, colAnNeuVatNam, false, false);
                                GeneralFunctions.LockUnLockCols(sView, rowKy, colAnNhungKhongXoaDuLieuKy, true, false);
                                if (dongTuSinh == "1")
                                {
                                    GeneralFunctions.LockUnLockCols(sView, rowKy, colAnNeuTuSinh, true, false);
                                }
                                if (dongVatNam == "1")
                                {
                                    GeneralFunctions.LockUnLockCols(sView, rowKy, colAnNeuVatNam, true, false);
                                    // For flagged rows, `colKhongKhoaXoaDataNeuVatNamDongKy` is
                                    // applied after `colAnNeuVatNam` so its (false, true) setting
                                    // is the last one for those columns.
                                    GeneralFunctions.LockUnLockCols(sView, rowKy, colKhongKhoaXoaDataNeuVatNamDongKy, false, true);
                                }
                                GeneralFunctions.LockUnLockCols(sView, rowKy, colAnNeuLaHopDong, false, false);
                                // Applies only when both dates are filled and the third element
                                // returned by `splitDay` differs between them.
                                if (!string.IsNullOrEmpty(tuNgay) && !string.IsNullOrEmpty(denNgay) && splitDay(tuNgay)[2] != splitDay(denNgay)[2])
                                    GeneralFunctions.LockUnLockCols(sView, rowKy, colAnNeuTruocVatNam, true, false);
                                // Runs per period row after its own settings, so the tax checkbox
                                // it may set reflects the two rows below.
                                Neu1Trong2DongVatNamTichThiDongTrenAnTheo(sView, colSTT, colTemVatNam, rowKy, colCaNhanThuocDienPhaiNopThue, colTuNgay, colDenNgay);
                            }
                        }
                        // The contract row is handled after all its period rows; most groups are
                        // reset to (false, false) and two groups get true settings.
                        GeneralFunctions.LockUnLockCols(sView, rowHD, colAnNeuLaHopDong, true, false);
                        GeneralFunctions.LockUnLockCols(sView, rowHD, colKhongAnNeuLaHopDong, false, false);
                        GeneralFunctions.LockUnLockCols(sView, rowHD, colAnKy, false, false);
                        GeneralFunctions.LockUnLockCols(sView, rowHD, colAnNhungKhongXoaDuLieuKy, false, false);
                        GeneralFunctions.LockUnLockCols(sView, rowHD, colAnNeuTuSinh, false, false);
                        GeneralFunctions.LockUnLockCols(sView, rowHD, colAnNeuVatNam, false, false);
                        GeneralFunctions.LockUnLockCols(sView, rowHD, colKhongKhoaXoaDataNeuVatNamDongKy, false, false);
                        GeneralFunctions.LockUnLockCols(sView, rowHD, colAnNeuTruocVatNam, false, false);
                        GeneralFunctions.LockUnLockCols(sView, rowHD, colAnKhoaNeuLaDongHD, true, true);
                    }
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Marks one or both tax-type checkboxes with `message`. An explicit flag always marks its
        /// box. `all` marks a box only while it is unlocked, so a box the sheet has locked is never
        /// flagged through `all`.
        /// </summary>
        public void ThongBaoVeChonHinhThuc(SheetView sView, string message, bool khaiTheoPLuatDanSuShow, bool khaiTheoPLuatDanThueShow, bool all)
        {
            if (khaiTheoPLuatDanSuShow || (all && !sView.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Locked))
                HTKKFile.SetNodeBackGroundPink(sView, khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0], message);
            if (khaiTheoPLuatDanThueShow || (all && !sView.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Locked))
                HTKKFile.SetNodeBackGroundPink(sView, khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0], message);
        }

        /// <summary>
        /// Checks that the contract code in one cell has four underscore-separated parts, in order:
        /// tax office code, tax ID, date and a number. It returns true for an empty cell or a valid
        /// code. On any failure it marks the cell with the message taken from cell E_23 and returns
        /// false.
        /// </summary>
        public bool CheckSaiCauTrungMaHD(SheetView sView, HTKKCMCTTinChungInfo TTinChung ,int colMaHopdong, int rowMaHopDong)
        {
            try
            {
                string maHD = sView.Cells[rowMaHopDong - 1, colMaHopdong - 1].Text.Trim();
                // An empty code is accepted here; other checks decide whether it is required.
                if (string.IsNullOrEmpty(maHD)) return true;
                else
                {
                    // `IndexOf` > 0 also rejects a code that starts with "_".
                    if (maHD.IndexOf("_") > 0)
                    {
                        string[] arrMaHD = maHD.Split('_');
                        // Exactly four parts are required; "a_b_c" or "a_b_c_d_e" fails.
                        if (arrMaHD.Length != 4)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")));
                            return false;
                        }
                        //Ma co quan thu
                        if (HTKKFormater.isNullString(arrMaHD[0]) || (!HTKKFormater.isNullString(arrMaHD[0]) && !arrMaHD[0].Equals(TTinChung.maCQTNoiNop)))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")));
                            return false;
                        }
                        //MST
                        if (HTKKFormater.isNullString(arrMaHD[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")));
                            return false;
                        }
                        else
                        {
                            // The tax ID part must equal `TTinChung.mst` when not longer than it,
                            // and must start with it when longer. For example, with mst
                            // "0101234567", "0101234567-001" passes, while "01012" and
                            // "0109999999" fail.
                            if((TTinChung.mst.Length >= arrMaHD[1].Length && !arrMaHD[1].Equals(TTinChung.mst)) || (TTinChung.mst.Length < arrMaHD[1].Length && !arrMaHD[1].Substring(0,TTinChung.mst.Length).Equals(TTinChung.mst)))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")));
                                return false;
                            }
                        }
                        if (HTKKFormater.isNullString(arrMaHD[2]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")));
                            return false;
                        }
                        else
                        {
                            DateTime dateTime = DateTime.Now;

                            // Part 2 is reformatted by `toDateDDMMYYYY` and must then parse as
                            // dd/MM/yyyy.
                            string date = HTKKFormater.toDateDDMMYYYY(arrMaHD[2], false);
                            if (!HTKKFormater.IsDateTime(date, "dd/MM/yyyy", out dateTime))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")));
                                return false;
                            }
                        }
                        // Part 3 fails when empty or when `ConvertToInt` with default 0 yields 0,
                        // e.g. "0".
                        if (HTKKFormater.isNullString(arrMaHD[3]) || (!HTKKFormater.isNullString(arrMaHD[3]) &&  ConvertHelpers.ConvertToInt(arrMaHD[3], 0) == 0) )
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

                }
                return true;
            }
            catch (Exception exception)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
                return false;
            }
        }

        /// <summary>
        /// When the sequence number of the contract row, cut at its first ".", equals `valueHD`,
        /// writes `valueCopy` into column `colCopy` of every period row and refits each row's
        /// height. An empty sequence number does nothing.
        /// </summary>
        public void Set1RowHDToAllRowKy(SheetView sView, List<int> hopDong ,int colStt, int colCopy,  string valueCopy, string valueHD)
        {
            try
            {
                string stt = sView.Cells[hopDong[0] - 1, colStt - 1].Text.Trim();
                if (string.IsNullOrEmpty(stt)) return;
                // Example: "3.0" becomes "3" before the comparison with `valueHD`.
                if (stt.IndexOf(".") >= 0) stt = stt.Substring(0, stt.IndexOf("."));
                if (stt == valueHD)
                {
                    for (int i = 1; i < hopDong.Count; i++)
                    {
                        sView.Cells[hopDong[i] - 1, colCopy - 1].Text = valueCopy;
                        GeneralFunctions.SetRowHeight(sView, hopDong[i]);
                    }
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Reassigns payment-period codes around a period row whose to-date matches the contract's
        /// to-date. This applies when both temp flags on that row are "1", the row below has no
        /// `colTemVatNam` flag, and the row below is not already a payment period. The rows above
        /// can then be relabelled so the right one becomes the final payment period. In every case
        /// the name cells of flagged rows are cleared afterwards.
        /// </summary>
        public void ResetDongThanhToanCuoiCung(SheetView sView, int rowKy, int colTenHD, int colMaHD, int colTemVatNam, int colTemTuSinh, int colDenNgay, int rowHD)
        {
            try
            {
                // `rowKy` is 1-based: `rowKy - 1` is this row, `rowKy` the row below, `rowKy - 2`
                // one row above and `rowKy - 3` two rows above. For example, with `rowKy` = 20 the
                // rows read are 19, 20 and 21, and row 18 is relabelled.
                string denNgay = sView.Cells[rowKy - 1, colDenNgay - 1].Text.Trim();
                string denNgayHD = sView.Cells[rowHD - 1, colDenNgay - 1].Text.Trim();
                string tick2_3Row = sView.Cells[rowKy - 1, colTemVatNam - 1].Text.Trim();
                string tick1Row = sView.Cells[rowKy, colTemVatNam - 1].Text.Trim();
                string tick3_4Row = sView.Cells[rowKy - 1, colTemTuSinh - 1].Text.Trim();
                if (denNgay == denNgayHD && tick3_4Row == "1" && tick2_3Row == "1" && tick1Row != "1")
                {
                    string maHDCheck2Row = sView.Cells[rowKy, colMaHD - 1].Text.Trim();
                    // Skipped when the row below already holds either payment-period code, so
                    // repeated calls do not relabel again.
                    if (maHDCheck2Row != MA_KY_THANH_TOAN && maHDCheck2Row != MA_KY_THANH_TOAN_CUOI_CUNG)
                    {
                        if (sView.Cells[rowKy - 1, colTemVatNam - 1].Text == "1")
                        {
                            sView.Cells[rowKy - 1, colMaHD - 1].Text = MA_KY_THANH_TOAN;
                            sView.Cells[rowKy - 1, colTenHD - 1].Text = "";
                        }
                        if (sView.Cells[rowKy - 2, colTemVatNam - 1].Text == "1")
                        {
                            sView.Cells[rowKy - 2, colMaHD - 1].Text = MA_KY_THANH_TOAN;
                            sView.Cells[rowKy - 2, colTenHD - 1].Text = "";
                        }
                        // The row two above becomes the final payment period, with its name looked
                        // up in `dicDMHopDongTmp` by that code.
                        sView.Cells[rowKy - 3, colMaHD - 1].Text = MA_KY_THANH_TOAN_CUOI_CUNG;
                        sView.Cells[rowKy - 3, colTenHD - 1].Text = dicDMHopDongTmp[MA_KY_THANH_TOAN_CUOI_CUNG];
                    }
                }
                // Runs whether or not the relabelling happened, so flagged rows never keep a name.
                if (sView.Cells[rowKy - 1, colTemVatNam - 1].Text == "1")
                {
                    sView.Cells[rowKy - 1, colTenHD - 1].Text = "";
                }
                if (sView.Cells[rowKy - 2, colTemVatNam - 1].Text == "1")
                {
                    sView.Cells[rowKy - 2, colTenHD - 1].Text = "";
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Sets the contract row's "must pay tax" checkbox to true only when every one of its
        /// period rows is ticked, and to false otherwise. For example, three periods with three
        /// ticks give true, and three periods with two ticks give false.
        /// </summary>
        public void CheckChiTieu23BoTichDongHD(SheetView sView, List<int> hopDong, int colCaNhanPhaiNopThue)
        {
            try
            {
                if (hopDong.Count == 0) return;
                int rowHD = hopDong[0];
                int countTick = 0;
                for (int i = 1; i < hopDong.Count; i++)
                {
                    int rowKy = hopDong[i];
                    bool CNPhaiNopThue = Convert.ToBoolean(sView.Cells[rowKy - 1, colCaNhanPhaiNopThue - 1].Value);
                    if (CNPhaiNopThue) countTick++;
                }
                // With no period rows, `countTick` 0 equals `Count - 1` = 0, so the contract row
                // is set to true.
                if (countTick == hopDong.Count - 1) sView.Cells[rowHD - 1, colCaNhanPhaiNopThue - 1].Value = true;
                else
                {
                    sView.Cells[rowHD - 1, colCaNhanPhaiNopThue - 1].Value = false;
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// For a row with both dates filled, when the third element returned by `splitDay` is the
        /// same for both dates, the two rows below carry the `colVatNam` flag "1", and all three
        /// rows share the sequence prefix before the first ".", calls `RemoveDataRows` with
        /// arguments 0, `row` and 2.
        /// </summary>
        public void CheckDongConCaNhanPhaiNopThue(SheetView sView, int colSTT, int row, int colVatNam, int colTuNgay, int colDenNgay, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                string tuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                string denNgay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                // Either date empty ends the check, since `splitDay` is only applied to filled
                // dates.
                if (string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay)) return;
                string[] arrSTTRow1 = sView.Cells[row - 1, colSTT - 1].Text.Trim().Split('.');
                string[] arrSTTRow2 = sView.Cells[row, colSTT - 1].Text.Trim().Split('.');
                string[] arrSTTRow3 = sView.Cells[row + 1, colSTT - 1].Text.Trim().Split('.');
                string datVN1 = sView.Cells[row, colVatNam - 1].Text.Trim();
                string datVN2 = sView.Cells[row + 1, colVatNam - 1].Text.Trim();
                // The prefix comparison keeps the rows of one contract together, e.g. "2.1", "2.2"
                // and "2.3" match on "2".
                if (!string.IsNullOrEmpty(tuNgay) && !string.IsNullOrEmpty(denNgay) && splitDay(tuNgay)[2] == splitDay(denNgay)[2] && datVN1 == "1" && datVN2 == "1" && arrSTTRow1[0] == arrSTTRow2[0] && arrSTTRow1[0] == arrSTTRow3[0])
                {
                    GeneralFunctions.RemoveDataRows(sView, 0, row, 2, sInfo);
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Mirror case of `CheckDongConCaNhanPhaiNopThue`: when the third `splitDay` element
        /// differs between the row's two dates, the two rows below are flagged and all three share
        /// the sequence prefix, the row's tax checkbox becomes the AND of the two rows below. No
        /// row is removed.
        /// </summary>
        public void Neu1Trong2DongVatNamTichThiDongTrenAnTheo(SheetView sView, int colSTT, int colTemVatNam, int rowKy, int colCaNhanThuocDienPhaiNopThue, int colTuNgay, int colDenNgay)
        {
            try
            {
                string[] arrSTTRow1 = sView.Cells[rowKy - 1, colSTT - 1].Text.Trim().Split('.');
                string[] arrSTTRow2 = sView.Cells[rowKy, colSTT - 1].Text.Trim().Split('.');
                string[] arrSTTRow3 = sView.Cells[rowKy + 1, colSTT - 1].Text.Trim().Split('.');
                string tem11 = sView.Cells[rowKy, colTemVatNam - 1].Text.Trim();
                string tem21 = sView.Cells[rowKy + 1, colTemVatNam - 1].Text.Trim();
                string tuNgay = sView.Cells[rowKy - 1, colTuNgay - 1].Text.Trim();
                string denNgay = sView.Cells[rowKy - 1, colDenNgay - 1].Text.Trim();
                if (!string.IsNullOrEmpty(tuNgay) && !string.IsNullOrEmpty(denNgay) && splitDay(tuNgay)[2] != splitDay(denNgay)[2] && tem11 == "1" && tem21 == "1" && arrSTTRow1[0] == arrSTTRow2[0] && arrSTTRow1[0] == arrSTTRow3[0])
                {
                    // Example: below-row ticks true and false give false; true and true give true.
                    // Null values count as unticked.
                    if (Convert.ToBoolean(sView.Cells[rowKy, colCaNhanThuocDienPhaiNopThue - 1].Value) && Convert.ToBoolean(sView.Cells[rowKy + 1, colCaNhanThuocDienPhaiNopThue - 1].Value))
                        sView.Cells[rowKy - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = true;
                    else
                        sView.Cells[rowKy - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = false;
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exception);
            }
        }

    }

}
