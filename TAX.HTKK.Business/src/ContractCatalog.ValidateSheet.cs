/*
 * Validates the detail table on the second sheet of the spreadsheet and marks failing cells pink,
 * then colours that sheet's tab by the worst error level found. It first clears old marks from
 * every table cell, then walks rows grouped by the key read from column B. Each group's rows go
 * through per-cell checks and helper checks, and sheet-wide helper checks run after the groups.
 * Any failure raises a shared local level to 2. The texts attached to each pink mark are read from
 * fixed rows of column E on the last sheet.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business 
{
    public partial class ContractCatalog
    {
        /// <summary>
        /// The starting error level comes from key 0 of levelWarning, which is read but never
        /// written back. PeriodInfo is used only for its KieuKy value, and the sheet and table
        /// indexes are fixed at sheet 1 and table 0.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {          
            int cellError = 0;
            // TryGetValue sets cellError to 0 when key 0 is absent. Because the checks below only
            // ever raise the level to 2, level 1 (yellow) can only come from this incoming value.
            levelWarning.TryGetValue(0, out cellError);
            SheetView FpSheet1 = winFpSpread.Sheets[1];
            HTKKCMCSheetInfo sheetInfoView1 = ToKhaiInfo.SheetInfos[1];
            // With no sheet info there is nothing to validate, so the method returns before any
            // marks are cleared or the tab colour is changed.
            if (sheetInfoView1 == null) return;

            // Every column index below is used minus 1 when indexing cells, so
            // ColumnLettersToIndex is treated as one-based here, for example "D" as 4 and cell
            // column 3.
            int column4Index = HTKKFile.ColumnLettersToIndex("D");
            int column2Index = HTKKFile.ColumnLettersToIndex("B");
            int column5Index = HTKKFile.ColumnLettersToIndex("E");
            int column6Index = HTKKFile.ColumnLettersToIndex("F");
            int column7Index = HTKKFile.ColumnLettersToIndex("G");
            int column10Index = HTKKFile.ColumnLettersToIndex("J");
            int column11Index = HTKKFile.ColumnLettersToIndex("K");
            int column12Index = HTKKFile.ColumnLettersToIndex("L");
            int column13Index = HTKKFile.ColumnLettersToIndex("M");
            int column14Index = HTKKFile.ColumnLettersToIndex("N");
            int column15Index = HTKKFile.ColumnLettersToIndex("O");
            int column16Index = HTKKFile.ColumnLettersToIndex("P");
            int column19Index = HTKKFile.ColumnLettersToIndex("S");
            int column20Index = HTKKFile.ColumnLettersToIndex("T");
            int column21Index = HTKKFile.ColumnLettersToIndex("U");
            int column22Index = HTKKFile.ColumnLettersToIndex("V");
            int column23Index = HTKKFile.ColumnLettersToIndex("W");
            int column27Index = HTKKFile.ColumnLettersToIndex("AA");
            int column28Index = HTKKFile.ColumnLettersToIndex("AB");
            int column29Index = HTKKFile.ColumnLettersToIndex("AC");
            int column30Index = HTKKFile.ColumnLettersToIndex("AD");
            int column31Index = HTKKFile.ColumnLettersToIndex("AE");
            int column35Index = HTKKFile.ColumnLettersToIndex("AI");
            int column36Index = HTKKFile.ColumnLettersToIndex("AJ");
            int column37Index = HTKKFile.ColumnLettersToIndex("AK");
            int column38Index = HTKKFile.ColumnLettersToIndex("AL");
            int column39Index = HTKKFile.ColumnLettersToIndex("AM");
            int column43Index = HTKKFile.ColumnLettersToIndex("AQ");
            int column44Index = HTKKFile.ColumnLettersToIndex("AR");
            int column45Index = HTKKFile.ColumnLettersToIndex("AS");
            int column47Index = HTKKFile.ColumnLettersToIndex("AU");
            int column46Index = HTKKFile.ColumnLettersToIndex("AT");
            int column48Index = HTKKFile.ColumnLettersToIndex("AV");
            int column32Index = HTKKFile.ColumnLettersToIndex("AF");
            int column34Index = HTKKFile.ColumnLettersToIndex("AH");
            int column33Index = HTKKFile.ColumnLettersToIndex("AG");
            int column54Index = HTKKFile.ColumnLettersToIndex("BB");

            string ndTieuDe1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";

            try
            {
                // Each of these texts comes from column E of the last sheet at a fixed zero-based
                // row, for example row 32 here. These texts are passed to SetNodeBackGroundPink
                // with a mark, so moving rows on that sheet changes which text goes with which
                // failure.
                string ndLyDo = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ndCheckbox17 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ndCheckbox18 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[38, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ndCheckbox19 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[39, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ndCheckbox20 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ndMaHDong = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ndDateOf_NgayLapHDong = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[41, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ndDateTo_ThoiHanBatDau = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[42, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ndDateOf_ThoiHanKetThuc = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[43, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ndDateTo_ThoiHanKetThuc = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[44, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ndCheckbox16 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[19, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ndCheckbox17_2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ndNgayLapHDong = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ndNgayThuTienTruoc = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[45, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ndLyDo2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[46, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ndTuNgay = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[22, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ndDenNgay = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ndKeyCotChiTiet = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ndKyTruocTuNgay = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[52, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ndKyTruocDenNgay = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[53, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                HTKKCMCTableInfo tableInfo2 = sheetInfoView1.Tables[0];
                // The template start row is one-based, matching the "- 1" applied on every cell
                // access below.
                int pRowViewHTKK1 = tableInfo2.Location.DataLocationTemplateRowStart;
                // The result maps a string key from column B to a list of one-based row numbers.
                // Each list's first entry serves as the group's start row further down.
                Dictionary<string, List<int>> htkkRowGroupHasContractCode1 = LayCacHangCungHopDong(FpSheet1, sheetInfoView1, column2Index);
                // Marks from an earlier run are cleared before any check runs, so only current
                // failures remain pink. The clearing covers RowsValues.Count rows from the
                // template start, whichever group they belong to.
                for (int rowIndex = 0; rowIndex < tableInfo2.RowsValues.Count; rowIndex++)
                {
                    foreach (HTKKCMCTableCellInfo r2 in tableInfo2.RowsInfo.Cells)
                    {
                        // Locked cells only have their background reset. Unlocked cells go through
                        // RemoveValidate with false.
                        if (FpSheet1.Cells[pRowViewHTKK1 + rowIndex - 1, r2.CellTemplate.ColIndex - 1].Locked)
                            HTKKFile.RemoveValidateBackGround(FpSheet1, pRowViewHTKK1 + rowIndex - 1, r2.CellTemplate.ColIndex - 1);
                        else HTKKFile.RemoveValidate(FpSheet1, pRowViewHTKK1 + rowIndex - 1, r2.CellTemplate.ColIndex - 1, false);
                    }
                }
            
            // Column F on the first data row must be non-empty no matter what column AF holds. The
            // per-row check below skips rows whose AF value is "1", so this line keeps the first
            // row covered.
            string strValue1 = FpSheet1.Cells[pRowViewHTKK1-1, column6Index - 1].Text.Trim();
            if (string.IsNullOrEmpty(strValue1))
            {
                HTKKFile.SetNodeBackGroundPink(FpSheet1, pRowViewHTKK1-1, column6Index - 1, ndLyDo, 0);
                cellError = 2;
            }

            foreach (KeyValuePair<string, List<int>> rowGroupByContractCode in htkkRowGroupHasContractCode1)
            {
                int pRowStartViewHTKK1 = rowGroupByContractCode.Value[0];
                foreach (int pRowViewHTKK in rowGroupByContractCode.Value)
                {
                    // Despite its name, this variable holds column AF, not column E; column E is
                    // read on the next line into value_of_MaHopDong.
                    var value_column5Index = FpSheet1.Cells[pRowViewHTKK - 1, column32Index - 1].Text.Trim();
                    string value_of_MaHopDong = FpSheet1.Cells[pRowViewHTKK - 1, column5Index - 1].Text.Trim();
                    string value_column6Index = FpSheet1.Cells[pRowViewHTKK - 1, column6Index - 1].Text.Trim();
                    // Column F is required unless AF is exactly "1". For example, AF "1" with F
                    // empty passes, while AF "0" or empty with F empty is marked.
                    if (value_column5Index != "1" && string.IsNullOrEmpty(value_column6Index))
                    {
                        HTKKFile.SetNodeBackGroundPink(FpSheet1, pRowViewHTKK - 1, column6Index - 1, ndLyDo, 0);
                        cellError = 2;
                    }
                    string value_column7Index = FpSheet1.Cells[pRowViewHTKK - 1, column7Index - 1].Text.Trim();

                    // Rows whose column E equals MA_HOP_DONG get the extra required-field checks
                    // below. All other rows skip those checks and face only the unconditional ones
                    // for AB, AC, AE and the helper calls.
                    if (value_of_MaHopDong == MA_HOP_DONG && string.IsNullOrEmpty(value_column7Index))
                    {
                        HTKKFile.SetNodeBackGroundPink(FpSheet1, pRowViewHTKK - 1, column7Index - 1, ndDateOf_ThoiHanKetThuc, 0);
                        cellError = 2;
                    }

                    string value_column10Index = FpSheet1.Cells[pRowViewHTKK - 1, column10Index - 1].Text.Trim();
                    if (value_of_MaHopDong == MA_HOP_DONG && !string.IsNullOrEmpty(value_column10Index))
                    {
                        // The tax-code check on column J runs only when J has text, so an empty J
                        // is accepted.
                        if (!ValidateBase.CheckMaSoThue(value_column10Index))
                        {
                            HTKKFile.SetNodeBackGroundPink(FpSheet1, pRowViewHTKK - 1, column10Index - 1, ndMaHDong, 0);
                            cellError = 2;
                        }
                    }

                    // Convert.ToBoolean turns a null cell value into false. A string value other
                    // than "True" or "False" throws, and the catch below then logs the error and
                    // leaves the tab colour unchanged.
                    bool value_column11Index = Convert.ToBoolean(FpSheet1.Cells[pRowViewHTKK - 1, column11Index - 1].Value);
                    bool value_column12Index = Convert.ToBoolean(FpSheet1.Cells[pRowViewHTKK - 1, column12Index - 1].Value);
                    // For MA_HOP_DONG rows, exactly one of the K and L checkboxes must be set. If
                    // neither is set, both cells are marked with one text. If both are set, both
                    // are marked with another text. One set and one clear passes.
                    if (value_of_MaHopDong == MA_HOP_DONG && !value_column11Index && !value_column12Index)
                    {
                        HTKKFile.SetNodeBackGroundPink(FpSheet1, pRowViewHTKK - 1, column11Index - 1, ndDateTo_ThoiHanKetThuc, 0);
                        HTKKFile.SetNodeBackGroundPink(FpSheet1, pRowViewHTKK - 1, column12Index - 1, ndDateTo_ThoiHanKetThuc, 0);
                        cellError = 2;
                    }
                    else
                    {
                        if (value_of_MaHopDong == MA_HOP_DONG && value_column11Index != false && value_column12Index)
                        {
                            HTKKFile.SetNodeBackGroundPink(FpSheet1, pRowViewHTKK - 1, column11Index - 1, ndNgayLapHDong, 0);
                            HTKKFile.SetNodeBackGroundPink(FpSheet1, pRowViewHTKK - 1, column12Index - 1, ndNgayLapHDong, 0);
                            cellError = 2;
                        }
                    }

                    string value_column13Index = FpSheet1.Cells[pRowViewHTKK - 1, column13Index - 1].Text.Trim();
                    if (value_of_MaHopDong == MA_HOP_DONG && string.IsNullOrEmpty(value_column13Index))
                    {
                        HTKKFile.SetNodeBackGroundPink(FpSheet1, pRowViewHTKK - 1, column13Index - 1, ndLyDo, 0);
                        cellError = 2;
                    }

                    string value_column14Index = FpSheet1.Cells[pRowViewHTKK - 1, column14Index - 1].Text.Trim();
                    if (value_of_MaHopDong == MA_HOP_DONG && string.IsNullOrEmpty(value_column14Index))
                    {
                        HTKKFile.SetNodeBackGroundPink(FpSheet1, pRowViewHTKK - 1, column14Index - 1, ndDateOf_ThoiHanKetThuc, 0);
                        cellError = 2;
                    }

                    string value_column15Index = FpSheet1.Cells[pRowViewHTKK - 1, column15Index - 1].Text.Trim();

                    // These checks on O, T, V and W apply only when checkbox K is set. With K
                    // clear, those cells may be empty.
                    if (value_of_MaHopDong == MA_HOP_DONG && value_column11Index != false && string.IsNullOrEmpty(value_column15Index))
                    {
                        HTKKFile.SetNodeBackGroundPink(FpSheet1, pRowViewHTKK - 1, column15Index - 1, ndDateTo_ThoiHanBatDau, 0);
                        cellError = 2;
                    }

                    string value_column20Index = FpSheet1.Cells[pRowViewHTKK - 1, column20Index - 1].Text.Trim();
                    if (value_of_MaHopDong == MA_HOP_DONG && value_column11Index != false && string.IsNullOrEmpty(value_column20Index))
                    {
                        HTKKFile.SetNodeBackGroundPink(FpSheet1, pRowViewHTKK - 1, column20Index - 1, ndDateOf_NgayLapHDong, 0);
                        cellError = 2;
                    }

                    string value_column22Index = FpSheet1.Cells[pRowViewHTKK - 1, column22Index - 1].Text.Trim();
                    if (value_of_MaHopDong == MA_HOP_DONG && value_column11Index != false && string.IsNullOrEmpty(value_column22Index))
                    {
                        HTKKFile.SetNodeBackGroundPink(FpSheet1, pRowViewHTKK - 1, column22Index - 1, ndDateOf_NgayLapHDong, 0);
                        cellError = 2;
                    }

                    double value_column23Index = Convert.ToDouble(FpSheet1.Cells[pRowViewHTKK - 1, column23Index - 1].Value);
                    if (value_of_MaHopDong == MA_HOP_DONG && value_column11Index != false && value_column23Index == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(FpSheet1, pRowViewHTKK - 1, column23Index - 1, ndDateTo_ThoiHanBatDau, 0);
                        cellError = 2;
                    }

                    // Empty or non-numeric text in column AA is read as 0.
                    int value_column27Index;
                    int.TryParse(FpSheet1.Cells[pRowViewHTKK - 1, column27Index - 1].Text.Trim(), out value_column27Index);

                    // AB and AC are required on every row, whatever the value in column E.
                    string value_column28Index = FpSheet1.Cells[pRowViewHTKK - 1, column28Index - 1].Text.Trim();
                    if (string.IsNullOrEmpty(value_column28Index))
                    {
                        HTKKFile.SetNodeBackGroundPink(FpSheet1, pRowViewHTKK - 1, column28Index - 1, ndLyDo, 0);
                        cellError = 2;
                    }

                    string value_column29Index = FpSheet1.Cells[pRowViewHTKK - 1, column29Index - 1].Text.Trim();
                    if (string.IsNullOrEmpty(value_column29Index))
                    {
                        HTKKFile.SetNodeBackGroundPink(FpSheet1, pRowViewHTKK - 1, column29Index - 1, ndLyDo, 0);
                        cellError = 2;
                    }
                    // The helper receives the group's first row and the current row along with
                    // columns AB, AC and AF. A false result raises the level, and any marking is
                    // left to the helper itself.
                    if (!CheckDenNgayNhoHonTuNgay(FpSheet1, pRowStartViewHTKK1, pRowViewHTKK, column28Index, column29Index, ndKeyCotChiTiet, ndKyTruocTuNgay, ndKyTruocDenNgay, false, column32Index)) cellError = 2;
                    // This second helper works per row with the columns for E, B, AB, AC, AF and
                    // AD. Its two texts come from rows 20 and 19 of the last sheet.
                    bool cungHDKyLienTiep = CheckCungHDCacKyPhaiLienTiep(FpSheet1, sheetInfoView1, pRowViewHTKK, column5Index, column2Index, column28Index, column29Index, column32Index, column30Index, ndCheckbox17_2, ndCheckbox16);
                    if (!cungHDKyLienTiep) cellError = 2;
                    double column31Val = Convert.ToDouble(FpSheet1.Cells[pRowViewHTKK - 1, column31Index - 1].Value);
                    // For MA_HOP_DONG rows, AE may be 0 only when AA is 0 or not a number. For
                    // example, AA "3" with AE empty gives 3 > 0 and 0, so AE is marked. Every
                    // other row must have a non-zero AE, and its mark carries a different text.
                    if (value_of_MaHopDong == MA_HOP_DONG && value_column27Index > 0 && column31Val == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(FpSheet1, pRowViewHTKK - 1, column31Index - 1, ndLyDo2, 0);
                        cellError = 2;
                    }
                    else
                    if (value_of_MaHopDong != MA_HOP_DONG && column31Val == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(FpSheet1, pRowViewHTKK - 1, column31Index - 1, ndNgayThuTienTruoc, 0);
                        cellError = 2;
                    }

                    string value_column47Index = FpSheet1.Cells[pRowViewHTKK - 1, column47Index - 1].Text.Trim();
                    if (value_of_MaHopDong == MA_HOP_DONG && string.IsNullOrEmpty(value_column47Index))
                    {
                        HTKKFile.SetNodeBackGroundPink(FpSheet1, pRowViewHTKK - 1, column47Index - 1, ndLyDo, 0);
                        cellError = 2;
                    }

                    string value_column46Index = FpSheet1.Cells[pRowViewHTKK - 1, column46Index - 1].Text.Trim();
                    string value_column48Index = FpSheet1.Cells[pRowViewHTKK - 1, column48Index - 1].Text.Trim();
                    // Column AT is read here but takes part in no check.
                    if (value_of_MaHopDong == MA_HOP_DONG && string.IsNullOrEmpty(value_column48Index))
                    {
                        HTKKFile.SetNodeBackGroundPink(FpSheet1, pRowViewHTKK - 1, column48Index - 1, ndLyDo, 0);
                        cellError = 2;
                    }

                    // The check on AV runs only once AV is non-empty, so an empty AV gets just the
                    // single pink mark above. It also receives TTinChung, the only use of that
                    // parameter.
                    if (value_of_MaHopDong == MA_HOP_DONG && !string.IsNullOrEmpty(value_column48Index))
                    {
                        if (!CheckSaiCauTrungMaHD(FpSheet1, TTinChung, column48Index, pRowViewHTKK)) cellError = 2;
                    }

                }
                // This runs inside the group loop, once per group. When KieuKy is "D_D" and more
                // than one group exists, each group's start row has its F cell marked, so three
                // groups give three pink cells.
                if (PeriodInfo.KieuKy == "D_D" && htkkRowGroupHasContractCode1.Count > 1)
                {
                    HTKKFile.SetNodeBackGroundPink(FpSheet1, pRowStartViewHTKK1 - 1, column6Index - 1, ndDenNgay, 0);
                    cellError = 2;
                }
            }

            // The three sheet-wide helpers run after all rows have been checked, and each is
            // passed false as its last argument. Because they run last, any marks they make are
            // not cleared again in this call.
            if (!CheckChonHopDongTrungKy(FpSheet1, sheetInfoView1, column2Index, column5Index, column6Index, ndCheckbox19, false))
            {
                cellError = 2;
            }
            if (!CheckChonHopDongDauTien(FpSheet1, sheetInfoView1, column2Index, column5Index, column6Index, ndCheckbox20, false))
            {
                cellError = 2;
            }
            // This text comes from row 51 of the last sheet's column E, like the others. It is
            // read here rather than in the block above and goes only to the check on the next
            // line.
            string ndMaHDong2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

            if (!Check2HopDongKhongDuocLienTiep(FpSheet1, sheetInfoView1, column2Index, column5Index, column6Index, ndMaHDong2, false)) cellError = 2;

            // The tab colour reflects the final level: 2 for pink, 1 for yellow, and anything else
            // for white. Since every failure here sets exactly 2, one failing cell is enough to
            // turn the tab pink.
            if (cellError == 2)
                FpSheet1.FpSpread.TabStrip[1].BackColor = Color.Pink;
            else if (cellError == 1)
                FpSheet1.FpSpread.TabStrip[1].BackColor = Color.Yellow;
            else
            {
                FpSheet1.FpSpread.TabStrip[1].BackColor = Color.White;
            }
        }
        catch (Exception ex)
        {
            // The exception is logged under this method's name. Marks already applied before the
            // failure stay on the sheet, and the tab colour keeps its previous value.
            HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
        }
}
}
}
