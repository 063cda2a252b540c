// Part of the stand-in for the FarPoint spreadsheet control's formula engine:
// the parsed formula tree and the spreadsheet's rules for blanks, text, numbers and errors.
// Values while evaluating: double, string, bool, FormulaError, null (a blank cell).
using System;
using System.Globalization;

namespace FarPoint.Win.Spread
{
	/// <summary>
	/// Each node's Evaluate walks the tree against an IFormulaContext: constants return their
	/// value, references read one cell through FromCell, unary and binary nodes evaluate their
	/// operands and coerce them with ToNumber, ToText or Compare, and call nodes hand themselves to
	/// FormulaFunctions.Call. A binary node evaluates both sides before it looks for errors, and if
	/// both sides are errors it returns the left one. Arithmetic results pass through Number, so
	/// NaN or infinity becomes #NUM!. The coercion helpers report a failure by returning a
	/// FormulaError and leave the out value at its default.
	/// </summary>
	internal abstract class FormulaNode
	{
		public abstract object Evaluate(IFormulaContext ctx);

		// A cell value as the formulas see it: numbers as double, "" as a blank.
		public static object FromCell(object value)
		{
			if (value == null || value is double || value is bool || value is FormulaError)
			{
				return value;
			}
			string s = value as string;
			if (s != null)
			{
				return s.Length == 0 ? null : s;
			}
			if (value is DateTime)
			{
				return ((DateTime)value).ToOADate();
			}
			TypeCode code = Type.GetTypeCode(value.GetType());
			if (code >= TypeCode.SByte && code <= TypeCode.Decimal)
			{
				return Convert.ToDouble(value, CultureInfo.InvariantCulture);
			}
			return value.ToString();
		}

		// The value as a number; an error (the value's own, or #VALUE! for text that is no number) otherwise.
		public static FormulaError ToNumber(object value, out double number)
		{
			number = 0;
			if (value == null)
			{
				return null;
			}
			if (value is double)
			{
				number = (double)value;
				return null;
			}
			if (value is bool)
			{
				number = (bool)value ? 1 : 0;
				return null;
			}
			if (value is FormulaError)
			{
				return (FormulaError)value;
			}
			string s = value as string;
			if (s == null)
			{
				return FormulaError.Value;
			}
			s = s.Trim();
			double scale = 1;
			if (s.EndsWith("%"))
			{
				s = s.Substring(0, s.Length - 1);
				scale = 100;
			}
			if (!double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out number))
			{
				return FormulaError.Value;
			}
			number /= scale;
			return null;
		}

		public static FormulaError ToText(object value, out string text)
		{
			text = "";
			if (value is FormulaError)
			{
				return (FormulaError)value;
			}
			if (value is double)
			{
				double d = (double)value;
				text = d == 0 ? "0" : d.ToString("G15", CultureInfo.InvariantCulture);
			}
			else if (value is bool)
			{
				text = (bool)value ? "TRUE" : "FALSE";
			}
			else if (value is string)
			{
				text = (string)value;
			}
			else if (value != null)
			{
				return FormulaError.Value;
			}
			return null;
		}

		public static FormulaError ToBool(object value, out bool result)
		{
			result = false;
			double number;
			if (value is string)
			{
				string s = (string)value;
				if (!string.Equals(s, "TRUE", StringComparison.OrdinalIgnoreCase) && !string.Equals(s, "FALSE", StringComparison.OrdinalIgnoreCase))
				{
					return FormulaError.Value;
				}
				result = string.Equals(s, "TRUE", StringComparison.OrdinalIgnoreCase);
				return null;
			}
			FormulaError error = ToNumber(value, out number);
			result = number != 0;
			return error;
		}

		// A number result, or #NUM! where it is no finite number.
		public static object Number(double d)
		{
			return double.IsNaN(d) || double.IsInfinity(d) ? FormulaError.Num : d;
		}

