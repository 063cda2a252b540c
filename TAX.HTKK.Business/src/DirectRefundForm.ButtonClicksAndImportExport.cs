/*
 * Drives the direct-refund spreadsheet form. It handles cell clicks, fills quarter and month
 * drop-downs, patches exported XML and runs the validation chain. ButtonClick_0 keeps two option
 * checkboxes mutually exclusive and swaps which of two field groups is editable. ButtonClick_1 to
 * ButtonClick_5 open a named attachment workbook when the active cell is at a fixed position. Cell
 * positions come from static-cell templates found by XML path, and their RowIndex and ColIndex are
 * lowered by one to address the sheet.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread.CellType;
using System.Reflection;

namespace TAX.HTKK.Business
{
    public partial class DirectRefundForm
    {
        /// <summary>
        /// Called after a click at the zero-based position (idxRow, idxCol) on the first sheet. It
        /// acts only when that position is one of the two option cells. It reads the option's value
        /// after the click and picks a branch. Every branch sets the opposite option, locks one
        /// field group, unlocks the other and clears the text of all nine dependent cells.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // Any failure, including a missing template path, is logged under this method's name
            // and rethrown to the caller.
            try
            {
                // Only the first sheet is read or changed, whatever sheet is active.
                SheetView sheetView = winFpSpread.Sheets[0];

                // Each lookup is dereferenced below without a null check, so every one of these
                // paths must exist among the first sheet's static cells. If one is missing, the
                // access throws into the catch block.
                HTKKCMCCellInfo staticCell_1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/chuyenKhoan"));
                HTKKCMCCellInfo staticCell_2 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/tienMat"));
                HTKKCMCCellInfo staticCell_3 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/nguoiNhanTien"));
                HTKKCMCCellInfo staticCell_4 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/cmt-HoChieu"));
                HTKKCMCCellInfo staticCell_5 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/ngayCap"));
                HTKKCMCCellInfo staticCell_6 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/tinh-ThanhPho_ten"));
                HTKKCMCCellInfo staticCell_8 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/noiNhanTien"));
                HTKKCMCCellInfo staticCell_9 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/tenChuTaiKhoan"));
                HTKKCMCCellInfo staticCell_10 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/taiKhoanSo"));
                HTKKCMCCellInfo staticCell_11 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/HinhThucHoanTra/taiNganHang_ten"));

                // Matches a click on the first option cell. For example, a template with RowIndex
                // 10 and ColIndex 3 matches idxRow 9 and idxCol 2.
                if (idxRow == staticCell_1.CellTemplate.RowIndex - 1 && idxCol == staticCell_1.CellTemplate.ColIndex - 1)
                {
                    // The value already reflects the click, so true means the option has just been
                    // checked.
                    bool status = ConvertHelpers.ConvertToBool(sheetView.Cells[staticCell_1.CellTemplate.RowIndex - 1, staticCell_1.CellTemplate.ColIndex - 1].Value);

                    // With the first option checked, the second is cleared and cells 3, 4, 5, 6
                    // and 8 are locked. Cells 9, 10 and 11 are unlocked. Text is cleared in both
                    // groups, so switching options discards anything typed in either group.
                    if (status)
                    {
                        sheetView.Cells[staticCell_2.CellTemplate.RowIndex - 1, staticCell_2.CellTemplate.ColIndex - 1].Value = false;
                        sheetView.Cells[staticCell_3.CellTemplate.RowIndex - 1, staticCell_3.CellTemplate.ColIndex - 1].Locked = true;
                        sheetView.Cells[staticCell_3.CellTemplate.RowIndex - 1, staticCell_3.CellTemplate.ColIndex - 1].Text = "";
                        sheetView.Cells[staticCell_4.CellTemplate.RowIndex - 1, staticCell_4.CellTemplate.ColIndex - 1].Locked = true;
                        sheetView.Cells[staticCell_4.CellTemplate.RowIndex - 1, staticCell_4.CellTemplate.ColIndex - 1].Text = "";
                        sheetView.Cells[staticCell_5.CellTemplate.RowIndex - 1, staticCell_5.CellTemplate.ColIndex - 1].Locked = true;
                        sheetView.Cells[staticCell_5.CellTemplate.RowIndex - 1, staticCell_5.CellTemplate.ColIndex - 1].Text = "";
                        sheetView.Cells[staticCell_6.CellTemplate.RowIndex - 1, staticCell_6.CellTemplate.ColIndex - 1].Locked = true;
                        sheetView.Cells[staticCell_6.CellTemplate.RowIndex - 1, staticCell_6.CellTemplate.ColIndex - 1].Text = "";
                        sheetView.Cells[staticCell_8.CellTemplate.RowIndex - 1, staticCell_8.CellTemplate.ColIndex - 1].Locked = true;
                        sheetView.Cells[staticCell_8.CellTemplate.RowIndex - 1, staticCell_8.CellTemplate.ColIndex - 1].Text = "";
                        sheetView.Cells[staticCell_9.CellTemplate.RowIndex - 1, staticCell_9.CellTemplate.ColIndex - 1].Locked = false;
                        sheetView.Cells[staticCell_9.CellTemplate.RowIndex - 1, staticCell_9.CellTemplate.ColIndex - 1].Text = "";
                        sheetView.Cells[staticCell_10.CellTemplate.RowIndex - 1, staticCell_10.CellTemplate.ColIndex - 1].Locked = false;
                        sheetView.Cells[staticCell_10.CellTemplate.RowIndex - 1, staticCell_10.CellTemplate.ColIndex - 1].Text = "";
                        sheetView.Cells[staticCell_11.CellTemplate.RowIndex - 1, staticCell_11.CellTemplate.ColIndex - 1].Locked = false;
                        sheetView.Cells[staticCell_11.CellTemplate.RowIndex - 1, staticCell_11.CellTemplate.ColIndex - 1].Text = "";
                    }
                    else
                    {
                        // With the first option unchecked, the second is forced on, so one option
                        // always stays selected. The lock states of the two groups are the reverse
                        // of the checked branch.
                        sheetView.Cells[staticCell_2.CellTemplate.RowIndex - 1, staticCell_2.CellTemplate.ColIndex - 1].Value = true;
                        sheetView.Cells[staticCell_3.CellTemplate.RowIndex - 1, staticCell_3.CellTemplate.ColIndex - 1].Locked = false;
                        sheetView.Cells[staticCell_3.CellTemplate.RowIndex - 1, staticCell_3.CellTemplate.ColIndex - 1].Text = "";
                        sheetView.Cells[staticCell_4.CellTemplate.RowIndex - 1, staticCell_4.CellTemplate.ColIndex - 1].Locked = false;
                        sheetView.Cells[staticCell_4.CellTemplate.RowIndex - 1, staticCell_4.CellTemplate.ColIndex - 1].Text = "";
                        sheetView.Cells[staticCell_5.CellTemplate.RowIndex - 1, staticCell_5.CellTemplate.ColIndex - 1].Locked = false;
                        sheetView.Cells[staticCell_5.CellTemplate.RowIndex - 1, staticCell_5.CellTemplate.ColIndex - 1].Text = "";
                        sheetView.Cells[staticCell_6.CellTemplate.RowIndex - 1, staticCell_6.CellTemplate.ColIndex - 1].Locked = false;
                        sheetView.Cells[staticCell_6.CellTemplate.RowIndex - 1, staticCell_6.CellTemplate.ColIndex - 1].Text = "";
                        sheetView.Cells[staticCell_8.CellTemplate.RowIndex - 1, staticCell_8.CellTemplate.ColIndex - 1].Locked = false;
                        sheetView.Cells[staticCell_8.CellTemplate.RowIndex - 1, staticCell_8.CellTemplate.ColIndex - 1].Text = "";
                        sheetView.Cells[staticCell_9.CellTemplate.RowIndex - 1, staticCell_9.CellTemplate.ColIndex - 1].Locked = true;
                        sheetView.Cells[staticCell_9.CellTemplate.RowIndex - 1, staticCell_9.CellTemplate.ColIndex - 1].Text = "";
                        sheetView.Cells[staticCell_10.CellTemplate.RowIndex - 1, staticCell_10.CellTemplate.ColIndex - 1].Locked = true;
                        sheetView.Cells[staticCell_10.CellTemplate.RowIndex - 1, staticCell_10.CellTemplate.ColIndex - 1].Text = "";
                        sheetView.Cells[staticCell_11.CellTemplate.RowIndex - 1, staticCell_11.CellTemplate.ColIndex - 1].Locked = true;
                        sheetView.Cells[staticCell_11.CellTemplate.RowIndex - 1, staticCell_11.CellTemplate.ColIndex - 1].Text = "";
                    }
                }

                // Mirror of the block above for the second option. The two blocks are independent
                // ifs, so both run only if both templates resolve to the same position.
                if (idxRow == staticCell_2.CellTemplate.RowIndex - 1 && idxCol == staticCell_2.CellTemplate.ColIndex - 1)
                {
                    bool status = ConvertHelpers.ConvertToBool(sheetView.Cells[staticCell_2.CellTemplate.RowIndex - 1, staticCell_2.CellTemplate.ColIndex - 1].Value);
                    if (status)
                    {
                        // Checking the second option gives the same lock layout as unchecking the
                        // first. Cells 3 to 8 are editable and cells 9 to 11 are locked.
                        sheetView.Cells[staticCell_1.CellTemplate.RowIndex - 1, staticCell_1.CellTemplate.ColIndex - 1].Value = false;
                        sheetView.Cells[staticCell_3.CellTemplate.RowIndex - 1, staticCell_3.CellTemplate.ColIndex - 1].Locked = false;
                        sheetView.Cells[staticCell_3.CellTemplate.RowIndex - 1, staticCell_3.CellTemplate.ColIndex - 1].Text = "";
                        sheetView.Cells[staticCell_4.CellTemplate.RowIndex - 1, staticCell_4.CellTemplate.ColIndex - 1].Locked = false;
                        sheetView.Cells[staticCell_4.CellTemplate.RowIndex - 1, staticCell_4.CellTemplate.ColIndex - 1].Text = "";
                        sheetView.Cells[staticCell_5.CellTemplate.RowIndex - 1, staticCell_5.CellTemplate.ColIndex - 1].Locked = false;
                        sheetView.Cells[staticCell_5.CellTemplate.RowIndex - 1, staticCell_5.CellTemplate.ColIndex - 1].Text = "";
                        sheetView.Cells[staticCell_6.CellTemplate.RowIndex - 1, staticCell_6.CellTemplate.ColIndex - 1].Locked = false;
                        sheetView.Cells[staticCell_6.CellTemplate.RowIndex - 1, staticCell_6.CellTemplate.ColIndex - 1].Text = "";
                        sheetView.Cells[staticCell_8.CellTemplate.RowIndex - 1, staticCell_8.CellTemplate.ColIndex - 1].Locked = false;
                        sheetView.Cells[staticCell_8.CellTemplate.RowIndex - 1, staticCell_8.CellTemplate.ColIndex - 1].Text = "";
                        sheetView.Cells[staticCell_9.CellTemplate.RowIndex - 1, staticCell_9.CellTemplate.ColIndex - 1].Locked = true;
                        sheetView.Cells[staticCell_9.CellTemplate.RowIndex - 1, staticCell_9.CellTemplate.ColIndex - 1].Text = "";
                        sheetView.Cells[staticCell_10.CellTemplate.RowIndex - 1, staticCell_10.CellTemplate.ColIndex - 1].Locked = true;
                        sheetView.Cells[staticCell_10.CellTemplate.RowIndex - 1, staticCell_10.CellTemplate.ColIndex - 1].Text = "";
                        sheetView.Cells[staticCell_11.CellTemplate.RowIndex - 1, staticCell_11.CellTemplate.ColIndex - 1].Locked = true;
                        sheetView.Cells[staticCell_11.CellTemplate.RowIndex - 1, staticCell_11.CellTemplate.ColIndex - 1].Text = "";
                    }
                    else
                    {
                        // Unchecking the second option re-checks the first and gives the layout of
                        // the first option's checked branch.
                        sheetView.Cells[staticCell_1.CellTemplate.RowIndex - 1, staticCell_1.CellTemplate.ColIndex - 1].Value = true;
                        sheetView.Cells[staticCell_3.CellTemplate.RowIndex - 1, staticCell_3.CellTemplate.ColIndex - 1].Locked = true;
                        sheetView.Cells[staticCell_3.CellTemplate.RowIndex - 1, staticCell_3.CellTemplate.ColIndex - 1].Text = "";
                        sheetView.Cells[staticCell_4.CellTemplate.RowIndex - 1, staticCell_4.CellTemplate.ColIndex - 1].Locked = true;
                        sheetView.Cells[staticCell_4.CellTemplate.RowIndex - 1, staticCell_4.CellTemplate.ColIndex - 1].Text = "";
                        sheetView.Cells[staticCell_5.CellTemplate.RowIndex - 1, staticCell_5.CellTemplate.ColIndex - 1].Locked = true;
                        sheetView.Cells[staticCell_5.CellTemplate.RowIndex - 1, staticCell_5.CellTemplate.ColIndex - 1].Text = "";
                        sheetView.Cells[staticCell_6.CellTemplate.RowIndex - 1, staticCell_6.CellTemplate.ColIndex - 1].Locked = true;
                        sheetView.Cells[staticCell_6.CellTemplate.RowIndex - 1, staticCell_6.CellTemplate.ColIndex - 1].Text = "";
                        sheetView.Cells[staticCell_8.CellTemplate.RowIndex - 1, staticCell_8.CellTemplate.ColIndex - 1].Locked = true;
                        sheetView.Cells[staticCell_8.CellTemplate.RowIndex - 1, staticCell_8.CellTemplate.ColIndex - 1].Text = "";
                        sheetView.Cells[staticCell_9.CellTemplate.RowIndex - 1, staticCell_9.CellTemplate.ColIndex - 1].Locked = false;
                        sheetView.Cells[staticCell_9.CellTemplate.RowIndex - 1, staticCell_9.CellTemplate.ColIndex - 1].Text = "";
                        sheetView.Cells[staticCell_10.CellTemplate.RowIndex - 1, staticCell_10.CellTemplate.ColIndex - 1].Locked = false;
                        sheetView.Cells[staticCell_10.CellTemplate.RowIndex - 1, staticCell_10.CellTemplate.ColIndex - 1].Text = "";
                        sheetView.Cells[staticCell_11.CellTemplate.RowIndex - 1, staticCell_11.CellTemplate.ColIndex - 1].Locked = false;
                        sheetView.Cells[staticCell_11.CellTemplate.RowIndex - 1, staticCell_11.CellTemplate.ColIndex - 1].Text = "";
                    }
                }
            }
            catch (Exception ex) { HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex); throw ex; }
        }

        /// <summary>
        /// Opens the attachment workbook Bang_Ke_01_1_HT.xls through GeneralFunctions.ShowBangKe.
        /// This happens only when the active cell is at zero-based row 2, column 2. Errors are
        /// logged and swallowed, unlike in ButtonClick_0, so the caller never sees a failure.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // The position comes from the spread's active sheet and active cell, not from
                // arguments, so the check depends on the current selection.
                int idxColumn = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int idxRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                if (idxRow == 2 && idxColumn == 2)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_01_1_HT.xls");
                }
            }
            catch (Exception ex) { HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Same pattern as ButtonClick_1, for Bang_Ke_01_2_HT.xls at active cell row 2, column 2.
        /// Errors are logged and not rethrown.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int idxColumn = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int idxRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                if (idxRow == 2 && idxColumn == 2)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_01_2_HT.xls");
                }
            }
            catch (Exception ex) { HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Same pattern, for Bang_Ke_01_3a_HT.xls at active cell row 2, column 2.
        /// </summary>
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int idxColumn = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int idxRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                if (idxRow == 2 && idxColumn == 2)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_01_3a_HT.xls");
                }
            }
            catch (Exception ex) { HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Same pattern, for Bang_Ke_01_3b_HT.xls at active cell row 2, column 2.
        /// </summary>
        public void ButtonClick_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int idxColumn = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int idxRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                if (idxRow == 2 && idxColumn == 2)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_01_3b_HT.xls");
                }
            }
            catch (Exception ex) { HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Same pattern, for Bang_Ke_01_4_HT.xls. Here the trigger is row 0, column 2, not row 2 as
        /// in the other handlers.
        /// </summary>
        public void ButtonClick_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int idxColumn = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int idxRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                if (idxRow == 0 && idxColumn == 2)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_01_4_HT.xls");
                }
            }
            catch (Exception ex) { HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex); }
        }


        /// <summary>
        /// Replaces the comboQuy field with a fresh combo cell type. Its entries are "Q1" to "Q4".
        /// </summary>
        private void initComboboxQuy()
        {
            comboQuy = new ComboBoxCellType();
            String[] itemsName = new String[4];
            // Loop index i runs from 1 to 4 and fills slot i - 1, so i = 1 writes "Q1" at index 0
            // and i = 4 writes "Q4" at index 3.
            for (int i = 1; i <= 4; i++)
            {
                itemsName[i - 1] = "Q" + i;
            }
            // The same array serves as ItemData and Items, so the stored value of a choice equals
            // its displayed text.
            comboQuy.ItemData = itemsName;
            comboQuy.Items = itemsName;
        }
        /// <summary>
        /// Replaces the comboThang field with a combo cell type listing months "1" to "12" without
        /// leading zeros. The array is shared by ItemData and Items as in the quarter combo.
        /// </summary>
        private void initComboboxThang()
        {
            comboThang = new ComboBoxCellType();
            String[] itemsName = new String[12];
            for (int i = 1; i <= 12; i++)
            {
                // Slot i - 1 gets the plain number, so index 0 holds "1" and index 11 holds "12".
                itemsName[i - 1] = (i).ToString();
            }
            comboThang.ItemData = itemsName;
            comboThang.Items = itemsName;
        }

        /// <summary>
        /// Overwrites the code and name of the tax office where the return is filed with the
        /// managing office values from PeriodInfo. It does this before export. The paths are
        /// relative to xmlNode, so xmlNode must be the parent of HSoKhaiThue.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // SelectSingleNode returns null when a path is absent, and the null checks below
                // then skip that field silently.
                XmlNode nodeMaCQT = xmlNode.SelectSingleNode("HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/maCQTNoiNop");
                XmlNode nodeTenCQT = xmlNode.SelectSingleNode("HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/tenCQTNoiNop");

                // InnerText replaces any existing content of the node. It does not append.
                if (nodeMaCQT != null) nodeMaCQT.InnerText = PeriodInfo.maCQTQuanLy;
                if (nodeTenCQT != null) nodeTenCQT.InnerText = PeriodInfo.tenCQTQuanLy;

            }
            catch (Exception ex) { HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex); }
        }

        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
        }

        /// <summary>
        /// Runs the Validate_* routines in a fixed order, passing the same levelWarning dictionary
        /// to each. The method returns true whenever all of them finish without throwing. Any
        /// return value they have is ignored. An exception from any routine stops the later ones,
        /// and it is logged and rethrown.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_3a(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_3b(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_5(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex) { HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex); throw ex; }
        }
    }
}
