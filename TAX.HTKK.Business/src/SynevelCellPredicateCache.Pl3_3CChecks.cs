/*
 * Runs the input checks for the sheet at idxPL03_3c, one table at a time, and colours that sheet's
 * tab by the worst result. For each table it finds the header cells by their paths, clears the
 * marks left by an earlier run, reads the values, and marks each failing cell pink with a message.
 * The messages come from column E cells at fixed rows on the spread's last sheet, plus one message
 * looked up by cell id. The list of seen keys spans all tables, so for duplicates the earlier
 * table in Tables order stays clean. The starting level comes from the caller's levelWarning
 * entry; any exception is logged and swallowed.
 */
using FarPoint.Win.Spread;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.ExceptionHandle;
namespace TAX.HTKK.Business
{
    public partial class SynevelCellPredicateCache
    {
        #region PL03_3C:Thanh toan uu dai
        /// <summary>
        /// TTinChung supplies maCQTCapCuc for the head-office check, and levelWarning supplies the
        /// level this sheet starts from. The dictionary is only read here; the outcome is shown
        /// through the tab colour.
        /// </summary>
        private void checkPL3_3C(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // The try covers the whole method, including the tab colouring. A failure partway
            // through keeps the marks already set and leaves the tab colour as it was before the
            // call.
            try
            {
                int warningLevel = 0;
                // TryGetValue sets warningLevel to 0 when the dictionary has no entry for this
                // sheet, so a sheet with no entry starts with no warning.
                levelWarning.TryGetValue(idxPL03_3c, out warningLevel);
                // The sheet infos and the spread's sheets share the same index. A null info
                // returns before any cell or tab is touched.
                HTKKCMCSheetInfo ThanhToanUDSheetInfo = ToKhaiInfo.SheetInfos[idxPL03_3c];
                if (ThanhToanUDSheetInfo == null)
                    return;
                SheetView ThanhToanUDSheetView = winFpSpread.Sheets[idxPL03_3c];
                // Each message text is read from the last sheet in the owning spread, in column E,
                // at a fixed zero-based row. Subtracting 1 from the helper's result gives the
                // column the same zero-based form used with the template indices below.
                var TkbsText = ThanhToanUDSheetView.FpSpread.Sheets[ThanhToanUDSheetView.FpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                var CaiThienMoiTruongText = ThanhToanUDSheetView.FpSpread.Sheets[ThanhToanUDSheetView.FpSpread.Sheets.Count - 1].Cells[81, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                var NgayThanhLapText = ThanhToanUDSheetView.FpSpread.Sheets[ThanhToanUDSheetView.FpSpread.Sheets.Count - 1].Cells[76, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                var SoDangKyText = ThanhToanUDSheetView.FpSpread.Sheets[ThanhToanUDSheetView.FpSpread.Sheets.Count - 1].Cells[77, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                var NgayCapText = ThanhToanUDSheetView.FpSpread.Sheets[ThanhToanUDSheetView.FpSpread.Sheets.Count - 1].Cells[78, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                var Pl2DphkhcmyText = ThanhToanUDSheetView.FpSpread.Sheets[ThanhToanUDSheetView.FpSpread.Sheets.Count - 1].Cells[174, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // This message is shown on both cells of a duplicate key.
                string errT03_S_005 = HTKKFile.GetMessage(ThanhToanUDSheetView, GeneralFunctions.ArrayCellId("E_214"));
                if (ThanhToanUDSheetInfo != null)
                {
                    // Created once, outside the table loop, so a key seen in any earlier table
                    // makes a later row with the same key a duplicate.
                    List<string> ListMaGhiNhan = new List<string>();
                    for (int i = 0; i < ThanhToanUDSheetInfo.Tables.Count; i++)
                    {
                        // Each table gets one full pass of every check below, and each pass can
                        // raise warningLevel.
                        HTKKCMCTableInfo tableInfo = ThanhToanUDSheetInfo.Tables[i];
                        int rowDataIndex = tableInfo.Location.DataLocationTemplateRowStart - 1;
                        string[] arrayCellId = new string[tableInfo.RowsInfo.Cells.Count];
                        // List.Find returns the first static cell whose path matches exactly, or
                        // null. All the paths below must be present in the header. A missing one
                        // makes the next CellTemplate access throw, which ends the whole check
                        // through the catch block.
                        var uuDai_tenCell = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ten"));// uuDai_ten cell pos
                        var uuDai_maCell = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));// uuDai_ma cell pos		
                        var pathCucThueCell = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));// pathCucThue23 cell pos		
                        var pathMaCucThueCell = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("pathMaCucThue23"));// pathMaCucThue23 cell pos

                        var cotTenCell = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ten"));// ct10_ten cell pos		
                        var cotMaMaCell = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ma"));// ct10_ma cell pos

                        var maGhiNhanTenCell = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ten"));// ct09c_ten cell pos		
                        var maGhiNhanMaCell = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ma"));// ct09c_ma cell pos
                        var nganhNgheTenCell = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ten"));// ct09b_ten cell pos		
                        var nganhNgheMaCell = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ma"));//ct09b_ma cell pos
                        var nganhCaoTenCell = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ten"));// ct09a_ten cell pos		
                        var nganhCaoMaCell = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ma"));// ct09a_ma cell pos

                        var dnSdldCheckCell = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("dn_sdld_nu"));// dn_sdld_nu cell pos		
                        var soldCell = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("sold_nu"));// sold_nu cell pos
                        var soXnSdldCell = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("so_xn_sdld_nu"));// so_xn_sdld_nu cell pos
                        var ngayXnSdldCell = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ngay_xn_sdld_nu"));// ngay_xn_sdld_nu cell pos
                        var dnSdldDtocCheckCell = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("dn_sdld_dtoc"));//dn_sdld_dtoc cell pos
                        var soldDtocCell = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("sold_dtoc"));//sold_dtoc cell pos
                        var soXnSdldDtoc = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("so_xn_sdld_dtoc"));//so_xn_sdld_dtoc cell pos
                        var ngayXnSdldDtoc = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ngay_xn_sdld_dtoc"));//ngay_xn_sdld_dtoc cell pos

