/*
 * Fills calculated cells on the declaration sheet of a FarPoint spread. Most methods assign a
 * column-P value to the column-O cell of the same row; others total footer or header cells across
 * every table of appendix sheets 3a, 3b, 3c and 3d. Each table's cell is located by matching a
 * Path string on its template, and the template's one-based row and column are shifted down by one
 * to address the sheet. On 3a, a boolean cell at the "duAn" header path decides whether a table
 * counts toward the O_73, O_74 and O_75 totals or toward O_87. Every method wraps its work in a
 * try/catch that logs the method name, so any failure leaves the target cell unwritten.
 */
using FarPoint.Win.Spread.CellType;
using System;
using System.Linq;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;

namespace TAX.HTKK.Business
{
    public partial class AppendixPl03Binder
    {
        /// <summary>
        /// Runs SetPhuLucND92 on the spread, then lock/unlock handling for appendix sheets 3a, 3b,
        /// 3c and 3d in that order. Each sheet is paired with the entry at the same index in the
        /// _ToKhaiInfo field's SheetInfos, so the spread's sheets and those entries must stay in
        /// the same order.
        /// </summary>
        public void AutoBindData_21(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            SetPhuLucND92(winFpSpread);
            this.LockUnlockMucBUuDaiCungTinh_PL03_3a(winFpSpread.Sheets[idxPL03_3a], _ToKhaiInfo.SheetInfos[idxPL03_3a]);
            this.LockUnlockMucBUuDaiCungTinh_PL03_3b(winFpSpread.Sheets[idxPL03_3b], _ToKhaiInfo.SheetInfos[idxPL03_3b]);
            this.LockUnlockMucBUuDaiCungTinh_PL03_3c(winFpSpread.Sheets[idxPL03_3c], _ToKhaiInfo.SheetInfos[idxPL03_3c]);
            this.LockUnlockMucBUuDaiCungTinh_PL03_3d(winFpSpread.Sheets[idxPL03_3d], _ToKhaiInfo.SheetInfos[idxPL03_3d]);
        }

