// Part of the stand-in for the FarPoint spreadsheet control's formula engine:
// splits formula text (A1 style) into tokens and parses them into a tree of FormulaNode.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace FarPoint.Win.Spread
{
	// One cell of a reference: 0-based indexes and whether each part is anchored with '$'.
	internal struct FormulaCellRef
	{
		public int Row;

		public int Col;

		public bool RowAbs;

		public bool ColAbs;

		// "$AB$12" style text of the reference.
		public override string ToString()
		{
			StringBuilder letters = new StringBuilder();
			for (int c = Col + 1; c > 0; c = (c - 1) / 26)
			{
				letters.Insert(0, (char)('A' + (c - 1) % 26));
			}
			return (ColAbs ? "$" : "") + letters + (RowAbs ? "$" : "") + (Row + 1).ToString(CultureInfo.InvariantCulture);
		}

		// Reads "A1", "$A$1", "ab12"; false when the text is not a cell reference.
		public static bool TryParse(string text, out FormulaCellRef cell)
		{
			cell = new FormulaCellRef();
			int i = 0;
			if (i < text.Length && text[i] == '$')
			{
				cell.ColAbs = true;
				i++;
			}
			int col = 0;
			int letters = 0;
			while (i < text.Length && ((text[i] >= 'A' && text[i] <= 'Z') || (text[i] >= 'a' && text[i] <= 'z')))
			{
				col = col * 26 + (char.ToUpperInvariant(text[i]) - 'A' + 1);
				letters++;
				i++;
			}
			if (i < text.Length && text[i] == '$')
			{
				cell.RowAbs = true;
				i++;
			}
			int digitsStart = i;
			while (i < text.Length && text[i] >= '0' && text[i] <= '9')
			{
				i++;
			}
			int row;
			if (letters == 0 || letters > 3 || i == digitsStart || i != text.Length
				|| !int.TryParse(text.Substring(digitsStart), NumberStyles.None, CultureInfo.InvariantCulture, out row) || row < 1)
			{
				return false;
			}
			cell.Col = col - 1;
			cell.Row = row - 1;
			return true;
		}
	}

	internal enum FormulaTokenKind
	{
		Number,
		Text,
		Bool,
		Error,
		Reference,
		Function,
		Operator,
		OpenParen,
		CloseParen,
		Comma
	}

	internal sealed class FormulaToken
	{
		public FormulaTokenKind Kind;

		// Operator or function name (upper case), the unescaped string, or the number's text.
		public string Text;

		public object Value;

		// Position of the whole token in the formula text (a reference includes its sheet prefix).
		public int Start;

		public int Length;

		// For references: the sheet prefix as written ("'Sheet 1'!" or "Sheet1!", "" for none),
		// the sheet name (null for the formula's own sheet), the cell and, for a range, its end.
		public string SheetPrefix = "";

		public string Sheet;

		public FormulaCellRef Cell;

		public FormulaCellRef? RangeEnd;
	}

	internal static class FormulaParser
	{
		private static readonly string[] ErrorTexts = { "#VALUE!", "#REF!", "#N/A", "#DIV/0!", "#NAME?", "#NUM!" };

		private static readonly FormulaError[] Errors = { FormulaError.Value, FormulaError.Ref, FormulaError.NA, FormulaError.Div0, FormulaError.Name, FormulaError.Num };

		// Tokens of the formula (a leading '=' is skipped); null when the text can't be read.
		public static List<FormulaToken> Tokenize(string text)
		{
			List<FormulaToken> tokens = new List<FormulaToken>();
			int i = 0;
			while (i < text.Length && char.IsWhiteSpace(text[i]))
			{
				i++;
			}
			if (i < text.Length && text[i] == '=')
			{
				i++;
			}
			while (i < text.Length)
			{
				char ch = text[i];
				if (char.IsWhiteSpace(ch))
				{
					i++;
					continue;
				}
				FormulaToken token = new FormulaToken();
				token.Start = i;
				if (char.IsDigit(ch) || (ch == '.' && i + 1 < text.Length && char.IsDigit(text[i + 1])))
				{
					int start = i;
					while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.'))
					{
						i++;
					}
					if (i < text.Length && (text[i] == 'E' || text[i] == 'e'))
					{
						int e = i + 1;
						if (e < text.Length && (text[e] == '+' || text[e] == '-'))
						{
							e++;
						}
						if (e < text.Length && char.IsDigit(text[e]))
						{
							i = e;
							while (i < text.Length && char.IsDigit(text[i]))
							{
								i++;
							}
						}
					}
					double number;
					if (!double.TryParse(text.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
					{
						return null;
					}
					token.Kind = FormulaTokenKind.Number;
					token.Value = number;
				}
				else if (ch == '"')
				{
					string s = ReadQuoted(text, ref i, '"');
					if (s == null)
					{
						return null;
					}
					token.Kind = FormulaTokenKind.Text;
					token.Value = s;
				}
				else if (ch == '#')
				{
					int k = Array.FindIndex(ErrorTexts, x => string.Compare(text, i, x, 0, x.Length, StringComparison.OrdinalIgnoreCase) == 0);
					if (k < 0)
					{
						return null;
					}
					i += ErrorTexts[k].Length;
					token.Kind = FormulaTokenKind.Error;
					token.Value = Errors[k];
				}
				else if (ch == '\'')
				{
					string sheet = ReadQuoted(text, ref i, '\'');
					if (sheet == null || i >= text.Length || text[i] != '!')
					{
						return null;
					}
					i++;
					token.Sheet = sheet;
					token.SheetPrefix = text.Substring(token.Start, i - token.Start);
					if (!ReadReference(text, ref i, token))
					{
						return null;
					}
				}
				else if (ch == '$' || ch == '_' || char.IsLetter(ch))
				{
					string word = ReadWord(text, ref i);
					int next = i;
					while (next < text.Length && char.IsWhiteSpace(text[next]))
					{
						next++;
					}
					if (i < text.Length && text[i] == '!')
					{
						i++;
						token.Sheet = word;
						token.SheetPrefix = text.Substring(token.Start, i - token.Start);
						if (!ReadReference(text, ref i, token))
						{
							return null;
						}
					}
					else if (next < text.Length && text[next] == '(')
					{
						token.Kind = FormulaTokenKind.Function;
						token.Text = word.ToUpperInvariant();
					}
					else if (string.Equals(word, "TRUE", StringComparison.OrdinalIgnoreCase) || string.Equals(word, "FALSE", StringComparison.OrdinalIgnoreCase))
					{
						token.Kind = FormulaTokenKind.Bool;
						token.Value = string.Equals(word, "TRUE", StringComparison.OrdinalIgnoreCase);
					}
					else
					{
						// A word that is not a sheet prefix, a function name or TRUE/FALSE must
						// read as a cell reference here, so a custom name, which Spread resolves
						// inside formulas, makes the whole formula unreadable in this stub.
						i = token.Start;
						if (!ReadReference(text, ref i, token))
						{
							return null;
						}
					}
				}
				else if (ch == '(' || ch == ')' || ch == ',')
				{
					i++;
					token.Kind = ch == '(' ? FormulaTokenKind.OpenParen : ch == ')' ? FormulaTokenKind.CloseParen : FormulaTokenKind.Comma;
				}
				else if ("+-*/&%=<>".IndexOf(ch) >= 0)
				{
					i++;
					if ((ch == '<' || ch == '>') && i < text.Length && text[i] == '=' || ch == '<' && i < text.Length && text[i] == '>')
					{
						i++;
					}
					token.Kind = FormulaTokenKind.Operator;
					token.Text = text.Substring(token.Start, i - token.Start);
				}
				else
				{
					return null;
				}
				token.Length = i - token.Start;
				tokens.Add(token);
			}
			return tokens;
		}

		// Reads a text quoted with q, where a doubled q stands for one; i ends after the closing q.
		private static string ReadQuoted(string text, ref int i, char q)
		{
			StringBuilder sb = new StringBuilder();
			i++;
			while (i < text.Length)
			{
				if (text[i] == q)
				{
					if (i + 1 < text.Length && text[i + 1] == q)
					{
						sb.Append(q);
						i += 2;
						continue;
					}
					i++;
					return sb.ToString();
				}
				sb.Append(text[i]);
				i++;
			}
			return null;
		}

		private static string ReadWord(string text, ref int i)
		{
			int start = i;
			while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '$' || text[i] == '_' || text[i] == '.'))
			{
				i++;
			}
			return text.Substring(start, i - start);
		}

		// Reads "A1" or "A1:B9" at i into token (whose sheet is already set), or "#REF!" after a sheet prefix.
		private static bool ReadReference(string text, ref int i, FormulaToken token)
		{
			if (token.SheetPrefix.Length > 0 && string.Compare(text, i, "#REF!", 0, 5, StringComparison.OrdinalIgnoreCase) == 0)
			{
				i += 5;
				token.Kind = FormulaTokenKind.Error;
				token.Value = FormulaError.Ref;
				return true;
			}
			FormulaCellRef cell;
			if (!FormulaCellRef.TryParse(ReadWord(text, ref i), out cell))
			{
				return false;
			}
			token.Kind = FormulaTokenKind.Reference;
			token.Cell = cell;
			if (i < text.Length && text[i] == ':')
			{
				int j = i + 1;
				FormulaCellRef end;
				if (!FormulaCellRef.TryParse(ReadWord(text, ref j), out end))
				{
					return false;
				}
				token.RangeEnd = end;
				i = j;
			}
			return true;
		}

		// The tree of the formula, or null when it can't be read or names an unknown function.
		public static FormulaNode Parse(string text)
		{
			List<FormulaToken> tokens = Tokenize(text);
			if (tokens == null || tokens.Count == 0)
			{
				return null;
			}
			int pos = 0;
			FormulaNode node = ParseComparison(tokens, ref pos);
			return pos == tokens.Count ? node : null;
		}

		private static bool IsOperator(List<FormulaToken> tokens, int pos, params string[] ops)
		{
			return pos < tokens.Count && tokens[pos].Kind == FormulaTokenKind.Operator && Array.IndexOf(ops, tokens[pos].Text) >= 0;
		}

		private static FormulaNode ParseComparison(List<FormulaToken> tokens, ref int pos)
		{
			FormulaNode left = ParseBinary(tokens, ref pos, 0);
			while (left != null && IsOperator(tokens, pos, "=", "<>", "<", "<=", ">", ">="))
			{
				string op = tokens[pos++].Text;
				FormulaNode right = ParseBinary(tokens, ref pos, 0);
				left = right == null ? null : new FormulaBinaryNode(op, left, right);
			}
			return left;
		}

		private static readonly string[][] BinaryLevels = { new[] { "&" }, new[] { "+", "-" }, new[] { "*", "/" } };

		// Level 0: '&', level 1: '+' '-', level 2: '*' '/'; below that the unary operators.
		private static FormulaNode ParseBinary(List<FormulaToken> tokens, ref int pos, int level)
		{
			if (level == BinaryLevels.Length)
			{
				return ParseUnary(tokens, ref pos);
			}
			FormulaNode left = ParseBinary(tokens, ref pos, level + 1);
			while (left != null && IsOperator(tokens, pos, BinaryLevels[level]))
			{
				string op = tokens[pos++].Text;
				FormulaNode right = ParseBinary(tokens, ref pos, level + 1);
				left = right == null ? null : new FormulaBinaryNode(op, left, right);
			}
			return left;
		}

		// Unary minus and plus, then the primary, then any number of postfix '%'.
		private static FormulaNode ParseUnary(List<FormulaToken> tokens, ref int pos)
		{
			if (IsOperator(tokens, pos, "-", "+"))
			{
				string op = tokens[pos++].Text;
				FormulaNode operand = ParseUnary(tokens, ref pos);
				return operand == null ? null : new FormulaUnaryNode(op, operand);
			}
			FormulaNode node = ParsePrimary(tokens, ref pos);
			while (node != null && IsOperator(tokens, pos, "%"))
			{
				pos++;
				node = new FormulaUnaryNode("%", node);
			}
			return node;
		}

		private static FormulaNode ParsePrimary(List<FormulaToken> tokens, ref int pos)
		{
			if (pos >= tokens.Count)
			{
				return null;
			}
			FormulaToken token = tokens[pos++];
			switch (token.Kind)
			{
			case FormulaTokenKind.Number:
			case FormulaTokenKind.Text:
			case FormulaTokenKind.Bool:
			case FormulaTokenKind.Error:
				return new FormulaConstantNode(token.Value);
			case FormulaTokenKind.Reference:
				return new FormulaReferenceNode(token.Sheet, token.Cell, token.RangeEnd ?? token.Cell, token.RangeEnd.HasValue);
			case FormulaTokenKind.OpenParen:
			{
				FormulaNode inner = ParseComparison(tokens, ref pos);
				if (inner == null || pos >= tokens.Count || tokens[pos].Kind != FormulaTokenKind.CloseParen)
				{
					return null;
				}
				pos++;
				return inner;
			}
			case FormulaTokenKind.Function:
			{
				if (!FormulaFunctions.Exists(token.Text) || pos >= tokens.Count || tokens[pos].Kind != FormulaTokenKind.OpenParen)
				{
					return null;
				}
				pos++;
				List<FormulaNode> args = new List<FormulaNode>();
				if (pos < tokens.Count && tokens[pos].Kind == FormulaTokenKind.CloseParen)
				{
					pos++;
					return new FormulaCallNode(token.Text, args.ToArray());
				}
				while (true)
				{
					FormulaNode arg = ParseComparison(tokens, ref pos);
					if (arg == null || pos >= tokens.Count)
					{
						return null;
					}
					args.Add(arg);
					if (tokens[pos].Kind == FormulaTokenKind.CloseParen)
					{
						pos++;
						return new FormulaCallNode(token.Text, args.ToArray());
					}
					if (tokens[pos].Kind != FormulaTokenKind.Comma)
					{
						return null;
					}
					pos++;
				}
			}
			default:
				return null;
			}
		}
	}
}