                        var tndnHoatDongDuThuNhapDuocCell = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/ct14"));//thueTNDN_uuDai/ct14 cell pos
                        var tndnHoatDongDuDieuKienSanXuatCell = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/ct15"));//thueTNDN_uuDai/ct15 cell pos
                        var tndnHoatDongDuDieuKienSuDungCell = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/ct16"));//thueTNDN_uuDai/ct16 cell pos

                        var doanhThuBuocDieuKienNamCell = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/ct17"));//thueTNDN_uuDai/ct17 cell pos
                        var doanhThuBuocDieuKienCell = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/ct18"));//"thueTNDN_uuDai/ct18"
                        var doanhThuDuThuNamCell = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/ct19"));//"thueTNDN_uuDai/ct19"
                        var doanhThuDuThuCell = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/ct20"));//"thueTNDN_uuDai/ct20"
                        // Marks are cleared before any value is read or marked, so a cell fixed
                        // since the last run loses its old pink mark. A cell that still fails is
                        // marked again further down.
                        HTKKFile.RemoveValidate(ThanhToanUDSheetView, uuDai_tenCell.CellTemplate.RowIndex - 1, uuDai_tenCell.CellTemplate.ColIndex - 1, false);//uuDai_ten
                        HTKKFile.RemoveValidate(ThanhToanUDSheetView, pathCucThueCell.CellTemplate.RowIndex - 1, pathCucThueCell.CellTemplate.ColIndex - 1, false);//pathCucThue23
                        HTKKFile.RemoveValidate(ThanhToanUDSheetView, cotTenCell.CellTemplate.RowIndex - 1, cotTenCell.CellTemplate.ColIndex - 1, false);//ct10_ten
                        HTKKFile.RemoveValidate(ThanhToanUDSheetView, maGhiNhanTenCell.CellTemplate.RowIndex - 1, maGhiNhanTenCell.CellTemplate.ColIndex - 1, false);//ct09c_ten
                        HTKKFile.RemoveValidate(ThanhToanUDSheetView, nganhNgheTenCell.CellTemplate.RowIndex - 1, nganhNgheTenCell.CellTemplate.ColIndex - 1, false);//ct09b_ten
                        HTKKFile.RemoveValidate(ThanhToanUDSheetView, nganhCaoTenCell.CellTemplate.RowIndex - 1, nganhCaoTenCell.CellTemplate.ColIndex - 1, false);//ct09a_ten
                        HTKKFile.RemoveValidate(ThanhToanUDSheetView, dnSdldCheckCell.CellTemplate.RowIndex - 1, dnSdldCheckCell.CellTemplate.ColIndex - 1, false);//dn_sdld_nu
                        HTKKFile.RemoveValidate(ThanhToanUDSheetView, dnSdldDtocCheckCell.CellTemplate.RowIndex - 1, dnSdldDtocCheckCell.CellTemplate.ColIndex - 1, false);//dn_sdld_dtoc
                        HTKKFile.RemoveValidate(ThanhToanUDSheetView, soldCell.CellTemplate.RowIndex - 1, soldCell.CellTemplate.ColIndex - 1, false);//sold_nu
                        HTKKFile.RemoveValidate(ThanhToanUDSheetView, soldDtocCell.CellTemplate.RowIndex - 1, soldDtocCell.CellTemplate.ColIndex - 1, false);//sold_dtoc

