// Part of the stand-in for the FarPoint spreadsheet control's formula engine:
// the sheet functions the program's formulas use.
using System;
using System.Collections.Generic;
using System.Text;

namespace FarPoint.Win.Spread
{
	/// <summary>
	/// Evaluates the eleven sheet functions the formula engine knows; Call first checks the
	/// argument count against Arity and gives #VALUE! when it is out of range. SUM, AND, OR, IF,
	/// IFERROR and VLOOKUP evaluate their own arguments, and IF and IFERROR evaluate only the
	/// branch they need. SUM, AND, OR and VLOOKUP walk referenced ranges cell by cell. The other
	/// functions evaluate all their arguments first and give back the first error, with MID as the
	/// default case.
	/// </summary>
	internal static class FormulaFunctions
	{
		// Name, least and most number of arguments.
		private static readonly Dictionary<string, int[]> Arity = new Dictionary<string, int[]>
		{
			{ "SUM", new[] { 1, 255 } },
			{ "ROUND", new[] { 2, 2 } },
			{ "IF", new[] { 2, 3 } },
			{ "ABS", new[] { 1, 1 } },
			{ "AND", new[] { 1, 255 } },
			{ "OR", new[] { 1, 255 } },
			{ "TRIM", new[] { 1, 1 } },
			{ "MID", new[] { 3, 3 } },
			{ "LEN", new[] { 1, 1 } },
			{ "VLOOKUP", new[] { 3, 4 } },
			{ "IFERROR", new[] { 2, 2 } }
		};

		public static bool Exists(string name)
		{
			return Arity.ContainsKey(name);
		}

		public static object Call(FormulaCallNode call, IFormulaContext ctx)
		{
			FormulaNode[] args = call.Args;
			int[] arity = Arity[call.Name];
			if (args.Length < arity[0] || args.Length > arity[1])
			{
				return FormulaError.Value;
			}
			switch (call.Name)
			{
			case "SUM":
				return Sum(args, ctx);
			case "AND":
			case "OR":
				return Logical(call.Name == "AND", args, ctx);
			case "IF":
			{
				bool condition;
				FormulaError error = FormulaNode.ToBool(args[0].Evaluate(ctx), out condition);
				if (error != null)
				{
					return error;
				}
				if (condition)
				{
					return args[1].Evaluate(ctx);
				}
				return args.Length > 2 ? args[2].Evaluate(ctx) : false;
			}
			case "IFERROR":
			{
				object value = args[0].Evaluate(ctx);
				return value is FormulaError ? args[1].Evaluate(ctx) : value;
			}
			case "VLOOKUP":
				return VLookup(args, ctx);
			}
			object[] values = new object[args.Length];
			for (int i = 0; i < args.Length; i++)
			{
				values[i] = args[i].Evaluate(ctx);
				if (values[i] is FormulaError)
				{
					return values[i];
				}
			}
			double number;
			string text;
			switch (call.Name)
			{
			case "ROUND":
			{
				double digits = 0;
				FormulaError error = FormulaNode.ToNumber(values[0], out number) ?? FormulaNode.ToNumber(values[1], out digits);
				return error ?? FormulaNode.Number(Round(number, (int)Math.Max(-300, Math.Min(300, Math.Truncate(digits)))));
			}
			case "ABS":
				return FormulaNode.ToNumber(values[0], out number) ?? (object)Math.Abs(number);
			case "LEN":
				return FormulaNode.ToText(values[0], out text) ?? (object)(double)text.Length;
			case "TRIM":
			{
				FormulaError error = FormulaNode.ToText(values[0], out text);
				if (error != null)
				{
					return error;
				}
				StringBuilder sb = new StringBuilder();
				foreach (string part in text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
				{
					sb.Append(sb.Length > 0 ? " " : "").Append(part);
				}
				return sb.ToString();
			}
			default:
			{
				double start = 0;
				double count = 0;
				FormulaError error = FormulaNode.ToText(values[0], out text) ?? FormulaNode.ToNumber(values[1], out start) ?? FormulaNode.ToNumber(values[2], out count);
				if (error != null)
				{
					return error;
				}
				start = Math.Truncate(start);
				count = Math.Truncate(count);
				if (start < 1 || count < 0)
				{
					return FormulaError.Value;
				}
				if (start > text.Length)
				{
					return "";
				}
				return text.Substring((int)start - 1, (int)Math.Min(count, text.Length - start + 1));
			}
			}
		}

