// Part of the stand-in for the FarPoint spreadsheet control's formula engine:
// evaluates the formulas the program writes and moves their references.
using System;
using System.Collections.Generic;
using System.Text;

namespace FarPoint.Win.Spread
{
	internal static class FormulaEngine
	{
		// Parsed formulas by text; null where the text can't be read.
		private static readonly Dictionary<string, FormulaNode> cache = new Dictionary<string, FormulaNode>();

		// The result: double, string, bool or FormulaError (#NAME? for text that isn't a formula
		// this engine reads); a blank result reads as 0.
		public static object Evaluate(string formula, IFormulaContext ctx)
		{
			FormulaNode node;
			lock (cache)
			{
				if (!cache.TryGetValue(formula, out node))
				{
					node = FormulaParser.Parse(formula);
					cache[formula] = node;
				}
			}
			if (node == null)
			{
				return FormulaError.Name;
			}
			return node.Evaluate(ctx) ?? 0.0;
		}

		// Rows (rows = true) or columns inserted (count > 0) or deleted (count < 0) at 'at' on the
		// sheet changedSheetName: the references into that sheet at or after 'at' move, those into
		// the deleted cells become #REF!, and ranges grow or shrink.
		public static string ShiftReferences(string formula, string ownSheetName, string changedSheetName, bool rows, int at, int count)
		{
			return Rewrite(formula, delegate(FormulaToken token, ref FormulaCellRef start, ref FormulaCellRef end)
			{
				if (!string.Equals(token.Sheet ?? ownSheetName, changedSheetName, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
				int first = rows ? start.Row : start.Col;
				int last = rows ? end.Row : end.Col;
				if (count > 0)
				{
					first += first >= at ? count : 0;
					last += last >= at ? count : 0;
				}
				else
				{
					int gone = at - count;
					if (first >= at && last < gone)
					{
						return false;
					}
					first = first < at ? first : first >= gone ? first + count : at;
					last = last < at ? last : last >= gone ? last + count : at - 1;
				}
				if (rows)
				{
					start.Row = first;
					end.Row = last;
				}
				else
				{
					start.Col = first;
					end.Col = last;
				}
				return true;
			});
		}

		// For a formula copied rowOffset rows down and colOffset columns right: the parts of
		// references not anchored with '$' move; a reference moved off the sheet becomes #REF!.
		public static string OffsetReferences(string formula, int rowOffset, int colOffset)
		{
			return Rewrite(formula, delegate(FormulaToken token, ref FormulaCellRef start, ref FormulaCellRef end)
			{
				return Offset(ref start, rowOffset, colOffset) && Offset(ref end, rowOffset, colOffset);
			});
		}

		private static bool Offset(ref FormulaCellRef cell, int rowOffset, int colOffset)
		{
			cell.Row += cell.RowAbs ? 0 : rowOffset;
			cell.Col += cell.ColAbs ? 0 : colOffset;
			return cell.Row >= 0 && cell.Col >= 0;
		}

		// Moves start and end of a reference (ordered, start <= end); false makes it #REF!.
		private delegate bool MoveReference(FormulaToken token, ref FormulaCellRef start, ref FormulaCellRef end);

		// The formula with each reference rewritten by move and the rest of the text kept as written;
		// text that can't be read is given back unchanged.
		private static string Rewrite(string formula, MoveReference move)
		{
			List<FormulaToken> tokens = formula == null ? null : FormulaParser.Tokenize(formula);
			if (tokens == null)
			{
				return formula;
			}
			StringBuilder sb = new StringBuilder();
			int pos = 0;
			foreach (FormulaToken token in tokens)
			{
				if (token.Kind != FormulaTokenKind.Reference)
				{
					continue;
				}
				FormulaCellRef start = token.Cell;
				FormulaCellRef end = token.RangeEnd ?? token.Cell;
				Order(ref start, ref end);
				string text;
				if (!move(token, ref start, ref end))
				{
					text = "#REF!";
				}
				else if (token.RangeEnd.HasValue)
				{
					text = token.SheetPrefix + start + ":" + end;
				}
				else
				{
					text = token.SheetPrefix + start;
				}
				sb.Append(formula, pos, token.Start - pos).Append(text);
				pos = token.Start + token.Length;
			}
			return sb.Append(formula, pos, formula.Length - pos).ToString();
		}

		// Puts the smaller row and the smaller column of a range into start, each with its '$'.
		private static void Order(ref FormulaCellRef start, ref FormulaCellRef end)
		{
			if (start.Row > end.Row)
			{
				int row = start.Row;
				bool abs = start.RowAbs;
				start.Row = end.Row;
				start.RowAbs = end.RowAbs;
				end.Row = row;
				end.RowAbs = abs;
			}
			if (start.Col > end.Col)
			{
				int col = start.Col;
				bool abs = start.ColAbs;
				start.Col = end.Col;
				start.ColAbs = end.ColAbs;
				end.Col = col;
				end.ColAbs = abs;
			}
		}
	}
}
