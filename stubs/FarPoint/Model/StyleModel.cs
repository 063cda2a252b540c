// Part of the stand-in for the FarPoint spreadsheet control: the sheet's style model
// (namespace FarPoint.Win.Spread.Model).
namespace FarPoint.Win.Spread.Model
{
    public enum ReferenceStyle
    {
        A1,
        R1C1
    }

    public interface ISheetStyleModel
    {
        StyleInfo GetCompositeInfo(int row, int column, int parentRow, StyleInfo info);
    }

    /// <summary>Gives a cell's looks merged from the cell, its row and its column.</summary>
    public class DefaultSheetStyleModel : ISheetStyleModel
    {
        private readonly SheetView sheet;

        internal DefaultSheetStyleModel(SheetView sheet)
        {
            this.sheet = sheet;
        }

        public StyleInfo GetCompositeInfo(int row, int column, int parentRow, StyleInfo info)
        {
            StyleInfo style = info ?? new StyleInfo();
            sheet.GetStyleInfo(row, column, style);
            return style;
        }
    }
}
