/*
 * Binds, recalculates and validates a two-sheet FarPoint Spread form, where sheet 0 holds rows
 * picked from a resource catalog and sheet 1 holds an optional appendix. A catalog loader,
 * GetDMKhoangSan or GetDMKhoangSanNew, has to run first: it fills the shared dictionaries and
 * _dmKSData that CellChange_0, AutoBindData_0, FinishImportXML, getDonGia and Validate_0 search,
 * and these match nothing while the catalog is empty. Edits on sheet 0 copy fields of the matched
 * entry into the row and recompute two totals through TinhTong48, while edits on sheet 1 recompute
 * column sums and lock states by row type. Validation reports only through pink and yellow cell
 * marks and sheet tab colors. AutoBindData_0 stores the declaration info that ClearData_1 and
 * Refresh_1 later read, and template and column-letter coordinates are 1-based, so 1 is subtracted
 * before indexing Cells.
 */
using System;
using System.Data;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using FarPoint.Win;
using FarPoint.Win.Spread;
using System.Windows.Forms;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

using System.Linq;
using TAX.HTKK.Utilities.Entity;
using System.Xml.Linq;

using SObject = System.Object;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// ToKhai: 01/TAIN-TT80/NCKT
    /// </summary>
    public class TaxDeclarationBinder
    {
        #region BindingData

        /// <summary>
        /// Prepares sheet 0 after binding. It stores ToKhaiInfo, refreshes the tax office cells
        /// from a freshly fetched header, writes the appendix flag and reindexes the template.
        /// Then, for every data row, it sets the lock on AA from the catalog entry that matches the
        /// ma held in E.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // Khởi tạo variables
            try
            {
                _ToKhaiInfo = ToKhaiInfo;
                // Header info is fetched again from the mst with true as the second argument,
                // rather than using TTinChung as passed; the refreshed copy is what feeds the tax
                // office cells below.
                HTKKCMCTTinChungInfo TTinChungGetNew = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // ArrayCellId results are used elsewhere as 0-based [column, row] Cells
                // coordinates, so adding 1 to the row parts of M_14 and M_18 gives the 1-based
                // rows that the rest of the file passes to GeneralFunctions.
                GeneralFunctions.ThayDoiTinhTheoCQT2Cap(
                    TTinChungGetNew,
                    sView,
                    PeriodInfo,
                    ToKhaiInfo.SheetInfos[0],
                    cell09c[1] + 1,
                    cell09a[1] + 1,
                    cell09b,
                    cell09bMa);
                // AM_11 records whether the appendix sheet exists, as 1 or 0. Validate_0
                // reads it to require AM_12.
                sView.Cells[cellCoPhuLuc[1], cellCoPhuLuc[0]].Value = _ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;

                // Thực hiện reindexing data
                GeneralFunctions.fpSpReindexingSheetTemplate(sView, ToKhaiInfo.SheetInfos[0]);

                List<HTKKCMCTableInfo> lstTables = ToKhaiInfo.SheetInfos[0].Tables;

                // Here the code column is E, not G as in CellChange_0. CellChange_0 writes field 1
                // (ma) of the chosen entry into E, so the match below compares E against field 1.
                var colNameColMa = HTKKFile.ColumnLettersToIndex("E");
                var colCorrectionForm = HTKKFile.ColumnLettersToIndex("AA");
                KeyValuePair<string, string[]> k = new KeyValuePair<string, string[]>();
                
                for (int idxTable = 0; idxTable < lstTables.Count; idxTable++)
                {
                    // Template row indexes are 1-based, so beginRowIdx + idxRow - 1 is the 0-based
                    // sheet row of data row idxRow. Example: a start of 20 and idxRow 2 address
                    // sheet row 21.
                    int beginRowIdx = lstTables[idxTable].Location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> lstRows = lstTables[idxTable].RowsValues;
                    for (int idxRow = 0; idxRow < lstRows.Count; idxRow++)
                    {
                        String valueCol2Ma = sView.Cells[beginRowIdx + idxRow - 1, colNameColMa - 1].Text.Trim();
                        // With an empty catalog or no match, FirstOrDefault returns a default pair
                        // whose Value is null, and the null test below then sends the row to the
                        // locked branch.
                        k = dicDMKhoangSanChiTiet.FirstOrDefault(x => (x.Value.Length > 1) && x.Value[1].ToString() == valueCol2Ma);
                        // AA stays editable only when field 5 is "1" or the ma is 1101.
                        // GetDMKhoangSanNew always stores "0" in field 5, so with that catalog
                        // only ma 1101 unlocks AA. The Length > 5 test covers entries from
                        // GetDMKhoangSan, whose field count comes from the XML.
                        if(k.Value != null && k.Value.Length > 5 && ( k.Value[5] == "1" || k.Value[1] == "1101"))
                        {
                            sView.Cells[beginRowIdx + idxRow - 1, colCorrectionForm - 1].Locked = false;
                            HTKKFile.RemoveValidate(sView, beginRowIdx + idxRow - 1, colCorrectionForm - 1, false);
                        }
                        else
                        {
                            sView.Cells[beginRowIdx + idxRow - 1, colCorrectionForm - 1].Locked = true;
                            HTKKFile.RemoveValidateBackGround(sView, beginRowIdx + idxRow - 1, colCorrectionForm - 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under the method name and then rethrown, so the caller still
                // sees the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        /// <summary>
        /// Touches only the 'stt' header cell of the first appendix table and writes "1" into it
        /// when its text is blank. A null SheetInfos[1], or a header without an 'stt' cell, throws
        /// here; the exception is logged and rethrown.
        /// </summary>
        public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // Khởi tạo variables
            try
            {
                var colTCHInfoCom = HTKKFile.ColumnLettersToIndex("C");
                var colTCHInfoName = HTKKFile.ColumnLettersToIndex("J");
                var colCT10 = HTKKFile.ColumnLettersToIndex("G");
                var colCT9115 = HTKKFile.ColumnLettersToIndex("Q");
                var colCT11T2 = HTKKFile.ColumnLettersToIndex("V");
                var colM = HTKKFile.ColumnLettersToIndex("AP");

                var colCT10MaTaiNguyen = HTKKFile.ColumnLettersToIndex("S");
                var colCT10MaDonVi = HTKKFile.ColumnLettersToIndex("X");
                var colCT10MaKhoiLuong = HTKKFile.ColumnLettersToIndex("Z");
                var colCT10MaThanhTien = HTKKFile.ColumnLettersToIndex("AB");
                var colCT10MaBoiThuongChenhLech = HTKKFile.ColumnLettersToIndex("AA");
                var colCT10MaThuTuongDanh = HTKKFile.ColumnLettersToIndex("AC");
                var colCT10MaThuBoSungKhac = HTKKFile.ColumnLettersToIndex("AE");
                var colCT10MaThuDieuChinhPhatSinhNo = HTKKFile.ColumnLettersToIndex("AF");
                var colCT10MaThGtgt = HTKKFile.ColumnLettersToIndex("AG");

                HTKKCMCTableInfo tb_Ct1 = ToKhaiInfo.SheetInfos[1].Tables[0];
                // FirstOrDefault returns null when no static cell has the path 'stt', and the
                // following line then throws on that null.
                HTKKCMCCellInfo cellSTTCT1 = tb_Ct1.Header.StaticCells.FirstOrDefault(x => x.Path == "stt");

                string valueSTT = sView.Cells[cellSTTCT1.CellTemplate.RowIndex - 1, cellSTTCT1.CellTemplate.ColIndex - 1].Text.Trim();

                if (string.IsNullOrEmpty(valueSTT))
                    sView.Cells[cellSTTCT1.CellTemplate.RowIndex - 1, cellSTTCT1.CellTemplate.ColIndex - 1].Text = "1";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        public void AutoBindData_3(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
        #endregion
        #region CellChange

        /// <summary>
        /// Handles an edit on sheet 0. Choosing a resource in G fills the row from the catalog
        /// entry that matches the chosen ten. AD and V are then kept mutually exclusive, and both
        /// sheet totals are recomputed.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                var lstTables = ToKhaiInfo.SheetInfos[0].Tables;

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                var colValueNudeAmFmInfo = HTKKFile.ColumnLettersToIndex("C");
                var colK = HTKKFile.ColumnLettersToIndex("AM");
                var colNameColMa = HTKKFile.ColumnLettersToIndex("G");
                var colNameColName = HTKKFile.ColumnLettersToIndex("E");
                var colCT10 = HTKKFile.ColumnLettersToIndex("P");
                var colCT11 = HTKKFile.ColumnLettersToIndex("S");
                var colCT11T2 = HTKKFile.ColumnLettersToIndex("V");
                var colCT12 = HTKKFile.ColumnLettersToIndex("AA");
                var col9115 = HTKKFile.ColumnLettersToIndex("AD");
                var colM = HTKKFile.ColumnLettersToIndex("AN");
                var colN = HTKKFile.ColumnLettersToIndex("AO");
                var col11ThucTe = HTKKFile.ColumnLettersToIndex("AL");

                var colCT10MaBoiThuongChenhLech = HTKKFile.ColumnLettersToIndex("AR");
                
                int indexOftb = -1;
                //Message1
                string mess1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26"));
                // AM marks rows with the IS_MO text "mo". An edit on such a row is ignored
                // completely: nothing is refilled or cleared, and the totals are not recomputed.
                string valueKlThuocToKhaiMoKs = sView.Cells[(int)iRow - 1, colK - 1].Text.Trim();
                if (valueKlThuocToKhaiMoKs == IS_MO)
                    return;
                if (valueKlThuocToKhaiMoKs == IS_MO)
                    indexOftb = GeneralFunctions.DetectIndexOfTable(sheetInfo, (int)iRow + 1);
                else
                    indexOftb = GeneralFunctions.DetectIndexOfTable(sheetInfo, (int)iRow);
                // Both values are read before any cell is changed, so the exclusivity rules
                // further down test what the user typed, not what this method writes. Example:
                // typing 200 in AD makes valueCT5Doanh 200 even though AA and V get zeroed later.
                double valueCT5Doanh = ConvertHelpers.ConvertToDouble(sView.Cells[(int)iRow - 1, col9115 - 1].Value);
                double valueCT10GtriHang = ConvertHelpers.ConvertToDouble(sView.Cells[(int)iRow - 1, colCT11T2 - 1].Value);

                string valueCol2 = sView.Cells[(int)iRow - 1, colNameColMa - 1].Text.Trim();
                KeyValuePair<string, string[]> k = new KeyValuePair<string, string[]>();

                // The G cell has to be a ComboBoxCellType. Any other cell type makes the cast
                // throw, and the exception is logged and rethrown.
                FarPoint.Win.Spread.CellType.ICellType cellType = sView.Cells[(int)iRow - 1, colNameColMa - 1].CellType;
                string[] cbItems = ((FarPoint.Win.Spread.CellType.ComboBoxCellType)cellType).Items; //ds Text hien thi
                string[] cbItemsData = ((FarPoint.Win.Spread.CellType.ComboBoxCellType)cellType).ItemData; // giá trị

                // Maps each item data value to its display text. When a data value repeats, the
                // text of its first occurrence is kept.
                Dictionary<string, string> cbItemsList = new Dictionary<string, string>();
                for (int i = 0; i < cbItemsData.Length; i++)
                {
                    if (!cbItemsList.ContainsKey(cbItemsData[i]))
                    {
                        cbItemsList.Add(cbItemsData[i], cbItems[i]);
                    }
                }
                // G holds the ten, so entries are matched on field 2, trimmed. When several
                // entries share a ten, the first one in enumeration order wins, and its field 0
                // key decides the price and the composite key written below.
                k = dicDMKhoangSanChiTiet.FirstOrDefault(x => (x.Value.Length > 1) && x.Value[2].ToString().Trim() == valueCol2);

                // On a match, E receives ma and AN receives field 7, or an empty string for
                // entries with 7 or fewer fields. This refill runs on every handled edit of the
                // row, not only when G changes.
                if (!string.IsNullOrEmpty(k.Key) && k.Value.Length > 1)
                {
                    sView.Cells[(int)iRow - 1, colNameColName - 1].Text = k.Value[1];
                    sView.Cells[(int)iRow - 1, colM - 1].Text = k.Value.Length > 7 ? k.Value[7] : "";
                }
                // Changing G first resets P, V, AA and AO. A new choice therefore never keeps the
                // previous entry's values, and a choice rejected below leaves these cells cleared.
                if (iCol == colNameColMa)
                {
                    sView.Cells[(int)iRow - 1, colCT10 - 1].Text = "";
                    sView.Cells[(int)iRow - 1, colCT11T2 - 1].Value = 0;
                    sView.Cells[(int)iRow - 1, colCT12 - 1].Value = 0;
                    sView.Cells[(int)iRow - 1, colN - 1].Value = 0;
                }

                // Nếu là cột Mã tài nguyên => Tự động re-load các ô phụ thuộc
                if (iCol == colNameColMa && k.Key != null && k.Value.Length > 3)
                {
                    // A thuesuat that converts to 0 marks G pink with the E_26 message. The method
                    // then returns before SetLaiDongCon and TinhTong48 run, so the totals keep
                    // their old values.
                    if (ConvertHelpers.ConvertToInt(k.Value[4], 0) == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, colNameColMa - 1, mess1, 0);
                        return;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, (int)iRow - 1, colNameColMa - 1, false);
                        // P gets dvt and V gets the cqtgia price that getDonGia returns for the
                        // composite key. thuesuat goes into both AA and AO, and AO keeps that copy
                        // so AA can be restored after the AD rule below zeroes it.
                        sView.Cells[(int)iRow - 1, colCT10 - 1].Text = k.Value[3].ToString();
                        double donGia = getDonGia(k.Key);
                        sView.Cells[(int)iRow - 1, colCT11T2 - 1].Value = donGia;
                        sView.Cells[(int)iRow - 1, colCT12 - 1].Text = k.Value[4];
                        sView.Cells[(int)iRow - 1, colN - 1].Text = k.Value[4];
                        // Same unlock rule as in AutoBindData_0. AA stays editable only for field
                        // 5 "1" or ma 1101, so with GetDMKhoangSanNew's catalog only ma 1101
                        // leaves it open.
                        if (k.Value[5] == "1" || k.Value[1] == "1101")
                            sView.Cells[(int)iRow - 1, colCT12 - 1].Locked = false;
                        else
                            sView.Cells[(int)iRow - 1, colCT12 - 1].Locked = true;
                        // AL receives the composite key (field 0). Validate_0 later reads AL to
                        // find the catalog item for its price range check.
                        sView.Cells[(int)iRow - 1, col11ThucTe - 1].Text = k.Value[0];
                    }
                }

                GeneralFunctions.SetLaiDongCon(sView, ToKhaiInfo.SheetInfos[0], 0, (int)iRow, colNameColMa, colCT10MaBoiThuongChenhLech, 0);

                double colCt9 = Convert.ToDouble(sView.Cells[(int)iRow - 1, col9115 - 1].Value);
                double colCt12 = Convert.ToDouble(sView.Cells[(int)iRow - 1, colCT11T2 - 1].Value);


                // AD and V exclude each other. Example: choosing an entry with thuesuat 10 and
                // price 50000 gives V=50000, AA=10 and AO=10. Typing 200 in AD then zeroes AA and
                // V. Typing 60000 in V afterwards zeroes AD and copies AO back, so AA is 10 again.
                if (iCol == col9115 && valueCT5Doanh > 0)
                {
                    sView.Cells[(int)iRow - 1, colCT12 - 1].Value = 0;
                    sView.Cells[(int)iRow - 1, colCT11T2 - 1].Value = 0;
                }
                if (iCol == colCT11T2 && valueCT10GtriHang > 0)
                {
                    sView.Cells[(int)iRow - 1, col9115 - 1].Value = 0;
                }
                // AO is left alone by the AD and V rules, so it still holds the thuesuat written
                // when G was chosen or when the data was imported.
                var ct13 = sView.Cells[(int)iRow - 1, colN - 1].Value;
                if (iCol == colCT11T2 && valueCT10GtriHang > 0)
                {
                    sView.Cells[(int)iRow - 1, colCT12 - 1].Value = ct13;
                }
                // Totals are recomputed on every handled edit of sheet 0, except the early returns
                // for "mo" rows and for a zero thuesuat.
                TinhTong48(sView, ToKhaiInfo);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        /// <summary>
        /// Handles an edit on the appendix sheet. It refreshes the dependent column pairs, keeps
        /// the AF and AG totals of the edited table current, and for a change in F applies the
        /// location rules of row type 01 or 02.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                // Message texts live in column E of the last sheet and are addressed by 0-based
                // row. Row 28 holds the text shown when more than one row counted in AL_30 is
                // flagged.
                String note = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[28, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                int indexOftb = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                // A change of F refreshes both pairs. A change in Q refreshes only the Q/AM pair,
                // and a change in AE or AF refreshes only the AE/AN pair.
                if(iCol == colLoai_PL || iCol == col06Header_PL)
                {
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, -1, -1, col06Header_PL, col06DongCon_PL, 0);
                }
                if (iCol == colLoai_PL || iCol == col10Header_PL || iCol == colCt11_PL)
                {
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, -1, -1, col10Header_PL, col10DongCon_PL, 0);
                }

                //su kien ct10 change
                if (indexOftb >= 0 && (iCol == colCt10_PL || iCol == colCt11_PL))
                {
                    int dataLocationTemplateRowStart = sInfo.Tables[indexOftb].Header.StaticCells[0].CellTemplate.RowIndex;
                    HTKKCMCTableInfo ds001 = ToKhaiInfo.SheetInfos[1].Tables[indexOftb];
                    int beginRowIdx = ds001.Location.DataLocationTemplateRowStart;

                    double sumCT10 = GeneralFunctions.CalculateColSumTable(sView, ds001, colCt11_PL);
                    sView.Cells[beginRowIdx - 2, colCt11_PL - 1].Value = sumCT10;

                    double sumCT12 = GeneralFunctions.CalculateColSumTable(sView, ds001, colCt12_PL);
                    sView.Cells[beginRowIdx - 2, colCt12_PL - 1].Value = sumCT12;
                }

                SObject colMaLoaiValue = sView.Cells[(int)iRow - 1, colMaLoai_PL - 1].Value;
                // Convert.ToInt32 turns an empty (null) cell into 0 but throws on text that is not
                // a number; that exception is logged and rethrown.
                int CountNoiCoVanPhongDh = System.Convert.ToInt32(sView.Cells[cellCountNoiCoVanPhongDh_PL[1], cellCountNoiCoVanPhongDh_PL[0]].Value);//cellCountNoiCoVanPhongDh_PL
                int CountNoiCoLongHoThuyDien = System.Convert.ToInt32(sView.Cells[cellCountNoiCoLongHoThuyDien_PL[1], cellCountNoiCoLongHoThuyDien_PL[0]].Value);//cellCountNoiCoLongHoThuyDien_PL

                // Only an edit of F triggers the type handling. The AL value of the same row picks
                // the branch, and any AL value other than 01 or 02 does nothing here.
                if (iCol == colLoai_PL)
                {
                    #region FileChanged

                    if (colMaLoaiValue != null && colMaLoaiValue.ToString().Trim() == "01")
                    {
                        // More than one row counted in AL_30 marks F pink with the note text. The
                        // tax office cells of the row are still refreshed afterwards.
                        if (CountNoiCoVanPhongDh > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, colLoai_PL - 1, note, 0);
                        }
                        GeneralFunctions.ThayDoiTinhTheoCQTDangBangDiaBan(sView, sInfo, PeriodInfo, -1, col8_PL, col8Ma_PL, col7_PL, col7Ma_PL, -1, -1, (int)iRow, false);
                        GeneralFunctions.ThayDoiCQTTheoCQTOKyTinhThueDangBang(sView, sInfo, PeriodInfo, -1, col9Cuc_PL, col9MaCuc_PL, col9QuanLy_PL, col9MaQuanLy_PL, (int)iRow, false);
                        // For maCQTCapCuc 82500, the S column of this row gets the same
                        // LockUnLockCol(false, true) call that type 02 applies below.
                        if (PeriodInfo.maCQTCapCuc == "82500")
                            GeneralFunctions.LockUnLockCol(sView, (int)iRow, col8_PL, false, true);
                    }

                    // Type 02 does not refresh the location and tax office cells. Instead it
                    // applies LockUnLockCol(false, true) to all eight of those columns for the
                    // row.
                    if (colMaLoaiValue != null && colMaLoaiValue.ToString().Trim() == "02")
                    {
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col8_PL, false, true);
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col8Ma_PL, false, true);
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col7_PL, false, true);
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col7Ma_PL, false, true);

                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col9Cuc_PL, false, true);
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col9MaCuc_PL, false, true);
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col9QuanLy_PL, false, true);
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col9MaQuanLy_PL, false, true);
                    }


                    #endregion
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region CellClick

        /// <summary>
        /// Only records the clicked row of sheet 0. Any exception is logged and swallowed, so a
        /// click never raises an error to the caller.
        /// </summary>
        public void CellClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

                rowLastClickSheet0 = iRow;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// Same as CellClick_0 for the appendix sheet: it stores the row, and exceptions are logged
        /// but not rethrown.
        /// </summary>
        public void CellClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                rowLastClickSheet1 = iRow;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }
        #endregion

        #region Validate
        /// <summary>
        /// Runs the two sheet validations in order and returns true regardless of what they find;
        /// the results appear only as cell and tab colors. levelWarning is read for keys 0 and 1
        /// but never written back, and an exception rethrown by Validate_0 means Validate_1 does
        /// not run.
        /// </summary>
        public Boolean isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
           HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            //Check chỉ tiêu phụ
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            return true;
        }


        /// <summary>
        /// Rechecks every data row of sheet 0 and the table headers. It marks errors pink and
        /// warnings yellow, then colors tab 0 by the highest level reached.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
           HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // The level starts from levelWarning[0]; TryGetValue leaves 0 when that key is absent.
            // Levels only rise: 2 means error and 1 means warning, and a warning never lowers an
            // earlier error.
            int levelWarnV = 0;
            levelWarning.TryGetValue(0, out levelWarnV);
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                var colValueNudeAmFmInfo = HTKKFile.ColumnLettersToIndex("C");
                var colPhanLoai = HTKKFile.ColumnLettersToIndex("F");
                var colNameColMa = HTKKFile.ColumnLettersToIndex("G");
                var colNameColName = HTKKFile.ColumnLettersToIndex("E");
                var colThuTraLai = HTKKFile.ColumnLettersToIndex("AL");
                var colCT10 = HTKKFile.ColumnLettersToIndex("P");
                var colCT11 = HTKKFile.ColumnLettersToIndex("S");
                var colCT11T2 = HTKKFile.ColumnLettersToIndex("V");
                var colCT12 = HTKKFile.ColumnLettersToIndex("AA");
                var colCT13 = HTKKFile.ColumnLettersToIndex("AD");
                var colM = HTKKFile.ColumnLettersToIndex("AP");
                var colN = HTKKFile.ColumnLettersToIndex("AO");

                // Message texts come from column E of the last sheet, at 0-based rows 18, 32, 33,
                // 34 and 25.
                String mess1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[18, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                String mess2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                String mess3 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[33, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                String mess4 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[34, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                String mes25 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                HTKKCMCTTinChungInfo TTinChungGetNew = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // A true result from CheckTinhTheoCQTDbhc raises the level to error before any row
                // is examined.
                if (GeneralFunctions.CheckTinhTheoCQTDbhc(
                    TTinChungGetNew,
                    sView,
                    PeriodInfo,
                    ToKhaiInfo.SheetInfos[0],
                    cell09c[1] + 1,
                    cell09a[1] + 1))
                    levelWarnV = 2;

                Dictionary<int, int> dicTablesQtyRow = new Dictionary<int, int>();
                List<HTKKCMCTableInfo> lstTables = ToKhaiInfo.SheetInfos[0].Tables;
                for (int idxTable = 0; idxTable < lstTables.Count; idxTable++)
                {
                    int beginRowIdx = lstTables[idxTable].Location.DataLocationTemplateRowStart;

                    bool isExistData = false;
                    List<HTKKCMCRowValue> lstRow = lstTables[idxTable].RowsValues;
                    for (int idxRow = 0; idxRow < lstRow.Count; idxRow++)
                    {
                        // Earlier marks on G, S, V and AD of this row are removed before the row
                        // is rechecked, so marks from an earlier run do not linger. The G cell of
                        // the row above the data is cleared again on each iteration.
                        HTKKFile.RemoveValidate(sView, beginRowIdx + idxRow - 1, colNameColMa - 1, false);
                        HTKKFile.RemoveValidate(sView, beginRowIdx + idxRow - 1, colCT11 - 1, false);
                        HTKKFile.RemoveValidate(sView, beginRowIdx + idxRow - 1, colCT11T2 - 1, false);
                        HTKKFile.RemoveValidate(sView, beginRowIdx + idxRow - 1, colCT13 - 1, false);
                        HTKKFile.RemoveValidate(sView, beginRowIdx - 2, colNameColMa - 1, false);

                        var valueCol2 = sView.Cells[beginRowIdx + idxRow - 1, colNameColMa - 1].Text.Trim();
                        var valueCol3 = sView.Cells[beginRowIdx + idxRow - 1, colCT10 - 1].Text.Trim();
                        var valueCol4 = Convert.ToDouble(sView.Cells[beginRowIdx + idxRow - 1, colCT11 - 1].Value);
                        var valueCol5 = Convert.ToDouble(sView.Cells[beginRowIdx + idxRow - 1, colCT11T2 - 1].Value);
                        var valueCol7 = Convert.ToDouble(sView.Cells[beginRowIdx + idxRow - 1, colCT12 - 1].Value);
                        var valueCol7_1 = Convert.ToDouble(sView.Cells[beginRowIdx + idxRow - 1, colCT13 - 1].Value);
                        var vc = sView.Cells[beginRowIdx + idxRow - 1, colM - 1].Text.Trim(); //ma thue suat
                        var valueColK = sView.Cells[beginRowIdx + idxRow - 1, colN - 1].Value;

                        // isExistData becomes true once any row of a 01_TAIN_1 table has G or P
                        // filled, or a non-zero S, V, AA or AD. It drives the header check after
                        // the row loop.
                        if (!isExistData && lstTables[idxTable].TableName == "01_TAIN_1")
                        {
                            if (!string.IsNullOrEmpty(valueCol2) || !string.IsNullOrEmpty(valueCol3) || valueCol4 != 0 || valueCol5 != 0 || valueCol7 != 0 || valueCol7_1 != 0)
                            {
                                isExistData = true;
                            }

                        }
                        // AM_11 holds 1 when the appendix sheet exists, as set by
                        // AutoBindData_0. If it is 1 while AM_12 is 0, every row's code cell is
                        // marked as an error.
                        int valuePhuLuc = Convert.ToInt32(sView.Cells[cellCoPhuLuc[1], cellCoPhuLuc[0]].Value);
                        int valueMauV5 = Convert.ToInt32(sView.Cells[cellCoMaV5[1], cellCoMaV5[0]].Value);
                        // G empty while S, V or AD is positive is an error on G. Zero or negative
                        // amounts do not trigger this rule.
                        if (string.IsNullOrEmpty(valueCol2) && (valueCol4 > 0 || valueCol5 > 0 || valueCol7_1 > 0 ))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, beginRowIdx + idxRow - 1, colNameColMa - 1, mess1, 0);
                            levelWarnV = 2;
                        }
                        if (valuePhuLuc == 1 && valueMauV5 == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, beginRowIdx + idxRow - 1, colNameColMa - 1, mess2, 0);
                            levelWarnV = 2;
                        }
                        // AO holds the thuesuat copied in by CellChange_0 or FinishImportXML. A
                        // chosen entry whose AO is empty or 0 is an error.
                        if (!string.IsNullOrEmpty(valueCol2) && (valueColK == null || (valueColK != null && Convert.ToDouble(valueColK) == 0)))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, beginRowIdx + idxRow - 1, colNameColMa - 1, mes25, 0);
                            levelWarnV = 2;
                        }

                        // Duplicate rule: rows of the same table whose AP, G, V and AD all match
                        // count as duplicates, and each is marked on G, V and AD. V and AD are
                        // compared as the text of their double values. Rows that differ only in S
                        // still count as duplicates.
                        if (!string.IsNullOrEmpty(valueCol2))
                        {
                            List<int> lstCols = new List<int>();
                            lstCols.Add(colM);
                            lstCols.Add(colNameColMa);
                            lstCols.Add(colCT11T2);
                            lstCols.Add(colCT13);
                            List<string> lstColValues = new List<string>();
                            lstColValues.Add(vc);
                            lstColValues.Add(valueCol2);
                            lstColValues.Add(valueCol5.ToString());
                            lstColValues.Add(valueCol7_1.ToString());
                            List<Int32> ls = GeneralFunctions.GetRowIndexInSViewByCompares(sView, lstTables[idxTable], lstCols, lstColValues);
                            if (ls.Count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, beginRowIdx + idxRow - 1, colNameColMa - 1, mess3, 0);
                                HTKKFile.SetNodeBackGroundPink(sView, beginRowIdx + idxRow - 1, colCT11T2 - 1, mess3, 0);
                                HTKKFile.SetNodeBackGroundPink(sView, beginRowIdx + idxRow - 1, colCT13 - 1, mess3, 0);
                                levelWarnV = 2;
                            }

                        }
                        // S equal to 0 with an entry chosen is only a warning; level 1 is set only
                        // if no error has been recorded.
                        if (valueCol4 == 0 && !string.IsNullOrEmpty(valueCol2))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sView, beginRowIdx + idxRow - 1, colCT11 - 1, mess1);
                            if (levelWarnV != 2)
                                levelWarnV = 1;
                        }
                        var valueCol2ID = sView.Cells[beginRowIdx + idxRow - 1, colThuTraLai - 1].Text.Trim();
                        // The price range check needs four things: AL holds a key, the catalog
                        // from GetDMKhoangSanNew is loaded, AD is 0 and V is not 0. The item used
                        // is the first in _dmKSData whose composite id contains the AL text.
                        if (!HTKKFormater.isNullString(valueCol2ID) && _dmKSData != null && _dmKSData.Count > 0 && ConvertHelpers.ToNumber(valueCol7_1, ".") == new decimal(0) && ConvertHelpers.ToNumber(valueCol5, ".") != new decimal(0))
                        {
                            bool active = true;

                            HTKKDanhmuc.CatalogItem resul = _dmKSData.Find(x => x.id.Contains(valueCol2ID));
                            if(resul != null)
                            {
                                // Both limits must be present. V below giatoithieu minus 20% is an
                                // error, and V above giatoida is a warning. Example: with
                                // giatoithieu 100000 and giatoida 150000, V 79999 is pink, values
                                // from 80000 to 150000 pass, and 150001 is yellow.
                                if (active && !string.IsNullOrEmpty(resul.giatoithieu) && !string.IsNullOrEmpty(resul.giatoida))
                                {
                                    if (ConvertHelpers.ToNumber(valueCol5, ".") < (ConvertHelpers.ToNumber(resul.giatoithieu, ".") - ConvertHelpers.ToNumber(resul.giatoithieu, ".")*20/100))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, beginRowIdx + idxRow - 1, colCT11T2 - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")), 0);
                                        levelWarnV = 2;
                                    }
                                    if (ConvertHelpers.ToNumber(valueCol5, ".") > ConvertHelpers.ToNumber(resul.giatoida, "."))
                                    {
                                        HTKKFile.SetNodeBackGroundYellow(sView, beginRowIdx + idxRow - 1, colCT11T2 - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36")));
                                        if (levelWarnV != 2)
                                            levelWarnV = 1;
                                    }
                                }
                            }
                        }

                        
                    }
                    // After all rows of a 01_TAIN_1 table are checked: if any row has data but the
                    // G cell just above the data rows is empty, that cell is marked with mess1.
                    if (lstTables[idxTable].TableName == "01_TAIN_1")
                    {
                        String mes1Ori = sView.Cells[beginRowIdx - 2, colNameColMa - 1].Text.Trim();
                        if (string.IsNullOrEmpty(mes1Ori) && isExistData)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, beginRowIdx - 2, colNameColMa - 1, mess1, 0);
                            levelWarnV = 2;
                        }
                    }

                }

                // The G values on the headers of all 01_TAIN_1 tables must be distinct, and the
                // second and later occurrences are marked with mess4. An empty value counts as a
                // value too, so two tables with blank headers flag the second one.
                List<HTKKCMCTableInfo> lstTablesSub = lstTables.Where(x => x.TableName == "01_TAIN_1").ToList();
                List<String> lstValueCol2Main = new List<string>();
                foreach (HTKKCMCTableInfo tableInfo in lstTablesSub)
                {
                    int beginRowIdx = tableInfo.Header.StaticCells[0].CellTemplate.RowIndex;
                    String valueCol2 = sView.Cells[beginRowIdx - 1, colNameColMa - 1].Text.Trim();
                    if (!lstValueCol2Main.Contains(valueCol2))
                        lstValueCol2Main.Add(valueCol2);
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, beginRowIdx - 1, colNameColMa - 1, mess4, 0);
                        levelWarnV = 2;
                    }
                }

                //set màu
                if (levelWarnV == 2) //err
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelWarnV == 1) //warn
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else //success
                    sView.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Rechecks the appendix sheet. It clears old marks, checks each table header and its row
        /// types, and then checks the required cells of every row before coloring tab 1.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
           HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {

            int levelWarnV = 0;
            levelWarning.TryGetValue(1, out levelWarnV);
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                // Without an appendix the method returns inside the try, before the coloring step,
                // so the color of tab 1 is left unchanged. Sheets[1] is read above this check.
                if (ToKhaiInfo.SheetInfos[1] == null) return;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                String mess1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[18, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                String mess2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[12, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim(); //(*) Mã số thuế không hợp lệ!
                String mess3 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[27, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                String mess4 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[31, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                String mess5 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[30, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                String mess6 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                var colPhanLoai_PL = HTKKFile.ColumnLettersToIndex("F");//colPhanLoai_PL
                var colM = HTKKFile.ColumnLettersToIndex("AL");
                var colGTGTDacBiet = HTKKFile.ColumnLettersToIndex("C");//colGTGTDacBiet
                var colMaV11 = HTKKFile.ColumnLettersToIndex("G");//colMaV11
                var colMSthue = HTKKFile.ColumnLettersToIndex("Q");
                var colMSHangHoa = HTKKFile.ColumnLettersToIndex("V");
                var colGTGT10Ma = HTKKFile.ColumnLettersToIndex("AP");

                // These locals shadow class fields of the same names. Here col7_PL is S and
                // col8_PL is X, while the fields are V and S. colM is AL, the same column as the
                // colMaLoai_PL field used further down.
                var col7_PL = HTKKFile.ColumnLettersToIndex("S");
                var col8_PL = HTKKFile.ColumnLettersToIndex("X");
                var col9Cuc_PL = HTKKFile.ColumnLettersToIndex("Z");
                var col9MaCuc_PL = HTKKFile.ColumnLettersToIndex("AB");
                var col9QuanLy_PL = HTKKFile.ColumnLettersToIndex("AA");
                var col9MaQuanLy_PL = HTKKFile.ColumnLettersToIndex("AC");
                var col10_PL = HTKKFile.ColumnLettersToIndex("AE");
                var col11a_PL = HTKKFile.ColumnLettersToIndex("AF");
                var col11b_PL = HTKKFile.ColumnLettersToIndex("AG");

                // The first pass clears earlier marks on every row cell of every table and on the
                // header row taken from StaticCells[1], so the second pass starts from clean
                // cells.
                foreach (HTKKCMCTableInfo tb in ToKhaiInfo.SheetInfos[1].Tables)
                {
                    HTKKCMCTableInfo dsInfo = tb;
                    int beginRowIdx = dsInfo.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < dsInfo.RowsValues.Count; i++)
                    {
                        foreach (HTKKCMCTableCellInfo cell in dsInfo.RowsInfo.Cells)
                        {
                            HTKKFile.RemoveValidate(sView, beginRowIdx + i - 1, cell.CellTemplate.ColIndex - 1, true);
                        }
                    }

                    int beginRowIdxHeader = dsInfo.Header.StaticCells[1].CellTemplate.RowIndex;
                    foreach (HTKKCMCCellInfo cell in dsInfo.Header.StaticCells)
                    {
                        HTKKFile.RemoveValidate(sView, beginRowIdxHeader - 1, cell.CellTemplate.ColIndex - 1, true);
                    }
                }
                //
                foreach (HTKKCMCTableInfo tb in ToKhaiInfo.SheetInfos[1].Tables)
                {
                    HTKKCMCTableInfo dsInfo = tb;
                    int beginRowIdx = dsInfo.Header.StaticCells[0].CellTemplate.RowIndex;
                    // Q on the header row must hold a value that ValidateBase accepts. A
                    // 5-character value must pass CheckMaSoThue5So and then also CheckMaSoThue,
                    // because the last branch is reached whenever the earlier conditions are
                    // false.
                    Object svl2 = sView.Cells[beginRowIdx - 1, colMSthue - 1].Value;
                    if (svl2 == null || string.IsNullOrEmpty(svl2.ToString().Trim()))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, beginRowIdx - 1, colMSthue - 1, mess1, 0);
                        levelWarnV = 2;
                    }
                    else if (svl2 != null && !string.IsNullOrEmpty(svl2.ToString().Trim()) && svl2.ToString().Trim().Length == 5 && !ValidateBase.CheckMaSoThue5So(svl2.ToString().Trim()))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, beginRowIdx - 1, colMSthue - 1, mess2, 0);
                        levelWarnV = 2;
                    }
                    else if (svl2 != null && !string.IsNullOrEmpty(svl2.ToString().Trim()) && !ValidateBase.CheckMaSoThue(svl2.ToString().Trim()))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, beginRowIdx - 1, colMSthue - 1, mess2, 0);
                        levelWarnV = 2;
                    }
                    // AF on the header row must equal 100 exactly. The double comparison has no
                    // tolerance, so 99.99 or 100.01 fail, and an empty cell converts to 0 and
                    // fails too.
                    var l =Convert.ToDouble(sView.Cells[beginRowIdx - 1, col11a_PL - 1].Value);
                    if (l != 100)
                    {
                         HTKKFile.SetNodeBackGroundPink(sView, beginRowIdx - 1, col11a_PL - 1, mess5, 0);
                         levelWarnV = 2;
                    }

                    
                    // Each table needs at least two rows, with at least one row of AL 01 and one
                    // of AL 02. Otherwise G on the header row is marked with mess3.
                    if(dsInfo.RowsValues.Count < 2)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, beginRowIdx - 1, colMaV11 - 1, mess3, 0);
                        levelWarnV = 2;
                    }
                    else
                    {
                        List<Int32> valueLoaiRow1 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, dsInfo, colMaLoai_PL, "01");
                        List<Int32> valueLoaiRow2 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, dsInfo, colMaLoai_PL, "02");
                        if (valueLoaiRow1.Count < 1 || valueLoaiRow2.Count < 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, beginRowIdx - 1, colMaV11 - 1, mess3, 0);
                            levelWarnV = 2;
                        }
                    }

                    beginRowIdx = dsInfo.Location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> lstRowsValues = dsInfo.RowsValues;
                    for (int i = 0; i < lstRowsValues.Count; i++)
                    {
                        var valueCol1 = sView.Cells[beginRowIdx + i - 1, colPhanLoai_PL - 1].Text.Trim();
                        var valueCol2 = sView.Cells[beginRowIdx + i - 1, colMaLoai_PL - 1].Text.Trim();
                        var valueCol3 = sView.Cells[beginRowIdx + i - 1, colGTGTDacBiet - 1].Text.Trim();
                        var valueCol4 = sView.Cells[beginRowIdx + i - 1, colMaV11 - 1].Text.Trim();
                        var valueCol5 = sView.Cells[beginRowIdx + i - 1, colMSHangHoa - 1].Text.Trim();
                        var valueCol6 = sView.Cells[beginRowIdx + i - 1, col7_PL - 1].Text.Trim();
                        var valueCol7 = sView.Cells[beginRowIdx + i - 1, col8_PL - 1].Text.Trim();
                        var valueCol8 = sView.Cells[beginRowIdx + i - 1, col9Cuc_PL - 1].Text.Trim();
                        var valueCol9 = sView.Cells[beginRowIdx + i - 1, col9QuanLy_PL - 1].Text.Trim();
                        var valueCol10 = Convert.ToDouble(sView.Cells[beginRowIdx + i - 1, col10_PL - 1].Value);
                        var valueCol11 = Convert.ToDouble(sView.Cells[beginRowIdx + i - 1, col11a_PL - 1].Value);
                        // Per row, F and AL must both be filled, and G is always required. V, S, Z
                        // and AA are required only while their Locked flag is false, so cells
                        // locked elsewhere are exempt from this check.
                        if (string.IsNullOrEmpty(valueCol1) || string.IsNullOrEmpty(valueCol2))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, beginRowIdx + i - 1, colPhanLoai_PL - 1, mess1, 0);
                            levelWarnV = 2;
                        }

                        if (string.IsNullOrEmpty(valueCol4))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, beginRowIdx + i - 1, colMaV11 - 1, mess1, 0);
                            levelWarnV = 2;
                        }
                        if (string.IsNullOrEmpty(valueCol5) && !sView.Cells[beginRowIdx + i - 1, colMSHangHoa - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, beginRowIdx + i - 1, colMSHangHoa - 1, mess1, 0);
                            levelWarnV = 2;
                        }
                        if (string.IsNullOrEmpty(valueCol6) && !sView.Cells[beginRowIdx + i - 1, col7_PL - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, beginRowIdx + i - 1, col7_PL - 1, mess1, 0);
                            levelWarnV = 2;
                        }
                        if (string.IsNullOrEmpty(valueCol8) && !sView.Cells[beginRowIdx + i - 1, col9Cuc_PL - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, beginRowIdx + i - 1, col9Cuc_PL - 1, mess1, 0);
                            levelWarnV = 2;
                        }
                        if (string.IsNullOrEmpty(valueCol9) && !sView.Cells[beginRowIdx + i - 1, col9QuanLy_PL - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, beginRowIdx + i - 1, col9QuanLy_PL - 1, mess1, 0);
                            levelWarnV = 2;
                        }

                    }

                }

                //set màu
                if (levelWarnV == 2) //err
                    sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (levelWarnV == 1) //warn
                    sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else //success
                    sView.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        #endregion

        #region Special

        /// <summary>
        /// Returns the children of the mine entry named by maMo and tenMo, as a dictionary from
        /// each child's first field to its second field, read from DM_MO_KHOANG_SAN.xml.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSanTuMaMo(string maMo, string tenMo)
        {

            Dictionary<string, string> result = new Dictionary<string, string>();
            try
            {
                string pathFile = FOLDER_DM + @"\DM_MO_KHOANG_SAN.xml";
                // The list of Item nodes is loaded once and then reused. A missing file returns
                // null without caching anything, so a later call looks for the file again.
                if (nodeListDmMoKhoangSan == null)
                {
                    XmlDocument doc = new XmlDocument();
                    // A null XmlResolver keeps XmlDocument from resolving external resources such
                    // as DTDs while loading.
                    doc.XmlResolver = null;
                    if (!File.Exists(pathFile)) return null;
                    doc.Load(pathFile);
                    nodeListDmMoKhoangSan = doc.GetElementsByTagName("Item");
                }
                // The lookup key joins both arguments with "###". For example, maMo A1 and tenMo B
                // must match a Value of exactly A1###B. No match returns an empty dictionary, not
                // null.
                String valueMo = maMo + "###" + tenMo;

                var xmlNode = nodeListDmMoKhoangSan.Cast<XmlNode>().FirstOrDefault(n => n.Attributes["Value"].InnerText == valueMo);
                if (xmlNode == null) return result;
                // Each child's Value is split on "###" into a key and a text, and a repeated key
                // keeps its first text. A child without "###" throws on index 1, and the catch
                // then returns the entries gathered so far.
                foreach (XmlNode x in xmlNode.ChildNodes)
                {
                    String valueZ159 = x.Attributes["Value"].Value.Trim();
                    var valueZ159arr = System.Text.RegularExpressions.Regex.Split(valueZ159, "###");
                    var valueZ159Ma = valueZ159arr[0];
                    var valueZ159Ten = valueZ159arr[1];
                    if (!result.ContainsKey(valueZ159Ma))
                    {
                        result.Add(valueZ159Ma, valueZ159Ten);
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return result; 
            }
        }

        /// <summary>
        /// Reloads the file on every call. Only the first dm_mo_khoang_san element is searched,
        /// because the loop body returns on its first pass. The result is null for a missing file
        /// or no match, the trimmed ma attribute on success, and an empty string when there is no
        /// such element or an exception occurs.
        /// </summary>
        public string GetMaKhoangSan(string maMo, string tenKhoangSan)
        {

            try
            {
                string pathFile = FOLDER_DM + @"\DM_MO_KHOANG_SAN.xml";
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                if (!File.Exists(pathFile)) return null;
                doc.Load(pathFile);
                XmlNodeList nodeList = doc.GetElementsByTagName("dm_mo_khoang_san");
                foreach (XmlNode item in nodeList)
                {
                    var moNode = item.ChildNodes.Cast<XmlNode>().FirstOrDefault(n => n.Attributes["ma"].InnerText == maMo);
                    if (moNode == null) return null;
                    var khoangSanNode = moNode.ChildNodes.Cast<XmlNode>().FirstOrDefault(n => n.Attributes["ten"].InnerText == tenKhoangSan);
                    if (khoangSanNode == null) return null;
                    return khoangSanNode.Attributes["ma"].Value.Trim();
                }
                return "";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return "";
            }
        }

        /// <summary>
        /// Shares its cache with GetDMKhoangSanNew: once dicDMKhoangSanChiTietTem is non-empty,
        /// either method returns it without reading anything. This loader does not fill _dmKSData,
        /// so after it alone, getDonGia returns 0 and Validate_0 skips the price check.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSan(string pathFile)
        {
            try
            {
                if (dicDMKhoangSanChiTietTem.Count > 0) return dicDMKhoangSanChiTietTem;
                Dictionary<string, string[]> result = new Dictionary<string, string[]>();
                Dictionary<string, string> result1 = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(pathFile);
                XmlNodeList nodes = doc.GetElementsByTagName("Cell");
                foreach (XmlNode item in nodes)
                {
                    // Only records whose last ###-separated field is "1" are kept, keyed by field
                    // 1 with field 2 as the display text. Example: a###k1###t###u###5###1 stores
                    // key k1 with text t. A record with fewer than three fields, or a repeated
                    // field 1, throws; the catch returns null and leaves both dictionaries as they
                    // were.
                    String valueZ159 = item.Attributes["Value"].Value;
                    var valueZ159arr = System.Text.RegularExpressions.Regex.Split(valueZ159, "###");
                    var valueZ160 = valueZ159arr[1];
                    var valueZ161 = valueZ159arr[2];
                    if (valueZ159arr[valueZ159arr.Length - 1] == "1")
                    {
                        result1.Add(valueZ160, valueZ161);
                        result.Add(valueZ160, valueZ159arr);
                    }
                }
                dicDMKhoangSanChiTiet = result;
                dicDMKhoangSanChiTietTem = result1;
                return dicDMKhoangSanChiTietTem;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        private Dictionary<string, string> dicDMMo = new Dictionary<string, string>();
        /// <summary>
        /// Keyed like dicDMKhoangSanChiTietTem, but each value is the full field array of an entry.
        /// CellChange_0 and FinishImportXML search it by field 2, and AutoBindData_0 searches it by
        /// field 1.
        /// </summary>
        private Dictionary<string, string[]> dicDMKhoangSanChiTiet = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();
        /// <summary>
        /// Maps each key to its display text. A non-empty dictionary also serves as the
        /// already-loaded flag for both loaders, so an empty load is retried on the next call.
        /// </summary>
        private Dictionary<string, string> dicDMKhoangSanChiTietTem = new Dictionary<string, string>();
        /// <summary>
        /// A relative path, so it resolves against the process's current directory when the XML
        /// file is checked and loaded.
        /// </summary>
        String FOLDER_DM = @"..\InterfaceIni";
        long rowLastClickSheet0 = 0;
        long rowLastClickSheet1 = 0;
        XmlNodeList nodeListDmMoKhoangSan = null;
        /// <summary>
        /// Catalog items from GetDMKhoangSanNew, each with its id replaced by the composite key.
        /// getDonGia and Validate_0 search this list.
        /// </summary>
        private List<HTKKDanhmuc.CatalogItem> _dmKSData = new List<HTKKDanhmuc.CatalogItem>();
        String IS_MO = "mo";

        #endregion
        /// <summary>
        /// ArrayCellId results are indexed as [column, row] and used directly as 0-based Cells
        /// coordinates on sheet 0.
        /// </summary>
        int[] cellCoPhuLuc = GeneralFunctions.ArrayCellId("AM_11");
        int[] cellCoMaV5 = GeneralFunctions.ArrayCellId("AM_12");
        int[] cell09c = GeneralFunctions.ArrayCellId("M_14");
        int[] cell09cMa = GeneralFunctions.ArrayCellId("AK_14");
        int[] cell09b = GeneralFunctions.ArrayCellId("M_16");
        int[] cell09bMa = GeneralFunctions.ArrayCellId("AK_16");
        int[] cell09a = GeneralFunctions.ArrayCellId("M_18");
        int[] cell09aMa = GeneralFunctions.ArrayCellId("AK_18");
        /// <summary>
        /// Appendix column indexes are 1-based, like every ColumnLettersToIndex result in this
        /// file. AL holds the row type that the code compares against 01 and 02.
        /// </summary>
        int colMaLoai_PL = HTKKFile.ColumnLettersToIndex("AL");
        int colLoai_PL = HTKKFile.ColumnLettersToIndex("F");

        int[] cellCountNoiCoVanPhongDh_PL = GeneralFunctions.ArrayCellId("AL_30");
        int[] cellCountNoiCoLongHoThuyDien_PL = GeneralFunctions.ArrayCellId("AL_32");

        /// <summary>
        /// The letters do not follow the numbers in the names: col8_PL is S and col7_PL is V.
        /// Further down, col10Header_PL and colCt10_PL are both AE.
        /// </summary>
        int col8_PL = HTKKFile.ColumnLettersToIndex("S");
        int col8Ma_PL = HTKKFile.ColumnLettersToIndex("X");
        int col7_PL = HTKKFile.ColumnLettersToIndex("V");
        int col7Ma_PL = HTKKFile.ColumnLettersToIndex("AP");
        int col9Cuc_PL = HTKKFile.ColumnLettersToIndex("Z");
        int col9MaCuc_PL = HTKKFile.ColumnLettersToIndex("AB");
        int col9QuanLy_PL = HTKKFile.ColumnLettersToIndex("AA");
        int col9MaQuanLy_PL = HTKKFile.ColumnLettersToIndex("AC");

        /// <summary>
        /// CellChange_1 and FinishImportXML call SetLaiDongCon with the column pairs Q/AM and
        /// AE/AN.
        /// </summary>
        int col06Header_PL = HTKKFile.ColumnLettersToIndex("Q");
        int col10Header_PL = HTKKFile.ColumnLettersToIndex("AE");
        int col06DongCon_PL = HTKKFile.ColumnLettersToIndex("AM");
        int col10DongCon_PL = HTKKFile.ColumnLettersToIndex("AN");
        int colCt10_PL = HTKKFile.ColumnLettersToIndex("AE");
        int colCt11_PL = HTKKFile.ColumnLettersToIndex("AF");
        int colCt12_PL = HTKKFile.ColumnLettersToIndex("AG");

        int[] cellCt10Sum = GeneralFunctions.ArrayCellId("AE_48");
        int[] cellCt12Sum = GeneralFunctions.ArrayCellId("AG_48");

        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        private Common common = new Common();
        /// <summary>
        /// Collects pathDonGiaTinh entries across calls of GetDMKhoangSanNew and is never cleared.
        /// Find returns null for a path not yet present, so each path is added only once.
        /// </summary>
        private List<string> pathDonGiaTinh = new List<string>();
        /// <summary>
        /// Builds the catalog from new-format data files and old-format XML. It expands items by
        /// their per-item prices, picks one item for each shared ten, and stores every item under a
        /// composite key in the shared dictionaries and _dmKSData.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSanNew(List<HTKKDanhmuc.PathDm> pathDms, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                if (dicDMKhoangSanChiTietTem.Count > 0) return dicDMKhoangSanChiTietTem;
                // _dmKSData is reset only after the cache check. A cached return therefore keeps
                // the list from the earlier load, while the null returns below leave it empty.
                _dmKSData = new List<HTKKDanhmuc.CatalogItem>();
                HTKKDanhmuc.CatalogItem data;
                List<HTKKDanhmuc.CatalogItem> datas = new List<HTKKDanhmuc.CatalogItem>();
                Dictionary<string, string[]> result = new Dictionary<string, string[]>();
                Dictionary<string, string> result1 = new Dictionary<string, string>();
                var serializer = new HTKKSerializer.Serializer();

                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }

                foreach (HTKKDanhmuc.PathDm item in pathDms)
                {
                    if (item == null)
                        continue;
                    // New-format entries: their price file paths are collected, a config file and
                    // a data file are deserialized, and the config entry whose type equals the
                    // data's type decides which items are taken.
                    if (item.dmNew == true)
                    {
                        if (item.pathDonGiaTinh != null && item.pathDonGiaTinh.Count > 0)
                        {
                            foreach (var p in item.pathDonGiaTinh)
                            {
                                String allowUpdate = pathDonGiaTinh.Find(o => o.Equals(p));
                                if (HTKKFormater.isNullString(allowUpdate))
                                    pathDonGiaTinh.Add(p);
                            }
                        }

                        if (HTKKFormater.isNullString(item.pathDataDm) || HTKKFormater.isNullString(item.pathSaveInt))
                        {
                            continue;
                        }
                        // The config comes from pathSaveDataFile when that file exists, otherwise
                        // from pathSaveInt. A missing data file throws, and the catch returns
                        // null.
                        var path = item.pathSaveDataFile;
                        if(!File.Exists(path))
                            path = item.pathSaveInt;
                        var fileRead = System.IO.File.ReadAllText(path);
                        var obj = serializer.Deserialize<HTKKDanhmuc.dmconfig>(fileRead);
                        fileRead = System.IO.File.ReadAllText(item.pathDataDm);
                        var datai = serializer.Deserialize<HTKKDanhmuc.danhmuc>(fileRead);
                        if (datai != null && datai.items.Count > 0 && obj != null && obj.dmcfs.Count > 0)
                        {
                            var items = datai.items;
                            HTKKDanhmuc.CatalogConfigEntry cfg = null;
                            foreach (var t in obj.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(t.type) && t.type.Equals(datai.type))
                                {
                                    cfg = t;
                                    break;
                                }
                            }
                            // No matching config entry, or one without cells, ends the whole load
                            // with null, and nothing gathered so far is stored.
                            if (cfg == null || cfg.cells == null || cfg.cells.Count == 0)
                                return null;
                            for (int i = 0; i < items.Count; i++)
                            {
                                var d = items[i];
                                data = d;
                                // An empty active list takes every item. Otherwise the id must
                                // appear wrapped in tildes: with active ~12~15~, ids 12 and 15 are
                                // taken and id 1 is not, because ~1~ is not a substring.
                                if (HTKKFormater.isNullString(cfg.active))
                                {
                                    datas.Add(d);
                                }
                                else
                                {
                                    if (cfg.active.IndexOf("~" + d.id + "~") > -1)
                                    {
                                        datas.Add(d);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Old-format entries come from XML Cell elements. Only records whose last
                        // field is "1" are kept, with fields 0 to 4 becoming id, ma, ten, dvt and
                        // thuesuat. A record with fewer than five fields throws, and the catch
                        // returns null.
                        var path = item.pathSaveDataFileOld;
                        if (!File.Exists(path))
                            path = item.pathSaveIntOld;
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.Load(path);
                        XmlNodeList nodes = doc.GetElementsByTagName("Cell");
                        foreach (XmlNode n in nodes)
                        {
                            String valueZ159 = n.Attributes["Value"].Value;
                            var valueZ159arr = System.Text.RegularExpressions.Regex.Split(valueZ159, "###");

                            if (valueZ159arr[valueZ159arr.Length - 1] == "1")
                            {
                                data = new HTKKDanhmuc.CatalogItem();
                                data.id = valueZ159arr[0];
                                data.ma = valueZ159arr[1];
                                data.ten = valueZ159arr[2];
                                data.dvt = valueZ159arr[3];
                                data.thuesuat = valueZ159arr[4];
                                datas.Add(data);
                            }
                        }
                    }
                }

                

                if (datas != null && datas.Count > 0)
                {
                    // Each item whose id occurs in the list from getDmTaiNguyenForTinh is
                    // replaced, at its own position, by one copy per match, each carrying that
                    // match's cqtgia. Example: item 7 at index 3 with two matches gives copies at
                    // indexes 3 and 4 with the two prices.
                    var lstDmTaiNguyenForTinh = GeneralFunctions.getDmTaiNguyenForTinh(pathDonGiaTinh, PeriodInfo);
                    //Tinh
                    var datasNew = HTKKSerializer.Serializer.DeepCopy<List<HTKKDanhmuc.CatalogItem>>(datas);
                    if (lstDmTaiNguyenForTinh != null && lstDmTaiNguyenForTinh.Count > 0)
                    {
                        foreach (var iT in datas)
                        {
                            var lst = lstDmTaiNguyenForTinh.FindAll(obj => obj.id.Equals(iT.id));
                            if (lst != null && lst.Count > 0)
                            {
                                var rs = datasNew.Find(obj => obj.id == iT.id);
                                var indexOld = datasNew.FindIndex(obj => obj.id == iT.id);
                                if (rs != null)
                                {
                                    datasNew.Remove(rs);
                                }
                                for (int j = 0;j < lst.Count;j++)
                                {
                                    HTKKDanhmuc.CatalogItem iTest = HTKKSerializer.Serializer.DeepCopy<HTKKDanhmuc.CatalogItem>(iT);
                                    iTest.cqtgia = lst[j].cqtgia;

                                    datasNew.Insert(indexOld + j, iTest);
                                }

                            }

                        }
                        datas = HTKKSerializer.Serializer.DeepCopy<List<HTKKDanhmuc.CatalogItem>>(datasNew);
                    }
                    // This pass handles items that share a ten with others.
                    // getTaiNguyenForCombobox returns a copy or null; on null, only the group's
                    // first item by id is kept, unindented. Kept items with a numeric level get
                    // addSpace(level) prepended to their ten.
                    datasNew = new List<HTKKDanhmuc.CatalogItem>();
                    //Chạy lại ngoài ra ẩn đi nếu là cụm
                    foreach (var iT in datas)
                    {
                        var iTarr = HTKKSerializer.Serializer.DeepCopy<HTKKDanhmuc.CatalogItem>(iT);
                        String ten = iTarr.ten;
                        List<HTKKDanhmuc.CatalogItem> lstCheck = datas.FindAll(obj => obj.ten.Equals(ten));
                        if (lstCheck != null && lstCheck.Count > 1)
                        {
                            iTarr = GeneralFunctions.getTaiNguyenForCombobox(iTarr, lstCheck);
                            if(iTarr == null)
                            {
                                if (iT.id == lstCheck[0].id)
                                {
                                    datasNew.Add(HTKKSerializer.Serializer.DeepCopy<HTKKDanhmuc.CatalogItem>(iT));
                                }
                            }
                        }
                        if(iTarr != null)
                        {
                            if (!HTKKFormater.isNullString(iTarr.level) && HTKKFormater.IsNumber(iTarr.level))
                            {
                                iTarr.ten = HTKKFile.addSpace(ConvertHelpers.ConvertToInt(iTarr.level, 0)) + iTarr.ten;
                            }
                            datasNew.Add(iTarr);
                        }
                    }

                    for (int i = 0; i < datasNew.Count; i++)
                    {
                        var d = HTKKSerializer.Serializer.DeepCopy<HTKKDanhmuc.CatalogItem>(datasNew[i]);
                        // The composite key joins id, ma, thuesuat, giatoithieu and cqtgia with
                        // underscores, and a null part becomes empty. Example: id 7, ma 1101,
                        // thuesuat 10, no giatoithieu and cqtgia 50000 give 7_1101_10__50000. When
                        // a key repeats, the first item is kept.
                        String valueZ159 = d.id + "_" + d.ma + "_" + d.thuesuat+"_"+d.giatoithieu + "_" + d.cqtgia;
                        // Field layout read by the other methods: 0 key, 1 ma, 2 ten, 3 dvt, 4
                        // thuesuat, 5 always "0", 6 "1", 7 matieumuc.
                        String[] valueZ159arr = { valueZ159, d.ma, d.ten, d.dvt, d.thuesuat, "0", "1", d.matieumuc};
                        // The copy's id becomes the composite key. getDonGia matches against this
                        // key, and CellChange_0 writes it into AL.
                        d.id = valueZ159;
                        if (result.ContainsKey(valueZ159))
                        {
                            continue;
                        }
                        var valueZ160 = valueZ159arr[2];
                        result1.Add(valueZ159, valueZ160);
                        result.Add(valueZ159, valueZ159arr);
                        _dmKSData.Add(d);
                    }
                }
                // An empty result is still assigned, but the cache test checks Count, so the next
                // call loads again.
                dicDMKhoangSanChiTiet = result;
                dicDMKhoangSanChiTietTem = result1;
                return dicDMKhoangSanChiTietTem;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the list object itself. A later GetDMKhoangSanNew load assigns a new list, so a
        /// reference taken earlier keeps the old items.
        /// </summary>
        public List<HTKKDanhmuc.CatalogItem> GetItemDm_GetDMKhoangSan()
        {
            return _dmKSData;
        }

        /// <summary>
        /// Cached after the first non-empty load. The value attribute of each Item element is
        /// stored under the keys "1", "2" and so on, in document order. An Item without value
        /// throws, and the method returns null.
        /// </summary>
        public Dictionary<string, string> GetDMDonVi(string pathFile)
        {
            try
            {
                if (dicDMDonVi.Count > 0) return dicDMDonVi;
                Dictionary<string, string> result = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(pathFile);
                XmlNodeList nodes = doc.GetElementsByTagName("Item");
                int index = 0;
                foreach (XmlNode item in nodes)
                {
                    String query = item.Attributes["value"].Value;
                    index += 1;
                    result.Add(index.ToString(), query);
                }
                dicDMDonVi = result;
                return result;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        #region Imports, Exports & More...

        public void ExportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Kết thúc Import XML => Thực hiện phần tự động update lại những phần phụ thuộc                                
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // After an import, sheet 0 is refilled from the catalog by the ten held in G, and
                // AA is copied into AO. Then the dependent columns of the appendix are refreshed,
                // and every row of both sheets is passed to UpdateFromSViewToSInfo last, after all
                // the sheet writes.
                var colPhuLuc = HTKKFile.ColumnLettersToIndex("G");
                var colTenMa = HTKKFile.ColumnLettersToIndex("E");
                var colCorrectionForm = HTKKFile.ColumnLettersToIndex("AN");
                var colCorrectionForm1 = HTKKFile.ColumnLettersToIndex("AA");

                var colCorrectionForm2 = HTKKFile.ColumnLettersToIndex("AO");
                var colThueQdCaoHon = HTKKFile.ColumnLettersToIndex("AR");

                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                List<HTKKCMCTableInfo> lstTables = sInfo.Tables;
                SheetView sView1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo1 = ToKhaiInfo.SheetInfos[1];
                // SetLaiDongCon runs only for rows of the first table, with G and AR, the same
                // pair CellChange_0 uses for the edited row.
                int indexOfRow = lstTables[0].Location.DataLocationTemplateRowStart;
                for (int i = 0; i < lstTables[0].RowsValues.Count; i++)
                {
                    GeneralFunctions.SetLaiDongCon(sView, ToKhaiInfo.SheetInfos[0], 0, indexOfRow + i, colPhuLuc, colThueQdCaoHon, 0);
                }
                foreach (HTKKCMCTableInfo tb in lstTables)
                {
                    HTKKCMCTableInfo dsInfo = tb;
                    int beginRowIdx = dsInfo.Location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> lstRowsValues = dsInfo.RowsValues;
                    for (int i = 0; i < lstRowsValues.Count; i++)
                    {

                        SObject valueCol2 = sView.Cells[beginRowIdx + i - 1, colPhuLuc - 1].Value;
                        KeyValuePair<string, string[]> k = new KeyValuePair<string, string[]>();
                        if (valueCol2 != null)
                        {
                            // Same ten-based match as in CellChange_0. A G value not found in the
                            // catalog leaves E, AN and the lock on AA untouched.
                            k = dicDMKhoangSanChiTiet.FirstOrDefault(x => (x.Value.Length > 1) && x.Value[2].ToString().Trim() == valueCol2.ToString().Trim());


                            if (!string.IsNullOrEmpty(k.Key) && k.Value.Length > 1)
                            {
                                sView.Cells[beginRowIdx + i - 1, colTenMa - 1].Text = k.Value[1];
                                sView.Cells[beginRowIdx + i - 1, colCorrectionForm - 1].Text = k.Value.Length > 7 ? k.Value[7] : "";
                                if (k.Value[5] == "1" || k.Value[1] == "1101")
                                {
                                    sView.Cells[beginRowIdx + i - 1, colCorrectionForm1 - 1].Locked = false;
                                    HTKKFile.RemoveValidate(sView, beginRowIdx + i - 1, colCorrectionForm1 - 1, false);
                                }
                                else
                                {
                                    sView.Cells[beginRowIdx + i - 1, colCorrectionForm1 - 1].Locked = true;
                                    HTKKFile.RemoveValidateBackGround(sView, beginRowIdx + i - 1, colCorrectionForm1 - 1);
                                }
                            }
                        }

                    }
                }
                //
                for (int idxTable = 0; idxTable < lstTables.Count; idxTable++)
                {
                    int beginRowIdx = lstTables[idxTable].Location.DataLocationTemplateRowStart;
                    for (int idxRow = 0; idxRow < lstTables[idxTable].RowsValues.Count; idxRow++)
                    {
                        // Imported AA values become the AO copy that CellChange_0 restores from
                        // and that Validate_0 requires to be non-zero. The copy is made for every
                        // row, including rows without a catalog match.
                        sView.Cells[beginRowIdx + idxRow - 1, colCorrectionForm2 - 1].Value = sView.Cells[beginRowIdx + idxRow - 1, colCorrectionForm1 - 1].Value;

                    }
                }

                if (sInfo1 != null)
                {
                    GeneralFunctions.SetLaiDongCon(sView1, sInfo1, -1, -1, col06Header_PL, col06DongCon_PL, 0);
                    GeneralFunctions.SetLaiDongCon(sView1, sInfo1, -1, -1, col10Header_PL, col10DongCon_PL, 0);
                }

                foreach (HTKKCMCTableInfo tb in lstTables)
                {
                    HTKKCMCTableInfo dsInfo = tb;
                    int beginRowIdx = dsInfo.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < dsInfo.RowsValues.Count; i++)
                        GeneralFunctions.UpdateFromSViewToSInfo(sView, beginRowIdx + i, -1, dsInfo.RowsInfo, dsInfo);
                }

                if(sInfo1 != null)
                {
                    foreach (HTKKCMCTableInfo tb in sInfo1.Tables)
                    {
                        HTKKCMCTableInfo dsInfo = tb;
                        int beginRowIdx = dsInfo.Location.DataLocationTemplateRowStart;
                        for (int i = 0; i < dsInfo.RowsValues.Count; i++)
                            GeneralFunctions.UpdateFromSViewToSInfo(sView1, beginRowIdx + i, -1, dsInfo.RowsInfo, dsInfo);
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
        /// Returns the cqtgia of the matched item as a double. The result is 0 when the key is
        /// empty, the catalog is empty, no item matches, or cqtgia is not above 0.
        /// </summary>
        public double getDonGia(string ma)
        {
            double result = 0;
            try
            {
                if (!HTKKFormater.isNullString(ma) && _dmKSData != null && _dmKSData.Count > 0)
                {
                    // An item whose composite id equals the text is preferred. Otherwise the first
                    // item in list order whose key contains the text wins. Callers pass the full
                    // composite key from the lookup dictionary.
                    HTKKDanhmuc.CatalogItem d = _dmKSData.Find(x => x.id == ma) ?? _dmKSData.Find(x => x.id.Contains(ma));
                    if (d != null)
                    {
                        if (ConvertHelpers.ToNumber(d.cqtgia, ".") > new decimal(0))
                        {
                            result = ConvertHelpers.ConvertToDouble1(ConvertHelpers.ToNumber(d.cqtgia, "."));
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Sums S and AG over every data row of every table on sheet 0 and writes the sums into the
        /// static cells with the tongSanLuong and tongThuePhaiNop paths. Blank cells add 0 and
        /// non-numeric text throws. There is no try block here, so a missing path cell or a
        /// conversion error reaches the caller.
        /// </summary>
        public void TinhTong48(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            var colCt9 = HTKKFile.ColumnLettersToIndex("S");
            var colCt13 = HTKKFile.ColumnLettersToIndex("AG");
            String path4 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/BangChiTietTNguyen/tongSanLuong";
            String path8 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/BangChiTietTNguyen/tongThuePhaiNop";

            HTKKCMCCellInfo ds4 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path4));
            HTKKCMCCellInfo ds8 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path8));
            double sumCt4 = 0;
            double sumCt8 = 0;
            List<HTKKCMCTableInfo> lstTables = ToKhaiInfo.SheetInfos[0].Tables;
            foreach (HTKKCMCTableInfo tb in lstTables)
            {
                var beginRowIdx = tb.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < tb.RowsValues.Count; i++)
                {

                    double ct4 = System.Convert.ToDouble(sView.Cells[beginRowIdx + i - 1, colCt9 - 1].Value);
                    sumCt4 += ct4;
                    double ct8 = System.Convert.ToDouble(sView.Cells[beginRowIdx + i - 1, colCt13 - 1].Value);
                    sumCt8 += ct8;
                }

            }
            sView.Cells[ds4.CellTemplate.RowIndex - 1, ds4.CellTemplate.ColIndex - 1].Value = sumCt4;
            sView.Cells[ds8.CellTemplate.RowIndex - 1, ds8.CellTemplate.ColIndex - 1].Value = sumCt8;
        }
        #endregion


        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // This relies on _ToKhaiInfo being set by AutoBindData_0 first. Any exception
                // is logged and not rethrown.
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc[1], cellCoPhuLuc[0]].Value = _ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// Writes the same AM_11 value as ClearData_1, whatever actionType is. When _ToKhaiInfo is
        /// unset, the exception is logged and swallowed.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc[1], cellCoPhuLuc[0]].Value = _ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// Handles only 01_1_TAIN_1 tables of the appendix and returns at once when there is no
        /// appendix. Rows with AL 01 call LockUnLockCol on S with (true, false), and all other rows
        /// call it with (false, false).
        /// </summary>
        public void LockCell(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
            if (sInfo == null) return;

            foreach (HTKKCMCTableInfo tb in sInfo.Tables)
            {
                if (tb.TableName == "01_1_TAIN_1")
                {
                    int beginRowIdx = tb.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < tb.RowsValues.Count; i++)
                    {
                        if (sView.Cells[beginRowIdx + i - 1, colMaLoai_PL - 1].Text.Trim() == "01")
                        {
                            GeneralFunctions.LockUnLockCol(sView, beginRowIdx + i, col8_PL, true, false);
                        }
                        else
                            GeneralFunctions.LockUnLockCol(sView, beginRowIdx + i, col8_PL, false, false);
                    }
                }
            }

        }
    }//end class




}
