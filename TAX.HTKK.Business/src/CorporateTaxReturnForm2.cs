/*
 * Drives the first sheet of a FarPoint spreadsheet form. It prepares cells when data is bound,
 * keeps two amount formulas and the number formats in step with the currency code, and keeps the
 * two role checkboxes from both being ticked through the click handler. It also validates the
 * entered tax codes, contract fields and totals, and turns two checkbox flags in the exported XML
 * into "true" or "false". Cell positions are held as strings such as "P_26" and turned into int
 * arrays by GeneralFunctions.ArrayCellId, where index 1 is used as the row and index 0 as the
 * column. isValidDuLieuTK runs Validate_0, which colors cells pink or yellow and then colors the
 * first tab by the worst finding.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Every member works on Sheets[0], ToKhaiInfo.SheetInfos[0] or TabStrip[0], and the only state
    /// is the set of position strings below, so each call reads the sheet afresh.
    /// </summary>
    public class CorporateTaxReturnForm2
    {
        #region Ô hiển thị (dịch, loại ô ...)
        #region Sheet 1
        /// <summary>
        /// Positions of the fields that Validate_0 and the event handlers read; the CellId_
        /// properties parse these strings, so editing one moves every check that uses that field.
        /// </summary>
        private string ct09_ngay_cellId = "AI_32";
        private string ct09_so_cellId = "P_32";
        private string ct14_donVi_cellId = "Q_47";
        private string ct14_daiLy_cellId = "AB_47";
        private string ct06_cellId = "P_26";
        private string ct12_cellId = "Y_42";
        private string ct15_cellId = "J_49";
        private string ct24_cellId = "P_53";

        /// <summary>
        /// Each CellId_ property calls ArrayCellId again on every read and caches nothing, so a
        /// change to a backing string takes effect at once; callers index it as Cells[id[1],
        /// id[0]].
        /// </summary>
        private int[] CellId_NgayKy { get { return GeneralFunctions.ArrayCellId(ngayKy_cellId); } }
        private string ngayKy_cellId = "AP_93";
        private int[] CellId_ct09_ngay { get { return GeneralFunctions.ArrayCellId(ct09_ngay_cellId); } }
        private int[] CellId_ct09_so { get { return GeneralFunctions.ArrayCellId(ct09_so_cellId); } }
        private int[] CellId_ct14_donVi { get { return GeneralFunctions.ArrayCellId(ct14_donVi_cellId); } }
        private int[] CellId_ct14_daiLy { get { return GeneralFunctions.ArrayCellId(ct14_daiLy_cellId); } }
        private int[] CellId_ct06 { get { return GeneralFunctions.ArrayCellId(ct06_cellId); } }
        private int[] CellId_ct12 { get { return GeneralFunctions.ArrayCellId(ct12_cellId); } }
        private int[] CellId_ct15 { get { return GeneralFunctions.ArrayCellId(ct15_cellId); } }
        private int[] CellId_ct24 { get { return GeneralFunctions.ArrayCellId(ct24_cellId); } }

        /// <summary>
        /// The cells E_15 through E_26 are only passed to HTKKFile.GetMessage in Validate_0, whose
        /// returned text becomes the note on a marked cell; each check picks its message by which
        /// of these cells it reads.
        /// </summary>
        private int[] CellId_E16 { get { return GeneralFunctions.ArrayCellId("E_16"); } }
        private int[] CellId_E17 { get { return GeneralFunctions.ArrayCellId("E_17"); } }
        private int[] CellId_E18 { get { return GeneralFunctions.ArrayCellId("E_18"); } }
        private int[] CellId_E19 { get { return GeneralFunctions.ArrayCellId("E_19"); } }
        private int[] CellId_E20 { get { return GeneralFunctions.ArrayCellId("E_20"); } }
        private int[] CellId_E21 { get { return GeneralFunctions.ArrayCellId("E_21"); } }
        private int[] CellId_E22 { get { return GeneralFunctions.ArrayCellId("E_22"); } }
        private int[] CellId_E23 { get { return GeneralFunctions.ArrayCellId("E_23"); } }
        private int[] CellId_E24 { get { return GeneralFunctions.ArrayCellId("E_24"); } }
        private int[] CellId_E25 { get { return GeneralFunctions.ArrayCellId("E_25"); } }
        private int[] CellId_E26 { get { return GeneralFunctions.ArrayCellId("E_26"); } }

        #endregion

        /// <summary>
        /// The text of BF_60 is compared with "VND" to choose the rounding of AW_75 and the
        /// tolerance in Validate_0; P_60 is the cell whose edits CellChange_0 watches and which
        /// AutoBindData_0 may lock.
        /// </summary>
        private int[] CellId_MaLoaiTien { get { return GeneralFunctions.ArrayCellId("BF_60"); } }
        private int[] CellId_LoaiTien { get { return GeneralFunctions.ArrayCellId("P_60"); } }

        /// <summary>
        /// AW_73 and AW_75 hold formulas that CellChange_0 rewrites, and Validate_0 checks their
        /// values against the BF_73 and BF_75 cells below.
        /// </summary>
        private int[] CellId_Ct30 { get { return GeneralFunctions.ArrayCellId("AW_73"); } }
        private int[] CellId_Ct32 { get { return GeneralFunctions.ArrayCellId("AW_75"); } }

        private int[] CellId_Ct30_CThuc { get { return GeneralFunctions.ArrayCellId("BF_73"); } }
        private int[] CellId_Ct32_CThuc { get { return GeneralFunctions.ArrayCellId("BF_75"); } }
        private int[] CellId_E15 { get { return GeneralFunctions.ArrayCellId("E_15"); } }

        #endregion

        #region EVENTS

        #region BindSheetData
        /// <summary>  Kiem tra hien thi
        /// 
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Prepares the first sheet after binding: it sets the role checkboxes from whether an
            // agent tax code exists, formats the amount cells for the current currency, may lock
            // the currency cell, and saves the cell types last. Any exception is logged and thrown
            // again to the caller.
            try
            {
                var SheetView1 = winFpSpread.Sheets[0];

                TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo SheetInfo1 = ToKhaiInfo.SheetInfos[0];

                // Without an agent ID, the two role checkboxes are reset to
                // false.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(SheetView1, CellId_ct14_donVi[1], CellId_ct14_donVi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(SheetView1, CellId_ct14_daiLy[1], CellId_ct14_daiLy[0], true, "", false);
                }
                else
                {
                    // With an agent code, the agent box is ticked by default only when the sheet
                    // was not filled from a data file, so values loaded from a file are left as
                    // they were.
                    if (!SheetInfo1.IsReadDataFile)
                    SheetView1.Cells[CellId_ct14_daiLy[1], CellId_ct14_daiLy[0]].Value = true;
                }


                // The five amount cells are joined with "###" separators for changFormatCell,
                // which formats them by the unit read from BF_60; CellChange_0 repeats the same
                // call when the currency cell is edited.
                string cell = "AW_70###AW_71###AW_72###AW_73###AW_75";
                string unit = SheetView1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                GeneralFunctions.changFormatCell(SheetView1, cell, unit);

                // Only a return whose LoaiToKhai is "B" gets the currency cell locked here; for
                // other types its lock state is not touched by this method.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    SheetView1.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }

                // Runs after the lock and formats above so that the saved cell types include them.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); throw ex; }
        }
        #endregion

        #region HandleCellChange
        /// <summary>
        /// Reacts to an edited cell. iRow and iCol are compared with each CellId plus one, so they
        /// are taken as one-based while the CellId values are zero-based. An edit of the currency
        /// cell reformats the amounts and rewrites the AW_75 formula. An edit in rows 70 to 74 of
        /// the AW_75 column rewrites AW_75 and, except for row 73, AW_73. The cell types are saved
        /// on every call, even when another sheet is active.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int activeIdx = winFpSpread.ActiveSheetIndex;

                TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo SheetInfo1 = ToKhaiInfo.SheetInfos[0];

                if (activeIdx == 0)
                {
                    FarPoint.Win.Spread.SheetView SheetView1 = winFpSpread.Sheets[0];


                    // Two decimals is the default, and the VND branches below switch it to zero.
                    // Example: AW73 = 1,234.5 and AW74 = 10 give 123.45, while AW73 = 1,000,001
                    // and AW74 = 10 with VND give 100,000 instead of 100,000.1.
                    string value = "ROUND(AW73*AW74/100,2)";
                    // trường hợp điền vào loại tiền
                    if (CellId_LoaiTien[1] + 1 == iRow && CellId_LoaiTien[0] + 1 == iCol)
                    {
                        string cell = "AW_70###AW_71###AW_72###AW_73###AW_75";
                        string unit = SheetView1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        GeneralFunctions.changFormatCell(SheetView1, cell, unit);
                        if (unit == "VND")
                        {
                            value = "ROUND(AW73*AW74/100,0)"; 
                        }
                        SheetView1.Cells[CellId_Ct32[1], CellId_Ct32[0]].Formula = value;
                    }
                    // The formula is rebuilt from the current unit on each edit in this range, so
                    // the rounding follows the currency even when the currency cell itself was not
                    // touched.
                    if (iRow >= 70 && iRow <= 74 && CellId_Ct32[0] + 1 == iCol)
                    { 
                        string unit = SheetView1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (unit == "VND")
                        {
                            value = "ROUND(AW73*AW74/100,0)"; 
                        }
                        SheetView1.Cells[CellId_Ct32[1], CellId_Ct32[0]].Formula = value;
                        // The AW_73 formula floors the result at zero. Example: AW70 = 500, AW71 =
                        // 200 and AW72 = 400 give -100, so the cell shows 0, while AW71 = 100 and
                        // AW72 = 100 give 300.
                        if (iRow != 73)
                            SheetView1.Cells[CellId_Ct30[1], CellId_Ct30[0]].Formula = "IF(AW70-AW71-AW72>0,AW70-AW71-AW72,0)"; 
                    }
                }

                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); throw ex; }
        }
        #endregion

        #region HandleButtonClick
        /// <summary>  Trường hợp lập hồ sơ khai thuế theo đại lý thuế thì chương trình chỉ được tích chọn 1 trong 2 chỉ tiêu Nhân viên đại lý thuế hoặc Đại lý thuế
        /// 
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // Unlike CellChange_0, idxRow and idxCol are compared with the zero-based CellId
            // values directly. Ticking one role box clears the other. Unticking a box leaves the
            // other as it is, so both can end up unticked, which Validate_0 then flags whenever
            // the common info has an agent tax code.
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    var SheetView1 = winFpSpread.Sheets[0];
                    if (idxRow == CellId_ct14_daiLy[1] && idxCol == CellId_ct14_daiLy[0])
                    {
                        // Convert.ToBoolean turns a null cell value into false, so a box never set
                        // reads as unticked.
                        var isCheck = Convert.ToBoolean(SheetView1.Cells[CellId_ct14_daiLy[1], CellId_ct14_daiLy[0]].Value);
                        if (isCheck)
                            SheetView1.Cells[CellId_ct14_donVi[1], CellId_ct14_donVi[0]].Value = false;
                    }
                    else if (idxRow == CellId_ct14_donVi[1] && idxCol == CellId_ct14_donVi[0])
                    {
                        var isCheck = Convert.ToBoolean(SheetView1.Cells[CellId_ct14_donVi[1], CellId_ct14_donVi[0]].Value);
                        if (isCheck)
                        SheetView1.Cells[CellId_ct14_daiLy[1], CellId_ct14_daiLy[0]].Value = false;
                    }
                }
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); throw ex; }
        }
        #endregion
        #endregion

        #region Kiem tra du lieu toan tk
        /// <summary>
        /// Runs Validate_0 and returns true whenever that call comes back, so the result never
        /// carries its findings. Those show only as cell colors and the tab color. Validate_0 logs
        /// its own exceptions without throwing them again, so this catch sees only what escapes
        /// that handler.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
        #endregion

        #region Validate sheetview So Canh doi tk
        /// <summary>  Validate SheetView
        /// 
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Checks the first sheet in a fixed order and sets a warning level: 1 (yellow) for a
            // tax code repeated among four fields, 2 (pink) for the other failures. The level
            // starts from levelWarning[0] when that key exists, else 0, and at the end sets the
            // tab color. Any exception is logged and not thrown again, which leaves the marks made
            // so far and the tab color as they were.
            try
            {
                FarPoint.Win.Spread.SheetView SheetView1 = winFpSpread.Sheets[0];
                TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo SheetInfo1 = ToKhaiInfo.SheetInfos[0];
                int warningLevel = 0;
                levelWarning.TryGetValue(0, out warningLevel);
                //Sheet 1
                //-Loi
                string strMSTErr = HTKKFile.GetMessage(winFpSpread, CellId_E15[1], CellId_E15[0]);

                string strNgayNhoHonNgayKyHDErr = HTKKFile.GetMessage(SheetView1, CellId_E17);
                string strNgayQuaThoiHanErr = HTKKFile.GetMessage(SheetView1, CellId_E16);
                string strMSTCungTonTaiErr = HTKKFile.GetMessage(winFpSpread, CellId_E18[1], CellId_E18[0]);
                string strMSTChanGiaTriErr = HTKKFile.GetMessage(winFpSpread, CellId_E19[1], CellId_E19[0]);
                string strMSTBangErr = HTKKFile.GetMessage(winFpSpread, CellId_E20[1], CellId_E20[0]);
                string strMSTBang40TrErr = HTKKFile.GetMessage(winFpSpread, CellId_E21[1], CellId_E21[0]);
                string strTonTaiThongTinErr = HTKKFile.GetMessage(winFpSpread, CellId_E22[1], CellId_E22[0]);
                string strMSTNguoiNopTheoErr = HTKKFile.GetMessage(winFpSpread, CellId_E23[1], CellId_E23[0]);
                string strMSTNguoiNopTheoBangErr = HTKKFile.GetMessage(winFpSpread, CellId_E24[1], CellId_E24[0]);
                string strChiTiet29_30Err = HTKKFile.GetMessage(winFpSpread, CellId_E25[1], CellId_E25[0]);
                string strChiTiet30_32Err = HTKKFile.GetMessage(winFpSpread, CellId_E26[1], CellId_E26[0]);

                // Convert.ToBoolean reads an unset checkbox as false, and the trimmed Text values
                // make whitespace-only input count as empty in every check below.
                bool isDonVi = Convert.ToBoolean(SheetView1.Cells[CellId_ct14_donVi[1], CellId_ct14_donVi[0]].Value);
                bool isDaiLy = Convert.ToBoolean(SheetView1.Cells[CellId_ct14_daiLy[1], CellId_ct14_daiLy[0]].Value);
                string mst_nop_thue = SheetView1.Cells[CellId_ct06[1],CellId_ct06[0]].Text.Trim();
                string mst_truc_thuoc = SheetView1.Cells[CellId_ct12[1], CellId_ct12[0]].Text.Trim();
                string mst_nguoi_nop_thue = SheetView1.Cells[CellId_ct15[1], CellId_ct15[0]].Text.Trim();
                string mst_dlt = SheetView1.Cells[CellId_ct24[1], CellId_ct24[0]].Text.Trim();
                string so_hd = SheetView1.Cells[CellId_ct09_so[1], CellId_ct09_so[0]].Text.Trim();
                string ngay_hd = SheetView1.Cells[CellId_ct09_ngay[1], CellId_ct09_ngay[0]].Text.Trim();
                string listMST = "";
                //Check trùng
                HTKKFile.RemoveValidate(SheetView1, CellId_ct06[1], CellId_ct06[0], false);
                // Together with the call above and the ones that follow, this clears the marks
                // from an earlier run on the six checked fields, so a value corrected since then
                // loses its color before the checks mark it again.
                HTKKFile.RemoveValidate(SheetView1, CellId_ct09_so[1], CellId_ct09_so[0], false);
                HTKKFile.RemoveValidate(SheetView1, CellId_ct09_ngay[1], CellId_ct09_ngay[0], false);
                HTKKFile.RemoveValidate(SheetView1, CellId_ct12[1], CellId_ct12[0], false);
                HTKKFile.RemoveValidateBackGround1(SheetView1, CellId_ct15[1], CellId_ct15[0]);
                HTKKFile.RemoveValidate(SheetView1, CellId_ct24[1], CellId_ct24[0], false);

                // Each of the four codes is searched for in a "~"-joined list of the other three,
                // and the delimiters stop partial matches, so "0123" is not found in "~10123~".
                // Example: P_26 and P_53 both "0100" give a first list ending "~0100~", so P_26
                // turns yellow, and the fourth check marks P_53 the same way. Empty codes are
                // skipped by each guard.
                listMST = "~" + mst_truc_thuoc + "~" + mst_nguoi_nop_thue + "~" + mst_dlt + "~";
                if (!string.IsNullOrEmpty(mst_nop_thue) && listMST.IndexOf("~" + mst_nop_thue + "~") > -1)
                {
                    HTKKFile.SetNodeBackGroundYellow(SheetView1, CellId_ct06[1], CellId_ct06[0], strMSTBangErr);
                    warningLevel = 1;
                }

                listMST = "~" + mst_nop_thue + "~" + mst_nguoi_nop_thue + "~" + mst_dlt + "~";
                if (!string.IsNullOrEmpty(mst_truc_thuoc) && listMST.IndexOf("~" + mst_truc_thuoc + "~") > -1)
                {
                    HTKKFile.SetNodeBackGroundYellow(SheetView1, CellId_ct12[1], CellId_ct12[0], strMSTBangErr);
                    warningLevel = 1;
                }

                listMST = "~" + mst_truc_thuoc + "~" + mst_nop_thue + "~" + mst_dlt + "~";
                if (!string.IsNullOrEmpty(mst_nguoi_nop_thue) && listMST.IndexOf("~" + mst_nguoi_nop_thue + "~") > -1)
                {
                    HTKKFile.SetNodeBackGroundYellow(SheetView1, CellId_ct15[1], CellId_ct15[0], strMSTBangErr);
                    warningLevel = 1;
                }

                listMST = "~" + mst_truc_thuoc + "~" + mst_nop_thue + "~" + mst_nguoi_nop_thue + "~";
                if (!string.IsNullOrEmpty(mst_dlt) && listMST.IndexOf("~" + mst_dlt + "~") > -1)
                {
                    HTKKFile.SetNodeBackGroundYellow(SheetView1, CellId_ct24[1], CellId_ct24[0], strMSTBangErr);
                    warningLevel = 1;
                }

                // The contract number and date are required only when P_26 has a code, while the
                // date format is checked further down whenever the date cell has text.
                if (!string.IsNullOrEmpty(mst_nop_thue))
                {
                    //Check mst
                    if (!ValidateBase.CheckMaSoThue(mst_nop_thue))
                    {
                        HTKKFile.SetNodeBackGroundPink(SheetView1, CellId_ct06[1], CellId_ct06[0], strMSTErr);
                        warningLevel = 2;
                    }
                    else
                    {
                        // P_26 must equal TTinChung.mst once dashes are removed from P_26;
                        // TTinChung.mst is compared as it stands.
                        if (mst_nop_thue.Replace("-", "") != TTinChung.mst)
                        {
                            HTKKFile.SetNodeBackGroundPink(SheetView1, CellId_ct06[1], CellId_ct06[0], strMSTBang40TrErr);
                            warningLevel = 2;
                        }
                    }

                    if (string.IsNullOrEmpty(so_hd))
                    {
                        HTKKFile.SetNodeBackGroundPink(SheetView1, CellId_ct09_so[1], CellId_ct09_so[0], strNgayNhoHonNgayKyHDErr);
                        warningLevel = 2;
                    }
                    if (string.IsNullOrEmpty(ngay_hd))
                    {
                        HTKKFile.SetNodeBackGroundPink(SheetView1, CellId_ct09_ngay[1], CellId_ct09_ngay[0], strNgayNhoHonNgayKyHDErr);
                        warningLevel = 2;
                    }
                }

                if (!HTKKFormater.isNullString(ngay_hd))
                {
                    // The signing date is built from the period's year, month and day. A period
                    // without a whole date gives no signing date to compare with, and the checks
                    // below still run.
                    DateTime ngayKy;
                    bool coNgayKy = DateTime.TryParseExact(PeriodInfo.Ngay + "/" + PeriodInfo.Thang + "/" + PeriodInfo.Nam, "d/M/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out ngayKy);
                    bool bl = false;
                    // A contract date that cannot be read gets a message fetched by code. One that
                    // reads but falls after the signing date gets the E_19 message, and it is
                    // skipped when no signing date could be built.
                    var NgayHopDong = HTKKFormater.ConvertToDateTime(ngay_hd, out bl);
                    if (bl)
                    {
                        if (coNgayKy && DateTime.Compare(NgayHopDong, ngayKy) > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(SheetView1, CellId_ct09_ngay[1], CellId_ct09_ngay[0], strMSTChanGiaTriErr);
                            warningLevel = 2;

                        }
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(SheetView1, CellId_ct09_ngay[1], CellId_ct09_ngay[0], HTKKFile.GetMessage("0071"));
                        warningLevel = 2;
                    }
                }
                if (!string.IsNullOrEmpty(mst_truc_thuoc))
                {
                    //Check mst
                    if (!ValidateBase.CheckMaSoThue(mst_truc_thuoc))
                    {
                        HTKKFile.SetNodeBackGroundPink(SheetView1, CellId_ct12[1], CellId_ct12[0], strMSTErr);
                        warningLevel = 2;
                    }
                }
                if (!string.IsNullOrEmpty(mst_dlt))
                {
                    //Check mst
                    if (!ValidateBase.CheckMaSoThue(mst_dlt))
                    {
                        HTKKFile.SetNodeBackGroundPink(SheetView1, CellId_ct24[1], CellId_ct24[0], strMSTErr);
                        warningLevel = 2;
                    }
                    else
                    {
                        // Here dashes and spaces are removed from both sides, so P_53 must match
                        // TTinChung.mst in digits and letters only.
                        if (mst_dlt.Replace("-", "").Replace(" ","") != TTinChung.mst.Replace("-", "").Replace(" ", "") )
                        {
                            HTKKFile.SetNodeBackGroundPink(SheetView1, CellId_ct24[1], CellId_ct24[0], strTonTaiThongTinErr);
                            warningLevel = 2;
                        }


                    }

                }

                // With an agent tax code in the common info, exactly one role box must be ticked:
                // both ticked or neither ticked marks both boxes pink with different messages.
                // Without that code, any earlier marks on the boxes are cleared.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (isDonVi && isDaiLy)
                    {
                        HTKKFile.SetNodeBackGroundPink(SheetView1, CellId_ct14_daiLy[1], CellId_ct14_daiLy[0], strNgayQuaThoiHanErr);
                        HTKKFile.SetNodeBackGroundPink(SheetView1, CellId_ct14_donVi[1], CellId_ct14_donVi[0], strNgayQuaThoiHanErr);
                        warningLevel = 2;
                    }
                    else
                    {
                        if (!isDonVi && !isDaiLy)
                        {
                            HTKKFile.SetNodeBackGroundPink(SheetView1, CellId_ct14_daiLy[1], CellId_ct14_daiLy[0], strNgayNhoHonNgayKyHDErr);
                            HTKKFile.SetNodeBackGroundPink(SheetView1, CellId_ct14_donVi[1], CellId_ct14_donVi[0], strNgayNhoHonNgayKyHDErr);
                            warningLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(SheetView1, CellId_ct14_daiLy[1], CellId_ct14_daiLy[0], false);
                            HTKKFile.RemoveValidate(SheetView1, CellId_ct14_donVi[1], CellId_ct14_donVi[0], false);

                        }
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(SheetView1, CellId_ct14_daiLy[1], CellId_ct14_daiLy[0], false);
                    HTKKFile.RemoveValidate(SheetView1, CellId_ct14_donVi[1], CellId_ct14_donVi[0], false);
                }

                // Exactly one of P_26 and P_53 must be filled: both filled or both empty marks
                // both cells pink, with a different message for each case.
                if (!string.IsNullOrEmpty(mst_nop_thue) && !string.IsNullOrEmpty(mst_dlt))
                {
                    HTKKFile.SetNodeBackGroundPink(SheetView1, CellId_ct06[1], CellId_ct06[0], strMSTCungTonTaiErr);
                    HTKKFile.SetNodeBackGroundPink(SheetView1, CellId_ct24[1], CellId_ct24[0], strMSTCungTonTaiErr);
                    warningLevel = 2;
                }
                else
                {
                    if (string.IsNullOrEmpty(mst_nop_thue) && string.IsNullOrEmpty(mst_dlt))
                    {
                        HTKKFile.SetNodeBackGroundPink(SheetView1, CellId_ct06[1], CellId_ct06[0], strNgayNhoHonNgayKyHDErr);
                        HTKKFile.SetNodeBackGroundPink(SheetView1, CellId_ct24[1], CellId_ct24[0], strNgayNhoHonNgayKyHDErr);
                        warningLevel = 2;
                    }
                }
                // The tolerance is 0.1% of the BF cell value, capped at 5 outside VND and at
                // 100,000 for VND. Example: BF_73 = 50,000,000 with VND gives 50,000, so AW_73
                // from 49,950,000 to 50,050,000 passes and 50,060,000 is marked; BF_73 = 10,000 in
                // another unit gives 10, capped to 5.
                string type_money = SheetView1.Cells[CellId_MaLoaiTien[1],CellId_MaLoaiTien[0]].Text;
                double ct30_value =  ConvertHelpers.ConvertToDouble(SheetView1.Cells[CellId_Ct30_CThuc[1], CellId_Ct30_CThuc[0]].Value);
                double ct32_value = ConvertHelpers.ConvertToDouble(SheetView1.Cells[CellId_Ct32_CThuc[1], CellId_Ct32_CThuc[0]].Value);
                double total_order = ConvertHelpers.ConvertToDouble(SheetView1.Cells[CellId_Ct30[1], CellId_Ct30[0]].Value);
                double total_order_tax = ConvertHelpers.ConvertToDouble(SheetView1.Cells[CellId_Ct32[1], CellId_Ct32[0]].Value);
                double chinhlech_ct30 = 0;
                double chinhlech_ct32 = 0;  
                if (type_money != "VND")
                {
                   chinhlech_ct30 = Math.Abs(ct30_value) * 0.001 < 5 ? Math.Abs(ct30_value) * 0.001 : 5;
                   chinhlech_ct32 = Math.Abs(ct32_value) * 0.001 < 5 ? Math.Abs(ct32_value) * 0.001 : 5;
                }else
                {
                    chinhlech_ct30 = Math.Abs(ct30_value) * 0.001 < 100000 ? Math.Abs(ct30_value) * 0.001 : 100000;
                    chinhlech_ct32 = Math.Abs(ct32_value) * 0.001 < 100000 ? Math.Abs(ct32_value) * 0.001 : 100000;
                }
                // Earlier background marks on both totals are cleared first, so a total now within
                // tolerance loses its color.
                HTKKFile.RemoveValidateBackGround(SheetView1, CellId_Ct30[1], CellId_Ct30[0]);
                HTKKFile.RemoveValidateBackGround(SheetView1, CellId_Ct32[1], CellId_Ct32[0]);

                // Only magnitudes are compared, so an AW_73 of -50,000,000 passes against a BF_73
                // of 50,000,000. The message comes from E_25 outside VND and from E_26 for VND,
                // and the same holds for AW_75 below.
                if (Math.Abs(total_order) > (Math.Abs(ct30_value) + chinhlech_ct30) || Math.Abs(total_order) < (Math.Abs(ct30_value) - chinhlech_ct30))
                {
                    if (type_money != "VND")
                    {
                        HTKKFile.SetNodeBackGroundPink(SheetView1, CellId_Ct30[1], CellId_Ct30[0],strChiTiet29_30Err);
                    }else
                    {
                        HTKKFile.SetNodeBackGroundPink(SheetView1, CellId_Ct30[1], CellId_Ct30[0],strChiTiet30_32Err);
                    }
                    warningLevel = 2;
                }
                if (Math.Abs(total_order_tax) > (Math.Abs(ct32_value) + chinhlech_ct32) || Math.Abs(total_order_tax) < (Math.Abs(ct32_value) - chinhlech_ct32))
                {
                    if (type_money != "VND")
                    {
                        HTKKFile.SetNodeBackGroundPink(SheetView1, CellId_Ct32[1], CellId_Ct32[0], strChiTiet29_30Err);
                    }else
                    {
                        HTKKFile.SetNodeBackGroundPink(SheetView1, CellId_Ct32[1], CellId_Ct32[0],strChiTiet30_32Err);
                    }
                    warningLevel = 2;
                }

                // Level 2 turns the first tab pink, 1 yellow and any other value white; the final
                // level is not written back into levelWarning.
                if (warningLevel == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (warningLevel == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
               
            }
        }
        #endregion

        #region Export
        /// <summary>
        /// Rewrites the two role flags under HSoKhaiThue/CTieuTKhaiChinh/Header/CT14 so each holds
        /// the literal "true" or "false". The path is relative, so xmlNode must be the node whose
        /// child is HSoKhaiThue, such as the document itself. Exceptions are logged and thrown
        /// again.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                XmlNode Node = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/Header/CT14/donViUyQuyen");
                if (Node != null)
                {
                    // An empty flag, "0" or "false" is written as "false", and any other text as "true". If
                    // the node is missing, nothing is changed.
                    if (HTKKFormater.isNullString(Node.InnerText) || Node.InnerText =="0" || Node.InnerText.Trim().Equals("false", StringComparison.OrdinalIgnoreCase))
                    {
                        Node.InnerText = "false";
                    }
                    else
                        Node.InnerText = "true";
                }
                 Node = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/Header/CT14/daiLyThue");
                if (Node != null)
                {
                    // Same rule as for the first flag: only an exact "0" counts as false among
                    // numbers, while "false" is matched after trimming and in any case, so " 0 "
                    // or "1" becomes "true".
                    if (HTKKFormater.isNullString(Node.InnerText) || Node.InnerText == "0" || Node.InnerText.Trim().Equals("false", StringComparison.OrdinalIgnoreCase))
                    {
                        Node.InnerText = "false";
                    }
                    else
                        Node.InnerText = "true";
                }


            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); throw ex; }
        }
        #endregion
    }
}
