/*
 * Drives a multi-sheet FarPoint form: it fills derived cells when data is bound or imported,
 * reacts to edits and clicks, validates sheets by colouring cells and tabs, and builds a day-rate
 * formula string. Sheet 0 is the main sheet. Sheets 1 to 6 pair with the HTKKCMCSheetInfo at the
 * same index in ToKhaiInfo.SheetInfos, whose one-based template positions are lowered by one
 * before they index SheetView.Cells. Validators seed a level from levelWarning, set it to 2 on
 * pink marks and 1 on yellow ones, then colour the tab by it. Most methods log exceptions through
 * HTKKFile.Log instead of passing them on.
 */
namespace TAX.HTKK.Business
{
    using FarPoint.Win.Spread;
    using FarPoint.Win.Spread.CellType;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Drawing;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using System.Xml;
    using TAX.HTKK.Utilities;
    using TAX.HTKK.Utilities.Control;
    using TAX.HTKK.Utilities.Core;
    using TAX.HTKK.Utilities.Entity;
    using System.Linq;

    /// <summary>
    /// Holds only fixed configuration: cell ids, sheet indexes and column numbers. They are set
    /// when the object is built and no method reassigns them, so every call depends only on the
    /// spreadsheet and sheet infos it is given.
    /// </summary>
    public class SupplementaryVatReturn
    {
        /// <summary>
        /// Fills the ct40 and ct43 rows on sheet 7 from the previous sheet info and the live sheet
        /// 0. For each path it keeps two numbers. One is the Value stored in KHBS_LanTruoc, which
        /// is written to ct4. The other is the sheet 0 cell at that item's template position, which
        /// is written to ct5. ct6 then gets ct5 minus ct4. Example: stored 1,000,000 and sheet
        /// 800,000 give ct4 1,000,000, ct5 800,000 and ct6 -200,000.
        /// </summary>
        public void TongHopDieuChinhSoThuePhaiNopTang(FpSpread winFpSpread, HTKKCMCSheetInfo KHBS_LanTruoc, HTKKCMCSheetInfo sKHBSInfo)
        {
            try
            {
                // sheetIdxKHBS is 7, so results go to sheet 7. The current values are read from
                // sheet 0 at the positions given by KHBS_LanTruoc's cell templates.
                SheetView sView = winFpSpread.Sheets[this.sheetIdxKHBS];
                SheetView kbsLanTruocView = winFpSpread.Sheets[0];
                double? nullable = null;
                double? nullable2 = null;
                double? nullable3 = null;
                double? nullable4 = null;
                int index = 0;
                // If a path appears more than once, the last match wins, because each hit
                // overwrites the pair. A path that never appears leaves its pair null, and its
                // write block below is skipped.
                while (index < KHBS_LanTruoc.StaticCells.Count)
                {
                    if (KHBS_LanTruoc.StaticCells[index].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct40")
                    {
                        // The cast unboxes the cell's Value, so an empty cell or one holding a
                        // non-double throws. double.Parse also throws on an empty or non-numeric
                        // stored Value. In either case the outer catch logs the error, and nothing
                        // is written to sheet 7.
                        nullable = new double?(((double)kbsLanTruocView.Cells[KHBS_LanTruoc.StaticCells[index].CellTemplate.RowIndex - 1, KHBS_LanTruoc.StaticCells[index].CellTemplate.ColIndex - 1].Value));
                        nullable2 = new double?(double.Parse(KHBS_LanTruoc.StaticCells[index].Value));
                    }
                    else if (KHBS_LanTruoc.StaticCells[index].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct43")
                    {
                        nullable3 = new double?(((double)kbsLanTruocView.Cells[KHBS_LanTruoc.StaticCells[index].CellTemplate.RowIndex - 1, KHBS_LanTruoc.StaticCells[index].CellTemplate.ColIndex - 1].Value));
                        nullable4 = new double?(double.Parse(KHBS_LanTruoc.StaticCells[index].Value));
                    }
                    index++;
                }
                // The ct40 and ct43 blocks are independent, so ct43 is still filled when ct40 was
                // not found. Each block scans every static cell of sKHBSInfo.
                if (nullable.HasValue)
                {
                    for (index = 0; index < sKHBSInfo.StaticCells.Count; index++)
                    {
                        if (sKHBSInfo.StaticCells[index].Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct40/ct4")
                        {
                            sView.Cells[sKHBSInfo.StaticCells[index].CellTemplate.RowIndex - 1, sKHBSInfo.StaticCells[index].CellTemplate.ColIndex - 1].Value = nullable2;
                        }
                        else if (sKHBSInfo.StaticCells[index].Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct40/ct5")
                        {
                            sView.Cells[sKHBSInfo.StaticCells[index].CellTemplate.RowIndex - 1, sKHBSInfo.StaticCells[index].CellTemplate.ColIndex - 1].Value = nullable;
                        }
                        else if (sKHBSInfo.StaticCells[index].Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct40/ct6")
                        {
                            Cell cell = sView.Cells[sKHBSInfo.StaticCells[index].CellTemplate.RowIndex - 1, sKHBSInfo.StaticCells[index].CellTemplate.ColIndex - 1];
                            // Both operands are set in the same branch above, so inside this block
                            // the lifted subtraction never yields null.
                            cell.Value = nullable - nullable2;
                        }
                    }
                }
                if (nullable3.HasValue)
                {
                    for (index = 0; index < sKHBSInfo.StaticCells.Count; index++)
                    {
                        if (sKHBSInfo.StaticCells[index].Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct43/ct4")
                        {
                            sView.Cells[sKHBSInfo.StaticCells[index].CellTemplate.RowIndex - 1, sKHBSInfo.StaticCells[index].CellTemplate.ColIndex - 1].Value = nullable4;
                        }
                        else if (sKHBSInfo.StaticCells[index].Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct43/ct5")
                        {
                            sView.Cells[sKHBSInfo.StaticCells[index].CellTemplate.RowIndex - 1, sKHBSInfo.StaticCells[index].CellTemplate.ColIndex - 1].Value = nullable3;
                        }
                        else if (sKHBSInfo.StaticCells[index].Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct43/ct6")
                        {
                            Cell cell2 = sView.Cells[sKHBSInfo.StaticCells[index].CellTemplate.RowIndex - 1, sKHBSInfo.StaticCells[index].CellTemplate.ColIndex - 1];
                            cell2.Value = nullable3 - nullable4;
                        }
                    }
                }
            }
            catch (Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
            }
        }

        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
            }
            catch (Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
            }
        }

        /// <summary>
        /// Returns string.Empty for any input, because nothing between the initialisation and the
        /// return changes str.
        /// </summary>
        public string CheckPeriod(HTKKPeriodInfo PeriodInfo, XmlNode TTinChungNode)
        {
            string str = string.Empty;
            try
            {
            }
            catch (Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
                str = string.Empty;
            }
            return str;
        }

        /// <summary>
        /// Each of these getters re-parses its id string through GeneralFunctions.ArrayCellId on
        /// every access. Callers use element 1 as the row and element 0 as the column of
        /// SheetView.Cells.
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

        /// <summary>
        /// The ct-numbered ids name cells on sheet 0. CellChange_0 compares them, plus one, with
        /// the one-based row and column of an edited cell.
        /// </summary>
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
        /// <summary>
        /// Prepares sheet 0 after binding. The steps run in a fixed order, and a failure in any
        /// step is logged and skips the rest. In order they set: the lock on the D20 combo, the K53
        /// flag, the N14/M14/L14 codes, the ct21 cell locks, the P24 carry-over and L24 formula,
        /// the source of L41 (ct39), the sheet 2 links, the L45/L47 rule, and finally the Q5/R5
        /// flags.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            bool giaHan;
            Exception exception;
            try
            {
                giaHan = false;                
                // The checkbox value is unboxed to bool, which throws while the cell is empty.
                // This inner catch logs that and keeps giaHan false, so the combo is locked and
                // the rest of the method still runs.
                try
                {
                    giaHan = (bool)sView.Cells[CellId_ckbGiaHan[1], CellId_ckbGiaHan[0]].Value;
                }
                catch (Exception ex)
                {
                    exception = ex;
                    HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                }
                
                if (giaHan)
                    sView.Cells[CellId_cbbGiaHan[1], CellId_cbbGiaHan[0]].Locked = false;
                else
                    sView.Cells[CellId_cbbGiaHan[1], CellId_cbbGiaHan[0]].Locked = true;

                // K53 is 1 only for LoaiToKhai "C". Any other value, including "B", writes 0.
                if (PeriodInfo.LoaiToKhai == "C")
                {                    
                    sView.Cells[GeneralFunctions.ArrayCellId("K_53")[1], GeneralFunctions.ArrayCellId("K_53")[0]].Value = 1;
                }
                else
                {                    
                    sView.Cells[GeneralFunctions.ArrayCellId("K_53")[1], GeneralFunctions.ArrayCellId("K_53")[0]].Value = 0;
                }

                // N14 shows the raw code, and M14 the name that getTenNNKD finds in
                // Catalogue_DM_NNKD.xml. An unknown code leaves M14 empty. getTenNNKD has no
                // catch, so a missing catalogue throws into this method's catch and skips every
                // later step.
                sView.Cells[GeneralFunctions.ArrayCellId("N_14")[1], GeneralFunctions.ArrayCellId("N_14")[0]].Text = PeriodInfo.TieuMucHachToanVal;
                sView.Cells[GeneralFunctions.ArrayCellId("M_14")[1], GeneralFunctions.ArrayCellId("M_14")[0]].Text = this.getTenNNKD(PeriodInfo.TieuMucHachToanVal); //Tên NNKD
                //Ma NNKD tu dong phat sinh
                if (PeriodInfo.TieuMucHachToanVal.Equals("01") || PeriodInfo.TieuMucHachToanVal.Equals("09"))
                {
                    // L14 is chosen from the same code. "01" or "09" gives "1705", "05" or "08"
                    // gives "1704", and every other code, including an empty one, falls through to
                    // "1701".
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
                // isBindData is true, so no prompt is shown. A ticked ct21 box zeroes and locks
                // its ten cells at once, and an unticked one unlocks them.
                this.XuLyCheckboxCt21(sView.FpSpread, true, ToKhaiInfo, TTinChung.mst, DicSheet);                                                    

                // Row 23 is zero-based, so it is spreadsheet row 24, and the one-based column
                // fields lose one here. The two indexes therefore address P24 and L24, the pair
                // linked by the "P24" formula below.
                int rowIndex = 23;
                int columnL = odrColL - 1;
                int columnP = odrColP - 1;
                // Returns null unless LoaiToKhai is "C" and a matching earlier data file exists.
                // It rethrows its own errors, which end this method at its catch.
                double? preperiod_CT43 = GetPreperiod_CT43Value(PeriodInfo, ToKhaiInfo, HeaderInfo);

                //Kiem tra ngay lap neu ky 01-2021 thi set 0 de set ma tieu muc 1701 
                if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) == 2021 && ((ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) == 1) || (ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0) == 1)))
                {
                    // Year, month and quarter are parsed with a default of 0. For the year tested
                    // here with Thang 1 or Quy 1, P24 is set to 0 whatever the earlier file holds.
                    // For any other period it gets the earlier value, or 0 when none was found.
                    sView.Cells[rowIndex, columnP].Value = 0;
                }
                else
                {
                    //set fix cung vi tri cac loai tieu muc de handler tai updatedatatosview
                    sView.Cells[rowIndex, columnP].Value = preperiod_CT43 != null ? preperiod_CT43.GetValueOrDefault() : 0;
                }

                //kiem tra lan nao phat sinh, neu la lan dau tien thi tu dong tinh M54, 
                if (ToKhaiInfo.SheetInfos[0].IsReadDataFile || PeriodInfo.LoaiToKhai == "B")
                {
                    // When sheet 0 was loaded from a file or the type is "B", L24 loses its
                    // formula and keeps whatever value it holds. Otherwise L24 follows P24 live,
                    // so the carried-over value shows up there.
                    sView.Cells[rowIndex, columnL].ResetFormula();                    
                }
                else
                {
                    sView.Cells[rowIndex, columnL].Formula =   "P24";
                }

                //Lay ct39 tu form BS
                if (ToKhaiInfo.SheetInfos[1] != null && PeriodInfo.LoaiToKhai == "C")
                {
                    // For type "C", L41 is linked to M54 only when sheet info 1 exists. For type
                    // "B" it is linked under the same condition and locked in every case. Other
                    // types leave L41 as it was.
                    sView.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = this.strCellId_01_5_tong6;
                }
                else if (PeriodInfo.LoaiToKhai == "B")
                {
                    if (ToKhaiInfo.SheetInfos[1] != null)
                    {
                        sView.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = this.strCellId_01_5_tong6;
                    }
                    sView.Cells[CellId_ct39[1], CellId_ct39[0]].Locked = true;
                }

                // The sheet 2 formulas name this sheet in quotes, so names with spaces work. For a
                // sheet named "Main Sheet" the first formula becomes "'Main Sheet'!L45".
                sView.FpSpread.Sheets[2].Cells[GeneralFunctions.ArrayCellId("G_12")[1], GeneralFunctions.ArrayCellId("G_12")[0]].Formula = "'" + sView.SheetName + "'!L45";
                sView.FpSpread.Sheets[2].Cells[GeneralFunctions.ArrayCellId("G_14")[1], GeneralFunctions.ArrayCellId("G_14")[0]].Formula = "'" + sView.SheetName + "'!J36";
                // With isBindData true this applies the same rule as on edits. A non-zero L45
                // forces L47 to 0 and locks it, and a zero L45 unlocks L47.
                this.XuLyChiTieu40(sView, ToKhaiInfo.SheetInfos[0], true);

                if (PeriodInfo.LoaiToKhai == "B")
                {
                    if (sView.FpSpread.Sheets[1].Visible)
                    {
                        // For type "B" with sheet 1 visible, the L41 formula is replaced by a
                        // fixed number parsed from the 21st static cell of sheet info 0. That
                        // position depends on the template's cell order. An empty Value makes
                        // double.Parse throw into the catch, which also skips the
                        // CheckPhuLucAnHien call.
                        double valueL41_PL01_5 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[20].Value);
                        sView.Cells[CellId_ct39[1], CellId_ct39[0]].ResetFormula();
                        sView.Cells[CellId_ct39[1], CellId_ct39[0]].Value = valueL41_PL01_5;
                    }
                    else
                    {
                        sView.Cells[CellId_ct39[1], CellId_ct39[0]].Locked = true;
                    }
                }
                // Runs last, so Q5 and R5 reflect which of sheet infos 4 and 5 exist once binding
                // is done.
                CheckPhuLucAnHien(sView.FpSpread, ToKhaiInfo);
            }
            catch (Exception exception1)
            {
                exception = exception1;
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }
        
        /// <summary>
        /// Reruns LayThemThongTinTinhHuyen_PL01_6 on each row of sheet info 2's first table.
        /// DataLocationTemplateRowStart is one-based and the helper subtracts one itself, so
        /// rowStart + idx is passed unchanged. With a start of 12 and three rows, rows 12, 13 and
        /// 14 are processed.
        /// </summary>
        public void AutoBindData_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                HTKKCMCTableInfo tableInfo_PL01_6 = ToKhaiInfo.SheetInfos[2].Tables[0];
                int rowStart_PL01_6 = tableInfo_PL01_6.Location.DataLocationTemplateRowStart;
                for (int idx = 0; idx < tableInfo_PL01_6.RowsValues.Count; idx++)
                {
                    this.LayThemThongTinTinhHuyen_PL01_6(sView, rowStart_PL01_6 + idx);
                }
            }
            catch (Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
            }
        }

