// Part of the stand-in for the FarPoint spreadsheet control's formula engine:
// what the engine asks of the sheet model while it evaluates a formula.
namespace FarPoint.Win.Spread
{
	internal interface IFormulaContext
	{
		// sheetName null = the formula's own sheet; 0-based indexes. A formula cell gives its
		// computed result, an unknown sheet name gives FormulaError.Ref, an empty cell gives null.
		object GetCellValue(string sheetName, int row, int col);
	}
}
