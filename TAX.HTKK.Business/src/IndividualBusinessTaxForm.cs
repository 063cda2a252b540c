using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Globalization;
using HTKKDanhmuc;
using HTKKSerializer;
using System.Security.Policy;

namespace TAX.HTKK.Business
{
    public class IndividualBusinessTaxForm
    {
        private static string fmlCt19 = "R40+AD40";
        private static string fmlCt20 = "R41+AD41";
        private static string fmlCt21 = "R42+AD42";
        private static string fmlCt22 = "R43+AD43";
        private static string fmlCt23 = "R44+AD44";
        private static string fmlCt24 = "R46+AD46";
        private static string fmlCt25 = "R47+AD47";
        private static string fmlCt26 = "R48+AD48";
        private static string fmlCt27 = "R49+AD49";
        private static string fmlCt28 = "R50+AD50";
        private static string fmlCt29 = "R52+AD52";
        private static string fmlCt31 = "R54+AD54";
        private static string fmlCt33 = "R57+AD57";
        private static string fmlCt34 = "R58+AD58";
        private static string fmlCt35 = "R59+AD59";
        private static string fmlCt36 = "R60+AD60";
        private static string fmlCt37 = "R61+AD61";

        /// <summary>
        /// Maps the lookup text of a resource row to its full field array. GetDMKhoangSan and
        /// GetDMKSBVMT key it by display name, while GetDMKhoangSanNew keys it by the composite id.
        /// That is why CellEditchange_0 scans its values by name for tain1 rows but looks keys up
        /// directly for tain2 rows.
        /// </summary>
        Dictionary<string, string[]> dicDMKhoangSan = new Dictionary<string, string[]>();
        /// <summary>
        /// Maps a 1-based position string such as "3" to a unit name. GetDMDonVi and GetDMTTDBDonVi
        /// both fill it, and once it is non-empty either of them returns it without reading a file.
        /// </summary>
        Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();
        /// <summary>
        /// Each dictionary ending in Tmp maps a code to the text a combobox shows, and it is the
        /// value its loader returns. Its Count is the only loaded flag, so a load that finds no
        /// rows leaves it empty and the next call reads the files again.
        /// </summary>
        Dictionary<string, string> dicDMKhoangSanTmp = new Dictionary<string, string>();
        /// <summary>
        /// Maps a BVMT goods name to its field array, with the id in field 0. The bvmt branch of
        /// CellEditchange_0 looks it up by the exact cell text.
        /// </summary>
        Dictionary<string, string[]> dicDMThueBVMT = new Dictionary<string, string[]>();
        Dictionary<string, string> dicDMThueBVMTTmp = new Dictionary<string, string>();

        /// <summary>
        /// Maps a business-line name to its field array, with the id first. CellEditchange_0 looks
        /// it up by the cell text when column F changes on sheet 0.
        /// </summary>
        Dictionary<string, string[]> dicDMNganhNgheKD = new Dictionary<string, string[]>();
        Dictionary<string, string> dicDMNganhNgheKDTmp = new Dictionary<string, string>();

        /// <summary>
        /// Maps a business-group name to its field array. CellEditchange_1 copies fields 0, 2 and 3
        /// into W, X and Y when column K changes on sheet 1.
        /// </summary>
        Dictionary<string, string[]> dicDMNhomNganhNgheKD = new Dictionary<string, string[]>();
        Dictionary<string, string> dicDMNhomNganhNgheKDTmp = new Dictionary<string, string>();

        /// <summary>
        /// Maps the display text "name (rate%)" or "name (rate %)" to the catalogue fields. In both
        /// loader formats the code is field 1 and the rate is field 4.
        /// </summary>
        Dictionary<string, string[]> dicDMThueDB = new Dictionary<string, string[]>();
        Dictionary<string, string> dicDMThueDBTmp = new Dictionary<string, string>();

        /// <summary>
        /// Maps a resource name to an eight-field array; the name has its code appended when
        /// several items share it. CellEditchange_0 switches to this dictionary for tain2 rows when
        /// IS_DM_MOI is "1".
        /// </summary>
        Dictionary<string, string[]> dicDMKSBVMT = new Dictionary<string, string[]>();
        Dictionary<string, string> dicDMKSBVMTTmp = new Dictionary<string, string>();

        /// <summary>
        /// Catalogue items kept by GetDMKhoangSanNew, each with its id rewritten to the composite
        /// key. getDonGia finds items by that key, while Validate_0, validateTaiNguyen and
        /// FinishImportXML find them by code (ma).
        /// </summary>
        List<CatalogItem> _dmKSData = new List<CatalogItem>();
        /// <summary>
        /// Items kept by GetDMKSBVMTNew, also with composite ids. GetItemDm_GetDMKSBVMT is the only
        /// member that hands them out.
        /// </summary>
        List<CatalogItem> _dmBVMTData = new List<CatalogItem>();
        bool _isDmMoi = false;
        /// <summary>
        /// Period year and type, copied in by PreBindData. The old-format loaders drop every row
        /// when this pair matches one yearly period. Both fields start empty, so no row is dropped
        /// before PreBindData has run.
        /// </summary>
        string namKK = "";
        string kieuKyKK = "";
        /// <summary>
        /// Provincial price file paths gathered by GetDMKhoangSanNew from every new-format
        /// catalogue entry. Entries are only added, with repeats filtered out, and the whole list
        /// is passed to GeneralFunctions.getDmTaiNguyenForTinh together with the period.
        /// </summary>
        List<String> pathDonGiaTinh = new List<String>();

        /// <summary>
        /// Header info stored by AutoBindData_0. ThayDoiCacHinhThucKeKhai reads it whenever
        /// isDefault is true, so AutoBindData_0 must have run first or reading the header values
        /// throws.
        /// </summary>
        private HTKKHeaderInfo _HeaderInfo = null;
        /// <summary>
        /// Refresh_1 and Refresh_2 pass this stored period to
        /// CheckChonPhuLucVaHinhThucKhongThoaMan, because those hooks receive no period argument.
        /// </summary>
        private HTKKPeriodInfo _PeriodInfo = null;
        /// <summary>
        /// Resolves the codes 0532 and 0560 to 0565 to message text for the filing-option checks.
        /// The path is relative to the process working directory.
        /// </summary>
        private XMLMessage _xmlMessage = new XMLMessage("../Project/Message.xml");

        #region localVar
        //Vùng I: Thông tin về người nộp thuế
        #region Vùng I: Thông tin về người nộp thuế
        int[] HKD_CNKDNopThueKhoan = GeneralFunctions.ArrayCellId("B_6");
        /// <summary>
        /// ArrayCellId yields {column, row}, both 0-based. That is why cells are read as
        /// Cells[id[1], id[0]] and why a 1-based iRow is compared with id[1] + 1. These fields and
        /// the one above are the six filing-option checkboxes in column B, on rows 6 to 17.
        /// </summary>
        int[] CNKDNopPs = GeneralFunctions.ArrayCellId("B_8");
        int[] TCCNKhaiNopThay = GeneralFunctions.ArrayCellId("B_10");
        int[] HKD_CNKDNopKeKhai = GeneralFunctions.ArrayCellId("B_13");
        int[] HKD_CNKD_NNXDDoanhThu = GeneralFunctions.ArrayCellId("B_15");
        int[] HKDChuyenDoiPpTinhThue = GeneralFunctions.ArrayCellId("B_17");

        /// <summary>
        /// ColumnLettersToIndex gives 1-based numbers, so they compare directly with the iCol of
        /// the change handlers and take - 1 when used as a Cells index.
        /// </summary>
        int colB = HTKKFile.ColumnLettersToIndex("B");
        int[] ct04 = GeneralFunctions.ArrayCellId("F_46");
        int[] ct05 = GeneralFunctions.ArrayCellId("G_48");
        int[] ct06 = GeneralFunctions.ArrayCellId("F_50");
        int[] ct07 = GeneralFunctions.ArrayCellId("F_52");
        int[] ct09 = GeneralFunctions.ArrayCellId("F_63");
        int[] ct13a = GeneralFunctions.ArrayCellId("H_92");
        int[] ct14 = GeneralFunctions.ArrayCellId("E_94");
        int[] ct15 = GeneralFunctions.ArrayCellId("J_94");
        int[] ct16 = GeneralFunctions.ArrayCellId("Q_94");
        int[] ct17 = GeneralFunctions.ArrayCellId("J_96");
        int[] ct17_1 = GeneralFunctions.ArrayCellId("S_96");
        int[] ct22 = GeneralFunctions.ArrayCellId("I_169");
        int[] ct23 = GeneralFunctions.ArrayCellId("I_171");
        int[] ct24 = GeneralFunctions.ArrayCellId("E_173");
        int[] ct25 = GeneralFunctions.ArrayCellId("E_175");
        int[] ct26 = GeneralFunctions.ArrayCellId("J_175");
        int[] ct27 = GeneralFunctions.ArrayCellId("Q_175");
        int[] ct28a = GeneralFunctions.ArrayCellId("L_212");
        int[] ct29a = GeneralFunctions.ArrayCellId("L_214");
        int[] ct30a = GeneralFunctions.ArrayCellId("L_216");
        int[] ct31a = GeneralFunctions.ArrayCellId("L_218");
        int[] ct28b = GeneralFunctions.ArrayCellId("P_212");
        int[] ct29b = GeneralFunctions.ArrayCellId("P_214");
        int[] ct30b = GeneralFunctions.ArrayCellId("P_216");
        int[] ct31b = GeneralFunctions.ArrayCellId("P_218");
        int[] ct28c = GeneralFunctions.ArrayCellId("T_212");
        int[] ct29c = GeneralFunctions.ArrayCellId("T_214");
        int[] ct30c = GeneralFunctions.ArrayCellId("T_216");
        int[] ct31c = GeneralFunctions.ArrayCellId("T_218");
        int[] ct28d = GeneralFunctions.ArrayCellId("X_212");
        int[] ct29d = GeneralFunctions.ArrayCellId("X_214");
        int[] ct30d = GeneralFunctions.ArrayCellId("X_216");
        int[] ct31d = GeneralFunctions.ArrayCellId("X_218");

        /// <summary>
        /// Column AA of row 36 receives PeriodInfo.ToChucKhaiThay in AutoBindData_0.
        /// </summary>
        int colTCKhaiThay = HTKKFile.ColumnLettersToIndex("AA");
        int colAB = HTKKFile.ColumnLettersToIndex("AB");
        int colAM = HTKKFile.ColumnLettersToIndex("AM");
        /// <summary>
        /// AC and AD of row 36 hold the managing tax office name and code. LockAndDeleteNN also
        /// clears AC on the template row of table 0.
        /// </summary>
        int colAC = HTKKFile.ColumnLettersToIndex("AC");
        int colAD = HTKKFile.ColumnLettersToIndex("AD");

        //Ẩn hiện phụ lục
        int[] cellCoPhuLuc = GeneralFunctions.ArrayCellId("AE_36");

        // tem CQTQL
        private int rowTem36 = 36;

        //Văn phòng giao dịch ngân hàng, doanh nghiệp nước ngoài và nhà thầu nước ngoài hoạt động tại VN
        string pathCt18b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDChuaDangKyThue/ct18b_tenQuocTich";
        //Nơi cấp
        string pathCt18c2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDChuaDangKyThue/ct18c_2_noiCap_ten";

        //Nơi cấp
        string pathCt18d2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct18d_2_noiCap_ten";
        //Nơi thường trú
        string pathCt18e2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct18e_2_noiCap_ten";

        int colCongThucCot28_31_b = HTKKFile.ColumnLettersToIndex("AG");
        int colCongThucCot28_31_d = HTKKFile.ColumnLettersToIndex("AH");

        int colMaNhom = HTKKFile.ColumnLettersToIndex("AE");

        #endregion

        #endregion

        #region PreBindData
        /// <summary>
        /// Ham xu ly truoc khi do du lieu tu Xml len form
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // The pair is kept for the old-format catalogue loaders. If PeriodInfo is null,
                // the exception is logged and both fields keep their earlier values.
                namKK = PeriodInfo.Nam;
                kieuKyKK = PeriodInfo.KieuKy;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region AutoBindData
        /// <summary>
        /// Binds sheet 0 after loading. It records the filer organisation and the tax office,
        /// applies the locks for the period type and filing type, and finally re-checks the ticked
        /// options against the appendix sheets. Any exception is logged and the rest of the binding
        /// is skipped.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Both are kept for later hooks: ThayDoiCacHinhThucKeKhai reads _HeaderInfo when
                // it fills defaults, and the Refresh hooks pass _PeriodInfo on. This hook
                // therefore has to run before them.
                _HeaderInfo = HeaderInfo;
                _PeriodInfo = PeriodInfo;
                // Stored row and column numbers are 1-based, while the Cells indexer is 0-based,
                // hence the - 1 here and throughout.
                sView.Cells[rowTem36 - 1, colTCKhaiThay - 1].Text = PeriodInfo.ToChucKhaiThay;
                CheckPhuLuc(sView.FpSpread, ToKhaiInfo);

                // The tax office name and code are filled only while the cell is empty, so a value
                // loaded from a saved file is kept.
                if (string.IsNullOrEmpty(sView.Cells[rowTem36 - 1, colAC - 1].Text.Trim()))
                {
                    // With no office code in the period info, both cells stay as they are.
                    if (!string.IsNullOrEmpty(PeriodInfo.maCQTQuanLy))
                    {
                        sView.Cells[rowTem36 - 1, colAC - 1].Text = PeriodInfo.tenCQTQuanLy;
                        sView.Cells[rowTem36 - 1, colAD - 1].Text = PeriodInfo.maCQTQuanLy;
                    }
                }

                string valueHKD_CNKDNopThueKhoan = sView.Cells[ct04[1], ct04[0]].Text.Trim();
                string valueHKD_CNKD_NNXDDoanhThu = sView.Cells[ct22[1], ct22[0]].Text.Trim();