                        // The ct15 and ct16 cells are reset with the background variant rather
                        // than RemoveValidate, before being checked against ct14 and ct15.
                        HTKKFile.RemoveValidateBackGround(ThanhToanUDSheetView, tndnHoatDongDuDieuKienSanXuatCell.CellTemplate.RowIndex - 1, tndnHoatDongDuDieuKienSanXuatCell.CellTemplate.ColIndex - 1);//thueTNDN_uuDai/ct15
                        HTKKFile.RemoveValidateBackGround(ThanhToanUDSheetView, tndnHoatDongDuDieuKienSuDungCell.CellTemplate.RowIndex - 1, tndnHoatDongDuDieuKienSuDungCell.CellTemplate.ColIndex - 1);//thueTNDN_uuDai/ct16
                        HTKKFile.RemoveValidate(ThanhToanUDSheetView, doanhThuBuocDieuKienCell.CellTemplate.RowIndex - 1, doanhThuBuocDieuKienCell.CellTemplate.ColIndex - 1, false);//thueTNDN_uuDai/ct18
                        HTKKFile.RemoveValidate(ThanhToanUDSheetView, doanhThuDuThuCell.CellTemplate.RowIndex - 1, doanhThuDuThuCell.CellTemplate.ColIndex - 1, false);//thueTNDN_uuDai/ct20


                        // CellTemplate indices are one-based and FarPoint cells are zero-based, so
                        // a template at RowIndex 10, ColIndex 3 is read from Cells[9, 2]. The same
                        // conversion applies to every cell access in this loop.
                        bool dnSdldCheck = ConvertHelpers.ConvertToBool(ThanhToanUDSheetView.Cells[dnSdldCheckCell.CellTemplate.RowIndex - 1, dnSdldCheckCell.CellTemplate.ColIndex - 1].Value);//dn_sdld_nu
                        double soLaoDong = ConvertHelpers.ConvertToDouble(ThanhToanUDSheetView.Cells[soldCell.CellTemplate.RowIndex - 1, soldCell.CellTemplate.ColIndex - 1].Value);//sold_nu
                        bool dnSdldDtocCheck = ConvertHelpers.ConvertToBool(ThanhToanUDSheetView.Cells[dnSdldDtocCheckCell.CellTemplate.RowIndex - 1, dnSdldDtocCheckCell.CellTemplate.ColIndex - 1].Value);//dn_sdld_dtoc
                        double soDtocLaoDong = ConvertHelpers.ConvertToDouble(ThanhToanUDSheetView.Cells[soldDtocCell.CellTemplate.RowIndex - 1, soldDtocCell.CellTemplate.ColIndex - 1].Value);//sold_dtoc                   

