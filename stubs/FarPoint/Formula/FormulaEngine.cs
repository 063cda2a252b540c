// Part of the stand-in for the FarPoint spreadsheet control's formula engine:
// evaluates the formulas the program writes and moves their references.
using System;

namespace FarPoint.Win.Spread
{
	internal static class FormulaEngine
	{
		public static object Evaluate(string formula, IFormulaContext ctx)
		{
			throw new NotImplementedException();
		}

		public static string ShiftReferences(string formula, string ownSheetName, string changedSheetName, bool rows, int at, int count)
		{
			throw new NotImplementedException();
		}

		public static string OffsetReferences(string formula, int rowOffset, int colOffset)
		{
			throw new NotImplementedException();
		}
	}
}
