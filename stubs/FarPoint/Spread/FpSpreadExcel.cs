// Part of the stand-in for the FarPoint spreadsheet control: Excel import and export through NPOI.
// Every worksheet opened becomes a sheet of the spread (values, and formulas unless DataOnly; its
// page setup: orientation, scale, fit to pages); saving writes .xlsx for that extension and .xls
// otherwise.
using System;
using System.IO;
using FarPoint.Excel;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using ExcelBorder = NPOI.SS.UserModel.BorderStyle;

namespace FarPoint.Win.Spread
{
    public partial class FpSpread
    {
        /// <summary>Replaces the sheets with the workbook's worksheets; false when the stream holds no workbook.</summary>
        public bool OpenExcel(Stream stream, ExcelOpenFlags flags)
        {
            IWorkbook workbook;
            try
            {
                workbook = WorkbookFactory.Create(stream);
            }
            catch (Exception)
            {
                return false;
            }
            bool dataOnly = (flags & ExcelOpenFlags.DataOnly) != 0;
            Sheets.Clear();
            for (int i = 0; i < workbook.NumberOfSheets; i++)
            {
                ISheet source = workbook.GetSheetAt(i);
                SheetView sheet = new SheetView();
                sheet.SheetName = source.SheetName;
                sheet.Visible = !workbook.IsSheetHidden(i) && !workbook.IsSheetVeryHidden(i);
                int columns = 0;
                for (int r = 0; r <= source.LastRowNum; r++)
                {
                    IRow row = source.GetRow(r);
                    if (row == null) continue;
                    if (row.ZeroHeight) sheet.Rows[r].Visible = false;
                    columns = Math.Max(columns, row.LastCellNum);
                    foreach (ICell cell in row.Cells)
                    {
                        bool formula = cell.CellType == NPOI.SS.UserModel.CellType.Formula;
                        object value = ReadValue(cell, formula ? cell.CachedFormulaResultType : cell.CellType);
                        if (dataOnly)
                        {
                            if (value != null) sheet.Data(r, cell.ColumnIndex).Value = value;
                            continue;
                        }
                        CellData data = sheet.Data(r, cell.ColumnIndex);
                        data.Value = value;
                        if (formula) data.Formula = cell.CellFormula;
                        ReadStyle(workbook, cell.CellStyle, data);
                    }
                }
                sheet.RowCount = source.LastRowNum + 1;
                sheet.ColumnCount = columns;
                if (!dataOnly)
                {
                    for (int c = 0; c < columns; c++)
                    {
                        if (source.IsColumnHidden(c)) sheet.Columns[c].Visible = false;
                        else sheet.Columns[c].Width = (float)source.GetColumnWidthInPixels(c);
                    }
                }
                IPrintSetup setup = source.PrintSetup;
                sheet.PrintInfo.Orientation = setup.Landscape ? PrintOrientation.Landscape : PrintOrientation.Portrait;
                sheet.PrintInfo.Scale = setup.Scale > 0 ? setup.Scale : 100;
                sheet.PrintInfo.FitToPage = source.FitToPage;
                sheet.PrintInfo.FitWidth = setup.FitWidth;
                sheet.PrintInfo.FitHeight = setup.FitHeight;
                Sheets.Add(sheet);
            }
            ActiveSheetIndex = Math.Max(0, Math.Min(workbook.ActiveSheetIndex, Sheets.Count - 1));
            return true;
        }

        private static object ReadValue(ICell cell, NPOI.SS.UserModel.CellType type)
        {
            switch (type)
            {
                case NPOI.SS.UserModel.CellType.Numeric:
                    return DateUtil.IsCellDateFormatted(cell) ? cell.DateCellValue : cell.NumericCellValue;
                case NPOI.SS.UserModel.CellType.String:
                    return cell.StringCellValue;
                case NPOI.SS.UserModel.CellType.Boolean:
                    return cell.BooleanCellValue;
                default:
                    return null;
            }
        }

