/*
 * Checks the data rows on the second sheet of a spreadsheet form and marks bad cells pink with
 * messages taken from the last sheet. It first clears old marks on every table cell, then groups
 * the rows by contract and checks each row's required fields and value pairs. Date order,
 * consecutive periods and duplicate-code checks go to helper methods of the same class, as do
 * sheet-wide checks on contract selection. The worst level found sets the second tab pink, yellow
 * or white; any exception is logged and the method returns.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;

namespace TAX.HTKK.Business
{
    public partial class Appendix01Handler
    {
        /// <summary>
        /// Numeric levels compared with AdditionalDataLogic. This method only ever assigns ERROR,
        /// so a WARNING (yellow tab) can only come from the starting value passed in levelWarning.
        /// </summary>
        private enum LogicLevel { WARNING = 1, ERROR = 2 }

        /// <summary>
        /// Runs every check on sheet index 1, using the table layout in ToKhaiInfo.SheetInfos[1].
        /// TTinChung goes only to the duplicate-code check, PeriodInfo only to the single-contract
        /// rule, and levelWarning[0] gives the starting level.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int AdditionalDataLogic = 0;
            // If key 0 is absent, TryGetValue sets the out value to 0, so the tab ends white
            // unless some check fails.
            levelWarning.TryGetValue(0, out AdditionalDataLogic);
            // Sheet index 1 and SheetInfos[1] must refer to the same sheet. A null sheet info
            // returns before any mark is cleared or any tab is recolored.
            SheetView sheetMain = winFpSpread.Sheets[1];
            HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];            
            if (sheetInfo == null) return;
          
            // Every use below subtracts 1 from these values before indexing Cells. They are
            // treated as 1-based column numbers and turned into 0-based cell indexes at each
            // access.
            int colND = HTKKFile.ColumnLettersToIndex("D");
            int colB = HTKKFile.ColumnLettersToIndex("B");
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

            string strMaHopDong = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";
            try
            {
                // Message texts are read by fixed 0-based row index from column E of the last
                // sheet. A row that is missing or blank there gives an empty message, and the cell
                // is still marked pink.
                string messError36 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string messError37 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string messError38 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[38, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string messError39 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[39, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string messError40 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string messError17 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string messError41 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[41, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string messError42 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[42, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string messError43 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[43, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string messError44 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[44, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string messError19 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[19, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string messError20 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string messError29 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string messError45 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[45, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string messError46 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[46, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string messError22 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[22, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string messError47 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string messError49 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string messError52 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[52, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string messError53 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[53, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();


                // Only the first table of the sheet is checked.
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];

                // Treated as a 1-based row number. Row startRow + index - 1 is the 0-based row of
                // data row index.
                int startRow = tableInfo.Location.DataLocationTemplateRowStart;

                // Groups rows by the value in column B. Each list holds 1-based row numbers, and
                // its first element is used below as the group's start row.
                Dictionary<string, List<int>> DSHD = LayCacHangCungHopDong(sheetMain, sheetInfo, colB);

                // Old marks must be removed before checking, or cells fixed since the last run
                // would stay pink. Locked cells lose only the background mark; unlocked cells go
                // through the full RemoveValidate.
                for (int index = 0; index < tableInfo.RowsValues.Count; index++)
                {
                    foreach (HTKKCMCTableCellInfo itemCell in tableInfo.RowsInfo.Cells)
                    {
                        if (sheetMain.Cells[startRow + index - 1, itemCell.CellTemplate.ColIndex - 1].Locked)
                            HTKKFile.RemoveValidateBackGround(sheetMain, startRow + index - 1, itemCell.CellTemplate.ColIndex - 1);
                        else
                            HTKKFile.RemoveValidate(sheetMain, startRow + index - 1, itemCell.CellTemplate.ColIndex - 1);
                    }
                }

                // Column F of the first data row is always required, whatever its AF value.
                string maTCSo = sheetMain.Cells[startRow - 1, colF - 1].Text.Trim();


                if (string.IsNullOrEmpty(maTCSo))
                {
                    HTKKFile.SetNodeBackGroundPink(sheetMain, startRow - 1, colF - 1, messError36);
                    AdditionalDataLogic = (int)LogicLevel.ERROR;
                }

                foreach (KeyValuePair<string, List<int>> item in DSHD)
                {
                    // An empty row list would throw here; the exception is caught and logged, and
                    // the tab color stays as it was.
                    int startRowContract = item.Value[0];

                    foreach (int contractRow in item.Value)
                    {
                        string stt = sheetMain.Cells[contractRow - 1, colAF - 1].Text.Trim();
                        string maHDong = sheetMain.Cells[contractRow - 1, colE - 1].Text.Trim();

                        string maTCHDong = sheetMain.Cells[contractRow - 1, colF - 1].Text.Trim();
                        // A row whose AF text is exactly "1" is not required to have column F
                        // here. Every other row must have it.
                        if (stt != "1" && string.IsNullOrEmpty(maTCHDong))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetMain, contractRow - 1, colF - 1, messError36);
                            AdditionalDataLogic = (int)LogicLevel.ERROR;
                        }

                        string ngayKy = sheetMain.Cells[contractRow - 1, colG - 1].Text.Trim();
                        // The checks on G, J, K/L, M, N, O, T, V, W, AU and AV apply only to rows
                        // whose E code equals MA_HOP_DONG. Rows with another code skip them.
                        if (maHDong == MA_HOP_DONG && string.IsNullOrEmpty(ngayKy))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetMain, contractRow - 1, colG - 1, messError43);
                            AdditionalDataLogic = (int)LogicLevel.ERROR;
                        }

                        string mst = sheetMain.Cells[contractRow - 1, colJ - 1].Text.Trim();

                        // A blank tax code is allowed here; only a non-blank code must pass
                        // ValidateBase.CheckMaSoThue.
                        if (maHDong == MA_HOP_DONG && !string.IsNullOrWhiteSpace(mst) && !ValidateBase.CheckMaSoThue(mst))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetMain, contractRow - 1, colJ - 1, messError17);
                            AdditionalDataLogic = (int)LogicLevel.ERROR;
                        }

                        // Convert.ToBoolean gives false for a null cell Value, so an unticked or
                        // empty cell counts as false.
                        bool hang = Convert.ToBoolean(sheetMain.Cells[contractRow - 1, colK - 1].Value);
                        bool vnd = Convert.ToBoolean(sheetMain.Cells[contractRow - 1, colL - 1].Value);

                        // Exactly one of K and L must be true. Neither marks both cells with
                        // messError44; both true (hang != false is just hang) marks both with
                        // messError29.
                        if (maHDong == MA_HOP_DONG && !hang && !vnd)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetMain, contractRow - 1, colK - 1, messError44);
                            HTKKFile.SetNodeBackGroundPink(sheetMain, contractRow - 1, colL - 1, messError44);
                            AdditionalDataLogic = (int)LogicLevel.ERROR;
                        }
                        else if (maHDong == MA_HOP_DONG && hang != false && vnd)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetMain, contractRow - 1, colK - 1, messError29);
                            HTKKFile.SetNodeBackGroundPink(sheetMain, contractRow - 1, colL - 1, messError29);
                            AdditionalDataLogic = (int)LogicLevel.ERROR;
                        }

                        string vndTruocThue = sheetMain.Cells[contractRow - 1, colM - 1].Text.Trim();

                        if (maHDong == MA_HOP_DONG && string.IsNullOrEmpty(vndTruocThue))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetMain, contractRow - 1, colM - 1, messError36);
                            AdditionalDataLogic = (int)LogicLevel.ERROR;
                        }

                        string vndThue = sheetMain.Cells[contractRow - 1, colN - 1].Text.Trim();

                        if (maHDong == MA_HOP_DONG && string.IsNullOrEmpty(vndThue))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetMain, contractRow - 1, colN - 1, messError43);
                            AdditionalDataLogic = (int)LogicLevel.ERROR;
                        }

                        string vndSanPham = sheetMain.Cells[contractRow - 1, colO - 1].Text.Trim();

                        // O, T, V and W are required only when K is true. With only L ticked,
                        // these product columns are not checked.
                        if (maHDong == MA_HOP_DONG && hang != false && string.IsNullOrEmpty(vndSanPham))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetMain, contractRow - 1, colO - 1, messError42);
                            AdditionalDataLogic = (int)LogicLevel.ERROR;                           
                        }

                        string donGiaTruocThueHang = sheetMain.Cells[contractRow - 1, colT - 1].Text.Trim();
                        if (maHDong == MA_HOP_DONG && hang != false && string.IsNullOrEmpty(donGiaTruocThueHang))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetMain, contractRow - 1, colT - 1, messError41);
                            AdditionalDataLogic = (int)LogicLevel.ERROR;
                        }

                        string thueSuatThueHang = sheetMain.Cells[contractRow - 1, colV - 1].Text.Trim();
                        if (maHDong == MA_HOP_DONG && hang != false && string.IsNullOrEmpty(thueSuatThueHang))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetMain, contractRow - 1, colV - 1, messError41);
                            AdditionalDataLogic = (int)LogicLevel.ERROR;
                        }

                        double tienThueHang = Convert.ToDouble(sheetMain.Cells[contractRow - 1, colW - 1].Value);

                        if (maHDong == MA_HOP_DONG && hang != false && tienThueHang == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetMain, contractRow - 1, colW - 1, messError42);
                            AdditionalDataLogic = (int)LogicLevel.ERROR;
                        }

                        // AA is parsed from its text. Text that is blank or not an integer counts
                        // as zero.
                        int soLanCheDoGoc;
                        int.TryParse(sheetMain.Cells[contractRow - 1, colAA - 1].Text.Trim(), out soLanCheDoGoc);
                        double soLanCheDo = soLanCheDoGoc;

                        // AB and AC are required on every row, whatever its E code.
                        string ngayBatDauGiam = sheetMain.Cells[contractRow - 1, colAB - 1].Text.Trim();
                        if (string.IsNullOrEmpty(ngayBatDauGiam))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetMain, contractRow - 1, colAB - 1, messError36);
                            AdditionalDataLogic = (int)LogicLevel.ERROR;
                        }

                        string denNgayGiam = sheetMain.Cells[contractRow - 1, colAC - 1].Text.Trim();

                        if (string.IsNullOrEmpty(denNgayGiam))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetMain, contractRow - 1, colAC - 1, messError36);
                            AdditionalDataLogic = (int)LogicLevel.ERROR;
                        }

                        // Gets the group's start row and the current row, so each row is judged
                        // against its contract group. Only a false return raises the level here.
                        if (!CheckDenNgayNhoHonTuNgay(sheetMain, startRowContract, contractRow, colAB, colAC, messError49, messError52, messError53, false, colAF))
                        {
                            AdditionalDataLogic = (int)LogicLevel.ERROR;
                        }
                        
                        // Gets the period columns AB, AC and AD along with E and B. Its false
                        // result sets ERROR in the same way.
                        bool checkCungHDCacKyPhaiLienTiep = CheckCungHDCacKyPhaiLienTiep(sheetMain, sheetInfo, contractRow, colE, colB, colAB, colAC, colAF, colAD, messError20, messError19);

                        if(!checkCungHDCacKyPhaiLienTiep)
                        {
                            AdditionalDataLogic = (int)LogicLevel.ERROR;
                        }

                        // Example: a MA_HOP_DONG row with AA text "2" and an empty AE gives
                        // soLanCheDo 2 and chiPhiDaThanhToan 0, so AE is marked with messError46.
                        // With AA blank the same row passes. A row with any other code fails
                        // whenever AE is 0, using messError45.
                        double chiPhiDaThanhToan = Convert.ToDouble(sheetMain.Cells[contractRow - 1, colAE - 1].Value);

                        if (maHDong == MA_HOP_DONG && soLanCheDo > 0 && chiPhiDaThanhToan == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetMain, contractRow - 1, colAE - 1, messError46);
                            AdditionalDataLogic = (int)LogicLevel.ERROR;
                        }
                        else if (maHDong != MA_HOP_DONG && chiPhiDaThanhToan == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetMain, contractRow - 1, colAE - 1, messError45);
                            AdditionalDataLogic = (int)LogicLevel.ERROR;
                        }


                        string tChuCDoan = sheetMain.Cells[contractRow - 1, colAU - 1].Text.Trim();
                        if (maHDong == MA_HOP_DONG && string.IsNullOrEmpty(tChuCDoan))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetMain, contractRow - 1, colAU - 1, messError36);
                            AdditionalDataLogic = (int)LogicLevel.ERROR;
                        }

                        // AV must be filled for MA_HOP_DONG rows, and only a filled AV goes to the
                        // duplicate-code check below.
                        string MSTOld = sheetMain.Cells[contractRow - 1, colAT - 1].Text.Trim();
                        string MST = sheetMain.Cells[contractRow - 1, colAV - 1].Text.Trim();

                        if (maHDong == MA_HOP_DONG && string.IsNullOrEmpty(MST))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetMain, contractRow - 1, colAV - 1, messError36);
                            AdditionalDataLogic = (int)LogicLevel.ERROR;
                        }

                        if (maHDong == MA_HOP_DONG && !string.IsNullOrEmpty(MST))
                        {
                            // Gets the common info and column AV for this row. A false result
                            // raises the level.
                            if(!CheckSaiCauTrungMaHD(sheetMain, TTinChung, colAV, contractRow))
                            {
                                AdditionalDataLogic = (int)LogicLevel.ERROR;
                            }
                        }
                    }

                    // Runs once per contract group, after that group's rows. With period type
                    // "D_D" and, for example, 3 groups, column F of each group's first row gets
                    // messError47, 3 marks in all.
                    if (PeriodInfo.KieuKy == "D_D" && DSHD.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetMain, startRowContract - 1, colF - 1, messError47);
                        AdditionalDataLogic = (int)LogicLevel.ERROR;
                    }
                }

                // The sheet-wide checks run after all groups are done. They get columns B, E and F
                // and each returns false on failure.
                if (!CheckChonHopDongTrungKy(sheetMain, sheetInfo, colB, colE, colF, messError39, false))
                {
                    AdditionalDataLogic = (int)LogicLevel.ERROR;
                }

                if (!CheckChonHopDongDauTien(sheetMain, sheetInfo, colB, colE, colF, messError40, false))
                {
                    AdditionalDataLogic = (int)LogicLevel.ERROR;
                }

                // Read from the same message column, row 51, but passed to the next check as data
                // rather than used to mark a cell.
                string soLanGiamThueLuyKe = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                if(!Check2HopDongKhongDuocLienTiep(sheetMain, sheetInfo, colB, colE, colF, soLanGiamThueLuyKe, false))
                {
                    AdditionalDataLogic = (int)LogicLevel.ERROR;
                }

                // Once ERROR is set it is never lowered, so one failing check anywhere makes the
                // tab pink. TabStrip[1] is the tab of the sheet checked here.
                if (AdditionalDataLogic == (int)LogicLevel.ERROR)
                    sheetMain.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (AdditionalDataLogic == (int)LogicLevel.WARNING)
                    sheetMain.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                {
                    sheetMain.FpSpread.TabStrip[1].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under this method's name and not rethrown. Marks set before
                // the failure stay, and the tab color is not updated.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
