/*
 * Binds a tax declaration workbook shown in a FarPoint Spread control, one AutoBindData_N method
 * per sheet N. AutoBindData_0 stores the declaration, period, header and shared-info objects in
 * fields, fills blank header cells on sheet 0 and sets which cells are locked from the period type
 * and the declaration option. AutoBindData_1 and AutoBindData_2 pass their sheet's column groups
 * to shared helpers that lock rows and check them against a value read from the last sheet.
 * AutoBindData_3 and AutoBindData_4 reread the stored _ToKhaiInfo to refresh the sheet 3 and sheet
 * 4 presence flags on sheet 0, and AutoBindData_4 also picks the appendix title from the period.
 * Every method catches and logs its own exceptions, so a failing step skips the rest of that
 * method without stopping the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    public partial class Appendix01Handler
    {
        /// <summary>
        /// Prepares sheet 0. It stores the context, prefills blank header cells, locks or unlocks
        /// cells by period type and option, calls the lock helpers, then records whether sheets 3
        /// and 4 hold data.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // These fields are shared state: AutoBindData_3 and AutoBindData_4 read
                // _ToKhaiInfo, not their own parameter, so this method must run first for their
                // flags to describe this declaration.
                _PeriodInfo = PeriodInfo;
                _HeaderInfo = HeaderInfo;
                _ToKhaiInfo = ToKhaiInfo;
                _TTinChung = TTinChung;
                SheetView sheet = winFpSpread.Sheets[0];
                // Used as Cells indexes they take a -1, while ArrayCellId results are used without
                // one. columnLetterN, columnLetterQ and columnLetterR address columns AA, AC and
                // AD.
                int columnLetterD = HTKKFile.ColumnLettersToIndex("L");
                int columnLetterN = HTKKFile.ColumnLettersToIndex("AA");
                int columnLetterO = HTKKFile.ColumnLettersToIndex("AM");
                int columnLetterQ = HTKKFile.ColumnLettersToIndex("AC");
                int columnLetterR = HTKKFile.ColumnLettersToIndex("AD");

                //Mặc định load lên 
                int[] maSoThue_53 = GeneralFunctions.ArrayCellId("F_42");
                // Each id becomes an int pair read as [column, row]; every use in this file
                // indexes Cells[id[1], id[0]].
                int[] TenNhaThauCC_56 = GeneralFunctions.ArrayCellId("F_44");
                int[] maDiaBan_64 = GeneralFunctions.ArrayCellId("H_54");
                int[] trangThaiPheDuyet_73 = GeneralFunctions.ArrayCellId("E_64");
                int[] trangThaiHDong_85 = GeneralFunctions.ArrayCellId("J_64");
                int[] ngayPDuyetST_93_1 = GeneralFunctions.ArrayCellId("Q_64");
                int[] ngaHDong_93_2 = GeneralFunctions.ArrayCellId("I_186");
                int[] ngayKy_165_1 = GeneralFunctions.ArrayCellId("H_194");
                int[] tenNDuyetST_165_2 = GeneralFunctions.ArrayCellId("S_194");
                int[] TenDVCTIch_0 = GeneralFunctions.ArrayCellId("F_40");

                string BoundPathMaHDong = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";

                // Rows are also shifted by one, so i = 37 addresses Cells row 36.
                int i = 37;

                // The agent name goes in only when the cell is blank, so text the user typed is
                // never overwritten; a blank PeriodInfo value leaves the cell as it is.
                if (string.IsNullOrEmpty(sheet.Cells[i - 1, columnLetterN - 1].Text) && !string.IsNullOrEmpty(PeriodInfo.ToChucKhaiThay))
                {
                    sheet.Cells[i - 1, columnLetterN - 1].Text = PeriodInfo.ToChucKhaiThay;
                }

                // Only the AC cell is tested, after trimming, so a blank AD next to a filled AC
                // stays blank. The test is on the office code, but the name goes to AC and the
                // code to AD.
                if (string.IsNullOrEmpty(sheet.Cells[i - 1, columnLetterQ - 1].Text.Trim()) && !string.IsNullOrEmpty(PeriodInfo.maCQTQuanLy))
                {
                    sheet.Cells[i - 1, columnLetterQ - 1].Text = PeriodInfo.tenCQTQuanLy;
                    sheet.Cells[i - 1, columnLetterR - 1].Text = PeriodInfo.maCQTQuanLy;
                }
                // Both flags are read before the monthly/quarterly branch overwrites them. That
                // branch also sets khaiTheoPhapLuatSu to the forced false, so the later lock
                // choice follows the option now on the sheet.
                bool khaiTheoPhapLuatSu = System.Convert.ToBoolean(sheet.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value);// Khai theo phap luat dân sự
                bool khaiTheoPhapLuatThue = System.Convert.ToBoolean(sheet.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value);// Khai theo phap luat thuế
                // ngayPD holds the text of cell F_42 and maDPPhuong the text of cell I_186. Which
                // one is used is decided at the LockUnlockTheoLoaiNopThue call below.
                string ngayPD = sheet.Cells[maSoThue_53[1], maSoThue_53[0]].Text;
                string maDPPhuong = sheet.Cells[ngaHDong_93_2[1], ngaHDong_93_2[0]].Text;

                // The else branch locks F_40 on every run for other period types, so an earlier
                // unlock does not carry over.
                if (PeriodInfo.KieuKy == "D_D")
                {
                    // Trường hợp khai theo đợt, cho sửa BVT (trường hợp đã nhập liệu)
                    sheet.Cells[TenDVCTIch_0[1], TenDVCTIch_0[0]].Locked = false;
                }
                else
                    sheet.Cells[TenDVCTIch_0[1], TenDVCTIch_0[0]].Locked = true;

                // For monthly and quarterly periods both option cells get fixed values and are
                // locked, so the user cannot switch the option on those periods.
                if (PeriodInfo.KieuKy == "Q" || PeriodInfo.KieuKy == "M")
                {
                    //Nếu Là kiểu kỳ tháng, quý sẽ mặc định chọn theo pháp luật dân thuế và HSổ ko cho sửa chỉ đc nhập phục lục nếu có
                    sheet.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value = false;
                    sheet.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value = true;
                    sheet.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Locked = true;
                    sheet.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Locked = true;
                    khaiTheoPhapLuatSu = false;
                }

                // Runs after the forced option values have been written, so those are the values
                // on the sheet when it runs.
                CheckChonLoaiNopThue(winFpSpread, ToKhaiInfo, PeriodInfo);
                // The last argument is true when the chosen cell is blank. Under the civil-law
                // option that cell is F_42 (ngayPD); otherwise it is I_186 (maDPPhuong).
                if (khaiTheoPhapLuatSu)// Theo pháp luật dân sự
                    LockUnlockTheoLoaiNopThue(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, string.IsNullOrEmpty(ngayPD) ? true : false);
                else
                    LockUnlockTheoLoaiNopThue(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, string.IsNullOrEmpty(maDPPhuong) ? true : false);

                // Cot kiem tra co nhap Phu luc 2 hay ko. neu co ko cho sửa
                sheet.Cells[cellCoPhuLuc_01_3[1], cellCoPhuLuc_01_3[0]].Value = _ToKhaiInfo.SheetInfos[3] == null ? 0 : 1;
                // Together with the line above, this stores 1 or 0 on sheet 0 for whether sheets 3
                // and 4 have data. AutoBindData_3 and AutoBindData_4 rewrite the same cells.
                sheet.Cells[cellCoPhuLuc_01_4[1], cellCoPhuLuc_01_4[0]].Value = _ToKhaiInfo.SheetInfos[4] == null ? 0 : 1;

            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed. Steps after the failing line, such as the
                // presence flags, are not run.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Locks rows on sheet 1 and checks them, using the columns of that sheet's layout.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[1];

                // A null entry means sheet 1 has no data, so nothing is locked or checked.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];

                if (sheetInfo == null)
                    return;

                int colB = HTKKFile.ColumnLettersToIndex("B");
                int colD = HTKKFile.ColumnLettersToIndex("D");
                int colE = HTKKFile.ColumnLettersToIndex("E");
                int colF = HTKKFile.ColumnLettersToIndex("F");
                int colG = HTKKFile.ColumnLettersToIndex("G");
                int colJ = HTKKFile.ColumnLettersToIndex("J");
                int colK = HTKKFile.ColumnLettersToIndex("K");
                int colL = HTKKFile.ColumnLettersToIndex("L");
                int colM = HTKKFile.ColumnLettersToIndex("M");
                int colN = HTKKFile.ColumnLettersToIndex("N");
                int colO = HTKKFile.ColumnLettersToIndex("O");
                int colP = HTKKFile.ColumnLettersToIndex("P");
                int colS = HTKKFile.ColumnLettersToIndex("S");
                int colT = HTKKFile.ColumnLettersToIndex("T");
                int colU = HTKKFile.ColumnLettersToIndex("U");
                int colV = HTKKFile.ColumnLettersToIndex("V");
                int colW = HTKKFile.ColumnLettersToIndex("W");
                int colAA = HTKKFile.ColumnLettersToIndex("AA");
                int colAB = HTKKFile.ColumnLettersToIndex("AB");
                int colAC = HTKKFile.ColumnLettersToIndex("AC");
                int colAD = HTKKFile.ColumnLettersToIndex("AD");
                int colAE = HTKKFile.ColumnLettersToIndex("AE");
                int colAI = HTKKFile.ColumnLettersToIndex("AI");
                int colAJ = HTKKFile.ColumnLettersToIndex("AJ");
                int colAK = HTKKFile.ColumnLettersToIndex("AK");
                int colAL = HTKKFile.ColumnLettersToIndex("AL");
                int colAM = HTKKFile.ColumnLettersToIndex("AM");
                int colAQ = HTKKFile.ColumnLettersToIndex("AQ");
                int colAR = HTKKFile.ColumnLettersToIndex("AR");
                int colAS = HTKKFile.ColumnLettersToIndex("AS");
                int colAU = HTKKFile.ColumnLettersToIndex("AU");
                int colAT = HTKKFile.ColumnLettersToIndex("AT");
                int colAV = HTKKFile.ColumnLettersToIndex("AV");
                int colAF = HTKKFile.ColumnLettersToIndex("AF");
                int colAH = HTKKFile.ColumnLettersToIndex("AH");
                int colAG = HTKKFile.ColumnLettersToIndex("AG");
                int colBB = HTKKFile.ColumnLettersToIndex("BB");

                foreach (HTKKCMCTableInfo table in sheetInfo.Tables)
                {
                    HTKKCMCDataLocation loc = table.Location;
                    int startRow = loc.DataLocationTemplateRowStart;
                    var listRows = table.RowsValues;
                }

                // Each listCot group is passed to LockUnLockDongHopDongHoacKy as one argument.
                // Column AI is in both listCot1 and listCot5, and AJ is in both listCot3 and
                // listCot9.
                List<int> listCot1 = new List<int>();
                listCot1.Add(colG);
                listCot1.Add(colJ);
                listCot1.Add(colK);
                listCot1.Add(colL);
                listCot1.Add(colM);
                listCot1.Add(colN);
                listCot1.Add(colO);
                listCot1.Add(colS);
                listCot1.Add(colT);
                listCot1.Add(colV);
                listCot1.Add(colAI);

                List<int> listCot2 = new List<int>();
                listCot2.Add(colW);
                listCot2.Add(colAU);
                listCot2.Add(colAV);

                List<int> listCot3 = new List<int>();
                listCot3.Add(colAJ);

                List<int> listCot5 = new List<int>();
                listCot5.Add(colAI);
                listCot5.Add(colAM);
                listCot5.Add(colAQ);

                List<int> listCot4 = new List<int>();
                listCot4.Add(colAD);

                List<int> listCot6 = new List<int>();
                listCot6.Add(colAA);

                List<int> listCot7 = new List<int>();
                listCot7.Add(colAB);
                listCot7.Add(colAC);
                listCot7.Add(colAE);

                List<int> listCot8 = new List<int>();
                listCot8.Add(colF);

                List<int> listCot9 = new List<int>();
                listCot9.Add(colAJ);

                // The dictionary maps string keys to lists of ints. It is built from this sheet,
                // its sheet info and column B, then handed to the lock helper.
                Dictionary<string, List<int>> dicCacHangCungHDong = LayCacHangCungHopDong(sheet, sheetInfo, colB);
                // The role of each list depends on its place in this call, not on its number.
                // AutoBindData_2 passes its own numbering in the same places, for example listCot9
                // where this passes listCot6.
                LockUnLockDongHopDongHoacKy(sheet, sheetInfo, colB, colE, colD, colAF, listCot1, listCot2, listCot6, listCot7, listCot3,
                                            listCot8, listCot5, colAB, colAC, listCot9, colAL, colAM, listCot4, dicCacHangCungHDong);
                // Chèn lỗi khi trùng mã số HĐồng điện tử
                string Msohdcc = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                // Msohdcc comes from the last sheet, found by Sheets.Count - 1, at Cells row 51 of
                // column E. Adding or removing a sheet changes which sheet it is read from.
                Check2HopDongKhongDuocLienTiep(sheet, sheetInfo, colB, colE, colF, Msohdcc, true);
            }
            catch (Exception ex)
            {
                // A failure in either helper is logged here, and the rest of sheet 1's processing
                // is skipped.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same flow as AutoBindData_1, applied to sheet 2 with that sheet's column letters.
        /// </summary>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[2];

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];

                if (sheetInfo == null)
                    return;

                int colB = HTKKFile.ColumnLettersToIndex("B");
                int colD = HTKKFile.ColumnLettersToIndex("D");
                int colE = HTKKFile.ColumnLettersToIndex("E");
                int colF = HTKKFile.ColumnLettersToIndex("F");
                int colG = HTKKFile.ColumnLettersToIndex("G");
                int colJ = HTKKFile.ColumnLettersToIndex("J");
                int colL = HTKKFile.ColumnLettersToIndex("L");
                int colO = HTKKFile.ColumnLettersToIndex("O");
                int colP = HTKKFile.ColumnLettersToIndex("P");
                int colQ = HTKKFile.ColumnLettersToIndex("Q");
                int colR = HTKKFile.ColumnLettersToIndex("R");
                int colS = HTKKFile.ColumnLettersToIndex("S");
                int colU = HTKKFile.ColumnLettersToIndex("U");
                int colT = HTKKFile.ColumnLettersToIndex("T");
                int colV = HTKKFile.ColumnLettersToIndex("V");
                int colW = HTKKFile.ColumnLettersToIndex("W");
                int colY = HTKKFile.ColumnLettersToIndex("Y");
                int colX = HTKKFile.ColumnLettersToIndex("X");
                int colZ = HTKKFile.ColumnLettersToIndex("Z");
                int colAA = HTKKFile.ColumnLettersToIndex("AA");
                int colAB = HTKKFile.ColumnLettersToIndex("AB");
                int colAC = HTKKFile.ColumnLettersToIndex("AC");
                int colAD = HTKKFile.ColumnLettersToIndex("AD");
                int colAE = HTKKFile.ColumnLettersToIndex("AE");
                int colAL = HTKKFile.ColumnLettersToIndex("AL");
                int colAM = HTKKFile.ColumnLettersToIndex("AM");
                int colAN = HTKKFile.ColumnLettersToIndex("AN");
                int colAO = HTKKFile.ColumnLettersToIndex("AO");
                int colAP = HTKKFile.ColumnLettersToIndex("AP");
                int colAQ = HTKKFile.ColumnLettersToIndex("AQ");
                int colAR = HTKKFile.ColumnLettersToIndex("AR");
                int colAS = HTKKFile.ColumnLettersToIndex("AS");
                int colAU = HTKKFile.ColumnLettersToIndex("AU");
                int colAT = HTKKFile.ColumnLettersToIndex("AT");
                int colAV = HTKKFile.ColumnLettersToIndex("AV");
                int colAI = HTKKFile.ColumnLettersToIndex("AI");
                int colAK = HTKKFile.ColumnLettersToIndex("AK");
                int colAJ = HTKKFile.ColumnLettersToIndex("AJ");

                foreach (HTKKCMCTableInfo table in sheetInfo.Tables)
                {
                    HTKKCMCDataLocation loc = table.Location;
                    int startRow = loc.DataLocationTemplateRowStart;
                    var listRows = table.RowsValues;
                }

                // The groups differ from sheet 1's. Here AL is in both listCot1 and listCot4, and
                // AM is in both listCot3 and listCot10.
                List<int> listCot1 = new List<int>();
                listCot1.Add(colG);
                listCot1.Add(colJ);
                listCot1.Add(colL);
                listCot1.Add(colO);
                listCot1.Add(colP);
                listCot1.Add(colQ);
                listCot1.Add(colR);
                listCot1.Add(colS);
                listCot1.Add(colU);
                listCot1.Add(colV);
                listCot1.Add(colW);
                listCot1.Add(colY);
                listCot1.Add(colAL);

                List<int> listCot2 = new List<int>();
                listCot2.Add(colZ);
                listCot2.Add(colAU);
                listCot2.Add(colAV);

                List<int> listCot3 = new List<int>();
                listCot3.Add(colAM);

                List<int> listCot4 = new List<int>();
                listCot4.Add(colAL);
                listCot4.Add(colAP);
                listCot4.Add(colAQ);

                List<int> listCot5 = new List<int>();
                listCot5.Add(colAD);

                List<int> listCot7 = new List<int>();
                listCot7.Add(colAB);
                listCot7.Add(colAC);
                listCot7.Add(colAE);

                List<int> listCot8 = new List<int>();
                listCot8.Add(colF);

                List<int> listCot9 = new List<int>();
                listCot9.Add(colAA);

                List<int> listCot10 = new List<int>();
                listCot10.Add(colAM);

                Dictionary<string, List<int>> dicCacHangCungHDong = LayCacHangCungHopDong(sheet, sheetInfo, colB);
                // Compared with the sheet 1 call, listCot9 (AA) takes listCot6's place and
                // listCot4 (AL, AP, AQ) takes listCot5's. listCot5 (AD) is passed last, before the
                // dictionary, and the single columns differ: AI, AO and AP instead of AF, AL and
                // AM.
                LockUnLockDongHopDongHoacKy(sheet, sheetInfo, colB, colE, colD, colAI, listCot1, listCot2, listCot9, listCot7, listCot3,
                                            listCot8, listCot4, colAB, colAC, listCot10, colAO, colAP, listCot5, dicCacHangCungHDong);

                // Chèn lỗi khi trùng mã số HĐồng điện tử
                string Msohdcc = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                // The same last-sheet cell as for sheet 1 is read again, so both sheets are
                // checked against one value.
                Check2HopDongKhongDuocLienTiep(sheet, sheetInfo, colB, colE, colF, Msohdcc, true);
            }
            catch (Exception ex)
            {
                // Logged and swallowed like the other sheet binders.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Phục lục 01
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // Reads _ToKhaiInfo as stored by AutoBindData_0 and ignores the ToKhaiInfo parameter.
            // The flag therefore follows the object stored there.
            try
            {
                // Cot kiem tra co nhap Phu luc 2 hay ko. neu co ko cho sửa
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc_01_3[1], cellCoPhuLuc_01_3[0]].Value = _ToKhaiInfo.SheetInfos[3] == null ? 0 : 1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Phục lục 02
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void AutoBindData_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // Refreshes the sheet 4 presence flag from the stored _ToKhaiInfo, then writes the
            // appendix title into cell B_2 of sheet 4.
            try
            {
                // Cot kiem tra co nhap Phu luc 2 hay ko. neu co ko cho sửa
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc_01_4[1], cellCoPhuLuc_01_4[0]].Value = _ToKhaiInfo.SheetInfos[4] == null ? 0 : 1;

                // Although the flag above is written on sheet 0, this id is applied to sheet 4
                // when the title is written.
                int[] tenPhuLuc = GeneralFunctions.ArrayCellId("B_2");

                // If no branch below matches, phanChu keeps this initial value, and that value is
                // still written to the title cell, replacing any earlier title.
                string phanChu = "";
                if (PeriodInfo.KieuKy == "D_D")
                {
                    // firstDate and lastDate bound the window that gets a reduction title, and
                    // time24 splits it. Ranges before time24 get the 101 title, ranges from time24
                    // on get the 110 title, and ranges crossing it get the combined title.
                    DateTime firstDate = new DateTime(2023, 7, 1);
                    DateTime sencod = new DateTime(2023, 12, 31);
                    DateTime lastDate = new DateTime(2024, 6, 30);
                    DateTime time24 = new DateTime(2024, 1, 1);

                    // These DateTime.Now defaults never decide a title, because the test below
                    // also requires both strings to be longer than 8 characters.
                    DateTime dDDateTu = DateTime.Now;
                    DateTime dDDateDen = DateTime.Now;
                    if (!string.IsNullOrEmpty(PeriodInfo.TuNgay) && PeriodInfo.TuNgay.Length > 8)
                    {
                        // ParseExact needs the day/month/year layout exactly. Any other text
                        // longer than 8 characters throws FormatException, which the catch logs,
                        // and then the title cell is not written at all.
                        dDDateTu = DateTime.ParseExact(PeriodInfo.TuNgay, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                    }
                    if (!string.IsNullOrEmpty(PeriodInfo.DenNgay) && PeriodInfo.DenNgay.Length > 8)
                    {
                        dDDateDen = DateTime.ParseExact(PeriodInfo.DenNgay, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                    }
                    // The three alternatives are: the start lies in [firstDate, lastDate], the end
                    // lies in it, or the range covers all of it. For a start that is not after the
                    // end, these cover every overlap with the window.
                    if (((DateTime.Compare(dDDateTu, lastDate) <= 0 && DateTime.Compare(firstDate, dDDateTu) <= 0) || (DateTime.Compare(dDDateDen, lastDate) <= 0 && DateTime.Compare(firstDate, dDDateDen) <= 0) || (DateTime.Compare(dDDateTu, firstDate) <= 0 && DateTime.Compare(lastDate, dDDateDen) <= 0)) && PeriodInfo.TuNgay.Length > 8 && PeriodInfo.DenNgay.Length > 8)
                    {
                        // The end falls in the part from time24 to lastDate. The start then
                        // decides between the 110 title and the combined one.
                        if (DateTime.Compare(dDDateDen, lastDate) <= 0 && DateTime.Compare(time24, dDDateDen) <= 0)
                        {
                            // With both ends from time24 on, only the 110 title applies. A start
                            // before time24 gives the combined title.
                            if (DateTime.Compare(dDDateTu, lastDate) <= 0 && DateTime.Compare(time24, dDDateTu) <= 0)
                            {
                                phanChu = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                            }
                            else
                            {
                                phanChu = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15  VÀ NGHỊ QUYẾT SỐ 110/2023/QH15";
                            }
                        }
                        else
                        {
                            // The end lies outside [time24, lastDate]. A range that starts before
                            // time24 and ends after lastDate spans both parts, so it gets the
                            // combined title.
                            if (DateTime.Compare(dDDateTu, time24) < 0 && DateTime.Compare(lastDate, dDDateDen) < 0)
                            {
                                phanChu = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15  VÀ NGHỊ QUYẾT SỐ 110/2023/QH15";
                            }
                            else if (DateTime.Compare(dDDateTu, time24) >= 0)
                            {
                                // The start is from time24 on and the end after lastDate, so only
                                // the 110 part is touched. The remaining case, start and end both
                                // before time24, falls to the 101 title.
                                phanChu = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                            }
                            else
                                phanChu = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                        }
                    }
                }


                // Monthly periods compare Nam as an exact string and Thang as a number. For
                // example Thang "9" in the earlier year gives 9, inside 7 to 12, so the 101 title
                // is used. Any other month or year leaves phanChu unchanged.
                if (PeriodInfo.KieuKy == "M")
                {
                    if (PeriodInfo.Nam.Equals("2023") && (ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) >= 7 && ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) <= 12))
                    {
                        phanChu = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                    }
                    else if (PeriodInfo.Nam.Equals("2024") && (ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) >= 1 && ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) <= 6))
                    {
                        phanChu = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    // Quy is compared as an exact string, so only "3" or "4" in the earlier year
                    // and "1" or "2" in the later year pick a title.
                    if (PeriodInfo.Nam.Equals("2023") && (PeriodInfo.Quy == "3" || PeriodInfo.Quy == "4"))
                    {
                        phanChu = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                    }
                    else if (PeriodInfo.Nam.Equals("2024") && (PeriodInfo.Quy == "1" || PeriodInfo.Quy == "2"))
                    {
                        phanChu = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                    }
                }
                // This write happens for every period type, including ones no branch above
                // handled.
                winFpSpread.Sheets[4].Cells[tenPhuLuc[1], tenPhuLuc[0]].Text = phanChu;
            }
            catch (Exception ex)
            {
                // Errors from date parsing or cell access end up here. The flag written at the
                // start of the method has already been stored by then.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
