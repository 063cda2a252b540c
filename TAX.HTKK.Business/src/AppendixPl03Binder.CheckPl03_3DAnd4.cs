/*
 * Checks two appendix sheets of a tax declaration held in a FarPoint spreadsheet control. Each
 * check marks bad cells pink with a message and then colours the sheet's tab by the worst level
 * found. Both checks take their starting level from the shared levelWarning dictionary and raise
 * it only to 2. They never write it back, so a 1 stored there still gives a yellow tab. In each
 * pass the cells are cleared with RemoveValidate before they are checked, so a cell keeps a pink
 * mark only if this pass sets one. Any exception is logged and ends that sheet's check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// TT 80
    /// </summary>
    public partial class AppendixPl03Binder
    {
        /// <summary>
        /// Checks sheet idxPL03_3d table by table. First it checks the header cells: duplicate
        /// authority codes, the two checkboxes and the ranges they make required, numeric limits,
        /// and the incentive code with its follow-up checks. Then it checks each data row:
        /// province, related company, tax code, years and the two counts. Any failed check sets
        /// level to 2.
        /// </summary>
        void checkPL3_3D(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                // When the key is absent, TryGetValue sets level to 0. This method only ever
                // assigns 2, so a stored 1 survives to the tab-colour step and turns the tab
                // yellow.
                levelWarning.TryGetValue(idxPL03_3d, out level);
                TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_3d];
                // If there is no sheet info, nothing is checked and the tab colour is left
                // unchanged.
                if (sheetInfo != null)
                {
                    SheetView sheetView = winFpSpread.Sheets[idxPL03_3d];

                    // The message texts come from the last sheet of the control, at fixed
                    // zero-based rows and column E. ColumnLettersToIndex gives a number one too
                    // high for Cells, hence the "- 1". If rows are moved on that sheet, these
                    // texts read the wrong cells.
                    string MSG16 = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[25, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                    string MSG27 = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[32, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                    string MAUTK4 = HTKKFile.GetMessage(sheetView, TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_205"));
                    string MSG28 = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[64, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                    string MSG48A = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[173, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                    string MSG48B = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[176, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                    string MSG48C = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[177, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                    string MSG48D = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[178, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                    string MSG49 = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[152, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                    // These messages are looked up through GetMessage by cell id rather than read
                    // at a fixed row. They are shared by the tax-code checks in the row loop.
                    string MK68 = HTKKFile.GetMessage(sheetView, TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_30")); //mã ST
                    string MK69 = HTKKFile.GetMessage(sheetView, TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_65")); //mã 13 - 14
                    string MK70 = HTKKFile.GetMessage(sheetView, TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_66")); //mã 5
                    string MK71 = HTKKFile.GetMessage(sheetView, TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_74"));  //mã MST khong khop với magt cua to khai
                    string MSC1D = HTKKFile.GetMessage(sheetView, TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_215")); //quan hệ là phụ thuộc
                    string MSB5 = HTKKFile.GetMessage(sheetView, TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_75")); //mã ct13a
                    string MSB6 = HTKKFile.GetMessage(sheetView, TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_76"));  //mã ct13b

                    string MSCCC = HTKKFile.GetMessage(sheetView, TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_214")); //in dam

                    // These column numbers are kept unshifted, and each Cells or RemoveValidate
                    // call subtracts 1. CheckKhongDuocLonHonNamHienTai is the one call that gets
                    // colNam unshifted.
                    int colBd = HTKKFile.ColumnLettersToIndex("D"), colMSTBD = HTKKFile.ColumnLettersToIndex("F");
                    int colNamBd = HTKKFile.ColumnLettersToIndex("I"), colNamKT = HTKKFile.ColumnLettersToIndex("K");
                    int colVNLD = HTKKFile.ColumnLettersToIndex("AG"), colTNit = HTKKFile.ColumnLettersToIndex("AQ");
                    int colNam = HTKKFile.ColumnLettersToIndex("O");

                    int col = HTKKFile.ColumnLettersToIndex("BA");

                    if (sheetInfo != null)
                    {
                        List<string> lstError = new List<string>();

                        for (int idxTable = 0; idxTable < sheetInfo.Tables.Count; idxTable++)
                        {

                            TAX.HTKK.Utilities.Entity.HTKKCMCTableInfo tableInfo = sheetInfo.Tables[idxTable];

                            // This is the zero-based sheet row of the first data row, since the
                            // template row start is one higher than the Cells index.
                            int indexRowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                            string[] mst = new string[tableInfo.RowsInfo.Cells.Count];

                            // List.Find returns null when no header cell has the path. Each of
                            // these cells is dereferenced below, so a template without any one of
                            // them throws, and the catch ends the whole sheet check before the tab
                            // is coloured.
                            TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo ten_uu = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ten")),
                                ma_uu = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma")),
                                cucThue23 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23")),
                                maCucThue23 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("pathMaCucThue23")),
                                ct10a_ten = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct10a_ten")),
                                ct10a_ma = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct10a_ma")),
                                ct09c_ten = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ten")),
                                ct09c_ma = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ma")),
                                ct09b_ten = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ten")),
                                ct09b_ma = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ma")),
                                ct09a_ten = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ten")),
                                ct09a_ma = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ma")),
                                ct10 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct10")),
                                ct11 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct11")),
                                ct12 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct12")),
                                ct14 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct14")),
                                ct15 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct15")),
                                ct17 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct17")),
                                ct18 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct18")),
                                ct14a = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("dn_chuyenGiao")),
                                ct14b = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("dn_khoaHocCN")),
                                ct14c = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("noiCap"));

                            // Reset1KhoangLienTiep and CheckTrong1KhoangGiaTriBatNhap take
                            // template row numbers as they are, while direct Cells access below
                            // subtracts 1 from RowIndex and ColIndex. The header cells that get
                            // marks are cleared next, before any check runs.
                            Reset1KhoangLienTiep(sheetView, tableInfo, ct14a.CellTemplate.RowIndex, ct18.CellTemplate.RowIndex);

                            //Remove validate
                            TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheetView, cucThue23.CellTemplate.RowIndex - 1, cucThue23.CellTemplate.ColIndex - 1, false);
                            TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheetView, ct10a_ten.CellTemplate.RowIndex - 1, ct10a_ten.CellTemplate.ColIndex - 1, false);
                            TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheetView, ct17.CellTemplate.RowIndex - 1, ct17.CellTemplate.ColIndex - 1, false);
                            TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheetView, ct18.CellTemplate.RowIndex - 1, ct18.CellTemplate.ColIndex - 1, false);
                            TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheetView, ten_uu.CellTemplate.RowIndex - 1, ten_uu.CellTemplate.ColIndex - 1, false);
                            TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheetView, ct09c_ten.CellTemplate.RowIndex - 1, ct09c_ten.CellTemplate.ColIndex - 1, false);
                            TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheetView, ct09b_ten.CellTemplate.RowIndex - 1, ct09b_ten.CellTemplate.ColIndex - 1, false);
                            TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheetView, ct09a_ten.CellTemplate.RowIndex - 1, ct09a_ten.CellTemplate.ColIndex - 1, false);


                            //kiem tra ma CCu thue 23 và ma cụm tờ khai de ko duoc lap lại nhau
                            string valMaCucThue23 = sheetView.Cells[maCucThue23.CellTemplate.RowIndex - 1, maCucThue23.CellTemplate.ColIndex - 1].Text;
                            string valMaCTK = sheetView.Cells[ct10a_ma.CellTemplate.RowIndex - 1, ct10a_ma.CellTemplate.ColIndex - 1].Text;
                            // The key is the two codes joined with no separator, so "12"+"3" and
                            // "1"+"23" give the same key and count as a duplicate. lstError spans
                            // every table of the sheet, so only the second and later tables that
                            // repeat a pair are flagged, never the first. An empty key is not
                            // compared.
                            string more = valMaCucThue23 + valMaCTK;
                            if (!string.IsNullOrEmpty(more) && lstError.Contains(more))
                            {
                                TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, cucThue23.CellTemplate.RowIndex - 1, cucThue23.CellTemplate.ColIndex - 1, MSCCC, 0);
                                TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, ct10a_ten.CellTemplate.RowIndex - 1, ct10a_ten.CellTemplate.ColIndex - 1, MSCCC, 0);
                                // Both cells of the repeated pair get the same message MSCCC, so
                                // the user sees which pair clashes.
                                level = 2;
                            }
                            else
                                lstError.Add(more);
                            //Kiem tra QHe là phụ thuộc thi chuyen giao và NIVCN phải có 1 CLicK

                            bool valChkGiao = System.Convert.ToBoolean(sheetView.Cells[ct14a.CellTemplate.RowIndex - 1, ct14a.CellTemplate.ColIndex - 1].Value);
                            // Convert.ToBoolean returns false for a null cell value, so a checkbox
                            // that was never touched counts as unchecked.
                            bool valChkNhiVCN = System.Convert.ToBoolean(sheetView.Cells[ct14b.CellTemplate.RowIndex - 1, ct14b.CellTemplate.ColIndex - 1].Value);
                            // At least one of the two boxes must be ticked. With both false, both
                            // boxes are marked with MSG48D. With either one true this check
                            // passes.
                            if (!valChkGiao && !valChkNhiVCN)
                            {
                                TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, ct14a.CellTemplate.RowIndex - 1, ct14a.CellTemplate.ColIndex - 1, MSG48D, 0);
                                TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, ct14b.CellTemplate.RowIndex - 1, ct14b.CellTemplate.ColIndex - 1, MSG48D, 0);
                                level = 2;
                            }

                            //kiem tra khi check qhe = true thi bat nhap cot qhe trong 1 khoang
                            if (valChkGiao)
                            {
                                // The function returns a count of problems in the template rows
                                // from ct12 to ct14, and any count above zero raises the level. It
                                // runs only when the first box is ticked.
                                if (CheckTrong1KhoangGiaTriBatNhap(sheetView, tableInfo, ct12.CellTemplate.RowIndex, ct14.CellTemplate.RowIndex) > 0)
                                    level = 2;
                            }
                            //phu thuoc
                            if (valChkNhiVCN)
                            {
                                // This range is shifted one row down at both ends, from the row
                                // after ct14b to the row after ct14c. The second range, ct15 to
                                // ct18, is not shifted.
                                if (CheckTrong1KhoangGiaTriBatNhap(sheetView, tableInfo, ct14b.CellTemplate.RowIndex + 1, ct14c.CellTemplate.RowIndex + 1) > 0)
                                    level = 2;
                                if (CheckTrong1KhoangGiaTriBatNhap(sheetView, tableInfo, ct15.CellTemplate.RowIndex, ct18.CellTemplate.RowIndex) > 0)
                                    level = 2;
                            }

                            double val48a = System.Convert.ToDouble(sheetView.Cells[ct12.CellTemplate.RowIndex - 1, ct12.CellTemplate.ColIndex - 1].Value);
                            double val48b = System.Convert.ToDouble(sheetView.Cells[ct14.CellTemplate.RowIndex - 1, ct14.CellTemplate.ColIndex - 1].Value);
                            if (val48a != 0 && val48b != 0 && val48b >= val48a)
                            {
                                TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, ct14.CellTemplate.RowIndex - 1, ct14.CellTemplate.ColIndex - 1, MSG48B, 0);
                                level = 2;
                            }

                            //kiem tra cot 49
                            double val49 = System.Convert.ToDouble(sheetView.Cells[ct17.CellTemplate.RowIndex - 1, ct17.CellTemplate.ColIndex - 1].Value);
                            // Exactly 100 is allowed. A value of 100.5 is flagged on ct17 with
                            // MSG48C.
                            if (val49 > 100)
                            {
                                TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, ct17.CellTemplate.RowIndex - 1, ct17.CellTemplate.ColIndex - 1, MSG48C, 0);
                                level = 2;
                            }

                            string valCt09c = sheetView.Cells[ct18.CellTemplate.RowIndex - 1, ct18.CellTemplate.ColIndex - 1].Text.Trim();
                            // A blank cell after Trim passes. Only non-empty text that IsNumeric
                            // rejects is flagged with MSG49.
                            if (!string.IsNullOrEmpty(valCt09c) && !TAX.HTKK.Business.GeneralFunctions.IsNumeric(valCt09c))
                            {
                                TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, ct18.CellTemplate.RowIndex - 1, ct18.CellTemplate.ColIndex - 1, MSG49, 0);
                                level = 2;
                            }

                            // tenCong09a holds the text of the code cell ma_uu, and tenDoanh09a
                            // holds the name cell ten_uu. If either is empty, only the name cell
                            // is marked.
                            string tenCong09a = sheetView.Cells[ma_uu.CellTemplate.RowIndex - 1, ma_uu.CellTemplate.ColIndex - 1].Text;
                            string tenDoanh09a = sheetView.Cells[ten_uu.CellTemplate.RowIndex - 1, ten_uu.CellTemplate.ColIndex - 1].Text;

                            if (string.IsNullOrEmpty(tenCong09a) || string.IsNullOrEmpty(tenDoanh09a))
                            {
                                TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, ten_uu.CellTemplate.RowIndex - 1, ten_uu.CellTemplate.ColIndex - 1, MSG16, 0);
                                level = 2;
                            }

                            // When the incentive code equals UU_DAI_KHAC_TINH, both authority
                            // checks run one after the other. Each can raise the level
                            // independently, and the second also compares against
                            // TTinChung.maCQTCapCuc.
                            if (tenCong09a == UU_DAI_KHAC_TINH)
                            {
                                if (CheckBatNhapCQT(sheetView, cucThue23, maCucThue23, ct10a_ten, ct10a_ma))
                                {
                                    level = 2;
                                }
                                if (CheckCQTKhac_TSC(sheetView, TTinChung.maCQTCapCuc, cucThue23, maCucThue23))
                                {
                                    level = 2;
                                }
                            }
                            // Under the same code value, the three province-level name and code
                            // pairs are checked as well.
                            if (tenCong09a == UU_DAI_KHAC_TINH)
                            {
                                if (CheckBatNhapTinh(sheetView, ct09c_ten, ct09c_ma, ct09b_ten, ct09b_ma, ct09a_ten, ct09a_ma))
                                {
                                    level = 2;
                                }
                            }

                            //Kiem tra so lieu o so thang va ten dia phuong
                            for (int idxRow = 0; idxRow < tableInfo.RowsValues.Count; idxRow++)
                            {
                                // All seven checked columns of this row are cleared first.
                                // Otherwise a mark from an earlier pass would stay after the value
                                // is corrected.
                                TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheetView, indexRowStart + idxRow, colBd - 1, false);
                                TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheetView, indexRowStart + idxRow, colMSTBD - 1, false);
                                TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheetView, indexRowStart + idxRow, colNamBd - 1, false);
                                TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheetView, indexRowStart + idxRow, colNamKT - 1, false);
                                TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheetView, indexRowStart + idxRow, colNam - 1, false);
                                TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheetView, indexRowStart + idxRow, colVNLD - 1, false);
                                TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheetView, indexRowStart + idxRow, colTNit - 1, false);


                                // The text values are trimmed, so a cell holding only spaces
                                // counts as empty in the checks below.
                                string valTinhHuyen = sheetView.Cells[indexRowStart + idxRow, colNam - 1].Text.Trim();
                                string valCtyBD = sheetView.Cells[indexRowStart + idxRow, colBd - 1].Text.Trim();
                                string valMSTBD = sheetView.Cells[indexRowStart + idxRow, colMSTBD - 1].Text.Trim();
                                string valNamBD = sheetView.Cells[indexRowStart + idxRow, colNamBd - 1].Text.Trim();
                                string valNamKT = sheetView.Cells[indexRowStart + idxRow, colNamKT - 1].Text.Trim();
                                // Convert.ToInt32 gives 0 for a null value, so an empty AG or AQ
                                // cell compares as 0.
                                int valVNLD = System.Convert.ToInt32(sheetView.Cells[indexRowStart + idxRow, colVNLD - 1].Value);
                                int valTNit = System.Convert.ToInt32(sheetView.Cells[indexRowStart + idxRow, colTNit - 1].Value);

                                // The year check runs only when the second box is ticked and the
                                // column O cell has text. It receives the unshifted row and
                                // column, each one above the Cells index used elsewhere.
                                if (valChkNhiVCN && !string.IsNullOrEmpty(valTinhHuyen))
                                {
                                    if (CheckKhongDuocLonHonNamHienTai(sheetView, indexRowStart + idxRow + 1, colNam))
                                        level = 2;
                                }
                                //qhe
                                if (valTNit > valVNLD)
                                {
                                    // This cell is flagged when column AQ exceeds column AG. For
                                    // example, AQ = 5 with AG = 3 is flagged, while equal values
                                    // pass.
                                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, indexRowStart + idxRow, colTNit - 1, MSG48A, 0);
                                    level = 2;
                                }
                                // A missing company in column D is an error only when the second
                                // box is ticked.
                                if (valChkNhiVCN && string.IsNullOrEmpty(valCtyBD))
                                {
                                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, indexRowStart + idxRow, colBd - 1, MSG16, 0);
                                    level = 2;
                                }
                                if (!string.IsNullOrEmpty(valMSTBD))
                                {
                                    // When the incentive code is not UU_DAI_KHAC_TINH, any filled
                                    // tax code goes through CheckMaSoThue with message MAUTK4.
                                    // Otherwise the length decides which rule applies.
                                    if (!string.IsNullOrEmpty(valMSTBD) && tenCong09a != UU_DAI_KHAC_TINH)
                                    {
                                        if (!TAX.HTKK.Business.ValidateBase.CheckMaSoThue(valMSTBD))
                                        {
                                            TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, indexRowStart + idxRow, colMSTBD - 1, MAUTK4, 0);
                                            level = 2;
                                        }
                                    }
                                    else
                                    {
                                        // A 5-character code is checked with CheckMaSoThue5So, and
                                        // failure shows MK70.
                                        if (valMSTBD.Length == 5)
                                        {
                                            if (!TAX.HTKK.Business.ValidateBase.CheckMaSoThue5So(valMSTBD))
                                            {
                                                TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, indexRowStart + idxRow, colMSTBD - 1, MK70, 0);
                                                level = 2;
                                            }

                                        }
                                        else if ((valMSTBD.Length == 13 || valMSTBD.Length == 14))
                                        {
                                            // A 13- or 14-character code must first pass
                                            // CheckMaSoThue (MK68). Its first 10 characters must
                                            // then equal the first 10 of TTinChung.mst (MK71).
                                            // Substring needs TTinChung.mst to have at least 10
                                            // characters, or it throws into the catch.
                                            if (!TAX.HTKK.Business.ValidateBase.CheckMaSoThue(valMSTBD))
                                            {
                                                TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, indexRowStart + idxRow, colMSTBD - 1, MK68, 0);
                                                level = 2;
                                            }
                                            else if (valMSTBD.Substring(0, 10) != TTinChung.mst.Substring(0, 10))
                                            {
                                                TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, indexRowStart + idxRow, colMSTBD - 1, MK71, 0);
                                                level = 2;
                                            }
                                        }
                                        else
                                        {
                                            // Any other length, such as 6 or 12, is flagged with
                                            // MK69.
                                            TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, indexRowStart + idxRow, colMSTBD - 1, MK69, 0);
                                            level = 2;
                                        }
                                    }

                                }
                                // The end year in column K is required only when the second box is
                                // ticked.
                                if (valChkNhiVCN && string.IsNullOrEmpty(valNamKT))
                                {
                                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, indexRowStart + idxRow, colNamKT - 1, MSG16, 0);
                                    level = 2;
                                }

                            }
                        }
                    }

                    // The tab turns pink for level 2 and yellow for a level 1 carried in from
                    // levelWarning. It turns white only when the stored level was 0 and no check
                    // failed.
                    if (level == 2)
                        winFpSpread.TabStrip[idxPL03_3d].BackColor = System.Drawing.Color.Pink;
                    else if (level == 1)
                        winFpSpread.TabStrip[idxPL03_3d].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[idxPL03_3d].BackColor = System.Drawing.Color.White;
                }

            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name. Tables and rows after the
                // failure stay unchecked, and the tab keeps its previous colour.
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Checks sheet idxPL03_4 by requiring three cells in every data row of its first table.
        /// Each empty cell is marked with the same message and makes the tab pink.
        /// </summary>
        void checkPL3_4(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                levelWarning.TryGetValue(idxPL03_4, out level);
                SheetView sheetView = winFpSpread.Sheets[idxPL03_4];
                // A hidden sheet is skipped entirely, including the tab colouring.
                if (sheetView.Visible)
                {
                    //Lay ve sheet can kiem tra
                    TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_4];
                    //lay ve bang dau tien
                    TAX.HTKK.Utilities.Entity.HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];

                    // Only Tables[0] is checked, starting at its zero-based first data row.
                    int indexRowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;

                    string va1, va2, va3;
                    // Element 0 of each ArrayCellId result is used directly as the Cells column
                    // index, with no "- 1", unlike the ColumnLettersToIndex columns in
                    // checkPL3_3D.
                    int ca1 = GeneralFunctions.ArrayCellId("E_27")[0],
                        ca2 = GeneralFunctions.ArrayCellId("O_27")[0],
                        ca3 = GeneralFunctions.ArrayCellId("Q_27")[0];

                    for (int idxRow = 0; idxRow < tableInfo.RowsValues.Count; idxRow++)
                    {
                        // The values are read before the cells are cleared, and the emptiness
                        // tests use these saved strings.
                        va1 = sheetView.Cells[indexRowStart + idxRow, ca1].Text;
                        va2 = sheetView.Cells[indexRowStart + idxRow, ca2].Text;
                        va3 = sheetView.Cells[indexRowStart + idxRow, ca3].Text;

                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheetView, indexRowStart + idxRow, ca1, false);
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheetView, indexRowStart + idxRow, ca2, false);
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheetView, indexRowStart + idxRow, ca3, false);

                        if (string.IsNullOrEmpty(va1))
                        {
                            // All three columns share the message looked up for cell E_26, so the
                            // user sees the same text whichever cell is empty.
                            TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, indexRowStart + idxRow, ca1, TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sheetView, TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_26")), 0);
                            level = 2;
                        }
                        if (string.IsNullOrEmpty(va2))
                        {
                            TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, indexRowStart + idxRow, ca2, TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sheetView, TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_26")), 0);
                            level = 2;
                        }
                        if (string.IsNullOrEmpty(va3))
                        {
                            TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, indexRowStart + idxRow, ca3, TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sheetView, TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_26")), 0);
                            level = 2;
                        }
                    }

                    // The tab colour follows the same rule as checkPL3_3D, starting from the level
                    // stored for idxPL03_4.
                    if (level == 2)
                        winFpSpread.TabStrip[idxPL03_4].BackColor = System.Drawing.Color.Pink;
                    else if (level == 1)
                        winFpSpread.TabStrip[idxPL03_4].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[idxPL03_4].BackColor = System.Drawing.Color.White;
                }

            }
            catch (Exception ex)
            {
                // The failure is logged by method name, and the rows after the failing one are
                // left unchecked.
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
    }
}
