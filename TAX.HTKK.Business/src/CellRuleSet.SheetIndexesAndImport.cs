/*
 * Adjusts a multi-sheet tax declaration held in a FarPoint spread after XML import, so that cells
 * derived from other cells are consistent again. FinishImportXML is the entry point. For each of
 * the 03_3a, 03_3b, 03_3d, 03_8b and 03_8c sheets that is present, it fills blank percentage
 * cells, recalculates the tax-office cells from the incentive code, processes child rows, and
 * rebuilds the 8C summary table; it then sets the ct04 name on sheet 0. Sheet positions come from
 * the idx fields, which index ToKhaiInfo.SheetInfos and winFpSpread.Sheets alike. The two 8C key
 * lists are shared state: UpdateChoTongTheoTinhDuLieuCu_Pl03_8C replaces the old-key list, and
 * Refresh_15 clears both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CellRuleSet
    {
        // Id các sheet
        private int idxToKhai = 0;

        /// <summary>
        /// The same number selects a sheet both in HTKKCMCToKhaiInfo.SheetInfos and in
        /// FpSpread.Sheets, so these values must follow the sheet order of the loaded template;
        /// FinishImportXML and TinhTongTheoTinh_Pl03_8C depend on that pairing.
        /// </summary>
        private int idxPL03_1a = 1;
        private int idxPL03_1b = 2;
        private int idxPL03_1c = 3;
        private int idxPL03_2 = 4;
        private int idxPL03_3a = 5;
        private int idxPL03_3b = 6;
        private int idxPL03_3c = 7;
        private int idxPL03_3d = 8;
        private int idxPL03_4 = 9;
        private int idxPL03_5 = 10;
        private int idxPL03_6 = 11;
        private int idxPL03_8 = 12;
        private int idxPL03_8a = 13;
        private int idxPL03_8b = 14;
        private int idxPL03_8c = 15;
        private int idxPL03_9 = 16;
        private int idxPL03_01GDLK_ND132 = 17;
        private int idxPL03_02GDLK_ND132 = 18;
        private int idxPL03_03GDLK_ND132 = 19;
        private int idxPL03_04GDLK_ND132 = 20;
        private int idxPL03_ND92 = 21;

        /// <summary>
        /// Compared with the uuDai_ma header text in the TinhLaiCQTTheoUuDai methods; only on an
        /// exact match do rows take the tax-office values typed in the sheet header instead of
        /// those from the TTinChung argument.
        /// </summary>
        private string UU_DAI_KHAC_TINH = "02";

        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        /// <summary>
        /// Both start null and are passed by FinishImportXML to the TinhLaiCQTTheoUuDai methods,
        /// whose branch for codes other than "02" reads _TTinChung members, so _TTinChung must be
        /// assigned before an import carrying such a code.
        /// </summary>
        private HTKKCMCTTinChungInfo _TTinChung = null;
        private HTKKPeriodInfo _PeriodInfo = null;

        //Danh dnh cc cp key_row gia sheet 1 v sheet 8c
        private List<String> _listKeyAndRowTo_Pl01_8C = new List<String>();
        //Danh dnh key_row csdl c ca sheet 8c
        private List<String> _listRowAndKeyOld_Pl01_8C = new List<String>();

        /// <summary>
        /// Opaque gray (alpha 255, RGB 192) for locked cells; the editable color has alpha 0, so it
        /// is fully transparent.
        /// </summary>
        private static Color lockCellBackColor = Color.FromArgb(255, 192, 192, 192);
        private static Color editableCellBackColor = Color.FromArgb(0, 0, 0, 0);

        //Hm sau khi import xml s diu chnh li 1 s gi tr cho ph hp
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Any exception from any step is logged under this method's name and swallowed, so a
            // failure on one sheet leaves the earlier sheets already adjusted, skips every later
            // step, and reports nothing to the caller.
            try
            {
                // A null SheetInfos entry means that sheet is absent from the declaration; each
                // sheet's block is skipped independently of the others.
                if (ToKhaiInfo.SheetInfos[idxPL03_3a] != null)
                {
                    // ColumnLettersToIndex results and template row numbers are both reduced by
                    // one before indexing Cells, so they are handled here as one-based.
                    int colFromDiaChi = HTKKFile.ColumnLettersToIndex("AK");
                    int colSuDung = HTKKFile.ColumnLettersToIndex("AW");

                    foreach (HTKKCMCTableInfo tableInfo in ToKhaiInfo.SheetInfos[idxPL03_3a].Tables)
                    {
                        HTKKCMCTableInfo t = tableInfo;
                        int iRowStart = t.Location.DataLocationTemplateRowStart;
                        for (int i = 0; i < t.RowsValues.Count; i++)
                        {
                            // Row i of the table sits at DataLocationTemplateRowStart + i - 1 in
                            // the view; with a start of 12, the third row (i = 2) is cell row 13.
                            string fromDiaChi = winFpSpread.Sheets[idxPL03_3a].Cells[iRowStart + i - 1, colFromDiaChi - 1].Text.Trim();
                            object oSuDung = winFpSpread.Sheets[idxPL03_3a].Cells[iRowStart + i - 1, colSuDung - 1].Value;
                            // Only a blank AK is filled, and only from a non-empty AW value; an AW
                            // value of 10 becomes the text "10 %" in AK, while an AK that already
                            // holds text is left as it is.
                            if (string.IsNullOrEmpty(fromDiaChi) && oSuDung != null && !string.IsNullOrEmpty(oSuDung.ToString()))
                            {
                                winFpSpread.Sheets[idxPL03_3a].Cells[iRowStart + i - 1, colFromDiaChi - 1].Text = oSuDung + " %";
                            }
                        }
                    }

                    // Second pass over the same tables, after every percentage cell is filled; it
                    // passes the fields _TTinChung and _PeriodInfo rather than data from the
                    // ToKhaiInfo argument.
                    foreach (HTKKCMCTableInfo tableInfo in ToKhaiInfo.SheetInfos[idxPL03_3a].Tables)
                    {
                        HTKKCMCTableInfo t = tableInfo;
                        TinhLaiCQTTheoUuDai_PL03_3A(winFpSpread.Sheets[idxPL03_3a], _TTinChung, _PeriodInfo, t);
                    }
                }

                if (ToKhaiInfo.SheetInfos[idxPL03_3b] != null)
                {
                    // Same fill-in as 03_3a, one column further right: a blank AL takes the AX
                    // value followed by " %".
                    int colFromPhi = HTKKFile.ColumnLettersToIndex("AL");
                    int colSuDung = HTKKFile.ColumnLettersToIndex("AX");
                    foreach (HTKKCMCTableInfo tableInfo in ToKhaiInfo.SheetInfos[idxPL03_3b].Tables)
                    {
                        HTKKCMCTableInfo t = tableInfo;
                        int iRowStart = t.Location.DataLocationTemplateRowStart;
                        for (int i = 0; i < t.RowsValues.Count; i++)
                        {
                            string fromPhi = winFpSpread.Sheets[idxPL03_3b].Cells[iRowStart + i - 1, colFromPhi - 1].Text.Trim();
                            object oSuDung = winFpSpread.Sheets[idxPL03_3b].Cells[iRowStart + i - 1, colSuDung - 1].Value;
                            if (string.IsNullOrEmpty(fromPhi) && oSuDung != null && !string.IsNullOrEmpty(oSuDung.ToString()))
                            {
                                winFpSpread.Sheets[idxPL03_3b].Cells[iRowStart + i - 1, colFromPhi - 1].Text = oSuDung + " %";
                            }
                        }
                    }

                    foreach (HTKKCMCTableInfo tableInfo in ToKhaiInfo.SheetInfos[idxPL03_3b].Tables)
                    {
                        HTKKCMCTableInfo t = tableInfo;
                        TinhLaiCQTTheoUuDai_PL03_3B(winFpSpread.Sheets[idxPL03_3b], _TTinChung, _PeriodInfo, t);
                    }
                }

                // 03_3d gets only the tax-office recalculation, with no percentage fill-in.
                if (ToKhaiInfo.SheetInfos[idxPL03_3d] != null)
                {
                    foreach (HTKKCMCTableInfo tableInfo in ToKhaiInfo.SheetInfos[idxPL03_3d].Tables)
                    {
                        HTKKCMCTableInfo t = tableInfo;
                        TinhLaiCQTTheoUuDai_PL03_3D(winFpSpread.Sheets[idxPL03_3d], _TTinChung, _PeriodInfo, t);
                    }
                }

                if (ToKhaiInfo.SheetInfos[idxPL03_8b] != null)
                {
                    int colStart = HTKKFile.ColumnLettersToIndex("F");
                    int colEnd = HTKKFile.ColumnLettersToIndex("AF");
                    int colStart_1_doanh_thu_hno = HTKKFile.ColumnLettersToIndex("P");
                    int colEnd_2_doanh_thu_kycq = HTKKFile.ColumnLettersToIndex("BB");
                    int colEnd_3_doanh_thu_hang_hoa = HTKKFile.ColumnLettersToIndex("BC");
                    int colEnd_3_doanh_thu_dich_vu = HTKKFile.ColumnLettersToIndex("BD");

                    // Zero-based position of the current table in the sheet's Tables, passed to
                    // SetLaiDongCon with the sheet info and advanced after each table.
                    int iTable = 0;
                    foreach (HTKKCMCTableInfo tableInfo in ToKhaiInfo.SheetInfos[idxPL03_8b].Tables)
                    {
                        HTKKCMCTableInfo table = tableInfo;
                        for (int i = 0; i < table.RowsValues.Count; i++)
                        {
                            int rStartActual = table.Location.DataLocationTemplateRowStart;
                            // Three SetLaiDongCon calls per row with the column pairs (AF, BB),
                            // (P, BC) and (F, BD); UpdateFromSViewToSInfo then copies the row from
                            // the view into table.RowsInfo, so the stored row is read from the
                            // sheet after those calls.
                            GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[idxPL03_8b], ToKhaiInfo.SheetInfos[idxPL03_8b], iTable, rStartActual + i, colEnd, colEnd_2_doanh_thu_kycq, 0);
                            GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[idxPL03_8b], ToKhaiInfo.SheetInfos[idxPL03_8b], iTable, rStartActual + i, colStart_1_doanh_thu_hno, colEnd_3_doanh_thu_hang_hoa, 0);
                            GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[idxPL03_8b], ToKhaiInfo.SheetInfos[idxPL03_8b], iTable, rStartActual + i, colStart, colEnd_3_doanh_thu_dich_vu, 0);
                            GeneralFunctions.UpdateFromSViewToSInfo(winFpSpread.Sheets[idxPL03_8b], rStartActual + i, -1, table.RowsInfo, table);
                        }
                        iTable++;
                    }
                }

                // Tnh li bng tng theo tnh trong 8C
                if (ToKhaiInfo.SheetInfos[idxPL03_8c] != null)
                {
                    // -1 selects the full rebuild (copy table 0 into table 1, then renumber); the
                    // code/name snapshot of table 0 is taken afterwards, so it reflects the
                    // imported rows.
                    TinhTongTheoTinh_Pl03_8C(winFpSpread, ToKhaiInfo, -1);
                    UpdateChoTongTheoTinhDuLieuCu_Pl03_8C(winFpSpread.Sheets[idxPL03_8c], ToKhaiInfo.SheetInfos[idxPL03_8c]);
                }

                // Looks up the ct04_ma and ct04_ten cells on sheet 0 by XML path; if either is not
                // in the template, this step is skipped.
                HTKKCMCCellInfo ct04_ma = ToKhaiInfo.SheetInfos[0].StaticCells.FirstOrDefault(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct04_ma");
                HTKKCMCCellInfo ct04_ten = ToKhaiInfo.SheetInfos[0].StaticCells.FirstOrDefault(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct04_ten");
                if (ct04_ma != null && ct04_ten != null)
                {
                    string maChuong = winFpSpread.Sheets[0].Cells[ct04_ma.CellTemplate.RowIndex - 1, ct04_ma.CellTemplate.ColIndex - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(maChuong))
                    {
                        // GetDMFromCombobox receives the one-based template row and column
                        // directly, unlike the Cells indexer above; the name is replaced only when
                        // the code is a key in that combobox list, otherwise the existing text
                        // stays.
                        Dictionary<string, string> dictDM = GeneralFunctions.GetDMFromCombobox(winFpSpread.Sheets[0], ct04_ten.CellTemplate.RowIndex, ct04_ten.CellTemplate.ColIndex);
                        if (dictDM.ContainsKey(maChuong))
                        {
                            winFpSpread.Sheets[0].Cells[ct04_ten.CellTemplate.RowIndex - 1, ct04_ten.CellTemplate.ColIndex - 1].Text = dictDM[maChuong];
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, exception);
            }
        }

        //Update  list combobox cch ni chnh vi cch ni combobox trn 8C
        public void UpdateChoTongTheoTinhDuLieuCu_Pl03_8C(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                // Columns M and AI of table 0 form each row's key; the returned list replaces the
                // field outright instead of being appended to it.
                List<int> listColEditTo = new List<int>();
                int colMa = HTKKFile.ColumnLettersToIndex("M");
                int colTen = HTKKFile.ColumnLettersToIndex("AI");
                listColEditTo.Add(colMa);
                listColEditTo.Add(colTen);
                _listRowAndKeyOld_Pl01_8C = GeneralFunctions.GetRowOnSViewCreateDictionary(sView, sInfo.Tables[0], listColEditTo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }


        //Tnh Li c cht no =Tng s tin ca cc chng
        public void TinhTongTheoTinh_Pl03_8C(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iCol)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idxPL03_8c];
                SheetView sView = winFpSpread.Sheets[idxPL03_8c];

                int colMa = HTKKFile.ColumnLettersToIndex("M");
                int colTen = HTKKFile.ColumnLettersToIndex("AI");

                int colMaHidden = HTKKFile.ColumnLettersToIndex("C");
                int colTenHidden = HTKKFile.ColumnLettersToIndex("AL");

                int colTinh_1_8c = HTKKFile.ColumnLettersToIndex("U");
                int colTinh_2_8c = HTKKFile.ColumnLettersToIndex("V");
                int colDoiUoc_ChuyenQuaNam_8C = HTKKFile.ColumnLettersToIndex("Y");
                int colLKeVeSau_8C = HTKKFile.ColumnLettersToIndex("Z");
                int colChuyenLoNamSau_8C = HTKKFile.ColumnLettersToIndex("AA");
                int colPhatSinh_8C = HTKKFile.ColumnLettersToIndex("AB");
                int colGiamTrongKy_8C = HTKKFile.ColumnLettersToIndex("AC");

                // Table 0 to table 1 column map: M goes to hidden C, AI goes to hidden AL, and the
                // amount columns Y, Z, AA, AB and AC map onto themselves.
                var mapCopy = new Dictionary<int, int>
                {
                    { colMa, colMaHidden },
                    { colTen, colTenHidden },
                    { colDoiUoc_ChuyenQuaNam_8C, colDoiUoc_ChuyenQuaNam_8C },
                    { colLKeVeSau_8C, colLKeVeSau_8C },
                    { colChuyenLoNamSau_8C, colChuyenLoNamSau_8C },
                    { colPhatSinh_8C, colPhatSinh_8C },
                    { colGiamTrongKy_8C, colGiamTrongKy_8C }
                };

                // A negative iCol (as FinishImportXML passes) or an edit in column M rebuilds
                // table 1 from table 0 with CopyTableToTable2, using an empty dictionary on each
                // call.
                if (iCol < 0 || iCol == colMa)
                {
                    Dictionary<string, int> dict_DDanhMuc = new Dictionary<string, int>();
                    GeneralFunctions.CopyTableToTable2(sView, sInfo, sInfo.Tables[0], 1, mapCopy, true, ref dict_DDanhMuc, true);
                }

                // An edit in U, V or any amount column from Y to AC recomputes those five amounts
                // between the tables named "03_8C_TNDN_1" and "03_8C_TNDN_2", matched through the
                // AI and AL columns. This branch does not run for iCol = -1; for iCol at AB only
                // this branch runs, followed by the renumbering.
                if (iCol == colTinh_1_8c || iCol == colTinh_2_8c || iCol == colDoiUoc_ChuyenQuaNam_8C || iCol == colLKeVeSau_8C || iCol == colChuyenLoNamSau_8C || iCol == colPhatSinh_8C || iCol == colGiamTrongKy_8C)
                {
                    List<int> listCol = new List<int>();
                    listCol.Add(colDoiUoc_ChuyenQuaNam_8C);
                    listCol.Add(colLKeVeSau_8C);
                    listCol.Add(colChuyenLoNamSau_8C);
                    listCol.Add(colPhatSinh_8C);
                    listCol.Add(colGiamTrongKy_8C);

                    GeneralFunctions.TinhLaiCacGiaTriKhiThayDoiTuBangSangBang(sView, sInfo, "03_8C_TNDN_1", "03_8C_TNDN_2", colTen, colTenHidden,
                                                                              listCol);
                }
                // Update lại số thứ tự
                GeneralFunctions.fpSpReindexingTableTemplate(sView, sInfo.Tables[1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }


        public void Refresh_15(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Resets only the two 8C key lists; the spread, action type, period and
                // declaration arguments are not read.
                _listKeyAndRowTo_Pl01_8C.Clear();
                _listRowAndKeyOld_Pl01_8C.Clear();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        #region TINH LAI "Co quan thue quan ly" theo "Ma muc uu dai thue"

        /// <summary>
        /// For each data row, calls ThayDoiCQTTheoTinhDynamic2 with code column I, visible name
        /// column AX and hidden columns K and AY, passing one of two name/code sets chosen by the
        /// header's uuDai_ma text.
        /// </summary>
        public void TinhLaiCQTTheoUuDai_PL03_3A(SheetView sView, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKCMCTableInfo table)
        {
            int colMaMucUuDai = HTKKFile.ColumnLettersToIndex("I");
            int colTenCQThue = HTKKFile.ColumnLettersToIndex("AX");
            int colMaHiddenMuc = HTKKFile.ColumnLettersToIndex("K");
            int colTenHiddenMuc = HTKKFile.ColumnLettersToIndex("AY");

            // Find returns null for a path that is not in the header, and dereferencing it below
            // throws NullReferenceException, which this method does not catch; all five header
            // cells are required.
            HTKKCMCCellInfo uuDaiMa = table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));
            // Read without Trim, unlike the four values below, so surrounding spaces make it
            // differ from "02".
            string maUuDai = sView.Cells[uuDaiMa.CellTemplate.RowIndex - 1, uuDaiMa.CellTemplate.ColIndex - 1].Text;

            HTKKCMCCellInfo HTKKCMCCellInfo_pathCucThue23 = table.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));
            HTKKCMCCellInfo HTKKCMCCellInfo_pathMaCucThue23 = table.Header.StaticCells.Find(cell => cell.Path.Equals("pathMaCucThue23"));
            HTKKCMCCellInfo chitieuCQuanThue23Ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ten"));
            HTKKCMCCellInfo chitieuCQuanThue23Ma = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ma"));

            string tenCucThue = sView.Cells[HTKKCMCCellInfo_pathCucThue23.CellTemplate.RowIndex - 1, HTKKCMCCellInfo_pathCucThue23.CellTemplate.ColIndex - 1].Text.Trim();
            string maCucThue = sView.Cells[HTKKCMCCellInfo_pathMaCucThue23.CellTemplate.RowIndex - 1, HTKKCMCCellInfo_pathMaCucThue23.CellTemplate.ColIndex - 1].Text.Trim();
            string tenCQNoiNop = sView.Cells[chitieuCQuanThue23Ten.CellTemplate.RowIndex - 1, chitieuCQuanThue23Ten.CellTemplate.ColIndex - 1].Text.Trim();
            string maCQNoiNop = sView.Cells[chitieuCQuanThue23Ma.CellTemplate.RowIndex - 1, chitieuCQuanThue23Ma.CellTemplate.ColIndex - 1].Text.Trim();

            int iRowStart = table.Location.DataLocationTemplateRowStart;
            // maUuDai is read once, so every row takes the same branch. A code of "01" sends each
            // row tenCQTCapCuc, maCQTCapCuc, tenCQTNoiNop and maCQTNoiNop from TTinChung, while
            // "02" sends the pathCucThue23, pathMaCucThue23, ct10_ten and ct10_ma header values.
            for (int i = 0; i < table.RowsValues.Count; i++)
            {
                if (maUuDai != UU_DAI_KHAC_TINH)    //Nh?ng mã u đãi thông tin thc áp dng
                {
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView, TTinChung.tenCQTCapCuc, TTinChung.maCQTCapCuc, TTinChung.tenCQTNoiNop, TTinChung.maCQTNoiNop, iRowStart + i,
                        colMaMucUuDai, colTenCQThue, colMaHiddenMuc, colTenHiddenMuc);
                }
                else
                {

                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView, tenCucThue, maCucThue, tenCQNoiNop, maCQNoiNop, iRowStart + i,
                       colMaMucUuDai, colTenCQThue, colMaHiddenMuc, colTenHiddenMuc);
                }
            }

        }

        /// <summary>
        /// Same logic as the 03_3A version, with the name columns one further right: AY visible, AZ
        /// hidden.
        /// </summary>
        public void TinhLaiCQTTheoUuDai_PL03_3B(SheetView sView, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKCMCTableInfo table)
        {
            int colMaMucUuDai = HTKKFile.ColumnLettersToIndex("I");
            int colTenCQThue = HTKKFile.ColumnLettersToIndex("AY");
            int colMaHiddenMuc = HTKKFile.ColumnLettersToIndex("K");
            int colTenHiddenMuc = HTKKFile.ColumnLettersToIndex("AZ");

            HTKKCMCCellInfo uuDaiMa = table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));
            string maUuDai = sView.Cells[uuDaiMa.CellTemplate.RowIndex - 1, uuDaiMa.CellTemplate.ColIndex - 1].Text;

            HTKKCMCCellInfo HTKKCMCCellInfo_pathCucThue23 = table.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));
            HTKKCMCCellInfo HTKKCMCCellInfo_pathMaCucThue23 = table.Header.StaticCells.Find(cell => cell.Path.Equals("pathMaCucThue23"));
            HTKKCMCCellInfo chitieuCQuanThue23Ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ten"));
            HTKKCMCCellInfo chitieuCQuanThue23Ma = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ma"));

            string tenCucThue = sView.Cells[HTKKCMCCellInfo_pathCucThue23.CellTemplate.RowIndex - 1, HTKKCMCCellInfo_pathCucThue23.CellTemplate.ColIndex - 1].Text.Trim();
            string maCucThue = sView.Cells[HTKKCMCCellInfo_pathMaCucThue23.CellTemplate.RowIndex - 1, HTKKCMCCellInfo_pathMaCucThue23.CellTemplate.ColIndex - 1].Text.Trim();
            string tenCQNoiNop = sView.Cells[chitieuCQuanThue23Ten.CellTemplate.RowIndex - 1, chitieuCQuanThue23Ten.CellTemplate.ColIndex - 1].Text.Trim();
            string maCQNoiNop = sView.Cells[chitieuCQuanThue23Ma.CellTemplate.RowIndex - 1, chitieuCQuanThue23Ma.CellTemplate.ColIndex - 1].Text.Trim();

            int iRowStart = table.Location.DataLocationTemplateRowStart;
            for (int i = 0; i < table.RowsValues.Count; i++)
            {
                if (maUuDai != UU_DAI_KHAC_TINH)    //Nh?ng mã u đãi thông tin thc áp dng
                {
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView, TTinChung.tenCQTCapCuc, TTinChung.maCQTCapCuc, TTinChung.tenCQTNoiNop, TTinChung.maCQTNoiNop, iRowStart + i,
                        colMaMucUuDai, colTenCQThue, colMaHiddenMuc, colTenHiddenMuc);
                }
                else
                {
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView, tenCucThue, maCucThue, tenCQNoiNop, maCQNoiNop, iRowStart + i,
                        colMaMucUuDai, colTenCQThue, colMaHiddenMuc, colTenHiddenMuc);
                }
            }
        }

        /// <summary>
        /// Same logic again, with AW/AX name columns; the header's second pair of values comes from
        /// ct10a_ten and ct10a_ma instead of ct10_ten and ct10_ma.
        /// </summary>
        public void TinhLaiCQTTheoUuDai_PL03_3D(SheetView sView, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKCMCTableInfo table)
        {
            int colMaMucUuDai = HTKKFile.ColumnLettersToIndex("I");
            int colTenCQThue = HTKKFile.ColumnLettersToIndex("AW");
            int colMaHiddenMuc = HTKKFile.ColumnLettersToIndex("K");
            int colTenHiddenMuc = HTKKFile.ColumnLettersToIndex("AX");

            HTKKCMCCellInfo uuDaiMa = table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));
            string maUuDai = sView.Cells[uuDaiMa.CellTemplate.RowIndex - 1, uuDaiMa.CellTemplate.ColIndex - 1].Text;

            HTKKCMCCellInfo HTKKCMCCellInfo_pathCucThue23 = table.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));
            HTKKCMCCellInfo HTKKCMCCellInfo_pathMaCucThue23 = table.Header.StaticCells.Find(cell => cell.Path.Equals("pathMaCucThue23"));
            HTKKCMCCellInfo chitieuCQuanThue23Ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10a_ten"));
            HTKKCMCCellInfo chitieuCQuanThue23Ma = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10a_ma"));

            string tenCucThue = sView.Cells[HTKKCMCCellInfo_pathCucThue23.CellTemplate.RowIndex - 1, HTKKCMCCellInfo_pathCucThue23.CellTemplate.ColIndex - 1].Text.Trim();
            string maCucThue = sView.Cells[HTKKCMCCellInfo_pathMaCucThue23.CellTemplate.RowIndex - 1, HTKKCMCCellInfo_pathMaCucThue23.CellTemplate.ColIndex - 1].Text.Trim();
            string tenCQNoiNop = sView.Cells[chitieuCQuanThue23Ten.CellTemplate.RowIndex - 1, chitieuCQuanThue23Ten.CellTemplate.ColIndex - 1].Text.Trim();
            string maCQNoiNop = sView.Cells[chitieuCQuanThue23Ma.CellTemplate.RowIndex - 1, chitieuCQuanThue23Ma.CellTemplate.ColIndex - 1].Text.Trim();

            int iRowStart = table.Location.DataLocationTemplateRowStart;
            for (int i = 0; i < table.RowsValues.Count; i++)
            {
                if (maUuDai != UU_DAI_KHAC_TINH)    //Nh?ng mã u đãi thông tin thc áp dng
                {
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView, TTinChung.tenCQTCapCuc, TTinChung.maCQTCapCuc, TTinChung.tenCQTNoiNop, TTinChung.maCQTNoiNop, iRowStart + i,
                        colMaMucUuDai, colTenCQThue, colMaHiddenMuc, colTenHiddenMuc);
                }
                else
                {
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView, tenCucThue, maCucThue, tenCQNoiNop, maCQNoiNop, iRowStart + i,
                        colMaMucUuDai, colTenCQThue, colMaHiddenMuc, colTenHiddenMuc);
                }
            }
        }

        #endregion

        #region Cc hm khc

        /// <summary>
        /// Reads the combobox items from the first data row at colCombobox, filters them by
        /// PeriodInfo.Nam against nguongSoSanh, puts the filtered list in every data row and
        /// returns it. With threshold 200 and keys "0100", "0262" and "0400", year 2024 keeps
        /// "0100", 2025 keeps "0262" and "0400", and 2026 keeps only "0400".
        /// </summary>
        public Dictionary<string, string> SetLaiGiaTriCombobox(SheetView sView, HTKKPeriodInfo PeriodInfo, HTKKCMCTableInfo table, int colCombobox, int nguongSoSanh)
        {
            int iRowStart = table.Location.DataLocationTemplateRowStart;
            Dictionary<string, string> DMHang = GeneralFunctions.GetDMFromCombobox(sView, iRowStart, colCombobox);

            string year = PeriodInfo.Nam;
            Dictionary<string, string> sortedDict = new Dictionary<string, string>();
            // Convert.ToInt32 throws FormatException if the year or any combobox key is not
            // numeric, and nothing in this method catches it.
            if (Convert.ToInt32(year) < 2025)
            {
                //Năm trước 2025
                sortedDict = DMHang.Where(x => Convert.ToInt32(x.Key) < nguongSoSanh).ToDictionary(x => x.Key, x => x.Value);
            }
            else
            {
                //Từ năm 2025
                sortedDict = DMHang.Where(x => Convert.ToInt32(x.Key) >= nguongSoSanh).ToDictionary(x => x.Key, x => x.Value);
                // Years after 2025 also drop key "0262"; 2025 itself keeps that key if it meets
                // the threshold.
                if (Convert.ToInt32(year) != 2025)
                {
                    //Từ 2026 bỏ 0262
                    sortedDict = sortedDict.Where(x => x.Key != "0262").ToDictionary(x => x.Key, x => x.Value);
                }
            }

            //Thay đổi combobox
            for (int i = 0; i < table.RowsValues.Count; i++)
            {
                // Every data row, not only the first row the items were read from, gets the same
                // filtered dictionary.
                GeneralFunctions.InsertCombobox(sView, iRowStart + i, colCombobox, sortedDict, false);
            }
            return sortedDict;
        }

        /// <summary>
        /// Returns zero-based {column, row} for the static cell at path, column first; a path that
        /// is not found makes Find return null, and the next access throws.
        /// </summary>
        public int[] ConvertPathToCellId(HTKKCMCSheetInfo sInfo, string path)
        {
            var cell = sInfo.StaticCells
                            .Find(x => x.Path.Equals(path));
            return new int[] { cell.CellTemplate.ColIndex - 1, cell.CellTemplate.RowIndex - 1 };
        }
        #endregion
    }
}
