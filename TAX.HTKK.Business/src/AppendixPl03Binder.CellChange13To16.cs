/*
 * Four cell-change handlers, one for each of four appendix sheets (the sheets at idxPL03_8a,
 * idxPL03_8b, idxPL03_8c and idxPL03_9), react to an edit at a 1-based row and column of the
 * spread. Each handler turns fixed column letters into 1-based indexes with
 * HTKKFile.ColumnLettersToIndex and subtracts one whenever it addresses sheet.Cells. It then
 * branches on which column was edited, and sometimes on a code read from another column of the
 * same row. The branches lock or unlock cells, copy values, run totalling helpers of this class
 * and reapply the sheet-wide lock rules. Every handler logs any exception under its own method
 * name and does not rethrow it.
 */
using System;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using System.Reflection;

namespace TAX.HTKK.Business
{
    public partial class AppendixPl03Binder
    {
        /// <summary>
        /// Handles an edit on sheet idxPL03_8a. iRow and iCol are 1-based, which is why cell access
        /// subtracts one while LockUnLockCol receives them unchanged.
        /// </summary>
        public void CellChange_13(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // The catch below logs and swallows the exception, so a failure part-way leaves any
            // lock or value changes already made in place and the caller sees no error.
            try
            {
                SheetView sheet = winFpSpread.Sheets[this.idxPL03_8a];
                // ColumnLettersToIndex gives 1-based indexes, so "F" compares equal to an iCol of
                // 6 and addresses Cells[..., 5].
                int SttCol = HTKKFile.ColumnLettersToIndex("F");
                int SttHdh =  HTKKFile.ColumnLettersToIndex("P");
                int SttHdc = HTKKFile.ColumnLettersToIndex("T");
                int SttGd = HTKKFile.ColumnLettersToIndex("R");
                int SttKh = HTKKFile.ColumnLettersToIndex("V");
                int SttCtG = HTKKFile.ColumnLettersToIndex("AA");
                int SttDtT = HTKKFile.ColumnLettersToIndex("BB");
                int SttLoaiTS = HTKKFile.ColumnLettersToIndex("AV");
                int SttTinhHinh = HTKKFile.ColumnLettersToIndex("AX");
                int SttMucDich = HTKKFile.ColumnLettersToIndex("AY");
                int SttLoaiTien = HTKKFile.ColumnLettersToIndex("E");
                int SttCtGTCtt = HTKKFile.ColumnLettersToIndex("AU");
                int SttKH_Tthuoc = HTKKFile.ColumnLettersToIndex("AM");
                int SttNKH_Tthuoc = HTKKFile.ColumnLettersToIndex("AN");




                string toKhai = string.Empty;
                // The code in column AU of the edited row drives the branches below; Trim means
                // padded text such as " 01" still matches.
                toKhai = sheet.Cells[(int)iRow - 1, SttCtGTCtt - 1].Text.Trim();
                if (toKhai == "01" && iCol == SttLoaiTien)
                {
                    // For code "01", editing column E writes TTinChung.mst into column P of that
                    // row, then locks or unlocks P and applies ThayDoiTinhTheoCQTDangBang for this
                    // row only (the final argument false).
                    sheet.Cells[(int)iRow - 1, SttHdh - 1].Value =  TTinChung.mst;
                    GeneralFunctions.LockUnLockCol(sheet, (int)iRow, SttHdh, true, false);
                    this.ThayDoiTinhTheoCQTDangBang(TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy, sheet, ToKhaiInfo.SheetInfos[this.idxPL03_8a], SttGd, SttLoaiTS, SttHdc, SttDtT, (int)iRow, false);
                    SetLockUnlockBang_P_03_8A(sheet, ToKhaiInfo.SheetInfos[this.idxPL03_8a], TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);
                }

                // For any code other than "01", including an empty cell, editing column E calls
                // LockUnLockCol on columns P, R, T and AA with the flags (false, true).
                if (toKhai != "01")
                {
                    if (iCol == SttLoaiTien)
                    {
                        GeneralFunctions.LockUnLockCol(sheet, (int)iRow,SttHdh, false, true);
                        GeneralFunctions.LockUnLockCol(sheet, (int)iRow,SttGd, false, true);
                        GeneralFunctions.LockUnLockCol(sheet, (int)iRow,SttHdc, false, true);
                        GeneralFunctions.LockUnLockCol(sheet, (int)iRow,SttCtG, false, true);
                    }
                }

                // Editing column R reloads header information for TTinChung.mst.
                if (iCol == SttGd)
                {
                    GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                }
                // Column AN edits rerun TinhCtG4_TK and column AM edits rerun TinhCtG3_TK, both
                // over the whole spread.
                if (iCol == SttNKH_Tthuoc) this.TinhCtG4_TK(winFpSpread);
                if (iCol == SttKH_Tthuoc) this.TinhCtG3_TK(winFpSpread);                
                // Code "04" also passes the "not 01" branch above, so column P first gets (false,
                // true) and then this call with (true, true) is applied last.
                if (toKhai == "04")
                {
                    if (iCol == SttLoaiTien)
                    {
                        GeneralFunctions.LockUnLockCol(sheet, (int)iRow, SttHdh, true, true);
                    }
                }

                // Every column E edit reapplies the sheet lock rules; for code "01" this is the
                // second call in the same edit.
                if (iCol == SttLoaiTien) SetLockUnlockBang_P_03_8A(sheet, ToKhaiInfo.SheetInfos[this.idxPL03_8a], TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);
            }
            catch (Exception ex) { HTKKFile.Log(error: ex, MethodName: MethodBase.GetCurrentMethod().Name); }
        }
        