                        double uudaiTndnCot13 = ConvertHelpers.ConvertToDouble(ThanhToanUDSheetView.Cells[tndnHoatDongDuThuNhapDuocCell.CellTemplate.RowIndex - 1, tndnHoatDongDuThuNhapDuocCell.CellTemplate.ColIndex - 1].Value);//thueTNDN_uuDai/ct14
                        double hoatdongDuDieuKienSanXuatCot14 = ConvertHelpers.ConvertToDouble(ThanhToanUDSheetView.Cells[tndnHoatDongDuDieuKienSanXuatCell.CellTemplate.RowIndex - 1, tndnHoatDongDuDieuKienSanXuatCell.CellTemplate.ColIndex - 1].Value);//thueTNDN_uuDai/ct15
                        double hoatdongDuDieuKienSuDungCot15 = ConvertHelpers.ConvertToDouble(ThanhToanUDSheetView.Cells[tndnHoatDongDuDieuKienSuDungCell.CellTemplate.RowIndex - 1, tndnHoatDongDuDieuKienSuDungCell.CellTemplate.ColIndex - 1].Value);//thueTNDN_uuDai/ct16

                        double doanhthuBuocCot16 = ConvertHelpers.ConvertToDouble(ThanhToanUDSheetView.Cells[doanhThuBuocDieuKienNamCell.CellTemplate.RowIndex - 1, doanhThuBuocDieuKienNamCell.CellTemplate.ColIndex - 1].Value);//thueTNDN_uuDai/ct17
                        double doanhthuBuocCot17 = ConvertHelpers.ConvertToDouble(ThanhToanUDSheetView.Cells[doanhThuBuocDieuKienCell.CellTemplate.RowIndex - 1, doanhThuBuocDieuKienCell.CellTemplate.ColIndex - 1].Value);//"thueTNDN_uuDai/ct18"