		// Orders two values as a spreadsheet does: a blank takes the other side's kind
		// (0, "" or FALSE), numbers < texts < booleans, texts without regard to case.
		public static int Compare(object a, object b)
		{
			if (a == null)
			{
				a = b is string ? "" : b is bool ? false : 0.0;
			}
			if (b == null)
			{
				b = a is string ? "" : a is bool ? false : 0.0;
			}
			int rankA = a is double ? 0 : a is string ? 1 : 2;
			int rankB = b is double ? 0 : b is string ? 1 : 2;
			if (rankA != rankB)
			{
				return rankA.CompareTo(rankB);
			}
			if (a is string)
			{
				return string.Compare((string)a, (string)b, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase);
			}
			return a is double ? ((double)a).CompareTo((double)b) : ((bool)a).CompareTo((bool)b);
		}
	}

	internal sealed class FormulaConstantNode : FormulaNode
	{
		private readonly object value;

		public FormulaConstantNode(object value)
		{
			this.value = value;
		}

		public override object Evaluate(IFormulaContext ctx)
		{
			return value;
		}
	}

	// A cell or a range, on the formula's own sheet (Sheet null) or on a named sheet.
	internal sealed class FormulaReferenceNode : FormulaNode
	{
		public readonly string Sheet;

		public readonly int Row1;

		public readonly int Col1;

		public readonly int Row2;

		public readonly int Col2;

		public readonly bool IsRange;

		public FormulaReferenceNode(string sheet, FormulaCellRef start, FormulaCellRef end, bool isRange)
		{
			Sheet = sheet;
			Row1 = Math.Min(start.Row, end.Row);
			Row2 = Math.Max(start.Row, end.Row);
			Col1 = Math.Min(start.Col, end.Col);
			Col2 = Math.Max(start.Col, end.Col);
			IsRange = isRange;
		}

		public object GetCell(IFormulaContext ctx, int row, int col)
		{
			return FromCell(ctx.GetCellValue(Sheet, row, col));
		}

		// A single cell gives its value; a range has no single value.
		public override object Evaluate(IFormulaContext ctx)
		{
			return IsRange ? FormulaError.Value : GetCell(ctx, Row1, Col1);
		}
	}

	internal sealed class FormulaUnaryNode : FormulaNode
	{
		private readonly string op;

		private readonly FormulaNode operand;

		public FormulaUnaryNode(string op, FormulaNode operand)
		{
			this.op = op;
			this.operand = operand;
		}

		public override object Evaluate(IFormulaContext ctx)
		{
			object value = operand.Evaluate(ctx);
			if (op == "+")
			{
				return value;
			}
			double d;
			FormulaError error = ToNumber(value, out d);
			if (error != null)
			{
				return error;
			}
			return op == "-" ? -d : d / 100;
		}
	}

	internal sealed class FormulaBinaryNode : FormulaNode
	{
		private readonly string op;

		private readonly FormulaNode left;

		private readonly FormulaNode right;

		public FormulaBinaryNode(string op, FormulaNode left, FormulaNode right)
		{
			this.op = op;
			this.left = left;
			this.right = right;
		}

		public override object Evaluate(IFormulaContext ctx)
		{
			object a = left.Evaluate(ctx);
			object b = right.Evaluate(ctx);
			if (a is FormulaError)
			{
				return a;
			}
			if (b is FormulaError)
			{
				return b;
			}
			FormulaError error;
			if (op == "&")
			{
				string sa;
				string sb;
				error = ToText(a, out sa);
				if (error == null)
				{
					error = ToText(b, out sb);
					sa += sb;
				}
				return error ?? (object)sa;
			}
			if (op == "+" || op == "-" || op == "*" || op == "/")
			{
				double x;
				double y = 0;
				error = ToNumber(a, out x) ?? ToNumber(b, out y);
				if (error != null)
				{
					return error;
				}
				switch (op)
				{
				case "+":
					return Number(x + y);
				case "-":
					return Number(x - y);
				case "*":
					return Number(x * y);
				default:
					return y == 0 ? FormulaError.Div0 : Number(x / y);
				}
			}
			int c = Compare(a, b);
			switch (op)
			{
			case "=":
				return c == 0;
			case "<>":
				return c != 0;
			case "<":
				return c < 0;
			case "<=":
				return c <= 0;
			case ">":
				return c > 0;
			default:
				return c >= 0;
			}
		}
	}

	internal sealed class FormulaCallNode : FormulaNode
	{
		public readonly string Name;

		public readonly FormulaNode[] Args;

		public FormulaCallNode(string name, FormulaNode[] args)
		{
			Name = name;
			Args = args;
		}

		public override object Evaluate(IFormulaContext ctx)
		{
			return FormulaFunctions.Call(this, ctx);
		}
	}
}
