/*
 * Splits a filter string into tokens by moving start and end positions through it. MoveNext pushes
 * the previous start onto a stack so that MovePrevious can step back. The text and kind of the
 * current token are derived on demand from the current span.
 */
using System.Collections.Generic;

namespace Telrirex.Data.Shared
{
	internal class FilterTokenizer
	{
		private string myFilter;

		public string Filter
		{
			get
			{
				return myFilter;
			}
			set
			{
				// Setting a new filter resets the position and the history, so scanning starts
				// again from the beginning.
				TokenStartPositions = new Stack<int>();
				StartOfToken = EndOfToken = 0;
				myFilter = value;
			}
		}
		public FilterToken Token
		{
			get
			{
				if (HasToken)
				{
					return GetCurrentToken();
				}
				throw new System.InvalidOperationException("No more tokens exist for the current filter.");
			}
		}
		public bool HasToken
		{
			// False before the first MoveNext because the end is still 0, and false once the start
			// reaches the end of the filter.
			get { return EndOfToken > 0 && StartOfToken < Filter.Length; }
		}

		private Stack<int> TokenStartPositions { get; set; }
		private int StartOfToken { get; set; }
		private int EndOfToken { get; set; }

		public FilterTokenizer() { }
		public FilterTokenizer(string filter)
		{
			Filter = filter;
		}

		/// <summary>
		/// Example: for "A..B|C" successive calls give A, .., B, | and C. The next call finds the
		/// end at 6, moves the start there and returns false, so HasToken becomes false.
		/// </summary>
		public bool MoveNext()
		{
			TokenStartPositions.Push(StartOfToken);
			StartOfToken = EndOfToken;

			if (EndOfToken >= Filter.Length)
			{
				return false;
			}

			ScanForNextToken();

			return true;
		}
		/// <summary>
		/// Restores the previous span; calling this more times than MoveNext empties the stack and
		/// throws. Returns false once back at the start.
		/// </summary>
		public bool MovePrevious()
		{
			EndOfToken = StartOfToken;
			StartOfToken = TokenStartPositions.Pop();

			return EndOfToken != 0;
		}
		public bool CurrentTokenIs(FilterTokenType tokenType)
		{
			return HasToken && Token.TokenType == tokenType;
		}
		public bool CurrentTokenIs(string value)
		{
			return HasToken && Token.Value == value;
		}

		public const string OrToken = "|";
		public const string AndToken = "&";
		public const string LeftParenthesisToken = "(";
		public const string RightParenthesisToken = ")";
		public const string RangeToken = "..";
		public const string WildcardToken = "*";
		public const string SpecialCharactersEscapeToken = "@@";

		private FilterToken GetCurrentToken()
		{
			string value = Filter.Substring(StartOfToken, EndOfToken - StartOfToken);

			FilterTokenType type;
			switch (value)
			{
				case "<":
				case "<=":
				case "<>":
				case "=":
				case ">=":
				case ">":
					type = FilterTokenType.Compare;
					break;
				case "(":
				case ")":
					type = FilterTokenType.Parens;
					break;
				case "&":
				case "|":
					type = FilterTokenType.Operator;
					break;
				case "..":
					type = FilterTokenType.Range;
					break;
				default:
					type = FilterTokenType.Literal;
					break;
			}

			return new FilterToken(value, type);
		}
		/// <summary>
		/// Two-character comparisons are checked before single characters, so "&lt;=" is not split.
		/// "@@" takes the rest of the filter as one literal. Otherwise the scan runs until a
		/// special character or a range.
		/// </summary>
		private void ScanForNextToken()
		{
			if (FoundQuoted())
			{
				return;
			}
			if (FoundRangeSequence() || FoundSequence("<>") || FoundSequence("<=") || FoundSequence(">="))
			{
				EndOfToken += 2;
				return;
			}
			if (FoundSequence("@@"))
			{
				EndOfToken = Filter.Length;
				return;
			}
			if (FoundSpecialCharacter())
			{
				EndOfToken++;
				return;
			}
			for (; EndOfToken < Filter.Length && !FoundSpecialCharacter() && !FoundRangeSequence(); EndOfToken++)
				;
		}
		/// <summary>
		/// A single quote starts a quoted literal that includes its quotes. Inside it "''" is an
		/// escaped quote, and a literal with no closing quote runs to the end.
		/// </summary>
		private bool FoundQuoted()
		{
			if (FoundSingleQuote())
			{
				EndOfToken++;
				while (EndOfToken < Filter.Length)
				{
					if (FoundSequence("''")) EndOfToken += 2;
					else if (FoundSingleQuote())
					{
						EndOfToken++;
						break;
					}
					else EndOfToken++;
				}
				return true;
			}
			return false;
		}
		private bool FoundSequence(string sequence)
		{
			return Filter.Length - EndOfToken >= sequence.Length
				&& Filter.Substring(EndOfToken, sequence.Length) == sequence;
		}
		/// <summary>
		/// Three dots in a row are not treated as a range, so dots inside a literal are kept.
		/// </summary>
		private bool FoundRangeSequence()
		{
			return !FoundSequence("...") && FoundSequence("..");
		}
		private bool FoundSingleQuote()
		{
			return Filter.Substring(EndOfToken, 1) == "'";
		}
		private bool FoundSpecialCharacter()
		{
			return "><=()|&".Contains(Filter.Substring(EndOfToken, 1));
		}
	}
}
