/*
 * Turns a set of measure filter expressions into one condition string whose terms are joined by
 * AND. A recursive-descent parser reads each filter's tokens: ParseTerm handles "|" as OR,
 * ParseFactor handles "&" as AND, ParseParens handles nesting, and ParseCompare handles operators,
 * ranges and bare values. ParseLiteral turns each value into an invariant decimal or NULL. The
 * tokenizer, the current member and the blank flag are thread-static, so Build sets the flag and
 * ParseFilter sets the member before any expression is appended.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Telrirex.Data.Shared;
using Telrirex.Services.Shared.Models;
using GartaDex;

namespace Telrirex.Data.Cubes
{
	internal class MdxFilterClause
	{
		#region Member Variables

		/// <summary>
		/// Created lazily once per thread by Tokenizer and reused; its Filter is reset for each
		/// filter.
		/// </summary>
		[ThreadStatic] private static FilterTokenizer myTokenizer;

		// Quick and dirty alternative to passing the state around the entire time
		[ThreadStatic] private static CubeMemberInfo myFilterMember;
		[ThreadStatic] private static bool myBlankMatchesNull;

		#endregion

		#region Properties

		private static FilterTokenizer Tokenizer
		{
			get { return myTokenizer ?? (myTokenizer = new FilterTokenizer()); }
		}

		private static CubeMemberInfo FilterMember
		{
			get { return myFilterMember; }
			set { myFilterMember = value; }
		}

		private static bool BlankMatchesNull
		{
			get { return myBlankMatchesNull; }
			set { myBlankMatchesNull = value; }
		}

		#endregion

		#region Public Methods

		public static string Build(IEnumerable<CubeFilterInfo<string>> filters, bool blankMatchesNull = false)
		{
			if (filters == null)
			{
				throw new ArgumentNullException("filters");
			}

			BlankMatchesNull = blankMatchesNull;

			StringBuilder whereClause = new StringBuilder();

			foreach (CubeFilterInfo<string> filter in filters)
			{
				StringBuilder term = new StringBuilder();

				// A null filter or a wildcard value leaves the term empty, so it adds nothing to
				// the clause.
				if (filter != null && !filter.Value.IsWildcardFilter())
				{
					ParseFilter(term, filter);
				}

				if (term.Length > 0)
				{
					term.Insert(0, "(");
					term.Append(")");
					whereClause.Append(term);
					whereClause.Append(" AND ");
				}
			}

			if (whereClause.Length > 0)
			{
				// Drops the trailing " AND " (5 characters), so "(A) AND (B) AND " becomes "(A)
				// AND (B)".
				whereClause = whereClause.Remove(whereClause.Length - 5, 5);

				return whereClause.ToString();
			}

			return string.Empty;
		}

		#endregion

		#region Private Methods

		private static void ParseFilter(StringBuilder term, CubeFilterInfo<string> filter)
		{
			if (filter.Field.MemberType != MemberType.Measure)
			{
				// One non-measure field aborts the whole Build, not just its own term.
				throw new ArgumentException("Only Measure filters are allowed in the HAVING clause.");
			}

			FilterMember = filter.Field;
			Tokenizer.Filter = filter.Value;

			if (Tokenizer.MoveNext())
			{
				ParseTerm(term);
			}

			// A token left over after a complete parse means the input did not fully match the
			// grammar.
			if (Tokenizer.HasToken)
			{
				throw new InvalidFilterException(Tokenizer.Filter);
			}
		}

		private static void ParseTerm(StringBuilder term)
		{
			ParseFactor(term);

			// ParseFactor takes whole "&" chains before "|" is checked, so "&" binds tighter:
			// "1|2&3" gives "M = 1 OR M = 2 AND M = 3".
			while (Tokenizer.CurrentTokenIs("|"))
			{
				Tokenizer.MoveNext();
				term.Append(" OR ");

				ParseFactor(term);
			}
		}

		private static void ParseFactor(StringBuilder term)
		{
			ParseParens(term);

			while (Tokenizer.CurrentTokenIs("&"))
			{
				Tokenizer.MoveNext();
				term.Append(" AND ");

				ParseParens(term);
			}
		}

		private static void ParseParens(StringBuilder term)
		{
			if (Tokenizer.CurrentTokenIs("("))
			{
				Tokenizer.MoveNext();
				term.Append("(");

				ParseTerm(term);

				if (!Tokenizer.CurrentTokenIs(")"))
				{
					throw new InvalidFilterException(Tokenizer.Filter);
				}

				Tokenizer.MoveNext();
				term.Append(")");
			}
			else
			{
				ParseCompare(term);
			}
		}

		private static void ParseCompare(StringBuilder term)
		{
			if (Tokenizer.CurrentTokenIs(FilterTokenType.Operator) || Tokenizer.CurrentTokenIs(FilterTokenType.Range))
			{
				string comparison = Tokenizer.Token.Value;

				// A leading range means "up to", so "..10" gives "M <= 10".
				if (comparison == "..")
				{
					comparison = "<=";
				}

				Tokenizer.MoveNext();

				if (!Tokenizer.CurrentTokenIs(FilterTokenType.Literal))
				{
					throw new InvalidFilterException(Tokenizer.Filter);
				}

				string literal = ParseLiteral();

				AppendExpression(term, comparison, literal);
			}
			else
			{
				if (!Tokenizer.CurrentTokenIs(FilterTokenType.Literal))
				{
					throw new InvalidFilterException(Tokenizer.Filter);
				}

				// Peeks one token ahead to detect "5..", then steps back so ParseLiteral reads the
				// literal itself.
				Tokenizer.MoveNext();

				if (Tokenizer.CurrentTokenIs(FilterTokenType.Range))
				{
					ParseRange(term);
				}
				else
				{
					Tokenizer.MovePrevious();

					string literal = ParseLiteral();

					AppendExpression(term, "=", literal);
				}
			}
		}

		private static void ParseRange(StringBuilder term)
		{
			// Entered with the range token current. Stepping back lets ParseLiteral read the left
			// value and land on the range, and MoveNext then passes it. "5..10" gives ">= 5 AND <=
			// 10"; "5.." gives ">= 5".
			Tokenizer.MovePrevious();

			string leftLiteral = ParseLiteral();

			Tokenizer.MoveNext();

			if (Tokenizer.CurrentTokenIs(FilterTokenType.Literal))
			{
				string rightLiteral = ParseLiteral();

				AppendExpression(term, ">=", leftLiteral);
				term.Append(" AND ");
				AppendExpression(term, "<=", rightLiteral);
			}
			else
			{
				AppendExpression(term, ">=", leftLiteral);
			}
		}

		private static string ParseLiteral()
		{
			string literal = Tokenizer.Token.Value;

			if (literal.StartsWith("@@"))
			{
				literal = literal.Substring(2);
			}
			else if (literal.StartsWith("'") && literal.EndsWith("'"))
			{
				// A lone quote both starts and ends with "'", and Substring would then get a
				// length of -1.
				if (literal == "'")
				{
					throw new InvalidFilterException(Tokenizer.Filter);
				}

				literal = literal.Substring(1, literal.Length - 2);
				literal = literal.Replace("''", "'");
			}
			else if (literal.StartsWith("@") && literal.Length > 1)
			{
				literal = literal.Substring(1);
			}

			if (literal.Contains("*") || literal.Contains("?"))
			{
				throw new InvalidMeasureFilterException(Tokenizer.Filter);
			}

			// An empty value such as "''" becomes NULL only when blank matching was requested.
			if (string.IsNullOrEmpty(literal))
			{
				if (!BlankMatchesNull)
				{
					throw new InvalidBlankFilterException();
				}

				literal = "NULL";
			}
			else
			{
				decimal value;

				// Parses with the current culture but writes the invariant form, so "1,5" read
				// under a comma-decimal culture is written as "1.5".
				if (!decimal.TryParse(literal, out value))
				{
					throw new InvalidMeasureFilterException(Tokenizer.Filter);
				}

				literal = value.ToString(CultureInfo.InvariantCulture);
			}

			// Consumes the literal token so that callers find the next token current.
			Tokenizer.MoveNext();

			return literal;
		}

		private static void AppendExpression(StringBuilder term, string comparison, string literal)
		{
			term.AppendFormat("{0} {1} {2}", FilterMember.Name, comparison, literal);
		}

		#endregion
	}
}
