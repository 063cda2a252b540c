/*
 * Finishes loading a tax declaration from XML into a FarPoint spread and recalculates the section
 * 03 appendix sheets. FinishImportXML runs the steps in a fixed order. It fills blank percentage
 * cells on 3A and 3B from a neighbouring column, then recomputes the authority columns of 3A, 3B
 * and 3D for each table. Next it runs the child-row helpers on 8B, copies 8C's first table through
 * TinhTongTheoTinh_Pl03_8C and snapshots its keys. Last, it fills a name cell on sheet 0 from its
 * code. The index fields address both ToKhaiInfo.SheetInfos and the spread's Sheets, and
 * _listRowAndKeyOld_Pl01_8C keeps the 8C snapshot until Refresh_15 clears it.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Entity;
using System.Linq;
using System.Reflection;
using System.Drawing;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    public partial class AppendixPl03Binder
    {
        #region "Khai báo biến chung"

        /// <summary>
        /// Sheet positions. Each one indexes both ToKhaiInfo.SheetInfos and winFpSpread.Sheets, so
        /// both collections must list the sheets in the same order, with the main declaration at 0.
        /// </summary>
        private int idxToKhai = 0;

        /// <summary>
        /// Appendix sheets numbered 1 to 16. 3A, 3B, 3D, 8B and 8C are the ones read in this file.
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

        /// <summary>
        /// The numbering goes on from 17 to 21 for the remaining sheets.
        /// </summary>
        private int idxPL03_01GDLK_ND132 = 17;
        private int idxPL03_02GDLK_ND132 = 18;
        private int idxPL03_03GDLK_ND132 = 19;
        private int idxPL03_04GDLK_ND132 = 20;
        private int idxPL03_ND92 = 21;

        /// <summary>
        /// The uuDai_ma header value that makes the 3A/3B/3D recalculations use the authority and
        /// province from the table header instead of the _TTinChung values. The comparison is
        /// exact, so text such as " 02" does not match.
        /// </summary>
        private string UU_DAI_KHAC_TINH = "02";

        /// <summary>
        /// Static, so one value is shared by every binder instance. It is opaque 192-grey.
        /// </summary>
        private static System.Drawing.Color lockCellBackColor = Color.FromArgb(255, 192, 192, 192);
        private static System.Drawing.Color editableCellBackColor = Color.FromArgb(0,0,0,0);
        /// <summary>
        /// Start as null. FinishImportXML passes _TTinChung and _PeriodInfo to the recalculation
        /// methods unchanged, and those methods dereference TTinChung whenever uuDai_ma is not
        /// "02".
        /// </summary>
        private TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        private TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo _TTinChung = null;
        private TAX.HTKK.Utilities.Entity.HTKKPeriodInfo _PeriodInfo = null;
        /// <summary>
        /// Emptied by Refresh_15 together with the list below.
        /// </summary>
        private List<string> _listKeyAndRowTo_Pl01_8C = new List<string>();
        /// <summary>
        /// Row/key snapshot of 8C table 0, keyed on columns M and AI. Replaced by
        /// UpdateChoTongTheoTinhDuLieuCu_Pl03_8C and emptied by Refresh_15.
        /// </summary>
        private List<string> _listRowAndKeyOld_Pl01_8C = new List<string>();
        

        #endregion

        /// <summary>
        /// Every step shares one try block, so an exception in one step, for example a missing
        /// header cell on 3A, skips all later steps (3B, 3D, 8B, 8C and the sheet 0 name). The
        /// exception is only logged.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // ColumnLettersToIndex gives 1-based columns and DataLocationTemplateRowStart is a
                // 1-based row, hence the "- 1" on every direct Cells access below.
                if (ToKhaiInfo.SheetInfos[idxPL03_3a] != null)
                {
                    int iACol = HTKKFile.ColumnLettersToIndex("AK");
                    int iAWCol = HTKKFile.ColumnLettersToIndex("AW");
                    //Cap nhat cot AK theo cot AW
                    foreach (HTKKCMCTableInfo tblInfo in ToKhaiInfo.SheetInfos[idxPL03_3a].Tables)
                    {
                        HTKKCMCTableInfo curTableInfo = tblInfo;
                        int iStartRow = curTableInfo.Location.DataLocationTemplateRowStart;
                        for (int iRow = 0; iRow < curTableInfo.RowsValues.Count; iRow++)
                        {
                            // Only a blank AK is filled, so any text already in AK is kept.
                            // Example: AK empty and AW holding 10 gives AK the text "10 %".
                            string strK = winFpSpread.Sheets[idxPL03_3a].Cells[iStartRow + iRow - 1, iACol - 1].Text.Trim();
                            var objAW = winFpSpread.Sheets[idxPL03_3a].Cells[iStartRow + iRow - 1, iAWCol - 1].Value;
                            if (string.IsNullOrEmpty(strK) && !string.IsNullOrEmpty(Convert.ToString(objAW)))
                            {
                                winFpSpread.Sheets[idxPL03_3a].Cells[iStartRow + iRow - 1, iACol - 1].Text = objAW + " %";
                            }
                        }
                    }
                    //Tinh lai CQT theo UD
                    foreach (HTKKCMCTableInfo tblInfo in ToKhaiInfo.SheetInfos[idxPL03_3a].Tables)
                    {
                        HTKKCMCTableInfo curTableInfo = tblInfo;
                        // Runs once per table, because each table carries its own header cells
                        // (uuDai_ma, authority and province).
                        TinhLaiCQTTheoUuDai_PL03_3A(winFpSpread.Sheets[idxPL03_3a], _TTinChung, _PeriodInfo, curTableInfo);
                    }
                }

                if (ToKhaiInfo.SheetInfos[idxPL03_3b] != null)
                {
                    int iLCol = HTKKFile.ColumnLettersToIndex("AL");
                    int iAXCol = HTKKFile.ColumnLettersToIndex("AX");
                    //Cap nhat cot AL theo cot AX
                    foreach (HTKKCMCTableInfo tblInfo in ToKhaiInfo.SheetInfos[idxPL03_3b].Tables)
                    {
                        HTKKCMCTableInfo curTableInfo = tblInfo;
                        int iStartRow = curTableInfo.Location.DataLocationTemplateRowStart;
                        for (int iRow = 0; iRow < curTableInfo.RowsValues.Count; iRow++)
                        {
                            // Same rule as 3A, one column further right: a blank AL takes the AX
                            // value with " %" appended.
                            string strK = winFpSpread.Sheets[idxPL03_3b].Cells[iStartRow + iRow - 1, iLCol - 1].Text.Trim();
                            var objAW = winFpSpread.Sheets[idxPL03_3b].Cells[iStartRow + iRow - 1, iAXCol - 1].Value;
                            if (string.IsNullOrEmpty(strK) && !string.IsNullOrEmpty(Convert.ToString(objAW)))
                            {
                                winFpSpread.Sheets[idxPL03_3b].Cells[iStartRow + iRow - 1, iLCol - 1].Text = objAW + " %";
                            }
                        }
                    }
                    //Tinh lai CQT theo UD
                    foreach (HTKKCMCTableInfo tblInfo in ToKhaiInfo.SheetInfos[idxPL03_3b].Tables)
                    {
                        HTKKCMCTableInfo curTableInfo = tblInfo;
                        TinhLaiCQTTheoUuDai_PL03_3B(winFpSpread.Sheets[idxPL03_3b], _TTinChung, _PeriodInfo, curTableInfo);
                    }
                }

                // 3D has no percentage column to fill, so only the authority columns are
                // recomputed.
                if (ToKhaiInfo.SheetInfos[idxPL03_3d] != null)
                {
                    //Tinh lai CQT theo UD
                    foreach (HTKKCMCTableInfo tblInfo in ToKhaiInfo.SheetInfos[idxPL03_3d].Tables)
                    {
                        HTKKCMCTableInfo curTableInfo = tblInfo;
                        TinhLaiCQTTheoUuDai_PL03_3D(winFpSpread.Sheets[idxPL03_3d], _TTinChung, _PeriodInfo, curTableInfo);
                    }
                }

                if (ToKhaiInfo.SheetInfos[idxPL03_8b] != null)
                {
                    // The pairs used below are AF to BB, P to BC and F to BD, each taken as the
                    // source and target columns for SetLaiDongCon on the same row.
                    int iCot_CH = HTKKFile.ColumnLettersToIndex("F");
                    int iCot_CG = HTKKFile.ColumnLettersToIndex("AF");
                    int iCot_CA = HTKKFile.ColumnLettersToIndex("P");
                    int iCot_CO = HTKKFile.ColumnLettersToIndex("BB");
                    int iCot_CP = HTKKFile.ColumnLettersToIndex("BC");
                    int iCot_CQ = HTKKFile.ColumnLettersToIndex("BD");

                    // Position of the current table within sheet 8B, passed to the helpers
                    // alongside the row.
                    int idxTable = 0;
                    foreach (HTKKCMCTableInfo tblInfo in ToKhaiInfo.SheetInfos[idxPL03_8b].Tables)
                    {
                        HTKKCMCTableInfo curTableInfo = tblInfo;

                        for (int iRow = 0; iRow < curTableInfo.RowsValues.Count; iRow++)
                        {
                            int iStartRow = curTableInfo.Location.DataLocationTemplateRowStart;

                            // These helpers take the 1-based row (iStartRow + iRow) with no "- 1",
                            // unlike the direct Cells accesses above.
                            GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[idxPL03_8b], ToKhaiInfo.SheetInfos[idxPL03_8b], idxTable, iStartRow + iRow, iCot_CG, iCot_CO, 0);
                            GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[idxPL03_8b], ToKhaiInfo.SheetInfos[idxPL03_8b], idxTable, iStartRow + iRow, iCot_CA, iCot_CP, 0);
                            GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[idxPL03_8b], ToKhaiInfo.SheetInfos[idxPL03_8b], idxTable, iStartRow + iRow, iCot_CH, iCot_CQ, 0);

                            // Writes the adjusted view row back into the table's RowsInfo, so the
                            // model matches what the helpers put on the sheet.
                            GeneralFunctions.UpdateFromSViewToSInfo(winFpSpread.Sheets[idxPL03_8b], iStartRow + iRow, -1, curTableInfo.RowsInfo, curTableInfo);
                        }

                        idxTable++;
                    }
                }

                //Tinh tổng lần đầu tiên
                if (ToKhaiInfo.SheetInfos[idxPL03_8c] != null)
                {
                    // A negative column selects the full-copy branch of TinhTongTheoTinh_Pl03_8C.
                    // The key snapshot is taken only afterwards, so it reflects the copied data.
                    TinhTongTheoTinh_Pl03_8C(winFpSpread, ToKhaiInfo, -1);
                    UpdateChoTongTheoTinhDuLieuCu_Pl03_8C(winFpSpread.Sheets[idxPL03_8c], ToKhaiInfo.SheetInfos[idxPL03_8c]);
                }

                #region ky bng
                // Both header cells on sheet 0 must exist. Otherwise FirstOrDefault returns null
                // and this step is skipped.
                HTKKCMCCellInfo cInfoBng03_ma = ToKhaiInfo.SheetInfos[0].StaticCells.FirstOrDefault(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct04_ma");
                HTKKCMCCellInfo cInfoBng03_ten = ToKhaiInfo.SheetInfos[0].StaticCells.FirstOrDefault(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct04_ten");

                if (cInfoBng03_ma != null && cInfoBng03_ten != null)
                {
                    string strMaBng = winFpSpread.Sheets[0].Cells[cInfoBng03_ma.CellTemplate.RowIndex - 1, cInfoBng03_ma.CellTemplate.ColIndex - 1].Text.Trim();
                    if (!String.IsNullOrEmpty(strMaBng))
                    {
                        // Combobox row and column are passed 1-based here. The code text read from
                        // the ma cell is looked up as a key, and on a match the ten cell receives
                        // the mapped text. An unknown code leaves the ten cell unchanged.
                        Dictionary<string, string> dicBng03_ma = GeneralFunctions.GetDMFromCombobox(winFpSpread.Sheets[0], cInfoBng03_ten.CellTemplate.RowIndex, cInfoBng03_ten.CellTemplate.ColIndex);
                        if (dicBng03_ma.ContainsKey(strMaBng))
                        {
                            winFpSpread.Sheets[0].Cells[cInfoBng03_ten.CellTemplate.RowIndex - 1, cInfoBng03_ten.CellTemplate.ColIndex - 1].Text = dicBng03_ma[strMaBng];
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Columns M and AI of 8C table 0 form the key. The field is assigned last, so on an
        /// exception it keeps its previous list.
        /// </summary>
        public void UpdateChoTongTheoTinhDuLieuCu_Pl03_8C(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                List<int> listIntCol = new List<int>();
                int iCol = HTKKFile.ColumnLettersToIndex("M");
                int itCol = HTKKFile.ColumnLettersToIndex("AI");
                listIntCol.Add(iCol);
                listIntCol.Add(itCol);

                _listRowAndKeyOld_Pl01_8C = GeneralFunctions.GetRowOnSViewCreateDictionary(sView, sInfo.Tables[0], listIntCol);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// iCol is the changed column, or negative for a full pass. A negative value or M runs the
        /// column copy from table 0. U, V or Y through AC run the recalculation between the two
        /// tables. Any other column, AI included, only reindexes table 1.
        /// </summary>
        public void TinhTongTheoTinh_Pl03_8C(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iCol)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idxPL03_8c];
                SheetView sView = winFpSpread.Sheets[idxPL03_8c];

                int iCol1 = HTKKFile.ColumnLettersToIndex("M");
                int itCol = HTKKFile.ColumnLettersToIndex("AI");

                int itCol2 = HTKKFile.ColumnLettersToIndex("C");
                int itCol3 = HTKKFile.ColumnLettersToIndex("AL");

                int iCol2 = HTKKFile.ColumnLettersToIndex("U");/*U*/
                int iCol3 = HTKKFile.ColumnLettersToIndex("V");/*V*/
                int iCol4 = HTKKFile.ColumnLettersToIndex("Y");/*Y*/
                int iCol5 = HTKKFile.ColumnLettersToIndex("Z");/*Z*/
                int iCol6 = HTKKFile.ColumnLettersToIndex("AA");/*AA*/
                int iCol7 = HTKKFile.ColumnLettersToIndex("AB");/*AB*/
                int iCol8 = HTKKFile.ColumnLettersToIndex("AC");/*AC*/

                // Source-to-target map: M to C, AI to AL, and Y through AC each onto themselves.
                // Each source appears once, because Dictionary.Add throws on a duplicate key.
                Dictionary<int, int> listCopyCol = new Dictionary<int, int>();
                listCopyCol.Add(iCol1, itCol2);
                listCopyCol.Add(itCol, itCol3);
                listCopyCol.Add(iCol4, iCol4);
                listCopyCol.Add(iCol5, iCol5);
                listCopyCol.Add(iCol6, iCol6);
                listCopyCol.Add(iCol7, iCol7);
                listCopyCol.Add(iCol8, iCol8);

                if (iCol < 0 || iCol == iCol1)
                {
                    // A fresh dictionary on every call, filled by reference by CopyTableToTable2
                    // and not read afterwards in this method.
                    Dictionary<string, int> dicTotalRow1 = new Dictionary<string, int>();
                    GeneralFunctions.CopyTableToTable2(sView, sInfo, sInfo.Tables[0], 1, listCopyCol, true, ref dicTotalRow1, true);
                }

                // U and V trigger the recalculation but are not in the list of total columns
                // below. Only Y through AC are passed as total columns, with AI and AL as the
                // linked columns.
                if (iCol == iCol2 || iCol == iCol3 || iCol == iCol4 || iCol == iCol5 || iCol == iCol6 || iCol == iCol7 || iCol == iCol8)
                {
                    List<int> listColSelectTotal = new List<int>();
                    listColSelectTotal.Add(iCol4);
                    listColSelectTotal.Add(iCol5);
                    listColSelectTotal.Add(iCol6);
                    listColSelectTotal.Add(iCol7);
                    listColSelectTotal.Add(iCol8);

                    GeneralFunctions.TinhLaiCacGiaTriKhiThayDoiTuBangSangBang(sView, sInfo, "03_8C_TNDN_1", "03_8C_TNDN_2", itCol, itCol3, listColSelectTotal);
                }

                // Runs on every path, including when neither branch above applied.
                GeneralFunctions.fpSpReindexingTableTemplate(sView, sInfo.Tables[1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Resets both 8C lists. _listRowAndKeyOld_Pl01_8C stays empty until
        /// UpdateChoTongTheoTinhDuLieuCu_Pl03_8C runs again.
        /// </summary>
        public void Refresh_15(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                _listKeyAndRowTo_Pl01_8C.Clear();
                _listRowAndKeyOld_Pl01_8C.Clear();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void TinhLaiCQTTheoUuDai_PL03_3A(SheetView sView, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKCMCTableInfo table)
        {
            int iStart = HTKKFile.ColumnLettersToIndex("I");
            int iEnd = HTKKFile.ColumnLettersToIndex("AX");
            int iClear2 = HTKKFile.ColumnLettersToIndex("K");
            int iClear3 = HTKKFile.ColumnLettersToIndex("AY");
            HTKKCMCCellInfo cInfoUuDai = table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));
            // uuDai_ma is read once and not trimmed, so every row of the table takes the same
            // branch.
            string strUuDai = sView.Cells[cInfoUuDai.CellTemplate.RowIndex - 1, cInfoUuDai.CellTemplate.ColIndex - 1].Text;

            HTKKCMCCellInfo cInfoCqt = table.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));
            HTKKCMCCellInfo cInfoMaCqt = table.Header.StaticCells.Find(cell => cell.Path.Equals("pathMaCucThue23"));
            HTKKCMCCellInfo cInfoTenTinh = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ten"));
            HTKKCMCCellInfo cInfoMaTinh = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ma"));

            // Authority and province are read from the header once. They are used only when
            // uuDai_ma equals "02".
            string strCqt = sView.Cells[cInfoCqt.CellTemplate.RowIndex - 1, cInfoCqt.CellTemplate.ColIndex - 1].Text.Trim();
            string strMaCqt = sView.Cells[cInfoMaCqt.CellTemplate.RowIndex - 1, cInfoMaCqt.CellTemplate.ColIndex - 1].Text.Trim();
            string strTenTinh = sView.Cells[cInfoTenTinh.CellTemplate.RowIndex - 1, cInfoTenTinh.CellTemplate.ColIndex - 1].Text.Trim();
            string strMaTinh = sView.Cells[cInfoMaTinh.CellTemplate.RowIndex - 1, cInfoMaTinh.CellTemplate.ColIndex - 1].Text.Trim();


            var startRow = table.Location.DataLocationTemplateRowStart;
            for (int iRow = 0; iRow < table.RowsValues.Count; iRow++)
            {
                // Any value other than "02", including an empty one, takes the authority and place
                // of filing from _TTinChung.
                if (strUuDai != UU_DAI_KHAC_TINH)
                {
                    // Rows are passed 1-based (startRow + iRow), as the helper expects. Example:
                    // with DataLocationTemplateRowStart 12 and 3 rows, rows 12, 13 and 14 are
                    // refreshed.
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView, TTinChung.tenCQTCapCuc, TTinChung.maCQTCapCuc, TTinChung.tenCQTNoiNop, TTinChung.maCQTNoiNop, startRow + iRow, iStart, iEnd, iClear2, iClear3);
                }
                else
                {
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView, strCqt, strMaCqt, strTenTinh, strMaTinh, startRow + iRow, iStart, iEnd, iClear2, iClear3);
                }
            }

        }

        public void TinhLaiCQTTheoUuDai_PL03_3B(SheetView sView, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKCMCTableInfo table)
        {
            int iStart = HTKKFile.ColumnLettersToIndex("I");
            int iEnd = HTKKFile.ColumnLettersToIndex("AY");
            int iClear2 = HTKKFile.ColumnLettersToIndex("K");
            int iClear3 = HTKKFile.ColumnLettersToIndex("AZ");
            HTKKCMCCellInfo cInfoUuDai = table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));
            string strUuDai = sView.Cells[cInfoUuDai.CellTemplate.RowIndex - 1, cInfoUuDai.CellTemplate.ColIndex - 1].Text;

            HTKKCMCCellInfo cInfoCqt = table.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));
            HTKKCMCCellInfo cInfoMaCqt = table.Header.StaticCells.Find(cell => cell.Path.Equals("pathMaCucThue23"));
            HTKKCMCCellInfo cInfoTenTinh = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ten"));
            HTKKCMCCellInfo cInfoMaTinh = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ma"));

            string strCqt = sView.Cells[cInfoCqt.CellTemplate.RowIndex - 1, cInfoCqt.CellTemplate.ColIndex - 1].Text.Trim();
            string strMaCqt = sView.Cells[cInfoMaCqt.CellTemplate.RowIndex - 1, cInfoMaCqt.CellTemplate.ColIndex - 1].Text.Trim();
            string strTenTinh = sView.Cells[cInfoTenTinh.CellTemplate.RowIndex - 1, cInfoTenTinh.CellTemplate.ColIndex - 1].Text.Trim();
            string strMaTinh = sView.Cells[cInfoMaTinh.CellTemplate.RowIndex - 1, cInfoMaTinh.CellTemplate.ColIndex - 1].Text.Trim();


            var startRow = table.Location.DataLocationTemplateRowStart;
            for (int iRow = 0; iRow < table.RowsValues.Count; iRow++)
            {
                if (strUuDai != UU_DAI_KHAC_TINH)
                {
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView, TTinChung.tenCQTCapCuc, TTinChung.maCQTCapCuc, TTinChung.tenCQTNoiNop, TTinChung.maCQTNoiNop, startRow + iRow, iStart, iEnd, iClear2, iClear3);
                }
                else
                {
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView, strCqt, strMaCqt, strTenTinh, strMaTinh, startRow + iRow, iStart, iEnd, iClear2, iClear3);
                }
            }
        }

        //Tinh lai CQT phu luc 03_3D
        public void TinhLaiCQTTheoUuDai_PL03_3D(SheetView sView, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKCMCTableInfo table)
        {
            int iStart = HTKKFile.ColumnLettersToIndex("I");
            int iEnd = HTKKFile.ColumnLettersToIndex("AW");
            int iClear2 = HTKKFile.ColumnLettersToIndex("K");
            int iClear3 = HTKKFile.ColumnLettersToIndex("AX");
            HTKKCMCCellInfo cInfoUuDai = table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));
            string strUuDai = sView.Cells[cInfoUuDai.CellTemplate.RowIndex - 1, cInfoUuDai.CellTemplate.ColIndex - 1].Text;

            HTKKCMCCellInfo cInfoCqt = table.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));
            HTKKCMCCellInfo cInfoMaCqt = table.Header.StaticCells.Find(cell => cell.Path.Equals("pathMaCucThue23"));
            HTKKCMCCellInfo cInfoTenTinh = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10a_ten"));
            HTKKCMCCellInfo cInfoMaTinh = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10a_ma"));

            string strCqt = sView.Cells[cInfoCqt.CellTemplate.RowIndex - 1, cInfoCqt.CellTemplate.ColIndex - 1].Text.Trim();
            string strMaCqt = sView.Cells[cInfoMaCqt.CellTemplate.RowIndex - 1, cInfoMaCqt.CellTemplate.ColIndex - 1].Text.Trim();
            string strTenTinh = sView.Cells[cInfoTenTinh.CellTemplate.RowIndex - 1, cInfoTenTinh.CellTemplate.ColIndex - 1].Text.Trim();
            string strMaTinh = sView.Cells[cInfoMaTinh.CellTemplate.RowIndex - 1, cInfoMaTinh.CellTemplate.ColIndex - 1].Text.Trim();


            var startRow = table.Location.DataLocationTemplateRowStart;
            for (int iRow = 0; iRow < table.RowsValues.Count; iRow++)
            {
                // As in 3A and 3B, the branch is chosen once per table, from the untrimmed
                // uuDai_ma text.
                if (strUuDai != UU_DAI_KHAC_TINH)
                {
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView, TTinChung.tenCQTCapCuc, TTinChung.maCQTCapCuc, TTinChung.tenCQTNoiNop, TTinChung.maCQTNoiNop, startRow + iRow, iStart, iEnd, iClear2, iClear3);
                }
                else
                {
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic2(sView, strCqt, strMaCqt, strTenTinh, strMaTinh, startRow + iRow, iStart, iEnd, iClear2, iClear3);
                }
            }
        }
    }
}