		// Half away from zero, on the value read to 15 significant digits (as the spreadsheet shows
		// it), so that 1.005 rounds to 1.01 although its double lies just below.
		public static double Round(double number, int digits)
		{
			if (digits > 15 || (digits >= 0 && Math.Abs(number) >= 1e15))
			{
				return number;
			}
			if (digits >= -15 && Math.Abs(number) < 1e15)
			{
				decimal m = (decimal)number;
				if (digits >= 0)
				{
					return (double)Math.Round(m, digits, MidpointRounding.AwayFromZero);
				}
				decimal scale = (decimal)Math.Pow(10, -digits);
				return (double)(Math.Round(m / scale, 0, MidpointRounding.AwayFromZero) * scale);
			}
			double p = Math.Pow(10, -digits);
			double r = Math.Round(Math.Abs(number) / p, MidpointRounding.AwayFromZero) * p;
			return number < 0 ? -r : r;
		}

		// Numbers, and in direct arguments also booleans and text that reads as a number;
		// text, booleans and blanks in referenced cells are passed over.
		private static object Sum(FormulaNode[] args, IFormulaContext ctx)
		{
			double sum = 0;
			foreach (FormulaNode arg in args)
			{
				FormulaReferenceNode reference = arg as FormulaReferenceNode;
				if (reference != null)
				{
					for (int r = reference.Row1; r <= reference.Row2; r++)
					{
						for (int c = reference.Col1; c <= reference.Col2; c++)
						{
							object value = reference.GetCell(ctx, r, c);
							if (value is FormulaError)
							{
								return value;
							}
							if (value is double)
							{
								sum += (double)value;
							}
						}
					}
					continue;
				}
				double number;
				FormulaError error = FormulaNode.ToNumber(arg.Evaluate(ctx), out number);
				if (error != null)
				{
					return error;
				}
				sum += number;
			}
			return FormulaNode.Number(sum);
		}

		// AND / OR over booleans and numbers; text and blanks in referenced cells are passed over,
		// and with no logical value at all the result is #VALUE!.
		private static object Logical(bool isAnd, FormulaNode[] args, IFormulaContext ctx)
		{
			bool result = isAnd;
			bool any = false;
			foreach (FormulaNode arg in args)
			{
				List<object> values = new List<object>();
				FormulaReferenceNode reference = arg as FormulaReferenceNode;
				if (reference != null)
				{
					for (int r = reference.Row1; r <= reference.Row2; r++)
					{
						for (int c = reference.Col1; c <= reference.Col2; c++)
						{
							object value = reference.GetCell(ctx, r, c);
							if (value is double || value is bool || value is FormulaError)
							{
								values.Add(value);
							}
						}
					}
				}
				else
				{
					values.Add(arg.Evaluate(ctx));
				}
				foreach (object value in values)
				{
					bool b;
					FormulaError error = FormulaNode.ToBool(value, out b);
					if (error != null)
					{
						return error;
					}
					any = true;
					result = isAnd ? result && b : result || b;
				}
			}
			return any ? result : FormulaError.Value;
		}

		// Exact match in the first column of the table (the program always passes 0 as the last
		// argument); the value of the same row in the col-th column, or #N/A.
		private static object VLookup(FormulaNode[] args, IFormulaContext ctx)
		{
			object key = args[0].Evaluate(ctx);
			if (key is FormulaError)
			{
				return key;
			}
			FormulaReferenceNode table = args[1] as FormulaReferenceNode;
			if (table == null)
			{
				return FormulaError.Value;
			}
			double col;
			FormulaError error = FormulaNode.ToNumber(args[2].Evaluate(ctx), out col);
			if (error != null)
			{
				return error;
			}
			col = Math.Truncate(col);
			if (col < 1)
			{
				return FormulaError.Value;
			}
			if (col > table.Col2 - table.Col1 + 1)
			{
				return FormulaError.Ref;
			}
			if (key == null)
			{
				return FormulaError.NA;
			}
			// A fourth argument is never read, so even TRUE gives this exact match, unlike Excel,
			// which then does an approximate match on sorted data.
			for (int r = table.Row1; r <= table.Row2; r++)
			{
				object value = table.GetCell(ctx, r, table.Col1);
				if (value != null && !(value is FormulaError) && value.GetType() == key.GetType() && FormulaNode.Compare(key, value) == 0)
				{
					return table.GetCell(ctx, r, table.Col1 + (int)col - 1);
				}
			}
			return FormulaError.NA;
		}
	}
}