        /// <summary>
        /// Maps the fiscal-year start, given as day/month text, to a date string in the following
        /// year; for example "01/04" with iNam N gives "30/06/" followed by N+1. Only the four
        /// quarter starts are matched exactly, so any other text, including a differently padded
        /// day or month, returns the empty string.
        /// </summary>
        private string getDenNgayNC(string ngayBdNamTc, int iNam)
        {
            string dNgayNC = "";
            try
            {
                if (ngayBdNamTc.Equals("01/01"))
                {
                    dNgayNC = "31/03/" + ConvertHelpers.ConvertToString(iNam + 1);
                }
                else if (ngayBdNamTc.Equals("01/04"))
                {
                    dNgayNC = "30/06/" + ConvertHelpers.ConvertToString(iNam + 1);
                }
                else if (ngayBdNamTc.Equals("01/07"))
                {
                    dNgayNC = "30/09/" + ConvertHelpers.ConvertToString(iNam + 1);
                }
                else if (ngayBdNamTc.Equals("01/10"))
                {
                    dNgayNC = "31/12/" + ConvertHelpers.ConvertToString(iNam + 1);
                }
            }
            catch (Exception ex)
            {
                // A null ngayBdNamTc throws on Equals, lands here, and the method still returns
                // the empty string.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return dNgayNC;
        }

        /// <summary>
        /// Assigns the P_35 value to O_35 on the given declaration sheet. The next five TongHop
        /// methods do the same for rows 51, 77, 78, 82 and 95, each reading only from its own row.
        /// </summary>
        public void TongHopCtA1_TK(SheetView sView_TK)
        {
            try
            {
                // Row comes from index 1 and column from index 0 of the returned array, matching
                // how Cells is indexed below.
                int[] arr = GeneralFunctions.ArrayCellId("O_35");
                int[] arr1 = GeneralFunctions.ArrayCellId("P_35");
                sView_TK.Cells[arr[1], arr[0]].Value = sView_TK.Cells[arr1[1], arr1[0]].Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void TongHopCtB15_TK(SheetView sView_TK)
        {
            try
            {
                int[] arr = GeneralFunctions.ArrayCellId("O_51");
                int[] arr1 = GeneralFunctions.ArrayCellId("P_51");
                sView_TK.Cells[arr[1], arr[0]].Value = sView_TK.Cells[arr1[1], arr1[0]].Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void TongHopCtC15_TK(SheetView sView_TK)
        {
            try
            {
                int[] arr = GeneralFunctions.ArrayCellId("O_77");
                int[] arr1 = GeneralFunctions.ArrayCellId("P_77");
                sView_TK.Cells[arr[1], arr[0]].Value = sView_TK.Cells[arr1[1], arr1[0]].Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void TongHopCtC16_TK(SheetView sView_TK)
        {
            try
            {
                int[] arr = GeneralFunctions.ArrayCellId("O_78");
                int[] arr1 = GeneralFunctions.ArrayCellId("P_78");
                sView_TK.Cells[arr[1], arr[0]].Value = sView_TK.Cells[arr1[1], arr1[0]].Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void TongHopCtD2_TK(SheetView sView_TK)
        {
            try
            {
                int[] arr = GeneralFunctions.ArrayCellId("O_82");
                int[] arr1 = GeneralFunctions.ArrayCellId("P_82");
                sView_TK.Cells[arr[1], arr[0]].Value = sView_TK.Cells[arr1[1], arr1[0]].Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void TongHopCtE6_TK(SheetView sView_TK)
        {
            try
            {
                int[] arr = GeneralFunctions.ArrayCellId("O_95");
                int[] arr1 = GeneralFunctions.ArrayCellId("P_95");
                sView_TK.Cells[arr[1], arr[0]].Value = sView_TK.Cells[arr1[1], arr1[0]].Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Assigns O_95 to O_94, so it sees P_95 only after TongHopCtE6_TK has filled O_95; run in
        /// the other order, O_94 receives the earlier content of O_95.
        /// </summary>
        public void TinhCtE5_TK(SheetView sView_TK)
        {
            try
            {
                int[] arr = GeneralFunctions.ArrayCellId("O_94");
                int[] arr1 = GeneralFunctions.ArrayCellId("O_95");
                sView_TK.Cells[arr[1], arr[0]].Value = sView_TK.Cells[arr1[1], arr1[0]].Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same P-to-O assignment, for row 103.
        /// </summary>
        public void TongHopCtG5_TK(SheetView sView_TK)
        {
            try
            {
                int[] arr = GeneralFunctions.ArrayCellId("O_103");
                int[] arr1 = GeneralFunctions.ArrayCellId("P_103");
                sView_TK.Cells[arr[1], arr[0]].Value = sView_TK.Cells[arr1[1], arr1[0]].Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Writes to O_73 the sum of the tong12 footer over 3a tables whose duAn checkbox is false,
        /// plus tong12 over every 3b table. For example, 3a tables holding 100 (checked) and 40
        /// (unchecked) with one 3b table holding 10 give 50 here, while TinhCtD7_TK puts the
        /// checked 100 into O_87.
        /// </summary>
        public void TinhCtC11_TK(FpSpread winFpSpread)
        {
            try
            {
                double arisePhaiNopTNDN_3a = 0;
                double arisePhaiNopTNDN_3b = 0;

                // The declaration sheet is taken from idxToKhai, while the appendix sheets use the
                // idxPL03_* indices on the same spread.
                SheetView sView_TK = winFpSpread.Sheets[idxToKhai];

                //Cot C dong 11
                int[] arr = GeneralFunctions.ArrayCellId("O_73");

                // A null sheet info skips that appendix and adds nothing to the total.
                HTKKCMCSheetInfo sheetInfo_3a = _ToKhaiInfo.SheetInfos[idxPL03_3a];
                SheetView sView3a = winFpSpread.Sheets[idxPL03_3a];
                //Dong 12 UUD tren phu luc 3-3A			
                if (sheetInfo_3a != null)
                {
                    foreach (HTKKCMCTableInfo tbl in sheetInfo_3a.Tables)
                    {
                        var tableInfo = tbl;
                        // Find returns null when a table lacks the path; the member access below
                        // then throws, and the whole total is discarded with no write to O_73.
                        HTKKCMCCellInfo cell = tableInfo.Header.StaticCells.Find(rec => rec.Path.Equals("duAn"));
                        HTKKCMCCellInfo footerCell = tableInfo.Footer.StaticCells.Find(rec => rec.Path.Equals("thueTNDN_uuDai/tong12"));
                        // Convert.ToBoolean turns a null cell value into false, so an unset
                        // checkbox counts as unchecked and its table is included.
                        var isBoTroCLVT = Convert.ToBoolean(sView3a.Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Value);
                        if (!isBoTroCLVT)
                        {
                            // A null footer value converts to 0, while non-numeric text throws
                            // FormatException and aborts the method.
                            arisePhaiNopTNDN_3a += Convert.ToDouble(sView3a.Cells[footerCell.CellTemplate.RowIndex - 1, footerCell.CellTemplate.ColIndex - 1].Value);
                        }
                    }
                }
                //Tong cong			
                HTKKCMCSheetInfo sheetInfo_3b = _ToKhaiInfo.SheetInfos[idxPL03_3b];
                SheetView sView3b = winFpSpread.Sheets[idxPL03_3b];
                if (sheetInfo_3b != null)
                {
                    foreach (HTKKCMCTableInfo tbl in sheetInfo_3b.Tables)
                    {
                        var tableInfo = tbl;
                        HTKKCMCCellInfo footerCell = tableInfo.Footer.StaticCells.Find(rec => rec.Path.Equals("thueTNDN_uuDai/tong12"));
                        // On 3b every table counts, because no checkbox is read.
                        arisePhaiNopTNDN_3b += Convert.ToDouble(sView3b.Cells[footerCell.CellTemplate.RowIndex - 1, footerCell.CellTemplate.ColIndex - 1].Value);
                    }
                }
                // Written only after all tables of both appendices have been read without error.
                sView_TK.Cells[arr[1], arr[0]].Value = arisePhaiNopTNDN_3a + arisePhaiNopTNDN_3b;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Writes to O_74 the tong13 footer of unchecked 3a tables, tong13 of every 3b table, and
        /// tong20 of every 3d table; 3c is not read. With 3a unchecked 30, 3b 20 and 3d 5, the cell
        /// gets 55.
        /// </summary>
        public void TinhCtC12_TK(FpSpread winFpSpread)
        {
            try
            {
                double arisePhaiNopTNDN_3a = 0;
                double arisePhaiNopTNDN_3b = 0;
                double arisePhaiNopTNDN_3d = 0;

                SheetView sView_TK = winFpSpread.Sheets[idxToKhai];

                //Cot C dong 12
                int[] arr = GeneralFunctions.ArrayCellId("O_74");

                HTKKCMCSheetInfo sheetInfo_3a = _ToKhaiInfo.SheetInfos[idxPL03_3a];
                SheetView sView3a = winFpSpread.Sheets[idxPL03_3a];
                //Dong 13 UUD tren phu luc 3-3A			
                if (sheetInfo_3a != null)
                {
                    foreach (HTKKCMCTableInfo tbl in sheetInfo_3a.Tables)
                    {
                        var tableInfo = tbl;
                        HTKKCMCCellInfo cell = tableInfo.Header.StaticCells.Find(rec => rec.Path.Equals("duAn"));
                        HTKKCMCCellInfo footerCell = tableInfo.Footer.StaticCells.Find(rec => rec.Path.Equals("thueTNDN_uuDai/tong13"));
                        var isBoTroCLVT = Convert.ToBoolean(sView3a.Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Value);
                        if (!isBoTroCLVT)
                        {
                            arisePhaiNopTNDN_3a += Convert.ToDouble(sView3a.Cells[footerCell.CellTemplate.RowIndex - 1, footerCell.CellTemplate.ColIndex - 1].Value);
                        }
                    }
                }
                //Dong 13 UUD tren PL 3-3B			
                HTKKCMCSheetInfo sheetInfo_3b = _ToKhaiInfo.SheetInfos[idxPL03_3b];
                SheetView sView3b = winFpSpread.Sheets[idxPL03_3b];
                if (sheetInfo_3b != null)
                {
                    foreach (HTKKCMCTableInfo tbl in sheetInfo_3b.Tables)
                    {
                        var tableInfo = tbl;
                        HTKKCMCCellInfo footerCell = tableInfo.Footer.StaticCells.Find(rec => rec.Path.Equals("thueTNDN_uuDai/tong13"));
                        arisePhaiNopTNDN_3b += Convert.ToDouble(sView3b.Cells[footerCell.CellTemplate.RowIndex - 1, footerCell.CellTemplate.ColIndex - 1].Value);
                    }
                }
                //Dong 20 UUD tren PL 3-3D
                HTKKCMCSheetInfo sheetInfo_3d = _ToKhaiInfo.SheetInfos[idxPL03_3d];
                // Appendix 3d adds only its tong20 footer, taken from every table.
                SheetView sView3d = winFpSpread.Sheets[idxPL03_3d];
                if (sheetInfo_3d != null)
                {
                    foreach (HTKKCMCTableInfo tbl in sheetInfo_3d.Tables)
                    {
                        var tableInfo = tbl;
                        HTKKCMCCellInfo footerCell = tableInfo.Footer.StaticCells.Find(rec => rec.Path.Equals("thueTNDN_uuDai/tong20"));
                        // As with 3a and 3b, a missing tong20 path ends the method before O_74 is
                        // written.
                        arisePhaiNopTNDN_3d += Convert.ToDouble(sView3d.Cells[footerCell.CellTemplate.RowIndex - 1, footerCell.CellTemplate.ColIndex - 1].Value);
                    }
                }


                // The three partial sums are added as doubles with no rounding.
                sView_TK.Cells[arr[1], arr[0]].Value = arisePhaiNopTNDN_3a + arisePhaiNopTNDN_3b + arisePhaiNopTNDN_3d;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Fills O_75, with 3a filtered by its duAn checkbox as in the two methods above. For 3c
        /// and 3d the cells are looked up in each table's header cells, not its footer, except for
        /// the 3d tong21 cell.
        /// </summary>
        public void TinhCtC13_TK(FpSpread winFpSpread)
        {
            try
            {
                double arisePhaiNopTNDN_3a = 0;
                double arisePhaiNopTNDN_3b = 0;
                double arisePhaiNopTNDN_3d2103 = 0;
                double arisePhaiNopTNDN_3d2105 = 0;
                double arisePhaiNopTNDN_3d = 0;

                SheetView sView_TK = winFpSpread.Sheets[idxToKhai];

                //Cot C dong 13
                int[] arr = GeneralFunctions.ArrayCellId("O_75");

                HTKKCMCSheetInfo sheetInfo_3a = _ToKhaiInfo.SheetInfos[idxPL03_3a];
                SheetView sView3a = winFpSpread.Sheets[idxPL03_3a];
                //Dong 14 UUD tren phu luc 3-3A			
                if (sheetInfo_3a != null)
                {
                    foreach (HTKKCMCTableInfo tbl in sheetInfo_3a.Tables)
                    {
                        var tableInfo = tbl;
                        HTKKCMCCellInfo cell = tableInfo.Header.StaticCells.Find(rec => rec.Path.Equals("duAn"));
                        HTKKCMCCellInfo footerCell = tableInfo.Footer.StaticCells.Find(rec => rec.Path.Equals("thueTNDN_uuDai/tong14"));
                        var isBoTroCLVT = Convert.ToBoolean(sView3a.Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Value);
                        if (!isBoTroCLVT)
                        {
                            arisePhaiNopTNDN_3a += Convert.ToDouble(sView3a.Cells[footerCell.CellTemplate.RowIndex - 1, footerCell.CellTemplate.ColIndex - 1].Value);
                        }
                    }
                }
                //Dong 14 UUD tren PL 3-3B			
                HTKKCMCSheetInfo sheetInfo_3b = _ToKhaiInfo.SheetInfos[idxPL03_3b];
                SheetView sView3b = winFpSpread.Sheets[idxPL03_3b];
                if (sheetInfo_3b != null)
                {
                    foreach (HTKKCMCTableInfo tbl in sheetInfo_3b.Tables)
                    {
                        var tableInfo = tbl;
                        HTKKCMCCellInfo footerCell = tableInfo.Footer.StaticCells.Find(rec => rec.Path.Equals("thueTNDN_uuDai/tong14"));
                        arisePhaiNopTNDN_3b += Convert.ToDouble(sView3b.Cells[footerCell.CellTemplate.RowIndex - 1, footerCell.CellTemplate.ColIndex - 1].Value);
                    }
                }
                //Ct16 UUD tren PL 3-3C
                HTKKCMCSheetInfo sheetInfo_3c = _ToKhaiInfo.SheetInfos[idxPL03_3c];
                SheetView sView3c = winFpSpread.Sheets[idxPL03_3c];
                if (sheetInfo_3c != null)
                {
                    foreach (HTKKCMCTableInfo tbl in sheetInfo_3c.Tables)
                    {
                        var tableInfo = tbl;
                        // The 3c ct16 cell is searched among Header.StaticCells; a table whose
                        // header lacks it throws and O_75 keeps its earlier value.
                        HTKKCMCCellInfo footerCell = tableInfo.Header.StaticCells.Find(rec => rec.Path.Equals("thueTNDN_uuDai/ct16"));
                        arisePhaiNopTNDN_3d2103 += Convert.ToDouble(sView3c.Cells[footerCell.CellTemplate.RowIndex - 1, footerCell.CellTemplate.ColIndex - 1].Value);
                    }
                }
                //Dong 21 UUD tren PL 3-3D
                HTKKCMCSheetInfo sheetInfo_3d = _ToKhaiInfo.SheetInfos[idxPL03_3d];
                SheetView sView3d = winFpSpread.Sheets[idxPL03_3d];
                if (sheetInfo_3d != null)
                {
                    foreach (HTKKCMCTableInfo tbl in sheetInfo_3d.Tables)
                    {
                        var tableInfo = tbl;
                        // Each 3d table contributes two values, a header ct14 and a footer tong21,
                        // gathered in separate accumulators.
                        HTKKCMCCellInfo footerCell = tableInfo.Header.StaticCells.Find(rec => rec.Path.Equals("ct14"));
                        arisePhaiNopTNDN_3d += Convert.ToDouble(sView3d.Cells[footerCell.CellTemplate.RowIndex - 1, footerCell.CellTemplate.ColIndex - 1].Value);
                        HTKKCMCCellInfo footerCell2 = tableInfo.Footer.StaticCells.Find(rec => rec.Path.Equals("thueTNDN_uuDai/tong21"));
                        arisePhaiNopTNDN_3d2105 += Convert.ToDouble(sView3d.Cells[footerCell2.CellTemplate.RowIndex - 1, footerCell2.CellTemplate.ColIndex - 1].Value);
                    }
                }
                // The 3c total is gathered in arisePhaiNopTNDN_3d2103 and is part of this sum.
                // 3a, 3b, the 3c ct16, the 3d header cell ct14 and the 3d footer tong21 reach O_75.
                sView_TK.Cells[arr[1], arr[0]].Value = arisePhaiNopTNDN_3a + arisePhaiNopTNDN_3b + arisePhaiNopTNDN_3d2103 + arisePhaiNopTNDN_3d + arisePhaiNopTNDN_3d2105;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Writes to O_87 the tong12 footer of only those 3a tables whose duAn checkbox is true,
        /// the complement of the 3a share taken by TinhCtC11_TK, so each 3a tong12 value lands in
        /// one of the two cells.
        /// </summary>
        public void TinhCtD7_TK(FpSpread winFpSpread)
        {
            try
            {
                double aristeBoTroCLVT = 0;

                SheetView sView_TK = winFpSpread.Sheets[idxToKhai];

                //Cot C dong 7
                int[] arr = GeneralFunctions.ArrayCellId("O_87");

                HTKKCMCSheetInfo sheetInfo_3a = _ToKhaiInfo.SheetInfos[idxPL03_3a];
                SheetView sView3a = winFpSpread.Sheets[idxPL03_3a];
                //Dong 12 UUD tren phu luc 3-3A			
                if (sheetInfo_3a != null)
                {
                    foreach (HTKKCMCTableInfo tbl in sheetInfo_3a.Tables)
                    {
                        var tableInfo = tbl;
                        HTKKCMCCellInfo cell = tableInfo.Header.StaticCells.Find(rec => rec.Path.Equals("duAn"));
                        HTKKCMCCellInfo footerCell = tableInfo.Footer.StaticCells.Find(rec => rec.Path.Equals("thueTNDN_uuDai/tong12"));
                        var isBoTroCLVT = Convert.ToBoolean(sView3a.Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Value);
                        // An unset checkbox converts to false, so such a table adds nothing here.
                        if (isBoTroCLVT)
                        {
                            aristeBoTroCLVT += Convert.ToDouble(sView3a.Cells[footerCell.CellTemplate.RowIndex - 1, footerCell.CellTemplate.ColIndex - 1].Value);
                        }
                    }
                }

                // With no 3a sheet info the loop is skipped and O_87 is set to 0.
                sView_TK.Cells[arr[1], arr[0]].Value = aristeBoTroCLVT;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Assigns P_102 to O_102 on the declaration sheet. TinhCtG3_TK, TinhCtG2_TK and
        /// TinhCtG1_TK below do the same for rows 101, 99 and 98.
        /// </summary>
        public void TinhCtG4_TK(FpSpread winFpSpread)
        {
            try
            {
                SheetView sView_TK = winFpSpread.Sheets[idxToKhai];

                //Cot C dong G4
                int[] arr = GeneralFunctions.ArrayCellId("O_102");
                //Cot P dong G4
                int[] arr1 = GeneralFunctions.ArrayCellId("P_102");

                sView_TK.Cells[arr[1], arr[0]].Value = sView_TK.Cells[arr1[1], arr1[0]].Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void TinhCtG3_TK(FpSpread winFpSpread)
        {
            try
            {
                SheetView sView_TK = winFpSpread.Sheets[idxToKhai];

                //Cot C dong G3
                int[] arr = GeneralFunctions.ArrayCellId("O_101");
                //Cot P dong G3
                int[] arr1 = GeneralFunctions.ArrayCellId("P_101");

                sView_TK.Cells[arr[1], arr[0]].Value = sView_TK.Cells[arr1[1], arr1[0]].Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void TinhCtG2_TK(FpSpread winFpSpread)
        {
            try
            {
                SheetView sView_TK = winFpSpread.Sheets[idxToKhai];

                //Cot C dong G2
                int[] arr = GeneralFunctions.ArrayCellId("O_99");
                //Cot P dong G2
                int[] arr1 = GeneralFunctions.ArrayCellId("P_99");

                sView_TK.Cells[arr[1], arr[0]].Value = sView_TK.Cells[arr1[1], arr1[0]].Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void TinhCtG1_TK(FpSpread winFpSpread)
        {
            try
            {
                SheetView sView_TK = winFpSpread.Sheets[idxToKhai];

                //Cot C dong G1
                int[] arr = GeneralFunctions.ArrayCellId("O_98");
                //Cot P dong G1
                int[] arr1 = GeneralFunctions.ArrayCellId("P_98");

                sView_TK.Cells[arr[1], arr[0]].Value = sView_TK.Cells[arr1[1], arr1[0]].Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Computes O_90 as O_79 minus the ct16 footer of unchecked 3a tables, ct16 of every 3b
        /// table, the ct21 footer of every 3c table and the ct23 footer of every 3d table, floored
        /// at zero. With O_79 500, 3a 120, 3b 80, 3c 50 and 3d 30, O_90 gets 220.
        /// </summary>
        public void TinhCtE1_TK(FpSpread winFpSpread)
        {
            try
            {
                // This method reads and writes the sheet at index 0, not the one at idxToKhai.
                SheetView sView_TK = winFpSpread.Sheets[0];

                double trichLapQuyPTPB			= 0;
                double trichLapQuyKHCN			= 0;				
                double ganHoTVTPhaiNop3d2103	= 0;	
                double ganHoTVTPhaiNop3d2105	= 0;				

                int[] arr = GeneralFunctions.ArrayCellId("O_79");
                int[] arr1 = GeneralFunctions.ArrayCellId("O_90");

                // O_79 is read as it stands, so whatever fills it must run first; a null cell
                // counts as 0.
                var cot13 = Convert.ToDouble(sView_TK.Cells[arr[1], arr[0]].Value);

                //Phu luc 3_3A
                if (_ToKhaiInfo.SheetInfos[idxPL03_3a] != null)
                {
                    foreach (HTKKCMCTableInfo tbl in _ToKhaiInfo.SheetInfos[idxPL03_3a].Tables)
                    {
                        var tableInfo = tbl;
                        
                        HTKKCMCCellInfo cell = tableInfo.Header.StaticCells.FirstOrDefault(x => x.Path == "duAn");
                        HTKKCMCCellInfo footerCell = tableInfo.Footer.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct16");
                        var checkBoxCLVT = Convert.ToBoolean(winFpSpread.Sheets[idxPL03_3a].Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Value);
                        var thueTNDNPhaiNop = Convert.ToDouble(winFpSpread.Sheets[idxPL03_3a].Cells[footerCell.CellTemplate.RowIndex - 1, footerCell.CellTemplate.ColIndex - 1].Value);
                        // Checked 3a tables are read but not subtracted from O_79.
                        if (!checkBoxCLVT) trichLapQuyPTPB += thueTNDNPhaiNop;
                    }
                }

                //Phu luc 3_3B
                if (_ToKhaiInfo.SheetInfos[idxPL03_3b] != null)
                {
                    foreach (HTKKCMCTableInfo tbl in _ToKhaiInfo.SheetInfos[idxPL03_3b].Tables)
                    {
                        var tableInfo = tbl;
                        HTKKCMCCellInfo footerCell = tableInfo.Footer.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct16");
                        var thueTNDNPhaiNop = Convert.ToDouble(winFpSpread.Sheets[idxPL03_3b].Cells[footerCell.CellTemplate.RowIndex - 1, footerCell.CellTemplate.ColIndex - 1].Value);
                        trichLapQuyKHCN += thueTNDNPhaiNop;
                    }
                }

                //Phu luc 3_3C
                if (_ToKhaiInfo.SheetInfos[idxPL03_3c] != null)
                {
                    foreach (HTKKCMCTableInfo tbl in _ToKhaiInfo.SheetInfos[idxPL03_3c].Tables)
                    {
                        var tableInfo = tbl;                       
                        // The lookup here uses FirstOrDefault, which also yields null when the
                        // path is absent, so a missing ct21 ends the method just as Find does in
                        // the methods above.
                        HTKKCMCCellInfo ct16 = tableInfo.Footer.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct21");

                        var thueTNDNPhaiNop3d = Convert.ToDouble(winFpSpread.Sheets[idxPL03_3c].Cells[ct16.CellTemplate.RowIndex - 1, ct16.CellTemplate.ColIndex - 1].Value);
                        ganHoTVTPhaiNop3d2103 += thueTNDNPhaiNop3d;
                    }
                }

                //Phu luc 3_3D
                if (_ToKhaiInfo.SheetInfos[idxPL03_3d] != null)
                {
                    foreach (HTKKCMCTableInfo tbl in _ToKhaiInfo.SheetInfos[idxPL03_3d].Tables)
                    {
                        var tableInfo = tbl;                  
                        // On 3d the ct23 cell is searched in the footer cells, unlike
                        // TinhCtC13_TK, which reads a header cell there.
                        HTKKCMCCellInfo ct14 = tableInfo.Footer.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct23");
                        var thueTNDNPhaiNop3d = Convert.ToDouble(winFpSpread.Sheets[idxPL03_3d].Cells[ct14.CellTemplate.RowIndex - 1, ct14.CellTemplate.ColIndex - 1].Value);
                        ganHoTVTPhaiNop3d2105 += thueTNDNPhaiNop3d;
                    }
                }

                // All four deductions come off O_79 before any floor is applied, so the order of
                // subtraction does not change the result.
                var sum = cot13 - trichLapQuyPTPB - trichLapQuyKHCN - ganHoTVTPhaiNop3d2103 - ganHoTVTPhaiNop3d2105;
                // A negative result is stored as 0; for example, O_79 500 with deductions
                // totalling 600 gives -100, written as 0.
                sView_TK.Cells[arr1[1], arr1[0]].Value = sum < 0 ? 0 : sum;
            }
            catch (Exception ex)
            {
                // When any step above throws, O_90 keeps its earlier content, because the
                // assignment is the last statement in the try.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