        /// <summary>
        /// Same pass as AutoBindData_2 for sheet info 3, using LayThemThongTinTinhHuyen_PL_01_7 and
        /// its column layout.
        /// </summary>
        public void AutoBindData_3(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                HTKKCMCTableInfo tableInfo_PL01_7 = ToKhaiInfo.SheetInfos[3].Tables[0];
                int rowStart_PL01_7 = tableInfo_PL01_7.Location.DataLocationTemplateRowStart;
                for(int idx = 0; idx < tableInfo_PL01_7.RowsValues.Count; idx++)
                {
                    this.LayThemThongTinTinhHuyen_PL_01_7(sView, rowStart_PL01_7 + idx);
                }
            }
            catch(Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
            }
        }

        /// <summary>
        /// Walks every table of sheet info 5. For each data row it runs both lookups, then calls
        /// SetLaiDongCon twice, once with the one-based C/AR pair and once with the H/AS pair.
        /// </summary>
        public void AutoBindData_5(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                HTKKCMCSheetInfo sInfo_PL01_2 = (ToKhaiInfo).SheetInfos[5];
                for (int table = 0; table < sInfo_PL01_2.Tables.Count; table++)
                {
                    HTKKCMCTableInfo tableInfo_PL01_2 = sInfo_PL01_2.Tables[table];
                    int rowStart_PL01_2 = tableInfo_PL01_2.Location.DataLocationTemplateRowStart;

                    // LayThemThongTinCQTChiCuc_PL_01_2_TD goes first. It receives the AJ and AK
                    // positions, and the next call reads its second code from AK, so swapping the
                    // two calls can change what the second one sees.
                    for (int idx = 0; idx < tableInfo_PL01_2.RowsValues.Count; idx++)
                    {
                        // Ham lay thong tin chi cuc
                        this.LayThemThongTinCQTChiCuc_PL_01_2_TD(sView, rowStart_PL01_2 + idx);
                        // Lay them thong tin tinh, huyen
                        this.LayThemThongTinTinhHuyen_PL_01_2_TD(sView,  rowStart_PL01_2 + idx);

                        // Set cac thuoc tinh backcolor, foreground color
                        GeneralFunctions.SetLaiDongCon(sView, sInfo_PL01_2, table, (rowStart_PL01_2 + idx), HTKKFile.ColumnLettersToIndex("C"), HTKKFile.ColumnLettersToIndex("AR"));
                        GeneralFunctions.SetLaiDongCon(sView, sInfo_PL01_2, table, (rowStart_PL01_2 + idx), HTKKFile.ColumnLettersToIndex("H"), HTKKFile.ColumnLettersToIndex("AS"));
                    }
                }
            }
            catch (Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
            }
        }
        /// <summary>
        /// Re-derives display cells after an XML import and pushes the results back into the sheet
        /// infos. It sets the B18 checkbox, fills column E of sheet 6 from a catalogue, and reruns
        /// the per-row lookups on sheets 2, 3 and 5. After each row it calls
        /// UpdateFromSViewToSInfo, so the model holds what the lookups wrote. A null sheet info
        /// skips its block, and any exception ends the whole pass at the catch.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView tkView = winFpSpread.Sheets[0];

                // Thay doi thong tin checkbox
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];
                // B18 is ticked when the 38th static cell of sheet info 0 has any text, and
                // cleared when that Value is null or empty. The index is positional, so it must
                // follow the template's cell order.
                tkView.Cells[GeneralFunctions.ArrayCellId("B_18")[1], GeneralFunctions.ArrayCellId("B_18")[0]].Value = !string.IsNullOrEmpty(sInfoTK.StaticCells[37].Value);

                // Thay doi thong tin co gi
                HTKKCMCSheetInfo pl01_5Info = ToKhaiInfo.SheetInfos[sheetIdxPL_MGT];

                // The view is fetched before the null test, but only the table loop below needs
                // the sheet info.
                SheetView vThueMG = winFpSpread.Sheets[sheetIdxPL_MGT];
                if (pl01_5Info != null)
                {
                    List<HTKKCMCTableInfo> tables = pl01_5Info.Tables;
                    int idxTenHangHoa = HTKKFile.ColumnLettersToIndex("C") - 1;
                    int idxSoLuong = HTKKFile.ColumnLettersToIndex("D") - 1;
                    int idxCX = HTKKFile.ColumnLettersToIndex("E") - 1;
                    int idxNhomTS = HTKKFile.ColumnLettersToIndex("I") - 1;                    

                    int iStart = 0;
                    for (int table = 0; table < tables.Count; table++)
                    {
                        // Row starts are one-based, so one is taken off here and iStart + idx
                        // indexes Cells directly. With a start of 10, zero-based rows 9, 10 and so
                        // on are read.
                        iStart = tables[table].Location.DataLocationTemplateRowStart - 1;
                        HTKKCMCRowInfo row = tables[table].RowsInfo;
                        List<HTKKCMCRowValue> values = tables[table].RowsValues;
                        for (int idx = 0; idx < values.Count; idx++)
                        {
                            string tenHangHoa = vThueMG.Cells[iStart + idx, idxTenHangHoa].Text;
                            string nhomThueSuat = vThueMG.Cells[iStart + idx, idxNhomTS].Text;
                            // Column E gets the name getTenThueSuat finds for the code in column
                            // I, or an empty string when none matches. The catalogue file is
                            // reopened and reparsed for every row.
                            vThueMG.Cells[iStart + idx, idxCX].Text = this.getTenThueSuat(nhomThueSuat);
                        }
                    }
                }
                
                // Thay doi thong tin quyet toan 
                SheetView qtView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo qtInfo = ToKhaiInfo.SheetInfos[2];
                if (qtInfo != null)
                {
                    HTKKCMCTableInfo tableInfo_PL01_6 = qtInfo.Tables[0];
                    int rowStart = tableInfo_PL01_6.Location.DataLocationTemplateRowStart;
                    for (int idx = 0; idx < tableInfo_PL01_6.RowsValues.Count; idx++)
                    {
                        this.LayThemThongTinTinhHuyen_PL01_6(qtView, rowStart + idx);
                        // The lookup runs before the copy, so whatever it writes into the row
                        // reaches the table's row values.
                        GeneralFunctions.UpdateFromSViewToSInfo(qtView, rowStart + idx, -1, tableInfo_PL01_6.RowsInfo, tableInfo_PL01_6);
                    }
                }

                // Thay doi thong tin ban tru ne
                SheetView btnetView = winFpSpread.Sheets[3];
                HTKKCMCSheetInfo btnetInfo = ToKhaiInfo.SheetInfos[3];
                if (btnetInfo != null)
                {
                    HTKKCMCTableInfo tableInfo_PL01_7 = btnetInfo.Tables[0];
                    int rowStart = tableInfo_PL01_7.Location.DataLocationTemplateRowStart;
                    for (int idx = 0; idx < tableInfo_PL01_7.RowsValues.Count; idx++)
                    {
                        this.LayThemThongTinTinhHuyen_PL_01_7(btnetView, rowStart + idx);
                        GeneralFunctions.UpdateFromSViewToSInfo(btnetView, rowStart + idx, -1, tableInfo_PL01_7.RowsInfo, tableInfo_PL01_7);
                    }
                }

                // Thay doi thong tin TD
                SheetView tdView = winFpSpread.Sheets[5];
                HTKKCMCSheetInfo tdInfo = ToKhaiInfo.SheetInfos[5];
                if (tdInfo != null)
                {
                    for (int table = 0; table < tdInfo.Tables.Count; table++)
                    {
                        HTKKCMCTableInfo tableInfo_PL01_2 = tdInfo.Tables[table];
                        int rowStart_PL01_2 = tableInfo_PL01_2.Location.DataLocationTemplateRowStart;

                        for (int idx = 0; idx < tableInfo_PL01_2.RowsValues.Count; idx++)
                        {
                            // Ham lay thong tin chi cuc
                            this.LayThemThongTinCQTChiCuc_PL_01_2_TD(tdView, rowStart_PL01_2 + idx);
                            // Lay them thong tin tinh, huyen
                            this.LayThemThongTinTinhHuyen_PL_01_2_TD(tdView, rowStart_PL01_2 + idx);

                            // Set cac thuoc tinh backcolor, foreground color
                            GeneralFunctions.SetLaiDongCon(tdView, tdInfo, table, (rowStart_PL01_2 + idx), 
                                HTKKFile.ColumnLettersToIndex("C"), HTKKFile.ColumnLettersToIndex("AR"));
                            GeneralFunctions.SetLaiDongCon(tdView, tdInfo, table, (rowStart_PL01_2 + idx), 
                                HTKKFile.ColumnLettersToIndex("H"), HTKKFile.ColumnLettersToIndex("AS"));

                            // The row is copied only after both lookups and both restyling calls,
                            // so the sheet info gets the final cell values.
                            GeneralFunctions.UpdateFromSViewToSInfo(tdView, rowStart_PL01_2 + idx, -1, tableInfo_PL01_2.RowsInfo, tableInfo_PL01_2);
                        }
                    }
                }
            }
            catch(Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
            }
        }
        /// <summary>
        /// Looks up a name in DM_thue_suat_01_GTGT.xml in the HTKKConfig.INTERFACE_INI folder. Each
        /// Item element's Value attribute is split on "###", and the first item whose first part
        /// equals maThueSuat supplies its second part: for an item "A###Name", the code "A" returns
        /// "Name". Items with fewer than two parts are skipped, and no match returns an empty
        /// string. An Item without a Value attribute throws to the caller.
        /// </summary>
        private string getTenThueSuat(string maThueSuat)
        {
            string tenThueSuat = "";
            XmlDataDocument dataDocument = new XmlDataDocument();
            // A null resolver stops the loader from fetching external resources, such as DTDs,
            // that the file refers to.
            dataDocument.XmlResolver = null;
            // The stream is closed once the document is loaded. A missing file throws to the
            // caller, because this method has no catch.
            using (FileStream reader_catalogue = new FileStream(HTKKConfig.INTERFACE_INI + "\\" + "DM_thue_suat_01_GTGT.xml", FileMode.Open, FileAccess.Read))
            {
                dataDocument.Load(reader_catalogue);
            }

            XmlNodeList nList = dataDocument.GetElementsByTagName("Item");
            Dictionary<string, string> Dm_cq_daily = new Dictionary<string, string>();
            foreach (XmlNode node in nList)
            {
                string nhomThueSuat_maThueSuat_tenThueSuat = node.Attributes["Value"].Value;

                // The pattern has no regex metacharacters, so the split is on the literal "###".
                string[] arr = Regex.Split(nhomThueSuat_maThueSuat_tenThueSuat, "###");
                if (arr.Length < 2) continue;
                if (maThueSuat == arr[0])
                {
                    tenThueSuat = arr[1];
                    break;

                }

            }
            return tenThueSuat;
        }

        /// <summary>
        /// Runs every sheet's validator in sheet order and always returns true; the outcome is the
        /// cell marks and tab colours they leave. Each validator reads its starting level from
        /// levelWarning under its own sheet index and never writes back. A caller can therefore
        /// pre-seed a level, and a missing key starts at 0. checkTKChinh runs first, so
        /// checkPL_MGT_ND92 later sees its pink marks on sheet 0.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {           
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            checkPL1_5(winFpSpread.Sheets[1], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL1_6(winFpSpread.Sheets[2], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL1_7(winFpSpread.Sheets[3], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL1_1TD(winFpSpread.Sheets[4], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL1_2TD(winFpSpread.Sheets[5], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            checkPL_MGT_ND92(winFpSpread.Sheets[this.sheetIdxPL_MGT], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            return true;
        }

        /// <summary>
        /// Returns true as soon as a row of sheet 1's first table has an empty cell in template
        /// cell 3's column, as HTKKFormater.isNullString judges it. Returns false when every row
        /// has a value or the table has no rows, and true on any exception.
        /// </summary>
        public bool SetActivePrintSheet_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                bool flag = false;
                SheetView view = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo info2 = info.Tables[0];
                int rowStart = info2.Location.DataLocationTemplateRowStart - 1;
                HTKKCMCRowInfo rowsInfo = info2.RowsInfo;
                string text = "";
                int col = rowsInfo.Cells[3].CellTemplate.ColIndex - 1;
                for (int i = 0; i < info2.RowsValues.Count; i++)
                {
                    text = view.Cells[rowStart + i, col].Text;
                    if (HTKKFormater.isNullString(text))
                    {
                        flag = true;
                        break;
                    }
                }
                return flag;

            }
            catch (Exception exc)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exc);
                return true;
            }
        }

        /// <summary>
        /// Validates sheet 0. The D20 combo must be filled when the B18 box is ticked; otherwise it
        /// is an error. Only when sheet info 6 is null, L33 and L34 must also come close to 5% of
        /// J33 and 10% of J34; otherwise it is a warning. The final level colours tab 0.
        /// </summary>
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int iLevel = 0;
                levelWarning.TryGetValue(0, out iLevel);
                int odrColI = HTKKFile.ColumnLettersToIndex("I") - 1;
                int odrColJ = HTKKFile.ColumnLettersToIndex("J") - 1;
                int odrColL = HTKKFile.ColumnLettersToIndex("L") - 1;
                int odrColK = HTKKFile.ColumnLettersToIndex("K") - 1;
                int row_ct22 = 23;                
                int row_ct39 = 32;
                int row_ct26 = 32;
                int row_ct40 = 33;
                int row_ct29 = 33;
                int row_ct32a = 50;
                double ct32 = Convert.ToDouble(sView.Cells[row_ct39, odrColJ ].Value);
                double ct26 = Convert.ToDouble(sView.Cells[row_ct26, odrColL ].Value);
                double ct33 = Convert.ToDouble(sView.Cells[row_ct40, odrColJ ].Value);
                double ct29 = Convert.ToDouble(sView.Cells[row_ct29, odrColL ].Value);
                string ct50 = sView.Cells[row_ct32a, odrColK ].Text;

                bool giaHan = false;
                try
                {
                    giaHan = (bool)sView.Cells[CellId_ckbGiaHan[1], CellId_ckbGiaHan[0]].Value;
                }
                catch (Exception ex)
                {
                    Exception exception = ex;
                    HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                }

                string cbGiaHan = sView.Cells[CellId_cbbGiaHan[1], CellId_cbbGiaHan[0]].Text;

                // Only a ticked box with an empty combo is an error, and it sets the level to 2
                // whatever was seeded. Any other combination clears the mark.
                if (giaHan && string.IsNullOrEmpty(cbGiaHan))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_cbbGiaHan[1], CellId_cbbGiaHan[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_64")), 0);
                    iLevel = 2;
                }
                else
                    HTKKFile.RemoveValidate(sView, CellId_cbbGiaHan[1], CellId_cbbGiaHan[0], false);


                // Kiem tra truong hop phuong phap tinh
                HTKKCMCSheetInfo pl01_5Info = ToKhaiInfo.SheetInfos[this.sheetIdxPL_MGT];
                // These ratio checks run only when sheet info 6 is null. When it exists,
                // checkPL_MGT_ND92 compares L33 and L34 with J33 and J34 net of sheet 6's row
                // totals instead.
                if (pl01_5Info == null)
                {
                    // The tolerance is 0.01% of |J33|, capped at 100,000. For J33 = 1,000,000 it
                    // is 100, so L33 passes from 49,900 to 50,100 and 50,200 is flagged. Absolute
                    // values are compared, so L33 = -50,000 also passes. From |J33| =
                    // 1,000,000,000 up, the tolerance stays at 100,000.
                    double _sai_so = ((Math.Abs(ct32) * 0.0001) < 100000) ? (Math.Abs(ct32) * 0.0001) : 100000;
                    if (Math.Abs(ct26) > (Math.Abs(ct32) * 0.05) + _sai_so || Math.Abs(ct26) < (Math.Abs(ct32) * 0.05) - _sai_so)
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView, row_ct26, odrColL, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")));
                        // A warning raises the level to 1 only from 0, so an error level of 2 is
                        // kept.
                        if (iLevel == 0) iLevel = 1;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, row_ct26, odrColL, false);

                    // Same test at 10% for J34 and L34. J34 = 500,000 gives a tolerance of 50, so
                    // L34 passes from 49,950 to 50,050.
                    _sai_so = ((Math.Abs(ct33) * 0.0001) < 100000) ? (Math.Abs(ct33) * 0.0001) : 100000;
                    if (Math.Abs(ct29) > (Math.Abs(ct33) * 0.1) + _sai_so || Math.Abs(ct29) < (Math.Abs(ct33) * 0.1) - _sai_so)
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView, row_ct29, odrColL, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16")));
                        if (iLevel == 0) iLevel = 1;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, row_ct29, odrColL, false);
                }


                // The final level picks the tab colour: 2 is pink, 1 is yellow, and anything else
                // is white. The other validators end the same way.
                if (iLevel == 2)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (iLevel == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Validates each row of sheet 1's first table that HaveToValidateRow treats as in use.
        /// Template cells 0, 2, 3 and 4 must be filled, cell 6 must be greater than 0, and cell 1
        /// must hold a date no later than today. A hidden sheet returns before anything changes,
        /// including the tab colour.
        /// </summary>
        private void checkPL1_5(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int iLevel = 0;
                levelWarning.TryGetValue(1, out iLevel);

                if (!sView.FpSpread.Sheets[1].Visible)
                    return;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tableInfo = sInfo.Tables[0];
                int rowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                HTKKCMCRowInfo rowInfo = tableInfo.RowsInfo;

                // Columns come from the first eight cells of the row template, lowered by one. The
                // strColRow slots follow the same order.
                int col0 = rowInfo.Cells[0].CellTemplate.ColIndex - 1;
                int col1 = rowInfo.Cells[1].CellTemplate.ColIndex - 1;
                int col2 = rowInfo.Cells[2].CellTemplate.ColIndex - 1;
                int col3 = rowInfo.Cells[3].CellTemplate.ColIndex - 1;
                int col4 = rowInfo.Cells[4].CellTemplate.ColIndex - 1;
                int col5 = rowInfo.Cells[5].CellTemplate.ColIndex - 1;
                int col6 = rowInfo.Cells[6].CellTemplate.ColIndex - 1;
                int col7 = rowInfo.Cells[7].CellTemplate.ColIndex - 1;

                // Kiem tra tung dong chi tiet khong rong                
                string[] strColRow = new string[8];
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    strColRow[0] = sView.Cells[rowStart + i, col0].Text;
                    strColRow[1] = sView.Cells[rowStart + i, col1].Text;
                    strColRow[2] = sView.Cells[rowStart + i, col2].Text;
                    strColRow[3] = sView.Cells[rowStart + i, col3].Text;
                    strColRow[4] = sView.Cells[rowStart + i, col4].Text;
                    strColRow[5] = sView.Cells[rowStart + i, col5].Text;
                    strColRow[6] = sView.Cells[rowStart + i, col6].Text;
                    strColRow[7] = sView.Cells[rowStart + i, col7].Text;

                    // For a row not in use, the marks on cells 0 to 4 and 6 are cleared and the
                    // row is skipped.
                    if (GeneralFunctions.HaveToValidateRow(rowInfo, strColRow) == false)
                    {
                        HTKKFile.RemoveValidate(sView, rowStart + i, col0, false);
                        HTKKFile.RemoveValidate(sView, rowStart + i, col1, false);
                        HTKKFile.RemoveValidate(sView, rowStart + i, col2, false);
                        HTKKFile.RemoveValidate(sView, rowStart + i, col3, false);
                        HTKKFile.RemoveValidate(sView, rowStart + i, col4, false);
                        HTKKFile.RemoveValidate(sView, rowStart + i, col6, false);
                        continue;
                    }

                    #region Kiem tra cot hoa don

                    // Each missing required value is marked pink with the E_57 message and sets
                    // the level to 2.
                    if (HTKKFormater.isNullString(strColRow[0]) == true)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, col0, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")), 0);
                        iLevel = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, rowStart + i, col0, false);
                    }

                    if (HTKKFormater.isNullString(strColRow[2]) == true)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, col2, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")), 0);
                        iLevel = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, rowStart + i, col2, false);
                    }
                    #endregion

                    #region Kiem tra Ma so thue
                    if (string.IsNullOrEmpty(sView.Cells[rowStart + i, col3].Text) == true)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, col3, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")), 0);
                        iLevel = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, rowStart + i, col3, false);
                    #endregion

                    #region Kiem tra ten nguoi ban

                    if (string.IsNullOrEmpty(sView.Cells[rowStart + i, col4].Text) == true)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, col4, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")), 0);
                        iLevel = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, rowStart + i, col4, false);
                    #endregion

                    #region Kiem tra Gia tri
                    double v = Convert.ToDouble(sView.Cells[rowStart + i, col6].Value);
                    if (v > 0)  //Đúng
                    {
                        HTKKFile.RemoveValidate(sView, rowStart + i, col6, false);
                    }
                    else        //Gia tri khong the nho hon 0
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, col6, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")), 0);
                        iLevel = 2;
                    }
                    #endregion

                    #region Kiem tra ngay

                    string strNgay = sView.Cells[rowStart + i, col1].Text;
                    if (!string.IsNullOrEmpty(strNgay))
                    {
                        bool valid = false;
                        // The date text is parsed with HTKKFormater.ConvertToDateTime. An
                        // unparsable date gets message 0071, a date after today gets E_55, and an
                        // empty date gets E_57.
                        DateTime dateTmp = HTKKFormater.ConvertToDateTime(strNgay, out valid);

                        if (!valid)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, col1, HTKKFile.GetMessage("0071"), 0);
                            iLevel = 2;
                            continue;
                        }
                        else
                        {
                            // DateTime.Now.Date is midnight of today, so a date equal to today
                            // passes and any later day is flagged.
                            if (dateTmp > DateTime.Now.Date)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, col1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_55")), 0);
                                iLevel = 2;
                                continue;
                            }
                            else
                                HTKKFile.RemoveValidate(sView, rowStart + i, col1, false);
                        }
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, col1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")), 0);
                        iLevel = 2;
                        continue;
                    }
                    #endregion
                }

                if (iLevel == 2)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (iLevel == 1)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Validates sheet 2. For each in-use row of its first table, columns C, E and F must be
        /// filled, and a non-empty D must pass ValidateBase.CheckMaSoThue. Two static cells are
        /// then checked against the L45 text on sheet 0. A hidden sheet returns at once.
        /// </summary>
        private void checkPL1_6(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int iLevel = 0;
                levelWarning.TryGetValue(2, out iLevel);

                if (!sView.FpSpread.Sheets[2].Visible)
                    return;
                HTKKCMCSheetInfo sInfo = (ToKhaiInfo).SheetInfos[2];
                HTKKCMCTableInfo tableInfo = sInfo.Tables[0];
                int rowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;

                // Kiem tra tung dong chi tiet khong rong                
                string[] strColRow = new string[11];
                // The strColRow slots read columns C, D, E, F, L, G, H, I, J, K and M in that
                // order, with L in the fifth slot. HaveToValidateRow receives them in this order
                // together with the row template.
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    strColRow[0] = sView.Cells[rowStart + i, this.odrColC - 1].Text;
                    strColRow[1] = sView.Cells[rowStart + i, this.odrColD - 1].Text;
                    strColRow[2] = sView.Cells[rowStart + i, this.odrColE - 1].Text;
                    strColRow[3] = sView.Cells[rowStart + i, this.odrColF - 1].Text;
                    strColRow[4] = sView.Cells[rowStart + i, this.odrColL - 1].Text;
                    strColRow[5] = sView.Cells[rowStart + i, this.odrColG - 1].Text;
                    strColRow[6] = sView.Cells[rowStart + i, this.odrColH - 1].Text;
                    strColRow[7] = sView.Cells[rowStart + i, this.odrColI - 1].Text;
                    strColRow[8] = sView.Cells[rowStart + i, this.odrColJ - 1].Text;
                    strColRow[9] = sView.Cells[rowStart + i, this.odrColK - 1].Text;
                    strColRow[10] = sView.Cells[rowStart + i, this.odrColM - 1].Text;

                    // For a row not in use, only the C and D marks are cleared before it is
                    // skipped.
                    if (GeneralFunctions.HaveToValidateRow(tableInfo.RowsInfo, strColRow) == false)
                    {
                        HTKKFile.RemoveValidate(sView, rowStart + i, this.odrColC - 1, false);
                        HTKKFile.RemoveValidate(sView, rowStart + i, this.odrColD - 1, false);
                        continue;
                    }

                    #region Kiem tra cot hoa don
                    if (string.IsNullOrEmpty(strColRow[0]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, this.odrColC - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")), 0);
                        iLevel = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, rowStart + i, this.odrColC - 1, false);
                    #endregion

                    #region Kiem tra ma so thue
                    if (!string.IsNullOrEmpty(strColRow[1]))
                    {
                        if (!ValidateBase.CheckMaSoThue(strColRow[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, this.odrColD - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_82")), 0);
                            iLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, rowStart + i, this.odrColD - 1, false);
                        }
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, rowStart + i, this.odrColD - 1, false);
                    }
                    #endregion

                    #region Kiem tra ten khach hang
                    if (string.IsNullOrEmpty(strColRow[2]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, this.odrColE - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")), 0);
                        iLevel = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, rowStart + i, this.odrColE - 1, false);
                    #endregion

                    #region Kiem tra CQT khong de trong
                    if (string.IsNullOrEmpty(strColRow[3]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, this.odrColF - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")), 0);
                        iLevel = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, rowStart + i, this.odrColF - 1, false);

                    #endregion
                }

                //Kiem tra phu luc 1.6: check ct18 = 0, ct19 = 0
                string khaiBoSung = sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_45")[1], GeneralFunctions.ArrayCellId("L_45")[0]].Text;
                // The variable ct18 holds the static cell at path .../ct16, and ct19 holds the one
                // at .../ct18. A missing path gives null, and its first use throws into the catch.
                HTKKCMCCellInfo ct18 = sInfo.StaticCells.Find(cell => cell.Path.Equals("PL01_6_GTGT/PBoGTGTKhongHTKT/ct16"));
                HTKKCMCCellInfo ct19 = sInfo.StaticCells.Find(cell => cell.Path.Equals("PL01_6_GTGT/PBoGTGTKhongHTKT/ct18"));
                // The rule applies only when sheet 0's L45 text is exactly "0". The .../ct16 cell
                // must then hold the text "0" exactly, so an empty Value or "0.0" is flagged. The
                // .../ct18 cell is compared as a number, so any text that ConvertToDouble reads as
                // 0 passes.
                if (khaiBoSung == "0")
                {
                    if (!string.Equals(ct18.Value, "0"))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ct18.CellTemplate.RowIndex - 1, ct18.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_96")), 0);
                        iLevel = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, ct18.CellTemplate.RowIndex - 1, ct18.CellTemplate.ColIndex - 1, true);
                    }
                    // A zero .../ct18 value clears its mark only when the last sheet's B47 text is
                    // "1"; otherwise any existing mark stays. The else branch below clears
                    // .../ct16 unconditionally and applies the same B47 rule to .../ct18.
                    if (ConvertHelpers.ConvertToDouble(ct19.Value) != 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ct19.CellTemplate.RowIndex - 1, ct19.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_97")), 0);
                        iLevel = 2;
                    }
                    else if (sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[GeneralFunctions.ArrayCellId("B_47")[1], GeneralFunctions.ArrayCellId("B_47")[0]].Text == "1") //TK NCKT
                    {
                        HTKKFile.RemoveValidate(sView, ct19.CellTemplate.RowIndex - 1, ct19.CellTemplate.ColIndex - 1, true);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, ct18.CellTemplate.RowIndex - 1, ct18.CellTemplate.ColIndex - 1, true);
                    if (sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[GeneralFunctions.ArrayCellId("B_47")[1], GeneralFunctions.ArrayCellId("B_47")[0]].Text == "1") //TK NCKT
                    {
                        HTKKFile.RemoveValidate(sView, ct19.CellTemplate.RowIndex - 1, ct19.CellTemplate.ColIndex - 1, true);
                    }
                }

                if (iLevel == 2)
                    sView.FpSpread.TabStrip[2].BackColor = Color.Pink;
                else if (iLevel == 1)
                    sView.FpSpread.TabStrip[2].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[2].BackColor = Color.White;
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Validates sheet 3. Every in-use row of its first table needs column C. A row whose
        /// trimmed column J text equals the maCQTCapCuc from GeneralFunctions.GetHeaderInfo for
        /// TTinChung.mst gets an E_116 mark on column E. When L45 on sheet 0 reads as 0, the
        /// tongCong static cell must be 0 too.
        /// </summary>
        private void checkPL1_7(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int iLevel = 0;
                levelWarning.TryGetValue(3, out iLevel);

                if (!sView.FpSpread.Sheets[3].Visible)
                    return;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[3];
                HTKKCMCTableInfo tableInfo = sInfo.Tables[0];
                int rowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;

                // Kiem tra tung dong chi tiet khong rong                
                string[] strColRow = new string[8];
                // Slot 6 always takes the default of template cell 6 rather than whatever the
                // sheet shows.
                string maLoaiKhoanMacDinh = tableInfo.RowsInfo.Cells[6].DefaultValue; //Ma loai khoan =3

                // Fetched once before the loop. Its maCQTCapCuc is compared with each row's
                // trimmed column J text.
                HTKKCMCTTinChungInfo headerInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    strColRow[0] = sView.Cells[rowStart + i, this.odrColC - 1].Text;
                    strColRow[1] = sView.Cells[rowStart + i, this.odrColD - 1].Text;
                    strColRow[2] = sView.Cells[rowStart + i, this.odrColE - 1].Text;
                    strColRow[3] = sView.Cells[rowStart + i, this.odrColF - 1].Text;
                    strColRow[4] = sView.Cells[rowStart + i, this.odrColI - 1].Text;
                    // Convert.ToString gives an empty string when the cell is empty.
                    strColRow[5] = Convert.ToString(sView.Cells[rowStart + i, this.odrColG - 1].Value);
                    strColRow[6] = maLoaiKhoanMacDinh;
                    strColRow[7] = sView.Cells[rowStart + i, this.odrColJ - 1].Text;

                    if (GeneralFunctions.HaveToValidateRow(tableInfo.RowsInfo, strColRow) == false)
                    {
                        HTKKFile.RemoveValidate(sView, rowStart + i, this.odrColC - 1, false);
                        continue;
                    }

                    #region Kiem tra cot hoa don
                    if (string.IsNullOrEmpty(strColRow[0]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, this.odrColC - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")), 0);
                        iLevel = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, rowStart + i, this.odrColC - 1, false);
                    #endregion

                    #region Kiem tra CQT nhan Bien Ban Ban Tang
                    string maCQTCCuc_NKT = sView.Cells[rowStart + i, this.odrColJ - 1].Text.Trim();
                    if (maCQTCCuc_NKT == headerInfo.maCQTCapCuc)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, this.odrColE - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_116")), 0);
                        iLevel = 2;
                    }
                    #endregion                    
                }

                #region Kiem tra phu luc 1.7

                // L45 is read as a number here, whereas checkPL1_6 compares its text with "0". Any
                // value that ConvertToDouble reads as 0 triggers the tongCong check.
                double ct50 = ConvertHelpers.ConvertToDouble(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_45")[1], GeneralFunctions.ArrayCellId("L_45")[0]].Value);
                HTKKCMCCellInfo ct103 = sInfo.StaticCells.Find(cell => cell.Path.Equals("PL01_7_GTGT/tongCong"));
                if (ct50 == 0)
                {
                    if (ConvertHelpers.ConvertToDouble(ct103.Value) != 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ct103.CellTemplate.RowIndex - 1, ct103.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_98")), 0);
                        iLevel = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, ct103.CellTemplate.RowIndex - 1, ct103.CellTemplate.ColIndex - 1, true);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, ct103.CellTemplate.RowIndex - 1, ct103.CellTemplate.ColIndex - 1, true);
                }
                #endregion

                if (iLevel == 2)
                    sView.FpSpread.TabStrip[3].BackColor = Color.Pink;
                else if (iLevel == 1)
                    sView.FpSpread.TabStrip[3].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[3].BackColor = Color.White;
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        private void checkPL_MGT_ND92(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int iLevel = 0;
                levelWarning.TryGetValue(this.sheetIdxPL_MGT, out iLevel);

                if (!sView.FpSpread.Sheets[this.sheetIdxPL_MGT].Visible)
                    return;

                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[this.sheetIdxPL_MGT];
                HTKKCMCTableInfo tableInfo = sInfo.Tables[0];
                int rowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                double ct30_total = 0,
                    ct31_total = 0;
                string[] strColRow = new string[7];
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    strColRow[0] = sView.Cells[rowStart + i, odrColC - 1].Text;
                    // Convert.ToString gives an empty string for an empty cell.
                    strColRow[1] = Convert.ToString(sView.Cells[rowStart + i, odrColD - 1].Value);
                    strColRow[2] = sView.Cells[rowStart + i, odrColE - 1].Text;
                    strColRow[3] = Convert.ToString(sView.Cells[rowStart + i, odrColF - 1].Value);
                    strColRow[4] = Convert.ToString(sView.Cells[rowStart + i, odrColG - 1].Value);
                    strColRow[5] = sView.Cells[rowStart + i, odrColH - 1].Text;
                    strColRow[6] = sView.Cells[rowStart + i, odrColI - 1].Text;
                    // Marks on C, D and E are cleared before the checks, so each pass starts clean
                    // and only current problems stay pink.
                    HTKKFile.RemoveValidate(sView, rowStart + i, odrColC - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i, odrColD - 1, false);
                    HTKKFile.RemoveValidate(sView, rowStart + i, odrColE - 1, false);

                    // Only the exact texts "5" and "10" count. "5.0" or any other rate adds to
                    // neither total.
                    if (strColRow[6] == "5")
                    {
                        ct30_total += ConvertHelpers.ConvertToDouble(strColRow[4]);
                    }
                    if (strColRow[6] == "10")
                    {
                        ct31_total += ConvertHelpers.ConvertToDouble(strColRow[4]);
                    }
                    
                    #region Kiem tra cot hoa don
                    if (string.IsNullOrEmpty(strColRow[0]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, odrColC - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")), 0);
                        iLevel = 2;
                    }
                    #endregion

                    #region Kiem tra so luong
                    if (ConvertHelpers.ConvertToDouble(strColRow[1]) == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, odrColD - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")), 0);
                        iLevel = 2;
                    }
                    #endregion

                    #region Kiem tra CX
                    if (string.IsNullOrEmpty(strColRow[2]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, odrColE - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")), 0);
                        iLevel = 2;
                    }
                    #endregion
                }

                #region Kiem tra phu luc 1.MGT
                // Reads L33, L34, J33 and J34 from sheet 0 as numbers through
                // ConvertHelpers.ConvertToDouble.
                double ct30 = ConvertHelpers.ConvertToDouble(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_33")[1], GeneralFunctions.ArrayCellId("L_33")[0]].Value);
                double ct31 = ConvertHelpers.ConvertToDouble(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_34")[1], GeneralFunctions.ArrayCellId("L_34")[0]].Value);
                double ct32 = ConvertHelpers.ConvertToDouble(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("J_33")[1], GeneralFunctions.ArrayCellId("J_33")[0]].Value);
                double ct33 = ConvertHelpers.ConvertToDouble(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("J_34")[1], GeneralFunctions.ArrayCellId("J_34")[0]].Value);
                string strColId1 = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[14, HTKKFile.ColumnLettersToIndex("B") - 1].Text; //TA
                string strColId2 = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[15, HTKKFile.ColumnLettersToIndex("B") - 1].Text; //TC
                // L33 must equal exactly 5% of J33 minus the "5" total. Example: J33 = 1,000,000
                // with rate-5 rows summing 20,000 expects 30,000. L33 = 30,000 then clears the
                // mark, and 30,001 is flagged yellow with E_103. The mark goes on sheet 0 and
                // iLevel is not raised, so it changes no tab colour.
                if (ct30 == (ct32 * 0.05 - (ct30_total)))
                {
                    HTKKFile.RemoveValidate(sView.FpSpread.Sheets[0], GeneralFunctions.ArrayCellId("L_33")[1], GeneralFunctions.ArrayCellId("L_33")[0], false);
                }
                else
                {
                    // A cell that is already pink keeps its error mark instead of being turned
                    // yellow.
                    if (sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_33")[1], GeneralFunctions.ArrayCellId("L_33")[0]].BackColor != Color.Pink)
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView.FpSpread.Sheets[0], GeneralFunctions.ArrayCellId("L_33")[1], GeneralFunctions.ArrayCellId("L_33")[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_103")));
                    }
                }

                // Same check at 10% of J34 minus the "10" total, with message E_104. J34 = 400,000
                // and a total of 15,000 expect L34 = 25,000.
                if (ct31 == (ct33 * 0.1 - (ct31_total)))
                {
                    HTKKFile.RemoveValidate(sView.FpSpread.Sheets[0], GeneralFunctions.ArrayCellId("L_34")[1], GeneralFunctions.ArrayCellId("L_34")[0], false);
                }
                else
                {
                    if (sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_34")[1], GeneralFunctions.ArrayCellId("L_34")[0]].BackColor != Color.Pink)
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView.FpSpread.Sheets[0], GeneralFunctions.ArrayCellId("L_34")[1], GeneralFunctions.ArrayCellId("L_34")[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_104")));
                    }
                }
                #endregion

                if (iLevel == 2)
                    sView.FpSpread.TabStrip[this.sheetIdxPL_MGT].BackColor = Color.Pink;
                else if (iLevel == 1)
                    sView.FpSpread.TabStrip[this.sheetIdxPL_MGT].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[this.sheetIdxPL_MGT].BackColor = Color.White;
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Validates sheet 4. Each in-use row of its first table needs column C. A non-empty value
        /// in template cell 1's column must pass ValidateBase.CheckMaSoThue. A hidden sheet returns
        /// at once.
        /// </summary>
        private void checkPL1_1TD(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int iLevel = 0;
                levelWarning.TryGetValue(4, out iLevel);

                if (!sView.FpSpread.Sheets[4].Visible)
                    return;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[4];
                HTKKCMCTableInfo tableInfo = sInfo.Tables[0];
                int rowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                int col1 = tableInfo.RowsInfo.Cells[1].CellTemplate.ColIndex - 1;
                int col4 = tableInfo.RowsInfo.Cells[4].CellTemplate.ColIndex - 1;
                int iRow = 0;
                // Kiem tra tung dong chi tiet khong rong                
                string[] strColRow = new string[5];
                // Slot 4 takes template cell 4's default rather than a sheet value, so it is the
                // same for every row.
                string maLoaiKhoanMacDinh = tableInfo.RowsInfo.Cells[4].DefaultValue; //Ma loai khoan =3

                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    strColRow[0] = sView.Cells[rowStart + i, this.odrColC - 1].Text;
                    strColRow[1] = sView.Cells[rowStart + i, col1].Text;
                    strColRow[2] = sView.Cells[rowStart + i, this.odrColF - 1].Text;
                    strColRow[3] = sView.Cells[rowStart + i, this.odrColH - 1].Text;
                    strColRow[4] = maLoaiKhoanMacDinh;
                    // A row not in use loses its marks on C and template cell 1's column, and is
                    // skipped.
                    if (GeneralFunctions.HaveToValidateRow(tableInfo.RowsInfo, strColRow) == false)
                    {
                        HTKKFile.RemoveValidate(sView, rowStart + i, this.odrColC - 1, false);
                        HTKKFile.RemoveValidate(sView, rowStart + i, col1, false);
                        continue;
                    }
                    iRow++;

                    #region Kiem tra cot hoa don
                    if (string.IsNullOrEmpty(strColRow[0]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, this.odrColC - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")), 0);
                        iLevel = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, rowStart + i, this.odrColC - 1, false);
                    #endregion

                    #region Kiem tra ma so thue
                    if (!string.IsNullOrEmpty(strColRow[1]))
                    {
                        if (!ValidateBase.CheckMaSoThue(strColRow[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, col1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_82")), 0);
                            iLevel = 2;                           
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, rowStart + i, col1, false);
                        }
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, rowStart + i, col1, false);
                    }
                    #endregion
                }

                if (iLevel == 2)
                    sView.FpSpread.TabStrip[4].BackColor = Color.Pink;
                else if (iLevel == 1)
                    sView.FpSpread.TabStrip[4].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[4].BackColor = Color.White;
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Validates sheet 5, whose sheet info can hold several tables, each with a header of
        /// static cells and data rows. For each table it decides whether the header or any visible
        /// row holds data, checks the rows and the header, and requires the rows' column-4 shares
        /// to total exactly 100. It then checks the tongCong static cell against L45 on sheet 0.
        /// Finally, for each table, it checks that a row carries the current maCQTCapCuc in column
        /// AH.
        /// </summary>
        public void checkPL1_2TD(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int iLevel = 0;
                levelWarning.TryGetValue(5, out iLevel);

                if (!sView.FpSpread.Sheets[5].Visible)
                    return;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[5];
                List<HTKKCMCTableInfo> Tables = sInfo.Tables;
                // L45 on sheet 0, read as a number. Several checks below apply only when it is
                // non-zero, and the tongCong rules compare against it.
                double tongCong_Table = ConvertHelpers.ConvertToDouble(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_45")[1], GeneralFunctions.ArrayCellId("L_45")[0]].Value);
                HTKKCMCCellInfo tongCong_Static = sInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_2_TD_GTGT/tongCong"));

                #region Validate CTieu LHe voi Phu luc LHe: Al
                // With no tables, both per-table blocks do nothing and only the tongCong checks
                // run.
                if (Tables.Count > 0)
                {
                    // The header test uses table 0's header template for every table. Only slots
                    // 1, 2, 4 and 5 are re-read for each table; slots 0, 3, 6 and 7 keep table 0's
                    // template defaults.
                    HTKKCMCStaticOfTable staticInfoTable = Tables[0].Header;
                    string[] headerValues = new string[8];
                    headerValues[0] = Tables[0].Header.StaticCells[0].DefaultValue; //gtriMat
                    headerValues[3] = Tables[0].Header.StaticCells[3].DefaultValue; //Phinvanchuyen
                    headerValues[6] = Tables[0].Header.StaticCells[6].DefaultValue; //Giatinhthue
                    headerValues[7] = Tables[0].Header.StaticCells[7].DefaultValue; //Thuesuat

                    // Slot 6 is overwritten from the sheet on every row, so only slots 0 and 7
                    // keep their template defaults during the row test.
                    string[] tableValues = new string[8];
                    string dfTenNguoiGiaoDichNN = Tables[0].RowsInfo.Cells[0].DefaultValue;
                    string dfThueBQuan = Tables[0].RowsInfo.Cells[6].DefaultValue;
                    string dfThueMuaBan = Tables[0].RowsInfo.Cells[7].DefaultValue;
                    tableValues[0] = dfTenNguoiGiaoDichNN;
                    tableValues[6] = dfThueBQuan;
                    tableValues[7] = dfThueMuaBan;

                    HTKKCMCStaticOfTable staticTable;
                    HTKKCMCRowInfo rowInfo;
                    int rowStart = 0;

                    for (int k = 0; k < Tables.Count; k++)
                    {
                        staticTable = Tables[k].Header;
                        rowInfo = Tables[k].RowsInfo;
                        rowStart = Tables[k].Location.DataLocationTemplateRowStart - 1;

                        headerValues[1] = ConvertHelpers.ConvertToString(sView.Cells[staticTable.StaticCells[1].CellTemplate.RowIndex - 1, staticTable.StaticCells[1].CellTemplate.ColIndex - 1].Value);
                        headerValues[2] = ConvertHelpers.ConvertToString(sView.Cells[staticTable.StaticCells[2].CellTemplate.RowIndex - 1, staticTable.StaticCells[2].CellTemplate.ColIndex - 1].Value);

                        headerValues[4] = ConvertHelpers.ConvertToString(sView.Cells[staticTable.StaticCells[4].CellTemplate.RowIndex - 1, staticTable.StaticCells[4].CellTemplate.ColIndex - 1].Value);
                        headerValues[5] = ConvertHelpers.ConvertToString(sView.Cells[staticTable.StaticCells[5].CellTemplate.RowIndex - 1, staticTable.StaticCells[5].CellTemplate.ColIndex - 1].Value);

                        bool haveValHeader = GeneralFunctions.HaveToValidateHeaderRow(staticInfoTable, headerValues);
                        bool haveValTable = false;
                        // Each share is cast from double to decimal, which keeps at most 15
                        // significant digits. So 33.33 + 33.33 + 33.34 totals exactly 100 for the
                        // exact comparison with 100 below.
                        decimal tongTyLeDongGop = 0;
                        for (int i = 0; i < Tables[k].RowsValues.Count; i++)
                        {
                            tableValues[1] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + i, rowInfo.Cells[1].CellTemplate.ColIndex - 1].Value);
                            tableValues[2] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + i, rowInfo.Cells[2].CellTemplate.ColIndex - 1].Value);
                            tableValues[3] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + i, rowInfo.Cells[3].CellTemplate.ColIndex - 1].Value);
                            tableValues[4] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + i, rowInfo.Cells[4].CellTemplate.ColIndex - 1].Value);
                            tableValues[5] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + i, rowInfo.Cells[5].CellTemplate.ColIndex - 1].Value);
                            tableValues[6] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + i, rowInfo.Cells[6].CellTemplate.ColIndex - 1].Value);
                            // A hidden row never counts as in use, even if its cells hold values.
                            bool visibleRow = sView.Cells[rowStart + i, rowInfo.Cells[1].CellTemplate.ColIndex - 1].Row.Visible;

                            // There are three outcomes. A visible in-use row is checked.
                            // Otherwise, when the header holds data, the row's marks are cleared
                            // and it is still checked. Otherwise its marks are cleared and it is
                            // skipped.
                            if (GeneralFunctions.HaveToValidateRow(rowInfo, tableValues) && visibleRow)
                            {
                                haveValTable = true;
                            }
                            else if (haveValHeader)
                            {
                                HTKKFile.RemoveValidate(sView, rowStart + i, rowInfo.Cells[1].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, rowStart + i, rowInfo.Cells[2].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, rowStart + i, rowInfo.Cells[3].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, rowStart + i, rowInfo.Cells[4].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidateBackGround(sView, rowStart + i, rowInfo.Cells[5].CellTemplate.ColIndex - 1);                                
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, rowStart + i, rowInfo.Cells[1].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, rowStart + i, rowInfo.Cells[2].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, rowStart + i, rowInfo.Cells[3].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, rowStart + i, rowInfo.Cells[4].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidateBackGround(sView, rowStart + i, rowInfo.Cells[5].CellTemplate.ColIndex - 1);
                                continue;
                            }

                            

                            // Column 2 is optional but must pass CheckMaSoThue when filled. Column
                            // 3 is required.
                            if (!string.IsNullOrEmpty(tableValues[2]))
                            {
                                if (!ValidateBase.CheckMaSoThue(tableValues[2]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, rowInfo.Cells[2].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_82")), 0);
                                    iLevel = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, rowStart + i, rowInfo.Cells[2].CellTemplate.ColIndex - 1, false);
                                }
                            }
                            else                            
                            {
                                HTKKFile.RemoveValidate(sView, rowStart + i, rowInfo.Cells[2].CellTemplate.ColIndex - 1, false);
                            }

                            if (string.IsNullOrEmpty(tableValues[3]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, rowInfo.Cells[3].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")), 0);
                                iLevel = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, rowStart + i, rowInfo.Cells[3].CellTemplate.ColIndex - 1, false);
                            }

                            // Only rows that reach this point add to the sum: visible in-use rows,
                            // or every row when the header holds data.
                            tongTyLeDongGop += (decimal)ConvertHelpers.ConvertToDouble(tableValues[4]);
                            // Column 5 may be 0 only while L45 is 0. Otherwise a zero or empty
                            // amount is flagged.
                            if (ConvertHelpers.ConvertToDouble(tableValues[5]) == 0 && tongCong_Table != 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, rowInfo.Cells[5].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")), 0);
                                iLevel = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidateBackGround(sView, rowStart + i, rowInfo.Cells[5].CellTemplate.ColIndex - 1);
                            }
                        }
                        // With neither header data nor an in-use row, the table counts as empty
                        // and its header marks on cells 1, 2 and 5 are cleared.
                        if (!haveValTable && !haveValHeader)
                        {
                            HTKKFile.RemoveValidate(sView, staticTable.StaticCells[1].CellTemplate.RowIndex - 1, staticTable.StaticCells[1].CellTemplate.ColIndex - 1, false);
                            HTKKFile.RemoveValidate(sView, staticTable.StaticCells[2].CellTemplate.RowIndex - 1, staticTable.StaticCells[2].CellTemplate.ColIndex - 1, false);
                            HTKKFile.RemoveValidate(sView, staticTable.StaticCells[5].CellTemplate.RowIndex - 1, staticTable.StaticCells[5].CellTemplate.ColIndex - 1, false);
                        }
                        else
                        {
                            // Kiem tra bang con: cot ty le dong gop phai bang 100%
                            if (tongTyLeDongGop != 100)
                            {
                                // A total other than 100, for example 60 + 30 = 90, marks column 4
                                // on every row of the table with E_94, including rows skipped
                                // above.
                                for (int i = 0; i < Tables[k].RowsValues.Count; i++)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, rowInfo.Cells[4].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_94")), 0);
                                    iLevel = 2;
                                }
                            }
                            else
                            {
                                for (int i = 0; i < Tables[k].RowsValues.Count; i++)
                                {
                                    HTKKFile.RemoveValidate(sView, rowStart + i, rowInfo.Cells[4].CellTemplate.ColIndex - 1, false);
                                }
                            }

                            // Kiem tra thong tin header
                            if (string.IsNullOrEmpty(headerValues[1]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, staticTable.StaticCells[1].CellTemplate.RowIndex - 1, staticTable.StaticCells[1].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")), 0);
                                iLevel = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sView, staticTable.StaticCells[1].CellTemplate.RowIndex - 1, staticTable.StaticCells[1].CellTemplate.ColIndex - 1, false);

                            if (!string.IsNullOrEmpty(headerValues[2]))
                            {
                                if (!ValidateBase.CheckMaSoThue(headerValues[2]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, staticTable.StaticCells[2].CellTemplate.RowIndex - 1, staticTable.StaticCells[2].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_82")), 0);                                   
                                    iLevel = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, staticTable.StaticCells[2].CellTemplate.RowIndex - 1, staticTable.StaticCells[2].CellTemplate.ColIndex - 1, false);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, staticTable.StaticCells[2].CellTemplate.RowIndex - 1, staticTable.StaticCells[2].CellTemplate.ColIndex - 1, false);
                            }                            

                            // Header cell 5 follows the same zero rule as the rows: it is flagged
                            // only while L45 is non-zero.
                            if (ConvertHelpers.ConvertToDouble(headerValues[5]) == 0 && tongCong_Table != 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, staticTable.StaticCells[5].CellTemplate.RowIndex - 1, staticTable.StaticCells[5].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")), 0);
                                iLevel = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sView, staticTable.StaticCells[5].CellTemplate.RowIndex - 1, staticTable.StaticCells[5].CellTemplate.ColIndex - 1, false);
                        }
                    }
                }
                #endregion

                #region Validate Phu luc 1-2 phai co gia tri neu Co, Khong thi bang khong

                // When L45 is 0, the tongCong cell must also be 0. When L45 is non-zero, this
                // block adds no mark.
                if (tongCong_Table == 0)
                {
                    if (ConvertHelpers.ConvertToDouble(tongCong_Static.Value) != 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, tongCong_Static.CellTemplate.RowIndex - 1, tongCong_Static.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_99")), 0);
                        iLevel = 2;
                    }
                }
                #endregion

                #region Validate ct115 = ct50                
                // For TieuMucHachToanVal "06" only, tongCong must equal L45 exactly, for example
                // 1,200,000 against 1,200,000.
                if (PeriodInfo.TieuMucHachToanVal == "06")
                {
                    if (ConvertHelpers.ConvertToDouble(tongCong_Static.Value) != tongCong_Table)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, tongCong_Static.CellTemplate.RowIndex - 1, tongCong_Static.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_113")), 0);
                        iLevel = 2;
                    }
                }
                #endregion

                #region Kiem tra dong khac tinh hien thoi

                // The header info is fetched once. Each table is then searched from its first row
                // in column AH for this maCQTCapCuc.
                HTKKCMCTTinChungInfo headInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                string maCQT = headInfo.maCQTCapCuc;
                foreach (HTKKCMCTableInfo table in Tables)
                {
                    string maCQT_14 = maCQT;
                    int iStart = table.Location.DataLocationTemplateRowStart;
                    int odrColAH = HTKKFile.ColumnLettersToIndex("AH");
                    int odrColP = HTKKFile.ColumnLettersToIndex("P");
                    string strError = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_115"));
                    // A negative result from GetRowIndexInSViewByCompare2 marks column P on every
                    // row of that table with E_115. iStart is one-based, so iStart + i - 1 is the
                    // zero-based row. The local odrColP is the one-based P column, lowered by one.
                    int distance = GeneralFunctions.GetRowIndexInSViewByCompare2(sView, iStart, odrColAH, maCQT_14);
                    if (distance < 0)
                    {
                        for (int i = 0; i < table.RowsValues.Count; i++)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iStart + i - 1, odrColP - 1, strError, 0);
                        }
                        iLevel = 2;
                    }
                }

                #endregion
                if (iLevel == 2)
                    sView.FpSpread.TabStrip[5].BackColor = Color.Pink;
                else if (iLevel == 1)
                    sView.FpSpread.TabStrip[5].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[5].BackColor = Color.White;
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Returns false while the ct21 box (I23) on sheet 0 is ticked, after showing message
        /// 01GTGT0009; returns true otherwise. An empty checkbox cell cannot be unboxed to bool,
        /// and that exception is logged and rethrown to the caller.
        /// </summary>
        public bool ConfirmAddPhuLucTypeOne(FpSpread winFpSpread, SheetView sView)
        {
            try
            {
                bool b = (bool)winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value;
                if (b == true)
                {
                    frmMessage msg = new frmMessage("01GTGT0009", "", "3", "Cảnh báo");
                    msg.ShowDialog();
                    return false;
                }

                return true;

            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exc);
                throw exc;

            }
         }

        /// <summary>
        /// Same test as ConfirmAddPhuLucTypeOne, with message 01GTGT0010.
        /// </summary>
        public bool ConfirmAddPhuLucTypeTwo(FpSpread winFpSpread, SheetView sView)
        {
            try
            {
                bool b = (bool)winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value;
                if (b == true)
                {
                    frmMessage msg = new frmMessage("01GTGT0010", "", "3", "Cảnh báo");
                    msg.ShowDialog();
                    return false;
                }
                return true;

            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exc);
                throw exc;

            }
        }

        /// <summary>
        /// With actionType 1, M54 on sheet 0 becomes ROUND of I9 on sheet 1, and L41 (ct39) is
        /// pointed at M54, so I9 = 1,234.6 shows 1,235 in both. Any other actionType removes the
        /// L41 formula and sets L41 to 0. For type "B" it also locks L41.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                int[] cellId_M54 = GeneralFunctions.ArrayCellId("M_54");
                if (actionType == 1)
                {
                    string formulaCT39 = "ROUND('" + winFpSpread.Sheets[1].SheetName + "'!I9,0)";
                    winFpSpread.Sheets[0].Cells[cellId_M54[1], cellId_M54[0]].Formula = formulaCT39;
                    // The value is unboxed to double, so a non-double result throws into the catch
                    // before L41 is touched.
                    double value3 = (double)winFpSpread.Sheets[0].Cells[cellId_M54[1], cellId_M54[0]].Value;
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
            catch (Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
            }
        }


        /// <summary>
        /// Resets L41 to a fixed 0 for every actionType, without the type "B" lock that Refresh_1
        /// applies.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[CellId_ct39[1], CellId_ct39[0]].ResetFormula();
                winFpSpread.Sheets[0].Cells[CellId_ct39[1], CellId_ct39[0]].Value = 0;
            }
            catch (Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
            }
        }

        /// <summary>
        /// Re-derives the Q5 and R5 flags from which of sheet infos 4 and 5 exist; the other
        /// parameters do not affect the result. ClearData_4, Refresh_5 and ClearData_5 do the same.
        /// </summary>
        public void Refresh_4(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                CheckPhuLucAnHien(winFpSpread, ToKhaiInfo);
            }
            catch (Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
            }
        }

        public void ClearData_4(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                CheckPhuLucAnHien(winFpSpread, ToKhaiInfo);
            }
            catch (Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
            }
        }

        public void Refresh_5(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo,  HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                CheckPhuLucAnHien(winFpSpread, ToKhaiInfo);
            }
            catch (Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
            }
        }

        public void ClearData_5(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                CheckPhuLucAnHien(winFpSpread, ToKhaiInfo);
            }
            catch (Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
            }
        }

        /// <summary>
        /// Handles clicks on the two checkboxes of sheet 0, found by the active cell's zero-based
        /// position. Ticking B18 unlocks the D20 combo; unticking it clears P20, resets D20 and
        /// locks it again. A click on ct21 (I23) runs XuLyCheckboxCt21 with its prompt. Obj becomes
        /// true only when the user confirmed zeroing the ct21 cells.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet, out bool Obj)
        {
            Obj = false;
            try
            {
                int colIndex = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int rowIndex = winFpSpread.ActiveSheet.ActiveRowIndex;

                if (colIndex == CellId_ckbGiaHan[0] & rowIndex == CellId_ckbGiaHan[1])
                {
                    // Reads the box from sheet 0's active cell. An empty value cannot be unboxed,
                    // and the exception is logged with no lock change.
                    bool isCheck = (bool)winFpSpread.Sheets[0].ActiveCell.Value;
                    if (isCheck)
                        winFpSpread.ActiveSheet.Cells[CellId_cbbGiaHan[1], CellId_cbbGiaHan[0]].Locked = false;
                    else
                    {
                        winFpSpread.ActiveSheet.Cells[CellId_maGiaHan[1], CellId_maGiaHan[0]].Value = null;
                        winFpSpread.ActiveSheet.Cells[CellId_cbbGiaHan[1], CellId_cbbGiaHan[0]].ResetValue();
                        winFpSpread.ActiveSheet.Cells[CellId_cbbGiaHan[1], CellId_cbbGiaHan[0]].Locked = true;
                    }
                }
                else if (colIndex == CellId_ct21[0] & rowIndex == CellId_ct21[1])
                {
                    Obj = this.XuLyCheckboxCt21(winFpSpread, false, ToKhaiInfo, TTinChung.mst, DicSheet);
                }                                
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }

        }

        /// <summary>
        /// Runs after an edit on sheet 0, with one-based iRow and iCol, which is why one is
        /// subtracted before comparing them with cell ids. It applies the L45/L47 rule on every
        /// call. Then, only while sheet 0 is active, it restores 0 in an emptied L24, sets the L34
        /// or L33 formula when J34 or J33 was edited, and refreshes the sheet 2 cells that depend
        /// on sheet 0.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread,  HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

                this.XuLyChiTieu40(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], false);

                if(winFpSpread.ActiveSheetIndex == 0)
                {
                    if (iRow - 1 == CellId_ct22[1] & iCol - 1 == CellId_ct22[0])
                    {
                        if (winFpSpread.Sheets[0].Cells[CellId_ct22[1], CellId_ct22[0]].Text == "")
                            winFpSpread.Sheets[0].Cells[CellId_ct22[1], CellId_ct22[0]].Value = 0;
                    }
                    if (iRow -1 == CellId_ct32[1] & iCol -1 == CellId_ct32[0])
                    {
                        // Editing J34 makes L34 a live formula. For example, J34 = 1,234,567 gives
                        // ROUND(123,456.7) = 123,457.
                        winFpSpread.Sheets[0].Cells[CellId_ct33[1], CellId_ct33[0]].Formula = "ROUND(J34*10/100,0)";
                    }
                    if(iRow - 1 == CellId_ct30[1] & iCol -1 == CellId_ct30[0])
                    {
                        // Editing J33 makes L33 a live formula at 5%. For example, J33 = 123,456
                        // gives ROUND(6,172.8) = 6,173.
                        winFpSpread.Sheets[0].Cells[CellId_ct31[1], CellId_ct31[0]].Formula = "ROUND(J33*5/100,0)";
                    }

                    // TinhLaiCt06_PL_01_6 and SetLaiChiTieu07_PL01_6 each act only on edits in
                    // their own cell ranges. SetLaiCt15_17_PL01_6 then runs for every sheet 0 edit
                    // when sheet info 2 exists.
                    this.TinhLaiCt06_PL_01_6(winFpSpread, ToKhaiInfo, (int)iRow, (int)iCol);
                    this.SetLaiChiTieu07_PL01_6(winFpSpread, ToKhaiInfo, (int)iRow, (int)iCol);
                    if (ToKhaiInfo.SheetInfos[2] !=null)
                        this.SetLaiCt15_17_PL01_6(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2]);
                }                
            }
            catch (Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
            }
        }

        public void CellChange_1(FpSpread winFpSpread,  HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {                
                int rowStart_PL01_5 = ToKhaiInfo.SheetInfos[1].Tables[0].Location.DataLocationTemplateRowStart;
                if (winFpSpread.ActiveSheetIndex == 1 & iRow >= rowStart_PL01_5 & iCol == odrColI)
                {
                    this.XuLyChiTieu40(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], false);
                    winFpSpread.Sheets[0].Cells[CellId_ct39[1], CellId_ct39[0]].Formula = this.strCellId_01_5_tong6;
                }
                if(ToKhaiInfo.SheetInfos[2] != null)
                {
                    this.SetLaiCt15_17_PL01_6(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2]);
                }
            }
            catch (Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
            }
        }

        /// <summary>
        /// Runs after an edit on sheet 2. An edit in column E or F reruns the row lookup. An edit
        /// in column G or H inside a table reruns SetLaiCt15_17_PL01_6, as does an edit on the row
        /// of the ct07 static cell. iCol and iRow are one-based, like the ColumnLettersToIndex
        /// results and the template RowIndex they are compared with.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread,  HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sInfo = (ToKhaiInfo).SheetInfos[2];

                int colThueBQuan = HTKKFile.ColumnLettersToIndex("E");// vi tri cot ma huyen                
                int colMucThueBQuan = HTKKFile.ColumnLettersToIndex("F");// vi tri cot ma tinh

                // A row outside every table needs a separate case, which is why the G/H branch
                // tests tableIndex >= 0.
                int tableIndex = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                int colCX = HTKKFile.ColumnLettersToIndex("G");
                int colThueSuat = HTKKFile.ColumnLettersToIndex("H");

                // Lay Them thong tin tinh huyen
                if ((iCol == colThueBQuan) || (iCol == colMucThueBQuan))
                    this.LayThemThongTinTinhHuyen_PL01_6(sView, (int)iRow);

                // Set lai chi tieu 15-17
                if ((tableIndex >= 0) && (iCol == colCX || iCol == colThueSuat))
                {                    
                    this.SetLaiCt15_17_PL01_6(sView, sInfo);
                }

                // Set lai chi tieu 07
                string pathCt07 = "PL01_6_GTGT/ct07";
                HTKKCMCCellInfo ct07Static = sInfo.StaticCells.FirstOrDefault(x => x.Path == pathCt07);
                if (iRow == ct07Static.CellTemplate.RowIndex)
                {
                    this.SetLaiCt15_17_PL01_6(sView,sInfo);
                }
            }
            catch (Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
            }
        }

        /// <summary>
        /// After an edit on sheet 3, an edit in column E or F reruns
        /// LayThemThongTinTinhHuyen_PL_01_7 for that one-based row.
        /// </summary>
        public void CellChange_3(FpSpread winFpSpread,  HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[3];
                int maHuyen = HTKKFile.ColumnLettersToIndex("E");// vi tri cot ma huyen
                int maTinh = HTKKFile.ColumnLettersToIndex("F");// vi tri cot ma tinh
                if ((iCol == maHuyen) || (iCol == maTinh))
                    this.LayThemThongTinTinhHuyen_PL_01_7(sView, (int)iRow);
            }
            catch (Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
            }
        }

        /// <summary>
        /// Runs after an edit on sheet 5; the column edited decides the work. U recomputes the
        /// tongCong total and the U column of one table. R recomputes one row's U and the R total
        /// of its table. P or AJ reruns the row lookups, and C, H or P restyles the row's table.
        /// The first two branches use the active sheet's index for model and view; the rest use
        /// sheet 5 directly.
        /// </summary>
        public void CellChange_5(FpSpread winFpSpread,  HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                if (iCol == HTKKFile.ColumnLettersToIndex("U"))
                {
                    double totalVal = 0;

                    bool bLoop = false;
                    int tableLoc = -1;
                    // Every table's header cell 5 adds to the total. tableLoc keeps the last table
                    // whose header cell 5 sits on the edited one-based row.
                    for (int t = 0; t < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; t++)
                    {
                        HTKKCMCTableInfo ti = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[t];

                        //so sanh dong co thay doi co lon hon dong dau cua table
                        if (iRow == ti.Header.StaticCells[5].CellTemplate.RowIndex)
                        {
                            tableLoc = t;
                            bLoop = true;
                        }
                        // The header value comes from the model, not the sheet, with every "."
                        // removed before conversion, so "1.500.000" counts as 1500000.
                        totalVal += ConvertHelpers.ConvertToDouble(ti.Header.StaticCells[5].Value.Replace(".", ""));
                    }

                    // Only an edit on a header cell 5 row rewrites tongCong and that table's rows.
                    // Other U edits change nothing in this branch.
                    if (bLoop)
                    {
                        HTKKCMCCellInfo ciInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(cell => cell.Path.Equals("PL_01_2_TD_GTGT/tongCong"));
                        winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[ciInfo.CellTemplate.RowIndex - 1, ciInfo.CellTemplate.ColIndex - 1].Value = totalVal;
                        HTKKCMCTableInfo ti = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[tableLoc];
                        int iToRow = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[tableLoc].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[tableLoc].RowsValues.Count;
                        // Row positions are one-based, hence x - 1. Each row's U becomes the
                        // header value times its R share: header "2.000.000" with R 25 gives
                        // 500,000. Commas in R become dots before conversion.
                        for (int x = ti.Location.DataLocationTemplateRowStart; x < iToRow; x++)
                        {
                            double curValue = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[x - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            double checkValue = ConvertHelpers.ConvertToDouble(ti.Header.StaticCells[5].Value.Replace(".", ""));
                            winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[x - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = checkValue * (curValue / 100);
                        }
                    }
                }
                else if (iCol == HTKKFile.ColumnLettersToIndex("R"))
                {
                    // checkRowCell restarts at -1 for each table and records the table that holds
                    // the edited row.
                    int checkRowCell = 0;
                    for (int c = 0; c < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; c++)
                    {
                        double sum = 0;
                        checkRowCell = -1;
                        HTKKCMCTableInfo ti = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[c];
                        int iToRow = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[c].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[c].RowsValues.Count;

                        // The loop sums every R value in the table. Only the edited row gets its U
                        // recomputed, as header value times R/100.
                        for (int x = ti.Location.DataLocationTemplateRowStart; x < iToRow; x++)
                        {
                            double curValue = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[x - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            double checkValue = ConvertHelpers.ConvertToDouble(ti.Header.StaticCells[5].Value.Replace(".", ""));
                            sum += curValue;
                            if (iRow == x)
                            {
                                checkRowCell = c;
                                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = checkValue * (curValue / 100);
                            }
                        }

                        // The R sum goes to column R on the row of header cell 4 of the table
                        // holding the edited row. Shares of 40, 35 and 25 write 100.
                        if (checkRowCell > -1)
                            winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[checkRowCell].Header.StaticCells[4].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Value = sum;
                    }
                }

                int odrColP = HTKKFile.ColumnLettersToIndex("P"); // -- Ma Tinh
                int odrColAJ = HTKKFile.ColumnLettersToIndex("AJ"); // -- Ma huyen

                // These locals are the one-based P and AJ columns compared with iCol. In this
                // branch LayThemThongTinTinhHuyen_PL_01_2_TD runs before
                // LayThemThongTinCQTChiCuc_PL_01_2_TD, the reverse of the order in AutoBindData_5
                // and FinishImportXML.
                if ((iCol == odrColP) || (iCol == odrColAJ))
                {                    
                    this.LayThemThongTinTinhHuyen_PL_01_2_TD(winFpSpread.Sheets[5], (int)iRow);
                    this.LayThemThongTinCQTChiCuc_PL_01_2_TD(winFpSpread.Sheets[5], (int)iRow);
                }

                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[5];
                SheetView sView = winFpSpread.Sheets[5];
                int colC = HTKKFile.ColumnLettersToIndex("C");
                int colH = HTKKFile.ColumnLettersToIndex("H");
                int colP = HTKKFile.ColumnLettersToIndex("P");
                // An edit in C, H or P restyles the table found by DetectIndexOfTable through
                // SetLaiDongCon with the C/AR and H/AS pairs, passing -1 where the other callers
                // pass a row number.
                if (iCol == colC || iCol == colH || iCol == colP)
                {
                    int tableIndex = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                    GeneralFunctions.SetLaiDongCon(sView,sInfo, tableIndex, -1, colC, HTKKFile.ColumnLettersToIndex("AR"));
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, tableIndex, -1, colH, HTKKFile.ColumnLettersToIndex("AS"));
                }
            }
            catch (Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
            }
        }

        /// <summary>
        /// Recomputes the tongCong cell of the active sheet as the sum of every table's header cell
        /// 5 model value, with dots removed. "1.500.000" and "2.000.000" give 3,500,000. A missing
        /// tongCong path makes Find return null, and the write throws into the catch.
        /// </summary>
        public void UpdateFormula_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                double totalVal = 0;
                for (int t = 0; t < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; t++)
                {
                    HTKKCMCTableInfo ti = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[t];
                    totalVal += ConvertHelpers.ConvertToDouble(ti.Header.StaticCells[5].Value.Replace(".", ""));
                }
                HTKKCMCCellInfo ciInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(cell => cell.Path.Equals("PL_01_2_TD_GTGT/tongCong"));
                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[ciInfo.CellTemplate.RowIndex - 1, ciInfo.CellTemplate.ColIndex - 1].Value = totalVal;
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        public void CellChange_7(FpSpread winFpSpread,  HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                
            }
            catch (Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
            }
        }

        /// <summary>
        /// Builds a spreadsheet formula string, not a number. soNgayNC days are split into bands by
        /// where hanNop, from GeneralFunctions.GetHanNopToKhai, falls relative to the fixed
        /// milestone dates. Each band adds days*strColRow*rate/100, with a rate of 0.05, 0.07 or
        /// 0.03, and strColRow is pasted in as text. Exceptions are logged and rethrown.
        /// </summary>
        public static string GetFormulaTienPNC(int countRowDyn, double soTien, string strColRow, int soNgayNC, HTKKPeriodInfo periodInfor)
        {
            try
            {
                
                int soDay;
                DateTime hanNop = GeneralFunctions.GetHanNopToKhai(periodInfor, null);
                if (!periodInfor.NgayLapKHBS.Equals(""))
                {
                    ConvertHelpers.ConvertToDateTime(periodInfor.NgayLapKHBS, "d/M/yyyy");
                }
                DateTime begin_2013 = new DateTime(2013, 7, 1);
                DateTime milestone_09_2013 = new DateTime(2013, 9, 28);// ngày 28/9/2013
                DateTime milestone_2014 = new DateTime(2014, 12, 31);// ngày 31/12/2014
                DateTime milestone_06_2016 = new DateTime(2016, 6, 30); //ngày 30/6/2016

                int soNgay_now_milestone_2014;
                int soNgay_09_2013_now;
                int soNgay_2014_09_2013;
                int soNgay_2016_2014;
                string formula = "";

                soDay = soNgayNC;
                // For a deadline before begin_2013, the days up to milestone_09_2013 run at 0.05,
                // then up to milestone_2014 at 0.07, then up to milestone_06_2016 at 0.05, and any
                // remaining days at 0.03. A soDay that ends inside an earlier band stops the sum
                // there.
                if (DateTime.Compare(hanNop, begin_2013) < 0)
                {
                    soNgay_09_2013_now = GetSoNgay(hanNop, milestone_09_2013);
                    soNgay_2014_09_2013 = GetSoNgay(milestone_09_2013, milestone_2014);
                    soNgay_2016_2014 = GetSoNgay(milestone_2014, milestone_06_2016);
                    if (soDay > GetSoNgay(hanNop, milestone_06_2016))
                    {
                        formula = soNgay_09_2013_now + "*" + strColRow + "*0.05/100 + " +
                                                      soNgay_2014_09_2013 + "*" + strColRow + "*0.07/100 + " +
                                                      soNgay_2016_2014 + "*" + strColRow + "*0.05/100 + " +
                                                      (soDay - soNgay_09_2013_now -
                                                       soNgay_2014_09_2013 - soNgay_2016_2014) + "*" +
                                                      strColRow + "*0.03/100";
                    }
                    else if (soDay <= GetSoNgay(hanNop, milestone_06_2016) && soDay > GetSoNgay(hanNop, milestone_2014))
                    {
                        formula = soNgay_09_2013_now + "*" + strColRow + "*0.05/100 + " +
                                                      soNgay_2014_09_2013 + "*" + strColRow + "*0.07/100 + " +
                                                      (soDay - soNgay_09_2013_now - soNgay_2014_09_2013) + "*" +
                                                      strColRow + "*0.05/100";
                    }
                    else if (soDay <= GetSoNgay(hanNop, milestone_2014) && soDay > GetSoNgay(hanNop, milestone_09_2013))
                    {
                        formula = soNgay_09_2013_now + "*" + strColRow + "*0.05/100 + " +
                                                      (soDay - soNgay_09_2013_now) + "*" + strColRow + "*0.07/100";
                    }
                    else
                    {
                        formula = soDay + "*" + strColRow + "*0.05/100";
                    }
                }
                else if (DateTime.Compare(hanNop, begin_2013) >= 0 && DateTime.Compare(hanNop, milestone_2014) <= 0)
                {
                    // For a deadline from begin_2013 to milestone_2014: after milestone_09_2013,
                    // the first segment is empty and the second is the days to milestone_2014.
                    // Otherwise the first segment is the days to milestone_09_2013 plus one, and
                    // the second spans the two milestones. Both segments use 0.07 when soDay
                    // reaches past milestone_2014.
                    if (DateTime.Compare(hanNop, milestone_09_2013) > 0)
                    {
                        soNgay_now_milestone_2014 = 0;
                        soNgay_09_2013_now = GetSoNgay(hanNop, milestone_2014);
                    }
                    else
                    {
                        soNgay_now_milestone_2014 = GetSoNgay(hanNop, milestone_09_2013) + 1;
                        soNgay_09_2013_now = GetSoNgay(milestone_09_2013, milestone_2014);
                    }
                    soNgay_2014_09_2013 = GetSoNgay(milestone_2014, milestone_06_2016);
                    if (soDay > GetSoNgay(hanNop, milestone_06_2016))
                    {
                        formula = soNgay_now_milestone_2014 + "*" + strColRow + "*0.07/100 + " +
                                                      soNgay_09_2013_now + "*" + strColRow + "*0.07/100 + " +
                                                      soNgay_2014_09_2013 + "*" + strColRow + "*0.05/100 + " +
                                                      (soDay - soNgay_now_milestone_2014 -
                                                       soNgay_09_2013_now - soNgay_2014_09_2013) + "*" +
                                                      strColRow + "*0.03/100";
                    }
                    else if (soDay <= GetSoNgay(hanNop, milestone_06_2016) && soDay > GetSoNgay(hanNop, milestone_2014))
                    {
                        formula = soNgay_now_milestone_2014 + "*" + strColRow + "*0.07/100 + " +
                                                      soNgay_09_2013_now + "*" + strColRow + "*0.07/100 + " +
                                                      (soDay - soNgay_now_milestone_2014 -
                                                       soNgay_09_2013_now) + "*" + strColRow + "*0.05/100";
                    }
                    else if (soDay <= GetSoNgay(hanNop, milestone_2014) && soDay > GetSoNgay(hanNop, milestone_09_2013))
                    {
                        // When soDay ends between milestone_09_2013 and milestone_2014, both parts
                        // use 0.05 up to 90 days and 0.07 above 90.
                        if (soDay <= 90)
                        {
                            formula = soNgay_now_milestone_2014 + "*" + strColRow + "*0.05/100 + " +
                                (soDay - soNgay_now_milestone_2014) + "*" + strColRow + "*0.05/100";
                        }
                        else
                        {
                            formula = soNgay_now_milestone_2014 + "*" + strColRow + "*0.07/100 + " +
                                   (soDay - soNgay_now_milestone_2014) + "*" + strColRow + "*0.07/100";
                        }
                    }
                    else
                    {
                        formula = soDay + "*" + strColRow + "*0.05/100";
                    }
                }
                else if (DateTime.Compare(hanNop, milestone_2014) > 0 && DateTime.Compare(hanNop, milestone_06_2016) <= 0)
                {
                    // For a deadline after milestone_2014 up to milestone_06_2016, the days to
                    // milestone_06_2016 run at 0.05 and the rest at 0.03. With 527 days to that
                    // milestone and soDay 600, the body is "527*X*0.05/100 + 73*X*0.03/100" for
                    // strColRow X. With soDay 200 it is "200*X*0.05/100".
                    soNgay_2016_2014 = GetSoNgay(hanNop, milestone_06_2016);
                    if (soDay > GetSoNgay(hanNop, milestone_06_2016))
                    {
                        formula = soNgay_2016_2014 + "*" + strColRow + "*0.05/100 + " +
                            (soDay - soNgay_2016_2014) + "*" + strColRow + "*0.03/100";
                    }
                    else
                    {

                        formula = soDay + "*" + strColRow + "*0.05/100";
                    }
                }
                else
                {
                    // A deadline after milestone_06_2016 puts every day at 0.03.
                    formula = soDay + "*" + strColRow + "*0.03/100";
                }
                // A match on the first entry is at index 0, so any index of 0 or more counts.
                // These menu IDs round to 2 decimals. All
                // other menu IDs round to whole units.
                if ("~08~44~21~40~42~98~99~93~92~89~".IndexOf("~" + periodInfor.menuID + "~") >= 0)
                {
                    // For a body B this gives IF(B>0,ROUND(B,2),0), so a zero or negative B
                    // evaluates to 0.
                    formula = "IF(" + formula + ">0,ROUND(" + formula + ",2),0)";
                }
                else
                {
                    formula = "IF(" + formula + ">0,ROUND(" + formula + ",0),0)";
                }
                return formula;
            }
            catch (Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
                throw exception1;
            }
        }

        /// <summary>
        /// Counts whole days from fromDate to toDate, since TimeSpan.Days drops any part day. 36
        /// hours give 1, and an earlier toDate gives a negative count.
        /// </summary>
        public static int GetSoNgay(DateTime fromDate, DateTime toDate)
        {
            try
            {
                TimeSpan span = toDate - fromDate;
                return span.Days;
            }
            catch (Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
                return -1;
            }
        }

        // -- Kiem tra checkbox CT21: neu duoc chon thi xoa ve 0 va khoa cac o nhap cua cac chi tieu phat sinh trong ky
        private bool XuLyCheckboxCt21(FpSpread winFpSpread, bool isBindData, HTKKCMCToKhaiInfo ToKhaiInfo, string mstNNT, Dictionary<string, int> DicSheet)
        {
            // Turns sheet 0's Protect on so that Locked takes effect. It then zeroes and locks, or
            // unlocks, ten cells: J27, L27, L28, J30, J32, J33, L33, J34, L34 and J35, because the
            // row constants are zero-based. When binding, a ticked box acts without asking and the
            // method returns false. On a click, the Yes/No prompt decides: Yes returns true, and
            // No unticks the box. Unticking only unlocks; the values stay. Exceptions are
            // rethrown.
            try
            {
                int colJ = HTKKFile.ColumnLettersToIndex("J") - 1;                
                int colL = HTKKFile.ColumnLettersToIndex("L") - 1;

                // ConvertHelpers.ConvertToBool reads the box. The bool.Parse of its own ToString
                // below gives back the same value.
                bool isCheck = ConvertHelpers.ConvertToBool(winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value);
                int rowCt22 = 26; //-- Dòng 22
                int rowCt26 = 27; //-- Dòng 26
                int rowCt29 = 29; //-- Dòng 29
                int rowCt30 = 31; //-- Dòng 30
                int rowCt31 = 32; //-- Dòng 31
                int rowCt32 = 33; //-- Dòng 32
                int rowCt32a = 34; //-- Dòng 32a
                winFpSpread.Sheets[0].Protect = true;

                if (bool.Parse(isCheck.ToString()))
                {
                    DialogResult rs = DialogResult.Yes;
                    if (!isBindData)
                        rs = MessageBox.Show("Các số liệu đã có trong các chỉ tiêu phát sinh trong kỳ sẽ bị xóa bằng 0. Bạn có đồng ý không?", "Thong bao", MessageBoxButtons.YesNo);

                    if (rs == DialogResult.Yes)
                    {
                        this.ResetValueCell_Zero(winFpSpread.Sheets[0], rowCt22, colJ);
                        this.ChangeLockedCell(winFpSpread.Sheets[0], rowCt22, colJ, true);

                        this.ResetValueCell_Zero(winFpSpread.Sheets[0], rowCt22, colL);
                        this.ChangeLockedCell(winFpSpread.Sheets[0], rowCt22, colL, true);

                        this.ResetValueCell_Zero(winFpSpread.Sheets[0], rowCt26, colL);
                        this.ChangeLockedCell(winFpSpread.Sheets[0], rowCt26, colL, true);

                        this.ResetValueCell_Zero(winFpSpread.Sheets[0], rowCt29, colJ);
                        this.ChangeLockedCell(winFpSpread.Sheets[0], rowCt29, colJ, true);

                        this.ResetValueCell_Zero(winFpSpread.Sheets[0], rowCt30, colJ);
                        this.ChangeLockedCell(winFpSpread.Sheets[0], rowCt30, colJ, true);

                        this.ResetValueCell_Zero(winFpSpread.Sheets[0], rowCt31, colJ);
                        this.ChangeLockedCell(winFpSpread.Sheets[0], rowCt31, colJ, true);

                        this.ResetValueCell_Zero(winFpSpread.Sheets[0], rowCt31, colL);
                        this.ChangeLockedCell(winFpSpread.Sheets[0], rowCt31, colL, true);

                        this.ResetValueCell_Zero(winFpSpread.Sheets[0], rowCt32, colJ);
                        this.ChangeLockedCell(winFpSpread.Sheets[0], rowCt32, colJ, true);

                        this.ResetValueCell_Zero(winFpSpread.Sheets[0], rowCt32, colL);
                        this.ChangeLockedCell(winFpSpread.Sheets[0], rowCt32, colL, true);

                        this.ResetValueCell_Zero(winFpSpread.Sheets[0], rowCt32a, colJ);
                        this.ChangeLockedCell(winFpSpread.Sheets[0], rowCt32a, colJ, true);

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
                    this.ChangeLockedCell(winFpSpread.Sheets[0], rowCt22, colJ, false);
                    this.ChangeLockedCell(winFpSpread.Sheets[0], rowCt22, colL, false);
                    this.ChangeLockedCell(winFpSpread.Sheets[0], rowCt26, colL, false);
                    this.ChangeLockedCell(winFpSpread.Sheets[0], rowCt29, colJ, false);
                    this.ChangeLockedCell(winFpSpread.Sheets[0], rowCt30, colJ, false);
                    this.ChangeLockedCell(winFpSpread.Sheets[0], rowCt31, colJ, false);
                    this.ChangeLockedCell(winFpSpread.Sheets[0], rowCt31, colL, false);
                    this.ChangeLockedCell(winFpSpread.Sheets[0], rowCt32, colJ, false);
                    this.ChangeLockedCell(winFpSpread.Sheets[0], rowCt32, colL, false);
                    this.ChangeLockedCell(winFpSpread.Sheets[0], rowCt32a, colJ, false);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return false;
        }

        /// <summary>
        /// L45 (zero-based row 44) controls L47 (row 46). A non-zero L45, such as 5,000, sets L47
        /// to 0 and locks it. A zero or empty L45 unlocks L47 and leaves its value. isBindData and
        /// sInfoTK do not change the outcome, and exceptions are rethrown.
        /// </summary>
        private void XuLyChiTieu40(SheetView sView, HTKKCMCSheetInfo sInfoTK, bool isBindData)
        {
            try
            {
                double ct39 = 0;
                int row40 = 44;//so thu tu dong row40
                int row42 = 46;//so thu tu dong row42
                int odrColL = HTKKFile.ColumnLettersToIndex("L") - 1;                
                ct39 = ConvertHelpers.ConvertToDouble(sView.Cells[row40, odrColL].Value);
                if (ct39 != 0)
                {
                    sView.Cells[row42, odrColL].Value = 0;
                    sView.Cells[row42, odrColL].Locked = true;
                }
                else
                    sView.Cells[row42, odrColL].Locked = false;

                
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// An error such as an index outside the sheet is logged, not thrown, so the caller carries
        /// on.
        /// </summary>
        public void ResetValueCell_Zero(SheetView sView, int rowIndex, int columnIndex)
        {
            try
            {
                sView.Cells[rowIndex, columnIndex].Value = 0;
            }
            catch (Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
            }
        }

        /// <summary>
        /// Locked blocks editing only while the sheet's Protect is on; XuLyCheckboxCt21 turns
        /// Protect on before calling this.
        /// </summary>
        public void ChangeLockedCell(SheetView sView, int rowIndex, int columnIndex, bool valueChange)
        {
            try
            {
                sView.Cells[rowIndex, columnIndex].Locked = valueChange;
            }
            catch (Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
            }
        }

        /// <summary>
        /// Finds the previous period's value in saved files, only for LoaiToKhai "C" and only when
        /// the DATAFILES folder for headerInfo.mst exists. Candidate names from
        /// GetPreperiodFileName_ThangQuy are tried in order. The first file whose name contains a
        /// candidate supplies its L_48 value, and both loops stop there. Returns null when nothing
        /// matches.
        /// </summary>
        private double? GetPreperiod_CT43Value(HTKKPeriodInfo periodInfo, HTKKCMCToKhaiInfo toKhaiInfo, HTKKHeaderInfo headerInfo)
        {
            try
            {
                double? value = null;
                
                List<string> preperiodFilenames = GeneralFunctions.GetPreperiodFileName_ThangQuy(periodInfo, toKhaiInfo);
                                
                string folderPath = HTKKConfig.DATAFILES + "\\" + headerInfo.mst;
                DirectoryInfo dirPath = new DirectoryInfo(folderPath);

                bool existFolderPath = periodInfo.LoaiToKhai.Equals("C") && dirPath.Exists;
                if (existFolderPath && preperiodFilenames.Count > 0)
                {                                       
                    // GetFiles returns the folder's files in no guaranteed order. When several
                    // names contain the same candidate, which file is read is not fixed.
                    FileInfo[] xmlFiles = dirPath.GetFiles();
                    if (xmlFiles.Length > 0)
                    {
                        bool isFound = false;
                        foreach (string preperiodFilename in preperiodFilenames)
                        {
                            foreach (FileInfo file in xmlFiles)
                            {                                
                                if (file.Name.Contains(preperiodFilename))                                
                                {
                                    string data = GeneralFunctions.GetValueInXml(folderPath + "\\" + file.Name, "L_48");                               
                                    value = Convert.ToDouble(data);
                                    isFound = true;//break the loop
                                    break;
                                }                                                               
                            }
                            if (isFound)
                            {
                                break;
                            }
                        }
                    }
                }

                return value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the year of the local clock at call time.
        /// </summary>
        public int GetDefaultYear()
        {
            return DateTime.Now.Year;
        }

        /// <summary>
        /// Same lookup scheme as getTenThueSuat, on Catalogue_DM_NNKD.xml, but each Value needs
        /// three "###" parts. The code is matched against the second part and the third part is
        /// returned: "x###01###Name" for "01" returns "Name". There is no catch, so file or parse
        /// errors reach the caller.
        /// </summary>
        private string getTenNNKD(string maNNKD)
        {
            string tenNNKD = "";
            XmlDataDocument dataDocument = new XmlDataDocument();
            dataDocument.XmlResolver = null;
            FileStream reader_catalogue = new FileStream(HTKKConfig.INTERFACE_INI + "\\" + "Catalogue_DM_NNKD.xml", FileMode.Open, FileAccess.Read);
            dataDocument.Load(reader_catalogue);

            XmlNodeList nList = dataDocument.GetElementsByTagName("Item");
            Dictionary<string, string> Dm_cq_daily = new Dictionary<string, string>();
            foreach (XmlNode node in nList)
            {
                string tenMaNNKD = node.Attributes["Value"].Value;

                string[] arr = Regex.Split(tenMaNNKD, "###");
                if (arr.Length < 3) continue;
                if (maNNKD == arr[1])
                {
                    tenNNKD = arr[2];
                    break;

                }

            }
            return tenNNKD;
        }

        // -- Lay them thong tin Tinh, Huyen
        public void LayThemThongTinTinhHuyen_PL01_6(SheetView sView, int iRow)
        {
            // Reads the column M and L codes on one-based row iRow. Unless the M code is empty or
            // "0", it strips the dots from that code ("12.345" becomes "12345"). It then passes
            // both codes, the one-based R, S, T and U positions, and iRow to
            // GeneralFunctions.ThayDoiTinhTheoCQTDangBang2.
            try
            {
                int odrColM = HTKKFile.ColumnLettersToIndex("M"); // -- Ma huyen
                int odrColL = HTKKFile.ColumnLettersToIndex("L"); // -- ma tinh
                
                int odrColR = HTKKFile.ColumnLettersToIndex("R");
                int odrColS = HTKKFile.ColumnLettersToIndex("S");
                int odrColT = HTKKFile.ColumnLettersToIndex("T");
                int odrColU = HTKKFile.ColumnLettersToIndex("U");
                
                // -- Lay hai vi tri ma huyen, ma tinh
                string maHuyen = sView.Cells[iRow - 1, odrColM - 1].Text;
                string maTinh = sView.Cells[iRow - 1, odrColL - 1].Text;

                if (!string.IsNullOrEmpty(maHuyen) && maHuyen != "0")
                {               
                    maHuyen = maHuyen.Replace(".", "");
                    GeneralFunctions.ThayDoiTinhTheoCQTDangBang2(maHuyen, maTinh, sView, odrColR, odrColS, odrColT, odrColU, iRow, true);
                }
            }
            catch (Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
            }
        }

        // -- Lay them thong tin Tinh, Huyen tu Phu luc 1-7
        public void LayThemThongTinTinhHuyen_PL_01_7(SheetView sView, int iRow)
        {
            try
            {
                int odrColJ = HTKKFile.ColumnLettersToIndex("J"); // -- Ma huyen
                int odrColI = HTKKFile.ColumnLettersToIndex("I"); // -- Ma tinh

                int odrColN = HTKKFile.ColumnLettersToIndex("N");
                int odrColO = HTKKFile.ColumnLettersToIndex("O");
                int odrColP = HTKKFile.ColumnLettersToIndex("P");
                int odrColQ = HTKKFile.ColumnLettersToIndex("Q");

                // -- Lay hai vi tri ma huyen, ma tinh 
                string maHuyen = sView.Cells[iRow - 1, odrColJ - 1].Text;
                string maTinh = sView.Cells[iRow - 1, odrColI - 1].Text;

                if(!string.IsNullOrEmpty(maHuyen))
                    GeneralFunctions.ThayDoiTinhTheoCQTDangBang2(maHuyen, maTinh, sView, odrColN, odrColO, odrColP, odrColQ, iRow, true);
            }
            catch (Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
            }
        }

        // -- Lay them thong tin Tinh, Huyen tu Phu luc 1-2_TD
        public void LayThemThongTinTinhHuyen_PL_01_2_TD(SheetView sView, int iRow)
        {
            // The local names do not match their columns: odrColP holds AH, odrColAJ holds AK and
            // odrColAM holds AN. The AH code goes first to ThayDoiTinhTheoCQTDangBang2, followed
            // by the AK code and the AN, AO, AP and AQ positions. An empty or "0" AH code skips
            // the call.
            try
            {      
                int odrColP = HTKKFile.ColumnLettersToIndex("AH"); // -- Ma Tinh
                int odrColAJ = HTKKFile.ColumnLettersToIndex("AK"); // -- Ma huyen               
                int odrColAM = HTKKFile.ColumnLettersToIndex("AN"); //  -- TinhThanhNgayCapGCN

                int odrColAO = HTKKFile.ColumnLettersToIndex("AO"); // -- Huyen
                int odrColAP = HTKKFile.ColumnLettersToIndex("AP"); // -- Tỉnh
                int odrColAQ = HTKKFile.ColumnLettersToIndex("AQ"); // -- TinhThanhNgayCapGCN

                // -- Lay hai vi tri ma huyen, ma tinh 
                string maTinh = sView.Cells[iRow - 1, odrColP - 1].Text;
                string maHuyen = sView.Cells[iRow - 1, odrColAJ - 1].Text;

                if (!string.IsNullOrEmpty(maTinh) && maTinh != "0")
                {
                    maTinh = maTinh.Replace(".", "");
                    GeneralFunctions.ThayDoiTinhTheoCQTDangBang2(maTinh, maHuyen, sView, odrColAM, odrColAO, odrColAP, odrColAQ, iRow, true);
                }
            }
            catch (Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
            }
        }

        // -- Lay cac vi tri bang treo. Ham nay dung de treo them cac CQT cap Chi Cuc neu ko co du lieu
        public void LayThemThongTinCQTChiCuc_PL_01_2_TD(SheetView sView, int iRow)
        {
            // Reads the AH code on one-based row iRow. Unless it is empty or "0", it strips the
            // dots and passes the code to GeneralFunctions.GetCQTChiCucTuCQTCuc with the AJ and AK
            // positions. odrColAI holds AJ and odrColAJ holds AK.
            try
            {
                int odrColP = HTKKFile.ColumnLettersToIndex("AH"); // -- Ma Tinh
                int odrColAJ = HTKKFile.ColumnLettersToIndex("AK"); // -- Ma huyen    
                int odrColAI = HTKKFile.ColumnLettersToIndex("AJ"); // -- CQTCapCuc

                // -- Lay hai vi tri ma huyen, ma tinh 
                string maTinh = sView.Cells[iRow - 1, odrColP - 1].Text;                
                if (!string.IsNullOrEmpty(maTinh) && maTinh != "0")
                {
                    maTinh = maTinh.Replace(".", "");
                    GeneralFunctions.GetCQTChiCucTuCQTCuc(maTinh, sView, odrColAI, odrColAJ, iRow);                    
                }
            }
            catch (Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
            }
        }



        // -- Set lai chi tieu 07 phu luc 1-6
        public void SetLaiChiTieu07_PL01_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iRow, int iCol)
        {
            // Copies sheet 0's J31 value into sheet 2's ct07 cell when the edit was in column J on
            // the rows of ids J_32 through J_35. The ids from ArrayCellId are lifted by one to
            // match the one-based iRow and iCol. The I-named locals hold J ids. Nothing happens
            // when sheet info 2 is null.
            try
            {
                SheetView svTK = winFpSpread.Sheets[0];
                SheetView svPhuLuc = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sInfoPhuLuc = ToKhaiInfo.SheetInfos[2];

                if (sInfoPhuLuc != null)
                {
                    int[] cellId_I31 = GeneralFunctions.ArrayCellId("J_31");
                    int[] cellId_I32 = GeneralFunctions.ArrayCellId("J_32");
                    int[] cellId_I35 = GeneralFunctions.ArrayCellId("J_35");

                    string pathCt07 = "PL01_6_GTGT/ct07";
                    HTKKCMCCellInfo ct07Static = sInfoPhuLuc.StaticCells.FirstOrDefault(x => x.Path == pathCt07);                    

                    if (iCol == cellId_I31[0] + 1 && iRow >= cellId_I32[1] + 1 && iRow <= cellId_I35[1] + 1) // chi tinh tu dong 32 -> 35 trong phu luc, cot K o ngoai UI map sang cot J trong to khai, ty le 1 : 1
                    {
                        svPhuLuc.Cells[ct07Static.CellTemplate.RowIndex - 1, ct07Static.CellTemplate.ColIndex - 1].Value = svTK.Cells[cellId_I31[1], cellId_I31[0]].Value;
                    }
                }
            }
            catch (Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
            }
        }

        /// <summary>
        /// Compares the ct06 static cell with the V5 cell on the same sheet, then rewrites columns
        /// J and K of every row of the first table. When ct06 &gt;= V5, J copies V and K is 0;
        /// otherwise J is 0 and K copies W. ct06 = 150 with V5 = 100 takes the first branch. Empty
        /// cells read as 0, so two empty cells also take the first branch. The locals odrColL,
        /// odrColM, odrColY and odrColZ hold J, K, V and W.
        /// </summary>
        public void SetLaiCt15_17_PL01_6(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                // -- vi tri cot ben phu luc
                if (sInfo == null) return;
                int odrColL = HTKKFile.ColumnLettersToIndex("J");// -- cx
                int odrColM = HTKKFile.ColumnLettersToIndex("K"); // -- ss
                
                //vi tri cot o to khai
                int odrColY = HTKKFile.ColumnLettersToIndex("V");// -- cx
                int odrColZ = HTKKFile.ColumnLettersToIndex("W");// -- ss
                
                HTKKCMCTableInfo tableInfo = sInfo.Tables[0];
                // rowStart is one-based, so rowStart + row - 1 below is the zero-based row.
                int rowStart = tableInfo.Location.DataLocationTemplateRowStart;

                string pathCt06 = "PL01_6_GTGT/ct06";
                int[] cellId_V5 = GeneralFunctions.ArrayCellId("V_5");

                HTKKCMCCellInfo ct06Static = sInfo.StaticCells.FirstOrDefault(x => x.Path == pathCt06);
                double ct06 = Convert.ToDouble(sView.Cells[ct06Static.CellTemplate.RowIndex - 1, ct06Static.CellTemplate.ColIndex - 1].Value);
                double ct04 = Convert.ToDouble(sView.Cells[cellId_V5[1], cellId_V5[0]].Value);
                if(ct06 >= ct04)
                {
                    for(int row = 0; row < tableInfo.RowsValues.Count; row++)
                    {
                        sView.Cells[rowStart + row - 1, odrColL - 1].Value = sView.Cells[rowStart + row - 1, odrColY - 1].Value;
                        sView.Cells[rowStart + row - 1, odrColM - 1].Value = 0;
                    }
                }
                else
                {
                    for (int row = 0; row < tableInfo.RowsValues.Count; row++)
                    {
                        sView.Cells[rowStart + row - 1, odrColL - 1].Value = 0;
                        sView.Cells[rowStart + row - 1, odrColM - 1].Value = sView.Cells[rowStart + row - 1, odrColZ - 1].Value;
                    }
                }
            }
            catch (Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
            }
        }

        // -- Tinh lai chi tieu 06 phu luc 01-6 (Do o phu luc 01-6 khong tinh thue)
        public void TinhLaiCt06_PL_01_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iRowTK, int iColTK)
        {
            // Reruns SetLaiCt15_17_PL01_6 on sheet 2 when a sheet 0 edit falls in the column of
            // L_28, on the rows from L_28 to L_44. The ids are lifted by one before they are
            // compared with the one-based iRowTK and iColTK. The K-named locals hold L ids.
            try
            {
                // -- Vi tri o mang nhap o phu luc 01_6
                SheetView svTK = winFpSpread.Sheets[0];
                SheetView svPhuLuc = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sInfoPhuLuc = ToKhaiInfo.SheetInfos[2];

                if (sInfoPhuLuc == null) return;

                int[] cellId_K28 = GeneralFunctions.ArrayCellId("L_28"); // -- Vi tri o nhap o phu luc 01_6
                int[] cellId_K43 = GeneralFunctions.ArrayCellId("L_44"); // -- Vi tri o nhap nguong o phu luc 01_6

                string pathCt06_PL01_6 = "PL01_6_GTGT/ct06";
                HTKKCMCCellInfo ct06Static_PL01_6 = sInfoPhuLuc.StaticCells.FirstOrDefault(x => x.Path == pathCt06_PL01_6);

                if (iColTK == cellId_K28[0] + 1 && iRowTK >= cellId_K28[1] + 1 && iRowTK <= cellId_K43[1] + 1)
                {
                    // -- Tinh lai chi tieu 06 o phu luc 01-6
                    SetLaiCt15_17_PL01_6(svPhuLuc, sInfoPhuLuc);
                }
            }
            catch (Exception exception1)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception1);
            }
        }

        // -- Kiem tra truong hop nao hien truong hop nao ko hien (PL 01-1, 01-2)
        public void CheckPhuLucAnHien(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Writes 1 to Q5 when sheet info 4 exists and 0 when it is null, and does the same for
            // R5 with sheet info 5. There is no catch here; each caller catches and logs.
            SheetView sViewToKhai = winFpSpread.Sheets[0];
            sViewToKhai.Cells[cellPL_01_1TD[1], cellPL_01_1TD[0]].Value = ToKhaiInfo.SheetInfos[4] == null ? 0 : 1;
            sViewToKhai.Cells[cellPL_01_2TD[1], cellPL_01_2TD[0]].Value = ToKhaiInfo.SheetInfos[5] == null ? 0 : 1;
        }

        /// <summary>
        /// Q5 and R5 on sheet 0, resolved once at construction. They hold the flags
        /// CheckPhuLucAnHien writes.
        /// </summary>
        private int[] cellPL_01_1TD = GeneralFunctions.ArrayCellId("Q_5");
        private int[] cellPL_01_2TD = GeneralFunctions.ArrayCellId("R_5");

        /// <summary>
        /// Index of the sheet that TongHopDieuChinhSoThuePhaiNopTang writes to.
        /// </summary>
        private int sheetIdxKHBS = 7;

        /// <summary>
        /// Index of the sheet that checkPL_MGT_ND92 validates. It also serves as that sheet's
        /// SheetInfos index, levelWarning key and tab index. A null sheet info at this index turns
        /// on checkTKChinh's ratio checks.
        /// </summary>
        private int sheetIdxPL_MGT = 6;
        // -- Cau hinh cau hinh chung
        private string cellId_maTieuMuc = "L_14";
        /// <summary>
        /// These are "Letter_Row" strings read through the CellId_ properties. B_18 is the
        /// checkbox, D_20 is the combo it locks and unlocks, and P_20 is the cell ButtonClick_0
        /// clears along with it.
        /// </summary>
        private string cellId_ckbGiaHan = "B_18";
        private string cellId_cbbGiaHan = "D_20";
        private string cellId_maGiaHan = "P_20";

        // -- Cau hinh danh cho check box
        private string cellId_ct21 = "I_23";

        //-- Khao bao sung tu phu luc 01-5
        private string cellId_ct22 = "L_24";
        /// <summary>
        /// The ct ids below name sheet 0 cells used by CellChange_0 and checkTKChinh. J_33 and J_34
        /// are the inputs whose edits set the L_33 and L_34 formulas.
        /// </summary>
        private string cellId_ct26 = "J_30";
        private string cellId_ct29 = "J_32";
        private string cellId_ct30 = "J_33";
        private string cellId_ct31 = "L_33";
        private string cellId_ct32 = "J_34";
        private string cellId_ct33 = "L_34";
        private string cellId_ct32a = "J_35";
        /// <summary>
        /// cellId_ct39 (L_41), declared below, is the cell that AutoBindData_0, Refresh_1 and
        /// CellChange_1 point at M54. strCellId_01_5_tong6 is an A1 reference used as formula text,
        /// not a "Letter_Row" id.
        /// </summary>
        private string cellId_ct34 = "J_36";


        // -- Dung de cau hinh chi tieu ngay nhan
        private string cellId_ct39 = "L_41";

        //-- Chi tieu cong dung de nhan canh bao
        private string strCellId_01_5_tong6 = "M54";

        //Biến dùng để lưu thứ tự cột của chi tiêu trên fpSread
        int odrColC = HTKKFile.ColumnLettersToIndex("C");
        /// <summary>
        /// These fields, starting with odrColC, hold column numbers as ColumnLettersToIndex returns
        /// them. Callers subtract one before indexing Cells, or compare the values unchanged with
        /// the one-based iCol of change events. Several methods declare locals with these names
        /// that hide the fields, and checkTKChinh's locals are already lowered by one.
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
    }
}
