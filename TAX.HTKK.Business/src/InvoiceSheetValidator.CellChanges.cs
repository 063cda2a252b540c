/*
 * Recalculates and reformats cells in one row of a spreadsheet after one of its cells changes,
 * with a separate handler for sheet indexes 0, 1 and 2. Each handler takes a one-based row and
 * column, picks its sheet by fixed index, compares the column with fixed letter positions, and
 * rewrites cells only in that row through the FarPoint cell Text and Value properties. The sheet 0
 * handler reads its row bounds from the first table of the first sheet info. It chains several
 * blocks, so later blocks reread cells that earlier ones wrote. The other two handlers derive a
 * count from two columns and reformat or uppercase text. All three read the class member
 * invoiceCategoryMap, and each logs any exception with its method name and then rethrows it.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class InvoiceSheetValidator
    {
        /// <summary>
        /// Handles a change on sheet 0 at one-based iRow and iCol, and only when the row lies
        /// within the first table's data rows. The blocks below run in sequence rather than as
        /// alternatives. A change in column P therefore passes through all four counting blocks,
        /// and the final reconciliation of X, Y and Z overrides what earlier blocks wrote.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheetActive = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo objSheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo objTable = objSheetInfo.Tables[0];
                // First and last zero-based data rows. Example: DataLocationTemplateRowStart 5
                // with 3 RowsValues gives index 4 and indexEnd 6, so iRow 5 to 7 pass the range
                // check. With no rows, indexEnd is index - 1 and no row passes.
                int index = objTable.Location.DataLocationTemplateRowStart - 1;
                int indexEnd = index + objTable.RowsValues.Count - 1;
                string ten = "";
                string[] arrTuSo;

                string strRet;
                string countHD;
                string TSoHoaDon;
                string TSoHuy;
                string TSoXoa;
                string TSoMat;
                string TongSoHD;
                string TuSo;
                string SoHDSD;

                int indexCurRow = 0;
                TSoHoaDon = "0";
                TSoHuy = "0";
                TSoXoa = "0";
                TSoMat = "0";
                // Placeholder whose single element is null. The later checks on arrTuSo[0] run
                // only for columns that first pass the block that reassigns it from getTusoDenso.
                arrTuSo = new string[1];

                // The numeric suffixes of these variables do not follow the letters: iCol3 is F,
                // iCol5 is G, iCol6 to iCol11 are H to M, iCol12 is N, iCol16 is P and iCol24 to
                // iCol26 are X to Z. Every index has 1 subtracted at use, so the results are
                // treated as one-based.
                int iCol1 = HTKKFile.ColumnLettersToIndex("C");
                int iCol2 = HTKKFile.ColumnLettersToIndex("E");
                int iCol3 = HTKKFile.ColumnLettersToIndex("F");
                int iCol5 = HTKKFile.ColumnLettersToIndex("G");
                int iCol6 = HTKKFile.ColumnLettersToIndex("H");
                int iCol7 = HTKKFile.ColumnLettersToIndex("I");
                int iCol8 = HTKKFile.ColumnLettersToIndex("J");
                int iCol9 = HTKKFile.ColumnLettersToIndex("K");
                int iCol10 = HTKKFile.ColumnLettersToIndex("L");
                int iCol11 = HTKKFile.ColumnLettersToIndex("M");
                int iCol12 = HTKKFile.ColumnLettersToIndex("N");
                int iCol16 = HTKKFile.ColumnLettersToIndex("P");
                int iCol17 = HTKKFile.ColumnLettersToIndex("Q");
                int iCol18 = HTKKFile.ColumnLettersToIndex("R");
                int iCol19 = HTKKFile.ColumnLettersToIndex("S");
                int iCol20 = HTKKFile.ColumnLettersToIndex("T");
                int iCol21 = HTKKFile.ColumnLettersToIndex("U");
                int iCol22 = HTKKFile.ColumnLettersToIndex("V");
                int iCol24 = HTKKFile.ColumnLettersToIndex("X");
                int iCol25 = HTKKFile.ColumnLettersToIndex("Y");
                int iCol26 = HTKKFile.ColumnLettersToIndex("Z");

                // Text of column C in the changed row, read before any writes. It keys
                // invoiceCategoryMap for the column E rule at the end.
                string strCurrentKyHieu = sheetActive.Cells[(int)iRow - 1, iCol1 - 1].Text;
                string msg = "";

                // Kiem tra voi dong duong
                if (iRow - 1 >= index && iRow - 1 <= indexEnd)
                {
                    // Column F is rewritten in place with its FormatKyHieu form.
                    if (iCol == iCol3)
                    {
                        ten = sheetActive.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        sheetActive.Cells[(int)iRow - 1, (int)iCol - 1].Text = GeneralFunctions.FormatKyHieu(ten);
                    }
                    // Any edit in H to M or in P, R, T or V recomputes the row's counts and
                    // ranges. For H to K, the edited cell is first overwritten with its FormatSoHD
                    // form, so the later reads see the formatted text.
                    if ((iCol == iCol6) || (iCol == iCol7) || (iCol == iCol8) || (iCol == iCol9) || (iCol == iCol10) || (iCol == iCol11) || (iCol == iCol16) || (iCol == iCol18) || (iCol == iCol20) || (iCol == iCol22))
                    {
                        if ((iCol == iCol6) || (iCol == iCol7) || (iCol == iCol8) || (iCol == iCol9))
                        {
                            ten = sheetActive.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                            sheetActive.Cells[(int)iRow - 1, (int)iCol - 1].Text = GeneralFunctions.FormatSoHD(ten);
                        }

                        // Q, S and U are always written from the texts in R, T and V through
                        // GetSoLuongHD, so these three cells follow their source columns rather
                        // than keeping typed input.
                        strRet = sheetActive.Cells[(int)iRow - 1, iCol18 - 1].Text;
                        countHD = GeneralFunctions.GetSoLuongHD(strRet);
                        sheetActive.Cells[(int)iRow - 1, iCol17 - 1].Value = ConvertHelpers.ConvertToDouble(countHD);
                        strRet = sheetActive.Cells[(int)iRow - 1, iCol20 - 1].Text;
                        countHD = GeneralFunctions.GetSoLuongHD(strRet);
                        sheetActive.Cells[(int)iRow - 1, iCol19 - 1].Value = ConvertHelpers.ConvertToDouble(countHD);
                        strRet = sheetActive.Cells[(int)iRow - 1, iCol22 - 1].Text;
                        countHD = GeneralFunctions.GetSoLuongHD(strRet);
                        sheetActive.Cells[(int)iRow - 1, iCol21 - 1].Value = ConvertHelpers.ConvertToDouble(countHD);
                        // Reads P, Q, S and U back after the writes above. In each branch below,
                        // their sum decides whether the row has any counted entries.
                        TSoHoaDon = GeneralFunctions.GetValueCustom(sheetActive, (int)iRow, iCol16, "16");
                        TSoHuy = GeneralFunctions.GetValueCustom(sheetActive, (int)iRow, iCol17, "16");
                        TSoXoa = GeneralFunctions.GetValueCustom(sheetActive, (int)iRow, iCol19, "16");
                        TSoMat = GeneralFunctions.GetValueCustom(sheetActive, (int)iRow, iCol21, "16");
                        // Lay du lieu

                        string DenSo = sheetActive.Cells[(int)iRow - 1, iCol6 - 1].Text;
                        string SkHieu = sheetActive.Cells[(int)iRow - 1, iCol7 - 1].Text;
                        string NotCount1 = sheetActive.Cells[(int)iRow - 1, iCol8 - 1].Text;
                        string NotCount2 = sheetActive.Cells[(int)iRow - 1, iCol9 - 1].Text;
                        // The range is derived from H, I, J and K. When the first element of the
                        // result is not "-1", the result must hold at least three elements,
                        // because element 2 is read below.
                        arrTuSo = GeneralFunctions.getTusoDenso(DenSo, SkHieu, NotCount1, NotCount2);
                        SoHDSD = GeneralFunctions.GetValueCustom(sheetActive, (int)iRow, iCol12, "16");
                        // check
                        if (!arrTuSo[0].Equals("-1"))
                        {
                            // With a positive sum, L gets the formatted first element and M gets
                            // first + N - 1. Example: first element 101 and N 20 give L 101 and M
                            // 120. With a zero sum only L is cleared, so M keeps its old text.
                            if (ConvertHelpers.ConvertToInt(TSoMat, 0) + ConvertHelpers.ConvertToInt(TSoHuy, 0) + ConvertHelpers.ConvertToInt(TSoXoa, 0) + ConvertHelpers.ConvertToInt(TSoHoaDon, 0) > 0)
                            {
                                sheetActive.Cells[(int)iRow - 1, iCol10 - 1].Text = GeneralFunctions.FormatSoHD(arrTuSo[0]);
                                strRet = (ConvertHelpers.ConvertToInt(arrTuSo[0], 0) + ConvertHelpers.ConvertToInt(SoHDSD, 0) - 1).ToString();
                                sheetActive.Cells[(int)iRow - 1, iCol11 - 1].Text = GeneralFunctions.FormatSoHD(strRet);
                            }
                            else
                            {

                                sheetActive.Cells[(int)iRow - 1, iCol10 - 1].Text = "";
                            }
                            // G is set from element 2 whatever the sum, as long as the first
                            // element is not "-1".
                            sheetActive.Cells[(int)iRow - 1, iCol5 - 1].Value = ConvertHelpers.ConvertToDouble(arrTuSo[2]);
                        }
                        // M is reread here, so it holds either the value just written or the old
                        // text when the sum was zero.
                        strRet = sheetActive.Cells[(int)iRow - 1, iCol11 - 1].Text;
                        TongSoHD = GeneralFunctions.GetValueCustom(sheetActive, (int)iRow, iCol5, "16");
                        // These branches fill X, Y and Z from G, N and the range cells. When G
                        // equals N and the sum is positive, X and Y are cleared and Z gets G - N,
                        // which is 0.
                        if (ConvertHelpers.ConvertToInt(TongSoHD, 0) == ConvertHelpers.ConvertToInt(SoHDSD, 0) && ConvertHelpers.ConvertToInt(TSoMat, 0) + ConvertHelpers.ConvertToInt(TSoHuy, 0) + ConvertHelpers.ConvertToInt(TSoXoa, 0) + ConvertHelpers.ConvertToInt(TSoHoaDon, 0) > 0)
                        {
                            indexCurRow = ConvertHelpers.ConvertToInt(TongSoHD, 0) - ConvertHelpers.ConvertToInt(SoHDSD, 0);
                            sheetActive.Cells[(int)iRow - 1, iCol24 - 1].Text = "";
                            sheetActive.Cells[(int)iRow - 1, iCol25 - 1].Text = "";
                            sheetActive.Cells[(int)iRow - 1, iCol26 - 1].Value = ConvertHelpers.ConvertToDouble(indexCurRow.ToString());
                        }
                        else if (ConvertHelpers.ConvertToInt(TongSoHD, 0) > ConvertHelpers.ConvertToInt(SoHDSD, 0) && ConvertHelpers.ConvertToInt(TSoMat, 0) + ConvertHelpers.ConvertToInt(TSoHuy, 0) + ConvertHelpers.ConvertToInt(TSoXoa, 0) + ConvertHelpers.ConvertToInt(TSoHoaDon, 0) > 0)
                        {
                            // G above N with a positive sum: X and Y span the excess that follows
                            // M. Example: M 120, G 25 and N 20 give Z 5, X 121 and Y 125.
                            indexCurRow = ConvertHelpers.ConvertToInt(TongSoHD, 0) - ConvertHelpers.ConvertToInt(SoHDSD, 0);
                            sheetActive.Cells[(int)iRow - 1, iCol24 - 1].Text = GeneralFunctions.FormatSoHD((ConvertHelpers.ConvertToInt(strRet, 0) + 1).ToString());
                            sheetActive.Cells[(int)iRow - 1, iCol25 - 1].Text = GeneralFunctions.FormatSoHD((ConvertHelpers.ConvertToInt(strRet, 0) + indexCurRow).ToString());
                            sheetActive.Cells[(int)iRow - 1, iCol26 - 1].Value = ConvertHelpers.ConvertToDouble(indexCurRow.ToString());
                        }
                        else if (ConvertHelpers.ConvertToInt(TongSoHD, 0) > ConvertHelpers.ConvertToInt(SoHDSD, 0) && ConvertHelpers.ConvertToInt(TSoMat, 0) + ConvertHelpers.ConvertToInt(TSoHuy, 0) + ConvertHelpers.ConvertToInt(TSoXoa, 0) + ConvertHelpers.ConvertToInt(TSoHoaDon, 0) == 0 && string.IsNullOrEmpty(DenSo) && string.IsNullOrEmpty(SkHieu))
                        {
                            indexCurRow = ConvertHelpers.ConvertToInt(TongSoHD, 0);
                            sheetActive.Cells[(int)iRow - 1, iCol24 - 1].Text = GeneralFunctions.FormatSoHD(ConvertHelpers.ConvertToInt(NotCount1, 0).ToString());
                            sheetActive.Cells[(int)iRow - 1, iCol25 - 1].Text = GeneralFunctions.FormatSoHD(ConvertHelpers.ConvertToInt(NotCount2, 0).ToString());
                            sheetActive.Cells[(int)iRow - 1, iCol26 - 1].Value = ConvertHelpers.ConvertToDouble(indexCurRow.ToString());
                        }
                        else if (ConvertHelpers.ConvertToInt(TongSoHD, 0) > ConvertHelpers.ConvertToInt(SoHDSD, 0) && ConvertHelpers.ConvertToInt(TSoMat, 0) + ConvertHelpers.ConvertToInt(TSoHuy, 0) + ConvertHelpers.ConvertToInt(TSoXoa, 0) + ConvertHelpers.ConvertToInt(TSoHoaDon, 0) == 0 && string.IsNullOrEmpty(NotCount1) && string.IsNullOrEmpty(NotCount2))
                        {
                            // G above N, zero sum, with J and K empty: X and Y take H and I.
                            // int.Parse has no default value, so G text that is not an integer
                            // throws, and the catch handles it.
                            indexCurRow = int.Parse(TongSoHD);
                            sheetActive.Cells[(int)iRow - 1, iCol24 - 1].Text = GeneralFunctions.FormatSoHD(ConvertHelpers.ConvertToInt(DenSo, 0).ToString());
                            sheetActive.Cells[(int)iRow - 1, iCol25 - 1].Text = GeneralFunctions.FormatSoHD(ConvertHelpers.ConvertToInt(SkHieu, 0).ToString());
                            sheetActive.Cells[(int)iRow - 1, iCol26 - 1].Value = ConvertHelpers.ConvertToDouble(indexCurRow.ToString());
                        }
                        else
                        {
                            // Every other combination, such as G below N, or a zero sum with both
                            // pairs partly filled, takes X from H, Y from K and Z from G through
                            // int.Parse.
                            indexCurRow = int.Parse(TongSoHD);
                            sheetActive.Cells[(int)iRow - 1, iCol24 - 1].Text = GeneralFunctions.FormatSoHD(ConvertHelpers.ConvertToInt(DenSo, 0).ToString());
                            sheetActive.Cells[(int)iRow - 1, iCol25 - 1].Text = GeneralFunctions.FormatSoHD(ConvertHelpers.ConvertToInt(NotCount2, 0).ToString());
                            sheetActive.Cells[(int)iRow - 1, iCol26 - 1].Value = ConvertHelpers.ConvertToDouble(indexCurRow.ToString());
                        }
                    }
                    // Columns P, R, T and V also passed the block above, so arrTuSo here holds the
                    // getTusoDenso result rather than the placeholder. The counts are recomputed,
                    // and M is rebuilt from the current L instead of from arrTuSo.
                    if ((iCol == iCol18) || (iCol == iCol20) || (iCol == iCol22) || (iCol == iCol16))
                    {
                        ten = sheetActive.Cells[(int)iRow - 1, iCol18 - 1].Text;
                        strRet = GeneralFunctions.GetSoLuongHD(ten);
                        sheetActive.Cells[(int)iRow - 1, iCol17 - 1].Value = ConvertHelpers.ConvertToDouble(strRet);
                        ten = sheetActive.Cells[(int)iRow - 1, iCol20 - 1].Text;
                        strRet = GeneralFunctions.GetSoLuongHD(ten);
                        sheetActive.Cells[(int)iRow - 1, iCol19 - 1].Value = ConvertHelpers.ConvertToDouble(strRet);
                        ten = sheetActive.Cells[(int)iRow - 1, iCol22 - 1].Text;
                        strRet = GeneralFunctions.GetSoLuongHD(ten);
                        sheetActive.Cells[(int)iRow - 1, iCol21 - 1].Value = ConvertHelpers.ConvertToDouble(strRet);
                        TSoHoaDon = GeneralFunctions.GetValueCustom(sheetActive, (int)iRow, iCol16, "16");
                        TSoHuy = GeneralFunctions.GetValueCustom(sheetActive, (int)iRow, iCol17, "16");
                        TSoXoa = GeneralFunctions.GetValueCustom(sheetActive, (int)iRow, iCol19, "16");
                        TSoMat = GeneralFunctions.GetValueCustom(sheetActive, (int)iRow, iCol21, "16");
                        TuSo = sheetActive.Cells[(int)iRow - 1, iCol10 - 1].Text;
                        SoHDSD = GeneralFunctions.GetValueCustom(sheetActive, (int)iRow, iCol12, "16");
                        // End value from the current L: L + N - 1. Example: L 101 and N 20 give
                        // 120.
                        countHD = (ConvertHelpers.ConvertToInt(TuSo, 0) + ConvertHelpers.ConvertToInt(SoHDSD, 0) - 1).ToString();
                        // A positive sum writes M and restores L from arrTuSo. A zero sum clears
                        // both L and M.
                        if (ConvertHelpers.ConvertToInt(TSoMat, 0) + ConvertHelpers.ConvertToInt(TSoXoa, 0) + ConvertHelpers.ConvertToInt(TSoHoaDon, 0) + ConvertHelpers.ConvertToInt(TSoHuy, 0) > 0)
                        {
                            sheetActive.Cells[(int)iRow - 1, iCol11 - 1].Text = GeneralFunctions.FormatSoHD(countHD);
                            if (!arrTuSo[0].Equals("-1"))
                            {
                                sheetActive.Cells[(int)iRow - 1, iCol10 - 1].Text = GeneralFunctions.FormatSoHD(arrTuSo[0]);
                            }
                        }
                        else
                        {                        
                            sheetActive.Cells[(int)iRow - 1, iCol10 - 1].Text = "";
                            sheetActive.Cells[(int)iRow - 1, iCol11 - 1].Text = "";
                        }
                        TongSoHD = GeneralFunctions.GetValueCustom(sheetActive, (int)iRow, iCol5, "16");
                        // Only the case of G above N with a positive sum is recomputed here: Y - X
                        // covers G - N entries, starting at countHD + 1. Other cases keep X, Y and
                        // Z as the first block left them until the reconciliation below.
                        if (ConvertHelpers.ConvertToInt(TongSoHD, 0) > ConvertHelpers.ConvertToInt(SoHDSD, 0) && ConvertHelpers.ConvertToInt(TSoMat, 0) + ConvertHelpers.ConvertToInt(TSoXoa, 0) + ConvertHelpers.ConvertToInt(TSoHoaDon, 0) + ConvertHelpers.ConvertToInt(TSoHuy, 0) > 0)
                        {
                            indexCurRow = ConvertHelpers.ConvertToInt(TongSoHD, 0) - ConvertHelpers.ConvertToInt(SoHDSD, 0);
                            sheetActive.Cells[(int)iRow - 1, iCol24 - 1].Text = GeneralFunctions.FormatSoHD((ConvertHelpers.ConvertToInt(countHD, 0) + 1).ToString());
                            sheetActive.Cells[(int)iRow - 1, iCol25 - 1].Text = GeneralFunctions.FormatSoHD((ConvertHelpers.ConvertToInt(countHD, 0) + indexCurRow).ToString());
                            sheetActive.Cells[(int)iRow - 1, iCol26 - 1].Value = ConvertHelpers.ConvertToDouble(indexCurRow.ToString());
                        }
                    }
                    // For column P only, M and X to Z are computed again. L is reread after the
                    // previous block may have restored it, so countHD can differ from the one
                    // computed there. The sums still come from the previous block.
                    if (iCol == iCol16)
                    {
                        TuSo = sheetActive.Cells[(int)iRow - 1, iCol10 - 1].Text;
                        SoHDSD = GeneralFunctions.GetValueCustom(sheetActive, (int)iRow, iCol12, "16");
                        TongSoHD = GeneralFunctions.GetValueCustom(sheetActive, (int)iRow, iCol5, "16");
                        countHD = (ConvertHelpers.ConvertToInt(TuSo, 0) + ConvertHelpers.ConvertToInt(SoHDSD, 0) - 1).ToString();
                        if (ConvertHelpers.ConvertToInt(TSoMat, 0) + ConvertHelpers.ConvertToInt(TSoHuy, 0) + ConvertHelpers.ConvertToInt(TSoHoaDon, 0) + ConvertHelpers.ConvertToInt(TSoXoa, 0) > 0)
                        {
                            sheetActive.Cells[(int)iRow - 1, iCol11 - 1].Text = GeneralFunctions.FormatSoHD(countHD);
                            if (!arrTuSo[0].Equals("-1"))
                            {
                                sheetActive.Cells[(int)iRow - 1, iCol10 - 1].Text = GeneralFunctions.FormatSoHD(arrTuSo[0]);
                            }
                        }
                        else
                        {
                            sheetActive.Cells[(int)iRow - 1, iCol10 - 1].Text = "";
                            sheetActive.Cells[(int)iRow - 1, iCol11 - 1].Text = "";
                        }
                        if (ConvertHelpers.ConvertToInt(TongSoHD, 0) > ConvertHelpers.ConvertToInt(SoHDSD, 0) && ConvertHelpers.ConvertToInt(TSoMat, 0) + ConvertHelpers.ConvertToInt(TSoHuy, 0) + ConvertHelpers.ConvertToInt(TSoHoaDon, 0) + ConvertHelpers.ConvertToInt(TSoXoa, 0) > 0)
                        {
                            indexCurRow = ConvertHelpers.ConvertToInt(TongSoHD, 0) - ConvertHelpers.ConvertToInt(SoHDSD, 0);
                            sheetActive.Cells[(int)iRow - 1, iCol24 - 1].Text = GeneralFunctions.FormatSoHD((ConvertHelpers.ConvertToInt(countHD, 0) + 1).ToString());
                            sheetActive.Cells[(int)iRow - 1, iCol25 - 1].Text = GeneralFunctions.FormatSoHD((ConvertHelpers.ConvertToInt(countHD, 0) + indexCurRow).ToString());
                            sheetActive.Cells[(int)iRow - 1, iCol26 - 1].Value = ConvertHelpers.ConvertToDouble(indexCurRow.ToString());
                        }
                    }
                    // Final reconciliation for every column that reached the counting blocks,
                    // rereading G, N and the four counts after all the writes. If all six values
                    // are zero, or G equals N with a positive sum, X and Y are cleared and Z is
                    // set to 0. If G is below N, X and Y are cleared and the string "0" is stored
                    // in Z. Any other case keeps the earlier X, Y and Z.
                    if ((iCol == iCol6) || (iCol == iCol7) || (iCol == iCol8) || (iCol == iCol9) || (iCol == iCol16) || (iCol == iCol18) || (iCol == iCol20) || (iCol == iCol22))
                    {
                        TongSoHD = GeneralFunctions.GetValueCustom(sheetActive, (int)iRow, iCol5, "16");
                        SoHDSD = GeneralFunctions.GetValueCustom(sheetActive, (int)iRow, iCol12, "16");
                        TSoHoaDon = GeneralFunctions.GetValueCustom(sheetActive, (int)iRow, iCol16, "16");
                        TSoHuy = GeneralFunctions.GetValueCustom(sheetActive, (int)iRow, iCol17, "16");
                        TSoXoa = GeneralFunctions.GetValueCustom(sheetActive, (int)iRow, iCol19, "16");
                        TSoMat = GeneralFunctions.GetValueCustom(sheetActive, (int)iRow, iCol21, "16");
                        if (ConvertHelpers.ConvertToInt(TongSoHD, 0) + ConvertHelpers.ConvertToInt(SoHDSD, 0) + ConvertHelpers.ConvertToInt(TSoHoaDon, 0) + ConvertHelpers.ConvertToInt(TSoHuy, 0) + ConvertHelpers.ConvertToInt(TSoMat, 0) + ConvertHelpers.ConvertToInt(TSoXoa, 0) == 0)
                        {
                            indexCurRow = 0;
                            sheetActive.Cells[(int)iRow - 1, iCol24 - 1].Text = "";
                            sheetActive.Cells[(int)iRow - 1, iCol25 - 1].Text = "";
                            sheetActive.Cells[(int)iRow - 1, iCol26 - 1].Value = ConvertHelpers.ConvertToDouble(indexCurRow.ToString());
                        }
                        else if (ConvertHelpers.ConvertToInt(TongSoHD, 0) == ConvertHelpers.ConvertToInt(SoHDSD, 0) && ConvertHelpers.ConvertToInt(TSoMat, 0) + ConvertHelpers.ConvertToInt(TSoXoa, 0) + ConvertHelpers.ConvertToInt(TSoHuy, 0) + ConvertHelpers.ConvertToInt(TSoHoaDon, 0) > 0)
                        {
                            indexCurRow = 0;
                            sheetActive.Cells[(int)iRow - 1, iCol24 - 1].Text = "";
                            sheetActive.Cells[(int)iRow - 1, iCol25 - 1].Text = "";
                            sheetActive.Cells[(int)iRow - 1, iCol26 - 1].Value = ConvertHelpers.ConvertToDouble(indexCurRow.ToString());
                        }
                        else if (ConvertHelpers.ConvertToInt(TongSoHD, 0) < ConvertHelpers.ConvertToInt(SoHDSD, 0))
                        {
                            sheetActive.Cells[(int)iRow - 1, iCol24 - 1].Text = "";
                            sheetActive.Cells[(int)iRow - 1, iCol25 - 1].Text = "";
                            sheetActive.Cells[(int)iRow - 1, iCol26 - 1].Value = "0";
                        }
                    }
                    // Column E is uppercased unless the first entry mapped for C's text equals
                    // "3". When C is empty, msg stays empty, so the text is uppercased.
                    if (iCol == iCol2)
                    {
                        if(!string.IsNullOrEmpty(strCurrentKyHieu)) msg = invoiceCategoryMap[strCurrentKyHieu][0];
                        if (!msg.Equals("3"))
                        {
                            ten = sheetActive.Cells[(int)iRow - 1, iCol2 - 1].Text;
                            sheetActive.Cells[(int)iRow - 1, iCol2 - 1].Text = ten.ToUpper();
                        }
                    }
                }
            }
                
            catch (Exception ex)
            {
                // Logs under the method name and rethrows, so the caller still sees the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Handles a change on sheet 1. Unlike the sheet 0 handler, there is no table row range
        /// check, so any row is processed. iRow is made zero-based once here, while iCol keeps its
        /// one-based value and is decremented at each cell access.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheetActive = winFpSpread.Sheets[1];

                iRow = iRow - 1;


                // iCol23 is Y and iCol24 is AA; the names do not follow the letters.
                int iCol22 = HTKKFile.ColumnLettersToIndex("V");
                int iCol23 = HTKKFile.ColumnLettersToIndex("Y");
                int iCol24 = HTKKFile.ColumnLettersToIndex("AA");
                int iCol19 = HTKKFile.ColumnLettersToIndex("S");
                int iCol15 = HTKKFile.ColumnLettersToIndex("O");
                int iCol1 = HTKKFile.ColumnLettersToIndex("C");
                // An edit in V or Y first reformats the edited cell. AA is then derived from the
                // reformatted texts of both cells.
                if (iCol == iCol22 || iCol == iCol23)
                {
                    string ten = sheetActive.Cells[(int)iRow, (int)iCol - 1].Text;
                    sheetActive.Cells[(int)iRow, (int)iCol - 1].Text = GeneralFunctions.FormatSoHD(ten);
                    string DenSo = sheetActive.Cells[(int)iRow, iCol22 - 1].Text;
                    string SkHieu = sheetActive.Cells[(int)iRow, iCol23 - 1].Text;
                    if (!string.IsNullOrEmpty(DenSo) || !string.IsNullOrEmpty(SkHieu))
                    {
                        // AA = Y - V + 1. Example: V 101 and Y 120 give 20. With Y empty and V
                        // 101, the result is 0 - 101 + 1 = -100, which is below 1, so 0 is stored.
                        // Text that is empty or not a number counts as 0 through ConvertToInt's
                        // default.
                        int count = ConvertHelpers.ConvertToInt(SkHieu, 0) - ConvertHelpers.ConvertToInt(DenSo, 0) + 1;
                        if (count >= 1) sheetActive.Cells[(int)iRow, iCol24 - 1].Value = count;
                        else sheetActive.Cells[(int)iRow, iCol24 - 1].Value = 0;
                    }
                    else
                    {
                        sheetActive.Cells[(int)iRow, iCol24 - 1].Value = 0;
                    }
                }
                // Column S is rewritten in place with its FormatKyHieu form.
                if (iCol == iCol19)
                {
                    string ten = sheetActive.Cells[(int)iRow, (int)iCol - 1].Text;
                    sheetActive.Cells[(int)iRow, (int)iCol - 1].Text = GeneralFunctions.FormatKyHieu(ten);
                }
                // Column O is uppercased unless the first entry mapped for column C's text is "3".
                // An empty C leaves msg empty, so the text is uppercased.
                if (iCol == iCol15)
                {
                    string makyhieu = sheetActive.Cells[(int)iRow, iCol1 - 1].Text;
                    string msg = "";
                    if (!string.IsNullOrEmpty(makyhieu)) msg = invoiceCategoryMap[makyhieu][0];
                    if (!msg.Equals("3"))
                    {
                        string ten = sheetActive.Cells[(int)iRow, iCol15 - 1].Text;
                        sheetActive.Cells[(int)iRow, iCol15 - 1].Text = ten.ToUpper();
                    }
                }


            }
            catch (Exception ex)
            {
                // Logs under the method name and rethrows, so the caller still sees the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Applies the same rules as CellChange_1 to sheet 2, with one extra call after the AA
        /// count is written.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheetActive = winFpSpread.Sheets[2];

                iRow = iRow - 1;


                int iCol22 = HTKKFile.ColumnLettersToIndex("V");
                int iCol23 = HTKKFile.ColumnLettersToIndex("Y");
                int iCol24 = HTKKFile.ColumnLettersToIndex("AA");
                int iCol19 = HTKKFile.ColumnLettersToIndex("S");
                int iCol15 = HTKKFile.ColumnLettersToIndex("O");
                int iCol1 = HTKKFile.ColumnLettersToIndex("C");

                if (iCol == iCol22 || iCol == iCol23)
                {
                    string ten = sheetActive.Cells[(int)iRow, (int)iCol - 1].Text;
                    sheetActive.Cells[(int)iRow, (int)iCol - 1].Text = GeneralFunctions.FormatSoHD(ten);
                    string DenSo = sheetActive.Cells[(int)iRow, iCol22 - 1].Text;
                    string SkHieu = sheetActive.Cells[(int)iRow, iCol23 - 1].Text;
                    if (!string.IsNullOrEmpty(DenSo) || !string.IsNullOrEmpty(SkHieu))
                    {
                        int count = ConvertHelpers.ConvertToInt(SkHieu, 0) - ConvertHelpers.ConvertToInt(DenSo, 0) + 1;
                        if (count >= 1) sheetActive.Cells[(int)iRow, iCol24 - 1].Value = count;
                        else sheetActive.Cells[(int)iRow, iCol24 - 1].Value = 0;
                    }
                    else
                    {
                        sheetActive.Cells[(int)iRow, iCol24 - 1].Value = 0;
                    }
                    // Runs after AA is written and receives the zero-based row, so it sees the
                    // reformatted V and Y and the new count.
                    reloadCacheTuSoDenSo(sheetActive, ToKhaiInfo, iRow);
                }
                if (iCol == iCol19)
                {
                    string ten = sheetActive.Cells[(int)iRow, (int)iCol - 1].Text;
                    sheetActive.Cells[(int)iRow, (int)iCol - 1].Text = GeneralFunctions.FormatKyHieu(ten);
                }
                if (iCol == iCol15)
                {
                    string makyhieu = sheetActive.Cells[(int)iRow, iCol1 - 1].Text;
                    string msg = "";
                    if (!string.IsNullOrEmpty(makyhieu)) msg = invoiceCategoryMap[makyhieu][0];
                    if (!msg.Equals("3"))
                    {
                        string ten = sheetActive.Cells[(int)iRow, iCol15 - 1].Text;
                        sheetActive.Cells[(int)iRow, iCol15 - 1].Text = ten.ToUpper();
                    }
                }


            }
            catch (Exception ex)
            {
                // Logs under the method name and rethrows, so the caller still sees the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

    }
}