        private static readonly System.Collections.Generic.Dictionary<string, System.Drawing.Font> Fonts = new System.Collections.Generic.Dictionary<string, System.Drawing.Font>();

        /// <summary>Takes a cell's protection (unlocked), fill colour, font and borders (as a ComplexBorder) from the workbook.</summary>
        private static void ReadStyle(IWorkbook workbook, ICellStyle style, CellData data)
        {
            if (!style.IsLocked) data.Locked = false;
            byte[] fill = style.FillPattern == FillPattern.SolidForeground && style.FillForegroundColorColor != null ? style.FillForegroundColorColor.RGB : null;
            if (fill != null) data.BackColor = System.Drawing.Color.FromArgb(fill[0], fill[1], fill[2]);
            IFont font = style.GetFont(workbook);
            // The cells share one font for each name, size and weight: a font per cell would leave
            // thousands for the finalizer, which under Mono frees them while the screen draws.
            string key = font.FontName + "|" + font.FontHeightInPoints + "|" + font.IsBold;
            lock (Fonts)
            {
                if (!Fonts.TryGetValue(key, out System.Drawing.Font shared))
                    Fonts[key] = shared = new System.Drawing.Font(font.FontName, (float)font.FontHeightInPoints, font.IsBold ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular);
                data.Font = shared;
            }
            if (style.BorderLeft == ExcelBorder.None && style.BorderTop == ExcelBorder.None && style.BorderRight == ExcelBorder.None && style.BorderBottom == ExcelBorder.None)
                return;
            data.Border = new FarPoint.Win.ComplexBorder(Side(style.BorderLeft), Side(style.BorderTop), Side(style.BorderRight), Side(style.BorderBottom));
        }

        private static FarPoint.Win.ComplexBorderSide Side(ExcelBorder border)
        {
            int width = border == ExcelBorder.None ? 0 : border == ExcelBorder.Medium || border == ExcelBorder.MediumDashed ? 2 : border == ExcelBorder.Thick || border == ExcelBorder.Double ? 3 : 1;
            return new FarPoint.Win.ComplexBorderSide(System.Drawing.Color.Black, width);
        }

        /// <summary>Writes every sheet to a workbook: values, and formulas unless DataOnly.</summary>
        public void SaveExcel(string fileName, ExcelSaveFlags flags)
        {
            bool dataOnly = (flags & ExcelSaveFlags.DataOnly) != 0;
            IWorkbook workbook = fileName.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase) ? new XSSFWorkbook() : new HSSFWorkbook();
            foreach (SheetView sheet in Sheets)
                workbook.CreateSheet(sheet.SheetName);
            for (int i = 0; i < Sheets.Count; i++)
            {
                SheetView sheet = Sheets[i];
                ISheet target = workbook.GetSheetAt(i);
                if (!sheet.Visible) workbook.SetSheetHidden(i, SheetState.Hidden);
                foreach (var p in sheet.cells)
                {
                    if (!p.Value.HasData) continue;
                    int r = SheetView.RowOf(p.Key), c = SheetView.ColOf(p.Key);
                    IRow row = target.GetRow(r) ?? target.CreateRow(r);
                    if (!sheet.Rows[r].Visible) row.ZeroHeight = true;
                    ICell cell = row.CreateCell(c);
                    object value = sheet.GetValue(r, c);
                    // A formula keeps its computed value as its cached result, which a reader
                    // that does not recalculate shows.
                    if (p.Value.Formula != null && !dataOnly)
                        cell.SetCellFormula(p.Value.Formula);
                    double number;
                    if (value is bool) cell.SetCellValue((bool)value);
                    else if (value is DateTime) cell.SetCellValue((DateTime)value);
                    else if (!(value is string) && CellType.BaseCellType.TryGetNumber(value, out number)) cell.SetCellValue(number);
                    else if (value != null) cell.SetCellValue(value.ToString());
                }
            }
            if (Sheets.Count > 0) workbook.SetActiveSheet(Math.Max(0, Math.Min(ActiveSheetIndex, Sheets.Count - 1)));
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                workbook.Write(stream);
        }
    }
}
