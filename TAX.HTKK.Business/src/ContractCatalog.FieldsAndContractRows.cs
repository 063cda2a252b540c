/*
 * Keeps the lock state, check boxes and codes of a contract's payment rows in step with the
 * contract row on a FarPoint sheet. The row lists come from LayCacHangCungHopDong: each list
 * starts with the contract row and then holds its payment rows. Row and column arguments are
 * 1-based, so each cell access subtracts one, and `Cells[row, …]` with a 1-based row reaches the
 * next sheet row. Rows belong to the same contract when their STT text has the same part before
 * the first '.'. The contract-type dictionaries and code constants are instance state shared by
 * these methods.
 */
namespace TAX.HTKK.Business{using System;using System.Collections.Generic;using System.Windows.Forms;using System.IO;using System.Xml;using System.Reflection;using TAX.HTKK.Utilities.Entity;using TAX.HTKK.Utilities.Core;using System.Data;
/// <summary>
/// Description: Xử lý dữ liệu cho tờ khai thuế nhà thầu 249
/// </summary>
public partial class ContractCatalog {
    private Dictionary<string, string[]> dicDMHopDong = new Dictionary<string, string[]>();
    /// <summary>
    /// Maps a contract-type code to its display name. ResetDongThanhToanCuoiCung reads the name for
    /// code "03" from it, so the key must be loaded before that call, or a KeyNotFoundException
    /// escapes.
    /// </summary>
    private Dictionary<string, string> dicDMHopDongTmp = new Dictionary<string, string>();
    private Dictionary<string, string[]> dicDMMucDich = new Dictionary<string, string[]>();
    private Dictionary<string, string> dicDMMucDichTmp = new Dictionary<string, string>();
    private Dictionary<string, string[]> dicDMTTHopDong = new Dictionary<string, string[]>();
    private Dictionary<string, string> dicDMTTHopDongTmp = new Dictionary<string, string>();
    private Dictionary<string, string> dicFormulaTK = new Dictionary<string, string>();
    private Dictionary<string, double[]> dicTongCT20a = new Dictionary<string, double[]>();
    private Dictionary<string, double[]> dicTongCT20 = new Dictionary<string, double[]>();
    private Dictionary<string, string> dicHDXoa = new Dictionary<string, string>();
    private Dictionary<string, string[]> dicDMPhuongXaTheoCQT = new Dictionary<string, string[]>();
    private Dictionary<string, string> dicDMPhuongXaTheoCQTTmp = new Dictionary<string, string>();
    /// <summary>
    /// biến chứa mã quốc gia theo tên cho rule 2.19
    /// 10/12/2015
    /// </summary>
    private Dictionary<string, string[]> dicDMQuocTich = new Dictionary<string, string[]>();
    private Dictionary<string, string> dicQuocTichTmp = new Dictionary<string, string>();

    private HTKKPeriodInfo _PeriodInfo = null;
    private HTKKHeaderInfo _HeaderInfo = null;
    private HTKKCMCToKhaiInfo _ToKhaiInfo = null;
    private long _iRowClick = -1;

    /// <summary>
    /// Value of column 06a that marks a contract row; any other code is treated as a payment row by
    /// LockUnLockDongHopDongHoacKy.
    /// </summary>
    private string MA_HOP_DONG = "01";
    private string MA_KY_THANH_TOAN = "02";
    private string MA_KY_THANH_TOAN_CUOI_CUNG = "03";
    private string MA_TRA_TIEN_CHO_CA_HD = "04";
    private string MA_HOP_DONG_KHAI_LAN_DAU = "01";
    private string MA_COLOR_LOCKED = "#e8f5ff";
    private string MA_COLOR_HOP_DONG = "#F3F3F3";
    private string MA_COLOR_UNLOCK = "#FFFFFF";
    private string HOP_DONG_KHAI_LAN_DAU = "01";
    /// <summary>
    /// Cell ids for the two filing-basis choices; ThongBaoVeChonHinhThuc uses element [1] as the
    /// sheet row and element [0] as the column.
    /// </summary>
    private int[] khaiTheoPLuatDanSu = GeneralFunctions.ArrayCellId("Q_10");
    private int[] khaiTheoPLuatDanThue = GeneralFunctions.ArrayCellId("Q_12");
    private XMLMessage _xmlMessage = new XMLMessage("../Project/Message.xml");

