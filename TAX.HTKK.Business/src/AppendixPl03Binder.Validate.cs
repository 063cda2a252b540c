/*
 * Checks one appendix sheet of a spreadsheet-based declaration and marks each failing cell pink
 * with a message. The method starts from the warning level stored for this sheet's index in
 * levelWarning. For each table on the sheet, it first clears old marks on header name cells and
 * then re-checks the header name/code pairs. Next it does the same for every data row. Any failure
 * raises the local level to 2, and the final level colors the sheet tab. A key list shared across
 * tables flags repeated authority/sub-code pairs, and exceptions are only logged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Drawing;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Xml.Linq;
using System.Linq;

namespace TAX.HTKK.Business
{
    public partial class AppendixPl03Binder
    {
        /// <summary>
        /// PL03-3b/TNDN
        /// </summary>
        private void checkPL3_3B(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // An exception anywhere in this block stops the remaining checks and skips the tab
            // coloring. For example, Find returns null when a header path is absent, and the later
            // CellTemplate access then throws. Marks already painted before the exception stay on
            // the sheet.
            try
            {
                int lvlWarning = 0;
                // A missing key leaves lvlWarning at 0. The code only reads the dictionary and
                // never writes back to it. The checks below can only raise the level to 2, so a
                // stored 1 or 2 carries through to the tab color when nothing fails.
                levelWarning.TryGetValue(idxPL03_3b, out lvlWarning);
                // Returning here happens before the tab color is touched, so the tab keeps
                // whatever color it had.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_3b];
                if (sheetInfo == null) return;

                SheetView sheet = winFpSpread.Sheets[idxPL03_3b];

                // Every value returned by ColumnLettersToIndex, and every template
                // RowIndex/ColIndex, has 1 subtracted before it addresses a cell, so those values
                // are treated as one-based. Here the blank-field message text is read from row
                // index 25, column E, of the workbook's last sheet.
                string thongBaoKhongDuocBoTrong = sheet.FpSpread.Sheets[sheet.FpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string thongBaoKhongDuocBoTrong2 = sheet.FpSpread.Sheets[sheet.FpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // These messages are looked up by id through GetMessage instead of from fixed
                // cells on the last sheet.
                string maSoThueKhongDung = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_205"));
                string thongBaoKhongDuocBoTrong3 = sheet.FpSpread.Sheets[sheet.FpSpread.Sheets.Count - 1].Cells[64, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string saiDinhDangMaSoThue = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_30"));
                string chiSoMaBiSai = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_65"));
                string chiSoMaKhacMaCoQuanChiTra = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_66"));
                string saiMST = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_74"));
                string canhbaomst = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_75"));
                string mahuyen = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_76"));
                string canhbaoCQTKhac = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_214"));
                string mabatbuocnhap = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_215"));


                // Each index is one-based and is reduced by 1 wherever it addresses a cell in the
                // row loop.
                int TenNhaTaiTroCol = HTKKFile.ColumnLettersToIndex("D");
                int MST_NhaTaiTroCol = HTKKFile.ColumnLettersToIndex("F");
                int MaTinh_NhaTaiTroCol = HTKKFile.ColumnLettersToIndex("I");
                int TenCoQuanChiTraCol = HTKKFile.ColumnLettersToIndex("K");
                int MaCoQuanChiTraCol = HTKKFile.ColumnLettersToIndex("L");

                int TenCoQuanThue = HTKKFile.ColumnLettersToIndex("Q");
                int MaCoQuanThue = HTKKFile.ColumnLettersToIndex("R");
                int SoTaiKhoan_NhaTaiTroCol = HTKKFile.ColumnLettersToIndex("V");
                int NgayCap_NhaTaiTroCol = HTKKFile.ColumnLettersToIndex("X");
                int DoiTuongApDungUuDaiCol = HTKKFile.ColumnLettersToIndex("BA");

                // These two share columns V and X with the account-number and date columns above.
                // Unlike the others, they are passed without subtracting 1, together with the
                // one-based row rowStart + j + 1, to CheckKhongDuocLonHonNamHienTai.
                int soTienCol = HTKKFile.ColumnLettersToIndex("V");
                int laiVayCol = HTKKFile.ColumnLettersToIndex("X");

                if (sheetInfo != null)
                {
                    // The list lives outside the table loop so keys from every table on the sheet
                    // are compared with each other.
                    List<string> uniqueKeys = new List<string>();
                    for (int m = 0; m < sheetInfo.Tables.Count; m++)
                    {
                        HTKKCMCTableInfo table = sheetInfo.Tables[m];

                        // Converts the template's one-based data start row to zero-based. Data
                        // rows follow it contiguously, one per RowsValues entry.
                        int rowStart = table.Location.DataLocationTemplateRowStart - 1;

                        string[] cellIds = new string[table.RowsInfo.Cells.Count];

                        // Each header pair is a name cell and a code cell found by Path among the
                        // table's static header cells.
                        HTKKCMCCellInfo tenUuDai = table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ten"));
                        HTKKCMCCellInfo maUuDai = table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));
                        HTKKCMCCellInfo tenCQT23 = table.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));
                        HTKKCMCCellInfo maCQT23 = table.Header.StaticCells.Find(cell => cell.Path.Equals("pathMaCucThue23"));

                        HTKKCMCCellInfo tenphu4 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ten"));
                        HTKKCMCCellInfo maphu4 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ma"));

                        HTKKCMCCellInfo tenphu3 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ten"));
                        HTKKCMCCellInfo maphu3 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ma"));

                        HTKKCMCCellInfo tenphu2 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ten"));
                        HTKKCMCCellInfo maphu2 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ma"));

                        HTKKCMCCellInfo tenphu1 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ten"));
                        HTKKCMCCellInfo maphu1 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ma"));

                        // Old marks are cleared only on the name cells, because every header
                        // failure below paints a name cell. Without this step, a value that has
                        // since been corrected would stay pink.
                        HTKKFile.RemoveValidate(sheet, tenUuDai.CellTemplate.RowIndex - 1, tenUuDai.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheet, tenCQT23.CellTemplate.RowIndex - 1, tenCQT23.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheet, tenphu4.CellTemplate.RowIndex - 1, tenphu4.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheet, tenphu3.CellTemplate.RowIndex - 1, tenphu3.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheet, tenphu2.CellTemplate.RowIndex - 1, tenphu2.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheet, tenphu1.CellTemplate.RowIndex - 1, tenphu1.CellTemplate.ColIndex - 1, false);

                        // tenUuDaiCol holds the text of the uuDai_ma code cell. It drives both the
                        // blank check and the UU_DAI_KHAC_TINH branches below.
                        string tenUuDaiCol = sheet.Cells[maUuDai.CellTemplate.RowIndex - 1, maUuDai.CellTemplate.ColIndex - 1].Text;
                        string maCQT23Col = sheet.Cells[maCQT23.CellTemplate.RowIndex - 1, maCQT23.CellTemplate.ColIndex - 1].Text;
                        string maphu4Col = sheet.Cells[maphu4.CellTemplate.RowIndex - 1, maphu4.CellTemplate.ColIndex - 1].Text;

                        // The key joins the authority code with the sub-code, with nothing between
                        // them. Across tables, only the second and later tables with the same key
                        // are marked; the first table stays unmarked. An empty key is not compared.
                        string uniqueKey = maCQT23Col + maphu4Col;

                        if (!string.IsNullOrEmpty(uniqueKey) && uniqueKeys.Contains(uniqueKey))
                        {
                            // The warning goes on the two name cells, not on the code cells that
                            // the key was built from.
                            HTKKFile.SetNodeBackGroundPink(sheet, tenCQT23.CellTemplate.RowIndex - 1, tenCQT23.CellTemplate.ColIndex - 1, canhbaoCQTKhac, 0);
                            HTKKFile.SetNodeBackGroundPink(sheet, tenphu4.CellTemplate.RowIndex - 1, tenphu4.CellTemplate.ColIndex - 1, canhbaoCQTKhac, 0);
                            lvlWarning = 2;
                        }
                        else uniqueKeys.Add(uniqueKey);

                        // A blank code is reported on the uuDai_ten name cell.
                        if (string.IsNullOrEmpty(tenUuDaiCol))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, tenUuDai.CellTemplate.RowIndex - 1, tenUuDai.CellTemplate.ColIndex - 1, thongBaoKhongDuocBoTrong, 0);
                            lvlWarning = 2;
                        }

                        // Each helper returns true when it marked something. The two calls are
                        // separate ifs, so both run even if the first one already failed.
                        if (tenUuDaiCol == UU_DAI_KHAC_TINH)
                        {
                            if (CheckBatNhapCQT(sheet, tenCQT23, maCQT23, tenphu4, maphu4))
                                lvlWarning = 2;
                            if (CheckCQTKhac_TSC(sheet, TTinChung.maCQTCapCuc, tenCQT23, maCQT23))
                                lvlWarning = 2;
                        }

                        // The three ct09 sub-pairs are checked only in the same UU_DAI_KHAC_TINH
                        // case.
                        if (tenUuDaiCol == UU_DAI_KHAC_TINH)
                        {
                            if (CheckBatNhapTinh(sheet, tenphu3, maphu3, tenphu2, maphu2, tenphu1, maphu1))
                                lvlWarning = 2;
                        }

                        // Per data row, marks are cleared on nine columns and then re-checked.
                        // Column BA is read but not cleared, because its failures are painted on
                        // column L.
                        for (int j = 0; j < table.RowsValues.Count; j++)
                        {
                            HTKKFile.RemoveValidate(sheet, rowStart + j, TenNhaTaiTroCol - 1, false);
                            HTKKFile.RemoveValidate(sheet, rowStart + j, MST_NhaTaiTroCol - 1, false);
                            HTKKFile.RemoveValidate(sheet, rowStart + j, MaTinh_NhaTaiTroCol - 1, false);
                            HTKKFile.RemoveValidate(sheet, rowStart + j, TenCoQuanChiTraCol - 1, false);
                            HTKKFile.RemoveValidate(sheet, rowStart + j, MaCoQuanChiTraCol - 1, false);
                            HTKKFile.RemoveValidate(sheet, rowStart + j, TenCoQuanThue - 1, false);
                            HTKKFile.RemoveValidate(sheet, rowStart + j, MaCoQuanThue - 1, false);
                            HTKKFile.RemoveValidate(sheet, rowStart + j, SoTaiKhoan_NhaTaiTroCol - 1, false);
                            HTKKFile.RemoveValidate(sheet, rowStart + j, NgayCap_NhaTaiTroCol - 1, false);

                            string tenNhaTaiTro = sheet.Cells[rowStart + j, TenNhaTaiTroCol - 1].Text;
                            string mST_NhaTaiTro = sheet.Cells[rowStart + j, MST_NhaTaiTroCol - 1].Text;
                            string maTinh_NhaTaiTro = sheet.Cells[rowStart + j, MaTinh_NhaTaiTroCol - 1].Text;
                            string tenCoQuanChiTra = sheet.Cells[rowStart + j, TenCoQuanChiTraCol - 1].Text;
                            string maCoQuanChiTra = sheet.Cells[rowStart + j, MaCoQuanChiTraCol - 1].Text;
                            string tenCoQuanThue = sheet.Cells[rowStart + j, TenCoQuanThue - 1].Text;
                            string maCoQuanThue = sheet.Cells[rowStart + j, MaCoQuanThue - 1].Text;
                            string soTaiKhoan_NhaTaiTro = sheet.Cells[rowStart + j, SoTaiKhoan_NhaTaiTroCol - 1].Text;
                            string ngayCap_NhaTaiTro = sheet.Cells[rowStart + j, NgayCap_NhaTaiTroCol - 1].Text;
                            string doiTuongApDungUuDai = sheet.Cells[rowStart + j, DoiTuongApDungUuDaiCol - 1].Text;

                            // Both checks run on every row, and either one raising a mark sets the
                            // level to 2.
                            if (CheckKhongDuocLonHonNamHienTai(sheet, rowStart + j + 1, soTienCol))
                                lvlWarning = 2;
                            if (CheckKhongDuocLonHonNamHienTai(sheet, rowStart + j + 1, laiVayCol))
                                lvlWarning = 2;

                            // The donor name in column D is required.
                            if (string.IsNullOrEmpty(tenNhaTaiTro))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, rowStart + j, TenNhaTaiTroCol - 1, thongBaoKhongDuocBoTrong, 0);
                                lvlWarning = 2;
                            }

                            // When the header code is not UU_DAI_KHAC_TINH, any non-empty value
                            // goes through CheckMaSoThue. Otherwise the length picks the rule: 5
                            // characters uses CheckMaSoThue5So, 13 or 14 uses CheckMaSoThue plus a
                            // prefix match, and any other length gets chiSoMaBiSai. For example, a
                            // 10-character value in that case is rejected by length alone. An
                            // empty value is not checked at all.
                            if (!string.IsNullOrEmpty(mST_NhaTaiTro))
                            {
                                if (!string.IsNullOrEmpty(mST_NhaTaiTro) && tenUuDaiCol != UU_DAI_KHAC_TINH)
                                {
                                    if (!ValidateBase.CheckMaSoThue(mST_NhaTaiTro))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, rowStart + j, MST_NhaTaiTroCol - 1, maSoThueKhongDung, 0);
                                        lvlWarning = 2;
                                    }
                                }
                                else if (mST_NhaTaiTro.Length == 5)
                                {
                                    if (!ValidateBase.CheckMaSoThue5So(mST_NhaTaiTro))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, rowStart + j, MST_NhaTaiTroCol - 1, chiSoMaKhacMaCoQuanChiTra, 0);
                                        lvlWarning = 2;
                                    }
                                }
                                else if (mST_NhaTaiTro.Length == 13 || mST_NhaTaiTro.Length == 14)
                                {
                                    if (!ValidateBase.CheckMaSoThue(mST_NhaTaiTro))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, rowStart + j, MST_NhaTaiTroCol - 1, saiDinhDangMaSoThue, 0);
                                        lvlWarning = 2;
                                    }
                                    else if (mST_NhaTaiTro.Substring(0, 10) != TTinChung.mst.Substring(0, 10))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, rowStart + j, MST_NhaTaiTroCol - 1, canhbaomst, 0);
                                        lvlWarning = 2;
                                    }
                                }
                                else
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, rowStart + j, MST_NhaTaiTroCol - 1, chiSoMaBiSai, 0);
                                    lvlWarning = 2;
                                }
                            }

                            // The payer name in column K is required.
                            if (string.IsNullOrEmpty(tenCoQuanChiTra))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, rowStart + j, TenCoQuanChiTraCol - 1, thongBaoKhongDuocBoTrong, 0);
                                lvlWarning = 2;
                            }

                            // At most one message per row lands on column L. A blank L gets the
                            // blank-field message. Otherwise, a blank BA gets mabatbuocnhap.
                            // Otherwise, BA equal to "0117" gets mahuyen.
                            if (string.IsNullOrEmpty(maCoQuanChiTra))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, rowStart + j, MaCoQuanChiTraCol - 1, thongBaoKhongDuocBoTrong, 0);
                                lvlWarning = 2;
                            }
                            else if (string.IsNullOrEmpty(doiTuongApDungUuDai))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, rowStart + j, MaCoQuanChiTraCol - 1, mabatbuocnhap, 0);
                                lvlWarning = 2;
                            }
                            else 
                            {
                                if(doiTuongApDungUuDai== "0117")
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, rowStart + j, MaCoQuanChiTraCol - 1, mahuyen, 0);
                                    lvlWarning = 2;
                                }
                            }

                            // The tax authority name (Q) and code (R) are each required, and each
                            // is reported on its own cell.
                            if (string.IsNullOrEmpty(tenCoQuanThue))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, rowStart + j, TenCoQuanThue - 1, thongBaoKhongDuocBoTrong, 0);
                                lvlWarning = 2;
                            }

                            if (string.IsNullOrEmpty(maCoQuanThue))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, rowStart + j, MaCoQuanThue - 1, thongBaoKhongDuocBoTrong, 0);
                                lvlWarning = 2;
                            }
                        }
                    }
                }

                // Level 2 colors the tab pink, 1 yellow, and anything else white. Because level 1
                // is never set in this method, yellow only comes from the stored starting level.
                if (lvlWarning == 2) winFpSpread.TabStrip[idxPL03_3b].BackColor = Color.Pink;
                else if (lvlWarning == 1) winFpSpread.TabStrip[idxPL03_3b].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[idxPL03_3b].BackColor = Color.White;

            }
            catch (Exception exc)
            {
                // The exception is logged under this method's name and not rethrown, so the caller
                // continues as if validation had finished.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exc);
            }
        }
    }
}
