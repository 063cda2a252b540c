/*
 * Post-processes the imported invoice sheets held in an FpSpread control, and adjusts one field
 * when exporting XML. FinishImportExcel works through every data row of every table on the first
 * three sheets. It normalises series and number text through GeneralFunctions and derives range
 * and count columns from one another. On the first sheet, cells written early in a row are read
 * back by later steps of the same row, so the order of steps inside that loop carries meaning. All
 * three sheets look up the column C text in the class's invoiceCategoryMap to decide whether a
 * series column is uppercased. ExportXML_0 and FinishImportXML log exceptions under their method
 * name; the first two methods rethrow them, while FinishImportXML does not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using System.Xml;

namespace TAX.HTKK.Business
{
    public partial class InvoiceSheetValidator
    {
        /// <summary>
        /// Rewrites the imported cells of the first three sheets in place. ToKhaiInfo supplies each
        /// table's start row and row count; TTinChung and PeriodInfo are not read. Each first-sheet
        /// row runs in a fixed sequence: format the number columns, derive the L/M used range and
        /// the X/Y/Z surplus, recompute Q/S/U, redo the range twice, then apply the final clears.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Sheet index 0 is paired with SheetInfos[0]; the later sections pair indices 1
                // and 2 the same way.
                SheetView sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                for (int i = 0; i < sheetInfo.Tables.Count; i++)
                {
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[i];
                    HTKKCMCDataLocation locationInfo = tableInfo.Location;
                    // The template start row is treated as one-based; subtracting 1 gives the
                    // zero-based row that the FarPoint Cells indexer takes.
                    int rowIndex = (locationInfo.DataLocationTemplateRowStart - 1);
                    // Only the count of RowsValues is used, as the number of consecutive sheet
                    // rows processed from rowIndex; the row values themselves are not read here.
                    List<HTKKCMCRowValue> rowsValues = tableInfo.RowsValues;
                    string tuSo = "";
                    int soLuongLapThem = 0;
                    string ct16 = "0";
                    string ct17 = "0";
                    string ct18 = "0";
                    string ct19 = "0";
                    // Holds the getTusoDenso result for the current row. Element 0 equal to "-1"
                    // blocks every write that uses it, and element 2 is copied into column G.
                    string[] valueTuSoDenSo = new string[1];
                    // Every Cells access subtracts 1 from these indices. GetValueCustom receives
                    // the index unchanged, together with a row one above the zero-based row, so
                    // both paths address the same cell.
                    int colC = HTKKFile.ColumnLettersToIndex("C");
                    int colE = HTKKFile.ColumnLettersToIndex("E");
                    int colF = HTKKFile.ColumnLettersToIndex("F");
                    int colG = HTKKFile.ColumnLettersToIndex("G");
                    int colH = HTKKFile.ColumnLettersToIndex("H");
                    int colI = HTKKFile.ColumnLettersToIndex("I");
                    int colJ = HTKKFile.ColumnLettersToIndex("J");
                    int colK = HTKKFile.ColumnLettersToIndex("K");
                    int colL = HTKKFile.ColumnLettersToIndex("L");
                    int colM = HTKKFile.ColumnLettersToIndex("M");
                    int colN = HTKKFile.ColumnLettersToIndex("N");
                    int colP = HTKKFile.ColumnLettersToIndex("P");
                    int colQ = HTKKFile.ColumnLettersToIndex("Q");
                    int colR = HTKKFile.ColumnLettersToIndex("R");
                    int colS = HTKKFile.ColumnLettersToIndex("S");
                    int colT = HTKKFile.ColumnLettersToIndex("T");
                    int colU = HTKKFile.ColumnLettersToIndex("U");
                    int colV = HTKKFile.ColumnLettersToIndex("V");
                    int colX = HTKKFile.ColumnLettersToIndex("X");
                    int colY = HTKKFile.ColumnLettersToIndex("Y");
                    int colZ = HTKKFile.ColumnLettersToIndex("Z");
                    string mst = "";
                    for (int j = 0; j < rowsValues.Count; j++)
                    {
                        // Column C is read before any write in the row and is only used at the
                        // end, as the key into invoiceCategoryMap.
                        mst = sheetView.Cells[rowIndex + j, colC - 1].Text;//maskhhdon
                        string loaiQuyTrinh = "";
                        tuSo = sheetView.Cells[rowIndex + j, colF - 1].Text;
                        // F goes through FormatKyHieu and H, I, J, K through FormatSoHD; this
                        // happens first so that every later read of H to K in this row sees the
                        // formatted text.
                        sheetView.Cells[rowIndex + j, colF - 1].Text = GeneralFunctions.FormatKyHieu(tuSo);

                        tuSo = sheetView.Cells[rowIndex + j, colH - 1].Text;
                        sheetView.Cells[rowIndex + j, colH - 1].Text = GeneralFunctions.FormatSoHD(tuSo);

                        tuSo = sheetView.Cells[rowIndex + j, colI - 1].Text;
                        sheetView.Cells[rowIndex + j, colI - 1].Text = GeneralFunctions.FormatSoHD(tuSo);

                        tuSo = sheetView.Cells[rowIndex + j, colJ - 1].Text;
                        sheetView.Cells[rowIndex + j, colJ - 1].Text = GeneralFunctions.FormatSoHD(tuSo);

                        tuSo = sheetView.Cells[rowIndex + j, colK - 1].Text;
                        sheetView.Cells[rowIndex + j, colK - 1].Text = GeneralFunctions.FormatSoHD(tuSo);

                        // ct16 to ct19 are the counts in P, Q, S and U. Whether their sum is above
                        // zero decides, throughout the row, between filling the L/M range and
                        // clearing it.
                        ct16 = GeneralFunctions.GetValueCustom(sheetView, rowIndex + 1 + j, colP, "16");
                        ct17 = GeneralFunctions.GetValueCustom(sheetView, rowIndex + 1 + j, colQ, "16");
                        ct18 = GeneralFunctions.GetValueCustom(sheetView, rowIndex + 1 + j, colS, "16");
                        ct19 = GeneralFunctions.GetValueCustom(sheetView, rowIndex + 1 + j, colU, "16");

                        // Từ số - đến số
                        string ndm = sheetView.Cells[rowIndex + j, colH - 1].Text;
                        string ndn = sheetView.Cells[rowIndex + j, colI - 1].Text;
                        string ndo = sheetView.Cells[rowIndex + j, colJ - 1].Text;
                        string ndp = sheetView.Cells[rowIndex + j, colK - 1].Text;


                        // getTusoDenso receives the formatted H, I, J, K texts in that order.
                        valueTuSoDenSo = GeneralFunctions.getTusoDenso(ndm, ndn, ndo, ndp);

                        #region Số hóa đơn hủy
                        // ct22 is the count in column N, used as the length of the range that
                        // starts at valueTuSoDenSo[0].
                        string ct22 = GeneralFunctions.GetValueCustom(sheetView, rowIndex + 1 + j, colN, "16");
                        if (!valueTuSoDenSo[0].Equals("-1"))
                        {
                            // Nếu có hóa đơn được sử dụng (<KC của 16,17,18,19> > 0 thì) 
                            if (ConvertHelpers.ConvertToInt(ct19) + ConvertHelpers.ConvertToInt(ct18) + ConvertHelpers.ConvertToInt(ct17) + ConvertHelpers.ConvertToInt(ct16) > 0)
                            {
                                sheetView.Cells[rowIndex + j, colL - 1].Text = GeneralFunctions.FormatSoHD(valueTuSoDenSo[0]);
                                // Example: start "101" and N 50 give M = 101 + 50 - 1 = 150, the
                                // last number of a 50-number run.
                                string currHD = (ConvertHelpers.ConvertToInt(valueTuSoDenSo[0]) + ConvertHelpers.ConvertToInt(ct22) - 1).ToString();
                                sheetView.Cells[rowIndex + j, colM - 1].Text = GeneralFunctions.FormatSoHD(currHD);
                            }
                            // Nếu số lượng hóa đơn được sử dụng  = 0
                            else
                            {
                                // With no used count only L is cleared; M keeps its current text.
                                sheetView.Cells[rowIndex + j, colL - 1].Text = "";
                            }
                            // G is replaced by element 2 whenever element 0 is not "-1", so
                            // ct22temp below reads this new value rather than the imported one.
                            sheetView.Cells[rowIndex + j, colG - 1].Value = ConvertHelpers.ConvertToDouble(valueTuSoDenSo[2]);
                        }
                        // Đến số
                        string denSo = sheetView.Cells[rowIndex + j, colM - 1].Text;
                        // Số lượng hóa đơn
                        string ct22temp = GeneralFunctions.GetValueCustom(sheetView, rowIndex + 1 + j, colG, "16");

                        //If <Số lượng hóa đơn dùng cho bán hàng (ct22)> = 
                        // <Số lượng hóa đơn đã sử dụng (ct29)> And 
                        // <KC của 16,17,18,19> > 0 Then
                        if (ConvertHelpers.ConvertToInt(ct22temp) == ConvertHelpers.ConvertToInt(ct22) && (ConvertHelpers.ConvertToInt(ct19) + ConvertHelpers.ConvertToInt(ct18) + ConvertHelpers.ConvertToInt(ct17) + ConvertHelpers.ConvertToInt(ct16) > 0))
                        {
                            // Because G equals N here, soLuongLapThem is always 0, so X and Y are
                            // cleared and Z is written as 0.
                            soLuongLapThem = ConvertHelpers.ConvertToInt(ct22temp) - ConvertHelpers.ConvertToInt(ct22);
                            sheetView.Cells[rowIndex + j, colX - 1].Text = "";
                            sheetView.Cells[rowIndex + j, colY - 1].Text = "";
                            sheetView.Cells[rowIndex + j, colZ - 1].Value = ConvertHelpers.ConvertToDouble(soLuongLapThem.ToString());
                        }
                        // Else If <Số lượng hóa đơn dùng cho bán hàng (ct22)> 
                        // > <Số lượng hóa đơn đã sử dụng (ct29)> And 
                        // <KC của 16,17,18,19> > 0 Then
                        else if (ConvertHelpers.ConvertToInt(ct22temp) > ConvertHelpers.ConvertToInt(ct22) && (ConvertHelpers.ConvertToInt(ct19) + ConvertHelpers.ConvertToInt(ct18) + ConvertHelpers.ConvertToInt(ct17) + ConvertHelpers.ConvertToInt(ct16) > 0))
                        {
                            // The surplus continues right after M. With M 150, G 60 and N 50,
                            // soLuongLapThem is 10, X becomes 151 and Y becomes 160.
                            soLuongLapThem = ConvertHelpers.ConvertToInt(ct22temp) - ConvertHelpers.ConvertToInt(ct22);
                            sheetView.Cells[rowIndex + j, colX - 1].Text = GeneralFunctions.FormatSoHD((ConvertHelpers.ConvertToInt(denSo) + 1).ToString());
                            sheetView.Cells[rowIndex + j, colY - 1].Text = GeneralFunctions.FormatSoHD((ConvertHelpers.ConvertToInt(denSo) + soLuongLapThem).ToString());
                            sheetView.Cells[rowIndex + j, colZ - 1].Value = ConvertHelpers.ConvertToDouble(soLuongLapThem.ToString());
                        }
                        // Else If <Số lượng hóa đơn dùng cho bán hàng (ct22)> 
                        // > <Số lượng hóa đơn đã sử dụng (ct29)> And <Số hóa đơn hủy (ct28)> = 0 
                        // And <Phát hành từ số (tuso)> = «» And <Đến số (denso)> = «» Then
                        else if (ConvertHelpers.ConvertToInt(ct22temp) > ConvertHelpers.ConvertToInt(ct22) && (ConvertHelpers.ConvertToInt(ct19) + ConvertHelpers.ConvertToInt(ct18) + ConvertHelpers.ConvertToInt(ct17) + ConvertHelpers.ConvertToInt(ct16) == 0) && string.IsNullOrEmpty(ndm) && string.IsNullOrEmpty(ndn))
                        {
                            soLuongLapThem = ConvertHelpers.ConvertToInt(ct22temp);
                            sheetView.Cells[rowIndex + j, colX - 1].Text = GeneralFunctions.FormatSoHD(ConvertHelpers.ConvertToInt(ndo).ToString());
                            sheetView.Cells[rowIndex + j, colY - 1].Text = GeneralFunctions.FormatSoHD(ConvertHelpers.ConvertToInt(ndp).ToString());
                            sheetView.Cells[rowIndex + j, colZ - 1].Value = ConvertHelpers.ConvertToDouble(soLuongLapThem.ToString());
                        }
                        // Else If <Số lượng hóa đơn dùng cho bán hàng (ct22)> 
                        // > <Số lượng hóa đơn đã sử dụng (ct29)> And <Số hóa đơn hủy (ct28)> = 0 
                        // And <Phát hành đến số (denso)> = «» And <Từ số(tuso)> = «»  
                        else if (ConvertHelpers.ConvertToInt(ct22temp) > ConvertHelpers.ConvertToInt(ct22) && (ConvertHelpers.ConvertToInt(ct19) + ConvertHelpers.ConvertToInt(ct18) + ConvertHelpers.ConvertToInt(ct17) + ConvertHelpers.ConvertToInt(ct16) == 0) && string.IsNullOrEmpty(ndo) && string.IsNullOrEmpty(ndp))
                        {
                            // Same case with J and K empty, so X/Y come from H and I. Unlike
                            // ConvertHelpers.ConvertToInt, int.Parse throws on text that is not an
                            // integer, which lands in the catch block below.
                            soLuongLapThem = int.Parse(ct22temp);
                            sheetView.Cells[rowIndex + j, colX - 1].Text = GeneralFunctions.FormatSoHD(ConvertHelpers.ConvertToInt(ndm).ToString());
                            sheetView.Cells[rowIndex + j, colY - 1].Text = GeneralFunctions.FormatSoHD(ConvertHelpers.ConvertToInt(ndn).ToString());
                            sheetView.Cells[rowIndex + j, colZ - 1].Value = ConvertHelpers.ConvertToDouble(soLuongLapThem.ToString());
                        }
                        // Else
                        else
                        {
                            // Every remaining case, including G below N, takes all of G as the
                            // count and spans X/Y from H to K.
                            soLuongLapThem = int.Parse(ct22temp);
                            sheetView.Cells[rowIndex + j, colX - 1].Text = GeneralFunctions.FormatSoHD(ConvertHelpers.ConvertToInt(ndm).ToString());
                            sheetView.Cells[rowIndex + j, colY - 1].Text = GeneralFunctions.FormatSoHD(ConvertHelpers.ConvertToInt(ndp).ToString());
                            sheetView.Cells[rowIndex + j, colZ - 1].Value = ConvertHelpers.ConvertToDouble(soLuongLapThem.ToString());
                        }
                        #endregion

                        #region Ghi số
                        // Q, S and U are each derived by GetSoLuongHD from the text in the column
                        // just after them (R, T, V). These are the cells behind ct17, ct18 and
                        // ct19.
                        tuSo = sheetView.Cells[rowIndex + j, colR - 1].Text;
                        string soLuongHoaDon = GeneralFunctions.GetSoLuongHD(tuSo);
                        sheetView.Cells[rowIndex + j, colQ - 1].Value = ConvertHelpers.ConvertToDouble(soLuongHoaDon);

                        denSo = sheetView.Cells[rowIndex + j, colT - 1].Text;
                        soLuongHoaDon = GeneralFunctions.GetSoLuongHD(denSo);
                        sheetView.Cells[rowIndex + j, colS - 1].Value = ConvertHelpers.ConvertToDouble(soLuongHoaDon);

                        tuSo = sheetView.Cells[rowIndex + j, colV - 1].Text;
                        soLuongHoaDon = GeneralFunctions.GetSoLuongHD(tuSo);
                        sheetView.Cells[rowIndex + j, colU - 1].Value = ConvertHelpers.ConvertToDouble(soLuongHoaDon);

                        // Reread because Q, S and U were just rewritten; the earlier ct16 to ct19
                        // values no longer match the sheet.
                        ct16 = GeneralFunctions.GetValueCustom(sheetView, rowIndex + 1 + j, colP, "16");
                        ct17 = GeneralFunctions.GetValueCustom(sheetView, rowIndex + 1 + j, colQ, "16");
                        ct18 = GeneralFunctions.GetValueCustom(sheetView, rowIndex + 1 + j, colS, "16");
                        ct19 = GeneralFunctions.GetValueCustom(sheetView, rowIndex + 1 + j, colU, "16");

                        string fromSo = sheetView.Cells[rowIndex + j, colL - 1].Text;
                        string currSoLuongHD = GeneralFunctions.GetValueCustom(sheetView, rowIndex + 1 + j, colN, "16");
                        // End of the L/M range from the current L: start 101 and N 50 give toSo
                        // 150.
                        string toSo = (ConvertHelpers.ConvertToInt(fromSo) + ConvertHelpers.ConvertToInt(currSoLuongHD) - 1).ToString();
                        if (ConvertHelpers.ConvertToInt(ct19) + ConvertHelpers.ConvertToInt(ct17) + ConvertHelpers.ConvertToInt(ct18) + ConvertHelpers.ConvertToInt(ct16) > 0)
                        {
                            sheetView.Cells[rowIndex + j, colM - 1].Text = GeneralFunctions.FormatSoHD(toSo);
                            // L is rewritten only after M was computed from the previous L, which
                            // is why the same calculation runs again below.
                            if (!valueTuSoDenSo[0].Equals("-1"))
                            {
                                sheetView.Cells[rowIndex + j, colL - 1].Text = GeneralFunctions.FormatSoHD(valueTuSoDenSo[0]);
                            }
                        }
                        else
                        {
                            sheetView.Cells[rowIndex + j, colL - 1].Text = "";
                            sheetView.Cells[rowIndex + j, colM - 1].Text = "";
                        }

                        denSo = GeneralFunctions.GetValueCustom(sheetView, rowIndex + 1 + j, colG, "16");
                        // Same surplus rule as before, now measured from toSo: G 60, N 50 and toSo
                        // 150 give X 151, Y 160 and Z 10.
                        if (ConvertHelpers.ConvertToInt(denSo) > ConvertHelpers.ConvertToInt(currSoLuongHD) &&
                            (ConvertHelpers.ConvertToInt(ct19) + ConvertHelpers.ConvertToInt(ct16) + ConvertHelpers.ConvertToInt(ct18) + ConvertHelpers.ConvertToInt(ct17) > 0))
                        {
                            soLuongLapThem = ConvertHelpers.ConvertToInt(denSo) - ConvertHelpers.ConvertToInt(currSoLuongHD);
                            sheetView.Cells[rowIndex + j, colX - 1].Text = GeneralFunctions.FormatSoHD((ConvertHelpers.ConvertToInt(toSo) + 1).ToString());
                            sheetView.Cells[rowIndex + j, colY - 1].Text = GeneralFunctions.FormatSoHD((ConvertHelpers.ConvertToInt(toSo) + soLuongLapThem).ToString());
                            sheetView.Cells[rowIndex + j, colZ - 1].Value = ConvertHelpers.ConvertToDouble(soLuongLapThem.ToString());
                        }



                        // Second pass: L, N and G are read again so that a start just written into
                        // L feeds toSo. If L was cleared earlier because the counts were zero
                        // before Q, S and U were recomputed, the first pass built M from that
                        // empty L. Here start 101 and N 50 give M 150, with X/Y placed after it.
                        // ct16 to ct19 are not reread because P, Q, S and U have not changed
                        // since.
                        fromSo = sheetView.Cells[rowIndex + j, colL - 1].Text;
                        currSoLuongHD = GeneralFunctions.GetValueCustom(sheetView, rowIndex + 1 + j, colN, "16");
                        denSo = GeneralFunctions.GetValueCustom(sheetView, rowIndex + 1 + j, colG, "16");

                        toSo = (ConvertHelpers.ConvertToInt(fromSo) + ConvertHelpers.ConvertToInt(currSoLuongHD) - 1).ToString();
                        if (ConvertHelpers.ConvertToInt(ct19) + ConvertHelpers.ConvertToInt(ct17) + ConvertHelpers.ConvertToInt(ct18) + ConvertHelpers.ConvertToInt(ct16) > 0)
                        {
                            sheetView.Cells[rowIndex + j, colM - 1].Text = GeneralFunctions.FormatSoHD(toSo);
                            if (!valueTuSoDenSo[0].Equals("-1"))
                            {
                                sheetView.Cells[rowIndex + j, colL - 1].Text = GeneralFunctions.FormatSoHD(valueTuSoDenSo[0]);
                            }
                        }
                        else
                        {
                            sheetView.Cells[rowIndex + j, colL - 1].Text = "";
                            sheetView.Cells[rowIndex + j, colM - 1].Text = "";
                        }

                        if (ConvertHelpers.ConvertToInt(denSo) > ConvertHelpers.ConvertToInt(currSoLuongHD) &&
                            (ConvertHelpers.ConvertToInt(ct19) + ConvertHelpers.ConvertToInt(ct16) + ConvertHelpers.ConvertToInt(ct17) + ConvertHelpers.ConvertToInt(ct18) > 0))
                        {
                            soLuongLapThem = ConvertHelpers.ConvertToInt(denSo) - ConvertHelpers.ConvertToInt(currSoLuongHD); ;
                            sheetView.Cells[rowIndex + j, colX - 1].Text = GeneralFunctions.FormatSoHD((ConvertHelpers.ConvertToInt(toSo) + 1).ToString());
                            sheetView.Cells[rowIndex + j, colY - 1].Text = GeneralFunctions.FormatSoHD((ConvertHelpers.ConvertToInt(toSo) + soLuongLapThem).ToString());
                            sheetView.Cells[rowIndex + j, colZ - 1].Value = ConvertHelpers.ConvertToDouble(soLuongLapThem.ToString());
                        }

                        // Final check on fresh values: when the four counts, N and G all sum to
                        // zero, the surplus fields are cleared and Z is set to 0.
                        ct16 = GeneralFunctions.GetValueCustom(sheetView, rowIndex + 1 + j, colP, "16");
                        ct17 = GeneralFunctions.GetValueCustom(sheetView, rowIndex + 1 + j, colQ, "16");
                        ct18 = GeneralFunctions.GetValueCustom(sheetView, rowIndex + 1 + j, colS, "16");
                        ct19 = GeneralFunctions.GetValueCustom(sheetView, rowIndex + 1 + j, colU, "16");
                        denSo = GeneralFunctions.GetValueCustom(sheetView, rowIndex + 1 + j, colG, "16");
                        currSoLuongHD = GeneralFunctions.GetValueCustom(sheetView, rowIndex + 1 + j, colN, "16");
                        if (ConvertHelpers.ConvertToInt(ct19) + ConvertHelpers.ConvertToInt(ct17) + ConvertHelpers.ConvertToInt(ct18) + ConvertHelpers.ConvertToInt(ct16) + ConvertHelpers.ConvertToInt(currSoLuongHD) + ConvertHelpers.ConvertToInt(denSo) == 0)
                        {
                            soLuongLapThem = 0;
                            sheetView.Cells[rowIndex + j, colX - 1].Text = "";
                            sheetView.Cells[rowIndex + j, colY - 1].Text = "";
                            sheetView.Cells[rowIndex + j, colZ - 1].Value = ConvertHelpers.ConvertToDouble(soLuongLapThem.ToString());
                        }
                        else if (ConvertHelpers.ConvertToInt(denSo) == ConvertHelpers.ConvertToInt(currSoLuongHD) && ConvertHelpers.ConvertToInt(ct19) + ConvertHelpers.ConvertToInt(ct16) + ConvertHelpers.ConvertToInt(ct17) + ConvertHelpers.ConvertToInt(ct18) > 0)
                        {
                            // G equal to N with counts present clears X and Y, and Z receives
                            // soLuongLapThem as last assigned earlier in this row.
                            sheetView.Cells[rowIndex + j, colX - 1].Text = "";
                            sheetView.Cells[rowIndex + j, colY - 1].Text = "";
                            sheetView.Cells[rowIndex + j, colZ - 1].Value = ConvertHelpers.ConvertToDouble(soLuongLapThem.ToString());
                        }
                        #endregion

                        // An empty C skips the lookup, leaving loaiQuyTrinh empty so column E is
                        // uppercased; otherwise C is the key into invoiceCategoryMap.
                        if (!String.IsNullOrEmpty(mst))
                            loaiQuyTrinh = invoiceCategoryMap[mst][0];

                        // Only a looked-up category of "3" keeps column E as typed.
                        if (!loaiQuyTrinh.Equals("3"))
                        {
                            tuSo = sheetView.Cells[rowIndex + j, colE - 1].Text;
                            sheetView.Cells[rowIndex + j, colE - 1].Text = tuSo.ToUpper();
                        }
                    }
                }

                #region Sheet 2
                // Sheets[1] is taken before the null test on SheetInfos[1]; the test only guards
                // the row loop.
                SheetView sheetView2 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo2 = ToKhaiInfo.SheetInfos[1];
                // These letters address columns of the second and third sheets and are independent
                // of the first sheet's column variables.
                int colV2 = HTKKFile.ColumnLettersToIndex("V");
                int colY2 = HTKKFile.ColumnLettersToIndex("Y");
                int colAA2 = HTKKFile.ColumnLettersToIndex("AA");
                int colS2 = HTKKFile.ColumnLettersToIndex("S");
                int colO2 = HTKKFile.ColumnLettersToIndex("O");
                int colC2 = HTKKFile.ColumnLettersToIndex("C");
                if (sheetInfo2 != null)
                {
                    for (int i = 0; i < sheetInfo2.Tables.Count; i++)
                    {
                        HTKKCMCTableInfo tableInfo = sheetInfo2.Tables[i];
                        HTKKCMCDataLocation locationInfo = tableInfo.Location;
                        int rowIndex = (locationInfo.DataLocationTemplateRowStart - 1);
                        List<HTKKCMCRowValue> rowsValues = tableInfo.RowsValues;
                        string mst = "";
                        int soLuongLapThem = 0;


                        for (int j = 0; j < rowsValues.Count; j++)
                        {
                            // Reset per row so that a previous row's count never carries into AA.
                            soLuongLapThem = 0;
                            string tuSo = sheetView2.Cells[rowIndex + j, colV2 - 1].Text;
                            // V and Y are formatted before being read back as from and to, so the
                            // count below works on the formatted text.
                            sheetView2.Cells[rowIndex + j, colV2 - 1].Text = GeneralFunctions.FormatSoHD(tuSo);
                            //22
                            tuSo = sheetView2.Cells[rowIndex + j, colY2 - 1].Text;
                            sheetView2.Cells[rowIndex + j, colY2 - 1].Text = GeneralFunctions.FormatSoHD(tuSo);
                            string from = sheetView2.Cells[rowIndex + j, colV2 - 1].Text;
                            string to = sheetView2.Cells[rowIndex + j, colY2 - 1].Text;
                            // 29
                            if (!String.IsNullOrEmpty(from) || !String.IsNullOrEmpty(to))
                            {
                                // Inclusive count of the V to Y range: V 101 and Y 150 give 150 -
                                // 101 + 1 = 50. A reversed range such as V 150 and Y 101 gives
                                // -48, and AA is then written as 0.
                                soLuongLapThem = ConvertHelpers.ConvertToInt(to) - ConvertHelpers.ConvertToInt(from) + 1;
                                if (soLuongLapThem >= 1)
                                    sheetView2.Cells[rowIndex + j, colAA2 - 1].Value = soLuongLapThem;
                                else
                                    sheetView2.Cells[rowIndex + j, colAA2 - 1].Value = 0;
                            }
                            else
                            {
                                // With both ends empty, AA becomes 0 without any conversion.
                                sheetView2.Cells[rowIndex + j, colAA2 - 1].Value = 0;
                            }
                            // 25
                            tuSo = sheetView2.Cells[rowIndex + j, colS2 - 1].Text;
                            // S goes through FormatKyHieu, the same series formatter applied to
                            // column F on the first sheet.
                            sheetView2.Cells[rowIndex + j, colS2 - 1].Text = GeneralFunctions.FormatKyHieu(tuSo);

                            // 15
                            mst = sheetView2.Cells[rowIndex + j, colC2 - 1].Text;//maskhhdon
                            string loaiQuyTrinh = "";
                            // Same category rule as on the first sheet, applied to column O:
                            // uppercased unless the map value for C is "3", and always uppercased
                            // when C is empty.
                            if (!String.IsNullOrEmpty(mst))
                                loaiQuyTrinh = invoiceCategoryMap[mst][0];
                            if (!loaiQuyTrinh.Equals("3"))
                            {
                                tuSo = sheetView2.Cells[rowIndex + j, colO2 - 1].Text;
                                sheetView2.Cells[rowIndex + j, colO2 - 1].Text = tuSo.ToUpper();
                            }                            
                        }
                    }
                }

                #endregion

                #region Sheet 3
                // The third sheet follows the second sheet's rules on Sheets[2]; the column
                // indices are reassigned to the same values.
                SheetView sheetView3 = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheetInfo3 = ToKhaiInfo.SheetInfos[2];
                colV2 = HTKKFile.ColumnLettersToIndex("V");
                colY2 = HTKKFile.ColumnLettersToIndex("Y");
                colAA2 = HTKKFile.ColumnLettersToIndex("AA");
                colS2 = HTKKFile.ColumnLettersToIndex("S");
                colO2 = HTKKFile.ColumnLettersToIndex("O");
                colC2 = HTKKFile.ColumnLettersToIndex("C");
                if (sheetInfo3 != null)
                {
                    // Declared once for the whole sheet but reset at the start of every row.
                    int soLuongLapThem = 0;
                    for (int i = 0; i < sheetInfo3.Tables.Count; i++)
                    {
                        HTKKCMCTableInfo tableInfo = sheetInfo3.Tables[i];
                        HTKKCMCDataLocation locationInfo = tableInfo.Location;
                        int rowIndex = (locationInfo.DataLocationTemplateRowStart - 1);
                        List<HTKKCMCRowValue> rowsValues = tableInfo.RowsValues;
                        for (int j = 0; j < rowsValues.Count; j++)
                        {
                           soLuongLapThem = 0;
                            string tuSo = sheetView3.Cells[rowIndex + j, colV2 - 1].Text;
                            sheetView3.Cells[rowIndex + j, colV2 - 1].Text = GeneralFunctions.FormatSoHD(tuSo);
                            //22
                            tuSo = sheetView3.Cells[rowIndex + j, colY2 - 1].Text;
                            sheetView3.Cells[rowIndex + j, colY2 - 1].Text = GeneralFunctions.FormatSoHD(tuSo);
                            string from = sheetView3.Cells[rowIndex + j, colV2 - 1].Text;
                            string to = sheetView3.Cells[rowIndex + j, colY2 - 1].Text;
                            // 29
                            if (!String.IsNullOrEmpty(from) || !String.IsNullOrEmpty(to))
                            {
                                soLuongLapThem = ConvertHelpers.ConvertToInt(to) - ConvertHelpers.ConvertToInt(from) + 1;
                                if (soLuongLapThem >= 1)
                                    sheetView3.Cells[rowIndex + j, colAA2 - 1].Value = soLuongLapThem;
                                else
                                    sheetView3.Cells[rowIndex + j, colAA2 - 1].Value = 0;
                            }
                            else
                            {
                                sheetView3.Cells[rowIndex + j, colAA2 - 1].Value = 0;
                            }
                            // 25
                            tuSo = sheetView3.Cells[rowIndex + j, colS2 - 1].Text;
                            sheetView3.Cells[rowIndex + j, colS2 - 1].Text = GeneralFunctions.FormatKyHieu(tuSo);

                            // 15
                            string mst = sheetView3.Cells[rowIndex + j, colC2 - 1].Text;//maskhhdon
                            string loaiQuyTrinh = "";
                            if (!String.IsNullOrEmpty(mst))
                                loaiQuyTrinh = invoiceCategoryMap[mst][0];
                            if (!loaiQuyTrinh.Equals("3"))
                            {
                                tuSo = sheetView3.Cells[rowIndex + j, colO2 - 1].Text;
                                sheetView3.Cells[rowIndex + j, colO2 - 1].Text = tuSo.ToUpper();
                            } 
                        }
                    }
                }
                #endregion
            }
            catch (Exception e)
            {
                // Logged under this method's name and rethrown, so the caller still sees the
                // import failure.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, e);
                throw e;
            }
        }

        /// <summary>
        /// When PeriodInfo.KieuKy is "Q", overwrites maTKhai in the exported tree with "102"; other
        /// period kinds leave the node as it was.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                if (PeriodInfo.KieuKy.Equals("Q"))
                {
                    // The path is evaluated relative to xmlNode. SelectSingleNode returns null
                    // when nothing matches, so a tree without this path raises
                    // NullReferenceException, which is logged and rethrown.
                    xmlNode.SelectSingleNode("HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/maTKhai").InnerText = "102";
                }
            }
            catch (Exception e)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, e);
                throw e;
            }
        }

        /// <summary>
        /// After an XML import, fills the cqtChuyenDen cell on the second sheet when the sheet
        /// shows it blank; only SheetInfos[1] of ToKhaiInfo is read, and TTinChung and PeriodInfo
        /// are unused.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                //CQT chuyển đến
                HTKKCMCCellInfo cellInfoTemp = sheetInfo.StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("PL_BK_01AC_01/cqtChuyenDen"));
                // Find yields the first static cell whose Path matches, or null when none does;
                // cells with a null Path are skipped rather than compared.
                if (cellInfoTemp != null)
                {
                    // The template row and column are treated as one-based, hence the -1 on both.
                    string tempCqtChuyenDen = sheetView.Cells[cellInfoTemp.CellTemplate.RowIndex - 1, cellInfoTemp.CellTemplate.ColIndex - 1].Text;
                    // Fills only when the sheet cell is blank and the stored value is not, so a
                    // cell that already shows text is kept.
                    if (HTKKFormater.isNullString(tempCqtChuyenDen) && !HTKKFormater.isNullString(cellInfoTemp.Value))
                    {
                        // Pairs are checked in the dictionary's enumeration order, and the first
                        // whose key or value occurs anywhere in the stored text wins. The cell
                        // then gets that pair's value rather than the raw text, and if nothing
                        // matches it stays blank.
                        foreach (KeyValuePair<string, string> item in HTKKWinDictionaryDiaDanh.CoQuanThueQuanLy)
                        {
                            if (cellInfoTemp.Value.IndexOf(item.Key) > -1 || cellInfoTemp.Value.IndexOf(item.Value) > -1)
                            {
                                sheetView.Cells[cellInfoTemp.CellTemplate.RowIndex - 1, cellInfoTemp.CellTemplate.ColIndex - 1].Value = item.Value;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Unlike the two methods above, the exception is only logged and not rethrown, so
                // a failure here does not reach the caller.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }
    }
}