    public ContractCatalog(){
    }

    #region them dong 20/12/2021

    /// <summary>
    /// Lock/Unlock: Nếu mã Hợp đồng <> 01 và
    ///             Nếu Tờ khai từ sinh = 1 
    /// Thì Khóa CT.07c , 07d, Nếu vat năm = 1 thì 07f , 07g, k được xóa dữ liệu lưu CSDL
    /// </summary>
    public void LockUnLockDongHopDongHoacKy(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo,
        int colSTT, int colCt06aMa, int colTemDongTuSinh, int colTemVatNam,
        List<int> colAnKy,
        List<int> colAnNhungKhongXoaDuLieuKy,
        List<int> colAnNeuTuSinh,
        List<int> colAnNeuVatNam,
        List<int> colAnNeuLaHopDong,
        List<int> colKhongKhoaXoaDataNeuVatNamDongKy,
        List<int> colKhongAnNeuLaHopDong,
        int colTuNgay, int colDenNgay,
        List<int> colAnNeuTruocVatNam,
        int colTongDoanhThuPhatSinhTrongNamTungCN,
        int colCaNhanThuocDienPhaiNopThue) {
        // Any exception, such as a non-numeric CT20 cell, is logged and ends the whole pass, so
        // later contracts keep their previous lock state.
        try {

            // lấy chỉ số dòng hợp đồng để tính tiếp
            Dictionary<string, List<int>> dicHopDong = LayCacHangCungHopDong(sView, sInfo, colSTT);
            
            // Each entry's value is the contract row followed by its payment rows, all as 1-based
            // row numbers.
            if (dicHopDong.Count> 0) {
                int rowHopDong, rowCurr; String ct06aMa;
                String temDongTuSinh, temVatNam;
                String tuNgay, denNgay;
                double tongDoanhThuPhatSinhTrongNamTungCN = 0;
                // Payment rows are processed first; the contract row's own columns are set after
                // its inner loop, even when the list holds only the contract row.
                foreach (var itemHopDong in dicHopDong) {
                    //Lấy số dòng bắt đầu
                    rowHopDong = itemHopDong.Value[0];
                    //lặp từ dòng thứ 2, dòng kế sau dòng bắt đầu
                    for (int i = 1; i < itemHopDong.Value.Count; i++) {
                        //Lấy số dòng hiện tại trở về sau
                        rowCurr = itemHopDong.Value[i];
                        //lấy giá trị column mã hợp đồng: Mã Hợp đồng lần đầu khác 01
                        ct06aMa = sView.Cells[rowCurr - 1, colCt06aMa - 1].Text.Trim();

                        //lấy giá trị column tờ khai từ sinh: = 1
                        temDongTuSinh = sView.Cells[rowCurr - 1, colTemDongTuSinh - 1].Text.Trim();

                        //lấy giá trị column tờ khai vắt năm: = 1
                        temVatNam = sView.Cells[rowCurr - 1, colTemVatNam - 1].Text.Trim();

                        //lấy giá trị column từ ngày
                        tuNgay = sView.Cells[rowCurr - 1, colTuNgay - 1].Text.Trim();

                        //lấy giá trị column đến ngày
                        denNgay = sView.Cells[rowCurr - 1, colDenNgay - 1].Text.Trim();

                        //lấy giá trị cột CT20 Tổng doanh thu phát sinh trong năm tính thuế 
                        //trong trường hợp cả năm chỉ phát sinh một hợp đồng đơn lẻ
                        tongDoanhThuPhatSinhTrongNamTungCN = Convert.ToDouble(sView.Cells[rowCurr - 1, colTongDoanhThuPhatSinhTrongNamTungCN - 1].Value);

                        //nếu giá trị cột CT20 > 100.000.000 đồng
                        sView.Cells[rowCurr - 1, colCaNhanThuocDienPhaiNopThue - 1].Locked =
                            tongDoanhThuPhatSinhTrongNamTungCN > 100000000;
						            
                        // Only payment rows get the column rules below; a child row whose code is
                        // still "01" gets only the CT20-based lock.
                        if (ct06aMa != MA_HOP_DONG) {
                            #region khu vực código cũ ko thay đổi
                            //khóa các dòng ký hiệp đồng
                            GeneralFunctions.LockUnLockCols(sView, rowCurr, colAnKy, true, true);
                            // Unlocks these columns before the conditional lock below, so a row
                            // that is no longer split across years loses the lock it got on an
                            // earlier pass.
                            GeneralFunctions.LockUnLockCols(sView, rowCurr, colAnNeuVatNam, false, false);
                            GeneralFunctions.LockUnLockCols(sView, rowCurr, colAnNhungKhongXoaDuLieuKy, true, false);
                            // The flag columns hold "1" when set; any other text, including empty,
                            // counts as not set.
                            if (temDongTuSinh == "1") {
                                GeneralFunctions.LockUnLockCols(sView, rowCurr, colAnNeuTuSinh, true, false);
                            }

                            if (temVatNam == "1") {
                                GeneralFunctions.LockUnLockCols(sView, rowCurr, colAnNeuVatNam, true, false);
                                GeneralFunctions.LockUnLockCols(sView, rowCurr, colKhongKhoaXoaDataNeuVatNamDongKy, false, false);
                            }
                            #endregion

                            GeneralFunctions.LockUnLockCols(sView, rowCurr, colAnNeuLaHopDong, false, false);
                            // Compares the third part returned by splitDay for the from and to
                            // dates; per the comment in CheckDongConCaNhanPhaiNopThue this is the
                            // year. For example, 15/11/2021 and 20/01/2022 differ, so the
                            // before-year columns are locked.
                            if(splitDay(tuNgay)[2] != splitDay(denNgay)[2]) GeneralFunctions.LockUnLockCols(sView, rowCurr, colAnNeuTruocVatNam, true, false);

                            //neu 1 trong 2 dong vat nam thi dong tren se an theo
                            Neu1Trong2DongVatNamTichThiDongTrenAnTheo(sView, colSTT, colTemVatNam, rowCurr,colCaNhanThuocDienPhaiNopThue,colTuNgay, colDenNgay);

                           
                        }
                    }
                    // Contract-row settings: only colAnNeuLaHopDong is locked with (true, false);
                    // all other column groups are unlocked with (false, false). This undoes any
                    // payment-row state left on that row.
                    GeneralFunctions.LockUnLockCols(sView, rowHopDong, colAnNeuLaHopDong, true, false);
                    GeneralFunctions.LockUnLockCols(sView, rowHopDong, colKhongAnNeuLaHopDong, false, false);
                    GeneralFunctions.LockUnLockCols(sView, rowHopDong, colAnKy, false, false);
                    GeneralFunctions.LockUnLockCols(sView, rowHopDong, colAnNhungKhongXoaDuLieuKy, false, false);
                    GeneralFunctions.LockUnLockCols(sView, rowHopDong, colAnNeuTuSinh, false, false);
                    GeneralFunctions.LockUnLockCols(sView, rowHopDong, colAnNeuVatNam, false, false);
                    GeneralFunctions.LockUnLockCols(sView, rowHopDong, colKhongKhoaXoaDataNeuVatNamDongKy, false, false);
                    GeneralFunctions.LockUnLockCols(sView, rowHopDong, colAnNeuLaHopDong, true, false);
                    GeneralFunctions.LockUnLockCols(sView, rowHopDong, colAnNeuTruocVatNam, false, false);
                }
            }

        } catch (Exception ex) {
            HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
        }

    }
    public void ThongBaoVeChonHinhThuc(FarPoint.Win.Spread.SheetView sView, String message, bool khaiTheoPLuatDanSuShow, bool khaiTheoPLuatDanThueShow, bool all) {
        // Highlights each choice cell in pink with the message when its show flag is set, or when
        // `all` is set and the cell is not locked. `all` therefore never flags a locked choice.
        if (khaiTheoPLuatDanSuShow || (all && !sView.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Locked))
            HTKKFile.SetNodeBackGroundPink(sView, khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0], message, 0);