        /// <summary>
        /// Handles an edit on sheet idxPL03_8b, whose layout comes from ToKhaiInfo.SheetInfos at
        /// the same index as the spread sheet.
        /// </summary>
        public void CellChange_14(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {                
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[this.idxPL03_8b];
                SheetView sheet = winFpSpread.Sheets[this.idxPL03_8b];
                int SttLoaiTien = HTKKFile.ColumnLettersToIndex("E");
                int SttCol = HTKKFile.ColumnLettersToIndex("F");
                int SttCqt = HTKKFile.ColumnLettersToIndex("P");
                int SttTt = HTKKFile.ColumnLettersToIndex("S");
                int SttNhomPl = HTKKFile.ColumnLettersToIndex("AW");
                int SttGd = HTKKFile.ColumnLettersToIndex("R");
                int SttTinhHinh = HTKKFile.ColumnLettersToIndex("AV");
                int SttKh = HTKKFile.ColumnLettersToIndex("V");
                int SttMucDich = HTKKFile.ColumnLettersToIndex("AX");
                int SttCtG = HTKKFile.ColumnLettersToIndex("AA");
                int SttDtT = HTKKFile.ColumnLettersToIndex("AY");
                int SttTscb_Tthuoc = HTKKFile.ColumnLettersToIndex("AF");
                int SttKhauhao_Tthuoc = HTKKFile.ColumnLettersToIndex("AI");
                int SttTgHdong = HTKKFile.ColumnLettersToIndex("AM");
                int SttLDongQuy = HTKKFile.ColumnLettersToIndex("BI");
                int SttTgTra_TsCoDDuoc = HTKKFile.ColumnLettersToIndex("AP");
                int SttLDongTron = HTKKFile.ColumnLettersToIndex("BJ");
                int SttCtGCmm = HTKKFile.ColumnLettersToIndex("AU");
                int SttDtTCmm = HTKKFile.ColumnLettersToIndex("BB");
                int SttTscb_Tchat = HTKKFile.ColumnLettersToIndex("BC");
                int SttKhauhao_Tchat = HTKKFile.ColumnLettersToIndex("BD");
                int SttTgHdCtPsinh = HTKKFile.ColumnLettersToIndex("BE");
                int SttTgTra_DtnCoDKienDdc = HTKKFile.ColumnLettersToIndex("BF");
                int SttTgTra_DtnKhNen = HTKKFile.ColumnLettersToIndex("BG");
                int SttCtGKc = HTKKFile.ColumnLettersToIndex("AZ");
                int SttDtTKc = HTKKFile.ColumnLettersToIndex("BA");
                int[] col_DuNo_HDCoBan = GeneralFunctions.ArrayCellId("AU_7");
                int[] col_DuNo_GiaBanLai = GeneralFunctions.ArrayCellId("AU_8");

                // Text read from zero-based row 72, column E, of the last sheet in the spread; it
                // is only passed to SetNodeBackGroundPink below.
                string day = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[72, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();



                // Editing column E runs all three SetLaiDongCon calls; editing AF, P or F runs
                // only the one whose column pair starts with that column (AF with BB, P with BC, F
                // with BD).
                if (iCol == SttLoaiTien || iCol == SttTscb_Tthuoc)
                {
                    GeneralFunctions.SetLaiDongCon(sheet, SheetInfo, -1, -1, SttTscb_Tthuoc, SttDtTCmm, 0);
                }
                if (iCol == SttLoaiTien || iCol == SttCqt)
                {
                    GeneralFunctions.SetLaiDongCon(sheet, SheetInfo, -1, -1, SttCqt, SttTscb_Tchat, 0);
                }
                if (iCol == SttLoaiTien || iCol == SttCol)
                {
                    GeneralFunctions.SetLaiDongCon(sheet, SheetInfo, -1, -1, SttCol, SttKhauhao_Tchat, 0);
                }
                // After an edit in AF or AI, each table on the sheet gets the column AI sum from
                // CalculateColSumTable written above its data.
                if (iCol == SttTscb_Tthuoc || iCol == SttKhauhao_Tthuoc)
                {
                    foreach (HTKKCMCTableInfo table in SheetInfo.Tables)
                    {
                        int rHeaderStart = table.Header.StaticCells[0].CellTemplate.RowIndex;
                        int rDatastart = table.Location.DataLocationTemplateRowStart;

                        double sum = GeneralFunctions.CalculateColSumTable(sheet, table, SttKhauhao_Tthuoc);
                        // rDatastart is a 1-based row, so rDatastart - 2 is the zero-based index
                        // of the row just above the first data row; for data starting at row 10
                        // the sum lands in Cells[8, AI - 1], shown as row 9.
                        sheet.Cells[rDatastart - 2, SttKhauhao_Tthuoc - 1].Value = sum;
                    }
                }



                // The table index is found from the edited row on every edit, before any column
                // test, and is reused for the duplicate check and the reindexing below.
                int index = GeneralFunctions.DetectIndexOfTable(SheetInfo, (int)iRow);
                List<int> rowA = GeneralFunctions.GetRowIndexInSViewByCompare(sheet, SheetInfo.Tables[index], SttCtGCmm, "01");

                // When column E changes and the helper returns more than one row of this table
                // comparing column AU with "01", the edited cell is marked pink with the text read
                // above.
                if (iCol == SttLoaiTien)
                {
                    if (rowA.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, (int)iRow - 1, SttLoaiTien - 1, day, 0);
                    }
                }
                // The sheet lock rules are reapplied before the table's rows are reindexed, both
                // only for column E edits.
                if (iCol == SttLoaiTien) SetLockUnlockBang_P_03_8B(sheet, SheetInfo, TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);

                if (iCol == SttLoaiTien) GeneralFunctions.fpSpReindexingTableTemplate(sheet, SheetInfo.Tables[index]);

            }
            catch (Exception ex) { HTKKFile.Log(error: ex, MethodName: MethodBase.GetCurrentMethod().Name); }
        }

