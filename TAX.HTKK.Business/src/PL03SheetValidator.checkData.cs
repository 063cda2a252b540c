/*
 * Checks three appendix sheets of a FarPoint Spread workbook, marks failing cells pink with a
 * message and colours each sheet's tab by the worst warning level found. Each method reads a
 * starting level for its sheet from levelWarning, clears earlier marks on the cells it checks,
 * re-applies its rules row by row, and raises the local level to 2 on any failure. Pink means 2,
 * yellow 1 and white anything else; level 1 can only come from the dictionary, which is read but
 * never written here. Column letters and template rows are always reduced by one before indexing
 * Cells, so they are treated as one-based. Any exception is logged and swallowed, so the tab keeps
 * its old colour.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities;
using System.Drawing;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.BusinessLib;

namespace TAX.HTKK.Business
{
    public partial class PL03SheetValidator
    {
        /// <summary>
        /// Walks every table of the sheet. Each table's header is checked first: code cell format,
        /// a share total of 100, a present and unique key, and at least two data rows. Then each
        /// data row gets required-cell, duplicate-combination and repeated type "01" checks.
        /// </summary>
        private void checkPL3_8b(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                // With no entry for this sheet, TryGetValue sets level to 0.
                levelWarning.TryGetValue(idxPL03_8b, out level);
                // A null sheet entry returns before the tab is coloured, so its colour stays as it
                // was.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_8b];
                if (sheetInfo == null)
                    return;
                SheetView sheetView = winFpSpread.Sheets[idxPL03_8b];
                // rowIndexNam and rowIndexMST are used only as positions 1 and 2 in the header's
                // StaticCells list; position 0 gives the header's own row.
                const int rowIndexNam = 1;

                const int rowIndexMST = 2;
                // The last sheet of the workbook holds message texts in column E; these three are
                // read by zero-based row.
                SheetView messageSheet = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1];
                string messMST = messageSheet.Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string messCode = messageSheet.Cells[79, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string messDoubleMSTAndMST = messageSheet.Cells[175, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // The rest of the messages are looked up by cell id through GetMessage on this
                // sheet.
                var messPercent = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_71"));
                var messDoubleMST = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_72"));
                var messDoubleMST1b = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_73"));
                var messMST1bChange = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_207"));

                var colIndexMST = HTKKFile.ColumnLettersToIndex("E");//MST
                var colIndexMSTTinh = HTKKFile.ColumnLettersToIndex("F");//Mã tỉnh 
                var colIndexMaQuan = HTKKFile.ColumnLettersToIndex("P");//Mã quận 
                var colIndexMST1b = HTKKFile.ColumnLettersToIndex("S");//MST-1b
                var colIndexMaQuan1b = HTKKFile.ColumnLettersToIndex("R");//Mã quận 
                var colIndexMSTConTinh = HTKKFile.ColumnLettersToIndex("V");//Mã tỉnh 
                var colIndexCotTyLeChiaTren = HTKKFile.ColumnLettersToIndex("AA");//Cột Tỷ lệ chia
                var colIndexTyLeChiaThuNhapChiuThue = HTKKFile.ColumnLettersToIndex("AF");//Tỷ tệ chia Tn chịu thuế
                var colIndexTyLeChiaThueTNDN = HTKKFile.ColumnLettersToIndex("AI");//Tỷ tệ chia Tn chịu thuế
                var colIndexLoaiTNPhatSinh = HTKKFile.ColumnLettersToIndex("AU");//Loại Tn phát sing

                if (sheetInfo != null)
                {
                    for (int k = 0; k < sheetInfo.Tables.Count; k++)
                    {
                        HTKKCMCTableInfo table = sheetInfo.Tables[k];

                        // Zero-based row of the table's first data row; data row t sits at
                        // startDataLocation + t.
                        int startDataLocation = table.Location.DataLocationTemplateRowStart - 1;

                        int rowIndexMSTTable = table.Header.StaticCells[0].CellTemplate.RowIndex;
                        int rowIndexTinOfTable = table.Header.StaticCells[rowIndexNam].CellTemplate.RowIndex;
                        int colIndexTinOfTable = table.Header.StaticCells[rowIndexNam].CellTemplate.ColIndex;
                        int rowIndexMaTinhOfTable = table.Header.StaticCells[rowIndexMST].CellTemplate.RowIndex;
                        int colIndexMaTinhOfTable = table.Header.StaticCells[rowIndexMST].CellTemplate.ColIndex;

                        // Earlier marks on the header cells are removed so that only the checks
                        // below can mark them again.
                        HTKKFile.RemoveValidate(sheetView, rowIndexMSTTable - 1, colIndexTyLeChiaThueTNDN - 1, false);
                        HTKKFile.RemoveValidate(sheetView, rowIndexMSTTable - 1, colIndexMSTTinh - 1, false);
                        HTKKFile.RemoveValidate(sheetView, rowIndexMaTinhOfTable - 1, colIndexMaTinhOfTable - 1, false);

                        // messTinh, from header position 1, is the key that this table's header
                        // must carry uniquely across the sheet.
                        string messTinh = sheetView.Cells[rowIndexTinOfTable - 1, colIndexTinOfTable - 1].Text;
                        string messMaTinh = sheetView.Cells[rowIndexMaTinhOfTable - 1, colIndexMaTinhOfTable - 1].Text;
                        // An empty code cell is not flagged here; only a non-empty value that
                        // fails CheckMaSoThue is.
                        if (!String.IsNullOrEmpty(messMaTinh) && !ValidateBase.CheckMaSoThue(messMaTinh))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowIndexMaTinhOfTable - 1, colIndexMaTinhOfTable - 1, messCode);
                            level = 2;
                        }

                        double valueTyLeChiaTn = Convert.ToDouble(sheetView.Cells[rowIndexMSTTable - 1, colIndexTyLeChiaThueTNDN - 1].Value);
                        // The header's tax-share percentage must be 100 once rounded to 6
                        // decimals: 33.33 + 33.33 + 33.34 passes despite double leftovers, while
                        // 99.999 fails.
                        if (Math.Round(valueTyLeChiaTn, 6) != 100)//Gia tri theo phu luc
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowIndexMSTTable - 1, colIndexTyLeChiaThueTNDN - 1, messPercent);
                            level = 2;
                        }

                        // Rows across all tables of the sheet are compared in column F against the
                        // header key; more than one match means another table uses the same key.
                        List<int> resultListRow = GeneralFunctions.GetRowIndexInSViewByCompareHeader(sheetView, sheetInfo.Tables, colIndexMSTTinh, messTinh);
                        // Only the first matching branch applies, all on the same header cell:
                        // empty key, then a repeated key, then fewer than two data rows. Example:
                        // a unique key with one data row gets messDoubleMST.
                        if (String.IsNullOrEmpty(messTinh))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowIndexMSTTable - 1, colIndexMSTTinh - 1, messMST);
                            level = 2;
                        }
                        else if (resultListRow.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowIndexMSTTable - 1, colIndexMSTTinh - 1, messMST1bChange);
                            level = 2;
                        }
                        else if (table.RowsValues.Count < 2)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowIndexMSTTable - 1, colIndexMSTTinh - 1, messDoubleMST);
                            level = 2;
                        }

                        // RowsValues.Count sets how many sheet rows from startDataLocation are
                        // treated as data.
                        for (int t = 0; t < table.RowsValues.Count; t++)//bat dau chay o so lieu
                        {
                            // Marks from an earlier run are cleared on the row's checked cells
                            // before the rules below run.
                            HTKKFile.RemoveValidate(sheetView, startDataLocation + t, colIndexMST - 1, false);
                            HTKKFile.RemoveValidate(sheetView, startDataLocation + t, colIndexMST1b - 1, false);
                            HTKKFile.RemoveValidate(sheetView, startDataLocation + t, colIndexMaQuan1b - 1, false);
                            HTKKFile.RemoveValidate(sheetView, startDataLocation + t, colIndexMSTConTinh - 1, false);
                            HTKKFile.RemoveValidate(sheetView, startDataLocation + t, colIndexCotTyLeChiaTren - 1, false);
                            HTKKFile.RemoveValidate(sheetView, startDataLocation + t, colIndexMST - 1, false);

                            var messTinhData = sheetView.Cells[startDataLocation + t, colIndexMST - 1].Text;
                            var messMaTinhData = sheetView.Cells[startDataLocation + t, colIndexMSTTinh - 1].Text;
                            var messMaQuanData = sheetView.Cells[startDataLocation + t, colIndexMaQuan - 1].Text;
                            var messMST1bData = sheetView.Cells[startDataLocation + t, colIndexMST1b - 1].Text;
                            var messMaQuan1bData = sheetView.Cells[startDataLocation + t, colIndexMaQuan1b - 1].Text;
                            var messTinhCon = sheetView.Cells[startDataLocation + t, colIndexMSTConTinh - 1].Text;
                            var messTyLeChiaTren = sheetView.Cells[startDataLocation + t, colIndexCotTyLeChiaTren - 1].Text;
                            var valueTyleChiaTn = ConvertHelpers.ConvertToDouble(sheetView.Cells[startDataLocation + t, colIndexTyLeChiaThuNhapChiuThue - 1].Value);
                            var valueTyleChiaThueTNDN = ConvertHelpers.ConvertToDouble(sheetView.Cells[startDataLocation + t, colIndexTyLeChiaThueTNDN - 1].Value);

                            // A row counts as blank only when all six text cells are empty and
                            // both shares are 0. Example: a row holding only a column AF share of
                            // 50 is not blank, so a missing column E value is flagged.
                            bool isResetRow = true;
                            if (!String.IsNullOrEmpty(messTinhData) || !String.IsNullOrEmpty(messMaTinhData) || !String.IsNullOrEmpty(messMaQuanData) || !String.IsNullOrEmpty(messMST1bData) || !String.IsNullOrEmpty(messMaQuan1bData) || !String.IsNullOrEmpty(messTinhCon) || valueTyleChiaTn != 0 || valueTyleChiaThueTNDN != 0)
                                isResetRow = false;

                            // Only the column E requirement depends on blankness; the checks after
                            // this block run on blank rows too.
                            if (!isResetRow)
                            {
                                if (String.IsNullOrEmpty(messTinhData))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, startDataLocation + t, colIndexMST - 1, messMST);
                                    level = 2;
                                }
                            }

                            // Columns S, R, V and AA together form a combination; a second row in
                            // this table with the same four values marks all four cells on the
                            // current row, and each repeated row is marked when the loop reaches
                            // it.
                            List<int> resultCols = new List<int>() { colIndexMST1b, colIndexMaQuan1b, colIndexMSTConTinh, colIndexCotTyLeChiaTren };
                            List<string> resultValues = new List<string>() { messMST1bData, messMaQuan1bData, messTinhCon, messTyLeChiaTren };
                            List<int> Count = GeneralFunctions.GetRowIndexInSViewByCompares(sheetView, table, resultCols, resultValues);
                            if (Count.Count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, startDataLocation + t, colIndexMST1b - 1, messDoubleMSTAndMST);
                                HTKKFile.SetNodeBackGroundPink(sheetView, startDataLocation + t, colIndexMaQuan1b - 1, messDoubleMSTAndMST);
                                HTKKFile.SetNodeBackGroundPink(sheetView, startDataLocation + t, colIndexMSTConTinh - 1, messDoubleMSTAndMST);
                                HTKKFile.SetNodeBackGroundPink(sheetView, startDataLocation + t, colIndexCotTyLeChiaTren - 1, messDoubleMSTAndMST);
                                level = 2;
                            }

                            // Columns S, R and AA are required only while their cells are
                            // unlocked; locked cells are exempt.
                            if (String.IsNullOrEmpty(messMST1bData) && !sheetView.Cells[startDataLocation + t, colIndexMST1b - 1].Locked)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, startDataLocation + t, colIndexMST1b - 1, messMST);
                                level = 2;
                            }
                            if (String.IsNullOrEmpty(messMaQuan1bData) && !sheetView.Cells[startDataLocation + t, colIndexMaQuan1b - 1].Locked)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, startDataLocation + t, colIndexMaQuan1b - 1, messMST);
                                level = 2;
                            }
                            if (String.IsNullOrEmpty(messTyLeChiaTren) && !sheetView.Cells[startDataLocation + t, colIndexCotTyLeChiaTren - 1].Locked)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, startDataLocation + t, colIndexCotTyLeChiaTren - 1, messMST);
                                level = 2;
                            }

                            // The search for type "01" in column AU does not depend on t, so when
                            // two or more rows hold "01" every row of the table gets column E
                            // marked. This mark does not raise level, so on its own it leaves the
                            // tab colour unchanged.
                            List<int> rowsLoaiTN01 = GeneralFunctions.GetRowIndexInSViewByCompare(sheetView, table, colIndexLoaiTNPhatSinh, "01");
                            if (rowsLoaiTN01.Count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, startDataLocation + t, colIndexMST - 1, messDoubleMST1b);
                            }
                        }
                    }
                }
                // The tab colour reflects the incoming level raised by any failure above.
                if (level == 2)
                    winFpSpread.TabStrip[idxPL03_8b].BackColor = Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[idxPL03_8b].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[idxPL03_8b].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // Logging here means a failure skips the tab colouring above.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks only the first table of the sheet and skips the sheet when hidden. Each row must
        /// have columns C and AP filled, and unlocked M, P and T filled. The type code in column AP
        /// ("01", "02", "03") decides the province-agency check, the column M uniqueness, the
        /// column J format and the duplicate-combination message.
        /// </summary>
        private void checkPL3_8c(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
             try
            {
                int level = 0;
                // With no entry for this sheet, level starts at 0.
                levelWarning.TryGetValue(idxPL03_8c, out level);
                SheetView sheetView = winFpSpread.Sheets[idxPL03_8c];

                // A hidden sheet returns before the tab is coloured.
                if (!sheetView.Visible)
                    return;

                var messMST = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_26"));
                var messMST1b = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_68"));
                var messMSTWrongXML = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_196"));
                var messWrongLoaiTNPS = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_197"));

                // Only Tables[0] is read, both for the first data row here and for the row count
                // and duplicate searches below.
                int startDataLocation = ToKhaiInfo.SheetInfos[idxPL03_8c].Tables[0].Location.DataLocationTemplateRowStart - 1;
                // These hold the current row's texts and are overwritten on each pass of the loop.
                string c = "";
                string mst1b = "";
                string mst1bTinh = "";
                string mstCon = "";
                string pt1 = "";
                string pt1b = "";
                string pt2 = "";

                // Mapping used below: c is column C, pt1 the type code in AP, pt1b the code in J,
                // mst1b column P, mst1bTinh column M, mstCon column R and pt2 column T.
                int colIndexMST1C = HTKKFile.ColumnLettersToIndex("C");//Mã tỉnh 
                int colIndexDesMST1C = HTKKFile.ColumnLettersToIndex("AP");//Mã tỉnh 
                int colIndexMST = HTKKFile.ColumnLettersToIndex("E");//MST
                int colIndexMSTTinh = HTKKFile.ColumnLettersToIndex("J");//Mã tỉnh 
                int colIndexMST1b = HTKKFile.ColumnLettersToIndex("P");//MST-1b
                int colIndexMST1bTinh = HTKKFile.ColumnLettersToIndex("M");
                int colIndexMSTCon = HTKKFile.ColumnLettersToIndex("R");//MST-Con
                int colIndexMSTConTinh = HTKKFile.ColumnLettersToIndex("T");
                int colIndexMSTConTenTinh = HTKKFile.ColumnLettersToIndex("AJ");
                int colIndexTyLeChiaThueTNDN = HTKKFile.ColumnLettersToIndex("AI");//Tỷ tệ chia Tn chịu thuế

                    for (int t = 0; t < ToKhaiInfo.SheetInfos[idxPL03_8c].Tables[0].RowsValues.Count; t++)//bat dau chay o so lieu
                    {

                        c  = sheetView.Cells[startDataLocation + t, colIndexMST1C - 1].Text;
                        pt1 = sheetView.Cells[startDataLocation + t, colIndexDesMST1C - 1].Text;
                        pt1b = sheetView.Cells[startDataLocation + t, colIndexMSTTinh - 1].Text;
                        mst1b = sheetView.Cells[startDataLocation + t, colIndexMST1b - 1].Text;
                        mst1bTinh = sheetView.Cells[startDataLocation + t, colIndexMST1bTinh - 1].Text;
                        mstCon = sheetView.Cells[startDataLocation + t, colIndexMSTCon - 1].Text;
                        pt2 = sheetView.Cells[startDataLocation + t, colIndexMSTConTinh - 1].Text;

                    // Marks are cleared on columns C, E, J, P, M and T of the row; columns AP and
                    // R are not cleared here.
                    HTKKFile.RemoveValidate(sheetView, startDataLocation + t, colIndexMST1C - 1, false);
                    HTKKFile.RemoveValidate(sheetView, startDataLocation + t, colIndexMST - 1, false);
                    HTKKFile.RemoveValidate(sheetView, startDataLocation + t, colIndexMSTTinh - 1, false);
                    HTKKFile.RemoveValidate(sheetView, startDataLocation + t, colIndexMST1b - 1, false);
                    HTKKFile.RemoveValidate(sheetView, startDataLocation + t, colIndexMST1bTinh - 1, false);
                    HTKKFile.RemoveValidate(sheetView, startDataLocation + t, colIndexMSTConTinh - 1, false);

                    // A missing value in column C or in the type column AP is reported on column
                    // C.
                    if (String.IsNullOrEmpty(c) || String.IsNullOrEmpty(pt1))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, startDataLocation + t, colIndexMST1C - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_26")));
                        level = 2;
                    }
                    // Columns M, P and T are required only while their cells are unlocked.
                    if (String.IsNullOrEmpty(mst1bTinh) && !sheetView.Cells[startDataLocation + t, colIndexMST1bTinh - 1].Locked)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, startDataLocation + t, colIndexMST1bTinh - 1, messMST);
                        level = 2;
                    }

                    if (String.IsNullOrEmpty(mst1b) && !sheetView.Cells[startDataLocation + t, colIndexMST1b - 1].Locked)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, startDataLocation + t, colIndexMST1b - 1, messMST);
                        level = 2;
                    }

                    if (String.IsNullOrEmpty(pt2) && !sheetView.Cells[startDataLocation + t, colIndexMSTConTinh - 1].Locked)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, startDataLocation + t, colIndexMSTConTinh - 1, messMST);
                        level = 2;
                    }

                    List<int> CountMST1 = null;
                    // Types "01" to "03" share two checks: the province-agency check and
                    // uniqueness of column M within the table.
                    if (pt1 == "01" || pt1 == "02" || pt1 == "03")
                        {
                            // The helper receives the filer's two agency codes, the row as
                            // one-based (zero-based index plus one) and -1 for three further
                            // column arguments; only its true result raises level here.
                            if (GeneralFunctions.CheckTinhTheoCQTDangBangKhac_TSC(TTinChung.maCQTCapCuc, TTinChung.maCQTNoiNop, sheetView, colIndexMST1bTinh, colIndexTyLeChiaThueTNDN, colIndexMST1b, colIndexMSTConTenTinh, -1, -1, -1, startDataLocation + t + 1))
                            {// Mã tỉnh của công ty khác với mã tỉnh báo cáo
                                level = 2;
                            }

                            // More than one row with the same column M value, this row included,
                            // marks column M with messMST1b.
                            CountMST1 = GeneralFunctions.GetRowIndexInSViewByCompare(sheetView, ToKhaiInfo.SheetInfos[idxPL03_8c].Tables[0], colIndexMST1bTinh, mst1bTinh);
                            if (CountMST1.Count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, startDataLocation + t, colIndexMST1bTinh - 1, messMST1b);
                                level = 2;
                            }
                        }

                        // Type "01" needs column J filled with 13 or 14 characters that pass
                        // CheckMaSoThue. Example: a 10-character value gets E_74, and a
                        // 14-character value that fails the check gets E_80.
                        if (pt1 == "01")
                        {
                            if (String.IsNullOrEmpty(pt1b))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, startDataLocation + t, colIndexMSTTinh - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_53")));
                                level = 2;
                            }
                            else
                            {
                                if (pt1b.Length == 13 || pt1b.Length == 14)
                                {
                                    if (!ValidateBase.CheckMaSoThue(pt1b))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, startDataLocation + t, colIndexMSTTinh - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_80")));
                                        level = 2;
                                    }
                                }
                                else
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, startDataLocation + t, colIndexMSTTinh - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_74")));
                                    level = 2;
                                }
                            }
                        }
                        else if (pt1 == "02")
                        {
                            // Type "02" needs column J filled with exactly 5 characters passing
                            // CheckMaSoThue5So. Example: "1234" gets E_66, the same message as an
                            // empty cell, while a 5-character value goes on to the 5-digit check
                            // and gets E_81 if it fails.
                            if (String.IsNullOrEmpty(pt1b))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, startDataLocation + t, colIndexMSTTinh - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_66")));
                                level = 2;
                            }
                            else
                            {
                                if (pt1b.Length!=5)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, startDataLocation + t, colIndexMSTTinh - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_66")));
                                    level = 2;
                                }
                                if (pt1b.Length==5)
                                {
                                    if (!ValidateBase.CheckMaSoThue5So(pt1b))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, startDataLocation + t, colIndexMSTTinh - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_81")));
                                        level = 2;
                                    }
                                }
                            }
                        }
                        // For types "01" and "02", a second row sharing the same AP, P, M, R and T
                        // values marks column C. Only the message differs between the two types,
                        // and other type codes get no such check.
                        if (pt1 == "01")
                        {
                            List<int> resultCols = new List<int>() { colIndexDesMST1C, colIndexMST1b, colIndexMST1bTinh, colIndexMSTCon, colIndexMSTConTinh };
                            List<string> resultVals = new List<string>() { pt1, mst1b, mst1bTinh, mstCon, pt2 };
                            List<int> Count = GeneralFunctions.GetRowIndexInSViewByCompares(sheetView, ToKhaiInfo.SheetInfos[idxPL03_8c].Tables[0], resultCols, resultVals);
                            if (Count.Count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, startDataLocation + t, colIndexMST1C - 1, messMSTWrongXML);
                                level = 2;
                            }
                        }
                        if (pt1 == "02")
                        {
                            List<int> resultCols = new List<int>() { colIndexDesMST1C, colIndexMST1b, colIndexMST1bTinh, colIndexMSTCon, colIndexMSTConTinh };
                            List<string> resultVals = new List<string>() { pt1, mst1b, mst1bTinh, mstCon, pt2 };
                            List<int> Count = GeneralFunctions.GetRowIndexInSViewByCompares(sheetView, ToKhaiInfo.SheetInfos[idxPL03_8c].Tables[0], resultCols, resultVals);
                            if (Count.Count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, startDataLocation + t, colIndexMST1C - 1, messWrongLoaiTNPS);
                                level = 2;
                            }
                        }                                       
                    }


                // Pink wins over yellow; level 1 survives only if the dictionary supplied it and
                // no rule above raised it.
                if (level == 2)
                    winFpSpread.TabStrip[idxPL03_8c].BackColor = Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[idxPL03_8c].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[idxPL03_8c].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // An exception here stops the loop and leaves the tab colour unchanged.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// No cell rules run for this sheet; when visible, the tab is only coloured from the level
        /// stored in levelWarning, and a hidden sheet keeps its colour.
        /// </summary>
        private void checkPL3_9(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
         {
             try
            {
                int level = 0;
                levelWarning.TryGetValue(idxPL03_9, out level);
                SheetView sheetView = winFpSpread.Sheets[idxPL03_9];

                if (!sheetView.Visible)
                    return;
                
                // Without a dictionary entry the level is 0 and the tab turns white.
                if (level == 2)
                    winFpSpread.TabStrip[idxPL03_9].BackColor = Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[idxPL03_9].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[idxPL03_9].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