        if (khaiTheoPLuatDanThueShow || (all && !sView.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Locked))
            HTKKFile.SetNodeBackGroundPink(sView, khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0], message, 0);
    }
    public bool CheckSaiCauTrungMaHD(FarPoint.Win.Spread.SheetView sView, HTKKCMCTTinChungInfo TTinChung, int colMaHopdong, int rowMaHopDong) {
        //>[Mã CQTNN]_[MST]_[Ngày ký]_[Số thứ tự]
        string key = sView.Cells[rowMaHopDong - 1, colMaHopdong - 1].Text.Trim();
        // An empty code counts as valid, so a blank cell is never marked.
        if (string.IsNullOrEmpty(key)) return true;
        // Requires an underscore after the first character; a code without one, or one starting
        // with '_', falls to the else branch and fails.
        if (key.IndexOf("_") > 0) {
            //tach chuoi
            String[] isoTemp = key.Split('_');
            // Every failure below marks the cell with the same E_23 message and returns false at
            // the first rule broken.
            if (isoTemp.Length != 4) {
                HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                return false;
            }
            #region [Mã CQTNN]
            // The first part must exactly equal the tax office code in TTinChung.maCQTNoiNop.
            if (HTKKFormater.isNullString(isoTemp[0]) || (!HTKKFormater.isNullString(isoTemp[0]) && !isoTemp[0].Equals(TTinChung.maCQTNoiNop))) {
                HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                return false;
            }
            #endregion
            #region [MST]
            if (HTKKFormater.isNullString(isoTemp[1])) {
                HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                return false;
            }

            // The second part must equal TTinChung.mst. If it is longer, only its first mst-length
            // characters must match. For example, mst "0101234567" accepts "0101234567" and
            // "0101234567001", but not "010123".
            if ((TTinChung.mst.Length >= isoTemp[1].Length && !isoTemp[1].Equals(TTinChung.mst))
                 || (TTinChung.mst.Length < isoTemp[1].Length && !isoTemp[1].Substring(0, TTinChung.mst.Length).Equals(TTinChung.mst))) {
                HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                return false;
            }
            #endregion
            #region [Ngày ký]
            if (HTKKFormater.isNullString(isoTemp[2])) {
                HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                return false;
            }
            DateTime chkk = DateTime.Now;
            // The third part is normalised with toDateDDMMYYYY and must then parse as dd/MM/yyyy.
            string isCheckDate = HTKKFormater.toDateDDMMYYYY(isoTemp[2], false);
            if (!HTKKFormater.IsDateTime(isCheckDate, "dd/MM/yyyy", out chkk)) {
                HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                return false;
            }

            #endregion
            #region [Số thứ tự]
            // The fourth part must be non-empty and must not convert to 0. With a default of 0,
            // "0" fails, and text that does not convert also fails.
            if (HTKKFormater.isNullString(isoTemp[3]) || (!HTKKFormater.isNullString(isoTemp[3]) && ConvertHelpers.ConvertToInt(isoTemp[3], 0) == 0)) {
                HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                return false;
            }
            #endregion
        } else {
            HTKKFile.SetNodeBackGroundPink(sView, rowMaHopDong - 1, colMaHopdong - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
            return false;
        }
        return true;
    }
    /// <summary>
    ///  nếu mã hợp đồng trùng thì copy dòng hợp đồng khai kê thì dòng Ký qua
    /// </summary>
    public void Set1RowHDToAllRowKy(FarPoint.Win.Spread.SheetView sView, KeyValuePair<string, List<int>> hopDong, int colStt, int colCopy, string valueCopy, string valueHD) {
        // Reads the STT text of the contract row, the first row in the list.
        string rowId = sView.Cells[hopDong.Value[0] - 1, colStt - 1].Text.Trim();

        if (string.IsNullOrEmpty(rowId)) return;

        // Only the first character of the STT is compared, so a valueHD longer than one character
        // never matches.
        if (rowId.Substring(0, 1) == valueHD) {//03.0
            // Index 0 is the contract row and is skipped; each payment row gets the text, and its
            // height is refit to the new content.
            for (int i = 1; i < hopDong.Value.Count; i++) {
                int rowCurr = hopDong.Value[i];
                sView.Cells[rowCurr - 1, colCopy - 1].Text = valueCopy;
                GeneralFunctions.SetRowHeight(sView, rowCurr);
            }
        }
    }

    /// <summary>
    /// nếu dòng kế là dòng tự sinh không vắt năm, dòng hiện tại vắt năm và mã HD dòng kế khác 02, 03
    /// thì đổi mã dòng hiện tại thành 02 và mã dòng cách 2 dòng phía trên thành 03
    /// </summary>
    public void ResetDongThanhToanCuoiCung(FarPoint.Win.Spread.SheetView sView, int row, int colTenHD, int colMaHD, 
        int colTemVatNam, int colTemTuSinh) {

        //lấy temp de xoa
        String lstTemVatNamTruoc = sView.Cells[row - 1, colTemVatNam - 1].Text.Trim();
        // Index `row` is the row below the given 1-based row. Its year-split and self-generated
        // flags are read, while `row - 1` is the given row itself.
        String lstTemVatNam = sView.Cells[row , colTemVatNam - 1].Text.Trim();
        String lstTemTuSinh = sView.Cells[row, colTemTuSinh - 1].Text.Trim();

        //lấy giá trị mã HD hiện tại
        if (lstTemTuSinh == "1" && lstTemVatNamTruoc == "1" && lstTemVatNam != "1") {
            string valueHd = sView.Cells[row, colMaHD - 1].Text.Trim();
            // Applies only when the given row is split across years and the row below is a
            // generated row that is not. The row below must also not already carry code "02" or
            // "03".
            if ( valueHd != MA_KY_THANH_TOAN 
                && valueHd != MA_KY_THANH_TOAN_CUOI_CUNG) {
                //thay mã thay đổ loại giao dich,
                sView.Cells[row - 1, colMaHD - 1].Text = MA_KY_THANH_TOAN; //"02"
                sView.Cells[row - 1, colTenHD - 1].Text = "";

                // `row - 3` is two rows above the given row, so the given 1-based row must be at
                // least 3.
                sView.Cells[row - 3, colMaHD - 1].Text = MA_KY_THANH_TOAN_CUOI_CUNG; //"03";
                sView.Cells[row - 3, colTenHD - 1].Text = dicDMHopDongTmp[MA_KY_THANH_TOAN_CUOI_CUNG]; //"Hợp đồng/Thanh toán cuối cùng"
            }
        }
    }



    /// <summary>
    /// dòng hợp đồng được tích khi tất cả các dòng ký được tích
    /// </summary>
    public void CheckChiTieu23BoTichDongHD(FarPoint.Win.Spread.SheetView sView, List<int> hopDong, int colCaNhanPhaiNopThue) {
        // Element 0 is the contract row; the remaining elements are its payment rows.
        if (hopDong.Count == 0) return;
        int rowCapNhat = hopDong[0];
        int demCheck = 0;
        for (int k = 1; k < hopDong.Count; k++) {
            int rowTiep = hopDong[k];
            // An empty cell converts to false, so an unfilled check box counts as unchecked.
            bool isCheckRow = Convert.ToBoolean(sView.Cells[rowTiep - 1, colCaNhanPhaiNopThue - 1].Value);
            if (isCheckRow) demCheck++;
        }

        // The contract row is checked only when every payment row is. With no payment rows, 0
        // equals 0, so it becomes checked. For example, two of three checked gives false.
        if (demCheck == (hopDong.Count - 1)) sView.Cells[rowCapNhat - 1, colCaNhanPhaiNopThue - 1].Value = true;
        else {
            sView.Cells[rowCapNhat - 1, colCaNhanPhaiNopThue - 1].Value = false;
        }

    }

    /// <summary>
    /// Errors such as the next two rows lying past the sheet end, or dates splitDay cannot handle,
    /// are logged and swallowed.
    /// </summary>
    public void CheckDongConCaNhanPhaiNopThue(FarPoint.Win.Spread.SheetView sView, int colSTT, int row,
        int colVatNam, int colTuNgay, int colDenNgay, HTKKCMCSheetInfo sInfo) {
        try {
            //Nếu từ ngày và đến ngày cùng năm, 3 dòng cùng số thứ tự và dòng 2, 3 có vắt năm
            //thì xóa dữ liệu dòng 2, 3
            string lstTuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
            string lstDenNgay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
            // Does nothing until both dates are filled.
            if (string.IsNullOrEmpty(lstTuNgay) || string.IsNullOrEmpty(lstDenNgay)) return;

            string val = sView.Cells[row - 1, colSTT - 1].Text.Trim();
            // The part before the first '.' of the STT groups the given row with the next two; all
            // three must share it.
            string[] dic = val.Split('.');
            string val1 = sView.Cells[row, colSTT - 1].Text.Trim();
            string[] dic1 = val1.Split('.');
            string val2 = sView.Cells[row + 1, colSTT - 1].Text.Trim();
            string[] dic2 = val2.Split('.');

            string valueRow1 = sView.Cells[row, colVatNam - 1].Text.Trim();
            string valueRow2 = sView.Cells[row + 1, colVatNam - 1].Text.Trim();
            // Same year in both dates, both following rows flagged as split across years, and all
            // three rows in one group. This means the split rows no longer apply.
            if (splitDay(lstTuNgay)[2] == splitDay(lstDenNgay)[2] 
                && valueRow1 == "1" && valueRow2 == "1"
                && dic[0] == dic1[0] && dic[0] == dic2[0]) {
                
                // Clears data starting at the first row below the given one, with a count argument
                // of 2. The existing comment names these as rows 2 and 3 of the group.
                GeneralFunctions.RemoveDataRows(sView, 0, row, 2, sInfo);
            }

        } catch (Exception ex) {
            HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
        }
    }
    /// <summary>
    /// Called from LockUnLockDongHopDongHoacKy for each payment row; it has no try block, so its
    /// exceptions are logged by that caller's handler.
    /// </summary>
    public void Neu1Trong2DongVatNamTichThiDongTrenAnTheo(FarPoint.Win.Spread.SheetView sView, int colSTT, int colTemVatNam, 
        int rowKy,int colCaNhanThuocDienPhaiNopThue, int colTuNgay, int colDenNgay) {
        string val = sView.Cells[rowKy - 1, colSTT - 1].Text.Trim();
        string[] dic = val.Split('.');
        string val1 = sView.Cells[rowKy, colSTT - 1].Text.Trim();
        string[] dic1 = val1.Split('.');
        string val2 = sView.Cells[rowKy + 1, colSTT - 1].Text.Trim();
        string[] dic2 = val2.Split('.');

        string valueVatNamRow1 = sView.Cells[rowKy, colTemVatNam - 1].Text.Trim();
        string valueVatNamRow2 = sView.Cells[rowKy + 1, colTemVatNam - 1].Text.Trim();
        string lstTuNgay = sView.Cells[rowKy - 1, colTuNgay - 1].Text.Trim();
        string lstDenNgay = sView.Cells[rowKy - 1, colDenNgay - 1].Text.Trim();
        // This is the opposite case from CheckDongConCaNhanPhaiNopThue: the dates fall in
        // different years, and the next two rows of the same group are both split-year rows.
        if (splitDay(lstTuNgay)[2] != splitDay(lstDenNgay)[2]
            && valueVatNamRow1 == "1" && valueVatNamRow2 == "1"
                && dic[0] == dic1[0] && dic[0] == dic2[0]) {
            // The given row is checked only when both split-year rows below it are checked;
            // otherwise it is unchecked. Empty cells convert to false.
            if (Convert.ToBoolean(sView.Cells[rowKy, colCaNhanThuocDienPhaiNopThue - 1].Value)
                && Convert.ToBoolean(sView.Cells[rowKy + 1, colCaNhanThuocDienPhaiNopThue - 1].Value))
                sView.Cells[rowKy - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = true;
            else
                sView.Cells[rowKy - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = false;
        }
    }

    #endregion them dong 20/12/2021
}}
