// Part of the stand-in for the FarPoint spreadsheet control's formula engine:
// the error values a formula can give.
namespace FarPoint.Win.Spread
{
	internal sealed class FormulaError
	{
		public static readonly FormulaError Value = new FormulaError("#VALUE!");

		public static readonly FormulaError Ref = new FormulaError("#REF!");

		public static readonly FormulaError NA = new FormulaError("#N/A");

		public static readonly FormulaError Div0 = new FormulaError("#DIV/0!");

		public static readonly FormulaError Name = new FormulaError("#NAME?");

		public static readonly FormulaError Num = new FormulaError("#NUM!");

		private readonly string text;

		private FormulaError(string text)
		{
			this.text = text;
		}

		public override string ToString()
		{
			return text;
		}
	}
}
