/*
 * Drives a VAT return workbook held in a FarPoint Spread control. It binds starting values and
 * formulas when a declaration opens, reacts to cell edits and button clicks, restores looked-up
 * names after an XML import, validates each sheet by colouring cells and tabs, and fills the
 * supplementary sheet from a previous declaration. Handlers carry a numeric suffix matching the
 * sheet index they serve. Each works on the spread and the HTKKCMCToKhaiInfo passed in, whose
 * SheetInfos list follows the same indices as Sheets. Template RowIndex/ColIndex values are
 * 1-based and are lowered by one before indexing cells, and most methods log and swallow their own
 * exceptions.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;
using System.Xml;
using System.Windows.Forms;
using System.IO;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Its fields are fixed sheet indices, cell addresses and column numbers that no method
    /// reassigns. Every method therefore reads and writes only the spread and the info objects
    /// passed to it, and one instance can serve any number of declarations.
    /// </summary>
    public class VatReturnSheetLogic
    {
        #region Bindding Data
        /// <summary>
        /// Index of the supplementary-declaration sheet, used for both winFpSpread.Sheets and
        /// ToKhaiInfo.SheetInfos, so those two lists must keep the same order.
        /// TallyAdjustedTaxPayable writes its results here, and CellChange_7 builds its
        /// late-payment formula on this sheet.
        /// </summary>
        private int sheetIdxKHBS = 7;
        /// <summary>
        /// Index of the PL_MGT appendix. It selects the sheet, its SheetInfos entry, its tab in
        /// TabStrip and its key in levelWarning. checkTKChinh and FinishImportXML both branch on
        /// whether the SheetInfos entry at this index is null.
        /// </summary>
        private int sheetIdxPL_MGT = 6;
        #endregion

        #region Variables

        // --- Ten Cac CellId
        private string cellId_maTieuMuc = "L_14"; // Tieu muc hach toan
        /// <summary>
        /// Addresses are written as column letters, an underscore and a row number, and
        /// GeneralFunctions.ArrayCellId turns them into the index pair the properties below return.
        /// B_18 is also hard-coded in FinishImportXML, so moving the checkbox means changing both
        /// places.
        /// </summary>
        private string cellId_ckbGiaHan = "B_18"; // Check box - Gia han
        private string cellId_cbbGiaHan = "D_20"; // Combo box - Gia han
        /// <summary>
        /// Only ButtonClick_0 touches this cell, setting it to null when the extension checkbox is
        /// cleared.
        /// </summary>
        private string cellId_maGiaHan = "P_20";  // Ma gia han
        /// <summary>
        /// The ct21 checkbox cell. XuLyCheckboxCt21, ConfirmAddAppendix1, ConfirmAddAppendix3 and
        /// ButtonClick_0 all read it or compare against it. Its value decides whether the in-period
        /// cells listed in XuLyCheckboxCt21 are zeroed and locked.
        /// </summary>
        private string cellId_ct21 = "I_23";
        private string cellId_ct22 = "L_24";
        /// <summary>
        /// CellChange_0 uses only the rows of these column-J cells to decide whether an edit should
        /// copy J36 into appendix 1.6. The column is tested separately against odrColJ.
        /// </summary>
        private string cellId_ct26 = "J_30";
        private string cellId_ct29 = "J_32";
        /// <summary>
        /// J33/L33 and J34/L34 each pair a base amount with its tax. CellChange_0 re-attaches a 5%
        /// formula to L33 when J33 is edited and a 10% formula to L34 when J34 is edited.
        /// checkTKChinh and checkPL_MGT_ND92 read the same four cells.
        /// </summary>
        private string cellId_ct30 = "J_33";
        private string cellId_ct31 = "L_33";
        private string cellId_ct32 = "J_34";
        private string cellId_ct33 = "L_34";
        private string cellId_ct32a = "J_35";
        /// <summary>
        /// J36 is the value CellChange_0 copies into appendix 1.6, and the cell that AutoBindData_0
        /// links from sheet 2's G14.
        /// </summary>
        private string cellId_ct34 = "J_36";
        /// <summary>
        /// L41 ends up holding the M54 formula, the value stored at static cell 20, or a plain 0.
        /// Which one depends on the declaration type and on which binding or refresh method ran
        /// last.
        /// </summary>
        private string cellId_ct39 = "L_41";
        /// <summary>
        /// Each getter calls ArrayCellId again on every access, so nothing is cached. Callers use
        /// element [1] as the 0-based row and element [0] as the 0-based column, which is why
        /// CellChange_0 subtracts one from its 1-based iRow and iCol before comparing.
        /// </summary>
        private int[] CellId_maTieuMuc { get { return GeneralFunctions.ArrayCellId(cellId_maTieuMuc); } }
        private int[] CellId_ckbGiaHan { get { return GeneralFunctions.ArrayCellId(cellId_ckbGiaHan); } }
        private int[] CellId_cbbGiaHan { get { return GeneralFunctions.ArrayCellId(cellId_cbbGiaHan); } }
        private int[] CellId_maGiaHan { get { return GeneralFunctions.ArrayCellId(cellId_maGiaHan); } }
        private int[] CellId_ct21 { get { return GeneralFunctions.ArrayCellId(cellId_ct21); } }
        private int[] CellId_ct22 { get { return GeneralFunctions.ArrayCellId(cellId_ct22); } }
        private int[] CellId_ct26 { get { return GeneralFunctions.ArrayCellId(cellId_ct26); } }
        private int[] CellId_ct29 { get { return GeneralFunctions.ArrayCellId(cellId_ct29); } }
        private int[] CellId_ct30 { get { return GeneralFunctions.ArrayCellId(cellId_ct30); } }
        private int[] CellId_ct31 { get { return GeneralFunctions.ArrayCellId(cellId_ct31); } }
        private int[] CellId_ct32 { get { return GeneralFunctions.ArrayCellId(cellId_ct32); } }
        private int[] CellId_ct33 { get { return GeneralFunctions.ArrayCellId(cellId_ct33); } }
        private int[] CellId_ct32a { get { return GeneralFunctions.ArrayCellId(cellId_ct32a); } }
        private int[] CellId_ct34 { get { return GeneralFunctions.ArrayCellId(cellId_ct34); } }
        private int[] CellId_ct39 { get { return GeneralFunctions.ArrayCellId(cellId_ct39); } }
        /// <summary>
        /// A plain A1 reference used as formula text for ct39. Refresh_1 points M54 itself at the
        /// rounded appendix 1 total, so ct39 follows that total through M54.
        /// </summary>
        private string strCellId_01_5_tong6 = "M54";

        /// <summary>
        /// These column numbers are used as 1-based: the code subtracts one before indexing Cells
        /// and compares them unchanged with the 1-based iCol that the CellChange handlers receive.
        /// XuLyCheckboxCt21 declares locals with some of these names that are already lowered by
        /// one.
        /// </summary>
        int odrColC = HTKKFile.ColumnLettersToIndex("C");
        int odrColD = HTKKFile.ColumnLettersToIndex("D");
        int odrColE = HTKKFile.ColumnLettersToIndex("E");
        int odrColF = HTKKFile.ColumnLettersToIndex("F");
        int odrColL = HTKKFile.ColumnLettersToIndex("L");
        int odrColG = HTKKFile.ColumnLettersToIndex("G");
        int odrColH = HTKKFile.ColumnLettersToIndex("H"); 
        int odrColI = HTKKFile.ColumnLettersToIndex("I");  
        int odrColJ = HTKKFile.ColumnLettersToIndex("J");  
        int odrColK = HTKKFile.ColumnLettersToIndex("K"); 
        int odrColM = HTKKFile.ColumnLettersToIndex("M");
        int odrColP = HTKKFile.ColumnLettersToIndex("P");

        #endregion

        #region Bo sung  tu dong


        /// <summary>
        /// TallyAdjustedTaxPayable
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="KHBS_LanTruoc"></param>
        /// <param name="sKHBSInfo"></param>
        public void TallyAdjustedTaxPayable(FpSpread winFpSpread, HTKKCMCSheetInfo KHBS_LanTruoc, HTKKCMCSheetInfo sKHBSInfo)
        {
            // Fills the three columns of each row (ct4, ct5, ct6) on the supplementary sheet from
            // the previous supplementary declaration and the current main form. Any failure is
            // logged and swallowed, so rows already written stay as they are.
            try
            {
                // The values of the previous declaration are found by the paths in KHBS_LanTruoc
                // but read from sheet 0, so its CellTemplate positions must match the main sheet's
                // layout. Results are written to the supplementary sheet at the positions given by
                // sKHBSInfo.
                SheetView sViewKHBSLanSau = winFpSpread.Sheets[sheetIdxKHBS];
                SheetView sViewKhaiChinh = winFpSpread.Sheets[0];

                // These are nullable so that an item missing from the previous declaration can be
                // told apart from a real zero. A null skips that item's rows entirely instead of
                // writing zeros.
                double? ct40_gtgt_kbs_truoc = null;
                double? ct40_gtgt_kbs_sau = null;
                double? ct43_tndn_kbs_truoc = null;
                double? ct43_tndn_kbs_sau = null;

                // Every static cell is scanned, and nothing is written until the loop ends, so an
                // exception while reading either item leaves all six target cells unchanged. If a
                // path appears twice, the later entry wins.
                for (int i = 0; i < KHBS_LanTruoc.StaticCells.Count; i++)
                {
                    // Only ct40 and ct43 are carried over. "truoc" is read live from the main
                    // sheet, and "sau" is parsed from the value stored in the previous
                    // declaration.
                    if (KHBS_LanTruoc.StaticCells[i].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct40")
                    {
                        // CellTemplate indices are 1-based, while Cells[] is 0-based, hence the "-
                        // 1". A non-double cell value makes the cast throw, and the whole method
                        // stops.
                        ct40_gtgt_kbs_truoc = (double)sViewKhaiChinh.Cells[KHBS_LanTruoc.StaticCells[i].CellTemplate.RowIndex - 1, KHBS_LanTruoc.StaticCells[i].CellTemplate.ColIndex - 1].Value;
                        // double.Parse uses the current culture, so the stored string must be in a
                        // form that culture accepts. An empty value throws a FormatException, and
                        // the method ends through the catch.
                        ct40_gtgt_kbs_sau = double.Parse(KHBS_LanTruoc.StaticCells[i].Value);
                    }
                    else if (KHBS_LanTruoc.StaticCells[i].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct43")
                    {
                        ct43_tndn_kbs_truoc = (double)sViewKhaiChinh.Cells[KHBS_LanTruoc.StaticCells[i].CellTemplate.RowIndex - 1, KHBS_LanTruoc.StaticCells[i].CellTemplate.ColIndex - 1].Value;
                        ct43_tndn_kbs_sau = double.Parse(KHBS_LanTruoc.StaticCells[i].Value);
                    }
                }

                // When ct40 is not found in the previous declaration, its three rows are left
                // untouched.
                if (ct40_gtgt_kbs_truoc != null)
                {
                    // The six target cells are found by exact path match. A target path absent
                    // from sKHBSInfo is simply not written, while the others still are.
                    for (int i = 0; i < sKHBSInfo.StaticCells.Count; i++)
                    {
                        if (sKHBSInfo.StaticCells[i].Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct40/ct4")
                        {
                            // ct4 takes the amount stored in the previous declaration, ct5 takes
                            // the amount now on the main sheet, and ct6 takes their difference.
                            sViewKHBSLanSau.Cells[sKHBSInfo.StaticCells[i].CellTemplate.RowIndex - 1, sKHBSInfo.StaticCells[i].CellTemplate.ColIndex - 1].Value = ct40_gtgt_kbs_sau;
                        }
                        else if (sKHBSInfo.StaticCells[i].Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct40/ct5")
                        {
                            sViewKHBSLanSau.Cells[sKHBSInfo.StaticCells[i].CellTemplate.RowIndex - 1, sKHBSInfo.StaticCells[i].CellTemplate.ColIndex - 1].Value = ct40_gtgt_kbs_truoc;
                        }
                        else if (sKHBSInfo.StaticCells[i].Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct40/ct6")
                        {
                            // The difference is current minus previous. For example, a main sheet
                            // value of 1,200,000 against a prior value of 1,000,000 writes
                            // 200,000; a lower current figure gives a negative number.
                            sViewKHBSLanSau.Cells[sKHBSInfo.StaticCells[i].CellTemplate.RowIndex - 1, sKHBSInfo.StaticCells[i].CellTemplate.ColIndex - 1].Value = ct40_gtgt_kbs_truoc - ct40_gtgt_kbs_sau;
                        }
                    }
                }

                // ct43 is handled independently of ct40, so its rows are filled whenever ct43 was
                // found, even if ct40 was not.
                if (ct43_tndn_kbs_truoc != null)
                {
                    for (int i = 0; i < sKHBSInfo.StaticCells.Count; i++)
                    {
                        if (sKHBSInfo.StaticCells[i].Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct43/ct4")
                        {
                            sViewKHBSLanSau.Cells[sKHBSInfo.StaticCells[i].CellTemplate.RowIndex - 1, sKHBSInfo.StaticCells[i].CellTemplate.ColIndex - 1].Value = ct43_tndn_kbs_sau;
                        }
                        else if (sKHBSInfo.StaticCells[i].Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct43/ct5")
                        {
                            sViewKHBSLanSau.Cells[sKHBSInfo.StaticCells[i].CellTemplate.RowIndex - 1, sKHBSInfo.StaticCells[i].CellTemplate.ColIndex - 1].Value = ct43_tndn_kbs_truoc;
                        }
                        else if (sKHBSInfo.StaticCells[i].Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct43/ct6")
                        {
                            // Both operands are non-null here, because they are assigned together
                            // in the same branch above. For example, 500,000 now against 800,000
                            // before writes -300,000.
                            sViewKHBSLanSau.Cells[sKHBSInfo.StaticCells[i].CellTemplate.RowIndex - 1, sKHBSInfo.StaticCells[i].CellTemplate.ColIndex - 1].Value = ct43_tndn_kbs_truoc - ct43_tndn_kbs_sau;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The log entry is tagged with the method name obtained by reflection, and the
                // caller gets no signal that the transfer failed.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Export xml

        /// <summary>
        /// The body is empty, so this method has no effect.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            { }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Cac ham can cu cheo

        /// <summary>
        /// The body is empty, so the result is always String.Empty.
        /// </summary>
        public string CheckPeriod(HTKKPeriodInfo PeriodInfo, XmlNode TTinChungNode)
        {
            string mst = String.Empty;
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                mst = String.Empty;
            }

            return mst;
        }

        #endregion

        #region Autobind data

        /// <summary>
        /// Order matters here. The checkbox state, the accounting sub-item and the ct39 formula are
        /// all set before the XuLyChiTieu40 lock check and the final override for type "B".
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            // Binding runs top to bottom inside one try. A failure in any step, including the
            // exceptions that XuLyCheckboxCt21, XuLyChiTieu40 and GetPreperiod_CT43Value rethrow,
            // skips every later step, while earlier steps stay applied.
            try
            {
                // Khi mở lên kiểm tra nếu check box gia hạn được check thì cho phép combobox gia hạn có thể hoạt động
                bool chkbGiaHan = false;
                // A non-bool or null checkbox value makes the cast throw. The throw is logged here
                // and chkbGiaHan stays false, so the combo box ends up locked.
                try
                {
                    chkbGiaHan = (bool)sView.Cells[CellId_ckbGiaHan[1], CellId_ckbGiaHan[0]].Value;
                }
                catch (Exception ex)
                {
                    HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                }
                // The combo box is unlocked only when the checkbox holds true. Locked takes effect
                // once the sheet is protected, and XuLyCheckboxCt21 switches protection on a few
                // steps later.
                if (chkbGiaHan == true)
                    sView.Cells[CellId_cbbGiaHan[1], CellId_cbbGiaHan[0]].Locked = false;
                else
                    sView.Cells[CellId_cbbGiaHan[1], CellId_cbbGiaHan[0]].Locked = true;


                // Cho cell tieu muc hach toan
                sView.Cells[GeneralFunctions.ArrayCellId("K_53")[1], GeneralFunctions.ArrayCellId("K_53")[0]].Value = (PeriodInfo.LoaiToKhai == "C" ? 1 : 0);
                // K53 is set just before this, to 1 for type "C" and 0 otherwise. N14 receives the
                // raw sub-item code, M14 receives its name from the catalogue, and L14 receives a
                // code chosen from it below.
                sView.Cells[GeneralFunctions.ArrayCellId("N_14")[1], GeneralFunctions.ArrayCellId("N_14")[0]].Text = PeriodInfo.TieuMucHachToanVal;
                // getTenNNKD opens the catalogue file on every call and catches nothing. A missing
                // or unreadable file therefore throws out to the outer catch, and none of the
                // later binding steps run. An unknown code leaves M14 empty.
                sView.Cells[GeneralFunctions.ArrayCellId("M_14")[1], GeneralFunctions.ArrayCellId("M_14")[0]].Text = getTenNNKD(PeriodInfo.TieuMucHachToanVal);
                // Sub-item codes "01" and "09" map to 1705, "05" and "08" map to 1704, and every
                // other code, including an empty one, maps to 1701.
                if (PeriodInfo.TieuMucHachToanVal.Equals("01") || PeriodInfo.TieuMucHachToanVal.Equals("09"))
                {
                    // Equals is ordinal and case-sensitive, so "1" does not match "01". A null
                    // TieuMucHachToanVal throws at the first Equals call.
                    sView.Cells[GeneralFunctions.ArrayCellId("L_14")[1], GeneralFunctions.ArrayCellId("L_14")[0]].Text = "1705";
                }
                else if (PeriodInfo.TieuMucHachToanVal.Equals("05") || PeriodInfo.TieuMucHachToanVal.Equals("08"))
                {
                    sView.Cells[GeneralFunctions.ArrayCellId("L_14")[1], GeneralFunctions.ArrayCellId("L_14")[0]].Text = "1704";
                }
                else
                {
                    sView.Cells[GeneralFunctions.ArrayCellId("L_14")[1], GeneralFunctions.ArrayCellId("L_14")[0]].Text = "1701";
                }

                // The ct21 step that follows works on Sheets[0] of sView.FpSpread, not on sView
                // itself, and also turns on protection for that sheet.
                bool agr = false;
                // With isBindData true, no confirmation dialog is shown; the ct21 cells are zeroed
                // and locked whenever the checkbox is set.
                XuLyCheckboxCt21(sView.FpSpread, true, ToKhaiInfo, TTinChung.mst, DicSheet);

                // These are fixed 0-based coordinates, row 23 with columns L and P. They must stay
                // aligned with the template layout.
                int c = 23;
                // c1 and c2 are the 0-based columns L and P. 0-based row 23 is row 24 in A1 terms,
                // so the "P24" formula set below makes L24 mirror the prior-period amount written
                // into P24 here.
                int c1 = odrColL - 1;
                int c2 = odrColP - 1;

                // This returns null unless the declaration type is "C" and a matching earlier data
                // file exists. A null is written as 0 below.
                double? lastQtrPay = GetPreperiod_CT43Value(PeriodInfo, ToKhaiInfo, HeaderInfo);

                // For year 2021, month 1 or quarter 1 never carries a prior-period amount; 0 is
                // forced there.
                if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) == 2021 &&
                    (ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) == 1 || ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0) == 1))
                {
                    // The forced 0 overrides whatever GetPreperiod_CT43Value returned. The lookup
                    // still runs first, so its exceptions still abort binding.
                    sView.Cells[c, c2].Value = 0;
                }
                else
                    sView.Cells[c, c2].Value = lastQtrPay ?? 0;
              

                //--Chan chinh sua truong cot chi tieu 39----
                if (ToKhaiInfo.SheetInfos[0].IsReadDataFile || PeriodInfo.LoaiToKhai == "B")
                {
                    // Loaded files and type "B" keep the stored value, because the formula is
                    // cleared. Otherwise the cell follows P24.
                    sView.Cells[c, c1].ResetFormula();
                }
                else
                {
                    // The formula is attached each time binding runs for new data that is not type
                    // "B", replacing any value typed into L24 earlier.
                    sView.Cells[c, c1].Formula = "P24";
                }
                // SheetInfos[1] must exist, because index 1 is read. A null entry skips the ct39
                // formula.
                if (ToKhaiInfo.SheetInfos[1] != null && PeriodInfo.LoaiToKhai == "C")
                {
                    // ct39 is bound to the M54 total, which Refresh_1 fills from
                    // appendix sheet 1.
                    sView.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = strCellId_01_5_tong6; //luu y phai dammg Strting foriamt, khong chinh sua Template
                }
                else if (PeriodInfo.LoaiToKhai == "B")
                {
                    // For type "B", ct39 gets the M54 formula only when sheet info 1 exists, and
                    // it is locked in both cases. The formula may be replaced again at the end of
                    // this method.
                    if (ToKhaiInfo.SheetInfos[1] != null)
                    {
                        sView.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = strCellId_01_5_tong6;
                    }
                    sView.Cells[CellId_ct39[1], CellId_ct39[0]].Locked = true;
                }

                // Bind value 
                sView.FpSpread.Sheets[2].Cells[GeneralFunctions.ArrayCellId("G_12")[1], GeneralFunctions.ArrayCellId("G_12")[0]].Formula = "'" + sView.SheetName + "'!L45";
                // These cross-sheet formulas link sheet 2 to the main sheet's L45 and J36. They
                // depend on the main sheet's current name, so renaming the sheet after this point
                // breaks them.
                sView.FpSpread.Sheets[2].Cells[GeneralFunctions.ArrayCellId("G_14")[1], GeneralFunctions.ArrayCellId("G_14")[0]].Formula = "'" + sView.SheetName + "'!J36";

                // Xu ly chi tieu 40
                XuLyChiTieu40(sView, ToKhaiInfo.SheetInfos[0], true);

                // For type "B" with appendix 1 visible, the ct39 formula set above is replaced by
                // the stored static value at index 20. If appendix 1 is hidden, the cell is only
                // locked.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    // Here the visibility of sheet 1 decides whether appendix 1 is in use; its
                    // sheet info is not consulted at this point.
                    if (sView.FpSpread.Sheets[1].Visible)
                    {
                        // double.Parse throws on an empty or non-numeric stored value. The outer
                        // catch then logs the error, and this branch is left unfinished.
                        double u39 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[20].Value);
                        // The formula is removed first, so the stored value is not overwritten on
                        // the next recalculation of M54.
                        sView.Cells[CellId_ct39[1], CellId_ct39[0]].ResetFormula();
                        sView.Cells[CellId_ct39[1], CellId_ct39[0]].Value = u39;
                    }
                    else
                    {
                        sView.Cells[CellId_ct39[1], CellId_ct39[0]].Locked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is only logged. Cells already set keep their new state, and the caller
                // is not told.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// This refreshes the derived location names for every data row on appendix 1.6. The row
        /// argument passed is the 1-based template row.
        /// </summary>
        public void AutoBindData_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Sheet info 2 and its first table describe appendix 1.6. A missing entry throws
                // and is logged, and no row is refreshed.
                HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[2].Tables[0];
                // This start row is 1-based and is passed unchanged, because
                // LayThemThongTinTinhHuyen_PL01_6 subtracts one itself when reading cells.
                int rowStartIndex = tableInfo.Location.DataLocationTemplateRowStart;

                // There is one lookup per stored row value, so grid rows beyond RowsValues.Count
                // are not refreshed. With a start of 12 and three rows, rows 12, 13 and 14 are
                // processed.
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    LayThemThongTinTinhHuyen_PL01_6(sView, rowStartIndex + i);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void AutoBindData_3(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // A null sheet info 3 throws here, and the catch logs it without refreshing any
                // row.
                HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[3].Tables[0];
                int rowStartIndex = tableInfo.Location.DataLocationTemplateRowStart;

                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    LayThemThongTinTinhHuyen_PL_01_7(sView, rowStartIndex + i);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// This handles every table on appendix 1.2. For each row it refreshes the tax-office and
        /// location lookups, then copies the child-row columns C→AR and H→AS.
        /// </summary>
        public void AutoBindData_5(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Unlike sheets 2 and 3, this sheet can hold several tables, each with its own
                // start row, so the inner loop restarts at each table's
                // DataLocationTemplateRowStart.
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[5];
                for (int k = 0; k < shInfo.Tables.Count; k++)
                {
                    HTKKCMCTableInfo tableInfo = shInfo.Tables[k];
                    int rowStartIndex = tableInfo.Location.DataLocationTemplateRowStart;

                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        // Both lookups read column AH of the same 1-based row. The first fills the
                        // tax office in AJ, and the second fills the location names in AN through
                        // AQ.
                        LayThemThongTinCQTChiCuc_PL_01_2_TD(sView, rowStartIndex + i);
                        LayThemThongTinTinhHuyen_PL_01_2_TD(sView, rowStartIndex + i);
                        // Called once per row with that row's 1-based number, whereas CellChange_5
                        // passes -1 to cover a whole table after a code change.
                        GeneralFunctions.SetLaiDongCon(sView, shInfo, k, rowStartIndex + i, HTKKFile.ColumnLettersToIndex("C"), HTKKFile.ColumnLettersToIndex("AR"), 0);
                        GeneralFunctions.SetLaiDongCon(sView, shInfo, k, rowStartIndex + i, HTKKFile.ColumnLettersToIndex("H"), HTKKFile.ColumnLettersToIndex("AS"), 0);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Import / Export XML
        /// <summary>
        /// This runs after an XML import. It restores UI-only state that the XML does not carry,
        /// such as the extension checkbox, tax-rate names and looked-up names, and pushes those
        /// cells back into the sheet info.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Sheet 0 and SheetInfos[0] must exist. The checkbox step runs first, and a
                // failure there aborts all later restoration.
                SheetView ToKhaiSheet = winFpSpread.Sheets[0];

                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[0];

                // The extension checkbox counts as checked whenever static cell 37 holds any text.
                ToKhaiSheet.Cells[GeneralFunctions.ArrayCellId("B_18")[1], GeneralFunctions.ArrayCellId("B_18")[0]].Value = !string.IsNullOrEmpty(shInfo.StaticCells[37].Value);

                // The PL_MGT sheet is optional: a null SheetInfos entry skips the tax-rate names,
                // while the sheet itself is still fetched.
                HTKKCMCSheetInfo shInfo1 = ToKhaiInfo.SheetInfos[sheetIdxPL_MGT];
                SheetView sView1 = winFpSpread.Sheets[sheetIdxPL_MGT];

                if (shInfo1 != null)
                {
                    List<HTKKCMCTableInfo> tableInfos = shInfo1.Tables;
                    // These are 0-based columns. In the loop below, colThueSuat is read and
                    // colTenLoaiHH is written, so the rate name in column E is derived from the
                    // code in column I.
                    int colStt = HTKKFile.ColumnLettersToIndex("C") - 1;
                    int colTenTSuat = HTKKFile.ColumnLettersToIndex("D") - 1;
                    int colTenLoaiHH = HTKKFile.ColumnLettersToIndex("E") - 1;
                    int colThueSuat = HTKKFile.ColumnLettersToIndex("I") - 1;

                    int rowDataStart = 0;

                    for (int i = 0; i < tableInfos.Count; i++)
                    {
                        // DataLocationTemplateRowStart is 1-based; the other loops below pass it
                        // unchanged to 1-based helpers.
                        rowDataStart = tableInfos[i].Location.DataLocationTemplateRowStart - 1;
                        HTKKCMCRowInfo rowInfo = tableInfos[i].RowsInfo;
                        List<HTKKCMCRowValue> rowValues = tableInfos[i].RowsValues;
                        for (int j = 0; j < rowValues.Count; j++)
                        {
                            string s = sView1.Cells[rowDataStart + j, colStt].Text;
                            // The rate code is read from the displayed text of column I, so it
                            // must match the catalogue's first part exactly. getTenThueSuat
                            // reloads the catalogue file for every row.
                            string ts = sView1.Cells[rowDataStart + j, colThueSuat].Text;

                            // set ten thue suat
                            sView1.Cells[rowDataStart + j, colTenLoaiHH].Text = getTenThueSuat(ts);
                        }
                    }
                }


                // Bang 1.6
                SheetView sView3 = winFpSpread.Sheets[2];
                // Tables 1.6, 1.7 and 1.2 each get the same two steps. First the looked-up names
                // on the grid are refreshed, then the row is pushed back into the sheet info so
                // that saved data carries them.
                HTKKCMCSheetInfo shInfo3 = ToKhaiInfo.SheetInfos[2];

                if (shInfo3 != null)
                {
                    HTKKCMCTableInfo tableInfo = shInfo3.Tables[0];
                    // Unlike the PL_MGT block above, the start row stays 1-based here, because
                    // both helpers called below take 1-based rows.
                    int rowStartIndex = tableInfo.Location.DataLocationTemplateRowStart;

                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        LayThemThongTinTinhHuyen_PL01_6(sView3, rowStartIndex + i);
                        // This runs after the lookup, so the values copied from the grid into
                        // tableInfo include the freshly looked-up names.
                        GeneralFunctions.UpdateFromSViewToSInfo(sView3, rowStartIndex + i, -1, tableInfo.RowsInfo, tableInfo);
                    }
                }

                // Bang 1.7
                SheetView sView4 = winFpSpread.Sheets[3];
                HTKKCMCSheetInfo shInfo4 = ToKhaiInfo.SheetInfos[3];

                if (shInfo4 != null)
                {
                    HTKKCMCTableInfo tableInfo = shInfo4.Tables[0];
                    int rowStartIndex = tableInfo.Location.DataLocationTemplateRowStart;

                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        LayThemThongTinTinhHuyen_PL_01_7(sView4, rowStartIndex + i);
                        GeneralFunctions.UpdateFromSViewToSInfo(sView4, rowStartIndex + i, -1, tableInfo.RowsInfo, tableInfo);
                    }
                }

                // Bang 1.2
                SheetView sView7 = winFpSpread.Sheets[5];
                // Sheet 5 pairs with SheetInfos[5]. Every table gets the same lookups and column
                // copies as in AutoBindData_5, plus the push into the sheet info.
                HTKKCMCSheetInfo shInfo7 = ToKhaiInfo.SheetInfos[5];

                if (shInfo7 != null)
                {
                    for (int k = 0; k < shInfo7.Tables.Count; k++)
                    {
                        HTKKCMCTableInfo tableInfo = shInfo7.Tables[k];
                        int rowStartIndex = tableInfo.Location.DataLocationTemplateRowStart;

                        for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                        {
                            LayThemThongTinCQTChiCuc_PL_01_2_TD(sView7, rowStartIndex + i);
                            LayThemThongTinTinhHuyen_PL_01_2_TD(sView7, rowStartIndex + i);
                            GeneralFunctions.SetLaiDongCon(sView7, shInfo7, k, rowStartIndex + i, HTKKFile.ColumnLettersToIndex("C"), HTKKFile.ColumnLettersToIndex("AR"), 0);
                            GeneralFunctions.SetLaiDongCon(sView7, shInfo7, k, rowStartIndex + i, HTKKFile.ColumnLettersToIndex("H"), HTKKFile.ColumnLettersToIndex("AS"), 0);
                            // This comes last for each row, so the location names, the tax office
                            // and the copied columns are all on the grid before the row is stored.
                            GeneralFunctions.UpdateFromSViewToSInfo(sView7, rowStartIndex + i, -1, tableInfo.RowsInfo, tableInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure stops the remaining tables and sheets, while those already handled
                // keep their restored values.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Catalogue items have the form "code###name###...". Items with fewer than two parts are
        /// skipped, and the first code match wins.
        /// </summary>
        private string getTenThueSuat(string maThueSuat)
        {
            string kq = "";
            // The catalogue is loaded fresh on every call with no caching, so callers that loop
            // over rows read the file once per row.
            XmlDataDocument doc = new XmlDataDocument();
            // Setting XmlResolver to null stops the document from resolving external resources
            // that the file refers to.
            doc.XmlResolver = null;
            // Re the site Catalogue values.
            using (FileStream file = new FileStream(@HTKKConfig.INTERFACE_INI + @"\" + "DM_thue_suat_01_GTGT.xml", FileMode.Open, FileAccess.Read))
                doc.Load(file);
            // GetElementsByTagName finds Item elements at any depth, in document order, and the
            // first-match rule follows that order.
            XmlNodeList nodeList = doc.GetElementsByTagName("Item");
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (XmlNode node in nodeList)
            {
                string val = node.Attributes["Value"].Value;
                // Regex.Split treats "###" literally, because # has no special meaning in a
                // pattern. "A###B###C" splits into three parts.
                string[] arr = System.Text.RegularExpressions.Regex.Split(val, "###");
                // A missing "Value" attribute throws a NullReferenceException, and this method has
                // no catch.
                if (arr.Length < 2)
                    continue;
                // String == is ordinal, so "5.0" or " 5" does not match "5".
                if (maThueSuat == arr[0])
                {
                    kq = arr[1];
                    break;
                }
            }

            return kq;
        }

        /// <summary>
        /// Each checker colours its own cells and tab, and reads its starting level from
        /// levelWarning by sheet index. The return value is always true, so callers have to rely on
        /// those colours.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo,
            Dictionary<int, int> levelWarning)
        {
            // Each check reads its own starting level from levelWarning and catches its own
            // exceptions, so one failing sheet does not stop the others. The PL_MGT check runs
            // last and can add yellow markers to L33 and L34 on sheet 0 after checkTKChinh has set
            // sheet 0's tab colour, without changing that tab.
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            checkPL1_5(winFpSpread.Sheets[1], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL1_6(winFpSpread.Sheets[2], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL1_7(winFpSpread.Sheets[3], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL1_1TD(winFpSpread.Sheets[4], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL1_2TD(winFpSpread.Sheets[5], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            // checkTKChinh checks the 5% and 10% proportions only when the PL_MGT sheet info is
            // null. This call covers the other case, but only while the PL_MGT sheet is visible.
            checkPL_MGT_ND92(winFpSpread.Sheets[sheetIdxPL_MGT], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            
            
            return true;
        }

        /// <summary>
        /// Returns true as soon as any appendix 1 row has an empty column from cell 3, and also on
        /// any error. It returns false only when every row is filled.
        /// </summary>
        public bool SetActivePrintSheet_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // The flag starts false, so a table with no rows returns false, the same result as
                // a fully filled table.
                bool hideInPrint = false;
                SheetView nSView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo nSInfo = ToKhaiInfo.SheetInfos[1];
                
                HTKKCMCTableInfo tableN = nSInfo.Tables[0];
                // The start row is lowered by one to a 0-based row, because it indexes Cells
                // directly.
                int rowStart = tableN.Location.DataLocationTemplateRowStart - 1;
                HTKKCMCRowInfo cellsInfo = tableN.RowsInfo;

                 string sogiaytkn = "";
                

                // Only the column of row-info cell 3 is inspected; empty cells in other columns do
                // not change the result.
                int htColIndex = cellsInfo.Cells[3].CellTemplate.ColIndex - 1;
                
                
                for (int i = 0; i < tableN.RowsValues.Count; i++)
                {
                    sogiaytkn = nSView.Cells[rowStart + i, htColIndex].Text;
                    

                    // The first empty cell ends the scan. For rows holding "A", "" and "B", the
                    // loop stops at the second row and returns true.
                    if (HTKKFormater.isNullString(sogiaytkn)) { hideInPrint = true; break; }
                }
                return hideInPrint;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return true;
            }
        }

        /// <summary>
        /// Levels are 0 = OK, 1 = warning (yellow) and 2 = error (pink). A warning never downgrades
        /// an error that is already recorded.
        /// </summary>
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, 
            Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                // TryGetValue leaves level at 0 when key 0 is missing, so the tab then starts from
                // OK.
                levelWarning.TryGetValue(0, out level);

                // MucDo == 2 --> error
                // MucDo == 1 --> warning
                // MucDo == 0 --> OK

                int colK = odrColK - 1;
                int colI = odrColI - 1;
                int colJ = odrColJ - 1;
                int colL = odrColL - 1;

                int cell_ct21 = 23;

                // These are fixed 0-based positions. Row 32 is A1 row 33 and row 33 is A1 row 34,
                // so t34/t36 are J33/L33 and t35/t37 are J34/L34, the same cells that the L33/L34
                // formulas in CellChange_0 use.
                int row_ct34 = 32;
                int row_ct34_col = colJ;

                int row_ct36 = 32;
                int row_ct36_col = colL;

                int row_ct35 = 33;
                int row_ct35_col = colJ;
                int row_ct37 = 33;
                int row_ct37_col = colL;

                int row_ct50 = 50;

                double t34 = Convert.ToDouble(sView.Cells[row_ct34, row_ct34_col].Value);
                double t36 = Convert.ToDouble(sView.Cells[row_ct36, row_ct36_col].Value);

                double t35 = Convert.ToDouble(sView.Cells[row_ct35, row_ct35_col].Value);
                double t37 = Convert.ToDouble(sView.Cells[row_ct37, row_ct37_col].Value);

                string te50 = sView.Cells[row_ct50, colK].Text;

                bool chkbGiaHan = false;
                try
                {
                    chkbGiaHan = (bool)sView.Cells[CellId_ckbGiaHan[1], CellId_ckbGiaHan[0]].Value;
                }
                catch (Exception ex)
                {
                    HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                }

                // This is the combo box's Text, so the displayed choice, not its stored value,
                // decides whether a reason was given.
                string text_41 = sView.Cells[CellId_cbbGiaHan[1], CellId_cbbGiaHan[0]].Text;

                // An extension with no reason chosen is a blocking error.
                if (chkbGiaHan && string.IsNullOrEmpty(text_41))
                {
                    // Pink marks a blocking error. Level is set to 2 outright, overriding any
                    // lower level read from levelWarning.
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_cbbGiaHan[1], CellId_cbbGiaHan[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_64")));
                    level = 2;
                }
                else
                    HTKKFile.RemoveValidate(sView, CellId_cbbGiaHan[1], CellId_cbbGiaHan[0], false);

                // Only the null test matters here. When the PL_MGT appendix exists,
                // checkPL_MGT_ND92 compares L33 and L34 against its own totals instead of this
                // proportion.
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[sheetIdxPL_MGT];
                // The rate-proportion checks run only when the sheet info at the PL_MGT index is
                // null; checkPL_MGT_ND92 handles the other case.
                if (sInfo == null)
                {

                    // So lieu dong thue
                    double err36 = Math.Abs(t34) * 0.0001 < 100000 ? Math.Abs(t34) * 0.0001 : 100000;
                    // The allowed error is 0.01% of the base, capped at 100,000 once the base
                    // reaches 1,000,000,000. For example, t34 = 2,000,000 gives err36 = 200, so
                    // t36 must lie between 99,800 and 100,200. The comparisons use absolute
                    // values, so signs are ignored.
                    if (Math.Abs(t36) > Math.Abs(t34) * 0.05 + err36 || Math.Abs(t36) < Math.Abs(t34) * 0.05 - err36)
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView, row_ct36, row_ct36_col, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")));
                        if (level == 0) level = 1;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, row_ct36, row_ct36_col, false);

                    // The same rule applies at 10%. For example, t35 = 3,000,000 gives a tolerance
                    // of 300, so t37 must lie between 299,700 and 300,300.
                    double err37 = Math.Abs(t35) * 0.0001 < 100000 ? Math.Abs(t35) * 0.0001 : 100000;
                    if (Math.Abs(t37) > Math.Abs(t35) * 0.1 + err37 || Math.Abs(t37) < Math.Abs(t35) * 0.1 - err37)
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView, row_ct37, row_ct37_col, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16")));
                        if (level == 0) level = 1;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, row_ct37, row_ct37_col, false);
                }
                // The tab colour reflects the highest level reached, including the level passed in
                // through levelWarning.
                if (level == 2)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                // An exception also skips the tab colour update, so the colour from the previous
                // run stays.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Validates appendix 1 rows. Rows that HaveToValidateRow treats as empty have their
        /// markers cleared instead of being flagged.
        /// </summary>
        private void checkPL1_5(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                // Key 1 matches the sheet index whose tab this check colours.
                levelWarning.TryGetValue(1, out level);

                // MucDo == 2 --> error
                // MucDo == 1 --> warning
                // MucDo == 0 --> OK

                if (!sView.FpSpread.Sheets[1].Visible) return;

                // This point is reached only when sheet 1 is visible. A hidden sheet returns
                // earlier, leaving its markers and tab colour as they were.
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tableInfo = shInfo.Tables[0];
                int rowStartIndex = tableInfo.Location.DataLocationTemplateRowStart - 1;
                HTKKCMCRowInfo cellsInfo = tableInfo.RowsInfo;
                // Columns come from the template's row-info cells and are lowered by one to
                // 0-based, so moving template columns needs no change here as long as the cell
                // order stays.
                int colSTT = cellsInfo.Cells[0].CellTemplate.ColIndex - 1;
                // The eight columns come from row-info cells 0–7 in template order. The rowValues
                // slots below must keep the same order.
                int colNgay = cellsInfo.Cells[1].CellTemplate.ColIndex - 1;;
                int colTenHH = cellsInfo.Cells[2].CellTemplate.ColIndex - 1;
                int colSoHD = cellsInfo.Cells[3].CellTemplate.ColIndex - 1;
                int colG = cellsInfo.Cells[4].CellTemplate.ColIndex - 1;
                int colGiaTri = cellsInfo.Cells[5].CellTemplate.ColIndex - 1;
                int colThueSuat = cellsInfo.Cells[6].CellTemplate.ColIndex - 1;
                int colTienThue = cellsInfo.Cells[7].CellTemplate.ColIndex - 1;

                // The array is reused for every row, and all eight slots are overwritten on each
                // iteration, so no value carries over from the previous row.
                string[] rowValues = new string[8];
                

                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    rowValues[0] = sView.Cells[rowStartIndex + i, colSTT].Text;
                    rowValues[1] = sView.Cells[rowStartIndex + i, colNgay].Text;
                    rowValues[2] = sView.Cells[rowStartIndex + i, colTenHH].Text;
                    rowValues[3] = sView.Cells[rowStartIndex + i, colSoHD].Text;
                    rowValues[4] = sView.Cells[rowStartIndex + i, colG].Text;
                    rowValues[5] = sView.Cells[rowStartIndex + i, colGiaTri].Text;
                    rowValues[6] = sView.Cells[rowStartIndex + i, colThueSuat].Text;
                    rowValues[7] = sView.Cells[rowStartIndex + i, colTienThue].Text;
                    // HaveToValidateRow decides from the row-info cells and these texts whether
                    // the row counts as entered. Only then are the required-field rules applied.
                    bool hasData = GeneralFunctions.HaveToValidateRow(cellsInfo, rowValues);                        
                    

                    if (!hasData)
                    {
                        // The value column and the tax-amount column are neither flagged nor
                        // cleared by this method.
                        HTKKFile.RemoveValidate(sView, rowStartIndex + i, colSTT, false);
                        HTKKFile.RemoveValidate(sView, rowStartIndex + i, colNgay, false);
                        HTKKFile.RemoveValidate(sView, rowStartIndex + i, colTenHH, false);
                        HTKKFile.RemoveValidate(sView, rowStartIndex + i, colSoHD, false);
                        HTKKFile.RemoveValidate(sView, rowStartIndex + i, colG, false);
                        HTKKFile.RemoveValidate(sView, rowStartIndex + i, colThueSuat, false);
                    }
                    else
                    {
                        // isNullString is used for the sequence number and the name, while the
                        // invoice number and column G are tested with IsNullOrEmpty on the live
                        // cell text.
                        if (HTKKFormater.isNullString(rowValues[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStartIndex + i, colSTT, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")));
                            level = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, rowStartIndex + i, colSTT, false);
                        }

                        if (HTKKFormater.isNullString(rowValues[2]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStartIndex + i, colTenHH, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")));
                            level = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, rowStartIndex + i, colTenHH, false);
                        }

                        if (string.IsNullOrEmpty(sView.Cells[rowStartIndex + i, colSoHD].Text))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStartIndex + i, colSoHD, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")));
                            level = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, rowStartIndex + i, colSoHD, false);

                        if (string.IsNullOrEmpty(sView.Cells[rowStartIndex + i, colG].Text))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStartIndex + i, colG, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")));
                            level = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, rowStartIndex + i, colG, false);

                        // Value is read rather than Text, so display formatting does not matter. A
                        // null value converts to 0 and is flagged, while a non-numeric string
                        // throws and the catch ends the whole check.
                        double tsuat = Convert.ToDouble(sView.Cells[rowStartIndex + i, colThueSuat].Value);
                        // A tax rate of zero or less, including a blank rate read as 0, is an
                        // error.
                        if (tsuat > 0)
                        {
                            HTKKFile.RemoveValidate(sView, rowStartIndex + i, colThueSuat, false);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStartIndex + i, colThueSuat, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")));
                            level = 2;
                        }

                        string strnay = sView.Cells[rowStartIndex + i, colNgay].Text;
                        if (!string.IsNullOrEmpty(strnay))
                        {
                            bool agr = false;
                            // agr reports whether the text parsed as a date. An unparsable date is
                            // flagged with message "0071" rather than a cell-based message.
                            DateTime ngay = HTKKFormater.ConvertToDateTime(strnay, out agr);
                            if (!agr)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStartIndex + i, colNgay, HTKKFile.GetMessage("0071"));
                                level = 2;
                            }
                            else
                            {
                                // A date later than today is rejected; today itself is accepted.
                                if (ngay > DateTime.Now.Date)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStartIndex + i, colNgay, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_55")));
                                    level = 2;
                                }
                                else
                                    HTKKFile.RemoveValidate(sView, rowStartIndex + i, colNgay, false);
                            }
                        }
                        else
                        {
                            // An empty date in a filled row is a required-field error, with the
                            // same message as the other required columns.
                            HTKKFile.SetNodeBackGroundPink(sView, rowStartIndex + i, colNgay, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")));
                            level = 2;
                        }

                    }
                }

                // Tab 1 gets the highest level reached, including the level passed in. This method
                // sets only level 2, so a level of 1 can only come from levelWarning.
                if (level == 2)
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Validates appendix 1.6 rows. It then checks that the totals are zero when the main-sheet
        /// value in L45 is exactly "0".
        /// </summary>
        private void checkPL1_6(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                // Key 2 matches sheet index 2, and a hidden sheet 2 returns before anything
                // changes.
                levelWarning.TryGetValue(2, out level);

                // MucDo == 2 --> error
                // MucDo == 1 --> warning
                // MucDo == 0 --> OK

                if (!sView.FpSpread.Sheets[2].Visible) return;

                // Rows start from the 1-based template start lowered by one. Column positions come
                // from the odrCol fields, not from row-info cells as in checkPL1_5.
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[2];
                HTKKCMCTableInfo tableInfo = shInfo.Tables[0];
                int rowStartIndex = tableInfo.Location.DataLocationTemplateRowStart - 1;

                // Slot order is C, D, E, F, L, G, H, I, J, K, M, with column L placed ahead of G.
                string[] rowValues = new string[11];

                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    rowValues[0] = sView.Cells[rowStartIndex + i, odrColC - 1].Text;
                    rowValues[1] = sView.Cells[rowStartIndex + i, odrColD - 1].Text;
                    rowValues[2] = sView.Cells[rowStartIndex + i, odrColE - 1].Text;
                    rowValues[3] = sView.Cells[rowStartIndex + i, odrColF - 1].Text;
                    rowValues[4] = sView.Cells[rowStartIndex + i, odrColL - 1].Text;
                    rowValues[5] = sView.Cells[rowStartIndex + i, odrColG - 1].Text;
                    rowValues[6] = sView.Cells[rowStartIndex + i, odrColH - 1].Text;
                    rowValues[7] = sView.Cells[rowStartIndex + i, odrColI - 1].Text;
                    rowValues[8] = sView.Cells[rowStartIndex + i, odrColJ - 1].Text;
                    rowValues[9] = sView.Cells[rowStartIndex + i, odrColK - 1].Text;
                    rowValues[10] = sView.Cells[rowStartIndex + i, odrColM - 1].Text;
                    bool hasData = GeneralFunctions.HaveToValidateRow(tableInfo.RowsInfo, rowValues);
                    
                    if (!hasData)
                    {
                        // Only columns C and D are cleared for empty rows; any markers on E and F
                        // stay until the row has data again.
                        HTKKFile.RemoveValidate(sView, rowStartIndex + i, odrColC - 1, false);
                        HTKKFile.RemoveValidate(sView, rowStartIndex + i, odrColD - 1, false);
                    }
                    else
                    {
                        // Kiem tra chi tieu 27
                        if (string.IsNullOrEmpty(rowValues[0]))
                        {
                            // Column C is required in every filled row, and columns E and F below
                            // follow the same rule with message E_57.
                            HTKKFile.SetNodeBackGroundPink(sView, rowStartIndex + i, odrColC - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")));
                            level = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, rowStartIndex + i, odrColC - 1, false);

                        // Kiem tra chi tieu 28
                        if (!string.IsNullOrEmpty(rowValues[1]))
                        {
                            // The tax code is optional, but a value that is present must pass
                            // CheckMaSoThue.
                            if (!ValidateBase.CheckMaSoThue(rowValues[1]))
                            {
                                // A tax code that fails ValidateBase.CheckMaSoThue is flagged with
                                // E_82. An empty code only clears the marker, because the field is
                                // optional.
                                HTKKFile.SetNodeBackGroundPink(sView, rowStartIndex + i, odrColD - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_82")));
                                level = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, rowStartIndex + i, odrColD - 1, false);
                            }
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, rowStartIndex + i, odrColD - 1, false);
                        }

                        // Kiem tra chi tieu 29
                        if (string.IsNullOrEmpty(rowValues[2]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStartIndex + i, odrColE - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")));
                            level = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, rowStartIndex + i, odrColE - 1, false);

                        //Kiem tra chi tieu 30
                        if (string.IsNullOrEmpty(rowValues[3]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStartIndex + i, odrColF - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")));
                            level = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, rowStartIndex + i, odrColF - 1, false);
                    }
                }

                // Main-sheet L45 is read here as displayed text. checkPL1_7 and checkPL1_2TD read
                // the same cell as a number, so a formatted zero can trigger those checks but not
                // this one.
                string text_38 = sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_45")[1], GeneralFunctions.ArrayCellId("L_45")[0]].Text;
                // Find returns null when a path is absent. The .Value reads below then throw,
                // which ends the check in the catch without updating the tab.
                HTKKCMCCellInfo cellInfo_27 = shInfo.StaticCells.Find(cell => cell.Path.Equals("PL01_6_GTGT/PBoGTGTKhongHTKT/ct16"));
                HTKKCMCCellInfo cellInfo_29 = shInfo.StaticCells.Find(cell => cell.Path.Equals("PL01_6_GTGT/PBoGTGTKhongHTKT/ct18"));

                // This compares the displayed text with "0", so a formatted zero such as "0.00"
                // does not trigger the check.
                if (text_38 == "0")
                {
                    // The stored ct16 string is compared with "0" literally, so an empty value
                    // counts as non-zero. ct18 below goes through ToIntOrDefault with 0 as the
                    // fallback.
                    if (cellInfo_27.Value != "0")
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellInfo_27.CellTemplate.RowIndex - 1, cellInfo_27.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_96")));
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, cellInfo_27.CellTemplate.RowIndex - 1, cellInfo_27.CellTemplate.ColIndex - 1, true);
                    }

                    if (ConvertHelpers.ToIntOrDefault(cellInfo_29.Value, 0) != 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellInfo_29.CellTemplate.RowIndex - 1, cellInfo_29.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_97")));
                        level = 2;
                    }
                    else if (sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[GeneralFunctions.ArrayCellId("B_47")[1], GeneralFunctions.ArrayCellId("B_47")[0]].Text == "1")
                    {
                        // ct18's marker is cleared only when B47 on the last sheet reads "1";
                        // otherwise a marker set by an earlier run stays.
                        HTKKFile.RemoveValidate(sView, cellInfo_29.CellTemplate.RowIndex - 1, cellInfo_29.CellTemplate.ColIndex - 1, true);
                    }
                }
                else
                {
                    // When L45 is anything other than "0", ct16's marker is always cleared, and
                    // ct18's marker only under the same B47 condition.
                    HTKKFile.RemoveValidate(sView, cellInfo_27.CellTemplate.RowIndex - 1, cellInfo_27.CellTemplate.ColIndex - 1, true);

                    if (sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[GeneralFunctions.ArrayCellId("B_47")[1], GeneralFunctions.ArrayCellId("B_47")[0]].Text == "1")
                    {
                        HTKKFile.RemoveValidate(sView, cellInfo_29.CellTemplate.RowIndex - 1, cellInfo_29.CellTemplate.ColIndex - 1, true);
                    }
                }

                if (level == 2)
                    sView.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

       

        /// <summary>
        /// Validates appendix 1.7 rows. Cell 6 is always filled with its template default, so that
        /// column never by itself makes a row count as filled.
        /// </summary>
        private void checkPL1_7(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                // Key 3 matches sheet index 3, and a hidden sheet 3 returns before anything
                // changes.
                levelWarning.TryGetValue(3, out level);
                if (!sView.FpSpread.Sheets[3].Visible) return;

                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[3];
                HTKKCMCTableInfo tableInfo = shInfo.Tables[0];
                int rowStartIndex = tableInfo.Location.DataLocationTemplateRowStart - 1;

                // Slot order is C, D, E, F, I, G, the template default, then J.
                string[] rowValues = new string[8];
                // The default of row-info cell 6 is fetched once and reused for every row.
                string defaultValue = tableInfo.RowsInfo.Cells[6].DefaultValue;


                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {

                    rowValues[0] = sView.Cells[rowStartIndex + i, odrColC - 1].Text;
                    rowValues[1] = sView.Cells[rowStartIndex + i, odrColD - 1].Text;
                    rowValues[2] = sView.Cells[rowStartIndex + i, odrColE - 1].Text;
                    rowValues[3] = sView.Cells[rowStartIndex + i, odrColF - 1].Text;
                    rowValues[4] = sView.Cells[rowStartIndex + i, odrColI - 1].Text;
                    // cot so luong co the co so thap phan nen lay Value thay cho Text
                    rowValues[5] = Convert.ToString(sView.Cells[rowStartIndex + i, odrColG - 1].Value);
                    rowValues[6] = defaultValue;
                    rowValues[7] = sView.Cells[rowStartIndex + i, odrColJ - 1].Text;

                    bool hasData = GeneralFunctions.HaveToValidateRow(tableInfo.RowsInfo, rowValues);
                   

                    if (!hasData)
                    {
                        // For an empty row only the column C marker is cleared, and this check
                        // never flags any column other than C in a row.
                        HTKKFile.RemoveValidate(sView, rowStartIndex + i, odrColC - 1, false);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(rowValues[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStartIndex + i, odrColC - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")));
                            level = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, rowStartIndex + i, odrColC - 1, false);
                    }
                }

                // L45 goes through ToIntOrDefault with 0 as the fallback, and the integer result
                // decides whether the appendix total must be zero.
                int text_38 = ConvertHelpers.ToIntOrDefault(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_45")[1], GeneralFunctions.ArrayCellId("L_45")[0]].Value, 0);
                // As in checkPL1_6, a missing tongCong path leaves cellInfo_31 null, and the Value
                // read below throws into the catch.
                HTKKCMCCellInfo cellInfo_31 = shInfo.StaticCells.Find(cell => cell.Path.Equals("PL01_7_GTGT/tongCong"));

                // This compares the numeric value of L45, not its text as in checkPL1_6, so any
                // value that converts to 0 triggers the check.
                if (text_38 == 0)
                {
                    if (ConvertHelpers.ToIntOrDefault(cellInfo_31.Value, 0) != 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellInfo_31.CellTemplate.RowIndex - 1, cellInfo_31.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_98")));
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, cellInfo_31.CellTemplate.RowIndex - 1, cellInfo_31.CellTemplate.ColIndex - 1, true);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, cellInfo_31.CellTemplate.RowIndex - 1, cellInfo_31.CellTemplate.ColIndex - 1, true);
                }

                if (level == 2)
                    sView.FpSpread.TabStrip[3].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[3].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[3].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// Unlike the other checks, every row is validated without an emptiness test, and the
        /// markers are cleared before each row is re-flagged.
        /// </summary>
        private void checkPL_MGT_ND92(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                // The key is sheetIdxPL_MGT, the same index used for the sheet and its tab.
                levelWarning.TryGetValue(sheetIdxPL_MGT, out level);

                // MucDo == 2 --> error
                // MucDo == 1 --> warning
                // MucDo == 0 --> OK

                // Neu ko hien thi thi out
                if (!sView.FpSpread.Sheets[sheetIdxPL_MGT].Visible) return;

                // Only the first table is checked. The sheet info is assumed non-null once the
                // sheet is visible, and a null entry throws into the catch.
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[sheetIdxPL_MGT];
                HTKKCMCTableInfo tableInfo = shInfo.Tables[0];
                int rowStartIndex = tableInfo.Location.DataLocationTemplateRowStart - 1;

                // Slots 0 to 6 come from columns C to I. D, F and G are read as values converted
                // to strings, and the rest as displayed text.
                string[] rowValues = new string[7];

                double tongDS5 = 0;
                double tongDS10 = 0;

                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    rowValues[0] = sView.Cells[rowStartIndex + i, odrColC - 1].Text;
                    rowValues[1] = Convert.ToString(sView.Cells[rowStartIndex + i, odrColD - 1].Value);
                    rowValues[2] = sView.Cells[rowStartIndex + i, odrColE - 1].Text;
                    rowValues[3] = Convert.ToString(sView.Cells[rowStartIndex + i, odrColF - 1].Value);
                    rowValues[4] = Convert.ToString(sView.Cells[rowStartIndex + i, odrColG - 1].Value);
                    rowValues[5] = sView.Cells[rowStartIndex + i, odrColH - 1].Text;
                    rowValues[6] = sView.Cells[rowStartIndex + i, odrColI - 1].Text;

                    // Markers on C, D and E are cleared first, so a cell corrected since the last
                    // run loses its colour; errors found below mark it again.
                    HTKKFile.RemoveValidate(sView, rowStartIndex + i, odrColC - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStartIndex + i, odrColD - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStartIndex + i, odrColE - 1, false);
                    
                    // The match is on displayed text, so "5%" or "5.0" is counted in neither
                    // total.
                    if (rowValues[6] == "5")
                    {
                        tongDS5 += ConvertHelpers.ConvertToDouble(rowValues[4]);
                    }
                    if (rowValues[6] == "10")
                    {
                        tongDS10 += ConvertHelpers.ConvertToDouble(rowValues[4]);
                    }                    
                    
                    // Kiem tra so hoa don     
                    if (string.IsNullOrEmpty(rowValues[0]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStartIndex + i, odrColC - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")));
                        level = 2;
                    }
                    // Kiem tra ngay hoa don
                    if (ConvertHelpers.ConvertToDouble(rowValues[1]) == 0)
                    {
                        // A date value that ConvertToDouble turns into 0 is treated as missing and
                        // flagged.
                        HTKKFile.SetNodeBackGroundPink(sView, rowStartIndex + i, odrColD - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")));
                        level = 2;                        
                    }
                    // Kiem tra ten hang hoa                    
                    if (string.IsNullOrEmpty(rowValues[2]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStartIndex + i, odrColE - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")));
                        level = 2;
                    }


                }

                // These four main-sheet cells are addressed by A1 name here, while checkTKChinh
                // reaches the same J33, L33, J34 and L34 through fixed 0-based indices.
                double dsChiuThue5 = ConvertHelpers.ConvertToDouble(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_33")[1], GeneralFunctions.ArrayCellId("L_33")[0]].Value);
                double dsChiuThue10 = ConvertHelpers.ConvertToDouble(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_34")[1], GeneralFunctions.ArrayCellId("L_34")[0]].Value);
                double thueDR5 = ConvertHelpers.ConvertToDouble(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("J_33")[1], GeneralFunctions.ArrayCellId("J_33")[0]].Value);
                double thueDR10 = ConvertHelpers.ConvertToDouble(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("J_34")[1], GeneralFunctions.ArrayCellId("J_34")[0]].Value);
                string TK_29 = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[14, HTKKFile.ColumnLettersToIndex("B") - 1].Text;
                string TK_30 = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[15, HTKKFile.ColumnLettersToIndex("B") - 1].Text;

                // This is an exact floating-point comparison. For example, J33 = 1,000,000 and a
                // column G total of 20,000 need L33 to be exactly 30,000.
                if (dsChiuThue5 == (thueDR5 * 0.05 - tongDS5))
                {
                    // A match clears L33's marker on sheet 0. Only the mismatch branch looks at
                    // the cell's existing colour.
                    HTKKFile.RemoveValidate(sView.FpSpread.Sheets[0], GeneralFunctions.ArrayCellId("L_33")[1], GeneralFunctions.ArrayCellId("L_33")[0], false);
                }
                else
                {
                    // A cell already marked pink by another check keeps its pink colour; the
                    // yellow warning is added only to cells that are not pink.
                    if (sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_33")[1], GeneralFunctions.ArrayCellId("L_33")[0]].BackColor != System.Drawing.Color.Pink)
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView.FpSpread.Sheets[0], GeneralFunctions.ArrayCellId("L_33")[1], GeneralFunctions.ArrayCellId("L_33")[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_103")));
                    }
                }

                // The same rule applies at 10%. For example, J34 = 2,000,000 and a column G total
                // of 50,000 for "10" rows need L34 to be exactly 150,000.
                if (dsChiuThue10 == (thueDR10 * 0.1 - tongDS10))
                {
                    HTKKFile.RemoveValidate(sView.FpSpread.Sheets[0], GeneralFunctions.ArrayCellId("L_34")[1], GeneralFunctions.ArrayCellId("L_34")[0], false);
                }
                else
                {
                    if (sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_34")[1], GeneralFunctions.ArrayCellId("L_34")[0]].BackColor != System.Drawing.Color.Pink)
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView.FpSpread.Sheets[0], GeneralFunctions.ArrayCellId("L_34")[1], GeneralFunctions.ArrayCellId("L_34")[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_104")));
                    }
                }

                // Only this appendix's tab is coloured. The yellow warnings placed on sheet 0 do
                // not change sheet 0's tab, and this method never sets level 1 itself.
                if (level == 2)
                    sView.FpSpread.TabStrip[sheetIdxPL_MGT].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[sheetIdxPL_MGT].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[sheetIdxPL_MGT].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Validates appendix 1.1 rows. The column read from row-info cell 1 is checked as a tax
        /// code, despite the colNgayXuat name.
        /// </summary>
        private void checkPL1_1TD(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                // Key 4 matches sheet index 4, and a hidden sheet 4 returns before anything
                // changes.
                levelWarning.TryGetValue(4, out level);
                if (!sView.FpSpread.Sheets[4].Visible) return;

                // MucDo == 2 --> error
                // MucDo == 1 --> warning
                // MucDo == 0 --> OK

                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[4];
                HTKKCMCTableInfo tableInfo = shInfo.Tables[0];
                int rowStartIndex = tableInfo.Location.DataLocationTemplateRowStart - 1;

                // Positions come from row-info cells 1 and 4, lowered to 0-based.
                int colNgayXuat = tableInfo.RowsInfo.Cells[1].CellTemplate.ColIndex - 1;
                int colSoCttu = tableInfo.RowsInfo.Cells[4].CellTemplate.ColIndex - 1;
                int validCount = 0;

                // The slots hold C, the column of row-info cell 1, F, H and the template default
                // of row-info cell 4.
                string[] rowValues = new string[5];
                // The default is fetched once and reused for every row, so slot 4 never reflects
                // what the user typed.
                string defaultValue_txr5 = tableInfo.RowsInfo.Cells[4].DefaultValue;

                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    rowValues[0] = sView.Cells[rowStartIndex + i, odrColC - 1].Text;
                    rowValues[1] = sView.Cells[rowStartIndex + i, colNgayXuat].Text;
                    rowValues[2] = sView.Cells[rowStartIndex + i, odrColF - 1].Text;
                    rowValues[3] = sView.Cells[rowStartIndex + i, odrColH - 1].Text;
                    rowValues[4] = defaultValue_txr5;

                    bool hasData = GeneralFunctions.HaveToValidateRow(tableInfo.RowsInfo, rowValues);
                   

                    if (!hasData)
                    {
                        // An empty row has its markers cleared only on C and on the tax-code
                        // column.
                        HTKKFile.RemoveValidate(sView, rowStartIndex + i, odrColC - 1, false);
                        HTKKFile.RemoveValidate(sView, rowStartIndex + i, colNgayXuat, false);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(rowValues[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStartIndex + i, odrColC - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")));
                            level = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, rowStartIndex + i, odrColC - 1, false);

                        if (!string.IsNullOrEmpty(rowValues[1]))
                        {
                            if (!ValidateBase.CheckMaSoThue(rowValues[1]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStartIndex + i, colNgayXuat, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_82")));
                                level = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, rowStartIndex + i, colNgayXuat, false);
                            }
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, rowStartIndex + i, colNgayXuat, false);
                        }
                        // validCount is counted here but not read anywhere.
                        validCount++;
                    }
                }

                if (level == 2)
                    sView.FpSpread.TabStrip[4].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[4].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[4].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Each table on appendix 1.2 is one header with its child rows. The header is required
        /// when its own data or any visible filled row says so.
        /// </summary>
        public void checkPL1_2TD(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                // Key 5 matches sheet index 5, and a hidden sheet 5 returns before any marker or
                // tab changes.
                levelWarning.TryGetValue(5, out level);
                if (!sView.FpSpread.Sheets[5].Visible) return;

                // MucDo == 2 --> error
                // MucDo == 1 --> warning
                // MucDo == 0 --> OK

                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[5];

                List<HTKKCMCTableInfo> tables = shInfo.Tables;
                // L45 as an integer decides two things: whether a zero allocation in a row or
                // header is an error, and whether the grand total must be zero.
                int text_38 = ConvertHelpers.ToIntOrDefault(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_45")[1], GeneralFunctions.ArrayCellId("L_45")[0]].Value, 0);
                // A missing tongCong entry leaves cellInfo null, so the total check after the loop
                // throws into the catch.
                HTKKCMCCellInfo cellInfo = shInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_2_TD_GTGT/tongCong"));

                if (tables.Count > 0)
                {
                    // The header template and its default values are taken from the first table
                    // and used for every table, so all tables are assumed to share one header
                    // layout.
                    HTKKCMCStaticOfTable tableHeader = tables[0].Header;
                    
                    // Slots 0, 3, 6 and 7 stay at template defaults so that they never count as
                    // entered data; slots 1, 2, 4 and 5 are reloaded for each table.
                    var headerData = new string[8];
                    String stt = tables[0].Header.StaticCells[0].DefaultValue;
                    String ptTK = tables[0].Header.StaticCells[3].DefaultValue;
                    String pbto = tables[0].Header.StaticCells[6].DefaultValue;
                    String pbgv = tables[0].Header.StaticCells[7].DefaultValue;

                    headerData[0] = stt;
                    headerData[3] = ptTK;
                    headerData[6] = pbto;
                    headerData[7] = pbgv;

                    var rowData = new String[8];
                    // Row slots 0 and 7 keep template defaults, while slots 1 to 6 are refilled
                    // from each row.
                    String tsuat = tables[0].RowsInfo.Cells[0].DefaultValue;
                    String ttsua = tables[0].RowsInfo.Cells[6].DefaultValue;
                    String dssua = tables[0].RowsInfo.Cells[7].DefaultValue;

                    rowData[0] = tsuat;
                    rowData[6] = ttsua;
                    rowData[7] = dssua;

                    HTKKCMCStaticOfTable header = new HTKKCMCStaticOfTable();
                    HTKKCMCRowInfo rInfo = new HTKKCMCRowInfo();
                    int rowStart = 0;
                    for (int i = 0; i < tables.Count; i++)
                    {
                        header = tables[i].Header;
                        rInfo = tables[i].RowsInfo;
                        // Rows of table i start at its own 0-based start row, while the header
                        // cells come from that table's header template positions.
                        rowStart = tables[i].Location.DataLocationTemplateRowStart - 1;
                        // Header slots 1, 2, 4 and 5 are re-read for each table from the positions
                        // in that table's header template.
                        headerData[1] = ConvertHelpers.ConvertToString(sView.Cells[header.StaticCells[1].CellTemplate.RowIndex - 1, header.StaticCells[1].CellTemplate.ColIndex - 1].Value);
                        headerData[2] = ConvertHelpers.ConvertToString(sView.Cells[header.StaticCells[2].CellTemplate.RowIndex - 1, header.StaticCells[2].CellTemplate.ColIndex - 1].Value);
                        headerData[4] = ConvertHelpers.ConvertToString(sView.Cells[header.StaticCells[4].CellTemplate.RowIndex - 1, header.StaticCells[4].CellTemplate.ColIndex - 1].Value);
                        headerData[5] = ConvertHelpers.ConvertToString(sView.Cells[header.StaticCells[5].CellTemplate.RowIndex - 1, header.StaticCells[5].CellTemplate.ColIndex - 1].Value);

                        // True when the header's own cells count as entered. Filled child rows can
                        // also make the header required, through NotMandatoryTableHeader below.
                        bool mandatoryTableHeader = GeneralFunctions.HaveToValidateHeaderRow(tableHeader, headerData);

                        bool NotMandatoryTableHeader = false;
                        // round adds up the slot 4 values only from rows that reach the checks
                        // below, meaning filled visible rows, or every row when the header itself
                        // is filled.
                        double round = 0;
                        for (int k = 0; k < tables[i].RowsValues.Count; k++)
                        {
                            rowData[1] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + k, rInfo.Cells[1].CellTemplate.ColIndex - 1].Value);
                            rowData[2] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + k, rInfo.Cells[2].CellTemplate.ColIndex - 1].Value);
                            rowData[3] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + k, rInfo.Cells[3].CellTemplate.ColIndex - 1].Value);
                            rowData[4] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + k, rInfo.Cells[4].CellTemplate.ColIndex - 1].Value);
                            rowData[5] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + k, rInfo.Cells[5].CellTemplate.ColIndex - 1].Value);
                            rowData[6] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + k, rInfo.Cells[6].CellTemplate.ColIndex - 1].Value);

                            // Rows in hidden grid rows never make the header required.
                            bool ngayCQTKhongCT = sView.Cells[rowStart + k, rInfo.Cells[1].CellTemplate.ColIndex - 1].Row.Visible;
                            // A filled row counts only when its grid row is visible. A filled
                            // hidden row falls into one of the clearing branches instead.
                            if (GeneralFunctions.HaveToValidateRow(rInfo, rowData) && ngayCQTKhongCT)
                            {
                                NotMandatoryTableHeader = true;
                            }
                            else if (mandatoryTableHeader)
                            {
                                // With a filled header, an empty or hidden row has its markers
                                // cleared but still goes through the checks below. Its empty
                                // description is therefore flagged, and its percentage is added to
                                // round.
                                HTKKFile.RemoveValidate(sView, rowStart + k, rInfo.Cells[1].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, rowStart + k, rInfo.Cells[2].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, rowStart + k, rInfo.Cells[3].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, rowStart + k, rInfo.Cells[4].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidateBackGround(sView, rowStart + k, rInfo.Cells[5].CellTemplate.ColIndex - 1);
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, rowStart + k, rInfo.Cells[1].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, rowStart + k, rInfo.Cells[2].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, rowStart + k, rInfo.Cells[3].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, rowStart + k, rInfo.Cells[4].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidateBackGround(sView, rowStart + k, rInfo.Cells[5].CellTemplate.ColIndex - 1);

                                // When neither the row nor the header has data, the row's markers
                                // are cleared and no further checks are made on it.
                                continue;
                            }

                            // Ma so thue
                            if (!string.IsNullOrEmpty(rowData[2]))
                            {
                                // A tax code is optional in a row, but one that fails
                                // CheckMaSoThue is flagged with E_82.
                                if (!ValidateBase.CheckMaSoThue(rowData[2]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + k, rInfo.Cells[2].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_82")));
                                    level = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, rowStart + k, rInfo.Cells[2].CellTemplate.ColIndex - 1, false);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, rowStart + k, rInfo.Cells[2].CellTemplate.ColIndex - 1, false);
                            }

                            // Bat buoc phan mo ta
                            if (string.IsNullOrEmpty(rowData[3]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + k, rInfo.Cells[3].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")));
                                level = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, rowStart + k, rInfo.Cells[3].CellTemplate.ColIndex - 1, false);
                            }

                            // Column 4 values are percentages, and together they must total
                            // exactly 100 for each table (checked below).
                            round += ConvertHelpers.ConvertToDouble(rowData[4]);
                            

                            // Phan bo cho viec GTGT khong chiu thue
                            if (ConvertHelpers.ConvertToDouble(rowData[5]) == 0 && text_38 != 0)
                            {
                                // A zero allocation is an error only while L45 is non-zero. When
                                // L45 is 0, the background is cleared instead.
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + k, rInfo.Cells[5].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")));
                                level = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidateBackGround(sView, rowStart + k, rInfo.Cells[5].CellTemplate.ColIndex - 1);
                            }

                        }

                        // Header checks run only if the header or at least one visible row is
                        // filled. Otherwise the header markers on cells 1, 2 and 5 are cleared.
                        if (!NotMandatoryTableHeader && !mandatoryTableHeader)
                        {
                            HTKKFile.RemoveValidate(sView, header.StaticCells[1].CellTemplate.RowIndex - 1, header.StaticCells[1].CellTemplate.ColIndex - 1, false);
                            HTKKFile.RemoveValidate(sView, header.StaticCells[2].CellTemplate.RowIndex - 1, header.StaticCells[2].CellTemplate.ColIndex - 1, false);
                            HTKKFile.RemoveValidate(sView, header.StaticCells[5].CellTemplate.RowIndex - 1, header.StaticCells[5].CellTemplate.ColIndex - 1, false);
                        }
                        else
                        {
                            // An exact comparison, so 33.33 + 33.33 + 33.34 passes while a
                            // floating-point drift would fail. Every row in the table is flagged,
                            // not just one.
                            if (round != 100)
                            {
                                for (int k = 0; k < tables[i].RowsValues.Count; k++)
                                {
                                    // Every row of the table is flagged. For example, rows of 40
                                    // and 50 give round = 90 and both get E_94, while rows of 40
                                    // and 60 give 100 and both are cleared.
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + k, rInfo.Cells[4].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_94")));
                                    level = 2;
                                }
                            }
                            else
                            {
                                for (int k = 0; k < tables[i].RowsValues.Count; k++)
                                {
                                    HTKKFile.RemoveValidate(sView, rowStart + k, rInfo.Cells[4].CellTemplate.ColIndex - 1, false);
                                }
                            }

                            // Header cell 1 is required whenever the table is in use.
                            if (string.IsNullOrEmpty(headerData[1]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, header.StaticCells[1].CellTemplate.RowIndex - 1, header.StaticCells[1].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")));
                                level = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sView, header.StaticCells[1].CellTemplate.RowIndex - 1, header.StaticCells[1].CellTemplate.ColIndex - 1, false);

                            // The header tax code is optional, but when present it must pass
                            // CheckMaSoThue.
                            if (!string.IsNullOrEmpty(headerData[2]))
                            {
                                if (!ValidateBase.CheckMaSoThue(headerData[2]) )
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, header.StaticCells[2].CellTemplate.RowIndex - 1, header.StaticCells[2].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_82")));
                                    level = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, header.StaticCells[2].CellTemplate.RowIndex - 1, header.StaticCells[2].CellTemplate.ColIndex - 1, false);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, header.StaticCells[2].CellTemplate.RowIndex - 1, header.StaticCells[2].CellTemplate.ColIndex - 1, false);
                            }

                            // Phan bo cho viec tra nop cho phuong phap truc tiep
                            if (ConvertHelpers.ConvertToDouble(headerData[5]) == 0 && text_38 != 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, header.StaticCells[5].CellTemplate.RowIndex - 1, header.StaticCells[5].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")));
                                level = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sView, header.StaticCells[5].CellTemplate.RowIndex - 1, header.StaticCells[5].CellTemplate.ColIndex - 1, false);
                        }
                    }
                    
                }

                // When L45 is 0, the appendix grand total must also be 0.
                if (text_38 == 0)
                {
                    if (ConvertHelpers.ToIntOrDefault(cellInfo.Value, 0) != 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_99")));
                        level = 2;
                    }
                    else if (sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[GeneralFunctions.ArrayCellId("B_87")[1], GeneralFunctions.ArrayCellId("B_87")[0]].Text == "1")
                    {
                        // The grand-total marker is cleared only when B87 on the last sheet reads
                        // "1"; otherwise an existing marker stays.
                        HTKKFile.RemoveValidate(sView, cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1, true);
                    }
                }
                else if (sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[GeneralFunctions.ArrayCellId("B_87")[1], GeneralFunctions.ArrayCellId("B_87")[0]].Text == "1")
                {
                    HTKKFile.RemoveValidate(sView, cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1, true);
                }

                if (level == 2)
                    sView.FpSpread.TabStrip[5].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[5].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[5].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// Adding appendix 1 is refused while the ct21 checkbox is set. A null checkbox value
        /// throws, is logged, and the exception is rethrown to the caller.
        /// </summary>
        public bool ConfirmAddAppendix1(FpSpread winFpSpread, SheetView sView)
        {
            try
            {
                // The direct (bool) cast needs a real boolean in the ct21 cell. The dialog is
                // modal, so the method returns only after the user closes it.
                bool chkbPhanGiam_GiaCanh = (bool)winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value;
                if (chkbPhanGiam_GiaCanh)
                {
                    frmMessage fMes = new frmMessage("01GTGT0009", "", "3", "Cảnh báo");
                    fMes.ShowDialog();
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Unlike most methods here, the exception goes back to the caller after logging.
                throw ex;
            }
        }

        /// <summary>
        /// Same rule as ConfirmAddAppendix1, but for appendix 3, with its own message code.
        /// </summary>
        public bool ConfirmAddAppendix3(FpSpread winFpSpread, SheetView sView)
        {
            try
            {
                bool chkbPhanGiam_GiaCanh = (bool)winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value;
                if (chkbPhanGiam_GiaCanh)
                {
                    // This differs from ConfirmAddAppendix1 only in the message code.
                    frmMessage fMes = new frmMessage("01GTGT0010", "", "3", "Cảnh báo");
                    fMes.ShowDialog();
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region Ham bo tro

        /// <summary>
        /// actionType 1 binds M54 to the rounded I9 of appendix 1 and points ct39 at M54. Any other
        /// value clears ct39 to 0 and, for type "B", locks it.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // ArrayCellId("M_54") gives the index pair of M54, with [1] as its row and [0] as
                // its column.
                int[] dDefaultValue = GeneralFunctions.ArrayCellId("M_54");
                if (actionType == 1)
                {
                    // Single quotes around the sheet name keep the reference valid when the name
                    // contains spaces. A sheet named X gives ROUND('X'!I9,0), which rounds I9 of
                    // sheet 1 to a whole number.
                    string fomular = "ROUND('" + winFpSpread.Sheets[1].SheetName + @"'!I9,0)";
                    winFpSpread.Sheets[0].Cells[dDefaultValue[1], dDefaultValue[0]].Formula = fomular;
                    // baoluc is read but not used; the (double) cast throws when the value is
                    // null.
                    double baoluc = (double)winFpSpread.Sheets[0].Cells[dDefaultValue[1], dDefaultValue[0]].Value;
                    // The old formula is removed before the new one is attached, so ct39 ends up
                    // tied to M54 and recalculates with it.
                    winFpSpread.Sheets[0].Cells[CellId_ct39[1], CellId_ct39[0]].ResetFormula();
                    winFpSpread.Sheets[0].Cells[CellId_ct39[1], CellId_ct39[0]].Formula = "M54";
                }
                else
                {
                    // Removing the formula before writing 0 keeps the cell from being recalculated
                    // back from M54.
                    winFpSpread.Sheets[0].Cells[CellId_ct39[1], CellId_ct39[0]].ResetFormula();
                    winFpSpread.Sheets[0].Cells[CellId_ct39[1], CellId_ct39[0]].Value = 0;
                    if (PeriodInfo.LoaiToKhai == "B")
                    {
                        winFpSpread.Sheets[0].Cells[CellId_ct39[1], CellId_ct39[0]].Locked = true;
                    }
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Clears ct39 to a plain 0, whatever actionType, period or declaration is passed. Unlike
        /// the non-1 branch of Refresh_1, it never locks the cell.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[CellId_ct39[1], CellId_ct39[0]].ResetFormula();
                winFpSpread.Sheets[0].Cells[CellId_ct39[1], CellId_ct39[0]].Value = 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Obj is true only when the ct21 handler zeroed the fields after the user confirmed.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet, out bool Obj)
        {
            // Obj is assigned first, so the out parameter has a value even when the catch runs.
            Obj = false;
            try
            {
                // The active sheet's active cell is compared with 0-based CellId positions, so
                // only clicks on the extension checkbox or on the ct21 checkbox do anything.
                int iCurColumn = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int iCurRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                if (iCurColumn == CellId_ckbGiaHan[0] && iCurRow == CellId_ckbGiaHan[1])
                {
                    // Unchecking the extension box clears the extension code, resets the combo box
                    // and locks it again.
                    bool agr = (bool)winFpSpread.Sheets[0].ActiveCell.Value;
                    if (agr)
                        winFpSpread.ActiveSheet.Cells[CellId_cbbGiaHan[1], CellId_cbbGiaHan[0]].Locked = false;
                    else
                    {
                        // The stored extension code is cleared as well as the combo box, so an
                        // unchecked box leaves no extension data behind.
                        winFpSpread.ActiveSheet.Cells[CellId_maGiaHan[1], CellId_maGiaHan[0]].Value = null;
                        winFpSpread.ActiveSheet.Cells[CellId_cbbGiaHan[1], CellId_cbbGiaHan[0]].ResetValue();
                        winFpSpread.ActiveSheet.Cells[CellId_cbbGiaHan[1], CellId_cbbGiaHan[0]].Locked = true;
                    }
                }
                else if (iCurColumn == CellId_ct21[0] && iCurRow == CellId_ct21[1])
                {
                    // isBindData is false, so the user is asked before the ct21 cells are zeroed,
                    // and a refusal unticks the checkbox.
                    Obj = XuLyCheckboxCt21(winFpSpread, false, ToKhaiInfo, TTinChung.mst, DicSheet);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// iRow and iCol are 1-based, hence the "- 1" when comparing them with the CellId arrays.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The ct40 lock is re-evaluated on every change to the main sheet, whichever cell
                // changed.
                XuLyChiTieu40(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], false);

                // The rules below apply only while sheet 0 is active, whereas the XuLyChiTieu40
                // call above runs whichever sheet is active.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    // Only the ct22 cell itself triggers this, matched on both row and column.
                    if (iRow - 1 == CellId_ct22[1] && iCol - 1 == CellId_ct22[0])
                    {
                        // An emptied ct22 cell is written back as 0, so it never stays blank.
                        if (winFpSpread.Sheets[0].Cells[CellId_ct22[1], CellId_ct22[0]].Text == "")
                            winFpSpread.Sheets[0].Cells[CellId_ct22[1], CellId_ct22[0]].Value = 0;
                    }

                    // The copy into appendix 1.6 happens only while sheet 2 is visible. A hidden
                    // appendix keeps its old value until the next qualifying edit.
                    if (winFpSpread.Sheets[2].Visible)
                    {
                        // Any change in column J on rows ct26, ct29, ct30, ct32 or ct32a copies
                        // J36 into static cell 6 of appendix 1.6.
                        if (iCol == odrColJ && (iRow - 1 == CellId_ct26[1] || iRow - 1 == CellId_ct29[1] ||
                            iRow - 1 == CellId_ct30[1] || iRow - 1 == CellId_ct32[1] || iRow - 1 == CellId_ct32a[1]))
                        {
                            // J36, the ct34 address, is read as a number through ConvertToDouble.
                            // The number is then written at the position of static cell 6 of sheet
                            // info 2.
                            double ct36 = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[0].Cells[CellId_ct34[1], CellId_ct34[0]].Value);

                            HTKKCMCCellInfo cInfo = ToKhaiInfo.SheetInfos[2].StaticCells[6];
                            int colIndex = cInfo.CellTemplate.ColIndex - 1;
                            int rowIndex = cInfo.CellTemplate.RowIndex - 1;
                            winFpSpread.Sheets[2].Cells[rowIndex, colIndex].Value = ct36;
                        }
                    }

                    // Attaching the formula replaces any value typed into L34, and this happens
                    // each time J34 is edited.
                    if (iRow - 1 == CellId_ct32[1] && iCol - 1 == CellId_ct32[0])
                    {
                        // The tax formulas are re-attached when their base cell is edited: 10% of
                        // J34, rounded to a whole number. For example, 1,234,567 gives 123,457.
                        winFpSpread.Sheets[0].Cells[CellId_ct33[1], CellId_ct33[0]].Formula = "ROUND(J34*10/100,0)";
                    }

                    // Likewise, editing J33 re-attaches L33's 5% formula over any manual value.
                    if (iRow - 1 == CellId_ct30[1] && iCol - 1 == CellId_ct30[0])
                    {
                        // 5% of J33, rounded to a whole number. For example, 1,000,010 gives
                        // 50,001.
                        winFpSpread.Sheets[0].Cells[CellId_ct31[1], CellId_ct31[0]].Formula = "ROUND(J33*5/100,0)";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The start row is 1-based, like iRow, so edits above the first data row are
                // ignored.
                int startRow = ToKhaiInfo.SheetInfos[1].Tables[0].Location.DataLocationTemplateRowStart;
                if (winFpSpread.ActiveSheetIndex == 1 && iRow >= startRow)
                {
                    // odrColI is compared unchanged, because both it and iCol are 1-based.
                    if (iCol == odrColI)
                    {
                        XuLyChiTieu40(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], false);
                        winFpSpread.Sheets[0].Cells[CellId_ct39[1], CellId_ct39[0]].Formula = strCellId_01_5_tong6;                        
                    }
                }

                // Vi khi thay doi ma xa phuong thi deu thay doi 1 trong 2 cot anh huong toi HSo 1.6 nen lam vay
                SheetView sView = winFpSpread.Sheets[2];
                int colTinh_Huyen = HTKKFile.ColumnLettersToIndex("E");
                int colSoNha = HTKKFile.ColumnLettersToIndex("F");
                // iRow is passed on unchanged, as the 1-based row that the appendix 1.6 lookup
                // expects.
                if (iCol == colTinh_Huyen || iCol == colSoNha)
                    LayThemThongTinTinhHuyen_PL01_6(sView, (int)iRow);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[2];
                int colTinh_Huyen = HTKKFile.ColumnLettersToIndex("E");
                int colSoNha = HTKKFile.ColumnLettersToIndex("F");
                // Only edits in columns E or F trigger the lookup. The helper itself reads codes
                // from columns L and M of that row and skips an empty or "0" code.
                if (iCol == colTinh_Huyen || iCol == colSoNha)
                    LayThemThongTinTinhHuyen_PL01_6(sView, (int)iRow);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[3];
                int colTinh_Huyen = HTKKFile.ColumnLettersToIndex("E");
                int colSoNha = HTKKFile.ColumnLettersToIndex("F");
                if (iCol == colTinh_Huyen || iCol == colSoNha)
                    LayThemThongTinTinhHuyen_PL_01_7(sView, (int)iRow);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Column U holds the per-table tax amount, and column R holds each child row's percentage.
        /// Editing either one recomputes the derived cells.
        /// </summary>
        public void CellChange_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // sua chi tieu 1.2 thi sua chi tieu 4
                if (iCol == HTKKFile.ColumnLettersToIndex("U"))
                {
                    // The grand total sums the stored header values of every table in the sheet
                    // info, not the grid cells, so it reflects what was last pushed into the info
                    // objects.
                    double total = 0;
                    bool haveRow = false;
                    int hIndex = -1;
                    for (int i = 0; i < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; i++)
                    {
                        HTKKCMCTableInfo tbInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i];


                        // iRow is 1-based and is matched against the 1-based template row of
                        // header cell 5, so hIndex is the table whose header was edited. If
                        // several tables share that row, the last one wins.
                        if (iRow == tbInfo.Header.StaticCells[5].CellTemplate.RowIndex)
                        {
                            hIndex = i;
                            haveRow = true;
                        }

                        // Stored header amounts are formatted with "." as thousands separator,
                        // which is stripped before converting. For example, "1.500.000" becomes
                        // 1,500,000.
                        total += ConvertHelpers.ConvertToDouble(tbInfo.Header.StaticCells[5].Value.Replace(".", ""));
                    }

                    // Nothing is recalculated when the edit in column U was not on a header row.
                    if (haveRow)
                    {
                        // Find returns null if the tongCong path is missing, and the write below
                        // then throws into the catch.
                        HTKKCMCCellInfo cInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(cell => cell.Path.Equals("PL_01_2_TD_GTGT/tongCong"));

                        winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[cInfo.CellTemplate.RowIndex - 1, cInfo.CellTemplate.ColIndex - 1].Value = total;

                        HTKKCMCTableInfo tbInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[hIndex];
                        // The range ends one row before the next table's start, or after this
                        // table's row count when it is the last table.
                        int endRow = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1 > hIndex ?
                            ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[hIndex + 1].Location.DataLocationTemplateRowStart - 1 :
                           ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[hIndex].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[hIndex].RowsValues.Count;
                        // i is a 1-based row, hence the i - 1. For a table starting at 10 whose
                        // next table starts at 15, endRow is 14 and rows 10 to 13 are rewritten. A
                        // last table starting at 20 with 3 rows gives endRow 23 and rows 20 to 22.
                        for (int i = tbInfo.Location.DataLocationTemplateRowStart; i < endRow; i++)
                        {
                            // The percentage is read as text, with any comma turned into a dot
                            // before conversion.
                            double radio = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[i - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            // The header amount is the stored value with "." removed, re-read for
                            // each row.
                            double valueTax = ConvertHelpers.ConvertToDouble(tbInfo.Header.StaticCells[5].Value.Replace(".", ""));

                            // Each child row gets its share of the header amount. For example,
                            // 1,500,000 × 20% gives 300,000.
                            winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[i - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = valueTax * (radio / 100);
                        }
                    }
                }
                else if (iCol == HTKKFile.ColumnLettersToIndex("R"))
                {
                    for (int i = 0; i < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; i++)
                    {
                        // quaterTax and updateTax restart for each table, so only the table
                        // holding the edited row gets its header updated.
                        double quaterTax = 0;
                        int updateTax = -1;
                        HTKKCMCTableInfo tbInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i];
                        // As in the U branch, the end here is one row before the next table's
                        // start row.
                        int endRow = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1 > i ?
                             ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i + 1].Location.DataLocationTemplateRowStart - 1 :
                            ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i].RowsValues.Count;
                        int curRow = tbInfo.Location.DataLocationTemplateRowStart;
                        // Every row of the table adds to the sum, but only the edited row's U cell
                        // is rewritten. For example, rows of 30 and 70 put 100 into the header's
                        // column R.
                        for (int k = curRow; k < endRow; k++)
                        {
                            // A decimal comma in the percentage is changed to "." before
                            // conversion.
                            double radio = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[k - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            double valueTax = ConvertHelpers.ConvertToDouble(tbInfo.Header.StaticCells[5].Value.Replace(".", ""));


                            quaterTax += radio;

                            if (iRow == k)
                            {
                                updateTax = i;
                                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = valueTax * (radio / 100);
                            }
                        }

                        // The header's column R receives the sum of all child percentages, but
                        // only for the table containing the edited row.
                        if (updateTax > -1)
                            winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[updateTax].Header.StaticCells[4].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Value = quaterTax;
                    }
                }



                // Fix bug doi ten ma xa phuong
                int colTinh_Huyen = HTKKFile.ColumnLettersToIndex("P");
                // Edits in P or AJ refresh both the location names and the tax office on sheet 5
                // for that row.
                int colSoNha = HTKKFile.ColumnLettersToIndex("AJ");
                if (iCol == colTinh_Huyen || iCol == colSoNha)
                {
                    LayThemThongTinTinhHuyen_PL_01_2_TD(winFpSpread.Sheets[5], (int)iRow);
                    LayThemThongTinCQTChiCuc_PL_01_2_TD(winFpSpread.Sheets[5], (int)iRow);
                }
                // -- fix bug tinh toan lai hang
                HTKKCMCSheetInfo shInfo7 = ToKhaiInfo.SheetInfos[5];
                SheetView sView7 = winFpSpread.Sheets[5];
                // C, H and P are 1-based here and are compared with iCol directly.
                int maTinhIndex = HTKKFile.ColumnLettersToIndex("C");
                int maHuyenIndex = HTKKFile.ColumnLettersToIndex("H");
                int cqtIndex = HTKKFile.ColumnLettersToIndex("P");
                // Changing a province, district or tax-office code recomputes every child row of
                // the affected table. Row -1 here means the whole table.
                if (iCol == maTinhIndex || iCol == maHuyenIndex || iCol == cqtIndex)
                {
                    // DetectIndexOfTable maps the 1-based edited row to its table index, which
                    // both SetLaiDongCon calls then use.
                    int tabeIdx_2 = GeneralFunctions.DetectIndexOfTable(shInfo7, (int)iRow);
                    GeneralFunctions.SetLaiDongCon(sView7, shInfo7, tabeIdx_2, -1, HTKKFile.ColumnLettersToIndex("C"), HTKKFile.ColumnLettersToIndex("AR"), 0);
                    GeneralFunctions.SetLaiDongCon(sView7, shInfo7, tabeIdx_2, -1, HTKKFile.ColumnLettersToIndex("H"), HTKKFile.ColumnLettersToIndex("AS"), 0);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recomputes the appendix 1.2 grand total on the active sheet. It assumes that the active
        /// sheet is appendix 1.2.
        /// </summary>
        public void UpdateFormula_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // This is the same total as in the U branch of CellChange_5: the stored header
                // cell 5 values, with "." removed, summed over all tables.
                double total = 0;
                for (int i = 0; i < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; i++)
                {
                    HTKKCMCTableInfo tbInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i];
                    // For example, headers stored as "1.500.000" and "500.000" give a total of
                    // 2,000,000.
                    total += ConvertHelpers.ConvertToDouble(tbInfo.Header.StaticCells[5].Value.Replace(".", ""));
                }

                HTKKCMCCellInfo cInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(cell => cell.Path.Equals("PL_01_2_TD_GTGT/tongCong"));

                // The total is written as a plain value at the tongCong position. A missing path
                // leaves cInfo null, and the write throws into the catch.
                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[cInfo.CellTemplate.RowIndex - 1, cInfo.CellTemplate.ColIndex - 1].Value = total;


            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }        

        /// <summary>
        /// For type "B", entering the number of days builds the late-payment interest formula for
        /// soTienChamNop.
        /// </summary>
        public void CellChange_7(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The type is read from TTinChung.loaiTKhai here, whereas the other methods read
                // PeriodInfo.LoaiToKhai.
                if (TTinChung.loaiTKhai == "B")
                {
                    HTKKCMCCellInfo cInfo_44 = ToKhaiInfo.SheetInfos[sheetIdxKHBS].StaticCells.Find(cell => cell.Path.Equals("PL01_KHBS/NOIDUNGGIAITHICH/soNgayNhanDuocTienHoan"));
                    // iRow and iCol are compared with the template RowIndex and ColIndex
                    // unchanged, so both are 1-based here, and only the days cell triggers the
                    // formula.
                    if (iRow == cInfo_44.CellTemplate.RowIndex && iCol == cInfo_44.CellTemplate.ColIndex)
                    {
                        HTKKCMCCellInfo cInfo_45 = ToKhaiInfo.SheetInfos[sheetIdxKHBS].StaticCells.Find(cell => cell.Path.Equals("PL01_KHBS/NOIDUNGGIAITHICH/soTienChamNop"));

                        // The base amount sits in column BH of the row following both dynamic
                        // tables. An empty table still takes up one row. For example, with 0 and 3
                        // rows the reference is BH19.
                        int newRow = 17;
                        int row = newRow - 2;
                        // Once any table exists, the count reads Tables[1] as well, so at least
                        // two tables must be present.
                        if (ToKhaiInfo.SheetInfos[sheetIdxKHBS].Tables.Count > 0)
                        {
                            // A null RowsValues falls through to .Count and throws, and the outer
                            // catch logs the error.
                            row += (ToKhaiInfo.SheetInfos[sheetIdxKHBS].Tables[0].RowsValues != null && ToKhaiInfo.SheetInfos[sheetIdxKHBS].Tables[0].RowsValues.Count == 0) ? 1 : ToKhaiInfo.SheetInfos[sheetIdxKHBS].Tables[0].RowsValues.Count;
                            row += (ToKhaiInfo.SheetInfos[sheetIdxKHBS].Tables[1].RowsValues != null && ToKhaiInfo.SheetInfos[sheetIdxKHBS].Tables[1].RowsValues.Count == 0) ? 1 : ToKhaiInfo.SheetInfos[sheetIdxKHBS].Tables[1].RowsValues.Count;
                        }

                        // The day count is read as an integer, with 0 as the fallback.
                        int soNgayNC = ConvertHelpers.ConvertToInt(winFpSpread.Sheets[sheetIdxKHBS].Cells[cInfo_44.CellTemplate.RowIndex - 1, cInfo_44.CellTemplate.ColIndex - 1].Value, 0);

                        // The base amount enters as a reference such as "BH19", so the resulting
                        // formula recalculates whenever that cell changes.
                        string chitieu34 = GetFormulaTienPNC(0, 0, "BH" + row, soNgayNC, PeriodInfo);

                        // The formula replaces any value already in soTienChamNop on the
                        // supplementary sheet.
                        winFpSpread.Sheets[sheetIdxKHBS].Cells[cInfo_45.CellTemplate.RowIndex - 1, cInfo_45.CellTemplate.ColIndex - 1].Formula = chitieu34;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Builds a spreadsheet formula as days × amount × daily rate. Each day is charged at the
        /// rate of its period: 0.05%, 0.07%, 0.05% and 0.03% across the fixed boundary dates. If
        /// the deadline falls after 30/06/2016, only 0.03% applies. For example, 10 days on BH20
        /// give "10*BH20*0.03/100".
        /// </summary>
        public static string GetFormulaTienPNC(int countRowDyn, double soTien, string strColRow, int soNgayNC, HTKKPeriodInfo periodInfor)
        {
            try
            {

                int soNgay = soNgayNC;
                string formular = "";

                // A tilde-delimited list of menu IDs. Wrapping menuID in tildes before IndexOf
                // stops a partial match, so "~4~" is not found inside "~44~".
                string tk6 = "~08~44~21~40~42~98~99~93~92~89~";
                // The filing deadline returned by GeneralFunctions.GetHanNopToKhai picks the
                // branch. Each branch splits soNgay into spans counted from that deadline.
                DateTime ngayQuyDinhNopTK = GeneralFunctions.GetHanNopToKhai(periodInfor);
                DateTime ngayLapKhai;

                // ngayLapKhai is parsed but never used in the formula.
                if (!periodInfor.NgayLapKHBS.Equals(""))
                {
                    ngayLapKhai = ConvertHelpers.ConvertToDateTime(periodInfor.NgayLapKHBS, "d/M/yyyy");
                }


                DateTime dateFrom_010713 = new DateTime(2013, 7, 1);
                DateTime dateTo_280913 = new DateTime(2013, 9, 28);
                DateTime dateFrom_301214 = new DateTime(2014, 12, 31);
                DateTime dateTo_300616 = new DateTime(2016, 6, 30);

                // This first branch covers a deadline before the first boundary date, where a
                // delay can span all four rate periods.
                if (DateTime.Compare(ngayQuyDinhNopTK, dateFrom_010713) < 0)
                {
                    // r1_3 counts days from the deadline to the second boundary, and r4_9 and
                    // r9_12 count days between later boundaries, all through GetSoNgay.
                    int r1_3 = GetSoNgay(ngayQuyDinhNopTK, dateTo_280913);
                    int r4_9 = GetSoNgay(dateTo_280913, dateFrom_301214);
                    int r9_12 = GetSoNgay(dateFrom_301214, dateTo_300616);

                    // Each branch splits soNgay at the boundary dates counted from the filing
                    // deadline. The last span takes whatever days remain.
                    if (soNgay > GetSoNgay(ngayQuyDinhNopTK, dateTo_300616))
                    {
                        // The last span gets soNgay minus the three earlier spans, and each term
                        // has the form days*cell*rate/100.
                        formular = r1_3 + "*" + "" + strColRow + "" + "*0.05/100 + "
                            + r4_9 + "*" + "" + strColRow + "" + "*0.07/100 + "
                            + r9_12 + "*" + "" + strColRow + "" + "*0.05/100 + "
                            + (soNgay - r1_3 - r4_9 - r9_12) + "*" + "" + strColRow + "" + "*0.03/100";
                    }
                    else if (soNgay <= GetSoNgay(ngayQuyDinhNopTK, dateTo_300616) && soNgay > GetSoNgay(ngayQuyDinhNopTK, dateFrom_301214))
                    {
                        formular = r1_3 + "*" + "" + strColRow + "" + "*0.05/100 + "
                            + r4_9 + "*" + "" + strColRow + "" + "*0.07/100 + "
                            + (soNgay - r1_3 - r4_9) + "*" + "" + strColRow + "" + "*0.05/100";

                    }
                    else if (soNgay <= GetSoNgay(ngayQuyDinhNopTK, dateFrom_301214) && soNgay > GetSoNgay(ngayQuyDinhNopTK, dateTo_280913))
                    {
                        formular = r1_3 + "*" + "" + strColRow + "" + "*0.05/100 + "
                            + (soNgay - r1_3) + "*" + "" + strColRow + "" + "*0.07/100";
                    }
                    else
                    {
                        // A delay that stays within the first span is charged wholly at 0.05%.
                        formular = "" + soNgay + "*" + "" + strColRow + "" + "*0.05/100";
                    }

                }
                else if (DateTime.Compare(ngayQuyDinhNopTK, dateFrom_010713) >= 0 && DateTime.Compare(ngayQuyDinhNopTK, dateFrom_301214) <= 0)
                {
                    // For a deadline between the first and third boundaries, spans are measured
                    // from the deadline itself, and a deadline past the second boundary leaves
                    // r4_9 at 0.
                    int r4_9 = 0;
                    int r9_12 = 0;

                    if (DateTime.Compare(ngayQuyDinhNopTK, dateTo_280913) > 0)
                    {
                        r4_9 = 0;
                        r9_12 = GetSoNgay(ngayQuyDinhNopTK, dateFrom_301214);
                    }
                    else
                    {
                        // With the deadline on or before the second boundary, r4_9 counts the days
                        // up to it plus one, and r9_12 counts the days between the second and
                        // third boundaries.
                        r4_9 = GetSoNgay(ngayQuyDinhNopTK, dateTo_280913) + 1;
                        r9_12 = GetSoNgay(dateTo_280913, dateFrom_301214);
                    }

                    // r12_15 counts the days between the third and fourth boundaries, charged at
                    // 0.05% in the sums below.
                    int r12_15 = GetSoNgay(dateFrom_301214, dateTo_300616);

                    if (soNgay > GetSoNgay(ngayQuyDinhNopTK, dateTo_300616))
                    {
                        formular = r4_9 + "*" + "" + strColRow + "" + "*0.07/100 + "
                          + r9_12 + "*" + "" + strColRow + "" + "*0.07/100 + "
                          + r12_15 + "*" + "" + strColRow + "" + "*0.05/100 + "
                          + (soNgay - r4_9 - r9_12 - r12_15) + "*" + "" + strColRow + "" + "*0.03/100";
                    }
                    else if (soNgay <= GetSoNgay(ngayQuyDinhNopTK, dateTo_300616) && soNgay > GetSoNgay(ngayQuyDinhNopTK, dateFrom_301214))
                    {
                        formular = r4_9 + "*" + "" + strColRow + "" + "*0.07/100 + "
                           + r9_12 + "*" + "" + strColRow + "" + "*0.07/100 + "
                           + (soNgay - r4_9 - r9_12) + "*" + "" + strColRow + "" + "*0.05/100";
                    }
                    else if (soNgay <= GetSoNgay(ngayQuyDinhNopTK, dateFrom_301214) && soNgay > GetSoNgay(ngayQuyDinhNopTK, dateTo_280913))
                    {
                        // Within this span, up to 90 days are charged at 0.05%, and longer delays
                        // at 0.07% for every day.
                        if (soNgay <= 90)
                        {
                            formular = r4_9 + "*" + "" + strColRow + "" + "*0.05/100 + "
                            + (soNgay - r4_9) + "*" + "" + strColRow + "" + "*0.05/100";
                        }
                        else
                        {
                            formular = r4_9 + "*" + "" + strColRow + "" + "*0.07/100 + "
                            + (soNgay - r4_9) + "*" + "" + strColRow + "" + "*0.07/100";
                        }
                    }
                    else
                    {
                        formular = "" + soNgay + "*" + "" + strColRow + "" + "*0.05/100";
                    }
                }
                else if (DateTime.Compare(ngayQuyDinhNopTK, dateFrom_301214) > 0 && DateTime.Compare(ngayQuyDinhNopTK, dateTo_300616) <= 0)
                {
                    // For a deadline between the third and fourth boundaries, r9_12 is the number
                    // of days left until the fourth. For example, 100 days left and soNgay = 130
                    // on BH20 give "100*BH20*0.05/100 + 30*BH20*0.03/100".
                    int r9_12 = GetSoNgay(ngayQuyDinhNopTK, dateTo_300616);
                    if (soNgay > GetSoNgay(ngayQuyDinhNopTK, dateTo_300616))
                    {
                        formular = r9_12 + "*" + "" + strColRow + "" + "*0.05/100 + "
                          + (soNgay - r9_12) + "*" + "" + strColRow + "" + "*0.03/100";
                    }
                    else
                    {
                        formular = "" + soNgay + "*" + "" + strColRow + "" + "*0.05/100";
                    }
                }
                else
                {
                    // A deadline after the last boundary charges every day at 0.03%.
                    formular = "" + soNgay + "*" + "" + strColRow + "" + "*0.03/100";
                }


                // Menu IDs found in tk6 round to 2 decimals; all others round to whole units. A
                // formula that evaluates to zero or below yields 0.
                if (tk6.IndexOf("~" + periodInfor.menuID + "~") >= 0)
                {
                    // The formula text appears twice, once in the test and once inside ROUND, so
                    // the spreadsheet evaluates it twice.
                    formular = "IF(" + formular + ">0,ROUND(" + formular + ",2),0)";
                }
                else
                {
                    // For example, 10 days on BH20 with a menu ID outside tk6 gives
                    // IF(10*BH20*0.03/100>0,ROUND(10*BH20*0.03/100,0),0).
                    formular = "IF(" + formular + ">0,ROUND(" + formular + ",0),0)";
                }
                return formular;
            }
            catch(Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Errors are logged and passed back to the caller, so the catch in CellChange_7
                // logs them a second time.
                throw ex;
            }
        }

        /// <summary>
        /// Counts whole days from fromDate to toDate. The result is negative when toDate is
        /// earlier, and any time of day is truncated.
        /// </summary>
        public static int GetSoNgay(DateTime fromDate, DateTime toDate)
        {
            try
            {
                // Subtracting two DateTime values gives a TimeSpan, and Days keeps only its
                // whole-day part, so a span of 2.5 days gives 2.
                TimeSpan duration = toDate - fromDate;

                return duration.Days;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return -1;
            }
        }

        /// <summary>
        /// Checking ct21 zeroes and locks the listed J and L cells on the main sheet. When not
        /// binding, the user must confirm first, and declining unchecks the box. Clearing ct21 only
        /// unlocks those cells.
        /// </summary>
        private bool XuLyCheckboxCt21(FpSpread winFpSpread, bool isBindData, HTKKCMCToKhaiInfo ToKhaiInfo, string mstNNT, Dictionary<string, int> DicSheet)
        {
            try
            {
                // These locals shadow the class fields of the same names and are already 0-based,
                // unlike the fields.
                int odrColI = HTKKFile.ColumnLettersToIndex("I") - 1;
                int odrColL = HTKKFile.ColumnLettersToIndex("L") - 1;
                int odrColJ = HTKKFile.ColumnLettersToIndex("J") - 1;
                // The checkbox value is read through ConvertToBool rather than the direct cast
                // used in ConfirmAddAppendix1.
                bool chkbCT21 = ConvertHelpers.ConvertToBool(winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value);
                // These are hard-coded 0-based rows 26–34 on the main sheet, and they must match
                // the template.
                int rowIndexCT25 = 26;
                int rowIndexCT26 = 27;
                int rowIndexCT28 = 29;
                int rowIndexCT30 = 31;
                int rowIndexCT31 = 32;
                int rowIndexCT32 = 33;
                int rowIndexCT33 = 34;
                // Locked takes effect in FarPoint Spread only while the sheet is protected, which
                // is why protection is switched on before locking.
                winFpSpread.Sheets[0].Protect = true;
                // Round-tripping through ToString and Boolean.Parse yields the same bool as
                // chkbCT21.
                if (Boolean.Parse(chkbCT21.ToString()))
                {
                    DialogResult dlr = DialogResult.Yes;
                    if (!isBindData)
                        dlr = MessageBox.Show("Các số liệu đã có trong các chỉ tiêu phát sinh trong kỳ sẽ bị xóa bằng 0. Bạn có đồng ý không?", "Thong bao", MessageBoxButtons.YesNo);
                    // During binding dlr is already Yes without any question, so the zero-and-lock
                    // path always runs when ct21 is checked.
                    if (dlr == DialogResult.Yes)
                    {
                        // Each cell is zeroed first, then locked. The 0-based positions are row 26
                        // in J and L, row 27 in L, row 29 in J, row 31 in J, row 32 in J and L,
                        // row 33 in J and L, and row 34 in J.
                        ResetValueCell_Zero(winFpSpread.Sheets[0], rowIndexCT25, odrColJ);
                        ChangeLockedCell(winFpSpread.Sheets[0], rowIndexCT25, odrColJ, true);

                        ResetValueCell_Zero(winFpSpread.Sheets[0], rowIndexCT25, odrColL);
                        ChangeLockedCell(winFpSpread.Sheets[0], rowIndexCT25, odrColL, true);

                        ResetValueCell_Zero(winFpSpread.Sheets[0], rowIndexCT26, odrColL);
                        ChangeLockedCell(winFpSpread.Sheets[0], rowIndexCT26, odrColL, true);

                        ResetValueCell_Zero(winFpSpread.Sheets[0], rowIndexCT28, odrColJ);
                        ChangeLockedCell(winFpSpread.Sheets[0], rowIndexCT28, odrColJ, true);

                        ResetValueCell_Zero(winFpSpread.Sheets[0], rowIndexCT30, odrColJ);
                        ChangeLockedCell(winFpSpread.Sheets[0], rowIndexCT30, odrColJ, true);

                        ResetValueCell_Zero(winFpSpread.Sheets[0], rowIndexCT31, odrColJ);
                        ChangeLockedCell(winFpSpread.Sheets[0], rowIndexCT31, odrColJ, true);

                        ResetValueCell_Zero(winFpSpread.Sheets[0], rowIndexCT31, odrColL);
                        ChangeLockedCell(winFpSpread.Sheets[0], rowIndexCT31, odrColL, true);

                        ResetValueCell_Zero(winFpSpread.Sheets[0], rowIndexCT32, odrColJ);
                        ChangeLockedCell(winFpSpread.Sheets[0], rowIndexCT32, odrColJ, true);

                        ResetValueCell_Zero(winFpSpread.Sheets[0], rowIndexCT32, odrColL);
                        ChangeLockedCell(winFpSpread.Sheets[0], rowIndexCT32, odrColL, true);

                        ResetValueCell_Zero(winFpSpread.Sheets[0], rowIndexCT33, odrColJ);
                        ChangeLockedCell(winFpSpread.Sheets[0], rowIndexCT33, odrColJ, true);

                        if (!isBindData)
                        {
                            // Returns true only after the user has confirmed a reset; binding and
                            // declining both return false.
                            return true;
                        }
                    }
                    else
                        winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value = false;
                }
                else
                {
                    // Unlocking does not restore earlier values, so cells zeroed while ct21 was
                    // checked stay at 0 until edited.
                    ChangeLockedCell(winFpSpread.Sheets[0], rowIndexCT25, odrColJ, false);
                    ChangeLockedCell(winFpSpread.Sheets[0], rowIndexCT25, odrColL, false);
                    ChangeLockedCell(winFpSpread.Sheets[0], rowIndexCT26, odrColL, false);
                    ChangeLockedCell(winFpSpread.Sheets[0], rowIndexCT28, odrColJ, false);
                    ChangeLockedCell(winFpSpread.Sheets[0], rowIndexCT30, odrColJ, false);
                    ChangeLockedCell(winFpSpread.Sheets[0], rowIndexCT31, odrColJ, false);
                    ChangeLockedCell(winFpSpread.Sheets[0], rowIndexCT31, odrColL, false);
                    ChangeLockedCell(winFpSpread.Sheets[0], rowIndexCT32, odrColJ, false);
                    ChangeLockedCell(winFpSpread.Sheets[0], rowIndexCT32, odrColL, false);
                    ChangeLockedCell(winFpSpread.Sheets[0], rowIndexCT33, odrColJ, false);
                }
            }
            catch (Exception ex)
            {
                // Exceptions go to the caller: ButtonClick_0 and AutoBindData_0 log them in their
                // own catch blocks.
                throw ex;
            }
            // Reached when ct21 is clear, when binding, or when the user declines.
            return false;
        }

        /// <summary>
        /// A non-zero value at row 44 column L forces row 46 column L to 0 and locks it. A zero
        /// value unlocks row 46 but leaves its current value in place.
        /// </summary>
        private void XuLyChiTieu40(SheetView sView, HTKKCMCSheetInfo sInfoTK, bool isBindData)
        {
            try
            {
                double x39 = 0;
                // 0-based row 44 in column L is L45 in A1 terms, the cell the appendix checks read
                // as text_38; row 46 is L47.
                int cell_z39 = 44; //z39
                int cell_39chitiet = 46; //z41
                int cell_IL41 = HTKKFile.ColumnLettersToIndex("L") - 1;

                // Any non-zero L45, positive or negative, forces L47 to 0 and locks it.
                x39 = ConvertHelpers.ConvertToDouble(sView.Cells[cell_z39, cell_IL41].Value);
                if (x39 != 0)
                {
                    sView.Cells[cell_39chitiet, cell_IL41].Value = 0;
                    sView.Cells[cell_39chitiet, cell_IL41].Locked = true;
                }
                else
                    sView.Cells[cell_39chitiet, cell_IL41].Locked = false;


            }
            catch (Exception ex)
            {
                // Exceptions go to the caller; in AutoBindData_0 that means the remaining binding
                // steps are skipped.
                throw ex;
            }
        }

        /// <summary>
        /// Writes an integer 0. Failures are logged and swallowed, so XuLyCheckboxCt21 carries on
        /// with the next cell.
        /// </summary>
        public void ResetValueCell_Zero(SheetView sView, int rowIndex, int columnIndex)
        {
            try
            {
                sView.Cells[rowIndex, columnIndex].Value = 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets only the Locked flag, which takes effect while the sheet is protected;
        /// XuLyCheckboxCt21 turns protection on before calling this.
        /// </summary>
        public void ChangeLockedCell(SheetView sView, int rowIndex, int columnIndex, bool valueChange)
        {
            try
            {
                sView.Cells[rowIndex, columnIndex].Locked = valueChange;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Looks only for type "C". It takes the first file whose name contains a candidate name,
        /// trying candidates in list order, and reads L_48 from it. The result is null when no file
        /// matches.
        /// </summary>
        private double? GetPreperiod_CT43Value(HTKKPeriodInfo periodInfo, HTKKCMCToKhaiInfo toKhaiInfo, HTKKHeaderInfo headerInfo)
        {
            try
            {
                double? lastPeriodPay = null;

                // Candidate name fragments are tried in list order, and the first one that matches
                // a file decides the result.
                List<string> strFilterValue = GeneralFunctions.GetPreperiodFileName_ThangQuy(periodInfo, toKhaiInfo);

                // Saved files are looked for in a subfolder of DATAFILES named by the tax code in
                // headerInfo.
                string appCurrentDirectory = HTKKConfig.DATAFILES + "\\" + headerInfo.mst;
                DirectoryInfo diTK = new DirectoryInfo(appCurrentDirectory);
                // Any type other than "C" returns null without touching the folder.
                bool isQuyIII = periodInfo.LoaiToKhai.Equals("C");
                if (diTK.Exists && isQuyIII != false && strFilterValue.Count > 0)
                {
                    // Directory.GetFiles does not guarantee any order, so when several files match
                    // the same fragment, which one is read depends on the file system.
                    FileInfo[] fiTK = diTK.GetFiles();
                    if (fiTK.Length > 0)
                    {
                        bool isCheck = false;
                        foreach (string fileTo_Khai_KBBStatus in strFilterValue)
                        {
                            foreach (FileInfo fiIO in fiTK)
                            {
                                // Contains is ordinal and case-sensitive, and matches the fragment
                                // anywhere in the file name.
                                if (fiIO.Name.Contains(fileTo_Khai_KBBStatus))
                                {
                                    string strValue = GeneralFunctions.GetValueInXml(appCurrentDirectory + "\\" + fiIO.Name, "L_48");
                                    // A blank or non-numeric L_48 throws, and the exception is
                                    // rethrown to the caller.
                                    lastPeriodPay = Convert.ToDouble(strValue);
                                    isCheck = true;
                                    break;
                                }
                            }
                            // The search stops after the first match, so later fragments cannot
                            // override it.
                            if (isCheck) { break; }
                        }
                    }
                }

                return lastPeriodPay;
            }
            catch (Exception ex)
            {
                // The exception is rethrown to AutoBindData_0, whose catch logs it and skips the
                // rest of binding, including the P24 write.
                throw ex;
            }
        }

        /// <summary>
        /// Uses the local clock of the machine running the program.
        /// </summary>
        public int GetDefaultYear()
        {
            return DateTime.Now.Year;
        }

        /// <summary>
        /// Catalogue items have the form "x###code###name". Items with fewer than three parts are
        /// skipped, and an unknown code returns an empty string.
        /// </summary>
        private string getTenNNKD(string maNNKD)
        {
            string kq = "";
            XmlDataDocument doc = new XmlDataDocument();
            doc.XmlResolver = null;
            // The catalogue is opened on every call. A missing file throws to the caller, which in
            // AutoBindData_0 ends binding.
            FileStream file = new FileStream(@HTKKConfig.INTERFACE_INI + @"\" + "Catalogue_DM_NNKD.xml", FileMode.Open, FileAccess.Read);
            // Re the site Catalogue values.
            doc.Load(file);
            XmlNodeList nodeList = doc.GetElementsByTagName("Item");
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (XmlNode node in nodeList)
            {
                string val = node.Attributes["Value"].Value;
                string[] arr = System.Text.RegularExpressions.Regex.Split(val, "###");
                // Items need at least three parts: the code is the second part and the name the
                // third, unlike getTenThueSuat, which uses the first two.
                if (arr.Length < 3)
                    continue;
                // The comparison is ordinal, so the code must match exactly; "1" does not match
                // "01".
                if (maNNKD == arr[1])
                {
                    kq = arr[2];
                    break;
                }
            }

            return kq;
        }

        /// <summary>
        /// iRow is 1-based. An empty code or "0" in column M skips the lookup, so the name columns
        /// R–U keep their old values.
        /// </summary>
        public void LayThemThongTinTinhHuyen_PL01_6(SheetView sView, int iRow)
        {
            try
            {
                // These are 1-based column numbers: they are lowered by one when reading cells,
                // while the name columns are passed to the helper unchanged.
                int colMaXa = HTKKFile.ColumnLettersToIndex("M");
                int colMaHuyen = HTKKFile.ColumnLettersToIndex("L");
                int tenXaIndex = HTKKFile.ColumnLettersToIndex("R");
                int tenHuyenIndex = HTKKFile.ColumnLettersToIndex("S");
                int tenTinhIndex = HTKKFile.ColumnLettersToIndex("T");
                int dCarIndex = HTKKFile.ColumnLettersToIndex("U");

                string maXa = sView.Cells[iRow - 1, colMaXa - 1].Text;
                string maHuyen = sView.Cells[iRow - 1, colMaHuyen - 1].Text;

                if (!string.IsNullOrEmpty(maXa) && maXa != "0")
                {
                    // Thousand-separator dots are stripped, so a code shown as "1.234" is looked
                    // up as "1234".
                    maXa = maXa.Replace(".", "");
                    // iRow goes to the helper still 1-based, as in the other lookup helpers of
                    // this class.
                    GeneralFunctions.ThayDoiTinhTheoCQTDangBang2(maXa, maHuyen, sView, tenXaIndex, tenHuyenIndex, tenTinhIndex, dCarIndex, iRow, true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void LayThemThongTinTinhHuyen_PL_01_7(SheetView sView, int iRow)
        {
            try
            {

                int maXaIndex = HTKKFile.ColumnLettersToIndex("J");
                int maHuyenIndex = HTKKFile.ColumnLettersToIndex("I");
                int tenXaIndex = HTKKFile.ColumnLettersToIndex("N");
                int tenHuyenIndex = HTKKFile.ColumnLettersToIndex("O");
                int tenTinhIndex = HTKKFile.ColumnLettersToIndex("P");
                int soCMNDIndex = HTKKFile.ColumnLettersToIndex("Q");

                string maXa = sView.Cells[iRow - 1, maXaIndex - 1].Text;//xa PL_01_7
                string maHuyen = sView.Cells[iRow - 1, maHuyenIndex - 1].Text;//huyen PL_01_7

                // Unlike PL01_6, a code of "0" still goes to the lookup here, and no dots are
                // stripped.
                if (!string.IsNullOrEmpty(maXa))
                {
                    GeneralFunctions.ThayDoiTinhTheoCQTDangBang2(maXa, maHuyen, sView, tenXaIndex, tenHuyenIndex, tenTinhIndex, soCMNDIndex, iRow, true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        public void LayThemThongTinTinhHuyen_PL_01_2_TD(SheetView sView, int iRow)
        {
            try
            {
                // Codes come from AH and AK, and the results go to AN through AQ. An empty or "0"
                // code leaves them unchanged.
                int maXaIndex = HTKKFile.ColumnLettersToIndex("AH");
                int maHuyenIndex = HTKKFile.ColumnLettersToIndex("AK");
                int tenXaIndex = HTKKFile.ColumnLettersToIndex("AN");
                int tenHuyenIndex = HTKKFile.ColumnLettersToIndex("AO");
                int tenTinhIndex = HTKKFile.ColumnLettersToIndex("AP");
                int soNhaIndex = HTKKFile.ColumnLettersToIndex("AQ");
                string maXa = sView.Cells[iRow - 1, maXaIndex - 1].Text;
                string maHuyen = sView.Cells[iRow - 1, maHuyenIndex - 1].Text;
                if (!string.IsNullOrEmpty(maXa) && maXa != "0")
                {
                    // Dots are stripped as in the appendix 1.6 helper, so "12.345" becomes
                    // "12345".
                    maXa = maXa.Replace(".", "");
                    GeneralFunctions.ThayDoiTinhTheoCQTDangBang2(maXa, maHuyen, sView, tenXaIndex, tenHuyenIndex, tenTinhIndex,
                                                 soNhaIndex, iRow, true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Uses the code in column AH to fill the sub-office in column AJ. An empty code or "0"
        /// leaves the existing value unchanged.
        /// </summary>
        public void LayThemThongTinCQTChiCuc_PL_01_2_TD(SheetView sView, int iRow)
        {
            try
            {
                // The AK column is passed to the helper together with the AJ target column, both
                // as 1-based numbers.
                int maCQTIndex = HTKKFile.ColumnLettersToIndex("AH");
                int maHuyenIndex = HTKKFile.ColumnLettersToIndex("AK");
                int cqtIndex = HTKKFile.ColumnLettersToIndex("AJ");
                string maCQt = sView.Cells[iRow - 1, maCQTIndex - 1].Text;
                if (!string.IsNullOrEmpty(maCQt) && maCQt != "0")
                {
                    maCQt = maCQt.Replace(".", "");

                    GeneralFunctions.GetCQTChiCucTuCQTCuc(maCQt, sView, cqtIndex, maHuyenIndex, iRow);
                }


            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
