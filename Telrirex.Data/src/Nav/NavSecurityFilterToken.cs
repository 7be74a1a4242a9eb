/*
 * Byte codes for the tokens of a stored security filter. Each Description gives the filter text
 * for its token. NotEqual and NotWild share "<>", and the two terminators carry no Description.
 */
using System.ComponentModel;

namespace Telrirex.Data.Nav
{
	internal enum NavSecurityFilterToken : byte
	{
		[Description("&")]
		And = 0xa,
		[Description("")]
		Equal = 0x2,
		[Description(">=")]
		GreaterOrEqual = 0x4,
		[Description(">")]
		GreaterThan = 0x7,
		[Description("(")]
		LeftParenthesis = 0xc,
		[Description("<")]
		LessThan = 0x5,
		[Description("<=")]
		LessThanOrEqual = 0x6,
		[Description("<>")]
		NotEqual = 0x3,
		[Description("<>")]
		NotWild = 0x9,
		[Description("|")]
		Or = 0xb,
		[Description(")")]
		RightParenthesis = 0xd,
		Terminator = 0x0,
		Terminator2 = 0x1,
		[Description("")]
		Wild = 0x8,
	}
}
