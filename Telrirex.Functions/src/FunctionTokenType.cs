namespace Telrirex.Functions
{
	// Represents the Type of a Token, each token has a type.
	internal enum FunctionTokenType
	{
		/// <summary>
		/// The numbers are given explicitly, so reordering members does not change any value.
		/// </summary>
		Noop = 0,
		Operand = 1,
		Function = 2,
		Subexpression = 3,
		Argument = 4,
		OperatorPrefix = 5,
		OperatorInfix = 6,
		OperatorPostfix = 7,
		Whitespace = 8,
		Unknown = 9
	}

}