        /// <summary>
        /// Handles an edit on sheet idxPL03_8c; column U is copied into V from AR, and rows 16 and
        /// 40 of column J act as trigger rows.
        /// </summary>
        public void CellChange_15(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[this.idxPL03_8c];
                SheetView sheet = winFpSpread.Sheets[this.idxPL03_8c];
                int SttCol = HTKKFile.ColumnLettersToIndex("C");
                // Element 1 of each array, plus one, is compared with the 1-based iRow, so element
                // 1 is used as a zero-based row index.
                int[] col_a_b_c_Tsdadung = GeneralFunctions.ArrayCellId("J_16");
                int[] col_d_e_g_Dmqt = GeneralFunctions.ArrayCellId("J_40");
                int SttDauTu = HTKKFile.ColumnLettersToIndex("AP");
                int SttNguyenGia = HTKKFile.ColumnLettersToIndex("J");
                int SttKH = HTKKFile.ColumnLettersToIndex("M");
                int SttLoaiTT = HTKKFile.ColumnLettersToIndex("AI");
                int SttGd = HTKKFile.ColumnLettersToIndex("R");
                int SttNhom = HTKKFile.ColumnLettersToIndex("AK");
                int SttTinhHinh = HTKKFile.ColumnLettersToIndex("T");
                int SttNhomTscd = HTKKFile.ColumnLettersToIndex("AL");

                int SttCol25x = HTKKFile.ColumnLettersToIndex("C");
                int SttNhomTscd25x = HTKKFile.ColumnLettersToIndex("AL");

                int SttBanCL = HTKKFile.ColumnLettersToIndex("U");
                int SttTinhHinhCL = HTKKFile.ColumnLettersToIndex("V");
                int SttTinhHinhTL = HTKKFile.ColumnLettersToIndex("AR");

                int SttTinhTrang = HTKKFile.ColumnLettersToIndex("Y");
                int SttCT1 = HTKKFile.ColumnLettersToIndex("Z");
                int SttCT2 = HTKKFile.ColumnLettersToIndex("AA");
                int SttCT3 = HTKKFile.ColumnLettersToIndex("AB");
                int SttCT4 = HTKKFile.ColumnLettersToIndex("AC");

                //set default
                if (iCol == SttBanCL)
                {
                    // Editing column U copies the value in column AR of the same row into column
                    // V, replacing whatever V held.
                    sheet.Cells[(int)iRow - 1, SttTinhHinhCL - 1].Value = sheet.Cells[(int)iRow - 1, SttTinhHinhTL - 1].Value;
                }

                // An edit in the J_40 row, in any column, repeats that AR-to-V copy for every data
                // row of the first table. For example, data starting at row 20 with three
                // RowsValues entries updates zero-based rows 19, 20 and 21.
                if (iRow == col_d_e_g_Dmqt[1] + 1)
                {
                    HTKKCMCTableInfo table = SheetInfo.Tables[0];
                    int rDatastart = table.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        sheet.Cells[rDatastart + i - 1, SttTinhHinhCL - 1].Value = sheet.Cells[rDatastart + i - 1, SttTinhHinhTL - 1].Value;
                    }

                }
                // Columns Z and AA rerun the TinhCtG1_TK and TinhCtG2_TK totals respectively.
                if (iCol == SttCT1) this.TinhCtG1_TK(winFpSpread);
                if (iCol == SttCT2) this.TinhCtG2_TK(winFpSpread);


