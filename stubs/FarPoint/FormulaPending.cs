// Part of the stand-in for the FarPoint spreadsheet control: the formula engine's contract, used
// only while the engine's own files (Formula/*.cs) are not in the tree. It evaluates nothing.
namespace FarPoint.Win.Spread
{
    internal interface IFormulaContext
    {
        object GetCellValue(string sheetName, int row, int col);
    }

    internal sealed class FormulaError
    {
        public static readonly FormulaError Value = new FormulaError("#VALUE!");
        public static readonly FormulaError Ref = new FormulaError("#REF!");
        public static readonly FormulaError NA = new FormulaError("#N/A");
        public static readonly FormulaError Div0 = new FormulaError("#DIV/0!");
        public static readonly FormulaError Name = new FormulaError("#NAME?");
        public static readonly FormulaError Num = new FormulaError("#NUM!");
        private readonly string text;
        private FormulaError(string text) { this.text = text; }
        public override string ToString() { return text; }
    }

    internal static class FormulaEngine
    {
        public static object Evaluate(string formula, IFormulaContext ctx) { return FormulaError.Name; }
        public static string ShiftReferences(string formula, string ownSheetName, string changedSheetName, bool rows, int at, int count) { return formula; }
        public static string OffsetReferences(string formula, int rowOffset, int colOffset) { return formula; }
    }
}