                        double doannhThuDk = ConvertHelpers.ConvertToDouble(ThanhToanUDSheetView.Cells[doanhThuDuThuCell.CellTemplate.RowIndex - 1, doanhThuDuThuCell.CellTemplate.ColIndex - 1].Value);//thueTNDN_uuDai/ct20
                        double doannhThuDkNam = ConvertHelpers.ConvertToDouble(ThanhToanUDSheetView.Cells[doanhThuDuThuNamCell.CellTemplate.RowIndex - 1, doanhThuDuThuNamCell.CellTemplate.ColIndex - 1].Value);//thueTNDN_uuDai/ct19
                        //info
                        string maUuDai = ThanhToanUDSheetView.Cells[uuDai_maCell.CellTemplate.RowIndex - 1, uuDai_maCell.CellTemplate.ColIndex - 1].Text;//uuDai_ma			
                        // Text is used rather than Value here because these codes are compared as
                        // strings: in the duplicate key and against UU_DAI_KHAC_TINH.
                        string macucThuePath = ThanhToanUDSheetView.Cells[pathMaCucThueCell.CellTemplate.RowIndex - 1, pathMaCucThueCell.CellTemplate.ColIndex - 1].Text;// pathMaCucThue  
                        string cotMaMa = ThanhToanUDSheetView.Cells[cotMaMaCell.CellTemplate.RowIndex - 1, cotMaMaCell.CellTemplate.ColIndex - 1].Text;// ct10_ma    
                        // The duplicate key is the tax-office code followed directly by the ct10
                        // code. Only the second and later rows with the same key are flagged; the
                        // first stays clean. Rows with both fields empty are not checked for
                        // duplicates.
                        string keyGhiNhanUuDai = macucThuePath + cotMaMa;
                        // Example: a first row with key "X1" is added to the list. A second row
                        // with "X1" marks its pathCucThue23 and ct10_ten cells and sets level 2,
                        // but it is not added to the list again.
                        if (!string.IsNullOrEmpty(keyGhiNhanUuDai) && ListMaGhiNhan.Contains(keyGhiNhanUuDai))
                        {
                            HTKKFile.SetNodeBackGroundPink(ThanhToanUDSheetView, pathCucThueCell.CellTemplate.RowIndex - 1, pathCucThueCell.CellTemplate.ColIndex - 1, errT03_S_005, 0);
                            HTKKFile.SetNodeBackGroundPink(ThanhToanUDSheetView, cotTenCell.CellTemplate.RowIndex - 1, cotTenCell.CellTemplate.ColIndex - 1, errT03_S_005, 0);
                            warningLevel = 2;
                        }
                        else
                            ListMaGhiNhan.Add(keyGhiNhanUuDai);
                        // An empty incentive code marks the name cell, not the code cell, because
                        // the user edits the name cell.
                        if (string.IsNullOrEmpty(maUuDai))
                        {
                            HTKKFile.SetNodeBackGroundPink(ThanhToanUDSheetView, uuDai_tenCell.CellTemplate.RowIndex - 1, uuDai_tenCell.CellTemplate.ColIndex - 1, TkbsText, 0);
                            warningLevel = 2;
                        }
                        // For UU_DAI_KHAC_TINH rows both checks always run, so one failing does
                        // not hide the other. Each true return raises the level to 2.
                        if (maUuDai == UU_DAI_KHAC_TINH)
                        {
                            //Nhập đủ macqt_cap_cuc (tongCucThue)
                            if (CheckBatNhapCQT(ThanhToanUDSheetView, pathCucThueCell, pathMaCucThueCell, cotTenCell, cotMaMaCell))
                                warningLevel = 2;
                            //Kiểm tra MST có là TSC
                            if (CheckCQTKhac_TSC(ThanhToanUDSheetView, TTinChung.maCQTCapCuc, pathCucThueCell, pathMaCucThueCell))
                                warningLevel = 2;
                        }
                        if (maUuDai == UU_DAI_KHAC_TINH)
                        {
                            // This check only affects rows with the same UU_DAI_KHAC_TINH code. It
                            // reads the ct09c, ct09b and ct09a name and code cells.
                            if (CheckBatNhapTinh(ThanhToanUDSheetView, maGhiNhanTenCell, maGhiNhanMaCell, nganhNgheTenCell, nganhNgheMaCell, nganhCaoTenCell, nganhCaoMaCell))
                                warningLevel = 2;
                        }
                        // At least one of the two checkboxes must be ticked. Convert.ToBoolean
                        // turns a null value into false, so a checkbox that was never touched
                        // counts as unticked. When both are unticked, both are marked with the
                        // same message.
                        if (!Convert.ToBoolean(ThanhToanUDSheetView.Cells[dnSdldCheckCell.CellTemplate.RowIndex - 1, dnSdldCheckCell.CellTemplate.ColIndex - 1].Value) &&
                            !Convert.ToBoolean(ThanhToanUDSheetView.Cells[dnSdldDtocCheckCell.CellTemplate.RowIndex - 1, dnSdldDtocCheckCell.CellTemplate.ColIndex - 1].Value))
                        {
                            HTKKFile.SetNodeBackGroundPink(ThanhToanUDSheetView, dnSdldCheckCell.CellTemplate.RowIndex - 1, dnSdldCheckCell.CellTemplate.ColIndex - 1, Pl2DphkhcmyText, 0);
                            HTKKFile.SetNodeBackGroundPink(ThanhToanUDSheetView, dnSdldDtocCheckCell.CellTemplate.RowIndex - 1, dnSdldDtocCheckCell.CellTemplate.ColIndex - 1, Pl2DphkhcmyText, 0);
                            warningLevel = 2;
                        }
                        // A ticked checkbox needs a count that is not zero. Only exactly 0 is
                        // flagged, so a negative count passes this check.
                        if (dnSdldCheck)
                        {
                            if (soLaoDong == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(ThanhToanUDSheetView, soldCell.CellTemplate.RowIndex - 1, soldCell.CellTemplate.ColIndex - 1, TkbsText, 0);
                                warningLevel = 2;
                            }
                        }
                        // The same rule as above, for the sold_dtoc count paired with the
                        // dn_sdld_dtoc checkbox.
                        if (dnSdldDtocCheck)
                        {
                            if (soDtocLaoDong == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(ThanhToanUDSheetView, soldDtocCell.CellTemplate.RowIndex - 1, soldDtocCell.CellTemplate.ColIndex - 1, TkbsText, 0);
                                warningLevel = 2;
                            }
                        }
                        // ct15 must stay below ct14 unless both are zero. Examples: ct14=100 and
                        // ct15=100 is flagged; ct14=100 and ct15=40 passes; ct14=0 and ct15=0 is
                        // skipped; ct14=0 and ct15=-5 passes, since -5 is not at least 0.
                        if ((uudaiTndnCot13 != 0 || hoatdongDuDieuKienSanXuatCot14 != 0) && hoatdongDuDieuKienSanXuatCot14 >= uudaiTndnCot13)
                        {
                            HTKKFile.SetNodeBackGroundPink(ThanhToanUDSheetView, tndnHoatDongDuDieuKienSanXuatCell.CellTemplate.RowIndex - 1, tndnHoatDongDuDieuKienSanXuatCell.CellTemplate.ColIndex - 1, CaiThienMoiTruongText, 0);
                            warningLevel = 2;
                        }

