namespace Telrirex.Functions
{
	// Represents the Subtype of any Token in the stack.
	internal enum FunctionTokenSubtype
	{
		/// <summary>
		/// Refines a token's FunctionTokenType, for example Start and Stop for opening and closing
		/// tokens.
		/// </summary>
		Nothing,
		Start,
		Stop,
		Text,
		Number,
		Logical,
		Error,
		Range,
		Math,
		Concatenation,
		Intersection,
		Union
	}
}
