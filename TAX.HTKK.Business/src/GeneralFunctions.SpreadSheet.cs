using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Static helpers of the business forms that work on sheets, tables, rows and cells. Rows and
    /// columns passed in are 1-based unless a member says otherwise, as in the template
    /// (CellTemplate.RowIndex/ColIndex); Cells[] is 0-based.
    /// </summary>
    public static partial class GeneralFunctions
    {
        #region Cell values

        /// <summary>
        /// The value of a 1-based cell as the data file keeps it: a checkbox ("2") gives
        /// "True"/"False", a number ("16" or "NumberCellType") its raw value, any other type what
        /// ConvertHelpers.ConvertCellValueToText reads (the raw value of a number cell, else the
        /// displayed text).
        /// </summary>
        public static string GetValueCustom(SheetView sView, int row, int col, string controlType)
        {
            try
            {
                Cell cell = sView.Cells[row - 1, col - 1];
                switch (controlType)
                {
                    case "2":
                        return ConvertHelpers.ConvertToBool(cell.Value).ToString();
                    case "16":
                    case "NumberCellType":
                        return ConvertHelpers.ConvertToString(cell.Value);
                    default:
                        return ConvertHelpers.ConvertCellValueToText(sView, row - 1, col - 1);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return "";
            }
        }

        /// <summary>
        /// GetValueCustom for the barcode: a ticked checkbox gives "x" and an empty one "", as the
        /// table part of the barcode writes them.
        /// </summary>
        public static string GetValueCustomMV(SheetView sView, int row, int col, string controlType)
        {
            string value = GetValueCustom(sView, row, col, controlType);
            if (controlType == "2")
                value = value == "True" ? "x" : "";
            return value;
        }

        /// <summary>
        /// The value of a 1-based cell as the export XML takes it: checkbox "1"/"0", dates
        /// yyyy-MM-dd, month yyyy-MM, date and time yyyy-MM-ddTHH:mm:ss, numbers with a decimal
        /// point and as many decimals as the default value ("0,00" gives two); otherwise the text.
        /// </summary>
        public static string GetValueExportXML(SheetView sView, string controlType, int row, int col, string defaultValue, string sheetName)
        {
            try
            {
                Cell cell = sView.Cells[row - 1, col - 1];
                string text = ConvertHelpers.ConvertToString(cell.Text).Trim();
                DateTime date;
                switch (controlType)
                {
                    case "2":
                        return ConvertHelpers.ConvertToBool(cell.Value) ? "1" : "0";
                    case "14":
                        if (DateTime.TryParseExact(text, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                            return date.ToString("yyyy-MM-dd");
                        return "";
                    case "19":
                        if (DateTime.TryParseExact(text, "MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                            return date.ToString("yyyy-MM");
                        return "";
                    case "94":
                        if (DateTime.TryParseExact(text, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                            return date.ToString("yyyy-MM-ddTHH:mm:ss");
                        return "";
                    case "16":
                        int decimals = 0;
                        if (defaultValue != null && defaultValue.IndexOf(",") >= 0)
                            decimals = defaultValue.Length - defaultValue.IndexOf(",") - 1;
                        double number = ConvertHelpers.ConvertToDouble(cell.Value);
                        return Math.Round(number, decimals).ToString(CultureInfo.InvariantCulture);
                    default:
                        return text;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name + " " + sheetName, ex);
                return "";
            }
        }

        /// <summary>
        /// The value of a 1-based cell of an imported Excel sheet. A checkbox keeps its text ("x",
        /// "X", "0" or ""), which the import maps itself; other types are read as
        /// ConvertHelpers.GetValueImportExcel reads them, and an empty one gives the default value.
        /// </summary>
        public static string GetValueImport(SheetView sView, string controlType, int row, int col, string defaultValue)
        {
            try
            {
                if (controlType == "2")
                    return sView.Cells[row - 1, col - 1].Text;
                string value = ConvertHelpers.GetValueImportExcel(sView, row - 1, col - 1, controlType);
                if (string.IsNullOrEmpty(value))
                    value = defaultValue;
                return value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// The value of the cell named like "M_65", as text.
        /// </summary>
        public static string GetValue(SheetView sView, string cellId)
        {
            int[] cell = ArrayCellId(cellId);
            return ConvertHelpers.ConvertToString(sView.Cells[cell[1], cell[0]].Value);
        }

        /// <summary>
        /// The value of a 1-based cell, as text.
        /// </summary>
        public static string GetValue(SheetView sView, int row, int col)
        {
            return ConvertHelpers.ConvertToString(sView.Cells[row - 1, col - 1].Value);
        }

        /// <summary>
        /// The value of the cell named like "E_23".
        /// </summary>
        public static object GetObjectValue(SheetView sView, string cellId)
        {
            int[] cell = ArrayCellId(cellId);
            return sView.Cells[cell[1], cell[0]].Value;
        }

        /// <summary>
        /// The code/name pairs of the combobox in a 1-based cell: ItemData as key, Items as value.
        /// A cell that is no combobox gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, string> GetDMFromCombobox(SheetView sView, int row, int col)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            try
            {
                ComboBoxCellType combo = sView.Cells[row - 1, col - 1].CellType as ComboBoxCellType;
                if (combo == null || combo.Items == null)
                    return dic;
                for (int i = 0; i < combo.Items.Length; i++)
                {
                    string key = combo.ItemData != null && i < combo.ItemData.Length ? combo.ItemData[i] : combo.Items[i];
                    if (!dic.ContainsKey(key))
                        dic.Add(key, combo.Items[i]);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return dic;
        }

        public static bool IsNumeric(this string value)
        {
            double number;
            return double.TryParse(value, out number);
        }

        /// <summary>
        /// A citizen ID (12 digits) or an old ID card number (9 digits).
        /// </summary>
        public static bool checkCCCD_CMND(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;
            return Regex.IsMatch(value.Trim(), "^([0-9]{9}|[0-9]{12})$");
        }

        public static List<string> SplitString2(this string value, string separator)
        {
            List<string> list = new List<string>();
            if (value == null)
                return list;
            list.AddRange(value.Split(new string[] { separator }, StringSplitOptions.None));
            return list;
        }

        /// <summary>
        /// The key of a pair of values, e.g. a tax code and a year.
        /// </summary>
        public static string FormatKey(string value1, string value2)
        {
            return value1 + "_" + value2;
        }

        public static string GetStrByLengh(string strInput, int strLengh)
        {
            return HTKKFile.GetStrByLengh(strInput, strLengh);
        }

        /// <summary>
        /// Drops every character that is not a letter, a digit, a space or one of . , - _ /
        /// (invisible marks and symbols pasted from Excel).
        /// </summary>
        public static string RemoveSpecialCharactersUnicode(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            return Regex.Replace(value, @"[^\p{L}\p{M}\p{N}\s\.,\-_/]", "");
        }

        /// <summary>
        /// One line of the large-data error log: sheet, section, row number and message.
        /// </summary>
        public static void LogErrorBigData(string sheetName, string section, string message, string rowSTT)
        {
            HTKKFile.LogErrorBigData(string.Format("[{0} - {1}: {2}] {3}", sheetName, section, rowSTT, message));
        }

        #endregion

        #region Locking and formatting cells

        /// <summary>
        /// Locks or unlocks a 1-based cell (unlocks when no flag is given). A cell that is locked
        /// with isDelete is emptied: a number cell goes back to 0, any other cell to no value.
        /// </summary>
        public static void LockUnLockCol(SheetView sView, int row, int col, bool isLock = false, bool isDelete = false)
        {
            try
            {
                Cell cell = sView.Cells[row - 1, col - 1];
                cell.Locked = isLock;
                if (isLock && isDelete)
                {
                    if (cell.CellType is NumberCellType)
                        cell.Value = 0;
                    else
                        cell.Value = null;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Locks or unlocks a 1-based cell; with isDelete the cell takes valueDefault.
        /// </summary>
        public static void LockUnLockCol2(SheetView sView, int row, int col, bool isLock, bool isDelete, object valueDefault)
        {
            try
            {
                sView.Cells[row - 1, col - 1].Locked = isLock;
                if (isDelete)
                    sView.Cells[row - 1, col - 1].Value = valueDefault;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// LockUnLockCol for several 1-based columns of one 1-based row.
        /// </summary>
        public static void LockUnLockCols(SheetView sView, int row, List<int> cols, bool isLock, bool isDelete)
        {
            for (int i = 0; i < cols.Count; i++)
            {
                LockUnLockCol(sView, row, cols[i], isLock, isDelete);
            }
        }

        /// <summary>
        /// LockUnLockCol for the given 1-based columns on every data row of a table. With
        /// isUpdateInfo the rows are then copied back into the table info, so emptied cells are
        /// emptied there too.
        /// </summary>
        public static void LockUnLockColsInTable(SheetView sView, HTKKCMCTableInfo table, List<int> cols, bool isLock = false, bool isDelete = false, bool isUpdateInfo = false)
        {
            try
            {
                int rowStart = table.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    for (int j = 0; j < cols.Count; j++)
                    {
                        LockUnLockCol(sView, rowStart + i, cols[j], isLock, isDelete);
                    }
                    if (isUpdateInfo)
                        UpdateFromSViewToSInfo(sView, rowStart + i, -1, table.RowsInfo, table);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// LockUnLockCol for every static cell of the sheet whose 1-based row lies from fromRow to
        /// toRow.
        /// </summary>
        public static void lockUnlockMultiCellsStatic(SheetView sView, HTKKCMCSheetInfo sInfo, int fromRow, int toRow, bool isLock, bool isDelete)
        {
            try
            {
                foreach (HTKKCMCCellInfo cell in sInfo.StaticCells)
                {
                    if (cell.CellTemplate == null)
                        continue;
                    if (cell.CellTemplate.RowIndex >= fromRow && cell.CellTemplate.RowIndex <= toRow)
                        LockUnLockCol(sView, cell.CellTemplate.RowIndex, cell.CellTemplate.ColIndex, isLock, isDelete);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Locks or unlocks a 0-based cell.
        /// </summary>
        public static void ChangeLockedCell(SheetView sView, int rowIndex, int columnIndex, bool valueChange)
        {
            try
            {
                sView.Cells[rowIndex, columnIndex].Locked = valueChange;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets the lock of a 0-based cell and then either its formula or, with no formula, its
        /// value (the formula is cleared).
        /// </summary>
        public static void ChangeValueCell(SheetView sView, int row, int col, bool isLock, string formula = "", object value = null)
        {
            try
            {
                Cell cell = sView.Cells[row, col];
                cell.Locked = isLock;
                if (!string.IsNullOrEmpty(formula))
                {
                    cell.Formula = formula;
                }
                else
                {
                    cell.Formula = "";
                    cell.Value = value;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Re-applies the locks that follow from the declaration itself: on every sheet of the
        /// declaration (or only on the sheet of the active cell when row and col are given), the
        /// static and table cells that carry a formula are locked, since they are computed.
        /// </summary>
        public static void checkLockUnLockCells(HTKKCMCToKhaiInfo ToKhaiInfo, FpSpread winFpSpread, int row = -1, int col = -1)
        {
            try
            {
                for (int s = 0; s < ToKhaiInfo.SheetInfos.Count && s < winFpSpread.Sheets.Count; s++)
                {
                    if (row >= 0 && col >= 0 && s != winFpSpread.ActiveSheetIndex)
                        continue;
                    HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[s];
                    if (sInfo == null)
                        continue;
                    SheetView sView = winFpSpread.Sheets[s];
                    foreach (HTKKCMCCellInfo cell in sInfo.StaticCells)
                    {
                        if (cell.CellTemplate == null)
                            continue;
                        if (!string.IsNullOrEmpty(sView.Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Formula))
                            sView.Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Locked = true;
                    }
                    foreach (HTKKCMCTableInfo table in sInfo.Tables)
                    {
                        int rowStart = table.Location.DataLocationTemplateRowStart;
                        for (int i = 0; i < table.RowsValues.Count; i++)
                        {
                            foreach (HTKKCMCTableCellInfo cell in table.RowsInfo.Cells)
                            {
                                if (!string.IsNullOrEmpty(sView.Cells[rowStart + i - 1, cell.CellTemplate.ColIndex - 1].Formula))
                                    sView.Cells[rowStart + i - 1, cell.CellTemplate.ColIndex - 1].Locked = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Number format of amount cells by currency: a VND (or empty) currency shows whole
        /// numbers, any other currency two decimals. cellIds are names like "AV_77" joined by
        /// "###".
        /// </summary>
        public static void changFormatCell(SheetView sView, string cellIds, string maLoaiTien)
        {
            try
            {
                int decimalPlaces = (string.IsNullOrEmpty(maLoaiTien) || maLoaiTien.Trim() == "VND") ? 0 : 2;
                List<string> ids = SplitString2(cellIds, "###");
                for (int i = 0; i < ids.Count; i++)
                {
                    if (string.IsNullOrEmpty(ids[i]))
                        continue;
                    int[] cellId = ArrayCellId(ids[i]);
                    Cell cell = sView.Cells[cellId[1], cellId[0]];
                    NumberCellType old = cell.CellType as NumberCellType;
                    NumberCellType numberCellType = new NumberCellType();
                    numberCellType.DecimalPlaces = decimalPlaces;
                    numberCellType.DecimalSeparator = ",";
                    numberCellType.Separator = ".";
                    numberCellType.ShowSeparator = true;
                    numberCellType.NegativeFormat = NegativeFormat.Parentheses;
                    if (old != null)
                    {
                        numberCellType.MinimumValue = old.MinimumValue;
                        numberCellType.MaximumValue = old.MaximumValue;
                        numberCellType.NegativeFormat = old.NegativeFormat;
                    }
                    cell.CellType = numberCellType;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Makes a 1-based cell a number cell with the decimals of format ("0" none, "0,00" two,
        /// "0,000000" six) and the limits of the cell's Validate, and writes value into it.
        /// </summary>
        public static void InsertNumberCell(SheetView sView, int row, int col, string value, HTKKCMCValidate validate, string format)
        {
            try
            {
                NumberCellType numberCellType = new NumberCellType();
                numberCellType.DecimalPlaces = 0;
                if (format != null && format.IndexOf(",") >= 0)
                    numberCellType.DecimalPlaces = format.Length - format.IndexOf(",") - 1;
                numberCellType.DecimalSeparator = ",";
                numberCellType.Separator = ".";
                numberCellType.ShowSeparator = true;
                numberCellType.NegativeFormat = NegativeFormat.Parentheses;
                if (validate != null)
                {
                    numberCellType.MaximumValue = (double)getMaxNumber(validate.MaxValue);
                    numberCellType.MinimumValue = (double)getMinNumber(validate.MinValue);
                }
                sView.Cells[row - 1, col - 1].CellType = numberCellType;
                sView.Cells[row - 1, col - 1].Value = ConvertHelpers.ConvertToDouble(value);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Makes a 1-based cell a drop-down of the names of dic (its keys are the codes). With
        /// deleteText the cell is emptied as well.
        /// </summary>
        public static void InsertCombobox(SheetView sView, int row, int col, Dictionary<string, string> dic, bool deleteText)
        {
            try
            {
                ComboBoxCellType combo = new ComboBoxCellType();
                combo.Items = dic.Values.ToArray();
                combo.ItemData = dic.Keys.ToArray();
                combo.Editable = false;
                sView.Cells[row - 1, col - 1].CellType = combo;
                if (deleteText)
                    sView.Cells[row - 1, col - 1].Value = null;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// An editable drop-down in a 0-based cell: the user may type and the list completes it.
        /// </summary>
        public static void ComboAutocomplete(SheetView sView, int row, int col, Dictionary<string, string> dic)
        {
            try
            {
                ComboBoxCellType combo = new ComboBoxCellType();
                combo.Items = dic.Values.ToArray();
                combo.ItemData = dic.Keys.ToArray();
                combo.Editable = true;
                sView.Cells[row, col].CellType = combo;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Shows text in a 1-based cell as a link to path: blue, locked, with the path as its note.
        /// </summary>
        public static void InsertHyperLink(SheetView sView, int row, int col, string text, string path)
        {
            try
            {
                Cell cell = sView.Cells[row - 1, col - 1];
                cell.CellType = new TextCellType();
                cell.Value = text;
                cell.ForeColor = Color.Blue;
                cell.Note = path;
                cell.Locked = true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Puts a button with the given caption into a 1-based cell.
        /// </summary>
        public static void setButton(SheetView sView, int row, int col, string text)
        {
            try
            {
                ButtonCellType button = new ButtonCellType();
                button.Text = text;
                sView.Cells[row - 1, col - 1].CellType = button;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Gives a 1-based period cell the mask of the period type (Y "0000", Q "0/0000",
        /// M "00/0000", D "00/00/0000") and empties it.
        /// </summary>
        public static void SetCellTypeTheoKieuKy(SheetView sView, string maKieuKy, int row, int col)
        {
            try
            {
                MaskCellType maskType = new MaskCellType();
                maskType.MaskChar = '.';
                switch (maKieuKy)
                {
                    case "Y":
                        maskType.Mask = "0000";
                        break;
                    case "Q":
                        maskType.Mask = "0/0000";
                        break;
                    case "M":
                        maskType.Mask = "00/0000";
                        break;
                    case "D":
                        maskType.Mask = "00/00/0000";
                        break;
                }
                sView.Cells[row - 1, col - 1].Text = "";
                sView.Cells[row - 1, col - 1].ResetCellType();
                sView.Cells[row - 1, col - 1].CellType = maskType;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets the height of a 1-based row, or fits it to its text when no height is given.
        /// </summary>
        public static void SetRowHeight(SheetView sView, int row, int height = 0)
        {
            try
            {
                Row r = sView.Rows[row - 1];
                if (height > 0)
                    r.Height = height;
                else
                    r.Height = r.GetPreferredHeight();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hides the 0-based rows fromRow to toRow, both included.
        /// </summary>
        public static void setHindenRow(SheetView sView, int fromRow, int toRow)
        {
            for (int i = fromRow; i <= toRow; i++)
            {
                sView.Rows[i].Visible = false;
            }
        }

        /// <summary>
        /// Colours a sheet tab by warning level: 2 pink, 1 yellow, otherwise white.
        /// </summary>
        public static void SetTabStripColor(SheetView sView, int sheetIndex, int level)
        {
            if (level == 2)
                sView.FpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
            else if (level == 1)
                sView.FpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
            else
                sView.FpSpread.TabStrip[sheetIndex].BackColor = Color.White;
        }

        /// <summary>
        /// Saves the cell type and value of every cell of the sheet's template, static cells and
        /// table rows alike, in ConvertHelpers._dicCellType_01_1_KHBS under
        /// "sheetIndex_row_col" (1-based row and column), so that the supplementary declaration
        /// report can format them as the sheet showed them.
        /// </summary>
        public static void SaveAllCellTypeOfSheet(SheetView sView, HTKKCMCSheetInfo sInfo, int sheetIndex = 0)
        {
            try
            {
                if (ConvertHelpers._dicCellType_01_1_KHBS == null)
                    ConvertHelpers._dicCellType_01_1_KHBS = new Dictionary<string, CellTypeKHBS>();
                foreach (HTKKCMCCellInfo cell in sInfo.StaticCells)
                {
                    if (cell.CellTemplate == null)
                        continue;
                    SaveCellType(sView, sheetIndex, cell.CellTemplate.RowIndex, cell.CellTemplate.ColIndex);
                }
                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    int rowStart = table.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        foreach (HTKKCMCTableCellInfo cell in table.RowsInfo.Cells)
                        {
                            SaveCellType(sView, sheetIndex, rowStart + i, cell.CellTemplate.ColIndex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private static void SaveCellType(SheetView sView, int sheetIndex, int row, int col)
        {
            CellTypeKHBS item = new CellTypeKHBS();
            item.sheetIndex = sheetIndex;
            item.row = row;
            item.col = col;
            item.iCellType = sView.Cells[row - 1, col - 1].CellType;
            item.value = sView.Cells[row - 1, col - 1].Value;
            ConvertHelpers._dicCellType_01_1_KHBS[sheetIndex + "_" + row + "_" + col] = item;
        }

        #endregion

        #region Tables and rows

        /// <summary>
        /// The index of the table that holds a 1-based row: its header rows or its data rows. -1
        /// when the row lies in no table.
        /// </summary>
        public static int DetectIndexOfTable(HTKKCMCSheetInfo sInfo, int row)
        {
            for (int i = 0; i < sInfo.Tables.Count; i++)
            {
                HTKKCMCTableInfo table = sInfo.Tables[i];
                int rowStart = table.Location.DataLocationTemplateRowStart;
                if (table.Header != null)
                {
                    foreach (HTKKCMCCellInfo cell in table.Header.StaticCells)
                    {
                        if (cell.CellTemplate != null && cell.CellTemplate.RowIndex < rowStart)
                            rowStart = cell.CellTemplate.RowIndex;
                    }
                }
                if (row >= rowStart && row < table.Location.DataLocationTemplateRowStart + table.RowsValues.Count)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// For the export of very large sheets: the section element of each table mapped to
        /// {root element, section element, row element}, read from the table path.
        /// </summary>
        public static Dictionary<string, string[]> getTableFromSInfo(HTKKCMCSheetInfo sInfo)
        {
            Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
            foreach (HTKKCMCTableInfo table in sInfo.Tables)
            {
                if (string.IsNullOrEmpty(table.TablePath) || dic.ContainsKey(table.TableName))
                    continue;
                string[] parts = table.TablePath.Trim('/').Split('/');
                int idx = Array.IndexOf(parts, table.TableName);
                if (idx < 0)
                    idx = parts.Length - 2;
                if (idx < 1)
                    continue;
                string rowName = idx + 1 < parts.Length ? parts[idx + 1] : parts[parts.Length - 1];
                dic.Add(table.TableName, new string[] { parts[idx - 1], table.TableName, rowName });
            }
            return dic;
        }

        /// <summary>
        /// The 1-based sheet column of the row cell whose path is given.
        /// </summary>
        public static int GetColFromPath_Dinamic(HTKKCMCTableInfo table, string path)
        {
            TableCellExactPathMatcher matcher = new TableCellExactPathMatcher();
            matcher.path = path;
            HTKKCMCTableCellInfo cell = table.RowsInfo.Cells.Find(matcher.MatchTableCellExactPath);
            return cell == null ? -1 : cell.CellTemplate.ColIndex;
        }

        /// <summary>
        /// The position in RowValue of the row cell whose path is given.
        /// </summary>
        public static int GetIndexColFromPath_Dinamic(HTKKCMCTableInfo table, string path)
        {
            TableCellPathMatcher matcher = new TableCellPathMatcher();
            matcher.path = path;
            return table.RowsInfo.Cells.FindIndex(matcher.MatchTableCellPath);
        }

        /// <summary>
        /// The 1-based sheet columns of all row cells of a table.
        /// </summary>
        public static List<int> getAllColumnsInTable(HTKKCMCTableInfo table)
        {
            List<int> cols = new List<int>();
            foreach (HTKKCMCTableCellInfo cell in table.RowsInfo.Cells)
            {
                cols.Add(cell.CellTemplate.ColIndex);
            }
            return cols;
        }

        /// <summary>
        /// A new row holding the default value of every row cell.
        /// </summary>
        public static HTKKCMCRowValue GetRowValueDefault(HTKKCMCRowInfo rowInfo)
        {
            HTKKCMCRowValue rowValue = new HTKKCMCRowValue();
            rowValue.RowValue = new List<string>();
            foreach (HTKKCMCTableCellInfo cell in rowInfo.Cells)
            {
                rowValue.RowValue.Add(cell.DefaultValue ?? "");
            }
            return rowValue;
        }

        /// <summary>
        /// Writes value into a 1-based cell by control type: a checkbox takes a bool, a number a
        /// double, dates and times their display form, anything else the text.
        /// </summary>
        private static void BindCellValue(SheetView sView, int row, int col, string controlType, string value)
        {
            Cell cell = sView.Cells[row - 1, col - 1];
            switch (controlType)
            {
                case "2":
                    cell.Value = value != null && (value.ToUpper() == "TRUE" || value == "1" || value.ToUpper() == "X");
                    break;
                case "14":
                    cell.Value = HTKKFormater.toDateDDMMYYYY(value);
                    break;
                case "19":
                    cell.Value = HTKKFormater.toDateMMYYYY(value);
                    break;
                case "16":
                    if (string.IsNullOrEmpty(value))
                        cell.Value = null;
                    else
                        cell.Value = ConvertHelpers.ConvertToDouble(value);
                    break;
                default:
                    cell.Value = value;
                    break;
            }
        }

        /// <summary>
        /// Copies one 1-based sheet row of a table into its RowsValues entry; col -1 copies every
        /// row cell, otherwise only the cell of that 1-based column.
        /// </summary>
        public static void UpdateFromSViewToSInfo(SheetView sView, int row, int col, HTKKCMCRowInfo rowInfo, HTKKCMCTableInfo table)
        {
            try
            {
                int idx = row - table.Location.DataLocationTemplateRowStart;
                if (idx < 0 || idx >= table.RowsValues.Count)
                    return;
                UpdateRowValue(sView, row, col, rowInfo, table.RowsValues[idx]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private static void UpdateRowValue(SheetView sView, int row, int col, HTKKCMCRowInfo rowInfo, HTKKCMCRowValue rowValue)
        {
            if (rowValue.RowValue == null)
                rowValue.RowValue = new List<string>();
            for (int j = 0; j < rowInfo.Cells.Count; j++)
            {
                HTKKCMCTableCellInfo cell = rowInfo.Cells[j];
                if (col >= 0 && cell.CellTemplate.ColIndex != col)
                    continue;
                while (rowValue.RowValue.Count <= j)
                    rowValue.RowValue.Add("");
                rowValue.RowValue[j] = GetValueCustom(sView, row, cell.CellTemplate.ColIndex, cell.Controltype);
            }
        }

        /// <summary>
        /// Writes every row of a table from RowsValues into the sheet rows the table already has.
        /// Columns in lstColFormula keep their formulas; colBorderRight (1-based) gets the right
        /// border of the table.
        /// </summary>
        public static void BindDataToSviewFromTable(SheetView sView, HTKKCMCTableInfo table, List<int> lstColFormula, int colBorderRight)
        {
            try
            {
                int rowStart = table.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    List<string> values = table.RowsValues[i].RowValue;
                    for (int j = 0; j < table.RowsInfo.Cells.Count && j < values.Count; j++)
                    {
                        HTKKCMCTableCellInfo cell = table.RowsInfo.Cells[j];
                        if (lstColFormula != null && lstColFormula.Contains(cell.CellTemplate.ColIndex))
                            continue;
                        BindCellValue(sView, rowStart + i, cell.CellTemplate.ColIndex, cell.Controltype, values[j]);
                    }
                    if (colBorderRight > 0)
                        sView.Cells[rowStart + i - 1, colBorderRight - 1].Border = new FarPoint.Win.LineBorder(Color.Black, 1, true, false, false, false);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Puts the default value back into every data row of a table, on the sheet and in
        /// RowsValues.
        /// </summary>
        public static void setDefaultAllTable(SheetView sView, HTKKCMCTableInfo table)
        {
            try
            {
                int rowStart = table.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    table.RowsValues[i] = GetRowValueDefault(table.RowsInfo);
                    foreach (HTKKCMCTableCellInfo cell in table.RowsInfo.Cells)
                    {
                        if (!string.IsNullOrEmpty(sView.Cells[rowStart + i - 1, cell.CellTemplate.ColIndex - 1].Formula))
                            continue;
                        BindCellValue(sView, rowStart + i, cell.CellTemplate.ColIndex, cell.Controltype, cell.DefaultValue);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Writes each table's TableID into its STT header cell and renumbers its rows.
        /// </summary>
        public static void fpSpReindexingSheetTemplate(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                for (int iTable = 0; iTable < sInfo.Tables.Count; iTable++)
                {
                    if (sInfo.Tables[iTable].CellTableSTT != null)
                    {
                        sView.Cells[sInfo.Tables[iTable].CellTableSTT.RowIndex - 1, sInfo.Tables[iTable].CellTableSTT.ColIndex - 1].Value = sInfo.Tables[iTable].TableID;
                        sInfo.Tables[iTable].CellTableSTT.Value = sInfo.Tables[iTable].TableID;
                        fpSpReindexingTableTemplate(sView, sInfo.Tables[iTable]);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Like fpSpReindexingSheetTemplate, after tables were added or deleted: the numbered
        /// tables of each group (same TableName) first get the IDs 1, 2, 3... again.
        /// </summary>
        public static void fpSpReindexingSheetTemplate2(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                Dictionary<string, int> counters = new Dictionary<string, int>();
                for (int iTable = 0; iTable < sInfo.Tables.Count; iTable++)
                {
                    HTKKCMCTableInfo table = sInfo.Tables[iTable];
                    if (table.CellTableSTT == null)
                        continue;
                    string name = table.TableName ?? "";
                    if (!counters.ContainsKey(name))
                        counters.Add(name, 0);
                    counters[name]++;
                    table.TableID = counters[name].ToString();
                }
                fpSpReindexingSheetTemplate(sView, sInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Numbers the rows of a table in its STT column: 1, 2, 3, or "ID.1", "ID.2" when the table
        /// has an STT cell, or a, b, c when that cell holds "abc".
        /// </summary>
        public static void fpSpReindexingTableTemplate(SheetView sView, HTKKCMCTableInfo tableInfo)
        {
            try
            {
                for (int iRow = 0; iRow < tableInfo.RowsValues.Count; iRow++)
                {
                    if ((tableInfo.iColumnSTT) >= 0)
                    {
                        if (tableInfo.CellTableSTT != null)
                        {
                            if (tableInfo.CellTableSTT.Value == "abc")
                            {
                                string alphabet = "a~b~c~d~đ~e~g~h~i~k~l~m~n~o~p~q~r~s~t~u~v~x~y";
                                string[] alphabetChar = alphabet.Split('~').ToArray();
                                sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + iRow - 1, tableInfo.iColumnSTT - 1].ResetFormula();
                                sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + iRow - 1, tableInfo.iColumnSTT - 1].Text = alphabetChar[iRow >= 22 ? 22 : iRow];
                            }
                            else
                            {
                                sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + iRow - 1, tableInfo.iColumnSTT - 1].ResetFormula();
                                sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + iRow - 1, tableInfo.iColumnSTT - 1].Text = tableInfo.CellTableSTT.Value + "." + (iRow + 1).ToString();
                            }
                        }
                        else
                        {
                            sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + iRow - 1, tableInfo.iColumnSTT - 1].ResetFormula();
                            sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + iRow - 1, tableInfo.iColumnSTT - 1].Text = (iRow + 1).ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Inserts one sheet row at 0-based frRow, copies the row above into it and shifts the
        /// positions kept in sInfo; the new row of table iCurTable is set to its defaults and
        /// gets a default entry in RowsValues. frCol/toCol/colCount -1 mean whole rows.
        /// </summary>
        public static void InsertTableRow(SheetView sView, int frRow, int frCol, int toRow, int toCol, int colCount, HTKKCMCSheetInfo sInfo, int iCurTable = 0)
        {
            try
            {
                sInfo.IncrementStaticCell(frRow, 1);
                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    if (table.Location.DataLocationTemplateRowStart > frRow)
                        table.Increment(1);
                    table.IncrementFooter(frRow, 1);
                }
                sView.Rows.Add(frRow, 1);
                sView.CopyRange(frRow - 1, frCol, toRow, toCol, 1, colCount, false);
                HTKKCMCTableInfo tableInfo = sInfo.Tables[iCurTable];
                for (int i = 0; i < tableInfo.RowsInfo.Cells.Count; i++)
                {
                    Cell cell = sView.Cells[frRow, tableInfo.RowsInfo.Cells[i].CellTemplate.ColIndex - 1];
                    if (cell.BackColor == Color.Pink || cell.BackColor == Color.Yellow)
                        cell.ResetBackColor();
                    cell.ResetNote();
                    if (string.IsNullOrEmpty(cell.Formula))
                        BindCellValue(sView, frRow + 1, tableInfo.RowsInfo.Cells[i].CellTemplate.ColIndex, tableInfo.RowsInfo.Cells[i].Controltype, tableInfo.RowsInfo.Cells[i].DefaultValue);
                }
                tableInfo.addNewDefaultRow(frRow - tableInfo.Location.DataLocationTemplateRowStart + 1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Shifts the positions kept in sInfo as if rowCount rows were inserted at 0-based frRow,
        /// without touching a sheet (the rows are drawn later).
        /// </summary>
        public static void InsertTableRowNoSView(int frRow, int rowCount, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                sInfo.IncrementStaticCell(frRow, rowCount);
                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    if (table.Location.DataLocationTemplateRowStart > frRow)
                        table.Increment(rowCount);
                    table.IncrementFooter(frRow, rowCount);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Adds a copy of table tableIndex (its header, one data row and its footer) right below
        /// it, as the F7 key does: the new table takes the next TableID of its group and its
        /// defaults, and everything below moves down.
        /// </summary>
        public static void InsertTableF7(SheetView sView, HTKKCMCSheetInfo sInfo, int tableIndex)
        {
            try
            {
                HTKKCMCTableInfo tableInfo = sInfo.Tables[tableIndex];
                int blockLength = tableInfo.TableLength + tableInfo.RowsValues.Count;
                HTKKCMCTableInfo newTableInfo = new HTKKCMCTableInfo(tableInfo, 1);
                sInfo.Tables.Insert(tableIndex + 1, newTableInfo);
                newTableInfo.TableID = (ConvertHelpers.ConvertToInt(tableInfo.TableID, 0) + 1) + "";
                if (newTableInfo.CellTableSTT != null)
                    newTableInfo.CellTableSTT.Value = newTableInfo.TableID;
                if (newTableInfo.CellTableReportSTT != null)
                    newTableInfo.CellTableReportSTT.Value = newTableInfo.TableID;
                newTableInfo.Increment(blockLength);
                newTableInfo.IncrementFooter(tableInfo.TableLength + 1);
                for (int i = tableIndex + 2; i < sInfo.Tables.Count; i++)
                {
                    if (sInfo.Tables[i].TableName == newTableInfo.TableName && sInfo.Tables[i].CellTableSTT != null)
                    {
                        sInfo.Tables[i].TableID = (ConvertHelpers.ConvertToInt(sInfo.Tables[i - 1].TableID, 0) + 1) + "";
                        sInfo.Tables[i].CellTableSTT.Value = sInfo.Tables[i].TableID;
                    }
                    sInfo.Tables[i].Increment(newTableInfo.TableLength + newTableInfo.RowsValues.Count);
                }
                sInfo.IncrementStaticCell(tableInfo.Location.DataLocationTemplateRowStart, newTableInfo.TableLength + newTableInfo.RowsValues.Count);

                sView.Rows.Add(tableInfo.Location.TableTemplateRowStart + blockLength - 1, blockLength);
                sView.CopyRange(tableInfo.Location.TableTemplateRowStart - 1, -1, tableInfo.Location.TableTemplateRowStart + blockLength - 1, -1, blockLength, -1, false);
                if (tableInfo.RowsValues.Count > 1)
                    RemoveRowOnSView(sView, newTableInfo.Location.DataLocationTemplateRowStart, tableInfo.RowsValues.Count - 1);

                if (newTableInfo.Header != null)
                {
                    foreach (HTKKCMCCellInfo cell in newTableInfo.Header.StaticCells)
                    {
                        cell.Value = cell.DefaultValue;
                        BindCellValue(sView, cell.CellTemplate.RowIndex, cell.CellTemplate.ColIndex, cell.Controltype, cell.DefaultValue ?? "");
                    }
                }
                foreach (HTKKCMCTableCellInfo cell in newTableInfo.RowsInfo.Cells)
                {
                    BindCellValue(sView, newTableInfo.Location.DataLocationTemplateRowStart, cell.CellTemplate.ColIndex, cell.Controltype, cell.DefaultValue);
                }
                if (newTableInfo.Footer != null)
                {
                    foreach (HTKKCMCCellInfo cell in newTableInfo.Footer.StaticCells)
                    {
                        cell.Value = cell.DefaultValue;
                        BindCellValue(sView, cell.CellTemplate.RowIndex, cell.CellTemplate.ColIndex, cell.Controltype, cell.DefaultValue ?? "");
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Removes rowCount sheet rows from 0-based frRow and the same number of entries from the
        /// end of table tableIndex; tables, footers and static cells below move up.
        /// </summary>
        public static void RemoveDataRows(SheetView sView, int tableIndex, int frRow, int rowCount, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                if (rowCount <= 0)
                    return;
                sView.Rows.Remove(frRow, rowCount);
                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    if (table.Location.DataLocationTemplateRowStart > frRow + 1)
                        table.Increment(rowCount * -1);
                    if (table.Footer != null && table.Footer.StaticCells.Count > 0)
                        table.IncrementFooter(frRow, rowCount * -1);
                }
                sInfo.IncrementStaticCell(frRow, rowCount * -1);
                int iR = sInfo.Tables[tableIndex].RowsValues.Count - 1;
                for (int i = iR; i > iR - rowCount && i >= 0; i--)
                {
                    sInfo.Tables[tableIndex].RowsValues.RemoveAt(i);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Removes rowCount sheet rows from 0-based frRow; the caller moves the positions.
        /// </summary>
        public static void RemoveRowOnSView(SheetView sView, int frRow, int rowCount)
        {
            if (rowCount > 0)
                sView.Rows.Remove(frRow, rowCount);
        }

        /// <summary>
        /// Cuts table tableIndex back to one data row and puts its defaults into it.
        /// </summary>
        public static void RemoveDataOfTable(SheetView sView, int tableIndex, HTKKCMCSheetInfo sInfo)
        {
            HTKKCMCTableInfo table = sInfo.Tables[tableIndex];
            if (table.RowsValues.Count > 1)
                RemoveDataRows(sView, tableIndex, table.Location.DataLocationTemplateRowStart, table.RowsValues.Count - 1, sInfo);
            setDefaultAllTable(sView, table);
        }

        /// <summary>
        /// Deletes table tableIndex (header, data rows and footer, from 0-based frRow, keeping
        /// rowKeep rows of the block) from the sheet and from sInfo, as the F8 key does; with
        /// isReindex the later tables of its group take the freed TableIDs.
        /// </summary>
        public static void DeleteTableF8(SheetView sView, HTKKCMCSheetInfo sInfo, int tableIndex, int frRow, int rowKeep, bool isReindex)
        {
            try
            {
                HTKKCMCTableInfo table = sInfo.Tables[tableIndex];
                int rowCount = table.TableLength + table.RowsValues.Count - rowKeep;
                if (rowCount <= 0)
                    return;
                sView.Rows.Remove(frRow, rowCount);
                sInfo.Tables.RemoveAt(tableIndex);
                for (int i = tableIndex; i < sInfo.Tables.Count; i++)
                {
                    if (sInfo.Tables[i].Location.DataLocationTemplateRowStart > frRow + 1)
                        sInfo.Tables[i].Increment(rowCount * -1);
                    if (isReindex && sInfo.Tables[i].TableName == table.TableName && sInfo.Tables[i].CellTableSTT != null)
                    {
                        sInfo.Tables[i].TableID = (ConvertHelpers.ConvertToInt(sInfo.Tables[i].TableID, 0) - 1) + "";
                        sInfo.Tables[i].CellTableSTT.Value = sInfo.Tables[i].TableID;
                    }
                }
                sInfo.IncrementStaticCell(frRow, rowCount * -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Brings a group of repeated tables (same TableName) back to its first table with one
        /// data row and the defaults.
        /// </summary>
        public static void DeleteTableGroup(SheetView sView, HTKKCMCSheetInfo sInfo, string tableName)
        {
            try
            {
                List<int> indexes = new List<int>();
                for (int i = 0; i < sInfo.Tables.Count; i++)
                {
                    if (sInfo.Tables[i].TableName == tableName)
                        indexes.Add(i);
                }
                if (indexes.Count == 0)
                    return;
                for (int k = indexes.Count - 1; k > 0; k--)
                {
                    DeleteTableF8(sView, sInfo, indexes[k], sInfo.Tables[indexes[k]].Location.TableTemplateRowStart - 1, 0, false);
                }
                HTKKCMCTableInfo first = sInfo.Tables[indexes[0]];
                RemoveDataOfTable(sView, indexes[0], sInfo);
                if (first.Header != null)
                {
                    foreach (HTKKCMCCellInfo cell in first.Header.StaticCells)
                    {
                        cell.Value = cell.DefaultValue;
                        BindCellValue(sView, cell.CellTemplate.RowIndex, cell.CellTemplate.ColIndex, cell.Controltype, cell.DefaultValue ?? "");
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Whether a row holds data: true as soon as one value (in the order of the row cells)
        /// differs from its cell's default. Empty values, unchecked boxes and zeros count as no
        /// data; null entries are skipped.
        /// </summary>
        public static bool HaveToValidateRow(HTKKCMCRowInfo rowInfo, string[] values)
        {
            for (int i = 0; i < values.Length && i < rowInfo.Cells.Count; i++)
            {
                if (IsNewValue(values[i], rowInfo.Cells[i].DefaultValue))
                    return true;
            }
            return false;
        }

        private static bool IsNewValue(string value, string defaultValue)
        {
            if (value == null)
                return false;
            string v = value.Trim();
            string d = (defaultValue ?? "").Trim();
            if (v == d || v == "" || v.ToLower() == "false")
                return false;
            double number;
            double numberDefault;
            if (double.TryParse(v, out number))
            {
                if (number == 0)
                    return false;
                if (double.TryParse(d.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out numberDefault) && number == numberDefault)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Whether the header row of a table holds data: a value (in the order of the header's
        /// static cells) that differs from the cell's default.
        /// </summary>
        public static bool HaveToValidateHeaderRow(HTKKCMCStaticOfTable header, string[] values)
        {
            for (int i = 0; i < values.Length && i < header.StaticCells.Count; i++)
            {
                if (IsNewValue(values[i], header.StaticCells[i].DefaultValue))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// HaveToValidateHeaderRow where the header's STT cell (1-based column colSTT), which
        /// always holds the table number, is not counted.
        /// </summary>
        public static bool HaveToValidateHeaderRow(SheetView sView, HTKKCMCStaticOfTable header, int colSTT, string[] values)
        {
            for (int i = 0; i < values.Length && i < header.StaticCells.Count; i++)
            {
                if (header.StaticCells[i].CellTemplate != null && header.StaticCells[i].CellTemplate.ColIndex == colSTT)
                    continue;
                if (IsNewValue(values[i], header.StaticCells[i].DefaultValue))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Whether a row of a table holds values given by the user (the stored values, compared
        /// with the defaults of the row cells).
        /// </summary>
        public static bool checkHaveNewDataOfTable(HTKKCMCRowInfo rowInfo, List<string> values)
        {
            return HaveToValidateRow(rowInfo, values.ToArray());
        }

        /// <summary>
        /// True when a table holds no data on the sheet in the given 1-based columns.
        /// </summary>
        public static bool ValidateTableEmpty(SheetView sView, HTKKCMCTableInfo table, List<int> cols)
        {
            int rowStart = table.Location.DataLocationTemplateRowStart;
            for (int i = 0; i < table.RowsValues.Count; i++)
            {
                foreach (HTKKCMCTableCellInfo cell in table.RowsInfo.Cells)
                {
                    if (!cols.Contains(cell.CellTemplate.ColIndex))
                        continue;
                    if (IsNewValue(GetValueCustom(sView, rowStart + i, cell.CellTemplate.ColIndex, cell.Controltype), cell.DefaultValue))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when a stored row of the table holds no value given by the user.
        /// </summary>
        public static bool ValidateTableEmptyNoSView(HTKKCMCTableInfo table, HTKKCMCRowValue row)
        {
            return !HaveToValidateRow(table.RowsInfo, row.RowValue.ToArray());
        }

        /// <summary>
        /// Marks the empty cells of the given 1-based columns on every row of a table that holds
        /// some data (rows with no data are left alone), except the columns in excludedCols.
        /// Returns 2 when a cell was marked, else 0.
        /// </summary>
        public static int checkValidateTableEmpty(SheetView sView, HTKKCMCTableInfo table, List<int> cols, string message, List<int> excludedCols)
        {
            int level = 0;
            try
            {
                int rowStart = table.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    List<int> checkCols = new List<int>();
                    List<string> values = new List<string>();
                    bool hasData = false;
                    foreach (HTKKCMCTableCellInfo cell in table.RowsInfo.Cells)
                    {
                        int col = cell.CellTemplate.ColIndex;
                        if (!cols.Contains(col) || (excludedCols != null && excludedCols.Contains(col)))
                            continue;
                        string value = GetValueCustom(sView, rowStart + i, col, cell.Controltype);
                        checkCols.Add(col);
                        values.Add(value);
                        if (IsNewValue(value, cell.DefaultValue))
                            hasData = true;
                    }
                    if (!hasData)
                        continue;
                    for (int j = 0; j < checkCols.Count; j++)
                    {
                        if (string.IsNullOrEmpty(values[j].Trim()))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, checkCols[j] - 1, message, i + 1);
                            level = 2;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return level;
        }

        #endregion

        #region Looking up and checking rows

        private static bool CellMatches(Cell cell, string value)
        {
            string v = value == null ? "" : value.Trim();
            return ConvertHelpers.ConvertToString(cell.Text).Trim() == v || ConvertHelpers.ConvertToString(cell.Value).Trim() == v;
        }

        /// <summary>
        /// The 1-based sheet rows of a table whose cell in 1-based column col shows value.
        /// </summary>
        public static List<int> GetRowIndexInSViewByCompare(SheetView sView, HTKKCMCTableInfo table, int col, string value)
        {
            List<int> rows = new List<int>();
            int rowStart = table.Location.DataLocationTemplateRowStart;
            for (int i = 0; i < table.RowsValues.Count; i++)
            {
                if (CellMatches(sView.Cells[rowStart + i - 1, col - 1], value))
                    rows.Add(rowStart + i);
            }
            return rows;
        }

        /// <summary>
        /// The 1-based sheet rows of a table whose cells in all the given columns show the given
        /// values (cols[k] against values[k]).
        /// </summary>
        public static List<int> GetRowIndexInSViewByCompares(SheetView sView, HTKKCMCTableInfo table, List<int> cols, List<string> values)
        {
            List<int> rows = new List<int>();
            int rowStart = table.Location.DataLocationTemplateRowStart;
            for (int i = 0; i < table.RowsValues.Count; i++)
            {
                bool match = true;
                for (int k = 0; k < cols.Count && k < values.Count; k++)
                {
                    if (!CellMatches(sView.Cells[rowStart + i - 1, cols[k] - 1], values[k]))
                    {
                        match = false;
                        break;
                    }
                }
                if (match)
                    rows.Add(rowStart + i);
            }
            return rows;
        }

        /// <summary>
        /// The offset from 1-based startRow of the first row below it whose cell in 1-based column
        /// col shows value, or -1.
        /// </summary>
        public static int GetRowIndexInSViewByCompare2(SheetView sView, int startRow, int col, string value)
        {
            for (int i = startRow - 1; i < sView.NonEmptyRowCount; i++)
            {
                if (CellMatches(sView.Cells[i, col - 1], value))
                    return i - (startRow - 1);
            }
            return -1;
        }

        /// <summary>
        /// The 1-based header rows (row of the first header cell) of the tables whose header shows
        /// value in 1-based column col.
        /// </summary>
        public static List<int> GetRowIndexInSViewByCompareHeader(SheetView sView, List<HTKKCMCTableInfo> tables, int col, string value)
        {
            List<int> rows = new List<int>();
            foreach (HTKKCMCTableInfo table in tables)
            {
                if (table.Header == null || table.Header.StaticCells.Count == 0)
                    continue;
                int row = table.Header.StaticCells[0].CellTemplate.RowIndex;
                if (CellMatches(sView.Cells[row - 1, col - 1], value))
                    rows.Add(row);
            }
            return rows;
        }

        /// <summary>
        /// The stored rows of a table whose value at position index equals value.
        /// </summary>
        public static List<HTKKCMCRowValue> GetRowIndexInTableByCompare(HTKKCMCTableInfo table, int index, string value)
        {
            List<HTKKCMCRowValue> rows = new List<HTKKCMCRowValue>();
            foreach (HTKKCMCRowValue row in table.RowsValues)
            {
                if (index >= 0 && index < row.RowValue.Count && row.RowValue[index] != null && row.RowValue[index].Trim() == (value ?? "").Trim())
                    rows.Add(row);
            }
            return rows;
        }

        /// <summary>
        /// A snapshot of a table: one entry per data row, "row###value1###value2..." with the
        /// 1-based sheet row and the texts of the given 1-based columns.
        /// </summary>
        public static List<string> GetRowOnSViewCreateDictionary(SheetView sView, HTKKCMCTableInfo table, List<int> cols)
        {
            List<string> list = new List<string>();
            int rowStart = table.Location.DataLocationTemplateRowStart;
            for (int i = 0; i < table.RowsValues.Count; i++)
            {
                string key = (rowStart + i).ToString();
                foreach (int col in cols)
                {
                    key += "###" + sView.Cells[rowStart + i - 1, col - 1].Text.Trim();
                }
                list.Add(key);
            }
            return list;
        }

        /// <summary>
        /// Marks the rows of a table whose value in 1-based column col (together with colExtra,
        /// when given) repeats an other row's, and returns the level: 2 (or 1 with isWarning)
        /// when a repeat was found, else 0. Empty values are not compared.
        /// </summary>
        public static int checkTrungGiaTri1CotTrongBang(SheetView sView, HTKKCMCTableInfo table, int col, string message, bool isWarning = false, int colExtra = -1)
        {
            int level = 0;
            try
            {
                int rowStart = table.Location.DataLocationTemplateRowStart;
                Dictionary<string, List<int>> keys = new Dictionary<string, List<int>>();
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    string key = sView.Cells[rowStart + i - 1, col - 1].Text.Trim();
                    if (string.IsNullOrEmpty(key))
                        continue;
                    if (colExtra > 0)
                        key += "###" + sView.Cells[rowStart + i - 1, colExtra - 1].Text.Trim();
                    if (!keys.ContainsKey(key))
                        keys.Add(key, new List<int>());
                    keys[key].Add(i);
                }
                foreach (KeyValuePair<string, List<int>> item in keys)
                {
                    if (item.Value.Count < 2)
                        continue;
                    foreach (int i in item.Value)
                    {
                        if (isWarning)
                            HTKKFile.SetNodeBackGroundYellow(sView, rowStart + i - 1, col - 1, message);
                        else
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, col - 1, message, i + 1);
                    }
                    level = isWarning ? 1 : 2;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return level;
        }

        /// <summary>
        /// The 0-based rows (as text) of an invoice table, from 0-based rowStart on sheet
        /// sheetIndex (counted from 1) while the row number column colSTT is filled, whose number
        /// range colTuSo..colDenSo overlaps another row's range of the same invoice kind (columns
        /// col1, col2, col3, and colExtra when isCheckExtra).
        /// </summary>
        public static string[] checkTrung(FpSpread winFpSpread, int rowStart, string colTuSo, string colDenSo, string colSTT, string col1, string col2, string col3, string colExtra, bool isCheckExtra = false, int sheetIndex = 1)
        {
            List<string> result = new List<string>();
            try
            {
                SheetView sView = winFpSpread.Sheets[sheetIndex - 1];
                int iTuSo = HTKKFile.ColumnLettersToIndex(colTuSo) - 1;
                int iDenSo = HTKKFile.ColumnLettersToIndex(colDenSo) - 1;
                int iSTT = HTKKFile.ColumnLettersToIndex(colSTT) - 1;
                List<int> keyCols = new List<int>();
                keyCols.Add(HTKKFile.ColumnLettersToIndex(col1) - 1);
                keyCols.Add(HTKKFile.ColumnLettersToIndex(col2) - 1);
                keyCols.Add(HTKKFile.ColumnLettersToIndex(col3) - 1);
                if (isCheckExtra && !string.IsNullOrEmpty(colExtra))
                    keyCols.Add(HTKKFile.ColumnLettersToIndex(colExtra) - 1);

                List<int> rows = new List<int>();
                List<string> keys = new List<string>();
                List<double> tuSo = new List<double>();
                List<double> denSo = new List<double>();
                for (int i = rowStart; i < sView.RowCount && !string.IsNullOrEmpty(sView.Cells[i, iSTT].Text.Trim()); i++)
                {
                    string from = sView.Cells[i, iTuSo].Text.Trim().Replace(".", "");
                    string to = sView.Cells[i, iDenSo].Text.Trim().Replace(".", "");
                    if (string.IsNullOrEmpty(from) || string.IsNullOrEmpty(to))
                        continue;
                    string key = "";
                    foreach (int c in keyCols)
                    {
                        key += sView.Cells[i, c].Text.Trim() + "###";
                    }
                    rows.Add(i);
                    keys.Add(key);
                    tuSo.Add(ConvertHelpers.ConvertToDouble(from));
                    denSo.Add(ConvertHelpers.ConvertToDouble(to));
                }
                for (int a = 0; a < rows.Count; a++)
                {
                    for (int b = 0; b < rows.Count; b++)
                    {
                        if (a == b || keys[a] != keys[b])
                            continue;
                        if (tuSo[a] <= denSo[b] && tuSo[b] <= denSo[a])
                        {
                            result.Add(rows[a].ToString());
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return result.ToArray();
        }

        /// <summary>
        /// checkTrung for the invoice tables whose section (marker aa, bb, ...) is given by
        /// section; the rows are the same.
        /// </summary>
        public static string[] checkTrung_01(FpSpread winFpSpread, int rowStart, string colTuSo, string colDenSo, string colSTT, string col1, string col2, string col3, string colExtra, bool isCheckExtra, int sheetIndex, string section)
        {
            return checkTrung(winFpSpread, rowStart, colTuSo, colDenSo, colSTT, col1, col2, col3, colExtra, isCheckExtra, sheetIndex);
        }

        /// <summary>
        /// Checks drop-down pairs (name column cols[k], code column colsId[k], 1-based) on every
        /// row of a table that holds data: a name that is not in the list gets msgNotInList, an
        /// empty one msgEmpty, and a name whose code does not match msgCode (when given).
        /// Returns 2 when something was marked, else 0.
        /// </summary>
        public static int ValidateCombobox(SheetView sView, HTKKCMCTableInfo table, List<int> cols, List<int> colsId, string msgNotInList, string msgEmpty, string msgCode)
        {
            int level = 0;
            try
            {
                int rowStart = table.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    List<string> values = new List<string>();
                    foreach (HTKKCMCTableCellInfo cell in table.RowsInfo.Cells)
                    {
                        values.Add(GetValueCustom(sView, rowStart + i, cell.CellTemplate.ColIndex, cell.Controltype));
                    }
                    if (!HaveToValidateRow(table.RowsInfo, values.ToArray()))
                        continue;
                    for (int k = 0; k < cols.Count; k++)
                    {
                        int colId = k < colsId.Count ? colsId[k] : -1;
                        if (ValidateComboboxCell(sView, rowStart + i, cols[k], colId, msgNotInList, msgEmpty, msgCode, i + 1))
                            level = 2;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return level;
        }

        private static bool ValidateComboboxCell(SheetView sView, int row, int col, int colId, string msgNotInList, string msgEmpty, string msgCode, int rowSTT)
        {
            Cell cell = sView.Cells[row - 1, col - 1];
            string name = cell.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                if (string.IsNullOrEmpty(msgEmpty))
                    return false;
                HTKKFile.SetNodeBackGroundPink(sView, row - 1, col - 1, msgEmpty, rowSTT);
                return true;
            }
            ComboBoxCellType combo = cell.CellType as ComboBoxCellType;
            if (combo == null || combo.Items == null)
                return false;
            int idx = Array.IndexOf(combo.Items, name);
            if (idx < 0)
            {
                HTKKFile.SetNodeBackGroundPink(sView, row - 1, col - 1, msgNotInList, rowSTT);
                return true;
            }
            if (colId > 0 && !string.IsNullOrEmpty(msgCode) && combo.ItemData != null && idx < combo.ItemData.Length)
            {
                string code = sView.Cells[row - 1, colId - 1].Text.Trim();
                if (code != combo.ItemData[idx])
                {
                    HTKKFile.SetNodeBackGroundPink(sView, row - 1, col - 1, msgCode, rowSTT);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// ValidateCombobox for static cells of the sheet named by path (name paths[k], code
        /// pathsId[k]).
        /// </summary>
        public static int ValidateComboboxStatic(SheetView sView, HTKKCMCSheetInfo sInfo, List<string> paths, List<string> pathsId, string msgNotInList, string msgEmpty, string msgCode)
        {
            return ValidateComboboxCells(sView, sInfo.StaticCells, paths, pathsId, msgNotInList, msgEmpty, msgCode);
        }

        /// <summary>
        /// ValidateCombobox for the header cells of a table named by path.
        /// </summary>
        public static int ValidateComboboxTableHeader(SheetView sView, HTKKCMCTableInfo table, List<string> paths, List<string> pathsId, string msgNotInList, string msgEmpty, string msgCode)
        {
            if (table.Header == null)
                return 0;
            return ValidateComboboxCells(sView, table.Header.StaticCells, paths, pathsId, msgNotInList, msgEmpty, msgCode);
        }

        private static int ValidateComboboxCells(SheetView sView, List<HTKKCMCCellInfo> cells, List<string> paths, List<string> pathsId, string msgNotInList, string msgEmpty, string msgCode)
        {
            int level = 0;
            try
            {
                for (int k = 0; k < paths.Count; k++)
                {
                    HTKKCMCCellInfo cell = cells.Find(x => x.Path == paths[k]);
                    if (cell == null)
                        continue;
                    HTKKCMCCellInfo cellId = k < pathsId.Count ? cells.Find(x => x.Path == pathsId[k]) : null;
                    int colId = cellId == null ? -1 : cellId.CellTemplate.ColIndex;
                    if (ValidateComboboxCell(sView, cell.CellTemplate.RowIndex, cell.CellTemplate.ColIndex, colId, msgNotInList, msgEmpty, msgCode, 0))
                        level = 2;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return level;
        }

        /// <summary>
        /// Makes the checkboxes among the static cells of 1-based rows fromRow..toRow act as one
        /// choice: when the clicked one (1-based row and column) is ticked, the others are
        /// unticked.
        /// </summary>
        public static void resetOtherCheckboxStatic(SheetView sView, HTKKCMCSheetInfo sInfo, int fromRow, int toRow, int row, int col)
        {
            try
            {
                if (!ConvertHelpers.ConvertToBool(sView.Cells[row - 1, col - 1].Value))
                    return;
                foreach (HTKKCMCCellInfo cell in sInfo.StaticCells)
                {
                    if (cell.CellTemplate == null || cell.Controltype != "2")
                        continue;
                    if (cell.CellTemplate.RowIndex < fromRow || cell.CellTemplate.RowIndex > toRow)
                        continue;
                    if (cell.CellTemplate.RowIndex == row && cell.CellTemplate.ColIndex == col)
                        continue;
                    sView.Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Value = false;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The checkboxes in 1-based columns cols of one table row act as one choice: when the
        /// clicked one is ticked, the others of that row are unticked.
        /// </summary>
        public static void resetOtherCheckboxDinamic(SheetView sView, HTKKCMCSheetInfo sInfo, int row, int col, List<int> cols)
        {
            try
            {
                if (!cols.Contains(col) || DetectIndexOfTable(sInfo, row) < 0)
                    return;
                if (!ConvertHelpers.ConvertToBool(sView.Cells[row - 1, col - 1].Value))
                    return;
                foreach (int c in cols)
                {
                    if (c != col)
                        sView.Cells[row - 1, c - 1].Value = false;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The business location codes (cells whose path contains pathMaDiaDiemKD: static cells,
        /// table headers and table rows) must differ from each other; repeats are marked and the
        /// level is raised to 2.
        /// </summary>
        public static void CheckMaDiaDiemKd(SheetView sView, HTKKCMCSheetInfo sInfo, string pathMaDiaDiemKD, ref int level)
        {
            try
            {
                LocationCodeMatcher matcher = new LocationCodeMatcher();
                matcher.pathMaDiaDiemKD = pathMaDiaDiemKD.ToLower();
                List<int[]> cells = new List<int[]>();
                foreach (HTKKCMCCellInfo cell in sInfo.StaticCells.FindAll(matcher.MatchCellLocation))
                {
                    cells.Add(new int[] { cell.CellTemplate.RowIndex, cell.CellTemplate.ColIndex });
                }
                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    if (table.Header != null)
                    {
                        foreach (HTKKCMCCellInfo cell in table.Header.StaticCells.FindAll(matcher.MatchCellLocationOnly))
                        {
                            cells.Add(new int[] { cell.CellTemplate.RowIndex, cell.CellTemplate.ColIndex });
                        }
                    }
                    foreach (HTKKCMCTableCellInfo cell in table.RowsInfo.Cells.FindAll(matcher.MatchTableCellLocation))
                    {
                        for (int i = 0; i < table.RowsValues.Count; i++)
                        {
                            cells.Add(new int[] { table.Location.DataLocationTemplateRowStart + i, cell.CellTemplate.ColIndex });
                        }
                    }
                }
                string message = "Mã địa điểm kinh doanh không được trùng nhau";
                for (int a = 0; a < cells.Count; a++)
                {
                    string value = sView.Cells[cells[a][0] - 1, cells[a][1] - 1].Text.Trim();
                    if (string.IsNullOrEmpty(value))
                        continue;
                    for (int b = 0; b < cells.Count; b++)
                    {
                        if (a != b && sView.Cells[cells[b][0] - 1, cells[b][1] - 1].Text.Trim() == value)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cells[a][0] - 1, cells[a][1] - 1, message, 0);
                            level = 2;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public static CheckBox getCheckBoxByName(List<CheckBox> list, string name)
        {
            return list.Find(x => x.Name == name);
        }

        public static ComboBox getComboBoxByName(List<ComboBox> list, string name)
        {
            return list.Find(x => x.Name == name);
        }

        public static MaskedTextBox getMaskedTextBoxByName(List<MaskedTextBox> list, string name)
        {
            return list.Find(x => x.Name == name);
        }

        /// <summary>
        /// Ticks or unticks every appendix of the appendix list that is not locked, and the
        /// select-all box with them.
        /// </summary>
        public static void axfpsPhuLucSetAllValues(FpSpread axfpsPhuLuc, CheckBox chkChonPhuLucKeKhaiAll, bool value)
        {
            for (int i = 0; i < axfpsPhuLuc.Sheets[0].RowCount; i++)
            {
                if (axfpsPhuLuc.Sheets[0].Cells[i, 0].Locked == false)
                    axfpsPhuLuc.Sheets[0].Cells[i, 0].Value = value;
            }
            chkChonPhuLucKeKhaiAll.Checked = value;
        }

        #endregion

        #region Sums and copies between tables

        /// <summary>
        /// The sum of the values in 1-based column col over the data rows of a table.
        /// </summary>
        public static double CalculateColSumTable(SheetView sView, HTKKCMCTableInfo table, int col)
        {
            double sum = 0;
            int rowStart = table.Location.DataLocationTemplateRowStart;
            for (int i = 0; i < table.RowsValues.Count; i++)
            {
                sum += ConvertHelpers.ConvertToDouble(sView.Cells[rowStart + i - 1, col - 1].Value);
            }
            return sum;
        }

        /// <summary>
        /// The 0-based sheet row of the header row of a table (its header cell in 1-based column
        /// col, or else the row right above its data).
        /// </summary>
        private static int GetHeaderRow(HTKKCMCTableInfo table, int col)
        {
            if (table.Header != null)
            {
                foreach (HTKKCMCCellInfo cell in table.Header.StaticCells)
                {
                    if (cell.CellTemplate != null && cell.CellTemplate.ColIndex == col)
                        return cell.CellTemplate.RowIndex - 1;
                }
            }
            return table.Location.DataLocationTemplateRowStart - 2;
        }

        /// <summary>
        /// The sum of 1-based column col over the data rows of all given tables (groups). With
        /// isWriteGroup each group's own sum is written into its header row first.
        /// </summary>
        public static double CalculateSumByGroup(SheetView sView, List<HTKKCMCTableInfo> tables, int col, bool isWriteGroup = false)
        {
            double total = 0;
            try
            {
                foreach (HTKKCMCTableInfo table in tables)
                {
                    double sum = CalculateColSumTable(sView, table, col);
                    if (isWriteGroup)
                        sView.Cells[GetHeaderRow(table, col), col - 1].Value = sum;
                    total += sum;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return total;
        }

        /// <summary>
        /// The sum of the header rows' values in 1-based column col over the given tables.
        /// </summary>
        public static double CalculateSumHeaderByGroup(SheetView sView, List<HTKKCMCTableInfo> tables, int col)
        {
            double total = 0;
            foreach (HTKKCMCTableInfo table in tables)
            {
                total += ConvertHelpers.ConvertToDouble(sView.Cells[GetHeaderRow(table, col), col - 1].Value);
            }
            return total;
        }

        private static bool IsTable(HTKKCMCTableInfo table, string name)
        {
            return table.TableName == name || table.TablePath == name;
        }

        /// <summary>
        /// Over the rows of the tables named tableName: the sum of 1-based column colValue for each
        /// text of column colKey.
        /// </summary>
        public static Dictionary<string, double> SumValueInTableByKey(SheetView sView, HTKKCMCSheetInfo sInfo, string tableName, int colKey, int colValue)
        {
            Dictionary<string, double> dic = new Dictionary<string, double>();
            foreach (HTKKCMCTableInfo table in sInfo.Tables)
            {
                if (!IsTable(table, tableName))
                    continue;
                int rowStart = table.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    string key = sView.Cells[rowStart + i - 1, colKey - 1].Text.Trim();
                    if (string.IsNullOrEmpty(key))
                        continue;
                    if (!dic.ContainsKey(key))
                        dic.Add(key, 0);
                    dic[key] += ConvertHelpers.ConvertToDouble(sView.Cells[rowStart + i - 1, colValue - 1].Value);
                }
            }
            return dic;
        }

        /// <summary>
        /// One group of source rows that share a key.
        /// </summary>
        private sealed class RowGroup
        {
            public string Key;
            public int FirstRow;
            public SheetView View;
            public Dictionary<int, double> Sums = new Dictionary<int, double>();
            public List<int> Rows = new List<int>();
        }

        /// <summary>
        /// Groups the data rows of the source tables by the texts of keyCols (1-based source
        /// columns), summing sumCols, and keeping only the rows whose filterCol shows filterValue
        /// when filterCol is above 0. Rows with all keys empty are left out.
        /// </summary>
        private static List<RowGroup> GroupRows(SheetView sView, List<HTKKCMCTableInfo> tables, List<int> keyCols, List<int> sumCols, int filterCol, string filterValue)
        {
            List<RowGroup> groups = new List<RowGroup>();
            foreach (HTKKCMCTableInfo table in tables)
            {
                int rowStart = table.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    int row = rowStart + i - 1;
                    if (filterCol > 0)
                    {
                        Cell filterCell = sView.Cells[row, filterCol - 1];
                        if (ConvertHelpers.ConvertToString(filterCell.Value).ToLower() != (filterValue ?? "").ToLower() && filterCell.Text.Trim() != filterValue)
                            continue;
                    }
                    string key = "";
                    bool empty = true;
                    foreach (int col in keyCols)
                    {
                        string text = sView.Cells[row, col - 1].Text.Trim();
                        if (!string.IsNullOrEmpty(text))
                            empty = false;
                        key += text + "###";
                    }
                    if (empty)
                        continue;
                    RowGroup group = groups.Find(x => x.Key == key);
                    if (group == null)
                    {
                        group = new RowGroup();
                        group.Key = key;
                        group.FirstRow = row;
                        group.View = sView;
                        groups.Add(group);
                    }
                    group.Rows.Add(row);
                    foreach (int col in sumCols)
                    {
                        if (!group.Sums.ContainsKey(col))
                            group.Sums.Add(col, 0);
                        group.Sums[col] += ConvertHelpers.ConvertToDouble(sView.Cells[row, col - 1].Value);
                    }
                }
            }
            return groups;
        }

        /// <summary>
        /// Gives the table tableIndex of sInfo exactly rowCount data rows (at least one).
        /// </summary>
        private static void ResizeTable(SheetView sView, HTKKCMCSheetInfo sInfo, int tableIndex, int rowCount)
        {
            HTKKCMCTableInfo table = sInfo.Tables[tableIndex];
            if (rowCount < 1)
                rowCount = 1;
            if (table.RowsValues.Count > rowCount)
            {
                RemoveDataRows(sView, tableIndex, table.Location.DataLocationTemplateRowStart + rowCount - 1, table.RowsValues.Count - rowCount, sInfo);
            }
            while (table.RowsValues.Count < rowCount)
            {
                int frRow = table.Location.DataLocationTemplateRowStart + table.RowsValues.Count - 1;
                InsertTableRow(sView, frRow, -1, frRow, -1, -1, sInfo, tableIndex);
            }
        }

        /// <summary>
        /// Rebuilds table dstIndex from the groups: one row per group, the copy columns
        /// (source → target) take the first row's values and the sum columns the group sums.
        /// groupRows receives each group's key with its 1-based target row.
        /// </summary>
        private static void WriteGroups(List<RowGroup> groups, SheetView sViewDst, HTKKCMCSheetInfo sInfoDst, int dstIndex, Dictionary<int, int> copyCols, Dictionary<int, int> sumCols, ref Dictionary<string, int> groupRows)
        {
            ResizeTable(sViewDst, sInfoDst, dstIndex, groups.Count);
            HTKKCMCTableInfo dst = sInfoDst.Tables[dstIndex];
            if (groups.Count == 0)
            {
                setDefaultAllTable(sViewDst, dst);
                return;
            }
            int rowStart = dst.Location.DataLocationTemplateRowStart;
            for (int g = 0; g < groups.Count; g++)
            {
                int row = rowStart + g - 1;
                foreach (KeyValuePair<int, int> pair in copyCols)
                {
                    sViewDst.Cells[row, pair.Value - 1].Value = groups[g].View.Cells[groups[g].FirstRow, pair.Key - 1].Value;
                }
                foreach (KeyValuePair<int, int> pair in sumCols)
                {
                    sViewDst.Cells[row, pair.Value - 1].Value = groups[g].Sums[pair.Key];
                }
                if (groupRows != null)
                    groupRows[groups[g].Key] = row + 1;
                UpdateFromSViewToSInfo(sViewDst, row + 1, -1, dst.RowsInfo, dst);
            }
        }

        /// <summary>
        /// Sorts a source → target column map: pairs with a different target column identify a
        /// row (they are copied and group the rows), pairs with the same column are summed.
        /// </summary>
        private static void SplitColumns(Dictionary<int, int> cols, Dictionary<int, int> copyCols, Dictionary<int, int> sumCols)
        {
            foreach (KeyValuePair<int, int> pair in cols)
            {
                if (pair.Key == pair.Value)
                    sumCols.Add(pair.Key, pair.Value);
                else
                    copyCols.Add(pair.Key, pair.Value);
            }
        }

        private static void CopyTablesToTable(SheetView sViewSrc, SheetView sViewDst, HTKKCMCSheetInfo sInfoDst, List<HTKKCMCTableInfo> tables, int dstIndex, Dictionary<int, int> cols, bool isCopyData, ref Dictionary<string, int> groupRows, bool isReindex, int filterCol, string filterValue)
        {
            Dictionary<int, int> copyCols = new Dictionary<int, int>();
            Dictionary<int, int> sumCols = new Dictionary<int, int>();
            SplitColumns(cols, copyCols, sumCols);
            List<RowGroup> groups = GroupRows(sViewSrc, tables, copyCols.Keys.ToList(), sumCols.Keys.ToList(), filterCol, filterValue);
            if (isCopyData)
                WriteGroups(groups, sViewDst, sInfoDst, dstIndex, copyCols, sumCols, ref groupRows);
            if (isReindex)
                fpSpReindexingTableTemplate(sViewDst, sInfoDst.Tables[dstIndex]);
        }

        /// <summary>
        /// Summary table: table dstIndex of the same sheet gets one row per distinct key of the
        /// source table (the cols pairs whose target column differs), with the same-column pairs
        /// summed. groupRows receives each key with its 1-based row.
        /// </summary>
        public static void CopyTableToTable2(SheetView sView, HTKKCMCSheetInfo sInfo, HTKKCMCTableInfo tableSrc, int dstIndex, Dictionary<int, int> cols, bool isCopyData, ref Dictionary<string, int> groupRows, bool isReindex)
        {
            try
            {
                CopyTablesToTable(sView, sView, sInfo, new List<HTKKCMCTableInfo>() { tableSrc }, dstIndex, cols, isCopyData, ref groupRows, isReindex, -1, "");
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// CopyTableToTable2 from a table of another sheet.
        /// </summary>
        public static void CopyTableToTable4(SheetView sViewSrc, SheetView sViewDst, HTKKCMCSheetInfo sInfoDst, HTKKCMCTableInfo tableSrc, int dstIndex, Dictionary<int, int> cols, bool isCopyData, ref Dictionary<string, int> groupRows, bool isReindex)
        {
            try
            {
                CopyTablesToTable(sViewSrc, sViewDst, sInfoDst, new List<HTKKCMCTableInfo>() { tableSrc }, dstIndex, cols, isCopyData, ref groupRows, isReindex, -1, "");
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// CopyTableToTable4 from several tables, taking only the rows whose 1-based column
        /// filterCol shows filterValue (e.g. a ticked box, "true").
        /// </summary>
        public static void CopyTableToTable5(SheetView sViewSrc, SheetView sViewDst, HTKKCMCSheetInfo sInfoDst, List<HTKKCMCTableInfo> tablesSrc, int dstIndex, Dictionary<int, int> cols, bool isCopyData, ref Dictionary<string, int> groupRows, bool isReindex, int filterCol, string filterValue)
        {
            try
            {
                CopyTablesToTable(sViewSrc, sViewDst, sInfoDst, tablesSrc, dstIndex, cols, isCopyData, ref groupRows, isReindex, filterCol, filterValue);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Summary of a table into another: one target row per distinct code (colKeySrc into
        /// colKeyDst) with its name (colNameSrc into colNameDst), and the sumCols pairs summed.
        /// With filterCol above 0 only the source rows showing filterValue there count.
        /// </summary>
        public static void CopyPaseTableToTable(HTKKCMCTableInfo tableSrc, HTKKCMCTableInfo tableDst, SheetView sViewSrc, SheetView sViewDst, Dictionary<int, int> sumCols, int colKeySrc, int colKeyDst, int colNameSrc, int colNameDst, string filterValue, HTKKCMCSheetInfo sInfoDst, int filterCol = -1, string tableName = "", bool isReindex = false)
        {
            try
            {
                Dictionary<int, int> copyCols = new Dictionary<int, int>();
                copyCols.Add(colKeySrc, colKeyDst);
                if (!copyCols.ContainsKey(colNameSrc))
                    copyCols.Add(colNameSrc, colNameDst);
                List<RowGroup> groups = GroupRows(sViewSrc, new List<HTKKCMCTableInfo>() { tableSrc }, new List<int>() { colKeySrc }, sumCols.Keys.ToList(), filterCol, filterValue);
                Dictionary<string, int> groupRows = null;
                WriteGroups(groups, sViewDst, sInfoDst, sInfoDst.Tables.IndexOf(tableDst), copyCols, sumCols, ref groupRows);
                if (isReindex)
                    fpSpReindexingTableTemplate(sViewDst, tableDst);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Summary of the repeated tables tableFrom into the single table tableTo: one row per
        /// distinct key of keyCols (source → target), with calcCols copied (other target column)
        /// or summed (same column).
        /// </summary>
        public static void CopyTableToTableGroup_F7_F5(SheetView sView, HTKKCMCSheetInfo sInfo, string tableFrom, string tableTo, Dictionary<int, int> keyCols, Dictionary<int, int> calcCols, bool isReindex)
        {
            try
            {
                TablePathRangeMatcher matcher = new TablePathRangeMatcher();
                matcher.tablePathFrom = tableFrom;
                matcher.tablePathTo = tableTo;
                List<HTKKCMCTableInfo> tables = sInfo.Tables.FindAll(x => matcher.MatchTablePathFrom(x) || x.TableName == tableFrom);
                int dstIndex = sInfo.Tables.FindIndex(x => matcher.MatchTablePathTo(x) || x.TableName == tableTo);
                if (dstIndex < 0)
                    return;
                Dictionary<int, int> copyCols = new Dictionary<int, int>(keyCols);
                Dictionary<int, int> sumCols = new Dictionary<int, int>();
                foreach (KeyValuePair<int, int> pair in calcCols)
                {
                    if (pair.Key == pair.Value)
                        sumCols.Add(pair.Key, pair.Value);
                    else if (!copyCols.ContainsKey(pair.Key))
                        copyCols.Add(pair.Key, pair.Value);
                }
                List<RowGroup> groups = GroupRows(sView, tables, keyCols.Keys.ToList(), sumCols.Keys.ToList(), -1, "");
                Dictionary<string, int> groupRows = null;
                WriteGroups(groups, sView, sInfo, dstIndex, copyCols, sumCols, ref groupRows);
                if (isReindex)
                    fpSpReindexingTableTemplate(sView, sInfo.Tables[dstIndex]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Summary of the repeated tables tableFrom into repeated tables tableTo: one target table
        /// per distinct key of keyCols (written into its header, with headerCols copied there
        /// too), holding one row per distinct key of calcCols' copy pairs with the same-column
        /// pairs summed.
        /// </summary>
        public static void CopyTableToTableGroup_F7_F7(SheetView sView, HTKKCMCSheetInfo sInfo, string tableFrom, string tableTo, Dictionary<int, int> keyCols, Dictionary<int, int> headerCols, Dictionary<int, int> calcCols, bool isReindex)
        {
            try
            {
                TablePathRangeMatcher matcher = new TablePathRangeMatcher();
                matcher.tablePathFrom = tableFrom;
                matcher.tablePathTo = tableTo;
                List<HTKKCMCTableInfo> tables = sInfo.Tables.FindAll(x => matcher.MatchTablePathFrom(x) || x.TableName == tableFrom);
                List<RowGroup> outer = GroupRows(sView, tables, keyCols.Keys.ToList(), new List<int>(), -1, "");

                int first = sInfo.Tables.FindIndex(x => matcher.MatchTablePathTo(x) || x.TableName == tableTo);
                if (first < 0)
                    return;
                // One target table per outer key: extra tables are deleted, missing ones added.
                int count = sInfo.Tables.FindAll(x => matcher.MatchTablePathTo(x) || x.TableName == tableTo).Count;
                int wanted = Math.Max(1, outer.Count);
                while (count > wanted)
                {
                    int last = sInfo.Tables.FindLastIndex(x => matcher.MatchTablePathTo(x) || x.TableName == tableTo);
                    DeleteTableF8(sView, sInfo, last, sInfo.Tables[last].Location.TableTemplateRowStart - 1, 0, false);
                    count--;
                }
                while (count < wanted)
                {
                    InsertTableF7(sView, sInfo, first + count - 1);
                    count++;
                }

                Dictionary<int, int> copyCols = new Dictionary<int, int>();
                Dictionary<int, int> sumCols = new Dictionary<int, int>();
                SplitColumns(calcCols, copyCols, sumCols);
                for (int g = 0; g < wanted; g++)
                {
                    HTKKCMCTableInfo dst = sInfo.Tables[first + g];
                    List<RowGroup> inner = new List<RowGroup>();
                    if (g < outer.Count)
                    {
                        foreach (KeyValuePair<int, int> pair in keyCols)
                            sView.Cells[GetHeaderRow(dst, pair.Value), pair.Value - 1].Value = sView.Cells[outer[g].FirstRow, pair.Key - 1].Value;
                        foreach (KeyValuePair<int, int> pair in headerCols)
                            sView.Cells[GetHeaderRow(dst, pair.Value), pair.Value - 1].Value = sView.Cells[outer[g].FirstRow, pair.Key - 1].Value;
                        List<RowGroup> all = GroupRows(sView, tables, copyCols.Keys.ToList(), sumCols.Keys.ToList(), -1, "");
                        foreach (RowGroup group in all)
                        {
                            // Only the rows of this outer group count towards its table.
                            RowGroup part = new RowGroup();
                            part.Key = group.Key;
                            part.View = sView;
                            foreach (int row in group.Rows)
                            {
                                if (!outer[g].Rows.Contains(row))
                                    continue;
                                if (part.Rows.Count == 0)
                                    part.FirstRow = row;
                                part.Rows.Add(row);
                                foreach (int col in sumCols.Keys)
                                {
                                    if (!part.Sums.ContainsKey(col))
                                        part.Sums.Add(col, 0);
                                    part.Sums[col] += ConvertHelpers.ConvertToDouble(sView.Cells[row, col - 1].Value);
                                }
                            }
                            if (part.Rows.Count > 0)
                                inner.Add(part);
                        }
                    }
                    Dictionary<string, int> groupRows = null;
                    WriteGroups(inner, sView, sInfo, first + g, copyCols, sumCols, ref groupRows);
                    if (isReindex)
                        fpSpReindexingTableTemplate(sView, dst);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recomputes the rows of the tables tableTo from the tables tableFrom: each target row's
        /// sumCols become the sums over the source rows whose key (colKeyFrom) equals the target
        /// row's key (colKeyTo).
        /// </summary>
        public static void TinhLaiCacGiaTriKhiThayDoiTuBangSangBang(SheetView sView, HTKKCMCSheetInfo sInfo, string tableFrom, string tableTo, int colKeyFrom, int colKeyTo, List<int> sumCols)
        {
            RecalculateByKeys(sView, sInfo, tableFrom, tableTo, new List<int>() { colKeyFrom }, new List<int>() { colKeyTo }, sumCols);
        }

        /// <summary>
        /// TinhLaiCacGiaTriKhiThayDoiTuBangSangBang with a key of two columns.
        /// </summary>
        public static void TinhLaiCacGiaTriKhiThayDoiTuBangF7SangBangF7(SheetView sView, HTKKCMCSheetInfo sInfo, string tableFrom, string tableTo, int colKeyFrom1, int colKeyTo1, int colKeyFrom2, int colKeyTo2, List<int> sumCols)
        {
            RecalculateByKeys(sView, sInfo, tableFrom, tableTo, new List<int>() { colKeyFrom1, colKeyFrom2 }, new List<int>() { colKeyTo1, colKeyTo2 }, sumCols);
        }

        private static void RecalculateByKeys(SheetView sView, HTKKCMCSheetInfo sInfo, string tableFrom, string tableTo, List<int> keysFrom, List<int> keysTo, List<int> sumCols)
        {
            try
            {
                TablePathRangeMatcher matcher = new TablePathRangeMatcher();
                matcher.tablePathFrom = tableFrom;
                matcher.tablePathTo = tableTo;
                List<HTKKCMCTableInfo> sources = sInfo.Tables.FindAll(x => matcher.MatchTablePathFrom(x) || x.TableName == tableFrom);
                List<RowGroup> groups = GroupRows(sView, sources, keysFrom, sumCols, -1, "");
                foreach (HTKKCMCTableInfo table in sInfo.Tables.FindAll(x => matcher.MatchTablePathTo(x) || x.TableName == tableTo))
                {
                    int rowStart = table.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        string key = "";
                        foreach (int col in keysTo)
                        {
                            key += sView.Cells[rowStart + i - 1, col - 1].Text.Trim() + "###";
                        }
                        RowGroup group = groups.Find(x => x.Key == key);
                        foreach (int col in sumCols)
                        {
                            sView.Cells[rowStart + i - 1, col - 1].Value = group == null ? 0 : group.Sums[col];
                        }
                        UpdateFromSViewToSInfo(sView, rowStart + i, -1, table.RowsInfo, table);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Totals per key: table dstIndex gets one row per distinct value of the source's colKey
        /// (rows with nothing in colCheck are left out), with its key in colKeyDst, the name shown
        /// in colName, and the sumCols pairs summed.
        /// </summary>
        public static void TongCongTheoTungTinh(HTKKCMCSheetInfo sInfo, SheetView sViewSrc, HTKKCMCTableInfo tableSrc, int colKey, int colCheck, SheetView sViewDst, HTKKCMCTableInfo tableDst, int dstIndex, int colKeyDst, int colName, Dictionary<int, int> sumCols)
        {
            try
            {
                List<RowGroup> groups = GroupRows(sViewSrc, new List<HTKKCMCTableInfo>() { tableSrc }, new List<int>() { colKey }, sumCols.Keys.ToList(), -1, "");
                List<RowGroup> checkedGroups = new List<RowGroup>();
                foreach (RowGroup group in groups)
                {
                    if (!string.IsNullOrEmpty(sViewSrc.Cells[group.FirstRow, colCheck - 1].Text.Trim()))
                        checkedGroups.Add(group);
                }
                Dictionary<int, int> copyCols = new Dictionary<int, int>();
                copyCols.Add(colKey, colKeyDst);
                if (!copyCols.ContainsKey(colName))
                    copyCols.Add(colName, colName);
                Dictionary<string, int> groupRows = null;
                WriteGroups(checkedGroups, sViewDst, sInfo, dstIndex, copyCols, sumCols, ref groupRows);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Copies the rows of table tablePathSrc (sheet sheetSrc) whose type column colLoai holds
        /// one of the codes into table tablePathDst (sheet sheetDst), srcCols[k] into dstCols[k].
        /// </summary>
        public static void TongHopTuBangSangBangTheoLoai(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int sheetSrc, int sheetDst, string tablePathSrc, string tablePathDst, List<int> srcCols, List<int> dstCols, List<string> maLoai, int colLoai)
        {
            try
            {
                SheetView sViewSrc = winFpSpread.Sheets[sheetSrc];
                SheetView sViewDst = winFpSpread.Sheets[sheetDst];
                HTKKCMCSheetInfo sInfoSrc = ToKhaiInfo.SheetInfos[sheetSrc];
                HTKKCMCSheetInfo sInfoDst = ToKhaiInfo.SheetInfos[sheetDst];
                TablePathMatcher matcher = new TablePathMatcher();
                matcher.tablePath = tablePathSrc;
                HTKKCMCTableInfo tableSrc = sInfoSrc.Tables.Find(matcher.MatchTablePath);
                matcher.tablePath = tablePathDst;
                int dstIndex = sInfoDst.Tables.FindIndex(matcher.MatchTablePath);
                if (tableSrc == null || dstIndex < 0)
                    return;
                List<int> rows = new List<int>();
                int rowStart = tableSrc.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < tableSrc.RowsValues.Count; i++)
                {
                    if (maLoai.Contains(sViewSrc.Cells[rowStart + i - 1, colLoai - 1].Text.Trim()))
                        rows.Add(rowStart + i - 1);
                }
                ResizeTable(sViewDst, sInfoDst, dstIndex, rows.Count);
                HTKKCMCTableInfo tableDst = sInfoDst.Tables[dstIndex];
                if (rows.Count == 0)
                {
                    setDefaultAllTable(sViewDst, tableDst);
                    return;
                }
                int dstStart = tableDst.Location.DataLocationTemplateRowStart;
                for (int r = 0; r < rows.Count; r++)
                {
                    for (int k = 0; k < srcCols.Count && k < dstCols.Count; k++)
                    {
                        sViewDst.Cells[dstStart + r - 1, dstCols[k] - 1].Value = sViewSrc.Cells[rows[r], srcCols[k] - 1].Value;
                    }
                    UpdateFromSViewToSInfo(sViewDst, dstStart + r, -1, tableDst.RowsInfo, tableDst);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Writes value into 1-based column col of every data row of a table.
        /// </summary>
        public static void SetLaiDongConBangF5(SheetView sView, HTKKCMCTableInfo table, object value, int col)
        {
            int rowStart = table.Location.DataLocationTemplateRowStart;
            for (int i = 0; i < table.RowsValues.Count; i++)
            {
                sView.Cells[rowStart + i - 1, col - 1].Value = value;
            }
        }

        /// <summary>
        /// Writes value into 1-based column col of every data row of a table, and into RowsValues.
        /// </summary>
        public static void SetAllRowSame(SheetView sView, HTKKCMCTableInfo table, int col, string value)
        {
            int rowStart = table.Location.DataLocationTemplateRowStart;
            for (int i = 0; i < table.RowsValues.Count; i++)
            {
                sView.Cells[rowStart + i - 1, col - 1].Value = value;
                UpdateFromSViewToSInfo(sView, rowStart + i, col, table.RowsInfo, table);
            }
        }

        /// <summary>
        /// The child rows of a table group repeat their parent: for each table (all when
        /// tableIndex is -1) and each of its data rows (only the 1-based row iRow when it is not
        /// -1), 1-based column colDongCon takes the value that column colValue has in the
        /// table's header row (Text instead of Value when iType is 1).
        /// </summary>
        public static void SetLaiDongCon(SheetView sView, HTKKCMCSheetInfo sInfo, int tableIndex, int iRow, int colValue, int colDongCon, int iType = 0)
        {
            try
            {
                for (int t = 0; t < sInfo.Tables.Count; t++)
                {
                    if (tableIndex >= 0 && t != tableIndex)
                        continue;
                    HTKKCMCTableInfo table = sInfo.Tables[t];
                    int headerRow = GetHeaderRow(table, colValue);
                    object value = iType == 1 ? sView.Cells[headerRow, colValue - 1].Text : sView.Cells[headerRow, colValue - 1].Value;
                    int rowStart = table.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        if (iRow >= 0 && rowStart + i != iRow)
                            continue;
                        sView.Cells[rowStart + i - 1, colDongCon - 1].Value = value;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Every data row of a table takes the first row's values in the given 1-based columns;
        /// with isLock those cells of the later rows are locked (unlocked otherwise), and with
        /// isUpdateInfo RowsValues follows.
        /// </summary>
        public static void SetAllValueInRowSame_Table(SheetView sView, HTKKCMCTableInfo table, List<int> cols, bool isLock, bool isUpdateInfo = true)
        {
            try
            {
                int rowStart = table.Location.DataLocationTemplateRowStart;
                for (int i = 1; i < table.RowsValues.Count; i++)
                {
                    foreach (int col in cols)
                    {
                        sView.Cells[rowStart + i - 1, col - 1].Value = sView.Cells[rowStart - 1, col - 1].Value;
                        sView.Cells[rowStart + i - 1, col - 1].Locked = isLock;
                    }
                    if (isUpdateInfo)
                        UpdateFromSViewToSInfo(sView, rowStart + i, -1, table.RowsInfo, table);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Each data row after the first takes the row above's values in the given 1-based
        /// columns; with isLock those cells are locked.
        /// </summary>
        public static void UpdateCacHangSauGiongHangTruocDo(SheetView sView, HTKKCMCTableInfo table, List<int> cols, bool isLock)
        {
            try
            {
                int rowStart = table.Location.DataLocationTemplateRowStart;
                for (int i = 1; i < table.RowsValues.Count; i++)
                {
                    foreach (int col in cols)
                    {
                        sView.Cells[rowStart + i - 1, col - 1].Value = sView.Cells[rowStart + i - 2, col - 1].Value;
                        if (isLock)
                            sView.Cells[rowStart + i - 1, col - 1].Locked = true;
                    }
                    UpdateFromSViewToSInfo(sView, rowStart + i, -1, table.RowsInfo, table);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Very large tables shown page by page

        /// <summary>
        /// The segments last drawn for each sheet info.
        /// </summary>
        private static Dictionary<HTKKCMCSheetInfo, List<SheetTablePageSegment>> pageSegments = new Dictionary<HTKKCMCSheetInfo, List<SheetTablePageSegment>>();

        private static HTKKCMCSheetInfo pageSheetInfo;

        /// <summary>
        /// The number of data rows a page shows: the value of the sheet's static cell at cellId
        /// (e.g. "P2"), or 100 when the sheet has none.
        /// </summary>
        public static int tinhPageSize_Large(HTKKCMCSheetInfo sInfo, string cellId)
        {
            int pageSize = 0;
            try
            {
                if (!string.IsNullOrEmpty(cellId))
                {
                    Match match = Regex.Match(cellId.Replace("_", ""), "^([A-Za-z]+)([0-9]+)$");
                    if (match.Success)
                    {
                        int col = HTKKFile.ColumnLettersToIndex(match.Groups[1].Value.ToUpper());
                        int row = Convert.ToInt32(match.Groups[2].Value);
                        HTKKCMCCellInfo cell = sInfo.StaticCells.Find(x => x.CellTemplate != null && x.CellTemplate.RowIndex == row && x.CellTemplate.ColIndex == col);
                        if (cell != null)
                            pageSize = ConvertHelpers.ConvertToInt(string.IsNullOrEmpty(cell.Value) ? cell.DefaultValue : cell.Value, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return pageSize > 0 ? pageSize : 100;
        }

        /// <summary>
        /// Draws page page of a very large sheet: the data rows of all its tables, one after the
        /// other, are cut into pages of _pageSize rows; each table shows the rows of the page on as
        /// many sheet rows (its template row stays when it has none, hidden). The table positions
        /// in sInfo stay those of the whole data. _page and _totalPage follow, and dataInfoOld is
        /// the last table's segment.
        /// </summary>
        public static void ShowSheetTablePage(FpSpread winFpSpread, int sheetIndex, HTKKCMCSheetInfo sInfo, int page)
        {
            ShowPage(winFpSpread, sheetIndex, sInfo, page, -1);
        }

        /// <summary>
        /// ShowSheetTablePage for a sheet whose page size is held in cellPage and whose rows are
        /// copied up to column nameColEnd.
        /// </summary>
        public static void showPageLargeData1(FpSpread winFpSpread, int sheetIndex, HTKKCMCSheetInfo sInfo, int page, string nameColEnd, string cellPage)
        {
            if (_pageSize == 0)
                _pageSize = tinhPageSize_Large(sInfo, cellPage);
            ShowPage(winFpSpread, sheetIndex, sInfo, page, HTKKFile.ColumnLettersToIndex(nameColEnd));
        }

        private static void ShowPage(FpSpread winFpSpread, int sheetIndex, HTKKCMCSheetInfo sInfo, int page, int lastCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[sheetIndex];
                if (_pageSize == 0)
                    _pageSize = tinhPageSize_Large(sInfo, "");
                int total = 0;
                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    total += table.RowsValues.Count;
                }
                _totalPage = Math.Max(1, (total + _pageSize - 1) / _pageSize);
                if (page >= _totalPage)
                    page = _totalPage - 1;
                if (page < 0)
                    page = 0;
                _page = page;

                List<SheetTablePageSegment> old;
                if (!pageSegments.TryGetValue(sInfo, out old) || old.Count != sInfo.Tables.Count)
                {
                    old = new List<SheetTablePageSegment>();
                    for (int t = 0; t < sInfo.Tables.Count; t++)
                    {
                        SheetTablePageSegment first = new SheetTablePageSegment();
                        first.TableIndex = t;
                        first.SheetRows = 1;
                        old.Add(first);
                    }
                }

                // The new segments, over the data rows of all tables taken one after the other.
                List<SheetTablePageSegment> segments = new List<SheetTablePageSegment>();
                int before = 0;
                int shift = 0;
                int windowStart = page * _pageSize;
                for (int t = 0; t < sInfo.Tables.Count; t++)
                {
                    HTKKCMCTableInfo table = sInfo.Tables[t];
                    SheetTablePageSegment segment = new SheetTablePageSegment();
                    segment.TableIndex = t;
                    segment.RowStart = Math.Max(0, windowStart - before);
                    int end = Math.Min(table.RowsValues.Count, windowStart + _pageSize - before);
                    segment.RowCount = Math.Max(0, end - segment.RowStart);
                    segment.SheetRows = Math.Max(1, segment.RowCount);
                    segment.showFooter = page == _totalPage - 1;
                    // The template row of the table sits where the whole data would start, less
                    // the extra rows of the tables above.
                    segment.SheetRowStart = table.Location.DataLocationTemplateRowStart - before + t + shift;
                    shift += segment.SheetRows - 1;
                    before += table.RowsValues.Count;
                    segments.Add(segment);
                }

                // The sheet rows of each table are added or removed, from the last table up, so
                // the rows of the tables above stay where they are.
                int oldShift = 0;
                List<int> oldStarts = new List<int>();
                for (int t = 0; t < old.Count; t++)
                {
                    oldStarts.Add(segments[t].SheetRowStart - SumRows(segments, t) + oldShift);
                    oldShift += old[t].SheetRows - 1;
                }
                int colCount = lastCol > 0 ? lastCol : -1;
                for (int t = segments.Count - 1; t >= 0; t--)
                {
                    int start = oldStarts[t];
                    int diff = segments[t].SheetRows - old[t].SheetRows;
                    if (diff > 0)
                    {
                        sView.Rows.Add(start + old[t].SheetRows - 1, diff);
                        for (int k = 0; k < diff; k++)
                        {
                            sView.CopyRange(start - 1, lastCol > 0 ? 0 : -1, start + old[t].SheetRows - 1 + k, lastCol > 0 ? 0 : -1, 1, colCount, false);
                        }
                    }
                    else if (diff < 0)
                    {
                        sView.Rows.Remove(start + segments[t].SheetRows - 1, -diff);
                    }
                }

                for (int t = 0; t < segments.Count; t++)
                {
                    HTKKCMCTableInfo table = sInfo.Tables[t];
                    SheetTablePageSegment segment = segments[t];
                    sView.Rows[segment.SheetRowStart - 1].Visible = segment.RowCount > 0;
                    for (int j = 0; j < segment.RowCount; j++)
                    {
                        List<string> values = table.RowsValues[segment.RowStart + j].RowValue;
                        int row = segment.SheetRowStart + j;
                        for (int c = 0; c < table.RowsInfo.Cells.Count; c++)
                        {
                            HTKKCMCTableCellInfo cell = table.RowsInfo.Cells[c];
                            HTKKFile.RemoveValidate(sView, row - 1, cell.CellTemplate.ColIndex - 1);
                            if (!string.IsNullOrEmpty(sView.Cells[row - 1, cell.CellTemplate.ColIndex - 1].Formula))
                                continue;
                            BindCellValue(sView, row, cell.CellTemplate.ColIndex, cell.Controltype, c < values.Count ? values[c] : cell.DefaultValue);
                        }
                        if (table.iColumnSTT > 0)
                            sView.Cells[row - 1, table.iColumnSTT - 1].Text = (segment.RowStart + j + 1).ToString();
                    }
                }
                pageSegments[sInfo] = segments;
                pageSheetInfo = sInfo;
                dataInfoOld = segments.Count > 0 ? segments[segments.Count - 1] : null;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private static int SumRows(List<SheetTablePageSegment> segments, int count)
        {
            int sum = 0;
            for (int t = 0; t < count; t++)
            {
                sum += segments[t].SheetRows - 1;
            }
            return sum;
        }

        private static SheetTablePageSegment GetPageSegment(HTKKCMCSheetInfo sInfo, int tableIndex)
        {
            List<SheetTablePageSegment> segments;
            if (sInfo == null || !pageSegments.TryGetValue(sInfo, out segments))
                return null;
            SegmentTableIndexMatcher matcher = new SegmentTableIndexMatcher();
            matcher.tableIndex = tableIndex;
            return segments.Find(matcher.MatchSegmentTableIndex);
        }

        /// <summary>
        /// The table that shows the row _page * _pageSize + sheet row (as the forms compute it) on
        /// the current page, or -1.
        /// </summary>
        public static int timBangBatDauSView(HTKKCMCSheetInfo sInfo, int row)
        {
            int sheetRow = row - _page * _pageSize;
            for (int t = 0; t < sInfo.Tables.Count; t++)
            {
                SheetTablePageSegment segment = GetPageSegment(sInfo, t);
                if (segment == null)
                {
                    if (sheetRow >= sInfo.Tables[t].Location.DataLocationTemplateRowStart && sheetRow < sInfo.Tables[t].Location.DataLocationTemplateRowStart + Math.Min(_pageSize, sInfo.Tables[t].RowsValues.Count))
                        return t;
                    continue;
                }
                if (sheetRow >= segment.SheetRowStart && sheetRow < segment.SheetRowStart + segment.RowCount)
                    return t;
            }
            return -1;
        }

        /// <summary>
        /// Copies a 1-based sheet row of the current page into its row of table tableIndex;
        /// false when the row shows no row of that table.
        /// </summary>
        public static bool UpdateFromSViewToSInfoLarge(SheetView sView, int row, int col, HTKKCMCRowInfo rowInfo, HTKKCMCSheetInfo sInfo, int tableIndex)
        {
            try
            {
                if (tableIndex < 0 || tableIndex >= sInfo.Tables.Count)
                    return false;
                HTKKCMCTableInfo table = sInfo.Tables[tableIndex];
                SheetTablePageSegment segment = GetPageSegment(sInfo, tableIndex);
                int idx;
                if (segment == null)
                {
                    idx = row - table.Location.DataLocationTemplateRowStart;
                }
                else
                {
                    if (row < segment.SheetRowStart || row >= segment.SheetRowStart + segment.RowCount)
                        return false;
                    idx = segment.RowStart + row - segment.SheetRowStart;
                }
                if (idx < 0 || idx >= table.RowsValues.Count)
                    return false;
                UpdateRowValue(sView, row, col, rowInfo, table.RowsValues[idx]);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Copies a 1-based cell outside the table rows into the static cell (of the sheet or of a
        /// table's header or footer) it shows.
        /// </summary>
        public static void UpdateFromSViewToSInfoStaticLarge(SheetView sView, int row, int col, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                List<HTKKCMCCellInfo> cells = new List<HTKKCMCCellInfo>(sInfo.StaticCells);
                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    if (table.Header != null)
                        cells.AddRange(table.Header.StaticCells);
                    if (table.Footer != null)
                        cells.AddRange(table.Footer.StaticCells);
                }
                foreach (HTKKCMCCellInfo cell in cells)
                {
                    if (cell.CellTemplate != null && cell.CellTemplate.RowIndex == row && cell.CellTemplate.ColIndex == col)
                        cell.Value = GetValueCustom(sView, row, col, cell.Controltype);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Marks the errors stored with the rows shown on the current page: a validation appends
        /// to a row "error", the 1-based column, the message and the level (2 pink, 1 yellow).
        /// </summary>
        public static void showRowsErrorLarge(SheetView sView, HTKKCMCSheetInfo sInfo = null)
        {
            try
            {
                if (sInfo == null)
                    sInfo = pageSheetInfo;
                if (sInfo == null)
                    return;
                for (int t = 0; t < sInfo.Tables.Count; t++)
                {
                    HTKKCMCTableInfo table = sInfo.Tables[t];
                    SheetTablePageSegment segment = GetPageSegment(sInfo, t);
                    if (segment == null)
                        continue;
                    int width = table.RowsInfo.Cells.Count;
                    for (int j = 0; j < segment.RowCount; j++)
                    {
                        List<string> values = table.RowsValues[segment.RowStart + j].RowValue;
                        int row = segment.SheetRowStart + j;
                        for (int k = width; k + 3 < values.Count; k += 4)
                        {
                            if (values[k] != "error")
                                continue;
                            int col = ConvertHelpers.ConvertToInt(values[k + 1], 0);
                            if (col < 1)
                                continue;
                            if (values[k + 3] == "1")
                                HTKKFile.SetNodeBackGroundYellow(sView, row - 1, col - 1, values[k + 2]);
                            else
                                HTKKFile.SetNodeBackGroundPink(sView, row - 1, col - 1, values[k + 2], segment.RowStart + j + 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Tax offices and places

        private static void SetText(SheetView sView, int row, int col, string text)
        {
            if (row > 0 && col > 0)
                sView.Cells[row - 1, col - 1].Text = text ?? "";
        }

        /// <summary>
        /// Fills the tax office cells of a 1-based row: the department (name and code) and the
        /// sub-department, whose drop-down lists the sub-departments of the department.
        /// </summary>
        public static void ThayDoiCQTTheoTinhDynamic2(SheetView sView, string tenCQTCapCuc, string maCQTCapCuc, string tenCQTChiCuc, string maCQTChiCuc, int iRow, int colTenCQTCuc, int colMaCQTCuc, int colTenCQTChiCuc, int colMaCQTChiCuc)
        {
            try
            {
                if (!string.IsNullOrEmpty(maCQTCapCuc))
                    InsertCombobox(sView, iRow, colTenCQTChiCuc, HTKKWinDictionaryDiaDanh.getCoQuanThueQuanLybyMaCoQuanThueCapCuc(maCQTCapCuc), false);
                SetText(sView, iRow, colTenCQTCuc, tenCQTCapCuc);
                SetText(sView, iRow, colMaCQTCuc, maCQTCapCuc);
                SetText(sView, iRow, colTenCQTChiCuc, tenCQTChiCuc);
                SetText(sView, iRow, colMaCQTChiCuc, maCQTChiCuc);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The tax office cells of a place (1-based rows and columns) from its province code: the
        /// department of the province (its code is the province code followed by "00") and its
        /// drop-down of sub-departments. An empty province clears and unlocks them; otherwise they
        /// are locked with isLock.
        /// </summary>
        private static void SetCQTTheoTinh(SheetView sView, string maTinh, int rowCuc, int colTenCuc, int rowMaCuc, int colMaCuc, int rowChiCuc, int colTenChiCuc, int rowMaChiCuc, int colMaChiCuc, bool isLock)
        {
            SetText(sView, rowCuc, colTenCuc, "");
            SetText(sView, rowMaCuc, colMaCuc, "");
            SetText(sView, rowChiCuc, colTenChiCuc, "");
            SetText(sView, rowMaChiCuc, colMaChiCuc, "");
            LockUnLockCol(sView, rowCuc, colTenCuc, false, false);
            LockUnLockCol(sView, rowChiCuc, colTenChiCuc, false, false);
            if (string.IsNullOrEmpty(maTinh))
                return;
            string maCQTCapCuc = maTinh + "00";
            if (!HTKKWinDictionaryDiaDanh.CoQuanThueCapCuc.ContainsValue(maCQTCapCuc))
                return;
            string tenCQTCapCuc = HTKKWinDictionaryDiaDanh.CoQuanThueCapCuc.FirstOrDefault(o => o.Value == maCQTCapCuc).Key;
            Dictionary<string, string> dicChiCuc = HTKKWinDictionaryDiaDanh.getCoQuanThueQuanLybyMaCoQuanThueCapCuc(maCQTCapCuc);
            SetText(sView, rowCuc, colTenCuc, tenCQTCapCuc);
            SetText(sView, rowMaCuc, colMaCuc, maCQTCapCuc);
            InsertCombobox(sView, rowChiCuc, colTenChiCuc, dicChiCuc, false);
            if (dicChiCuc.ContainsKey(maCQTCapCuc))
            {
                SetText(sView, rowChiCuc, colTenChiCuc, dicChiCuc[maCQTCapCuc]);
                SetText(sView, rowMaChiCuc, colMaChiCuc, maCQTCapCuc);
            }
            LockUnLockCol(sView, rowCuc, colTenCuc, isLock, false);
            LockUnLockCol(sView, rowChiCuc, colTenChiCuc, isLock, false);
        }

        /// <summary>
        /// The tax office columns of a 1-based table row from the province code maTinh.
        /// </summary>
        public static void ThayDoiCQTTheoTinhDynamic(SheetView sView, string maTinh, int iRow, int colTenCQTCuc, int colMaCQTCuc, int colTenCQTChiCuc, int colMaCQTChiCuc, bool isLock)
        {
            try
            {
                SetCQTTheoTinh(sView, maTinh, iRow, colTenCQTCuc, iRow, colMaCQTCuc, iRow, colTenCQTChiCuc, iRow, colMaCQTChiCuc, isLock);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The tax office cells (given as {column, row}, 0-based) from the province code maTinh.
        /// </summary>
        public static void ThayDoiCQTTheoTinhStatic(SheetView sView, string maTinh, int[] cellTenCQTCuc, int[] cellMaCQTCuc, int[] cellTenCQTChiCuc, int[] cellMaCQTChiCuc, bool isLock)
        {
            try
            {
                SetCQTTheoTinh(sView, maTinh, cellTenCQTCuc[1] + 1, cellTenCQTCuc[0] + 1, cellMaCQTCuc[1] + 1, cellMaCQTCuc[0] + 1,
                    cellTenCQTChiCuc[1] + 1, cellTenCQTChiCuc[0] + 1, cellMaCQTChiCuc[1] + 1, cellMaCQTChiCuc[0] + 1, isLock);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The province of a tax office: the first three characters of its code when they are a
        /// province code of dicTinh, else "".
        /// </summary>
        private static string GetMaTinhTheoCQT(string maCQT, Dictionary<string, string> dicTinh)
        {
            if (string.IsNullOrEmpty(maCQT) || maCQT.Length < 3)
                return "";
            string maTinh = maCQT.Substring(0, 3);
            return dicTinh.ContainsValue(maTinh) ? maTinh : "";
        }

        /// <summary>
        /// The province cells (1-based) of a place from its tax office: name and code of the
        /// province, locked with isLock; the district is emptied and the commune drop-down lists the
        /// communes of the province (in the two-level list when isHaiCap). Office 82500 leaves the
        /// province editable.
        /// </summary>
        private static void SetTinhTheoCQT(SheetView sView, string maCQTCapCuc, int rowTinh, int colTenTinh, int rowMaTinh, int colMaTinh, int rowHuyen, int colTenHuyen, int rowMaHuyen, int colMaHuyen, int rowXa, int colTenXa, int rowMaXa, int colMaXa, bool isLock, bool isHaiCap)
        {
            if (string.IsNullOrEmpty(maCQTCapCuc))
            {
                SetText(sView, rowTinh, colTenTinh, "");
                SetText(sView, rowMaTinh, colMaTinh, "");
                SetText(sView, rowHuyen, colTenHuyen, "");
                SetText(sView, rowMaHuyen, colMaHuyen, "");
                LockUnLockCol(sView, rowTinh, colTenTinh, false, false);
                return;
            }
            if (maCQTCapCuc == "82500")
            {
                LockUnLockCol(sView, rowTinh, colTenTinh, false, false);
                return;
            }
            Dictionary<string, string> dicTinh = isHaiCap ? HTKKWinDictionaryDiaDanh.dicTinhTPMoi : HTKKWinDictionaryDiaDanh.dicTinhTP;
            string maTinh = GetMaTinhTheoCQT(maCQTCapCuc, dicTinh);
            KeyValuePair<string, string> tinh = dicTinh.FirstOrDefault(o => o.Value == maTinh);
            SetText(sView, rowTinh, colTenTinh, tinh.Key);
            SetText(sView, rowMaTinh, colMaTinh, maTinh);
            SetText(sView, rowHuyen, colTenHuyen, "");
            SetText(sView, rowMaHuyen, colMaHuyen, "");
            if (rowXa > 0 && colTenXa > 0 && !string.IsNullOrEmpty(maTinh))
            {
                Dictionary<string, string> dicXa = new Dictionary<string, string>();
                foreach (DiaBanXa xa in HTKKWinDictionaryDiaDanh._diaBanXa)
                {
                    bool ofTinh = isHaiCap ? xa.ParentCode == maTinh + "000" : xa.MaTinh == maTinh;
                    if (ofTinh && !dicXa.ContainsKey(xa.MaXa))
                        dicXa.Add(xa.MaXa, xa.TenXa);
                }
                if (string.IsNullOrEmpty(sView.Cells[rowXa - 1, colTenXa - 1].Text.Trim()))
                    SetText(sView, rowMaXa, colMaXa, "");
                InsertCombobox(sView, rowXa, colTenXa, dicXa, false);
            }
            LockUnLockCol(sView, rowTinh, colTenTinh, isLock, false);
        }

        private static int RowOf(int[] cell)
        {
            return cell == null ? -1 : cell[1] + 1;
        }

        private static int ColOf(int[] cell)
        {
            return cell == null ? -1 : cell[0] + 1;
        }

        /// <summary>
        /// The address cells of the declaration (given as {column, row}, 0-based; null when the
        /// form has none) from the tax office maCQTCapCuc: province filled and locked with isLock,
        /// district emptied, communes of the province in the commune drop-down. The tax office and
        /// agent cells (cellCQT, cellDaiLy) are left to the form.
        /// </summary>
        public static void ThayDoiTinhTheoCQT(string maCQTCapCuc, string maCQTNoiNop, SheetView sView, HTKKPeriodInfo PeriodInfo, int[] cellTenTinh, int[] cellMaTinh, int[] cellTenHuyen, int[] cellMaHuyen, int[] cellTenXa, int[] cellMaXa, int[] cellDiaChi, int[] cellCQT, int[] cellDaiLy, bool isLock)
        {
            try
            {
                SetTinhTheoCQT(sView, maCQTCapCuc, RowOf(cellTenTinh), ColOf(cellTenTinh), RowOf(cellMaTinh), ColOf(cellMaTinh),
                    RowOf(cellTenHuyen), ColOf(cellTenHuyen), RowOf(cellMaHuyen), ColOf(cellMaHuyen),
                    RowOf(cellTenXa), ColOf(cellTenXa), RowOf(cellMaXa), ColOf(cellMaXa), isLock, false);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// ThayDoiTinhTheoCQT in the two-level list of places (no districts); without commune
        /// cells only the province is filled, and locked.
        /// </summary>
        public static void ThayDoiTinhTheoCQT2Cap(string maCQTCapCuc, string maCQTNoiNop, SheetView sView, HTKKPeriodInfo PeriodInfo, int[] cellTenTinh, int[] cellMaTinh, int[] cellTenHuyen, int[] cellMaHuyen, int[] cellTenXa = null, int[] cellMaXa = null, int[] cellDiaChi = null, int[] cellCQT = null, int[] cellDaiLy = null, bool isLock = true)
        {
            try
            {
                SetTinhTheoCQT(sView, maCQTCapCuc, RowOf(cellTenTinh), ColOf(cellTenTinh), RowOf(cellMaTinh), ColOf(cellMaTinh),
                    RowOf(cellTenHuyen), ColOf(cellTenHuyen), RowOf(cellMaHuyen), ColOf(cellMaHuyen),
                    RowOf(cellTenXa), ColOf(cellTenXa), RowOf(cellMaXa), ColOf(cellMaXa), isLock, true);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks the address cells against the tax office: the province and (with isCheckXa)
        /// the commune must be filled, and unless the office is 82500 the province must be the
        /// office's own. Marks the cells and returns true on an error.
        /// </summary>
        public static bool CheckTinhTheoCQT(string maCQTCapCuc, string maCQTNoiNop, SheetView sView, HTKKPeriodInfo PeriodInfo, int[] cellTenTinh, int[] cellMaTinh, int[] cellTenHuyen, int[] cellMaHuyen, int[] cellTenXa, int[] cellMaXa, int[] cellDiaChi, int[] cellCQT, int[] cellDaiLy, bool isCheckXa, bool isCheckHuyen = false)
        {
            return CheckTinhTheoCQT(maCQTCapCuc, sView, cellTenTinh, cellMaTinh, cellTenHuyen, cellTenXa, isCheckXa, isCheckHuyen, HTKKWinDictionaryDiaDanh.dicTinhTP);
        }

        /// <summary>
        /// CheckTinhTheoCQT in the two-level list of places.
        /// </summary>
        public static bool CheckTinhTheoCQTDbhc(string maCQTCapCuc, string maCQTNoiNop, SheetView sView, HTKKPeriodInfo PeriodInfo, int[] cellTenTinh, int[] cellMaTinh, int[] cellTenHuyen, int[] cellMaHuyen, int[] cellTenXa, int[] cellMaXa, int[] cellDiaChi, int[] cellCQT, int[] cellDaiLy, bool isCheckXa, bool isCheckHuyen = false)
        {
            return CheckTinhTheoCQT(maCQTCapCuc, sView, cellTenTinh, cellMaTinh, cellTenHuyen, cellTenXa, isCheckXa, isCheckHuyen, HTKKWinDictionaryDiaDanh.dicTinhTPMoi);
        }

        private static bool CheckTinhTheoCQT(string maCQTCapCuc, SheetView sView, int[] cellTenTinh, int[] cellMaTinh, int[] cellTenHuyen, int[] cellTenXa, bool isCheckXa, bool isCheckHuyen, Dictionary<string, string> dicTinh)
        {
            bool isError = false;
            try
            {
                if (cellTenTinh != null && CheckCell(sView, cellTenTinh[1], cellTenTinh[0], "Phải chọn tỉnh/thành phố"))
                    isError = true;
                if (isCheckHuyen && cellTenHuyen != null && CheckCell(sView, cellTenHuyen[1], cellTenHuyen[0], "Phải chọn quận/huyện"))
                    isError = true;
                if (isCheckXa && cellTenXa != null && CheckCell(sView, cellTenXa[1], cellTenXa[0], "Phải chọn xã/phường"))
                    isError = true;
                if (!isError && cellMaTinh != null && cellTenTinh != null && !string.IsNullOrEmpty(maCQTCapCuc) && maCQTCapCuc != "82500")
                {
                    string maTinh = GetMaTinhTheoCQT(maCQTCapCuc, dicTinh);
                    if (!string.IsNullOrEmpty(maTinh) && sView.Cells[cellMaTinh[1], cellMaTinh[0]].Text.Trim() != maTinh)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellTenTinh[1], cellTenTinh[0], "Tỉnh/thành phố không thuộc địa bàn của cơ quan thuế", 0);
                        isError = true;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return isError;
        }

        private static bool CheckCell(SheetView sView, int row, int col, string message)
        {
            HTKKFile.RemoveValidate(sView, row, col, true);
            if (!string.IsNullOrEmpty(sView.Cells[row, col].Text.Trim()))
                return false;
            HTKKFile.SetNodeBackGroundPink(sView, row, col, message, 0);
            return true;
        }

        /// <summary>
        /// The tax office of the declaration: the one chosen for the period, else the taxpayer's.
        /// </summary>
        private static string GetMaCQTKeKhai(HTKKCMCTTinChungInfo header, HTKKPeriodInfo PeriodInfo)
        {
            if (PeriodInfo != null && !string.IsNullOrEmpty(PeriodInfo.maCQTCapCuc))
                return PeriodInfo.maCQTCapCuc;
            return header == null ? "" : header.maCQTCapCuc;
        }

        /// <summary>
        /// The address cells among the static cells of 1-based rows fromRow..toRow, by control
        /// type: the province ("100", or "5") with its code in CellSelectedValue and its commune
        /// list cell in ChildCell.
        /// </summary>
        private static HTKKCMCCellInfo GetCellTinh(HTKKCMCSheetInfo sInfo, int fromRow, int toRow)
        {
            return sInfo.StaticCells.Find(x => x.CellTemplate != null && x.CellTemplate.RowIndex >= fromRow && x.CellTemplate.RowIndex <= toRow && (x.Controltype == "100" || x.Controltype == "5"));
        }

        /// <summary>
        /// The address block (static cells of 1-based rows fromRow..toRow) in the two-level list
        /// of places: province from the declaration's tax office, locked; commune list of that
        /// province; the district cells (given as {column, row}) emptied and locked, since the
        /// two-level list has none.
        /// </summary>
        public static void ThayDoiTinhTheoCQT2Cap(HTKKCMCTTinChungInfo header, SheetView sView, HTKKPeriodInfo PeriodInfo, HTKKCMCSheetInfo sInfo, int fromRow, int toRow, int[] cellTenHuyen, int[] cellMaHuyen)
        {
            try
            {
                HTKKCMCCellInfo cellTinh = GetCellTinh(sInfo, fromRow, toRow);
                if (cellTinh == null)
                    return;
                int rowMa = cellTinh.CellSelectedValue == null ? -1 : cellTinh.CellSelectedValue.RowIndex;
                int colMa = cellTinh.CellSelectedValue == null ? -1 : cellTinh.CellSelectedValue.ColIndex;
                int rowXa = cellTinh.ChildCell == null ? -1 : cellTinh.ChildCell.RowIndex;
                int colXa = cellTinh.ChildCell == null ? -1 : cellTinh.ChildCell.ColIndex;
                SetTinhTheoCQT(sView, GetMaCQTKeKhai(header, PeriodInfo), cellTinh.CellTemplate.RowIndex, cellTinh.CellTemplate.ColIndex, rowMa, colMa,
                    RowOf(cellTenHuyen), ColOf(cellTenHuyen), RowOf(cellMaHuyen), ColOf(cellMaHuyen), rowXa, colXa, -1, -1, true, true);
                if (cellTenHuyen != null)
                    LockUnLockCol(sView, RowOf(cellTenHuyen), ColOf(cellTenHuyen), true, true);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks the address block (static cells of 1-based rows fromRow..toRow): the province
        /// and commune must be filled and the province must be the one of the declaration's tax
        /// office (except office 82500). Marks the cells and returns true on an error.
        /// </summary>
        public static bool CheckTinhTheoCQTDbhc(HTKKCMCTTinChungInfo header, SheetView sView, HTKKPeriodInfo PeriodInfo, HTKKCMCSheetInfo sInfo, int fromRow, int toRow)
        {
            bool isError = false;
            try
            {
                HTKKCMCCellInfo cellTinh = GetCellTinh(sInfo, fromRow, toRow);
                if (cellTinh == null)
                    return false;
                if (CheckCell(sView, cellTinh.CellTemplate.RowIndex - 1, cellTinh.CellTemplate.ColIndex - 1, "Phải chọn tỉnh/thành phố"))
                    isError = true;
                if (cellTinh.ChildCell != null && CheckCell(sView, cellTinh.ChildCell.RowIndex - 1, cellTinh.ChildCell.ColIndex - 1, "Phải chọn xã/phường"))
                    isError = true;
                string maCQT = GetMaCQTKeKhai(header, PeriodInfo);
                if (!isError && cellTinh.CellSelectedValue != null && !string.IsNullOrEmpty(maCQT) && maCQT != "82500")
                {
                    Dictionary<string, string> dicTinh = cellTinh.Controltype == "100" ? HTKKWinDictionaryDiaDanh.dicTinhTPMoi : HTKKWinDictionaryDiaDanh.dicTinhTP;
                    string maTinh = GetMaTinhTheoCQT(maCQT, dicTinh);
                    if (!string.IsNullOrEmpty(maTinh) && sView.Cells[cellTinh.CellSelectedValue.RowIndex - 1, cellTinh.CellSelectedValue.ColIndex - 1].Text.Trim() != maTinh)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellTinh.CellTemplate.RowIndex - 1, cellTinh.CellTemplate.ColIndex - 1, "Tỉnh/thành phố không thuộc địa bàn của cơ quan thuế", 0);
                        isError = true;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return isError;
        }

        /// <summary>
        /// A branch row (1-based) must belong to a tax office other than the head office's: its
        /// office code (colMaCQT) must differ from maCQTCapCuc and its province code (colMaTinh)
        /// from the head office's province. The -1 columns are not checked. Marks the name cells
        /// and returns true on an error.
        /// </summary>
        public static bool CheckTinhTheoCQTDangBangKhac_TSC(string maCQTCapCuc, string maCQTNoiNop, SheetView sView, int colTenCQT, int colMaCQT, int colTenTinh, int colMaTinh, int colTenHuyen, int colMaHuyen, int colXa, int iRow)
        {
            bool isError = false;
            try
            {
                if (string.IsNullOrEmpty(maCQTCapCuc))
                    return false;
                if (colMaCQT > 0 && colTenCQT > 0 && sView.Cells[iRow - 1, colMaCQT - 1].Text.Trim() == maCQTCapCuc)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, iRow - 1, colTenCQT - 1, "Cơ quan thuế phải khác cơ quan thuế quản lý trụ sở chính", 0);
                    isError = true;
                }
                string maTinh = GetMaTinhTheoCQT(maCQTCapCuc, HTKKWinDictionaryDiaDanh.dicTinhTP);
                if (colMaTinh > 0 && colTenTinh > 0 && !string.IsNullOrEmpty(maTinh) && sView.Cells[iRow - 1, colMaTinh - 1].Text.Trim() == maTinh)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, iRow - 1, colTenTinh - 1, "Tỉnh/thành phố phải khác tỉnh/thành phố của trụ sở chính", 0);
                    isError = true;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return isError;
        }

        /// <summary>
        /// Runs action on each 1-based data row of table tableIndex (all tables when -1), or only
        /// on row iRow when it is not -1.
        /// </summary>
        private static void ForEachTableRow(HTKKCMCSheetInfo sInfo, int tableIndex, int iRow, Action<int> action)
        {
            if (iRow > 0)
            {
                action(iRow);
                return;
            }
            for (int t = 0; t < sInfo.Tables.Count; t++)
            {
                if (tableIndex >= 0 && t != tableIndex)
                    continue;
                int rowStart = sInfo.Tables[t].Location.DataLocationTemplateRowStart;
                for (int i = 0; i < sInfo.Tables[t].RowsValues.Count; i++)
                {
                    action(rowStart + i);
                }
            }
        }

        /// <summary>
        /// The province (and commune list) columns of table rows from the period's tax office;
        /// iTable and iRow -1 mean every table and every row; -1 columns are skipped.
        /// </summary>
        public static void ThayDoiTinhTheoCQTDangBang(SheetView sView, HTKKCMCSheetInfo sInfo, HTKKPeriodInfo PeriodInfo, int iTable, int colTenTinh, int colMaTinh, int colTenHuyen, int colMaHuyen, int colTenXa, int colMaXa, int iRow, bool isLock)
        {
            try
            {
                ForEachTableRow(sInfo, iTable, iRow, delegate (int row)
                {
                    SetTinhTheoCQT(sView, PeriodInfo.maCQTCapCuc, row, colTenTinh, row, colMaTinh, row, colTenHuyen, row, colMaHuyen, row, colTenXa, row, colMaXa, isLock, false);
                });
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// ThayDoiTinhTheoCQTDangBang in the two-level list of places (no districts).
        /// </summary>
        public static void ThayDoiTinhTheoCQTDangBang2Cap(SheetView sView, HTKKCMCSheetInfo sInfo, HTKKPeriodInfo PeriodInfo, int iTable, int colTenTinh, int colMaTinh, int colTenHuyen, int colMaHuyen, int colTenXa, int colMaXa, int iRow, bool isLock)
        {
            try
            {
                ForEachTableRow(sInfo, iTable, iRow, delegate (int row)
                {
                    SetTinhTheoCQT(sView, PeriodInfo.maCQTCapCuc, row, colTenTinh, row, colMaTinh, row, colTenHuyen, row, colMaHuyen, row, colTenXa, row, colMaXa, isLock, true);
                });
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// ThayDoiTinhTheoCQTDangBang where the commune list holds the communes of the area of the
        /// period's managing tax office.
        /// </summary>
        public static void ThayDoiTinhTheoCQTDangBangDiaBan(SheetView sView, HTKKCMCSheetInfo sInfo, HTKKPeriodInfo PeriodInfo, int iTable, int colTenTinh, int colMaTinh, int colTenHuyen, int colMaHuyen, int colTenXa, int colMaXa, int iRow, bool isLock)
        {
            try
            {
                ForEachTableRow(sInfo, iTable, iRow, delegate (int row)
                {
                    SetTinhTheoCQT(sView, PeriodInfo.maCQTCapCuc, row, colTenTinh, row, colMaTinh, row, colTenHuyen, row, colMaHuyen, -1, -1, -1, -1, isLock, true);
                    if (colTenXa > 0)
                    {
                        string maCQT = string.IsNullOrEmpty(PeriodInfo.maCQTQuanLy) ? PeriodInfo.maCQTCapCuc : PeriodInfo.maCQTQuanLy;
                        InsertCombobox(sView, row, colTenXa, GetDsXaTheoMaCQT(maCQT), false);
                    }
                });
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The tax office columns of table rows from the tax offices of the period (department
        /// and managing office), locked with isLock.
        /// </summary>
        public static void ThayDoiCQTTheoCQTOKyTinhThueDangBang(SheetView sView, HTKKCMCSheetInfo sInfo, HTKKPeriodInfo PeriodInfo, int iTable, int colTenCQTCuc, int colMaCQTCuc, int colTenCQTQuanLy, int colMaCQTQuanLy, int iRow, bool isLock)
        {
            try
            {
                ForEachTableRow(sInfo, iTable, iRow, delegate (int row)
                {
                    ThayDoiCQTTheoTinhDynamic2(sView, PeriodInfo.tenCQTCapCuc, PeriodInfo.maCQTCapCuc, PeriodInfo.tenCQTQuanLy, PeriodInfo.maCQTQuanLy, row, colTenCQTCuc, colMaCQTCuc, colTenCQTQuanLy, colMaCQTQuanLy);
                    LockUnLockCol(sView, row, colTenCQTCuc, isLock, false);
                    LockUnLockCol(sView, row, colTenCQTQuanLy, isLock, false);
                });
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The province of a table row from its tax office codes (1-based columns and row).
        /// </summary>
        public static void ThayDoiTinhTheoCQTDangBang2(string maCQTCapCuc, string maCQTQuanLy, SheetView sView, int colTenTinh, int colMaTinh, int colTenHuyen, int colMaHuyen, int iRow, bool isLock)
        {
            try
            {
                SetTinhTheoCQT(sView, maCQTCapCuc, iRow, colTenTinh, iRow, colMaTinh, iRow, colTenHuyen, iRow, colMaHuyen, -1, -1, -1, -1, isLock, false);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The managing tax office of a 1-based row from its code: its name into colTen and the
        /// code itself into colMa.
        /// </summary>
        public static void GetCQTChiCucTuCQTCuc(string maCQT, SheetView sView, int colTen, int colMa, int iRow)
        {
            try
            {
                SetText(sView, iRow, colTen, HTKKWinDictionaryDiaDanh.GetTenCoQuanThueQuanLy(maCQT));
                SetText(sView, iRow, colMa, maCQT);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// For every data row of a table (0-based columns): the tax office whose code is in
        /// colMaCQT gets its name into colTen and its code into colMa.
        /// </summary>
        public static void BindDataCQTInTable(SheetView sView, HTKKCMCTableInfo table, int colTen, int colMa, int colMaCQT)
        {
            try
            {
                int rowStart = table.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    string maCQT = sView.Cells[rowStart + i - 1, colMaCQT].Text.Trim().Replace(".", "");
                    if (string.IsNullOrEmpty(maCQT))
                        continue;
                    sView.Cells[rowStart + i - 1, colTen].Text = HTKKWinDictionaryDiaDanh.GetTenCoQuanThueQuanLy(maCQT);
                    sView.Cells[rowStart + i - 1, colMa].Text = maCQT;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The department cell (control type "8") of a sheet gets the drop-down of the departments
        /// of the commune maXa; a single one is chosen at once, with its code, and then the managing
        /// office cell (control type "9") the same way with that department's offices of the commune.
        /// </summary>
        public static void setSviewCqtCapCucTheoMaXa_Static(SheetView sView, HTKKCMCSheetInfo sInfo, string maXa)
        {
            try
            {
                HTKKCMCCellInfo cell = sInfo.StaticCells.Find(x => x.Controltype == "8");
                if (cell == null)
                    return;
                Dictionary<string, string> dic = new Dictionary<string, string>();
                foreach (var item in loadCqtCapCucTheoDiaBanXa(maXa))
                {
                    dic[item.Key] = Convert.ToString(item.Value);
                }
                InsertCombobox(sView, cell.CellTemplate.RowIndex, cell.CellTemplate.ColIndex, dic, true);
                if (dic.Count == 1)
                {
                    SetText(sView, cell.CellTemplate.RowIndex, cell.CellTemplate.ColIndex, dic.First().Value);
                    if (cell.CellSelectedValue != null)
                        SetText(sView, cell.CellSelectedValue.RowIndex, cell.CellSelectedValue.ColIndex, dic.First().Key);
                    HTKKCMCCellInfo cellQuanLy = sInfo.StaticCells.Find(x => x.Controltype == "9");
                    if (cellQuanLy == null)
                        return;
                    Dictionary<string, string> dicQuanLy = loadCqtCapChiCucTheoDiaBanXa(dic.First().Key, maXa);
                    InsertCombobox(sView, cellQuanLy.CellTemplate.RowIndex, cellQuanLy.CellTemplate.ColIndex, dicQuanLy, true);
                    if (dicQuanLy.Count == 1)
                    {
                        SetText(sView, cellQuanLy.CellTemplate.RowIndex, cellQuanLy.CellTemplate.ColIndex, dicQuanLy.First().Value);
                        if (cellQuanLy.CellSelectedValue != null)
                            SetText(sView, cellQuanLy.CellSelectedValue.RowIndex, cellQuanLy.CellSelectedValue.ColIndex, dicQuanLy.First().Key);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The managing office cell (control type "9") of a 1-based table row gets the drop-down
        /// of the sub-departments of department maCqtCuc and is emptied.
        /// </summary>
        public static void setSviewCqtCapChiCucTheoMaCqtCuc_Dinamic(SheetView sView, int iRow, HTKKCMCRowInfo rowInfo, string maCqtCuc)
        {
            try
            {
                HTKKCMCTableCellInfo cell = rowInfo.Cells.Find(x => x.Controltype == "9");
                if (cell == null)
                    return;
                InsertCombobox(sView, iRow, cell.CellTemplate.ColIndex, HTKKWinDictionaryDiaDanh.getCoQuanThueQuanLybyMaCoQuanThueCapCuc(maCqtCuc), true);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Map files and imports

        /// <summary>
        /// Sets attribute (e.g. "Caption") to value on the elements of MapMCT.xml that belong to
        /// the Map of menuID and whose findAttribute (e.g. "MCTPath") equals findValue, so that
        /// the supplementary declaration shows the names as the user gave them.
        /// </summary>
        public static void UpdateFileMapMctKhbs(string menuID, string findAttribute, string findValue, string attribute, string value)
        {
            try
            {
                string path = "MapMCT.xml";
                XDocument doc = XDocument.Load(path);
                AttributeContainsMatcher mapMatcher = new AttributeContainsMatcher();
                mapMatcher.attr = "ID";
                mapMatcher.valueAttr = menuID;
                AttributeValueMatcher matcher = new AttributeValueMatcher();
                matcher.findAttribute = findAttribute;
                matcher.findAttributeValue = findValue;
                bool changed = false;
                foreach (XElement map in doc.Root.Elements("Map").Where(mapMatcher.MatchAttributeValue))
                {
                    foreach (XElement element in map.Descendants().Where(matcher.MatchAttribute))
                    {
                        element.SetAttributeValue(attribute, value);
                        changed = true;
                    }
                }
                if (changed)
                    doc.Save(path);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// After a supplementary declaration is exported to fileName: the currency unit of its
        /// supplementary part (the name and code cells of sheet sheetIndex, found by their paths)
        /// is written into the tenDonViTien and maDonViTien elements under the KHBS elements.
        /// </summary>
        public static void ExportXmlKHBSSuaDonViTien(string fileName, FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int sheetIndex, string pathTenDonViTien, string pathMaDonViTien)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                if (sInfo == null)
                    return;
                SheetView sView = winFpSpread.Sheets[sheetIndex];
                UnitCellMatcher matcher = new UnitCellMatcher();
                matcher.pathTenDonViTien = pathTenDonViTien;
                matcher.pathMaDonViTien = pathMaDonViTien;
                HTKKCMCCellInfo cellTen = sInfo.StaticCells.Find(matcher.MatchUnitNameCell);
                HTKKCMCCellInfo cellMa = sInfo.StaticCells.Find(matcher.MatchUnitCodeCell);
                XmlDocument doc = new XmlDocument();
                doc.Load(fileName);
                bool changed = false;
                foreach (XmlNode node in doc.SelectNodes("//*[contains(local-name(), 'KHBS')]//*[local-name()='tenDonViTien' or local-name()='maDonViTien']"))
                {
                    HTKKCMCCellInfo cell = node.LocalName == "tenDonViTien" ? cellTen : cellMa;
                    if (cell == null)
                        continue;
                    node.InnerText = sView.Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Text.Trim();
                    changed = true;
                }
                if (changed)
                    doc.Save(fileName);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Reads the rows of a listing from an Excel file, from 1-based row rowStart until the
        /// row whose 1-based column colCheck is empty (or shows stopValue). Each row cell is read
        /// from its CellBangKe column: dates as dd/MM/yyyy, other values as shown.
        /// </summary>
        public static List<HTKKCMCRowValue> GetDataFromExcelFile(string filePath, HTKKCMCRowInfo rowInfo, int rowStart, string stopValue, int colCheck)
        {
            List<HTKKCMCRowValue> list = new List<HTKKCMCRowValue>();
            FpSpread spread = new FpSpread();
            using (FileStream stream = File.OpenRead(filePath))
            {
                spread.OpenExcel(stream, FarPoint.Excel.ExcelOpenFlags.DataOnly);
            }
            SheetView sView = spread.ActiveSheet;
            for (int i = rowStart - 1; i < sView.NonEmptyRowCount; i++)
            {
                string check = sView.Cells[i, colCheck - 1].Text.Trim();
                if (string.IsNullOrEmpty(check) || (!string.IsNullOrEmpty(stopValue) && check == stopValue))
                    break;
                HTKKCMCRowValue rowValue = new HTKKCMCRowValue();
                rowValue.RowValue = new List<string>();
                foreach (HTKKCMCTableCellInfo cell in rowInfo.Cells)
                {
                    int col = cell.CellBangKe != null ? cell.CellBangKe.ColIndex : cell.CellTemplate.ColIndex;
                    if (col < 1)
                    {
                        rowValue.RowValue.Add("");
                        continue;
                    }
                    Cell excelCell = sView.Cells[i, col - 1];
                    string text = excelCell.Text.Trim();
                    if (cell.Controltype == "14" && !string.IsNullOrEmpty(text) && text.IndexOf("/") < 0 && ConvertHelpers.ConvertToDouble(excelCell.Value) > 0)
                        text = DateTime.FromOADate(Convert.ToDouble(excelCell.Value, CultureInfo.InvariantCulture)).ToString("dd/MM/yyyy");
                    else if (cell.Controltype == "16" && excelCell.Value != null)
                        text = Convert.ToString(excelCell.Value, CultureInfo.CurrentCulture);
                    rowValue.RowValue.Add(text);
                }
                list.Add(rowValue);
            }
            return list;
        }

        /// <summary>
        /// Cells that the form computes but the user may overwrite (MapCongThuc): when a cell that
        /// a mapping refers to changes (1-based iRow, iCol; References lists cell names such as
        /// "E12" or "E_12", or column letters for table rows; none means any change), the mapped
        /// cell (MCTPath, in the table TablePath when Dynamic is 1, "###" in the formula standing
        /// for the row) takes the formula's result as a plain value.
        /// </summary>
        public static void CapNhatCongThucLoaiChoSuaCell(SheetView sView, HTKKCMCSheetInfo sInfo, int iRow, int iCol, List<MapCongThuc> mapCongThuc)
        {
            try
            {
                string colName = HTKKFile.ColumnIndexToLetters(iCol);
                foreach (MapCongThuc map in mapCongThuc)
                {
                    if (map.SheetIndex >= 0 && map.SheetIndex != sInfo.SheetIndex)
                        continue;
                    if (!string.IsNullOrEmpty(map.References))
                    {
                        bool isReference = false;
                        foreach (string reference in map.References.Split(new char[] { ',', ';', '#' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            string r = reference.Trim().Replace("$", "").ToUpper();
                            if (r == colName + iRow || r == colName + "_" + iRow || (map.Dynamic == 1 && r == colName))
                                isReference = true;
                        }
                        if (!isReference)
                            continue;
                    }
                    int row = -1;
                    int col = -1;
                    if (map.Dynamic == 1)
                    {
                        HTKKCMCTableInfo table = sInfo.Tables.Find(x => x.TablePath == map.TablePath);
                        if (table == null || iRow < table.Location.DataLocationTemplateRowStart || iRow >= table.Location.DataLocationTemplateRowStart + table.RowsValues.Count)
                            continue;
                        HTKKCMCTableCellInfo cell = table.RowsInfo.Cells.Find(x => x.Path == map.MCTPath);
                        if (cell == null)
                            continue;
                        row = iRow;
                        col = cell.CellTemplate.ColIndex;
                    }
                    else
                    {
                        HTKKCMCCellInfo cell = sInfo.StaticCells.Find(x => x.Path == map.MCTPath);
                        if (cell == null)
                            continue;
                        row = cell.CellTemplate.RowIndex;
                        col = cell.CellTemplate.ColIndex;
                    }
                    if (row == iRow && col == iCol)
                        continue;
                    Cell target = sView.Cells[row - 1, col - 1];
                    target.Formula = map.Formula.Replace("###", row.ToString());
                    sView.Recalculate();
                    object value = target.Value;
                    target.Formula = "";
                    target.Value = value;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The row types of a table and what they lock or sum, from MapAnHienCotTrongBang.json:
        /// each item is { "tablePath": ..., "colMa": column letters of the type code,
        /// "capN": { "valueMa": code, "colsLock": "E,F", "colsSum": "G,H" }, ... }.
        /// </summary>
        private static int ColumnOf(JToken item, string name)
        {
            string letters = item[name] == null ? "" : (string)item[name];
            return string.IsNullOrEmpty(letters) ? -1 : HTKKFile.ColumnLettersToIndex(letters.Trim().ToUpper());
        }

        private static List<int> ColumnsOf(JToken cap, string name)
        {
            List<int> cols = new List<int>();
            if (cap == null || cap[name] == null)
                return cols;
            foreach (string letters in ((string)cap[name]).Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                cols.Add(HTKKFile.ColumnLettersToIndex(letters.Trim().ToUpper()));
            }
            return cols;
        }

        private static JProperty FindCap(JObject item, string valueMa)
        {
            ValueMaMatcher matcher = new ValueMaMatcher();
            matcher.valueMaSview = valueMa;
            return item.Properties().FirstOrDefault(matcher.MatchValueMa);
        }

        /// <summary>
        /// Locks, on each data row of the tables of the map (only 1-based row iRow when it is not
        /// -1), the columns that the row's type locks, and unlocks the columns other types lock.
        /// </summary>
        public static void lockUnlockColsInTableByFile(SheetView sView, HTKKCMCSheetInfo sInfo, int iRow, int iCol, JArray map)
        {
            try
            {
                if (map == null)
                    return;
                foreach (JObject item in map.OfType<JObject>())
                {
                    TablePathMatcher matcher = new TablePathMatcher();
                    matcher.tablePath = (string)item["tablePath"];
                    int colMa = ColumnOf(item, "colMa");
                    List<int> allCols = new List<int>();
                    foreach (JProperty cap in item.Properties())
                    {
                        if (cap.Name.StartsWith("cap"))
                            allCols.AddRange(ColumnsOf(cap.Value, "colsLock"));
                    }
                    foreach (HTKKCMCTableInfo table in sInfo.Tables.FindAll(matcher.MatchTablePath))
                    {
                        int rowStart = table.Location.DataLocationTemplateRowStart;
                        for (int i = 0; i < table.RowsValues.Count; i++)
                        {
                            int row = rowStart + i;
                            if (iRow > 0 && row != iRow)
                                continue;
                            JProperty cap = colMa > 0 ? FindCap(item, sView.Cells[row - 1, colMa - 1].Text.Trim()) : null;
                            List<int> lockCols = ColumnsOf(cap == null ? null : cap.Value, "colsLock");
                            foreach (int col in allCols)
                            {
                                bool isLock = lockCols.Contains(col);
                                LockUnLockCol(sView, row, col, isLock, isLock);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Level sums of a table from the map: a row of type capN is the sum, in its colsSum
        /// columns, of the rows of type capN+1 below it up to the next row of its level or
        /// higher. Runs on the table of the map that holds 1-based row iRow (all when -1).
        /// </summary>
        public static void sumInTableByFile(SheetView sView, HTKKCMCSheetInfo sInfo, int iRow, int iCol, JArray map)
        {
            try
            {
                if (map == null)
                    return;
                foreach (JObject item in map.OfType<JObject>())
                {
                    TablePathMatcher matcher = new TablePathMatcher();
                    matcher.tablePath = (string)item["tablePath"];
                    int colMa = ColumnOf(item, "colMa");
                    if (colMa < 1)
                        continue;
                    foreach (HTKKCMCTableInfo table in sInfo.Tables.FindAll(matcher.MatchTablePath))
                    {
                        int rowStart = table.Location.DataLocationTemplateRowStart;
                        if (iRow > 0 && (iRow < rowStart || iRow >= rowStart + table.RowsValues.Count))
                            continue;
                        List<CapSumInTable> levels = new List<CapSumInTable>();
                        for (int i = 0; i < table.RowsValues.Count; i++)
                        {
                            string valueMa = sView.Cells[rowStart + i - 1, colMa - 1].Text.Trim();
                            JProperty cap = FindCap(item, valueMa);
                            if (cap == null)
                                continue;
                            CapSumInTable level = new CapSumInTable();
                            level.Cap = cap.Name;
                            level.RowSum = rowStart + i;
                            level.Value = valueMa;
                            level.ColsSum = cap.Value["colsSum"] == null ? "" : (string)cap.Value["colsSum"];
                            level.RowsChilden = new List<int>();
                            PreviousCapMatcher previous = new PreviousCapMatcher();
                            previous.capHienTaiSo = cap.Name.Substring(3);
                            CapSumInTable parent = levels.FindLast(previous.MatchPreviousCap);
                            if (parent != null)
                                parent.RowsChilden.Add(level.RowSum);
                            levels.Add(level);
                        }
                        // Deeper levels first, so a parent adds up sums already made.
                        for (int k = levels.Count - 1; k >= 0; k--)
                        {
                            CapSumInTable level = levels[k];
                            if (level.RowsChilden.Count == 0)
                                continue;
                            foreach (int col in ColumnsOf(item[level.Cap], "colsSum"))
                            {
                                double sum = 0;
                                foreach (int child in level.RowsChilden)
                                {
                                    sum += ConvertHelpers.ConvertToDouble(sView.Cells[child - 1, col - 1].Value);
                                }
                                sView.Cells[level.RowSum - 1, col - 1].Value = sum;
                            }
                            UpdateFromSViewToSInfo(sView, level.RowSum, -1, table.RowsInfo, table);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion
    }
}