                        // ct16 may equal ct15 but not exceed it. For example, ct15=40 with ct16=50
                        // is flagged, while ct16=40 passes. Together with the rule above, this
                        // gives ct16 <= ct15 < ct14 whenever either of ct14 and ct15 is non-zero.
                        if (hoatdongDuDieuKienSuDungCot15 > hoatdongDuDieuKienSanXuatCot14)
                        {
                            HTKKFile.SetNodeBackGroundPink(ThanhToanUDSheetView, tndnHoatDongDuDieuKienSuDungCell.CellTemplate.RowIndex - 1, tndnHoatDongDuDieuKienSuDungCell.CellTemplate.ColIndex - 1, NgayThanhLapText, 0);
                            warningLevel = 2;
                        }
                        // ct18 may not exceed ct17. Equal values pass; only the ct18 cell is
                        // marked.
                        if (doanhthuBuocCot17 > doanhthuBuocCot16)
                        {
                            HTKKFile.SetNodeBackGroundPink(ThanhToanUDSheetView, doanhThuBuocDieuKienCell.CellTemplate.RowIndex - 1, doanhThuBuocDieuKienCell.CellTemplate.ColIndex - 1, SoDangKyText, 0);
                            warningLevel = 2;
                        }
                        // ct20 may not exceed ct19. Equal values pass; only the ct20 cell is
                        // marked.
                        if (doannhThuDk > doannhThuDkNam)
                        {
                            HTKKFile.SetNodeBackGroundPink(ThanhToanUDSheetView, doanhThuDuThuCell.CellTemplate.RowIndex - 1, doanhThuDuThuCell.CellTemplate.ColIndex - 1, NgayCapText, 0);
                            warningLevel = 2;
                        }
                    }
                }
                // The checks above only ever set the level to 2, so 1 can only come from the
                // caller's entry. Example: an entry of 1 with no failing row gives a yellow tab,
                // and any failing row gives pink.
                if (warningLevel == 2)
                    winFpSpread.TabStrip[idxPL03_3c].BackColor = System.Drawing.Color.Pink;
                else if (warningLevel == 1)
                    winFpSpread.TabStrip[idxPL03_3c].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[idxPL03_3c].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                // The error is logged under this method's name and not rethrown, so the caller
                // carries on with the other sheets' checks.
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
