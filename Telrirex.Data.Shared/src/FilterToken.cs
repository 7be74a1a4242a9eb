/*
 * Immutable pair of a token's text and its kind, produced by FilterTokenizer.
 */
namespace Telrirex.Data.Shared
{
	internal struct FilterToken
	{
		public string Value { get; private set; }
		public FilterTokenType TokenType { get; private set; }

		public FilterToken(string value, FilterTokenType type)
			: this()
		{
			Value = value;
			TokenType = type;
		}
	}
}