                // The code in column AP of the edited row decides how column J is locked when
                // column C changes.
                string toKhai = sheet.Cells[(int)iRow - 1, SttDauTu - 1].Text.Trim();

                // Code "03" calls LockUnLockCol on column J with (true, true); any other code,
                // including an empty cell, uses (false, false).
                if(iCol == SttCol)
                {
                    if(toKhai == "03")
                    {
                        GeneralFunctions.LockUnLockCol(sheet, (int)iRow, SttNguyenGia, true,true);
                    }
                    else
                    {
                        GeneralFunctions.LockUnLockCol(sheet, (int)iRow, SttNguyenGia, false, false);
                    }
                }
                

                // Edits in the J_16 or J_40 rows pass -1 to TinhTongTheoTinh_Pl03_8C instead of
                // the edited column; all other edits pass iCol.
                if(iRow == col_a_b_c_Tsdadung[1] + 1 || iRow == col_d_e_g_Dmqt[1] + 1)
                {
                    this.TinhTongTheoTinh_Pl03_8C(winFpSpread, ToKhaiInfo,-1);
                }
                else
                {
                    this.TinhTongTheoTinh_Pl03_8C(winFpSpread, ToKhaiInfo, (int)iCol);
                }

                // Column C edits end by reapplying the sheet lock rules, after the totals above
                // have been recomputed.
                if (iCol == SttCol) SetLockUnlockBang_P_03_8C(sheet, SheetInfo, TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);
            }
            catch (Exception ex) { HTKKFile.Log(error: ex, MethodName: MethodBase.GetCurrentMethod().Name); }
        }

        /// <summary>
        /// Handles an edit on sheet idxPL03_9; only three columns trigger any work.
        /// </summary>
        public void CellChange_16(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[this.idxPL03_9];
                SheetView sheet = winFpSpread.Sheets[this.idxPL03_9];
                int SttCol = HTKKFile.ColumnLettersToIndex("R");
                int SttCtG = HTKKFile.ColumnLettersToIndex("V");
                int SttDtT = HTKKFile.ColumnLettersToIndex("AA");
                int SttLoaiTS = HTKKFile.ColumnLettersToIndex("AV");
                int SttBanCL = HTKKFile.ColumnLettersToIndex("AX");
                int SttMucDich = HTKKFile.ColumnLettersToIndex("AY");

                int SttKhauhao_Tthuoc = HTKKFile.ColumnLettersToIndex("AF");
                int SttKH_TrongKY = HTKKFile.ColumnLettersToIndex("AI");
                int SttKH_Tchat = HTKKFile.ColumnLettersToIndex("AM");

                // Edits in AF, AI or AM rerun TongHopCtG5_TK, which is given the spread's first
                // sheet rather than the idxPL03_9 sheet.
                if (iCol == SttKhauhao_Tthuoc || iCol == SttKH_TrongKY || iCol == SttKH_Tchat)
                    this.TongHopCtG5_TK(winFpSpread.Sheets[0]);

            }
            catch (Exception ex) { HTKKFile.Log(error: ex, MethodName: MethodBase.GetCurrentMethod().Name); }
        }
    }
}
