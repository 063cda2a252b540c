/*
 * Checks two appendix sheets of a spread-based declaration and marks each failing cell pink with a
 * message, then colours the sheet's tab by the highest warning level found. checkPL3_3D walks
 * every table of its sheet and finds header cells by their Path. It clears earlier marks, then
 * applies rules to the header block: a code pair unique across tables, at least one of two
 * checkboxes, numeric limits and required fields. It then checks each data row. checkPL3_4 runs
 * only on a visible sheet and requires three columns in every data row of its first table. Both
 * start from the level stored in levelWarning for their sheet index, set it to 2 on any error and
 * log exceptions instead of raising them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;

namespace TAX.HTKK.Business
{
    public partial class SynevelCellPredicateCache
    {
        #region PL03-3d-TT80-NCKT_294


        /// <summary>
        /// Kiểm tra phu luc 03_3d
        /// </summary>
        /// <param name="winFpSpread">doi tuong su ly tren bang hom</param>
        /// <param name="ToKhaiInfo">Tờ khai kế thừa</param>
        /// <param name="TTinChung">Tờ khai mới</param>
        /// <param name="levelWarning">mức lỗi</param>
        private void checkPL3_3D(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            #region Try
            try
            {
                // TryGetValue leaves 0 when the sheet index has no entry. A stored level of 1
                // survives and can only be raised to 2 here. The final level is never written back
                // to levelWarning; it only shows in the tab colour.
                int tabLevelWarning = 0;
                levelWarning.TryGetValue(idxPL03_3d, out tabLevelWarning);

                // A null entry ends the method before any cell or tab colour is touched. An index
                // outside SheetInfos throws and is logged by the catch below.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_3d];

                if (sheetInfo == null) return;
                SheetView sheetView = winFpSpread.Sheets[idxPL03_3d];
                // These texts come from fixed rows of column E on the last sheet of the spread,
                // not from this sheet. The -1 turns the letter index into the column Cells
                // expects; the same shift is applied to every column and template row read
                // directly below.
                string strValue1 = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strValue2 = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                // msg1 marks a tax code that fails CheckMaSoThue when the preference text is not
                // UU_DAI_KHAC_TINH.
                string msg1 = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_205"));
                string msg2 = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[64, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg3 = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[173, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg4 = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[176, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg5 = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[177, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg6 = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[178, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg7 = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[152, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                //// Error messages
                string msgError1 = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_30"));
                // These messages serve the UU_DAI_KHAC_TINH tax code branch in the row loop.
                // msgError1 marks a failed 13 or 14 character code, msgError2 any other length,
                // msgError3 a failed 5 character code and msgError4 a prefix mismatch. msgError8
                // marks a repeated code pair.
                string msgError2 = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_65"));
                string msgError3 = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_66"));
                string msgError4 = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_74"));
                string msgError5 = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_215"));
                string msgError6 = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_75"));
                string msgError7 = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_76"));
                string msgError8 = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_214"));



                // These are letter-based column indexes for the data rows, and cells are read at
                // index - 1. CheckKhongDuocLonHonNamHienTai instead receives idxNam unshifted,
                // together with a 1-based row.
                int idxChungTu = HTKKFile.ColumnLettersToIndex("D");
                int idxMaSoDoanhNghiepTGUD = HTKKFile.ColumnLettersToIndex("F");
                int idxPhanTraTruocTaiCucThue = HTKKFile.ColumnLettersToIndex("I");
                int idxSoTiendaThu = HTKKFile.ColumnLettersToIndex("K");
                int idxThoiGianTGUD = HTKKFile.ColumnLettersToIndex("AG");
                int idxThoiGianMienGiamThue = HTKKFile.ColumnLettersToIndex("AQ");
                int idxNam = HTKKFile.ColumnLettersToIndex("O");
                int idxMaSoThueCSKD = HTKKFile.ColumnLettersToIndex("BA");

                // The list is declared outside the table loop, so code pairs are compared across
                // all tables of the sheet rather than within one table.
                List<string> listKeyCQTThuTruoc = new List<string>();


                if (sheetInfo != null)
                {

                    // Each table is checked on its own header block and data rows, but all tables
                    // raise the same tabLevelWarning.
                    for (int idxBang = 0; idxBang < sheetInfo.Tables.Count; idxBang++)
                    {
                        HTKKCMCTableInfo TuyChonTable = sheetInfo.Tables[idxBang];
                        // This is the 0-based sheet row of the first data row; data row i sits at
                        // idxRow + i.
                        int idxRow = TuyChonTable.Location.DataLocationTemplateRowStart - 1;
                        string[] maTinh = new string[TuyChonTable.RowsInfo.Cells.Count];

                        // List.Find returns null when no header cell has the path. The member
                        // accesses below would then throw into the catch, so every one of these
                        // paths has to exist in each table's header.
                        HTKKCMCCellInfo tenUuDai1KLT = TuyChonTable.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ten"));
                        HTKKCMCCellInfo maUuDai1KLT = TuyChonTable.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));
                        HTKKCMCCellInfo tenCQT1KLT = TuyChonTable.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));
                        HTKKCMCCellInfo maCQT1KLT = TuyChonTable.Header.StaticCells.Find(cell => cell.Path.Equals("pathMaCucThue23"));
                        HTKKCMCCellInfo tenCQT10a = TuyChonTable.Header.StaticCells.Find(cell => cell.Path.Equals("ct10a_ten"));
                        HTKKCMCCellInfo maCQT10a = TuyChonTable.Header.StaticCells.Find(cell => cell.Path.Equals("ct10a_ma"));
                        HTKKCMCCellInfo tenCk3 = TuyChonTable.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ten"));
                        HTKKCMCCellInfo maCk3 = TuyChonTable.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ma"));
                        HTKKCMCCellInfo tenCk2 = TuyChonTable.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ten"));
                        HTKKCMCCellInfo maCk2 = TuyChonTable.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ma"));
                        HTKKCMCCellInfo tenCk1 = TuyChonTable.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ten"));
                        HTKKCMCCellInfo maCk1 = TuyChonTable.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ma"));
                        HTKKCMCCellInfo number10 = TuyChonTable.Header.StaticCells.Find(cell => cell.Path.Equals("ct10"));
                        HTKKCMCCellInfo number11 = TuyChonTable.Header.StaticCells.Find(cell => cell.Path.Equals("ct11"));
                        HTKKCMCCellInfo number12 = TuyChonTable.Header.StaticCells.Find(cell => cell.Path.Equals("ct12"));
                        HTKKCMCCellInfo number14 = TuyChonTable.Header.StaticCells.Find(cell => cell.Path.Equals("ct14"));
                        HTKKCMCCellInfo number15 = TuyChonTable.Header.StaticCells.Find(cell => cell.Path.Equals("ct15"));
                        HTKKCMCCellInfo number17 = TuyChonTable.Header.StaticCells.Find(cell => cell.Path.Equals("ct17"));
                        HTKKCMCCellInfo number18 = TuyChonTable.Header.StaticCells.Find(cell => cell.Path.Equals("ct18"));
                        HTKKCMCCellInfo checkBumWithNd1kLT = TuyChonTable.Header.StaticCells.Find(cell => cell.Path.Equals("dn_chuyenGiao"));
                        HTKKCMCCellInfo checkBumWithNd1kLTb = TuyChonTable.Header.StaticCells.Find(cell => cell.Path.Equals("dn_khoaHocCN"));
                        HTKKCMCCellInfo checkBumWithNd1kLTc = TuyChonTable.Header.StaticCells.Find(cell => cell.Path.Equals("noiCap"));

                        // The helper gets the template rows of dn_chuyenGiao and ct18 as stored,
                        // without the -1 used for direct cell access. It runs before any check
                        // below marks a cell.
                        Reset1KhoangLienTiep(sheetView, TuyChonTable, checkBumWithNd1kLT.CellTemplate.RowIndex, number18.CellTemplate.RowIndex);

                        // Earlier marks are removed from these header cells before they are tested
                        // again, so a corrected value no longer stays pink.
                        HTKKFile.RemoveValidate(sheetView, tenCQT1KLT.CellTemplate.RowIndex - 1, tenCQT1KLT.CellTemplate.ColIndex - 1);
                        HTKKFile.RemoveValidate(sheetView, tenCQT10a.CellTemplate.RowIndex - 1, tenCQT10a.CellTemplate.ColIndex - 1);
                        HTKKFile.RemoveValidate(sheetView, number17.CellTemplate.RowIndex - 1, number17.CellTemplate.ColIndex - 1);
                        HTKKFile.RemoveValidate(sheetView, number18.CellTemplate.RowIndex - 1, number18.CellTemplate.ColIndex - 1);

                        HTKKFile.RemoveValidate(sheetView, tenUuDai1KLT.CellTemplate.RowIndex - 1, tenUuDai1KLT.CellTemplate.ColIndex - 1);

                        HTKKFile.RemoveValidate(sheetView, tenCk3.CellTemplate.RowIndex - 1, tenCk3.CellTemplate.ColIndex - 1);
                        HTKKFile.RemoveValidate(sheetView, tenCk2.CellTemplate.RowIndex - 1, tenCk2.CellTemplate.ColIndex - 1);
                        HTKKFile.RemoveValidate(sheetView, tenCk1.CellTemplate.RowIndex - 1, tenCk1.CellTemplate.ColIndex - 1);



                        // maUuDaiTab is read from the maCQT1KLT cell and maCQTTab from the
                        // maCQT10a cell, and together they make the pair key.
                        string maUuDaiTab = sheetView.Cells[maCQT1KLT.CellTemplate.RowIndex - 1, maCQT1KLT.CellTemplate.ColIndex - 1].Text;
                        string maCQTTab = sheetView.Cells[maCQT10a.CellTemplate.RowIndex - 1, maCQT10a.CellTemplate.ColIndex - 1].Text;
                        // The two codes are joined with no separator to form the pair key. The
                        // first table with a given pair is accepted. Every later table with the
                        // same pair has both office name cells marked with msgError8. An empty pair
                        // is not compared.
                        string key = maUuDaiTab + maCQTTab;


                        if (!string.IsNullOrEmpty(key) && listKeyCQTThuTruoc.Contains(key))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, tenCQT1KLT.CellTemplate.RowIndex - 1, tenCQT1KLT.CellTemplate.ColIndex - 1, msgError8, 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, tenCQT10a.CellTemplate.RowIndex - 1, tenCQT10a.CellTemplate.ColIndex - 1, msgError8, 0);
                            tabLevelWarning = 2;
                        }
                        else
                        {
                            // An empty key is added as well, but the IsNullOrEmpty test above
                            // keeps it from ever matching.
                            listKeyCQTThuTruoc.Add(key);
                        }


                        // Check bắt buộc nhập trên 1 khoảng liên tiếp không phân biệt
                        bool BumWithNd1kLT = Convert.ToBoolean(sheetView.Cells[checkBumWithNd1kLT.CellTemplate.RowIndex - 1, checkBumWithNd1kLT.CellTemplate.ColIndex - 1].Value);
                        // Convert.ToBoolean turns a null checkbox value into false, so an unset
                        // checkbox counts as unticked.
                        bool BumWithNd1kLTb = Convert.ToBoolean(sheetView.Cells[checkBumWithNd1kLTb.CellTemplate.RowIndex - 1, checkBumWithNd1kLTb.CellTemplate.ColIndex - 1].Value);
                        // At least one of the two checkboxes must be ticked; when neither is, both
                        // are marked with msg6.
                        if (!(BumWithNd1kLT || BumWithNd1kLTb))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, checkBumWithNd1kLT.CellTemplate.RowIndex - 1, checkBumWithNd1kLT.CellTemplate.ColIndex - 1, msg6, 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, checkBumWithNd1kLTb.CellTemplate.RowIndex - 1, checkBumWithNd1kLTb.CellTemplate.ColIndex - 1, msg6, 0);
                            tabLevelWarning = 2;
                        }

                        // With dn_chuyenGiao ticked, the template rows from ct12 to ct14 go to
                        // CheckTrong1KhoangGiaTriBatNhap unshifted. Any positive count it returns
                        // raises the level.
                        if (BumWithNd1kLT)
                        {
                            int numberCheckk = CheckTrong1KhoangGiaTriBatNhap(sheetView, TuyChonTable, number12.CellTemplate.RowIndex, number14.CellTemplate.RowIndex);
                            if (numberCheckk > 0)
                            { tabLevelWarning = 2; }
                        }

                        if (BumWithNd1kLTb)
                        {
                            // With dn_khoaHocCN ticked, two ranges are checked: first the rows
                            // from one past dn_khoaHocCN to one past noiCap, then ct15 to ct18.
                            int numberCheckk = CheckTrong1KhoangGiaTriBatNhap(sheetView, TuyChonTable, checkBumWithNd1kLTb.CellTemplate.RowIndex + 1, checkBumWithNd1kLTc.CellTemplate.RowIndex + 1);
                            if (numberCheckk > 0)
                            {
                                tabLevelWarning = 2;
                            }
                            int numberCheckk2 = CheckTrong1KhoangGiaTriBatNhap(sheetView, TuyChonTable, number15.CellTemplate.RowIndex, number18.CellTemplate.RowIndex);
                            if (numberCheckk2 > 0)
                            {
                                tabLevelWarning = 2;
                            }
                        }

                        double numberCheck10 = Convert.ToDouble(sheetView.Cells[number12.CellTemplate.RowIndex - 1, number12.CellTemplate.ColIndex - 1].Value);
                        double numberCheck11 = Convert.ToDouble(sheetView.Cells[number14.CellTemplate.RowIndex - 1, number14.CellTemplate.ColIndex - 1].Value);

                        // When both are filled, ct14 must be smaller than ct12. With ct12 = 500, a
                        // ct14 of 500 or 600 marks ct14 with msg4, while 499 passes.
                        if (!(numberCheck10 == 0) && !(numberCheck11 == 0) && (numberCheck11 >= numberCheck10))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, number14.CellTemplate.RowIndex - 1, number14.CellTemplate.ColIndex - 1, msg4, 0);
                            tabLevelWarning = 2;
                        }

                        double numberCheck12 = Convert.ToDouble(sheetView.Cells[number17.CellTemplate.RowIndex - 1, number17.CellTemplate.ColIndex - 1].Value);
                        // ct17 may not exceed 100: 100 passes, 100.5 is marked with msg5, and an
                        // empty cell reads as 0 and passes.
                        if (numberCheck12 > 100)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, number17.CellTemplate.RowIndex - 1, number17.CellTemplate.ColIndex - 1, msg5, 0);
                            tabLevelWarning = 2;
                        }

                        // ct18 is tested as trimmed text, so a blank cell passes. Non-empty text
                        // that IsNumeric rejects gets msg7.
                        string numberCheck15 = sheetView.Cells[number18.CellTemplate.RowIndex - 1, number18.CellTemplate.ColIndex - 1].Text.Trim();
                        if (!string.IsNullOrEmpty(numberCheck15) && !GeneralFunctions.IsNumeric(numberCheck15))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, number18.CellTemplate.RowIndex - 1, number18.CellTemplate.ColIndex - 1, msg7, 0);
                            tabLevelWarning = 2;
                        }

                        // textTenUuDai1KLT comes from the maUuDai1KLT cell and textCQT1KLT from
                        // the tenUuDai1KLT cell. If either is empty, only the tenUuDai1KLT cell is
                        // marked, with strValue1.
                        string textTenUuDai1KLT = sheetView.Cells[maUuDai1KLT.CellTemplate.RowIndex - 1, maUuDai1KLT.CellTemplate.ColIndex - 1].Text;
                        string textCQT1KLT = sheetView.Cells[tenUuDai1KLT.CellTemplate.RowIndex - 1, tenUuDai1KLT.CellTemplate.ColIndex - 1].Text;

                        if (string.IsNullOrEmpty(textTenUuDai1KLT) || string.IsNullOrEmpty(textCQT1KLT))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, tenUuDai1KLT.CellTemplate.RowIndex - 1, tenUuDai1KLT.CellTemplate.ColIndex - 1, strValue1, 0);
                            tabLevelWarning = 2;
                        }

                        // The office and province checks run only when the maUuDai1KLT text equals
                        // UU_DAI_KHAC_TINH. The same comparison also picks the tax code branch in
                        // the row loop.
                        if (textTenUuDai1KLT == UU_DAI_KHAC_TINH)
                        {
                            //Check Nhập CQT
                            if (CheckBatNhapCQT(sheetView, tenCQT1KLT, maCQT1KLT, tenCQT10a, maCQT10a))
                            {
                                tabLevelWarning = 2;
                            }

                            // CheckCQTKhac_TSC compares the entered office with
                            // TTinChung.maCQTCapCuc. As with the other helpers here, a true result
                            // raises the level.
                            if (CheckCQTKhac_TSC(sheetView, TTinChung.maCQTCapCuc, tenCQT1KLT, maCQT1KLT))
                            {
                                tabLevelWarning = 2;
                            }
                        }

                        if (textTenUuDai1KLT == UU_DAI_KHAC_TINH)
                        {
                            //Check bắt buộc nhập tỉnh
                            if (CheckBatNhapTinh(sheetView, tenCk3, maCk3, tenCk2, maCk2, tenCk1, maCk1))
                            {
                                tabLevelWarning = 2;
                            }
                        }


                        // There is one pass per stored row value, and the rows are read as a
                        // contiguous block starting at idxRow.
                        for (int i = 0; i < TuyChonTable.RowsValues.Count; i++)
                        {
                            // Marks on the seven checked columns are removed before the row is
                            // tested, so only errors present now stay pink.
                            HTKKFile.RemoveValidate(sheetView, idxRow + i, idxChungTu - 1);
                            HTKKFile.RemoveValidate(sheetView, idxRow + i, idxMaSoDoanhNghiepTGUD - 1);
                            HTKKFile.RemoveValidate(sheetView, idxRow + i, idxPhanTraTruocTaiCucThue - 1);
                            HTKKFile.RemoveValidate(sheetView, idxRow + i, idxSoTiendaThu - 1);
                            HTKKFile.RemoveValidate(sheetView, idxRow + i, idxNam - 1);
                            HTKKFile.RemoveValidate(sheetView, idxRow + i, idxThoiGianTGUD - 1);
                            HTKKFile.RemoveValidate(sheetView, idxRow + i, idxThoiGianMienGiamThue - 1);

                            string numberCheck27 = sheetView.Cells[idxRow + i, idxNam - 1].Text.Trim();

                            string checkTextC1 = sheetView.Cells[idxRow + i, idxChungTu - 1].Text.Trim();
                            string checkTextC2 = sheetView.Cells[idxRow + i, idxMaSoDoanhNghiepTGUD - 1].Text.Trim();
                            string checkTextC3 = sheetView.Cells[idxRow + i, idxPhanTraTruocTaiCucThue - 1].Text.Trim();
                            string checkTextC4 = sheetView.Cells[idxRow + i, idxSoTiendaThu - 1].Text.Trim();
                            // Convert.ToInt32 turns a null value into 0. A value it cannot convert
                            // throws, and the catch then ends the whole check before the tab
                            // colour is set.
                            int checkTextC5 = Convert.ToInt32(sheetView.Cells[idxRow + i, idxThoiGianTGUD - 1].Value);
                            int checkTextC6 = Convert.ToInt32(sheetView.Cells[idxRow + i, idxThoiGianMienGiamThue - 1].Value);

                            // The year check runs only when dn_khoaHocCN is ticked and the year
                            // cell is not empty. The helper gets a 1-based row (idxRow + i + 1)
                            // and the unshifted idxNam.
                            if (BumWithNd1kLTb && (!string.IsNullOrEmpty(numberCheck27)))
                            {
                                if (CheckKhongDuocLonHonNamHienTai(sheetView, idxRow + i + 1, idxNam))
                                {
                                    tabLevelWarning = 2;
                                }
                            }

                            // The AQ value may not exceed the AG value. AG = 3 with AQ = 5 marks
                            // AQ with msg3; equal values pass, and two empty cells read as 0 and 0
                            // and pass.
                            if (checkTextC6 > checkTextC5)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, idxRow + i, idxThoiGianMienGiamThue - 1, msg3, 0);
                                tabLevelWarning = 2;
                            }


                            // Check bắt buộc nhập [SỐ CHỨNG TỪ] trên 1 khoảng liên tiếp không phân biệt
                            if (BumWithNd1kLTb && string.IsNullOrEmpty(checkTextC1))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, idxRow + i, idxChungTu - 1, strValue1, 0);

                                tabLevelWarning = 2;
                            }

                            //Check mã số thuế


                            if (!string.IsNullOrEmpty(checkTextC2))
                            {

                                // Outside the UU_DAI_KHAC_TINH case, any non-empty code only has
                                // to pass CheckMaSoThue.
                                if (!string.IsNullOrEmpty(checkTextC2) && textTenUuDai1KLT != UU_DAI_KHAC_TINH)
                                {
                                    if (!ValidateBase.CheckMaSoThue(checkTextC2))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, idxRow + i, idxMaSoDoanhNghiepTGUD - 1, msg1, 0);
                                        tabLevelWarning = 2;
                                    }


                                }
                                else
                                {
                                    // For UU_DAI_KHAC_TINH the length picks the rule. 5 characters
                                    // use CheckMaSoThue5So, and 13 or 14 use CheckMaSoThue plus a
                                    // prefix match. Any other length, such as 10, gets msgError2
                                    // with no further test.
                                    if (checkTextC2.Length == 5)
                                    {
                                        if (!ValidateBase.CheckMaSoThue5So(checkTextC2))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheetView, idxRow + i, idxMaSoDoanhNghiepTGUD - 1, msgError3, 0);
                                            tabLevelWarning = 2;
                                        }
                                    }
                                    else
                                        if (checkTextC2.Length == 13 || checkTextC2.Length == 14)
                                        {
                                            if (!ValidateBase.CheckMaSoThue(checkTextC2))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sheetView, idxRow + i, idxMaSoDoanhNghiepTGUD - 1, msgError1, 0);
                                                tabLevelWarning = 2;
                                            }
                                            else
                                            {
                                                // The first 10 characters must equal the first 10 of
                                                // TTinChung.mst. A 13 or 14 character code always
                                                // has them, but an mst shorter than 10 characters
                                                // makes Substring throw into the catch.
                                                if (checkTextC2.Substring(0, 10) != TTinChung.mst.Substring(0, 10))
                                                {
                                                    HTKKFile.SetNodeBackGroundPink(sheetView, idxRow + i, idxMaSoDoanhNghiepTGUD - 1, msgError4, 0);
                                                    tabLevelWarning = 2;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheetView, idxRow + i, idxMaSoDoanhNghiepTGUD - 1, msgError2, 0);
                                            tabLevelWarning = 2;
                                        }
                                }





                            }

                            // Check bắt buộc nhập [SỐ [24]] trên 1 khoảng liên tiếp không phân biệt 
                            if (BumWithNd1kLTb && string.IsNullOrEmpty(checkTextC4))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, idxRow + i, idxSoTiendaThu - 1, strValue1, 0);
                                tabLevelWarning = 2;
                            }
                        }
                    }

                }

                // Level 2 paints the tab pink, 1 yellow and anything else white. Level 1 can only
                // come from the value stored in levelWarning, since this method only ever sets 2.
                if (tabLevelWarning == 2)
                    winFpSpread.TabStrip[idxPL03_3d].BackColor = Color.Pink;
                else if (tabLevelWarning == 1)
                    winFpSpread.TabStrip[idxPL03_3d].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[idxPL03_3d].BackColor = Color.White;

            }
            #endregion
            #region catch
            catch (Exception e)
            {
                // Any exception stops the remaining checks for this sheet and leaves the tab
                // colour unchanged; it is only logged.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
            }
            #endregion
        }


        #endregion
        



        #region PL03-4-TT80-NCKT_294

        /// <summary>
        /// Requires the idxSoTien, idxPp and idxKq columns to be filled in every data row of the
        /// first table of the idxPL03_4 sheet. Each empty cell is marked with the E_26 message, and
        /// the tab is coloured as in checkPL3_3D.
        /// </summary>
        private void checkPL3_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            #region Try
            try
            {
                int tabLevelWarning = 0;
                // As in checkPL3_3D, a missing entry starts at 0 and the result is never written
                // back to levelWarning.
                levelWarning.TryGetValue(idxPL03_4, out tabLevelWarning);
                SheetView sheetView = winFpSpread.Sheets[idxPL03_4];
                // A hidden sheet is skipped entirely, so neither its cells nor its tab colour
                // change.
                if (sheetView.Visible)
                {
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_4];
                    // Only Tables[0] is read; the template start row minus 1 gives the 0-based row
                    // of the first data row.
                    HTKKCMCTableInfo tuyChonTable = sheetInfo.Tables[0];
                    int idxRow = tuyChonTable.Location.DataLocationTemplateRowStart - 1;

                    string cheTextC1 = "";
                    string cheTextC2 = "";
                    string cheTextC3 = "";

                    // The first element of the array ArrayCellId returns is used directly as the
                    // column, with no -1 shift, unlike the letter-based columns in checkPL3_3D.
                    int idxSoTien = GeneralFunctions.ArrayCellId("E_27")[0];
                    int idxPp = GeneralFunctions.ArrayCellId("O_27")[0];
                    int idxKq = GeneralFunctions.ArrayCellId("Q_27")[0];


                    for (int i = 0; i < tuyChonTable.RowsValues.Count; i++)
                    {
                        // Texts are read before RemoveValidate and are not trimmed, so a cell
                        // holding only spaces counts as filled.
                        cheTextC1 = sheetView.Cells[idxRow + i, idxSoTien].Text;
                        cheTextC2 = sheetView.Cells[idxRow + i, idxPp].Text;
                        cheTextC3 = sheetView.Cells[idxRow + i, idxKq].Text;

                        #region RemoveValidate
                        HTKKFile.RemoveValidate(sheetView, idxRow + i, idxSoTien);
                        HTKKFile.RemoveValidate(sheetView, idxRow + i, idxPp);
                        HTKKFile.RemoveValidate(sheetView, idxRow + i, idxKq);
                        #endregion RemoveValidate
                        // The message is looked up again for every row, although its arguments do
                        // not depend on the row.
                        string msgE26 = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_26"));
                        if (string.IsNullOrEmpty(cheTextC1))
                        {

                            HTKKFile.SetNodeBackGroundPink(sheetView, idxRow + i, idxSoTien, msgE26, 0);
                            tabLevelWarning = 2;


                        }
                        if (string.IsNullOrEmpty(cheTextC2))
                        {

                            HTKKFile.SetNodeBackGroundPink(sheetView, idxRow + i, idxPp, msgE26, 0);
                            tabLevelWarning = 2;

                        }


                        if (string.IsNullOrEmpty(cheTextC3))
                        {

                            HTKKFile.SetNodeBackGroundPink(sheetView, idxRow + i, idxKq, msgE26, 0);
                            tabLevelWarning = 2;


                        }



                    }

                    // The tab is coloured inside the visibility branch, by the same level rule as
                    // checkPL3_3D.
                    if (tabLevelWarning == 2)
                        winFpSpread.TabStrip[idxPL03_4].BackColor = Color.Pink;
                    else if (tabLevelWarning == 1)
                        winFpSpread.TabStrip[idxPL03_4].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[idxPL03_4].BackColor = Color.White;
                }

            }
            #endregion
            #region catch
            catch (Exception e)
            {
                // Errors are logged with the method name, and the tab keeps whatever colour it
                // had.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
            }
            #endregion
        }
        #endregion
    }
}
