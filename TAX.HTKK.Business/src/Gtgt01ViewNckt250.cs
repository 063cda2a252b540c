/*
 * Drives a multi-sheet FarPoint spreadsheet form. It fills default values and formulas into the
 * main sheet and reacts to button clicks and cell changes on several sheets. It validates each
 * sheet by painting cells pink (error) or yellow (warning) and colouring that sheet's tab, and it
 * builds late-payment formulas for the supplementary sheet at index 7. All methods act on the
 * FpSpread passed in and on the HTKKCMCToKhaiInfo model, whose SheetInfos are indexed like the
 * spread's Sheets; the only instance state is the fixed sheet indexes, cell id strings and column
 * numbers set when the object is created. Cell positions appear in three forms: letter_number
 * strings turned into column/row pairs by GeneralFunctions.ArrayCellId, one-based template indexes
 * from the model that are reduced by 1, and hard-coded zero-based row numbers. Most methods log
 * and swallow exceptions, so a failure part way through leaves the later steps of that method
 * undone, while a few helpers rethrow to their caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using FarPoint.Win.Spread;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;
namespace TAX.HTKK.Business
{
    /// <summary>
    /// Keeps no per-call state: every method works on the spread and model objects it is given, and
    /// the fields below are constant positions, so one instance can serve repeated calls. Creating
    /// an instance runs HTKKFile.ColumnLettersToIndex once per column field.
    /// </summary>
    public class Gtgt01ViewNckt250
    {
        #region "Declare Variable"
        /// <summary>
        /// Fills the adjustment summary on the supplementary sheet for the ct40 and ct43 items. For
        /// each item it takes the value currently shown on the main sheet (Init) and the value
        /// stored in KHBS_LanTruoc (New), and writes New, Init and Init minus New into the ct4, ct5
        /// and ct6 cells whose paths end in that item. An item whose path is missing from
        /// KHBS_LanTruoc leaves its three target cells untouched.
        /// </summary>
        public void TongHopDieuChinhSoThuePhaiNopTang(FpSpread winFpSpread, HTKKCMCSheetInfo KHBS_LanTruoc, HTKKCMCSheetInfo sKHBSInfo)
        {
            try
            {
                // sheetIdxKHBS is an instance field initialised when the object is created, so it
                // already holds its index here even though it is declared further down.
                FarPoint.Win.Spread.SheetView sViewBoSung = winFpSpread.Sheets[sheetIdxKHBS];
                FarPoint.Win.Spread.SheetView sViewTK = winFpSpread.Sheets[0];
                // Nullable so the checks below can tell an item that was never found from one
                // whose value is zero.
                double? ct40Init = null, ct40New = null, ct43Init = null, ct43New = null;
                for (int i = 0; i < KHBS_LanTruoc.StaticCells.Count; i++)
                {
                    // Paths are compared exactly; if the same path occurs twice, the later entry
                    // overwrites both values.
                    if (KHBS_LanTruoc.StaticCells[i].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct40")
                    {
                        // The template indexes are one-based, hence the minus 1. The unboxing cast
                        // throws when the cell is empty or holds anything other than a double; the
                        // catch then logs it and nothing at all is written to the supplementary
                        // sheet.
                        ct40Init = (double)sViewTK.Cells[KHBS_LanTruoc.StaticCells[i].CellTemplate.RowIndex - 1, KHBS_LanTruoc.StaticCells[i].CellTemplate.ColIndex - 1].Value;
                        // The stored value is a string; double.Parse throws on an empty or
                        // non-numeric string, with the same outcome as a failed cast above.
                        ct40New = double.Parse(KHBS_LanTruoc.StaticCells[i].Value);
                    }
                    else if (KHBS_LanTruoc.StaticCells[i].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct43")
                    {
                        ct43Init = (double)sViewTK.Cells[KHBS_LanTruoc.StaticCells[i].CellTemplate.RowIndex - 1, KHBS_LanTruoc.StaticCells[i].CellTemplate.ColIndex - 1].Value;
                        ct43New = double.Parse(KHBS_LanTruoc.StaticCells[i].Value);
                    }
                }
                // ct40New is assigned in the same branch as ct40Init, so testing Init alone shows
                // that both were read from the same matched cell.
                if (ct40Init != null)
                {
                    for (int j = 0; j < sKHBSInfo.StaticCells.Count; j++)
                    {
                        if (sKHBSInfo.StaticCells[j].Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct40/ct4")
                        {
                            sViewBoSung.Cells[sKHBSInfo.StaticCells[j].CellTemplate.RowIndex - 1, sKHBSInfo.StaticCells[j].CellTemplate.ColIndex - 1].Value = ct40New;
                        }
                        else if (sKHBSInfo.StaticCells[j].Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct40/ct5")
                        {
                            sViewBoSung.Cells[sKHBSInfo.StaticCells[j].CellTemplate.RowIndex - 1, sKHBSInfo.StaticCells[j].CellTemplate.ColIndex - 1].Value = ct40Init;
                        }
                        else if (sKHBSInfo.StaticCells[j].Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct40/ct6")
                        {
                            // Difference Init minus New: 500 shown on the main sheet and 300
                            // stored give 200. The nullable subtraction cannot meet a null here
                            // because both values were set together.
                            sViewBoSung.Cells[sKHBSInfo.StaticCells[j].CellTemplate.RowIndex - 1, sKHBSInfo.StaticCells[j].CellTemplate.ColIndex - 1].Value = ct40Init - ct40New;
                        }
                    }
                }
                // Handled independently of ct40, so either item can be filled while the other is
                // absent.
                if (ct43Init != null)
                {
                    for (int j = 0; j < sKHBSInfo.StaticCells.Count; j++)
                    {
                        if (sKHBSInfo.StaticCells[j].Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct43/ct4")
                        {
                            sViewBoSung.Cells[sKHBSInfo.StaticCells[j].CellTemplate.RowIndex - 1, sKHBSInfo.StaticCells[j].CellTemplate.ColIndex - 1].Value = ct43New;
                        }
                        else if (sKHBSInfo.StaticCells[j].Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct43/ct5")
                        {
                            sViewBoSung.Cells[sKHBSInfo.StaticCells[j].CellTemplate.RowIndex - 1, sKHBSInfo.StaticCells[j].CellTemplate.ColIndex - 1].Value = ct43Init;
                        }
                        else if (sKHBSInfo.StaticCells[j].Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct43/ct6")
                        {
                            sViewBoSung.Cells[sKHBSInfo.StaticCells[j].CellTemplate.RowIndex - 1, sKHBSInfo.StaticCells[j].CellTemplate.ColIndex - 1].Value = ct43Init - ct43New;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Writes made before a failure stay in the sheet; the caller gets no signal.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        //Check kỳ kê khai
        public string CheckPeriod(HTKKPeriodInfo PeriodInfo, XmlNode TTinChungNode)
        {
            string obj = string.Empty;
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                obj = string.Empty; ;
            }
            return obj;
        }
        #endregion

        #region "Declare variable execute data trên control"
        //Idx các sheet
        int sheetIdxKHBS = 7;
        /// <summary>
        /// Sheet index of the appendix handled by checkPL_MGT_ND92 and FinishImportXML. The same
        /// number indexes FpSpread.Sheets, ToKhaiInfo.SheetInfos, the TabStrip and the levelWarning
        /// dictionary, so all four must stay aligned.
        /// </summary>
        int sheetIdxPL_MGT = 6;

        /// <summary>
        /// Cell ids written as column letters, underscore and row number;
        /// GeneralFunctions.ArrayCellId turns them into numeric positions through the CellId_
        /// properties below.
        /// </summary>
        string cellId_maTieuMuc = "L_14";
        string cellId_ckbGiaHan = "B_18";
        string cellId_cbbGiaHan = "D_20";
        string cellId_maGiaHan = "P_20";

        //Sheet tờ khai
        string cellId_ct21 = "I_23";
        string cellId_ct22 = "L_24";
        string cellId_ct26 = "J_30";
        string cellId_ct29 = "J_32";
        string cellId_ct30 = "J_33";
        string cellId_ct31 = "L_33";
        string cellId_ct32 = "J_34";
        string cellId_ct33 = "L_34";
        string cellId_ct32a = "J_35";
        string cellId_ct34 = "J_36";

        //Sheet PL1.2
        string cellId_ct39 = "L_41";
        /// <summary>
        /// Unlike the ids above, this is plain formula text with no underscore. It is assigned to
        /// Formula rather than parsed by ArrayCellId, so it refers to cell M54 of whichever sheet
        /// receives the formula.
        /// </summary>
        string strCellId_01_5_tong6 = "M54";

        //Build ODRColumn

        int odrColC = HTKKFile.ColumnLettersToIndex("C");
        /// <summary>
        /// Column numbers are kept in the form ColumnLettersToIndex returns. Every cell access
        /// subtracts 1, while CellChange_0 and CellChange_1 compare them directly with the
        /// one-based iCol of the change event.
        /// </summary>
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
        #region "Declare CellIDs"
        /// <summary>
        /// Each getter parses its string again on every access. Callers use element 1 as the row
        /// and element 0 as the column, as in Cells[id[1], id[0]].
        /// </summary>
        private int[] CellId_maTieuMuc
        {
            get { return GeneralFunctions.ArrayCellId(cellId_maTieuMuc); }
        }
        private int[] CellId_ckbGiaHan
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ckbGiaHan); }
        }
        private int[] CellId_cbbGiaHan
        {
            get { return GeneralFunctions.ArrayCellId(cellId_cbbGiaHan); }
        }
        private int[] CellId_maGiaHan
        {
            get { return GeneralFunctions.ArrayCellId(cellId_maGiaHan); }
        }
        private int[] CellId_ct21
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct21); }
        }
        private int[] CellId_ct22
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct22); }
        }
        private int[] CellId_ct26
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct26); }
        }
        private int[] CellId_ct29
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct29); }
        }
        private int[] CellId_ct30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct30); }
        }
        private int[] CellId_ct31
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct31); }
        }
        private int[] CellId_ct32
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct32); }
        }
        private int[] CellId_ct33
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct33); }
        }
        private int[] CellId_ct32a
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct32a); }
        }
        private int[] CellId_ct34
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct34); }
        }
        private int[] CellId_ct39
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct39); }
        }

        #endregion "Declare CellIDs"

        #region "Auto bind ,Set dữ liệu mặc định trên tờ khai XML"
        /// <summary>
        /// Set dữ liệu mặc định
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            // Every step below sits in this one try block. An exception in any of them (a missing
            // catalogue file, a null TieuMucHachToanVal, an unparsable number) is logged and all
            // later steps are skipped.
            try
            {
                // *** Gia hạn ***
                bool ckbGiaHan = false;
                // The cast throws when the checkbox cell is empty or not a bool. That failure is
                // logged and the box is treated as unticked, which locks the combo below.
                try
                {
                    ckbGiaHan = (bool)sView.Cells[CellId_ckbGiaHan[1], CellId_ckbGiaHan[0]].Value;
                }
                catch (Exception ex)
                {
                    HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                }
                // Gia hạn đơn vị cấp trên
                if (ckbGiaHan)
                    sView.Cells[CellId_cbbGiaHan[1], CellId_cbbGiaHan[0]].Locked = false;
                else
                    sView.Cells[CellId_cbbGiaHan[1], CellId_cbbGiaHan[0]].Locked = true;

                // Writes 1 for declaration type "C" and 0 for any other type, including "B".
                var posCol = GeneralFunctions.ArrayCellId("K_53");
                sView.Cells[posCol[1], posCol[0]].Value = (PeriodInfo.LoaiToKhai == "C" ? 1 : 0);

                var posCoListTieuMuc = GeneralFunctions.ArrayCellId("N_14");
                sView.Cells[posCoListTieuMuc[1], posCoListTieuMuc[0]].Text = PeriodInfo.TieuMucHachToanVal;

                var posColTenTieuMuc = GeneralFunctions.ArrayCellId("M_14");
                // getTenNNKD looks the name up in a catalogue file; an unmatched code leaves the
                // cell empty.
                sView.Cells[posColTenTieuMuc[1], posColTenTieuMuc[0]].Text = getTenNNKD(PeriodInfo.TieuMucHachToanVal);

                // Chooses the code for L_14 from the selected value: "01" or "09" give "1705",
                // "05" or "08" give "1704", and anything else, including an empty string, gives
                // "1701". A null value throws on Equals and ends the method through the outer
                // catch.
                if (PeriodInfo.TieuMucHachToanVal.Equals("01") || PeriodInfo.TieuMucHachToanVal.Equals("09"))
                {
                    var posCoNDKT = GeneralFunctions.ArrayCellId("L_14");
                    sView.Cells[posCoNDKT[1], posCoNDKT[0]].Text = "1705";
                }
                else if (PeriodInfo.TieuMucHachToanVal.Equals("05") || PeriodInfo.TieuMucHachToanVal.Equals("08"))
                {
                    var posCoNDKT = GeneralFunctions.ArrayCellId("L_14");
                    sView.Cells[posCoNDKT[1], posCoNDKT[0]].Text = "1704";
                }
                else
                {
                    var posCoNDKT = GeneralFunctions.ArrayCellId("L_14");
                    sView.Cells[posCoNDKT[1], posCoNDKT[0]].Text = "1701";
                }
                // *** Check box 21 ***
                bool IsHaveKeKhaiBoSung = false;
                // Bind mode: passing true skips the confirmation dialog, so a ticked box zeroes
                // and locks its cells at once, and the return value is ignored.
                XuLyCheckboxCt21(sView.FpSpread, true, ToKhaiInfo, TTinChung.mst, DicSheet);

                // Zero-based row 23 is spreadsheet row 24. colIndex is column L and idxCol is
                // column P, which matches the "P24" formula set below.
                int rowIndex = 23;
                int colIndex = odrColL - 1;
                int idxCol = odrColP - 1;

                // Value of the same item read from an earlier saved file, or null when no file
                // matches. This call rethrows, so a read failure ends binding here.
                double? val43PreperiodInNew = GetPreperiod_CT43Value(PeriodInfo, ToKhaiInfo, HeaderInfo);
                // For the first month or first quarter of the year this test names, the
                // carried-over value is forced to 0 whatever was found. Thang and Quy values that
                // fail to convert count as 0 and do not match.
                if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) == 2021 && (ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) == 1 || ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0) == 1))
                {
                    sView.Cells[rowIndex, idxCol].Value = 0;
                }
                else
                    sView.Cells[rowIndex, idxCol].Value = val43PreperiodInNew == null ? 0 : val43PreperiodInNew.GetValueOrDefault(0);

                // When the data comes from a saved file, or the type is "B", L24 keeps its own
                // value. Otherwise it becomes a formula that mirrors P24, the carried-over value
                // written just above.
                if (ToKhaiInfo.SheetInfos[0].IsReadDataFile || PeriodInfo.LoaiToKhai == "B")
                {
                    sView.Cells[rowIndex, colIndex].ResetFormula();
                }
                else
                {
                    sView.Cells[rowIndex, colIndex].Formula = "P24";

                }

                // For type "C", ct39 follows the M54 total only when the sheet-1 model exists. For
                // type "B" it gets the same formula under that condition and is locked in every
                // case. Other types leave ct39 unchanged.
                if (ToKhaiInfo.SheetInfos[1] != null && PeriodInfo.LoaiToKhai == "C")
                {
                    sView.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = strCellId_01_5_tong6;
                }
                else if (PeriodInfo.LoaiToKhai == "B")
                {
                    if (ToKhaiInfo.SheetInfos[1] != null)
                    {
                        sView.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = strCellId_01_5_tong6;
                    }
                    sView.Cells[CellId_ct39[1], CellId_ct39[0]].Locked = true;
                }

                //Đặt các công thức G12, G14
                sView.FpSpread.Sheets[2].Cells[GeneralFunctions.ArrayCellId("G_12")[1], GeneralFunctions.ArrayCellId("G_12")[0]].Formula = "'" + sView.SheetName + "'!L45";
                // This line and the one above point G12 and G14 on sheet 2 at main-sheet cells L45
                // and J36. The sheet name is wrapped in single quotes so the reference still
                // parses if the name contains spaces.
                sView.FpSpread.Sheets[2].Cells[GeneralFunctions.ArrayCellId("G_14")[1], GeneralFunctions.ArrayCellId("G_14")[0]].Formula = "'" + sView.SheetName + "'!J36";
                // Applies the rule that forces and locks L47 while L45 is non-zero; see
                // XuLyChiTieu40.
                XuLyChiTieu40(sView, ToKhaiInfo.SheetInfos[0], true);
                // For type "B" the formula set above is replaced. With sheet 1 visible, ct39 gets
                // a fixed value from the model; otherwise it is only locked.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    //Đặt giá trị mặc định cho PL5
                    if (sView.FpSpread.Sheets[1].Visible)
                    {
                        // Index 20 of the main sheet's static cells is the source. double.Parse
                        // throws on an empty value, which the outer catch logs, leaving ct39 with
                        // the formula set above.
                        double sumPL1_5 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[20].Value);
                        sView.Cells[CellId_ct39[1], CellId_ct39[0]].ResetFormula();
                        sView.Cells[CellId_ct39[1], CellId_ct39[0]].Value = sumPL1_5;
                    }
                    else
                    {
                        sView.Cells[CellId_ct39[1], CellId_ct39[0]].Locked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged only; the caller cannot tell that binding stopped early.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Called after an XML import to restore derived display values. Unlike AutoBindData_0, it
        /// passes errors on after logging.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                // Static cell 37 of the main-sheet model is tested on the next line: any non-empty
                // value ticks the B_18 checkbox, and an empty or null value clears it.
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];

                // Tich gia han neu co ngay cuoi cung nop hs
                sView.Cells[GeneralFunctions.ArrayCellId("B_18")[1], GeneralFunctions.ArrayCellId("B_18")[0]].Value = !string.IsNullOrEmpty(sInfoTK.StaticCells[37].Value);

                // The appendix model may be null when the import has no such appendix. The spread
                // sheet is fetched either way but is only used inside the null check.
                HTKKCMCSheetInfo sInfoMGT = ToKhaiInfo.SheetInfos[sheetIdxPL_MGT];
                SheetView sViewMGT = winFpSpread.Sheets[sheetIdxPL_MGT];
                if (sInfoMGT != null)
                {
                    List<HTKKCMCTableInfo> lTables = sInfoMGT.Tables;
                    // Zero-based indexes of columns C, D, E and I, in that order.
                    int odrCol3 = HTKKFile.ColumnLettersToIndex("C") - 1;
                    int odrCol5 = HTKKFile.ColumnLettersToIndex("D") - 1;
                    int odrCol10 = HTKKFile.ColumnLettersToIndex("E") - 1;
                    int odr18A = HTKKFile.ColumnLettersToIndex("I") - 1;

                    int iCol = 0;
                    for (int i = 0; i < lTables.Count; i++)
                    {
                        // iCol holds the zero-based first data row of table i; row j of the table
                        // is iCol + j.
                        iCol = lTables[i].Location.DataLocationTemplateRowStart - 1;
                        HTKKCMCRowInfo rInfo = lTables[i].RowsInfo;
                        List<HTKKCMCRowValue> lRVL = lTables[i].RowsValues;
                        for (int j = 0; j < lRVL.Count; j++)
                        {
                            string ma_col3 = sViewMGT.Cells[iCol + j, odrCol3].Text;
                            string ma_18A = sViewMGT.Cells[iCol + j, odr18A].Text;
                            // Fills column E with the name that matches the code in column I.
                            // getTenThueSuat reopens and parses the catalogue file for each row,
                            // and an unknown code writes an empty string.
                            sViewMGT.Cells[iCol + j, odrCol10].Text = getTenThueSuat(ma_18A);

                        }
                    }
                }
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                // Unlike most methods here, the failure is passed on to the caller after logging.
                throw e;
            }
        }


        /// <summary>
        /// Looks up a name by code in DM_thue_suat_01_GTGT.xml under HTKKConfig.INTERFACE_INI. Each
        /// Item element's Value attribute is split on "###", and the method returns the second part
        /// of the first entry whose first part equals the code: Value "A###B" with code "A" returns
        /// "B". No match gives an empty string. A missing file, or an Item without a Value
        /// attribute, throws to the caller because there is no catch.
        /// </summary>
        private string getTenThueSuat(string maThueSuat)
        {
            string result = "";
            XmlDataDocument dataDocument = new XmlDataDocument();
            // With no resolver, loading does not fetch external entities or DTDs referenced by the
            // file.
            dataDocument.XmlResolver = null;
            using (FileStream fs = new FileStream(HTKKConfig.INTERFACE_INI + "\\DM_thue_suat_01_GTGT.xml", FileMode.Open, FileAccess.Read))
                dataDocument.Load(fs);
            var nodeList = dataDocument.GetElementsByTagName("Item");
            Dictionary<string, string> listDic = new Dictionary<string, string>();
            foreach (XmlNode node in nodeList)
            {
                string value = node.Attributes["Value"].Value;
                // The pattern contains no regex metacharacters, so it splits on the literal text.
                // Entries with fewer than two parts are skipped.
                string[] arrValue = Regex.Split(value, "###");
                if (arrValue.Length >= 2)
                {
                    if (maThueSuat == arrValue[0])
                    {
                        result = arrValue[1];
                        break;
                    }
                }

            }
            return result;
        }
        #endregion

        #region "Valid du lieu truoc khi tao file XML"
        //Valid du lieu truoc khi tao file xml
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, HTKK.Utilities.Entity.HTKKHeaderInfo HeaderInfo, Dictionary<int,int> levelWarning)
        {
            // Runs the per-sheet checks on sheets 0 to 6 in order. Each check marks cells, colours
            // its own tab and catches its own exceptions, so one failing check does not stop the
            // rest.
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            checkPL1_5(winFpSpread.Sheets[1], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL1_6(winFpSpread.Sheets[2], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL1_7(winFpSpread.Sheets[3], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL1_1TD(winFpSpread.Sheets[4], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL1_2TD(winFpSpread.Sheets[5], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            checkPL_MGT_ND92(winFpSpread.Sheets[sheetIdxPL_MGT], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            // Returns true whenever execution reaches here; the outcome of validation is carried
            // by cell and tab colours, not by this value.
            return true;
        }


        //Hàm kiểm tra các loại thông báo khi click nút "OK"
        public bool SetActivePrintSheet_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {

            try
            {
                // Returns true when any data row of the first table on sheet 1 has an empty value
                // in the column of the row template's fourth cell, stopping at the first such row.
                // Returns false when every row has a value or there are no rows. Any exception
                // also yields true.
                bool error = false;
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tableinfo = sInfo.Tables[0];
                int iRow = tableinfo.Location.DataLocationTemplateRowStart - 1;
                HTKKCMCRowInfo rInfo = tableinfo.RowsInfo;
                string strValue = "";
                // The template column index is one-based, hence the minus 1.
                int columnIndex = rInfo.Cells[3].CellTemplate.ColIndex - 1;
                for (int i = 0; i < tableinfo.RowsValues.Count; i++)
                {
                    strValue = sView.Cells[iRow + i, columnIndex].Text;
                    if (HTKKFormater.isNullString(strValue))
                    {
                        error = true;
                        break;
                    }
                }
                return error;
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                // A failure gives the same result as finding an empty cell.
                return true;
            }
        }
        //Nội dung check Tờ khai chính
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo,Dictionary<int,int> levelWarning)
        {
            // Checks the main sheet. The extension combo must be filled when its checkbox is
            // ticked. When the model has no sheet-6 appendix, two amounts must also lie near fixed
            // fractions of their bases. The worst result sets the colour of tab 0.
            try
            {
                int level = 0;
                // Starting level comes from the caller's dictionary, or 0 when the key is absent.
                // The method raises the level but never writes it back, so the result shows only
                // through the tab colour.
                levelWarning.TryGetValue(0, out level);
                int odrCol9 = odrColI - 1;
                int odrCol10 = odrColJ - 1;
                int odrColL = this.odrColL - 1;
                int odrCol11 = odrColK - 1;
                // Hard-coded zero-based rows. iRow26 and iRow32 are the same row, as are iRow29
                // and iRow33; they are read in different columns, J for the bases and L for the
                // amounts.
                int iRow = 23;
                int iRow26 = 32;
                int iRow32 = 32;
                int iRow29 = 33;
                int iRow33 = 33;
                int iRow34 = 50;

                double val26 = Convert.ToDouble(sView.Cells[iRow26, odrCol10].Value);
                double val32 = Convert.ToDouble(sView.Cells[iRow32, odrColL].Value);
                double val29 = Convert.ToDouble(sView.Cells[iRow29, odrCol10].Value);
                double val33 = Convert.ToDouble(sView.Cells[iRow33, odrColL].Value);
                string strTieuMuc = sView.Cells[iRow34, odrCol11].Text;

                //Valid Gia hạn
                bool ckbGiaHan = false;
                // Same tolerant read as in AutoBindData_0: an unreadable checkbox counts as
                // unticked.
                try
                {
                    ckbGiaHan = (bool)sView.Cells[CellId_ckbGiaHan[1], CellId_ckbGiaHan[0]].Value;
                }
                catch (Exception ex)
                {
                    HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                }
                string cbbGiaHan = sView.Cells[CellId_cbbGiaHan[1], CellId_cbbGiaHan[0]].Text;
                // Error when the box is ticked but no extension choice is made; otherwise any
                // earlier mark is cleared. This sets level 2 outright, whatever level was seeded.
                if (ckbGiaHan && string.IsNullOrEmpty(cbbGiaHan))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_cbbGiaHan[1], CellId_cbbGiaHan[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_64")),0);
                    level = 2;
                }
                else
                    HTKKFile.RemoveValidate(sView, CellId_cbbGiaHan[1], CellId_cbbGiaHan[0]);



                HTKKCMCSheetInfo infoMGT = ToKhaiInfo.SheetInfos[sheetIdxPL_MGT];
                // The two ratio warnings apply only when the sheet-6 appendix model is null. When
                // the appendix exists, checkPL_MGT_ND92 handles L33 and L34 with its own formulas.
                if (infoMGT == null)
                {
                    // The tolerance is 0.01% of the base, capped at 100000. Base 1,000,000 gives
                    // tolerance 100 and an expected 5% amount of 50,000, so any amount outside
                    // 49,900 to 50,100 is flagged. Base 0 gives tolerance 0, so only an amount of
                    // 0 passes.
                    double minval26 = Math.Abs(val26) * 0.0001 < 100000 ? Math.Abs(val26) * 0.0001 : 100000;
                    if (Math.Abs(val32) > Math.Abs(val26) * 0.05 + minval26 || Math.Abs(val32) < (Math.Abs(val26) * 0.05 - minval26))
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView, iRow32, odrColL, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")));
                        // A warning only lifts the level from 0 to 1; it never lowers an error
                        // already at 2.
                        if (level == 0) level = 1;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, iRow32, odrColL);
                    double minval29 = Math.Abs(val29) * 0.0001 < 100000 ? Math.Abs(val29) * 0.0001 : 100000;
                    // Same test with a 10% fraction: base 2,000,000 gives tolerance 200 and
                    // accepts 199,800 to 200,200.
                    if (Math.Abs(val33) > Math.Abs(val29) * 0.1 + minval29 || Math.Abs(val33) < (Math.Abs(val29) * 0.1 - minval29))
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView, iRow33, odrColL, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16")));
                        if (level == 0) level = 1;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, iRow33, odrColL);
                }
                // Pink for level 2, yellow for 1, white otherwise; a seeded level above 2 or below
                // 0 also ends up white.
                if (level == 2) sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (level == 1) sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        //Nội dung check PL1.5
        private void checkPL1_5(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Checks the data rows of sheet 1, but only rows whose eight values
            // GeneralFunctions.HaveToValidateRow accepts. A checked row needs its first, third,
            // fourth and fifth template cells filled, a positive number in the seventh, and a
            // readable date in the second that is not after today.
            try
            {
                int level = 0;
                levelWarning.TryGetValue(1, out level);
                // A hidden sheet returns before its tab colour is touched, so the tab keeps
                // whatever colour it had.
                if (!sView.FpSpread.Sheets[1].Visible) return;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo info = sInfo.Tables[0];
                int iRow = info.Location.DataLocationTemplateRowStart - 1;
                HTKKCMCRowInfo rInfo = info.RowsInfo;

                // Columns come from the row template, one-based, hence minus 1; template cell i
                // feeds data[i].
                int iCol = rInfo.Cells[0].CellTemplate.ColIndex - 1;
                int odrColDayAdd = rInfo.Cells[1].CellTemplate.ColIndex - 1;
                int iCol5 = rInfo.Cells[2].CellTemplate.ColIndex - 1;
                int iCol6 = rInfo.Cells[3].CellTemplate.ColIndex - 1;
                int iCol7 = rInfo.Cells[4].CellTemplate.ColIndex - 1;
                int iCol8 = rInfo.Cells[5].CellTemplate.ColIndex - 1;
                int iCol9 = rInfo.Cells[6].CellTemplate.ColIndex - 1;
                int iCol10 = rInfo.Cells[7].CellTemplate.ColIndex - 1;

                string[] data = new string[8];
                for (int i = 0; i < info.RowsValues.Count; i++)
                {
                    data[0] = sView.Cells[iRow + i, iCol].Text;
                    data[1] = sView.Cells[iRow + i, odrColDayAdd].Text;
                    data[2] = sView.Cells[iRow + i, iCol5].Text;
                    data[3] = sView.Cells[iRow + i, iCol6].Text;
                    data[4] = sView.Cells[iRow + i, iCol7].Text;
                    data[5] = sView.Cells[iRow + i, iCol8].Text;
                    data[6] = sView.Cells[iRow + i, iCol9].Text;
                    data[7] = sView.Cells[iRow + i, iCol10].Text;
                    // Rows the helper rejects are treated as unused and their earlier marks are
                    // cleared. The iCol8 and iCol10 columns are neither marked nor cleared by this
                    // method.
                    bool validateRow = GeneralFunctions.HaveToValidateRow(rInfo, data);
                    if (!validateRow)
                    {
                        HTKKFile.RemoveValidate(sView, iRow + i, iCol);
                        HTKKFile.RemoveValidate(sView, iRow + i, odrColDayAdd);
                        HTKKFile.RemoveValidate(sView, iRow + i, iCol5);
                        HTKKFile.RemoveValidate(sView, iRow + i, iCol6);
                        HTKKFile.RemoveValidate(sView, iRow + i, iCol7);
                        HTKKFile.RemoveValidate(sView, iRow + i, iCol9);
                    }
                    else
                    {
                        // The first and third values are tested with isNullString, and the next
                        // two by re-reading their cells with string.IsNullOrEmpty. Each empty one
                        // is marked with the same message and raises the level to error.
                        if (HTKKFormater.isNullString(data[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iRow + i, iCol, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")),0);
                            level = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, iRow + i, iCol);
                        }
                        if (HTKKFormater.isNullString(data[2]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iRow + i, iCol5, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")),0);
                            level = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, iRow + i, iCol5);
                        }
                        if (string.IsNullOrEmpty(sView.Cells[iRow + i, iCol6].Text))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iRow + i, iCol6, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")),0);
                            level = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, iRow + i, iCol6);
                        if (string.IsNullOrEmpty(sView.Cells[iRow + i, iCol7].Text))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iRow + i, iCol7, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")),0);
                            level = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, iRow + i, iCol7);
                        double valCol9 = Convert.ToDouble(sView.Cells[iRow + i, iCol9].Value);
                        if (valCol9 > 0)
                        {
                            HTKKFile.RemoveValidate(sView, iRow + i, iCol9);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iRow + i, iCol9, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")),0);
                            level = 2;
                        }
                        string strCol2 = sView.Cells[iRow + i, odrColDayAdd].Text;
                        if (!string.IsNullOrEmpty(strCol2))
                        {
                            // The out flag reports whether the text parsed. For an unreadable date
                            // the message is looked up by the code "0071" rather than by a cell
                            // position.
                            bool blnFormat = false; DateTime dateCol = HTKKFormater.ConvertToDateTime(strCol2, out blnFormat);
                            if (!blnFormat)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, iRow + i, odrColDayAdd, HTKKFile.GetMessage("0071"),0);
                                level = 2;
                            }
                            else
                            {
                                // Compared with today's local date, so today's date passes and
                                // tomorrow's fails.
                                if (dateCol > DateTime.Now.Date)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iRow + i, odrColDayAdd, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_55")),0);
                                    level = 2;
                                }
                                else
                                    HTKKFile.RemoveValidate(sView, iRow + i, odrColDayAdd);
                            }
                        }
                        else
                        {
                            // The date is required, so an empty cell is an error too.
                            HTKKFile.SetNodeBackGroundPink(sView, iRow + i, odrColDayAdd, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")),0);
                            level = 2;
                        }
                    }
                }
                if (level == 2) sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if(level == 1)sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        //Nội dung check PL1.6
        private void checkPL1_6(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Checks sheet 2. Each row accepted by HaveToValidateRow needs columns C, E and F
            // filled, and a valid tax code in column D when D is filled. The method then ties two
            // static cells of the sheet to main-sheet cell L45.
            try
            {
                int level = 0;
                levelWarning.TryGetValue(2, out level);
                if (!sView.FpSpread.Sheets[2].Visible) return;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[2];
                HTKKCMCTableInfo info = sInfo.Tables[0];
                int iRow = info.Location.DataLocationTemplateRowStart - 1;

                // The helper receives the eleven values in this order: C, D, E, F, L, G, H, I, J,
                // K, M.
                string[] data = new string[11];
                for (int i = 0; i < info.RowsValues.Count; i++)
                {
                    data[0] = sView.Cells[iRow + i, odrColC - 1].Text;
                    data[1] = sView.Cells[iRow + i, odrColD - 1].Text;
                    data[2] = sView.Cells[iRow + i, odrColE - 1].Text;
                    data[3] = sView.Cells[iRow + i, odrColF - 1].Text;
                    data[4] = sView.Cells[iRow + i, odrColL - 1].Text;
                    data[5] = sView.Cells[iRow + i, odrColG - 1].Text;
                    data[6] = sView.Cells[iRow + i, odrColH - 1].Text;
                    data[7] = sView.Cells[iRow + i, odrColI - 1].Text;
                    data[8] = sView.Cells[iRow + i, odrColJ - 1].Text;
                    data[9] = sView.Cells[iRow + i, odrColK - 1].Text;
                    data[10] = sView.Cells[iRow + i, odrColM - 1].Text;
                    bool validateRow = GeneralFunctions.HaveToValidateRow(info.RowsInfo, data);
                    if (!validateRow)
                    {
                        // For rows the helper rejects, only the C and D marks are cleared.
                        HTKKFile.RemoveValidate(sView, iRow + i, odrColC - 1);
                        HTKKFile.RemoveValidate(sView, iRow + i, odrColD - 1);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(data[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iRow + i, odrColC - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")),0);
                            level = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, iRow + i, odrColC - 1);
                        // An empty D is allowed; only a non-empty value goes to
                        // ValidateBase.CheckMaSoThue.
                        if (!string.IsNullOrEmpty(data[1]))
                        {
                            if (!ValidateBase.CheckMaSoThue(data[1]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, iRow + i, odrColD - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_82")),0);
                                level = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, iRow + i, odrColD - 1);
                            }
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, iRow + i, odrColD - 1);
                        }
                        if (string.IsNullOrEmpty(data[2]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iRow + i, odrColE - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")),0);
                            level = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, iRow + i, odrColE - 1);

                        if (string.IsNullOrEmpty(data[3]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iRow + i, odrColF - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")),0);
                            level = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, iRow + i, odrColF - 1);
                    }

                }
                //Validate Pb khấu trừ

                string strCtieu = sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_45")[1], GeneralFunctions.ArrayCellId("L_45")[0]].Text;
                // Find returns null when a path is missing. The later member access then throws
                // into the catch, which skips the tab colouring.
                HTKKCMCCellInfo minfo = sInfo.StaticCells.Find(cell => cell.Path.Equals("PL01_6_GTGT/PBoGTGTKhongHTKT/ct16"));
                HTKKCMCCellInfo minfo2 = sInfo.StaticCells.Find(cell => cell.Path.Equals("PL01_6_GTGT/PBoGTGTKhongHTKT/ct18"));
                // Text comparison: only the exact text "0" in L45 enables the two checks below.
                if (strCtieu == "0")
                {
                    // The stored ct16 value must be the string "0"; any other text, including an
                    // empty string, is an error.
                    if (minfo.Value != "0")
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, minfo.CellTemplate.RowIndex - 1, minfo.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_96")),0);
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, minfo.CellTemplate.RowIndex - 1, minfo.CellTemplate.ColIndex - 1, true);
                    }
                    // ct18 is converted to an int and must be 0. When it is 0, the mark is cleared
                    // only if cell B_47 on the last sheet reads "1"; otherwise the existing mark
                    // is left as it was.
                    if (ConvertHelpers.ToIntOrDefault(minfo2.Value, 0) != 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, minfo2.CellTemplate.RowIndex - 1, minfo2.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_97")),0);
                        level = 2;
                    }
                    else if (sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[GeneralFunctions.ArrayCellId("B_47")[1], GeneralFunctions.ArrayCellId("B_47")[0]].Text == "1")
                    {
                        HTKKFile.RemoveValidate(sView, minfo2.CellTemplate.RowIndex - 1, minfo2.CellTemplate.ColIndex - 1, true);
                    }
                }
                else
                {
                    // With L45 not "0", ct16 is always cleared, and ct18 again only under the B_47
                    // condition.
                    HTKKFile.RemoveValidate(sView, minfo.CellTemplate.RowIndex - 1, minfo.CellTemplate.ColIndex - 1, true);
                    if (sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[GeneralFunctions.ArrayCellId("B_47")[1], GeneralFunctions.ArrayCellId("B_47")[0]].Text == "1")
                    {
                        HTKKFile.RemoveValidate(sView, minfo2.CellTemplate.RowIndex - 1, minfo2.CellTemplate.ColIndex - 1, true);
                    }
                }
                if (level == 2) sView.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Pink;
                else if(level == 1)sView.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Yellow;
                else sView.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        //Nội dung check PL1.7
        private void checkPL1_7(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Checks sheet 3. Rows accepted by HaveToValidateRow need column C filled. Then the
            // tongCong total must be 0 when main-sheet L45 converts to 0.
            try
            {
                int level = 0;
                levelWarning.TryGetValue(3, out level);
                //level 1 Warning
                //level 2 Pink
                if (!sView.FpSpread.Sheets[3].Visible) return;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[3];
                HTKKCMCTableInfo info = sInfo.Tables[0];
                int iRow = info.Location.DataLocationTemplateRowStart - 1;

                string[] data = new string[8];
                // The seventh value is the template default rather than cell content, so it is the
                // same for every row.
                string val7 = info.RowsInfo.Cells[6].DefaultValue;

                for (int i = 0; i < info.RowsValues.Count; i++)
                {
                    data[0] = sView.Cells[iRow + i, odrColC - 1].Text;
                    data[1] = sView.Cells[iRow + i, odrColD - 1].Text;
                    data[2] = sView.Cells[iRow + i, odrColE - 1].Text;
                    data[3] = sView.Cells[iRow + i, odrColF - 1].Text;
                    data[4] = sView.Cells[iRow + i, odrColI - 1].Text;
                    // Convert.ToString gives an empty string when the cell is empty.
                    data[5] = Convert.ToString(sView.Cells[iRow + i, odrColG - 1].Value);
                    data[6] = val7;
                    data[7] = sView.Cells[iRow + i, odrColJ - 1].Text;
                    bool validateRow = GeneralFunctions.HaveToValidateRow(info.RowsInfo, data);
                    if (!validateRow)
                    {
                        HTKKFile.RemoveValidate(sView, iRow + i, odrColC - 1);
                    }
                    else
                    {

                        if (string.IsNullOrEmpty(data[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iRow + i, odrColC - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")),0);
                            level = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, iRow + i, odrColC - 1);
                    }

                }

                // Unlike checkPL1_6, L45 is read as a value and converted to int, so a cell that
                // converts to 0 enables the check.
                int ctieu = ConvertHelpers.ToIntOrDefault(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_45")[1], GeneralFunctions.ArrayCellId("L_45")[0]].Value, 0);
                HTKKCMCCellInfo minfo = sInfo.StaticCells.Find(cell => cell.Path.Equals("PL01_7_GTGT/tongCong"));
                if (ctieu == 0)
                {
                    // A non-zero total is an error. Otherwise the mark is removed, with no
                    // last-sheet flag involved, unlike checkPL1_6 and checkPL1_2TD.
                    if (ConvertHelpers.ToIntOrDefault(minfo.Value, 0) != 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, minfo.CellTemplate.RowIndex - 1, minfo.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_98")),0);
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, minfo.CellTemplate.RowIndex - 1, minfo.CellTemplate.ColIndex - 1, true);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, minfo.CellTemplate.RowIndex - 1, minfo.CellTemplate.ColIndex - 1, true);
                }
                if (level == 2) sView.FpSpread.TabStrip[3].BackColor = System.Drawing.Color.Pink;
                else if(level == 1)sView.FpSpread.TabStrip[3].BackColor = System.Drawing.Color.Yellow;
                else sView.FpSpread.TabStrip[3].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        //Nội dung check PL01_MGT_ND92
        private void checkPL_MGT_ND92(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Checks the sheet-6 appendix row by row, then compares main-sheet L33 and L34 with
            // figures derived from the appendix. Every row in RowsValues is checked; there is no
            // HaveToValidateRow filter here.
            try
            {
                int level = 0;
                levelWarning.TryGetValue(sheetIdxPL_MGT, out level);
                if (!sView.FpSpread.Sheets[sheetIdxPL_MGT].Visible) return;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[sheetIdxPL_MGT];
                HTKKCMCTableInfo info = sInfo.Tables[0];
                int iRow = info.Location.DataLocationTemplateRowStart - 1;

                string[] data = new string[7];
                Double sum5Percent = 0;
                Double sum10Percent = 0;
                for (int i = 0; i < info.RowsValues.Count; i++)
                {
                    data[0] = sView.Cells[iRow + i, odrColC - 1].Text;//3
                    // Convert.ToString gives an empty string for an empty cell.
                    data[1] = Convert.ToString(sView.Cells[iRow + i, odrColD - 1].Value);//6
                    data[2] = sView.Cells[iRow + i, odrColE - 1].Text;//7
                    data[3] = Convert.ToString(sView.Cells[iRow + i, odrColF - 1].Value);
                    data[4] = Convert.ToString(sView.Cells[iRow + i, odrColG - 1].Value);//9
                    data[5] = sView.Cells[iRow + i, odrColH - 1].Text;//10
                    data[6] = sView.Cells[iRow + i, odrColI - 1].Text;//18A

                    // Marks on C, D and E are cleared first and set again only if still wrong, so
                    // corrected rows lose their old marks.
                    HTKKFile.RemoveValidate(sView, iRow + i, odrColC - 1);
                    HTKKFile.RemoveValidate(sView, iRow + i, odrColD - 1);
                    HTKKFile.RemoveValidate(sView, iRow + i, odrColE - 1);
                    // Column G amounts are summed into two buckets by the exact text of column I,
                    // "5" or "10". Any other text, such as "5%", is counted in neither.
                    if (data[6] == "5")
                    {
                        sum5Percent += ConvertHelpers.ConvertToDouble(data[4]);
                    }
                    if (data[6] == "10")
                    {
                        sum10Percent += ConvertHelpers.ConvertToDouble(data[4]);
                    }
                    if (string.IsNullOrEmpty(data[0]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iRow + i, odrColC - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")),0);
                        level = 2;
                    }
                    // Column D is read as a value; one that converts to 0, including an empty
                    // cell, is flagged.
                    if (ConvertHelpers.ConvertToDouble(data[1]) == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iRow + i, odrColD - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")),0);
                        level = 2;
                    }
                    if (string.IsNullOrEmpty(data[2]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iRow + i, odrColE - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")),0);
                        level = 2;
                    }
                }
                // Both L cells and their J bases are read from sheet 0, whichever sheet is active.
                Double so33PBU = ConvertHelpers.ConvertToDouble(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_33")[1], GeneralFunctions.ArrayCellId("L_33")[0]].Value);
                Double so34PBU = ConvertHelpers.ConvertToDouble(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_34")[1], GeneralFunctions.ArrayCellId("L_34")[0]].Value);
                Double ct33 = ConvertHelpers.ConvertToDouble(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("J_33")[1], GeneralFunctions.ArrayCellId("J_33")[0]].Value);
                Double ct34 = ConvertHelpers.ConvertToDouble(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("J_34")[1], GeneralFunctions.ArrayCellId("J_34")[0]].Value);
                string ct43_5 = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[14, HTKKFile.ColumnLettersToIndex("B") - 1].Text;
                string ct43_10 = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[15, HTKKFile.ColumnLettersToIndex("B") - 1].Text;
                // Exact equality with no tolerance: L33 must equal 5% of J33 minus the 5 bucket.
                // J33 of 1,000,000 and a 5 bucket of 20,000 require L33 to be exactly 30,000;
                // 30,000.5 is flagged.
                if (so33PBU == ct33 * 0.05 - sum5Percent)
                {
                    HTKKFile.RemoveValidate(sView.FpSpread.Sheets[0], GeneralFunctions.ArrayCellId("L_33")[1], GeneralFunctions.ArrayCellId("L_33")[0]);
                }
                else
                    if (!(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_33")[1], GeneralFunctions.ArrayCellId("L_33")[0]].BackColor == System.Drawing.Color.Pink))
                {
                    // The warning goes on sheet 0. It is skipped when the cell is already pink, so
                    // an error mark there is not turned yellow; tab 0 is not recoloured here.
                    HTKKFile.SetNodeBackGroundYellow(sView.FpSpread.Sheets[0], GeneralFunctions.ArrayCellId("L_33")[1], GeneralFunctions.ArrayCellId("L_33")[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_103")));
                }
                // Same rule for L34, using 10% of J34 and the 10 bucket.
                if (so34PBU == ct34 * 0.1 - sum10Percent)
                {
                    HTKKFile.RemoveValidate(sView.FpSpread.Sheets[0], GeneralFunctions.ArrayCellId("L_34")[1], GeneralFunctions.ArrayCellId("L_34")[0]);
                }
                else
                    if (!(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_34")[1], GeneralFunctions.ArrayCellId("L_34")[0]].BackColor == System.Drawing.Color.Pink))
                {
                    HTKKFile.SetNodeBackGroundYellow(sView.FpSpread.Sheets[0], GeneralFunctions.ArrayCellId("L_34")[1], GeneralFunctions.ArrayCellId("L_34")[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_104")));
                }
                // Only the appendix's own tab reflects errors found in its rows.
                if (level == 2) sView.FpSpread.TabStrip[sheetIdxPL_MGT].BackColor = System.Drawing.Color.Pink;
                else if(level == 1)sView.FpSpread.TabStrip[sheetIdxPL_MGT].BackColor = System.Drawing.Color.Yellow;
                else sView.FpSpread.TabStrip[sheetIdxPL_MGT].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        //Nội dung check PL01_1_TD
        private void checkPL1_1TD(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Checks sheet 4. Rows accepted by HaveToValidateRow need column C filled, and a valid
            // tax code in the template's second column when that column is filled.
            try
            {
                int level = 0;
                levelWarning.TryGetValue(4, out level);
                if (!sView.FpSpread.Sheets[4].Visible) return;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[4];
                HTKKCMCTableInfo info = sInfo.Tables[0];
                int iRow = info.Location.DataLocationTemplateRowStart - 1;
                int iCol2 = info.RowsInfo.Cells[1].CellTemplate.ColIndex - 1;
                int iCol5 = info.RowsInfo.Cells[4].CellTemplate.ColIndex - 1;
                int count = 0;//So dong co tinh thue

                string[] data = new string[5];
                // The fifth value passed to HaveToValidateRow is the template default, the same
                // for every row.
                string val5 = info.RowsInfo.Cells[4].DefaultValue;

                for (int i = 0; i < info.RowsValues.Count; i++)
                {
                    data[0] = sView.Cells[iRow + i, odrColC - 1].Text;
                    data[1] = sView.Cells[iRow + i, iCol2].Text;
                    data[2] = sView.Cells[iRow + i, odrColF - 1].Text;
                    data[3] = sView.Cells[iRow + i, odrColH - 1].Text;
                    data[4] = val5;
                    bool validateRow = GeneralFunctions.HaveToValidateRow(info.RowsInfo, data);
                    if (!validateRow)
                    {
                        HTKKFile.RemoveValidate(sView, iRow + i, odrColC - 1);
                        HTKKFile.RemoveValidate(sView, iRow + i, iCol2);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(data[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iRow + i, odrColC - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")),0);
                            level = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, iRow + i, odrColC - 1);
                        if (!string.IsNullOrEmpty(data[1]))
                        {

                            if (!ValidateBase.CheckMaSoThue(data[1]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, iRow + i, iCol2, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_82")),0);
                                level = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, iRow + i, iCol2);
                            }
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, iRow + i, iCol2);
                        }
                        count++;
                    }
                }
                if(level == 2) sView.FpSpread.TabStrip[4].BackColor = System.Drawing.Color.Pink;
                else if(level == 1)sView.FpSpread.TabStrip[4].BackColor = System.Drawing.Color.Yellow;
                else sView.FpSpread.TabStrip[4].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        //Nội dung check PL01_2_TD
        public void checkPL1_2TD(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Checks sheet 5, which holds several tables, each with header cells and detail rows.
            // A table is checked when its header or any visible detail row has data, as judged by
            // the helper methods. A checked table needs its row-cell-4 percentages to add up to
            // exactly 100 and its required header and row cells filled. Finally the sheet total is
            // tied to main-sheet L45.
            try
            {
                int level = 0;
                levelWarning.TryGetValue(5, out level);
                if (!sView.FpSpread.Sheets[5].Visible) return;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[5];
                List<HTKKCMCTableInfo> tables = sInfo.Tables;
                // Main-sheet L45 converted to int. While it is non-zero, header cell 5 and row
                // cell 5 are mandatory.
                int bk5_35 = ConvertHelpers.ToIntOrDefault(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_45")[1], GeneralFunctions.ArrayCellId("L_45")[0]].Value, 0);

                HTKKCMCCellInfo minfo = sInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_2_TD_GTGT/tongCong"));
                if (tables.Count > 0)
                {
                    HTKKCMCStaticOfTable tblHeader = tables[0].Header;
                    // The header array mixes fixed template defaults from the first table
                    // (positions 0, 3, 6 and 7) with per-table cell values (positions 1, 2, 4 and
                    // 5) filled in the loop.
                    string[] dataHeader = new string[8];
                    //Cac truong dong cua phan Hang hoa
                    string col5 = tables[0].Header.StaticCells[0].DefaultValue;
                    string col8 = tables[0].Header.StaticCells[3].DefaultValue;
                    string col16 = tables[0].Header.StaticCells[6].DefaultValue;
                    string col17 = tables[0].Header.StaticCells[7].DefaultValue;
                    dataHeader[0] = col5;
                    dataHeader[3] = col8;
                    dataHeader[6] = col16;
                    dataHeader[7] = col17;
                    //Cac truong dong chi tiet
                    string[] dataRow = new string[8];
                    // Row array positions 0 and 7 keep template defaults for every row. Position 6
                    // starts as a default but is overwritten from the sheet on each row, and
                    // positions 1 to 5 are read per row.
                    string col20 = tables[0].RowsInfo.Cells[0].DefaultValue;
                    string col27 = tables[0].RowsInfo.Cells[6].DefaultValue;
                    string col28 = tables[0].RowsInfo.Cells[7].DefaultValue;
                    dataRow[0] = col20;
                    dataRow[6] = col27;
                    dataRow[7] = col28;
                    HTKKCMCStaticOfTable staticInfo = new HTKKCMCStaticOfTable();
                    HTKKCMCRowInfo rInfo1 = new HTKKCMCRowInfo();
                    int iRow = 0;
                    for (int j = 0; j < tables.Count; j++)
                    {
                        staticInfo = tables[j].Header;
                        rInfo1 = tables[j].RowsInfo;
                        iRow = tables[j].Location.DataLocationTemplateRowStart - 1;
                        dataHeader[1] = ConvertHelpers.ConvertToString(sView.Cells[staticInfo.StaticCells[1].CellTemplate.RowIndex - 1, staticInfo.StaticCells[1].CellTemplate.ColIndex - 1].Value);
                        dataHeader[2] = ConvertHelpers.ConvertToString(sView.Cells[staticInfo.StaticCells[2].CellTemplate.RowIndex - 1, staticInfo.StaticCells[2].CellTemplate.ColIndex - 1].Value);
                        dataHeader[4] = ConvertHelpers.ConvertToString(sView.Cells[staticInfo.StaticCells[4].CellTemplate.RowIndex - 1, staticInfo.StaticCells[4].CellTemplate.ColIndex - 1].Value);
                        dataHeader[5] = ConvertHelpers.ConvertToString(sView.Cells[staticInfo.StaticCells[5].CellTemplate.RowIndex - 1, staticInfo.StaticCells[5].CellTemplate.ColIndex - 1].Value);
                        // The header test always uses the first table's header definition, with
                        // the current table's values.
                        bool valHeader = GeneralFunctions.HaveToValidateHeaderRow(tblHeader, dataHeader);
                        //Validate Table
                        bool haveForm = false;

                        double sum4Cols = 0;
                        for (int i = 0; i < tables[j].RowsValues.Count; i++)
                        {
                            dataRow[1] = ConvertHelpers.ConvertToString(sView.Cells[iRow + i, rInfo1.Cells[1].CellTemplate.ColIndex - 1].Value);
                            dataRow[2] = ConvertHelpers.ConvertToString(sView.Cells[iRow + i, rInfo1.Cells[2].CellTemplate.ColIndex - 1].Value);
                            dataRow[3] = ConvertHelpers.ConvertToString(sView.Cells[iRow + i, rInfo1.Cells[3].CellTemplate.ColIndex - 1].Value);
                            dataRow[4] = ConvertHelpers.ConvertToString(sView.Cells[iRow + i, rInfo1.Cells[4].CellTemplate.ColIndex - 1].Value);
                            dataRow[5] = ConvertHelpers.ConvertToString(sView.Cells[iRow + i, rInfo1.Cells[5].CellTemplate.ColIndex - 1].Value);
                            dataRow[6] = ConvertHelpers.ConvertToString(sView.Cells[iRow + i, rInfo1.Cells[6].CellTemplate.ColIndex - 1].Value);
                            // Hidden rows never count as filled, even when the helper accepts
                            // their values.
                            bool visible = sView.Cells[iRow + i, rInfo1.Cells[1].CellTemplate.ColIndex - 1].Row.Visible;
                            if (GeneralFunctions.HaveToValidateRow(rInfo1, dataRow) && visible)
                            {
                                haveForm = true;
                            }
                            else if (valHeader)
                            {
                                // When the header has data, an unfilled row's marks are cleared
                                // and the row still falls through to the checks below, so required
                                // cells in empty rows of an active table are flagged.
                                HTKKFile.RemoveValidate(sView, iRow + i, rInfo1.Cells[1].CellTemplate.ColIndex - 1);
                                HTKKFile.RemoveValidate(sView, iRow + i, rInfo1.Cells[2].CellTemplate.ColIndex - 1);
                                HTKKFile.RemoveValidate(sView, iRow + i, rInfo1.Cells[3].CellTemplate.ColIndex - 1);
                                HTKKFile.RemoveValidate(sView, iRow + i, rInfo1.Cells[4].CellTemplate.ColIndex - 1);
                                HTKKFile.RemoveValidateBackGround(sView, iRow + i, rInfo1.Cells[5].CellTemplate.ColIndex - 1);
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, iRow + i, rInfo1.Cells[1].CellTemplate.ColIndex - 1);
                                HTKKFile.RemoveValidate(sView, iRow + i, rInfo1.Cells[2].CellTemplate.ColIndex - 1);
                                HTKKFile.RemoveValidate(sView, iRow + i, rInfo1.Cells[3].CellTemplate.ColIndex - 1);
                                HTKKFile.RemoveValidate(sView, iRow + i, rInfo1.Cells[4].CellTemplate.ColIndex - 1);
                                HTKKFile.RemoveValidateBackGround(sView, iRow + i, rInfo1.Cells[5].CellTemplate.ColIndex - 1);
                                // With neither row data nor header data the row is skipped
                                // entirely and adds nothing to the percentage sum.
                                continue;
                            }
                            //Check cac cot dong
                            if (!string.IsNullOrEmpty(dataRow[2]))
                            {
                                if (!ValidateBase.CheckMaSoThue(dataRow[2]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iRow + i, rInfo1.Cells[2].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_82")),0);
                                    level = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, iRow + i, rInfo1.Cells[2].CellTemplate.ColIndex - 1);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, iRow + i, rInfo1.Cells[2].CellTemplate.ColIndex - 1);
                            }
                            if (string.IsNullOrEmpty(dataRow[3]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, iRow + i, rInfo1.Cells[3].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")),0);
                                level = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, iRow + i, rInfo1.Cells[3].CellTemplate.ColIndex - 1);
                            }
                            // Only rows that reach this point add to the sum.
                            sum4Cols += ConvertHelpers.ConvertToDouble(dataRow[4]);
                            // Row cell 5 must be non-zero only while L45 is non-zero. As with the
                            // other clears of row cell 5, it is cleared with
                            // RemoveValidateBackGround.
                            if (ConvertHelpers.ConvertToDouble(dataRow[5]) == 0 && bk5_35 != 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, iRow + i, rInfo1.Cells[5].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")),0);
                                level = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidateBackGround(sView, iRow + i, rInfo1.Cells[5].CellTemplate.ColIndex - 1);
                            }
                        }

                        // A table with no visible filled rows and an empty header has its header
                        // marks cleared, and its sum is not checked.
                        if (!haveForm && !valHeader)
                        {
                            HTKKFile.RemoveValidate(sView, staticInfo.StaticCells[1].CellTemplate.RowIndex - 1, staticInfo.StaticCells[1].CellTemplate.ColIndex - 1);
                            HTKKFile.RemoveValidate(sView, staticInfo.StaticCells[2].CellTemplate.RowIndex - 1, staticInfo.StaticCells[2].CellTemplate.ColIndex - 1);
                            HTKKFile.RemoveValidate(sView, staticInfo.StaticCells[5].CellTemplate.RowIndex - 1, staticInfo.StaticCells[5].CellTemplate.ColIndex - 1);
                        }
                        else
                        {
                            // Exact comparison: rows of 60 and 40 pass. Rows of 60 and 30 (total
                            // 90) flag row cell 4 on every row of the table, including unfilled
                            // ones.
                            if (sum4Cols != 100)
                            {
                                for (int i = 0; i < tables[j].RowsValues.Count; i++)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iRow + i, rInfo1.Cells[4].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_94")),0);
                                    level = 2;
                                }
                            }
                            else
                            {
                                for (int i = 0; i < tables[j].RowsValues.Count; i++)
                                {
                                    HTKKFile.RemoveValidate(sView, iRow + i, rInfo1.Cells[4].CellTemplate.ColIndex - 1);
                                }
                            }
                            // Header cell 1 is required, header cell 2 must pass the tax-code
                            // check when filled, and header cell 5 must be non-zero while L45 is
                            // non-zero.
                            if (string.IsNullOrEmpty(dataHeader[1]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, staticInfo.StaticCells[1].CellTemplate.RowIndex - 1, staticInfo.StaticCells[1].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")),0);
                                level = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sView, staticInfo.StaticCells[1].CellTemplate.RowIndex - 1, staticInfo.StaticCells[1].CellTemplate.ColIndex - 1);
                            if (!string.IsNullOrEmpty(dataHeader[2]))
                            {
                                if (!ValidateBase.CheckMaSoThue(dataHeader[2]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, staticInfo.StaticCells[2].CellTemplate.RowIndex - 1, staticInfo.StaticCells[2].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_82")),0);
                                    level = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, staticInfo.StaticCells[2].CellTemplate.RowIndex - 1, staticInfo.StaticCells[2].CellTemplate.ColIndex - 1);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, staticInfo.StaticCells[2].CellTemplate.RowIndex - 1, staticInfo.StaticCells[2].CellTemplate.ColIndex - 1);
                            }
                            if (ConvertHelpers.ConvertToDouble(dataHeader[5]) == 0 && bk5_35 != 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, staticInfo.StaticCells[5].CellTemplate.RowIndex - 1, staticInfo.StaticCells[5].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")),0);
                                level = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sView, staticInfo.StaticCells[5].CellTemplate.RowIndex - 1, staticInfo.StaticCells[5].CellTemplate.ColIndex - 1);
                        }

                    }

                }

                // Same tie as in checkPL1_6, but with flag cell B_87 on the last sheet: a zero L45
                // requires a zero total.
                if (bk5_35 == 0)
                {
                    if (ConvertHelpers.ToIntOrDefault(minfo.Value, 0) != 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, minfo.CellTemplate.RowIndex - 1, minfo.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_99")),0);
                        level = 2;
                    }
                    else if (sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[GeneralFunctions.ArrayCellId("B_87")[1], GeneralFunctions.ArrayCellId("B_87")[0]].Text == "1")
                    {
                        HTKKFile.RemoveValidate(sView, minfo.CellTemplate.RowIndex - 1, minfo.CellTemplate.ColIndex - 1, true);
                    }
                }
                else
                {
                    if (sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[GeneralFunctions.ArrayCellId("B_87")[1], GeneralFunctions.ArrayCellId("B_87")[0]].Text == "1")
                    {
                        HTKKFile.RemoveValidate(sView, minfo.CellTemplate.RowIndex - 1, minfo.CellTemplate.ColIndex - 1, true);
                    }
                }

                if (level == 2) sView.FpSpread.TabStrip[5].BackColor = System.Drawing.Color.Pink;
                else if (level == 1) sView.FpSpread.TabStrip[5].BackColor = System.Drawing.Color.Yellow;
                else sView.FpSpread.TabStrip[5].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion
        #region "Check khi thêm phụ lục"

        /// <summary>
        /// Refuses to add the appendix while the ct21 checkbox on the main sheet is ticked, showing
        /// a modal warning first; returns true otherwise. The sheet argument is not read.
        /// </summary>
        public bool CheckAddAppendix1(FarPoint.Win.Spread.FpSpread winFpSpread, FarPoint.Win.Spread.SheetView sView)
        {
            try
            {
                // Unboxing cast: an empty checkbox cell (null) throws, and the exception is logged
                // and rethrown to the caller.
                bool chkBox23 = (bool)winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value;

                if (chkBox23)
                {
                    frmMessage fmsg = new frmMessage("01GTGT0009", "", "3", "Cảnh báo");
                    fmsg.ShowDialog();
                    return false;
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
        /// Same rule as CheckAddAppendix1, with a different message code.
        /// </summary>
        public bool CheckAddAppendix3(FarPoint.Win.Spread.FpSpread winFpSpread, FarPoint.Win.Spread.SheetView sView)
        {
            try
            {
                bool chkBox23 = (bool)winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value;

                if (chkBox23)
                {
                    frmMessage fmsg = new frmMessage("01GTGT0010", "", "3", "Cảnh báo");
                    fmsg.ShowDialog();
                    return false;
                }


                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        #region "Xử lý event từ sheet gốc"
        /// <summary>
        /// Xử lí checkbox
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="actionType"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="ToKhaiInfo"></param>
        public void Refresh_1(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // actionType 1 links ct39 to the sheet-1 total through M54. Any other value
                // detaches ct39, sets it to 0 and, for type "B", locks it.
                int[] posCt54 = GeneralFunctions.ArrayCellId("M_54");
                if (actionType == 1)  // Checkbox check 23
                {
                    //Đặt công thức cho cell M_54
                    string strCongthuc54 = "ROUND('" + winFpSpread.Sheets[1].SheetName + "'!I9,0)";
                    // M54 becomes cell I9 of sheet 1 rounded to an integer, addressed by that
                    // sheet's current name in quotes.
                    winFpSpread.Sheets[0].Cells[posCt54[1], posCt54[0]].Formula = strCongthuc54;
                    // The cast needs the evaluated M54 value to be a boxed double. If it is not,
                    // the exception skips the two ct39 steps below and is only logged.
                    double val54 = (double)winFpSpread.Sheets[0].Cells[posCt54[1], posCt54[0]].Value;

                    // The old formula is cleared before the new one is set. The new formula is the
                    // same M54 reference held in strCellId_01_5_tong6.
                    winFpSpread.Sheets[0].Cells[CellId_ct39[1], CellId_ct39[0]].ResetFormula();
                    winFpSpread.Sheets[0].Cells[CellId_ct39[1], CellId_ct39[0]].Formula = "M54";
                }
                else
                {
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
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// Detaches ct39 from any formula and sets it to 0; the action type, period and model are
        /// not used.
        /// </summary>
        public void ClearData_1(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[CellId_ct39[1], CellId_ct39[0]].ResetFormula();
                winFpSpread.Sheets[0].Cells[CellId_ct39[1], CellId_ct39[0]].Value = 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Bắt các sự kiện click button trên sheet giới thiệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="DicSheet"></param>
        /// <param name="Obj"></param>
        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet, out bool Obj)
        {
            // Obj defaults to false and becomes true only when the ct21 handler reports that the
            // user confirmed the clearing.
            Obj = false;
            try
            {
                // The position of the active sheet's active cell shows which control was clicked;
                // the CellId arrays hold the column at 0 and the row at 1.
                int activeColumn = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int activeRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                //Gia hạn
                if (activeColumn == CellId_ckbGiaHan[0] & activeRow == CellId_ckbGiaHan[1])
                {
                    // The value is read from sheet 0's active cell, while the locks below act on
                    // the active sheet; both are the main sheet when it is the active one.
                    bool ckbGiaHan = (bool)winFpSpread.Sheets[0].ActiveCell.Value;
                    if (ckbGiaHan)
                        winFpSpread.ActiveSheet.Cells[CellId_cbbGiaHan[1], CellId_cbbGiaHan[0]].Locked = false;
                    else
                    {
                        // Unticking clears the extension code cell, resets the combo to its
                        // default value and locks it, so no old choice remains.
                        winFpSpread.ActiveSheet.Cells[CellId_maGiaHan[1], CellId_maGiaHan[0]].Value = null;
                        winFpSpread.ActiveSheet.Cells[CellId_cbbGiaHan[1], CellId_cbbGiaHan[0]].ResetValue();
                        winFpSpread.ActiveSheet.Cells[CellId_cbbGiaHan[1], CellId_cbbGiaHan[0]].Locked = true;
                    }

                }
                else if (activeColumn == CellId_ct21[0] & activeRow == CellId_ct21[1]) //Kê khai bổ sung cho kì trước
                {
                    // Click mode: the user is asked before any data is cleared.
                    Obj = XuLyCheckboxCt21(winFpSpread, false, ToKhaiInfo, TTinChung.mst, DicSheet);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        //Lắng nghe sự kiện CellChanged
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Reacts to a change on any sheet, re-applying the L45/L47 lock rule first. iRow and
            // iCol are one-based, which is why they are reduced by 1 before being compared with
            // CellId rows and columns.
            try
            {
                XuLyChiTieu40(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], false);
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    //So tien do Cty dang ky nop vao NS
                    if (iRow - 1 == CellId_ct22[1] & iCol - 1 == CellId_ct22[0])
                    {
                        // An emptied ct22 is set back to 0.
                        if (winFpSpread.Sheets[0].Cells[CellId_ct22[1], CellId_ct22[0]].Text == "")
                            winFpSpread.Sheets[0].Cells[CellId_ct22[1], CellId_ct22[0]].Value = 0;
                    }
                    // Luu du lieu sheet PL 1.6 ND50
                    if (winFpSpread.Sheets[2].Visible)
                    {
                        // While sheet 2 is visible, a change in column J on the row of ct26, ct29,
                        // ct30, ct32 or ct32a copies the current ct34 value into sheet 2's static
                        // cell 6. The single & and | operators evaluate every comparison but give
                        // the same result as && and ||.
                        if (iCol == odrColJ & (iRow - 1 == CellId_ct26[1] | iRow - 1 == CellId_ct29[1] | iRow - 1 == CellId_ct30[1] | iRow - 1 == CellId_ct32[1] | iRow - 1 == CellId_ct32a[1]))
                        {
                            double value = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[0].Cells[CellId_ct34[1], CellId_ct34[0]].Value);
                            HTKKCMCCellInfo m_info = ToKhaiInfo.SheetInfos[2].StaticCells[6];
                            // The local named row receives the column index and col receives the
                            // row index; the Cells call below passes them in row, column order, so
                            // the value lands in the template's row and column.
                            int row = m_info.CellTemplate.ColIndex - 1;
                            int col = m_info.CellTemplate.RowIndex - 1;
                            winFpSpread.Sheets[2].Cells[col, row].Value = value;
                        }
                    }
                    if (iRow - 1 == CellId_ct32[1] && iCol - 1 == CellId_ct32[0])
                    {
                        // Sets ct33 to 10% of J34 rounded to an integer: J34 of 12,344 gives
                        // 1,234.4, shown as 1,234. Only a change in the ct32 cell triggers this.
                        winFpSpread.Sheets[0].Cells[CellId_ct33[1], CellId_ct33[0]].Formula = "ROUND(J34*10/100,0)";
                    }

                    if (iRow - 1 == CellId_ct30[1] && iCol - 1 == CellId_ct30[0])
                    {
                        // Likewise, a change in the ct30 cell sets ct31 to 5% of J33, rounded.
                        winFpSpread.Sheets[0].Cells[CellId_ct31[1], CellId_ct31[0]].Formula = "ROUND(J33*5/100,0)";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        //Event PL_02 Sheet
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // One-based first data row of the sheet-1 table, compared with the one-based event
                // row.
                int ctinhThue = ToKhaiInfo.SheetInfos[1].Tables[0].Location.DataLocationTemplateRowStart;

                if (winFpSpread.ActiveSheetIndex == 1 & iRow >= ctinhThue)
                {

                    if (iCol == odrColI)
                    {
                        XuLyChiTieu40(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], false);
                        winFpSpread.Sheets[0].Cells[CellId_ct39[1], CellId_ct39[0]].Formula = strCellId_01_5_tong6;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Event for PL01_2_TD CellChanged Sheet == 5;
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Handles sheet-5 edits in two columns. A change in column U on a table's header
                // row recomputes the sheet total from every header value, then spreads that
                // table's header value over its rows by the percentages in column R. A change in
                // column R refreshes that row's U amount and writes the table's percentage sum
                // into R on its header row. The model is indexed by ActiveSheetIndex, so this must
                // run while sheet 5 is active.
                if (iCol == HTKKFile.ColumnLettersToIndex("U"))
                {
                    double Tong68 = 0;
                    bool hasFind = false;
                    int indexFind = -1;
                    for (int k = 0; k < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; k++)
                    {
                        HTKKCMCTableInfo tInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[k];
                        // The header-row match compares the template's one-based RowIndex with the
                        // one-based event row; if several tables match, the last one wins.
                        if (iRow == tInfo.Header.StaticCells[5].CellTemplate.RowIndex)
                        {
                            indexFind = k;
                            hasFind = true;
                        }
                        // Sums header cell 5 of every table from the model's stored Value,
                        // removing each '.' first, so "1.250.000" is added as 1250000. A null
                        // Value would throw on Replace.
                        Tong68 += ConvertHelpers.ConvertToDouble(tInfo.Header.StaticCells[5].Value.Replace(".", ""));
                    }
                    if (hasFind)
                    {
                        HTKKCMCCellInfo cInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(cell => cell.Path.Equals("PL_01_2_TD_GTGT/tongCong"));
                        winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[cInfo.CellTemplate.RowIndex - 1, cInfo.CellTemplate.ColIndex - 1].Value = Tong68;
                        HTKKCMCTableInfo tInfo2 = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[indexFind];
                        // Exclusive, one-based upper bound. For a table that is not last, it is
                        // one row before the next table's first data row; for the last table, it
                        // is its first data row plus its row count. Start 20 with next start 26
                        // covers rows 20 to 24; a last table starting at 20 with 3 rows covers
                        // rows 20 to 22.
                        int lastRow = (ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1 > indexFind) ? ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[indexFind + 1].Location.DataLocationTemplateRowStart - 1 : ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[indexFind].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[indexFind].RowsValues.Count; ;
                        for (int l = tInfo2.Location.DataLocationTemplateRowStart; l < lastRow; l++)
                        {
                            // đặt công thức ts*tổng cột 9 lưới tiêu thức đơn vị
                            double ts = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[l - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            // Column R text has commas replaced by dots before conversion, and the
                            // header value has its dots removed, as in the total above.
                            double tong = ConvertHelpers.ConvertToDouble(tInfo2.Header.StaticCells[5].Value.Replace(".", ""));
                            // U gets the header value times R/100: a header of "1.000.000" and R
                            // of 25 give 250,000.
                            winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[l - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = tong * (ts / 100.0);
                        }

                    }
                }
                else if (iCol == HTKKFile.ColumnLettersToIndex("R"))
                {
                    // Every table is scanned; sum9 restarts for each table and collects its R
                    // percentages over the same row range as the U branch.
                    for (int k = 0; k < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; k++)
                    {
                        double sum9 = 0;
                        int idx9 = -1;
                        HTKKCMCTableInfo tInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[k];
                        // As in the U branch, the range for a table that is not last ends one row
                        // before the next table's first data row.
                        int lastRow = (ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1 > k) ? ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[k + 1].Location.DataLocationTemplateRowStart - 1 : ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[k].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[k].RowsValues.Count; ;
                        for (int l = tInfo.Location.DataLocationTemplateRowStart; l < lastRow; l++)
                        {
                            // đặt công thức ts*tổng cột 9 lưới tiêu thức đơn vị
                            double ts = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[l - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            double tong = ConvertHelpers.ConvertToDouble(tInfo.Header.StaticCells[5].Value.Replace(".", ""));
                            sum9 += ts;
                            // Only the edited row's U amount is recomputed; other rows keep
                            // theirs.
                            if (iRow == l)
                            {
                                idx9 = k;
                                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = tong * (ts / 100.0);
                            }
                        }
                        // Only the table that contains the edited row gets its header R cell
                        // updated; rows of 30, 45 and 25 put 100 there.
                        if (idx9 > -1)
                            winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[idx9].Header.StaticCells[4].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Value = sum9;

                    }

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Cập nhật lại công thức khi chuyển sheet
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void UpdateFormula_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Recomputes the sheet total from every table's header cell 5 the same way
                // CellChange_5 does, without touching row amounts. It uses the active sheet's
                // index for both the model and the spread.
                double Tong68 = 0;
                for (int k = 0; k < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; k++)
                {
                    HTKKCMCTableInfo tInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[k];
                    Tong68 += ConvertHelpers.ConvertToDouble(tInfo.Header.StaticCells[5].Value.Replace(".", ""));
                }
                HTKKCMCCellInfo cInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(cell => cell.Path.Equals("PL_01_2_TD_GTGT/tongCong"));
                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[cInfo.CellTemplate.RowIndex - 1, cInfo.CellTemplate.ColIndex - 1].Value = Tong68;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        public void CellChange_7(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Acts only for declaration type "B", and only when the edited cell is the one
                // whose path ends in soNgayNhanDuocTienHoan. The one-based template indexes are
                // compared with the one-based event row and column.
                if (TTinChung.loaiTKhai == "B")
                {
                    HTKKCMCCellInfo numDayCell = ToKhaiInfo.SheetInfos[sheetIdxKHBS].StaticCells.Find(cell => cell.Path.Equals("PL01_KHBS/NOIDUNGGIAITHICH/soNgayNhanDuocTienHoan"));
                    // Find returns null for a missing path, which then throws on the next line and
                    // is logged.
                    if (iRow == numDayCell.CellTemplate.RowIndex && iCol == numDayCell.CellTemplate.ColIndex)
                    {
                        HTKKCMCCellInfo payBackCell = ToKhaiInfo.SheetInfos[sheetIdxKHBS].StaticCells.Find(cell => cell.Path.Equals("PL01_KHBS/NOIDUNGGIAITHICH/soTienChamNop"));

                        // Works out the row number for the formula reference: 15 plus the row
                        // count of each of the first two tables, where an empty or null table
                        // counts as one row. Three rows and an empty second table give 15 + 3 + 1
                        // = 19, so the reference is "BH19".
                        const int start = 17;
                        int countRowDyn = start - 2;
                        if (ToKhaiInfo.SheetInfos[sheetIdxKHBS].Tables.Count > 0)
                        {
                            countRowDyn += (ToKhaiInfo.SheetInfos[sheetIdxKHBS].Tables[0].RowsValues == null || ToKhaiInfo.SheetInfos[sheetIdxKHBS].Tables[0].RowsValues.Count == 0) ? 1 : ToKhaiInfo.SheetInfos[sheetIdxKHBS].Tables[0].RowsValues.Count;
                            countRowDyn += (ToKhaiInfo.SheetInfos[sheetIdxKHBS].Tables[1].RowsValues == null || ToKhaiInfo.SheetInfos[sheetIdxKHBS].Tables[1].RowsValues.Count == 0) ? 1 : ToKhaiInfo.SheetInfos[sheetIdxKHBS].Tables[1].RowsValues.Count;
                        }

                        // Days value of the edited cell, or 0 when it does not convert.
                        int soNgayNC = ConvertHelpers.ConvertToInt(winFpSpread.Sheets[sheetIdxKHBS].Cells[numDayCell.CellTemplate.RowIndex - 1, numDayCell.CellTemplate.ColIndex - 1].Value, 0);
                        // Only strColRow and soNgayNC shape the formula; GetFormulaTienPNC does
                        // not read its first two arguments.
                        string fomulaTinhSoTienChamNop = GetFormulaTienPNC(0, 0, "BH" + countRowDyn, soNgayNC, PeriodInfo);
                        winFpSpread.Sheets[sheetIdxKHBS].Cells[payBackCell.CellTemplate.RowIndex - 1, payBackCell.CellTemplate.ColIndex - 1].Formula = fomulaTinhSoTienChamNop;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Cong thuc tien phat nop cham
        /// </summary>
        /// <param name="soTien"></param>
        /// <param name="strColRow"></param>
        /// <param name="soNgayNC"></param>
        /// <param name="periodInfor"></param>
        /// <returns></returns>
        public static string GetFormulaTienPNC(int countRowDyn, double soTien, string strColRow, int soNgayNC, HTKKPeriodInfo periodInfor)
        {
            try
            {
                // Builds a spreadsheet formula that splits soNgayNC days after the filing deadline
                // into segments at four fixed boundaries (fromDate1 and three later constants) and
                // multiplies each segment's days by the referenced cell and a per-day factor. The
                // branch depends on where the deadline falls: before the first boundary, from the
                // first through the third, after the third up to the fourth, or after the fourth.
                // The result is wrapped so that a non-positive total becomes 0 and a positive one
                // is rounded.
                int soNgayCN = soNgayNC;
                // Deadline from GeneralFunctions.GetHanNopToKhai for this period; every day count
                // is measured from it.
                DateTime hanNopTKhai = GeneralFunctions.GetHanNopToKhai(periodInfor, null);
                if (!periodInfor.NgayLapKHBS.Equals(string.Empty)) { DateTime dLap = ConvertHelpers.ConvertToDateTime(periodInfor.NgayLapKHBS, "d/M/yyyy"); }
                DateTime fromDate1 = new DateTime(2013, 7, 1);
                DateTime toDate20130928 = new DateTime(2013, 9, 28);
                DateTime toDate20141231 = new DateTime(2014, 12, 31);
                DateTime toDate20160630 = new DateTime(2016, 6, 30);
                string tongTiencanhBao = string.Empty;

                // Deadline before the first boundary. Segments run from the deadline to the second
                // boundary, then from the second to the third, and from the third to the fourth.
                // soNgayCN is compared with the distances from the deadline to each boundary to
                // decide how many segments are used, and the last segment gets the remaining days.
                if (DateTime.Compare(hanNopTKhai, fromDate1) < 0)
                {
                    int dayCount1 = GetSoNgay(hanNopTKhai, toDate20130928);
                    int dayCount2 = GetSoNgay(toDate20130928, toDate20141231);
                    int dayCount3 = GetSoNgay(toDate20141231, toDate20160630);

                    if (soNgayCN > GetSoNgay(hanNopTKhai, toDate20160630))
                        tongTiencanhBao = dayCount1 + "*" + strColRow + "*0.05/100 + " + dayCount2 + "*" + strColRow + "*0.07/100 + " + dayCount3 + "*" + strColRow + "*0.05/100 + " + (soNgayCN - dayCount1 - dayCount2 - dayCount3) + "*" + strColRow + "*0.03/100";
                    else if (soNgayCN <= GetSoNgay(hanNopTKhai, toDate20160630) && soNgayCN > GetSoNgay(hanNopTKhai, toDate20141231))
                        tongTiencanhBao = dayCount1 + "*" + strColRow + "*0.05/100 + " + dayCount2 + "*" + strColRow + "*0.07/100 + " + (soNgayCN - dayCount1 - dayCount2) + "*" + strColRow + "*0.05/100";
                    else if (soNgayCN <= GetSoNgay(hanNopTKhai, toDate20141231) && soNgayCN > GetSoNgay(hanNopTKhai, toDate20130928))
                        tongTiencanhBao = dayCount1 + "*" + strColRow + "*0.05/100 + " + (soNgayCN - dayCount1) + "*" + strColRow + "*0.07/100";
                    else
                        tongTiencanhBao = soNgayCN + "*" + strColRow + "*0.05/100";
                }
                else if (DateTime.Compare(hanNopTKhai, fromDate1) >= 0 && DateTime.Compare(hanNopTKhai, toDate20141231) <= 0)
                {
                    // Deadline from the first through the third boundary. If it is after the
                    // second boundary, the first segment is empty and the second runs from the
                    // deadline. Otherwise the first segment runs to the second boundary with one
                    // extra day added.
                    int dayCount1 = 0;
                    int dayCount2 = 0;
                    if (DateTime.Compare(hanNopTKhai, toDate20130928) > 0)
                    {
                        dayCount1 = 0;
                        dayCount2 = GetSoNgay(hanNopTKhai, toDate20141231);
                    }
                    else
                    {
                        dayCount1 = GetSoNgay(hanNopTKhai, toDate20130928) + 1;
                        dayCount2 = GetSoNgay(toDate20130928, toDate20141231);
                    }
                    int dayCount3 = GetSoNgay(toDate20141231, toDate20160630);

                    if (soNgayCN > GetSoNgay(hanNopTKhai, toDate20160630))
                        tongTiencanhBao = dayCount1 + "*" + strColRow + "*0.07/100 + " + dayCount2 + "*" + strColRow + "*0.07/100 + " + dayCount3 + "*" + strColRow + "*0.05/100 + " + (soNgayCN - dayCount1 - dayCount2 - dayCount3) + "*" + strColRow + "*0.03/100";
                    else if (soNgayCN <= GetSoNgay(hanNopTKhai, toDate20160630) && soNgayCN > GetSoNgay(hanNopTKhai, toDate20141231))
                        tongTiencanhBao = dayCount1 + "*" + strColRow + "*0.07/100 + " + dayCount2 + "*" + strColRow + "*0.07/100 + " + (soNgayCN - dayCount1 - dayCount2) + "*" + strColRow + "*0.05/100";
                    else if (soNgayCN <= GetSoNgay(hanNopTKhai, toDate20141231) && soNgayCN > GetSoNgay(hanNopTKhai, toDate20130928))
                    {
                        // In this case the factor for both segments depends only on whether
                        // soNgayCN is at most 90.
                        if (soNgayCN <= 90)
                            tongTiencanhBao = dayCount1 + "*" + strColRow + "*0.05/100 + " + (soNgayCN - dayCount1) + "*" + strColRow + "*0.05/100";
                        else
                            tongTiencanhBao = dayCount1 + "*" + strColRow + "*0.07/100 + " + (soNgayCN - dayCount1) + "*" + strColRow + "*0.07/100";
                    }
                    else
                        tongTiencanhBao = soNgayCN + "*" + strColRow + "*0.05/100";
                }
                else if (DateTime.Compare(hanNopTKhai, toDate20141231) > 0 && DateTime.Compare(hanNopTKhai, toDate20160630) <= 0)
                {
                    // Deadline after the third boundary up to the fourth gives at most two
                    // segments. With 20 days from the deadline to the fourth boundary and soNgayCN
                    // of 50, the text is "20*BH19*0.05/100 + 30*BH19*0.03/100".
                    int dayCount3 = GetSoNgay(hanNopTKhai, toDate20160630);
                    if (soNgayCN > GetSoNgay(hanNopTKhai, toDate20160630))
                        tongTiencanhBao = dayCount3 + "*" + strColRow + "*0.05/100 + " + (soNgayCN - dayCount3) + "*" + strColRow + "*0.03/100";
                    else
                        tongTiencanhBao = soNgayCN + "*" + strColRow + "*0.05/100";
                }
                else
                    tongTiencanhBao = soNgayCN + "*" + strColRow + "*0.03/100";
                // menuID is wrapped in '~' before the search, so only whole entries match: "44"
                // finds "~44~", while "4" looks for "~4~" and does not. Listed menus round to 2
                // decimals and others to whole numbers. A deadline after the fourth boundary with
                // 10 days gives "IF(10*BH19*0.03/100>0,ROUND(10*BH19*0.03/100,0),0)".
                if ("~08~44~21~40~42~98~99~93~92~89~".IndexOf("~" + periodInfor.menuID + "~") >= 0)
                    tongTiencanhBao = "IF(" + tongTiencanhBao + ">0,ROUND(" + tongTiencanhBao + ",2),0)";
                else
                    tongTiencanhBao = "IF(" + tongTiencanhBao + ">0,ROUND(" + tongTiencanhBao + ",0),0)";
                return tongTiencanhBao;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Rethrown after logging; CellChange_7 catches and logs it, leaving the target
                // formula unchanged.
                throw ex;
            }
        }

        /// <summary>
        /// Get so ngay tu hai ngay khac nhau
        /// </summary>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <returns></returns>
        public static int GetSoNgay(DateTime fromDate, DateTime toDate)
        {
            try
            {
                // TimeSpan.Days counts whole days and drops any time-of-day remainder. It is
                // negative when toDate is earlier: from the 10th to the 5th of a month gives -5.
                TimeSpan ts = toDate - fromDate;
                return ts.Days;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // A logged failure returns -1.
                return -1;
            }
        }
        #endregion
        #region "Hàm Xử lý lưu tờ khai"

        /// <summary>
        /// XH Ckbox ct21
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="isBindData"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="mstNNT"></param>
        /// <param name="DicSheet"></param>
        private bool XuLyCheckboxCt21(FarPoint.Win.Spread.FpSpread winFpSpread, bool isBindData, HTKKCMCToKhaiInfo ToKhaiInfo, string mstNNT, Dictionary<string, int> DicSheet)
        {

            // Applies the ct21 checkbox state to the main sheet. When the box is ticked, ten value
            // cells in columns J and L of zero-based rows 26 to 34 are set to 0 and locked; in
            // click mode this first needs a Yes/No confirmation, and answering No unticks the box.
            // When the box is unticked, the same cells are unlocked but keep their values. Returns
            // true only when the user confirmed in click mode.
            try
            {
                // Vào lần đầu tiên
                int odrCol9 = HTKKFile.ColumnLettersToIndex("I") - 1;
                int odrCol10 = HTKKFile.ColumnLettersToIndex("J") - 1;
                int odrColL = HTKKFile.ColumnLettersToIndex("L") - 1;
                bool chkBox23 = ConvertHelpers.ConvertToBool(winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value);
                // Zero-based row numbers of the affected cells; the columns are J (odrCol10) and
                // L.
                int odr23 = 26;
                int odr24 = 27;
                int odr26 = 29;
                int odr28 = 31;
                int odr29 = 32;
                int odr30 = 33;
                int odr31 = 34;
                // Sheet protection is switched on here, which is what makes the Locked flags set
                // below take effect in FarPoint Spread.
                winFpSpread.Sheets[0].Protect = true;
                // bool.Parse of the bool's own text gives back the same value.
                if (bool.Parse(chkBox23.ToString()))
                {
                    // Bind mode skips the dialog by starting from Yes.
                    DialogResult isDelClickOk = DialogResult.Yes;
                    if (!isBindData)
                        isDelClickOk = MessageBox.Show("Các số liệu đã có trong các chỉ tiêu phát sinh trong kỳ sẽ bị xóa bằng 0. Bạn có đồng ý không?", "Thong bao", MessageBoxButtons.YesNo);
                    if (isDelClickOk == DialogResult.Yes)
                    {
                        ResetValueCell_Zero(winFpSpread.Sheets[0], odr23, odrCol10);
                        ChangeLockedCell(winFpSpread.Sheets[0], odr23, odrCol10, true);

                        ResetValueCell_Zero(winFpSpread.Sheets[0], odr23, odrColL);
                        ChangeLockedCell(winFpSpread.Sheets[0], odr23, odrColL, true);

                        ResetValueCell_Zero(winFpSpread.Sheets[0], odr24, odrColL);
                        ChangeLockedCell(winFpSpread.Sheets[0], odr24, odrColL, true);

                        ResetValueCell_Zero(winFpSpread.Sheets[0], odr26, odrCol10);
                        ChangeLockedCell(winFpSpread.Sheets[0], odr26, odrCol10, true);

                        ResetValueCell_Zero(winFpSpread.Sheets[0], odr28, odrCol10);
                        ChangeLockedCell(winFpSpread.Sheets[0], odr28, odrCol10, true);

                        ResetValueCell_Zero(winFpSpread.Sheets[0], odr29, odrCol10);
                        ChangeLockedCell(winFpSpread.Sheets[0], odr29, odrCol10, true);

                        ResetValueCell_Zero(winFpSpread.Sheets[0], odr29, odrColL);
                        ChangeLockedCell(winFpSpread.Sheets[0], odr29, odrColL, true);

                        ResetValueCell_Zero(winFpSpread.Sheets[0], odr30, odrCol10);
                        ChangeLockedCell(winFpSpread.Sheets[0], odr30, odrCol10, true);

                        ResetValueCell_Zero(winFpSpread.Sheets[0], odr30, odrColL);
                        ChangeLockedCell(winFpSpread.Sheets[0], odr30, odrColL, true);

                        ResetValueCell_Zero(winFpSpread.Sheets[0], odr31, odrCol10);
                        ChangeLockedCell(winFpSpread.Sheets[0], odr31, odrCol10, true);
                        // In bind mode the method carries on and returns false even after
                        // clearing.
                        if (!isBindData)
                        {
                            return true;
                        }

                    }

                    else
                        winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value = false;
                }
                else
                {
                    // Unlocks the same ten cells; zeros written earlier are not undone.
                    ChangeLockedCell(winFpSpread.Sheets[0], odr23, odrCol10, false);
                    ChangeLockedCell(winFpSpread.Sheets[0], odr23, odrColL, false);
                    ChangeLockedCell(winFpSpread.Sheets[0], odr24, odrColL, false);
                    ChangeLockedCell(winFpSpread.Sheets[0], odr26, odrCol10, false);
                    ChangeLockedCell(winFpSpread.Sheets[0], odr28, odrCol10, false);
                    ChangeLockedCell(winFpSpread.Sheets[0], odr29, odrCol10, false);
                    ChangeLockedCell(winFpSpread.Sheets[0], odr29, odrColL, false);
                    ChangeLockedCell(winFpSpread.Sheets[0], odr30, odrCol10, false);
                    ChangeLockedCell(winFpSpread.Sheets[0], odr30, odrColL, false);
                    ChangeLockedCell(winFpSpread.Sheets[0], odr31, odrCol10, false);
                }
            }
            catch (Exception ex)
            {
                // No logging here; the callers catch and log.
                throw ex;
            }



            return false;
        }

        /// <summary>
        /// Xu ly chi tieu 40
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="sInfoTK"></param>
        /// <param name="isBindData"></param>
        private void XuLyChiTieu40(SheetView sView, HTKKCMCSheetInfo sInfoTK, bool isBindData)
        {
            // Reads L45 (zero-based row 44, column L). A non-zero value forces L47 to 0 and locks
            // it; a value that converts to 0 unlocks L47 without changing its value. isBindData is
            // not read, and exceptions go to the caller.
            try
            {
                double ct40 = 0;
                int odr40T = 44;
                int odr42T = 46;
                int odrL = HTKKFile.ColumnLettersToIndex("L") - 1;

                ct40 = ConvertHelpers.ConvertToDouble(sView.Cells[odr40T, odrL].Value);
                if (!(ct40 == 0))
                {
                    sView.Cells[odr42T, odrL].Value = 0;
                    sView.Cells[odr42T, odrL].Locked = true;
                }
                else
                    sView.Cells[odr42T, odrL].Locked = false;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        ///  Thiết lập giá trị 0
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="rowIndex"></param>
        /// <param name="columnIndex"></param>
        public void ResetValueCell_Zero(SheetView sView, int rowIndex, int columnIndex)
        {
            try
            {
                // Writes 0 to one cell. A failure is logged, not rethrown, so a sequence of these
                // calls continues past it.
                sView.Cells[rowIndex, columnIndex].Value = 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Thiết lập lại trạng thái lock
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="rowIndex"></param>
        /// <param name="columnIndex"></param>
        /// <param name="valueChange"></param>
        public void ChangeLockedCell(SheetView sView, int rowIndex, int columnIndex, bool valueChange)
        {
            try
            {
                // Sets or clears Locked on one cell, logging rather than rethrowing on failure.
                sView.Cells[rowIndex, columnIndex].Locked = valueChange;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Nếu bổ sung: Lấy giá trị chỉ tiêu L48 trong tờ 01 kỳ thuế liền kề lần nộp gần nhất
        /// </summary>
        /// <param name="periodInfo"></param>
        /// <param name="toKhaiInfo"></param>
        /// <param name="headerInfo"></param>
        /// <returns></returns>
        private double? GetPreperiod_CT43Value(HTKKPeriodInfo periodInfo, HTKKCMCToKhaiInfo toKhaiInfo, HTKKHeaderInfo headerInfo)
        {
            try
            {
                // Reads the value at L_48 from the first matching saved data file of an earlier
                // period, for declaration type "C" only. Returns null for other types, when the
                // taxpayer's folder under HTKKConfig.DATAFILES is missing or empty, or when no
                // file matches.
                double? valCt43PreperiodInNew = null;
                List<string> fileName = GeneralFunctions.GetPreperiodFileName_ThangQuy(periodInfo, toKhaiInfo);
                string pathDirectory = HTKKConfig.DATAFILES + "\\" + headerInfo.mst;
                DirectoryInfo info = new DirectoryInfo(pathDirectory);
                // The candidate names come from GeneralFunctions.GetPreperiodFileName_ThangQuy; a
                // file matches when its name contains a candidate.
                if (info.Exists && periodInfo.LoaiToKhai.Equals("C") && fileName.Count > 0)
                {
                    FileInfo[] dataFilesPath = info.GetFiles();
                    if (dataFilesPath.Length > 0)
                    {
                        bool isChange = false;
                        // Candidates are tried in list order and the first match ends both loops,
                        // so an earlier candidate wins over a later one. Within one candidate, the
                        // first file in the order GetFiles returns is used.
                        foreach (string st in fileName)
                        {
                            foreach (FileInfo inf in dataFilesPath)
                            {
                                if (inf.Name.Contains(st))
                                {
                                    string val = GeneralFunctions.GetValueInXml((pathDirectory + "\\" + inf.Name), "L_48");
                                    valCt43PreperiodInNew = Convert.ToDouble(val);
                                    isChange = true;
                                    break;
                                }

                            }
                            if (isChange) { break; }
                        }


                    }
                }
                return valCt43PreperiodInNew;
            }
            catch (Exception ex)
            {
                // Rethrown unlogged; AutoBindData_0 catches it and stops binding.
                throw ex;
            }
        }

        public int GetDefaultYear()
        {
            // Current year from the local clock.
            return DateTime.Now.Year;
        }

        /// <summary>
        /// Looks up a name in Catalogue_DM_NNKD.xml the way getTenThueSuat does, but with
        /// three-part entries: the code is matched against the second part and the third part is
        /// returned, so "X###01###Name" with "01" returns "Name". Entries with fewer than three
        /// parts are skipped, and no match returns an empty string.
        /// </summary>
        private string getTenNNKD(string maNNKD)
        {
            string result = "";
            XmlDataDocument dataDocument = new XmlDataDocument();
            dataDocument.XmlResolver = null;
            FileStream fs = new FileStream(HTKKConfig.INTERFACE_INI + "\\Catalogue_DM_NNKD.xml", FileMode.Open, FileAccess.Read);
            dataDocument.Load(fs);
            var nodeList = dataDocument.GetElementsByTagName("Item");
            Dictionary<string, string> listDic = new Dictionary<string, string>();
            foreach (XmlNode node in nodeList)
            {
                string value = node.Attributes["Value"].Value;
                string[] arrValue = Regex.Split(value, "###");
                if (arrValue.Length >= 3)
                {
                    if (maNNKD == arrValue[1])
                    {
                        result = arrValue[2];
                        break;
                    }
                }

            }
            return result;
        }
        #endregion
    }
}
