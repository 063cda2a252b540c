/*
 * Handles cell edits on four appendix sheets (8a, 8b, 8c and 9) of a spreadsheet form. Each
 * handler looks up its sheet and sheet metadata through a stored index, turns column letters into
 * indexes and acts only when the edited row or column matches: it locks or unlocks cells, fills
 * tax-office code and name columns, copies or sums values, or starts recalculations that take the
 * whole spread. Every Cells access subtracts one from the row and column numbers, so iRow, iCol
 * and the indexes from ColumnLettersToIndex are treated as 1-based. The idx fields are shared
 * state and must hold the same position in both winFpSpread.Sheets and ToKhaiInfo.SheetInfos
 * before any handler runs. Each handler logs any exception under its own method name and swallows
 * it, so steps already applied before the failure stay in the sheet.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Resources;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Cache;

namespace TAX.HTKK.Business
{
    public partial class PL03SheetValidator
    {
        /// <summary>
        /// Sheet positions for the 8a, 8b, 8c and 9 appendices. Each one indexes both the spread's
        /// Sheets and ToKhaiInfo.SheetInfos, so the two collections must share one order.
        /// </summary>
        private int idxPL03_8a;
        private int idxPL03_8b;
        private int idxPL03_8c;
        private int idxPL03_9;

        /// <summary>
        /// Reacts to an edit on the 8a sheet. The code in column AU of the edited row decides which
        /// lock and fill steps run for columns E and R.
        /// </summary>
        public void OnCellChange8A(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[this.idxPL03_8a];
                HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[this.idxPL03_8a];
                int iCol_F = HTKKFile.ColumnLettersToIndex("F");
                int iCol_P = HTKKFile.ColumnLettersToIndex("P");
                int iCol_S = HTKKFile.ColumnLettersToIndex("S");
                int iCol_R = HTKKFile.ColumnLettersToIndex("R");
                int iCol_V = HTKKFile.ColumnLettersToIndex("V");
                int iCol_AA = HTKKFile.ColumnLettersToIndex("AA");
                int iCol_AW = HTKKFile.ColumnLettersToIndex("AW");
                int iCol_AV = HTKKFile.ColumnLettersToIndex("AV");
                int iCol_AX = HTKKFile.ColumnLettersToIndex("AX");
                int iCol_AY = HTKKFile.ColumnLettersToIndex("AY");
                int iCol_E = HTKKFile.ColumnLettersToIndex("E");
                int iCol_AU = HTKKFile.ColumnLettersToIndex("AU");
                int iCol_AM = HTKKFile.ColumnLettersToIndex("AM");
                int iCol_AN = HTKKFile.ColumnLettersToIndex("AN");

                // The branches below key on this code in three cases: "01", "04", and any other
                // value.
                string strValue = sheetView.Cells[((int)iRow) - 1, iCol_AU - 1].Text.Trim();
                if (strValue == "01" && iCol == iCol_E)
                {
                    // With code "01", editing E writes the header tax number into P and locks P,
                    // then fills the province and tax-office columns (R/AV/S/AW and V/AX/AA/AY)
                    // from the header's office codes.
                    sheetView.Cells[((int)iRow) - 1, iCol_P - 1].Value = TTinChung.mst;
                    GeneralFunctions.LockUnLockCol(sheetView, (int)iRow, iCol_P, true, false);
                    this.ThayDoiTinhTheoCQTDangBang(TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy, sheetView, info, iCol_R, iCol_AV, iCol_S, iCol_AW, (int)iRow, false);
                    this.ThayDoiCQTTheoTinhDynamic2(sheetView, "", TTinChung.tenCQTCapCuc, TTinChung.maCQTCapCuc, TTinChung.tenCQTQuanLy, TTinChung.maCQTQuanLy, (int)iRow, iCol_V, iCol_AX, iCol_AA, iCol_AY, false);

                    // When E is edited with code "01", the table-wide lock state is applied here
                    // and applied again at the end of the method.
                    SetLockUnlockBang_P_03_8A(sheetView, info, TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);
                }

                if (strValue != "01")
                {
                    // For any code other than "01", editing E calls LockUnLockCol on P, R, S and
                    // AA with the flags reversed from the "01" branch.
                    if (iCol == iCol_E)
                    {
                        GeneralFunctions.LockUnLockCol(sheetView, (int)iRow, iCol_P, false, true);
                        GeneralFunctions.LockUnLockCol(sheetView, (int)iRow, iCol_R, false, true);
                        GeneralFunctions.LockUnLockCol(sheetView, (int)iRow, iCol_S, false, true);
                        GeneralFunctions.LockUnLockCol(sheetView, (int)iRow, iCol_AA, false, true);
                    }
                }

                // Editing R refreshes the tax-office columns V/AX/AA/AY from the province code
                // held in AV of the same row.
                if (iCol == iCol_R)
                {
                    HTKKCMCTTinChungInfo header = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                    string value = sheetView.Cells[(int)iRow - 1, iCol_AV - 1].Text.Trim();
                    // Rows with code "01" are refreshed only when the header's maCQTCapCuc is not
                    // "82500". The header is fetched on every R edit but is read only in that else
                    // branch.
                    if (strValue != "01")
                    {
                        GeneralFunctions.ThayDoiCQTTheoTinhDynamic(sheetView, value, (int)iRow, iCol_V, iCol_AX, iCol_AA, iCol_AY, false);
                    }
                    else if (header.maCQTCapCuc != "82500")
                    {
                        GeneralFunctions.ThayDoiCQTTheoTinhDynamic(sheetView, value, (int)iRow, iCol_V, iCol_AX, iCol_AA, iCol_AY, false);
                    }
                }


                // Edits to AN and AM start the recalculations that take the whole spread.
                if (iCol == iCol_AN)
                {
                    this.TinhCtG4_TK(winFpSpread);
                }

                if (iCol == iCol_AM)
                {
                    this.TinhCtG3_TK(winFpSpread);
                }




                if (strValue == "04")
                {
                    if (iCol == iCol_E)
                    {
                        GeneralFunctions.LockUnLockCol(sheetView, (int)iRow, iCol_P, true, true);
                    }
                }
                if (iCol == iCol_E)
                SetLockUnlockBang_P_03_8A(sheetView, info, TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Reacts to an edit on the 8b sheet: it refreshes column pairs, totals AI per table,
        /// updates tax-office columns and marks a duplicate "01" row.
        /// </summary>
        public void OnCellChange8B(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[this.idxPL03_8b];
                SheetView sheetView = winFpSpread.Sheets[this.idxPL03_8b];
                int iCol_E = HTKKFile.ColumnLettersToIndex("E");
                int iCol_F = HTKKFile.ColumnLettersToIndex("F");
                int iCol_P = HTKKFile.ColumnLettersToIndex("P");
                int iCol_S = HTKKFile.ColumnLettersToIndex("S");
                int iCol_AW = HTKKFile.ColumnLettersToIndex("AW");

                int iCol_R = HTKKFile.ColumnLettersToIndex("R");
                int iCol_AV = HTKKFile.ColumnLettersToIndex("AV");
                int iCol_V = HTKKFile.ColumnLettersToIndex("V");
                int iCol_AX = HTKKFile.ColumnLettersToIndex("AX");
                int iCol_AA = HTKKFile.ColumnLettersToIndex("AA");
                int iCol_AY = HTKKFile.ColumnLettersToIndex("AY");
                int iCol_AF = HTKKFile.ColumnLettersToIndex("AF");
                int iCol_AI = HTKKFile.ColumnLettersToIndex("AI");

                int iCol_AM = HTKKFile.ColumnLettersToIndex("AM");
                int iCol_BI = HTKKFile.ColumnLettersToIndex("BI");
                int iCol_AP = HTKKFile.ColumnLettersToIndex("AP");
                int iCol_BJ = HTKKFile.ColumnLettersToIndex("BJ");
                int iCol_AU = HTKKFile.ColumnLettersToIndex("AU");

                int iCol_BB = HTKKFile.ColumnLettersToIndex("BB");
                int iCol_BC = HTKKFile.ColumnLettersToIndex("BC");
                int iCol_BD = HTKKFile.ColumnLettersToIndex("BD");
                int iCol_BE = HTKKFile.ColumnLettersToIndex("BE");
                int iCol_BF = HTKKFile.ColumnLettersToIndex("BF");
                int iCol_BG = HTKKFile.ColumnLettersToIndex("BG");
                int iCol_AZ = HTKKFile.ColumnLettersToIndex("AZ");
                int iCol_BA = HTKKFile.ColumnLettersToIndex("BA");

                int[] idCell7 = GeneralFunctions.ArrayCellId("AU_7");
                int[] idCell8 = GeneralFunctions.ArrayCellId("AU_8");
                // Read from the last sheet of the spread, at zero-based row 72 in column E. It is
                // used only as an argument to the pink-background call below.
                string strChecked = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[72, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                // Each pair reruns SetLaiDongCon when E or that pair's source column changes: AF
                // with BB, P with BC, and F with BD.
                if (iCol == iCol_E || iCol == iCol_AF)
                {
                    GeneralFunctions.SetLaiDongCon(sheetView, info, -1, -1, iCol_AF, iCol_BB, 0);
                }
                if (iCol == iCol_E || iCol == iCol_P)
                {
                    GeneralFunctions.SetLaiDongCon(sheetView, info, -1, -1, iCol_P, iCol_BC, 0);
                }
                if (iCol == iCol_E || iCol == iCol_F)
                {
                    GeneralFunctions.SetLaiDongCon(sheetView, info, -1, -1, iCol_F, iCol_BD, 0);
                }
                // For every table, the sum of column AI is written one row above the table's first
                // data row. For example, with dataStart 10 the total goes to zero-based index 8,
                // which is row 9.
                if (iCol == iCol_AF || iCol == iCol_AI)
                {
                    foreach (HTKKCMCTableInfo info2 in info.Tables)
                    {
                        int rowIndex = info2.Header.StaticCells[0].CellTemplate.RowIndex;
                        int dataStart = info2.Location.DataLocationTemplateRowStart;
                        double num6 = GeneralFunctions.CalculateColSumTable(sheetView, info2, iCol_AI);
                        sheetView.Cells[dataStart - 2, iCol_AI - 1].Value = num6;
                    }
                }

                // Same tax-office refresh as on 8a, but with no check of the AU code.
                if (iCol == iCol_R)
                {
                    string chiCucT3 = sheetView.Cells[((int)iRow) - 1, iCol_AV - 1].Text.Trim();
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic(sheetView, chiCucT3, (int)iRow, iCol_V, iCol_AX, iCol_AA, iCol_AY, false);
                }


                // The table is chosen from the edited row on every edit. Within that table, the
                // rows whose AU equals "01" are collected.
                int idx = GeneralFunctions.DetectIndexOfTable(info, (int)iRow);
                List<int> rowIndex2 = GeneralFunctions.GetRowIndexInSViewByCompare(sheetView, info.Tables[idx], iCol_AU, "01");
                if (iCol == iCol_E)
                {
                    // If the table holds more than one "01" row, the edited E cell gets the pink
                    // background.
                    if (rowIndex2.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, ((int)iRow) - 1, iCol_E - 1, strChecked, 0);
                    }
                }

                if (iCol == iCol_E)
                    SetLockUnlockBang_P_03_8B(sheetView, info, TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);

                // After E changes, the table is reindexed after its lock state has been set.
                if (iCol == iCol_E)
                GeneralFunctions.fpSpReindexingTableTemplate(sheetView, info.Tables[idx]);
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Reacts to an edit on the 8c sheet: it copies AR into V, locks J by the AP code,
        /// refreshes tax-office columns and always recomputes the per-province totals.
        /// </summary>
        public void OnCellChange8C(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[this.idxPL03_8c];
                SheetView sheetView = winFpSpread.Sheets[this.idxPL03_8c];

                int iCol_C = HTKKFile.ColumnLettersToIndex("C");
                int[] idCell16 = GeneralFunctions.ArrayCellId("J_16");
                int[] idCell40 = GeneralFunctions.ArrayCellId("J_40");
                int iCol_AP = HTKKFile.ColumnLettersToIndex("AP");
                int iCol_J = HTKKFile.ColumnLettersToIndex("J");
                int iCol_M = HTKKFile.ColumnLettersToIndex("M");
                int iCol_AI = HTKKFile.ColumnLettersToIndex("AI");
                int iCol_R = HTKKFile.ColumnLettersToIndex("R");
                int iCol_AK = HTKKFile.ColumnLettersToIndex("AK");
                int iCol_T = HTKKFile.ColumnLettersToIndex("T");
                int iCol_AL = HTKKFile.ColumnLettersToIndex("AL");

                int iCol_A = HTKKFile.ColumnLettersToIndex("C");
                int iCol_AL_1 = HTKKFile.ColumnLettersToIndex("AL");
                int iCol_U = HTKKFile.ColumnLettersToIndex("U");
                int iCol_V = HTKKFile.ColumnLettersToIndex("V");
                int iCol_AR = HTKKFile.ColumnLettersToIndex("AR");
                int iCol_Y = HTKKFile.ColumnLettersToIndex("Y");
                int iCol_Z = HTKKFile.ColumnLettersToIndex("Z");
                int iCol_AA = HTKKFile.ColumnLettersToIndex("AA");
                int iCol_AB = HTKKFile.ColumnLettersToIndex("AB");
                int iCol_AC = HTKKFile.ColumnLettersToIndex("AC");

                // Editing U copies this row's AR value into V.
                if (iCol == iCol_U)
                {
                    sheetView.Cells[((int)iRow) - 1, iCol_V - 1].Value = sheetView.Cells[((int)iRow) - 1, iCol_AR - 1].Value;
                }

                // An edit on the row given by element 1 of the J_40 id, shifted by one to match
                // iRow, copies AR into V for every row of the first table. For example, with
                // dataStartRow 12, i = 0 writes zero-based row 11.
                if (iRow == idCell40[1] + 1)
                {
                    HTKKCMCTableInfo tableInfo = info.Tables[0];
                    int dataStartRow = tableInfo.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < tableInfo.RowsValues.Count; ++i)
                    {
                        sheetView.Cells[dataStartRow + i - 1, iCol_V - 1].Value = sheetView.Cells[dataStartRow + i - 1, iCol_AR - 1].Value;
                    }
                }

                if (iCol == iCol_Z)
                {
                    this.TinhCtG1_TK(winFpSpread);
                }
                if (iCol == iCol_AA)
                {
                    this.TinhCtG2_TK(winFpSpread);
                }
                // Column AP of the edited row decides how J is handled when C changes. Code "03"
                // gets (true, true) and any other value gets (false, false).
                string item = sheetView.Cells[(int)iRow - 1, iCol_AP - 1].Text.Trim();
                if (iCol == iCol_C)
                {
                    if (item == "03")
                    {
                        GeneralFunctions.LockUnLockCol(sheetView, (int)iRow, iCol_J, true, true);
                    }
                    else
                    {
                        GeneralFunctions.LockUnLockCol(sheetView, (int)iRow, iCol_J, false, false);
                    }
                }

                // Editing M fills R/AK/T/AL from the code held in AI of the same row.
                if (iCol == iCol_M)
                {
                    string fpSpCustomTaxNameByCode = sheetView.Cells[(int)iRow - 1, iCol_AI - 1].Text.Trim();
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic(sheetView, fpSpCustomTaxNameByCode, (int)iRow, iCol_R, iCol_AK, iCol_T, iCol_AL, false);
                }

                // Edits on the J_16 or J_40 rows pass -1 to the per-province totals. Any other
                // edit passes the edited column. The totals run on every edit, whatever the
                // column.
                if (iRow == idCell16[1] + 1 || iRow == idCell40[1] + 1)
                {
                    this.TinhTongTheoTinh_Pl03_8C(winFpSpread, ToKhaiInfo, -1);
                }
                else
                {
                    this.TinhTongTheoTinh_Pl03_8C(winFpSpread, ToKhaiInfo, (int)iCol);
                }

                if (iCol == iCol_C)
                SetLockUnlockBang_P_03_8C(sheetView, info, TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);

            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Reacts to an edit on the 9 sheet. Only columns AF, AI and AM have any effect.
        /// </summary>
        public void OnCellChange9(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[this.idxPL03_9];
                SheetView sheetView = winFpSpread.Sheets[this.idxPL03_9];

                int iCol_R = HTKKFile.ColumnLettersToIndex("R");
                int iCol_V = HTKKFile.ColumnLettersToIndex("V");
                int iCol_AA = HTKKFile.ColumnLettersToIndex("AA");
                int iCol_AV = HTKKFile.ColumnLettersToIndex("AV");
                int iCol_AX = HTKKFile.ColumnLettersToIndex("AX");
                int iCol_AY = HTKKFile.ColumnLettersToIndex("AY");
                int iCol_AF = HTKKFile.ColumnLettersToIndex("AF");
                int iCol_AI = HTKKFile.ColumnLettersToIndex("AI");
                int iCol_AM = HTKKFile.ColumnLettersToIndex("AM");
                // The roll-up is given Sheets[0], the first sheet of the spread, and not the 9
                // sheet found at idxPL03_9.
                if (iCol == iCol_AF || iCol == iCol_AI || iCol == iCol_AM)
                this.TongHopCtG5_TK(winFpSpread.Sheets[0]);

            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }
    }
}
