/*
 * Drives the first sheet of a FarPoint Spread declaration form in three ways. It locks, unlocks
 * and prefills the taxpayer and representative blocks from the civil-law checkbox at
 * khaiTheoPLuatDanSu. It checks that checkbox and its tax-law partner against the period kind and
 * the attached sheets. It manages contract groups, where a contract row is followed by its period
 * rows. The methods share the cell positions khaiTheoPLuatDanSu and khaiTheoPLuatDanThue,
 * _HeaderInfo, _xmlMessage, the codes MA_HOP_DONG, MA_KY_THANH_TOAN and
 * MA_KY_THANH_TOAN_CUOI_CUNG, and dicDMHopDongTmp. Row and column parameters are 1-based and
 * converted with -1 for Cells, while cell id arrays hold the column at [0] and the row at [1].
 * Errors are caught and passed to HTKKFile.Log, check methods return false on an exception, and
 * failed checks are shown with SetNodeBackGroundPink.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class ContractSheetHandler2
    {
        /// <summary>
        /// Sets up the taxpayer and representative blocks according to the civil-law checkbox. When
        /// it is ticked, the owner, representative and "52" cells are unlocked and taxpayer data
        /// from _HeaderInfo is copied into the top block. Otherwise those cells are locked, the top
        /// block is blanked and, with isDefault, the taxpayer data moves into the "52" block. Lock
        /// states change on every call, and isDefault only decides whether the "52" and "531"
        /// values are reset or filled.
        /// </summary>
        public void LockUnlockTheoLoaiNopThue(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Boolean isDefault)
        {
            try
            {
                // Only the first sheet is touched, and every cell id array below is read with [1]
                // as row and [0] as column.
                SheetView sView = winFpSpread.Sheets[0];
                int colL = HTKKFile.ColumnLettersToIndex("L");
                int colAA = HTKKFile.ColumnLettersToIndex("AA");
                int colAM = HTKKFile.ColumnLettersToIndex("AM");
                int colAC = HTKKFile.ColumnLettersToIndex("AC");
                int colAD = HTKKFile.ColumnLettersToIndex("AD");
                
                // Each id string pairs a column letter with a row number, and the trailing
                // comments give the row each one targets.
                int[] rowColFpSheetNNT = GeneralFunctions.ArrayCellId("F_42"); //RowNNT =42;
                int[] rowColFpSheetMaSoThue = GeneralFunctions.ArrayCellId("F_44");   //RowMaSoThue =44;
                int[] rowColFpSheetDChi = GeneralFunctions.ArrayCellId("H_54");   //RowDChi =54;
                int[] rowColFpSheetQuanHuyen = GeneralFunctions.ArrayCellId("H_50");  //RowQuanHuyen =50;
                int[] rowColFpSheetTinh = GeneralFunctions.ArrayCellId("H_48");  //RowTinh =48;
                int[] rowColFpSheetSoDienThoai = GeneralFunctions.ArrayCellId("E_64");  //RowSoDienThoai =64;
                int[] rowColFpSheetSoFax = GeneralFunctions.ArrayCellId("J_64");  //RowFax =64;
                int[] rowColFpSheetEmail = GeneralFunctions.ArrayCellId("Q_64");  //RowEmail =64;
                int[] rowColFpSheetChuNha = GeneralFunctions.ArrayCellId("M_66"); //RowTenBenChoNguoiGiaiPhongMatBang =66;
                int[] rowColFpSheetNguoiDaiDien = GeneralFunctions.ArrayCellId("M_68"); //RowNguoiDaiDien =68;
                
                int[] rowColFpSheetTen52 = GeneralFunctions.ArrayCellId("I_186");  //RowTen52 =186;
                int[] rowColFpSheetMaSoThue52 = GeneralFunctions.ArrayCellId("E_188");  //RowMaSoThue52 =188;
                int[] rowColFpSheetDChi52 = GeneralFunctions.ArrayCellId("E_190");  //RowDChi52 =190;
                int[] rowColFpSheetSoDienThoai52 = GeneralFunctions.ArrayCellId("E_192");  //RowSoDienThoai52 =192;
                int[] rowColFpSheetSoFax52 = GeneralFunctions.ArrayCellId("J_192");  //RowFax52 =192;
                int[] rowColFpSheetEmail52 = GeneralFunctions.ArrayCellId("Q_192");  //RowEmail52 =192;

                int[] rowColFpSheetTen531 = GeneralFunctions.ArrayCellId("H_194");  //RowTen531 =194;
                int[] rowColFpSheetChucVu531 = GeneralFunctions.ArrayCellId("S_194");  //RowChucVu531 =194;
                // Convert.ToBoolean gives false for a null cell value, so an empty checkbox counts
                // as unticked; a value it cannot convert throws and is only logged, leaving the
                // sheet unchanged.
                Boolean checkKhaiTheoPLuatDanSu = System.Convert.ToBoolean(sView.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value);
                Boolean checkKhaiTheoPLuatDanThue = System.Convert.ToBoolean(sView.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value);
                if (checkKhaiTheoPLuatDanSu)
                {
                    sView.Cells[rowColFpSheetChuNha[1], rowColFpSheetChuNha[0]].Locked = false;
                    sView.Cells[rowColFpSheetNguoiDaiDien[1], rowColFpSheetNguoiDaiDien[0]].Locked = false;
                    sView.Cells[rowColFpSheetTen52[1], rowColFpSheetTen52[0]].Locked = false;
                    sView.Cells[rowColFpSheetMaSoThue52[1], rowColFpSheetMaSoThue52[0]].Locked = false;
                    sView.Cells[rowColFpSheetDChi52[1], rowColFpSheetDChi52[0]].Locked = false;
                    sView.Cells[rowColFpSheetSoDienThoai52[1], rowColFpSheetSoDienThoai52[0]].Locked = false;
                    sView.Cells[rowColFpSheetSoFax52[1], rowColFpSheetSoFax52[0]].Locked = false;
                    sView.Cells[rowColFpSheetEmail52[1], rowColFpSheetEmail52[0]].Locked = false;
                    
                    // The top block is refilled from _HeaderInfo on every call in this branch,
                    // whatever isDefault is, so hand edits there are overwritten.
                    sView.Cells[rowColFpSheetNNT[1], rowColFpSheetNNT[0]].Value = _HeaderInfo.tenNNT;
                    sView.Cells[rowColFpSheetMaSoThue[1], rowColFpSheetMaSoThue[0]].Value = _HeaderInfo.mst;
                    sView.Cells[rowColFpSheetDChi[1], rowColFpSheetDChi[0]].Value = _HeaderInfo.dchiNNT;
                    sView.Cells[rowColFpSheetQuanHuyen[1], rowColFpSheetQuanHuyen[0]].Value = _HeaderInfo.tenHuyenNNT;
                    sView.Cells[rowColFpSheetTinh[1], rowColFpSheetTinh[0]].Value = _HeaderInfo.tenTinhNNT;
                    sView.Cells[rowColFpSheetSoDienThoai[1], rowColFpSheetSoDienThoai[0]].Value = _HeaderInfo.dthoaiNNT;
                    sView.Cells[rowColFpSheetSoFax[1], rowColFpSheetSoFax[0]].Value =_HeaderInfo.faxNNT;
                    sView.Cells[rowColFpSheetEmail[1], rowColFpSheetEmail[0]].Value = _HeaderInfo.emailNNT;
                    
                    // With isDefault the "52" block and the "531" name and position cells start
                    // empty, even though the "52" cells were just unlocked for entry.
                    if (isDefault)
                    {
                        sView.Cells[rowColFpSheetTen52[1], rowColFpSheetTen52[0]].Value =  "";
                        sView.Cells[rowColFpSheetMaSoThue52[1], rowColFpSheetMaSoThue52[0]].Value = "";
                        sView.Cells[rowColFpSheetDChi52[1], rowColFpSheetDChi52[0]].Value = "";
                        sView.Cells[rowColFpSheetSoDienThoai52[1], rowColFpSheetSoDienThoai52[0]].Value = "";
                        sView.Cells[rowColFpSheetSoFax52[1], rowColFpSheetSoFax52[0]].Value = "";
                        sView.Cells[rowColFpSheetEmail52[1], rowColFpSheetEmail52[0]].Value = "";
                        sView.Cells[rowColFpSheetTen531[1], rowColFpSheetTen531[0]].Value = "";
                        sView.Cells[rowColFpSheetChucVu531[1], rowColFpSheetChucVu531[0]].Value = "";
                    }


                }
                else
                {
                    // Without the civil-law tick, the address, district and province cells are
                    // blanked, the owner, representative and "52" cells are locked, and then the
                    // whole top block is blanked.
                    sView.Cells[rowColFpSheetDChi[1], rowColFpSheetDChi[0]].Value = "";
                    sView.Cells[rowColFpSheetQuanHuyen[1], rowColFpSheetQuanHuyen[0]].Value = "";
                    sView.Cells[rowColFpSheetTinh[1], rowColFpSheetTinh[0]].Value = "";
                    sView.Cells[rowColFpSheetChuNha[1], rowColFpSheetChuNha[0]].Locked = true;
                    sView.Cells[rowColFpSheetNguoiDaiDien[1], rowColFpSheetNguoiDaiDien[0]].Locked = true;
                    sView.Cells[rowColFpSheetTen52[1], rowColFpSheetTen52[0]].Locked = true;
                    sView.Cells[rowColFpSheetMaSoThue52[1], rowColFpSheetMaSoThue52[0]].Locked = true;
                    sView.Cells[rowColFpSheetDChi52[1], rowColFpSheetDChi52[0]].Locked = true;
                    sView.Cells[rowColFpSheetSoDienThoai52[1], rowColFpSheetSoDienThoai52[0]].Locked = true;
                    sView.Cells[rowColFpSheetSoFax52[1], rowColFpSheetSoFax52[0]].Locked = true;
                    sView.Cells[rowColFpSheetEmail52[1], rowColFpSheetEmail52[0]].Locked = true;

                    sView.Cells[rowColFpSheetNNT[1], rowColFpSheetNNT[0]].Value = "" ;
                    sView.Cells[rowColFpSheetMaSoThue[1], rowColFpSheetMaSoThue[0]].Value = "";
                    sView.Cells[rowColFpSheetDChi[1], rowColFpSheetDChi[0]].Value = "";
                    sView.Cells[rowColFpSheetQuanHuyen[1], rowColFpSheetQuanHuyen[0]].Value = "";
                    sView.Cells[rowColFpSheetTinh[1], rowColFpSheetTinh[0]].Value = "";
                    sView.Cells[rowColFpSheetSoDienThoai[1], rowColFpSheetSoDienThoai[0]].Value = "";
                    sView.Cells[rowColFpSheetSoFax[1], rowColFpSheetSoFax[0]].Value = "";
                    sView.Cells[rowColFpSheetEmail[1], rowColFpSheetEmail[0]].Value = "";

                    // With isDefault the taxpayer's own data goes into the now locked "52" block,
                    // and the owner and representative cells are emptied.
                    if (isDefault)
                    {
                        sView.Cells[rowColFpSheetChuNha[1], rowColFpSheetChuNha[0]].Value ="";
                        sView.Cells[rowColFpSheetNguoiDaiDien[1], rowColFpSheetNguoiDaiDien[0]].Value = "";
                        sView.Cells[rowColFpSheetTen52[1], rowColFpSheetTen52[0]].Value = _HeaderInfo.tenNNT;
                        sView.Cells[rowColFpSheetMaSoThue52[1], rowColFpSheetMaSoThue52[0]].Value = _HeaderInfo.mst;
                        // The address here is one string joined with " - "; address, district and
                        // province A, B and C give "A - B - C".
                        sView.Cells[rowColFpSheetDChi52[1], rowColFpSheetDChi52[0]].Value = _HeaderInfo.dchiNNT+ " - "+ _HeaderInfo.tenHuyenNNT + " - " + _HeaderInfo.tenTinhNNT;
                        sView.Cells[rowColFpSheetSoDienThoai52[1], rowColFpSheetSoDienThoai52[0]].Value = _HeaderInfo.dthoaiNNT;
                        sView.Cells[rowColFpSheetSoFax52[1], rowColFpSheetSoFax52[0]].Value = _HeaderInfo.faxNNT;
                        sView.Cells[rowColFpSheetEmail52[1], rowColFpSheetEmail52[0]].Value = _HeaderInfo.emailNNT;
                        sView.Cells[rowColFpSheetTen531[1], rowColFpSheetTen531[0]].Value ="";
                        sView.Cells[rowColFpSheetChucVu531[1], rowColFpSheetChucVu531[0]].Value = "";
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the method partway, cells already changed keep their new
                // values, and the error is only logged.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns true only when the basis choice is consistent; otherwise it marks the relevant
        /// checkbox or checkboxes with one message and returns false. The checks run in a fixed
        /// order and the first failure returns, so at most one message is shown per call.
        /// </summary>
        public Boolean CheckChonLoaiNopThue(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                Boolean chonDanSu = System.Convert.ToBoolean(sView.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value);
                Boolean chonDanThue = System.Convert.ToBoolean(sView.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value);
                // Old marks on both checkboxes are removed first, so a passing check leaves no
                // stale pink.
                HTKKFile.RemoveValidate(sView, khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0], false);
                HTKKFile.RemoveValidate(sView, khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0], false);
                string message;
                // Period kinds "Q" and "M" may not use the civil-law basis. This test runs before
                // the "nothing ticked" test, so with KieuKy "Q" and only civil law ticked the
                // message is 0566, and it is marked on each unlocked checkbox.
                if ((PeriodInfo.KieuKy == "Q" || PeriodInfo.KieuKy == "M") && chonDanSu)
                {
                    message = _xmlMessage.GetMessage("0566");
                    ThongBaoVeChonHinhThuc(sView, message, false, false, true);
                    return false;
                }
                // With neither box ticked, message 0535 is marked on each unlocked checkbox.
                if(!chonDanThue && !chonDanSu)
                {
                    message = _xmlMessage.GetMessage("0535");
                    ThongBaoVeChonHinhThuc(sView, message, false, false,true);
                    return false;
                }
                // Having both SheetInfos[1] and SheetInfos[2] present fails whatever the ticks
                // are, and marks both checkboxes.
                if (ToKhaiInfo.SheetInfos[1] != null && ToKhaiInfo.SheetInfos[2] != null)
                {
                    message = _xmlMessage.GetMessage("0532");
                    ThongBaoVeChonHinhThuc(sView, message, true, true,false);
                    return false;
                }
                // The civil-law basis needs SheetInfos[1] and the tax-law basis needs
                // SheetInfos[2], and each failure marks only its own checkbox. If SheetInfos has
                // fewer than three entries, the indexing throws and the catch returns false.
                if (chonDanSu && ToKhaiInfo.SheetInfos[1] == null)
                {
                    message = _xmlMessage.GetMessage("0558");
                    ThongBaoVeChonHinhThuc(sView, message, true, false,false);
                    return false;
                }
                if (chonDanThue && ToKhaiInfo.SheetInfos[2] == null)
                {
                    message = _xmlMessage.GetMessage("0559");
                    ThongBaoVeChonHinhThuc(sView, message, false, true,false);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // An exception counts as a failed check.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Looks for a contract-code row sitting directly below a row with the same code.
        /// LayCacHangCungHopDong groups rows by key with the group's first row number first, and
        /// only that first row is examined. When tuDongXoaThongBao is set, the old mark on its name
        /// cell is removed before the test.
        /// </summary>
        public bool Check2HopDongKhongDuocLienTiep(SheetView sView, HTKKCMCSheetInfo sInfo,int colCt06, int colCt06aMa, int colCt06aTen,String duoiHopDongLaKyTinhThue,Boolean tuDongXoaThongBao)
        {
            try
            {
                Dictionary<String, List<Int32>> cacHopDong = LayCacHangCungHopDong(sView, sInfo,colCt06);
                foreach (KeyValuePair< String, List <Int32> >  kvp in cacHopDong)
                {
                    int row = kvp.Value[0];
                    if (tuDongXoaThongBao) HTKKFile.RemoveValidate(sView, row - 1, colCt06aTen - 1, false);
                    String maHD = sView.Cells[row - 1, colCt06aMa-1].Text.Trim();
                    // Only rows whose code equals MA_HOP_DONG are compared with the row above; for
                    // row 10 the code is read from Cells[9] and the row above from Cells[8].
                    if (maHD == this.MA_HOP_DONG)
                    {
                        String maHdTruocDo = sView.Cells[row - 2, colCt06aMa - 1].Text.Trim();
                        if (maHdTruocDo == maHD)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, row - 1, colCt06aTen - 1, duoiHopDongLaKyTinhThue,0);                      
                            // The loop stops at the first hit, so at most one row is marked per
                            // call, and later groups keep any older marks even when
                            // tuDongXoaThongBao is set.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            // True means only that no exception occurred, even when a mark was set above.
            return true;
        }
        /// <summary>
        /// Applies lock and hide settings per contract group in cacHopDong. In each list the first
        /// entry is the contract row and the rest are its period rows. Each column list goes to
        /// GeneralFunctions.LockUnLockCols with two flags, and the same lists get different flags
        /// on contract rows and period rows.
        /// </summary>
        public void LockUnLockDongHopDongHoacKy(
            SheetView sView,
            HTKKCMCSheetInfo sInfo,
            int colSTT,
            int colCt06aMa,
            int colTemDongTuSinh,
            int colTemVatNam, 
            List<Int32> colAnKy, 
            List<Int32> colAnNhungKhongXoaDuLieuKy,
            List<Int32> colAnNeuTuSinh,
            List<Int32> colAnNeuVatNam,
            List<Int32> colAnNeuLaHopDong, 
            List<Int32> colKhongKhoaXoaDataNeuVatNamDongKy,
            List<Int32> colKhongAnNeuLaHopDong,
            int colTuNgay,
            int colDenNgay,
            List<Int32> colAnNeuTruocVatNam,
            int colTongDoanhThuPhatSinhTrongNamTungCN,
            int colCaNhanThuocDienPhaiNopThue,
            List<Int32> colAnKhoaNeuLaDongHD,
            Dictionary<string,List<int>> cacHopDong)
        {
            try
            {
                if (cacHopDong.Count > 0)
                {
                    
                    foreach (KeyValuePair<string, List<int>> kvp in cacHopDong)
                    {
                        // Index 0 is the contract row, and period rows start at index 1; all of
                        // them are 1-based.
                        int row = kvp.Value[0];
                        for (int i = 1; i < kvp.Value.Count; i++)
                        {
                            int dongKy = kvp.Value[i];
                            String maHD = sView.Cells[dongKy - 1, colCt06aMa - 1].Text.Trim();
                            String TemDongTuSinh = sView.Cells[dongKy - 1, colTemDongTuSinh - 1].Text.Trim();
                            String temVatNam = sView.Cells[dongKy - 1, colTemVatNam - 1].Text.Trim();
                            String tuNgay = sView.Cells[dongKy - 1, colTuNgay - 1].Text.Trim();
                            String denNgay = sView.Cells[dongKy - 1, colDenNgay - 1].Text.Trim();
                            Double doanhThu = System.Convert.ToDouble(sView.Cells[dongKy -1 , colTongDoanhThuPhatSinhTrongNamTungCN - 1].Value);
                            if (doanhThu > 100000000) sView.Cells[dongKy - 1, colCaNhanThuocDienPhaiNopThue - 1].Locked = true;
                            else sView.Cells[dongKy - 1, colCaNhanThuocDienPhaiNopThue - 1].Locked = false;
                            // Period rows carrying the contract code get only the revenue lock
                            // above, and skip all settings below, including the year helper.
                            if (maHD != this.MA_HOP_DONG)
                            {
                                
                                // colAnNeuVatNam is first passed false, false. It is passed again
                                // with true, false only when colTemVatNam holds "1", and that
                                // later call is the last one for that list on this row. The
                                // self-generated list is applied only when colTemDongTuSinh holds
                                // "1".
                                GeneralFunctions.LockUnLockCols(sView, dongKy, colAnKy, true,true);
                                GeneralFunctions.LockUnLockCols(sView, dongKy, colAnNeuVatNam, false, false);
                                GeneralFunctions.LockUnLockCols(sView, dongKy, colAnNhungKhongXoaDuLieuKy, true,false);
                                if (TemDongTuSinh == "1")
                                {
                                    GeneralFunctions.LockUnLockCols(sView, dongKy, colAnNeuTuSinh, true, false);
                                }
                                if (temVatNam == "1")
                                {
                                    GeneralFunctions.LockUnLockCols(sView, dongKy, colAnNeuVatNam, true, false);
                                    GeneralFunctions.LockUnLockCols(sView, dongKy, colKhongKhoaXoaDataNeuVatNamDongKy, false,true);
                                }
                                GeneralFunctions.LockUnLockCols(sView, dongKy, colAnNeuLaHopDong, false,false);
                                
                                    // Only when both dates are filled and the third part from
                                    // splitDay differs between them does colAnNeuTruocVatNam get
                                    // true, false; an empty date skips this.
                                    if (!string.IsNullOrEmpty(tuNgay) && !string.IsNullOrEmpty(denNgay) && splitDay(tuNgay)[2] != splitDay(denNgay)[2]) GeneralFunctions.LockUnLockCols(sView, dongKy, colAnNeuTruocVatNam, true, false);
                                // The row's must-pay checkbox may then be derived from the two
                                // rows below it.
                                Neu1Trong2DongVatNamTichThiDongTrenAnTheo(sView, colSTT, colTemVatNam, dongKy, colCaNhanThuocDienPhaiNopThue, colTuNgay, colDenNgay);
                                                             
                            }
                        }
                        // After its period rows, the contract row gets its own settings:
                        // colAnNeuLaHopDong with true, the period lists with false, and last
                        // colAnKhoaNeuLaDongHD with true, true.
                        GeneralFunctions.LockUnLockCols(sView, row, colAnNeuLaHopDong, true,false);
                        GeneralFunctions.LockUnLockCols(sView, row, colKhongAnNeuLaHopDong, false,false);
                        GeneralFunctions.LockUnLockCols(sView, row, colAnKy, false,false);
                        GeneralFunctions.LockUnLockCols(sView, row, colAnNhungKhongXoaDuLieuKy, false, false);
                        GeneralFunctions.LockUnLockCols(sView, row, colAnNeuTuSinh, false,false);
                        GeneralFunctions.LockUnLockCols(sView, row, colAnNeuVatNam, false,false);
                        GeneralFunctions.LockUnLockCols(sView, row, colKhongKhoaXoaDataNeuVatNamDongKy, false,false);
                        GeneralFunctions.LockUnLockCols(sView, row, colAnNeuTruocVatNam, false, false);
                        GeneralFunctions.LockUnLockCols(sView, row, colAnKhoaNeuLaDongHD, true, true);
                        
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops all remaining groups, and rows already handled keep their
                // settings.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Marks the basis checkboxes with message. By C# precedence each condition reads show ||
        /// (all &amp;&amp; !Locked), so an explicit flag marks its checkbox even when it is locked,
        /// while all marks only unlocked checkboxes. There is no catch here; in this file it is
        /// called only from CheckChonLoaiNopThue, whose catch logs any exception.
        /// </summary>
        public void ThongBaoVeChonHinhThuc(SheetView sView, String message,Boolean khaiTheoPLuatDanSuShow, Boolean khaiTheoPLuatDanThueShow, Boolean all)
        {
            if (khaiTheoPLuatDanSuShow || all && !sView.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Locked) HTKKFile.SetNodeBackGroundPink(sView, khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0], message, 0);
            if (khaiTheoPLuatDanThueShow || all && !sView.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Locked) HTKKFile.SetNodeBackGroundPink(sView, khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0], message, 0);
        }
        /// <summary>
        /// Checks the contract code in one cell and returns true for an empty cell or a well-formed
        /// code. Otherwise it pinks the cell with the message obtained through cell E_23 and
        /// returns false. A well-formed code has exactly four "_"-separated parts: a tax-office
        /// code equal to maCQTNoiNop, a tax-code part tied to mst, a date and a non-zero number.
        /// </summary>
        public bool CheckSaiCauTrungMaHD(SheetView sView, HTKKCMCTTinChungInfo TTinChung, int colMaHopdong, int rowMaHopDong)
        {
            try
            {
                String MaHDCu = sView.Cells[rowMaHopDong - 1, colMaHopdong - 1].Text.Trim();
                if (String.IsNullOrEmpty(MaHDCu)) return true;
                // IndexOf returns 0 for a leading "_" and -1 when there is none, and both cases
                // fall to the else branch and fail.
                if (MaHDCu.IndexOf("_") > 0)
                {
                    String[] split = MaHDCu.Split(new Char[] {'_'});
                    // Empty parts still count, so "a__b_c" splits into four and reaches the part
                    // checks, while three or five parts fail here.
                    if (split.Length != 4)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                        return false;
                    }
                    // The first part must be non-empty and equal maCQTNoiNop exactly, with case
                    // counted.
                    if (HTKKFormater.isNullString(split[0]) ||
                          (!HTKKFormater.isNullString(split[0]) && !split[0].Equals(TTinChung.maCQTNoiNop)))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                        return false;
                    }
                    if (HTKKFormater.isNullString(split[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                        return false;
                    }
                    // The second part must equal mst when it is no longer than mst, and must start
                    // with mst when it is longer. With a 10-character mst, a 13-character part
                    // passes only if its first 10 characters equal mst, and a 9-character part
                    // always fails. A null mst throws, which the catch turns into false.
                    if ((TTinChung.mst.Length >= split[1].Length && !split[1].Equals(TTinChung.mst)) ||
                        (TTinChung.mst.Length < split[1].Length && !split[1].Substring(0, TTinChung.mst.Length).Equals(TTinChung.mst)))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                        return false;
                    }
                    if (HTKKFormater.isNullString(split[2]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView,GeneralFunctions.ArrayCellId("E_23")), 0);
                        return false;
                    }    
                    DateTime temp = DateTime.Now;
                    String strDate = split[2];
                    // The third part is first normalized by toDateDDMMYYYY and must then parse as
                    // dd/MM/yyyy; temp only receives the parsed value.
                    strDate = HTKKFormater.toDateDDMMYYYY(strDate, false);
                    if (!HTKKFormater.IsDateTime(strDate, "dd/MM/yyyy", out temp))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                        return false;
                    }
                    // The fourth part fails when it is empty or when ConvertToInt, with fallback
                    // 0, yields 0.
                    if (HTKKFormater.isNullString(split[3]) || (!HTKKFormater.isNullString(split[3]) && ConvertHelpers.ConvertToInt(split[3],0) == 0))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                        return false;
                    }
                }
                else
                {
                    HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                    return false;
                }    
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is logged and the code is treated as invalid.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        /// <summary>
        /// Copies valueCopy into colCopy of every period row when the contract row's STT, cut at
        /// the first ".", equals valueHD. For example, STT "4.0" becomes "4" and matches valueHD
        /// "4". The contract row itself is not written, and each written row has its height
        /// refreshed.
        /// </summary>
        public void Set1RowHDToAllRowKy(SheetView sView, List<Int32> hopDong, int colStt, int colCopy,String valueCopy,String valueHD)
        {
            try
            {
                String dauCopy = sView.Cells[hopDong[0] - 1, colStt - 1].Text.Trim();
                // An empty STT ends the method without change, while an empty hopDong list throws
                // at index 0 and is only logged.
                if (string.IsNullOrEmpty(dauCopy)) return;

                if (dauCopy.IndexOf(".") >=0) dauCopy = dauCopy.Substring(0, dauCopy.IndexOf("."));
                if (dauCopy == valueHD)
                {
                    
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
        /// Renumbers the chain of year-flagged rows that ends at period row rowKy. It acts only
        /// when rowKy's end date equals that of contract row rowHD, rowKy is self-generated and
        /// year-flagged, and the row below is not year-flagged, so rowKy closes the chain. Rows are
        /// 1-based, so Cells[rowKy] is the row below rowKy.
        /// </summary>
        public void ResetDongThanhToanCuoiCung(SheetView sView, int rowKy, int colTenHD, int colMaHD, int colTemVatNam, int colTemTuSinh, int colDenNgay, int rowHD)
        {
            try
            {
                string denNgay = sView.Cells[rowKy - 1, colDenNgay - 1].Text.Trim();
                string denNgayMax = sView.Cells[rowHD - 1, colDenNgay - 1].Text.Trim();
                string temVatNam = sView.Cells[rowKy - 1, colTemVatNam - 1].Text.Trim();
                string temVatNamNextRow = sView.Cells[rowKy, colTemVatNam - 1].Text.Trim();
                string temTuSinh = sView.Cells[rowKy - 1, colTemTuSinh - 1].Text.Trim();
                Int32 rowTamTinh = 0;
                if (denNgay == denNgayMax && temTuSinh == "1" && temVatNam == "1" && temVatNamNextRow != "1")
                {
                    string maCtieu = sView.Cells[rowKy, colMaHD - 1].Text.Trim();
                    // If the row below already holds either payment code, the chain is left alone.
                    // Otherwise the walk goes up from rowKy while the year flag is "1", writing
                    // MA_KY_THANH_TOAN and blank names. For flagged rows 20 to 22 with rowKy 22
                    // and row 19 unflagged, rows 22, 21 and 20 get MA_KY_THANH_TOAN and row 19
                    // gets the final code.
                    if (maCtieu != this.MA_KY_THANH_TOAN && maCtieu != this.MA_KY_THANH_TOAN_CUOI_CUNG)
                    {
                        rowTamTinh = rowKy;
                        temVatNam = sView.Cells[rowTamTinh - 1, colTemVatNam - 1].Text.Trim();
                        while (temVatNam == "1")
                        {
                            sView.Cells[rowTamTinh - 1, colMaHD - 1].Text = this.MA_KY_THANH_TOAN;
                            sView.Cells[rowTamTinh - 1, colTenHD - 1].Text = "";
                            rowTamTinh--;
                            temVatNam = sView.Cells[rowTamTinh - 1, colTemVatNam - 1].Text.Trim();
                        }
                        // The final code goes on the row where the walk stopped.
                        sView.Cells[rowTamTinh - 1, colMaHD - 1].Text = this.MA_KY_THANH_TOAN_CUOI_CUNG;
                        // The name comes from dicDMHopDongTmp; a missing key throws
                        // KeyNotFoundException, which keeps the codes already written and is only
                        // logged.
                        sView.Cells[rowTamTinh - 1, colTenHD - 1].Text = dicDMHopDongTmp[this.MA_KY_THANH_TOAN_CUOI_CUNG];
                        
                    }
                }
                // This second walk runs on every call, whether or not renumbering happened, and
                // blanks the name of each year-flagged row from rowKy upward; if rowKy is not
                // flagged nothing changes.
                rowTamTinh = rowKy;
                temVatNam = sView.Cells[rowTamTinh - 1, colTemVatNam - 1].Text.Trim();
                while (temVatNam == "1")
                {
                    sView.Cells[rowTamTinh - 1, colTenHD - 1].Text = "";
                    rowTamTinh--;
                    temVatNam = sView.Cells[rowTamTinh - 1, colTemVatNam - 1].Text.Trim();
                }

                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Sets the contract row's must-pay checkbox true only when every period row in hopDong has
        /// it ticked, and false otherwise. With only the contract row in the list, the count 0
        /// equals 0, so it becomes true; an empty list returns without change.
        /// </summary>
        public void CheckChiTieu23BoTichDongHD(SheetView sView,List<Int32> hopDong, int colCaNhanPhaiNopThue)
        {
            
            try
            {
                if (hopDong.Count == 0) return;
                int row = hopDong[0];
                int count = 0;
                for (int i = 1; i < hopDong.Count;i++)
                {
                    int rowAddress = hopDong[i];
                    // A null value converts to false, so an empty checkbox counts as unticked.
                    Boolean isCheckCaNhanPhaiNopThue = System.Convert.ToBoolean(sView.Cells[rowAddress - 1, colCaNhanPhaiNopThue - 1].Value);
                    if (isCheckCaNhanPhaiNopThue) count++;
                }
                if (count == hopDong.Count -1) sView.Cells[row - 1, colCaNhanPhaiNopThue - 1].Value = true;
                else sView.Cells[row - 1, colCaNhanPhaiNopThue - 1].Value=false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Looks at period row row and the two rows under it. It acts when the row's from and to
        /// dates share the same third splitDay part, both rows below are year-flagged, and all
        /// three STT values share the part before the first ".". In that case it calls
        /// GeneralFunctions.RemoveDataRows with this row and 2. Empty dates return at once, and the
        /// same pattern with differing parts is handled by
        /// Neu1Trong2DongVatNamTichThiDongTrenAnTheo.
        /// </summary>
        public void CheckDongConCaNhanPhaiNopThue(SheetView sView, int colSTT, int row, int colVatNam, int colTuNgay, int colDenNgay, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                String TuNgayRow1 = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                String DenNgayRow1 = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                if (string.IsNullOrEmpty(TuNgayRow1) || string.IsNullOrEmpty(DenNgayRow1)) return;
                // For example "5.1", "5.2" and "5.3" all give prefix "5", and an STT without "."
                // is compared whole.
                String[] Row1 = sView.Cells[row - 1, colSTT - 1].Text.Trim().Split('.');
                String[] Row2 = sView.Cells[row, colSTT - 1].Text.Trim().Split('.');
                String[] Row3 = sView.Cells[row + 1, colSTT - 1].Text.Trim().Split('.');
                String VatNamRow2 = sView.Cells[row, colVatNam - 1].Text.Trim();
                String VatNamRow3 = sView.Cells[row + 1, colVatNam - 1].Text.Trim();
                if (!string.IsNullOrEmpty(TuNgayRow1) && !string.IsNullOrEmpty(DenNgayRow1) && splitDay(TuNgayRow1)[2] == splitDay(DenNgayRow1)[2] && VatNamRow2 == "1" && VatNamRow3 == "1" && Row1[0] == Row2[0] && Row1[0] == Row3[0])
                {
                    GeneralFunctions.RemoveDataRows(sView, 0, row, 2, sInfo);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Acts on a period row whose dates differ in the third splitDay part and that is followed
        /// by two year-flagged rows with the same STT prefix. Its must-pay checkbox becomes true
        /// only if both rows below are ticked, and false otherwise. If any condition fails the
        /// checkbox is left as it is. LockUnLockDongHopDongHoacKy calls this for each period row
        /// not carrying the contract code.
        /// </summary>
        public void Neu1Trong2DongVatNamTichThiDongTrenAnTheo(SheetView sView, int colSTT,int colTemVatNam, int rowKy, int colCaNhanThuocDienPhaiNopThue, int colTuNgay, int colDenNgay)
        {
            try
            {
                String[] Row1 = sView.Cells[rowKy - 1, colSTT - 1].Text.Trim().Split('.');
                String[] Row2 = sView.Cells[rowKy, colSTT - 1].Text.Trim().Split('.');
                String[] Row3 = sView.Cells[rowKy+1, colSTT - 1].Text.Trim().Split('.');
                String VatNamRow2 = sView.Cells[rowKy, colTemVatNam - 1].Text.Trim();
                String VatNamRow3 = sView.Cells[rowKy + 1, colTemVatNam - 1].Text.Trim();
                String TuNgayRow1 = sView.Cells[rowKy - 1, colTuNgay - 1].Text.Trim();
                String DenNgayRow1 = sView.Cells[rowKy - 1, colDenNgay - 1].Text.Trim();
                
                if (!string.IsNullOrEmpty(TuNgayRow1) && !string.IsNullOrEmpty(DenNgayRow1) && splitDay(TuNgayRow1)[2] != splitDay(DenNgayRow1)[2] && VatNamRow2 == "1"&& VatNamRow3 == "1" && Row1[0] == Row2[0] && Row1[0] == Row3[0])
                {
                    // Ticks true and false below give false here, and an empty cell value converts
                    // to false.
                    if (System.Convert.ToBoolean(sView.Cells[rowKy, colCaNhanThuocDienPhaiNopThue -1].Value) && System.Convert.ToBoolean(sView.Cells[rowKy+1, colCaNhanThuocDienPhaiNopThue -1].Value))
                        sView.Cells[rowKy - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = true;
                    else sView.Cells[rowKy - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = false;
                }
            }
            catch (Exception ex)
            {
                // An exception leaves the checkbox unchanged and is only logged.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
