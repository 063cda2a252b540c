/*
 * Drives the two spreadsheet sheets of a declaration: sheet 0 holds the main rows and sheet 1 the
 * appendix, and every handler addresses cells by column letter and one-based row. A catalog loaded
 * by GetDMKhoangSan or GetDMKhoangSanNew fills dicDMKhoangSanChiTiet, dicDMKhoangSanChiTietTem and
 * _dmKSData. AutoBindData_0, CellChange_0, FinishImportXML, getDonGia and Validate_0 look rows up
 * there, so the catalog must be loaded first or every lookup misses. AutoBindData_0 also keeps the
 * declaration model in _ToKhaiInfo, which ClearData_1 and Refresh_1 read later. Validate_0 and
 * Validate_1 mark cells pink for errors or yellow for warnings, colour the sheet tabs to match,
 * and take their message texts from column E of the last sheet.
 */
#region Using Directives

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Text.RegularExpressions;
using HTKKDanhmuc;
using HTKKSerializer;

#endregion Using Directives

namespace TAX.HTKK.Business
{
    public class Tt80DeclarationSheets
    {
        #region User-defined variable declarations.

        Dictionary<string, string> dicDMMo = new Dictionary<string, string>();
        /// <summary>
        /// Catalog entries keyed by entry key, each holding a column array. GetDMKhoangSan keeps
        /// the raw split columns, and GetDMKhoangSanNew builds {key, ma, ten, dvt, thuesuat, "0",
        /// "1", matieumuc}. Readers rely on index 1 as the code, 2 as the name, 3 as the unit and 4
        /// as the rate. Index 5 is compared with "1" to unlock column AA, and index 7 is copied to
        /// column AN.
        /// </summary>
        Dictionary<string, string[]> dicDMKhoangSanChiTiet = new Dictionary<string, string[]>();
        /// <summary>
        /// Cache for GetDMDonVi: once it holds any entry, the file is not read again, even when a
        /// different path is passed.
        /// </summary>
        Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();
        /// <summary>
        /// Key to display name, filled together with dicDMKhoangSanChiTiet. Both catalog loaders
        /// return it and treat a non-empty map as already loaded, so whichever loader runs first
        /// fixes the catalog for this instance.
        /// </summary>
        Dictionary<string, string> dicDMKhoangSanChiTietTem = new Dictionary<string, string>();
        /// <summary>
        /// Catalog items built by GetDMKhoangSanNew, with each id replaced by the composite key.
        /// getDonGia reads cqtgia from them, and Validate_0 reads giatoithieu and giatoida.
        /// </summary>
        List<HTKKDanhmuc.CatalogItem> _dmKSData = new List<HTKKDanhmuc.CatalogItem>();
        /// <summary>
        /// Price-file paths collected from every dmNew catalog entry. The list lives on the
        /// instance, so paths from earlier calls stay in it and are passed again to
        /// getDmTaiNguyenForTinh.
        /// </summary>
        List<string> pathDonGiaTinh = new List<string>();

        Common common = new Common();

        /// <summary>
        /// Relative path, so the catalog file is resolved against the process working directory
        /// rather than the assembly location.
        /// </summary>
        string FOLDER_DM = @"..\InterfaceIni";
        /// <summary>
        /// Last one-based rows clicked on sheet 0 and sheet 1, set by CellClick_0 and CellClick_1.
        /// </summary>
        long rowLastClickSheet0 = 0;
        long rowLastClickSheet1 = 0;
        /// <summary>
        /// Item nodes of DM_MO_KHOANG_SAN.xml, loaded on the first GetDMKhoangSanTuMaMo call and
        /// reused afterwards. Changes to the file are not seen until a new instance is created.
        /// </summary>
        XmlNodeList nodeListDmMoKhoangSan = null;
        /// <summary>
        /// CellChange_0 compares the text of column AM with this value and leaves rows carrying it
        /// untouched.
        /// </summary>
        string IS_MO = "mo";
        /// <summary>
        /// ArrayCellId results are [column, row] and are indexed straight into Cells, so they are
        /// zero-based. AM_11 is set to 1 when the appendix model exists and 0 otherwise, by
        /// AutoBindData_0, ClearData_1 and Refresh_1. Validate_0 reads it together with AM_12.
        /// </summary>
        int[] cellCoPhuLuc = GeneralFunctions.ArrayCellId("AM_11");
        int[] cellCoMaV5 = GeneralFunctions.ArrayCellId("AM_12");
        int[] cell09c = GeneralFunctions.ArrayCellId("M_14"); //Ten du phuong
        int[] cell09cMa = GeneralFunctions.ArrayCellId("AO_14"); //ma du phuong
        int[] cell09b = GeneralFunctions.ArrayCellId("M_16"); //Ten huyen
        int[] cell09bMa = GeneralFunctions.ArrayCellId("AO_16"); //ma huyen
        int[] cell09a = GeneralFunctions.ArrayCellId("M_18"); //Ten tinh
        int[] cell09aMa = GeneralFunctions.ArrayCellId("AO_18"); //ma tinh

        /// <summary>
        /// ColumnLettersToIndex results are one-based: every cell read subtracts 1 first, and the
        /// handlers compare them directly with the one-based iCol. Names ending in _PL are columns
        /// of sheet 1.
        /// </summary>
        int colMaLoai_PL = HTKKFile.ColumnLettersToIndex("AL");
        int colLoai_PL = HTKKFile.ColumnLettersToIndex("F");
        /// <summary>
        /// Counter cells of sheet 1. CellChange_1 reads both, and when the AL_30 value is above 1,
        /// a row switched to type 01 gets its F cell marked pink.
        /// </summary>
        int[] cellCountNoiCoVanPhongDh_PL = GeneralFunctions.ArrayCellId("AL_30");
        int[] cellCountNoiCoLongHoThuyDien_PL = GeneralFunctions.ArrayCellId("AL_32");

        int col8_PL = HTKKFile.ColumnLettersToIndex("S");
        int col8Ma_PL = HTKKFile.ColumnLettersToIndex("X");

        int col7_PL = HTKKFile.ColumnLettersToIndex("V");
        int col7Ma_PL = HTKKFile.ColumnLettersToIndex("AQ");

        int col9Cuc_PL = HTKKFile.ColumnLettersToIndex("Z");
        int col9MaCuc_PL = HTKKFile.ColumnLettersToIndex("AB");

        int col9QuanLy_PL = HTKKFile.ColumnLettersToIndex("AA");
        int col9MaQuanLy_PL = HTKKFile.ColumnLettersToIndex("AC");

        /// <summary>
        /// Header and child-row column pairs that CellChange_1 and FinishImportXML pass to
        /// SetLaiDongCon; both use the same three pairs G/AP, Q/AM and AE/AN.
        /// </summary>
        int col05Header_PL = HTKKFile.ColumnLettersToIndex("G");
        int col05DongCon_PL = HTKKFile.ColumnLettersToIndex("AP");

        int col06Header_PL = HTKKFile.ColumnLettersToIndex("Q");
        int col10Header_PL = HTKKFile.ColumnLettersToIndex("AE");
        int col06DongCon_PL = HTKKFile.ColumnLettersToIndex("AM");
        int col10DongCon_PL = HTKKFile.ColumnLettersToIndex("AN");

        /// <summary>
        /// Columns AE, AF and AG of sheet 1. When AE or AF is edited, CellChange_1 sums AF and AG
        /// of the edited table into the row above its first data row.
        /// </summary>
        int colCt10_PL = HTKKFile.ColumnLettersToIndex("AE");
        int colCt11_PL = HTKKFile.ColumnLettersToIndex("AF");
        int colCt12_PL = HTKKFile.ColumnLettersToIndex("AG");
        int[] cellCt10Sum = GeneralFunctions.ArrayCellId("AE_48");
        int[] cellCt12Sum = GeneralFunctions.ArrayCellId("AG_48");
        int[] cellCt13Sum = GeneralFunctions.ArrayCellId("AH_48");
        int[] cellCt14Sum = GeneralFunctions.ArrayCellId("AI_48");

        #endregion User-defined variable declarations.

        #region Khai Bao Bien

        /// <summary>
        /// Set by AutoBindData_0 and read by ClearData_1 and Refresh_1; it stays null until
        /// AutoBindData_0 has run.
        /// </summary>
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        #endregion Khai Bao Bien

        #region User-defined functions implementation.

        /// <summary>
        /// Binds sheet 0. It stores ToKhaiInfo for later handlers, lets ThayDoiTinhTheoCQT2Cap
        /// adjust the address cells from the tax office data, writes the appendix flag, reindexes
        /// the template and fills the period cells. Its last loop decides, row by row, whether
        /// column AA may be edited, which needs the catalog to be loaded already.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                _ToKhaiInfo = ToKhaiInfo;
                var departInf = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // Rows go to the helper one-based, as the zero-based rows of M_14 and M_18 plus 1.
                // The district name and code cells go in as [column, row] arrays.
                GeneralFunctions.ThayDoiTinhTheoCQT2Cap(departInf, sView, PeriodInfo, ToKhaiInfo.SheetInfos[0],
                    cell09c[1] + 1, cell09a[1] + 1, cell09b, cell09bMa);

                //co phu luc 01-TAIN
                if (_ToKhaiInfo.SheetInfos[1] != null)
                {
                    sView.Cells[cellCoPhuLuc[1], cellCoPhuLuc[0]].Value = 1;
                }
                else
                {
                    sView.Cells[cellCoPhuLuc[1], cellCoPhuLuc[0]].Value = 0;
                }
                GeneralFunctions.fpSpReindexingSheetTemplate(sView, ToKhaiInfo.SheetInfos[0]);

                int[] cellMo = GeneralFunctions.ArrayCellId("H_36");
                int[] cellKhoaSanXuat = GeneralFunctions.ArrayCellId("G_36");
                int[] cellNgayBaoCao = GeneralFunctions.ArrayCellId("I_36");
                int[] cellNgayBaoCaoTiep = GeneralFunctions.ArrayCellId("Q_36");

