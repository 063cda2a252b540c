/*
 * Drives a VAT return workbook shown in a FarPoint Spread control. Sheet 0 is the main declaration
 * and sheets 1 to 6 are appendices; FpSpread.Sheets and ToKhaiInfo.SheetInfos use the same
 * indexes. The host calls per-sheet entry points whose suffix is the sheet index (AutoBindData_n,
 * CellChange_n, Refresh_n, ClearData_n, UpdateFormula_n). These fill header cells from catalogues
 * and period data, rebuild the per-province total tables by copying rows between tables, and push
 * appendix figures back to the main sheet. The instance keeps state between calls: row and key
 * snapshots for sheets 2 to 4, which are cleared on refresh or clear and rebuilt before totals are
 * recomputed, and the declaration stored by AutoBindData_0, which the sheet 5 and 6 handlers read.
 * isValidDuLieuTK runs a separate validation pass that marks bad cells pink and colours each
 * checked tab.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// One instance serves one open declaration. The snapshot lists and _ToKhaiInfo below persist
    /// across calls, so AutoBindData_0 must run on this same object before ClearData_5, Refresh_5,
    /// ClearData_6 or Refresh_6 can use the stored declaration.
    /// </summary>
    public class VatReturnBinder
    {
        /// <summary>
        /// Returns string.Empty on every path, because the try block has no statements and the
        /// catch also sets the empty string.
        /// </summary>
        public string CheckPeriod(HTKKPeriodInfo PeriodInfo, XmlNode TTinChungNode)
        {
            string result = string.Empty;
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                result = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Positions of the appendices within both FpSpread.Sheets and ToKhaiInfo.SheetInfos.
        /// Several methods below use the literals 1 to 4 instead, and those must stay in step with
        /// these values.
        /// </summary>
        private int idx01_2_GTGT = 1;
        private int idx01_3_GTGT = 2;
        private int idx01_6_CSSX_GTGT = 3;
        private int idx01_6_VT_GTGT = 4;

        int[] cell11c = GeneralFunctions.ArrayCellId("D_32");
        int[] cell11cMa = GeneralFunctions.ArrayCellId("P_32");

        /// <summary>
        /// cell09 and cell11a are passed to the province and tax-office helpers with 1 added to
        /// their row index, which turns the 0-based row from ArrayCellId into the 1-based row those
        /// helpers take.
        /// </summary>
        int[] cell11a = GeneralFunctions.ArrayCellId("D_36");
        int[] cell11aMa = GeneralFunctions.ArrayCellId("P_36");

        int[] cell09 = GeneralFunctions.ArrayCellId("B_26");
        int[] cell10 = GeneralFunctions.ArrayCellId("H_28");
        /// <summary>
        /// Checkbox cell for indicator 21 on the main sheet. ButtonClick_0 compares the active cell
        /// against it, and XuLyCheckboxCt21 reads and resets it.
        /// </summary>
        int[] CellId_ct21 = GeneralFunctions.ArrayCellId("J_46");

        /// <summary>
        /// Only the row of CellId_ct22 is used. The column comes from colP_Tk - 1, so the
        /// prior-period value lands in column P of that row, not in column L.
        /// </summary>
        int[] CellId_ct22 = GeneralFunctions.ArrayCellId("L_47");
        int colP_Tk = HTKKFile.ColumnLettersToIndex("P");

        /// <summary>
        /// Re-parses the cell id string on each access, so changing cellId_maNNKD redirects every
        /// later read and write.
        /// </summary>
        private int[] CellId_maNNKD
        {
            get { return GeneralFunctions.ArrayCellId(cellId_maNNKD); }
        }
        string cellId_maNNKD = "P_14";

        private int[] CellId_tenNNKD
        {
            get { return GeneralFunctions.ArrayCellId(cellId_tenNNKD); }
        }
        string cellId_tenNNKD = "Q_14";

        /// <summary>
        /// Target of the tax sub-item code chosen in AutoBindData_0. The same cell is read back to
        /// look up the sub-item name in Q_24.
        /// </summary>
        private int[] CellId_maTieuMuc
        {
            get { return GeneralFunctions.ArrayCellId(cellId_maTieuMuc); }
        }

        string cellId_maTieuMuc = "P_24";
        int[] cellTenTieuMuc = GeneralFunctions.ArrayCellId("Q_24");

        /// <summary>
        /// The sheet whose rate names FinishImportXML fills from the rate catalogue.
        /// </summary>
        int sheetIdxPL_MGT = 5;
        /// <summary>
        /// Paired snapshot lists for sheet 2, and below them for sheets 3 and 4. Refresh_n and
        /// ClearData_n empty both lists of a pair. UpdateAllChoTongTheoTinhDuLieuCu replaces the
        /// "Old" list with a fresh read of the sheet.
        /// </summary>
        List<string> _listKeyAndRowTo_Pl01_2 = new List<string>();
        List<string> _listRowAndKeyOld_Pl01_2 = new List<string>();

        List<string> _listKeyAndRowTo_Pl_01_6CSSX = new List<string>();
        List<string> _listRowAndKeyOld_Pl_01_6CSSX = new List<string>();

        List<string> _listKeyAndRowTo_Pl_01_6DVVT = new List<string>();
        List<string> _listRowAndKeyOld_Pl_01_6DVVT = new List<string>();

        /// <summary>
        /// Set only by AutoBindData_0. The sheet 5 and 6 refresh and clear handlers read it in
        /// place of a parameter.
        /// </summary>
        HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        /// <summary>
        /// Fills the main sheet header and reapplies derived state after the declaration is bound.
        /// One try block covers every step, so an exception in an early step skips everything after
        /// it, including the appendix flags written last. For example, a missing catalogue file in
        /// getTenNNKD leaves the sub-item cells and the ct22 value unset.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                _ToKhaiInfo = ToKhaiInfo;
                // A null TieuMucHachToanVal does not fail in getTenNNKD. It throws at the first
                // Equals call below, and the exception is logged.
                sView.Cells[CellId_maNNKD[1], CellId_maNNKD[0]].Text = PeriodInfo.TieuMucHachToanVal;
                sView.Cells[CellId_tenNNKD[1], CellId_tenNNKD[0]].Text = getTenNNKD(PeriodInfo.TieuMucHachToanVal);

                // The tax sub-item code depends on the business-line code: "01" gives 1705, "05"
                // gives 1704, and anything else, including an empty value, gives 1701.
                if (PeriodInfo.TieuMucHachToanVal.Equals("01"))
                {
                    sView.Cells[CellId_maTieuMuc[1], CellId_maTieuMuc[0]].Text = "1705";
                }
                else if (PeriodInfo.TieuMucHachToanVal.Equals("05"))
                {
                    sView.Cells[CellId_maTieuMuc[1], CellId_maTieuMuc[0]].Text = "1704";
                }
                else
                {
                    sView.Cells[CellId_maTieuMuc[1], CellId_maTieuMuc[0]].Text = "1701";
                }
                // The first day of the declaration period selects which catalogue name is valid
                // for the sub-item code.
                DateTime ngayDauKyKeKhai = GeneralFunctions.GetNgayDauKyKeKhai(TTinChung, PeriodInfo);
                // The name is looked up from the code just written to the cell, against the first
                // day of the period, so the name matches whichever code the branch above chose.
                string tmTemp = sView.Cells[CellId_maTieuMuc[1], CellId_maTieuMuc[0]].Text.Trim();
                string tenTm = GeneralFunctions.GetTenTmByMaTm(tmTemp, ngayDauKyKeKhai);
                sView.Cells[cellTenTieuMuc[1], cellTenTieuMuc[0]].Value = tenTm;

                // isBindData true reapplies the stored checkbox state without a prompt. A ticked
                // box therefore locks and zeroes the listed cells again on every bind.
                XuLyCheckboxCt21(sView.FpSpread, true, ToKhaiInfo, TTinChung.mst, DicSheet);
                // GetPreperiod_CT43Value rethrows its errors, so a failure there ends this method
                // at this line. A null result, meaning no prior file or not an original return, is
                // written as 0.
                double? valPreCt22 = GetPreperiod_CT43Value(PeriodInfo, ToKhaiInfo, HeaderInfo);
                sView.Cells[CellId_ct22[1], colP_Tk - 1].Value = valPreCt22 ?? 0d;
            
                // The header is reloaded by tax ID so the province and tax-office pair comes from
                // stored taxpayer data. Rows are then given 1-based, as noted at cell09.
                HTKKCMCTTinChungInfo headerInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                GeneralFunctions.ThayDoiTinhTheoCQT2Cap(headerInfo, sView, PeriodInfo, ToKhaiInfo.SheetInfos[0], cell09[1] + 1, cell11a[1] + 1, null, null);

                // Runs last, so the appendix flags reflect the SheetInfos present at bind time.
                SetCoPhuLucHayKhong(sView, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sheet 2 bind: only records the snapshot of existing rows so later per-province rebuilds
        /// can compare against it.
        /// </summary>
        public void AutoBindData_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
               UpdateAllChoTongTheoTinhDuLieuCu(sView.FpSpread, ToKhaiInfo, idx01_3_GTGT);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// No try here. UpdateAllChoTongTheoTinhDuLieuCu catches and logs its own errors, so
        /// nothing escapes to the caller.
        /// </summary>
        public void AutoBindData_3(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            UpdateAllChoTongTheoTinhDuLieuCu(sView.FpSpread, ToKhaiInfo, idx01_6_CSSX_GTGT);
        }

        public void AutoBindData_4(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            UpdateAllChoTongTheoTinhDuLieuCu(sView.FpSpread, ToKhaiInfo, idx01_6_VT_GTGT);
        }

        /// <summary>
        /// Writes the VAT-reduction notice title on sheet 6 at B_2 from the period type and year.
        /// </summary>
        public void AutoBindData_6(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int[] cellCt32 = GeneralFunctions.ArrayCellId("B_2");
                string giamThue = "";
                // The notice text depends on period type and year. For monthly periods, any 2024
                // month is covered, 2025 is split at month 6, and 2026 uses the last text. For
                // quarterly periods, 2024 covers only Q3 and Q4. Any other year or type gives an
                // empty string, which clears the cell.
                if (PeriodInfo.KieuKy == "M")
                {
                    // Thang is parsed with ConvertToInt and a default of 0. An unparsable month in
                    // 2025 therefore counts as at most 6 and gets the 174/2024 text. Example:
                    // KieuKy "M", Nam "2025", Thang "9" gives 9 > 6 and the 204/2025 text.
                    if (PeriodInfo.Nam.Equals("2024"))
                    {
                        giamThue = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 142/2024/QH15";
                    }
                    else if (PeriodInfo.Nam.Equals("2025") && ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) <= 6)
                    {
                        giamThue = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 174/2024/QH15";
                    }
                    else if ((PeriodInfo.Nam.Equals("2025") && ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) > 6) || PeriodInfo.Nam.Equals("2026"))
                    {
                        giamThue = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 204/2025/QH15";
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    // Example: KieuKy "Q", Nam "2024", Quy "1" matches no branch, so giamThue
                    // stays "" and B_2 is cleared.
                    if (PeriodInfo.Nam.Equals("2024") && (PeriodInfo.Quy == "3" || PeriodInfo.Quy == "4"))
                    {
                        giamThue = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 142/2024/QH15";
                    }
                    else if (PeriodInfo.Nam.Equals("2025") && (PeriodInfo.Quy == "1" || PeriodInfo.Quy == "2"))
                    {
                        giamThue = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 174/2024/QH15";
                    }
                    else if ((PeriodInfo.Nam.Equals("2025") && (PeriodInfo.Quy == "3" || PeriodInfo.Quy == "4")) || PeriodInfo.Nam.Equals("2026"))
                    {
                        giamThue = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 204/2025/QH15";
                    }
                }
                sView.Cells[cellCt32[1], cellCt32[0]].Text = giamThue;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recomputes derived cells after an XML import, sheet by sheet: rate names on sheet 5,
        /// child rows and totals on sheet 1, then snapshots, per-province totals and CQT binding on
        /// sheets 2, 3 and 4. Each appendix block runs only when its SheetInfo is not null. A
        /// single try covers all blocks, so an exception in one block skips every block after it.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Sheets[5] is fetched before the null test below, but it is only used inside that
                // test.
                HTKKCMCSheetInfo sheetInfoPlMgt = ToKhaiInfo.SheetInfos[sheetIdxPL_MGT];
                SheetView sheetPlMgt = winFpSpread.Sheets[sheetIdxPL_MGT];

                if(sheetInfoPlMgt != null)
                {
                    List<HTKKCMCTableInfo> tables = sheetInfoPlMgt.Tables;

                    // ColumnLettersToIndex is 1-based, so 1 is subtracted for the 0-based Cells
                    // indexer. For example, "C" gives 3, and 3 - 1 = 2.
                    int column_C_Index = HTKKFile.ColumnLettersToIndex("C") - 1;
                    int column_D_Index = HTKKFile.ColumnLettersToIndex("D") - 1;
                    int column_E_Index = HTKKFile.ColumnLettersToIndex("E") - 1;
                    int column_I_Index = HTKKFile.ColumnLettersToIndex("I") - 1;
                    int dataLocation = 0;

                    // Row positions come from each table's template start plus the row offset.
                    // Inserted rows are therefore expected to sit contiguously below the start
                    // row.
                    for (int ndx = 0; ndx < tables.Count; ndx++)
                    {
                        // DataLocationTemplateRowStart is 1-based, and the 0-based sheet row is
                        // that value minus 1.
                        dataLocation = tables[ndx].Location.DataLocationTemplateRowStart - 1;
                        HTKKCMCRowInfo rowInfo = tables[ndx].RowsInfo;
                        List<HTKKCMCRowValue> rowsValues = tables[ndx].RowsValues;
                        for(int indxValue = 0; indxValue < rowsValues.Count; indxValue++)
                        {
                            string maTs = sheetPlMgt.Cells[dataLocation + indxValue, column_C_Index].Text;
                            string maNhom = sheetPlMgt.Cells[dataLocation + indxValue, column_I_Index].Text;
                            // The rate name is filled from the group code in column I. A code not
                            // in the catalogue gives an empty name.
                            sheetPlMgt.Cells[dataLocation + indxValue, column_E_Index].Text = getTenThueSuat(maNhom);
                           
                        }
                    }
                }
                HTKKCMCSheetInfo sheetInfoPl1_2_2 = ToKhaiInfo.SheetInfos[idx01_2_GTGT];
                if (sheetInfoPl1_2_2 != null)
                {
                    // These column indexes are passed 1-based, without the - 1 used above.
                    // CellChange_1 passes SetLaiDongCon the same 1-based T/AO and J/AP pairs.
                    int indexCol = HTKKFile.ColumnLettersToIndex("J");
                    int indexColume = HTKKFile.ColumnLettersToIndex("T");
                    int indexStart = HTKKFile.ColumnLettersToIndex("AO");
                    int indexEnd = HTKKFile.ColumnLettersToIndex("AP");

                    // SetLaiDongCon is run twice, once for each column pair: T to AO, then J to
                    // AP.
                    GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[idx01_2_GTGT], ToKhaiInfo.SheetInfos[idx01_2_GTGT],
                        -1, -1, indexColume, indexStart, 0);

                    GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[idx01_2_GTGT], ToKhaiInfo.SheetInfos[idx01_2_GTGT],
                         -1, -1, indexCol, indexEnd, 0);

                    // Every data row of every sheet 1 table is pushed through
                    // UpdateFromSViewToSInfo before the totals are recomputed.
                    foreach (HTKKCMCTableInfo table in ToKhaiInfo.SheetInfos[idx01_2_GTGT].Tables)
                    {
                        var tableInfo = table;
                        // Unlike the loop above, the row start is passed here without subtracting
                        // 1, so UpdateFromSViewToSInfo takes a 1-based row.
                        int dataLocation = tableInfo.Location.DataLocationTemplateRowStart;
                        for (int indxValue = 0; indxValue < tableInfo.RowsValues.Count; indxValue++)
                            GeneralFunctions.UpdateFromSViewToSInfo(winFpSpread.Sheets[idx01_2_GTGT],
                            dataLocation + indxValue, -1, tableInfo.RowsInfo, tableInfo);
                    }
                    // Totals ct13 and ct14 are recomputed after the rows are synchronised.
                    // TinhLaiTongCot10_12_PL01_2 has no try, so any error it raises is caught by
                    // this method's handler.
                    TinhLaiTongCot10_12_PL01_2(winFpSpread, ToKhaiInfo);
                }

                if (ToKhaiInfo.SheetInfos[idx01_3_GTGT] != null)
                {
                    // The row and key snapshot is taken before the per-province totals are
                    // rebuilt, so those totals can compare against the imported data.
                    UpdateAllChoTongTheoTinhDuLieuCu(winFpSpread, ToKhaiInfo, idx01_3_GTGT);

                    // -1 asks for the full rebuild: the copy into the totals table and the reindex
                    // of Tables[1].
                    TongTheoTungTinhPL_01_2(winFpSpread, ToKhaiInfo, -1);
                   
                    int indexCol = HTKKFile.ColumnLettersToIndex("J");
                    int indexColume = HTKKFile.ColumnLettersToIndex("AQ");

                    // Same J to AQ pair that CellChange_2 reapplies when column C or J is edited.
                    GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[idx01_3_GTGT], ToKhaiInfo.SheetInfos[idx01_3_GTGT],
                        -1, -1, indexCol, indexColume, 0);

                    foreach (HTKKCMCTableInfo table in ToKhaiInfo.SheetInfos[idx01_3_GTGT].Tables)
                    {
                        var tableInfo = table;
                        int dataLocation = tableInfo.Location.DataLocationTemplateRowStart;
                        for (int indxValue = 0; indxValue < tableInfo.RowsValues.Count; indxValue++)
                            GeneralFunctions.UpdateFromSViewToSInfo(winFpSpread.Sheets[idx01_3_GTGT],
                            dataLocation + indxValue, -1, tableInfo.RowsInfo, tableInfo);
                    }
                }

                // Sheet 3 follows the same order as CellChange_3 and UpdateFormula_3: snapshot,
                // totals copy, columns 17 to 21, reindex. TinhTongTheoTinhPl01_3 does not reindex
                // by itself, so the explicit reindex here is needed.
                if (ToKhaiInfo.SheetInfos[idx01_6_CSSX_GTGT] != null)
                {
                    UpdateAllChoTongTheoTinhDuLieuCu(winFpSpread, ToKhaiInfo, idx01_6_CSSX_GTGT);

                    TinhTongTheoTinhPl01_3(winFpSpread, ToKhaiInfo, -1);
                    TinhCot_17_21_Pl_01_6CSSX(winFpSpread.Sheets[idx01_6_CSSX_GTGT], ToKhaiInfo.SheetInfos[idx01_6_CSSX_GTGT]);

                    // Reindexes the second table, Tables[1], which holds the per-province totals,
                    // after the rebuild above.
                    GeneralFunctions.fpSpReindexingTableTemplate(winFpSpread.Sheets[idx01_6_CSSX_GTGT], ToKhaiInfo.SheetInfos[idx01_6_CSSX_GTGT].Tables[1]);

                    HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[idx01_6_CSSX_GTGT].Tables[0];
                    // 0-based columns U, T and H for BindDataCQTInTable. Sheet 4 below passes T, S
                    // and H, one column to the left for the first two.
                    int indexColume = HTKKFile.ColumnLettersToIndex("U") - 1;
                    int indexCol = HTKKFile.ColumnLettersToIndex("T") - 1;
                    int indexColum10 = HTKKFile.ColumnLettersToIndex("H") - 1;
                    SheetView sheetData = winFpSpread.Sheets[idx01_6_CSSX_GTGT];

                    GeneralFunctions.BindDataCQTInTable(sheetData, table,indexColume, indexCol,indexColum10);
                }

                // No explicit reindex here, because TinhTongTheoTinhPl01_4 reindexes Tables[1]
                // itself. Sheet 4 also has no columns 17 to 21 step.
                if (ToKhaiInfo.SheetInfos[idx01_6_VT_GTGT] != null)
                {
                    UpdateAllChoTongTheoTinhDuLieuCu(winFpSpread, ToKhaiInfo, idx01_6_VT_GTGT);

                    TinhTongTheoTinhPl01_4(winFpSpread, ToKhaiInfo, -1);                
                    HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[idx01_6_VT_GTGT].Tables[0];
   
                    int indexColume = HTKKFile.ColumnLettersToIndex("T") - 1;
                    int indexCol = HTKKFile.ColumnLettersToIndex("S") - 1;
                    int indexColum10 = HTKKFile.ColumnLettersToIndex("H") - 1;
                    SheetView sheetData = winFpSpread.Sheets[idx01_6_VT_GTGT];
                    GeneralFunctions.BindDataCQTInTable(sheetData, table, indexColume, indexCol,indexColum10);
                }               
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Opens the rate catalogue file on every call and returns the second "###" field of the
        /// first Item whose first field equals the code. Returns an empty string when nothing
        /// matches. Items with fewer than two fields are skipped.
        /// </summary>
        private string getTenThueSuat(string maThueSuat)
        {
            string result = "";

            XmlDataDocument doc = new XmlDataDocument();
            // With XmlResolver null, the loader does not fetch external resources the catalogue
            // file refers to.
            doc.XmlResolver = null;
            // The using block closes the file right after Load. A missing file throws
            // FileNotFoundException to the caller, because this method has no try.
            using (FileStream fs = new FileStream(HTKKConfig.INTERFACE_INI + "\\DM_thue_suat_01_GTGT.xml",
                        FileMode.Open, FileAccess.Read))
                doc.Load(fs);
            XmlNodeList allNode = doc.GetElementsByTagName("Item");

            // Khởi tạo 1 dictionary chứa giá trị xml
            Dictionary<string, string> dicNode = new Dictionary<string, string>();
           
            string value;
            string[] arrValue;
            foreach (XmlNode node in allNode)
            {
                // An Item with no Value attribute makes the indexer return null, and .Value then
                // throws. FinishImportXML logs this and abandons all later import steps.
                value = node.Attributes["Value"].Value;
                // '#' has no special meaning in a regex, so this splits on the literal "###".
                // Example: "A###B" gives ["A", "B"], and "A###B###C" gives three fields, of which
                // only the first two are read here.
                arrValue = System.Text.RegularExpressions.Regex.Split(value, "###");

                if (arrValue.Length < 2)
                    continue;

                // Exact, case-sensitive comparison with no trimming, so a code with a trailing
                // space never matches.
                if (maThueSuat == arrValue[0])
                {
                    result = arrValue[1];
                    break;
                }
            }
         
            return result;
        }

        /// <summary>
        /// Runs every sheet check so that each tab gets its own colour, and always returns true.
        /// Errors show up only as pink cells and pink tabs. The last two calls share checkPL1_6 and
        /// pass their sheet index.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                    HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
                                    HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Sheets 5 and 6 have no check in this sequence, so this method never sets their tab
            // colours.
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            checkPL1_2(winFpSpread.Sheets[1], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL1_3(winFpSpread.Sheets[2], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL1_6(winFpSpread.Sheets[3], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning, 3);
            checkPL1_6(winFpSpread.Sheets[4], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning, 4);
            return true;
        }

        /// <summary>
        /// Main sheet check. Its only effect is the province and tax-office test plus the tab
        /// colour. An exception leaves the tab colour from the previous run.
        /// </summary>
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo,
                                    HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
                                    HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                // The starting level comes from levelWarning for this sheet and stays 0 when the
                // key is absent. The checks below can only raise it to 2.
                levelWarning.TryGetValue(0, out level);
                var messageError = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25"));
                var messageErrorTinh = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                var messageErrorCQT = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28"));
                var messageErrorTienLaiPhat = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_40"));
                // The header is loaded by tax ID, and rows are passed 1-based as in
                // AutoBindData_0, so the same province and office cells are tested there and here.
                HTKKCMCTTinChungInfo headerInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // A mismatch between the province and the tax office forces the error level, 2.
                if (GeneralFunctions.CheckTinhTheoCQTDbhc(headerInfo, sView, PeriodInfo, ToKhaiInfo.SheetInfos[0], cell09[1] + 1, cell11a[1] + 1))
                    level = 2;
                // Tab colour by level: 2 is pink (error), 1 is yellow (warning), and anything else
                // is white.
                if (level == 2)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks every table on sheet 1. For each table it checks the managing-office code in the
        /// header, that the allocation ratios total 100 and that there are at least two rows. For
        /// each row it checks the required IDs. Any failure marks a cell pink and raises the level
        /// to 2.
        /// </summary>
        private void checkPL1_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo,
                                HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                levelWarning.TryGetValue(1, out level);
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                // Returning here leaves tab 1's colour as it was.
                if (sheetInfo == null) return;

                // Positions in each table header's StaticCells: 0 is the cell whose row holds the
                // ratio total, 1 the province code cell and 2 the managing-office code cell.
                int maDbhc = 1; // tinh
                int maCQTQL = 2;//Cục thuế
                // Message texts are read from fixed cells in column E of the last sheet: row index
                // 21, 22 and 24 (0-based).
                string hangHoa = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string dichVu = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[22, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string rulekhauTru = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[24, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                var messaggeErrorCqtQly = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_45"));
                var messaggeErrorMst = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_46"));
                var messaggeErrorMsr = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_47"));
                var messaggeErrorMccq = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                var messaggeErrorTinhThanh = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44"));
                var messaggeErrorTinhThanhQuyen = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_43"));
                var messaggeErrorMst100 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_49"));
                var messaggeError = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_50"));
                var messaggeErrorTrung = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_51"));
                int[] tenHanvATen = GeneralFunctions.ArrayCellId("AG_7");
                int[] hhDv = GeneralFunctions.ArrayCellId("AG_9");
                // Column indexes here are 1-based, and every Cells lookup below subtracts 1.
                int indexMstNdk = HTKKFile.ColumnLettersToIndex("C");
                int indexMstNdkCanJohang = HTKKFile.ColumnLettersToIndex("E");
                int index_T13_MoTa = HTKKFile.ColumnLettersToIndex("J");
                int indexMaTinhNdk = HTKKFile.ColumnLettersToIndex("M");
                int indexMaTinhNdkNH = HTKKFile.ColumnLettersToIndex("AH");
                int indexMstQuanLyTs = HTKKFile.ColumnLettersToIndex("Q");
                int indexMaTinhQuanLyTs = HTKKFile.ColumnLettersToIndex("R");
                int indexTyLeDatPhanBo = HTKKFile.ColumnLettersToIndex("T");
                int indexTerilePheanBo = HTKKFile.ColumnLettersToIndex("U");
                int indexMstDaChi = HTKKFile.ColumnLettersToIndex("X");
                int indexTenDaChi = HTKKFile.ColumnLettersToIndex("AG");

            
                if (sheetInfo != null)
                {
                    for (int cot = 0; cot < sheetInfo.Tables.Count; cot++)
                    {
                        HTKKCMCTableInfo table = sheetInfo.Tables[cot];
                        int dataLocation = table.Location.DataLocationTemplateRowStart - 1;
                        string[] cellStaticId = new string[table.RowsInfo.Cells.Count];
                        // The allocation ratio total sits on the header row of each table. Old
                        // validation marks are cleared before re-checking so stale pink cells do
                        // not linger.
                        int tiLeRow = table.Header.StaticCells[0].CellTemplate.RowIndex;
                        // RowIndex from the cell template is 1-based, hence tiLeRow - 1 for the
                        // 0-based Cells indexer.
                        HTKKFile.RemoveValidate(sView, tiLeRow - 1, indexTerilePheanBo - 1);
                        HTKKFile.RemoveValidate(sView, tiLeRow - 1, indexMstNdkCanJohang - 1);
                        int index_RowMaDbhc = table.Header.StaticCells[maDbhc].CellTemplate.RowIndex;
                        int index_ColMaDbhc = table.Header.StaticCells[maDbhc].CellTemplate.ColIndex;
                        int index_RowCqtQl = table.Header.StaticCells[maCQTQL].CellTemplate.RowIndex;
                        int index_ColCqtQl = table.Header.StaticCells[maCQTQL].CellTemplate.ColIndex;
                        // The province code is read for each table even though only the office
                        // code is validated below.
                        string tinhThanh = sView.Cells[index_RowMaDbhc - 1, index_ColMaDbhc - 1].Text;
                        string maCQTQLy = sView.Cells[index_RowCqtQl - 1, index_ColCqtQl - 1].Text;
                        HTKKFile.RemoveValidate(sView, index_RowCqtQl - 1, index_ColCqtQl - 1); //remove validate rowCQT_QL

                         //Kiểm tra nếu mã chi cục quản lý để trống thì báo lỗi
                         if (string.IsNullOrEmpty(maCQTQLy))
                          {
                             HTKKFile.SetNodeBackGroundPink(sView, index_RowCqtQl - 1, index_ColCqtQl - 1, hangHoa, 0);
                             level = 2;
                          }
                         else
                          {
                              //kiểm tra nếu độ dài mã chi cục quản lý # 5 # 13 # 14 thì ko phải mã số thuế hoặc mã chi cục quản lý
                              if (maCQTQLy.Length != 5 && (maCQTQLy.Length != 13 && maCQTQLy.Length != 14))
                              {
                                  HTKKFile.SetNodeBackGroundPink(sView, index_RowCqtQl - 1, index_ColCqtQl - 1, rulekhauTru, 0);
                                  level = 2;
                              }
                              else if (maCQTQLy.Length == 13 || maCQTQLy.Length == 14)
                              {
                                  if (!ValidateBase.CheckMaSoThue(maCQTQLy))
                                  {
                                      HTKKFile.SetNodeBackGroundPink(sView, index_RowCqtQl - 1, index_ColCqtQl - 1, dichVu, 0);
                                      level = 2;
                                  }
                              }
                          }

                         double value_RowCtLoaiTien = Convert.ToDouble(sView.Cells[tiLeRow - 1, indexTerilePheanBo - 1].Value);
                        // The ratios must add up to exactly 100. Because the comparison uses a
                        // double, 99.999 also fails.
                        if (value_RowCtLoaiTien != 100)
                        {
                             HTKKFile.SetNodeBackGroundPink(sView, tiLeRow - 1, indexTerilePheanBo - 1, messaggeErrorMst100, 0);
                             level = 2;
                        }
                         // Each table needs at least two rows; a single row is flagged as an
                         // error.
                         if (table.RowsValues.Count < 2)
                           {
                            HTKKFile.SetNodeBackGroundPink(sView, tiLeRow - 1, indexMstNdkCanJohang - 1, messaggeError, 0);
                            level = 2;
                           }

                        // Marks on columns C, M and Q are cleared for each row before that row is
                        // checked again. Column E marks are cleared only at the header row above.
                        for (int ndl = 0; ndl < table.RowsValues.Count; ndl++)
                        {
                            HTKKFile.RemoveValidate(sView, dataLocation + ndl, indexMstNdk - 1);
                            HTKKFile.RemoveValidate(sView, dataLocation + ndl, indexMaTinhNdk - 1);
                            HTKKFile.RemoveValidate(sView, dataLocation + ndl, indexMstQuanLyTs - 1);
                            string hhdv = sView.Cells[dataLocation + ndl, indexTenDaChi - 1].Text;
                            string mstNdk = sView.Cells[dataLocation + ndl, indexMstNdk - 1].Text;
                            string mstQly = sView.Cells[dataLocation + ndl, indexMstNdkCanJohang - 1].Text;
                            string Tthh_Mota = sView.Cells[dataLocation + ndl, index_T13_MoTa - 1].Text;
                            string maTinhNdk = sView.Cells[dataLocation + ndl, indexMaTinhNdk - 1].Text;
                            string mstQuanLyTsan = sView.Cells[dataLocation + ndl, indexMaTinhNdkNH - 1].Text;
                            string maTinhTimQuanLyTSan = sView.Cells[dataLocation + ndl, indexMstQuanLyTs - 1].Text;
                            string maTinhTimDaChi = sView.Cells[dataLocation + ndl, indexMaTinhQuanLyTs - 1].Text;
                           
                            // ConvertToDouble is used for the two ratio columns, so blank cells
                            // become numbers and do not throw.
                            double tiLeMauNdkTaiNszm = ConvertHelpers.ConvertToDouble(sView.Cells[dataLocation + ndl, indexTyLeDatPhanBo - 1].Value);
                            double tiLeMauDatTaiNdk = ConvertHelpers.ConvertToDouble(sView.Cells[dataLocation + ndl, indexTerilePheanBo - 1].Value);
                            bool checkConRow = true;
                            // A row counts as empty only when every text field is blank and both
                            // ratios are 0. Only non-empty rows require a taxpayer ID.
                            if (!string.IsNullOrEmpty(mstNdk) || !string.IsNullOrEmpty(mstQly) || !string.IsNullOrEmpty(Tthh_Mota) || !string.IsNullOrEmpty(maTinhNdk) || !string.IsNullOrEmpty(maTinhTimQuanLyTSan) || !string.IsNullOrEmpty(maTinhTimDaChi) || tiLeMauNdkTaiNszm != 0 || tiLeMauDatTaiNdk != 0)
                                checkConRow = false;
                            //Kiểm tra nếu cột mã số của doanh nghiệp để trống
                            if (!checkConRow)
                            {
                                if (string.IsNullOrEmpty(mstNdk))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, dataLocation + ndl, indexMstNdk - 1, hangHoa, 0);
                                    level = 2;
                                }
                            }

                            // Rows whose column AG is "01" require both M and Q, whether or not
                            // the row would count as empty under the rule above.
                            if (hhdv == "01")
                            {
                                if (string.IsNullOrEmpty(maTinhNdk))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, dataLocation + ndl, indexMaTinhNdk - 1, hangHoa, 0);
                                    level = 2;
                                }
                                if (string.IsNullOrEmpty(maTinhTimQuanLyTSan))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, dataLocation + ndl, indexMstQuanLyTs - 1, hangHoa, 0);
                                    level = 2;
                                }
                            }

                            // Counts rows whose column AG equals "01". More than one such row
                            // marks the current row but does not raise the level.
                            List<int> listrowMstQuanLy = GeneralFunctions.GetRowIndexInSViewByCompare(sView, table, indexTenDaChi,"01");
                            // The lookup arguments do not depend on ndl, so the count is the same
                            // for every row. Once two rows hold "01", every row of the table gets
                            // the duplicate note on column C.
                            if (listrowMstQuanLy.Count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, dataLocation + ndl, indexMstNdk - 1, messaggeErrorTrung, 0);
                            }
                        }
                    }
                }

                if (level == 2)
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sheet 2 check: only Tables[0], reading a type code from AP and an ID from J for each
        /// row. Duplicate values in AI are also flagged.
        /// </summary>
        private void checkPL1_3(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo,
                                HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int indexType = HTKKFile.ColumnLettersToIndex("AP");
                int indexMst = HTKKFile.ColumnLettersToIndex("J");
                int indexTDDK = HTKKFile.ColumnLettersToIndex("M");
                int indexTenDaChi = HTKKFile.ColumnLettersToIndex("AI");
                int level = 0;
                levelWarning.TryGetValue(2, out level);
                // Hidden appendix sheets are skipped, which leaves their tab colour unchanged.
                if (!sView.FpSpread.Sheets[2].Visible)
                    return;
                var messaggeErrorCqtQly = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_45"));
                var messaggeErrorMst = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_46"));
                var messaggeErrorMsr = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_47"));
                var messaggeErrorMccq = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                var messaggeErrorTinhThanh = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44"));
                var messaggeErrorTinhThanhQuyen = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_43"));
                HTKKCMCSheetInfo sheetInfo1_3 = ToKhaiInfo.SheetInfos[2];
                HTKKCMCTableInfo table = sheetInfo1_3.Tables[0];
                // Template start is 1-based, so each Cells lookup below subtracts 1 from dataRow +
                // ndl.
                int dataRow = table.Location.DataLocationTemplateRowStart;
                string[] cellStaticId = new string[11];
                for (int ndl = 0; ndl < table.RowsValues.Count; ndl++)
                {
                    // Only column J's mark is cleared at the start of each row. Marks on column M
                    // from an earlier run are not removed in this method.
                    HTKKFile.RemoveValidate(sView, dataRow + ndl - 1, indexMst - 1);
                    string typeValue = sView.Cells[dataRow + ndl - 1, indexType - 1].Text.Trim();
                    string mstValue = sView.Cells[dataRow + ndl - 1, indexMst - 1].Text.Trim();
                    // Type "01" takes a full tax code and must be unique within the table. Type
                    // "02" takes a 5-digit office code. Empty codes skip the format check.
                    if (typeValue == "01")
                    {
                        //check mã số thuế hợp lệ hay không
                        if (!string.IsNullOrEmpty(mstValue) && !ValidateBase.CheckMaSoThue(mstValue))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataRow + ndl - 1, indexMst - 1, messaggeErrorMccq, 0);
                            level = 2;
                        }
                        //check trùng
                        List<int> listrowMstQuanLy = GeneralFunctions.GetRowIndexInSViewByCompare(sView, sheetInfo1_3.Tables[0], indexMst, mstValue);
                        if (listrowMstQuanLy.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataRow + ndl - 1, indexMst - 1, messaggeErrorTinhThanh, 0);
                            level = 2;
                        }
                    }
                    // Type 02 has a format check but no duplicate check. Rows of any other type
                    // skip both.
                    if (typeValue == "02")
                    {
                        //check mã số thuế hợp lệ hay không
                        if (!string.IsNullOrEmpty(mstValue) && !ValidateBase.CheckMaSoThue5So(mstValue))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataRow + ndl - 1, indexMst - 1, messaggeErrorTinhThanhQuyen, 0);
                            level = 2;
                        }
                    }
                    string tddkValue = sView.Cells[dataRow + ndl - 1, indexTenDaChi - 1].Text.Trim();
                    string tddk = tddkValue + "00";
                    // Duplicates in column AI are flagged on column M, the visible column. An
                    // empty AI value also matches other empty rows.
                    List<int> listRowTenDalat = GeneralFunctions.GetRowIndexInSViewByCompare(sView, sheetInfo1_3.Tables[0], indexTenDaChi, tddkValue);
                    if (listRowTenDalat.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, dataRow + ndl - 1, indexTDDK - 1, messaggeErrorMsr, 0);
                        level = 2;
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
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Shared check for sheets 3 and 4. sheetIdx selects the levelWarning key, the visibility
        /// test, the SheetInfo and the tab, so the caller must pass the same index as the sheet it
        /// hands in.
        /// </summary>
        private void checkPL1_6(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo,
                              HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning, int sheetIdx)
        {
            try
            {
                // D_13 is read from the same sheet being checked, not from the main sheet.
                int[] cellCreateAnInvoiceInfo = GeneralFunctions.ArrayCellId("D_13");
                int indexMst = HTKKFile.ColumnLettersToIndex("D");
                int indexdiaChiThn = HTKKFile.ColumnLettersToIndex("E");
                int indexStt = HTKKFile.ColumnLettersToIndex("R");
                int level = 0;
                levelWarning.TryGetValue(sheetIdx, out level);
                if (!sView.FpSpread.Sheets[sheetIdx].Visible)
                    return;
                var messaggeErrorCqtQly = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_45"));
                var messaggeErrorMst = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_46"));
                var messaggeMst12So = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_78"));
                var messaggeErrorMccq = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                var messaggeErrorTinhThanh = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44"));
                var messaggeErrorTinhThanhQuyen = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_43"));
                var messaggeErrorChaCai = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_53"));
                HTKKCMCSheetInfo sheetInfo1_6 = ToKhaiInfo.SheetInfos[sheetIdx];
                HTKKCMCTableInfo table = sheetInfo1_6.Tables[0];
                int dataRow = table.Location.DataLocationTemplateRowStart;
                HTKKCMCTTinChungInfo headerInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                for (int ndl = 0; ndl < table.RowsValues.Count; ndl++)
                {
                    HTKKFile.RemoveValidate(sView, dataRow + ndl - 1, indexMst - 1);
                    HTKKFile.RemoveValidate(sView, dataRow + ndl - 1, indexdiaChiThn - 1);
                    // The D_13 cell is read once per row. Codes of 10 or more characters must
                    // share their first 10 characters with it; shorter values skip this check.
                    string iTNNPhanBo = sView.Cells[cellCreateAnInvoiceInfo[1], cellCreateAnInvoiceInfo[0]].Text.Trim();
                    string mstValue = sView.Cells[dataRow + ndl - 1, indexMst - 1].Text.Trim();
                    // Examples: a 5-character ID goes only to CheckMaSoThue5So, and a 10-, 13- or
                    // 14-character ID goes only to CheckMaSoThue. Empty IDs skip both.
                    if (!string.IsNullOrEmpty(mstValue) && mstValue.Length != 5)
                    {
                        if (!ValidateBase.CheckMaSoThue(mstValue))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataRow + ndl - 1, indexMst - 1, messaggeErrorMccq, 0);
                            level = 2;
                        }
                    }
                    // Length picks the validator: 5 characters use the office-code rule, and any
                    // other non-empty length uses the tax-code rule.
                    if (!string.IsNullOrEmpty(mstValue) && mstValue.Length == 5)
                    {
                        if (!ValidateBase.CheckMaSoThue5So(mstValue))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataRow + ndl - 1, indexMst - 1, messaggeErrorTinhThanhQuyen, 0);
                            level = 2;
                        }
                    }
                    // Example: D_13 holds a 13-character code and the row holds a 14-character
                    // code with different first 10 characters, so the row is flagged. A
                    // 5-character row ID is shorter than 10 and skips this test.
                    if (!string.IsNullOrEmpty(mstValue) && mstValue.Length >= 10 && iTNNPhanBo.Length >= 10 && mstValue.Substring(0,10) != iTNNPhanBo.Substring(0,10))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, dataRow + ndl - 1, indexMst - 1, messaggeErrorChaCai, 0);
                        level = 2;
                    }
                    // Runs even for an empty ID, comparing against whatever the lookup matches for
                    // an empty value.
                    List<int> listrowMstQuanLy = GeneralFunctions.GetRowIndexInSViewByCompare(sView, sheetInfo1_6.Tables[0], indexMst, mstValue);
                    if (listrowMstQuanLy.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, dataRow + ndl - 1, indexMst - 1, messaggeErrorTinhThanh, 0);
                        level = 2;
                    }
                    string stt = sView.Cells[dataRow + ndl - 1, indexStt - 1].Text.Trim();
                    string messageError = stt + "00";
                }
                if (level == 2)
                    sView.FpSpread.TabStrip[sheetIdx].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[sheetIdx].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[sheetIdx].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Refresh_1 and ClearData_1 only rewrite the appendix flags on the main sheet. They clear
        /// no snapshots, because sheet 1 keeps none.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void ClearData_1(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// _listRowAndKeyOld_Pl01_2 is the list UpdateAllChoTongTheoTinhDuLieuCu fills from sheet
        /// 2, so sheet 2's handlers are the ones that clear it.
        /// </summary>
        public void Refresh_2(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // The cached key and row snapshots are cleared on refresh and clear, so the next
                // rebuild does not compare against rows that are gone.
                _listRowAndKeyOld_Pl01_2.Clear();
                _listKeyAndRowTo_Pl01_2.Clear();
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void ClearData_2(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                _listRowAndKeyOld_Pl01_2.Clear();
                _listKeyAndRowTo_Pl01_2.Clear();
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same pattern for sheet 3's snapshot pair. Refresh_4 and ClearData_4 do the same for
        /// sheet 4's pair.
        /// </summary>
        public void Refresh_3(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                _listRowAndKeyOld_Pl_01_6CSSX.Clear();
                _listKeyAndRowTo_Pl_01_6CSSX.Clear();
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void ClearData_3(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                _listRowAndKeyOld_Pl_01_6CSSX.Clear();
                _listKeyAndRowTo_Pl_01_6CSSX.Clear();
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void Refresh_4(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                _listRowAndKeyOld_Pl_01_6DVVT.Clear();
                _listKeyAndRowTo_Pl_01_6DVVT.Clear();
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void ClearData_4(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                _listRowAndKeyOld_Pl_01_6DVVT.Clear();
                _listKeyAndRowTo_Pl_01_6DVVT.Clear();
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Uses the declaration stored by AutoBindData_0 rather than the parameter. It
                // stays null, and is caught below, if sheet 0 was never bound.
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], _ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same as ClearData_5, with the same dependency on the declaration stored by
        /// AutoBindData_0.
        /// </summary>
        public void Refresh_5(FpSpread winFpSpread, int actionType)
        {
            try
            { 
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], _ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// After the flags, ct33 is copied again from R_48 when the V_9 type is "1".
        /// </summary>
        public void ClearData_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], _ToKhaiInfo);
                TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void Refresh_6(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], _ToKhaiInfo);
                TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Obj is set to false first and becomes true only when the click is on the ct21 checkbox
        /// and the user confirms locking. All other outcomes, including a logged exception, leave
        /// it false.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                                HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet, out bool Obj)
        {
            Obj = false;
            try
            {
                // Active indexes are 0-based and are compared directly with the 0-based values
                // from ArrayCellId.
                int indexCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int indexRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                if (indexCol == CellId_ct21[0] & indexRow == CellId_ct21[1])
                {
                    Obj = XuLyCheckboxCt21(winFpSpread, false, ToKhaiInfo, TTinChung.mst, DicSheet);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Only the cell at row 0, column 2 opens the reduction schedule template. Clicks elsewhere
        /// do nothing. Unlike the other handlers, an exception is logged and then rethrown to the
        /// caller.
        /// </summary>
        public void ButtonClick_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                                HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if(idxRow == 0 && idxCol == 2)
                {
                    ShowBangKe("Bang_Ke_01_GiamThue_GTGT_NQ142_GTGT_TT80.xls");
                    return;
                }

                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // GetTempPath ends with a directory separator, so appending the file name gives a
                // full path.
                string pathDebug = System.IO.Path.GetTempPath();
           
                string pathBC = pathDebug + sFileName;
                // The template is copied to the temp folder, overwriting any earlier copy, so the
                // user's edits never touch the template.
                System.IO.File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, pathBC, true);
                // Opens the copy with whatever application the system associates with .xls files.
                // Any failure, such as a missing template or no associated application, shows
                // message "0433" instead of throwing.
                System.Diagnostics.Process.Start(pathBC);
             
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                TAX.HTKK.Utilities.Control.frmMessage mess = new TAX.HTKK.Utilities.Control.frmMessage("0433", "3", "", "Thông báo");
                mess.ShowDialog();

            }
        }
      
        /// <summary>
        /// Any edit on the main sheet triggers a full rebuild of sheet 2's per-province totals.
        /// Edits on other sheets do nothing here.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                               HTKKPeriodInfo PeriodInfo, Int64 iRow, Int64 iCol)
        {
            try
            {
                int[] cellCt31 = GeneralFunctions.ArrayCellId("P_47");
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                        TongTheoTungTinhPL_01_2(winFpSpread, ToKhaiInfo, -1);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Sheet 1 edit handler. iRow and iCol are 1-based: they are compared with 1-based column
        /// indexes, and 1 is subtracted before indexing Cells.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                               HTKKPeriodInfo PeriodInfo, Int64 iRow, Int64 iCol)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfoPl1_2 = ToKhaiInfo.SheetInfos[1];
                SheetView plTwo = winFpSpread.Sheets[1];
                int index_C = HTKKFile.ColumnLettersToIndex("C");
                int index_E = HTKKFile.ColumnLettersToIndex("E");
                int index_J = HTKKFile.ColumnLettersToIndex("J");
                int index_M = HTKKFile.ColumnLettersToIndex("M");
                int index_AH = HTKKFile.ColumnLettersToIndex("AH");
                int index_P = HTKKFile.ColumnLettersToIndex("P");
                int index_R = HTKKFile.ColumnLettersToIndex("R");
                int index_AJ = HTKKFile.ColumnLettersToIndex("AJ");
                int index_S = HTKKFile.ColumnLettersToIndex("S");
                int index_AK = HTKKFile.ColumnLettersToIndex("AK");
                int index_T = HTKKFile.ColumnLettersToIndex("T");
                int index_U = HTKKFile.ColumnLettersToIndex("U");
                int index_X = HTKKFile.ColumnLettersToIndex("X");
                int index_AG = HTKKFile.ColumnLettersToIndex("AG");
                int index_AO = HTKKFile.ColumnLettersToIndex("AO");
                int index_AP = HTKKFile.ColumnLettersToIndex("AP");

                int index_AM = HTKKFile.ColumnLettersToIndex("AM");
                int index_AN = HTKKFile.ColumnLettersToIndex("AN");
                int[] tenHangHoa = GeneralFunctions.ArrayCellId("AG_7");
                int[] hhdv = GeneralFunctions.ArrayCellId("AG_9");
                // Text at row index 50, column E, of the last sheet is used as the note on a
                // duplicate mark below.
                string mstNNT = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[50, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                // Editing column C matches both tests, so both child-row column pairs are
                // reapplied. T or J edits reapply only their own pair.
                if (iCol == index_C || iCol == index_T)
                {
                    GeneralFunctions.SetLaiDongCon(plTwo, sheetInfoPl1_2, -1, -1, index_T, index_AO, 0);
                }
                if (iCol == index_C || iCol == index_J)
                {
                    GeneralFunctions.SetLaiDongCon(plTwo, sheetInfoPl1_2, -1, -1, index_J, index_AP, 0);
                }
                // Only tables named "01_2_GTGT" get the U total. dataLocation is the 1-based
                // start, so dataLocation - 2 is the 0-based index of the row just above the data.
                // Example: data starting at row 20 puts the sum on row 19.
                if (iCol == index_T || iCol == index_U)
                {
                    foreach (HTKKCMCTableInfo table in sheetInfoPl1_2.Tables)
                    {
                        if (table.TableName == "01_2_GTGT")
                        {
                            int rowHeader = table.Header.StaticCells[0].CellTemplate.RowIndex;
                            int dataLocation = table.Location.DataLocationTemplateRowStart;
                            double sum = GeneralFunctions.CalculateColSumTable(plTwo, table, index_U);
                            plTwo.Cells[dataLocation - 2, index_U - 1].Value = sum;
                        }
                    }
                }
                // DetectIndexOfTable gives a negative value when the edited row is outside every
                // table. The list then stays empty and no mark is set.
                int indexOfTable = GeneralFunctions.DetectIndexOfTable(sheetInfoPl1_2, (int)iRow);
                List<int> listrowMstQuanLy = new List<int>();
                if (indexOfTable >= 0)
                    listrowMstQuanLy = GeneralFunctions.GetRowIndexInSViewByCompare(plTwo, sheetInfoPl1_2.Tables[indexOfTable], index_AG,"01");
                // Only edits in column C set the duplicate mark here. This handler neither clears
                // old marks nor raises a tab level, and leaves both to isValidDuLieuTK.
                if (iCol == index_C)
                {
                    if (listrowMstQuanLy.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(plTwo, (int)iRow - 1, index_C - 1, mstNNT, 0);
                    }
                }
                if (iCol == index_T || iCol == index_U)
                    TinhLaiTongCot10_12_PL01_2(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sheet 2 edit handler: reapplies the J to AQ child rows when C or J changes, rebuilds the
        /// per-province totals, and re-evaluates locked cells when C changes.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                              HTKKPeriodInfo PeriodInfo, Int64 iRow, Int64 iCol)
        {
            try
            {
                SheetView plThree = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheetInfoPl1_3 = ToKhaiInfo.SheetInfos[2];
                int index_C = HTKKFile.ColumnLettersToIndex("C");
                int index_J = HTKKFile.ColumnLettersToIndex("J");
                int index_AQ = HTKKFile.ColumnLettersToIndex("AQ");
                int index_M = HTKKFile.ColumnLettersToIndex("M");
                int index_AI = HTKKFile.ColumnLettersToIndex("AI");
                int index_R = HTKKFile.ColumnLettersToIndex("R");
                int index_AK = HTKKFile.ColumnLettersToIndex("AK");
                int index_T = HTKKFile.ColumnLettersToIndex("T");
                int index_AL = HTKKFile.ColumnLettersToIndex("AL");
                int[] cordOldCqtQl = GeneralFunctions.ArrayCellId("J_16");
                if (iCol == index_C || iCol == index_J)
                {
                    GeneralFunctions.SetLaiDongCon(plThree, sheetInfoPl1_3, -1, -1,
                         index_J, index_AQ, 0);
                }
                // iCol -1 means a full rebuild. The J_16 row triggers one, while any other row
                // rebuilds only the edited column.
                if (iRow == cordOldCqtQl[1] + 1)
                    TongTheoTungTinhPL_01_2(winFpSpread, ToKhaiInfo, -1);
                else
                TongTheoTungTinhPL_01_2(winFpSpread, ToKhaiInfo, (int)iCol);
                // Lock state is re-evaluated after the totals rebuild, so it sees the rebuilt
                // rows.
                if (iCol == index_C)
                {
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sheet 3 edit handler. Either way, columns 17 to 21 are recomputed and Tables[1] is
        /// reindexed after the totals step, because TinhTongTheoTinhPl01_3 does not reindex by
        /// itself.
        /// </summary>
        public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                              HTKKPeriodInfo PeriodInfo, Int64 iRow, Int64 iCol)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo1_6CSSX = ToKhaiInfo.SheetInfos[3];
                SheetView sheet1_6Cssx = winFpSpread.Sheets[3];
                int[] CordSlHH = GeneralFunctions.ArrayCellId("O_15");
                int[] CordSlDV = GeneralFunctions.ArrayCellId("O_16");
                
                int index_15F = HTKKFile.ColumnLettersToIndex("E");
                int index_15L = HTKKFile.ColumnLettersToIndex("R");
                int index_15G = HTKKFile.ColumnLettersToIndex("H");
                int index_15M = HTKKFile.ColumnLettersToIndex("T");
                int index_15H = HTKKFile.ColumnLettersToIndex("I");
                int index_15N = HTKKFile.ColumnLettersToIndex("U");
                int index_15I = HTKKFile.ColumnLettersToIndex("N");
                int index_15J = HTKKFile.ColumnLettersToIndex("P");
                int index_16Z = HTKKFile.ColumnLettersToIndex("Z");
                int index_16AA = HTKKFile.ColumnLettersToIndex("AA");
                int index_18F = HTKKFile.ColumnLettersToIndex("E");
                int index_18L = HTKKFile.ColumnLettersToIndex("R");
                // ArrayCellId rows are 0-based and iRow is 1-based, hence the + 1. An edit on row
                // 15 or row 16 triggers a full copy, and any other row runs only the step tied to
                // the edited column.
                if (iRow == (CordSlHH[1] + 1) || iRow == (CordSlDV[1] + 1))
                    TinhTongTheoTinhPl01_3(winFpSpread, ToKhaiInfo, -1);
                else
                {
                    TinhTongTheoTinhPl01_3(winFpSpread, ToKhaiInfo, (int)iCol);
                }
                    TinhCot_17_21_Pl_01_6CSSX(sheet1_6Cssx, sheetInfo1_6CSSX);

                GeneralFunctions.fpSpReindexingTableTemplate(sheet1_6Cssx, sheetInfo1_6CSSX.Tables[1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sheet 4 edit handler. Row 15, the N_15 row, gives a full rebuild, and other rows run
        /// only the column-specific step. TinhTongTheoTinhPl01_4 reindexes by itself.
        /// </summary>
        public void CellChange_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                              HTKKPeriodInfo PeriodInfo, Int64 iRow, Int64 iCol)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo1_6DVVT = ToKhaiInfo.SheetInfos[4];
                SheetView sheet1_6Dvvt = winFpSpread.Sheets[4];
                int[] CordSlHH = GeneralFunctions.ArrayCellId("N_15");
                int index_15F = HTKKFile.ColumnLettersToIndex("E");
                int index_15L = HTKKFile.ColumnLettersToIndex("Q");
                int index_15G = HTKKFile.ColumnLettersToIndex("H");
                int index_15M = HTKKFile.ColumnLettersToIndex("S");
                int index_15H = HTKKFile.ColumnLettersToIndex("I");
                int index_15N = HTKKFile.ColumnLettersToIndex("T");
                int index_15I = HTKKFile.ColumnLettersToIndex("N");
                int index_15J = HTKKFile.ColumnLettersToIndex("P");
                int index_Pl1_6_Slhh = HTKKFile.ColumnLettersToIndex("E");
                int index_Pl1_6_Tthh = HTKKFile.ColumnLettersToIndex("Q");
                if (iRow == (CordSlHH[1] + 1))
                    TinhTongTheoTinhPl01_4(winFpSpread, ToKhaiInfo, -1);
                else 
                {
                    TinhTongTheoTinhPl01_4(winFpSpread, ToKhaiInfo, (int)iCol);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        
        #region Checked

        /// <summary>
        /// Sheet 6 edit handler: a change in column D writes the 8% formula into F on that row and
        /// then refreshes ct32 on the main sheet.
        /// </summary>
        public void CellChange_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                               HTKKPeriodInfo PeriodInfo, Int64 iRow, Int64 iCol)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfoPl1_6 = ToKhaiInfo.SheetInfos[6];
                SheetView dataSeet = winFpSpread.Sheets[6];

                #region Tính 32
                if (iCol == HTKKFile.ColumnLettersToIndex("D"))
                {
                    if (sheetInfoPl1_6 != null)
                    {
                        // The range is inclusive at both ends and uses 1-based rows. F is set to D
                        // times 8%, rounded to whole units; for example, D = 1,250,000 gives F =
                        // 100,000.
                        if (iRow >= sheetInfoPl1_6.Tables[0].Location.DataLocationTemplateRowStart && iRow <= sheetInfoPl1_6.Tables[0].Location.DataLocationTemplateRowStart + sheetInfoPl1_6.Tables[0].RowsValues.Count)
                        {
                            // The formula uses the 1-based row number, so an edit on row 25 writes
                            // "ROUND(D25*8/100,0)". With a start of 10 and 3 rows, edits on rows
                            // 10 to 13 get the formula.
                            dataSeet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("F") - 1].Formula = "ROUND(D" + iRow + "*8/100,0)";
                        }
                    }
                    // Runs whenever column D changes, even when sheetInfoPl1_6 is null, because
                    // TinhLaiChiTieu32_TK does its own null check.
                    TinhLaiChiTieu32_TK(winFpSpread, ToKhaiInfo);
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        /// <summary>
        /// Full sheet 4 totals rebuild, the same path as the row 15 edit in CellChange_4.
        /// </summary>
        public void UpdateFormula_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                TinhTongTheoTinhPl01_4(winFpSpread, ToKhaiInfo, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Reads indicator L_83 from the first prior-period file found for this taxpayer. Returns
        /// null when this is not an original return (LoaiToKhai other than "C"), the folder is
        /// missing, or no file name matches. File names from GetPreperiodFileName_ThangQuy are
        /// tried in list order, and the first folder entry whose name contains one wins.
        /// </summary>
        private double? GetPreperiod_CT43Value(HTKKPeriodInfo periodInfo, HTKKCMCToKhaiInfo toKhaiInfo, HTKKHeaderInfo headerInfo)
        {
            try
            {
                double? valueCt43 = null;
                List<string> listFileNameArray = GeneralFunctions.GetPreperiodFileName_ThangQuy(periodInfo, toKhaiInfo);
                // Prior returns are looked up in a per-taxpayer folder under DATAFILES named by
                // the header's tax ID.
                string directoryName = HTKKConfig.DATAFILES + "\\" + headerInfo.mst;
                DirectoryInfo directoryInfo = new DirectoryInfo(directoryName);
                bool isPeriodTypeXacDinh = periodInfo.LoaiToKhai.Equals("C");
                if (isPeriodTypeXacDinh && directoryInfo.Exists && listFileNameArray.Count > 0)
                {
                    //read data in directory
                    FileInfo[] fileInfo = directoryInfo.GetFiles();
                    if (fileInfo.Length > 0)
                    {
                        bool hasFile = false;
                        string valueXmlCt43 = null;
                        foreach (string fileName in listFileNameArray)
                        {
                            // Name matching uses Contains, so any file whose name includes the
                            // expected name as a substring qualifies. The winner is the first
                            // match in the order GetFiles returns.
                            foreach (FileInfo info in fileInfo)
                            {
                                if (info.Name.Contains(fileName))
                                {
                                    valueXmlCt43 = GeneralFunctions.GetValueInXml(directoryName + "\\" + info.Name, "L_83");
                                    valueCt43 = Convert.ToDouble(valueXmlCt43);
                                    hasFile = true;
                                    break;
                                }
                            }
                            if (hasFile)
                            {
                                break;
                            }
                        }
                    }
                }
                return valueCt43;
            }
            catch (Exception ex)
            {
                throw ex;
            }
           
        }
        /// <summary>
        /// Year from the local system clock at the moment of the call.
        /// </summary>
        public int GetDefaultYear()
        {
            return DateTime.Now.Year;
        }
        /// <summary>
        /// Same catalogue scan as getTenThueSuat, but an Item needs three "###" fields: a form code
        /// that must be "01_GTGT_TT80", the business-line code, and the name returned.
        /// </summary>
        private string getTenNNKD(string maNNKD)
        {
            string result = "";

            XmlDataDocument doc = new XmlDataDocument();
            doc.XmlResolver = null;
            // The catalogue is opened on every call. A missing file throws to the caller; in
            // AutoBindData_0 that ends the bind before the sub-item code is set.
            FileStream fs = new FileStream(HTKKConfig.INTERFACE_INI + "\\Catalogue_DM_NNKD.xml",
                        FileMode.Open, FileAccess.Read);
            doc.Load(fs);
            XmlNodeList allNode = doc.GetElementsByTagName("Item");
           
            // Khởi tạo 1 dictionary chứa giá trị xml
            Dictionary<string, string> dicNode = new Dictionary<string, string>();
            
            string value;
            string[] arrValue;
            foreach (XmlNode node in allNode)
            {
                value = node.Attributes["Value"].Value;
                arrValue = System.Text.RegularExpressions.Regex.Split(value, "###");

                if (arrValue.Length < 3)
                    continue;

                // Field order is form code, business-line code, name. Example:
                // "01_GTGT_TT80###05###N" with maNNKD "05" returns "N". An Item with a different
                // form code but the same business-line code is skipped.
                if (maNNKD == arrValue[1] && arrValue[0] == "01_GTGT_TT80")
                {
                    result = arrValue[2];
                    break;
                }
            }
         
            return result;
        }

        /// <summary>
        /// UpdateFormula_1, _2 and _3 return true even when the recomputation throws and is logged.
        /// </summary>
        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                     HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                TinhLaiTongCot10_12_PL01_2(winFpSpread, ToKhaiInfo);
            }

            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return true;
        }

        public bool UpdateFormula_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                     HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                TongTheoTungTinhPL_01_2(winFpSpread, ToKhaiInfo, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return true;
        }


        /// <summary>
        /// Same three-step order as CellChange_3: totals, columns 17 to 21, then reindex of
        /// Tables[1].
        /// </summary>
        public bool UpdateFormula_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                     HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo1_6CSSX = ToKhaiInfo.SheetInfos[3];
                SheetView sheet1_6Cssx = winFpSpread.Sheets[3];
                TinhTongTheoTinhPl01_3(winFpSpread, ToKhaiInfo, -1);
                TinhCot_17_21_Pl_01_6CSSX(sheet1_6Cssx, sheetInfo1_6CSSX);
                GeneralFunctions.fpSpReindexingTableTemplate(sheet1_6Cssx, sheetInfo1_6CSSX.Tables[1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return true;
        }

        /// <summary>
        /// Sheet 3 per-province totals. With -1 or an E edit, Tables[0] rows are copied by
        /// CopyTableToTable2 using the column pairs below. A K or L edit recomputes Z and AA
        /// between the two named tables. This method does not reindex, so callers must reindex
        /// Tables[1] afterwards.
        /// </summary>
        public void TinhTongTheoTinhPl01_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iCol)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo01_6_GTGT_1 = ToKhaiInfo.SheetInfos[3];
                SheetView sheet01_6_GTGT_1 = winFpSpread.Sheets[3];
                if (sheetInfo01_6_GTGT_1 == null || sheet01_6_GTGT_1 == null)
                    return;
                int index_data_E = HTKKFile.ColumnLettersToIndex("E");
                int index_data_R = HTKKFile.ColumnLettersToIndex("R");
                int index_data_K = HTKKFile.ColumnLettersToIndex("K");
                int index_data_L = HTKKFile.ColumnLettersToIndex("L");
                int index_data_N = HTKKFile.ColumnLettersToIndex("N");
                int index_data_P = HTKKFile.ColumnLettersToIndex("P");
                int index_data_Z = HTKKFile.ColumnLettersToIndex("Z");
                int index_data_AA = HTKKFile.ColumnLettersToIndex("AA");
                int index_data_C = HTKKFile.ColumnLettersToIndex("C");
                // 1-based column pairs: E with C, and R, Z and AA each with itself. Dictionary.Add
                // throws on a repeated key, so every first column must be distinct.
                Dictionary<int, int> cellIndexDic = new Dictionary<int, int>();
                cellIndexDic.Add(index_data_E, index_data_C);
                cellIndexDic.Add(index_data_R, index_data_R);
                cellIndexDic.Add(index_data_Z, index_data_Z);
                cellIndexDic.Add(index_data_AA, index_data_AA);
                // Pass -1 for a full copy. A specific column only triggers the step tied to that
                // column.
                if (iCol < 0 || iCol == index_data_E)
                {
                    // A new key map is built on every call and passed by ref, so no key-to-row
                    // mapping carries over between calls.
                    Dictionary<string, int> _listKeyAndRowTo_Pl01_6SXSua = new Dictionary<string, int>();
                    GeneralFunctions.CopyTableToTable2(sheet01_6_GTGT_1, sheetInfo01_6_GTGT_1,
                        sheetInfo01_6_GTGT_1.Tables[0], 1, cellIndexDic, true,
                        ref _listKeyAndRowTo_Pl01_6SXSua, true);
                }
                // Rows of the two named tables are matched on column R on both sides, and only Z
                // and AA are recomputed.
                if (iCol == index_data_K || iCol == index_data_L)
                {
                    List<int> listIndex = new List<int>();
                    listIndex.Add(index_data_Z);
                    listIndex.Add(index_data_AA);
                    GeneralFunctions.TinhLaiCacGiaTriKhiThayDoiTuBangSangBang(sheet01_6_GTGT_1, sheetInfo01_6_GTGT_1, "01_6_GTGT_1", "01_6_GTGT_2",
                        index_data_R, index_data_R, listIndex);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Despite the 01_2 in its name, this works on sheet 2 and SheetInfos[2]. Tables[1] is
        /// reindexed on every call, even for columns that trigger neither step.
        /// </summary>
        public void TongTheoTungTinhPL_01_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iCol)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo01_3_GTGT_1 = ToKhaiInfo.SheetInfos[2];
                SheetView sheet01_3_GTGT_1 = winFpSpread.Sheets[2];
                if (sheetInfo01_3_GTGT_1 == null || sheet01_3_GTGT_1 == null)
                    return;
                int index_data_M = HTKKFile.ColumnLettersToIndex("M");
                int index_data_AI = HTKKFile.ColumnLettersToIndex("AI");
                int index_data_U = HTKKFile.ColumnLettersToIndex("U");
                int index_data_Y = HTKKFile.ColumnLettersToIndex("Y");
                int index_data_C = HTKKFile.ColumnLettersToIndex("C");
                int index_data_AL = HTKKFile.ColumnLettersToIndex("AL");
                // 1-based column pairs: M with C, AI with AL, and Y with itself.
                Dictionary<int, int> cellIndexDic = new Dictionary<int, int>();
                cellIndexDic.Add(index_data_M, index_data_C);
                cellIndexDic.Add(index_data_AI, index_data_AL);
                cellIndexDic.Add(index_data_Y, index_data_Y);
                if (iCol < 0 || iCol == index_data_M)
                {
                    Dictionary<string, int> _listKeyAndRowTo_Pl01_6SXSua = new Dictionary<string, int>();
                    GeneralFunctions.CopyTableToTable2(sheet01_3_GTGT_1, sheetInfo01_3_GTGT_1,
                        sheetInfo01_3_GTGT_1.Tables[0], 1, cellIndexDic, true,
                        ref _listKeyAndRowTo_Pl01_6SXSua, true);
                }
                // A U edit recomputes Y between the two named tables, matching AI on one side with
                // AL on the other.
                if (iCol == index_data_U)
                {
                    List<int> listIndex = new List<int>();
                    listIndex.Add(index_data_Y);
                    GeneralFunctions.TinhLaiCacGiaTriKhiThayDoiTuBangSangBang(sheet01_3_GTGT_1, sheetInfo01_3_GTGT_1, "01_3_GTGT_1", "01_3_GTGT_2",
                        index_data_AI, index_data_AL, listIndex);
                }
                GeneralFunctions.fpSpReindexingTableTemplate(sheet01_3_GTGT_1, sheetInfo01_3_GTGT_1.Tables[1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sheet 4 counterpart of TinhTongTheoTinhPl01_3. It passes the same table names, uses E, Q
        /// and N each paired with itself, recomputes N on an L edit matched on Q, and reindexes
        /// Tables[1] itself.
        /// </summary>
        public void TinhTongTheoTinhPl01_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iCol)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo01_6_DVVT = ToKhaiInfo.SheetInfos[4];
                SheetView sheet01_6_DVVT = winFpSpread.Sheets[4];
                if (sheetInfo01_6_DVVT == null || sheet01_6_DVVT == null)
                    return;
                int index_data_E = HTKKFile.ColumnLettersToIndex("E");
                int index_data_Q = HTKKFile.ColumnLettersToIndex("Q");
                int index_data_K = HTKKFile.ColumnLettersToIndex("K");
                int index_data_L = HTKKFile.ColumnLettersToIndex("L");
                int index_data_N = HTKKFile.ColumnLettersToIndex("N");
                int index_data_P = HTKKFile.ColumnLettersToIndex("P");
                Dictionary<int, int> cellIndexDic = new Dictionary<int, int>();
                cellIndexDic.Add(index_data_E, index_data_E);
                cellIndexDic.Add(index_data_Q, index_data_Q);
                cellIndexDic.Add(index_data_N, index_data_N);
                if (iCol < 0 || iCol == index_data_E)
                {
                    Dictionary<string, int> _listKeyAndRowTo_Pl01_6SXSua = new Dictionary<string, int>();
                    GeneralFunctions.CopyTableToTable2(sheet01_6_DVVT, sheetInfo01_6_DVVT,
                        sheetInfo01_6_DVVT.Tables[0], 1, cellIndexDic, true,
                        ref _listKeyAndRowTo_Pl01_6SXSua, true);
                }
                if (iCol == index_data_L)
                {
                    List<int> listIndex = new List<int>();
                    listIndex.Add(index_data_N);
                    GeneralFunctions.TinhLaiCacGiaTriKhiThayDoiTuBangSangBang(sheet01_6_DVVT, sheetInfo01_6_DVVT, "01_6_GTGT_1", "01_6_GTGT_2",
                        index_data_Q, index_data_Q, listIndex);
                }
                GeneralFunctions.fpSpReindexingTableTemplate(sheet01_6_DVVT, sheetInfo01_6_DVVT.Tables[1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Writes a 1 or 0 flag per appendix into row 19 of the main sheet, based on whether its
        /// sheet info is present (indexes 1 to 6).
        /// </summary>
        public void SetCoPhuLucHayKhong(SheetView sViewToKhai, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Column U of row 19 is not written; the six flags go to P, Q, R, S, T and V. Any
            // caller passing a SheetInfos with fewer than seven entries gets an index error, which
            // the public handlers log.
            int[] cellPL1_2 = GeneralFunctions.ArrayCellId("P_19");
            int[] cellPL1_3 = GeneralFunctions.ArrayCellId("Q_19");
            int[] cellPL1_6CSSX = GeneralFunctions.ArrayCellId("R_19");
            int[] cellPL1_6DVVT = GeneralFunctions.ArrayCellId("S_19");
            int[] cellPL1_6 = GeneralFunctions.ArrayCellId("T_19");
            int[] cellPL1_10 = GeneralFunctions.ArrayCellId("V_19");
            sViewToKhai.Cells[cellPL1_2[1], cellPL1_2[0]].Value = ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
            sViewToKhai.Cells[cellPL1_3[1], cellPL1_3[0]].Value = ToKhaiInfo.SheetInfos[2] == null ? 0 : 1;
            sViewToKhai.Cells[cellPL1_6CSSX[1], cellPL1_6CSSX[0]].Value = ToKhaiInfo.SheetInfos[3] == null ? 0 : 1;
            sViewToKhai.Cells[cellPL1_6DVVT[1], cellPL1_6DVVT[0]].Value = ToKhaiInfo.SheetInfos[4] == null ? 0 : 1;
            sViewToKhai.Cells[cellPL1_6[1], cellPL1_6[0]].Value = ToKhaiInfo.SheetInfos[5] == null ? 0 : 1;
            sViewToKhai.Cells[cellPL1_10[1], cellPL1_10[0]].Value = ToKhaiInfo.SheetInfos[6] == null ? 0 : 1;

        }

        /// <summary>
        /// Sheet 3 columns 17 to 21: copies Z or AA into N or P for every table row, and into N or
        /// Q for the four total rows, depending on the sign of the ct22 cell found by path
        /// "path_22".
        /// </summary>
        public void TinhCot_17_21_Pl_01_6CSSX(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                if (sView == null || sInfo == null)
                    return;
        
                int index_16L = HTKKFile.ColumnLettersToIndex("N");
                int index_16Z = HTKKFile.ColumnLettersToIndex("Z");
                int index_16N = HTKKFile.ColumnLettersToIndex("P");
                int index_16O = HTKKFile.ColumnLettersToIndex("Q");
                int index_16AA = HTKKFile.ColumnLettersToIndex("AA");
                string pathCell19 = "Pluc_01_6_GTGT_CSSX/CongCacTinh/ct19";
                string pathCell20 = "Pluc_01_6_GTGT_CSSX/SoThuePhaiNop/ct20";
                string pathCell23 = "Pluc_01_6_GTGT_CSSX/CongCacTinh/ct23";
                string pathCell24 = "Pluc_01_6_GTGT_CSSX/SoThuePhaiNop/ct24";
                string pathCell20Formular = "path_22";
                // Find returns null when a path is absent from StaticCells. The first dereference
                // then throws, the exception is logged, and nothing is written.
                var cell21 = sInfo.StaticCells.Find(cell => cell.Path.Equals(pathCell20Formular));
                var cell19 = sInfo.StaticCells.Find(cell => cell.Path.Equals(pathCell19));
                var cell20 = sInfo.StaticCells.Find(cell => cell.Path.Equals(pathCell20));
                var cell23 = sInfo.StaticCells.Find(cell => cell.Path.Equals(pathCell23));
                var cell24 = sInfo.StaticCells.Find(cell => cell.Path.Equals(pathCell24));
                // A negative ct22 sends the table values to column P (zero in N); otherwise they
                // go to N (zero in P).
                var valueCell21 = Convert.ToDouble(sView.Cells[cell21.CellTemplate.RowIndex - 1, cell21.CellTemplate.ColIndex - 1].Value);
                foreach (var table in sInfo.Tables)
                {
                    var dataRow = table.Location.DataLocationTemplateRowStart;
                    for (var i = 0; i < table.RowsValues.Count; i++)
                    {
                        sView.Cells[dataRow + i - 1, index_16L - 1].Value = valueCell21 < 0 ? 0 : sView.Cells[dataRow + i - 1, index_16Z - 1].Value;
                        sView.Cells[dataRow + i - 1, index_16N - 1].Value = valueCell21 < 0 ? sView.Cells[dataRow + i - 1, index_16AA - 1].Value : 0;
                    }
                }
                sView.Cells[cell19.CellTemplate.RowIndex - 1, index_16L - 1].Value = valueCell21 < 0 ? 0 : sView.Cells[cell19.CellTemplate.RowIndex - 1, index_16Z - 1].Value;
                sView.Cells[cell20.CellTemplate.RowIndex - 1, index_16L - 1].Value = valueCell21 < 0 ? 0 : sView.Cells[cell20.CellTemplate.RowIndex - 1, index_16Z - 1].Value;
                sView.Cells[cell23.CellTemplate.RowIndex - 1, index_16O - 1].Value = valueCell21 < 0 ? sView.Cells[cell23.CellTemplate.RowIndex - 1, index_16AA - 1].Value : 0;
                sView.Cells[cell24.CellTemplate.RowIndex - 1, index_16O - 1].Value = valueCell21 < 0 ? sView.Cells[cell24.CellTemplate.RowIndex - 1, index_16AA - 1].Value : 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Copies the main sheet's R_48 value into ct33 at L_61.
        /// </summary>
        public void TinhCt33TrenToKhai(SheetView sViewTK)
        {
            try
            {
                int[] cellCt33 = GeneralFunctions.ArrayCellId("L_61");
                int[] cellCt24Pl114 = GeneralFunctions.ArrayCellId("R_48");
                int[] cellCacDonViTinh = GeneralFunctions.ArrayCellId("V_9");
                string typeToKhai = sViewTK.Cells[cellCacDonViTinh[1], cellCacDonViTinh[0]].Text.Trim();
                // ct33 is copied only when the V_9 type is "1"; otherwise the previous value
                // stays.
                if(typeToKhai == "1")
                    sViewTK.Cells[cellCt33[1], cellCt33[0]].Value = sViewTK.Cells[cellCt24Pl114[1], cellCt24Pl114[0]].Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Only when sheet 6 exists: refreshes ct32 from sheet 6 and then ct33 on the main sheet.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfoPl1_6 = ToKhaiInfo.SheetInfos[6];
                if(sheetInfoPl1_6!= null)
                {
                    TinhLaiChiTieu32_TK(winFpSpread, ToKhaiInfo);
                    TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Key columns match the totals methods: M and AI for sheet 2, E and R for sheet 3, E and Q
        /// for sheet 4. Each call replaces the stored list instead of merging into it.
        /// </summary>
        public void UpdateAllChoTongTheoTinhDuLieuCu(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int sheetIndex)
        {
            try
            {
                // Only one snapshot is rebuilt per call, chosen by the sheet index. An index that
                // matches none of these does nothing.
                if (sheetIndex == idx01_3_GTGT)
                {
                    List<int> listIndex = new List<int>();
                    int index_data_M = HTKKFile.ColumnLettersToIndex("M");
                    int index_data_AI = HTKKFile.ColumnLettersToIndex("AI");
                    listIndex.Add(index_data_M);
                    listIndex.Add(index_data_AI);
                    _listRowAndKeyOld_Pl01_2 = GeneralFunctions.GetRowOnSViewCreateDictionary(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2].Tables[0], listIndex);
                }
                if (sheetIndex == idx01_6_CSSX_GTGT)
                {
                    List<int> listIndex = new List<int>();
                    int index_data_E = HTKKFile.ColumnLettersToIndex("E");
                    int index_data_R = HTKKFile.ColumnLettersToIndex("R");
                    listIndex.Add(index_data_E);
                    listIndex.Add(index_data_R);
                    _listRowAndKeyOld_Pl_01_6CSSX = GeneralFunctions.GetRowOnSViewCreateDictionary(winFpSpread.Sheets[3], ToKhaiInfo.SheetInfos[3].Tables[0], listIndex);
                }
                if( sheetIndex == idx01_6_VT_GTGT)
                {
                    List<int> listIndex = new List<int>();
                    int index_data_E = HTKKFile.ColumnLettersToIndex("E");
                    int index_data_Q = HTKKFile.ColumnLettersToIndex("Q");
                    listIndex.Add(index_data_E);
                    listIndex.Add(index_data_Q);
                    _listRowAndKeyOld_Pl_01_6DVVT = GeneralFunctions.GetRowOnSViewCreateDictionary(winFpSpread.Sheets[4], ToKhaiInfo.SheetInfos[4].Tables[0], listIndex);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Recomputes totals ct13 and ct14 on sheet 1. There is no try, so errors reach the caller.
        /// A missing static path leaves cellSum10 or cellSum12 null and throws at the write.
        /// </summary>
        public void TinhLaiTongCot10_12_PL01_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            HTKKCMCSheetInfo sheetInfo01_2_GTGT_1 = ToKhaiInfo.SheetInfos[1];
            if (sheetInfo01_2_GTGT_1 == null)
                return;
            SheetView sheet01_2_GTGT_1 = winFpSpread.Sheets[1];
            int index_data_T = HTKKFile.ColumnLettersToIndex("T");
            int index_data_X = HTKKFile.ColumnLettersToIndex("X");
            string pathSum10 = "PLuc_01_2_GTGT/ct13";
            string pathSum12 = "PLuc_01_2_GTGT/ct14";
            var cellSum10 = sheetInfo01_2_GTGT_1.StaticCells.FirstOrDefault(x => x.Path == pathSum10);
            var cellSum12 = sheetInfo01_2_GTGT_1.StaticCells.FirstOrDefault(x => x.Path == pathSum12);
            // Column T is summed by group headers, and column X by groups with false passed
            // through. The results go to ct13 and ct14.
            var sumCell10 = GeneralFunctions.CalculateSumHeaderByGroup(sheet01_2_GTGT_1, sheetInfo01_2_GTGT_1.Tables, index_data_T);
            var sumCell12 = GeneralFunctions.CalculateSumByGroup(sheet01_2_GTGT_1, sheetInfo01_2_GTGT_1.Tables, index_data_X, false);
            sheet01_2_GTGT_1.Cells[cellSum10.CellTemplate.RowIndex - 1, cellSum10.CellTemplate.ColIndex - 1].Value = sumCell10;
            sheet01_2_GTGT_1.Cells[cellSum12.CellTemplate.RowIndex - 1, cellSum12.CellTemplate.ColIndex - 1].Value = sumCell12;
        }

        /// <summary>
        /// Copies J_9 from sheet 6 into J_61 on the main sheet. There is no try, so errors reach
        /// the caller.
        /// </summary>
        public void TinhLaiChiTieu32_TK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            int[] cellTK32 = GeneralFunctions.ArrayCellId("J_61");
            int[] cellPl1_19 = GeneralFunctions.ArrayCellId("J_9");
            SheetView sViewTK = winFpSpread.Sheets[0];
            HTKKCMCSheetInfo sheetInfo1_10 = ToKhaiInfo.SheetInfos[6];
            if(sheetInfo1_10 != null)
            {
                SheetView sheetPl1_19 = winFpSpread.Sheets[6];
                // Copies J_9 of sheet 6 to J_61 on the main sheet only when that appendix exists;
                // otherwise J_61 is left untouched.
                sViewTK.Cells[cellTK32[1], cellTK32[0]].Value = sheetPl1_19.Cells[cellPl1_19[1], cellPl1_19[0]].Value;
            }
        }

        #region Đóng mở cho phép điều chỉnh

        /// <summary>
        /// Applies the lock state of checkbox ct21 to a fixed list of cells on the main sheet. When
        /// bound from data (isBindData true) no prompt is shown, and the method returns false even
        /// when cells get locked. When the user ticks the box, Yes locks the cells and returns
        /// true, and No unticks the box and returns false. Unticking unlocks the same cells but
        /// leaves their values as they are.
        /// </summary>
        private bool XuLyCheckboxCt21(FpSpread winFpSpread, bool isBindData, HTKKCMCToKhaiInfo ToKhaiInfo, string mstNNT, Dictionary<string, int> DicSheet)
        {
            try
            {
                // An empty checkbox cell counts as unticked.
                bool ct21Value = ConvertHelpers.ConvertToBool(winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value);
                // Cell ids are joined with "###". Each one is parsed by ArrayCellId into [column,
                // row], the same order used for every Cells[row, col] lookup in this class.
                string cellIdToLock = "J_50###L_50###J_51###L_51###L_52###J_57###J_59###J_60###L_60###J_61###L_61###J_62";
                string sep = "###";
                // The list holds 12 cell ids. It includes J_61 and L_61, the cells
                // TinhLaiChiTieu32_TK and TinhCt33TrenToKhai write from code, so those
                // recalculations can refill them after the zeroing below.
                string[] listCell = cellIdToLock.Split(new string[] { sep }, StringSplitOptions.None);

                SheetView sheetView = winFpSpread.Sheets[0];
                // Protect must be on for the Locked flags set below to take effect in the grid.
                winFpSpread.Sheets[0].Protect = true;
                if (bool.Parse(ct21Value.ToString()))
                {
                    // Defaults to Yes, so the automatic bind path locks without asking.
                    System.Windows.Forms.DialogResult rs = System.Windows.Forms.DialogResult.Yes; ;
                    if (!isBindData)
                        rs = System.Windows.Forms.MessageBox.Show("NNT chỉ được kê khai các chỉ tiêu: [22], [37], [38], [39a], [40b], [42]. Các chỉ tiêu còn lại khóa không cho kê khai. Bạn có tiếp tục thực hiện không?", "Thong bao", System.Windows.Forms.MessageBoxButtons.YesNo);

                    if (rs == System.Windows.Forms.DialogResult.Yes)
                    {
                        // When a prompt was shown and Yes was chosen, the method returns true
                        // right after locking. The bind path falls through to return false.
                        for (int i = 0; i < listCell.Length; i++)
                        {
                            int[] arrayIdCell = GeneralFunctions.ArrayCellId(listCell[i]);
                            sheetView.Cells[arrayIdCell[1], arrayIdCell[0]].Locked = true;
                            // Locked cells are also zeroed, so no figure entered before the lock
                            // is carried into the return.
                            sheetView.Cells[arrayIdCell[1], arrayIdCell[0]].Value = 0;
                        }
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
                    for (int i = 0; i < listCell.Length; i++)
                    {
                        int[] arrayIdCell = GeneralFunctions.ArrayCellId(listCell[i]);
                        sheetView.Cells[arrayIdCell[1], arrayIdCell[0]].Locked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are rethrown. AutoBindData_0 and ButtonClick_0 catch and log them, so Obj
                // stays false in that case.
                throw ex;
            }
            return false;
        }
        #endregion
    }
}
