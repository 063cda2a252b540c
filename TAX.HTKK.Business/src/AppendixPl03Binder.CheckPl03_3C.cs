/*
 * Checks the tax incentive tables of one appendix sheet and colors that sheet's tab by the worst
 * result. For each table in the sheet metadata it finds header cells by path, clears their earlier
 * marks, reads their values, and marks failing cells pink. The message for each mark is read from
 * the last sheet of the same spread. The warning level starts from the entry stored in
 * levelWarning for the sheet, can only be raised to 2 here, and then picks a pink, yellow or white
 * tab. A list of duplicate keys is shared across all tables of the sheet, and any exception is
 * logged without changing the tab color.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class AppendixPl03Binder
    {
        /// <summary>
        /// Runs every check for the sheet at idxPL03_3c and returns nothing. It writes cell marks
        /// and the tab color but never writes the level back into levelWarning, so callers see the
        /// outcome only in the spread.
        /// </summary>
        private void checkPL3_3C(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // When the sheet index has no entry, TryGetValue sets resutl to 0, so the
                // initializer is only a default. An existing 1 survives to the end and gives a
                // yellow tab unless a check below raises the level to 2.
                int resutl = 0; // 0: bình thường, 1: màu vàng, 2: màu hồng
                levelWarning.TryGetValue(idxPL03_3c, out resutl);
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_3c];
                // A null entry ends the method before any cell mark or tab color is touched.
                if (sheetInfo == null)
                    return;
                // The metadata and the spread sheet are taken at the same index, so positions in
                // sheetInfo address cells in sheetView.
                SheetView sheetView = winFpSpread.Sheets[idxPL03_3c];
                // Mã lỗi
                string maLoi = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // These lines and maLoi above read message text from column E of the spread's last
                // sheet at fixed rows. maLoi is used for empty required cells, maLoi1 to maLoi4
                // for the ct15, ct16, ct18 and ct20 rules, and maLoi5 for the two unticked
                // checkboxes.
                string maLoi1 = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[81, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string maLoi2 = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[76, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string maLoi3 = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[77, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string maLoi4 = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[78, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string maLoi5 = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[174, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // The duplicate-key message is looked up by its id rather than read from a fixed
                // row.
                string message214 = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_214"));


                if (sheetInfo != null)
                {
                    // The list is created outside the table loop, so keys from earlier tables stay
                    // in it while later tables are checked.
                    List<string> listCheck1 = new List<string>();
                    // III. PHẦN KÊ KHAI ƯU ĐÃI THUẾ TNDN
                    for (int i = 0; i < sheetInfo.Tables.Count; i++)
                    {
                        HTKKCMCTableInfo table = sheetInfo.Tables[i];
                        int StartRowIndex = table.Location.DataLocationTemplateRowStart - 1;
                        // Check trùng cơ quan thuế cấp lại khi lưu
                        string[] arr2 = new string[table.RowsInfo.Cells.Count];
                        // List.Find returns null when no header cell has the given Path. The first
                        // dereference below then throws, and the outer catch logs it, which skips
                        // the remaining tables and the tab color. RowIndex and ColIndex are always
                        // used minus one as spread indices.
                        HTKKCMCCellInfo cellInfouuDai_ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ten"));
                        HTKKCMCCellInfo cellInfouuDai_ma = table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));
                        HTKKCMCCellInfo cellInfopathCucThue = table.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));
                        HTKKCMCCellInfo cellInfopathMaCucThue = table.Header.StaticCells.Find(cell => cell.Path.Equals("pathMaCucThue23"));
                        HTKKCMCCellInfo cellInfoct10_ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ten"));
                        HTKKCMCCellInfo cellInfoct10_ma = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ma"));
                        HTKKCMCCellInfo cellInfoct09c_ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ten"));
                        HTKKCMCCellInfo cellInfoct09c_ma = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ma"));
                        HTKKCMCCellInfo cellInfoct09b_ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ten"));
                        HTKKCMCCellInfo cellInfoct09b_ma = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ma"));
                        HTKKCMCCellInfo cellInfoct09a_ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ten"));
                        HTKKCMCCellInfo cellInfoct09a_ma = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ma"));
                        HTKKCMCCellInfo cellInfoct_11_1_1a = table.Header.StaticCells.Find(cell => cell.Path.Equals("dn_sdld_nu"));
                        HTKKCMCCellInfo cellInfoct_11_1_1b = table.Header.StaticCells.Find(cell => cell.Path.Equals("sold_nu"));
                        HTKKCMCCellInfo cellInfoct_11_1_2 = table.Header.StaticCells.Find(cell => cell.Path.Equals("so_xn_sdld_nu"));
                        HTKKCMCCellInfo cellInfoct_11_1_3 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ngay_xn_sdld_nu"));
                        HTKKCMCCellInfo cellInfoct_11_2_1a = table.Header.StaticCells.Find(cell => cell.Path.Equals("dn_sdld_dtoc"));
                        HTKKCMCCellInfo cellInfoct_11_2_1b = table.Header.StaticCells.Find(cell => cell.Path.Equals("sold_dtoc"));
                        HTKKCMCCellInfo cellInfoct_11_2_2 = table.Header.StaticCells.Find(cell => cell.Path.Equals("so_xn_sdld_dtoc"));
                        HTKKCMCCellInfo cellInfoct_11_2_4 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ngay_xn_sdld_dtoc"));
                        HTKKCMCCellInfo cellInfothueTNDN_uuDai_ct14 = table.Header.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/ct14"));
                        HTKKCMCCellInfo cellInfothueTNDN_uuDai_ct15 = table.Header.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/ct15"));
                        HTKKCMCCellInfo cellInfothueTNDN_uuDai_ct16 = table.Header.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/ct16"));
                        HTKKCMCCellInfo cellInfothueTNDN_uuDai_ct17 = table.Header.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/ct17"));
                        HTKKCMCCellInfo cellInfothueTNDN_uuDai_ct18 = table.Header.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/ct18"));
                        HTKKCMCCellInfo cellInfothueTNDN_uuDai_ct19 = table.Header.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/ct19"));
                        HTKKCMCCellInfo cellInfothueTNDN_uuDai_ct20 = table.Header.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/ct20"));

                        // Old marks are cleared first so that a cell corrected since the last run
                        // loses its pink mark. Every cell that this method marks directly is
                        // cleared here, with ct15 and ct16 going through the background-only
                        // variant.
                        HTKKFile.RemoveValidate(sheetView, cellInfouuDai_ten.CellTemplate.RowIndex - 1, cellInfouuDai_ten.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetView, cellInfopathCucThue.CellTemplate.RowIndex - 1, cellInfopathCucThue.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetView, cellInfoct10_ten.CellTemplate.RowIndex - 1, cellInfoct10_ten.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetView, cellInfoct09c_ten.CellTemplate.RowIndex - 1, cellInfoct09c_ten.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetView, cellInfoct09b_ten.CellTemplate.RowIndex - 1, cellInfoct09b_ten.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetView, cellInfoct09a_ten.CellTemplate.RowIndex - 1, cellInfoct09a_ten.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetView, cellInfoct_11_1_1a.CellTemplate.RowIndex - 1, cellInfoct_11_1_1a.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetView, cellInfoct_11_2_1a.CellTemplate.RowIndex - 1, cellInfoct_11_2_1a.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetView, cellInfoct_11_1_1b.CellTemplate.RowIndex - 1, cellInfoct_11_1_1b.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetView, cellInfoct_11_2_1b.CellTemplate.RowIndex - 1, cellInfoct_11_2_1b.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidateBackGround(sheetView, cellInfothueTNDN_uuDai_ct15.CellTemplate.RowIndex - 1, cellInfothueTNDN_uuDai_ct15.CellTemplate.ColIndex - 1);
                        HTKKFile.RemoveValidateBackGround(sheetView, cellInfothueTNDN_uuDai_ct16.CellTemplate.RowIndex - 1, cellInfothueTNDN_uuDai_ct16.CellTemplate.ColIndex - 1);
                        HTKKFile.RemoveValidate(sheetView, cellInfothueTNDN_uuDai_ct18.CellTemplate.RowIndex - 1, cellInfothueTNDN_uuDai_ct18.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetView, cellInfothueTNDN_uuDai_ct20.CellTemplate.RowIndex - 1, cellInfothueTNDN_uuDai_ct20.CellTemplate.ColIndex - 1, false);

                        // Values are read once, after clearing and before any check. The checks
                        // below compare these snapshots, except the checkbox rule, which reads the
                        // cells again.
                        bool ct_11_1 = ConvertHelpers.ConvertToBool(sheetView.Cells[cellInfoct_11_1_1a.CellTemplate.RowIndex - 1, cellInfoct_11_1_1a.CellTemplate.ColIndex - 1].Value);
                        double ct_11_1_1 = ConvertHelpers.ConvertToDouble(sheetView.Cells[cellInfoct_11_1_1b.CellTemplate.RowIndex - 1, cellInfoct_11_1_1b.CellTemplate.ColIndex - 1].Value);
                        bool ct_11_2 = ConvertHelpers.ConvertToBool(sheetView.Cells[cellInfoct_11_2_1a.CellTemplate.RowIndex - 1, cellInfoct_11_2_1a.CellTemplate.ColIndex - 1].Value);
                        double ct_11_2_1 = ConvertHelpers.ConvertToDouble(sheetView.Cells[cellInfoct_11_2_1b.CellTemplate.RowIndex - 1, cellInfoct_11_2_1b.CellTemplate.ColIndex - 1].Value);
                        double ct14 = ConvertHelpers.ConvertToDouble(sheetView.Cells[cellInfothueTNDN_uuDai_ct14.CellTemplate.RowIndex - 1, cellInfothueTNDN_uuDai_ct14.CellTemplate.ColIndex - 1].Value);
                        double ct15 = ConvertHelpers.ConvertToDouble(sheetView.Cells[cellInfothueTNDN_uuDai_ct15.CellTemplate.RowIndex - 1, cellInfothueTNDN_uuDai_ct15.CellTemplate.ColIndex - 1].Value);
                        double ct16 = ConvertHelpers.ConvertToDouble(sheetView.Cells[cellInfothueTNDN_uuDai_ct16.CellTemplate.RowIndex - 1, cellInfothueTNDN_uuDai_ct16.CellTemplate.ColIndex - 1].Value);
                        double ct17 = ConvertHelpers.ConvertToDouble(sheetView.Cells[cellInfothueTNDN_uuDai_ct17.CellTemplate.RowIndex - 1, cellInfothueTNDN_uuDai_ct17.CellTemplate.ColIndex - 1].Value);
                        double ct18 = ConvertHelpers.ConvertToDouble(sheetView.Cells[cellInfothueTNDN_uuDai_ct18.CellTemplate.RowIndex - 1, cellInfothueTNDN_uuDai_ct18.CellTemplate.ColIndex - 1].Value);
                        double ct19 = ConvertHelpers.ConvertToDouble(sheetView.Cells[cellInfothueTNDN_uuDai_ct19.CellTemplate.RowIndex - 1, cellInfothueTNDN_uuDai_ct19.CellTemplate.ColIndex - 1].Value);
                        double ct20 = ConvertHelpers.ConvertToDouble(sheetView.Cells[cellInfothueTNDN_uuDai_ct20.CellTemplate.RowIndex - 1, cellInfothueTNDN_uuDai_ct20.CellTemplate.ColIndex - 1].Value);

                        // ten holds the text of the uuDai_ma cell, not the name cell. It is tested
                        // for emptiness and compared with UU_DAI_KHAC_TINH.
                        string ten = sheetView.Cells[cellInfouuDai_ma.CellTemplate.RowIndex - 1, cellInfouuDai_ma.CellTemplate.ColIndex - 1].Text;
                        // ct_ct10_ten actually comes from the ct10_ma cell. Together with the tax
                        // office code, it forms the duplicate key.
                        string ct_ct10_ma = sheetView.Cells[cellInfopathMaCucThue.CellTemplate.RowIndex - 1, cellInfopathMaCucThue.CellTemplate.ColIndex - 1].Text;
                        string ct_ct10_ten = sheetView.Cells[cellInfoct10_ma.CellTemplate.RowIndex - 1, cellInfoct10_ma.CellTemplate.ColIndex - 1].Text;
                        // The duplicate key joins the tax office code with the ct10 code. The
                        // check runs across all tables of the sheet, so the first table with a
                        // given key passes and every later one with the same key is marked pink.
                        // An empty key is not compared, so tables left blank there are not
                        // flagged as duplicates.
                        string key = ct_ct10_ma + ct_ct10_ten;
                        if (!string.IsNullOrEmpty(key) && listCheck1.Contains(key))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, cellInfopathCucThue.CellTemplate.RowIndex - 1, cellInfopathCucThue.CellTemplate.ColIndex - 1, message214, 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, cellInfoct10_ten.CellTemplate.RowIndex - 1, cellInfoct10_ten.CellTemplate.ColIndex - 1, message214, 0);
                            resutl = 2;
                        }
                        else
                        {
                            listCheck1.Add(key);
                        }

                        // An empty code marks the uuDai_ten cell, the visible field, with the
                        // generic maLoi message.
                        if (string.IsNullOrEmpty(ten))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, cellInfouuDai_ten.CellTemplate.RowIndex - 1, cellInfouuDai_ten.CellTemplate.ColIndex - 1, maLoi, 0);
                            resutl = 2;
                        }
                        //Trường hợp Ưu đãi khác/tạm tính: phải nhập Ưu đãi khác/tạm tính.
                        if (ten == UU_DAI_KHAC_TINH)
                        {
                            // Each helper that returns true raises the level to 2. The two calls
                            // sit in separate ifs, so the second still runs when the first returns
                            // true.
                            if (CheckBatNhapCQT(sheetView, cellInfopathCucThue, cellInfopathMaCucThue, cellInfoct10_ten, cellInfoct10_ma))
                                resutl = 2;
                            if (CheckCQTKhac_TSC(sheetView, TTinChung.maCQTCapCuc, cellInfopathCucThue, cellInfopathMaCucThue))
                                resutl = 2;
                        }

                        // This block repeats the same condition as the one above, so all three
                        // helpers run only for the UU_DAI_KHAC_TINH code.
                        if (ten == UU_DAI_KHAC_TINH)
                        {
                            if (CheckBatNhapTinh(sheetView, cellInfoct09c_ten, cellInfoct09c_ma, cellInfoct09b_ten, cellInfoct09b_ma, cellInfoct09a_ten, cellInfoct09a_ma))
                                resutl = 2;
                        }
                        // Convert.ToBoolean treats a null value as false, so an untouched checkbox
                        // counts as unticked. When neither the dn_sdld_nu cell nor the
                        // dn_sdld_dtoc cell is true, both are marked with maLoi5, so at least one
                        // of them must be ticked.
                        if (!Convert.ToBoolean(sheetView.Cells[cellInfoct_11_1_1a.CellTemplate.RowIndex - 1, cellInfoct_11_1_1a.CellTemplate.ColIndex - 1].Value) && !Convert.ToBoolean(sheetView.Cells[cellInfoct_11_2_1a.CellTemplate.RowIndex - 1, cellInfoct_11_2_1a.CellTemplate.ColIndex - 1].Value))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, cellInfoct_11_1_1a.CellTemplate.RowIndex - 1, cellInfoct_11_1_1a.CellTemplate.ColIndex - 1, maLoi5, 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, cellInfoct_11_2_1a.CellTemplate.RowIndex - 1, cellInfoct_11_2_1a.CellTemplate.ColIndex - 1, maLoi5, 0);
                            resutl = 2;
                        }

                        // A ticked box requires its paired count. For example, dn_sdld_nu ticked
                        // with sold_nu converting to 0 gives a pink sold_nu cell. If the box is
                        // unticked, the count is not checked at all.
                        if (ct_11_1)
                        {
                            if (ct_11_1_1 == 0)
                            {

                                HTKKFile.SetNodeBackGroundPink(sheetView, cellInfoct_11_1_1b.CellTemplate.RowIndex - 1, cellInfoct_11_1_1b.CellTemplate.ColIndex - 1, maLoi, 0);
                                resutl = 2;
                            }

                        }
                        // The same rule applies to the dn_sdld_dtoc and sold_dtoc pair.
                        if (ct_11_2)
                        {
                            if (ct_11_2_1 == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, cellInfoct_11_2_1b.CellTemplate.RowIndex - 1, cellInfoct_11_2_1b.CellTemplate.ColIndex - 1, maLoi, 0);
                                resutl = 2;
                            }
                        }



                        // ct15 must be strictly below ct14 unless both are 0. For example, ct14
                        // 100 with ct15 100 or 120 is marked with maLoi1, ct14 100 with ct15 80
                        // passes, and both at 0 skip the rule.
                        if ((ct14 != 0 || ct15 != 0) && ct15 >= ct14)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, cellInfothueTNDN_uuDai_ct15.CellTemplate.RowIndex - 1, cellInfothueTNDN_uuDai_ct15.CellTemplate.ColIndex - 1, maLoi1, 0);
                            resutl = 2;
                        }
                        // ct16 may equal ct15 but must not exceed it. For example, ct15 80 with
                        // ct16 90 is marked with maLoi2. No zero exemption is needed, because two
                        // zeros fail the > test.
                        if (ct16 > ct15)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, cellInfothueTNDN_uuDai_ct16.CellTemplate.RowIndex - 1, cellInfothueTNDN_uuDai_ct16.CellTemplate.ColIndex - 1, maLoi2, 0);
                            resutl = 2;
                        }

                        // ct18 may not exceed ct17, so ct17 50 with ct18 60 is marked with maLoi3.
                        // Equal values pass.
                        if (ct18 > ct17)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, cellInfothueTNDN_uuDai_ct18.CellTemplate.RowIndex - 1, cellInfothueTNDN_uuDai_ct18.CellTemplate.ColIndex - 1, maLoi3, 0);
                            resutl = 2;

                        }

                        // ct20 may not exceed ct19, with maLoi4 as the message. For example, ct19
                        // 0 with ct20 1 is marked.
                        if (ct20 > ct19)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, cellInfothueTNDN_uuDai_ct20.CellTemplate.RowIndex - 1, cellInfothueTNDN_uuDai_ct20.CellTemplate.ColIndex - 1, maLoi4, 0);
                            resutl = 2;
                        }
                    }
                }

                // The level is mapped to a tab color: 2 gives pink, 1 gives yellow, and anything
                // else gives white. Because the level can come in as 1 from levelWarning, a yellow
                // tab here reflects an earlier result.
                if (resutl == 2)
                    winFpSpread.TabStrip[idxPL03_3c].BackColor = System.Drawing.Color.Pink; //resutl = 2: mau hong
                else if (resutl == 1)
                    winFpSpread.TabStrip[idxPL03_3c].BackColor = System.Drawing.Color.Yellow; //resutl = 1: mau vang
                else
                    winFpSpread.TabStrip[idxPL03_3c].BackColor = System.Drawing.Color.White; // mau trang
            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name. The tab color assignment is
                // skipped, so the tab keeps the color it had, and marks already set on earlier
                // tables remain.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