                // The settlement name and code are written only when a settlement code exists. An
                // empty MaQuyetToan leaves H_36 and G_36 as they were.
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    sView.Cells[cellMo[1], cellMo[0]].Text = PeriodInfo.TenQuyetToan;
                    sView.Cells[cellKhoaSanXuat[1], cellKhoaSanXuat[0]].Text = PeriodInfo.MaQuyetToan;
                }
                // The end date in Q_36 is derived from the start date by GetNgayTaiChinhDen. With
                // no start date, both cells keep their contents.
                if (!string.IsNullOrEmpty(HeaderInfo.NgayBatDauNamTaiChinh))
                {
                    sView.Cells[cellNgayBaoCao[1], cellNgayBaoCao[0]].Text = HeaderInfo.NgayBatDauNamTaiChinh;
                    sView.Cells[cellNgayBaoCaoTiep[1], cellNgayBaoCaoTiep[0]].Text = GeneralFunctions.GetNgayTaiChinhDen(HeaderInfo.NgayBatDauNamTaiChinh);
                }

                List<HTKKCMCTableInfo> tables = ToKhaiInfo.SheetInfos[0].Tables;

                int indexCol2 = HTKKFile.ColumnLettersToIndex("E");
                int indexCol4 = HTKKFile.ColumnLettersToIndex("AA");
                KeyValuePair<string, string[]> firstOrDefaultCol2;
                // t1 is the one-based first data row of the table, so row i of the table sits at
                // zero-based row t1 + i - 1.
                for (int k = 0; k < tables.Count; k++)
                {
                    int t1 = tables[k].Location.DataLocationTemplateRowStart; // START ROW
                    List<HTKKCMCRowValue> listRowValue = tables[k].RowsValues;
                    for (int i = 0; i < listRowValue.Count; i++)
                    {
                        string valueCol2Ma = sView.Cells[t1 + i - 1, indexCol2 - 1].Text.Trim();
                        // Matches on catalog index 1, the code already in column E, unlike
                        // CellChange_0, which matches on the name in column G. When nothing
                        // matches, FirstOrDefault returns a default pair whose Value is null, and
                        // the condition below treats that as no entry.
                        firstOrDefaultCol2 = dicDMKhoangSanChiTiet.FirstOrDefault(x => x.Value.Length > 1 && x.Value[1].ToString() == valueCol2Ma);
                        // Column AA is unlocked and its validation removed when the entry's index
                        // 5 is "1" or its code is "1101". Any other entry, or no entry, locks AA
                        // and clears its highlight. Entries from GetDMKhoangSanNew always carry
                        // "0" at index 5, so for them only the code decides.
                        if (firstOrDefaultCol2.Value != null && firstOrDefaultCol2.Value.Length > 5 && (firstOrDefaultCol2.Value[5] == "1" || firstOrDefaultCol2.Value[1] == "1101"))
                        {
                            sView.Cells[t1 + i - 1, indexCol4 - 1].Locked = false;
                            HTKKFile.RemoveValidate(sView, t1 + i - 1, indexCol4 - 1);
                        }
                        else
                        {
                            sView.Cells[t1 + i - 1, indexCol4 - 1].Locked = true;
                            HTKKFile.RemoveValidateBackGround(sView, t1 + i - 1, indexCol4 - 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under the method name and then rethrown, so the caller still
                // sees the failure; the change, bind, validate and import handlers all follow this
                // pattern.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int colMaHuyen_01TAIN = HTKKFile.ColumnLettersToIndex("C");
                int colTenCQThuyTo_01TAIN = HTKKFile.ColumnLettersToIndex("J");

                int colTenMoChinh_01TAIN = HTKKFile.ColumnLettersToIndex("G");
                int colMaKhoangSanChinh_01TAIN = HTKKFile.ColumnLettersToIndex("Q");
                int colThuNopChuaHachToan_01TAIN = HTKKFile.ColumnLettersToIndex("V");

                int col06_01TAIN = HTKKFile.ColumnLettersToIndex("AQ");
                int col07Ma_01TAIN = HTKKFile.ColumnLettersToIndex("S");
                int col08Ten_01TAIN = HTKKFile.ColumnLettersToIndex("X");
                int col09CuaCQT_01TAIN = HTKKFile.ColumnLettersToIndex("Z");
                int col09CuaCQTMa_01TAIN = HTKKFile.ColumnLettersToIndex("AB");
                int col09QuanLyNhaNuoc_01TAIN = HTKKFile.ColumnLettersToIndex("AA");
                int col09QuanLyNhaNuocMa_01TAIN = HTKKFile.ColumnLettersToIndex("AC");
                int col11_01TAIN = HTKKFile.ColumnLettersToIndex("AE");
                int col12_01TAIN = HTKKFile.ColumnLettersToIndex("AF");
                int col13_01TAIN = HTKKFile.ColumnLettersToIndex("AG");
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

        /// <summary>
        /// Handles an edit on sheet 0 at one-based iRow and iCol. It matches the row's G text to a
        /// catalog name, refills the dependent cells when G itself changed, and keeps production in
        /// AD and tax in V from both holding values. It then recomputes the totals through
        /// TinhTongCot_4_8_9_10.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                List<HTKKCMCTableInfo> tables = ToKhaiInfo.SheetInfos[0].Tables;
                HTKKCMCSheetInfo synevelSheetInfo = ToKhaiInfo.SheetInfos[0];

                int indexMaMoColC = HTKKFile.ColumnLettersToIndex("C");
                int colLuaChonMoColAM = HTKKFile.ColumnLettersToIndex("AM");
                int indexCol1 = HTKKFile.ColumnLettersToIndex("G");
                int indexCol2 = HTKKFile.ColumnLettersToIndex("E");
                int indexCol4 = HTKKFile.ColumnLettersToIndex("P");
                int indexMtMoVungMien = HTKKFile.ColumnLettersToIndex("S");

                int indexCol13 = HTKKFile.ColumnLettersToIndex("V");
                int indexCol26 = HTKKFile.ColumnLettersToIndex("AA");

                int indexCol19 = HTKKFile.ColumnLettersToIndex("AD");
                int indexSanLuongKhaiThacMa = HTKKFile.ColumnLettersToIndex("AN");
                int indexMaTrangThai5 = HTKKFile.ColumnLettersToIndex("AO");
                int indexMaTrangThai2 = HTKKFile.ColumnLettersToIndex("AL");
                int indexMaSoChiTieu = HTKKFile.ColumnLettersToIndex("AR");

                int indexCheckCell = -1;
                // Message for a zero rate, read from cell E_26 of sheet 0 itself rather than from
                // the last sheet.
                string msg27 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26"));

                // Column AM of the edited row is read first; a row marked with IS_MO is left
                // unchanged by everything that follows.
                string isMo = sView.Cells[(int)iRow - 1, colLuaChonMoColAM - 1].Text.Trim();
                if (isMo == IS_MO) return;
                //Check row
                if (isMo == IS_MO)
                {
                    indexCheckCell = GeneralFunctions.DetectIndexOfTable(synevelSheetInfo, (int)iRow + 1);
                }
                else
                {
                    indexCheckCell = GeneralFunctions.DetectIndexOfTable(synevelSheetInfo, (int)iRow);
                }

                // AD and V are read before this handler writes anything, so they hold the values
                // as the user left them. An empty cell counts as 0.
                var value18 = sView.Cells[(int)iRow - 1, indexCol19 - 1].Value;
                double? value18Double = value18 == null ? 0 : ConvertHelpers.ConvertToDouble(value18);
                var value13 = sView.Cells[(int)iRow - 1, indexCol13 - 1].Value;
                double? value13Double = value13 == null ? 0 : ConvertHelpers.ConvertToDouble(value13);

                string valueCol2 = sView.Cells[(int)iRow - 1, indexCol1 - 1].Text.Trim();
                KeyValuePair<string, string[]> firstOrDefault = new KeyValuePair<string, string[]>();

                ComboBoxCellType cbox = new ComboBoxCellType();
                var itemType = sView.Cells[(int)iRow - 1, indexCol1 - 1].CellType;

                if (cbox.GetType() == itemType.GetType())
                {
                    string[] Items = ((ComboBoxCellType)itemType).Items;
                    string[] ItemData = ((ComboBoxCellType)itemType).ItemData;

                    Dictionary<string, string> dicItems = new Dictionary<string, string>();

                    for (int j = 0; j < ItemData.Length; j++)
                    {
                        if (!dicItems.ContainsKey(ItemData[j]))
                        {
                            dicItems.Add(ItemData[j], Items[j]);
                        }
                    }
                }

                // Looks the row up by catalog name (index 2) against the trimmed G text. When
                // several entries share a name, the first one FirstOrDefault meets wins.
                firstOrDefault = dicDMKhoangSanChiTiet.FirstOrDefault(x => x.Value.Length > 1 && x.Value[2].ToString().Trim() == valueCol2);

                //Set Ma khoang san - ma MVM
                if (!string.IsNullOrEmpty(firstOrDefault.Key) && firstOrDefault.Value.Length > 1)
                {
                    // Column E gets the catalog code, and AN gets index 7 when the array is long
                    // enough. This runs on any edit of a matched row, not only on an edit of G.
                    sView.Cells[(int)iRow - 1, indexCol2 - 1].Text = firstOrDefault.Value[1];
                    sView.Cells[(int)iRow - 1, indexSanLuongKhaiThacMa - 1].Text = firstOrDefault.Value.Length > 7 ? firstOrDefault.Value[7] : "";
                }

                // A change of column G first clears P and zeroes V, AA and AO. A name with no
                // catalog match therefore leaves the row with no derived values.
                if (iCol == indexCol1)
                {
                    sView.Cells[(int)iRow - 1, indexCol4 - 1].Text = "";

                    //reset value
                    sView.Cells[(int)iRow - 1, indexCol13 - 1].Value = 0;
                    sView.Cells[(int)iRow - 1, indexCol26 - 1].Value = 0;
                    sView.Cells[(int)iRow - 1, indexMaTrangThai5 - 1].Value = 0;
                }

                if (iCol == indexCol1)
                {
                    if (firstOrDefault.Key != null && firstOrDefault.Value.Length > 3)
                    {
                        // A rate that converts to integer 0 marks G pink with the E_26 message and
                        // returns before SetLaiDongCon and the totals run. Example: rate "0" takes
                        // this branch, while rate "10" converts to 10 and goes on to fill the row.
                        if (ConvertHelpers.ConvertToInt(firstOrDefault.Value[4], 0) == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, indexCol1 - 1, msg27, 0);
                            return;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, (int)iRow - 1, indexCol1 - 1);
                            // P gets the unit (index 3). V gets the price, or 0 when getDonGia
                            // finds no positive cqtgia. AA and AO both get the rate; AO keeps a
                            // copy that is put back into AA when V is edited. AL stores the
                            // composite key, which Validate_0 later uses to find the price limits.
                            sView.Cells[(int)iRow - 1, indexCol4 - 1].Text = firstOrDefault.Value[3].ToString();

                            // The price is looked up by the composite key, which getDonGia matches
                            // exactly before it falls back to Contains.
                            double dongia = getDonGia(firstOrDefault.Key);
                            sView.Cells[(int)iRow - 1, indexCol13 - 1].Value = dongia;
                            sView.Cells[(int)iRow - 1, indexCol26 - 1].Text = firstOrDefault.Value[4];
                            sView.Cells[(int)iRow - 1, indexMaTrangThai5 - 1].Text = firstOrDefault.Value[4];
                            if (firstOrDefault.Value[5] == "1" || firstOrDefault.Value[1] == "1101")
                                sView.Cells[(int)iRow - 1, indexCol26 - 1].Locked = false;
                            else
                                sView.Cells[(int)iRow - 1, indexCol26 - 1].Locked = true;
                            sView.Cells[(int)iRow - 1, indexMaTrangThai2 - 1].Text = firstOrDefault.Value[0];
                        }
                    }
                }
                GeneralFunctions.SetLaiDongCon(sView, ToKhaiInfo.SheetInfos[0], 0, (int)iRow, indexCol1, indexMaSoChiTieu, 0);

                //kiem tra cot thue xuat va san lượng khai thác
                double colSanLuongKhaiThac_Double = Convert.ToDouble(sView.Cells[(int)iRow - 1, indexCol19 - 1].Value);
                double colThueTaiNguyen_Double = Convert.ToDouble(sView.Cells[(int)iRow - 1, indexCol13 - 1].Value);
                // A positive production entered in AD clears AA and V. A positive tax entered in V
                // clears AD and puts the rate saved in AO back into AA. Example: V set to 500 with
                // AO holding 10 leaves AD = 0 and AA = 10.
                if (iCol == indexCol19 && value18Double > 0) //CHE NHAP THUE THI XOA GIA TRI 
                {
                    sView.Cells[(int)iRow - 1, indexCol26 - 1].Value = 0;
                    sView.Cells[(int)iRow - 1, indexCol13 - 1].Value = 0;
                }
                if (iCol == indexCol13 && value13Double > 0) // XOA SAN LUONG
                {
                    sView.Cells[(int)iRow - 1, indexCol19 - 1].Value = 0;
                }
                var colThueSuat = sView.Cells[(int)iRow - 1, indexMaTrangThai5 - 1].Value;
                if (iCol == indexCol13 && value13Double > 0)
                {
                    sView.Cells[(int)iRow - 1, indexCol26 - 1].Value = colThueSuat; // set lai gia tri thue xuat nguoc lai cot san luong
                }

                // Totals are recomputed after every handled edit except the zero-rate return and
                // rows marked IS_MO.
                TinhTongCot_4_8_9_10(sView, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void SetTenMoDeTongHopKHBS(SheetView sView, HTKKCMCTableInfo table)
        {
            if (table.Header.StaticCells.Count == 0) return;
            int indexMaSoChiTieu = HTKKFile.ColumnLettersToIndex("AR");

            int indexCoSo = HTKKFile.ColumnLettersToIndex("G");
            //MA CO SO
            int rowCheck = table.Header.StaticCells[1].CellTemplate.RowIndex;
            string valueCol2 = sView.Cells[rowCheck - 1, indexCoSo - 1].Text.Trim();

            int t1 = table.Location.DataLocationTemplateRowStart; // start row

            for (int i = 0; i < table.RowsValues.Count; i++)
            {
                string valueCol2Ma = sView.Cells[t1 + i - 1, indexMaSoChiTieu - 1].Text.Trim();
                valueCol2Ma = valueCol2Ma.Contains(valueCol2) ? valueCol2Ma : GeneralFunctions.FormatKey2(valueCol2Ma, valueCol2, " - ");
            }
        }

        /// <summary>
        /// Handles an edit on sheet 1 at one-based iRow and iCol. It refreshes child rows for the
        /// column pairs the edited column feeds and re-sums AF and AG of the edited table. When
        /// column F changes, it either reassigns the location and tax office columns (type 01) or
        /// passes them to LockUnLockCol (type 02).
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo synevelSheetInfo = ToKhaiInfo.SheetInfos[1];
                // Message shown on the type cell, read from zero-based row 28, column E of the
                // last sheet.
                string maQHNSMacDinh = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].
                    Cells[28, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                // Index of the table that contains iRow; only the sum step below uses it.
                int DetectIndexOfTable = GeneralFunctions.DetectIndexOfTable(synevelSheetInfo, (int)iRow);
                // A change of F refreshes all three column pairs. A change of G, Q, AE or AF
                // refreshes only the pair that column belongs to; AF also refreshes the AE/AN
                // pair.
                if (iCol == colLoai_PL || iCol == col05Header_PL)
                {
                    GeneralFunctions.SetLaiDongCon(sView, synevelSheetInfo, -1, -1, col05Header_PL, col05DongCon_PL, 0);
                }

                if (iCol == colLoai_PL || iCol == col06Header_PL)
                {
                    GeneralFunctions.SetLaiDongCon(sView, synevelSheetInfo, -1, -1, col06Header_PL, col06DongCon_PL, 0);
                }
                if (iCol == colLoai_PL || iCol == col10Header_PL || iCol == colCt11_PL)
                {
                    GeneralFunctions.SetLaiDongCon(sView, synevelSheetInfo, -1, -1, col10Header_PL, col10DongCon_PL, 0);
                }

                if (iCol == colCt10_PL || iCol == colCt11_PL)
                {
                    int j = synevelSheetInfo.Tables[DetectIndexOfTable].Header.StaticCells[0].CellTemplate.RowIndex; //row header
                    HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[1].Tables[DetectIndexOfTable];
                    int t1 = table.Location.DataLocationTemplateRowStart;

                    // The sums go to zero-based row t1 - 2, the row just above the first data row.
                    // Validate_1 requires the AF value of each table's header row to be exactly
                    // 100.
                    double sumCt11 = GeneralFunctions.CalculateColSumTable(sView, table, colCt11_PL);
                    sView.Cells[t1 - 2, colCt11_PL - 1].Value = sumCt11;
                    double sumCt12 = GeneralFunctions.CalculateColSumTable(sView, table, colCt12_PL);
                    sView.Cells[t1 - 2, colCt12_PL - 1].Value = sumCt12;
                }

                //xu ly khi thay doi loai
                object to = sView.Cells[(int)iRow - 1, colMaLoai_PL - 1].Value;

                int countCoVanPhong = Convert.ToInt32(sView.Cells[cellCountNoiCoVanPhongDh_PL[1], cellCountNoiCoVanPhongDh_PL[0]].Value);
                int countCoLongHoThuyDien = Convert.ToInt32(sView.Cells[cellCountNoiCoLongHoThuyDien_PL[1], cellCountNoiCoLongHoThuyDien_PL[0]].Value);
                // Only an edit of F acts on the type code read from AL. A null value, or a code
                // other than 01 and 02, leaves the row's columns as they are.
                if (iCol == colLoai_PL)
                {
                    //voi loai tinh thanh[01]
                    if (to != null && to.ToString().Trim() == "01")
                    {
                        // More than one row counted in AL_30 marks this F cell pink, but the
                        // location and tax office columns are still reassigned below.
                        if (countCoVanPhong > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, colLoai_PL - 1, maQHNSMacDinh, 0);
                        }
                        GeneralFunctions.ThayDoiTinhTheoCQTDangBangDiaBan(sView, synevelSheetInfo, PeriodInfo, -1, col8_PL, col8Ma_PL,
                        col7_PL, col7Ma_PL, -1, -1, (int)iRow, false);

                        GeneralFunctions.ThayDoiCQTTheoCQTOKyTinhThueDangBang(sView, synevelSheetInfo, PeriodInfo, -1, col9Cuc_PL, col9MaCuc_PL,
                            col9QuanLy_PL, col9MaQuanLy_PL, (int)iRow, false);
                        // For this office code only, column S of the row also goes through
                        // LockUnLockCol.
                        if (PeriodInfo.maCQTCapCuc == "82500")
                            GeneralFunctions.LockUnLockCol(sView, (int)iRow, col8_PL, false, true);
                    }

                    //voi loai vpdh va ld
                    if (to != null && to.ToString().Trim() == "02")
                    {
                        // Type 02 sends all eight location and tax office columns, names and codes
                        // alike, through LockUnLockCol with false, true. For column S, LockCell
                        // uses true, false for type 01 rows and false, false for others.
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col8_PL, false, true);
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col8Ma_PL, false, true);
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col7_PL, false, true);
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col7Ma_PL, false, true);
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col9Cuc_PL, false, true);
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col9MaCuc_PL, false, true);
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col9QuanLy_PL, false, true);
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, col9MaQuanLy_PL, false, true);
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
        /// Remembers the clicked row. Errors are logged but, unlike in the change handlers, not
        /// rethrown.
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

        /// <summary>
        /// Runs Validate_0, then Validate_1, each seeded from levelWarning by its sheet index. The
        /// result is shown through cell highlights and tab colours, and the method returns true
        /// whenever neither validator throws.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo
           , HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            return true;
        }
        /// <summary>
        /// Checks every row of every sheet 0 table and colours tab 0. FlagHasWanrning starts from
        /// levelWarning[0], or 0 when that key is absent. It goes to 2 on any error, and to 1 on a
        /// warning only while no error has been seen. Each row's G, S and V highlights are cleared
        /// first, so a rerun reflects only the current data.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int FlagHasWanrning = 0;
            levelWarning.TryGetValue(0, out FlagHasWanrning);
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                int colMaMo = HTKKFile.ColumnLettersToIndex("C");
                int colTenCSSX = HTKKFile.ColumnLettersToIndex("F");
                int col_KhaiThac = HTKKFile.ColumnLettersToIndex("G");
                int colMaTMVM = HTKKFile.ColumnLettersToIndex("E");
                int colIsKSGien = HTKKFile.ColumnLettersToIndex("AL");

                int colTen208 = HTKKFile.ColumnLettersToIndex("P");
                int colSanLuongKhaiThacTinhThue = HTKKFile.ColumnLettersToIndex("S");
                int colThueTaiNguyen = HTKKFile.ColumnLettersToIndex("V");
                int colSanLuongKhaiThac = HTKKFile.ColumnLettersToIndex("AA");
                int colTongSoTienBangChu = HTKKFile.ColumnLettersToIndex("AD");
                int colMaTrangThai5 = HTKKFile.ColumnLettersToIndex("AO");
                int colMaKiemTraTrung = HTKKFile.ColumnLettersToIndex("AP");

                //msg
                string msg = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].
                Cells[18, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                // Like msg, each message text comes from column E of the last sheet, here at
                // zero-based rows 32, 35 and 25.
                string msgDuPhuongTongHopKhac = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].
                Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                string msgErr02 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].
               Cells[35, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                string msgRequireInput = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].
              Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                //Check ma du phuong
                var departInf = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);

                // When CheckTinhTheoCQTDbhc returns true, the sheet is flagged as an error before
                // any row is checked.
                if (GeneralFunctions.CheckTinhTheoCQTDbhc(departInf, sView, PeriodInfo, ToKhaiInfo.SheetInfos[0],
                    cell09c[1] + 1, cell09a[1] + 1))
                    FlagHasWanrning = 2;

                Dictionary<int, int> dicErr = new Dictionary<int, int>();
                List<HTKKCMCTableInfo> tables = ToKhaiInfo.SheetInfos[0].Tables;
                for (int j = 0; j < tables.Count; j++)
                {
                    int t1 = tables[j].Location.DataLocationTemplateRowStart;
                    bool hasErr = false;

                    List<HTKKCMCRowValue> listRowValue = tables[j].RowsValues;
                    for (int i = 0; i < listRowValue.Count; i++)
                    {
                        //Reset warning
                        HTKKFile.RemoveValidate(sView, t1 + i - 1, col_KhaiThac - 1);
                        HTKKFile.RemoveValidate(sView, t1 + i - 1, colSanLuongKhaiThacTinhThue - 1);
                        HTKKFile.RemoveValidate(sView, t1 + i - 1, colThueTaiNguyen - 1);
                        HTKKFile.RemoveValidate(sView, t1 - 2, col_KhaiThac - 1);

                        string cellCol1 = sView.Cells[t1 + i - 1, col_KhaiThac - 1].Text.Trim();
                        string cellCol208 = sView.Cells[t1 + i - 1, colTen208 - 1].Text.Trim();
                        double cellCol208Double = Convert.ToDouble(sView.Cells[t1 + i - 1, colSanLuongKhaiThacTinhThue - 1].Value);
                        double cellCol210Double = Convert.ToDouble(sView.Cells[t1 + i - 1, colThueTaiNguyen - 1].Value);
                        double cellCol11Double = Convert.ToDouble(sView.Cells[t1 + i - 1, colSanLuongKhaiThac - 1].Value);
                        double cellCol13Double = Convert.ToDouble(sView.Cells[t1 + i - 1, colTongSoTienBangChu - 1].Value);
                        object objErrCol13 = sView.Cells[t1 + i - 1, colMaTrangThai5 - 1].Value;
                        string cellMaKiemTraTrung = sView.Cells[t1 + i - 1, colMaKiemTraTrung - 1].Text.Trim();

                        // hasErr records whether any row of table 01_TAIN_1 carries data; once
                        // set, it is not evaluated again. After the loop it decides whether the
                        // header cell G is required.
                        if (!hasErr && tables[j].TableName == "01_TAIN_1")
                        {
                            if (!string.IsNullOrEmpty(cellCol1) || !string.IsNullOrEmpty(cellCol208) || cellCol208Double != 0
                                || cellCol210Double != 0 || cellCol11Double != 0 || cellCol13Double != 0)
                            {
                                hasErr = true;
                            }
                        }

                        // AM_11 and AM_12 are read again for every row. With AM_11 = 1 and AM_12 =
                        // 0, every row's G cell is marked pink, even on an empty row.
                        int isMo = Convert.ToInt32(sView.Cells[cellCoPhuLuc[1], cellCoPhuLuc[0]].Value);
                        int isMaVM = Convert.ToInt32(sView.Cells[cellCoMaV5[1], cellCoMaV5[0]].Value);

                        // A row with S, V or AD above zero but no G text is an error.
                        if (string.IsNullOrEmpty(cellCol1) && (cellCol208Double > 0 || cellCol210Double > 0 || cellCol13Double > 0))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, t1 + i - 1, col_KhaiThac - 1, msg, 0);
                            FlagHasWanrning = 2;
                        }

                        if (isMo == 1 && isMaVM == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, t1 + i - 1, col_KhaiThac - 1, msgDuPhuongTongHopKhac, 0);
                            FlagHasWanrning = 2;
                        }

                        // A row with a G value needs a non-zero rate in AO; a null or 0 value
                        // marks G pink.
                        if (!string.IsNullOrEmpty(cellCol1) && (objErrCol13 == null || (objErrCol13 != null && Convert.ToDouble(objErrCol13) == 0)))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, t1 + i - 1, col_KhaiThac - 1, msgRequireInput, 0);
                            FlagHasWanrning = 2;
                        }

                        //check trung
                        if (!string.IsNullOrEmpty(cellCol1))
                        {
                            // Rows that agree on AP, G and V count as duplicates when more than
                            // one matches. Both the G and V cells of this row are then marked, and
                            // V is compared as the text of its double value.
                            List<int> indexOfColCheck = new List<int>();
                            indexOfColCheck.Add(colMaKiemTraTrung);
                            indexOfColCheck.Add(col_KhaiThac);
                            indexOfColCheck.Add(colThueTaiNguyen);
                            List<string> compareVal = new List<string>();
                            compareVal.Add(cellMaKiemTraTrung);
                            compareVal.Add(cellCol1);
                            compareVal.Add(cellCol210Double.ToString());

                            var errRow = GeneralFunctions.GetRowIndexInSViewByCompares(sView, tables[j], indexOfColCheck, compareVal);

                            if (errRow.Count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, t1 + i - 1, col_KhaiThac - 1, msgErr02, 0);
                                HTKKFile.SetNodeBackGroundPink(sView, t1 + i - 1, colThueTaiNguyen - 1, msgErr02, 0);
                                FlagHasWanrning = 2;
                            }
                        }

                        // A named row with S = 0 is only a warning: S turns yellow, and the flag
                        // rises to 1 unless it is already 2.
                        if (cellCol208Double == 0 && !string.IsNullOrEmpty(cellCol1))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sView, t1 + i - 1, colSanLuongKhaiThacTinhThue - 1, msg);
                            if (FlagHasWanrning != 2)
                                FlagHasWanrning = 1;
                        }

                        //Kiem tra gia ban nho va lon hon gia cua co quan thue
                        string valueCol2ID = sView.Cells[t1 + i - 1, colIsKSGien - 1].Text.Trim();

                        // Price limits apply only when AD is 0 and V is not. V below the minimum
                        // less 20% is an error, and V above the maximum is a warning. Example:
                        // giatoithieu 1000 gives a floor of 1000 - 200 = 800, so V = 750 turns
                        // pink; giatoida 1500 turns V = 1600 yellow. Both limits must be present
                        // for either check to run.
                        if (!HTKKFormater.isNullString(valueCol2ID) && _dmKSData != null && _dmKSData.Count > 0
                            && ConvertHelpers.ToNumber(cellCol13Double, ".") == 0 && ConvertHelpers.ToNumber(cellCol210Double, ".") != 0)
                        {
                            // AL holds the composite key that CellChange_0 wrote, so the item is
                            // found by an id containing that text.
                            var mn = _dmKSData.Find(x => x.id.Contains(valueCol2ID));
                            if (mn != null)
                            {
                                if (!string.IsNullOrEmpty(mn.giatoithieu) && !string.IsNullOrEmpty(mn.giatoida))
                                {
                                    if (ConvertHelpers.ToNumber(cellCol210Double, ".") < ConvertHelpers.ToNumber(mn.giatoithieu, ".") - (ConvertHelpers.ToNumber(mn.giatoithieu, ".") * 20 / 100))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, t1 + i - 1, colThueTaiNguyen - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")), 0);
                                        FlagHasWanrning = 2;
                                    }
                                    if (ConvertHelpers.ToNumber(cellCol210Double, ".") > ConvertHelpers.ToNumber(mn.giatoida, "."))
                                    {
                                        HTKKFile.SetNodeBackGroundYellow(sView, t1 + i - 1, colThueTaiNguyen - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_38")));
                                        if (FlagHasWanrning != 2)
                                            FlagHasWanrning = 1;
                                    }
                                }
                            }
                        }
                    }

                    //Tong hop chi tieu
                    if (tables[j].TableName == "01_TAIN_1")
                    {
                        // After the rows, a 01_TAIN_1 table that carries data but has an empty
                        // header G cell (zero-based row t1 - 2) is an error.
                        string valueMoDuPhuong = sView.Cells[t1 - 2, col_KhaiThac - 1].Text.Trim();

                        if (string.IsNullOrEmpty(valueMoDuPhuong) && hasErr)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, t1 - 2, col_KhaiThac - 1, msg, 0);
                            FlagHasWanrning = 2;
                        }
                    }
                }
                // Tab colour follows the final flag: 2 is pink, 1 is yellow and 0 is white.
                if (FlagHasWanrning == 2)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (FlagHasWanrning == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Checks the appendix sheet and colours tab 1 by the same 0/1/2 rule as Validate_0. With
        /// no appendix model it returns at once and leaves the tab colour as it was. Otherwise
        /// every highlight is cleared first, then each table is checked at header level and row by
        /// row.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int FlagHasWanrning = 0;
            levelWarning.TryGetValue(1, out FlagHasWanrning);
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                if (ToKhaiInfo.SheetInfos[1] == null) return;
                HTKKCMCSheetInfo model = ToKhaiInfo.SheetInfos[1];

                int col_06_PL = HTKKFile.ColumnLettersToIndex("F");
                int colCmt30_PL = HTKKFile.ColumnLettersToIndex("AL");
                int col_7_PL = HTKKFile.ColumnLettersToIndex("C");
                int col_KhaiThac = HTKKFile.ColumnLettersToIndex("G");
                int col12_PL = HTKKFile.ColumnLettersToIndex("Q");
                int col201_PL = HTKKFile.ColumnLettersToIndex("V");
                int colIsKSGien = HTKKFile.ColumnLettersToIndex("AQ");
                int col19_PL = HTKKFile.ColumnLettersToIndex("S");

                int col201CQT_PL = HTKKFile.ColumnLettersToIndex("X");
                int col202MaCQT_PL = HTKKFile.ColumnLettersToIndex("Z");
                int col202CQT_PL = HTKKFile.ColumnLettersToIndex("AB");
                int colSanLuongKhaiThacTinhThue302_PL = HTKKFile.ColumnLettersToIndex("AA");
                int col18_PL = HTKKFile.ColumnLettersToIndex("AC");

                int col301_PL = HTKKFile.ColumnLettersToIndex("AE");
                int col302_PL = HTKKFile.ColumnLettersToIndex("AF");
                int col303_PL = HTKKFile.ColumnLettersToIndex("AG");
                int colCmt25_PL = HTKKFile.ColumnLettersToIndex("AP"); //CMT 25 - AP
                int colCmt26_PL = HTKKFile.ColumnLettersToIndex("AO"); //CMT 26 - AO

                //msg

                string msg = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].
                Cells[18, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                string msgMa1xx4 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].
                    Cells[12, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                string msgErr03 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].
               Cells[27, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                string msgErr051 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].
               Cells[31, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                string msgErr052 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].
                Cells[30, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                string msgErr0511 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].
               Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                string msgAboveZeroPleaseInput = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].
                Cells[33, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                string msgErr04 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].
                Cells[34, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                string msgVM = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].
                Cells[36, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                //remove validate
                foreach (HTKKCMCTableInfo table in ToKhaiInfo.SheetInfos[1].Tables)
                {
                    // Each data cell listed in RowsInfo and each header static cell has its
                    // highlight removed before any check, passing true to RemoveValidate.
                    int t1 = table.Location.DataLocationTemplateRowStart;
                    for (int j = 0; j < table.RowsValues.Count; j++)
                    {
                        foreach (HTKKCMCTableCellInfo cellInfo in table.RowsInfo.Cells)
                        {
                            HTKKFile.RemoveValidate(sView, t1 + j - 1, cellInfo.CellTemplate.ColIndex - 1, true);
                        }
                    }
                    int j2 = table.Header.StaticCells[1].CellTemplate.RowIndex; //row header
                    foreach (HTKKCMCCellInfo cell in table.Header.StaticCells)
                    {
                        HTKKFile.RemoveValidate(sView, j2 - 1, cell.CellTemplate.ColIndex - 1, true);
                    }
                }

                foreach (HTKKCMCTableInfo table in ToKhaiInfo.SheetInfos[1].Tables)
                {
                    int j2 = table.Header.StaticCells[0].CellTemplate.RowIndex; //row header

                    var val2 = sView.Cells[j2 - 1, col_KhaiThac - 1].Text.Trim();

                    // errRows holds the rows, across all appendix tables, whose header G text
                    // equals this table's. The header checks below are exclusive: empty, then
                    // shared with another table, then fewer than two rows, then no type 01 or no
                    // type 02 row. Only the first failing check is marked. Example: three rows,
                    // all of type 01, fail the last check and get msgErr03.
                    List<int> errRows = GeneralFunctions.GetRowIndexInSViewByCompareHeader(sView, ToKhaiInfo.SheetInfos[1].Tables, col_KhaiThac, val2);

                    //Kiem tra null
                    if (string.IsNullOrEmpty(val2.ToString().Trim()))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, j2 - 1, col_KhaiThac - 1, msg, 0);
                        FlagHasWanrning = 2;
                    }
                    else if (errRows.Count > 1)//Kiem tra trung
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, j2 - 1, col_KhaiThac - 1, msgErr04, 0);
                        FlagHasWanrning = 2;
                    }
                    else if (table.RowsValues.Count < 2)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, j2 - 1, col_KhaiThac - 1, msgErr03, 0);
                        FlagHasWanrning = 2;
                    }
                    else if (table.RowsValues.Count >= 2)
                    {
                        List<int> rowAirs = GeneralFunctions.GetRowIndexInSViewByCompare(sView, table, colMaLoai_PL, "01");
                        List<int> rowVpdhs = GeneralFunctions.GetRowIndexInSViewByCompare(sView, table, colMaLoai_PL, "02");
                        if (rowAirs.Count < 1 || rowVpdhs.Count < 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, j2 - 1, col_KhaiThac - 1, msgErr03, 0);
                            FlagHasWanrning = 2;
                        }
                    }

                    //Kiem tra ma so thue
                    object Col06Val = sView.Cells[j2 - 1, col12_PL - 1].Value;
                    // The code in Q is checked by its trimmed length. Five characters go to
                    // CheckMaSoThue5So, and 10, 13 or 14 characters go to CheckMaSoThue. Any other
                    // length is an error, and an empty value gets the required-field message.
                    // Example: a 12-character value is rejected without calling either checker.
                    if (Col06Val == null || string.IsNullOrEmpty(Col06Val.ToString().Trim()))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, j2 - 1, col12_PL - 1, msg, 0);
                        FlagHasWanrning = 2;
                    }
                    else if (Col06Val != null && !string.IsNullOrEmpty(Col06Val.ToString().Trim())
                        && Col06Val.ToString().Trim().Length == 5
                        && !ValidateBase.CheckMaSoThue5So(Col06Val.ToString().Trim()))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, j2 - 1, col12_PL - 1, msgAboveZeroPleaseInput, 0);
                        FlagHasWanrning = 2;
                    }
                    else if (Col06Val != null && !string.IsNullOrEmpty(Col06Val.ToString().Trim())
                        && (Col06Val.ToString().Trim().Length == 10 || Col06Val.ToString().Trim().Length == 13 || Col06Val.ToString().Trim().Length == 14)
                        && !ValidateBase.CheckMaSoThue(Col06Val.ToString().Trim()))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, j2 - 1, col12_PL - 1, msgAboveZeroPleaseInput, 0);
                        FlagHasWanrning = 2;
                    }
                    else if (Col06Val != null && !string.IsNullOrEmpty(Col06Val.ToString().Trim())
                        && Col06Val.ToString().Trim().Length != 5 && Col06Val.ToString().Trim().Length != 10
                        && Col06Val.ToString().Trim().Length != 13 && Col06Val.ToString().Trim().Length != 14)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, j2 - 1, col12_PL - 1, msgAboveZeroPleaseInput, 0);
                        FlagHasWanrning = 2;
                    }

                    double cmt25 = Convert.ToDouble(sView.Cells[j2 - 1, col302_PL - 1].Value);
                    if (cmt25 != 100)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, j2 - 1, col302_PL - 1, msgErr052, 0);
                        FlagHasWanrning = 2;
                    }

                    //loop rows
                    int t1 = table.Location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> listRowValue = table.RowsValues;
                    for (int i = 0; i < listRowValue.Count; i++)
                    {
                        // Every row needs both F and AL. V, S, Z and AA are required only while
                        // unlocked, so columns locked by the type rules are not demanded.
                        string MaLoaiVal = sView.Cells[t1 + i - 1, colMaLoai_PL - 1].Text.Trim();
                        string LoaiVal = sView.Cells[t1 + i - 1, colLoai_PL - 1].Text.Trim();
                        string Col7DetailVal = sView.Cells[t1 + i - 1, col_7_PL - 1].Text.Trim();
                        string Col201Val = sView.Cells[t1 + i - 1, col_KhaiThac - 1].Text.Trim();
                        string Col201DetailVal = sView.Cells[t1 + i - 1, col201_PL - 1].Text.Trim();
                        string Col19DetailVal = sView.Cells[t1 + i - 1, col19_PL - 1].Text.Trim();
                        string Col201CQTDetailVal = sView.Cells[t1 + i - 1, col201CQT_PL - 1].Text.Trim();
                        string ColMa305DetailVal = sView.Cells[t1 + i - 1, col202MaCQT_PL - 1].Text.Trim();
                        string Col302DetailVal = sView.Cells[t1 + i - 1, colSanLuongKhaiThacTinhThue302_PL - 1].Text.Trim();
                        double Col301Double = Convert.ToDouble(sView.Cells[t1 + i - 1, col301_PL - 1].Value);
                        double Col302Double = Convert.ToDouble(sView.Cells[t1 + i - 1, col302_PL - 1].Value);
                        string ColCmt25DetailVal = sView.Cells[t1 + i - 1, colCmt25_PL - 1].Text.Trim();
                        string ColCmt26DetailVal = sView.Cells[t1 + i - 1, colCmt26_PL - 1].Text.Trim();

                        if (string.IsNullOrEmpty(LoaiVal) || string.IsNullOrEmpty(MaLoaiVal))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, t1 + i - 1, colLoai_PL - 1, msg, 0);
                            FlagHasWanrning = 2;
                        }

                        if (string.IsNullOrEmpty(Col201DetailVal) && !sView.Cells[t1 + i - 1, col201_PL - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, t1 + i - 1, col201_PL - 1, msg, 0);
                            FlagHasWanrning = 2;
                        }

                        if (string.IsNullOrEmpty(Col19DetailVal) && !sView.Cells[t1 + i - 1, col19_PL - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, t1 + i - 1, col19_PL - 1, msg, 0);
                            FlagHasWanrning = 2;
                        }
                        if (string.IsNullOrEmpty(ColMa305DetailVal) && !sView.Cells[t1 + i - 1, col202MaCQT_PL - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, t1 + i - 1, col202MaCQT_PL - 1, msg, 0);
                            FlagHasWanrning = 2;
                        }
                        if (string.IsNullOrEmpty(Col302DetailVal) && !sView.Cells[t1 + i - 1, colSanLuongKhaiThacTinhThue302_PL - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, t1 + i - 1, colSanLuongKhaiThacTinhThue302_PL - 1, msg, 0);
                            FlagHasWanrning = 2;
                        }

                        //check trung
                        if (!string.IsNullOrEmpty(ColCmt25DetailVal))
                        {
                            // Rows with an AP value are compared on AP, AO, V, S, Z and AA. When
                            // more than one row matches, the header G and Q cells and this row's
                            // V, S, Z and AA cells are marked with msgVM.
                            List<int> IndexOfColCheck = new List<int>();
                            IndexOfColCheck.Add(colCmt25_PL);
                            IndexOfColCheck.Add(colCmt26_PL);
                            IndexOfColCheck.Add(col201_PL);
                            IndexOfColCheck.Add(col19_PL);
                            IndexOfColCheck.Add(col202MaCQT_PL);
                            IndexOfColCheck.Add(colSanLuongKhaiThacTinhThue302_PL);
                            List<string> compareVal = new List<string>();

                            compareVal.Add(ColCmt25DetailVal);
                            compareVal.Add(ColCmt26DetailVal);
                            compareVal.Add(Col201DetailVal);
                            compareVal.Add(Col19DetailVal);
                            compareVal.Add(ColMa305DetailVal);
                            compareVal.Add(Col302DetailVal);

                            List<int> errRow = GeneralFunctions.GetRowIndexInSViewByCompares(sView, table, IndexOfColCheck, compareVal);
                            if (errRow.Count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, j2 - 1, col_KhaiThac - 1, msgVM, 0);
                                HTKKFile.SetNodeBackGroundPink(sView, j2 - 1, col12_PL - 1, msgVM, 0);
                                HTKKFile.SetNodeBackGroundPink(sView, t1 + i - 1, col201_PL - 1, msgVM, 0);
                                HTKKFile.SetNodeBackGroundPink(sView, t1 + i - 1, col19_PL - 1, msgVM, 0);
                                HTKKFile.SetNodeBackGroundPink(sView, t1 + i - 1, col202MaCQT_PL - 1, msgVM, 0);
                                HTKKFile.SetNodeBackGroundPink(sView, t1 + i - 1, colSanLuongKhaiThacTinhThue302_PL - 1, msgVM, 0);
                                FlagHasWanrning = 2;
                            }
                        }
                    }
                }

                if (FlagHasWanrning == 2)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (FlagHasWanrning == 1)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the children of the catalog item whose Value is maMo and tenMo joined by ###,
        /// mapping each child's first column to its second. Example: maMo "M1" and tenMo "A" look
        /// for "M1###A", and a child "K1###x" adds K1 → x. An unknown pair returns an empty map,
        /// and an exception returns whatever was gathered so far.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSanTuMaMo(string maMo, string tenMo)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            try
            {
                string path = FOLDER_DM + @"\DM_MO_KHOANG_SAN.xml";
                if (nodeListDmMoKhoangSan == null)
                {
                    XmlDocument doc = new XmlDocument();

                    // A missing file gives null only on the first call; once the nodes are cached,
                    // the file is not checked again.
                    if (!File.Exists(path)) return null;
                    doc.Load(path);
                    nodeListDmMoKhoangSan = doc.GetElementsByTagName("Item");
                }

                string val = maMo + "###" + tenMo;

                var root = nodeListDmMoKhoangSan.Cast<XmlNode>().FirstOrDefault(n => n.Attributes["Value"].InnerText == val);
                if (root == null) return dic;

                foreach (XmlNode item in root.ChildNodes)
                {
                    var xx = item.Attributes["Value"].Value.Trim();
                    string[] cols = Regex.Split(xx, @"###");
                    string c2 = cols[0];
                    string c3 = cols[1];

                    // A repeated first column keeps the value of its first occurrence.
                    if (!dic.ContainsKey(c2))
                    {
                        dic.Add(c2, c3);
                    }
                }
                return dic;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return dic;
            }
        }

        /// <summary>
        /// Reloads DM_MO_KHOANG_SAN.xml on every call and looks under the first dm_mo_khoang_san
        /// element only, since each path through the loop body returns. It finds the child whose ma
        /// equals maMo, then that child's child whose ten equals tenKhoangSan, and returns its
        /// trimmed ma. A missing file, mine or name gives null; no such element, or an exception,
        /// gives an empty string.
        /// </summary>
        public string GetMaKhoangSan(string maMo, string tenKhoangSan)
        {
            try
            {
                string path = FOLDER_DM + @"\DM_MO_KHOANG_SAN.xml";
                XmlDocument doc = new XmlDocument();

                if (!File.Exists(path)) return null;
                doc.Load(path);
                XmlNodeList list = doc.GetElementsByTagName("dm_mo_khoang_san");
                foreach (XmlNode node in list)
                {
                    var root = node.ChildNodes.Cast<XmlNode>().FirstOrDefault(n => n.Attributes["ma"].InnerText == maMo);
                    if (root == null) return null;
                    var rootM = root.ChildNodes.Cast<XmlNode>().FirstOrDefault(n => n.Attributes["ten"].InnerText == tenKhoangSan);
                    if (rootM == null) return null;
                    return rootM.Attributes["ma"].Value.Trim();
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
        /// Builds the catalog from the Cell elements of an XML file. Each Value is split on ### and
        /// kept only when its last column is "1". Column 1 becomes the key, column 2 the display
        /// name, and the whole array the detail entry. Example: "9###C1###Sand###t###5###0###1"
        /// gives key C1 and name Sand. A repeated key makes Add throw, and the method then logs,
        /// returns null and leaves both fields unchanged.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSan(string pathFile)
        {
            try
            {
                if (dicDMKhoangSanChiTietTem.Count > 0) return dicDMKhoangSanChiTietTem;
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> iNfo = new Dictionary<string, string>();

                XmlDocument doc = new XmlDocument();
                doc.Load(pathFile);
                XmlNodeList listChi = doc.GetElementsByTagName("Cell");

                foreach (XmlNode item in listChi)
                {
                    var xx = item.Attributes["Value"].Value;
                    string[] cols = Regex.Split(xx, @"###");
                    string c2 = cols[1];
                    string c3 = cols[2];
                    if (cols[cols.Length - 1] == "1")
                    {
                        iNfo.Add(c2, c3);
                        dic.Add(c2, cols);
                    }
                }
                dicDMKhoangSanChiTiet = dic;
                dicDMKhoangSanChiTietTem = iNfo;
                return dicDMKhoangSanChiTietTem;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Builds the catalog from a list of catalog paths in four stages. It gathers items from
        /// new-format (serialized) or old-format (XML) sources, splits items that have area prices,
        /// and resolves items sharing a name. It then keys each item as
        /// id_ma_thuesuat_giatoithieu_cqtgia and fills dicDMKhoangSanChiTiet,
        /// dicDMKhoangSanChiTietTem and _dmKSData together. A null or empty path list returns null
        /// after _dmKSData has been emptied.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSanNew(List<HTKKDanhmuc.PathDm> pathDms, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                if (dicDMKhoangSanChiTietTem.Count > 0) return dicDMKhoangSanChiTietTem;
                _dmKSData = new List<HTKKDanhmuc.CatalogItem>();

                HTKKDanhmuc.CatalogItem item = null;
                List<HTKKDanhmuc.CatalogItem> _dmData = new List<HTKKDanhmuc.CatalogItem>();
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> iNfo = new Dictionary<string, string>();

                Serializer serializer = new Serializer();

                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }
                foreach (HTKKDanhmuc.PathDm pathDm in pathDms)
                {
                    if (pathDm == null)
                    {
                        continue;
                    }

                    // New-format entries contribute their price-file paths even when their data
                    // paths are missing and the entry itself is skipped.
                    if (pathDm.dmNew)
                    {
                        //don gia tinh
                        if (pathDm.pathDonGiaTinh != null && pathDm.pathDonGiaTinh.Count > 0)
                        {
                            foreach (string p in pathDm.pathDonGiaTinh)
                            {
                                // Find returns null when the path is not yet listed, so each path
                                // is added once.
                                var pr = pathDonGiaTinh.Find(o => o.Equals(p));

                                if (HTKKFormater.isNullString(pr)) pathDonGiaTinh.Add(p);
                            }
                        }

                        //ds
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) || HTKKFormater.isNullString(pathDm.pathSaveInt))
                        {
                            continue;
                        }

                        // The saved data file is preferred and pathSaveInt is the fallback; its
                        // text is deserialized as the configuration.
                        string str1 = pathDm.pathSaveDataFile;
                        if (!File.Exists(str1)) str1 = pathDm.pathSaveInt;

                        //cau hinh
                        string dmconStr = File.ReadAllText(str1);
                        HTKKDanhmuc.dmconfig _dmconfig = serializer.Deserialize<HTKKDanhmuc.dmconfig>(dmconStr);

                        //danh muc
                        string dmStr = File.ReadAllText(pathDm.pathDataDm);
                        HTKKDanhmuc.danhmuc _dmData1 = serializer.Deserialize<HTKKDanhmuc.danhmuc>(dmStr);

                        if (_dmData1 != null && _dmData1.items.Count > 0 && _dmconfig != null && _dmconfig.dmcfs.Count > 0)
                        {
                            List<HTKKDanhmuc.CatalogItem> items = _dmData1.items;

                            HTKKDanhmuc.CatalogConfigEntry dmcf_ = null;
                            // The first configuration entry whose type equals the data's type is
                            // used.
                            foreach (HTKKDanhmuc.CatalogConfigEntry dm in _dmconfig.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(dm.type) && dm.type.Equals(_dmData1.type))
                                {
                                    dmcf_ = dm;
                                    break;
                                }
                            }

                            // No matching configuration entry, or one without cells, returns null
                            // for the whole call. Sources already read are dropped, and the
                            // dictionaries keep their previous contents.
                            if (dmcf_ == null || dmcf_.cells == null || dmcf_.cells.Count == 0) return null;

                            for (int i = 0; i < items.Count; i++)
                            {
                                item = items[i];

                                // An empty active list keeps every item; otherwise an item is kept
                                // only when "~id~" occurs in it. Example: active "~3~17~" keeps id
                                // 17 and rejects id 7, because the tildes stop "7" from matching
                                // inside "17".
                                if (HTKKFormater.isNullString(dmcf_.active))
                                {
                                    _dmData.Add(item);
                                }
                                else
                                {
                                    if (dmcf_.active.IndexOf("~" + item.id + "~") > -1)
                                    {
                                        _dmData.Add(item);
                                    }
                                }
                            }
                        }
                    }
                    else //danh muc cu
                    {
                        // Old-format rows are kept when their last ### column is "1". Columns 0 to
                        // 4 become id, ma, ten, dvt and thuesuat, so giatoithieu, cqtgia and
                        // matieumuc stay unset.
                        string pathDmDataBieu = pathDm.pathSaveDataFileOld;

                        if (!File.Exists(pathDmDataBieu)) pathDmDataBieu = pathDm.pathSaveIntOld;

                        XmlDocument doc = new XmlDocument();
                        doc.Load(pathDmDataBieu);
                        XmlNodeList listChi = doc.GetElementsByTagName("Cell");

                        foreach (XmlNode item1 in listChi)
                        {
                            var xx = item1.Attributes["Value"].Value;

                            string[] cols = Regex.Split(xx, @"###");

                            if (cols[cols.Length - 1] == "1")
                            {
                                item = new HTKKDanhmuc.CatalogItem();
                                item.id = cols[0];
                                item.ma = cols[1];
                                item.ten = cols[2];
                                item.dvt = cols[3];
                                item.thuesuat = cols[4];
                                _dmData.Add(item);
                            }
                        }
                    }
                }

                if (_dmData != null && _dmData.Count > 0)
                {
                    // Each item that has area price entries is replaced, in a copy, by one clone
                    // per entry carrying that entry's cqtgia, inserted where the original stood.
                    // Example: an item at position 2 with three area prices becomes clones at
                    // positions 2, 3 and 4, and the items after it move down by two.
                    var dmGetByAreaList = GeneralFunctions.getDmTaiNguyenForTinh(pathDonGiaTinh, PeriodInfo);
                    List<HTKKDanhmuc.CatalogItem> _bkDmDataCopy = Serializer.DeepCopy<List<HTKKDanhmuc.CatalogItem>>(_dmData);

                    if (dmGetByAreaList != null && dmGetByAreaList.Count > 0)
                    {
                        foreach (HTKKDanhmuc.CatalogItem iT in _dmData)
                        {
                            List<HTKKDanhmuc.CatalogItem> areaPrices = dmGetByAreaList.FindAll(obj => obj.id.Equals(iT.id));
                            if (areaPrices != null && areaPrices.Count > 0)
                            {
                                HTKKDanhmuc.CatalogItem itemDelete = _bkDmDataCopy.Find(obj => obj.id == iT.id);
                                int index = _bkDmDataCopy.FindIndex(obj => obj.id == iT.id);
                                if (itemDelete != null)
                                {
                                    _bkDmDataCopy.Remove(itemDelete);
                                }
                                for (int i = 0; i < areaPrices.Count; i++)
                                {
                                    HTKKDanhmuc.CatalogItem temp = Serializer.DeepCopy<HTKKDanhmuc.CatalogItem>(iT);
                                    temp.cqtgia = areaPrices[i].cqtgia;
                                    _bkDmDataCopy.Insert(index + i, temp);
                                }
                            }
                        }
                        _dmData = Serializer.DeepCopy<List<HTKKDanhmuc.CatalogItem>>(_bkDmDataCopy);
                    }

                    List<HTKKDanhmuc.CatalogItem> list2Tmp = new List<HTKKDanhmuc.CatalogItem>();

                    // Items sharing a name are resolved by getTaiNguyenForCombobox. When it
                    // returns null, only the first item of that name is kept, unchanged and
                    // without the level indent; the others are dropped. Kept items with a numeric
                    // level get addSpace(level) prefixed to their name.
                    foreach (HTKKDanhmuc.CatalogItem ips in _dmData)
                    {
                        string ten = ips.ten;

                        List<HTKKDanhmuc.CatalogItem> sameNameItems = _dmData.FindAll(obj => obj.ten.Equals(ten));

                        item = Serializer.DeepCopy<HTKKDanhmuc.CatalogItem>(ips);

                        if (sameNameItems != null && sameNameItems.Count > 1)
                        {
                            item = GeneralFunctions.getTaiNguyenForCombobox(item, sameNameItems);

                            if (item == null && ips.id == sameNameItems[0].id)
                            {
                                list2Tmp.Add(Serializer.DeepCopy<HTKKDanhmuc.CatalogItem>(ips));
                            }
                        }

                        if (item != null)
                        {
                            if (!HTKKFormater.isNullString(item.level) && HTKKFormater.IsNumber(item.level))
                            {
                                item.ten = HTKKFile.addSpace(ConvertHelpers.ConvertToInt(item.level, 0)) + item.ten;
                            }

                            list2Tmp.Add(item);
                        }
                    }

                    for (int i = 0; i < list2Tmp.Count; i++)
                    {
                        item = Serializer.DeepCopy<HTKKDanhmuc.CatalogItem>(list2Tmp[i]);
                        // Key example: id 7, ma A1, thuesuat 10, giatoithieu 200 and cqtgia 350
                        // give "7_A1_10_200_350". An unset part leaves an empty segment, as in
                        // "7_A1_10__350". Index 5 is always "0" and index 6 always "1". A key
                        // already present is skipped, so only its first item reaches the three
                        // collections.
                        string key = item.id + "_" + item.ma + "_" + item.thuesuat + "_" + item.giatoithieu + "_" + item.cqtgia;
                        string[] arrValue = new string[] { key, item.ma, item.ten, item.dvt, item.thuesuat, "0", "1", item.matieumuc };

                        // The stored item's id becomes the key, which is what getDonGia and
                        // Validate_0 search by.
                        item.id = key;

                        if (!dic.ContainsKey(key))
                        {
                            string col2 = arrValue[2];
                            iNfo.Add(key, col2);

                            dic.Add(key, arrValue);

                            _dmKSData.Add(item);
                        }
                    }
                }

                dicDMKhoangSanChiTiet = dic;
                dicDMKhoangSanChiTietTem = iNfo;
                return dicDMKhoangSanChiTietTem;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the list object itself, so later changes made through it are seen by getDonGia
        /// and Validate_0. A later GetDMKhoangSanNew call that gets past the cache replaces the
        /// field with a new list.
        /// </summary>
        public List<HTKKDanhmuc.CatalogItem> GetItemDm_GetDMKhoangSan()
        {
            return _dmKSData;
        }

        /// <summary>
        /// Numbers the Item elements of the file from 1 and maps each number to its lowercase value
        /// attribute. Example: three Items give keys "1", "2" and "3" in document order. An error,
        /// such as an Item without that attribute, returns null and leaves the cache empty.
        /// </summary>
        public Dictionary<string, string> GetDMDonVi(string pathFile)
        {
            try
            {
                if (dicDMDonVi.Count > 0) return dicDMDonVi;

                Dictionary<string, string> dic = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.Load(pathFile);
                XmlNodeList listChi = doc.GetElementsByTagName("Item");
                int index = 0;

                foreach (XmlNode item in listChi)
                {
                    var c2 = item.Attributes["value"].Value;

                    index++;
                    dic.Add(index.ToString(), c2);
                }

                dicDMDonVi = dic;
                return dic;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        public void ExportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo
            , XmlNode xmlNode)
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
        /// Runs after an import. It refreshes sheet 0 child rows and re-derives E, AN and the AA
        /// lock from the catalog by the name in G, then copies AA into AO. It also refreshes the
        /// appendix child-row pairs and, last, writes both sheets back into the model through
        /// UpdateFromSViewToSInfo, so the model receives every value set here. Without a loaded
        /// catalog no row matches, and E, AN and the locks keep their imported state.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // The names differ from CellChange_0: here G is indexCol4, E is indexCol1, AA is
                // indexCol11 and AO is indexCol28.
                int indexCol4 = HTKKFile.ColumnLettersToIndex("G");
                int indexCol1 = HTKKFile.ColumnLettersToIndex("E");
                int indexCol26 = HTKKFile.ColumnLettersToIndex("AN");
                int indexCol11 = HTKKFile.ColumnLettersToIndex("AA");

                int indexCol28 = HTKKFile.ColumnLettersToIndex("AO");
                int indexCol18 = HTKKFile.ColumnLettersToIndex("AR");

                //FPSP
                SheetView model = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo synevelSheetInfo = ToKhaiInfo.SheetInfos[0];
                List<HTKKCMCTableInfo> tables = synevelSheetInfo.Tables;

                SheetView model2 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo synevelSheetInfo2 = ToKhaiInfo.SheetInfos[1];

                int t1 = tables[0].Location.DataLocationTemplateRowStart;

                // Only the first table's rows go through SetLaiDongCon here, passed as one-based
                // rows t1 + i.
                for (int i = 0; i < tables[0].RowsValues.Count; i++)
                {
                    GeneralFunctions.SetLaiDongCon(model, ToKhaiInfo.SheetInfos[0], 0, t1 + i, indexCol4, indexCol18, 0);
                }

                foreach (HTKKCMCTableInfo table in tables)
                {
                    int r1 = table.Location.DataLocationTemplateRowStart; // start row
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        KeyValuePair<string, string[]> firstOrDefaultCol2;
                        var valueCol2Ma = model.Cells[r1 + i - 1, indexCol4 - 1].Value;

                        if (valueCol2Ma != null)
                        {
                            firstOrDefaultCol2 = dicDMKhoangSanChiTiet.FirstOrDefault(x => x.Value.Length > 1 && x.Value[2].ToString().Trim() == valueCol2Ma.ToString().Trim());
                            if (!string.IsNullOrEmpty(firstOrDefaultCol2.Key))
                            {
                                if (firstOrDefaultCol2.Value.Length > 1)
                                {
                                    model.Cells[r1 + i - 1, indexCol1 - 1].Text = firstOrDefaultCol2.Value[1];
                                    model.Cells[r1 + i - 1, indexCol26 - 1].Text = firstOrDefaultCol2.Value.Length > 7 ? firstOrDefaultCol2.Value[7] : "";

                                    if (firstOrDefaultCol2.Value[5] == "1" || firstOrDefaultCol2.Value[1] == "1101")
                                    {
                                        model.Cells[r1 + i - 1, indexCol11 - 1].Locked = false;
                                        HTKKFile.RemoveValidate(model, r1 + i - 1, indexCol11 - 1);
                                    }
                                    else
                                    {
                                        model.Cells[r1 + i - 1, indexCol11 - 1].Locked = true;
                                        HTKKFile.RemoveValidateBackGround(model, r1 + i - 1, indexCol11 - 1);
                                    }
                                }
                            }
                        }
                    }
                }

                // AO receives AA's value for every row, matching the copy CellChange_0 keeps in AO
                // and restores to AA when V is edited.
                for (int i = 0; i < tables.Count; i++)
                {
                    int r1 = tables[i].Location.DataLocationTemplateRowStart; // START ROW
                    for (int j = 0; j < tables[i].RowsValues.Count; j++)
                    {
                        model.Cells[r1 + j - 1, indexCol28 - 1].Value = model.Cells[r1 + j - 1, indexCol11 - 1].Value;
                    }
                }

                // The appendix steps run only when an appendix model exists.
                if (synevelSheetInfo2 != null)
                {
                    GeneralFunctions.SetLaiDongCon(model2, synevelSheetInfo2, -1, -1, col05Header_PL, col05DongCon_PL, 0);
                    GeneralFunctions.SetLaiDongCon(model2, synevelSheetInfo2, -1, -1, col06Header_PL, col06DongCon_PL, 0);
                    GeneralFunctions.SetLaiDongCon(model2, synevelSheetInfo2, -1, -1, col10Header_PL, col10DongCon_PL, 0);
                }

                foreach (HTKKCMCTableInfo table in tables)
                {
                    int r2Table = table.Location.DataLocationTemplateRowStart; // START ROW

                    for (int i = 0; i < table.RowsValues.Count; i++)
                        GeneralFunctions.UpdateFromSViewToSInfo(model, r2Table + i, -1, table.RowsInfo, table);
                }

                if (synevelSheetInfo2 != null)
                {
                    foreach (HTKKCMCTableInfo table in synevelSheetInfo2.Tables)
                    {
                        int r2Table = table.Location.DataLocationTemplateRowStart; // START ROW

                        for (int i = 0; i < table.RowsValues.Count; i++)
                            GeneralFunctions.UpdateFromSViewToSInfo(model2, r2Table + i, -1, table.RowsInfo, table);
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
        /// Returns the cqtgia price of the item found by ma. It returns 0 when ma is empty, the
        /// catalog is empty, nothing matches, or cqtgia is not above 0. Example: an item with
        /// cqtgia 350 gives 350, and one with cqtgia 0 gives 0.
        /// </summary>
        public double getDonGia(string ma)
        {
            double result = 0;
            try
            {
                if (!HTKKFormater.isNullString(ma) && _dmKSData != null && _dmKSData.Count > 0)
                {
                    var item = _dmKSData.Find(x => x.id == ma) ?? _dmKSData.Find(x => x.id.Contains(ma));

                    if (item != null)
                    {
                        if (ConvertHelpers.ToNumber(item.cqtgia, ".") > 0)
                        {
                            result = ConvertHelpers.ConvertToDouble1(ConvertHelpers.ToNumber(item.cqtgia, "."));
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

        public void TinhTongCot_4_8_9_10(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            HTKKCMCCellInfo cellInfo;

            int col22 = HTKKFile.ColumnLettersToIndex("S");
            int col227 = HTKKFile.ColumnLettersToIndex("AG");
            int col230 = HTKKFile.ColumnLettersToIndex("AJ");
            int col231 = HTKKFile.ColumnLettersToIndex("AK");

            string path4 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/BangChiTietTNguyen/tongSanLuong";
            string path8 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/BangChiTietTNguyen/tongThuePhaiNop";
            string path9 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/BangChiTietTNguyen/tongThuePhaiNop1";
            string path10 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/BangChiTietTNguyen/tongThuePhaiNop2";

            cellInfo = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path4));
            HTKKCMCCellInfo cellInfo8 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path8));
            HTKKCMCCellInfo cellInfo9 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path9));
            HTKKCMCCellInfo cellInfo10 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path10));

            double sum4 = 0;
            double sum8 = 0;
            double sum9 = 0;
            double sum10 = 0;

            List<HTKKCMCTableInfo> tables = ToKhaiInfo.SheetInfos[0].Tables;
            foreach (HTKKCMCTableInfo table in tables)
            {
                int r1 = table.Location.DataLocationTemplateRowStart; // start row
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    var val4 = Convert.ToDouble(sView.Cells[r1 + i - 1, col22 - 1].Value);
                    sum4 += val4;

                    var val8 = Convert.ToDouble(sView.Cells[r1 + i - 1, col227 - 1].Value);
                    sum8 += val8;

                    var val9 = Convert.ToDouble(sView.Cells[r1 + i - 1, col230 - 1].Value);
                    sum9 += val9;

                    var val10 = Convert.ToDouble(sView.Cells[r1 + i - 1, col231 - 1].Value);
                    sum10 += val10;
                }
            }

            sView.Cells[cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1].Value = sum4;
            sView.Cells[cellInfo8.CellTemplate.RowIndex - 1, cellInfo8.CellTemplate.ColIndex - 1].Value = sum8;
            sView.Cells[cellInfo9.CellTemplate.RowIndex - 1, cellInfo9.CellTemplate.ColIndex - 1].Value = sum9;
            sView.Cells[cellInfo10.CellTemplate.RowIndex - 1, cellInfo10.CellTemplate.ColIndex - 1].Value = sum10;
        }

        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // The flag follows the appendix held when AutoBindData_0 ran, not the ToKhaiInfo
                // passed to this call.
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc[1], cellCoPhuLuc[0]].Value = _ToKhaiInfo.SheetInfos[1] != null ? 1 : 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Rewrites the AM_11 appendix flag from _ToKhaiInfo by the same rule ClearData_1 applies.
        /// If AutoBindData_0 has not stored a model yet, the resulting exception is only logged.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc[1], cellCoPhuLuc[0]].Value = _ToKhaiInfo.SheetInfos[1] != null ? 1 : 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// For table 01_1_TAIN_1 of the appendix, calls LockUnLockCol on column S of each row,
        /// passing rows one-based. Rows whose AL type is 01 get true, false, and all others get
        /// false, false. Without an appendix model nothing is done.
        /// </summary>
        public void LockCell(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            HTKKCMCSheetInfo synevelSheetInfo = ToKhaiInfo.SheetInfos[1];
            if (synevelSheetInfo == null) return;

            foreach (HTKKCMCTableInfo table in synevelSheetInfo.Tables)
            {
                if (table.TableName == "01_1_TAIN_1")
                {
                    int r1 = table.Location.DataLocationTemplateRowStart; // start row
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        if (sView.Cells[r1 + i - 1, colMaLoai_PL - 1].Text.Trim() == "01")
                        {
                            GeneralFunctions.LockUnLockCol(sView, r1 + i, col8_PL, true, false);
                        }
                        else
                            GeneralFunctions.LockUnLockCol(sView, r1 + i, col8_PL, false, false);
                    }
                }
            }
        }

        #endregion User-defined functions implementation.
    }
}
