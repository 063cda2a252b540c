using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace HTKK
{
    public partial class WinSpreadProcess
    {
        /// <summary>
        /// Writes one value of the declaration to the sheet. iRow and iCol are 1-based, as in the
        /// templates; values below 1 are ignored. The control type says how the stored text
        /// becomes the cell value: "2" a checkbox, "14" a date, "96" a time, "94" a date and time,
        /// "19" a month, "16" a number; any other type is written as it is.
        /// </summary>
        public static void fpSpBindDataCell(SheetView sView, int iRow, int iCol, string controlType, string value)
        {
            try
            {
                if (iRow < 1 || iCol < 1) return;
                Cell cell = sView.Cells[iRow - 1, iCol - 1];
                switch (controlType)
                {
                    case "2":
                        cell.Value = value != null && (value.ToUpper() == "TRUE" || value == "1" || value.ToUpper() == "X");
                        break;
                    case "14":
                        cell.Value = HTKKFormater.toDateDDMMYYYY(value);
                        break;
                    case "96":
                        cell.Value = HTKKFormater.toTimeHHMMSS(value);
                        break;
                    case "94":
                        cell.Value = HTKKFormater.toDateAndTimeDDMMYYYYHHMMSS(value);
                        break;
                    case "19":
                        cell.Value = HTKKFormater.toDateMMYYYY(value);
                        break;
                    case "16":
                        // A number is stored as a number so the sheet's formulas add it up. A
                        // decimal comma is read as a point, so "12,5" gives 12.5.
                        // What a user typed in an open cell replaces the formula it had.
                        double number;
                        if (!cell.Locked) cell.Formula = "";
                        if (string.IsNullOrEmpty(value))
                            cell.Value = null;
                        else if (double.TryParse(value.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                            cell.Value = number;
                        else
                            cell.Value = value;
                        break;
                    default:
                        cell.Value = value;
                        break;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Gives a static cell of the template the cell type of its control type and keeps the
        /// colour the template gives it, which the checks restore (ResetColorCellDefault).
        /// </summary>
        public static void fpSpFormatCellTemplate(SheetView sView, HTKKCMCCellInfo cellInfo)
        {
            try
            {
                fpSpFormatCell(sView, cellInfo.CellTemplate.RowIndex, cellInfo.CellTemplate.ColIndex, cellInfo);
                if (cellInfo.Validate != null && cellInfo.CellTemplate.RowIndex > 0 && cellInfo.CellTemplate.ColIndex > 0)
                    cellInfo.Validate.ColorDefault = sView.Cells[cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1].BackColor;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same for a column of a table, on its template row iRow (1-based).
        /// </summary>
        public static void fpSpFormatTableCell(SheetView sView, int iRow, HTKKCMCTableCellInfo cellInfo)
        {
            try
            {
                fpSpFormatCell(sView, iRow, cellInfo.CellTemplate.ColIndex, cellInfo);
                if (cellInfo.Validate != null && iRow > 0 && cellInfo.CellTemplate.ColIndex > 0)
                    cellInfo.Validate.ColorDefault = sView.Cells[iRow - 1, cellInfo.CellTemplate.ColIndex - 1].BackColor;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        // The cell types of BindDataLarge: a checkbox, or a mask with '.' for the digits not yet
        // typed; a number as the business classes make one (InsertNumberCell: decimals as many as
        // the default value has after its ',', within the check's limits), so a number typed in
        // is a number to the formulas; a button captioned with the default value (as
        // SetCellAfterExportExcel gives it); the drop-down lists whose chosen text cellChange turns
        // back into a code, filled from their catalogues. Other control types keep the type of the
        // template, a table cell becomes a text cell.
        private static void fpSpFormatCell(SheetView sView, int iRow, int iCol, HTKKCMCCell cellInfo)
        {
            if (iRow < 1 || iCol < 1) return;
            string mask = null;
            string defaultValue = cellInfo.DefaultValue;
            switch (cellInfo.Controltype)
            {
                case "16":
                    TAX.HTKK.Business.GeneralFunctions.InsertNumberCell(sView, iRow, iCol, defaultValue, cellInfo.Validate, defaultValue);
                    return;
                case "2":
                    sView.Cells[iRow - 1, iCol - 1].CellType = new CheckBoxCellType();
                    return;
                case "15":
                    ButtonCellType buttonType = new ButtonCellType();
                    buttonType.Text = defaultValue;
                    buttonType.ShadowSize = 0;
                    buttonType.TextColor = System.Drawing.Color.Blue;
                    sView.Cells[iRow - 1, iCol - 1].CellType = buttonType;
                    return;
                case "8": // Cơ quan thuế cấp Cục
                    WinInsertComboxKey(sView, iRow, iCol, HTKKWinDictionaryDiaDanh.CoQuanThueCapCuc);
                    return;
                case "9": // Cơ quan thuế quản lý
                    WinInsertCombox(sView, iRow, iCol, HTKKWinDictionaryDiaDanh.CoQuanThueQuanLy);
                    return;
                case "100": // Tỉnh/Thành phố mới; its ward child lists the wards of the saved province
                    WinInsertComboxKey(sView, iRow, iCol, HTKKWinDictionaryDiaDanh.dicTinhTPMoi);
                    HTKKCMCCellInfo tinh = cellInfo as HTKKCMCCellInfo;
                    if (tinh != null && tinh.ChildCell != null && HTKKWinDictionaryDiaDanh.dicTinhTPMoi.ContainsKey(tinh.Value ?? ""))
                        WinInsertCombox(sView, tinh.ChildCell.RowIndex, tinh.ChildCell.ColIndex, HTKKWinDictionaryDiaDanh.getDanhMucPhuongXaMoi(HTKKWinDictionaryDiaDanh.dicTinhTPMoi[tinh.Value]));
                    return;
                case "35": // Thuế bảo vệ môi trường
                    WinInsertCombox(sView, iRow, iCol, GetDanhMuc("GetDMThueBVMT"));
                    return;
                case "37": // Ngành nghề kinh doanh
                    WinInsertCombox(sView, iRow, iCol, GetDanhMuc("GetDMNganhNgheKD"));
                    return;
                case "84": // Thuế suất GTGT tính trên doanh thu
                    WinInsertCombox(sView, iRow, iCol, GetDMThueSuatGTGT("71"));
                    return;
                case "69": // Loại hóa đơn
                    WinInsertCombox(sView, iRow, iCol, GetDanhMuc("GetDMHoaDon"));
                    return;
                case "14": mask = "00/00/0000"; break;
                case "96": mask = "00:00:00"; break;
                case "94": mask = "00/00/0000 00:00:00"; break;
                case "19": mask = "00/0000"; break;
                case "109": mask = "0000"; break;
                default:
                    // A table's row cells all carry a type (UpdateObjectValue, SetValueRow read it): text.
                    if (cellInfo is HTKKCMCTableCellInfo) sView.Cells[iRow - 1, iCol - 1].CellType = new TextCellType();
                    return;
            }
            MaskCellType maskCellType = new MaskCellType();
            maskCellType.Mask = mask;
            maskCellType.MaskChar = '.';
            sView.Cells[iRow - 1, iCol - 1].CellType = maskCellType;
        }

        /// <summary>
        /// Replaces the drop-down list of a cell (1-based position) with these values and clears
        /// the cell, so no value of the former list stays.
        /// </summary>
        public static void WinInsertCombox(SheetView sView, int iRow, int iCol, string[] Values)
        {
            try
            {
                if (iCol >= 1 && iRow >= 1)
                {
                    ComboBoxCellType comboType = new ComboBoxCellType();
                    comboType.Items = Values;
                    sView.Cells[iRow - 1, iCol - 1].CellType = comboType;
                    sView.Cells[iRow - 1, iCol - 1].Text = "";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same for a catalogue of code to name: the list shows the names and the cell gets the
        /// text given. With itemData the codes go along as the list's ItemData.
        /// </summary>
        public static void WinInsertCombox(SheetView sView, int iRow, int iCol, Dictionary<string, string> Values, string text = "", bool itemData = false)
        {
            try
            {
                if (iCol >= 1 && iRow >= 1)
                {
                    ComboBoxCellType comboType = new ComboBoxCellType();
                    comboType.Items = Values == null ? new string[0] : Values.Values.ToArray();
                    if (itemData)
                        comboType.ItemData = Values == null ? new string[0] : Values.Keys.ToArray();
                    sView.Cells[iRow - 1, iCol - 1].CellType = comboType;
                    sView.Cells[iRow - 1, iCol - 1].Text = text;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same for a catalogue keyed by the text shown (name to code): the list shows the keys.
        /// </summary>
        public static void WinInsertComboxKey(SheetView sView, int iRow, int iCol, Dictionary<string, string> Values)
        {
            WinInsertCombox(sView, iRow, iCol, Values == null ? new string[0] : Values.Keys.ToArray());
        }

        /// <summary>
        /// Danh mục tài nguyên: the resource catalogue of the period, code to name (DMKhoangSan).
        /// </summary>
        public static Dictionary<string, string> DMTaiNguyen()
        {
            return DMKhoangSan();
        }

        /// <summary>
        /// Ticks, in the appendix list of the period dialog, the appendices that are worked on:
        /// row i stands for the Sheet node elemList[i] and is ticked when its sheet is in dicSheet
        /// (WinSettings.DicSheet when null). The "all" box is ticked when every row is.
        /// </summary>
        public static void BindDataToPhuLucSpread(SheetView sView, XmlNodeList elemList, CheckBox chkAll, Dictionary<string, int> dicSheet)
        {
            try
            {
                if (dicSheet == null) dicSheet = WinSettings.DicSheet;
                bool all = elemList.Count > 0;
                for (int i = 0; i < elemList.Count; i++)
                {
                    string sheetName = elemList[i].Attributes["SheetName"] == null ? "" : elemList[i].Attributes["SheetName"].Value;
                    bool chon = dicSheet != null && dicSheet.ContainsKey(sheetName);
                    sView.Cells[i, 0].Value = chon;
                    all = all && chon;
                }
                if (chkAll != null) chkAll.Checked = all;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