                // isDefault is true when the field matching the chosen filing type is still empty.
                // Only then are header values written into the form; otherwise just the locks are
                // applied.
                bool isDefault;
                // Convert.ToBoolean of a null checkbox Value gives false, so a box that was never
                // set counts as unticked.
                if (Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value))
                {
                    isDefault = string.IsNullOrEmpty(valueHKD_CNKD_NNXDDoanhThu) ? true : false;
                    // The period rules run first because they may set the tick values that
                    // ThayDoiCacHinhThucKeKhai reads next to pick its branch.
                    RangBuocKyTinhThueHinhThucKeKhai(sView, PeriodInfo, isDefault);
                    ThayDoiCacHinhThucKeKhai(sView, ToKhaiInfo, PeriodInfo, isDefault);
                }
                else
                {
                    // Both branches make the same two calls; the only difference is which cell
                    // decides isDefault.
                    isDefault = string.IsNullOrEmpty(valueHKD_CNKDNopThueKhoan) ? true : false;
                    RangBuocKyTinhThueHinhThucKeKhai(sView, PeriodInfo, isDefault);
                    ThayDoiCacHinhThucKeKhai(sView, ToKhaiInfo, PeriodInfo, isDefault);
                }
                // This runs last so the pink marks reflect the locks and values just set.
                CheckChonPhuLucVaHinhThucKhongThoaMan(sView, PeriodInfo, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Only the appendix flag in AE36 is refreshed here; no locks, defaults or values
                // change.
                CheckPhuLuc(sView.FpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        void SetFormula(SheetView sView)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        void ResetFormula(SheetView sViewTK)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region CellEditchange
        /// <summary>
        /// Ham xu ly su kien khi bang tinh tren sheetview1 co su thay doi
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // All work is on sheet 0. Each region below tests iCol on its own, so an edit in
                // column C runs the ttdb, tain1, bvmt, tain2 and lock regions in turn. The type
                // tag in AC decides which of the first four writes anything.
                SheetView sViewTK = winFpSpread.Sheets[0];
                int colUpdate = HTKKFile.ColumnLettersToIndex("F");//0
                int colNgayKTNNT = HTKKFile.ColumnLettersToIndex("E");//1
                int colMaCQT = HTKKFile.ColumnLettersToIndex("C");
                int colDVT = HTKKFile.ColumnLettersToIndex("Q");

                int colTCCNKhaiThay = HTKKFile.ColumnLettersToIndex("AC");
                int colThucHien = HTKKFile.ColumnLettersToIndex("AB");
                int colT14 = HTKKFile.ColumnLettersToIndex("K");
                int colT16 = HTKKFile.ColumnLettersToIndex("M");
                int colT18 = HTKKFile.ColumnLettersToIndex("U");
                int colT_STD = HTKKFile.ColumnLettersToIndex("H");
                int colT_MAKS = HTKKFile.ColumnLettersToIndex("J");
                int colT_18_BVMT = HTKKFile.ColumnLettersToIndex("W");
                int colXVT = HTKKFile.ColumnLettersToIndex("AD");
                int colThueTTDBBVMT = HTKKFile.ColumnLettersToIndex("AE");

                #region t13 - Ngành nghề kinh doanh chính năm xin giảm
                // Column F takes a business line. The text shown is the name key of
                // dicDMNganhNgheKD, and field 0 of its array, the catalogue id, is copied to AC on
                // the same row.
                if (iCol == colUpdate)
                {
                    // The indexer throws KeyNotFoundException for text not in the catalogue. The
                    // catch then logs it and skips the rest of this handler.
                    var arr = dicDMNganhNgheKD[sViewTK.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                    // For the catalogue row "11###Trade###1", choosing "Trade" writes "11" to AC.
                    // An array with a single field writes nothing.
                    if (arr.Length > 1)
                    {
                        sViewTK.Cells[(int)iRow - 1, colTCCNKhaiThay - 1].Text = arr[0];
                    }
                }
                #endregion

                #region t13 - Hàng hóa, dịch vụ
                if (iCol == colMaCQT)
                {
                    // Column AC holds a type tag that decides which catalogue the code column is
                    // looked up in: "ttdb", "tain1", "bvmt" or "tain2".
                    if (sViewTK.Cells[(int)iRow - 1, colTCCNKhaiThay - 1].Text.Trim() == "ttdb" && !string.IsNullOrEmpty(sViewTK.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()))
                    {
                        var arr = dicDMThueDB[sViewTK.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                        // The check is Length > 3, yet arr[4] is read below. A four-field row
                        // throws and is logged.
                        if (arr.Length > 3)
                        {
                            // In the new format the array is id, code, name, unit and rate. K and
                            // AB get the code, M the unit, and U the rate as a number. In the old
                            // format, field 3 is whatever the XML row holds in that position.
                            sViewTK.Cells[(int)iRow - 1, colT14 - 1].Value = arr[1];
                            sViewTK.Cells[(int)iRow - 1, colT16 - 1].Value = arr[3];
                            sViewTK.Cells[(int)iRow - 1, colT18 - 1].Value = ConvertHelpers.ConvertToDouble(arr[4]);
                            sViewTK.Cells[(int)iRow - 1, colThucHien - 1].Value = arr[1];//Mã tham chiếu thuế TTĐB
                            // The sub-item code is asked of GetMaTieuMucByMaHH with kind "TTDB".
                            // FinishImportXML makes the same call for rows whose tag is none of
                            // bvmt, tain1 and tain2.
                            string tieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(arr[1], "TTDB");
                            sViewTK.Cells[(int)iRow - 1, colThueTTDBBVMT - 1].Value = tieuMuc;
                        }
                    }
                }
                #endregion

                #region t17 - Hàng hóa, dịch vụ (thuộc đối tượng chịu thuế tài nguyên)
                if (iCol == colMaCQT)
                {
                    if (sViewTK.Cells[(int)iRow - 1, colTCCNKhaiThay - 1].Text.Trim() == "tain1")
                    {
                        // The tab and cell marks are reset first, so a previous price error clears
                        // when the user picks another item.
                        winFpSpread.TabStrip[0].BackColor = Color.White;
                        HTKKFile.RemoveValidate(sViewTK, (int)iRow - 1, colMaCQT - 1, false);

                        string value = sViewTK.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        // Scanning the values works with both key layouts: names from
                        // GetDMKhoangSan and composite ids from GetDMKhoangSanNew.
                        foreach (KeyValuePair<string, string[]> item in dicDMKhoangSan)
                        {
                            var arrGetID = item.Value;
                            // The resource lookup matches by display name in field 2, not by key,
                            // so all catalogue rows with that name are written in turn and the
                            // last one wins.
                            if (arrGetID[2].Trim().Equals(value))
                            {
                                if (arrGetID.Length > 3)
                                {
                                    if (arrGetID.Length > 2)
                                    {
                                        // A CQT price of zero or missing still fills the row, but
                                        // the code cell is marked pink.
                                        if (ConvertHelpers.ConvertToInt(arrGetID[4], 0) == 0)//loi: don gia cqt = 0
                                        {
                                            // The message text comes from cell E_36. Validate_0
                                            // uses the same cell when a catalogue item has no
                                            // rate, so both paths show the same message.
                                            string loi = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_36"));
                                            HTKKFile.SetNodeBackGroundPink(sViewTK, (int)iRow - 1, colMaCQT - 1, loi, 0);
                                            winFpSpread.TabStrip[0].BackColor = Color.Pink;
                                        }
                                        // Mapping from the eight-field array of GetDMKhoangSanNew:
                                        // H, AB and AD get the code in field 1, J the unit in
                                        // field 3, U the rate in field 4, and AE the sub-item code
                                        // in field 7.
                                        sViewTK.Cells[(int)iRow - 1, colT_STD - 1].Value = arrGetID[1];
                                        sViewTK.Cells[(int)iRow - 1, colT_MAKS - 1].Value = arrGetID[3];
                                        sViewTK.Cells[(int)iRow - 1, colT18 - 1].Value = ConvertHelpers.ConvertToDouble(arrGetID[4]);
                                        sViewTK.Cells[(int)iRow - 1, colThucHien - 1].Value = arrGetID[1];
                                        sViewTK.Cells[(int)iRow - 1, colXVT - 1].Value = arrGetID[1];
                                        // Only eight-field rows carry a sub-item code; shorter
                                        // rows clear it.
                                        sViewTK.Cells[(int)iRow - 1, colThueTTDBBVMT - 1].Value = arrGetID.Length == 8 ? arrGetID[7] : "";

                                        #region Hiển thị Đơn giá
                                        // item.Key is the composite key, equal to the id of the
                                        // matching _dmKSData entry, so getDonGia returns that
                                        // entry's CQT price. For key "7_0101_5_100_250" Q gets
                                        // 250; without a positive price Q gets 0.
                                        double donGia = getDonGia(item.Key);
                                        sViewTK.Cells[(int)iRow - 1, colDVT - 1].Value = donGia;
                                        #endregion
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion

                #region t18 - Hàng hóa, dịch vụ (thuộc đối tượng chịu thuế BVMT)
                if (iCol == colMaCQT)
                {
                    // An empty cell skips the lookup for bvmt rows. Any other text missing from
                    // dicDMThueBVMT throws, and the exception is logged.
                    if (sViewTK.Cells[(int)iRow - 1, colTCCNKhaiThay - 1].Text.Trim() == "bvmt" && !string.IsNullOrEmpty(sViewTK.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()))
                    {
                        var arr = dicDMThueBVMT[sViewTK.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                        if (arr.Length > 1)
                        {
                            // Field 0, the id, goes to H, AB and AD; field 2 goes to J and field 3
                            // to Q as text. The sub-item code is looked up under kind BVMT.
                            sViewTK.Cells[(int)iRow - 1, colT_STD - 1].Value = arr[0];
                            sViewTK.Cells[(int)iRow - 1, colT_MAKS - 1].Value = arr[2];
                            sViewTK.Cells[(int)iRow - 1, colDVT - 1].Text = arr[3];
                            sViewTK.Cells[(int)iRow - 1, colThucHien - 1].Value = arr[0];//Mã tham chiếu thuế BVMT
                            sViewTK.Cells[(int)iRow - 1, colXVT - 1].Value = arr[0];
                            string tieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(arr[0], "BVMT");
                            sViewTK.Cells[(int)iRow - 1, colThueTTDBBVMT - 1].Value = tieuMuc;
                        }
                    }
                }
                #endregion

                #region t21 - Khoáng sản theo nhóm hàng hóa dịch vụ (thuộc đối tượng chịu thuế BVMT)
                if (iCol == colMaCQT)
                {
                    // tain2 rows choose their catalogue from the period variable IS_DM_MOI and
                    // look the cell text up by key. TryGetValue leaves arrGetID null on a miss, so
                    // unknown text writes nothing instead of throwing.
                    if (sViewTK.Cells[(int)iRow - 1, colTCCNKhaiThay - 1].Text.Trim() == "tain2" && !string.IsNullOrEmpty(sViewTK.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()))
                    {
                        HTKKCMCSheetInfo sInfoPL = ToKhaiInfo.SheetInfos[0];
                        HTKKCMCTableInfo tInfoKQ = sInfoPL.Tables[4];
                        HTKKCMCTableCellInfo valueSourceCellTKTemp = tInfoKQ.RowsInfo.Cells.Find(x => x.Path.Equals("ct2_ten"));
                        bool isDMMoi = false;
                        // IS_DM_MOI equal to "1" switches the lookup to the KSBVMT catalogue.
                        if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count() > 0 && PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                        {
                            // dicVar values become text through ToString, so a numeric 1 and the
                            // string "1" both select the new catalogue.
                            var check = PeriodInfo.dicVar["IS_DM_MOI"].ToString();
                            if (check == "1")
                                isDMMoi = true;
                        }
                        string[] arrGetID;
                        if (isDMMoi)
                        {
                            dicDMKSBVMT.TryGetValue(sViewTK.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out arrGetID);
                        }
                        else
                        {
                            dicDMKhoangSan.TryGetValue(sViewTK.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out arrGetID);
                        }
                        // Field 1 goes to H, AB and AD and field 3 goes to J. The sub-item code
                        // uses kind PBVMT, as FinishImportXML does for tain2 rows.
                        if (arrGetID != null && arrGetID.Length > 2)
                        {
                            sViewTK.Cells[(int)iRow - 1, colT_STD - 1].Value = arrGetID[1];
                            sViewTK.Cells[(int)iRow - 1, colT_MAKS - 1].Value = arrGetID[3];
                            sViewTK.Cells[(int)iRow - 1, colThucHien - 1].Value = arrGetID[1];
                            sViewTK.Cells[(int)iRow - 1, colXVT - 1].Value = arrGetID[1];
                            string tieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(arrGetID[1], "PBVMT");
                            sViewTK.Cells[(int)iRow - 1, colThueTTDBBVMT - 1].Value = tieuMuc;
                        }
                    }
                }
                #endregion

                #region Set lock colC
                // The range is from the first row of table 2 to the end of table 4. Column M is
                // editable only while column C has a value.
                if (iCol == colMaCQT
                    && iRow >= ToKhaiInfo.SheetInfos[0].Tables[2].Location.DataLocationTemplateRowStart
                    && iRow <= ToKhaiInfo.SheetInfos[0].Tables[4].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[4].RowsValues.Count)
                {
                    if (HTKKFormater.isNullString(sViewTK.Cells[(int)iRow - 1, colMaCQT - 1].Text))
                    {
                        sViewTK.Cells[(int)iRow - 1, colT16 - 1].Locked = true;
                    }
                    else
                        sViewTK.Cells[(int)iRow - 1, colT16 - 1].Locked = false;
                }
                #endregion

                #region Xoa cong thuc khi nhap tay

                // Clearing the formula and writing the value back keeps a hand-typed amount from
                // being replaced by the formula on recalculation.
                if (iCol == colT_18_BVMT)
                {
                    object valueT20_current = sViewTK.Cells[(int)iRow - 1, colT_18_BVMT - 1].Value;
                    // The value is read before the formula is cleared, so the cell keeps the
                    // number last computed or typed.
                    sViewTK.Cells[(int)iRow - 1, colT_18_BVMT - 1].Formula = "";
                    sViewTK.Cells[(int)iRow - 1, colT_18_BVMT - 1].Value = valueT20_current;
                }

                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles edits on sheet 1. Only column K, the business group, triggers any work.
        /// </summary>
        public void CellEditchange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[1];
                int colUpdate = HTKKFile.ColumnLettersToIndex("G");//0
                int colNgayKTNNT = HTKKFile.ColumnLettersToIndex("U");//1
                int colMaCQT = HTKKFile.ColumnLettersToIndex("N");
                int colDonGiaTinhThuePhi = HTKKFile.ColumnLettersToIndex("O");
                int colToKhaiNhap = HTKKFile.ColumnLettersToIndex("H");
                int colMaLoaiThue = HTKKFile.ColumnLettersToIndex("K");
                int colThueSuatTC = HTKKFile.ColumnLettersToIndex("M");
                int colThueSuatB = HTKKFile.ColumnLettersToIndex("N");
                int colThueSuatThapNhat = HTKKFile.ColumnLettersToIndex("O");
                int colThueSuatCaoNhat = HTKKFile.ColumnLettersToIndex("P");
                int colDVT = HTKKFile.ColumnLettersToIndex("R");
                int colSoLuong = HTKKFile.ColumnLettersToIndex("T");
                int colThueSuat = HTKKFile.ColumnLettersToIndex("U");
                int colNgoaiTe = HTKKFile.ColumnLettersToIndex("V");
                int colTyGia = HTKKFile.ColumnLettersToIndex("W");
                int colSoTienThueXNK = HTKKFile.ColumnLettersToIndex("X");
                int colPhuocThu = HTKKFile.ColumnLettersToIndex("Y");
                int colMaHHoa = HTKKFile.ColumnLettersToIndex("P");

                #region t5 - Nhóm ngành nghề
                // The group name shown is the key. W gets field 0 as text, and X and Y get fields
                // 2 and 3 as numbers. CellChange_1 turns X and Y into percentages of the row
                // amount.
                if (iCol == colMaLoaiThue)
                {
                    // Rows without a catalogue match throw here, and the exception is logged.
                    var arrGetIDNhom = dicDMNhomNganhNgheKD[sViewTK.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];

                    if (arrGetIDNhom.Length > 2)
                    {
                        // arr[3] is read after only Length > 2 is checked, so three-field rows
                        // throw.
                        sViewTK.Cells[(int)iRow - 1, colTyGia - 1].Text = arrGetIDNhom[0];
                        sViewTK.Cells[(int)iRow - 1, colSoTienThueXNK - 1].Value = Convert.ToDouble(arrGetIDNhom[2]);
                        sViewTK.Cells[(int)iRow - 1, colPhuocThu - 1].Value = Convert.ToDouble(arrGetIDNhom[3]);
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region CellChange
        /// <summary>
        /// Ham xu ly su kien khi Cell tinh tren sheetview1 co thay doi thi tinh toan lai
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                int colUpdate = HTKKFile.ColumnLettersToIndex("F");//0
                int colNgayKTNNT = HTKKFile.ColumnLettersToIndex("E");//1
                int colMaCQT = HTKKFile.ColumnLettersToIndex("C");
                int colXVT = HTKKFile.ColumnLettersToIndex("AC");
                int colThueTTDBBVMT = HTKKFile.ColumnLettersToIndex("AB");
                int colT14 = HTKKFile.ColumnLettersToIndex("K");
                int colT16 = HTKKFile.ColumnLettersToIndex("M");
                int colT18 = HTKKFile.ColumnLettersToIndex("U");
                int colT_STD = HTKKFile.ColumnLettersToIndex("H");
                int colT_MAKS = HTKKFile.ColumnLettersToIndex("J");
                int colT15 = HTKKFile.ColumnLettersToIndex("Q");
                int colT19 = HTKKFile.ColumnLettersToIndex("W");
                int colT17 = HTKKFile.ColumnLettersToIndex("L");
                // ### is replaced by the 1-based row, so row 45 gets ROUND(M45*Q45,0).
                string cTinhTien = "ROUND(M###*Q###,0)";
                //set formula
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tInfo = sInfo.Tables[4];
                HTKKCMCDataLocation loc = tInfo.Location;
                // rowData is the 1-based first data row of table 4, the same base as iRow.
                int rowData = loc.DataLocationTemplateRowStart;
                // Formula handling applies only inside table 4 plus one row past its current
                // count.
                if (iRow >= rowData && iRow <= rowData + tInfo.RowsValues.Count)
                {
                    // Typing directly into W drops its formula; editing M or Q puts the formula
                    // back.
                    if (iCol == colT19)
                    {
                        object valueT20_current = sViewTK.Cells[(int)iRow - 1, colT19 - 1].Value;
                        sViewTK.Cells[(int)iRow - 1, colT19 - 1].Formula = "";
                        sViewTK.Cells[(int)iRow - 1, colT19 - 1].Value = valueT20_current;
                    }
                    else if (iCol == colT16 || iCol == colT15)
                    {
                        // Only the W cell of the edited row gets its formula back. Values that
                        // were typed into W on other rows stay as they are.
                        sViewTK.Cells[(int)iRow - 1, colT19 - 1].Formula = cTinhTien.Replace("###", ((int)iRow).ToString());
                    }
                }
                #region Tài nguyên - Update DMKS
                if (iCol == colT15)
                {
                    // Here AC holds the row type tag, the same column that CellEditchange_0 reads
                    // to choose a catalogue.
                    if (sViewTK.Cells[(int)iRow - 1, colXVT - 1].Text.Trim() == "tain1")
                    {
                        // validateTaiNguyen re-checks the Q price against the catalogue and only
                        // marks the cell. The tab colour and level are left to Validate_0.
                        validateTaiNguyen(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow, iCol);
                    }
                }
                #endregion

                List<HTKKCMCTableInfo> tablesInfo = ToKhaiInfo.SheetInfos[0].Tables;
                // The loop runs twice, renumbering only the last two tables of the main sheet.
                for (int i = tablesInfo.Count - 1; i > tablesInfo.Count - 3; i--)
                {
                    SheetView sheetView = winFpSpread.Sheets[0];
                    HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[0].Tables[0];
                    // Renumbering runs after every change, whatever column was edited, so the
                    // sequence column stays correct once rows have been added or removed.
                    fpSpReindexingTableTemplate(winFpSpread.Sheets[0], tablesInfo[i]);
                }

                #region công thức cot 28 - 31
                SheetView sheetViewPL = winFpSpread.Sheets[0];
                string maPhanNhom = sViewTK.Cells[(int)iRow - 1, colMaNhom - 1].Text.Trim();
                // Every cell below table 0 shifts down by its extra rows. countTableNoiDungToKhai
                // is that shift, i.e. row count minus the template row.
                var countTableNoiDungToKhai = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;

                // iCol is 1-based and the stored column is 0-based. The b and d cells copy their
                // helper-column values only for the row whose group code matches.
                if (iCol == ct28a[0] + 1 && maPhanNhom == "01")
                    sheetViewPL.Cells[ct28b[1] + countTableNoiDungToKhai, ct28b[0]].Value = sheetViewPL.Cells[ct28b[1] + countTableNoiDungToKhai, colCongThucCot28_31_b - 1].Value;
                if (iCol == ct29a[0] + 1 && maPhanNhom == "02")
                    sheetViewPL.Cells[ct29b[1] + countTableNoiDungToKhai, ct29b[0]].Value = sheetViewPL.Cells[ct29b[1] + countTableNoiDungToKhai, colCongThucCot28_31_b - 1].Value;
                if (iCol == ct30a[0] + 1 && maPhanNhom == "03")
                    sheetViewPL.Cells[ct30b[1] + countTableNoiDungToKhai, ct30b[0]].Value = sheetViewPL.Cells[ct30b[1] + countTableNoiDungToKhai, colCongThucCot28_31_b - 1].Value;
                if (iCol == ct31a[0] + 1 && maPhanNhom == "04")
                    sheetViewPL.Cells[ct31b[1] + countTableNoiDungToKhai, ct31b[0]].Value = sheetViewPL.Cells[ct31b[1] + countTableNoiDungToKhai, colCongThucCot28_31_b - 1].Value;

                if (iCol == ct28c[0] + 1 && maPhanNhom == "01")
                    sheetViewPL.Cells[ct28d[1] + countTableNoiDungToKhai, ct28d[0]].Value = sheetViewPL.Cells[ct28c[1] + countTableNoiDungToKhai, colCongThucCot28_31_d - 1].Value;
                if (iCol == ct29c[0] + 1 && maPhanNhom == "02")
                    sheetViewPL.Cells[ct29d[1] + countTableNoiDungToKhai, ct29d[0]].Value = sheetViewPL.Cells[ct29c[1] + countTableNoiDungToKhai, colCongThucCot28_31_d - 1].Value;
                if (iCol == ct30c[0] + 1 && maPhanNhom == "03")
                    sheetViewPL.Cells[ct30d[1] + countTableNoiDungToKhai, ct30d[0]].Value = sheetViewPL.Cells[ct30c[1] + countTableNoiDungToKhai, colCongThucCot28_31_d - 1].Value;
                if (iCol == ct31c[0] + 1 && maPhanNhom == "04")
                    sheetViewPL.Cells[ct31d[1] + countTableNoiDungToKhai, ct31d[0]].Value = sheetViewPL.Cells[ct31c[1] + countTableNoiDungToKhai, colCongThucCot28_31_d - 1].Value;
                #endregion

                #region Thiết lập hình thức kê khai
                if (iCol == colB)
                {
                    // RangBuocGiuaHinhThucKeKhai runs first, so the ticks and locks it sets are
                    // what ThayDoiCacHinhThucKeKhai reads next.
                    RangBuocGiuaHinhThucKeKhai(sViewTK, PeriodInfo, (int)iRow);
                    string valueHKD_CNKDNopThueKhoan = sViewTK.Cells[ct04[1], ct04[0]].Text.Trim();
                    string valueHKD_CNKD_NNXDDoanhThu = sViewTK.Cells[ct22[1], ct22[0]].Text.Trim();
                    // isDefault is true only when the changed row lies from the first option row
                    // up to the row just after the conversion option.
                    bool isDefault = (iRow >= HKD_CNKDNopThueKhoan[1] + 1 &&
                        ((iRow >= HKDChuyenDoiPpTinhThue[1] + 2) ? false : true)) ? true : false;
                    // With B6 and B17 as the first and last options, isDefault above is true for
                    // edits in sheet rows 6 to 17 and false elsewhere. Both branches below make
                    // the same call.
                    if (Convert.ToBoolean(sViewTK.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value))
                    {
                        ThayDoiCacHinhThucKeKhai(sViewTK, ToKhaiInfo, PeriodInfo, isDefault);
                    }
                    else
                    {
                        ThayDoiCacHinhThucKeKhai(sViewTK, ToKhaiInfo, PeriodInfo, isDefault);
                    }

                    // The pink marks are redone after every change in column B, so they always
                    // follow the current ticks.
                    CheckChonPhuLucVaHinhThucKhongThoaMan(sViewTK, PeriodInfo, ToKhaiInfo);
                }
                #endregion

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[1];
                int colUpdate = HTKKFile.ColumnLettersToIndex("F");//0
                int colNgayKTNNT = HTKKFile.ColumnLettersToIndex("E");//1
                int colMaCQT = HTKKFile.ColumnLettersToIndex("C");
                int colGiaCQT = HTKKFile.ColumnLettersToIndex("G");
                int colXVT = HTKKFile.ColumnLettersToIndex("AC");
                int colThueTTDBBVMT = HTKKFile.ColumnLettersToIndex("AB");
                int colT14 = HTKKFile.ColumnLettersToIndex("K");
                int colT16 = HTKKFile.ColumnLettersToIndex("M");
                int colT18 = HTKKFile.ColumnLettersToIndex("U");
                int colT_STD = HTKKFile.ColumnLettersToIndex("H");
                int colT_MAKS = HTKKFile.ColumnLettersToIndex("J");

                int colThueTTDB = HTKKFile.ColumnLettersToIndex("N");
                int colGiaTD = HTKKFile.ColumnLettersToIndex("O");
                int colThueBVMT = HTKKFile.ColumnLettersToIndex("P");
                int colGiaBVMT = HTKKFile.ColumnLettersToIndex("R");
                int colCallVal = HTKKFile.ColumnLettersToIndex("W");
                //cot X,Y
                int[] cellId_X = GeneralFunctions.ArrayCellId("X_" + iRow);
                int[] cellId_Y = GeneralFunctions.ArrayCellId("Y_" + iRow);

                // ArrayCellId with "X_" or "Y_" plus the 1-based row gives the X or Y cell of the
                // edited row.
                double valueX = ConvertHelpers.ConvertToDouble(sViewTK.Cells[cellId_X[1], cellId_X[0]].Value);
                double valueY = ConvertHelpers.ConvertToDouble(sViewTK.Cells[cellId_Y[1], cellId_Y[0]].Value);
                // The base amount is read from column N of the edited row as a number cell. The
                // result from X goes to O and the result from Y goes to P.
                double valueW = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sViewTK, (int)iRow, colThueTTDB, "NumberCellType"));
                #region Tinh % thu cho cot X
                if (iCol == colT14 || iCol == colThueTTDB)
                {
                    // The amount is W times the percent in X, rounded to whole units. For W 200000
                    // and X 5 this gives 10000.
                    double calValue = Math.Round(valueW * (valueX / 100), 0);
                    sViewTK.Cells[(int)iRow - 1, colGiaTD - 1].Value = calValue;
                }
                #endregion
                #region Tinh % thu cho cot Y
                if (iCol == colT14 || iCol == colThueTTDB)
                {
                    // Math.Round rounds halves to even, so 5 percent of 250, which is 12.5,
                    // becomes 12.
                    double calValue = Math.Round(valueW * (valueY / 100), 0);
                    sViewTK.Cells[(int)iRow - 1, colThueBVMT - 1].Value = calValue;
                }
                #endregion

                // Summary lines 28 to 31 are refreshed after every change on this sheet: a and c
                // first, then b and d from their helper columns.
                ThayDoiToKhai28Den31_a_c(winFpSpread, ToKhaiInfo);
                // ThayDoiToKhai28Den31_a_c returns without writing when the second sheet info is
                // null. The b and d copy runs in every case.
                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
        }
        #endregion

        #region CellClick
        /// <summary>
        /// Ham xu ly su kien khi Cell tinh click
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        /// <summary>
        /// Check ky chon phai nho hon ky hien tai
        /// </summary>
        /// <param name="PeriodInfo"></param>
        /// <returns></returns>
        public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Both counters count periods from year 1. For example, the 6th month of year Y is
                // (Y-1)*12 + 6.
                int kiemTraThang = (DateTime.Now.Year - 1) * 12 + DateTime.Now.Month;
                // Integer division maps the current month to a quarter number. Months 1 to 3 give
                // 1, months 4 to 6 give 2.
                int kiemTraQuy = (DateTime.Now.Year - 1) * 4 + (DateTime.Now.Month + 2) / 3;
                // int.Parse throws on an empty or non-numeric year. The catch logs it and returns
                // false without showing a message.
                int nam = int.Parse(PeriodInfo.Nam);
                // Period types other than M and Q skip every check and return true.
                if (PeriodInfo.KieuKy == "M")
                {
                    // If today is in month 6 of year Y, month 7 of year Y counts one more than
                    // kiemTraThang and is rejected with message 0062, while month 6 passes.
                    int Thang = (nam - 1) * 12 + int.Parse(PeriodInfo.Thang);
                    if (Thang > 0)
                    {
                        if (Thang > kiemTraThang)
                        {
                            frmMessage frs = new frmMessage("0062", "3", "", "Thông báo");
                            frs.ShowDialog();
                            return false;
                        }
                    }
                    else
                    {
                        // A month value that yields zero or less is rejected without a message.
                        return false;
                    }
                }
                else
                if (PeriodInfo.KieuKy == "Q")
                {
                    int Quy = (nam - 1) * 4 + int.Parse(PeriodInfo.Quy);
                    // Quarter 3 of the current year is rejected while today falls in quarter 2,
                    // because its count exceeds kiemTraQuy.
                    if (Quy > kiemTraQuy)
                    {
                        frmMessage frs = new frmMessage("0045", "3", "", "Thông báo");
                        frs.ShowDialog();
                        return false;
                    }
                    int QuyMax = 8059;
                    // Quarters earlier than this bound are rejected with their own message.
                    if (Quy < QuyMax)
                    {
                        // Message 01XSBHDC0007 is shown for these quarters, and false is returned
                        // before any later check.
                        frmMessage frs = new frmMessage("01XSBHDC0007", "3", "", "Thông báo");
                        frs.ShowDialog();
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        #region Validate Tờ khai

        /// <summary>
        /// Runs the three sheet validations in turn. The result is true in every case, so findings
        /// reach the user only through marked cells and tab colours.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            return true;
        }

        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo
            , Dictionary<int, int> levelWarning)
        {
            int level = 0;
            // TryGetValue leaves level at 0 when key 0 is missing. levelWarning must not be null,
            // since this call is outside the try block.
            levelWarning.TryGetValue(0, out level);

            int colC = HTKKFile.ColumnLettersToIndex("C");
            int colE = HTKKFile.ColumnLettersToIndex("E");
            int colF = HTKKFile.ColumnLettersToIndex("F");

            string path403 = "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/NNT/tenNNT";
            string path404 = "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/NNT/mst";

            string pathCt10 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct10";
            string pathCt11TuGio = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT11/tuGio";
            string pathCt11TuPhut = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT11/tuPhut";
            string pathCt11DenGio = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT11/denGio";
            string pathCt11DenPhut = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT11/denPhut";

            string pathCt12b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12b_soNha";
            string pathCt12c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12c_tenPhuong";
            string pathCt12d = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12d_tenQuan";
            string pathCt12dd = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12d_tenTinh";
            string pathCt12ddMaTinh = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12d_maTinh";
            string pathCt12dMaQuan = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12d_maQuan";

            int[] ct18_31 = GeneralFunctions.ArrayCellId("L_212");
            int[] ct18_32 = GeneralFunctions.ArrayCellId("L_214");
            int[] ct18_33 = GeneralFunctions.ArrayCellId("L_216");
            int[] ct18_34 = GeneralFunctions.ArrayCellId("L_218");

            int[] ct18_35 = GeneralFunctions.ArrayCellId("T_212");
            int[] ct18_36 = GeneralFunctions.ArrayCellId("T_214");
            int[] ct18_37 = GeneralFunctions.ArrayCellId("T_216");
            int[] ct18_38 = GeneralFunctions.ArrayCellId("T_218");

            // rowData is the shift caused by extra rows in table 0. It is added to every fixed
            // cell that lies below that table.
            int rowData = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;

            try
            {
                SheetView fpSheetViewTK = winFpSpread.Sheets[0];
                // Message texts are read from column E of the last sheet. The row index chooses
                // the message.
                string tieuDe = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23, (HTKKFile.ColumnLettersToIndex("E") - 1)].Text;
                string tieuDe40 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[41, (HTKKFile.ColumnLettersToIndex("E") - 1)].Text;
                string tieuDe39 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21, (HTKKFile.ColumnLettersToIndex("E") - 1)].Text;
                string tieuDe43 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[42, (HTKKFile.ColumnLettersToIndex("E") - 1)].Text;
                string tieuDe44 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[43, (HTKKFile.ColumnLettersToIndex("E") - 1)].Text;
                string tieuDe46 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[45, (HTKKFile.ColumnLettersToIndex("E") - 1)].Text;
                string tieuDe47 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[46, (HTKKFile.ColumnLettersToIndex("E") - 1)].Text;
                string tieuDe48 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, (HTKKFile.ColumnLettersToIndex("E") - 1)].Text;
                string tieuDe49 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[48, (HTKKFile.ColumnLettersToIndex("E") - 1)].Text;
                string tieuDe67 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[66, (HTKKFile.ColumnLettersToIndex("E") - 1)].Text;
                string tieuDe68 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[67, (HTKKFile.ColumnLettersToIndex("E") - 1)].Text;

                // Find returns null when the template has no cell with that path. The CellTemplate
                // reads below then throw into the catch, and every later check is skipped.
                HTKKCMCCellInfo cellVNDInfo = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt12b));
                HTKKCMCCellInfo cellVungPP = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt12c));
                HTKKCMCCellInfo cellMaNganHang = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt12d));
                HTKKCMCCellInfo cellTenTinh = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt12dd));
                HTKKCMCCellInfo cellMaTinh = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt12ddMaTinh));
                HTKKCMCCellInfo cellMaQuan = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt12dMaQuan));


                // Old marks are cleared first, so each run shows only the current errors.
                HTKKFile.RemoveValidate(fpSheetViewTK, ct05[1], ct05[0], false);
                HTKKFile.RemoveValidate(fpSheetViewTK, ct09[1] + rowData, ct09[0], false);
                // Template RowIndex and ColIndex are 1-based, hence the - 1 when they address
                // Cells.
                HTKKFile.RemoveValidate(fpSheetViewTK, cellTenTinh.CellTemplate.RowIndex - 1, cellTenTinh.CellTemplate.ColIndex - 1, false);
                HTKKFile.RemoveValidate(fpSheetViewTK, cellMaNganHang.CellTemplate.RowIndex - 1, cellMaNganHang.CellTemplate.ColIndex - 1, false);
                HTKKFile.RemoveValidate(fpSheetViewTK, cellVungPP.CellTemplate.RowIndex - 1, cellVungPP.CellTemplate.ColIndex - 1, false);
                HTKKFile.RemoveValidate(fpSheetViewTK, cellVNDInfo.CellTemplate.RowIndex - 1, cellVNDInfo.CellTemplate.ColIndex - 1, false);

                HTKKFile.RemoveValidate(fpSheetViewTK, ct22[1] + rowData, ct22[0], false);
                HTKKFile.RemoveValidate(fpSheetViewTK, ct23[1] + rowData, ct23[0], false);
                HTKKFile.RemoveValidate(fpSheetViewTK, ct24[1] + rowData, ct24[0], false);

                HTKKFile.RemoveValidate(fpSheetViewTK, ct18_31[1] + rowData, ct18_31[0], false);
                HTKKFile.RemoveValidate(fpSheetViewTK, ct18_32[1] + rowData, ct18_32[0], false);
                HTKKFile.RemoveValidate(fpSheetViewTK, ct18_33[1] + rowData, ct18_33[0], false);
                HTKKFile.RemoveValidate(fpSheetViewTK, ct18_34[1] + rowData, ct18_34[0], false);

                HTKKFile.RemoveValidate(fpSheetViewTK, ct18_35[1] + rowData, ct18_35[0], false);
                HTKKFile.RemoveValidate(fpSheetViewTK, ct18_36[1] + rowData, ct18_36[0], false);
                HTKKFile.RemoveValidate(fpSheetViewTK, ct18_37[1] + rowData, ct18_37[0], false);
                HTKKFile.RemoveValidate(fpSheetViewTK, ct18_38[1] + rowData, ct18_38[0], false);

                /**************************************************************
                       14 - Bảng kê các thông tin người nộp thay
                **************************************************************/
                //Văn phòng giao dịch NHNN trong và ngoài nước
                string valueCt05 = fpSheetViewTK.Cells[ct05[1], ct05[0]].Text.Trim();
                // Locked cells are skipped, so a section disabled by the filing type never raises
                // a required-field error.
                if (String.IsNullOrEmpty(valueCt05) && !fpSheetViewTK.Cells[ct05[1], ct05[0]].Locked)
                {
                    // Level only ever moves to 2 in this method, so a single failure keeps the tab
                    // pink whatever passes afterwards.
                    HTKKFile.SetNodeBackGroundPink(fpSheetViewTK, ct05[1], ct05[0], tieuDe, 0);
                    level = 2;
                }

                // Column F is checked on every row of table 0. For a start row of 41 and two rows,
                // indexes 40 and 41 are cleared first, then marked when unlocked and empty.
                int rowStartTable1 = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart;
                for (int counterTable1 = 0; counterTable1 < ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count; counterTable1++)
                {
                    HTKKFile.RemoveValidate(fpSheetViewTK, rowStartTable1 + counterTable1 - 1, colF - 1, false);
                }
                for (int counterTable1 = 0; counterTable1 < ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count; counterTable1++)
                {
                    if (!fpSheetViewTK.Cells[rowStartTable1 + counterTable1 - 1, colF - 1].Locked &&
                        String.IsNullOrEmpty(fpSheetViewTK.Cells[rowStartTable1 + counterTable1 - 1, colF - 1].Text.Trim())
                        )
                    {
                        HTKKFile.SetNodeBackGroundPink(fpSheetViewTK, rowStartTable1 + counterTable1 - 1, colF - 1, tieuDe, 0);
                        level = 2;
                    }
                }
                double valueCt09 = Convert.ToDouble(fpSheetViewTK.Cells[ct09[1] + rowData, ct09[0]].Value);
                if (valueCt09 == 0 && !fpSheetViewTK.Cells[ct09[1] + rowData, ct09[0]].Locked)
                {
                    HTKKFile.SetNodeBackGroundPink(fpSheetViewTK, ct09[1] + rowData, ct09[0], tieuDe, 0);
                    level = 2;
                }
                //Thuế TTĐB
                double valueCt18_31 = Convert.ToDouble(fpSheetViewTK.Cells[ct18_31[1] + rowData, ct18_31[0]].Value);
                double valueCt18_32 = Convert.ToDouble(fpSheetViewTK.Cells[ct18_32[1] + rowData, ct18_32[0]].Value);
                double valueCt18_33 = Convert.ToDouble(fpSheetViewTK.Cells[ct18_33[1] + rowData, ct18_33[0]].Value);
                double valueCt18_34 = Convert.ToDouble(fpSheetViewTK.Cells[ct18_34[1] + rowData, ct18_34[0]].Value);

                //Thuế BVMT
                double valueCt18_35 = Convert.ToDouble(fpSheetViewTK.Cells[ct18_35[1] + rowData, ct18_35[0]].Value);
                double valueCt18_36 = Convert.ToDouble(fpSheetViewTK.Cells[ct18_36[1] + rowData, ct18_36[0]].Value);
                double valueCt18_37 = Convert.ToDouble(fpSheetViewTK.Cells[ct18_37[1] + rowData, ct18_37[0]].Value);
                double valueCt18_38 = Convert.ToDouble(fpSheetViewTK.Cells[ct18_38[1] + rowData, ct18_38[0]].Value);

                // Each BVMT total on row T must be at least the TTĐB value on row L in the same
                // line. Otherwise both cells are marked.
                if (valueCt18_35 < valueCt18_31)
                {
                    HTKKFile.SetNodeBackGroundPink(fpSheetViewTK, ct18_31[1] + rowData, ct18_31[0], tieuDe46, 0);
                    HTKKFile.SetNodeBackGroundPink(fpSheetViewTK, ct18_35[1] + rowData, ct18_35[0], tieuDe46, 0);
                    level = 2;
                }
                if (valueCt18_36 < valueCt18_32)
                {
                    HTKKFile.SetNodeBackGroundPink(fpSheetViewTK, ct18_32[1] + rowData, ct18_32[0], tieuDe47, 0);
                    HTKKFile.SetNodeBackGroundPink(fpSheetViewTK, ct18_36[1] + rowData, ct18_36[0], tieuDe47, 0);
                    level = 2;
                }
                if (valueCt18_37 < valueCt18_33)
                {
                    HTKKFile.SetNodeBackGroundPink(fpSheetViewTK, ct18_33[1] + rowData, ct18_33[0], tieuDe48, 0);
                    HTKKFile.SetNodeBackGroundPink(fpSheetViewTK, ct18_37[1] + rowData, ct18_37[0], tieuDe48, 0);
                    level = 2;
                }
                if (valueCt18_38 < valueCt18_34)
                {
                    HTKKFile.SetNodeBackGroundPink(fpSheetViewTK, ct18_34[1] + rowData, ct18_34[0], tieuDe49, 0);
                    HTKKFile.SetNodeBackGroundPink(fpSheetViewTK, ct18_38[1] + rowData, ct18_38[0], tieuDe49, 0);
                    level = 2;
                }


                /**************************************************************
                     15 - Văn phòng giao dịch ngân hàng, DN nước ngoài và nhà thầu nước ngoài hoạt động tại Việt Nam 
                **************************************************************/
                if (Convert.ToBoolean(fpSheetViewTK.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value) ||
                    Convert.ToBoolean(fpSheetViewTK.Cells[CNKDNopPs[1], CNKDNopPs[0]].Value) ||
                    Convert.ToBoolean(fpSheetViewTK.Cells[HKD_CNKDNopKeKhai[1], HKD_CNKDNopKeKhai[0]].Value)
                    )
                {
                    //Số nhà
                    string valueCt12b = fpSheetViewTK.Cells[cellVNDInfo.CellTemplate.RowIndex - 1, cellVNDInfo.CellTemplate.ColIndex - 1].Text.Trim();
                    // This block runs only when B6, B8 or B13 is ticked. Each address part is
                    // required unless its cell is locked.
                    if (HTKKFormater.isNullString(valueCt12b) && !fpSheetViewTK.Cells[cellVNDInfo.CellTemplate.RowIndex - 1, cellVNDInfo.CellTemplate.ColIndex - 1].Locked)
                    {
                        HTKKFile.SetNodeBackGroundPink(fpSheetViewTK, cellVNDInfo.CellTemplate.RowIndex - 1, cellVNDInfo.CellTemplate.ColIndex - 1, tieuDe, 0);
                        level = 2;
                    }
                    //Phường
                    string valueCt12c = fpSheetViewTK.Cells[cellVungPP.CellTemplate.RowIndex - 1, cellVungPP.CellTemplate.ColIndex - 1].Text.Trim();
                    if (HTKKFormater.isNullString(valueCt12c) && !fpSheetViewTK.Cells[cellVungPP.CellTemplate.RowIndex - 1, cellVungPP.CellTemplate.ColIndex - 1].Locked)
                    {
                        HTKKFile.SetNodeBackGroundPink(fpSheetViewTK, cellVungPP.CellTemplate.RowIndex - 1, cellVungPP.CellTemplate.ColIndex - 1, tieuDe, 0);
                        level = 2;
                    }
                    //Quận
                    string valueCt12d = fpSheetViewTK.Cells[cellMaNganHang.CellTemplate.RowIndex - 1, cellMaNganHang.CellTemplate.ColIndex - 1].Text.Trim();
                    if (HTKKFormater.isNullString(valueCt12d) && !fpSheetViewTK.Cells[cellMaNganHang.CellTemplate.RowIndex - 1, cellMaNganHang.CellTemplate.ColIndex - 1].Locked)
                    {
                        HTKKFile.SetNodeBackGroundPink(fpSheetViewTK, cellMaNganHang.CellTemplate.RowIndex - 1, cellMaNganHang.CellTemplate.ColIndex - 1, tieuDe, 0);
                        level = 2;
                    }
                    //Tỉnh
                    string valueCt12dd = fpSheetViewTK.Cells[cellTenTinh.CellTemplate.RowIndex - 1, cellTenTinh.CellTemplate.ColIndex - 1].Text.Trim();
                    if (HTKKFormater.isNullString(valueCt12dd) && !fpSheetViewTK.Cells[cellTenTinh.CellTemplate.RowIndex - 1, cellTenTinh.CellTemplate.ColIndex - 1].Locked)
                    {
                        HTKKFile.SetNodeBackGroundPink(fpSheetViewTK, cellTenTinh.CellTemplate.RowIndex - 1, cellTenTinh.CellTemplate.ColIndex - 1, tieuDe, 0);
                        level = 2;
                    }

                    //Kiểm tra địa bàn theo cơ quan thuế quản lý
                    if (!HTKKFormater.isNullString(valueCt12d) && !fpSheetViewTK.Cells[cellMaNganHang.CellTemplate.RowIndex - 1, cellMaNganHang.CellTemplate.ColIndex - 1].Locked
                        && TTinChung.maCQTQuanLy != TTinChung.maCQTCapCuc)
                    {
                        // With district code "123" and managing office "12345" the check passes,
                        // while "124" would mark the district cell with tieuDe68. An empty
                        // district code is not checked.
                        string maCSQuanLyThu = fpSheetViewTK.Cells[cellMaQuan.CellTemplate.RowIndex - 1, cellMaQuan.CellTemplate.ColIndex - 1].Text.Trim();
                        if (!string.IsNullOrEmpty(maCSQuanLyThu) && TTinChung.maCQTQuanLy.StartsWith(maCSQuanLyThu) == false)
                        {
                            HTKKFile.SetNodeBackGroundPink(fpSheetViewTK, cellMaNganHang.CellTemplate.RowIndex - 1, cellMaNganHang.CellTemplate.ColIndex - 1, tieuDe68, 0);
                            level = 2;
                        }
                    }
                    else if (!HTKKFormater.isNullString(valueCt12dd) && !fpSheetViewTK.Cells[cellTenTinh.CellTemplate.RowIndex - 1, cellTenTinh.CellTemplate.ColIndex - 1].Locked
                        && TTinChung.maCQTQuanLy == TTinChung.maCQTCapCuc)
                    {
                        // In this branch the managing office equals the provincial one, so the
                        // province code must be a prefix of it instead; a mismatch is marked with
                        // tieuDe67.
                        string maCSCapCuc = fpSheetViewTK.Cells[cellMaTinh.CellTemplate.RowIndex - 1, cellMaTinh.CellTemplate.ColIndex - 1].Text.Trim();
                        if (!string.IsNullOrEmpty(maCSCapCuc) && TTinChung.maCQTCapCuc.StartsWith(maCSCapCuc) == false)
                        {
                            HTKKFile.SetNodeBackGroundPink(fpSheetViewTK, cellTenTinh.CellTemplate.RowIndex - 1, cellTenTinh.CellTemplate.ColIndex - 1, tieuDe67, 0);
                            level = 2;
                        }
                    }
                    string valueHKD_CNKDNopKeKhai = fpSheetViewTK.Cells[ct22[1] + rowData, ct22[0]].Text.Trim();
                    string valueHKD_CNKD_NNXDDoanhThu = fpSheetViewTK.Cells[ct23[1] + rowData, ct23[0]].Text.Trim();
                    string valueHKDChuyenDoiPpTinhThue = fpSheetViewTK.Cells[ct24[1] + rowData, ct24[0]].Text.Trim();
                    // The three payer fields are all-or-nothing: once any one is filled, the
                    // others become required.
                    if (!string.IsNullOrEmpty(valueHKD_CNKDNopKeKhai) ||
                        !string.IsNullOrEmpty(valueHKD_CNKD_NNXDDoanhThu) ||
                        !string.IsNullOrEmpty(valueHKDChuyenDoiPpTinhThue)
                        )
                    {
                        if (String.IsNullOrEmpty(valueHKD_CNKDNopKeKhai))
                        {
                            HTKKFile.SetNodeBackGroundPink(fpSheetViewTK, ct22[1] + rowData, ct22[0], tieuDe, 0);
                            level = 2;
                        }
                        if (String.IsNullOrEmpty(valueHKD_CNKD_NNXDDoanhThu))
                        {
                            HTKKFile.SetNodeBackGroundPink(fpSheetViewTK, ct23[1] + rowData, ct23[0], tieuDe, 0);
                            level = 2;
                        }
                        if (String.IsNullOrEmpty(valueHKDChuyenDoiPpTinhThue))
                        {
                            HTKKFile.SetNodeBackGroundPink(fpSheetViewTK, ct24[1] + rowData, ct24[0], tieuDe, 0);
                            level = 2;
                        }

                        if (!string.IsNullOrEmpty(valueHKD_CNKD_NNXDDoanhThu))
                        {
                            // Only a tax code that is filled in is checked here; the empty case
                            // was already marked above.
                            if (ValidateBase.CheckMaSoThue(valueHKD_CNKD_NNXDDoanhThu) == false)
                            {
                                HTKKFile.SetNodeBackGroundPink(fpSheetViewTK, ct23[1] + rowData, ct23[0], tieuDe39, 0);
                                level = 2;
                            }
                        }
                    }

                }

                /**************************************************************
                    16 - punc2 - Chi tiết theo sản phẩm khai thác tài nguyên, khoáng sản
                **************************************************************/
                HTKKCMCTableInfo tInfo0 = ToKhaiInfo.SheetInfos[0].Tables[1];
                // Marks in column C are cleared on every row of tables 1 onward before the
                // duplicate scan, so only current duplicates stay marked.
                for (int counterLoop = 1; counterLoop < ToKhaiInfo.SheetInfos[0].Tables.Count; counterLoop++)
                {
                    int rowStart = ToKhaiInfo.SheetInfos[0].Tables[counterLoop].Location.DataLocationTemplateRowStart;
                    for (int counterTable1 = 0; counterTable1 < ToKhaiInfo.SheetInfos[0].Tables[counterLoop].RowsValues.Count; counterTable1++)
                    {
                        HTKKFile.RemoveValidate(fpSheetViewTK, rowStart + counterTable1 - 1, colC - 1, false);
                    }
                }
                for (int counterLoop = 1; counterLoop < ToKhaiInfo.SheetInfos[0].Tables.Count; counterLoop++)
                {
                    int rowStart = ToKhaiInfo.SheetInfos[0].Tables[counterLoop].Location.DataLocationTemplateRowStart;
                    // The loop starts at the second data row of each table, so a duplicate mark
                    // can only be set on the second row or later.
                    for (int counterTable1 = 1; counterTable1 < ToKhaiInfo.SheetInfos[0].Tables[counterLoop].RowsValues.Count; counterTable1++)
                    {
                        string valueCt4 = fpSheetViewTK.Cells[rowStart + counterTable1 - 1, colC - 1].Text.Trim();
                        // A code found in more than one row of the same table marks the row as a
                        // duplicate.
                        List<int> t1row = GeneralFunctions.GetRowIndexInSViewByCompare(fpSheetViewTK, ToKhaiInfo.SheetInfos[0].Tables[counterLoop], colC, valueCt4);
                        if (t1row.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(fpSheetViewTK, rowStart + counterTable1 - 1, colC - 1, tieuDe44, 0);
                            level = 2;
                        }
                    }
                }

                /**************************************************************
                    16 - punc2 - So sánh giá với bảng giá do Cơ quan thuế tỉnh/thành phố công bố
                 **************************************************************/
                if (!CheckChonPhuLucVaHinhThucKhongThoaMan(fpSheetViewTK, PeriodInfo, ToKhaiInfo))
                {
                    fpSheetViewTK.FpSpread.TabStrip[0].BackColor = Color.Pink;
                    level = 2;
                }


                // Table 2 rows are checked against _dmKSData using the code in AB: first the rate,
                // then the unit price in Q. Nothing is checked while _dmKSData is empty, as it is
                // when no new-format resource catalogue has loaded.
                HTKKCMCTableInfo tInfoKQ = ToKhaiInfo.SheetInfos[0].Tables[2];
                // Row is the 1-based first data row of table 2. GetValueCustom takes that 1-based
                // row, while RemoveValidate and SetNodeBackGroundPink take Row - 1.
                int Row = ConvertHelpers.ConvertToInt(tInfoKQ.Location.DataLocationTemplateRowStart, 0);
                for (int counter2 = 0; counter2 < tInfoKQ.RowsValues.Count; counter2++)
                {
                    string valColMa = GeneralFunctions.GetValueCustom(fpSheetViewTK, Row + counter2, HTKKFile.ColumnLettersToIndex("AB"), GeneralFunctions.ColumTemplateType.TextCellType.ToString());
                    string val = GeneralFunctions.GetValueCustom(fpSheetViewTK, Row + counter2, HTKKFile.ColumnLettersToIndex("Q"), GeneralFunctions.ColumTemplateType.NumberCellType.ToString());

                    HTKKFile.RemoveValidate(fpSheetViewTK, Row + counter2 - 1, HTKKFile.ColumnLettersToIndex("C") - 1, false);
                    if (!HTKKFormater.isNullString(valColMa) && _dmKSData != null && _dmKSData.Count > 0)
                    {
                        // The first item whose code equals the text is used.
                        CatalogItem itemDM = _dmKSData.Find(x => valColMa.Equals(x.ma));
                        if (itemDM != null && (HTKKFormater.isNullString(itemDM.thuesuat)
                            || ConvertHelpers.ConvertToInt(itemDM.thuesuat, 0) == 0))
                        {
                            string loi = HTKKFile.GetMessage(fpSheetViewTK, GeneralFunctions.ArrayCellId("E_36"));
                            HTKKFile.SetNodeBackGroundPink(fpSheetViewTK, Row + counter2 - 1, HTKKFile.ColumnLettersToIndex("C") - 1, loi, 0);
                            level = 2;
                        }
                    }

                    HTKKFile.RemoveValidate(fpSheetViewTK, Row + counter2 - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, false);
                    // The price check is skipped when the unit price is zero or empty.
                    if (!HTKKFormater.isNullString(valColMa) && _dmKSData != null && _dmKSData.Count > 0 && ConvertHelpers.ToNumber(val, ".") != 0)
                    {
                        bool cotGia = true;
                        CatalogItem itemDM = _dmKSData.Find(x => valColMa.Equals(x.ma));
                        if (itemDM != null)
                        {
                            // When a CQT price exists it is the floor. Only when it is zero or
                            // missing does the catalogue minimum apply.
                            if (ConvertHelpers.ToNumber(itemDM.cqtgia, ".") > 0)
                            {
                                cotGia = false;
                                if (ConvertHelpers.ToNumber(val, ".") < ConvertHelpers.ToNumber(itemDM.cqtgia, "."))
                                {
                                    string loi = HTKKFile.GetMessage(fpSheetViewTK, GeneralFunctions.ArrayCellId("E_35"));
                                    HTKKFile.SetNodeBackGroundPink(fpSheetViewTK, Row + counter2 - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, loi, 0);
                                    level = 2;
                                }
                            }
                            if (cotGia)
                            {
                                if (ConvertHelpers.ToNumber(val, ".") < ConvertHelpers.ToNumber(itemDM.giatoithieu, "."))
                                {
                                    string loi = HTKKFile.GetMessage(fpSheetViewTK, GeneralFunctions.ArrayCellId("E_34"));
                                    HTKKFile.SetNodeBackGroundPink(fpSheetViewTK, Row + counter2 - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, loi, 0);
                                    level = 2;
                                }
                            }
                        }
                    }
                }

                // Level 2 turns the tab pink, level 1 yellow, anything else white. The level
                // starts from levelWarning entry 0.
                if (level == 2)
                    fpSheetViewTK.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == 1)
                    fpSheetViewTK.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    fpSheetViewTK.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks the rows of table 0 on sheet 1. D, G and K must hold text, N must be non-zero, G
        /// must be a valid tax code, and no G and K pair may repeat.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo
            , Dictionary<int, int> levelWarning)
        {
            int level = 0;
            levelWarning.TryGetValue(1, out level);

            string tieuDe39 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21, (HTKKFile.ColumnLettersToIndex("E") - 1)].Text;
            string tieuDe45 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[27, (HTKKFile.ColumnLettersToIndex("E") - 1)].Text;
            string tieuDe41 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23, (HTKKFile.ColumnLettersToIndex("E") - 1)].Text;
            string tieuDe40 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[41, (HTKKFile.ColumnLettersToIndex("E") - 1)].Text;
            string tieuDe51 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[44, (HTKKFile.ColumnLettersToIndex("E") - 1)].Text;


            // Only 1s are ever added, so any entry means a failure. The list feeds the level check
            // after the try block.
            List<int> listCheck = new List<int>();

            SheetView fpSheetViewKQ = winFpSpread.Sheets[1];
            try
            {
                HTKKCMCSheetInfo sInfo2 = ToKhaiInfo.SheetInfos[1];
                // A missing second sheet leaves the validation and tab colour unchanged.
                if (sInfo2 == null)
                    return;
                int colB = HTKKFile.ColumnLettersToIndex("D");
                int colDoanhNghiep = HTKKFile.ColumnLettersToIndex("G");
                int colToKhaiNhap = HTKKFile.ColumnLettersToIndex("N");
                int colThue = HTKKFile.ColumnLettersToIndex("K");

                HTKKCMCTableInfo tInfo0 = sInfo2.Tables[0];
                HTKKCMCDataLocation loc = tInfo0.Location;
                int rowData = loc.DataLocationTemplateRowStart;
                // Marks in D, G, K and N are cleared on all rows first, so each run shows only
                // current errors.
                for (int counter2 = 0; counter2 < tInfo0.RowsValues.Count; counter2++)
                {
                    HTKKFile.RemoveValidate(fpSheetViewKQ, rowData + counter2 - 1, colB - 1, false);
                    HTKKFile.RemoveValidate(fpSheetViewKQ, rowData + counter2 - 1, colDoanhNghiep - 1, false);
                    HTKKFile.RemoveValidate(fpSheetViewKQ, rowData + counter2 - 1, colThue - 1, false);
                    HTKKFile.RemoveValidate(fpSheetViewKQ, rowData + counter2 - 1, colToKhaiNhap - 1, false);
                }

                List<string> list_ = new List<string>();
                for (int counter2 = 0; counter2 < tInfo0.RowsValues.Count; counter2++)
                {
                    string txt1 = fpSheetViewKQ.Cells[rowData + counter2 - 1, colB - 1].Text;
                    string txt2 = fpSheetViewKQ.Cells[rowData + counter2 - 1, colDoanhNghiep - 1].Text;
                    string txt3 = fpSheetViewKQ.Cells[rowData + counter2 - 1, colThue - 1].Text;
                    double val_01 = Convert.ToDouble(fpSheetViewKQ.Cells[rowData + counter2 - 1, colToKhaiNhap - 1].Value);
                    string key_ = "";
                    // Rows are duplicates when the tax code in G and the column K text form the
                    // same key.
                    key_ = GeneralFunctions.FormatKey(txt2, txt3);

                    // With keys k1, k2, k1 in three rows, only the third row is marked in G and K;
                    // the first occurrence stays unmarked.
                    if (!list_.Contains(key_))
                    {
                        list_.Add(key_);
                    }
                    else
                    {
                        // On the repeated row, both halves of the key are marked with tieuDe51.
                        HTKKFile.SetNodeBackGroundPink(fpSheetViewKQ, rowData + counter2 - 1, colDoanhNghiep - 1, tieuDe51, 0);
                        HTKKFile.SetNodeBackGroundPink(fpSheetViewKQ, rowData + counter2 - 1, colThue - 1, tieuDe51, 0);
                        listCheck.Add(1);
                    }

                    //Mã nhà nước không được bỏ trống
                    if (HTKKFormater.isNullString(txt1))
                    {
                        HTKKFile.SetNodeBackGroundPink(fpSheetViewKQ, rowData + counter2 - 1, colB - 1, tieuDe41, 0);
                        listCheck.Add(1);
                    }
                    // Check Ma so thue cua cac chu ho kinh doanh
                    if (HTKKFormater.isNullString(txt2))
                    {
                        HTKKFile.SetNodeBackGroundPink(fpSheetViewKQ, rowData + counter2 - 1, colDoanhNghiep - 1, tieuDe41, 0);
                        listCheck.Add(1);
                    }
                    else if (!ValidateBase.CheckMaSoThue(txt2))
                    {
                        // A tax code that is filled in but fails CheckMaSoThue gets tieuDe39
                        // instead of the required-field text.
                        HTKKFile.SetNodeBackGroundPink(fpSheetViewKQ, rowData + counter2 - 1, colDoanhNghiep - 1, tieuDe39, 0);
                        listCheck.Add(1);
                    }

                    //Số tiền thuế ghi trên từng tờ khai nhập khẩu
                    if (val_01 == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(fpSheetViewKQ, rowData + counter2 - 1, colToKhaiNhap - 1, tieuDe41, 0);
                        listCheck.Add(1);
                    }

                    if (HTKKFormater.isNullString(txt3))
                    {
                        HTKKFile.SetNodeBackGroundPink(fpSheetViewKQ, rowData + counter2 - 1, colThue - 1, tieuDe41, 0);
                        listCheck.Add(1);
                    }
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }


            // Any entry equal to 1 sets level 2. This runs even when the try block failed partway.
            for (int i = 0; i < listCheck.Count; i++)
            {
                if (listCheck[i] == 1)
                {
                    level = 2;
                    break;
                }
            }

            if (level == 2)
                fpSheetViewKQ.FpSpread.TabStrip[1].BackColor = Color.Pink;
            else if (level == 1)
                fpSheetViewKQ.FpSpread.TabStrip[1].BackColor = Color.Yellow;
            else
                fpSheetViewKQ.FpSpread.TabStrip[1].BackColor = Color.White;
        }

        /// <summary>
        /// Checks every table on sheet 2. C and G must be filled, and the amounts in R and T must
        /// not be negative.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo
            , Dictionary<int, int> levelWarning)
        {
            int level = 0;
            // This sheet takes its starting level from levelWarning entry 1, the same entry as the
            // second sheet.
            levelWarning.TryGetValue(1, out level);

            string tieuDe39 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21, (HTKKFile.ColumnLettersToIndex("E") - 1)].Text;
            string tieuDe45 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[27, (HTKKFile.ColumnLettersToIndex("E") - 1)].Text;
            string tieuDe41 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23, (HTKKFile.ColumnLettersToIndex("E") - 1)].Text;
            string tieuDe40 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[41, (HTKKFile.ColumnLettersToIndex("E") - 1)].Text;
            string tieuDe48_2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[49, (HTKKFile.ColumnLettersToIndex("E") - 1)].Text;

            List<int> listCheck = new List<int>();

            SheetView fpSheetViewKQ = winFpSpread.Sheets[2];
            try
            {
                HTKKCMCSheetInfo sInfo3 = ToKhaiInfo.SheetInfos[2];
                // A null third sheet info ends the method before any mark is changed or the tab is
                // recoloured.
                if (sInfo3 == null)
                    return;
                int colB = HTKKFile.ColumnLettersToIndex("C");
                int colDoanhNghiep = HTKKFile.ColumnLettersToIndex("G");
                int colDon = HTKKFile.ColumnLettersToIndex("H");
                int colToKhaiNhap = HTKKFile.ColumnLettersToIndex("I");

                int colThue = HTKKFile.ColumnLettersToIndex("L");
                int colThueCuaKySau1 = HTKKFile.ColumnLettersToIndex("N");
                int colThueCuaKySau2 = HTKKFile.ColumnLettersToIndex("O");
                int colDaNopThueTN = HTKKFile.ColumnLettersToIndex("Q");
                int colKyNay = HTKKFile.ColumnLettersToIndex("R");
                int colDeNghiTru = HTKKFile.ColumnLettersToIndex("T");

                // Every table of the sheet is walked, each from its own 1-based template start
                // row.
                for (int TableDepth = 0; TableDepth < sInfo3.Tables.Count; TableDepth++)
                {
                    HTKKCMCTableInfo tInfo0 = sInfo3.Tables[TableDepth];
                    HTKKCMCDataLocation loc = tInfo0.Location;
                    int rowData = loc.DataLocationTemplateRowStart;

                    List<HTKKCMCRowValue> Rows = tInfo0.RowsValues;
                    Dictionary<string, string> list_ = new Dictionary<string, string>();

                    for (int counter2 = 0; counter2 < Rows.Count; counter2++)
                    {
                        string val1 = fpSheetViewKQ.Cells[rowData + counter2 - 1, colB - 1].Text.Trim();
                        string val2 = fpSheetViewKQ.Cells[rowData + counter2 - 1, colDoanhNghiep - 1].Text.Trim();

                        double vcolDon = Convert.ToDouble(fpSheetViewKQ.Cells[rowData + counter2 - 1, colDon - 1].Value);
                        double vcolToKhaiNhap = Convert.ToDouble(fpSheetViewKQ.Cells[rowData + counter2 - 1, colToKhaiNhap - 1].Value);
                        double vcolThue = Convert.ToDouble(fpSheetViewKQ.Cells[rowData + counter2 - 1, colThue - 1].Value);
                        double vcolThueCuaKySau1 = Convert.ToDouble(fpSheetViewKQ.Cells[rowData + counter2 - 1, colThueCuaKySau1 - 1].Value);
                        double vcolThueCuaKySau2 = Convert.ToDouble(fpSheetViewKQ.Cells[rowData + counter2 - 1, colThueCuaKySau2 - 1].Value);
                        double vcolDaNopThueTN = Convert.ToDouble(fpSheetViewKQ.Cells[rowData + counter2 - 1, colDaNopThueTN - 1].Value);
                        double vcolKyNay = Convert.ToDouble(fpSheetViewKQ.Cells[rowData + counter2 - 1, colKyNay - 1].Value);
                        double vcolDeNghiTru = Convert.ToDouble(fpSheetViewKQ.Cells[rowData + counter2 - 1, colDeNghiTru - 1].Value);

                        string keyValid = "";

                        if (HTKKFormater.isNullString(val1))
                        {
                            HTKKFile.SetNodeBackGroundPink(fpSheetViewKQ, rowData + counter2 - 1, colB - 1, tieuDe41, 0);
                            listCheck.Add(1);
                        }
                        else
                        {
                            // Marks are cleared check by check, so a cell fixed since the last run
                            // loses its mark here.
                            HTKKFile.RemoveValidate(fpSheetViewKQ, rowData + counter2 - 1, colB - 1, false);
                            listCheck.Add(0);
                        }

                        if (HTKKFormater.isNullString(val2))
                        {
                            HTKKFile.SetNodeBackGroundPink(fpSheetViewKQ, rowData + counter2 - 1, colDoanhNghiep - 1, tieuDe41, 0);
                            listCheck.Add(1);
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(fpSheetViewKQ, rowData + counter2 - 1, colDoanhNghiep - 1, false);
                            listCheck.Add(0);
                        }

                        // Negative amounts in T or R are errors; zero and positive ones clear the
                        // mark.
                        if (vcolDeNghiTru < 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(fpSheetViewKQ, rowData + counter2 - 1, colDeNghiTru - 1, tieuDe48_2, 0);
                            listCheck.Add(1);
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(fpSheetViewKQ, rowData + counter2 - 1, colDeNghiTru - 1, false);
                            listCheck.Add(0);
                        }

                        if (vcolKyNay < 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(fpSheetViewKQ, rowData + counter2 - 1, colKyNay - 1, tieuDe48_2, 0);
                            listCheck.Add(1);
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(fpSheetViewKQ, rowData + counter2 - 1, colKyNay - 1, false);
                            listCheck.Add(0);
                        }
                    }
                }

                // Each check adds 0 or 1, so a single 1 sets level 2 and turns the tab pink.
                for (int i = 0; i < listCheck.Count; i++)
                {
                    if (listCheck[i] == 1)
                    {
                        level = 2;
                        break;
                    }
                }

                if (level == 2)
                    fpSheetViewKQ.FpSpread.TabStrip[2].BackColor = Color.Pink;
                else if (level == 1)
                    fpSheetViewKQ.FpSpread.TabStrip[2].BackColor = Color.Yellow;
                else
                    fpSheetViewKQ.FpSpread.TabStrip[2].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion


        /// <summary>
        /// Loads the old resource catalogue from one XML file of Cell elements. Each Value
        /// attribute holds fields joined by "###".
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSan(string pathFile)
        {
            try
            {
                // After the first successful load the cache is returned, and pathFile is ignored
                // on later calls.
                if (dicDMKhoangSanTmp.Count > 0)
                    return dicDMKhoangSanTmp;

                Dictionary<string, string[]> dicTemp = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDMKhoangSanTempNew = new Dictionary<string, string>();

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(pathFile);
                XmlNodeList elemList = xmlDoc.GetElementsByTagName("Cell");

                foreach (XmlNode node in elemList)
                {
                    // A Cell without a Value attribute makes this read throw, and the method
                    // returns null.
                    string value = node.Attributes["Value"].Value;
                    // "5###K01###Sand###m3" splits into four fields, giving id "K01" from field 1
                    // and name "Sand" from field 2. "###" holds no regex metacharacters, so the
                    // split is literal.
                    string[] arr1 = Regex.Split(value, "###");
                    var id = arr1[1];
                    var ten = arr1[2];

                    // Add throws on a repeated id or name. The catch then returns null and leaves
                    // both caches untouched, so the next call retries the load.
                    dicDMKhoangSanTempNew.Add(id, ten);
                    // This dictionary is keyed by the display name, which is the text the cell
                    // shows, so the edit handlers can look rows up from the selected text.
                    dicTemp.Add(ten, arr1);
                }

                // The caches are replaced only after the whole file has been read, so a failure
                // partway through leaves their earlier contents.
                dicDMKhoangSan = dicTemp;
                dicDMKhoangSanTmp = dicDMKhoangSanTempNew;

                return dicDMKhoangSanTempNew;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        
        /// <summary>
        /// Loads the resource catalogue from new-format serialized files and old-format XML. It
        /// expands items by provincial prices, merges items that share a name, keys each by its
        /// composite id, and fills _dmKSData and both resource dictionaries.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSanNew(List<PathDm> pathDms, HTKKPeriodInfo PeriodInfo)
        {
            string xvt_dmnghiquyet = "###0103###020101###020302###020303###0301###0302###0303###0304###0401###0402###0403###0404###0405###0702###07030101###07030102###07030201###07030202###090201###090202###090204###090205###";
            try
            {
                // The flag is set before the cache check, so it reads true even when the cached
                // result is returned.
                _isDmMoi = true;
                // The cache is shared with GetDMKhoangSan and GetDMKSBVMT. Whichever of them fills
                // dicDMKhoangSanTmp first decides what every later call returns.
                if (dicDMKhoangSanTmp.Count > 0)
                    return dicDMKhoangSanTmp;
                // _dmKSData is emptied before the path check. A call that returns null before the
                // last stage therefore leaves it empty, and getDonGia and the price checks then
                // find nothing.
                _dmKSData = new List<CatalogItem>();
                var ItemDongRau = new List<CatalogItem>(); //list item dong rau
                Dictionary<string, string[]> dicTemp = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDMKhoangSanTempNew = new Dictionary<string, string>();
                Serializer s = new Serializer();
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }

                foreach (var pathDm in pathDms)
                {
                    // Null entries are skipped. Every other entry is read either as a new-format
                    // catalogue (dmNew) or as an old XML file.
                    if (pathDm == null)
                        continue;
                    else if (pathDm.dmNew)
                    {

                        //add don gia tinh - tai nguyen theo quy dinh
                        if (pathDm.pathDonGiaTinh != null && pathDm.pathDonGiaTinh.Count > 0)
                        {
                            foreach (var f in pathDm.pathDonGiaTinh)
                            {
                                Predicate<string> predicate = null;
                                string temp = f;
                                // Each provincial price file path is stored only once across all
                                // catalogue entries.
                                var checkExist = pathDonGiaTinh.Find(predicate = o => o.Equals(temp));
                                // isNullString on the result of Find treats a path not yet in the
                                // list as missing, so it gets added.
                                if (HTKKFormater.isNullString(checkExist))
                                    pathDonGiaTinh.Add(temp);
                            }
                        }
                        // An entry marked new without a data file or an init file is skipped, not
                        // treated as an error.
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) || HTKKFormater.isNullString(pathDm.pathSaveInt))
                        {
                            continue;
                        }

                        string pathSaveFile = pathDm.pathSaveDataFile;
                        // The saved data file is preferred; the shipped init file is the fallback
                        // when it does not exist.
                        if (!File.Exists(pathSaveFile))
                            pathSaveFile = pathDm.pathSaveInt;

                        // ReadAllText throws when the fallback file is missing as well, and the
                        // method returns null.
                        string dataconfig = System.IO.File.ReadAllText(pathSaveFile);
                        // The first file read is the configuration and the second is the catalogue
                        // data; both go through the project Serializer.
                        dmconfig cfs = s.Deserialize<dmconfig>(dataconfig);

                        dataconfig = System.IO.File.ReadAllText(pathDm.pathDataDm);
                        danhmuc dm = s.Deserialize<danhmuc>(dataconfig);

                        // An entry whose catalogue or configuration is empty adds nothing, and the
                        // loop moves on to the next path.
                        if (dm != null && dm.items.Count > 0 && cfs != null && cfs.dmcfs.Count > 0)
                        {
                            List<CatalogItem> itemsCF = dm.items; // danh muc tu server
                            CatalogConfigEntry stronghold = null; // thong tin cau hinh
                            // The configuration used is the first entry whose type equals the
                            // catalogue's type.
                            foreach (var u in cfs.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(u.type) && u.type.Equals(dm.type))
                                {
                                    stronghold = u;
                                    break;
                                }
                            }
                            // A missing or empty config for this catalogue type makes the whole
                            // load return null. This aborts all remaining paths, not just this
                            // one.
                            if (stronghold == null || stronghold.cells == null || stronghold.cells.Count == 0)
                                return null;
                            int cfCount = stronghold.cells.Count;
                            // With active "~3~7~", items 3 and 7 are kept and item 37 is not,
                            // because "~37~" does not occur in the text.
                            for (int i = 0; i < itemsCF.Count; i++)
                            {
                                CatalogItem itm = itemsCF[i];
                                // An empty active list takes every item from the server catalogue.
                                if (HTKKFormater.isNullString(stronghold.active))
                                {
                                    ItemDongRau.Add(itm);
                                }
                                else
                                {
                                    // active is a "~"-delimited list of ids. Wrapping the id in
                                    // tildes stops "1" from matching inside "~12~".
                                    if (stronghold.active.IndexOf("~" + itm.id + "~") > -1)
                                    {
                                        ItemDongRau.Add(itm);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Old entries read the saved XML or fall back to the shipped one, the same
                        // preference as in the new format.
                        string pathSaveFile = pathDm.pathSaveDataFileOld;
                        if (!File.Exists(pathSaveFile))
                            pathSaveFile = pathDm.pathSaveIntOld;
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.Load(pathSaveFile);
                        XmlNodeList elemList = xmlDoc.GetElementsByTagName("Cell");

                        foreach (XmlNode node in elemList)
                        {
                            string value = node.Attributes["Value"].Value;
                            string[] arr1 = Regex.Split(value, "###");
                            // In the old XML format only rows whose last field is "1" are loaded.
                            if (arr1[arr1.Length - 1] == "1")
                            {
                                CatalogItem it = new CatalogItem();
                                // Old rows give fields 0 to 4 as id, code, name, unit and rate,
                                // and a row with fewer than five fields throws, so the method
                                // returns null. giatoithieu and cqtgia stay null.
                                it.id = arr1[0];
                                it.ma = arr1[1];
                                it.ten = arr1[2];
                                it.dvt = arr1[3];
                                it.thuesuat = arr1[4];
                                // For yearly filings of one specific year, no old-format rows are
                                // added at all.
                                if (namKK.Equals("2019") && kieuKyKK.Equals("Y"))
                                {
                                    continue;
                                }
                                ItemDongRau.Add(it);
                            }
                        }
                    }
                }

                // This stage is skipped when nothing was collected. The dictionaries then end up
                // empty, and the next call loads again.
                if (ItemDongRau != null && ItemDongRau.Count > 0)
                {
                    //dong rau theo bộ KH
                    var listDonGiaTinh = GeneralFunctions.getDmTaiNguyenForTinh(pathDonGiaTinh, PeriodInfo);
                    // Work is done on a deep copy because items are inserted into and removed from
                    // the list while the original is being iterated.
                    var ItemDongRau_clone = HTKKSerializer.Serializer.DeepCopy(ItemDongRau);
                    // The loop walks the original list while all inserts and removals happen on
                    // the clone.
                    foreach (var ci in ItemDongRau)
                    {
                        Predicate<CatalogItem> greaterThanFive = null;
                        Predicate<CatalogItem> greaterThanFive2 = null;
                        Predicate<CatalogItem> greaterThanFive3 = null;
                        var items = ci;
                        // Every provincial price row whose ma matches this item adds one copy of
                        // the item carrying that row's cqtgia. An item with three matching rows
                        // becomes three combobox entries.
                        var list = listDonGiaTinh.FindAll(greaterThanFive = obj => obj.ma.Equals(items.ma));
                        if (list != null && list.Count > 0)
                        {
                            var itemCu = ItemDongRau_clone.Find(greaterThanFive2 = obj => obj.id == items.id);
                            // The insert position is read before any removal, so the copies land
                            // where the original item stood.
                            var fromIndex = ItemDongRau_clone.FindIndex(greaterThanFive3 = obj => obj.id == items.id);
                            if (itemCu != null)
                            {
                                if (PeriodInfo.KieuKy == "M")
                                {
                                    // For monthly periods the original entry is removed here. The
                                    // unconditional Remove below then finds nothing more to take
                                    // for that item.
                                    ItemDongRau_clone.Remove(itemCu);
                                }
                            }
                            bool isInsert = false;

                            // For clone [A, B, C] with two price rows for B, fromIndex is 1 and
                            // the copies go in at 1 and 2, giving A, B1, B2, B, C before
                            // Remove(itemCu). For monthly periods B was removed first, which gives
                            // A, B1, B2, C directly.
                            for (int i = 0; i < list.Count; i++)
                            {
                                CatalogItem itemNew = HTKKSerializer.Serializer.DeepCopy(items);
                                // Each copy keeps every field of the item but takes the price
                                // row's cqtgia and is flagged isCqt.
                                itemNew.cqtgia = list[i].cqtgia;
                                itemNew.isCqt = true;
                                // Copies go in at fromIndex + i, which keeps them in the same
                                // order as the matching price rows.
                                ItemDongRau_clone.Insert(fromIndex + i, itemNew);
                            }
                            ItemDongRau_clone.Remove(itemCu);
                        }
                    }
                    // The expanded list replaces ItemDongRau, and the clone is reused to collect
                    // the output of the name merge.
                    ItemDongRau = HTKKSerializer.Serializer.DeepCopy(ItemDongRau_clone);
                    ItemDongRau_clone = new List<CatalogItem>();
                    // Each item is deep-copied before it can change, so the name indentation does
                    // not reach ItemDongRau while FindAll is still reading it.
                    foreach (var item in ItemDongRau)
                    {
                        var temp_ = HTKKSerializer.Serializer.DeepCopy(item);
                        var ten = temp_.ten;
                        // Items that share a name are handed to getTaiNguyenForCombobox. When it
                        // returns null, only the first item of that name group is kept, so a name
                        // appears once.
                        var itemList = ItemDongRau.FindAll(x => x.ten.Equals(ten));
                        // Only names that occur more than once are passed to
                        // getTaiNguyenForCombobox.
                        if (itemList != null && itemList.Count > 1)
                        {
                            temp_ = GeneralFunctions.getTaiNguyenForCombobox(temp_, itemList);
                            if (temp_ == null)
                            {
                                if (item.id == itemList[0].id)
                                {
                                    ItemDongRau_clone.Add(HTKKSerializer.Serializer.DeepCopy(item));
                                }
                            }
                        }

                        if (temp_ != null)
                        {
                            if (!HTKKFormater.isNullString(temp_.level) && HTKKFormater.IsNumber(temp_.level))
                            {
                                // A numeric level is turned into leading spaces in front of the
                                // name, so the combobox shows the hierarchy by indentation.
                                temp_.ten = HTKKFile.addSpace(ConvertHelpers.ConvertToInt(temp_.level, 0)) + temp_.ten;
                            }
                            ItemDongRau_clone.Add(temp_);
                        }
                    }
                    // Entries are deep-copied again before their id is rewritten, so the clone
                    // keeps its original ids.
                    for (int i = 0; i < ItemDongRau_clone.Count; i++)
                    {
                        CatalogItem it = HTKKSerializer.Serializer.DeepCopy(ItemDongRau_clone[i]);
                        // The key joins id, ma, thuesuat, giatoithieu and cqtgia with "_". For id
                        // 7, ma 0101, rate 5, floor 100 and price 250 it is "7_0101_5_100_250".
                        // Because the price is part of the key, one catalogue item repeated with
                        // different cqtgia values still gives distinct entries.
                        string[] arr = { it.id, "_", it.ma, "_", it.thuesuat, "_", it.giatoithieu, "_", it.cqtgia };
                        // string.Concat treats null pieces as empty, so an old-format item without
                        // floor or price gets a key such as "7_0101_5__".
                        string vltre = string.Concat(arr);//id: id_ma_thuesuat_giatoithieu_cqtgia
                        
                        // CellEditchange_0 depends on this field order: 0 key, 1 code, 2 name, 3
                        // unit, 4 rate, 5 and 6 the fixed "0" and "1", 7 sub-item code.
                        string[] arrGetID = { vltre, it.ma, it.ten, it.dvt, it.thuesuat, "0", "1", it.matieumuc };
                        it.id = vltre;
                        // A repeated key keeps only its first row. Later rows with identical
                        // fields are dropped, so _dmKSData and both dictionaries stay the same
                        // length.
                        if (!dicTemp.ContainsKey(vltre))
                        {
                            // The name shown is field 2, including any indentation added above.
                            string ten = arrGetID[2];
                            dicDMKhoangSanTempNew.Add(vltre, ten);
                            dicTemp.Add(vltre, arrGetID);
                            _dmKSData.Add(it);
                        }
                    }
                }
                // Both resource dictionaries are replaced together, so the tain1 and tain2
                // handlers see the same load.
                dicDMKhoangSan = dicTemp;
                dicDMKhoangSanTmp = dicDMKhoangSanTempNew;

                return dicDMKhoangSanTempNew;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Returns the list object itself, not a copy. A later load assigns a new list, so a caller
        /// still holding the old one no longer sees updates.
        /// </summary>
        public List<CatalogItem> GetItemDm_GetDMKhoangSan()
        {
            return _dmKSData;
        }
        private bool kyKeKhaiTrongHL(CatalogItem itemTinh, HTKKPeriodInfo PeriodInfo)
        {
            bool checkT = false;
            try
            {
                DateTime[] vldt = new DateTime[2];
                DateTime[] vldtData = new DateTime[2];

                //-----------vldt0------------
                if (!HTKKFormater.isNullString(itemTinh.cqthltu))
                {
                    // ParseExact throws on any format other than dd/MM/yyyy. The catch then
                    // returns false, which counts the item as outside its period.
                    vldt[0] = DateTime.ParseExact(itemTinh.cqthltu, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                }
                else
                {
                    // An item without a start or end date is never in effect.
                    return false;
                }
                //------------v1dt1-----------
                if (!HTKKFormater.isNullString(itemTinh.cqthlden))
                {
                    vldt[1] = DateTime.ParseExact(itemTinh.cqthlden, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                }
                else
                {
                    return false;
                }

                string year = PeriodInfo.Nam;
                DateTime valueDate;

                //-----------vldt[0]------------
                string sDate = PeriodInfo.TuNgay;
                if (!HTKKFormater.isNullString(sDate))
                {
                    valueDate = DateTime.ParseExact(sDate, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                }
                else
                {
                    sDate = PeriodInfo.TuThang;
                    if (!HTKKFormater.isNullString(sDate))
                    {
                        // A month-only period start such as "03/2021" becomes the first of that
                        // month.
                        valueDate = DateTime.ParseExact("01/" + sDate, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        valueDate = DateTime.ParseExact("01/01/" + year, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    }
                }
                vldtData[0] = valueDate;

                //------------vldt[1]-----------
                sDate = PeriodInfo.DenNgay;
                if (!HTKKFormater.isNullString(sDate))
                {
                    valueDate = DateTime.ParseExact(sDate, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                }
                else
                {
                    sDate = PeriodInfo.DenThang;
                    if (!HTKKFormater.isNullString(sDate))
                    {
                        valueDate = DateTime.ParseExact("01/" + sDate, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                        // For a month-only end date the period runs to the month's last day. For
                        // example, "02/2023" gives 28/02/2023.
                        DateTime datex = new DateTime(valueDate.Year, valueDate.Month, 1);
                        datex = datex.AddMonths(1);
                        valueDate = datex.AddDays(-1);
                    }
                    else
                    {
                        valueDate = DateTime.ParseExact("01/12/" + year, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                        DateTime datex = new DateTime(valueDate.Year, valueDate.Month, 1);
                        datex = datex.AddMonths(1);
                        valueDate = datex.AddDays(-1);
                    }
                }
                vldtData[1] = valueDate;

                //Check du lieu ky ke khai phai trong khoang thoi gian ap dung
                if (vldtData[0] >= vldt[0] && vldtData[1] <= vldt[1])
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            return checkT;
        }

        /// <summary>
        /// Lay danh sach khoang san bao ve moi truong
        /// </summary>
        /// <param name="pathFile"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDMKSBVMT(string pathFile)
        {
            try
            {
                // This reads and writes the same cache fields as GetDMKhoangSan, not the KSBVMT
                // ones.
                if (dicDMKhoangSanTmp.Count > 0)
                    return dicDMKhoangSanTmp;

                Dictionary<string, string[]> dicTemp = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDMKhoangSanTempNew = new Dictionary<string, string>();

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(pathFile);
                XmlNodeList elemList = xmlDoc.GetElementsByTagName("Cell");

                foreach (XmlNode node in elemList)
                {
                    string value = node.Attributes["Value"].Value;
                    // The split and both keys work as in GetDMKhoangSan. This name-keyed array is
                    // what the tain2 branch finds when IS_DM_MOI is not "1".
                    string[] arr1 = Regex.Split(value, "###");
                    var id = arr1[1];
                    var ten = arr1[2];

                    dicDMKhoangSanTempNew.Add(id, ten);
                    dicTemp.Add(ten, arr1);
                }

                dicDMKhoangSan = dicTemp;
                dicDMKhoangSanTmp = dicDMKhoangSanTempNew;

                return dicDMKhoangSanTempNew;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Builds the KSBVMT catalogue from the same kinds of files as GetDMKhoangSanNew but into
        /// its own caches. It adds no provincial prices and does no name merge; a shared name is
        /// told apart by a code suffix instead.
        /// </summary>
        public Dictionary<string, string> GetDMKSBVMTNew(List<PathDm> pathDms)
        {
            try
            {
                _isDmMoi = true;
                if (dicDMKSBVMTTmp.Count > 0)
                    return dicDMKSBVMTTmp;
                // _dmBVMTData is emptied before the path check, the same way _dmKSData is in
                // GetDMKhoangSanNew.
                _dmBVMTData = new List<CatalogItem>();
                var ItemDongRau = new List<CatalogItem>(); //list item dong rau
                Dictionary<string, string[]> dicTemp = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDMKhoangSanTempNew = new Dictionary<string, string>();
                Serializer s = new Serializer();
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }

                foreach (var pathDm in pathDms)
                {
                    if (pathDm == null)
                        continue;
                    else if (pathDm.dmNew)
                    {
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) || HTKKFormater.isNullString(pathDm.pathSaveInt))
                        {
                            continue;
                        }

                        string pathSaveFile = pathDm.pathSaveDataFile;
                        if (!File.Exists(pathSaveFile))
                            pathSaveFile = pathDm.pathSaveInt;

                        string dataconfig = System.IO.File.ReadAllText(pathSaveFile);
                        dmconfig cfs = s.Deserialize<dmconfig>(dataconfig);

                        dataconfig = System.IO.File.ReadAllText(pathDm.pathDataDm);
                        danhmuc dm = s.Deserialize<danhmuc>(dataconfig);

                        if (dm != null && dm.items.Count > 0 && cfs != null && cfs.dmcfs.Count > 0)
                        {
                            List<CatalogItem> itemsCF = dm.items; // danh muc tu server
                            CatalogConfigEntry stronghold = null; // thong tin cau hinh
                            foreach (var u in cfs.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(u.type) && u.type.Equals(dm.type))
                                {
                                    stronghold = u;
                                    break;
                                }
                            }
                            // A missing configuration for the catalogue type returns null for the
                            // whole call, as in GetDMKhoangSanNew.
                            if (stronghold == null || stronghold.cells == null || stronghold.cells.Count == 0)
                                return null;
                            int cfCount = stronghold.cells.Count;
                            for (int i = 0; i < itemsCF.Count; i++)
                            {
                                CatalogItem itm = itemsCF[i];
                                if (HTKKFormater.isNullString(stronghold.active))
                                {
                                    // With no active list, only items whose check field parses as
                                    // true are taken. Convert.ToBoolean throws on text other than
                                    // true or false, and the catch then returns null.
                                    if (!HTKKFormater.isNullString(itm.check) && Convert.ToBoolean(itm.check))
                                    {
                                        ItemDongRau.Add(itm);
                                    }
                                }
                                else
                                {
                                    // Ids are wrapped in tildes before the search, as in
                                    // GetDMKhoangSanNew, so a partial id cannot match.
                                    if (stronghold.active.IndexOf("~" + itm.id + "~") > -1)
                                    {
                                        ItemDongRau.Add(itm);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        string pathSaveFile = pathDm.pathSaveDataFileOld;
                        if (!File.Exists(pathSaveFile))
                            pathSaveFile = pathDm.pathSaveIntOld;
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.Load(pathSaveFile);
                        XmlNodeList elemList = xmlDoc.GetElementsByTagName("Cell");

                        foreach (XmlNode node in elemList)
                        {
                            string value = node.Attributes["Value"].Value;
                            string[] arr1 = Regex.Split(value, "###");
                            if (arr1[arr1.Length - 1] == "1")
                            {
                                CatalogItem it = new CatalogItem();
                                it.id = arr1[0];
                                it.ma = arr1[1];
                                it.ten = arr1[2];
                                it.dvt = arr1[3];
                                it.thuesuat = arr1[4];
                                if (namKK.Equals("2019") && kieuKyKK.Equals("Y"))
                                {
                                    continue;
                                }
                                ItemDongRau.Add(it);
                            }
                        }
                    }
                }

                //Xu ly trung ten
                if (ItemDongRau != null && ItemDongRau.Count > 0)
                {
                    // Keys are built from id, code, rate, floor and price exactly as in
                    // GetDMKhoangSanNew, so both catalogues share one key layout.
                    foreach (var item in ItemDongRau)
                    {
                        var itemd = item;
                        // A name shared by several items gets its ma appended in brackets so the
                        // combobox entries can be told apart. For example, "Cát" becomes "Cát(
                        // 0102 )".
                        Predicate<CatalogItem> obj = o => o.ten.Equals(itemd.ten);
                        var gd = ItemDongRau.FindAll(obj);
                        var ten = itemd.ten;
                        if (gd != null && gd.Count > 1)
                        {
                            ten = itemd.ten + "( " + itemd.ma + " )";
                        }
                        string[] arr = { itemd.id, "_", itemd.ma, "_", itemd.thuesuat, "_", itemd.giatoithieu, "_", itemd.cqtgia };
                        string vltre = string.Concat(arr);//id: id_ma_thuesuat_giatoithieu_cqtgia
                        // The array uses the same eight-field order as GetDMKhoangSanNew, but
                        // field 2 carries the code suffix when the name is shared. That text is
                        // the dicDMKSBVMT key the tain2 branch looks up.
                        string[] arrGetID = { vltre, itemd.ma, ten, itemd.dvt, itemd.thuesuat, "0", "1", itemd.matieumuc };
                        itemd.id = vltre;
                        if (!dicDMKhoangSanTempNew.ContainsKey(vltre))
                        {
                            string tenMoi = arrGetID[2];
                            dicDMKhoangSanTempNew.Add(vltre, tenMoi);
                            // The name-keyed dictionary keeps the first array for a name. The
                            // id-keyed one still receives every distinct key.
                            if (!dicTemp.ContainsKey(tenMoi))
                            {
                                dicTemp.Add(tenMoi, arrGetID);
                            }
                            _dmBVMTData.Add(itemd);
                        }
                    }
                }

                // Only the KSBVMT caches are written here; dicDMKhoangSan is left unchanged.
                dicDMKSBVMT = dicTemp;
                dicDMKSBVMTTmp = dicDMKhoangSanTempNew;

                return dicDMKhoangSanTempNew;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Returns the live list, in the same way as GetItemDm_GetDMKhoangSan.
        /// </summary>
        public List<CatalogItem> GetItemDm_GetDMKSBVMT()
        {
            return _dmBVMTData;
        }

        /// <summary>
        /// Loads unit names from the Item elements of one XML file and keys them by position.
        /// </summary>
        public Dictionary<string, string> GetDMDonVi(string pathFile)
        {
            try
            {
                if (dicDMDonVi.Count > 0)
                    return dicDMDonVi;

                Dictionary<string, string> dicTemp = new Dictionary<string, string>();

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(pathFile);
                // Here the elements are named Item and the attribute is a lowercase "value". XML
                // attribute names are case-sensitive, so an attribute spelled "Value" is not read.
                XmlNodeList elemList = xmlDoc.GetElementsByTagName("Item");

                int counter = 0;
                foreach (XmlNode node in elemList)
                {
                    // Three Item elements give the keys "1", "2" and "3", so keys never repeat and
                    // Add cannot fail on a duplicate.
                    string value = node.Attributes["value"].Value;
                    counter++;
                    // Keys are the 1-based position of each Item element, so the first unit is
                    // "1".
                    dicTemp.Add(counter.ToString(), value);
                }

                dicDMDonVi = dicTemp;
                return dicTemp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Reads units the same way as GetDMDonVi, from whatever file is passed in.
        /// </summary>
        public Dictionary<string, string> GetDMTTDBDonVi(string pathFile)
        {
            try
            {
                // This shares dicDMDonVi with GetDMDonVi, so whichever loads first serves both.
                if (dicDMDonVi.Count > 0)
                    return dicDMDonVi;

                Dictionary<string, string> dicTemp = new Dictionary<string, string>();

                XmlDocument xmlDoc = new XmlDocument();
                // A missing file makes Load throw and the method return null, which leaves the
                // cache empty for a later try.
                xmlDoc.Load(pathFile);
                XmlNodeList elemList = xmlDoc.GetElementsByTagName("Item");

                int counter = 0;
                foreach (XmlNode node in elemList)
                {
                    string value = node.Attributes["value"].Value;
                    counter++;
                    dicTemp.Add(counter.ToString(), value);
                }

                dicDMDonVi = dicTemp;
                return dicTemp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Table
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="frRow"></param>
        /// <param name="rowCount"></param>
        /// <param name="sInfo"></param>
        public static void RemoveDataRows(SheetView sView, int frRow, int rowCount, HTKKCMCSheetInfo sInfo)
        {
            //Kiểm tra trường hợp rowCount = 0, tránh xóa từ 0 xuống dưới
            if (rowCount == 0)
                return;
            // Rows are removed from the sheet first. Tables that start below the removed block are
            // then moved up by rowCount so their stored positions match the sheet again.
            sView.Rows.Remove(frRow, rowCount);
            // With frRow 40 (sheet row 41) and rowCount 2, a table starting at row 45 moves to 43,
            // while a table starting at row 41 keeps its start.
            foreach (HTKKCMCTableInfo tableInfo in sInfo.Tables)
            {
                // DataLocationTemplateRowStart is 1-based and frRow is 0-based, hence the + 1.
                if (tableInfo.Location.DataLocationTemplateRowStart > (frRow + 1))
                {
                    tableInfo.Increment(rowCount * -1);
                }
            }
            // Static cells are moved by the same amount; IncrementStaticCell receives the 0-based
            // start row.
            sInfo.IncrementStaticCell(frRow, rowCount * -1);
        }
        /// <summary>
        /// Writes sequence numbers into the numbering column of a table's data rows.
        /// </summary>
        public static void fpSpReindexingTableTemplate(SheetView sView, HTKKCMCTableInfo tableInfo)
        {
            try
            {
                // A table starting at 1-based row 50 with three rows gets "1", "2" and "3" in rows
                // 50 to 52 of its sequence column. An empty table gets nothing.
                for (int Row = 0; Row < tableInfo.RowsValues.Count; Row++)
                {
                    int colCounter = tableInfo.iColumnSTT;
                    bool test = (tableInfo.CellTableSTT != null);
                    if (tableInfo.CellTableSTT != null)
                    {
                        // Row numbers restart at 1 for each table and take the table's prefix when
                        // it has one, e.g. "2.1", "2.2".
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + Row - 1, tableInfo.iColumnSTT - 1].Text =
                                 tableInfo.CellTableSTT.Value + "." + (Row + 1).ToString();
                    }
                    else
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + Row - 1, tableInfo.iColumnSTT - 1].Text =
                                 (Row + 1).ToString();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #region thue VM
        /// <summary>
        /// Picks the newest BVMT catalogue file whose start month is not after the end of the
        /// period, and loads it into the name-keyed cache.
        /// </summary>
        public Dictionary<string, string> GetDMThueBVMT(string pathFile, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                string valueT09;
                string valueT09Mac = "";
                valueT09 = "112020#092020#012020#012019#012018#052017#052015#092014#092013#022013#011900";
                List<string> arrTemp = new List<string>();

                // File names are gathered from HTKKConfig.INTERFACE_INI but opened under pathFile.
                // A chosen name that is missing there makes the method return null.
                string iniPath = HTKKConfig.INTERFACE_INI;
                DirectoryInfo diTemp = new DirectoryInfo(iniPath);
                if (diTemp.Exists)
                {
                    FileInfo[] files = diTemp.GetFiles();
                    if (files.Length > 0)
                    {
                        foreach (FileInfo f in files)
                        {
                            if (f.Name.Contains("Catalogue_DM_thue_BVMT_"))
                            {
                                // File names carry a six-character suffix in MMyyyy form after the
                                // prefix. The suffix is what gets parsed below.
                                arrTemp.Add(f.Name.Replace("Catalogue_DM_thue_BVMT_", "").Replace(".xml", ""));
                            }
                        }
                    }
                }

                #region get BVMT
                DateTime vldt, vldtD;
                // valueTDate starts far in the past, so the first qualifying file is taken, and a
                // later one replaces it only if it starts no earlier.
                DateTime valueTDate = new DateTime(1900, 1, 1);
                int nam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                int thang = ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);
                // The cache check comes after the directory scan, so the folder is still listed
                // even on cached calls.
                if (dicDMThueBVMTTmp.Count > 0)
                    return dicDMThueBVMTTmp;
                string path = "";
                // For a period in month 6, with files starting in months 1 and 11 of the same
                // year, vldt is day 30 of month 6, so the month-1 file is used. A missing year or
                // month converts to 0, the DateTime constructor throws, and null is returned.
                if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "D")
                {
                    // vldt becomes the last day of the period month: first of the month, plus one
                    // month, minus one day. February in a non-leap year gives the 28th.
                    vldt = new DateTime(nam, thang, 1);
                    vldt = vldt.AddMonths(1);
                    vldt = vldt.AddDays(-1);
                    // A suffix shorter than two characters makes Substring throw, and the method
                    // returns null.
                    for (var i = 0; i < arrTemp.Count; i++)
                    {
                        // Substring(2) is the year and Substring(0, 2) the month. The newest
                        // catalogue starting on or before the period end wins.
                        vldtD = new DateTime(ConvertHelpers.ConvertToInt(arrTemp[i].Substring(2), 0), ConvertHelpers.ConvertToInt(arrTemp[i].Substring(0, 2), 0), 1);
                        if (DateTime.Compare(vldt, vldtD) >= 0)
                        {
                            // The >= lets a later file in the list with the same start replace an
                            // earlier one.
                            if (DateTime.Compare(vldtD, valueTDate) >= 0)
                            {
                                valueTDate = vldtD;
                                valueT09Mac = arrTemp[i];
                            }
                        }
                    }
                }
                else if (PeriodInfo.KieuKy == "Y")
                {
                    // Yearly periods end on the last day of month 12, so any file starting in that
                    // year qualifies.
                    vldt = new DateTime(nam, 12, 1);
                    vldt = vldt.AddMonths(1);
                    vldt = vldt.AddDays(-1);
                    // For this one year the catalogue suffix is fixed instead of being searched.
                    if (PeriodInfo.Nam == "2020")
                    {
                        valueT09Mac = "012020";
                    }
                    else
                    {
                        for (var i = 0; i < arrTemp.Count; i++)
                        {
                            vldtD = new DateTime(ConvertHelpers.ConvertToInt(arrTemp[i].Substring(2), 0), ConvertHelpers.ConvertToInt(arrTemp[i].Substring(0, 2), 0), 1);
                            if (DateTime.Compare(vldt, vldtD) >= 0)
                            {
                                if (DateTime.Compare(vldtD, valueTDate) >= 0)
                                {
                                    valueTDate = vldtD;
                                    valueT09Mac = arrTemp[i];
                                }
                            }
                        }
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    // The quarter number comes from PeriodInfo.Quy, and GetNgayDauQuy supplies the
                    // date to which three months are added.
                    int qui = ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0);
                    // For quarters, vldt is the end of the quarter.
                    vldt = GeneralFunctions.GetNgayDauQuy(qui, nam, 1, 1);
                    vldt = vldt.AddMonths(3);
                    vldt = vldt.AddDays(-1);
                    for (var i = 0; i < arrTemp.Count; i++)
                    {
                        vldtD = new DateTime(ConvertHelpers.ConvertToInt(arrTemp[i].Substring(2), 0), ConvertHelpers.ConvertToInt(arrTemp[i].Substring(0, 2), 0), 1);
                        if (DateTime.Compare(vldt, vldtD) >= 0)
                        {
                            if (DateTime.Compare(vldtD, valueTDate) >= 0)
                            {
                                valueTDate = vldtD;
                                valueT09Mac = arrTemp[i];
                            }
                        }
                    }
                }
                // When no file qualifies, valueT09Mac stays empty and the path ends in
                // "Catalogue_DM_thue_BVMT_.xml", which is then looked for like any other file.
                path = pathFile + "\\Catalogue_DM_thue_BVMT_" + valueT09Mac + ".xml";

                Dictionary<string, string[]> dicTemp = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDMThueTieuThuDBTempNew = new Dictionary<string, string>();

                XmlDocument xmlDoc = new XmlDocument();
                // A missing catalogue file returns null without touching the caches, so a later
                // call tries again.
                if (!System.IO.File.Exists(path))
                    return null;

                xmlDoc.Load(path);
                // Items are Item elements with a "Value" attribute. Field 0 is the id and field 1
                // is the name that the bvmt branch of CellEditchange_0 looks up.
                XmlNodeList elemList = xmlDoc.GetElementsByTagName("Item");

                foreach (XmlNode node in elemList)
                {
                    string value = node.Attributes["Value"].Value;
                    string[] arr1 = Regex.Split(value, "###");
                    var id = arr1[0];
                    var ten = arr1[1];

                    dicDMThueTieuThuDBTempNew.Add(id, ten);
                    // Duplicate names or ids make Add throw, and the method then returns null.
                    dicTemp.Add(arr1[1], arr1);
                }
                dicDMThueBVMT = dicTemp;
                dicDMThueBVMTTmp = dicDMThueTieuThuDBTempNew;

                return dicDMThueTieuThuDBTempNew;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        #endregion
        #region nhom nghanh nghe
        /// <summary>
        /// Loads the business-line catalogue from one XML file of Cell elements, keeping only
        /// active rows.
        /// </summary>
        public Dictionary<string, string> GetDMNganhNgheKD(string pathFile)
        {
            try
            {
                string path = pathFile;

                if (dicDMNganhNgheKDTmp.Count > 0)
                    return dicDMNganhNgheKDTmp;

                Dictionary<string, string[]> dicTemp = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDMNganhNgheKDTempNew = new Dictionary<string, string>();

                XmlDocument xmlDoc = new XmlDocument();
                // A missing file returns null before any cache is touched.
                if (!File.Exists(path)) return null;
                xmlDoc.Load(path);
                XmlNodeList elemList = xmlDoc.GetElementsByTagName("Cell");
                foreach (XmlNode node in elemList)
                {
                    string value = node.Attributes["Value"].Value;
                    // The row "11###Trade###1" gives id "11" and name "Trade" and is kept, while
                    // "12###Other###0" is dropped.
                    string[] arr1 = Regex.Split(value, "###");
                    // Only rows whose third field is "1" are loaded; shorter rows are skipped.
                    if (arr1.Length > 2 && arr1[2] == "1")
                    {
                        var id = arr1[0];
                        var ten = arr1[1];

                        // A repeated id or name makes Add throw, and the method returns null with
                        // the caches unchanged.
                        dicDMNganhNgheKDTempNew.Add(id, ten);
                        dicTemp.Add(arr1[1], arr1);
                    }
                }
                dicDMNganhNgheKD = dicTemp;
                dicDMNganhNgheKDTmp = dicDMNganhNgheKDTempNew;

                return dicDMNganhNgheKDTempNew;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Loads business groups from DM_NHOMNGANHNGHE.xml inside the folder pathFile. A row needs
        /// at least two fields.
        /// </summary>
        public Dictionary<string, string> GetDMNhomNganhNgheKD(string pathFile)
        {
            try
            {
                // The path is built before the cache check, but the file is opened only until a
                // load succeeds.
                string path = pathFile + "\\DM_NHOMNGANHNGHE.xml";
                if (dicDMNhomNganhNgheKDTmp.Count > 0)
                    return dicDMNhomNganhNgheKDTmp;

                Dictionary<string, string[]> dicTemp = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDMNhomNganhNgheKDTempNew = new Dictionary<string, string>();

                XmlDocument xmlDoc = new XmlDocument();
                if (!File.Exists(path)) return null;
                xmlDoc.Load(path);
                XmlNodeList elemList = xmlDoc.GetElementsByTagName("Item");
                foreach (XmlNode node in elemList)
                {
                    string value = node.Attributes["Value"].Value;
                    string[] arr1 = Regex.Split(value, "###");
                    // A repeated id or name makes Add throw, and the method returns null.
                    if (arr1.Length > 1)
                    {
                        var id = arr1[0];
                        var ten = arr1[1];

                        dicDMNhomNganhNgheKDTempNew.Add(id, ten);
                        dicTemp.Add(arr1[1], arr1);
                    }
                }
                dicDMNhomNganhNgheKD = dicTemp;
                dicDMNhomNganhNgheKDTmp = dicDMNhomNganhNgheKDTempNew;

                return dicDMNhomNganhNgheKDTempNew;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        #endregion
        /// <summary>
        /// Loads the old TTDB catalogue from one XML file of Cell elements.
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDB(string pathFile)
        {
            try
            {
                string path = pathFile;

                if (dicDMThueDBTmp.Count > 0)
                    return dicDMThueDBTmp;

                Dictionary<string, string[]> dicTemp = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDMThueTieuThuDBTempNew = new Dictionary<string, string>();

                XmlDocument xmlDoc = new XmlDocument();
                if (!File.Exists(path)) return null;
                xmlDoc.Load(path);
                XmlNodeList elemList = xmlDoc.GetElementsByTagName("Cell");
                foreach (XmlNode node in elemList)
                {
                    string value = node.Attributes["Value"].Value;
                    string[] arr1 = Regex.Split(value, "###");
                    // Rows with five or more fields are kept. Field 1 is the code and field 4 the
                    // rate.
                    if (arr1.Length > 4)
                    {
                        var id = arr1[1];
                        // The display text adds the rate, e.g. "Rượu (35%)". The edit handler
                        // looks rows up by this full text.
                        var ten = arr1[2].Trim() + " (" + arr1[4].Trim() + "%)";


                        // Duplicates are skipped here instead of throwing, so the first row wins
                        // for both the id and the display text.
                        if (!(dicDMThueTieuThuDBTempNew.ContainsKey(id))) dicDMThueTieuThuDBTempNew.Add(id, ten);
                        if (!(dicTemp.ContainsKey(ten))) dicTemp.Add(ten, arr1);
                    }
                }
                // Both caches are replaced together only after the whole file has been read.
                dicDMThueDB = dicTemp;
                dicDMThueDBTmp = dicDMThueTieuThuDBTempNew;

                return dicDMThueTieuThuDBTempNew;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Loads the TTDB catalogue from new-format files and old XML. Only codes starting with "1"
        /// are kept, and the display texts take the form "name (rate %)".
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDBNew(List<PathDm> pathDms)
        {
            try
            {
                if (dicDMThueDBTmp.Count > 0)
                    return dicDMThueDBTmp;

                Dictionary<string, string[]> dicTemp = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDMThueTieuThuDBTempNew = new Dictionary<string, string>();
                Serializer s = new Serializer();
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }

                foreach (var pathDm in pathDms)
                {
                    if (pathDm == null)
                        continue;
                    else if (pathDm.dmNew)
                    {
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) || HTKKFormater.isNullString(pathDm.pathSaveInt))
                        {
                            continue;
                        }

                        string pathSaveFile = pathDm.pathSaveDataFile;
                        if (!File.Exists(pathSaveFile))
                            pathSaveFile = pathDm.pathSaveInt;

                        string dataconfig = System.IO.File.ReadAllText(pathSaveFile);
                        dmconfig cfs = s.Deserialize<dmconfig>(dataconfig);

                        dataconfig = System.IO.File.ReadAllText(pathDm.pathDataDm);
                        danhmuc dm = s.Deserialize<danhmuc>(dataconfig);

                        if (dm != null && dm.items.Count > 0 && cfs != null && cfs.dmcfs.Count > 0)
                        {
                            List<CatalogItem> itemsCF = dm.items; // danh muc tu server
                            CatalogConfigEntry stronghold = null; // thong tin cau hinh
                            foreach (var u in cfs.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(u.type) && u.type.Equals(dm.type))
                                {
                                    stronghold = u;
                                    break;
                                }
                            }
                            if (stronghold == null || stronghold.cells == null || stronghold.cells.Count == 0)
                                return null;
                            int cfCount = stronghold.cells.Count;
                            for (int i = 0; i < itemsCF.Count; i++)
                            {
                                CatalogItem itm = itemsCF[i];
                                
                                if (HTKKFormater.isNullString(stronghold.active))
                                {
                                    //Ktra ma bat dau tu '1' va chon
                                    if (!HTKKFormater.isNullString(itm.check) && Convert.ToBoolean(itm.check))
                                    {
                                        
                                        // Only codes starting with "1" are taken into the special
                                        // consumption tax list.
                                        if (itm.ma.StartsWith("1"))
                                        {
                                            // New-format arrays have seven fields: id, code, name,
                                            // unit, rate, "0" and "1". The ttdb branch of
                                            // CellEditchange_0 reads fields 1, 3 and 4.
                                            string[] arr1_ = { itm.id, itm.ma, itm.ten, itm.dvt, itm.thuesuat, "0", "1" };
                                            var id = arr1_[1];
                                            var ten = arr1_[2];
                                            if (!string.IsNullOrEmpty(itm.thuesuat))
                                            {
                                                // The name "Beer" at rate "65" is shown as "Beer (65
                                                // %)". An empty rate leaves the bare name.
                                                ten = ten + " (" + itm.thuesuat + " %)";
                                            }

                                            if (!(dicDMThueTieuThuDBTempNew.ContainsKey(id))) dicDMThueTieuThuDBTempNew.Add(id, ten);
                                            if (!(dicTemp.ContainsKey(ten))) dicTemp.Add(ten, arr1_);
                                        }
                                    }
                                }
                                else
                                {
                                    if (stronghold.active.IndexOf("~" + itm.id + "~") > -1)
                                    {
                                        // check is compared to the exact text "true", which is
                                        // case-sensitive. The branch above parses it as a boolean
                                        // instead.
                                        if (itm.ma.StartsWith("1") && "true".Equals(itm.check))//Ktra ma bat dau tu '1' va chon
                                        {
                                            string[] arr1_ = { itm.id, itm.ma, itm.ten, itm.dvt, itm.thuesuat, "0", "1" };
                                            var id = arr1_[1];
                                            var ten = arr1_[2];
                                            if (!string.IsNullOrEmpty(itm.thuesuat))
                                            {
                                                ten = ten + " (" + itm.thuesuat + " %)";
                                            }

                                            if (!(dicDMThueTieuThuDBTempNew.ContainsKey(id))) dicDMThueTieuThuDBTempNew.Add(id, ten);
                                            if (!(dicTemp.ContainsKey(ten))) dicTemp.Add(ten, arr1_);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        string pathSaveFile = pathDm.pathSaveDataFileOld;
                        if (!File.Exists(pathSaveFile))
                            pathSaveFile = pathDm.pathSaveIntOld;
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.Load(pathSaveFile);
                        XmlNodeList elemList = xmlDoc.GetElementsByTagName("Cell");

                        foreach (XmlNode node in elemList)
                        {
                            string value = node.Attributes["Value"].Value;
                            string[] arr1 = Regex.Split(value, "###");

                            if (arr1.Length > 2)
                            {
                                // Old-format rows need a code starting with "1" and a last field
                                // of "1".
                                if (arr1[1].StartsWith("1") && arr1[arr1.Length - 1] == "1")
                                {
                                    // Old rows are keyed by field 1, the code, like the other TTDB
                                    // loaders.
                                    var id = arr1[1];
                                    var ten = arr1[2].Trim();
                                    // arr1[4] is read when only Length > 2 has been checked. A row
                                    // with three or four fields throws, and the catch returns
                                    // null.
                                    var thueSuat = arr1[4].Trim();
                                    if (!string.IsNullOrEmpty(thueSuat))
                                    {
                                        ten = ten + " (" + thueSuat + " %)";
                                    }
                                    if (!(dicDMThueTieuThuDBTempNew.ContainsKey(id))) dicDMThueTieuThuDBTempNew.Add(id, ten);
                                    if (!(dicTemp.ContainsKey(ten))) dicTemp.Add(ten, arr1);
                                }
                            }
                        }
                    }
                }

                // If any path throws, the caches keep their earlier state and null is returned.
                dicDMThueDB = dicTemp;
                dicDMThueDBTmp = dicDMThueTieuThuDBTempNew;

                return dicDMThueTieuThuDBTempNew;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        public void Refresh_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int actionType)
        {
            try
            {
                SheetView sViewKQ = winFpSpread.Sheets[1];
                CheckPhuLuc(winFpSpread, ToKhaiInfo);
                // Values on lines 28 to 31 are zeroed whenever the appendix set changes, so no
                // stale totals stay after removing a sheet.
                ClearDataCt28DenCt31(winFpSpread, ToKhaiInfo);
                if (actionType == 2)
                {
                }
                else if (actionType == 1)
                {

                }
                CheckChonPhuLucVaHinhThucKhongThoaMan(winFpSpread.Sheets[0], _PeriodInfo, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Only the filing-option check is redone here.
        /// </summary>
        public void Refresh_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int actionType)
        {
            try
            {
                CheckChonPhuLucVaHinhThucKhongThoaMan(winFpSpread.Sheets[0], _PeriodInfo, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                CheckPhuLuc(winFpSpread, ToKhaiInfo);
                ClearDataCt28DenCt31(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Rebuilds the AE sub-item code of every detail row from the code in AB and the type tag
        /// in AC.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheetView0 = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo0 = ToKhaiInfo.SheetInfos[0];
                int colCT19Ma = HTKKFile.ColumnLettersToIndex("AB");
                int colCT19Xvt = HTKKFile.ColumnLettersToIndex("AE");
                int colCT19Loai = HTKKFile.ColumnLettersToIndex("AC");
                // Table 0 is skipped. For every row in the other tables the sub-item code in AE is
                // rebuilt from the code in AB for the row's type in AC; an empty code clears it.
                for (int iTable = 1; iTable < sheetInfo0.Tables.Count; iTable++)
                {
                    var table = sheetInfo0.Tables[iTable];
                    int startRow = table.Location.DataLocationTemplateRowStart;
                    for (int iRow = 0; iRow < table.RowsValues.Count; iRow++)
                    {
                        // Rows are read from each table's stored 1-based start, so the loop
                        // follows the table wherever rows were added.
                        string valueCt19 = sheetView0.Cells[startRow + iRow - 1, colCT19Ma - 1].Text.Trim();
                        string valueXvt = "";
                        string loai = sheetView0.Cells[startRow + iRow - 1, colCT19Loai - 1].Text.Trim();
                        if (!string.IsNullOrEmpty(valueCt19))
                        {
                            if (loai == "bvmt")
                                valueXvt = GeneralFunctions.GetMaTieuMucByMaHH(valueCt19, "BVMT");
                            else if (loai == "tain2")
                                valueXvt = GeneralFunctions.GetMaTieuMucByMaHH(valueCt19, "PBVMT");
                            else if (loai == "tain1")
                            {
                                // tain1 codes are looked up in _dmKSData by code. With no match,
                                // AE keeps its current text, which is written back unchanged.
                                CatalogItem itemKS = _dmKSData == null ? null : _dmKSData.Find(x => valueCt19.Equals(x.ma));
                                valueXvt = itemKS != null ? itemKS.matieumuc : sheetView0.Cells[startRow + iRow - 1, colCT19Xvt - 1].Text;
                            }
                            else
                                valueXvt = GeneralFunctions.GetMaTieuMucByMaHH(valueCt19, "TTDB");
                        }
                        // A row with an empty code gets an empty AE.
                        sheetView0.Cells[startRow + iRow - 1, colCT19Xvt - 1].Value = valueXvt;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // The exception is logged and then thrown again, so the caller sees the import
                // failure.
                throw ex;
            }
        }
        
        /// <summary>
        /// Returns the CQT price of the first catalogue item whose key equals ma, or zero.
        /// </summary>
        public double getDonGia(string ma)
        {
            double vlt = 0;
            try
            {
                // An empty key or an empty _dmKSData returns 0 without any search.
                if (!HTKKFormater.isNullString(ma) && _dmKSData != null && _dmKSData.Count > 0)
                {
                    // The first item whose composite key equals the code is used. Zero is
                    // returned when there is no CQT price.
                    var item = _dmKSData.Find(x => x.id == ma);
                    if (item != null)
                    {
                        if (ConvertHelpers.ToNumber(item.cqtgia, ".") > 0)
                        {
                            vlt = ConvertHelpers.ConvertToDouble1(ConvertHelpers.ToNumber(item.cqtgia, "."));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
            return vlt;
        }
        /// <summary>
        /// tai nguyen thue
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void validateTaiNguyen(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {

            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                // Only edits in Q are checked. The code comes from AB and the price from Q on the
                // same 1-based row.
                if (iCol == HTKKFile.ColumnLettersToIndex("Q"))
                {
                    var valColMa = GeneralFunctions.GetValueCustom(sView, (int)iRow, HTKKFile.ColumnLettersToIndex("AB"), GeneralFunctions.ColumTemplateType.TextCellType.ToString());
                    string valDonGia = GeneralFunctions.GetValueCustom(sView, (int)iRow, HTKKFile.ColumnLettersToIndex("Q"), GeneralFunctions.ColumTemplateType.NumberCellType.ToString());
                    HTKKFile.RemoveValidate(sView, (int)iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, false);
                    // A zero or empty unit price is not checked.
                    if (!HTKKFormater.isNullString(valColMa) && _dmKSData != null && _dmKSData.Count > 0 && ConvertHelpers.ToNumber(valDonGia, ".") != 0)
                    {
                        bool cotGia = true;
                        // The first item with that code decides, even when price expansion has
                        // made several items share it.
                        var item = _dmKSData.Find(x => valColMa.Equals(x.ma));
                        if (item != null)
                        {
                            //check tinh theo quyet dinh cua ubnd
                            if (ConvertHelpers.ToNumber(item.cqtgia, ".") > 0)
                            {
                                cotGia = false;
                                // The thresholds and messages match the table 2 check in
                                // Validate_0: the CQT price when it is positive, otherwise the
                                // catalogue floor.
                                if (ConvertHelpers.ToNumber(valDonGia, ".") < ConvertHelpers.ToNumber(item.cqtgia, "."))
                                {
                                    string loi = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35"));
                                    HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, loi, 0);

                                }
                            }
                            //check bo nong nghiep
                            if (cotGia)
                            {
                                if (ConvertHelpers.ToNumber(valDonGia, ".") < ConvertHelpers.ToNumber(item.giatoithieu, "."))
                                {
                                    string loi = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34"));
                                    HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, loi, 0);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
        public void ThayDoiToKhai28Den31_a_c(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            SheetView sViewPL = winFpSpread.Sheets[1];
            if (sViewPL == null || ToKhaiInfo.SheetInfos[1] == null)
                return;
            SheetView fpSheetViewTK = winFpSpread.Sheets[0];
            int countTableNoiDungToKhai = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;

            int colMa = HTKKFile.ColumnLettersToIndex("K");
            int colNhom = HTKKFile.ColumnLettersToIndex("N");
            int colDoanhNghiep = HTKKFile.ColumnLettersToIndex("O");
            int colTKMD = HTKKFile.ColumnLettersToIndex("P");
            int colXVTMac = HTKKFile.ColumnLettersToIndex("R");
            int colA = HTKKFile.ColumnLettersToIndex("W");
            int colMaTieuMucValue = HTKKFile.ColumnLettersToIndex("AJ");
            int colMaTieuMuc = HTKKFile.ColumnLettersToIndex("AI");

            // Each a and c cell takes its value from column AJ on its own row. c of lines 29 to 31
            // reads the row of the matching a cell.
            fpSheetViewTK.Cells[ct28a[1] + countTableNoiDungToKhai, ct28a[0]].Value = fpSheetViewTK.Cells[ct28a[1] + countTableNoiDungToKhai, colMaTieuMucValue - 1].Value;
            fpSheetViewTK.Cells[ct28c[1] + countTableNoiDungToKhai, ct28c[0]].Value = fpSheetViewTK.Cells[ct28c[1] + countTableNoiDungToKhai, colMaTieuMucValue - 1].Value;
            fpSheetViewTK.Cells[ct29a[1] + countTableNoiDungToKhai, ct29a[0]].Value = fpSheetViewTK.Cells[ct29a[1] + countTableNoiDungToKhai, colMaTieuMucValue - 1].Value;
            fpSheetViewTK.Cells[ct29c[1] + countTableNoiDungToKhai, ct29c[0]].Value = fpSheetViewTK.Cells[ct29a[1] + countTableNoiDungToKhai,colMaTieuMucValue-1].Value;
            fpSheetViewTK.Cells[ct30a[1] + countTableNoiDungToKhai, ct30a[0]].Value = fpSheetViewTK.Cells[ct30a[1] + countTableNoiDungToKhai, colMaTieuMucValue - 1].Value;
            fpSheetViewTK.Cells[ct30c[1] + countTableNoiDungToKhai, ct30c[0]].Value = fpSheetViewTK.Cells[ct30a[1] + countTableNoiDungToKhai, colMaTieuMucValue-1].Value;
            fpSheetViewTK.Cells[ct31a[1] + countTableNoiDungToKhai, ct31a[0]].Value = fpSheetViewTK.Cells[ct31a[1] + countTableNoiDungToKhai, colMaTieuMucValue - 1].Value;
            fpSheetViewTK.Cells[ct31c[1] + countTableNoiDungToKhai, ct31c[0]].Value = fpSheetViewTK.Cells[ct31a[1] + countTableNoiDungToKhai, colMaTieuMucValue-1].Value;
        }
        public void ClearDataCt28DenCt31(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            int countTableNoiDungToKhai = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;

            SheetView fpSheetViewTK = winFpSpread.Sheets[0];
            fpSheetViewTK.Cells[ct28a[1] + countTableNoiDungToKhai, ct28a[0]].Value = 0;
            fpSheetViewTK.Cells[ct29a[1] + countTableNoiDungToKhai, ct29a[0]].Value = 0;
            fpSheetViewTK.Cells[ct30a[1] + countTableNoiDungToKhai, ct30a[0]].Value = 0;
            fpSheetViewTK.Cells[ct31a[1] + countTableNoiDungToKhai, ct31a[0]].Value = 0;
            fpSheetViewTK.Cells[ct28b[1] + countTableNoiDungToKhai, ct28b[0]].Value = 0;
            fpSheetViewTK.Cells[ct29b[1] + countTableNoiDungToKhai, ct29b[0]].Value = 0;
            fpSheetViewTK.Cells[ct30b[1] + countTableNoiDungToKhai, ct30b[0]].Value = 0;
            fpSheetViewTK.Cells[ct31b[1] + countTableNoiDungToKhai, ct31b[0]].Value = 0;
            fpSheetViewTK.Cells[ct28c[1] + countTableNoiDungToKhai, ct28c[0]].Value = 0;
            fpSheetViewTK.Cells[ct29c[1] + countTableNoiDungToKhai, ct29c[0]].Value = 0;
            fpSheetViewTK.Cells[ct30c[1] + countTableNoiDungToKhai, ct30c[0]].Value = 0;
            fpSheetViewTK.Cells[ct31c[1] + countTableNoiDungToKhai, ct31c[0]].Value = 0;
            fpSheetViewTK.Cells[ct28d[1] + countTableNoiDungToKhai, ct28d[0]].Value = 0;
            fpSheetViewTK.Cells[ct29d[1] + countTableNoiDungToKhai, ct29d[0]].Value = 0;
            fpSheetViewTK.Cells[ct30d[1] + countTableNoiDungToKhai, ct30d[0]].Value = 0;
            fpSheetViewTK.Cells[ct31d[1] + countTableNoiDungToKhai, ct31d[0]].Value = 0;
        }
        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            return (true);
        }
        /// <summary>
        /// isDefault = true: set default luon ca value
        /// false: chi set enable
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="isDefault"></param>
        public void ThayDoiCacHinhThucKeKhai(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo, bool isDefault)
        {
            int colMST = HTKKFile.ColumnLettersToIndex("F");
            // rowData is the table 0 shift; the yearly locks below use it before any branch can
            // change table 0.
            int rowData = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
            // Yearly filings always lock the payer block on lines 22 to 27, whatever the filing
            // type.
            if (PeriodInfo.KieuKy == "Y")
            {
                sView.Cells[ct22[1] + rowData, ct22[0]].Locked = true;
                sView.Cells[ct23[1] + rowData, ct23[0]].Locked = true;
                sView.Cells[ct24[1] + rowData, ct24[0]].Locked = true;
                sView.Cells[ct25[1] + rowData, ct25[0]].Locked = true;
                sView.Cells[ct26[1] + rowData, ct26[0]].Locked = true;
                sView.Cells[ct27[1] + rowData, ct27[0]].Locked = true;
            }

            //Doanh nghiệp nộp thay
            if (Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value))
            {
                #region punc14
                // An agent filing clears extra rows of table 0 and locks it, then opens lines 28
                // to 31 without clearing them.
                LockAndDeleteNN(sView, ToKhaiInfo, true, true);
                // rowData is read again because LockAndDeleteNN may have removed rows and moved
                // everything below.
                rowData = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                LockAndDeleteABC(sView, ToKhaiInfo, false, false);

                for (var i = 0; i < ToKhaiInfo.SheetInfos[0].StaticCells.Count; i++)
                {
                    int rw = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.RowIndex;
                    int cl = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.ColIndex;
                    string defaultValue = ToKhaiInfo.SheetInfos[0].StaticCells[i].DefaultValue;
                    // Static cells from line 05 down to just past line 17_1, adjusted by the table
                    // 0 shift, are reset to their defaults and locked.
                    if (rw >= ct05[1] + 1 && rw < ct17_1[1] + 2 + rowData)
                    {
                        // Values come from the template defaults, so anything typed in that range
                        // is lost when agent filing is chosen.
                        sView.Cells[rw - 1, cl - 1].Value = defaultValue;
                        sView.Cells[rw - 1, cl - 1].Locked = true;
                    }
                }

                // With isDefault false only the locks change, so values loaded from a file stay.
                if (isDefault)
                {
                    sView.Cells[ct04[1], ct04[0]].Value = "";
                    sView.Cells[ct07[1], ct07[0]].Value = "";
                    sView.Cells[ct14[1] + rowData, ct14[0]].Value = "";
                    sView.Cells[ct15[1] + rowData, ct15[0]].Value = "";
                    sView.Cells[ct16[1] + rowData, ct16[0]].Value = "";

                    // The agent block is filled from the header, and the address is joined as
                    // "street - district - province".
                    sView.Cells[ct22[1] + rowData, ct22[0]].Value = _HeaderInfo.tenNNT;
                    sView.Cells[ct23[1] + rowData, ct23[0]].Value = _HeaderInfo.mst;
                    sView.Cells[ct24[1] + rowData, ct24[0]].Value = _HeaderInfo.dchiNNT + " - " + _HeaderInfo.tenHuyenNNT + " - " + _HeaderInfo.tenTinhNNT;
                    sView.Cells[ct25[1] + rowData, ct25[0]].Value = _HeaderInfo.dthoaiNNT;
                    sView.Cells[ct26[1] + rowData, ct26[0]].Value = _HeaderInfo.faxNNT;
                    sView.Cells[ct27[1] + rowData, ct27[0]].Value = _HeaderInfo.emailNNT;
                }

                sView.Cells[ct22[1] + rowData, ct22[0]].Locked = true;
                sView.Cells[ct23[1] + rowData, ct23[0]].Locked = true;
                sView.Cells[ct24[1] + rowData, ct24[0]].Locked = true;
                sView.Cells[ct25[1] + rowData, ct25[0]].Locked = true;
                sView.Cells[ct26[1] + rowData, ct26[0]].Locked = true;
                sView.Cells[ct27[1] + rowData, ct27[0]].Locked = true;
                #endregion
            }
            //Doanh nghiep chuyen doi phuong phap
            else if (Convert.ToBoolean(sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value) &&
                Convert.ToBoolean(sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Value))
            {
                #region punc14
                // A lump-sum payer changing method opens table 0 and static fields, but locks and
                // clears lines 28 to 31 and their detail tables.
                LockAndDeleteNN(sView, ToKhaiInfo, false, false);
                // The shift is read again after LockAndDeleteNN, which runs here without deleting.
                rowData = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                for (var i = 0; i < ToKhaiInfo.SheetInfos[0].StaticCells.Count; i++)
                {
                    int rw = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.RowIndex;
                    int cl = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.ColIndex;
                    string defaultValue = ToKhaiInfo.SheetInfos[0].StaticCells[i].DefaultValue;
                    if (rw >= ct05[1] + 1 && rw < ct17_1[1] + 2 + rowData)
                    {
                        sView.Cells[rw - 1, cl - 1].Locked = false;
                    }
                }
                LockAndDeleteABC(sView, ToKhaiInfo, true, true);

                if (isDefault)
                {
                    sView.Cells[ct04[1], ct04[0]].Value = _HeaderInfo.tenNNT;
                    sView.Cells[ct07[1], ct07[0]].Value = _HeaderInfo.mst;
                    sView.Cells[ct14[1] + rowData, ct14[0]].Value = _HeaderInfo.dthoaiNNT;
                    sView.Cells[ct15[1] + rowData, ct15[0]].Value = _HeaderInfo.faxNNT;
                    sView.Cells[ct16[1] + rowData, ct16[0]].Value = _HeaderInfo.emailNNT;

                    sView.Cells[ct22[1] + rowData, ct22[0]].Value = "";
                    sView.Cells[ct23[1] + rowData, ct23[0]].Value = "";
                    sView.Cells[ct24[1] + rowData, ct24[0]].Value = "";
                    sView.Cells[ct25[1] + rowData, ct25[0]].Value = "";
                    sView.Cells[ct26[1] + rowData, ct26[0]].Value = "";
                    sView.Cells[ct27[1] + rowData, ct27[0]].Value = "";
                }
                #endregion
            }
            //Cac lua chon1
            else if (Convert.ToBoolean(sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value) ||
                Convert.ToBoolean(sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Value) ||
                Convert.ToBoolean(sView.Cells[HKD_CNKDNopKeKhai[1], HKD_CNKDNopKeKhai[0]].Value)
                )
            {
                // In this branch table 0 is left as it is and only unlocked.
                rowData = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                for (var i = 0; i < ToKhaiInfo.SheetInfos[0].StaticCells.Count; i++)
                {
                    int rw = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.RowIndex;
                    int cl = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.ColIndex;
                    string defaultValue = ToKhaiInfo.SheetInfos[0].StaticCells[i].DefaultValue;
                    if (rw >= ct05[1] + 1 && rw < ct17_1[1] + 2 + rowData)
                    {
                        sView.Cells[rw - 1, cl - 1].Locked = false;
                    }
                }
                sView.Cells[ct05[1], ct05[0]].Locked = false;
                sView.Cells[ct09[1], ct09[0]].Locked = false;
                LockAndDeleteNN(sView, ToKhaiInfo, false, false);
                LockAndDeleteABC(sView, ToKhaiInfo, false, false);

                if (isDefault)
                {
                    // These are the same defaults as in the conversion branch above.
                    sView.Cells[ct04[1], ct04[0]].Value = _HeaderInfo.tenNNT;
                    sView.Cells[ct07[1], ct07[0]].Value = _HeaderInfo.mst;
                    sView.Cells[ct14[1] + rowData, ct14[0]].Value = _HeaderInfo.dthoaiNNT;
                    sView.Cells[ct15[1] + rowData, ct15[0]].Value = _HeaderInfo.faxNNT;
                    sView.Cells[ct16[1] + rowData, ct16[0]].Value = _HeaderInfo.emailNNT;

                    sView.Cells[ct22[1] + rowData, ct22[0]].Value = "";
                    sView.Cells[ct23[1] + rowData, ct23[0]].Value = "";
                    sView.Cells[ct24[1] + rowData, ct24[0]].Value = "";
                    sView.Cells[ct25[1] + rowData, ct25[0]].Value = "";
                    sView.Cells[ct26[1] + rowData, ct26[0]].Value = "";
                    sView.Cells[ct27[1] + rowData, ct27[0]].Value = "";
                }
            }
            // Lines 07, 14, 15 and 16 are locked in every branch, so they can only be changed
            // through header defaults.
            sView.Cells[ct07[1], ct07[0]].Locked = true;
            sView.Cells[ct14[1] + rowData, ct14[0]].Locked = true;
            sView.Cells[ct15[1] + rowData, ct15[0]].Locked = true;
            sView.Cells[ct16[1] + rowData, ct16[0]].Locked = true;
        }
        /// <summary>
        /// Applies the period-type defaults to the six options. The lock flags come in the order
        /// B6, B8, B10, B13, B15, B17, and a type other than Y, M, Q and D changes nothing.
        /// </summary>
        public void RangBuocKyTinhThueHinhThucKeKhai(SheetView sView, HTKKPeriodInfo PeriodInfo, bool isDefault)
        {
            // Each period type fixes which filing options are locked. With isDefault set, it also
            // resets their checked state.
            if (PeriodInfo.KieuKy == "Y")//Thang 12 hoac quyet toan thue
            {
                if (isDefault)
                {
                    SetHinhThucKeKhai(sView, true, false, false, false, false, false);
                }
                // Yearly periods tick B6 and leave only B17 open.
                LockUnlockHinhThucKeKhai(sView, true, true, true,
                    true, true, false);
            }
            if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "Q")
            {
                if (isDefault)
                {
                    SetHinhThucKeKhai(sView, false, false, false, false, false, false);
                }
                // Monthly and quarterly periods leave B10 and B13 open and lock the other four.
                LockUnlockHinhThucKeKhai(sView, true, true, false,
                    false, true, true);
            }
            if (PeriodInfo.KieuKy == "D")
            {
                if (isDefault)
                {
                    SetHinhThucKeKhai(sView, false, false, false, false, false, false);
                }
                // Type D periods leave B8 and B10 open.
                LockUnlockHinhThucKeKhai(sView, true, false, false,
                   true, true, true);
            }
        }
        /// <summary>
        /// Reacts to the option in row iRow being ticked by unticking the others and setting new
        /// locks. Unticking a box triggers nothing here.
        /// </summary>
        public void RangBuocGiuaHinhThucKeKhai(SheetView sView, HTKKPeriodInfo PeriodInfo, int iRow)
        {

            bool valueHKD_CNKDNopThueKhoan = Convert.ToBoolean(sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value);
            bool valueCNKDNopPs = Convert.ToBoolean(sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Value);
            bool valueTCCNKhaiNopThay = Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value);
            bool valueHKD_CNKDNopKeKhai = Convert.ToBoolean(sView.Cells[HKD_CNKDNopKeKhai[1], HKD_CNKDNopKeKhai[0]].Value);
            bool valueHKD_CNKD_NNXDDoanhThu = Convert.ToBoolean(sView.Cells[HKD_CNKD_NNXDDoanhThu[1], HKD_CNKD_NNXDDoanhThu[0]].Value);
            bool valueHKDChuyenDoiPpTinhThue = Convert.ToBoolean(sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Value);

            // Rules apply only to the row just clicked, and iRow is 1-based, hence the + 1.
            if (iRow == HKD_CNKDNopKeKhai[1] + 1 &&
                valueHKD_CNKDNopKeKhai == true &&
                (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "Q"))
            {
                // Ticking B13 in a monthly or quarterly period leaves B10, B13 and B15 open, which
                // is how B13 and B15 can be ticked together.
                SetHinhThucKeKhai(sView, false, false, false, true, false, false);
                LockUnlockHinhThucKeKhai(sView, true, true, false,
                    false, false, true);
            }
            if (iRow == TCCNKhaiNopThay[1] + 1 &&
                valueTCCNKhaiNopThay == true &&
                (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "Q"))
            {
                // Ticking B10 in a monthly or quarterly period leaves only B10 and B13 open.
                SetHinhThucKeKhai(sView, false, false, true, false, false, false);
                LockUnlockHinhThucKeKhai(sView, true, true, false,
                    false, true, true);
            }
            if (iRow == CNKDNopPs[1] + 1 &&
                valueCNKDNopPs == true &&
                (PeriodInfo.KieuKy == "D"))
            {
                // For type D, ticking B8 leaves only B8 and B10 open.
                SetHinhThucKeKhai(sView, false, true, false, false, false, false);
                LockUnlockHinhThucKeKhai(sView, true, false, false,
                   true, true, true);
            }
            if (iRow == TCCNKhaiNopThay[1] + 1 &&
                valueTCCNKhaiNopThay == true &&
                (PeriodInfo.KieuKy == "D"))
            {
                // For type D, ticking B10 sets the same locks as ticking B8.
                SetHinhThucKeKhai(sView, false, false, true, false, false, false);
                LockUnlockHinhThucKeKhai(sView, true, false, false,
                    true, true, true);
            }
        }
        /// <summary>
        /// Each flag is written straight to Locked, so true locks that checkbox.
        /// </summary>
        public void LockUnlockHinhThucKeKhai(SheetView sView,
            bool HKD_CNKDNopThueKhoanShow,
            bool CNKDNopPsShow,
            bool TCCNKhaiNopThayShow,
            bool HKD_CNKDNopKeKhaiShow,
            bool HKD_CNKD_NNXDDoanhThuShow,
            bool HKDChuyenDoiPpTinhThueShow)
        {
            sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Locked = HKD_CNKDNopThueKhoanShow;
            sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Locked = CNKDNopPsShow;
            sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Locked = TCCNKhaiNopThayShow;
            sView.Cells[HKD_CNKDNopKeKhai[1], HKD_CNKDNopKeKhai[0]].Locked = HKD_CNKDNopKeKhaiShow;
            sView.Cells[HKD_CNKD_NNXDDoanhThu[1], HKD_CNKD_NNXDDoanhThu[0]].Locked = HKD_CNKD_NNXDDoanhThuShow;
            sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Locked = HKDChuyenDoiPpTinhThueShow;
        }
        /// <summary>
        /// Writes the six tick states in the same B6 to B17 order as LockUnlockHinhThucKeKhai.
        /// </summary>
        public void SetHinhThucKeKhai(SheetView sView,
            bool valueHKD_CNKDNopThueKhoan,
            bool valueCNKDNopPs,
            bool valueTCCNKhaiNopThay,
            bool valueHKD_CNKDNopKeKhai,
            bool valueHKD_CNKD_NNXDDoanhThu,
            bool valueHKDChuyenDoiPpTinhThue)
        {
            sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value = valueHKD_CNKDNopThueKhoan;
            sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Value = valueCNKDNopPs;
            sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value = valueTCCNKhaiNopThay;
            sView.Cells[HKD_CNKDNopKeKhai[1], HKD_CNKDNopKeKhai[0]].Value = valueHKD_CNKDNopKeKhai;
            sView.Cells[HKD_CNKD_NNXDDoanhThu[1], HKD_CNKD_NNXDDoanhThu[0]].Value = valueHKD_CNKD_NNXDDoanhThu;
            sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Value = valueHKDChuyenDoiPpTinhThue;
        }
        /// <summary>
        /// Returns false and marks the option cells when the ticked filing options do not match the
        /// attached appendices.
        /// </summary>
        public bool CheckChonPhuLucVaHinhThucKhongThoaMan(SheetView sView, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Convert.ToBoolean of an empty box gives false.
            bool valueHKD_CNKDNopThueKhoan = Convert.ToBoolean(sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value);
            bool valueCNKDNopPs = Convert.ToBoolean(sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Value);
            bool valueTCCNKhaiNopThay = Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value);
            bool valueHKD_CNKDNopKeKhai = Convert.ToBoolean(sView.Cells[HKD_CNKDNopKeKhai[1], HKD_CNKDNopKeKhai[0]].Value);
            bool valueHKD_CNKD_NNXDDoanhThu = Convert.ToBoolean(sView.Cells[HKD_CNKD_NNXDDoanhThu[1], HKD_CNKD_NNXDDoanhThu[0]].Value);
            bool valueHKDChuyenDoiPpTinhThue = Convert.ToBoolean(sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Value);


            // Marks on all six boxes are cleared first, so only the rule that fires leaves marks.
            HTKKFile.RemoveValidate(sView, HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0], false);
            HTKKFile.RemoveValidate(sView, CNKDNopPs[1], CNKDNopPs[0], false);
            HTKKFile.RemoveValidate(sView, TCCNKhaiNopThay[1], TCCNKhaiNopThay[0], false);
            HTKKFile.RemoveValidate(sView, HKD_CNKDNopKeKhai[1], HKD_CNKDNopKeKhai[0], false);
            HTKKFile.RemoveValidate(sView, HKD_CNKD_NNXDDoanhThu[1], HKD_CNKD_NNXDDoanhThu[0], false);
            HTKKFile.RemoveValidate(sView, HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0], false);
            string loi;
            // Both appendices attached at once is always rejected, whatever options are ticked.
            if ((ToKhaiInfo.SheetInfos[1] != null) && (ToKhaiInfo.SheetInfos[2] != null))
            {
                // Branches are tried in order and the first match returns, so a later rule never
                // sees a case an earlier one caught.
                loi = this._xmlMessage.GetMessage("0532");
                ThongBaoVeChonHinhThuc(sView,
                                            loi,
                                            false,
                                            false,
                                            false,
                                            false,
                                            false,
                                            false,
                                            true);
                return false;
            }
            else if (valueHKD_CNKDNopThueKhoan == false && valueCNKDNopPs == false &&
                valueTCCNKhaiNopThay == false &&
                valueHKD_CNKDNopKeKhai == false &&
                valueHKD_CNKD_NNXDDoanhThu == false &&
                valueHKDChuyenDoiPpTinhThue == false)
            {
                // When no box is ticked, the all flag marks every box that is still unlocked.
                loi = this._xmlMessage.GetMessage("0565");
                ThongBaoVeChonHinhThuc(sView,
                    loi,
                    false, false, false, false, false, false, true);
                return false;
            }
            else if (valueHKD_CNKD_NNXDDoanhThu == true &&
                valueHKD_CNKDNopThueKhoan == false &&
                valueCNKDNopPs == false &&
                valueTCCNKhaiNopThay == false &&
                valueHKD_CNKDNopKeKhai == false &&
                valueHKDChuyenDoiPpTinhThue == false)
            {
                // B15 alone is refused with 0560; B15 passes only when B13 is ticked with it.
                loi = this._xmlMessage.GetMessage("0560");
                ThongBaoVeChonHinhThuc(sView, loi, false, false,
                    false, false, true, false, false);
                return false;
            }
            else if (valueHKDChuyenDoiPpTinhThue == true &&
                valueHKD_CNKDNopThueKhoan == false &&
                valueCNKDNopPs == false &&
                valueTCCNKhaiNopThay == false &&
                valueHKD_CNKDNopKeKhai == false &&
                valueHKD_CNKD_NNXDDoanhThu == false)
            {
                // B17 alone is refused with 0561.
                loi = this._xmlMessage.GetMessage("0561");
                ThongBaoVeChonHinhThuc(sView, loi, false, false,
                    false, false, false, true, false);
                return false;

            }
            else if (valueTCCNKhaiNopThay == true)
            {
                // B10 without the second sheet is refused with 0562. B10 with the second sheet and
                // no third passes, whatever else is ticked.
                if (ToKhaiInfo.SheetInfos[1] == null)
                {
                    loi = this._xmlMessage.GetMessage("0562");
                    ThongBaoVeChonHinhThuc(sView, loi, false, false,
                        true, false, false, false, false);
                    return false;
                }
                
            }
            else if (valueHKD_CNKDNopThueKhoan == false &&
                valueCNKDNopPs == false &&
                valueTCCNKhaiNopThay == false &&
                valueHKD_CNKDNopKeKhai == true &&
                valueHKD_CNKD_NNXDDoanhThu == false &&
                valueHKDChuyenDoiPpTinhThue == false)
            {
                // B13 alone needs the third sheet, otherwise it is refused with 0563.
                if (ToKhaiInfo.SheetInfos[2] == null)
                {
                    loi = this._xmlMessage.GetMessage("0563");
                    ThongBaoVeChonHinhThuc(sView, loi, false, false,
                        false, true, false, false, false);
                    return false;
                }
            }
            else if (!(valueHKD_CNKDNopThueKhoan == false &&
                valueCNKDNopPs == false &&
                valueTCCNKhaiNopThay == false &&
                valueHKD_CNKDNopKeKhai == true &&
                valueHKD_CNKD_NNXDDoanhThu == true &&
                valueHKDChuyenDoiPpTinhThue == false) &&
                (ToKhaiInfo.SheetInfos[1] != null || ToKhaiInfo.SheetInfos[2] != null))
            {
                // Any other combination with an appendix present is refused with 0564, except B13
                // with B15. For example, B6 alone with the second sheet fails, and B8 alone with
                // no appendix passes.
                loi = this._xmlMessage.GetMessage("0564");
                ThongBaoVeChonHinhThuc(sView, loi, false, false,
                    false, false, false, false, true);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Marks option boxes with one message. The six flags pick boxes directly; all adds every
        /// ticked box when something is ticked, or every unlocked box when nothing is.
        /// </summary>
        public void ThongBaoVeChonHinhThuc(SheetView sView, string message,
            bool HKD_CNKDNopThueKhoanShow,
            bool CNKDNopPsShow,
            bool TCCNKhaiNopThayShow,
            bool HKD_CNKDNopKeKhaiShow,
            bool HKD_CNKD_NNXDDoanhThuShow,
            bool HKDChuyenDoiPpTinhThueShow,
            bool all
            )
        {
            // xtell is true when at least one of the six boxes is ticked.
            bool xtell = false;
            if (Convert.ToBoolean(sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value) ||
                Convert.ToBoolean(sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Value) ||
                Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value) ||
                Convert.ToBoolean(sView.Cells[HKD_CNKDNopKeKhai[1], HKD_CNKDNopKeKhai[0]].Value) ||
                Convert.ToBoolean(sView.Cells[HKD_CNKD_NNXDDoanhThu[1], HKD_CNKD_NNXDDoanhThu[0]].Value) ||
                Convert.ToBoolean(sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Value)
                ) xtell = true;
            if (xtell)
            {
                // && binds tighter than ||, so a cell is marked when its own flag is set or when
                // all is set and the cell is ticked.
                if (HKD_CNKDNopThueKhoanShow || all && Convert.ToBoolean(sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value))
                    HTKKFile.SetNodeBackGroundPink(sView, HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0], message, 0);
                if (CNKDNopPsShow || all && Convert.ToBoolean(sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Value))
                    HTKKFile.SetNodeBackGroundPink(sView, CNKDNopPs[1], CNKDNopPs[0], message, 0);
                if (TCCNKhaiNopThayShow || all && Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value))
                    HTKKFile.SetNodeBackGroundPink(sView, TCCNKhaiNopThay[1], TCCNKhaiNopThay[0], message, 0);
                if (HKD_CNKDNopKeKhaiShow || all && Convert.ToBoolean(sView.Cells[HKD_CNKDNopKeKhai[1], HKD_CNKDNopKeKhai[0]].Value))
                    HTKKFile.SetNodeBackGroundPink(sView, HKD_CNKDNopKeKhai[1], HKD_CNKDNopKeKhai[0], message, 0);
                if (HKD_CNKD_NNXDDoanhThuShow || all && Convert.ToBoolean(sView.Cells[HKD_CNKD_NNXDDoanhThu[1], HKD_CNKD_NNXDDoanhThu[0]].Value))
                    HTKKFile.SetNodeBackGroundPink(sView, HKD_CNKD_NNXDDoanhThu[1], HKD_CNKD_NNXDDoanhThu[0], message, 0);
                if (HKDChuyenDoiPpTinhThueShow || all && Convert.ToBoolean(sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Value))
                    HTKKFile.SetNodeBackGroundPink(sView, HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0], message, 0);
            }
            else
            {
                // When nothing is ticked and all is set, only boxes the user can still tick are
                // marked.
                if (HKD_CNKDNopThueKhoanShow || all && !(sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Locked))
                    HTKKFile.SetNodeBackGroundPink(sView, HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0], message, 0);
                if (CNKDNopPsShow || all && !(sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Locked))
                    HTKKFile.SetNodeBackGroundPink(sView, CNKDNopPs[1], CNKDNopPs[0], message, 0);
                if (TCCNKhaiNopThayShow || all && !(sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Locked))
                    HTKKFile.SetNodeBackGroundPink(sView, TCCNKhaiNopThay[1], TCCNKhaiNopThay[0], message, 0);
                if (HKD_CNKDNopKeKhaiShow || all && !(sView.Cells[HKD_CNKDNopKeKhai[1], HKD_CNKDNopKeKhai[0]].Locked))
                    HTKKFile.SetNodeBackGroundPink(sView, HKD_CNKDNopKeKhai[1], HKD_CNKDNopKeKhai[0], message, 0);
                if (HKD_CNKD_NNXDDoanhThuShow || all && !(sView.Cells[HKD_CNKD_NNXDDoanhThu[1], HKD_CNKD_NNXDDoanhThu[0]].Locked))
                    HTKKFile.SetNodeBackGroundPink(sView, HKD_CNKD_NNXDDoanhThu[1], HKD_CNKD_NNXDDoanhThu[0], message, 0);
                if (HKDChuyenDoiPpTinhThueShow || all && !(sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Locked))
                    HTKKFile.SetNodeBackGroundPink(sView, HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0], message, 0);
            }
        }
        /// <summary>
        /// C15, C16, C17
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="isLock"></param>
        /// <param name="isDelete"></param>
        public void LockAndDeleteNN(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, bool isLock, bool isDelete)
        {
            int colMST = HTKKFile.ColumnLettersToIndex("F");
            // Works on column F of table 0 and on AC of its template row.
            HTKKCMCTableInfo tInfoNN = ToKhaiInfo.SheetInfos[0].Tables[0];
            int rowStart = tInfoNN.Location.DataLocationTemplateRowStart;
            if (isDelete)
            {
                // Table 0 keeps its template row. Only the extra rows are removed, and the
                // template row is then emptied.
                if (tInfoNN.RowsValues.Count > 1)
                {
                    GeneralFunctions.RemoveDataRows(sView, 0, rowStart - 1, tInfoNN.RowsValues.Count - 1,
                    ToKhaiInfo.SheetInfos[0]);
                }
                // The remaining template row is emptied in F and AC. The loop below then sets
                // every F lock from isLock, which can undo this lock.
                sView.Cells[rowStart - 1, colMST - 1].Value = "";
                sView.Cells[rowStart - 1, colAC - 1].Value = "";
                sView.Cells[rowStart - 1, colMST - 1].Locked = true;
            }
            int counter2;
            if (isLock)
            {
                for (counter2 = 0; counter2 < tInfoNN.RowsValues.Count; counter2++)
                {
                    sView.Cells[rowStart + counter2 - 1, colMST - 1].Locked = true;
                }
            }
            else
            {
                for (counter2 = 0; counter2 < tInfoNN.RowsValues.Count; counter2++)
                    sView.Cells[rowStart + counter2 - 1, colMST - 1].Locked = false;
            }
        }
        /// <summary>
        /// C28 - C31
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="isLock"></param>
        /// <param name="isDelete"></param>
        public void LockAndDeleteABC(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, bool isLock, bool isDelete)
        {
            int colMa = HTKKFile.ColumnLettersToIndex("C");
            int colNhom = HTKKFile.ColumnLettersToIndex("M");
            int colTK = HTKKFile.ColumnLettersToIndex("P");
            int colT_din_huong = HTKKFile.ColumnLettersToIndex("Q");
            int colA = HTKKFile.ColumnLettersToIndex("X");
            // rowCt15 is read from table 0 when this method starts, so rows removed by an earlier
            // LockAndDeleteNN call are already counted.
            int rowCt15 = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
            sView.Cells[ct28a[1] + rowCt15, ct28a[0]].Locked = isLock ? true : false;
            sView.Cells[ct29a[1] + rowCt15, ct29a[0]].Locked = isLock ? true : false;
            sView.Cells[ct30a[1] + rowCt15, ct30a[0]].Locked = isLock ? true : false;
            sView.Cells[ct31a[1] + rowCt15, ct31a[0]].Locked = isLock ? true : false;
            sView.Cells[ct28b[1] + rowCt15, ct28b[0]].Locked = isLock ? true : false;
            sView.Cells[ct29b[1] + rowCt15, ct29b[0]].Locked = isLock ? true : false;
            sView.Cells[ct30b[1] + rowCt15, ct30b[0]].Locked = isLock ? true : false;
            sView.Cells[ct31b[1] + rowCt15, ct31b[0]].Locked = isLock ? true : false;
            sView.Cells[ct28c[1] + rowCt15, ct28c[0]].Locked = isLock ? true : false;
            sView.Cells[ct29c[1] + rowCt15, ct29c[0]].Locked = isLock ? true : false;
            sView.Cells[ct30c[1] + rowCt15, ct30c[0]].Locked = isLock ? true : false;
            sView.Cells[ct31c[1] + rowCt15, ct31c[0]].Locked = isLock ? true : false;
            sView.Cells[ct28d[1] + rowCt15, ct28d[0]].Locked = isLock ? true : false;
            sView.Cells[ct29d[1] + rowCt15, ct29d[0]].Locked = isLock ? true : false;
            sView.Cells[ct30d[1] + rowCt15, ct30d[0]].Locked = isLock ? true : false;
            sView.Cells[ct31d[1] + rowCt15, ct31d[0]].Locked = isLock ? true : false;
            // Any locked cell on lines 28 to 31 is forced to 0, so a locked section never carries
            // a value into the totals.
            if (sView.Cells[ct28a[1] + rowCt15, ct28a[0]].Locked)
                sView.Cells[ct28a[1] + rowCt15, ct28a[0]].Value = 0;
            if (sView.Cells[ct29a[1] + rowCt15, ct29a[0]].Locked)
                sView.Cells[ct29a[1] + rowCt15, ct29a[0]].Value = 0;
            if (sView.Cells[ct30a[1] + rowCt15, ct30a[0]].Locked)
                sView.Cells[ct30a[1] + rowCt15, ct30a[0]].Value = 0;
            if (sView.Cells[ct31a[1] + rowCt15, ct31a[0]].Locked)
                sView.Cells[ct31a[1] + rowCt15, ct31a[0]].Value = 0;
            if (sView.Cells[ct28b[1] + rowCt15, ct28b[0]].Locked)
                sView.Cells[ct28b[1] + rowCt15, ct28b[0]].Value = 0;
            if (sView.Cells[ct29b[1] + rowCt15, ct29b[0]].Locked)
                sView.Cells[ct29b[1] + rowCt15, ct29b[0]].Value = 0;
            if (sView.Cells[ct30b[1] + rowCt15, ct30b[0]].Locked)
                sView.Cells[ct30b[1] + rowCt15, ct30b[0]].Value = 0;
            if (sView.Cells[ct31b[1] + rowCt15, ct31b[0]].Locked)
                sView.Cells[ct31b[1] + rowCt15, ct31b[0]].Value = 0;
            if (sView.Cells[ct28c[1] + rowCt15, ct28c[0]].Locked)
                sView.Cells[ct28c[1] + rowCt15, ct28c[0]].Value = 0;
            if (sView.Cells[ct29c[1] + rowCt15, ct29c[0]].Locked)
                sView.Cells[ct29c[1] + rowCt15, ct29c[0]].Value = 0;
            if (sView.Cells[ct30c[1] + rowCt15, ct30c[0]].Locked)
                sView.Cells[ct30c[1] + rowCt15, ct30c[0]].Value = 0;
            if (sView.Cells[ct31c[1] + rowCt15, ct31c[0]].Locked)
                sView.Cells[ct31c[1] + rowCt15, ct31c[0]].Value = 0;
            if (sView.Cells[ct28d[1] + rowCt15, ct28d[0]].Locked)
                sView.Cells[ct28d[1] + rowCt15, ct28d[0]].Value = 0;
            if (sView.Cells[ct29d[1] + rowCt15, ct29d[0]].Locked)
                sView.Cells[ct29d[1] + rowCt15, ct29d[0]].Value = 0;
            if (sView.Cells[ct30d[1] + rowCt15, ct30d[0]].Locked)
                sView.Cells[ct30d[1] + rowCt15, ct30d[0]].Value = 0;
            if (sView.Cells[ct31d[1] + rowCt15, ct31d[0]].Locked)
                sView.Cells[ct31d[1] + rowCt15, ct31d[0]].Value = 0;
            if (isDelete)
            {
                // With isDelete, a and c are zeroed even when isLock is false. b and d keep their
                // values in that case.
                sView.Cells[ct28a[1] + rowCt15, ct28a[0]].Value = 0;
                sView.Cells[ct29a[1] + rowCt15, ct29a[0]].Value = 0;
                sView.Cells[ct30a[1] + rowCt15, ct30a[0]].Value = 0;
                sView.Cells[ct31a[1] + rowCt15, ct31a[0]].Value = 0;
                sView.Cells[ct28c[1] + rowCt15, ct28c[0]].Value = 0;
                sView.Cells[ct29c[1] + rowCt15, ct29c[0]].Value = 0;
                sView.Cells[ct30c[1] + rowCt15, ct30c[0]].Value = 0;
                sView.Cells[ct31c[1] + rowCt15, ct31c[0]].Value = 0;
            }

            // Detail tables 1 onward are cut back to their template row and reset to default
            // values.
            if (isDelete)
            {
                // Tables are walked from index 1, so table 0 is never cut here; LockAndDeleteNN
                // handles that table.
                for (int tableCounter = 1; tableCounter < ToKhaiInfo.SheetInfos[0].Tables.Count; tableCounter++)
                {
                    HTKKCMCTableInfo tInfo = ToKhaiInfo.SheetInfos[0].Tables[tableCounter];
                    int rowStart = tInfo.Location.DataLocationTemplateRowStart;
                    if (tInfo.RowsValues.Count > 1)
                    {
                        GeneralFunctions.RemoveDataRows(sView, 0, rowStart - 1, tInfo.RowsValues.Count - 1, ToKhaiInfo.SheetInfos[0]);
                    }
                    foreach (HTKKCMCTableCellInfo cell in tInfo.RowsInfo.Cells)
                    {
                        sView.Cells[rowStart - 1, cell.CellTemplate.ColIndex - 1].Value = cell.DefaultValue;
                    }
                }
            }
            // The lock pass runs over the rows left after any cutting.
            for (int tableCounter = 1; tableCounter < ToKhaiInfo.SheetInfos[0].Tables.Count; tableCounter++)
            {
                HTKKCMCTableInfo tInfo = ToKhaiInfo.SheetInfos[0].Tables[tableCounter];
                int rowStart = tInfo.Location.DataLocationTemplateRowStart;
                for (int counter2 = 0; counter2 < tInfo.RowsValues.Count; counter2++)
                {
                    foreach (HTKKCMCTableCellInfo cell in tInfo.RowsInfo.Cells)
                    {
                        if (isLock)
                            sView.Cells[rowStart + counter2 - 1, cell.CellTemplate.ColIndex - 1].Locked = true;
                        else
                        {
                            // When unlocking, only columns C, M, P and Q are opened. The other
                            // template columns keep their current lock state.
                            sView.Cells[rowStart + counter2 - 1, colMa - 1].Locked = false;
                            sView.Cells[rowStart + counter2 - 1, colNhom - 1].Locked = false;
                            sView.Cells[rowStart + counter2 - 1, colTK - 1].Locked = false;
                            sView.Cells[rowStart + counter2 - 1, colT_din_huong - 1].Locked = false;
                        }
                        if (isDelete)
                            sView.Cells[rowStart + counter2 - 1, cell.CellTemplate.ColIndex - 1].Value = cell.DefaultValue;
                    }
                }
            }
        }
        /// <summary>
        /// In this class it is called from AutoBindData_0, AutoBindData_1, Refresh_1 and
        /// ClearData_1.
        /// </summary>
        public void CheckPhuLuc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // AE36 records "1" when the second sheet is present and "0" when it is absent.
            winFpSpread.Sheets[0].Cells[cellCoPhuLuc[1], cellCoPhuLuc[0]].Text = ToKhaiInfo.SheetInfos[1] == null ? "0" : "1";
        }

        #region BangKechiTiet
        /// <summary>
        /// Ham xu ly su kien khi button tren app duoc Click, mo file bang ke mau
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="DicSheet"></param>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int col = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int row = winFpSpread.ActiveSheet.ActiveRowIndex;
                int sheetindex = winFpSpread.ActiveSheetIndex;

                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                // Row and column are 0-based active-cell indexes, so only a click at that exact
                // cell opens the form.
                if (row == 7)
                {
                    if (col == 1)
                    {
                        // That is cell B8 of the active sheet. It opens this template through
                        // ShowBangKe.
                        ShowBangKe("BangKe_01_CNKD_TT40.xls");
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Ham xu ly su kien khi button tren app duoc Click, mo file bang ke mau
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="DicSheet"></param>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int col = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int row = winFpSpread.ActiveSheet.ActiveRowIndex;
                int sheetindex = winFpSpread.ActiveSheetIndex;

                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                // Row 1 and column 2 are cell C2 of the active sheet.
                if (row == 1)
                {
                    if (col == 2)
                    {
                        ShowBangKe("BangKe_01_2_CNKD_TT40.xls");
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // The template is copied to the temp folder, replacing any earlier copy, so the
                // user edits a copy and not the installed file.
                string filePath = Path.GetTempPath() + sFileName;
                // GetTempPath ends with a directory separator, so the name is appended directly.
                // Passing true replaces an older copy of the same name.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, filePath, true);
                Process.Start(filePath);
            }
            catch (Exception ex)
            {
                // A failed copy or launch shows a message instead of throwing.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                frmMessage frs = new frmMessage("0433", "3", "", "Thông báo");
                frs.ShowDialog();
            }
        }

        #region tinh value C28 - C31
        public void TinhBenToKhaiCot28Den31_b_d(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            int col = HTKKFile.ColumnLettersToIndex("W");
            SheetView fpSheetViewTK = winFpSpread.Sheets[0];
            SheetView fpSheetViewPL = winFpSpread.Sheets[1];
            // The table 0 shift keeps the copy on the right rows after table 0 has grown.
            int countTableNoiDungToKhai = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;


            // Each b cell copies its helper column AG on the same row. Each d cell copies AH from
            // the row of the matching c cell.
            fpSheetViewTK.Cells[ct28b[1] + countTableNoiDungToKhai, ct28b[0]].Value = fpSheetViewTK.Cells[ct28b[1] + countTableNoiDungToKhai, colCongThucCot28_31_b - 1].Value;
            fpSheetViewTK.Cells[ct29b[1] + countTableNoiDungToKhai, ct29b[0]].Value = fpSheetViewTK.Cells[ct29b[1] + countTableNoiDungToKhai, colCongThucCot28_31_b - 1].Value;
            fpSheetViewTK.Cells[ct30b[1] + countTableNoiDungToKhai, ct30b[0]].Value = fpSheetViewTK.Cells[ct30b[1] + countTableNoiDungToKhai, colCongThucCot28_31_b - 1].Value;
            fpSheetViewTK.Cells[ct31b[1] + countTableNoiDungToKhai, ct31b[0]].Value = fpSheetViewTK.Cells[ct31b[1] + countTableNoiDungToKhai, colCongThucCot28_31_b - 1].Value;

            fpSheetViewTK.Cells[ct28d[1] + countTableNoiDungToKhai, ct28d[0]].Value = fpSheetViewTK.Cells[ct28c[1] + countTableNoiDungToKhai, colCongThucCot28_31_d - 1].Value;
            fpSheetViewTK.Cells[ct29d[1] + countTableNoiDungToKhai, ct29d[0]].Value = fpSheetViewTK.Cells[ct29c[1] + countTableNoiDungToKhai, colCongThucCot28_31_d - 1].Value;
            fpSheetViewTK.Cells[ct30d[1] + countTableNoiDungToKhai, ct30d[0]].Value = fpSheetViewTK.Cells[ct30c[1] + countTableNoiDungToKhai, colCongThucCot28_31_d - 1].Value;
            fpSheetViewTK.Cells[ct31d[1] + countTableNoiDungToKhai, ct31d[0]].Value = fpSheetViewTK.Cells[ct31c[1] + countTableNoiDungToKhai, colCongThucCot28_31_d - 1].Value;
        }
        #endregion

        #region importExcel
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Lines a and c must be set before b and d are copied from their helper columns.
            ThayDoiToKhai28Den31_a_c(winFpSpread, ToKhaiInfo);
            TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
        }
        #endregion
    }
}
